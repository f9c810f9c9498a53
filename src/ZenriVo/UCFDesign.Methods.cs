/*
 * Opening and importing files for the design control, plus the handlers that pass viewport events
 * (notch and edit values, view change, resize, double click) back into the form. OpenButton shows
 * a file dialog, restores the last filter and folder from the registry, then hands the chosen
 * names to LauchImportFromFileType. OpenLUFFile, Import2DFile and Import2DFileForAsynchronousFile
 * each fill the shared static ProcSurfaceObjectList, then refresh geometry, fit the view and
 * switch to Pull or Profil mode. addProcSurfObjectsFromImportedProfile turns a DXF profile into a
 * thickness, an inner path and an alignment onto the YZ plane. It retries once with the contour
 * reordered if the first pass reports failed segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using devDept.Geometry;
using RalnefenUnfoldResources;
using UnfoldFileFormat;
using UnfoldFileFormat.Readers;
using UnfoldSettings;
using Point3D = devDept.Geometry.Point3D;

#nullable enable

namespace ZenriVo {
    public partial class UCFDesign : UserControl {
        /// <summary>
        /// Shows the three notch values with one decimal and the unit suffix, e.g. 12.34 becomes
        /// "12.3" followed by sMeasureUnit. Each box is then fully selected, so typed input
        /// replaces the value.
        /// </summary>
        private void DesignViewport_Notch(NotchEventArgs args) {
            textBoxNotch0.Text = args.notch0.ToString("0.0") + sMeasureUnit;
            textBoxNotch0.SelectAll();
            textBoxNotch1.Text = args.notch1.ToString("0.0") + sMeasureUnit;
            textBoxNotch1.SelectAll();
            textBoxNotch2.Text = args.notch2.ToString("0.0") + sMeasureUnit;
            textBoxNotch2.SelectAll();
        }

        /// <summary>
        /// Stores the new view type on the viewport. If mesh measuring is active, its current
        /// cotation is reset, so a dimension started in the old view is not carried over.
        /// </summary>
        private void ViewChanged(object? sender, devDept.Eyeshot.Environment.ViewChangedEventArgs args) {
            if (vDesignViewport != null) {
                vDesignViewport.CurrentView = args.ViewType;
                if (vDesignViewport.MeshMeasureMode != null) {
                    vDesignViewport.MeshMeasureMode.ResetCurrentCotation();
                }
            }
        }

        /// <summary>
        /// Refits the view on resize only when the scene has entities and Profil mode is off. In
        /// Profil mode the user's framing is kept.
        /// </summary>
        private void DesignViewport_Resize(Object? sender, EventArgs ea) {
            if (vDesignViewport != null) {
                if (vDesignViewport.Entities.Count()>0) {
                    if (vDesignViewport.ProfilMode != null) {
                        return;
                    }
                    vDesignViewport.ZoomFit();
                }
            }
        }

        /// <summary>
        /// In Pull or Profil mode both values are always written, including zero or negative ones.
        /// In other modes only a positive value overwrites its box, e.g. edit0 = 0 leaves
        /// textBoxEdit0 unchanged. The caret goes to the end with no selection.
        /// </summary>
        private void DesignViewport_Edit(EditEventArgs args) {
            bool profileOrPullMode = ((vDesignViewport.PullMode != null) || (vDesignViewport.ProfilMode != null));
            if (((args.edit0 > 0) && (profileOrPullMode == false)) || (profileOrPullMode == true)) {
                textBoxEdit0.Text = args.edit0.ToString("0.00");
                textBoxEdit0.SelectionStart = textBoxEdit0.Text.Length;
                textBoxEdit0.SelectionLength = 0;
            }
            if (((args.edit1 > 0) && (profileOrPullMode == false)) || (profileOrPullMode == true)) {
                textBoxEdit1.Text = args.edit1.ToString("0.00");
                textBoxEdit1.SelectionStart = textBoxEdit1.Text.Length;
                textBoxEdit1.SelectionLength = 0;
            }
        }

        /// <summary>
        /// Builds the two reference planes used by the control and frames whatever the viewport
        /// already holds.
        /// </summary>
        private void UCFDesign_Load(object? sender, EventArgs e) {
            xyPlane = new Plane();
            xzPlane = new Plane(new Vector3D(1, 0, 1));
            vDesignViewport.ZoomFit();
        }

        /// <summary>
        /// Each double click flips draw_object.
        /// </summary>
        private void DesignViewport_DoubleClick(object? sender, EventArgs e) {
            draw_object = !draw_object;
        }

        #region PUBLIC METHODS ------------------------------------------------------------------
        /// <summary>
        /// Returns -1 if LUF mode is not Normal, if the dialog is cancelled, or whatever
        /// LauchImportFromFileType returns. bIsNewFile is read before the mode is forced to Pull,
        /// so it reflects the mode the user was in. The viewport is saved and the current mode
        /// disabled before the dialog opens.
        /// </summary>
        public int OpenButton(int iOpenFileFilterIndex, bool bOpenForPreview=false) {
            int iRet = -1;
            // Leaves before any viewport or mode change, so the scene stays untouched.
            if(SettingsManager._eLufMode != LufMode.Normal) {
                return iRet;
            }
            // Set mode
            bool bIsNewFile = UserMode.EDesignMode == ModeType.Profil;
            // Save previous state before preview
            SaveViewport();
            // Disable current mode to open new file
            DisableCurrentMode(ModeType.Pull, false);
            //reset previous mode
            UserMode.EDesignMode = ModeType.Pull;

            //Set preview handlers configuration
            SettingsManager.SetPreviewHandlersConfiguration(SettingsManager.AskForPreviewHandlers);

            // FilterIndex is 1-based over these twelve entries: 1 LUF, 2 IGES, 3 STEP, 4 3d162, 5
            // DWG 2D, 6 DXF, 7 DWG 3D, 8 BAK, 9 GEO, 10 DSTV, 11 metafiles, 12 STL.
            OpenFileDialog saveFileDialog = new OpenFileDialog();
            saveFileDialog.Filter = "Ralnefen Unfold Files (*.luf)|*.luf|IGES Files (*.igs;*.iges)|*.igs;*.iges|STEP Files (*.stp;*.step)|*.stp;*.step|Ralnefen Files (*.3d162)|*.3d162|Autocad DWG 2D (*.dwg)|*.dwg|DXF Files (*.dxf)|*.dxf|Autocad DWG 3D Files (*.dwg)|*.dwg|BAK Files (*.bak)|*.bak|GEO Files (*.geo)|*.geo|DSTV Files (*.nc;*.nc1)|*.nc;*.nc1|Meta Files (*.emf;*.wmf)|*.emf;*.wmf|STL Files (*.stl)|*.stl"; //Autorise multiselect here!!
            // A negative index means "use the last one" from the registry, defaulting to "3"
            // (STEP). If the stored text does not parse, TryParse leaves the index at 0.
            if(iOpenFileFilterIndex < 0) {
                int.TryParse(Common.RegistryManager.RegistryMgr.GetParameter("OpenFileFilterIndex", "3", false), System.Globalization.NumberStyles.Integer,
                                System.Globalization.CultureInfo.InvariantCulture, out iOpenFileFilterIndex);
            }
            // Preview opens a single file, so multiselect is offered only for a normal open.
            bool bOpenMultipleFiles = !bOpenForPreview;
            saveFileDialog.FilterIndex = iOpenFileFilterIndex;
            saveFileDialog.Multiselect = bOpenMultipleFiles;
            bool b3DImport = false;
            // The filter picks which remembered folder opens first. IGES, STEP, DWG 3D and STL
            // share the 3D folder and also mark the import as 3D.
            if(saveFileDialog.FilterIndex == 1) {
                saveFileDialog.InitialDirectory = Common.RegistryManager.RegistryMgr.GetParameter("LastLUFFilePath", "", false);
            } else if(saveFileDialog.FilterIndex == 2 || saveFileDialog.FilterIndex == 3 ||
                     saveFileDialog.FilterIndex == 7 || saveFileDialog.FilterIndex == 12 || saveFileDialog.FilterIndex == 13) {
                saveFileDialog.InitialDirectory = Common.RegistryManager.RegistryMgr.GetParameter("Last3DFilePath", "", false);
                b3DImport = true;
            } else if(saveFileDialog.FilterIndex == 4) {
                saveFileDialog.InitialDirectory = Common.RegistryManager.RegistryMgr.GetParameter("Last3D162FilePath", "", false);
            } else {
                saveFileDialog.InitialDirectory = Common.RegistryManager.RegistryMgr.GetParameter("Last2DFilePath", "", false);
            }
            // Stays true while the modal dialog is up and is cleared again whatever the result.
            bDialogBoxIsDisplayed = true;

            DialogResult diagRes = saveFileDialog.ShowDialog();
            if(diagRes == DialogResult.OK) {
                // The viewport is reset only after OK, so cancelling keeps the current scene.
                ResetViewport();

                string sFileName = saveFileDialog.FileName;
                // Saves the filter the user ended on, for the next call with a negative index.
                Common.RegistryManager.RegistryMgr.SaveParameter("OpenFileFilterIndex", saveFileDialog.FilterIndex.ToString(), false);

                //Check if all is .stp or .igs for multiple import
                foreach(string filename in saveFileDialog.FileNames) {
                    string sLowerName = filename.ToLower();
                    if(!sLowerName.EndsWith(".stp") && !sLowerName.EndsWith(".step") &&
                        !sLowerName.EndsWith(".igs") && !sLowerName.EndsWith(".iges")) {
                        bOpenMultipleFiles = false;
                        break; //Out of foreach loop
                    }
                }

                if(bOpenMultipleFiles) {
                    // Batch imports are never opened as previews.
                    iRet = LauchImportFromFileType(saveFileDialog.FileNames.ToList(), bIsNewFile, false, b3DImport, false);
                } else {
                    iRet = LauchImportFromFileType(new List<string>() { sFileName }, bIsNewFile, false, b3DImport, bOpenForPreview);
                }
            }
            bDialogBoxIsDisplayed = false;
            // Do not set previous mode when Preview file
            return iRet;
        }

        /// <summary>
        /// Returns 0 after a successful load. It returns -1 when the path does not contain ".luf"
        /// (case-insensitive) or when the file deserializes to no objects. The computing flag is
        /// raised here and cleared on both the empty-file and the success path.
        /// </summary>
        public int OpenLUFFile(string filename, bool bFileFromAutoSave, bool bProfilMode) {
            int iRet = -1;
            if(filename.ToLower().Contains(".luf")) {
                vDesignViewport.EnableDrawInformation = false; //Performance trick for xml deserialize
                UserMode.OnComputingChanges(true);
                #region Load geometries files
                SetToolbarVisibility(true);
                // An autosave reload skips the reset event, so current state is not cleared first.
                if(!bFileFromAutoSave) {
                    resetArgs.bReset = true;
                    OnReset(resetArgs);
                }
                ViewportManager._viewportDesign_FileName.SetViewportFileName(filename, true, true);
                ProcSurfaceObjectList.DeSerializeFromXMLFile(filename);

                if(ProcSurfaceObjectList.ProcSurfObj.Count() == 0) {
                    UserMode.OnComputingChanges(false);
                    return iRet;
                }
                // Profil mode is used if the caller asks for it or if the last loaded object was
                // created in Profil mode; otherwise the file opens in Pull mode.
                bProfilMode = bProfilMode ? bProfilMode : ProcSurfaceObjectList.ProcSurfObj.Last().CreationMode == jobProcType.eProfil;
                if(bProfilMode) {
                    this.ProfilModeButton();
                    // laisser ces 2 lignes car au cas ou on ne passe pas par ProfilModeButton (si on souhaite juste importer les courbes du deuxieme XML)
                    this.vDesignViewport.ProfilMode.Step = 1; // force to Profil Mode
                    // The type is matched by name, so only a layout whose runtime class is exactly
                    // DesignViewport is reset.
                    if(ProcSurfaceObjectList.SingleViewportLayout.GetType().Name == "DesignViewport") {
                        ((DesignViewport)ProcSurfaceObjectList.SingleViewportLayout).Reset(true);
                    }
                    // The file is read again after the mode switch and layout reset, and that
                    // fresh list becomes the profile's original objects.
                    ProcSurfaceObjectList.DeSerializeFromXMLFile(filename);
                    vDesignViewport.ProfilMode.SetOrigObj(ProcSurfaceObjectList.ProcSurfObj.ToList());
                    double dLength = vDesignViewport.ProfilMode.GetWidthFromScene(); //pour recadrage lors affichage MaxValues
                    // The scene width is passed on as text through StringProcess.GetString.
                    SetObjectWidth(StringProcess.GetString(dLength), true);
                    vDesignViewport.ProfilMode.StartEditProfile();
                    this.SetToolbarIconsVisibility(2); //Only green and red enabled
                } else {
                    this.SetToolbarIconsVisibility(1); //Only orange enabled
                    this.PullModeButton();
                }
                #endregion

                #region Recadrages
                SetFoldProcess(true);
                vDesignViewport.ZoomFit();
                vDesignViewport.Invalidate();
                // Paths are lowercased, so an autosave file in any letter case stays out of the
                // recent list.
                if(!filename.ToLower().EndsWith("\\autosave.luf")) {
                    RecentFiles.AddToRecentFiles(filename);
                }

                UpdateSettings();

                // The file name is set again after the mode switches, which run between the two
                // calls.
                ViewportManager._viewportDesign_FileName.SetViewportFileName(filename, true, true);
                iRet = 0;
                UserMode.OnComputingChanges(false);
                // A freshly opened file counts as unchanged.
                ViewportManager.BSceneChanges = false;
                #endregion
            }
            return iRet;
        }

        /// <summary>
        /// Only the four listed licence levels may import; others get a warning and -1. Extensions
        /// are found with Contains, not EndsWith. Only the DXF/DWG/BAK paths return 0. GEO, DSTV
        /// and metafiles start background work through ViewportManager.StartWork and return -1
        /// here.
        /// </summary>
        public int Import2DFile(string filename, bool bProfilMode) {
            int iRet = -1;
            if(SettingsManager.LevelType == LType.Type_1 || SettingsManager.LevelType == LType.Type_2_PlusDxf ||
               SettingsManager.LevelType == LType.Type_1_Plus2d || SettingsManager.LevelType == LType.Type_1_Prime) //Unsecured version type 1
            {
                string sFileName = filename.ToLower();

                bool bDxf = sFileName.Contains(".dxf") || sFileName.Contains(".dwg") || sFileName.Contains(".bak");
                // The object list is cleared against this viewport before any branch loads into
                // it.
                ProcSurfaceObjectList.Reset(vDesignViewport);
                if(bDxf) {
                    if(bProfilMode) { //API + commands only
                        ProfilModeButton();
                        // The result code of the profile build is not checked; the scene is
                        // refreshed either way.
                        addProcSurfObjectsFromImportedProfile(filename);
                        ProcSurfaceObjectList.RefreshGeometry(true);
                        SetFoldProcess(true);
                        vDesignViewport.ZoomFit();
                        vDesignViewport.Invalidate();
                        ViewportManager.BSceneChanges = true;


                        //Step etc (garder ces lignes pour l'import d'affaires)
                        vDesignViewport.ProfilMode.Step = 1;
                        statusBarArgs.position = "";
                        statusBarArgs.MessageName = "";
                        OnStatusBarChange(statusBarArgs);
                        vDesignViewport.ProfilMode.StartEditProfile();
                        this.SetToolbarIconsVisibility(2); //Only green and red enabled
                        iRet = 0;
                    } else {
                        ICurve? drawCurve;
                        List<ICurve>? listPathCurves;
                        // The DXF path uses a unit Z normal, while the asynchronous import uses a
                        // normal of length Ep.
                        Vector3D normalVector = new Vector3D(0, 0, 1);
                        ProcSurfaceObjectList.LoadDXF(filename, normalVector, out drawCurve, out listPathCurves, false);
                        ProcSurfaceObjectList.addProcSurfObj(drawCurve, listPathCurves, normalVector);

                        ProcSurfaceObjectList.RefreshGeometry(true);
                        SetFoldProcess(true);
                        vDesignViewport.ZoomFit();
                        vDesignViewport.Invalidate();
                        ViewportManager.BSceneChanges = true;
                        this.PullModeButton();
                        iRet = 0;
                    }
                } else if(sFileName.Contains(".geo")) {
                    ReadGeo readProfil = new ReadGeo(filename);
                    ViewportManager.StartWork(vDesignViewport, readProfil);
                } else if(sFileName.Contains(".nc") || sFileName.Contains(".nc1")) {
                    ReadDSTV readProfil = new ReadDSTV(filename);
                    ViewportManager.StartWork(vDesignViewport, readProfil);
                } else if(sFileName.Contains(".emf") || sFileName.Contains(".wmf")) {
                    ReadMetafile readProfil = new ReadMetafile(filename);
                    ViewportManager.StartWork(vDesignViewport, readProfil);
                }
            } else {
                System.Windows.Forms.MessageBox.Show(LocalizationResources.LicenseInfo0, LocalizationResources.Warning,
                                                        System.Windows.Forms.MessageBoxButtons.OK);
            }
            return iRet;
        }

        /// <summary>
        /// Takes layers and entities that were already read. GetInfos runs first because it may
        /// overwrite SettingsManager._settings.Ep, which the normal vector uses next. Always
        /// returns 0.
        /// </summary>
        public int Import2DFileForAsynchronousFile(LayerKeyedCollection layers, Entity[] entities) {
            int iRet = 0;
            GetInfos(entities);
            ICurve? drawCurve;
            List<ICurve>? listPathCurves;
            Vector3D normalVector = new Vector3D(0, 0, SettingsManager._settings.Ep);
            ProcSurfaceObjectList.Load2DFile(layers, entities, normalVector, out drawCurve, out listPathCurves, false);
            ProcSurfaceObjectList.addProcSurfObj(drawCurve, listPathCurves, normalVector);

            ProcSurfaceObjectList.RefreshGeometry(true);
            SetFoldProcess(true);
            vDesignViewport.ZoomFit();
            vDesignViewport.Invalidate();
            ViewportManager.BSceneChanges = true;
            this.PullModeButton();
            return iRet;
        }
        #endregion

        /// <summary>
        /// Scans text entities for "key:value" notes matched against localized labels for
        /// thickness, material, material type and quantity. When a key repeats, the last match
        /// wins. The -1 sentinels mean "not found". A thickness of 0 is still written, since only
        /// values above -1 are applied. Example: a text whose key equals FileInfo_Quantity with
        /// value "4" sets QuantityFromDesignViewport to 4. Null input changes nothing. Always
        /// returns 0.
        /// </summary>
        private int GetInfos(Entity[]? entities) {
            if(entities != null) {
                Text? text;
                List<string>? pairKeyValue;
                string? sMaterialName = null;
                string? sMaterialType = null;
                double dThickness = -1.0;
                int iQuantity = -1;
                foreach(Entity entity in entities) {
                    // The match is on the exact runtime type name, so only entities whose class is
                    // named Text are read.
                    if(entity.GetType().Name == "Text") {
                        text = entity as Text;
                        if(text!.TextString != null) {
                            pairKeyValue = StringProcess.Parse(text.TextString, ':');
                            // Only texts that split into exactly two parts are used.
                            if(pairKeyValue != null && pairKeyValue.Count == 2) {
                                if(pairKeyValue[0].Equals(LocalizationResources.FileInfo_Thickness)) {
                                    dThickness = StringProcess.GetDouble(pairKeyValue[1]);
                                } else if(pairKeyValue[0].Equals(LocalizationResources.FileInfo_Material)) {
                                    sMaterialName = pairKeyValue[1];
                                } else if(pairKeyValue[0].Equals(LocalizationResources.FileInfo_MaterialType)) {
                                    sMaterialType = pairKeyValue[1];
                                } else if(pairKeyValue[0].Equals(LocalizationResources.FileInfo_Quantity)) {
                                    iQuantity = StringProcess.GetInteger(pairKeyValue[1]);
                                }
                            }
                        }
                    }
                }
                if(dThickness > -1.0) {
                    SettingsManager._settings.Ep = dThickness;
                    SettingsManager.WriteSettings(SettingsManager._settings, false);
                }
                // Material is updated when either name or type was found; the other may be null.
                if(sMaterialName != null || sMaterialType != null) {
                    MaterialUtilities.SetMaterialType(sMaterialName, sMaterialType);
                }
                if(iQuantity > -1) {
                    ViewportManager.QuantityFromDesignViewport = iQuantity;
                }
            }
            return 0;
        }

        /// <summary>
        /// Works only in Profil mode with a profile width of at least 1; otherwise it returns -1.
        /// The width becomes the minimum segment. Pass 0 takes the DXF contour as loaded. A second
        /// pass runs only if pass 0 leaves nbPLine above zero. It rebuilds the contour starting at
        /// myindex and repeats the search. Each pass writes the found thickness into settings,
        /// aligns the curves, clears the object list and rebuilds it. The return value comes from
        /// AddObjectsFromImportedProfile, or -1 when no usable sub-curve or too few segments are
        /// found.
        /// </summary>
        public static int addProcSurfObjectsFromImportedProfile(string sDXFFileName) {
            ProcSurfaceObjectList.CurrentBlock = null;
            ICurve? curve;
            List<ICurve>? pathCurveList;
            double maxLength;
            Settings? settingsDxf;
            CompositeCurve? inCurve;
            CompositeCurve? genCurve = null; //init to remove warning
            double dMinSegment = 0;
            if(UserMode.EDesignMode == ModeType.Profil) {
                if(UserMode.ProfilModeSet.Width < 1) {
                    return -1;
                }
                dMinSegment = UserMode.ProfilModeSet.Width;
            } else {
                return -1;
            }
            double dTolerance = UserMode._dTolerance;

            Vector3D normalVector = new Vector3D(0, 0, 1);

            ProcSurfaceObjectList.LoadDXF(sDXFFileName, normalVector, out curve, out pathCurveList, false);

            if(curve == null) {
                System.Windows.Forms.MessageBox.Show(LocalizationResources.ProfilFailed2, LocalizationResources.Warning,
                                                            System.Windows.Forms.MessageBoxButtons.OK);
                return -1;
            }
            int nbPLine = 0;
            if(nbPLine > 0) {
                System.Windows.Forms.MessageBox.Show(nbPLine.ToString() + " " + LocalizationResources.ProfilFailed1, LocalizationResources.Warning,
                                                        System.Windows.Forms.MessageBoxButtons.OK);
            }
            // myindex is set during pass 0 and gives the starting segment for the reordered
            // contour of pass 1.
            int index = 0, mystake = -1, myindex = 0;
            //final Translation to 0,0 for one side only
            Transformation? transfoAlign = null;
            for(; index < 2; index++) { //For order reverse the profil
                if(index == 1) {
                    inCurve = curve as CompositeCurve;
                    List<ICurve>? listReverse = new List<ICurve>();
                    // Copies segments from myindex to the end, then those before myindex, rotating
                    // the closed contour to start at myindex.
                    for(int id = myindex; id < inCurve!.CurveList.Count(); id++) {
                        if(inCurve.CurveList[id].GetType().Name == "Line") {
                            listReverse.Add(new Line(inCurve.CurveList[id].StartPoint, inCurve.CurveList[id].EndPoint));
                        } else if(inCurve.CurveList[id].GetType().Name == "Arc") {
                            Arc? tmp2 = inCurve.CurveList[id] as Arc;
                            listReverse.Add(new Arc(tmp2!.Center, tmp2.StartPoint, tmp2.EndPoint));
                        }
                    }
                    for(int id = 0; id < myindex; id++) {
                        if(inCurve.CurveList[id].GetType().Name == "Line") {
                            if(id == myindex - 1) {
                                Vector3D vec = new Vector3D(inCurve.CurveList[id].StartPoint, inCurve.CurveList[id].EndPoint);
                                // The segment just before myindex, now last in the list, is cut to
                                // 90% of its length from its start point.
                                vec.Length *= 0.9;
                                listReverse.Add(new Line(inCurve.CurveList[id].StartPoint, inCurve.CurveList[id].StartPoint + vec));
                            } else {
                                listReverse.Add(new Line(inCurve.CurveList[id].StartPoint, inCurve.CurveList[id].EndPoint));
                            }
                        } else if(inCurve.CurveList[id].GetType().Name == "Arc") {
                            Arc? tmp3 = inCurve.CurveList[id] as Arc;
                            listReverse.Add(new Arc(tmp3!.Center, tmp3.StartPoint, tmp3.EndPoint));
                        }
                    }
                    inCurve = CustomLib2D.CreateCompositeCurve(listReverse);
                } else {
                    inCurve = curve as CompositeCurve;
                }
                double maxDist = 0;
                Point3D? drawMinStartPoint = null;
                Point3D? drawMinEndPoint = null;
                ICurve? outCurve = null;
                // If the loaded curve is not a composite curve, outCurve stays null and the pass
                // returns -1 after settings are written.
                if(curve!.GetType().Name.Equals("CompositeCurve")) {
                    maxLength = double.MaxValue;
                    if(index == 1) {
                        // In pass 1 the first line shorter than the current minimum lowers the
                        // minimum. A line after a minimum-length line sets the start. A
                        // minimum-length line after another line sets the end and stops the scan.
                        for(int j = 0; j < inCurve!.CurveList.Count(); j++) {
                            ICurve? c1 = inCurve.CurveList[j];
                            if(c1.GetType().Name.Equals("Line")) {
                                Line? line1 = c1 as Line;
                                // Neighbours wrap around: the first segment's predecessor is the
                                // last one.
                                ICurve? c2 = j > 0 ? inCurve.CurveList[j - 1] : inCurve.CurveList[inCurve.CurveList.Count() - 1];
                                if(line1!.Length() < (maxLength - dTolerance)) {
                                    maxLength = line1.Length();
                                } else if(c2.GetType().Name.Equals("Line") && (c2.Length() < maxLength + dTolerance) && (c2.Length() > maxLength - dTolerance)) {
                                    drawMinStartPoint = line1.StartPoint;
                                } else if(c2.GetType().Name.Equals("Line") && (line1.Length() < maxLength + dTolerance) && (line1.Length() > maxLength - dTolerance)) {
                                    drawMinEndPoint = line1.StartPoint;
                                    break;
                                }
                            }
                        }
                    } else {
                        for(int j = 0; j < inCurve!.CurveList.Count(); j++) {
                            ICurve? c1 = inCurve.CurveList[j];
                            if(c1.GetType().Name.Equals("Line")) {
                                Line? line1 = c1 as Line;
                                ICurve? c2 = j > 0 ? inCurve.CurveList[j - 1] : inCurve.CurveList[inCurve.CurveList.Count() - 1];
                                // The next neighbour also wraps, to the first segment.
                                ICurve? c3 = j < inCurve.CurveList.Count() - 1 ? inCurve.CurveList[j + 1] : inCurve.CurveList[0];
                                if((line1!.Length() < (maxLength - dTolerance)) && c2.GetType().Name.Equals("Line") && c3.GetType().Name.Equals("Line")) {
                                    maxLength = line1.Length();
                                    drawMinStartPoint = line1.EndPoint;
                                }
                                else if(line1.Length() > (maxLength - dTolerance) && (line1.Length() < (maxLength + dTolerance))) {
                                    drawMinEndPoint = line1.StartPoint;
                                    myindex = j;
                                }
                            }
                        }
                    }
                    if(drawMinStartPoint != null && drawMinEndPoint != null) {
                        maxDist = maxLength;
                        outCurve = CustomLib2D.SubCurve(inCurve, drawMinStartPoint, drawMinEndPoint);
                    }
                }
                // Settings are reread and Ep set to maxDist before outCurve is checked, so a pass
                // that finds no pair stores Ep = 0.
                settingsDxf = SettingsManager.ReadSettings(true);
                if(settingsDxf != null) {
                    settingsDxf.Ep = maxDist;
                    UserMode.ProfilModeSet.CurrentCotaStartFace = 5; //Possible error in download is an settings with an old CotaStartFace = 4 (because setting no more exist). So set the current to 5
                    MaterialUtilities.SetSettings(settingsDxf, true);
                    SettingsManager.WriteSettings(settingsDxf, false);
                }
                if(outCurve == null || !outCurve.GetType().Name.Equals("CompositeCurve")) { return -1; }
                CompositeCurve? outCurveComp = outCurve as CompositeCurve;
                genCurve = outCurveComp!.Clone() as CompositeCurve;
                //profile
                if((inCurve!.CurveList.Count() > 4) && genCurve != null) {
                    if(transfoAlign == null) {
                        //Forcer points en X
                        Point3D? ref0 = inCurve.CurveList[0].StartPoint.Clone() as Point3D;
                        Point3D? ref1 = inCurve.CurveList[0].EndPoint.Clone() as Point3D;
                        Point3D? ref2 = inCurve.CurveList[1].EndPoint.Clone() as Point3D;

                        // Each reference point (x, y) maps to (0, -x, y), laying the XY profile
                        // onto the YZ plane. For example, (10, 2, 0) becomes (0, -10, 2).
                        Point3D? dest0 = new Point3D();
                        dest0.X = 0;
                        dest0.Y = -ref0!.X;
                        dest0.Z = ref0.Y;
                        Point3D? dest1 = new Point3D();
                        dest1.X = 0;
                        dest1.Y = -ref1!.X;
                        dest1.Z = ref1.Y;
                        Point3D? dest2 = new Point3D();
                        dest2.X = 0;
                        dest2.Y = -ref2!.X;
                        dest2.Z = ref2.Y;

                        // Align3D maps the three reference points onto the three destinations;
                        // both the full contour and the sub-curve are moved.
                        transfoAlign = new Align3D(ref0, dest0, ref1, dest1, ref2, dest2);
                        inCurve.TransformBy(transfoAlign);
                        genCurve.TransformBy(transfoAlign);
                    }
                } else {
                    return -1;
                }
                // Existing objects are cleared on every pass, so a retry does not add to the
                // objects from pass 0.
                ProcSurfaceObjectList.ProcSurfObj.Clear();
                ProcSurfaceObjectList.CleanDrawingAndRefreshList();
                mystake = AddObjectsFromImportedProfile(inCurve, genCurve, maxDist, dMinSegment, normalVector, ref settingsDxf, ref nbPLine);
                // Zero failed segments ends the loop, so pass 1 runs only after a partial failure.
                if(nbPLine == 0) {
                    break; //succes
                }
            }
            if(nbPLine > 0) {
                System.Windows.Forms.MessageBox.Show(nbPLine.ToString() + " " + LocalizationResources.ProfilFailed4, LocalizationResources.Warning,
                                                        System.Windows.Forms.MessageBoxButtons.OK);
            }

            return mystake;
        }

    }
}
#nullable restore
