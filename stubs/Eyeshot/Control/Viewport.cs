// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Drawing;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot
{
    /// <summary>
    /// One view of the control: camera, background, toolbar, grids and on-screen icons.
    /// </summary>
    public partial class Viewport
    {
        #region Construction

        /// <summary>
        /// Creates a default viewport (used when the control has none).
        /// </summary>
        public Viewport()
        {
            Camera = new Camera();
            Grids = new Grid[] { new Grid(new Point2D(-100, -100), new Point2D(100, 100), 10, Plane.XY, Color.Gray, Color.DimGray, Color.DimGray, false, false, false, false, 10, 100, 5, Color.DimGray) };
            OriginSymbols = new OriginSymbol[] { new OriginSymbol(10, originSymbolStyleType.Ball, Color.Black, Color.Red, Color.Green, Color.Blue, "Origin", "X", "Y", "Z", false) };
            CoordinateSystemIcon = new CoordinateSystemIcon(Color.Black, Color.Gray, Color.Gray, Color.OrangeRed, "Origin", "X", "Y", "Z", true, coordinateSystemPositionType.BottomLeft, 37, null);
            ViewCubeIcon = ViewCubeIcon.GetDefaultViewCubeIcon();
            Zoom = new ZoomSettings(new MouseButton(mouseButtonsZPR.Middle, modifierKeys.Shift), 25, true, zoomStyleType.AtCursorLocation, false, 1, Color.DeepSkyBlue, Camera.perspectiveFitType.Quick);
            SavedViews = new SavedViewsManager(8);
            Legends = new Legend[0];
            Size = new Size(400, 300);
            Camera.SetView(viewType.Trimetric);
        }

        /// <summary>
        /// Designer constructor: every setting of the viewport; the camera is turned to the initial view.
        /// </summary>
        public Viewport(Point location, Size size, BackgroundSettings background, Camera camera, ToolBar[] toolBars, displayType displayMode,
            bool b1, bool b2, bool b3, bool b4, Grid[] grids, bool b5, RotateSettings rotate, ZoomSettings zoom, PanSettings pan,
            NavigationSettings navigation, SavedViewsManager savedViews, viewType initialView)
        {
            Size = size;
            Background = background;
            Camera = camera ?? new Camera();
            ToolBars = toolBars ?? new ToolBar[0];
            DisplayMode = displayMode;
            Grids = grids ?? new Grid[0];
            Rotate = rotate;
            Zoom = zoom;
            Pan = pan;
            Navigation = navigation;
            SavedViews = savedViews ?? new SavedViewsManager(8);
            OriginSymbols = new OriginSymbol[] { new OriginSymbol(10, originSymbolStyleType.Ball, Color.Black, Color.Red, Color.Green, Color.Blue, "Origin", "X", "Y", "Z", false) };
            CoordinateSystemIcon = new CoordinateSystemIcon(Color.Black, Color.Gray, Color.Gray, Color.OrangeRed, "Origin", "X", "Y", "Z", true, coordinateSystemPositionType.BottomLeft, 37, null);
            ViewCubeIcon = ViewCubeIcon.GetDefaultViewCubeIcon();
            Legends = new Legend[0];
            Camera.SetView(initialView);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The camera.
        /// </summary>
        public Camera Camera { get; set; }

        /// <summary>
        /// Size in pixels (follows the control).
        /// </summary>
        public Size Size { get; set; }

        /// <summary>
        /// Background colours.
        /// </summary>
        public BackgroundSettings Background { get; set; }

        /// <summary>
        /// Toolbars; <see cref="ToolBar"/> is the first one.
        /// </summary>
        public ToolBar[] ToolBars { get; set; } = new ToolBar[0];

        /// <summary>
        /// The first toolbar (an empty one when none was given).
        /// </summary>
        public ToolBar ToolBar
        {
            get
            {
                if (ToolBars.Length == 0 || ToolBars[0] == null)
                {
                    ToolBars = new ToolBar[] { new ToolBar(ToolBar.positionType.HorizontalTopCenter, false, new ToolBarButton[0]) };
                }
                return ToolBars[0];
            }
            set { ToolBars = new ToolBar[] { value }; }
        }

        /// <summary>
        /// Display mode asked for (the stand-in always draws edges).
        /// </summary>
        public displayType DisplayMode { get; set; }

        /// <summary>
        /// Grids.
        /// </summary>
        public Grid[] Grids { get; set; }

        /// <summary>
        /// The first grid.
        /// </summary>
        public Grid Grid
        {
            get { return Grids.Length > 0 ? Grids[0] : null; }
            set { Grids = new Grid[] { value }; }
        }

        /// <summary>
        /// Rotation settings.
        /// </summary>
        public RotateSettings Rotate { get; set; }

        /// <summary>
        /// Zoom settings (the wheel direction is read).
        /// </summary>
        public ZoomSettings Zoom { get; set; }

        /// <summary>
        /// Pan settings.
        /// </summary>
        public PanSettings Pan { get; set; }

        /// <summary>
        /// Navigation settings.
        /// </summary>
        public NavigationSettings Navigation { get; set; }

        /// <summary>
        /// The views saved with SaveView.
        /// </summary>
        public SavedViewsManager SavedViews { get; set; }

        /// <summary>
        /// Origin symbols; <see cref="OriginSymbol"/> is the first one.
        /// </summary>
        public OriginSymbol[] OriginSymbols { get; set; }

        /// <summary>
        /// The first origin symbol.
        /// </summary>
        public OriginSymbol OriginSymbol
        {
            get { return OriginSymbols[0]; }
            set { OriginSymbols[0] = value; }
        }

        /// <summary>
        /// The axis icon in a corner.
        /// </summary>
        public CoordinateSystemIcon CoordinateSystemIcon { get; set; }

        /// <summary>
        /// The view cube.
        /// </summary>
        public ViewCubeIcon ViewCubeIcon { get; set; }

        /// <summary>
        /// Legends (kept).
        /// </summary>
        public Legend[] Legends { get; set; }

        /// <summary>
        /// The control showing this viewport.
        /// </summary>
        internal Environment Owner { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Draws the viewport's picture at <paramref name="scale"/> times its size into a new bitmap.
        /// </summary>
        public Bitmap RenderToBitmap(double scale, bool transparent, bool b)
        {
            Size s = new Size(Math.Max(1, (int)(Size.Width * scale)), Math.Max(1, (int)(Size.Height * scale)));
            Bitmap bmp = new Bitmap(s.Width, s.Height);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
            {
                if (Owner != null)
                {
                    Owner.PaintScene(g, this, s, !transparent);
                }
                else if (!transparent)
                {
                    g.Clear(Color.White);
                }
            }
            return bmp;
        }

        #endregion

        #region SavedViewsManager

        /// <summary>
        /// Keeps the views saved with SaveView (at most a given number) and walks through them.
        /// </summary>
        public partial class SavedViewsManager
        {
            private readonly System.Collections.Generic.List<Camera> _lViews = new System.Collections.Generic.List<Camera>();
            private int _iCurrent = -1;

            /// <summary>
            /// Creates the manager for at most <paramref name="maxViews"/> views.
            /// </summary>
            public SavedViewsManager(int maxViews)
            {
                MaxViews = Math.Max(1, maxViews);
            }

            /// <summary>
            /// Most views kept.
            /// </summary>
            public int MaxViews { get; }

            /// <summary>
            /// Stores a copy of the camera after the current one (later ones are dropped).
            /// </summary>
            internal void Push(Camera c)
            {
                if (_iCurrent < _lViews.Count - 1)
                {
                    _lViews.RemoveRange(_iCurrent + 1, _lViews.Count - _iCurrent - 1);
                }
                _lViews.Add((Camera)c.Clone());
                if (_lViews.Count > MaxViews)
                {
                    _lViews.RemoveAt(0);
                }
                _iCurrent = _lViews.Count - 1;
            }

            /// <summary>
            /// The saved view <paramref name="step"/> away from the current one, or null.
            /// </summary>
            internal Camera Move(int step)
            {
                int i = _iCurrent + step;
                if (i < 0 || i >= _lViews.Count)
                {
                    return null;
                }
                _iCurrent = i;
                return _lViews[i];
            }
        }

        #endregion
    }

    #region Camera views

    public partial class Camera
    {
        /// <summary>
        /// Turns the camera to a standard view (world Z up; Front looks along +Y), keeping target and distance.
        /// </summary>
        internal void SetView(viewType view)
        {
            switch (view)
            {
                case viewType.Top:
                    SetFrame(new Vector3D(1, 0, 0), new Vector3D(0, 1, 0));
                    break;
                case viewType.Bottom:
                    SetFrame(new Vector3D(1, 0, 0), new Vector3D(0, -1, 0));
                    break;
                case viewType.Front:
                    SetFrame(new Vector3D(1, 0, 0), new Vector3D(0, 0, 1));
                    break;
                case viewType.Back:
                case viewType.Rear:
                    SetFrame(new Vector3D(-1, 0, 0), new Vector3D(0, 0, 1));
                    break;
                case viewType.Right:
                    SetFrame(new Vector3D(0, 1, 0), new Vector3D(0, 0, 1));
                    break;
                case viewType.Left:
                    SetFrame(new Vector3D(0, -1, 0), new Vector3D(0, 0, 1));
                    break;
                case viewType.Isometric:
                    LookFrom(new Vector3D(-1, -1, 1));
                    break;
                case viewType.Trimetric:
                case viewType.Perspective:
                    LookFrom(new Vector3D(-0.6, -1, 0.8));
                    break;
            }
        }

        private void LookFrom(Vector3D back)
        {
            back.Normalize();
            Vector3D right = Vector3D.Cross(new Vector3D(0, 0, 1), back);
            SetFrame(right, Vector3D.Cross(back, right));
        }
    }

    #endregion
}
