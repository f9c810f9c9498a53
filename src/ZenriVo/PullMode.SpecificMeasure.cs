/*
 * Draws one dimension for one processed surface and one measure type (8 to 19) on the
 * "measure_layer" of singleViewportLayout. It first picks the surface edge and a reference point B
 * from ProcSurfaceObjectList and MathUtils. A per-type switch then computes a second reference
 * point A, the two dimension endpoints Q and Qa, and the direction vDimDir. Finally it can record
 * the change through MeasureChangeList, then adds a LinearDim whose text is left blank and whose
 * EntityData carries an OverlayTextPosition, together with extension lines and red dashed
 * construction lines. UserMode.EDesignMode decides between the 3D geometry, flattened to X = -1,
 * and the 2D geometry.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using UnfoldFileFormat;
using UnfoldFileProcessing;
using UnfoldSettings;

namespace ZenriVo
{
    public partial class PullMode
    {
        #region measure management modification

        /// <summary>
        /// Returns -1 when the index is negative, when there are too few surfaces for the root
        /// 14/15 case, or when overlayType is ForcedValue. Otherwise it returns 0, including when
        /// the layer is missing or drawing throws. PointM and PointN stay null unless a MathUtils
        /// helper fills them, and later steps draw their construction lines only when they are set.
        /// </summary>
        public int DrawSpecificMeasure(int iCurrentObject, int iMeasureType, Vector3D vDepthDirectionParent, OverlayTextType overlayType, bool bUpdateMeasureChange)
        {
            Point3D PointA = null;
            Point3D PointB = null;
            Point3D PointP = null;
            Point3D PointQ = null;
            Vector3D vDimDir = null;
            Point3D PointM = null;
            Point3D PointN = null;
            Point3D PointQa = null;
            // Only negative indices are rejected; the caller must keep iCurrentObject below
            // ProcSurfObj.Count, because the next line indexes the list directly.
            if (iCurrentObject < 0)
                return -1;

            ProcSurfaceObject procSurfObj = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject];
            // Marks the external-side types 11, 12, 13, 15, 16 and 18. It decides which side B is
            // taken from, here and through the negated flag passed to GetExtPoint.
            bool isExt = iMeasureType == 11 || 
                               iMeasureType == 12 || 
                               iMeasureType == 13 || iMeasureType == 15 || iMeasureType == 16 || iMeasureType == 18;

            Segment3D segSurface;
            double dSurfAngleRad;
            double dRadius;
            // Types 14 and 15 on the root surface take their edge, angle, radius and depth
            // direction from the surface at index 1 instead of from the root.
            if (iCurrentObject == 0 && (iMeasureType == 14 || iMeasureType == 15 ))
            {
                // Needs at least three entries, although only index 1 is read here.
                if (ProcSurfaceObjectList.ProcSurfObj.Count() <= 2)
                    return -1;

                ProcSurfaceObject procSurf2 = ProcSurfaceObjectList.ProcSurfObj[1];
                // The segment runs from B to A, reversed from the order the folding call returns
                // them.
                procSurf2.getEndSurfaceFolding(out PointA, out PointB);
                segSurface = new Segment3D(PointB, PointA);
                dSurfAngleRad = procSurf2.Angle * Math.PI / 180;
                // Overwrites the parameter, so the later ComputeEpureEXT call and the red-line
                // offset near the end both use the second surface's depth direction.
                vDepthDirectionParent = procSurf2.DepthDirection;
                Point3D ptOrig = MathUtils.ComputeEpureEXT(segSurface, dSurfAngleRad, procSurf2.Radius, vDepthDirectionParent, out PointP, out vDimDir);
                Vector3D normalOrig = procSurfObj.DepthDirection;
                Plane planeOrig = new Plane(ptOrig, normalOrig);
                Plane planeOrigEdge = new Plane(procSurfObj.OrigEdgeP1, procSurfObj.DepthDirection);
                Segment3D intersectWith;
                // Both planes use the root's DepthDirection as normal, so they are parallel, and
                // Coincident means ptOrig lies in the plane of the root edge. Example: for type 15
                // (external) a coincident result puts B at the edge midpoint; type 14 then gets
                // the midpoint plus DepthDirection, and a non-coincident result swaps the two
                // choices.
                planeIntersectionType pIType = Plane.Intersection(planeOrig, planeOrigEdge, out intersectWith);
                if(pIType == planeIntersectionType.Coincident)
                    PointB = isExt ? new Segment3D(procSurfObj.OrigEdgeP1, procSurfObj.OrigEdgeP2).MidPoint : new Segment3D(procSurfObj.OrigEdgeP1, procSurfObj.OrigEdgeP2).MidPoint + procSurfObj.DepthDirection;
                else
                    PointB = isExt ? new Segment3D(procSurfObj.OrigEdgeP1, procSurfObj.OrigEdgeP2).MidPoint + procSurfObj.DepthDirection : new Segment3D(procSurfObj.OrigEdgeP1, procSurfObj.OrigEdgeP2).MidPoint;
                dRadius = procSurf2.Radius;
            }
            else
            {
                // Compute the segment for surface
                segSurface = new Segment3D(procSurfObj.OrigEdgeP1, procSurfObj.OrigEdgeP2);
                dSurfAngleRad = procSurfObj.Angle * Math.PI / 180;

                // Types 8 and 11 try to take B from a child surface, which yields PointM and
                // PointN as well.
                if (iMeasureType == 8 || iMeasureType == 11)
                {
                    // The root looks at index 0 itself, and any other surface looks at the entry
                    // after it.
                    int iObject = iCurrentObject == 0 ? 0 : iCurrentObject + 1;
                    // && binds tighter than ||, so this reads (index in range AND that entry's
                    // parent is this surface) OR index is 0. Example: iCurrentObject 3 with Count
                    // 4 gives iObject 4, which is out of range and not 0, so B stays null and the
                    // fallback below supplies it.
                    if (iObject < ProcSurfaceObjectList.ProcSurfObj.Count &&  ProcSurfaceObjectList.ProcSurfObj[iObject].ParentBlockName == procSurfObj.ObjectName || iObject == 0)
                        PointB = MathUtils.GetChildEpure(iObject, iMeasureType, out PointM, out PointN, out int iChildIndex);
                }
                else if (iMeasureType == 10)
                {
                    // Supplies PointB for the radius measure; if it leaves B null, the fallback
                    // below applies.
                    MathUtils.GetRadiusStartEndPoint(iCurrentObject, false, out PointA, out PointB);
                }

                if (PointB == null)
                {
                    // Fallback for every type where B is still null. It reads the next surface for
                    // non-root objects and passes the inverse of isExt, so type 8 passes true and
                    // type 11 passes false.
                    PointB = iCurrentObject == 0 ? MathUtils.GetExtPoint(iCurrentObject, !isExt, ref PointM, ref PointN) : MathUtils.GetExtPoint(iCurrentObject + 1, !isExt, ref PointM, ref PointN);

                }
                dRadius = procSurfObj.Radius;
            }

            // ForcedValue stops here, after the points are computed and before anything is added
            // to the layer.
            if (overlayType == OverlayTextType.ForcedValue)
                return -1;
            else if (overlayType == OverlayTextType.ttEdit0)
                singleViewportLayout.ResetLayer("measure_layer");


            double dArrowSize;
            
            // Every case must leave PointA, PointB, PointQ, PointQa and vDimDir non-null. Any
            // other type leaves PointQ null, so the drawing step below throws inside its try and
            // nothing is added.
            switch (iMeasureType)
            {
                // Cases 8 to 13 share one pattern and differ only in which MathUtils routine gives
                // A and in the root fallback. Cases 8 to 10 offset the root midpoint by
                // DepthDirection; 11 to 13 use the bare midpoint.
                case 8:
                    Point3D intPoint = (iCurrentObject == 0) ? segSurface.MidPoint + procSurfObj.DepthDirection : MathUtils.ComputeEpureEXT(segSurface, dSurfAngleRad, procSurfObj.Radius, vDepthDirectionParent, out PointP, out vDimDir);
                    // When the helper returns null, A falls back to the edge midpoint.
                    PointA = intPoint == null ? segSurface.MidPoint : intPoint;

                    // Length is changed on the vector returned by Clone, not on the
                    // procSurfObj.DepthDirection reference.
                    vDimDir = ((Vector2D)procSurfObj.DepthDirection).Clone() as Vector3D;
                    vDimDir.Length = 12;
                    PointQ = PointA + vDimDir;

                    // Q and Qa both lie 12 units from A along vDimDir, so the dimension shows how
                    // far B is from A across the depth direction. Example: A (0,0,0), direction
                    // (0,1,0), B (5,3,0) give Q (0,12,0), B projected to (5,0,0), and Qa (5,12,0),
                    // a dimension of 5.
                    Plane planeInt = new Plane(PointA, vDimDir);
                    Point2D projInt = planeInt.Project(PointB);
                    PointQa = planeInt.PointAt(projInt) + vDimDir;

                    // Shrunk to 0.1 because it is later used only as the third point that orients
                    // the dimension plane.
                    vDimDir.Length = 0.1;

                    break;
                case 9:
                    intPoint = (iCurrentObject == 0) ? segSurface.MidPoint + procSurfObj.DepthDirection : MathUtils.ComputeTanEXT(segSurface, dSurfAngleRad, procSurfObj.Radius, vDepthDirectionParent, ref PointP, ref vDimDir);
                    PointA = intPoint == null ? segSurface.MidPoint : intPoint;

                    vDimDir = ((Vector2D)procSurfObj.DepthDirection).Clone() as Vector3D;
                    vDimDir.Length = 12;
                    PointQ = PointA + vDimDir;

                    Plane planeMil = new Plane(PointA, vDimDir);
                    Point2D projMil = planeMil.Project(PointB);
                    PointQa = planeMil.PointAt(projMil) + vDimDir;

                    vDimDir.Length = 0.1;

                    break;
                case 10:
                    intPoint = (iCurrentObject == 0) ? segSurface.MidPoint + procSurfObj.DepthDirection : MathUtils.ComputeEpureEXT(segSurface, dSurfAngleRad, procSurfObj.Radius, vDepthDirectionParent, out PointP, out vDimDir);
                    // Unlike the other cases, A here is the point PointP returned through the out
                    // parameter, not intPoint.
                    PointA = PointP == null ? segSurface.MidPoint : PointP;

                    vDimDir = ((Vector2D)procSurfObj.DepthDirection).Clone() as Vector3D;
                    vDimDir.Length = 12;
                    PointQ = PointA + vDimDir;

                    Plane planeEpu = new Plane(PointA, vDimDir);
                    Point2D projEpu = planeEpu.Project(PointB);
                    PointQa = planeEpu.PointAt(projEpu) + vDimDir;

                    vDimDir.Length = 0.1;

                    break;
                case 11:
                    intPoint = (iCurrentObject == 0) ? segSurface.MidPoint : MathUtils.ComputeEpureINT(segSurface, dSurfAngleRad, procSurfObj.Radius, vDepthDirectionParent, out PointP, out vDimDir);
                    PointA = intPoint == null ? segSurface.MidPoint : intPoint;

                    vDimDir = ((Vector2D)procSurfObj.DepthDirection).Clone() as Vector3D;
                    vDimDir.Length = 12;
                    PointQ = PointA + vDimDir;

                    Plane planeEpuIn = new Plane(PointA, vDimDir);
                    Point2D projEpuIn = planeEpuIn.Project(PointB);
                    PointQa = planeEpuIn.PointAt(projEpuIn) + vDimDir;

                    vDimDir.Length = 0.1;

                    break;

                case 12:
                    intPoint = (iCurrentObject == 0) ? segSurface.MidPoint : MathUtils.ComputeMilieuEXT(segSurface, dSurfAngleRad, procSurfObj.Radius, vDepthDirectionParent, ref PointP, ref vDimDir);
                    PointA = intPoint == null ? segSurface.MidPoint : intPoint;

                    vDimDir = ((Vector2D)procSurfObj.DepthDirection).Clone() as Vector3D;
                    vDimDir.Length = 12;
                    PointQ = PointA + vDimDir;

                    Plane planeMilIn = new Plane(PointA, vDimDir);
                    Point2D projMilIn = planeMilIn.Project(PointB);
                    PointQa = planeMilIn.PointAt(projMilIn) + vDimDir;

                    vDimDir.Length = 0.1;

                    break;
                case 13:
                    intPoint = (iCurrentObject == 0) ? segSurface.MidPoint : MathUtils.ComputeMilieuINT(segSurface, dSurfAngleRad, procSurfObj.Radius, vDepthDirectionParent, ref PointP, ref vDimDir);
                    // Type 13 always replaces B with the next surface's point, whatever was found
                    // earlier.
                    PointB = MathUtils.GetExtPoint(iCurrentObject + 1, !isExt, ref PointM, ref PointN);
                    PointA = intPoint == null ? segSurface.MidPoint : intPoint;

                    vDimDir = ((Vector2D)procSurfObj.DepthDirection).Clone() as Vector3D;
                    vDimDir.Length = 12;
                    PointQ = PointA + vDimDir;

                    Plane planeMilExIn = new Plane(PointA, vDimDir);
                    Point2D projMilExIn = planeMilExIn.Project(PointB);
                    PointQa = planeMilExIn.PointAt(projMilExIn) + vDimDir;

                    vDimDir.Length = 0.1;

                    break;

                case 14:
                case 15:
                    // Uses dRadius, which is the second surface's radius in the root case.
                    intPoint = MathUtils.ComputeEpureEXT(segSurface, dSurfAngleRad, dRadius, vDepthDirectionParent, out PointP, out vDimDir);
                    PointA = intPoint == null ? segSurface.MidPoint + procSurfObj.DepthDirection : intPoint;
                    if (UserMode.EDesignMode == ModeType._3D)
                    {
                        // The offset is -1 when both tests agree, else 1. Example: Direction 120
                        // degrees from Z and a surface angle of 135 degrees are both above 90
                        // degrees, so the dimension is offset along -Z.
                        float fAngleCoefficient = (CustomLib3D.AngleBetween(procSurfObj.Direction, Vector3D.AxisZ) > Math.PI / 2) == (dSurfAngleRad > Math.PI / 2) ? -1 : 1;
                        vDimDir = (double)fAngleCoefficient * Vector3D.AxisZ;
                        vDimDir.Length = 12;
                        // Here the offset starts from B, not A, and A is projected into the plane
                        // through Qa to give Q.
                        PointQa = PointB + vDimDir;

                        Plane planeIntExt = new Plane(PointQa, vDimDir);
                        Point2D projIntExt = planeIntExt.Project(PointA);
                        PointQ = planeIntExt.PointAt(projIntExt);
                        // Negated so the later plane-orienting point lies on the other side of Q.
                        vDimDir.Negate();
                    }
                    else
                    {
                        // In 2D, Qa is B itself and Q is A projected onto the plane through B
                        // normal to the parent depth direction. The dimension therefore spans
                        // their separation across that direction.
                        PointQa = PointB;
                        Plane planeIntExt = new Plane(PointB, vDepthDirectionParent);
                        Point2D projIntExt = planeIntExt.Project(PointA);
                        PointQ = planeIntExt.PointAt(projIntExt);
                        vDimDir = -1 * vDepthDirectionParent;
                        vDimDir.Length = 0.1;
                    }
                    break;
                case 16:
                case 17:
                case 18:
                case 19:
                    // Types 16 and 17 use the internal construction and 18 and 19 the external
                    // one; the root uses the midpoint, plus DepthDirection for the external pair.
                    if (iMeasureType == 16 || iMeasureType == 17)
                        intPoint = iCurrentObject == 0 ? segSurface.MidPoint :  MathUtils.ComputeEpureINT(segSurface, dSurfAngleRad, procSurfObj.Radius, vDepthDirectionParent, out PointP, out vDimDir);
                    else
                        intPoint = iCurrentObject == 0 ? segSurface.MidPoint + procSurfObj.DepthDirection : MathUtils.ComputeEpureEXT(segSurface, dSurfAngleRad, procSurfObj.Radius, vDepthDirectionParent, out PointP, out vDimDir);

                    PointA = intPoint == null ? segSurface.MidPoint : intPoint;
                    if (UserMode.EDesignMode == ModeType._3D)
                    {
                        // Same sign rule as cases 14/15 but with the Y axis: 1 when both angles
                        // fall on the same side of 90 degrees, else -1.
                        float fAngleCoefficient = (CustomLib3D.AngleBetween(procSurfObj.Direction, Vector3D.AxisY) < Math.PI / 2) == (dSurfAngleRad < Math.PI / 2) ? 1 : -1;
                        vDimDir = (double)fAngleCoefficient * Vector3D.AxisY;
                        vDimDir.Length = 12;
                        PointQ = PointA + vDimDir;

                        Plane planeMilTan = new Plane(PointQ, vDimDir);
                        Point2D projMilTan = planeMilTan.Project(PointB);
                        PointQa = planeMilTan.PointAt(projMilTan);
                        vDimDir.Negate();
                    }
                    else
                    {
                        // In 2D the dimension starts at A itself, and Qa is B projected onto the
                        // plane through A.
                        PointQ = PointA;
                        // For non-root surfaces the plane normal is perpendicular to both the
                        // parent depth direction and the edge; the root uses its own Direction.
                        Vector3D normal = iCurrentObject > 0 ? Vector3D.Cross(vDepthDirectionParent, new Vector3D(procSurfObj.OrigEdgeP1, procSurfObj.OrigEdgeP2)) : ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].Direction ;
                        Plane planeMilTan = new Plane(PointA, normal);
                        Point2D projMilTan = planeMilTan.Project(PointB);
                        PointQa = planeMilTan.PointAt(projMilTan);
                        // The cross-product order is flipped for surface angles above 90 degrees,
                        // which reverses the side the dimension is oriented toward.
                        vDimDir = dSurfAngleRad > Math.PI / 2 ? Vector3D.Cross(new Vector3D(segSurface.P0, segSurface.P1), vDepthDirectionParent) : Vector3D.Cross(vDepthDirectionParent, new Vector3D(segSurface.P0, segSurface.P1));
                        vDimDir.Length = 0.1;
                    }
                    break;

                default:
                    break;
            }

            // When the layer does not exist, nothing is drawn or recorded and the method still
            // returns 0.
            if (singleViewportLayout.Layers.Contains("measure_layer"))
            {
                // The empty catch swallows any exception from here on, including ones from null
                // points, so a partly drawn measure can remain on the layer.
                try
                {
                    // Arrowheads are 2.5 * 2 = 5 units.
                    dArrowSize = 2.5 * 2;
                    if (bUpdateMeasureChange)
                    {
                        // Runs before any drawing, so the change is recorded even if drawing later
                        // fails.
                        MeasureChangeList.UpdateMeasureChange(ProcSurfaceObjectList.ProcSurfObj[iCurrentObject], true, iMeasureType);
                    }
                    if (UserMode.EDesignMode == ModeType._3D )
                    {
                        // Pins every dimension point to X = -1, so all 3D geometry lies in one YZ
                        // plane. The tolerance test below is therefore done on the flattened
                        // points.
                        PointA.X = -1;
                        PointQa.X = -1;
                        PointQ.X = -1;
                        PointB.X = -1;
                        if (PointM != null)
                            PointM.X = -1;
                        if (PointN != null)
                            PointN.X = -1;
                    }
                    // A normal-length dimension is drawn only when Q and Qa differ by more than
                    // the tolerance; the else branch handles the zero-length case.
                    if (PointQ.DistanceTo(PointQa) > UserMode._dTolerance)
                    {
                        // The third point Q + vDimDir gives the plane its orientation, so vDimDir
                        // must not be parallel to Q to Qa here.
                        Plane lineMesure = new Plane(PointQ, PointQa, PointQ + vDimDir);

                        // With zero length, ptCenter + vDimDir is just the midpoint of Q and Qa,
                        // which serves as both the dimension's text position and the overlay
                        // insertion point.
                        vDimDir.Length = 0;
                        Point3D ptCenter = new Point3D((PointQ.X + PointQa.X) / 2, (PointQ.Y + PointQa.Y) / 2, (PointQ.Z + PointQa.Z) / 2);
                        LinearDim Measure = new LinearDim(lineMesure, PointQ, PointQa, ptCenter + vDimDir, 0);
                        // A blank text override hides the computed value; the OverlayTextPosition
                        // in EntityData carries the position and overlay type instead.
                        Measure.TextOverride = " ";
                        Measure.ArrowheadSize = dArrowSize;
                        OverlayTextPosition etI = new OverlayTextPosition()
                        {
                            ForcedValue = "",
                            InsertionPoint = ptCenter + vDimDir,
                            TextType = overlayType                           
                        };
                        Measure.EntityData = etI;
                        singleViewportLayout.Entities.Add(Measure, "measure_layer", Color.Black);

                        // Extension lines join each dimension end back to its reference point: Qa
                        // to B, and Q to A.
                        singleViewportLayout.Entities.Add(new Line(PointQa, PointB), "measure_layer", Color.Black);
                        singleViewportLayout.Entities.Add(new Line(PointQ, PointA), "measure_layer", Color.Black);
                        // && binds before ||, so this is (non-root AND type is neither 9 nor 10)
                        // OR (root AND type above 13).
                        if ((iCurrentObject > 0 && iMeasureType != 9) && iMeasureType != 10 ||
                            (iCurrentObject == 0 &&iMeasureType > 13))
                        {
                            Vector3D offetVec;
                            // In 3D the dashed lines are shifted half the edge length along -X; in
                            // 2D there is no shift.
                            if (UserMode.EDesignMode == ModeType._3D)
                            {
                                offetVec = -1 * Vector3D.AxisX;
                                offetVec.Length = segSurface.Length / 2;
                            }
                            else
                                offetVec = new Vector3D(0,0,0);
                            // The dashed line starts at the edge midpoint for types 11, 13, 16 and
                            // 17, and at the midpoint moved by the parent depth direction for the
                            // rest.
                            Point3D ptA = iMeasureType == 11 || iMeasureType == 13 || iMeasureType == 16 || iMeasureType == 17 ? segSurface.MidPoint + offetVec : segSurface.MidPoint + offetVec + vDepthDirectionParent;
                            singleViewportLayout.Entities.Add(new Line(ptA, PointA) { LineWeightMethod = colorMethodType.byLayer, LineWeight = 2, LineTypeMethod = colorMethodType.byLayer, LineTypeName = "fPattern" }, "measure_layer", Color.Red);
                            if (PointP != null)
                                singleViewportLayout.Entities.Add(new Line(PointA, PointP + offetVec) { LineWeightMethod = colorMethodType.byLayer, LineWeight = 2, LineTypeMethod = colorMethodType.byLayer, LineTypeName = "fPattern" }, "measure_layer", Color.Red);
                        }
                        // PointM and PointN, when a helper set them, are drawn as dashed lines
                        // meeting at B.
                        if (PointM != null)
                            singleViewportLayout.Entities.Add(new Line(PointM, PointB) { LineWeightMethod = colorMethodType.byLayer, LineWeight = 2, LineTypeMethod = colorMethodType.byLayer, LineTypeName = "fPattern" }, "measure_layer", Color.Red);
                        if (PointN != null)
                            singleViewportLayout.Entities.Add(new Line(PointB, PointN) { LineWeightMethod = colorMethodType.byLayer, LineWeight = 2, LineTypeMethod = colorMethodType.byLayer, LineTypeName = "fPattern" }, "measure_layer", Color.Red);

                        // Marks A and B with half-transparent grey markers of size 0.5.
                        ProcSurfaceObjectList.Display(PointA, "measure_layer", Color.FromArgb(128, 128, 128, 128), 0.5);
                        ProcSurfaceObjectList.Display(PointB, "measure_layer", Color.FromArgb(128, 128, 128, 128), 0.5);

                    }
                    else
                    {
                        // Q and Qa coincide here, so Qa is pushed 0.1 sideways, perpendicular to
                        // both the edge and vDimDir. This lets a dimension still be built and its
                        // overlay position stored, with no extension or construction lines.
                        Vector3D vOffset = Vector3D.Cross((Vector3D)segSurface, vDimDir);
                        vOffset.Length = 0.1;
                        PointQa = PointQ + vOffset;

                        Plane lineMesure = new Plane(PointQ, PointQa, PointQ + vDimDir);

                        vDimDir.Length = 0;
                        Point3D ptCenter = new Point3D((PointQ.X + PointQa.X) / 2, (PointQ.Y + PointQa.Y) / 2, (PointQ.Z + PointQa.Z) / 2);
                        LinearDim Measure = new LinearDim(lineMesure, PointQ, PointQa, ptCenter + vDimDir, 0);
                        Measure.TextOverride = " ";
                        Measure.ArrowheadSize = dArrowSize;
                        OverlayTextPosition etI = new OverlayTextPosition()
                        {
                            ForcedValue = "",
                            InsertionPoint = ptCenter + vDimDir,
                            TextType = overlayType
                        };
                        Measure.EntityData = etI;
                        singleViewportLayout.Entities.Add(Measure, "measure_layer", Color.Black);                        
                    }
                }
                catch
                { }
            
            }
            // Reached whenever drawing was attempted or skipped, whether or not anything was
            // added.
            return 0;
        }
        #endregion

    }
}
