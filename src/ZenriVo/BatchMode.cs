/*
 * Runs a batch conversion one part at a time, keeping all of its state in static fields. Init
 * resets the counters and reports and records which blocks the user selected. ImportMultiFiles
 * builds the file list for the current SettingsManager._eLufMode and opens the first file. Process
 * and NextBlock then search the object tree or the part detection list for the next pending part
 * and start its conversion; when a file has no pending part left, NextFile imports the next one.
 * When the files run out, WorkCompleted writes and opens the log, or exits. Each part's results
 * come in through UpdateConvertInfosForCurrentPart and are sorted into the error, warning or
 * success lists by ReportCurrentPart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using static devDept.Eyeshot.Environment;
using UnfoldFileFormat;
using UnfoldSettings;
using devDept.Graphics;
using ProfirstDataBaseManager;

namespace ZenriVo
{
    #region Batch mode

    public static class BatchMode
    {
        private static readonly log4net.ILog log = log4net.LogManager.
            GetLogger(typeof(BatchMode));

        /// <summary>
        /// Raised by the progress update methods; when nothing is subscribed they build no event
        /// data and do nothing.
        /// </summary>
        public static event UnfoldSettings.StatusBarEventHandler _MainStatusBarEH;
        /// <summary>
        /// Selection control set by Init and Process; the batch sends conversion, import, cancel
        /// and visibility calls to it.
        /// </summary>
        private static UCFObjectSelection _UCF_OS;

        /// <summary>
        /// Stopwatch for the whole batch, started in Init and stopped in DisplayLog for the elapsed
        /// time in the log header.
        /// </summary>
        private static Stopwatch _sw;
        /// <summary>
        /// Restarted by each FindBlock overload when a part is sent to conversion and stopped by
        /// StopPartProcessingTime. It is only assigned there, so ReportCurrentPart expects a part
        /// to have been started.
        /// </summary>
        private static Stopwatch _PartProcessingTime;
        private static string _sLastUnfoldedFileName = null;
        public static string LastUnfoldedFileName
        {
            get { return BatchMode._sLastUnfoldedFileName; }
            set { BatchMode._sLastUnfoldedFileName = value; }
        }

        /// <summary>
        /// Null until ImportMultiFiles resolves the list; NextFile walks it with _iFileReadIndex.
        /// </summary>
        public static List<string> _lsFilesToImport;
        /// <summary>
        /// When not null, FindBlock only accepts parts whose name is in this list; null lets every
        /// block through. NextFile clears it for the QLU_Generation_unfold_log_file and
        /// Multi_file_import modes.
        /// </summary>
        private static List<string> _lsSelectedBlockNames;

        /// <summary>
        /// Starts at -1, so the first NextFile call moves it to 0.
        /// </summary>
        public static int _iFileReadIndex;
        private static int _iBlockReadIndex;
        /// <summary>
        /// Percentage reached inside the current block, set by UpdateCurrentBlockProgression and
        /// reset to 0 whenever a new block starts.
        /// </summary>
        private static int _iObjectProgressIndex;

        private static int _iErrors;
        public static int Errors
        {
            get { return _iErrors; }
            set { _iErrors = value; }
        }

        private static int _iWarnings;
        public static int Warnings
        {
            get { return _iWarnings; }
            set { _iWarnings = value; }
        }

        //Generic report
        private static List<string> _lsReport;
        public static List<string> Report
        {
            get { return BatchMode._lsReport; }
            set { BatchMode._lsReport = value; }
        }

        private static List<string> _lsReportOK;
        public static List<string> ReportOK
        {
            get { return BatchMode._lsReportOK; }
            set { BatchMode._lsReportOK = value; }
        }

        private static List<string> _lsReportWarning;
        public static List<string> ReportWarning
        {
            get { return BatchMode._lsReportWarning; }
            set { BatchMode._lsReportWarning = value; }
        }

        private static List<string> _lsReportError;
        public static List<string> ReportError
        {
            get { return BatchMode._lsReportError; }
            set { BatchMode._lsReportError = value; }
        }

        /// <summary>
        /// Results of the part being converted, filled by UpdateConvertInfosForCurrentPart and read
        /// by ReportCurrentPart.
        /// </summary>
        private static string _sCurrentPartResult;
        private static List<string> _lCurrentPartErrors;
        private static List<string> _lCurrentPartWarnings;

        /// <summary>
        /// When true, the progress bar splits 100 % evenly between the files before dividing each
        /// file's share between its blocks.
        /// </summary>
        private static bool _bMultipleFiles;
        /// <summary>
        /// Set by AbortProcess so NextBlock stops searching; only Init clears it again.
        /// </summary>
        private static bool _bAbortProcess;

        /// <summary>
        /// Stops the part timer and formats it. Days, hours and minutes are added only when they
        /// are not zero, and seconds are always added. Each value is a component of the TimeSpan,
        /// not a total. For example, 65 minutes 5 seconds gives "[Time : 1 hour(s) 5 minute(s) 5
        /// second(s)]".
        /// </summary>
        public static string StopPartProcessingTime()
        {
            _PartProcessingTime.Stop();

            string sTime = "[Time :";
            if (_PartProcessingTime.Elapsed.Days > 0)
                sTime += " " + _PartProcessingTime.Elapsed.Days + " day(s)";
            if (_PartProcessingTime.Elapsed.Hours > 0)
                sTime += " " + _PartProcessingTime.Elapsed.Hours + " hour(s)";
            if (_PartProcessingTime.Elapsed.Minutes > 0)
                sTime += " " + _PartProcessingTime.Elapsed.Minutes + " minute(s)";
            sTime += " " + _PartProcessingTime.Elapsed.Seconds + " second(s)";
            sTime += "]";

            return sTime;
        }

        /// <summary>
        /// Prepares a new batch. It does nothing when no selection control is given. While a batch
        /// is already running it shows a warning and leaves every field as it is.
        /// </summary>
        public static void Init(UCFObjectSelection UCF_OS, bool bMultipleFiles)
        {
            if (UCF_OS == null)
                return;
            if (UserMode.BatchModeIsRunning) // Already running
            {
                System.Windows.Forms.MessageBox.Show(RalnefenUnfoldResources.LocalizationResources.BatchModeIsRunning,
                    RalnefenUnfoldResources.LocalizationResources.Warning, System.Windows.Forms.MessageBoxButtons.OK);
                return;
            }

            // Started here, so the time in the log includes the file imports as well as the
            // conversions.
            _sw = Stopwatch.StartNew();

            _UCF_OS = UCF_OS;

            _lsReport = new List<string>();
            _lsReportOK = new List<string>();
            _lsReportWarning = new List<string>();
            _lsReportError = new List<string>();
            _iErrors = 0;
            _iWarnings = 0;
            _bMultipleFiles = bMultipleFiles;
            _lsFilesToImport = null;
            _bAbortProcess = false;

            // The indices start at -1 so that the first file and the first block found both become
            // index 0.
            _iFileReadIndex = -1;
            _iBlockReadIndex = -1;
            _iObjectProgressIndex = 0;

            //Récupération de la liste des composants sélectionnés par l'utilisateur
            if (ObjectSelection._PartDetection != null && ObjectSelection._PartDetection._bEnable)
            {
                // With part detection on, only the parts ticked for unfold go into the filter.
                // Their ProcessState is reset to 0 so FindBlock treats them as pending again.
                _lsSelectedBlockNames = new List<string>();

                foreach (PartDetectionTreeItem pdti in ObjectSelection._PartDetection._lPartDetectionRoot)
                {
                    if (pdti.ComputeUnfold)
                    {
                        pdti.ProcessState = 0;
                        _lsSelectedBlockNames.Add(pdti.PartName);
                    }
                }
            }
            else if (!UCFObjectSelection.ProcessAllObjects && ObjectSelection.GetNbSelectedItems() > 1)
            {
                // With more than one item selected, each item adds its block name. That name comes
                // from the item itself when it is a BlockReference, otherwise from its first
                // parent. An item with neither adds nothing.
                _lsSelectedBlockNames = new List<string>();

                foreach (SelectedItem si in ObjectSelection.GetLastSelectedItems())
                {
                    BlockReference br = null;
                    // This compares the exact runtime type name, so a subclass of BlockReference
                    // is handled through the parent branch instead.
                    if (si.Item.GetType().Name == "BlockReference")
                        br = si.Item as BlockReference;
                    else if (si.Parents != null && si.Parents.Count > 0)
                        br = si.Parents.First();
                    if (br != null)
                        _lsSelectedBlockNames.Add(br.BlockName);
                }
            }
            else
                _lsSelectedBlockNames = null;
        }

        /// <summary>
        /// Returns 0 once at least one file is queued and its import has been started. It returns
        /// -1 in demo mode, when Init has not set the selection control, when the list is null, or
        /// when no file could be resolved.
        /// </summary>
        public static int ImportMultiFiles(List<string> lsFilesToImport, UCFDesign UCFD = null)
        {
            int iRet = -1;

            if (ProcSurfaceObjectList.IsInImport3D_DEMO())
            {
                System.Windows.Forms.MessageBox.Show(RalnefenUnfoldResources.LocalizationResources.LicenseInfo0,
                    RalnefenUnfoldResources.LocalizationResources.Warning, System.Windows.Forms.MessageBoxButtons.OK);
                return iRet;
            }

            if (_UCF_OS != null && lsFilesToImport != null)
            {
                UCFObjectSelection.FullCycle = true;

                // In these three modes, a single .qlf file stands for a list: it is passed to
                // QuotationMode.Init and the files to import are taken from
                // QuotationMode._lFileNames. The extension test ignores case.
                if ((SettingsManager._eLufMode == LufMode.QLU_Generation_unfold_log_file_welding ||
                    SettingsManager._eLufMode == LufMode.Importation_of_QLU_only_and_generation_of_unfold_report ||
                    SettingsManager._eLufMode == LufMode.QLU_Generation_unfold_log_file) && lsFilesToImport.Count == 1 &&
                    lsFilesToImport[0].ToLower().EndsWith(".qlf"))
                {
                    QuotationMode.Init(lsFilesToImport[0], UCFD, _UCF_OS);
                    _lsFilesToImport = QuotationMode._lFileNames;
                }
                else if (SettingsManager._eLufMode == LufMode.Test_file && lsFilesToImport.Count == 1 && lsFilesToImport[0].ToLower().EndsWith(".tuf"))
                {
                    // The .tuf test file names the .qlf to use. If reading it leaves _testFile
                    // null, the list stays null and the method returns -1.
                    SettingsManager.ReadTestFile(lsFilesToImport[0]);
                    if (SettingsManager._testFile != null)
                    {
                        QuotationMode.Init(SettingsManager._testFile._sQLFfilename, UCFD, _UCF_OS);
                        _lsFilesToImport = QuotationMode._lFileNames;
                    }
                }
                else if (SettingsManager._eLufMode == LufMode.Test_folder && lsFilesToImport.Count == 1 && lsFilesToImport[0].ToLower().EndsWith(".tuf"))
                {
                    SettingsManager.ReadTestFile(lsFilesToImport[0]);  /*Lecture du .tuf*/
                    if (SettingsManager._testFile != null)
                    {
                        // Any value other than "parts_detect_view" selects the Files display mode.
                        SettingsManager.OSDisplayMode = (SettingsManager._testFile._sOSDisplayMode == "parts_detect_view") ? ObjectSelectionDisplayMode.Components : ObjectSelectionDisplayMode.Files;
                        // Collects every .step, .stp, .iges and .igs file under the folder,
                        // subfolders included, ignoring case. A missing folder leaves the list
                        // null.
                        if (Directory.Exists(SettingsManager._testFile._s3DFolderName))
                        {
                            //Get the file names only
                            _lsFilesToImport = (from file in Directory.EnumerateFiles(SettingsManager._testFile._s3DFolderName, "*.*", SearchOption.AllDirectories)
                                                where (file.ToLower().EndsWith(".step") || file.ToLower().EndsWith(".stp") ||
                                                file.ToLower().EndsWith(".iges") || file.ToLower().EndsWith(".igs"))
                                                select file).ToList<string>();
                        }
                    }
                }
                else
                {
                    //On force la détection des composants
                    SettingsManager._eLufMode = LufMode.Multi_file_import;
                    // For any other input the mode has just been forced to Multi_file_import, and
                    // the caller's list object itself becomes the queue.
                    _lsFilesToImport = lsFilesToImport;
                    QuotationMode.Init(lsFilesToImport, UCFD, _UCF_OS);
                    _UCF_OS.Multi3DFilesVisibilityChanged(new VisibilityEventArgs(true));
                }


                if (_lsFilesToImport != null && _lsFilesToImport.Count > 0)
                {
                    // The running flag is set here only for modes other than Multi_file_import and
                    // QLU_Generation_unfold_log_file; for those two it keeps its current value.
                    if (SettingsManager._eLufMode != LufMode.Multi_file_import && SettingsManager._eLufMode != LufMode.QLU_Generation_unfold_log_file)
                        UserMode.BatchModeIsRunning = true;

                    NextFile();
                    iRet = 0;
                }
            }

            return iRet;
        }

        /// <summary>
        /// Advances to the next file and resets the block index, whatever the outcome. It returns
        /// false when the list is null, the end is passed, or the entry is null or empty; the index
        /// stays advanced in every case.
        /// </summary>
        public static bool NextFile()
        {
            bool bRet = false;

            _iFileReadIndex++;
            _iBlockReadIndex = -1;

            if (_lsFilesToImport != null && _iFileReadIndex > -1 && _iFileReadIndex < _lsFilesToImport.Count &&
                !String.IsNullOrEmpty(_lsFilesToImport[_iFileReadIndex]))
            {
                // A header line marking where this file's entries begin in the generic report.
                _lsReport.Add("***" + _lsFilesToImport[_iFileReadIndex] + "***");
                ViewportManager._viewportImport3D_FileName.SetViewportFileName(_lsFilesToImport[_iFileReadIndex], false, true);

                if (SettingsManager._eLufMode == LufMode.Importation_of_QLU_only_and_generation_of_unfold_report ||
                    SettingsManager._eLufMode == LufMode.Test_file)
                {
                    // In these modes the material for each file is read at the same index in
                    // QuotationMode._lMaterials, so that list must line up with the file list.
                    MaterialUtilities.UpdateMaterialSettings(QuotationMode._lMaterials[_iFileReadIndex]._iMaterialBase,
                        QuotationMode._lMaterials[_iFileReadIndex]._sMaterialToneName);
                }
                else if (SettingsManager._eLufMode == LufMode.QLU_Generation_unfold_log_file ||
                    SettingsManager._eLufMode == LufMode.Multi_file_import)
                {
                    // Keeps QuotationMode's file counter in step with this one, and drops the
                    // block filter so every part of the new file is eligible.
                    QuotationMode._iCurrentFileIndex++;
                    _lsSelectedBlockNames = null;

                    _UCF_OS.QuotationCounterChanged();
                }

                _UCF_OS.Import3DFile(_lsFilesToImport[_iFileReadIndex], true);

                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Starts processing the file currently loaded. It needs a file name, an output directory
        /// that passes CheckDirectory, and a tree root; if the directory check fails, the batch is
        /// marked as not running.
        /// </summary>
        public static void Process(UCFObjectSelection UCF_OS)
        {
            if (ProcSurfaceObjectList.IsInImport3D_DEMO())
            {
                System.Windows.Forms.MessageBox.Show(RalnefenUnfoldResources.LocalizationResources.LicenseInfo0,
                    RalnefenUnfoldResources.LocalizationResources.Warning, System.Windows.Forms.MessageBoxButtons.OK);
                return;
            }

            if (UCF_OS != null)
            {
                _UCF_OS = UCF_OS;
                _UCF_OS.BatchModeVisibilityChanged(new VisibilityEventArgs(true));

                if (ViewportManager._viewportImport3D_FileName.FullFileName != null)
                {
                    string sDirectory = ViewportManager._viewportImport3D_FileName.GetXDDirectory(true);
                    if (FileManagement.CheckDirectory(sDirectory, true))
                    {
                        if (ObjectSelection.Root != null)
                        {
                            ObjectSelection.ResetConvertState();

                            if (ObjectSelection._PartDetection != null && ObjectSelection._PartDetection._bEnable)
                            {
                                ObjectSelection._PartDetection.SaveMaterialConfiguration();

                                // The result decides the next step. -1 means nothing is pending,
                                // so the batch stops. 0 means a conversion was started. 1 means a
                                // part was skipped without converting, so NextBlock is called to
                                // keep searching.
                                int iRet = FindBlock(ref ObjectSelection._PartDetection._lPartDetectionRoot);
                                UserMode.BatchModeIsRunning = (iRet > -1);
                                if (iRet == 1)
                                    NextBlock();
                            }
                            else
                                UserMode.BatchModeIsRunning = FindBlock(ObjectSelection.Root);

                            if (UserMode.BatchModeIsRunning)
                            {
                                // Counts the block just started, so the first block moves the
                                // index from -1 to 0.
                                _iBlockReadIndex++;
                                _iObjectProgressIndex = 0;
                                UpdateMainProgressBarAndStatusBar(ObjectSelection.CurrentAliasName);
                            }
                        }
                    }
                    else
                        UserMode.BatchModeIsRunning = false;
                }
            }
        }

        /*Returns true once the next block to process has been found*/
        private static bool FindBlock(TreeItem currentItem)
        {
            // Depth-first search in which only leaves are candidates. The first leaf with
            // ProcessState 0 that passes the name filter is selected and converted. A leaf
            // rejected by the filter returns false, so the search moves on to its next sibling.
            if (currentItem != null)
            {
                if (currentItem.Items != null && currentItem.Items.Count > 0)
                {
                    for (int i = 0; i < currentItem.Items.Count; i++)
                    {
                        if (FindBlock(currentItem.Items[i]))
                            return true;
                    }
                }
                else if (currentItem.ProcessState == 0)
                {
                    if (_lsSelectedBlockNames != null && !_lsSelectedBlockNames.Contains(currentItem.Title))
                        return false;

                    // The part timer starts before conversion so ReportCurrentPart can measure it.
                    _PartProcessingTime = Stopwatch.StartNew();

                    UserMode.BatchModeIsRunning = true;
                    // ReportCurrentPart takes the last entry of _lsReport as the part's name, so
                    // this entry must be the last one added before the result comes back.
                    _lsReport.Add(currentItem.Title);

                    ObjectSelection.SelectEntity(currentItem);
                    ObjectSelection.ResetSelectState();

                    currentItem.IsSelected = true;

                    // Conversion is started through the selection control after the item has been
                    // selected.
                    _UCF_OS.ConvertButton();

                    return true;
                }
            }

            return false;
        }

        /*
            ProcessState == 0 => not processed yet, ProcessState == 1 => already processed or unfold disabled
            Returns 0 if the next block to process has been found and sent to conversion
            Returns 1 if the current part has been skipped
            Returns -1 if not found
        */
        private static int FindBlock(ref List<PartDetectionTreeItem> lpdtItems)
        {
            // Only the first item with ProcessState 0 is handled in each call, because every
            // branch for a pending item returns. The loop only moves past items that are already
            // done.
            if (lpdtItems != null)
            {
                bool bComputeQLU = SettingsManager._eLufMode == LufMode.Importation_of_QLU_only_and_generation_of_unfold_report ||
                    SettingsManager._eLufMode == LufMode.QLU_Generation_unfold_log_file || SettingsManager._eLufMode == LufMode.Test_file;

                foreach (PartDetectionTreeItem pdti in lpdtItems)
                {
                    if (pdti.ProcessState == 0)
                    {
                        // bIsSheetMetal is set when the selected model's IdProductTemplate equals
                        // 1. A part that is neither sheet metal nor tube counts as an other
                        // product.
                        bool bIsSheetMetal = (pdti.SelectedModel != null && pdti.SelectedModel.IdProductTemplate == 1);
                        bool bIsTube = QuotationMode.IsTube(pdti.SelectedModel);

                        // In the QLU modes, a part whose product category has its quotation export
                        // setting turned off is marked done and skipped, returning 1.
                        if (bComputeQLU && ((!SettingsManager.UseQuotationExportSheetMetalProduct && bIsSheetMetal) ||
                        (!SettingsManager.UseQuotationExportTubeProduct && bIsTube) || (!SettingsManager.UseQuotationExportOthersProducts && !bIsSheetMetal && !bIsTube)))
                        {
                            pdti.ProcessState = 1;

                            return 1;
                        }
                        if (pdti.ComputeUnfold)
                        {
                            //Si la liste contient moins d'items que lsPartStates c'est que l'utilisateur à restreint la détection de parties
                            if (_lsSelectedBlockNames != null && !_lsSelectedBlockNames.Contains(pdti.PartName))
                                return -1;

                            // Selection and conversion act on the part's parent tree item, not on
                            // the detection item itself.
                            TreeItem ti = pdti.ParentItem;

                            _PartProcessingTime = Stopwatch.StartNew();

                            UserMode.BatchModeIsRunning = true;
                            _lsReport.Add(pdti.AliasName);

                            ObjectSelection.SelectEntity(ti);
                            ObjectSelection.ResetSelectState();

                            ti.IsSelected = true;

                            _UCF_OS.ConvertButton();

                            // Marked done as soon as conversion starts, so the next call moves on
                            // to the following part.
                            pdti.ProcessState = 1;

                            return 0;
                        }
                        else
                        {
                            if (bComputeQLU)
                                QuotationMode.AddQLU(ViewportManager._viewportImport3D_FileName.FullFileName, pdti.PartName, null); //default unfold mode
                            if (SettingsManager.AddDetectedPartsToLogFile && pdti.SelectedModel != null && pdti.SelectedType != null)
                            { //Write Detected parts
                                // Example: model designation "Plate", type "S235" and a profile
                                // length of 250 give "Detected - P1 - Plate S235 (L = 250 mm)"
                                // when Units is mm.
                                string sReport = "Detected - " + pdti.AliasName + " - " + pdti.SelectedModel.Designation + " " + pdti.SelectedType.Type;
                                if (pdti.NeedProfileLength())
                                    sReport += " (L = " + pdti.ProductLength + " " + ViewportManager.Units + ")";

                                Report.Add(sReport);
                            }
                            else if (SettingsManager.AddNotUnfoldedPartsToLogFile)
                                Report.Add("Not unfolded - " + pdti.AliasName);

                            pdti.ProcessState = 1;

                            return 1;
                        }
                    }
                }

                // Reached only when no item is pending, so the welding entry is added when this
                // file's parts are exhausted.
                if (bComputeQLU)
                    QuotationMode.AddQLUWelding(ViewportManager._viewportImport3D_FileName.FullFileName);
            }
            return -1;
        }

        //Ouvre le fichier suivant ou kill la fenêtre si plus de fichier
        public static void NextFileOrExit()
        {
            // The progress bar is updated before the check. With no file left, the running flag is
            // cleared and InteractionsWithGUI.Exit is called.
            bool bRet = NextFile();

            UpdateMainProgressBarAndStatusBar(ObjectSelection.CurrentAliasName);

            if (!bRet)
            {
                UserMode.BatchModeIsRunning = false;
                InteractionsWithGUI.Exit(null, _UCF_OS, null);
            }
            else
                UserMode.BatchModeIsRunning = true;
        }

        /// <summary>
        /// Moves the batch forward: it looks for the next part in the current file, then for the
        /// next file. When neither is left, it redraws and calls WorkCompleted. Nothing is searched
        /// once the batch has been aborted.
        /// </summary>
        public static void NextBlock()
        {
            bool bRet = false;

            if (ObjectSelection.Root != null && !_bAbortProcess)
            {
                if (ObjectSelection._PartDetection != null && ObjectSelection._PartDetection._bEnable)
                {
                    int iRes = FindBlock(ref ObjectSelection._PartDetection._lPartDetectionRoot);

                    bRet = iRes > -1;
                    // Each skipped part adds one level of recursion, so the call depth grows with
                    // the number of consecutive skipped parts.
                    if (iRes == 1)   //Microsoft StackOverFlow Exception Possible si pas de parts
                    {
                        NextBlock();
                        return;  /*evite stackOverFlow 1 appel suplémentaire à cause iRes==1*/
                    }
                }
                else
                    bRet = FindBlock(ObjectSelection.Root);

                if (!bRet)
                {
                    bRet = NextFile();
                    if (!bRet)
                    {
                        Display.RedrawAllObjects();

                        WorkCompleted();
                    }
                }
                else
                {
                    _iBlockReadIndex++;
                    _iObjectProgressIndex = 0;
                    UpdateMainProgressBarAndStatusBar(ObjectSelection.CurrentAliasName);
                }
            }

            // Reached when nothing is left or the batch was aborted. The indices and progress are
            // reset, and the material configuration saved in Process is restored.
            if (!bRet) //Fin du calcul avec détection de parts
            {
                _iFileReadIndex = 0;
                _iObjectProgressIndex = 0;
                UpdateMainProgressBarAndStatusBar(ObjectSelection.CurrentAliasName);
                UserMode.BatchModeIsRunning = false;

                if (ObjectSelection._PartDetection != null && ObjectSelection._PartDetection._bEnable)
                    ObjectSelection._PartDetection.RestoreMaterialConfiguration();
            }
            else
                UpdateMainProgressBarAndStatusBar(ObjectSelection.CurrentAliasName);
        }

        /*Return 0 if success*/
        public static int CopyFile(string sourceFile, string destFile)
        {
            // Returns 0 when the destination exists after an overwriting copy. A
            // PathTooLongException gives -1, and any other exception reaches the caller.
            int iRes = -1;
            try
            {
                File.Copy(sourceFile, destFile, true);
                if (File.Exists(destFile))
                    iRes = 0;
            }
            catch (PathTooLongException)
            {
            }

            return iRes;
        }

        public static void DisplayLog()
        {
            // These two modes produce no log file.
            if (SettingsManager._eLufMode == LufMode.Importation_of_QLU_only_and_generation_of_unfold_report ||
                SettingsManager._eLufMode == LufMode.Test_file)
                return;

            string sDirectory = ViewportManager._viewportImport3D_FileName.GetXDDirectory(true);
            if (sDirectory != null)
            {
                // log.txt in the output directory is overwritten on each run. It holds a summary,
                // then the errors, the warnings and the successes, in that order.
                string sLogFile = Path.Combine(sDirectory, "log.txt");

                _sw.Stop();
                List<string> lsData = new List<string>();

                lsData.Add("***** Batch result - Found " + Errors + " error(s) " +
                    Warnings + " warnings(s) *****");
                lsData.Add("Time elapsed: " + _sw.Elapsed.Hours + " hour(s) " + _sw.Elapsed.Minutes + " min(s) " + _sw.Elapsed.Seconds + " sec(s) - Total: " +
                    _sw.Elapsed.TotalSeconds + " sec(s)");

                if (_lsReportError.Count > 0)
                {
                    lsData.Add("\nError(s):");
                    lsData.AddRange(_lsReportError);
                }

                if (_lsReportWarning.Count > 0)
                {
                    lsData.Add("\nWarning(s):");
                    lsData.AddRange(_lsReportWarning);
                }

                lsData.Add("\nSuccess:");
                lsData.AddRange(_lsReportOK);

                File.WriteAllLines(sLogFile, lsData);

                // UseShellExecute opens the log with the program the system associates with text
                // files.
                using (System.Diagnostics.Process process = new System.Diagnostics.Process())
                {
                    process.StartInfo.FileName = sLogFile;
                    process.StartInfo.Arguments = "";
                    process.StartInfo.UseShellExecute = true;
                    process.Start();
                }
            }
        }

        public static void UpdateMainProgressBarAndStatusBarOLD(string sMessageName, int iCurrentIndex, int iNbElements)
        {
            if (_MainStatusBarEH != null)
            {
                StatusBarEventArgs e = new StatusBarEventArgs();
                e.position = "";
                e.MessageName = sMessageName;

                // Example: index 3 of 12 elements gives 25. A result of 0 or less is shown as 1 so
                // the bar never appears empty.
                int progressPourcentage = (int)((double)iCurrentIndex / (double)iNbElements * 100);
                e.iComputing = (progressPourcentage <= 0) ? 1 : (int)(((double)iCurrentIndex / (double)iNbElements) * 100/*100 % max pour progress bar*/);

                _MainStatusBarEH(e);
            }
        }

        /// <summary>
        /// Combines the file, block and in-block progress into one percentage. Example: with 4
        /// files and file index 1, fileProgress is 25 and each file's share is 25. With 5 blocks
        /// and block index 2, blockReadProgress is 2/5*25 = 10 and the block's share is 5. At 40 %
        /// inside the block this adds 2, so 37 is reported.
        /// </summary>
        public static void UpdateMainProgressBarAndStatusBar(string sMessageName)
        {
            if (_MainStatusBarEH != null)
            {
                StatusBarEventArgs e = new StatusBarEventArgs();
                e.position = "";
                e.MessageName = sMessageName;

                double fileProgress = 0;
                double fileReadProgress = 0;
                double blockReadProgress = 0;
                double blockDoneProgress = 0;
                double blockDurationProgress = 0;

                //File read progress
                if (_bMultipleFiles)
                {
                    // _lsFilesToImport must be set whenever _bMultipleFiles is true, or this line
                    // fails.
                    fileProgress = ((double)_iFileReadIndex / _lsFilesToImport.Count) * 100.0F;
                    double fileReadProgressEnd = ((_iFileReadIndex + 1.0) / _lsFilesToImport.Count) * 100.0F;
                    blockDurationProgress = fileReadProgressEnd - fileProgress;
                }

                //Block read progress + Compute progress in the block
                if (_iBlockReadIndex > -1)
                {
                    int iNbBlocks = (_lsSelectedBlockNames == null) ? ObjectSelection.GetNbBlocks(false) : _lsSelectedBlockNames.Count;
                    // A count of zero blocks is treated as one, so the division below never
                    // divides by zero.
                    iNbBlocks = (iNbBlocks > 0) ? iNbBlocks : 1;
                    blockReadProgress = _bMultipleFiles ? ((double)_iBlockReadIndex / iNbBlocks) * blockDurationProgress :
                        ((double)_iBlockReadIndex / iNbBlocks) * 100.0F;
                    double blockReadProgressEnd = _bMultipleFiles ? ((_iBlockReadIndex + 1.0) / iNbBlocks) * blockDurationProgress :
                        ((_iBlockReadIndex + 1.0) / iNbBlocks) * 100.0F;
                    blockDoneProgress = blockReadProgressEnd - blockReadProgress;

                    if (blockDoneProgress > 0)
                        //Compute progress
                        fileReadProgress = (blockDoneProgress * _iObjectProgressIndex) / 100.0F;
                }

                e.iComputing = (int)(fileProgress + blockReadProgress + fileReadProgress);

                _MainStatusBarEH(e);
            }
        }

        public static void UpdateCurrentBlockProgression(int iProgressionInPourcents)
        {
            _iObjectProgressIndex = iProgressionInPourcents;
            UpdateMainProgressBarAndStatusBar(ObjectSelection.CurrentAliasName);
        }

        /// <summary>
        /// Stops the search in NextBlock, cancels the conversion in progress and finishes the batch
        /// right away, which writes the log.
        /// </summary>
        public static void AbortProcess()
        {
            _bAbortProcess = true;
            if (_UCF_OS != null)
                _UCF_OS.CancelCurrentProcessing();
            WorkCompleted();
        }

        /// <summary>
        /// In Test_folder mode the test file's Recovery runs and the application exits. Otherwise
        /// the log is written and opened. In both cases the batch panel is then hidden and
        /// computing is signalled as finished.
        /// </summary>
        public static void WorkCompleted()
        {
            UpdateMainProgressBarAndStatusBar("");
            UserMode.BatchModeIsRunning = false;

            if (SettingsManager._eLufMode == LufMode.Test_folder)
            {
                SettingsManager._testFile.Recovery();
                InteractionsWithGUI.Exit(null, _UCF_OS, null);
            }
            else
                DisplayLog();

            _UCF_OS.BatchModeVisibilityChanged(new VisibilityEventArgs(false));
            UserMode.OnComputingChanges(false);
        }

        /// <summary>
        /// Replaces the previous part's lists with tab-prefixed copies of the given errors and
        /// warnings. Both lists must be non-null.
        /// </summary>
        public static void UpdateConvertInfosForCurrentPart(string sResult, List<ErrorInfo> lErrors, List<WarningInfo> lWarnings)
        {
            _sCurrentPartResult = sResult;

            _lCurrentPartErrors = new List<string>();
            _lCurrentPartWarnings = new List<string>();

            foreach (ErrorInfo ei in lErrors)
                _lCurrentPartErrors.Add("\t" + ei.ToString());

            foreach (WarningInfo wi in lWarnings)
                _lCurrentPartWarnings.Add("\t" + wi.ToString());
        }

        public static void AddCurrentPartWarning(string sMessage)
        {
            // Ignored until the first UpdateConvertInfosForCurrentPart call. The message is stored
            // without the tab prefix that converted entries get.
            if (_lCurrentPartWarnings != null)
                _lCurrentPartWarnings.Add(sMessage);
        }

        /// <summary>
        /// Files the current part under errors if it has any error, otherwise under warnings if it
        /// has any warning, otherwise under success. The header line uses the last _lsReport entry
        /// as the part name, followed by the part's time.
        /// </summary>
        public static void ReportCurrentPart()
        {
            string sTime = StopPartProcessingTime();

            if (_lCurrentPartErrors.Count > 0)
            {
                ReportError.Add(_sCurrentPartResult + " - " + _lsReport[_lsReport.Count - 1] + " " + sTime);

                string sPartResult = "\tFound " + _lCurrentPartErrors.Count + " error(s), " + _lCurrentPartWarnings.Count + " warning(s)";
                ReportError.Add(sPartResult);

                // Each line gets one more tab, so converted entries end up indented by two tabs.
                foreach (string se in _lCurrentPartErrors)
                    ReportError.Add("\t" + se);

                foreach (string sw in _lCurrentPartWarnings)
                    ReportError.Add("\t" + sw);
            }
            else if (_lCurrentPartWarnings.Count > 0)
            {
                ReportWarning.Add(_sCurrentPartResult + " - " + _lsReport[_lsReport.Count - 1] + " " + sTime);

                string sPartResult = "\tFound " + _lCurrentPartErrors.Count + " error(s), " + _lCurrentPartWarnings.Count + " warning(s)";
                ReportWarning.Add(sPartResult);

                foreach (string sw in _lCurrentPartWarnings)
                    ReportWarning.Add("\t" + sw);

                // The Warnings counter grows only for parts without errors. Errors grows only when
                // the result text is exactly "Failed", whatever the error list holds.
                Warnings += _lCurrentPartWarnings.Count;
            }
            else
                ReportOK.Add(_sCurrentPartResult + " - " + _lsReport[_lsReport.Count - 1] + " " + sTime);

            if (_sCurrentPartResult == "Failed")
                Errors++;
        }
    }

    #endregion
}
