using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public partial class ProcSurfaceObject
    {
        #region Fields

        /// <summary>Number of segments of a bend side when it is written as a polyline.</summary>
        internal const int BEND_STEPS = 8;

        private List<Entity> _lGeometry;

        #endregion

        #region Contour points

        /// <summary>Vertices of a contour (curved edges sampled), without the closing point.</summary>
        internal static List<Point3D> ContourPoints(CustomContour contour)
        {
            List<Point3D> lPoints = new List<Point3D>();
            if (contour == null || contour.CompositeCurve == null)
            {
                return lPoints;
            }
            foreach (ICurve curve in contour.CompositeCurve.CurveList)
            {
                if (curve is Line || !(curve is Curve))
                {
                    lPoints.Add(Copy(curve.StartPoint));
                    continue;
                }
                Curve c = (Curve)curve;
                for (int i = 0; i < BEND_STEPS; i++)
                {
                    lPoints.Add(c.PointAt(c.Domain.t0 + c.Domain.Length * i / BEND_STEPS));
                }
            }
            for (int i = lPoints.Count - 1; i > 0 && lPoints.Count > 1; i--)
            {
                if (lPoints[i].DistanceTo(lPoints[(i + 1) % lPoints.Count]) < UserMode._dTolerance)
                {
                    lPoints.RemoveAt(i);
                }
            }
            return lPoints;
        }

        /// <summary>Closed contour through the points.</summary>
        internal static CustomContour MakeContour(List<Point3D> lPoints, ContourType eType)
        {
            List<CustomEdge> lEdges = new List<CustomEdge>();
            for (int i = 0; i < lPoints.Count; i++)
            {
                lEdges.Add(new CustomEdge(0, Copy(lPoints[i]), Copy(lPoints[(i + 1) % lPoints.Count])));
            }
            return new CustomContour(lEdges, eType);
        }

        /// <summary>Vertices of the adapted exterior contour.</summary>
        internal List<Point3D> GetExtPoints()
        {
            return ContourPoints(ExtContourAdapt);
        }

        /// <summary>Replaces the adapted exterior contour (the object is regenerated and drawn by the next RefreshAndDrawObjects).</summary>
        internal void SetExtPoints(List<Point3D> lPoints)
        {
            _extContourAdapt = MakeContour(lPoints, ContourType.SurfaceContour);
            ProcSurfaceObjectList.AddToRefreshList(ObjectName);
            ProcSurfaceObjectList.AddToDrawingList(ObjectName);
        }

        /// <summary>Centre of the object (mean of its contour vertices).</summary>
        public Point3D GetCenter()
        {
            List<Point3D> lPoints = FoldingObject ? BasicContourPoints() : GetExtPoints();
            if (lPoints.Count == 0)
            {
                return new Segment3D(OrigEdgeP1, OrigEdgeP2).MidPoint;
            }
            return new Point3D(lPoints.Average(p => p.X), lPoints.Average(p => p.Y), lPoints.Average(p => p.Z));
        }

        #endregion

        #region Contour creation and editing

        /// <summary>Contour vertices from the start edge and Direction (plate), clockwise around the depth as the create mode
        /// makes a plate (the notch mode cuts along edge x depth), or from the bend (fold).</summary>
        internal List<Point3D> BasicContourPoints()
        {
            if (!FoldingObject)
            {
                return Vector3D.Dot(Vector3D.Cross(OrigEdgeP2 - OrigEdgeP1, Direction), DepthDirection) < 0
                    ? new List<Point3D> { Copy(OrigEdgeP1), Copy(OrigEdgeP2), OrigEdgeP2 + Direction, OrigEdgeP1 + Direction }
                    : new List<Point3D> { Copy(OrigEdgeP1), OrigEdgeP1 + Direction, OrigEdgeP2 + Direction, Copy(OrigEdgeP2) };
            }
            double a = GetCylindricalRadAngle();
            List<Point3D> lPoints = new List<Point3D> { Copy(OrigEdgeP1) };
            for (int i = 0; i <= BEND_STEPS; i++)
            {
                lPoints.Add(BendPoint(OrigEdgeP2, a * i / BEND_STEPS));
            }
            for (int i = BEND_STEPS; i > 0; i--)
            {
                lPoints.Add(BendPoint(OrigEdgeP1, a * i / BEND_STEPS));
            }
            return lPoints;
        }

        /// <summary>Rebuilds the exterior contours (adapted and original) from the start edge, Direction and the bend.</summary>
        public void CreateContours()
        {
            List<Point3D> lPoints = BasicContourPoints();
            _extContourAdapt = MakeContour(lPoints, ContourType.SurfaceContour);
            _extContourOrig = MakeContour(lPoints, ContourType.SurfaceContour);
        }

        /// <summary>Removes repeated and aligned vertices of the exterior contour.</summary>
        public void CheckContours()
        {
            List<Point3D> lPoints = GetExtPoints();
            double dTol = UserMode._dTolerance;
            bool bChanged = true;
            while (bChanged && lPoints.Count > 3)
            {
                bChanged = false;
                for (int i = 0; i < lPoints.Count && lPoints.Count > 3; i++)
                {
                    Point3D prev = lPoints[(i + lPoints.Count - 1) % lPoints.Count];
                    Point3D next = lPoints[(i + 1) % lPoints.Count];
                    Vector3D v1 = lPoints[i] - prev;
                    Vector3D v2 = next - lPoints[i];
                    if (v1.Length < dTol || v2.Length < dTol || Vector3D.Cross(Unit(v1), Unit(v2)).Length < 1e-6 && Vector3D.Dot(v1, v2) > 0)
                    {
                        lPoints.RemoveAt(i);
                        bChanged = true;
                        break;
                    }
                }
            }
            SetExtPoints(lPoints);
        }

        /// <summary>Moves the start-edge end nearest p onto p (projected on the start edge line).</summary>
        public void AddOrigPoint(Point3D p)
        {
            List<Point3D> lPoints = GetExtPoints();
            Vector3D e = Unit(OrigEdgeP2 - OrigEdgeP1);
            Point3D pOnEdge = OrigEdgeP1 + Vector3D.Dot(p - OrigEdgeP1, e) * e;
            bool bFirst = p.DistanceTo(OrigEdgeP1) <= p.DistanceTo(OrigEdgeP2);
            Point3D pOld = bFirst ? OrigEdgeP1 : OrigEdgeP2;
            int iIndex = NearestIndex(lPoints, pOld);
            if (iIndex >= 0 && lPoints[iIndex].DistanceTo(pOld) < UserMode._dTolerance)
            {
                lPoints[iIndex] = Copy(pOnEdge);
                SetExtPoints(lPoints);
            }
            if (bFirst)
            {
                OrigEdgeP1 = pOnEdge;
            }
            else
            {
                OrigEdgeP2 = pOnEdge;
            }
        }

        /// <summary>Moves the start-edge end nearest p onto p projected on the start edge line (bTranslateEdge: the other end follows); call CreateContours after.
        /// The object is regenerated and drawn by the next RefreshAndDrawObjects.</summary>
        public void ReplaceOrig(Point3D p, bool bTranslateEdge)
        {
            p = p.ProjectTo(new Segment3D(OrigEdgeP1, OrigEdgeP2));
            ProcSurfaceObjectList.AddToRefreshList(ObjectName);
            ProcSurfaceObjectList.AddToDrawingList(ObjectName);
            bool bFirst = p.DistanceTo(OrigEdgeP1) <= p.DistanceTo(OrigEdgeP2);
            Vector3D vMove = p - (bFirst ? OrigEdgeP1 : OrigEdgeP2);
            if (bFirst || bTranslateEdge)
            {
                OrigEdgeP1 = OrigEdgeP1 + vMove;
            }
            if (!bFirst || bTranslateEdge)
            {
                OrigEdgeP2 = OrigEdgeP2 + vMove;
            }
        }

        /// <summary>Intersection line of two planes (MathUtils.Intersection).</summary>
        public planeIntersectionType Intersection(Plane plane1, Plane plane2, ref Segment3D seg)
        {
            return MathUtils.Intersection(plane1, plane2, ref seg);
        }

        /// <summary>Replaces the end vertex (start edge moved by Direction) nearest p by p projected on the end edge line.</summary>
        public void ReplaceEndVertex(Point3D p)
        {
            List<Point3D> lPoints = GetExtPoints();
            getEndSurface(out Point3D e1, out Point3D e2);
            p = p.ProjectTo(new Segment3D(e1, e2));
            Point3D pOld = p.DistanceTo(e1) <= p.DistanceTo(e2) ? e1 : e2;
            int iIndex = NearestIndex(lPoints, pOld);
            if (iIndex >= 0)
            {
                lPoints[iIndex] = Copy(p);
                SetExtPoints(lPoints);
            }
        }

        /// <summary>Inserts p in the exterior contour beside its nearest vertex, on the side of the end edge.</summary>
        public void AddEndVertex(Point3D p)
        {
            List<Point3D> lPoints = GetExtPoints();
            int iIndex = NearestIndex(lPoints, p);
            if (iIndex < 0)
            {
                return;
            }
            Point3D prev = lPoints[(iIndex + lPoints.Count - 1) % lPoints.Count];
            Point3D next = lPoints[(iIndex + 1) % lPoints.Count];
            lPoints.Insert(p.DistanceTo(next) < p.DistanceTo(prev) ? iIndex + 1 : iIndex, Copy(p));
            SetExtPoints(lPoints);
        }

        /// <summary>Snaps the start edge onto the end edge of the parent, on the parent face it starts on (unless kept), and takes the parent end depth.</summary>
        public void AdaptParentObject(bool bKeepP1, bool bKeepP2, bool bKeepDepth)
        {
            ProcSurfaceObject parent = GetParent();
            if (parent == null)
            {
                return;
            }
            parent.getEndSurfaceFolding(out Point3D e1, out Point3D e2);
            if (!IsInteriorParentOriented())
            {
                e1 = e1 + parent.GetEndDepthDirection();
                e2 = e2 + parent.GetEndDepthDirection();
            }
            Segment3D seg = new Segment3D(e1, e2);
            Vector3D u = Unit(e2 - e1);
            if (!bKeepP1)
            {
                OrigEdgeP1 = e1 + Vector3D.Dot(OrigEdgeP1 - e1, u) * u;
            }
            if (!bKeepP2)
            {
                OrigEdgeP2 = e1 + Vector3D.Dot(OrigEdgeP2 - e1, u) * u;
            }
            if (!bKeepDepth)
            {
                DepthDirection = parent.GetEndDepthDirection();
                DepthDirection.Length = SheetThickness;
                OrientFold();
            }
        }

        /// <summary>
        /// For a fold on its parent: its start edge runs so that Cross(P2 - P1, start tangent) points out of the parent's
        /// material (UnfoldObject lays the bend along Cross(Z, P1 - P2) from the edge) and it keeps its end depth.
        /// </summary>
        public void OrientFold()
        {
            if (!FoldingObject)
            {
                return;
            }
            if (Vector3D.Dot(Vector3D.Cross(OrigEdgeP2 - OrigEdgeP1, StartTangent()), GetParentOrientedDepthDirection()) > 0)
            {
                Point3D p = OrigEdgeP1;
                OrigEdgeP1 = OrigEdgeP2;
                OrigEdgeP2 = p;
            }
            DepthDirection = GetEndDepthDirection();
        }

        /// <summary>Sets the length of Direction so that the face reaches its farthest contour vertex.</summary>
        public void UpdateChamferInformations()
        {
            if (FoldingObject || Direction == null || Direction.Length < UserMode._dTolerance)
            {
                return;
            }
            Vector3D u = StartTangent();
            double dMax = GetExtPoints().Select(p => Vector3D.Dot(p - OrigEdgeP1, u)).DefaultIfEmpty(0).Max();
            if (dMax > UserMode._dTolerance)
            {
                Direction.Length = dMax / Math.Max(Vector3D.Dot(Unit(Direction), u), 1e-9);
            }
        }

        /// <summary>Finds the two contour edges meeting at the vertex nearest corner, both ending at it (previous -> corner, next -> corner); false when none is within tolerance.</summary>
        public bool FindEdges(Point3D corner, ref Segment3D edge0, ref Segment3D edge1, bool bOrigContour)
        {
            List<Point3D> lPoints = ContourPoints(bOrigContour ? ExtContourOrig : ExtContourAdapt);
            int i = NearestIndex(lPoints, corner);
            if (i < 0 || lPoints[i].DistanceTo(corner) > UserMode._dTolerance)
            {
                return false;
            }
            edge0 = new Segment3D(Copy(lPoints[(i + lPoints.Count - 1) % lPoints.Count]), Copy(lPoints[i]));
            edge1 = new Segment3D(Copy(lPoints[(i + 1) % lPoints.Count]), Copy(lPoints[i]));
            return true;
        }

        /// <summary>Hole edges through pFrom and pTo (a fold pulled from a hole); iIntersection = number found, -1 when none.</summary>
        public void DetectNgbSegments(Point3D pFrom, Point3D pTo, ref Segment3D segFrom, ref Segment3D segTo, double dTol, ref int iIntersection)
        {
            iIntersection = -1;
            foreach (CustomContour contour in IntContour)
            {
                List<Point3D> lPoints = ContourPoints(contour);
                for (int i = 0; i < lPoints.Count; i++)
                {
                    Segment3D seg = new Segment3D(lPoints[i], lPoints[(i + 1) % lPoints.Count]);
                    if (segFrom == null && pFrom.DistanceTo(pFrom.ProjectTo(seg)) < dTol)
                    {
                        segFrom = seg;
                        iIntersection = Math.Max(iIntersection, 0) + 1;
                    }
                    if (segTo == null && pTo.DistanceTo(pTo.ProjectTo(seg)) < dTol)
                    {
                        segTo = seg;
                        iIntersection = Math.Max(iIntersection, 0) + 1;
                    }
                }
            }
        }

        /// <summary>Cuts from the face the strip pFrom-pTo taken by a fold pulled from a hole: dLength along the in-plane part of vEnd.</summary>
        public void AdaptHoleWithFold(ref Point3D pFrom, ref Point3D pTo, Vector3D vStart, Vector3D vEnd, double dLength)
        {
            Vector3D n = Unit(DepthDirection);
            Vector3D v = vEnd - Vector3D.Dot(vEnd, n) * n;
            if (v.Length < 1e-9)
            {
                v = vStart - Vector3D.Dot(vStart, n) * n;
            }
            if (v.Length < 1e-9 || dLength <= 0)
            {
                return;
            }
            v.Length = dLength;
            List<Point3D> lCut = new List<Point3D> { Copy(pFrom), Copy(pTo), pTo + v, pFrom + v };
            IntContour.Add(MakeContour(lCut, ContourType.Hole));
            pFrom = pFrom + v;
            pTo = pTo + v;
        }

        /// <summary>Index of the point of lPoints nearest p (-1 for an empty list).</summary>
        internal static int NearestIndex(List<Point3D> lPoints, Point3D p)
        {
            int iBest = -1;
            for (int i = 0; i < lPoints.Count; i++)
            {
                if (iBest < 0 || lPoints[i].DistanceTo(p) < lPoints[iBest].DistanceTo(p))
                {
                    iBest = i;
                }
            }
            return iBest;
        }

        #endregion

        #region Surfaces

        /// <summary>
        /// Face of the object: planar face for a plate (bTop: the face on the other side); for a fold, the face standing on its start edge,
        /// Direction.Length long away from the bend, of normal Cross(that side, P2 - P1), which SplitRadiusComputing develops.
        /// </summary>
        public CustomEntity GetSurfaceWithHoles(bool bTop)
        {
            Vector3D vSide = FoldingObject ? -Direction.Length * BendSide() : null;
            Surface surface = FoldingObject ? CustomLib3D.CreatePlanarSurface(MakeContour(new List<Point3D> { OrigEdgeP1, OrigEdgeP1 + vSide,
                OrigEdgeP2 + vSide, OrigEdgeP2 }, ContourType.SurfaceContour).CompositeCurve, new Plane(OrigEdgeP1, vSide, OrigEdgeP2 - OrigEdgeP1)) : CreateFlatSurface(bTop, false, bTop);
            return surface == null ? null : new CustomEntity(surface);
        }

        /// <summary>
        /// Planar face used for unfolding (bTop: on the top side): the plate face, or for a fold the flat strip of width
        /// angle x radius, through the points UnfoldObject unfolds from (start edge, moved by the depth on the top side).
        /// </summary>
        public CustomEntity GetSurfaceWithHoles2(bool bTop)
        {
            Surface surface = CreateFlatSurface(bTop, FoldingObject, bTop);
            return surface == null ? null : new CustomEntity(surface);
        }

        /// <summary>
        /// Planar face through (P1F, P2F) = bTop ? (P2, P1) + depth : (P1, P2), depth = DepthDirection for a plate,
        /// GetParentOrientedDepthDirection() for a fold; its normal points from the face into the material (depth, or
        /// -depth on the top side), so that faces which continue one another across a bend have the same normal
        /// (UnfoldObject aligns it with Z). bDevelopedFold: the strip of a fold developed at the inner radius;
        /// bOnTopFace: the face is moved to the top side; bOutward: the normal points out of the material instead (a plate's
        /// face as the design view draws it, read so by the modes that pick a face: protective film, corners, notch).
        /// </summary>
        internal Surface CreateFlatSurface(bool bTop, bool bDevelopedFold, bool bOnTopFace, bool bOutward = false)
        {
            Vector3D vOffset = bTop ? GetParentOrientedDepthDirection() : new Vector3D(0, 0, 0);
            if (!FoldingObject && bTop)
            {
                vOffset = Copy(DepthDirection);
            }
            Point3D p1F = (bTop ? OrigEdgeP2 : OrigEdgeP1) + vOffset;
            Point3D p2F = (bTop ? OrigEdgeP1 : OrigEdgeP2) + vOffset;
            Vector3D d = StartTangent();
            List<Point3D> lPoints;
            if (bDevelopedFold)
            {
                double dWidth = GetCylindricalRadAngle() * Radius;
                if (dWidth < 10 * CustomLib3D._dTolerance)
                {
                    // (sharp fold) a strip no wider than the tolerance loses its sides; UnfoldObject stretches it to the flat width
                    dWidth = 10 * CustomLib3D._dTolerance;
                }
                Vector3D vBack = bOnTopFace ? new Vector3D(0, 0, 0) : -1 * vOffset;
                lPoints = new List<Point3D> { p2F + vBack, p1F + vBack, p1F + dWidth * d + vBack, p2F + dWidth * d + vBack };
            }
            else
            {
                lPoints = GetExtPoints().Select(p => bOnTopFace ? p + vOffset : Copy(p)).ToList();
            }
            if (lPoints.Count < 3)
            {
                return null;
            }
            Vector3D n = Unit(FoldingObject ? GetParentOrientedDepthDirection() : DepthDirection);
            if (bTop != bOutward)
            {
                n = -1 * n;
            }
            Vector3D vX = Unit(p2F - p1F);
            Plane plane = new Plane(Copy(lPoints[0]), vX, Vector3D.Cross(n, vX));
            lPoints.Add(lPoints[0]);
            List<ICurve> lCurves = new List<ICurve>();
            for (int i = 0; i < lPoints.Count - 1; i++)
            {
                lCurves.Add(new Line(Copy(lPoints[i]), Copy(lPoints[i + 1])));
            }
            PlanarSurface surface = CustomLib3D.CreatePlanarSurface(new CompositeCurve(lCurves), plane);
            List<CompositeCurve> lHoles = bDevelopedFold || surface == null ? new List<CompositeCurve>() : IntContour
                .Where(c => c.ContourType == ContourType.Hole || c.ContourType == ContourType.Cutout)
                .Select(c => MoveCopy(c.CompositeCurve, bOnTopFace ? vOffset : null)).ToList();
            return lHoles.Count == 0 ? surface : CustomEntity.BuildPlanar(surface.Plane, new CompositeCurve(surface.ExtractEdges()), lHoles);
        }

        /// <summary>Copy of a contour curve, translated by vMove when given.</summary>
        private static CompositeCurve MoveCopy(CompositeCurve cc, Vector3D vMove)
        {
            CompositeCurve copy = (CompositeCurve)cc.Clone();
            if (vMove != null)
            {
                copy.TransformBy(new Translation(vMove));
            }
            return copy;
        }

        /// <summary>Cylindrical band of a fold, between the arcs described by the ends of the start edge.</summary>
        internal Surface CreateBendSurface(bool bTop)
        {
            Arc[] arcs = BendArcs(bTop);
            if (arcs == null)
            {
                return CreateFlatSurface(bTop, true, bTop);
            }
            // the band faces out of the sheet: away from the axis on the outer face (radius Radius + SheetThickness), towards it on
            // the inner one; Ruled(arc1, arc2) faces away from the axis when start edge x start tangent points to the bend side
            bool bAway = Vector3D.Dot(Vector3D.Cross(OrigEdgeP2 - OrigEdgeP1, StartTangent()), BendSide()) > 0;
            return bAway == (arcs[0].Radius > Radius + SheetThickness / 2) ? Surface.Ruled(arcs[0], arcs[1]) : Surface.Ruled(arcs[1], arcs[0]);
        }

        /// <summary>End faces of a fold, facing out of the sheet: the sectors between the bands' arcs at either end of the start edge (none when a band is flat).</summary>
        private IEnumerable<Surface> CreateBendEnds()
        {
            Arc[] a0 = FoldingObject ? BendArcs(false) : null, a1 = FoldingObject ? BendArcs(true) : null;
            for (int i = 0; a0 != null && a1 != null && i < 2; i++)
            {
                Surface face = Surface.Ruled(a0[i], a1[i]);
                yield return Vector3D.Dot(face.Normal(0.5, 0.5), (2 * i - 1) * (OrigEdgeP2 - OrigEdgeP1)) > 0 ? face : Surface.Ruled(a1[i], a0[i]);
            }
        }

        /// <summary>Arcs described by the ends of the start edge (P1, P2) on the face bTop of a fold, from the start of the bend to its end; null when the band is flat.</summary>
        private Arc[] BendArcs(bool bTop)
        {
            double a = GetCylindricalRadAngle();
            Vector3D n = BendSide();
            double r = ReferenceRadius();
            Vector3D vOffset = new Vector3D(0, 0, 0);
            if (bTop)
            {
                vOffset = GetParentOrientedDepthDirection();
            }
            double rFace = Vector3D.Dot(vOffset, n) > 0 ? r - SheetThickness : (bTop ? r + SheetThickness : r);
            if (a < 1e-6 || rFace < UserMode._dTolerance)
            {
                return null;
            }
            Point3D c1 = OrigEdgeP1 + r * n;
            Point3D c2 = OrigEdgeP2 + r * n;
            Vector3D vRadius = -rFace * n;
            Vector3D vEnd = -rFace * (Math.Cos(a) * n - Math.Sin(a) * StartTangent());
            return new[] { new Arc(c1, c1 + vRadius, c1 + vEnd), new Arc(c2, c2 + vRadius, c2 + vEnd) };
        }

        /// <summary>Entities last generated for the object (see ProcSurfaceObjectList.RefreshGeometry).</summary>
        internal List<Entity> Geometry
        {
            get { return _lGeometry; }
        }

        /// <summary>Regenerates the entities of the object: its faces (or bands) on both sides of the sheet, the side faces of a plate or the end faces of a fold, and its holes.</summary>
        internal List<Entity> Regen()
        {
            _lGeometry = new List<Entity>();
            if (IsUnVisible())
            {
                return _lGeometry;
            }
            Surface surface = FoldingObject ? CreateBendSurface(false) : CreateFlatSurface(false, false, false, true);
            if (surface != null)
            {
                // the face and the one on the other side of the sheet (GetSurfaceWithHoles(true)), and a fold's end faces
                foreach (Surface face in new[] { surface, FoldingObject ? CreateBendSurface(true) : CreateFlatSurface(true, false, true, true) }.Concat(CreateBendEnds()).Where(f => f != null))
                {
                    face.Color = Color;
                    face.ColorMethod = colorMethodType.byEntity;
                    face.EntityData = ObjectName;
                    _lGeometry.Add(face);
                }
                if (!FoldingObject && surface is PlanarSurface ps)
                {
                    // the side faces of the sheet, one per edge: the pull mode picks an edge through them (in the contour's
                    // order: the face's loop, turned round its outward normal, runs the other way)
                    Vector3D vDepth = Copy(DepthDirection);
                    foreach (ICurve edge in ps.ExtractEdges().Take(ExtContourAdapt?.CompositeCurve.CurveList.Count ?? 0).Reverse())
                    {
                        Point3D pa = edge.StartPoint, pb = edge.EndPoint;
                        Vector3D vAlong = Unit(pa - pb);
                        Vector3D vOut = Unit(Vector3D.Cross(ps.Plane.AxisZ, pa - pb));
                        PlanarSurface side = new PlanarSurface(new Plane(Copy(pb), vAlong, Vector3D.Cross(vOut, vAlong)), new List<List<ICurve>>
                        {
                            new List<ICurve> { new Line(Copy(pb), Copy(pa)), new Line(Copy(pa), pa + vDepth), new Line(pa + vDepth, pb + vDepth), new Line(pb + vDepth, Copy(pb)) }
                        });
                        side.Color = Color;
                        side.ColorMethod = colorMethodType.byEntity;
                        side.EntityData = ObjectName;
                        _lGeometry.Add(side);
                    }
                    // the wall of each hole of the faces, one face per curve of the hole's contour, between the curve and its copy on
                    // the other face, facing into the hole (to the left of a contour turning counter-clockwise round the depth); not
                    // picked, so that the modes still pick the face round the hole there (the delete mode its hole, the hole mode that face)
                    foreach (CustomContour hole in IntContour.Where(c => c.ContourType == ContourType.Hole || c.ContourType == ContourType.Cutout))
                    {
                        List<Point3D> lHole = ContourPoints(hole);
                        bool bCcw = Enumerable.Range(1, Math.Max(0, lHole.Count - 2)).Sum(i => Vector3D.Dot(Vector3D.Cross(lHole[i] - lHole[0], lHole[i + 1] - lHole[0]), vDepth)) > 0;
                        foreach (ICurve edge in hole.CompositeCurve.CurveList)
                        {
                            ICurve top = (ICurve)((Entity)edge).Clone();
                            top.TransformBy(new Translation(vDepth));
                            Surface wall = bCcw ? Surface.Ruled(top, edge) : Surface.Ruled(edge, top);
                            wall.Color = Color;
                            wall.ColorMethod = colorMethodType.byEntity;
                            wall.EntityData = ObjectName;
                            wall.Selectable = false;
                            _lGeometry.Add(wall);
                        }
                    }
                }
            }
            foreach (CustomContour hole in IntContour)
            {
                List<Point3D> lPoints = ContourPoints(hole);
                if (lPoints.Count < 2)
                {
                    continue;
                }
                lPoints.Add(lPoints[0]);
                List<ICurve> lCurves = new List<ICurve>();
                for (int i = 0; i < lPoints.Count - 1; i++)
                {
                    lCurves.Add(new Line(lPoints[i], lPoints[i + 1]));
                }
                CompositeCurve cc = new CompositeCurve(lCurves);
                cc.Color = System.Drawing.Color.Black;
                cc.ColorMethod = colorMethodType.byEntity;
                cc.EntityData = hole;
                _lGeometry.Add(cc);
            }
            return _lGeometry;
        }

        /// <summary>Forgets the generated entities.</summary>
        public void DisposeGeometry()
        {
            _lGeometry = null;
        }

        #endregion
    }
}
