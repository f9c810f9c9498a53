/*
 * Drives interactive editing of the vertices of surface objects in a DesignViewport. Hovering
 * picks an object and loads its points, and a left click fixes that object. A second click either
 * grabs a vertex to move or inserts a point on the nearest edge, and a further click commits the
 * move. The mouse handlers share state (the points list, the current and reference indices, the
 * pending position _pNewPoint and the current segment), and each change is redrawn by rebuilding
 * the edit_layer spheres and the dimension lines on measure_layer. The two dimension values are
 * derived from the pending position by DrawMeasure, or typed in through SetEdit0, SetEdit1 and
 * OnENTERKey, which rebuild the position from them. Commits go through
 * ProcSurfaceObjectList.AlterObject and are logged in its actions list, after which the selection
 * is cleared and the points are reloaded.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections;
using UnfoldFileFormat;
using UnfoldSettings;


namespace ZenriVo
{
    /// <summary>
    /// Works as a three-level state machine: nothing selected (hover only), object selected
    /// (_bObjectSelected, insert mode), and point selected (_bPointSelected, move mode). Right
    /// click and Reset step back one level, by clearing the point flag first and otherwise the
    /// object flag.
    /// </summary>
    public class EditMode
    {
        private DesignViewport singleViewportLayout;
        /// <summary>
        /// Set by DrawPoints when the pending position coincides with an existing vertex. MouseMove
        /// then hides the measures instead of drawing them.
        /// </summary>
        bool IsVertex;

        #region private attributes
        /// <summary>
        /// Both values start at the grid step. In insert mode they are the distances from the
        /// pending point to the two ends of _SegCurrent. In move mode they are the offsets parallel
        /// and perpendicular to the object's P1-P2 line, measured from the reference point.
        /// </summary>
        double dEdit0, dEdit1;  // edit Min max Ratio 
        /// <summary>
        /// Rebuilt by UpdatePoints for the hovered object. A list index is stored as EntityData on
        /// each drawn sphere, so MouseDown can map a picked mesh back to its entry.
        /// </summary>
        IList<EditablePoint> points;
        /// <summary>
        /// Index into points of the vertex being moved, or the origin of the projection plane in
        /// insert mode. -1 means none.
        /// </summary>
        int iCurrentPoint;
        /// <summary>
        /// Index into points of the vertex that move-mode dimensions are measured from, drawn in
        /// blue. It can be cycled with GetNextRefPoint and GetPrevRefPoint.
        /// </summary>
        int iRefPoint;
        bool _bObjectSelected; // Indicate if an object was selected previously
        bool _bPointSelected;   // Indicate if a point was selected previously
        /// <summary>
        /// Null when nothing is pending. Moving a point, inserting and measuring all read it.
        /// </summary>
        Point3D _pNewPoint;     // point while selecting the new point position
        /// <summary>
        /// int.MaxValue in both coordinates means no location has been recorded yet.
        /// </summary>
        System.Drawing.Point _LastLocation; //to keep track of last mouse location in a floating situation
        string _LastProcSurfObj; // last object on which the mouse was on, use to draw the points in the bloc. 
        Point3D _3DLocation;  // 3D Location of the mouse
        /// <summary>
        /// Edge of the selected object nearest the mouse in insert mode, picked by GetNearestEdge.
        /// ProcessInsert only runs while it is set.
        /// </summary>
        Segment3D _SegCurrent;  // the current segment
        /// <summary>
        /// Records which dimension the user last typed. MouseMove clears it, and DrawMeasure uses
        /// it to send -1 in place of that field.
        /// </summary>
        EditedParam _CurrEdit; 
        bool bCanFocusOnFold;
        string _sWarningBordMini;

        // for snapping

        Surface selectedSurf;
        bool _bEditGeometry;

        #endregion private attributes
        #region public properties


        public bool EditGeometry
        { get { return _bEditGeometry; } set { _bEditGeometry = value; } }

        public string WarningBordMini
        {
            get
            { return _sWarningBordMini; }
            set
            { _sWarningBordMini = value; }
        }

        public string LastProcSurfObj
        { get { return _LastProcSurfObj; } set { _LastProcSurfObj = value; } }

        public bool CanFocusOnFold { get { return bCanFocusOnFold; } set { bCanFocusOnFold = value; } }

        #endregion public properties

        #region constructor & destructor

        /// <summary>
        /// Pushes the initial dimension values to the viewport and clears the edit layer before any
        /// point is drawn. The edit state starts at the hover level with no point or segment.
        /// </summary>
        public EditMode(DesignViewport singleViewportLayout)
        {
            dEdit0 = UserMode.GetGridStep();
            dEdit1 = dEdit0;
            this.singleViewportLayout = singleViewportLayout;
            singleViewportLayout.SetEdit(dEdit0, dEdit1);

            singleViewportLayout.ResetLayer("edit_layer");
            singleViewportLayout.ZoomFit();


            this.points = new List<EditablePoint>();
            this.iCurrentPoint = -1;
            this.iRefPoint = -1;
            this._bObjectSelected = false;
            this._bPointSelected = false;
            this._pNewPoint = null;
            this._LastLocation = new System.Drawing.Point(int.MaxValue, int.MaxValue);
            this._LastProcSurfObj = null;
            this._3DLocation = null;
            this._SegCurrent = null;
            IsTyping = false;
            selectedSurf = null;
            bCanFocusOnFold = true;
            this._sWarningBordMini = "";
            this._bEditGeometry = false;



        }
        /// <summary>
        /// Clears the measure layer and removes the edit layer. Then, for every object that still
        /// has a block in the viewport, paints every entity of that block LightCyan.
        /// </summary>
        public void Dispose()
        {
            singleViewportLayout.ResetLayer("measure_layer");
            if (singleViewportLayout.Layers.Contains("edit_layer"))
            {
                singleViewportLayout.Layers.Remove("edit_layer");
            }
            foreach (ProcSurfaceObject procSurf in ProcSurfaceObjectList.ProcSurfObj)
            {
                if (singleViewportLayout.Blocks.Contains(procSurf.ObjectName))
                {
                    int nCount = singleViewportLayout.Blocks[procSurf.ObjectName].Entities.Count();
                    for (int i = 0; i < nCount; i++)
                    {
                        singleViewportLayout.Blocks[procSurf.ObjectName].Entities[i].Color = Color.LightCyan;
                    }
                }
            }
        }
        #endregion constructor & destructor

        public bool IsTyping
        {
            get;
            set;
        }

        #region private 
        /// <summary>
        /// Commits a point move. The vertex at iCurrentPoint is replaced with _pNewPoint and an
        /// Edit action is logged. The selection then drops back to object level and the points are
        /// reloaded. Nothing happens when iCurrentPoint is out of range. Always returns 0.
        /// </summary>
        public int ProcessReplace()
        {
            int iRetVal = 0;
            if (iCurrentPoint > -1 && iCurrentPoint < points.Count())
            {
                EditablePoint currPoint = points[iCurrentPoint];

                // Runs before the indices are cleared, because currPoint and _pNewPoint are read
                // from the current selection.
                ProcSurfaceObjectList.AlterObject(currPoint.ProcSurfaceOjectName, currPoint.Point, _pNewPoint, 0, 0, AlterType.ReplacePoint);
                ProcSurfaceObjectList.AddObjectToActionsList(currPoint.ProcSurfaceOjectName, ActionType.Edit);
                iCurrentPoint = -1;
                iRefPoint = -1;
                _bPointSelected = false;
                _pNewPoint = null;
                UpdatePoints();
                singleViewportLayout.ResetLayer("measure_layer");
            }
            return iRetVal;
        }

        /// <summary>
        /// Commits a point insertion on _SegCurrent. The new point is passed as its distance from
        /// P0 along the segment, e.g. P0=(0,0,0) and _pNewPoint=(15,0,0) give dist 15. Requires a
        /// pending point, a current segment and a chosen index. Always returns 0.
        /// </summary>
        public int ProcessInsert()
        {
            int iRetVal = 0;
            if (_pNewPoint != null && _SegCurrent != null && iCurrentPoint > -1)
            {
                EditablePoint currPoint = points[iCurrentPoint];
                double dist = _SegCurrent.P0.DistanceTo(_pNewPoint);

                ProcSurfaceObjectList.AlterObject(currPoint.ProcSurfaceOjectName, _SegCurrent.P0, _SegCurrent.P1, dist, 0, AlterType.AddPoint);
                ProcSurfaceObjectList.AddObjectToActionsList(currPoint.ProcSurfaceOjectName, ActionType.Edit);
                iCurrentPoint = -1;
                iRefPoint = -1;
                _bPointSelected = false;
                _pNewPoint = null;

                UpdatePoints();

            }
            return iRetVal;
        }

        /// <summary>
        /// Has two cases. With a vertex grabbed, only that vertex is removed from its object. With
        /// just a current index set, which insert-mode hovering provides, the whole object is
        /// deleted and the editor resets. Always returns 0.
        /// </summary>
        public int ProcessDelete()
        {
            int iRetVal = 0;
            //case 1 : a bad point
            if (iCurrentPoint > -1 && iCurrentPoint < points.Count() && _bPointSelected)
            {
                EditablePoint currPoint = points[iCurrentPoint];

                ProcSurfaceObjectList.AlterObject(currPoint.ProcSurfaceOjectName, currPoint.Point, null, 0, 0, AlterType.RemovePoint);
                ProcSurfaceObjectList.AddObjectToActionsList(currPoint.ProcSurfaceOjectName, ActionType.Edit);
                iCurrentPoint = -1;
                iRefPoint = -1;
                _bPointSelected = false;
                _pNewPoint = null;
                UpdatePoints();

            }
            else if (iCurrentPoint > -1 && iCurrentPoint < points.Count())
            {
                EditablePoint currPoint = points[iCurrentPoint];
                // Deletes the object that owns the indexed point and logs a Delete action. Reset
                // then clears every index, because the points refer to an object that no longer
                // exists.
                ProcSurfaceObjectList.DeleteProcSurfaceObject(null, currPoint.ProcSurfaceOjectName, true);
                ProcSurfaceObjectList.AddObjectToActionsList(currPoint.ProcSurfaceOjectName, ActionType.Delete);
                this.Reset();
            }
            return iRetVal;
        }
        #endregion private

        /// <summary>
        /// return the layer to the intial setup, meaning initial objects no edition.
        /// </summary>
        public void Reset()

        {
            singleViewportLayout.ResetLayer("measure_layer");
            if (singleViewportLayout.Layers.Contains("edit_layer"))
            {
                singleViewportLayout.ResetLayer("edit_layer");
            }
            // Only one selection level is cleared per call, the point level first. A full return
            // to the hover state may take two calls.
            if (_bPointSelected)
            {
                _bPointSelected = false;
            }
            else if (_bObjectSelected)
            {
                _bObjectSelected = false;
            }
            iCurrentPoint = -1;
            iRefPoint = -1;
            _pNewPoint = null;
            // Reloads points for the last hovered object, so the edit layer still shows that
            // object's vertices unless _LastProcSurfObj was cleared.
            UpdatePoints();
            IsTyping = false;
            _sWarningBordMini = "";

            Display.SelectObject("", true);
            singleViewportLayout.Invalidate();
        }

        /// <summary>
        /// Return codes: 1 means a move was committed, 2 means a click landed off every vertex in
        /// object mode (an insert is committed if a segment was current), and 100 means a vertex
        /// was grabbed. Otherwise it returns 0. A right click steps back one selection level and
        /// returns 0.
        /// </summary>
        public int MouseDown(MouseEventArgs e, bool bMultipleSelection)
        {
            int iRetVal = 0;
            if (e.Button == MouseButtons.Left)
            {
                // Left clicks do nothing unless the mouse last hovered over an object.
                if (_LastProcSurfObj != null)
                {
                    if (!_bObjectSelected)
                    {
                        _bObjectSelected = true;
                        // The magnetic helper is given the object's name and the last 3D mouse
                        // position when the object becomes selected.
                        if (singleViewportLayout.MagneticMode != null)
                        {
                            singleViewportLayout.MagneticMode.UpdatePoints(_LastProcSurfObj, _3DLocation);
                        }
                    }
                    else if (!_bPointSelected)
                    {
                        // Picks only within edit_layer, so only the drawn vertex spheres and
                        // markers can be hit.
                        devDept.Eyeshot.Environment.SelectedItem oItem = ObjectSelection.GetItemUnderMouseCursor(singleViewportLayout, e.Location, "edit_layer", true);
                        if (oItem == null || oItem.Item == null)  //qand l'utilisator clique en  dehors d'un pli
                        {
                            if (_SegCurrent != null)
                            {
                                ProcessInsert();
                                _SegCurrent = null;
                            }
                            iRetVal = 2;   // concernne le clic le lors de l'insertion d'un nouveau point
                        }
                        // Cas du clic sur un objet
                        else if (e.Button.Equals(MouseButtons.Left))
                        {
                            Mesh pointMesh = oItem.Item as Mesh;
                            if (pointMesh != null)
                            {
                                EditablePoint PointThatWillBeMoved = null;
                                // EntityData holds the list index written by DrawPoints. The red
                                // cue sphere carries the same index as the vertex it marks.
                                int iEntityIndexPointThatWillBeMoved = (int)pointMesh.EntityData;
                                if (iEntityIndexPointThatWillBeMoved > -1)
                                {
                                    // Vertices shared with child objects' original edges or with a
                                    // parent folding object's end are rejected, so they cannot be
                                    // grabbed.
                                    if (IsEditableVertex(points[iEntityIndexPointThatWillBeMoved].Point, selectedSurf, points[iEntityIndexPointThatWillBeMoved].ProcSurfaceOjectName))
                                    {

                                        PointThatWillBeMoved = points[iEntityIndexPointThatWillBeMoved];
                                        iCurrentPoint = iEntityIndexPointThatWillBeMoved;
                                        iRefPoint = iCurrentPoint;
                                        // Cloned so that later changes to the pending position
                                        // leave the stored vertex untouched until ProcessReplace
                                        // commits.
                                        _pNewPoint = PointThatWillBeMoved.Point.Clone() as Point3D;
                                        _bPointSelected = true;
                                        DrawPoints();
                                        DrawMeasure();
                                        iRetVal = 100;


                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A third left click, while a vertex is grabbed, commits the move to the
                        // position tracked by MouseMove.
                        ProcessReplace();
                        iRetVal = 1;
                    }
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                if (_bPointSelected)
                {
                    _bPointSelected = false;
                }
                else if (_bObjectSelected)
                {
                    _bObjectSelected = false;
                }
                iCurrentPoint = -1;
                iRefPoint = -1;
                _pNewPoint = null;
                UpdatePoints();
            }
            return iRetVal;
        }


        /// <summary>
        /// Returns true when either input is null. Otherwise it returns false when currentPoint
        /// lies within the tolerance of a protected location: the original edge endpoints of any
        /// object whose parent block is sObjectName (or those endpoints shifted by the depth
        /// direction), or the folding end points of the parent object when it is a folding object
        /// (or those points shifted back by the depth direction).
        /// </summary>
        public bool IsEditableVertex(Point3D currentPoint, Surface surf, string sObjectName)
        {
            if (currentPoint != null && surf != null)
            {
                double dtol = UserMode._dTolerance;
                string sParentObjectName = ProcSurfaceObjectList.getParentObjectName(sObjectName);
                Vector3D procSurfDepthDir = ProcSurfaceObjectList.getProcSurfObjDepthDirection(sObjectName);
                Vector3D procSurfDepth = procSurfDepthDir.Clone() as Vector3D;
                // Flips the depth direction when it differs from the surface normal at (0,0) by
                // more than the tolerance, so the shifted copies lie on the far face of this
                // surface. The unmodified clone is used for the comparison.
                if (CustomLib3D.DistanceTo(procSurfDepth, surf.Normal(0, 0)) > dtol) procSurfDepthDir.Negate();

                foreach (ProcSurfaceObject pSO in ProcSurfaceObjectList.ProcSurfObj)
                {
                    if (pSO.ParentBlockName == sObjectName)
                    {
                        if (pSO.OrigEdgeP1.DistanceTo(currentPoint) < dtol ||
                            pSO.OrigEdgeP2.DistanceTo(currentPoint) < dtol ||
                            (pSO.OrigEdgeP1 + procSurfDepthDir).DistanceTo(currentPoint) < dtol ||
                            (pSO.OrigEdgeP2 + procSurfDepthDir).DistanceTo(currentPoint) < dtol)
                        {
                            return false;
                        }
                    }
                    else if (pSO.ObjectName == sParentObjectName && pSO.FoldingObject)
                    {
                        Point3D p1f, p2f;
                        pSO.getEndSurfaceFolding(out p1f, out p2f);
                        if (p1f.DistanceTo(currentPoint) < dtol ||
                            p2f.DistanceTo(currentPoint) < dtol ||
                            (p1f - procSurfDepthDir).DistanceTo(currentPoint) < dtol ||
                            (p2f - procSurfDepthDir).DistanceTo(currentPoint) < dtol)
                        {
                            return false;

                        }
                    }
                }

            }

            return true;
        }
        // processing mouse movement for current actions in the window.
        public int MouseMove(MouseEventArgs e, out bool IsTextOverlayVisible)
        {
            int iRetVal = 0;
            System.Drawing.Point location = new System.Drawing.Point(0, 0);
            string sProcObjName = "";
            IsTextOverlayVisible = true;
            _CurrEdit = EditedParam.None;
            if (!EditGeometry) return iRetVal;
            // Mouse positions over the viewport toolbar are ignored.
            if (e == null || !singleViewportLayout.ActiveViewport.ToolBar.Contains(e.Location))
            {
                if (e != null)
                {
                    double dtol = UserMode._dTolerance;
                    // Cas mode selection du point sur l'objet.
                    if (!_bObjectSelected)
                    {
                        location = e.Location;
                        // Display item 
                        devDept.Eyeshot.Environment.SelectedItem oItem = ObjectSelection.GetItemUnderMouseCursor(singleViewportLayout, location, true);
                        if (oItem != null
                            && oItem.Item != null
                            && oItem.Parents != null
                            && oItem.Parents.Count > 0)
                        {
                            // The hovered entity is mapped to its surface object through the name
                            // of its first parent block.
                            sProcObjName = oItem.Parents.First().BlockName;

                            if (!string.IsNullOrEmpty(sProcObjName))
                            {
                                int iIndex = ProcSurfaceObjectList.getProcSurfObjIndex(sProcObjName);
                                if (iIndex > -1)
                                {
                                    // Type-0 folding objects are highlighted with no vertices
                                    // loaded, so no points are drawn for them.
                                    if (ProcSurfaceObjectList.ProcSurfObj[iIndex].FoldingObject && ProcSurfaceObjectList.ProcSurfObj[iIndex].ObjectType == 0)
                                    {
                                        _LastProcSurfObj = sProcObjName;
                                        Display.SelectObject(sProcObjName, true);
                                        points.Clear();
                                        DrawPoints();
                                        iRetVal = 1;
                                    }
                                    else
                                    {
                                        Display.SelectObject("", true);
                                        _LastProcSurfObj = sProcObjName;
                                        _LastLocation = location;

                                        Point3D l3DLocation = singleViewportLayout.ScreenToWorld(location);
                                        if (l3DLocation != null)
                                        {
                                            // The points are only reloaded when the world position
                                            // moves by more than the tolerance. This keeps the
                                            // scene from being rebuilt on every tiny mouse motion.
                                            if (_3DLocation == null || _3DLocation.DistanceTo(l3DLocation) > dtol)
                                            {
                                                _3DLocation = l3DLocation.Clone() as Point3D;
                                                UpdatePoints();
                                                // chercher la surface du bloc
                                                Surface surf = oItem.Item as Surface;
                                                if (surf != null)
                                                    selectedSurf = surf.Clone() as Surface;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    _LastProcSurfObj = null;
                                }
                            }
                            else
                            {
                                _LastProcSurfObj = null;
                            }
                        }
                        else
                        {
                            _LastProcSurfObj = null;
                        }
                        IsTextOverlayVisible = false;
                    }
                    else if (_bPointSelected) // mode selction de la nouvelle position du point deplacé. 
                    {
                        if (IsTyping) return iRetVal;
                        int nsnap = UserMode.GetGridStep();
                        // Move mode projects the mouse onto the plane through the grabbed vertex
                        // whose normal is the object's depth direction, so the vertex stays on
                        // that plane.
                        Plane plane = new Plane(points[iCurrentPoint].Point, ProcSurfaceObjectList.getProcSurfObjDepthDirection(points[iCurrentPoint].ProcSurfaceOjectName));
                        Point3D pScreenPoint;
                        singleViewportLayout.ScreenToPlane(e.Location, plane, out pScreenPoint);
                        double dU, dV;
                        if (pScreenPoint != null && _3DLocation.DistanceTo(pScreenPoint) > dtol)
                        {
                            if (singleViewportLayout.MagneticMode != null)
                            {
                                singleViewportLayout.MagneticMode.IsInMagneticArea(ref pScreenPoint);
                                _3DLocation = pScreenPoint.Clone() as Point3D;
                                _pNewPoint = pScreenPoint.Clone() as Point3D;
                            }
                            else
                            {
                                _3DLocation = pScreenPoint.Clone() as Point3D;
                                plane.Project(pScreenPoint, out dU, out dV);
                                // Snaps down to the grid by integer division. For example, dU=17.8
                                // with nsnap=5 gives (int)17.8=17, 17/5=3, 3*5=15. Negative values
                                // round toward zero, so -17.8 becomes -15.
                                dU = (int)dU / nsnap * nsnap;
                                dV = (int)dV / nsnap * nsnap;
                                Point3D UV = plane.PointAt(dU, dV);
                                _pNewPoint = UV.Clone() as Point3D;
                            }
                            DrawPoints();
                            DrawMeasure();
                        }
                    }
                    else if (_bObjectSelected && points.Count() > 0)  // cas de l'insertion d'un point dans un pli entre 2 points.
                    {
                        if (IsTyping) return iRetVal;
                        int nsnap = UserMode.GetGridStep();
                        // Insert mode has no grabbed vertex, so point 0 becomes the plane origin.
                        // Setting this index also lets ProcessInsert and ProcessDelete act.
                        if (iCurrentPoint == -1) iCurrentPoint = 0;
                        Plane plane = new Plane(points[iCurrentPoint].Point, ProcSurfaceObjectList.getProcSurfObjDepthDirection(points[iCurrentPoint].ProcSurfaceOjectName));
                        Point3D pScreenPoint;
                        singleViewportLayout.ScreenToPlane(e.Location, plane, out pScreenPoint);
                        if (pScreenPoint != null && _3DLocation.DistanceTo(pScreenPoint) > dtol)
                        {
                            bool bIsInMagnectic = false;
                            if (singleViewportLayout.MagneticMode != null)
                            {
                                bIsInMagnectic = singleViewportLayout.MagneticMode.IsInMagneticArea(ref pScreenPoint);
                            }
                            _3DLocation = pScreenPoint.Clone() as Point3D;
                            _SegCurrent = GetNearestEdge(pScreenPoint);
                            if (bIsInMagnectic)
                            {
                                _pNewPoint = pScreenPoint.Clone() as Point3D;
                            }
                            else
                            {
                                Point3D p1 = pScreenPoint.ProjectTo(_SegCurrent);
                                // Clamps the projection to the segment. On a 40-long segment, a
                                // projection 45 from P0 becomes P1. The next line turns one that
                                // is 45 from P1 (past P0) into P0.
                                p1 = (p1.DistanceTo(_SegCurrent.P0) < _SegCurrent.Length) ? p1 : _SegCurrent.P1;
                                p1 = (p1.DistanceTo(_SegCurrent.P1) < _SegCurrent.Length) ? p1 : _SegCurrent.P0;

                                Vector3D V01 = new Vector3D(_SegCurrent.P0, _SegCurrent.P1);
                                // Snaps the distance from P0 down to the grid and re-places the
                                // point along P0→P1. For example, 23.4 with nsnap=5 gives 20.
                                double d0 = (int)p1.DistanceTo(_SegCurrent.P0) / nsnap * nsnap;
                                V01.Length = d0;
                                _pNewPoint = _SegCurrent.P0 + V01;
                            }
                            DrawPoints();
                            // When the pending point lands on an existing vertex, the measures are
                            // cleared and the overlay is hidden, since an insert there would have
                            // zero length.
                            if (IsVertex)
                            {
                                singleViewportLayout.ResetLayer("measure_layer");
                                IsTextOverlayVisible = false;
                            }
                            else
                            {
                                DrawMeasure();
                            }
                        }
                    }
                }
                else if (_LastLocation.X != int.MaxValue && _LastLocation.Y != int.MaxValue)
                {
                    // Without an event, it falls back to the last recorded screen location. It
                    // returns 0 when that object is no longer listed or has no block.
                    location = _LastLocation;
                    if (!string.IsNullOrEmpty(_LastProcSurfObj) && ProcSurfaceObjectList.getProcSurfObjIndex(_LastProcSurfObj) > -1 && singleViewportLayout.Blocks.Contains(_LastProcSurfObj))
                    {
                        sProcObjName = _LastProcSurfObj;
                        try
                        {
                            singleViewportLayout.Blocks[sProcObjName].Entities[0].Clone();
                        }
                        catch
                        {

                        }
                    }
                    else
                    {
                        return 0;
                    }

                }
            }


            return iRetVal;


        }
        /// <summary>
        /// Reloads the vertices of the last hovered object near _3DLocation into points. The
        /// drawing points from the same call are discarded, then the layer is redrawn.
        /// </summary>
        private void UpdatePoints()
        {
            points.Clear();
            IList<DrawingPoint> dp = new List<DrawingPoint>();
            ProcSurfaceObjectList.GetScenePoints(_LastProcSurfObj, _3DLocation, ref points, ref dp, 0);
            DrawPoints();
        }

        /// <summary>
        /// Rebuilds edit_layer from scratch on every call and recomputes IsVertex. Spheres use
        /// zoom-invariant wrappers so they keep their screen size.
        /// </summary>
        private void DrawPoints()
        {

            double dtol = UserMode._dTolerance;

            IsVertex = false;
            // Create the new Layer
            if (singleViewportLayout.Layers.Contains("edit_layer"))
            {
                singleViewportLayout.Layers.Remove("edit_layer");
            }
            singleViewportLayout.Layers.Add("edit_layer");

            double radius = singleViewportLayout.ActiveViewport.Camera.Far / 30;

            //Draw the last point edited

            for (int i = 0; i < points.Count(); i++)
            {
                // The grabbed vertex gets an extra, larger red sphere at its pending position, so
                // the old and new locations are both visible while moving.
                if (i == iCurrentPoint && _bPointSelected)
                {
                    Mesh cueSphere = Mesh.CreateSphere(9, 16, 16);
                    cueSphere.Translate(new Vector3D(new Point3D(0, 0, 0), _pNewPoint));
                    Color color = Color.Red;
                    cueSphere.EntityData = i;
                    ZoomInvariantMesh zoomed = new ZoomInvariantMesh(cueSphere);
                    zoomed.vp = singleViewportLayout;
                    singleViewportLayout.Entities.Add(zoomed, "edit_layer", color);
                }

                Mesh pSphere = Mesh.CreateSphere(7, 16, 16);
                pSphere.Translate(new Vector3D(new Point3D(0, 0, 0), points[i].Point));

                Color pColor;
                // Red marks the vertex that coincides with the pending point, blue the reference
                // point, and translucent green every other vertex. Red takes priority over blue.
                if (_pNewPoint != null && points[i].Point.DistanceTo(_pNewPoint) < dtol)
                {
                    pColor = Color.Red;
                    IsVertex = true;
                }
                else if (i == iRefPoint)
                {
                    pColor = Color.Blue;
                }
                else
                {
                    pColor = Color.FromArgb(128, 0, 255, 0);
                }
                pSphere.EntityData = i;
                ZoomInvariantMesh dd = new ZoomInvariantMesh(pSphere);
                dd.vp = singleViewportLayout;
                singleViewportLayout.Entities.Add(dd, "edit_layer", pColor);
            }

            // In insert mode, a flat green disc is drawn at the pending point when it is not on an
            // existing vertex. It lies in the plane normal to the depth direction and is marked
            // not selectable.
            if (!_bPointSelected && _pNewPoint != null && !IsVertex)
            {
                Vector3D normal = ProcSurfaceObjectList.getProcSurfObjDepthDirection(_LastProcSurfObj);
                Plane ConvexeLaplan = new Plane(_pNewPoint, normal);
                Circle ConvexeLeCercle = new Circle(ConvexeLaplan, _pNewPoint, 7);
                PlanarSurface ConvexeSphere = CustomLib3D.CreatePlanarSurface(ConvexeLeCercle, ConvexeLaplan);
                Color pColor = Color.FromArgb(128, 0, 255, 0);
                ConvexeSphere.Selectable = false;
                ZoomInvariantSurface zoomedSurf = new ZoomInvariantSurface(ConvexeSphere);
                zoomedSurf.vp = singleViewportLayout;
                singleViewportLayout.Entities.Add(zoomedSurf, "edit_layer", pColor);
            }

            singleViewportLayout.Invalidate();
        }



        /// <summary>
        /// Redraws the two dimension lines for the pending point and stores their lengths in dEdit0
        /// and dEdit1. In insert mode it measures to the two ends of _SegCurrent. In move mode it
        /// measures from the reference point, parallel and perpendicular to the object's P1-P2
        /// line. Does nothing without a pending point.
        /// </summary>
        private void DrawMeasure()
        {
            if (_pNewPoint == null) return;
            singleViewportLayout.ResetLayer("measure_layer");
            Point3D P0 = ProcSurfaceObjectList.getProcSurfObjP1(_LastProcSurfObj);
            Point3D P1 = ProcSurfaceObjectList.getProcSurfObjP2(_LastProcSurfObj);
            Vector3D procSurfNormal = ProcSurfaceObjectList.getProcSurfObjDepthDirection(_LastProcSurfObj);
            Point3D mPoint = _pNewPoint.Clone() as Point3D;
            if (_SegCurrent != null && !_bPointSelected)
            {
                dEdit0 = mPoint.DistanceTo(_SegCurrent.P0);
                dEdit1 = mPoint.DistanceTo(_SegCurrent.P1);
                // The dimension lines are offset 12 units sideways from the segment, perpendicular
                // to both the segment and the depth direction.
                Vector3D cross = Vector3D.Cross(procSurfNormal, new Vector3D(_SegCurrent.P0, _SegCurrent.P1));
                cross.Length = 12;
                singleViewportLayout.DrawMeasure(mPoint, _SegCurrent.P0, cross, false, OverlayTextType.ttEdit0);
                singleViewportLayout.DrawMeasure(mPoint, _SegCurrent.P1, cross, false, OverlayTextType.ttEdit1);
            }
            else if (iRefPoint >= 0)
            {
                Point3D P0ref = points[iRefPoint].Point.Clone() as Point3D;
                Vector3D directionProject = new Vector3D(P0, P1);
                // Long lines through the pending point and through the reference point, parallel
                // to P1-P2. Each spans from +1000 to -100 times the P1-P2 vector.
                Segment3D newSeg = new Segment3D(mPoint + 1000 * directionProject, mPoint - 100 * directionProject);
                Segment3D refSeg = new Segment3D(P0ref + 1000 * directionProject, P0ref - 100 * directionProject);
                Point3D projectOnSeg = P0ref.ProjectTo(newSeg);
                Point3D projectOnRefSeg = mPoint.ProjectTo(refSeg);
                // Example with P1-P2 along X, the reference at (0,0) and the pending point at
                // (30,10): projectOnSeg is (0,10), so dEdit0=30, and projectOnRefSeg is (30,0), so
                // dEdit1=10.
                Vector3D direction = new Vector3D(projectOnRefSeg, mPoint);

                // calcul du premier edit
                dEdit0 = mPoint.DistanceTo(projectOnSeg);
                // When both points lie on one line parallel to P1-P2, the projection vector is
                // zero. An offset is then built perpendicular to the line joining them, unless
                // that distance is also zero.
                if (direction.IsZero && dEdit0!=0) direction = Vector3D.Cross(new Vector3D(mPoint, P0ref), procSurfNormal);
                direction.Length = 12;
                singleViewportLayout.DrawMeasure(mPoint, projectOnSeg, direction, false, OverlayTextType.ttEdit0);

                // calcul du second Edit 
                Vector3D mVect = new Vector3D(projectOnSeg, mPoint);
                dEdit1 = mPoint.DistanceTo(projectOnRefSeg);
                if (mVect.IsZero && dEdit1 != 0) mVect = Vector3D.Cross(procSurfNormal, new Vector3D(mPoint, P0ref));
              
                mVect.Length = 12;
                singleViewportLayout.DrawMeasure(mPoint, projectOnRefSeg, mVect, false, OverlayTextType.ttEdit1);


            }
            // The field named by _CurrEdit is sent as -1, so only the other computed value is
            // pushed to the viewport.
            switch (_CurrEdit)
            {
                case EditedParam.Edit0:
                    singleViewportLayout.SetEdit(-1, dEdit1);
                    break;
                case EditedParam.Edit1:
                    singleViewportLayout.SetEdit(dEdit0, -1);
                    break;
                default:
                    singleViewportLayout.SetEdit(dEdit0, dEdit1);
                    break;
            }
        }


        /// <summary>
        /// Scans the surface edges. An edge starting at the vertex becomes seg1, and one ending
        /// there becomes seg0, with later matches replacing earlier ones. Returns 0 only when both
        /// are found, otherwise -1.
        /// </summary>
        int FindEdges(Point3D vertex, Surface surf, ref Segment3D seg0, ref Segment3D seg1)
        {
            double dtol = UserMode._dTolerance;
            seg0 = null;
            seg1 = null;
            if (surf != null && vertex != null)
            {
                ICurve[] Edges = surf.ExtractEdges();
                foreach (ICurve c in Edges)
                {
                    if (c.StartPoint.DistanceTo(vertex) < dtol)
                        seg1 = new Segment3D(c.StartPoint, c.EndPoint);
                    else if (c.EndPoint.DistanceTo(vertex) < dtol)
                        seg0 = new Segment3D(c.StartPoint, c.EndPoint);
                }
            }
            if (seg0 != null && seg1 != null) return 0;
            return -1;
        }

        /// <summary>
        /// Commits from the typed dimensions. In insert mode the point goes dEdit0 along P0→P1 and
        /// is inserted, returning 0. In move mode the point is rebuilt from the reference point and
        /// replaced, returning 1.
        /// </summary>
        public int OnENTERKey()
        {
            int iRetVal = 0;
            IsTyping = false;
            if (_SegCurrent != null && !_bPointSelected)
            {
                Vector3D p01 = new Vector3D(_SegCurrent.P0, _SegCurrent.P1);
                p01.Length = dEdit0;
                _pNewPoint = _SegCurrent.P0 + p01;
                DrawPoints();
                DrawMeasure();
                ProcessInsert();
            }
            else if (_bPointSelected)
            {

                Point3D SegmentP0 = ProcSurfaceObjectList.getProcSurfObjP1(_LastProcSurfObj);
                Point3D SegmentP1 = ProcSurfaceObjectList.getProcSurfObjP2(_LastProcSurfObj);
                Vector3D depthDir = ProcSurfaceObjectList.getProcSurfObjDepthDirection(_LastProcSurfObj);
                Point3D mPoint = _pNewPoint.Clone() as Point3D;
                Point3D pRefPoint = points[iRefPoint].Point.Clone() as Point3D;
                Vector3D directionProject = new Vector3D(SegmentP0, SegmentP1);
                Segment3D newSeg = new Segment3D(mPoint + 1000 * directionProject, mPoint - 100 * directionProject);
                Segment3D refSeg = new Segment3D(pRefPoint + 1000 * directionProject, pRefPoint - 100 * directionProject);
                Point3D projectOnSeg = pRefPoint.ProjectTo(newSeg);
                Point3D projectOnRefSeg = mPoint.ProjectTo(refSeg);
                singleViewportLayout.SetEdit(dEdit0, dEdit1);
                // The signs follow the current mouse position relative to the reference point.
                // With the reference at (0,0), the mouse at (-30,10) and typed values 25 and 5,
                // the result is (-25,5).
                Vector3D directionHori = new Vector3D(pRefPoint, projectOnRefSeg);
                Vector3D directionVert = new Vector3D(pRefPoint, projectOnSeg);
                // When the pending point is on a line through the reference, one direction is
                // zero. It is rebuilt from the other direction and the depth direction, so both
                // offsets still apply.
                if (directionHori.IsZero)
                    directionHori = Vector3D.Cross(depthDir, directionVert);
                if (directionVert.IsZero)
                    directionVert = Vector3D.Cross(directionHori, depthDir);
                directionHori.Length = dEdit0;
                directionVert.Length = dEdit1;
                _pNewPoint = pRefPoint + directionHori + directionVert;
                DrawPoints();
                ProcessReplace();
                iRetVal = 1;
            }
            return iRetVal;
        }

        /// <summary>
        /// Typing a value a second time in a row only clears the typed state, leaving the position
        /// unchanged. In insert mode the other distance becomes the rest of the segment. For
        /// example, length 40 with value 15 gives dEdit1 = 25.
        /// </summary>
        public int SetEdit0(double value)
        {
            if (_CurrEdit == EditedParam.Edit0)
            {
                _CurrEdit = EditedParam.None;
                return 0;
            }
            dEdit0 = value;
            if (_SegCurrent != null && !_bPointSelected)
            {
                dEdit1 = _SegCurrent.Length - dEdit0;
            }
            _CurrEdit = EditedParam.Edit0;
            UpdatePosition();
            return 0;
        }

        /// <summary>
        /// Mirror of SetEdit0 for the second dimension. In insert mode, dEdit0 becomes the segment
        /// length minus the value. Always returns 0.
        /// </summary>
        public int SetEdit1(double value)
        {
            if (_CurrEdit == EditedParam.Edit1)
            {
                _CurrEdit = EditedParam.None;
                return 0;
            }
            dEdit1 = value;
            if (_SegCurrent != null && !_bPointSelected)
            {
                dEdit0 = _SegCurrent.Length - dEdit1;
            }
            _CurrEdit = EditedParam.Edit1;
            UpdatePosition();
            return 0;
        }

        /// <summary>
        /// Moves the pending point to match dEdit0 and dEdit1 without committing, using the same
        /// construction as OnENTERKey, then redraws the points and measures.
        /// </summary>
        private void UpdatePosition()
        {
            if (_SegCurrent != null && !_bPointSelected)
            {
                Vector3D p01 = new Vector3D(_SegCurrent.P0, _SegCurrent.P1);
                p01.Length = dEdit0;
                _pNewPoint = _SegCurrent.P0 + p01;
                DrawPoints();
                DrawMeasure();
            }
            else if (_bPointSelected)
            {
                Point3D SegmentP0 = ProcSurfaceObjectList.getProcSurfObjP1(_LastProcSurfObj);
                Point3D SegmentP1 = ProcSurfaceObjectList.getProcSurfObjP2(_LastProcSurfObj);
                Vector3D depthDir = ProcSurfaceObjectList.getProcSurfObjDepthDirection(_LastProcSurfObj);
                Point3D mPoint = _pNewPoint.Clone() as Point3D;
                Point3D pRefPoint = points[iRefPoint].Point.Clone() as Point3D;
                Vector3D directionProject = new Vector3D(SegmentP0, SegmentP1);
                Segment3D newSeg = new Segment3D(mPoint + 1000 * directionProject, mPoint - 100 * directionProject);
                Segment3D refSeg = new Segment3D(pRefPoint + 1000 * directionProject, pRefPoint - 100 * directionProject);
                Point3D projectOnSeg = pRefPoint.ProjectTo(newSeg);
                Point3D projectOnRefSeg = mPoint.ProjectTo(refSeg);
                Vector3D directionHori = new Vector3D(pRefPoint, projectOnRefSeg);
                Vector3D directionVert = new Vector3D(pRefPoint, projectOnSeg);
                if (directionHori.IsZero)
                    directionHori = Vector3D.Cross(depthDir, directionVert);
                if (directionVert.IsZero)
                    directionVert = Vector3D.Cross(directionHori, depthDir);
                directionHori.Length = dEdit0;
                directionVert.Length = dEdit1;
                _pNewPoint = pRefPoint + directionHori + directionVert;
                DrawPoints();
                DrawMeasure();
            }
        }


        /// <summary>
        /// Linear search by EntityIndex. Returns the first matching list index and sets
        /// CurrentPoint, or returns -1 and null.
        /// </summary>
        private int GetPoint(int iEntityIndex, out EditablePoint CurrentPoint)
        {
            CurrentPoint = null;
            for (int i = 0; i < points.Count(); i++)
            {
                if (points[i].EntityIndex == iEntityIndex)
                {
                    CurrentPoint = points[i];
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns the nearest vertex, skipping the point itself and its two neighbours on the
        /// closed outline. With 5 points and index 0, only 2 and 3 are compared. Fewer than 4
        /// points give -1.
        /// </summary>
        private int GetClosestPoint(int iPointIndex)
        {
            double dRet = -1;
            double dtmp;
            int iRet = -1;
            int iPrev = (iPointIndex > 0) ? iPointIndex - 1 : points.Count() - 1;
            int iNext = (iPointIndex < points.Count() - 1) ? iPointIndex + 1 : 0;
            for (int i = 0; i < points.Count(); i++)
            {
                if (i != iPointIndex && i != iPrev && i != iNext)
                {
                    dtmp = points[i].Point.DistanceTo(points[iPointIndex].Point);
                    if (dRet == -1 || dtmp < dRet)
                    {
                        iRet = i;
                        dRet = dtmp;
                    }
                }
            }
            return iRet;
        }

        /// <summary>
        /// Only acts while a vertex is grabbed or a segment is current. The reference index
        /// advances and wraps from the last point, or from -1, to 0.
        /// </summary>
        public void GetNextRefPoint()
        {
            if (_bPointSelected || _SegCurrent != null)
            {
                if (iRefPoint > -1 && iRefPoint < points.Count() - 1)
                {
                    iRefPoint += 1;
                }
                else
                {
                    iRefPoint = 0;
                }
                DrawPoints();
                DrawMeasure();
            }
        }

        /// <summary>
        /// Steps the reference index back, wrapping from 0 or -1 to the last point. With no points
        /// it becomes -1.
        /// </summary>
        public void GetPrevRefPoint()
        {
            if (_bPointSelected || _SegCurrent != null)
            {
                if (iRefPoint > 0)
                {
                    iRefPoint -= 1;
                }
                else
                {
                    iRefPoint = points.Count() - 1;
                }
                DrawPoints();
                DrawMeasure();
            }
        }

        /// <summary>
        /// Treats the points as a closed outline, including the closing edge from last to first.
        /// Returns null when there are no points. The first edge is the starting candidate, with
        /// its perpendicular distance as the best so far.
        /// </summary>
        Segment3D GetNearestEdge(Point3D pCurrentPoint)
        {
            double dtmp;
            double dRet = -1;
            Segment3D pRet = null;
            Segment3D pseg;
            double dtol = UserMode._dTolerance;
            int dsnap = UserMode.GetGridStep();
            for (int i = 0; i < points.Count(); ++i)
            {
                // Pour le prochain snap grid , il faut depasser le point de la moitie
                if (i == points.Count() - 1)
                {
                    pseg = new Segment3D(points[i].Point, points[0].Point);
                }
                else
                {
                    pseg = new Segment3D(points[i].Point, points[i + 1].Point);
                }
                if (pRet == null)
                {
                    pRet = pseg.Clone() as Segment3D;
                    dRet = pCurrentPoint.DistanceTo(pCurrentPoint.ProjectTo(pseg));
                }
                else
                {
                    Point3D p = pCurrentPoint.ProjectTo(pseg);
                    Segment3D tmpSeg = pseg.Clone() as Segment3D;
                    tmpSeg.ExtendTo(p);
                    // A later edge counts only if extending it to the projection moves each end by
                    // less than one grid step, so the projection falls on the edge or just past
                    // its ends.
                    if (tmpSeg.P0.DistanceTo(pseg.P0) < dsnap
                        && tmpSeg.P1.DistanceTo(pseg.P1) < dsnap)
                    {
                        dtmp = pCurrentPoint.DistanceTo(p);
                        // The candidate replaces the best when it is not more than the tolerance
                        // farther away, so near-ties go to the later edge.
                        if (dtmp - dRet < dtol)
                        {
                            pRet = pseg.Clone() as Segment3D;
                            dRet = dtmp;
                        }
                    }
                    else
                    {
                        dtmp = 0;
                    }
                }
            }
            return pRet;
        }

        /// <summary>
        /// UseSuggestedRadius selects the computation: 1 runs EditRadiusComputing1 and 2 runs
        /// EditRadiusComputing2. Either is started as work on
        /// ProcSurfaceObjectList.SingleViewportLayout. Any other setting, or null parameters, does
        /// nothing.
        /// </summary>
        public void ObjectsRadiusEdit(List<EditRadius> parameters)
        {
            if (parameters != null)
            {
                if (UserMode.UseSuggestedRadius == 1)
                {
                    EditRadiusComputing1 rC = new EditRadiusComputing1(parameters);
                    ViewportManager.StartWork(ProcSurfaceObjectList.SingleViewportLayout, rC);
                }
                else if (UserMode.UseSuggestedRadius == 2)
                {
                    EditRadiusComputing2 rC = new EditRadiusComputing2(parameters);
                    ViewportManager.StartWork(ProcSurfaceObjectList.SingleViewportLayout, rC);
                }

            }

        }

    }//end class
}
