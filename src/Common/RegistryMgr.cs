using Microsoft.Win32;

namespace Common.RegistryManager
{
    /// <summary>
    /// User parameters kept in the registry under HKEY_CURRENT_USER\Software\Unfold (Mono keeps that registry in
    /// the user's folder). A name "Sub\Name" is the value Name of the subkey Sub.
    /// </summary>
    public static class RegistryMgr
    {
        #region Fields

        /// <summary>Registry key of the product's parameters.</summary>
        public const string sProductKey = @"HKEY_CURRENT_USER\Software\Unfold";

        #endregion

        #region Methods

        /// <summary>
        /// Stores a parameter of the product (written to storage at once; bFlush is kept for the callers).
        /// </summary>
        public static void SaveParameter(string sName, string sValue, bool bFlush = false)
        {
            SplitName(sName, out string sSubKey, out string sValueName);
            SaveRegistryStrValue(sSubKey, sValueName, sValue, bFlush);
        }

        /// <summary>
        /// Reads a parameter of the product, or sDefault when it is not stored; bFlush is accepted for symmetry
        /// with SaveParameter and has no effect on a read.
        /// </summary>
        public static string GetParameter(string sName, string sDefault = "", bool bFlush = false)
        {
            SplitName(sName, out string sSubKey, out string sValueName);
            return GetRegistryStrValue(sSubKey, sValueName, sDefault, bFlush);
        }

        /// <summary>
        /// Stores a string value; sKeyPath is a full path ("HKEY_CURRENT_USER\...") or a path under the product's key.
        /// </summary>
        public static void SaveRegistryStrValue(string sKeyPath, string sName, string sValue, bool bFlush = false)
        {
            string sFullPath = FullPath(sKeyPath);
            Registry.SetValue(sFullPath, sName, sValue ?? "");
            // written to storage at once whatever bFlush says: Mono keeps the registry in files, and a key left unsaved
            // is saved by its finalizer, which may clash with another save of the same key
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(sFullPath.Substring(sFullPath.IndexOf('\\') + 1)))
            {
                key?.Flush();
            }
        }

        /// <summary>
        /// Reads a string value, or sDefault when it is not stored; sKeyPath as in SaveRegistryStrValue.
        /// </summary>
        public static string GetRegistryStrValue(string sKeyPath, string sName, string sDefault, bool bFlush = false)
        {
            object oValue = Registry.GetValue(FullPath(sKeyPath), sName, null);
            return oValue == null ? sDefault : oValue.ToString();
        }

        private static string FullPath(string sKeyPath)
        {
            if (string.IsNullOrEmpty(sKeyPath))
            {
                return sProductKey;
            }
            return sKeyPath.StartsWith("HKEY_") ? sKeyPath : sProductKey + "\\" + sKeyPath;
        }

        private static void SplitName(string sName, out string sSubKey, out string sValueName)
        {
            int iSeparator = sName.LastIndexOf('\\');
            sSubKey = iSeparator < 0 ? "" : sName.Substring(0, iSeparator);
            sValueName = iSeparator < 0 ? sName : sName.Substring(iSeparator + 1);
        }

        #endregion
    }
}

namespace RegistryManager
{
    /// <summary>
    /// Forwards to Common.RegistryManager.RegistryMgr for the files that import only Common and write
    /// RegistryManager.RegistryMgr (a using does not import sub-namespaces).
    /// </summary>
    public static class RegistryMgr
    {
        /// <summary>See Common.RegistryManager.RegistryMgr.SaveParameter.</summary>
        public static void SaveParameter(string sName, string sValue, bool bFlush = false) => Common.RegistryManager.RegistryMgr.SaveParameter(sName, sValue, bFlush);

        /// <summary>See Common.RegistryManager.RegistryMgr.GetParameter.</summary>
        public static string GetParameter(string sName, string sDefault = "", bool bFlush = false) => Common.RegistryManager.RegistryMgr.GetParameter(sName, sDefault, bFlush);

        /// <summary>See Common.RegistryManager.RegistryMgr.SaveRegistryStrValue.</summary>
        public static void SaveRegistryStrValue(string sKeyPath, string sName, string sValue, bool bFlush = false) => Common.RegistryManager.RegistryMgr.SaveRegistryStrValue(sKeyPath, sName, sValue, bFlush);

        /// <summary>See Common.RegistryManager.RegistryMgr.GetRegistryStrValue.</summary>
        public static string GetRegistryStrValue(string sKeyPath, string sName, string sDefault, bool bFlush = false) => Common.RegistryManager.RegistryMgr.GetRegistryStrValue(sKeyPath, sName, sDefault, bFlush);
    }
}
