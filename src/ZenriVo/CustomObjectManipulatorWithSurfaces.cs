using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Common;
using UnfoldFileFormat;
using UnfoldFileFormat.AI;
using Transformation = devDept.Geometry.Transformation;
using Entity = devDept.Eyeshot.Entities.Entity;
using Environment = devDept.Eyeshot.Environment;
using EyeshotCollection = devDept.Eyeshot.EyeshotCollection<devDept.Eyeshot.Entities.Entity>;
using UnfoldSettings;
using RalnefenUnfoldResources.CustomControl;



namespace ZenriVo
{
    /// <summary>
    /// Object CustomManipulator with snapping on surfaces
    /// The control's direction are fixed (X,Y,Z).
    /// It moves according to the same reference frame.
    /// </summary>
    // DO NOT MOVE FOLDER 
    public class CustomObjectManipulatorWithSurfaces
    {
     

        #region  ______________________________________ Private Members ___________________________________

        /// <summary>
        /// Indicate if the control is active or not
        /// </summary>
        private bool _bIsEnable;

        /// <summary>
        /// Indicate if the Movable part will be aligned with the nearest Fixed surface.
        /// </summary>
        private bool _bMagneticMode;

        /// <summary>
        /// Reference to the viewport
        /// </summary>
        private Model _viewport;

        /// <summary>
        /// Step in the manipulation process
        /// </summary>
        private ObjectManipulatorStep _step;

        /// <summary>
        /// Which part of the controller has been picked by mouse cursor.
        /// </summary>
        private ControlTypeSelected _controlType;

        /// <summary>
        /// Event managing the translation value update
        /// </summary>
        static public event ObjectTransformationCoeffEventHandler ObjectTransformationCoeffEH;

        /// <summary>
        /// Is the recept blockref updating the textboxes?
        /// </summary>
        static private bool _bIsUpdatingTextBoxes;

        /// <summary>
        /// The display tolorance used to regen a surface
        /// </summary>
        private double _dDisplayTolerance;

        /// <summary>
        /// Old mouse location
        /// </summary>
        private Point _pLastPosition;

        /// <summary>
        /// Present transformations applied on the blockref
        /// </summary>
        private CustomTransformation _currentTransformation;


        /// <summary>
        /// Bounding-box center of the selected block, stored in the block's local coordinates:
        /// UpdateSelectedBlockReference maps it back through the inverse of the full
        /// transformation, so ComputeBlockCenter can re-apply whatever the current transformation
        /// is. It is null whenever no block reference is being edited, and several methods test for
        /// that before using it.
        /// </summary>
        private devDept.Geometry.Point3D _pInitialCenter;

        /// <summary>
        /// The initial blockreference displayed when starting the object Manipulator
        /// </summary>
        private BlockReference _initialBlockRef;

        /// <summary>
        /// The temporary blockreference displayed in the drawing.updated transformation are applied on this objets
        /// and then applied into the initial one.
        /// </summary>
        private BlockReference _currentBlockref;



        /// <summary>
        /// List of Unmovable surfaces containted in other blockref object in the viewport.
        /// </summary>
        private List<Surface> _lUnMovableSurfaces;

        /// <summary>
        /// List of movable surfaces in the current object blockreference selected by the user.
        /// </summary>
        private List<Surface> _lMovableSurfaces;

        /// <summary>
        /// Movable surface selected by the user
        /// </summary>
        private SelectedSurface _SelectedMovableSurface;

        /// <summary>
        /// UnMovable surface selected by the user
        /// </summary>
        private SelectedSurface _SelectedUnMovableSurface;


        /// <summary>
        /// Arrow size
        /// </summary>
        private int _iArrowSize;


        #endregion
       
      

        #region Properties

        /// <summary>
        /// The Object Manipulator is active.
        /// Setting its value to false will reset the manipulator.
        /// </summary>
        public bool IsEnable
        {
            get { return _bIsEnable; }
            set
            {
                // Reset runs on every assignment, true as well as false, so switching the
                // manipulator on also drops any block, selection or pending transformation already
                // held.
                _bIsEnable = value;
                Reset();
            }
        }
        
        /// <summary>
        /// Move the object magnetized on fixed surfaces
        /// </summary>
        public bool MagneticMode
        {
            get { return _bMagneticMode; }
            set
            {
                _bMagneticMode = value;
            }
        }

        /// <summary>
        /// The setter only stores the value; none of the layer, visibility or selection updates
        /// that MouseDown performs on a step change happen here.
        /// </summary>
        public ObjectManipulatorStep Step
        {
            get
            {
                return _step;
            }
            set
            {   
                _step = value;
            }
        }


        #endregion


        #region ______________________________________ Private Functions __________________________________


        /// <summary>
        /// Set entity org enties list visibility and/or selectivity
        /// in case of an blockreference entity, it explode this one into sub entities.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="bVisibility"></param>
        /// <param name="bSelectivity"></param>
        private void SetEntitySelectivityAndVisibility(ref List<Entity> lEntities, bool bVisibility, bool bSelectivity)
        {
            foreach (Entity ent in lEntities)
            {
                if (ent.GetType().Name == "BlockReference")
                {
                    List<Entity> lExplodeEnt = _viewport.Entities.Explode(ent as BlockReference, true, false).ToList();
                    SetEntitySelectivityAndVisibility(ref lExplodeEnt, bVisibility, bSelectivity);
                }
                else
                {
                    ent.Visible = bVisibility;
                }
            }
        }


        public void DetectNearestUnMovableSurface(Point3D objectManipulatorPosition)
        { 
        }


        public void DetectNearestMovableSurface()
        { 
        }


        #endregion





        #region  ______________________________________ Public Functions __________________________________

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="viewport">reference to the Viewport used.</param>  

        public CustomObjectManipulatorWithSurfaces(Model viewport)
        {
            // Start state: disabled, not magnetic, step None, no block selected. Arrow size 72 and
            // surface regen tolerance 0.1 are the defaults used for every DrawControl call and
            // every GetSurfaces call.
            _bIsEnable = false;	            
            _bMagneticMode = false;
            _viewport = viewport;
            _iArrowSize = 72;
            _dDisplayTolerance = 0.1;
            _currentTransformation = new CustomTransformation();
            _step = ObjectManipulatorStep.None;
            _controlType = ControlTypeSelected.None;
            _bIsUpdatingTextBoxes = false;


            _initialBlockRef = null;
            _pInitialCenter = null;
                       
            _currentBlockref = null;

            // Layers that already exist are emptied rather than recreated, so entities left by an
            // earlier manipulator on the same Model are cleared, while the layer objects
            // themselves are kept.
            if (_viewport.Layers.Contains("ControlDrawingLayer"))
            {
                _viewport.Layers.Empty("ControlDrawingLayer");                                
            }
            else
            {
                _viewport.Layers.Add("ControlDrawingLayer");
            }

            if (_viewport.Layers.Contains("MovableSurfacesLayer"))
            {
                _viewport.Layers.Empty("MovableSurfacesLayer");
            }
            else
            {
                _viewport.Layers.Add("MovableSurfacesLayer");
            }

            if (_viewport.Layers.Contains("UnMovableSurfacesLayer"))
            {
                _viewport.Layers.Empty("UnMovableSurfacesLayer");
            }
            else
            {
                _viewport.Layers.Add("UnMovableSurfacesLayer");
            }

            // Unlike the three layers above, the helper and debug layers are removed and added
            // again, so these two always start from a freshly added layer.
            if (_viewport.Layers.Contains("HelperLayer"))
            {
                _viewport.Layers.Remove("HelperLayer");
            }
            _viewport.Layers.Add("HelperLayer");


            if (_viewport.Layers.Contains("DebugDrawingLayer"))
            {
                _viewport.Layers.Remove("DebugDrawingLayer");
            }

            _viewport.Layers.Add("DebugDrawingLayer");


            // Both surface lists start empty; they are filled only after a right click selects a
            // block, through UpdateUnMovableSurfaces and UpdateMovableSurfaces.
            _lUnMovableSurfaces = new List<Surface>();
            _lMovableSurfaces = new List<Surface>();
            _SelectedMovableSurface = null;
            _SelectedUnMovableSurface = null;
            _pLastPosition = new Point();       
        }



