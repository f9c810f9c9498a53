namespace UnfoldSettings
{
    /// <summary>
    /// Global state of the user interface and of the run: current modes, tolerances, grid step, batch flag and the
    /// busy notification.
    /// </summary>
    public static class UserMode
    {
        #region Fields

        private static int _iGridStep = -1;

        #endregion

        #region Properties

        /// <summary>Current mode of the design view.</summary>
        public static ModeType EDesignMode { get; set; } = ModeType.NONE;

        /// <summary>Current mode of the import view.</summary>
        public static ModeType EImport3DMode { get; set; } = ModeType.NONE;

        /// <summary>Geometric tolerance in mm.</summary>
        public static double _dTolerance { get; } = 0.001;

        /// <summary>Tolerance of imported 3D models in mm.</summary>
        public static double _dTolerance3DModeling { get; } = 0.1;

        /// <summary>True while the batch mode runs.</summary>
        public static bool BatchModeIsRunning { get; set; }

        /// <summary>True while a 3D import runs.</summary>
        public static bool Import3D_InProgress { get; set; }

        /// <summary>True while the object being drawn is a temporary preview.</summary>
        public static bool TemporaryObject { get; set; }

        /// <summary>True while the quotation mode loads its previous or next file.</summary>
        public static bool IsLoadingQuotationPreviousOrNextFile { get; set; }

        /// <summary>True when the unfold tab is shown (set by the host).</summary>
        public static bool IsUnfoldTabVisible { get; set; }

        /// <summary>True when the profile adapts to the part.</summary>
        public static bool AdaptationModeEnable { get; set; }

        /// <summary>Sub-settings of the profile mode.</summary>
        public static ProfilModeSettings ProfilModeSet { get; } = new ProfilModeSettings();

        /// <summary>Sub-settings of the trim mode.</summary>
        public static TrimModeSettings TrimModeSet { get; } = new TrimModeSettings();

        /// <summary>Suggested radius computation: 0 none, 1 or 2 the computing variant (settings option).</summary>
        public static int UseSuggestedRadius => SettingsManager._options.UseSuggestedRadius;

        /// <summary>True when imported models are repaired automatically (settings option).</summary>
        public static bool UseAutoRepair => SettingsManager._options.UseAutoRepair;

        /// <summary>True when an automatic save found at start is offered back (settings option).</summary>
        public static bool IsCheckAutoSaveAutomatic => SettingsManager._options.CheckAutoSave;

        /// <summary>True while a computation runs (see OnComputingChanges).</summary>
        public static bool IsComputing { get; private set; }

        #endregion

        #region Events

        /// <summary>Raised by OnComputingChanges with true when a computation starts and false when it ends.</summary>
        public static event BoolEventHandler ComputingChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Records that a computation starts (true) or ends (false) and tells the ComputingChanged listeners.
        /// </summary>
        public static void OnComputingChanges(bool bComputing)
        {
            IsComputing = bComputing;
            ComputingChanged?.Invoke(new BoolEventArgs(bComputing));
        }

        /// <summary>
        /// Grid step of the design view in mm (registry parameter GridStep, 10 by default).
        /// </summary>
        public static int GetGridStep()
        {
            if (_iGridStep < 1)
            {
                _iGridStep = StringProcess.GetInteger(Common.RegistryManager.RegistryMgr.GetParameter("GridStep", "10"));
                if (_iGridStep < 1)
                {
                    _iGridStep = 10;
                }
            }
            return _iGridStep;
        }

        /// <summary>
        /// Sets and stores the grid step in mm.
        /// </summary>
        public static void SetGridStep(int iStep)
        {
            _iGridStep = iStep;
            Common.RegistryManager.RegistryMgr.SaveParameter("GridStep", iStep.ToString());
        }

        /// <summary>
        /// True when profiles may span several levels (settings option).
        /// </summary>
        public static bool IsMultiLevelModeActive()
        {
            return SettingsManager._options.MultiLevelMode;
        }

        #endregion
    }

    /// <summary>
    /// Sub-settings of the profile mode.
    /// </summary>
    public class ProfilModeSettings
    {
        /// <summary>0 free profile, 1 rectangle, 2 adapted to the part.</summary>
        public int ProfilBasePattern { get; set; }

        /// <summary>Profile width in mm.</summary>
        public double Width { get; set; } = 100;

        /// <summary>Rectangle length in mm.</summary>
        public double RectangleLength { get; set; } = 100;

        /// <summary>Face the current start dimension refers to.</summary>
        public int CurrentCotaStartFace { get; set; }
    }

    /// <summary>
    /// Sub-settings of the trim mode.
    /// </summary>
    public class TrimModeSettings
    {
        /// <summary>How the trim is created (-1: not chosen).</summary>
        public int CreationMode { get; set; } = -1;
    }
}
