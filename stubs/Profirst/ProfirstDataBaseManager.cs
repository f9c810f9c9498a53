// Plain stand-in for the PROfirst CAM database (namespace ProfirstDataBaseManager), written from its callers.
using System.Collections.Generic;
using System.Linq;

namespace ProfirstDataBaseManager
{
    #region Types

    /// <summary>
    /// Products of the PROfirst template table asked for by name.
    /// </summary>
    public enum PRODUCT_NAME
    {
        /// <summary>Tube.</summary>
        TUBE,
        /// <summary>Tube, second template.</summary>
        TUBE1,
        /// <summary>Tube, third template.</summary>
        TUBE2
    }

    /// <summary>
    /// A row of the product template table: its id and its designation (id 1 is the sheet-metal product).
    /// </summary>
    public class ProductTemplateEntry
    {
        /// <summary>Row of template iId named sDesignation.</summary>
        public ProductTemplateEntry(int iId, string sDesignation)
        {
            IdProductTemplate = iId;
            Designation = sDesignation;
        }

        /// <summary>Id of the template.</summary>
        public int IdProductTemplate { get; }

        /// <summary>Name of the template.</summary>
        public string Designation { get; }
    }

    #endregion

    #region Look-ups

    /// <summary>
    /// Look-ups in the product template table.
    /// </summary>
    public static class GetInfos
    {
        /// <summary>The table: sheet metal first, then the tube templates.</summary>
        private static readonly List<ProductTemplateEntry> Templates = new List<ProductTemplateEntry>
        {
            new ProductTemplateEntry(1, "SHEET_METAL"),
            new ProductTemplateEntry(2, PRODUCT_NAME.TUBE.ToString()),
            new ProductTemplateEntry(3, PRODUCT_NAME.TUBE1.ToString()),
            new ProductTemplateEntry(4, PRODUCT_NAME.TUBE2.ToString())
        };

        /// <summary>Id of the template of product eName; -1 when the table has none.</summary>
        public static int GetIDProductTemplate(PRODUCT_NAME eName)
        {
            ProductTemplateEntry entry = Templates.FirstOrDefault(t => t.Designation == eName.ToString());
            return entry != null ? entry.IdProductTemplate : -1;
        }
    }

    #endregion
}
