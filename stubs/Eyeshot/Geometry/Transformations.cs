// Plain stand-in for devDept Eyeshot, written from its callers.
using System;

namespace devDept.Geometry
{
    /// <summary>
    /// An affine 3D transformation held as a 4x4 matrix (row-major; points are column vectors [x y z 1]).
    /// </summary>
    public partial class Transformation
    {
        #region Constructors

        /// <summary>Creates the identity.</summary>
        public Transformation()
        {
            Identity();
        }

        /// <summary>Creates a copy of a 4x4 matrix.</summary>
        public Transformation(double[,] matrix)
        {
            Matrix = (double[,])matrix.Clone();
        }

        /// <summary>Creates a uniform scaling about the origin (1 gives the identity).</summary>
        public Transformation(double scale)
        {
            Identity();
            for (int i = 0; i < 3; i++)
            {
                Matrix[i, i] = scale;
            }
        }

        #endregion

        #region Members

        /// <summary>The 4x4 matrix.</summary>
        public double[,] Matrix { get; set; }

        /// <summary>Length of the transformed X axis.</summary>
        public double ScaleFactorX
        {
            get { return ColumnLength(0); }
        }

        /// <summary>Length of the transformed Y axis.</summary>
        public double ScaleFactorY
        {
            get { return ColumnLength(1); }
        }

        /// <summary>Length of the transformed Z axis.</summary>
        public double ScaleFactorZ
        {
            get { return ColumnLength(2); }
        }

        /// <summary>True when an axis changes length.</summary>
        public bool IsScaled
        {
            get
            {
                return Math.Abs(ScaleFactorX - 1) > 1e-9 || Math.Abs(ScaleFactorY - 1) > 1e-9 || Math.Abs(ScaleFactorZ - 1) > 1e-9;
            }
        }

        /// <summary>Resets to the identity in place.</summary>
        public void Identity()
        {
            Matrix = new double[4, 4];
            for (int i = 0; i < 4; i++)
            {
                Matrix[i, i] = 1;
            }
        }

        /// <summary>True when the matrix is the identity.</summary>
        public bool IsIdentity()
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    if (Math.Abs(Matrix[i, j] - (i == j ? 1 : 0)) > 1e-12)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>Inverts the matrix in place (Gauss-Jordan with partial pivoting).</summary>
        public void Invert()
        {
            double[,] a = (double[,])Matrix.Clone();
            double[,] r = new Transformation().Matrix;
            for (int c = 0; c < 4; c++)
            {
                int piv = c;
                for (int i = c + 1; i < 4; i++)
                {
                    if (Math.Abs(a[i, c]) > Math.Abs(a[piv, c]))
                    {
                        piv = i;
                    }
                }
                if (a[piv, c] == 0)
                {
                    throw new InvalidOperationException("Singular transformation.");
                }
                for (int j = 0; j < 4; j++)
                {
                    double t = a[c, j]; a[c, j] = a[piv, j]; a[piv, j] = t;
                    t = r[c, j]; r[c, j] = r[piv, j]; r[piv, j] = t;
                }
                double d = a[c, c];
                for (int j = 0; j < 4; j++)
                {
                    a[c, j] /= d;
                    r[c, j] /= d;
                }
                for (int i = 0; i < 4; i++)
                {
                    if (i == c || a[i, c] == 0)
                    {
                        continue;
                    }
                    double f = a[i, c];
                    for (int j = 0; j < 4; j++)
                    {
                        a[i, j] -= f * a[c, j];
                        r[i, j] -= f * r[c, j];
                    }
                }
            }
            Matrix = r;
        }

        /// <summary>Deep copy keeping the runtime type.</summary>
        public object Clone()
        {
            Transformation t = (Transformation)MemberwiseClone();
            t.Matrix = (double[,])Matrix.Clone();
            return t;
        }

