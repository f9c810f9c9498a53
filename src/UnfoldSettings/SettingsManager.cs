using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.OpenSaveFile;
using Common.RegistryManager;

namespace UnfoldSettings
{
    /// <summary>
    /// Option flags of the program, kept in the settings file next to the Settings. Every field has a plain default.
    /// </summary>
    public class SettingsOptions
    {
        #region Display

        /// <summary>Width of the viewports in pixels.</summary>
        public int ViewportWidth = 1024;
        /// <summary>Height of the viewports in pixels.</summary>
        public int ViewportHeight = 768;
        /// <summary>Display mode index of the design view.</summary>
        public int DisplayModeD;
        /// <summary>Display mode index of the import view.</summary>
        public int DisplayModeOS;
        /// <summary>Display mode of the import tab.</summary>
        public ObjectSelectionDisplayMode OSDisplayMode = ObjectSelectionDisplayMode.Standard;
        /// <summary>Measure mode of the design view.</summary>
        public int MeshMeasureDMode;
        /// <summary>Measure mode of the import view.</summary>
        public int MeshMeasureOSMode;
        /// <summary>Keep the measures of the design view.</summary>
        public bool MeshMeasureDKeep;
        /// <summary>Keep the measures of the import view.</summary>
        public bool MeshMeasureOSKeep;
        /// <summary>Ratio applied to the size of the texts.</summary>
        public double RatioSizeFont = 20.0;
        /// <summary>Second view of the four-views sheet.</summary>
        public ViewType LayoutView2 = ViewType.Top;
        /// <summary>Third view of the four-views sheet.</summary>
        public ViewType LayoutView3 = ViewType.Left;
        /// <summary>Ask the viewports for anti-aliasing.</summary>
        public bool AskForAntiAliasing;
        /// <summary>Ask the viewports for Direct3D 9.3.</summary>
        public bool AskForDirect3DLevel9_3;
        /// <summary>Ask the viewports for hardware acceleration.</summary>
        public bool AskForHardwareAcceleration;
        /// <summary>Show file previews in the open dialogs.</summary>
        public bool AskForPreviewHandlers;
        /// <summary>Reverse the zoom direction of the mouse wheel.</summary>
        public bool AskForReverseMouseWheel;

        #endregion

        #region Unfold output

        /// <summary>Draw the building lines in the unfold file.</summary>
        public bool UnfoldFileDrawBuildingLines = true;
        /// <summary>Draw the folding lines in the unfold file.</summary>
        public bool UnfoldFileDrawFoldingLines = true;
        /// <summary>Draw the V-die contact lines in the unfold file.</summary>
        public bool UnfoldFileDrawVeContactLines;
        /// <summary>Orient the folding lines.</summary>
        public bool NeedOrientedFoldingLine;
        /// <summary>Holes in the V-die contact area: 0 warn, 1 warn and do not cut, 2 crack, 3 oblong, 4 press-fit.</summary>
        public int UnfoldFileHoleInFoldProcess;
        /// <summary>Crack oblong width set to the unfolded length.</summary>
        public bool UnfoldFileHoleInFoldCrackSetOblongWidthToUnfoldedLength;
        /// <summary>Largest sheet thickness for cracks, in mm.</summary>
        public string UnfoldFileHoleInFoldCrackSheetThicknessMax = "3";
        /// <summary>Warn about holes in the V-die contact area.</summary>
        public bool DisplayWarningMessageHolesInVeContactArea = true;
        /// <summary>Modify the unfold DXF for PROFIRST.</summary>
        public bool PFmodifyUnfoldDXF = true;

        #endregion

        #region Import, batch and quotation

