using System.Collections.Generic;
using System.IO;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    #region LUF autosave

    /// <summary>
    /// The autosaved design: the file autosave.luf in the user folder, offered back at the next start.
    /// </summary>
    public static class AutoLUFSaveManager
    {
        /// <summary>Path of the autosave file.</summary>
        public static string FilePath
        {
            get { return Path.Combine(SettingsManager.GetPathUser(), "autosave.luf"); }
        }

        /// <summary>True when an autosave file is there to be opened.</summary>
        public static bool IsAutoSaveAvailable
        {
            get { return File.Exists(FilePath); }
        }

        /// <summary>Drops the autosave file.</summary>
        public static void ResetAutoSave()
        {
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }
        }
    }

    #endregion

    #region QLU autosave

    /// <summary>
    /// Autosave of the parts detected in the imported 3D file: the quotation file (.qlu) beside the 3D file, rewritten
    /// when the detection changes.
    /// </summary>
    public static class AutoQLUSaveManger
    {
        private static string _sFilePath;

        private static bool _bPending;

        /// <summary>Starts the autosave of the current detection: its file is the imported 3D file with the .qlu extension.</summary>
        public static void Init()
        {
            string sFile = ViewportManager._viewportImport3D_FileName.FullFileName;
            _sFilePath = sFile == null ? null : Path.ChangeExtension(sFile, ".qlu");
            _bPending = _sFilePath != null;
        }

        /// <summary>Writes the detected parts to the autosave file (when Init found a 3D file and parts are detected).</summary>
        public static void AutoSave()
        {
            if (_sFilePath == null || ObjectSelection._PartDetection == null)
            {
                return;
            }
            ExportManager.ExportToQLU(_sFilePath, new List<List<PartDetectionTreeItem>> { ObjectSelection._PartDetection._lPartDetectionRoot });
            _bPending = false;
        }

        /// <summary>The model is about to be dropped: writes the detection if it was not saved yet, then ends the autosave.</summary>
        public static void NeedToSave()
        {
            if (_bPending)
            {
                AutoSave();
            }
            _sFilePath = null;
            _bPending = false;
        }
    }

    #endregion
}
