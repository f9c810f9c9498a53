using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

namespace UnfoldFileFormat
{
    /// <summary>
    /// State shared by the three tabs: the file shown in each, unsaved changes, units, layer names and viewport helpers.
    /// </summary>
    public static class ViewportManager
    {
        #region Fields

        /// <summary>Main layer of the viewports.</summary>
        public static string _sMainLayerName = "0";

        /// <summary>Layer of the welding parts (object selection).</summary>
        public static string _sWeldingLayerName = "Welding";

        /// <summary>Layer of the external contour of the flat pattern.</summary>
        public static string _sExtContourName = "Contour";

        private static readonly List<string> _lLayerNames = new List<string> { "BuildingLines", "UnfoldingForm", "Fold", "Contour", "OtherVE", "VE" };

        #endregion

        #region Properties

        /// <summary>File of the design tab (.luf).</summary>
        public static ViewportFileName _viewportDesign_FileName { get; set; } = new ViewportFileName();

        /// <summary>File of the 3D import tab.</summary>
        public static ViewportFileName _viewportImport3D_FileName { get; set; } = new ViewportFileName();

        /// <summary>File of the unfold tab (.dxf).</summary>
        public static ViewportFileName _viewportUnfold_FileName { get; set; } = new ViewportFileName();

        /// <summary>True when the part has unsaved changes.</summary>
        public static bool BSceneChanges { get; set; }

        /// <summary>Units of the models.</summary>
        public static linearUnitsType Units { get; set; } = linearUnitsType.Millimeters;

        /// <summary>Box of the selection in the object selection tab.</summary>
        public static CustomBoundingBox _BoundingBox { get; set; }

        /// <summary>Object selection: show only the selected entity.</summary>
        public static bool DisplaySelectedEntityOnly { get; set; }

        /// <summary>Object selection: show only the selected product.</summary>
        public static bool DisplaySelectedProductOnly { get; set; }

        /// <summary>Quantity read with a 2D file for the design part.</summary>
        public static int QuantityFromDesignViewport { get; set; } = 1;

        /// <summary>True while a viewport is busy (IsWorking).</summary>
        public static bool Working { get; private set; }

        #endregion

        #region Methods

        /// <summary>Runs a work unit on the viewport in the background.</summary>
        public static void StartWork(Model viewport, WorkUnit workUnit)
        {
            viewport.StartWork(workUnit);
        }

        /// <summary>True when a four-views drawing is made for the current part: the part comes from a 3D import.</summary>
        public static bool Process4viewsModeOnCurrentPart()
        {
            return ProcSurfaceObjectList.ProcSurfObj.Any(o => o.CreationMode == jobProcType.eImport3D);
        }

        /// <summary>Names of the layers of the flat pattern: building lines, unfolding form, fold, contour, other VE, VE.</summary>
        public static List<string> GetLayerNames()
        {
            return new List<string>(_lLayerNames);
        }

        /// <summary>Adds the main layer and the flat-pattern layers to the viewport.</summary>
        public static void InitLayers(Model viewport)
        {
            foreach (string sName in new[] { _sMainLayerName }.Concat(_lLayerNames))
            {
                if (!viewport.Layers.Contains(sName))
                {
                    viewport.Layers.Add(sName);
                }
            }
        }

        /// <summary>Removes every block but the root block of the viewport, and the entities drawn with them.</summary>
        public static void ClearBlocks(Model viewport)
        {
            viewport.Entities.Clear();
            viewport.Blocks.RemoveAll(b => b != viewport.RootBlock);
        }

        /// <summary>Removes entity from block sBlockName and from the entities of the viewport.</summary>
        public static void RemoveInViewport(Brep entity, string sBlockName, Model viewport)
        {
            if (sBlockName != null && viewport.Blocks.Contains(sBlockName))
            {
                viewport.Blocks[sBlockName].Entities.Remove(entity);
            }
            viewport.Entities.Remove(entity);
            viewport.Invalidate();
        }

