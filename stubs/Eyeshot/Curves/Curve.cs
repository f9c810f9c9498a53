// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// What every curve offers (lines, arcs, composite curves...).
    /// </summary>
    public partial interface ICurve
    {
        /// <summary>First point.</summary>
        Point3D StartPoint { get; }

        /// <summary>Last point.</summary>
        Point3D EndPoint { get; }

        /// <summary>Parameter range.</summary>
        Interval Domain { get; }

        /// <summary>Curve length.</summary>
        double Length();

        /// <summary>Point at parameter t.</summary>
        Point3D PointAt(double t);

        /// <summary>Reverses the direction in place.</summary>
        void Reverse();

        /// <summary>Transforms the curve in place.</summary>
        void TransformBy(Transformation t);
    }

    /// <summary>
    /// A curve. As a concrete type it is a degree-1 curve (a polyline) through its control points, which is what
    /// GetNurbsForm returns; Line, Arc, CompositeCurve... override the geometry.
    /// </summary>
    public partial class Curve : Entity, ICurve
    {
        /// <summary>Chord angle (radians) used for display wires: 10 degrees.</summary>
        internal const double WireStep = Math.PI / 18;

        private Point3D[] _points;

        #region Constructors

        /// <summary>Creates a curve whose geometry a subclass holds.</summary>
        protected Curve()
        {
        }

        /// <summary>Copy constructor base.</summary>
        protected Curve(Curve another) : base(another)
        {
            _points = another._points == null ? null : TransformWire(another._points, null);
        }

        /// <summary>Creates the polyline curve through the points (copied).</summary>
        internal Curve(IList<Point3D> points)
        {
            _points = TransformWire(points, null);
        }

        #endregion

        #region Geometry

        /// <summary>Parameter range: [0, n-1] over the control points.</summary>
        public virtual Interval Domain
        {
            get { return new Interval(0, _points.Length - 1); }
        }

        /// <summary>First point.</summary>
        public virtual Point3D StartPoint
        {
            get { return PointAt(Domain.t0); }
        }

        /// <summary>Last point.</summary>
        public virtual Point3D EndPoint
        {
            get { return PointAt(Domain.t1); }
        }

        /// <summary>Point at t (segment i spans [i, i+1]).</summary>
        public virtual Point3D PointAt(double t)
        {
            int i = Math.Max(0, Math.Min(_points.Length - 2, (int)Math.Floor(t)));
            return _points.Length == 1 ? (Point3D)_points[0].Clone() : new Segment3D(_points[i], _points[i + 1]).PointAt(t - i);
        }

        /// <summary>Unit tangent at t.</summary>
        internal virtual Vector3D TangentAt(double t)
        {
            int i = Math.Max(0, Math.Min(_points.Length - 2, (int)Math.Floor(t)));
            Vector3D d = _points[i + 1] - _points[i];
            d.Normalize();
            return d;
        }

        /// <summary>Unit tangent at the start.</summary>
        public Vector3D StartTangent
        {
            get { return TangentAt(Domain.t0); }
        }

        /// <summary>Unit tangent at the end.</summary>
        public Vector3D EndTangent
        {
            get { return TangentAt(Domain.t1); }
        }

        /// <summary>Curve length.</summary>
        public virtual double Length()
        {
            return PolylineLength(Tessellate(WireStep / 20));
        }

        /// <summary>The curve's polyline points (the live points for polylines and lines).</summary>
        public virtual Point3D[] Vertices
        {
            get { return _points; }
        }

        /// <summary>Control points (weight 1).</summary>
        public virtual Point4D[] ControlPoints
        {
            get
            {
                Point3D[] v = Vertices;
                Point4D[] r = new Point4D[v.Length];
                for (int i = 0; i < v.Length; i++)
                {
                    r[i] = new Point4D(v[i].X, v[i].Y, v[i].Z, 1);
                }
                return r;
            }
        }

        /// <summary>True when the curve is a straight segment.</summary>
        public bool IsLine
        {
            get
            {
                Point3D[] v = Tessellate(WireStep);
                Segment3D s = new Segment3D(v[0], v[v.Length - 1]);
                if (s.Length == 0)
                {
                    return false;
                }
                foreach (Point3D p in v)
                {
                    if (p.DistanceTo(p.ProjectTo(s)) > 1e-9 * s.Length)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>Reverses the direction in place.</summary>
        public virtual void Reverse()
        {
            Array.Reverse(_points);
        }

        /// <summary>Transforms the curve in place.</summary>
        public override void TransformBy(Transformation t)
        {
            foreach (Point3D p in _points)
            {
                p.TransformBy(t);
            }
        }

        /// <summary>Points where the curve meets the plane (within tol).</summary>
        public virtual Point3D[] IntersectWith(Plane p, double tol)
        {
            Point3D[] v = Tessellate(WireStep / 200);
            List<Point3D> r = new List<Point3D>();
            for (int i = 0; i < v.Length; i++)
            {
                double d0 = Vector3D.Dot(v[i] - p.Origin, p.AxisZ);
                if (Math.Abs(d0) <= tol)
                {
                    AddDistinct(r, v[i], tol);
                    continue;
                }
                if (i + 1 < v.Length)
                {
                    double d1 = Vector3D.Dot(v[i + 1] - p.Origin, p.AxisZ);
                    if (Math.Abs(d1) > tol && d0 * d1 < 0)
                    {
                        AddDistinct(r, new Segment3D(v[i], v[i + 1]).PointAt(d0 / (d0 - d1)), tol);
                    }
                }
            }
            return r.ToArray();
        }

        /// <summary>Parameter t of the curve point closest to p; true when found.</summary>
        public virtual bool ClosestPointTo(Point3D p, ref double t)
        {
            double best = double.MaxValue;
            for (int i = 0; i + 1 < _points.Length; i++)
            {
                Segment3D s = new Segment3D(_points[i], _points[i + 1]);
                double u = Math.Max(0, Math.Min(1, s.Project(p)));
                double d = s.PointAt(u).DistanceTo(p);
                if (d < best)
                {
                    best = d;
                    t = i + u;
                }
            }
            return best < double.MaxValue;
        }

        /// <summary>Deep copy of the same runtime type.</summary>
        public override object Clone()
        {
            Curve c = (Curve)base.Clone();
            c._points = _points == null ? null : TransformWire(_points, null);
            return c;
        }

        #endregion

        #region Internal helpers

        /// <summary>Polyline approximation, arcs in steps of at most maxAngle radians.</summary>
        internal virtual Point3D[] Tessellate(double maxAngle)
        {
            return _points;
        }

        internal override void CollectWires(BlockKeyedCollection blocks, Transformation transformation, List<Point3D[]> wires)
        {
            wires.Add(TransformWire(Tessellate(WireStep), transformation));
        }

        /// <summary>Sum of the segment lengths.</summary>
        internal static double PolylineLength(Point3D[] v)
        {
            double l = 0;
            for (int i = 0; i + 1 < v.Length; i++)
            {
                l += v[i].DistanceTo(v[i + 1]);
            }
            return l;
        }

        /// <summary>Adds p unless a point within tol is already there.</summary>
        internal static void AddDistinct(List<Point3D> list, Point3D p, double tol)
        {
            foreach (Point3D q in list)
            {
                if (q.DistanceTo(p) <= tol)
                {
                    return;
                }
            }
            list.Add(p);
        }

        #endregion
    }

    /// <summary>
    /// A polyline through points.
    /// </summary>
    public partial class LinearPath : Curve
    {
        /// <summary>Creates the polyline through the points (copied).</summary>
        public LinearPath(IList<Point3D> points) : base(points)
        {
        }
    }

    /// <summary>
    /// A polyline (same as LinearPath).
    /// </summary>
    public partial class Polyline : LinearPath
    {
        /// <summary>Creates the polyline through the points (copied).</summary>
        public Polyline(IList<Point3D> points) : base(points)
        {
        }
    }
}
