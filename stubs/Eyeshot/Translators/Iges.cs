// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{
    #region Work units

    /// <summary>
    /// Reads an IGES file: its trimmed surfaces (144) on planes (108) and cylinders (120: a line turned about an
    /// axis), bounded by lines (110) and arcs (100), go into one block named after the file, with a block reference.
    /// </summary>
    public partial class ReadIGES : ReadFileAsync
    {
        /// <summary>Creates the reader of an IGES file; the flag is kept, this stand-in has no use for it.</summary>
        public ReadIGES(string fileName, bool flag) : base(fileName)
        {
        }

        internal override void Read(StreamReader reader, BackgroundWorker worker)
        {
            IgesReader iges = new IgesReader(reader);
            Units = iges.Units;
            int skipped;
            // Only trimmed surfaces (144) and bounded planes (108, form 1) become faces, and only
            // when they lie on planes or cylinders and are bounded by lines and arcs; any other
            // face is counted in skipped, and curves or points standing alone are not read at all,
            // whereas Eyeshot's IGES reader also imports other surfaces such as NURBS and free
            // curves.
            List<Entity> faces = iges.Faces(out skipped);
            if (faces.Count > 0)
            {
                FaceModel.AddPart(this, Path.GetFileNameWithoutExtension(FileName), faces);
            }
            Log = skipped > 0 ? skipped + " faces with surfaces or edges other than planes, cylinders, lines and arcs were skipped." : null;
        }
    }

    /// <summary>
    /// Writes the parameters' Breps and planar/cylindrical surfaces (block references placed in world coordinates)
    /// as IGES trimmed surfaces.
    /// </summary>
    public partial class WriteIGES : WriteFileAsync
    {
        /// <summary>Creates the writer of the given file.</summary>
        public WriteIGES(WriteParamsWithUnits writeParams, string fileName) : base(writeParams, fileName)
        {
        }

        internal override void Write(StreamWriter writer)
        {
            int skipped;
            List<FacePart> parts = FaceModel.Collect(Params.GetEntities(), Params.Blocks, Path.GetFileNameWithoutExtension(FileName), out skipped);
            IgesWriter iges = new IgesWriter();
            // Only the faces of the collected solids and surfaces are written, each as a trimmed
            // surface; entities with no planar or cylindrical face are only counted in skipped,
            // whereas Eyeshot's IGES writer also exports curves and other surface types.
            foreach (Surface s in parts.SelectMany(p => p.Solids.SelectMany(f => f).Concat(p.Surfaces)))
            {
                iges.Face(s);
            }
            iges.WriteTo(writer, Params.Units, Path.GetFileName(FileName));
            Log = skipped > 0 ? skipped + " entities or faces that are not planar or cylindrical faces were not written." : null;
        }
    }

    #endregion

    #region Writer

    /// <summary>Builds the directory and parameter sections of an IGES file.</summary>
    internal sealed class IgesWriter
    {
        private readonly List<string> _directory = new List<string>();
        private readonly List<string> _parameters = new List<string>();

        /// <summary>Adds a trimmed surface (144) with its surface and bounds.</summary>
        internal void Face(Surface s)
        {
            Plane f = s._frame;
            int surface;
            if (s._kind == Surface.Kind.Plane)
            {
                Vector3D n = f.AxisZ;
                surface = Add(108, 0, 0, n.X, n.Y, n.Z, Vector3D.Dot(n, new Vector3D(f.Origin.X, f.Origin.Y, f.Origin.Z)), 0, f.Origin.X, f.Origin.Y, f.Origin.Z, 0);
            }
            else
            {
                // The generatrix runs against the axis for an outward normal (normal = generatrix x turning direction).
                Point3D top = f.Origin + s._v1 * f.AxisZ + s._radius * f.AxisX, bottom = f.Origin + s._v0 * f.AxisZ + s._radius * f.AxisX;
                int axis = Line(f.Origin, f.Origin + f.AxisZ, 1);
                int generatrix = s._inward ? Line(bottom, top, 1) : Line(top, bottom, 1);
                surface = Add(120, 0, 0, axis, generatrix, s._u0, s._u1);
            }
            List<int> bounds = new List<int>();
            foreach (List<ICurve> loop in s._loops)
            {
                List<object> p = new List<object>();
                List<ICurve> curves = FaceModel.Flatten(loop);
                p.Add(curves.Count);
                p.AddRange(curves.Select(Curve).Cast<object>());
                int composite = Add(102, 0, 1, p.ToArray());
                bounds.Add(Add(142, 0, 1, 0, surface, 0, composite, 2));
            }
            List<object> t = new List<object> { surface, 1, bounds.Count - 1 };
            t.AddRange(bounds.Cast<object>());
            Add(144, 0, 0, t.ToArray());
        }

        private int Curve(ICurve c)
        {
            if (!(c is Arc a))
            {
                return Line(c.StartPoint, c.EndPoint, 1);
            }
            // The arc in its own frame: centre at the origin, counter-clockwise about Z from start to end.
            Vector3D x = a.Plane.AxisX, z = FaceModel.ArcNormal(a), y = Vector3D.Cross(z, x);
            Point3D c0 = a.Center;
            int matrix = Add(124, 0, 1, x.X, y.X, z.X, c0.X, x.Y, y.Y, z.Y, c0.Y, x.Z, y.Z, z.Z, c0.Z);
            Vector3D s = a.StartPoint - c0, e = a.EndPoint - c0;
            return Add(100, matrix, 1, 0.0, 0.0, 0.0, Vector3D.Dot(s, x), Vector3D.Dot(s, y), Vector3D.Dot(e, x), Vector3D.Dot(e, y));
        }

        private int Line(Point3D a, Point3D b, int dependent)
        {
            return Add(110, 0, dependent, a.X, a.Y, a.Z, b.X, b.Y, b.Z);
        }

        /// <summary>Adds an entity (type, matrix pointer, 1 when used by another entity) and gives its directory pointer.</summary>
        private int Add(int type, int matrix, int dependent, params object[] values)
        {
            int de = _directory.Count + 1;
            List<string> lines = new List<string>();
            StringBuilder line = new StringBuilder();
            List<string> tokens = new List<string> { type.ToString(CultureInfo.InvariantCulture) };
            tokens.AddRange(values.Select(v => v is double d ? StepWriter.R(d) : Convert.ToString(v, CultureInfo.InvariantCulture)));
            for (int i = 0; i < tokens.Count; i++)
            {
                string token = tokens[i] + (i == tokens.Count - 1 ? ";" : ",");
                if (line.Length + token.Length > 64)
                {
                    lines.Add(line.ToString());
                    line.Clear();
                }
                line.Append(token);
            }
            lines.Add(line.ToString());
            int first = _parameters.Count + 1;
            foreach (string l in lines)
            {
                _parameters.Add(l.PadRight(64) + " " + de.ToString(CultureInfo.InvariantCulture).PadLeft(7) + "P" + (_parameters.Count + 1).ToString(CultureInfo.InvariantCulture).PadLeft(7));
            }
            string status = dependent == 1 ? "00010000" : "00000000";
            _directory.Add(Fields(type, first, 0, 0, 0, 0, matrix, 0) + status.PadLeft(8) + "D" + de.ToString(CultureInfo.InvariantCulture).PadLeft(7));
            _directory.Add(Fields(type, 0, 0, lines.Count, 0) + new string(' ', 32) + "D" + (de + 1).ToString(CultureInfo.InvariantCulture).PadLeft(7));
            return de;
        }

        private static string Fields(params int[] values)
        {
            return string.Concat(values.Select(v => v.ToString(CultureInfo.InvariantCulture).PadLeft(8)));
        }

        /// <summary>Writes the five sections.</summary>
        internal void WriteTo(TextWriter w, linearUnitsType units, string fileName)
        {
            int flag;
            string name;
            switch (units)
            {
                case linearUnitsType.Inches: flag = 1; name = "INCH"; break;
                case linearUnitsType.Feet: flag = 4; name = "FT"; break;
                case linearUnitsType.Miles: flag = 5; name = "MI"; break;
                case linearUnitsType.Meters: flag = 6; name = "M"; break;
                case linearUnitsType.Kilometers: flag = 7; name = "KM"; break;
                case linearUnitsType.Centimeters: flag = 10; name = "CM"; break;
                default: flag = 2; name = "MM"; break;
            }
            string date = H(DateTime.Now.ToString("yyyyMMdd.HHmmss", CultureInfo.InvariantCulture));
            string global = string.Join(",", "1H,", "1H;", H("Eyeshot"), H(fileName), H("Eyeshot"), H("Eyeshot"), "32", "38", "6", "308", "15",
                H("Eyeshot"), "1.", flag.ToString(CultureInfo.InvariantCulture), H(name), "1", "1.", date, "1.E-06", "0.", "", "", "11", "0", date) + ";";
            List<string> globalLines = new List<string>();
            for (int i = 0; i < global.Length; i += 72)
            {
                globalLines.Add(global.Substring(i, Math.Min(72, global.Length - i)));
            }
            Section(w, new List<string> { "IGES file written by the Eyeshot stand-in" }, 'S');
            Section(w, globalLines, 'G');
            foreach (string l in _directory)
            {
                w.WriteLine(l);
            }
            foreach (string l in _parameters)
            {
                w.WriteLine(l);
            }
            w.WriteLine(("S" + "1".PadLeft(7) + "G" + globalLines.Count.ToString(CultureInfo.InvariantCulture).PadLeft(7) + "D"
                + _directory.Count.ToString(CultureInfo.InvariantCulture).PadLeft(7) + "P" + _parameters.Count.ToString(CultureInfo.InvariantCulture).PadLeft(7)).PadRight(72) + "T      1");
        }

        private static void Section(TextWriter w, List<string> lines, char letter)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                w.WriteLine(lines[i].PadRight(72) + letter + (i + 1).ToString(CultureInfo.InvariantCulture).PadLeft(7));
            }
        }

        /// <summary>A Hollerith string.</summary>
        private static string H(string s)
        {
            return s.Length.ToString(CultureInfo.InvariantCulture) + "H" + s;
        }
    }

    #endregion

    #region Reader

    /// <summary>Parses an IGES file and builds its planar and cylindrical trimmed surfaces.</summary>
    internal sealed class IgesReader
    {
        private sealed class DirectoryEntry
        {
            internal int Type, Matrix, Form;
            internal List<string> Values;
        }

        private readonly Dictionary<int, DirectoryEntry> _entries = new Dictionary<int, DirectoryEntry>();

        /// <summary>The unit of the global section.</summary>
        internal linearUnitsType Units { get; }

        /// <summary>Reads the sections of the file.</summary>
        internal IgesReader(TextReader reader)
        {
            StringBuilder global = new StringBuilder();
            List<string> directory = new List<string>();
            Dictionary<int, string> parameters = new Dictionary<int, string>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length < 73)
                {
                    continue;
                }
                switch (line[72])
                {
                    case 'G':
                        global.Append(line.Substring(0, 72));
                        break;
                    case 'D':
                        directory.Add(line);
                        break;
                    case 'P':
                        parameters[int.Parse(line.Substring(73).Trim(), CultureInfo.InvariantCulture)] = line.Substring(0, 64);
                        break;
                }
            }
            List<string> globals = Split(global.ToString());
            int unitFlag = globals.Count > 13 ? (int)Number(globals[13]) : 2;
            Units = unitFlag == 1 ? linearUnitsType.Inches : unitFlag == 4 ? linearUnitsType.Feet : unitFlag == 5 ? linearUnitsType.Miles
                : unitFlag == 6 ? linearUnitsType.Meters : unitFlag == 7 ? linearUnitsType.Kilometers : unitFlag == 10 ? linearUnitsType.Centimeters
                : linearUnitsType.Millimeters;
            for (int i = 0; i + 1 < directory.Count; i += 2)
            {
                string d1 = directory[i], d2 = directory[i + 1];
                int pointer = Field(d1, 1), count = Field(d2, 3);
                StringBuilder p = new StringBuilder();
                for (int k = 0; k < count; k++)
                {
                    string text;
                    if (parameters.TryGetValue(pointer + k, out text))
                    {
                        p.Append(text);
                    }
                }
                List<string> values = Split(p.ToString());
                _entries[i + 1] = new DirectoryEntry { Type = Field(d1, 0), Matrix = Field(d1, 6), Form = Field(d2, 4), Values = values.Skip(1).ToList() };
            }
        }

        /// <summary>The supported trimmed surfaces; skipped counts the others.</summary>
        internal List<Entity> Faces(out int skipped)
        {
            skipped = 0;
            List<Entity> faces = new List<Entity>();
            foreach (DirectoryEntry e in _entries.Values.Where(d => d.Type == 144 || (d.Type == 108 && d.Form == 1)))
            {
                Surface s = null;
                try
                {
                    s = e.Type == 144 ? Trimmed(e) : Face(e, new List<List<ICurve>> { Curves(Int(e.Values, 4)) });
                }
                catch (NotSupportedException)
                {
                }
                if (s == null)
                {
                    skipped++;
                }
                else
                {
                    faces.Add(s);
                }
            }
            return faces;
        }

        private Surface Trimmed(DirectoryEntry e)
        {
            List<List<ICurve>> loops = new List<List<ICurve>>();
            int inner = Int(e.Values, 2);
            if (Int(e.Values, 1) == 1)
            {
                loops.Add(Curves(Int(_entries[Int(e.Values, 3)].Values, 3)));
            }
            for (int i = 0; i < inner; i++)
            {
                loops.Add(Curves(Int(_entries[Int(e.Values, 4 + i)].Values, 3)));
            }
            DirectoryEntry surface = _entries[Int(e.Values, 0)];
            return Face(surface, loops);
        }

        /// <summary>The face of a plane (108) or cylinder (120) entity with the loops.</summary>
        private Surface Face(DirectoryEntry surface, List<List<ICurve>> loops)
        {
            List<double> v = surface.Values.Select(Number).ToList();
            Transformation t = Matrix(surface);
            if (surface.Type == 108)
            {
                Vector3D n = new Vector3D(v[0], v[1], v[2]);
                Point3D o = new Point3D(v[5], v[6], v[7]);
                double offset = (v[3] - Vector3D.Dot(n, new Vector3D(o.X, o.Y, o.Z))) / Vector3D.Dot(n, n);
                Plane plane = new Plane(o + offset * n, n);
                if (t != null)
                {
                    plane.TransformBy(t);
                }
                return new PlanarSurface(plane, loops);
            }
            if (surface.Type == 120)
            {
                Line axis = Curve((int)v[0]) as Line, generatrix = Curve((int)v[1]) as Line;
                if (axis == null || generatrix == null)
                {
                    return null;
                }
                Vector3D z = axis.EndPoint - axis.StartPoint, g = generatrix.EndPoint - generatrix.StartPoint;
                // A surface of revolution is taken only when its generatrix is a line parallel to
                // the axis, that is, a cylinder; cones and other profiles give null and are
                // counted as skipped by Faces, unlike Eyeshot, which reads general surfaces of
                // revolution.
                if (!Vector3D.AreParallel(z, g, 1e-9))
                {
                    return null;
                }
                z.Normalize();
                Vector3D x = generatrix.StartPoint - axis.StartPoint;
                x = x - Vector3D.Dot(x, z) * z;
                double radius = x.Length;
                Plane frame = new Plane(axis.StartPoint, x, Vector3D.Cross(z, x));
                bool inward = Vector3D.Dot(Vector3D.Cross(g, frame.AxisY), frame.AxisX) < 0;
                return FaceModel.MakeCylinder(frame, radius, loops, inward);
            }
            return null;
        }

        /// <summary>The lines and arcs of a curve entity (composite curves expanded), in model space.</summary>
        private List<ICurve> Curves(int de)
        {
            DirectoryEntry e = _entries[de];
            if (e.Type == 102)
            {
                int n = Int(e.Values, 0);
                List<ICurve> r = new List<ICurve>();
                for (int i = 1; i <= n; i++)
                {
                    r.AddRange(Curves(Int(e.Values, i)));
                }
                return r;
            }
            return new List<ICurve> { Curve(de) };
        }

        private ICurve Curve(int de)
        {
            DirectoryEntry e = _entries[de];
            List<double> v = e.Values.Select(Number).ToList();
            Transformation t = Matrix(e);
            Func<double, double, double, Point3D> at = (x, y, z) => t == null ? new Point3D(x, y, z) : t.Apply(new Point3D(x, y, z));
            if (e.Type == 110)
            {
                return new Line(at(v[0], v[1], v[2]), at(v[3], v[4], v[5]));
            }
            if (e.Type == 100)
            {
                Point3D c = at(v[1], v[2], v[0]), a = at(v[3], v[4], v[0]), b = at(v[5], v[6], v[0]);
                Vector3D normal = t == null ? Vector3D.AxisZ : Vector3D.Cross(t.ApplyVector(Vector3D.AxisX), t.ApplyVector(Vector3D.AxisY));
                Vector3D x = a - c;
                return FaceModel.MakeArc(new Plane(c, x, Vector3D.Cross(normal, x)), x.Length, a, b);
            }
            throw new NotSupportedException();
        }

        /// <summary>The transformation matrix (124) of an entity, null when it has none.</summary>
        private Transformation Matrix(DirectoryEntry e)
        {
            DirectoryEntry m;
            if (e.Matrix <= 0 || !_entries.TryGetValue(e.Matrix, out m))
            {
                return null;
            }
            List<double> v = m.Values.Select(Number).ToList();
            Transformation t = new Transformation(new double[,] { { v[0], v[1], v[2], v[3] }, { v[4], v[5], v[6], v[7] }, { v[8], v[9], v[10], v[11] }, { 0, 0, 0, 1 } });
            Transformation outer = Matrix(m);
            return outer == null ? t : outer * t;
        }

        /// <summary>Field k (0-based, 8 columns each) of a directory line.</summary>
        private static int Field(string line, int k)
        {
            int v;
            int.TryParse(line.Substring(8 * k, 8).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
            return v;
        }

        private static int Int(List<string> values, int i)
        {
            return i < values.Count ? (int)Number(values[i]) : 0;
        }

        private static double Number(string s)
        {
            double d;
            double.TryParse(s.Trim().Replace('D', 'E').Replace('d', 'e'), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            return d;
        }

        /// <summary>Splits parameters at ',' and ';', reading Hollerith strings (nH...) whole.</summary>
        private static List<string> Split(string s)
        {
            List<string> r = new List<string>();
            StringBuilder field = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == 'H' && field.ToString().Trim().Length > 0 && field.ToString().Trim().All(char.IsDigit))
                {
                    int n = int.Parse(field.ToString().Trim(), CultureInfo.InvariantCulture);
                    field.Clear();
                    field.Append(s, i + 1, Math.Min(n, s.Length - i - 1));
                    i += n;
                }
                else if (c == ',' || c == ';')
                {
                    r.Add(field.ToString());
                    field.Clear();
                    if (c == ';')
                    {
                        break;
                    }
                }
                else
                {
                    field.Append(c);
                }
            }
            return r;
        }
    }

    #endregion
}
