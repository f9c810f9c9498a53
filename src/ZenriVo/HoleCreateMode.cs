/*
 * Runs an interactive session that places holes on one processed surface object shown in an
 * Eyeshot design viewport. The constructor takes the object name, a screen point and a list of
 * candidate reference points, builds a face plane through the first point, draws the points and
 * aims the camera. Mouse moves snap the cursor's projection on that plane to the grid and store it
 * in _pNewPoint; typed offsets instead rebuild _pNewPoint from the reference point along Vref1 and
 * Vref2. SetParameter fills _HoleParameters, which RefreshPreview turns into translucent surfaces
 * and AddHolesToModel turns into contours handed to ProcSurfaceObjectList. Dispose notifies the
 * observer, removes the session's layers and restores the saved camera.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using devDept.Eyeshot.Entities;
using Mesh = devDept.Eyeshot.Entities.Mesh;
using Entity = devDept.Eyeshot.Entities.Entity;
using Layer = devDept.Eyeshot.Layer;
using System.Drawing;
using devDept.Graphics;
using UnfoldFileProcessing;
using UnfoldFileFormat;
using Point3D = devDept.Geometry.Point3D;
using Plane = devDept.Geometry.Plane;
using UnfoldSettings;
using devDept.Eyeshot;
using System.Runtime.Remoting.Contexts;

namespace ZenriVo
{
    /// <summary>
    /// One hole-placement session; _pNewPoint, Vref1 and Vref2 have to be set before any contour or
    /// shape builder runs, because each builder clones these fields.
    /// </summary>
    public class HoleCreateMode
    {
        /// <summary>
        /// Name of the processed surface object; it is the key for every ProcSurfaceObjectList
        /// lookup in this class.
        /// </summary>
        private string _CurrentObject;
        private double _dTolerance = UserMode._dTolerance;

        Point2D _HoleCenterPos = new Point2D(0, 0);

        /// <summary>
        /// Shape, size, position and copy-pattern values keyed by parameter type, written by
        /// SetParameter. The builders unbox entries straight to double or int, so a missing key or
        /// a value boxed as another type throws, and the empty catch blocks in RefreshPreview and
        /// AddHolesToModel absorb it.
        /// </summary>
        Dictionary<HoleParameterType, object> _HoleParameters = new Dictionary<HoleParameterType, object>();

        /// <summary>
        /// Field last set through SetEdit0 or SetEdit1; a repeat call for the same field returns at
        /// once until MouseMove or ResetEditFlags puts it back to None.
        /// </summary>
        EditedParam _CurrEdit;

        private DesignViewport singleViewportLayout;

        /// <summary>
        /// Receives the HOLE_POS_CHANGED and HOLE_CREATE_EXITED messages; it may be null, and every
        /// send checks for that first.
        /// </summary>
        IModeTaskObserver _HoleModeObserver;

        /// <summary>
        /// Offsets of the hole center from the current reference point, dEdit0 along Vref1 and
        /// dEdit1 along Vref2, as UpdatePositionFromBackground combines them.
        /// </summary>
        double dEdit0, dEdit1;

        /// <summary>
        /// Camera saved in InitView before it is reoriented, so Reset can bring the user's view
        /// back.
        /// </summary>
        Camera _OriginalView = null;

        /// <summary>
        /// Candidate reference points on the face; the list is passed by ref to
        /// GetBoundingBoxPoints in the constructor, so the callee may replace it.
        /// </summary>
        List<EditablePoint> points;
        /// <summary>
        /// Index into points of the active reference point; GetNextRefPoint and GetPrevRefPoint
        /// cycle it with wraparound.
        /// </summary>
        int iRefPoint;

        /// <summary>
        /// Proposed hole center in world coordinates; it stays null until the first snapped mouse
        /// move or typed offset, and the guards in UpdateRefVectors and DrawMeasure rely on that.
        /// </summary>
        Point3D _pNewPoint;
        /// <summary>
        /// Last unsnapped cursor hit on the face plane; a new hit closer than the tolerance to it
        /// is ignored by MouseMove.
        /// </summary>
        Point3D _3DLocation;
        /// <summary>
        /// Plane through the active reference point whose normal is that point's object depth
        /// direction; screen positions are projected onto it.
        /// </summary>
        Plane _FacePlane;

        /// <summary>
        /// Outer contour and inner contours loaded from a DXF or DWG file; GetDXFContour reads
        /// both, so the inner list has to be non-null when a DXF or Custom shape is active.
        /// </summary>
        ICurve _HoleExtCurve;
        List<ICurve> _HoleIntCurve;

        /// <summary>
        /// Unit axes of the local frame at the reference point, drawn as red and blue arrows; every
        /// shape, copy pattern and typed offset is laid out in this frame.
        /// </summary>
        Vector3D Vref1;
        Vector3D Vref2;

        /// <summary>
        /// While true, MouseMove leaves the hole position alone so a typed position is not
        /// overwritten by cursor motion.
        /// </summary>
        bool _EditingPosition;

        /// <summary>
        /// Params is read as object name, initial screen point and point list, in that order; a
        /// mistyped entry makes the empty catch keep the earlier default. points[0] is read right
        /// after, so at least one point has to arrive.
        /// </summary>
        public HoleCreateMode(DesignViewport vDesignViewport, object[] Params, IModeTaskObserver HoleModeObserver)
        {
            var pInit = System.Drawing.Point.Empty;
            points = new List<EditablePoint>();
            try
            {
                _CurrentObject = Params[0] as string;
                pInit = (System.Drawing.Point)Params[1];
                points = Params[2] as List<EditablePoint>;
            }
            catch { }

            // Completes the point list from the bounding box of the first point's object; the ref
            // argument lets the callee swap the list itself.
            ProcSurfaceObjectList.GetBoundingBoxPoints(points[0].ProcSurfaceOjectName, points[0].Point, ref points);

            singleViewportLayout = vDesignViewport;

            _HoleModeObserver = HoleModeObserver;

            _3DLocation = new Point3D(0, 0, 0);
            // The face plane starts at the first point, whatever iRefPoint later selects.
            _FacePlane = new Plane(points[0].Point, ProcSurfaceObjectList.getProcSurfObjDepthDirection(points[0].ProcSurfaceOjectName));

            iRefPoint = 0;

            // UpdateRefVectors returns immediately here because _pNewPoint is still null; the axes
            // are first computed when RefreshPreview or AddHolesToModel finds them missing.
            DrawPoints();
            UpdateRefVectors();

            // Leaves an empty preview layer in place so later Entities.Add calls on it have a
            // target.
            ResetLayer("hole_preview_layer");

            _HoleExtCurve = null;
            _HoleIntCurve = null;

            // Runs last so the camera saved in InitView is the user's view before this mode
            // changed anything.
            InitView(pInit);
        }

        /// <summary>
        /// Saves the camera, then aims it at the object's first original edge point. If that point
        /// lies on the face plane, the camera sits at the point minus the depth direction and looks
        /// along it; otherwise the direction is negated, which puts the camera on the other side of
        /// the point.
        /// </summary>
        private void InitView(System.Drawing.Point CurrentLocation)
        {
            singleViewportLayout.SaveView(out _OriginalView);

            if (_CurrentObject != null)
            {
                int iProcSurf = ProcSurfaceObjectList.getProcSurfObjIndex(_CurrentObject);
                if (iProcSurf > -1)
                {
                    var P1 = ProcSurfaceObjectList.ProcSurfObj[iProcSurf].OrigEdgeP1;
                    var proj = _FacePlane.Project(P1);
                    var DepthDir = (_FacePlane.PointAt(proj).DistanceTo(P1) < UserMode._dTolerance) ? ProcSurfaceObjectList.ProcSurfObj[iProcSurf].DepthDirection : -1 * ProcSurfaceObjectList.ProcSurfObj[iProcSurf].DepthDirection;
                    singleViewportLayout.OrientCamera(P1 - DepthDir, P1);
                }
            }

            // After zoom-fit the oriented view is saved, and leftover measure graphics are
            // cleared.
            singleViewportLayout.ZoomFit();
            singleViewportLayout.SaveView();
            singleViewportLayout.ResetLayer("measure_layer");
        }

        /// <summary>
        /// Restores the camera captured at start, zoom-fits it and saves that as the current view.
        /// </summary>
        private void SetOriginalView()
        {
            singleViewportLayout.RestoreView(_OriginalView);
            singleViewportLayout.ZoomFit();
            singleViewportLayout.SaveView();
        }

        /// <summary>
        /// The exit message goes out before Reset, so the observer receives it while this mode's
        /// layers are still in the viewport.
        /// </summary>
        public void Dispose()
        {
            if (_HoleModeObserver != null)
            {
                this._HoleModeObserver.SendMessage("HOLE_CREATE_EXITED", null);
            }
            this.Reset();
        }

        /// <summary>
        /// Each removal is guarded by Contains, so layers that are already gone are skipped; the
        /// camera restore and redraw happen in every case.
        /// </summary>
        public void Reset()
        {
            if (singleViewportLayout.Layers.Contains("hole_preview_layer"))
            {
                singleViewportLayout.Layers.Remove("hole_preview_layer");
            }
            if (singleViewportLayout.Layers.Contains("measure_layer"))
            {
                singleViewportLayout.Layers.Remove("measure_layer");
            }
            if (singleViewportLayout.Layers.Contains("local_reference"))
            {
                singleViewportLayout.Layers.Remove("local_reference");
            }
            if (singleViewportLayout.Layers.Contains("hole_preview_layer"))
            {
                singleViewportLayout.Layers.Remove("hole_preview_layer");
            }
            if (singleViewportLayout.Layers.Contains("edit_layer"))
            {
                singleViewportLayout.Layers.Remove("edit_layer");
            }

            this.SetOriginalView();
            singleViewportLayout.Invalidate();
        }

        /// <summary>
        /// Builds the axes straight from the object's P1-to-P2 edge: Vref1 along the edge, Vref2 as
        /// the cross product of the raw edge vector with the depth direction, both normalized
        /// afterwards, then draws both as arrows at the reference point.
        /// </summary>
        void UpdateRefVectorsOld()
        {
            if (_pNewPoint == null)
                return;

            var P0 = ProcSurfaceObjectList.getProcSurfObjP1(_CurrentObject);
            var P1 = ProcSurfaceObjectList.getProcSurfObjP2(_CurrentObject);
            var axis = ProcSurfaceObjectList.getProcSurfObjDepthDirection(_CurrentObject);

            // Returns at once when no hole point exists yet, leaving Vref1 and Vref2 as they were.
            var pNew = _pNewPoint.Clone() as Point3D;
            var pRef = points[iRefPoint].Point.Clone() as Point3D;
            var pRefNext = (iRefPoint < points.Count - 1) ? points[iRefPoint + 1].Point.Clone() as Point3D : points[0].Point.Clone() as Point3D;

            var v = new Vector3D(P0, P1);

            this.Vref1 = v.Clone() as Vector3D;
            this.Vref2 = Vector3D.Cross(Vref1, axis);
            this.Vref1.Normalize();
            this.Vref2.Normalize();

            ResetLayer("local_reference");

            Mesh arrow = Mesh.CreateArrow(pRef, this.Vref1, 0.25, 10, 0.75, 3.5, 5, Mesh.natureType.Smooth, Mesh.edgeStyleType.Sharp);
            singleViewportLayout.Entities.Add(arrow, "local_reference", Color.Red);
            arrow = Mesh.CreateArrow(pRef, this.Vref2, 0.25, 10, 0.75, 3.5, 5, Mesh.natureType.Smooth, Mesh.edgeStyleType.Sharp);
            singleViewportLayout.Entities.Add(arrow, "local_reference", Color.Blue);
        }

        /// <summary>
        /// Derives the local frame from the reference point and the point farthest from it, with
        /// the object's P1-to-P2 edge as the first direction. Example: reference (0,0,0), farthest
        /// point (100,50,0), edge along X gives dEdit0 100, dEdit1 50, Vref1 +X and Vref2 +Y. If
        /// the cross product of the two then points away from the camera, they are swapped, here
        /// Vref1 +Y and Vref2 +X. It also overwrites dEdit0 and dEdit1 with those distances.
        /// </summary>
        void UpdateRefVectors()
        {
            if (_pNewPoint == null)
                return;

            singleViewportLayout.ResetLayer("measure_layer");

            var P0 = ProcSurfaceObjectList.getProcSurfObjP1(_CurrentObject);
            var P1 = ProcSurfaceObjectList.getProcSurfObjP2(_CurrentObject);
            var axis = ProcSurfaceObjectList.getProcSurfObjDepthDirection(_CurrentObject);

            var pRef = points[iRefPoint].Point.Clone() as Point3D;
            // The farthest point sets which way each axis points, so the frame opens toward the
            // rest of the face.
            var PRef = points.OrderByDescending(x => x.Point.DistanceTo(pRef)).FirstOrDefault();
            if (PRef != null)
            {
                var P = PRef.Point.Clone() as Point3D;

                var v = new Vector3D(P0, P1);

                // Lines through the far point and through the reference point, both running along
                // the edge vector; projecting onto them gives the feet of perpendiculars, which
                // split the offset into an along-edge part and an across-edge part.
                Segment3D s0 = new Segment3D(P + 1000 * v, P - 100 * v);
                Segment3D s1 = new Segment3D(pRef + 1000 * v, pRef - 100 * v);

                var p0 = pRef.ProjectTo(s0);
                var p1 = P.ProjectTo(s1);

                var edit0 = axis.Length;

                var v0 = new Vector3D(p1, P);
                // Along-edge distance between the two points; a value within tolerance of a whole
                // number is snapped to it, so a computed 99.99999 becomes 100 when that gap is
                // under the tolerance.
                dEdit0 = P.DistanceTo(p0);
                if (Math.Abs(Math.Round(dEdit0) - dEdit0) < UserMode._dTolerance)
                    dEdit0 = Math.Round(dEdit0);
                // When the far point lies on the reference point's edge line, the across-edge
                // vector is zero, so a perpendicular is built from the cross product with the
                // depth axis instead.
                if (v0.IsZero && dEdit0 > 0)
                {
                    v0 = Vector3D.Cross(new Vector3D(P, pRef), axis);
                }
                // Only the direction of v0 and v1 is kept, since both are copied and normalized
                // below.
                v0.Length = 12;

                var v1 = new Vector3D(p0, P);
                dEdit1 = P.DistanceTo(p1);
                if (Math.Abs(Math.Round(dEdit1) - dEdit1) < UserMode._dTolerance)
                    dEdit1 = Math.Round(dEdit1);
                if (v1.IsZero && dEdit1 > 0)
                {
                    v1 = Vector3D.Cross(axis, new Vector3D(P, pRef));
                }
                v1.Length = 12;

                Vref1 = v1.Clone() as Vector3D;
                Vref2 = v0.Clone() as Vector3D;
                Vref1.Normalize();
                Vref2.Normalize();

                var n = Vector3D.Cross(Vref1, Vref2);
                var d = Vector3D.Dot(n, singleViewportLayout.ActiveViewport.Camera.Location - singleViewportLayout.ActiveViewport.Camera.Target);

                // A negative dot product means the frame normal faces away from the camera;
                // swapping the axes flips the normal toward the viewer.
                if (d < 0)
                {
                    n = Vref2;
                    Vref2 = Vref1;
                    Vref1 = n;
                }
            }

            // The layer is rebuilt on each call so arrows from an earlier reference point do not
            // remain; red marks Vref1 and blue marks Vref2.
            ResetLayer("local_reference");
            Mesh arrow = Mesh.CreateArrow(pRef, Vref1, 0.25, 10, 0.75, 3.5, 5, Mesh.natureType.Smooth, Mesh.edgeStyleType.Sharp);
            singleViewportLayout.Entities.Add(arrow, "local_reference", Color.Red);
            arrow = Mesh.CreateArrow(pRef, Vref2, 0.25, 10, 0.75, 3.5, 5, Mesh.natureType.Smooth, Mesh.edgeStyleType.Sharp);
            singleViewportLayout.Entities.Add(arrow, "local_reference", Color.Blue);
        }

        /// <summary>
        /// Freezes the hole position against mouse motion until AddHolesToModel or a non-left click
        /// in MouseDown clears the flag.
        /// </summary>
        public void LockMouse()
        {
            _EditingPosition = true;
        }

        /// <summary>
        /// Moves the hole center to the grid-snapped cursor position on the face plane; it always
        /// returns 0. Plane coordinates are truncated toward zero to multiples of the grid step:
        /// with step 5, X 12.7 becomes 10 and X -12.7 becomes -10.
        /// </summary>
        public int MouseMove(MouseEventArgs e)
        {
            var ret = 0;

            if (_EditingPosition)
                return ret;

            var cTolerance = UserMode._dTolerance;
            var iStep = UserMode.GetGridStep();
            Point3D p3DLocation = null;
            // Clearing the edit marker lets the next SetEdit0 or SetEdit1 call take effect after
            // the cursor has moved.
            _CurrEdit = EditedParam.None;

            // The null check covers a call that produces no point on the plane.
            this.singleViewportLayout.ScreenToPlane(e.Location, _FacePlane, out p3DLocation);
            if (p3DLocation != null && _3DLocation.DistanceTo(p3DLocation) > cTolerance)
            {
                _3DLocation = p3DLocation.Clone() as Point3D;

                double X, Y;
                _FacePlane.Project(p3DLocation, out X, out Y);

                X = (int)(X / iStep) * iStep;
                Y = (int)(Y / iStep) * iStep;

                // Converts the snapped plane coordinates back into a world point on the face.
                var pSelected = _FacePlane.PointAt(X, Y);
                _pNewPoint = pSelected.Clone() as Point3D;

                // Order matters: DrawPoints recolors the sphere under the new point, DrawMeasure
                // recomputes dEdit0 and dEdit1 and notifies the observer, and RefreshPreview then
                // redraws the hole at the new place.
                this.DrawPoints();
                this.DrawMeasure();
                RefreshPreview();
            }
            return ret;
        }

        /// <summary>
        /// A left click commits the current holes; any other button only releases a locked
        /// position. It always returns 0.
        /// </summary>
        public int MouseDown(MouseEventArgs e, bool bMultipleSelection)
        {
            var ret = 0;

            if (e.Button == MouseButtons.Left)
            {
                this.AddHolesToModel();
            }
            else if (_EditingPosition)
            {
                _EditingPosition = false;
            }
            return ret;
        }

        /// <summary>
        /// Builds the final contours from the same parameters as RefreshPreview and submits them to
        /// the object. It needs parameters and axes; missing axes are computed once, and if they
        /// are still null nothing is added.
        /// </summary>
        public void AddHolesToModel()
        {
            _EditingPosition = false;

            if (_HoleParameters.Count == 0)
                return;

            if (Vref1 == null || Vref2 == null)
            {
                this.UpdateRefVectors();
            }

            if (Vref1 == null || Vref2 == null)
                return;

            List<CompositeCurve> holecontours = new List<CompositeCurve>();

            Transformation[] transforms = null;
            List<CompositeCurve> curves = null;

            // One copy means only the base hole; the Copies value counts the original, so 4 copies
            // give 3 transforms.
            var Copies = 1;
            try
            {
                Copies = (int)_HoleParameters[HoleParameterType.Copies];
                HoleCopyType copyType = (HoleCopyType)_HoleParameters[HoleParameterType.HoleCopyType];


                // There is no default branch, so any other copy type leaves transforms null and
                // only the base shape is produced.
                switch (copyType)
                {
                    case HoleCopyType.Linear:
                        {
                            transforms = GetLinearCopyTransformations(Copies,
                                (double)_HoleParameters[HoleParameterType.CopyDirection],
                                (double)_HoleParameters[HoleParameterType.CopyDistanceX]);
                            break;
                        }
                    case HoleCopyType.Circular:
                        {
                            transforms = GetCircularCopyTransformations(Copies,
                                (double)_HoleParameters[HoleParameterType.CopyAngle],
                                (double)_HoleParameters[HoleParameterType.CopyCenterX],
                                (double)_HoleParameters[HoleParameterType.CopyCenterY]);
                            break;
                        }
                    case HoleCopyType.Matrix:
                        {
                            transforms = GetMatrixCopyTransformations(Copies,
                                (double)_HoleParameters[HoleParameterType.CopyDirection],
                                (double)_HoleParameters[HoleParameterType.CopyDistanceX],
                                (double)_HoleParameters[HoleParameterType.CopyDistanceY],
                                (int)_HoleParameters[HoleParameterType.CopyHolesPerLine]);
                            break;
                        }
                }

                HoleShapeType shapeType = (HoleShapeType)_HoleParameters[HoleParameterType.HoleShapeType];

                CompositeCurve hole = null;
                switch (shapeType)
                {
                    case HoleShapeType.Circle:
                        {
                            hole = GetCircleContour((double)_HoleParameters[HoleParameterType.ShapeDiameter]);
                            break;
                        }
                    case HoleShapeType.Rectangle:
                        {
                            hole = GetRectangleContour((double)_HoleParameters[HoleParameterType.ShapeRefAngle],
                                (double)_HoleParameters[HoleParameterType.ShapeWidth],
                                (double)_HoleParameters[HoleParameterType.ShapeHeight]);
                            break;
                        }
                    case HoleShapeType.Oval:
                        {
                            hole = GetOvalContour((double)_HoleParameters[HoleParameterType.ShapeRefAngle],
                                (double)_HoleParameters[HoleParameterType.ShapeDiameter],
                                (double)_HoleParameters[HoleParameterType.ShapeWidth]);
                            break;
                        }
                    case HoleShapeType.CircularSlot:
                        {
                            hole = GetCircularSlotContour((double)_HoleParameters[HoleParameterType.ShapeRefAngle],
                                (double)_HoleParameters[HoleParameterType.ShapeRadius],
                                (double)_HoleParameters[HoleParameterType.ShapeDiameter],
                                (double)_HoleParameters[HoleParameterType.ShapeSlotAngle]);
                            break;
                        }
                    case HoleShapeType.Polygon:
                        {
                            hole = GetPolygonContour((double)_HoleParameters[HoleParameterType.ShapeRefAngle],
                                (double)_HoleParameters[HoleParameterType.ShapeDiameter],
                                (int)_HoleParameters[HoleParameterType.ShapeSides]);
                            break;
                        }
                    case HoleShapeType.Ellipse:
                        {
                            hole = GetEllipticalContour((double)_HoleParameters[HoleParameterType.ShapeRefAngle],
                                (double)_HoleParameters[HoleParameterType.ShapeWidth],
                                (double)_HoleParameters[HoleParameterType.ShapeHeight]);
                            break;
                        }
                    // DXF and Custom shapes both come from the loaded contours and give several
                    // curves, outer and inner, instead of one.
                    case HoleShapeType.DXF:
                    case HoleShapeType.Custom:
                        {
                            curves = GetDXFContour((double)_HoleParameters[HoleParameterType.ShapeRefAngle]);
                            break;
                        }
                }

                // A single built shape is wrapped in a list so both paths go through the same loop
                // below.
                if (hole != null)
                {
                    curves = new List<CompositeCurve>() { hole };
                }

                if (curves != null)
                {
                    foreach (var curve in curves)
                    {
                        // Each contour is reversed before it is stored, and the copies are cloned
                        // from the reversed curve, so every contour handed to AddHoles has the
                        // reversed orientation.
                        curve.Reverse();
                        holecontours.Add(curve);

                        if (transforms != null)
                        {
                            foreach (var trans in transforms)
                            {
                                var newcurve = curve.Clone() as CompositeCurve;
                                newcurve.TransformBy(trans);
                                holecontours.Add(newcurve);
                            }
                        }
                    }
                }
            }
            catch { }

            // Runs even when the try block ended early, so the list passed on can be empty or hold
            // only the contours built before the exception; the action is then recorded for the
            // object.
            ProcSurfaceObjectList.AddHoles(_CurrentObject, holecontours, SettingsManager.UseAddMatterForHoles);
            ProcSurfaceObjectList.AddObjectToActionsList(_CurrentObject, ActionType.AddHocle);
        }

        /// <summary>
        /// Stores one parameter and refreshes the preview. DXF and Custom shapes first fall back to
        /// Circle and drop the previous loaded contours, then switch to the requested type only
        /// after contours were loaded. Xpos and Ypos bypass the dictionary and move the hole
        /// instead.
        /// </summary>
        public void SetParameter(HoleParameterType typeParam, object value)
        {
            if (typeParam == HoleParameterType.HoleShapeType)
            {
                var type = (HoleShapeType)value;
                if (type == HoleShapeType.DXF)
                {
                    // Circle is stored first, so cancelling the dialog or having no current object
                    // leaves a valid shape instead of DXF with no contours.
                    _HoleParameters[typeParam] = HoleShapeType.Circle;

                    _HoleExtCurve = null;
                    if (_HoleIntCurve != null)
                    {
                        _HoleIntCurve.Clear();
                        _HoleIntCurve = null;
                    }

                    // The preview handler setting is applied before the file dialog opens.
                    SettingsManager.SetPreviewHandlersConfiguration(SettingsManager.AskForPreviewHandlers);
                    System.Windows.Forms.OpenFileDialog dlg = new OpenFileDialog();
                    dlg.Filter = "DXF Files (*.dxf)|*.dxf|DWG Files (*.dwg)|*.dwg";
                    var dlgResult = dlg.ShowDialog();
                    if (dlgResult == DialogResult.OK && _CurrentObject != null)
                    {
                        var axis = new Vector3D(0, 0, 1);
                        // Contours are loaded with the Z axis; GetDXFContour later maps their XY
                        // frame onto Vref1 and Vref2.
                        ProcSurfaceObjectList.LoadDXF(dlg.FileName, axis, out _HoleExtCurve, out  _HoleIntCurve, true);

                        _HoleParameters[typeParam] = value;
                    }
                }
                else if (type == HoleShapeType.Custom)
                {
                    _HoleParameters[typeParam] = HoleShapeType.Circle;

                    _HoleExtCurve = null;
                    if (_HoleIntCurve != null)
                    {
                        _HoleIntCurve.Clear();
                        _HoleIntCurve = null;
                    }

                    var profirstfolder = SettingsManager.GetPROFIRST_VXXPathUser();

                    // The first line of file.dat is read before and after the external program
                    // runs; only a non-empty line that differs from the earlier one is taken as a
                    // new file to load.
                    string oldfilename = null;
                    using (System.IO.StreamReader fileReader = new System.IO.StreamReader(profirstfolder + @"\file.dat"))
                    {
                        if (fileReader != null)
                        {
                            oldfilename = fileReader.ReadLine();
                            fileReader.Close();
                        }
                    }

                    var profirstexepath = SettingsManager.GetProfirstInstallPath();
                    // The external executable is launched only when the install folder passes
                    // CheckDirectory, and the method blocks until it exits.
                    if (FileManagement.CheckDirectory(profirstexepath, false))
                    {
                        using (var process = new System.Diagnostics.Process())
                        {
                            process.StartInfo.FileName = System.IO.Path.Combine(profirstexepath, "profirst.exe");
                            process.StartInfo.Arguments = "";
                            process.StartInfo.UseShellExecute = false;
                            // start the process
                            process.Start();
                            // specifies to wait for exit the called application
                            process.WaitForExit();
                        }

                        string filename = null;
                        using (System.IO.StreamReader fileReader = new System.IO.StreamReader(profirstfolder + @"\file.dat"))
                        {
                            if (fileReader != null)
                            {
                                filename = fileReader.ReadLine();
                                fileReader.Close();
                            }
                        }

                        if (filename != null && filename.Length > 0 && oldfilename != filename)
                        {
                            // Drops the first and last character of the line, so a 12-character
                            // line keeps the middle 10.
                            filename = filename.Substring(1, filename.Count() - 2);
                            if (System.IO.File.Exists(filename))
                            {
                                var axis = new Vector3D(0, 0, 1);
                                ProcSurfaceObjectList.LoadDXF(filename, axis, out _HoleExtCurve, out _HoleIntCurve, true);

                                _HoleParameters[typeParam] = value;
                            }
                        }
                    }
                }
                else
                {
                    // Every other shape type is stored as given.
                    _HoleParameters[typeParam] = value;
                }
            }
            else if (typeParam == HoleParameterType.Xpos || typeParam == HoleParameterType.Ypos)
            {
                // The value is unboxed as double, and SetPosition needs Vref1 and Vref2 to be set
                // already.
                this.SetPosition(typeParam, (double)value);
            }
            else
            {
                _HoleParameters[typeParam] = value;
            }

            // The preview is refreshed after every parameter change, whatever its type.
            this.RefreshPreview();
        }

        /// <summary>
        /// Xpos becomes the offset along Vref1 and Ypos the offset along Vref2, then the hole
        /// center is rebuilt from the reference point.
        /// </summary>
        private void SetPosition(HoleParameterType typeParam, double value)
        {
            if (typeParam == HoleParameterType.Xpos)
            {
                this.dEdit0 = value;
            }
            else if (typeParam == HoleParameterType.Ypos)
            {
                this.dEdit1 = value;
            }
            this.UpdatePositionFromBackground();
        }

        /// <summary>
        /// Builds translucent preview surfaces for the base hole and each pattern copy. It returns
        /// without drawing when there are no parameters or no axes. Any exception, for example a
        /// parameter not yet set, is absorbed, and since the layer is only reset once surfaces
        /// exist, the earlier preview then stays on screen.
        /// </summary>
        public void RefreshPreview()
        {
            if (_HoleParameters.Count == 0)
                return;

            if (Vref1 == null || Vref2 == null)
            {
                this.UpdateRefVectors();
            }

            if (Vref1 == null || Vref2 == null)
                return;

            Transformation[] transforms = null;
            List<PlanarSurface> previews = null;

            var Copies = 1;
            try
            {
                // Same copy-pattern selection as AddHolesToModel, so the preview and the committed
                // holes line up.
                Copies = (int)_HoleParameters[HoleParameterType.Copies];
                HoleCopyType copyType = (HoleCopyType)_HoleParameters[HoleParameterType.HoleCopyType];


                switch (copyType)
                {
                    case HoleCopyType.Linear:
                        {
                            transforms = GetLinearCopyTransformations(Copies,
                                (double)_HoleParameters[HoleParameterType.CopyDirection],
                                (double)_HoleParameters[HoleParameterType.CopyDistanceX]);
                            break;
                        }
                    case HoleCopyType.Circular:
                        {
                            transforms = GetCircularCopyTransformations(Copies,
                                (double)_HoleParameters[HoleParameterType.CopyAngle],
                                (double)_HoleParameters[HoleParameterType.CopyCenterX],
                                (double)_HoleParameters[HoleParameterType.CopyCenterY]);
                            break;
                        }
                    case HoleCopyType.Matrix:
                        {
                            transforms = GetMatrixCopyTransformations(Copies,
                                (double)_HoleParameters[HoleParameterType.CopyDirection],
                                (double)_HoleParameters[HoleParameterType.CopyDistanceX],
                                (double)_HoleParameters[HoleParameterType.CopyDistanceY],
                                (int)_HoleParameters[HoleParameterType.CopyHolesPerLine]);
                            break;
                        }
                }

                HoleShapeType shapeType = (HoleShapeType)_HoleParameters[HoleParameterType.HoleShapeType];

                PlanarSurface cHole = null;
                switch (shapeType)
                {
                    case HoleShapeType.Circle:
                        {
                            cHole = GetCircleShape((double)_HoleParameters[HoleParameterType.ShapeDiameter]);
                            break;
                        }
                    case HoleShapeType.Rectangle:
                        {
                            cHole = GetRectangleShape((double)_HoleParameters[HoleParameterType.ShapeRefAngle],
                                (double)_HoleParameters[HoleParameterType.ShapeWidth],
                                (double)_HoleParameters[HoleParameterType.ShapeHeight]);
                            break;
                        }
                    case HoleShapeType.Oval:
                        {
                            cHole = GetOvalShape((double)_HoleParameters[HoleParameterType.ShapeRefAngle],
                                (double)_HoleParameters[HoleParameterType.ShapeDiameter],
                                (double)_HoleParameters[HoleParameterType.ShapeWidth]);
                            break;
                        }
                    // Slot, polygon and ellipse reuse their contour builders through GetSurface,
                    // while circle, rectangle and oval have dedicated surface builders.
                    case HoleShapeType.CircularSlot:
                        {
                            cHole = GetSurface(GetCircularSlotContour((double)_HoleParameters[HoleParameterType.ShapeRefAngle],
                                (double)_HoleParameters[HoleParameterType.ShapeRadius],
                                (double)_HoleParameters[HoleParameterType.ShapeDiameter],
                                (double)_HoleParameters[HoleParameterType.ShapeSlotAngle]));
                            break;
                        }
                    case HoleShapeType.Polygon:
                        {
                            cHole = GetSurface(GetPolygonContour((double)_HoleParameters[HoleParameterType.ShapeRefAngle],
                                (double)_HoleParameters[HoleParameterType.ShapeDiameter],
                                (int)_HoleParameters[HoleParameterType.ShapeSides]));
                            break;
                        }
                    case HoleShapeType.Ellipse:
                        {
                            cHole = GetSurface(GetEllipticalContour((double)_HoleParameters[HoleParameterType.ShapeRefAngle],
                                (double)_HoleParameters[HoleParameterType.ShapeWidth],
                                (double)_HoleParameters[HoleParameterType.ShapeHeight]));
                            break;
                        }
                   case HoleShapeType.DXF:
                    case HoleShapeType.Custom:
                        {
                            previews = GetDXFShape((double)_HoleParameters[HoleParameterType.ShapeRefAngle]);
                            break;
                        }
                }

                if (cHole != null)
                {
                    previews = new List<PlanarSurface>() { cHole };
                }

                if (previews != null)
                {
                    // Half-transparent green; the layer is emptied first so earlier previews do
                    // not pile up.
                    var color = Color.FromArgb(128, 0, 255, 0);
                    ResetLayer("hole_preview_layer");
                    foreach (var preview in previews)
                    {
                        singleViewportLayout.Entities.Add(preview, "hole_preview_layer", color);

                        if (transforms != null)
                        {
                            foreach (var trans in transforms)
                            {
                                var curve = preview.Clone() as PlanarSurface;
                                curve.TransformBy(trans);
                                singleViewportLayout.Entities.Add(curve, "hole_preview_layer", color);
                            }
                        }
                    }
                }

                // Redraws only when no exception occurred before this point.
                singleViewportLayout.Invalidate();
            }
            catch { }
        }

        /// <summary>
        /// Removes the named layer if present and adds a fresh one under the same name.
        /// </summary>
        void ResetLayer(string LayerName)
        {
            if (singleViewportLayout.Layers.Contains(LayerName))
            {
                singleViewportLayout.Layers.Remove(LayerName);
            }

            singleViewportLayout.Layers.Add(LayerName);
        }

        /// <summary>
        /// Returns null for fewer than two copies. The direction is Vref1 turned by Angle degrees
        /// about the frame normal, so 90 turns it toward Vref2. Copy i sits distance times i along
        /// it: 3 copies at distance 20 give translations of 20 and 40.
        /// </summary>
        Transformation[] GetLinearCopyTransformations(int Copies, double Angle, double distance)
        {
            Transformation[] transforms = null;

            if (Copies > 1)
            {
                var Dir0 = Vref1.Clone() as Vector3D;

                if (Math.Abs(Angle).CompareTo(0) != 0)
                {
                    Dir0.TransformBy(new Rotation(Angle * Math.PI / 180, Vector3D.Cross(Vref1, Vref2)));
                }
                transforms = new Transformation[Copies - 1];
                for (int i = 0; i < transforms.Length; i++)
                {
                    transforms[i] = new Translation(distance * (i + 1) * (Dir0));
                }
            }

            return transforms;
        }

        /// <summary>
        /// Rotates copies about the frame normal through a center placed CenterX along Vref1 and
        /// CenterY along Vref2 from the reference point, not from the hole. Copy i turns Angle
        /// times i degrees: 4 copies at 90 give 90, 180 and 270.
        /// </summary>
        Transformation[] GetCircularCopyTransformations(int Copies, double Angle, double CenterX, double CenterY)
        {
            Transformation[] transforms = null;

            if (Copies > 1)
            {
                var P0 = points[iRefPoint].Point.Clone() as Point3D;
                var P = P0 + Vref1 * CenterX + Vref2 * CenterY;

                transforms = new Transformation[Copies - 1];
                for (int i = 0; i < transforms.Length; i++)
                {
                    transforms[i] = new Rotation(Angle * Math.PI / 180 * (i + 1), Vector3D.Cross(Vref1, Vref2), P);
                }
            }

            return transforms;
        }

        /// <summary>
        /// Lays copies out row by row, with holesPerLine counting the original as the first slot of
        /// the first row. Both directions turn by Angle. With 3 per line and 6 copies, the five
        /// transforms are (dx,0), (2dx,0), (0,dy), (dx,dy) and (2dx,dy), the original filling
        /// (0,0).
        /// </summary>
        Transformation[] GetMatrixCopyTransformations(int Copies, double Angle, double distanceX, double distanceY, int holesPerLine)
        {
            Transformation[] transforms = null;

            if (Copies > 1)
            {
                var Dir0 = Vref1.Clone() as Vector3D;
                var Dir1 = Vref2.Clone() as Vector3D;

                // iCol starts at 2 because the original already occupies the first column of the
                // first row.
                double iLine = 1;
                double iCol = 2;

                if (Math.Abs(Angle).CompareTo(0) != 0)
                {
                    Dir0.TransformBy(new Rotation(Angle * Math.PI / 180, Vector3D.Cross(Vref1, Vref2)));
                    Dir1.TransformBy(new Rotation(Angle * Math.PI / 180, Vector3D.Cross(Vref1, Vref2)));
                }

                transforms = new Transformation[Copies - 1];
                for (int i = 1; i <= transforms.Length; i++)
                {

                    // True when index i falls outside the current row's range of holesPerLine
                    // slots, which starts a new row at column 1.
                    if (!(i < (iLine * holesPerLine) && i >= ((iLine - 1) * holesPerLine)))
                    {
                        iLine++;
                        iCol = 1;
                    }

                    transforms[i - 1] = new Translation((distanceX * (iCol - 1) * Dir0) + ((iLine - 1) * distanceY * Dir1));
                    iCol++;
                }
            }

            return transforms;
        }

        /// <summary>
        /// Builds a circle of the given diameter at _pNewPoint in the frame plane as two
        /// three-point arcs, start to half through the quarter point and half back to start through
        /// the three-quarter point, joined into one composite curve.
        /// </summary>
        CompositeCurve GetCircleContour(double Diameter)
        {
            var n = Vector3D.Cross(Vref1, Vref2);

            var p = _pNewPoint.Clone() as Point3D;
            var plane = new Plane(p, n);
            var circle = new devDept.Eyeshot.Entities.Circle(plane, p, Diameter / 2);

            CompositeCurve res = null;
            List<ICurve> lines = new List<ICurve>();
            var c = new Arc(circle.StartPoint, circle.PointAt(circle.Domain.t0 + circle.Domain.Length / 4), circle.PointAt(circle.Domain.Mid), false);
            lines.Add(c);
            c = new Arc(circle.PointAt(circle.Domain.Mid), circle.PointAt(circle.Domain.t1 - circle.Domain.Length / 4), circle.StartPoint, false);
            lines.Add(c);

            res = CustomLib2D.CreateCompositeCurve(lines);

            return res;
        }

        /// <summary>
        /// Builds the filled circle for the preview; it is marked not selectable so viewport
        /// picking ignores it.
        /// </summary>
        PlanarSurface GetCircleShape(double Diameter)
        {
            PlanarSurface res = null;
            var n = Vector3D.Cross(Vref1, Vref2);

            var p = _pNewPoint.Clone() as Point3D;
            var plane = new Plane(p, n);
            var circle = new devDept.Eyeshot.Entities.Circle(plane, p, Diameter / 2);

            res = new NoZFightPlanarSurface(CustomLib3D.CreatePlanarSurface(circle, plane));
            res.Selectable = false;

            return res;
        }

        /// <summary>
        /// Turns each aligned DXF contour into its own planar surface, so inner contours appear as
        /// separate filled surfaces rather than cut-outs. The rotation angle is read from
        /// ShapeRefAngle in _HoleParameters.
        /// </summary>
        List<PlanarSurface> GetDXFShape(double OrientationAngle)
        {
            List<PlanarSurface> res = new List<PlanarSurface>();

            var compositeCurves = GetDXFContour((double)_HoleParameters[HoleParameterType.ShapeRefAngle]);
            if (compositeCurves != null)
            {
                PlanarSurface cHole = null;

                foreach (var compositeCurve in compositeCurves)
                {
                    cHole = new NoZFightPlanarSurface(CustomLib3D.CreatePlanarSurface(compositeCurve, null));
                    if (cHole != null)
                    {
                        cHole.Selectable = false;
                        res.Add(cHole as PlanarSurface);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Places the loaded contours at the hole point: the min-X, min-Y corner of their bounding
        /// box lands on _pNewPoint, world X maps to Vref1 and world Y to Vref2. For a box from
        /// (5,2) to (45,22), (45,2) ends up 40 along Vref1. The curves are cloned, so the loaded
        /// contours stay untouched across refreshes.
        /// </summary>
        List<CompositeCurve> GetDXFContour(double OrientationAngle)
        {
            List<Entity> contours = new List<Entity>();
            contours.Add(_HoleExtCurve as Entity);
            foreach (var item in _HoleIntCurve)
            {
                contours.Add(item as Entity);
            }
            CustomBoundingBox boundingBoxSolid = new CustomBoundingBox(contours, false, ViewportManager.Units);

            bool alignToMaxX = false;
            bool alignToMaxY = false;

            double refX;
            // Both align flags are false, so the reference corner is the smaller X and the smaller
            // Y of the two box corners.
            if (alignToMaxX)
                refX = boundingBoxSolid._pA.X > boundingBoxSolid._pB.X ? boundingBoxSolid._pA.X : boundingBoxSolid._pB.X;
            else
                refX = boundingBoxSolid._pA.X < boundingBoxSolid._pB.X ? boundingBoxSolid._pA.X : boundingBoxSolid._pB.X;

            double refY;
            if (alignToMaxY)
                refY = boundingBoxSolid._pA.Y > boundingBoxSolid._pB.Y ? boundingBoxSolid._pA.Y : boundingBoxSolid._pB.Y;
            else
                refY = boundingBoxSolid._pA.Y < boundingBoxSolid._pB.Y ? boundingBoxSolid._pA.Y : boundingBoxSolid._pB.Y;

            var pA = new Point3D(refX, refY, 0);

            var axis = Vector3D.Cross(Vref1, Vref2);
            Transformation align = CustomLib3D.Align3D(pA, _pNewPoint, pA + Vector3D.AxisX, _pNewPoint + Vref1, pA + Vector3D.AxisY, _pNewPoint + Vref2);

            List<CompositeCurve> compositeCurves = new List<CompositeCurve>();
            compositeCurves.Add(_HoleExtCurve as CompositeCurve);
            foreach (CompositeCurve item in _HoleIntCurve.ToList())
            {
                compositeCurves.Add(item);
            }
            List<CompositeCurve> auxInternalCurvesComposite = new List<CompositeCurve>();
            foreach (var item in compositeCurves)
            {
                var auxItem = item.Clone() as Entity;
                auxItem.TransformBy(align);
                auxInternalCurvesComposite.Add(auxItem as CompositeCurve);
            }

            // Only positive angles rotate, about the center of the aligned bounding box and around
            // the frame normal.
            if (OrientationAngle > 0)
            {
                List<Entity> contours2 = new List<Entity>();
                foreach (var item in auxInternalCurvesComposite)
                {
                    contours2.Add(item);
                }
                CustomBoundingBox boundingBoxSolid2 = new CustomBoundingBox(contours2, false, linearUnitsType.Millimeters);
                Point3D center = new Segment3D(boundingBoxSolid2._pA, boundingBoxSolid2._pB).MidPoint;

                Transformation orientAin3D = new Rotation(OrientationAngle * Math.PI / 180, axis, center);

                foreach (var item in auxInternalCurvesComposite)
                {
                    item.TransformBy(orientAin3D);
                }
            }

            return auxInternalCurvesComposite;
        }

        /// <summary>
        /// Variant that aligns from the bounding-box corner nearer the reference point, mapping a
        /// Z-normal plane through that corner onto a plane at _pNewPoint with the frame normal,
        /// then rotating positive angles about the box center.
        /// </summary>
        List<CompositeCurve> GetDXFContourOLD(double OrientationAngle)
        {
            List<Entity> contours = new List<Entity>();
            contours.Add(_HoleExtCurve as Entity);
            foreach (var item in _HoleIntCurve)
            {
                contours.Add(item as Entity);
            }
            CustomBoundingBox boundingBoxSolid = new CustomBoundingBox(contours, false, linearUnitsType.Millimeters);

            var p = points[iRefPoint].Point;
            var pA = (boundingBoxSolid._pA.DistanceTo(p) < (boundingBoxSolid._pB.DistanceTo(p)) ? boundingBoxSolid._pA : boundingBoxSolid._pB);

            var axis = Vector3D.Cross(Vref1, Vref2);
            var plane2 = new Plane(_pNewPoint, axis);
            Align3D align = new Align3D(new Plane(pA, Vector3D.AxisZ), plane2);

            List<CompositeCurve> compositeCurves = new List<CompositeCurve>();
            compositeCurves.Add(_HoleExtCurve as CompositeCurve);
            foreach (CompositeCurve item in _HoleIntCurve.ToList())
            {
                compositeCurves.Add(item);
            }
            List<CompositeCurve> auxInternalCurvesComposite = new List<CompositeCurve>();
            foreach (var item in compositeCurves)
            {
                var auxItem = item.Clone() as Entity;
                auxItem.TransformBy(align);
                auxInternalCurvesComposite.Add(auxItem as CompositeCurve);
            }

            if (OrientationAngle > 0)
            {
                List<Entity> contours2 = new List<Entity>();
                foreach (var item in auxInternalCurvesComposite)
                {
                    contours2.Add(item);
                }
                CustomBoundingBox boundingBoxSolid2 = new CustomBoundingBox(contours2, false, linearUnitsType.Millimeters);
                Point3D center = new Segment3D(boundingBoxSolid2._pA, boundingBoxSolid2._pB).MidPoint;

                Transformation orientAin3D = new Rotation(OrientationAngle * Math.PI / 180, axis, center);

                foreach (var item in auxInternalCurvesComposite)
                {
                    item.TransformBy(orientAin3D);
                }
            }

            return auxInternalCurvesComposite;
        }

        /// <summary>
        /// Builds a rectangle centered at _pNewPoint with Width along the rotated Vref1 and Height
        /// along the rotated Vref2. The fifth point repeats the first so four lines close the loop.
        /// Width 40 and Height 20 at angle 0 give corners at plus or minus 20 along Vref1 and plus
        /// or minus 10 along Vref2.
        /// </summary>
        CompositeCurve GetRectangleContour(double OrientationAngle, double Width, double Height)
        {
            var p = _pNewPoint.Clone() as Point3D;
            var dir0 = Vref1.Clone() as Vector3D;
            var dir1 = Vref2.Clone() as Vector3D;

            if (Math.Abs(OrientationAngle).CompareTo(0) != 0)
            {
                dir0.TransformBy(new Rotation(OrientationAngle * Math.PI / 180, Vector3D.Cross(Vref1, Vref2)));
                dir1.TransformBy(new Rotation(OrientationAngle * Math.PI / 180, Vector3D.Cross(Vref1, Vref2)));
            }

            IList<ICurve> curves = new List<ICurve>();

            List<Point3D> pts = new List<Point3D>();
            pts.Add(p - Width / 2 * dir0 - Height / 2 * dir1);
            pts.Add(p + Width / 2 * dir0 - Height / 2 * dir1);
            pts.Add(p + Width / 2 * dir0 + Height / 2 * dir1);
            pts.Add(p - Width / 2 * dir0 + Height / 2 * dir1);
            pts.Add(p - Width / 2 * dir0 - Height / 2 * dir1);

            Line line = new Line(pts[0], pts[1]);
            curves.Add(line);
            line = new Line(pts[1], pts[2]);
            curves.Add(line);
            line = new Line(pts[2], pts[3]);
            curves.Add(line);
            line = new Line(pts[3], pts[4]);
            curves.Add(line);

            CompositeCurve curve = CustomLib2D.CreateCompositeCurve(curves.ToList());

            return curve;
        }

        /// <summary>
        /// Wraps any closed contour in a non-selectable planar surface; the null plane argument is
        /// passed on to CreatePlanarSurface.
        /// </summary>
        PlanarSurface GetSurface(CompositeCurve contour)
        {
            PlanarSurface res = null;

            res = new NoZFightPlanarSurface(CustomLib3D.CreatePlanarSurface(contour, null));
            res.Selectable = false;

            return res;
        }

        /// <summary>
        /// Builds the filled rectangle on a plane through _pNewPoint whose normal is the frame
        /// normal.
        /// </summary>
        PlanarSurface GetRectangleShape(double OrientationAngle, double Width, double Height)
        {
            PlanarSurface res = null;

            var n = Vector3D.Cross(Vref1, Vref2);
            var p = _pNewPoint.Clone() as Point3D;
            var plane = new Plane(p, n);

            var compositeCurve = GetRectangleContour(OrientationAngle, Width, Height);

            res = new NoZFightPlanarSurface(CustomLib3D.CreatePlanarSurface(compositeCurve, plane));
            res.Selectable = false;

            return res;
        }

        /// <summary>
        /// Builds a stadium shape: straight sides of length Length minus Diameter and semicircular
        /// ends of radius Diameter/2, centered at _pNewPoint along the rotated Vref1. Diameter 10
        /// and Length 30 give r 5 and l 10, ends reaching 15 from the center. A Length below
        /// Diameter is raised to it, and then the lines are skipped, leaving a circle of two arcs.
        /// </summary>
        CompositeCurve GetOvalContour(double OrientationAngle, double Diameter, double Length)
        {
            var p = _pNewPoint.Clone() as Point3D;
            var dir0 = Vref1.Clone() as Vector3D;
            var dir1 = Vref2.Clone() as Vector3D;

            if (Diameter > Length)
            {
                Length = Diameter;
            }

            if (Math.Abs(OrientationAngle).CompareTo(0) != 0)
            {
                dir0.TransformBy(new Rotation(OrientationAngle * Math.PI / 180, Vector3D.Cross(Vref1, Vref2)));
                dir1.TransformBy(new Rotation(OrientationAngle * Math.PI / 180, Vector3D.Cross(Vref1, Vref2)));
            }

            IList<ICurve> curves = new List<ICurve>();

            Point3D[] pts = new Point3D[6];

            Line line;
            Arc arc;

            var r = Diameter / 2;
            var l = (Length - Diameter) / 2;

            pts[0] = p - l * dir0 - r * dir1;
            pts[1] = p + l * dir0 - r * dir1;
            pts[2] = p + (Length / 2) * dir0;
            pts[3] = p + l * dir0 + r * dir1;
            pts[4] = p - l * dir0 + r * dir1;
            pts[5] = p - (Length / 2) * dir0;

            if (Length.CompareTo(Diameter) != 0)
            {
                line = new Line(pts[0], pts[1]);
                curves.Add(line);
            }

            arc = new Arc(pts[1], pts[2], pts[3], false);
            curves.Add(arc);

            if (Length.CompareTo(Diameter) != 0)
            {
                line = new Line(pts[3], pts[4]);
                curves.Add(line);
            }

            arc = new Arc(pts[4], pts[5], pts[0], false);
            curves.Add(arc);

            CompositeCurve curve = CustomLib2D.CreateCompositeCurve(curves.ToList());

            return curve;
        }

        /// <summary>
        /// Builds an arc-shaped slot centered at _pNewPoint: its centerline has radius Radius, it
        /// is Diameter wide and spans SlotAngle split evenly on both sides of the rotated Vref1.
        /// Radius 50, Diameter 10 and SlotAngle 90 give an outer radius of 55, an inner radius of
        /// 45 and an angle range of -45 to +45 degrees.
        /// </summary>
        CompositeCurve GetCircularSlotContour(double OrientationAngle, double Radius, double Diameter, double SlotAngle)
        {
            var p = _pNewPoint.Clone() as Point3D;
            var dir0 = Vref1.Clone() as Vector3D;
            var dir1 = Vref2.Clone() as Vector3D;

            var fi = Math.PI * SlotAngle / 180;
            var r = Diameter / 2;
            var ri = Radius - r;
            var re = Radius + r;

            var a0 = fi / -2;
            var a1 = fi / 2;

            if (Math.Abs(OrientationAngle).CompareTo(0) != 0)
            {
                dir0.TransformBy(new Rotation(OrientationAngle * Math.PI / 180, Vector3D.Cross(Vref1, Vref2)));
                dir1.TransformBy(new Rotation(OrientationAngle * Math.PI / 180, Vector3D.Cross(Vref1, Vref2)));
            }

            IList<ICurve> curves = new List<ICurve>();

            Point3D[] pts = new Point3D[9];

            pts[0] = p + re * Math.Cos(a0) * dir0 + re * Math.Sin(a0) * dir1;
            pts[1] = p + re * dir0;
            pts[2] = p + re * Math.Cos(a1) * dir0 + re * Math.Sin(a1) * dir1;
            // Middle of the rounded end at +SlotAngle/2: the centerline end point shifted by r
            // along the tangent, outward past the slot's end.
            pts[3] = p + (Radius * Math.Cos(a1) - r * Math.Sin(a1)) * dir0 + (Radius * Math.Sin(a1) + r * Math.Cos(a1)) * dir1;
            pts[4] = p + ri * Math.Cos(a1) * dir0 + ri * Math.Sin(a1) * dir1;
            pts[5] = p + ri * dir0;
            pts[6] = p + ri * Math.Cos(a0) * dir0 + ri * Math.Sin(a0) * dir1;
            // Matching middle point of the rounded end at -SlotAngle/2, shifted the other way
            // along its tangent.
            pts[7] = p + (Radius * Math.Cos(a0) + r * Math.Sin(a0)) * dir0 + (Radius * Math.Sin(a0) - r * Math.Cos(a0)) * dir1;
            pts[8] = pts[0].Clone() as Point3D;

            // Four arcs in order: outer edge, end cap, inner edge run backwards, and the other end
            // cap closing on the start point.
            Arc arc;
            arc = new Arc(pts[0], pts[1], pts[2], false);
            curves.Add(arc);
            arc = new Arc(pts[2], pts[3], pts[4], false);
            curves.Add(arc);
            arc = new Arc(pts[4], pts[5], pts[6], false);
            curves.Add(arc);
            arc = new Arc(pts[6], pts[7], pts[8], false);
            curves.Add(arc);

            CompositeCurve curve = CustomLib2D.CreateCompositeCurve(curves.ToList());

            return curve;
        }

        /// <summary>
        /// Builds a regular polygon inscribed in a circle of the given diameter, with its first
        /// vertex on the rotated Vref1. Fewer than three sides become three. Four sides and
        /// diameter 20 put the vertices 10 out along both axes, giving a square with sides of about
        /// 14.14.
        /// </summary>
        CompositeCurve GetPolygonContour(double OrientationAngle, double Diameter, int Sides)
        {
            var p = _pNewPoint.Clone() as Point3D;
            var dir0 = Vref1.Clone() as Vector3D;
            var dir1 = Vref2.Clone() as Vector3D;

            if (Sides < 3)
                Sides = 3;


            if (Math.Abs(OrientationAngle).CompareTo(0) != 0)
            {
                dir0.TransformBy(new Rotation(OrientationAngle * Math.PI / 180, Vector3D.Cross(Vref1, Vref2)));
                dir1.TransformBy(new Rotation(OrientationAngle * Math.PI / 180, Vector3D.Cross(Vref1, Vref2)));
            }

            IList<ICurve> curves = new List<ICurve>();

            var angle = (2 * Math.PI) / Sides;
            var r = Diameter / 2;

            for (int i = 0; i < Sides; i++)
            {
                var a0 = i * angle;
                var a1 = (i + 1) * angle;

                var l = new Line(p + r * Math.Cos(a0) * dir0 + r * Math.Sin(a0) * dir1, p + r * Math.Cos(a1) * dir0 + r * Math.Sin(a1) * dir1);
                curves.Add(l);
            }

            CompositeCurve curve = CustomLib2D.CreateCompositeCurve(curves.ToList());

            return curve;
        }

        /// <summary>
        /// Builds a full ellipse with semi-axes Width/2 and Height/2 at the origin of the XY plane,
        /// then maps origin, X and Y onto _pNewPoint and the rotated axes, so Width lies along the
        /// rotated Vref1.
        /// </summary>
        CompositeCurve GetEllipticalContour(double OrientationAngle, double Width, double Height)
        {
            var p = _pNewPoint.Clone() as Point3D;
            var dir0 = Vref1.Clone() as Vector3D;
            var dir1 = Vref2.Clone() as Vector3D;

            if (Math.Abs(OrientationAngle).CompareTo(0) != 0)
            {
                dir0.TransformBy(new Rotation(OrientationAngle * Math.PI / 180, Vector3D.Cross(Vref1, Vref2)));
                dir1.TransformBy(new Rotation(OrientationAngle * Math.PI / 180, Vector3D.Cross(Vref1, Vref2)));
            }

            IList<ICurve> curves = new List<ICurve>();
            var axis = Vector3D.Cross(dir0, dir1);
            var plane = new Plane(p, axis);

            var align = new Align3D(new Point3D(0, 0, 0), p, new Point3D(1, 0, 0), p + dir0, new Point3D(0, 1, 0), p + dir1);

            EllipticalArc ellipse = new EllipticalArc(0, 0, 0, Width / 2, Height / 2, 2 * Math.PI);
            ellipse.TransformBy(align);

            curves.Add(ellipse);

            CompositeCurve curve = CustomLib2D.CreateCompositeCurve(curves.ToList());

            return curve;
        }

        /// <summary>
        /// Applies the same Length clamp as GetOvalContour, then fills that contour on a plane
        /// through _pNewPoint whose normal is the frame normal.
        /// </summary>
        PlanarSurface GetOvalShape(double OrientationAngle, double Diameter, double Length)
        {
            PlanarSurface res = null;

            var axis = Vector3D.Cross(Vref1, Vref2);
            var p = _pNewPoint.Clone() as Point3D;
            var plane = new Plane(p, axis);

            var dir0 = Vref1.Clone() as Vector3D;
            var dir1 = Vref2.Clone() as Vector3D;

            if (Diameter > Length)
            {
                Length = Diameter;
            }

            var compositeCurve = GetOvalContour(OrientationAngle, Diameter, Length);

            res = new NoZFightPlanarSurface(CustomLib3D.CreatePlanarSurface(compositeCurve, plane));
            res.Selectable = false;

            return res;
        }

        /// <summary>
        /// Advances to the next reference point, wrapping from the last to the first; with 4 points
        /// index 3 goes to 0. The face plane is rebuilt with the depth direction of that point's
        /// own object, then points, measures and axes are redrawn.
        /// </summary>
        public void GetNextRefPoint()
        {
            if (iRefPoint > -1 && iRefPoint < points.Count() - 1)
                iRefPoint++;
            else
                iRefPoint = 0;

            _FacePlane = new Plane(points[iRefPoint].Point, ProcSurfaceObjectList.getProcSurfObjDepthDirection(points[iRefPoint].ProcSurfaceOjectName));
            DrawPoints();
            DrawMeasure();
            UpdateRefVectors();
        }

        /// <summary>
        /// Steps back to the previous reference point, wrapping from 0 to the last index, and
        /// rebuilds the face plane and drawings as GetNextRefPoint does.
        /// </summary>
        public void GetPrevRefPoint()
        {
            if (iRefPoint > 0)
                iRefPoint--;
            else
            {
                iRefPoint = points.Count() - 1;
            }
            _FacePlane = new Plane(points[iRefPoint].Point, ProcSurfaceObjectList.getProcSurfObjDepthDirection(points[iRefPoint].ProcSurfaceOjectName));
            DrawPoints();
            DrawMeasure();
            UpdateRefVectors();
        }

        /// <summary>
        /// Rebuilds the edit layer with one zoom-invariant sphere per candidate point. A point
        /// within tolerance of the hole center is translucent red, which wins over the blue of the
        /// reference point; all others are translucent green. EntityData holds each sphere's index
        /// in points.
        /// </summary>
        private void DrawPoints()
        {
            var cTolerance = UserMode._dTolerance;
            if (singleViewportLayout.Layers.Contains("edit_layer"))
            {
                singleViewportLayout.Layers.Remove("edit_layer");
            }
            singleViewportLayout.Layers.Add("edit_layer");

            var Len1 = singleViewportLayout.ActiveViewport.Camera.Far / 30;
            var oSpheres = new Mesh[points.Count()];

            for (int i = 0; i < points.Count(); i++)
            {
                double radius = 3.5;
                oSpheres[i] = Mesh.CreateSphere(radius, 16, 16, Mesh.natureType.Smooth);
                oSpheres[i].Translate(new Vector3D(new Point3D(0, 0, 0), points[i].Point));

                Color cColor;
                if (_pNewPoint != null && points[i].Point.DistanceTo(_pNewPoint) < cTolerance)
                    cColor = Color.FromArgb(128, 255, 0, 0);
                else if (i == iRefPoint)
                    cColor = Color.Blue;
                else
                    cColor = Color.FromArgb(128, 0, 255, 0);

                oSpheres[i].EntityData = i;

                var pointsphere = new ZoomInvariantMesh(oSpheres[i]);
                pointsphere.vp = singleViewportLayout;

                singleViewportLayout.Entities.Add(pointsphere, "edit_layer", cColor);
            }

            singleViewportLayout.Invalidate();
        }

        /// <summary>
        /// Draws the two dimension lines from the hole center toward the reference point and
        /// reports them. dEdit0 is the distance along Vref1 and dEdit1 the distance across it; both
        /// are unsigned, so a point 30 behind the reference along Vref1 gives dEdit0 30. The values
        /// go to the viewport's edit fields and to the observer.
        /// </summary>
        private void DrawMeasure()
        {
            if (_pNewPoint == null || Vref1 == null)
                return;

            this.singleViewportLayout.ResetLayer("measure_layer");

            var p = _pNewPoint.Clone() as Point3D;
            var axis = ProcSurfaceObjectList.getProcSurfObjDepthDirection(_CurrentObject);

            if (axis != null)
            {
                // If the hole point lies on the plane through the object's P1 with the depth
                // normal, the axis is negated; scaled to length 1, it lifts the dimension lines
                // one unit off the face.
                var plane = new Plane(ProcSurfaceObjectList.getProcSurfObjP1(_CurrentObject), axis);
                var proj = plane.Project(p);

                if (p.DistanceTo(plane.PointAt(proj)) < UserMode._dTolerance)
                    axis.Negate();

                axis.Length = 1;
            }
            else
            {
                axis = new Vector3D();
            }

            var pRef = points[iRefPoint].Point.Clone() as Point3D;

            // Lines through the hole point and through the reference point along Vref1; projecting
            // each point onto the other's line gives the corners of the dimension triangle.
            Segment3D s0 = new Segment3D(p + 1000 * Vref1, p - 100 * Vref1);
            Segment3D s1 = new Segment3D(pRef + 1000 * Vref1, pRef - 100 * Vref1);
            var p0 = pRef.ProjectTo(s0);
            var p1 = p.ProjectTo(s1);

            var v0 = new Vector3D(p1, p);
            dEdit0 = p.DistanceTo(p0);
            v0.Length = 12;

            singleViewportLayout.DrawMeasure2(p + axis, p0 + axis, v0, false, OverlayTextType.ttEdit0, Color.Red);

            var v1 = new Vector3D(p0, p);
            dEdit1 = p.DistanceTo(p1);
            v1.Length = 12;

            singleViewportLayout.DrawMeasure2(p + axis, p1 + axis, v1, false, OverlayTextType.ttEdit1, Color.Blue);

            singleViewportLayout.SetEdit(dEdit0, dEdit1);

            if (_HoleModeObserver != null)
            {
                object[] editstatus = { dEdit0, dEdit1 };
                _HoleModeObserver.SendMessage("HOLE_POS_CHANGED", editstatus);
            }
        }

        /// <summary>
        /// Adds a pink zoom-invariant sphere on the preview layer, so the next preview reset
        /// removes it too.
        /// </summary>
        public void DrawPoint(Point3D point)
        {
            Mesh Sphere;
            double radius = 3.5;
            Sphere = Mesh.CreateSphere(radius, 16, 16, Mesh.natureType.Smooth);
            Sphere.Translate(new Vector3D(new Point3D(0, 0, 0), point));

            ZoomInvariantMesh oSphere = new ZoomInvariantMesh(Sphere);
            oSphere.vp = singleViewportLayout;

            singleViewportLayout.Entities.Add(oSphere, "hole_preview_layer", Color.Pink);
        }

        /// <summary>
        /// Lets the next SetEdit0 or SetEdit1 call take effect even if it targets the same field as
        /// the last one.
        /// </summary>
        public void ResetEditFlags()
        {
            _CurrEdit = EditedParam.None;
        }

        /// <summary>
        /// Applies a typed offset along Vref1, locks the position against mouse motion, moves the
        /// hole and refreshes the preview. Later calls are ignored until the marker is cleared by
        /// MouseMove or ResetEditFlags; it always returns 0.
        /// </summary>
        public int SetEdit0(double value)
        {
            if (_CurrEdit == EditedParam.Edit0)
                return 0;

            _EditingPosition = true; 
            dEdit0 = value;
            _CurrEdit = EditedParam.Edit0;
            this.UpdatePositionFromBackground();
            this.RefreshPreview();
            return 0;
        }

        /// <summary>
        /// Same as SetEdit0 for the offset along Vref2.
        /// </summary>
        public int SetEdit1(double value)
        {
            if (_CurrEdit == EditedParam.Edit1)
                return 0;

            _EditingPosition = true;
            dEdit1 = value;
            _CurrEdit = EditedParam.Edit1;
            this.UpdatePositionFromBackground();
            this.RefreshPreview();
            return 0;
        }

        /// <summary>
        /// Places the hole at the reference point plus dEdit0 along Vref1 and dEdit1 along Vref2:
        /// reference (0,0,0), axes X and Y, offsets 30 and 15 give (30,15,0). DrawMeasure then
        /// recomputes both offsets from the new point, as unsigned values.
        /// </summary>
        void UpdatePositionFromBackground()
        {
            var p = points[iRefPoint].Point.Clone() as Point3D;
            _pNewPoint = p + Vref1 * dEdit0 + Vref2 * dEdit1;

            DrawPoints();
            DrawMeasure();
        }

        /// <summary>
        /// Re-places the hole from the current offsets using the object's edge direction. v0 runs
        /// from the reference point along the edge toward the hole's foot and v1 runs across it, so
        /// the hole stays on the same side of the reference point. A zero vector is replaced by a
        /// cross product with the depth axis. It returns 1.
        /// </summary>
        public int OnENTERKey()
        {
            int ret = 0;

            var P0 = ProcSurfaceObjectList.getProcSurfObjP1(_CurrentObject);
            var P1 = ProcSurfaceObjectList.getProcSurfObjP2(_CurrentObject);
            var axis = ProcSurfaceObjectList.getProcSurfObjDepthDirection(_CurrentObject);

            var pNew = _pNewPoint.Clone() as Point3D;
            var pRef = points[iRefPoint].Point.Clone() as Point3D;

            Vector3D v = new Vector3D(P0, P1);

            Segment3D s0 = new Segment3D(pNew + 1000 * v, pNew - 100 * v);
            Segment3D s1 = new Segment3D(pRef + 1000 * v, pRef - 100 * v);

            var p0 = pRef.ProjectTo(s0);
            var p1 = pNew.ProjectTo(s1);

            // Pushes the current offsets to the viewport's edit fields before the point is moved.
            this.singleViewportLayout.SetEdit(dEdit0, dEdit1);

            var v0 = new Vector3D(pRef, p1);
            var v1 = new Vector3D(pRef, p0);

            if (v0.IsZero)
                v0 = Vector3D.Cross(axis, v1);
            if (v1.IsZero)
                v1 = Vector3D.Cross(v0, axis);

            // Setting Length rescales each direction to the stored offset, so dEdit0 is measured
            // along the edge and dEdit1 across it.
            v0.Length = this.dEdit0;
            v1.Length = this.dEdit1;

            _pNewPoint = pRef + v0 + v1;

            DrawPoints();

            ret = 1;
            return ret;
        }
    }
}
