/*
 * Handles the design viewport's user actions and the results of background work. The main path
 * runs through WorkCompleted, which checks the finished work unit's type name. After a 3D import
 * it either starts the action history or records a plane trim. It then unfolds, computes suggested
 * radii or enters edit mode, and in batch mode moves on to the next block. State is shared through
 * static holders such as UserMode, SettingsManager, ProcSurfaceObjectList and ViewportManager, so
 * the order of these calls decides what later steps read. DrawProfilPattern, SetCotation,
 * drag-and-drop, InitPrint and Dispose are entry points called from elsewhere.
 */
#nullable enable
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using log4net;
using RalnefenUnfoldResources;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using UnfoldFileFormat;
using UnfoldFileFormat.Readers;
using UnfoldSettings;

namespace ZenriVo
{
    public partial class UCFDesign : UserControl
    {
        /// <summary>
        /// Does nothing when the viewport has no profile mode. With base pattern 1 it hides the
        /// angle and edit boxes and passes the mode a new list of the current processed surface
        /// objects as its originals before drawing. Any other pattern value shows the boxes and
        /// draws without replacing the originals.
        /// </summary>
        public void DrawProfilPattern()
        {
            if (this.vDesignViewport.ProfilMode != null)
            {
                if (UserMode.ProfilModeSet.ProfilBasePattern == 1)
                {
                    this.textBoxExtrusionAngle.Visible = false;
                    this.textBoxEdit0.Visible = false;
                    this.textBoxEdit1.Visible = false;
                    this.vDesignViewport.ProfilMode.SetOrigObj(ProcSurfaceObjectList.ProcSurfObj.ToList<ProcSurfaceObject>());
                }
                else
                {
                    this.textBoxExtrusionAngle.Visible = true;
                    this.textBoxEdit0.Visible = true;
                    this.textBoxEdit1.Visible = true;
                }
                this.vDesignViewport.ProfilMode.DrawProfilPattern();
            }
        }

        /// <summary>
        /// Acts only in pull mode. A result of 1 from EraseTemporaryObjects means temporary objects
        /// were cleared, so the method returns before SelectAll and the same double-click does not
        /// also select.
        /// </summary>
        private void vDesignViewport_DoubleClick(object sender, MouseEventArgs e)
        {
            if (this.vDesignViewport.PullMode != null)
            {
                if (this.vDesignViewport.PullMode.EraseTemporaryObjects(true) == 1)
                {
                    this.vDesignViewport.ResetLayer("measure_layer");
                    this.textBoxEdit0.Visible = false;
                    this.textBoxEdit1.Visible = false;
                    return;
                }
                // A selection result of 2 hides only the extrusion angle box and leaves the edit
                // boxes as they were.
                int num = this.vDesignViewport.PullMode.SelectAll(e);
                if (num == 2)
                {
                    this.textBoxExtrusionAngle.Visible = false;
                }
            }
        }

        /// <summary>
        /// Maps a quick measure type to three end-face dimension codes; for example QMTXYExt stores
        /// 0, 14 and 19. Any unlisted type returns before anything is written, and a null settings
        /// object does nothing.
        /// </summary>
        public void SetCotation(QuickMeasureType iCotationType)
        {
            Settings settings = SettingsManager.ReadSettings(true);
            if (settings != null)
            {
                if (iCotationType == QuickMeasureType.QMTNone)
                {
                    settings.iCota_endFace0 = 1;
                    settings.iCota_endFace1 = 8;
                    settings.iCota_endFace2 = -1;
                }
                else if (iCotationType == QuickMeasureType.QMTAngleInt)
                {
                    settings.iCota_endFace0 = 1;
                    settings.iCota_endFace1 = 11;
                    settings.iCota_endFace2 = -1;
                }
                else if (iCotationType == QuickMeasureType.QMTAngleRadius)
                {
                    settings.iCota_endFace0 = 1;
                    settings.iCota_endFace1 = 10;
                    settings.iCota_endFace2 = -1;
                }
                else if (iCotationType == QuickMeasureType.QMTXYExt)
                {
                    settings.iCota_endFace0 = 0;
                    settings.iCota_endFace1 = 14;
                    settings.iCota_endFace2 = 19;
                }
                else if (iCotationType == QuickMeasureType.QMTXYInt)
                {
                    settings.iCota_endFace0 = 0;
                    settings.iCota_endFace1 = 15;
                    settings.iCota_endFace2 = 16;
                }
                else
                {
                    return;
                }
                // Order matters: the settings are applied and written before the status bar and
                // UpdateCotation run, so those later steps see the new codes.
                MaterialUtilities.SetSettings(settings, true);
                SettingsManager.WriteSettings(settings, false);
                this.UpdateStatusBarSettings("SMFolding", settings.Ep, settings.dInteriorRadius);
                this.UpdateCotation();
            }
        }

