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
    /// The AutoCAD Color Index palette (1..255) and its nearest-colour lookup.
    /// </summary>
    internal static class Aci
    {
        private static readonly Color[] _palette = BuildPalette();

        /// <summary>Colour of index 1..255.</summary>
        internal static Color ToColor(int index)
        {
            return _palette[Math.Max(1, Math.Min(255, index))];
        }

        /// <summary>Nearest index to the colour; exact tells whether the palette holds it (black is index 7).</summary>
        internal static int FromColor(Color c, out bool exact)
        {
            if (c.R == 0 && c.G == 0 && c.B == 0)
            {
                exact = false;
                return 7;
            }
            int best = 7, bestDist = int.MaxValue;
            for (int i = 1; i < 256; i++)
            {
                Color p = _palette[i];
                int d = (p.R - c.R) * (p.R - c.R) + (p.G - c.G) * (p.G - c.G) + (p.B - c.B) * (p.B - c.B);
                if (d < bestDist)
                {
                    best = i;
                    bestDist = d;
                }
            }
            exact = bestDist == 0;
            return best;
        }

        private static Color[] BuildPalette()
        {
            Color[] p = new Color[256];
            p[0] = Color.Black;
            int[][] first = { new[] { 255, 0, 0 }, new[] { 255, 255, 0 }, new[] { 0, 255, 0 }, new[] { 0, 255, 255 },
                new[] { 0, 0, 255 }, new[] { 255, 0, 255 }, new[] { 255, 255, 255 }, new[] { 128, 128, 128 }, new[] { 192, 192, 192 } };
            for (int i = 1; i <= 9; i++)
            {
                p[i] = Color.FromArgb(first[i - 1][0], first[i - 1][1], first[i - 1][2]);
            }
            double[] values = { 1.0, 0.8, 0.6, 0.5, 0.3 };
            for (int i = 10; i < 250; i++)
            {
                double hue = (i / 10 - 1) * 15.0;
                double v = values[(i % 10) / 2];
                double s = i % 2 == 0 ? 1.0 : 0.5;
                p[i] = FromHsv(hue, s, v);
            }
            int[] greys = { 51, 91, 132, 173, 214, 255 };
            for (int i = 250; i < 256; i++)
            {
                p[i] = Color.FromArgb(greys[i - 250], greys[i - 250], greys[i - 250]);
            }
            return p;
        }

        private static Color FromHsv(double hue, double s, double v)
        {
            double c = v * s, x = c * (1 - Math.Abs(hue / 60 % 2 - 1)), m = v - c;
            // (r, g, b) of each 60-degree sector, as 0 = none, 1 = x, 2 = c
            int[][] sectors = { new[] { 2, 1, 0 }, new[] { 1, 2, 0 }, new[] { 0, 2, 1 }, new[] { 0, 1, 2 }, new[] { 1, 0, 2 }, new[] { 2, 0, 1 } };
            int[] k = sectors[(int)(hue / 60) % 6];
            double[] part = { 0, x, c };
            return Color.FromArgb((int)Math.Round((part[k[0]] + m) * 255), (int)Math.Round((part[k[1]] + m) * 255), (int)Math.Round((part[k[2]] + m) * 255));
        }
    }

    /// <summary>
    /// Writes entities, layers, line types and blocks as an ASCII DXF file (HEADER, TABLES, BLOCKS, ENTITIES).
    /// </summary>
    internal sealed class DxfWriter
    {
        private readonly TextWriter _w;

        /// <summary>Blocks that block references name.</summary>
        internal BlockKeyedCollection Blocks { get; set; } = new BlockKeyedCollection();

        /// <summary>Model given to Dimension.ConvertToCurves (may be null).</summary>
        internal Model Model { get; set; }

        /// <summary>Writes every attribute visible.</summary>
        internal bool AttributesAlwaysVisible { get; set; }

        /// <summary>Writer over an opened file.</summary>
        internal DxfWriter(TextWriter writer)
        {
            _w = writer;
        }

        #region File

        /// <summary>Writes the whole file.</summary>
        internal void WriteFile(string acadVersion, linearUnitsType units, IEnumerable<Layer> layers, IEnumerable<KeyValuePair<string, float[]>> lineTypes, IEnumerable<Entity> entities)
        {
            Section("HEADER");
            Pair(9, "$ACADVER");
            Pair(1, acadVersion);
            Pair(9, "$INSUNITS");
            Pair(70, UnitsToDxf(units).ToString(CultureInfo.InvariantCulture));
            EndSection();

            Section("TABLES");
            List<KeyValuePair<string, float[]>> types = new List<KeyValuePair<string, float[]>> { new KeyValuePair<string, float[]>("Continuous", new float[0]) };
            types.AddRange(lineTypes);
            Table("LTYPE");
            foreach (KeyValuePair<string, float[]> t in types)
            {
                Pair(0, "LTYPE");
                Pair(2, t.Key);
                Pair(70, "0");
                Pair(3, "");
                Pair(72, "65");
                Pair(73, t.Value.Length.ToString(CultureInfo.InvariantCulture));
                double total = 0;
                foreach (float f in t.Value)
                {
                    total += Math.Abs(f);
                }
                Pair(40, total);
                foreach (float f in t.Value)
                {
                    Pair(49, f);
                    Pair(74, "0");
                }
            }
            Pair(0, "ENDTAB");
            Table("LAYER");
            foreach (Layer layer in layers)
            {
                bool exact;
                int aci = Aci.FromColor(layer.Color, out exact);
                Pair(0, "LAYER");
                Pair(2, layer.Name);
                Pair(70, "0");
                Pair(62, (layer.Visible ? aci : -aci).ToString(CultureInfo.InvariantCulture));
                if (!exact)
                {
                    Pair(420, (layer.Color.ToArgb() & 0xFFFFFF).ToString(CultureInfo.InvariantCulture));
                }
                Pair(6, "Continuous");
            }
            Pair(0, "ENDTAB");
            EndSection();

            Section("BLOCKS");
            foreach (Block block in Blocks)
            {
                if (block == Model?.RootBlock)
                {
                    continue;
                }
                Pair(0, "BLOCK");
                Pair(8, "0");
                Pair(2, block.Name);
                Pair(70, "0");
                Point(10, block.BasePoint);
                Pair(3, block.Name);
                foreach (Entity e in block.Entities)
                {
                    WriteEntity(e);
                }
                Pair(0, "ENDBLK");
                Pair(8, "0");
            }
            EndSection();

            Section("ENTITIES");
            foreach (Entity e in entities)
            {
                WriteEntity(e);
            }
            EndSection();
            Pair(0, "EOF");
        }

        /// <summary>$INSUNITS code of a unit.</summary>
        internal static int UnitsToDxf(linearUnitsType units)
        {
            switch (units)
            {
                case linearUnitsType.Inches: return 1;
                case linearUnitsType.Feet: return 2;
                case linearUnitsType.Miles: return 3;
                case linearUnitsType.Millimeters: return 4;
                case linearUnitsType.Centimeters: return 5;
                case linearUnitsType.Meters: return 6;
                case linearUnitsType.Kilometers: return 7;
                default: return 0;
            }
        }

        #endregion

        #region Entities

        /// <summary>Writes one entity (block references the exploded way when they are not in the XY plane).</summary>
        internal void WriteEntity(Entity e)
        {
            if (e is BlockReference br)
            {
                WriteInsert(br);
            }
            else if (e is Dimension dim)
            {
                foreach (Entity piece in dim.ConvertToCurves(Model) ?? new Entity[0])
                {
                    piece.LayerName = dim.LayerName;
                    piece.Color = dim.Color;
                    piece.ColorMethod = dim.ColorMethod;
                    WriteEntity(piece);
                }
            }
            else if (e is Entities.Attribute att)
            {
                Head("ATTDEF", e);
                WriteTextBody(att);
                Pair(3, att.Tag);
                Pair(2, att.Tag);
                Pair(70, AttributesAlwaysVisible || att.Visible ? "0" : "1");
            }
            else if (e is Text text)
            {
                Head("TEXT", e);
                WriteTextBody(text);
            }
            else if (e is Arc arc)
            {
                WriteArc(arc);
            }
            else if (e is Line line)
            {
                Head("LINE", e);
                Point(10, line.StartPoint);
                Point(11, line.EndPoint);
            }
            else if (!(e is CompositeCurve cc) || !WritePolyline(cc))
            {
                WriteAsLines(e);
            }
        }

        private void WriteTextBody(Text text)
        {
            Plane ocs = new Plane(new Point3D(), text.Plane.AxisZ);
            Point(10, ToOcs(ocs, text.InsertionPoint));
            Pair(40, text.Height);
            Pair(1, text.TextString ?? "");
            Pair(50, Angle(ocs, text.Plane.AxisX) * 180 / Math.PI);
            Extrusion(ocs);
        }

        private void WriteArc(Arc arc)
        {
            Vector3D normal = (Vector3D)arc.Plane.AxisZ.Clone();
            if (arc.Domain.t1 < arc.Domain.t0)
            {
                normal.Negate();
            }
            Plane ocs = new Plane(new Point3D(), normal);
            bool full = arc is Circle || Math.Abs(arc.Domain.Length) >= 2 * Math.PI - 1e-9;
            Head(full ? "CIRCLE" : "ARC", arc);
            Point(10, ToOcs(ocs, arc.Center));
            Pair(40, arc.Radius);
            if (!full)
            {
                Pair(50, Angle(ocs, arc.StartPoint - arc.Center) * 180 / Math.PI);
                Pair(51, Angle(ocs, arc.EndPoint - arc.Center) * 180 / Math.PI);
            }
            Extrusion(ocs);
        }

        /// <summary>Writes a chain of lines and arcs lying in a plane z = constant as an LWPOLYLINE; false when it is not one.</summary>
        private bool WritePolyline(CompositeCurve cc)
        {
            if (cc.CurveList == null || cc.CurveList.Count == 0)
            {
                return false;
            }
            double z = cc.StartPoint.Z, tol = 1e-9 * Math.Max(1, cc.Length());
            List<Point3D> points = new List<Point3D> { cc.StartPoint };
            List<double> bulges = new List<double>();
            foreach (ICurve piece in cc.CurveList)
            {
                Point3D current = points[points.Count - 1];
                bool forward = piece.StartPoint.DistanceTo(current) <= tol;
                if (!forward && piece.EndPoint.DistanceTo(current) > tol)
                {
                    return false;
                }
                Point3D next = forward ? piece.EndPoint : piece.StartPoint;
                if (Math.Abs(next.Z - z) > tol)
                {
                    return false;
                }
                double bulge = 0;
                if (piece is Arc a)
                {
                    if (Math.Abs(Math.Abs(a.Plane.AxisZ.Z) - 1) > 1e-9 || Math.Abs(a.Domain.Length) >= 2 * Math.PI - 1e-9)
                    {
                        return false;
                    }
                    bool ccw = (a.Plane.AxisZ.Z > 0) == (a.Domain.t1 >= a.Domain.t0) == forward;
                    bulge = Math.Tan(Math.Abs(a.Domain.Length) / 4) * (ccw ? 1 : -1);
                }
                else if (!(piece is Line))
                {
                    return false;
                }
                bulges.Add(bulge);
                points.Add(next);
            }
            bool closed = points[0].DistanceTo(points[points.Count - 1]) <= tol;
            if (closed)
            {
                points.RemoveAt(points.Count - 1);
            }
            Head("LWPOLYLINE", cc);
            Pair(90, points.Count.ToString(CultureInfo.InvariantCulture));
            Pair(70, closed ? "1" : "0");
            Pair(38, z);
            for (int i = 0; i < points.Count; i++)
            {
                Pair(10, points[i].X);
                Pair(20, points[i].Y);
                if (i < bulges.Count && bulges[i] != 0)
                {
                    Pair(42, bulges[i]);
                }
            }
            return true;
        }

        /// <summary>Writes the entity's wires as LINE segments.</summary>
        private void WriteAsLines(Entity e)
        {
            List<Point3D[]> wires = new List<Point3D[]>();
            e.CollectWires(Blocks, null, wires);
            foreach (Point3D[] wire in wires)
            {
                for (int i = 1; i < wire.Length; i++)
                {
                    Head("LINE", e);
                    Point(10, wire[i - 1]);
                    Point(11, wire[i]);
                }
            }
        }

        /// <summary>Writes an INSERT when the reference's transformation keeps the XY plane, else the block's entities transformed.</summary>
        private void WriteInsert(BlockReference br)
        {
            if (!Blocks.Contains(br.BlockName))
            {
                return;
            }
            Transformation t = br.EntityTransformation(Blocks);
            double[,] m = t.Matrix;
            double sx = Math.Sqrt(m[0, 0] * m[0, 0] + m[1, 0] * m[1, 0]);
            double rot = Math.Atan2(m[1, 0], m[0, 0]);
            double sy = -m[0, 1] * Math.Sin(rot) + m[1, 1] * Math.Cos(rot);
            double shear = m[0, 1] * Math.Cos(rot) + m[1, 1] * Math.Sin(rot);
            bool planar = Math.Abs(m[2, 0]) < 1e-12 && Math.Abs(m[2, 1]) < 1e-12 && Math.Abs(m[0, 2]) < 1e-12
                && Math.Abs(m[1, 2]) < 1e-12 && m[2, 2] > 0 && Math.Abs(shear) < 1e-9 && sx > 0 && m[3, 3] == 1;
            if (!planar)
            {
                foreach (Entity child in br.Explode(Blocks, false))
                {
                    WriteEntity(child);
                }
                return;
            }
            // DXF places the block's base point at the insertion point.
            Head("INSERT", br);
            Pair(2, br.BlockName);
            Point(10, t.Apply(Blocks[br.BlockName].BasePoint));
            Pair(41, sx);
            Pair(42, sy);
            Pair(43, m[2, 2]);
            Pair(50, rot * 180 / Math.PI);
        }

        #endregion

        #region Group codes

        /// <summary>Entity type, layer, line type, colour and visibility.</summary>
        private void Head(string type, Entity e)
        {
            Pair(0, type);
            Pair(8, string.IsNullOrEmpty(e.LayerName) ? "0" : e.LayerName);
            if (e.LineTypeMethod == colorMethodType.byEntity && !string.IsNullOrEmpty(e.LineTypeName))
            {
                Pair(6, e.LineTypeName);
            }
            if (e.ColorMethod == colorMethodType.byEntity)
            {
                bool exact;
                Pair(62, Aci.FromColor(e.Color, out exact).ToString(CultureInfo.InvariantCulture));
                if (!exact)
                {
                    Pair(420, (e.Color.ToArgb() & 0xFFFFFF).ToString(CultureInfo.InvariantCulture));
                }
            }
            else
            {
                Pair(62, e.ColorMethod == colorMethodType.byParent ? "0" : "256");
            }
            if (!e.Visible && !(e is Entities.Attribute))
            {
                Pair(60, "1");
            }
        }

        private void Section(string name)
        {
            Pair(0, "SECTION");
            Pair(2, name);
        }

        private void EndSection()
        {
            Pair(0, "ENDSEC");
        }

        private void Table(string name)
        {
            Pair(0, "TABLE");
            Pair(2, name);
            Pair(70, "0");
        }

        private void Pair(int code, string value)
        {
            _w.WriteLine(code.ToString(CultureInfo.InvariantCulture).PadLeft(3));
            _w.WriteLine(value);
        }

        private void Pair(int code, double value)
        {
            Pair(code, value.ToString("R", CultureInfo.InvariantCulture));
        }

        private void Point(int code, Point3D p)
        {
            Pair(code, p.X);
            Pair(code + 10, p.Y);
            Pair(code + 20, p.Z);
        }

        /// <summary>Writes 210/220/230 when the OCS normal is not +Z.</summary>
        private void Extrusion(Plane ocs)
        {
            Vector3D n = ocs.AxisZ;
            if (Math.Abs(n.X) > 1e-12 || Math.Abs(n.Y) > 1e-12 || n.Z < 0)
            {
                Pair(210, n.X);
                Pair(220, n.Y);
                Pair(230, n.Z);
            }
        }

        /// <summary>Coordinates of a world point in the object coordinate system.</summary>
        private static Point3D ToOcs(Plane ocs, Point3D p)
        {
            Vector3D v = new Vector3D(p.X, p.Y, p.Z);
            return new Point3D(Vector3D.Dot(v, ocs.AxisX), Vector3D.Dot(v, ocs.AxisY), Vector3D.Dot(v, ocs.AxisZ));
        }

        /// <summary>Angle (radians, 0..2pi) of a direction in the OCS XY plane.</summary>
        private static double Angle(Plane ocs, Vector3D d)
        {
            double a = Math.Atan2(Vector3D.Dot(d, ocs.AxisY), Vector3D.Dot(d, ocs.AxisX));
            return a < 0 ? a + 2 * Math.PI : a;
        }

        #endregion
    }
}
