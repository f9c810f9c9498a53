/*
 * Runs an interactive measuring tool on an Eyeshot viewport, driven by the host's mouse handlers.
 * MouseMove snaps the cursor to candidate points of the block under it and highlights targets,
 * MouseDown advances a two-pick state machine, and GetMeasureValues reports the result. Two
 * snapped points give a distance, and where the cursor moves after the second pick decides whether
 * it is drawn straight, horizontal or vertical. Hovering away from snap points picks whole blocks
 * and measures the angle between their directions, and a right click measures one block against
 * the horizontal XY plane. The methods share the selection flags, the two block names and the two
 * points as mutable state, and they draw markers on "current_layer" and dimensions and guide lines
 * on "measure_layer".
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using UnfoldFileFormat;
using UnfoldSettings;
using Vector2D = devDept.Geometry.Vector2D;
using Vector3D = devDept.Geometry.Vector3D;
using Mesh = devDept.Eyeshot.Entities.Mesh;

namespace ZenriVo
{
    /// <summary>
    /// Holds one viewport's measuring session and expects to be fed that viewport's mouse events;
    /// Dispose only calls Reset.
    /// </summary>
    public class MeasureMode
    {
        private  DesignViewport singleViewportLayout;
        /// <summary>
        /// Snap candidates for the targeted block, refilled by UpdatePoints; DrawMeshes chooses the
        /// one nearest the cursor.
        /// </summary>
        private IList<EditablePoint> points;
        /// <summary>
        /// Drawing points matched to points by index; DrawMeshes reads an entry only when the list
        /// is long enough to hold the nearest candidate's index.
        /// </summary>
        private IList<DrawingPoint> dPoints;
        /// <summary>
        /// Drawing point of the first pick, kept after the first click so its guide lines can be
        /// redrawn while the second point is sought.
        /// </summary>
        private DrawingPoint _firstPoint;
        /// <summary>
        /// Two-pick state: neither set means hovering for the first target, only the first set
        /// means seeking the second, and both set means the result is shown and the cursor steers
        /// the dimension.
        /// </summary>
        bool _bPoint1Selected;
        bool _bPoint2Selected;
        /// <summary>
        /// Snapped points; while hovering, the point for the pending pick follows the nearest
        /// candidate, and Reset leaves both in place so GetMeasureValues can still read the last
        /// distance.
        /// </summary>
        Point3D _pPoint1;
        Point3D _pPoint2;
        /// <summary>
        /// Block names of the targets: the first follows the hover until the first pick, and the
        /// second follows it afterwards.
        /// </summary>
        private string _ProcSurfObj1;
        private string _ProcSurfObj2;
        /// <summary>
        /// Last cursor position in world coordinates; a move shorter than UserMode._dTolerance from
        /// it triggers no redraw.
        /// </summary>
        private Point3D _3DLocation;
        /// <summary>
        /// Current kind of measure, rewritten by DrawMeshes, DetectMeasureMode and both mouse
        /// handlers; Reset leaves it unchanged.
        /// </summary>
        private MeasureModeType eMeasureModeType;
        /// <summary>
        /// Last angle result, in degrees.
        /// </summary>
        private Double dAngleMeasure;
        /// <summary>
        /// Anchor returned with an angle result; it stays null until the first angle is measured.
        /// </summary>
        private Point3D planeInter;
        /// <summary>
        /// Starts with an empty measure_layer, no picks and DistanceProfil mode.
        /// </summary>
        public MeasureMode(DesignViewport singleViewportLayout)
        {
            this.singleViewportLayout = singleViewportLayout;
            singleViewportLayout.ResetLayer("measure_layer");
            points = new List<EditablePoint>();
            dPoints = new List<DrawingPoint>();
            _firstPoint = null;
            _bPoint1Selected = false;
            _bPoint2Selected = false;
            _pPoint1 = null;
            _pPoint2 = null;
            _ProcSurfObj1 = null;
            _ProcSurfObj2 = null;
            eMeasureModeType = MeasureModeType.DistanceProfil;
            dAngleMeasure = 0.0;
            planeInter = null;
        }
        public void Dispose()
        {
            Reset();
        }
        /// <summary>
        /// Clears both drawing layers, the flags, the block names and _firstPoint. It keeps
        /// _pPoint1, _pPoint2, the mode and the last angle, so a result can still be read after the
        /// picks end.
        /// </summary>
        public void Reset()
        {
            singleViewportLayout.ResetLayer("measure_layer");
            if (singleViewportLayout.Layers.Contains("current_layer"))
            {
                singleViewportLayout.ResetLayer("current_layer");
            }
            // Every entity of every block is repainted LightCyan; the restore loops in the mouse
            // handlers use the same color, so LightCyan is the unhighlighted look.
            for (int i = 0; i < singleViewportLayout.Blocks.Count(); i++)
            {
                for (int j = 0; j < singleViewportLayout.Blocks[i].Entities.Count(); j++)
                {
                    singleViewportLayout.Blocks[i].Entities[j].Color = System.Drawing.Color.LightCyan;
                }
            }
            _bPoint1Selected = false;
            _bPoint2Selected = false;
            _firstPoint = null;
            _ProcSurfObj1 = null;
            _ProcSurfObj2 = null;
            singleViewportLayout.Invalidate();
        }
        /// <summary>
        /// Returns the current result and, for the angle modes only, the point where its label
        /// goes; position stays null for distances. With fewer than two points in a distance mode
        /// the result is 0.
        /// </summary>
        public double GetMeasureValues(out Point3D position)
        {
            position = null;
            double dMeasure = 0.0;
            if (eMeasureModeType == MeasureModeType.Angle || eMeasureModeType == MeasureModeType.AngleXoY)
            {
                dMeasure = dAngleMeasure;
                position = planeInter;
            }
            else if (_pPoint1 != null && _pPoint2 != null)
            {
                if (eMeasureModeType == MeasureModeType.DistanceProfil)
                {
                    dMeasure = _pPoint1.DistanceTo(_pPoint2);
                }
                else if (eMeasureModeType == MeasureModeType.HorizontalProfil)
                {
                    // Horizontal means the screen's left-right axis of the orthographic view: X in
                    // Top, Bottom, Front and Back, and Y otherwise. For example, Front view with
                    // points (0,0,0) and (10,0,5) gives 10.
                    dMeasure = (singleViewportLayout.CurrentView == viewType.Top || singleViewportLayout.CurrentView == viewType.Bottom) ? Math.Abs(_pPoint1.X - _pPoint2.X) :
                                (singleViewportLayout.CurrentView == viewType.Front || singleViewportLayout.CurrentView == viewType.Back) ?  Math.Abs(_pPoint1.X - _pPoint2.X) : Math.Abs(_pPoint1.Y - _pPoint2.Y);
                }
                else if (eMeasureModeType == MeasureModeType.VerticalProfil)
                {
                    // Vertical means the screen's up-down axis: Y in Top and Bottom, and Z in
                    // every other view. The same Front example gives 5.
                    dMeasure = (singleViewportLayout.CurrentView == viewType.Top || singleViewportLayout.CurrentView == viewType.Bottom) ? Math.Abs(_pPoint1.Y - _pPoint2.Y) :
                                (singleViewportLayout.CurrentView == viewType.Front || singleViewportLayout.CurrentView == viewType.Back) ? Math.Abs(_pPoint1.Z - _pPoint2.Z) : Math.Abs(_pPoint1.Z - _pPoint2.Z);
                }
            }
            return dMeasure;
        }
        /// <summary>
        /// A left click advances the picks, and the return code tells the caller what happened: 1
        /// after a first pick or a restart, 3 after a first pick in Angle mode, 2 after a second
        /// pick, and 0 otherwise. A right click while a first block is targeted switches to
        /// AngleXoY and shows the reference plane.
        /// </summary>
        public int MouseDown(MouseEventArgs e, bool bMultipleSelection)
        {
            var hret = 0;

            if (e.Button == MouseButtons.Left)
            {
                if (!_bPoint1Selected)
                {
                    _bPoint1Selected = true;
                    // A new first pick discards the previous dimension.
                    singleViewportLayout.ResetLayer("measure_layer");
                    hret = 1;
                    if (eMeasureModeType == MeasureModeType.Angle)
                    {
                        hret = 3;
                    }
                }
                else if (!_bPoint2Selected)
                {
                    _bPoint2Selected = true;
                    // The block-to-block angle needs both names. The first direction is negated,
                    // so two blocks with identical directions give 180 degrees and perpendicular
                    // ones give 90; the radians are converted to degrees.
                    if (eMeasureModeType == MeasureModeType.Angle && _ProcSurfObj1 != null && _ProcSurfObj2 != null)
                    {
                        var vp1 = -1 * ProcSurfaceObjectList.getProcSurfObjDirection(_ProcSurfObj1);
                        var vp2 = ProcSurfaceObjectList.getProcSurfObjDirection(_ProcSurfObj2);
                        var angle = CustomLib3D.AngleBetween(vp1, vp2);
                        dAngleMeasure = angle * 180 / Math.PI;
                        // The label anchor is the midpoint of the line where two planes meet, each
                        // through the middle of a block's P1–P2 segment and normal to its depth
                        // direction; when no line comes back, planeInter keeps its previous value.
                        var dir1 = ProcSurfaceObjectList.getProcSurfObjDepthDirection(_ProcSurfObj1);
                        var cgPoint1 = new Segment3D(ProcSurfaceObjectList.getProcSurfObjP1(_ProcSurfObj1), ProcSurfaceObjectList.getProcSurfObjP2(_ProcSurfObj1)).MidPoint;
                        var dir2 = ProcSurfaceObjectList.getProcSurfObjDepthDirection(_ProcSurfObj2);
                        var cgPoint2 = new Segment3D(ProcSurfaceObjectList.getProcSurfObjP1(_ProcSurfObj2), ProcSurfaceObjectList.getProcSurfObjP2(_ProcSurfObj2)).MidPoint;
                        dir1.Normalize();
                        dir2.Normalize();
                        Segment3D intersectionline;
                        Plane.Intersection(new Plane(cgPoint1, dir1), new Plane(cgPoint2, dir2), out intersectionline);
                        if (intersectionline != null)
                        {
                            planeInter = intersectionline.MidPoint;
                        }

                        // Both targeted blocks go back to LightCyan and Reset clears the picks, so
                        // the next left click is a first pick again.
                        if (_ProcSurfObj1 != null && singleViewportLayout.Blocks.Contains(_ProcSurfObj1))
                        {
                            for (int j = 0; j < singleViewportLayout.Blocks[_ProcSurfObj1].Entities.Count(); j++)
                            {
                                singleViewportLayout.Blocks[_ProcSurfObj1].Entities[j].Color = System.Drawing.Color.LightCyan;
                            }
                        }
                        if (_ProcSurfObj2 != null && singleViewportLayout.Blocks.Contains(_ProcSurfObj2))
                        {
                            for (int j = 0; j < singleViewportLayout.Blocks[_ProcSurfObj2].Entities.Count(); j++)
                            {
                                singleViewportLayout.Blocks[_ProcSurfObj2].Entities[j].Color = System.Drawing.Color.LightCyan;
                            }
                        }
                        Reset();
                    }
                    else if(eMeasureModeType == MeasureModeType.AngleXoY )
                    {
                        // Measures the first block against the horizontal plane; if the name is
                        // not in ProcSurfObj nothing is computed, but the flags still advance and
                        // the code is still 2.
                        var lindex = ProcSurfaceObjectList.getProcSurfObjIndex(_ProcSurfObj1);
                        if (lindex > -1)
                        {
                            // prendre en compte la tolerance
                            var dTolerance = UserMode._dTolerance;
                            var vp1 = 1 * ProcSurfaceObjectList.getProcSurfObjDirection(_ProcSurfObj1);
                            var surfobject = ProcSurfaceObjectList.ProcSurfObj[lindex];
                            var v3DFeaturevector = new Vector3D(surfobject.OrigEdgeP1, surfobject.OrigEdgeP2);
                            // Edge × Z is the horizontal vector perpendicular to the block's
                            // original edge, and the angle is taken between it and the block
                            // direction.
                            var crossprod = Vector3D.Cross(v3DFeaturevector, Vector3D.AxisZ);
                            var angle = CustomLib3D.AngleBetween(vp1, crossprod);
                            // si delta de l'angle avec ,pi => idem 0
                            angle = angle > Math.PI - dTolerance ? 0 : angle;
                            // Angles within dTolerance of π have already been folded to 0, so an
                            // opposite-facing direction reads as parallel. For example, with a
                            // tolerance of 0.01, 3.135 rad is above 3.1316 and becomes 0 degrees.
                            dAngleMeasure = angle * 180 / Math.PI;
                            var dir1 = ProcSurfaceObjectList.getProcSurfObjDepthDirection(_ProcSurfObj1);
                            var cgPoint2 = new Segment3D(ProcSurfaceObjectList.getProcSurfObjP1(_ProcSurfObj1), ProcSurfaceObjectList.getProcSurfObjP2(_ProcSurfObj1)).MidPoint;
                            // The label sits at the middle of the block's P1–P2 segment.
                            planeInter = cgPoint2.Clone() as Point3D;
                            if (_ProcSurfObj1 != null && singleViewportLayout.Blocks.Contains(_ProcSurfObj1))
                            {
                                for (int j = 0; j < singleViewportLayout.Blocks[_ProcSurfObj1].Entities.Count(); j++)
                                {
                                    singleViewportLayout.Blocks[_ProcSurfObj1].Entities[j].Color = System.Drawing.Color.LightCyan;
                                }
                            }

                            Reset();
                        }
                    }
                    else
                    {
                        // Distance modes draw the dimension at once with no flips, and MouseMove
                        // then redraws it as the cursor moves.
                        DrawMeasure(false, false);
                    }
                    hret = 2;
                }
                else
                {
                    // A third left click restarts a distance measure; in Angle mode it is ignored
                    // and the code stays 0.
                    if (eMeasureModeType != MeasureModeType.Angle)
                    {
                        Reset();
                        hret = 1;
                    }
                }
            }
            else
            {
                // Right click: the mode becomes AngleXoY, and a translucent green rectangle is
                // added on current_layer. It lies in the horizontal plane through OrigEdgeP1 and
                // spans the edge plus a perpendicular offset.
                if (e.Button == MouseButtons.Right && _ProcSurfObj1 != null)
                {
                    eMeasureModeType = MeasureModeType.AngleXoY;
                    if (!singleViewportLayout.Layers.Contains("current_layer"))
                    {
                        singleViewportLayout.Layers.Add("current_layer");
                    }
                    Vector3D v3DFeaturevector;
                    var lindex = ProcSurfaceObjectList.getProcSurfObjIndex(_ProcSurfObj1);
                    if (lindex > -1)
                    {
                        var surfobject = ProcSurfaceObjectList.ProcSurfObj[lindex];
                        v3DFeaturevector = new Vector3D(surfobject.OrigEdgeP1, surfobject.OrigEdgeP2);
                        // Edge × Z lies in the XY plane perpendicular to the edge, and its length
                        // is set to that of the block direction so the preview is as deep as the
                        // block.
                        var vAxeY = Vector3D.Cross(v3DFeaturevector, Vector3D.AxisZ);
                        vAxeY.Length = surfobject.Direction.Length;
                        var plane = new Plane(surfobject.OrigEdgeP1, Vector3D.AxisZ);
                        var surf = (PlanarSurface)Surface.CreatePlanar(plane, surfobject.OrigEdgeP1, surfobject.OrigEdgeP2 + vAxeY);
                        if (surf != null)
                        {
                            singleViewportLayout.Entities.Add(surf, "current_layer", System.Drawing.Color.FromArgb(128, 0, 255, 0));
                        }
                    }
                }
            }
            return hret;
        }
        /// <summary>
        /// Returns 2 when the dimension was redrawn and 0 otherwise. IsTextOverlayVisible is false
        /// only on the hover path, where no finished result is on screen. A null event or one over
        /// the viewport toolbar changes nothing.
        /// </summary>
        public int MouseMove(MouseEventArgs e, out bool IsTextOverlayVisible)
        {
            int hret = 0;
            System.Drawing.Point scPoint = new System.Drawing.Point()
            {
                X = 0,
                Y = 0
            };
            String blockName = "";
            IsTextOverlayVisible = true;
            if (e == null || !singleViewportLayout.ActiveViewport.ToolBar.Contains(e.Location))
            {
                if (e != null)
                {
                    // An AngleXoY preview made before any left pick lasts only until the next
                    // move, which falls back to Angle.
                    if (eMeasureModeType == MeasureModeType.AngleXoY)
                    {
                        if(!_bPoint1Selected)
                        {
                            eMeasureModeType = MeasureModeType.Angle;
                        }
                    }
                    else if (_pPoint1 != null && _bPoint1Selected && _bPoint2Selected && eMeasureModeType != MeasureModeType.Angle)
                    {
                        // With both points picked, the cursor is projected onto the plane through
                        // the first point facing the view (normal Z for Top/Bottom, Y for
                        // Front/Back, X otherwise). That position chooses the dimension style and
                        // side.
                        var v3DNormal = (singleViewportLayout.CurrentView == viewType.Top || singleViewportLayout.CurrentView == viewType.Bottom) ? Vector3D.AxisZ :
                                     (singleViewportLayout.CurrentView == viewType.Front || singleViewportLayout.CurrentView == viewType.Back) ? Vector3D.AxisY : Vector3D.AxisX;
                        var hm = (ProcSurfaceObjectList.SingleViewportLayout as DesignViewport).ScreenToPlane(e.Location, new Plane(_pPoint1, v3DNormal), out var currentPosition);
                        if (hm)
                        {
                            var bFlipMeasure = false;
                            var bFlipNormal = false;
                            DetectMeasureMode(currentPosition, ref bFlipMeasure, ref bFlipNormal);
                            DrawMeasure(bFlipMeasure, bFlipNormal);
                            hret = 2;
                        }

                    }
                    else
                    {
                        // Hover path: the block under the cursor becomes the pending target and
                        // snap candidates are refreshed.
                        var dTolerance = UserMode._dTolerance;
                        scPoint = e.Location;
                        // Get the item that is under the mouse cursor.
                        devDept.Eyeshot.Environment.SelectedItem selectedItem = ObjectSelection.GetItemUnderMouseCursor(singleViewportLayout, scPoint, true);
                        if (selectedItem != null && selectedItem.Item != null && selectedItem.Parents != null && selectedItem.Parents.Count > 0)
                        {
                            blockName = selectedItem.Parents.First().BlockName;
                            if (!String.IsNullOrEmpty(blockName))
                            {
                                // After the first pick only the second target changes; its old
                                // highlight is cleared unless it is also the first block.
                                if (_bPoint1Selected)
                                {
                                    if (_ProcSurfObj2 != null && _ProcSurfObj2 != _ProcSurfObj1 && singleViewportLayout.Blocks.Contains(_ProcSurfObj2))
                                    {
                                        for (int j = 0; j < singleViewportLayout.Blocks[_ProcSurfObj2].Entities.Count(); j++)
                                        {
                                            singleViewportLayout.Blocks[_ProcSurfObj2].Entities[j].Color = System.Drawing.Color.LightCyan;
                                        }
                                    }
                                    _ProcSurfObj2 = blockName;
                                }
                                else
                                {
                                    // Before the first pick both old highlights are cleared, so at
                                    // most the newly hovered block ends up highlighted by
                                    // DrawMeshes.
                                    if (_ProcSurfObj1 != null && singleViewportLayout.Blocks.Contains(_ProcSurfObj1))
                                    {
                                        for (int j = 0; j < singleViewportLayout.Blocks[_ProcSurfObj1].Entities.Count(); j++)
                                        {
                                            singleViewportLayout.Blocks[_ProcSurfObj1].Entities[j].Color = System.Drawing.Color.LightCyan;
                                        }
                                    }
                                    if (_ProcSurfObj2 != null && singleViewportLayout.Blocks.Contains(_ProcSurfObj2))
                                    {
                                        for (int j = 0; j < singleViewportLayout.Blocks[_ProcSurfObj2].Entities.Count(); j++)
                                        {
                                            singleViewportLayout.Blocks[_ProcSurfObj2].Entities[j].Color = System.Drawing.Color.LightCyan;
                                        }
                                    }
                                    _ProcSurfObj1 = blockName;
                                }

                                // ScreenToWorld gives the surface point under the cursor;
                                // candidates are rebuilt only when it moved more than the
                                // tolerance.
                                var currentPosition = (ProcSurfaceObjectList.SingleViewportLayout as DesignViewport).ScreenToWorld(scPoint);
                                if (currentPosition != null && (_3DLocation == null || _3DLocation.DistanceTo(currentPosition) > dTolerance))
                                {
                                    _3DLocation = currentPosition.Clone() as Point3D;
                                    UpdatePoints();
                                }

                            }
                        }
                        else
                        {
                            // Nothing is under the cursor, so the position is taken on the view
                            // plane through the origin. The markers are redrawn from the existing
                            // candidate list, which is not cleared here.
                            var v3DNormal = (singleViewportLayout.CurrentView == viewType.Top || singleViewportLayout.CurrentView == viewType.Bottom) ? Vector3D.AxisZ :
                                        (singleViewportLayout.CurrentView == viewType.Front || singleViewportLayout.CurrentView == viewType.Back) ? Vector3D.AxisY : Vector3D.AxisX;
                            var hm = (ProcSurfaceObjectList.SingleViewportLayout as DesignViewport).ScreenToPlane(e.Location, new Plane(new Point3D(0, 0, 0), v3DNormal), out var currentPosition);
                            if (currentPosition != null)
                            {
                                if (_3DLocation == null || _3DLocation.DistanceTo(currentPosition) > dTolerance)
                                {
                                    _3DLocation = currentPosition.Clone() as Point3D;
                                    DrawMeshes();
                                }
                            }
                        }
                        IsTextOverlayVisible = false;
                    }
                }
            }
            return hret;
        }

        /// <summary>
        /// Refills points for the block targeted next, around the last cursor position, with
        /// GetScenePoints also receiving dPoints, then redraws the markers.
        /// </summary>
        private void UpdatePoints()
        {
            points.Clear();
            var blockname = _bPoint1Selected ? _ProcSurfObj2 : _ProcSurfObj1;
            ProcSurfaceObjectList.GetScenePoints(blockname, _3DLocation, ref points, ref dPoints, 0);
            DrawMeshes();
        }

        /// <summary>
        /// Flattens the two picks and the cursor onto one depth along the view axis, so later
        /// comparisons and dimensions are planar. Right, Top and Front keep the smaller X, Z or Y,
        /// and Left, Bottom and Back keep the larger. For example, in Right view X values of 5 and
        /// 8 both become 5, and so does the cursor's X. This writes into _pPoint1 and _pPoint2
        /// themselves, and other views change nothing.
        /// </summary>
        private void TransformPointsToViewMode(ref Point3D currentPoint)
        {
            if (singleViewportLayout.CurrentView == viewType.Right)
            {
                if (_pPoint1.X < _pPoint2.X) { _pPoint2.X = _pPoint1.X; currentPoint.X = _pPoint1.X; }
                else { _pPoint1.X = _pPoint2.X; currentPoint.X = _pPoint2.X;  }
            }
            else if (singleViewportLayout.CurrentView == viewType.Left)
            {
                if (_pPoint1.X > _pPoint2.X) { _pPoint2.X = _pPoint1.X; currentPoint.X = _pPoint1.X; }
                else { _pPoint1.X = _pPoint2.X; currentPoint.X = _pPoint2.X; }
            }
            else if (singleViewportLayout.CurrentView == viewType.Bottom)
            {
                if (_pPoint1.Z > _pPoint2.Z) { _pPoint2.Z = _pPoint1.Z; currentPoint.Z = _pPoint1.Z; }
                else { _pPoint1.Z = _pPoint2.Z; currentPoint.Z = _pPoint2.Z; }
            }
            else if (singleViewportLayout.CurrentView == viewType.Top)
            {
                if (_pPoint1.Z < _pPoint2.Z) { _pPoint2.Z = _pPoint1.Z; currentPoint.Z = _pPoint1.Z; }
                else { _pPoint1.Z = _pPoint2.Z; currentPoint.Z = _pPoint2.Z;  }
            }
            else if (singleViewportLayout.CurrentView == viewType.Front)
            {
                if (_pPoint1.Y < _pPoint2.Y) { _pPoint2.Y = _pPoint1.Y; currentPoint.Y = _pPoint1.Y; }
                else { _pPoint1.Y = _pPoint2.Y; currentPoint.Y = _pPoint2.Y;  }
            }
            else if (singleViewportLayout.CurrentView == viewType.Back)
            {
                if (_pPoint1.Y > _pPoint2.Y) { _pPoint2.Y = _pPoint1.Y; currentPoint.Y = _pPoint1.Y; }
                else { _pPoint1.Y = _pPoint2.Y; currentPoint.Y = _pPoint2.Y;  }
            }
        }

        /// <summary>
        /// Rebuilds current_layer with the marker for the candidate nearest the cursor and chooses
        /// between point and block picking. Before the first pick a candidate within 10 units
        /// selects point mode (DistanceProfil), and otherwise Angle mode highlights the hovered
        /// block. After the first pick the mode already chosen is kept.
        /// </summary>
        private void DrawMeshes()
        {
            var dTolerance = UserMode._dTolerance;
            if (singleViewportLayout.Layers.Contains("current_layer"))
            {
                singleViewportLayout.Layers.Remove("current_layer");
            }
            singleViewportLayout.Layers.Add("current_layer");
            var roundingFactor = singleViewportLayout.ActiveViewport.Camera.Far;
            roundingFactor /= 30;
            // Candidates 10000 or more units away are never chosen; with none closer, itemLocation
            // stays 0 and minValue stays 10000, which fails the 10-unit test.
            double minValue = 10000;
            int itemLocation = 0;
            {
                double tmpValue;
                for (int i = 0; i < points.Count(); i++)
                {
                    tmpValue = _3DLocation.DistanceTo(points[i].Point);
                    if (tmpValue < minValue)
                    {
                        minValue = tmpValue;
                        itemLocation = i;
                    }
                }
            }
            if (points.Count() > 0)
            {
                if ((minValue < 10 && !_bPoint1Selected) || (eMeasureModeType  != MeasureModeType.Angle && _bPoint1Selected))
                {
                    // Point mode: a translucent green zoom-invariant sphere of radius 9 marks the
                    // nearest candidate, and its index is stored in EntityData.
                    eMeasureModeType = MeasureModeType.DistanceProfil;
                    // Create a sphere mesh (with default values).
                    var sphere = Mesh.CreateSphere(9, 16, 16, Mesh.natureType.Smooth);
                    sphere.Translate(new Vector3D(new Point3D(0, 0, 0), points[itemLocation].Point));
                    // set the mesh color.
                    var color = System.Drawing.Color.FromArgb(128, 0, 255, 0);
                    sphere.EntityData = itemLocation;

                    var zmesh = new ZoomInvariantMesh(sphere);
                    zmesh.vp = singleViewportLayout;
                    singleViewportLayout.Entities.Add(zmesh, "current_layer", color);
                    // display textOverlay
                    if (dPoints.Count() > 0 && dPoints.Count() > itemLocation)
                    {
                        
                        // Guide lines join the candidate's drawing points through it, and before
                        // the first pick that drawing point is also remembered as _firstPoint.
                        DisplayEpureLines(dPoints[itemLocation], points[itemLocation].Point);
                        _firstPoint = !_bPoint1Selected ? dPoints[itemLocation] : _firstPoint;
                    }
                    else if (!_bPoint1Selected)
                    {
                        // This candidate has no drawing point before the first pick, so no guide
                        // lines will be redrawn for it later.
                        _firstPoint = null;
                    }

                    // first point.
                    if (!_bPoint1Selected)
                    {
                        // Until the first click, the first point tracks the nearest candidate; the
                        // click only freezes it by setting the flag.
                        _pPoint1 = points[itemLocation].Point.Clone() as Point3D;
                    }
                    else if (!_bPoint2Selected)
                    {
                        // Between the picks, the frozen first point is shown in yellow with its
                        // guide lines, and the second point tracks the nearest candidate.
                        sphere = Mesh.CreateSphere(9, 16, 16, Mesh.natureType.Smooth);
                        sphere.Translate(new Vector3D(new Point3D(0, 0, 0), _pPoint1));
                        // set the mesh color.
                        color = System.Drawing.Color.Yellow;
                        sphere.EntityData = itemLocation;

                        zmesh = new ZoomInvariantMesh(sphere);
                        zmesh.vp = singleViewportLayout;
                        singleViewportLayout.Entities.Add(zmesh, "current_layer", color);
                        if (_firstPoint != null)
                        {
                            DisplayEpureLines(_firstPoint, _pPoint1);
                        }
                        _pPoint2 = points[itemLocation].Point.Clone() as Point3D;
                    }
                }
                else
                {
                    // Block mode: the targeted block is painted translucent green, the first one
                    // before the first pick and the second one after it.
                    eMeasureModeType = MeasureModeType.Angle;
                    var tmpObject = !_bPoint1Selected ? _ProcSurfObj1 : _ProcSurfObj2;
                    if (tmpObject != null && singleViewportLayout.Blocks.Contains(tmpObject))
                    {
                        for (int j = 0; j < singleViewportLayout.Blocks[tmpObject].Entities.Count(); j++)
                        {
                            singleViewportLayout.Blocks[tmpObject].Entities[j].Color = System.Drawing.Color.FromArgb(128, 0, 255, 0);
                        }
                    }
                }
            }
            else if (_bPoint1Selected && !_bPoint2Selected && _pPoint1 != null)
            {
                // Create a sphere mesh (with default values).
                var sphere = Mesh.CreateSphere(9, 16, 16, Mesh.natureType.Smooth);
                // There are no candidates after the first pick, so only the yellow marker of the
                // first point is drawn.
                sphere.Translate(new Vector3D(new Point3D(0, 0, 0), _pPoint1));
                // set the mesh color.
                var color = System.Drawing.Color.Yellow;
                sphere.EntityData = itemLocation;

                var zmesh = new ZoomInvariantMesh(sphere);
                zmesh.vp = singleViewportLayout;
                singleViewportLayout.Entities.Add(zmesh, "current_layer", color);
            }
            singleViewportLayout.Invalidate();
        }
        /// <summary>
        /// Draws a dimension through the viewport's own DrawMeasure with 12-unit markers. In Matrix
        /// design mode both points are lifted 12 units along -X, and the markers are perpendicular
        /// to both the segment and X. In other modes the markers are perpendicular to the segment
        /// and the first block's depth direction.
        /// </summary>
        private void DrawLinearMeasure()
        {

            if (_bPoint1Selected && _bPoint2Selected && _pPoint1 != null && _pPoint2 != null && _ProcSurfObj1 != null )
            {
                if (UserMode.EDesignMode == ModeType.Matrix)
                {
                    var direction1= -1*Vector3D.AxisX;
                    direction1.Normalize();
                    var vect1 = new Vector3D(_pPoint1, _pPoint2);
                    vect1.Normalize();
                    var dir1 = Vector3D.Cross(vect1, direction1);
                    dir1.Length = 12; // Marker length
                    direction1.Length = 12; //Fixed vertical
                    singleViewportLayout.DrawMeasure(_pPoint1 + direction1, _pPoint2 + direction1, dir1, false, OverlayTextType.ttEdit0);
                }
                else
                {
                    var dir1 = (ProcSurfaceObjectList.getProcSurfObjDepthDirection(_ProcSurfObj1)).Clone() as Vector3D;
                    var vect1 = new Vector3D(_pPoint1, _pPoint2);
                    var dir2 = Vector3D.Cross(vect1, dir1);
                    dir2.Length = 12; // Marker length
                    singleViewportLayout.DrawMeasure(_pPoint1, _pPoint2, dir2, false, OverlayTextType.ttEdit0); 
                }
            }
        }
        /// <summary>
        /// Chooses the dimension style from where the projected cursor lies against the two
        /// flattened points, using the view's two in-plane axes: Z then Y for Right/Left, Y then X
        /// for Top/Bottom, and Z then X for Front/Back. Being beyond both points on the first axis
        /// gives HorizontalProfil, beyond both on the second gives VerticalProfil, and anything
        /// else gives DistanceProfil. Perspective and other views get DistanceProfil with the flags
        /// untouched.
        /// </summary>
        private void DetectMeasureMode(Point3D currentPosition,ref bool bFlipMeasure, ref bool bFlipNormal)
        {
            TransformPointsToViewMode(ref currentPosition);
            if (singleViewportLayout.CurrentView == viewType.Right || singleViewportLayout.CurrentView == viewType.Left)
            {
                var bAxisZ = Math.Abs(_pPoint2.Z - currentPosition.Z) < Math.Abs(_pPoint1.Z - currentPosition.Z);
                var bAxisY = Math.Abs(_pPoint2.Y - currentPosition.Y) < Math.Abs(_pPoint1.Y - currentPosition.Y);
                var bUpHorizontal = (currentPosition.Z > _pPoint1.Z && currentPosition.Z > _pPoint2.Z);
                var bDownHorizontal = (currentPosition.Z < _pPoint1.Z && currentPosition.Z < _pPoint2.Z);
                var bUpVertical = (!bUpHorizontal && !bDownHorizontal) && (currentPosition.Y > _pPoint1.Y && currentPosition.Y > _pPoint2.Y);
                var bDownVertical = (!bUpHorizontal && !bDownHorizontal) && (currentPosition.Y < _pPoint1.Y && currentPosition.Y < _pPoint2.Y);
                eMeasureModeType = (bUpHorizontal || bDownHorizontal) ? MeasureModeType.HorizontalProfil : (bUpVertical || bDownVertical) ? MeasureModeType.VerticalProfil : MeasureModeType.DistanceProfil;
                // bFlipMeasure swaps the points: for horizontal when the cursor is not closer to
                // the second point on the first axis, and for vertical when it is closer to the
                // second on the second axis. bFlipNormal is set when the cursor is below or before
                // both points. For example, Front view with points (0,0,0) and (10,0,5) and the
                // cursor at X 4, Z 9 is above both, so HorizontalProfil with no flips.
                bFlipMeasure = ((bUpHorizontal || bDownHorizontal) && !bAxisZ) || (((bUpVertical || bDownVertical) ? (bAxisY) : false));
                bFlipNormal = bDownHorizontal ? true : bDownVertical ? true : false;
            }
            else if (singleViewportLayout.CurrentView == viewType.Bottom || singleViewportLayout.CurrentView == viewType.Top)
            {
                var bAxisZ = Math.Abs(_pPoint2.Y - currentPosition.Y) < Math.Abs(_pPoint1.Y - currentPosition.Y);
                var bAxisY = Math.Abs(_pPoint2.X - currentPosition.X) < Math.Abs(_pPoint1.X - currentPosition.X);
                var bUpHorizontal = (currentPosition.Y > _pPoint1.Y && currentPosition.Y > _pPoint2.Y);
                var bDownHorizontal = (currentPosition.Y < _pPoint1.Y && currentPosition.Y < _pPoint2.Y);
                var bUpVertical = (!bUpHorizontal && !bDownHorizontal) && (currentPosition.X > _pPoint1.X && currentPosition.X > _pPoint2.X);
                var bDownVertical = (!bUpHorizontal && !bDownHorizontal) && (currentPosition.X < _pPoint1.X && currentPosition.X < _pPoint2.X);
                eMeasureModeType = (bUpHorizontal || bDownHorizontal) ? MeasureModeType.HorizontalProfil : (bUpVertical || bDownVertical) ? MeasureModeType.VerticalProfil : MeasureModeType.DistanceProfil;
                // Same rules as the Right/Left case, with Y as the first axis and X as the second.
                bFlipMeasure = ((bUpHorizontal || bDownHorizontal) && !bAxisZ) || (((bUpVertical || bDownVertical) ? (bAxisY) : false));
                bFlipNormal = bDownHorizontal ? true : bDownVertical ? true : false;
            }
            else if (singleViewportLayout.CurrentView == viewType.Front || singleViewportLayout.CurrentView == viewType.Back)
            {
                var bAxisZ = Math.Abs(_pPoint2.Z - currentPosition.Z) < Math.Abs(_pPoint1.Z - currentPosition.Z);
                var bAxisY = Math.Abs(_pPoint2.X - currentPosition.X) < Math.Abs(_pPoint1.X - currentPosition.X);
                var bUpHorizontal = (currentPosition.Z > _pPoint1.Z && currentPosition.Z > _pPoint2.Z);
                var bDownHorizontal = (currentPosition.Z < _pPoint1.Z && currentPosition.Z < _pPoint2.Z);
                var bUpVertical = (!bUpHorizontal && !bDownHorizontal) && (currentPosition.X > _pPoint1.X && currentPosition.X > _pPoint2.X);
                var bDownVertical = (!bUpHorizontal && !bDownHorizontal) && (currentPosition.X < _pPoint1.X && currentPosition.X < _pPoint2.X);
                eMeasureModeType = (bUpHorizontal || bDownHorizontal) ? MeasureModeType.HorizontalProfil : (bUpVertical || bDownVertical) ? MeasureModeType.VerticalProfil : MeasureModeType.DistanceProfil;
                // Same rules again, with Z as the first axis and X as the second.
                bFlipMeasure = ((bUpHorizontal || bDownHorizontal) && !bAxisZ) || (((bUpVertical || bDownVertical) ? (bAxisY) : false));
                bFlipNormal = bDownHorizontal ? true : bDownVertical ? true : false;
            }
            else
            {
                eMeasureModeType = MeasureModeType.DistanceProfil;
            }
        }
        /// <summary>
        /// Redraws measure_layer with a linear dimension for the two picks, offset 12 units from
        /// them, plus extension lines and gray markers at the measured points. Returns -1 when
        /// measure_layer does not exist, and 0 otherwise, including when the picks are incomplete
        /// and nothing is drawn.
        /// </summary>
        public int DrawMeasure(bool bFlipMeasure, bool bFlipNormal)
        {
            if (_bPoint1Selected && _bPoint2Selected && _pPoint1 != null && _pPoint2 != null && _ProcSurfObj1 != null )
            {
                Point3D P1 = null;
                Point3D P2 = null;
                Point3D P1_prime = null;
                Point3D P2_prime = null;
                Vector3D normal = null;
                singleViewportLayout.ResetLayer("measure_layer");
                if (eMeasureModeType == MeasureModeType.DistanceProfil)
                {
                    // P1_prime and P2_prime are copies of the picks, swapped when bFlipMeasure is
                    // set.
                    P1_prime = bFlipMeasure ? _pPoint2.Clone() as Point3D : _pPoint1.Clone() as Point3D;
                    P2_prime = bFlipMeasure ? _pPoint1.Clone() as Point3D : _pPoint2.Clone() as Point3D;
                    // In perspective outside Matrix mode, the offset comes from the block's depth
                    // direction when both picks lie on one block. Otherwise it is perpendicular to
                    // the segment and X, falling back to Y when the segment is parallel to X.
                    if (UserMode.EDesignMode != ModeType.Matrix && singleViewportLayout.CurrentView == viewType.Perspective)
                    {
                        if (_ProcSurfObj1 == _ProcSurfObj2)
                        {
                            var dir = ProcSurfaceObjectList.getProcSurfObjDepthDirection(_ProcSurfObj1);
                            normal = bFlipNormal ? -1 * dir : dir;
                        }
                        else
                        {
                            normal = bFlipNormal ? Vector3D.Cross(new Vector3D(P1_prime, P2_prime), Vector3D.AxisX) : Vector3D.Cross(Vector3D.AxisX,new Vector3D(P1_prime, P2_prime));
                            if (normal.IsZero)
                            {
                                normal = bFlipNormal ? Vector3D.Cross(new Vector3D(P1_prime, P2_prime), Vector3D.AxisY) : Vector3D.Cross(Vector3D.AxisY, new Vector3D(P1_prime, P2_prime));
                            }
                        }
                    }
                    else
                    {
                        // In the other views the offset is perpendicular to the segment within the
                        // view plane.
                        var direction1 = (singleViewportLayout.CurrentView == viewType.Top || singleViewportLayout.CurrentView == viewType.Bottom) ? Vector3D.AxisZ :
                                     (singleViewportLayout.CurrentView == viewType.Front || singleViewportLayout.CurrentView == viewType.Back) ? Vector3D.AxisY : Vector3D.AxisX;
                        normal = bFlipNormal ? Vector3D.Cross(new Vector3D(P1_prime, P2_prime), direction1) : Vector3D.Cross(direction1, new Vector3D(P1_prime, P2_prime));
                    }
                    
                    // P2 is P2_prime moved 12 units along the offset, and P1 is P1_prime projected
                    // onto the plane through P2 with the offset as normal, so a perpendicular
                    // offset moves both by 12. With a zero offset P1 stays null, the DistanceTo
                    // call below throws, and the empty catch absorbs it, so nothing is drawn.
                    if (!normal.IsZero)
                    {
                        normal.Length = 12; // Marker length
                        P2 = P2_prime + normal;
                        var plane1 = new Plane(P2, normal);
                        var plane1Param = plane1.Project(P1_prime);
                        P1 = plane1.PointAt(plane1Param);
                        // The offset is reversed before the dimension plane is built from P1, P2
                        // and P1 plus it.
                        normal.Negate();
                    }
                }
                else if (eMeasureModeType == MeasureModeType.HorizontalProfil)
                {
                    // A horizontal dimension sits 12 units beyond the second point along the
                    // view's up axis (Y in Top/Bottom, Z otherwise), and the first point is
                    // projected to that level. For example, in Front view with P1_prime (0,0,0),
                    // P2_prime (10,0,5) and no flips, P2 is (10,0,17), P1 is (0,0,17), and the
                    // dimension spans 10.
                    var direction1 = (singleViewportLayout.CurrentView == viewType.Top || singleViewportLayout.CurrentView == viewType.Bottom) ? Vector3D.AxisY :
                                     (singleViewportLayout.CurrentView == viewType.Front || singleViewportLayout.CurrentView == viewType.Back) ? Vector3D.AxisZ : Vector3D.AxisZ;
                        
                    P1_prime = bFlipMeasure ? _pPoint2.Clone() as Point3D : _pPoint1.Clone() as Point3D;
                    P2_prime = bFlipMeasure ? _pPoint1.Clone() as Point3D : _pPoint2.Clone() as Point3D;
                    normal = bFlipNormal ? -1 * direction1 : 1 * direction1;
                    normal.Length = 12; // Marker length
                    P2 = P2_prime + normal;
                    var plane1 = new Plane(P2, normal);
                    var plane1Param = plane1.Project(P1_prime);
                    P1 = plane1.PointAt(plane1Param);
                    normal.Negate();
                }
                else if (eMeasureModeType == MeasureModeType.VerticalProfil)
                {
                    // A vertical dimension sits 12 units beside the first point along the view's
                    // left-right axis (X in Top, Bottom, Front and Back, Y in Right and Left), and
                    // the second point is projected to that position.
                    var direction1 = (singleViewportLayout.CurrentView == viewType.Top || singleViewportLayout.CurrentView == viewType.Bottom) ? Vector3D.AxisX :
                                     (singleViewportLayout.CurrentView == viewType.Front || singleViewportLayout.CurrentView == viewType.Back) ? Vector3D.AxisX : Vector3D.AxisY;
                    P1_prime = bFlipMeasure ? _pPoint2.Clone() as Point3D : _pPoint1.Clone() as Point3D;
                    P2_prime = bFlipMeasure ? _pPoint1.Clone() as Point3D : _pPoint2.Clone() as Point3D;
                    normal = bFlipNormal ? -1 * direction1 : 1 * direction1;
                    normal.Length = 12; // Marker length
                    P1 = P1_prime + normal;
                    var plane1 = new Plane(P1, normal);
                    var plane1Param = plane1.Project(P2_prime);
                    P2 = plane1.PointAt(plane1Param);
                    normal.Negate();
                }
                if (singleViewportLayout.Layers.Contains("measure_layer"))
                {
                    try
                    {
                        double OverlayTextSize = 5;
                        // Dimensions no longer than the tolerance are not drawn.
                        if (P1.DistanceTo(P2) > UserMode._dTolerance)
                        {
                            // The plane is built while the offset still has length; zeroing it
                            // next puts the dimension line and its text anchor at the midpoint of
                            // P1 and P2.
                            var alinDimPlane = new Plane(P1, P2, P1 + normal);
                            normal.Length = 0;
                            var midPoint = new Point3D((P1.X + P2.X) / 2, (P1.Y + P2.Y) / 2, (P1.Z + P2.Z) / 2);
                            var alinDim = new LinearDim(alinDimPlane, P1, P2, midPoint + normal, 0.0);
                            // The dimension's own text is blanked, and the OverlayTextPosition in
                            // EntityData marks where the ttEdit0 overlay text goes.
                            alinDim.TextOverride = " ";
                            alinDim.ArrowheadSize = OverlayTextSize;
                            OverlayTextPosition tp = new OverlayTextPosition()
                            {
                                ForcedValue = "",
                                InsertionPoint = midPoint + normal,
                                TextType = OverlayTextType.ttEdit0
                            };
                            alinDim.EntityData = tp;
                            singleViewportLayout.Entities.Add(alinDim, "measure_layer", System.Drawing.Color.Black);
                            // Extension lines join the dimension ends to the measured points,
                            // which then get translucent gray markers.
                            singleViewportLayout.Entities.Add(new Line(P2, P2_prime), "measure_layer", System.Drawing.Color.Black);
                            singleViewportLayout.Entities.Add(new Line(P1, P1_prime), "measure_layer", System.Drawing.Color.Black);
                            
                            ProcSurfaceObjectList.Display(P1_prime, "measure_layer", System.Drawing.Color.FromArgb(128, System.Drawing.Color.Gray), 0.5);
                            ProcSurfaceObjectList.Display(P2_prime, "measure_layer", System.Drawing.Color.FromArgb(128, System.Drawing.Color.Gray), 0.5);
                            singleViewportLayout.Invalidate();
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    return -1;
                }
            }
            return 0;
        }
      
        /// <summary>
        /// Draws two red lines of weight 2 with the fPattern linetype on measure_layer: one from
        /// the drawing point's start to pEpure, and one from pEpure to its end.
        /// </summary>
        private void DisplayEpureLines(DrawingPoint dPoint, Point3D pEpure)
        {

            var line1 = new Line(dPoint.DrawingStartPoint, pEpure);
            line1.LineWeightMethod = colorMethodType.byLayer;
            line1.LineWeight = 2.0f;
            line1.LineTypeMethod = colorMethodType.byLayer;
            line1.LineTypeName = "fPattern";
            singleViewportLayout.Entities.Add(line1, "measure_layer", System.Drawing.Color.Red);
            var line2 = new Line(pEpure, dPoint.DrawingEndPoint);
            line2.LineWeightMethod = colorMethodType.byLayer;
            line2.LineWeight = 2.0f;
            line2.LineTypeMethod = colorMethodType.byLayer;
            line2.LineTypeName = "fPattern";
            singleViewportLayout.Entities.Add(line2, "measure_layer", System.Drawing.Color.Red);
        }
        
    }
}