        /// <summary>
        /// Branches are chosen by comparing the work unit's class name as a string, so renaming a
        /// work unit class makes its branch stop matching without any error.
        /// </summary>
        private void WorkCompleted(object sender, WorkCompletedEventArgs e)
        {
            // Computed once for the whole method: suggested-radius computing is offered only in
            // these four modes.
            bool flag = SettingsManager._eLufMode == LufMode.LUF_REL_COR_ELE
                || SettingsManager._eLufMode == LufMode.LUF_RELIEF_IGESSTEP_NODGE
                || SettingsManager._eLufMode == LufMode.LUF_RELIEF_RECTANGLE
                || SettingsManager._eLufMode == LufMode.LUF_CYLINDRE_IGESSTEP_NODGE;
            if (((WorkUnitEventArgs)e).WorkUnit.GetType().Name == "Import3DFile")
            {
                UserMode.OnComputingChanges(false);
                // Count() above zero means the import produced at least one processed surface
                // object.
                if (ProcSurfaceObjectList.ProcSurfObj.Count() > 0)
                {
                    // A creation mode of -1 marks an ordinary import. It takes the imported file's
                    // alias name for the design viewport and resets the action history.
                    if (UserMode.TrimModeSet.CreationMode == -1) // not the plane trim's own conversion (it sets the mode of the part it converts again)
                    {
                        ViewportManager._viewportDesign_FileName.SetViewportFileName(ViewportManager._viewportImport3D_FileName.GetFullCurrentAliasNameWithoutExtension(), false, true);
                        Actions.Init(); // the part converted from the file starts the history (a plane trim on it goes back to it)
                    }
                    else
                    {
                        ProcSurfaceObjectList.AddObjectToActionsList(ProcSurfaceObjectList.CurrentBlock, ActionType.ePlaneTrim); // the plane trim's part, converted again
                    }
                    Settings settings = SettingsManager.ReadSettings(true);
                    if (settings != null)
                    {
                        if (ProcSurfaceObjectList.ProcSurfObj.Count() == 0)
                        {
                            ProcSurfaceObjectList.GetMinRadius(ref settings.dInteriorRadius);
                            this.UpdateStatusBarSettings("SMFolding", settings.Ep, settings.dInteriorRadius);
                        }
                        else
                        {
                            // With objects present, full-cycle mode either computes suggested
                            // radii first (when UseSuggestedRadius is above 0 and the mode is in
                            // the flag set) or unfolds at once. Outside full cycle it enters edit
                            // mode.
                            this.SetToolbarIconsVisibility(1);
                            if (UCFObjectSelection.FullCycle)
                            {
                                if (UserMode.UseSuggestedRadius > 0 && flag)
                                {
                                    this.EditModeButton(false);
                                    this.ComputeEditRadiusSuggested();
                                }
                                else
                                {
                                    this.LaunchUnfold();
                                }
                            }
                            else
                            {
                                this.EditModeButton(true);
                            }
                        }
                    }
                    // Convert state 1 marks a successful conversion, and the scene-changed flag is
                    // cleared for the newly loaded scene.
                    ObjectSelection.SetConvertState(1);
                    ViewportManager.BSceneChanges = false;
                }
                else
                {
                    // Convert state 2 marks an import with no objects. The warning box is modal,
                    // so it is skipped in batch mode to keep the run from waiting on a dialog.
                    ObjectSelection.SetConvertState(2);
                    if (!UserMode.BatchModeIsRunning)
                    {
                        System.Windows.Forms.MessageBox.Show(LocalizationResources.UserInfoImport0, LocalizationResources.Warning, MessageBoxButtons.OK);
                    }
                }
                vDesignViewport.ZoomFit();
                vDesignViewport.Refresh();

                // The batch advances here only when the viewport is idle. It is held back when
                // suggested radii apply, objects exist and the mode is in the flag set, because
                // the batch then moves on from the EditRadiusComputing completion below.
                if (!vDesignViewport.IsBusy && UserMode.BatchModeIsRunning)
                {
                    if (UserMode.UseSuggestedRadius == 0 || ProcSurfaceObjectList.ProcSurfObj.Count == 0 || !flag)
                    {
                        // Computing is flagged on around NextBlock and off afterwards, so the flag
                        // covers only the switch to the next block.
                        UserMode.OnComputingChanges(true);
                        BatchMode.NextBlock();
                        UserMode.OnComputingChanges(false);
                    }
                }
            }
            else if (((WorkUnitEventArgs)e).WorkUnit.GetType().Name == "EditRadiusComputing1"
                || ((WorkUnitEventArgs)e).WorkUnit.GetType().Name == "EditRadiusComputing2")
            {
                // Radius editing changed the scene, so the changed flag is set before any unfold.
                if (ProcSurfaceObjectList.ProcSurfObj.Count() > 0)
                {
                    ViewportManager.BSceneChanges = true;
                    Settings settings = SettingsManager.ReadSettings(true);
                }
                if (UCFObjectSelection.FullCycle)
                {
                    this.LaunchUnfold();
                }
                // In batch mode this branch advances to the next block after the radii are done.
                if (UserMode.BatchModeIsRunning)
                {
                    if (UserMode.EDesignMode == ModeType.EDIT)
                    {
                        // the part is done: the next one enters the edit mode again for its own radii
                        this.EditModeButton(false);
                    }
                    UserMode.OnComputingChanges(true);
                    BatchMode.NextBlock();
                    UserMode.OnComputingChanges(false);
                }
            }
            else if (((WorkUnitEventArgs)e).WorkUnit.GetType().Name == "SplitRadiusComputing")
            {
                // After a radius split with objects present, the scene is marked changed and edit
                // mode is left.
                if (ProcSurfaceObjectList.ProcSurfObj.Count() > 0)
                {
                    ViewportManager.BSceneChanges = true;
                    this.EditModeButton(false);
                }
            }
            else if (((WorkUnitEventArgs)e).WorkUnit.GetType().Name == "WriteIGES"
                || ((WorkUnitEventArgs)e).WorkUnit.GetType().Name == "WriteSTEP")
            {
                // After an IGES or STEP export, the shared layout viewport is reset and everything
                // is redrawn with EXPORT_TYPE.NONE, returning the view to its normal display, and
                // the selection is cleared.
                DesignViewport designViewport = ProcSurfaceObjectList.SingleViewportLayout as DesignViewport;
                designViewport.Reset(false);
                Display.RedrawAllObjects(EXPORT_TYPE.NONE, false);
                vDesignViewport.Entities.ClearSelection();
            }
            else if (((WorkUnitEventArgs)e).WorkUnit.GetType().Name == "GetSceneVertices")
            {
                // Replaces the mesh measure mode's vertex and surface lists with the task's
                // results. A null vertex list leaves the vertex list empty. Nothing happens when
                // no mesh measure mode is active.
                GetSceneVertices getSceneVerticesTask = ((WorkUnitEventArgs)e).WorkUnit as GetSceneVertices;
                if (this.vDesignViewport.MeshMeasureMode != null)
                {
                    this.vDesignViewport.MeshMeasureMode._lSceneVertices.Clear();
                    if (getSceneVerticesTask._lSceneVertices != null)
                    {
                        foreach (RefVertex rv in getSceneVerticesTask._lSceneVertices)
                        {
                            this.vDesignViewport.MeshMeasureMode._lSceneVertices.Add(rv);
                        }
                    }
                    this.vDesignViewport.MeshMeasureMode._lSceneSurfaces.Clear();
                    this.vDesignViewport.MeshMeasureMode._lSceneSurfaces.AddRange(getSceneVerticesTask._lSceneSurfaces);
                    Display.RedrawAllObjects(EXPORT_TYPE.NONE, false);
                }
            }
            else if (((WorkUnitEventArgs)e).WorkUnit.GetType().Name == "ReadGeo")
            {
                // The 2D readers (GEO, DSTV, metafile) pass layers and entities on only when the
                // reader produced entities.
                ReadGeo readGeoTask = ((WorkUnitEventArgs)e).WorkUnit as ReadGeo;
                if (readGeoTask.Entities != null)
                {
                    this.Import2DFileForAsynchronousFile(readGeoTask.Layers, readGeoTask.Entities);
                }
            }
            else if (((WorkUnitEventArgs)e).WorkUnit.GetType().Name == "ReadDSTV")
            {
                ReadDSTV readDSTVTask = ((WorkUnitEventArgs)e).WorkUnit as UnfoldFileFormat.Readers.ReadDSTV;
                if (readDSTVTask.Entities != null)
                {
                    this.Import2DFileForAsynchronousFile(readDSTVTask.Layers, readDSTVTask.Entities);
                }
            }
            else if (((WorkUnitEventArgs)e).WorkUnit.GetType().Name == "ReadMetafile")
            {
                ReadMetafile readMetafileTask = ((WorkUnitEventArgs)e).WorkUnit as ReadMetafile;
                if (readMetafileTask.Entities != null)
                {
                    Import2DFileForAsynchronousFile(readMetafileTask.Layers, readMetafileTask.Entities);
                }
            }
            else if (((WorkUnitEventArgs)e).WorkUnit.GetType().Name == "VectorizedViewPrint")
            {
                // Runs the print prepared earlier by InitPrint, once the vectorized view work is
                // complete.
                PrintLayout.Process();
            }
            // Runs after every branch, including unmatched work units. Outside batch mode, these
            // three relief and cylinder modes close the control automatically.
            if (!UserMode.BatchModeIsRunning && (SettingsManager._eLufMode == LufMode.LUF_RELIEF_CYLINDRE
                || SettingsManager._eLufMode == LufMode.LUF_RELIEF_CYLINDRE_NODGE
                || SettingsManager._eLufMode == LufMode.LUF_RELIEF_RECTANGLE_NODGE))
            {
                // Auto exit
                this.ExitButton(this, null, null);
            }
        }