        /// <summary>
        /// Restore object state
        /// </summary>
        public void Reset()
        {
            // restore entity visibility
            // close helper layers
            foreach (Entity entity in _viewport.Entities)
            {
                // UpdateSelectedBlockReference hides and locks every entity outside these three
                // layers while a session runs; this loop undoes that. Entities on the arrow and
                // surface layers are skipped because the layer clearing below removes them anyway.
                if ((entity.LayerName != "ControlDrawingLayer")&&(entity.LayerName != "MovableSurfacesLayer") && 
                    (entity.LayerName != "UnMovableSurfacesLayer"))
                {
                    entity.Visible = true;
                    entity.Selectable = true;
                }
            }
            
            // A new CustomTransformation discards every pending translation, rotation, scale and
            // alignment that was not committed by MouseDoubleClick.
            _currentTransformation = new CustomTransformation();
            _step = ObjectManipulatorStep.None;
            _controlType = ControlTypeSelected.None;
            _bIsUpdatingTextBoxes = false;


            _initialBlockRef = null;
            _pInitialCenter = null;
            
            _currentBlockref = null;

            // Each of the five working layers is emptied if present or created if missing, so
            // after Reset all of them exist and hold no entities.
            if (_viewport.Layers.Contains("ControlDrawingLayer"))
            {
                _viewport.Layers.Empty("ControlDrawingLayer");
            }
            else
            {
                _viewport.Layers.Add("ControlDrawingLayer");
            }

            if (_viewport.Layers.Contains("MovableSurfacesLayer"))
            {
                _viewport.Layers.Empty("MovableSurfacesLayer");
            }
            else
            {
                _viewport.Layers.Add("MovableSurfacesLayer");
            }

            if (_viewport.Layers.Contains("UnMovableSurfacesLayer"))
            {
                _viewport.Layers.Empty("UnMovableSurfacesLayer");
            }
            else
            {
                _viewport.Layers.Add("UnMovableSurfacesLayer");
            }

            if (_viewport.Layers.Contains("HelperLayer"))
            {
                _viewport.Layers.Empty("HelperLayer");
            }
            else
            {
                _viewport.Layers.Add("HelperLayer");
            }

            if (_viewport.Layers.Contains("DebugDrawingLayer"))
            {
                _viewport.Layers.Empty("DebugDrawingLayer");
            }
            else
            {
                _viewport.Layers.Add("DebugDrawingLayer");
            }

            _lUnMovableSurfaces = new List<Surface>();
            _lMovableSurfaces = new List<Surface>();
            _SelectedMovableSurface = null;
            _SelectedUnMovableSurface = null;

            // Regen rebuilds the entities whose visibility changed above and Invalidate makes the
            // viewport repaint with the session cleared.
            _viewport.Entities.Regen();
            _viewport.Invalidate();

        }



        /// <summary>
        /// Get both current blockref and customTransformation transformations.
        /// </summary>
        /// <returns></returns>
        private Transformation GetCurrentBlockTransformation()
        {
            // The user's Pre transformation sits on the right of the block's own transformation
            // and Post on the left. Matrix products do not commute, so swapping these factors
            // changes where the block lands. Requires _currentBlockref to be non-null.
            Transformation trans = _currentTransformation.PostTransformation * _currentBlockref.Transformation
                                   * _currentTransformation.PreTransformation;
            return trans;
        }


        /// <summary>
        /// Update current block being edited.
        /// </summary> 
        private void UpdateSelectedBlockReference()
        {
            // All three references are cleared first, so if no suitable item is selected the
            // method leaves no stale block from an earlier session.
            _initialBlockRef = null;            
            _currentBlockref = null;
            _pInitialCenter = null;

            // find block reference
            foreach (Environment.SelectedItem currentItem in ObjectSelection.GetLastSelectedItems())
            {
                // Takes the first selected item that leads to a block reference and stops there;
                // later selected items are ignored.
                if (currentItem.Item != null)
                {
                    // The test compares the exact runtime type name, so only entities whose type
                    // is literally BlockReference match; a subclass with another name is not
                    // picked up.
                    if (currentItem.Item.GetType().Name == "BlockReference")
                    {
                        _initialBlockRef = currentItem.Item as BlockReference;
                    }
                    else if (currentItem.Item.GetType().Name == "Brep")
                    {
                        // A picked Brep counts only when its first parent is a block reference, in
                        // which case that parent becomes the block to manipulate.
                        if ((currentItem.Parents != null)&&(currentItem.Parents.Count>0)&&(currentItem.Parents.First().GetType().Name=="BlockReference"))
                        {
                            _initialBlockRef = currentItem.Parents.First();
                        }
                    }
                    
                    if (_initialBlockRef != null)
                    {
                        // The clone receives the working transformation and the original stays
                        // untouched until MouseDoubleClick copies the result onto it, so
                        // cancelling with a right click or Reset leaves the original where it was.
                        _currentBlockref = _initialBlockRef.Clone() as BlockReference;
                        _step = ObjectManipulatorStep.BlockReferenceSelected;
                        // The center is the midpoint of the diagonal from BoxMin to BoxMax, e.g. a
                        // box from (0,0,0) to (10,4,2) gives (5,2,1).
                        _pInitialCenter = new Segment3D(_initialBlockRef.BoxMin, _initialBlockRef.BoxMax).MidPoint;
                        // The clone's transformation is replaced with the value
                        // MathUtils.GetFullTransformation returns for it within the current
                        // entities and blocks. GetCurrentBlockTransformation builds on this value.
                        _currentBlockref.Transformation = MathUtils.GetFullTransformation(_currentBlockref, _viewport.Entities.ToArray(), _viewport.Blocks, true);
                        // A copy of the matrix is inverted and applied to the center, which turns
                        // the world-space box midpoint into the block's local coordinates, so
                        // applying the full transformation again gives back the original midpoint.
                        Transformation inverseTransf = new Transformation(_currentBlockref.Transformation.Matrix);
                        inverseTransf.Invert();
                        _pInitialCenter.TransformBy(inverseTransf);
                        // Stops after the first match so a second selected block cannot overwrite
                        // the one just cloned.
                        break;
                    }
                }
            }

            // Once a block is found, every entity outside the arrow and surface layers is hidden
            // and made unselectable, leaving only the manipulator drawing and the surface copies
            // to see and pick. When no block is found nothing is hidden.
            foreach (Entity entity in _viewport.Entities)
            {
                if ((_initialBlockRef != null) && (entity.LayerName != "ControlDrawingLayer") && (entity.LayerName != "MovableSurfacesLayer") &&
                   (entity.LayerName != "UnMovableSurfacesLayer"))
                {
                    entity.Visible = false;
                    entity.Selectable = false;
                }
            }
            _viewport.Entities.Regen();
            _viewport.Invalidate();
        }




