/*
 * Lets the user choose which face of a sheet metal part gets protective film, in one of two ways
 * picked by the viewport's name. In the object-selection viewport, the constructor or Reload
 * copies the current selection and starts a work unit that gathers scene surfaces.
 * SetSceneSurfaces takes those surfaces, picks a default side by bend radius or area, paints the
 * connected surfaces and shows them on their own layer. Otherwise, InitFromDesignViewport decides
 * a ProtectiveFilm value (-1, 0 or 1) for the first processed object, and
 * UpdateProtectiveFilmOnAllParts spreads it to parents and children. SelectCurrentSide handles
 * later picks, and Reset restores layers, selection color, the saved selection and the global
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using devDept.Eyeshot;
using UnfoldFileFormat;
using UnfoldSettings;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Linq;

namespace ZenriVo
{
    public class ProtectiveFilmMode
    {
        /// <summary>
        /// Every layer, cursor, selection and zoom change made by this mode goes through this
        /// viewport.
        /// </summary>
        private Model _viewport;
        /// <summary>
        /// Layer that holds the displayed surfaces; ResetLayer recreates it empty on every display,
        /// reload and reset.
        /// </summary>
        private string _sProtectiveFilmLayerName;

        /// <summary>
        /// Replaced as a whole by SetSceneSurfaces; indices into this list are what
        /// SelectSideFromSurface and the statistics' first surface refer to.
        /// </summary>
        public List<CustomEntity> _lSceneSurfaces;       // Sheet metal part bending surfaces
        /// <summary>
        /// Cleared by Reload and Reset; MouseDown only tests whether it is empty.
        /// </summary>
        public List<CustomEntity> _lSelectedSurfaces;

        /// <summary>
        /// Copy of the object-selection items taken before surface gathering starts, handed back to
        /// ObjectSelection in Reset.
        /// </summary>
        private List<devDept.Eyeshot.Environment.SelectedItem> _lSavedSelectedItems; // Saved selection

        /// <summary>
        /// ResetLayer removes this block on every call, so each relayering starts without it.
        /// </summary>
        private string _sOneSideMainBlockName;   // used to create a temp block/layer during processing

        /// <summary>
        /// Captured once at construction so IsWorking(false) returns to it, not to whatever cursor
        /// was set in between.
        /// </summary>
        private Cursor _defaultCursor;           // Default cursor in _viewport

        /// <summary>
        /// Passed to the connectivity search and used in the generatrix filter of SetSceneSurfaces
        /// (length must exceed twice this value); Reload sets it back to 0, which lets any cylinder
        /// with positive generatrix length pass that filter.
        /// </summary>
        public double _dSheetThickness;
        /// <summary>
        /// Key for the part statistics; while null, SelectSideFromSurface skips the statistics
        /// lookup and update.
        /// </summary>
        public string _sOrigBlockName;

        // Protective Film Mode
        Color _cProtectiveFilmColor;

        // Object Mode
        Color _cObjectSavedColor;

        // Common
        Color _cSelectionSavedColor;

        /// <summary>
        /// Switches the import mode to the one-side verifier and swaps the selection color for the
        /// film color. It then recreates both working layers and branches on the viewport name.
        /// Nothing is initialized when the viewport is null.
        /// </summary>
        public ProtectiveFilmMode(Model viewport)
        {
            if (viewport != null)
            {
                UserMode.EImport3DMode = ModeType.UNFOLD_SETTINGS_3D_VERIFIER_ONESIDE;
                _viewport = viewport;

                _sProtectiveFilmLayerName = "oneside_layer";

                _sOneSideMainBlockName = "OneSideMainBlock";
                _sOrigBlockName = null;
                _defaultCursor = _viewport.Cursor;

                _dSheetThickness = 0;

                _cProtectiveFilmColor = CustomColor._cProtectiveFilmColor;
                _cObjectSavedColor = Color.LightCyan;
                // Saved before the next line overwrites it, so Reset can put the original color
                // back.
                _cSelectionSavedColor = _viewport.SelectionColor; 

                _viewport.SelectionColor = CustomColor._cProtectiveFilmColor;

                // reset display settings
                ResetLayer("measure_tools_layer");
                // Each ResetLayer call also drops the temporary block, so after these two calls
                // both layers exist fresh and empty.
                ResetLayer(_sProtectiveFilmLayerName);

                // Initialize lists of surfaces
                _lSceneSurfaces = new List<CustomEntity>();
                _lSelectedSurfaces = new List<CustomEntity>();

                // If we are in Object Selection Mode, we use the current selection as base for surfaces to process
                if (viewport.Name == "vObjectSelectionViewport")
                {
                    // Surface gathering starts only for exactly one selected item; with no
                    // selection or several items the lists stay empty and no work is started.
                    if (ObjectSelection.GetLastSelectedItems() != null && ObjectSelection.GetLastSelectedItems().Count == 1)
                    {
                        // The wait cursor set here stays until SetSceneSurfaces calls
                        // IsWorking(false).
                        IsWorking(true);

                        // The items go into a new list, so later edits to the selection's own list
                        // do not change what Reset restores.
                        _lSavedSelectedItems = new List<devDept.Eyeshot.Environment.SelectedItem>();
                        foreach (devDept.Eyeshot.Environment.SelectedItem selectedItem in ObjectSelection.GetLastSelectedItems())
                        {
                            _lSavedSelectedItems.Add(selectedItem);
                        }

                        // Create lists of migrated entities
                        GetSceneSurfaces workUnit = new GetSceneSurfaces(_viewport);
                        ViewportManager.StartWork(_viewport, workUnit);
                    }
                }
                else
                {
                    // Outside the object-selection viewport, no surfaces are gathered; the side is
                    // decided at once from the processed objects.
                    InitFromDesignViewport();
                }
            }
        }

        /// <summary>
        /// Acts only when at least one processed object exists and the first still holds -1, so a
        /// side already chosen is not recomputed. Each qualifying internal contour adds one vote to
        /// one of four buckets. The bucket depends on whether the contour is a bend side and
        /// whether its face orientation agrees with the object's lOOS flag. Vote counts decide the
        /// side, with bend arc lengths as the tie-breaker.
        /// </summary>
        private void InitFromDesignViewport()
        {
            if (ProcSurfaceObjectList.ProcSurfObj.Count > 0 && ProcSurfaceObjectList.ProcSurfObj[0].ProtectiveFilm == -1)
            {
                // lOOS is read at index iObj below, so it needs one entry per processed object, in
                // list order.
                UnfoldObject.GetAnglesAndRadius(out List<double> lAngles, out List<double> lRadius, out List<double> lAngleWidth, out List<bool> lOOS);

                // Initialize lists of parents surfaces
                List<int> lParentFoldedSurfaces = new List<int>();
                List<int> lParentUnfoldedSurfaces = new List<int>();

                // Initialize lists of unfolded faces
                List<int> lUnfoldedBottomSideSurfaces = new List<int>();
                List<int> lUnfoldedSideSurfaces = new List<int>();

                // An object is added once per qualifying contour, so the bucket sizes count
                // contours, not objects.
                for (int iObj = 0; iObj < ProcSurfaceObjectList.ProcSurfObj.Count; iObj++)
                {
                    ProcSurfaceObject procSurfaceObj = ProcSurfaceObjectList.ProcSurfObj[iObj];
                    foreach (CustomContour customContour in procSurfaceObj.IntContour)
                    {
                        // Unknown, engraving and tapping contours cast no vote.
                        if (customContour.ContourType != ContourType.UNKNOWN 
                            && customContour.ContourType != ContourType.ENGRAVING 
                            && customContour.ContourType != ContourType.TAPPING)
                        {
                            // BENDING and REC_BEND_MACH are both side and outward; the EXT_
                            // variants are side but not outward.
                            bool bSideSurface = customContour.ContourType == ContourType.BENDING || 
                                                customContour.ContourType == ContourType.EXT_BENDING || 
                                                customContour.ContourType == ContourType.REC_BEND_MACH || 
                                                customContour.ContourType == ContourType.EXT_REC_BEND_MACH;

                            bool bOutwardFace = customContour.ContourType == ContourType.BENDING || 
                                                customContour.ContourType == ContourType.FLAT || 
                                                customContour.ContourType == ContourType.FIXING_HOLE_MACH || 
                                                customContour.ContourType == ContourType.IN_FIXING_HOLE_MACH || 
                                                customContour.ContourType == ContourType.REC_BEND_MACH;

                            // True when bOutwardFace equals lOOS[iObj]. For example, a FLAT
                            // contour with lOOS true, or an EXT_BENDING contour with lOOS false,
                            // goes to the unfolded buckets; mismatches go to the parent buckets.
                            if (bOutwardFace && lOOS[iObj] || !bOutwardFace && !lOOS[iObj])
                            {
                                if (bSideSurface)  
                                {
                                    lUnfoldedSideSurfaces.Add(iObj);
                                }
                                else  
                                {
                                    lUnfoldedBottomSideSurfaces.Add(iObj);
                                }
                            }
                            else  
                            {
                                if (bSideSurface)  
                                {
                                    lParentUnfoldedSurfaces.Add(iObj);
                                }
                                else  
                                {
                                    lParentFoldedSurfaces.Add(iObj);
                                }
                            }
                        }
                    }
                }

                // Stays false, giving 0, when none of the rules below applies.
                bool bProtectiveFilm = false;
                // The decision is stored on the first object only; propagation carries it to the
                // others.
                ProcSurfaceObject objectBottomSide = ProcSurfaceObjectList.ProcSurfObj[0];

                // Bend-side votes, when present, take precedence over flat-face votes.
                if (lUnfoldedSideSurfaces.Count > 0 || lParentUnfoldedSurfaces.Count > 0)
                {
                    // Votes on both sides only raise a warning; the decision still proceeds.
                    if (lUnfoldedSideSurfaces.Count > 0 && lParentUnfoldedSurfaces.Count > 0)
                    {
                        if (UserMode.BatchModeIsRunning)
                        {
                            BatchMode.AddCurrentPartWarning(RalnefenUnfoldResources.LocalizationResources.EngravingTwoSides);
                        }
                        else
                        {
                            MessageBox.Show(RalnefenUnfoldResources.LocalizationResources.EngravingTwoSides, RalnefenUnfoldResources.LocalizationResources.Warning, MessageBoxButtons.OK);
                        }
                    }

                    // Ties give 0; for example, 2 parent against 2 unfolded side votes leaves
                    // false.
                    if (lParentUnfoldedSurfaces.Count > lUnfoldedSideSurfaces.Count)
                    {
                        bProtectiveFilm = true;
                    }
                }
                else if (lParentFoldedSurfaces.Count != lUnfoldedBottomSideSurfaces.Count)
                {
                    // Reached only without bend-side votes and with unequal counts. For example, 3
                    // parent against 1 unfolded bottom vote gives 1.
                    bProtectiveFilm = lParentFoldedSurfaces.Count > lUnfoldedBottomSideSurfaces.Count;
                }
                else if (lAngles.Count > 0)
                {
                    // Equal counts with at least one bend: compare arc lengths on the two sides.
                    double dAreaInside = 0.0;
                    double dAreaOutside = 0.0;

                    // lRadius is read at the same index, so it must be at least as long as
                    // lAngles.
                    for (int i = 0; i < lAngles.Count; i++)
                    {
                        if (lAngles[i] > 0)
                        {
                            // Positive angle: the inner side gets radius r and the outer side r
                            // plus thickness. For 90°, r 2 and thickness 1: inside += π/2·2 ≈
                            // 3.14, outside += π/2·3 ≈ 4.71.
                            dAreaInside += lAngles[i] * Math.PI / 180.0 * lRadius[i];
                            dAreaOutside += lAngles[i] * Math.PI / 180.0 * (lRadius[i] + objectBottomSide.SheetThickness);
                        }
                        else
                        {
                            // Subtracting a negative angle adds a positive length, with the sides
                            // swapped. For -90°, r 2 and thickness 1: outside += 3.14, inside +=
                            // 4.71.
                            dAreaOutside -= lAngles[i] * Math.PI / 180.0 * lRadius[i];
                            dAreaInside -= lAngles[i] * Math.PI / 180.0 * (lRadius[i] + objectBottomSide.SheetThickness);
                        }
                    }
                    // The setting flips the comparison. With 0, film goes on when the outside is
                    // shorter; otherwise when it is longer. Equal lengths give 0 either way.
                    if (SettingsManager.PutProtectiveFilmBatch == 0)
                    {
                        bProtectiveFilm = dAreaOutside < dAreaInside;
                    }
                    else
                    {
                        bProtectiveFilm = dAreaOutside > dAreaInside;
                    }
                }

                // Written as 0 or 1, so after this the first object no longer holds -1 and this
                // pass will not run again until a reset.
                objectBottomSide.ProtectiveFilm = bProtectiveFilm ? 1 : 0;
                // Propagation runs for 0 too, reaching the parent chain and every object whose
                // parent lookup succeeds.
                UpdateProtectiveFilmOnAllParts(objectBottomSide);
                Display.RedrawAllObjects();
            }
        }

        /// <summary>
        /// Repeats the object-selection start-up without the single-item requirement. It does not
        /// touch the selection color or the mode. Any non-null selection, even an empty one,
        /// replaces the saved items.
        /// </summary>
        public void Reload()
        {
            _sOrigBlockName = null;
            _dSheetThickness = 0;
            IsWorking(true);

            // reset display settings
            ResetLayer("measure_tools_layer");
            ResetLayer(_sProtectiveFilmLayerName);

            // Initialize lists of surfaces
            _lSceneSurfaces.Clear();
            _lSelectedSurfaces.Clear();


            if (ObjectSelection.GetLastSelectedItems() != null)
            {//if there was already a selection on objectviewport we save it and return to it at the end
                _lSavedSelectedItems = new List<devDept.Eyeshot.Environment.SelectedItem>();
                foreach (devDept.Eyeshot.Environment.SelectedItem selectedItem in ObjectSelection.GetLastSelectedItems())
                {
                    _lSavedSelectedItems.Add(selectedItem);
                }
            }

            // Create lists of migrated entities
            GetSceneSurfaces workUnit = new GetSceneSurfaces(_viewport);
            ViewportManager.StartWork(_viewport, workUnit);
        }

         /// <summary>
         /// Returns the index from Layers.Add; no caller here uses it. Removing an existing layer
         /// first means the layer is created anew instead of keeping its earlier state.
         /// </summary>
         private int ResetLayer(string sLayerName)
        {
            if (_viewport.Blocks.Contains(_sOneSideMainBlockName))
            {
                _viewport.Blocks.Remove(_sOneSideMainBlockName);
            }
            if (_viewport.Layers.Contains(sLayerName))
            {
                _viewport.Layers.Remove(sLayerName);
            }
            return _viewport.Layers.Add(sLayerName);
        }

        /// <summary>
        /// Undoes the mode's display changes and hands control back to the global mode.
        /// </summary>
        public void Reset()
        {
            ResetLayer("measure_tools_layer");
            ResetLayer(_sProtectiveFilmLayerName);
            // Shows the main layer again, which DisplaySurfaces hid.
            _viewport.Layers["main_layer"].Visible = true;

            _viewport.SelectionColor = _cSelectionSavedColor;

            // The viewport-wide clear runs before the per-surface loop, which also clears the flag
            // on scene surfaces one by one.
            _viewport.Entities.ClearSelection();

            // Deselecting Entities
            foreach (CustomEntity currentSurface in _lSceneSurfaces)
            {
                if (currentSurface.GetSurface().Selected)
                {
                    currentSurface.GetSurface().Selected = false;
                }
            }

            // Selection of the processed Entities
            _lSelectedSurfaces.Clear();

            // Restores the items copied at start-up or Reload; if none were copied, the field is
            // whatever it last held.
            ObjectSelection.SetLastSelectedItems(_lSavedSelectedItems);

            UserMode.EImport3DMode = ModeType.UNFOLD_SETTINGS_MODE_GLOBAL;
            _viewport.ZoomFit();
            _viewport.Invalidate();
        }

        /// <summary>
        /// true sets the wait cursor; false restores the cursor captured at construction.
        /// </summary>
        private void IsWorking(bool bValue)
        {
            if (bValue)
            {
                _viewport.Cursor = Cursors.WaitCursor;
            }
            else
            {
                _viewport.Cursor = _defaultCursor;
            }
        }

        /// <summary>
        /// Without an argument, the last object-selection item chooses the surface in the object
        /// viewport. With an argument, a clicked face sets ProtectiveFilm on its processed object
        /// directly. The wait cursor is restored on both paths.
        /// </summary>
        public void SelectCurrentSide(devDept.Eyeshot.Environment.SelectedItem selectedItem = null)
        {
            IsWorking(true);

            if (selectedItem == null) // Comes from Select on Verifier Viewport button
            {
                List<devDept.Eyeshot.Environment.SelectedItem> selectedItems = ObjectSelection.GetLastSelectedItems();
                Surface objectTypeSurface = null;

                if (selectedItems != null && selectedItems.Count > 0)
                {
                    // Only the last selected item counts; earlier items are ignored.
                    devDept.Eyeshot.Environment.SelectedItem singleSelectedItem = selectedItems.Last();
                    if (singleSelectedItem.Item != null)
                    {
                        // A non-surface item gives null, and then nothing changes apart from the
                        // cursor.
                        objectTypeSurface = singleSelectedItem.Item as Surface;
                    }
                }

                if (objectTypeSurface != null)
                {
                    // Find selected surface global ID in list of surfaces
                    int iCurrentSurf = -1;
                    // Every scene surface goes back to the saved object color, which clears the
                    // previous side before the new one is painted. If the surface matched at
                    // several indices, the last index wins.
                    for (int i = 0; i < _lSceneSurfaces.Count; i++)
                    {
                        if (_lSceneSurfaces[i].GetSurface() == objectTypeSurface)
                        {
                            iCurrentSurf = i;
                            PartStatistics stats = AI.AIManager.GetStats(_sOrigBlockName);
                            stats?.SetFirstSurface(i);
                        }
                        _lSceneSurfaces[i].Color = _cObjectSavedColor;
                    }
                    // Stays -1 when no surface matched; SelectSideFromSurface then does nothing,
                    // leaving every surface in the saved color.
                    SelectSideFromSurface(iCurrentSurf);
                }
            }
            else // Comes from a click in the verifier viewport
            {
                // The first parent's block name links the clicked face to its processed object.
                if (selectedItem.Item != null && selectedItem.Parents != null && selectedItem.Parents.Count() > 0)
                {
                    double dTolerance = CustomLib3D._dTolerance;

                    string blockName = selectedItem.Parents.First().BlockName;

                    ProcSurfaceObject procObj = ProcSurfaceObjectList.getProcSurObjByName(blockName);
                    Surface selectedSurface = selectedItem.Item as Surface;

                    if (procObj != null && selectedSurface != null)
                    {
                        // Folded objects: a cylinder with the object's radius sets 0, and one with
                        // radius plus thickness sets 1. With radius 2 and thickness 1, 2.0 gives
                        // 0, 3.0 gives 1, and 2.5 leaves the value unchanged.
                        if (procObj.FoldingObject && selectedSurface.GetType().Name == "CylindricalSurface")
                        {
                            var cylinder = selectedSurface as CylindricalSurface;

                            if (Math.Abs(cylinder.Radius - procObj.Radius) < dTolerance)
                            {
                                procObj.ProtectiveFilm = 0;
                            }
                            else if (Math.Abs(cylinder.Radius - procObj.Radius - procObj.SheetThickness) < dTolerance)
                            {
                                procObj.ProtectiveFilm = 1;
                            }
                        }
                        else if (!procObj.FoldingObject && selectedSurface.GetType().Name == "PlanarSurface")
                        {
                            // Flat objects: the clone is normalized, leaving the stored depth
                            // direction as it was. A normal at (0,0) opposite the depth sets 0,
                            // one along it sets 1, and other faces such as edges change nothing.
                            Vector3D depthDirection = procObj.DepthDirection.Clone() as Vector3D;
                            depthDirection.Normalize();

                            if (CustomLib3D.DistanceTo(selectedSurface.Normal(0, 0), -1 * depthDirection) < dTolerance)
                            {
                                procObj.ProtectiveFilm = 0;
                            }
                            else if (CustomLib3D.DistanceTo(selectedSurface.Normal(0, 0), depthDirection) < dTolerance)
                            {
                                procObj.ProtectiveFilm = 1;
                            }
                        }
                        // Runs even when no branch above set a value, so the object's current
                        // value is spread again.
                        UpdateProtectiveFilmOnAllParts(procObj);
                        Display.RedrawAllObjects();
                    }
                }
            }

            IsWorking(false);
        }

        /// <summary>
        /// A value of -1 clears every object. Otherwise the parent chain above refObj is set first,
        /// with visited names recorded, and one pass over the list then copies each unvisited
        /// object's value from its parent. That single pass gives grandchildren the final value
        /// only when parents come before their children in ProcSurfObj.
        /// </summary>
        private void UpdateProtectiveFilmOnAllParts(ProcSurfaceObject refObj)
        {
            if (refObj != null)
            {
                if (refObj.ProtectiveFilm == -1)
                {
                    foreach (ProcSurfaceObject procObject in ProcSurfaceObjectList.ProcSurfObj)
                    {
                        procObject.ProtectiveFilm = -1;
                    }
                }
                else
                {
                    List<string> lProcessedObjects = new List<string> { refObj.ObjectName };
                    UpdateParent(refObj, ref lProcessedObjects);
                    foreach (ProcSurfaceObject procObject in ProcSurfaceObjectList.ProcSurfObj)
                    {
                        if (!lProcessedObjects.Contains(procObject.ObjectName))
                        {
                            ProcSurfaceObject parentProcObject = ProcSurfaceObjectList.getProcSurObjByName(procObject.ParentBlockName);
                            if (parentProcObject != null)
                            {
                                // A folding parent passes its value unchanged. A flat parent
                                // passes it unchanged to interior-oriented children and flipped to
                                // the others; for example, parent 1 gives 0. The flip maps 0 to 1
                                // and any other value, -1 included, to 0.
                                if (parentProcObject.FoldingObject)
                                {
                                    procObject.ProtectiveFilm = parentProcObject.ProtectiveFilm;
                                }
                                else if (procObject.IsInteriorParentOriented())
                                {
                                    procObject.ProtectiveFilm = parentProcObject.ProtectiveFilm;
                                }
                                else
                                {
                                    procObject.ProtectiveFilm = parentProcObject.ProtectiveFilm == 0 ? 1 : 0;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same rule upward. The interior orientation tested is always that of refObj,
        /// the child. Recursion stops when a name is missing or the lookup fails.
        /// </summary>
        private void UpdateParent(ProcSurfaceObject refObj, ref List<string> lProcessedObjects)
        {
            if (refObj != null && refObj.ParentBlockName != null)
            {
                ProcSurfaceObject parentProcObject = ProcSurfaceObjectList.getProcSurObjByName(refObj.ParentBlockName);
                if (parentProcObject != null)
                {
                    if (parentProcObject.FoldingObject)
                    {
                        parentProcObject.ProtectiveFilm = refObj.ProtectiveFilm;
                    }
                    else if (refObj.IsInteriorParentOriented())
                    {
                        parentProcObject.ProtectiveFilm = refObj.ProtectiveFilm;
                    }
                    else
                    {
                        parentProcObject.ProtectiveFilm = refObj.ProtectiveFilm == 0 ? 1 : 0;
                    }
                    lProcessedObjects.Add(parentProcObject.ObjectName);
                    UpdateParent(parentProcObject, ref lProcessedObjects);
                }
            }
        }

        /// <summary>
        /// -1 is ignored. Otherwise the surfaces connected to that index are painted in the film
        /// color. The statistics record 1 if the part's main bottom surface is among them, and 0 if
        /// not.
        /// </summary>
        public void SelectSideFromSurface(int iCurrentSurf)
        {
            if (iCurrentSurf > -1)
            {
                // List the surfaces with the same color
                List<CustomEntity> lConnectedSurfaces = CustomLib3D.GetConnectedEntities(iCurrentSurf, _lSceneSurfaces, _dSheetThickness);

                // At this time, the display color is not considered as a reliable information
                // As a consequence we disable SelectColor method during the computation process
                ObjectSelection.IsWorking = true;

                // Change display
                PartStatistics partStats = null;
                CustomEntity mainBottomSurface = null;
                if (_sOrigBlockName != null)
                {
                    partStats = AI.AIManager.GetStats(_sOrigBlockName);
                    if (partStats != null && partStats._iMainBottomSurface > -1)
                    {
                        // Compared by reference with the connected surfaces below, so a match
                        // needs both lists to hold the same objects.
                        mainBottomSurface = partStats.Entities[partStats._iMainBottomSurface];
                    }
                }
                bool bMainBottomSurfaceIsForProtectiveFilm = false;
                foreach (CustomEntity ent in lConnectedSurfaces)
                {
                    if (ent == mainBottomSurface)
                    {
                        bMainBottomSurfaceIsForProtectiveFilm = true;
                    }
                    ent.Color = _cProtectiveFilmColor;
                }

                if (partStats != null)
                {
                    partStats._iProtectiveFilmOnMainBottomSurface = bMainBottomSurfaceIsForProtectiveFilm ? 1 : 0;
                }

                // Revert
                ObjectSelection.IsWorking = false;
            }
        }

        /// <summary>
        /// Reset the color of the current object
        /// </summary>
        public void ResetCurrentObject()
        {
            // In the object viewport only colors and selection flags are cleared. Elsewhere every
            // object goes back to -1, which makes InitFromDesignViewport's condition true again.
            if (_viewport.Name == "vObjectSelectionViewport")
            {
                foreach (CustomEntity surf in _lSceneSurfaces)
                {
                    surf.Color = _cObjectSavedColor;
                    surf.GetSurface().Selected = false;
                }
                _viewport.Invalidate();
            }
            else
            {
                foreach(ProcSurfaceObject obj in ProcSurfaceObjectList.ProcSurfObj)
                {
                    obj.ProtectiveFilm = -1;
                }
                Display.RedrawAllObjects();
            }
        }

        /// <summary>
        /// Replaces the scene list, then scans it for two facts. The first non-film color becomes
        /// the saved object color, and any film-colored entity shows that a side is already marked.
        /// The scan stops once both are found. If every entity is film-colored, the saved color
        /// stays as it was.
        /// </summary>
        public void SetSceneSurfaces(List<CustomEntity> lSurfaces)
        {
            if (lSurfaces != null)
            {
                _lSceneSurfaces = lSurfaces;

                bool bFoundSaved = false;
                bool bFoundCurrent = false;
                foreach (CustomEntity ent in _lSceneSurfaces)
                {
                    if (ent.Color == _cProtectiveFilmColor)
                    {
                        bFoundCurrent = true;
                        if (bFoundSaved)
                        {
                            break;
                        }
                    }
                    else
                    {
                        _cObjectSavedColor = ent.Color;
                        bFoundSaved = true;
                        if (bFoundCurrent)
                        {
                            break;
                        }
                    }
                }

                // Compute smalest radius from list of surfaces
                if (!bFoundCurrent)
                {
                    // With no side marked, a default is chosen. Setting 0 takes the cylinder with
                    // the smallest radius whose generatrix exceeds twice the thickness; any other
                    // setting takes the largest such radius. Without a qualifying cylinder, the
                    // largest-area surface is used.
                    int iIndex = -1;
                    int iIndexArea = 0;
                    double dBigestArea = 0;

                    if (SettingsManager.PutProtectiveFilmBatch == 0)
                    {
                        double dSmallestRadius = 100000;
                        for (int i = 0; i < _lSceneSurfaces.Count; i++)
                        {
                            CustomEntity surface = _lSceneSurfaces[i];

                            // Because of else-if, area is tracked only for surfaces failing this
                            // test, including qualifying cylinders that do not beat the current
                            // radius. With thickness 1, radius 5 and generatrix 3 qualifies;
                            // generatrix 1.5 only competes on area.
                            if (surface.IsCylindrical && surface.Generatrix.Length() > 2 * _dSheetThickness && surface.Radius < dSmallestRadius)
                            {
                                dSmallestRadius = surface.Radius;
                                iIndex = i;
                            }
                            else if (surface.Area > dBigestArea)
                            {
                                dBigestArea = surface.Area;
                                iIndexArea = i;
                            }
                        }
                    }
                    else
                    {
                        double dBiggestRadius = 0;
                        for (int i = 0; i < _lSceneSurfaces.Count; i++)
                        {
                            CustomEntity surface = _lSceneSurfaces[i];

                            if (surface.IsCylindrical && surface.Generatrix.Length() > 2 * _dSheetThickness && surface.Radius > dBiggestRadius)
                            {
                                dBiggestRadius = surface.Radius;
                                iIndex = i;
                            }
                            else if (surface.Area > dBigestArea)
                            {
                                dBigestArea = surface.Area;
                                iIndexArea = i;
                            }
                        }
                    }

                    // iIndexArea starts at 0, so index 0 is passed when neither search finds
                    // anything.
                    SelectSideFromSurface(iIndex > -1 ? iIndex : iIndexArea);
                }

                // Display surfaces
                DisplaySurfaces(_lSceneSurfaces);
            }
            // Ends the wait cursor set by the constructor or Reload, even when the list is null.
            IsWorking(false);
        }

        /// <summary>
        /// Hides the main layer, recreates the film layer, moves each surface onto it colored by
        /// layer and adds them to the viewport. The return value is 0 in every case.
        /// </summary>
        public int DisplaySurfaces(List<CustomEntity> lBaseSurfaces)
        {
            _viewport.Layers["main_layer"].Visible = false;
            ResetLayer(_sProtectiveFilmLayerName);
            _viewport.Layers[_sProtectiveFilmLayerName].Visible = true;

            double dTolerance = UserMode._dTolerance;
            List<Surface> lSurfaces = new List<Surface>();

            if (lBaseSurfaces != null && lBaseSurfaces.Count > 0)
            {
                foreach (CustomEntity baseSurf in lBaseSurfaces)
                {
                    // Marked visible even when it has no surface to add.
                    baseSurf.IsVisible = true;
                    Surface surfToAdd = baseSurf.GetSurface();
                    if (surfToAdd != null)
                    {
                        surfToAdd.ColorMethod = colorMethodType.byLayer;
                        surfToAdd.LayerName = _sProtectiveFilmLayerName;
                        lSurfaces.Add(surfToAdd);
                    }
                }
            }

            _viewport.Entities.AddRange(lSurfaces);
            _viewport.ZoomFit();
            _viewport.Invalidate();

            return 0;
        }

        private void UpdateMode()
        {
            int iPlanarSelected = 0;
            int iCylindricalSelected = 0;
            foreach (CustomEntity entity in _lSelectedSurfaces)
            {
                if (entity.IsPlanar)
                {
                    iPlanarSelected++;
                }
                else if (entity.IsCylindrical)
                {
                    iCylindricalSelected++;
                }
            }
        }

        /// <summary>
        /// Returns a message key when no surface is selected and an empty string otherwise.
        /// </summary>
        public string MouseDown(MouseEventArgs e, bool bMultipleSelection)
        {
            string message = "";

            if (_lSelectedSurfaces.Count == 0)
            {
                return "UserInfoOneSide01";
            }

            return message;
        }
    }
}
