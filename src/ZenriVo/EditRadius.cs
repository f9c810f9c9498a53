/*
 * Wraps one named radius and its text value for editing and validation. Every assignment to
 * SRadiusValue triggers CheckRadius, which normalises the text, parses it, and sets BAvailable
 * when the value matches a setting in SettingsManager. It then rebuilds LSuggestedRadius and picks
 * SelectedSuggestedRadius, taking into account the minimum border of the ProcSurfaceObject with
 * the same name. Each setter raises PropertyChanged through OnPropertychanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Forms;
using UnfoldSettings;
using UnfoldFileFormat;
using Common;


namespace ZenriVo
{
    public class EditRadius : INotifyPropertyChanged
    {
        private string _sRadiusName;
        private string _sRadiusValue;
        private bool _bAvailable;
        private List<ZenriVo.SuggestedRadius> _lSuggestedRadius;
        private SuggestedRadius _SelectedSuggestedRadius;


        public EditRadius(string sRadiusName, string sRadiusValue)
        {
            // The list and the name must be set before SRadiusValue, because its setter calls
            // CheckRadius, which clears this list and looks up the object by _sRadiusName.
            this._lSuggestedRadius = new List<SuggestedRadius>();
            this._sRadiusName = sRadiusName;
            this.SRadiusValue = sRadiusValue;
        }

        public string SRadiusName
        {
            get
            {
                return this._sRadiusName;
            }
            set
            {
                this._sRadiusName = value;
                this.OnPropertychanged("SRadiusName");
            }
        }

        public string SRadiusValue
        {
            get
            {
                return this._sRadiusValue;
            }
            set
            {
                // CheckRadius may rewrite _sRadiusValue (commas to dots), so the notification is
                // raised only after it runs.
                this._sRadiusValue = value;
                this.CheckRadius();
                this.OnPropertychanged("SRadiusValue");
            }
        }

        public bool BAvailable
        {
            get
            {
                return this._bAvailable;
            }
            set
            {
                this._bAvailable = value;
                this.OnPropertychanged("BAvailable");
            }
        }

        public List<ZenriVo.SuggestedRadius> LSuggestedRadius
        {
            get
            {
                return this._lSuggestedRadius;
            }
            set
            {
                this._lSuggestedRadius = value;
                this.OnPropertychanged("LSuggestedRadius");
            }
        }

        public SuggestedRadius SelectedSuggestedRadius
        {
            get
            {
                return _SelectedSuggestedRadius;
            }
            set
            {
                _SelectedSuggestedRadius = value;
                OnPropertychanged("SelectedSuggestedRadius");
            }
        }

        /// <summary>
        /// Any change to the text rebuilds the whole suggestion list from the current settings, so
        /// the suggestions always follow the last value assigned.
        /// </summary>
        private void CheckRadius()
        {
            bool bRadiusFound = false;
            Settings settings = SettingsManager._settings;
            List<VELineSettings> lVESettings = SettingsManager.GetVESettings(false, settings.Ep, true);
            // Accepts a comma decimal separator. For example, "2,5" becomes "2.5" before parsing
            // with the invariant culture.
            this._sRadiusValue = this._sRadiusValue.Replace(",", ".");
            double dValue = 0;
            // On a failed parse TryParse leaves dValue at 0, and the rest of the method then
            // treats the value as 0.
            double.TryParse(this._sRadiusValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue);
            for (int ind = 0; ind < lVESettings.Count(); ind++)
            {
                // A setting matches when its _dIR is within 0.099 of the value. For example, 1.95
                // matches _dIR 2.00 (difference 0.05), while 1.90 does not (difference 0.10).
                if (Math.Abs(lVESettings[ind]._dIR - dValue) < 0.099)
                {
                    bRadiusFound = true;
                    break;
                }
            }

            this.BAvailable = bRadiusFound;
            // This large default stands in when no object with this name exists. Entries then pass
            // the border test unless their _dMF is at least this large.
            double dBordMini = 10000000;
            int iProcSurfaceObjIndex = ProcSurfaceObjectList.getProcSurfObjIndex(this._sRadiusName);
            if (iProcSurfaceObjIndex > -1)
            {
                ProcSurfaceObject pso = ProcSurfaceObjectList.ProcSurfObj[iProcSurfaceObjIndex];
                dBordMini = MathUtils.GetMinBorder(pso);
            }

            this._lSuggestedRadius.Clear();
            // Values above ten times Ep skip the settings table. With Ep 2 and value 25, the list
            // holds a single row "25.00" / "-", and that row is selected.
            if (dValue > 10 * settings.Ep)
            {
                SuggestedRadius sr = new SuggestedRadius(string.Format(CultureInfo.InvariantCulture, "{0:0.00}", dValue), "-");
                this.LSuggestedRadius.Add(sr);
                this.SelectedSuggestedRadius = sr;
            }
            else
            {
                if (lVESettings.Count() > 0)
                {
                    double value = 1000000;
                    double diff;
                    int bestPairIndex = 0;
                    SuggestedRadius pair;
                    SuggestedRadius bestPair = null;
                    // Every setting is listed. Only rows with _dMF below the border are flagged,
                    // and among them the one closest to the value is chosen. For example, with
                    // value 1.6 and flagged rows at 1.5 and 2.0, the 1.5 row wins (difference
                    // 0.1).
                    for (int ind = 0; ind < lVESettings.Count(); ind++)
                    {
                        diff = (Math.Abs(lVESettings[ind]._dIR - dValue));
                        pair = new SuggestedRadius(string.Format(CultureInfo.InvariantCulture, "{0:0.00}", lVESettings[ind]._dIR),
                                                                  string.Format(CultureInfo.InvariantCulture, "{0:0.00}", lVESettings[ind]._dVE));
                        if (lVESettings[ind]._dMF < dBordMini)
                        {
                            pair.BMinBorderIsOk = true;
                            if (diff < value)
                            {
                                value = diff;
                                bestPairIndex = ind;
                                bestPair = pair;
                            }
                        }
                        _lSuggestedRadius.Add(pair);
                    }
                    
                    // If no row passed the border test, bestPairIndex is still 0, so the first
                    // setting is the one checked here.
                    if (lVESettings[bestPairIndex]._dMF > dBordMini)
                    {
                        if (UserMode.EDesignMode == ModeType.DESIGN)
                        {
                            // Appends this name to the design viewport's warning text, separated
                            // by ", ", creating the text if it is empty.
                            if (string.IsNullOrEmpty(((DesignViewport)ProcSurfaceObjectList.SingleViewportLayout).EditMode.WarningBordMini))
                            {
                                ((DesignViewport)ProcSurfaceObjectList.SingleViewportLayout).EditMode.WarningBordMini = this._sRadiusName;
                            }
                            else
                            {
                                ((DesignViewport)ProcSurfaceObjectList.SingleViewportLayout).EditMode.WarningBordMini += ", " + this._sRadiusName;
                            }
                        }
                    }

                    // Falls back to the first listed row when no row passed the border test.
                    this.SelectedSuggestedRadius = (bestPair == null ? this._lSuggestedRadius[0] : bestPair);

                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;


        private void OnPropertychanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }
        #endregion
    }


}