        /// <summary>
        /// Retrieve the center of the block, application current block transformation on its initial center.
        /// </summary>
        /// <returns>the block center</returns>
        private Point3D ComputeBlockCenter()
        {
            // Returns null when no block is selected; DrawControl checks for that and draws
            // nothing. Otherwise a clone of the local center is moved by the combined
            // transformation, so _pInitialCenter itself is never changed.
            Point3D pCenter = null;
            if (_pInitialCenter != (Point3D)null)
            {
                pCenter = _pInitialCenter.Clone() as Point3D;
                pCenter.TransformBy(GetCurrentBlockTransformation());
            }
            
            
            return pCenter;
        }


        private Mesh CreateArrowNew(Point3D pCenter, Vector3D vDirection, int iSize)
        {
            Mesh entity = Mesh.CreateArrow(pCenter, vDirection, 0.04 * iSize,
                                                0.5 * iSize, 0.08 * iSize, 0.24 * iSize, 16,
                                                Mesh.natureType.MulticolorSmooth, Mesh.edgeStyleType.Sharp);

            return entity;
        }

        /// <summary>
        /// Create a mesh as an arrow that keeps its size fixed on the screen
        /// </summary>
        /// <param name="pCenter">center of the arrow</param>
        /// <param name="vDirection">direction of the arrow</param>
        /// <param name="iSize">size of the arrow</param>
        /// <returns>the newly created mesh</returns>
        private ZoomInvariantMesh CreateArrow(Point3D pCenter, Vector3D vDirection, int iSize)
        {
            // The four size arguments scale with iSize: at the default 72 they are 2.88, 36, 5.76
            // and 17.28, and at the highlighted size 108 they are 4.32, 54, 8.64 and 25.92. The 16
            // gives the number of segments around the round sections.
            Mesh entity = Mesh.CreateArrow(pCenter, vDirection, 0.04 * iSize,
                                                0.5 * iSize, 0.08 * iSize, 0.24 * iSize, 16,
                                                Mesh.natureType.MulticolorSmooth, Mesh.edgeStyleType.Sharp);
            
            

            // The mesh is wrapped with the viewport and the arrow's base point as its reference
            // point, which ZoomInvariantMesh takes from these two assignments.
            ZoomInvariantMesh square = new ZoomInvariantMesh(entity);
            square.vp = _viewport;
            square.SetObjectReference(pCenter);

            return square;
        }



        /// <summary>
        /// Mouse down function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns>If objectManipulator has handle the event or not
        /// 0 not handle
        /// 1 handle and refresh
        /// 2 handle and no refresh</returns>
        public int MouseDown(object sender, MouseEventArgs e)
        {
            // Stays 0 unless a branch below handles the click; every handled path sets 2, so the
            // value 1 from the summary is never returned here.
            int iHandled = 0;

            MouseEventArgs mouseEvent = e;                                                

            // The left button drives the arrow drag and the two-click surface snap; the right
            // button starts or cancels a session.
            if (mouseEvent.Button == MouseButtons.Left)
            {
                // Second pick of the snap: with a movable corner chosen, only the unmovable
                // surface layer is hit-tested. A hit stores that surface and shows its corner on
                // the helper layer; a miss keeps the step, so the user can click again.
                if (_step == ObjectManipulatorStep.MovableSurfaceSelected)
                {

                    Environment.SelectedItem selectedItem = ObjectSelection.GetItemUnderMouseCursor(_viewport, e.Location, "UnMovableSurfacesLayer", true);

                    if (selectedItem != null)
                    {
                        Entity entity = selectedItem.Item as Entity;

                        // Rechecks the layer of the returned entity, so the step only advances
                        // when the hit is on the unmovable layer.
                        if (entity.LayerName == "UnMovableSurfacesLayer")
                        {
                            _step = ObjectManipulatorStep.UnMovableSurfaceSelected;
                            _SelectedUnMovableSurface = new SelectedSurface(entity as Surface, true);
                            _SelectedUnMovableSurface.DisplayCorner(_viewport, "HelperLayer", false);
                        }
                    }

                    // The click is reported handled even when nothing was hit, so the host does
                    // not also treat it as a normal selection.
                    iHandled = 2;
                }
                else if (_step == ObjectManipulatorStep.UnMovableSurfaceSelected)
                {
                    // Third click: any hit on the unmovable layer confirms the snap. The alignment
                    // uses the surface and corner stored by the previous click, not the entity
                    // under the cursor now.
                    Environment.SelectedItem selectedItem = ObjectSelection.GetItemUnderMouseCursor(_viewport, e.Location, "UnMovableSurfacesLayer", true);

                    if (selectedItem != null)
                    {
                        Entity entity = selectedItem.Item as Entity;

                        if (entity.LayerName == "UnMovableSurfacesLayer")
                        {
                                // Align surface
                            Transformation trans = AlignSurfaces();
                            // Left-multiplying puts the new alignment on the outer side of any
                            // earlier Post transformation, so it acts on the block in the position
                            // it already has.
                            _currentTransformation.PostTransformation = trans * _currentTransformation.PostTransformation;

                            // After the snap the corner markers and the movable selection are
                            // cleared and the arrows redrawn at the new position; the step goes
                            // back to BlockReferenceSelected, so both drag and a new snap are
                            // possible again.
                            _viewport.Layers.Empty("HelperLayer");
                            _SelectedMovableSurface = null;

                            DrawControl(_iArrowSize, _iArrowSize, _iArrowSize, true);
                            _step = ObjectManipulatorStep.BlockReferenceSelected;
                        }
                    }
                    iHandled = 2;
                }
                else if (_step != ObjectManipulatorStep.None)
                {                    
                    // In any other active step a hit on the arrow layer turns a highlighted arrow
                    // into a drag. The arrow hit here only counts when MouseMove has already set
                    // ControlHighLighted and stored which axis via _controlType.
                    Environment.SelectedItem selectedItem = ObjectSelection.GetItemUnderMouseCursor(_viewport, e.Location,"ControlDrawingLayer", true);

                    if (selectedItem != null)
                    {                        
                        if (_step == ObjectManipulatorStep.ControlHighLighted)
                        {
                            _step = ObjectManipulatorStep.ControlDrag;
                        }                               
                    }
                    else
                    {
                        // With no arrow under the cursor and magnetic mode on, a click on a
                        // movable surface starts a snap by storing it and showing its current
                        // corner. With magnetic mode off such clicks change nothing.
                        if (this.MagneticMode)
                        {
                            selectedItem = ObjectSelection.GetItemUnderMouseCursor(_viewport, e.Location, "MovableSurfacesLayer", true);

                            if (selectedItem != null)
                            {
                                Entity entity = selectedItem.Item as Entity;

                                if (entity.LayerName == "MovableSurfacesLayer")
                                {
                                    _SelectedMovableSurface = new SelectedSurface(entity as Surface, true);
                                    _SelectedMovableSurface.DisplayCorner(_viewport, "HelperLayer", true);
                                    _step = ObjectManipulatorStep.MovableSurfaceSelected;
                                }
                            }
                        }
                    }

                    iHandled = 2;
                     
                }                
            }
            else if (mouseEvent.Button == MouseButtons.Right)
            {                                                                    
                // A right click with no session starts one from the current selection. A right
                // click during any session cancels it through Reset, dropping uncommitted changes.
                if (_step == ObjectManipulatorStep.None)
                {
                    // Sets _step to BlockReferenceSelected only when a block reference was found,
                    // which the test below relies on.
                    UpdateSelectedBlockReference();                  
                    // block Selected Update all content
                    if (_step == ObjectManipulatorStep.BlockReferenceSelected)
                    {                                                                                                                                        
                        // Unmovable surfaces are gathered first and shown at once; movable
                        // surfaces are only collected here and appear through DrawControl, which
                        // places them with the current transformation.
                        UpdateUnMovableSurfaces();
                        UpdateMovableSurfaces();
                        DisplayUnMovableSurfaces();
                        
                        iHandled = 2;
                    }

                    // Runs even when no block was found; DrawControl then returns at once because
                    // _initialBlockRef is null.
                    DrawControl(_iArrowSize, _iArrowSize, _iArrowSize, true);
                    UpdateTextBoxes();
                    
                }
                else
                {
                    // Any right click while a session is active cancels it without committing.
                    Reset();
                }
            }    

            return iHandled;
        }

