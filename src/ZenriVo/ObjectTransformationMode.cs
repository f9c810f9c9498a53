/*
 * Lets the user move a selected block reference with the Eyeshot object manipulator and snap one
 * planar surface of it face-to-face against another. All state lives in static fields, so Init
 * must be given a viewport before IsEnable is set or any handler runs. A right click in the
 * AutoDetectSurfaces step calls InitMagneticMode, which takes the first block reference in the
 * last selection and opens the manipulator on its world placement. Each drag writes the
 * manipulator transformation into the reference copy, MouseMove highlights planar surfaces under
 * the cursor, and Enter aligns the highlighted movable surface onto the candidate. A double click
 * commits the result to the block reference and returns to AutoDetectSurfaces.
 */
namespace ZenriVo
{
    #region Imports

    using devDept.Eyeshot;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using UnfoldFileFormat;
    using UnfoldFileProcessing;

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    #endregion Imports

    #region Class ObjectTransformationMode
    public static class ObjectTransformationMode
    {
        /// <summary>
        /// Set only by Init with a non-null argument. The IsEnable setter and every handler
        /// dereference it.
        /// </summary>
        private static ObjectSelectionViewport _viewport = null;
        /// <summary>
        /// While false, the mouse handlers return -1 and OnEnterKey returns false without touching
        /// any state.
        /// </summary>
        private static bool _bEnable;

        /// <summary>
        /// Init and MouseDoubleClick set this to AutoDetectSurfaces. A left click moves it from
        /// SelectingCandidateSurface to SelectingCurrentSurface.
        /// </summary>
        private static ObjectTransformationStep _eEditStep;

        private static CustomTransformation _currentTransformation;

        private static double _dTolerance;

        /// <summary>
        /// The block reference picked by InitMagneticMode. MouseDoubleClick writes the final
        /// transformation into it.
        /// </summary>
        private static BlockReference _blockRef;

        /// <summary>
        /// The reference that follows the manipulator during drags. The drag handler does nothing
        /// while this is null.
        /// </summary>
        private static BlockReference _blockRefCopy;

        /// <summary>
        /// The block reference's own transformation, captured when manipulation starts. Manipulator
        /// results are multiplied in front of it to get the new transformation.
        /// </summary>
        private static Transformation _initialTransformation = null;

        public static bool IsEnable
        {
            get { return _bEnable; }
            // Enabling the mode also shows the viewport grid, and disabling it hides the grid
            // again.
            set
            {
                _bEnable = value;
                _viewport.ActiveViewport.Grid.Visible = _bEnable;
            }
        }

        /// <summary>
        /// Surfaces are highlighted by colour. The current one turns red, and a replaced one goes
        /// back to translucent light cyan (alpha 128).
        /// </summary>
        private static List<Surface> _lMovableSurfaces = null;
        private static Surface _bestCandidateSurf = null;
        private static Surface _bestMovableSurf = null;

        /// <summary>
        /// Resets every static field to its starting value. The stored viewport is replaced, and
        /// the manipulator handlers subscribed, only when a non-null viewport is passed. A null
        /// argument keeps the earlier viewport.
        /// </summary>
        public static void Init(ObjectSelectionViewport viewport)
        {
            _bEnable = false;
            _eEditStep = ObjectTransformationStep.AutoDetectSurfaces;

            _currentTransformation = new CustomTransformation();
            _dTolerance = UnfoldSettings.UserMode._dTolerance;

            _blockRefCopy = null;
            _initialTransformation = null;

            _lMovableSurfaces = null;
            _bestCandidateSurf = null;
            _bestMovableSurf = null;

            if (viewport != null)
            {
                _viewport = viewport;
                // Only the edited geometry is drawn while the manipulator is active, not a ghost
                // of its original position.
                _viewport.ObjectManipulator.ShowOriginalWhileEditing = false;

                _viewport.ObjectManipulator.MouseOver +=
                    new devDept.Eyeshot.ObjectManipulator.ObjectManipulatorEventHandler(
                        OnObjectManipulatorMouseOver);

                _viewport.ActiveViewport.OriginSymbol.Visible = true;

                _viewport.ObjectManipulator.MouseDrag +=
                    new devDept.Eyeshot.ObjectManipulator.ObjectManipulatorEventHandler(
                        OnObjectManipulatorMouseDrag);
            }
        }

