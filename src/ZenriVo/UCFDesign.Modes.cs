/*
 * Switches the design viewport between interaction modes (delete, hole creation, protective film,
 * pull, radius editing, smooth corner, chamfer, grugeage, notch, trim and mesh measuring) and
 * handles a few viewport display switches and textbox key handlers. The shared state is
 * UserMode.EDesignMode, which names the active mode, plus one tool object per mode held on
 * vDesignViewport. Most toggle methods follow one pattern: turning a mode off disposes its object
 * and falls back to PullModeButton, and turning a mode on first calls DisableCurrentMode, then
 * sets EDesignMode, creates the tool object, posts a status message and reports through
 * ButtonChanged. DisableCurrentMode dispatches on the current mode, mostly back into these toggle
 * methods, and then tears down pull, creation or profile modes. Edit mode also gathers fold radii
 * into an event and writes the smallest suggested radius back into the settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace ZenriVo
{
    #region usings

    using devDept.Eyeshot;
    using devDept.Geometry;
    using RalnefenUnfoldResources;
    using UnfoldFileFormat;
    using UnfoldSettings;

    #endregion

    /// <summary>
    /// Design view user control.
    /// </summary>
    public partial class UCFDesign : UserControl
    {
        /// <summary>
        /// Gets the result of function DeleteModeButton.
        /// </summary>
        /// <returns>void.</returns>
        public void DeleteModeButton()
        {
            // The mode is read before anything changes, so the final ButtonChanged reports the
            // opposite of the state the call started in.
            bool IsAlreadyDeleteMode = UserMode.EDesignMode == ModeType.DELETE;

            if (IsAlreadyDeleteMode)
            {
                // Leaving delete mode: if a profile mode object still exists, control returns to
                // profile measuring with its own status message; only when there is none does it
                // fall back to pull mode.
                this.DisableDeleteMode();
                if (this.vDesignViewport.ProfilMode != null)
                {
                    UserMode.EDesignMode = ModeType.MEASURE_PROFIL;
                    this.statusBarArgs.position = string.Empty;
                    this.statusBarArgs.MessageName = "UserInfoProfil10";
                    this.OnStatusBarChange(this.statusBarArgs);
                }
                else
                {
                    this.PullModeButton();
                }
            }
            else
            {
                // Entering delete mode while a profile exists keeps that profile mode alive. Only
                // its selection, the measure_layer contents and the profile textboxes are cleared,
                // instead of calling DisableCurrentMode, which would tear the profile down.
                if (this.vDesignViewport.ProfilMode != null)
                {
                    this.vDesignViewport.ProfilMode.UnSelectCurrentObject();
                    this.vDesignViewport.ResetLayer("measure_layer");
                    this.textBoxExtrusionAngle.Visible = false;
                    this.textBoxEdit0.Visible = false;
                    this.textBoxEdit1.Visible = false;
                }
                else
                {
                    // With no profile, every active mode is shut down first; ModeType.NONE means
                    // no mode is spared.
                    this.DisableCurrentMode(ModeType.NONE, false);
                }

                UserMode.EDesignMode = ModeType.DELETE;
                // The delete tool is stored in the viewport's HoleDeleteMode slot.
                this.vDesignViewport.HoleDeleteMode = new DeleteMode(this.vDesignViewport);

                this.statusBarArgs.position = string.Empty;
                this.statusBarArgs.MessageName = "UserInfoDeleteMode0";

                this.OnStatusBarChange(this.statusBarArgs);
            }

            this.ButtonChanged("Delete", !IsAlreadyDeleteMode);
        }

    /// <summary>
    /// Sets the the hole mode launched with parameters.
    /// </summary>
    /// <param name="ParameterType">HoleParameter type.</param>
    /// <param name="value">Hole parameter value.</param>
    public void SetHoleParameter(HoleParameterType ParameterType, object value)
    {
      // When no hole creation mode exists the parameter is dropped, not kept for a later mode.
      if (this.vDesignViewport.HoleCreateMode != null)
      {
        this.vDesignViewport.HoleCreateMode.SetParameter(ParameterType, value);
      }
    }

    /// <summary>
    /// Locks the mouse
    /// </summary>
    public void HoleLockMouse()
    {
      // Ignored when no hole creation mode exists.
      if (this.vDesignViewport.HoleCreateMode != null)
      {
        this.vDesignViewport.HoleCreateMode.LockMouse();
      }
    }

    /// <summary>
    /// Gets the result of function DisableHoleCreateMode.
    /// </summary>
    /// <returns>void.</returns>
    public void DisableHoleCreateMode()
        {
            // ActionMode is cleared unconditionally, even when there is no hole creation object to
            // dispose.
            this.vDesignViewport.ActionMode = actionType.None;

            if (this.vDesignViewport.HoleCreateMode != null)
            {
                // The tool is disposed before its reference is dropped. The edit textboxes are
                // then re-enabled and hidden, and the status bar shows the current Ep and interior
                // radius settings.
                this.vDesignViewport.HoleCreateMode.Dispose();
                this.vDesignViewport.HoleCreateMode = null;

                this.textBoxEdit0.Enabled = true;
                this.textBoxEdit1.Enabled = true;
                this.textBoxEdit0.Visible = false;
                this.textBoxEdit1.Visible = false;

                Settings m_CurrentSettings = SettingsManager._settings;
                this.UpdateStatusBarSettings(
                    "SMFolding",
                    m_CurrentSettings.Ep,
                    m_CurrentSettings.dInteriorRadius);
            }

            // The mode becomes NONE whether or not a hole creation object existed.
            UserMode.EDesignMode = ModeType.NONE;
        }

        /// <summary>
        /// Gets the result of function AddHolesButton.
        /// </summary>
        /// <returns>void.</returns>
        public void AddHolesButton()
        {
            // Holes are committed to the model only while a hole creation mode exists; otherwise
            // the call does nothing.
            if (this.vDesignViewport.HoleCreateMode != null)
            {
                this.vDesignViewport.HoleCreateMode.AddHolesToModel();
            }
        }

        /// <summary>
        /// Gets the result of function ProtectiveFilmButton.
        /// </summary>
        /// <returns>void.</returns>
        public void ProtectiveFilmButton()
        {
            // If protective film mode is already active, it is turned off and pull mode takes
            // over. Otherwise the current mode is shut down before the film tool is created.
            bool IsAlreadyProtectiveFilmMode = UserMode.EDesignMode == ModeType.PROTECTIVEFILM;

            if (IsAlreadyProtectiveFilmMode)
            {
                this.DisableProtectiveFilmMode();
                this.PullModeButton();
            }
            else
            {
                this.DisableCurrentMode(ModeType.NONE, false);
                // EDesignMode is assigned only after DisableCurrentMode, because that method
                // chooses what to tear down from the current EDesignMode.
                UserMode.EDesignMode = ModeType.PROTECTIVEFILM;
                this.vDesignViewport.ProtectiveFilmMode = new ProtectiveFilmMode(this.vDesignViewport);

                this.statusBarArgs.position = string.Empty;
                this.statusBarArgs.MessageName = "UserInfoProtectiveFilm";

                this.OnStatusBarChange(this.statusBarArgs);
            }

            this.ButtonChanged("ProtectiveFilm_UCD", !IsAlreadyProtectiveFilmMode);
        }

        /// <summary>
        /// Gets the result of function DisableProtectiveFilmMode.
        /// </summary>
        /// <returns>void.</returns>
        public void DisableProtectiveFilmMode()
        {
            // ActionMode is cleared first, even when no film object exists.
            this.vDesignViewport.ActionMode = actionType.None;

            if (this.vDesignViewport.ProtectiveFilmMode != null)
            {
                // The film tool is Reset rather than disposed before its reference is dropped.
                this.vDesignViewport.ProtectiveFilmMode.Reset();
                this.vDesignViewport.ProtectiveFilmMode = null;
            }

            UserMode.EDesignMode = ModeType.NONE;
        }

        /// <summary>
        /// Gets the result of function PullModeButton.
        /// </summary>
        /// <returns>void.</returns>
        public void PullModeButton()
        {
            // Pull is the fallback mode for the other toggles. Calling this while already in pull
            // does nothing, so unlike the other buttons it never toggles off.
            bool IsAlreadyPullMode = UserMode.EDesignMode == ModeType.PULL;
            if (!IsAlreadyPullMode)
            {
                this.DisableCurrentMode(ModeType.NONE, false);
                this.vDesignViewport.PullMode = new PullMode(this.vDesignViewport);
                UserMode.EDesignMode = ModeType.PULL;

                // The extrusion angle box is editable only when the level type is neither
                // UserDefine nor SMFlat.
                this.textBoxExtrusionAngle.Enabled = (SettingsManager.LevelType != LType.UserDefine) && (SettingsManager.LevelType != LType.SMFlat);
                // This always reports true, since this branch runs only when pull was not already
                // active.
                this.ButtonChanged("Pull", !IsAlreadyPullMode);
            }
        }

        /// <summary>
        /// Gets the result of function DisablePullMode.
        /// </summary>
        /// <returns>void.</returns>
        private void DisablePullMode()
        {
            // The Pull button is reported off only when a pull object actually existed. The
            // extrusion and edit textboxes are re-enabled and hidden in every case, so the next
            // mode starts with them enabled and hidden.
            this.vDesignViewport.ActionMode = actionType.None;

            if (this.vDesignViewport.PullMode != null)
            {
                this.vDesignViewport.PullMode.Dispose();
                this.vDesignViewport.PullMode = null;
                this.ButtonChanged("Pull", false);
            }

            this.textBoxEdit0.Enabled = true;
            this.textBoxEdit1.Enabled = true;
            this.textBoxExtrusionAngle.Enabled = true;

            this.textBoxExtrusionLevel.Visible = false;
            this.textBoxExtrusionAngle.Visible = false;
            this.textBoxExtrusionOffset1.Visible = false;
            this.textBoxExtrusionOffset2.Visible = false;
            this.tbBoundMeasure.Visible = false;

            UserMode.EDesignMode = ModeType.NONE;
        }

        /// <summary>
        /// Function with BRep edition
        /// </summary>
        /// <param name="bEnable">flag</param>
        public void EditGeometry(bool bEnable)
        {
            // The flag is forwarded only while an edit mode object exists.
            if (this.vDesignViewport.EditMode != null)
            {
                this.vDesignViewport.EditMode.EditGeometry = bEnable;
            }
        }

        /// <summary>
        /// Gets the result of function EditModeButton.
        /// </summary>
        /// <returns>void.</returns>
        public void EditModeButton(bool bForceDisplay = false)
        {
            // If bForceDisplay is set while already in edit mode, the else branch runs.
            // DisableCurrentMode then tears the current edit mode down, a new EditMode is created,
            // and its radius list is initialised again.
            bool IsAlreadyEditMode = UserMode.EDesignMode == ModeType.EDIT;

            if (IsAlreadyEditMode && !bForceDisplay)
            {
                // Leaving edit mode hides the edit UI and falls back to pull mode.
                this.DisableEditMode();
                
                SetEditModeVisibility(false);
                this.PullModeButton();
            }
            else
            {
                this.DisableCurrentMode(ModeType.NONE, false);
                UserMode.EDesignMode = ModeType.EDIT;

                // The EditMode object must exist before InitEditRadiusWindow, which returns at
                // once when it is null.
                this.vDesignViewport.EditMode = new EditMode(this.vDesignViewport);
                
                this.InitEditRadiusWindow();
            }

            this.ButtonChanged("Edit", !IsAlreadyEditMode);
        }

        /// <summary>
        /// Disable edit mode 
        /// </summary>
        private void DisableEditMode()
        {
            // ActionMode is cleared first. The edit object is disposed if present, and the two
            // edit textboxes are hidden in every case.
            this.vDesignViewport.ActionMode = actionType.None;

            if (this.vDesignViewport.EditMode != null)
            {
                this.vDesignViewport.EditMode.Dispose();
                this.vDesignViewport.EditMode = null;
            }

            this.textBoxEdit0.Visible = false;
            this.textBoxEdit1.Visible = false;

            UserMode.EDesignMode = ModeType.NONE;
        }

        /// <summary>
        /// Init EditRadius Windows and UI
        /// </summary>
        public void InitEditRadiusWindow()
        {
            // Without an edit mode there are no radii to gather, so nothing is shown or written.
            if (this.vDesignViewport.EditMode == null)
            {
                return;
            }

            // The warning is cleared first, so the message raised at the end reflects only this
            // initialisation.
            this.vDesignViewport.EditMode.WarningBordMini = string.Empty;
            Settings oSettings = SettingsManager._settings;
            // The settings are refreshed through GetVESettings with the current Ep before the
            // radii are gathered.
            SettingsManager.GetVESettings(true, oSettings.Ep, true);
            SetEditModeVisibility(true);

            EditRadiusEventArgs evt = new EditRadiusEventArgs();
            evt._value = new List<EditRadius>();

            EditRadius item;
            // Only folding objects with ObjectType 0 are listed. A ModifiedRadius of -1 or less
            // counts as unmodified, so the base Radius is shown: ModifiedRadius -1 with Radius 2
            // gives "2.00", and ModifiedRadius 1.5 gives "1.50". Invariant culture keeps '.' as
            // the separator.
            foreach (ProcSurfaceObject customPoint in ProcSurfaceObjectList.ProcSurfObj)
            {
                if (customPoint.FoldingObject && customPoint.ObjectType == 0)
                {
                    item = new EditRadius(
                        customPoint.ObjectName,
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "{0:0.00}",
                            customPoint.ModifiedRadius > -1
                                ? customPoint.ModifiedRadius
                                : customPoint.Radius));
                    evt._value.Add(item);
                }
            }

            // The event is raised with the collected list. The minimum below is then read from
            // each item's SelectedSuggestedRadius after the event returns.
            this.OnEditRadiusChanged(evt);

            // 1000000 is a sentinel. With suggestions "2.50" and "1.75" the minimum is 1.75. If
            // the list is empty the sentinel survives and the interior radius becomes 0. A string
            // that fails to parse leaves d at 0, which then becomes the minimum.
            var min = 1000000d;
            var style = NumberStyles.Float;
            var culture = CultureInfo.InvariantCulture;
            foreach (var rItem in evt._value)
            {
                double.TryParse(rItem.SelectedSuggestedRadius.SSuggestedRadius, style, culture, out double d);
                if (d < min)
                {
                    min = d;
                }
            }

            oSettings.dInteriorRadius = min == 1000000 ? 0 : min;

            // The settings are applied and persisted before the status bar update below, so the
            // bar shows the new interior radius.
            MaterialUtilities.SetSettings(oSettings, true);
            SettingsManager.WriteSettings(oSettings, true);

            // The view is fitted to the whole model after the edit mode is set up.
            this.vDesignViewport.ZoomFit();

            StringEventArgs evtstring = new StringEventArgs();
            // When a warning is present, it is prefixed with the localized WarningBordMini label.
            // Otherwise an empty string is still raised, so the event fires on every
            // initialisation.
            if (this.vDesignViewport.EditMode != null && !string.IsNullOrEmpty(this.vDesignViewport.EditMode.WarningBordMini))
            {
                evtstring._sValue = LocalizationResources.WarningBordMini + " " + this.vDesignViewport.EditMode.WarningBordMini;
            }
            else
            {
                evtstring._sValue = string.Empty;
            }

            this.OnWarningBordMiniChanged(evtstring);
            this.UpdateStatusBarSettings(
                "SMFolding",
                oSettings.Ep,
                oSettings.dInteriorRadius);
        }

        /// <summary>
        /// Compute Changes on Radius
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public void ComputeEditRadiusButton(List<EditRadius> parameters)
        {
            // Nothing happens unless edit mode is active and a parameter list is given. The radius
            // edit runs between OnComputingChanges(true) and OnComputingChanges(false).
            if (this.vDesignViewport.EditMode != null && parameters != null)
            {
                UserMode.OnComputingChanges(true);
                this.vDesignViewport.EditMode.ObjectsRadiusEdit(parameters);
                UserMode.OnComputingChanges(false);
            }
        }

        /// <summary>
        /// Function which start the computing of the split radius for a selected object
        /// </summary>
        /// <param name="sSelectedFoldName">Selected folding name</param>
        /// <param name="dRadius">a radius</param>
        /// <param name="iNbParts">a part count number</param>
        /// <param name="ucos">a UCF object selection</param>
        public void ComputeSplitRadius(string sSelectedFoldName, double dRadius, int iNbParts, UCFObjectSelection ucos)
        {
            // computing the split radius
            SplitRadiusComputing oSplitRadiusComputing =
                new SplitRadiusComputing(sSelectedFoldName, dRadius, iNbParts, ucos);

            // The split computation object is handed to ViewportManager.StartWork together with
            // the single viewport layout.
            ViewportManager.StartWork(ProcSurfaceObjectList.SingleViewportLayout, oSplitRadiusComputing);
        }

        /// <summary>
        /// Function which highlight a selected item and focus the camera on it.
        /// </summary>
        /// <param name="sObjectName">the selected item</param>
        public void EditRadiusObjectSelected(string sObjectName)
        {
            // All three conditions must hold. EditRadiusItemChange clears CanFocusOnFold while it
            // raises its event, so calls made during that event neither select nor move the
            // camera. An unknown name gives index -1 and is ignored.
            if (sObjectName != null && this.vDesignViewport.EditMode != null && this.vDesignViewport.EditMode.CanFocusOnFold)
            {
                int index = ProcSurfaceObjectList.getProcSurfObjIndex(sObjectName);
                if (index > -1)
                {
                    Display.SelectObject(sObjectName, true);

                    // Computing the mid point target
                    Point3D m_TargetWS = new Segment3D(
                        ProcSurfaceObjectList.ProcSurfObj[index].OrigEdgeP1,
                        ProcSurfaceObjectList.ProcSurfObj[index].OrigEdgeP2).MidPoint;
                    // The camera is retargeted only when the world-to-screen projection of the
                    // midpoint is non-null.
                    Point3D m_TargetSS = this.vDesignViewport.WorldToScreen(m_TargetWS);
                    if (m_TargetSS != null)
                    {
                        System.Drawing.Point m_CenterPoint = new System.Drawing.Point(
                            (int)((Point2D)m_TargetSS).X,
                            (int)((Point2D)m_TargetSS).Y);

                        // The camera target moves to the world-space midpoint of the fold's
                        // original edge, and Invalidate schedules a repaint.
                        this.vDesignViewport.ActiveViewport.Camera.Target = m_TargetWS;

                        this.vDesignViewport.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Function when the selected item index changes
        /// </summary>
        /// <param name="sObjectName">the selected item</param>
        public void EditRadiusItemChange(string sObjectName)
        {
            if (this.vDesignViewport.EditMode != null)
            {
                StringEventArgs evt = new StringEventArgs();
                evt._sValue = sObjectName;
                // Camera focusing is suspended while the item-change event is raised and is
                // restored right after it.
                this.vDesignViewport.EditMode.CanFocusOnFold = false;
                this.OnEditRadiusItemChanged(evt);
                this.vDesignViewport.EditMode.CanFocusOnFold = true;
            }
        }

        /// <summary>
        /// Gets the result of function SmoothCornerModeButton.
        /// </summary>
        /// <returns>void.</returns>
        public void SmoothCornerModeButton()
        {
            // The smooth corner toggle follows the same pattern. It shares the "CornersEditing"
            // button name with chamfer and grugeage.
            bool IsAlreadyChamferMode = UserMode.EDesignMode == ModeType.SMOOTH_CORNER;

            if (IsAlreadyChamferMode)
            {
                this.DisableSmoothCornerMode();
                this.PullModeButton();
            }
            else
            {
                this.DisableCurrentMode(ModeType.NONE, false);
                UserMode.EDesignMode = ModeType.SMOOTH_CORNER;

                if (this.vDesignViewport.ChamferMode != null)
                {
                    this.vDesignViewport.SmoothCornerMode.ParametersReset -= this.SmoothCornerMode_ParametersReset;
                }

                // The new tool's ParametersReset event is wired so that reset values are written
                // into the radius textbox.
                this.vDesignViewport.SmoothCornerMode = new SmoothCornerMode(this.vDesignViewport);
                this.vDesignViewport.SmoothCornerMode.ParametersReset += this.SmoothCornerMode_ParametersReset;

                this.statusBarArgs.position = string.Empty;
                this.statusBarArgs.MessageName = "UserInfoSmoothCorner";

                this.OnStatusBarChange(this.statusBarArgs);
            }

            this.ButtonChanged("CornersEditing", !IsAlreadyChamferMode);
        }

        /// <summary>
        /// Manages SmoothCorner parameters reset
        /// </summary>
        /// <param name="args">Event args</param>
        private void SmoothCornerMode_ParametersReset(SmoothCornerResetEventArgs args)
        {
            // "f2" formats with two decimals in the current culture, so a radius of 3 shows as
            // 3.00 with the local separator.
            this.textBoxSmoothCornerRadius.Text = args.NewRadius.ToString("f2");
        }

        /// <summary>
        /// Gets the result of function DisableSmoothCornerMode.
        /// </summary>
        /// <returns>void.</returns>
        private void DisableSmoothCornerMode()
        {
            this.vDesignViewport.ActionMode = actionType.None;

            // Disabling smooth corners also disposes any pull mode object that still exists, not
            // only the smooth corner tool.
            if (this.vDesignViewport.PullMode != null)
            {
                this.vDesignViewport.PullMode.Dispose();
                this.vDesignViewport.PullMode = null;
            }

            if (this.vDesignViewport.SmoothCornerMode != null)
            {
                this.vDesignViewport.SmoothCornerMode.Dispose();
                this.vDesignViewport.SmoothCornerMode = null;
            }

            // The radius textbox is hidden, and the mode becomes NONE.
            this.textBoxSmoothCornerRadius.Visible = false;

            UserMode.EDesignMode = ModeType.NONE;
        }

        /// <summary>
        /// Gets the result of function ChamferModeButton.
        /// </summary>
        /// <returns>void.</returns>
        public void ChamferModeButton()
        {
            // If chamfer mode is already active, it is disabled and pull mode takes over.
            // Otherwise the current mode is shut down and a new chamfer tool is created.
            bool IsAlreadyChamferMode = UserMode.EDesignMode == ModeType.CHAMFER;

            if (IsAlreadyChamferMode)
            {
                this.DisableChamferMode();
                this.PullModeButton();
            }
            else
            {
                this.DisableCurrentMode(ModeType.NONE, false);
                UserMode.EDesignMode = ModeType.CHAMFER;

                // If an earlier chamfer object is still referenced, its handler is detached before
                // the object is replaced, so it no longer writes into the chamfer textboxes.
                if (this.vDesignViewport.ChamferMode != null)
                {
                    this.vDesignViewport.ChamferMode.ParametersReset -= this.ChamferMode_ParametersReset;
                }

                this.vDesignViewport.ChamferMode = new ChamferMode(this.vDesignViewport);
                // Reset values from the new tool are written into the two chamfer textboxes.
                this.vDesignViewport.ChamferMode.ParametersReset += this.ChamferMode_ParametersReset;

                this.statusBarArgs.position = string.Empty;
                this.statusBarArgs.MessageName = "UserInfoChamferMode0";

                this.OnStatusBarChange(this.statusBarArgs);
            }

            this.ButtonChanged("CornersEditing", !IsAlreadyChamferMode);
        }

        /// <summary>
        /// Manages chamfer parameters reset
        /// </summary>
        /// <param name="args">Event args</param>
        private void ChamferMode_ParametersReset(ChamferParametersResetEventArgs args)
        {
            // Both chamfer values are shown with two decimals in the current culture.
            this.textBoxChamfer0.Text = args.NewChamfer0.ToString("f2");
            this.textBoxChamfer1.Text = args.NewChamfer1.ToString("f2");
        }

        /// <summary>
        /// Gets the result of function DisableChamferMode.
        /// </summary>
        /// <returns>void.</returns>
        private void DisableChamferMode()
        {
            // ActionMode is cleared, any chamfer tool is disposed, and both chamfer textboxes are
            // hidden before the mode becomes NONE.
            this.vDesignViewport.ActionMode = actionType.None;

            if (this.vDesignViewport.ChamferMode != null)
            {
                this.vDesignViewport.ChamferMode.Dispose();
                this.vDesignViewport.ChamferMode = null;
            }

            this.textBoxChamfer0.Visible = false;
            this.textBoxChamfer1.Visible = false;

            UserMode.EDesignMode = ModeType.NONE;
        }

        /// <summary>
        /// Manage the grugeage mode button
        /// </summary>
        public void GrugeageModeButton()
        {
            // The grugeage toggle follows the same pattern as chamfer and reports under the same
            // "CornersEditing" button name.
            bool isAlreadyGrugeageMode = UserMode.EDesignMode == ModeType.GRUGEAGE;

            if (isAlreadyGrugeageMode)
            {
                this.DisableGrugeageMode();
                this.PullModeButton();
            }
            else
            {
                this.DisableCurrentMode(ModeType.NONE, false);
                UserMode.EDesignMode = ModeType.GRUGEAGE;

                if (this.vDesignViewport.GrugeageMode != null)
                {
                    // The handler is detached from any grugeage object still referenced before a
                    // new one replaces it.
                    this.vDesignViewport.GrugeageMode.ParametersReset -=
                        this.GrugeageMode_ParametersReset;
                }

                this.vDesignViewport.GrugeageMode = new GrugeageMode(this.vDesignViewport);
                // Reset values from the new tool are written into the two grugeage textboxes.
                this.vDesignViewport.GrugeageMode.ParametersReset +=
                    this.GrugeageMode_ParametersReset;

                this.statusBarArgs.position = string.Empty;
                this.statusBarArgs.MessageName = "UserInfoChamferMode0";

                this.OnStatusBarChange(this.statusBarArgs);
            }

            this.ButtonChanged("CornersEditing", !isAlreadyGrugeageMode);
        }

        /// <summary>
        /// Manages Grugeage parameters reset
        /// </summary>
        /// <param name="args">Event args</param>
        private void GrugeageMode_ParametersReset(GrugeageParametersResetEventArgs args)
        {
            // Both grugeage values are shown with two decimals in the current culture.
            this.textBoxGrugeage0.Text = args.NewGrugeage0.ToString("f2");
            this.textBoxGrugeage1.Text = args.NewGrugeage1.ToString("f2");
        }

        /// <summary>
        /// disable the grugeage mode
        /// </summary>
        private void DisableGrugeageMode()
        {
            // ActionMode is cleared, any grugeage tool is disposed, and its two textboxes are
            // hidden before the mode becomes NONE.
            this.vDesignViewport.ActionMode = actionType.None;

            if (this.vDesignViewport.GrugeageMode != null)
            {
                this.vDesignViewport.GrugeageMode.Dispose();
                this.vDesignViewport.GrugeageMode = null;
            }

            this.textBoxGrugeage0.Visible = false;
            this.textBoxGrugeage1.Visible = false;

            UserMode.EDesignMode = ModeType.NONE;
        }

        /// <summary>
        /// Gets the result of function NotchModeButton.
        /// </summary>
        /// <returns>void.</returns>
        public void NotchModeButton()
        {
            // The notch toggle follows the same pattern but reports under its own "Notch" button
            // name.
            bool isAlreadyNotchMode = UserMode.EDesignMode == ModeType.NOTCH;

            if (isAlreadyNotchMode)
            {
                this.DisableNotchMode();
                this.PullModeButton();
            }
            else
            {
                this.DisableCurrentMode(ModeType.NONE, false);
                UserMode.EDesignMode = ModeType.NOTCH;

                if (this.vDesignViewport.NotchMode != null)
                {
                    // The handler is detached from any notch object still referenced before a new
                    // one replaces it.
                    this.vDesignViewport.NotchMode.ParametersReset -= this.NotchMode_ParametersReset;
                }

                this.vDesignViewport.NotchMode = new NotchMode(this.vDesignViewport);
                this.vDesignViewport.NotchMode.ParametersReset += this.NotchMode_ParametersReset;

                this.statusBarArgs.position = string.Empty;
                this.statusBarArgs.MessageName = "UserInfoNotchMode0";

                this.OnStatusBarChange(this.statusBarArgs);
            }

            this.ButtonChanged("Notch", !isAlreadyNotchMode);
        }

        /// <summary>
        /// Manages Notch parameters reset
        /// </summary>
        /// <param name="args">Event args</param>
        private void NotchMode_ParametersReset(NotchParametersResetEventArgs args)
        {
            // Width, depth and offset each go to their own textbox with two decimals.
            this.textBoxNotch0.Text = args.NotchWidth.ToString("f2");
            this.textBoxNotch1.Text = args.NotchDepth.ToString("f2");
            this.textBoxNotch2.Text = args.NotchOffset.ToString("f2");
        }

        /// <summary>
        /// Gets the result of function DisableNotchMode.
        /// </summary>
        /// <returns>void.</returns>
        private void DisableNotchMode()
        {
            // ActionMode is cleared, any notch tool is disposed, and all three notch textboxes are
            // hidden before the mode becomes NONE.
            this.vDesignViewport.ActionMode = actionType.None;

            if (this.vDesignViewport.NotchMode != null)
            {
                this.vDesignViewport.NotchMode.Dispose();
                this.vDesignViewport.NotchMode = null;
            }

            this.textBoxNotch0.Visible = false;
            this.textBoxNotch1.Visible = false;
            this.textBoxNotch2.Visible = false;

            UserMode.EDesignMode = ModeType.NONE;
        }

        /// <summary>
        /// Gets the result of function TrimModeButton.
        /// </summary>
        /// <returns>void.</returns>
        public void TrimModeButton()
        {
            // Besides creating the trim tool, entering trim mode shows the trim UI through
            // SetTrimModeVisibility(true), which DisableTrimMode reverses.
            bool IsAlreadyTrimMode = UserMode.EDesignMode == ModeType.TRIM;

            if (IsAlreadyTrimMode)
            {
                this.DisableTrimMode();
                this.PullModeButton();
            }
            else
            {
                this.DisableCurrentMode(ModeType.NONE, false);
                UserMode.EDesignMode = ModeType.TRIM;

                this.vDesignViewport.TrimMode = new TrimMode(this.vDesignViewport);

                this.statusBarArgs.position = string.Empty;
                this.statusBarArgs.MessageName = "UserInfoTrim10";

                this.OnStatusBarChange(this.statusBarArgs);

                this.SetTrimModeVisibility(true);
            }

            this.ButtonChanged("Trim", !IsAlreadyTrimMode);
        }

        /// <summary>
        /// disable the trim mode
        /// </summary>
        private void DisableTrimMode()
        {
            // ActionMode is cleared, any trim tool is disposed, and the trim UI is hidden before
            // the mode becomes NONE.
            this.vDesignViewport.ActionMode = actionType.None;

            if (this.vDesignViewport.TrimMode != null)
            {
                this.vDesignViewport.TrimMode.Dispose();
                this.vDesignViewport.TrimMode = null;
            }

            this.SetTrimModeVisibility(false);
            UserMode.EDesignMode = ModeType.NONE;
        }

        /// <summary>
        /// Set TrimMode textboxes to visible=false.
        /// </summary>
        /// <returns>void.</returns>
        public void SetTrimTextboxesUnvisible()
        {
            // Each textbox is checked for null on its own and hidden only if it exists.
            if (this.textBoxEdit0 != null)
            {
                this.textBoxEdit0.Visible = false;
            }

            if (this.textBoxEdit1 != null)
            {
                this.textBoxEdit1.Visible = false;
            }

            if (this.textBoxExtrusionAngle != null)
            {
                this.textBoxExtrusionAngle.Visible = false;
            }
        }

        /// <summary>
        /// Gets the result of function ButtonChanged.
        /// </summary>
        /// <param name="sButtonName">The s button name.</param>
        /// <param name="args">The args.</param>
        /// <returns>void.</returns>
        public void ButtonChanged(string sButtonName, bool args)
        {
            // The call is forwarded only when _ButtonChanged has subscribers, which avoids
            // invoking a null delegate.
            if (this._ButtonChanged != null)
            {
                this._ButtonChanged(sButtonName, args);
            }
        }

        /// <summary>
        /// Gets the result of function MeasureModeButton.
        /// </summary>
        /// <returns>void.</returns>
        public void MeasureModeButton()
        {
            // A fresh status args object is made on every call, with an empty position.
            this.statusBarArgs = new StatusBarEventArgs();
            this.statusBarArgs.position = string.Empty;

            bool IsAlreadyMeasureMode = UserMode.EDesignMode == ModeType.MEASURE_MESH;
            if (IsAlreadyMeasureMode)
            {
                // Leaving mesh measuring with a profile present switches back to profile
                // measuring. Otherwise the mode is set to NONE first, so the DisableCurrentMode
                // inside PullModeButton finds no mode to dispatch on.
                if (this.vDesignViewport.ProfilMode != null)
                {
                    UserMode.EDesignMode = ModeType.MEASURE_PROFIL;
                }
                else
                {
                    UserMode.EDesignMode = ModeType.NONE;
                    this.PullModeButton();
                }
            }
            else if (this.vDesignViewport.ProfilMode != null)
            {
                // Entering mesh measuring with a profile present keeps the profile mode. Its
                // selection and textboxes are cleared, and the mesh measure tool is created
                // without going through DisableCurrentMode.
                this.vDesignViewport.ProfilMode.UnSelectCurrentObject();
                this.textBoxExtrusionAngle.Visible = false;
                this.textBoxEdit0.Visible = false;
                this.textBoxEdit1.Visible = false;
                UserMode.EDesignMode = ModeType.MEASURE_MESH;
                this.vDesignViewport.MeshMeasureMode = new MeshMeasureMode(
                    this.vDesignViewport,
                    SettingsManager.MeshMeasureDKeep,
                    false);

                this.statusBarArgs.MessageName = "UserInfoObjectSelectionMeasure1";
            }
            else
            {
                // With no profile, the active mode is shut down first, and then the mesh measure
                // tool is created with the stored MeshMeasureDKeep setting.
                this.DisableCurrentMode(ModeType.NONE, false);
                UserMode.EDesignMode = ModeType.MEASURE_MESH;
                this.vDesignViewport.MeshMeasureMode = new MeshMeasureMode(
                    this.vDesignViewport,
                    SettingsManager.MeshMeasureDKeep,
                    false);
            }

            this.ButtonChanged("UCDMeshMeasure", !IsAlreadyMeasureMode);
            // UpdateStatusBar reads the statusBarArgs prepared above.
            this.UpdateStatusBar();
        }

        /// <summary>
        /// Disable mesh measure mode
        /// </summary>
        private void DisableMeshMeasureMode()
        {
            // ActionMode is cleared, and any mesh measure object is reset and dropped before all
            // objects are redrawn. Unlike the other disable methods, this one leaves EDesignMode
            // unchanged.
            this.vDesignViewport.ActionMode = actionType.None;

            if (this.vDesignViewport.MeshMeasureMode != null)
            {
                this.vDesignViewport.MeshMeasureMode.Reset();
                this.vDesignViewport.MeshMeasureMode = null;
              Display.RedrawAllObjects(EXPORT_TYPE.EXPORT_2D, false);
            }

            this.textBoxEdit0.Visible = false;
            Settings m_CurrentSettings = SettingsManager._settings;
            // The status bar goes back to showing the folding settings, and the mesh measure
            // button is reported off.
            this.UpdateStatusBarSettings(
                "SMFolding",
                m_CurrentSettings.Ep,
                m_CurrentSettings.dInteriorRadius);

            this.ButtonChanged("UCDMeshMeasure", false);
        }

        /// <summary>
        /// Resets measure cpoints
        /// </summary>
        public void ResetMeasures()
        {
            // Does nothing when no mesh measure mode exists.
            if (this.vDesignViewport.MeshMeasureMode != null)
            {
                this.vDesignViewport.MeshMeasureMode.ResetMeasures();
            }
        }

        /// <summary>
        /// Gets the result of function ChangeMeshMeasureMode.
        /// </summary>
        /// <param name="iMode">The i mode.</param>
        /// <returns>void.</returns>
        public void ChangeMeshMeasureMode(int iMode)
        {
            if (this.vDesignViewport.MeshMeasureMode != null)
            {
                this.statusBarArgs = new StatusBarEventArgs();
                this.statusBarArgs.position = string.Empty;

                // The chosen mode is stored in SettingsManager first. The status message name is
                // then taken from the tool's ChangeMeasureMode result.
                SettingsManager.MeshMeasureDMode = iMode;

                this.statusBarArgs.MessageName = this.vDesignViewport.MeshMeasureMode.ChangeMeasureMode(iMode);
                this.UpdateStatusBar();
            }
        }

        /// <summary>
        /// Gets the result of function ShowBoundingBox.
        /// </summary>
        /// <param name="bEnable">The b enable.</param>
        /// <returns>void.</returns>
        public void ShowBoundingBox(bool bEnable)
        {
            // The box is recomputed before its visibility is set, so it matches the current
            // geometry when shown.
            this.vDesignViewport.UpdateBoundingBox();
            this.vDesignViewport.BoundingBox.Visible = bEnable;
            this.vDesignViewport.Invalidate();
        }

        /// <summary>
        /// Gets the result of function ToggleGridVisibility.
        /// </summary>
        /// <returns>void.</returns>
        public void ToggleGridVisibility()
        {
            // Control.Refresh repaints at once, unlike the Invalidate used for the bounding box.
            this.vDesignViewport.ActiveViewport.Grid.Visible = !this.vDesignViewport.ActiveViewport.Grid.Visible;
            this.vDesignViewport.Refresh();
        }

        /// <summary>
        /// Sets the result of function SetGridVisibility.
        /// </summary>
        /// <param name="bState">The state flag</param>
        /// <returns>void.</returns>
        public void SetGridVisibility(bool bState)
        {
            // Sets the grid to the given state instead of flipping it, then repaints at once.
            this.vDesignViewport.ActiveViewport.Grid.Visible = bState;
            this.vDesignViewport.Refresh();
        }

        /// <summary>
        /// Gets the result of function SetZoomMouseWheel.
        /// </summary>
        /// <param name="bRevert">The b revert.</param>
        /// <returns>void.</returns>
        public void SetZoomMouseWheel(bool bRevert)
        {
            // Sets whether mouse-wheel zoom runs in the reversed direction.
            this.vDesignViewport.ActiveViewport.Zoom.ReverseMouseWheel = bRevert;
        }

        /// <summary>
        /// Gets the result of function DisableCurrentMode.
        /// </summary>
        /// <param name="exceptMode">The ModeType to disable</param>
        /// <param name="bCreateNewScene">Whether existing pull, creation or profile modes are also disabled.</param>
        /// <returns>int.</returns>
        public int DisableCurrentMode(ModeType exceptMode, bool bCreateNewScene)
        {
            // The result stays 0 unless a creation or profile mode is disabled below, in which
            // case it carries that method's return value.
            int result = 0;

            // At most one branch of this chain runs, chosen by the current mode. exceptMode spares
            // the mode it names. Many branches call the mode's own toggle, which turns the mode
            // off and falls back to pull. For example, with EDIT current and exceptMode NONE,
            // EditModeButton runs PullModeButton, which sets PULL. The PULL test below then calls
            // DisablePullMode, leaving the mode at NONE.
            if (UserMode.EDesignMode == ModeType.STARTMODE)
            {
                this.SetStartModeVisibility(false);
            }
            else if (UserMode.EDesignMode == ModeType.MAGNET_MODE)
            {
              CustomMessageBox.Close();
            }
            else if (UserMode.EDesignMode == ModeType.TUNING_MODE)
            {
              SetDesignModeVisibility(false);
            }
            else if (UserMode.EDesignMode == ModeType.EDIT && exceptMode != ModeType.EDIT)
            {
                this.EditModeButton();
            }
            else if (UserMode.EDesignMode == ModeType.SMOOTH_CORNER && exceptMode != ModeType.SMOOTH_CORNER)
            {
                this.SmoothCornerModeButton();
            }
            else if (UserMode.EDesignMode == ModeType.CHAMFER && exceptMode != ModeType.CHAMFER)
            {
                this.ChamferModeButton();
            }
            else if (UserMode.EDesignMode == ModeType.GRUGEAGE && exceptMode != ModeType.GRUGEAGE)
            {
                this.GrugeageModeButton();
            }
            else if (UserMode.EDesignMode == ModeType.NOTCH && exceptMode != ModeType.NOTCH)
            {
                this.NotchModeButton();
            }
            else if (UserMode.EDesignMode == ModeType.HOLECREATE)
            {
                // Hole creation and hole modes are handed to their own handlers with null
                // arguments.
                this.HoleCreate(null, null);
            }
            else if (UserMode.EDesignMode == ModeType.HOLE)
            {
                this.HoleButton(null);
            }
            else if (UserMode.EDesignMode == ModeType.DELETE)
            {
                this.DeleteModeButton();
            }
            else if (UserMode.EDesignMode == ModeType.TRIM && exceptMode != ModeType.TRIM)
            {
                this.TrimModeButton();
            }
            else if (UserMode.EDesignMode == ModeType.MEASURE_MESH && exceptMode != ModeType.MEASURE_MESH)
            {
                this.DisableMeshMeasureMode();
            }
            else if (UserMode.EDesignMode == ModeType.SELECT)
            {
                // In select mode only the viewport action is cleared.
                this.vDesignViewport.ActionMode = actionType.None;
            }
            else if (UserMode.EDesignMode == ModeType.PROTECTIVEFILM)
            {
                this.ProtectiveFilmButton();
            }

            // dispose magnetic mode in all cases
            if (this.vDesignViewport.MagneticMode != null)
            {
                this.vDesignViewport.MagneticMode.Dispose();
            }

            // At most one of the pull, creation and profile teardowns runs. Each runs when its
            // mode is current and not excepted. If bCreateNewScene is true, each also runs
            // whenever its tool object exists, even while another mode is current.
            if ((UserMode.EDesignMode == ModeType.PULL && exceptMode != ModeType.PULL) || (this.vDesignViewport.PullMode != null && bCreateNewScene != false))
            {
                this.DisablePullMode();
            }
            else if ((UserMode.EDesignMode == ModeType.CREATION && exceptMode != ModeType.CREATION) || (this.vDesignViewport.CreateMode != null && bCreateNewScene != false))
            {
                result = this.DisableCreateMode(exceptMode);
            }
            else if ((UserMode.EDesignMode == ModeType.MEASURE_PROFIL && exceptMode != ModeType.MEASURE_PROFIL) || (this.vDesignViewport.ProfilMode != null && bCreateNewScene != false))
            {
                // Disabling the profile mode also hides its UI and sets the toolbar icons with 1
                // before the profile mode itself is disabled.
                this.SetProfilModeVisibility(false);
                this.SetToolbarIconsVisibility(1);
                result = this.DisableProfilMode(exceptMode);
            }

            // The measure layer is removed whatever mode was active.
            if (this.vDesignViewport.Layers.Contains("measure_layer"))
            {
                this.vDesignViewport.Layers.Remove("measure_layer");
            }

            // Each call ends by showing the current Ep and interior radius in the status bar.
            Settings m_CurrentSettings = SettingsManager._settings;
            this.UpdateStatusBarSettings(
                "SMFolding",
                m_CurrentSettings.Ep,
                m_CurrentSettings.dInteriorRadius);

            return result;
        }

        /// <summary>
        /// Gets the result of function textBoxExtrusionLevel_KeyUp.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The key event args.</param>
        /// <returns>void.</returns>
        private void textBoxExtrusionLevel_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter applies the typed extrusion value to the pull tool, Ctrl release clears the
            // Ctrl flag, and Escape is forwarded.
            if (e.KeyCode == Keys.Enter)
            {
                // The measure unit text is stripped, so "12.5" followed by the unit becomes
                // "12.5".
                string sValue = this.textBoxExtrusionLevel.Text
                  .Replace(this.sMeasureUnit, string.Empty);

                // Empty input and input ending in '.', such as "12." while still typing, are
                // ignored.
                if (!string.IsNullOrEmpty(sValue) &&
                     !sValue.EndsWith("."))
                {
                    try
                    {
                        double fold = 0;
                        // The parse uses invariant culture, so '.' is the separator. Text that
                        // fails to parse leaves fold at 0.
                        double.TryParse(sValue, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out fold);
                        // Keyboard dragging is switched on in the pull tool before the extrusion
                        // is set.
                        this.vDesignViewport.PullMode.SetDragKeyboard(true);
                        Point2D dragPoint = new Point2D();
                        // Only when ArrowDirectionIndex is 0 does a negative value flip the
                        // folding direction: -5 inverts the direction and then extrudes 5. Other
                        // indices pass the sign through unchanged.
                        if (EdgeSelectionManager.ArrowDirectionIndex == 0)
                        {
                            if (fold < 0)
                            {
                                this.vDesignViewport.PullMode.InvertFoldingDirection();

                                // current value is negative, the UI format is positive
                                fold = -fold;
                            }
                        }

                        this.vDesignViewport.PullMode.SetBoxExtrusion(fold);
                    }
                    catch (System.FormatException)
                    {
                        Console.WriteLine("{0} is not a double", sValue);
                    }
                }
            }
            else if (e.KeyCode == Keys.ControlKey)
            {
                this.bCtrlKey = false;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                this.OnESCKey();
            }
        }

        /// <summary>
        /// Gets the result of function textBoxWidth_KeyUp.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The key event args.</param>
        /// <returns>void.</returns>
        private void textBoxWidth_KeyUp(object sender, KeyEventArgs e)
        {
            // Key presses are ignored when no creation mode exists.
            if (this.vDesignViewport.CreateMode != null)
            {
                // Ctrl release clears the flag but still falls through to StopMoving below, while
                // Escape, Enter and Tab return early.
                if (e.KeyCode == Keys.ControlKey)
                {
                    this.bCtrlKey = false;
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    this.OnESCKey();
                    return;
                }
                else if (e.KeyCode == Keys.Enter)
                {
                    this.OnENTERKey();
                    return;
                }
                else if (e.KeyCode == Keys.Tab)
                {
                    return;
                }

                // Any other key stops the creation tool's movement and sets AllowSetWidthHeight,
                // so the LostFocus handler will apply the typed width.
                this.vDesignViewport.CreateMode.StopMoving();

                this.AllowSetWidthHeight = true;

                if (sender == this.textBoxCreationWidth)
                {
                    // The text-changed handler is run again with null event args.
                    this.textBox_TextChanged(this.textBoxCreationWidth, null);
                }
            }
        }

        /// <summary>
        /// Gets the result of function textBoxCreationWidth_LostFocus.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        /// <returns>void.</returns>
        private void textBoxCreationWidth_LostFocus(object sender, EventArgs e)
        {
            if (sender == this.textBoxCreationWidth)
            {
                // The width is applied only after a key press has set AllowSetWidthHeight.
                if (this.AllowSetWidthHeight)
                {
                    double result = 0;
                    // This parse uses the current culture. Text that fails to parse leaves result
                    // at 0, and 0 is what SetBoxWidth receives.
                    double.TryParse(this.textBoxCreationWidth.Text, out result);

                    this.vDesignViewport.CreateMode.SetBoxWidth(result);
                }
            }
        }

        /// <summary>
        /// Gets the result of function textBoxHeight_KeyUp.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The key event args.</param>
        /// <returns>void.</returns>
        private void textBoxHeight_KeyUp(object sender, KeyEventArgs e)
        {
            // Same key handling as the width box: Ctrl release falls through, and Escape, Enter
            // and Tab return early.
            if (e.KeyCode == Keys.ControlKey)
            {
                this.bCtrlKey = false;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                this.OnESCKey();
                return;
            }
            else if (e.KeyCode == Keys.Enter)
            {
                this.OnENTERKey();
                return;
            }
            else if (e.KeyCode == Keys.Tab)
            {
                return;
            }

            this.vDesignViewport.CreateMode.StopMoving();

            // Setting this flag lets the height LostFocus handler apply the typed value.
            this.AllowSetWidthHeight = true;

            if (sender == this.textBoxCreationHeight)
            {
                this.textBox_TextChanged(this.textBoxCreationHeight, null);
            }
        }

        /// <summary>
        /// Gets the result of function textBoxCreationHeight_LostFocus.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        /// <returns>void.</returns>
        private void textBoxCreationHeight_LostFocus(object sender, EventArgs e)
        {
            if (sender == this.textBoxCreationHeight)
            {
                if (this.AllowSetWidthHeight)
                {
                    double result = 0;
                    // This parse uses the current culture. Unparseable text passes 0 to
                    // SetBoxHeight.
                    double.TryParse(this.textBoxCreationHeight.Text, out result);

                    this.vDesignViewport.CreateMode.SetBoxHeight(result);
                }
            }
        }
    }
}
