/*
 * Routes keyboard input and toolbar commands in the design control to whichever interaction mode
 * object on vDesignViewport is non-null. It then hides or shows the overlay text boxes and raises
 * status bar, toolbar and visibility events. Each handler tests the mode objects in its own fixed
 * order, and the first non-null one it checks takes the key. Undo and redo replay Actions, refresh
 * ProcSurfaceObjectList geometry and clear the active tool's scratch layers, all between
 * OnComputingChanges(true) and OnComputingChanges(false). A new document runs SaveViewport,
 * ResetViewport and then StartModeButton. The closing setters parse unit-suffixed text into
 * ProfilMode.
 */
using UnfoldSettings;
using UnfoldFileFormat;
using Layer = devDept.Eyeshot.Layer;
using ProcSurface = UnfoldFileFormat.ProcSurface;
using System;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using System.Diagnostics;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Eyeshot.Control;
using devDept.Graphics;
using devDept.Geometry;
using Common;


namespace ZenriVo
{
    public partial class UCFDesign : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Esc is resolved in priority order. An active profile mode wins, then rotate-to-face.
        /// Only otherwise is the tool named by UserMode.EDesignMode reset, together with any
        /// magnetic and pull state, ending with a status bar and compatibility refresh.
        /// </summary>
        public void OnESCKey()
        {
            if (vDesignViewport.ProfilMode != null)
            {
                // Inside profile mode, a measuring or hole-deleting sub-tool is closed first and
                // the design mode is set back to MODE_ProfilMode. One Esc therefore leaves only
                // the sub-tool, and a second Esc reaches the profile itself.
                if (vDesignViewport.MeshMeasureMode != null)
                {
                    DisableMeshMeasureMode();
                    UserMode.EDesignMode = ModeType.MODE_ProfilMode;
                    return;
                }
                else if (vDesignViewport.HoleDeleteMode != null)
                {
                    DeleteModeButton();
                    UserMode.EDesignMode = ModeType.MODE_ProfilMode;
                    return;
                }

                // A return of 1 from the profile clears both status bar strings and sends the
                // ICONE_BOUNDS toolbar state. Any other value skips that, but
                // OnProfilModeESCClicked is raised either way.
                int iTest = vDesignViewport.ProfilMode.OnESCKey();
                if (iTest == 1)
                {
                    statusBarArgs.position = "";
                    statusBarArgs.MessageName = "";
                    OnStatusBarChange(statusBarArgs);
                    SetToolbarIconsVisibility((int)ToolbarIcone.ICONE_BOUNDS);
                }

                OnProfilModeESCClicked(null);
                return;
            }
            else if (_RotateToFace)
            {
                // Rotate-to-face is ended on its own and returns early, so none of the tool resets
                // below run for it.
                RotateToFaceEnd();
                return;
            }
            
            // Reset is called on the mode object that matches EDesignMode without a null test, so
            // that object must exist whenever EDesignMode names it. Modes not listed here, such as
            // MODE_PullObject and MODE_ProfilMode, reset nothing in this switch.
            switch (UserMode.EDesignMode)
            {
                case ModeType.MODE_CreateObject:
                    vDesignViewport.CreateMode.Reset();
                    break;
                case ModeType.MODE_ChamferObject:
                    vDesignViewport.ChamferMode.Reset();
                    break;
                case ModeType.MODE_Grugeage:
                    vDesignViewport.GrugeageMode.Reset();
                    break;
                case ModeType.MODE_Notch:
                    vDesignViewport.NotchMode.Reset();
                    break;
                case ModeType.MODE_IceCreamEdit:
                    vDesignViewport.EditMode.Reset();
                    break;
                case ModeType.MODE_SmoothCorner:
                    vDesignViewport.SmoothCornerMode.Reset();
                    break;
                case ModeType.MODE_HoleFaceSelections:
                    vDesignViewport.HoleFaceSelectionMode.Reset();
                    break;
                case ModeType.MODE_HoleCreate:
                    vDesignViewport.HoleCreateMode.Reset();
                    break;
                case ModeType.MODE_HoleDelete:
                    vDesignViewport.HoleDeleteMode.Reset();
                    break;
                case ModeType.MODE_IceCreamTrim:
                    vDesignViewport.TrimMode.Reset();
                    break;
                case ModeType.MODE_MeshMeasure:
                    vDesignViewport.MeshMeasureMode.Reset();
                    break;
                default:
                    break;
            }

            // Arrêter le mode magnetic si il est actif.
            if (vDesignViewport.MagneticMode != null)
            {
                vDesignViewport.MagneticMode.Reset();
            }

            // Interrompre le mode extrusion s'il est actif
            if (vDesignViewport.PullMode != null)
            {
                // SaveAction runs before Reset, while the pull tool still holds its current state.
                // EscapePressed uses the same save-then-reset pair, but with DIALOG_CANCEL.
                vDesignViewport.PullMode.SaveAction(ActionType.NO_ACTION);
                vDesignViewport.PullMode.Reset();
            }

            ResetOverlay();
            // After Esc, every tool other than object creation, profile and pull ends by calling
            // PullModeButton; those three modes skip the call.
            if (UserMode.EDesignMode != ModeType.MODE_CreateObject && UserMode.EDesignMode != ModeType.MODE_ProfilMode && UserMode.EDesignMode != ModeType.MODE_PullObject) PullModeButton();

          
            // Esc always marks the parameters compatible. It also pushes repository.Ep and
            // dInteriorRadius from the shared settings to the status bar under the "SMFolding" key
            // before raising the compatibility event.
            _compatibilityChangedArgs.bAreParametersCompatible = true;
            Settings repository = SettingsManager._settings;           
            UpdateStatusBarSettings("SMFolding", repository.Ep, repository.dInteriorRadius);
            OnParameterCompatibilityChanged(_compatibilityChangedArgs);
        }

