/*
 * Previews and applies a rectangular notch at a corner of a processed surface object's contour,
 * drawn in an Eyeshot viewport. MouseMove finds the object under the cursor (or replays the last
 * one). It then finds the nearest contour corner and the two edges meeting there, and keeps the
 * edge nearest the cursor. ComputeNotch first clamps width, offset and depth through CheckNotch,
 * then draws the preview on "notch_layer". A left click runs Process, which alters the object,
 * queues an unfold action and saves the parameters to the registry. Process acts only after
 * MouseMove has set _pCorner, _edge and _sCurrentObjectName, and it clears them afterwards.
 */
using Common;
using Common.RegistryManager;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Common.Enums;
using Entity = devDept.Eyeshot.Entities.Entity;
using System.Drawing.Drawing2D;
using UnfoldSettings;
using UnfoldFileFormat;

namespace ZenriVo
{
    /// <summary>
    /// Carries the current width, depth and offset to subscribers whenever the values are reloaded,
    /// reset or adjusted by CheckNotch.
    /// </summary>
    public delegate void NotchParametersResetHandler(NotchParametersResetEventArgs args);


    public class NotchMode
    {
        public event NotchParametersResetHandler ParametersReset;
        /// <summary>
        /// Raises ParametersReset only when a handler is attached; with no subscribers the values
        /// change silently.
        /// </summary>
        public void OnParametersReset(NotchParametersResetEventArgs args)
        {
            if (this.ParametersReset != null)
                this.ParametersReset(args);
        }

        /// <summary>
        /// The int.MaxValue pair marks that no object has been hovered yet, which MouseMove(null)
        /// checks before replaying a location.
        /// </summary>
        private System.Drawing.Point _LastLocation = new System.Drawing.Point(int.MaxValue, int.MaxValue);
        /// <summary>
        /// Block name of the last processed surface object under the cursor; MouseMove(null) uses
        /// it to rebuild the preview without a mouse event.
        /// </summary>
        private string _LastProcSurfObj = "";

        private DesignViewport singleViewportLayout;

        /// <summary>
        /// Loads the saved parameters with defaults 50, 5 and 10. Only a decimal point is allowed,
        /// so a value such as "-3" or "1,5" fails to parse and TryParse leaves 0, which the next
        /// lines then replace with the grid step.
        /// </summary>
        public NotchMode(DesignViewport singleViewportLayout)
        {
            this.singleViewportLayout = singleViewportLayout;

            Double.TryParse(RegistryMgr.GetParameter("NotchWidth", "50", false), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _dWidth);
            Double.TryParse(RegistryMgr.GetParameter("NotchDepth", "5", false), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _dDepth);
            Double.TryParse(RegistryMgr.GetParameter("NotchOffset", "10", false), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _dOffset);
            Double tol = UserMode._dTolerance;

            // Any value below the tolerance, including a failed parse, falls back to the grid step
            // so the notch never starts with zero size.
            _dWidth = (_dWidth < tol)? UserMode.GetGridStep() :_dWidth;
            _dDepth = (_dDepth < tol)? UserMode.GetGridStep() :_dDepth;
            _dOffset = (_dOffset < tol)? UserMode.GetGridStep() :_dOffset;

            singleViewportLayout.SetNotch(_dWidth, _dDepth, _dOffset);

            // The preview layer must exist before the first DrawNotchLines call; DrawNotchLines
            // recreates it on every redraw anyway.
            if (!singleViewportLayout.Layers.Contains("notch_layer"))
            {
                singleViewportLayout.Layers.Add("notch_layer");
            }

            // No corner or edge is selected yet, so Process does nothing until MouseMove finds
            // one.
            _IsKeyboardWriting = false;
            _pCorner = null;
            _edge = null;
            _vDepth = null;
            _bInteriorFace = true;
        }

        /// <summary>
        /// Removes the preview and the measurements. It is not an IDisposable implementation; Reset
        /// calls it to clear the view.
        /// </summary>
        public void Dispose()
        {
            singleViewportLayout.ResetLayer("measure_layer");

            if (singleViewportLayout.Layers.Contains("notch_layer"))
            {
                singleViewportLayout.Layers.Remove("notch_layer");
            }
        }