        /// <summary>Output folder of the exports.</summary>
        public string OutputDirectory = "";
        /// <summary>File format index of the parts list export.</summary>
        public int ListPartsFileFormat = 1;
        /// <summary>Read the units of STEP files.</summary>
        public bool UseSTEPFileCheckUnits = true;
        /// <summary>Save automatically during part detection.</summary>
        public bool UseAutoSaveForDetection;
        /// <summary>Check the part volume after conversion.</summary>
        public bool CheckPartVolumeAfterConversion;
        /// <summary>Allowed volume difference in percent.</summary>
        public double VolumeCheckAuthorizedTolerance = 1.0;
        /// <summary>Write a quotation file when a big file is loaded.</summary>
        public bool CreateQLUAtLoadingOfBigFiles;
        /// <summary>Add the detected parts to the batch log.</summary>
        public bool AddDetectedPartsToLogFile;
        /// <summary>Add the parts not unfolded to the batch log.</summary>
        public bool AddNotUnfoldedPartsToLogFile;
        /// <summary>Put the protective film in batch: 0 keep, 1 put.</summary>
        public int PutProtectiveFilmBatch;
        /// <summary>Export sheet-metal parts in quotations.</summary>
        public bool UseQuotationExportSheetMetalProduct = true;
        /// <summary>Export tubes in quotations.</summary>
        public bool UseQuotationExportTubeProduct = true;
        /// <summary>Export other products in quotations.</summary>
        public bool UseQuotationExportOthersProducts = true;
        /// <summary>Delete the whole welding chain in quotations.</summary>
        public bool QuotationWeldingDeleteAllChain;
        /// <summary>Write the quantity in the exported 3D file names.</summary>
        public bool Export3DWriteQuantityInFileName;

        #endregion

        #region Design

        /// <summary>Creation method of the one-side mode (1 or 2).</summary>
        public int OneSideCreationMethod = 1;
        /// <summary>Repair the one-side surfaces automatically.</summary>
        public bool OneSideAutoRepair;
        /// <summary>Add matter when holes are added.</summary>
        public bool UseAddMatterForHoles;
        /// <summary>Radius edit and suggested radii: 0 none, 1 the new radius kept for the flat, 2 the bend reshaped.</summary>
        public int UseSuggestedRadius = 1;
        /// <summary>Repair imported models automatically.</summary>
        public bool UseAutoRepair;
        /// <summary>Offer an automatic save back at start.</summary>
        public bool CheckAutoSave = true;
        /// <summary>Allow profiles on several levels.</summary>
        public bool MultiLevelMode;
        /// <summary>Write the custom log for every message.</summary>
        public bool UseLog;
        /// <summary>Development options (names separated by ';').</summary>
        public string DevelopmentOptions = "";

        #endregion
    }

    /// <summary>
    /// Content of the settings file.
    /// </summary>
    public class SettingsFile
    {
        /// <summary>Sheet and bend parameters.</summary>
        public Settings Settings = new Settings();

        /// <summary>Option flags.</summary>
        public SettingsOptions Options = new SettingsOptions();
    }

    /// <summary>
    /// Holds the current Settings and the options, read from and written to the XML file Settings.xml in the user
    /// folder (created with the defaults on first start), the run mode and the licence level.
    /// </summary>
    public static class SettingsManager
    {
        #region Fields

        private const string sRootName = "UnfoldSettings";
        private static Settings _currentSettings;
        private static SettingsOptions _currentOptions;
        private static readonly int[] _aStandardDies = { 4, 6, 8, 10, 12, 16, 20, 25, 32, 40, 50, 63, 80, 100, 125, 160, 200, 250 };

        #endregion

        #region Properties

        /// <summary>The current settings (the settings file is read on first use).</summary>
        public static Settings _settings
        {
            get
            {
                EnsureLoaded();
                return _currentSettings;
            }
        }

        /// <summary>The current options (read with the settings).</summary>
        public static SettingsOptions _options
        {
            get
            {
                EnsureLoaded();
                return _currentOptions;
            }
        }

        /// <summary>Path of the settings file.</summary>
        public static string SettingsFilePath => Path.Combine(GetPathUser(), "Settings.xml");

        /// <summary>How the application was started.</summary>
        public static LufMode _eLufMode { get; set; } = LufMode.Normal;