        /// <summary>Composition: (a * b) applies b first, then a.</summary>
        public static Transformation operator *(Transformation a, Transformation b)
        {
            double[,] m = new double[4, 4];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++)
                    {
                        s += a.Matrix[i, k] * b.Matrix[k, j];
                    }
                    m[i, j] = s;
                }
            }
            return new Transformation(m);
        }

        #endregion

        #region Internal helpers (used across the stand-in)

        /// <summary>New point: the transformed p.</summary>
        internal Point3D Apply(Point3D p)
        {
            double[,] m = Matrix;
            double x = m[0, 0] * p.X + m[0, 1] * p.Y + m[0, 2] * p.Z + m[0, 3];
            double y = m[1, 0] * p.X + m[1, 1] * p.Y + m[1, 2] * p.Z + m[1, 3];
            double z = m[2, 0] * p.X + m[2, 1] * p.Y + m[2, 2] * p.Z + m[2, 3];
            double w = m[3, 0] * p.X + m[3, 1] * p.Y + m[3, 2] * p.Z + m[3, 3];
            return w == 1 || w == 0 ? new Point3D(x, y, z) : new Point3D(x / w, y / w, z / w);
        }

        /// <summary>New vector: the transformed v without translation.</summary>
        internal Vector3D ApplyVector(Vector3D v)
        {
            double[,] m = Matrix;
            return new Vector3D(
                m[0, 0] * v.X + m[0, 1] * v.Y + m[0, 2] * v.Z,
                m[1, 0] * v.X + m[1, 1] * v.Y + m[1, 2] * v.Z,
                m[2, 0] * v.X + m[2, 1] * v.Y + m[2, 2] * v.Z);
        }

        /// <summary>Matrix whose columns are the frame's axes and origin.</summary>
        internal static double[,] FrameMatrix(Point3D o, Vector3D x, Vector3D y, Vector3D z)
        {
            return new double[,]
            {
                { x.X, y.X, z.X, o.X },
                { x.Y, y.Y, z.Y, o.Y },
                { x.Z, y.Z, z.Z, o.Z },
                { 0, 0, 0, 1 }
            };
        }

        private double ColumnLength(int j)
        {
            return Math.Sqrt(Matrix[0, j] * Matrix[0, j] + Matrix[1, j] * Matrix[1, j] + Matrix[2, j] * Matrix[2, j]);
        }

        #endregion
    }

    /// <summary>
    /// A translation.
    /// </summary>
    public partial class Translation : Transformation
    {
        /// <summary>Translation by v.</summary>
        public Translation(Vector3D v) : this(v.X, v.Y, v.Z)
        {
        }

        /// <summary>Translation by (x,y,z).</summary>
        public Translation(double x, double y, double z)
        {
            Matrix[0, 3] = x;
            Matrix[1, 3] = y;
            Matrix[2, 3] = z;
        }
    }

    /// <summary>
    /// A scaling about the world origin.
    /// </summary>
    public partial class Scaling : Transformation
    {
        /// <summary>Uniform scaling.</summary>
        public Scaling(double s) : this(s, s, s)
        {
        }

        /// <summary>Scaling by (sx,sy,sz).</summary>
        public Scaling(double sx, double sy, double sz)
        {
            Matrix[0, 0] = sx;
            Matrix[1, 1] = sy;
            Matrix[2, 2] = sz;
        }
    }

    /// <summary>
    /// A rotation (right-hand rule, radians) about an axis.
    /// </summary>
    public partial class Rotation : Transformation
    {
        /// <summary>Rotation by angle about an axis through the world origin.</summary>
        public Rotation(double angle, Vector3D axis) : this(angle, axis, new Point3D())
        {
        }

        /// <summary>Rotation by angle about the axis through p0 and p1 (direction p0 to p1).</summary>
        public Rotation(double angle, Point3D p0, Point3D p1) : this(angle, p1 - p0, p0)
        {
        }

        /// <summary>Rotation by angle about an axis through center.</summary>
        public Rotation(double angle, Vector3D axis, Point3D center)
        {
            Vector3D u = (Vector3D)axis.Clone();
            u.Normalize();
            if (u.IsZero)
            {
                return;
            }
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double x = u.X, y = u.Y, z = u.Z;
            double[,] m =
            {
                { t * x * x + c, t * x * y - s * z, t * x * z + s * y, 0 },
                { t * x * y + s * z, t * y * y + c, t * y * z - s * x, 0 },
                { t * x * z - s * y, t * y * z + s * x, t * z * z + c, 0 },
                { 0, 0, 0, 1 }
            };
            // p' = R (p - c) + c
            double[] cp = { center.X, center.Y, center.Z };
            for (int i = 0; i < 3; i++)
            {
                m[i, 3] = cp[i] - (m[i, 0] * cp[0] + m[i, 1] * cp[1] + m[i, 2] * cp[2]);
            }
            Matrix = m;
        }
    }

    /// <summary>
    /// The rigid transformation that takes one frame onto another.
    /// </summary>
    public partial class Align3D : Transformation
    {
        /// <summary>Takes plane a's frame (origin, axes) onto plane b's.</summary>
        public Align3D(Plane a, Plane b)
        {
            Transformation fa = new Transformation(FrameMatrix(a.Origin, a.AxisX, a.AxisY, a.AxisZ));
            fa.Invert();
            Matrix = (new Transformation(FrameMatrix(b.Origin, b.AxisX, b.AxisY, b.AxisZ)) * fa).Matrix;
        }

        /// <summary>
        /// Given as source/target pairs: s0 goes to t0, the direction s0-s1 to t0-t1, and the plane (s0,s1,s2) to (t0,t1,t2)
        /// with s2 and t2 on the same side.
        /// </summary>
        public Align3D(Point3D s0, Point3D t0, Point3D s1, Point3D t1, Point3D s2, Point3D t2)
            : this(new Plane(s0, s1, s2), new Plane(t0, t1, t2))
        {
        }
    }

    /// <summary>
    /// A rotation quaternion (X, Y, Z vector part, W scalar part).
    /// </summary>
    public partial class Quaternion
    {
        /// <summary>Creates the quaternion x·i + y·j + z·k + w.</summary>
        public Quaternion(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        internal double X { get; }

        internal double Y { get; }

        internal double Z { get; }

        internal double W { get; }

        /// <summary>The rotation (about the origin) this unit quaternion stands for.</summary>
        internal Transformation ToTransformation()
        {
            double n = Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
            double x = X / n, y = Y / n, z = Z / n, w = W / n;
            return new Transformation(new double[,]
            {
                { 1 - 2 * (y * y + z * z), 2 * (x * y - z * w), 2 * (x * z + y * w), 0 },
                { 2 * (x * y + z * w), 1 - 2 * (x * x + z * z), 2 * (y * z - x * w), 0 },
                { 2 * (x * z - y * w), 2 * (y * z + x * w), 1 - 2 * (x * x + y * y), 0 },
                { 0, 0, 0, 1 }
            });
        }
    }

    /// <summary>
    /// Small geometric helpers.
    /// </summary>
    public static partial class Utility
    {
        /// <summary>Axis (unit, a x b) and angle (radians) of the rotation taking direction a onto direction b.</summary>
        public static void GetRotationAxisAndAngle(Vector3D a, Vector3D b, out Vector3D axis, out double angle)
        {
            angle = Vector3D.AngleBetween(a, b);
            axis = Vector3D.Cross(a, b);
            if (axis.IsZero)
            {
                axis = new Plane(a).AxisX;
            }
            axis.Normalize();
        }
    }
}