        /// <summary>
        /// Commits the previewed notch only when a corner has been found and width and offset are
        /// non-negative. It always returns NOERROR and always clears the keyboard-entry flag.
        /// </summary>
        public Int32 Process()
        {
            Int32 iRet = (Int32)Error.NOERROR;

            if (_pCorner != null && 
                _dWidth >= 0.0 &&
                _dOffset >= 0.0) 
            {
                // Builds the edge direction pointing away from the corner. Example: edge
                // (0,0,0)-(100,0,0) with the corner at P0 gives (100,0,0); with offset 10 and
                // width 50 the notch runs from (10,0,0) to (60,0,0).
                Vector3D vOutDir = (_edge.P0.DistanceTo(_pCorner) < UserMode._dTolerance) ? 
                    new Vector3D(_edge.P0, _edge.P1) : new Vector3D(_edge.P1, _edge.P0);

                Vector3D vOffset = (vOutDir.Clone() as Vector3D);
                vOffset.Length = _dOffset;
                Vector3D vWidth = (vOutDir.Clone() as Vector3D);
                vWidth.Length = _dWidth;
                
                if (_sCurrentObjectName != null)
                {
                    // The original exterior contour is saved before AlterObject changes the
                    // object.
                    UnfoldFileFormat.ProcSurfaceObjectList.SaveExtContourOrig(_sCurrentObjectName);
                }

                Vector3D vDepth = (_vDepth.Clone() as Vector3D);

                // The notch start and end points along the edge match the preview's pStart and p3.
                // The depth vector comes from the last ComputeNotch call.
                UnfoldFileFormat.ProcSurfaceObjectList.AlterObject(
                    _sCurrentObjectName, 
                    _pCorner + vOffset, 
                    _pCorner + vOffset + vWidth, 
                    _dDepth,
                    0.0,
                    0,
                    vDepth);

                UnfoldFileFormat.ProcSurfaceObjectList.AddObjectToActionsList(_sCurrentObjectName, ActionType.UnFold);
                
                // Stored with two decimals in invariant culture so the constructor and the
                // right-click path can parse them back with AllowDecimalPoint.
                Common.RegistryManager.RegistryMgr.SaveParameter("NotchWidth", String.Format(CultureInfo.InvariantCulture, "{0:0.00}", _dWidth), false);
                Common.RegistryManager.RegistryMgr.SaveParameter("NotchDepth", String.Format(CultureInfo.InvariantCulture, "{0:0.00}", _dDepth), false);
                Common.RegistryManager.RegistryMgr.SaveParameter("NotchOffset", String.Format(CultureInfo.InvariantCulture, "{0:0.00}", _dOffset), false);

                // Clearing the selection keeps a second left click from applying the same notch
                // again until MouseMove picks a corner.
                _pCorner = null;
                _edge = null;
                _sCurrentObjectName = null;
            }

            _IsKeyboardWriting = false;
            return iRet;
        }

        /// <summary>
        /// Removes the preview layers and forces a redraw so the removal shows at once.
        /// </summary>
        public void Reset()
        {
            Dispose();
            singleViewportLayout.Invalidate();
        }

        /// <summary>
        /// Each setter also sets the keyboard-entry flag and recomputes the preview. CheckNotch may
        /// therefore adjust the grid-step values before the event reports them.
        /// </summary>
        public void ResetParameters() 
        {
            // normal mode grid step
            SetNotchWidth(System.Convert.ToDouble(UserMode.GetGridStep()));
            SetNotchDepth(System.Convert.ToDouble(UserMode.GetGridStep()));
            SetNotchOffset(System.Convert.ToDouble(UserMode.GetGridStep()));

            NotchParametersResetEventArgs args = new NotchParametersResetEventArgs();
            args.NotchWidth = _dWidth;
            args.NotchDepth = _dDepth;
            args.NotchOffset = _dOffset;
            this.OnParametersReset(args);
        }

