/*
 * Runs an interactive "one side" workflow on an Eyeshot viewport, turning a single picked face of
 * a sheet part into a pair of surfaces a sheet thickness apart. The constructor clears the working
 * layers, shows a wait cursor and starts a GetSceneSurfaces work unit. SetSceneSurfaces then takes
 * the scene surfaces, can repair their normals and contours, and shows them. ValidateSelection
 * turns the picked surfaces into the two built lists through UpdateObject and
 * UpdateObject_Classic. After that, right clicks in MouseDown either flip normals or toggle fold
 * constraints, and GetEntitiesToConvert returns both lists. All steps share the surface lists, the
 * constraint list, the static ObjectSelection last selection and
 * SettingsManager.OneSideCreationMethod, whose values 0, 1 and 2 pick how the pair is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot;
using UnfoldSettings;
using UnfoldFileFormat;
using System.Globalization;
using System.Drawing;
using Environment = devDept.Eyeshot.Environment;

namespace ZenriVo
{
    /// <summary>
    /// Holds the state of one one-side session. Scene surfaces must be set before
    /// ValidateSelection, and ValidateSelection must run before normal flips or constraint edits
    /// act on the built lists.
    /// </summary>
    public class OneSideMode
    {
        /// <summary>
        /// Static, so every instance raises the same event and subscribers stay attached after an
        /// instance is discarded. OneSideEditFoldChanged raises it with a UI_ACTION value cast to
        /// int.
        /// </summary>
        public static event IntEventHandler _OneSideEditFoldChanged;
        #region Atributtes
        /// <summary>
        /// Viewport whose layers, blocks, entities and cursor are changed by every display step.
        /// </summary>
        private Model _viewport;
        /// <summary>
        /// Layer that holds everything this mode draws; DisplaySurfaces removes and recreates it on
        /// each redraw.
        /// </summary>
        private String _sOneSideLayerName;
        /// <summary>
        /// Candidate faces, matched to viewport picks by surface reference.
        /// CheckContoursAndNormalsForScene reorders this list by area, so indices into it are only
        /// valid after that sort.
        /// </summary>
        public List<CustomEntity> _lSceneSurfaces;
        /// <summary>
        /// Faces the pair is built from. It is filled from the last selection, or with every scene
        /// surface when nothing was picked, and entries can be swapped for extended copies.
        /// </summary>
        public List<CustomEntity> _lSelectedSurfaces;
        /// <summary>
        /// With creation methods 0 and 2 this holds the reference faces themselves; with method 1
        /// it holds copies offset by minus half the thickness. Its index i lines up with
        /// _lBuildedSurfaces1[i], and UpdateConstraintsOnSelection relies on that.
        /// </summary>
        public List<CustomEntity> _lBuildedSurfaces0;
        /// <summary>
        /// The partner sheet: copies offset by minus the full thickness (methods 0 and 2), or by
        /// plus half the thickness (method 1).
        /// </summary>
        public List<CustomEntity> _lBuildedSurfaces1;
        /// <summary>
        /// Pairs of indices into the built lists, each with a fold flag. The flag is toggled when
        /// the same pair is picked again.
        /// </summary>
        private List<ConstraintOneSide> _lConstraints;
        /// <summary>
        /// Starts at 0 and is public, so callers must set it before ValidateSelection for the
        /// offsets to be meaningful.
        /// </summary>
        public double _dSheetThickness;

        /// <summary>
        /// Set by UpdateMode. While true, UpdateObject takes the cylinder-insertion branch even
        /// when there are no constraints.
        /// </summary>
        private bool _bMustCreateCylindricalSurfaces;
        /// <summary>
        /// Block name removed by ResetLayer on every call, so no earlier block with this name
        /// survives a redraw.
        /// </summary>
        private String _sOneSideMainBlockName;
        /// <summary>
        /// Cursor captured at construction and restored by IsWorking(false).
        /// </summary>
        private Cursor _defaultCursor;
        public String _sOrigBlockName;
        /// <summary>
        /// Chooses what a right click does and whether UpdateGUI raises the fold event.
        /// </summary>
        private bool _bEditFoldLocation;
        /// <summary>
        /// Radius read from EditRadius in ValidateSelection and passed on to cylinder insertion in
        /// UpdateObject.
        /// </summary>
        private double _dSuggestedInteriorRadius;
        #endregion
        #region public methods
        /// <summary>
        /// With a null viewport nothing is set up: the mode flag is not switched and all lists stay
        /// null.
        /// </summary>
        public OneSideMode(Model viewport)
        {
            if (viewport != null)
            {
                // Global mode switch; Reset puts it back to NONE.
                UserMode.EImport3DMode = UnfoldSettings.ModeType.ONE_SIDE;
                _viewport = viewport;

                _sOneSideLayerName = "oneside_layer";

                _dSheetThickness = 0;
                _bMustCreateCylindricalSurfaces = false;
                _sOneSideMainBlockName = "OneSideMainBlock";
                _sOrigBlockName = null;
                // Must be read before IsWorking(true) below. Otherwise the saved "default" would
                // be the wait cursor and the cursor could never be restored.
                _defaultCursor = _viewport.Cursor;
                _bEditFoldLocation = false;
                _dSuggestedInteriorRadius = 0;

                // The wait cursor stays on until SetSceneSurfaces calls IsWorking(false).
                IsWorking(true);

                // Each ResetLayer call also removes the main block, so after these two calls both
                // layers exist and are fresh.
                this.ResetLayer("measure_tools_layer");
                this.ResetLayer(this._sOneSideLayerName);
                
                _lSceneSurfaces = new List<CustomEntity>();
                _lSelectedSurfaces = new List<CustomEntity>();
                _lBuildedSurfaces0 = new List<CustomEntity>();
                _lBuildedSurfaces1 = new List<CustomEntity>();
                _lConstraints = new List<ConstraintOneSide>();

                // The work unit runs through ViewportManager. The surfaces it produces are
                // expected to come back through SetSceneSurfaces.
                GetSceneSurfaces lSurfacesWU = new GetSceneSurfaces(_viewport);

                ViewportManager.StartWork(_viewport, lSurfacesWU);
            }
        }
        #endregion
        /// <summary>
        /// Removes the main block if present, then deletes and re-adds the named layer. It returns
        /// the index that Layers.Add gives the new layer; a missing layer is simply created.
        /// </summary>
        private int ResetLayer(String sLayerName)
        {
            //délete last soring block
            if (_viewport.Blocks.Contains(_sOneSideMainBlockName))
            {
                _viewport.Blocks.Remove(_sOneSideMainBlockName);
            }

            //clear differents layers
            if (_viewport.Layers.Contains(sLayerName))
            {
                _viewport.Layers.Remove(sLayerName);
            }

            return _viewport.Layers.Add(sLayerName);
        }
        /// <summary>
        /// Ends the session: recreates both working layers, shows the main layer that
        /// DisplaySurfaces hid, clears all picks and built data, and switches the global mode back
        /// to NONE.
        /// </summary>
        public void Reset()
        {
            this.ResetLayer("measure_tools_layer");
            this.ResetLayer(this._sOneSideLayerName);

            _viewport.Layers["main_layer"].Visible = true;

            _viewport.Entities.ClearSelection();
            ObjectSelection.SetLastSelectedItems(null);

            // Only scene surfaces are deselected here. Built surfaces are dropped from the lists
            // without changing their Selected flag.
            foreach (CustomEntity oLoopEntity in _lSceneSurfaces)
            {
                Surface oMySurface = oLoopEntity.GetSurface();

                if (oMySurface != null && oMySurface.Selected == true)
                {
                    oMySurface.Selected = false;
                }
            }
            _lSelectedSurfaces.Clear();

            _lBuildedSurfaces0.Clear();
            _lBuildedSurfaces1.Clear();
            // A new list replaces the old one, so any other holder of the old constraint list
            // keeps its contents.
            _lConstraints = new List<ConstraintOneSide>();

            // Puts picking back to whole entities for the rest of the application.
            _viewport.SelectionFilterMode = selectionFilterType.Entity;

            _viewport.Invalidate();

            UserMode.EImport3DMode = UnfoldSettings.ModeType.NONE;
        }
        /// <summary>
        /// True shows the wait cursor; false restores the cursor saved at construction.
        /// </summary>
        private void IsWorking(bool bValue)
        {
            if (bValue == true)
            {
                _viewport.Cursor = Cursors.WaitCursor;
            }
            else
            {
                _viewport.Cursor = _defaultCursor;
            }
        }
        #region Gestions Selections
        /// <summary>
        /// if you click on a surface the connected one will be selected with it
        /// from SelectAllWithConnection 
        /// </summary>
        public void SelectCurrentSide()
        {
            // Only the most recent picked item counts. If it is not a Surface, or not one of the
            // scene surfaces, nothing changes apart from the cursor.
            IsWorking(true);

            Surface oCurrentSurface = null;
            List<Environment.SelectedItem> lLastSelection = ObjectSelection.GetLastSelectedItems();

            if (lLastSelection != null && lLastSelection.Count > 0)
            {
                Environment.SelectedItem oLastSelection = lLastSelection.Last();

                if (oLastSelection.Item != null)
                {
                    oCurrentSurface = oLastSelection.Item as Surface;
                }
            }

            if (oCurrentSurface != null)
            {
                // Matches by reference and stops at the first hit, so the index is the position of
                // that exact Surface object in _lSceneSurfaces.
                int iIndexCurrentSurface = -1;
                for (int i = 0; i < _lSceneSurfaces.Count; i++)
                {
                    if (_lSceneSurfaces[i].GetSurface() == oCurrentSurface)
                    {
                        iIndexCurrentSurface = i;
                        break;
                    }
                }

                if (iIndexCurrentSurface > -1)
                {
                    // The connected set is built from the whole scene list, using the sheet
                    // thickness. The result replaces the last selection below.
                    List<CustomEntity> lsIndexes = CustomLib3D.GetConnectedEntities(iIndexCurrentSurface, _lSceneSurfaces, _dSheetThickness, true);

                    List<Environment.SelectedItem> lSelectedItems = new List<Environment.SelectedItem>();
                    // These two ObjectSelection flags are set for the duration of the bulk
                    // selection and reset afterwards, in this order.
                    ObjectSelection.IsWorking = true;
                    ObjectSelection.BMultipleSelection = true;
                    foreach (CustomEntity oLoopEntity in lsIndexes)
                    {
                        // Each connected surface is marked selected and wrapped in a SelectedItem
                        // with no parent, so later passes over the last selection see the whole
                        // side.
                        oLoopEntity.GetSurface().SetSelection(true, null);
                        Environment.SelectedItem oNewFace = new Environment.SelectedItem(null, oLoopEntity.GetSurface());
                        lSelectedItems.Add(oNewFace);
                    }
                    ObjectSelection.SetLastSelectedItems(lSelectedItems);
                    ObjectSelection.BMultipleSelection = false;
                    ObjectSelection.IsWorking = false;
                }
            }
            IsWorking(false);
        }
        #endregion
        #region Gestions Constraints
        /// <summary>
        /// find selected surfaces on _lSceneSurfaces from last selection
        /// </summary>
        private void UpdateSelectedSurfaces()
        {
            // Rebuilds the list from scratch. A scene surface is added once for each picked item
            // that refers to it, so a duplicate pick adds it twice.
            _lSelectedSurfaces.Clear();
            foreach (Environment.SelectedItem oLoopItem in ObjectSelection.GetLastSelectedItems())
            {
                if (oLoopItem.Item != null)
                {
                    Surface oSurface = oLoopItem.Item as Surface;

                    if (oSurface != null)
                    {
                        for (int i = 0; i < _lSceneSurfaces.Count; i++)
                        {
                            CustomEntity oLoopCustomEntity = _lSceneSurfaces[i];

                            if (oLoopCustomEntity.GetSurface() == oSurface)
                            {
                                _lSelectedSurfaces.Add(oLoopCustomEntity);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// initialize _lSelectedSurfaces with all the surface if nothing selected 
        /// clean surfaces selection
        /// after clone and offset _lSelectedSurfaces depends the mode 
        /// generate _lBuildedSurfaces0 and _lBuildedSurfaces1
        /// </summary>
        public int ValidateSelection()
        {
            // Starts each validation with no constraints, so fold choices from an earlier build
            // are dropped.
            _lConstraints = new List<ConstraintOneSide>();

            UserProfile oUserProfil = UnfoldSettings.SettingsManager.GetVESettings(true, _dSheetThickness, true);

            // The dialog is built with a zero radius formatted with two decimals under the
            // invariant culture. Its suggested radius string is then parsed to a double.
            EditRadius EditRadius = new EditRadius("OneSideMode", string.Format(CultureInfo.InvariantCulture, "{0:0.00}", 0.0));
            _dSuggestedInteriorRadius = StringProcess.GetDouble(EditRadius.SelectedSuggestedRadius.SSuggestedRadius);

            // The selection must be read before it is cleared on the next line.
            UpdateSelectedSurfaces();

            ObjectSelection.SetLastSelectedItems(null);

            // No pick means the whole scene is used. A new list is made, so replacing entries
            // later leaves _lSceneSurfaces untouched, though the entities themselves are shared.
            if (_lSelectedSurfaces.Count == 0)
            {
                _lSelectedSurfaces = new List<CustomEntity>(_lSceneSurfaces);
            }

            // Collects faces to drop: those whose runtime type is exactly Surface (matched by type
            // name, so subclasses such as PlanarSurface stay), and some cylinders tested below.
            List<CustomEntity> lPlanarSurfacesToRemove = new List<CustomEntity>();
            for (int i = 0; i < _lSelectedSurfaces.Count; i++)
            {
                if (_lSelectedSurfaces[i].GetSurface().GetType().Name == "Surface")
                {
                    lPlanarSurfacesToRemove.Add(_lSelectedSurfaces[i]);
                }
                else if (_lSelectedSurfaces[i].IsCylindrical == true)
                {
                    Point3D oPointRef = _lSelectedSurfaces[i].ExtEdges.StartPoint;

                    Vector3D vNormal = _lSelectedSurfaces[i].Normal(oPointRef);

                    Segment3D oCylLine = new Segment3D(_lSelectedSurfaces[i].Center, _lSelectedSurfaces[i].Center + _lSelectedSurfaces[i].Axis);
                    Point3D oProjectPoint = oPointRef.ProjectTo(oCylLine);
                    // True when a step along the normal from the reference point gets closer to
                    // that point's projection on the axis, meaning the normal points toward the
                    // axis.
                    bool bOutside = (oPointRef + vNormal).DistanceTo(oProjectPoint) < (oPointRef - vNormal).DistanceTo(oProjectPoint);
                    // A cylinder is dropped when its normal points away from the axis and its
                    // radius is below thickness minus tolerance. Example: radius 0.5, thickness 2,
                    // tolerance 0.01 gives 0.5 - 2 + 0.01 < 0, so it is removed.
                    if (bOutside == false && _lSelectedSurfaces[i].Radius - this._dSheetThickness + UserMode._dTolerance3DModeling < 0)
                    {
                        lPlanarSurfacesToRemove.Add(_lSelectedSurfaces[i]);
                    }
                }
            }


            double dMyTolerance = CustomLib3D._dTolerance;

            // Each dropped face is removed first, so the indices j below refer to the list without
            // it.
            for (int i = 0; i < lPlanarSurfacesToRemove.Count; i++)
            {
                _lSelectedSurfaces.Remove(lPlanarSurfacesToRemove[i]);

                List<int> lIndexes = new List<int>();
                for (int j = 0; j < _lSelectedSurfaces.Count; j++)
                {
                    List<Point3D> lPoints;
                    bool bReversedNormal;
                    Arc oArc;
                    if (CustomLib3D.AreJoined(lPlanarSurfacesToRemove[i], _lSelectedSurfaces[j], out lPoints, out bReversedNormal, out oArc) == true)
                    {
                        lIndexes.Add(j);
                    }
                }

                // Only when the dropped face touched exactly two remaining faces and both are
                // planar: each is extended to the other's plane, which closes the gap the dropped
                // face leaves between them.
                if (lIndexes.Count == 2 && _lSelectedSurfaces[lIndexes[0] ].IsPlanar == true && _lSelectedSurfaces[lIndexes[1]].IsPlanar == true)
                {
                    PlanarSurface oPlanarSurface0 = _lSelectedSurfaces[lIndexes[0]].GetSurface() as PlanarSurface;
                    PlanarSurface oPlanarSurface1 = _lSelectedSurfaces[lIndexes[1]].GetSurface() as PlanarSurface;


                    CustomEntity oNewCustomEntity0 = new CustomEntity(oPlanarSurface0, false, false, true, true);
                    CustomEntity oReplacedSurface0 = oNewCustomEntity0.ExtendPlanar(new List<Plane> { oPlanarSurface1.Plane });

                    CustomEntity oNewCustomEntity1 = new CustomEntity(oPlanarSurface1, false, false, true, true);
                    CustomEntity oReplacedSurface1 = oNewCustomEntity1.ExtendPlanar(new List<Plane> { oPlanarSurface0.Plane });

                    // The extended copies replace the entries in _lSelectedSurfaces only; the
                    // scene list keeps the originals.
                    _lSelectedSurfaces[lIndexes[0]] = oReplacedSurface0;
                    _lSelectedSurfaces[lIndexes[1]] = oReplacedSurface1;
                }
            }

            // UpdateMode sets the cylinder flag, and UpdateObject then builds both surface lists
            // from the filtered selection.
            UpdateMode();
            UpdateObject();

            // Returns 0 when at least one face is left to build from, and -1 when filtering
            // removed everything.
            if (_lSelectedSurfaces.Count > 0)
            {
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// Only stores the flag. Its effect shows up in MouseDown and UpdateGUI.
        /// </summary>
        public void ButtonOneSideEditFoldLocation(bool bEnable)
        {
            _bEditFoldLocation = bEnable;
        }
        /// <summary>
        /// invert normals for selected surfaces
        /// if _lBuildedSurfaces0 is empty
        ///     invert normals on _lSceneSurfaces
        /// else
        ///     invert normals on _lBuildedSurfaces0 and rebuild _lBuildedSurfaces1
        ///     or invert normals and offset on _lBuildedSurfaces1
        /// </summary>
        public int InvertNormalsOnSelection()
        {
            /////////////////| Entity Management |////////////////
            if (_lBuildedSurfaces0.Count == 0)
            {
                // Before any build, the picked scene surfaces are flipped. Each pick is rewritten
                // with the entity's current surface and kept selected, so it stays valid after the
                // flip.
                foreach (Environment.SelectedItem oLoopItem in ObjectSelection.GetLastSelectedItems())
                {
                    if (oLoopItem.Item != null)
                    {
                        Surface oCurrentSurface = oLoopItem.Item as Surface;

                        if (oCurrentSurface != null)
                        {
                            for (int i = 0; i < _lSceneSurfaces.Count; i++)
                            {
                                CustomEntity oCustomEntity = _lSceneSurfaces[i];

                                if (oCustomEntity.GetSurface() == oCurrentSurface)
                                {
                                    oCustomEntity.InvertNormals();

                                    oCustomEntity.GetSurface().Selected = true;
                                    oLoopItem.Item = oCustomEntity.GetSurface();
                                }
                            }
                        }
                    }
                }
                DisplaySurfaces(_lSceneSurfaces, null);
            }
            else
            {
                // After a build, creation method 1 is ignored and nothing happens besides
                // returning 0.
                int iOneSideCreationMethod = UnfoldSettings.SettingsManager.OneSideCreationMethod;

                if (iOneSideCreationMethod == 0 || iOneSideCreationMethod == 2)
                {
                    // The first sheet is searched first. If any pick hits it, the second sheet is
                    // rebuilt from it and picks on the second sheet are not handled.
                    bool bOnBuildSurfaces0 = false;
                    foreach (Environment.SelectedItem oLoopItem in ObjectSelection.GetLastSelectedItems())
                    {
                        if (oLoopItem.Item != null)
                        {
                            Surface oCurrentSurface = oLoopItem.Item as Surface;

                            if (oCurrentSurface != null)
                            {
                                for (int i = 0; i < _lBuildedSurfaces0.Count; i++)
                                {
                                    CustomEntity oCustomEntity = _lBuildedSurfaces0[i];

                                    if (oCustomEntity.GetSurface() == oCurrentSurface)
                                    {
                                        oCustomEntity.InvertNormals();

                                        oCustomEntity.GetSurface().Selected = true;
                                        oLoopItem.Item = oCustomEntity.GetSurface();
                                        bOnBuildSurfaces0 = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Only when no pick was on the first sheet are the second-sheet surfaces
                    // flipped on their own.
                    if (bOnBuildSurfaces0 == false)
                    {
                        foreach (Environment.SelectedItem oLoopItem in ObjectSelection.GetLastSelectedItems())
                        {
                            if (oLoopItem.Item != null)
                            {
                                Surface oCurrentSurface = oLoopItem.Item as Surface;

                                if (oCurrentSurface != null)
                                {
                                    for (int i = 0; i < _lBuildedSurfaces1.Count; i++)
                                    {
                                        CustomEntity oCustomEntity = _lBuildedSurfaces1[i];

                                        if (oCustomEntity.GetSurface() == oCurrentSurface)
                                        {
                                            oCustomEntity.InvertNormals();
                                            // A copy sitting at -t along the original normal, once
                                            // flipped, moves -2t along the new normal, which is
                                            // +2t along the old one. Example with t = 2: it goes
                                            // from -2 to +2, ending on the other side of the first
                                            // sheet.
                                            oCustomEntity.Offset(-2.0 * _dSheetThickness);
                                            oCustomEntity.Regen();
                                            oCustomEntity.GetSurface().Selected = true;
                                            oLoopItem.Item = oCustomEntity.GetSurface();
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        DisplaySurfaces(_lBuildedSurfaces0, _lBuildedSurfaces1);
                    }
                    else
                    {
                        // Rebuilds the whole second sheet from the flipped first sheet, which also
                        // handles the display.
                        UpdateObjectFromSurface0();
                    }
                   
                }
            }
            
            // Always returns 0.
            return 0;
        }
        /// <summary>
        /// for builded surfaces with constraints add constraints between the both surfaces
        /// depends on _lSelectedSurfaces
        /// 
        /// process :
        ///     for self foled surface only        
        ///     for 2 surfaces  
        /// </summary>
        public void UpdateConstraintsOnSelection()
        {
            // Method 1 builds no fold constraints, so a right click in fold-edit mode does nothing
            // for it.
            if (UnfoldSettings.SettingsManager.OneSideCreationMethod == 1)
            {
                return;
            }

            // Collects the indices of the picked surfaces. A cylinder may stand for the two
            // indices stored in its EntityData.
            List<int> lIndexes = new List<int>();
            ////////////////// iestions entities//////////////////
            foreach (Environment.SelectedItem oLoopItem in ObjectSelection.GetLastSelectedItems()) //ObjectSelection.GetLastSelectedItems() de l'ecran
            {
                if (oLoopItem.Item != null)
                {
                    Surface oCurrentSurface = oLoopItem.Item as Surface;

                    if (oCurrentSurface != null)
                    {
                        for (int i = 0; i < _lBuildedSurfaces0.Count; i++)
                        {
                            // Either sheet may be picked, so index i of the first list is checked
                            // against both lists. This requires the two lists to have matching
                            // lengths.
                            if (_lBuildedSurfaces0[i].GetSurface() == oCurrentSurface || _lBuildedSurfaces1[i].GetSurface() == oCurrentSurface)
                            {
                                if (oCurrentSurface.GetType().Name == "CylindricalSurface")
                                {
                                    if (oCurrentSurface.EntityData != null)
                                    {
                                        // EntityData of the form "a;b" gives two indices.
                                        // Otherwise index i is used, and only if no index was
                                        // collected yet.
                                        List<string> sData = StringProcess.Parse(oCurrentSurface.EntityData as string, ';');
                                        if (sData.Count == 2)
                                        {
                                            lIndexes.Add(StringProcess.GetInteger(sData[0]));
                                            lIndexes.Add(StringProcess.GetInteger(sData[1]));
                                        }
                                    }
                                    if (lIndexes.Count == 0)
                                    {
                                        lIndexes.Add(i);
                                    }
                                    break;
                                }
                                else
                                {
                                    lIndexes.Add(i);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // A single pick on a cylinder hides the entry at that index in _lSelectedSurfaces,
            // which affects the next rebuild.
            if (lIndexes.Count == 1)
            {
                if (_lBuildedSurfaces0[lIndexes[0]].IsCylindrical == true)
                {
                    _lSelectedSurfaces[lIndexes[0]].IsVisible = false;
                }
            }
            else if (lIndexes.Count == 2)
            {
                // Picking two indices toggles the fold flag of an existing constraint, in either
                // order, or adds a new one set to true. Example: picking 3 and 5 adds (3,5,true);
                // picking 5 and 3 again turns it false.
                bool bAddConstraint = false;
                foreach (ConstraintOneSide coConstraint in _lConstraints)
                {
                    if ((coConstraint._indexA == lIndexes[0] && coConstraint._indexB == lIndexes[1]) || (coConstraint._indexA == lIndexes[1] && coConstraint._indexB == lIndexes[0]))
                    {
                        coConstraint._bCreateFold = !coConstraint._bCreateFold;
                        bAddConstraint = true;
                        break;

                    }
                }

                if (bAddConstraint == false)
                {
                    _lConstraints.Add(new ConstraintOneSide(lIndexes[0], lIndexes[1], true));
                }
            }


            // Rebuilds from _lSelectedSurfaces, so the built lists are regenerated with the new
            // constraints. More than two collected indices change no constraint but still cause a
            // rebuild.
            this.UpdateObject();

            // Clears the pick, so the next right click starts with an empty selection.
            ObjectSelection.SetLastSelectedItems(null, false);


            this.UpdateGUI();

        }
        #endregion
        #region Gestions Objects interactions
        /// <summary>
        /// on current _lSceneSurfaces
        /// for each surfaces find surface 
        ///     closest the the current surface and normals not normals with  accuracy max 10 um
        ///     main plane and top plane to repair if lExceptedEntities.Count is not 0
        ///     change main plane normals 
        ///     repair nomrals for each main and top enties with lParsedEntities
        /// </summary>
        private void CheckContoursAndNormalsForScene()
        {
            // Pairs each face with its opposite face, fixes the normals of both and repairs their
            // contours. Faces that remain unpaired are then aligned with a joined neighbour.
            if (this._lSceneSurfaces != null)
            {
                List<int> lParsedEntities = new List<int>();
                // Sorting by area puts the largest faces first as main references. Every index
                // used later refers to this sorted list, which replaces the field.
                _lSceneSurfaces = _lSceneSurfaces.OrderByDescending(x => x.Area).ToList();

                List<int> lNonCheckedEntities = new List<int>();
                // First pass: faces found as a main or top are added to lParsedEntities and
                // skipped; faces with no opposite go to lNonCheckedEntities.
                for (int i = 0; i < _lSceneSurfaces.Count; i++)
                {
                    if (lParsedEntities.Contains(i) == false)
                    {
                        CheckContoursAndNormalsForSceneSub(i, ref lParsedEntities, ref lNonCheckedEntities);
                    }
                }

                List<int> lMainList = new List<int>();
                List<int> lDiffList = new List<int>();

                // Second pass over the unpaired faces, with a fresh exclusion list, so their
                // opposite may be a face that was already paired. Top faces are not repaired in
                // this pass, and faces still unpaired end in lMainList.
                foreach (int iIndex in lNonCheckedEntities)
                {
                    if (lParsedEntities.Contains(iIndex) == false)
                    {
                        CheckContoursAndNormalsForSceneSub(iIndex, ref lDiffList, ref lMainList, false);
                    }
                }

                // Each face still unpaired takes its orientation from the first joined face
                // outside lMainList whose normal at the first joint point is equal or opposite
                // within tolerance. If it is opposite, the face is flipped; if neither, the search
                // goes on.
                foreach (int iNonCheckedEntitheIndex in lMainList)
                {
                    CustomEntity Z1 = _lSceneSurfaces[iNonCheckedEntitheIndex];

                    for (int j = 0; j < _lSceneSurfaces.Count; j++)
                    {
                        if (lMainList.Contains(j) == false)
                        {
                            CustomEntity Z2 = _lSceneSurfaces[j];

                            List<Point3D> lPtsInterCurve3ds;
                            ICurve oRefEntity0, oRefEntity1;
                            if (CustomLib3D.AreJoined(Z1, Z2, out lPtsInterCurve3ds, out oRefEntity0, out oRefEntity1) == true)
                            {
                                Vector3D n1 = Z1.Normal(lPtsInterCurve3ds[0]);
                                Vector3D n2 = Z2.Normal(lPtsInterCurve3ds[0]);

                                if (CustomLib3D.DistanceTo(n1, n2) < CustomLib3D._dTolerance)
                                {
                                    break;
                                }
                                else if (CustomLib3D.DistanceTo((-1.0 * n1), n2) < CustomLib3D._dTolerance)
                                {
                                    _lSceneSurfaces[iNonCheckedEntitheIndex].InvertNormals();
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// sub processing of CheckContoursAndNormalsForScene
        /// </summary>
        private void CheckContoursAndNormalsForSceneSub(int iRefMainEntity, ref List<int> lExceptedEntities, ref List<int> lNonCheckedEntities, bool bRepairTopSurface = true)
        {
            ////////////////// checks variables //////////////////
            if (iRefMainEntity < 0 || lExceptedEntities == null || lNonCheckedEntities == null) { return; }

            ////////////////// cearch variables //////////////////
            double dMyTolerance = UserMode._dTolerance;
            List<WarningInfo> ErrorMassages = new List<WarningInfo>();
            List<int> NotSelectedEdges = new List<int>();
            List<int> NotSelectedEdgeIndexes = new List<int>();
            List<int> CylSurfaceIndexes = new List<int>();

            ////////////////////// find top //////////////////////
            int iRefTopEntity = _lSceneSurfaces[iRefMainEntity].IsCylindrical || _lSceneSurfaces[iRefMainEntity].IsConical
                              ? CustomLib3D.GetOppositeCylSurface(iRefMainEntity, _dSheetThickness, _lSceneSurfaces, lExceptedEntities, UserMode._dTolerance, out ErrorMassages, out NotSelectedEdges, out NotSelectedEdgeIndexes)
                              : CustomLib3D.GetOppositeSurface(iRefMainEntity, _dSheetThickness, _lSceneSurfaces, lExceptedEntities);

            if (iRefTopEntity > -1) 
            {
                // Both faces are added to the exclusion list, so later calls neither pick them as
                // main faces nor match them as opposites.
                lExceptedEntities.Add(iRefMainEntity);
                lExceptedEntities.Add(iRefTopEntity);

                ////////////////// planar surface case //////////////////
                if (_lSceneSurfaces[iRefMainEntity].IsPlanar == true)
                {
                    Plane MainPlane = _lSceneSurfaces[iRefMainEntity].PlanarPlane;
                    Plane TopPlane = _lSceneSurfaces[iRefTopEntity].PlanarPlane;

                    // The vector runs from the main face's first edge point to its projection on
                    // the top plane. Example: main at z=0 and top at z=2 give +Z, so the main
                    // normal must be -Z and the top normal +Z, both facing out of the sheet.
                    Point3D PointRef = _lSceneSurfaces[iRefMainEntity].ExtEdges.StartPoint;
                    Point3D ProjectedRef = TopPlane.PointAt(TopPlane.Project(PointRef));
                    Vector3D xyRefToSuppMain = new Vector3D(PointRef, ProjectedRef);
                    xyRefToSuppMain.Normalize();

                    // The plane is flipped when its normal is more than the tolerance away from
                    // the expected direction.
                    if (CustomLib3D.DistanceTo(MainPlane.AxisZ, (-1.0 * xyRefToSuppMain)) > dMyTolerance)
                    {
                        _lSceneSurfaces[iRefMainEntity].PlanarPlane.Flip();
                    }

                    _lSceneSurfaces[iRefMainEntity].CheckAndRepairContours(false);

                    if (bRepairTopSurface == true)
                    {
                        if (CustomLib3D.DistanceTo(TopPlane.AxisZ, xyRefToSuppMain) > dMyTolerance)
                        {
                            _lSceneSurfaces[iRefTopEntity].PlanarPlane.Flip();
                        }

                        _lSceneSurfaces[iRefTopEntity].CheckAndRepairContours(false);
                    }
                }
                else if (_lSceneSurfaces[iRefMainEntity].IsCylindrical == true && _lSceneSurfaces[iRefTopEntity].IsCylindrical == true)
                {
                    // Of two cylinders, the one with the smaller radius gets
                    // CheckAndRepairContours(true) and the larger one gets false. Other curved
                    // combinations are paired but not repaired.
                    if (_lSceneSurfaces[iRefMainEntity].Radius < _lSceneSurfaces[iRefTopEntity].Radius)
                    {
                        _lSceneSurfaces[iRefMainEntity].CheckAndRepairContours(true);

                        if (bRepairTopSurface == true)
                        {
                            _lSceneSurfaces[iRefTopEntity].CheckAndRepairContours(false);
                        }
                    }
                    else
                    {
                        _lSceneSurfaces[iRefMainEntity].CheckAndRepairContours(false);

                        if (bRepairTopSurface == true)
                        {
                            _lSceneSurfaces[iRefTopEntity].CheckAndRepairContours(true);
                        }
                    }
                }
            }
            else
            {
                // An unpaired face is coloured RosyBrown and queued for the second pass.
                _lSceneSurfaces[iRefMainEntity].Color = Color.RosyBrown;

                lNonCheckedEntities.Add(iRefMainEntity);
            }
        }
        /// <summary>
        /// A null list leaves the scene unchanged but still restores the cursor that the
        /// constructor set to waiting.
        /// </summary>
        public void SetSceneSurfaces(List<CustomEntity> lSurfaces)
        {
            if (lSurfaces != null)
            {
                _lSceneSurfaces = lSurfaces;

                // Repair runs only when the OneSideAutoRepair setting is on, and it reorders
                // _lSceneSurfaces before display.
                if (UnfoldSettings.SettingsManager.OneSideAutoRepair)
                {
                    CheckContoursAndNormalsForScene();
                }

                DisplaySurfaces(_lSceneSurfaces, null);
            }
            
            IsWorking(false);
        }
        /// <summary>
        /// Hides the main layer, recreates the working layer and adds the visible surfaces of both
        /// lists to the viewport. Entities with IsVisible false get the layer but are not added.
        /// Always returns 0.
        /// </summary>
        public int DisplaySurfaces(List<CustomEntity> lBaseSurfaces, List<CustomEntity> lBuildedSurfaces)
        {
            _viewport.Layers["main_layer"].Visible = false;

            this.ResetLayer(this._sOneSideLayerName);
            _viewport.Layers[this._sOneSideLayerName].Visible = true;

            double MyTolerance = UserMode._dTolerance;

            List<Surface> lFinalSurfaces = new List<Surface>();
            if (lBaseSurfaces != null && lBaseSurfaces.Count > 0)
            {
                foreach (CustomEntity oLoopEntity in lBaseSurfaces)
                {
                    Surface oSurface = oLoopEntity.GetSurface();

                    if (oSurface != null)
                    {
                        oSurface.ColorMethod = colorMethodType.byEntity;
                        oSurface.LayerName = this._sOneSideLayerName;
                        if (oLoopEntity.IsVisible == true)
                        {
                            lFinalSurfaces.Add(oSurface);
                        }
                    }
                }
            }

            if (lBuildedSurfaces != null && lBuildedSurfaces.Count > 0)
            {
                foreach (CustomEntity oLoopEntity in lBuildedSurfaces)
                {
                    // Built surfaces are recoloured semi-transparent green (alpha 128) on every
                    // redraw, which sets them apart from the base surfaces.
                    oLoopEntity.Color = Color.FromArgb(128, 0, 255, 0);
                    Surface oSurface = oLoopEntity.GetSurface();

                    if (oSurface != null)
                    {
                        oSurface.ColorMethod = colorMethodType.byEntity;
                        oSurface.LayerName = this._sOneSideLayerName;
                        if (oLoopEntity.IsVisible == true)
                        {
                            lFinalSurfaces.Add(oSurface);
                        }
                    }
                }
            }

            _viewport.Entities.AddRange(lFinalSurfaces);

            _viewport.Invalidate();

            return 0;
        }
        /// <summary>
        /// Returns the first sheet followed by the second. Both are empty until a build has run.
        /// </summary>
        public List<CustomEntity> GetEntitiesToConvert()
        {
            List<CustomEntity> lReturnedEntities = new List<CustomEntity>();

            lReturnedEntities.AddRange(_lBuildedSurfaces0);
            lReturnedEntities.AddRange(_lBuildedSurfaces1);

            return lReturnedEntities;
        }
        /// <summary>
        /// Counts planar and cylindrical faces, but the flag below is set to true whatever the
        /// counts are.
        /// </summary>
        private void UpdateMode()
        {
            int iPlanarEntities = 0, iCylindricalEntities = 0;
            foreach (CustomEntity oLoopEntity in _lSelectedSurfaces)
            {
                if (oLoopEntity.IsPlanar)
                {
                    iPlanarEntities++;
                }
                else if (oLoopEntity.IsCylindrical)
                {
                    iCylindricalEntities++;
                }
            }

            // After any ValidateSelection, UpdateObject takes the cylinder-insertion branch
            // whenever it has at least one surface.
            _bMustCreateCylindricalSurfaces = true;
        }
        /// <summary>
        /// Copies every selected face that has outer edges; faces without edges are skipped, and
        /// method 2 reverses the orientation of each copy. It then inserts cylinders if needed and
        /// hands the result to UpdateObject_Classic. Returns 0.
        /// </summary>
        public int UpdateObject()
        {
            /////////////////| Entity Management |////////////////

            List<CustomEntity> lReBuildOneSideSurfaces = new List<CustomEntity>();
            CustomEntity oNewCustomEntity;
            if (UnfoldSettings.SettingsManager.OneSideCreationMethod == 2)
            {
                foreach (CustomEntity oLoppEntity in _lSelectedSurfaces)
                {
                    oNewCustomEntity = new CustomEntity(oLoppEntity);
                    if (oNewCustomEntity.ExtEdges != null)
                    {
                        oNewCustomEntity.InvertOrientation();
                        lReBuildOneSideSurfaces.Add(oNewCustomEntity);
                    }
                }
            }
            else
            {
                foreach (CustomEntity oLoppEntity in _lSelectedSurfaces)
                {
                    oNewCustomEntity = new CustomEntity(oLoppEntity);
                    if (oNewCustomEntity.ExtEdges != null)
                    {
                        lReBuildOneSideSurfaces.Add(oNewCustomEntity); 
                    }
                }
            }


            ///////////////////// constraints management /////////////////////
            if ((_lConstraints.Count > 0 || _bMustCreateCylindricalSurfaces) && lReBuildOneSideSurfaces.Count > 0)
            {
                // Method 1 builds around the mid surface, so half the thickness is added to the
                // suggested radius. Example: radius 1.0 and thickness 2 give 2.0.
                double dSuggestedInteriorRadius = _dSuggestedInteriorRadius;
                if (UnfoldSettings.SettingsManager.OneSideCreationMethod == 1)
                {
                    dSuggestedInteriorRadius = _dSuggestedInteriorRadius + 0.5 * _dSheetThickness;
                }

                // The last flag is false only for method 1. The constraint list decides where
                // folds are created.
                List<CustomEntity> lReBuildOneSideSurfaces1 = CustomLib3D.AddCylindersToIntersections(ref lReBuildOneSideSurfaces, dSuggestedInteriorRadius, _dSheetThickness, (UnfoldSettings.SettingsManager.OneSideCreationMethod != 1), _lConstraints);

                UpdateObject_Classic(lReBuildOneSideSurfaces1);

            }
            else
            {
                UpdateObject_Classic(lReBuildOneSideSurfaces);
            }

            return 0;
        }
        /// <summary>
        /// Clears both lists, then fills them according to the creation method; other method values
        /// leave both empty and draw nothing. An IndexOutOfRangeException during the build is
        /// swallowed, leaving the lists partly filled. Returns 0.
        /// </summary>
        public int UpdateObject_Classic(List<CustomEntity> lRefEntities)
        {
            double iTolerance = UserMode._dTolerance;

            _lBuildedSurfaces0.Clear();
            _lBuildedSurfaces1.Clear();
            int iOneSideCreationMethod = UnfoldSettings.SettingsManager.OneSideCreationMethod;

            if (lRefEntities != null)
            {
                try
                {
                    if (iOneSideCreationMethod == 0 || iOneSideCreationMethod == 2)
                    {
                        foreach (CustomEntity oSurface in lRefEntities)
                        {
                            // Methods 0 and 2 store the reference entity itself, not a copy, in
                            // the first sheet.
                            _lBuildedSurfaces0.Add(oSurface);

                            ////////////////////////// creation //////////////////////////
                            CustomEntity CopySurface = new CustomEntity(oSurface);

                            CopySurface.Offset(-_dSheetThickness);
                            if (CopySurface != null)
                            {
                                CopySurface.Regen();

                                Surface myEntity0 = CopySurface.GetSurface();
                                if (myEntity0 != null)
                                {
                                    // The partner takes the reference's EntityData, so
                                    // UpdateConstraintsOnSelection can read index pairs from
                                    // either sheet.
                                    myEntity0.EntityData = oSurface.GetSurface().EntityData;
                                    _lBuildedSurfaces1.Add(CopySurface);
                                }
                            }
                        }
                        // Only the offset sheet is checked for crossing planar edges.
                        CheckIntersections(ref _lBuildedSurfaces1);

                        DisplaySurfaces(_lBuildedSurfaces0, _lBuildedSurfaces1);
                    }
                    else if (iOneSideCreationMethod == 1)
                    {
                        List<CustomEntity> lBaseSurfaces = new List<CustomEntity>();

                        foreach (CustomEntity oSurface in lRefEntities)
                        {
                            lBaseSurfaces.Add(oSurface);

                            CustomEntity CopySurface = new CustomEntity(oSurface);

                            // Method 1 places the two sheets half a thickness on each side of the
                            // reference. The references are drawn as base surfaces and both sheets
                            // in green.
                            CopySurface.Offset(-0.5 * _dSheetThickness);
                            if (CopySurface != null)
                            {
                                CopySurface.Regen();
                                _lBuildedSurfaces0.Add(CopySurface);
                            }

                            CopySurface = new CustomEntity(oSurface);

                            CopySurface.Offset(0.5 * _dSheetThickness);
                            if (CopySurface != null)
                            {
                                CopySurface.Regen();
                                _lBuildedSurfaces1.Add(CopySurface);
                            }
                        }

                        List<CustomEntity> lFinalSurfaces = new List<CustomEntity>();

                        lFinalSurfaces.AddRange(_lBuildedSurfaces0);
                        lFinalSurfaces.AddRange(_lBuildedSurfaces1);

                        DisplaySurfaces(lBaseSurfaces, lFinalSurfaces);
                    }
                }
                catch (IndexOutOfRangeException)
                {
                }
            }

            return 0;
        }
        /// <summary>
        /// Checks each pair of planar entities once. When any straight edge of one crosses a
        /// straight edge of the other at a single point more than the tolerance from all four
        /// endpoints, each is trimmed against the other's plane with its normal reversed.
        /// </summary>
        private void CheckIntersections(ref List<CustomEntity> lCustomEntities)
        {
            double dMyTolerance = UserMode._dTolerance;

            for (int i = 0; i < lCustomEntities.Count; i++)
            {
                for (int j = i + 1; j < lCustomEntities.Count; j++)
                {
                    if (lCustomEntities[i].IsPlanar && lCustomEntities[j].IsPlanar)
                    {
                        Point3D[] oIntersections = null;

                        bool bIntersections = false;
                        foreach (ICurve oLoopCurve0 in lCustomEntities[i].ExtEdges.CurveList)
                        {
                            foreach (ICurve oLoopCurve1 in lCustomEntities[j].ExtEdges.CurveList)
                            {
                                if (oLoopCurve0.GetType().Name == "Line" && oLoopCurve1.GetType().Name == "Line")
                                {
                                    Line oLine0 = new Line(oLoopCurve0.StartPoint, oLoopCurve0.EndPoint);
                                    Line oLine1 = new Line(oLoopCurve1.StartPoint, oLoopCurve1.EndPoint);

                                    oIntersections = CustomLib2D.Intersection(oLine0, oLine1, dMyTolerance);

                                    if (oIntersections != null && oIntersections.Count() == 1 &&
                                        oIntersections[0].DistanceTo(oLine0.StartPoint) > dMyTolerance &&
                                        oIntersections[0].DistanceTo(oLine0.EndPoint) > dMyTolerance &&
                                        oIntersections[0].DistanceTo(oLine1.StartPoint) > dMyTolerance &&
                                        oIntersections[0].DistanceTo(oLine1.EndPoint) > dMyTolerance)
                                    {
                                        Plane plane0 = new Plane(lCustomEntities[i].PlanarPlane.Origin, -1.0 * lCustomEntities[i].PlanarPlane.AxisZ);
                                        Plane plane1 = new Plane(lCustomEntities[j].PlanarPlane.Origin, -1.0 * lCustomEntities[j].PlanarPlane.AxisZ);

                                        lCustomEntities[i].Trim(plane1, true);
                                        lCustomEntities[j].Trim(plane0, true);

                                        bIntersections = true;
                                        // One crossing is enough: both loops stop, so each pair is
                                        // trimmed at most once.
                                        break;
                                    }
                                }
                            }

                            if (bIntersections)
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the second sheet only, from the current first sheet, offsetting each copy by
        /// minus the thickness and reversing its contour. Method 1 leaves both lists unchanged, and
        /// the method always returns 0.
        /// </summary>
        public int UpdateObjectFromSurface0()
        {
            double iTolerance = UserMode._dTolerance;
            int iOneSideCreationMethod = UnfoldSettings.SettingsManager.OneSideCreationMethod;

            if (_lBuildedSurfaces0 != null)
            {
                try
                {
                    if (iOneSideCreationMethod == 0 || iOneSideCreationMethod == 2)
                    {
                        _lBuildedSurfaces1.Clear();

                        foreach (CustomEntity oSurface in _lBuildedSurfaces0)
                        {
                            ////////////////////////// creation //////////////////////////
                            CustomEntity CopySurface = new CustomEntity(oSurface);

                            CopySurface.Offset(-_dSheetThickness);
                            if (CopySurface != null)
                            {
                                CopySurface.ReverseContour();
                                CopySurface.Regen();
                                _lBuildedSurfaces1.Add(CopySurface);
                            }
                        }

                        DisplaySurfaces(_lBuildedSurfaces0, _lBuildedSurfaces1);
                    }
                }
                catch (IndexOutOfRangeException)
                {
                }
            }

            return 0;
        }
        #endregion
        #region UI gestion
        /// <summary>
        /// Does nothing outside fold-edit mode. In fold-edit mode it always raises the event, with
        /// NONE unless the selection is exactly one cylinder or exactly two planes. Example: two
        /// planes plus one cylinder gives NONE.
        /// </summary>
        public void UpdateGUI()
        {
            if (_bEditFoldLocation == true)
            {
                int iCylSelected = 0;
                int iPlanSelected = 0;

                foreach (Environment.SelectedItem oLoopItem in ObjectSelection.GetLastSelectedItems())
                {
                    if (oLoopItem.Item != null)
                    {
                        Surface oCurrentSurface = oLoopItem.Item as Surface;

                        if (oCurrentSurface != null)
                        {
                            // Types are compared by exact name, so subclasses of these surface
                            // types are not counted.
                            if (oCurrentSurface.GetType().Name == "CylindricalSurface")
                            {
                                iCylSelected++;
                            }
                            else if (oCurrentSurface.GetType().Name == "PlanarSurface")
                            {
                                iPlanSelected++;
                            }
                        }
                    }
                }

                int iUpdate = (int)UI_ACTION.NONE;
                if (iPlanSelected == 0 && iCylSelected == 1)
                {
                    iUpdate = (int)UI_ACTION.CLICK_CYL;
                }
                else if (iPlanSelected == 2 && iCylSelected == 0)
                {
                    iUpdate = (int)UI_ACTION.CLICK_PLAN;
                }

                OneSideEditFoldChanged(new UnfoldSettings.IntEventArgs(iUpdate));
            }
        }
        /// <summary>
        /// A right click edits constraints in fold-edit mode and flips normals otherwise, and
        /// always returns an empty string. Any other button returns the key "UserInfoOneSide01"
        /// when nothing has been selected yet.
        /// </summary>
        public String MouseDown(MouseEventArgs e, bool bMultipleSelection)
        {
            String strErrorMassage = "";
            if (e.Button == MouseButtons.Right)
            {
                if (_bEditFoldLocation == true)
                {
                    UpdateConstraintsOnSelection();
                }
                else
                {
                    InvertNormalsOnSelection();
                }
            }
            else
            {
                if (_lSelectedSurfaces.Count == 0)
                {
                    return "UserInfoOneSide01";
                }
            }
            return strErrorMassage;
        }
        /// <summary>
        /// Raises the static event only if there is at least one subscriber.
        /// </summary>
        public void OneSideEditFoldChanged(UnfoldSettings.IntEventArgs args)
        {
            if (_OneSideEditFoldChanged != null)
            {
                _OneSideEditFoldChanged(args);
            }
        }
        #endregion
    }
}
