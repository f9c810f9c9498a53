/*
 * Shows the unfolded flat pattern of the current processed surfaces in an Eyeshot viewport and
 * writes it out as DXF, with a text file of fold angles and radii. Unfold drives a run: it names
 * the output, exports optional four-view drawings, unfolds into the viewport through UnFolding,
 * writes the fold file, then post-processes entities in DoDXFPreAndPostProcess. That method ends
 * by calling the WorkCompleted handler, which writes the DXF to fixed temporary paths, reloads the
 * display, copies or deletes the temporaries and raises UnfoldEnd. Most state lives in static
 * manager classes, plus the contour count field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using UnfoldSettings;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Graphics;
using devDept.Geometry;
using UnfoldFileFormat;
using Common.OpenSaveFile;
using Common.RegistryManager;
using log4net;
using Common;
using UnfoldFileProcessing;
using RalnefenUnfoldResources;
using ApplicationContext = UnfoldSettings.ApplicationContext;

namespace ZenriVo
{
    /// <summary>
    /// Each instance owns one viewport, one saved camera and one reusable status-bar argument; file
    /// names and selection come from static managers, so every instance reads and writes the same
    /// unfold file name.
    /// </summary>
    public class UCFUnfold : UserControl
    {
        #region constructor & destructor
        /// <summary>
        /// The viewport is unlocked with the licence key before any other call on it. Shadows are
        /// turned off and the camera is saved so ResetViewport can return to it. The three
        /// work-event handlers and the resize handler are attached once, here. A new shared unfold
        /// file-name object replaces the previous one, so creating a second control discards the
        /// name held by the first.
        /// </summary>
        public UCFUnfold()
        {
            InitializeComponent();
            vUnfoldViewport.Unlock(SettingsManager.EyeShotLic);
            vUnfoldViewport.Rendered.ShadowMode = shadowType.None;
            vUnfoldViewport.AdjustNearAndFarPlanes();
            // The camera is captured after the near and far planes are adjusted; ResetViewport
            // restores exactly this camera.
            vUnfoldViewport.SaveView(out camera);
            // The same handler is also called directly by DoDXFPreAndPostProcess, so the output
            // step can run from either path.
            vUnfoldViewport.WorkCompleted += vUnfoldViewport_WorkCompleted;
            vUnfoldViewport.WorkCancelled += vUnfoldViewport_WorkCancelled;
            vUnfoldViewport.WorkFailed += vUnfoldViewport_WorkFailed;
            vUnfoldViewport.Resize += UnfoldViewport_Resize;

            // Position and message start empty; UpdateStatusBar sends this one instance each time.
            statusBarArgs = new StatusBarEventArgs();
            statusBarArgs.position = "";
            statusBarArgs.MessageName = "";

            ViewportManager._viewportUnfold_FileName = new ViewportFileName();
        }

        /// <summary>
        /// Failure and cancellation of viewport work are ignored: on these paths no files are moved
        /// and UnfoldEnd is not raised.
        /// </summary>
        private void vUnfoldViewport_WorkFailed(object sender, WorkFailedEventArgs e)
        {
        }

        private void vUnfoldViewport_WorkCancelled(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Finishes an unfold run. It reads both path sets, temporary and final, and produces the
        /// DXF at the temporary path in a way chosen by caller and test mode. When the unfold tab
        /// is visible it reloads the chosen file into the viewport. It then copies temporaries to
        /// final names or deletes them, and raises UnfoldEnd. The sender and event arguments are
        /// not read anywhere in the body, which is why DoDXFPreAndPostProcess can pass nulls.
        /// </summary>
        private void vUnfoldViewport_WorkCompleted(object sender, WorkCompletedEventArgs e)
        {
            string DestPath, DestFoldingFile, DestPathFourViews;
            // true selects the three fixed names in the user folder; the call with false below
            // gives the final names derived from the shared unfold file name.
            GetOutPutFilePaths(out DestPath, out DestFoldingFile, out DestPathFourViews, true);
            string FinalDestPath, FinalFoldingFile, FinalPathFourViews;
            GetOutPutFilePaths(out FinalDestPath, out FinalFoldingFile, out FinalPathFourViews, false);
            // The single-view DXF is displayed by default; the four-view branch below swaps in the
            // four-view file.
            string sFileToDisplay = DestPath;

            // In the three quotation-related modes, the unfold file name is registered against the
            // imported 3D file and the base of the current block name; the four-view and full
            // names returned alongside are not used here.
            if (SettingsManager._eLufMode == LufMode.PFLUF_NO_GEO ||
                SettingsManager._eLufMode == LufMode.PFLUF_GEO ||
                SettingsManager._eLufMode == LufMode.PFLUF_QTY_NO_GEO)
            {
                string sUnfoldFile, sFourViewsFile, sFullFileName, sPartName;
                ViewportManager._viewportUnfold_FileName.GetFullFileNames(out sUnfoldFile, out sFourViewsFile, out sFullFileName, out sPartName);
                string sBlockName = StringProcess.GetBase(ObjectSelection.CurrentBlockName);
                QuotationMode.AddQLU(ViewportManager._viewportImport3D_FileName.FullFileName, sBlockName, sUnfoldFile);
            }

            // Any named caller skips the folding-file copy by default. Only a run with no caller
            // and the test branch below can clear this flag. Example: CallerApp null gives false,
            // so the .pli is copied. In the test branch a compute value of "raw" gives true and
            // "raw_foldingfile" gives false.
            bool bSkipFoldingFileCopy = ApplicationContext.CallerApp != null;
            // Stays null unless the four-view branch runs; the copy step below tests it before
            // copying.
            string sFourViewsPath = null;
            string sMeasureFile = null;

            // For the host caller (the CallerApp value tested here), the DXF is either written
            // directly, in test modes whose compute setting starts with "raw", or produced by
            // UnfoldFileProcessingClass from the temporary DXF, the .pli file and the attribute
            // dictionary.
            if (ApplicationContext.CallerApp == "PROFIRST")
            {
                // _testFile is checked for null before its compute setting is read, so a TEST mode
                // without a loaded test file falls through to the processing branch.
                if (SettingsManager._eLufMode == LufMode.TEST && SettingsManager._testFile != null && SettingsManager._testFile._sComputeUnfold.StartsWith("raw"))
                {
                    WriteBasicDXFFile(DestPath);
                    bSkipFoldingFileCopy = SettingsManager._testFile._sComputeUnfold != "raw_foldingfile";
                }
                else
                {
                    // Quantity, material type and name, thickness and the optional symbol from
                    // GetAttributes go along with the processing call.
                    Dictionary<string, string> pfAttributes = GetAttributes();
                    // In four-view mode the measure file sits beside the temporary DXF with a .mes
                    // extension, and the four-view file becomes the one displayed.
                    if (ViewportManager.Process4viewsModeOnCurrentPart())
                    {
                        sFourViewsPath = DestPathFourViews;
                        sMeasureFile = StringProcess.ChangeFileNameExtension(DestPath, ".mes");
                        UnfoldFileProcessingClass.UnfoldToPROfirst(DestPath, DestFoldingFile, DestPath, pfAttributes, sFourViewsPath, sMeasureFile, sFourViewsPath, vUnfoldViewport);
                        sFileToDisplay = sFourViewsPath;
                    }
                    else
                    {
                        UnfoldFileProcessingClass.UnfoldToPROfirst(DestPath, DestFoldingFile, DestPath, pfAttributes, null, null, null, vUnfoldViewport);
                    }
                }
            }
            else if (ApplicationContext.CallerApp == null)
            {
                // With no caller, the viewport content is written straight to the temporary DXF
                // and its colours are patched; other caller values, such as STANDALONE, write
                // nothing in this method.
                WriteBasicDXFFile(DestPath);
            }

            // Reloading replaces the in-memory unfold geometry with the file just written, so the
            // display shows the output as written. Units are copied from the shared setting before
            // Import.
            if (UserMode.IsUnfoldTabVisible)
            {
                vUnfoldViewport.Clear();
                vUnfoldViewport.CurrentBlock.Units = ViewportManager.Units;
                vUnfoldViewport.Import(sFileToDisplay);
                // Only dimensions are switched to their own colour after import; other entities
                // keep the colour method that Import gave them.
                foreach (Entity curEntity in vUnfoldViewport.Entities)
                {
                    if (curEntity is Dimension)
                        curEntity.ColorMethod = colorMethodType.byEntity;
                }
                // The main layer is re-added when the imported file lacked it, so the layer that
                // ComputeLines filters on exists after a clear and import.
                if (!vUnfoldViewport.Layers.Contains(_sMainLayerName))
                    vUnfoldViewport.Layers.Add(_sMainLayerName);
            }

            // Temporaries are deleted instead of kept for demo, reader, viewer and evaluation
            // levels under the host caller, always for STANDALONE, and otherwise only in the
            // import-demo state.
            bool bDeleteTemporaryFiles;
            if (ApplicationContext.CallerApp == "PROFIRST")
            {
                bDeleteTemporaryFiles = SettingsManager.LevelType == LType.DEMO ||
                                        SettingsManager.LevelType == LType.READER ||
                                        SettingsManager.LevelType == LType.VIEWER ||
                                        SettingsManager.LevelType == LType.EVAL ||
                                        ProcSurfaceObjectList.IsInImport3D_DEMO();
            }
            else if (ApplicationContext.CallerApp == "STANDALONE")
            {
                bDeleteTemporaryFiles = true;
            }
            else
            {
                bDeleteTemporaryFiles = ProcSurfaceObjectList.IsInImport3D_DEMO();
            }

            // Deleting discards both DXF outputs; the .pli copy below is decided separately, by
            // bSkipFoldingFileCopy alone.
            if (bDeleteTemporaryFiles)
            {
                FileManagement.Delete(DestPath);
                FileManagement.Delete(sFourViewsPath);
            }
            else
            {
                // Copies overwrite existing final files; the four-view copy runs only when this
                // run produced a four-view file.
                FileManagement.CopyFile(DestPath, FinalDestPath, true);
                if (sFourViewsPath != null)
                    FileManagement.CopyFile(sFourViewsPath, FinalPathFourViews, true);
            }
            if (!bSkipFoldingFileCopy)
                FileManagement.CopyFile(DestFoldingFile, FinalFoldingFile, true);

            // The host caller gets the short file name and returns early. A run with no caller
            // outside the import demo gets the final DXF path. Every other case raises no
            // UnfoldEnd.
            if (ApplicationContext.CallerApp == "PROFIRST")
            {
                OnUnfoldEnd(new UnfoldEndEventArgs() { FilePath = ViewportManager._viewportUnfold_FileName.ShortFileName, ExternalContourEntitiesCount = ExtCtrEntitiesCount });
                return;
            }
            if (ApplicationContext.CallerApp == null && !ProcSurfaceObjectList.IsInImport3D_DEMO())
                OnUnfoldEnd(new UnfoldEndEventArgs() { FilePath = FinalDestPath, ExternalContourEntitiesCount = ExtCtrEntitiesCount });
        }

        public void OnApplicationExit()
        {
            // Passes this control as sender and null arguments to the reader's static exit
            // handler.
            ReadAutodesk.OnApplicationExit(this, null);
        }

        /// <summary>
        /// Runs a full unfold of the processed surface objects. Order matters: the unfold file name
        /// is set before any path lookup, and Export4views runs before UnFolding fills the
        /// viewport. CreateFoldingFile then asks UnfoldObject for angles and radii, and
        /// ExportOneView post-processes and triggers the completion handler. Computing state is
        /// switched on at the start and off at the end. SetUnfoldProcess(true) is raised even when
        /// UnFolding returns a negative value.
        /// </summary>
        public void Unfold()
        {
            // Cleared first so no stale name remains. With no processed surface objects the method
            // returns before touching files or computing state.
            BatchMode.LastUnfoldedFileName = null;
            if (ProcSurfaceObjectList.ProcSurfObj.Count() == 0) return;

            // The unfold output name is whatever GetFullFilenameWithoutExtension returns for the
            // design file, plus ".dxf".
            string PFName = ViewportManager._viewportDesign_FileName.GetFullFilenameWithoutExtension() + ".dxf";
            ViewportManager._viewportUnfold_FileName.SetViewportFileName(PFName, false, UserMode.IsUnfoldTabVisible);

            string sDestDir;
            sDestDir = ViewportManager._viewportUnfold_FileName.GetDirectory();
            // The output directory is checked except under the host caller outside batch mode.
            if (ApplicationContext.CallerApp != "PROFIRST" || UserMode.BatchModeIsRunning)
                FileManagement.CheckDirectory(sDestDir, true);

            UserMode.OnComputingChanges(true);

            string DestPath, DestFoldingFile, DestPathFourViews;
            GetOutPutFilePaths(out DestPath, out DestFoldingFile, out DestPathFourViews, true);

            // Only the temporary paths are logged; final names are resolved later, in the
            // completion handler.
            LogCustomManager.WriteLog("Dest        = " + DestPath, true);
            LogCustomManager.WriteLog("FoldingFile = " + DestFoldingFile, true);

            // Reset before each run; ExportOneView writes it again through its out parameter.
            ExtCtrEntitiesCount = 0;
            // Display is redrawn for export with the flag true before unfolding; UnFolding redraws
            // again with false once the unfold is initialised.
            Display.RedrawAllObjects(EXPORT_TYPE.PROFIRST, true);

            Export4views();

            // Initialize results above -1 count as success. Only then is the .pli written and are
            // the entities post-processed, and that post-processing runs the completion handler
            // and its file copies.
            if (UnFolding(vUnfoldViewport) > -1)
            {
                CreateFoldingFile(DestFoldingFile);
                ExportOneView(out ExtCtrEntitiesCount);
                if (UserMode.IsUnfoldTabVisible)
                {
                    // The view is fitted only when the tab is visible, after post-processing may
                    // have rotated the entities.
                    vUnfoldViewport.ZoomFit();
                    vUnfoldViewport.AdjustNearAndFarPlanes();
                }
            }
            SetUnfoldProcess(true);

            UserMode.OnComputingChanges(false);
        }
        /// <summary>
        /// Fills the three outputs: DXF, folding file (.pli) and four-view DXF. Temporary mode uses
        /// three fixed names in the user settings folder, so successive runs overwrite the same
        /// temporaries. Final mode takes the DXF and four-view names from the shared unfold file
        /// name. It derives the .pli path by changing the DXF extension, but only after
        /// CheckDirectory succeeds; otherwise DestFoldingFile stays null.
        /// </summary>
        private void GetOutPutFilePaths(out string DestPath, out string DestFoldingFile, out string DestPathFourViews, bool bUsedTemporaryName = true)
        {
            // All outputs are cleared first because out parameters must be assigned on every path,
            // including a failed directory check.
            DestPath = null;
            DestFoldingFile = null;
            DestPathFourViews = null;

            string sContext;
            if (bUsedTemporaryName)
            {
                sContext = SettingsManager.GetPathUser();
                DestPath = System.IO.Path.Combine(sContext, "unfold_temp.dxf");
                DestFoldingFile = System.IO.Path.Combine(sContext, "unfold_temp.pli");
                DestPathFourViews = System.IO.Path.Combine(sContext, "_4v_unfold_temp.dxf");
            }
            else
            {
                string sFullFileName, sPartName;
                ViewportManager._viewportUnfold_FileName.GetFullFileNames(out DestPath, out DestPathFourViews, out sFullFileName, out sPartName);

                string sDirectory;
                sDirectory = ViewportManager._viewportUnfold_FileName.GetDirectory();
                if (FileManagement.CheckDirectory(sDirectory, true))
                    DestFoldingFile = StringProcess.ChangeFileNameExtension(DestPath, ".pli");
            }
        }
        #endregion

        #region method

        /// <summary>
        /// Resets the viewport and requests a repaint; unlike ResetViewport, it does not restore
        /// the saved camera.
        /// </summary>
        public void Reinit()
        {
            vUnfoldViewport.Reset();
            vUnfoldViewport.Invalidate();
        }
        /// <summary>
        /// Prepares the viewport for ComputeLines. It raises the unfold-process flag and unfolds
        /// into the viewport, ignoring the result code. It then re-creates every named layer. The
        /// returned items come from the main layer's surfaces and from the composite curves that
        /// ComputeLines builds.
        /// </summary>
        private IList<testUnfoldItem> GetLinesFromUnfold()
        {
            SetUnfoldProcess(true);
            UnFolding(vUnfoldViewport);

            List<string> sLayerNames = ViewportManager.GetLayerNames();
            foreach (string name in sLayerNames)
            {
                // Because the layer is removed before it is added, each name is added anew whether
                // or not it already existed.
                if (vUnfoldViewport.Layers.Contains(name))
                {
                    vUnfoldViewport.Layers.Remove(name);
                }
                vUnfoldViewport.Layers.Add(name);
            }
            return ComputeLines(_sMainLayerName, sLayerNames);
        }
 
        /// <summary>
        /// Static, so any UnfoldViewport can be unfolded into. Objects are checked and then
        /// initialised with blue, the given viewport and the shared surface list. The display is
        /// redrawn and UnfoldObject is disposed before the Initialize result is returned unchanged.
        /// Unfold treats values above -1 as success.
        /// </summary>
        public static int UnFolding(UnfoldViewport unfoldingViewport)
        {
            UnfoldObject.CheckObjects();
            int res = UnfoldObject.Initialize(unfoldingViewport, Color.Blue, ProcSurfaceObjectList.ProcSurfObj);
            Display.RedrawAllObjects(EXPORT_TYPE.PROFIRST, false);
            UnfoldObject.Dispose();
            return res;
        }
        /// <summary>
        /// Passes when every expected item read from the XML file matches at least one computed
        /// item through isEqual; extra computed items are allowed, and an empty expected list
        /// passes. Example: expected {a, b} against computed {b, c, a} returns true, while expected
        /// {a, d} returns false as soon as d finds no match. The cost is the expected count times
        /// the computed count.
        /// </summary>
        public bool CheckUnfold(string sTestUnfoldFilename)
        {
            bool res;
            IList<testUnfoldItem> lines = GetLinesFromUnfold();

            IList<testUnfoldItem> testLines = new List<testUnfoldItem>();
            // The empty list only supplies the type for deserialisation; the variable is
            // reassigned to the list that is returned.
            testLines = SerializerXML.DeserializeFromXMLFile(testLines, sTestUnfoldFilename);
            for (int i = 0; i < testLines.Count(); i++)
            {
                res = false;
                for (int j = 0; j < lines.Count(); j++)
                {
                    if (testLines[i].isEqual(lines[j]))
                    {
                        res = true;
                        break;
                    }
                }
                if (!res) return false;
            }
            return true;
        }
        /// <summary>
        /// Writes the four-view drawings only outside the import demo and when four-view mode
        /// applies to the current part. Otherwise, when the temporary DXF name ends in
        /// PFLUFOUT.DXF, the four-view file is deleted. Returns 0.
        /// </summary>
        public int Export4views()
        {
            string DestPath, DestFoldingFile, DestPathFourViews;
            GetOutPutFilePaths(out DestPath, out DestFoldingFile, out DestPathFourViews, true);

            if (!ProcSurfaceObjectList.IsInImport3D_DEMO() && ViewportManager.Process4viewsModeOnCurrentPart())
            {
                FourViewsMode.ExportViews(this, vUnfoldViewport, DestPath, DestPathFourViews);
            }
            else
            {
                // The path is upper-cased before the suffix test, so any casing of the suffix
                // matches.
                if (DestPath != null && DestPath.ToUpper().EndsWith("PFLUFOUT.DXF"))
                    FileManagement.Delete(DestPathFourViews);
            }
            return 0;
        }
        /// <summary>
        /// Post-processes the unfold result against the temporary DXF path and passes back the
        /// count of entities on the external-contour layer; the return value is 0.
        /// </summary>
        public int ExportOneView(out long ExternalContourEntitiesCount)
        {
            ExternalContourEntitiesCount = 0;
            string DestPath, DestFoldingFile, DestPathFourViews;
            GetOutPutFilePaths(out DestPath, out DestFoldingFile, out DestPathFourViews, true);

            ExternalContourEntitiesCount = DoDXFPreAndPostProcess(vUnfoldViewport, DestPath);
            return 0;
        }
        /// <param name="viewport">Viewport which is unfold</param>
        /// <param name="sDXFFileName">Path of file to apply unfolding</param>
        public long DoDXFPreAndPostProcess(global::devDept.Eyeshot.Model viewport, string sDXFFileName)
        {
            // Steps run in this order: entities are sorted onto layers by colour, composite curves
            // are exploded for callers other than the host, and external-contour entities are
            // counted. Arcs and lines are then flattened, the optional rotation is applied and
            // attributes are added. Only then does the completion handler write and copy files.
            // WriteBasicDXFFile exports vUnfoldViewport as it stands, so reordering these steps
            // changes the DXF.
            long ExternalContourEntitiesCount = 0;

            DispatchEntitiesToLayers(viewport);

            // Host callers keep composite curves intact; all other callers get them exploded into
            // simpler entities before export.
            if (ApplicationContext.CallerApp != "PROFIRST")
                ExportViewportToRalnefen(viewport);

            // Counting runs after dispatching, so it counts entities by their new layers. Each
            // entity's layer is looked up by name in viewport.Layers and compared with the
            // external-contour name, and counting is skipped when no such name is set.
            if (ViewportManager._sExtContourName != null)
            {
                foreach (Entity curEntity in viewport.Entities)
                {
                    if (viewport.Layers[curEntity.LayerName].Name ==
                        ViewportManager._sExtContourName)
                    {
                        ExternalContourEntitiesCount++;
                    }
                }
            }

            // Flattening comes before the optional rotation below, so the bounding-box search
            // measures geometry lying in XY.
            Check2DGeometry(viewport);

            // The rotation moves every entity, so attributes added afterwards are placed beside
            // the rotated bounding box.
            if (ApplicationContext.ComputeOptimizedRectangle)
            {
                ComputeOptimizedRectangle(ref viewport);
            }

            bool bAttributesAdded = false;
            // Attributes are added when four-view mode applies to the current part or one of the
            // four listed modes is active, and only when the material-attributes option is set.
            if ((ViewportManager.Process4viewsModeOnCurrentPart())
             || (!ViewportManager.Process4viewsModeOnCurrentPart() && 
                      (SettingsManager._eLufMode == LufMode.PFLUF ||
                       SettingsManager._eLufMode == LufMode.PFLUF_GEO ||
                       SettingsManager._eLufMode == LufMode.PFLUF_NO_GEO ||
                       SettingsManager._eLufMode == LufMode.PFLUF_QTY_NO_GEO)))
            {
                if (ApplicationContext.AddMaterialAttributes)
                {
                    AddAttributes(ref viewport);
                    bAttributesAdded = true;
                }
            }

            // Ajout ds Ralnefen
            if (!bAttributesAdded && ApplicationContext.CallerApp != "PROFIRST")
                MaterialUtilities.UpdateQuantityOfParamMat();

            // The completion handler is called directly with null arguments, which it does not
            // read. The DXF write and file copies therefore happen inside post-processing, before
            // ExportOneView stores the returned count.
            this.vUnfoldViewport_WorkCompleted(null, null); 
            return ExternalContourEntitiesCount;
        }


        /// <summary>
        /// Asks for a DWG file name and exports the viewport to it. Returns 0 on success and -1 on
        /// cancel, on a name that does not end in .dwg, or when the viewport export reports a
        /// non-zero code. The chosen filter index is saved to the registry before exporting.
        /// </summary>
        public int Export()
        {
            int result = -1;

            System.Windows.Forms.SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Autocad DWG 2D (*.dwg)|*.dwg";

            var dlgRes = sfd.ShowDialog();

            if (dlgRes == DialogResult.OK)
            {
                string sFilename;
                sFilename = sfd.FileName;

                RegistryMgr.SaveParameter("ExportFilterIndex", sfd.FilterIndex.ToString(), false);

                UserMode.OnComputingChanges(true);
                // The extension is checked, case-insensitively, even though DWG is the only
                // filter, because the dialog accepts any typed name.
                if (sFilename.ToLower().EndsWith(".dwg"))
                {
                    if (vUnfoldViewport.Export(sFilename, 2) == 0)
                        result = 0;
                    else
                        result = -1;
                }
                UserMode.OnComputingChanges(false);
            }
            return result;
        }

        /// <summary>
        /// Brings the unfold into the XY plane. Arc radii close to a whole number are snapped, and
        /// arcs whose normal does not compare equal to +Z are reversed. Arc centres above z = 1e-5
        /// are set to zero, and every line vertex gets z = 0. Other entity types are left
        /// unchanged.
        /// </summary>
        private void Check2DGeometry(global::devDept.Eyeshot.Model viewport)
        {
            Vector3D vAxisZ = new Vector3D(0, 0, 1);

            // Operations effectuées :
            // + Remise dans le sens normal (réinversion avec viewer)
            // - Au besoin, vu que c'est du 2d, on passe le z à zéro
            foreach (Entity curEntity in viewport.Entities)
            {
                if (curEntity is Arc)
                {
                    Arc arcEntity = (curEntity as Arc);
                    // Radii within 1e-7 of a whole number are snapped: 4.99999999 becomes 5, while
                    // 4.9999 is kept.
                    if (Math.Abs(arcEntity.Radius - Math.Round(arcEntity.Radius)) < 1e-7)
                        arcEntity.Radius = Math.Round(arcEntity.Radius);
                    Vector3D vNormal = arcEntity.Plane.AxisZ.Clone() as Vector3D;
                    vNormal.Normalize();
                    // A normal that compares unequal to +Z, such as -Z, makes the arc reverse.
                    if (!vNormal.Equals(vAxisZ))
                    {
                        arcEntity.Reverse();
                    }

                    // Only centres above the threshold are reset; a centre at negative z keeps its
                    // value.
                    if (arcEntity.Center.Z > 1e-5)
                        arcEntity.Center.Z = 0;
                }
                else  if (curEntity is Line)
                {
                    Line lineEntity = (curEntity as Line);
					foreach (Point3D pCurVertexLine in lineEntity.Vertices)
                    {
                        pCurVertexLine.Z = 0; // Force 2D on line
                    }
                }
            }
        }
        /// <summary>
        /// Writes one text line per fold from UnfoldObject's parallel lists: the angle rounded to
        /// one decimal, then the localized radius label and the radius. A VE label and value follow
        /// when VE is positive; otherwise the VE part is dropped for the host caller and written as
        /// a placeholder for others. The file is deleted first and then recreated, so it is left
        /// empty when there are no processed surfaces. Errors inside the write are logged, not
        /// thrown, and the method returns 0.
        /// </summary>
        public int CreateFoldingFile(string filename)
        {
            FileManagement.Delete(filename);

            log.Debug("CreateFoldingFile - Open");
            try
            {
                using (System.IO.StreamWriter write = new System.IO.StreamWriter(filename))
                {
                    if (ProcSurfaceObjectList.ProcSurfObj.Count() > 0)
                    {
                        List<double> angles, radius, ve;
                        List<bool> bOnlyVE;
                        UnfoldObject.GetAnglesAndRadius(out angles, out radius, out ve, out bOnlyVE);

                        // The loop is bounded by angles, so radius and ve must hold at least as
                        // many entries as angles.
                        for (int k = 0; k < angles.Count; k++)
                        {
                            // Example: angle 89.96, radius 2 and ve 1.5 give "90 <radius label>2
                            // <ve label>1.5". With ve 0 the host caller writes only "90 <radius
                            // label>2", and others end with "<ve label>xx".
                            if (ve[k] > 0)
                            {
                                write.WriteLine(Math.Round(angles[k], 1) + " " + LocalizationResources.UnFoldingInfoRadius + radius[k] + " " + LocalizationResources.UnFoldingInfoVe + ve[k]);
                            }
                            else
                            {
                                if (ApplicationContext.CallerApp == "PROFIRST")
                                {
                                    //VR#3551 - J'ai changé seulement pour ProFirst
                                    write.WriteLine(Math.Round(angles[k], 1) + " " + LocalizationResources.UnFoldingInfoRadius + radius[k]);

                                }
                                else
                                {
                                    write.WriteLine(Math.Round(angles[k], 1) + " " + LocalizationResources.UnFoldingInfoRadius + radius[k] + " " + LocalizationResources.UnFoldingInfoVe + "xx");
                                }
                            }
                        }
                    }

                    // Close is called explicitly inside the using block, which disposes the writer
                    // again when it ends.
                    log.Debug("CreateFoldingFile - Close");

                    write.Close();
                    log.Debug("CreateFoldingFile - Closed");

                }
            }
            catch (System.Exception e)
            {
                // Any exception from opening or writing, including an invalid or null path, ends
                // up here and leaves the method returning 0.
                log.Error("Error writing pli file", e);
            }

            return 0;
        }
        /// <summary>
        /// Raises UnfoldProcess only when the unfold tab is visible, so runs with a hidden tab
        /// notify no listener.
        /// </summary>
        public void SetUnfoldProcess(bool state)
        {
            if (UserMode.IsUnfoldTabVisible)
                OnUnfoldProcess(new BoolEventArgs(state));
        }
        /// <summary>
        /// Unlike Reinit, this puts back the camera saved in the constructor; returns true.
        /// </summary>
        public bool ResetViewport()
        {
            vUnfoldViewport.Reset();
            vUnfoldViewport.RestoreView(camera);
            return true;
        }
        /// <summary>
        /// Moves each entity onto a named layer by comparing its colour with the line-type colours
        /// in a fixed order, where the first match wins, and selects every entity. Form-colour
        /// entities move only when building lines are drawn, and internal-fold colour joins the arc
        /// layer only when fold lines are drawn. The three VC colours need a sixth layer name.
        /// Entities that match nothing keep their layer. Indices 0 to 4 are read without a count
        /// check.
        /// </summary>
        private void DispatchEntitiesToLayers(global::devDept.Eyeshot.Model viewport)
        {
            bool bDrawBuildingLines = SettingsManager.UnfoldFileDrawBuildingLines;
            bool bDrawFoldingLines = SettingsManager.UnfoldFileDrawFoldingLines;
            bool bDrawVeContactLines = SettingsManager.UnfoldFileDrawVeContactLines;
            
            List<string> sLayerNames = ViewportManager.GetLayerNames();

            foreach (Entity curEntity in viewport.Entities)
            {
                curEntity.Selected = true;
                // Building-line colour is tested first, so an entity whose colour equals both it
                // and a later colour lands on layer 0.
                if (curEntity.Color.Equals(LineTypesManager.GetColor(eLineType.BUILDING_LINES_COLOR)))
                {
                    curEntity.LayerName = sLayerNames[0];
                    curEntity.ColorMethod = colorMethodType.byEntity;
                    continue;
                }
                if (bDrawBuildingLines && curEntity.Color.Equals(LineTypesManager.GetColor(eLineType.UNFOLDING_FORM_COLOR)))
                {
                    curEntity.LayerName = sLayerNames[1];
                    curEntity.ColorMethod = colorMethodType.byEntity;
                    continue;
                }
                if (curEntity.Color.Equals(LineTypesManager.GetColor(eLineType.UNFOLDING_FOLD_COLOR)))
                {
                    curEntity.LayerName = sLayerNames[2];
                    curEntity.ColorMethod = colorMethodType.byEntity;
                    continue;
                }
                if (curEntity.Color.Equals(LineTypesManager.GetColor(eLineType.UNFOLDING_ARC_COLOR)) ||
                        (bDrawFoldingLines && curEntity.Color.Equals(LineTypesManager.GetColor(eLineType.FOLD_INTERN_COLOR))))
                {
                    curEntity.LayerName = sLayerNames[3];
                    curEntity.ColorMethod = colorMethodType.byEntity;
                    continue;
                }
                // This is the only branch that recolours: external-contour entities take the arc
                // colour on the arc layer, so later colour tests no longer see the contour colour.
                if (curEntity.Color.Equals(LineTypesManager.GetColor(eLineType.EXTERNAL_CONTOUR_COLOR)))
                {
                    curEntity.ColorMethod = colorMethodType.byEntity;
                    curEntity.Color = LineTypesManager.GetColor(eLineType.UNFOLDING_ARC_COLOR);
                    curEntity.LayerName = sLayerNames[3];
                    continue;
                }
                if (curEntity.Color.Equals(LineTypesManager.GetColor(eLineType.FOLD_OTHERVC_COLOR)))
                {
                    curEntity.LayerName = sLayerNames[4];
                    curEntity.ColorMethod = colorMethodType.byEntity;
                    continue;
                }
                if (sLayerNames.Count > 5)
                {
                    // VC, SVC and VC-intersection colours share the sixth layer; with five names
                    // or fewer these entities keep their layer.
                    if (curEntity.Color.Equals(LineTypesManager.GetColor(eLineType.FOLD_VC_COLOR)) ||
                        curEntity.Color.Equals(LineTypesManager.GetColor(eLineType.FOLD_SVC_COLOR)) ||
                        curEntity.Color.Equals(LineTypesManager.GetColor(eLineType.FOLD_VC_INTERSECT_COLOR)))
                    {
                        if (sLayerNames.Count > 5)
                        {
                            curEntity.LayerName = sLayerNames[5];
                            curEntity.ColorMethod = colorMethodType.byEntity;
                        }
                        continue;
                    }
                }
            }
        }
        #endregion

        #region Two views management in DXF : confrontation
        /// <summary>
        /// Builds the 2D line set of the unfold from the viewport. Composite curves in arc or
        /// external-contour colour are copied. For each surface on the given layer, an EntityData
        /// line becomes a form-colour curve, and each edge is compared with every edge of the other
        /// surfaces on that layer. An edge matching another end to end in the same direction
        /// becomes a fold line unless an equal curve is already listed. A partly overlapping edge
        /// is cut into pieces, and an edge matching nothing stays a building line.
        /// </summary>
        private IList<testUnfoldItem> ComputeLines(string sLayerName, List<string> layerNames)
        {
            //Chaque configuration de courbe (segments, arc ou curve) d'une surface sera isolé en une courbe composée
            IList<CompositeCurve> outAllCompositeCurves = new List<CompositeCurve>();
            bool bFind;
            // Every point comparison below uses this tolerance, set to 0.001 in
            // InitializeComponent; it is applied both to distances and to differences between unit
            // vectors.
            double dTolerance = vUnfoldViewport.DTolerance;
            // Curved edges get the adjacent-corner line pattern only when the caller is not the
            // host.
            bool bSetESignon2_4 = true;
            if (ApplicationContext.CallerApp == "PROFIRST")
                bSetESignon2_4 = false;

            int k = -1;
            // Regen refreshes entity geometry before edges are extracted from the surfaces.
            vUnfoldViewport.Entities.Regen();
            foreach (Entity curEntity in vUnfoldViewport.Entities)
            {
                Surface curEntityCurSurf = curEntity as Surface;
                // Gestion de la LayerName existante
                k++;
                if (curEntityCurSurf == null)
                {
                    // The type is tested by exact name, so subclasses of CompositeCurve do not
                    // qualify. The copy keeps the source's line type and colour.
                    if (
                        curEntity.GetType().Name.Equals("CompositeCurve") &&
                            (curEntity.Color == LineTypesManager.GetColor(eLineType.UNFOLDING_ARC_COLOR) ||
                             curEntity.Color == LineTypesManager.GetColor(eLineType.EXTERNAL_CONTOUR_COLOR)
                            )
                       )
                    {
                        // Pour les lignes 3D : notamment, construire les plis (courbe composée des "arc")
                        var curCompositeCurve1 = curEntity as CompositeCurve;
                        var newCompositeCurve1 = CustomLib2D.CreateCompositeCurve(curCompositeCurve1.CurveList);
                        newCompositeCurve1.LineTypeMethod = curCompositeCurve1.LineTypeMethod;
                        newCompositeCurve1.LineTypeName = curCompositeCurve1.LineTypeName;
                        newCompositeCurve1.ColorMethod = colorMethodType.byEntity;
                        newCompositeCurve1.Color = curEntity.Color;
                        outAllCompositeCurves.Add(newCompositeCurve1);
                    }
                    continue;
                }
                // else => surface
                if (curEntity.LayerName != sLayerName) continue;

                // A surface whose EntityData is a Line gives both a form-colour curve and the
                // reference direction. Any other EntityData leaves refVector null, so no edge of
                // that surface counts as running along the reference.
                Line allPoints = curEntityCurSurf.EntityData as Line;
                Vector3D refVector = null;
                if (allPoints != null)
                {
                    var curCompositeCurve = CustomLib2D.CreateCompositeCurve(allPoints);
                    CustomLib2D.ChangeLineType(ref curCompositeCurve, eLineType.UNFOLDING_FORM_COLOR);

                    outAllCompositeCurves.Add(curCompositeCurve);
                    refVector = new Vector3D(allPoints.StartPoint, allPoints.EndPoint);
                    refVector.Normalize();
                }

                var curEdge = curEntityCurSurf.ExtractEdges();
                int m = -1;

                foreach (var modelEdge in curEdge)
                {
                    m++;
                    ICurve modelEdgeCurve = modelEdge;

                    // Each edge starts as a building-line candidate; the branches below may
                    // recolour it to fold colour or replace it with cut pieces.
                    var modelEdgeCompositeCurveAssimilatedServ = CustomLib2D.CreateCompositeCurve(modelEdgeCurve);
                    CustomLib2D.ChangeLineType(ref modelEdgeCompositeCurveAssimilatedServ, eLineType.BUILDING_LINES_COLOR);
                    bFind = false;
                    // Edges are reduced to the chord from start point to end point, so arcs and
                    // curves are compared as straight segments.
                    var modelEdgeSegment3d = new Segment3D(modelEdgeCurve.StartPoint, modelEdgeCurve.EndPoint);
                    bool bEdgeInDirectionRef = false;
                    if (refVector != null)
                    {
                        Vector3D vert2 = new Vector3D(modelEdgeSegment3d.P0, modelEdgeSegment3d.P1);
                        vert2.Normalize();
                        // An edge counts as parallel in either sense when its unit vector is
                        // within tolerance of the reference or of its negation. Example: with
                        // reference (1,0,0), an edge along (-1,0,0) is parallel, while one along
                        // (0.7071,0.7071,0) is about 0.77 away and is not.
                        bEdgeInDirectionRef = (CustomLib3D.DistanceTo(refVector, vert2) < dTolerance || CustomLib3D.DistanceTo(refVector, (-1D) * vert2) < dTolerance);
                    }

                    // Detect construction lines in yellow : just in order to have correct external positions in green line for example
                    if (modelEdge.GetType().Name.Equals("Curve") || modelEdge.GetType().Name.Equals("Arc"))
                    {
                        if (bSetESignon2_4)
                        {
                            modelEdgeCompositeCurveAssimilatedServ.LineTypeMethod = colorMethodType.byEntity;
                            modelEdgeCompositeCurveAssimilatedServ.LineTypeName = "fPatternAdjCorner";
                        }
                    }

                    // Comparing lines between lines
                    // and create composite curve if not aligned

                    int n = -1;
                    foreach (var curEntity1 in vUnfoldViewport.Entities)
                    {
                        n++;
                        // Only other surfaces on the same layer are compared; the surface itself
                        // is skipped through Equals.
                        if (!curEntity1.Equals(curEntity) && curEntity1 is Surface)
                        {
                            var curEntityCurSurf1 = curEntity1 as Surface;
                            if (curEntity1.LayerName != sLayerName) continue;
                            {
                                Line allPoints1 = curEntityCurSurf1.EntityData as Line;
                                Vector3D refVectorSurf1 = null;
                                if (allPoints1 != null)
                                {
                                    refVectorSurf1 = new Vector3D(allPoints1.StartPoint, allPoints1.EndPoint);
                                    refVectorSurf1.Normalize();
                                }
                                var curEdgeSubSurf = curEntityCurSurf1.ExtractEdges();
                                foreach (var modelEdgeSubSurf in curEdgeSubSurf)
                                {
                                    var modelEdgeSegment3dSubSurf = new Segment3D(modelEdgeSubSurf.StartPoint, modelEdgeSubSurf.EndPoint);

                                    bool bEdgeOtherInDirectionRef = false;
                                    if (refVectorSurf1 != null)
                                    {
                                        Vector3D vert2 = new Vector3D(modelEdgeSegment3d.P0, modelEdgeSegment3d.P1);
                                        vert2.Normalize();
                                        bEdgeOtherInDirectionRef = (CustomLib3D.DistanceTo(refVectorSurf1, vert2) < dTolerance || CustomLib3D.DistanceTo(refVectorSurf1, (-1D) * vert2) < dTolerance);
                                    }

                                    // A match needs start near start and end near end; an edge
                                    // shared in the opposite direction falls through to the
                                    // projection branch instead.
                                    if (modelEdgeSubSurf.StartPoint.DistanceTo(modelEdgeCurve.StartPoint) < dTolerance
                                     && modelEdgeSubSurf.EndPoint.DistanceTo(modelEdgeCurve.EndPoint) < dTolerance)
                                    {
                                        /*line2D segment*/
                                        bool duplicatedModelEdges = false;
                                        // Duplicates are checked in both directions against
                                        // everything gathered so far, including curves from
                                        // earlier surfaces, so an edge shared by two surfaces is
                                        // listed once.
                                        foreach (var addEdge in outAllCompositeCurves)
                                        {
                                            duplicatedModelEdges = (addEdge.StartPoint.DistanceTo(modelEdgeCompositeCurveAssimilatedServ.StartPoint) < dTolerance && addEdge.EndPoint.DistanceTo(modelEdgeCompositeCurveAssimilatedServ.EndPoint) < dTolerance)
                                                                || (addEdge.StartPoint.DistanceTo(modelEdgeCompositeCurveAssimilatedServ.EndPoint) < dTolerance && addEdge.EndPoint.DistanceTo(modelEdgeCompositeCurveAssimilatedServ.StartPoint) < dTolerance);
                                            if (duplicatedModelEdges) break;
                                        }
                                        if (!duplicatedModelEdges)
                                        {
                                            CustomLib2D.ChangeLineType(ref modelEdgeCompositeCurveAssimilatedServ, eLineType.FOLD_COLOR);
                                            outAllCompositeCurves.Add(modelEdgeCompositeCurveAssimilatedServ);
                                        }
                                        // bFind is set even for a duplicate, so the edge is not
                                        // added again as a building line after the scan.
                                        bFind = true;
                                    }
                                    else // If not aligned, curve is cut when aligned part is find
                                    {
                                        // The other edge lies along this edge when both of its
                                        // ends project onto this edge's segment within tolerance.
                                        Point3D pProjStart = modelEdgeSegment3dSubSurf.P0.ProjectTo(modelEdgeSegment3d); // Detect "aligned" : project
                                        Point3D pProjEnd = modelEdgeSegment3dSubSurf.P1.ProjectTo(modelEdgeSegment3d);   // Detect "aligned" : project

                                        if (pProjStart.DistanceTo(modelEdgeSegment3dSubSurf.P0) < dTolerance && pProjEnd.DistanceTo(modelEdgeSegment3dSubSurf.P1) < dTolerance)
                                        {
                                            Vector3D vert1 = new Vector3D(modelEdgeSegment3d.P0, modelEdgeSegment3d.P1);
                                            Vector3D vert2 = new Vector3D(modelEdgeSegment3dSubSurf.P0, modelEdgeSegment3dSubSurf.P1);
                                            vert1.Normalize();
                                            vert2.Normalize();
                                            // mergeSegment3d is the other edge, turned to run the
                                            // same way as this edge.
                                            Segment3D mergeSegment3d = (CustomLib3D.DistanceTo(vert1, vert2) < dTolerance ? modelEdgeSegment3dSubSurf : new Segment3D(modelEdgeSegment3dSubSurf.P1, modelEdgeSegment3dSubSurf.P0));
                                            
                                            Vector3D veRef = new Vector3D(modelEdgeSegment3d.P0, mergeSegment3d.P0);
                                            veRef.Normalize();
                                            // When the step from this edge's start to the other
                                            // edge's start runs along this edge, the overlap
                                            // starts inside it, and the pieces are cut at the
                                            // other edge's start. Otherwise the next branch tries
                                            // the other edge's end as the cut point.
                                            if (CustomLib3D.DistanceTo(veRef, vert1) < dTolerance)
                                            {
                                                Vector3D veFinal2 = new Vector3D(modelEdgeSegment3d.P1, mergeSegment3d.P0);
                                                if (veFinal2.Length > dTolerance)
                                                {
                                                    veFinal2.Normalize();
                                                    if (CustomLib3D.DistanceTo(veFinal2, vert1) > dTolerance)
                                                    {
                                                        Line lineEntity = new Line(mergeSegment3d.P0, modelEdgeSegment3d.P1);
                                                        // Pieces shorter than the tolerance are dropped, so
                                                        // an overlap reaching exactly to an end adds nothing
                                                        // on that side.
                                                        if (lineEntity.Length() > dTolerance)
                                                        {
                                                            // Matching begin of unfolding line
                                                            if (bEdgeInDirectionRef || !bEdgeInDirectionRef && !bEdgeOtherInDirectionRef)
                                                            {
                                                                // bFind follows the reference test, so for an edge
                                                                // not along the reference the search goes on over
                                                                // further edges.
                                                                bFind = bEdgeInDirectionRef;

                                                                var compositeCurveEntity = CustomLib2D.CreateCompositeCurve(lineEntity);
                                                                if (bEdgeInDirectionRef)
                                                                    CustomLib2D.ChangeLineType(ref compositeCurveEntity, eLineType.FOLD_COLOR);
                                                                else
                                                                    CustomLib2D.ChangeLineType(ref compositeCurveEntity, eLineType.BUILDING_LINES_COLOR);
                                                                outAllCompositeCurves.Add(compositeCurveEntity);
                                                            }
                                                        }
                                                        // The head piece, from this edge's start to the
                                                        // overlap start, is listed as a building line when
                                                        // the edge runs along the reference. Otherwise the
                                                        // working segment shrinks to this piece, so later
                                                        // comparisons see only the part still unmatched.
                                                        Line lineEntity2 = new Line(modelEdgeSegment3d.P0, mergeSegment3d.P0);
                                                        if (lineEntity2.Length() > dTolerance)
                                                        {
                                                            var compositeCurveEntity = CustomLib2D.CreateCompositeCurve(lineEntity2);
                                                            CustomLib2D.ChangeLineType(ref compositeCurveEntity, eLineType.BUILDING_LINES_COLOR);
                                                            if (bEdgeInDirectionRef)
                                                            {
                                                                outAllCompositeCurves.Add(compositeCurveEntity);
                                                            }
                                                            else
                                                                modelEdgeSegment3d = new Segment3D(lineEntity2.StartPoint, lineEntity2.EndPoint);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // The other edge's end is tested as the cut point:
                                                // it must lie ahead of this edge's start, in this
                                                // edge's direction.
                                                Vector3D veFinal2 = new Vector3D(modelEdgeSegment3d.P0, mergeSegment3d.P1);
                                                if (veFinal2.Length > dTolerance)
                                                {
                                                    veFinal2.Normalize();
                                                    if (CustomLib3D.DistanceTo(veFinal2, vert1) < dTolerance)
                                                    {
                                                        Line lineEntity = new Line(modelEdgeSegment3d.P0, mergeSegment3d.P1);
                                                        if (lineEntity.Length() > dTolerance)
                                                        {
                                                            // Matching begin of unfolding line
                                                            if (bEdgeInDirectionRef || !bEdgeInDirectionRef && !bEdgeOtherInDirectionRef)
                                                            {
                                                                bFind = bEdgeInDirectionRef;
                                                                var compositeCurveEntity1 = CustomLib2D.CreateCompositeCurve(lineEntity);
                                                                CustomLib2D.ChangeLineType(ref compositeCurveEntity1, eLineType.BUILDING_LINES_COLOR);
                                                                outAllCompositeCurves.Add(compositeCurveEntity1);
                                                            }
                                                            // The tail piece runs from the overlap end to this
                                                            // edge's end. For an edge not along the reference,
                                                            // the working segment also shrinks to this piece.
                                                            Line lineEntity2 = new Line(mergeSegment3d.P1, modelEdgeSegment3d.P1);
                                                            if (lineEntity2.Length() > dTolerance)
                                                            {
                                                                var compositeCurveEntity2 = CustomLib2D.CreateCompositeCurve(lineEntity2);
                                                                CustomLib2D.ChangeLineType(ref compositeCurveEntity2, eLineType.BUILDING_LINES_COLOR);
                                                                outAllCompositeCurves.Add(compositeCurveEntity2);

                                                                if (bEdgeInDirectionRef)
                                                                {
                                                                    outAllCompositeCurves.Add(compositeCurveEntity2);
                                                                }
                                                                else
                                                                    modelEdgeSegment3d = new Segment3D(lineEntity2.StartPoint, lineEntity2.EndPoint);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // A match ends the scan of this surface's edges, and the check
                                    // that follows ends the scan over the remaining surfaces.
                                    if (bFind) break;
                                } //EndForeach
                                if (bFind) break;
                            } 
                        }
                    }
                    if (!bFind) // if intern contour, added directly
                    {
                        outAllCompositeCurves.Add(modelEdgeCompositeCurveAssimilatedServ);
                    }
                } //EndForeach
            }

            // Erase fold line when it is duplicate or contain each other
            IList<testUnfoldItem> listUnfoldItem = new List<testUnfoldItem>();
            // listCurveTmp keeps the first of each group of single-line curves with matching ends;
            // it only drives the recolouring below and is not returned.
            List<CompositeCurve> listCurveTmp = new List<CompositeCurve>();
            foreach (var curveToAbsorbMutual in outAllCompositeCurves)
            {
                bool bMutual = false;
                // Only composite curves made of exactly one Line take part; everything else passes
                // through untouched.
                if (curveToAbsorbMutual.CurveList == null) continue;
                if (curveToAbsorbMutual.CurveList.Count != 1) continue;
                if (!curveToAbsorbMutual.CurveList[0].GetType().Name.Equals("Line")) continue;

                foreach (CompositeCurve curCompositeCurve1 in listCurveTmp)
                {
                    if (curCompositeCurve1.CurveList == null) continue;
                    if (curCompositeCurve1.CurveList.Count != 1) continue;
                    if (!curCompositeCurve1.CurveList[0].GetType().Name.Equals("Line")) continue;

                    // Ends may match in either direction.
                    if (
                        (curveToAbsorbMutual.StartPoint.DistanceTo(curCompositeCurve1.StartPoint) < dTolerance &&
                        curveToAbsorbMutual.EndPoint.DistanceTo(curCompositeCurve1.EndPoint) < dTolerance) ||
                        (curveToAbsorbMutual.StartPoint.DistanceTo(curCompositeCurve1.EndPoint) < dTolerance && 
                        curveToAbsorbMutual.EndPoint.DistanceTo(curCompositeCurve1.StartPoint) < dTolerance)
                        )
                    {
                        // Pairs where either curve is neither fold colour nor building colour are
                        // skipped, and the search goes on.
                        if (!curveToAbsorbMutual.Color.Equals(LineTypesManager.GetColor(eLineType.FOLD_COLOR))
                            && !curveToAbsorbMutual.Color.Equals(LineTypesManager.GetColor(eLineType.BUILDING_LINES_COLOR)))
                            continue;
                        if (!curCompositeCurve1.Color.Equals(LineTypesManager.GetColor(eLineType.FOLD_COLOR))
                            && !curCompositeCurve1.Color.Equals(LineTypesManager.GetColor(eLineType.BUILDING_LINES_COLOR)))
                            continue;

                        // When the earlier curve is fold colour and the later one building colour,
                        // the earlier one is recoloured to building colour; other matched cases
                        // change nothing. The later curve is not added to listCurveTmp. Both
                        // curves stay in outAllCompositeCurves and reach the next loop.
                        bMutual = true;
                        if (!curCompositeCurve1.Color.Equals(LineTypesManager.GetColor(eLineType.FOLD_COLOR)))
                            break;
                        if (!curveToAbsorbMutual.Color.Equals(LineTypesManager.GetColor(eLineType.BUILDING_LINES_COLOR)))
                            break;
                        curCompositeCurve1.Color = LineTypesManager.GetColor(eLineType.BUILDING_LINES_COLOR);
                        break;
                    }
                }
                if (!bMutual)
                {
                    listCurveTmp.Add(curveToAbsorbMutual);
                }
            }
 
            // Add curves into viewport 2D
            foreach (CompositeCurve curveToAdd in outAllCompositeCurves)
            {
                curveToAdd.Selected = true;
                if (curveToAdd.Color.Equals(LineTypesManager.GetColor(eLineType.BUILDING_LINES_COLOR)))
                    vUnfoldViewport.Entities.Add(curveToAdd, layerNames[0], curveToAdd.Color);
                else if (curveToAdd.Color.Equals(LineTypesManager.GetColor(eLineType.UNFOLDING_FORM_COLOR)))
                    vUnfoldViewport.Entities.Add(curveToAdd, layerNames[1], curveToAdd.Color);
                else if (curveToAdd.Color.Equals(LineTypesManager.GetColor(eLineType.UNFOLDING_ARC_COLOR)))
                    vUnfoldViewport.Entities.Add(curveToAdd, layerNames[3], curveToAdd.Color); // Put external contour into green layer 'trait4' for example
                else if (curveToAdd.Color.Equals(LineTypesManager.GetColor(eLineType.EXTERNAL_CONTOUR_COLOR)))
                    vUnfoldViewport.Entities.Add(curveToAdd, layerNames[3], curveToAdd.Color); // Put external contour into green layer 'trait4' for example
                else if (curveToAdd.Color.Equals(LineTypesManager.GetColor(eLineType.FOLD_INTERN_COLOR)) && layerNames.Count > 5)
                    vUnfoldViewport.Entities.Add(curveToAdd, layerNames[5], curveToAdd.Color); // Put internal contour into yellow layer 'trait5' for example

                // Compute test
                listUnfoldItem.Add(new testUnfoldItem(curveToAdd));
            }
            return listUnfoldItem;
        }
        #endregion

        #region texts and mesures
        /// <summary>
        /// Replaces every composite curve with its exploded parts. Parts whose exact type name is
        /// Curve become straight lines between consecutive control points, copying the part's
        /// colour, line type and weight and the composite's layer; other parts are added as Explode
        /// returns them. Removal and addition wait until after the loop, since changing the
        /// collection inside the foreach would break its enumeration.
        /// </summary>
        private void ExportViewportToRalnefen(global::devDept.Eyeshot.Model unfoldViewport)
        {
            List<Entity> matComposite = new List<Entity>();
            List<Entity> matCompositeToDel = new List<Entity>();
            
            foreach (Entity curEntity in unfoldViewport.Entities)
            {
                if (curEntity is CompositeCurve)
                {
                    Entity[] explodedEntities = (curEntity as CompositeCurve).Explode(true);
                    foreach (Entity curExplodedEntity in explodedEntities)
                    {
						if (curExplodedEntity.GetType().Name.Equals("Curve"))
						{
							// from "dwg" importation
							var curveExplodedEntity = curExplodedEntity.Clone() as Curve;
							// Lines join control points rather than points on the curve, so the
							// result follows the control polygon; a part with four control points
							// yields three lines.
							for (int i = 0; i < curveExplodedEntity.ControlPoints.Count() - 1; i++)
							{
								Line line = new Line((Point3D)curveExplodedEntity.ControlPoints[i], 
										(Point3D)curveExplodedEntity.ControlPoints[i + 1]);
								line.ColorMethod = colorMethodType.byEntity;
								line.Color = curExplodedEntity.Color;
								line.LineTypeMethod = curExplodedEntity.LineTypeMethod;
								line.LineTypeName = curExplodedEntity.LineTypeName;
								line.LineWeightMethod = colorMethodType.byEntity;
								line.LineWeight = curExplodedEntity.LineWeight;
								line.LayerName = curEntity.LayerName;
								matComposite.Add(line);
							}
						}
						else
						{
							matComposite.Add(curExplodedEntity);
						}
                    }
                    matCompositeToDel.Add(curEntity);
                }
            }
            foreach (Entity curEntity in matCompositeToDel)
                unfoldViewport.Entities.Remove(curEntity);
            unfoldViewport.Entities.AddRange(matComposite);
        }
        /// <summary>
        /// Add mesure and text
        /// </summary>
        /// <param name="unfoldViewport">Add mesures into viewport 2D</param>
        private void AddUnfoldBoundingRectangleMeasure(global::devDept.Eyeshot.Model unfoldViewport)
        {
            // Adds two linear dimensions on a recreated measure layer: the left side of the
            // bounding box, offset to the left, and its top side, offset upward. The view is then
            // fitted and zoomed out. The text height is 1.5/170 of the box diagonal, so a diagonal
            // of 340 gives 3. A box with no height returns after recreating the layer and adds no
            // dimension.
            unfoldViewport.Entities.UpdateBoundingBox();
            double textHeight = 1.5 * unfoldViewport.Entities.BoxSize.Diagonal / 170.0;

            if (unfoldViewport.Layers.Contains(sMesurelayerName))
            {
                unfoldViewport.Layers.Remove(sMesurelayerName);
            }
            unfoldViewport.Layers.Add(sMesurelayerName);

            Point3D pointA = new Point3D(unfoldViewport.Entities.BoxMin.X, unfoldViewport.Entities.BoxMin.Y, 0);
            Point3D pointB = new Point3D(unfoldViewport.Entities.BoxMin.X, unfoldViewport.Entities.BoxMax.Y, 0);
            if (pointA.DistanceTo(pointB) < UserMode._dTolerance) return;

            // The dimension line sits two text heights to the left of the left side's midpoint.
            Point3D pointCote = new Point3D(
                        (pointA.X + pointB.X) / 2.0 - 2 * textHeight,
                        (pointA.Y + pointB.Y) / 2.0,
                        0);
            Vector3D vectAB = new Vector3D(pointA, pointB);
            Vector3D vectAXB = Vector3D.Cross(Vector3D.AxisZ, vectAB);
            // The plane's X axis runs along the measured side and its Y axis is perpendicular to
            // it within XY, so the vertical side is measured along its own direction.
            Plane pl = new Plane(pointA, vectAB, vectAXB);

            LinearDim linDim = new LinearDim(pl, pointA, pointB, pointCote, textHeight);
            unfoldViewport.Entities.Add(linDim, sMesurelayerName);

            pointA = new Point3D(unfoldViewport.Entities.BoxMin.X, unfoldViewport.Entities.BoxMax.Y, 0);
            pointB = new Point3D(unfoldViewport.Entities.BoxMax.X, unfoldViewport.Entities.BoxMax.Y, 0);
            pointCote = new Point3D((pointA.X + pointB.X) / 2.0,
                        (pointA.Y + pointB.Y) / 2.0 + 2 * textHeight, 
                        0);
            linDim = new LinearDim(Plane.XY, pointA, pointB, pointCote, textHeight);

            unfoldViewport.Entities.Add(linDim, sMesurelayerName);

            unfoldViewport.ZoomFit();
            unfoldViewport.ZoomOut(5);
        }
        /// <summary>
        /// Measures extents in a reference plane. The box corners are projected into the plane.
        /// Extents along its X and Y axes are found by projecting the projected max corner onto
        /// short segments from the min corner along each axis. Each extent gets a dimension, and
        /// its text is also converted to curves and added. A null plane does nothing.
        /// </summary>
        private void AddUnfoldBoundingRectangleMeasure2(global::devDept.Eyeshot.Model viewport, Plane planeRef)
        {
            if (planeRef == null) return;

            viewport.Entities.UpdateBoundingBox();
            double textHeight = 1.5 * viewport.Entities.BoxSize.Diagonal / 170.0;

            if (viewport.Layers.Contains(sMesurelayerName))
            {
                viewport.Layers.Remove(sMesurelayerName);
            }
            viewport.Layers.Add(sMesurelayerName);

            Point3D pointOrigin = planeRef.PointAt(planeRef.Project(viewport.Entities.BoxMin));
            Point3D pointAdjX = planeRef.PointAt(planeRef.Project(viewport.Entities.BoxMax));

            Vector3D vectorX = planeRef.AxisX;
            Vector3D vectorY = planeRef.AxisY;

            Point3D pointA = pointOrigin;
            // The segment only fixes a direction for projection; its length of ten units along the
            // axis is an arbitrary scale.
            Segment3D vectAB_Segment = new Segment3D(pointA, pointA + 10 * vectorX);
            Point3D pointB = pointAdjX.ProjectTo(vectAB_Segment);
            Segment3D vectAC_Segment = new Segment3D(pointA, pointA + 10 * vectorY);
            Point3D pointC = pointAdjX.ProjectTo(vectAC_Segment);

            Vector3D vectAB = new Vector3D(pointA, pointB);
            vectAB.Normalize();
            Vector3D vectAC = new Vector3D(pointA, pointC);
            vectAC.Normalize();

            vectAB_Segment = new Segment3D(pointA, pointB);
            vectAC_Segment = new Segment3D(pointA, pointC);

            Point3D pointCote = vectAB_Segment.MidPoint;
            Vector3D vectAXB = Vector3D.Cross(planeRef.AxisZ, vectAB);
            Plane planeTmp1 = new Plane(pointCote, vectAB, vectAXB);
            LinearDim linDim = new LinearDim(planeTmp1, pointA, pointB, pointCote, textHeight);

            // The converted text curves are added as well as the dimension itself; a null result
            // adds only the dimension.
            var texts = linDim.ConvertToCurves(viewport);
            if (texts != null)
            {
                for (int i = 0; i < texts.Count(); i++)
                {
                    viewport.Entities.Add(texts[i] as CompositeCurve, sMesurelayerName);
                }
            }
            viewport.Entities.Add(linDim, sMesurelayerName);

            pointCote = vectAC_Segment.MidPoint;
            vectAXB = Vector3D.Cross(planeRef.AxisZ, vectAC);
            Plane planeTmp2 = new Plane(pointCote, vectAC, vectAXB);
            linDim = new LinearDim(planeTmp2, pointA, pointC, pointCote, textHeight);

            texts = linDim.ConvertToCurves(viewport);
            if (texts != null)
            {
                for (int i = 0; i < texts.Count(); i++)
                {
                    viewport.Entities.Add(texts[i] as CompositeCurve, sMesurelayerName);
                }
            }
            viewport.Entities.Add(linDim, sMesurelayerName);
        }
        #region Optimized rectangle outside for external contour surface
        /// <summary>
        /// Rotates the whole unfold about Z to the angle whose axis-aligned bounding box has the
        /// smallest area. The search goes from coarse to fine: all entities go into a temporary
        /// block, and references to it are measured at each step over a range. The range then
        /// narrows around the best angle while the step halves. If the best box is taller than
        /// wide, a quarter turn is subtracted so the longer side lies horizontal.
        /// </summary>
        private void ComputeOptimizedRectangle(ref global::devDept.Eyeshot.Model exportViewport)
        {
            global::devDept.Eyeshot.Block block;
            Point3D pOptimizedCenter = new Point3D();
            double dBestAngle = 0;
            double dCurSurface = 0;

            // The search stops once the step falls below one ten-thousandth of this start value.
            // Trace: the first pass tries 0 to 90 degrees in 10-degree steps, the next tries best
            // ±5 in 5-degree steps, then best ±2.5, and so on for fourteen passes in all.
            double dStep = 0.17453292519943295; // 10°
            double dMinAngle = 0;
            double dMaxAngle = Math.PI/2.0;

            exportViewport.Entities.UpdateBoundingBox();

            // The starting values are those of the unrotated box, so an angle wins only when its
            // box area is strictly smaller; with no improvement the angle stays 0.
            double dSurfHorizontalTmp = exportViewport.Entities.BoxMax.X - exportViewport.Entities.BoxMin.X;
            double dSurfVerticalTmp = exportViewport.Entities.BoxMax.Y - exportViewport.Entities.BoxMin.Y;
            double dSurfSurfTmp = (exportViewport.Entities.BoxMax.X - exportViewport.Entities.BoxMin.X) *
                                    (exportViewport.Entities.BoxMax.Y - exportViewport.Entities.BoxMin.Y);

            pOptimizedCenter.X = (exportViewport.Entities.BoxMax.X + exportViewport.Entities.BoxMin.X) / 2;
            pOptimizedCenter.Y = (exportViewport.Entities.BoxMax.Y + exportViewport.Entities.BoxMin.Y) / 2;
            pOptimizedCenter.Z = (exportViewport.Entities.BoxMax.Z + exportViewport.Entities.BoxMin.Z) / 2;

            // All entities are gathered under the block name "dr", which the trial references
            // below look up and which is removed by name after the search.
            block = new global::devDept.Eyeshot.Block("dr", pOptimizedCenter);
            foreach (Entity curEntity in exportViewport.Entities)
            {
                block.Entities.Add(curEntity);
            }
            
            exportViewport.Blocks.Add(block);

            {
                    while (dStep > 0.000017453292519943295)
                    {
                        double numTmp = dMinAngle;
                        while (numTmp <= dMaxAngle)
                        {
                            // Each trial reference uses the current angle in radians and is
                            // measured through UpdateBoundingBox, with the viewport as traversal
                            // context.
                            var br = new global::devDept.Eyeshot.Entities.BlockReference(Point3D.Origin, "dr", numTmp);

                            br.UpdateBoundingBox(new TraversalParams(null, exportViewport));
                            if (br != null)
                            {
                                if (br.BoxSize != null)
                                {
                                    // The score is the box area, X times Y; on a tie the earlier
                                    // angle is kept.
                                    dCurSurface = br.BoxSize.X * br.BoxSize.Y;
                                    if (dCurSurface < dSurfSurfTmp)
                                    {
                                        dBestAngle = numTmp;
                                        dSurfSurfTmp = dCurSurface;
                                        dSurfHorizontalTmp = br.BoxSize.X;
                                        dSurfVerticalTmp = br.BoxSize.Y;
                                    }
                                }
                            }

                            exportViewport.Entities.Remove(br);
                            numTmp += dStep;
                        }

                        dStep /= 2;
                        // The next pass covers one new step on each side of the best angle.
                        // Example: best 30 degrees after the first pass gives 25, 30 and 35 at 5
                        // degrees. The range may go below zero.
                        dMinAngle = dBestAngle - dStep;
                        dMaxAngle = dBestAngle + dStep;
                    }

                    exportViewport.Blocks.Remove("dr");
                    // Example: a best box 40 wide and 100 tall at 20 degrees gives a final angle
                    // of 20 minus 90 degrees.
                    if (dSurfHorizontalTmp < dSurfVerticalTmp) // sorted for udes side
                        dBestAngle = dBestAngle - Math.PI/2.0;

                    // Angles within 1e-5 radians of zero skip the rotation and regeneration
                    // entirely.
                    if (Math.Abs(dBestAngle) > 1e-5)
                    {
                        foreach (Entity curEntity in exportViewport.Entities)
                        {
                            curEntity.Rotate(dBestAngle, new Vector3D(0, 0, 1));
                            curEntity.Regen(0.001);
                        }
                    }
            }
        }
        #endregion
        /// <summary>
        /// Method to add attributes in 2D viewport
        /// </summary>
        /// <param name="exportViewport">modify 2D viewport by adding atributes</param>
        private void AddAttributes(ref global::devDept.Eyeshot.Model exportViewport)
        {
            // Adds hidden attributes to the right of the bounding box: material name, material
            // type when known, thickness from the settings, and part quantity, stacked downward
            // from the box bottom in steps of 1.5 text heights. The type counts as known only when
            // GetMaterialInfo returns -1 or more and the type is neither empty nor "0"; in that
            // case the name moves up to make room. The box is not updated between additions, so
            // every attribute is placed against the box measured here.
            exportViewport.Entities.UpdateBoundingBox();
            Settings settings = SettingsManager._settings;
             
            double textHeight = 1.5 * exportViewport.Entities.BoxSize.Diagonal / 170.0;

            bool bProtectiveFilm;
            int iMaterialIndex;
            string sMaterialName;
            string sMaterialType;
            double dMaterialThickness;
            int rest = SettingsManager.GetMaterialInfo(out bProtectiveFilm, out iMaterialIndex, out sMaterialName, out sMaterialType, out dMaterialThickness, false);

            bool bExistMaterialInfo = rest > -1 && sMaterialType != "" && sMaterialType != "0";

            devDept.Eyeshot.Entities.Attribute attMaterialName = new global::devDept.Eyeshot.Entities.Attribute(
                exportViewport.Entities.BoxMax.X + textHeight,
                (bExistMaterialInfo ? exportViewport.Entities.BoxMin.Y + 3 * textHeight : exportViewport.Entities.BoxMin.Y + 1.5 * textHeight),
                0, "Material", sMaterialName, textHeight);
            attMaterialName.Visible = false;
            exportViewport.Entities.Add(attMaterialName);

            if (bExistMaterialInfo )
            {
                attMaterialName = new global::devDept.Eyeshot.Entities.Attribute(
                  exportViewport.Entities.BoxMax.X + textHeight,
                  (exportViewport.Entities.BoxMin.Y + 1.5 * textHeight),
                  0, "MaterialType", sMaterialType, textHeight);
                attMaterialName.Visible = false;
                exportViewport.Entities.Add(attMaterialName);
            }
            attMaterialName = new global::devDept.Eyeshot.Entities.Attribute(
                 exportViewport.Entities.BoxMax.X + textHeight,
                 exportViewport.Entities.BoxMin.Y,
                 0, "Thickness", StringProcess.GetString(settings.Ep), textHeight);
            attMaterialName.Visible = false;
            exportViewport.Entities.Add(attMaterialName);

            int iQuantity;
            bool bIntoOut ;

            ObjectSelection.GetPartInformations(out iQuantity, out bIntoOut);

            attMaterialName = new global::devDept.Eyeshot.Entities.Attribute(
                 exportViewport.Entities.BoxMax.X + textHeight,
                 exportViewport.Entities.BoxMin.Y - 1.5 * textHeight,
                 0, "Quantity", iQuantity.ToString(), textHeight);
            attMaterialName.Visible = false;
            exportViewport.Entities.Add(attMaterialName);
        }
        /// <summary>
        /// Method to get attributes
        /// </summary>
        private Dictionary<string, string> GetAttributes()
        {
            // Builds the dictionary passed to the host caller's processing. QTY, MATTYP, MAT and
            // THK are always present. SYM, from a fixed default-settings entry, is added only when
            // the first processed surface object has a protective-film value of 0 or more. Unlike
            // AddAttributes, this method ignores the GetMaterialInfo result code.
            bool bProtectiveFilm;
            int iMaterialIndex;
            string sMaterialName;
            string sMaterialType;
            double dMaterialThickness;
            SettingsManager.GetMaterialInfo(out bProtectiveFilm, out iMaterialIndex, out sMaterialName, out sMaterialType, out dMaterialThickness, false);

            int iQuantity;
            bool bIntoOut;
            ObjectSelection.GetPartInformations(out iQuantity, out bIntoOut);

            Dictionary<string, string> pfAttributes = new Dictionary<string, string>();
            pfAttributes.Add("QTY", iQuantity.ToString());
            pfAttributes.Add("MATTYP", sMaterialType);
            pfAttributes.Add("MAT", sMaterialName);
            pfAttributes.Add("THK", StringProcess.GetString(SettingsManager._settings.Ep));

            if (ProcSurfaceObjectList.ProcSurfObj.Count > 0)
                if (ProcSurfaceObjectList.ProcSurfObj[0].ProtectiveFilm > -1)
                    pfAttributes.Add("SYM", SettingsManager.PFDefaultSettings(249));
            return pfAttributes;
        }

        #endregion

        #region event handler stuff
        public void UpdateStatusBar()
        {
            // Sends the shared argument object created in the constructor; nothing in this class
            // changes its fields afterwards.
            OnStatusBarChange(statusBarArgs);
        }
        public void OnStatusBarChange(StatusBarEventArgs args)
        {
            // Does nothing when no handler is attached.
            if (statusBar != null) statusBar(args);
        }

        private void UnfoldViewport_Resize(object sender, EventArgs ea)
        {
            // The view is fitted only when the viewport exists and holds entities, so an empty
            // view keeps its camera on resize.
            if (vUnfoldViewport != null && vUnfoldViewport.Entities.Count() > 0)
                vUnfoldViewport.ZoomFit();
        }
        public void SetZoomMouseWheel(bool bRevert)
        {
            // true reverses the wheel zoom direction, on the active viewport only.
            this.vUnfoldViewport.ActiveViewport.Zoom.ReverseMouseWheel = bRevert;
        }

        #endregion

        #region member

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container when it exists; vUnfoldViewport, as a child control,
            // is disposed by the base class.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the viewport in designer style. Anti-aliasing, Direct3D level and hardware
        /// acceleration requests come from SettingsManager and are set before BeginInit. Control
        /// and viewport sizes follow the configured viewport size, and DTolerance is 0.001. A
        /// single wireframe viewport gets zoom, pan, rotate and fit buttons and a grid;
        /// middle-button rotates, with Shift to zoom and Ctrl to pan. The origin symbol, coordinate
        /// icon and view cube are hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.vUnfoldViewport = new global::ZenriVo.UnfoldViewport();
            this.vUnfoldViewport.AskForAntiAliasing = ((bool)(SettingsManager.AskForAntiAliasing));
            this.vUnfoldViewport.AskForDirect3DLevel9_3 = ((bool)(SettingsManager.AskForDirect3DLevel9_3));
            this.vUnfoldViewport.AskForHardwareAcceleration = ((bool)(SettingsManager.AskForHardwareAcceleration));
            ((System.ComponentModel.ISupportInitialize)(this.vUnfoldViewport)).BeginInit();
            this.SuspendLayout();
            // 
            // vUnfoldViewport
            // 
            global::devDept.Graphics.BackgroundSettings backgroundSettings1 = new global::devDept.Graphics.BackgroundSettings(global::devDept.Graphics.backgroundStyleType.LinearGradient, System.Drawing.Color.Black, System.Drawing.Color.DimGray, System.Drawing.Color.White, 0.75, null);
            global::devDept.Eyeshot.ZoomWindowToolBarButton zoomWindowToolBarButton1 = new global::devDept.Eyeshot.ZoomWindowToolBarButton("Zoom Window", global::devDept.Eyeshot.ToolBarButton.styleType.ToggleButton, true, true);
            global::devDept.Eyeshot.ZoomToolBarButton zoomToolBarButton1 = new global::devDept.Eyeshot.ZoomToolBarButton("Zoom", global::devDept.Eyeshot.ToolBarButton.styleType.ToggleButton, true, true);
            global::devDept.Eyeshot.PanToolBarButton panToolBarButton1 = new global::devDept.Eyeshot.PanToolBarButton("Pan", global::devDept.Eyeshot.ToolBarButton.styleType.ToggleButton, true, true);
            global::devDept.Eyeshot.RotateToolBarButton rotateToolBarButton1 = new global::devDept.Eyeshot.RotateToolBarButton("Rotate", global::devDept.Eyeshot.ToolBarButton.styleType.ToggleButton, true, true);
            global::devDept.Eyeshot.ZoomFitToolBarButton zoomFitToolBarButton1 = new global::devDept.Eyeshot.ZoomFitToolBarButton("Zoom Fit", global::devDept.Eyeshot.ToolBarButton.styleType.PushButton, true, true);
            global::devDept.Eyeshot.ToolBar toolBar1 = new global::devDept.Eyeshot.ToolBar(global::devDept.Eyeshot.ToolBar.positionType.HorizontalTopCenter, true, new global::devDept.Eyeshot.ToolBarButton[] {
            zoomWindowToolBarButton1,
            zoomToolBarButton1,
            panToolBarButton1,
            rotateToolBarButton1,
            zoomFitToolBarButton1});
            global::devDept.Eyeshot.Grid grid1 = new global::devDept.Eyeshot.Grid(new Point3D(-100, -100, 0), new Point3D(100, 100, 0), 1, new global::devDept.Geometry.Plane(new Point3D(0, 0, 0), new global::devDept.Geometry.Vector3D(0, 0, 1)), System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128))))), System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(90)))), ((int)(((byte)(90)))), ((int)(((byte)(90))))), System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(90)))), ((int)(((byte)(90)))), ((int)(((byte)(90))))), true, false, false, false, 10, 100, 10, System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(90)))), ((int)(((byte)(90)))), ((int)(((byte)(90))))));
            global::devDept.Eyeshot.RotateSettings rotateSettings1 = new global::devDept.Eyeshot.RotateSettings(new global::devDept.Eyeshot.MouseButton(global::devDept.Eyeshot.mouseButtonsZPR.Middle, global::devDept.Eyeshot.modifierKeys.None), 10, false, 1, global::devDept.Eyeshot.rotationType.Trackball, global::devDept.Eyeshot.rotationCenterType.CursorLocation, new Point3D(0, 0, 0));
            global::devDept.Eyeshot.ZoomSettings zoomSettings1 = new global::devDept.Eyeshot.ZoomSettings(new global::devDept.Eyeshot.MouseButton(global::devDept.Eyeshot.mouseButtonsZPR.Middle, global::devDept.Eyeshot.modifierKeys.Shift), 25, true, global::devDept.Eyeshot.zoomStyleType.AtCursorLocation, SettingsManager.AskForReverseMouseWheel, 1, System.Drawing.Color.DeepSkyBlue, global::devDept.Eyeshot.Camera.perspectiveFitType.Accurate);
            global::devDept.Eyeshot.PanSettings panSettings1 = new global::devDept.Eyeshot.PanSettings(new global::devDept.Eyeshot.MouseButton(global::devDept.Eyeshot.mouseButtonsZPR.Middle, global::devDept.Eyeshot.modifierKeys.Ctrl), 25, true);
            global::devDept.Eyeshot.NavigationSettings navigationSettings1 = new global::devDept.Eyeshot.NavigationSettings(global::devDept.Eyeshot.Camera.navigationType.Examine, new global::devDept.Eyeshot.MouseButton(global::devDept.Eyeshot.mouseButtonsZPR.Left, global::devDept.Eyeshot.modifierKeys.None), new Point3D(-1000, -1000, -1000), new Point3D(1000, 1000, 1000), 8, 50, 50);
            global::devDept.Eyeshot.Viewport.SavedViewsManager savedViewsManager1 = new global::devDept.Eyeshot.Viewport.SavedViewsManager(8);
            global::devDept.Eyeshot.Viewport viewport1 = new global::devDept.Eyeshot.Viewport(new System.Drawing.Point(0, 0), new System.Drawing.Size(SettingsManager._iViewportWidth, SettingsManager._iViewportHeight), backgroundSettings1, new global::devDept.Eyeshot.Camera(new global::devDept.Geometry.Point3D(1.4210854715202004E-14, -4.933897629236532E-15, 72.22030000000001), 147.1138, new global::devDept.Geometry.Quaternion(0.4999999999999999, 0.5, 0.5, 0.5000000000000001), global::devDept.Graphics.projectionType.Perspective, 50, 2.085381576488173, false), new global::devDept.Eyeshot.ToolBar[] {
            toolBar1}, global::devDept.Eyeshot.displayType.Wireframe, true, false, false, false, new global::devDept.Eyeshot.Grid[] {
            grid1}, false, rotateSettings1, zoomSettings1, panSettings1, navigationSettings1, savedViewsManager1, global::devDept.Eyeshot.viewType.Trimetric);
            this.vUnfoldViewport.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.vUnfoldViewport.Cursor = System.Windows.Forms.Cursors.Default;
            this.vUnfoldViewport.DTolerance = 0.001;
            this.vUnfoldViewport.Location = new System.Drawing.Point(0, 0);
            this.vUnfoldViewport.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vUnfoldViewport.Name = "vUnfoldViewport";
            this.vUnfoldViewport.Size = new System.Drawing.Size(SettingsManager._iViewportWidth, SettingsManager._iViewportHeight);
            this.vUnfoldViewport.TabIndex = 0;
            this.vUnfoldViewport.Text = "vUnfoldViewport";
            viewport1.OriginSymbols[0].Visible = false;
            global::devDept.Eyeshot.CoordinateSystemIcon coordinateSystemIcon1 = new global::devDept.Eyeshot.CoordinateSystemIcon(System.Drawing.Color.Black, System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(80)))), ((int)(((byte)(80))))), System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(80)))), ((int)(((byte)(80))))), System.Drawing.Color.OrangeRed, "Origin", "X", "Y", "Z", true, global::devDept.Eyeshot.coordinateSystemPositionType.BottomLeft, 37, null);
            coordinateSystemIcon1.Visible = false;
            viewport1.CoordinateSystemIcon = coordinateSystemIcon1;
            global::devDept.Eyeshot.ViewCubeIcon viewCubeIcon1 = InteractionsWithGUI.CreateViewCube();
            viewCubeIcon1.Visible = false;
            viewport1.ViewCubeIcon = viewCubeIcon1;
            this.vUnfoldViewport.Viewports.Add(viewport1);
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vUnfoldViewport);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "UCFUnfold";
            this.Size = new System.Drawing.Size(SettingsManager._iViewportWidth, SettingsManager._iViewportHeight);
            ((System.ComponentModel.ISupportInitialize)(this.vUnfoldViewport)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Stays null in the shown code, since InitializeComponent does not create it; Dispose
        /// checks for that.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The single viewport that every instance method draws into, created in
        /// InitializeComponent.
        /// </summary>
        private UnfoldViewport vUnfoldViewport;
        #endregion
        #region log
        /// <summary>
        /// One logger, named after this type and shared by all instances.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(UCFUnfold));

        #endregion
        #region queues et threads
        /// <summary>
        /// Event append when unfold process is ended
        /// </summary>
        public event UnfoldProcessEventHandler UnfoldProcess;
        /// <summary>
        /// Append on event unfold
        /// </summary>
        /// <param name="args">append true if end of unfolding</param>
        public void OnUnfoldProcess(BoolEventArgs args)
        {
            // Raised through SetUnfoldProcess; does nothing without subscribers.
            if (UnfoldProcess != null) UnfoldProcess(args);
        }

        /// <summary>
        /// Event append when unfold process is ended
        /// </summary>
        public event UnfoldEndEventHandler UnfoldEnd;
        /// <summary>
        /// Append on event unfold
        /// </summary>
        /// <param name="args">append true if end of unfolding</param>
        public void OnUnfoldEnd(UnfoldEndEventArgs args)
        {
            // Raised at the end of the completion handler with the output path and the contour
            // count; with no handler attached, nothing is notified.
            if (UnfoldEnd != null) UnfoldEnd(args);
        }

        #endregion
        #region event handler
        /// <summary>
        /// Event append when status bar is modified
        /// </summary>
        public event StatusBarEventHandler statusBar;
        /// <summary>
        /// Created once in the constructor with empty position and message, and reused for every
        /// status-bar update.
        /// </summary>
        private StatusBarEventArgs statusBarArgs;
        #endregion
        #region membre
        /// <summary>
        /// Layer "0" is the main layer: ComputeLines filters surfaces on it, and the completion
        /// handler re-adds it after import.
        /// </summary>
        private static string _sMainLayerName = "0";
        /// <summary>
        /// Removed and re-added by both measure methods each time they run.
        /// </summary>
        private const string sMesurelayerName = "measure_layer";
        /// <summary>
        /// Captured by SaveView in the constructor and reused by ResetViewport.
        /// </summary>
        private Camera camera;
        /// <summary>
        /// Reset to 0 by Unfold, written through ExportOneView's out parameter, and reported in
        /// UnfoldEnd.
        /// </summary>
        long ExtCtrEntitiesCount;
        #endregion

        #region DXF file
        /// <summary>
        /// Writes the whole viewport, not only the selection, to the given path. Attribute
        /// references are always visible, the version is R2018 and the user tolerance serves as
        /// curve deviation. PatchDXFColors then reads the file back and rewrites entity colours as
        /// soon as DoWork returns.
        /// </summary>
        private void WriteBasicDXFFile(string sDestPath)
        {
            WriteAutodeskParams writeAutodeskParams = new WriteAutodeskParams(vUnfoldViewport);
            writeAutodeskParams.AttributeReferenceVisibilityMode = attributeReferenceVisibilityType.AlwaysVisible;
            writeAutodeskParams.Version = WriteAutodesk.versionType.R2018;
            writeAutodeskParams.SelectedOnly = false;
            writeAutodeskParams.Deviation = UserMode._dTolerance;

            var writeObject = new WriteAutodesk(writeAutodeskParams, sDestPath);
            vUnfoldViewport.DoWork(writeObject);

            PatchDXFColors(sDestPath);
        }

        /// <summary>
        /// Rewrites a DXF text file line by line. Lines before the ENTITIES section and after its
        /// ENDSEC are copied unchanged. For each LINE, ARC or CIRCLE entity, the value after group
        /// code 62 (colour number) is replaced by GetColorIndex's choice for the layer named after
        /// code 8. Every group code 420 (true colour) is dropped with its value, and other entity
        /// types and codes pass through. The file is then deleted and written anew.
        /// </summary>
        private void PatchDXFColors(string DXFFilePath)
        {
            string [] lines = System.IO.File.ReadAllLines(DXFFilePath);
            bool bDebut = false;
            bool bEntities = false;
            string sTemp = "";
            string sCurrentLayerName = "";
            List<string> matconvert = new List<string>();
            bool stop = false;
            bool save = true;
            // Under the host caller, an entity whose chosen index equals the internal-fold colour
            // index gets "1" instead.
            bool IsPFModeProfirst = ApplicationContext.CallerApp == "PROFIRST";
            foreach (string curLigne in lines)
            {
                save = true;
                if (!stop)
                {
                    if (bDebut)
                    {
                        if (bEntities)
                        {
                            if (sTemp == "")
                            {
                                // Code and value lines are expected to alternate: sTemp holds the
                                // last code read, and the following line is treated as its value.
                                sTemp = curLigne.Trim();
                                // Code 0 ends the entity; the very next line is the following
                                // entity's type, which the search branch reads.
                                if (sTemp == "0")
                                {
                                    bEntities = false;
                                    sTemp = "";
                                }
                                else if (sTemp == "420")
                                {
                                    save = false;
                                }
                            }
                            else if (sTemp == "8")
                            {
                                // The colour lookup uses the last layer name read, so group 8 must
                                // come before group 62 within an entity, or the previous entity's
                                // layer is used.
                                sCurrentLayerName = curLigne.Trim();
                                sTemp = "";
                            }
                            else if (sTemp == "62")
                            {
                                int iCurrentColorIndex;
                                // A value that does not parse leaves 0, which GetColorIndex then
                                // compares with the line-type colours.
                                int.TryParse(curLigne.Trim(), out iCurrentColorIndex);
                                string sColorindex = GetColorIndex(sCurrentLayerName, iCurrentColorIndex);
                                if (IsPFModeProfirst && sColorindex == LineTypesManager.GetColorIndex(eLineType.FOLD_INTERN_COLOR))
                                    matconvert.Add("1");
                                else
                                    matconvert.Add(sColorindex);
                                // The replacement index is added in place of the original value,
                                // while the preceding 62 code line was kept.
                                save = false;
                                sTemp = "";
                            }
                            else if (sTemp == "420")
                            {
                                save = false;
                                sTemp = "";
                            }
                            else
                            {
                                sTemp = "";
                            }
                        }
                        else // recherche entities
                        {
                            if (curLigne.Trim() == "LINE" || curLigne.Trim() == "ARC" || curLigne.Trim() == "CIRCLE")
                            {
                                bEntities = true;
                                sTemp = "";
                            }
                            else if (curLigne.Trim() == "ENDSEC")
                            {
                                stop = true;
                            }
                        }
                    }
                    else if (curLigne.Trim() == "ENTITIES")
                    {
                        bDebut = true;
                    }
                }
                if (save) matconvert.Add(curLigne); 
            } //End ForEach
            
            // The whole file is held in memory and replaced only after every line has been
            // processed.
            FileManagement.Delete(DXFFilePath);
            System.IO.File.WriteAllLines(DXFFilePath, matconvert.ToArray());
        }

        /// <summary>
        /// Chooses a colour index string from the position of the named layer in
        /// vUnfoldViewport.Layers. Position 1 gives building colour, 2 form colour, and 3 fold
        /// colour; position 0, and 5 or more, give the VC colour. Position 4 and a layer that is
        /// not found both fall to a nearest-colour search below. Without a viewport or a layer
        /// list, the current colour is returned as text.
        /// </summary>
        private string GetColorIndex(string sCurrentLayerName, int iCurrentColorIndex)
        {
            string sResultColorIndex = null;
            if (vUnfoldViewport != null && vUnfoldViewport.Layers != null)
            {
                int iLayerSpecial = -1;
                for (int i = 0; i < vUnfoldViewport.Layers.Count; i++)
                {
                    if (vUnfoldViewport.Layers[i].Name == sCurrentLayerName)
                    {
                        if (i == 1)
                        {
                            sResultColorIndex = LineTypesManager.GetColorIndex(eLineType.BUILDING_LINES_COLOR);
                            break;
                        }
                        if (i == 2)
                        {
                            sResultColorIndex = LineTypesManager.GetColorIndex(eLineType.UNFOLDING_FORM_COLOR);
                            break;
                        }
                        if (i == 3)
                        {
                            sResultColorIndex = LineTypesManager.GetColorIndex(eLineType.UNFOLDING_FOLD_COLOR);
                            break;
                        }
                        else if (i == 4)
                        {
                            iLayerSpecial = 4;
                            break;
                        }
                        else
                        {
                            sResultColorIndex = LineTypesManager.GetColorIndex(eLineType.FOLD_VC_COLOR);
                            break;
                        }
                    }
                }
                if (sResultColorIndex == null)
                {
                    // Position 4 searches line types 3 to 5 for the integer colour closest to the
                    // current one, with "0" as fallback; ties keep the earlier entry. Example:
                    // current 5 against entries holding 1, 4 and 6 gives differences 4, 1 and 1,
                    // so the entry holding 4 wins.
                    if (iLayerSpecial == 4)
                    {
                        int ecart;
                        int mrupt = 100000;
                        sResultColorIndex = "0";
                        // Indices 3, 4 and 5 of _lineTypes are read, so that list needs at least
                        // six entries.
                        for (int i = 3; i < 6; ++i)
                        {
                            var tpa = LineTypesManager._lineTypes[i];
                            ecart = Math.Abs(tpa.ColorIntegerIndex - iCurrentColorIndex);
                            if (ecart < mrupt)
                            {
                                sResultColorIndex = tpa.ColorIndex;
                                mrupt = ecart;
                            }
                        }
                    }
                    else
                    {
                        // A layer not found searches all line types for the nearest integer
                        // colour, starting from "7"; an entry is taken only when its difference is
                        // below 100000 and below the best found so far.
                        int ecart;
                        int mrupt = 100000;
                        sResultColorIndex = "7";
                        foreach (var tpaa in LineTypesManager._lineTypes)
                        {
                            ecart = Math.Abs(tpaa.ColorIntegerIndex - iCurrentColorIndex);
                            if (ecart < mrupt)
                            {
                                sResultColorIndex = tpaa.ColorIndex;
                                mrupt = ecart;
                            }
                        }
                    }
                }
            }
            else
                sResultColorIndex = iCurrentColorIndex.ToString();
            return sResultColorIndex;
        }
        #endregion
    }
}