        /// <summary>
        /// A left click commits. A right click discards typed or clamped values, restores the saved
        /// ones, notifies listeners and rebuilds the preview at the last hover position. Other
        /// buttons do nothing and return NOERROR.
        /// </summary>
        public Int32 MouseDown(MouseEventArgs e, bool bMultipleSelection)
        {
            Int32 iRet = (Int32)Error.NOERROR;

            if (e.Button == MouseButtons.Left)
            {
                this.Process();
            }
            else if (e.Button == MouseButtons.Right)
            {
                // Unlike the constructor, there is no grid-step fallback here, so a value that
                // fails to parse stays 0.
                Double.TryParse(RegistryMgr.GetParameter("NotchWidth", "50", false),
                    NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture,
                    out _dWidth);
                Double.TryParse(RegistryMgr.GetParameter("NotchDepth", "5", false),
                    NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture,
                    out _dDepth);
                Double.TryParse(RegistryMgr.GetParameter("NotchOffset", "10", false),
                    NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture,
                    out _dOffset);

                NotchParametersResetEventArgs args = new NotchParametersResetEventArgs();
                args.NotchWidth = _dWidth;
                args.NotchDepth = _dDepth;
                args.NotchOffset = _dOffset;
                this.OnParametersReset(args);

                // A null event makes MouseMove reuse _LastLocation and _LastProcSurfObj instead of
                // a new cursor position.
                MouseMove(null);
                iRet = (Int32)Error.MOUSE_LBUTTONDOWN;
            }
            

            return iRet;
        }

