// Plain stand-in for devDept Eyeshot, written from its callers.
using System;

namespace devDept.Geometry
{
    /// <summary>
    /// A 2D vector; base of the 3D vector.
    /// </summary>
    public partial class Vector2D : Point2D
    {
        /// <summary>Creates the zero vector.</summary>
        public Vector2D()
        {
        }

        /// <summary>Creates the vector (x,y).</summary>
        public Vector2D(double x, double y) : base(x, y)
        {
        }

        /// <summary>Transforms the vector in place (no translation).</summary>
        public override void TransformBy(Transformation t)
        {
            Vector3D v = t.ApplyVector(new Vector3D(X, Y, 0));
            X = v.X;
            Y = v.Y;
        }
    }

    /// <summary>
    /// A 3D vector (reference type, mutated in place by Normalize/Negate/Length).
    /// </summary>
    public partial class Vector3D : Vector2D
    {
        #region Constructors

        /// <summary>Creates the zero vector.</summary>
        public Vector3D()
        {
        }

        /// <summary>Creates the vector (x,y,z).</summary>
        public Vector3D(double x, double y, double z) : base(x, y)
        {
            Z = z;
        }

        /// <summary>Creates the vector (x,y,0).</summary>
        public Vector3D(double x, double y) : base(x, y)
        {
        }

        /// <summary>Creates the vector from a to b.</summary>
        public Vector3D(Point3D a, Point3D b) : base(b.X - a.X, b.Y - a.Y)
        {
            Z = b.Z - a.Z;
        }

        #endregion

        #region Members

        /// <summary>Z component.</summary>
        public double Z { get; set; }

        /// <summary>A new (1,0,0).</summary>
        public static Vector3D AxisX
        {
            get { return new Vector3D(1, 0, 0); }
        }

        /// <summary>A new (0,1,0).</summary>
        public static Vector3D AxisY
        {
            get { return new Vector3D(0, 1, 0); }
        }

        /// <summary>A new (0,0,1).</summary>
        public static Vector3D AxisZ
        {
            get { return new Vector3D(0, 0, 1); }
        }

        /// <summary>Norm; setting it rescales the vector to that length.</summary>
        public double Length
        {
            get { return Math.Sqrt(X * X + Y * Y + Z * Z); }
            set
            {
                double l = Length;
                if (l == 0)
                {
                    return;
                }
                double f = value / l;
                X *= f;
                Y *= f;
                Z *= f;
            }
        }

        /// <summary>Length of the vector (used on bounding box sizes).</summary>
        public double Diagonal
        {
            get { return Length; }
        }

        /// <summary>True when the length is (numerically) zero.</summary>
        public bool IsZero
        {
            get { return Length < 1e-12; }
        }

        /// <summary>Scales to unit length in place (a zero vector stays zero).</summary>
        public void Normalize()
        {
            Length = 1;
        }

        /// <summary>Reverses the vector in place.</summary>
        public void Negate()
        {
            X = -X;
            Y = -Y;
            Z = -Z;
        }

        /// <summary>Transforms the vector in place (no translation).</summary>
        public override void TransformBy(Transformation t)
        {
            Vector3D v = t.ApplyVector(this);
            X = v.X;
            Y = v.Y;
            Z = v.Z;
        }

        /// <summary>Exact component equality.</summary>
        public bool Equals(Vector3D v)
        {
            return !ReferenceEquals(v, null) && X == v.X && Y == v.Y && Z == v.Z;
        }

        /// <summary>Text form.</summary>
        public override string ToString()
        {
            return X + ", " + Y + ", " + Z;
        }

        #endregion

        #region Static math

        /// <summary>Cross product.</summary>
        public static Vector3D Cross(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>Dot product.</summary>
        public static double Dot(Vector3D a, Vector3D b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        /// <summary>Angle between the vectors in radians, in [0, PI].</summary>
        public static double AngleBetween(Vector3D a, Vector3D b)
        {
            return Math.Atan2(Cross(a, b).Length, Dot(a, b));
        }

        /// <summary>True when the vectors are parallel or antiparallel within the angular tolerance (radians).</summary>
        public static bool AreParallel(Vector3D a, Vector3D b, double tol)
        {
            double angle = AngleBetween(a, b);
            return angle <= tol || Math.PI - angle <= tol;
        }

        #endregion

        #region Operators

        /// <summary>Scaled vector.</summary>
        public static Vector3D operator *(double b, Vector3D a)
        {
            return new Vector3D(a.X * b, a.Y * b, a.Z * b);
        }

        /// <summary>Scaled vector.</summary>
        public static Vector3D operator *(Vector3D a, double b)
        {
            return b * a;
        }

        /// <summary>Vector divided by a number.</summary>
        public static Vector3D operator /(Vector3D a, double b)
        {
            return new Vector3D(a.X / b, a.Y / b, a.Z / b);
        }

        /// <summary>Sum.</summary>
        public static Vector3D operator +(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        /// <summary>Difference.</summary>
        public static Vector3D operator -(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>Opposite vector.</summary>
        public static Vector3D operator -(Vector3D a)
        {
            return new Vector3D(-a.X, -a.Y, -a.Z);
        }

        #endregion
    }
}
