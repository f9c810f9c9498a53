/*
 * Lets the user move a selected block reference in an Eyeshot Model with three draggable axis
 * arrows, and optionally snap one of its faces onto a face of another block. A right click picks
 * the last selected block reference, or the block reference that owns a selected Brep. It then
 * clones it, hides the rest of the scene, and draws the arrows, the block's own surfaces
 * ("movable") and the surfaces of the other blocks on "main_layer" ("unmovable"). Arrow drags and
 * surface alignments build up a CustomTransformation, which GetCurrentBlockTransformation wraps
 * around the clone's full transformation to place the arrows and movable surfaces. The _step field
 * is the shared state machine: the public mouse handlers read and advance it, and Reset sets it
 * back to None. A double click writes the composed transformation onto the original block
 * reference, passes the movable surfaces to AIManager.Update, and resets.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using UnfoldSettings;
using UnfoldFileFormat;

namespace ZenriVo
{
    /// <summary>
    /// The host forwards mouse events to the public Mouse* methods and redraws when MouseDown
    /// returns 2; the Set* methods and the static event connect it to transformation text boxes.
    /// </summary>
    public class CustomObjectManipulator
    {
        #region Members
        /// <summary>
        /// Read only through IsEnable; no other code here uses this flag to gate the mouse
        /// handlers.
        /// </summary>
        private bool _bIsEnable;
        /// <summary>
        /// When true, MouseDown and MouseMove also pick and highlight surfaces for face-to-face
        /// alignment; the constructor turns it on.
        /// </summary>
        private bool _bMagneticMode;
        private Model _viewport;
        /// <summary>
        /// Main transitions: right click moves it from None to BlockReferenceSelected. Hovering an
        /// arrow gives ControlHighLighted, and a left press then gives ControlDrag, which a left
        /// release turns back into ControlHighLighted. In magnetic mode a click on a movable
        /// surface gives MovableSurfaceSelected, then a click on an unmovable one gives
        /// UnMovableSurfaceSelected. A further click on an unmovable surface aligns the faces and
        /// returns to BlockReferenceSelected.
        /// </summary>
        private ObjectManipulatorStep _step;
        /// <summary>
        /// Records the arrow last hovered in MouseMove; the drag code and GetCurrentPosition read
        /// it to choose the axis, and only Reset clears it.
        /// </summary>
        private ControlTypeSelected _controlType;

        // Event handler 
        public static event ObjectTransformationCoeffEventHandler ObjectTransformationCoeffEH;
        /// <summary>
        /// Static, so the guard is shared by every instance and by every subscriber of the static
        /// event; it stops UpdateTextBoxes from raising the event again while a handler is still
        /// running.
        /// </summary>
        private static bool _bIsUpdatingTextBoxes;

        /// <summary>
        /// Used both as the Regen tolerance for extracted surfaces and as the threshold for
        /// comparing rotation axes in GetRotationOrientedDegreeAngle.
        /// </summary>
        private double _dDisplayTolerance;
        /// <summary>
        /// MouseMove ignores any move whose screen distance from this point is below the grid step.
        /// </summary>
        private System.Drawing.Point _pLastPosition;
        // Transformation
        private CustomTransformation _currentTransformation;
        // Center of the selected block reference
        private Point3D _pInitialCenter;
        // Block reference
        private BlockReference _initialBlockRef;
        /// <summary>
        /// The clone that receives the full transformation; the original in _initialBlockRef is
        /// only written on double click, so cancelling leaves the scene unchanged.
        /// </summary>
        private BlockReference _currentBlockref;

        // UnMovable Surfaces
        private List<Surface> _lUnMovableSurfaces;

        // Movable surfaces
        private List<Surface> _lMovableSurfaces;
        /// <summary>
        /// Set when a movable surface is clicked in magnetic mode; AlignSurfaces and the corner
        /// navigation methods dereference it.
        /// </summary>
        private SelectedSurface _SelectedMovableSurface;
        private SelectedSurface _SelectedUnMovableSurface;
        /// <summary>
        /// Base arrow size passed to Mesh.CreateArrow; a hovered arrow is drawn at 72 + 72 / 2 =
        /// 108.
        /// </summary>
        private int _iArrowSize;
        #endregion

        /// <summary>
        /// Setting either true or false calls Reset, so toggling the manipulator always drops any
        /// uncommitted transformation and makes all scene entities visible again.
        /// </summary>
        public bool IsEnable 
        { 
            get => _bIsEnable;
            set
            {
                _bIsEnable = value;
                Reset();
            }
        }
        public bool MagneticMode { get => _bMagneticMode; set => _bMagneticMode = value; }
        /// <summary>
        /// Assigns the state directly without redrawing or touching the selection fields, so the
        /// caller must keep the state consistent with them.
        /// </summary>
        public ObjectManipulatorStep Step { get => _step;
            set
            {
                _step = value;
            }
        }

        /// <summary>
        /// Starts in state None with magnetic mode on, and makes sure the five working layers
        /// exist.
        /// </summary>
        public CustomObjectManipulator(Model viewport)
        {
            this._bIsEnable = false;
            this._bMagneticMode = true;

            this._viewport = viewport;
            this._iArrowSize = 72;
            this._dDisplayTolerance = 0.1;
            this._currentTransformation = new CustomTransformation();
            this._step = ObjectManipulatorStep.None;
            this._controlType = ControlTypeSelected.None;
            // Resetting the static guard here affects every instance, not just this one.
            _bIsUpdatingTextBoxes = false;

            // Control Values
            this._initialBlockRef = null;
            this._pInitialCenter = null;
            this._currentBlockref = null;

            // Layers
            if (this._viewport.Layers.Contains("ControlDrawingLayer") == true)
            {
                // An existing manipulator layer is emptied rather than recreated, so its layer
                // settings are kept.
                this._viewport.Layers.Empty("ControlDrawingLayer");
            }
            else
            {
                this._viewport.Layers.Add("ControlDrawingLayer");
            }

            if (this._viewport.Layers.Contains("MovableSurfacesLayer") == true)
            {
                this._viewport.Layers.Empty("MovableSurfacesLayer");
            }
            else
            {
                this._viewport.Layers.Add("MovableSurfacesLayer");
            }

            if (this._viewport.Layers.Contains("UnMovableSurfacesLayer") == true)
            {
                this._viewport.Layers.Empty("UnMovableSurfacesLayer");
            }
            else
            {
                this._viewport.Layers.Add("UnMovableSurfacesLayer");
            }

            if (this._viewport.Layers.Contains("HelperLayer") == true)
            {
                // HelperLayer and DebugDrawingLayer are removed and re-added here, whereas Reset
                // only empties them.
                this._viewport.Layers.Remove("HelperLayer");
            }
            this._viewport.Layers.Add("HelperLayer");

            if (this._viewport.Layers.Contains("DebugDrawingLayer") == true)
            {
                this._viewport.Layers.Remove("DebugDrawingLayer");
            }
            this._viewport.Layers.Add("DebugDrawingLayer");


            // Surfaces
            _lUnMovableSurfaces = new List<Surface>();
            _lMovableSurfaces = new List<Surface>();

            this._SelectedMovableSurface = null;
            this._SelectedUnMovableSurface = null;

            this._pLastPosition = new System.Drawing.Point();
        }

        /// <summary>
        /// Cancels the current manipulation: it restores visibility and selectability hidden by
        /// UpdateSelectedBlockReference, discards the CustomTransformation and all selections, and
        /// clears every working layer. The original block reference is left as it was.
        /// </summary>
        public void Reset()
        {

            // Tout afficher
            foreach (Entity ent in _viewport.Entities)
            {
                // Entities on the three manipulator layers are skipped because those layers are
                // emptied further down anyway.
                if (ent.LayerName != "ControlDrawingLayer" && ent.LayerName != "MovableSurfacesLayer" && ent.LayerName != "UnMovableSurfacesLayer")
                {
                    ent.Visible = true;
                    ent.Selectable = true;
                }
            }


            // Transformations
            this._currentTransformation = new CustomTransformation();

            // _bIsEnable and MagneticMode are not changed here, so a reset keeps the user's mode
            // choices.
            this._step = ObjectManipulatorStep.None;
            this._controlType = ControlTypeSelected.None;
            _bIsUpdatingTextBoxes = false;

            this._initialBlockRef = null;
            this._pInitialCenter = null;
            this._currentBlockref = null;

            // Layers
            if (this._viewport.Layers.Contains("ControlDrawingLayer") == true)
            {
                this._viewport.Layers.Empty("ControlDrawingLayer");
            }
            else
            {
                this._viewport.Layers.Add("ControlDrawingLayer");
            }

            if (this._viewport.Layers.Contains("MovableSurfacesLayer") == true)
            {
                this._viewport.Layers.Empty("MovableSurfacesLayer");
            }
            else
            {
                this._viewport.Layers.Add("MovableSurfacesLayer");
            }

            if (this._viewport.Layers.Contains("UnMovableSurfacesLayer") == true)
            {
                this._viewport.Layers.Empty("UnMovableSurfacesLayer");
            }
            else
            {
                this._viewport.Layers.Add("UnMovableSurfacesLayer");
            }

            if (this._viewport.Layers.Contains("HelperLayer") == true)
            {
                this._viewport.Layers.Empty("HelperLayer");
            }
            else
            {
                this._viewport.Layers.Add("HelperLayer");
            }

            if (this._viewport.Layers.Contains("DebugDrawingLayer") == true)
            {
                this._viewport.Layers.Empty("DebugDrawingLayer");
            }
            else
            {
                this._viewport.Layers.Add("DebugDrawingLayer");
            }

            // Surfaces
            _lUnMovableSurfaces = new List<Surface>();
            _lMovableSurfaces = new List<Surface>();
            this._SelectedMovableSurface = null;
            this._SelectedUnMovableSurface = null;

            // Regen de la viewport
            _viewport.Entities.Regen();
            // Regen rebuilds the entities after the visibility changes, and Invalidate requests
            // the repaint.
            _viewport.Invalidate();
        }

        /// <summary>
        /// Applied to points right to left: PreTransformation first, then the clone's full
        /// transformation, then PostTransformation, which therefore acts in world space. It
        /// dereferences _currentBlockref, so it is valid only after UpdateSelectedBlockReference
        /// has found a block reference.
        /// </summary>
        private Transformation GetCurrentBlockTransformation()
        {
            return _currentTransformation.PostTransformation * _currentBlockref.Transformation * _currentTransformation.PreTransformation;
        }
        /// <summary>
        /// Looks for the manipulation target among the last selected items, sets up the clone and
        /// the block-local center, and hides every other entity; with no match all three fields
        /// stay null and _step is unchanged.
        /// </summary>
        private void UpdateSelectedBlockReference()
        {
            this._initialBlockRef = null;
            this._currentBlockref = null;
            this._pInitialCenter = null;

            // Rechercher le blockReference initial
            foreach (Environment.SelectedItem selItem in ObjectSelection.GetLastSelectedItems())
            {
                // Items without an Item are skipped; type checks use the exact runtime type name,
                // so subclasses of BlockReference or Brep do not match.
                if (selItem.Item != null)
                {
                    if (selItem.Item.GetType().Name == "BlockReference")
                    {
                        _initialBlockRef = selItem.Item as BlockReference;
                    }
                    else if (selItem.Item.GetType().Name == "Brep" && selItem.Parents != null && selItem.Parents.Count > 0 && selItem.Parents.First().GetType().Name == "BlockReference")
                    {
                        _initialBlockRef = selItem.Parents.First();
                    }

                    // The first item that yields a block reference wins because of the break;
                    // later selected items are ignored.
                    if (_initialBlockRef != null)
                    {
                        // Gestion du blockref clone sur lequel sera appliquee la transformation
                        _currentBlockref = _initialBlockRef.Clone() as BlockReference;
                        _step = ObjectManipulatorStep.BlockReferenceSelected;
                        // Bounding-box center of the original, e.g. BoxMin (0,0,0) and BoxMax
                        // (10,4,2) give (5,2,1).
                        this._pInitialCenter = new Segment3D(_initialBlockRef.BoxMin, _initialBlockRef.BoxMax).MidPoint;

                        // The clone's own transformation is replaced by what
                        // MathUtils.GetFullTransformation computes from the scene entities and
                        // block table, so GetCurrentBlockTransformation starts from that result.
                        this._currentBlockref.Transformation = MathUtils.GetFullTransformation(this._currentBlockref, _viewport.Entities.ToArray(), _viewport.Blocks, true);

                        //Fonctionnement pour le blockref selectionne :
                        // projection sur le repere local du blockref

                        Transformation fullTransform = new Transformation(_currentBlockref.Transformation.Matrix);
                        // The inverse of the full transformation maps the world-space center into
                        // the block's local frame; ComputeBlockCenter later maps it back through
                        // the current transformation, so the center follows every move.
                        fullTransform.Invert();
                        this._pInitialCenter.TransformBy(fullTransform);
                        break;
                    }
                }
            }

            // Masquer les entites hors du controle
            foreach (Entity ent in _viewport.Entities)
            {

                // Hiding happens only when a block reference was found, and it also hides whatever
                // sits on HelperLayer and DebugDrawingLayer.
                if (_initialBlockRef != null && ent.LayerName != "ControlDrawingLayer" && ent.LayerName != "MovableSurfacesLayer" && ent.LayerName != "UnMovableSurfacesLayer")
                {
                    ent.Visible = false;
                    ent.Selectable = false;
                }
            }


            _viewport.Entities.Regen();
            _viewport.Invalidate();
        }

        /// <summary>
        /// Returns the block center in world space under the current transformation, or null when
        /// no block reference is set.
        /// </summary>
        private Point3D ComputeBlockCenter()
        {
            Point3D pCenter = null;
            if (_pInitialCenter != null)
            {
                // A clone is transformed so the stored local center stays unchanged for the next
                // call.
                pCenter = _pInitialCenter.Clone() as Point3D;
                pCenter.TransformBy(this.GetCurrentBlockTransformation());
            }

            return pCenter;
        }

        /// <summary>
        /// All four arrow dimensions scale linearly with iSize; for 72 they are 2.88, 36, 5.76 and
        /// 17.28, with 16 segments around the axis.
        /// </summary>
        private Mesh CreateArrowNew(Point3D pCenter, Vector3D vDirection, int iSize)
        {
            // dimensions d'une fleche standard 45cm
            Mesh meshArrow = Mesh.CreateArrow(pCenter, vDirection, 0.04 * iSize, 0.5 * iSize, 0.08 * iSize, 0.24 * iSize, 16, Mesh.natureType.RichSmooth, Mesh.edgeStyleType.Sharp);

            return meshArrow;
        }
        /// <summary>
        /// Builds the same arrow but wrapped in a ZoomInvariantMesh bound to this viewport and
        /// anchored at pCenter; DrawControl uses this variant for the three control arrows.
        /// </summary>
        private ZoomInvariantMesh CreateArrow(Point3D pCenter, Vector3D vDirection, int iSize)
        {
            // dimensions d'une fleche standard 45cm
            Mesh meshArrow = Mesh.CreateArrow(pCenter, vDirection, 0.04 * iSize, 0.5 * iSize, 0.08 * iSize, 0.24 * iSize, 16, Mesh.natureType.RichSmooth, Mesh.edgeStyleType.Sharp);

            // Only the mesh is passed in, so the viewport and anchor point must be set before the
            // object is added to the scene.
            var zoomInvariantMesh = new ZoomInvariantMesh(meshArrow);
            zoomInvariantMesh.vp = this._viewport;
            zoomInvariantMesh.SetObjectReference(pCenter);

            return zoomInvariantMesh;
        }

        #region Mouse event
        /// <summary>
        /// Returns 2 when the caller should refresh and 0 otherwise. The left button acts according
        /// to _step, while the right button starts a manipulation from None or cancels one from any
        /// other state.
        /// </summary>
        public int MouseDown(object sender, MouseEventArgs e)
        {
            int iRetValue = 0;

            // Left Button
            if (e.Button == MouseButtons.Left)
            {
                // Second click of the magnetic sequence: the clicked unmovable surface becomes the
                // alignment target and its corner is shown with the false flag, unlike the movable
                // one.
                if (this._step == ObjectManipulatorStep.MovableSurfaceSelected)
                {
                    // Test si un unMbovable surface est selectionnée
                    Environment.SelectedItem selItem = ObjectSelection.GetItemUnderMouseCursor(this._viewport, e.Location, "UnMovableSurfacesLayer", true);
                    // A click that misses leaves the state at MovableSurfaceSelected, but the
                    // method still asks for a refresh.
                    if (selItem != null)
                    {
                        Entity ent = selItem.Item as Entity;
                        if (ent.LayerName == "UnMovableSurfacesLayer")
                        {
                            // en surbrillance la face
                            this._step = ObjectManipulatorStep.UnMovableSurfaceSelected;
                            this._SelectedUnMovableSurface = new SelectedSurface(ent as Surface, true);
                            this._SelectedUnMovableSurface.DisplayCorner(_viewport,  "HelperLayer",false);
                        }
                    }

                    iRetValue = 2; // 2 = raffraichissement de la fenetre
                }
                else if (this._step == ObjectManipulatorStep.UnMovableSurfaceSelected)
                {
                    // Test si un unMbovable surface est selectionnée
                    Environment.SelectedItem selItem = ObjectSelection.GetItemUnderMouseCursor(this._viewport, e.Location, "UnMovableSurfacesLayer", true);
                    // Third click: any hit on an unmovable surface confirms the alignment; the hit
                    // entity itself is not used, since AlignSurfaces reads the two stored
                    // selections.
                    if (selItem != null)
                    {
                        Entity ent = selItem.Item as Entity;
                        if (ent.LayerName == "UnMovableSurfacesLayer")
                        {
                            // alignement des surfaces
                            Transformation trans = AlignSurfaces();

                            // Left-multiplying adds the alignment after everything already
                            // applied, e.g. total = align * Post * block * Pre, so successive
                            // alignments chain in world space.
                            this._currentTransformation.PostTransformation = trans * this._currentTransformation.PostTransformation;

                            // supprimer la surface selectionnée
                            this._viewport.Layers.Empty("HelperLayer");
                            // Only the movable selection is cleared; _SelectedUnMovableSurface
                            // keeps its value until it is replaced or Reset runs.
                            _SelectedMovableSurface = null;

                            // Remettre les fleches au meme endroits
                            DrawControl(this._iArrowSize, this._iArrowSize, this._iArrowSize, true);

                            // Revenir au controle du BlockReference
                            this._step = ObjectManipulatorStep.BlockReferenceSelected;
                        }
                    }

                    iRetValue = 2; // 2 = raffraichissement de la fenetre
                }
                else if (this._step != ObjectManipulatorStep.None)
                {
                    // Test si on a selectionne un objet du controle (les 3 fleches)
                    Environment.SelectedItem selItem = ObjectSelection.GetItemUnderMouseCursor(this._viewport, e.Location, "ControlDrawingLayer", true);
                    if (selItem != null)
                    {
                        // A drag starts only if MouseMove has already put the arrow in
                        // ControlHighLighted; pressing on an arrow directly from
                        // BlockReferenceSelected does nothing.
                        if (_step == ObjectManipulatorStep.ControlHighLighted)
                            this._step = ObjectManipulatorStep.ControlDrag;
                    }
                    else if (this.MagneticMode == true)
                    {  // Test si un movale surface est selectionnée
                        // Arrows have priority: surfaces are tested only when no arrow is under
                        // the cursor.
                        selItem = ObjectSelection.GetItemUnderMouseCursor(this._viewport, e.Location, "MovableSurfacesLayer", true);
                        if (selItem != null)
                        {
                            Entity ent = selItem.Item as Entity;
                            if (ent.LayerName == "MovableSurfacesLayer")
                            {
                                // en surbrillance la face
                                this._SelectedMovableSurface = new SelectedSurface(ent as Surface, true);
                                this._SelectedMovableSurface.DisplayCorner(_viewport, "HelperLayer", true);
                                this._step = ObjectManipulatorStep.MovableSurfaceSelected;
                            }
                        }
                    }

                    iRetValue = 2; // 2 = raffraichissement de la fenetre
                }
            }
            // Right Button
            else if (e.Button == MouseButtons.Right)
            {
                // A right click in state None sets up a new manipulation from the current
                // selection.
                if (this._step == ObjectManipulatorStep.None)
                {
                    // Rechercher les informations du blockRef selectionne
                    this.UpdateSelectedBlockReference();
                    // UpdateSelectedBlockReference sets this state only when it found a block
                    // reference; otherwise no surfaces are computed and DrawControl returns early.
                    if (_step == ObjectManipulatorStep.BlockReferenceSelected)
                    {
                        // Calcul des surfaces horsblockRef
                        this.UpdateUnMovableSurfaces();
                        // Both surface lists are built before any drawing because DrawControl,
                        // called next, displays the movable list.
                        this.UpdateMovableSurfaces();

                        // Affichage des surfaces horsblockRef
                        this.DisplayUnMovableSurfaces();
                        iRetValue = 2; // 2 = raffraichissement de la fenetre
                    }

                    // Affichage du controle
                    DrawControl(this._iArrowSize, this._iArrowSize, this._iArrowSize, true);
                    // The text-box event is raised even when no block reference was found,
                    // carrying the freshly reset transformation.
                    UpdateTextBoxes();
                }
                else
                {
                    // A right click in any other state cancels without committing anything.
                    this.Reset();
                }
            }
            return (iRetValue);
        }


        /// <summary>
        /// Commits the manipulation when a clone exists; the method returns 0 in every case.
        /// </summary>
        public int MouseDoubleClick(object sender, MouseEventArgs e)
        {
            int iRetValue = 0;

            // The original receives the fully composed transformation; AIManager.Update then gets
            // the block name and the movable surfaces, which were extracted in block-local
            // coordinates.
            if (this._currentBlockref != null)
            {
                // si le blockRef a ete modifie
                this._initialBlockRef.Transformation = this.GetCurrentBlockTransformation();

                // Modifier le fichier
                UnfoldFileFormat.AI.AIManager.Update(this._currentBlockref.BlockName, this._lMovableSurfaces);
                // Reset restores the scene and drops the clone, so a second double click does
                // nothing until a new right-click selection.
                Reset();
            }

            return (iRetValue);
        }


        /// <summary>
        /// Computes a rigid placement that lays the selected movable face onto the selected
        /// unmovable face, corner to corner; it returns identity when either selection has no
        /// surface.
        /// </summary>
        private Transformation AlignSurfaces()
        {
            Transformation trans = new Transformation();
            trans.Identity();

            // Both fields are dereferenced here, so this must run only after both surfaces were
            // picked, which the MouseDown state check ensures.
            if (this._SelectedMovableSurface.GetSelectedSurface() != null && this._SelectedUnMovableSurface.GetSelectedSurface() != null)
            {
                Point3D pOrig0;
                Point3D pOrig1;
                Point3D pOrig2;

                // The out parameters are taken in the order 0, 2, 1: pOrig2 is the corner, and
                // pOrig0 and pOrig1 are its two neighbours.
                this._SelectedMovableSurface.GetCurrentCorner(out pOrig0, out pOrig2, out pOrig1);

                // calcul de l'alignement des deux faces
                Vector3D vOrig = new Vector3D(pOrig2, pOrig0);
                // Both edge directions start at the corner; after normalizing, a corner at (0,0,0)
                // with a neighbour at (4,0,0) gives the point (1,0,0), so face size does not
                // affect the result.
                Vector3D v1Orig = new Vector3D(pOrig2, pOrig1);
                //
                vOrig.Normalize();
                v1Orig.Normalize();
                //
                Point3D pDest0 = pOrig2 + vOrig;
                Point3D pDest2 = (pOrig2).Clone() as Point3D;
                Point3D pDest1 = pOrig2 + v1Orig;

                Point3D pDest0bis;
                Point3D pDest1bis;
                Point3D pDest2bis;

                // For the unmovable face the first and third outputs are swapped relative to the
                // call above, so pDest0bis pairs with the neighbour the movable face reported
                // first.
                this._SelectedUnMovableSurface.GetCurrentCorner(out pDest1bis, out pDest2bis, out pDest0bis);

                Vector3D vDest = new Vector3D(pDest2bis, pDest0bis);
                Vector3D v1Dest = new Vector3D(pDest2bis, pDest1bis);
                //
                vDest.Normalize();
                v1Dest.Normalize();
                //
                Point3D pOrig0bis = pDest2bis + vDest;
                Point3D pOrig2bis = (pDest2bis).Clone() as Point3D;
                Point3D pOrig1bis = pDest2bis + v1Dest;
                // The three movable points pDest0, pDest2, pDest1 are interleaved with the
                // unmovable points pOrig0bis, pOrig2bis, pOrig1bis, so the corners coincide and
                // each edge direction maps onto its partner.
                trans = new Align3D(pDest0, pOrig0bis, pDest2, pOrig2bis, pDest1, pOrig1bis);
            }

            return trans;
        }

        /// <summary>
        /// Alternative alignment for planar faces only: non-planar surfaces are promoted first, and
        /// if either result is not a PlanarSurface the identity is returned.
        /// </summary>
        private Transformation AlignSurfacesOLD()
        {
            Transformation trans = new Transformation();
            trans.Identity();

            if (this._SelectedMovableSurface.GetSelectedSurface() != null && this._SelectedUnMovableSurface.GetSelectedSurface() != null)
            {
                // Test if Planes
                Surface surf0 = this._SelectedMovableSurface.GetSelectedSurface().GetType().Name == "PlanarSurface" ? this._SelectedMovableSurface.GetSelectedSurface() : this._SelectedMovableSurface.GetSelectedSurface().Promote();
                Surface surf1 = this._SelectedUnMovableSurface.GetSelectedSurface().GetType().Name == "PlanarSurface" ? this._SelectedUnMovableSurface.GetSelectedSurface() : this._SelectedUnMovableSurface.GetSelectedSurface().Promote();

               

                // Both promoted surfaces must be planar, because their plane axes and bounding
                // boxes drive the alignment.
                if (surf0 != null && surf1 != null && surf0.GetType().Name == "PlanarSurface" && surf1.GetType().Name == "PlanarSurface")
                {
                    PlanarSurface plane0 = surf0 as PlanarSurface;
                    PlanarSurface plane1 = surf1 as PlanarSurface;

                    Vector3D vOrig = plane0.Plane.AxisX;

                    Vector3D v0Orig = plane0.Plane.AxisY;

                    Vector3D v1Dest = plane1.Plane.AxisY;
                    Vector3D vDest = plane1.Plane.AxisX;

                    // The plane axes are scaled to length 20 so the reference points lie away from
                    // the centers.
                    vOrig.Length = 20;
                    v1Dest.Length = 20;
                    v0Orig.Length = 20;
                    vDest.Length = 20;


                    // calcul du centre des faces
                    if (plane0.BoxMin == null)
                    {
                        plane0.Regen(this._dDisplayTolerance);
                    }

                    if (plane1.BoxSize == null)
                    {
                        plane1.Regen(this._dDisplayTolerance);
                    }

                    // The face centers are the bounding-box midpoints, which is why the boxes are
                    // regenerated first when they are missing.
                    Point3D pOrig = new Segment3D(plane0.BoxMin, plane0.BoxMax).MidPoint;
                    

                    Point3D pDest = new Segment3D(plane1.BoxMin, plane1.BoxMax).MidPoint;
                    Point3D pDest0 = pDest;
                    Point3D pDest1 = pDest0;
                    Point3D pDest2 = pDest0 + v1Dest;
                    Point3D pDest3 = pDest0 + vDest;

                    Point3D pOrig0 = pOrig;
                    Point3D pOrig1 = pOrig + vOrig;
                    Point3D pOrig3 = pOrig + v0Orig;

                    // The centers are paired; the point along the movable X axis goes to the point
                    // along the unmovable Y axis, and the point along the movable Y axis goes to
                    // the point along the unmovable X axis.
                    trans = new Align3D(pOrig1, pDest2, pOrig0, pDest1, pOrig3, pDest3);
                }
            }

            return trans;
        }
        /// <summary>
        /// For a corner of a quadrilateral face, finds its two adjacent vertices and edge vectors
        /// of length 20, ordered so that vPrev × vNext agrees with vNormal. It needs at least four
        /// vertices; with exactly four, the one farthest from the corner is taken as the diagonal
        /// opposite.
        /// </summary>
        private void GetCornerVertices(List<Point3D> lVertices, int iCorner, Vector3D vNormal, out int iPrev, out int iNext, out Vector3D vPrev, out Vector3D vNext)
        {
            iPrev = -1;
            iNext = -1;
            double dTest;
            // Starting from 0 with a strict comparison, a vertex that coincides with the corner is
            // never chosen as the farthest.
            double dMax = 0;
            int iMax = -1;
            for (int i = 0; i < lVertices.Count; i++)
            {
                if (i != iCorner)
                {
                    dTest = lVertices[i].DistanceTo(lVertices[iCorner]);
                    if (dTest > dMax)
                    {
                        dMax = dTest;
                        iMax = i;
                    }
                }
            }
            // The remaining vertices are assigned in list order: the first becomes iPrev and the
            // last becomes iNext. For the square (0,0,0),(10,0,0),(10,10,0),(0,10,0) with corner
            // 0, index 2 is excluded, so iPrev is 1 and iNext is 3.
            for (int i = 0; i < lVertices.Count; i++)
            {
                if (i != iCorner && i != iMax)
                {
                    if (iPrev == -1)
                    {
                        iPrev = i;
                    }
                    else
                    {
                        iNext = i;
                    }
                }
            }

            vPrev = new Vector3D(lVertices[iCorner], lVertices[iPrev]);
            vNext = new Vector3D(lVertices[iCorner], lVertices[iNext]);

            // Both vectors get the same length, so the cross product depends only on their
            // directions.
            vPrev.Length = 20;
            vNext.Length = 20;

            // When CustomLib3D.DistanceTo reports that the cross product differs from vNormal by
            // more than 0.001, both the vectors and the indices are swapped to reverse the
            // winding.
            if (CustomLib3D.DistanceTo(vNormal, Vector3D.Cross(vPrev, vNext)) > 0.001)
            {
                Vector3D vTemp = vNext.Clone() as Vector3D;
                vNext = vPrev.Clone() as Vector3D;
                vPrev = vTemp;

                int iTemp = iNext;
                iNext = iPrev;
                iPrev = iTemp;
            }
        }

        /// <summary>
        /// Ends an arrow drag by going back to the hover state; the applied translation stays in
        /// _currentTransformation. It returns 0 in every case.
        /// </summary>
        public int MouseUp(object sender, MouseEventArgs e)
        {
            // Left Button
            if (e.Button == MouseButtons.Left)
            {
                if (this._step == ObjectManipulatorStep.ControlDrag)
                {
                    this._step = ObjectManipulatorStep.ControlHighLighted;
                }
            }

            return (0);
        }

        /// <summary>
        /// Handles hover highlighting, arrow dragging and target-surface highlighting according to
        /// _step; it returns 0 in every case.
        /// </summary>
        public int MouseMove(object sender, MouseEventArgs e)
        {
            // The grid step from UserMode is compared with a screen-pixel distance, so small
            // cursor moves are ignored entirely.
            int step = UserMode.GetGridStep();
            if (e == null || CustomLib3D.DistanceTo(e.Location, this._pLastPosition) < step)
            {
                return 0;
            }

            // In the idle or hover state, the arrows are tested under the cursor before any
            // surface.
            if (this._step == ObjectManipulatorStep.BlockReferenceSelected || this._step == ObjectManipulatorStep.ControlHighLighted)
            {
                // Test si on a selectionne un objet du controle (les 3 fleches)
                Environment.SelectedItem selItem = ObjectSelection.GetItemUnderMouseCursor(this._viewport, e.Location, "ControlDrawingLayer", true);
                if (selItem != null)
                {
                    Entity ent = selItem.Item as Entity;
                    if (ent.LayerName == "ControlDrawingLayer")
                    {
                        // The hover state is entered for any hit on the control layer, even if the
                        // entity's EntityData matches no axis tag.
                        this._step = ObjectManipulatorStep.ControlHighLighted;

                        int iArrowSizeX = this._iArrowSize;
                        int iArrowSizeY = this._iArrowSize;
                        int iArrowSizeZ = this._iArrowSize;

                        // Test si fleche x
                        if (ent.EntityData == "ArrowX")
                        {
                            // The hovered arrow grows by half its size (integer division), and all
                            // three arrows are redrawn so the other two return to normal size.
                            iArrowSizeX += iArrowSizeX / 2;
                            this._controlType = ControlTypeSelected.ArrowSelectedX;
                            // Affichage du controle
                            DrawControl(iArrowSizeX, iArrowSizeY, iArrowSizeZ,true);
                        }
                        // Test si fleche Y
                        else if (ent.EntityData == "ArrowY")
                        {
                            iArrowSizeY += iArrowSizeY / 2;
                            this._controlType = ControlTypeSelected.ArrowSelectedY;
                            // Affichage du controle
                            DrawControl(iArrowSizeX, iArrowSizeY, iArrowSizeZ, true);
                        }
                        // Test si fleche Z
                        else if (ent.EntityData == "ArrowZ")
                        {
                            iArrowSizeZ += iArrowSizeZ / 2;
                            this._controlType = ControlTypeSelected.ArrowSelectedZ;
                            // Affichage du controle
                            DrawControl(iArrowSizeX, iArrowSizeY, iArrowSizeZ, true);
                        }
                    }
                }
                else if (this.MagneticMode == true)
                {
                    // Test si movale surface
                    selItem = ObjectSelection.GetItemUnderMouseCursor(this._viewport, e.Location, "MovableSurfacesLayer", true);
                    // The surface under the cursor turns red and every other movable surface gets
                    // a color with alpha 128, so only one surface is highlighted at a time.
                    if (selItem != null)
                    {
                        Entity ent = selItem.Item as Entity;
                        if (ent.LayerName == "MovableSurfacesLayer")
                        {
                            foreach (Entity entity in this._viewport.Entities)
                            {
                                if (entity.LayerName == "MovableSurfacesLayer")
                                {
                                    if (entity == ent)
                                    {
                                        entity.Color = Color.Red;
                                    }
                                    else
                                    {
                                        entity.Color = Color.FromArgb(128, 224, 255, 255);
                                    }
                                }
                            }
                            // en surbrillance la face
                            this._viewport.Invalidate();
                        }
                    }
                    else if (this._step == ObjectManipulatorStep.ControlHighLighted)
                    {
                        // Only when magnetic mode is on does leaving both arrows and surfaces
                        // return the hover state to BlockReferenceSelected; with magnetic mode off
                        // the state stays ControlHighLighted.
                        this._step = ObjectManipulatorStep.BlockReferenceSelected;
                    }
                }
            }
            else if (this._step == ObjectManipulatorStep.ControlDrag)
            {
                // recuperation de la position actuelle
                Point3D pCurrent = this.GetCurrentPosition(e.Location);
                // GetCurrentPosition returns null when the cursor ray cannot be placed on the
                // plane; the move is then skipped.
                if (pCurrent != null)
                {
                    // recuperation du centre initial du listBlockRef
                    Point3D pInit = (this._pInitialCenter).Clone() as Point3D;
                    // The reference point is the center placed by the original block reference's
                    // transformation, so the move vector measures from the starting position
                    // rather than from the last drag step.
                    pInit.TransformBy(this._initialBlockRef.Transformation);

                    Vector3D vMove = new Vector3D(pInit, pCurrent);
                    // Offsets of 0.5 or less in world units are ignored, so the arrow does not
                    // react near its starting point.
                    if (vMove.Length > 0.5)
                    {
                        // Test si fleche x
                        if (this._controlType == ControlTypeSelected.ArrowSelectedX)
                        {
                            // The move vector is taken through the inverse current transformation
                            // and only the dragged axis is kept; with no rotation or scale,
                            // projecting to center + (5,0,0) gives TranslationX = 5.
                            Transformation param = this.GetCurrentBlockTransformation();
                            param.Invert();
                            vMove.TransformBy(param);
                            this._currentTransformation.TranslationX = vMove.X;
                            // Affichage du controle
                            DrawControl(this._iArrowSize, this._iArrowSize, this._iArrowSize, true);
                        }
                        // Test si fleche Y
                        else if (this._controlType == ControlTypeSelected.ArrowSelectedY)
                        {
                            Transformation param = this.GetCurrentBlockTransformation();
                            param.Invert();
                            vMove.TransformBy(param);
                            this._currentTransformation.TranslationY = vMove.Y;
                            // Affichage du controle
                            DrawControl(this._iArrowSize, this._iArrowSize, this._iArrowSize, true);
                        }
                        // Test si fleche Z
                        else if (this._controlType == ControlTypeSelected.ArrowSelectedZ)
                        {
                            Transformation param = this.GetCurrentBlockTransformation();
                            param.Invert();
                            vMove.TransformBy(param);
                            this._currentTransformation.TranslationZ = vMove.Z;
                            // Affichage du controle
                            DrawControl(this._iArrowSize, this._iArrowSize, this._iArrowSize, true);
                        }
                    }
                }
            }
            else if (this._step == ObjectManipulatorStep.MovableSurfaceSelected)
            {
                // Test si un movale surface est selectionnée
                Environment.SelectedItem selItem = ObjectSelection.GetItemUnderMouseCursor(this._viewport, e.Location, "UnMovableSurfacesLayer", true);
                // While a movable face is picked, hovering highlights the unmovable candidate with
                // the same red and alpha-128 scheme.
                if (selItem != null)
                {
                    Entity ent = selItem.Item as Entity;
                    if (ent.LayerName == "UnMovableSurfacesLayer")
                    {
                        foreach (Entity entity in this._viewport.Entities)
                        {
                            if (entity.LayerName == "UnMovableSurfacesLayer")
                            {
                                if (entity == ent)
                                {
                                    entity.Color = Color.Red;
                                }
                                else
                                {
                                    entity.Color = Color.FromArgb(128, 224, 255, 255);
                                }
                            }
                        }
                        // en surbrillance la face
                        this._viewport.Invalidate();
                    }
                }
            }

            return (0);
        }

        /// <summary>
        /// Converts a screen point into a world point on the dragged axis. It intersects the cursor
        /// ray with a plane through the current center that contains that axis, then projects the
        /// hit onto the axis line; the result is null when ScreenToPlane gives no point.
        /// </summary>
        private Point3D GetCurrentPosition(System.Drawing.Point p2DLocation)
        {
            Point3D pOut;
            // Calcul du point du plan de la grille le plus proche de la souris
            Point3D pInit = (this._pInitialCenter).Clone() as Point3D;
            pInit.TransformBy(this.GetCurrentBlockTransformation());

            Vector3D vLine;
            Transformation param = this.GetCurrentBlockTransformation();

            // The X and Y drags use a plane whose normal is the transformed Z axis, and the Z drag
            // uses the transformed Y axis, so the drag axis always lies within the plane.
            if (this._controlType == ControlTypeSelected.ArrowSelectedX)
            {
                vLine = Vector3D.AxisZ;
                vLine.TransformBy(param);
                // The plane passes through the current center, so the projected point lies on the
                // axis through the arrow's origin.
                Plane planegrid = new Plane(pInit, vLine);
                this._viewport.ScreenToPlane(p2DLocation, planegrid, out pOut);
                // On deplace selon l'axe X
                if (pOut != null)
                {
                    Vector3D vMove = Vector3D.AxisX;
                    vMove.TransformBy(param);
                    Segment3D line = new Segment3D(pInit, pInit + vMove);
                    // The segment runs from the center one transformed axis vector away, so the
                    // projection keeps only the component along the dragged axis.
                    pOut = pOut.ProjectTo(line);
                }
            }
            else if (this._controlType == ControlTypeSelected.ArrowSelectedY)
            {
                vLine = Vector3D.AxisZ;
                vLine.TransformBy(param);
                Plane planegrid = new Plane(pInit, vLine);
                this._viewport.ScreenToPlane(p2DLocation, planegrid, out pOut);

                // On deplace selon l'axe Y
                if (pOut != null)
                {
                    Vector3D vMove = Vector3D.AxisY;
                    vMove.TransformBy(param);
                    Segment3D line = new Segment3D(pInit, pInit + vMove);
                    pOut = pOut.ProjectTo(line);
                }
            }
            else if (this._controlType == ControlTypeSelected.ArrowSelectedZ)
            {
                vLine = Vector3D.AxisY;
                vLine.TransformBy(param);
                Plane planegrid = new Plane(pInit, vLine);
                this._viewport.ScreenToPlane(p2DLocation, planegrid, out pOut);
                if (pOut != null)
                {
                    Vector3D vMove = Vector3D.AxisZ;
                    vMove.TransformBy(param);
                    Segment3D line = new Segment3D(pInit, pInit + vMove);
                    pOut = pOut.ProjectTo(line);
                }
            }
            else
            {
                // With no arrow selected, the hit is taken on a world-Z plane through the center
                // and is not projected.
                vLine = Vector3D.AxisZ;
                Plane planegrid = new Plane(pInit, vLine);
                this._viewport.ScreenToPlane(p2DLocation, planegrid, out pOut);
            }

            return pOut;
        }
        #endregion

        #region  Get function
        /// <summary>
        /// Applies text-box values when a clone exists; the redraw passes false so the event does
        /// not echo the values back to the boxes.
        /// </summary>
        public void SetTranslation(double dTranslationX, double dTranslationY, double dTranslationZ)
        {
            if (this._currentBlockref != null)
            {
                this._currentTransformation.SetTranslation(dTranslationX,dTranslationY,dTranslationZ);
                this.DrawControl(this._iArrowSize, this._iArrowSize, this._iArrowSize, false);
            }
        }
        /// <summary>
        /// The rotation is applied about the block-local center; CustomTransformation.SetRotation
        /// decides through its return value whether the text boxes are refreshed.
        /// </summary>
        public void SetRotation(double dDegAngleX, double dDegAngleY, double dDegAngleZ)
        {
            // On verifie que le BlockReference est existant
            if (this._currentBlockref != null && this._pInitialCenter != null)
            {
                // _pInitialCenter is passed in local form, as stored by
                // UpdateSelectedBlockReference.
                bool bUpdateTextbox = this._currentTransformation.SetRotation(this._pInitialCenter, dDegAngleX, dDegAngleY, dDegAngleZ);
                this.DrawControl(this._iArrowSize, this._iArrowSize, this._iArrowSize, bUpdateTextbox);
            }
        }
        /// <summary>
        /// Same pattern as SetTranslation: ignored without a clone, and redrawn without refreshing
        /// the text boxes.
        /// </summary>
        public void SetScale(double dScaleX, double dScaleY, double dScaleZ)
        {
            if (this._currentBlockref != null)
            {
                this._currentTransformation.SetScale(dScaleX,dScaleY, dScaleZ);
                this.DrawControl(this._iArrowSize, this._iArrowSize, this._iArrowSize, false);
            }
        }

        /// <summary>
        /// The clone's surfaces are extracted without the parent transformation, in block-local
        /// coordinates, because DisplayMovableSurfaces applies the current block transformation on
        /// every redraw. A null clone gives an empty list.
        /// </summary>
        public void UpdateMovableSurfaces()
        {
            this._lMovableSurfaces = new List<Surface>();
            //
            GetSurfaces(_currentBlockref, ref _lMovableSurfaces, this._dDisplayTolerance, null, true);
        }

        /// <summary>
        /// Collects world-space surfaces of every top-level block reference on "main_layer" whose
        /// block name differs from the manipulated one, skipping nested references to that block as
        /// well.
        /// </summary>
        public void UpdateUnMovableSurfaces()
        {
            this._lUnMovableSurfaces = new List<Surface>();

            List<string> lBlockReferences = new List<string>();

            if (this._currentBlockref != null)
            {
                lBlockReferences.Add(this._currentBlockref.BlockName);
            }

            this._lUnMovableSurfaces = new List<Surface>();
            //
            foreach (Entity ent in this._viewport.Entities)
            {
                // Only entities on "main_layer" are considered; top-level entities that are not
                // block references are ignored.
                if (ent.LayerName == "main_layer")
                {
                    if (ent.GetType().Name.Equals("BlockReference"))
                    {
                        BlockReference blockRef = ent as BlockReference;
                        // Blocks are matched by name, so other instances of the manipulated block
                        // are also excluded; this line needs _currentBlockref to be set whenever
                        // such a block reference exists.
                        if (blockRef.BlockName != this._currentBlockref.BlockName)
                        {
                            GetSurfaces(blockRef, ref _lUnMovableSurfaces, this._dDisplayTolerance, this._currentBlockref, false);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Recursively flattens a block reference into surfaces: nested references are expanded,
        /// Breps are split into faces, and other entities become surfaces when possible. References
        /// whose block is null, missing or empty contribute nothing.
        /// </summary>
        private void GetSurfaces(BlockReference currentBlockRef, ref List<Surface> lOutEntities, double dDisplayTolerance, BlockReference exceptedBlockreference, bool bDoNotApplyParentTransform)
        {
            if (currentBlockRef == null)
            {
                return;
            }

            Block block = null;
            // Only blocks present in the viewport's block table are read.
            if (this._viewport.Blocks.Contains(currentBlockRef.BlockName) == true)
            {
                block = this._viewport.Blocks[currentBlockRef.BlockName];
            }

            // The early return also covers a block with no entities, leaving lOutEntities
            // unchanged.
            if (block == null || block.Entities == null || block.Entities.Count == 0)
            {
                return;
            }

            // Computing transformation of blockReference
            Transformation trans = MathUtils.GetFullTransformation(currentBlockRef, this._viewport.Entities.ToArray(), this._viewport.Blocks, true);
            // trans is computed once per call for this reference, and each nested reference
            // computes its own in the recursive call.
            foreach (Entity ent in block.Entities)
            {
                if (ent.GetType().Name == "BlockReference")
                {
                    // An excluded nested reference is not expanded and falls through to the
                    // generic branch below, where its clone is not a Surface, so it adds nothing.
                    if (exceptedBlockreference == null || (exceptedBlockreference != null && exceptedBlockreference.BlockName != (ent as BlockReference).BlockName))
                    {
                        // GetSurfaces de manger recursivement
                        BlockReference blockReference = ent as BlockReference;
                        List<Surface> lEntitiesBlock = new List<Surface>();
                        // The recursion fills a fresh list that is appended afterwards, passing
                        // the same exclusion and transform flag down the tree.
                        GetSurfaces(blockReference, ref lEntitiesBlock, dDisplayTolerance, exceptedBlockreference, bDoNotApplyParentTransform);
                        // Chercher les surfaces
                        lOutEntities.AddRange(lEntitiesBlock);

                        continue;
                    }
                }

                // Breps are cloned before being transformed so the block definition's own entities
                // are left unchanged.
                if (ent.GetType().Name == "Brep")
                {
                    Brep brep = ent.Clone() as Brep;
                    if (brep != null)
                    {
                        // Only world-space collection applies the reference transformation; with
                        // the flag set, the surfaces stay in definition coordinates.
                        if (bDoNotApplyParentTransform == false)
                        {
                            brep.TransformBy(trans);
                        }
                        // Each Brep face becomes a separate Surface entity in the output.
                        Surface[] lSurface = brep.ConvertToSurfaces(0);
                        if (lSurface != null)
                        {
                            lOutEntities.AddRange(lSurface);
                        }
                    }
                }
                else
                {
                    // An entity of exact type Surface is promoted, and otherwise it is cloned as a
                    // Surface; a non-surface entity gives null and is skipped.
                    Surface surf = null;
                    if (ent.GetType().Name.Equals("Surface"))
                    {
                        surf = (ent as Surface).Promote();
                    }

                    if (surf == null)
                    {
                        surf = ent.Clone() as Surface;
                    }

                    if (surf != null)
                    {
                        if (bDoNotApplyParentTransform == false)
                        {
                            surf.TransformBy(trans);
                        }
                        // Surfaces are regenerated at the display tolerance before they are added;
                        // Brep faces are added without this step.
                        surf.Regen(dDisplayTolerance);
                        if (surf != null)
                        {
                            lOutEntities.Add(surf);
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Sets Visible on each entity in the list; a block reference is exploded through the
        /// viewport's Entities.Explode and its children are handled recursively instead of the
        /// reference itself.
        /// </summary>
        private void SetEntitySelectivityAndVisibility(ref List<Entity> lEntities, bool bVisibility, bool bSelectivity)
        {
            foreach (Entity ent in lEntities)
            {
                // Explode du blockRef pour avoir toutes les entites composant les geometries
                if (ent.GetType().Name == "BlockReference")
                {
                    // transform ref en entitees de bases pour pouvoir le selectionner en local
                    List<Entity> lChildEntities = this._viewport.Entities.Explode(ent as BlockReference, true, false).ToList();
                    SetEntitySelectivityAndVisibility(ref lChildEntities, bVisibility, bSelectivity);
                    continue;
                }

                ent.Visible = bVisibility;
            }
        }
        #endregion

        #region Detect near faces
        public void DetectNearestUnMovableSurface(Point3D objectManipulatorPosition)
        {
        }

        public void DetectNearestMovableSurface()
        {
        }
        #endregion

        #region Display function
        /// <summary>
        /// Redraws the manipulator for the current transformation: it repaints the movable surfaces
        /// and three arrows at the block center along the transformed axes, then optionally raises
        /// the text-box event.
        /// </summary>
        private void DrawControl(int iArrowSizeX, int iArrowSizeY, int iArrowSizeZ,bool bUpdateTextBoxes)
        {
            // _initialBlockRef and _currentBlockref are set together, so this check also protects
            // GetCurrentBlockTransformation below.
            if (this._initialBlockRef == null)
            {
                return;
            }

            // Calcul du centre du bloc
            this._viewport.Layers.Empty("ControlDrawingLayer");
            Point3D pCenter = this.ComputeBlockCenter();
            // Without a center there is nothing to anchor the arrows to, so nothing more is drawn.
            if (pCenter == null)
            {
                return;
            }

            // One composed transformation is used for both the surfaces and the arrow directions,
            // so they stay consistent.
            Transformation trans = this.GetCurrentBlockTransformation();

            // Affichage des faces actives
            this.DisplayMovableSurfaces(trans);


            // Dessine 3 fleches dans la direction correspondante
            Vector3D vx = Vector3D.AxisX;
            Vector3D vy = Vector3D.AxisY;
            Vector3D vz = Vector3D.AxisZ;

            // The unit axes are transformed, so the arrows follow the block's rotation.
            vx.TransformBy(trans);
            vy.TransformBy(trans);
            vz.TransformBy(trans);

            ZoomInvariantMesh meshArrowX = this.CreateArrow(pCenter, vx, iArrowSizeX);
            ZoomInvariantMesh meshArrowY = this.CreateArrow(pCenter, vy, iArrowSizeY);
            ZoomInvariantMesh meshArrowZ = this.CreateArrow(pCenter, vz, iArrowSizeZ);

            // MouseMove compares EntityData against these exact strings to tell which axis is
            // hovered.
            meshArrowX.EntityData = "ArrowX";
            meshArrowY.EntityData = "ArrowY";
            meshArrowZ.EntityData = "ArrowZ";

            // Rendre les fleches selectionnables
            meshArrowX.Selectable = true;
            meshArrowY.Selectable = true;
            meshArrowZ.Selectable = true;

            // The colors are X blue, Y green and Z red.
            this._viewport.Entities.Add(meshArrowX, "ControlDrawingLayer", System.Drawing.Color.Blue);
            this._viewport.Entities.Add(meshArrowY, "ControlDrawingLayer" ,System.Drawing.Color.Green);
            this._viewport.Entities.Add(meshArrowZ, "ControlDrawingLayer", System.Drawing.Color.Red);


            if (bUpdateTextBoxes == true)
            {
                this.UpdateTextBoxes();
            }
            // Update followed by Invalidate makes the new arrows appear without a further call by
            // the host.
            this._viewport.Update();
            this._viewport.Invalidate();
        }

        /// <summary>
        /// Rebuilds the movable-surface layer from the block-local list by transforming a fresh
        /// clone of each surface, so the stored list is never modified.
        /// </summary>
        private void DisplayMovableSurfaces(Transformation trans)
        {
            if (this._lMovableSurfaces != null)
            {
                this._viewport.Layers.Empty("MovableSurfacesLayer");
                // Any scale factor other than 1 counts as a scale, e.g. SetScale(2,1,1) gives
                // ScaleFactorX 2 and takes the generic-surface path.
                bool bHasScale = (trans.ScaleFactorX != 1 || trans.ScaleFactorY != 1 || trans.ScaleFactorZ != 1);

                foreach (Surface surf in this._lMovableSurfaces)
                {
                    Surface surfClone;
                    if (bHasScale == true)
                    {
                        // With a scale, the clone is made from GetGeneric() instead of the surface
                        // itself.
                        surfClone = (surf.GetGeneric()).Clone() as Surface;
                    }
                    else
                    {
                        surfClone = (surf).Clone() as Surface;
                    }

                    // The identity transformation is skipped because it would leave the clone
                    // unchanged.
                    if (!trans.IsIdentity())
                    {
                        surfClone.TransformBy(trans);
                    }
                    surfClone.Visible = true;
                    surfClone.Selectable = true;
                    this._viewport.Entities.Add(surfClone, "MovableSurfacesLayer");
                }

                // Affichae controle point
                if(this._SelectedMovableSurface != null)
                {
                    // The selected movable surface's corner markers are redrawn after the layer is
                    // rebuilt.
                    this._SelectedMovableSurface.DisplayCorner(this._viewport, "HelperLayer", true);
                }

                this._viewport.Invalidate();
            }
        }

        /// <summary>
        /// Adds clones of the unmovable surfaces as they are, since they were already collected in
        /// world space; they do not move during manipulation.
        /// </summary>
        private void DisplayUnMovableSurfaces()
        {
            if (this._lUnMovableSurfaces != null)
            {
                this._viewport.Layers.Empty("UnMovableSurfacesLayer");

                foreach (Surface surf in this._lUnMovableSurfaces)
                {
                    // Cloning keeps the collected list separate from the entities placed in the
                    // scene.
                    Surface surfClone = (surf).Clone() as Surface;

                    surfClone.Visible = true;
                    this._viewport.Entities.Add(surfClone, "UnMovableSurfacesLayer");
                }
            }
        }
        #endregion

        #region TextBox function
        /// <summary>
        /// Exposes the shared guard; setting it to true from outside suppresses UpdateTextBoxes for
        /// every instance until it is cleared.
        /// </summary>
        public static bool IsUpdatingTextBoxes
        {
            get => _bIsUpdatingTextBoxes;
            set => _bIsUpdatingTextBoxes = value;
        }

        /// <summary>
        /// Sends the current CustomTransformation to the event subscribers when nothing is already
        /// being sent and at least one handler is attached.
        /// </summary>
        public void UpdateTextBoxes()
        {
            if (_bIsUpdatingTextBoxes == false && ObjectTransformationCoeffEH != null)
            {
                // The guard is set before the call so that a handler calling back into SetRotation
                // or SaveTransformation does not raise the event again.
                _bIsUpdatingTextBoxes = true;
                // Envoi d'evenement
                ObjectTransformationCoeffEH(this._currentTransformation);
                _bIsUpdatingTextBoxes = false;
            }
        }
        #endregion

        #region Debug function 
        /// <summary>
        /// Returns the angle that transformation trans turns vRef through, signed by whether the
        /// rotation axis matches vAxis.
        /// </summary>
        private double GetRotationOrientedDegreeAngle(Transformation trans, Vector3D vAxis, Vector3D vRef)
        {
            double dAngle;
            Vector3D vRotateAxis;
            Vector3D vResult = vRef.Clone() as Vector3D;
            vResult.TransformBy(trans);
            // The reference vector is cloned before being transformed, so vRef itself is left
            // unchanged.
            Utility.GetRotationAxisAndAngle(vRef, vResult, out vRotateAxis, out dAngle);

            // No axis, for example when vRef is left unchanged, counts as zero rotation.
            if (vRotateAxis == null)
            {
                return 0;
            }

            // Test si sens horaire ou antihoraire
            if (CustomLib3D.DistanceTo(vRotateAxis, vAxis) > this._dDisplayTolerance)
            {
                // An axis farther than the display tolerance (0.1) from vAxis counts as the
                // opposite sense, so the angle is negated.
                return -dAngle;
            }
            else
            {
                return dAngle;
            }
        }
        #endregion
        /// <summary>
        /// Cycles the highlighted corner of the surface currently being chosen, which changes the
        /// corner AlignSurfaces will use.
        /// </summary>
        public void NextControlPoint()
        {
            if (this._step == ObjectManipulatorStep.MovableSurfaceSelected)
            {
                 this._SelectedMovableSurface.NextControlPoint();
                this._SelectedMovableSurface.DisplayCorner(_viewport, "HelperLayer", true);
                 
               
            }
            else  if (this._step == ObjectManipulatorStep.UnMovableSurfaceSelected)
            {
                // In the target state both surfaces are redrawn on HelperLayer so the movable
                // face's marker remains visible next to the target's.
                this._SelectedUnMovableSurface.NextControlPoint();
                this._SelectedMovableSurface.DisplayCorner(_viewport, "HelperLayer", true);
                this._SelectedUnMovableSurface.DisplayCorner(_viewport, "HelperLayer", false);
            }
        }

        /// <summary>
        /// Mirror of NextControlPoint, stepping the corner the other way.
        /// </summary>
        public void PrevControlPoint()
        {
            if (this._step == ObjectManipulatorStep.MovableSurfaceSelected)
            {
                this._SelectedMovableSurface.PrevControlPoint();
                this._SelectedMovableSurface.DisplayCorner(_viewport, "HelperLayer", true);
            }
            else if (this._step == ObjectManipulatorStep.UnMovableSurfaceSelected)
            {
                this._SelectedUnMovableSurface.PrevControlPoint();
                this._SelectedMovableSurface.DisplayCorner(_viewport, "HelperLayer", true);
                this._SelectedUnMovableSurface.DisplayCorner(_viewport, "HelperLayer", false);
            }
        }

        /// <summary>
        /// Delegates to CustomTransformation.SaveTransformation and refreshes the text boxes only
        /// when it reports a change.
        /// </summary>
        public void SaveTransformation()
        {
            if (_currentTransformation != null)
            {
                // No redraw happens here, so the viewport shows the same geometry before and
                // after.
                bool bHasChanged = _currentTransformation.SaveTransformation();
                if (bHasChanged == true)
                {
                    UpdateTextBoxes();
                }
            }
        }
    }
}
