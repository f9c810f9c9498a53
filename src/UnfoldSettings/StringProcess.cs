using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnfoldSettings
{
    /// <summary>
    /// String helpers working in the invariant culture.
    /// </summary>
    public static class StringProcess
    {
        #region Numbers

        /// <summary>A number as text with a '.' decimal separator.</summary>
        public static string GetString(double dValue)
        {
            return dValue.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>A number read from text ('.' or ',' as decimal separator); 0 when it is not a number.</summary>
        public static double GetDouble(string sValue)
        {
            double.TryParse((sValue ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double dValue);
            return dValue;
        }

        /// <summary>An integer read from text; 0 when it is not an integer.</summary>
        public static int GetInteger(string sValue)
        {
            int.TryParse((sValue ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int iValue);
            return iValue;
        }

        #endregion

        #region Splitting

        /// <summary>The trimmed, non-empty fields of sValue separated by cSeparator.</summary>
        public static List<string> Parse(string sValue, char cSeparator)
        {
            return (sValue ?? "").Split(cSeparator).Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        /// <summary>All the fields of sValue separated by cSeparator, as they are.</summary>
        public static List<string> GetData(string sValue, char cSeparator)
        {
            return (sValue ?? "").Split(cSeparator).ToList();
        }

        #endregion

        #region Names

        /// <summary>A block name without its "#n" copy suffix.</summary>
        public static string GetBase(string sName)
        {
            int iHash = sName?.LastIndexOf('#') ?? -1;
            return iHash > 0 && int.TryParse(sName.Substring(iHash + 1), out _) ? sName.Substring(0, iHash) : sName;
        }

        /// <summary>sFileName with the extension sExtension (".mes").</summary>
        public static string ChangeFileNameExtension(string sFileName, string sExtension)
        {
            return Path.ChangeExtension(sFileName, sExtension);
        }

        /// <summary>sFileName with the characters a file name cannot hold replaced by '_'.</summary>
        public static string CleanFileName(string sFileName)
        {
            return string.Concat(sFileName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        }

        /// <summary>The folder of a file path.</summary>
        public static string GetFolder(string sFileName)
        {
            return Path.GetDirectoryName(sFileName);
        }

        #endregion
    }
}