        /// <summary>
        /// Enter goes to the first non-null mode in the order pull, create, edit, hole creation,
        /// trim, profile. Unlike Esc, it never looks at UserMode.EDesignMode.
        /// </summary>
        private void OnENTERKey()
        {
            if (vDesignViewport.PullMode != null)
            {
                // Pull confirmation records NO_ACTION, wipes the measure, arrow and bound layers,
                // and hides all five extrusion fields. The pull tool itself is not reset here.
                vDesignViewport.PullMode.SaveAction(ActionType.NO_ACTION);
               
                vDesignViewport.ResetLayer("measure_layer");
                vDesignViewport.ResetLayer("arrows_layer");
                vDesignViewport.ResetLayer("bounds_layer");
                this.textBoxExtrusionLevel.Visible = false;
                this.textBoxExtrusionAngle.Visible = false;
                this.textBoxExtrusionOffset1.Visible = false;
                this.textBoxExtrusionOffset2.Visible = false;
                this.tbBoundMeasure.Visible = false;
                vDesignViewport.Invalidate();
                return;
            }
            else if (vDesignViewport.CreateMode != null)
            {
                // TabPressed(true) runs first, so the value typed in whichever size box has focus
                // is parsed and sent to CreateMode before FinishObject is called. As a side effect
                // it also moves focus to the other size box.
                this.TabPressed(true);
                // Only a result of 1 ends creation. Any other result leaves the size boxes open
                // and drops out of the method with no redraw.
                if (vDesignViewport.CreateMode.FinishObject() == 1)
                {
                    vDesignViewport.CreateMode.Reset();
                    vDesignViewport.CreateMode.SetObjectFinished(true);
                    // AllowSetWidthHeight is held false while the size boxes are hidden and
                    // PullModeButton runs, then set back to true.
                    AllowSetWidthHeight = false;
                    textBoxCreationWidth.Visible = false;
                    textBoxCreationHeight.Visible = false;
                    PullModeButton();
                    AllowSetWidthHeight = true;
                    return;
                }
            }
            else if (vDesignViewport.EditMode != null)
            {
                // Edit, hole creation and trim share one pattern: a result of 1 hides the two edit
                // boxes, and the viewport is redrawn whatever the result.
                if (vDesignViewport.EditMode.OnENTERKey() == 1)
                {
                    this.textBoxEdit0.Visible = false;
                    this.textBoxEdit1.Visible = false;
                }
                vDesignViewport.Invalidate();
                return;
            }
            else if (vDesignViewport.HoleCreateMode != null)
            {
                if (vDesignViewport.HoleCreateMode.OnENTERKey() == 1)
                {
                    this.textBoxEdit0.Visible = false;
                    this.textBoxEdit1.Visible = false;
                }
                vDesignViewport.Invalidate();
                return;
            }
            else if (vDesignViewport.TrimMode != null)
            {
                if (vDesignViewport.TrimMode.Process() == 1)
                {
                    this.textBoxEdit0.Visible = false;
                    this.textBoxEdit1.Visible = false;
                }
                vDesignViewport.Invalidate();
                return;
            }
            else if (vDesignViewport.ProfilMode != null)
            {
                // Profile confirmation only changes the toolbar state on a result of 1, and this
                // branch does not redraw the viewport.
                if (vDesignViewport.ProfilMode.OnENTERKey() == 1)
                {
                    SetToolbarIconsVisibility((int)ToolbarIcone.ICONE_BOUNDS);
                }
            }
            
        }

