// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    using Graphics = System.Drawing.Graphics;

    /// <summary>
    /// View side of the control: orthographic projection through the camera, System.Drawing painting of the
    /// entities' edges, picking, navigation and overlay.
    /// </summary>
    public partial class Environment
    {
        #region View fields

        /// <summary>What a left drag does after a toolbar toggle.</summary>
        internal enum DragMode
        {
            None,
            Zoom,
            Pan,
            Rotate,
            ZoomWindow,
            Manipulator
        }

        private DragMode _leftDragMode = DragMode.None;
        private ToolBarButton _dragModeButton;
        private actionType _actionMode;
        private actionType _actionBeforeDrag;
        private DragMode _drag = DragMode.None;
        private Point _pDown;
        private Point _pLast;
        private viewType _currentView = viewType.Trimetric;
        private Graphics _overlayGraphics;
        private int _iOverlayHeight;
        private object _currentStack;
        private Viewport _defaultViewport;

        private void InitViewState()
        {
            BoundingBox = new BoundingBoxSettings(this);
            ClippingPlane1 = new ClippingPlane();
            ObjectManipulator = new ObjectManipulator(this);
            Rendered = new DisplayModeSettings();
            Shaded = new DisplayModeSettings();
            Wireframe = new DisplayModeSettings();
            HiddenLines = new DisplayModeSettings();
            Flat = new DisplayModeSettings();
            SelectionColor = Color.Orange;
            PickBoxSize = 5;
        }

        #endregion

        #region Options

        /// <summary>What a left click does; a toolbar toggle sets its drag here while it is down, and another action set releases it.</summary>
        public actionType ActionMode
        {
            get { return _actionMode; }
            set
            {
                if (_dragModeButton != null)
                {
                    _dragModeButton.Pushed = false;
                    SetDragMode(DragMode.None, _dragModeButton);
                }
                _actionMode = value;
            }
        }

        /// <summary>What picking selects.</summary>
        public selectionFilterType SelectionFilterMode { get; set; }

        /// <summary>Whether a click in an assembly selects the top item or the innermost entity.</summary>
        public assemblySelectionType AssemblySelectionMode { get; set; }

        /// <summary>Colour of selected entities.</summary>
        public Color SelectionColor { get; set; }

        /// <summary>Picking tolerance in pixels.</summary>
        public int PickBoxSize { get; set; }

        /// <summary>Smooth lines.</summary>
        public bool AntiAliasing { get; set; }

        /// <summary>GPU option (kept).</summary>
        public bool AskForAntiAliasing { get; set; }

        /// <summary>GPU option (kept).</summary>
        public bool AskForDirect3DLevel9_3 { get; set; }

        /// <summary>GPU option (kept).</summary>
        public bool AskForHardwareAcceleration { get; set; }

        /// <summary>Show surface normals (kept).</summary>
        public bool ShowNormals { get; set; }

        /// <summary>Show curve directions (kept).</summary>
        public bool ShowCurveDirection { get; set; }

        /// <summary>Viewport layout (one viewport).</summary>
        public viewportLayoutType LayoutMode { get; set; }

        /// <summary>Zoom-fit mode (kept).</summary>
        public zoomFitType ZoomFitMode { get; set; }

        /// <summary>Options of the rendered mode (kept).</summary>
        public DisplayModeSettings Rendered { get; private set; }

        /// <summary>Options of the shaded mode (kept).</summary>
        public DisplayModeSettings Shaded { get; private set; }

        /// <summary>Options of the wireframe mode (kept).</summary>
        public DisplayModeSettings Wireframe { get; private set; }

        /// <summary>Options of the hidden-lines mode (kept).</summary>
        public DisplayModeSettings HiddenLines { get; private set; }

        /// <summary>Options of the flat mode (kept).</summary>
        public DisplayModeSettings Flat { get; private set; }

        /// <summary>The scene bounding box display.</summary>
        public BoundingBoxSettings BoundingBox { get; private set; }

        /// <summary>The section plane.</summary>
        public ClippingPlane ClippingPlane1 { get; private set; }

        /// <summary>The transformation gizmo.</summary>
        public ObjectManipulator ObjectManipulator { get; private set; }

        /// <summary>The viewports (the first one is shown).</summary>
        public List<Viewport> Viewports { get; }

        /// <summary>The shown viewport (a default one when none was added).</summary>
        public Viewport ActiveViewport
        {
            get
            {
                Viewport vp;
                // Only the first viewport is ever shown here, whatever LayoutMode says. Eyeshot
                // lays out and draws several viewports side by side in its multi-viewport layouts.
                if (Viewports.Count > 0)
                {
                    vp = Viewports[0];
                }
                else
                {
                    vp = _defaultViewport ?? (_defaultViewport = new Viewport());
                }
                vp.Owner = this;
                return vp;
            }
        }

        /// <summary>Raised when the user picks items.</summary>
        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>Raised when the camera changed.</summary>
        public event ViewChangedEventHandler ViewChanged;

        /// <summary>Graphics options: recompiles the on-screen items (repaints).</summary>
        public void CompileUserInterfaceElements()
        {
            // This stub only repaints, because the toolbar and coordinate system icon are painted
            // from their current properties on every paint. Eyeshot rebuilds its on-screen items
            // in this call so that changed settings take effect.
            Invalidate();
        }

        /// <summary>Records the block stack being edited (the stand-in always shows the root block).</summary>
        public void SetCurrentStack(object stack, bool b)
        {
            _currentStack = stack;
        }

        #endregion

        #region Projection

        /// <summary>Orthographic projection of a camera onto a pixel area (y downwards).</summary>
        internal sealed class Projection
        {
            internal readonly Camera Camera;
            internal readonly double Width;
            internal readonly double Height;
            internal readonly double Scale;

            internal Projection(Camera camera, Size size) : this(camera, size, size)
            {
            }

            /// <summary>Projection on <paramref name="size"/> showing what <paramref name="reference"/> shows (whole width and height).</summary>
            internal Projection(Camera camera, Size size, Size reference)
            {
                Camera = camera;
                Width = Math.Max(1, size.Width);
                Height = Math.Max(1, size.Height);
                // Every camera is drawn here as an orthographic projection scaled from its
                // ViewHeight. Eyeshot also draws perspective cameras, where farther parts look
                // smaller, so views here can differ from the library's for the same camera.
                double fit = Math.Min(Height, Width * Math.Max(1, reference.Height) / Math.Max(1, reference.Width));
                Scale = fit / Math.Max(1e-9, camera.ViewHeight);
            }

            /// <summary>Pixel of a world point; depth grows towards the viewer.</summary>
            internal PointF ToScreen(Point3D p, out double depth)
            {
                Point3D v = Camera.ToView(p);
                depth = v.Z;
                return new PointF(Clamp(Width / 2 + v.X * Scale), Clamp(Height / 2 - v.Y * Scale));
            }

            /// <summary>Point of the view plane through the target under a pixel.</summary>
            internal Point3D RayOrigin(double x, double y)
            {
                return Camera.FromView((x - Width / 2) / Scale, (Height / 2 - y) / Scale, 0);
            }

            /// <summary>Direction of the view rays (away from the viewer).</summary>
            internal Vector3D RayDirection => -1 * Camera.Back;

            private static float Clamp(double d)
            {
                return (float)Math.Max(-1e6, Math.Min(1e6, d));
            }
        }

        /// <summary>Projection of the active viewport on the control.</summary>
        internal Projection CurrentProjection()
        {
            Size s = ClientSize.Width > 0 && ClientSize.Height > 0 ? ClientSize : ActiveViewport.Size;
            return new Projection(ActiveViewport.Camera, s);
        }

        /// <summary>Screen position of a world point: x right, y from the BOTTOM edge, z depth.</summary>
        public Point3D WorldToScreen(Point3D p)
        {
            Projection pr = CurrentProjection();
            PointF s = pr.ToScreen(p, out double depth);
            return new Point3D(s.X, pr.Height - s.Y, depth);
        }

        /// <summary>Intersection of the view ray under a mouse point with a plane (null when parallel); true when found.</summary>
        public bool ScreenToPlane(Point mouse, Plane plane, out Point3D point)
        {
            Projection pr = CurrentProjection();
            point = IntersectRay(pr.RayOrigin(mouse.X, mouse.Y), pr.RayDirection, plane.Origin, plane.AxisZ);
            return point != null;
        }

        /// <summary>The scene point under a mouse point, or null.</summary>
        public Point3D ScreenToWorld(Point mouse)
        {
            List<Hit> hits = HitTest(mouse);
            return hits.Count > 0 ? hits[0].Point : null;
        }

        private static Point3D IntersectRay(Point3D origin, Vector3D dir, Point3D planeOrigin, Vector3D normal)
        {
            double den = Vector3D.Dot(dir, normal);
            if (Math.Abs(den) < 1e-12)
            {
                return null;
            }
            double t = Vector3D.Dot(planeOrigin - origin, normal) / den;
            return origin + t * dir;
        }

        /// <summary>Min (or max) corner of the visible scene.</summary>
        internal Point3D SceneBox(bool min)
        {
            Point3D pMin = null, pMax = null;
            Entity.GrowBox(SceneWires(), ref pMin, ref pMax);
            return (min ? pMin : pMax) ?? new Point3D();
        }

        #endregion

        #region Scene walk

        /// <summary>Called for each visible leaf entity with its world transformation and parents.</summary>
        private delegate void LeafVisitor(int top, Entity ent, Transformation t, List<BlockReference> parents);

        private void WalkScene(LeafVisitor visit)
        {
            for (int i = 0; i < Entities.Count; i++)
            {
                WalkEntity(i, Entities[i], null, new List<BlockReference>(), visit, 0);
            }
        }

        private void WalkEntity(int top, Entity e, Transformation t, List<BlockReference> parents, LeafVisitor visit, int depth)
        {
            if (e == null || !e.Visible || depth > 32 || !LayerVisible(e.LayerName))
            {
                return;
            }
            if (e is BlockReference br)
            {
                Block b = Blocks[br.BlockName];
                if (b == null)
                {
                    return;
                }
                Transformation bt = br.EntityTransformation(Blocks);
                Transformation inner = t == null ? bt : t * bt;
                List<BlockReference> p = new List<BlockReference>(parents) { br };
                foreach (Entity c in b.Entities)
                {
                    WalkEntity(top, c, inner, p, visit, depth + 1);
                }
                return;
            }
            visit(top, e, t, parents);
        }

        private bool LayerVisible(string name)
        {
            Layer l = name == null ? null : Layers[name];
            return l == null || l.Visible;
        }

        private List<Point3D[]> SceneWires()
        {
            List<Point3D[]> wires = new List<Point3D[]>();
            WalkScene((top, ent, t, parents) => ent.CollectWires(Blocks, t, wires));
            return wires;
        }

        /// <summary>Display colour: selection, entity, parent or layer colour.</summary>
        private Color EntityColor(Entity e, List<BlockReference> parents)
        {
            if (e.Selected || parents.Exists(p => p.Selected))
            {
                return SelectionColor;
            }
            return ResolveColor(e, parents, parents.Count);
        }

        private Color ResolveColor(Entity e, List<BlockReference> parents, int count)
        {
            if (e.ColorMethod == colorMethodType.byEntity)
            {
                return e.Color;
            }
            if (e.ColorMethod == colorMethodType.byParent && count > 0)
            {
                return ResolveColor(parents[count - 1], parents, count - 1);
            }
            Layer l = e.LayerName == null ? null : Layers[e.LayerName];
            return l != null ? l.Color : e.Color;
        }

        #endregion

        #region Painting

        /// <summary>Paints the scene, then the overlay and the on-screen items.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Viewport vp = ActiveViewport;
            vp.Size = ClientSize;
            PaintScene(e.Graphics, vp, ClientSize, true);
            PaintOverlay(e.Graphics, vp);
            PaintUserInterface(e.Graphics, vp);
            base.OnPaint(e);
        }

        /// <summary>Background is painted in <see cref="OnPaint(PaintEventArgs)"/>.</summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>Draws background, grid, entity edges, origin symbol and bounding box of a viewport.</summary>
        internal void PaintScene(Graphics g, Viewport vp, Size size, bool background)
        {
            Size reference = ClientSize.Width > 0 && ClientSize.Height > 0 ? ClientSize : vp.Size;
            Projection pr = new Projection(vp.Camera, size, reference);
            devDept.Eyeshot.Entities.Text.ViewCamera = vp.Camera;
            g.SmoothingMode = AntiAliasing ? SmoothingMode.AntiAlias : SmoothingMode.None;
            if (background)
            {
                PaintBackground(g, vp, size);
            }
            foreach (Grid grid in vp.Grids)
            {
                if (grid != null && grid.Visible)
                {
                    PaintGrid(g, pr, grid);
                }
            }
            // Only the edges of entities are painted here, as System.Drawing lines. Eyeshot also
            // renders filled, shaded faces on the graphics card. PaintScene never reads the
            // Rendered, Shaded, Wireframe, HiddenLines and Flat settings, so they leave this
            // picture unchanged.
            DrawParams dp = new DrawParams { Blocks = Blocks };
            dp.DrawWires = (ent, wires) => DrawEntityWires(g, pr, ent, new List<BlockReference>(), wires);
            for (int i = 0; i < Entities.Count; i++)
            {
                Entity ent = Entities[i];
                if (ent is BlockReference)
                {
                    WalkEntity(i, ent, null, new List<BlockReference>(), (top, leaf, t, parents) =>
                    {
                        List<Point3D[]> wires = new List<Point3D[]>();
                        leaf.CollectWires(Blocks, t, wires);
                        DrawEntityWires(g, pr, leaf, parents, wires);
                    }, 0);
                }
                else if (ent != null && ent.Visible && LayerVisible(ent.LayerName))
                {
                    ent.Draw(dp);
                }
            }
            OriginSymbol os = vp.OriginSymbols.Length > 0 ? vp.OriginSymbols[0] : null;
            if (os != null && os.Visible)
            {
                PaintAxes(g, pr, new Point3D(), os.Size / pr.Scale, os.ColorX, os.ColorY, os.ColorZ);
            }
            if (BoundingBox.Visible && Entities.Count > 0)
            {
                PaintBox(g, pr, SceneBox(true), SceneBox(false));
            }
        }

        private void PaintBackground(Graphics g, Viewport vp, Size size)
        {
            Rectangle r = new Rectangle(Point.Empty, size);
            if (vp.Background == null)
            {
                g.Clear(Color.White);
                return;
            }
            Color bottom = vp.Background.BottomColor.IsEmpty ? vp.Background.TopColor : vp.Background.BottomColor;
            if (size.Width <= 0 || size.Height <= 0 || bottom == vp.Background.TopColor)
            {
                g.Clear(vp.Background.TopColor);
                return;
            }
            using (LinearGradientBrush b = new LinearGradientBrush(r, vp.Background.TopColor, bottom, LinearGradientMode.Vertical))
            {
                g.FillRectangle(b, r);
            }
        }

        private void DrawEntityWires(Graphics g, Projection pr, Entity ent, List<BlockReference> parents, List<Point3D[]> wires)
        {
            float width = ent.LineWeightMethod == colorMethodType.byEntity ? Math.Max(1f, ent.LineWeight) : 1f;
            using (Pen pen = new Pen(EntityColor(ent, parents), width))
            {
                if (ent.LineTypeMethod == colorMethodType.byEntity && ent.LineTypeName != null)
                {
                    SetDash(pen, pr, LineTypes.Find(l => string.Equals(l.Name, ent.LineTypeName, StringComparison.OrdinalIgnoreCase)));
                }
                DrawWires(g, pr, wires, pen);
            }
        }

        private static void SetDash(Pen pen, Projection pr, LineType lt)
        {
            if (lt?.Pattern == null || lt.Pattern.Length < 2)
            {
                return;
            }
            float[] dash = new float[lt.Pattern.Length - lt.Pattern.Length % 2];
            for (int i = 0; i < dash.Length; i++)
            {
                dash[i] = (float)Math.Max(1, Math.Min(1000, Math.Abs(lt.Pattern[i]) * pr.Scale / pen.Width));
            }
            pen.DashPattern = dash;
        }

        private void DrawWires(Graphics g, Projection pr, List<Point3D[]> wires, Pen pen)
        {
            List<PointF> run = new List<PointF>();
            foreach (Point3D[] w in wires)
            {
                if (w.Length == 1)
                {
                    PointF p = pr.ToScreen(w[0], out _);
                    g.DrawLine(pen, p.X - 2, p.Y, p.X + 2, p.Y);
                    g.DrawLine(pen, p.X, p.Y - 2, p.X, p.Y + 2);
                    continue;
                }
                run.Clear();
                foreach (Point3D p in w)
                {
                    if (!ClippingPlane1.Keeps(p))
                    {
                        FlushRun(g, pen, run);
                        continue;
                    }
                    run.Add(pr.ToScreen(p, out _));
                }
                FlushRun(g, pen, run);
            }
        }

        private static void FlushRun(Graphics g, Pen pen, List<PointF> run)
        {
            if (run.Count > 1)
            {
                g.DrawLines(pen, run.ToArray());
            }
            run.Clear();
        }

        private void PaintGrid(Graphics g, Projection pr, Grid grid)
        {
            if (grid.Plane == null || grid.Min == null || grid.Max == null || grid.Step <= 0)
            {
                return;
            }
            double step = grid.Step;
            while ((grid.Max.X - grid.Min.X) / step > 200 || (grid.Max.Y - grid.Min.Y) / step > 200)
            {
                step *= 10;
            }
            int every = Math.Max(1, grid.MajorLinesEvery);
            using (Pen minor = new Pen(grid.LineColor))
            using (Pen major = new Pen(grid.MajorLineColor))
            {
                for (int k = (int)Math.Ceiling(grid.Min.X / step); k * step <= grid.Max.X; k++)
                {
                    PointF a = pr.ToScreen(grid.Plane.PointAt(k * step, grid.Min.Y), out _);
                    PointF b = pr.ToScreen(grid.Plane.PointAt(k * step, grid.Max.Y), out _);
                    g.DrawLine(k % every == 0 ? major : minor, a, b);
                }
                for (int k = (int)Math.Ceiling(grid.Min.Y / step); k * step <= grid.Max.Y; k++)
                {
                    PointF a = pr.ToScreen(grid.Plane.PointAt(grid.Min.X, k * step), out _);
                    PointF b = pr.ToScreen(grid.Plane.PointAt(grid.Max.X, k * step), out _);
                    g.DrawLine(k % every == 0 ? major : minor, a, b);
                }
            }
        }

        private static void PaintAxes(Graphics g, Projection pr, Point3D o, double len, Color cx, Color cy, Color cz)
        {
            PointF p0 = pr.ToScreen(o, out _);
            Color[] colors = { cx, cy, cz };
            Vector3D[] axes = { new Vector3D(len, 0, 0), new Vector3D(0, len, 0), new Vector3D(0, 0, len) };
            for (int i = 0; i < 3; i++)
            {
                using (Pen pen = new Pen(colors[i], 2))
                {
                    g.DrawLine(pen, p0, pr.ToScreen(o + axes[i], out _));
                }
            }
        }

        private void PaintBox(Graphics g, Projection pr, Point3D a, Point3D b)
        {
            List<Point3D[]> edges = new List<Point3D[]>();
            double[] xs = { a.X, b.X }, ys = { a.Y, b.Y }, zs = { a.Z, b.Z };
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    edges.Add(new[] { new Point3D(xs[0], ys[i], zs[j]), new Point3D(xs[1], ys[i], zs[j]) });
                    edges.Add(new[] { new Point3D(xs[i], ys[0], zs[j]), new Point3D(xs[i], ys[1], zs[j]) });
                    edges.Add(new[] { new Point3D(xs[i], ys[j], zs[0]), new Point3D(xs[i], ys[j], zs[1]) });
                }
            }
            using (Pen pen = new Pen(Color.Gray) { DashStyle = DashStyle.Dash })
            {
                DrawWires(g, pr, edges, pen);
            }
        }

        /// <summary>Runs <see cref="DrawOverlay(DrawSceneParams)"/> and draws the gl lines it recorded.</summary>
        private void PaintOverlay(Graphics g, Viewport vp)
        {
            List<OpenGL.gl.OverlayLine> lines;
            _overlayGraphics = g;
            _iOverlayHeight = ClientSize.Height;
            OpenGL.gl.BeginRecording();
            try
            {
                DrawOverlay(new DrawSceneParams(vp, g));
            }
            finally
            {
                lines = OpenGL.gl.EndRecording();
                _overlayGraphics = null;
            }
            foreach (OpenGL.gl.OverlayLine l in lines)
            {
                using (Pen pen = new Pen(l.Color, Math.Max(1, l.Width)))
                {
                    if (l.Dashed)
                    {
                        pen.DashStyle = DashStyle.Dash;
                    }
                    g.DrawLine(pen, l.P0.X, _iOverlayHeight - l.P0.Y, l.P1.X, _iOverlayHeight - l.P1.Y);
                }
            }
        }

        /// <summary>
        /// Overlay hook called while painting, after the scene; draws the gizmo, the zoom window and the
        /// progress of a running work unit. Subclasses draw with DrawText and the gl calls, then call the base.
        /// </summary>
        protected virtual void DrawOverlay(DrawSceneParams myParams)
        {
            Graphics g = myParams.Graphics;
            Projection pr = CurrentProjection();
            ObjectManipulator.Paint(g, pr);
            if (_drag == DragMode.ZoomWindow)
            {
                using (Pen pen = new Pen(Color.DeepSkyBlue) { DashStyle = DashStyle.Dash })
                {
                    g.DrawRectangle(pen, Rect(_pDown, _pLast));
                }
            }
            if (_iProgress >= 0)
            {
                Rectangle r = new Rectangle(10, ClientSize.Height - 26, Math.Max(10, ClientSize.Width / 3), 16);
                g.FillRectangle(Brushes.White, r);
                g.FillRectangle(Brushes.SteelBlue, new Rectangle(r.X, r.Y, r.Width * _iProgress / 100, r.Height));
                g.DrawRectangle(Pens.Gray, r);
                g.DrawString((_sProgressText ?? "") + " " + _iProgress + "%", Font, Brushes.Black, r.Right + 6, r.Y);
            }
        }

        /// <summary>
        /// Draws text during overlay painting at (x, y) with y from the BOTTOM edge (as WorldToScreen gives it).
        /// </summary>
        public void DrawText(int x, int y, string text, Font font, Color color, ContentAlignment alignment)
        {
            if (_overlayGraphics == null || string.IsNullOrEmpty(text))
            {
                return;
            }
            SizeF s = _overlayGraphics.MeasureString(text, font);
            float left = x, top = _iOverlayHeight - y;
            string a = alignment.ToString();
            left -= a.EndsWith("Center") ? s.Width / 2 : a.EndsWith("Right") ? s.Width : 0;
            top -= a.StartsWith("Middle") ? s.Height / 2 : a.StartsWith("Bottom") ? s.Height : 0;
            using (SolidBrush b = new SolidBrush(color))
            {
                _overlayGraphics.DrawString(text, font, b, left, top);
            }
        }

        private void PaintUserInterface(Graphics g, Viewport vp)
        {
            ToolBar tb = vp.ToolBar;
            tb.Layout(ClientSize.Width);
            if (tb.Visible)
            {
                for (int i = 0; i < tb.Buttons.Count; i++)
                {
                    ToolBarButton b = tb.Buttons[i];
                    Rectangle r = tb.ButtonBounds(i);
                    g.FillRectangle(b.Pushed ? Brushes.LightSteelBlue : Brushes.WhiteSmoke, r);
                    g.DrawRectangle(Pens.Gray, r);
                    if (b.Image != null)
                    {
                        g.DrawImage(b.Image, Rectangle.Inflate(r, -3, -3));
                    }
                    else
                    {
                        string s = string.IsNullOrEmpty(b.Name) ? "?" : b.Name.Substring(0, Math.Min(2, b.Name.Length));
                        g.DrawString(s, Font, Brushes.Black, r.X + 4, r.Y + 7);
                    }
                }
            }
            CoordinateSystemIcon ci = vp.CoordinateSystemIcon;
            if (ci != null && ci.Visible)
            {
                Camera c = vp.Camera;
                int size = Math.Max(20, ci.IconSize);
                PointF o = new PointF(size + 10, ClientSize.Height - size - 10);
                string[] labels = { ci.LabelX, ci.LabelY, ci.LabelZ };
                Vector3D[] axes = { new Vector3D(1, 0, 0), new Vector3D(0, 1, 0), new Vector3D(0, 0, 1) };
                Color[] colors = { Color.Red, Color.Green, Color.Blue };
                for (int i = 0; i < 3; i++)
                {
                    PointF p = new PointF(o.X + (float)(Vector3D.Dot(axes[i], c.Right) * size), o.Y - (float)(Vector3D.Dot(axes[i], c.Up) * size));
                    using (Pen pen = new Pen(colors[i], 2))
                    using (SolidBrush br = new SolidBrush(ci.LabelColor))
                    {
                        g.DrawLine(pen, o, p);
                        g.DrawString(labels[i] ?? "", ci.LabelFont ?? Font, br, p);
                    }
                }
            }
        }

        /// <summary>Draws the current view into a new bitmap of the given size.</summary>
        public Bitmap RenderToBitmap(Size size)
        {
            Bitmap bmp = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
            using (Graphics g = Graphics.FromImage(bmp))
            {
                PaintScene(g, ActiveViewport, bmp.Size, true);
            }
            return bmp;
        }

        #endregion

        #region Picking

        /// <summary>A picked leaf entity.</summary>
        private sealed class Hit
        {
            internal int Top;
            internal Entity Leaf;
            internal List<BlockReference> Parents;
            internal double Depth;
            internal Point3D Point;
            internal Vector3D Normal;
            internal int Face = -1;
        }

        /// <summary>Leaf entities under a mouse point, nearest first.</summary>
        private List<Hit> HitTest(Point mouse)
        {
            Projection pr = CurrentProjection();
            List<Hit> hits = new List<Hit>();
            WalkScene((top, ent, t, parents) =>
            {
                if (!ent.Selectable || !Entities[top].Selectable)
                {
                    return;
                }
                List<Point3D[]> wires = new List<Point3D[]>();
                ent.CollectWires(Blocks, t, wires);
                Hit h = HitWires(pr, mouse, wires, !(ent is ICurve) && !(ent is Text));
                if (h != null)
                {
                    h.Top = top;
                    h.Leaf = ent;
                    h.Parents = parents;
                    hits.Add(h);
                }
            });
            // hits at one depth but for rounding (faces meeting at the edge under the mouse) keep the scene's order: a stable sort
            return hits.OrderByDescending(h => Math.Round(h.Depth, 6)).ToList();
        }

        /// <summary>Nearest hit on the wires (edges within PickBoxSize, or inside a closed wire when filled).</summary>
        private Hit HitWires(Projection pr, Point mouse, List<Point3D[]> wires, bool filled)
        {
            Hit best = null;
            foreach (Point3D[] w in wires)
            {
                PointF[] s = new PointF[w.Length];
                double[] d = new double[w.Length];
                for (int i = 0; i < w.Length; i++)
                {
                    s[i] = pr.ToScreen(w[i], out d[i]);
                }
                for (int i = 0; i < w.Length; i++)
                {
                    int j = Math.Min(i + 1, w.Length - 1);
                    double t = SegmentParam(s[i], s[j], mouse);
                    double dx = s[i].X + t * (s[j].X - s[i].X) - mouse.X, dy = s[i].Y + t * (s[j].Y - s[i].Y) - mouse.Y;
                    if (dx * dx + dy * dy > PickBoxSize * PickBoxSize)
                    {
                        continue;
                    }
                    Point3D p = w[i] + t * (w[j] - w[i]);
                    double depth = d[i] + t * (d[j] - d[i]);
                    if (ClippingPlane1.Keeps(p) && (best == null || depth > best.Depth))
                    {
                        best = new Hit { Depth = depth, Point = p };
                    }
                }
                if (filled && w.Length >= 4 && w[0].DistanceTo(w[w.Length - 1]) < 1e-9 && Inside(s, mouse))
                {
                    Vector3D n = Normal(w);
                    Point3D p = n == null ? null : IntersectRay(pr.RayOrigin(mouse.X, mouse.Y), pr.RayDirection, w[0], n);
                    if (p != null && ClippingPlane1.Keeps(p))
                    {
                        double depth = pr.Camera.ToView(p).Z;
                        if (best == null || depth > best.Depth || best.Normal == null && Math.Abs(depth - best.Depth) < 1e-9)
                        {
                            best = new Hit { Depth = depth, Point = p, Normal = n };
                        }
                    }
                }
            }
            return best;
        }

        private static double SegmentParam(PointF a, PointF b, Point p)
        {
            double vx = b.X - a.X, vy = b.Y - a.Y, len = vx * vx + vy * vy;
            return len < 1e-12 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * vx + (p.Y - a.Y) * vy) / len));
        }

        private static bool Inside(PointF[] poly, Point p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y) &&
                    p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>Unit normal of a closed polyline (Newell), or null when degenerate.</summary>
        private static Vector3D Normal(Point3D[] w)
        {
            Vector3D n = new Vector3D();
            for (int i = 0; i + 1 < w.Length; i++)
            {
                n.X += (w[i].Y - w[i + 1].Y) * (w[i].Z + w[i + 1].Z);
                n.Y += (w[i].Z - w[i + 1].Z) * (w[i].X + w[i + 1].X);
                n.Z += (w[i].X - w[i + 1].X) * (w[i].Y + w[i + 1].Y);
            }
            if (n.Length < 1e-12)
            {
                return null;
            }
            n.Normalize();
            return n;
        }

        /// <summary>Index of the Brep face under the mouse, or -1.</summary>
        private int FaceUnderMouse(Brep brep, Hit hit, Point mouse)
        {
            Transformation t = null;
            foreach (BlockReference br in hit.Parents)
            {
                t = t == null ? br.EntityTransformation(Blocks) : t * br.EntityTransformation(Blocks);
            }
            Projection pr = CurrentProjection();
            int index = -1;
            double bestDepth = double.MinValue;
            for (int i = 0; brep.Faces != null && i < brep.Faces.Length; i++)
            {
                Surface[] surfaces = brep.Faces[i].ConvertToSurface(brep);
                List<Point3D[]> wires = new List<Point3D[]>();
                foreach (Surface s in surfaces ?? new Surface[0])
                {
                    s.CollectWires(Blocks, t, wires);
                }
                Hit h = HitWires(pr, mouse, wires, true);
                if (h != null && h.Depth > bestDepth)
                {
                    bestDepth = h.Depth;
                    index = i;
                }
            }
            return index;
        }

        private SelectedItem ToItem(Hit h, Point mouse, bool leaf)
        {
            if (!leaf)
            {
                return new SelectedItem(null, Entities[h.Top]);
            }
            if (h.Leaf is Brep brep)
            {
                int face = FaceUnderMouse(brep, h, mouse);
                if (face >= 0)
                {
                    return new SelectedFace(h.Parents, brep, face);
                }
            }
            return new SelectedItem(h.Parents, h.Leaf);
        }

        private bool PickLeaves => AssemblySelectionMode == assemblySelectionType.Leaf
            || SelectionFilterMode == selectionFilterType.FaceEdges || SelectionFilterMode == selectionFilterType.Surface;

        /// <summary>Index in Entities of the nearest top-level entity under the mouse, or -1.</summary>
        public int GetEntityUnderMouseCursor(Point mouse, bool firstOnly)
        {
            List<Hit> hits = HitTest(mouse);
            return hits.Count > 0 ? hits[0].Top : -1;
        }

        /// <summary>All leaf items under the mouse, nearest first.</summary>
        public SelectedItem[] GetAllItemsUnderMouseCursor(Point mouse, bool firstOnly)
        {
            return HitTest(mouse).ConvertAll(h => ToItem(h, mouse, true)).ToArray();
        }

        /// <summary>Index of the label under the mouse; the stand-in has no labels, so -1.</summary>
        public int GetLabelUnderMouseCursor(Point mouse, bool firstOnly)
        {
            return -1;
        }

        /// <summary>Click selection: selects the item under the mouse (Ctrl toggles and keeps the others).</summary>
        private void PickSelect(Point mouse)
        {
            bool ctrl = (ModifierKeys & Keys.Control) != 0;
            List<Hit> hits = HitTest(mouse);
            if (!ctrl)
            {
                WalkScene((top, ent, t, parents) => ent.Selected = false);
                foreach (Entity e in Entities)
                {
                    e.Selected = false;
                }
            }
            List<SelectedItem> added = new List<SelectedItem>();
            if (hits.Count > 0)
            {
                SelectedItem item = ToItem(hits[0], mouse, PickLeaves);
                item.Item.Selected = !ctrl || !item.Item.Selected;
                if (item.Item.Selected)
                {
                    added.Add(item);
                }
            }
            // The event arguments are built from the newly selected item only. Entities that a
            // plain click deselected are not passed on, whereas Eyeshot's selection event also
            // reports the removed items.
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(added));
            Invalidate();
        }

        #endregion

        #region Camera

        private void OnViewChanged(viewType v)
        {
            _currentView = v;
            Invalidate();
            ViewChanged?.Invoke(this, new ViewChangedEventArgs(v));
        }

        /// <summary>Fits the camera to the visible scene.</summary>
        public void ZoomFit()
        {
            Camera c = ActiveViewport.Camera;
            List<Point3D[]> wires = SceneWires();
            double[] min = { double.MaxValue, double.MaxValue, double.MaxValue }, max = { double.MinValue, double.MinValue, double.MinValue };
            foreach (Point3D[] w in wires)
            {
                foreach (Point3D p in w)
                {
                    Point3D v = c.ToView(p);
                    double[] a = { v.X, v.Y, v.Z };
                    for (int k = 0; k < 3; k++)
                    {
                        min[k] = Math.Min(min[k], a[k]);
                        max[k] = Math.Max(max[k], a[k]);
                    }
                }
            }
            if (min[0] > max[0])
            {
                return;
            }
            c.Target = c.FromView((min[0] + max[0]) / 2, (min[1] + max[1]) / 2, (min[2] + max[2]) / 2);
            Projection pr = CurrentProjection();
            double h = Math.Max(max[1] - min[1], (max[0] - min[0]) * pr.Height / pr.Width) * 1.1;
            c.Distance = Math.Max(h, 1e-6) / (2 * Math.Tan(c.FieldOfView * Math.PI / 360));
            c.Far = c.Distance + (max[2] - min[2]);
            Invalidate();
        }

        /// <summary>Zooms out by a percentage.</summary>
        public void ZoomOut(int percent)
        {
            ActiveViewport.Camera.Distance *= 1 + percent / 100.0;
            OnViewChanged(_currentView);
        }

        /// <summary>Sets Far from the scene size.</summary>
        public void AdjustNearAndFarPlanes()
        {
            Camera c = ActiveViewport.Camera;
            c.Far = c.Distance + SceneBox(true).DistanceTo(SceneBox(false));
        }

        /// <summary>Turns the camera to a standard view.</summary>
        public void SetView(viewType view)
        {
            ActiveViewport.Camera.SetView(view);
            OnViewChanged(view);
        }

        /// <summary>Saves the current camera in the saved views.</summary>
        public void SaveView()
        {
            ActiveViewport.SavedViews.Push(ActiveViewport.Camera);
        }

        /// <summary>Gives a copy of the current camera.</summary>
        public void SaveView(out Camera camera)
        {
            camera = (Camera)ActiveViewport.Camera.Clone();
        }

        /// <summary>Sets the current camera from a saved one; the view raised is the standard view it shows, else Other.</summary>
        public void RestoreView(Camera camera)
        {
            if (camera != null)
            {
                ActiveViewport.Camera.CopyFrom(camera);
                viewType eView = viewType.Other;
                foreach (viewType v in Enum.GetValues(typeof(viewType)))
                {
                    Camera c = new Camera();
                    c.SetView(v);
                    if (eView == viewType.Other && v != viewType.Other && Vector3D.Dot(c.Right, camera.Right) > 1 - 1e-9 && Vector3D.Dot(c.Up, camera.Up) > 1 - 1e-9)
                    {
                        eView = v;
                    }
                }
                OnViewChanged(eView);
            }
        }

        /// <summary>Goes back to the previous saved view.</summary>
        public void PreviousView()
        {
            RestoreView(ActiveViewport.SavedViews.Move(-1));
        }

        /// <summary>Goes forward to the next saved view.</summary>
        public void NextView()
        {
            RestoreView(ActiveViewport.SavedViews.Move(1));
        }

        /// <summary>Rotates the camera about an axis through the target by an angle in degrees.</summary>
        public void RotateCamera(Vector3D axis, double angleDeg, bool relative, bool animate)
        {
            // The relative and animate arguments are ignored here, and the turn is applied at
            // once. Eyeshot animates the rotation when animate is true.
            ActiveViewport.Camera.Rotate(axis, -angleDeg * Math.PI / 180);
            Invalidate();
        }

        /// <summary>Turns the camera to face the face under the mouse point (nothing when there is none).</summary>
        public void RotateCamera(Point mouse)
        {
            Hit h = HitTest(mouse).Find(x => x.Normal != null);
            if (h == null)
            {
                return;
            }
            Camera c = ActiveViewport.Camera;
            Vector3D n = (Vector3D)h.Normal.Clone();
            if (Vector3D.Dot(n, c.Back) < 0)
            {
                n.Negate();
            }
            c.LookAlong(n);
            OnViewChanged(viewType.Other);
        }

        #endregion

        #region Mouse

        /// <summary>Sets what a left drag does (toolbar toggles) as the action mode, given back when the toggle is released; other toggles are released.</summary>
        internal void SetDragMode(DragMode mode, ToolBarButton button)
        {
            if (_dragModeButton != null && _dragModeButton != button)
            {
                _dragModeButton.Pushed = false;
            }
            if (_dragModeButton == null)
            {
                _actionBeforeDrag = _actionMode;
            }
            _leftDragMode = mode;
            _dragModeButton = mode == DragMode.None ? null : button;
            _actionMode = mode == DragMode.None ? _actionBeforeDrag : (actionType)Enum.Parse(typeof(actionType), mode.ToString());
        }

        /// <summary>Toolbar clicks, gizmo drags and navigation start.</summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            _pDown = e.Location;
            _pLast = e.Location;
            _drag = DragMode.None;
            if (e.Button == MouseButtons.Left)
            {
                ToolBarButton b = ActiveViewport.ToolBar.ButtonAt(e.Location);
                if (b != null)
                {
                    b.Press(this);
                    _pDown = new Point(-10000, -10000);
                    Invalidate();
                }
                else if (ObjectManipulator.BeginDrag(e.Location, CurrentProjection()))
                {
                    _drag = DragMode.Manipulator;
                }
                else
                {
                    _drag = _leftDragMode;
                }
            }
            else if (e.Button == MouseButtons.Middle)
            {
                _drag = (ModifierKeys & Keys.Control) != 0 ? DragMode.Pan : (ModifierKeys & Keys.Shift) != 0 ? DragMode.Zoom : DragMode.Rotate;
            }
        }

        /// <summary>Navigation and gizmo drags.</summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int dx = e.X - _pLast.X, dy = e.Y - _pLast.Y;
            Camera c = ActiveViewport.Camera;
            Projection pr = CurrentProjection();
            switch (_drag)
            {
                case DragMode.Rotate:
                    c.Rotate(new Vector3D(0, 0, 1), -dx * 0.01);
                    c.Rotate(c.Right, -dy * 0.01);
                    break;
                case DragMode.Pan:
                    c.Target = c.Target + (-dx / pr.Scale) * c.Right + (dy / pr.Scale) * c.Up;
                    break;
                case DragMode.Zoom:
                    c.Distance *= Math.Exp(dy * 0.01);
                    break;
                case DragMode.Manipulator:
                    ObjectManipulator.Drag(_pLast, e.Location, pr);
                    break;
                case DragMode.None:
                    ObjectManipulator.Hover(e.Location, pr);
                    break;
            }
            _pLast = e.Location;
            if (_drag != DragMode.None)
            {
                Invalidate();
            }
        }

        /// <summary>Ends drags; a click selects when the action mode asks for it.</summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            DragMode drag = _drag;
            _drag = DragMode.None;
            bool click = Math.Abs(e.X - _pDown.X) < 3 && Math.Abs(e.Y - _pDown.Y) < 3;
            switch (drag)
            {
                case DragMode.Rotate:
                    Invalidate();
                    return;
                case DragMode.Pan:
                case DragMode.Zoom:
                    OnViewChanged(_currentView);
                    return;
                case DragMode.ZoomWindow:
                    ZoomWindow(Rect(_pDown, e.Location));
                    return;
                case DragMode.Manipulator:
                    ObjectManipulator.EndDrag();
                    Invalidate();
                    return;
            }
            // Only SelectVisibleByPickDynamic makes a click select in this stub. Eyeshot also
            // carries out its other selection action modes, such as box selection by dragging, and
            // these do nothing here.
            if (e.Button == MouseButtons.Left && click && ActionMode == actionType.SelectVisibleByPickDynamic)
            {
                PickSelect(e.Location);
            }
        }

        /// <summary>Wheel zoom about the cursor.</summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Delta == 0)
            {
                return;
            }
            bool zoomIn = e.Delta > 0;
            ZoomSettings zs = ActiveViewport.Zoom;
            if (zs != null && zs.ReverseMouseWheel)
            {
                zoomIn = !zoomIn;
            }
            double f = zoomIn ? 1 / 1.2 : 1.2;
            Camera c = ActiveViewport.Camera;
            Point3D p = CurrentProjection().RayOrigin(e.X, e.Y);
            c.Target = c.Target + (1 - f) * (p - c.Target);
            c.Distance *= f;
            OnViewChanged(_currentView);
        }

        private void ZoomWindow(Rectangle r)
        {
            if (r.Width < 4 || r.Height < 4)
            {
                return;
            }
            Camera c = ActiveViewport.Camera;
            Projection pr = CurrentProjection();
            c.Target = pr.RayOrigin(r.X + r.Width / 2.0, r.Y + r.Height / 2.0);
            c.Distance *= Math.Max(r.Width / pr.Width, r.Height / pr.Height);
            OnViewChanged(_currentView);
        }

        private static Rectangle Rect(Point a, Point b)
        {
            return new Rectangle(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y));
        }

        #endregion
    }
}
