using System.Collections.Generic;
using Common.RegistryManager;

namespace UnfoldSettings
{
    /// <summary>
    /// The last opened files, kept in the registry parameters RecentFiles\1 (most recent) to RecentFiles\5.
    /// </summary>
    public static class RecentFiles
    {
        #region Fields

        private const int iMaxRecentFiles = 5;

        #endregion

        #region Properties

        /// <summary>The recent files, the oldest first and the most recent last.</summary>
        public static List<string> SRecentFiles
        {
            get
            {
                List<string> lFiles = new List<string>();
                for (int i = iMaxRecentFiles; i >= 1; i--)
                {
                    string sFile = RegistryMgr.GetParameter(@"RecentFiles\" + i, "");
                    if (sFile.Length > 0)
                    {
                        lFiles.Add(sFile);
                    }
                }
                return lFiles;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Makes sFileName the most recent file, dropping the oldest beyond five.
        /// </summary>
        public static void AddToRecentFiles(string sFileName)
        {
            List<string> lFiles = SRecentFiles;
            lFiles.RemoveAll(s => string.Equals(s, sFileName, System.StringComparison.OrdinalIgnoreCase));
            lFiles.Add(sFileName);
            for (int i = 1; i <= iMaxRecentFiles; i++)
            {
                int iIndex = lFiles.Count - i;
                RegistryMgr.SaveParameter(@"RecentFiles\" + i, iIndex >= 0 ? lFiles[iIndex] : "");
            }
        }

        #endregion
    }
}
