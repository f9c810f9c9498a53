/*
 * Runs a delete tool on a DesignViewport: the mouse position decides what a left click will
 * remove. MouseMove picks the surface under the cursor, stores its parent block name and asks
 * ProcSurfaceObjectList for a nearby hole; it highlights that hole with two orange faces, or
 * selects the whole object family when there is no hole. MouseDown then acts on the stored name
 * and hole: it removes only the hole if one is set, otherwise it deletes the object tree, and it
 * records the matching action. The constructor turns the selection colour red, and Dispose
 * restores it and clears the highlight and the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using System.Windows.Forms;

using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Graphics;

using UnfoldFileFormat;

namespace ZenriVo
{
    public class DeleteMode
    {
        #region Members
        private DesignViewport _viewport;
        /// <summary>
        /// Set by MouseMove and read by MouseDown; the two fields carry the hovered target from
        /// move to click.
        /// </summary>
        private string sCurrentObjectName;
        /// <summary>
        /// Filled by reference in the nearest-hole lookup; when non-null, a click removes only this
        /// hole, not the whole object.
        /// </summary>
        private ICurve CurrentHole = null;
        private devDept.Eyeshot.Environment.SelectedItem _selectedItem;
        private Color _previousSelectionColor;
        #endregion

        #region Constructors
        public DeleteMode(DesignViewport viewPort)
        {
            _viewport = viewPort;
            sCurrentObjectName = null;
            CurrentHole = null;

            // The old colour is kept so Dispose can restore it after red has marked the items that
            // will be deleted.
            _previousSelectionColor = viewPort.SelectionColor;
            _viewport.SelectionColor = Color.Red;
        }
        #endregion

        #region Properties
        #endregion

        #region Public Methods
        public int MouseDown(MouseEventArgs e, bool bMultipleSelection)
        {
            int iRes = 0;
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Clicks on the viewport toolbar are ignored, so using the toolbar deletes
                // nothing.
                if (!_viewport.ActiveViewport.ToolBar.Contains(e.Location))
                {
					if ( CurrentHole != null && sCurrentObjectName!=null )
					{
						// The refresh and the Modify action are recorded only when RemoveHole
						// reports success.
						if ( ProcSurfaceObjectList.RemoveHole(sCurrentObjectName, CurrentHole) )
                        {
                            ProcSurfaceObjectList.RefreshAndDrawObjects(false);
                            ProcSurfaceObjectList.AddObjectToActionsList(sCurrentObjectName, ActionType.Modify);
                        }
        
					}
					else if (sCurrentObjectName!=null)
					{
                        // No hole is targeted, so the whole tree of the hovered object is deleted
                        // and logged as Delete.
                        ProcSurfaceObjectList.deleteTree(sCurrentObjectName);

                        ProcSurfaceObjectList.RefreshAndDrawObjects(false);
                        ProcSurfaceObjectList.AddObjectToActionsList(sCurrentObjectName, ActionType.Delete);
					}
                    // The highlight is cleared after a left click outside the toolbar, whether or
                    // not anything was removed.
                    _viewport.ResetLayer("temporary_highlight");
                }
            }

            return iRes;
        }
        public int MouseMove(MouseEventArgs e)
        {
            int iRes = 0;

            if (e != null)
            {
                if (!_viewport.ActiveViewport.ToolBar.Contains(e.Location))
                {
                    _selectedItem = UnfoldFileFormat.ObjectSelection.GetItemUnderMouseCursor(_viewport, e.Location, true);
                    if (_selectedItem != null)
                    {
                        if (_selectedItem.Item != null)
                        {
                            if (_selectedItem.Parents != null)
                            {
                                if (_selectedItem.Parents.Count > 0)
                                {
                                    Point3D pMouse = null;
                                    Surface oSelectedSurface = null;
                                    // Only surfaces set pMouse; for any other entity pMouse stays
                                    // null, and the stored name and hole from the last move are
                                    // kept.
                                    oSelectedSurface = _selectedItem.Item as Surface;
                                    if (oSelectedSurface != null)
                                    {
                                        if (oSelectedSurface is PlanarSurface)
                                        {
                                            // On a planar surface the cursor is projected onto
                                            // that surface's plane, so the hole search uses a
                                            // point that lies on the face.
                                            _viewport.ScreenToPlane(e.Location, (oSelectedSurface as PlanarSurface).Plane, out pMouse);
                                        }
                                        else
                                        {
                                            pMouse = _viewport.ScreenToWorld(e.Location);
                                        }
                                    }

                                    if (pMouse != null)
                                    {
                                        sCurrentObjectName = _selectedItem.Parents.First().BlockName;

                                        // Looks for a hole of this object near the mouse point,
                                        // with 5 passed as the search distance; the result comes
                                        // back through CurrentHole.
                                        ProcSurfaceObjectList.getProcSurfObjectByEntityNearestHole(sCurrentObjectName, pMouse, 5, ref CurrentHole);

										if (CurrentHole!=null && sCurrentObjectName!=null){
                                            Vector3D vDir = ProcSurfaceObjectList.getProcSurfObjDepthDirection(sCurrentObjectName);
                                            _viewport.ResetLayer("temporary_highlight");

                                            PlanarSurface ps = UnfoldFileFormat.CustomLib3D.CreatePlanarSurface(CurrentHole, null);//used proc_surf_object lenght as plane depth
                                            // The first face is moved 0.05·vDir back and the clone
                                            // then 1.05·vDir forward, so they end at −0.05·vDir
                                            // and +1.0·vDir from the hole; with vDir (0,0,10) that
                                            // is z −0.5 and z +10.
                                            ps.Translate(-0.05 * vDir);
										    Surface modifiedCopy = new NoZFightPlanarSurface( ps );
                                            // Not selectable, so the highlight faces are not
                                            // picked as items in later selection.
                                            modifiedCopy.Selectable = false;
                                            _viewport.Entities.Add(modifiedCopy, "temporary_highlight", Color.Orange);

                                            ps = ps.Clone() as PlanarSurface;
                                            ps.Translate(vDir * (1.0 + 0.05));
										    modifiedCopy = new NoZFightPlanarSurface( ps );
                                            modifiedCopy.Selectable = false;
                                            _viewport.Entities.Add(modifiedCopy, "temporary_highlight", Color.Orange);


										    // refresh the viewport
										    _viewport.Invalidate();

                                        }
                                        else if (sCurrentObjectName!=null)
                                        {
                                            _viewport.ResetLayer("temporary_highlight");
                                            
                                            // With no hole near the cursor, every object in the
                                            // hovered object's family is shown selected in red,
                                            // marking what a click will delete.
                                            List<string> lRefNo = ProcSurfaceObjectList.GetFamily(sCurrentObjectName);

                                            UnfoldFileFormat.Display.SelectObjects(lRefNo, false);
                                            

                                            // refresh the viewport
										    _viewport.Invalidate();                                        
                                        }
                                        else
                                        {
                                            // Reached only when the parent block has a null name.
                                            _viewport.ResetLayer("temporary_highlight");
                                            // refresh the viewport
                                            _viewport.Invalidate();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return iRes;
        }
		/// <summary>
		/// Close this mode and reset viewport.
		/// </summary>
        public void Dispose()
        {
            // The colour is restored first, then the highlight layer is removed and the selection
            // is cleared through an empty list.
            _viewport.SelectionColor = _previousSelectionColor;
            Reset();
            UnfoldFileFormat.Display.SelectObjects(new List<string> { }, true); // unselect all
        }
        public void Reset()
        {
            if (_viewport.Layers.Contains("temporary_highlight"))
            {
                // The layer is removed rather than emptied; ResetLayer in MouseMove is used to
                // recreate and refill it.
                _viewport.Layers.Remove("temporary_highlight");
            }
            _viewport.Invalidate();
        }
        #endregion
        #region Private Methods
        #endregion
    }
}