        /// <summary>
        /// Returns MOUSE_NOPROCSURFACE_SELECTED when no object is resolved, and
        /// MOUSE_NOCOMPATIBLE_SEGMENTS_FOUND when the corner's two edges cannot be matched.
        /// </summary>
        public Int32 MouseMove(MouseEventArgs e)
        {
            Int32 iRet = (Int32)Error.NOERROR;

            Point pMouse = new Point(0, 0);
            string sNewObjSel = "";
            Surface Face = null;

            // The flag only changes the returned code; the preview is still recomputed, and a
            // later error code can replace this one.
            if (_IsKeyboardWriting)
            {
                iRet = (Int32)Error.MOUSE_KEYBOARDWRITING;
            }

            // Cursor positions over the viewport toolbar resolve no object, so they end with the
            // no-selection code.
            if (e == null || !singleViewportLayout.ActiveViewport.ToolBar.Contains(e.Location))
            {
                if (e != null)
                {
                    pMouse = e.Location;

                    // The first parent's block name identifies the processed surface object that
                    // owns the picked entity.
                    devDept.Eyeshot.Environment.SelectedItem item = ObjectSelection.GetItemUnderMouseCursor(
                        singleViewportLayout,
                        pMouse, true);

                    if (item != null && item.Item != null && item.Parents != null && item.Parents.Count > 0)
                    {
                        sNewObjSel = item.Parents.First().BlockName;
                        if (!String.IsNullOrEmpty(sNewObjSel))
                        {
                            _LastProcSurfObj = sNewObjSel;
                            _LastLocation = pMouse;

                            // If ScreenToWorld returns null, _3DLocation keeps the point from an
                            // earlier call.
                            Point3D p3d = singleViewportLayout.ScreenToWorld(pMouse);
                            if (p3d != null)
                            {
                                _3DLocation = p3d.Clone() as Point3D;
                            }

                            Surface sf = item.Item as Surface;
                            if (sf != null)
                            {
                                Face = sf.Clone() as Surface;
                            }
                        }
                    }
                }
                else if (_LastLocation.X != int.MaxValue &&
                     _LastLocation.Y != int.MaxValue)
                {
                    // Replay path: the last object must still exist as a block and in the object
                    // list. The block's first entity serves as the face, and any exception leaves
                    // Face null.
                    pMouse = _LastLocation;

                    if (!String.IsNullOrEmpty(_LastProcSurfObj) &&
                            singleViewportLayout.Blocks.Contains(_LastProcSurfObj) &&
                            UnfoldFileFormat.ProcSurfaceObjectList.getProcSurfObjIndex(_LastProcSurfObj) > -1) 
                    {
                                
                        sNewObjSel = _LastProcSurfObj;

                        try
                        {
                            Face = singleViewportLayout.Blocks[sNewObjSel].Entities[0].Clone() as Surface;
                        }
                        catch
                        {
                        }
                    
                    }
                }
                else
                {
                    // Nothing has been hovered yet, so there is nothing to preview.
                    return (Int32)Error.NOERROR;
                }
            }

            if (!String.IsNullOrEmpty(sNewObjSel) &&
                _3DLocation != null)
            {
                ProcSurfaceObject pso = ProcSurfaceObjectList.getProcSurObjByName(sNewObjSel);

                // Folding objects and objects whose block is gone get no notch preview.
                if (pso != null &&
                pso.FoldingObject == false &&
                singleViewportLayout.Blocks.Contains(sNewObjSel))
                {
                    // tolerance
                    Double tol = UserMode._dTolerance;

                    // planes of both interior and exterior faces
                    Plane iFace = new Plane(pso.OrigEdgeP1, -1.0 * pso.DepthDirection);
                    // The interior plane passes through OrigEdgeP1 facing against the depth
                    // direction. The exterior plane is shifted by the full depth vector.
                    Plane eFace = new Plane(pso.OrigEdgeP1 + pso.DepthDirection, pso.DepthDirection);

                    // proj of location on both faces
                    Point2D whereItFallsIFace = iFace.Project(_3DLocation);
                    // The distance from a point to its projection onto a plane is its
                    // perpendicular distance. bFarFromIFace is therefore true when the cursor is
                    // nearer the interior plane.
                    Point2D whereItFallsEFace = eFace.Project(_3DLocation);

                    // is far from interior or exterior face?
                    bool bFarFromIFace = iFace.PointAt(whereItFallsIFace).DistanceTo(_3DLocation) <
                        eFace.PointAt(whereItFallsEFace).DistanceTo(_3DLocation);

                    // depth direction
                    Vector3D vDepth = (pso.DepthDirection.Clone() as Vector3D);
                    // Normalized so the normal comparison below is independent of the object's
                    // thickness.
                    vDepth.Normalize();

                    // look for a located surface inside the solid
                    foreach (Entity entity in singleViewportLayout.Blocks[sNewObjSel].Entities)
                    {
                        // The match is on the exact type name, so only entities whose runtime type
                        // is PlanarSurface are checked.
                        if (entity.GetType().Name == "PlanarSurface")
                        {
                            PlanarSurface ps = entity as PlanarSurface;
                            // When nearer the interior plane, the face whose normal points against
                            // the depth direction is taken; otherwise the one along it. If neither
                            // matches, the hovered surface stays in Face.
                            if (((bFarFromIFace &&
                                UnfoldFileFormat.CustomLib3D.DistanceTo(ps.Plane.AxisZ, -1.0 * vDepth) < tol) ||
                                (!bFarFromIFace &&
                                UnfoldFileFormat.CustomLib3D.DistanceTo(ps.Plane.AxisZ, vDepth) < tol)))
                            {
                                Face = ps as PlanarSurface;
                                break;
                            }
                        }
                    }

                    // Reset before FindEdges, which overwrites it through its ref parameter.
                    _bInteriorFace = true;
                    // find interior surface closest corner
                    Point3D pCorner = UnfoldFileFormat.ProcSurfaceObjectList.FindClosestCorner(_3DLocation, Face, sNewObjSel);
                    if (pCorner != null)
                    {
                        bool bOk = false;
                        Segment3D seg0 = new Segment3D();
                        Segment3D seg1 = new Segment3D();

                        // Set before FindEdges because FindEdges looks up the object by this name.
                        _sCurrentObjectName = sNewObjSel;

                        // The adapted contour is tried first; the original contour is the fallback
                        // when no corner edges match there.
                        bOk = FindEdges(pCorner, ref seg0, ref seg1, false, ref _bInteriorFace);
                        if (!bOk)
                        {
                            bOk = FindEdges(pCorner, ref seg0, ref seg1, true, ref _bInteriorFace);
                        }
                        if (bOk)
                        {
                            // seg0 ends at the corner and seg1 starts there. The shared endpoint
                            // is picked by whichever seg0 end lies within tolerance of a seg1 end.
                            double d00 = seg0.P0.DistanceTo(seg1.P0);
                            double d01 = seg0.P0.DistanceTo(seg1.P1);
                            double d10 = seg0.P1.DistanceTo(seg1.P0);
                            double d11 = seg0.P1.DistanceTo(seg1.P1);

                            // Taken from the contour segments, so _pCorner lies on the contour
                            // even when FindEdges shifted an exterior corner.
                            _pCorner = (d00 < tol || d01 < tol) ? seg0.P0.Clone() as Point3D : seg0.P1.Clone() as Point3D;

                            double par0 = seg0.Project(_3DLocation);
                            double par1 = seg1.Project(_3DLocation);
                            // The edge whose nearest point is closer to the cursor becomes the
                            // notch edge. For a cursor 2 units from seg1 and 8 from seg0, seg1 is
                            // chosen.
                            _edge = (seg0.PointAt(par0).DistanceTo(_3DLocation) < seg1.PointAt(par1).DistanceTo(_3DLocation)) ? seg0 : seg1;

                            Plane fittingFacePlane = null;
                            // The preview is built only when the face is planar within tolerance;
                            // otherwise _edge and _pCorner are still set and Process can commit.
                            if (Face.IsPlanar(UserMode._dTolerance, ref fittingFacePlane)) 
                            {
                                ComputeNotch();
                            }
                        }
                        else
                        {
                            iRet = (Int32)Error.MOUSE_NOCOMPATIBLE_SEGMENTS_FOUND;
                        }
                    }
                }
            }
            else
            {
                iRet = (Int32)Error.MOUSE_NOPROCSURFACE_SELECTED;
            }

            return iRet;
        }
        