        /// <summary>
        /// When interceptTabKey is set, Tab is handled here and true is returned, except in two
        /// hole-creation cases that return false. Otherwise the standard container Tab handling
        /// decides. In the paired-field tools, Tab first commits the focused field's value to the
        /// mode object and then moves focus to the partner field.
        /// </summary>
        public bool TabPressed(bool forward)
        {
            if (interceptTabKey)
            {
               
                if ((vDesignViewport.CreateMode != null))
                {
                    if (this.textBoxCreationWidth.Focused)
                    {
                        // Every size field below uses the same parsing. The sMeasureUnit suffix is
                        // removed, and empty text or text ending in "." (a number still being
                        // typed, like "12.") is skipped. TryParse then uses AllowDecimalPoint in
                        // invariant culture, which accepts only digits with a dot. "12.5" gives
                        // 12.5, while "-3", "1,5" or " 7" fail and leave 0; the > 0 test discards
                        // that, so the mode keeps its previous value.
                        string sBoxWidth = this.textBoxCreationWidth.Text.Replace(sMeasureUnit, "");
                        if (!string.IsNullOrEmpty(sBoxWidth) && !sBoxWidth.EndsWith("."))
                        {
                            try
                            {
                                double dBoxWidth = 0;
                                NumberStyles style = NumberStyles.AllowDecimalPoint;
                                Double.TryParse(sBoxWidth, style, CultureInfo.InvariantCulture, out dBoxWidth);

                                if (dBoxWidth > 0)
                                {
                                    if (vDesignViewport.CreateMode != null) vDesignViewport.CreateMode.SetBoxWidth(dBoxWidth);

                                }

                            }
                            catch
                            {

                            }
                        }

                        // BringToFront keeps the newly focused box drawn above any overlapping
                        // overlay controls. SelectAll lets the next keystroke replace the whole
                        // content.
                        this.textBoxCreationHeight.Focus();
                        this.textBoxCreationHeight.BringToFront();
                        this.textBoxCreationHeight.SelectAll();
                    }
                    else
                    {
                        // Any focus other than the width box, including no focus at all, commits
                        // the height box and sends focus to the width box.
                        string sBoxHeight = this.textBoxCreationHeight.Text.Replace(sMeasureUnit, "");
                        if (!string.IsNullOrEmpty(sBoxHeight) && !sBoxHeight.EndsWith("."))
                        {
                            try
                            {
                                double dBoxHeight = 0;
                                NumberStyles style = NumberStyles.AllowDecimalPoint;
                                Double.TryParse(sBoxHeight, style, CultureInfo.InvariantCulture, out dBoxHeight);

                                if (dBoxHeight > 0)
                                {
                                    if (vDesignViewport.CreateMode != null) vDesignViewport.CreateMode.SetBoxHeight(dBoxHeight);

                                }

                            }
                            catch
                            {

                            }
                        }

                        this.textBoxCreationWidth.Focus();
                        this.textBoxCreationWidth.BringToFront();
                        this.textBoxCreationWidth.SelectAll();
                    }
                    // ComputeQuadCreationScreen(true) is called after either branch, even when
                    // nothing was parsed or applied.
                    vDesignViewport.CreateMode.ComputeQuadCreationScreen(true);
                }

                else if (vDesignViewport.ProfilMode != null)
                {
                    // Profile mode only moves focus and commits nothing. Edit box 0 goes to edit
                    // box 1, or to the angle box when box 1 is hidden; box 1 and the angle box
                    // both return to box 0.
                    if (this.textBoxEdit0.Focused)
                    {
                        if (this.textBoxEdit1.Visible)
                        {
                            this.textBoxEdit1.Focus();
                            this.textBoxEdit1.SelectAll();
                        }
                        else if (this.textBoxExtrusionAngle.Visible)
                        {
                            this.textBoxExtrusionAngle.Focus();
                            this.textBoxExtrusionAngle.SelectAll();
                        }
                    }
                    else if (this.textBoxEdit1.Focused)
                    {
                        if (this.textBoxEdit0.Visible)
                        {
                            this.textBoxEdit0.Focus();
                            this.textBoxEdit0.SelectAll();
                        }
                    }
                    else if (this.textBoxExtrusionAngle.Focused)
                    {
                        if (this.textBoxEdit0.Visible)
                        {
                            this.textBoxEdit0.Focus();
                            this.textBoxEdit0.SelectAll();
                        }
                    }
                }

                else if ((vDesignViewport.EditMode != null) || (vDesignViewport.TrimMode != null) || (vDesignViewport.PullMode != null))
                {
                    // Edit, trim and pull share two separate two-field loops: edit boxes 0 and 1
                    // swap focus, and so do extrusion offsets 1 and 2. With focus anywhere else,
                    // Tab moves nothing.
                    if (this.textBoxEdit0.Focused)
                    {
                        this.textBoxEdit1.Focus();
                        this.textBoxEdit1.BringToFront();
                        this.textBoxEdit1.SelectAll();
                    }
                    else if (this.textBoxEdit1.Focused)
                    {
                        this.textBoxEdit0.Focus();
                        this.textBoxEdit0.BringToFront();
                        this.textBoxEdit0.SelectAll();
                    }
                    else if (this.textBoxExtrusionOffset1.Focused)
                    {
                        this.textBoxExtrusionOffset2.Focus();
                        this.textBoxExtrusionOffset2.BringToFront();
                        this.textBoxExtrusionOffset2.SelectAll();
                    }
                    else if (this.textBoxExtrusionOffset2.Focused)
                    {
                        this.textBoxExtrusionOffset1.Focus();
                        this.textBoxExtrusionOffset1.BringToFront();
                        this.textBoxExtrusionOffset1.SelectAll();
                    }
                }
                else if (vDesignViewport.HoleCreateMode != null)
                {
                    // Forward order is box 1 then box 0, and Tab on box 0 returns false so the
                    // caller can treat it as unhandled. Backward runs the reverse cycle, box 0
                    // then box 1, and returns false from box 1. With neither box focused, forward
                    // lands on box 1 and backward on box 0.
                    if (forward)
                    {
                        if (this.textBoxEdit0.Focused)
                        {
                            return false;
                        }
                        else if (this.textBoxEdit1.Focused)
                        {
                            this.textBoxEdit0.Focus();
                            this.textBoxEdit0.BringToFront();
                            this.textBoxEdit0.SelectAll();
                        }
                        else
                        {
                            this.textBoxEdit1.Focus();
                            this.textBoxEdit1.BringToFront();
                            this.textBoxEdit1.SelectAll();
                        }
                    }
                    else
                    {
                        if (this.textBoxEdit1.Focused)
                        {
                            return false;
                        }
                        else if (this.textBoxEdit0.Focused)
                        {
                            this.textBoxEdit1.Focus();
                            this.textBoxEdit1.BringToFront();
                            this.textBoxEdit1.SelectAll();
                        }
                        else
                        {
                            this.textBoxEdit0.Focus();
                            this.textBoxEdit0.BringToFront();
                            this.textBoxEdit0.SelectAll();
                        }
                    }
                }

                else if (vDesignViewport.ChamferMode != null)
                {

                    // Chamfer fields follow the creation pattern. Box 0 commits through
                    // SetChamfer0 and moves to box 1; any other focus commits box 1 through
                    // SetChamfer1 and returns to box 0.
                    if (this.textBoxChamfer0.Focused)
                    {
                        string sChamferSize = this.textBoxChamfer0.Text.Replace(sMeasureUnit, "");
                        if (!string.IsNullOrEmpty(sChamferSize) && !sChamferSize.EndsWith("."))
                        {
                            try
                            {
                                double dChamferSize = 0;
                                NumberStyles style = NumberStyles.AllowDecimalPoint;
                                Double.TryParse(sChamferSize, style, CultureInfo.InvariantCulture, out dChamferSize);

                                if (dChamferSize > 0)
                                {
                                    if (vDesignViewport.ChamferMode != null) vDesignViewport.ChamferMode.SetChamfer0(dChamferSize);

                                }

                            }
                            catch
                            {

                            }
                        }

                        this.textBoxChamfer1.Focus();
                        this.textBoxChamfer1.BringToFront();
                        this.textBoxChamfer1.SelectAll();
                    }
                    else
                    {
                        string sChamferSize = this.textBoxChamfer1.Text.Replace(sMeasureUnit, "");
                        if (!string.IsNullOrEmpty(sChamferSize) && !sChamferSize.EndsWith("."))
                        {
                            try
                            {                                
                                double dChamferSize = 0;
                                NumberStyles style = NumberStyles.AllowDecimalPoint;
                                Double.TryParse(sChamferSize, style, CultureInfo.InvariantCulture, out dChamferSize);

                                if (dChamferSize > 0)
                                {
                                    if (vDesignViewport.ChamferMode != null) vDesignViewport.ChamferMode.SetChamfer1(dChamferSize);

                                }

                            }
                            catch
                            {

                            }
                        }

                        this.textBoxChamfer0.Focus();
                        this.textBoxChamfer0.BringToFront();
                        this.textBoxChamfer0.SelectAll();
                    }                   
                }

                else if (vDesignViewport.GrugeageMode != null)
                {

                    // Grugeage fields use the same two-field commit-and-swap as the chamfer
                    // fields, through SetGrugeage0 and SetGrugeage1.
                    if (this.textBoxGrugeage0.Focused)
                    {
                        string sGrugeageSize = this.textBoxGrugeage0.Text.Replace(sMeasureUnit, "");
                        if (!string.IsNullOrEmpty(sGrugeageSize) && !sGrugeageSize.EndsWith("."))
                        {
                            try
                            {
                                double dGrugeageSize = 0;
                                NumberStyles style = NumberStyles.AllowDecimalPoint;
                                Double.TryParse(sGrugeageSize, style, CultureInfo.InvariantCulture, out dGrugeageSize);

                                if (dGrugeageSize > 0)
                                {
                                    if (vDesignViewport.GrugeageMode != null) vDesignViewport.GrugeageMode.SetGrugeage0(dGrugeageSize);

                                }

                            }
                            catch
                            {

                            }
                        }

                        this.textBoxGrugeage1.Focus();
                        this.textBoxGrugeage1.BringToFront();
                        this.textBoxGrugeage1.SelectAll();
                    }
                    else
                    {
                        string sGrugeageSize = this.textBoxGrugeage1.Text.Replace(sMeasureUnit, "");
                        if (!string.IsNullOrEmpty(sGrugeageSize) && !sGrugeageSize.EndsWith("."))
                        {
                            try
                            {
                                double dGrugeageSize = 0;
                                NumberStyles style = NumberStyles.AllowDecimalPoint;
                                Double.TryParse(sGrugeageSize, style, CultureInfo.InvariantCulture, out dGrugeageSize);

                                if (dGrugeageSize > 0)
                                {
                                    if (vDesignViewport.GrugeageMode != null) vDesignViewport.GrugeageMode.SetGrugeage1(dGrugeageSize);

                                }

                            }
                            catch
                            {

                            }
                        }

                        this.textBoxGrugeage0.Focus();
                        this.textBoxGrugeage0.BringToFront();
                        this.textBoxGrugeage0.SelectAll();
                    }
                }
                else if (vDesignViewport.NotchMode != null)
                {

                    // Notch uses a three-field ring, 0 to 1 to 2 and back to 0, committing width,
                    // depth and offset in that order. Unlike the two-field tools, Tab with none of
                    // the three focused commits nothing and moves no focus.
                    if (this.textBoxNotch0.Focused)
                    {
                        string sNotchSize = this.textBoxNotch0.Text.Replace(sMeasureUnit, "");
                        if (!string.IsNullOrEmpty(sNotchSize) && !sNotchSize.EndsWith("."))
                        {
                            try
                            {
                                double dNotchSize = 0;
                                NumberStyles style = NumberStyles.AllowDecimalPoint;
                                Double.TryParse(sNotchSize, style, CultureInfo.InvariantCulture, out dNotchSize);

                                if (dNotchSize > 0)
                                {
                                    if (vDesignViewport.NotchMode != null) vDesignViewport.NotchMode.SetNotchWidth(dNotchSize);

                                }

                            }
                            catch
                            {

                            }
                        }

                        this.textBoxNotch1.Focus();
                        this.textBoxNotch1.BringToFront();
                        this.textBoxNotch1.SelectAll();
                    }
                    else if (this.textBoxNotch1.Focused)
                    {
                        string sNotchSize = this.textBoxNotch1.Text.Replace(sMeasureUnit, "");
                        if (!string.IsNullOrEmpty(sNotchSize) && !sNotchSize.EndsWith("."))
                        {
                            try
                            {
                                double dNotchSize = 0;
                                NumberStyles style = NumberStyles.AllowDecimalPoint;
                                Double.TryParse(sNotchSize, style, CultureInfo.InvariantCulture, out dNotchSize);

                                if (dNotchSize > 0)
                                {
                                    if (vDesignViewport.NotchMode != null) vDesignViewport.NotchMode.SetNotchDepth(dNotchSize);

                                }

                            }
                            catch
                            {

                            }
                        }

                        this.textBoxNotch2.Focus();
                        this.textBoxNotch2.BringToFront();
                        this.textBoxNotch2.SelectAll();
                    }
                    else if (this.textBoxNotch2.Focused)
                    {
                        string sNotchSize = this.textBoxNotch2.Text.Replace(sMeasureUnit, "");
                        if (!string.IsNullOrEmpty(sNotchSize) && !sNotchSize.EndsWith("."))
                        {
                            try
                            {
                                double dNotchSize = 0;
                                NumberStyles style = NumberStyles.AllowDecimalPoint;
                                Double.TryParse(sNotchSize, style, CultureInfo.InvariantCulture, out dNotchSize);

                                if (dNotchSize > 0)
                                {
                                    if (vDesignViewport.NotchMode != null) vDesignViewport.NotchMode.SetNotchOffset(dNotchSize);

                                }

                            }
                            catch
                            {

                            }
                        }

                        this.textBoxNotch0.Focus();
                        this.textBoxNotch0.BringToFront();
                        this.textBoxNotch0.SelectAll();
                    }
                }

                // Tab is reported as handled here even when no branch matched or no field had
                // focus.
                return true;
            }
            else
            {
                // Without interception, the control falls back to ContainerControl.ProcessTabKey,
                // which selects the next control in tab order.
                return base.ProcessTabKey(forward);
            }
        }