        /// <summary>
        /// Handler de l'evenement MouseDown de Viewport pour ObjectTransformationMode
        /// </summary>
        /// <returns>
        ///     0 : Appliquee
        /// </returns>
        public static int MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Return codes: -1 when the mode is disabled, 0 when applied, 1 when ignored, 2 when
            // applied without zoom. A right click in AutoDetectSurfaces passes on
            // InitMagneticMode's result instead.
            int iResult = 0; // Appliquee par defaut
            if (!_bEnable)
            {
                return -1;
            }
            MouseEventArgs mouseEventArgs = e;
            if (mouseEventArgs.Button == MouseButtons.Left)
            {
                // A left click does nothing in the first step. Surface picking only happens in the
                // later steps.
                if (_eEditStep == ObjectTransformationStep.AutoDetectSurfaces)
                {
                    iResult = 1; // Ignorée = 1
                }
                else
                {
                    // The step advances only when a candidate surface is highlighted and the step
                    // is SelectingCandidateSurface. Every other left click outside
                    // AutoDetectSurfaces still returns 2.
                    if (_bestCandidateSurf != null)
                    {
                        if (_eEditStep == ObjectTransformationStep.SelectingCandidateSurface)
                        {
                            _eEditStep = ObjectTransformationStep.SelectingCurrentSurface;
                            InitNextStep();
                        }
                    }

                    iResult = 2; // Application sans Zoom
                }
            }
            else if (mouseEventArgs.Button == MouseButtons.Right)
            {
                // A right click in the first step starts manipulating the selected block. In other
                // steps it only redraws the viewport.
                if (_eEditStep == ObjectTransformationStep.AutoDetectSurfaces)
                {
                    iResult = InitMagneticMode();
                    Transformation transform = new Transformation();
                    transform.Identity();
                }
                _viewport.Invalidate();
            }
            return iResult;
        }

        /// <summary>
        /// Handler de l'evenement EnterKey de Viewport pour ObjectTransformationMode
        /// </summary>
        /// <returns> Snapping effectué ou non
        /// </returns>
        public static bool OnEnterKey()
        {
            if (!_bEnable)
            {
                return false;
            }

            // A snap happens only in AutoDetectSurfaces with both surfaces highlighted. The method
            // still returns true whenever the mode is enabled, even if nothing was aligned.
            if (_eEditStep == ObjectTransformationStep.AutoDetectSurfaces)
            {
                if (_bestMovableSurf != null && _bestCandidateSurf != null)
                {
                    // MouseMove stores these fields only for entities whose type name is
                    // PlanarSurface, so both casts succeed for values it set.
                    PlanarSurface candidateSurf = _bestMovableSurf as PlanarSurface;
                    PlanarSurface targetSurf = _bestCandidateSurf as PlanarSurface;

                    // The plane is cloned so that flipping it leaves the target surface's own
                    // plane untouched. The flipped normal makes Align3D turn the movable surface
                    // to face the target instead of pointing the same way.
                    Plane targetPlane = targetSurf.Plane.Clone() as Plane;
                    targetPlane.Flip();

                    Transformation transform = new Align3D(candidateSurf.Plane, targetPlane);
                    // Multiplying on the left applies the alignment after the manipulation done so
                    // far, so earlier drags are kept.
                    _viewport.ObjectManipulator.Transformation = transform * _viewport.ObjectManipulator.Transformation;
                }
            }
            return true;
        }

        /// <summary>
        /// In SelectingCurrentSurface, marks the chosen candidate GreenYellow. Only entities on the
        /// movable layer are left selectable, so MouseMove, which checks Selectable, can then only
        /// pick movable surfaces. Entities on other layers keep their current selectability.
        /// </summary>
        private static void InitNextStep()
        {
            if (_eEditStep == ObjectTransformationStep.SelectingCurrentSurface)
            {
                _bestCandidateSurf.Color = Color.GreenYellow;

                foreach (Entity entity in _viewport.Entities)
                {
                    if (entity.LayerName == "UnMovableSurfacesLayer")
                    {
                        entity.Selectable = false;
                    }
                    else if (entity.LayerName == "MovableSurfacesLayer")
                    {
                        entity.Selectable = true;
                    }
                }
            }

            _viewport.Invalidate();
        }