        /// <summary>
        /// Licence level. No licence source exists here: always the unlicensed level DEMO.
        /// </summary>
        public static LType LevelType => LType.DEMO;

        /// <summary>Eyeshot licence key: empty, there is no licence here.</summary>
        public static string EyeShotLic => "";

        /// <summary>The batch test read by ReadTestFile, or null.</summary>
        public static TestFile _testFile { get; private set; }

        /// <summary>Viewport width in pixels.</summary>
        public static int _iViewportWidth => _options.ViewportWidth;
        /// <summary>Viewport height in pixels.</summary>
        public static int _iViewportHeight => _options.ViewportHeight;
        /// <summary>Display mode index of the design view.</summary>
        public static int DisplayModeD { get => _options.DisplayModeD; set => _options.DisplayModeD = value; }
        /// <summary>Display mode index of the import view.</summary>
        public static int DisplayModeOS { get => _options.DisplayModeOS; set => _options.DisplayModeOS = value; }
        /// <summary>Display mode of the import tab.</summary>
        public static ObjectSelectionDisplayMode OSDisplayMode { get => _options.OSDisplayMode; set => _options.OSDisplayMode = value; }
        /// <summary>Measure mode of the design view.</summary>
        public static int MeshMeasureDMode { get => _options.MeshMeasureDMode; set => _options.MeshMeasureDMode = value; }
        /// <summary>Measure mode of the import view.</summary>
        public static int MeshMeasureOSMode { get => _options.MeshMeasureOSMode; set => _options.MeshMeasureOSMode = value; }
        /// <summary>File format index of the parts list export.</summary>
        public static int ListPartsFileFormat { get => _options.ListPartsFileFormat; set => _options.ListPartsFileFormat = value; }
        /// <summary>Output folder of the exports.</summary>
        public static string OutputDirectory { get => _options.OutputDirectory; set => _options.OutputDirectory = value; }
        /// <summary>Modify the unfold DXF for PROFIRST.</summary>
        public static bool PFmodifyUnfoldDXF { get => _options.PFmodifyUnfoldDXF; set => _options.PFmodifyUnfoldDXF = value; }
        /// <summary>Keep the measures of the design view.</summary>
        public static bool MeshMeasureDKeep => _options.MeshMeasureDKeep;
        /// <summary>Keep the measures of the import view.</summary>
        public static bool MeshMeasureOSKeep => _options.MeshMeasureOSKeep;
        /// <summary>Ratio applied to the size of the texts.</summary>
        public static double RatioSizeFont => _options.RatioSizeFont;
        /// <summary>Second view of the four-views sheet.</summary>
        public static ViewType LayoutView2 => _options.LayoutView2;
        /// <summary>Third view of the four-views sheet.</summary>
        public static ViewType LayoutView3 => _options.LayoutView3;
        /// <summary>Ask the viewports for anti-aliasing.</summary>
        public static bool AskForAntiAliasing => _options.AskForAntiAliasing;
        /// <summary>Ask the viewports for Direct3D 9.3.</summary>
        public static bool AskForDirect3DLevel9_3 => _options.AskForDirect3DLevel9_3;
        /// <summary>Ask the viewports for hardware acceleration.</summary>
        public static bool AskForHardwareAcceleration => _options.AskForHardwareAcceleration;
        /// <summary>Show file previews in the open dialogs.</summary>
        public static bool AskForPreviewHandlers => _options.AskForPreviewHandlers;
        /// <summary>Reverse the zoom direction of the mouse wheel.</summary>
        public static bool AskForReverseMouseWheel => _options.AskForReverseMouseWheel;
        /// <summary>Draw the building lines in the unfold file.</summary>
        public static bool UnfoldFileDrawBuildingLines => _options.UnfoldFileDrawBuildingLines;
        /// <summary>Draw the folding lines in the unfold file.</summary>
        public static bool UnfoldFileDrawFoldingLines => _options.UnfoldFileDrawFoldingLines;
        /// <summary>Draw the V-die contact lines in the unfold file.</summary>
        public static bool UnfoldFileDrawVeContactLines => _options.UnfoldFileDrawVeContactLines;
        /// <summary>Orient the folding lines.</summary>
        public static bool NeedOrientedFoldingLine => _options.NeedOrientedFoldingLine;
        /// <summary>Treatment of holes in the V-die contact area (0 to 4).</summary>
        public static int UnfoldFileHoleInFoldProcess => _options.UnfoldFileHoleInFoldProcess;
        /// <summary>Crack oblong width set to the unfolded length.</summary>
        public static bool UnfoldFileHoleInFoldCrackSetOblongWidthToUnfoldedLength => _options.UnfoldFileHoleInFoldCrackSetOblongWidthToUnfoldedLength;
        /// <summary>Largest sheet thickness for cracks, in mm.</summary>
        public static string UnfoldFileHoleInFoldCrackSheetThicknessMax => _options.UnfoldFileHoleInFoldCrackSheetThicknessMax;
        /// <summary>Warn about holes in the V-die contact area.</summary>
        public static bool DisplayWarningMessageHolesInVeContactArea => _options.DisplayWarningMessageHolesInVeContactArea;
        /// <summary>Read the units of STEP files.</summary>
        public static bool UseSTEPFileCheckUnits => _options.UseSTEPFileCheckUnits;
        /// <summary>Save automatically during part detection.</summary>
        public static bool UseAutoSaveForDetection => _options.UseAutoSaveForDetection;
        /// <summary>Check the part volume after conversion.</summary>
        public static bool CheckPartVolumeAfterConversion => _options.CheckPartVolumeAfterConversion;
        /// <summary>Allowed volume difference in percent.</summary>
        public static double VolumeCheckAuthorizedTolerance => _options.VolumeCheckAuthorizedTolerance;
        /// <summary>Write a quotation file when a big file is loaded.</summary>
        public static bool CreateQLUAtLoadingOfBigFiles => _options.CreateQLUAtLoadingOfBigFiles;
        /// <summary>Add the detected parts to the batch log.</summary>
        public static bool AddDetectedPartsToLogFile => _options.AddDetectedPartsToLogFile;
        /// <summary>Add the parts not unfolded to the batch log.</summary>
        public static bool AddNotUnfoldedPartsToLogFile => _options.AddNotUnfoldedPartsToLogFile;
        /// <summary>Put the protective film in batch: 0 keep, 1 put.</summary>
        public static int PutProtectiveFilmBatch => _options.PutProtectiveFilmBatch;
        /// <summary>Export sheet-metal parts in quotations.</summary>
        public static bool UseQuotationExportSheetMetalProduct => _options.UseQuotationExportSheetMetalProduct;
        /// <summary>Export tubes in quotations.</summary>
        public static bool UseQuotationExportTubeProduct => _options.UseQuotationExportTubeProduct;
        /// <summary>Export other products in quotations.</summary>
        public static bool UseQuotationExportOthersProducts => _options.UseQuotationExportOthersProducts;
        /// <summary>Delete the whole welding chain in quotations.</summary>
        public static bool QuotationWeldingDeleteAllChain => _options.QuotationWeldingDeleteAllChain;
        /// <summary>Write the quantity in the exported 3D file names.</summary>
        public static bool Export3DWriteQuantityInFileName => _options.Export3DWriteQuantityInFileName;
        /// <summary>Creation method of the one-side mode.</summary>
        public static int OneSideCreationMethod => _options.OneSideCreationMethod;
        /// <summary>Repair the one-side surfaces automatically.</summary>
        public static bool OneSideAutoRepair => _options.OneSideAutoRepair;
        /// <summary>Add matter when holes are added.</summary>
        public static bool UseAddMatterForHoles => _options.UseAddMatterForHoles;
        /// <summary>Development options (names separated by ';').</summary>
        public static string DevelopmentOptions => _options.DevelopmentOptions;

