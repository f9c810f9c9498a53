// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{
    /// <summary>
    /// Reads an ASCII DXF file: $INSUNITS, the LAYER and LTYPE tables, BLOCKS and ENTITIES
    /// (LINE, ARC, CIRCLE, LWPOLYLINE, TEXT, ATTDEF, INSERT; other entities are skipped).
    /// </summary>
    internal sealed class DxfReader
    {
        /// <summary>
        /// Reads only ASCII DXF text: every group code and value pair is loaded into memory first,
        /// and the sections are then walked to fill the target's layers, line types, blocks and
        /// entities from the few entity kinds it knows. Eyeshot's ReadAutodesk, unlike this stub,
        /// also reads binary DWG files and imports many more entity kinds, such as ELLIPSE, SPLINE
        /// and MTEXT, which this reader skips.
        /// </summary>
        private readonly List<KeyValuePair<int, string>> _pairs = new List<KeyValuePair<int, string>>();
        private readonly ReadFileAsync _target;
        private int _pos;

        /// <summary>Reader filling the target's collections.</summary>
        internal DxfReader(ReadFileAsync target)
        {
            _target = target;
        }

        #region File

        /// <summary>Reads the whole file into the target; false when it holds no DXF section.</summary>
        internal bool Read(TextReader reader, out linearUnitsType units)
        {
            bool found = false;
            units = linearUnitsType.Millimeters;
            string code;
            while ((code = reader.ReadLine()) != null)
            {
                string value = reader.ReadLine() ?? "";
                int c;
                if (int.TryParse(code.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out c))
                {
                    _pairs.Add(new KeyValuePair<int, string>(c, c == 1 || c == 3 ? value.TrimEnd('\r') : value.Trim()));
                }
            }
            while (_pos < _pairs.Count)
            {
                if (Is(0, "SECTION") && _pos + 1 < _pairs.Count)
                {
                    string section = _pairs[_pos + 1].Value;
                    _pos += 2;
                    found = true;
                    if (section == "HEADER")
                    {
                        units = ReadHeader();
                    }
                    else if (section == "TABLES")
                    {
                        ReadTables();
                    }
                    else if (section == "BLOCKS")
                    {
                        ReadBlocks();
                    }
                    else if (section == "ENTITIES")
                    {
                        ReadEntities(_target.Entities, "ENDSEC");
                    }
                }
                else
                {
                    _pos++;
                }
            }
            return found;
        }

        private bool Is(int code, string value)
        {
            return _pairs[_pos].Key == code && _pairs[_pos].Value == value;
        }

        /// <summary>The pairs from the current one (a code 0) up to the next code 0.</summary>
        private List<KeyValuePair<int, string>> NextRecord()
        {
            List<KeyValuePair<int, string>> record = new List<KeyValuePair<int, string>> { _pairs[_pos++] };
            while (_pos < _pairs.Count && _pairs[_pos].Key != 0)
            {
                record.Add(_pairs[_pos++]);
            }
            return record;
        }

        private linearUnitsType ReadHeader()
        {
            linearUnitsType units = linearUnitsType.Millimeters;
            while (_pos < _pairs.Count && !Is(0, "ENDSEC"))
            {
                if (Is(9, "$INSUNITS") && _pos + 1 < _pairs.Count)
                {
                    units = UnitsFromDxf((int)Number(_pairs[_pos + 1].Value));
                }
                _pos++;
            }
            return units;
        }

        private void ReadTables()
        {
            while (_pos < _pairs.Count && !Is(0, "ENDSEC"))
            {
                if (_pairs[_pos].Key != 0)
                {
                    _pos++;
                    continue;
                }
                string type = _pairs[_pos].Value;
                List<KeyValuePair<int, string>> r = NextRecord();
                if (type == "LAYER")
                {
                    Layer layer = _target.GetLayer(Text(r, 2, "0"));
                    int aci = (int)Number(Text(r, 62, "7"));
                    layer.Visible = aci >= 0;
                    layer.Color = Has(r, 420) ? TrueColor(Text(r, 420, "0")) : Aci.ToColor(Math.Abs(aci));
                }
                else if (type == "LTYPE")
                {
                    List<float> pattern = new List<float>();
                    foreach (KeyValuePair<int, string> p in r)
                    {
                        if (p.Key == 49)
                        {
                            pattern.Add((float)Number(p.Value));
                        }
                    }
                    if (pattern.Count > 0)
                    {
                        _target.LineTypes.Add(new KeyValuePair<string, float[]>(Text(r, 2, ""), pattern.ToArray()));
                    }
                }
            }
        }

        private void ReadBlocks()
        {
            while (_pos < _pairs.Count && !Is(0, "ENDSEC"))
            {
                if (!Is(0, "BLOCK"))
                {
                    _pos++;
                    continue;
                }
                List<KeyValuePair<int, string>> r = NextRecord();
                string name = Text(r, 2, "");
                Block block = new Block(name, Point(r, 10, null));
                ReadEntities(block.Entities, "ENDBLK");
                if (!name.StartsWith("*", StringComparison.Ordinal))
                {
                    _target.Blocks.Add(block);
                }
            }
        }

        private void ReadEntities(List<Entity> into, string end)
        {
            while (_pos < _pairs.Count && !Is(0, end) && !Is(0, "ENDSEC"))
            {
                if (_pairs[_pos].Key != 0)
                {
                    _pos++;
                    continue;
                }
                Entity e = MakeEntity(NextRecord());
                if (e != null)
                {
                    into.Add(e);
                }
            }
        }

        #endregion

        #region Entities

        private Entity MakeEntity(List<KeyValuePair<int, string>> r)
        {
            Plane ocs = new Plane(new Point3D(), new Vector3D(Number(r, 210, 0), Number(r, 220, 0), Number(r, 230, 1)));
            Entity e;
            switch (r[0].Value)
            {
                case "LINE":
                    e = new Line(Point(r, 10, null), Point(r, 11, null));
                    break;
                case "CIRCLE":
                    e = new Circle(ocs, Point(r, 10, ocs), Number(r, 40, 0));
                    break;
                case "ARC":
                    double a0 = Number(r, 50, 0) * Math.PI / 180, a1 = Number(r, 51, 0) * Math.PI / 180;
                    if (a1 <= a0)
                    {
                        a1 += 2 * Math.PI;
                    }
                    e = new Arc(ocs, Point(r, 10, ocs), Number(r, 40, 0), a0, a1);
                    break;
                case "LWPOLYLINE":
                    e = MakePolyline(r, ocs);
                    break;
                case "TEXT":
                    e = new Text(TextPlane(r, ocs), Point(r, 10, ocs), Text(r, 1, ""), Number(r, 40, 1));
                    break;
                case "ATTDEF":
                    Point3D p = Point(r, 10, ocs);
                    e = new Entities.Attribute(p.X, p.Y, p.Z, Text(r, 2, ""), Text(r, 1, ""), Number(r, 40, 1));
                    e.Visible = ((int)Number(r, 70, 0) & 1) == 0;
                    break;
                case "INSERT":
                    e = MakeInsert(r, ocs);
                    break;
                default:
                    return null;
            }
            if (e == null)
            {
                return null;
            }
            e.LayerName = Text(r, 8, "0");
            _target.GetLayer(e.LayerName);
            string lineType = Text(r, 6, "BYLAYER");
            if (!lineType.Equals("BYLAYER", StringComparison.OrdinalIgnoreCase))
            {
                e.LineTypeName = lineType;
                e.LineTypeMethod = colorMethodType.byEntity;
            }
            int aci = (int)Number(r, 62, 256);
            if (Has(r, 420))
            {
                e.Color = TrueColor(Text(r, 420, "0"));
                e.ColorMethod = colorMethodType.byEntity;
            }
            else if (aci > 0 && aci < 256)
            {
                e.Color = Aci.ToColor(aci);
                e.ColorMethod = colorMethodType.byEntity;
            }
            else
            {
                e.ColorMethod = aci == 0 ? colorMethodType.byParent : colorMethodType.byLayer;
            }
            if (r[0].Value != "ATTDEF" && Number(r, 60, 0) == 1)
            {
                e.Visible = false;
            }
            return e;
        }

        /// <summary>LWPOLYLINE: a composite curve of lines and (bulge) arcs.</summary>
        private static Entity MakePolyline(List<KeyValuePair<int, string>> r, Plane ocs)
        {
            double elevation = Number(r, 38, 0);
            List<Point3D> points = new List<Point3D>();
            List<double> bulges = new List<double>();
            for (int i = 0; i < r.Count; i++)
            {
                if (r[i].Key == 10 && i + 1 < r.Count && r[i + 1].Key == 20)
                {
                    points.Add(ocs.PointAt(Number(r[i].Value), Number(r[i + 1].Value)) + elevation * ocs.AxisZ);
                    bulges.Add(0);
                }
                else if (r[i].Key == 42 && bulges.Count > 0)
                {
                    bulges[bulges.Count - 1] = Number(r[i].Value);
                }
            }
            if (((int)Number(r, 70, 0) & 1) == 1 && points.Count > 1)
            {
                points.Add(points[0]);
            }
            List<ICurve> pieces = new List<ICurve>();
            for (int i = 1; i < points.Count; i++)
            {
                Point3D p0 = points[i - 1], p1 = points[i];
                if (p0.DistanceTo(p1) == 0)
                {
                    continue;
                }
                double b = bulges[i - 1];
                if (b == 0)
                {
                    pieces.Add(new Line(p0, p1));
                    continue;
                }
                // The arc's middle point lies off the chord by the sagitta, to the right of the chord when the bulge is positive.
                Vector3D chord = p1 - p0;
                Vector3D right = Vector3D.Cross(chord, ocs.AxisZ);
                Point3D mid = p0 + 0.5 * chord + (b / 2) * right;
                pieces.Add(new Arc(p0, mid, p1, false));
            }
            return pieces.Count == 0 ? null : new CompositeCurve(pieces);
        }

        private Entity MakeInsert(List<KeyValuePair<int, string>> r, Plane ocs)
        {
            string name = Text(r, 2, "");
            Point3D basePoint = _target.Blocks.Contains(name) ? _target.Blocks[name].BasePoint : null;
            Point3D ins = Point(r, 10, null);
            double[,] frame = Transformation.FrameMatrix(new Point3D(), ocs.AxisX, ocs.AxisY, ocs.AxisZ);
            Transformation t = new Transformation(frame)
                * new Translation(ins.X, ins.Y, ins.Z)
                * new Rotation(Number(r, 50, 0) * Math.PI / 180, Vector3D.AxisZ)
                * new Scaling(Number(r, 41, 1), Number(r, 42, 1), Number(r, 43, 1));
            if (basePoint != null)
            {
                t = t * new Translation(-basePoint.X, -basePoint.Y, -basePoint.Z);
            }
            return new BlockReference(t, name);
        }

        /// <summary>Plane of a TEXT: the OCS turned by the rotation (code 50).</summary>
        private static Plane TextPlane(List<KeyValuePair<int, string>> r, Plane ocs)
        {
            double rot = Number(r, 50, 0) * Math.PI / 180;
            Vector3D x = Math.Cos(rot) * ocs.AxisX + Math.Sin(rot) * ocs.AxisY;
            Vector3D y = Vector3D.Cross(ocs.AxisZ, x);
            return new Plane(new Point3D(), x, y);
        }

        #endregion

        #region Group values

        private static bool Has(List<KeyValuePair<int, string>> r, int code)
        {
            return r.Exists(p => p.Key == code);
        }

        private static string Text(List<KeyValuePair<int, string>> r, int code, string fallback)
        {
            foreach (KeyValuePair<int, string> p in r)
            {
                if (p.Key == code)
                {
                    return p.Value;
                }
            }
            return fallback;
        }

        private static double Number(string s)
        {
            double d;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        private static double Number(List<KeyValuePair<int, string>> r, int code, double fallback)
        {
            string s = Text(r, code, null);
            return s == null ? fallback : Number(s);
        }

        /// <summary>Point of codes (code, code+10, code+20), in the OCS when ocs is not null (then null means world).</summary>
        private static Point3D Point(List<KeyValuePair<int, string>> r, int code, Plane ocs)
        {
            double x = Number(r, code, 0), y = Number(r, code + 10, 0), z = Number(r, code + 20, 0);
            return ocs == null ? new Point3D(x, y, z) : ocs.PointAt(x, y) + z * ocs.AxisZ;
        }

        private static Color TrueColor(string s)
        {
            return Color.FromArgb(255, Color.FromArgb((int)Number(s)));
        }

        /// <summary>Unit of a $INSUNITS code.</summary>
        internal static linearUnitsType UnitsFromDxf(int code)
        {
            switch (code)
            {
                case 1: return linearUnitsType.Inches;
                case 2: return linearUnitsType.Feet;
                case 3: return linearUnitsType.Miles;
                case 4: return linearUnitsType.Millimeters;
                case 5: return linearUnitsType.Centimeters;
                case 6: return linearUnitsType.Meters;
                case 7: return linearUnitsType.Kilometers;
                default: return linearUnitsType.Unitless;
            }
        }

        #endregion
    }
}
