using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace RalnefenUnfoldResources
{
    /// <summary>
    /// The program's texts, read from LocalizationResources.resx (compiled into the program) through a
    /// ResourceManager. Status bar message keys are read through GetString.
    /// </summary>
    public static class LocalizationResources
    {
        #region Fields

        private static ResourceManager _resourceManager;

        #endregion

        #region Methods

        /// <summary>
        /// The text of a resource key in the current UI culture, or the key itself when there is no such text.
        /// </summary>
        public static string GetString(string sKey)
        {
            if (string.IsNullOrEmpty(sKey))
            {
                return "";
            }
            return ResourceManager.GetString(sKey, CultureInfo.CurrentUICulture) ?? sKey;
        }

        /// <summary>
        /// The text of a resource key with its placeholders ({0}, {1}...) filled from aParameters.
        /// </summary>
        public static string GetString(string sKey, object[] aParameters)
        {
            string sText = GetString(sKey);
            return aParameters == null || aParameters.Length == 0 ? sText : string.Format(CultureInfo.CurrentCulture, sText, aParameters);
        }

        private static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    Assembly assembly = typeof(LocalizationResources).Assembly;
                    string sName = assembly.GetManifestResourceNames().First(s => s.EndsWith("LocalizationResources.resources"));
                    _resourceManager = new ResourceManager(sName.Substring(0, sName.Length - ".resources".Length), assembly);
                }
                return _resourceManager;
            }
        }

        #endregion

        #region Texts

        /// <summary>Resource text AlignToFaceTooltip.</summary>
        public static string AlignToFaceTooltip => GetString("AlignToFaceTooltip");

        /// <summary>Resource text AppTitle.</summary>
        public static string AppTitle => GetString("AppTitle");

        /// <summary>Resource text BACK.</summary>
        public static string BACK => GetString("BACK");

        /// <summary>Resource text BOTTOM.</summary>
        public static string BOTTOM => GetString("BOTTOM");

        /// <summary>Resource text BatchModeIsRunning.</summary>
        public static string BatchModeIsRunning => GetString("BatchModeIsRunning");

        /// <summary>Resource text Converting.</summary>
        public static string Converting => GetString("Converting");

        /// <summary>Resource text DemlogInfo.</summary>
        public static string DemlogInfo => GetString("DemlogInfo");

        /// <summary>Resource text DisplayModeTooltip.</summary>
        public static string DisplayModeTooltip => GetString("DisplayModeTooltip");

        /// <summary>Resource text EngravingTwoSides.</summary>
        public static string EngravingTwoSides => GetString("EngravingTwoSides");

        /// <summary>Resource text Error.</summary>
        public static string Error => GetString("Error");

        /// <summary>Resource text FRONT.</summary>
        public static string FRONT => GetString("FRONT");

        /// <summary>Resource text FileInfo_Material.</summary>
        public static string FileInfo_Material => GetString("FileInfo_Material");

        /// <summary>Resource text FileInfo_MaterialType.</summary>
        public static string FileInfo_MaterialType => GetString("FileInfo_MaterialType");

        /// <summary>Resource text FileInfo_Quantity.</summary>
        public static string FileInfo_Quantity => GetString("FileInfo_Quantity");

        /// <summary>Resource text FileInfo_Thickness.</summary>
        public static string FileInfo_Thickness => GetString("FileInfo_Thickness");

        /// <summary>Resource text FileNotExist.</summary>
        public static string FileNotExist => GetString("FileNotExist");

        /// <summary>Resource text InfoHoleProcessedInVeContactArea.</summary>
        public static string InfoHoleProcessedInVeContactArea => GetString("InfoHoleProcessedInVeContactArea");

        /// <summary>Resource text LEFT.</summary>
        public static string LEFT => GetString("LEFT");

        /// <summary>Resource text LicenseInfo0.</summary>
        public static string LicenseInfo0 => GetString("LicenseInfo0");

        /// <summary>Resource text Loading.</summary>
        public static string Loading => GetString("Loading");

        /// <summary>Resource text NextViewTooltip.</summary>
        public static string NextViewTooltip => GetString("NextViewTooltip");

        /// <summary>Resource text NoName.</summary>
        public static string NoName => GetString("NoName");

        /// <summary>Resource text ObjectSelection0.</summary>
        public static string ObjectSelection0 => GetString("ObjectSelection0");

        /// <summary>Resource text PanToolTip.</summary>
        public static string PanToolTip => GetString("PanToolTip");

        /// <summary>Resource text PreviousViewTooltip.</summary>
        public static string PreviousViewTooltip => GetString("PreviousViewTooltip");

        /// <summary>Resource text ProfilFailed1.</summary>
        public static string ProfilFailed1 => GetString("ProfilFailed1");

        /// <summary>Resource text ProfilFailed2.</summary>
        public static string ProfilFailed2 => GetString("ProfilFailed2");

        /// <summary>Resource text ProfilFailed4.</summary>
        public static string ProfilFailed4 => GetString("ProfilFailed4");

        /// <summary>Resource text QuestionAutosave.</summary>
        public static string QuestionAutosave => GetString("QuestionAutosave");

        /// <summary>Resource text QuestionExit.</summary>
        public static string QuestionExit => GetString("QuestionExit");

        /// <summary>Resource text QuestionSave.</summary>
        public static string QuestionSave => GetString("QuestionSave");

        /// <summary>Resource text QuestionSheetThickness.</summary>
        public static string QuestionSheetThickness => GetString("QuestionSheetThickness");

        /// <summary>Resource text RIGHT.</summary>
        public static string RIGHT => GetString("RIGHT");

        /// <summary>Resource text RotateToolTip.</summary>
        public static string RotateToolTip => GetString("RotateToolTip");

        /// <summary>Resource text TOP.</summary>
        public static string TOP => GetString("TOP");

        /// <summary>Resource text UnFoldingInfoRadius.</summary>
        public static string UnFoldingInfoRadius => GetString("UnFoldingInfoRadius");

        /// <summary>Resource text UnFoldingInfoVe.</summary>
        public static string UnFoldingInfoVe => GetString("UnFoldingInfoVe");

        /// <summary>Resource text UnknownSheetThickness01.</summary>
        public static string UnknownSheetThickness01 => GetString("UnknownSheetThickness01");

        /// <summary>Resource text UnknownSheetThickness02.</summary>
        public static string UnknownSheetThickness02 => GetString("UnknownSheetThickness02");

        /// <summary>Resource text UseAutoRepair.</summary>
        public static string UseAutoRepair => GetString("UseAutoRepair");

        /// <summary>Resource text UserInfoDragAndDrop.</summary>
        public static string UserInfoDragAndDrop => GetString("UserInfoDragAndDrop");

        /// <summary>Resource text UserInfoImport0.</summary>
        public static string UserInfoImport0 => GetString("UserInfoImport0");

        /// <summary>Resource text UserInfoImport1.</summary>
        public static string UserInfoImport1 => GetString("UserInfoImport1");

        /// <summary>Resource text WOptionsCheck.</summary>
        public static string WOptionsCheck => GetString("WOptionsCheck");

        /// <summary>Resource text Warning.</summary>
        public static string Warning => GetString("Warning");

        /// <summary>Resource text WarningBordMini.</summary>
        public static string WarningBordMini => GetString("WarningBordMini");

        /// <summary>Resource text WarningHoleInVeContactArea.</summary>
        public static string WarningHoleInVeContactArea => GetString("WarningHoleInVeContactArea");

        /// <summary>Resource text WarningHoleNotCutInVeContactArea.</summary>
        public static string WarningHoleNotCutInVeContactArea => GetString("WarningHoleNotCutInVeContactArea");

        /// <summary>Resource text Welding_SemiAuto.</summary>
        public static string Welding_SemiAuto => GetString("Welding_SemiAuto");

        /// <summary>Resource text ZoomFitToolTip.</summary>
        public static string ZoomFitToolTip => GetString("ZoomFitToolTip");

        /// <summary>Resource text ZoomToolTip.</summary>
        public static string ZoomToolTip => GetString("ZoomToolTip");

        /// <summary>Resource text ZoomWindowToolTip.</summary>
        public static string ZoomWindowToolTip => GetString("ZoomWindowToolTip");

        #endregion
    }
}
