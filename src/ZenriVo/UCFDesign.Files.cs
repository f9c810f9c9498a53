/*
 * Builds, saves, exports and imports the design model of the unfold tab, and toggles its editing
 * modes. Saving starts at SaveButton, which either writes the remembered file through SaveFile or
 * asks for a name through SaveAs. SaveFile picks a format from the file extension and hands
 * geometry formats to Export. LauchImportFromFileType works the other way, routing a file, file
 * list or folder to the LUF, 2D or 3D import path. The methods share static state: the object list
 * in ProcSurfaceObjectList, the file name held by ViewportManager, SettingsManager values and
 * folder paths kept with RegistryMgr.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Windows.Forms;
using Common.ColorShadeManager;
using Common.File_Parsing;
using Common.RalnefenDatabaseManager;
using Common.OpenSaveFile;
using Common.RegistryManager;
using Common.Registry_Manager;
using Common.UnitConversion;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Serialization;
using EyeshotProfirstInterface;
using ZenriVo.Properties;
using RalnefenUnfoldResources;
using UnfoldFileFormat;
using UnfoldFileProcessing;
using UnfoldSettings;
using ProfirstDataBaseManager;
using Color = System.Drawing.Color;
using Message = System.Windows.Forms.Message;
using System.Collections;
using Data;

namespace ZenriVo
{
    /// <summary>
    /// L'onglet de UCF UNFOLD
    /// </summary>
    public partial class UCFDesign : UserControl
    {

        #region Méthodes
        /// <summary>
        /// Ajoute les morceaux de sketch importés aux contours servant abase du dépliage
        /// </summary>
        /// <param name="contourOrig">le contour d'origine contenant le sketch à importer</param>
        /// <param name="ccNew">le composite curve tournant autour du contourOrig dont chaque hors bossage servira de base pour un nouvel objet unfold</param>
        /// <param name="dSheetThickness">l'épaisseur de tôle</param>
        /// <param name="dWidth">la largeur d'un objet unfold</param>
        /// <param name="vDepthDirection">la direction de dépliage par défaut</param>
        /// <returns>-1 si une erreur est arrivée</returns>
        private static int AddObjectsFromImportedProfile(CompositeCurve contourOrig, CompositeCurve ccNew, double dSheetThickness, double dWidth, Vector3D vDepthDirection, ref UnfoldSettings.Settings testsettings,
            ref int iSheetThicknessFailed)
        {

            // Only a null ccNew gives -1 here. A contour whose curves produce no object still
            // returns 0. A twisted contour returns -1 from inside the loop.
            if (ccNew != null)
            {
                // ptStart and ptEnd carry over from one curve to the next. Each line moves them
                // forward, so the next object starts on the far edge of the previous one.
                // ptTestIntrados is filled by GetDepthDirectionFromContour.
                Point3D ptStart = null, ptEnd = null, ptTestIntrados = null;
                //et son vecteur directeur
                Vector3D vDirection = null, // direction de dépliage de l'objet
                         vDirectionWidth = null;

                // Only arcs change deltaAngle. A line handled after an arc passes whatever angle
                // the last arc left, converted to degrees at the call (π/2 becomes 90).
                double deltaAngle = 0;
                int CCIndex;
                // Each new object is given the name of the object created just before it as its
                // neighbour. It starts null, so the first object has none.
                string sNeighborName = null;
                double newRadius = 0;
                double dTolerance = UserMode._dTolerance;
                // The exact runtime type name is compared, so an instance of a class derived from
                // CompositeCurve skips the loop and still returns 0.
                if (ccNew.GetType().Name.Equals("CompositeCurve"))
                {
                    int iMaterialType = SettingsManager._settings.iMaterialType;

                    //insert new contours
                    for (int i = 0; i < (ccNew.CurveList.Count()); i++)
                    {
                        ICurve cv = (ccNew).CurveList[i];

                        // Degenerate curves are ignored. With a tolerance of 0.01, a segment whose
                        // ends are 0.005 apart adds nothing and leaves ptStart, ptEnd and the
                        // neighbour chain unchanged.
                        if (cv.StartPoint.DistanceTo(cv.EndPoint) > dTolerance)
                        {
                            if (cv.GetType().Name.Equals("Line"))
                            {
                                Line line = cv as Line;
                                // The line's own run, from start to end point, becomes the unfold
                                // direction of the new object.
                                vDirection = (new Vector3D(line.StartPoint, line.EndPoint));
                                CCIndex = 1;//we will not make any multiple tips
                                // Only the first object of the list gets its depth direction and
                                // start point measured from the contour. Later lines reuse the
                                // points left by the previous curve and the last known depth
                                // direction.
                                if (ProcSurfaceObjectList.ProcSurfObj.Count() == 0)
                                {
                                    //try to calculate depth direction from contour
                                    int retDepth = MathUtils.GetDepthDirectionFromContour(contourOrig,
                                                                                          ref ccNew,
                                                                                          i,
                                                                                          dSheetThickness,
                                                                                          ref ptTestIntrados,
                                                                                          ref newRadius,
                                                                                          ref vDepthDirection,
                                                                                          ref vDirection);
                                    // A negative result is counted for the caller in
                                    // iSheetThicknessFailed, and the import goes on.
                                    if (retDepth < 0)
                                        iSheetThicknessFailed++;

                                    // A contour reported as twisted stops the whole import at
                                    // once.
                                    if (retDepth == (int)DepthMeasure.INVALID_DISTANCE)//if contour is twisted
                                    {
                                        return -1;
                                    }

                                    //width direction
                                    vDirectionWidth = Vector3D.Cross(vDirection, vDepthDirection);
                                    // The width axis is perpendicular to both the run and the
                                    // depth. With vDirection along +X and depth along +Z, the
                                    // cross product points along -Y, and it is then scaled to
                                    // dWidth.
                                    vDirectionWidth.Length = dWidth;

                                    // The first object is anchored on the intrados point found by
                                    // the depth measurement, with its opposite edge one width
                                    // away.
                                    ptStart = ptTestIntrados;
                                    ptEnd = ptStart +
                                             vDirectionWidth;
                                    // addProcSurfObj takes both points by reference. Its return
                                    // value becomes the neighbour name of the next object.
                                    sNeighborName = ProcSurfaceObjectList.addProcSurfObj(ref ptStart,
                                                                                          ref ptEnd,
                                                                                          vDirection,
                                                                                          vDepthDirection,
                                                                                          deltaAngle * 180 / Math.PI,
                                                                                          CCIndex, sNeighborName, true);
                                }
                                else
                                    sNeighborName = ProcSurfaceObjectList.addProcSurfObj(ref ptStart,
                                                                                      ref ptEnd,
                                                                                      vDirection,
                                                                                      vDepthDirection,
                                                                                      deltaAngle * 180 / Math.PI,
                                                                                      CCIndex, sNeighborName, true);
                                // Both edge points are shifted by the direction of the object just
                                // added. For a direction of (50,0,0), a start at (0,0,0) moves to
                                // (50,0,0).
                                ptStart = ptStart + ProcSurfaceObjectList.ProcSurfObj.Last().Direction;
                                ptEnd = ptEnd + ProcSurfaceObjectList.ProcSurfObj.Last().Direction;
                            }
                            else if (cv.GetType().Name.Equals("Arc"))
                            {
                                Arc arc = cv as Arc;
                                // Only interior arcs become bends. In a line-arc-line contour, the
                                // arc at index 1 qualifies; an arc at the first or last position
                                // is skipped.
                                if (i > 0 && i < ((ccNew).CurveList.Count()) - 1)
                                {
                                    // The arc is regenerated at the import tolerance before its
                                    // depth and radius are measured from the contour.
                                    arc.Regen(dTolerance);
                                    CCIndex = 0;
                                    int retDepth = MathUtils.GetDepthDirectionFromContour(contourOrig,
                                                                                        ref ccNew,
                                                                                        i,
                                                                                        dSheetThickness,
                                                                                        ref ptTestIntrados,
                                                                                        ref newRadius,
                                                                                        ref vDepthDirection,
                                                                                        ref vDirection);
                                    // Here the twisted-contour check runs before the failure
                                    // count, so an invalid distance returns without being counted.
                                    if (retDepth == (int)DepthMeasure.INVALID_DISTANCE)//if contour is twisted
                                    {
                                        return -1;
                                    }

                                    if (retDepth < 0)
                                        iSheetThicknessFailed++;

                                    // A measured radius differs from the current interior radius
                                    // by more than the tolerance, for example 2.5 against 2.0 with
                                    // 0.01. The new radius then replaces the old one in the ref
                                    // settings, so the caller sees it, and it is applied through
                                    // MaterialUtilities.SetSettings.
                                    if (Math.Abs((testsettings.dInteriorRadius) - newRadius) > dTolerance)
                                    {
                                        testsettings.dInteriorRadius = newRadius;
                                        MaterialUtilities.SetSettings(testsettings, true);
                                    }

                                    // ProcSurfObj must already hold an object here, because Last()
                                    // throws on an empty list.
                                    Vector3D SaveArcVector = ProcSurfaceObjectList.ProcSurfObj.Last().DepthDirection;

                                    // Two candidates are compared: the current start point, and
                                    // the start point moved by the previous object's depth vector.
                                    // If the moved point lies closer to the intrados, the bend
                                    // sits on the other face.
                                    if (ptTestIntrados.DistanceTo(ptStart) > ptTestIntrados.DistanceTo(ptStart + SaveArcVector))
                                    {
                                        // The start is copied before it is overwritten. Start and
                                        // end are then swapped and both moved by the depth vector,
                                        // which reverses the edge so the bend keeps its
                                        // orientation.
                                        Point3D tmpPoint = (ptStart.Clone() as Point3D);
                                        ptStart = ptEnd + SaveArcVector;
                                        ptEnd = tmpPoint + SaveArcVector;
                                        // The bend angle is π minus the angle between the reversed
                                        // previous depth and the new depth. Vectors 90° apart give
                                        // π/2, which is passed on as 90 degrees.
                                        deltaAngle = Math.PI - CustomLib3D.AngleBetween(-1 * SaveArcVector, vDepthDirection);

                                    }
                                    else
                                    {
                                        // Here the previous depth is used as it is. Two parallel
                                        // depth vectors give an angle of 0, so deltaAngle is π,
                                        // that is 180 degrees.
                                        deltaAngle = Math.PI - CustomLib3D.AngleBetween(SaveArcVector, vDepthDirection);
                                    }

                                    sNeighborName = ProcSurfaceObjectList.addProcSurfObj(ref ptStart,
                                                                                          ref ptEnd,
                                                                                          vDirection,
                                                                                          vDepthDirection,
                                                                                          deltaAngle * 180 / Math.PI,
                                                                                          CCIndex, sNeighborName, true);
                                    //in order to fold between arcs with multiples tip we insert small line
                                    if (((i + 1) < (ccNew).CurveList.Count()) && ((ccNew).CurveList[i + 1].GetType().Name != "Line"))
                                    {
                                        // Two arcs in a row get a tiny spacer between them. Its
                                        // length is a tenth of the tolerance, for example 0.001
                                        // for 0.01. vDirection is shortened in place, and the
                                        // object gets its own clone.
                                        vDirection.Length = dTolerance / 10;
                                        ProcSurfaceObject sob = new ProcSurfaceObject(ptStart, ptEnd, vDirection.Clone() as Vector3D, vDepthDirection, 0, sNeighborName);
                                        // The spacer is marked as a non-folding width object with
                                        // an empty neighbour list.
                                        sob.FoldingObject = false;
                                        sob.ObjectName = ProcSurfaceObjectList.GetUnusedName();
                                        sob.CreateContours();
                                        sob.SNeighbourList = new List<NeighboorDetection>();
                                        sob.ObjectType = (int)DrawObjectType.OBJECT_WIDTH;
                                        // The spacer is given a fresh unused name. The next arc is
                                        // then chained to the spacer rather than to the previous
                                        // arc.
                                        sNeighborName = sob.ObjectName;
                                        ProcSurfaceObjectList.ProcSurfObj.Add(sob);
                                    }

                                }
                            }
                        }
                    }

                    // Only the last object created is recorded in the actions list as added, and
                    // only when the list is not empty.
                    if (ProcSurfaceObjectList.ProcSurfObj.Count > 0)
                        ProcSurfaceObjectList.AddObjectToActionsList(ProcSurfaceObjectList.ProcSurfObj.Last(),
                            ActionType.OBJECT_ADDED);

                }
                return 0;
            }
            return -1;
        }


        /// <summary>
        /// Sauvegarde le modèle dans le même fichier
        /// </summary>
        public void SaveButton()
        {
            // Saving happens only when no LUF session has started; in any other mode the call does
            // nothing.
            if (SettingsManager._eLufMode == UnfoldSettings.LufMode.NOT_STARTED)
            {
                // A 3D import in demo mode shows the license warning and saves nothing.
                if (ProcSurfaceObjectList.IsInImport3D_DEMO())
                {
                    MessageBox.Show(LocalizationResources.LicenseInfo0, LocalizationResources.Warning, MessageBoxButtons.OK);
                    return;
                }

                // A file already saved under a known full path is overwritten in its own format.
                // Otherwise the SaveAs dialog picks the name, and that name is stored for the next
                // save.
                if (ViewportManager._viewportDesign_FileName.FileSaved == true &&
                   ViewportManager._viewportDesign_FileName.FullFileName != null)
                {
                    this.SaveFile((ViewportManager._viewportDesign_FileName.FullFileName));
                }
                else
                {
                    ViewportManager._viewportDesign_FileName.FullFileName = this.SaveAs();
                    ViewportManager._viewportDesign_FileName.FileSaved = true;
                }
            }
        }

  

        /// <summary>
        /// Exit UnfoldCore
        /// </summary>
        public int ExitButton(object sender1, object sender2, object sender3)
        {
            // The save prompt appears only when the scene has changes, no shutdown after unfold is
            // pending, and the caller is not PROFIRST.
            if (ViewportManager.BSceneChanges == true && UnfoldSettings.ApplicationContext.ShutDownAfterUnfold == false &&
                UnfoldSettings.ApplicationContext.CallerApp != "PROFIRST")
            {
                // Only options "1", "2" and "3" lead to the prompt. Other values exit without
                // asking.
                if (UnfoldSettings.ApplicationContext.Options == "1" || UnfoldSettings.ApplicationContext.Options == "2" || UnfoldSettings.ApplicationContext.Options == "3")
                {
                    // A throwaway TopMost form is used as owner so that the question shows above
                    // other windows.
                    DialogResult result = MessageBox.Show(new Form() { TopMost = true }, LocalizationResources.QuestionExit, LocalizationResources.Warning, MessageBoxButtons.YesNoCancel);
                    if (result == DialogResult.Yes)
                    {
                        SaveButton();
                    }
                    else if (result == DialogResult.Cancel)
                        return 1;
                }
            }

            // The auto-save state is reset before anything is written to the QLU file or the
            // registry.
            AutoLUFSaveManager.ResetAutoSave();
            if (UnfoldSettings.ApplicationContext.CallerApp == "PROFIRST")
            {
                // A session started from a QLU file, or restored from one, writes that file back.
                // Any other PROFIRST session reports its last output path through the registry.
                if (SettingsManager._eLufMode == UnfoldSettings.LufMode.STARTED_FROM_QLU ||
                    SettingsManager._eLufMode == UnfoldSettings.LufMode.STARTED_FROM_PROFILMODE_FROM_QLU ||
                    SettingsManager._eLufMode == UnfoldSettings.LufMode.BACKUP_FROM_QLU)
                {
                    QuotationMode.WriteQLU();
                }
                else
                {
                    RegistryMgr.SaveRegistryStrValue("HKEY_CURRENT_USER\\Software\\VB and VBA Program Settings\\PROFIRST\\LUF",
                        "LastObjectUnfoldedWasInBatchMode", "1");
                    string filename;
                    // The file from the last batch unfold wins. Otherwise the 2D file name is used
                    // in four-views mode, and the unfold file name in any other case.
                    if (BatchMode.LastUnfoldedFileName != null)
                        filename = BatchMode.LastUnfoldedFileName;
                    else
                    {
                        string unfoldFilename, filename4VPort;
                        string filename2d, filename4V;
                        ViewportManager._viewportUnfold_FileName.GetFullFileNames(out unfoldFilename, out filename2d,
                            out filename4V, out filename4VPort);
                        if (ViewportManager.Process4viewsModeOnCurrentPart())
                            filename = filename2d;
                        else
                            filename = unfoldFilename;
                    }
                    RegistryMgr.SaveRegistryStrValue("HKEY_CURRENT_USER\\Software\\VB and VBA Program Settings\\PROFIRST\\LUF",
                            "LastFilePath", filename);
                }
            }
            // Exit runs on every path except Cancel. A return of 1 tells the caller the exit was
            // cancelled, and 0 that it went ahead.
            InteractionsWithGUI.Exit(sender1, sender2, sender3);

            return 0;
        }
        #region File Management
        public bool CanExecuteImport2D()
        {
            // Importing a 2D file is allowed only at the listed level types.
            return SettingsManager.LevelType == LType.HORS_TOLE_2D ||
                SettingsManager.LevelType == LType.HORS_TOLE_3D ||
                SettingsManager.LevelType == LType.PROFILE_MODE ||
                SettingsManager.LevelType == LType.PATTERN_OBJECT;
        }

        public bool CanExecuteExport()
        {
            // Export is refused in a 3D demo import, even at an allowed level.
            return
                !ProcSurfaceObjectList.IsInImport3D_DEMO() && (
                SettingsManager.LevelType == LType.OPEN_IN_BATCH_MODE ||
                SettingsManager.LevelType == LType.OPENED_FOR_PREVIEW ||
                SettingsManager.LevelType == LType.HORS_TOLE_2D ||
                SettingsManager.LevelType == LType.PATTERN_OBJECT);
        }

       /// <summary>
       /// Returns 0 when the file was written and -1 otherwise. Extensions are compared in lower
       /// case, so "PART.STEP" takes the STEP branch; an unlisted extension writes nothing and
       /// returns -1.
       /// </summary>
       private int SaveFile(string sFilename)
        {
            int saveOK = -1;

            // OnESCKey runs first, so the edit in progress is completed before the model is
            // written.
            OnESCKey();//save3 contours

            // The computing-changes state stays on for the whole write and is switched off on
            // every path before returning.
            UserMode.OnComputingChanges(true);
            // The second argument of Export is the integer that Export compares against FILE_TYPE.
            if (sFilename.ToLower().EndsWith(".igs") || sFilename.ToLower().EndsWith(".iges"))
            {
                if (Export(sFilename, 0) == 0)
                {
                    ViewportManager.BSceneChanges = false;
                    RecentFiles.AddToRecentFiles(sFilename);
                    ViewportManager._viewportDesign_FileName.SetViewportFileName(sFilename, true, false);
                    saveOK = 0;
                }
            }
            else if (sFilename.ToLower().EndsWith(".stp") || sFilename.ToLower().EndsWith(".step"))
            {
                if (Export(sFilename, 1) == 0)
                {
                    ViewportManager.BSceneChanges = false;
                    RecentFiles.AddToRecentFiles(sFilename);
                    ViewportManager._viewportDesign_FileName.SetViewportFileName(sFilename, true, false);

                    saveOK = 0;
                }

            }
            else if (sFilename.ToLower().EndsWith(".dwg"))
            {
                // A DWG export only reports success. The scene-change flag, the recent files list
                // and the viewport file name stay as they were.
                if (Export(sFilename, 2) == 0)
                    saveOK = 0;

            }
            else if (sFilename.ToLower().EndsWith(".stl"))
            {
                if (Export(sFilename, 3) == 0)
                {
                    ViewportManager.BSceneChanges = false;
                    RecentFiles.AddToRecentFiles(sFilename);
                    ViewportManager._viewportDesign_FileName.SetViewportFileName(sFilename, true, false);

                    saveOK = 0;
                }
            }
            else if (sFilename.ToLower().EndsWith(".luf"))
            {
                // In profile mode the original profile object is passed along, and is serialized
                // with the object list.
                if (vDesignViewport.ProfilMode != null)
                    ProcSurfaceObjectList.SerializeToXMLFile(sFilename, vDesignViewport.ProfilMode.OrigObj);
                else ProcSurfaceObjectList.SerializeToXMLFile(sFilename);
                ViewportManager.BSceneChanges = false;
                RecentFiles.AddToRecentFiles(sFilename);
                // The last argument is true only in the LUF branch. The export branches pass
                // false.
                ViewportManager._viewportDesign_FileName.SetViewportFileName(sFilename, true, true);
                saveOK = 0;
            }
            else if (sFilename.ToLower().EndsWith(".eye"))
            {
                // The .eye branch writes through the viewport but leaves saveOK at -1.
                vDesignViewport.SaveFile(sFilename, null);
            }

            // The state is switched off here even when the export failed or the extension was not
            // recognised.
            UserMode.OnComputingChanges(false);
            return saveOK;
        }

        public int Export(string filename, int iFileType)
        {
            int ret = -1;

            // IGES and STEP share the entity, layer and block preparation and differ only in the
            // writer handed to StartWork.
            if (iFileType == (int)FILE_TYPE.IGES ||
                iFileType == (int)FILE_TYPE.STEP)
            {
                IList<Entity> entities;
                LayerKeyedCollection layers;
                BlockKeyedCollection blocks;
                // PrepareExport fills the three out collections that the writers take together
                // with the file name.
                ProcSurfaceObjectList.PrepareExport(filename, out entities, out layers, out blocks);

                // Units come from the viewport's current block, so the exported geometry keeps the
                // model's units.
                WriteParamsWithUnits writeParamsWithUnits = new WriteParamsWithUnits(entities, layers, blocks, this.vDesignViewport.CurrentBlock.Units, false);
                if (iFileType == (int)FILE_TYPE.IGES)
                {
                    WriteIGES writeIGES = new WriteIGES(writeParamsWithUnits, filename);
                    ViewportManager.StartWork(vDesignViewport, writeIGES);
                }
                else if (iFileType == (int)FILE_TYPE.STEP)
                {
                    WriteSTEP writeSTEP = new WriteSTEP(writeParamsWithUnits, filename);
                    ViewportManager.StartWork(vDesignViewport, writeSTEP);
                }
                // A return of 0 means only that the writer was handed to StartWork. Nothing here
                // checks the written file.
                ret = 0;
            }

            else if (iFileType == (int)FILE_TYPE.DWG)
            {
                // The DWG export zooms to fit and redraws in 2D export mode before writing the
                // projection. It then clears the selection and redraws in standard mode to restore
                // the usual display.
                ZoomFit();

                Display.RedrawAllObjects(EXPORT_TYPE._2D);
                vDesignViewport.WriteDWG2DProjection(filename);
                vDesignViewport.Entities.ClearSelection();
                Display.RedrawAllObjects(EXPORT_TYPE.STANDARD);
                ret = 0;
            }
            else if (iFileType == (int)FILE_TYPE.STL)
            {
                // STL takes its geometry from the whole viewport rather than from the prepared
                // export collections.
                WriteParamsWithUnits writeParams = new WriteParamsWithUnits(this.vDesignViewport, false);
                WriteSTL writeSTL1 = new WriteSTL(writeParams, filename, false);
                ViewportManager.StartWork(vDesignViewport, writeSTL1);
                ret = 0;
            }

            // An unknown file type code returns -1 without writing anything.
            return ret;
        }

        public string SaveAs()
        {
            string sFileName = null;
            SaveFileDialog fichierASauvegarder = new SaveFileDialog();
            Int32 iFilterIndex;
            // The filter last chosen is read back from the registry, defaulting to "1". If parsing
            // fails, TryParse leaves the index at 0.
            Int32.TryParse(RegistryMgr.GetParameter("ExportFilterIndex", "1"), NumberStyles.Integer, CultureInfo.InvariantCulture,
                out iFilterIndex);

            fichierASauvegarder.FilterIndex = iFilterIndex;
            fichierASauvegarder.Filter =
                "STEP Files (*.stp;*.step)|*.stp;*.step|IGES Files (*.igs;*.iges)|*.igs;*.iges|Autocad DWG 2D (*.dwg)|*.dwg|STL Files (*.stl)|*.stl|Ralnefen Unfold Files (*.luf)|*.luf";
            // The flag stays set for as long as the dialog is open, and is cleared after it closes
            // whatever the answer.
            bDialogBoxIsDisplayed = true;

            // The current short file name is proposed as the default name.
            fichierASauvegarder.FileName = ViewportManager._viewportDesign_FileName.ShortFileName;

            // Filter order is 1 STEP, 2 IGES, 3 DWG, 4 STL, 5 LUF. The 3D formats start in the
            // last 3D folder, DWG in the last 2D folder, and any other index in the LUF folder.
            if (fichierASauvegarder.FilterIndex == 1 || fichierASauvegarder.FilterIndex == 2 ||
                fichierASauvegarder.FilterIndex == 4)
            {
                fichierASauvegarder.InitialDirectory = RegistryMgr.GetParameter("Last3DFilePath", "");
            }
            else if (fichierASauvegarder.FilterIndex == 3)
            {
                fichierASauvegarder.InitialDirectory = RegistryMgr.GetParameter("Last2DFilePath", "");
            }
            else
            {
                fichierASauvegarder.InitialDirectory =
                    RegistryMgr.GetParameter("LastLUFFilePath", "");
            }

            DialogResult resultat = fichierASauvegarder.ShowDialog();
            if (resultat == DialogResult.OK)
            {
                sFileName = fichierASauvegarder.FileName;
                // The chosen filter is stored before writing, so the next dialog opens on the same
                // format.
                RegistryMgr.SaveParameter("ExportFilterIndex", fichierASauvegarder.FilterIndex.ToString());
                // The return code of SaveFile is not checked; the chosen name is returned either
                // way.
                this.SaveFile(sFileName);
                // With no caller application, an unfold output that still has the default "no
                // name" 2D name is produced now that a real file name exists.
                if (UnfoldSettings.ApplicationContext.CallerApp == null)//UCFUNFOLD usage
                    if (ViewportManager._viewportUnfold_FileName.ShortFileName == LocalizationResources.NoName + "_2D.dxf")
                    {
                        LaunchUnfold();//launch unfold now that we have the correct filename
                    }
                // The folder of the saved file is remembered under the key that matches the chosen
                // filter, the same keys that set the initial directory.
                string folder = StringProcess.GetFolder(sFileName);
                if (fichierASauvegarder.FilterIndex == 1 || fichierASauvegarder.FilterIndex == 2 ||
                    fichierASauvegarder.FilterIndex == 4)
                {
                    RegistryMgr.SaveParameter("Last3DFilePath", folder);
                }
                else if (fichierASauvegarder.FilterIndex == 3)
                {
                    RegistryMgr.SaveParameter("Last2DFilePath", folder);
                }
                else
                {
                    RegistryMgr.SaveParameter("LastLUFFilePath", folder);
                }
            }

            bDialogBoxIsDisplayed = false;
            // Null means the dialog was cancelled.
            return sFileName;
        }
        #endregion //#region File Management

        /// <summary>
        /// charge un fichier suivant son type pour le dépliage
        /// </summary>
        public int LauchImportFromFileType(List<string> sFileNames, bool bProfilMode, bool bFileFromAutoSave, bool bIs3DFile = false, bool bOpenForPreview = false)
        {
            int retCode = 0; //OK
            LogCustomManager.WriteLog("UCFDesign - LauchImportFromFileType - start", true);
            vDesignViewport.EnableDrawInformation = false;
            // A null or empty list returns -1 at once. Draw information has already been turned
            // off at this point.
            if (sFileNames == null || sFileNames.Count == 0)
            {
                return -1;
            }

            // Only the first entry sets the viewport name, the remembered folder and the import
            // path. The other entries matter only for the multi-file 3D import.
            ViewportManager._viewportDesign_FileName.SetViewportFileName(sFileNames[0], false, true);
            UserMode.OnComputingChanges(true);
            SetToolbarVisibility(true);

            // A folder path goes down the 3D path and later opens every STEP and IGES file found
            // inside it.
            bool bIsDirectory = Directory.Exists(sFileNames[0]);
            string sFileFolder = bIsDirectory ? sFileNames[0] : StringProcess.GetFolder(sFileNames[0]); 

            // Extensions are found with Contains, not EndsWith, and the checks run in order.
            // "part.luf.bak" therefore opens as a LUF file, because the LUF test comes first.
            if (sFileNames[0].ToLower().Contains(".luf"))
            {
                OpenLUFFile(sFileNames[0], bFileFromAutoSave, bProfilMode);
                RegistryMgr.SaveParameter("LastLUFFilePath", sFileFolder);
            }
            else if (sFileNames[0].ToLower().Contains(".dxf") || (!bIs3DFile && sFileNames[0].ToLower().Contains(".dwg")) ||
                     (sFileNames[0].ToLower().Contains(".bak")) || (sFileNames[0].ToLower().Contains(".geo")) ||
                     (sFileNames[0].ToLower().Contains(".nc")) || (sFileNames[0].ToLower().Contains(".nc1")) || (sFileNames[0].ToLower().Contains(".emf")) || (sFileNames[0].ToLower().Contains(".wmf")))
            {
                // DWG is treated as 2D unless bIs3DFile is set. In that case the 3D branch takes
                // it.
                retCode = Import2DFile(sFileNames[0], bProfilMode);
                RegistryMgr.SaveParameter("Last2DFilePath", sFileFolder);
            }
            else if (sFileNames[0].ToLower().Contains(".igs") ||
                sFileNames[0].ToLower().Contains(".iges") ||
                sFileNames[0].ToLower().Contains(".stp") ||
                sFileNames[0].ToLower().Contains(".step") ||
                (bIs3DFile && sFileNames[0].ToLower().Contains(".dwg")) ||
                sFileNames[0].ToLower().Contains(".stl") ||
                sFileNames[0].ToLower().Contains(".3d162") ||
                sFileNames[0].ToLower().Contains(".3D162") ||
                bIsDirectory)
            {
                // The grid is hidden and the toolbar switched to 3D-to-2D icons before the import
                // event is raised.
                SetGridVisibility(false);
                SetToolbarIconsVisibility((int)ModeType.e3D_TO_2D);
                // Several files are passed on as one list. A folder is expanded into a list, and a
                // single file is passed on by name.
                if (sFileNames.Count > 1)
                {
                    var eventArgs = new ListStringEventArgs();
                    eventArgs._sValue = sFileNames;
                    OnImport3DFile(eventArgs);
                }
                else if (bIsDirectory)
                {
                    // The search goes through every subfolder and keeps only names ending in
                    // .step, .stp, .iges or .igs in any letter case.
                    var allStps = Directory.EnumerateFiles(sFileNames[0], "*.*", SearchOption.AllDirectories)
                  .Where(x => x.ToLower().EndsWith(".step") || x.ToLower().EndsWith(".stp") || x.ToLower().EndsWith(".iges") || x.ToLower().EndsWith(".igs"))
                  .ToList();
                    var eventArgs = new ListStringEventArgs();
                    eventArgs._sValue = allStps;
                    OnImport3DFile(eventArgs);

                }
                else
                {
                    var eventArgs = new StringEventArgs(sFileNames[0]);
                    OnImport3DFile(eventArgs);
                }

                // Files with the .3d162 extension keep their own remembered folder, apart from the
                // other 3D formats.
                if (sFileNames[0].ToLower().Contains(".3d162"))
                {
                    RegistryMgr.SaveParameter("Last3D162FilePath", sFileFolder);
                }
                else
                {
                    RegistryMgr.SaveParameter("Last3DFilePath", sFileFolder);
                }
            }
            else
            {
                // An unknown type still runs the steps below, then returns -1.
                retCode = -1;
            }

            // The 3D import mode is set after every branch, including 2D, LUF and failed imports.
            UserMode.EImport3DMode = bOpenForPreview ? ModeType.eOPEN_MODEL_FOR_PREVIEW : ModeType.eIMPORT_3D;
            UserMode.OnComputingChanges(false);
            LogCustomManager.WriteLog("UCFDesign - LauchImportFromFileType - end", true);
            return retCode;
        }


        /// <summary>
        /// Création du fichier de test 
        /// </summary>
        public void CreateTestDesignFoldingFile(string filename)
        {
            // Every edge of every surface in each object's block is collected as a test item. The
            // resulting file is later compared with the live model by CheckGeometry.
            IList<testUnfoldItem> lTU = new List<testUnfoldItem>();
            // Objects are visited by index, and each index is mapped to the name of its block in
            // the viewport.
            for (int i = 0; i < ProcSurfaceObjectList.getNbProcSurfObj(); i++)
            {
                foreach (var ent in (vDesignViewport).Blocks[ProcSurfaceObjectList.getProcSurfObjectByEntity(i)].Entities)
                {
                    if (ent is devDept.Eyeshot.Entities.Surface)
                    {
                        Surface surface1 = ent as Surface;
                        if (surface1 != null)
                        {
                            // ExtractEdges must return at least two curves, because the first two
                            // are indexed directly.
                            ICurve[] iCurves = surface1.ExtractEdges();
                            Vector3D normal = Vector3D.Cross(new Vector3D(iCurves[0].EndPoint, iCurves[0].StartPoint),
                                                             new Vector3D(iCurves[1].StartPoint, iCurves[1].EndPoint));
                            normal.Normalize();
                            foreach (ICurve ci in iCurves)
                            {
                                lTU.Add(new testUnfoldItem(ci));
                            }
                        }
                    }
                }
            }
            //serialize the list
            Common.OpenSaveFile.SerializerXML.SerializeToXMLFile<IList<testUnfoldItem>>(lTU, "RALNEFEN_TEST_DESIGN_FOLDING", filename);
        }
        /// <summary>
        /// Get the dXFs from Unfold output
        /// </summary>
        public IList<testUnfoldItem> GetLinesFromDesignFolding()
        {
            // Collects the edges exactly as CreateTestDesignFoldingFile does, but returns them
            // instead of writing them to a file.
            IList<testUnfoldItem> lTU_out = new List<testUnfoldItem>();
            for (int i = 0; i < ProcSurfaceObjectList.getNbProcSurfObj(); i++)
            {
                foreach (var ent in (vDesignViewport).Blocks[ProcSurfaceObjectList.getProcSurfObjectByEntity(i)].Entities)
                {
                    if (ent is devDept.Eyeshot.Entities.Surface)
                    {
                        Surface surface1 = ent as Surface;
                        if (surface1 != null)
                        {
                            ICurve[] iCurves = surface1.ExtractEdges();
                            Vector3D normal = Vector3D.Cross(new Vector3D(iCurves[0].EndPoint, iCurves[0].StartPoint),
                                                             new Vector3D(iCurves[1].StartPoint, iCurves[1].EndPoint));
                            normal.Normalize();
                            foreach (ICurve ci in iCurves)
                            {
                                lTU_out.Add(new testUnfoldItem(ci));
                            }
                        }

                    }
                }
            }

            return lTU_out;
        }
        public bool CheckGeometry(string sTestDesignFoldingFilename)
        {
            bool bRet;
            // The current edges are gathered before the saved list is read, so both describe the
            // same model state.
            IList<testUnfoldItem> lTU_out = GetLinesFromDesignFolding();
            IList<testUnfoldItem> lTU_in = new List<testUnfoldItem>();
            // The saved list is read from the test file that CreateTestDesignFoldingFile wrote.
            lTU_in = Common.OpenSaveFile.SerializerXML.DeserializeFromXMLFile<IList<testUnfoldItem>>(lTU_in, sTestDesignFoldingFilename);

            // compare the 2 list : should be the same
            for (int i = 0; i < lTU_in.Count(); i++)
            {
                // Every saved edge needs at least one equal edge in the current model. Extra
                // current edges are ignored, and one current edge may match several saved ones. An
                // empty saved list returns true.
                bRet = false;
                for (int j = 0; j < lTU_out.Count(); j++)
                {
                    if (lTU_in[i].isEqual(lTU_out[j]))
                    {
                        bRet = true;
                        break;
                    }

                }
                // The first saved edge without a match ends the comparison with false.
                if (!bRet)
                    return false;
            }
            return true;
        }

        //start display
        public void MagneticModeChecked(bool bState)
        {
            // A magnetic mode is created only when none exists and the box is checked. It is
            // disposed and cleared only when one exists and the box is unchecked; in any other
            // case nothing happens.
            if (vDesignViewport.MagneticMode == null)
            {
                if (bState == true)
                    vDesignViewport.MagneticMode = new MagneticMode(vDesignViewport);
            }
            else if (bState == false)
            {
                // Dispose runs before the reference is dropped, so the mode can release what it
                // holds.
                vDesignViewport.MagneticMode.Dispose();
                vDesignViewport.MagneticMode = null;
            }
        }
        /// <summary>
        /// The flag is always stored. The profile pattern is redrawn only in profile mode with the
        /// adapt base pattern.
        /// </summary>
        public void AdaptationModeChecked(bool bState)
        {
            UserMode.AdaptationModeEnable = bState;
            if (vDesignViewport.ProfilMode != null &&
                UserMode.ProfilModeSet.ProfilBasePattern == (int)ProfilBasePattern.PROFIL_MODE_ADAPT)
                vDesignViewport.ProfilMode.DrawProfilPattern();
        }

        /// <summary>
        /// Replaces the model with one fixed test object, selects one of its edges and applies two
        /// dimensions. It returns the angle the selected edge holds after SetDim0Dim1; the angle
        /// starts at 0.
        /// </summary>
        public double CheckMeasure(int iCota_endFace1, double dDim0, int iCota_endFace2, double dDim1)
        {
            // Pull mode is switched on before the object list is rebuilt.
            PullModeButton();

            // Every existing object is removed, so this runs on an empty model whatever was loaded
            // before.
            ProcSurfaceObjectList.ProcSurfObj.Clear();

            // The object runs from (200,0,0) to (0,0,0), 200 units along Y in reverse, with a
            // depth of 10 along Z and a 90 degree angle.
            Point3D ptStart = new Point3D(200, 0, 0);

            Point3D ptEnd = new Point3D(0, 0, 0);
            ProcSurfaceObjectList.addProcSurfObj(ref ptStart, ref ptEnd,
                                                    new Vector3D(0, -200, 0),
                                                    new Vector3D(0, 0, 10), 90, 1,
                                                    null, false, -1, true);


            // End face 0 is fixed at 0, and the two given codes set end faces 1 and 2. Thickness
            // is 10 and interior radius 16.7, which fixes the geometry being measured.
            UnfoldSettings.SettingsManager._settings.iCota_endFace0 = 0;
            UnfoldSettings.SettingsManager._settings.iCota_endFace1 = iCota_endFace1;
            UnfoldSettings.SettingsManager._settings.iCota_endFace2 = iCota_endFace2;
            UnfoldSettings.SettingsManager._settings.Ep = 10;
            UnfoldSettings.SettingsManager._settings.dInteriorRadius = 16.7;

            // The selected edge lies along X from 0 to 200 at the origin and is tied by name to
            // block "object0". Both normals are zero vectors.
            UnfoldFileFormat.SelectedEdge Se = new UnfoldFileFormat.SelectedEdge();
            Se._dAngle = 0;
            Se.parentBlockName = "object0";
            Point3D OP1 = new Point3D(0, 0, 0);
            Point3D EP1 = new Point3D(200, 0, 0);
            Se.nearestEdge3d = new Segment3D(OP1, EP1);
            Se.normals[0] = new Vector3D(0, 0, 0);
            Se.normals[1] = new Vector3D(0, 0, 0);
            UnfoldFileFormat.EdgeSelectionManager.SetOnlyOneSelectedEdge(Se);

            // Both dimensions are applied along Z with -1 as the first argument. The result is
            // read from the edge that was selected above.
            vDesignViewport.PullMode.SetDim0Dim1(-1, dDim0, dDim1, (int)Units.Z);

            // Se is the same instance passed to SetOnlyOneSelectedEdge, so the returned value is
            // whatever angle it holds now.
            return Se._dAngle;
        }
        #endregion //#region Méthodes
    }
}