        /// <summary>
        /// Arrow keys act only while the pull tool is active, and return true once they reach it.
        /// They return false when a dialog is open, when no edge is selected, or when pull mode is
        /// off, so the caller can use the key elsewhere.
        /// </summary>
        public bool ArrowKey(int iKey)
        {
            bool bRes = false;
            if (vDesignViewport.PullMode != null)
            {
                if (bDialogBoxIsDisplayed || EdgeSelectionManager.NbEdgeSelected == 0)
                    return false;

                // Tenir compte du changement de signe de l'angle
                bool bNegatif = false;
                double dAngle;
                // Only the Up key with a visible angle box re-reads the angle, here with
                // current-culture parsing rather than the invariant parsing used for the size
                // fields. A negative entry is split into sign and size: "-30" sets bNegatif and
                // passes 30 to SetExtrusionAngle. A failed parse leaves bNegatif false and the
                // angle unchanged.
                if (this.textBoxExtrusionAngle.Visible && iKey == (int)Keys.Up && double.TryParse(this.textBoxExtrusionAngle.Text, out dAngle))
                {
                    if (dAngle < 0) { bNegatif = true; dAngle = -dAngle; }
                    vDesignViewport.SetExtrusionAngle(dAngle);
                }

                // PullModeByKeys returns a code that drives the overlay. 2 shows only the second
                // offset box and focuses it, and 3 hides the edit boxes. 4 and 5 hide different
                // sets of extrusion boxes and flag the scene as changed, and 7 shows the
                // "UserInfoPullMode0" message. Other codes change nothing here.
                int iTest = vDesignViewport.PullMode.PullModeByKeys(iKey, bNegatif);

                if (iTest == 2)
                {
                    this.textBoxExtrusionAngle.Visible = false;                    
                    this.textBoxExtrusionOffset2.Visible = true;
                    this.textBoxExtrusionOffset1.Visible = false;

                    this.textBoxExtrusionOffset2.Focus();
                    this.textBoxExtrusionOffset2.SelectAll();
                }
                else if (iTest == 3)
                {
                    this.textBoxEdit0.Visible = false;
                    this.textBoxEdit1.Visible = false;
                }
                else if (iTest == 4)
                {
                    this.textBoxExtrusionOffset1.Visible = false;
                    this.textBoxExtrusionOffset2.Visible = false;
                    this.tbBoundMeasure.Visible = false;
                    this.textBoxExtrusionAngle.Visible = false;
                    // Setting BSceneChanges is what later makes SaveViewport ask before a new
                    // document replaces this one.
                    ViewportManager.BSceneChanges = true;
                }
                else if (iTest == 5)
                {
                    this.textBoxExtrusionOffset1.Visible = false;
                    this.textBoxExtrusionOffset2.Visible = false;
                    this.textBoxExtrusionAngle.Visible = false;
                    this.textBoxExtrusionLevel.Visible = false;
                    ViewportManager.BSceneChanges = true;
                }
                else if (iTest == 7)
                {
                    statusBarArgs.position = "";
                    statusBarArgs.MessageName = "UserInfoPullMode0";
                    this.OnStatusBarChange(statusBarArgs);
                }

                bRes = true;
            }

            return bRes;
        }