        #endregion

        #region Settings file

        /// <summary>
        /// The user folder of the program (ApplicationData/Unfold, or ~/.unfold when there is no such folder),
        /// created when missing.
        /// </summary>
        public static string GetPathUser()
        {
            string sBase = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string sPath = string.IsNullOrEmpty(sBase)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".unfold")
                : Path.Combine(sBase, "Unfold");
            Directory.CreateDirectory(sPath);
            return sPath;
        }

        /// <summary>
        /// The current settings (the settings file is read on first use) with bCurrent; else the settings of the
        /// settings file are read again into the current settings (the options stay as they are) and returned.
        /// </summary>
        public static Settings ReadSettings(bool bCurrent)
        {
            EnsureLoaded();
            if (!bCurrent)
            {
                _currentSettings = ReadFile(SettingsFilePath)?.Settings ?? _currentSettings;
            }
            return _currentSettings;
        }

        /// <summary>
        /// Makes settings the current settings and, with bSaveToFile, writes the settings file (settings and options).
        /// </summary>
        public static void WriteSettings(Settings settings, bool bSaveToFile = true)
        {
            EnsureLoaded();
            _currentSettings = settings;
            if (bSaveToFile)
            {
                SerializerXML.SerializeToXMLFile(new SettingsFile { Settings = _currentSettings, Options = _currentOptions }, sRootName, SettingsFilePath);
            }
        }

