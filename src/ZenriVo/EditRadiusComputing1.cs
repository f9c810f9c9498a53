/*
 * Background work unit that applies the values of a list of EditRadius entries to the
 * ProcSurfaceObjects with matching names that are folding objects. A first pass looks for at least
 * one real change and returns without touching anything if there is none. A second pass writes
 * ModifiedRadius and advances the progress bar once per entry, then records a SETRADIUS action.
 * Progress and cancellation go through the WorkUnit base via UpdateProgressBar.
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
using System.Globalization;
using UnfoldFileFormat;
using UnfoldSettings;
using System.ComponentModel;

namespace ZenriVo
{
    class EditRadiusComputing1 : WorkUnit
    {
        #region Private
        BackgroundWorker _worker;
        DoWorkEventArgs _doWorkEventArgs;
        List<ZenriVo.EditRadius> _parameters;
        private int _iNbEntities;
        private int _iComputedEntities;
        private string _sProgressBarMsg;
        private double _dTolerance;
        #endregion

        /// <summary>
        /// With a null list the fields keep their defaults, and DoWork skips all processing.
        /// </summary>
        public EditRadiusComputing1(List<EditRadius> parameters)
        {
            if (parameters != null)
            {
                this._parameters = parameters;
                this._iNbEntities = parameters.Count();
                this._iComputedEntities = 0;
                this._sProgressBarMsg = "";
                this._dTolerance = UserMode._dTolerance;
            }
        }

        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            this._worker = worker;
            this._doWorkEventArgs = doWorkEventArgs;
            // The message is set before the first report, which shows 0 of _iNbEntities.
            this._sProgressBarMsg = RalnefenUnfoldResources.LocalizationResources.Converting;
            this.UpdateProgressBar();

            bool radiiModified = false;
            if (this._parameters != null)
            {
                int iPSOIndex;
                ProcSurfaceObject pso;
                double dValue;
                NumberStyles style = NumberStyles.Float;
                IFormatProvider culture = CultureInfo.InvariantCulture;
                double tolerance = UserMode._dTolerance;

                //Check if radii has been modified before applying modifications
                if (!radiiModified)
                {
                    foreach (EditRadius value in _parameters)
                    {
                        iPSOIndex = ProcSurfaceObjectList.getProcSurfObjIndex(value.SRadiusName);
                        if (iPSOIndex > -1)
                        {
                            pso = ProcSurfaceObjectList.ProcSurfObj[iPSOIndex];
                            if (pso.FoldingObject)
                            {
                                // Assigning SRadiusValue runs EditRadius.CheckRadius again, which
                                // rebuilds that entry's suggestion list on this worker thread.
                                value.SRadiusValue = value.SRadiusValue.Replace(",", ".");
                                double.TryParse(value.SRadiusValue, style, culture, out dValue);
                                // A value counts as a change only if it is at least 0.01 and
                                // differs from the current radius by more than 0.005. For example,
                                // radius 2.00 with text "2,004" gives a difference of 0.004, so it
                                // is not a change. Unparseable text gives 0 and is ignored.
                                if (dValue >= 0.01 && (Math.Abs(dValue - pso.Radius) > 0.005))
                                {
                                    radiiModified = true;
                                    break;
                                }
                            }
                        }
                    }
                    // Returning here also skips the progress updates and the undo entry.
                    if (!radiiModified) return;
                }

                //Update the ProcSurfaceObject values
                foreach (EditRadius value in _parameters)
                {
                    iPSOIndex = ProcSurfaceObjectList.getProcSurfObjIndex(value.SRadiusName);
                    if (iPSOIndex > -1)
                    {
                        pso = ProcSurfaceObjectList.ProcSurfObj[iPSOIndex];
                        if (pso.FoldingObject)
                        {
                            value.SRadiusValue = value.SRadiusValue.Replace(",", ".");
                            double.TryParse(value.SRadiusValue, style, culture, out dValue);
                            if (dValue >= 0.01 && (Math.Abs(dValue - pso.Radius) > 0.005))
                            {
                                pso.ModifiedRadius = dValue;
                            }
                        }
                    }
                    // The counter advances for every entry, matched or not, so the last report
                    // reaches _iNbEntities of _iNbEntities.
                    ++this._iComputedEntities;
                    this.UpdateProgressBar();
                }
                //Add the selection to the undo list
                ProcSurfaceObjectList.AddObjectToActionsList(ProcSurfaceObjectList.ProcSurfObj.Last(), ActionType.SETRADIUS);
            }
        }


        #region Tools
        /// <summary>
        /// Reports the stored counters and then passes the worker and its event args to Cancelled
        /// after each report.
        /// </summary>
        private void UpdateProgressBar()
        {
            this.UpdateProgress(this._iComputedEntities, this._iNbEntities, this._sProgressBarMsg, this._worker);
            this.Cancelled(this._worker, this._doWorkEventArgs);
        }

        private void UpdateProgressBar(int iValue, int iMax)
        {
            this.UpdateProgress(iValue, iMax, this._sProgressBarMsg, this._worker);
            this.Cancelled(this._worker, this._doWorkEventArgs);
        }
        #endregion
    }
}
