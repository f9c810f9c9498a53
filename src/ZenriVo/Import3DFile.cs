/*
 * Runs on a background worker to turn the selected surfaces into detected folded or extruded
 * objects, then reports the outcome once the work completes. DoWork saves the start-face setting,
 * forces it to 5 and calls Process. Process gathers the entities if none were given and builds a
 * GeometryUtils over them. It then sets the block, alias and part statistics, optionally
 * auto-repairs, and runs a DetectObject loop that hides each entity a detection consumes.
 * WorkCompleted then sets Success, Skipped or Failed, draws failing entities in a status color,
 * updates batch mode and restores the saved setting and the in-progress flag.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using UnfoldFileFormat;
using UnfoldFileFormat.AI;
using UnfoldSettings;

namespace ZenriVo
{
    public class Import3DFile : WorkUnit
    {
        #region Constants

        #endregion // Constants

        #region Attributes
        /// <summary>
        /// Tolerance handed to GeometryUtils when it is built; the constructor fixes it at 0.10.
        /// </summary>
        private double _dDisplayTolerance;
        private string _sBlockName;
        /// <summary>
        /// Part statistics looked up by block name in SetBlockAndAliasName. They steer the first
        /// detection step, and auto-repair only uses them when they are not null.
        /// </summary>
        private PartStatistics _stats;
        private Model _viewport;
        private GeometryUtils _entitiesManager;
        private List<CustomEntity> _lSelectedEntities;
        /// <summary>
        /// Progress numerator; each phase resets it to 0, and DisableEntitiesFromList adds the
        /// entities hidden by each detection.
        /// </summary>
        private int _iComputedEntities;
        /// <summary>
        /// Progress denominator; it stays -1 until Process sets it and is later reset to the entity
        /// count after auto-repair.
        /// </summary>
        private int _iNbEntities;
        /// <summary>
        /// Filled by GetAllEntities when Process gathers the selection itself. It stays null when a
        /// surface list was passed in, and CheckObjectConversion then builds one from
        /// _lSelectedEntities.
        /// </summary>
        private CustomBoundingBox _boundingBoxBeforeConversion;
        private Settings _settings;
        /// <summary>
        /// Holds the start-face value that DoWork overwrites, so WorkCompleted can put it back.
        /// </summary>
        private int _iCotaStartFace;
        private string _sProgressBarMsg;
        /// <summary>
        /// Stored together with _doWorkEventArgs by DoWork so the progress helpers can report and
        /// check for cancellation without parameters.
        /// </summary>
        private BackgroundWorker _worker;
        private DoWorkEventArgs _doWorkEventArgs;
        /// <summary>
        /// Outcome label passed to batch mode: "Success", "Skipped" or "Failed".
        /// </summary>
        private string _sResult;
        private UCFObjectSelection _UCFObjSel;
        /// <summary>
        /// When true, Process makes a third, last search for the next folding object if the first
        /// two find none.
        /// </summary>
        private bool _bSearchFoldWithoutRadius;

        #endregion // Attributes

        #region Events

        #endregion //Events

        #region Constructors
        /// <summary>
        /// Import3DFile Constructor
        /// </summary>
        public Import3DFile(Model viewport, UCFObjectSelection UCFObjSel, List<CustomEntity> lSurfaces,
                            bool bSearchFoldWithoutRadius = true)
        {
            _viewport = viewport;
            _entitiesManager = null;
            // May be null; Process then collects all entities of the current selection instead.
            _lSelectedEntities = lSurfaces;
            _iComputedEntities = 0;
            _iNbEntities = -1;
            _sProgressBarMsg = "";
            _UCFObjSel = UCFObjSel;
            _dDisplayTolerance = 0.10;
            _boundingBoxBeforeConversion = null;
            _bSearchFoldWithoutRadius = bSearchFoldWithoutRadius;
            _sResult = null;
        }
        #endregion // Constructors

        #region Methods
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            // Stays true until WorkCompleted clears it.
            UserMode.Import3D_InProgress = true;
            _worker = worker;
            _doWorkEventArgs = doWorkEventArgs;

            _settings = SettingsManager._settings;

            // The start-face value is saved, then forced to 5 while the conversion runs.
            // WorkCompleted writes the saved value back into the same settings object.
            _iCotaStartFace = _settings.iCota_startFace;
            _settings.iCota_startFace = 5;
            Process();
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Import3DFile));

        /// <summary>
        /// Process to search objects "folding or not" to convert.
        /// </summary>
        /// <returns></returns>
        private int Process()
        {
            int iRes = 0;
            LogCustomManager.WriteLog("GetObjects(): Start", true);

            double tolerance = UserMode._dTolerance;
            // Set to 1 so the loading-phase progress report shows 0 of 1 rather than 0 of -1.
            _iNbEntities = 1;
            _sProgressBarMsg = RalnefenUnfoldResources.LocalizationResources.Loading;
            _iComputedEntities = 0;
            UpdateProgressBar(true);
            UpdateProgressBar(1, 100);

            bool allTransparents = false;
            string sProtectiveFilmModeOrigBlockName = null;
            // With no surface list supplied, the whole selection is gathered. The protective-film
            // original block name, when present, is passed to GetAllEntities and is reused later
            // for naming. The call also reports whether every entity was transparent and fills the
            // pre-conversion bounding box.
            if (_lSelectedEntities == null)
            {
                sProtectiveFilmModeOrigBlockName = ((_UCFObjSel?._protectiveFilmMode != null) &&
                                                   (_UCFObjSel._protectiveFilmMode._sOrigBlockName != null)) ? _UCFObjSel._protectiveFilmMode._sOrigBlockName : null;
                ObjectSelection.GetAllEntities(sProtectiveFilmModeOrigBlockName, tolerance, ref _lSelectedEntities,
                                               ref allTransparents,
                                               ref _boundingBoxBeforeConversion,
                                               false);
            }
            _iNbEntities = _lSelectedEntities.Count();
            LogCustomManager.WriteLog("GetObjects() - _viewport.Entities: " + _viewport.Entities.Count(), true);
            UpdateProgressBar(25, 100);
            Transformation fullTransformation = new Transformation(1.0);
            UpdateProgressBar(50, 100);

            _entitiesManager = new GeometryUtils(_lSelectedEntities, _dDisplayTolerance, ProcessType.Convert);

            UpdateProgressBar(100, 100);
            // An empty list becomes a warning when every entity was transparent, otherwise a
            // NoSelection error. Processing goes on either way, and the error later suppresses
            // stamped-element and marking detection.
            if (_iNbEntities == 0)
            {
                if (allTransparents)
                {
                    _entitiesManager.AddWarning(WarningInfo.PartWithoutAnySelectedSurface);
                }
                else
                {
                    _entitiesManager.AddError(ErrorInfo.NoSelection);
                }
            }

            // Must come after _entitiesManager is built, because it sets CurrentPartStats on it.
            // It must also come before auto-repair, which reads _stats.
            SetBlockAndAliasName(sProtectiveFilmModeOrigBlockName);

            // AutoRepair
            if (UserMode.UseAutoRepair)
            {
                _sProgressBarMsg = RalnefenUnfoldResources.LocalizationResources.UseAutoRepair;
                _iComputedEntities = 0;
                UpdateProgressBar(1, 100);
                if (_stats != null)
                {
                    _entitiesManager.DisableHoleSurfacesFromMainSurfaces(_stats);
                }
                _entitiesManager.AdvancedAutoRepair(_entitiesManager._dDefaultWeld);
            }

            LogCustomManager.WriteLog("GetObjects() - _entities.Count: " + _entitiesManager.Entities.Count, true);
            int iObject = 0;
            // Recounted here because auto-repair may have changed the number of entities.
            _iNbEntities = _entitiesManager.Entities.Count;

            _sProgressBarMsg = RalnefenUnfoldResources.LocalizationResources.Converting;
            _iComputedEntities = 0;
            UpdateProgressBar(1, 100);

            // A lone surface gets a second face: a clone is offset by minus the thickness Ep (for
            // example Ep = 2 gives -2), or by -1 when the settings cannot be read. Its U direction
            // is reversed and it is appended as a new entity. _iNbEntities stays 1, so the loop's
            // target remains one detected object.
            if (_iNbEntities == 1)
            {
                Surface clonedSurface = _entitiesManager.Entities[0].GetSurface().Clone() as Surface;

                clonedSurface.RebuildEdges(tolerance);

                Surface oOffsettedSurface;

                Settings settings = SettingsManager.ReadSettings(true);
                if (settings != null)
                {
                    clonedSurface.Offset(-settings.Ep, tolerance, out oOffsettedSurface);
                }
                else
                {
                    clonedSurface.Offset(-1, tolerance, out oOffsettedSurface);
                }

                if (oOffsettedSurface != null)
                {
                    oOffsettedSurface.ReverseU();
                    _entitiesManager.Entities.Add(new CustomEntity(oOffsettedSurface, false, false, true, true));
                }
            }



            bool bLog = false;
            string result;
            int iStep = 0;

            int iFirstIndex;
            // iObject counts detections against _iNbEntities. The loop also stops when no start or
            // next candidate is found, when a detection returns an empty string, or when the
            // entity list becomes empty.
            while (iObject < _iNbEntities)
            {
                // Only a detection at iObject 0 uses GetFirstSurface. If it returns null, iObject
                // stays 0, and the next pass retries with null statistics because iStep has
                // advanced.
                if (iObject == 0)
                {
                    // Search the first entity to process.
                    iFirstIndex = _entitiesManager.GetFirstSurface((iStep == 0) ? _stats : null);
                    if (iFirstIndex < 0)
                    {
                        iRes = -1;
                        break;
                    }

                    // Errors are cleared before each first-surface attempt, so only the errors
                    // from the last attempt remain.
                    _entitiesManager.Errors.Clear();

                    result = _entitiesManager.DetectObject(iFirstIndex,
                                                          new CustomIntersection(iFirstIndex, -1, null, true, false),
                                                          false, (iStep == 0) ? _stats : null);
                    // Entities listed by the detection are hidden. When the result is null, the
                    // starting entity itself is also hidden so it stays out of later passes.
                    DisableEntitiesFromList(result);
                    if (result == null)
                    {
                        _entitiesManager.Entities[iFirstIndex].IsVisible = false;
                    }
                    else
                    {
                        iObject++;
                    }
                }
                else
                {
                    CustomIntersection oCustomIntersection = new CustomIntersection();
                    // Up to three searches with different flag pairs: (true, false), then (true,
                    // true), then (false, true). The third runs only when
                    // _bSearchFoldWithoutRadius is set, and a negative index after the last search
                    // ends the loop.
                    _entitiesManager.GetNextFoldingObject(ref oCustomIntersection, true, false);
                    if (oCustomIntersection.EntityIndex < 0)
                    {
                        _entitiesManager.GetNextFoldingObject(ref oCustomIntersection, true, true);
                        if (oCustomIntersection.EntityIndex < 0)
                        {
                            if (_bSearchFoldWithoutRadius)
                            {
                                _entitiesManager.GetNextFoldingObject(ref oCustomIntersection, false, true);
                            }
                            if (oCustomIntersection.EntityIndex < 0)
                            {
                                break;
                            }
                        }
                    }

                    result = _entitiesManager.DetectObject(oCustomIntersection.EntityIndex, oCustomIntersection, bLog, null);
                    DisableEntitiesFromList(result);
                    if (result == null)
                    {
                        _entitiesManager.Entities[oCustomIntersection.EntityIndex].IsVisible = false;
                    }
                    else
                    {
                        // An empty result ends the loop. Any other result counts as two
                        // detections: with 10 entities, iObject goes 1, 3, 5, 7, 9, 11 and the
                        // loop stops at 11.
                        if (result == "")
                        {
                            break;
                        }
                        iObject += 2;
                    }
                }


                if (_entitiesManager.Entities.Count() == 0)
                {
                    break;
                }



                iStep++;
            }

            LogCustomManager.WriteLog("GetObjects() - iObject: " + iObject, true);

            // Stamped elements and markings are detected only when no errors are recorded and
            // one-side mode is not active.
            if (_entitiesManager.Errors.Count <= 0)
            {
                if ((_UCFObjSel == null) || (_UCFObjSel._OneSideMode == null))
                {
                    _entitiesManager.DetectStampedElements();
                    _entitiesManager.DetectMarking();
                }
            }

            // Hiding only marked consumed entities during the loop, so every entity is made
            // visible again here.
            for (int i = 0; i < _entitiesManager.Entities.Count(); i++)
            {
                _entitiesManager.Entities[i].IsVisible = true;
            }

            LogCustomManager.WriteLog("GetObjects(): End", true);
            // Returns -1 only when no first surface could be found, otherwise 0.
            return iRes;
        }

        /// <summary>
        /// Picks the block name in priority order: the protective-film original name, the selected
        /// block reference's name, the first parent's block name, then the one-side mode original
        /// name. The alias starts as the block name and is replaced by the tree item's alias when
        /// one exists, which also applies that part's material configuration.
        /// </summary>
        private void SetBlockAndAliasName(string sProtectiveFilmModeOrigBlockName)
        {
            _sBlockName = null;
            if ((ObjectSelection.GetLastSelectedItems().Count > 0) &&
               (ObjectSelection.GetLastSelectedItems()[0].Item != null))
            {
                if (sProtectiveFilmModeOrigBlockName != null)
                {
                    _sBlockName = sProtectiveFilmModeOrigBlockName;
                }
                else if (ObjectSelection.GetLastSelectedItems()[0].Item.GetType().Name == "BlockReference")
                {
                    _sBlockName = ((BlockReference)ObjectSelection.GetLastSelectedItems()[0].Item).BlockName;
                }
                else if (ObjectSelection.GetLastSelectedItems()[0].Parents.Count > 0)
                {
                    _sBlockName = ObjectSelection.GetLastSelectedItems()[0].Parents.ElementAt(0).BlockName;
                }
                else if ((_UCFObjSel != null) && (_UCFObjSel._OneSideMode != null))
                {
                    _sBlockName = _UCFObjSel._OneSideMode._sOrigBlockName;
                }

                if (_sBlockName != null)
                {
                    ObjectSelection.CurrentBlockName = _sBlockName;
                    ObjectSelection.CurrentAliasName = _sBlockName;
                    PartDetectionTreeItem treeitem = ObjectSelection.GetTreeItem(_sBlockName);
                    if (treeitem != null)
                    {
                        ObjectSelection.CurrentAliasName = treeitem.AliasName;
                        ObjectSelection._PartDetection.SetMaterialConfiguration(_sBlockName);
                    }
                }
            }
            // Statistics are requested even when no block name was found, and they are attached to
            // _entitiesManager for the later detection calls.
            _stats = AIManager.GetStats(_sBlockName, false);
            _entitiesManager.CurrentPartStats = _stats;
        }

        /// <summary>
        /// Compares the bounding-box volume before and after conversion. It returns true only when
        /// they match within the authorized tolerance, and a mismatch can be accepted by the user
        /// or else adds a volume error.
        /// </summary>
        private bool CheckObjectConversion()
        {
            bool bRes = false;

            CustomBoundingBox bboxBeforeConversion = (_boundingBoxBeforeConversion == null) ?
                                                      new CustomBoundingBox(_lSelectedEntities, true, linearUnitsType.Millimeters, false) :
                                                      _boundingBoxBeforeConversion;
            CustomBoundingBox bboxAfterConversion = ProcSurfaceObjectList.ComputeMainBoundingBox();
            if ((bboxBeforeConversion != null) && (bboxAfterConversion != null))
            {
                double dSurfaceBbox1 = bboxBeforeConversion.Volume();
                double dSurfaceBbox2 = bboxAfterConversion.Volume();
                // The volume ratio must lie within the percentage tolerance. With 1000 before and
                // 1030 after, |1.03 - 1| = 0.03, which passes at 5 (0.05). A zero before-volume
                // yields an infinite or NaN ratio, so the check does not pass.
                bool bCheckResult = (Math.Abs((dSurfaceBbox2 / dSurfaceBbox1) - 1.0) < (SettingsManager.VolumeCheckAuthorizedTolerance / 100.0));
                if (bCheckResult)
                {
                    bRes = true;
                }
                else
                {
                    // In batch mode no dialog is shown and dr stays No, so a mismatch always
                    // records an error. Interactively, answering Yes accepts the part, yet the
                    // method still returns false.
                    DialogResult dr = DialogResult.No;

                    if (!UserMode.BatchModeIsRunning)
                    {
                        dr = MessageBox.Show(RalnefenUnfoldResources.LocalizationResources.UserInfoImport1, RalnefenUnfoldResources.LocalizationResources.WOptionsCheck,
                                 MessageBoxButtons.YesNo);
                    }
                    if (dr == DialogResult.No)
                    {
                        // Add an error
                        _entitiesManager.Errors.Add(ErrorInfo.VolumeConsistencyCheckHasFailed);
                    }
                }

                Display.RedrawAllObjects(EXPORT_TYPE.NOT_EXPORTING, false);
            }

            return bRes;
        }

        /// <summary>
        /// Recursively flattens entities into lOutEntities and returns the first block reference
        /// name met, or "Solid#1" when none was met. Block references recurse into their block's
        /// entities with the block's full transformation, while Breps are cloned and split into
        /// surfaces. Other entities are transformed in place when the transformation is not
        /// identity.
        /// </summary>
        private string GetSurfaces(List<Entity> lEntities, ref List<Entity> lOutEntities, Transformation fullTransformation)
        {
            double tolerance = UserMode._dTolerance;

            string sFirstBlockName = null;
            LogCustomManager.WriteLog("AddEntities(): Start", true);
            foreach (Entity ent in lEntities)
            {
                LogCustomManager.WriteLog("AddEntities() - ent.GetType(): " + ent.GetType().Name, true);
                if (ent.GetType().Name == "BlockReference")
                {
                    BlockReference blockRef = ent as BlockReference;
                    if (_viewport.Blocks.Contains(blockRef.BlockName))
                    {
                        // The nested call receives this block's full transformation in place of
                        // the incoming fullTransformation.
                        Transformation transformation = MathUtils.GetFullTransformation(blockRef, _viewport.Entities.ToArray(), _viewport.Blocks, true);
                        GetSurfaces(_viewport.Blocks[blockRef.BlockName].Entities.ToList(), ref lOutEntities, transformation);
                    }
                    if (sFirstBlockName == null)
                    {
                        sFirstBlockName = blockRef.BlockName;
                    }
                }
                else
                if (ent.GetType().Name == "Brep")
                {
                    // It seems that brep surfaces are not correctly sewed after being converted
                    Brep brep;
                    brep = ent.Clone() as Brep;
                    if (brep != null)
                    {
                        Entity[] entities = brep.ConvertToSurfaces(0);
                        if (entities != null)
                        {
                            foreach (Entity entity in entities)
                            {
                                Surface subSurface = (Surface)entity;
                                if (!fullTransformation.IsIdentity())
                                {
                                    subSurface.TransformBy(fullTransformation);
                                }
                                lOutEntities.Add(subSurface);
                            }
                        }
                    }
                }
                else
                {
                    if (!fullTransformation.IsIdentity())
                    {
                        ent.TransformBy(fullTransformation);
                    }
                    lOutEntities.Add(ent);
                }
                // Each top-level entity of this call advances the progress counter once and checks
                // for cancellation.
                _iComputedEntities++;
                UpdateProgressBar(true);
            }
            LogCustomManager.WriteLog("AddEntities(): End", true);
            if (sFirstBlockName == null)
            {
                return "Solid#1";
            }
            else
            {
                return sFirstBlockName;
            }
        }

        /// <summary>
        /// Hides the folding-part and extruded-part indexes that the last detection left in
        /// _entitiesManager, and advances progress by their count. Returns that count, which is 0
        /// when both lists are null; sObjectName plays no part.
        /// </summary>
        private int DisableEntitiesFromList(string sObjectName)
        {
            int nbEntToAdd = 0;
            if (_entitiesManager._objectIndexFoldingPartList != null)
            {
                nbEntToAdd = _entitiesManager._objectIndexFoldingPartList.Count;
                foreach (int index in _entitiesManager._objectIndexFoldingPartList)
                {
                    _entitiesManager.Entities[index].IsVisible = false;
                }
            }

            if (_entitiesManager._objectIndexExtrudedPartList != null)
            {
                nbEntToAdd += _entitiesManager._objectIndexExtrudedPartList.Count;
                foreach (int index in _entitiesManager._objectIndexExtrudedPartList)
                {
                    _entitiesManager.Entities[index].IsVisible = false;
                }
            }
            _iComputedEntities += nbEntToAdd;
            UpdateProgressBar(false);
            return nbEntToAdd;
        }

        #region WorkCompleted
        /// <summary>
        /// Reports the progress of the computed entities and checks for cancellation.
        /// </summary>
        /// <param name="bInit"></param>
        private void UpdateProgressBar(bool bInit)
        {
            UpdateProgress(_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker);
            if (UserMode.BatchModeIsRunning && (!bInit))
            {
                // Batch progress is a whole percentage, for example 30 of 120 gives 25. It is
                // skipped during initialization reports.
                BatchMode.UpdateCurrentBlockProgression((int)(100.0 * (double)_iComputedEntities / (double)_iNbEntities));
            }
            Cancelled(_worker, _doWorkEventArgs);
        }

        /// <summary>
        /// Reports an explicit value against an explicit maximum for phases that are not counted
        /// per entity, and still checks for cancellation.
        /// </summary>
        private void UpdateProgressBar(int iValue, int iMax)
        {
            UpdateProgress(iValue, iMax, _sProgressBarMsg, _worker);
            Cancelled(_worker, _doWorkEventArgs);
        }

        protected override void WorkCompleted(devDept.Eyeshot.Environment viewportLayout)
        {
            // Starts as Success; the error branch below overwrites it.
            _sResult = "Success";
            DesignViewport vp = ProcSurfaceObjectList.SingleViewportLayout as DesignViewport;
            vp.Reset(false);

            Color color;
            if (_entitiesManager.Errors.Count == 0)
            {
                // A positive maximum minimum-border value is written into the settings, applied to
                // the material utilities and saved.
                double dBordMini = ProcSurfaceObjectList.GetMaxBordMini();
                if (dBordMini > 0.0)
                {
                    Settings settings = SettingsManager.ReadSettings(true);
                    if (settings != null)
                    {
                        settings.dBordMini = dBordMini;
                        MaterialUtilities.SetSettings(settings, true);
                        SettingsManager.WriteSettings(settings, true);
                    }
                }
                // The volume check may add an error, which is why the error branch below tests
                // Errors again instead of using else.
                if (SettingsManager.CheckPartVolumeAfterConversion)
                {
                    Display.RedrawAllObjects(EXPORT_TYPE.NOT_EXPORTING, false);
                    CheckObjectConversion();
                }
                else
                {
                    if (!UserMode.BatchModeIsRunning)
                    {
                        Display.RedrawAllObjects(EXPORT_TYPE.NOT_EXPORTING, false);
                    }

                }
                color = Color.FromArgb(128, 0, 255, 0);
            }

            if (_entitiesManager.Errors.Count > 0)
            {
                ProcSurfaceObjectList.ProcSurfObj.Clear();
                // A part whose errors include the no-selected-surface warning is marked Skipped in
                // semi-transparent orange. Any other failure is Failed in fainter red, and in both
                // cases the processed objects are cleared.
                if (_entitiesManager.Errors.Contains(ErrorInfo.WarningPartWithoutAnySelectedSurface))
                {
                    _sResult = "Skipped";
                    color = Color.FromArgb(128, 255, 165, 0);
                }
                else
                {
                    _sResult = "Failed";
                    color = Color.FromArgb(64, 255, 0, 0);
                }

                // Clones of every working entity are drawn in the status color so the failing part
                // is visible.
                foreach (CustomEntity ent in _entitiesManager.Entities)
                {
                    vp.Entities.Add(ent.GetSurface().Clone() as Entity, color);
                }
            }


            if (UserMode.BatchModeIsRunning)
            {
                BatchMode.UpdateConvertInfosForCurrentPart(_sResult, _entitiesManager.Errors, _entitiesManager.Warnings);
                if (_entitiesManager.Errors.Count > 0)
                {
                    // The current part is reported to batch mode only when it ended with errors.
                    BatchMode.ReportCurrentPart();
                }
            }

            // Restores the value DoWork replaced and clears the in-progress flag so another import
            // can start.
            _settings.iCota_startFace = _iCotaStartFace;
            UserMode.Import3D_InProgress = false;

            _iComputedEntities = 0;
        }

        /// <summary>
        /// Change color of modified entity
        /// </summary>
        /// <param name="processedColor"></param>
        private void MarkProcessedObject(System.Drawing.Color processedColor)
        {
            List<Block> lBlocksHelper = new List<Block>();
            List<string> lBlocksNames = new List<string>();

            for (int i = 0; i < _viewport.Entities.Count(); i++)
            {
                if (_viewport.Entities[i].Selected)
                {
                    if (_viewport.Entities[i].GetType().Name == "BlockReference")
                    {
                        BlockReference blockRef = _viewport.Entities[i] as BlockReference;
                        Entity[] ents = _viewport.Entities.Explode(blockRef, true, false);
                        foreach (Entity ent in ents)
                        {
                            ent.ColorMethod = colorMethodType.byLayer;
                            ent.Color = processedColor;
                        }
                        Block block = new Block(blockRef.BlockName);
                        block.Entities.AddRange(ents);
                        lBlocksHelper.Add(block);
                        lBlocksNames.Add(blockRef.BlockName);
                    }
                    else
                    {
                        _viewport.Entities[i].ColorMethod = colorMethodType.byLayer;
                        _viewport.Entities[i].Color = processedColor;
                    }
                }
            }

            Transformation transfo = new Transformation();
            transfo.Identity();

            // Replace the current unfoldable block with tagged block
            for (int i = 0; i < lBlocksNames.Count(); i++)
            {
                _viewport.Blocks.Remove(lBlocksNames[i]);
                _viewport.Blocks.Add(lBlocksHelper[i]);
                _viewport.Entities.Add(new BlockReference(transfo, lBlocksNames[i]));
            }
        }

        /// <summary>
        /// Change color of modified entity
        /// </summary>
        /// <param name="processedColor"></param>
        private void MarkProcessedObject(System.Drawing.Color processedColor, bool bResetColorOfUnselectedEntities)
        {
            List<Block> lBlocksHelper = new List<Block>();
            List<string> lBlocksNames = new List<string>();

            for (int i = 0; i < _viewport.Entities.Count(); i++)
            {
                Color color = (_viewport.Entities[i].Selected) ? processedColor :
                               (bResetColorOfUnselectedEntities) ? Color.LightCyan : _viewport.Entities[i].Color;
                if (_viewport.Entities[i].GetType().Name == "BlockReference")
                {
                    BlockReference blockRef = _viewport.Entities[i] as BlockReference;

                    Entity[] ents = _viewport.Entities.Explode(blockRef, true, false);

                    foreach (Entity ent in ents)
                    {
                        ent.ColorMethod = colorMethodType.byLayer;
                        ent.Color = color;
                    }
                    Block block = new Block(blockRef.BlockName);
                    block.Entities.AddRange(ents);
                    lBlocksHelper.Add(block);
                    lBlocksNames.Add(blockRef.BlockName);
                }
                else
                {
                    _viewport.Entities[i].ColorMethod = colorMethodType.byLayer;
                    _viewport.Entities[i].Color = color;
                }
            }

            Transformation transfo = new Transformation();
            transfo.Identity();

            // Replace the current unfoldable block with tagged block
            for (int i = 0; i < lBlocksNames.Count(); i++)
            {
                _viewport.Blocks.Remove(lBlocksNames[i]);
                _viewport.Blocks.Add(lBlocksHelper[i]);
                _viewport.Entities.Add(new BlockReference(transfo, lBlocksNames[i]));
            }
        }
        #endregion
        #endregion //Methods
    }
}
