using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Sheet-metal math: flat-pattern ("épure") points of a fold for exterior, interior, middle and tangent
    /// dimensioning, K-factor, plane intersections, object axes and block-reference transformation chains.
    /// </summary>
    /// <remarks>
    /// Fold frame used by the ComputeEpure*/ComputeMilieu*/ComputeTan* functions, for a fold edge S (P0,P1) lying on
    /// the inner face of the parent, a bend angle A (radians, 0 = flat), an inner radius R and a depth direction D
    /// (the parent's thickness vector oriented from the inner face to the outer face, |D| = thickness T):
    /// n = D/|D|, e = (P1-P0)/|P1-P0|, u = e x n (in the parent plane, away from the parent: the parts orient their fold edges so), M = middle of S,
    /// C = M - R n (bend axis), child flange direction c = cos(A) u - sin(A) n, child face normal m = sin(A) u + cos(A) n.
    /// </remarks>
    public static partial class MathUtils
    {
        #region Fold frame

        /// <summary>Unit vectors and centre of a fold; false when the data can't make a bend.</summary>
        private static bool GetFoldFrame(Segment3D seg, double dAngle, double dRadius, Vector3D vDepth,
            out Vector3D n, out Vector3D u, out Vector3D c, out Vector3D m, out Point3D pCenter, out double dThickness)
        {
            n = u = c = m = null;
            pCenter = null;
            dThickness = 0;
            if (seg == null || vDepth == null || seg.Length < UserMode._dTolerance || vDepth.Length < UserMode._dTolerance)
            {
                return false;
            }
            dThickness = vDepth.Length;
            n = vDepth.Clone() as Vector3D;
            n.Normalize();
            Vector3D e = new Vector3D(seg.P0, seg.P1);
            e.Normalize();
            u = Vector3D.Cross(e, n);
            u.Normalize();
            c = Math.Cos(dAngle) * u - Math.Sin(dAngle) * n;
            m = Math.Sin(dAngle) * u + Math.Cos(dAngle) * n;
            pCenter = seg.MidPoint - dRadius * n;
            return true;
        }

        /// <summary>
        /// Exterior épure (outer virtual sharp) of a fold: M + T n + (R+T) tan(A/2) u. <paramref name="pTangent"/> is where
        /// the outer arc meets the child flange (C + (R+T) m), <paramref name="vFlange"/> the child flange direction c.
        /// Null when the bend angle gives no intersection (A near 0 or near pi).
        /// </summary>
        public static Point3D ComputeEpureEXT(Segment3D seg, double dAngle, double dRadius, Vector3D vDepth, out Point3D pTangent, out Vector3D vFlange)
        {
            return ComputeEpure(seg, dAngle, dRadius, vDepth, true, out pTangent, out vFlange);
        }

        /// <summary>
        /// Interior épure (inner virtual sharp) of a fold: M + R tan(A/2) u. <paramref name="pTangent"/> is where the inner
        /// arc meets the child flange (C + R m), <paramref name="vFlange"/> the child flange direction c.
        /// </summary>
        public static Point3D ComputeEpureINT(Segment3D seg, double dAngle, double dRadius, Vector3D vDepth, out Point3D pTangent, out Vector3D vFlange)
        {
            return ComputeEpure(seg, dAngle, dRadius, vDepth, false, out pTangent, out vFlange);
        }

        private static Point3D ComputeEpure(Segment3D seg, double dAngle, double dRadius, Vector3D vDepth, bool bExterior, out Point3D pTangent, out Vector3D vFlange)
        {
            pTangent = null;
            vFlange = null;
            double dTol = UserMode._dTolerance;
            if (dAngle < dTol || dAngle > Math.PI - dTol ||
                !GetFoldFrame(seg, dAngle, dRadius, vDepth, out Vector3D n, out Vector3D u, out Vector3D c, out Vector3D m, out Point3D pCenter, out double dT))
            {
                return null;
            }
            double dR = bExterior ? dRadius + dT : dRadius;
            pTangent = pCenter + dR * m;
            vFlange = c;
            return pCenter + dR * n + dR * Math.Tan(dAngle / 2.0) * u;
        }

        /// <summary>
        /// Middle of the outer bend arc: C + (R+T) b with b = cos(A/2) n + sin(A/2) u. <paramref name="pTangent"/> is the
        /// outer tangent point on the child flange, <paramref name="vNormal"/> the child face normal m.
        /// </summary>
        public static Point3D ComputeMilieuEXT(Segment3D seg, double dAngle, double dRadius, Vector3D vDepth, ref Point3D pTangent, ref Vector3D vNormal)
        {
            return ComputeArcPoint(seg, dAngle, dRadius, vDepth, true, dAngle / 2.0, ref pTangent, ref vNormal);
        }

        /// <summary>
        /// Middle of the inner bend arc: C + R b. <paramref name="pTangent"/> is the inner tangent point on the child
        /// flange, <paramref name="vNormal"/> the child face normal m.
        /// </summary>
        public static Point3D ComputeMilieuINT(Segment3D seg, double dAngle, double dRadius, Vector3D vDepth, ref Point3D pTangent, ref Vector3D vNormal)
        {
            return ComputeArcPoint(seg, dAngle, dRadius, vDepth, false, dAngle / 2.0, ref pTangent, ref vNormal);
        }

        /// <summary>
        /// Tangent dimension point: the point of the outer bend circle whose tangent line is parallel to the child flange,
        /// on the parent's side, C - (R+T) c (for A = 90° it is where the outer arc leaves the parent). Projected on the
        /// child's outer face it lies R+T before the outer tangent point <paramref name="pTangent"/>; <paramref name="vNormal"/>
        /// is the child face normal m.
        /// </summary>
        public static Point3D ComputeTanEXT(Segment3D seg, double dAngle, double dRadius, Vector3D vDepth, ref Point3D pTangent, ref Vector3D vNormal)
        {
            return ComputeArcPoint(seg, dAngle, dRadius, vDepth, true, dAngle - Math.PI / 2.0, ref pTangent, ref vNormal);
        }

        /// <summary>Point of the inner/outer bend circle at radial angle dPhi from n towards u.</summary>
        private static Point3D ComputeArcPoint(Segment3D seg, double dAngle, double dRadius, Vector3D vDepth, bool bExterior, double dPhi, ref Point3D pTangent, ref Vector3D vNormal)
        {
            if (dAngle < UserMode._dTolerance ||
                !GetFoldFrame(seg, dAngle, dRadius, vDepth, out Vector3D n, out Vector3D u, out Vector3D c, out Vector3D m, out Point3D pCenter, out double dT))
            {
                return null;
            }
            double dR = bExterior ? dRadius + dT : dRadius;
            pTangent = pCenter + dR * m;
            vNormal = m;
            return pCenter + dR * (Math.Cos(dPhi) * n + Math.Sin(dPhi) * u);
        }

        /// <summary>
        /// Exterior épure from an interior one on the flange of object <paramref name="iObject"/>: the outer virtual sharp of
        /// the flange's child fold lies T tan(A/2) further along the flange <paramref name="vFlange"/>. Null without child fold.
        /// </summary>
        public static Point3D ComputeEpureEXTFromEpureINT(int iObject, Point3D pEpureInt, Vector3D vFlange)
        {
            int iChild = GetChildFold(iObject);
            if (iChild < 0 || pEpureInt == null || vFlange == null || vFlange.IsZero)
            {
                return null;
            }
            ProcSurfaceObject fold = ProcSurfaceObjectList.ProcSurfObj[iChild];
            double dAngle = fold.Angle * Math.PI / 180.0;
            if (dAngle > Math.PI - UserMode._dTolerance)
            {
                return null;
            }
            Vector3D v = vFlange.Clone() as Vector3D;
            v.Length = fold.SheetThickness * Math.Tan(dAngle / 2.0);
            return pEpureInt + v;
        }

        #endregion

        #region Part queries

        /// <summary>
        /// Inputs of the ComputeEpure* functions for a fold object: its start edge moved onto the inner face of the bend,
        /// oriented so that e x n points away from the parent, and the thickness vector from the inner to the outer face.
        /// </summary>
        private static void GetFoldInput(ProcSurfaceObject fold, out Segment3D seg, out Vector3D vOuter)
        {
            Vector3D vDepth = fold.GetParentOrientedDepthDirection();
            seg = new Segment3D(fold.OrigEdgeP1, fold.OrigEdgeP2);
            vOuter = vDepth;
            if (Vector3D.Dot(fold.BendSide(), vDepth) > 0)
            {
                seg = new Segment3D(fold.OrigEdgeP1 + vDepth, fold.OrigEdgeP2 + vDepth);
                vOuter = -1 * vDepth;
            }
            if (Vector3D.Dot(Vector3D.Cross(new Vector3D(seg.P0, seg.P1), vOuter), fold.StartTangent()) < 0)
            {
                seg = new Segment3D(seg.P1, seg.P0);
            }
        }

        /// <summary>Index of the first folding child of object iObject, or -1.</summary>
        private static int GetChildFold(int iObject)
        {
            var list = ProcSurfaceObjectList.ProcSurfObj;
            if (iObject < 0 || iObject >= list.Count)
            {
                return -1;
            }
            string sName = list[iObject].ObjectName;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].FoldingObject && list[i].ParentBlockName == sName)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>True for the measure types that dimension on the interior face (11, 13, 16, 17).</summary>
        private static bool IsInteriorMeasure(int iMeasureType)
        {
            return iMeasureType == 11 || iMeasureType == 13 || iMeasureType == 16 || iMeasureType == 17;
        }

        /// <summary>
        /// Épure of the child fold of flange <paramref name="iObject"/> for the measure type (interior épure for 11, 13, 16,
        /// 17, exterior otherwise). <paramref name="pCurrentEpure"/> is the end of the flange on the same face (the distance
        /// between both is the fold's set-back), <paramref name="pChildEpure"/> the tangent point on the child side and
        /// <paramref name="iChildIndex"/> the fold's index. Null (index -1) when the flange has no child fold.
        /// </summary>
        public static Point3D GetChildEpure(int iObject, int iMeasureType, out Point3D pCurrentEpure, out Point3D pChildEpure, out int iChildIndex)
        {
            pCurrentEpure = pChildEpure = null;
            iChildIndex = GetChildFold(iObject);
            if (iChildIndex < 0)
            {
                return null;
            }
            ProcSurfaceObject fold = ProcSurfaceObjectList.ProcSurfObj[iChildIndex];
            GetFoldInput(fold, out Segment3D seg, out Vector3D vDepth);
            bool bInterior = IsInteriorMeasure(iMeasureType);
            double dAngle = fold.Angle * Math.PI / 180.0;
            Point3D pEpure = bInterior
                ? ComputeEpureINT(seg, dAngle, fold.Radius, vDepth, out pChildEpure, out Vector3D v1)
                : ComputeEpureEXT(seg, dAngle, fold.Radius, vDepth, out pChildEpure, out Vector3D v2);
            pCurrentEpure = bInterior ? seg.MidPoint : seg.MidPoint + vDepth;
            return pEpure;
        }

        /// <summary>
        /// Middle of the free end of object <paramref name="iObject"/>'s flange (OrigEdge + Direction), on the outer face
        /// (+ DepthDirection) when <paramref name="bExterior"/>.
        /// </summary>
        public static Point3D GetExtPoint(int iObject, bool bExterior)
        {
            Point3D p1 = null, p2 = null;
            return GetExtPoint(iObject, bExterior, ref p1, ref p2);
        }

        /// <summary>Same as GetExtPoint(int, bool), also giving both ends of the free edge.</summary>
        public static Point3D GetExtPoint(int iObject, bool bExterior, ref Point3D p1, ref Point3D p2)
        {
            var list = ProcSurfaceObjectList.ProcSurfObj;
            if (iObject < 0 || iObject >= list.Count)
            {
                return null;
            }
            ProcSurfaceObject obj = list[iObject];
            Vector3D v = obj.Direction.Clone() as Vector3D;
            if (bExterior)
            {
                v = v + obj.DepthDirection;
            }
            p1 = obj.OrigEdgeP1 + v;
            p2 = obj.OrigEdgeP2 + v;
            return new Segment3D(p1, p2).MidPoint;
        }

        /// <summary>
        /// Start and end of the bend arc of fold <paramref name="iObject"/> at the middle of its edge, on the outer face when
        /// <paramref name="bExterior"/>, else on the inner face.
        /// </summary>
        public static void GetRadiusStartEndPoint(int iObject, bool bExterior, out Point3D pStart, out Point3D pEnd)
        {
            ProcSurfaceObject fold = ProcSurfaceObjectList.ProcSurfObj[iObject];
            GetFoldInput(fold, out Segment3D seg, out Vector3D vDepth);
            Point3D pTangent = null;
            Vector3D vNormal = null;
            double dAngle = fold.Angle * Math.PI / 180.0;
            pStart = bExterior ? seg.MidPoint + vDepth : seg.MidPoint;
            if (bExterior)
            {
                ComputeMilieuEXT(seg, dAngle, fold.Radius, vDepth, ref pTangent, ref vNormal);
            }
            else
            {
                ComputeMilieuINT(seg, dAngle, fold.Radius, vDepth, ref pTangent, ref vNormal);
            }
            pEnd = pTangent ?? pStart.Clone() as Point3D;
        }

        /// <summary>In-plane axes of object iObject: the edge direction and the in-plane perpendicular (DepthDirection x edge).</summary>
        public static void GetAxes(int iObject, out Vector3D vAxis0, out Vector3D vAxis1)
        {
            ProcSurfaceObject obj = ProcSurfaceObjectList.ProcSurfObj[iObject];
            vAxis0 = new Vector3D(obj.OrigEdgeP1, obj.OrigEdgeP2);
            vAxis0.Normalize();
            vAxis1 = Vector3D.Cross(obj.DepthDirection, vAxis0);
            vAxis1.Normalize();
        }

        /// <summary>
        /// K-factor of a fold taken from its own Radius, as UnfoldObject uses it (neutral fibre at Radius + K x thickness):
        /// with a modified radius, the one that puts that fibre where the modified radius and its K-factor put it.
        /// </summary>
        public static double ComputeKFactor(ProcSurfaceObject obj)
        {
            double dRadius = obj.ModifiedRadius > -1 ? obj.ModifiedRadius : obj.Radius;
            double dKFactor = MaterialUtilities.ComputeKFactor(obj.MaterialType, obj.SheetThickness, dRadius);
            return obj.SheetThickness > 0 ? dKFactor + (dRadius - obj.Radius) / obj.SheetThickness : dKFactor;
        }

        /// <summary>K-factor of a material for a thickness and an inner radius.</summary>
        public static double ComputeKFactor(int iMaterialType, double dThickness, double dRadius)
        {
            return MaterialUtilities.ComputeKFactor(iMaterialType, dThickness, dRadius);
        }

        /// <summary>
        /// Shortest straight flange (Direction length) next to object <paramref name="obj"/>: its parent and its children
        /// that are not folds, or the object itself when it is not a fold.
        /// </summary>
        public static double GetMinBorder(ProcSurfaceObject obj)
        {
            double dMin = double.MaxValue;
            foreach (ProcSurfaceObject o in ProcSurfaceObjectList.ProcSurfObj)
            {
                bool bNeighbour = o == obj || o.ObjectName == obj.ParentBlockName || o.ParentBlockName == obj.ObjectName;
                if (bNeighbour && !o.FoldingObject && o.Direction != null)
                {
                    dMin = Math.Min(dMin, o.Direction.Length);
                }
            }
            return dMin;
        }

        /// <summary>
        /// Angle (radians) and straight flange vector of the flange after fold <paramref name="iFoldingObject"/> from its two
        /// dimensions: <paramref name="dDim0"/> along the flange and <paramref name="dDim1"/> its horizontal (along the parent)
        /// or vertical (across the parent) projection as <paramref name="mcB"/> says. The set-back of the fold on the face
        /// <paramref name="mcA"/> starts from is taken off. <paramref name="vFlange"/> is null when the dimensions don't fit.
        /// -1: the fold to come on the last selected edge (which takes the angle), of the settings' radius, bending to its face's depth side.
        /// </summary>
        public static void ComputeXY(int iFoldingObject, MeasureCustom mcA, MeasureCustom mcB, double dDim0, double dDim1, double dThickness, out double dAngle, out Vector3D vFlange)
        {
            dAngle = 0;
            vFlange = null;
            SelectedEdge edge = iFoldingObject == -1 ? EdgeSelectionManager.GetLastSelectedEdge() : null;
            ProcSurfaceObject face = edge == null ? null : ProcSurfaceObjectList.getProcSurObjByName(edge.parentBlockName);
            if ((face == null && (iFoldingObject < 0 || iFoldingObject >= ProcSurfaceObjectList.ProcSurfObj.Count)) || dDim0 <= 0 || Math.Abs(dDim1) > dDim0)
            {
                return;
            }
            dAngle = mcB.Measure == MeasureType.Vertical ? Math.Asin(Math.Abs(dDim1) / dDim0) : Math.Acos(dDim1 / dDim0);
            ProcSurfaceObject fold = face == null ? ProcSurfaceObjectList.ProcSurfObj[iFoldingObject] : null;
            Segment3D seg;
            Vector3D vDepth;
            if (fold != null)
            {
                GetFoldInput(fold, out seg, out vDepth);
            }
            else
            {
                // the outer face is the reference face; the flange leaves the face across the edge
                vDepth = ProcSurfaceObject.Unit(face.DepthDirection);
                Vector3D vUp = Vector3D.Dot(edge.nearestEdge3d.P0 - face.OrigEdgeP1, vDepth) * vDepth;
                seg = new Segment3D(edge.nearestEdge3d.P0 - vUp, edge.nearestEdge3d.P1 - vUp);
                if (Vector3D.Dot(Vector3D.Cross(new Vector3D(seg.P0, seg.P1), vDepth), seg.MidPoint - face.GetCenter()) < 0)
                {
                    seg = new Segment3D(seg.P1, seg.P0);
                }
            }
            vDepth.Length = dThickness;
            double dRadius = fold != null ? fold.Radius : SettingsManager._settings.dInteriorRadius;
            bool bInterior = mcA.Start == MeasurePoint.Interieur || mcA.Start == MeasurePoint.MilieuInterieur;
            Point3D pEpure = bInterior
                ? ComputeEpureINT(seg, dAngle, dRadius, vDepth, out Point3D pTangent, out vFlange)
                : ComputeEpureEXT(seg, dAngle, dRadius, vDepth, out pTangent, out vFlange);
            if (pEpure == null)
            {
                vFlange = null;
                return;
            }
            double dLength = dDim0 - pEpure.DistanceTo(pTangent);
            vFlange.Length = Math.Max(dLength, UserMode._dTolerance);
            if (edge != null)
            {
                edge._dAngle = dAngle * 180.0 / Math.PI;
            }
        }

        #endregion

        #region Geometry

        /// <summary>Intersection line of two planes (see Plane.Intersection).</summary>
        public static planeIntersectionType Intersection(Plane p1, Plane p2, ref Segment3D seg)
        {
            planeIntersectionType t = Plane.Intersection(p1, p2, out Segment3D s);
            seg = s;
            return t;
        }

        /// <summary>Segment of the line of <paramref name="seg"/> that covers the segment and every projected point.</summary>
        public static Segment3D MaximizeSeg(Segment3D seg, List<Point3D> lPoints)
        {
            double t0 = 0, t1 = 1;
            foreach (Point3D p in lPoints.Where(p => p != null))
            {
                double t = seg.Project(p);
                t0 = Math.Min(t0, t);
                t1 = Math.Max(t1, t);
            }
            Point3D a = seg.PointAt(t0), b = seg.PointAt(t1);
            seg.P0 = a;
            seg.P1 = b;
            return seg;
        }

        /// <summary>True when both vectors point the same way (opposite ones differ) and, unless <paramref name="bDirectionOnly"/>, have the same length.</summary>
        public static bool AreEqual(Vector3D v1, Vector3D v2, bool bDirectionOnly)
        {
            return CustomLib3D.AreSimilar(v1, v2) && (bDirectionOnly || Math.Abs(v1.Length - v2.Length) < UserMode._dTolerance);
        }

        /// <summary>
        /// Intersection of the infinite lines of two segments projected in the plane of normal <paramref name="vNormal"/>
        /// through s1; false when parallel.
        /// </summary>
        public static bool IntersectWithInfinite(Segment3D s1, Segment3D s2, Vector3D vNormal, out Point3D pOut)
        {
            pOut = null;
            Plane pl = new Plane(s1.P0, vNormal);
            Point2D a0 = pl.Project(s1.P0), a1 = pl.Project(s1.P1), b0 = pl.Project(s2.P0), b1 = pl.Project(s2.P1);
            double dx1 = a1.X - a0.X, dy1 = a1.Y - a0.Y, dx2 = b1.X - b0.X, dy2 = b1.Y - b0.Y;
            double den = dx1 * dy2 - dy1 * dx2;
            if (Math.Abs(den) < 1e-12)
            {
                return false;
            }
            double t = ((b0.X - a0.X) * dy2 - (b0.Y - a0.Y) * dx2) / den;
            pOut = pl.PointAt(a0.X + t * dx1, a0.Y + t * dy1);
            return true;
        }

        /// <summary>True when the closed curve turns counter-clockwise seen from the plane's normal (signed area &gt; 0).</summary>
        public static bool IsOrientedCounterClockWise(CompositeCurve cc, Plane plane)
        {
            List<Point3D> lPoints = CustomLib2D.SamplePoints(cc);
            double dArea = 0;
            for (int i = 0; i < lPoints.Count; i++)
            {
                Point2D a = plane.Project(lPoints[i]), b = plane.Project(lPoints[(i + 1) % lPoints.Count]);
                dArea += a.X * b.Y - b.X * a.Y;
            }
            return dArea > 0;
        }

        /// <summary>Same points in reverse order.</summary>
        public static List<Point3D> InverseOrder(List<Point3D> lPoints)
        {
            List<Point3D> l = new List<Point3D>(lPoints);
            l.Reverse();
            return l;
        }

        /// <summary>
        /// Depth direction (thickness side) of a profile drawn as a contour: for the line <paramref name="iIndex"/> of
        /// <paramref name="ccNew"/>, the side of the line where the original closed contour <paramref name="ccOrig"/> has
        /// material at the sheet thickness. Sets <paramref name="vDepth"/> (length = thickness), <paramref name="vDirection"/>
        /// (the line), <paramref name="pTest"/> (the probe point) and <paramref name="dRadius"/> (the radius of a following arc
        /// when there is one). Returns 0, or (int)DepthMeasure.INVALID_DISTANCE when no side fits.
        /// </summary>
        public static int GetDepthDirectionFromContour(CompositeCurve ccOrig, ref CompositeCurve ccNew, int iIndex, double dThickness, ref Point3D pTest, ref double dRadius, ref Vector3D vDepth, ref Vector3D vDirection)
        {
            ICurve cv = ccNew.CurveList[iIndex];
            vDirection = new Vector3D(cv.StartPoint, cv.EndPoint);
            List<Point3D> lPoints = CustomLib2D.SamplePoints(ccOrig);
            Plane plane = CustomLib3D.BestPlane(lPoints);
            Vector3D vSide = Vector3D.Cross(plane.AxisZ, vDirection);
            vSide.Length = dThickness;
            Point3D pMid = cv.PointAt(cv.Domain.Mid);
            if (iIndex + 1 < ccNew.CurveList.Count && ccNew.CurveList[iIndex + 1] is Arc arc)
            {
                dRadius = arc.Radius;
            }
            foreach (Vector3D v in new[] { vSide, -1 * vSide })
            {
                Vector3D vHalf = v.Clone() as Vector3D;
                vHalf.Length = dThickness / 2.0;
                Point3D p = pMid + vHalf;
                if (CustomLib2D.IsInside(lPoints, p, plane))
                {
                    pTest = p;
                    vDepth = v;
                    return 0;
                }
            }
            return (int)DepthMeasure.INVALID_DISTANCE;
        }

        #endregion

        #region Blocks

        /// <summary>
        /// Product of the block-reference transformations from the root down to <paramref name="br"/> (included when
        /// <paramref name="bIncludeSelf"/>).
        /// </summary>
        public static Transformation GetFullTransformation(BlockReference br, Entity[] entities, BlockKeyedCollection blocks, bool bIncludeSelf)
        {
            Transformation t = new Transformation(1.0);
            List<BlockReference> chain = FindChain(br, entities, blocks);
            if (chain == null)
            {
                return bIncludeSelf && br.Transformation != null ? br.Transformation.Clone() as Transformation : t;
            }
            foreach (BlockReference r in chain)
            {
                if ((r != br || bIncludeSelf) && r.Transformation != null)
                {
                    t = t * r.Transformation;
                }
            }
            return t;
        }

        /// <summary>Names of the blocks on the way from the root to the block reference named (by block) <paramref name="sBlockName"/>.</summary>
        public static List<string> GetParents(string sBlockName, Entity[] entities, BlockKeyedCollection blocks)
        {
            BlockReference br = GetBlockReference(sBlockName, entities, blocks);
            List<BlockReference> chain = br == null ? null : FindChain(br, entities, blocks);
            return chain == null ? new List<string>() : chain.Select(r => r.BlockName).ToList();
        }

        /// <summary>First block reference of block <paramref name="sBlockName"/>, searched through the nested blocks.</summary>
        public static BlockReference GetBlockReference(string sBlockName, IList<Entity> entities, BlockKeyedCollection blocks)
        {
            return GetBlockReference(sBlockName, entities, blocks, null);
        }

        /// <summary>Same, keeping only references whose EntityData is <paramref name="sEntityData"/> when given.</summary>
        public static BlockReference GetBlockReference(string sBlockName, IList<Entity> entities, BlockKeyedCollection blocks, string sEntityData)
        {
            Stack<IList<Entity>> todo = new Stack<IList<Entity>>();
            HashSet<string> seen = new HashSet<string>();
            todo.Push(entities);
            while (todo.Count > 0)
            {
                foreach (BlockReference r in todo.Pop().OfType<BlockReference>())
                {
                    if (r.BlockName == sBlockName && (sEntityData == null || (r.EntityData as string) == sEntityData))
                    {
                        return r;
                    }
                    if (seen.Add(r.BlockName) && blocks.Contains(r.BlockName))
                    {
                        todo.Push(blocks[r.BlockName].Entities);
                    }
                }
            }
            return null;
        }

        /// <summary>Chain of block references from the root entities down to <paramref name="target"/>, or null.</summary>
        private static List<BlockReference> FindChain(BlockReference target, IList<Entity> entities, BlockKeyedCollection blocks)
        {
            foreach (BlockReference r in entities.OfType<BlockReference>())
            {
                if (r == target)
                {
                    return new List<BlockReference> { r };
                }
                if (blocks.Contains(r.BlockName))
                {
                    List<BlockReference> sub = FindChain(target, blocks[r.BlockName].Entities, blocks);
                    if (sub != null)
                    {
                        sub.Insert(0, r);
                        return sub;
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
