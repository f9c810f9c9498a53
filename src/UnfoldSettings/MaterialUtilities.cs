using System;
using System.Collections.Generic;
using Common.RegistryManager;

namespace UnfoldSettings
{
    /// <summary>
    /// Materials and the bend allowance rule: material of the settings, K-factor of a bend.
    /// </summary>
    public static class MaterialUtilities
    {
        #region Fields

        /// <summary>Material families; Settings.iMaterialType is an index of this list.</summary>
        public static readonly List<string> Materials = new List<string> { "Steel", "Stainless steel", "Aluminium", "Galvanized steel", "Copper", "Brass" };

        #endregion

        #region Methods

        /// <summary>
        /// K-factor of a bend (neutral fibre at dRadius + K x dThickness) by the DIN 6935 rule, the same for every
        /// material of the list: K = (0.65 + 0.5 log10(r/t)) / 2 for r/t up to 5 (r/t taken at least 0.1), 0.5 above.
        /// </summary>
        public static double ComputeKFactor(int iMaterialType, double dThickness, double dRadius)
        {
            if (dThickness <= 0)
            {
                return 0.5;
            }
            double dRatio = Math.Max(dRadius / dThickness, 0.1);
            return dRatio > 5 ? 0.5 : (0.65 + 0.5 * Math.Log10(dRatio)) / 2.0;
        }

        /// <summary>
        /// Completes the material values of settings: the material name from iMaterialType when it is empty, the
        /// inner radius (the thickness) when it is not set, and the bend relief notch (width = thickness,
        /// depth = thickness + inner radius) when it is not set or, with isDefault, always.
        /// </summary>
        public static void SetSettings(Settings settings, bool isDefault = false)
        {
            if (string.IsNullOrEmpty(settings.sMaterialName) && settings.iMaterialType >= 0 && settings.iMaterialType < Materials.Count)
            {
                settings.sMaterialName = Materials[settings.iMaterialType];
            }
            if (settings.dInteriorRadius <= 0)
            {
                settings.dInteriorRadius = settings.Ep;
            }
            if (isDefault || settings.dNotchWidth <= 0 || settings.dNotchDepth <= 0)
            {
                settings.dNotchWidth = settings.Ep;
                settings.dNotchDepth = settings.Ep + settings.dInteriorRadius;
            }
        }

        /// <summary>
        /// Sets the material name and grade of the current settings (the family follows the name when it is one of
        /// the list).
        /// </summary>
        public static void SetMaterialType(string sMaterialName, string sMaterialType)
        {
            Settings settings = SettingsManager._settings;
            settings.sMaterialName = sMaterialName ?? "";
            settings.sMaterialType = sMaterialType ?? "";
            int iIndex = Materials.FindIndex(s => string.Equals(s, settings.sMaterialName, StringComparison.OrdinalIgnoreCase));
            if (iIndex >= 0)
            {
                settings.iMaterialType = iIndex;
            }
        }

        /// <summary>
        /// Sets the material family and grade of the current settings from a quotation row.
        /// </summary>
        public static void UpdateMaterialSettings(int iMaterialBase, string sToneName)
        {
            Settings settings = SettingsManager._settings;
            settings.iMaterialType = iMaterialBase;
            settings.sMaterialName = iMaterialBase >= 0 && iMaterialBase < Materials.Count ? Materials[iMaterialBase] : "";
            settings.sMaterialType = sToneName ?? "";
        }

        /// <summary>
        /// Counts one more unfolded part of the current material (registry parameter MaterialQuantities\name grade).
        /// </summary>
        public static void UpdateQuantityOfParamMat()
        {
            Settings settings = SettingsManager._settings;
            string sName = (settings.sMaterialName + " " + settings.sMaterialType).Trim().Replace('\\', '/');
            if (sName.Length == 0)
            {
                return;
            }
            string sParameter = @"MaterialQuantities\" + sName;
            int iCount = StringProcess.GetInteger(RegistryMgr.GetParameter(sParameter, "0"));
            RegistryMgr.SaveParameter(sParameter, (iCount + 1).ToString());
        }

        #endregion
    }
}