        /// <summary>
        /// Pull and creation get their own Esc handling here, and every other case is handed to
        /// OnESCKey. The method returns true on every path.
        /// </summary>
        public bool EscapePressed()
        {
            bool bRes = false;
            if (vDesignViewport.PullMode != null)
            {
                // Pull is cancelled only when EraseTemporaryObjects does not return 1. In that
                // case the pull is recorded as DIALOG_CANCEL, reset, and its input boxes hidden. A
                // result of 1 leaves the tool as it is, but the key still counts as handled.
                if (vDesignViewport.PullMode.EraseTemporaryObjects(true) != 1)
                {
                    vDesignViewport.PullMode.SaveAction(ActionType.DIALOG_CANCEL);
                    vDesignViewport.PullMode.Reset();

                    this.textBoxExtrusionAngle.Visible = false;
                    this.textBoxExtrusionLevel.Visible = false;
                    this.textBoxExtrusionOffset1.Visible = false;
                    this.textBoxExtrusionOffset2.Visible = false;
                    this.tbBoundMeasure.Visible = false;
                }
                bRes = true;
            }
            else if (vDesignViewport.CreateMode != null)
            {
                // Creation restarts rather than closing. The viewport is reset with false, the
                // create tool is reset and reinitialised at the origin, and focus returns to the
                // width box for a new size.
                this.vDesignViewport.Reset(false);
                vDesignViewport.CreateMode.Reset();
                vDesignViewport.CreateMode.InitAtOrigin();
                AllowSetWidthHeight = false;
                textBoxCreationWidth.Focus();
                textBoxCreationWidth.SelectAll();
                bRes = true;
            }
            else
            {
                OnESCKey();
                bRes = true;
            }
            return bRes;
        }

