// Plain stand-in for devDept Eyeshot, written from its callers.
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// A boundary representation solid, held as its faces (each a trimmed surface).
    /// </summary>
    public partial class Brep : Entity
    {
        #region Nested types

        /// <summary>
        /// A face of a Brep.
        /// </summary>
        public partial class Face
        {
            /// <summary>Creates the face of the surface (kept, not copied).</summary>
            internal Face(Surface surface)
            {
                Surface = surface;
            }

            /// <summary>The face's surface.</summary>
            internal Surface Surface { get; set; }

            /// <summary>The face as surfaces: a copy of its surface with the owner's attributes.</summary>
            public Surface[] ConvertToSurface(Brep owner)
            {
                return new[] { owner.FaceCopy(Surface) };
            }
        }

        #endregion

        #region Constructors

        /// <summary>Creates the solid of the faces (kept, not copied).</summary>
        public Brep(IEnumerable<Surface> faces)
        {
            _faces = faces.Select(s => new Face(s)).ToList();
        }

        /// <summary>Copy constructor.</summary>
        public Brep(Brep another) : base(another)
        {
            _faces = another._faces.Select(f => new Face((Surface)f.Surface.Clone())).ToList();
        }

        #endregion

        #region Faces

        private List<Face> _faces;

        /// <summary>The faces.</summary>
        public Face[] Faces
        {
            get { return _faces.ToArray(); }
        }

        /// <summary>Copies of the face surfaces (with the solid's colour and layer).</summary>
        public Surface[] ConvertToSurfaces(double tol = 0)
        {
            return _faces.Select(f => FaceCopy(f.Surface)).ToArray();
        }

        private Surface FaceCopy(Surface s)
        {
            Surface c = (Surface)s.Clone();
            c.Color = Color;
            c.ColorMethod = ColorMethod;
            c.LayerName = LayerName;
            return c;
        }

        /// <summary>Rebuilds the display data (the faces are exact here; the box is refreshed).</summary>
        public void Rebuild(int level, bool unused)
        {
            Regen(0);
        }

        #endregion

        #region Entity

        /// <summary>Transforms every face.</summary>
        public override void TransformBy(Transformation t)
        {
            foreach (Face f in _faces)
            {
                f.Surface.TransformBy(t);
            }
        }

        /// <summary>Deep copy of the same runtime type.</summary>
        public override object Clone()
        {
            Brep b = (Brep)base.Clone();
            b._faces = _faces.Select(f => new Face((Surface)f.Surface.Clone())).ToList();
            return b;
        }

        /// <summary>The edges of every face.</summary>
        internal override void CollectWires(BlockKeyedCollection blocks, Transformation transformation, List<Point3D[]> wires)
        {
            foreach (Face f in _faces)
            {
                f.Surface.CollectWires(blocks, transformation, wires);
            }
        }

        #endregion
    }

    /// <summary>
    /// A planar region bounded by a closed loop of curves.
    /// </summary>
    public partial class Region : Entity
    {
        private List<ICurve> _loop;

        /// <summary>Creates the region of the closed loop (curves copied).</summary>
        public Region(List<ICurve> loop)
        {
            _loop = loop.Select(Surface.CloneCurve).ToList();
        }

        /// <summary>The region as a PlanarSurface: plane of the loop (normal by the loop's turning direction, X along its first edge).</summary>
        public Surface ConvertToSurface()
        {
            List<Point3D> pts = _loop.SelectMany(c => ((Curve)c).Tessellate(Curve.WireStep)).ToList();
            Vector3D n = new Vector3D();
            for (int i = 0; i < pts.Count; i++)
            {
                Point3D a = pts[i], b = pts[(i + 1) % pts.Count];
                n = n + new Vector3D((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
            }
            if (n.IsZero)
            {
                return null;
            }
            Vector3D x = pts.Select(p => p - pts[0]).FirstOrDefault(d => d.Length > 1e-9) ?? new Plane(n).AxisX;
            Plane plane = new Plane(pts[0], x, Vector3D.Cross(n, x));
            PlanarSurface s = new PlanarSurface(plane, new List<List<ICurve>> { _loop.Select(Surface.CloneCurve).ToList() });
            s.Color = Color;
            s.ColorMethod = ColorMethod;
            s.LayerName = LayerName;
            return s;
        }

        /// <summary>Transforms the loop.</summary>
        public override void TransformBy(Transformation t)
        {
            foreach (ICurve c in _loop)
            {
                c.TransformBy(t);
            }
        }

        /// <summary>Deep copy of the same runtime type.</summary>
        public override object Clone()
        {
            Region r = (Region)base.Clone();
            r._loop = _loop.Select(Surface.CloneCurve).ToList();
            return r;
        }

        /// <summary>The loop.</summary>
        internal override void CollectWires(BlockKeyedCollection blocks, Transformation transformation, List<Point3D[]> wires)
        {
            foreach (ICurve c in _loop)
            {
                ((Entity)c).CollectWires(blocks, transformation, wires);
            }
        }
    }

    /// <summary>
    /// A four-sided planar patch given by its corners.
    /// </summary>
    public partial class Quad : Entity
    {
        private Point3D[] _corners;

        /// <summary>Creates the quad of the corners, in order.</summary>
        public Quad(Point3D p0, Point3D p1, Point3D p2, Point3D p3)
        {
            _corners = new[] { (Point3D)p0.Clone(), (Point3D)p1.Clone(), (Point3D)p2.Clone(), (Point3D)p3.Clone() };
        }

        /// <summary>Transforms the corners.</summary>
        public override void TransformBy(Transformation t)
        {
            for (int i = 0; i < 4; i++)
            {
                _corners[i] = t.Apply(_corners[i]);
            }
        }

        /// <summary>Deep copy of the same runtime type.</summary>
        public override object Clone()
        {
            Quad q = (Quad)base.Clone();
            q._corners = TransformWire(_corners, null);
            return q;
        }

        /// <summary>The closed outline.</summary>
        internal override void CollectWires(BlockKeyedCollection blocks, Transformation transformation, List<Point3D[]> wires)
        {
            wires.Add(TransformWire(new[] { _corners[0], _corners[1], _corners[2], _corners[3], _corners[0] }, transformation));
        }
    }
}
