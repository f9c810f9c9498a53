// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{
    /// <summary>
    /// A part of a STEP/IGES file: its solids (face lists) and loose faces, in world coordinates.
    /// </summary>
    internal sealed class FacePart
    {
        internal FacePart(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        internal List<List<Surface>> Solids { get; } = new List<List<Surface>>();

        internal List<Surface> Surfaces { get; } = new List<Surface>();
    }

    /// <summary>
    /// What the STEP and IGES translators share: grouping entities into parts, flattening trim loops into lines and
    /// arcs, and building faces and parts back.
    /// </summary>
    internal static class FaceModel
    {
        #region Writing

        /// <summary>
        /// One part per top-level block reference (named after its block, nested references merged) and one part
        /// named looseName for the top-level Breps and surfaces. Only planar and cylindrical faces are kept;
        /// skipped counts the other entities and faces.
        /// </summary>
        internal static List<FacePart> Collect(IEnumerable<Entity> entities, BlockKeyedCollection blocks, string looseName, out int skipped)
        {
            skipped = 0;
            List<FacePart> parts = new List<FacePart>();
            FacePart loose = new FacePart(looseName);
            foreach (Entity e in entities)
            {
                if (e is BlockReference br)
                {
                    FacePart part = new FacePart(br.BlockName);
                    Add(e, null, part, blocks, ref skipped);
                    parts.Add(part);
                }
                else
                {
                    Add(e, null, loose, blocks, ref skipped);
                }
            }
            if (loose.Solids.Count + loose.Surfaces.Count > 0)
            {
                parts.Add(loose);
            }
            return parts;
        }

        private static void Add(Entity e, Transformation t, FacePart part, BlockKeyedCollection blocks, ref int skipped)
        {
            if (e is BlockReference br && blocks != null && blocks.Contains(br.BlockName))
            {
                Transformation own = br.EntityTransformation(blocks);
                foreach (Entity child in blocks[br.BlockName].Entities)
                {
                    Add(child, t == null ? own : t * own, part, blocks, ref skipped);
                }
            }
            else if (e is Brep brep)
            {
                List<Surface> faces = Placed(brep.ConvertToSurfaces(), t, ref skipped);
                if (faces.Count > 0)
                {
                    part.Solids.Add(faces);
                }
            }
            else if (e is Surface s)
            {
                part.Surfaces.AddRange(Placed(new[] { (Surface)s.Clone() }, t, ref skipped));
            }
            else
            {
                skipped++;
            }
        }

        /// <summary>The planar and cylindrical faces, transformed by t.</summary>
        private static List<Surface> Placed(IEnumerable<Surface> faces, Transformation t, ref int skipped)
        {
            List<Surface> r = new List<Surface>();
            foreach (Surface f in faces)
            {
                if (f._kind == Surface.Kind.Plane || f._kind == Surface.Kind.Cylinder)
                {
                    if (t != null)
                    {
                        f.TransformBy(t);
                    }
                    r.Add(f);
                }
                else
                {
                    skipped++;
                }
            }
            return r;
        }

        /// <summary>The loop as lines and arcs: composite curves expanded, other curves as lines through their vertices.</summary>
        internal static List<ICurve> Flatten(IEnumerable<ICurve> loop)
        {
            List<ICurve> r = new List<ICurve>();
            foreach (ICurve c in loop)
            {
                if (c is Line || c is Arc)
                {
                    r.Add(c);
                }
                else if (c is CompositeCurve cc)
                {
                    r.AddRange(Flatten(cc.CurveList));
                }
                else
                {
                    Point3D[] v = ((Curve)c).Vertices;
                    for (int i = 1; i < v.Length; i++)
                    {
                        r.Add(new Line(v[i - 1], v[i]));
                    }
                }
            }
            return r;
        }

        /// <summary>Normal of an arc's turning direction (counter-clockwise about it from start to end).</summary>
        internal static Vector3D ArcNormal(Arc a)
        {
            Vector3D n = (Vector3D)a.Plane.AxisZ.Clone();
            if (a.Domain.t1 < a.Domain.t0)
            {
                n.Negate();
            }
            return n;
        }

        #endregion

        #region Reading

        /// <summary>The arc about frame's Z axis (counter-clockwise) from a to b; a full circle starting at a when a equals b.</summary>
        internal static ICurve MakeArc(Plane frame, double radius, Point3D a, Point3D b)
        {
            Point3D c = frame.Origin;
            double a0 = AngleIn(frame, a), a1 = AngleIn(frame, b);
            if (a.DistanceTo(b) <= 1e-9 * (1 + radius))
            {
                Vector3D x = a - c;
                return new Circle(new Plane(c, x, Vector3D.Cross(frame.AxisZ, x)), c, radius);
            }
            if (a1 <= a0)
            {
                a1 += 2 * Math.PI;
            }
            return new Arc(frame, c, radius, a0, a1);
        }

        private static double AngleIn(Plane frame, Point3D p)
        {
            Vector3D d = p - frame.Origin;
            return Math.Atan2(Vector3D.Dot(d, frame.AxisY), Vector3D.Dot(d, frame.AxisX));
        }

        /// <summary>The cylinder of the frame and radius trimmed by the loops; its angle and height ranges are those of the loops.</summary>
        internal static CylindricalSurface MakeCylinder(Plane frame, double radius, List<List<ICurve>> loops, bool inward)
        {
            List<double> angles = new List<double>();
            double v0 = double.MaxValue, v1 = double.MinValue;
            foreach (Point3D p in loops.SelectMany(l => l).SelectMany(c => ((Curve)c).Tessellate(Curve.WireStep)))
            {
                double a = AngleIn(frame, p);
                angles.Add(a < 0 ? a + 2 * Math.PI : a);
                double v = Vector3D.Dot(p - frame.Origin, frame.AxisZ);
                v0 = Math.Min(v0, v);
                v1 = Math.Max(v1, v);
            }
            angles.Sort();
            double u0 = 0, u1 = 2 * Math.PI, gap = 0;
            for (int i = 0; i < angles.Count; i++)
            {
                double next = i + 1 < angles.Count ? angles[i + 1] : angles[0] + 2 * Math.PI;
                if (next - angles[i] > gap)
                {
                    gap = next - angles[i];
                    u0 = next;
                    u1 = angles[i] + 2 * Math.PI;
                }
            }
            if (gap <= Curve.WireStep * 1.05)
            {
                u0 = 0;
                u1 = 2 * Math.PI;
            }
            else if (u0 >= 2 * Math.PI)
            {
                u0 -= 2 * Math.PI;
                u1 -= 2 * Math.PI;
            }
            CylindricalSurface s = new CylindricalSurface(frame, radius, u0, u1, angles.Count == 0 ? 0 : v0, angles.Count == 0 ? 0 : v1, loops);
            s._inward = inward;
            return s;
        }

        /// <summary>Adds a part as a block (name made unique) holding the content, and a block reference to it.</summary>
        internal static void AddPart(ReadFileAsync target, string name, List<Entity> content)
        {
            string unique = string.IsNullOrEmpty(name) ? "Part" : name;
            for (int i = 2; target.Blocks.Contains(unique); i++)
            {
                unique = name + "_" + i;
            }
            Block block = new Block(unique) { Units = target.Units };
            block.Entities.AddRange(content);
            target.Blocks.Add(block);
            target.Entities.Add(new BlockReference(new Transformation(), unique));
        }

        #endregion
    }
}