        /// <summary>
        /// Manage annuler and reset
        /// </summary>
        public bool CommandKeyPressed(string KeyPressed, string CtrlKey)
        {
            // Keys match only as the exact string "CTRL" plus an uppercase letter, so "ctrl" or
            // "z" fall through to the false return that marks the key unhandled. Ctrl+Z in
            // protective film mode resets the current film object instead of undoing.
            if (CtrlKey == "CTRL" && KeyPressed == "Z")
            {
                if (vDesignViewport.ProtectiveFilmMode != null)
                    vDesignViewport.ProtectiveFilmMode.ResetCurrentObject();
                else
                    this.UndoButton();
                return true;
            }
            else if (CtrlKey == "CTRL" && KeyPressed == "Y")
            {
                this.RedoButton();
                return true;
            }
            else if (CtrlKey == "CTRL" && KeyPressed == "S")
            {
                this.SaveButton();
                return true;
            }
            else if (CtrlKey == "CTRL" && KeyPressed == "O")
            {
                this.OpenButton(-1, false);
                return true;
            }
            else if (CtrlKey == "CTRL" && KeyPressed == "N")
            {
                // Ctrl+N acts only in MODE_LUF, running the save prompt, the reset and the start
                // mode in that order. It returns true in every mode, so the shortcut is consumed
                // even when nothing happens.
                if (SettingsManager._eLufMode == LufMode.MODE_LUF)
                {
                    this.SaveViewport();
                    this.ResetViewport();
                    this.StartModeButton();
                }
                return true;
            }
            else if (CtrlKey == "CTRL" && KeyPressed == "E")
            {
                // Each Ctrl+E press flips the normals display between on and off.
                vDesignViewport.ShowNormals = !vDesignViewport.ShowNormals;
                return true;
            }
            else if (CtrlKey == "CTRL" && KeyPressed == "D")
            {
                // The display mode toolbar handler is reused directly, with null passed for both
                // the sender and the event arguments.
                DisplayModeToolbarButtonClick(null, null);
                return true;
            }
            return false;
        }

        public void UndoButton()
        {
            // OnComputingChanges(true) and the matching false call at the end bracket the whole
            // undo, including the geometry refresh and the redraw.
            UserMode.OnComputingChanges(true);
            // Geometry is refreshed only when Actions.Undo returns a value above -1. The layer and
            // tool cleanup below runs either way.
            if (Actions.Undo(true) > -1)
            {
                ProcSurfaceObjectList.RefreshGeometry(true);
            }
            if (vDesignViewport.MagneticMode != null) vDesignViewport.MagneticMode.Reset();
            
            // Pull, edit, smooth corner, chamfer, grugeage, notch and trim clear measure_layer
            // plus their own scratch layers, while creation only resets CreateMode. Edit also
            // resets EditMode and rebuilds the radius window, and trim resets TrimMode. Profile
            // delegates to ProfilMode.Undo, which runs even when Actions had nothing to undo.
            if (UserMode.EDesignMode == ModeType.MODE_PullObject)
            {
                vDesignViewport.ResetLayer("measure_layer");
                vDesignViewport.ResetLayer("arrows_layer");
                vDesignViewport.ResetLayer("bounds_layer");
            }
            else if (UserMode.EDesignMode == ModeType.MODE_CreateObject)
            {
                vDesignViewport.CreateMode.Reset();
            }
            else if (UserMode.EDesignMode == ModeType.MODE_IceCreamEdit)
            {
                vDesignViewport.ResetLayer("measure_layer");
                vDesignViewport.ResetLayer("edit_layer");
                vDesignViewport.EditMode.Reset();
                InitEditRadiusWindow();
                
            }
            else if (UserMode.EDesignMode == ModeType.MODE_SmoothCorner)
            {
                vDesignViewport.ResetLayer("measure_layer");
                vDesignViewport.ResetLayer("smoothcorner_layer");
            }
            else if (UserMode.EDesignMode == ModeType.MODE_ChamferObject)
            {
                vDesignViewport.ResetLayer("measure_layer");
                vDesignViewport.ResetLayer("chamfer_layer");
            }
            else if (UserMode.EDesignMode == ModeType.MODE_Grugeage)
            {
                vDesignViewport.ResetLayer("measure_layer");
                vDesignViewport.ResetLayer("grugeage_layer");
            }
            else if (UserMode.EDesignMode == ModeType.MODE_Notch)
            {
                vDesignViewport.ResetLayer("measure_layer");
                vDesignViewport.ResetLayer("notch_layer");
            }
            else if (UserMode.EDesignMode == ModeType.MODE_IceCreamTrim)
            {
                vDesignViewport.ResetLayer("measure_layer");
                vDesignViewport.ResetLayer("trim_layer");
                vDesignViewport.TrimMode.Reset();
            }
            else if (UserMode.EDesignMode == ModeType.MODE_ProfilMode)
            {
                vDesignViewport.ProfilMode.Undo();
            }

            ResetOverlay();
            vDesignViewport.Invalidate();
            UserMode.OnComputingChanges(false);
        }