        /// <summary>
        /// Removing and re-adding both layers gives each manipulation session fresh layer entries.
        /// The method returns -1 both when no block reference is found and after it enables the
        /// manipulator.
        /// </summary>
        public static int InitMagneticMode()
        {
            int iResult = -1;
            if (_viewport.Layers.Contains("MovableSurfacesLayer"))
            {
                _viewport.Layers.Remove("MovableSurfacesLayer");
            }
            _viewport.Layers.Add("MovableSurfacesLayer");
            if (_viewport.Layers.Contains("UnMovableSurfacesLayer"))
            {
                _viewport.Layers.Remove("UnMovableSurfacesLayer");
            }
            _viewport.Layers.Add("UnMovableSurfacesLayer");

            List<string> strSelectedEntity = new List<string>();
            _blockRef = null;
            for (int i = 0; i < ObjectSelection.GetLastSelectedItems().Count; i++)
            {
                // The type-name test matches only the exact BlockReference type, not subclasses.
                // The loop stops at the first match and makes that item's parents the viewport's
                // current stack.
                if (ObjectSelection.GetLastSelectedItems()[i].Item != null &&
                    ObjectSelection.GetLastSelectedItems()[i].Item.GetType().Name == "BlockReference")
                {
                    _blockRef = ObjectSelection.GetLastSelectedItems()[i].Item as BlockReference;
                    _blockRefCopy = ObjectSelection.GetLastSelectedItems()[i].Item as BlockReference;
                    _viewport.SetCurrentStack(ObjectSelection.GetLastSelectedItems()[i].Parents, true);
                    strSelectedEntity.Add(_blockRef.BlockName);
                    break;
                }
            }

            if (_blockRef == null)
            {
                return iResult;
            }

            // The manipulator opens at the world placement, the parent transform times the local
            // one. For example, a parent translation of (10,0,0) and a local translation of
            // (0,5,0) put the gizmo at (10,5,0). Without a parent transform, the local
            // transformation alone is used.
            _initialTransformation = _blockRef.Transformation;
            {
                Transformation tmp = _blockRef.AccumulatedParentsTransform;
                if (tmp != null)
                {
                    tmp = tmp * _initialTransformation;
                }

                _viewport.ObjectManipulator.Enable(tmp ?? _initialTransformation, true);
                _viewport.ObjectManipulator.TranslateX.Color = Color.Blue;
                _viewport.ObjectManipulator.TranslateY.Color = Color.Green;
                _viewport.ObjectManipulator.TranslateZ.Color = Color.Red;
                // When the temporary selection block exists, the copy becomes a separate reference
                // with the same transformation and block name, and that block is emptied.
                // Otherwise the copy is the selected reference itself, so drags move it directly.
                if (_viewport.Blocks.Contains("TempSelectionBlock"))
                {
                    Block tmpBlock = _viewport.Blocks["TempSelectionBlock"];
                    _blockRefCopy = new BlockReference(_blockRef.Transformation, _blockRef.BlockName);
                    _lMovableSurfaces = new List<Surface>();
                    _viewport.Blocks["TempSelectionBlock"].Entities.Clear();
                }
                return iResult;
            }
        }

        private static void SetBlocksSelectivityAndVisibility(bool bVisibility, bool bSelectivity)
        {
            for (int i = 0; i < _viewport.Blocks.Count; i++)
            {
                Block block = _viewport.Blocks[i];
                List<Entity> selectedSurf = null;
                if (block.Entities != null)
                {
                    selectedSurf = block.Entities.ToList();
                }
            }
        }

