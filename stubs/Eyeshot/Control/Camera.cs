// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot
{
    /// <summary>
    /// The viewing camera: a target point, a distance and an orthonormal frame (right, up, back).
    /// The stand-in projects orthographically; the visible height is 2·Distance·tan(FieldOfView/2).
    /// </summary>
    public partial class Camera
    {
        #region Enums

        /// <summary>
        /// Navigation style.
        /// </summary>
        public enum navigationType
        {
            /// <summary>Orbit around the target.</summary>
            Examine,
            /// <summary>Walk.</summary>
            Walk,
            /// <summary>Fly.</summary>
            Fly
        }

        /// <summary>
        /// Zoom-fit accuracy in perspective.
        /// </summary>
        public enum perspectiveFitType
        {
            /// <summary>Bounding-sphere fit.</summary>
            Quick,
            /// <summary>Exact fit.</summary>
            Accurate
        }

        #endregion

        #region Construction

        /// <summary>
        /// Default camera: front view (looking along +Y) of the origin at distance 100.
        /// </summary>
        public Camera()
        {
            Target = new Point3D();
            Distance = 100;
            FieldOfView = 50;
            ZoomFactor = 1;
            ProjectionMode = projectionType.Perspective;
            SetFrame(new Vector3D(1, 0, 0), new Vector3D(0, 0, 1));
        }

        /// <summary>
        /// Camera on a target at a distance, turned by a rotation (x, y, z, w) of the default frame.
        /// </summary>
        public Camera(Point3D target, double distance, Quaternion rotation, projectionType projection, double fieldOfView, double zoomFactor, bool b)
            : this(target, distance, rotation, projection, fieldOfView, zoomFactor, b, 0)
        {
        }

        /// <summary>
        /// Camera on a target at a distance, turned by a rotation (x, y, z, w) of the default frame.
        /// </summary>
        public Camera(Point3D target, double distance, Quaternion rotation, projectionType projection, double fieldOfView, double zoomFactor, bool b, double d)
        {
            Target = (Point3D)target.Clone();
            Distance = distance > 0 ? distance : 100;
            FieldOfView = fieldOfView > 0 ? fieldOfView : 50;
            ZoomFactor = zoomFactor;
            ProjectionMode = projection;
            Transformation t = rotation.ToTransformation();
            SetFrame(t.ApplyVector(new Vector3D(1, 0, 0)), t.ApplyVector(new Vector3D(0, 1, 0)));
        }

        #endregion

        #region Properties

        /// <summary>
        /// The point looked at.
        /// </summary>
        public Point3D Target { get; set; }

        /// <summary>
        /// Distance from the target to the eye.
        /// </summary>
        public double Distance { get; set; }

        /// <summary>
        /// Vertical field of view in degrees (sets the visible height).
        /// </summary>
        public double FieldOfView { get; set; }

        /// <summary>
        /// Zoom factor given by the designer (kept).
        /// </summary>
        public double ZoomFactor { get; set; }

        /// <summary>
        /// Projection asked for (the stand-in always draws orthographically).
        /// </summary>
        public projectionType ProjectionMode { get; set; }

        /// <summary>
        /// Far distance: from the eye beyond the farthest fitted scene point.
        /// </summary>
        public double Far
        {
            get { return _dFar > 0 ? _dFar : 2 * Distance; }
            set { _dFar = value; }
        }

        private double _dFar;

        /// <summary>
        /// Unit screen-right direction.
        /// </summary>
        internal Vector3D Right { get; private set; }

        /// <summary>
        /// Unit screen-up direction.
        /// </summary>
        internal Vector3D Up { get; private set; }

        /// <summary>
        /// Unit direction from the target towards the eye.
        /// </summary>
        internal Vector3D Back { get; private set; }

        /// <summary>
        /// Eye position; setting it keeps the target and turns the camera to look at it.
        /// </summary>
        public Point3D Location
        {
            get { return Target + Distance * Back; }
            set
            {
                Vector3D back = new Vector3D(Target, value);
                if (back.IsZero)
                {
                    return;
                }
                Distance = back.Length;
                back.Normalize();
                LookAlong(back);
            }
        }

        /// <summary>
        /// Plane through the target facing the viewer (axes: screen right, screen up, towards the eye).
        /// </summary>
        public Plane NearPlane => new Plane((Point3D)Target.Clone(), (Vector3D)Right.Clone(), (Vector3D)Up.Clone());

        /// <summary>
        /// Visible height in world units.
        /// </summary>
        internal double ViewHeight => 2 * Distance * Math.Tan(FieldOfView * Math.PI / 360);

        #endregion

        #region Methods

        /// <summary>
        /// A copy of the camera.
        /// </summary>
        public object Clone()
        {
            Camera c = (Camera)MemberwiseClone();
            c.Target = (Point3D)Target.Clone();
            return c;
        }

        /// <summary>
        /// Copies every setting of another camera into this one.
        /// </summary>
        internal void CopyFrom(Camera c)
        {
            Target = (Point3D)c.Target.Clone();
            Distance = c.Distance;
            FieldOfView = c.FieldOfView;
            ZoomFactor = c.ZoomFactor;
            ProjectionMode = c.ProjectionMode;
            _dFar = c._dFar;
            SetFrame(c.Right, c.Up);
        }

        /// <summary>
        /// Sets the frame from a right and an up direction (orthonormalised).
        /// </summary>
        internal void SetFrame(Vector3D right, Vector3D up)
        {
            Vector3D r = (Vector3D)right.Clone();
            r.Normalize();
            Vector3D b = Vector3D.Cross(r, up);
            b.Normalize();
            Right = r;
            Back = b;
            Up = Vector3D.Cross(b, r);
        }

        /// <summary>
        /// Turns the camera so that <paramref name="back"/> points to the eye, keeping up as close as possible.
        /// </summary>
        internal void LookAlong(Vector3D back)
        {
            Vector3D up = Up;
            if (Math.Abs(Vector3D.Dot(up, back)) > 0.999)
            {
                up = Math.Abs(back.Z) > 0.999 ? new Vector3D(0, 1, 0) : new Vector3D(0, 0, 1);
            }
            Vector3D right = Vector3D.Cross(up, back);
            SetFrame(right, Vector3D.Cross(back, right));
        }

        /// <summary>
        /// Rotates the frame (and the eye) about an axis through the target, angle in radians.
        /// </summary>
        internal void Rotate(Vector3D axis, double angle)
        {
            if (axis.IsZero)
            {
                return;
            }
            Rotation r = new Rotation(angle, axis);
            SetFrame(r.ApplyVector(Right), r.ApplyVector(Up));
        }

        /// <summary>
        /// View coordinates of a world point: x right, y up (world units from the target), z towards the eye.
        /// </summary>
        internal Point3D ToView(Point3D p)
        {
            double dx = p.X - Target.X, dy = p.Y - Target.Y, dz = p.Z - Target.Z;
            return new Point3D(dx * Right.X + dy * Right.Y + dz * Right.Z,
                dx * Up.X + dy * Up.Y + dz * Up.Z,
                dx * Back.X + dy * Back.Y + dz * Back.Z);
        }

        /// <summary>
        /// World point of view coordinates (inverse of <see cref="ToView(Point3D)"/>).
        /// </summary>
        internal Point3D FromView(double x, double y, double z)
        {
            return Target + x * Right + y * Up + z * Back;
        }

        #endregion
    }
}
