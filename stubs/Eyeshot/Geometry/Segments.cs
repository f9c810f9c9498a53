// Plain stand-in for devDept Eyeshot, written from its callers.
using System;

namespace devDept.Geometry
{
    /// <summary>
    /// A 2D segment P0-P1.
    /// </summary>
    public partial class Segment2D
    {
        /// <summary>Creates an empty segment.</summary>
        public Segment2D()
        {
        }

        /// <summary>Creates the segment p0-p1.</summary>
        public Segment2D(Point2D p0, Point2D p1)
        {
            P0 = p0;
            P1 = p1;
        }

        /// <summary>Start point.</summary>
        public Point2D P0 { get; set; }

        /// <summary>End point.</summary>
        public Point2D P1 { get; set; }

        /// <summary>Parameter t (0 at P0, 1 at P1) of the projection of p on the segment's line.</summary>
        public double ClosestPointTo(Point2D p)
        {
            double dx = P1.X - P0.X, dy = P1.Y - P0.Y;
            double l2 = dx * dx + dy * dy;
            return l2 == 0 ? 0 : ((p.X - P0.X) * dx + (p.Y - P0.Y) * dy) / l2;
        }

        /// <summary>Point P0 + t·(P1 - P0).</summary>
        public Point2D PointAt(double t)
        {
            return new Point2D(P0.X + t * (P1.X - P0.X), P0.Y + t * (P1.Y - P0.Y));
        }
    }

    /// <summary>
    /// A 3D segment P0-P1.
    /// </summary>
    public partial class Segment3D
    {
        #region Constructors

        /// <summary>Creates an empty segment.</summary>
        public Segment3D()
        {
        }

        /// <summary>Creates the segment p0-p1.</summary>
        public Segment3D(Point3D p0, Point3D p1)
        {
            P0 = p0;
            P1 = p1;
        }

        #endregion

        #region Members

        /// <summary>Start point (a field: callers pass it by ref).</summary>
        public Point3D P0;

        /// <summary>End point (a field: callers pass it by ref).</summary>
        public Point3D P1;

        /// <summary>Middle point.</summary>
        public Point3D MidPoint
        {
            get { return PointAt(0.5); }
        }

        /// <summary>Length.</summary>
        public double Length
        {
            get { return P0.DistanceTo(P1); }
        }

        /// <summary>Deep copy.</summary>
        public object Clone()
        {
            return new Segment3D(P0 == null ? null : (Point3D)P0.Clone(), P1 == null ? null : (Point3D)P1.Clone());
        }

        /// <summary>Parameter t (0 at P0, 1 at P1) of the orthogonal projection of p on the line.</summary>
        public double Project(Point3D p)
        {
            Vector3D d = P1 - P0;
            double l2 = Vector3D.Dot(d, d);
            return l2 == 0 ? 0 : Vector3D.Dot(p - P0, d) / l2;
        }

        /// <summary>Point P0 + t·(P1 - P0).</summary>
        public Point3D PointAt(double t)
        {
            return P0 + t * (P1 - P0);
        }

        /// <summary>Moves the nearer end point to p when p lies beyond it on the line.</summary>
        public void ExtendTo(Point3D p)
        {
            double t = Project(p);
            if (t < 0)
            {
                P0 = (Point3D)p.Clone();
            }
            else if (t > 1)
            {
                P1 = (Point3D)p.Clone();
            }
        }

        /// <summary>Intersection of the segment's infinite line with a plane; false when parallel.</summary>
        public bool IntersectWith(Plane p, out Point3D r)
        {
            Vector3D d = P1 - P0;
            Vector3D n = p.AxisZ;
            double den = Vector3D.Dot(n, d);
            if (Math.Abs(den) < 1e-12 * Math.Max(1, d.Length))
            {
                r = null;
                return false;
            }
            r = P0 + (Vector3D.Dot(n, p.Origin - P0) / den) * d;
            return true;
        }

        /// <summary>Intersection point with another segment (or their lines when infinite) within tol; null otherwise.</summary>
        public Point3D IntersectWith(Segment3D s, bool infinite, double tol)
        {
            Vector3D d1 = P1 - P0, d2 = s.P1 - s.P0, w = P0 - s.P0;
            double a = Vector3D.Dot(d1, d1), b = Vector3D.Dot(d1, d2), c = Vector3D.Dot(d2, d2);
            double d = Vector3D.Dot(d1, w), e = Vector3D.Dot(d2, w);
            double den = a * c - b * b;
            if (a == 0 || c == 0 || Math.Abs(den) < 1e-12 * a * c)
            {
                return null;
            }
            double t = (b * e - c * d) / den, u = (a * e - b * d) / den;
            Point3D p1 = P0 + t * d1, p2 = s.P0 + u * d2;
            if (p1.DistanceTo(p2) > tol)
            {
                return null;
            }
            if (!infinite)
            {
                double t1 = tol / Math.Sqrt(a), u1 = tol / Math.Sqrt(c);
                if (t < -t1 || t > 1 + t1 || u < -u1 || u > 1 + u1)
                {
                    return null;
                }
            }
            return p1;
        }

        /// <summary>Direction P1 - P0.</summary>
        public static explicit operator Vector3D(Segment3D s)
        {
            return s.P1 - s.P0;
        }

        #endregion
    }
}
