// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// A circular arc in a plane whose origin is the centre: PointAt(t) = Center + R·cos t·AxisX + R·sin t·AxisY,
    /// t (radians) in Domain.
    /// </summary>
    public partial class Arc : Curve
    {
        private Plane _plane;
        private Interval _domain;

        #region Constructors

        /// <summary>Creates the arc of the given plane's axes about center, from angle startAngle to endAngle.</summary>
        internal Arc(Plane plane, Point3D center, double radius, double startAngle, double endAngle)
        {
            _plane = new Plane(center, plane.AxisX, plane.AxisY);
            Radius = radius;
            _domain = new Interval(startAngle, endAngle);
        }

        /// <summary>Creates the arc about center in the plane's axes, from angle 0 to endAngle.</summary>
        public Arc(Plane plane, Point3D center, double radius, double endAngle) : this(plane, center, radius, 0, endAngle)
        {
        }

        /// <summary>Creates the arc in the XY plane about center, from angle 0 to endAngle.</summary>
        public Arc(Point3D center, double radius, double endAngle) : this(Plane.XY, center, radius, 0, endAngle)
        {
        }

        /// <summary>Creates the arc about center from start to end, turning by less than 180 degrees.</summary>
        public Arc(Point3D center, Point3D start, Point3D end)
        {
            Vector3D x = start - center;
            Vector3D z = Vector3D.Cross(x, end - center);
            if (z.IsZero)
            {
                z = new Plane(x).AxisX;
            }
            _plane = new Plane(center, x, Vector3D.Cross(z, x));
            Radius = x.Length;
            _domain = new Interval(0, Angle(end));
        }

        /// <summary>
        /// Creates the arc through three points: from first, passing by second, to third. The flag is not used
        /// (callers always pass false).
        /// </summary>
        public Arc(Point3D first, Point3D second, Point3D third, bool flag)
        {
            Vector3D a = second - first, b = third - first;
            Vector3D z = Vector3D.Cross(a, b);
            // circumcentre of the triangle
            Point3D c = first + (1 / (2 * Vector3D.Dot(z, z))) * (Vector3D.Dot(b, b) * Vector3D.Cross(z, a) + Vector3D.Dot(a, a) * Vector3D.Cross(b, z));
            Vector3D x = first - c;
            _plane = new Plane(c, x, Vector3D.Cross(z, x));
            Radius = x.Length;
            double end = Angle(third);
            _domain = new Interval(0, end <= 1e-12 ? 2 * Math.PI : end);
        }

        /// <summary>Copy constructor.</summary>
        protected Arc(Arc another) : base(another)
        {
            _plane = (Plane)another._plane.Clone();
            _domain = new Interval(another._domain.t0, another._domain.t1);
            Radius = another.Radius;
        }

        #endregion

        #region Geometry

        /// <summary>Centre (the live origin of Plane).</summary>
        public Point3D Center
        {
            get { return _plane.Origin; }
        }

        /// <summary>Plane of the arc (origin at the centre).</summary>
        public Plane Plane
        {
            get { return _plane; }
        }

        /// <summary>Radius.</summary>
        public double Radius { get; set; }

        /// <summary>Angular range in radians.</summary>
        public override Interval Domain
        {
            get { return _domain; }
        }

        /// <summary>Point at the middle angle.</summary>
        public Point3D MidPoint
        {
            get { return PointAt(_domain.Mid); }
        }

        /// <summary>Point at angle t.</summary>
        public override Point3D PointAt(double t)
        {
            return Center + (Radius * Math.Cos(t)) * _plane.AxisX + (Radius * Math.Sin(t)) * _plane.AxisY;
        }

        internal override Vector3D TangentAt(double t)
        {
            Vector3D d = -Math.Sin(t) * _plane.AxisX + Math.Cos(t) * _plane.AxisY;
            if (_domain.t1 < _domain.t0)
            {
                d.Negate();
            }
            return d;
        }

        /// <summary>Radius times the swept angle.</summary>
        public override double Length()
        {
            return Radius * Math.Abs(_domain.Length);
        }

        /// <summary>Reverses the direction (the plane is flipped so that the angles run the other way).</summary>
        public override void Reverse()
        {
            _plane.Flip();
            _domain = new Interval(-_domain.t1, -_domain.t0);
        }

        /// <summary>Transforms the arc in place (radius scaled as the plane's X axis).</summary>
        public override void TransformBy(Transformation t)
        {
            Radius *= t.ApplyVector(_plane.AxisX).Length;
            Center.TransformBy(t);
            _plane.AxisX.TransformBy(t);
            _plane.AxisY.TransformBy(t);
            Plane moved = new Plane(Center, _plane.AxisX, _plane.AxisY);
            _plane.AxisX = moved.AxisX;
            _plane.AxisY = moved.AxisY;
            _plane.AxisZ = moved.AxisZ;
        }

        /// <summary>Points of the arc on the plane (within tol).</summary>
        public override Point3D[] IntersectWith(Plane p, double tol)
        {
            // R cos t (n.X) + R sin t (n.Y) = n.(O - C)
            double a = Radius * Vector3D.Dot(p.AxisZ, _plane.AxisX);
            double b = Radius * Vector3D.Dot(p.AxisZ, _plane.AxisY);
            double d = Vector3D.Dot(p.AxisZ, p.Origin - Center);
            double rho = Math.Sqrt(a * a + b * b);
            List<Point3D> r = new List<Point3D>();
            if (rho <= tol || Math.Abs(d) > rho + tol)
            {
                return r.ToArray();
            }
            double phi = Math.Atan2(b, a), delta = Math.Acos(Math.Max(-1, Math.Min(1, d / rho)));
            foreach (double t in new[] { phi + delta, phi - delta })
            {
                double u = InDomain(t);
                if (!double.IsNaN(u))
                {
                    AddDistinct(r, PointAt(u), tol);
                }
            }
            return r.ToArray();
        }

        /// <summary>Angle of the closest point on the arc (clamped to the ends).</summary>
        public override bool ClosestPointTo(Point3D p, ref double t)
        {
            Point2D uv = _plane.Project(p);
            double u = InDomain(Math.Atan2(uv.Y, uv.X));
            if (double.IsNaN(u))
            {
                u = PointAt(_domain.t0).DistanceTo(p) <= PointAt(_domain.t1).DistanceTo(p) ? _domain.t0 : _domain.t1;
            }
            t = u;
            return true;
        }

        /// <summary>Deep copy of the same runtime type.</summary>
        public override object Clone()
        {
            Arc a = (Arc)base.Clone();
            a._plane = (Plane)_plane.Clone();
            a._domain = new Interval(_domain.t0, _domain.t1);
            return a;
        }

        #endregion

        #region Helpers

        internal override Point3D[] Tessellate(double maxAngle)
        {
            int n = Math.Max(1, (int)Math.Ceiling(Math.Abs(_domain.Length) / maxAngle));
            Point3D[] r = new Point3D[n + 1];
            for (int i = 0; i <= n; i++)
            {
                r[i] = PointAt(_domain.t0 + _domain.Length * i / n);
            }
            return r;
        }

        /// <summary>Polyline points of the arc (10 degree steps).</summary>
        public override Point3D[] Vertices
        {
            get { return Tessellate(WireStep); }
        }

        /// <summary>Angle in [0, 2PI) of p around the centre, in the plane's axes.</summary>
        private double Angle(Point3D p)
        {
            Point2D uv = _plane.Project(p);
            double a = Math.Atan2(uv.Y, uv.X);
            return a < 0 ? a + 2 * Math.PI : a;
        }

        /// <summary>The angle t (modulo 2PI) inside the domain, or NaN.</summary>
        private double InDomain(double t)
        {
            double lo = Math.Min(_domain.t0, _domain.t1), hi = Math.Max(_domain.t0, _domain.t1);
            double u = lo + (((t - lo) % (2 * Math.PI)) + 2 * Math.PI) % (2 * Math.PI);
            if (u <= hi + 1e-12)
            {
                return Math.Min(u, hi);
            }
            return u - 2 * Math.PI >= lo - 1e-12 ? lo : double.NaN;
        }

        #endregion
    }

    /// <summary>
    /// A full circle (an arc over [0, 2PI]).
    /// </summary>
    public partial class Circle : Arc
    {
        /// <summary>Creates the circle about center in the plane's axes.</summary>
        public Circle(Plane plane, Point3D center, double radius) : base(plane, center, radius, 0, 2 * Math.PI)
        {
        }
    }

    /// <summary>
    /// An elliptical arc: PointAt(t) = Center + cos t·A + sin t·B (A, B the semi-axis vectors).
    /// </summary>
    public partial class EllipticalArc : Curve
    {
        private Vector3D _a, _b;
        private Interval _domain;

        /// <summary>Creates the arc about (x,y,z) in the XY plane with semi-axes rx (X) and ry (Y), from angle 0 to endAngle.</summary>
        public EllipticalArc(double x, double y, double z, double rx, double ry, double endAngle)
        {
            Center = new Point3D(x, y, z);
            _a = new Vector3D(rx, 0, 0);
            _b = new Vector3D(0, ry, 0);
            _domain = new Interval(0, endAngle);
        }

        /// <summary>Centre.</summary>
        public Point3D Center { get; private set; }

        /// <summary>Angular range in radians.</summary>
        public override Interval Domain
        {
            get { return _domain; }
        }

        /// <summary>Point at angle t.</summary>
        public override Point3D PointAt(double t)
        {
            return Center + Math.Cos(t) * _a + Math.Sin(t) * _b;
        }

        internal override Vector3D TangentAt(double t)
        {
            Vector3D d = -Math.Sin(t) * _a + Math.Cos(t) * _b;
            d.Normalize();
            return d;
        }

        /// <summary>Reverses the direction (B is negated so that the angles run the other way).</summary>
        public override void Reverse()
        {
            _b.Negate();
            _domain = new Interval(-_domain.t1, -_domain.t0);
        }

        /// <summary>Transforms the centre and the semi-axis vectors (exact for affine maps).</summary>
        public override void TransformBy(Transformation t)
        {
            Center.TransformBy(t);
            _a.TransformBy(t);
            _b.TransformBy(t);
        }

        /// <summary>Polyline points (10 degree steps).</summary>
        public override Point3D[] Vertices
        {
            get { return Tessellate(WireStep); }
        }

        /// <summary>Deep copy of the same runtime type.</summary>
        public override object Clone()
        {
            EllipticalArc e = (EllipticalArc)base.Clone();
            e.Center = (Point3D)Center.Clone();
            e._a = (Vector3D)_a.Clone();
            e._b = (Vector3D)_b.Clone();
            e._domain = new Interval(_domain.t0, _domain.t1);
            return e;
        }

        /// <summary>Closest point parameter, searched on a fine polyline then refined on its segment.</summary>
        public override bool ClosestPointTo(Point3D p, ref double t)
        {
            Point3D[] v = Tessellate(WireStep / 20);
            double best = double.MaxValue;
            for (int i = 0; i + 1 < v.Length; i++)
            {
                Segment3D s = new Segment3D(v[i], v[i + 1]);
                double u = Math.Max(0, Math.Min(1, s.Project(p)));
                double d = s.PointAt(u).DistanceTo(p);
                if (d < best)
                {
                    best = d;
                    t = _domain.t0 + _domain.Length * (i + u) / (v.Length - 1);
                }
            }
            return true;
        }

        internal override Point3D[] Tessellate(double maxAngle)
        {
            int n = Math.Max(1, (int)Math.Ceiling(Math.Abs(_domain.Length) / maxAngle));
            Point3D[] r = new Point3D[n + 1];
            for (int i = 0; i <= n; i++)
            {
                r[i] = PointAt(_domain.t0 + _domain.Length * i / n);
            }
            return r;
        }
    }
}
