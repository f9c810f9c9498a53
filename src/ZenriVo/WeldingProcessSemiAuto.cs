/*
 * Background work unit that finds welding candidates for one reference face selection. It scans
 * every block of the model, and each other part holding exactly one Brep is wrapped in a
 * WeldingfaceSelection. Every face of the reference solid is paired with every face of that solid,
 * and only pairs that produce welding curves are kept in _lwop. Progress is reported as a
 * percentage of blocks visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Translators;
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot.Entities;
using System.Windows.Forms;
using UnfoldFileFormat;
using UnfoldSettings;
using System.ComponentModel;

namespace ZenriVo
{
    class WeldingProcessSemiAuto : WorkUnit
    {
        #region Private
        BackgroundWorker _worker;
        DoWorkEventArgs _doWorkEventArgs;
        private string _sProgressBarMsg;
        private Model _viewport;
        private WeldingfaceSelection _wfsRef;
        #endregion

        /// <summary>
        /// Stays null until DoWork runs with a non-null viewport and selection. It then holds the
        /// pairs found, to be read after the work completes.
        /// </summary>
        public List<WeldingObjectsPair> _lwop;

        public WeldingProcessSemiAuto(Model viewport, WeldingfaceSelection wfsRef)
        {
            this._sProgressBarMsg = RalnefenUnfoldResources.LocalizationResources.Welding_SemiAuto;
            this._viewport = viewport;
            this._wfsRef = wfsRef;
            _lwop = null;
        }

        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            if (this._viewport != null && this._wfsRef != null)
            {
                this._worker = worker;
                this._doWorkEventArgs = doWorkEventArgs;
                this._lwop = new List<WeldingObjectsPair>();

                // Blocks with the same base name as the reference block belong to the same part
                // and are skipped by the test below.
                string sPartBaseName = StringProcess.GetBase(_wfsRef._parent.BlockName);
                string sBlockName, sBlockNameBase;
                int iInd = 0;
                BlockReference brTemp;
                WeldingfaceSelection wfsTemp;
                WeldingObjectsPair wofTemp;
                foreach (Block block in this._viewport.Blocks)
                {
                    // The percentage uses integer division and is reported before the block is
                    // handled. For example, block index 3 of 8 reports 37, so the last block
                    // reports below 100.
                    this.UpdateProgressBar((iInd * 100 / this._viewport.Blocks.Count), 100);
                    sBlockName = block.Name;
                    sBlockNameBase = StringProcess.GetBase(sBlockName);

                    // Only blocks with exactly one entity, whose runtime type is named "Brep", are
                    // considered.
                    if (block.Entities.Count == 1 && (block.Entities[0].GetType().Name == "Brep") && sPartBaseName != sBlockNameBase)
                    {
                        // A block without a matching BlockReference in the model's entities is
                        // skipped.
                        brTemp = MathUtils.GetBlockReference(block.Name, this._viewport.Entities.ToList(), this._viewport.Blocks, block.Entities[0].EntityData as string);
                        if (brTemp != null)
                        {
                            wfsTemp = new WeldingfaceSelection(block.Entities[0] as Brep,
                                                                brTemp,
                                                                 -1);
                            for (int selIndPart1 = 0; selIndPart1 < _wfsRef._solid.Faces.Count(); selIndPart1++)
                            {
                                // The shared _wfsRef and wfsTemp objects are passed to every pair,
                                // and only _iFace changes between calls. After the loops
                                // _wfsRef._iFace keeps its last face index. A solid with m faces
                                // against one with n faces builds m × n pairs.
                                _wfsRef._iFace = selIndPart1;
                                for (int selIndPart2 = 0; selIndPart2 < wfsTemp._solid.Faces.Count(); selIndPart2++)
                                {
                                    wfsTemp._iFace = selIndPart2;
                                    wofTemp = new WeldingObjectsPair(_wfsRef, wfsTemp, this._viewport, WeldingCreationType.SEMIAUTO);
                                    if (wofTemp.WeldingCurves.Count > 0)
                                    {
                                        this._lwop.Add(wofTemp);
                                    }
                                }
                            }
                        }
                    }
                    ++iInd;
                }
            }
        }

        private void UpdateProgressBar(int iValue, int iMax)
        {
            this.UpdateProgress(iValue, iMax, this._sProgressBarMsg, this._worker);
            this.Cancelled(this._worker, this._doWorkEventArgs);
        }
    }
}
