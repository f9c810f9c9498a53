// Plain stand-in for devDept Eyeshot, written from its callers.
using System;

namespace devDept.Geometry
{
    /// <summary>
    /// Result of a plane/plane intersection.
    /// </summary>
    public enum planeIntersectionType
    {
        /// <summary>Not computed.</summary>
        Undefined,
        /// <summary>Parallel distinct planes.</summary>
        Parallel,
        /// <summary>Same plane.</summary>
        Coincident,
        /// <summary>The planes cross along a line.</summary>
        Intersecting,
        /// <summary>Same as Coincident (other spelling).</summary>
        coincident = Coincident,
        /// <summary>Other spelling, which its callers compare against for two planes of one normal: they meet when they are one plane.</summary>
        intersecting = Coincident,
        /// <summary>Other spelling of Parallel, which its callers compare against for two distinct planes of one normal.</summary>
        NoIntersection = Parallel
    }

    /// <summary>
    /// A plane given by an origin and an orthonormal frame (AxisX, AxisY, normal AxisZ).
    /// </summary>
    public partial class Plane
    {
        #region Constructors

        /// <summary>Creates the XY plane through the world origin.</summary>
        public Plane() : this(new Point3D(), Vector3D.AxisX, Vector3D.AxisY)
        {
        }

        /// <summary>Creates the plane through the world origin with the given normal.</summary>
        public Plane(Vector3D normal) : this(new Point3D(), normal)
        {
        }

        /// <summary>Creates the plane through origin with the given normal; the in-plane axes follow the arbitrary-axis rule.</summary>
        public Plane(Point3D origin, Vector3D normal)
        {
            Vector3D z = (Vector3D)normal.Clone();
            z.Normalize();
            Vector3D x = Math.Abs(z.X) < 1.0 / 64 && Math.Abs(z.Y) < 1.0 / 64
                ? Vector3D.Cross(Vector3D.AxisY, z)
                : Vector3D.Cross(Vector3D.AxisZ, z);
            x.Normalize();
            Origin = (Point3D)origin.Clone();
            AxisX = x;
            AxisY = Vector3D.Cross(z, x);
            AxisZ = z;
        }

        /// <summary>Creates the plane through p0, with AxisX towards p1 and p2 on the positive AxisY side.</summary>
        public Plane(Point3D p0, Point3D p1, Point3D p2) : this(p0, p1 - p0, p2 - p0)
        {
        }

        /// <summary>Creates the plane through origin spanned by xAxis and (the part of) yAxis orthogonal to it.</summary>
        public Plane(Point3D origin, Vector3D xAxis, Vector3D yAxis)
        {
            Origin = (Point3D)origin.Clone();
            SetAxes(xAxis, yAxis);
        }

        #endregion

        #region Members

        /// <summary>Origin.</summary>
        public Point3D Origin { get; set; }

        /// <summary>First in-plane axis (unit).</summary>
        public Vector3D AxisX { get; set; }

        /// <summary>Second in-plane axis (unit).</summary>
        public Vector3D AxisY { get; set; }

        /// <summary>Normal (unit).</summary>
        public Vector3D AxisZ { get; set; }

        /// <summary>A new XY plane.</summary>
        public static Plane XY
        {
            get { return new Plane(); }
        }

        /// <summary>A new YZ plane (normal X).</summary>
        public static Plane YZ
        {
            get { return new Plane(new Point3D(), Vector3D.AxisY, Vector3D.AxisZ); }
        }

        /// <summary>Point Origin + u·AxisX + v·AxisY.</summary>
        public Point3D PointAt(double u, double v)
        {
            return Origin + u * AxisX + v * AxisY;
        }

        /// <summary>Point Origin + p.X·AxisX + p.Y·AxisY.</summary>
        public Point3D PointAt(Point2D p)
        {
            return PointAt(p.X, p.Y);
        }

        /// <summary>Plane coordinates (u,v) of the orthogonal projection of p.</summary>
        public Point2D Project(Point3D p)
        {
            Vector3D d = p - Origin;
            return new Point2D(Vector3D.Dot(d, AxisX), Vector3D.Dot(d, AxisY));
        }

        /// <summary>Plane coordinates (u,v) of the orthogonal projection of p.</summary>
        public void Project(Point3D p, out double u, out double v)
        {
            Point2D uv = Project(p);
            u = uv.X;
            v = uv.Y;
        }

        /// <summary>Distance (absolute) from p to the plane.</summary>
        public double DistanceTo(Point3D p)
        {
            return Math.Abs(Vector3D.Dot(p - Origin, AxisZ));
        }

        /// <summary>Reverses the normal (AxisY and AxisZ are negated, AxisX kept).</summary>
        public void Flip()
        {
            AxisY.Negate();
            AxisZ.Negate();
        }

        /// <summary>Moves the plane by v.</summary>
        public void Translate(Vector3D v)
        {
            Origin = Origin + v;
        }

        /// <summary>Transforms origin and axes, keeping the frame orthonormal.</summary>
        public void TransformBy(Transformation t)
        {
            Origin = t.Apply(Origin);
            SetAxes(t.ApplyVector(AxisX), t.ApplyVector(AxisY));
        }

        /// <summary>Deep copy.</summary>
        public object Clone()
        {
            Plane p = (Plane)MemberwiseClone();
            p.Origin = (Point3D)Origin.Clone();
            p.AxisX = (Vector3D)AxisX.Clone();
            p.AxisY = (Vector3D)AxisY.Clone();
            p.AxisZ = (Vector3D)AxisZ.Clone();
            return p;
        }

        /// <summary>Intersection of two planes; when intersecting, s lies on the common line (unit length, from the point nearest to a's origin).</summary>
        public static planeIntersectionType Intersection(Plane a, Plane b, out Segment3D s)
        {
            s = null;
            Vector3D dir = Vector3D.Cross(a.AxisZ, b.AxisZ);
            if (dir.Length < 1e-10)
            {
                return b.DistanceTo(a.Origin) < 1e-9 ? planeIntersectionType.Coincident : planeIntersectionType.Parallel;
            }
            // a point on both planes: solve along the in-plane direction of a that is normal to dir
            Vector3D inA = Vector3D.Cross(dir, a.AxisZ);
            double den = Vector3D.Dot(b.AxisZ, inA);
            Point3D p = a.Origin + (Vector3D.Dot(b.AxisZ, b.Origin - a.Origin) / den) * inA;
            dir.Normalize();
            s = new Segment3D(p, p + dir);
            return planeIntersectionType.Intersecting;
        }

        private void SetAxes(Vector3D xAxis, Vector3D yAxis)
        {
            Vector3D x = (Vector3D)xAxis.Clone();
            x.Normalize();
            Vector3D z = Vector3D.Cross(x, yAxis);
            z.Normalize();
            AxisX = x;
            AxisY = Vector3D.Cross(z, x);
            AxisZ = z;
        }

        #endregion
    }
}