        /// <summary>
        /// Does nothing until an edge and corner are selected, so the setters can store values
        /// before any hover. CheckNotch runs first and may change width, offset and depth before
        /// the rectangle is built.
        /// </summary>
        private void ComputeNotch()
        {
            if (_edge != null && _pCorner != null)
            {
                this.CheckNotch();

                Double tol = UserMode._dTolerance;

                Vector3D vCornerDir = (_edge.P0.DistanceTo(_pCorner) < tol) ?
                    new Vector3D(_edge.P0, _edge.P1) : new Vector3D(_edge.P1, _edge.P0);

                Vector3D vOffset = (vCornerDir.Clone() as Vector3D);
                vOffset.Length = _dOffset;
                // pStart sits _dOffset along the edge from the corner end.
                Point3D pStart = (_edge.P0.DistanceTo(_pCorner) < tol) ?
                    _edge.P0 + vOffset : _edge.P1 + vOffset;

                // The depth side follows the edge's P0 to P1 orientation, not the corner. Example:
                // edge (100,0,0) crossed with depth direction (0,0,t) gives (0,-100t,0); with
                // depth 5 the corners are (10,0,0), (10,-5,0), (60,-5,0), (60,0,0) for offset 10
                // and width 50.
                _vDepth = Vector3D.Cross(new Vector3D(_edge.P0, _edge.P1),
                    ProcSurfaceObjectList.getProcSurfObjDepthDirection(_sCurrentObjectName));
                _vDepth.Length = _dDepth;

                Point3D pEnd = pStart + _vDepth;

                Vector3D vWidth = (vCornerDir.Clone() as Vector3D);
                vWidth.Length = _dWidth;

                Point3D p2 = pEnd + vWidth;
                Point3D p3 = pStart + vWidth;

                DrawNotchLines(pStart, pEnd, p2, p3);

                singleViewportLayout.Invalidate();
            }
        }