        /// <summary>Shows the wait cursor on the viewport while bWorking.</summary>
        public static void IsWorking(Model viewport, bool bWorking)
        {
            Working = bWorking;
            viewport.Cursor = bWorking ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>Regenerates the entities of the viewport and fits the view to them.</summary>
        public static void RenderFeatures(Model viewport)
        {
            viewport.Entities.Regen();
            viewport.ZoomFit();
            viewport.Invalidate();
        }

        #endregion
    }

    /// <summary>
    /// Name of the file shown in one tab.
    /// </summary>
    public class ViewportFileName
    {
        #region Properties

        /// <summary>Full path of the file.</summary>
        public string FullFileName { get; set; }

        /// <summary>True when the part is saved in FullFileName.</summary>
        public bool FileSaved { get; set; }

        /// <summary>File name with extension, without directory.</summary>
        public string ShortFileName
        {
            get { return FullFileName == null ? null : Path.GetFileName(FullFileName); }
        }

        /// <summary>Title shown by the host (short name, with a star when not saved).</summary>
        public string DisplayName { get; private set; }

        #endregion

        #region Methods

        /// <summary>Sets the file; bSaved: the part is saved in it; bDisplay: the title is updated.</summary>
        public void SetViewportFileName(string sFileName, bool bSaved = false, bool bDisplay = true)
        {
            FullFileName = sFileName;
            FileSaved = bSaved;
            if (bDisplay)
            {
                UpdateDisplay();
            }
        }

        /// <summary>Forgets the file.</summary>
        public void Reset()
        {
            FullFileName = null;
            FileSaved = false;
            UpdateDisplay();
        }

        /// <summary>Recomputes the title shown by the host.</summary>
        public void UpdateDisplay()
        {
            DisplayName = FullFileName == null ? "" : ShortFileName + (FileSaved && !ViewportManager.BSceneChanges ? "" : " *");
        }

        /// <summary>Directory of the file (the current directory when none).</summary>
        public string GetDirectory()
        {
            return FullFileName == null ? Directory.GetCurrentDirectory() : Path.GetDirectoryName(Path.GetFullPath(FullFileName));
        }

        /// <summary>Directory for the logs and exports of the file: the file's directory, or its "XD" subdirectory when bSubDirectory.</summary>
        public string GetXDDirectory(bool bSubDirectory)
        {
            return bSubDirectory ? Path.Combine(GetDirectory(), "XD") : GetDirectory();
        }

        /// <summary>File name without directory and extension.</summary>
        public string GetFilenameWithoutDirectoryAndExtension()
        {
            return FullFileName == null ? null : Path.GetFileNameWithoutExtension(FullFileName);
        }

        /// <summary>Full path without extension.</summary>
        public string GetFullFilenameWithoutExtension()
        {
            return FullFileName == null ? null : Path.Combine(GetDirectory(), GetFilenameWithoutDirectoryAndExtension());
        }

        /// <summary>Full path of the part chosen in the 3D file (ObjectSelection.CurrentAliasName) beside the file, without extension.</summary>
        public string GetFullCurrentAliasNameWithoutExtension()
        {
            string sAlias = ObjectSelection.CurrentAliasName;
            return string.IsNullOrEmpty(sAlias) ? GetFullFilenameWithoutExtension() : Path.Combine(GetDirectory(), Path.GetFileNameWithoutExtension(sAlias));
        }

        /// <summary>The file, its four-views file ("_4v_" prefix), the full path without extension and the part name.</summary>
        public void GetFullFileNames(out string sFile, out string sFourViewsFile, out string sFullNameWithoutExtension, out string sPartName)
        {
            sFile = FullFileName;
            sPartName = GetFilenameWithoutDirectoryAndExtension();
            sFullNameWithoutExtension = GetFullFilenameWithoutExtension();
            sFourViewsFile = FullFileName == null ? null : Path.Combine(GetDirectory(), "_4v_" + ShortFileName);
        }

        #endregion
    }
}
