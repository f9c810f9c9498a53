using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public static partial class ProcSurfaceObjectList
    {
        #region Fields

        /// <summary>End frame (end edge and a point along the end tangent) of each object when its family was last placed.</summary>
        private static readonly Dictionary<string, Point3D[]> _dEndFrames = new Dictionary<string, Point3D[]>();

        #endregion

        #region Family

        /// <summary>
        /// Both ends of the end edge plus a point one end tangent past the first end: three points,
        /// so Align3D can fix a rigid move.
        /// </summary>
        private static Point3D[] EndFrame(ProcSurfaceObject obj)
        {
            obj.getEndSurfaceFolding(out Point3D e1, out Point3D e2);
            return new[] { e1, e2, e1 + obj.EndTangent() };
        }

        /// <summary>
        /// After object iIndex changed (length, angle, radius, edge), moves the children attached to its end edge
        /// (and their descendants) rigidly with that edge, then regenerates and draws them.
        /// </summary>
        public static void UpdateProcSurfObjAndFamily(int iIndex)
        {
            // The whole family is updated first, then everything queued is drawn in one pass.
            UpdateFamily(iIndex);
            RefreshAndDrawObjects(false);
        }

        private static void UpdateFamily(int iIndex)
        {
            // An index out of range does nothing.
            if (iIndex < 0 || iIndex >= _lProcSurfObj.Count)
            {
                return;
            }
            ProcSurfaceObject obj = _lProcSurfObj[iIndex];
            // A fold gets its depth direction from its end; any other object has its outline built
            // again.
            if (obj.FoldingObject)
            {
                obj.DepthDirection = obj.GetEndDepthDirection();
            }
            else
            {
                obj.CreateContours();
            }
            // The new frame is taken after the rebuild and compared with the one stored when the
            // family was last placed.
            Point3D[] newFrame = EndFrame(obj);
            AddToRefreshList(obj.ObjectName);
            AddToDrawingList(obj.ObjectName);
            // With no stored frame (first placement) or no children nothing moves; the frames are
            // only recorded below.
            if (_dEndFrames.TryGetValue(obj.ObjectName, out Point3D[] oldFrame) && obj.GetChildren().Count > 0)
            {
                // Maps the old end frame onto the new, so children keep their place relative to
                // the end edge: a flange lengthened by 10 moves them 10.
                Transformation t = new Align3D(oldFrame[0], newFrame[0], oldFrame[1], newFrame[1], oldFrame[2], newFrame[2]);
                Segment3D oldEdge = new Segment3D(oldFrame[0], oldFrame[1]);
                foreach (ProcSurfaceObject child in obj.GetChildren())
                {
                    // Only children starting within sheet thickness plus tolerance of the old end
                    // edge move; the others stay put.
                    if (child.OrigEdgeP1.DistanceTo(child.OrigEdgeP1.ProjectTo(oldEdge)) > obj.SheetThickness + UserMode._dTolerance) // a fold may start on the other face
                    {
                        continue;
                    }
                    Vector3D vChildDirection = ProcSurfaceObject.Copy(child.Direction); // set by the caller with the object's new end
                    foreach (string sName in GetFamily(child.ObjectName))
                    {
                        ProcSurfaceObject o = getProcSurObjByName(sName);
                        o.TransformBy(t);
                        // Descendants' frames move with them, so later updates measure from the
                        // moved place; the child's own frame is handled below.
                        if (sName != child.ObjectName && _dEndFrames.TryGetValue(sName, out Point3D[] g))
                        {
                            _dEndFrames[sName] = g.Select(p => { Point3D q = (Point3D)p.Clone(); q.TransformBy(t); return q; }).ToArray();
                        }
                        AddToRefreshList(sName);
                        AddToDrawingList(sName);
                    }
                    // Only the child gets its direction back; its descendants keep the transformed
                    // ones.
                    child.Direction = vChildDirection;
                    // the child's own end may have changed too (its length set with the fold's): its outline is made again, its children follow it
                    Point3D[] childFrame = _dEndFrames.TryGetValue(child.ObjectName, out Point3D[] f) ? f.Select(p => { Point3D q = (Point3D)p.Clone(); q.TransformBy(t); return q; }).ToArray() : null;
                    // When the moved old frame differs from the child's actual end, the child's
                    // end changed as well; that frame becomes the reference and the child's
                    // children follow it through the recursive call.
                    if (childFrame != null && childFrame.Zip(EndFrame(child), (p, q) => p.DistanceTo(q)).Max() > UserMode._dTolerance)
                    {
                        _dEndFrames[child.ObjectName] = childFrame;
                        UpdateFamily(getProcSurfObjIndex(child.ObjectName));
                    }
                }
            }
            // Frames of the whole family are recorded last, replacing those stored during
            // recursion, so the next call measures from this state.
            foreach (string sName in GetFamily(obj.ObjectName))
            {
                _dEndFrames[sName] = EndFrame(getProcSurObjByName(sName));
            }
        }

        #endregion

        #region Alter

        /// <summary>
        /// Alters the exterior contour of object sName and returns 0, or -1 when nothing was done. iType 0: the contour
        /// between p0 and p1 (on one edge) is moved by dValue0 along vDir (a notch inwards, a pull outwards);
        /// 1: round corner of radius dValue0 at p0; 2: chamfer dValue0 x dValue1 at p0; 6: rectangular corner relief
        /// dValue0 x dValue1 at p0; AlterType values: see the AlterType overload.
        /// </summary>
        public static int AlterObject(string sName, Point3D p0, Point3D p1, double dValue0, double dValue1, int iType, Vector3D vDir = null)
        {
            ProcSurfaceObject obj = getProcSurObjByName(sName);
            if (obj == null || p0 == null)
            {
                return -1;
            }
            List<Point3D> lPoints = obj.GetExtPoints();
            double dTol = UserMode._dTolerance;
            int iCorner = ProcSurfaceObject.NearestIndex(lPoints, p0);
            int iRes = -1;
            switch (iType)
            {
                case 0:
                    iRes = MoveContourPart(obj, lPoints, p0, p1, vDir, dValue0);
                    break;
                case 1:
                case 2:
                case 6:
                    // A corner is found only when p0 is within the larger of the tolerance and 1.0
                    // of a vertex: with tolerance 0.01, a point 0.8 away still picks it.
                    if (iCorner < 0 || lPoints[iCorner].DistanceTo(p0) > Math.Max(dTol, 1.0))
                    {
                        return -1;
                    }
                    // A round uses one radius on both edges; a chamfer or relief takes dValue0 on
                    // the previous edge and dValue1 on the next.
                    lPoints = CutCorner(lPoints, iCorner, dValue0, iType == 1 ? dValue0 : dValue1, iType);
                    iRes = lPoints == null ? -1 : 0;
                    break;
                case (int)AlterType.ReplacePoint:
                    if (iCorner < 0 || p1 == null)
                    {
                        return -1;
                    }
                    lPoints[iCorner] = ProcSurfaceObject.Copy(p1);
                    iRes = 0;
                    break;
                case (int)AlterType.AddPoint:
                    iRes = InsertPoint(lPoints, p0, p1, dValue0);
                    break;
                case (int)AlterType.RemovePoint:
                    // At least 4 vertices, so 3 remain after the removal.
                    if (iCorner < 0 || lPoints.Count < 4)
                    {
                        return -1;
                    }
                    lPoints.RemoveAt(iCorner);
                    iRes = 0;
                    break;
            }
            if (iRes != 0)
            {
                return -1;
            }
            // Type 0 has already stored its contour in MoveContourPart (and may have moved the
            // family), so it is not stored again.
            if (iType != 0)
            {
                obj.SetExtPoints(lPoints);
            }
            CurrentBlock = sName;
            RefreshObject(sName);
            return 0;
        }

        /// <summary>Point edit of the exterior contour: replace the vertex p0 by p1, add a point at dDistance from p0 towards p1, or remove the vertex p0.</summary>
        public static int AlterObject(string sName, Point3D p0, Point3D p1, double dDistance, double dUnused, AlterType eType)
        {
            // The enum value goes to the int overload; point edits use no direction.
            return AlterObject(sName, p0, p1, dDistance, dUnused, (int)eType, null);
        }

        /// <summary>Copies the adapted exterior contour of object sName into its original contour (before a notch).</summary>
        public static void SaveExtContourOrig(string sName)
        {
            ProcSurfaceObject obj = getProcSurObjByName(sName);
            if (obj != null)
            {
                // A new CustomContour built from the adapted one is assigned, so the two are
                // separate objects.
                obj.ExtContourOrig = new CustomContour(obj.ExtContourAdapt);
            }
        }

        /// <summary>
        /// Moves back the edge p0-p1 of object sParentName by vMove (p0, p1 follow), cuts reliefs dWidth x dDepth at both
        /// ends when eRad is BURNING, and when bAddFold adds a fold of the settings' radius on the moved edge, bending towards vFold.
        /// </summary>
        public static void AddNotchAndFold(string sParentName, ref Point3D p0, ref Point3D p1, Vector3D vMove, Vector3D vFold, double dWidth,
            double dDepth, radType eRad, bool bAddFold, bool bDraw)
        {
            ProcSurfaceObject obj = getProcSurObjByName(sParentName);
            // The edge moves as a type 0 alter of length vMove.Length along vMove; when it fails
            // nothing else happens and p0, p1 stay unchanged.
            if (obj == null || vMove == null || AlterObject(sParentName, p0, p1, vMove.Length, 0, 0, vMove) != 0)
            {
                return;
            }
            // The caller gets the edge at its new place, and the reliefs and fold below use it.
            p0 = p0 + vMove;
            p1 = p1 + vMove;
            if (eRad == radType.BURNING && dWidth > 0 && dDepth > 0)
            {
                // Each new end gets its own relief, dWidth along the previous edge and dDepth
                // along the next (see CutCorner).
                AlterObject(sParentName, p0, null, dWidth, dDepth, 6);
                AlterObject(sParentName, p1, null, dWidth, dDepth, 6);
            }
            if (bAddFold && vFold != null && vFold.Length > 0)
            {
                addProcSurfObj(ref p0, ref p1, vFold, obj.DepthDirection, 90, 0, sParentName, false, -1, true);
            }
            if (bDraw)
            {
                // Passing false lets the caller draw once after several notches.
                RefreshAndDrawObjects(false);
            }
        }

        /// <summary>Moves the part p0-p1 of the contour edge holding both points by dValue along vDir; pulls the whole end edge of a flange.</summary>
        private static int MoveContourPart(ProcSurfaceObject obj, List<Point3D> lPoints, Point3D p0, Point3D p1, Vector3D vDir, double dValue)
        {
            double dTol = UserMode._dTolerance;
            if (p1 == null || vDir == null || vDir.Length < 1e-9 || Math.Abs(dValue) < dTol)
            {
                return -1;
            }
            Vector3D w = ProcSurfaceObject.Unit(vDir);
            // A negative dValue moves against vDir.
            w.Length = dValue;
            obj.getEndSurface(out Point3D e1, out Point3D e2);
            // Pulling the end edge: not a fold, p0-p1 is the end edge, the move runs along
            // Direction, and only the two end-edge vertices lie at its ends. The flange is then
            // lengthened, not only reshaped.
            bool bEndEdge = !obj.FoldingObject && SameSegment(new Segment3D(p0, p1), e1, e2, dTol) &&
                            Vector3D.Cross(ProcSurfaceObject.Unit(w), ProcSurfaceObject.Unit(obj.Direction)).Length < 1e-6 &&
                            lPoints.Count(p => p.DistanceTo(e1) < dTol || p.DistanceTo(e2) < dTol) == 2;
            for (int i = 0; i < lPoints.Count; i++)
            {
                Point3D a = lPoints[i];
                Point3D b = lPoints[(i + 1) % lPoints.Count];
                Segment3D seg = new Segment3D(a, b);
                // The first contour edge holding both points is used.
                if (p0.DistanceTo(p0.ProjectTo(seg)) > dTol || p1.DistanceTo(p1.ProjectTo(seg)) > dTol)
                {
                    continue;
                }
                // q0 is the point nearer a, so the four points follow contour order. Example: edge
                // (0,0)-(10,0), points x 2 and 6, w (0,-3): adds (2,0), (2,-3), (6,-3), (6,0), a
                // notch 4 wide and 3 deep.
                Point3D q0 = a.DistanceTo(p0) <= a.DistanceTo(p1) ? p0 : p1;
                Point3D q1 = q0 == p0 ? p1 : p0;
                lPoints.InsertRange(i + 1, new[] { ProcSurfaceObject.Copy(q0), q0 + w, q1 + w, ProcSurfaceObject.Copy(q1) });
                obj.SetExtPoints(lPoints);
                obj.CheckContours();
                if (bEndEdge)
                {
                    // Direction grows by w; the family update then moves the children with the new
                    // end.
                    obj.Direction = obj.Direction + w;
                    UpdateProcSurfObjAndFamily(getProcSurfObjIndex(obj.ObjectName));
                }
                return 0;
            }
            return -1;
        }

        /// <summary>Replaces vertex i by a round (iType 1), a chamfer (2) or a rectangular relief (6).</summary>
        private static List<Point3D> CutCorner(List<Point3D> lPoints, int i, double d0, double d1, int iType)
        {
            Point3D c = lPoints[i];
            Point3D prev = lPoints[(i + lPoints.Count - 1) % lPoints.Count];
            Point3D next = lPoints[(i + 1) % lPoints.Count];
            Vector3D u0 = ProcSurfaceObject.Unit(prev - c);
            Vector3D u1 = ProcSurfaceObject.Unit(next - c);
            // dHalf is half the corner angle. A round's tangent points lie d0/tan(dHalf) from the
            // corner and its centre d0/sin(dHalf) along the bisector: at 90° with radius 5, 5 and
            // about 7.07.
            double dHalf = Vector3D.AngleBetween(u0, u1) / 2.0;
            double dCut0 = iType == 1 ? d0 / Math.Tan(dHalf) : d0;
            double dCut1 = iType == 1 ? d0 / Math.Tan(dHalf) : d1;
            double dTol = UserMode._dTolerance;
            // Fails for sizes not above 0, straight corners, or a cut longer than its edge plus
            // the tolerance.
            if (d0 <= 0 || d1 <= 0 || dHalf < 1e-6 || dCut0 > c.DistanceTo(prev) + dTol || dCut1 > c.DistanceTo(next) + dTol)
            {
                return null;
            }
            List<Point3D> lNew = new List<Point3D>();
            if (iType == 1)
            {
                Point3D a = c + dCut0 * u0;
                Vector3D vBis = ProcSurfaceObject.Unit(u0 + u1);
                Point3D center = c + (d0 / Math.Sin(dHalf)) * vBis;
                Vector3D ra = a - center;
                Vector3D rb = (c + dCut1 * u1) - center;
                double dSweep = Vector3D.AngleBetween(ra, rb);
                Vector3D axis = Vector3D.Cross(ra, rb);
                // BEND_STEPS + 1 points from ra to rb about their cross product, the shorter way
                // round.
                for (int k = 0; k <= ProcSurfaceObject.BEND_STEPS; k++)
                {
                    Vector3D r = ProcSurfaceObject.Copy(ra);
                    r.TransformBy(new Rotation(dSweep * k / ProcSurfaceObject.BEND_STEPS, axis));
                    lNew.Add(center + r);
                }
            }
            else if (iType == 2)
            {
                lNew.Add(c + dCut0 * u0);
                lNew.Add(c + dCut1 * u1);
            }
            else
            {
                lNew.Add(c + dCut0 * u0);
                // The relief's inner corner: a rectangle when the edges meet at 90°, a
                // parallelogram otherwise.
                lNew.Add(c + dCut0 * u0 + dCut1 * u1);
                lNew.Add(c + dCut1 * u1);
            }
            List<Point3D> lResult = new List<Point3D>(lPoints);
            lResult.RemoveAt(i);
            // New points falling on a neighbour (a cut as long as the edge) are dropped, so no
            // vertex is doubled.
            lResult.InsertRange(i, lNew.Where(p => p.DistanceTo(prev) > dTol && p.DistanceTo(next) > dTol));
            // a cut over a whole edge leaves the edge's other end with both its neighbours on one side (a spike of no width): it goes
            int n = lResult.Count;
            // Only prev and next can go; they are matched by reference, since the result holds the
            // same point objects.
            return lResult.Where((p, k) => !((ReferenceEquals(p, prev) || ReferenceEquals(p, next)) &&
                                             Vector3D.AngleBetween(lResult[(k + n - 1) % n] - p, lResult[(k + 1) % n] - p) < 1e-6)).ToList();
        }

        private static int InsertPoint(List<Point3D> lPoints, Point3D p0, Point3D p1, double dDistance)
        {
            int i = ProcSurfaceObject.NearestIndex(lPoints, p0);
            if (i < 0 || p1 == null)
            {
                return -1;
            }
            // When p1 is the vertex after p0 the point goes after p0; otherwise it goes before p0,
            // p1 being taken as the previous vertex.
            int iNext = ProcSurfaceObject.NearestIndex(lPoints, p1);
            Vector3D v = ProcSurfaceObject.Unit(p1 - p0);
            // dDistance is measured from p0 towards p1 and is not limited to the edge's length.
            Point3D pNew = p0 + dDistance * v;
            if (iNext == (i + 1) % lPoints.Count)
            {
                lPoints.Insert(i + 1, pNew);
            }
            else
            {
                lPoints.Insert(i, pNew);
            }
            return 0;
        }

        #endregion

        #region Corners

        /// <summary>Vertex of the exterior contour of object sName nearest p.</summary>
        public static Point3D FindClosestCorner(Point3D p, Surface surface, string sName)
        {
            ProcSurfaceObject obj = getProcSurObjByName(sName);
            if (obj == null || p == null)
            {
                return null;
            }
            List<Point3D> lPoints = obj.GetExtPoints();
            int i = ProcSurfaceObject.NearestIndex(lPoints, p);
            return i < 0 ? null : lPoints[i];
        }

        /// <summary>Centre of the round corner of radius dRadius at corner; bAtFold: the corner touches a fold.</summary>
        public static Point3D GetCornerCurve(string sName, Point3D corner, double dRadius, ref bool bAtFold)
        {
            double dAdapted = dRadius;
            return CornerCenter(sName, corner, dRadius, ref bAtFold, ref dAdapted, false);
        }

        /// <summary>Same as GetCornerCurve, the radius reduced (dAdaptedRadius) so that the round fits the shorter edge.</summary>
        public static Point3D GetCornerCurveAndAdaptRadius(string sName, Point3D corner, double dRadius, ref bool bAtFold, ref double dAdaptedRadius)
        {
            return CornerCenter(sName, corner, dRadius, ref bAtFold, ref dAdaptedRadius, true);
        }

        private static Point3D CornerCenter(string sName, Point3D corner, double dRadius, ref bool bAtFold, ref double dAdapted, bool bAdapt)
        {
            ProcSurfaceObject obj = getProcSurObjByName(sName);
            if (obj == null || corner == null)
            {
                return null;
            }
            List<Point3D> lPoints = obj.GetExtPoints();
            int i = ProcSurfaceObject.NearestIndex(lPoints, corner);
            if (i < 0 || lPoints.Count < 3)
            {
                return null;
            }
            Point3D c = lPoints[i];
            Point3D prev = lPoints[(i + lPoints.Count - 1) % lPoints.Count];
            Point3D next = lPoints[(i + 1) % lPoints.Count];
            double dHalf = Vector3D.AngleBetween(prev - c, next - c) / 2.0;
            if (dHalf < 1e-6)
            {
                return null;
            }
            dAdapted = dRadius;
            // The largest radius whose tangent points stay on both edges: at 90° with edges 4 and
            // 10, radius 4.
            double dMax = Math.Min(c.DistanceTo(prev), c.DistanceTo(next)) * Math.Tan(dHalf);
            // Above it GetCornerCurve gets null, while the adapting call lowers the radius to the
            // limit.
            if (dAdapted > dMax + UserMode._dTolerance)
            {
                if (!bAdapt)
                {
                    return null;
                }
                dAdapted = dMax;
            }
            // True when a fold child of this object, or this object's parent fold, has a
            // start-edge or end-edge end at the corner.
            bAtFold = _lProcSurfObj.Any(o => o.FoldingObject && (o.ParentBlockName == sName || o.ObjectName == obj.ParentBlockName) &&
                                         (c.DistanceTo(o.OrigEdgeP1) < UserMode._dTolerance || c.DistanceTo(o.OrigEdgeP2) < UserMode._dTolerance ||
                                          EndOnFold(o, c)));
            Vector3D vBis = ProcSurfaceObject.Unit(ProcSurfaceObject.Unit(prev - c) + ProcSurfaceObject.Unit(next - c));
            // The centre lies on the bisector at radius / sin(dHalf).
            return c + (dAdapted / Math.Sin(dHalf)) * vBis;
        }

        private static bool EndOnFold(ProcSurfaceObject fold, Point3D p)
        {
            fold.getEndSurfaceFolding(out Point3D e1, out Point3D e2);
            return p.DistanceTo(e1) < UserMode._dTolerance || p.DistanceTo(e2) < UserMode._dTolerance;
        }

        /// <summary>Points of a smooth transition from pStart along vEdge over dDistance, rising along vMain as a bend of angle dAngle (radians) and radius dRadius.</summary>
        public static List<Point3D> GenerateSinForm(Point3D pStart, Vector3D vEdge, Vector3D vMain, double dAngle, double dRadius, double dDistance)
        {
            List<Point3D> lPoints = new List<Point3D>();
            Vector3D u = ProcSurfaceObject.Unit(vEdge);
            Vector3D m = ProcSurfaceObject.Unit(vMain);
            for (int i = 0; i <= ProcSurfaceObject.BEND_STEPS; i++)
            {
                double t = (double)i / ProcSurfaceObject.BEND_STEPS;
                // Rise dRadius(1 - cos(dAngle·t)): with dAngle π/2 it reaches dRadius at t = 1 and
                // about 0.29 dRadius at t = 0.5.
                lPoints.Add(pStart + (dDistance * t) * u + (dRadius * (1 - Math.Cos(dAngle * t))) * m);
            }
            return lPoints;
        }

        #endregion

        #region Holes and trims

        /// <summary>Adds closed curves as holes of object sName (moved onto its face); without bAddMatter only the curves lying inside the face are kept.</summary>
        public static void AddHoles(string sName, List<CompositeCurve> lCurves, bool bAddMatter)
        {
            ProcSurfaceObject obj = getProcSurObjByName(sName);
            if (obj == null || lCurves == null)
            {
                return;
            }
            List<Point3D> lFace = obj.GetExtPoints();
            foreach (CompositeCurve curve in lCurves)
            {
                List<Point3D> lHole = CurvePoints(curve);
                // a hole of no size (a shape whose size is still 0) is not cut
                if (lHole.Count > 2 && lHole.Any(p => p.DistanceTo(lHole[0]) > UserMode._dTolerance)
                    && (bAddMatter || lHole.All(p => IsInside(lFace, p, obj.DepthDirection))))
                {
                    // a hole placed on the other side of the sheet is kept on the object's face
                    CompositeCurve hole = (CompositeCurve)curve.Clone();
                    Vector3D n = ProcSurfaceObject.Unit(obj.DepthDirection);
                    // The hole moves along the normal by its first point's offset from the face
                    // plane through OrigEdgeP1: a hole 2 behind the face comes forward 2.
                    hole.TransformBy(new Translation(-Vector3D.Dot(lHole[0] - obj.OrigEdgeP1, n) * n));
                    // Holes are only appended; the same curve given twice gives two holes.
                    obj.IntContour.Add(new CustomContour(hole, ContourType.Hole));
                }
            }
            RefreshObject(sName);
        }

        /// <summary>Hole of object sName nearest p (within dTol of its contour), as a curve; null when none.</summary>
        public static void getProcSurfObjectByEntityNearestHole(string sName, Point3D p, int dTol, ref ICurve hole)
        {
            hole = null;
            ProcSurfaceObject obj = getProcSurObjByName(sName);
            // A boundary within dTol is accepted; with <=, a later contour at the same distance
            // replaces the earlier one.
            double dBest = dTol;
            foreach (CustomContour contour in obj?.IntContour ?? new List<CustomContour>())
            {
                List<Point3D> lPoints = ProcSurfaceObject.ContourPoints(contour);
                for (int i = 0; i < lPoints.Count; i++)
                {
                    Segment3D seg = new Segment3D(lPoints[i], lPoints[(i + 1) % lPoints.Count]);
                    double d = p.DistanceTo(p.ProjectTo(seg));
                    if (d <= dBest)
                    {
                        dBest = d;
                        List<ICurve> lCurves = new List<ICurve>();
                        for (int k = 0; k < lPoints.Count; k++)
                        {
                            lCurves.Add(new Line(lPoints[k], lPoints[(k + 1) % lPoints.Count]));
                        }
                        // EntityData carries the contour so RemoveHole can find it; the curve is
                        // made of lines through the contour points, so round holes come back as
                        // polygons.
                        hole = new CompositeCurve(lCurves) { EntityData = contour };
                    }
                }
            }
        }

        /// <summary>Removes from object sName the hole given by getProcSurfObjectByEntityNearestHole; false when not found.</summary>
        public static bool RemoveHole(string sName, ICurve hole)
        {
            ProcSurfaceObject obj = getProcSurObjByName(sName);
            CustomContour contour = (hole as Entity)?.EntityData as CustomContour;
            // Removal needs the contour object set in EntityData by the lookup above.
            if (obj == null || contour == null || !obj.IntContour.Remove(contour))
            {
                return false;
            }
            RefreshObject(sName);
            return true;
        }

        /// <summary>Cuts object sName by the planes, keeping the side of its start edge; 0 when cut, -1 otherwise.</summary>
        public static int ComputeTrim(string sName, List<Plane> lPlanes)
        {
            ProcSurfaceObject obj = getProcSurObjByName(sName);
            if (obj == null || lPlanes == null)
            {
                return -1;
            }
            // The side kept holds the middle of the start edge; when that lies on a plane, the
            // object's centre decides.
            Point3D pKeep = new Segment3D(obj.OrigEdgeP1, obj.OrigEdgeP2).MidPoint;
            List<Point3D> lPoints = obj.GetExtPoints();
            int iCount = lPoints.Count;
            bool bCut = false;
            foreach (Plane plane in lPlanes)
            {
                double dSign = Math.Sign(Side(plane, pKeep));
                if (dSign == 0)
                {
                    dSign = Math.Sign(Side(plane, obj.GetCenter()));
                }
                List<Point3D> lNew = new List<Point3D>();
                for (int i = 0; i < lPoints.Count; i++)
                {
                    Point3D a = lPoints[i];
                    Point3D b = lPoints[(i + 1) % lPoints.Count];
                    double da = dSign * Side(plane, a);
                    double db = dSign * Side(plane, b);
                    // Each plane clips the polygon in turn: vertices on the kept side (on the
                    // plane included) stay and each edge crossing the plane adds its crossing
                    // point.
                    if (da >= 0)
                    {
                        lNew.Add(a);
                    }
                    if (da * db < 0)
                    {
                        // Example: da = 2, db = -6 put the point at 2/8 = 0.25 of the way from a
                        // to b.
                        lNew.Add(a + (da / (da - db)) * (b - a));
                    }
                }
                // Cut when the count changed or a point moved; the index is clamped because lNew
                // can be longer than lPoints.
                bCut |= lNew.Count != lPoints.Count || lNew.Where((p, k) => p.DistanceTo(lPoints[Math.Min(k, lPoints.Count - 1)]) > UserMode._dTolerance).Any();
                lPoints = lNew;
            }
            // Nothing cut, or fewer than 3 points left, leaves the object unchanged.
            if (!bCut || lPoints.Count < 3)
            {
                return -1;
            }
            obj.SetExtPoints(lPoints);
            obj.CheckContours();
            RefreshObject(sName);
            return 0;
        }

        private static double Side(Plane plane, Point3D p)
        {
            // A true distance only for a unit AxisZ; callers use the sign and the ratio of two
            // values.
            return Vector3D.Dot(p - plane.Origin, plane.AxisZ);
        }

        /// <summary>True when p (in the plane of the polygon) is inside it.</summary>
        private static bool IsInside(List<Point3D> lPolygon, Point3D p, Vector3D vNormal)
        {
            Vector3D n = ProcSurfaceObject.Unit(vNormal);
            double dAngle = 0;
            for (int i = 0; i < lPolygon.Count; i++)
            {
                Vector3D a = lPolygon[i] - p;
                Vector3D b = lPolygon[(i + 1) % lPolygon.Count] - p;
                if (a.Length < 1e-9 || b.Length < 1e-9)
                {
                    return true;
                }
                // The signed angles add up to about ±2π inside and 0 outside; π splits the two. A
                // point on a vertex counts as inside.
                dAngle += Math.Sign(Vector3D.Dot(Vector3D.Cross(a, b), n)) * Vector3D.AngleBetween(a, b);
            }
            return Math.Abs(dAngle) > Math.PI;
        }

        #endregion

        #region Delete

        /// <summary>Removes object sName (with its descendants when bWithChildren) from the part and from the viewport.</summary>
        public static void DeleteProcSurfaceObject(object sender, string sName, bool bWithChildren)
        {
            // Names are gathered before removal, while the tree can still be walked.
            List<string> lNames = bWithChildren ? GetFamily(sName) : new List<string> { sName };
            // The parent is read before the object is removed.
            string sParent = getParentObjectName(sName);
            foreach (string s in lNames)
            {
                _lProcSurfObj.RemoveAll(o => o.ObjectName == s);
                _dEndFrames.Remove(s);
                _lDrawingList.Remove(s);
                _lRefreshList.Remove(s);
                EraseObject(s);
            }
            if (!bWithChildren)
            {
                // Without their parent removed with them, direct children are attached to the
                // deleted object's parent so the tree stays joined.
                foreach (ProcSurfaceObject child in _lProcSurfObj.Where(o => o.ParentBlockName == sName))
                {
                    child.ParentBlockName = sParent;
                }
            }
            if (lNames.Contains(CurrentBlock))
            {
                // The current block falls back to the last object, or null when none is left.
                CurrentBlock = _lProcSurfObj.Count > 0 ? _lProcSurfObj.Last().ObjectName : null;
            }
            SingleViewportLayout?.Invalidate();
        }

        /// <summary>Removes object sName and all its descendants.</summary>
        public static void deleteTree(string sName)
        {
            DeleteProcSurfaceObject(null, sName, true);
        }

        #endregion

        #region Object transformation

        private static void RefreshObject(string sName)
        {
            AddToRefreshList(sName);
            AddToDrawingList(sName);
            RefreshAndDrawObjects(false);
        }

        #endregion
    }

    public partial class ProcSurfaceObject
    {
        /// <summary>Moves the object (edges, vectors, contours) by the transformation t.</summary>
        public void TransformBy(Transformation t)
        {
            // Edge points are moved in place; null ones are skipped.
            foreach (Point3D p in new[] { OrigEdgeP1, OrigEdgeP2, parentEdgeSelectedP1, parentEdgeSelectedP2 }.Where(p => p != null))
            {
                p.TransformBy(t);
            }
            Direction.TransformBy(t);
            DepthDirection.TransformBy(t);
            // The contours are replaced by transformed copies rather than moved in place.
            ExtContourAdapt = Transformed(ExtContourAdapt, t);
            ExtContourOrig = Transformed(ExtContourOrig, t);
            IntContour = IntContour.Select(c => Transformed(c, t)).ToList();
        }

        private static CustomContour Transformed(CustomContour contour, Transformation t)
        {
            // a copy, its curves (round holes) kept
            CustomContour copy = new CustomContour(contour);
            // Edge points and the composite curve both move, so they stay in agreement.
            copy.Edges.ForEach(e => e.Points.ForEach(p => p.TransformBy(t)));
            copy.CompositeCurve.TransformBy(t);
            return copy;
        }
    }
}