        /// <summary>
        /// Handler de l'evenement MouseMove de Viewport pour ObjectTransformationMode
        /// </summary>
        /// <returns>
        ///     0 : Appliquee
        /// </returns>
        public static int MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!_bEnable)
            {
                return -1;
            }
            int iResult = 0; // Appliquee par defaut
            // A negative index means no entity is under the cursor, and nothing changes.
            int entityIndex = _viewport.GetEntityUnderMouseCursor(e.Location, true);
            if (entityIndex > -1)
            {
                if (_eEditStep == ObjectTransformationStep.SelectingCandidateSurface)
                {
                    // The highlight changes only when the cursor reaches a different planar
                    // surface, so hovering over the same one does not redraw.
                    if (_viewport.Entities[entityIndex].GetType().Name == "PlanarSurface" && _viewport.Entities[entityIndex] != _bestCandidateSurf)
                    {
                        if (_bestCandidateSurf != null)
                        { _bestCandidateSurf.Color = Color.FromArgb(128, 224, 255, 255); }
                        _bestCandidateSurf = _viewport.Entities[entityIndex] as Surface;
                        _bestCandidateSurf.Color = Color.Red; _viewport.Invalidate();
                    }

                }
                else if (_eEditStep == ObjectTransformationStep.SelectingCurrentSurface && _viewport.Entities[entityIndex].Selectable == true && _viewport.Entities[entityIndex].LayerName == "MovableSurfacesLayer")
                {
                    if (_viewport.Entities[entityIndex].GetType().Name == "PlanarSurface" && _viewport.Entities[entityIndex] != _bestMovableSurf)
                    {
                        if (_bestMovableSurf != null)
                        { _bestMovableSurf.Color = Color.FromArgb(128, 224, 255, 255); }
                        _bestMovableSurf = _viewport.Entities[entityIndex] as Surface;
                        _bestMovableSurf.Color = Color.Red; _viewport.Invalidate();
                    }
                }
            }
            return iResult;
        }

        /// <summary>
        /// Handler de l'evenement MouseDoubleClick de Viewport pour ObjectTransformationMode
        /// </summary>
        /// <returns>
        ///     0 : Appliquee
        /// </returns>
        public static int MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!_bEnable)
            {
                return -1;
            }
            // Commits the manipulator, then gives the block reference the manipulator
            // transformation times the transformation captured at the start.
            _viewport.ObjectManipulator.Apply();
            _blockRef.Transformation = _viewport.ObjectManipulator.Transformation * _initialTransformation;
            _blockRef.Visible = true;
            // Reset removes the temporary layers before Regen rebuilds the entities. The step and
            // the custom transformation are then returned to their starting state for the next
            // session.
            Reset();
            _viewport.Entities.Regen();
            _eEditStep = ObjectTransformationStep.AutoDetectSurfaces;
            _viewport.Invalidate();
            _currentTransformation.Reset();
            return 0; // Appliquee
        }

        private static void OnObjectManipulatorMouseOver(object sender,
            devDept.Eyeshot.ObjectManipulator.ObjectManipulatorEventArgs args)
        {
            string comment = string.Empty;
        }

        private static void OnObjectManipulatorMouseDrag(object sender,
            devDept.Eyeshot.ObjectManipulator.ObjectManipulatorEventArgs args)
        {
            if (_blockRefCopy == null)
            {
                return;
            }

            // Of all the manipulator actions, only rotation is passed on, to UpdateRotation, with
            // the drag axis.
            switch (args.ActionMode)
            {
                case devDept.Eyeshot.ObjectManipulator.actionType.Scale:

                    break;
                case devDept.Eyeshot.ObjectManipulator.actionType.Translate:

                    break;
                case devDept.Eyeshot.ObjectManipulator.actionType.Rotate:
                    UpdateRotation(args.Axis);
                    break;
                case devDept.Eyeshot.ObjectManipulator.actionType.RotateFree:
                    break;
                default:
                    break;
            }

            if (_eEditStep == ObjectTransformationStep.AutoDetectSurfaces)
            {
                Point3D detectPosition = ((Point2D)(sender as devDept.Eyeshot.ObjectManipulator).Position).Clone() as Point3D;
                detectPosition.TransformBy(_viewport.ObjectManipulator.Transformation);
                if (_bestCandidateSurf != null)
                {
                    _viewport.Invalidate();
                }
            }

            // Every drag step recomputes the copy from the initial transformation rather than
            // adding to it, so repeated events do not build up. The near and far planes are then
            // adjusted so the moved geometry stays inside the clipping range.
            _blockRefCopy.Transformation = _viewport.ObjectManipulator.Transformation * _initialTransformation;
            _viewport.AdjustNearAndFarPlanes();
            _viewport.Invalidate();
        }

        private static void UpdateRotation(Vector3D vAxis)
        {
            Transformation T = _viewport.ObjectManipulator.Transformation;
        }

        /// <summary>
        /// Return the unique selected entity and the number of selected entity for  input blockref
        /// </summary>
        /// <param name="countSelected"> You can count the number of selected entity with input blockRef</param>
        /// <param name="currBlockref"> the current blockref which we searched on which there are only 1 selected entity</param>
        /// <returns></returns>
        private static Entity GetSelectedEntity(out int countSelected, BlockReference currBlockref)
        {
            // Counts the selected entities inside the block definition of the given reference and
            // returns the last one found. With a null reference or an unknown block name, the
            // count is 0 and the result is null.
            Entity retSelectedEntity = null;
            countSelected = 0;

            if (currBlockref != null && _viewport.Blocks.Contains(currBlockref.BlockName))
            {
                IList<Entity> listEntity = _viewport.Entities;
                Block blk = _viewport.Blocks[currBlockref.BlockName];
                listEntity = blk.Entities;
                foreach (Entity ent in listEntity)
                {
                    if (ent.Selected)
                    {
                        ++countSelected;
                        retSelectedEntity = ent;
                    }
                }
            }
            return retSelectedEntity;
        }

        /// <summary>
        /// Removes both temporary layers if they exist and clears the viewport's entity selection.
        /// </summary>
        private static void Reset()
        {
            if (_viewport.Layers.Contains("MovableSurfacesLayer"))
            {
                _viewport.Layers.Remove("MovableSurfacesLayer");
            }
            if (_viewport.Layers.Contains("UnMovableSurfacesLayer"))
            {
                _viewport.Layers.Remove("UnMovableSurfacesLayer");
            }

            for (int i = 0; i < _viewport.Blocks.Count; i++)
            {
                Block block = _viewport.Blocks[i];
                List<Entity> selectedSurf = null;
                if (block.Entities != null)
                {
                    selectedSurf = block.Entities.ToList();

                }
            }
            _viewport.Entities.ClearSelection();
        }
    }
    #endregion Class ObjectTransformationMode
}