        public int MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Always returns 0, committing or not. Without an active block the double click does
            // nothing.
            int iHandled = 0;
            if (_currentBlockref != null)
            {

                // Commits the session: the original block reference receives the combination of
                // the clone's base transformation and the user's Pre and Post transformations.
                _initialBlockRef.Transformation = GetCurrentBlockTransformation();


                // AIManager receives the block name and only the Pre part of the user's
                // transformation.
                AIManager.Update(_currentBlockref.BlockName, _currentTransformation.PreTransformation);                
                
                // Reset clears the session and restores visibility, so the committed block is
                // shown again with its new transformation.
                Reset();
            }

            return iHandled;
        }


        /// <summary>
        /// Aligning two selected surfaces
        /// </summary>
        /// <returns></returns>
        private Transformation AlignSurfaces()
        {
            // Starts from identity, which is returned unchanged if either stored surface has no
            // underlying surface, so the caller's composition then leaves the block where it is.
            Transformation trans = new Transformation();
            trans.Identity();

            // Both selection objects must exist; the caller only reaches this in the
            // UnMovableSurfaceSelected step, after both have been set.
            if ((_SelectedMovableSurface.GetSelectedSurface() != null) && ( _SelectedUnMovableSurface.GetSelectedSurface() != null))
            {

                Point3D p1, p2, p3;

                // The movable surface's current corner gives three points with p2 as the corner
                // and p1, p3 as its two neighbours.
                _SelectedMovableSurface.GetCurrentCorner(out p1, out p2, out p3);


                // Both legs are reduced to unit length so only their directions count: a corner
                // with sides 40 and 10 gives the same three source points as one with sides 1 and
                // 1.
                Vector3D vCY = new Vector3D(p2, p1);
                Vector3D vCX = new Vector3D(p2, p3);

                vCY.Normalize();
                vCX.Normalize();

                // Source frame: the corner itself plus one unit along each leg, giving three
                // points that Align3D can map.
                Point3D p1_Source = p2 + vCY;// (p1 -p2).Normalize()
                Point3D p2_Source = p2.Clone() as Point3D;
                Point3D p3_Source = p2 + vCX;// (p3 -p2).Normalize()


                // The fixed corner is read with its neighbours in the reverse order. Swapping the
                // two legs reverses the sign of their cross product, so the target frame has the
                // opposite handedness to the source frame.
                _SelectedUnMovableSurface.GetCurrentCorner(out p3, out p2, out p1);

                vCY = new Vector3D(p2, p1);
                vCX = new Vector3D(p2, p3);

                vCY.Normalize();
                vCX.Normalize();

                // Target frame is built like the source frame: corner plus unit steps along each
                // leg.
                Point3D p1_Target = p2 + vCY;
                Point3D p2_Target = p2.Clone() as Point3D;
                Point3D p3_Target = p2 + vCX;


                // Align3D maps the three source points onto the three target points, which places
                // the movable corner on the fixed corner with its legs along the fixed legs.
                trans = new Align3D(p1_Source, p1_Target, p2_Source, p2_Target, p3_Source, p3_Target);
            }

            return trans;
        }

        private Transformation AlignSurfacesOLD()
        {
            Transformation trans = new Transformation();
            trans.Identity();

            if ((_SelectedMovableSurface.GetSelectedSurface() != null) && (_SelectedUnMovableSurface.GetSelectedSurface() != null))
            {
                // convert surface in planar surfaces
                Surface sMovableSurface = (_SelectedMovableSurface.GetSelectedSurface().GetType().Name == "PlanarSurface" ) ? 
                                           _SelectedMovableSurface.GetSelectedSurface() : _SelectedMovableSurface.GetSelectedSurface().Promote();
                
                Surface sUnMovableSurface = (_SelectedUnMovableSurface.GetSelectedSurface().GetType().Name == "PlanarSurface") ?
                                             _SelectedUnMovableSurface.GetSelectedSurface() : _SelectedUnMovableSurface.GetSelectedSurface().Promote();


                if ((sMovableSurface != null) && (sUnMovableSurface != null) && 
                    (sMovableSurface.GetType().Name == "PlanarSurface") && (sUnMovableSurface.GetType().Name == "PlanarSurface"))
                {
                    PlanarSurface psMov = sMovableSurface as PlanarSurface;
                    PlanarSurface psUnMov = sUnMovableSurface as PlanarSurface;

                    Vector3D vMov_X = psMov.Plane.AxisX;
                    Vector3D vMov_Y = psMov.Plane.AxisY;
                    Vector3D vUnMov_Y = psUnMov.Plane.AxisY;
                    Vector3D vUnMov_X = psUnMov.Plane.AxisX;

                    vMov_X.Length = 20;
                    vUnMov_Y.Length = 20;
                    vMov_Y.Length = 20;
                    vUnMov_X.Length = 20;
                    
                    if (psMov.BoxMin == null)
                    {
                        psMov.Regen(_dDisplayTolerance);
                    }

                    if (psUnMov.BoxSize == null)
                    {
                        psUnMov.Regen(_dDisplayTolerance);
                    }

                    Point3D source_bb_middle_point = new Segment3D(psMov.BoxMin, psMov.BoxMax).MidPoint;
                    Point3D dest_bb_middle_point = new Segment3D(psUnMov.BoxMin, psUnMov.BoxMax).MidPoint;

                    Point3D p1_Source = source_bb_middle_point + vMov_X;
                    Point3D p2_Source = source_bb_middle_point;
                    Point3D p3_Source = source_bb_middle_point + vMov_Y;
                    Point3D p1_Target = dest_bb_middle_point + vUnMov_Y;
                    Point3D p2_Target = dest_bb_middle_point;
                    Point3D p3_Target = dest_bb_middle_point + vUnMov_X;

                    trans = new Align3D(p1_Source, p1_Target, p2_Source, p2_Target, p3_Source, p3_Target);
                }
            }
            return trans;
        }


