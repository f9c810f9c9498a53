// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Drawing;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot
{
    #region Enums

    /// <summary>Standard views.</summary>
    public enum viewType
    {
        /// <summary>From -Y.</summary>
        Front,
        /// <summary>From +Z.</summary>
        Top,
        /// <summary>From -Z.</summary>
        Bottom,
        /// <summary>From +Y.</summary>
        Back,
        /// <summary>Same as Back.</summary>
        Rear,
        /// <summary>From +X.</summary>
        Right,
        /// <summary>From -X.</summary>
        Left,
        /// <summary>Isometric.</summary>
        Isometric,
        /// <summary>Trimetric (41: the default view the callers name by its number).</summary>
        Trimetric = 41,
        /// <summary>Trimetric (named perspective by callers).</summary>
        Perspective,
        /// <summary>Any other orientation.</summary>
        Other
    }

    /// <summary>Display modes (the stand-in draws edges in all of them).</summary>
    public enum displayType
    {
        /// <summary>Wireframe.</summary>
        Wireframe,
        /// <summary>Shaded.</summary>
        Shaded,
        /// <summary>Rendered.</summary>
        Rendered,
        /// <summary>Hidden lines.</summary>
        HiddenLines,
        /// <summary>Flat.</summary>
        Flat,
        /// <summary>Technical.</summary>
        Technical,
        /// <summary>Black shaded.</summary>
        BlackShaded,
        /// <summary>Black hidden lines.</summary>
        BlackHiddenLines,
        /// <summary>Black wireframe.</summary>
        BlackWireframe
    }

    /// <summary>What the left button does in the control.</summary>
    public enum actionType
    {
        /// <summary>Nothing (the host handles clicks).</summary>
        None,
        /// <summary>A click selects the visible item under the cursor.</summary>
        SelectVisibleByPickDynamic,
        /// <summary>A left drag zooms (toolbar toggle down).</summary>
        Zoom,
        /// <summary>A left drag pans (toolbar toggle down).</summary>
        Pan,
        /// <summary>A left drag rotates (toolbar toggle down).</summary>
        Rotate,
        /// <summary>A left drag zooms to the dragged rectangle (toolbar toggle down).</summary>
        ZoomWindow
    }

    /// <summary>What picking selects.</summary>
    public enum selectionFilterType
    {
        /// <summary>Entities.</summary>
        Entity,
        /// <summary>Whole top-level entities.</summary>
        WholeEntity,
        /// <summary>Faces and edges.</summary>
        FaceEdges,
        /// <summary>Surfaces.</summary>
        Surface,
        /// <summary>Blocks.</summary>
        Block
    }

    /// <summary>When silhouettes are drawn (kept).</summary>
    public enum silhouettesDrawingType
    {
        /// <summary>Never.</summary>
        Never,
        /// <summary>On the last frame.</summary>
        LastFrame,
        /// <summary>Always.</summary>
        Always
    }

    /// <summary>Viewport layouts.</summary>
    public enum viewportLayoutType
    {
        /// <summary>One viewport.</summary>
        SingleViewport
    }

    /// <summary>Zoom-fit modes (kept).</summary>
    public enum zoomFitType
    {
        /// <summary>Standard.</summary>
        Standard
    }

    /// <summary>Corner of an on-screen icon.</summary>
    public enum coordinateSystemPositionType
    {
        /// <summary>Bottom left.</summary>
        BottomLeft,
        /// <summary>Bottom right.</summary>
        BottomRight,
        /// <summary>Top left.</summary>
        TopLeft,
        /// <summary>Top right.</summary>
        TopRight
    }

    /// <summary>Origin symbol styles.</summary>
    public enum originSymbolStyleType
    {
        /// <summary>Ball.</summary>
        Ball
    }

    /// <summary>Modifier keys of a mouse binding.</summary>
    public enum modifierKeys
    {
        /// <summary>None.</summary>
        None,
        /// <summary>Shift.</summary>
        Shift,
        /// <summary>Ctrl.</summary>
        Ctrl
    }

    /// <summary>Mouse buttons of a binding.</summary>
    public enum mouseButtonsZPR
    {
        /// <summary>Left.</summary>
        Left,
        /// <summary>Middle.</summary>
        Middle,
        /// <summary>Right.</summary>
        Right
    }

    /// <summary>Rotation styles.</summary>
    public enum rotationType
    {
        /// <summary>Trackball.</summary>
        Trackball
    }

    /// <summary>Rotation centres.</summary>
    public enum rotationCenterType
    {
        /// <summary>Viewport centre (the target).</summary>
        ViewportCenter,
        /// <summary>Cursor location.</summary>
        CursorLocation
    }

    /// <summary>Zoom centres.</summary>
    public enum zoomStyleType
    {
        /// <summary>Viewport centre.</summary>
        ViewportCenter,
        /// <summary>Cursor location.</summary>
        AtCursorLocation
    }

    #endregion

    #region Mouse settings

    /// <summary>A mouse button with modifier keys.</summary>
    public partial class MouseButton
    {
        /// <summary>Creates the binding.</summary>
        public MouseButton(mouseButtonsZPR button, modifierKeys modifier)
        {
            Button = button;
            Modifier = modifier;
        }

        /// <summary>The button.</summary>
        public mouseButtonsZPR Button { get; set; }

        /// <summary>The modifier keys.</summary>
        public modifierKeys Modifier { get; set; }
    }

    /// <summary>Rotation settings (the control rotates with the middle button).</summary>
    public partial class RotateSettings
    {
        /// <summary>Creates the settings.</summary>
        public RotateSettings(MouseButton button, double stepAngle, bool enabled, double speed, rotationType rotationMode, rotationCenterType rotationCenter, Point3D center)
            : this(button, stepAngle, enabled, speed, rotationMode, rotationCenter, center, false)
        {
        }

        /// <summary>Creates the settings.</summary>
        public RotateSettings(MouseButton button, double stepAngle, bool enabled, double speed, rotationType rotationMode, rotationCenterType rotationCenter, Point3D center, bool b)
        {
            // This stub keeps only the button, the enabled flag and the centre kind. stepAngle,
            // speed, rotationMode, center and the last flag are dropped, whereas Eyeshot's
            // constructor takes them into the rotation settings, so reading them back here gives
            // nothing.
            MouseButton = button;
            Enabled = enabled;
            RotationCenter = rotationCenter;
        }

        /// <summary>The mouse binding.</summary>
        public MouseButton MouseButton { get; set; }

        /// <summary>Whether rotation is on.</summary>
        public bool Enabled { get; set; }

        /// <summary>The centre of rotation.</summary>
        public rotationCenterType RotationCenter { get; set; }
    }

    /// <summary>Zoom settings; the wheel direction is used by the control.</summary>
    public partial class ZoomSettings
    {
        /// <summary>Creates the settings.</summary>
        public ZoomSettings(MouseButton button, int stepFactor, bool enabled, zoomStyleType style, bool reverseMouseWheel, double speed, Color windowColor, Camera.perspectiveFitType fit)
        {
            // Only the button, the enabled flag, the style and the wheel direction are kept.
            // stepFactor, speed, windowColor and fit are dropped here, and the longer overload
            // drops its three extra arguments too. Eyeshot's settings hold these values.
            MouseButton = button;
            Enabled = enabled;
            Style = style;
            ReverseMouseWheel = reverseMouseWheel;
        }

        /// <summary>Creates the settings.</summary>
        public ZoomSettings(MouseButton button, int stepFactor, bool enabled, zoomStyleType style, bool reverseMouseWheel, double speed, Color windowColor, Camera.perspectiveFitType fit, bool b1, int i, bool b2)
            : this(button, stepFactor, enabled, style, reverseMouseWheel, speed, windowColor, fit)
        {
        }

        /// <summary>The mouse binding.</summary>
        public MouseButton MouseButton { get; set; }

        /// <summary>Whether zooming is on.</summary>
        public bool Enabled { get; set; }

        /// <summary>Zoom about the cursor or the centre.</summary>
        public zoomStyleType Style { get; set; }

        /// <summary>Reverses the wheel direction.</summary>
        public bool ReverseMouseWheel { get; set; }
    }

    /// <summary>Pan settings.</summary>
    public partial class PanSettings
    {
        /// <summary>Creates the settings.</summary>
        public PanSettings(MouseButton button, int stepFactor, bool enabled)
        {
            // stepFactor is dropped in this stub; Eyeshot's pan settings keep it.
            MouseButton = button;
            Enabled = enabled;
        }

        /// <summary>The mouse binding.</summary>
        public MouseButton MouseButton { get; set; }

        /// <summary>Whether panning is on.</summary>
        public bool Enabled { get; set; }
    }

    /// <summary>Navigation settings (kept).</summary>
    public partial class NavigationSettings
    {
        /// <summary>Creates the settings.</summary>
        public NavigationSettings(Camera.navigationType mode, MouseButton button, Point3D min, Point3D max, double speed, double rotationSpeed, double acceleration)
        {
            // min, max, speed, rotationSpeed and acceleration are dropped here, unlike in
            // Eyeshot's navigation settings, which hold them.
            Mode = mode;
            MouseButton = button;
        }

        /// <summary>Navigation mode.</summary>
        public Camera.navigationType Mode { get; set; }

        /// <summary>The mouse binding.</summary>
        public MouseButton MouseButton { get; set; }
    }

    #endregion

    #region Display settings

    /// <summary>Options of a display mode (GPU options; kept).</summary>
    public partial class DisplayModeSettings
    {
        /// <summary>Silhouette drawing.</summary>
        public silhouettesDrawingType SilhouettesDrawingMode { get; set; }

        /// <summary>Shadows.</summary>
        public shadowType ShadowMode { get; set; }

        /// <summary>Internal wires.</summary>
        public bool ShowInternalWires { get; set; }

        /// <summary>Edges.</summary>
        public bool ShowEdges { get; set; } = true;

        /// <summary>Shadow quality.</summary>
        public realisticShadowQualityType RealisticShadowQuality { get; set; }

        /// <summary>Environment mapping.</summary>
        public bool EnvironmentMapping { get; set; }

        /// <summary>Planar reflections.</summary>
        public bool PlanarReflections { get; set; }
    }

    /// <summary>The scene bounding box: drawn when visible, corners readable.</summary>
    public partial class BoundingBoxSettings
    {
        private readonly Environment _owner;

        internal BoundingBoxSettings(Environment owner)
        {
            _owner = owner;
        }

        /// <summary>Draws the box of the scene.</summary>
        public bool Visible { get; set; }

        /// <summary>Text shown when there is no box (kept).</summary>
        public string NotApplicableText { get; set; }

        /// <summary>Minimum corner of the scene.</summary>
        public Point3D Min => _owner.SceneBox(true);

        /// <summary>Maximum corner of the scene.</summary>
        public Point3D Max => _owner.SceneBox(false);
    }

    /// <summary>A section plane: while active, only what lies behind the plane (opposite its normal) is drawn.</summary>
    public partial class ClippingPlane
    {
        /// <summary>The plane.</summary>
        public Plane Plane { get; set; }

        /// <summary>Whether clipping is on.</summary>
        public bool Active { get; set; }

        /// <summary>Turns clipping on with the current plane.</summary>
        public void Edit()
        {
            Active = Plane != null;
        }

        /// <summary>Turns clipping off.</summary>
        public void Cancel()
        {
            Active = false;
        }

        /// <summary>True when the point is kept by the clipping.</summary>
        internal bool Keeps(Point3D p)
        {
            if (!Active || Plane == null)
            {
                return true;
            }
            Vector3D n = Plane.AxisZ;
            return (p.X - Plane.Origin.X) * n.X + (p.Y - Plane.Origin.Y) * n.Y + (p.Z - Plane.Origin.Z) * n.Z <= 0;
        }
    }

    #endregion

    #region On-screen items

    /// <summary>A grid drawn in a plane.</summary>
    public partial class Grid
    {
        /// <summary>Creates a grid from min to max (plane coordinates) with a step.</summary>
        public Grid(Point2D min, Point2D max, double step, Plane plane, Color lineColor, Color majorLineColor, Color borderColor,
            bool autoSize, bool visible, bool b1, bool b2, int i1, int majorLinesEvery, int i3, Color axisColor)
        {
            // borderColor, autoSize, axisColor, the flags and the other two counts are dropped,
            // and so are the longer overload's fillColor and flag. An autoSize grid therefore
            // keeps its given Min and Max in this stub.
            Min = min;
            Max = max;
            Step = step;
            Plane = plane;
            LineColor = lineColor;
            MajorLineColor = majorLineColor;
            Visible = visible;
            MajorLinesEvery = majorLinesEvery;
        }

        /// <summary>Creates a grid from min to max (plane coordinates) with a step.</summary>
        public Grid(Point2D min, Point2D max, double step, Plane plane, Color lineColor, Color majorLineColor, Color borderColor,
            bool autoSize, bool visible, bool b1, bool b2, int i1, int majorLinesEvery, int i3, Color axisColor, Color fillColor, bool b3)
            : this(min, max, step, plane, lineColor, majorLineColor, borderColor, autoSize, visible, b1, b2, i1, majorLinesEvery, i3, axisColor)
        {
        }

        /// <summary>Minimum corner in plane coordinates.</summary>
        public Point2D Min { get; set; }

        /// <summary>Maximum corner in plane coordinates.</summary>
        public Point2D Max { get; set; }

        /// <summary>Line spacing.</summary>
        public double Step { get; set; }

        /// <summary>Plane of the grid.</summary>
        public Plane Plane { get; set; }

        /// <summary>Colour of the lines.</summary>
        public Color LineColor { get; set; }

        /// <summary>Colour of every major line.</summary>
        public Color MajorLineColor { get; set; }

        /// <summary>Major line period (in lines).</summary>
        public int MajorLinesEvery { get; set; }

        /// <summary>Whether the grid is drawn.</summary>
        public bool Visible { get; set; }
    }

    /// <summary>Axis icon drawn in a corner.</summary>
    public partial class CoordinateSystemIcon
    {
        /// <summary>Creates the icon.</summary>
        public CoordinateSystemIcon(Color labelColor, Color arrowColorX, Color arrowColorY, Color arrowColorZ, string originLabel, string labelX, string labelY, string labelZ,
            bool visible, coordinateSystemPositionType position, int size, Font labelFont)
        {
            // Only LabelColor is kept, so the three arrow colours and the origin label passed here
            // are lost in this stub.
            LabelColor = labelColor;
            LabelX = labelX;
            LabelY = labelY;
            LabelZ = labelZ;
            Visible = visible;
            Position = position;
            IconSize = size;
            LabelFont = labelFont;
        }

        /// <summary>Colour of the axes and labels.</summary>
        public Color LabelColor { get; set; }

        /// <summary>X label.</summary>
        public string LabelX { get; set; }

        /// <summary>Y label.</summary>
        public string LabelY { get; set; }

        /// <summary>Z label.</summary>
        public string LabelZ { get; set; }

        /// <summary>Whether the icon is drawn.</summary>
        public bool Visible { get; set; }

        /// <summary>Corner.</summary>
        public coordinateSystemPositionType Position { get; set; }

        /// <summary>Size in pixels.</summary>
        public int IconSize { get; set; }

        /// <summary>Label font.</summary>
        public Font LabelFont { get; set; }

        /// <summary>Lighting (kept).</summary>
        public bool Lighting { get; set; }
    }

    /// <summary>Symbol drawn at the world origin.</summary>
    public partial class OriginSymbol
    {
        /// <summary>Creates the symbol.</summary>
        public OriginSymbol(int size, originSymbolStyleType style, Color color, Color colorX, Color colorY, Color colorZ, string originLabel, string labelX, string labelY, string labelZ, bool visible)
        {
            // The style, the main colour and all four labels are dropped here. Only the size, the
            // axis colours and visibility are kept.
            Size = size;
            ColorX = colorX;
            ColorY = colorY;
            ColorZ = colorZ;
            Visible = visible;
        }

        /// <summary>Size in pixels.</summary>
        public int Size { get; set; }

        /// <summary>X axis colour.</summary>
        public Color ColorX { get; set; }

        /// <summary>Y axis colour.</summary>
        public Color ColorY { get; set; }

        /// <summary>Z axis colour.</summary>
        public Color ColorZ { get; set; }

        /// <summary>Whether the symbol is drawn.</summary>
        public bool Visible { get; set; }

        /// <summary>Label font (kept).</summary>
        public Font LabelFont { get; set; }
    }

    /// <summary>The view cube: a reserved square in a corner (picking is skipped there).</summary>
    public partial class ViewCubeIcon
    {
        /// <summary>Creates the cube in a corner.</summary>
        public ViewCubeIcon(coordinateSystemPositionType position)
        {
            Position = position;
            Visible = true;
        }

        /// <summary>A cube in the top right corner.</summary>
        public static ViewCubeIcon GetDefaultViewCubeIcon()
        {
            return new ViewCubeIcon(coordinateSystemPositionType.TopRight);
        }

        /// <summary>Corner.</summary>
        public coordinateSystemPositionType Position { get; set; }

        /// <summary>Whether the cube is shown.</summary>
        public bool Visible { get; set; }

        /// <summary>Lighting (kept).</summary>
        public bool Lighting { get; set; }

        /// <summary>Face label.</summary>
        public string TopText { get; set; } = "TOP";

        /// <summary>Face label.</summary>
        public string BottomText { get; set; } = "BOTTOM";

        /// <summary>Face label.</summary>
        public string LeftText { get; set; } = "LEFT";

        /// <summary>Face label.</summary>
        public string RightText { get; set; } = "RIGHT";

        /// <summary>Face label.</summary>
        public string FrontText { get; set; } = "FRONT";

        /// <summary>Face label.</summary>
        public string BackText { get; set; } = "BACK";

        /// <summary>Label font.</summary>
        public Font Font { get; set; }

        /// <summary>Initial rotation (kept).</summary>
        public Quaternion InitialRotation { get; set; }

        /// <summary>Size of the square in pixels.</summary>
        internal const int CubeSize = 90;

        /// <summary>Screen rectangle of the cube in a viewport.</summary>
        public Rectangle GetBounds(Viewport vp)
        {
            Size s = vp.Owner != null ? vp.Owner.ClientSize : vp.Size;
            int x = Position == coordinateSystemPositionType.TopRight || Position == coordinateSystemPositionType.BottomRight ? s.Width - CubeSize - 8 : 8;
            int y = Position == coordinateSystemPositionType.BottomLeft || Position == coordinateSystemPositionType.BottomRight ? s.Height - CubeSize - 8 : 8;
            return new Rectangle(x, y, CubeSize, CubeSize);
        }
    }

    /// <summary>A legend (kept).</summary>
    public partial class Legend
    {
    }

    #endregion

    #region Exception

    /// <summary>Error raised by the control.</summary>
    public partial class EyeshotException : Exception
    {
        /// <summary>Creates the exception.</summary>
        public EyeshotException(string message) : base(message)
        {
        }
    }

    #endregion
}