        /// <summary>
        /// Clamps the parameters so the notch fits the edge and stays clear of other outside walls.
        /// Its return value is ignored by ComputeNotch.
        /// </summary>
        private Int32 CheckNotch()
        {
            bool bNotchFit = false;

            // Comprobamos si hacemos una muesca mas pequeña que el segmento
            if (_edge.Length < _dOffset + _dWidth)
            {
                // Example: an edge of 35 with offset 10 and width 50 becomes offset 10 and width
                // 15, leaving 10 at the far end.
                if (_edge.Length > 20) {
                    _dOffset = 10;
                    _dWidth = _edge.Length - 20.0;
                }
                else {
                    // The cast applies to the length before the division, so this is integer
                    // division: an edge of 14 gives offset 4 and width 4, and an edge of 2 gives 0
                    // and 0.
                    _dOffset = (Int32)_edge.Length / 3;
                    _dWidth = _dOffset;
                }
                bNotchFit = true;
            }

            Double tol = UserMode._dTolerance;

            Int32 iProcObjPos = UnfoldFileFormat.ProcSurfaceObjectList.getProcSurfObjIndex(_sCurrentObjectName);
            if (iProcObjPos < 0)
            {
                // Width and offset may already have been clamped above, but no event is raised on
                // this path.
                return (Int32)Error.NOTFOUND;
            }                                

            ProcSurfaceObject curPso = ProcSurfaceObjectList.ProcSurfObj[iProcObjPos];

            Vector3D vDepthOffset = UnfoldFileFormat.ProcSurfaceObjectList.getProcSurfObjDepthDirection(_sCurrentObjectName);

            vDepthOffset = Vector3D.Cross(new Vector3D(_edge.P0, _edge.P1), vDepthOffset);
            vDepthOffset.Length = _dDepth;

            // The probes start at both edge endpoints and reach depth length toward the notch
            // side, whatever offset and width are used.
            Segment3D SegPerpLeft = new Segment3D(_edge.P0, _edge.P0 + vDepthOffset);
            Segment3D SegPerpRight = new Segment3D(_edge.P1, _edge.P1 + vDepthOffset);

            Point3D iPointOut = new Point3D();

            List<Point3D> lConflictPointsLeft = new List<Point3D>();
            List<Point3D> lConflictPointsRight = new List<Point3D>();

            foreach (CustomEdge edgeWall in curPso.ExtContourAdapt.Edges)
            {
                if (edgeWall.IEdgeType == (Int16)CustomEdge.edgetype.outside)
                {
                    Segment3D wall = new Segment3D(edgeWall.P0, edgeWall.P1);
                    // The notch edge itself is skipped in either orientation.
                    if (!(wall.P0.DistanceTo(_edge.P0) < tol &&
                        wall.P1.DistanceTo(_edge.P1) < tol) &&
                        !(wall.P0.DistanceTo(_edge.P1) < tol &&
                        wall.P1.DistanceTo(_edge.P0) < tol))
                    {
                        // look for intersection points with the perpendicular lines
                        if (SegPerpLeft.IntersectWith(wall, false, 0.0001) != null &&
                            MathUtils.IntersectWithInfinite(SegPerpLeft, wall, curPso.DepthDirection, out iPointOut))
                        {
                            // Not equals (tolerance)
                            if (iPointOut.DistanceTo(_edge.P0) > tol)
                                lConflictPointsLeft.Add(iPointOut);
                        }

                        if (SegPerpRight.IntersectWith(wall, false, 0.0001) != null &&
                            MathUtils.IntersectWithInfinite(SegPerpRight, wall, curPso.DepthDirection, out iPointOut))
                        {
                            // Not equals (tolerance)
                            if (iPointOut.DistanceTo(_edge.P1) > tol)
                                lConflictPointsRight.Add(iPointOut);
                        }
                    }
                }
            }

            {
                // Starting from the current depth means only walls closer than the depth can
                // shorten it.
                Double dShortestLength = _dDepth;
                Double dPartialLength;

                if (lConflictPointsLeft.Count() > 0)
                {
                    bNotchFit = true;

                    foreach (Point3D conflictPoint in lConflictPointsLeft)
                    {
                        dPartialLength = _edge.P0.DistanceTo(conflictPoint);
                        if (dPartialLength < dShortestLength)
                        {
                            dShortestLength = dPartialLength;
                        }
                    }
                }

                if (lConflictPointsRight.Count() > 0)
                {
                    bNotchFit = true;

                    foreach (Point3D conflictPoint in lConflictPointsRight)
                    {
                        dPartialLength = _edge.P1.DistanceTo(conflictPoint);
                        if (dPartialLength < dShortestLength)
                        {
                            dShortestLength = dPartialLength;
                        }
                    }
                }

                if (dShortestLength < _dDepth - tol)
                {
                    // A 1.0 margin is left below the nearest wall. Example: depth 5 with a wall 3
                    // away gives depth 2.
                    _dDepth = dShortestLength - 1.0;
                }

                // Listeners are told only when a length clamp or a wall conflict occurred.
                if (bNotchFit)
                {
                    NotchParametersResetEventArgs args = new NotchParametersResetEventArgs();
                    args.NotchWidth = _dWidth;
                    args.NotchDepth = _dDepth;
                    args.NotchOffset = _dOffset;
                    this.OnParametersReset(args);
                }
            }
            
            return (Int32)Error.NOERROR;
        }

