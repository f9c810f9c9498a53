using System;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace ZenriVo
{
    /// <summary>
    /// A mesh (sphere, arrow, gizmo) kept at the same size on screen: its sizes are in pixels and, each time it is
    /// drawn, it is scaled about its reference point to the world size of those pixels in vp.
    /// </summary>
    public class ZoomInvariantMesh : Mesh
    {
        #region Members

        private Point3D _pReference;
        /// <summary>
        /// World units per pixel already applied to the entity. It starts at 1 because the copied
        /// sizes are read as pixels.
        /// </summary>
        private double _dScale = 1.0;

        #endregion

        #region Constructor

        /// <summary>Copy of mesh, its sizes read as pixels; the reference point is the middle of its box.</summary>
        public ZoomInvariantMesh(Mesh mesh) : base(mesh)
        {
            _pReference = ZoomInvariance.Middle(this);
        }

        #endregion

        #region Properties and methods

        /// <summary>The view giving the pixel size (no scaling while null).</summary>
        public Model vp { get; set; }

        /// <summary>Sets the point that stays in place when the mesh is scaled.</summary>
        public void SetObjectReference(Point3D pReference)
        {
            // A copy, so later changes to the caller's point do not move the reference.
            _pReference = (Point3D)pReference.Clone();
        }

        /// <summary>Scales to the view, then draws.</summary>
        protected override void Draw(DrawParams data)
        {
            // Scaled before drawing so this frame already has the size for the current zoom.
            _dScale = ZoomInvariance.Fit(this, vp, _pReference, _dScale);
            base.Draw(data);
        }

        /// <summary>Scales to the view, then renders.</summary>
        protected override void Render(RenderParams data)
        {
            _dScale = ZoomInvariance.Fit(this, vp, _pReference, _dScale);
            base.Render(data);
        }

        #endregion
    }

    /// <summary>
    /// A surface kept at the same size on screen (sizes in pixels, scaled about the middle of its box when drawn).
    /// </summary>
    public class ZoomInvariantSurface : Surface
    {
        #region Members

        /// <summary>
        /// Fixed at the middle of the surface's box; unlike the mesh, it cannot be moved.
        /// </summary>
        private readonly Point3D _pReference;
        private double _dScale = 1.0;

        #endregion

        #region Constructor

        /// <summary>Copy of surface, its sizes read as pixels.</summary>
        public ZoomInvariantSurface(Surface surface) : base(surface)
        {
            _pReference = ZoomInvariance.Middle(this);
        }

        #endregion

        #region Properties and methods

        /// <summary>The view giving the pixel size (no scaling while null).</summary>
        public Model vp { get; set; }

        /// <summary>Scales to the view, then draws.</summary>
        protected override void Draw(DrawParams data)
        {
            _dScale = ZoomInvariance.Fit(this, vp, _pReference, _dScale);
            base.Draw(data);
        }

        /// <summary>Scales to the view, then renders.</summary>
        protected override void Render(RenderParams data)
        {
            _dScale = ZoomInvariance.Fit(this, vp, _pReference, _dScale);
            base.Render(data);
        }

        #endregion
    }

    /// <summary>
    /// Pixel size helpers of the zoom invariant entities and of the design view measures.
    /// </summary>
    internal static class ZoomInvariance
    {
        /// <summary>World length of one pixel of vp at point p (1 when it cannot be known).</summary>
        internal static double WorldPerPixel(Model vp, Point3D p)
        {
            // Without a view or point the scale stays 1, so sizes stay as given.
            if (vp == null || p == null)
            {
                return 1.0;
            }
            Point3D s0 = vp.WorldToScreen(p);
            // Screen span of the camera near plane's X axis, taken from p. Example: a span of 4
            // pixels gives 0.25 world units a pixel.
            Point3D s1 = vp.WorldToScreen(p + vp.ActiveViewport.Camera.NearPlane.AxisX);
            double dPixels = Math.Sqrt((s1.X - s0.X) * (s1.X - s0.X) + (s1.Y - s0.Y) * (s1.Y - s0.Y));
            // A span of (almost) zero pixels would divide by zero, so 1 is returned.
            return dPixels > 1e-9 ? 1.0 / dPixels : 1.0;
        }

        /// <summary>Middle of the box of an entity.</summary>
        internal static Point3D Middle(Entity entity)
        {
            return new Segment3D(entity.BoxMin, entity.BoxMax).MidPoint;
        }

        /// <summary>Scales entity (now at dScale world units a pixel) about pReference to vp's pixel size; returns the new scale.</summary>
        internal static double Fit(Entity entity, Model vp, Point3D pReference, double dScale)
        {
            double dNewScale = WorldPerPixel(vp, pReference);
            // The geometry is only transformed when the scale changes. The relative 1e-12
            // tolerance skips transforms for tiny changes at any zoom.
            if (vp == null || Math.Abs(dNewScale - dScale) < 1e-12 * dScale)
            {
                return dScale;
            }
            // Moves the reference to the origin, scales, then moves it back, so the reference
            // stays in place.
            Vector3D vToOrigin = new Vector3D(pReference, new Point3D());
            // The ratio undoes the old scale. Example: a 10 pixel mesh at dScale 0.5 is 5 units; a
            // new scale of 0.2 gives a factor of 0.4, so it becomes 2 units (10 × 0.2).
            entity.TransformBy(new Translation(-1.0 * vToOrigin) * new Scaling(dNewScale / dScale) * new Translation(vToOrigin));
            return dNewScale;
        }
    }
}
