// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// A triangle mesh: vertices and triangles (three vertex indices each, counter-clockwise seen from outside).
    /// </summary>
    public partial class Mesh : Entity
    {
        #region Nested types

        /// <summary>How the mesh is shaded.</summary>
        public enum natureType
        {
            /// <summary>Smooth shading.</summary>
            Smooth,
            /// <summary>Smooth shading with more data.</summary>
            RichSmooth,
            /// <summary>Smooth shading, one colour per face.</summary>
            MulticolorSmooth
        }

        /// <summary>Which edges of the mesh are drawn.</summary>
        public enum edgeStyleType
        {
            /// <summary>No edges.</summary>
            None,
            /// <summary>Sharp edges.</summary>
            Sharp,
            /// <summary>Edges of the facets of curved parts.</summary>
            FacetCurves
        }

        #endregion

        #region Constructors

        /// <summary>Creates the mesh of the vertices (copied) and triangles.</summary>
        internal Mesh(IEnumerable<Point3D> vertices, IEnumerable<int[]> triangles)
        {
            foreach (Point3D p in vertices)
            {
                Vertices.Add((Point3D)p.Clone());
            }
            Triangles.AddRange(triangles);
        }

        /// <summary>Copy constructor.</summary>
        public Mesh(Mesh another) : base(another)
        {
            foreach (Point3D p in another.Vertices)
            {
                Vertices.Add((Point3D)p.Clone());
            }
            Triangles.AddRange(another.Triangles);
        }

        #endregion

        #region Data

        /// <summary>Vertices.</summary>
        internal List<Point3D> Vertices { get; private set; } = new List<Point3D>();

        /// <summary>Triangles as vertex index triples (never modified in place, so they can be shared between copies).</summary>
        internal List<int[]> Triangles { get; private set; } = new List<int[]>();

        #endregion

        #region Primitives

        /// <summary>A sphere about the origin with slices meridians and stacks parallels bands.</summary>
        public static Mesh CreateSphere(double radius, int slices, int stacks, natureType nature = natureType.Smooth)
        {
            // The nature argument is never read here, so the sphere carries no shading kind of its
            // own, whereas Eyeshot builds the mesh with the requested nature.
            slices = Math.Max(3, slices);
            stacks = Math.Max(2, stacks);
            List<Point3D> v = new List<Point3D> { new Point3D(0, 0, radius) };
            for (int i = 1; i < stacks; i++)
            {
                double phi = Math.PI * i / stacks;
                AddRing(v, new Point3D(0, 0, radius * Math.Cos(phi)), Vector3D.AxisX, Vector3D.AxisY, radius * Math.Sin(phi), slices);
            }
            v.Add(new Point3D(0, 0, -radius));
            List<int[]> t = new List<int[]>();
            for (int j = 0; j < slices; j++)
            {
                int j1 = (j + 1) % slices;
                t.Add(new[] { 0, 1 + j, 1 + j1 });
                for (int i = 0; i + 2 < stacks; i++)
                {
                    int a = 1 + i * slices, b = a + slices;
                    t.Add(new[] { a + j, b + j, b + j1 });
                    t.Add(new[] { a + j, b + j1, a + j1 });
                }
                int last = 1 + (stacks - 2) * slices;
                t.Add(new[] { last + j, v.Count - 1, last + j1 });
            }
            return new Mesh(v, t);
        }

        /// <summary>A box from the origin to (x, y, z).</summary>
        public static Mesh CreateBox(double x, double y, double z)
        {
            List<Point3D> v = new List<Point3D>();
            for (int i = 0; i < 8; i++)
            {
                v.Add(new Point3D((i & 1) == 0 ? 0 : x, (i & 2) == 0 ? 0 : y, (i & 4) == 0 ? 0 : z));
            }
            int[][] quads = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            List<int[]> t = new List<int[]>();
            foreach (int[] q in quads)
            {
                t.Add(new[] { q[0], q[1], q[2] });
                t.Add(new[] { q[0], q[2], q[3] });
            }
            return new Mesh(v, t);
        }

        /// <summary>An arrow as long as direction (stem 70 %, head 30 %).</summary>
        public static Mesh CreateArrow(Point3D basePoint, Vector3D direction)
        {
            double l = direction.Length;
            return CreateArrow(basePoint, direction, 0.04 * l, 0.7 * l, 0.1 * l, 0.3 * l, 16, natureType.Smooth, edgeStyleType.Sharp);
        }

        /// <summary>An arrow from basePoint along direction: a closed cylinder stem then a cone head.</summary>
        public static Mesh CreateArrow(Point3D basePoint, Vector3D direction, double stemRadius, double stemLength, double headRadius,
            double headLength, int slices, natureType nature, edgeStyleType edgeStyle)
        {
            // nature and edgeStyle are ignored in this stub, whereas Eyeshot gives the arrow mesh
            // that nature and edge style.
            slices = Math.Max(3, slices);
            Plane f = new Plane(basePoint, direction);
            Vector3D z = f.AxisZ;
            List<Point3D> v = new List<Point3D> { (Point3D)basePoint.Clone(), basePoint + (stemLength + headLength) * z };
            AddRing(v, basePoint, f.AxisX, f.AxisY, stemRadius, slices);
            AddRing(v, basePoint + stemLength * z, f.AxisX, f.AxisY, stemRadius, slices);
            AddRing(v, basePoint + stemLength * z, f.AxisX, f.AxisY, headRadius, slices);
            List<int[]> t = new List<int[]>();
            for (int j = 0; j < slices; j++)
            {
                int j1 = (j + 1) % slices;
                int r0 = 2, r1 = 2 + slices, r2 = 2 + 2 * slices;
                t.Add(new[] { 0, r0 + j1, r0 + j });
                t.Add(new[] { r0 + j, r0 + j1, r1 + j1 });
                t.Add(new[] { r0 + j, r1 + j1, r1 + j });
                t.Add(new[] { r1 + j, r1 + j1, r2 + j1 });
                t.Add(new[] { r1 + j, r2 + j1, r2 + j });
                t.Add(new[] { r2 + j, r2 + j1, 1 });
            }
            return new Mesh(v, t);
        }

        private static void AddRing(List<Point3D> v, Point3D center, Vector3D ax, Vector3D ay, double radius, int n)
        {
            for (int j = 0; j < n; j++)
            {
                double a = 2 * Math.PI * j / n;
                v.Add(center + (radius * Math.Cos(a)) * ax + (radius * Math.Sin(a)) * ay);
            }
        }

        #endregion

        #region Queries

        /// <summary>Whether p is inside the closed mesh (parity of the crossings of a ray from p).</summary>
        public bool IsPointInside(Point3D p)
        {
            Vector3D d = new Vector3D(0.3141, 0.5772, 0.7541);
            d.Normalize();
            int crossings = 0;
            foreach (int[] tri in Triangles)
            {
                Point3D a = Vertices[tri[0]];
                Vector3D e1 = Vertices[tri[1]] - a, e2 = Vertices[tri[2]] - a;
                Vector3D h = Vector3D.Cross(d, e2);
                double det = Vector3D.Dot(e1, h);
                if (Math.Abs(det) < 1e-15)
                {
                    continue;
                }
                Vector3D s = p - a;
                double u = Vector3D.Dot(s, h) / det;
                Vector3D q = Vector3D.Cross(s, e1);
                double v = Vector3D.Dot(d, q) / det;
                if (u < 0 || v < 0 || u + v > 1)
                {
                    continue;
                }
                if (Vector3D.Dot(e2, q) / det > 1e-12)
                {
                    crossings++;
                }
            }
            return crossings % 2 == 1;
        }

        #endregion

        #region Entity

        /// <summary>Transforms the vertices.</summary>
        public override void TransformBy(Transformation t)
        {
            for (int i = 0; i < Vertices.Count; i++)
            {
                Vertices[i] = t.Apply(Vertices[i]);
            }
        }

        /// <summary>Deep copy of the same runtime type.</summary>
        public override object Clone()
        {
            Mesh m = (Mesh)base.Clone();
            m.Vertices = new List<Point3D>();
            foreach (Point3D p in Vertices)
            {
                m.Vertices.Add((Point3D)p.Clone());
            }
            m.Triangles = new List<int[]>(Triangles);
            return m;
        }

        /// <summary>Each triangle edge once.</summary>
        internal override void CollectWires(BlockKeyedCollection blocks, Transformation transformation, List<Point3D[]> wires)
        {
            HashSet<long> done = new HashSet<long>();
            foreach (int[] tri in Triangles)
            {
                for (int k = 0; k < 3; k++)
                {
                    int a = Math.Min(tri[k], tri[(k + 1) % 3]), b = Math.Max(tri[k], tri[(k + 1) % 3]);
                    if (done.Add(((long)a << 32) | (uint)b))
                    {
                        wires.Add(TransformWire(new[] { Vertices[a], Vertices[b] }, transformation));
                    }
                }
            }
        }

        #endregion
    }
}
