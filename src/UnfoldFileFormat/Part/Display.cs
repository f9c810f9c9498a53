using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Colours, selection and redrawing of the part in the design viewport.
    /// </summary>
    public static class Display
    {
        #region Fields

        private static Color _cDefaultColor = Color.LightCyan;

        #endregion

        #region Methods

        /// <summary>Regenerates and redraws every object; an export type other than NOT_EXPORTING/NONE/STANDARD first resets colours and selection.</summary>
        public static void RedrawAllObjects(EXPORT_TYPE eExport = EXPORT_TYPE.NOT_EXPORTING, bool bZoomFit = false)
        {
            if (eExport != EXPORT_TYPE.NOT_EXPORTING && eExport != EXPORT_TYPE.NONE && eExport != EXPORT_TYPE.STANDARD)
            {
                foreach (ProcSurfaceObject obj in ProcSurfaceObjectList.ProcSurfObj)
                {
                    obj.Color = _cDefaultColor;
                }
                SelectObjects(new List<string>(), true);
            }
            ProcSurfaceObjectList.RefreshGeometry(false);
            if (bZoomFit)
            {
                ProcSurfaceObjectList.SingleViewportLayout?.ZoomFit();
            }
        }

        /// <summary>Draws the objects waiting in the drawing list (bZoomFit: then fits the view).</summary>
        public static void DrawObjects(bool bZoomFit)
        {
            ProcSurfaceObjectList.RefreshAndDrawObjects(false);
            if (bZoomFit)
            {
                ProcSurfaceObjectList.SingleViewportLayout?.ZoomFit();
            }
        }

        /// <summary>Sets the colour of object sName ("" or null: all objects); bInvalidate repaints the viewport.</summary>
        public static void SetColor(string sName, Color color, bool bInvalidate)
        {
            foreach (ProcSurfaceObject obj in ProcSurfaceObjectList.ProcSurfObj.Where(o => string.IsNullOrEmpty(sName) || o.ObjectName == sName))
            {
                obj.Color = color;
                foreach (Entity entity in Entities(obj.ObjectName))
                {
                    entity.Color = color;
                }
            }
            if (bInvalidate)
            {
                ProcSurfaceObjectList.SingleViewportLayout?.Invalidate();
            }
        }

        /// <summary>Sets the colour of one face of object sName.</summary>
        public static void SetColor(Surface surface, string sName, Color color, bool bInvalidate)
        {
            if (surface == null)
            {
                return;
            }
            surface.ColorMethod = colorMethodType.byEntity;
            surface.Color = color;
            if (bInvalidate)
            {
                ProcSurfaceObjectList.SingleViewportLayout?.Invalidate();
            }
        }

        /// <summary>Colour method of the objects' references (byParent: the faces take the colour of their reference).</summary>
        public static void InitColorMethod(colorMethodType eMethod, Color color)
        {
            _cDefaultColor = color;
            Model vp = ProcSurfaceObjectList.SingleViewportLayout;
            if (vp == null)
            {
                return;
            }
            foreach (BlockReference br in vp.Entities.OfType<BlockReference>().Where(b => ProcSurfaceObjectList.getProcSurfObjIndex(b.BlockName) > -1))
            {
                br.ColorMethod = colorMethodType.byEntity;
                br.Color = color;
                foreach (Entity entity in Entities(br.BlockName))
                {
                    entity.ColorMethod = eMethod == colorMethodType.byParent ? colorMethodType.byParent : colorMethodType.byEntity;
                }
            }
            vp.Invalidate();
        }

        /// <summary>Same with the default colour (light cyan).</summary>
        public static void InitColorMethod(colorMethodType eMethod)
        {
            InitColorMethod(eMethod, Color.LightCyan);
        }

        /// <summary>Selects object sName ("" selects none); bUnselectOthers clears the other selections.</summary>
        public static void SelectObject(string sName, bool bUnselectOthers)
        {
            SelectObjects(string.IsNullOrEmpty(sName) ? new List<string>() : new List<string> { sName }, bUnselectOthers);
        }

        /// <summary>Selects the objects named; bUnselectOthers clears the other selections.</summary>
        public static void SelectObjects(List<string> lNames, bool bUnselectOthers)
        {
            Model vp = ProcSurfaceObjectList.SingleViewportLayout;
            if (vp == null)
            {
                return;
            }
            foreach (BlockReference br in vp.Entities.OfType<BlockReference>())
            {
                if (lNames.Contains(br.BlockName))
                {
                    br.Selected = true;
                }
                else if (bUnselectOthers)
                {
                    br.Selected = false;
                }
            }
            vp.Invalidate();
        }

        private static IEnumerable<Entity> Entities(string sName)
        {
            Model vp = ProcSurfaceObjectList.SingleViewportLayout;
            if (vp != null && sName != null && vp.Blocks.Contains(sName))
            {
                return vp.Blocks[sName].Entities;
            }
            return new List<Entity>();
        }

        #endregion
    }
}
