using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalnefenUnfoldResources
{
    /// <summary>
    /// Buttons of a CustomMessageBox.
    /// </summary>
    public enum MessageBoxType
    {
        OK, YesNo
    }

    /// <summary>
    /// A message box with the product's title that does not block its caller: Display shows it over its owner,
    /// the answer comes through the Answered event, Close removes it.
    /// </summary>
    public static class CustomMessageBox
    {
        #region Fields

        private static Form _form;

        #endregion

        #region Events

        /// <summary>Raised with the button the user pressed (Yes, No or OK).</summary>
        public static event Action<DialogResult> Answered;

        #endregion

        #region Methods

        /// <summary>
        /// Shows sText with the caption sTitle (the product's title when empty) and the buttons of eType, over the
        /// form of owner; a box already shown is closed first.
        /// </summary>
        public static void Display(string sTitle, string sText, MessageBoxType eType, Control owner)
        {
            Close();
            Form form = new Form
            {
                Text = string.IsNullOrEmpty(sTitle) ? LocalizationResources.AppTitle : sTitle,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MinimizeBox = false,
                MaximizeBox = false,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.CenterParent,
                ClientSize = new Size(360, 120)
            };
            form.Controls.Add(new Label { Text = sText, Location = new Point(12, 12), Size = new Size(336, 60) });
            DialogResult[] aResults = eType == MessageBoxType.YesNo ? new[] { DialogResult.Yes, DialogResult.No } : new[] { DialogResult.OK };
            for (int i = 0; i < aResults.Length; i++)
            {
                DialogResult result = aResults[i];
                Button button = new Button { Text = result.ToString(), Location = new Point(360 - 90 * (aResults.Length - i), 84), Size = new Size(80, 26) };
                button.Click += (s, e) =>
                {
                    Close();
                    Answered?.Invoke(result);
                };
                form.Controls.Add(button);
            }
            _form = form;
            Form ownerForm = owner?.FindForm();
            if (ownerForm != null)
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Location = new Point(ownerForm.Left + (ownerForm.Width - form.Width) / 2, ownerForm.Top + (ownerForm.Height - form.Height) / 2);
                form.Show(ownerForm);
            }
            else
            {
                form.Show();
            }
        }

        /// <summary>
        /// Closes the box shown, if any.
        /// </summary>
        public static void Close()
        {
            if (_form != null)
            {
                Form form = _form;
                _form = null;
                form.Close();
                form.Dispose();
            }
        }

        #endregion
    }
}