        /// <summary>
        /// Acts only when at least one file path was dropped.
        /// </summary>
        public void vDesignViewport_DragDrop(object sender, DragEventArgs e)
        {
            string[]? files = (string[]?)e.Data.GetData(DataFormats.FileDrop);
            if (files != null && files.Length > 0)
            {
                // The assembly state must be read here, before the mode is disabled and set to
                // Update below, or it would be lost.
                bool bWasAssembling = UserMode.EDesignMode == ModeType.AssemblyImport;
                // The current viewport is saved and then reset, so the import starts from an empty
                // scene.
                this.SaveViewport();
                this.ResetViewport();
                this.DisableCurrentMode(ModeType.Update, false);
                UserMode.EDesignMode = ModeType.Update;
                this.LauchImportFromFileType(files.ToList<string>(), bWasAssembling, false, false, false);
            }
        }

        /// <summary>
        /// Only file drops are accepted, shown with the Move effect. Any other data gets None,
        /// which blocks the drop.
        /// </summary>
        private void vDesignViewport_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Move;
                return;
            }
            e.Effect = DragDropEffects.None;
        }

        public void InitPrint(bool bVectorized, string sTitle, bool bDisplay3DBorder, bool bFileExport, System.Drawing.Size bitmapSize)
        {
            // The design file name is passed only for file export; screen or printer output gets
            // null.
            PrintLayout.Init(this.vDesignViewport, bVectorized, sTitle, bDisplay3DBorder, bFileExport,
                bFileExport ? ViewportManager._viewportDesign_FileName : null, bitmapSize);
        }

        /// <summary>
        /// Standard dispose pattern: managed components are released only when disposing is true,
        /// then the base class finishes cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