        /// <summary>
        /// Retrieve the axis of the selected surface.
        /// Its needed to have a fixed location for the normalized vertices order
        /// i.e. (note that only normal are not enough, rotation can" be applied :
        ///         
        ///             prev  corner    next
        ///          (vPrev)   *        (vNext)
        ///                      
        ///      |
        ///      | normal
        ///      |
        /// 
        ///     has to be the same as after rotating this surface.
        /// </summary>
        /// <param name="?"></param>
        private void GetCornerVertices(List<Point3D> lVertices, int iCorner, 
                                    Vector3D vNormal, 
            out int iPrev, out int iNext, out Vector3D vPrev, out Vector3D vNext)
        {
            // find prev & next point of the current corner.
            iPrev = -1;
            iNext = -1; 

            // User CDG instead of first vertices saving
            double dDist;
            double dMax = 0;
            int iCornerToAvoid = -1;
            for (int i = 0; i < lVertices.Count; i++)
			{
                if (i == iCorner)
                    continue;
                
                dDist = lVertices[i].DistanceTo(lVertices[iCorner]);

                if (dDist > dMax)
                {
                    dMax = dDist;
                    iCornerToAvoid = i; // saving the furthest twice work out on 4 sides surface
                }
			}
            
                for (int i = 0; i < lVertices.Count; i++)
			    {
                    if ((i==iCorner)||(i==iCornerToAvoid))
                    {
                        continue;
                    }
				    if (iPrev == -1)
                    {
                        iPrev = i; // the 1st points neither matching the selected corner, neither the CDG
                    }
                    else
                    {
                        iNext = i; // the 2nd points neither matching the selected corner, neither the CDG
                    }
			    }

            // Compute vectors.
            vPrev = new Vector3D(lVertices[iCorner], lVertices[iPrev]);
            vNext = new Vector3D(lVertices[iCorner], lVertices[iNext]);

            vPrev.Length = 20;
            vNext.Length = 20;

            // Verifiy that we have a X axis,Y axis, not a Y axis, X axis.
            if (CustomLib3D.DistanceTo(vNormal, Vector3D.Cross(vPrev, vNext)) > 0.001)
            {
                // if not swap it
                Vector3D vTemp = vNext.Clone() as Vector3D;
                vNext = vPrev.Clone() as Vector3D;
                vPrev = vTemp;

                int iTemp = iNext;
                iNext = iPrev;
                iPrev = iTemp;
            }
         }


