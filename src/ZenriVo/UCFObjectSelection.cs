/*
 * Loads 3D files into the object-selection viewport through background work units, turns the read
 * geometry into blocks with an AIWorkUnit, builds part detection over those blocks, and lets the
 * user pick, hide, delete, measure, edit and export parts. Work is started with
 * ViewportManager.StartWork, and each result comes back to WorkCompleted, which dispatches on the
 * work unit's type name and may start another unit; a file load therefore passes through that
 * handler twice, once for the reader and once for the AIWorkUnit. Mouse, key and selection events
 * go to at most one interaction mode, chosen by a fixed else-if order in each handler. State is
 * shared with the static ObjectSelection, SettingsManager, UserMode and ViewportManager classes,
 * and the host form is informed only through the events declared below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using log4net;
using UnfoldSettings;
using UnfoldFileFormat;
using UnfoldFileFormat.AI;
using ProfirstDataBaseManager;
using RalnefenUnfoldResources;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using devDept.Graphics;
using Environment = devDept.Eyeshot.Environment;


namespace ZenriVo
{
    public partial class UCFObjectSelection : UserControl
    {
        /// <summary>
        /// Used only by vObjectSelectionViewport_WorkFailed, to record the error of a failed work
        /// unit.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(UCFObjectSelection));

        /// <summary>
        /// The view the viewport is set to by the designer at start-up and again on every
        /// middle-button press in vObjectSelectionViewport_MouseDown; it is a view type cast from a
        /// fixed number.
        /// </summary>
        private const viewType ObjectSelectionDefaultView = (viewType)41;

        /// <summary>
        /// These events are the control's only channel to the host form. Most are raised through
        /// small On... or helper methods further down that skip raising when nobody has subscribed.
        /// </summary>
        public event TabOSEventHandler TabEnable;
        public event VisibilityEventHandler LTRObjectSelectionVisibilityChanged;
        public event UnfoldFileFormat.ObjectSelectionTreeEventHandler ObjectSelectionTreeChanged;
        public event VisibilityEventHandler SetTreeViewAndTitleVisibility;
        public event FoldProcessEventHandler FoldProcess;
        public event StatusBarEventHandler statusBar;
        public event BoolEventHandler DisplaySelectedEntityOnlyChanged;
        public event ButtonEventHandler _ButtonChanged;
        public event EventHandler _QuotationCounterChanged;
        public event VisibilityEventHandler _Multi3DFilesVisibilityChanged ;
        public event VisibilityEventHandler _BatchModeVisibilityChanged;
        public event EventHandler PartDetectionNextItemAfterDeleteChanged;
        public event ViewportSelectionEventHandler ViewportSelectionChanged;
        
        /// <summary>
        /// Incremented by ProcessImport3D for each conversion started. WorkCompleted, which is
        /// wired to this control's viewport, sets it back to 0 whenever any work unit on that
        /// viewport finishes, whatever its type.
        /// </summary>
        private int _iNbConversionExecuted = 0;
        public int NbConversionExecuted
        {
            get 
            {
                return _iNbConversionExecuted;
            }
            set
            {
                _iNbConversionExecuted = value;
            }
        }

        /// <summary>
        /// Static, so the flag is shared by every instance of the control; each new instance's
        /// constructor sets it back to false.
        /// </summary>
        private static bool _bFullCycle = false;
        public static bool FullCycle
        {
            get
            {
                return _bFullCycle;
            }
            set
            {
                _bFullCycle = value;
            }
        }
        /// <summary>
        /// Static and shared like FullCycle; unlike FullCycle, its setter also persists the value
        /// as "1" or "0" under the UseBatch registry key.
        /// </summary>
        private static bool _bProcessAllObjects = false;
        public static bool ProcessAllObjects
        {
            get
            {
                return _bProcessAllObjects;
            }
            set
            {
                _bProcessAllObjects = value;
                // Save in registry if Process all objects is checked
                Common.RegistryManager.RegistryMgr.SaveParameter("UseBatch", (value) ? "1" : "0");
            }
        }

        /// <summary>
        /// Set by InitRotateToFace from the toolbar button. The next mouse-down that is not on the
        /// view cube and leaves iObjectMode at -1 rotates the camera to the clicked point and
        /// clears it again.
        /// </summary>
        private bool _RotateToFace = false;
        /// <summary>
        /// When true, loaded blocks are colored one by one; WorkCompletedAI also reads it to decide
        /// whether the colors found in a file are kept.
        /// </summary>
        private bool _bBlockColorization = false;
        /// <summary>
        /// Mirrors whether the object manipulator is enabled; Import3DFile pushes it to the
        /// manipulator again after clearing the viewport.
        /// </summary>
        private bool _bEditGeometryMode = false;
        /// <summary>
        /// Setting this property only stores and persists the flag; LaunchColorization is the
        /// method that also recolors the blocks already shown.
        /// </summary>
        public bool BlockColorization
        {
            get
            {
                return _bBlockColorization;
            }
            set
            {
                _bBlockColorization = value;
                // Conserve value in registry
                Common.RegistryManager.RegistryMgr.SaveParameter("BlockColorization", (value) ? "1" : "0");
            }
        }
        public bool EditGeometryMode
        {
            get
            {
                return _bEditGeometryMode;
            }
            set
            {
                _bEditGeometryMode = value;
                // The value is stored first and then pushed to the manipulator, when one exists,
                // so the manipulator's IsEnable always follows this mode.
                if (_ObjectManipulator != null)
                {
                    _ObjectManipulator.IsEnable = value;
                }
                if (_bEditGeometryMode)
                {
                    statusBarArgs = new StatusBarEventArgs();
                    statusBarArgs.position = "";
                    // Only entering the mode posts a hint: UserInfoObjectSelection10 when nothing
                    // is selected, UserInfoObjectSelection11 otherwise. Leaving the mode keeps
                    // whatever message was shown before.
                    statusBarArgs.MessageName = (ObjectSelection.GetLastSelectedItems().Count == 0) ? "UserInfoObjectSelection10" : "UserInfoObjectSelection11";
                    UpdateStatusBar();
                }
            }
        }

        /// <summary>
        /// Cycle order used by DisplayModeToolbarButtonClick. SettingsManager.DisplayModeOS stores
        /// an index into this array, so the saved value must stay in the range 0 to 4 for these
        /// five entries.
        /// </summary>
        private displayType[] _lDisplayTypes;
        /// <summary>
        /// Tracks whether Ctrl is held, from OnKeyDown and OnKeyUp. Mesh-measure and one-side
        /// clicks receive it, and the Ctrl+Z check in OnKeyUp depends on it.
        /// </summary>
        private bool _bCtrlKey = false;
        /// <summary>
        /// Camera captured once during construction; ResetViewport restores it, so every reset
        /// returns to the start-up view.
        /// </summary>
        private Camera camera;
        /// <summary>
        /// Shared status-bar payload. Handlers replace it with a fresh instance and fill
        /// MessageName, then UpdateStatusBar publishes whatever this field holds at that moment, so
        /// the last writer before the call wins.
        /// </summary>
        private StatusBarEventArgs statusBarArgs;

        /// <summary>
        /// Created in the constructor. While its IsEnable flag is on, mouse-down, mouse-move,
        /// mouse-up, double-clicks and PageUp/PageDown go to it before any other mode.
        /// </summary>
        public CustomObjectManipulatorWithSurfaces _ObjectManipulator = null;
        /// <summary>
        /// Non-null only while measure mode is on; MeasureModeButton creates and drops it, and
        /// DisplayBlocks may replace it with a fresh instance.
        /// </summary>
        private MeshMeasureMode _MeshMeasureMode = null;
        // 1 Side mode
        public OneSideMode _OneSideMode = null;
        // Protective film mode
        public ProtectiveFilmMode _protectiveFilmMode = null;
        /// <summary>
        /// As for the other mode fields, non-null means the mode is active; WeldingModeButton
        /// toggles it, and ResetViewport leaves the mode by calling that button.
        /// </summary>
        public WeldingMode _weldingMode = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="UCFObjectSelection"/> class.
        /// </summary>
        public UCFObjectSelection()
        {
            // This call is required to draw the component
            InitializeComponent();

            // Every new control starts in standard display mode, which is the mode in which
            // InitObjectSelectionWindow builds part detection after a load.
            SettingsManager.OSDisplayMode = ObjectSelectionDisplayMode.Standard;

            // Licensing of devDept.Eyeshot
            vObjectSelectionViewport.Unlock(SettingsManager.EyeShotLic);

            // The viewport is configured
            ConfigureDisplay();

            // Built before the next call because SetDisplayMode is given the entry selected by the
            // saved preference index.
            _lDisplayTypes = new displayType[] { displayType.Shaded, displayType.Rendered, displayType.Wireframe, displayType.Flat , displayType.HiddenLines};

            // Display mode from saved preferences
            SetDisplayMode(_lDisplayTypes[SettingsManager.DisplayModeOS]);

            // Local variables init
            _bCtrlKey = false;

            // Set objectSelectionViewport properties
            vObjectSelectionViewport.BoundingBox.NotApplicableText = "";
            // Near/far planes, the hidden grid and the saved camera are all set before any file is
            // loaded, so the camera kept below is the one of an empty scene.
            vObjectSelectionViewport.AdjustNearAndFarPlanes();
            vObjectSelectionViewport.ActiveViewport.Grid.Visible = false;
            // The out parameter fills the camera field that ResetViewport later restores;
            // ResetViewport depends on this call having run.
            vObjectSelectionViewport.SaveView(out camera);

            // Register delegate functions
            vObjectSelectionViewport.WorkCompleted += new devDept.Eyeshot.Environment.WorkCompletedEventHandler(this.WorkCompleted);
            // A failed work unit is only logged; no status message, button, mode or
            // processing-queue state is changed by its handler.
            vObjectSelectionViewport.WorkFailed += new devDept.Eyeshot.Environment.WorkFailedEventHandler(vObjectSelectionViewport_WorkFailed);
            // Change the view (front, iso, back, left, right, top, bototm,...)
            vObjectSelectionViewport.ViewChanged += new devDept.Eyeshot.Environment.ViewChangedEventHandler(this.ViewChanged);

            // Handling of resize event for maintaining object aspect ratio
            vObjectSelectionViewport.Resize += new EventHandler(ObjectSelectionViewport_Resize);

            // Selection is filtered to blocks with branch assembly selection, so selected items
            // arrive either as block references or as entities whose Parents list holds the
            // enclosing references, the two shapes the selection code below handles.
            vObjectSelectionViewport.SelectionChanged += new devDept.Eyeshot.Environment.SelectionChangedEventHandler(OSViewport_SelectionChanged);
            vObjectSelectionViewport.SelectionFilterMode = selectionFilterType.Block;
            vObjectSelectionViewport.AssemblySelectionMode = Environment.assemblySelectionType.Branch;

            // Initial status message, published the first time UpdateStatusBar runs.
            statusBarArgs = new StatusBarEventArgs();
            statusBarArgs.position = "";
            statusBarArgs.MessageName = "UserInfoObjectSelection0";

            _bFullCycle = false;
            _iNbConversionExecuted = 0;
            // A fresh file-name holder per control; Import3DFile fills it, and Export,
            // ExportPartsToStepFiles and InitPrint read it for folders and names.
            ViewportManager._viewportImport3D_FileName = new ViewportFileName();

            // The manipulator needs the viewport, so it is made after InitializeComponent; the
            // measure, one-side and welding modes start switched off.
            _ObjectManipulator = new CustomObjectManipulatorWithSurfaces(vObjectSelectionViewport);
            _MeshMeasureMode = null;
            _OneSideMode = null;
            _weldingMode = null;
            
            // Source of unused colors for updateColor when block colorization is on.
            _customColor = new CustomColor();

            UpdateLocalization();

            // No click has hit the view cube yet, so selection changes are processed from the
            // start.
            _bViewCubeState = false;
        }

        /// <summary>
        /// Display settings of the viewport for each display mode
        /// </summary>
        private void ConfigureDisplay()
        {
            // Every display mode draws silhouettes from the last frame and hides internal wires;
            // only Rendered gets shadows, in playback mode with high quality. SetDisplayMode later
            // only chooses one of these presets.
            vObjectSelectionViewport.Shaded.ShadowMode = shadowType.None;
            vObjectSelectionViewport.Shaded.ShowInternalWires = false;
            vObjectSelectionViewport.Shaded.SilhouettesDrawingMode = silhouettesDrawingType.LastFrame;

            vObjectSelectionViewport.Rendered.ShowEdges = false;
            vObjectSelectionViewport.Rendered.RealisticShadowQuality = realisticShadowQualityType.High;
            vObjectSelectionViewport.Rendered.ShadowMode = shadowType.Playback;
            vObjectSelectionViewport.Rendered.SilhouettesDrawingMode = silhouettesDrawingType.LastFrame;
            // WorkCompleted later also switches shadows, silhouettes and planar reflections off in
            // Rendered when a STEP file is shown in Import3DOnly mode, and ConfigureDisplay is not
            // run again to restore them.
            vObjectSelectionViewport.Rendered.EnvironmentMapping = false;

            vObjectSelectionViewport.Wireframe.ShowInternalWires = false;
            vObjectSelectionViewport.Wireframe.SilhouettesDrawingMode = silhouettesDrawingType.LastFrame;

            vObjectSelectionViewport.Flat.ShowInternalWires = false;
            vObjectSelectionViewport.Flat.SilhouettesDrawingMode = silhouettesDrawingType.LastFrame;

            vObjectSelectionViewport.HiddenLines.ShowInternalWires = false;
            vObjectSelectionViewport.HiddenLines.SilhouettesDrawingMode = silhouettesDrawingType.LastFrame;
        }

        /// <summary>
        /// The drag-and-drop hint is shown through TextInformation; calling this again after a
        /// language change refreshes the text.
        /// </summary>
        public void UpdateLocalization()
        {
            vObjectSelectionViewport.TextInformation = LocalizationResources.UserInfoDragAndDrop;
        }

        /// <summary>
        /// True from a left click inside the view cube until the next mouse-down outside it; while
        /// true, OSViewport_SelectionChanged ignores selection changes so cube clicks leave the
        /// selection alone.
        /// </summary>
        private bool _bViewCubeState;
        CustomColor _customColor;
        
        #region ViewCube workaround
        /// <summary>
        /// Equivalent to assigning bEnable to _bViewCubeState.
        /// </summary>
        private void SetViewCubeState(bool bEnable)
        {
            if (bEnable == true)
            {
                _bViewCubeState = true;
            }
            else
            {
                _bViewCubeState = false;
            }
        }
        #endregion

        /// <summary>
        /// Called when the view changes (front, iso, back, left, right, top, bottom,...)
        /// </summary>
        private void ViewChanged(object sender, devDept.Eyeshot.Environment.ViewChangedEventArgs args)
        {
            // Records the new view type on the viewport and resets the measure currently being
            // drawn, when measure mode is on.
            if (vObjectSelectionViewport != null)
            {
                vObjectSelectionViewport.CurrentView = args.ViewType;
                if (_MeshMeasureMode != null)
                {
                    _MeshMeasureMode.ResetCurrentCotation();
                }
            }
            // Cleared even when the viewport is null, so every view change releases
            // ObjectSelection's busy flag.
            ObjectSelection.IsWorking = false;
        }

        #region Events, Mouse and KeyBoard

        private void vObjectSelectionViewport_MouseDown(Object sender, MouseEventArgs e)
        {
            // -1 means the manipulator did not take the click. It also stays -1 for middle clicks
            // and when no manipulator is enabled, which is what lets rotate-to-face run further
            // down.
            int iObjectMode = -1;
            // Hides the drag-and-drop hint from the first click on.
            vObjectSelectionViewport.EnableDrawInformation = false;

            // MessageName starts unset; branches below that set no name publish these args with
            // MessageName still unset.
            statusBarArgs = new StatusBarEventArgs();
            statusBarArgs.position = "";

            if (e.Button == MouseButtons.Middle)
            {
                // A middle click always snaps back to the default view before anything else; none
                // of the modes below see it.
                vObjectSelectionViewport.CurrentView = ObjectSelectionDefaultView;
            }
            else
            {
                if (e.Button == MouseButtons.Left)
                {
                    // The bounds are compared strictly, so a click exactly on the cube's border
                    // counts as outside. The early return skips the status bar update and
                    // rotate-to-face for cube clicks.
                    System.Drawing.Rectangle viewCubeArea = vObjectSelectionViewport.GetViewCubeArea();
                    if ((e.X > viewCubeArea.Left) &&
                        (e.X < viewCubeArea.Right) &&
                        (e.Y < viewCubeArea.Bottom) &&
                        (e.Y > viewCubeArea.Top))
                    {
                        SetViewCubeState(true);
                        return;
                    }
                }

                // Any other click ends the cube state and re-enables selection handling.
                if (_bViewCubeState)
                {
                    SetViewCubeState(false);
                }

                // Exactly one receiver gets the click, in this order: enabled manipulator, measure
                // mode, one-side mode, welding mode, then the default hint.
                if (_ObjectManipulator != null && _ObjectManipulator.IsEnable)
                {
                    iObjectMode = _ObjectManipulator.MouseDown(sender, e);
                    if (iObjectMode == -1)
                    {
                        statusBarArgs.MessageName = "UserInfoObjectSelection0";
                    }
                    else
                    {
                        // Maps the manipulator's result to a hint: 1 gives
                        // UserInfoObjectSelection11, 2 gives UserInfoObjectSelection12, and any
                        // other value except -1, for example 0 or 3, gives
                        // UserInfoObjectSelection10.
                        statusBarArgs.MessageName = (iObjectMode == 1) ? "UserInfoObjectSelection11" : ((iObjectMode == 2) ? "UserInfoObjectSelection12" : "UserInfoObjectSelection10");
                    }
                }
                else if (_MeshMeasureMode != null)
                {
                    // Measure and one-side modes also receive the Ctrl state and return the name
                    // of the status message to show.
                    statusBarArgs.MessageName = _MeshMeasureMode.MouseDown(e, _bCtrlKey);
                }
                else if (_OneSideMode != null)
                {
                    statusBarArgs.MessageName = _OneSideMode.MouseDown(e, _bCtrlKey);
                }
                else if (_weldingMode != null)
                {
                    statusBarArgs.MessageName = _weldingMode.MouseDown(e);
                }
                else
                {
                    // With no mode active, the default hint is set only when the viewport did not
                    // yet have focus; otherwise MessageName stays unset.
                    if (!vObjectSelectionViewport.Focused)
                    {
                        statusBarArgs.MessageName = "UserInfoObjectSelection0";
                    }
                }
            }

            // Also runs for middle clicks, since iObjectMode is still -1 on that path.
            if (iObjectMode == -1)
            {
                if (_RotateToFace)
                {
                    ExecuteRotateToFace(e.Location);
                }
            }

            // Published on every click outside the view cube, even when no branch changed the
            // message.
            UpdateStatusBar();
        }

        // executed when mouse is released
        private void vObjectSelectionViewport_MouseUp(object sender, MouseEventArgs e)
        {
            // Only the manipulator reacts to releases; the other modes act on mouse-down.
            if (_ObjectManipulator != null && _ObjectManipulator.IsEnable)
            {
                _ObjectManipulator.MouseUp(sender, e);
            }
        }

        private void vObjectSelectionViewport_MouseMove(object sender, MouseEventArgs e)
        {
            if (_ObjectManipulator != null && _ObjectManipulator.IsEnable)
            {
                // Returning keeps the move from also reaching measure mode while the manipulator
                // is enabled.
                _ObjectManipulator.MouseMove(sender, e);
                return;
            }
            if (_MeshMeasureMode != null)
            {
                _MeshMeasureMode.MouseMove(e);
            }
        }

        private void vObjectSelectionViewport_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (_OneSideMode != null)
            {
                // One-side mode takes precedence and consumes the double-click, so the manipulator
                // never sees it while that mode is on.
                _OneSideMode.SelectCurrentSide();
                return;
            }
            if (_ObjectManipulator != null && _ObjectManipulator.IsEnable)
            {
                _ObjectManipulator.MouseDoubleClick(sender, e);
                // After the manipulator handles the double-click, the selection tree and part
                // detection are rebuilt over the current blocks and the view is refitted.
                InitObjectSelectionWindow(true);
                vObjectSelectionViewport.ZoomFit();
            }
        }

        /// <summary>
        /// Cancel the work in progress in both viewports
        /// </summary>
        public void CancelCurrentProcessing()
        {
            if (vObjectSelectionViewport != null)
            {
                vObjectSelectionViewport.CancelWork();
            }
            // The design viewport is cancelled only when the shared layout really is a
            // DesignViewport; otherwise only this viewport's work is cancelled.
            if (ProcSurfaceObjectList.SingleViewportLayout is DesignViewport)
            {
                (ProcSurfaceObjectList.SingleViewportLayout as DesignViewport).CancelWork();
            }
        }

        private void ObjectSelectionViewport_Resize(object sender, EventArgs ea)
        {
            // Refits only when something is loaded; an empty scene keeps its camera on resize.
            if (vObjectSelectionViewport != null && vObjectSelectionViewport.Entities.Count() > 0)
            {
                vObjectSelectionViewport.ZoomFit();
            }
        }

        public void ToggleGridVisibility()
        {
            // Flips the grid hidden in the constructor and refreshes at once rather than waiting
            // for an invalidate.
            vObjectSelectionViewport.ActiveViewport.Grid.Visible = !vObjectSelectionViewport.ActiveViewport.Grid.Visible;
            vObjectSelectionViewport.Refresh();
        }

        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl is only recorded; returning keeps the Ctrl key itself from reaching the
            // page-key checks below.
            if (e.KeyCode == Keys.ControlKey)
            {
                _bCtrlKey = true;
                return;
            }
            if (e.KeyCode == Keys.PageUp)
            {
                // PageUp moves to the manipulator's next control point and PageDown to the
                // previous one, both only while the manipulator is enabled.
                if (_ObjectManipulator != null && _ObjectManipulator.IsEnable)
                {
                    _ObjectManipulator.NextControlPoint();
                }
            }
            else if (e.KeyCode == Keys.PageDown && _ObjectManipulator != null && _ObjectManipulator.IsEnable)
            {
                _ObjectManipulator.PrevControlPoint();
            }
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ControlKey)
            {
                _bCtrlKey = false;
                return;
            }
            // Ctrl+Z
            if (e.KeyCode == Keys.Z && _bCtrlKey)
            {
                // Ctrl+Z resets the current protective-film object when film mode is on. The Ctrl
                // flag is cleared in any case, so OnKeyDown must see Ctrl pressed again before
                // another Z counts.
                if (_protectiveFilmMode != null)
                {
                    _protectiveFilmMode.ResetCurrentObject();
                }
                _bCtrlKey = false;
            }
        }

        /// <summary>
        /// Leave the current one side or measure mode
        /// </summary>
        /// <returns>True if a mode has been left</returns>
        public bool EscapePressed()
        {
            bool bRes = false;
            // One-side mode is checked first, so with both modes on, one Escape leaves only
            // one-side mode and a second leaves measure mode. Leaving goes through the same toggle
            // methods the buttons use.
            if (_OneSideMode != null)
            {
                OneSideModeButton();
                bRes = true;
            }
            else if (_MeshMeasureMode != null)
            {
                MeasureModeButton();
                bRes = true;
            }
            return bRes;
        }

        /// <summary>
        /// Stored on the manipulator even while it is disabled; ignored when there is no
        /// manipulator.
        /// </summary>
        public void MagneticModeChecked(bool bState)
        {
            if (_ObjectManipulator != null)
            {
                _ObjectManipulator.MagneticMode = bState;
            }
        }

        #endregion

        #region Work completed

        /// <summary>
        /// Brings read entities to the viewport unit. With matching units each non-reference entity
        /// is only regenerated; otherwise each is scaled toward millimetres and regenerated. Block
        /// references are left as they are. Returns -1 for a null array, else 0.
        /// </summary>
        private int CheckUnits(linearUnitsType entitiesUnit, ref Entity[] entities)
        {
            if (entities == null)
            {
                return -1;
            }

            double dTolerance = UserMode._dTolerance;
            if (entitiesUnit == vObjectSelectionViewport.CurrentBlock.Units)
            {
                for (int i = 0; i < entities.Count(); i++)
                {
                    if (entities[i].GetType().Name != "BlockReference")
                    {
                        entities[i].Regen(dTolerance);
                    }
                }
            }
            else
            {
                // Scale factor to millimeters, other units are kept as they are
                double dFactor = 1;
                // Example: an edge 2 units long read in inches becomes 2 × 25.4 = 50.8 after
                // scaling. A unit not listed, such as millimetres or unitless, keeps factor 1 and
                // is scaled by 1.
                if (entitiesUnit == linearUnitsType.Centimeters)
                {
                    dFactor = 10;
                }
                else if (entitiesUnit == linearUnitsType.Feet)
                {
                    dFactor = 304.8;
                }
                else if (entitiesUnit == linearUnitsType.Inches)
                {
                    dFactor = 25.4;
                }
                else if (entitiesUnit == linearUnitsType.Kilometers)
                {
                    dFactor = 1000000;
                }
                else if (entitiesUnit == linearUnitsType.Meters)
                {
                    dFactor = 1000;
                }
                else if (entitiesUnit == linearUnitsType.Miles)
                {
                    dFactor = 1609340;
                }

                // One scaling transformation is reused for every entity; the viewport block's own
                // unit is not changed here.
                Scaling scaling = new Scaling(dFactor);
                for (int i = 0; i < entities.Count(); i++)
                {
                    if (entities[i].GetType().Name != "BlockReference")
                    {
                        entities[i].TransformBy(scaling);
                        entities[i].Regen(dTolerance);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Installs the blocks produced by an AIWorkUnit: either they replace all blocks, or, when
        /// the viewport already shows block references, they are appended; then it decides whether
        /// the blocks are recolored.
        /// </summary>
        private void WorkCompletedAI(BlockKeyedCollection lNewBlocks)
        {
            bool bColorsFromFile = false;
            AIManager.CheckOutputFileNames();

            // The color survey runs only with colorization on; with it off, bColorsFromFile stays
            // false and SetBlockColorization is still called below, with false.
            if (_bBlockColorization)
            {
                // Check if the file already has enough colors to keep them
                List<Color> lColors = new List<Color>();
                // Counts every non-reference entity in all new blocks, how many of them are
                // surfaces (a type name containing Surface, or a Brep with exactly one face), and
                // the distinct colors bright enough to count.
                int iNbEntities = 0;
                int iNbSurfaces = 0;
                for (int i = 0; i < lNewBlocks.Count; i++)
                {
                    foreach (Entity ent in lNewBlocks[i].Entities)
                    {
                        if (!ent.GetType().Name.Equals("BlockReference"))
                        {
                            if (ent.GetType().Name.Contains("Surface"))
                            {
                                iNbSurfaces++;
                            }
                            else if (ent.GetType().Name == "Brep")
                            {
                                Brep brep = ent as Brep;
                                if (brep.Faces != null && brep.Faces.Count() == 1)
                                {
                                    iNbSurfaces++;
                                }
                            }
                            if (!lColors.Contains(ent.Color))
                            {
                                // A color counts only when R+G+B exceeds 127: (50,50,50), summing
                                // to 150, is counted; (0,0,120), summing to 120, is not.
                                if (ent.Color.R + ent.Color.G + ent.Color.B > 127)
                                {
                                    lColors.Add(ent.Color);
                                }
                            }
                            iNbEntities++;
                        }
                    }
                }
                // File colors are kept when more than half the entities bring distinct counted
                // colors, or more than half are surfaces. Example: 10 entities with 6 distinct
                // bright colors gives 6 > 5, so file colors stay; 5 colors and 5 surfaces gives
                // neither, so colorization is applied.
                bColorsFromFile = (lColors.Count > 0.5 * iNbEntities) || (iNbSurfaces > 0.5 * iNbEntities);
            }

            // Appending is chosen when the viewport's first entity is a block reference; any other
            // content, including an empty viewport, is replaced by the new collection.
            bool bAppend = vObjectSelectionViewport.Entities.Count > 0 && vObjectSelectionViewport.Entities[0].GetType().Name == "BlockReference";
            if (bAppend)
            {
                if (lNewBlocks.Count > 0 && lNewBlocks[0].Entities.Count > 0)
                {
                    // Index 0 is treated as the root block: its entities are moved into the
                    // existing root block, while blocks from index 1 on are added as named blocks.
                    for (int i = 1; i < lNewBlocks.Count(); i++)
                    {
                        if (vObjectSelectionViewport.Blocks.Contains(lNewBlocks[i].Name))
                        {
                            // A clashing name is changed to name#iBase with the number
                            // GetUnusedBlockName finds, for example Bracket becomes Bracket#1;
                            // iBase left at 0 keeps the name. The rename is applied across the
                            // whole lNewBlocks collection.
                            int iBase = 0;
                            GeometryUtils.GetUnusedBlockName(null, lNewBlocks[i].Name, ref iBase, vObjectSelectionViewport.Blocks, "#");
                            string sNewBlockName = (iBase == 0) ? lNewBlocks[i].Name : lNewBlocks[i].Name + "#" + iBase;
                            GeometryUtils.ChangeBlockName(lNewBlocks[i].Name, sNewBlockName, ref lNewBlocks);
                        }
                        vObjectSelectionViewport.Blocks.Add(lNewBlocks[i]);
                    }
                    vObjectSelectionViewport.RootBlock.Entities.AddRange(lNewBlocks[0].Entities);
                }
            }
            else
            {
                vObjectSelectionViewport.Blocks = lNewBlocks;
            }

            // Colorization is applied unless it is on and the file colors were judged worth
            // keeping; with colorization off the call is always made, with false.
            if (!bColorsFromFile || !_bBlockColorization)
            {
                GeometryUtils.SetBlockColorization(vObjectSelectionViewport, _bBlockColorization);
            }

            // Only the append path regenerates the viewport entities here, after the new entities
            // were added to the root block.
            if (bAppend)
            {
                vObjectSelectionViewport.Entities.Regen((RegenOptions)null);
            }
        }

        /// <summary>
        /// Completion handler for this viewport. A reader unit either puts its geometry on screen
        /// directly (Import3DOnly) or starts an AIWorkUnit, whose own completion returns here to
        /// install blocks; the queued-editing step and the final view update then run for whichever
        /// unit just finished.
        /// </summary>
        private void WorkCompleted(object sender, WorkCompletedEventArgs e)
        {
            // Reset on every completion, whatever the unit type.
            _iNbConversionExecuted = 0;
            bool bFileLoaded = false;
            bool bUpdateView = false;
            bool bLongTimeFileLoading = false;
            // Most branches compare exact class names, so a subclass with another name falls
            // through to the last branch; only Regeneration uses a type test.
            string sWorkUnitName = e.WorkUnit.GetType().Name;

            if (sWorkUnitName == "AIWorkUnit")
            {
                AIWorkUnit aiWorkUnit = e.WorkUnit as AIWorkUnit;
                WorkCompletedAI(aiWorkUnit.NewBlocks);
                // Part-only display is turned off after a new load, and the host is told through
                // the event.
                DisplaySelectedEntityOnlyChanged(new BoolEventArgs(false));
                bFileLoaded = true;
                // A load counts as long when the setting is on and the AI step took over 10000 ms;
                // WorkFinished then prepares and runs an automatic save.
                bLongTimeFileLoading = SettingsManager.CreateQLUAtLoadingOfBigFiles && aiWorkUnit.GetProcessingTimeInMilliseconds() > 10000;
            }
            else if (e.WorkUnit is Regeneration)
            {
                // Regeneration only refreshes the bounding box and refits; it never sets
                // bFileLoaded, so part detection is not rebuilt for it.
                vObjectSelectionViewport.UpdateBoundingBox();
                vObjectSelectionViewport.ZoomFit();
                vObjectSelectionViewport.Invalidate();
            }
            else if (sWorkUnitName == "ReadSTEP" || sWorkUnitName == "ReadIGES" || sWorkUnitName == "ReadAutodesk" || sWorkUnitName == "ReadSTL" || sWorkUnitName == "Generative")
            {
                AIWorkUnit aiWorkUnit = null;
                if (sWorkUnitName == "ReadSTEP")
                {
                    ReadSTEP stp = e.WorkUnit as ReadSTEP;
                    // In Import3DOnly mode the STEP scene is added as read, asynchronously, with
                    // shadows, silhouettes and reflections switched off first; otherwise the
                    // entities and blocks go to AI processing.
                    if (UserMode.EImport3DMode == ModeType.Import3DOnly)
                    {
                        RegenOptions regenOptions = new RegenOptions();
                        regenOptions.Async = true;
                        vObjectSelectionViewport.Shaded.ShadowMode = shadowType.None;
                        vObjectSelectionViewport.Rendered.ShadowMode = shadowType.None;
                        vObjectSelectionViewport.Rendered.SilhouettesDrawingMode = silhouettesDrawingType.Never;
                        vObjectSelectionViewport.Rendered.PlanarReflections = false;
                        stp.AddToScene(vObjectSelectionViewport, regenOptions);
                    }
                    else
                    {
                        // With the STEP unit check on, the unit stored in
                        // CustomReadSTEP._StepFileUnits is preferred over the reader's own, unless
                        // it is Unitless; Import3DFile calls GetUnitFromSTEPFile under the same
                        // setting before starting the reader.
                        linearUnitsType units = (SettingsManager.UseSTEPFileCheckUnits && CustomReadSTEP._StepFileUnits != linearUnitsType.Unitless) ? CustomReadSTEP._StepFileUnits : stp.Units;
                        aiWorkUnit = new AIWorkUnit(vObjectSelectionViewport, units, stp.Entities, stp.Blocks, true);
                    }
                }
                else if (sWorkUnitName == "ReadIGES")
                {
                    ReadIGES igs = e.WorkUnit as ReadIGES;
                    if (UserMode.EImport3DMode == ModeType.Import3DOnly)
                    {
                        igs.AddToScene(vObjectSelectionViewport);
                    }
                    else
                    {
                        aiWorkUnit = new AIWorkUnit(vObjectSelectionViewport, igs.Units, igs.Entities, igs.Blocks, true);
                    }
                }
                else if (sWorkUnitName == "ReadAutodesk")
                {
                    ReadAutodesk dwg = e.WorkUnit as ReadAutodesk;
                    if (UserMode.EImport3DMode == ModeType.Import3DOnly)
                    {
                        dwg.AddToScene(vObjectSelectionViewport);
                    }
                    else
                    {
                        aiWorkUnit = new AIWorkUnit(vObjectSelectionViewport, dwg.Units, dwg.Entities, dwg.Blocks, true);
                    }
                }
                else if (sWorkUnitName == "ReadSTL")
                {
                    ReadSTL stl = e.WorkUnit as ReadSTL;
                    if (UserMode.EImport3DMode == ModeType.Import3DOnly)
                    {
                        stl.AddToScene(vObjectSelectionViewport);
                    }
                    else
                    {
                        // STL supplies no blocks here, so the viewport-wide unit and an empty
                        // block collection are used.
                        aiWorkUnit = new AIWorkUnit(vObjectSelectionViewport, ViewportManager.Units, stl.Entities, new BlockKeyedCollection(), true);
                    }
                }
                else if (sWorkUnitName == "Generative")
                {
                    Generative gen = e.WorkUnit as Generative;
                    if (UserMode.EImport3DMode == ModeType.Import3DOnly)
                    {
                        vObjectSelectionViewport.Entities.AddRange(gen.Entities);
                        if (gen.Blocks.Count > 0)
                        {
                            // The first generated block is made the root block before the
                            // collection is installed on the viewport.
                            gen.Blocks.SetRootBlock(gen.Blocks[0].Name);
                            vObjectSelectionViewport.Blocks = gen.Blocks;
                        }
                        vObjectSelectionViewport.CurrentBlock.Units = ViewportManager.Units;
                    }
                    else
                    {
                        aiWorkUnit = new AIWorkUnit(vObjectSelectionViewport, gen.Units, gen.Entities.ToArray(), gen.Blocks, true);
                    }

                    // Landmark entities are added in both modes, always on the gen_landmark layer,
                    // which is created the first time it is needed.
                    if (gen.LandMarkEntities.Count > 0)
                    {
                        if (!vObjectSelectionViewport.Layers.Contains("gen_landmark"))
                        {
                            vObjectSelectionViewport.Layers.Add("gen_landmark");
                        }
                        vObjectSelectionViewport.Entities.AddRange(gen.LandMarkEntities, "gen_landmark");
                    }
                }

                // Import3DOnly loads are finished at this point and switch the selection view to
                // basic mode, forced by the argument 1; other loads continue with the AIWorkUnit
                // just built.
                if (UserMode.EImport3DMode == ModeType.Import3DOnly)
                {
                    bFileLoaded = true;
                    OSDisplayModeButton(1);
                }
                else if (aiWorkUnit != null)
                {
                    ViewportManager.StartWork(vObjectSelectionViewport, aiWorkUnit);
                }
                else if (e.WorkUnit.Log != null && !UserMode.BatchModeIsRunning)
                {
                    // The reader's log is shown only when no AI step was started and batch mode is
                    // not running, so a batch run never stops on this modal box.
                    MessageBox.Show(e.WorkUnit.Log, LocalizationResources.Warning, MessageBoxButtons.OK);
                }
            }
            else
            {
                if (sWorkUnitName == "GetSceneVertices")
                {
                    GetSceneVertices sceneVertices = e.WorkUnit as GetSceneVertices;
                    if (_MeshMeasureMode != null)
                    {
                        // Measure mode's vertex and surface lists are replaced, not merged, with
                        // the gathered scene data; a null vertex list leaves the vertex list
                        // empty.
                        _MeshMeasureMode._lSceneVertices.Clear();
                        if (sceneVertices._lSceneVertices != null)
                        {
                            foreach (RefVertex vertex in sceneVertices._lSceneVertices)
                            {
                                _MeshMeasureMode._lSceneVertices.Add(vertex);
                            }
                        }
                        _MeshMeasureMode._lSceneSurfaces.Clear();
                        _MeshMeasureMode._lSceneSurfaces.AddRange(sceneVertices._lSceneSurfaces);
                    }
                }
                else if (sWorkUnitName == "GetSceneSurfaces")
                {
                    GetSceneSurfaces sceneSurfaces = e.WorkUnit as GetSceneSurfaces;
                    // Protective-film mode takes the surfaces only while its list is still empty;
                    // otherwise, or without film mode, one-side mode receives them. Both get the
                    // sheet thickness, and the original block name only when one was found.
                    if (_protectiveFilmMode != null && _protectiveFilmMode._lSceneSurfaces.Count == 0)
                    {
                        if (sceneSurfaces._sSelectedBlockName != null)
                        {
                            _protectiveFilmMode._sOrigBlockName = sceneSurfaces._sSelectedBlockName;
                        }
                        _protectiveFilmMode._dSheetThickness = sceneSurfaces._dSheetThickness;
                        _protectiveFilmMode.SetSceneSurfaces(sceneSurfaces._lSceneSurfaces);
                    }
                    else if (_OneSideMode != null)
                    {
                        _OneSideMode._dSheetThickness = sceneSurfaces._dSheetThickness;
                        _OneSideMode.SetSceneSurfaces(sceneSurfaces._lSceneSurfaces);
                        if (sceneSurfaces._sSelectedBlockName != null)
                        {
                            _OneSideMode._sOrigBlockName = sceneSurfaces._sSelectedBlockName;
                        }
                    }
                }
                else if (sWorkUnitName == "VectorizedViewPrint")
                {
                    // A vectorized print finishes by handing over to PrintLayout, which InitPrint
                    // set up beforehand.
                    PrintLayout.Process();
                }
                else if (sWorkUnitName == "EditObjects")
                {
                    // Marks the queued editing as done before StartProcessing below looks for the
                    // next one; edited geometry then counts as a new load, so part detection is
                    // rebuilt.
                    ProcessingQueue.FinishProcessing();
                    vObjectSelectionViewport.Entities.UpdateBoundingBox();
                    bFileLoaded = true;
                }
                else if (sWorkUnitName == "WeldingProcessSemiAuto" && _weldingMode != null)
                {
                    WeldingProcessSemiAuto weldingProcess = e.WorkUnit as WeldingProcessSemiAuto;
                    // Passes the computed welding pairs to welding mode, only while that mode is
                    // active.
                    _weldingMode.WorkCompletedSemiAuto(weldingProcess._lwop);
                }
            }

            // Next queued editing, if any
            EditingType eNextEditing = ProcessingQueue.StartProcessing();
            // When an explode is queued next, the window is refreshed without the long-load
            // handling and a new EditObjects unit is started; its completion returns to this
            // handler, which is why the bFileLoaded branch is skipped in this pass.
            if (eNextEditing == EditingType.Explode)
            {
                WorkFinished(false);
                EditObjects work = new EditObjects(vObjectSelectionViewport, this, eNextEditing, EntityLevelType.Block);
                ViewportManager.StartWork(vObjectSelectionViewport, work);
            }
            else if (bFileLoaded)
            {
                WorkFinished(bLongTimeFileLoading);
                bUpdateView = true;
                // Cleared only after WorkFinished has rebuilt part detection, so that rebuild
                // still skips the main combo-box update while the flag is set.
                if (SettingsManager._eLufMode == LufMode.LTRDesignQuotationMode
                    || SettingsManager._eLufMode == LufMode.LTRQuotationList
                    || SettingsManager._eLufMode == LufMode.LTRQuotationAllList)
                {
                    UserMode.IsLoadingQuotationPreviousOrNextFile = false;
                }
                // With exactly two blocks in the viewport, the last one's name is selected in part
                // detection.
                if (vObjectSelectionViewport.Blocks.Count == 2 && ObjectSelection._PartDetection != null)
                {
                    ObjectSelection.SelectItemPartDetect(vObjectSelectionViewport.Blocks.Last().Name);
                }
            }

            if (bUpdateView)
            {
                // Every finished load leaves the viewport in dynamic pick selection with a
                // 10-pixel pick box, refitted, with near and far planes adapted to the new scene
                // and the selection bounding box cleared.
                vObjectSelectionViewport.PickBoxSize = 10;
                vObjectSelectionViewport.ActionMode = actionType.SelectVisibleByPickDynamic;
                vObjectSelectionViewport.ZoomFit();
                vObjectSelectionViewport.AdjustNearAndFarPlanes();
                vObjectSelectionViewport.Invalidate();
                ObjectSelection.UpdateSelectionBoundingBox(null, null);
            }
        }

        /// <summary>
        /// Post-load sequence: enable the tabs, rebuild the selection window and part detection,
        /// render features, then handle the quotation check, auto-save, quotation pictures, batch
        /// steps and design exit in that order. Called by WorkCompleted and OSDisplayModeButton.
        /// </summary>
        private void WorkFinished(bool bLongTimeFileLoading = false)
        {
            InitWindow();
            InitObjectSelectionWindow(true);
            ViewportManager.RenderFeatures(vObjectSelectionViewport);

            // For quotation runs over more than one file, from the second file on (index above 0),
            // any detected part with non-empty SheetInformations pauses the quotation and shows a
            // warning.
            if (ObjectSelection._PartDetection != null
                && QuotationMode._lFileNames != null
                && QuotationMode._lFileNames.Count > 1
                && QuotationMode._iCurrentFileIndex > 0)
            {
                bool bUnknownSheetThickness = false;
                foreach (PartDetectionTreeItem pdti in ObjectSelection._PartDetection._lPartDetectionRoot)
                {
                    if (!String.IsNullOrEmpty(pdti.SheetInformations))
                    {
                        bUnknownSheetThickness = true;
                        break;
                    }
                }
                if (bUnknownSheetThickness)
                {
                    QuotationMode.Pause(true);
                    MessageBox.Show(LocalizationResources.UnknownSheetThickness02, LocalizationResources.UnknownSheetThickness01, MessageBoxButtons.OK);
                }
            }

            // A long load prepares the automatic save and runs it right away.
            if (bLongTimeFileLoading)
            {
                AutoQLUSaveManger.Init();
                AutoQLUSaveManger.AutoSave();
            }

            // In quotation mode the EMF picture is made and the batch moves to the next file or
            // exits; in quotation-list mode only the picture is made; basic display mode on its
            // own does neither.
            if (SettingsManager.OSDisplayMode == ObjectSelectionDisplayMode.Basic
                || SettingsManager._eLufMode == LufMode.LTRQuotationMode
                || SettingsManager._eLufMode == LufMode.LTRQuotationList)
            {
                if (SettingsManager._eLufMode == LufMode.LTRQuotationMode)
                {
                    QuotationMode.CreateEMFFile();
                    BatchMode.NextFileOrExit();
                }
                else if (SettingsManager._eLufMode == LufMode.LTRQuotationList)
                {
                    QuotationMode.CreateEMFFile();
                }
            }

            // Batch processing continues from here in every batch mode except single-file
            // quotation, which already moved on above.
            if (UserMode.BatchModeIsRunning && SettingsManager._eLufMode != LufMode.LTRQuotationMode)
            {
                BatchMode.Process(this);
            }

            if (!UserMode.BatchModeIsRunning)
            {
                // Batch-block mode steps to the next block and returns, skipping the design-exit
                // check below.
                if (SettingsManager._eLufMode == LufMode.LTRBatchBlockMode)
                {
                    BatchMode.NextBlock();
                    return;
                }
                if (SettingsManager._eLufMode == LufMode.LTRDesignQuotationMode
                    || SettingsManager._eLufMode == LufMode.LTRQuotationAllList)
                {
                    // Design-quotation and all-list modes close the design control once the load
                    // is done, when that control exists.
                    if (InteractionsWithGUI._UCFDesign != null)
                    {
                        InteractionsWithGUI._UCFDesign.ExitButton(this, InteractionsWithGUI._UCFDesign, null);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Launches the colorization.
        /// </summary>
        /// <param name="bEnable">if set to <c>true</c> [b enable].</param>
        public void LaunchColorization(bool bEnable)
        {
            // The property stores and persists the flag; the explicit call then recolors the
            // blocks already in the viewport.
            BlockColorization = bEnable;
            
            GeometryUtils.SetBlockColorization(vObjectSelectionViewport, BlockColorization);
        }

        /// <summary>
        /// Recursively colors entities. Each block reference descends into its block: a block
        /// holding any non-reference entity gets one new color for all its entities, while a block
        /// of references only passes Transparent down so each part below picks its own. Example: an
        /// assembly of two part references gives each part its own color, and a part's three faces
        /// share one.
        /// </summary>
        private void updateColor(ref List<Entity> lEntities, ref BlockKeyedCollection lNewBlocks, Color newColor)
        {
            for (int i = 0; i < lEntities.Count(); i++)
            {
                if (lEntities[i].GetType().Name == "BlockReference")
                {
                    BlockReference br = lEntities[i] as BlockReference;
                    devDept.Eyeshot.Block lBlock = lNewBlocks[br.BlockName];
                    bool bContainsEntity = false;
                    // vérifier que le block contient bien autre chose que des blockReferences
                    foreach (Entity ent in lBlock.Entities)
                    {
                        if (ent.GetType().Name != "BlockReference")
                        {
                            bContainsEntity = true;
                            break;
                        }
                    }
                    List<Entity> lEntitiesInBR = new List<Entity>();
                    lEntitiesInBR.AddRange(lBlock.Entities);
                    // With colorization off, LightCyan is used instead of an unused custom color,
                    // so every part ends up the same color.
                    updateColor(ref lEntitiesInBR, ref lNewBlocks, (bContainsEntity) ? ((BlockColorization) ? _customColor.GetUnsedColor() : Color.LightCyan) : Color.Transparent);
                }
                else
                {
                    lEntities[i].Color = (newColor == Color.Transparent) ? ((BlockColorization) ? _customColor.GetUnsedColor() : Color.LightCyan) : newColor;
                }
            }
        }

        /// <summary>
        /// Display size (dimension) of the model in a message box
        /// </summary>
        /// <param name="bVisible">if set to <c>true</c> [b visible].</param>
        public void ShowBoundingBox(bool bVisible)
        {
            // One selected item gives its own box, tagged with the first parent's block name;
            // several items give the box of the first item's parent reference; nothing selected
            // clears the box.
            List<Environment.SelectedItem> lSelectedItems = ObjectSelection.GetLastSelectedItems();
            if ((lSelectedItems != null) && (lSelectedItems.Count > 0))
            {
                if (lSelectedItems.Count == 1)
                {
                    Entity ent = lSelectedItems[0].Item as devDept.Eyeshot.Entities.Entity;
                    ObjectSelection.UpdateSelectionBoundingBox(ent, (lSelectedItems[0].Parents.Count > 0) ? lSelectedItems[0].Parents.First().BlockName : null);
                }
                else
                {
                    if (lSelectedItems[0].Parents.Count > 0)
                    {
                        ObjectSelection.UpdateSelectionBoundingBox(lSelectedItems[0].Parents.First(), null);
                    }
                    else
                    {
                        ObjectSelection.UpdateSelectionBoundingBox(null, null);
                    }
                }
            }
            else
            {
                ObjectSelection.UpdateSelectionBoundingBox(null, null);
            }
        }

        public void InitObjectSelectionWindow(bool bUpdateMainComboBoxes = true)
        {
            // A negative result means nothing could be set up; any other value counts as success.
            int iImported = ObjectSelection.Init(vObjectSelectionViewport);
            if (iImported > -1)
            {
                SetObjectSelectionVisibility(true);
                SetTViewAndTitleVisibility(true);
                OnObjectSelectionTreeChanged(ObjectSelection.Root);

                // Part detection is rebuilt over the viewport's blocks only in standard display
                // mode; basic mode keeps the previous part detection object.
                if (SettingsManager.OSDisplayMode == ObjectSelectionDisplayMode.Standard)
                {
                    statusBarArgs = new StatusBarEventArgs();
                    statusBarArgs.position = "";
                    if (SettingsManager._eLufMode == LufMode.LTRDesignQuotationMode
                        || SettingsManager._eLufMode == LufMode.LTRQuotationList
                        || SettingsManager._eLufMode == LufMode.LTRQuotationAllList
                        )
                    {
                        // In the three quotation modes, while a previous or next quotation file is
                        // loading, the combo-box update is switched off whatever the caller asked.
                        if(UserMode.IsLoadingQuotationPreviousOrNextFile)
                        {// On ne veut pas mettre à jour les ComboBox principales
                            bUpdateMainComboBoxes = false;
                        }
                    }
                    ObjectSelection._PartDetection = new PartDetection(vObjectSelectionViewport.Blocks, bUpdateMainComboBoxes);
                    ObjectSelection.OnPartDetectionChanged();

                    statusBarArgs.MessageName = "UserInfoObjectSelection0";

                    ButtonChanged("PartDetection", true);
                    UpdateStatusBar();

                    // With the setting on, the automatic save is prepared for each new detection;
                    // unlike WorkFinished, no save is run here.
                    if (SettingsManager.UseAutoSaveForDetection)
                    {
                        AutoQLUSaveManger.Init();
                    }
                }
            }
            else
            {
                // A failed init still gets a part detection object, built with the combo-box
                // update on.
                ObjectSelection._PartDetection = new PartDetection(vObjectSelectionViewport.Blocks, true);
            }
        }

        private string GetFileNameWithoutPath(string sFileName)
        {
            // Example: dir\part.stp gives part.stp. A backslash at index 0 is not stripped, since
            // only positions above 0 count.
            int iLast = sFileName.LastIndexOf("\\");
            if (iLast > 0)
            {
                return sFileName.Substring(iLast + 1);
            }
            return sFileName;
        }

        /// <summary>
        /// Flattens a block reference into a new block: the reference is exploded, nested
        /// references are processed the same way first, plain entities switch to layer colors, the
        /// pieces go into a block whose name is made unique against newBlocksRef, and ent is
        /// replaced by an identity reference to that block that keeps the old color.
        /// </summary>
        private void UpdateBlockReference(ref Entity ent, ref List<devDept.Eyeshot.Block> newBlocks, ref List<BlockReference> newBlocksRef)
        {
            BlockReference br = ent as BlockReference;
            if (br != null)
            {
                Entity[] lExploded = vObjectSelectionViewport.Entities.Explode(br, true, false);
                for (int i = 0; i < lExploded.Count(); i++)
                {
                    if (lExploded[i].GetType().Name == "BlockReference")
                    {
                        UpdateBlockReference(ref lExploded[i], ref newBlocks, ref newBlocksRef);
                    }
                    else
                    {
                        lExploded[i].ColorMethod = colorMethodType.byLayer;
                    }
                }

                string sBlockName = br.BlockName;
                int iBase = 0;
                GetUnusedBlockName(sBlockName, ref iBase, newBlocksRef);
                // Example: with Bolt and Bolt#1 already referenced in newBlocksRef, iBase ends at
                // 2 and the new block is named Bolt#2.
                sBlockName = (iBase == 0) ? sBlockName : sBlockName + "#" + iBase;

                devDept.Eyeshot.Block newBlock = new devDept.Eyeshot.Block(sBlockName);
                newBlock.Entities.AddRange(lExploded);
                newBlocks.Add(newBlock);

                Transformation identity = new Transformation();
                identity.Identity();
                BlockReference newBlockRef = new BlockReference(identity, sBlockName);
                newBlockRef.ColorMethod = colorMethodType.byLayer;
                newBlockRef.Color = br.Color;
                newBlocksRef.Add(newBlockRef);
                ent = newBlockRef;
            }
        }

        /// <summary>
        /// Finds the lowest free suffix from the given iBase upward: it tests the base name (iBase
        /// 0) or base#iBase against the references and recurses with iBase + 1 while that name is
        /// taken. Example: with Bolt and Bolt#1 taken and iBase 0, iBase ends at 2. Recursion depth
        /// equals the run of taken names.
        /// </summary>
        private void GetUnusedBlockName(string sNewBaseBlockName, ref int iBase, List<BlockReference> newBlocksRef)
        {
            bool bUsed = false;
            string sCandidateName = (iBase == 0) ? sNewBaseBlockName : sNewBaseBlockName + "#" + iBase;
            foreach (BlockReference br in newBlocksRef)
            {
                if (br.BlockName == sCandidateName)
                {
                    bUsed = true;
                    break;
                }
            }
            if (bUsed)
            {
                iBase = iBase + 1;
                GetUnusedBlockName(sNewBaseBlockName, ref iBase, newBlocksRef);
            }
        }

        public void Reinit()
        {
            // Clears the viewport and cancels the clipping plane, without restoring the camera,
            // clearing the tree or leaving any mode, unlike ResetViewport.
            vObjectSelectionViewport.Reset();
            vObjectSelectionViewport.Invalidate();
            ClipPlaneButton(true);
        }

        public bool ResetViewport()
        {
            // Full reset: empty scene, start-up camera, clipping off, empty tree root and a fresh
            // selection window.
            vObjectSelectionViewport.Reset();
            vObjectSelectionViewport.RestoreView(camera);
            ClipPlaneButton(true);
            ObjectSelection.Root = null;
            InitObjectSelectionWindow(true);

            // Each active mode is reset and then left through its toggle button, which sets its
            // field to null and updates the button state and the status bar.
            if (_MeshMeasureMode != null)
            {
                _MeshMeasureMode.ForceReset();
                MeasureModeButton();
            }
            if (_OneSideMode != null)
            {
                _OneSideMode.Reset();
                OneSideModeButton();
            }
            if (_protectiveFilmMode != null)
            {
                _protectiveFilmMode.Reset();
                ProtectiveFilmButton();
            }
            if (_weldingMode != null)
            {
                WeldingModeButton();
            }
            return true;
        }

        private void ProcessImport3D(List<CustomEntity> lSurfaces, bool bSearchFoldWithoutRadius = true)
        {
            // The conversion targets the design viewport taken from the shared layout; that view
            // is cleared and redrawn before the Import3DFile work unit is started on it.
            DesignViewport dvEngineeringWindow = ProcSurfaceObjectList.SingleViewportLayout as DesignViewport;
            _iNbConversionExecuted++;
            // The host is told that a fold process runs, and user mode enters its computing state,
            // before the work starts.
            SetFoldProcess(true);
            UserMode.OnComputingChanges(true);
            dvEngineeringWindow.Reset(true);
            dvEngineeringWindow.Invalidate();

            Import3DFile work = new Import3DFile(vObjectSelectionViewport, this, lSurfaces, bSearchFoldWithoutRadius);
            ViewportManager.StartWork(dvEngineeringWindow, work);
        }

        /// <summary>
        /// Delete the selected blocks (part detection or tree view mode)
        /// </summary>
        /// <returns>
        /// Always true
        /// </returns>
        public bool DeleteSelectedBlocks()
        {
            // Part-detection deletion is used only while a part detection exists and is enabled;
            // otherwise tree-view deletion runs.
            if (ObjectSelection._PartDetection != null && ObjectSelection._PartDetection._bEnable)
            {
                return DeleteSelectedBlocksPDV();
            }
            else
            {
                return DeleteSelectedBlocksTV();
            }
        }

        /// <summary>
        /// Delete the selected blocks (when object selection mode=part detection)
        /// </summary>
        /// <returns>
        /// Always true
        /// </returns>
        public bool DeleteSelectedBlocksPDV()
        {
            List<Environment.SelectedItem> lSelectedItems = ObjectSelection.GetLastSelectedItems();
            if ((lSelectedItems != null) && (lSelectedItems.Count > 0))
            {
                bool bIsWelding = false;
                // Only the first selected item decides: a block reference or brep on the welding
                // layer sends the whole selection to DeleteWelding, anything else to DeleteBlocks.
                if ((lSelectedItems[0].Item).GetType().Name == "BlockReference" || (lSelectedItems[0].Item).GetType().Name == "Brep")
                {
                    Entity ent = lSelectedItems[0].Item as devDept.Eyeshot.Entities.Entity;
                    bIsWelding = (ent.LayerName == ViewportManager._sWeldingLayerName);
                }
                if(bIsWelding)
                {
                    DeleteWelding();
                }
                else
                {
                    DeleteBlocks();
                }
            }
            
            return true;
        }

        /// <summary>
        /// Delete the selected blocks
        /// </summary>
        /// <returns>
        /// Always true
        /// </returns>
        private bool DeleteBlocks()
        {
            // For each item the block name comes from the reference itself or from an entity's
            // first parent reference; ObjectSelection.DeleteBlock then receives both the block
            // collection and the scene entities.
            string sBlockName = null;
            foreach (Environment.SelectedItem item in ObjectSelection.GetLastSelectedItems())
            {
                if (item.Item != null)
                {
                    if ((item.Item).GetType().Name == "BlockReference")
                    {
                        BlockReference br = item.Item as BlockReference;
                        sBlockName = br.BlockName;
                    }
                    else
                    {
                        if ((item.Parents != null) && (item.Parents.Count > 0))
                        {
                            if (item.Parents.First().GetType().Name == "BlockReference")
                            {
                                sBlockName = item.Parents.First().BlockName;
                            }
                        }
                    }
                    ObjectSelection.DeleteBlock(sBlockName, vObjectSelectionViewport.Blocks, vObjectSelectionViewport.Entities);
                }
            }
            // Raised once after all deletions, not per item, and before the viewport is redrawn.
            OnPartDetectionNextItemAferDeleteChanged();
            vObjectSelectionViewport.Invalidate();

            return true;
        }
        /// <summary>
        /// Delete the selected weldings
        /// </summary>
        /// <returns>
        /// Always true
        /// </returns>
        private bool DeleteWelding()
        {
            // Set when any welding part is removed; only then is the change auto-saved and part
            // detection's welding data updated.
            bool bmodif = false;
            foreach (Environment.SelectedItem item in ObjectSelection.GetLastSelectedItems())
            {
                if (item.Item != null
                    && (item.Item).GetType().Name == "BlockReference")
                {
                    // A selected welding block reference removes the first welding pair whose
                    // welding block name matches its block name: every part of that pair is taken
                    // out of the viewport, and the pair out of AIManager.
                    BlockReference br = item.Item as BlockReference;
                    if(br.LayerName == ViewportManager._sWeldingLayerName)
                    {
                        WeldingObjectsPair  wopToRemove = null;
                        foreach (WeldingObjectsPair wop in AIManager.Welding)
                        {
                            int id = -1;
                            for (int i = 0; i < wop.WeldingParts.Count; i++)
                            {
                                if(br.BlockName
                                    == wop.GetWeldingBlockName()
                                    )
                                {
                                    id = i;
                                    break;
                                }
                            }
                            if(id > -1)
                            {
                                // This part is removed from viewport
                                foreach (Brep brepWP in wop.WeldingParts)
                                {
                                    ViewportManager.RemoveInViewport(brepWP, br.BlockName, vObjectSelectionViewport);
                                }
                                wopToRemove = wop;

                                bmodif = true;
                                break;
                            }
                        }
                        // The pair is removed from AIManager only after the foreach over
                        // AIManager.Welding has ended, outside that enumeration.
                        if(wopToRemove != null)
                        {
                            // This part is also removed from welding dico, this is the same part
                            AIManager.RemoveWelding(wopToRemove);
                        }
                    }
                }
                else if (item.Item != null
                    && (item.Item).GetType().Name == "Brep")
                {
                    Brep brep = item.Item as Brep;
                    if (brep.LayerName == ViewportManager._sWeldingLayerName)
                    {
                        WeldingObjectsPair wopToRemove = null;
                        foreach (WeldingObjectsPair wop in AIManager.Welding)
                        {
                            int id = -1;
                            for (int i = 0; i < wop.WeldingParts.Count; i++)
                            {
                                Brep wpart = wop.WeldingParts[i];
                                if (brep == wpart)
                                {
                                    id = i;
                                    break;
                                }
                            }
                            if (id > -1)
                            {
                                // With the delete-all-chain setting, the whole pair goes, as for a
                                // block reference, and welding mode's selection is reset;
                                // otherwise only the clicked part is removed from the viewport and
                                // RemoveAt(id) drops the entries at the same index from both the
                                // part and curve lists.
                                if(SettingsManager.QuotationWeldingDeleteAllChain)
                                {
                                    // Remove all weldings
                                    string sBlockName = wop.GetWeldingBlockName();
                                    foreach (Brep wopB in wop.WeldingParts)
                                    {
                                        ViewportManager.RemoveInViewport(wopB, sBlockName, vObjectSelectionViewport);
                                    }
                                    wopToRemove = wop;
                                    if(_weldingMode != null)
                                    {
                                        _weldingMode.ResetSelection();
                                    }
                                }
                                else
                                {
                                    // remove only current
                                    Brep weldingPart = wop.WeldingParts[id];

                                    // This part is removed from viewport
                                    ViewportManager.RemoveInViewport(weldingPart, wop.GetWeldingBlockName(), vObjectSelectionViewport);
                                    wop.WeldingParts.RemoveAt(id);
                                    wop.WeldingCurves.RemoveAt(id);
                                    // A pair whose last curve is gone is removed as a whole.
                                    // Example: a pair of three parts loses one part per deletion
                                    // and disappears on the third.
                                    if (wop.WeldingCurves.Count == 0)
                                    {
                                        wopToRemove = wop;
                                    }
                                }
                                bmodif = true;
                                break;
                            }
                        }
                        if (wopToRemove != null)
                        {
                            // This part is also removed from welding dico, this is the same part
                            AIManager.RemoveWelding(wopToRemove);
                        }
                    }
                }
            }
            // Runs only when something was removed: auto-save first, then part detection's welding
            // update, then a redraw.
            if(bmodif)
            {
                UnfoldFileFormat.AutoQLUSaveManger.AutoSave();
                ObjectSelection._PartDetection.UpdateWelding(vObjectSelectionViewport);

                vObjectSelectionViewport.Invalidate();
            }
            return true;
        }

        /// <summary>
        /// Delete the selected blocks (when object selection mode=Tree View)
        /// </summary>
        /// <returns>
        /// Always true
        /// </returns>
        public bool DeleteSelectedBlocksTV()
        {
            // Tree-view deletion: a selected reference removes its whole block by name from the
            // collection, while a selected entity is removed only from its first parent's block.
            foreach (Environment.SelectedItem item in ObjectSelection.GetLastSelectedItems())
            {
                if (item.Item != null)
                {
                    if ((item.Item).GetType().Name == "BlockReference")
                    {
                        vObjectSelectionViewport.Blocks.Remove(((BlockReference)item.Item).BlockName);
                    }
                    else
                    {
                        if ((item.Parents != null) && (item.Parents.Count() > 0))
                        {
                            if (item.Parents.First().GetType().Name == "BlockReference")
                            {
                                devDept.Eyeshot.Block b = (vObjectSelectionViewport.Blocks[item.Parents.First().BlockName]);
                                b.Entities.Remove(item.Item as Entity);
                            }
                        }
                    }
                }
            }
            // When a next tree item exists, the window is rebuilt and that item is selected again
            // by title and by entity, and the tree is refreshed; with none, the window is only
            // rebuilt.
            TreeItem ti = ObjectSelection.GetNextItemTV();
            if (ti != null)
            {
                InitObjectSelectionWindow();
                List<string> lTitles = new List<string>();
                lTitles.Add(ti.Title);
                ObjectSelection.SelectItems(ObjectSelection.Root, lTitles);
                ObjectSelection.SelectEntity(ti);
                OnObjectSelectionTreeChanged(ObjectSelection.Root);
            }
            else
            {
                InitObjectSelectionWindow();
            }
            vObjectSelectionViewport.Invalidate();

            return true;
        }

        public int SetDisplaySelectedEntityOnly(bool bState)
        {
            // Stores the flag shared through ViewportManager, then recomputes block visibility;
            // always returns 0.
            ViewportManager.DisplaySelectedEntityOnly = bState;
            DisplayBlocks();
            return 0;
        }

        public int SetDisplaySelectedProductOnly(bool bState)
        {
            ViewportManager.DisplaySelectedProductOnly = bState;
            DisplayBlocks();
            return 0;
        }

        /// <summary>
        /// Recomputes the visibility of every block reference from the selection and the two
        /// display flags, with product mode winning when both are set, then refreshes the selection
        /// bounding box and measure mode. Returns 1 for an empty scene, else 0.
        /// </summary>
        public int DisplayBlocks()
        {
            if (vObjectSelectionViewport.Entities.Count() == 0)
            {
                return 1;
            }

            List<string> lSelectedBlockNames = new List<string>();

            // Product mode shows the selected parts plus every detected part sharing their model
            // designation, and also their type when any selected part had a type.
            if (ViewportManager.DisplaySelectedProductOnly
                && (ObjectSelection.GetLastSelectedItems() != null) && (ObjectSelection.GetLastSelectedItems().Count > 0))
            {
                // add all block with name = selected elements
                List<Environment.SelectedItem> lst = (ObjectSelection._PartDetection != null && ObjectSelection._PartDetection._bEnable)?
                    new List<Environment.SelectedItem>{ObjectSelection.GetLastSelectedItems().First()}:
                    ObjectSelection.GetLastSelectedItems();

                // With part detection enabled, only the first selected item is used; otherwise
                // every selected item.
                foreach (Environment.SelectedItem item in lst)
                {
                    if (item.Item != null)
                    {
                        if ((item.Item).GetType().Name == "BlockReference")
                        {
                            // Names are reduced with StringProcess.GetBase before matching; the
                            // prefix test further down then also matches their # variants.
                            lSelectedBlockNames.Add(StringProcess.GetBase(((BlockReference)item.Item).BlockName));
                        }
                        else
                        {
                            if ((item.Parents != null) && (item.Parents.Count > 0))
                            {
                                lSelectedBlockNames.Add(StringProcess.GetBase(item.Parents.First().BlockName));
                            }
                        }
                    }
                }
                if (ObjectSelection._PartDetection != null)
                {
                    List<string> lSelectedModels = new List<string>();
                    List<string> lSelectedTypes = new List<string>();
                    foreach (PartDetectionTreeItem pdti in ObjectSelection._PartDetection._lPartDetectionRoot)
                    {
                        if (lSelectedBlockNames.Contains(pdti.PartName))
                        {
                            if (pdti.SelectedModel != null)
                            {
                                lSelectedModels.Add(pdti.SelectedModel.Designation);
                                if (pdti.SelectedType != null)
                                {
                                    lSelectedTypes.Add(pdti.SelectedType.Type);
                                }
                            }
                        }
                    }

                    foreach (PartDetectionTreeItem pdti in ObjectSelection._PartDetection._lPartDetectionRoot)
                    {
                        if (!lSelectedBlockNames.Contains(pdti.PartName) && pdti.SelectedModel != null && lSelectedModels.Contains(pdti.SelectedModel.Designation))
                        {
                            // Example: selecting a part of model M with type T also shows every
                            // other part of model M and type T; if no selected part had a type,
                            // every part of model M is shown.
                            if (lSelectedTypes.Count == 0)
                                lSelectedBlockNames.Add(pdti.PartName);
                            else
                            {
                                if (lSelectedTypes.Count > 0 && pdti.SelectedType != null && lSelectedTypes.Contains(pdti.SelectedType.Type))
                                    lSelectedBlockNames.Add(pdti.PartName);
                            }
                        }
                    }
                }

                for (int i = 0; i < vObjectSelectionViewport.Blocks.Count; i++)
                {
                    foreach (Entity e in vObjectSelectionViewport.Blocks[i].Entities)
                    {
                        if ((e).GetType().Name == "BlockReference")
                        {
                            BlockReference br = e as BlockReference;

                            // References to blocks whose first entity is itself a reference stay
                            // visible, so visibility is decided at the leaf references below them.
                            if ((vObjectSelectionViewport.Blocks[br.BlockName].Entities.Count > 0) && ((vObjectSelectionViewport.Blocks[br.BlockName].Entities[0]).GetType().Name == "BlockReference"))
                            {
                                // if is block reference, visibility = true
                                e.Visible = true;
                            }
                            else
                            {
                                // check if block name start or same to selectedBlockName
                                bool bInSelectedBlockNames = false;
                                foreach (string item in lSelectedBlockNames)
                                {
                                    // Matches the exact name or the name followed by #: Part shows
                                    // Part and Part#2, but not Part2.
                                    if (br.BlockName == item || br.BlockName.StartsWith(item + "#"))
                                    {
                                        bInSelectedBlockNames = true;
                                    }
                                }
                                e.Visible = bInSelectedBlockNames;
                            }
                        }
                    }
                }
            }
            else if (ViewportManager.DisplaySelectedEntityOnly
                && (ObjectSelection.GetLastSelectedItems() != null) && (ObjectSelection.GetLastSelectedItems().Count > 0))
            {
                // Entity mode shows the selected block plus the names MathUtils.GetParents returns
                // for it, and hides every other block reference.
                List<Environment.SelectedItem> lst = (ObjectSelection._PartDetection != null && ObjectSelection._PartDetection._bEnable) ?
                    new List<Environment.SelectedItem> { ObjectSelection.GetLastSelectedItems().First() } :
                    ObjectSelection.GetLastSelectedItems();
                foreach (Environment.SelectedItem item in lst)
                {
                    if (item.Item != null)
                    {
                        BlockReference brRef = null;
                        if ((item.Item).GetType().Name == "BlockReference")
                        {
                            brRef = item.Item as BlockReference;
                        }
                        else
                        {
                            if ((item.Parents != null) && (item.Parents.Count > 0))
                            {
                                brRef = item.Parents.First();
                            }
                        }

                        if (brRef != null)
                        {
                            string sCandidateName = StringProcess.GetBase(brRef.BlockName);
                            // The base name is used when a block of that name exists; otherwise
                            // the reference's full block name.
                            string sBlockRefName = (this.vObjectSelectionViewport.Blocks.Contains(sCandidateName)) ? sCandidateName : brRef.BlockName;
                            lSelectedBlockNames = MathUtils.GetParents(sBlockRefName, vObjectSelectionViewport.Entities.ToArray(), vObjectSelectionViewport.Blocks);
                            lSelectedBlockNames.Add(sBlockRefName);
                        }
                    }
                }

                for (int i = 0; i < vObjectSelectionViewport.Blocks.Count; i++)
                {
                    foreach (Entity e in vObjectSelectionViewport.Blocks[i].Entities)
                    {
                        if ((e).GetType().Name == "BlockReference")
                        {
                            BlockReference br = e as BlockReference;

                            if (lSelectedBlockNames.Contains(br.BlockName))
                            {
                                e.Visible = true;
                                // Each name is removed once matched, so only the first reference
                                // to a block met in this walk is shown; a later reference to the
                                // same block stays hidden.
                                lSelectedBlockNames.Remove(br.BlockName);
                            }
                            else
                            {
                                e.Visible = false;
                            }
                        }
                    }
                }
            }
            else
            {
                // With no filter active, or nothing selected, every block reference is shown.
                for (int i = 0; i < vObjectSelectionViewport.Blocks.Count; i++)
                {
                    foreach (Entity e in vObjectSelectionViewport.Blocks[i].Entities)
                    {
                        if ((e).GetType().Name == "BlockReference")
                        {
                            e.Visible = true;
                        }
                    }
                }
            }
            // With part detection enabled, the bounding box follows the first selected item: for a
            // reference, the first entity of its block, preferring the base name as above; for any
            // other entity, the entity with its parent's block name; with nothing selected the box
            // is cleared.
            if (ObjectSelection._PartDetection != null && ObjectSelection._PartDetection._bEnable)
            {
                List<Environment.SelectedItem> lSelectedItems = ObjectSelection.GetLastSelectedItems();
                if ((lSelectedItems != null) && (lSelectedItems.Count > 0))
                {
                    Entity ent = lSelectedItems[0].Item as devDept.Eyeshot.Entities.Entity;
                    if (ent != null && ent.GetType().Name == "BlockReference")
                    {
                        BlockReference br = (BlockReference)ent;
                        string sBaseCandidateName = StringProcess.GetBase(br.BlockName);
                        string sBlockName = (this.vObjectSelectionViewport.Blocks.Contains(sBaseCandidateName)) ? sBaseCandidateName : br.BlockName;
                        if (vObjectSelectionViewport.Blocks[sBlockName].Entities.Count > 0)
                        {
                            ObjectSelection.UpdateSelectionBoundingBox(vObjectSelectionViewport.Blocks[sBlockName].Entities[0], sBlockName);
                        }
                    }
                    else
                    {
                        ObjectSelection.UpdateSelectionBoundingBox(ent, (lSelectedItems[0].Parents.Count > 0) ? lSelectedItems[0].Parents.First().BlockName : null);
                    }
                }
                else
                {
                    ObjectSelection.UpdateSelectionBoundingBox(null, null);
                }
            }

            // Measure mode is rebuilt as a fresh instance when more than one block name ended up
            // in the list and the viewport is not busy.
            if (_MeshMeasureMode != null && !vObjectSelectionViewport.IsBusy && lSelectedBlockNames.Count > 1)
            {
                _MeshMeasureMode.Reset();
                _MeshMeasureMode = new MeshMeasureMode(vObjectSelectionViewport, UnfoldSettings.SettingsManager.MeshMeasureOSKeep, ViewportManager.DisplaySelectedEntityOnly);
            }

            // Filtered views are refitted to what stays visible, except in one-side mode, which
            // keeps its camera.
            if (ViewportManager.DisplaySelectedEntityOnly || ViewportManager.DisplaySelectedProductOnly)
            {
                if (_OneSideMode == null)
                {
                    vObjectSelectionViewport.ZoomFit();
                    vObjectSelectionViewport.Refresh();
                }
            }

            
            vObjectSelectionViewport.Invalidate();
            
            return 0;
        }

        /// <summary>
        /// Starts an EditObjects work unit on the selection, resetting an enabled manipulator
        /// first; WorkCompleted later finishes the processing queue and rebuilds part detection.
        /// Returns -1 with a warning when nothing is selected, else 0.
        /// </summary>
        public int EditSelectedObjects(UnfoldSettings.EditingType eEditingType, UnfoldFileFormat.EntityLevelType levelType)
        {
            int res = 0;

            if (ObjectSelection.GetLastSelectedItems().Count > 0)
            {
                if (_ObjectManipulator != null && _ObjectManipulator.IsEnable)
                {
                    _ObjectManipulator.Reset();
                }
                EditObjects work = new EditObjects(vObjectSelectionViewport, this, eEditingType, levelType);
                ViewportManager.StartWork(vObjectSelectionViewport, work);
            }
            else
            {
                MessageBox.Show(LocalizationResources.ObjectSelection0, LocalizationResources.Warning, MessageBoxButtons.OK);
                res = -1;
            }
            return res;
        }

        public void ConvertButton()
        {
            // Option1 : Rien n'est selectionné => essaie de selectionné l'élément principal
            if (ObjectSelection.GetLastSelectedItems().Count() == 0
                && ObjectSelection._PartDetection != null
                && ObjectSelection._PartDetection._lPartDetectionRoot != null
                && ObjectSelection._PartDetection._lPartDetectionRoot.Count == 1
                )
            {
                // Selectionner l'élément principal
                ObjectSelection.SelectItems(ObjectSelection._PartDetection._lPartDetectionRoot[0].ParentItem
                , ObjectSelection._PartDetection._lPartDetectionRoot[0].PartName);
            }

            // The conversion starts only when the first selected item holds an entity: the
            // processed-surface list is cleared and ProcessImport3D receives null as its surface
            // list.
            if (ObjectSelection.GetLastSelectedItems().Count() > 0)
            {
                // Option2 : Un élément en cours de selection
                Environment.SelectedItem slectedItem = ObjectSelection.GetLastSelectedItems().First();
                // A selection whose first item has no entity falls through to the warning below,
                // like an empty selection.
                if (slectedItem.Item != null)
                {
                    ProcSurfaceObjectList.ProcSurfObj.Clear();
                    ProcessImport3D(null);
                    return;
                }
            }

            // Option3 : Aucun élément sélectionné 
            MessageBox.Show(LocalizationResources.ObjectSelection0, LocalizationResources.Warning, MessageBoxButtons.OK);
        }

        /// <summary>
        /// Raised with a null sender and null arguments.
        /// </summary>
        public void QuotationCounterChanged()
        {
            if (_QuotationCounterChanged != null)
            {
                _QuotationCounterChanged(null, null);
            }
        }

        /// <summary>
        /// Display or not the object selection window
        /// </summary>
        /// <param name="bVisibility">visibility value</param>
        public void SetObjectSelectionVisibility(bool bVisibility)
        {
            // Raises the visibility event and then republishes the current status message.
            VisibilityEventArgs args = new VisibilityEventArgs();
            args.visibility = bVisibility;
            OnObjectSelectionVisibilityChanged(args);
            UpdateStatusBar();
        }

        /// <summary>
        /// Event to set visibility
        /// </summary>
        /// <param name="args"></param>
        public void OnObjectSelectionVisibilityChanged(VisibilityEventArgs args)
        {
            if (LTRObjectSelectionVisibilityChanged != null)
            {
                LTRObjectSelectionVisibilityChanged(args);
            }
        }

        public void OnObjectSelectionTreeChanged(UnfoldFileFormat.TreeItem args)
        {
            if (ObjectSelectionTreeChanged != null)
            {
                ObjectSelectionTreeChanged(args);
            }
        }

        public void OnPartDetectionNextItemAferDeleteChanged()
        {
            if (PartDetectionNextItemAfterDeleteChanged != null)
            {
                PartDetectionNextItemAfterDeleteChanged(null, null);
            }
        }

        public void OnViewportSelectionChanged(ListStringEventArgs args)
        {
            if (ViewportSelectionChanged != null)
            {
                ViewportSelectionChanged(args);
            }
        }

        /// <summary>
        /// Display or not the tree view and title
        /// </summary>
        /// <param name="args">visibility value</param>
        public void OnTreeViewAndTitleVisibilityChanged(VisibilityEventArgs args)
        {
            if (SetTreeViewAndTitleVisibility != null)
            {
                SetTreeViewAndTitleVisibility(args);
            }
        }

        /// <summary>
        /// Display or not the tree view and title
        /// </summary>
        /// <param name="bVisibility">visibility value</param>
        public void SetTViewAndTitleVisibility(bool bVisibility)
        {
            VisibilityEventArgs args = new VisibilityEventArgs();
            args.visibility = bVisibility;
            OnTreeViewAndTitleVisibilityChanged(args);
        }

        // The selection changes
        private void OSViewport_SelectionChanged(object sender, EventArgs e)
        {
            // Ignored while ObjectSelection is busy, which includes changes caused by this
            // handler's own update, and while the last click was on the view cube.
            if (ObjectSelection.IsWorking) return;
            if (_bViewCubeState) return;

            devDept.Eyeshot.Environment.SelectionChangedEventArgs ea = (devDept.Eyeshot.Environment.SelectionChangedEventArgs)e;
            // ObjectSelection is updated first; if it became busy during that update, nothing else
            // below runs.
            ObjectSelection.Update(ea);
            if (!ObjectSelection.IsWorking)
            {
                // Reset on every processed selection change.
                ObjectSelection.SelectionTypeOS = SelectionType.None;

                if (_MeshMeasureMode != null)
                {
                    // Measure mode consumes every selection change; only angle measuring reacts,
                    // and only to the first added item.
                    if (_MeshMeasureMode.MeasureModeType == MeasureModeType.Angle)
                    {
                        if (ea.AddedItems.Count > 0)
                        {
                            Environment.SelectedFace face = ea.AddedItems[0] as Environment.SelectedFace;
                            if (face != null && ea.AddedItems[0].Item != null && (ea.AddedItems[0].Item).GetType().Name == "Brep")
                            {
                                Brep brep = (Brep)ea.AddedItems[0].Item;
                                //define the level of piecewise linear approximation used in visualization: 0=exact, higher -> rougher
                                brep.Rebuild(0,false);
                                // The picked face is converted to surfaces, and only a first
                                // surface of type PlanarSurface or Surface is measured.
                                Brep.Face bface = brep.Faces[face.Index];
                                Surface[] lSurfaces = bface.ConvertToSurface(brep);
                                if (lSurfaces != null && lSurfaces.Count() > 0 && (lSurfaces[0].GetType().Name == "PlanarSurface" || lSurfaces[0].GetType().Name == "Surface"))
                                {
                                    if (ea.AddedItems[0].Parents != null && ea.AddedItems[0].Parents.Count > 0)
                                    {
                                        BlockReference br = ea.AddedItems[0].Parents.First();
                                        if (br != null)
                                        {
                                            // The surface is moved from block coordinates into the
                                            // scene by the parent reference's full transformation,
                                            // so the angle is measured where the face is
                                            // displayed.
                                            Transformation transfo = MathUtils.GetFullTransformation(br, vObjectSelectionViewport.Entities.ToArray(), vObjectSelectionViewport.Blocks, true);
                                            if (transfo != null)
                                            {
                                                lSurfaces[0].TransformBy(transfo);
                                            }
                                        }
                                    }

                                    statusBarArgs = new StatusBarEventArgs();
                                    statusBarArgs.position = "";
                                    statusBarArgs.MessageName = _MeshMeasureMode.DrawAngleSurfaces(lSurfaces[0]);
                                    UpdateStatusBar();
                                }
                                
                            }
                            else if (ea.AddedItems[0].Item != null && ((ea.AddedItems[0].Item).GetType().Name == "PlanarSurface" || (ea.AddedItems[0].Item).GetType().Name == "Surface"))
                            {
                                // A surface picked directly, not as a brep face, is passed to the
                                // angle drawing without conversion or transformation.
                                statusBarArgs = new StatusBarEventArgs();
                                statusBarArgs.position = "";
                                statusBarArgs.MessageName = _MeshMeasureMode.DrawAngleSurfaces(ea.AddedItems[0].Item as PlanarSurface);
                                UpdateStatusBar();
                            }
                        }
                    }
                    return;
                }
                else if (_protectiveFilmMode != null)
                {
                    // Film, one-side and welding modes each consume the change when active,
                    // checked in that order.
                    _protectiveFilmMode.SelectCurrentSide();
                    return;
                }
                else if (_OneSideMode != null)
                {
                    _OneSideMode.UpdateGUI();
                    return;
                }

                else if (_weldingMode != null)
                {
                    _weldingMode.SelectionChanged(sender, e);
                    return;
                }

                // The normal path runs when the manipulator is absent or idle (step None).
                // ObjectSelection is held busy until DisplayBlocks has finished, so changes
                // triggered meanwhile return at the first check.
                if (_ObjectManipulator == null || _ObjectManipulator.Step == ObjectManipulatorStep.None)
                {
                    ObjectSelection.IsWorking = true;

                    List<string> lSelectedBlockNames = new List<string>();
                    if (ObjectSelection._PartDetection != null && ObjectSelection._PartDetection._bEnable)
                    {
                        // With part detection on, selected block names are gathered and sent to
                        // the host: a reference gives its own name, a brep its first parent's.
                        List<Environment.SelectedItem> lSelectedItems = ObjectSelection.GetLastSelectedItems();
                        if (lSelectedItems != null)
                        {
                            foreach (Environment.SelectedItem item in lSelectedItems)
                            {
                                BlockReference br = ((Environment.SelectedItemBase)item).Item as devDept.Eyeshot.Entities.BlockReference;
                                if (br != null)
                                {
                                    lSelectedBlockNames.Add(br.BlockName);
                                }
                                else if (((Environment.SelectedItemBase)item).Item as Brep != null
                                    // brep inside blocks: the parent block is used
                                    && ((Environment.SelectedItemBase)item).Parents != null && ((Environment.SelectedItemBase)item).Parents.Count > 0)
                                {
                                    lSelectedBlockNames.Add(((Environment.SelectedItemBase)item).Parents.First().BlockName);
                                }
                            }
                        }
                        OnViewportSelectionChanged(new ListStringEventArgs(lSelectedBlockNames));
                    }
                    else
                    {
                        // Without part detection and with single selection, the first added item
                        // is selected, or the selection cleared when none was added, and the tree
                        // is refreshed; multiple selection leaves the tree alone.
                        if (!ObjectSelection.BMultipleSelection)
                        {
                            ObjectSelection.SelectItem(ea.AddedItems.Count == 0 ? null : ea.AddedItems[0]);
                            this.OnObjectSelectionTreeChanged(ObjectSelection.Root);
                        }
                    }
                    if (_ObjectManipulator != null && _ObjectManipulator.IsEnable)
                    {
                        statusBarArgs = new StatusBarEventArgs();
                        statusBarArgs.position = "";
                        // Hints follow the manipulator: 10 with nothing selected, 11 when it is
                        // idle, 12 while it is in a step.
                        statusBarArgs.MessageName = (ObjectSelection.GetLastSelectedItems().Count == 0) ? "UserInfoObjectSelection10" : ((_ObjectManipulator.Step == ObjectManipulatorStep.None) ? "UserInfoObjectSelection11" : "UserInfoObjectSelection12");
                        UpdateStatusBar();
                    }

                    DisplayBlocks();
                    ObjectSelection.IsWorking = false;
                }
            }
        }

        /// <summary>
        /// Publishes statusBarArgs as the last handler left it.
        /// </summary>
        public void UpdateStatusBar()
        {
            OnStatusBarChange(statusBarArgs);
        }

        public void OnStatusBarChange(StatusBarEventArgs args)
        {
            if (statusBar != null)
            {
                statusBar(args);
            }
        }

        /// <summary>
        /// Call after the windows load message to disable all but custom buttons
        /// </summary>
        public void InitWindow()
        {
            // Raised with true after every finished load, through WorkFinished.
            if (TabEnable != null)
            {
                TabEnable(new BoolEventArgs(true));
            }
        }

        public void Import3DProfiles()
        {
            // Runs only when the design viewport is in profile mode: this viewport is reset and
            // the profile parts are reloaded through an AIWorkUnit built from blocks only, with no
            // loose entities.
            if (ProcSurfaceObjectList.SingleViewportLayout != null)
            {
                DesignViewport dvEngineeringWindow = ProcSurfaceObjectList.SingleViewportLayout as DesignViewport;
                if(dvEngineeringWindow != null
                    && dvEngineeringWindow.ProfilMode != null)
                {
                    vObjectSelectionViewport.EnableDrawInformation = false;
                    ResetViewport();
                    BlockKeyedCollection blockCollection = dvEngineeringWindow.ProfilMode.ExportPartsToOS();
                    AIWorkUnit p = new AIWorkUnit
                        (
                            vObjectSelectionViewport
                            , ViewportManager.Units
                            , null
                            , blockCollection
                            , false
                        );
                    ViewportManager.StartWork(vObjectSelectionViewport, p);
                }
            }
        }

        /// <summary>
        /// Import 3D file (igs/iges, step, dwg, stl, 3d162)
        /// </summary>
        /// <param name="sFileName">File name including path and extension</param>
        /// <param name="bClearViewport">Empty viewport and recompute 2D curve</param>
        public void Import3DFile(string sFileName, bool bClearViewport)
        {
            // A null name does nothing; a missing file is logged when logging is on, reported in a
            // box, and stops the import.
            if (sFileName != null)
            {
                
                bool bExists = File.Exists(sFileName);

                if (LogCustomManager.NeedLog())
                {
                    // file for log
                    List<string> lLogUserStory = new List<string>();
                    lLogUserStory.Add("UCFObjectSelection: Import3DFile()");
                    lLogUserStory.Add("sFileName: " + sFileName);
                    if (!bExists)
                    {
                        lLogUserStory.Add("Unable to open the file: " + sFileName);
                    }
                    LogCustomManager.WriteLog(lLogUserStory);
                }

                if (!bExists)
                {
                    MessageBox.Show("Unable to open the file: " + sFileName, LocalizationResources.Error);
                    return;
                }

                // Clearing stores the file name for later exports and prints, resets the viewport,
                // which also leaves any active mode, and pushes EditGeometryMode to the
                // manipulator again.
                if (bClearViewport)
                {
                    vObjectSelectionViewport.EnableDrawInformation = false;
                    ViewportManager._viewportImport3D_FileName.SetViewportFileName(sFileName);
                    ResetViewport();

                    _ObjectManipulator.IsEnable = EditGeometryMode;
                }

                // Part detection is dropped before reading; InitObjectSelectionWindow builds a new
                // one once the load completes.
                ObjectSelection._PartDetection = null;
                string sCandidateDxf = sFileName;
                
                // The extension is found with Contains on the lower-cased name, checked in the
                // order IGES, STEP, DWG, 3D162, STL, so part.igs.stp is read as IGES; a name
                // matching none starts nothing and is not added to the recent files.
                if (sCandidateDxf.ToLower().Contains(".igs") || sCandidateDxf.ToLower().Contains(".iges"))
                {
                    ReadIGES igs = new ReadIGES(sCandidateDxf, false);
                    ViewportManager.StartWork(this.vObjectSelectionViewport, igs);

                    RecentFiles.AddToRecentFiles(sCandidateDxf);
                }
                else if (sCandidateDxf.ToLower().Contains(".stp") || sCandidateDxf.ToLower().Contains(".step"))
                {
                    // Runs before the STEP reader starts, and only under the same setting under
                    // which WorkCompleted reads CustomReadSTEP._StepFileUnits.
                    if (SettingsManager.UseSTEPFileCheckUnits)
                    {
                        CustomReadSTEP.GetUnitFromSTEPFile(sCandidateDxf);
                    }

                    ReadSTEP stp = new ReadSTEP(sCandidateDxf);
                    ViewportManager.StartWork(vObjectSelectionViewport, stp);
                   
                    RecentFiles.AddToRecentFiles(sCandidateDxf);
                }
                else if (sCandidateDxf.ToLower().Contains(".dwg"))
                {// "Import DWG"
                    ReadAutodesk dwg = new ReadAutodesk(sCandidateDxf);
                    ViewportManager.StartWork(vObjectSelectionViewport, dwg);
                    
                    RecentFiles.AddToRecentFiles(sCandidateDxf);
                }
                else if (sCandidateDxf.ToLower().Contains(".3d162"))
                {// "import 3D162"
                    Generative gen = new Generative(sCandidateDxf);
                    ViewportManager.StartWork(vObjectSelectionViewport, gen);

                    RecentFiles.AddToRecentFiles(sCandidateDxf);
                }
                else if (sCandidateDxf.ToLower().Contains(".stl"))
                {// "Import STL"
                    ReadSTL stl = new ReadSTL(sCandidateDxf);
                    ViewportManager.StartWork(vObjectSelectionViewport, stl);

                    RecentFiles.AddToRecentFiles(sCandidateDxf);
                }
            }
        }

        /// <summary>
        /// Set display mode of the viewport (wireframe, shade, material, real)
        /// </summary>
        private void SetDisplayMode(displayType dType)
        {
            vObjectSelectionViewport.ActiveViewport.DisplayMode = dType;

            // Anti-aliasing is on only for Rendered and off for every other mode.
            if (dType == displayType.Rendered)
            {
                vObjectSelectionViewport.AntiAliasing = true;
            }
            else
            {
                vObjectSelectionViewport.AntiAliasing = false;
            }
            vObjectSelectionViewport.Invalidate();
        }

        /// <summary>
        /// Called when you click on RotateToFace toolbar icon
        ///
        /// Align the middle of selected face to the center of screen
        /// </summary>
        public void AlignToFaceToolbarButtonClick(object sender, EventArgs e)
        {
            InitRotateToFace();
        }

        private void InitRotateToFace()
        {
            // The cross cursor stays until the rotation succeeds and RotateToFaceEnd restores the
            // default cursor.
            _RotateToFace = true;
            vObjectSelectionViewport.Cursor = Cursors.Cross;
        }

        private void RotateToFaceEnd()
        {
            _RotateToFace = false;
            vObjectSelectionViewport.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Execute the rotate to face function
        /// </summary>
        private void ExecuteRotateToFace(Point currentLocation)
        {
            try
            {
                // On success the camera is rotated, the view saved and the mode ended; if
                // RotateCamera throws IndexOutOfRangeException, the exception is dropped and the
                // mode stays on for the next click.
                vObjectSelectionViewport.RotateCamera(currentLocation);
                vObjectSelectionViewport.SaveView();
                RotateToFaceEnd();
            }
            catch (IndexOutOfRangeException)
            {
            }
        }
        
        
        /// <summary>
        /// Called when you click on DisplayModeToolbarButton toolbar icon
        /// 
        /// When DisplayMode is selected, specific functionalities are defined
        /// </summary>
        public void DisplayModeToolbarButtonClick(object sender, EventArgs e)
        {
            displayType dType;
            int i = 0;
            int iIndex = 0;

            // Finds the current mode's index; a mode not in the list leaves the index at 0.
            for (i = 0; i < _lDisplayTypes.Count(); i++)
            {
                if (vObjectSelectionViewport.ActiveViewport.DisplayMode == _lDisplayTypes[i])
                {
                    iIndex = i;
                    break;
                }
            }

            // Wraps around: Flat (3) goes to HiddenLines (4), HiddenLines (4) back to Shaded (0),
            // and an unlisted mode goes to Rendered (1). The new index is saved as the preference.
            int iNew = (iIndex == _lDisplayTypes.Count() - 1) ? 0 : iIndex + 1;
            dType = _lDisplayTypes[iNew];
            SetDisplayMode(dType);

            SettingsManager.DisplayModeOS = iNew;
        }

        /// <summary>
        /// Set the background style and color of a given viewport (all forced for the moment)
        /// </summary>
        /// <param name="viewportLayout"></param>
        public void SetBackgroundStyleAndColor(Model viewportLayout)
        {
            // Hidden-lines mode gets a tinted top color with lit icons, every other mode a Snow
            // top with unlit icons; the interface elements are recompiled so the change shows.
            viewportLayout.ActiveViewport.CoordinateSystemIcon.Lighting = false;
            viewportLayout.ActiveViewport.ViewCubeIcon.Lighting = false;

            displayType type = viewportLayout.ActiveViewport.DisplayMode;
            if (type == displayType.HiddenLines)
            {
                viewportLayout.ActiveViewport.Background.TopColor = Color.FromArgb(210, 208, 185);
                viewportLayout.ActiveViewport.CoordinateSystemIcon.Lighting = true;
                viewportLayout.ActiveViewport.ViewCubeIcon.Lighting = true;
            }
            else
            {
                viewportLayout.ActiveViewport.Background.TopColor = Color.Snow;
            }
            viewportLayout.CompileUserInterfaceElements();
        }

        /// <summary>
        /// Executed if fail to load
        /// </summary>
        private void vObjectSelectionViewport_WorkFailed(object sender, WorkFailedEventArgs e)
        {
            log.Error("File load failed:" + e.Error);
        }

        /// <summary>
        /// called when openning a file
        /// </summary>
        /// <returns></returns>
        public int InsertFile()
        {
            // Opens a dialog with the filter and folder restored from the registry; the default
            // filter 3 is STEP, as filter indices start at 1. On OK, filter and folder are saved
            // and the file is imported without clearing the viewport. Returns 0 once a file is
            // chosen, -1 on cancel.
            SettingsManager.SetPreviewHandlersConfiguration(SettingsManager.AskForPreviewHandlers);
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new OpenFileDialog();
            {
                openFileDialog1.Filter = "Ralnefen Unfold Files (*.luf)|*.luf|IGES Files (*.igs;*.iges)|*.igs;*.iges|STEP Files (*.stp;*.step)|*.stp;*.step";
                int iFilter = 3;
                // If the stored value is not a number, TryParse sets iFilter to 0.
                int.TryParse(Common.RegistryManager.RegistryMgr.GetParameter("OpenFileFilterIndex", "3"), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out iFilter);
                openFileDialog1.FilterIndex = iFilter; // Init to mode selected previously
                openFileDialog1.InitialDirectory = Common.RegistryManager.RegistryMgr.GetParameter("LastLUFFilePath");
                DialogResult dlgRes = openFileDialog1.ShowDialog();
                if (dlgRes == DialogResult.OK)
                {

                    // Selected file
                    string sSelectedFileNameDxf = openFileDialog1.FileName;
                    // Save mode
                    Common.RegistryManager.RegistryMgr.SaveParameter("OpenFileFilterIndex", openFileDialog1.FilterIndex.ToString());
                    // Save File path
                    if (sSelectedFileNameDxf != null)
                    {
                        // Keeps the trailing backslash: dir\part.stp stores dir\. A name with no
                        // backslash gives -1, and an empty string is stored.
                        int iLast = sSelectedFileNameDxf.LastIndexOf('\\');
                        string s = sSelectedFileNameDxf.Substring(0, iLast + 1);
                        Common.RegistryManager.RegistryMgr.SaveParameter("LastLUFFilePath", s);

                        // Import this 3D file
                        Import3DFile(sSelectedFileNameDxf, false);
                        return 0;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// The dialog's filter order (STEP, IGES, DWG, STL) differs from the type codes of
        /// Export(string, int) (IGES 0, STEP 1, DWG 2, STL 3); the code is chosen from the typed
        /// extension, not the filter index. Returns 0 when a known extension was exported.
        /// </summary>
        public int Export()
        {
            int iRes = -1;

            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            int iComboVal;
            int.TryParse(Common.RegistryManager.RegistryMgr.GetParameter("ExportFilterIndex", "1"), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out iComboVal);
            saveFileDialog1.FilterIndex = iComboVal;
            saveFileDialog1.Filter = "STEP Files (*.stp;*.step)|*.stp;*.step|IGES Files (*.igs;*.iges)|*.igs;*.iges|Autocad DWG 2D (*.dwg)|*.dwg|STL Files (*.stl)|*.stl";
            saveFileDialog1.InitialDirectory = ViewportManager._viewportImport3D_FileName.GetDirectory();
            saveFileDialog1.FileName = ObjectSelection.GetCurrentSelectionName();
            if(ObjectSelection._PartDetection != null
                && ObjectSelection._PartDetection._bEnable
                && SettingsManager.Export3DWriteQuantityInFileName
                )
            {
                // With the setting on, the proposed name becomes the alias plus its quantity, for
                // example Bracket (quantity=4).
                PartDetectionTreeItem pdiSelected = ObjectSelection.GetTreeItem(saveFileDialog1.FileName);
                if(pdiSelected != null)
                {
                    saveFileDialog1.FileName = pdiSelected.AliasName + " (quantity=" + pdiSelected.Quantity + ")";
                }
            }
            DialogResult dlgRes = saveFileDialog1.ShowDialog();
            if (dlgRes == DialogResult.OK)
            {
                string sSelectedFileNameDxf = saveFileDialog1.FileName;

                Common.RegistryManager.RegistryMgr.SaveParameter("ExportFilterIndex", saveFileDialog1.FilterIndex.ToString());

                // Set user mode on
                UserMode.OnComputingChanges(true);
                // EndsWith is used here, whereas Import3DFile matches extensions with Contains.
                if (sSelectedFileNameDxf.ToLower().EndsWith(".igs") || sSelectedFileNameDxf.ToLower().EndsWith(".iges"))
                {
                    if (Export(sSelectedFileNameDxf, 0) == 0)
                    {
                        iRes = 0;
                    }
                }
                else if (sSelectedFileNameDxf.ToLower().EndsWith(".stp") || sSelectedFileNameDxf.ToLower().EndsWith(".step"))
                {
                    if (Export(sSelectedFileNameDxf, 1) == 0)
                    {
                        iRes = 0;
                    }
                }
                else if (sSelectedFileNameDxf.ToLower().EndsWith(".dwg"))
                {
                    if (Export(sSelectedFileNameDxf, 2) == 0)
                    {
                        iRes = 0;
                    }
                }
                else if (sSelectedFileNameDxf.ToLower().EndsWith(".stl"))
                {
                    if (Export(sSelectedFileNameDxf, 3) == 0)
                    {
                        iRes = 0;
                    }
                }
                //Set user mode off
                UserMode.OnComputingChanges(false);
                Common.RegistryManager.RegistryMgr.SaveParameter("ExportFilterIndex", saveFileDialog1.FilterIndex.ToString());
            }

            return iRes;
        }
       
        /// <summary>
        /// Writes one STEP file per detected part into a folder the user chooses; nothing happens
        /// without a part detection or when the dialog is cancelled or returns a blank path.
        /// </summary>
        public void ExportPartsToStepFiles()
        {
            if (ObjectSelection._PartDetection != null)
            {
                using (System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog())
                {
                    fbd.RootFolder = System.Environment.SpecialFolder.MyComputer;
                    fbd.SelectedPath = ViewportManager._viewportImport3D_FileName.GetXDDirectory(false);
                    FileManagement.CheckDirectory(fbd.SelectedPath);


                    System.Windows.Forms.DialogResult res = fbd.ShowDialog();
                    
                    if (res == DialogResult.OK && !String.IsNullOrWhiteSpace(fbd.SelectedPath))
                    {

                        string sDirectory = fbd.SelectedPath;
                        // The chosen folder also becomes the output directory in the settings.
                        SettingsManager.OutputDirectory = sDirectory;

                        vObjectSelectionViewport.UseWaitCursor = true;
                        foreach (PartDetectionTreeItem pdti in ObjectSelection._PartDetection._lPartDetectionRoot)
                        {
                            // Example: alias Plate with quantity 2 gives Plate (quantity=2).stp,
                            // or Plate.stp with the setting off, after
                            // StringProcess.CleanFileName.
                            string sCandidateFileName = (SettingsManager.Export3DWriteQuantityInFileName)?
                                Path.Combine(sDirectory, StringProcess.CleanFileName(pdti.AliasName + " (quantity=" + pdti.Quantity + ").stp"))
                                :Path.Combine(sDirectory, StringProcess.CleanFileName(pdti.AliasName + ".stp"))
                                ;
                            IList<Entity> _lentities;
                            LayerKeyedCollection _llayers;
                            BlockKeyedCollection _lblocks;
                            vObjectSelectionViewport.GetSelection(pdti, out _lentities, out _llayers, out _lblocks, true);

                            WriteParamsWithUnits wParams = new WriteParamsWithUnits(_lentities, _llayers, _lblocks, vObjectSelectionViewport.CurrentBlock.Units, false);
                            WriteSTEP writeStep = new WriteSTEP(wParams, sCandidateFileName);
                            // DoWork runs each write in turn on the calling thread, so the wait
                            // cursor covers all files.
                            vObjectSelectionViewport.DoWork(writeStep);
                        }
                        vObjectSelectionViewport.UseWaitCursor = false;
                    }
                }
            }
        }

        /// <summary>
        /// Export the selected objects to specified file type with transformation
        /// </summary>
        /// <param name="filename">File name to create</param>
        /// <param name="iFileType">0 = IGES, 1 = STEP, 2 = DWG 2D, 3 = STL</param>
        /// <returns></returns>
        public int Export(string filename, int iFileType)
        {
            // IGES, STEP and STL write the current selection with its layers and blocks in the
            // viewport unit; DWG writes a 2D projection of the view after fitting it. Any other
            // code returns -1.
            int iRes = -1;

            if (iFileType == 0 || iFileType == 1 || iFileType == 3)
            {
                IList<Entity> _lentities;
                LayerKeyedCollection _llayers;
                BlockKeyedCollection _lblocks;
                vObjectSelectionViewport.GetSelection(ObjectSelection.GetLastSelectedItems(), out _lentities, out _llayers, out _lblocks, true);
                WriteParamsWithUnits wParams = new WriteParamsWithUnits(_lentities, _llayers, _lblocks, vObjectSelectionViewport.CurrentBlock.Units, false);

                if (iFileType == 0)
                {
                    WriteIGES write = new WriteIGES(wParams, filename);
                    ViewportManager.StartWork(vObjectSelectionViewport, write);
                }
                else if (iFileType == 1)
                {
                    WriteSTEP write = new WriteSTEP(wParams, filename);
                    ViewportManager.StartWork(vObjectSelectionViewport, write);
                }
                else if (iFileType == 3)
                {
                    WriteSTL write = new WriteSTL(wParams, filename, false);
                    ViewportManager.StartWork(vObjectSelectionViewport, write);
                }
                // 0 is returned once the writer has been created and handed to
                // ViewportManager.StartWork.
                iRes = 0;
            }
            else if (iFileType == 2)
            {
                vObjectSelectionViewport.ZoomFit();
                this.Invalidate();
                vObjectSelectionViewport.WriteDWG2DProjection(filename);
                this.Invalidate();

                iRes = 0;
            }

            return iRes;
        }
        

        /// <summary>
        /// Exports the given part lists as CSV, XML or QLU, chosen by the typed extension, only
        /// while a part detection exists; the chosen filter index is remembered in the settings.
        /// </summary>
        public int ExportListOfParts(List<List<PartDetectionTreeItem>> llpdti, string sDirectory="", string sBaseFileName="")
        {
            int iRes = -1;

            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            int iComboVal = SettingsManager.ListPartsFileFormat;
            saveFileDialog1.InitialDirectory = sDirectory;
            saveFileDialog1.FilterIndex = iComboVal;
            // Filter indices start at 1, so ListPartsFileFormat values 1, 2 and 3 preselect CSV,
            // XML and QLU.
            saveFileDialog1.Filter = "CSV Files (*.csv)|*.csv;|XML Files (*.xml)|*.xml;|Quotation Ralnefen Unfold Files (*.qlu)|*.qlu";
            saveFileDialog1.FileName = sBaseFileName;

            DialogResult dlgRes = saveFileDialog1.ShowDialog();
            if (dlgRes == DialogResult.OK)
            {
                SettingsManager.ListPartsFileFormat = saveFileDialog1.FilterIndex;
                // Set user mode on
                UserMode.OnComputingChanges(true);
                if (ObjectSelection._PartDetection != null)
                {
                    if (saveFileDialog1.FileName.ToLower().EndsWith(".csv"))
                    {
                        ExportManager.ExportToCSV(saveFileDialog1.FileName, llpdti);
                    }
                    else if (saveFileDialog1.FileName.ToLower().EndsWith(".xml"))
                    {
                        ExportManager.ExportToXML(saveFileDialog1.FileName, llpdti);
                    }
                    else if (saveFileDialog1.FileName.ToLower().EndsWith(".qlu"))
                    {
                        ExportManager.ExportToQLU(saveFileDialog1.FileName, llpdti);
                    }
                }

                // Set user mode off            
                UserMode.OnComputingChanges(false);
            }

            return iRes;
        }

        public bool DisplayNormals(bool bEnableDisplayNormals)
        {
            vObjectSelectionViewport.ShowNormals = bEnableDisplayNormals;

            // Curve directions are switched on whichever way normals are switched.
            vObjectSelectionViewport.ShowCurveDirection = true;
            vObjectSelectionViewport.Invalidate();

            return true;
        }

        public bool NormalsAreShowed()
        {
            return vObjectSelectionViewport.ShowNormals;
        }

        public void InvertNormalsOnSelection()
        {
            if (_OneSideMode != null)
            {
                _OneSideMode.InvertNormalsOnSelection();
            }
        }

        public void ButtonOneSideEditFoldLocation(bool bEnable)
        {
            if (_OneSideMode != null)
            {
                _OneSideMode.ButtonOneSideEditFoldLocation(bEnable);
            }
        }

        // Load the settings and apply them to the material
        public void DisplaySettings()
        {
            // The loaded settings are applied to the material only when loading returns a value.
            UnfoldSettings.Settings settings = SettingsManager.LoadSettings(8);

            if (settings != null)
            {
                MaterialUtilities.SetSettings(settings);
            }
        }

        public int GetCurrentMaterial()
        {
            // The material type is read from the settings only when a design viewport exists;
            // otherwise 0.
            if (ProcSurfaceObjectList.SingleViewportLayout is DesignViewport)
                return SettingsManager._settings.iMaterialType;
            else return 0;
        }

        public void ResetMeasures()
        {
            if (_MeshMeasureMode != null)
            {
                _MeshMeasureMode.ResetMeasures();
            }
        }

        public void MeasureModeButton()
        {
            statusBarArgs = new StatusBarEventArgs();
            statusBarArgs.position = "";
            // Toggles measure mode: switching on creates it with the saved keep option and the
            // entity-only display flag; switching off resets and drops it. The measure button
            // state and the status hint follow.
            if (_MeshMeasureMode == null)
            {
                // Geometry measure mode
                _MeshMeasureMode = new MeshMeasureMode(vObjectSelectionViewport, UnfoldSettings.SettingsManager.MeshMeasureOSKeep, ViewportManager.DisplaySelectedEntityOnly);

                statusBarArgs.MessageName = "UserInfoObjectSelectionMeasure1";
                ButtonChanged("UCOSMeshMeasure", true);
            }
            else
            {
                _MeshMeasureMode.Reset();
                // Original mode
                _MeshMeasureMode = null;
                statusBarArgs.MessageName = "UserInfoObjectSelection0";
                ButtonChanged("UCOSMeshMeasure", false);
            }
            UpdateStatusBar();
        }

        public void ChangeMeshMeasureMode(int iMode)
        {
            if (_MeshMeasureMode != null)
            {
                statusBarArgs = new StatusBarEventArgs();
                statusBarArgs.position = "";
                // The chosen mode is saved in the settings before the switch; nothing happens
                // outside measure mode.
                UnfoldSettings.SettingsManager.MeshMeasureOSMode = iMode;
                statusBarArgs.MessageName = _MeshMeasureMode.ChangeMeasureMode(iMode);
                UpdateStatusBar();
            }
        }

        /// <summary>
        /// Enable or disable the clipping plane
        /// </summary>
        public void ClipPlaneButton(bool bForceDisable = false)
        {
            // Toggles the clipping plane, and bForceDisable always cancels it. A new plane passes
            // through the centre of the scene bounding box with a Z normal: a box from (0,0,0) to
            // (100,40,20) gives the point (50,20,10). Edit then lets the user move it.
            if (bForceDisable || vObjectSelectionViewport.ClippingPlane1.Active)
            {
                vObjectSelectionViewport.ClippingPlane1.Cancel();
            }
            else
            {
                Point3D objCenter = new Segment3D(vObjectSelectionViewport.BoundingBox.Min, vObjectSelectionViewport.BoundingBox.Max).MidPoint;

                // Create the new clipping plane
                Plane pln = new Plane(objCenter, Vector3D.AxisZ);

                //Edit defines the clipping plane through the GUI.
                vObjectSelectionViewport.ClippingPlane1.Plane = pln;
                vObjectSelectionViewport.ClippingPlane1.Edit();
            }
            vObjectSelectionViewport.Invalidate();
        }

        /// <summary>
        /// Change mouse wheel behavior when event occurs
        /// </summary>
        /// <param name="bRevert"> Reverse mouse wheel hehavior or not, default value = false</param>
        public void SetZoomMouseWheel(bool bRevert)
        {
            vObjectSelectionViewport.ActiveViewport.Zoom.ReverseMouseWheel = bRevert;
        }

        public void SaveTransformation()
        {
            if (_ObjectManipulator != null)
            {
                _ObjectManipulator.SaveTransformation();
            }
        }

        public void ButtonChanged(string sButtonName, bool args)
        {
            if (_ButtonChanged != null)
            {
                _ButtonChanged(sButtonName, args);
            }
        }

        public void ProtectiveFilmButton()
        {
            statusBarArgs = new StatusBarEventArgs();
            statusBarArgs.position = "";
            if (_protectiveFilmMode == null)
            {
                // Film mode starts only with exactly one selected item; otherwise nothing is
                // enabled and args with no message are published.
                if ((ObjectSelection.GetLastSelectedItems() != null) && (ObjectSelection.GetLastSelectedItems().Count == 1))
                {
                    _protectiveFilmMode = new ProtectiveFilmMode(vObjectSelectionViewport);

                    statusBarArgs.MessageName = "UserInfoProtectiveFilm";
                    ButtonChanged("ProtectiveFilm_UCOS", true);
                }
            }
            else
            {
                _protectiveFilmMode.Reset();
                _protectiveFilmMode = null;
                statusBarArgs.MessageName = "UserInfoObjectSelection0";
                ButtonChanged("ProtectiveFilm_UCOS", false);
                // Part detection is notified when film mode ends.
                ObjectSelection.OnPartDetectionChanged();
            }
            UpdateStatusBar();
        }

        public void OneSideModeButton()
        {
            statusBarArgs = new StatusBarEventArgs();
            statusBarArgs.position = "";
            if (_OneSideMode == null)
            {
                // Toggles one-side mode: entering creates it on this viewport, leaving resets and
                // drops it; the button state and hint follow.
                _OneSideMode = new OneSideMode(vObjectSelectionViewport);
                
                statusBarArgs.MessageName = "UserInfoOneSide01";
                ButtonChanged("OneSide", true);
            }
            else
            {
                _OneSideMode.Reset();
                _OneSideMode = null;
                statusBarArgs.MessageName = "UserInfoObjectSelection0";
                ButtonChanged("OneSide", false);
            }
            UpdateStatusBar();
        }

        public void WeldingModeButton()
        {
            statusBarArgs = new StatusBarEventArgs();
            statusBarArgs.position = "";
            if (_weldingMode == null)
            {
                _weldingMode = new WeldingMode(vObjectSelectionViewport);

                // Welding mode starts with an empty message, and leaving it calls Exit rather than
                // Reset.
                statusBarArgs.MessageName = "";
                ButtonChanged("WeldingMode", true);
            }
            else
            {
                _weldingMode.Exit();
                _weldingMode = null;
                statusBarArgs.MessageName = "UserInfoObjectSelection0";
                ButtonChanged("WeldingMode", false);
            }
            UpdateStatusBar();
        }

        public void OneSideEditFold(bool bCreateFold)
        {
            if (_OneSideMode != null)
            {
                // Applies the constraints to the one-side selection, only while that mode is on.
                _OneSideMode.UpdateConstraintsOnSelection();
            }
        }

        // validate selection on current mode, automatic move to the next mode
        // and return result
        public int OneSideModeValidateSelection(out double dSheetThickness)
        {
            int iRes = -1;

            dSheetThickness = 0;
            if (_OneSideMode != null)
            {
                // The thickness is read before validation; outside one-side mode it stays 0 and -1
                // is returned. On success the status message is cleared.
                dSheetThickness = _OneSideMode._dSheetThickness;
                iRes = _OneSideMode.ValidateSelection();
                if (iRes > -1)
                {
                    statusBarArgs = new StatusBarEventArgs();
                    statusBarArgs.position = "";
                    UpdateStatusBar();
                }   
            }
            return iRes;
        }
        
        public void UpdateObject()
        {
            if (_OneSideMode != null)
            {
                _OneSideMode.UpdateObject();
            }
        }
        public void SetSheetThickness(double dSheetThickness)
        {
            if (_OneSideMode != null)
            {
                // Only in one-side mode: the thickness is written into the shared settings as Ep,
                // applied to the material, saved, and copied to the mode before its object is
                // updated.
                UnfoldSettings.Settings settings = SettingsManager._settings;
                settings.Ep = dSheetThickness;
                MaterialUtilities.SetSettings(settings);
                SettingsManager.WriteSettings(settings);
                _OneSideMode._dSheetThickness = dSheetThickness;
                _OneSideMode.UpdateObject();
            }
        }

        public void OneSideModeConvert()
        {
            if (_OneSideMode != null)
            {
                ProcSurfaceObjectList.ProcSurfObj.Clear();
                // Converts only the entities chosen in one-side mode, with false for searching
                // folds without radius.
                ProcessImport3D(_OneSideMode.GetEntitiesToConvert(), false);
            }
        }

        public void OSDisplayModeButton(int iForceGUI = 0)
        {
            //switch between mode
            statusBarArgs = new StatusBarEventArgs();
            statusBarArgs.position = "";

            // iForceGUI 1 forces basic mode, 2 forces standard, 0 toggles: standard with 0 becomes
            // basic, basic with 0 becomes standard, and standard with 2 stays standard.
            if (iForceGUI == 1 || (SettingsManager.OSDisplayMode == ObjectSelectionDisplayMode.Standard && iForceGUI != 2))
            {
                SettingsManager.OSDisplayMode = ObjectSelectionDisplayMode.Basic;
                if(ObjectSelection._PartDetection != null)
                {
                    // Basic mode keeps the part detection object but disables it.
                    ObjectSelection._PartDetection._bEnable = false;
                }

                statusBarArgs.MessageName = "UserInfoObjectSelection0";
                ButtonChanged("PartDetection", false);
            }
            else
            {
                SettingsManager.OSDisplayMode = ObjectSelectionDisplayMode.Standard;

                if (ObjectSelection._PartDetection == null)
                {
                    // With AI entries still present, the post-load sequence is rerun between
                    // IsWorking true and false, so part detection is rebuilt from them.
                    if (AIManager.Entries != null && AIManager.Entries.Count > 0)
                    {
                        ViewportManager.IsWorking(this.vObjectSelectionViewport,true);
                        this.WorkFinished(false);
                        ViewportManager.IsWorking(this.vObjectSelectionViewport, false);
                    }
                    else
                    {
                        // On sauvegarde le contenu du viewport
                        List<Entity> entitiesToBackup = new List<Entity>();
                        // Otherwise the shown entities and blocks are cloned first, because
                        // ResetViewport below empties the viewport; the clones are then
                        // reprocessed by a new AIWorkUnit.
                        foreach (Entity ent in this.vObjectSelectionViewport.Entities)
                        {
                            entitiesToBackup.Add(ent.Clone() as Entity);
                        }
                        BlockKeyedCollection blockToBackup = new BlockKeyedCollection();
                        foreach (devDept.Eyeshot.Block block1 in this.vObjectSelectionViewport.Blocks)
                        {
                            blockToBackup.Add(block1.Clone() as devDept.Eyeshot.Block);
                        }

                        AIWorkUnit p = new AIWorkUnit
                            (this.vObjectSelectionViewport
							, this.vObjectSelectionViewport.CurrentBlock.Units
							, entitiesToBackup.ToArray()
							, blockToBackup
							, true);
                        {
                            ResetViewport();
                            ViewportManager.StartWork(vObjectSelectionViewport, p);
                        }
                    }
                }
                else
                {
                    // An existing part detection is only enabled again, without reprocessing.
                    ObjectSelection._PartDetection._bEnable = true;
                }

                statusBarArgs.MessageName = "UserInfoObjectSelection0";
                ButtonChanged("PartDetection", true);
            }
            UpdateStatusBar();
        }

        public void InitPrint(bool bVectorized, string sTitle, bool bDisplay3DBorder, bool bFileExport, System.Drawing.Size bitmapSize)
        {
            // The file-name holder is passed only for file export, and null for printing.
            PrintLayout.Init(vObjectSelectionViewport, bVectorized, sTitle, bDisplay3DBorder, bFileExport, bFileExport ? ViewportManager._viewportImport3D_FileName : null, bitmapSize);
        }

        private int CreateCone()
        {
            IList<Entity> lEntities = new List<Entity>();

            vObjectSelectionViewport.Entities.Clear();
            double dtest1 = 200;
            double dtest2 = 100;
            double dtest3 = 300;
            double x = 0;
            double y = 0;
            double angle = 6.276902121872407;
            double offsetValue = 5;
            Arc arcBeg = new Arc(new Point3D(0, 0, 0), dtest1, angle);
            Arc arcEnd = new Arc(new Point3D(0, 0, 0), dtest2, angle);
            arcEnd.Translate(x, y, dtest3);

            Surface tempSurface = Surface.Ruled(arcBeg, arcEnd);
            lEntities.Add(tempSurface);
            tempSurface.Offset(-offsetValue, 0.001, out Surface outSurface);
            lEntities.Add(outSurface);
            Surface c1 = Surface.Ruled(tempSurface.ExtractEdge(0,0), outSurface.ExtractEdge(0,0));
            Surface c2 = Surface.Ruled(tempSurface.ExtractEdge(0, 1), outSurface.ExtractEdge(0, 1));
            Surface c3 = Surface.Ruled(tempSurface.ExtractEdge(0, 2), outSurface.ExtractEdge(0, 2));
            Surface c4 = Surface.Ruled(tempSurface.ExtractEdge(0, 3), outSurface.ExtractEdge(0, 3));
            lEntities.Add(c1);
            lEntities.Add(c2);
            lEntities.Add(c3);
            lEntities.Add(c4);

            string b = ViewportManager._viewportImport3D_FileName.ShortFileName;
            BlockReference br = new BlockReference(b);

            devDept.Eyeshot.Block b1 = new devDept.Eyeshot.Block(b);
            b1.Entities.AddRange(lEntities);


            vObjectSelectionViewport.ZoomFit();
            vObjectSelectionViewport.Invalidate();

            WriteSTEP write;
            LayerKeyedCollection layers = new LayerKeyedCollection();
            BlockKeyedCollection blocks = new BlockKeyedCollection();
            WriteParamsWithUnits wParams = new WriteParamsWithUnits(lEntities, layers, blocks, this.vObjectSelectionViewport.CurrentBlock.Units, false);
            write = new WriteSTEP(wParams, "D:\\tmp\\cone_sample3.stp");
            ViewportManager.StartWork(vObjectSelectionViewport, write);

            return 0;
        }

        private void DragDrop(Object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Drops are handled by the design control when it exists; otherwise they are ignored.
            if (InteractionsWithGUI._UCFDesign != null)
            {
                InteractionsWithGUI._UCFDesign.vDesignViewport_DragDrop(sender, e);
            }
        }

        private void DragEnter(Object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Only file drops are accepted, shown as a move effect.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Move;
            else
                e.Effect = DragDropEffects.None;
        }

        #region FoldProcess   
        public void SetFoldProcess(bool state)
        {
            this.OnFoldProcess(new BoolEventArgs(state));
        }

        public void OnFoldProcess(BoolEventArgs args)
        {
            if (this.FoldProcess != null)
            {
                this.FoldProcess(args);
            }
        }
        #endregion

        #region translator

        public void Multi3DFilesVisibilityChanged(UnfoldSettings.VisibilityEventArgs args)
        {
            if (this._Multi3DFilesVisibilityChanged != null)
            {
                this._Multi3DFilesVisibilityChanged(args);
            }
        }

        public void BatchModeVisibilityChanged(UnfoldSettings.VisibilityEventArgs args)
        {
            if (this._BatchModeVisibilityChanged != null)
            {
                this._BatchModeVisibilityChanged(args);
            }
        }

        #endregion

    }
}