        /// <summary>
        /// Redo follows the undo flow with fewer steps: magnetic mode is not reset, trim clears its
        /// layers without resetting TrimMode, and profile mode has no branch.
        /// </summary>
        public void RedoButton()
        {
            UserMode.OnComputingChanges(true);
            if (Actions.Redo() > -1)
            {
                ProcSurfaceObjectList.RefreshGeometry(true);
            }
            

            if (UserMode.EDesignMode == ModeType.MODE_PullObject)
            {
                vDesignViewport.ResetLayer("measure_layer");
                vDesignViewport.ResetLayer("arrows_layer");
                vDesignViewport.ResetLayer("bounds_layer");
            }
            else if (UserMode.EDesignMode == ModeType.MODE_CreateObject)
            {
                vDesignViewport.CreateMode.Reset();
            }
            else if (UserMode.EDesignMode == ModeType.MODE_IceCreamEdit)
            {
                vDesignViewport.ResetLayer("measure_layer");
                vDesignViewport.ResetLayer("edit_layer");
                vDesignViewport.EditMode.Reset();
                InitEditRadiusWindow();
            }
            else if (UserMode.EDesignMode == ModeType.MODE_SmoothCorner)
            {
                vDesignViewport.ResetLayer("measure_layer");
                vDesignViewport.ResetLayer("smoothcorner_layer");
            }
            else if (UserMode.EDesignMode == ModeType.MODE_ChamferObject)
            {
                vDesignViewport.ResetLayer("measure_layer");
                vDesignViewport.ResetLayer("chamfer_layer");
            }
            else if (UserMode.EDesignMode == ModeType.MODE_Grugeage)
            {
                vDesignViewport.ResetLayer("measure_layer");
                vDesignViewport.ResetLayer("grugeage_layer");
            }
            else if (UserMode.EDesignMode == ModeType.MODE_Notch)
            {
                vDesignViewport.ResetLayer("measure_layer");
                vDesignViewport.ResetLayer("notch_layer");
            }
            else if (UserMode.EDesignMode == ModeType.MODE_IceCreamTrim)
            {
                vDesignViewport.ResetLayer("measure_layer");
                vDesignViewport.ResetLayer("trim_layer");
            }
            ResetOverlay();
            vDesignViewport.Invalidate();
            UserMode.OnComputingChanges(false);
        }

        /// Manage the save as dialog at user exit
        public void SaveViewport()
        {
            // The user is asked only when BSceneChanges is set. Answering No, or having no
            // changes, leaves the file name and saved flag untouched.
            if (ViewportManager.BSceneChanges)
            {
                DialogResult dr = MessageBox.Show(RalnefenUnfoldResources.LocalizationResources.QuestionSave,
                                 RalnefenUnfoldResources.LocalizationResources.Warning,
                                 MessageBoxButtons.YesNo);
                if (dr == DialogResult.Yes)
                {
                    // In the demo import state, the license message is shown and nothing is saved,
                    // even though the user chose Yes.
                    if (ProcSurfaceObjectList.IsInImport3D_DEMO())
                    {
                        MessageBox.Show(RalnefenUnfoldResources.LocalizationResources.LicenseInfo0,
                                 RalnefenUnfoldResources.LocalizationResources.Warning,
                                 MessageBoxButtons.OK);
                        return;
                    }

                    // The path SaveAs returns becomes the design file name, and FileSaved is set
                    // to true right after it.
                    ViewportManager._viewportDesign_FileName.FullFileName = SaveAs();
                    ViewportManager._viewportDesign_FileName.FileSaved = true;
                }
            }
        }

        /// Manage the ENDprocessing for each modes
        public bool ResetViewport()
        {
            // Document state is cleared in order: the auto-save notice, the three viewport file
            // names, running work, then OnESCKey to close the active tool. Only after that are the
            // viewport and camera reset and the start mode restored.
            if (SettingsManager.UseAutoSaveForDetection)
            {
                AutoQLUSaveManger.NeedToSave();
            }

            ViewportManager._viewportDesign_FileName.Reset();
            ViewportManager._viewportImport3D_FileName.Reset();
            ViewportManager._viewportUnfold_FileName.Reset();

            vDesignViewport.CancelWork();
            // The design file name is reset again after CancelWork and then redisplayed, so the
            // display shows the cleared name.
            ViewportManager._viewportDesign_FileName.Reset();
            ViewportManager._viewportDesign_FileName.UpdateDisplay();

            OnESCKey();
            vDesignViewport.Reset(true);
            vDesignViewport.RestoreView(camera);

            DisableCurrentMode(ModeType.MODE_StartLuf, true);

            // For one specific caller application, the stored last file path in the registry is
            // cleared; other callers keep it. The method returns true unconditionally.
            if (UnfoldSettings.ApplicationContext.CallerApp == "PROFIRST") RegistryManager.RegistryMgr.SaveRegistryStrValue("HKEY_CURRENT_USER\\Software\\VB and VBA Program Settings\\PROFIRST\\LUF", "LastFilePath", "", false);

            return true;
        }
        
        

        public void AboutButton()
        {
            // The assembly version is shown as its four parts joined with dots, followed by the
            // localized info text.
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string vrs = $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
            MessageBox.Show("Version: " + vrs + "\n\n" + RalnefenUnfoldResources.LocalizationResources.DemlogInfo,
                            RalnefenUnfoldResources.LocalizationResources.AppTitle,
                            MessageBoxButtons.OK);
        }

