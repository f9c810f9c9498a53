using System.Windows.Forms;

namespace RalnefenUnfoldResources
{
    /// <summary>
    /// Lets a control get the mouse wheel whenever the cursor is over it, without a click first.
    /// </summary>
    public static class MouseWheelRedirector
    {
        /// <summary>
        /// Gives control the focus when the cursor enters it, so that the wheel messages reach it; a text box beside it
        /// that has the focus (a value being typed, shown over it) keeps it.
        /// </summary>
        public static void Attach(Control control)
        {
            control.MouseEnter += (s, e) =>
            {
                Control cActive = (control.Parent as ContainerControl)?.ActiveControl;
                if (!control.Focused && control.CanFocus && !(cActive is TextBoxBase && cActive.Visible && cActive.Focused))
                {
                    control.Focus();
                }
            };
        }
    }
}
