/*
 * Runs one background edit pass over the entities currently selected in the model. DoWork runs on
 * the worker thread and calls Process. Process collects the selection and wraps it in a
 * GeometryUtils instance. Depending on the editing type, it then explodes the selection into
 * surfaces or objects, auto-repairs it, or joins its surfaces. Every progress report also checks
 * for cancellation. WorkCompleted then moves the blocks built by GeometryUtils into the viewport
 * in place of the selected ones and refreshes the selection window. The static _bInProgress flag
 * stays true from the start of DoWork until WorkCompleted.
 */
using Common;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using log4net;
using RalnefenUnfoldResources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using UnfoldFileFormat;
using UnfoldSettings;

namespace ZenriVo
{
    public class EditObjects : WorkUnit
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(EditObjects));

        /// <summary>
        /// Static, so it is shared by all instances. DoWork sets it and WorkCompleted clears it, so
        /// other code can tell whether an edit pass is running.
        /// </summary>
        public static bool _bInProgress = false;

        /// <summary>
        /// Regeneration tolerance passed to GeometryUtils and to Brep.Regen in GetSurfaces. The
        /// constructor fixes it at 0.1.
        /// </summary>
        private double _dDisplayTolerance;
        private EditingType _editingType;
        private EntityLevelType _entityLevelType;

        private Model _viewport;
        private GeometryUtils _entitiesManager;

        /// <summary>
        /// Numerator of entity-based progress, paired with _iNbEntities as the denominator. Process
        /// and GetSurfaces advance it, and WorkCompleted resets it to 0.
        /// </summary>
        public int _iComputedEntities;
        /// <summary>
        /// Stays at -1 until Process runs. Process first sets it to the selection count and then
        /// replaces that with the GeometryUtils entity count.
        /// </summary>
        private int _iNbEntities;

        private string _sProgressBarMsg;

        /// <summary>
        /// The worker and its event args are stored by DoWork so the progress helpers can report to
        /// the worker and check cancellation without taking parameters.
        /// </summary>
        private BackgroundWorker _worker;
        private DoWorkEventArgs _doWorkEventArgs;
        private UCFObjectSelection _UCFObjSel;

        /// <summary>
        /// Stays null until ObjectSelection.GetAllEntities fills it by ref in Process.
        /// </summary>
        private List<CustomEntity> _lSelectedEntities;

        public EditObjects(Model viewport, UCFObjectSelection UCFObjSel, EditingType editingType, EntityLevelType entityLevelType)
        {
            _viewport = viewport;
            _editingType = editingType;
            _entityLevelType = entityLevelType;
            _entitiesManager = null;
            _iComputedEntities = 0;
            _iNbEntities = -1;
            _sProgressBarMsg = "";
            _UCFObjSel = UCFObjSel;
            _dDisplayTolerance = 0.1;

            _lSelectedEntities = null;
        }

        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            _bInProgress = true;

            _worker = worker;
            _doWorkEventArgs = doWorkEventArgs;

            Process();
        }

        /// <summary>
        /// Computation
        /// </summary>
        /// <returns>Return 0 if no error occured</returns>
        private int Process()
        {
            // Process never changes iRes, so it always returns 0. An empty selection is recorded
            // through AddError on the GeometryUtils instance instead.
            int iRes = 0;

            LogCustomManager.WriteLog("GetObjects(): Start");

            _sProgressBarMsg = LocalizationResources.Loading;
            _iComputedEntities = 0;
            // Sets the denominator to 1 before the first report, so that report passes 0 of 1
            // instead of 0 of -1.
            _iNbEntities = 1;

            _sProgressBarMsg = LocalizationResources.Loading;
            _iComputedEntities = 0;
            UpdateProgressBar2(true);
            UpdateProgressBar(1, 100);

            bool bMultipleSelection = false;
            CustomBoundingBox box = default(CustomBoundingBox);
            // GetAllEntities fills the list, the multiple-selection flag and the bounding box by
            // ref. Only the list is used afterwards.
            ObjectSelection.GetAllEntities(null, UserMode._dTolerance, ref _lSelectedEntities, ref bMultipleSelection, ref box);

            _iNbEntities = _lSelectedEntities.Count();
            LogCustomManager.WriteLog("GetObjects() - _viewport.Entities: " + _viewport.Entities.Count());
            UpdateProgressBar(50, 100);

            _entitiesManager = new GeometryUtils(_lSelectedEntities, _dDisplayTolerance);

            UpdateProgressBar(100, 100);

            // An empty selection only records an error. Processing continues with zero entities,
            // so the loops below do no work.
            if (_iNbEntities == 0) _entitiesManager.AddError(ErrorInfo.ErrorObjectSelectionEmpty);

            LogCustomManager.WriteLog("GetObjects() - _entities.Count: " + _entitiesManager.Entities.Count);

            foreach (CustomEntity ent in _entitiesManager.Entities)
            {
                ent.IsVisible = true;
            }
            // The bound is reset to the entity count held by GeometryUtils, which can differ from
            // the raw selection count. The explode loop runs against this value.
            _iNbEntities = _entitiesManager.Entities.Count;

            _sProgressBarMsg = LocalizationResources.Converting;
            _iComputedEntities = 0;
            UpdateProgressBar(1, 100);

            if (_editingType == EditingType.eSurfaces)
            {
                // At triangle level a single call explodes the whole selection. Any other level
                // goes through the chunked loop below.
                if (_entityLevelType == EntityLevelType.eTriangles) _entitiesManager.ExplodeSelectionInSurfaces();
                else
                {
                    bool bCancel = false;
                    // UpdateMainBlock is called once before the loop starts.
                    _entitiesManager.UpdateMainBlock();
                    List<int> lIndexes = new List<int>();
                    // Each ExplodeSelectionInObjects call returns how many entities it handled,
                    // and that count is added to the counter. The loop ends once the total reaches
                    // _iNbEntities or the callee sets bCancel. lIndexes is passed by ref, so its
                    // contents carry over from one call to the next.
                    while (_iComputedEntities < _iNbEntities && !bCancel)
                    {
                        _iComputedEntities += _entitiesManager.ExplodeSelectionInObjects(_entityLevelType, ref bCancel, ref lIndexes);
                        // Passing true skips the batch-mode percentage update but still reports
                        // progress and checks cancellation after each chunk.
                        UpdateProgressBar2(true);
                    }
                }
            }
            else if (_editingType == EditingType.eFix)
            {
                // Auto-repair uses the default weld distance held by GeometryUtils. The extra
                // repair runs only when the development options contain that specific key.
                _entitiesManager.AdvancedAutoRepair(_entitiesManager._dDefaultWeld);
                if (SettingsManager.DevelopmentOptions.Contains("Overcam2020A")) _entitiesManager.Repair3DModellingWithoutFoldAndChamfer();
                // Writes and opens the repair counters; this is done only in the fix branch.
                DisplayEditLog();
            }
            else _entitiesManager.JoinSurfaces();

            return iRes;
        }

        public void UpdateProgressBar2(bool bInit)
        {
            UpdateProgress(_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker);
            // Batch progress is updated only when bInit is false, as a percentage: for example, 30
            // of 120 entities gives (int)(100.0 * 30 / 120) = 25.
            if (UserMode.BatchModeIsRunning && !bInit) BatchMode.UpdateCurrentBlockProgression((int)(100.0 * _iComputedEntities / _iNbEntities));
            // Cancelled runs after every report, so cancellation is checked at each progress
            // point.
            Cancelled(_worker, _doWorkEventArgs);
        }

        /// <summary>
        /// Reports progress on a fixed scale, for phases that have no entity count.
        /// </summary>
        private void UpdateProgressBar(int iValue, int iMax)
        {
            UpdateProgress(iValue, iMax, _sProgressBarMsg, _worker);
            Cancelled(_worker, _doWorkEventArgs);
        }

        /// <summary>
        /// Recursively flattens a list into surfaces. Block references are exploded and recursed
        /// into, Breps are cloned, regenerated and converted to surfaces, and plain Surface objects
        /// are promoted to a more specific type when Promote returns one. The return value of the
        /// recursive call is ignored, so the name comes only from block references at the top
        /// level; without one, the name is "Solid#1".
        /// </summary>
        private string GetSurfaces(List<Entity> lEntities, ref List<Entity> lOutEntities)
        {
            string sName = null;
            LogCustomManager.WriteLog("AddEntities(): Start");
            foreach (Entity ent in lEntities)
            {
                LogCustomManager.WriteLog("AddEntities() - ent.GetType(): " + ent.GetType().Name);
                // Types are matched by exact runtime type name, so a derived type does not take
                // these branches.
                if (ent.GetType().Name == "BlockReference")
                {
                    Entity[] lLocalES = _viewport.Entities.Explode(ent as BlockReference, true);
                    GetSurfaces(lLocalES.ToList<Entity>(), ref lOutEntities);
                    BlockReference br = ent as BlockReference;
                    if (sName  == null) sName = br.BlockName;
                }
                else if (ent.GetType().Name == "Brep")
                {
                    // The Brep is cloned, so Regen and ConvertToSurfaces work on a copy and leave
                    // the entity in the list untouched.
                    Brep actualEnt = ent.Clone() as Brep;
                    if (actualEnt != null)
                    {
                        actualEnt.Regen(_dDisplayTolerance);
                        Entity[] entitiesFound = actualEnt.ConvertToSurfaces();
                        if (entitiesFound != null)
                        {
                            foreach (Entity entity in entitiesFound)
                            {
                                Surface surface = (Surface)entity;
                                // Only objects whose runtime type is exactly Surface are promoted.
                                // Surfaces that already have a specific subtype are kept as they
                                // are.
                                if (surface.GetType().Name.Equals("Surface"))
                                {
                                    Surface newSurf = surface.Promote();
                                    if (newSurf != null) lOutEntities.Add(newSurf);
                                    else lOutEntities.Add(surface);
                                }
                                else lOutEntities.Add(surface);
                            }
                        }
                    }
                }
                else if (ent.GetType().Name.Equals("Surface"))
                {
                    Surface newSurf = (ent as Surface).Promote();
                    if (newSurf != null) lOutEntities.Add(newSurf);
                    else lOutEntities.Add(ent as Surface);
                }
                else
                {
                    // Any other entity is kept, as a clone, only if it is a Surface subtype.
                    // Everything else is dropped.
                    Surface surf = ent as Surface;
                    if (surf != null) lOutEntities.Add(ent.Clone() as Entity);
                }
                // The counter advances once per entity at each recursion level, including each
                // exploded block reference.
                _iComputedEntities++;
                UpdateProgressBar2(true);
            }
            LogCustomManager.WriteLog("AddEntities(): End");

            if (sName == null) return "Solid#1";
            else return sName;
        }

        private void DisplayEditLog()
        {
            // The log is written only when the InLoop registry value under this key is non-empty.
            string sRegistryPath = Path.Combine(@"HKEY_CURRENT_USER\Software\VB and VBA Program Settings\PROFIRST", "CloudEstimate");
            string sInLoop = RegistryManager.RegistryMgr.GetRegistryStrValue(sRegistryPath, "InLoop", "", false);
            if (sInLoop == null || sInLoop == "")
            {
                return;
            }

            string sLogDirectory = ViewportManager._viewportImport3D_FileName.GetXDDirectory(true);
            if (sLogDirectory != null && _entitiesManager != null)
            {
                FileManagement.CheckDirectory(sLogDirectory, true);
                // The file name is appended directly, so the directory returned by GetXDDirectory
                // must already end with a separator.
                string sLogPath = sLogDirectory + "editLog.txt";
                var lineInformation = new List<string>();
                // The '\n' in the header adds a blank line after it, because WriteAllLines also
                // ends each line.
                lineInformation.Add("Ralnefen Unfold - Auto repair" + '\n');
                lineInformation.Add("Join two cylindrical surfaces: " + _entitiesManager._iJoinCylindricalSurf);
                lineInformation.Add("Join two conical surfaces: " + _entitiesManager._iJoinConicalSurf);
                lineInformation.Add("Join two planar surfaces: " + _entitiesManager._iJoinPlanarSurf);
                lineInformation.Add("Contour correction: " + _entitiesManager._iContourCorrected);
                if (SettingsManager.DevelopmentOptions.Contains("Overcam2020A")) lineInformation.Add("Replaced surfaces by offset: " + _entitiesManager._iReplacedSurfByOffset);
                // WriteAllLines replaces any existing editLog.txt.
                File.WriteAllLines(sLogPath, lineInformation);

                using (System.Diagnostics.Process fileprocess = new System.Diagnostics.Process())
                {
                    fileprocess.StartInfo.FileName = sLogPath;

                    fileprocess.StartInfo.Arguments = "";
                    // With UseShellExecute, the text file opens in whatever program the shell
                    // associates with it. Disposing the Process object does not close that
                    // program.
                    fileprocess.StartInfo.UseShellExecute = true;

                    fileprocess.Start();
                }
            }
        }

        /// <summary>
        /// Runs after the background work finishes, and needs Process to have created
        /// _entitiesManager. If GeometryUtils produced a selected block name, the blocks it built
        /// replace any viewport blocks of the same name. The blocks of the last selected items are
        /// then removed. Finally, the main block is added under that name and referenced from the
        /// root block with an identity transform.
        /// </summary>
        protected override void WorkCompleted(devDept.Eyeshot.Environment viewportLayout)
        {
            string sSelectedBlockName = _entitiesManager._sSelectedBlockName;
            Block mainBlock = _entitiesManager._mainBlock;

            // Remove selected objects
            if (sSelectedBlockName != null)
            {
                if (_entitiesManager._lBlocks != null)
                {
                    foreach (Block block in _entitiesManager._lBlocks)
                    {
                        if (_viewport.Blocks.Contains(block.Name)) _viewport.Blocks.Remove(block.Name);
                        _viewport.Blocks.Add(block);
                    }
                }

                // The main block is added only after this removal loop. So when sSelectedBlockName
                // is one of the removed names, the new block takes its place.
                foreach (devDept.Eyeshot.Environment.SelectedItem si in ObjectSelection.GetLastSelectedItems())
                {
                    string sBlockName;
                    // A selected BlockReference gives its own block name. Any other selected item
                    // gives the block name of its first parent.
                    if (si.Item.GetType().Name == "BlockReference") sBlockName = (si.Item as BlockReference).BlockName;
                    else sBlockName = si.Parents.ElementAt(0).BlockName;
                    if (_viewport.Blocks.Contains(sBlockName)) _viewport.Blocks.Remove(sBlockName);
                }

                Transformation t = new Transformation();
                t.Identity();
                BlockReference br = new BlockReference(t, sSelectedBlockName);
                mainBlock.Name = sSelectedBlockName;
                _viewport.Blocks.Add(mainBlock);
                _viewport.RootBlock.Entities.Add(br);
            }

            // Entities are regenerated before the selection window is reinitialised and the
            // viewport redrawn.
            _viewport.Entities.Regen();

            _UCFObjSel.InitObjectSelectionWindow(true);
            _viewport.Invalidate();
            _bInProgress = false;
            _iComputedEntities = 0;
        }
    }
}