        /// <summary>
        /// Zero or negative steps are ignored. A valid step goes to UserMode and to the first grid
        /// of the active viewport, and then the view redraws.
        /// </summary>
        public void OnGridStepChange(int value)
        {
            if (value > 0)
            {
                UserMode.SetGridStep(value);
                vDesignViewport.ActiveViewport.Grids[0].Step = value;
                vDesignViewport.Invalidate();
            }
        }

        /// <summary>
        /// Each Set...Visibility method wraps its flag in fresh event args and raises the matching
        /// event; this control keeps no copy of the flag.
        /// </summary>
        public void SetToolbarVisibility(bool bVisibility)
        {
            VisibilityEventArgs args = new VisibilityEventArgs();
            args.visibility = bVisibility;
            this.OnLTRToolBarVisibilityChanged(args);
        }

        public void SetStartModeVisibility(bool bVisibility)
        {
            VisibilityEventArgs args = new VisibilityEventArgs();
            args.visibility = bVisibility;
            this.OnStartModeVisibilityChanged(args);
        }

        public void SetDesignModeVisibility(bool bVisibility)
        {
            VisibilityEventArgs args = new VisibilityEventArgs();
            args.visibility = bVisibility;
            this.OnDesignModeVisibilityChanged(args);
        }

        public void SetProfilModeVisibility(bool bVisibility)
        {
            VisibilityEventArgs args = new VisibilityEventArgs();
            args.visibility = bVisibility;
            this.OnProfilModeVisibilityChanged(args);
        }

        public void SetEditModeVisibility(bool bVisibility)
        {
            VisibilityEventArgs args = new VisibilityEventArgs();
            args.visibility = bVisibility;
            this.OnEditModeVisibilityChanged(args);
        }

        public void SetTrimModeVisibility(bool bVisibility)
        {
            VisibilityEventArgs args = new VisibilityEventArgs();
            args.visibility = bVisibility;
            this.OnTrimModeVisibilityChanged(args);
        }

        /// <summary>
        /// The toolbar icon state travels as an int, such as the ToolbarIcone values that the key
        /// handlers above cast before calling.
        /// </summary>
        public void SetToolbarIconsVisibility(int iVisibilityState)
        {
            ToolbarVisibilityEventArgs args = new ToolbarVisibilityEventArgs();
            args.visibility = iVisibilityState;
            this.OnProfilModeIconsVisibilityChanged(args);
        }

        /// <summary>
        /// With bModifyDisplay true, the raw text is only forwarded in an ObjectWidthEventArgs
        /// event. With false, it is parsed and applied to the profile, and nothing happens when no
        /// profile is active.
        /// </summary>
        public void SetObjectWidth(string sWidth, bool bModifyDisplay)
        {
            if (bModifyDisplay)
            {
                ObjectWidthEventArgs args = new ObjectWidthEventArgs();
                args.width = sWidth;
                this.OnObjectWidthChanged(args);
            }
            else
            {
                if (vDesignViewport.ProfilMode != null)
                {
                    // Commas become dots and Float style is used, so "12,5" parses to 12.5, and
                    // "-2" or "1e1" are accepted as well. There is no positive check: a failed
                    // parse, such as "1,234.5" turning into "1.234.5", sends 0 to SetWidth.
                    string sharpHoleWidth = sWidth.Replace(sMeasureUnit, "");
                    sharpHoleWidth = sharpHoleWidth.Replace(",", ".");
                    if (!string.IsNullOrEmpty(sharpHoleWidth) && !sharpHoleWidth.EndsWith("."))
                    {
                        try
                        {
                            double dSharpHoleWidth = 0;
                            NumberStyles style = NumberStyles.Float;
                            Double.TryParse(sharpHoleWidth, style, CultureInfo.InvariantCulture, out dSharpHoleWidth);

                            vDesignViewport.ProfilMode.SetWidth(dSharpHoleWidth);                           
                        }
                        catch (FormatException)
                        {
                            Console.WriteLine("{0} is not a double", sharpHoleWidth);
                        }
                    }
                }
            }

        }

        public void SetProfilRectangleLength(string sProfilRectangleLength)
        {
            // Parsing matches SetObjectWidth. The result, 0 on failure, is stored in
            // UserMode.ProfilModeSet.RectangleLength before the pattern is redrawn, so it stays in
            // the shared profile settings.
            if (vDesignViewport.ProfilMode != null)
            {
                string sharpHoleWidth = sProfilRectangleLength.Replace(sMeasureUnit, "");
                sharpHoleWidth = sharpHoleWidth.Replace(",", ".");
                if (!string.IsNullOrEmpty(sharpHoleWidth) && !sharpHoleWidth.EndsWith("."))
                {
                    try
                    {
                        double dSharpHoleWidth = 0;
                        NumberStyles style = NumberStyles.Float;
                        Double.TryParse(sharpHoleWidth, style, CultureInfo.InvariantCulture, out dSharpHoleWidth);
                        
                        UserMode.ProfilModeSet.RectangleLength = dSharpHoleWidth;

                        vDesignViewport.ProfilMode.DrawProfilPattern();
                    }
                    catch (FormatException)
                    {
                        Console.WriteLine("{0} is not a double", sharpHoleWidth);
                    }
                }
            }

        }


        public void SetProfilBasePattern(int iProfilBasePattern)
        {
            // The pattern index is stored only while a profile is active, so a call with
            // ProfilMode null is dropped. Otherwise the index is saved and the pattern redrawn.
            if (vDesignViewport.ProfilMode != null)
            {
                UserMode.ProfilModeSet.ProfilBasePattern = iProfilBasePattern;
                vDesignViewport.ProfilMode.DrawProfilPattern();
            }

        }
    }
}
