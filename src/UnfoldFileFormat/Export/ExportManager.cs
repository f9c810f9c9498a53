using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using UnfoldFileFormat.AI;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Writes the list of the detected parts of the import tab as CSV, XML or quotation (.qlu) file, and the welding
    /// lines of the quotation file.
    /// CSV: a header line, then one line per part: Group;Name;Block;Quantity;Thickness;Length;Model;Type;Welding;Information
    /// (';' separated, invariant numbers, Group = 1-based index of the part's list).
    /// XML: &lt;PartsList File="3D file"&gt;&lt;Group Index="1"&gt;&lt;Part Name=".." Block=".." Quantity=".." .../&gt;...
    /// QLU: for each 3D file a group of lines: the 3D file, then the "key:value" lines of each part
    /// (PartDetection.AddInfos) and the welding lines; groups are separated by an empty line, lines starting with '#'
    /// are comments (as in the .qlf file QuotationMode reads).
    /// </summary>
    public static class ExportManager
    {
        #region Fields

        private const string CSV_HEADER = "Group;Name;Block;Quantity;Thickness;Length;Model;Type;Welding;Information";

        private const string WELDING_KEY = "Welding";

        #endregion

        #region Methods

        /// <summary>Writes the parts of the lists as a ';' separated file.</summary>
        public static void ExportToCSV(string sFileName, List<List<PartDetectionTreeItem>> llpdti)
        {
            List<string> lLines = new List<string> { CSV_HEADER };
            for (int i = 0; i < llpdti.Count; i++)
            {
                foreach (PartDetectionTreeItem item in llpdti[i])
                {
                    lLines.Add(string.Join(";", new[]
                    {
                        (i + 1).ToString(CultureInfo.InvariantCulture), Clean(item.AliasName), Clean(item.PartName),
                        item.Quantity.ToString(CultureInfo.InvariantCulture), Number(item.Thickness), Number(item.ProductLength),
                        Clean(item.SelectedModel?.Designation), Clean(item.SelectedType?.Type),
                        item.WeldingCount.ToString(CultureInfo.InvariantCulture), Clean(item.SheetInformations)
                    }));
                }
            }
            File.WriteAllLines(sFileName, lLines, Encoding.UTF8);
        }

        /// <summary>Writes the parts of the lists as an XML document.</summary>
        public static void ExportToXML(string sFileName, List<List<PartDetectionTreeItem>> llpdti)
        {
            XElement root = new XElement("PartsList", new XAttribute("File", ViewportManager._viewportImport3D_FileName.FullFileName ?? ""));
            for (int i = 0; i < llpdti.Count; i++)
            {
                root.Add(new XElement("Group", new XAttribute("Index", i + 1),
                    llpdti[i].Select(item => new XElement("Part",
                        new XAttribute("Name", item.AliasName ?? ""),
                        new XAttribute("Block", item.PartName ?? ""),
                        new XAttribute("Quantity", item.Quantity),
                        new XAttribute("Thickness", Number(item.Thickness)),
                        new XAttribute("Length", Number(item.ProductLength)),
                        new XAttribute("Model", item.SelectedModel?.Designation ?? ""),
                        new XAttribute("Type", item.SelectedType?.Type ?? ""),
                        new XAttribute("Welding", item.WeldingCount),
                        new XAttribute("Information", item.SheetInformations ?? "")))));
            }
            new XDocument(root).Save(sFileName);
        }

        /// <summary>Writes the parts of the lists as the quotation group of the imported 3D file, with its welds.</summary>
        public static void ExportToQLU(string sFileName, List<List<PartDetectionTreeItem>> llpdti)
        {
            List<string> lGroup = new List<string> { ViewportManager._viewportImport3D_FileName.FullFileName ?? "" };
            foreach (PartDetectionTreeItem item in llpdti.SelectMany(l => l))
            {
                lGroup.AddRange(PartDetection.AddInfos(item, null));
            }
            lGroup.AddRange(AddWeldingInfos());
            WriteQLU(sFileName, new List<List<string>> { lGroup });
        }

        /// <summary>Writes the groups of lines of a quotation file (one group per 3D file, an empty line between groups).</summary>
        public static void WriteQLU(string sFileName, List<List<string>> llsGroups)
        {
            List<string> lLines = new List<string> { "# Ralnefen Unfold quotation file" };
            foreach (List<string> lGroup in llsGroups)
            {
                lLines.AddRange(lGroup);
                lLines.Add("");
            }
            File.WriteAllLines(sFileName, lLines, Encoding.Default);
        }

        /// <summary>One "Welding:weld block;welded length" line per weld of the imported model.</summary>
        public static List<string> AddWeldingInfos()
        {
            return AIManager.Welding.Select(w => WELDING_KEY + ":" + w.GetWeldingBlockName() + ";" +
                                                  Number(w.WeldingCurves.Sum(c => c.Length()))).ToList();
        }

        private static string Number(double dValue)
        {
            return System.Math.Round(dValue, 3).ToString(CultureInfo.InvariantCulture);
        }

        private static string Clean(string sValue)
        {
            return (sValue ?? "").Replace(';', ',');
        }

        #endregion
    }
}
