/*
 * Provides an interactive face-picking mode for a DesignViewport and the static helpers that build
 * the viewport toolbars and view cube. While no face is locked, MouseMove finds the surface under
 * the cursor, records its block name and surface, and UpdatePoints rebuilds the boundary point
 * list, the marker spheres and two reference arrows on "edit_layer". A left click in MouseDown
 * locks the selection and passes the block name, click location and point list to the observer as
 * "HOLE_FACE_SELECTED". FlipPoints swaps to the opposite face of the same block, and Reset or
 * Dispose remove the editing layer. InteractionsWithGUI keeps the last design or selection control
 * in static fields so toolbar click handlers can reach it.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ProfirstDataBaseManager;
using UnfoldFileFormat;
using UnfoldSettings;
using System.Collections.Generic;
using devDept.Graphics;
using ColorTranslator = System.Drawing.ColorTranslator;

namespace ZenriVo
{
    /// <summary>
    /// Holds the hover, lock and marker state for one viewport. Create it once per viewport and
    /// call Dispose to restore the by-parent colour method that the constructor replaces.
    /// </summary>
    public class HoleFaceSelectionMode
    {
        /// <summary>
        /// Viewport that receives every marker, arrow and layer change made by this mode.
        /// </summary>
        private DesignViewport singleViewportLayout;
        /// <summary>
        /// Surface whose outer boundary supplies the points. FlipPoints can replace it with the
        /// opposite face of the same block.
        /// </summary>
        private devDept.Eyeshot.Entities.Surface _SelectedSurface;
        /// <summary>
        /// Start points of the outer boundary curves, in curve order. The list is rebuilt in place,
        /// so anyone holding the reference sent by LaunchAddHoles sees later rebuilds.
        /// </summary>
        private IList<EditablePoint> points;
        /// <summary>
        /// Index into points of the reference vertex, drawn blue and used as the base of both
        /// arrows. It starts at 0, and Reset sets it back to 0.
        /// </summary>
        private int iRefPoint;
        /// <summary>
        /// Locks the hovered face once set by a left click, so MouseMove stops changing the
        /// selection.
        /// </summary>
        private bool _bObjectSelected;
        private bool _bPointSelected;
        /// <summary>
        /// Name of the block that owns the hovered surface. It is null when the cursor is not over
        /// a block item, which makes MouseDown ignore the click.
        /// </summary>
        private string _LastProcSurfObj;
        private devDept.Eyeshot.Entities.Entity _lastEntityColorChanged;
        /// <summary>
        /// Semi-transparent green (alpha 128 of 255) used for the selected face and for every
        /// non-reference marker sphere.
        /// </summary>
        private System.Drawing.Color _selectionColor;
        /// <summary>
        /// Receiver of the "HOLE_FACE_SELECTED" message. It may be null, in which case clicks only
        /// lock the selection.
        /// </summary>
        private IModeTaskObserver _HoleModeObserver;

        /// <summary>
        /// Adds "edit_layer" only if absent, so a second instance on the same viewport does not add
        /// it twice. It also switches the display to by-layer colouring in light cyan, which
        /// Dispose later reverts.
        /// </summary>
        public HoleFaceSelectionMode(DesignViewport viewport, IModeTaskObserver HoleModeObserver)
        {
            singleViewportLayout = viewport;

            _HoleModeObserver = HoleModeObserver;            
            
            if (!singleViewportLayout.Layers.Contains("edit_layer"))
            {
                singleViewportLayout.Layers.Add("edit_layer");
            }

            Display.InitColorMethod(devDept.Eyeshot.Entities.colorMethodType.byLayer, System.Drawing.Color.LightCyan);            

            points = new List<EditablePoint>();

            
            iRefPoint = 0;
            
            _bObjectSelected = false;
            _bPointSelected = false;            
            _LastProcSurfObj = null;
            _lastEntityColorChanged = null;
            _SelectedSurface = null;

            _selectionColor = System.Drawing.Color.FromArgb(128, 0, 255, 0);
        }

        /// <summary>
        /// Removes the layer and switches colouring back to by-parent before Reset runs. Because
        /// Reset also tries to remove the layer, the Contains check there keeps the second removal
        /// harmless.
        /// </summary>
        public void Dispose()
        {
            if (singleViewportLayout.Layers.Contains("edit_layer"))
            {
                singleViewportLayout.Layers.Remove("edit_layer");
            }

            Display.InitColorMethod(devDept.Eyeshot.Entities.colorMethodType.byParent, System.Drawing.Color.LightCyan);

            Reset();
        }
        /// <summary>
        /// Clears the lock so hovering can select again, restores light cyan on the last recoloured
        /// entity, and points the reference back to index 0. The points list and the stored surface
        /// are not cleared.
        /// </summary>
        public void Reset()
        {
            if (singleViewportLayout.Layers.Contains("edit_layer"))
            {
                singleViewportLayout.Layers.Remove("edit_layer");
            }

            // Only one flag is cleared per call. When _bPointSelected is true, _bObjectSelected
            // stays as it was.
            if (_bPointSelected == true)
            {
                _bPointSelected = false;
            }
            else if (_bObjectSelected == true)
            {
                _bObjectSelected = false;
            }

            if (_lastEntityColorChanged != null)
            {
                _lastEntityColorChanged.Color = System.Drawing.Color.LightCyan;
            }

            iRefPoint = 0;
            
            singleViewportLayout.Invalidate();
        }
        /// <summary>
        /// Rebuilds the point list from the selected surface's outer boundary, then draws spheres
        /// and arrows. A null surface, for example when the hovered item is not a Surface, leaves
        /// the list empty and draws nothing new.
        /// </summary>
        private void UpdatePoints()
        {
            points.Clear();

            if (this._SelectedSurface != null)
            {

                devDept.Eyeshot.Entities.CompositeCurve extBoundary;
                List<devDept.Eyeshot.Entities.CompositeCurve> holes;

                // Splits the surface edges into the outer boundary and inner hole loops. Only the
                // outer boundary is used below, so holes are ignored.
                CustomEntity.DispatchInteriorExteriorEdges(this._SelectedSurface, out extBoundary, out holes, 0.0);                                
                
                if (extBoundary != null)
                {
                    foreach (var sc in extBoundary.CurveList)
                    {
                        // Each curve contributes its start point, cloned so later edits to a point
                        // cannot move the surface geometry. For a closed loop of four segments
                        // this gives the four corners once each.
                        points.Add(new EditablePoint(this._LastProcSurfObj, sc.StartPoint.Clone() as Point3D, -1));
                    }
                    // DrawPoints must run first because it recreates "edit_layer".
                    // UpdateRefVectors then adds its arrows to the fresh layer.
                    DrawPoints();
                    UpdateRefVectors();
                }                                
            }
                                            
        }


        /// <summary>
        /// Looks for a surface in the same block whose normal at parameter (0,0) is the negation of
        /// the current one within UserMode._dTolerance, then rebuilds the markers for it. If no
        /// such surface is found, the current one is kept and its markers are simply redrawn.
        /// </summary>
        public void FlipPoints()
        {            
            if (_lastEntityColorChanged != null)
            { 
                _lastEntityColorChanged.Color = System.Drawing.Color.LightCyan; 
            }

            if (this._SelectedSurface != null)
            {
                if (singleViewportLayout.Blocks.Contains(_LastProcSurfObj))
                {
                    var normal_to_match = _SelectedSurface.Normal(0.0, 0.0);
                    var tol = UserMode._dTolerance;

                    foreach (var ent in singleViewportLayout.Blocks[_LastProcSurfObj].Entities)
                    {
                        var e = ent as devDept.Eyeshot.Entities.Surface;
                        if (e != null)
                        {
                            var normal_to_check = e.Normal(0.0, 0.0);                            
                            // Comparing against the negated normal accepts only anti-parallel
                            // faces. For example (0,0,1) against a face with (0,0,-1) gives
                            // distance 0, while a side face with (1,0,0) gives about 1.41 and is
                            // skipped.
                            if (CustomLib3D.DistanceTo(normal_to_match, -1.0 * normal_to_check) < tol)
                            {
                                this._SelectedSurface = e;
                                break;  // Found "opposite" surface, stop the loop
                            }                            
                        }                       
                    }
                }

                UpdatePoints();                
            }            
        }

        /// <summary>
        /// Highlights the selected face and places one zoom-invariant sphere per boundary point on
        /// a newly created "edit_layer".
        /// </summary>
        private void DrawPoints()
        {            
            Display.SetColor(_SelectedSurface, _LastProcSurfObj, _selectionColor, true);

            if (singleViewportLayout.Layers.Contains("edit_layer"))
            {
                singleViewportLayout.Layers.Remove("edit_layer");                
            }
            // Removing the layer and adding it again before drawing resets the layer for this
            // pass.
            singleViewportLayout.Layers.Add("edit_layer");

            // Create spheres
            for (int i = 0; i < points.Count(); i++)
            {

                System.Drawing.Color drawColor;
                    
                // Radius 7 with 16 slices and 16 stacks, built at the origin and then moved to the
                // point.
                var mesh = devDept.Eyeshot.Entities.Mesh.CreateSphere(7.0, 16, 16);
                mesh.Translate(new Vector3D(new Point3D(0, 0, 0), points[i].Point));

                if (i == iRefPoint)
                {                    
                    drawColor = System.Drawing.Color.Blue;
                }
                else
                {                    
                    drawColor = _selectionColor;
                }                

                // Storing the list index on the mesh lets a picked sphere be mapped back to its
                // entry in points.
                mesh.EntityData = i;
                
                ZoomInvariantMesh zm = new ZoomInvariantMesh(mesh);
                zm.vp = this.singleViewportLayout;
                singleViewportLayout.Entities.Add(zm, "edit_layer", drawColor);
            }
            //-------------

            singleViewportLayout.Invalidate();
        }

        /// <summary>
        /// Hover handler. It ignores positions over the viewport toolbar and, while the face is not
        /// locked, re-picks the item under the cursor on every move. It always returns 0.
        /// </summary>
        public int MouseMove(MouseEventArgs e)
        {
            int iRet = 0; //wird aktuell nicht verwendet
            System.Drawing.Point pointRet = new System.Drawing.Point { X = 0, Y = 0 };
            string sRet = "";

            if ((e != null) && (singleViewportLayout.ActiveViewport.ToolBar.Contains(e.Location) == false))
            {                
                if (e != null)
                {
                    if (_bObjectSelected == false)
                    {
                        // Cleared before the pick, so moving onto empty space leaves no block name
                        // and a following click does nothing.
                        _LastProcSurfObj = null;
                        pointRet = e.Location;                        
                                                                        
                        devDept.Eyeshot.Environment.SelectedItem selectedItem = ObjectSelection.GetItemUnderMouseCursor(this.singleViewportLayout, pointRet, true);

                        if ((selectedItem != null) && (selectedItem.Item != null) && (selectedItem.Parents != null) && (selectedItem.Parents.Count > 0))
                        {
                            // The block name of the outermost parent identifies the selection. An
                            // item with no parents, or with an empty block name, is treated as
                            // nothing hovered.
                            sRet = selectedItem.Parents.First().BlockName;

                            if (string.IsNullOrEmpty(sRet) == false)
                            {
                                _SelectedSurface = selectedItem.Item as devDept.Eyeshot.Entities.Surface;
                                _LastProcSurfObj = sRet;

                                UpdatePoints();
                            }
                        }
                    }                    
                }                
            }

            return (iRet);
        }

        /// <summary>
        /// Only the left button acts, and only while a block is hovered or already locked.
        /// bMultipleSelection is not read.
        /// </summary>
        public int MouseDown(MouseEventArgs e, bool bMultipleSelection)
        {
            int iRet = 0; //wird aktuell nicht verwendet

            if (e.Button == MouseButtons.Left)
            {
                if ((_LastProcSurfObj != null))                
                {
                    if (_bObjectSelected == false)
                    {
                        _bObjectSelected = true;
                    }

                    if (_lastEntityColorChanged != null)
                    {
                        _lastEntityColorChanged.Color = System.Drawing.Color.LightCyan;
                    }

                    // The observer is notified on every qualifying left click, including clicks
                    // after the face is already locked.
                    LaunchAddHoles(e.Location);
                }
            }
            return (iRet);
        }

        /// <summary>
        /// Packs the block name, screen location and live points list into an object array in that
        /// order. The receiver must read the entries by these positions.
        /// </summary>
        public void LaunchAddHoles(System.Drawing.Point CurrentLocation)
        {
            if (_HoleModeObserver != null)
            {
                object[] paramsa = new object[3];

                paramsa[0] = _LastProcSurfObj;
                paramsa[1] = CurrentLocation;
                paramsa[2] = points;

                _HoleModeObserver.SendMessage("HOLE_FACE_SELECTED", paramsa);
            }
        }

        /// <summary>
        /// Draws two unit arrows at the reference point. The red arrow follows the block's P1 to P2
        /// direction, and the blue arrow is perpendicular to it within the face. Both are derived
        /// from the boundary point farthest from the reference.
        /// </summary>
        private void UpdateRefVectors()
        {
            if (_LastProcSurfObj != null)
            {                
                string block_name = this._LastProcSurfObj;

                // P1 and P2 define the long axis of the block. The depth direction is used only
                // when a fallback cross product is needed.
                var cuttingPlaneOrigin = ProcSurfaceObjectList.getProcSurfObjP1(block_name);
                var cuttingPlaneEnd = ProcSurfaceObjectList.getProcSurfObjP2(block_name);
                var cut_direction = ProcSurfaceObjectList.getProcSurfObjDepthDirection(block_name);

                var pRef = this.points[iRefPoint].Point.Clone() as Point3D;
                // Picks the boundary point farthest from the reference. With corners (0,0,0),
                // (30,0,0), (30,40,0) and (0,40,0) and reference index 0, that is (30,40,0).
                var remoteIlluminationPoint = this.points.OrderByDescending(x => x.Point.DistanceTo(pRef)).FirstOrDefault();
                if (remoteIlluminationPoint != null)
                {
                    var r_point = remoteIlluminationPoint.Point.Clone() as Point3D;
                    
                    //geht to intersection point
                    var longVect = new Vector3D(cuttingPlaneOrigin, cuttingPlaneEnd);
                    // creating a line for intersection
                    var lin1 = new Segment3D(r_point + 1000.0 * longVect, r_point - 100.0 * longVect);
                    // Both segments run 1000 axis lengths one way and 100 the other, so the
                    // projections below land well inside them for points on the same part.
                    var lin2 = new Segment3D(pRef + 1000.0 * longVect, pRef - 100.0 * longVect);

                    // intersecting the line
                    var px = pRef.ProjectTo(lin1);
                    // px is the reference projected onto the axis line through the far point, and
                    // py is the far point projected onto the axis line through the reference. With
                    // axis (1,0,0) and the example points, px=(0,40,0) and py=(30,0,0).
                    var py = r_point.ProjectTo(lin2);

                    double intersection_distance; //distance between PX and pRef
                    //-----                                       
                    Vector3D from_pickpoint_to_intersection_direction_unit_vector;
                    // The distance from the far point to px is the along-axis separation. It is
                    // snapped to an integer when within tolerance, so 39.99999 becomes 40.
                    intersection_distance = r_point.DistanceTo(px);
                    if (Math.Abs(Math.Round(intersection_distance) - intersection_distance) < UserMode._dTolerance)
                    {
                        intersection_distance = Math.Round(intersection_distance);
                    }
                    // From py to the far point is the part of the offset that is across the axis,
                    // (0,40,0) in the example.
                    from_pickpoint_to_intersection_direction_unit_vector = new Vector3D(py, r_point);

                    // When the far point lies straight along the axis from the reference, the
                    // across part is zero. A perpendicular is then built from the offset and the
                    // depth direction.
                    if (from_pickpoint_to_intersection_direction_unit_vector.IsZero && intersection_distance > 0.0)
                    {
                        // If we don't have a valid 'from_pickpoint_to_intersection_direction_unit_vector' then use the cross product
                        from_pickpoint_to_intersection_direction_unit_vector = Vector3D.Cross(new Vector3D(r_point, pRef), cut_direction);
                    }

                    // Setting the length to 12 fixes the scale, and the later normalisation
                    // reduces it to 1 anyway.
                    from_pickpoint_to_intersection_direction_unit_vector.Length = 12.0;
                    //-----

                    //---
                    Vector3D cut_direction_unit_vector;
                    // Distance from the far point to py is the across-axis separation, snapped to
                    // an integer the same way.
                    intersection_distance = r_point.DistanceTo(py);
                    if (Math.Abs(Math.Round(intersection_distance) - intersection_distance) < UserMode._dTolerance)
                    {
                        intersection_distance = Math.Round(intersection_distance);
                    }
                    // From px to the far point is the along-axis part of the offset, (30,0,0) in
                    // the example.
                    cut_direction_unit_vector = new Vector3D(px, r_point);
                    // When the two points differ only across the axis, the along-axis part is
                    // zero. The fallback uses the cross product in the reverse operand order of
                    // the one above.
                    if (cut_direction_unit_vector.IsZero && intersection_distance > 0.0)
                    {
                        // If we don't have a valid 'cut_direction_unit_vector' create one using the cross product
                        cut_direction_unit_vector = Vector3D.Cross(cut_direction, new Vector3D(r_point, pRef));
                    }

                    cut_direction_unit_vector.Length = 12.0;
                    //----

                    Vector3D tmp1 = (cut_direction_unit_vector.Clone() as Vector3D);
                    Vector3D tmp2 = (from_pickpoint_to_intersection_direction_unit_vector.Clone() as Vector3D);
                    // The arrows are built from normalised copies, so both have unit direction
                    // whatever the fallbacks produced.
                    tmp1.Normalize();
                    tmp2.Normalize();
                    Vector3D vn = Vector3D.Cross(tmp1, tmp2);

                    // The sign of the two arrows' cross product relative to the camera vector
                    // tells whether red-then-blue turns counter-clockwise as seen by the viewer.
                    double dot_product = Vector3D.Dot(vn, singleViewportLayout.ActiveViewport.Camera.Location - singleViewportLayout.ActiveViewport.Camera.Target);
                    // Swapping the directions when the pair faces away keeps the same on-screen
                    // handedness of red and blue from any camera side.
                    if (dot_product < 0.0)
                    {                        
                        var swap_vector = tmp2;
                        tmp2 = tmp1;
                        tmp1 = swap_vector;
                    }

                    devDept.Eyeshot.Entities.Mesh arrow1 = devDept.Eyeshot.Entities.Mesh.CreateArrow(pRef, tmp1);
                    // Red arrow from the reference point along tmp1, added after DrawPoints so it
                    // stays on the current editing layer.
                    this.singleViewportLayout.Entities.Add(arrow1, "edit_layer", System.Drawing.Color.Red);

                    devDept.Eyeshot.Entities.Mesh arrow2 = devDept.Eyeshot.Entities.Mesh.CreateArrow(pRef, tmp2);
                    this.singleViewportLayout.Entities.Add(arrow2, "edit_layer", System.Drawing.Color.Blue);
                }                
            }
        }        
    }
    /// <summary>
    /// Static GUI helpers. The two fields hold the control last passed to the matching
    /// CreateToolBar overload, and the button handlers are bound to those instances.
    /// </summary>
    public static class InteractionsWithGUI
    {
        public static UCFDesign _UCFDesign;
        public static UCFObjectSelection _UCFobjectionSelection;                

        #region Event handling: Toolbar buttons

        // ******************************************************************************************
        // * Function    : Exit
        // * Description : closes the application after releasing the resources
        // ******************************************************************************************

        public static void Exit(object sender1, object sender2, object sender3)
        {
            // Each non-null sender gets the translator's exit notification. Null senders are
            // skipped, so callers may pass fewer than three.
            if (sender1 != null) devDept.Eyeshot.Translators.ReadAutodesk.OnApplicationExit(sender1, null);
            if (sender2 != null) devDept.Eyeshot.Translators.ReadAutodesk.OnApplicationExit(sender2, null);
            if (sender3 != null) devDept.Eyeshot.Translators.ReadAutodesk.OnApplicationExit(sender3, null);

            // Resources are released before Environment.Exit, because the exit terminates the
            // process and no code after it runs.
            UnfoldFileProcessing.UnfoldFileProcessingClass.ReleaseResources();

            Environment.Exit(0);
        }


        #endregion Event handling: Toolbar buttons
        /// <summary>
        /// Returns null when UCFD is null. Otherwise it builds a top-centre toolbar of nine
        /// buttons: previous and next view, zoom window, zoom, pan, rotate, align to face, zoom fit
        /// and display mode.
        /// </summary>
        public static devDept.Eyeshot.ToolBar CreateToolBar(UCFDesign UCFD)
        {
            devDept.Eyeshot.ToolBar toolBar = null;

            if (UCFD != null)
            {
                // Stored before the handlers are attached. Calling this overload again replaces
                // the stored design control.
                _UCFDesign = UCFD;

                Bitmap imagePreV = RalnefenUnfoldResources.ApplicationResources.PreviousViewButtonImage;
                devDept.Eyeshot.ToolBarButton PreVButton = new devDept.Eyeshot.ToolBarButton(imagePreV, "PreviousViewButton", RalnefenUnfoldResources.LocalizationResources.PreviousViewTooltip, devDept.Eyeshot.ToolBarButton.styleType.PushButton);
                // Custom push buttons need explicit click wiring. The built-in zoom, pan and
                // rotate buttons only get localised tooltips.
                PreVButton.Click += new devDept.Eyeshot.ToolBarButton.ClickEventHandler(_UCFDesign.PreviousViewToolbarButtonClick);
                Bitmap imageNextV = RalnefenUnfoldResources.ApplicationResources.NextViewButtonImage;
                devDept.Eyeshot.ToolBarButton NextVButton = new devDept.Eyeshot.ToolBarButton(imageNextV, "NextViewButton", RalnefenUnfoldResources.LocalizationResources.NextViewTooltip, devDept.Eyeshot.ToolBarButton.styleType.PushButton);
                NextVButton.Click += new devDept.Eyeshot.ToolBarButton.ClickEventHandler(_UCFDesign.NextViewToolbarButtonClick);

                devDept.Eyeshot.ZoomWindowToolBarButton ZoomB = new devDept.Eyeshot.ZoomWindowToolBarButton();
                ZoomB.ToolTipText = RalnefenUnfoldResources.LocalizationResources.ZoomWindowToolTip;

                devDept.Eyeshot.ZoomToolBarButton Zoom = new devDept.Eyeshot.ZoomToolBarButton();
                Zoom.ToolTipText = RalnefenUnfoldResources.LocalizationResources.ZoomToolTip;

                devDept.Eyeshot.PanToolBarButton Pan = new devDept.Eyeshot.PanToolBarButton();
                Pan.ToolTipText = RalnefenUnfoldResources.LocalizationResources.PanToolTip;

                devDept.Eyeshot.RotateToolBarButton Rotate = new devDept.Eyeshot.RotateToolBarButton();
                Rotate.ToolTipText = RalnefenUnfoldResources.LocalizationResources.RotateToolTip;

                Bitmap imageAlign = RalnefenUnfoldResources.ApplicationResources.AlignToFaceButtonImage;
                devDept.Eyeshot.ToolBarButton AlignToFace = new devDept.Eyeshot.ToolBarButton(imageAlign, "AlignToFaceButton", RalnefenUnfoldResources.LocalizationResources.AlignToFaceTooltip, devDept.Eyeshot.ToolBarButton.styleType.PushButton);
                AlignToFace.Click += new devDept.Eyeshot.ToolBarButton.ClickEventHandler(_UCFDesign.AlignToFaceToolbarButtonClick);

                devDept.Eyeshot.ZoomFitToolBarButton ZoomFit = new devDept.Eyeshot.ZoomFitToolBarButton();
                ZoomFit.ToolTipText = RalnefenUnfoldResources.LocalizationResources.ZoomFitToolTip;

                Bitmap imageDyM = RalnefenUnfoldResources.ApplicationResources.displaymode;
                devDept.Eyeshot.ToolBarButton DisplayModeButton = new devDept.Eyeshot.ToolBarButton(imageDyM, "DisplayModeButton", RalnefenUnfoldResources.LocalizationResources.DisplayModeTooltip, devDept.Eyeshot.ToolBarButton.styleType.PushButton);
                DisplayModeButton.Click += new devDept.Eyeshot.ToolBarButton.ClickEventHandler(_UCFDesign.DisplayModeToolbarButtonClick);

                // The array order sets the left-to-right button order on the toolbar.
                devDept.Eyeshot.ToolBarButton[] list = new devDept.Eyeshot.ToolBarButton[] { PreVButton, NextVButton, ZoomB, Zoom, Pan, Rotate, AlignToFace, ZoomFit, DisplayModeButton };
                toolBar = new devDept.Eyeshot.ToolBar(devDept.Eyeshot.ToolBar.positionType.HorizontalTopCenter, true, list);

            }

            return (toolBar);
        }
        
        /// <summary>
        /// Same as the design overload but with seven buttons: no previous or next view buttons,
        /// and the handlers go to the object-selection control.
        /// </summary>
        public static devDept.Eyeshot.ToolBar CreateToolBar(UCFObjectSelection UCFOS)
        {
            devDept.Eyeshot.ToolBar toolBar = null;

            if (UCFOS != null)
            {
                _UCFobjectionSelection = UCFOS;

                devDept.Eyeshot.ZoomWindowToolBarButton ZoomB = new devDept.Eyeshot.ZoomWindowToolBarButton();
                ZoomB.ToolTipText = RalnefenUnfoldResources.LocalizationResources.ZoomWindowToolTip;

                devDept.Eyeshot.ZoomToolBarButton Zoom = new devDept.Eyeshot.ZoomToolBarButton();
                Zoom.ToolTipText = RalnefenUnfoldResources.LocalizationResources.ZoomToolTip;

                devDept.Eyeshot.PanToolBarButton Pan = new devDept.Eyeshot.PanToolBarButton();
                Pan.ToolTipText = RalnefenUnfoldResources.LocalizationResources.PanToolTip;

                devDept.Eyeshot.RotateToolBarButton Rotate = new devDept.Eyeshot.RotateToolBarButton();
                Rotate.ToolTipText = RalnefenUnfoldResources.LocalizationResources.RotateToolTip;

                Bitmap imageAlign = RalnefenUnfoldResources.ApplicationResources.AlignToFaceButtonImage;
                devDept.Eyeshot.ToolBarButton AlignToFace = new devDept.Eyeshot.ToolBarButton(imageAlign, "AlignToFaceButton", RalnefenUnfoldResources.LocalizationResources.AlignToFaceTooltip, devDept.Eyeshot.ToolBarButton.styleType.PushButton);
                AlignToFace.Click += new devDept.Eyeshot.ToolBarButton.ClickEventHandler(_UCFobjectionSelection.AlignToFaceToolbarButtonClick);

                devDept.Eyeshot.ZoomFitToolBarButton ZoomFit = new devDept.Eyeshot.ZoomFitToolBarButton();
                ZoomFit.ToolTipText = RalnefenUnfoldResources.LocalizationResources.ZoomFitToolTip;

                Bitmap imageDyM = RalnefenUnfoldResources.ApplicationResources.displaymode;
                devDept.Eyeshot.ToolBarButton DisplayModeButton = new devDept.Eyeshot.ToolBarButton(imageDyM, "DisplayModeButton", RalnefenUnfoldResources.LocalizationResources.DisplayModeTooltip, devDept.Eyeshot.ToolBarButton.styleType.PushButton);
                DisplayModeButton.Click += new devDept.Eyeshot.ToolBarButton.ClickEventHandler(_UCFobjectionSelection.DisplayModeToolbarButtonClick);

                devDept.Eyeshot.ToolBarButton[] list = new devDept.Eyeshot.ToolBarButton[] { ZoomB, Zoom, Pan, Rotate, AlignToFace, ZoomFit, DisplayModeButton };                
               
                toolBar = new devDept.Eyeshot.ToolBar(devDept.Eyeshot.ToolBar.positionType.HorizontalTopCenter, true, list);
            }

            return (toolBar);
        }

        /// <summary>
        /// Builds a top-right view cube whose six face labels come from the localisation resources,
        /// so they follow the UI language.
        /// </summary>
        public static devDept.Eyeshot.ViewCubeIcon CreateViewCube()
        {
            // View cube
            devDept.Eyeshot.ViewCubeIcon vcb = new devDept.Eyeshot.ViewCubeIcon(devDept.Eyeshot.coordinateSystemPositionType.TopRight)
            {
                //All text elements in the view cube can be set to different content
                TopText = RalnefenUnfoldResources.LocalizationResources.TOP,
                BottomText = RalnefenUnfoldResources.LocalizationResources.BOTTOM,
                LeftText = RalnefenUnfoldResources.LocalizationResources.LEFT,
                RightText = RalnefenUnfoldResources.LocalizationResources.RIGHT,
                FrontText = RalnefenUnfoldResources.LocalizationResources.FRONT,
                BackText = RalnefenUnfoldResources.LocalizationResources.BACK
            };

            return (vcb);
        }
    }
}
