using System.Collections.Generic;

namespace UnfoldSettings
{
    #region Settings

    /// <summary>
    /// Sheet and bend parameters of the part being designed: thickness, inner radius, minimal flange, which face
    /// (inside/outside/middle) the dimensions refer to, material and notch size. Stored in the settings file.
    /// Public fields, because callers pass them by ref.
    /// </summary>
    public class Settings
    {
        /// <summary>Sheet thickness in mm.</summary>
        public double Ep = 2.0;

        /// <summary>Inner bend radius in mm.</summary>
        public double dInteriorRadius = 2.0;

        /// <summary>Minimal flange length in mm (0: from the V-die table).</summary>
        public double dBordMini;

        /// <summary>Face the start dimension refers to.</summary>
        public int iCota_startFace = 2;

        /// <summary>Face the first end dimension refers to.</summary>
        public int iCota_endFace0 = 1;

        /// <summary>Face the second end dimension refers to.</summary>
        public int iCota_endFace1 = 8;

        /// <summary>Face the third end dimension refers to (-1: none).</summary>
        public int iCota_endFace2 = -1;

        /// <summary>Material family, an index of MaterialUtilities.Materials.</summary>
        public int iMaterialType;

        /// <summary>Material name.</summary>
        public string sMaterialName = "";

        /// <summary>Material grade or tone.</summary>
        public string sMaterialType = "";

        /// <summary>True when the sheet carries a protective film.</summary>
        public bool bProtectiveFilm;

        /// <summary>Notch (bend relief) depth in mm.</summary>
        public double dNotchDepth;

        /// <summary>Notch (bend relief) width in mm.</summary>
        public double dNotchWidth;

        /// <summary>
        /// Returns a copy of these settings.
        /// </summary>
        public Settings Clone()
        {
            return (Settings)MemberwiseClone();
        }
    }

    /// <summary>
    /// One row of the V-die table: inner radius obtained, V opening, minimal flange.
    /// </summary>
    public class VELineSettings
    {
        /// <summary>Inner radius in mm.</summary>
        public double _dIR;

        /// <summary>V-die opening in mm.</summary>
        public double _dVE;

        /// <summary>Minimal flange length in mm.</summary>
        public double _dMF;
    }

    /// <summary>
    /// The V-die table of a user, as the one-side mode takes it.
    /// </summary>
    public class UserProfile
    {
        /// <summary>Rows of the table.</summary>
        public List<VELineSettings> _lVESettings = new List<VELineSettings>();

        /// <summary>Wraps a V-die table.</summary>
        public static implicit operator UserProfile(List<VELineSettings> lVESettings)
        {
            return new UserProfile { _lVESettings = lVESettings };
        }
    }

    /// <summary>
    /// Description of a batch test (.tuf file, lines "key=value"): QLF, 3DFolder, ComputeUnfold, OSDisplayMode.
    /// </summary>
    public class TestFile
    {
        /// <summary>Quotation list file (.qlf) the test runs.</summary>
        public string _sQLFfilename = "";

        /// <summary>Folder of the 3D files the test imports.</summary>
        public string _s3DFolderName = "";

        /// <summary>How the unfold is written ("raw", "raw_foldingfile" or empty for the normal output).</summary>
        public string _sComputeUnfold = "";

        /// <summary>Display mode of the import tab ("parts_detect_view" or "files").</summary>
        public string _sOSDisplayMode = "";

        /// <summary>Settings in force before the test, put back by Recovery.</summary>
        internal Settings _savedSettings;

        /// <summary>
        /// Puts back the settings that were in force before the test was read.
        /// </summary>
        public void Recovery()
        {
            if (_savedSettings != null)
            {
                SettingsManager.WriteSettings(_savedSettings, true);
            }
        }
    }

    /// <summary>
    /// One material row of a quotation list: "@mat;materialBase;toneName;...".
    /// </summary>
    public class MaterialQuotationEntry
    {
        /// <summary>Material family index.</summary>
        public int _iMaterialBase;

        /// <summary>Material grade or tone name.</summary>
        public string _sMaterialToneName;

        /// <summary>
        /// Reads the row from its fields.
        /// </summary>
        public MaterialQuotationEntry(List<string> lsFields)
        {
            _iMaterialBase = lsFields.Count > 1 ? StringProcess.GetInteger(lsFields[1]) : 0;
            _sMaterialToneName = lsFields.Count > 2 ? lsFields[2].Trim() : "";
        }
    }

    #endregion

    #region Alias targets

    /// <summary>Target of an alias some files declare; holds nothing.</summary>
    internal static class Constants
    {
    }

    /// <summary>Target of an alias some files declare; holds nothing.</summary>
    internal static class Texture
    {
    }

    #endregion
}
