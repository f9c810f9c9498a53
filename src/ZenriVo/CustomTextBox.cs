/*
 * A text box that feeds numbers into the edit mode that is currently active in a DesignViewport.
 * Pressing Enter runs that mode's Process; every other key restarts a 500 ms TextBoxAssistant
 * timer, and when the user pauses, the typed value is parsed and sent to a setter. The modes are
 * checked in the order smooth corner, chamfer, grugeage, notch, and the first non-null one wins;
 * within it, the box's Name picks which value is set. The constructor stores no viewport, so Init
 * must run before any key is handled.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace ZenriVo
{
    public class CustomTextBox : TextBox
    {
        #region Members
        private DesignViewport _viewport;
        
        private TextBoxAssistant assistant;

        private string _sMeasureUnit;
      
        #endregion
       
        #region Constructors
       
        #endregion 

        #region Properties
      
        #endregion

        #region Public Methods

        public CustomTextBox(DesignViewport viewport)
        {
            // The viewport argument is not stored here; Init provides it and also hides the box.
            _viewport = null;
            _sMeasureUnit = "mm";
            this.assistant = new TextBoxAssistant(500);
            this.assistant.Idled += new EventHandler(assistant_Idled);
            this.KeyUp += new KeyEventHandler(CustomTextBox_KeyUpHandler);
        }
		public void Init(DesignViewport viewport)
		{
			_viewport = viewport;
			this.Visible = false;
		}
        #endregion
		
        #region Private Methods

        void CustomTextBox_KeyUpHandler(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Only the first active mode in this order is processed, then the viewport is
                // repainted whether or not any mode was active.
                if (_viewport.SmoothCornerMode != null)
                {
                    _viewport.SmoothCornerMode.Process();
                }
                else if (_viewport.ChamferMode != null)
                {
                    _viewport.ChamferMode.Process();
                }
                else if (_viewport.GrugeageMode != null)
                {
                    _viewport.GrugeageMode.Process();
                }
                else if (_viewport.NotchMode != null)
                {
                    _viewport.NotchMode.Process();
                }
                _viewport.Invalidate();
            }
            else
            {
                // Each non-Enter key restarts the idle timer, so a quick burst of typing gives a
                // single Idled callback after the last key.
                assistant.TextChanged();
            }
        }
		private void assistant_Idled(object sender, EventArgs e)
        {
            // Idled fires on a timer thread, so the work is sent through Invoke to the control's
            // UI thread before Text is read or modes are changed.
            this.Invoke(new MethodInvoker(() =>
            {
                // Every occurrence of the unit is removed, for example "12.5mm" becomes "12.5";
                // text that is only "mm" becomes empty and is ignored.
                string strNewValue = this.Text.Replace(_sMeasureUnit, "");

                // A trailing dot such as "12." is treated as still being typed, so nothing is sent
                // until another digit follows.
                if ((!string.IsNullOrEmpty(strNewValue)) && (!strNewValue.EndsWith(".")))
                {
                    try
                    {
                        double dValue = 0;

                        // Invariant culture with only AllowDecimalPoint: "3.5" parses, while "3,5"
                        // and "-3" fail and leave dValue at 0.
                        double.TryParse(strNewValue, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dValue);

                        // Zero, negative or unparsable input changes nothing, so the mode keeps
                        // its last value.
                        if (dValue > 0)
                        {
                            // A box whose Name does not match the active mode is ignored, for
                            // example a chamfer box while smooth-corner mode is active.
                            if (_viewport.SmoothCornerMode != null)
                            {
								// Redéfinition de la valeur du rayon
                                if (this.Name == "textBoxSmoothCornerRadius")
                                {
									_viewport.SmoothCornerMode.SetSmoothCornerRadius(dValue);
                                }
                            }
                            else if (_viewport.ChamferMode != null)
                            {
								// Redéfinition de la valeur du chanfrein
                                if (this.Name == "textBoxChamfer0")
                                {
									_viewport.ChamferMode.SetChamfer0(dValue);
                                }
                                else if (this.Name == "textBoxChamfer1")
                                {
									_viewport.ChamferMode.SetChamfer1(dValue);
                                }
                            }
                            else if (_viewport.GrugeageMode != null)
                            {
								// Redéfinition de la valeur de l'encoche
                                if (this.Name == "textBoxGrugeage0")
                                {
									_viewport.GrugeageMode.SetGrugeage0(dValue);
                                }
                                else if (this.Name == "textBoxGrugeage1")
                                {
									_viewport.GrugeageMode.SetGrugeage1(dValue);
                                }
                            }
                            else if (_viewport.NotchMode != null)
                            {
								// Redéfinition de la valeur de l'entaille
                                if (this.Name == "textBoxNotch0")
                                {
									// The three notch boxes map in order to width, depth and
									// offset.
									_viewport.NotchMode.SetNotchWidth(dValue);
                                }
                                else if (this.Name == "textBoxNotch1")
                                {
									_viewport.NotchMode.SetNotchDepth(dValue);
                                }
                                else if (this.Name == "textBoxNotch2")
                                {
									_viewport.NotchMode.SetNotchOffset(dValue);
                                }
                            }
                        }
                    }
                    catch (FormatException)
                    {
                        Console.WriteLine("{0} is not a double", strNewValue);
                    }
                }
            }));

        }
        #endregion
    }
}