        /// <summary>
        /// The settings of preset iPreset, read from SettingsN.xml in the user folder; a copy of the current
        /// settings when that preset file does not exist.
        /// </summary>
        public static Settings LoadSettings(int iPreset)
        {
            Settings preset = ReadFile(Path.Combine(GetPathUser(), "Settings" + iPreset + ".xml"))?.Settings;
            return preset ?? _settings.Clone();
        }

        private static void EnsureLoaded()
        {
            if (_currentSettings != null)
            {
                return;
            }

            SettingsFile file = ReadFile(SettingsFilePath);
            if (file == null)
            {
                file = new SettingsFile();
                MaterialUtilities.SetSettings(file.Settings, true);
                SerializerXML.SerializeToXMLFile(file, sRootName, SettingsFilePath);
            }
            _currentOptions = file.Options ?? new SettingsOptions();
            _currentSettings = file.Settings ?? new Settings();
        }

        private static SettingsFile ReadFile(string sFileName)
        {
            if (!File.Exists(sFileName))
            {
                return null;
            }
            try
            {
                return SerializerXML.DeserializeFromXMLFile(new SettingsFile(), sFileName);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        #endregion

        #region V-die table and material

        /// <summary>
        /// V-die table of a sheet thickness (air bending): openings from 6 to 12 times the thickness (with
        /// bStandardDies the standard die openings in that range, else 6, 8, 10 and 12 times the thickness), inner
        /// radius 0.16 x opening, minimal flange 0.7 x opening, rounded to 0.1 mm. With bApply the minimal flange
        /// of the current settings becomes the one of the row whose radius is nearest the current inner radius.
        /// </summary>
        public static List<VELineSettings> GetVESettings(bool bApply, double dThickness, bool bStandardDies)
        {
            List<double> lOpenings = bStandardDies
                ? _aStandardDies.Where(d => d >= 6 * dThickness && d <= 12 * dThickness).Select(d => (double)d).ToList()
                : new List<double> { 6 * dThickness, 8 * dThickness, 10 * dThickness, 12 * dThickness };
            if (lOpenings.Count == 0)
            {
                lOpenings.Add(_aStandardDies.OrderBy(d => Math.Abs(d - 8 * dThickness)).First());
            }

            List<VELineSettings> lTable = lOpenings.Select(dVE => new VELineSettings
            {
                _dVE = Math.Round(dVE, 1),
                _dIR = Math.Round(0.16 * dVE, 1),
                _dMF = Math.Round(0.7 * dVE, 1)
            }).ToList();

            if (bApply)
            {
                double dRadius = _settings.dInteriorRadius;
                _currentSettings.dBordMini = lTable.OrderBy(l => Math.Abs(l._dIR - dRadius)).First()._dMF;
            }
            return lTable;
        }

        /// <summary>
        /// Material of the current settings: protective film flag, material index, name, grade and thickness;
        /// names in upper case with bUpperCase. Returns the material index, or -1 when no material name is set.
        /// </summary>
        public static int GetMaterialInfo(out bool bProtectiveFilm, out int iMaterialIndex, out string sMaterialName, out string sMaterialType, out double dThickness, bool bUpperCase)
        {
            Settings settings = _settings;
            bProtectiveFilm = settings.bProtectiveFilm;
            iMaterialIndex = settings.iMaterialType;
            sMaterialName = settings.sMaterialName ?? "";
            sMaterialType = settings.sMaterialType ?? "";
            dThickness = settings.Ep;
            if (bUpperCase)
            {
                sMaterialName = sMaterialName.ToUpperInvariant();
                sMaterialType = sMaterialType.ToUpperInvariant();
            }
            return sMaterialName.Length == 0 ? -1 : iMaterialIndex;
        }

        #endregion

        #region PROFIRST and system

        /// <summary>Registry key of the PROFIRST CAM parameters.</summary>
        public const string sProfirstKey = @"HKEY_CURRENT_USER\Software\VB and VBA Program Settings\PROFIRST";

        /// <summary>
        /// Default setting iIndex of PROFIRST (value iIndex of its key DefaultSettings), empty when not set.
        /// </summary>
        public static string PFDefaultSettings(int iIndex)
        {
            return RegistryMgr.GetRegistryStrValue(sProfirstKey + @"\DefaultSettings", iIndex.ToString(), "", false);
        }

        /// <summary>
        /// User folder of PROFIRST (value PathUser of its key), the program's user folder when not set.
        /// </summary>
        public static string GetPROFIRST_VXXPathUser()
        {
            return RegistryMgr.GetRegistryStrValue(sProfirstKey, "PathUser", GetPathUser(), false);
        }

        /// <summary>
        /// Install folder of PROFIRST (value PathInstall of its key), empty when not installed.
        /// </summary>
        public static string GetProfirstInstallPath()
        {
            return RegistryMgr.GetRegistryStrValue(sProfirstKey, "PathInstall", "", false);
        }

        /// <summary>
        /// Turns the file previews of the open dialogs on or off (Explorer's ShowPreviewHandlers user setting).
        /// </summary>
        public static void SetPreviewHandlersConfiguration(bool bShow)
        {
            RegistryMgr.SaveRegistryStrValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced", "ShowPreviewHandlers", bShow ? "1" : "0", false);
        }

        #endregion

        #region Batch test

        /// <summary>
        /// Reads a batch test description (.tuf: lines "key=value" with keys QLF, 3DFolder, ComputeUnfold and
        /// OSDisplayMode; '#' starts a comment) into _testFile, keeping the current settings for its Recovery.
        /// _testFile is null when the file does not exist.
        /// </summary>
        public static void ReadTestFile(string sFileName)
        {
            _testFile = null;
            if (!File.Exists(sFileName))
            {
                return;
            }

            TestFile test = new TestFile { _savedSettings = _settings.Clone() };
            foreach (string sLine in File.ReadAllLines(sFileName))
            {
                int iEqual = sLine.IndexOf('=');
                if (sLine.TrimStart().StartsWith("#") || iEqual < 0)
                {
                    continue;
                }
                string sValue = sLine.Substring(iEqual + 1).Trim();
                switch (sLine.Substring(0, iEqual).Trim().ToUpperInvariant())
                {
                    case "QLF": test._sQLFfilename = sValue; break;
                    case "3DFOLDER": test._s3DFolderName = sValue; break;
                    case "COMPUTEUNFOLD": test._sComputeUnfold = sValue; break;
                    case "OSDISPLAYMODE": test._sOSDisplayMode = sValue; break;
                }
            }
            _testFile = test;
        }

        #endregion
    }
}
