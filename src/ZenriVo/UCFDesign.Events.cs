/*
 * Hosts the Eyeshot design viewport inside a WinForms user control and relays its activity to the
 * rest of the application. The constructor unlocks and styles the viewport, and hooks its edit
 * events, such as extrusion, chamfer, notch and mesh edits, to handlers that write the current
 * values into overlay text boxes. The viewport calls RefreshTextBoxesPositions back to place each
 * box over its 3D anchor; the first time a box is placed it is shown and usually focused, and
 * TextChanged keeps its width within fixed bounds. The many On... methods raise this control's own
 * events only when someone has subscribed. Startup goes through the first paint to CheckAutosave,
 * which either asks about restoring an autosave (answered through AutoSaveAnswer) or enters start
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Serialization;
using UnfoldSettings;
using RalnefenUnfoldResources;
using UnfoldFileFormat;
using Common.RegistryManager;
using ProfirstDataBaseManager;
using devDept.Eyeshot;
using log4net;
using System.Media;

namespace ZenriVo
{
    public partial class UCFDesign : UserControl
    {
        #region Events and Delegates

        private bool draw_object = true;

        /// <summary>
        /// Copies only the computing value into the shared statusBarArgs and forwards that same
        /// object, so other fields set elsewhere, such as position, travel with each progress
        /// update.
        /// </summary>
        public void OnProgressBarComputing(UnfoldingComputingEventArgs args)
        {
            // Raising is skipped when nobody has subscribed, so calling this early or in a host
            // without handlers does nothing.
            if (progressBarComputing != null)
            {
                statusBarArgs.iComputing = args.iComputing;
                progressBarComputing(statusBarArgs);
            }
        }

        /// <summary>
        /// Like the other raisers in this region, the args object is passed through unchanged;
        /// ResetParameters reuses one instance for every call.
        /// </summary>
        public void OnParameterCompatibilityChanged(ParameterCompatibilityChangedEventArgs args)
        {
            if (ParametersCompatibilityChanged != null)
            {
                ParametersCompatibilityChanged(args);
            }
        }

        public void OnLTRToolBarVisibilityChanged(VisibilityEventArgs args)
        {
            if (LTRToolBarVisibilityChanged != null)
            {
                LTRToolBarVisibilityChanged(args);
            }
        }

        public void OnStartModeVisibilityChanged(VisibilityEventArgs args)
        {
            if (LTRStartModeVisibilityChanged != null)
            {
                LTRStartModeVisibilityChanged(args);
            }
        }

        public void OnDesignModeVisibilityChanged(VisibilityEventArgs args)
        {
            if (LTRDesignModeVisibilityChanged != null)
            {
                LTRDesignModeVisibilityChanged(args);
            }
        }

        public void OnProfilModeVisibilityChanged(VisibilityEventArgs args)
        {
            if (LTRProfilModeVisibilityChanged != null)
            {
                LTRProfilModeVisibilityChanged(args);
            }
        }

        /// <summary>
        /// Unfolding itself is done by whoever handles ProcessUnfold; with no subscriber this call
        /// has no effect.
        /// </summary>
        public void LaunchUnfold()
        {
            if (ProcessUnfold != null)
            {
                ProcessUnfold();
            }
        }

        public void OnEditModeVisibilityChanged(VisibilityEventArgs args)
        {
            if (LTREditModeVisibilityChanged != null)
            {
                LTREditModeVisibilityChanged(args);
            }
        }

        public void OnEditRadiusChanged(EditRadiusEventArgs args)
        {
            if (EditRadiusChanged != null)
            {
                EditRadiusChanged(args);
            }
        }

        /// <summary>
        /// Raises a parameterless event; any suggested radius is computed by the handler, not here.
        /// </summary>
        public void ComputeEditRadiusSuggested()
        {
            if (ComputeEditRadiusSuggestedChanged != null)
            {
                ComputeEditRadiusSuggestedChanged();
            }
        }

        public void OnEditRadiusItemChanged(StringEventArgs args)
        {
            if (EditRadiusItemChanged != null)
            {
                EditRadiusItemChanged(args);
            }
        }

        public void OnWarningBordMiniChanged(StringEventArgs args)
        {
            if (WarningBordMiniChanged != null)
            {
                WarningBordMiniChanged(args);
            }
        }

        /// <summary>
        /// One overload per argument type: a single path string goes to Import3DFileChanged, while
        /// the ListStringEventArgs overload below goes to Import3DFileListChanged.
        /// </summary>
        public void OnImport3DFile(StringEventArgs args)
        {
            if (Import3DFileChanged != null)
            {
                Import3DFileChanged(args);
            }
        }

        public void OnImport3DFile(ListStringEventArgs args)
        {
            if (Import3DFileListChanged != null)
            {
                Import3DFileListChanged(args);
            }
        }

        public void OnImport3DProfiles()
        {
            if (Import3DProfilesChanged != null)
            {
                Import3DProfilesChanged();
            }
        }

        public void OnTrimModeVisibilityChanged(VisibilityEventArgs args)
        {
            if (LTRTrimModeVisibilityChanged != null)
            {
                LTRTrimModeVisibilityChanged(args);
            }
        }

        public void OnProfilModeIconsVisibilityChanged(ToolbarVisibilityEventArgs args)
        {
            if (LTRToolbarIconsVisibilityChanged != null)
            {
                LTRToolbarIconsVisibilityChanged(args);
            }
        }

        public void OnObjectWidthChanged(ObjectWidthEventArgs args)
        {
            if (LTRObjectWidthChanged != null)
            {
                LTRObjectWidthChanged(args);
            }
        }

        public void OnProfilRepetitionChanged(ObjectWidthEventArgs args)
        {
            if (LTRProfilRepetitionChanged != null)
            {
                LTRProfilRepetitionChanged(args);
            }
        }

        public void OnProfilModeESCClicked(ResetEventArgs args)
        {
            if (LTRProfilModeESCClicked != null)
            {
                LTRProfilModeESCClicked(args);
            }
        }

        public void OnSettingsModified()
        {
            if (SettingsModified != null)
            {
                SettingsModified();
            }
        }

        #endregion

        private Stopwatch swTextBoxRefresh = new Stopwatch();

        /// <summary>
        /// Pixel bounds that textBox_TextChanged applies to every overlay text box width.
        /// </summary>
        private int MaxTbWidth = 300;
        private int MinTbWidth = 40;

        /// <summary>
        /// Cleared on the first paint that runs the autosave check, so the check happens at most
        /// once per control instance.
        /// </summary>
        private bool _bFirst = true;

        private int cm1 = 10000000;
        private int cm2 = 10000;

        private long DTLMT()
        {
            long limit = 2 * cm1;
            limit++;
            limit += 15 * cm2;
            limit += 4L * (long)(cm1 / cm2 * 0.1);
            return limit;
        }

        /// <summary>
        /// Packs today's local date into one integer as year * 10000 + month * 100 + day, so later
        /// dates always give larger values and plain integer comparison orders them.
        /// </summary>
        private long DTNT()
        {
            DateTime now = DateTime.Now;
            return now.Year * cm2 + now.Month * 100 + now.Day;
        }

        /// <summary>
        /// Wraps bCtrlKey, which the constructor sets to false.
        /// </summary>
        public bool BCtrlKey
        {
            get { return bCtrlKey; }
            set { bCtrlKey = value; }
        }

        private bool interceptTabKey = true;

        /// <summary>
        /// Focused alone is false while the user types in one of the overlay text boxes, so each
        /// box placed over the viewport is checked as well.
        /// </summary>
        public bool HasFocus
        {
            get
            {
                return Focused ||
                   textBoxExtrusionLevel.Focused ||
                   textBoxExtrusionAngle.Focused ||
                   textBoxExtrusionOffset1.Focused ||
                   textBoxExtrusionOffset2.Focused ||
                   textBoxCreationWidth.Focused ||
                   textBoxCreationHeight.Focused ||
                   tbBoundMeasure.Focused ||
                   textBoxSmoothCornerRadius.Focused ||
                   textBoxChamfer0.Focused ||
                   textBoxChamfer1.Focused ||
                   textBoxEdit0.Focused ||
                   textBoxEdit1.Focused ||
                   textBoxGrugeage0.Focused ||
                   textBoxGrugeage1.Focused ||
                   textBoxNotch0.Focused ||
                   textBoxNotch1.Focused ||
                   textBoxNotch2.Focused;
            }
        }

        /// <summary>
        /// Sets up the viewport, its display styles, the overlay text boxes and the shared event
        /// args, then pushes the initial status bar settings.
        /// </summary>
        public UCFDesign()
        {
            LogCustomManager.WriteLog("UCFDesign: start", true);

            iClickNb = 0;
            bDialogBoxIsDisplayed = false;
            // vDesignViewport and the text boxes are created here, so every later line in the
            // constructor depends on this call coming first.
            InitializeComponent();
            // The viewport is unlocked with the license string kept in settings before any other
            // viewport setting is touched.
            vDesignViewport.Unlock(SettingsManager.EyeShotLic);

            UserMode.EDesignMode = ModeType.mtNONE;
            // Each viewport edit event feeds one handler that writes the edited values into the
            // matching overlay text boxes.
            vDesignViewport.MeshEdited += DesignViewport_MeshEdited;
            vDesignViewport.Extrusion += DesignViewport_Extrusion;
            vDesignViewport.EditEH += DesignViewport_Edit;
            vDesignViewport.SmoothCornerEH += DesignViewport_SmoothCorner;
            vDesignViewport.ChamferEH += DesignViewport_Chamfer;
            vDesignViewport.GrugeageEH += DesignViewport_Grugeage;
            vDesignViewport.NotchEH += DesignViewport_Notch;
            UnfoldObject.unfoldingComputing += OnProgressBarComputing;
            vDesignViewport.Paint += vDesignViewport_Paint;

            vDesignViewport.ViewChanged += ViewChanged;
            vDesignViewport.WorkCompleted += WorkCompleted;
            vDesignViewport.Resize += DesignViewport_Resize;
            // The viewport calls this delegate with a world-space anchor, and
            // RefreshTextBoxesPositions turns it into a screen position for the matching text box.
            this.vDesignViewport.RefreshTextBoxCallback = new RefreshTexboxOverlay(RefreshTextBoxesPositions);

            // Sets the pick tolerance used when selecting entities in the viewport.
            vDesignViewport.PickBoxSize = 10;

            // The array order sets both the cycling order of DisplayModeToolbarButtonClick and the
            // meaning of the stored DisplayModeD index: 0 is Shaded, 1 is Wireframe and 2 is
            // Rendered.
            _lDisplayTypes = new displayType[]{
                displayType.Shaded,
                displayType.Wireframe,
                displayType.Rendered
            };

            // A stored index outside 0 to 2 would throw an IndexOutOfRangeException here.
            vDesignViewport.ActiveViewport.DisplayMode = _lDisplayTypes[SettingsManager.DisplayModeD];
            vDesignViewport.Shaded.ShadowMode = devDept.Graphics.shadowType.None;
            vDesignViewport.Shaded.ShowInternalWires = false;

            //Shaded mode
            vDesignViewport.Shaded.SilhouettesDrawingMode = silhouettesDrawingType.LastFrame;

            //Rendered mode
            vDesignViewport.Rendered.ShowEdges = false;
            vDesignViewport.Rendered.RealisticShadowQuality = devDept.Graphics.realisticShadowQualityType.High;
            vDesignViewport.Rendered.ShadowMode = devDept.Graphics.shadowType.Planar;
            vDesignViewport.Rendered.SilhouettesDrawingMode = silhouettesDrawingType.LastFrame;
            vDesignViewport.Rendered.EnvironmentMapping = false;

            //Wire frame mode
            vDesignViewport.Wireframe.ShowInternalWires = false;
            vDesignViewport.Wireframe.SilhouettesDrawingMode = silhouettesDrawingType.LastFrame;

            vDesignViewport.AssemblySelectionMode = devDept.Eyeshot.Environment.assemblySelectionType.Leaf;

            // These boxes stay hidden until RefreshTextBoxesPositions first places them; the boxes
            // from textBoxSmoothCornerRadius onward are bound to the viewport through Init
            // instead.
            textBoxExtrusionLevel.Visible = false;
            textBoxExtrusionAngle.Visible = false;
            textBoxExtrusionOffset1.Visible = false;
            textBoxExtrusionOffset2.Visible = false;
            textBoxCreationWidth.Visible = false;
            textBoxCreationHeight.Visible = false;
            tbBoundMeasure.Visible = false;
            textBoxEdit0.Visible = false;
            textBoxEdit1.Visible = false;
            textBoxSmoothCornerRadius.Init(vDesignViewport);
            textBoxChamfer0.Init(vDesignViewport);
            textBoxChamfer1.Init(vDesignViewport);
            textBoxGrugeage0.Init(vDesignViewport);
            textBoxGrugeage1.Init(vDesignViewport);
            textBoxNotch0.Init(vDesignViewport);
            textBoxNotch1.Init(vDesignViewport);
            textBoxNotch2.Init(vDesignViewport);

            // Every box listed here resizes itself to its text; the creation width and height
            // boxes are not hooked, so DesignViewport_MeshEdited calls the resize for them
            // directly.
            textBoxExtrusionLevel.TextChanged += new EventHandler(textBox_TextChanged);
            textBoxExtrusionAngle.TextChanged += new EventHandler(textBox_TextChanged);
            textBoxExtrusionOffset1.TextChanged += new EventHandler(textBox_TextChanged);
            textBoxExtrusionOffset2.TextChanged += new EventHandler(textBox_TextChanged);
            tbBoundMeasure.TextChanged += new EventHandler(textBox_TextChanged);
            textBoxSmoothCornerRadius.TextChanged += new EventHandler(textBox_TextChanged);
            textBoxChamfer0.TextChanged += new EventHandler(textBox_TextChanged);
            textBoxChamfer1.TextChanged += new EventHandler(textBox_TextChanged);
            textBoxGrugeage0.TextChanged += new EventHandler(textBox_TextChanged);
            textBoxGrugeage1.TextChanged += new EventHandler(textBox_TextChanged);
            textBoxNotch0.TextChanged += new EventHandler(textBox_TextChanged);
            textBoxNotch1.TextChanged += new EventHandler(textBox_TextChanged);
            textBoxNotch2.TextChanged += new EventHandler(textBox_TextChanged);
            // Selecting the whole text on focus or click means the next keystroke replaces the
            // shown edit value instead of appending to it.
            textBoxEdit0.GotFocus += new EventHandler(textBoxEdit0_GotFocus);
            textBoxEdit0.Click += new EventHandler(this.textBoxEdit0_Click);
            textBoxEdit1.GotFocus += new EventHandler(textBoxEdit1_GotFocus);
            textBoxEdit1.Click += new EventHandler(this.textBoxEdit1_Click);

            MouseWheelRedirector.Attach(vDesignViewport);

            bCtrlKey = false;
            // Keeps the starting camera so Reinit can put the view back exactly where it began.
            vDesignViewport.SaveView(out camera);

            // Reused args objects: reset starts false and parameters start as compatible.
            resetArgs = new ResetEventArgs();
            resetArgs.bReset = false;
            _compatibilityChangedArgs = new ParameterCompatibilityChangedEventArgs();
            _compatibilityChangedArgs.bAreParametersCompatible = true;

            // Appended to every value written into the overlay boxes.
            sAngleUnit = "°";
            sMeasureUnit = "mm";

            MagneticModeChecked(true);
            AdaptationModeChecked(true);

            // Shared with OnProgressBarComputing, which updates only its computing field; position
            // starts empty.
            statusBarArgs = new StatusBarEventArgs();

            statusBarArgs.position = "";

            // The status bar starts with the current settings' Ep and dInteriorRadius values.
            Settings s = SettingsManager._settings;
            UpdateStatusBarSettings("SMFolding", s.Ep, s.dInteriorRadius);
            // Gestion affichage du fichier en cours
            ViewportManager._viewportDesign_FileName = new ViewportFileName();

            UpdateLocalization();
        }

        /// <summary>
        /// Call again after a language change so the viewport's information text follows the new
        /// resources.
        /// </summary>
        public void UpdateLocalization()
        {
            vDesignViewport.TextInformation = LocalizationResources.UserInfoDragAndDrop;
        }

        /// <summary>
        /// Clears the displayed file name, raises the visibility changes for start mode, and only
        /// then sets the mode to mtSTART, so handlers of those events still see the previous mode.
        /// </summary>
        public void StartModeButton()
        {
            ViewportManager._viewportDesign_FileName.Reset();
            ViewportManager._viewportDesign_FileName.UpdateDisplay();

            SetProfilModeVisibility(false);
            SetToolbarVisibility(false);
            SetFoldProcess(true);
            SetStartModeVisibility(true);

            UserMode.EDesignMode = ModeType.mtSTART;
        }

        /// <summary>
        /// Both click and got-focus handlers select all so a value can be overtyped whether the box
        /// was entered by mouse or keyboard.
        /// </summary>
        private void textBoxEdit1_Click(object sender, EventArgs e)
        {
            textBoxEdit1.SelectAll();
        }

        private void textBoxEdit0_Click(object sender, EventArgs e)
        {
            textBoxEdit0.SelectAll();
        }

        private void textBoxEdit0_GotFocus(object sender, EventArgs e)
        {
            textBoxEdit0.SelectAll();
        }

        private void textBoxEdit1_GotFocus(object sender, EventArgs e)
        {
            textBoxEdit1.SelectAll();
        }

        /// <summary>
        /// The flag is cleared before CheckAutosave runs, so a repaint while its question is on
        /// screen cannot trigger a second check; if automatic checking is off, the flag stays set
        /// and a later paint may still run it.
        /// </summary>
        private void vDesignViewport_Paint(object sender, PaintEventArgs e)
        {
            if (_bFirst && UserMode.IsCheckAutoSaveAutomatic)
            {
                _bFirst = false;
                CheckAutosave();
            }
        }

        /// <summary>
        /// Labels each face of the view cube with the localized text for the current language.
        /// </summary>
        private void ViewCubeSetup()
        {
            vDesignViewport.ActiveViewport.ViewCubeIcon.TopText = LocalizationResources.TOP;
            vDesignViewport.ActiveViewport.ViewCubeIcon.BottomText = LocalizationResources.BOTTOM;
            vDesignViewport.ActiveViewport.ViewCubeIcon.LeftText = LocalizationResources.LEFT;
            vDesignViewport.ActiveViewport.ViewCubeIcon.RightText = LocalizationResources.RIGHT;
            vDesignViewport.ActiveViewport.ViewCubeIcon.FrontText = LocalizationResources.FRONT;
            vDesignViewport.ActiveViewport.ViewCubeIcon.BackText = LocalizationResources.BACK;
        }

        public void PreviousViewToolbarButtonClick(object sender, EventArgs e)
        {
            vDesignViewport.PreviousView();
        }

        public void NextViewToolbarButtonClick(object sender, EventArgs e)
        {
            vDesignViewport.NextView();
        }

        public void AlignToFaceToolbarButtonClick(object sender, EventArgs e)
        {
            InitRotateToFace();
        }

        /// <summary>
        /// Moves to the next display type in _lDisplayTypes and stores its index, so the choice
        /// survives in settings.
        /// </summary>
        public void DisplayModeToolbarButtonClick(object sender, EventArgs e)
        {
            int iOldDisplay = 0;

            // If the current mode is not in the list, for example HiddenLines, iOldDisplay stays 0
            // and the next mode becomes Wireframe.
            for (int i = 0; i < _lDisplayTypes.Count(); i++)
            {
                if (vDesignViewport.ActiveViewport.DisplayMode == _lDisplayTypes[i])
                {
                    iOldDisplay = i;
                    break;
                }
            }

            // Wraps at the end: from Rendered (index 2, which is Count - 1) the next index is 0,
            // Shaded.
            int itargetDisplay = (iOldDisplay == _lDisplayTypes.Count() - 1) ?
                                    0 : iOldDisplay + 1;

            vDesignViewport.ActiveViewport.DisplayMode = _lDisplayTypes[itargetDisplay];
            SettingsManager.DisplayModeD = itargetDisplay;
            vDesignViewport.Invalidate();
        }

        /// <summary>
        /// HiddenLines gets a tinted top background with lit coordinate and cube icons; every other
        /// mode gets a Snow top with unlit icons.
        /// </summary>
        public void SetBackgroundStyleAndColor(Model viewportLayout)
        {
            viewportLayout.ActiveViewport.CoordinateSystemIcon.Lighting = false;
            viewportLayout.ActiveViewport.ViewCubeIcon.Lighting = false;
            displayType dt = viewportLayout.ActiveViewport.DisplayMode;
            if (dt == displayType.HiddenLines)
            {
                viewportLayout.ActiveViewport.Background.TopColor = System.Drawing.Color.FromArgb(210, 208, 185);
                viewportLayout.ActiveViewport.CoordinateSystemIcon.Lighting = true;
                viewportLayout.ActiveViewport.ViewCubeIcon.Lighting = true;
            }
            else
            {
                viewportLayout.ActiveViewport.Background.TopColor = System.Drawing.Color.Snow;
            }
            // The icon and background changes only take effect after the user interface elements
            // are rebuilt.
            viewportLayout.CompileUserInterfaceElements();
        }

        #region RotateToFace

        /// <summary>
        /// Arms a one-shot rotate-to-face mode; ExecuteRotateToFace consumes it and RotateToFaceEnd
        /// restores the default cursor.
        /// </summary>
        private void InitRotateToFace()
        {
            _RotateToFace = true;
            this.vDesignViewport.Cursor = Cursors.Cross;
        }

        private void RotateToFaceEnd()
        {
            _RotateToFace = false;
            this.vDesignViewport.Cursor = Cursors.Default;
        }

        /// <summary>
        /// The view is saved after rotating, so PreviousViewToolbarButtonClick and
        /// NextViewToolbarButtonClick can step through it; the mode ends after a single rotation.
        /// </summary>
        private void ExecuteRotateToFace(System.Drawing.Point currentLocation)
        {
            vDesignViewport.RotateCamera(currentLocation);
            vDesignViewport.SaveView();

            RotateToFaceEnd();
        }

        #endregion

        #region XML De-/Serialization

        #region Save and Load

        /// <summary>
        /// Opens an entry of the recent files list and imports it through the same path as other
        /// file imports.
        /// </summary>
        public int Open(int RecentFileIndex, bool bOSTabIsSelected)
        {
            string sfileName = "";
            // Captured before the mode is reset below, so it is true only when the user was in
            // profile mode when Open was called.
            bool bSaveAutomatic = UserMode.EDesignMode == ModeType.mtPROFIL;
            int iResult = -1;
            const bool bLoad = false;

            // The viewport is saved and the current mode disabled before the file is checked, so
            // even when the file is missing the control is left in mtNONE.
            SaveViewport();
            DisableCurrentMode(ModeType.mtNONE, false);
            UserMode.EDesignMode = ModeType.mtNONE;

            List<string> lRecentFileList = RecentFiles.SRecentFiles;
            // The index counts from the end of the list: with five entries, index 1 gives element
            // 4 and index 5 gives element 0; an index of 0 or above the count throws.
            sfileName = lRecentFileList[lRecentFileList.Count - RecentFileIndex];

            if (!File.Exists(sfileName))
            {
                MessageBox.Show(LocalizationResources.FileNotExist + " " + sfileName, LocalizationResources.Warning, MessageBoxButtons.OK);
                return -1;
            }
            else
            {
                ResetViewport();

                List<string> lFilePaths = new List<string>();
                lFilePaths.Add(sfileName);

                LauchImportFromFileType(lFilePaths, bSaveAutomatic, bLoad, bOSTabIsSelected, false);
                return iResult;
            }
        }

        /// <summary>
        /// With an autosave present, the mode becomes mtDIALOG and a Yes/No question is shown;
        /// AutoSaveAnswer below acts on a Yes/No result.
        /// </summary>
        public void CheckAutosave()
        {
            if (AutoLUFSaveManager.IsAutoSaveAvailable)
            {
                UserMode.EDesignMode = ModeType.mtDIALOG;
                CustomMessageBox.Display("Unfold", LocalizationResources.QuestionAutosave, MessageBoxType.YesNo, vDesignViewport);
            }
            else
            {
                // With no autosave, the scene is marked unchanged and the control goes straight to
                // start mode.
                ViewportManager.BSceneChanges = false;
                StartModeButton();
            }
        }

        /// <summary>
        /// Yes loads the autosaved file; any other result, including Cancel, discards the autosave
        /// and enters start mode.
        /// </summary>
        public void AutoSaveAnswer(DialogResult result)
        {
            if (result == DialogResult.Yes)
            {
                this.OpenLUFFile(AutoLUFSaveManager.FilePath, true, false);
            }
            else
            {
                AutoLUFSaveManager.ResetAutoSave();
                StartModeButton();
            }
        }

        /// <summary>
        /// Escape runs first so any edit in progress is cancelled before the scene is cleared and
        /// the camera saved in the constructor is restored.
        /// </summary>
        public void Reinit(bool initCreateMode)
        {
            OnESCKey();
            vDesignViewport.Reset(true);
            vDesignViewport.RestoreView(camera);
            AutoLUFSaveManager.ResetAutoSave();
            DisableCurrentMode(ModeType.mtNONE, false);
            if (initCreateMode)
            {
                StartModeButton();
            }
            bDialogBoxIsDisplayed = false;

            // Refresh repaints at once, so the cleared scene is visible before the caller
            // continues.
            vDesignViewport.Refresh();
        }

        public Settings CurrentSettings => SettingsManager._settings;

        /// <summary>
        /// Writes default dimensions to the registry as strings and blanks the five recent file
        /// keys, numbered 1 to 5; it does not change values already loaded into the viewport modes.
        /// </summary>
        public void ResetUserSettings()
        {
            RegistryMgr.SaveParameter("FilletRadius", "4", false);
            RegistryMgr.SaveParameter("ChamferDim0", "10", false);
            RegistryMgr.SaveParameter("ChamferDim1", "10", false);
            RegistryMgr.SaveParameter("GrugeageDim0", "10", false);
            RegistryMgr.SaveParameter("GrugeageDim1", "10", false);
            RegistryMgr.SaveParameter("NotchDim0", "10", false);
            RegistryMgr.SaveParameter("NotchDim1", "10", false);
            UserMode.SetGridStep(10);

            int MaxRecentFile = 5;
            for (int i = 1; i <= MaxRecentFile; i++)
            {
                RegistryMgr.SaveParameter(string.Format(@"RecentFiles\{0}", i), "", false);
            }
        }

        /// <summary>
        /// Reports the version of the assembly that contains this control.
        /// </summary>
        public Version CoreComponentVersion => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

        #endregion

        #endregion

        #region Reset Parameters

        /// <summary>
        /// Only chamfer, grugeage, notch and smooth corner modes have parameters to reset; in any
        /// other mode only the compatibility event is raised.
        /// </summary>
        public void ResetParameters()
        {
            switch (UserMode.EDesignMode)
            {
                case ModeType.mtCHAMFER:
                    vDesignViewport.ChamferMode.ResetParameters();
                    break;
                case ModeType.mtGRUGEAGE:
                    vDesignViewport.GrugeageMode.ResetParameters();
                    break;
                case ModeType.mtNOTCH:
                    vDesignViewport.NotchMode.ResetParameters();
                    break;
                case ModeType.mtSMOOTHCORNER:
                    vDesignViewport.SmoothCornerMode.ResetParameters();
                    break;
            }
            // After any reset the parameters are always reported as compatible.
            _compatibilityChangedArgs.bAreParametersCompatible = true;
            OnParameterCompatibilityChanged(_compatibilityChangedArgs);
        }

        #endregion

        #region Textbox

        /// <summary>
        /// Fits an overlay text box to its text, clamped to MinTbWidth and MaxTbWidth: text
        /// measuring 25 pixels gives 40, and 350 gives 300.
        /// </summary>
        private void textBox_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = (sender as TextBox);
            if (tb != null)
            {
                // getting size based on the text content
                Font f = new Font(tb.Font.Name, tb.Font.Size);
                // The measuring font keeps only the name and size of the box's font, so bold or
                // italic styles are not measured.
                Size textSize = TextRenderer.MeasureText(tb.Text, f);
                int newWidth = textSize.Width;

                if (newWidth > MaxTbWidth)
                {
                    newWidth = MaxTbWidth;
                }
                else if (newWidth < MinTbWidth)
                {
                    newWidth = MinTbWidth;
                }

                // Width is assigned only when it differs, so repeated updates with the same length
                // cause no relayout.
                if (newWidth != tb.Width)
                {
                    tb.Width = newWidth;
                }
            }
        }

        /// <summary>
        /// Hides every overlay box, so the next RefreshTextBoxesPositions call shows, focuses and
        /// selects them again.
        /// </summary>
        private void HideTextOverlay()
        {
            textBoxExtrusionLevel.Visible = false;
            textBoxExtrusionAngle.Visible = false;
            textBoxExtrusionOffset1.Visible = false;
            textBoxExtrusionOffset2.Visible = false;
            textBoxCreationWidth.Visible = false;
            textBoxCreationHeight.Visible = false;
            tbBoundMeasure.Visible = false;
            textBoxSmoothCornerRadius.Visible = false;
            textBoxChamfer0.Visible = false;
            textBoxChamfer1.Visible = false;
            textBoxGrugeage0.Visible = false;
            textBoxGrugeage1.Visible = false;
            textBoxNotch0.Visible = false;
            textBoxNotch1.Visible = false;
            textBoxNotch2.Visible = false;
            textBoxEdit0.Visible = false;
            textBoxEdit1.Visible = false;
        }

        private void ResetOverlay()
        {
            HideTextOverlay();

            // when this method is used from another class, we can't know if the PushPull mode is enabled
            if (vDesignViewport != null && vDesignViewport.PullMode != null)
            {
                vDesignViewport.PullMode.Reset();
            }
        }

        #endregion

        /// <summary>
        /// Wraps the state in BoolEventArgs and raises it through OnFoldProcess.
        /// </summary>
        public void SetFoldProcess(bool state)
        {
            OnFoldProcess(new BoolEventArgs(state));
        }

        // the following method is only used when the unit is not the French ones ("," instead of "." for separator in double values)
        private string FormatToDisplay(double value)
        {
            // Rounds to two decimals and uses invariant culture, so the separator is always a dot:
            // 30.456 gives "30.46" and 45.0 gives "45"; the length boxes use ToString("0.0") in
            // the current culture instead.
            return string.Format(CultureInfo.InvariantCulture, "{0}", Math.Round(value, 2));
        }

        /// <summary>
        /// Writes width and height with one decimal, reselects a focused box so typing still
        /// replaces it, and resizes both boxes by hand.
        /// </summary>
        private void DesignViewport_MeshEdited(MeshEditEventArgs args)
        {
            textBoxCreationWidth.Text = args.width.ToString("0.0") + sMeasureUnit;
            textBoxCreationHeight.Text = args.height.ToString("0.0") + sMeasureUnit;

            if (textBoxCreationWidth.Focused)
            {
                textBoxCreationWidth.SelectAll();
            }
            if (textBoxCreationHeight.Focused)
            {
                textBoxCreationHeight.SelectAll();
            }

            textBox_TextChanged(textBoxCreationWidth, null);
            textBox_TextChanged(textBoxCreationHeight, null);
        }

        /// <summary>
        /// Places the text box named by otp.TextType centered on the screen projection of its
        /// insertion point, keeping it inside the viewport.
        /// </summary>
        private void RefreshTextBoxesPositions(OverlayTextPosition otp)
        {
            Point2D p2d = vDesignViewport.WorldToScreen(otp.InsertionPoint);

            // When the point cannot be projected, no box is moved or shown.
            if (p2d != null)
            {
                TextBox tb = null;
                Point pt = new Point((int)p2d.X, (int)p2d.Y);
                // flip Y
                pt.Y = vDesignViewport.Height - pt.Y;
                switch (otp.TextType)
                {
                    case OverlayTextType.ttCreationHeight:
                        tb = textBoxCreationHeight;
                        break;
                    case OverlayTextType.ttCreationWidth:
                        tb = textBoxCreationWidth;
                        break;
                    case OverlayTextType.ttExtrusionAngle:
                        tb = textBoxExtrusionAngle;
                        break;
                    case OverlayTextType.ttExtrusionLevel:
                        tb = textBoxExtrusionLevel;
                        break;
                    case OverlayTextType.ttExtrusionOffset1:
                        tb = textBoxExtrusionOffset1;
                        break;
                    case OverlayTextType.ttExtrusionOffset2:
                        tb = textBoxExtrusionOffset2;
                        break;
                    case OverlayTextType.ttSmoothCornerRadius:
                        tb = textBoxSmoothCornerRadius;
                        break;
                    case OverlayTextType.ttChamfer0:
                        tb = textBoxChamfer0;
                        break;
                    case OverlayTextType.ttChamfer1:
                        tb = textBoxChamfer1;
                        break;
                    case OverlayTextType.ttGrugeage0:
                        tb = textBoxGrugeage0;
                        break;
                    case OverlayTextType.ttGrugeage1:
                        tb = textBoxGrugeage1;
                        break;
                    case OverlayTextType.ttNotch0:
                        tb = textBoxNotch0;
                        break;
                    case OverlayTextType.ttNotch1:
                        tb = textBoxNotch1;
                        break;
                    case OverlayTextType.ttNotch2:
                        tb = textBoxNotch2;
                        break;
                    case OverlayTextType.ttEdit0:
                        // Edit0 and Edit1 are enabled in turn from the two limits: with limitA =
                        // -5 and limitB = 3, Edit0 is enabled and Edit1 disabled; equal magnitudes
                        // disable both, and if any condition above fails, Enabled keeps its
                        // previous value.
                        if (SettingsManager._settings.iCota_endFace0 != 1)
                        {
                            if (SettingsManager.LevelType == LType.lInMat || SettingsManager.LevelType == LType.lOutMat)
                            {
                                if (vDesignViewport.PullMode != null || vDesignViewport.ProfilMode != null)
                                {
                                    vDesignViewport.GetEdit(out double limitA, out double limitB);

                                    if (Math.Abs(limitA) > Math.Abs(limitB))
                                        textBoxEdit0.Enabled = true;
                                    else
                                        textBoxEdit0.Enabled = false;
                                }
                            }
                        }
                        tb = textBoxEdit0;
                        break;
                    case OverlayTextType.ttEdit1:
                        if (SettingsManager._settings.iCota_endFace0 != 1)
                        {
                            if (SettingsManager.LevelType == LType.lInMat || SettingsManager.LevelType == LType.lOutMat)
                            {
                                if (vDesignViewport.PullMode != null || vDesignViewport.ProfilMode != null)
                                {
                                    vDesignViewport.GetEdit(out double limitA, out double limitB);

                                    if (Math.Abs(limitA) < Math.Abs(limitB))
                                        textBoxEdit1.Enabled = true;
                                    else
                                        textBoxEdit1.Enabled = false;
                                }
                            }
                        }
                        tb = textBoxEdit1;
                        break;
                }
                // An unmatched text type leaves tb null, so nothing is moved.
                if (tb != null)
                {
                    // Focus and selection happen only when a box turns visible, so later position
                    // refreshes do not steal focus back; the creation width, height and bound
                    // measure boxes are shown without focus.
                    if (tb.Visible == false)
                    {
                        tb.Visible = true;

                        if (tb == textBoxExtrusionAngle
                            || tb == textBoxExtrusionLevel
                            || tb == textBoxSmoothCornerRadius
                            || tb == textBoxChamfer0
                            || tb == textBoxChamfer1
                            || tb == textBoxGrugeage0
                            || tb == textBoxGrugeage1
                            || tb == textBoxNotch0
                            || tb == textBoxNotch1
                            || tb == textBoxNotch2
                            || tb == textBoxEdit0
                            || tb == textBoxEdit1
                            || tb == textBoxExtrusionOffset1
                            || tb == textBoxExtrusionOffset2)
                        {
                            tb.Focus();
                            tb.SelectAll();
                        }
                    }

                    // Centers the box on the projected point before the edge checks.
                    pt.X -= tb.Width / 2;
                    pt.Y -= tb.Height / 2;

                    // Near the left edge: a 60 pixel wide box centered at X = -10 fails the check
                    // (-10 - 30 < 0) and is moved to X = 30.
                    if (pt.X - tb.Width / 2 < 0)
                    {
                        pt.X = tb.Width / 2;
                    }
                    else if (pt.X + tb.Width / 2 > this.Width)
                    {
                        // The right check uses the control's width, but the new position uses the
                        // viewport's: with an 800 pixel viewport and a 60 pixel box, X becomes
                        // 710.
                        pt.X = vDesignViewport.Width - (int)(1.5 * tb.Width);
                    }

                    if (pt.Y - tb.Height / 2 < 0)
                    {
                        pt.Y = tb.Height / 2;
                    }
                    else if (pt.Y + tb.Height / 2 > this.Height)
                    {
                        pt.Y = vDesignViewport.Height - (int)(1.5 * tb.Height);
                    }

                    // The vertical checks follow the same pattern with heights before the final
                    // location is set.
                    tb.Location = pt;
                }
            }
        }

        /// <summary>
        /// Fills the four extrusion boxes and selects each one's text, so the user can overtype any
        /// of them directly.
        /// </summary>
        private void DesignViewport_Extrusion(ExtrusionEventArgs args)
        {
            textBoxExtrusionLevel.Text = args.value.ToString("0.0") + sMeasureUnit;
            textBoxExtrusionLevel.SelectAll();

            textBoxExtrusionAngle.Text = FormatToDisplay(args.angle) + sAngleUnit;
            textBoxExtrusionAngle.SelectAll();

            textBoxExtrusionOffset1.Text = args.offset1.ToString("0.0") + sMeasureUnit;
            textBoxExtrusionOffset1.SelectAll();

            textBoxExtrusionOffset2.Text = args.offset2.ToString("0.0") + sMeasureUnit;
            textBoxExtrusionOffset2.SelectAll();
        }

        /// <summary>
        /// Zooms to fit only when the scene holds entities; an empty scene keeps its current
        /// camera.
        /// </summary>
        private void vDesignViewport_SizeChanged(object sender, EventArgs e)
        {
            if (vDesignViewport.Entities.Count > 0)
            {
                vDesignViewport.ZoomFit();
            }
        }

        public void ZoomFit()
        {
            vDesignViewport.ZoomFit();
        }

        /// <summary>
        /// Shows the radius with one decimal and the length unit, selected for overtyping.
        /// </summary>
        private void DesignViewport_SmoothCorner(SmoothCornerEventArgs args)
        {
            textBoxSmoothCornerRadius.Text = args.radius.ToString("0.0") + sMeasureUnit;
            textBoxSmoothCornerRadius.SelectAll();
        }

        /// <summary>
        /// Both chamfer dimensions are written and selected the same way.
        /// </summary>
        private void DesignViewport_Chamfer(ChamferEventArgs args)
        {
            textBoxChamfer0.Text = args.chamfer0.ToString("0.0") + sMeasureUnit;
            textBoxChamfer0.SelectAll();

            textBoxChamfer1.Text = args.chamfer1.ToString("0.0") + sMeasureUnit;
            textBoxChamfer1.SelectAll();
        }

        /// <summary>
        /// Both grugeage dimensions are written and selected the same way.
        /// </summary>
        private void DesignViewport_Grugeage(GrugeageEventArgs args)
        {
            textBoxGrugeage0.Text = args.grugeage0.ToString("0.0") + sMeasureUnit;
            textBoxGrugeage0.SelectAll();

            textBoxGrugeage1.Text = args.grugeage1.ToString("0.0") + sMeasureUnit;
            textBoxGrugeage1.SelectAll();
        }
    }
}
