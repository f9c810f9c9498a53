/*
 * Turns picks and typed values in an Eyeshot viewport into new or edited extruded sheet segments
 * held in ProcSurfaceObjectList. The constructor prepares the arrow and bound handle layers, the
 * grid and the view. MouseDown picks an edge through EdgeSelectionManager. In angle mode
 * (iCota_endFace0 == 1) it then draws arrow and bound handles; otherwise it builds the part at
 * once via SetDim0Dim1. EditObject routes typed values to SetDim0Angle or SetDim0Dim1 and records
 * a MODIFY action. CreateNewObject commits a pull through addMultipleMesh, and
 * EraseTemporaryObjects undoes a pending object before each new step. Selection, settings and the
 * object list are static state shared with other classes; Reset and Dispose clear the handle
 * layers and flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot.Labels;
using UnfoldSettings;
using UnfoldFileFormat;
using RalnefenUnfoldResources;
using ZenriVo;
using UnfoldFileProcessing;


namespace ZenriVo
{
    //#############################################
    /// <summary>
    /// Classe PullMode
    /// </summary>
    public partial class PullMode
    {
        /// <summary>
        /// Viewport whose layers, grid, view, measure display, ProfilMode and MagneticMode every
        /// method here works through.
        /// </summary>
        private DesignViewport singleViewportLayout;        

        /// <summary>
        /// Set true when an edge is picked or a pull starts; cleared by Reset, by a MouseDown that
        /// hits nothing and by a failed CreateNewObject.
        /// </summary>
        private bool bPulling;

        /// <summary>
        /// Cleared by the constructor, Reset, CreateNewObject and a missed MouseDown; MouseDown
        /// only drops the selected-edge count while bBoundsMovingM is false.
        /// </summary>
        private bool bBoundsMovingM;
        private bool bBoundsMovingK;

        private int iArrowSelectingK;

        /// <summary>
        /// While either drag flag is set, Reset and MouseDown call UpdateParents before clearing or
        /// changing the selection.
        /// </summary>
        private bool isDragMouse;
        private bool isDragKeyboard;

        /// <summary>
        /// Last hit returned by ObjectSelection.GetItemUnderMouseCursor; MouseDown branches on its
        /// entity's layer name.
        /// </summary>
        private devDept.Eyeshot.Environment.SelectedItem _selectedItem;

        
        /// <summary>
        /// Passed to MagneticMode.UpdatePoints after CreateNewObject succeeds; starts as a
        /// default-constructed point rather than null.
        /// </summary>
        private Point3D startDisplacement;
        private Point2D startDisplacement2D;  

        private Point3D pCurrent;

        private Point3D prev3DPosition;
        private Point2D prev2DPosition;

        private double dFoldingOffset;

        private Vector3D boundsDirectionVector;

        /// <summary>
        /// End points of the nearest 3D segment of the last selected edge, copied in MouseDown
        /// whenever an edge is added.
        /// </summary>
        private Point3D boundsP0;
        private Point3D boundsP1;

        /// <summary>
        /// Both set to null when a left click lands on the main layer.
        /// </summary>
        private Point3D boundsStartPoint;
        private Point3D boundsEndPoint;

        private bool bP0BoundSelected;

        /// <summary>
        /// Created empty by the constructor.
        /// </summary>
        private List<ProcSurfaceObject> _lProcSurfaceObjetsWithParentToUpdate;

        //-----------------------------------------------
        
        /// <summary>
        /// Constructeur Pull Mode
        /// </summary>
        public PullMode(DesignViewport singleViewportLayout)
        {
            this.singleViewportLayout = singleViewportLayout;            

            this.bPulling = false;

            this.bBoundsMovingM = false;
            this.bBoundsMovingK = false;

            this.isDragMouse = false; 
            this.isDragKeyboard = false;

            this.iArrowSelectingK = -1;

            this._selectedItem = null;

            this.startDisplacement = new Point3D();
            this.startDisplacement2D = null;

            this.pCurrent = null;

            this.prev3DPosition = null;
            this.prev2DPosition = null;

            
            // EdgeSelectionManager keeps the picked edges outside this instance; it is initialised
            // here and cleared again by Reset.
            EdgeSelectionManager.Init();            

            _lProcSurfaceObjetsWithParentToUpdate = new List<ProcSurfaceObject>();
            
            //====== ARROWS LAYER =======
            if (!singleViewportLayout.Layers.Contains("arrows_layer"))
            {
                // Added only when missing, so building a second PullMode on the same viewport does
                // not add a second layer with this name.
                singleViewportLayout.Layers.Add("arrows_layer");
            }
            
            //====== BOUNDS LAYER =======
            if (!singleViewportLayout.Layers.Contains("bounds_layer"))
            {
                singleViewportLayout.Layers.Add("bounds_layer");                    
            }

            // Grid step comes from the user mode settings and is cast to double for the viewport's
            // first grid.
            singleViewportLayout.ActiveViewport.Grids[0].Step = (double)UnfoldSettings.UserMode.GetGridStep();

            singleViewportLayout.SetView(viewType.Trimetric);

        }//End Constructeur Pull Mode

       

        public Point3D BoundsStartPoint
        {
            get { return boundsStartPoint; }
            set { boundsStartPoint = value; }
        }

        public double FoldingOffset
        {
            get { return dFoldingOffset; }
            set { dFoldingOffset = value; }
        }

        //-------------------------------------------------------
        /// <summary>
        /// Dispose Pull Mode
        /// </summary>
        public void Dispose()
        {
            // The action stored depends on the arrow index: 0 stores an UNDO action, any other
            // value a MODIFY action, before both handle layers are removed.
            SaveAction((UnfoldFileFormat.EdgeSelectionManager.ArrowDirectionIndex == 0) ? UnfoldFileFormat.ActionType.UNDO : UnfoldFileFormat.ActionType.MODIFY);            
           
            if (singleViewportLayout.Layers.Contains("arrows_layer"))
            {
                singleViewportLayout.Layers.Remove("arrows_layer");
            }

            if (singleViewportLayout.Layers.Contains("bounds_layer"))
            {
                singleViewportLayout.Layers.Remove("bounds_layer");
            }
           
        }//End Dispose

        //-------------------------------------------------------
        /// <summary>
        /// Reset Pull Mode
        /// </summary>
        public void Reset()
        {   
            // Pending drag changes go to UpdateParents before the drag flags are cleared; run
            // after the clearing, this test would always be false.
            if (isDragMouse || isDragKeyboard)
            {
                UpdateParents();
            }
            
            { 
                bPulling = false;

                bBoundsMovingM = false;
                bBoundsMovingK = false;

                isDragMouse = false;
                isDragKeyboard = false;

                _selectedItem = null;

                EdgeSelectionManager.Reset();

                // Removing and re-adding recreates the layer under the same name, so later drawing
                // calls still find it.
                if (singleViewportLayout.Layers.Contains("arrows_layer"))
                {
                    singleViewportLayout.Layers.Remove("arrows_layer");
                    singleViewportLayout.Layers.Add("arrows_layer");
                }


                if (singleViewportLayout.Layers.Contains("bounds_layer"))
                {
                    singleViewportLayout.Layers.Remove("bounds_layer");
                    singleViewportLayout.Layers.Add("bounds_layer");
                }

                singleViewportLayout.ResetLayer("measure_layer");
                

                singleViewportLayout.Invalidate();
                return;
            }
        }//End Reset

        //-------------------------------------------------------
        /// <summary>
        /// MouseDown Pull Mode
        /// </summary>
        public int MouseDown(MouseEventArgs e, bool bMultipleSelection)
        {
            // Return codes below: 0 when nothing is done (also right after a temporary object is
            // undone), -1 when nothing is picked and the state is cleared, 2 when an edge is
            // picked and arrows are drawn, 5 when an edge is picked in dimension mode, otherwise
            // the result of ArrowSelected or BoundSelected.
            int iRetVal = 0;

            ResetPullModeByKeys();
      

            singleViewportLayout.ResetLayer("measure_layer");

            // A click first discards the last temporary object; when EraseTemporaryObjects undid
            // one, the click does nothing else and returns 0.
            if (EraseTemporaryObjects() == 1)
            {
                return iRetVal;
            }

            if (isDragMouse || isDragKeyboard)
            {
                UpdateParents();
            }

                            
            // In angle mode, a click during a drag that is not moving bounds drops the
            // selected-edge count to 0 before the pick.
            if (!this.bBoundsMovingM && UnfoldSettings.SettingsManager._settings.iCota_endFace0 == 1)
            {
                if (this.isDragMouse || isDragKeyboard)
                {
                    EdgeSelectionManager.NbEdgeSelected = 0;
                }
            }

            //Important: on recupere l'objet sous le curseur de la souris
            EdgeSelectionManager.MultipleSelection = bMultipleSelection;

            // The returned item decides the branch: nothing hit, an arrow, a bound or an entity on
            // the main layer.
            _selectedItem = UnfoldFileFormat.ObjectSelection.GetItemUnderMouseCursor(this.singleViewportLayout, e.Location, true);

            if (_selectedItem == null || _selectedItem.Item == null)
            {
                // With no entity under the cursor EdgeSelectionManager may still add an edge; both
                // its return value and the edge count must be positive before handles are drawn
                // from that edge.
                if (EdgeSelectionManager.AddSelectedEdge() > 0 && EdgeSelectionManager.NbEdgeSelected > 0)
                {
                    Segment3D _argc_edge_nearest_3d = EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d;

                    this.boundsP0 = _argc_edge_nearest_3d.P0;
                    this.boundsP1 = _argc_edge_nearest_3d.P1;

                    if (!bMultipleSelection) // as the edge picked on its surface below: it starts at 90°
                    {
                        singleViewportLayout.SetExtrusionAngle(90.0);
                    }
                    this.DrawArrows(false, true);
                    this.DrawEdgeBounds();

                    bPulling = true;

                    iRetVal = 2;
                }
                else
                {
                    // Missed click: every pull flag is cleared and both handle layers are reset.
                    this.bPulling = false;
                    this.isDragMouse = false;
                    this.isDragKeyboard = false;
                    this.bBoundsMovingM = false;

                    singleViewportLayout.ResetLayer("arrows_layer");
                    singleViewportLayout.ResetLayer("bounds_layer");

                    iRetVal = -1;
                }
                return iRetVal;
            }

            else if (_selectedItem.Item is Entity _entity)           
            {
                // Déplacement des Arrows
                if (_entity.LayerName == "arrows_layer" && EdgeSelectionManager.NbEdgeSelected > 0)
                {
                    // Arrows only react once at least one edge is selected.
                    iRetVal = ArrowSelected(e, false, false);
                }

                // Déplacement des Bounds
                else if (_entity.LayerName == "bounds_layer")
                {
                    if (e.Button.Equals(MouseButtons.Left)) 
                    {                        
                        Mesh _selected_bound = _entity as Mesh;

                        // Only a left button reaches this call; whether the bound mesh is drawn
                        // red is passed to BoundSelected as its second argument.
                        iRetVal = this.BoundSelected(_selected_bound, _selected_bound.Color == System.Drawing.Color.Red);                      
                    }
                }

                else if (_entity.LayerName == "main_layer" )
                {
                    if (e.Button.Equals(MouseButtons.Left))
                    {
                        // A left click on the main layer forgets the bound end points and clears
                        // both drag flags before trying to pick an edge of the clicked surface.
                        this.boundsStartPoint = null;
                        this.boundsEndPoint = null;

                        this.isDragMouse = false;
                        this.isDragKeyboard = false;

                        if (this.isDragKeyboard)
                        {
                            if ((e.Button.Equals(MouseButtons.Middle)) || (e.Button.Equals(MouseButtons.Right)))
                            {
                                this.isDragKeyboard = false;
                                iRetVal = -1;
                  
                                return iRetVal;
                            }
                        }
                                          
                        // Only Surface entities can yield an edge; any other main-layer entity
                        // leaves the return value at 0.
                        if (_entity is Surface _surface)  
                        {
                            if (EdgeSelectionManager.AddSelectedEdge() > 0 && EdgeSelectionManager.NbEdgeSelected > 0)
                            {
                                Segment3D _argc_edge_nearest_3d = EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d;

                                this.boundsP0 = _argc_edge_nearest_3d.P0;
                                this.boundsP1 = _argc_edge_nearest_3d.P1;

                                this.bPulling = true;

                                // Angle mode draws handles for a pull and returns 2. The other
                                // setting calls SetDim0Dim1 at once with object -1, both
                                // dimensions 10 and init flag 1, and returns 5.
                                if (UnfoldSettings.SettingsManager._settings.iCota_endFace0 == 1)
                                {
                                    iRetVal = 2;

                                    // an edge picked alone starts at 90° (UpdateExtrudeAngle sets it next): drawn with the last pull's angle, its red arrow
                                    // (normals[0], turned in place) went past the blue one for a negative angle, and addMultipleMesh then swapped its ends
                                    if (!bMultipleSelection)
                                    {
                                        singleViewportLayout.SetExtrusionAngle(90.0);
                                    }
                                    this.DrawArrows(false, true);
                                    this.DrawEdgeBounds();
                                }
                                else
                                {
                                    SetDim0Dim1(-1, 10.0d, 10.0d, 1);

                                    iRetVal = 5;
                                }
                                

                            }//End if
                        }//End if _surface != null
                    }

                }//End

            }//End if

            return iRetVal;

        }//End MouseDown

        //-------------------------------------------------------
        /// <summary>
        /// CreateNewObject Pull Mode
        /// </summary>        
        public int CreateNewObject(bool bPreviewMode)
        {
            // A new object starts from arrow direction index 0; both drag flags are set, so a
            // later Reset or MouseDown runs UpdateParents.
            UnfoldFileFormat.EdgeSelectionManager.ArrowDirectionIndex = 0;

            bPulling = true;

            isDragMouse = true;
            isDragKeyboard = true;                    

            bBoundsMovingM = false;

            
            // A null result from addMultipleMesh rolls back every flag set above and returns -1.
            if (this.addMultipleMesh(UnfoldFileFormat.EdgeSelectionManager.ArrowDirectionIndex, bPreviewMode, -1.0d) != null)
            {
                this.UpdateFoldingOffset();      

                // MagneticMode is optional; when present it gets the name of the object created
                // for the last selected edge and the start displacement.
                if (this.singleViewportLayout.MagneticMode != null)
                {
                    this.singleViewportLayout.MagneticMode.UpdatePoints(EdgeSelectionManager.GetLastSelectedEdge()._ObjectCreatedName, this.startDisplacement);
                }

                return 1;
            }
            else
            {
                bPulling = false;

                isDragMouse = false;
                isDragKeyboard = false;

                bBoundsMovingM = false;

                return -1;
            }

        }//End CreateNewObject

    

        //-------------------------------------------------------
        /// <summary>
        /// EraseTemporaryObjects Pull Mode
        /// </summary>        
        public int EraseTemporaryObjects(bool bClearBlocks = true)
        {                        
            // Nothing is undone when the list is empty. An object coloured LightCyan is left in
            // place; any other colour on the checked object triggers an undo, and if Undo returns
            // -1 or more the geometry is refreshed and 1 is returned.
            if (ProcSurfaceObjectList.getNbProcSurfObj() > 0)
            {
                if (UnfoldSettings.UserMode.EDesignMode == ModeType.PROFIL_MODE)
                {
                    // The checked object is the second to last, or the only one: with 3 objects
                    // index 1 is checked, with 1 object index 0.
                    int _index = (ProcSurfaceObjectList.getNbProcSurfObj() > 1) ? (ProcSurfaceObjectList.getNbProcSurfObj() - 2) : 0;

                    if (ProcSurfaceObjectList.ProcSurfObj[_index].Color != Color.LightCyan)
                    {
                        if (UnfoldFileFormat.Actions.Undo(bClearBlocks) > -1)
                        {
                            ProcSurfaceObjectList.RefreshGeometry(true);
                            return 1;
                        }
                    }

                }
                else
                {
                   
                    // Outside profile mode the undo needs dimension mode (iCota_endFace0 == 0) and
                    // at least two objects so that index count-2 is 0 or more; with one object
                    // nothing is undone. This branch always passes true to Undo, while the profile
                    // branch passes bClearBlocks.
                    if ((SettingsManager._settings.iCota_endFace0 == 0) && (ProcSurfaceObjectList.getNbProcSurfObj() - 2 > -1) 
                        && (ProcSurfaceObjectList.ProcSurfObj[ProcSurfaceObjectList.getNbProcSurfObj() - 2].Color != Color.LightCyan))
                    {
                        if (UnfoldFileFormat.Actions.Undo(true) > -1)
                        {
                            ProcSurfaceObjectList.RefreshGeometry(true);
                            return 1;
                        }
                    }

                }
               
            }

            return 0;

        }//End EraseTemporaryObjects


        //-------------------------------------------------------
       /// <summary>
       /// EditObject Pull Mode
       /// </summary>
        public int EditObject(int iCurrentObject, double value0, double value1, double dDegreeAngle, int iInitMeasures)
        {
            int iRetVal;

            Settings m_settings = UnfoldSettings.SettingsManager._settings;

            // In profile mode with base pattern 1 only value0 is used: it becomes the rectangle
            // length, the pattern is redrawn and no action is recorded.
            if ((singleViewportLayout.ProfilMode != null) && (UnfoldSettings.UserMode.ProfilModeSet.ProfilBasePattern == 1))
            {                
                UnfoldSettings.UserMode.ProfilModeSet.RectangleLength = value0;

                singleViewportLayout.ProfilMode.DrawProfilPattern();

                return 0;
            }
            

            // Angle mode takes a length and an angle; the other mode takes two dimensions.
            if (m_settings.iCota_endFace0 == 1)
            {
                iRetVal = this.SetDim0Angle(iCurrentObject, value0, dDegreeAngle, iInitMeasures);
            }
            else
            {
                iRetVal = this.SetDim0Dim1(iCurrentObject, value0, value1, iInitMeasures);
            }

            // For a new object (-1) the action is recorded against the second to last object, e.g.
            // index 3 when there are 5; with fewer than 2 objects the index stays negative and no
            // action is stored.
            if (iCurrentObject == -1)
            {
               iCurrentObject = ProcSurfaceObjectList.ProcSurfObj.Count() - 2;
            }

            if (iCurrentObject > -1)
            {
                UnfoldFileFormat.ProcSurfaceObjectList.AddObjectToActionsList(ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].ObjectName,
                                                                          UnfoldFileFormat.ActionType.MODIFY);
            }

            return iRetVal;
        }//End EditObject
        //--------------------------------------------------------
        /// <summary>
        /// Set Dim0 Angle Pull Mode
        /// </summary>
        public int SetDim0Angle(int iCurrentObject, double dDim0, double dNewDegreeAngle,int iInitMeasures)
        {
            // Returns -1 when a new object has no selected edge, 1 after a committed change, and 0
            // for a preview (iInitMeasures == 1) or when no extrusion vector comes back.
            int iRetVal = 0;

            this.isDragKeyboard = true;
            this.bPulling = true;            
          
            // Undoes the last temporary object, if any, before anything is computed.
            this.EraseTemporaryObjects();

            Settings m_settings = UnfoldSettings.SettingsManager._settings;

            int _cota_end_face1 = m_settings.iCota_endFace1;

            // Only the magnitude of the length is used: -25 is treated as 25.
            dDim0 = Math.Abs(dDim0);

            Segment3D _edge = null;

            int _iParentIndex;
            Vector3D _depth_dir;

            double _angle_rad;

            Vector3D _extrude_dir;

            // Negative index: build a new part from a clone of the last selected edge, with the
            // depth direction of object 0 and a start angle of 0.
            if (iCurrentObject < 0)
            {
                SelectedEdge _selectedEdge = EdgeSelectionManager.GetLastSelectedEdge();

                if (_selectedEdge == null)
                {
                    return -1;
                }

                _edge = _selectedEdge.nearestEdge3d.Clone() as Segment3D;

                _iParentIndex = ProcSurfaceObjectList.getProcSurfObjIndex(_selectedEdge.parentBlockName);

                _depth_dir = ProcSurfaceObjectList.ProcSurfObj[0].DepthDirection.Clone() as Vector3D;
               
                _angle_rad = 0.0d;

                _extrude_dir = this.ComputeExtrudePart(iCurrentObject, _cota_end_face1, dDim0, _edge, _angle_rad, _depth_dir);

            }
            else //iCurrentObject > -1
            {
                ProcSurfaceObject procSurfObjectToModify = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject];

                // Tests whether the stored direction is parallel to the Y axis within the user
                // tolerance; both vectors are normalised first.
                Vector3D vOrigin = 1.0d * Vector3D.AxisY;
                Vector3D vDirection = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].Direction.Clone() as Vector3D;

                vOrigin.Normalize();
                vDirection.Normalize();

                if (Vector3D.AreParallel(vOrigin, vDirection, UnfoldSettings.UserMode._dTolerance))
                {
                    // For a Y-parallel object the measure type keeps settings 10 to 13 in angle
                    // mode; anything else becomes 8. E.g. 12 stays 12 in angle mode, while 9
                    // becomes 8.
                    _cota_end_face1 = ((m_settings.iCota_endFace0 == 1 && ( m_settings.iCota_endFace1 == 10 ||
                                                                            m_settings.iCota_endFace1 == 11 ||
                                                                            m_settings.iCota_endFace1 == 12 ||
                                                                            m_settings.iCota_endFace1 == 13)) ? m_settings.iCota_endFace1 : 8);

                }
                else if ((m_settings.iCota_endFace0 == 1) && (m_settings.iCota_endFace1 == 9) && (procSurfObjectToModify.Angle >= 90.0d))
                {
                    // Measure type 9 in angle mode on an object bent 90° or more is also handled
                    // as type 8.
                    _cota_end_face1 = 8;
                }

                _iParentIndex = ProcSurfaceObjectList.getProcSurfObjIndex(procSurfObjectToModify.ParentBlockName);

                _edge = new Segment3D(procSurfObjectToModify.OrigEdgeP1, procSurfObjectToModify.OrigEdgeP2);

                // Stored angle converted from degrees, e.g. 90 gives about 1.571 radians.
                _angle_rad = (ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].Angle * Math.PI) / 180.0d;

                // Without a parent the object's own depth direction is used. With one, the
                // parent's depth is used and negated when the two sheet planes built from it are
                // reported as intersecting.
                if (_iParentIndex == -1)
                {
                    _depth_dir = procSurfObjectToModify.DepthDirection.Clone() as Vector3D;
                }
                else
                {
                    _depth_dir = ProcSurfaceObjectList.ProcSurfObj[_iParentIndex].DepthDirection.Clone() as Vector3D;

                    Plane _sheetFace_parent_plane = new Plane(ProcSurfaceObjectList.ProcSurfObj[_iParentIndex].OrigEdgeP1, _depth_dir);
                    Plane _sheetFace_plane = new Plane(_edge.P0, _depth_dir);

                    Segment3D _intersection_line_AB = null;

                    planeIntersectionType _planeParentResult = MathUtils.Intersection(_sheetFace_parent_plane, _sheetFace_plane, ref _intersection_line_AB);

                    if (_planeParentResult.Equals(planeIntersectionType.Intersecting))
                    {
                        _depth_dir.Negate();
                    }

                }

                // Types 8, 10 and 11 take the custom-measure path; 12, 13 and any other value use
                // ComputeExtrudePart with the stored angle.
                switch(_cota_end_face1)
                {
                    case 8: // ANGLE
                    case 10:
                    case 11: // LGMAX
                        // The custom measure is looked up with the setting's iCota_endFace1, not
                        // the local value adjusted above.
                        MeasureCustom _mCustom = MeasureChange.GetMeasureCustom(iCurrentObject, m_settings.iCota_endFace1);
                        // The direction is computed from the typed angle; the stored angle is only
                        // replaced for folding objects on the next line.
                        _extrude_dir = this.ComputeExtrudePartBeta(iCurrentObject, _mCustom, dDim0, _edge, dNewDegreeAngle, _depth_dir);
                        _angle_rad = procSurfObjectToModify.FoldingObject ? dNewDegreeAngle * Math.PI / 180.0d : _angle_rad; // the fold keeps the angle typed
                        break;

                    default:
                        _extrude_dir = this.ComputeExtrudePart(iCurrentObject, _cota_end_face1, dDim0, _edge, _angle_rad, _depth_dir);
                        break;
                }

            }

            // A null extrusion vector skips every drawing and update step; the view is still
            // zoomed to fit.
            if (_extrude_dir != null)
            {
                this.DrawArrows(false, true);

                // The vector's length becomes the extrusion value shown by the viewport.
                singleViewportLayout.ForceExtrusionValue(_extrude_dir.Length);

                if (iInitMeasures == 1)
                {
                    // The TemporaryObject flag is raised only around this addMultipleMesh call, so
                    // only this preview mesh is built as temporary.
                    UnfoldSettings.UserMode.TemporaryObject = true;
                    this.addMultipleMesh(0, false, -1.0d);
                    UnfoldSettings.UserMode.TemporaryObject = false;
                }
                else
                {
                    if (iCurrentObject > -1)
                    {
                        // An existing object gets the angle back in degrees and the new direction,
                        // then it and its family are updated.
                        ProcSurfaceObject procSurfObjectToUpdate = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject];

                        procSurfObjectToUpdate.Angle = (_angle_rad * 180.0d) / Math.PI;
                        procSurfObjectToUpdate.Direction = _extrude_dir;

                        // For a folding object the next entry gets a copy of the same direction,
                        // and the parent's contours are rebuilt and queued for refresh and
                        // drawing.
                        if (procSurfObjectToUpdate.FoldingObject)
                        {
                            ProcSurfaceObjectList.ProcSurfObj[iCurrentObject + 1].Direction = _extrude_dir.Clone() as Vector3D;
                            ProcSurfaceObjectList.ProcSurfObj[_iParentIndex].CreateContours(); // the segment before the fold ends at its new start
                            ProcSurfaceObjectList.AddToRefreshList(ProcSurfaceObjectList.ProcSurfObj[_iParentIndex].ObjectName);
                            ProcSurfaceObjectList.AddToDrawingList(ProcSurfaceObjectList.ProcSurfObj[_iParentIndex].ObjectName);
                        }

                        ProcSurfaceObjectList.UpdateProcSurfObjAndFamily(iCurrentObject);
                    }
                    else
                    {
                        this.addMultipleMesh(0, false, -1.0d);
                    }

                    singleViewportLayout.ResetLayer("measure_layer");

                    iRetVal = 1;
                }

                // Handle layers are reset after both preview and commit; the edited measure is
                // then drawn in edit style, with the profile flag from the design mode.
                singleViewportLayout.ResetLayer("arrows_layer");
                singleViewportLayout.ResetLayer("bounds_layer");

                DrawSpecificMeasure(iCurrentObject, _cota_end_face1, _depth_dir, OverlayTextType.ttEdit0, UnfoldSettings.UserMode.EDesignMode == ModeType.PROFIL_MODE);
            }

            // Runs on every path that reaches the end, including a null extrusion vector.
            singleViewportLayout.ZoomFit();

            return iRetVal;
                             
        }//End SetDim0Angle


        //-------------------------------------------------------
        /// <summary>
        /// Compute Extrude Part For First Object Pull Mode
        /// </summary>
        /// <returns></returns>
        public int ComputeExtrudePartForFirstObject(int iCurrentObject, int iMeasureType, double dValue, 
                                                    out Vector3D vDepthDirectionParent, out Vector3D vDirection, out double dRadAngle)
        {
            // Outputs start empty, so the fewer-than-three-objects returns give null vectors and a
            // zero angle.
            vDepthDirectionParent = null;

            vDirection = null;            
            dRadAngle = 0.0d;

            // Types 8 and 11 work on the first parallel child and the entry after it; every other
            // type uses the two entries right after the current object.
            if (iMeasureType == 8 || iMeasureType == 11) //Angle - LGMAX
            {
                // At least three objects are required, otherwise -1.
                if (ProcSurfaceObjectList.ProcSurfObj.Count() > 2)
                {
                    ProcSurfaceObject procSurfObjectFirst = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject];

                    int iChildIndex = ProcSurfaceObjectList.GetFirstParallelChild(iCurrentObject);
                    ProcSurfaceObject procSurfObjectChildToUpdate = ProcSurfaceObjectList.ProcSurfObj[iChildIndex];

                    ProcSurfaceObject procSurfObjectChildToUpdate_next = ProcSurfaceObjectList.ProcSurfObj[iChildIndex + 1];

                    // Half of the first object's edge, used below as the in-plane axis of the new
                    // depth direction.
                    Vector3D vft_length_axis = new Vector3D(procSurfObjectFirst.OrigEdgeP1, procSurfObjectFirst.OrigEdgeP2);
                    vft_length_axis.Length /= 2.0d;

                    vDepthDirectionParent = procSurfObjectFirst.DepthDirection.Clone() as Vector3D;

                    Plane _sheetFace_parent_plane = new Plane(procSurfObjectFirst.OrigEdgeP1, vDepthDirectionParent);
                    Plane _sheetFace_plane = new Plane(procSurfObjectChildToUpdate.OrigEdgeP1, vDepthDirectionParent);

                    Segment3D _intersection_line_AB = null;

                    planeIntersectionType _planeParentResult = MathUtils.Intersection(_sheetFace_parent_plane, _sheetFace_plane, ref _intersection_line_AB);

                    // Angle correction
                    procSurfObjectFirst.Angle = (procSurfObjectFirst.Angle >= 180.0d) ? 179.0d : procSurfObjectFirst.Angle;

                    // Angles of 180° or more were clamped to 179° just above, so the rotation of π
                    // minus the angle stays positive: 90° gives a quarter turn, 179° about 0.0175
                    // radians.
                    dRadAngle = (procSurfObjectFirst.Angle * Math.PI) / 180.0d;

                    // The rotation axis is the next entry's edge, moved against its depth
                    // direction by the child's bend radius.
                    Vector3D vRot_center = -1.0d * procSurfObjectChildToUpdate_next.DepthDirection;
                    vRot_center.Length = procSurfObjectChildToUpdate.Radius;

                    Rotation _rot = new Rotation(Math.PI - dRadAngle,
                                                 procSurfObjectChildToUpdate_next.OrigEdgeP1 + vRot_center,
                                                 procSurfObjectChildToUpdate_next.OrigEdgeP2 + vRot_center);

                    Point3D ptEdgeA_bis = procSurfObjectChildToUpdate_next.OrigEdgeP1.Clone() as Point3D;
                    Point3D ptEdgeB_bis = procSurfObjectChildToUpdate_next.OrigEdgeP2.Clone() as Point3D;

                    ptEdgeA_bis.TransformBy(_rot);
                    ptEdgeB_bis.TransformBy(_rot);

                    vDirection = procSurfObjectChildToUpdate_next.Direction.Clone() as Vector3D;
                    vDirection.TransformBy(_rot);

                    // The child edge takes the rotated end points in order when the two sheet
                    // planes are parallel, and swapped otherwise.
                    if (_planeParentResult.Equals(planeIntersectionType.Parallel))
                    {
                        procSurfObjectChildToUpdate.OrigEdgeP1 = ptEdgeA_bis;
                        procSurfObjectChildToUpdate.OrigEdgeP2 = ptEdgeB_bis;
                    }
                    else
                    {
                        procSurfObjectChildToUpdate.OrigEdgeP2 = ptEdgeA_bis;
                        procSurfObjectChildToUpdate.OrigEdgeP1 = ptEdgeB_bis;
                    }

                    // The new parent depth is perpendicular to the edge axis and the rotated
                    // direction, scaled to the sheet thickness.
                    vDepthDirectionParent = Vector3D.Cross(vft_length_axis, vDirection);
                    vDepthDirectionParent.Length = procSurfObjectFirst.SheetThickness;


                    Vector3D _depth_dir = vDepthDirectionParent.Clone() as Vector3D;

                    if (_planeParentResult.Equals(planeIntersectionType.Intersecting))
                    {
                        _depth_dir.Negate();
                    }

                    procSurfObjectFirst.Angle = (dRadAngle * 180.0d) / Math.PI;                    
                    procSurfObjectFirst.Direction = vDirection;

                    procSurfObjectChildToUpdate.UpdateAngle();

                    Point3D ptCurrentEpure, ptChildEpure;

                    // GetChildEpure also rewrites iChildIndex, so the Cota_startFace update below
                    // uses the index it returns.
                    Point3D ptChildEpure_END = MathUtils.GetChildEpure(iCurrentObject, iMeasureType, out ptCurrentEpure, out ptChildEpure, out iChildIndex);

                    if (ptChildEpure_END != null && ptCurrentEpure != null)
                    {
                        // Length is the typed value less the distance between the two epure
                        // points, kept positive: 50 and 12 give 38, 10 and 12 give 2.
                        double _dOffsetDist = ptCurrentEpure.DistanceTo(ptChildEpure_END);
                        vDirection.Length = Math.Abs(dValue - _dOffsetDist);
                    }
                    else
                    {
                        vDirection.Length = Math.Abs(dValue);                        
                    }


                    if (iChildIndex > -1)
                    {
                        ProcSurfaceObjectList.ProcSurfObj[iChildIndex].Cota_startFace = 5;
                    }
                   
                    procSurfObjectFirst.DepthDirection = vDepthDirectionParent.Clone() as Vector3D;
                }
                else
                {
                    return -1;
                }

            }
            else //ANYTHING else
            {
                // Entries +1 and +2 are read, so at least three objects are required here too.
                if (ProcSurfaceObjectList.ProcSurfObj.Count() > 2)
                {
                    ProcSurfaceObject procSurfObjectFirst = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject];

                    ProcSurfaceObject procSurfObjectChildToUpdate = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject + 1];
                    ProcSurfaceObject procSurfObjectChildToUpdate_next = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject + 2];

                    // Half of the first object's edge; its new end points are placed this far on
                    // either side of a computed midpoint, which keeps the edge length.
                    Vector3D vft_length_axis = new Vector3D(procSurfObjectFirst.OrigEdgeP1, procSurfObjectFirst.OrigEdgeP2);
                    vft_length_axis.Length /= 2.0d;

                    vDepthDirectionParent = procSurfObjectFirst.DepthDirection.Clone() as Vector3D;

                    Plane _sheetFace_parent_plane = new Plane(procSurfObjectFirst.OrigEdgeP1, vDepthDirectionParent);
                    Plane _sheetFace_plane = new Plane(procSurfObjectChildToUpdate.OrigEdgeP1, vDepthDirectionParent);

                    Segment3D _intersection_line_AB = null;

                    planeIntersectionType _planeParentResult = MathUtils.Intersection(_sheetFace_parent_plane, _sheetFace_plane, ref _intersection_line_AB);

                    //Angle correction
                    procSurfObjectFirst.Angle = (procSurfObjectFirst.Angle >= 180.0d) ? 179.0d : procSurfObjectFirst.Angle;
                    
                    dRadAngle = (procSurfObjectFirst.Angle * Math.PI) / 180.0d;

                    Vector3D vRot_center = -1.0d * procSurfObjectChildToUpdate_next.DepthDirection;
                    vRot_center.Length = procSurfObjectChildToUpdate.Radius;

                    // Same rotation as the other branch: the next entry's edge is turned by π
                    // minus the clamped angle about an axis offset by the bend radius.
                    Rotation _rot = new Rotation(Math.PI - dRadAngle,
                                                 procSurfObjectChildToUpdate_next.OrigEdgeP1 + vRot_center,
                                                 procSurfObjectChildToUpdate_next.OrigEdgeP2 + vRot_center);

                    Point3D ptEdgeA_bis = procSurfObjectChildToUpdate_next.OrigEdgeP1.Clone() as Point3D;
                    Point3D ptEdgeB_bis = procSurfObjectChildToUpdate_next.OrigEdgeP2.Clone() as Point3D;

                    ptEdgeA_bis.TransformBy(_rot);
                    ptEdgeB_bis.TransformBy(_rot);

                    vDirection = procSurfObjectChildToUpdate_next.Direction.Clone() as Vector3D;
                    vDirection.TransformBy(_rot);

                    vDepthDirectionParent = Vector3D.Cross(vft_length_axis, vDirection);
                    vDepthDirectionParent.Length = procSurfObjectFirst.SheetThickness;


                    Vector3D _depth_dir = vDepthDirectionParent.Clone() as Vector3D;

                    if (_planeParentResult.Equals(planeIntersectionType.Intersecting))
                    {
                        _depth_dir.Negate();
                    }

                    Point3D ptOuter_Epure;
                    Vector3D vInner_Epure;

                    // For these measure types the epure offset is taken off or added to the
                    // length; the other types keep the typed length.
                    bool bInnerFace = (iMeasureType == 8 || iMeasureType == 9 || iMeasureType == 10 || //Angle - ExtA - ExtC
                                        iMeasureType == 12 || iMeasureType == 14 || iMeasureType == 17 || iMeasureType == 19); //AivExtA - AisInt - ExtB - ExtA
                                        //1508 modification de la distance lorsque le décalage se fait sur les faces r avec les cotes 8 (Angle) 9 (ExtA) 10 (ExtC) mais pas 13 (IntC),
                    ///////////////// l'ajout de 12 (AivExtA) et 19 (ExtA) se fait en plus, car ils sont suivi de cotes faces extrados.
                    
                    Segment3D _edge = new Segment3D(ptEdgeA_bis, ptEdgeB_bis);

                    // Unlike the 8 and 11 branch, the typed value is used without Math.Abs.
                    vDirection.Length = dValue;

                    if (bInnerFace)
                    {
                        Point3D ptChildEpure_EXTERIOR = MathUtils.ComputeEpureEXT(_edge, dRadAngle, procSurfObjectChildToUpdate.Radius, _depth_dir, out ptOuter_Epure, out vInner_Epure);
                        Point3D ptChildEpure_INTERIOR = MathUtils.ComputeEpureINT(_edge, dRadAngle, procSurfObjectChildToUpdate.Radius, _depth_dir, out ptOuter_Epure, out vInner_Epure);

                        // The interior epure point is projected onto the plane through the
                        // exterior point with the depth normal; the offset is the in-plane
                        // distance between the two.
                        Plane _pEpureFinal = new Plane(ptChildEpure_EXTERIOR, _depth_dir);

                        Point2D _finalP2D = _pEpureFinal.Project(ptChildEpure_INTERIOR);
                        Point3D _finalP3D = _pEpureFinal.PointAt(_finalP2D);

                        double _dOffsetDist = ptChildEpure_EXTERIOR.DistanceTo(_finalP3D);
                                       
                        // Parallel planes: a value shorter than the offset returns -1, after the
                        // first object's angle has already been clamped. Otherwise, e.g., 40 with
                        // an offset of 3 gives 37, and the first edge is centred on the projected
                        // point minus the direction and the parent depth.
                        if (_planeParentResult == planeIntersectionType.Parallel)                                   
                        {
                            if (_dOffsetDist > vDirection.Length)
                            {
                                return -1;
                            }

                            vDirection.Length -= _dOffsetDist;

                            procSurfObjectFirst.OrigEdgeP2 = _finalP3D - vDirection + vft_length_axis - vDepthDirectionParent;
                            procSurfObjectFirst.OrigEdgeP1 = _finalP3D - vDirection - vft_length_axis - vDepthDirectionParent;
                            
                            procSurfObjectChildToUpdate.OrigEdgeP1 = ptEdgeA_bis;
                            procSurfObjectChildToUpdate.OrigEdgeP2 = ptEdgeB_bis;
                        }
                        else
                        {
                            // Intersecting planes add the offset instead (40 and 3 give 43),
                            // centre the first edge on the exterior epure point minus the
                            // direction, and swap the child edge ends.
                            vDirection.Length += _dOffsetDist;

                            procSurfObjectFirst.OrigEdgeP2 = ptChildEpure_EXTERIOR - vDirection + vft_length_axis;
                            procSurfObjectFirst.OrigEdgeP1 = ptChildEpure_EXTERIOR - vDirection - vft_length_axis;

                            procSurfObjectChildToUpdate.OrigEdgeP2 = ptEdgeA_bis;
                            procSurfObjectChildToUpdate.OrigEdgeP1 = ptEdgeB_bis;
                        }

                    }
                    else // FACE HEDRE
                    {
                        // Outer face: same epure points and the same too-short check, but the
                        // typed length is not changed by the offset.
                        Point3D ptChildEpure_EXTERIOR = MathUtils.ComputeEpureEXT(_edge, dRadAngle, procSurfObjectChildToUpdate.Radius, _depth_dir, out ptOuter_Epure, out vInner_Epure);
                        Point3D ptChildEpure_INTERIOR = MathUtils.ComputeEpureINT(_edge, dRadAngle, procSurfObjectChildToUpdate.Radius, _depth_dir, out ptOuter_Epure, out vInner_Epure);

                        Plane _pEpureFinal = new Plane(ptChildEpure_EXTERIOR, _depth_dir);

                        Point2D _finalP2D = _pEpureFinal.Project(ptChildEpure_INTERIOR);
                        Point3D _finalP3D = _pEpureFinal.PointAt(_finalP2D);

                        double _dOffsetDist = ptChildEpure_EXTERIOR.DistanceTo(_finalP3D);

                        if (_planeParentResult == planeIntersectionType.Parallel)                                   
                        {
                            if (_dOffsetDist > vDirection.Length)
                            {
                                return -1;
                            }
                            
                            procSurfObjectFirst.OrigEdgeP2 = _finalP3D - vDirection + vft_length_axis - vDepthDirectionParent;
                            procSurfObjectFirst.OrigEdgeP1 = _finalP3D - vDirection - vft_length_axis - vDepthDirectionParent;
                            
                            procSurfObjectChildToUpdate.OrigEdgeP1 = ptEdgeA_bis;
                            procSurfObjectChildToUpdate.OrigEdgeP2 = ptEdgeB_bis;
                        }
                        else
                        {
                            procSurfObjectFirst.OrigEdgeP2 = ptChildEpure_EXTERIOR - vDirection + vft_length_axis;
                            procSurfObjectFirst.OrigEdgeP1 = ptChildEpure_EXTERIOR - vDirection - vft_length_axis;

                            procSurfObjectChildToUpdate.OrigEdgeP2 = ptEdgeA_bis;
                            procSurfObjectChildToUpdate.OrigEdgeP1 = ptEdgeB_bis;
                        }
                    }
                  
                    // The new parent depth is stored on the first object only after its edge has
                    // been placed.
                    procSurfObjectFirst.DepthDirection = vDepthDirectionParent.Clone() as Vector3D; 

                }
                else
                {
                    return -1;
                }
                
            }//End else

            // 0 means the first object and its child were updated; -1 means too few objects or a
            // length shorter than the epure offset.
            return 0;
        }


    }//End class PullMode
    //#############################################

}
