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
    /// Reads a STEP (ISO 10303-21) file: one block per product holding a Brep for each solid and the faces of each
    /// surface model (planar and cylindrical faces bounded by lines and circles), and a block reference per product.
    /// </summary>
    public partial class ReadSTEP : ReadFileAsync
    {
        /// <summary>Creates the reader of a STEP file.</summary>
        public ReadSTEP(string fileName) : base(fileName)
        {
        }

        internal override void Read(StreamReader reader, BackgroundWorker worker)
        {
            // In this stub the reader turns only planar and cylindrical faces bounded by lines and
            // circles into geometry. Every other face is skipped and counted in Log. Eyeshot's
            // STEP import, by contrast, also translates freeform surfaces and curves such as
            // NURBS.
            new StepReader(this).Read(reader.ReadToEnd());
        }

        /// <summary>Sets the unit read.</summary>
        internal void SetUnits(linearUnitsType units)
        {
            Units = units;
        }

        /// <summary>Sets the log of what was skipped.</summary>
        internal void SetLog(string log)
        {
            Log = log;
        }
    }

    /// <summary>
    /// Writes the parameters' Breps and planar/cylindrical surfaces as a STEP AP214 file: one product per top-level
    /// block reference (its faces placed in world coordinates) and one for the loose faces.
    /// </summary>
    public partial class WriteSTEP : WriteFileAsync
    {
        /// <summary>Creates the writer of the given file.</summary>
        public WriteSTEP(WriteParamsWithUnits writeParams, string fileName) : base(writeParams, fileName)
        {
        }

        internal override void Write(StreamWriter writer)
        {
            int skipped;
            // In this stub only planar and cylindrical faces are collected for writing, and all
            // other entities or faces are counted as skipped. Eyeshot's STEP export also writes
            // general surfaces such as NURBS.
            List<FacePart> parts = FaceModel.Collect(Params.GetEntities(), Params.Blocks, Path.GetFileNameWithoutExtension(FileName), out skipped);
            writer.Write(new StepWriter().Write(parts, Params.Units, Path.GetFileName(FileName)));
            Log = skipped > 0 ? skipped + " entities or faces that are not planar or cylindrical faces were not written." : null;
        }
    }

    #endregion

    #region Writer

    /// <summary>Builds the text of a STEP file.</summary>
    internal sealed class StepWriter
    {
        private readonly StringBuilder _data = new StringBuilder();
        private readonly Dictionary<string, int> _vertices = new Dictionary<string, int>();
        private readonly Dictionary<string, int[]> _edges = new Dictionary<string, int[]>();
        private int _id;

        /// <summary>The whole file.</summary>
        internal string Write(List<FacePart> parts, linearUnitsType units, string fileName)
        {
            int app = Add("APPLICATION_CONTEXT('automotive design')");
            int length = LengthUnit(units);
            int angle = Add("(NAMED_UNIT(*)PLANE_ANGLE_UNIT()SI_UNIT($,.RADIAN.))");
            int solid = Add("(NAMED_UNIT(*)SI_UNIT($,.STERADIAN.)SOLID_ANGLE_UNIT())");
            int accuracy = Add("UNCERTAINTY_MEASURE_WITH_UNIT(LENGTH_MEASURE(1.E-06),#" + length + ",'distance_accuracy_value','')");
            int context = Add("(GEOMETRIC_REPRESENTATION_CONTEXT(3)GLOBAL_UNCERTAINTY_ASSIGNED_CONTEXT((#" + accuracy
                + "))GLOBAL_UNIT_ASSIGNED_CONTEXT((#" + length + ",#" + angle + ",#" + solid + "))REPRESENTATION_CONTEXT('',''))");
            int productContext = Add("PRODUCT_CONTEXT('',#" + app + ",'mechanical')");
            int definitionContext = Add("PRODUCT_DEFINITION_CONTEXT('part definition',#" + app + ",'design')");
            foreach (FacePart part in parts)
            {
                string name = Str(part.Name);
                List<int> items = new List<int>();
                foreach (List<Surface> faces in part.Solids)
                {
                    int shell = Add("CLOSED_SHELL(''," + Refs(faces.Select(Face)) + ")");
                    items.Add(Add("MANIFOLD_SOLID_BREP(''," + "#" + shell + ")"));
                }
                if (part.Surfaces.Count > 0)
                {
                    int shell = Add("OPEN_SHELL(''," + Refs(part.Surfaces.Select(Face)) + ")");
                    items.Add(Add("SHELL_BASED_SURFACE_MODEL('',(#" + shell + "))"));
                }
                items.Add(Axis(new Point3D(), Vector3D.AxisZ, Vector3D.AxisX));
                string repType = part.Surfaces.Count > 0 ? "MANIFOLD_SURFACE_SHAPE_REPRESENTATION" : "ADVANCED_BREP_SHAPE_REPRESENTATION";
                int rep = Add(repType + "(" + name + "," + Refs(items) + ",#" + context + ")");
                int product = Add("PRODUCT(" + name + "," + name + ",'',(#" + productContext + "))");
                int formation = Add("PRODUCT_DEFINITION_FORMATION('','',#" + product + ")");
                int definition = Add("PRODUCT_DEFINITION('design','',#" + formation + ",#" + definitionContext + ")");
                int shape = Add("PRODUCT_DEFINITION_SHAPE('','',#" + definition + ")");
                Add("SHAPE_DEFINITION_REPRESENTATION(#" + shape + ",#" + rep + ")");
            }
            return "ISO-10303-21;\r\nHEADER;\r\nFILE_DESCRIPTION((''),'2;1');\r\nFILE_NAME(" + Str(fileName) + ",'"
                + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)
                + "',(''),(''),'','','');\r\nFILE_SCHEMA(('AUTOMOTIVE_DESIGN { 1 0 10303 214 1 1 1 1 }'));\r\nENDSEC;\r\nDATA;\r\n"
                + _data + "ENDSEC;\r\nEND-ISO-10303-21;\r\n";
        }

        private int LengthUnit(linearUnitsType units)
        {
            switch (units)
            {
                case linearUnitsType.Centimeters:
                    return Add("(LENGTH_UNIT()NAMED_UNIT(*)SI_UNIT(.CENTI.,.METRE.))");
                case linearUnitsType.Meters:
                    return Add("(LENGTH_UNIT()NAMED_UNIT(*)SI_UNIT($,.METRE.))");
                case linearUnitsType.Kilometers:
                    return Add("(LENGTH_UNIT()NAMED_UNIT(*)SI_UNIT(.KILO.,.METRE.))");
                case linearUnitsType.Inches:
                case linearUnitsType.Feet:
                case linearUnitsType.Miles:
                    string name = units == linearUnitsType.Inches ? "INCH" : units == linearUnitsType.Feet ? "FOOT" : "MILE";
                    double mm = units == linearUnitsType.Inches ? 25.4 : units == linearUnitsType.Feet ? 304.8 : 1609344;
                    int milli = Add("(LENGTH_UNIT()NAMED_UNIT(*)SI_UNIT(.MILLI.,.METRE.))");
                    int measure = Add("LENGTH_MEASURE_WITH_UNIT(LENGTH_MEASURE(" + R(mm) + "),#" + milli + ")");
                    int exponents = Add("DIMENSIONAL_EXPONENTS(1.,0.,0.,0.,0.,0.,0.)");
                    return Add("(CONVERSION_BASED_UNIT('" + name + "',#" + measure + ")LENGTH_UNIT()NAMED_UNIT(#" + exponents + "))");
                default:
                    return Add("(LENGTH_UNIT()NAMED_UNIT(*)SI_UNIT(.MILLI.,.METRE.))");
            }
        }

        /// <summary>ADVANCED_FACE of a planar or cylindrical surface with its trim loops.</summary>
        private int Face(Surface s)
        {
            Plane f = s._frame;
            int surface = s._kind == Surface.Kind.Plane
                ? Add("PLANE('',#" + Axis(f.Origin, f.AxisZ, f.AxisX) + ")")
                : Add("CYLINDRICAL_SURFACE('',#" + Axis(f.Origin, f.AxisZ, f.AxisX) + "," + R(s._radius) + ")");
            List<int> bounds = new List<int>();
            for (int i = 0; i < s._loops.Count; i++)
            {
                int loop = Add("EDGE_LOOP(''," + Refs(FaceModel.Flatten(s._loops[i]).Select(OrientedEdge)) + ")");
                bounds.Add(Add((i == 0 ? "FACE_OUTER_BOUND" : "FACE_BOUND") + "('',#" + loop + ",.T.)"));
            }
            bool sense = s._kind == Surface.Kind.Plane || !s._inward;
            return Add("ADVANCED_FACE(''," + Refs(bounds) + ",#" + surface + "," + (sense ? ".T." : ".F.") + ")");
        }

        /// <summary>ORIENTED_EDGE of a line or arc; an edge already written by a neighbouring face is shared.</summary>
        private int OrientedEdge(ICurve c)
        {
            int v0 = Vertex(c.StartPoint), v1 = Vertex(c.EndPoint);
            Point3D mid = c.PointAt(c.Domain.Mid);
            string key = Math.Min(v0, v1) + "/" + Math.Max(v0, v1) + "/" + Key(mid);
            int[] edge;
            if (!_edges.TryGetValue(key, out edge))
            {
                int curve;
                if (c is Arc a)
                {
                    curve = Add("CIRCLE('',#" + Axis(a.Center, FaceModel.ArcNormal(a), a.Plane.AxisX) + "," + R(a.Radius) + ")");
                }
                else
                {
                    Vector3D d = c.EndPoint - c.StartPoint;
                    int vector = Add("VECTOR('',#" + Direction(d) + "," + R(d.Length) + ")");
                    curve = Add("LINE('',#" + Point(c.StartPoint) + ",#" + vector + ")");
                }
                edge = new[] { Add("EDGE_CURVE('',#" + v0 + ",#" + v1 + ",#" + curve + ",.T.)"), v0 };
                _edges[key] = edge;
            }
            return Add("ORIENTED_EDGE('',*,*,#" + edge[0] + "," + (edge[1] == v0 ? ".T." : ".F.") + ")");
        }

        private int Vertex(Point3D p)
        {
            string key = Key(p);
            int id;
            if (!_vertices.TryGetValue(key, out id))
            {
                id = Add("VERTEX_POINT('',#" + Point(p) + ")");
                _vertices[key] = id;
            }
            return id;
        }

        private static string Key(Point3D p)
        {
            return Math.Round(p.X, 6).ToString(CultureInfo.InvariantCulture) + "," + Math.Round(p.Y, 6).ToString(CultureInfo.InvariantCulture)
                + "," + Math.Round(p.Z, 6).ToString(CultureInfo.InvariantCulture);
        }

        private int Axis(Point3D origin, Vector3D z, Vector3D x)
        {
            return Add("AXIS2_PLACEMENT_3D('',#" + Point(origin) + ",#" + Direction(z) + ",#" + Direction(x) + ")");
        }

        private int Point(Point3D p)
        {
            return Add("CARTESIAN_POINT('',(" + R(p.X) + "," + R(p.Y) + "," + R(p.Z) + "))");
        }

        private int Direction(Vector3D v)
        {
            Vector3D d = (Vector3D)v.Clone();
            d.Normalize();
            return Add("DIRECTION('',(" + R(d.X) + "," + R(d.Y) + "," + R(d.Z) + "))");
        }

        private int Add(string text)
        {
            _id++;
            _data.Append('#').Append(_id).Append('=').Append(text).Append(";\r\n");
            return _id;
        }

        private static string Refs(IEnumerable<int> ids)
        {
            return "(" + string.Join(",", ids.Select(i => "#" + i)) + ")";
        }

        private static string Str(string s)
        {
            return "'" + (s ?? "").Replace("'", "''") + "'";
        }

        /// <summary>A STEP real (always with a decimal point).</summary>
        internal static string R(double v)
        {
            string s = v.ToString("R", CultureInfo.InvariantCulture);
            int e = s.IndexOf('E');
            if (s.IndexOf('.') < 0)
            {
                s = e < 0 ? s + "." : s.Insert(e, ".");
            }
            return s;
        }
    }

    #endregion

    #region Reader

    /// <summary>Parses the DATA section of a STEP file and builds the parts.</summary>
    internal sealed class StepReader
    {
        /// <summary>An instance (or, for a complex instance, its first part with the others in Parts).</summary>
        private sealed class Item
        {
            internal string Type;
            internal List<object> Args;
            internal List<Item> Parts;
        }

        private sealed class Ref
        {
            internal int Id;
        }

        private sealed class EnumValue
        {
            internal string Value;
        }

        private readonly ReadSTEP _target;
        private readonly Dictionary<int, Item> _items = new Dictionary<int, Item>();
        private string _s;
        private int _i;
        private int _skipped;

        internal StepReader(ReadSTEP target)
        {
            _target = target;
        }

        #region Parts

        internal void Read(string text)
        {
            _s = text;
            _i = text.IndexOf("DATA;", StringComparison.Ordinal);
            if (_i < 0)
            {
                throw new InvalidDataException("No DATA section in the STEP file.");
            }
            _i += 5;
            ParseData();
            _target.SetUnits(ReadUnits());

            Dictionary<int, string> repNames = new Dictionary<int, string>();
            foreach (Item sdr in Typed("SHAPE_DEFINITION_REPRESENTATION"))
            {
                Item product = Get(Get(Get(Get(sdr.Args[0])?.Args[2])?.Args[2])?.Args[2]);
                if (product != null && sdr.Args[1] is Ref rep)
                {
                    repNames[rep.Id] = product.Args[0] as string ?? product.Args[1] as string;
                }
            }
            foreach (KeyValuePair<int, Item> kv in _items)
            {
                Item rel = Part(kv.Value, "SHAPE_REPRESENTATION_RELATIONSHIP") ?? Part(kv.Value, "REPRESENTATION_RELATIONSHIP");
                if (rel != null && rel.Args.Count > 3 && rel.Args[2] is Ref r1 && rel.Args[3] is Ref r2)
                {
                    string name;
                    if (repNames.TryGetValue(r1.Id, out name) && !repNames.ContainsKey(r2.Id))
                    {
                        repNames[r2.Id] = name;
                    }
                    else if (repNames.TryGetValue(r2.Id, out name) && !repNames.ContainsKey(r1.Id))
                    {
                        repNames[r1.Id] = name;
                    }
                }
            }
            Dictionary<int, string> shapeNames = new Dictionary<int, string>();
            foreach (KeyValuePair<int, string> rep in repNames)
            {
                Item r = _items[rep.Key];
                foreach (Ref item in (r.Args.Count > 1 ? r.Args[1] as List<object> : null)?.OfType<Ref>() ?? Enumerable.Empty<Ref>())
                {
                    shapeNames[item.Id] = rep.Value;
                }
            }

            string fileName = Path.GetFileNameWithoutExtension(_target.FileName);
            Dictionary<string, List<Entity>> parts = new Dictionary<string, List<Entity>>();
            foreach (KeyValuePair<int, Item> kv in _items.OrderBy(k => k.Key))
            {
                List<Entity> content = new List<Entity>();
                if (kv.Value.Type == "MANIFOLD_SOLID_BREP" || kv.Value.Type == "BREP_WITH_VOIDS")
                {
                    List<Surface> faces = Faces(Get(kv.Value.Args[1]));
                    if (faces.Count > 0)
                    {
                        content.Add(new Brep(faces));
                    }
                }
                else if (kv.Value.Type == "SHELL_BASED_SURFACE_MODEL")
                {
                    foreach (object shell in (List<object>)kv.Value.Args[1])
                    {
                        content.AddRange(Faces(Get(shell)));
                    }
                }
                if (content.Count > 0)
                {
                    string name;
                    if (!shapeNames.TryGetValue(kv.Key, out name))
                    {
                        name = fileName;
                    }
                    if (!parts.ContainsKey(name))
                    {
                        parts[name] = new List<Entity>();
                    }
                    parts[name].AddRange(content);
                }
            }
            foreach (KeyValuePair<string, List<Entity>> part in parts)
            {
                FaceModel.AddPart(_target, part.Key, part.Value);
            }
            _target.SetLog(_skipped > 0 ? _skipped + " faces with surfaces or edges other than planes, cylinders, lines and circles were skipped." : null);
        }

        /// <summary>The length unit of the representation context (else of the first length unit).</summary>
        private linearUnitsType ReadUnits()
        {
            IEnumerable<Item> units = _items.Values;
            Item context = _items.Values.Select(i => Part(i, "GLOBAL_UNIT_ASSIGNED_CONTEXT")).FirstOrDefault(p => p != null);
            if (context != null)
            {
                units = ((List<object>)context.Args[0]).Select(Get).Where(i => i != null);
            }
            foreach (Item item in units)
            {
                if (Part(item, "LENGTH_UNIT") == null)
                {
                    continue;
                }
                Item conversion = Part(item, "CONVERSION_BASED_UNIT");
                switch (((conversion?.Args[0] as string) ?? "").ToUpperInvariant())
                {
                    case "INCH": return linearUnitsType.Inches;
                    case "FOOT": return linearUnitsType.Feet;
                    case "MILE": return linearUnitsType.Miles;
                }
                Item si = Part(item, "SI_UNIT");
                if (si != null && si.Args.Count > 1 && (si.Args[1] as EnumValue)?.Value == "METRE")
                {
                    switch ((si.Args[0] as EnumValue)?.Value)
                    {
                        case "CENTI": return linearUnitsType.Centimeters;
                        case "KILO": return linearUnitsType.Kilometers;
                        case "$": return linearUnitsType.Meters;
                    }
                }
                return linearUnitsType.Millimeters;
            }
            return linearUnitsType.Millimeters;
        }

        #endregion

        #region Geometry

        /// <summary>The supported faces of a shell (the others are counted as skipped).</summary>
        private List<Surface> Faces(Item shell)
        {
            List<Surface> r = new List<Surface>();
            if (shell?.Type == "ORIENTED_CLOSED_SHELL")
            {
                shell = Get(shell.Args[2]);
            }
            foreach (object f in (shell?.Args[1] as List<object>) ?? new List<object>())
            {
                Surface s = Face(Get(f));
                if (s == null)
                {
                    _skipped++;
                }
                else
                {
                    r.Add(s);
                }
            }
            return r;
        }

        private Surface Face(Item face)
        {
            if (face == null || (face.Type != "ADVANCED_FACE" && face.Type != "FACE_SURFACE"))
            {
                return null;
            }
            Item surface = Get(face.Args[2]);
            bool sense = Bool(face.Args[3]);
            List<List<ICurve>> loops = new List<List<ICurve>>();
            foreach (object b in (List<object>)face.Args[1])
            {
                Item bound = Get(b);
                Item loop = Get(bound.Args[1]);
                if (loop.Type != "EDGE_LOOP")
                {
                    continue;
                }
                List<ICurve> curves = new List<ICurve>();
                foreach (object o in (List<object>)loop.Args[1])
                {
                    Item oriented = Get(o);
                    ICurve c = EdgeCurve(Get(oriented.Args[3]));
                    if (c == null)
                    {
                        return null;
                    }
                    if (!Bool(oriented.Args[4]))
                    {
                        c.Reverse();
                    }
                    curves.Add(c);
                }
                if (!Bool(bound.Args[2]))
                {
                    curves.Reverse();
                    curves.ForEach(c => c.Reverse());
                }
                loops.Insert(bound.Type == "FACE_OUTER_BOUND" ? 0 : loops.Count, curves);
            }
            if (surface.Type == "PLANE")
            {
                Plane p = Axis(surface.Args[1]);
                if (!sense)
                {
                    p = new Plane(p.Origin, p.AxisX, -1 * p.AxisY);
                }
                return new PlanarSurface(p, loops);
            }
            if (surface.Type == "CYLINDRICAL_SURFACE")
            {
                return FaceModel.MakeCylinder(Axis(surface.Args[1]), Number(surface.Args[2]), loops, !sense);
            }
            return null;
        }

        /// <summary>The edge from its first to its second vertex: a line, or an arc/circle of its circle.</summary>
        private ICurve EdgeCurve(Item edge)
        {
            Point3D a = VertexPoint(edge.Args[1]), b = VertexPoint(edge.Args[2]);
            Item curve = Get(edge.Args[3]);
            while (curve != null && (curve.Type == "SURFACE_CURVE" || curve.Type == "SEAM_CURVE"))
            {
                curve = Get(curve.Args[1]);
            }
            if (curve?.Type == "LINE")
            {
                return new Line(a, b);
            }
            if (curve?.Type == "CIRCLE")
            {
                Plane frame = Axis(curve.Args[1]);
                if (!Bool(edge.Args[4]))
                {
                    frame = new Plane(frame.Origin, frame.AxisX, -1 * frame.AxisY);
                }
                return FaceModel.MakeArc(frame, Number(curve.Args[2]), a, b);
            }
            return null;
        }

        private Point3D VertexPoint(object vertex)
        {
            return CartesianPoint(Get(vertex).Args[1]);
        }

        private Point3D CartesianPoint(object o)
        {
            List<object> c = (List<object>)Get(o).Args[1];
            return new Point3D(Number(c[0]), c.Count > 1 ? Number(c[1]) : 0, c.Count > 2 ? Number(c[2]) : 0);
        }

        /// <summary>AXIS2_PLACEMENT_3D as a plane (origin, X = ref direction, Z = axis).</summary>
        private Plane Axis(object o)
        {
            Item a = Get(o);
            Point3D origin = CartesianPoint(a.Args[1]);
            Vector3D z = a.Args[2] is Ref ? Direction(a.Args[2]) : Vector3D.AxisZ;
            if (!(a.Args[3] is Ref))
            {
                return new Plane(origin, z);
            }
            Vector3D x = Direction(a.Args[3]);
            return new Plane(origin, x, Vector3D.Cross(z, x));
        }

        private Vector3D Direction(object o)
        {
            List<object> c = (List<object>)Get(o).Args[1];
            return new Vector3D(Number(c[0]), Number(c[1]), c.Count > 2 ? Number(c[2]) : 0);
        }

        #endregion

        #region Values

        private IEnumerable<Item> Typed(string type)
        {
            return _items.Values.Where(i => i.Type == type);
        }

        private Item Get(object o)
        {
            Item item;
            return o is Ref r && _items.TryGetValue(r.Id, out item) ? item : null;
        }

        /// <summary>The part of that type of a (complex) instance.</summary>
        private static Item Part(Item item, string type)
        {
            return item.Parts?.Find(p => p.Type == type) ?? (item.Type == type ? item : null);
        }

        private static bool Bool(object o)
        {
            return !(o is EnumValue e) || e.Value != "F";
        }

        private static double Number(object o)
        {
            return o is double d ? d : 0;
        }

        #endregion

        #region Parser

        private void ParseData()
        {
            while (true)
            {
                SkipBlanks();
                if (_i >= _s.Length || _s[_i] != '#')
                {
                    return;
                }
                _i++;
                int id = (int)ReadNumber();
                SkipBlanks();
                _i++;
                SkipBlanks();
                Item item;
                if (_s[_i] == '(')
                {
                    _i++;
                    List<Item> parts = new List<Item>();
                    SkipBlanks();
                    while (_s[_i] != ')')
                    {
                        parts.Add(ParseInstance());
                        SkipBlanks();
                    }
                    _i++;
                    item = new Item { Type = parts[0].Type, Args = parts[0].Args, Parts = parts };
                }
                else
                {
                    item = ParseInstance();
                }
                _items[id] = item;
                SkipBlanks();
                _i++;
            }
        }

        private Item ParseInstance()
        {
            int start = _i;
            while (char.IsLetterOrDigit(_s[_i]) || _s[_i] == '_' || _s[_i] == '-')
            {
                _i++;
            }
            string type = _s.Substring(start, _i - start).ToUpperInvariant();
            SkipBlanks();
            _i++;
            return new Item { Type = type, Args = ParseList() };
        }

        /// <summary>Values up to the closing parenthesis (the opening one already read).</summary>
        private List<object> ParseList()
        {
            List<object> list = new List<object>();
            while (true)
            {
                SkipBlanks();
                char c = _s[_i];
                if (c == ')')
                {
                    _i++;
                    return list;
                }
                if (c == ',')
                {
                    _i++;
                    continue;
                }
                list.Add(ParseValue());
            }
        }

        private object ParseValue()
        {
            char c = _s[_i];
            switch (c)
            {
                case '#':
                    _i++;
                    return new Ref { Id = (int)ReadNumber() };
                case '\'':
                    StringBuilder sb = new StringBuilder();
                    for (_i++; _i < _s.Length; _i++)
                    {
                        if (_s[_i] == '\'')
                        {
                            if (_i + 1 < _s.Length && _s[_i + 1] == '\'')
                            {
                                sb.Append('\'');
                                _i++;
                                continue;
                            }
                            break;
                        }
                        sb.Append(_s[_i]);
                    }
                    _i++;
                    return sb.ToString();
                case '(':
                    _i++;
                    return ParseList();
                case '$':
                case '*':
                    _i++;
                    return new EnumValue { Value = c.ToString() };
                case '.':
                    int end = _s.IndexOf('.', _i + 1);
                    string value = _s.Substring(_i + 1, end - _i - 1);
                    _i = end + 1;
                    return new EnumValue { Value = value };
            }
            if (char.IsLetter(c))
            {
                return ParseInstance();
            }
            return ReadNumber();
        }

        private double ReadNumber()
        {
            int start = _i;
            while (_i < _s.Length && "0123456789+-.Ee".IndexOf(_s[_i]) >= 0)
            {
                _i++;
            }
            double d;
            double.TryParse(_s.Substring(start, _i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            return d;
        }

        private void SkipBlanks()
        {
            while (_i < _s.Length)
            {
                if (char.IsWhiteSpace(_s[_i]))
                {
                    _i++;
                }
                else if (_s[_i] == '/' && _i + 1 < _s.Length && _s[_i + 1] == '*')
                {
                    int end = _s.IndexOf("*/", _i + 2, StringComparison.Ordinal);
                    _i = end < 0 ? _s.Length : end + 2;
                }
                else
                {
                    return;
                }
            }
        }

        #endregion
    }

    #endregion
}
