// Plain stand-in for devDept Eyeshot, written from its callers.
using System;

namespace devDept.Geometry
{
    /// <summary>
    /// A 2D point (reference type); base of the 3D point and the vectors.
    /// </summary>
    public partial class Point2D
    {
        #region Constructors

        /// <summary>Creates the point (0,0).</summary>
        public Point2D()
        {
        }

        /// <summary>Creates the point (x,y).</summary>
        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        #endregion

        #region Members

        /// <summary>X coordinate.</summary>
        public double X { get; set; }

        /// <summary>Y coordinate.</summary>
        public double Y { get; set; }

        /// <summary>Deep copy keeping the runtime type.</summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>Transforms the point in place (as (X,Y,0)).</summary>
        public virtual void TransformBy(Transformation t)
        {
            Point3D p = t.Apply(new Point3D(X, Y, 0));
            X = p.X;
            Y = p.Y;
        }

        /// <summary>Euclidean distance to another 2D point.</summary>
        public double DistanceTo(Point2D b)
        {
            return Distance(this, b);
        }

        /// <summary>Euclidean distance between two 2D points.</summary>
        public static double Distance(Point2D a, Point2D b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>Text form.</summary>
        public override string ToString()
        {
            return X + ", " + Y;
        }

        #endregion
    }

    /// <summary>
    /// A 3D point (reference type).
    /// </summary>
    public partial class Point3D : Point2D
    {
        #region Constructors

        /// <summary>Creates the point (0,0,0).</summary>
        public Point3D()
        {
        }

        /// <summary>Creates the point (x,y,z).</summary>
        public Point3D(double x, double y, double z) : base(x, y)
        {
            Z = z;
        }

        #endregion

        #region Members

        /// <summary>Z coordinate.</summary>
        public double Z { get; set; }

        /// <summary>A new (0,0,0) point.</summary>
        public static Point3D Origin
        {
            get { return new Point3D(); }
        }

        /// <summary>A new (0,0,0) point (other spelling).</summary>
        public static Point3D origin
        {
            get { return new Point3D(); }
        }

        /// <summary>Transforms the point in place.</summary>
        public override void TransformBy(Transformation t)
        {
            Point3D p = t.Apply(this);
            X = p.X;
            Y = p.Y;
            Z = p.Z;
        }

        /// <summary>Euclidean distance to another point.</summary>
        public double DistanceTo(Point3D b)
        {
            double dx = X - b.X, dy = Y - b.Y, dz = Z - b.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>Signed distance to a plane (positive on the normal side).</summary>
        public double DistanceTo(Plane p)
        {
            return p.DistanceTo(this);
        }

        /// <summary>Orthogonal projection on the infinite line of the segment.</summary>
        public Point3D ProjectTo(Segment3D s)
        {
            return s.PointAt(s.Project(this));
        }

        /// <summary>Exact coordinate equality.</summary>
        public bool Equals(Point3D p)
        {
            return !ReferenceEquals(p, null) && X == p.X && Y == p.Y && Z == p.Z;
        }

        /// <summary>Text form.</summary>
        public override string ToString()
        {
            return X + ", " + Y + ", " + Z;
        }

        #endregion

        #region Operators

        /// <summary>Point moved by a vector.</summary>
        public static Point3D operator +(Point3D a, Vector3D b)
        {
            return new Point3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        /// <summary>Point moved back by a vector.</summary>
        public static Point3D operator -(Point3D a, Vector3D b)
        {
            return new Point3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>Vector from b to a.</summary>
        public static Vector3D operator -(Point3D a, Point3D b)
        {
            return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        #endregion
    }

    /// <summary>
    /// A homogeneous (weighted) point, as NURBS control points.
    /// </summary>
    public partial class Point4D : Point3D
    {
        /// <summary>Creates (x,y,z) with weight w.</summary>
        public Point4D(double x, double y, double z, double w) : base(x, y, z)
        {
            W = w;
        }

        /// <summary>Weight.</summary>
        public double W { get; set; }
    }
}
