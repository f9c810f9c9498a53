// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Drawing;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    using Graphics = System.Drawing.Graphics;

    /// <summary>
    /// A translation gizmo: three axis handles at a position; dragging a handle moves along its axis and
    /// accumulates the move in <see cref="Transformation"/>.
    /// </summary>
    public partial class ObjectManipulator
    {
        #region Nested types

        /// <summary>Kinds of manipulation.</summary>
        public enum actionType
        {
            /// <summary>None.</summary>
            None,
            /// <summary>Move along an axis.</summary>
            Translate,
            /// <summary>Rotate about an axis.</summary>
            Rotate,
            /// <summary>Free rotation.</summary>
            RotateFree,
            /// <summary>Scale.</summary>
            Scale
        }

        /// <summary>Arguments of the gizmo events.</summary>
        public partial class ObjectManipulatorEventArgs : EventArgs
        {
            /// <summary>Creates the arguments.</summary>
            public ObjectManipulatorEventArgs(actionType actionMode, Vector3D axis)
            {
                ActionMode = actionMode;
                Axis = axis;
            }

            /// <summary>The manipulation.</summary>
            public actionType ActionMode { get; }

            /// <summary>The handle's axis.</summary>
            public Vector3D Axis { get; }
        }

        /// <summary>Handler of the gizmo events.</summary>
        public delegate void ObjectManipulatorEventHandler(object sender, ObjectManipulatorEventArgs e);

        #endregion

        #region Fields and construction

        private const int HandlePixels = 80;
        private readonly Environment _owner;
        private int _iDragAxis = -1;

        internal ObjectManipulator(Environment owner)
        {
            _owner = owner;
            Transformation = new Transformation();
            Position = new Point3D();
            TranslateX = new Line(new Point3D(), new Point3D(1, 0, 0)) { Color = Color.Red };
            TranslateY = new Line(new Point3D(), new Point3D(0, 1, 0)) { Color = Color.Green };
            TranslateZ = new Line(new Point3D(), new Point3D(0, 0, 1)) { Color = Color.Blue };
        }

        #endregion

        #region Members

        /// <summary>Raised while the mouse is over a handle.</summary>
        public event ObjectManipulatorEventHandler MouseOver;

        /// <summary>Raised while a handle is dragged (after <see cref="Transformation"/> changed).</summary>
        public event ObjectManipulatorEventHandler MouseDrag;

        /// <summary>The move made since <see cref="Enable(Transformation, bool)"/>.</summary>
        public Transformation Transformation { get; set; }

        /// <summary>Whether the original stays drawn while editing (kept).</summary>
        public bool ShowOriginalWhileEditing { get; set; }

        /// <summary>Whether the gizmo is shown.</summary>
        public bool Visible { get; private set; }

        /// <summary>X handle (its colour is used).</summary>
        public Entity TranslateX { get; }

        /// <summary>Y handle (its colour is used).</summary>
        public Entity TranslateY { get; }

        /// <summary>Z handle (its colour is used).</summary>
        public Entity TranslateZ { get; }

        /// <summary>Where the gizmo was placed (before the move).</summary>
        public Point3D Position { get; private set; }

        /// <summary>Shows the gizmo at the origin of <paramref name="initial"/> with an identity move.</summary>
        public void Enable(Transformation initial, bool b)
        {
            Position = initial == null ? new Point3D() : initial.Apply(new Point3D());
            Transformation = new Transformation();
            Visible = true;
            _owner.Invalidate();
        }

        /// <summary>Ends the editing: hides the gizmo; <see cref="Transformation"/> keeps the move for the caller.</summary>
        public void Apply()
        {
            Visible = false;
            _iDragAxis = -1;
            _owner.Invalidate();
        }

        #endregion

        #region Control side

        private static Vector3D Axis(int i)
        {
            return i == 0 ? new Vector3D(1, 0, 0) : i == 1 ? new Vector3D(0, 1, 0) : new Vector3D(0, 0, 1);
        }

        private Entity Handle(int i)
        {
            return i == 0 ? TranslateX : i == 1 ? TranslateY : TranslateZ;
        }

        private PointF[] HandleEnds(int i, Environment.Projection pr)
        {
            Point3D o = Transformation.Apply(Position);
            return new[] { pr.ToScreen(o, out _), pr.ToScreen(o + (HandlePixels / pr.Scale) * Axis(i), out _) };
        }

        private int HandleAt(Point p, Environment.Projection pr)
        {
            for (int i = 0; Visible && i < 3; i++)
            {
                PointF[] e = HandleEnds(i, pr);
                double vx = e[1].X - e[0].X, vy = e[1].Y - e[0].Y, len = vx * vx + vy * vy;
                double t = len < 1e-9 ? 0 : Math.Max(0, Math.Min(1, ((p.X - e[0].X) * vx + (p.Y - e[0].Y) * vy) / len));
                double dx = e[0].X + t * vx - p.X, dy = e[0].Y + t * vy - p.Y;
                if (dx * dx + dy * dy <= Math.Max(16, _owner.PickBoxSize * _owner.PickBoxSize))
                {
                    return i;
                }
            }
            return -1;
        }

        internal void Paint(Graphics g, Environment.Projection pr)
        {
            for (int i = 0; Visible && i < 3; i++)
            {
                PointF[] e = HandleEnds(i, pr);
                using (Pen pen = new Pen(Handle(i).Color, i == _iDragAxis ? 4 : 3))
                {
                    pen.EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor;
                    g.DrawLine(pen, e[0], e[1]);
                }
            }
        }

        internal bool BeginDrag(Point p, Environment.Projection pr)
        {
            _iDragAxis = HandleAt(p, pr);
            return _iDragAxis >= 0;
        }

        internal void EndDrag()
        {
            _iDragAxis = -1;
        }

        internal void Hover(Point p, Environment.Projection pr)
        {
            int i = HandleAt(p, pr);
            if (i >= 0)
            {
                // Only translation is offered in this stub, so every event reports Translate. The
                // Eyeshot manipulator also has rotation and scaling handles.
                MouseOver?.Invoke(this, new ObjectManipulatorEventArgs(actionType.Translate, Axis(i)));
            }
        }

        internal void Drag(Point from, Point to, Environment.Projection pr)
        {
            if (_iDragAxis < 0)
            {
                return;
            }
            PointF[] e = HandleEnds(_iDragAxis, pr);
            double vx = e[1].X - e[0].X, vy = e[1].Y - e[0].Y, len = vx * vx + vy * vy;
            if (len < 1e-9)
            {
                return;
            }
            double t = ((to.X - from.X) * vx + (to.Y - from.Y) * vy) / len * HandlePixels / pr.Scale;
            Transformation = new Translation(t * Axis(_iDragAxis)) * Transformation;
            MouseDrag?.Invoke(this, new ObjectManipulatorEventArgs(actionType.Translate, Axis(_iDragAxis)));
        }

        #endregion
    }
}
