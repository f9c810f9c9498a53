/*
 * Runs a quotation workflow over a list of 3D files. Init either reads a .QLF text file, made of
 * file names and "@mat;" material lines, or takes a list directly; both reset the current index to
 * -1. The Load*File methods move the index and import the chosen file into the design control when
 * the LUF mode is PartModified or PartOnly. ProcessCurrentAndNextFile hands the list and the index
 * to BatchMode, or resumes BatchMode after a pause. AddQLU and AddQLUWelding collect, for each
 * STEP file, lists of info strings that WriteQLU writes to a .qlu next to the .QLF. All state is
 * static and shared by these calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Common;
using log4net;
using ProfirstDataBaseManager;
using UnfoldFileFormat;
using UnfoldSettings;
using UnfoldFileProcessing;

namespace ZenriVo
{
    public static class QuotationMode
    {
        private static readonly ILog log =
            LogManager.GetLogger(typeof(QuotationMode));

        public static List<MaterialQuotationEntry> _lMaterials;

        public static List<String> _lFileNames;
        /// <summary>
        /// -1 means no file has been chosen yet, so NextFile from there returns index 0.
        /// </summary>
        public static Int32 _iCurrentFileIndex;
        private static UCFDesign _UCD;

        private static UCFObjectSelection _UCOS;

        /// <summary>
        /// Null after the list-based Init, and WriteQLU then writes nothing.
        /// </summary>
        private static String _sQLUFFileName;

        //pour chaque fichier LUF, une les pars modified ou Freezee, la/les tubes,...
        private static List<List<String>> _lQLUFiles;

        //pour deteminer une pause dans la bouble: 
        private static Boolean _bPause;
        /// <summary>
        /// Raised on every Pause call, with the new pause state.
        /// </summary>
        public static event BoolEventHandler _QuotationPauseChanged;

        public static Int32 Init(String sQLUFFileName, UCFDesign UCD, UCFObjectSelection UCOS)
        {
            if (UnfoldSettings.LogCustomManager.NeedLog()) { UnfoldSettings.LogCustomManager.WriteLog(new List<String>() { "QuotationMode: Init()", "sQLUFFileName: " + sQLUFFileName }); }

            // These two global settings change for the whole application, not only for quotation.
            UnfoldSettings.SettingsManager.PFmodifyUnfoldDXF = false;

            UnfoldSettings.SettingsManager.OSDisplayMode = ObjectSelectionDisplayMode.BOTH;
            _UCD = UCD;
            _UCOS = UCOS;

            _iCurrentFileIndex = -1;

            // Each inner list starts with a STEP file name, followed by the info strings from
            // AddQLU and AddQLUWelding.
            _lQLUFiles = new List<List<String>>();

            _bPause = false;
            _sQLUFFileName = sQLUFFileName;

            // Cleared here; every Load*File call sets it again before loading.
            UserMode.IsLoadingQuotationPreviousOrNextFile = false;

            Int32 iRetCode = ReadQLF(_sQLUFFileName);

            return iRetCode;
        }

        /// <summary>
        /// Leaves the global settings and _lMaterials untouched, and always returns 0.
        /// </summary>
        public static Int32 Init(List<String> lsMulti3DFiles, UCFDesign UCD, UCFObjectSelection UCOS)
        {
            _UCD = UCD;
            _UCOS = UCOS;

            _iCurrentFileIndex = -1;

            _lQLUFiles = new List<List<String>>();

            _bPause = false;
            _sQLUFFileName = null;
            _lFileNames = lsMulti3DFiles;

            return 0;
        }

        /// <summary>
        /// Always returns 0; with an empty list the file name is null and Load imports nothing, but
        /// the loading flag is still set.
        /// </summary>
        public static Int32 LoadFirstFile()
        {
            UserMode.IsLoadingQuotationPreviousOrNextFile = true;
            String s3DFileName = FirstFile();

            Load(s3DFileName);

            return 0;
        }
        public static Int32 LoadPreviousFile()
        {
            UserMode.IsLoadingQuotationPreviousOrNextFile = true;
            String s3DFileName = PreviousFile();

            Load(s3DFileName);

            return 0;
        }
        public static Int32 LoadNextFile()
        {
            UserMode.IsLoadingQuotationPreviousOrNextFile = true;
            String s3DFileName = NextFile();

            Load(s3DFileName);

            return 0;
        }

        /// <summary>
        /// When paused, this unpauses and lets BatchMode continue from its own state. Otherwise it
        /// starts a new batch at the current index, which Report then reads from the list, so a
        /// file must have been chosen first.
        /// </summary>
        public static Int32 ProcessCurrentAndNextFile()
        {
            if (_bPause)
            {
                Pause(false);
                BatchMode.Process(_UCOS);
            }
            else
            {
                UCFObjectSelection.FullCycle = true;
                BatchMode.Init(_UCOS, true);
                // BatchMode gets the same list instance, not a copy.
                BatchMode._lsFilesToImport = _lFileNames;
                BatchMode._iFileReadIndex = _iCurrentFileIndex;

                BatchMode.Report.Add("***" + BatchMode._lsFilesToImport[BatchMode._iFileReadIndex] + "***");

                BatchMode.Process(_UCOS);
            }
            return 0;
        }

        /// <summary>
        /// The pause flag and BatchModeIsRunning are always opposite; the event fires even when the
        /// state does not change.
        /// </summary>
        public static void Pause(Boolean bEnable)
        {
            _bPause = bEnable;
            UserMode.BatchModeIsRunning = !bEnable;
            QuotationPauseChanged(new BoolEventArgs(bEnable));
        }

        /// <summary>
        /// At the end of the list it returns null and leaves the index alone. Example: with 3 files
        /// and index 2, iIndex is 3, so the result is null and the index stays 2.
        /// </summary>
        public static String NextFile()
        {
            String s3DFile = null;
            if ((_lFileNames != null) && (_lFileNames.Count > 0))
            {
                Int32 iIndex = _iCurrentFileIndex + 1;

                if (iIndex < _lFileNames.Count)
                {
                    _iCurrentFileIndex = iIndex;
                    s3DFile = _lFileNames[iIndex];
                }
            }
            return s3DFile;
        }

        private static String FirstFile()
        {
            String s3DFile = null;
            if ((_lFileNames != null) && (_lFileNames.Count > 0))
            {
                _iCurrentFileIndex = 0;
                s3DFile = _lFileNames[0];
            }
            return s3DFile;
        }

        /// <summary>
        /// At index 0, and also at -1, the new index is below 0, so it returns null and the index
        /// stays as it was.
        /// </summary>
        private static String PreviousFile()
        {
            String s3DFile = null;
            if ((_lFileNames != null) && (_lFileNames.Count > 0))
            {
                Int32 iIndex = _iCurrentFileIndex - 1;
                if (iIndex > -1)
                {
                    _iCurrentFileIndex = iIndex;
                    s3DFile = _lFileNames[iIndex];
                }
            }
            return s3DFile;
        }

        /// <summary>
        /// Always returns 0. It does nothing when the name or the design control is null, or when
        /// the LUF mode is neither PartModified nor PartOnly.
        /// </summary>
        public static Int32 Load(String s3DFileName)
        {
            Int32 iRetVal = 0;

            if ((s3DFileName != null) && (_UCD != null))
            {
                //launche 3D import
                if ((SettingsManager._eLufMode == LufMode.PartModified) || (SettingsManager._eLufMode == LufMode.PartOnly))
                {
                    // The counter is notified and the viewport reset before the single file is
                    // imported.
                    _UCOS.QuotationCounterChanged();

                    _UCD.ResetViewport();
                    _UCD.LauchImportFromFileType(new List<String>() { s3DFileName }, false, false, false, false);
                }
            }

            return iRetVal;
        }

        //-------------------------------------------------------------------------------------------------
        // Read the .QLF text file
        //
        // sFileName FileName Full path name
        //-------------------------------------------------------------------------------------------------
        public static Int32 ReadQLF(String sFileName)
        {
            // Stays -1 unless the whole file is read and the counts match. Example: 3 file lines
            // and 3 "@mat;" lines give 0; 3 and 2 give -1.
            Int32 iRetVal = -1;
            // Both lists are replaced even when the file does not exist, so a failed read leaves
            // them empty.
            _lFileNames = new List<string>();
            _lMaterials = new List<MaterialQuotationEntry>();


            if (File.Exists(sFileName))
            {
                using (StreamReader sr = new StreamReader(sFileName, Encoding.Default))
                {
                    while (!sr.EndOfStream)
                    {
                        String sLine = sr.ReadLine();

                        // An "@mat;" line must split into exactly 5 fields. Otherwise the method
                        // returns -1 at once, keeping the entries read so far and skipping the
                        // log.
                        if (sLine.StartsWith("@mat;"))
                        {
                            List<String> lsDelimitedLine = StringProcess.GetData(sLine, ';');
                            if(lsDelimitedLine.Count != 5)
                            {
                                return iRetVal;
                            }
                            _lMaterials.Add(new MaterialQuotationEntry(lsDelimitedLine));
                        }
                        else 
                        { 
                            // Blank lines and lines starting with "#" are skipped; every other
                            // line is taken as a file name, as written.
                            if(!String.IsNullOrEmpty(sLine) && !sLine.StartsWith("#"))
                            {
                                _lFileNames.Add(sLine);
                            }
                        }
                    }
                    sr.Close();
                }

                // Check if the file list is complete:
                if (_lFileNames.Count == _lMaterials.Count)
                {
                    iRetVal = 0;
                }
            }

            // Logs the file names that were read, when custom logging is enabled.
            if (UnfoldSettings.LogCustomManager.NeedLog()) { List<String> lsLog = new List<String>(); lsLog.Add("QuotationMode: ReadQLF()");lsLog.Add("_lFileNames: "); lsLog.AddRange(_lFileNames); UnfoldSettings.LogCustomManager.WriteLog(lsLog); }

            return iRetVal;
        }

        /// <summary>
        /// Ignores calls with a null STEP file or block name. It finds the first list that holds
        /// the STEP name in any position and adds the block's info only if that list does not
        /// already contain the block name. Otherwise it starts a new list with the STEP name first.
        /// </summary>
        public static void AddQLU(String sSTEPFileName, String sBlockName, String sDXFFileName)
        {
            if ((sSTEPFileName != null) && (sBlockName != null))
            {
                Boolean bFound = false;
                foreach (List<String> list in _lQLUFiles)
                {
                    if (list.Contains(sSTEPFileName))
                    {
                        if (!list.Contains(sBlockName))
                        {
                            List<String> lsInfo = PartDetection.AddInfos(ObjectSelection._PartDetection.GetItem(sBlockName), sDXFFileName);
                            if ((lsInfo != null) && (lsInfo.Count > 0))
                            {
                                list.AddRange(lsInfo);
                            }
                        }
                        bFound = true;
                        break;
                    }
                }

                if (!bFound)
                {
                    List<String> lsQLUFile = new List<String>() { sSTEPFileName };
                    List<String> lsInfo = PartDetection.AddInfos(ObjectSelection._PartDetection.GetItem(sBlockName), sDXFFileName);
                    if ((lsInfo != null) && (lsInfo.Count > 0))
                    {
                        lsQLUFile.AddRange(lsInfo);
                    }
                    _lQLUFiles.Add(lsQLUFile);
                }
            }
        }

        /// <summary>
        /// Adds welding info only to an existing list for this STEP file; if there is none, nothing
        /// is recorded.
        /// </summary>
        public static void AddQLUWelding(String sSTEPFileName)
        {
            if (sSTEPFileName != null)
            {
                foreach (List<String> list in _lQLUFiles)
                {
                    if (list.Contains(sSTEPFileName))
                    {
                        List<String> lsInfo = ExportManager.AddWeldingInfos();
                        if ((lsInfo != null) && (lsInfo.Count > 0))
                        {
                            list.AddRange(lsInfo);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The output path is the .QLF path with a new extension, so "job.qlf" becomes "job.qlu".
        /// </summary>
        public static void WriteQLU()
        {
            if (_sQLUFFileName != null)
            {
                //Create the new QLU File Path Name
                String sQLUFileName = Path.ChangeExtension(_sQLUFFileName, ".qlu");
                ExportManager.WriteQLU(sQLUFileName, _lQLUFiles);
            }
        }

        /// <summary>
        /// Sets up the icon generator's viewport and then writes the bitmap files from the
        /// object-selection viewport, but only when a selection control was given to Init.
        /// </summary>
        public static void CreateEMFFile()
        {
            PartIconGenerator.InitializeViewPortLayout();
            if (_UCOS != null)
            {
                PartIconGenerator.CreateBitmapFiles(_UCOS.vObjectSelectionViewport);
            }
        }

        /// <summary>
        /// True when the template ID matches any of the three tube templates; null gives false.
        /// </summary>
        public static Boolean IsTube(ProductTemplateEntry selectedModel)
        {
            Boolean bRetVal = false;

            if (selectedModel != null)
            {
                bRetVal = GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE2) == selectedModel.IdProductTemplate ||
                    GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE1) == selectedModel.IdProductTemplate ||
                    GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE) == selectedModel.IdProductTemplate;
            }
            return bRetVal;
        }

        /// <summary>
        /// Raised only when there are subscribers, and runs synchronously on the caller's thread.
        /// </summary>
        public static void QuotationPauseChanged(BoolEventArgs args)
        {
            if (_QuotationPauseChanged != null)
            {
                _QuotationPauseChanged(args);
            }
        }
    }
}
