// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{
    /// <summary>
    /// Reads an STL file (ASCII, or binary) as one Mesh per solid, shared vertices merged.
    /// </summary>
    public partial class ReadSTL : ReadFileAsync
    {
        /// <summary>Creates the reader of an STL file.</summary>
        public ReadSTL(string fileName) : base(fileName)
        {
        }

        /// <summary>Reads a binary file directly, an ASCII one through <see cref="Read(StreamReader, BackgroundWorker)"/>.</summary>
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            byte[] bytes = File.ReadAllBytes(FileName);
            if (bytes.Length < 84 || bytes.Length != 84 + 50L * BitConverter.ToUInt32(bytes, 80))
            {
                base.DoWork(worker, doWorkEventArgs);
                return;
            }
            Entities = new EntityList();
            MeshBuilder mesh = new MeshBuilder();
            int count = (int)BitConverter.ToUInt32(bytes, 80);
            for (int i = 0; i < count; i++)
            {
                int offset = 84 + 50 * i + 12;
                Point3D[] t = new Point3D[3];
                for (int k = 0; k < 3; k++)
                {
                    int o = offset + 12 * k;
                    t[k] = new Point3D(BitConverter.ToSingle(bytes, o), BitConverter.ToSingle(bytes, o + 4), BitConverter.ToSingle(bytes, o + 8));
                }
                mesh.Add(t);
            }
            Entities.Add(mesh.ToMesh());
        }

        internal override void Read(StreamReader reader, BackgroundWorker worker)
        {
            MeshBuilder mesh = new MeshBuilder();
            List<Point3D> facet = new List<Point3D>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 4 && words[0] == "vertex")
                {
                    facet.Add(new Point3D(Number(words[1]), Number(words[2]), Number(words[3])));
                }
                else if (words.Length > 0 && words[0] == "endloop")
                {
                    if (facet.Count == 3)
                    {
                        mesh.Add(facet.ToArray());
                    }
                    facet.Clear();
                }
                else if (words.Length > 0 && words[0] == "endsolid" && mesh.Count > 0)
                {
                    Entities.Add(mesh.ToMesh());
                    mesh = new MeshBuilder();
                }
            }
            if (mesh.Count > 0)
            {
                Entities.Add(mesh.ToMesh());
            }
        }

        private static double Number(string s)
        {
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>Collects triangles, merging equal vertices.</summary>
        private sealed class MeshBuilder
        {
            private readonly Dictionary<string, int> _index = new Dictionary<string, int>();
            private readonly List<Point3D> _vertices = new List<Point3D>();
            private readonly List<int[]> _triangles = new List<int[]>();

            internal int Count
            {
                get { return _triangles.Count; }
            }

            internal void Add(Point3D[] t)
            {
                int[] tri = new int[3];
                for (int k = 0; k < 3; k++)
                {
                    string key = t[k].X.ToString("R", CultureInfo.InvariantCulture) + " " + t[k].Y.ToString("R", CultureInfo.InvariantCulture) + " " + t[k].Z.ToString("R", CultureInfo.InvariantCulture);
                    if (!_index.TryGetValue(key, out tri[k]))
                    {
                        tri[k] = _vertices.Count;
                        _index[key] = tri[k];
                        _vertices.Add(t[k]);
                    }
                }
                _triangles.Add(tri);
            }

            internal Mesh ToMesh()
            {
                return new Mesh(_vertices, _triangles);
            }
        }
    }

    /// <summary>
    /// Writes the parameters' meshes, surfaces and Breps (block references placed) as an ASCII STL file.
    /// </summary>
    public partial class WriteSTL : WriteFileAsync
    {
        /// <summary>Creates the writer of the given file; the flag is kept, this stand-in always writes ASCII.</summary>
        public WriteSTL(WriteParamsWithUnits writeParams, string fileName, bool flag) : base(writeParams, fileName)
        {
        }

        internal override void Write(StreamWriter writer)
        {
            string name = Path.GetFileNameWithoutExtension(FileName);
            writer.WriteLine("solid " + name);
            foreach (Entity e in Params.GetEntities())
            {
                WriteEntity(writer, e, null);
            }
            writer.WriteLine("endsolid " + name);
        }

        private void WriteEntity(StreamWriter w, Entity e, Transformation t)
        {
            if (e is BlockReference br && Params.Blocks.Contains(br.BlockName))
            {
                Transformation own = br.EntityTransformation(Params.Blocks);
                foreach (Entity child in Params.Blocks[br.BlockName].Entities)
                {
                    WriteEntity(w, child, t == null ? own : t * own);
                }
            }
            else if (e is Brep brep)
            {
                foreach (Surface s in brep.ConvertToSurfaces())
                {
                    WriteEntity(w, s, t);
                }
            }
            else if (e is Mesh m)
            {
                foreach (int[] tri in m.Triangles)
                {
                    Facet(w, m.Vertices[tri[0]], m.Vertices[tri[1]], m.Vertices[tri[2]], t);
                }
            }
            else if (e is Surface s)
            {
                if (s._kind == Surface.Kind.Plane)
                {
                    WriteEntity(w, new PlanarSurface(s).ConvertToMesh(1e-9, 0, Mesh.natureType.Smooth, false), t);
                    return;
                }
                // Grid over the parameter ranges; u x v is the surface normal direction.
                double u0, u1, v0, v1;
                s.Range(out u0, out u1, out v0, out v1);
                int n = s._kind == Surface.Kind.Cylinder ? Math.Max(1, (int)Math.Ceiling(Math.Abs(u1 - u0) / Curve.WireStep)) : 18;
                bool flip = s._kind == Surface.Kind.Cylinder && s._inward;
                for (int i = 0; i < n; i++)
                {
                    double ua = u0 + (u1 - u0) * i / n, ub = u0 + (u1 - u0) * (i + 1) / n;
                    Point3D p00 = s.Eval(ua, v0), p10 = s.Eval(ub, v0), p11 = s.Eval(ub, v1), p01 = s.Eval(ua, v1);
                    Facet(w, p00, flip ? p11 : p10, flip ? p10 : p11, t);
                    Facet(w, p00, flip ? p01 : p11, flip ? p11 : p01, t);
                }
            }
        }

        private static void Facet(StreamWriter w, Point3D a, Point3D b, Point3D c, Transformation t)
        {
            if (t != null)
            {
                a = t.Apply(a);
                b = t.Apply(b);
                c = t.Apply(c);
            }
            Vector3D n = Vector3D.Cross(b - a, c - a);
            if (n.IsZero)
            {
                return;
            }
            n.Normalize();
            w.WriteLine("  facet normal " + F(n.X) + " " + F(n.Y) + " " + F(n.Z));
            w.WriteLine("    outer loop");
            foreach (Point3D p in new[] { a, b, c })
            {
                w.WriteLine("      vertex " + F(p.X) + " " + F(p.Y) + " " + F(p.Z));
            }
            w.WriteLine("    endloop");
            w.WriteLine("  endfacet");
        }

        private static string F(double v)
        {
            return v.ToString("E9", CultureInfo.InvariantCulture);
        }
    }
}
