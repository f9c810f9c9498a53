// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace devDept.Eyeshot
{
    /// <summary>
    /// A row of buttons drawn over the view; clicks on it go to its buttons, not to picking.
    /// </summary>
    public partial class ToolBar
    {
        /// <summary>Where the toolbar sits.</summary>
        public enum positionType
        {
            /// <summary>Top, centred.</summary>
            HorizontalTopCenter
        }

        /// <summary>Button size in pixels.</summary>
        internal const int ButtonSize = 28;

        /// <summary>Creates the toolbar.</summary>
        public ToolBar(positionType position, bool visible, ToolBarButton[] buttons)
        {
            Position = position;
            Visible = visible;
            Buttons = new List<ToolBarButton>(buttons ?? new ToolBarButton[0]);
        }

        /// <summary>Position.</summary>
        public positionType Position { get; set; }

        /// <summary>Whether the toolbar is shown.</summary>
        public bool Visible { get; set; }

        /// <summary>The buttons.</summary>
        public List<ToolBarButton> Buttons { get; }

        /// <summary>True when a screen point is over the shown toolbar.</summary>
        public bool Contains(Point p)
        {
            return Visible && Buttons.Count > 0 && Bounds.Contains(p);
        }

        /// <summary>Screen rectangle of the toolbar in a control of the given size.</summary>
        internal Rectangle Bounds { get; private set; }

        /// <summary>Lays the buttons out for a control width.</summary>
        internal void Layout(int width)
        {
            int w = Buttons.Count * (ButtonSize + 2);
            Bounds = new Rectangle((width - w) / 2, 4, w, ButtonSize);
        }

        /// <summary>The button under a screen point, or null.</summary>
        internal ToolBarButton ButtonAt(Point p)
        {
            if (!Contains(p))
            {
                return null;
            }
            int i = (p.X - Bounds.X) / (ButtonSize + 2);
            return i >= 0 && i < Buttons.Count ? Buttons[i] : null;
        }

        /// <summary>Screen rectangle of a button.</summary>
        internal Rectangle ButtonBounds(int i)
        {
            return new Rectangle(Bounds.X + i * (ButtonSize + 2), Bounds.Y, ButtonSize, ButtonSize);
        }
    }

    /// <summary>
    /// A toolbar button: push buttons raise Click; toggle buttons stay down until clicked again.
    /// </summary>
    public partial class ToolBarButton
    {
        /// <summary>Button styles.</summary>
        public enum styleType
        {
            /// <summary>Click and release.</summary>
            PushButton,
            /// <summary>Stays pushed.</summary>
            ToggleButton
        }

        /// <summary>Handler of <see cref="Click"/>.</summary>
        public delegate void ClickEventHandler(object sender, EventArgs e);

        /// <summary>Raised when the button is clicked.</summary>
        public event ClickEventHandler Click;

        /// <summary>Creates a button with an image, a name, a tool tip and a style.</summary>
        public ToolBarButton(Bitmap image, string name, string toolTipText, styleType style)
        {
            Image = image;
            Name = name;
            ToolTipText = toolTipText;
            Style = style;
        }

        /// <summary>Image.</summary>
        public Bitmap Image { get; set; }

        /// <summary>Name (drawn when there is no image).</summary>
        public string Name { get; set; }

        /// <summary>Tool tip.</summary>
        public string ToolTipText { get; set; }

        /// <summary>Style.</summary>
        public styleType Style { get; set; }

        /// <summary>Whether a toggle button is down.</summary>
        public bool Pushed { get; set; }

        /// <summary>Presses the button on the control: toggles and raises <see cref="Click"/>.</summary>
        internal virtual void Press(Environment env)
        {
            if (Style == styleType.ToggleButton)
            {
                Pushed = !Pushed;
            }
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Zoom-window button: while down, a left drag zooms to the dragged rectangle.</summary>
    public partial class ZoomWindowToolBarButton : ToolBarButton
    {
        /// <summary>Creates the button.</summary>
        public ZoomWindowToolBarButton() : this("Zoom Window", styleType.ToggleButton, true, true)
        {
        }

        /// <summary>Creates the button.</summary>
        public ZoomWindowToolBarButton(string name, styleType style, bool b1, bool b2) : base(null, name, name, style)
        {
        }

        internal override void Press(Environment env)
        {
            base.Press(env);
            env.SetDragMode(Pushed ? Environment.DragMode.ZoomWindow : Environment.DragMode.None, this);
        }
    }

    /// <summary>Zoom button: while down, a left drag zooms.</summary>
    public partial class ZoomToolBarButton : ToolBarButton
    {
        /// <summary>Creates the button.</summary>
        public ZoomToolBarButton() : this("Zoom", styleType.ToggleButton, true, true)
        {
        }

        /// <summary>Creates the button.</summary>
        public ZoomToolBarButton(string name, styleType style, bool b1, bool b2) : base(null, name, name, style)
        {
        }

        internal override void Press(Environment env)
        {
            base.Press(env);
            env.SetDragMode(Pushed ? Environment.DragMode.Zoom : Environment.DragMode.None, this);
        }
    }

    /// <summary>Pan button: while down, a left drag pans.</summary>
    public partial class PanToolBarButton : ToolBarButton
    {
        /// <summary>Creates the button.</summary>
        public PanToolBarButton() : this("Pan", styleType.ToggleButton, true, true)
        {
        }

        /// <summary>Creates the button.</summary>
        public PanToolBarButton(string name, styleType style, bool b1, bool b2) : base(null, name, name, style)
        {
        }

        internal override void Press(Environment env)
        {
            base.Press(env);
            env.SetDragMode(Pushed ? Environment.DragMode.Pan : Environment.DragMode.None, this);
        }
    }

    /// <summary>Rotate button: while down, a left drag rotates.</summary>
    public partial class RotateToolBarButton : ToolBarButton
    {
        /// <summary>Creates the button.</summary>
        public RotateToolBarButton() : this("Rotate", styleType.ToggleButton, true, true)
        {
        }

        /// <summary>Creates the button.</summary>
        public RotateToolBarButton(string name, styleType style, bool b1, bool b2) : base(null, name, name, style)
        {
        }

        internal override void Press(Environment env)
        {
            base.Press(env);
            env.SetDragMode(Pushed ? Environment.DragMode.Rotate : Environment.DragMode.None, this);
        }
    }

    /// <summary>Zoom-fit button: fits the scene.</summary>
    public partial class ZoomFitToolBarButton : ToolBarButton
    {
        /// <summary>Creates the button.</summary>
        public ZoomFitToolBarButton() : this("Zoom Fit", styleType.PushButton, true, true)
        {
        }

        /// <summary>Creates the button.</summary>
        public ZoomFitToolBarButton(string name, styleType style, bool b1, bool b2) : base(null, name, name, style)
        {
        }

        internal override void Press(Environment env)
        {
            base.Press(env);
            env.ZoomFit();
        }
    }
}
