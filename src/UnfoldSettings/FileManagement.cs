using System.IO;

namespace UnfoldSettings
{
    /// <summary>
    /// File-system helpers.
    /// </summary>
    public static class FileManagement
    {
        /// <summary>
        /// True when the folder exists; with bCreate a missing folder is created first.
        /// </summary>
        public static bool CheckDirectory(string sDirectory, bool bCreate = true)
        {
            if (string.IsNullOrEmpty(sDirectory))
            {
                return false;
            }
            if (bCreate && !Directory.Exists(sDirectory))
            {
                Directory.CreateDirectory(sDirectory);
            }
            return Directory.Exists(sDirectory);
        }

        /// <summary>Deletes the file when it exists.</summary>
        public static void Delete(string sFileName)
        {
            if (!string.IsNullOrEmpty(sFileName) && File.Exists(sFileName))
            {
                File.Delete(sFileName);
            }
        }

        /// <summary>Copies a file when it exists.</summary>
        public static void CopyFile(string sSource, string sDestination, bool bOverwrite)
        {
            if (!string.IsNullOrEmpty(sSource) && File.Exists(sSource))
            {
                File.Copy(sSource, sDestination, bOverwrite);
            }
        }

        /// <summary>True when the file exists.</summary>
        public static bool FileExists(string sFileName)
        {
            return !string.IsNullOrEmpty(sFileName) && File.Exists(sFileName);
        }
    }
}