        public int MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Releasing the left button ends a drag but keeps the arrow highlighted, so the
                // next press on it starts another drag without moving the mouse first.
                if (_step == ObjectManipulatorStep.ControlDrag)
                {
                    _step = ObjectManipulatorStep.ControlHighLighted;
                }
            }
            return 0;
        }

        public int MouseMove(object sender, MouseEventArgs e)
        {
            UserMode.GetGridStep();
            // Hover handling runs only while no drag, snap or pick is in progress.
            if ((_step == ObjectManipulatorStep.BlockReferenceSelected)|| 
                (_step == ObjectManipulatorStep.ControlHighLighted))
            {
                // Hit-tests only the arrow layer. The arrow is identified by the EntityData tag
                // that DrawControl sets.
                Environment.SelectedItem selectedItem = ObjectSelection.GetItemUnderMouseCursor(_viewport, e.Location, "ControlDrawingLayer", false);                
                if (selectedItem != null)
                {                                                    
                    // Arrow under mouse
                    Entity ent = selectedItem.Item as Entity;
                                        
                    if (ent.LayerName == "ControlDrawingLayer")
                    {
                        // Entering ControlHighLighted makes the next left press start a drag on
                        // the axis stored in _controlType.
                        _step = ObjectManipulatorStep.ControlHighLighted;

                        int iArrowsizeX = _iArrowSize;
                        int iArrowsizeY = _iArrowSize;
                        int iArrowsizeZ = _iArrowSize;

                        if ((string)ent.EntityData == "ArrowX")
                        {
                            // Integer division makes the hovered arrow 1.5 times the base: 72 + 72
                            // / 2 = 108. The arrows are redrawn on each move over one, so the
                            // other two drop back to the base size.
                            iArrowsizeX = iArrowsizeX + iArrowsizeX / 2;
                            _controlType = ControlTypeSelected.ArrowSelectedX;
                            
                            DrawControl(iArrowsizeX, iArrowsizeY, iArrowsizeZ, true);
                        }
                        else if ((string)ent.EntityData == "ArrowY")
                        {
                            iArrowsizeY = iArrowsizeY + iArrowsizeY / 2;
                            _controlType = ControlTypeSelected.ArrowSelectedY;

                            DrawControl(iArrowsizeX, iArrowsizeY, iArrowsizeZ, true);
                        }
                        else if ((string)ent.EntityData == "ArrowZ")
                        {
                            iArrowsizeZ = iArrowsizeZ + iArrowsizeZ / 2;
                            _controlType = ControlTypeSelected.ArrowSelectedZ;

                            DrawControl(iArrowsizeX, iArrowsizeY, iArrowsizeZ, true);
                        } 
                    }                    
                }
                else
                {
                    // compute snapping.
                    if (this.MagneticMode)
                    {
                        // With magnetic mode on, hovering over a movable surface paints it red and
                        // every other movable surface half-transparent (alpha 128), showing which
                        // surface a left click would pick.
                        selectedItem = ObjectSelection.GetItemUnderMouseCursor(_viewport, e.Location, "MovableSurfacesLayer", true);
                        if (selectedItem != null)
                        {                            
                            Entity ent = selectedItem.Item as Entity;

                            if (ent.LayerName == "MovableSurfacesLayer")
                            {
                                foreach (Entity entity in _viewport.Entities)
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
                                _viewport.Invalidate();
                            }
                        }
                        else
                        {
                            // The cursor is over no arrow and no movable surface, so a highlighted
                            // arrow loses its highlight. This is reached only in magnetic mode;
                            // with it off the step stays highlighted.
                            if (_step == ObjectManipulatorStep.ControlHighLighted)
                            {
                                _step = ObjectManipulatorStep.BlockReferenceSelected;
                            }
                        }
                    }
                }
            }
            else if (_step == ObjectManipulatorStep.ControlDrag)
            {
                // Null when the mouse ray does not meet the helper plane, in which case this move
                // is ignored.
                Point3D pPosition = GetCurrentPosition(e.Location);

                if (pPosition != (Point3D)null)
                {
                    // The delta is measured from the center as placed by the original block's
                    // transformation, not the current one. Each move therefore sets the
                    // translation from where the drag began instead of adding an increment.
                    Point3D pInitialCenter = _pInitialCenter.Clone() as Point3D;
                    pInitialCenter.TransformBy(_initialBlockRef.Transformation);
                    // Moves of 0.5 or less, in model units, are ignored.
                    Vector3D vDelta = new Vector3D(pInitialCenter, pPosition);


                    // Detect that the mouse has move of at least 1 grip
                    if (vDelta.Length > 0.5)
                    {
                        // global transformation of current blockref created by the user.For reversing acccumulated transformation
                        // while undoing.

                        if (_controlType == ControlTypeSelected.ArrowSelectedX)
                        {
                            // The delta is passed through the inverse of the combined
                            // transformation, so the stored value is read along the block's own X
                            // axis; only that component is kept, overwriting the previous
                            // TranslationX.
                            Transformation transI = GetCurrentBlockTransformation();
                            transI.Invert();
                            vDelta.TransformBy(transI);
                            _currentTransformation.TranslationX = vDelta.X;

                            // Redraws arrows and surfaces at the new position and pushes the
                            // values to the text boxes.
                            DrawControl(_iArrowSize, _iArrowSize, _iArrowSize, true);


                        }
                        else if (_controlType == ControlTypeSelected.ArrowSelectedY)
                        {
                            Transformation transI = GetCurrentBlockTransformation();
                            transI.Invert();
                            vDelta.TransformBy(transI);
                            _currentTransformation.TranslationY = vDelta.Y;

                            DrawControl(_iArrowSize, _iArrowSize, _iArrowSize, true);
                        }
                        else if (_controlType == ControlTypeSelected.ArrowSelectedZ)
                        {
                            Transformation transI = GetCurrentBlockTransformation();
                            transI.Invert();
                            vDelta.TransformBy(transI);
                            _currentTransformation.TranslationZ = vDelta.Z;

                            DrawControl(_iArrowSize, _iArrowSize, _iArrowSize, true);
                        }


                    }
                }
            }
                      
            
            return 0;
        }


        /// <summary>
        /// Retrieve the current position projected onto the selected X,Y or Z axis.
        /// </summary>
        /// <param name="p2DLocation">2D location of mouse cursor</param>
        /// <returns>3D vector </returns>
        private Point3D GetCurrentPosition(System.Drawing.Point p2DLocation)
        {
            
            // Works on a clone, so _pInitialCenter keeps its local coordinates; the clone is moved
            // to its current world position.
            Point3D controlPosition;            
            
            Point3D pInitialCenter = _pInitialCenter.Clone() as Point3D;
            pInitialCenter.TransformBy(GetCurrentBlockTransformation());

            Vector3D vCScreen;
            Transformation trans = GetCurrentBlockTransformation();

            // For the X and Y arrows the mouse is cast onto the plane through the center whose
            // normal is the block's transformed Z axis; that plane contains both X and Y
            // directions.
            if (_controlType == ControlTypeSelected.ArrowSelectedX)
            {
                vCScreen = Vector3D.AxisZ;
                vCScreen.TransformBy(trans);
                Plane planeAux = new Plane(pInitialCenter,  vCScreen);
                _viewport.ScreenToPlane(p2DLocation, planeAux, out controlPosition);
                if (controlPosition != (Point3D)null)
                {
                    Vector3D vCAxis = Vector3D.AxisX;
                    vCAxis.TransformBy(trans);
                    Segment3D axis = new Segment3D(pInitialCenter, pInitialCenter + vCAxis);
                    // The hit point is projected onto the axis through the center, so only motion
                    // along the dragged arrow remains.
                    controlPosition = controlPosition.ProjectTo(axis);
                }
            }
            else if (_controlType == ControlTypeSelected.ArrowSelectedY)
            {
                vCScreen = Vector3D.AxisZ;
                vCScreen.TransformBy(trans);
                Plane planeAux = new Plane(pInitialCenter,  vCScreen);
                _viewport.ScreenToPlane(p2DLocation, planeAux, out controlPosition);
                if (controlPosition != (Point3D)null)
                {
                    Vector3D vCAxis = Vector3D.AxisY;
                    vCAxis.TransformBy(trans);
                    Segment3D axis = new Segment3D(pInitialCenter, pInitialCenter + vCAxis);
                    controlPosition = controlPosition.ProjectTo(axis);
                }
            }
            else if (_controlType == ControlTypeSelected.ArrowSelectedZ)
            {
                // For the Z arrow the plane normal is the block's transformed Y axis, because a
                // plane normal to Z would contain no Z motion at all.
                vCScreen = Vector3D.AxisY;
                vCScreen.TransformBy(trans);
                Plane planeAux = new Plane(pInitialCenter, vCScreen);
                _viewport.ScreenToPlane(p2DLocation, planeAux, out controlPosition);
                if (controlPosition != (Point3D)null)
                {
                    Vector3D vCAxis = Vector3D.AxisZ;
                    vCAxis.TransformBy(trans);
                    Segment3D axis = new Segment3D(pInitialCenter, pInitialCenter + vCAxis);
                    controlPosition = controlPosition.ProjectTo(axis);
                }
            }
            else
            {
                // With no arrow chosen the world Z plane through the center is used and the point
                // is not projected onto any axis.
                vCScreen = Vector3D.AxisZ;
                Plane planeAux = new Plane(pInitialCenter, vCScreen);
                _viewport.ScreenToPlane(p2DLocation, planeAux, out controlPosition);
            }

            // May be null when ScreenToPlane finds no intersection; MouseMove checks for that.
            return controlPosition;
        }


        /// <summary>
        /// Set the current block offset
        /// </summary>
        public void SetTranslation(double dTranslationX, double dTranslationY, double dTranslationZ)
        {
            // Ignored when no block is being edited.
            if (_currentBlockref != null)  
            {
                _currentTransformation.SetTranslation(dTranslationX, dTranslationY, dTranslationZ);

                // False keeps DrawControl from raising the coefficient event, so values entered
                // through this setter are not sent straight back to the text boxes.
                DrawControl(_iArrowSize, _iArrowSize, _iArrowSize, false);                
            }
        }

        /// <summary>
        /// Set the current block rotation offset
        /// </summary>
        public void SetRotation(double dDegAngleX, double dDegAngleY, double dDegAngleZ)
        {
            // Rotation needs the local center as pivot, so it also requires _pInitialCenter.
            if ((_currentBlockref != null) && (_pInitialCenter != (Point3D)null)) 
            {
                // The text boxes are refreshed only when SetRotation reports that the stored
                // rotation changed.
                bool bChanged = _currentTransformation.SetRotation(_pInitialCenter, dDegAngleX, dDegAngleY, dDegAngleZ);               

                DrawControl(_iArrowSize, _iArrowSize, _iArrowSize, bChanged);                
            }
        }

        /// <summary>
        /// Set the current block scale offset
        /// </summary>
        public void SetScale(double dScaleX, double dScaleY, double dScaleZ)
        {
            if (_currentBlockref != null) 
            {                
                // Like SetTranslation, the redraw does not raise the coefficient event.
                _currentTransformation.SetScale(dScaleX, dScaleY, dScaleZ);

                DrawControl(_iArrowSize, _iArrowSize, _iArrowSize, false);
            }
        }


        /// <summary>
        /// Update Movable Surfaces
        /// </summary>
        public void UpdateMovableSurfaces()
        {
            // Replacing the list drops surfaces from an earlier block.
            _lMovableSurfaces = new List<Surface>();
            
            foreach (Entity entity in _viewport.Entities)
            {
                // The last argument true keeps the surfaces in the block's local coordinates,
                // because DisplayMovableSurfaces applies the current transformation to copies at
                // every redraw; no block is excepted.
                GetSurfaces(_currentBlockref, ref _lMovableSurfaces, _dDisplayTolerance, null, true);
            }            
        }

        /// <summary>
        /// Update Them Movable surface
        /// </summary>
        public void UpdateUnMovableSurfaces()
        {

            // Unmovable surfaces come from every other top-level block reference on main_layer,
            // with the edited block's name excluded both here and at every nested level through
            // the excepted-block argument.
            _lUnMovableSurfaces = new List<Surface>();

            List<string> lExceptBlockrefName = new List<string>();

            if (_currentBlockref != null)
            {
                lExceptBlockrefName.Add(_currentBlockref.BlockName);
            }
            _lUnMovableSurfaces = new List<Surface>();

            foreach (Entity entity in _viewport.Entities)
            {
                if ((entity.LayerName=="main_layer")&&(entity.GetType().Name.Equals("BlockReference")))
                {
                    BlockReference blockref = entity as BlockReference;

                    // Compares block names, not instances, so other references to the same block
                    // definition are skipped too.
                    if (blockref.BlockName != _currentBlockref.BlockName)
                    {
                        // False applies each block's full transformation once, since unmovable
                        // surfaces never move during the session.
                        GetSurfaces(blockref, ref _lUnMovableSurfaces, _dDisplayTolerance, _currentBlockref, false);    
                    }
                     
                }
            }
        }


        private void GetSurfaces(BlockReference currentBlockRef, ref List<Surface> lOutEntities, double dDisplayTolerance,
                          BlockReference exceptedBlockreference, bool bDoNotApplyParentTransform)
        {
            // A null block yields nothing, and the output list is left as it was.
            if (currentBlockRef == null)
            {
                return;
            }

            Block block = null;

            // A block reference whose definition is missing, or whose definition is empty, adds
            // nothing.
            if (_viewport.Blocks.Contains(currentBlockRef.BlockName))
            {
                block = _viewport.Blocks[currentBlockRef.BlockName];
            }

            if ((block == null) || (block.Entities == null) || (block.Entities.Count == 0))
            {
                return;
            }


            // Computed for the reference passed in; each nested call computes its own, so the
            // value is per level of nesting.
            Transformation localTrans = MathUtils.GetFullTransformation(currentBlockRef, _viewport.Entities.ToArray(), _viewport.Blocks, true);


            foreach (Entity ent in block.Entities)
            {
                if (ent.GetType().Name == "BlockReference")
                {
                    // Nested references to the excepted block's definition are skipped along with
                    // all they contain; with no excepted block every nested reference is searched.
                    if ((exceptedBlockreference == null) || ((exceptedBlockreference != null) && (exceptedBlockreference.BlockName != (ent as BlockReference).BlockName)))
                    {
                        BlockReference currentBlockR = ent as BlockReference;

                        List<Surface> lSurfaces = new List<Surface>();
                        // Recurses into nested block references with the same tolerance, exception
                        // and flag; their surfaces go through a temporary list and are then
                        // appended.
                        GetSurfaces(currentBlockR, ref lSurfaces, dDisplayTolerance, exceptedBlockreference, bDoNotApplyParentTransform);
                        lOutEntities.AddRange(lSurfaces);
                    }
                }
                else if (ent.GetType().Name == "Brep")
                {
                    // Works on a clone so the definition stored in the block is never transformed.
                    Brep brep = ent.Clone() as Brep;
                    if (brep != null)
                    {
                        if (!bDoNotApplyParentTransform)
                        {
                            brep.TransformBy(localTrans);
                        }
                        // Each Brep is split into its faces as separate surfaces; a null result
                        // adds nothing.
                        Surface[] array = brep.ConvertToSurfaces(0.0);
                        if (array != null)
                        {
                            lOutEntities.AddRange(array);
                        }
                    }

                }
                else
                {
                    // to check to convert in generic surface
                    Surface s = null;
                    // The exact type name Surface is promoted first; for any other entity, or when
                    // promotion gives null, a clone cast to Surface is used. Entities that are not
                    // surfaces end up null and are skipped.
                    if (ent.GetType().Name.Equals("Surface"))
                    {
                        s = (ent as Surface).Promote();
                    }

                    if (s == null)
                    {
                        s = ent.Clone() as Surface;
                    }

                    if (s != null)
                    {
                        if (!bDoNotApplyParentTransform)
                        {
                            s.TransformBy(localTrans);
                        }

                        // Each surface is regenerated at the given tolerance (0.1 from the
                        // constructor) before it is collected.
                        s.Regen(dDisplayTolerance);
                        lOutEntities.Add(s);
                    }
                }
            }
        }


        /// <summary>
        /// Draw the manipulator on the viewport.
        /// </summary>
        private void DrawControl(int iArrowSizeX, int iArrowSizeY, int iArrowSizeZ, bool bUpdateTextBoxes)
        {
            // Does nothing until a block is selected.
            if (_initialBlockRef == null)
            {
                return;
            }
            
            // remove old entities
             _viewport.Layers.Empty("ControlDrawingLayer");

            // Null when there is no local center; the control layer has been emptied by then, so
            // no arrows remain.
            Point3D pPosition = ComputeBlockCenter();
            if (pPosition == (Point3D)null)
            {
                return;
            }
            // The same combined transformation places the surfaces and orients the arrows, so both
            // follow the block together.
            Transformation trans = GetCurrentBlockTransformation();

            // Movable surfaces are redrawn from their local copies at every redraw.
            DisplayMovableSurfaces(trans);
            

            Vector3D vX = Vector3D.AxisX;
            Vector3D vY = Vector3D.AxisY;
            Vector3D vZ = Vector3D.AxisZ;

            // Draw Texts and Arrows using model coordinates, rotated with blockref,
            // 'flattenned" to remaim on sketching plane pseudo 2D.
            vX.TransformBy(trans);
            // World X, Y and Z become the block's transformed axes, so the arrows turn with the
            // block's rotation.
            vY.TransformBy(trans);
            vZ.TransformBy(trans);

            // Define Objects
            ZoomInvariantMesh arrowX  = CreateArrow(pPosition, vX, iArrowSizeX);
            // Each axis has its own size so MouseMove can enlarge only the hovered arrow.
            ZoomInvariantMesh arrowY  = CreateArrow(pPosition, vY, iArrowSizeY);
            ZoomInvariantMesh arrowZ  = CreateArrow(pPosition, vZ, iArrowSizeZ);
            
            // Set Selectable Data for selecting them latter
            arrowX.EntityData ="ArrowX";
            // MouseMove reads these tags to know which axis is under the cursor.
            arrowY.EntityData ="ArrowY";
            arrowZ.EntityData ="ArrowZ";

            // Colours: X blue, Y green, Z red.
            _viewport.Entities.Add(arrowX, "ControlDrawingLayer", Color.Blue);
            _viewport.Entities.Add(arrowY, "ControlDrawingLayer", Color.Green);
            _viewport.Entities.Add(arrowZ, "ControlDrawingLayer", Color.Red);

            if (bUpdateTextBoxes)
            {
                UpdateTextBoxes();
            }
            
            // Update and Invalidate make the new arrows and surfaces appear.
            _viewport.Update();
            _viewport.Invalidate();
        }


        /// <summary>
        /// Dipslay surfaces of the Movable object.
        /// </summary>
        private void DisplayMovableSurfaces(Transformation trans)
        {
            // The layer is emptied and refilled from the stored local surfaces, so repeated
            // redraws never pile up copies.
            if (_lMovableSurfaces != null)
            {
                _viewport.Layers.Empty("MovableSurfacesLayer");

                // Any scale factor other than exactly 1 on any axis switches each surface to its
                // GetGeneric form before the transformation is applied.
                bool bConverToGeneric = (trans.ScaleFactorX != 1.0) || (trans.ScaleFactorY != 1.0) || (trans.ScaleFactorZ != 1.0);

                foreach (Surface srf in _lMovableSurfaces)
                {
                    Surface s;
                    // Clones are drawn and the local originals in _lMovableSurfaces stay
                    // unchanged, so each redraw starts from the same geometry.
                    if (bConverToGeneric)
                    {
                        s = (srf.GetGeneric() as Entity).Clone() as Surface;
                    }
                    else
                    {
                        s = srf.Clone() as Surface;
                    }

                    // An identity transformation is skipped and the clone is used as is.
                    if (!trans.IsIdentity())
                    {
                        s.TransformBy(trans);
                    }
                    
                    s.Visible = true;
                    s.Selectable = true;
                    // Drawn surfaces are visible and selectable so MouseDown and MouseMove can
                    // hit-test them in magnetic mode.
                    _viewport.Entities.Add(s, "MovableSurfacesLayer");
               }


                // A corner already chosen is shown again after the surfaces are rebuilt.
                if (_SelectedMovableSurface != null)
                {
                    _SelectedMovableSurface.DisplayCorner(_viewport, "HelperLayer", true);
                }

                _viewport.Invalidate();
            
            }
            
        }

        /// <summary>
        /// Display the unmovable surfaces found 
        /// </summary>
        private void DisplayUnMovableSurfaces()
        {
            // Clears the layer before refilling it from the stored list, which already holds world
            // coordinates, so the clones need no transformation.
            if (_lUnMovableSurfaces != null)
            {
                _viewport.Layers.Empty("UnMovableSurfacesLayer");

                foreach (Surface srf in _lUnMovableSurfaces)
                {
                    Surface s = srf.Clone() as Surface;
                    s.Visible = true;
                    _viewport.Entities.Add(s, "UnMovableSurfacesLayer");
                }
            }
        }


        /// <summary>
        /// Is the receipt blockref updating the entity textbox values?
        /// </summary>
        static public bool IsUpdatingTextBoxes
        {
            // Static, so one flag is shared by every manipulator instance and by any code that
            // sets it from outside.
            set
            {
                _bIsUpdatingTextBoxes = value;
            }
            get
            {
                return _bIsUpdatingTextBoxes;
            }
        }


        /// <summary>
        /// Call delegate to update textboxes into the Receipt blockref editor form.
        /// </summary>
        public void UpdateTextBoxes()
        {

            // The flag stops a nested call while the handler runs, and nothing is sent when no
            // handler is attached.
            if ((!_bIsUpdatingTextBoxes) && (ObjectTransformationCoeffEH != null))
            {
                _bIsUpdatingTextBoxes = true;
                // Handlers receive the live transformation object, not a copy made here.
                ObjectTransformationCoeffEH(_currentTransformation);

                _bIsUpdatingTextBoxes = false;
            }
        }

        /// <summary>
        /// Return the signed rotation angle (in radians) of the transformation
        /// according to the vAxis and the vRef vectors.
        /// </summary>
        private double GetRotationOrientedDegreeAngle(Transformation trans, Vector3D vAxis, Vector3D vRef)
        {
            double dAngleInRadians;

            Vector3D vTrans = (vRef.Clone() as Vector3D);
            vTrans.TransformBy(trans);

            Vector3D vAxisResult;
            //Compute rotation axis
            Utility.GetRotationAxisAndAngle(vRef, vTrans, out vAxisResult, out dAngleInRadians);


            if (vAxisResult == (Vector3D)null)
            {
                return 0;
            }

            // return positive or negative angle according to the oriented axis
            if (CustomLib3D.DistanceTo(vAxisResult, vAxis) <= _dDisplayTolerance)
            {
                return dAngleInRadians;
            }
            else
            {
                return -dAngleInRadians;
            }
        }


        /// <summary>
        /// Setting on the next control point (movable surface & unmovable surface)
        /// </summary>
        public void NextControlPoint()
        {
            // Cycles the corner of whichever surface was picked last and redraws its marker; in
            // other steps nothing happens.
            if (_step == ObjectManipulatorStep.MovableSurfaceSelected)
            {
                _SelectedMovableSurface.NextControlPoint();
                 _SelectedMovableSurface.DisplayCorner(_viewport, "HelperLayer", true);
            }
            else if (_step == ObjectManipulatorStep.UnMovableSurfaceSelected)
            {
                // In the unmovable step both corners are redrawn, so the movable corner stays
                // visible while the fixed corner changes.
                _SelectedUnMovableSurface.NextControlPoint();
                _SelectedMovableSurface.DisplayCorner(_viewport, "HelperLayer", true);
                _SelectedUnMovableSurface.DisplayCorner(_viewport, "HelperLayer", false);
            }
            
        }

        /// <summary>
        /// Setting on the Prev control point (movable surface & unmovable surface)
        /// </summary>
        public void PrevControlPoint()
        {
            if (_step == ObjectManipulatorStep.MovableSurfaceSelected)
            {
                _SelectedMovableSurface.PrevControlPoint();
                _SelectedMovableSurface.DisplayCorner(_viewport, "HelperLayer", true);
            }
            else if (_step == ObjectManipulatorStep.UnMovableSurfaceSelected)
            {
                // Mirrors NextControlPoint in the opposite direction, redrawing both markers in
                // the unmovable step.
                _SelectedUnMovableSurface.PrevControlPoint();
                _SelectedMovableSurface.DisplayCorner(_viewport, "HelperLayer", true);
                _SelectedUnMovableSurface.DisplayCorner(_viewport, "HelperLayer", false);
            }
        }


        /// <summary>
        /// Memorize current transformation applied on the blockref
        /// </summary>
        public void SaveTransformation()
        {
            // Delegates to CustomTransformation.SaveTransformation and refreshes the text boxes
            // only when it reports a change.
            if (_currentTransformation != null)
            {                
                bool bChanged = _currentTransformation.SaveTransformation();
                if (bChanged)
                {
                    UpdateTextBoxes();
                }
            }
        }
         
        #endregion
    }
}
