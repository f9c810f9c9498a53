/*
 * Gathers surface entities from the Eyeshot scene as a background work unit, then works out a
 * sheet thickness from them. DoWork stores the worker and event args so that progress reports can
 * reach them, then runs Process, which fills _lSceneSurfaces and returns the selected block name.
 * It then runs DetectSheetThickness, which reads and replaces that same list. GetSurfaces flattens
 * nested block references into transformed CustomEntity objects, and it shares the progress
 * counters with Process.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using log4net;
using RalnefenUnfoldResources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using UnfoldFileFormat;
using UnfoldSettings;


namespace ZenriVo
{
    public class GetSceneSurfaces : WorkUnit
    {
        private double _dDisplayTolerance;
        private Model _viewport;
        private int _iComputedEntities;
        private int _iNbEntities;
        private string _sProgressBarMsg;
        private BackgroundWorker _worker;
        private DoWorkEventArgs _doWorkEventArgs;
        private static readonly ILog log = LogManager.GetLogger(typeof(GetSceneVertices));


        public List<CustomEntity> _lSceneSurfaces;
        public double _dSheetThickness;

        public string _sSelectedBlockName;//nom du bloc sélectionné




        public GetSceneSurfaces(Model viewport)
        {
            _viewport = viewport;
            _iComputedEntities = 0;
            // Stays -1 until Process or GetSurfaces sets it to the number of items being counted
            // for progress.
            _iNbEntities = -1;
            _sProgressBarMsg = "";
            _dDisplayTolerance = 0.1d;
            _lSceneSurfaces = new List<CustomEntity>();
            // Zero means no thickness has been found yet, and DetectSheetThickness also treats
            // zero as a failed detection.
            _dSheetThickness = 0;
        }

        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            _worker = worker;
            _doWorkEventArgs = doWorkEventArgs;

            // Process must run first, because DetectSheetThickness measures the surfaces that
            // Process collects.
            _sSelectedBlockName = Process();
            _dSheetThickness = DetectSheetThickness();
        }

        private string Process()
        {
            string sSelectedBlockName = null;
            HashSet<string> hAddedBlockNames = new HashSet<string>();
            LogCustomManager.WriteLog("Process(): Start", true);
            double dMajorTolerance = UserMode._dTolerance;

            _sProgressBarMsg = LocalizationResources.Loading;
            _iComputedEntities = 0;
            _iNbEntities = _viewport.Entities.Count;
            UpdateProgress(_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker, false);

            if (ObjectSelection.GetLastSelectedItems().Count > 0)
            {
                foreach (devDept.Eyeshot.Environment.SelectedItem selItem in ObjectSelection.GetLastSelectedItems())
                {
                    if (selItem.Item != null)
                    {
                        BlockReference blockRef = null;
                        // The exact type name must match, so a type derived from BlockReference
                        // falls through to the parent lookup instead.
                        if (selItem.Item.GetType().Name == "BlockReference")
                        {
                            blockRef = selItem.Item as BlockReference;
                        }
                        else if (selItem.Parents != null && selItem.Parents.Count > 0)
                        {
                            // The Count check above keeps First from throwing on an empty Parents
                            // list, so a nested item resolves to its first listed parent block.
                            blockRef = selItem.Parents.First<BlockReference>();
                        }
                        if (blockRef != null)
                        {
                            // Each selected block overwrites this value, so the method returns the
                            // name of the last selected block it finds.
                            sSelectedBlockName = blockRef.BlockName;
                            PartStatistics pStat = UnfoldFileFormat.AI.AIManager.GetStats(sSelectedBlockName, true);
                            // HashSet.Add returns false for a name already seen, so a block
                            // selected several times contributes its surfaces only once.
                            if (pStat != null && hAddedBlockNames.Add(sSelectedBlockName))
                            {
                                _lSceneSurfaces.AddRange(pStat.GetTransformedEntities(sSelectedBlockName, _viewport));
                            }
                        }
                    }
                    // The counter advances for every selected item, including items with a null
                    // Item or no block reference.
                    _iComputedEntities++;
                    UpdateProgress(_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker, false);
                }
            }
            else
            {
                // With nothing selected, the surfaces of every AIManager entry that has statistics
                // are added, and the method returns null.
                for (int i = 0; i < UnfoldFileFormat.AI.AIManager.Entries.Count; i++)
                {
                    PartStatistics pStat = UnfoldFileFormat.AI.AIManager.Entries.ElementAt(i).Value.GetStats(true);
                    if (pStat != null)
                    {
                        _lSceneSurfaces.AddRange(pStat.GetTransformedEntities(pStat._sName, _viewport));
                    }
                    _iComputedEntities++;
                    UpdateProgress(_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker, false);
                }
            }
            LogCustomManager.WriteLog("GetObjects() - _viewport.Entities: " + _viewport.Entities.Count(), true);
            return sSelectedBlockName;
        }

        /// <summary>
        /// Recursively flattens entities into CustomEntity surfaces. A block reference whose
        /// definition exists recurses into that definition's entities, a Brep is split into its
        /// surfaces, and any other entity is wrapped as it is. The result is the first block name
        /// met at this level, or "Solid#1" when there is none. Each call, including each nested
        /// one, resets the progress counters to its own entity count.
        /// </summary>
        private string GetSurfaces(List<Entity> lEntities, ref List<CustomEntity> lOutEntities, Transformation fullTransformation)
        {
            double dMajorTolerance = UserMode._dTolerance;

            string sName = null;

            LogCustomManager.WriteLog("AddEntities(): Start", true);

            string sProcessMessage = LocalizationResources.Loading;

            _iComputedEntities = 0;
            _iNbEntities = lEntities.Count;
            UpdateProgress(_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker, false);


            foreach (Entity ent in lEntities)
            {
                LogCustomManager.WriteLog("AddEntities() - ent.GetType(): " + ent.GetType().Name, true);

                if (ent.GetType().Name == "BlockReference")
                {
                    BlockReference tmpBlock = ent as BlockReference;
                    if (_viewport.Blocks.Contains(tmpBlock.BlockName))
                    {
                        // The nested call receives this block's full transformation computed
                        // against the viewport's root entities, not a product with the
                        // fullTransformation passed in.
                        Transformation newFullTransformation = tmpBlock.GetFullTransformation(_viewport.Entities.ToArray(), _viewport.Blocks, true);
                        GetSurfaces(_viewport.Blocks[tmpBlock.BlockName].Entities.ToList<Entity>(), ref lOutEntities, newFullTransformation);
                    }
                    if (sName == null)
                    {
                        sName = tmpBlock.BlockName;
                    }
                }
                else if (ent.GetType().Name == "Brep")
                {
                    Brep tmpBrep = ent.Clone() as Brep;
                    if (tmpBrep != null)
                    {
                        // The null-conditional operator means a Brep whose conversion returns null
                        // adds nothing.
                        List<CustomEntity> tmpCEnts = tmpBrep.ConvertToSurfaces()?.Select(s => new CustomEntity(s, false, false, true, true)).ToList();
                        if (tmpCEnts != null)
                        {
                            foreach (CustomEntity tmpCE in tmpCEnts)
                            {
                                // An identity transform is skipped because applying it would not
                                // move the entity.
                                if (!fullTransformation.IsIdentity())
                                {
                                    tmpCE.TransformBy(fullTransformation);
                                }
                                lOutEntities.Add(tmpCE);
                            }
                        }
                    }
                }
                else
                {
                    CustomEntity cEnt = new CustomEntity(ent, false, false, true, true);
                    if (cEnt != null)
                    {
                        if (!fullTransformation.IsIdentity())
                        {
                            cEnt.TransformBy(fullTransformation);
                        }
                        lOutEntities.Add(cEnt);
                    }
                }

                _iComputedEntities++;
                UpdateProgress(_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker, false);
            }

            LogCustomManager.WriteLog("AddEntities(): End", true);
            if (sName == null)
            {
                // This name is used when no block reference appears directly in lEntities.
                return "Solid#1";
            }
            return sName;
        }

        /// <summary>
        /// Get sheet thickness.
        /// </summary>
        private double DetectSheetThickness()
        {
            _dSheetThickness = 0;
            int iCompteurEntityPair = 0;
            int iCompteurEntityImpair = 0;
            bool bIsCylindricSurfacePresent = false;

            if (_lSceneSurfaces != null)
            {
                // The surfaces are handed over with a fixed tolerance of 0.1, and this constructor
                // call never returns null.
                GeometryUtils geomUtils = new GeometryUtils(_lSceneSurfaces, 0.1, ProcessType.Epaisseur);
                if (geomUtils != null)
                {
                    geomUtils.AdvancedAutoRepair(geomUtils._dDefaultWeld);
                    // After repair, the public list holds the repaired entities rather than the
                    // ones Process collected.
                    _lSceneSurfaces = geomUtils.Entities;
                    geomUtils.DetectSheetThickness(ref _dSheetThickness, ref iCompteurEntityPair, ref iCompteurEntityImpair, ref bIsCylindricSurfacePresent, (CustomBoundingBox)null);
                }
            }

            // A result of 0 (nothing detected) or, for example, 600 falls back to the configured
            // thickness Ep. A result of exactly 500 is kept.
            if (_dSheetThickness == 0 || _dSheetThickness > 500)
            {
                _dSheetThickness = SettingsManager._settings.Ep;
            }
            return _dSheetThickness;
        }
    }
}
