using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using devDept.Eyeshot;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Reads the length unit a STEP file declares, from the text of its LENGTH_UNIT entities.
    /// </summary>
    public static class CustomReadSTEP
    {
        #region Fields

        private static readonly Regex _rRecord = new Regex(@"#(\d+)\s*=\s*(.*?);\s*(?=#\d+\s*=|ENDSEC)", RegexOptions.Singleline);

        private static readonly Regex _rReference = new Regex(@"#(\d+)");

        #endregion

        #region Properties

        /// <summary>Unit of the last STEP file read; Unitless when it declares none.</summary>
        public static linearUnitsType _StepFileUnits { get; private set; } = linearUnitsType.Unitless;

        #endregion

        #region Methods

        /// <summary>
        /// Reads the length unit of the file: the LENGTH_UNIT listed by the GLOBAL_UNIT_ASSIGNED_CONTEXT, else the first
        /// conversion-based one (inch, foot, mile), else the first SI one (MILLI, CENTI, KILO or no prefix of METRE).
        /// </summary>
        public static void GetUnitFromSTEPFile(string sFileName)
        {
            Dictionary<string, string> records = new Dictionary<string, string>();
            foreach (Match m in _rRecord.Matches(File.ReadAllText(sFileName)))
            {
                records[m.Groups[1].Value] = Regex.Replace(m.Groups[2].Value, @"\s+", "").ToUpperInvariant();
            }
            List<string> lLengthUnits = records.Values.Where(r => r.Contains("LENGTH_UNIT")).ToList();
            string sContext = records.Values.FirstOrDefault(r => r.Contains("GLOBAL_UNIT_ASSIGNED_CONTEXT"));
            string sUnit = null;
            if (sContext != null)
            {
                sUnit = _rReference.Matches(sContext).Cast<Match>().Select(m => records.TryGetValue(m.Groups[1].Value, out string r) ? r : null)
                    .FirstOrDefault(r => r != null && r.Contains("LENGTH_UNIT"));
            }
            sUnit = sUnit ?? lLengthUnits.FirstOrDefault(r => r.Contains("CONVERSION_BASED_UNIT")) ?? lLengthUnits.FirstOrDefault();
            _StepFileUnits = sUnit == null ? linearUnitsType.Unitless : ToUnits(sUnit);
        }

        private static linearUnitsType ToUnits(string sRecord)
        {
            Match conversion = Regex.Match(sRecord, @"CONVERSION_BASED_UNIT\('([^']*)'");
            if (conversion.Success)
            {
                switch (conversion.Groups[1].Value)
                {
                    case "INCH": return linearUnitsType.Inches;
                    case "FOOT": return linearUnitsType.Feet;
                    case "MILE": return linearUnitsType.Miles;
                    default: return linearUnitsType.Unitless;
                }
            }
            Match si = Regex.Match(sRecord, @"SI_UNIT\(([^,]*),\.METRE\.\)");
            if (!si.Success)
            {
                return linearUnitsType.Unitless;
            }
            switch (si.Groups[1].Value)
            {
                case ".MILLI.": return linearUnitsType.Millimeters;
                case ".CENTI.": return linearUnitsType.Centimeters;
                case ".KILO.": return linearUnitsType.Kilometers;
                case "$": return linearUnitsType.Meters;
                default: return linearUnitsType.Unitless;
            }
        }

        #endregion
    }
}