        /// <summary>
        /// Finds the contour edge ending at the corner (seg0) and the one starting there (seg1).
        /// Returns true only when both exist, and reports through bInterior whether the corner lay
        /// on the interior plane.
        /// </summary>
        private Boolean FindEdges(Point3D pCorner, ref Segment3D seg0, ref Segment3D seg1, Boolean bExtOrig, ref Boolean bInterior)
        {
            Boolean bRet = false;
            Double tol = UserMode._dTolerance;

            seg0 = null;
            seg1 = null;

            Int32 iProcObjPos = UnfoldFileFormat.ProcSurfaceObjectList.getProcSurfObjIndex(_sCurrentObjectName);
            if (iProcObjPos < 0)
            {
                return false;
            }

            ProcSurfaceObject curPso = ProcSurfaceObjectList.ProcSurfObj[iProcObjPos];
            // bExtOrig selects the saved original contour instead of the adapted one.
            CustomContour Contour = (bExtOrig) ? curPso.ExtContourOrig : curPso.ExtContourAdapt;

            Plane plane0 = new Plane(curPso.OrigEdgeP1, curPso.DepthDirection);
            Plane plane1 = new Plane(pCorner, curPso.DepthDirection);
            
            Segment3D seg = null;
            planeIntersectionType plIntType = UnfoldFileFormat.MathUtils.Intersection(plane0, plane1, ref seg);
            // Two parallel planes coincide only when the corner lies in the interior reference
            // plane. Otherwise the corner is moved back by the depth vector, from the exterior
            // face onto the interior contour.
            if (!plIntType.Equals(planeIntersectionType.coincident)) 
            {
                pCorner = pCorner - curPso.DepthDirection;
                bInterior = false;
            }
            else 
            {
                bInterior = true;
            }
            
            for (int i= 0; i < Contour.Edges.Count(); i++)
            {
                CustomEdge edge = Contour.Edges[i];

                // Later matches overwrite earlier ones, so the last edge touching the corner at
                // each end wins.
                if (edge.P1.DistanceTo(pCorner) < tol)
                {
                    seg0 = new Segment3D(edge.P0, edge.P1);
                }
                else if (edge.P0.DistanceTo(pCorner) < tol)
                {
                    seg1 = new Segment3D(edge.P0, edge.P1);
                }
            }

            if (seg0 != null && seg1 != null)
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Recreating the layer discards the previous preview. Each face gets three lines forming
        /// an open U; the side along the contour edge is left undrawn.
        /// </summary>
        private void DrawNotchLines(Point3D P0, Point3D P1, Point3D P2, Point3D P3)
        {
            Double tol = UserMode._dTolerance;

            if (singleViewportLayout.Layers.Contains("notch_layer"))
            {
                singleViewportLayout.Layers.Remove("notch_layer");
            }
            singleViewportLayout.Layers.Add("notch_layer");

            Entity line = new Line(P0, P1);
            line.ColorMethod = colorMethodType.byEntity;
            line.Color = Color.FromArgb(128, 0, 255, 0);  //transparent green
            line.LineWeightMethod = colorMethodType.byEntity;
            line.LineWeight = 3.0f;
            
            singleViewportLayout.Entities.Add(line, "notch_layer");

            line = new Line(P1, P2);
            line.ColorMethod = colorMethodType.byEntity;
            line.Color = Color.FromArgb(128, 0, 255, 0);  //transparent green
            line.LineWeightMethod = colorMethodType.byEntity;
            line.LineWeight = 3.0f;
            singleViewportLayout.Entities.Add(line, "notch_layer");

            line = new Line(P2, P3);
            line.ColorMethod = colorMethodType.byEntity;
            line.Color = Color.FromArgb(128, 0, 255, 0);  //transparent green
            line.LineWeightMethod = colorMethodType.byEntity;
            line.LineWeight = 3.0f;
            singleViewportLayout.Entities.Add(line, "notch_layer");

            // The second U is shifted by the full depth vector so the notch shows on both faces.
            Vector3D offset = UnfoldFileFormat.ProcSurfaceObjectList.getProcSurfObjDepthDirection(_sCurrentObjectName);

            Point3D pOP0 = P0 + offset;
            Point3D pOP1 = P1 + offset;
            Point3D pOP2 = P2 + offset;
            Point3D pOP3 = P3 + offset;

            line = new Line(pOP0, pOP1);
            line.ColorMethod = colorMethodType.byEntity;
            line.Color = Color.FromArgb(128, 0, 255, 0);  //transparent green
            line.LineWeightMethod = colorMethodType.byEntity;
            line.LineWeight = 3.0f;
            singleViewportLayout.Entities.Add(line, "notch_layer");

            line = new Line(pOP1, pOP2);
            line.ColorMethod = colorMethodType.byEntity;
            line.Color = Color.FromArgb(128, 0, 255, 0);  //transparent green
            line.LineWeightMethod = colorMethodType.byEntity;
            line.LineWeight = 3.0f;
            singleViewportLayout.Entities.Add(line, "notch_layer");

            line = new Line(pOP2, pOP3);
            line.ColorMethod = colorMethodType.byEntity;
            line.Color = Color.FromArgb(128, 0, 255, 0);  //transparent green
            line.LineWeightMethod = colorMethodType.byEntity;
            line.LineWeight = 3.0f;
            singleViewportLayout.Entities.Add(line, "notch_layer");

            // Measurements sit 0.5 outside the face being viewed: against the depth direction for
            // the interior face, beyond the exterior face otherwise.
            if (_bInteriorFace)
            {
                Vector3D offset2 = -1*offset;
                offset2.Length = 0.5;
                DrawMeasure(_pCorner + offset2, (P0 + offset2), (P1 + offset2), (P2 + offset2));
            }
            else 
            {
                Vector3D offset2 = (offset.Clone() as Vector3D);
                offset2.Length = 0.5;
                DrawMeasure(_pCorner + offset + offset2, (pOP0 + offset2), (pOP1 + offset2), (pOP2 + offset2));
            }
        }

        /// <summary>
        /// Clears earlier measurements and draws three dimensions 12 units off the notch: depth
        /// (P0-P1) pushed away from the width side, width (P1-P2) pushed past the notch bottom, and
        /// offset (vertex-P0) pushed back past the edge.
        /// </summary>
        private void DrawMeasure(Point3D vertex, Point3D P0, Point3D P1, Point3D P2)
        {
            singleViewportLayout.ResetLayer("measure_layer");

            Vector3D vOffset = new Vector3D(P2, P1);
            vOffset.Length = 12.0;
            singleViewportLayout.DrawMeasure(P0, P1, vOffset, false, OverlayTextType.ttNotch1);

            vOffset = new Vector3D(P0, P1);
            vOffset.Length = 12.0;
            singleViewportLayout.DrawMeasure(P1, P2, vOffset, false, OverlayTextType.ttNotch0);

            vOffset = new Vector3D(P1, P0);
            vOffset.Length = 12.0;
            singleViewportLayout.DrawMeasure(vertex, P0, vOffset, false, OverlayTextType.ttNotch2);
        }

        /// <summary>
        /// Marks keyboard entry even when the value is rejected. Negative values are ignored, and
        /// CheckNotch may still override an accepted one. Example: width 80 on a 60 edge with
        /// offset 10 becomes offset 10 and width 40.
        /// </summary>
        public Int32 SetNotchWidth(Double value)
        {
            int iRet = (Int32)Error.NOERROR;

            _IsKeyboardWriting = true;
            if (value >= 0.0)
            {
                _dWidth = value;
                ComputeNotch();
            }

            return iRet;
        }

        /// <summary>
        /// Same pattern as SetNotchWidth; CheckNotch may shorten an accepted depth when a wall is
        /// closer.
        /// </summary>
        public Int32 SetNotchDepth(Double value)
        {
            int iRet = (Int32)Error.NOERROR;

            _IsKeyboardWriting = true;
            if (value >= 0.0)
            {
                _dDepth = value;
                ComputeNotch();
            }

            return iRet;
        }

        /// <summary>
        /// Same pattern as SetNotchWidth; the length clamp in CheckNotch may replace an accepted
        /// offset.
        /// </summary>
        public Int32 SetNotchOffset(Double value)
        {
            int iRet = (Int32)Error.NOERROR;

            _IsKeyboardWriting = true;
            if (value >= 0.0)
            {
                _dOffset = value;
                ComputeNotch();
            }

            return iRet;
        }

        Double _dWidth = 0.0, _dDepth = 0.0, _dOffset = 0.0;
        /// <summary>
        /// Contour edge receiving the notch, chosen in MouseMove as the one nearer the cursor.
        /// </summary>
        Segment3D _edge = null;
        /// <summary>
        /// Corner shared by the two edges; Process and ComputeNotch measure the offset from it.
        /// </summary>
        Point3D _pCorner = null;
        /// <summary>
        /// Chooses which face the measurements are drawn on.
        /// </summary>
        Boolean _bInteriorFace = true;
        /// <summary>
        /// Depth vector of length _dDepth from the last ComputeNotch call; Process passes a clone
        /// to AlterObject.
        /// </summary>
        public Vector3D _vDepth = null;
        String _sCurrentObjectName = null;
        /// <summary>
        /// Set by the setters and cleared by Process; it only changes MouseMove's return code.
        /// </summary>
        Boolean _IsKeyboardWriting = false;
        /// <summary>
        /// Last world position under the cursor, kept across calls and used for the face, corner
        /// and edge choices.
        /// </summary>
        Point3D _3DLocation;
    }
}
