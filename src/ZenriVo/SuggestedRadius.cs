/*
 * One row of the radius suggestions built by EditRadius.CheckRadius: the radius and VE as
 * preformatted text, plus a flag for passing the minimum-border test. Rows built from a large
 * typed value carry "-" as their VE text.
 */
using System.Windows.Forms;


namespace ZenriVo
{
    public class SuggestedRadius
    {
        private string _sSuggestedRadius;
        private string _sSuggestedVe;
        private bool _bMinBorderIsOk;

        public SuggestedRadius(string sSuggestedRadius, string sSuggestedVe)
        {
            this._sSuggestedRadius = sSuggestedRadius;
            this._sSuggestedVe = sSuggestedVe;
            // Starts false, and CheckRadius sets it to true only for settings rows whose _dMF is
            // below the object's minimum border.
            this._bMinBorderIsOk = false;
        }

        public string SSuggestedRadius
        {
            get { return this._sSuggestedRadius; }
            set { this._sSuggestedRadius = value; }
        }

        public string SSuggestedVe
        {
            get { return this._sSuggestedVe; }
            set { this._sSuggestedVe = value; }
        }

        public bool BMinBorderIsOk
        {
            get { return this._bMinBorderIsOk; }
            set { this._bMinBorderIsOk = value; }
        }

    }
}
