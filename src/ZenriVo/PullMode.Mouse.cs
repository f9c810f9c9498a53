/*
 * Works out and draws the measure shown for a pulled flange, and handles the pull mode's
 * selection, mouse-up and mouse-move input. ComputeAndDrawSpecificMeasureBeta takes two reference
 * points from the flange at the given index and from its parent or child in ProcSurfaceObjectList.
 * It derives a vertical, horizontal or angular value from them and adds a dimension with its
 * construction lines to "measure_layer". SelectAll picks the clicked face's long line edges into
 * EdgeSelectionManager, stores their bounds and sets bPulling. MouseMove only drags an arrow once
 * that selection exists, and MouseUp ends the drag and redraws the fold below it. The methods
 * share _selectedItem, the pulling and bound-moving flags and EdgeSelectionManager's state.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldFileFormat;
using UnfoldSettings;

namespace ZenriVo
{
    public partial class PullMode
    {
        /// <summary>
        /// Returns the signed or unsigned length of one measure of flange iCurrentObject and, when
        /// "measure_layer" exists, draws it there as a LinearDim whose text is left to an overlay
        /// box. The parent point sits on the flange's lower edge (segObjDown) and the child point
        /// on the next flange's edge. Both are projected onto a plane chosen by the measure kind
        /// and the 2D or 3D design mode. The result is 0 for ttNone and stays 0 when the measure
        /// type is none of Vertical, Horizontal or Angulaire.
        /// </summary>
        public double ComputeAndDrawSpecificMeasureBeta(int iCurrentObject, MeasureCustom mcMeasure, Vector3D vDepthDirectionParent, OverlayTextType overlayType, bool bUpdateMeasureChange)
        {
            double computedMeasure = 0.0f;
            Point3D measureParentPlaneOrigin = null;
            Point3D measureParentPlanePoint = null;
            Point3D measureChildPlaneOrigin = null;
            Point3D measureChildPlanePoint = null;
            Vector3D vectorPerpendicularity = null;

            // Face code of the measure's end. It is passed back to UpdateMeasureChange and also
            // decides whether the red construction lines below are drawn.
            int cotaIdentFace = MeasureChange.GetCotaEndFace(mcMeasure);
            var procSurfaceObj = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject];
            Segment3D segObjDown = new Segment3D(procSurfaceObj.OrigEdgeP1, procSurfaceObj.OrigEdgeP2);
            // The flange angle is stored in degrees; the MathUtils helpers take radians (90° gives
            // π/2).
            double extrudAngle = procSurfaceObj.Angle * Math.PI / 180.0d;
            Point3D intersectionPointAngle = null;
            Vector3D vectorPerpStart = null;
            Point3D centerStart = null;
            Point3D centerEnd = null;
            Vector3D vectorPerpEnd = null;

            // ttEdit0 clears the layer, so it must be the first measure drawn in a refresh; the
            // other types add to what is already there. ttNone returns before any geometry is
            // computed.
            switch (overlayType)
            {
                case OverlayTextType.ttEdit0:
                    singleViewportLayout.ResetLayer("measure_layer");
                    break;
                case OverlayTextType.ttNone:
                    return computedMeasure;
            }

            Plane plane = null;
            Point2D projectedPoint = null;

            // On the base flange there is no bend below, so the parent point is the lower edge's
            // midpoint, pushed through the thickness (DepthDirection) unless the start is an
            // interior kind.
            if (iCurrentObject == 0)
            {
                measureParentPlanePoint = mcMeasure.Start == MeasurePoint.Interieur || mcMeasure.Start == MeasurePoint.MilieuInterieur ? segObjDown.MidPoint : segObjDown.MidPoint + procSurfaceObj.DepthDirection;
                intersectionPointAngle = measureParentPlanePoint.Clone() as Point3D;
            }

            // The base flange is its own parent; any other flange uses the entry after it, e.g.
            // iCurrentObject 2 gives parent 3. The child is the next entry, 4, only if its
            // ParentBlockName equals the parent's ObjectName; otherwise it is -1.
            int iParentIndex = iCurrentObject == 0 ? 0 : iCurrentObject + 1;
            int iChildIndex = iParentIndex + 1 < ProcSurfaceObjectList.ProcSurfObj.Count && ProcSurfaceObjectList.ProcSurfObj[iParentIndex + 1].ParentBlockName == ProcSurfaceObjectList.ProcSurfObj[iParentIndex].ObjectName ? iParentIndex + 1 : -1;
            Vector3D vBendingDepthDir = null;
            ProcSurfaceObject procObjUp = null;
            Segment3D segObjUp = null;

            // With no child, the child point is the far side of the parent's edge (midpoint plus
            // Direction), moved through the thickness unless the end is interior. centerStart and
            // centerEnd get separate clones of it so the later red lines have endpoints.
            if (iChildIndex == -1)
            {
                var procObjParent = ProcSurfaceObjectList.ProcSurfObj[iParentIndex];
                var segObjParent = new Segment3D(procObjParent.OrigEdgeP1, procObjParent.OrigEdgeP2);
                measureChildPlanePoint = mcMeasure.End == MeasurePoint.Interieur || mcMeasure.End == MeasurePoint.MilieuInterieur ? segObjParent.MidPoint + procObjParent.Direction : segObjParent.MidPoint + procObjParent.Direction + procObjParent.DepthDirection;
                centerStart = measureChildPlanePoint.Clone() as Point3D;
                centerEnd = measureChildPlanePoint.Clone() as Point3D;
            }
            else if (ProcSurfaceObjectList.ProcSurfObj.Count > iChildIndex + 1)
            {
                // The child geometry is only used when the entry after the child has a recorded
                // measure change. Its _bInteriorParent flag picks which way through the thickness
                // the bend is taken.
                var measureChangeUp = MeasureChangeList.GetMeasureByExtrudeObjName(ProcSurfaceObjectList.ProcSurfObj[iChildIndex + 1].ObjectName);
                if (measureChangeUp != null)
                {
                    vBendingDepthDir = measureChangeUp._bInteriorParent ? ProcSurfaceObjectList.ProcSurfObj[iParentIndex].DepthDirection : -1.0d * ProcSurfaceObjectList.ProcSurfObj[iParentIndex].DepthDirection;
                    procObjUp = ProcSurfaceObjectList.ProcSurfObj[iChildIndex];
                    segObjUp = new Segment3D(procObjUp.OrigEdgeP1, procObjUp.OrigEdgeP2);
                    centerStart = mcMeasure.End == MeasurePoint.Interieur || mcMeasure.End == MeasurePoint.MilieuInterieur ? segObjUp.MidPoint : segObjUp.MidPoint + vBendingDepthDir;
                }
            }

            // The vertical measure is the distance across the flange's depth plane. It is measured
            // perpendicular to DepthDirection, and the 12-unit offset only places the drawn
            // dimension off the part.
            if (mcMeasure.Measure == MeasureType.Vertical)
            {
                vectorPerpendicularity = procSurfaceObj.DepthDirection.Clone() as Vector3D;
                vectorPerpendicularity.Length = 12.0d;

                // Only bent flanges have a bend to resolve; on the base flange the midpoint chosen
                // above stays the parent point.
                if (iCurrentObject > 0)
                {
                    switch (mcMeasure.Start)
                    {
                        case MeasurePoint.Exterieur:
                            measureParentPlanePoint = MathUtils.ComputeEpureEXT(segObjDown, extrudAngle, procSurfaceObj.Radius, vDepthDirectionParent, out intersectionPointAngle, out vectorPerpStart);
                            break;

                        case MeasurePoint.Tangent:
                            measureParentPlanePoint = MathUtils.ComputeTanEXT(segObjDown, extrudAngle, procSurfaceObj.Radius, vDepthDirectionParent, ref intersectionPointAngle, ref vectorPerpStart);
                            break;

                        case MeasurePoint.Legende:
                            measureParentPlanePoint = MathUtils.ComputeEpureEXT(segObjDown, extrudAngle, procSurfaceObj.Radius, vDepthDirectionParent, out intersectionPointAngle, out vectorPerpStart);
                            break;

                        case MeasurePoint.Interieur:
                            measureParentPlanePoint = MathUtils.ComputeEpureINT(segObjDown, extrudAngle, procSurfaceObj.Radius, vDepthDirectionParent, out intersectionPointAngle, out vectorPerpStart);
                            break;

                        case MeasurePoint.MilieuExterieur:
                            measureParentPlanePoint = MathUtils.ComputeMilieuEXT(segObjDown, extrudAngle, procSurfaceObj.Radius, vDepthDirectionParent, ref intersectionPointAngle, ref vectorPerpStart);
                            break;

                        case MeasurePoint.MilieuInterieur:
                            measureParentPlanePoint = MathUtils.ComputeMilieuINT(segObjDown, extrudAngle, procSurfaceObj.Radius, vDepthDirectionParent, ref intersectionPointAngle, ref vectorPerpStart);
                            break;
                    }
                }

                // Unlike the parent side, Legende on the child side takes the centerEnd out value
                // as the point and ignores the helper's return value.
                if (procObjUp != null && segObjUp != null)
                {
                    switch (mcMeasure.End)
                    {
                        case MeasurePoint.Exterieur:
                            measureChildPlanePoint = MathUtils.ComputeEpureEXT(segObjUp, procObjUp.Angle * Math.PI / 180.0, procObjUp.Radius, vBendingDepthDir, out centerEnd, out vectorPerpEnd);
                            break;

                        case MeasurePoint.Tangent:
                            measureChildPlanePoint = MathUtils.ComputeTanEXT(segObjUp, procObjUp.Angle * Math.PI / 180.0, procObjUp.Radius, vBendingDepthDir, ref centerEnd, ref vectorPerpEnd);
                            break;

                        case MeasurePoint.Legende:
                            MathUtils.ComputeEpureEXT(segObjUp, procObjUp.Angle * Math.PI / 180.0, procObjUp.Radius, vBendingDepthDir, out centerEnd, out vectorPerpEnd);
                            measureChildPlanePoint = centerEnd;
                            break;

                        case MeasurePoint.Interieur:
                            measureChildPlanePoint = MathUtils.ComputeEpureINT(segObjUp, procObjUp.Angle * Math.PI / 180.0, procObjUp.Radius, vBendingDepthDir, out centerEnd, out vectorPerpEnd);
                            break;

                        case MeasurePoint.MilieuExterieur:
                            measureChildPlanePoint = MathUtils.ComputeMilieuEXT(segObjUp, procObjUp.Angle * Math.PI / 180.0, procObjUp.Radius, vBendingDepthDir, ref centerEnd, ref vectorPerpEnd);
                            break;

                        case MeasurePoint.MilieuInterieur:
                            measureChildPlanePoint = MathUtils.ComputeMilieuINT(segObjUp, procObjUp.Angle * Math.PI / 180.0, procObjUp.Radius, vBendingDepthDir, ref centerEnd, ref vectorPerpEnd);
                            break;
                    }
                }

                // The child point is projected into the plane through the parent point with normal
                // vectorPerpendicularity, so any offset along the depth direction drops out of the
                // distance. Both origins are shifted by the same 12-unit vector.
                if (measureParentPlanePoint != null && measureChildPlanePoint != null)
                {
                    measureParentPlaneOrigin = measureParentPlanePoint + vectorPerpendicularity;

                    plane = new Plane(measureParentPlanePoint, vectorPerpendicularity);
                    projectedPoint = plane.Project(measureChildPlanePoint);
                    measureChildPlaneOrigin = plane.PointAt(projectedPoint) + vectorPerpendicularity;

                    // From here vectorPerpendicularity only gives the drawing plane's third point,
                    // so it is shortened to 0.1.
                    vectorPerpendicularity.Length = 0.1;
                    computedMeasure = measureParentPlanePoint.DistanceTo(plane.PointAt(projectedPoint));
                }
            }
            else if (mcMeasure.Measure == MeasureType.Horizontal)
            {
                // The horizontal measure takes the exterior bend point for an Exterieur start or
                // end and the interior one for every other kind.
                if (iCurrentObject > 0)
                {
                    measureParentPlanePoint = mcMeasure.Start == MeasurePoint.Exterieur ? MathUtils.ComputeEpureEXT(segObjDown, extrudAngle, procSurfaceObj.Radius, vDepthDirectionParent, out intersectionPointAngle, out vectorPerpStart) : MathUtils.ComputeEpureINT(segObjDown, extrudAngle, procSurfaceObj.Radius, vDepthDirectionParent, out intersectionPointAngle, out vectorPerpStart);
                }

                if (procObjUp != null && segObjUp != null)
                {
                    measureChildPlanePoint = mcMeasure.End == MeasurePoint.Exterieur ? MathUtils.ComputeEpureEXT(segObjUp, procObjUp.Angle * Math.PI / 180.0, procObjUp.Radius, vBendingDepthDir, out centerEnd, out vectorPerpEnd) : MathUtils.ComputeEpureINT(segObjUp, procObjUp.Angle * Math.PI / 180.0, procObjUp.Radius, vBendingDepthDir, out centerEnd, out vectorPerpEnd);
                }

                // In 3D the dimension is offset along ±Z and its sign follows Y. In 2D it is
                // projected along the parent's depth direction and is unsigned.
                if (UserMode.EDesignMode == ModeType.Mode3D)
                {
                    // sens is -1 when "Direction more than 90° from Z" and "bend angle more than
                    // 90°" agree, and +1 when they differ. This keeps the 12-unit offset on one
                    // side of the flange.
                    float sens = CustomLib3D.AngleBetween(procSurfaceObj.Direction, Vector3D.AxisZ) > Math.PI / 2.0 == extrudAngle > Math.PI / 2.0 ? -1.0f : 1.0f;
                    vectorPerpendicularity = sens * Vector3D.AxisZ;
                    vectorPerpendicularity.Length = 12.0d;
                    measureChildPlaneOrigin = measureChildPlanePoint + vectorPerpendicularity;

                    plane = new Plane(measureChildPlaneOrigin, vectorPerpendicularity);
                    projectedPoint = plane.Project(measureParentPlanePoint);
                    measureParentPlaneOrigin = plane.PointAt(projectedPoint);

                    vectorPerpendicularity.Negate();

                    // The value is negative when the child origin lies below the parent origin in
                    // Y, e.g. Y 10 to Y 4 gives -distance.
                    double dimensionIsPositif = measureChildPlaneOrigin.Y - measureParentPlaneOrigin.Y;
                    computedMeasure = dimensionIsPositif < 0.0d ? -1.0d * measureParentPlaneOrigin.DistanceTo(measureChildPlaneOrigin) : measureParentPlaneOrigin.DistanceTo(measureChildPlaneOrigin);
                }
                else
                {
                    // In 2D the parent point is projected onto the plane through the child point
                    // that is normal to the parent's depth direction, and the dimension is offset
                    // against that direction.
                    measureChildPlaneOrigin = measureChildPlanePoint;

                    plane = new Plane(measureChildPlanePoint, vDepthDirectionParent);
                    projectedPoint = plane.Project(measureParentPlanePoint);
                    measureParentPlaneOrigin = plane.PointAt(projectedPoint);

                    vectorPerpendicularity = -1.0d * vDepthDirectionParent;
                    computedMeasure = measureParentPlaneOrigin.DistanceTo(measureChildPlaneOrigin);
                }
                vectorPerpendicularity.Length = 0.1;
            }
            else if (mcMeasure.Measure == MeasureType.Angulaire)
            {
                // The angular measure's parent point defaults to exterior unless the start is
                // Interieur, while its child point defaults to interior unless the end is
                // Exterieur.
                if (iCurrentObject > 0)
                {
                    measureParentPlanePoint = mcMeasure.Start == MeasurePoint.Interieur ? MathUtils.ComputeEpureINT(segObjDown, extrudAngle, procSurfaceObj.Radius, vDepthDirectionParent, out intersectionPointAngle, out vectorPerpStart) : MathUtils.ComputeEpureEXT(segObjDown, extrudAngle, procSurfaceObj.Radius, vDepthDirectionParent, out intersectionPointAngle, out vectorPerpStart);
                }

                if (procObjUp != null && segObjUp != null)
                {
                    measureChildPlanePoint = mcMeasure.End == MeasurePoint.Exterieur ? MathUtils.ComputeEpureEXT(segObjUp, procObjUp.Angle * Math.PI / 180.0, procObjUp.Radius, vBendingDepthDir, out centerEnd, out vectorPerpEnd) : MathUtils.ComputeEpureINT(segObjUp, procObjUp.Angle * Math.PI / 180.0, procObjUp.Radius, vBendingDepthDir, out centerEnd, out vectorPerpEnd);
                }

                if (UserMode.EDesignMode == ModeType.Mode3D)
                {
                    // In 3D the offset is along ±Y: sens is +1 when "Direction within 90° of Y"
                    // and "bend angle under 90°" agree. The value is then signed by the Z
                    // difference of the origins.
                    float sens = CustomLib3D.AngleBetween(procSurfaceObj.Direction, Vector3D.AxisY) < Math.PI / 2.0 == extrudAngle < Math.PI / 2.0 ? 1.0f : -1.0f;
                    vectorPerpendicularity = sens * Vector3D.AxisY;
                    vectorPerpendicularity.Length = 12.0d;
                    measureParentPlaneOrigin = measureParentPlanePoint + vectorPerpendicularity;

                    plane = new Plane(measureParentPlaneOrigin, vectorPerpendicularity);
                    projectedPoint = plane.Project(measureChildPlanePoint);
                    measureChildPlaneOrigin = plane.PointAt(projectedPoint);

                    vectorPerpendicularity.Negate();

                    double dimensionIsPositif = measureChildPlaneOrigin.Z - measureParentPlaneOrigin.Z;
                    computedMeasure = dimensionIsPositif < 0.0d ? -1.0d * measureParentPlaneOrigin.DistanceTo(measureChildPlaneOrigin) : measureParentPlaneOrigin.DistanceTo(measureChildPlaneOrigin);
                }
                else
                {
                    measureParentPlaneOrigin = measureParentPlanePoint;
                    // For a bent flange the projection plane's normal is perpendicular to both the
                    // parent depth direction and the lower edge; the base flange uses its own
                    // Direction.
                    var vectorPerpendicularPlane = iCurrentObject > 0 ? Vector3D.Cross(vDepthDirectionParent, new Vector3D(procSurfaceObj.OrigEdgeP1, procSurfaceObj.OrigEdgeP2)) : ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].Direction;

                    plane = new Plane(measureParentPlanePoint, vectorPerpendicularPlane);
                    projectedPoint = plane.Project(measureChildPlanePoint);
                    measureChildPlaneOrigin = plane.PointAt(projectedPoint);

                    // The cross product order flips for bends over 90°, which moves the
                    // dimension's offset side to follow the bend.
                    vectorPerpendicularity = extrudAngle > Math.PI / 2.0 ? Vector3D.Cross(new Vector3D(segObjDown.P0, segObjDown.P1), vDepthDirectionParent) : Vector3D.Cross(vDepthDirectionParent, new Vector3D(segObjDown.P0, segObjDown.P1));
                    computedMeasure = measureParentPlaneOrigin.DistanceTo(measureChildPlaneOrigin);
                }
                vectorPerpendicularity.Length = 0.1;
            }

            // computedMeasure is already final here, so nothing below changes the returned value.
            if (singleViewportLayout.Layers.Contains("measure_layer"))
            {
                // Any exception thrown while updating or drawing is swallowed, so the computed
                // value is still returned.
                try
                {
                    double arrowSize = 5;
                    // Stores the new value for this flange and face code in MeasureChangeList
                    // before drawing.
                    if (bUpdateMeasureChange)
                    {
                        MeasureChangeList.UpdateMeasureChange(ProcSurfaceObjectList.ProcSurfObj[iCurrentObject], true, cotaIdentFace);
                    }

                    // In 3D every drawn point is moved onto the plane X = -1. This changes the
                    // point objects themselves, so it is done after the measure was computed.
                    if (UserMode.EDesignMode == ModeType.Mode3D)
                    {
                        measureChildPlaneOrigin.X = -1;
                        measureParentPlaneOrigin.X = -1;
                        measureParentPlanePoint.X = -1;
                        measureChildPlanePoint.X = -1;
                        if (centerEnd != null) centerEnd.X = -1;
                        if (centerStart != null) centerStart.X = -1;
                    }

                    // A dimension needs two distinct points; origins closer than the tolerance go
                    // to the zero-length branch below.
                    if (measureChildPlaneOrigin.DistanceTo(measureParentPlaneOrigin) > UserMode._dTolerance)
                    {
                        // The third point (origin plus the 0.1 vector) fixes the plane the
                        // dimension is drawn in. The vector is then zeroed so the dimension line
                        // and the overlay anchor lie on the origins' midpoint.
                        var planeDraw = new Plane(measureParentPlaneOrigin, measureChildPlaneOrigin, measureParentPlaneOrigin + vectorPerpendicularity);
                        vectorPerpendicularity.Length = 0.0;
                        var centroid = new Point3D(
                            (measureChildPlaneOrigin.X + measureParentPlaneOrigin.X) / 2.0,
                            (measureChildPlaneOrigin.Y + measureParentPlaneOrigin.Y) / 2.0,
                            (measureChildPlaneOrigin.Z + measureParentPlaneOrigin.Z) / 2.0
                        );
                        var measure = new LinearDim(planeDraw, measureParentPlaneOrigin, measureChildPlaneOrigin, centroid + vectorPerpendicularity, 0.0);
                        // A blank override hides the dimension's own text. The OverlayTextPosition
                        // in EntityData carries the text type and insertion point that the overlay
                        // text box is placed from.
                        measure.TextOverride = " ";
                        measure.ArrowheadSize = arrowSize;
                        var otpPos = new OverlayTextPosition()
                        {
                            ForcedValue = "",
                            InsertionPoint = centroid + vectorPerpendicularity,
                            TextType = overlayType
                        };
                        measure.EntityData = otpPos;
                        singleViewportLayout.Entities.Add(measure, "measure_layer", Color.Black);
                        // Extension lines join each offset origin back to the point it was
                        // measured from.
                        singleViewportLayout.Entities.Add(new Line(measureChildPlaneOrigin, measureChildPlanePoint), "measure_layer", Color.Black);
                        singleViewportLayout.Entities.Add(new Line(measureParentPlaneOrigin, measureParentPlanePoint), "measure_layer", Color.Black);

                        // Red dashed construction lines from the edge midpoint through the bend
                        // point are drawn only for the face codes this condition admits: on bent
                        // flanges all but 9 and 10, and on the base flange those above 13.
                        if ((iCurrentObject > 0 && cotaIdentFace != 9 && cotaIdentFace != 10) || (iCurrentObject == 0 && cotaIdentFace > 13))
                        {
                            Vector3D vectorModif;
                            Line lineModif;

                            // In 3D the start of the construction line is moved along -X by half
                            // the lower edge's length; in 2D the zero vector leaves it at the
                            // midpoint.
                            if (UserMode.EDesignMode == ModeType.Mode3D)
                            {
                                vectorModif = -1.0d * Vector3D.AxisX;
                                vectorModif.Length = segObjDown.Length / 2.0d;
                            }
                            else
                            {
                                vectorModif = new Vector3D();
                            }

                            lineModif = new Line(mcMeasure.Start == MeasurePoint.Interieur || mcMeasure.Start == MeasurePoint.MilieuInterieur ? segObjDown.MidPoint + vectorModif : segObjDown.MidPoint + vectorModif + vDepthDirectionParent, measureParentPlanePoint);
                            lineModif.LineWeightMethod = colorMethodType.byLayer;
                            lineModif.LineWeight = 2.0f;
                            lineModif.LineTypeMethod = colorMethodType.byLayer;
                            lineModif.LineTypeName = "fPattern";
                            singleViewportLayout.Entities.Add(lineModif, "measure_layer", Color.Red);

                            lineModif = new Line(measureParentPlanePoint, intersectionPointAngle + vectorModif);
                            lineModif.LineWeightMethod = colorMethodType.byLayer;
                            lineModif.LineWeight = 2.0f;
                            lineModif.LineTypeMethod = colorMethodType.byLayer;
                            lineModif.LineTypeName = "fPattern";
                            singleViewportLayout.Entities.Add(lineModif, "measure_layer", Color.Red);
                        }

                        // These two lines join the child point to the centres found for the upper
                        // edge or bend.
                        if (centerStart != null)
                        {
                            var lineModif = new Line(centerStart, measureChildPlanePoint);
                            lineModif.LineWeightMethod = colorMethodType.byLayer;
                            lineModif.LineWeight = 2.0f;
                            lineModif.LineTypeMethod = colorMethodType.byLayer;
                            lineModif.LineTypeName = "fPattern";
                            singleViewportLayout.Entities.Add(lineModif, "measure_layer", Color.Red);
                        }

                        if (centerEnd != null)
                        {
                            var lineModif = new Line(measureChildPlanePoint, centerEnd);
                            lineModif.LineWeightMethod = colorMethodType.byLayer;
                            lineModif.LineWeight = 2.0f;
                            lineModif.LineTypeMethod = colorMethodType.byLayer;
                            lineModif.LineTypeName = "fPattern";
                            singleViewportLayout.Entities.Add(lineModif, "measure_layer", Color.Red);
                        }

                        // Marks both measured points with small translucent grey markers.
                        ProcSurfaceObjectList.Display(measureParentPlanePoint, "measure_layer",
                            Color.FromArgb(128, 128, 128, 128), 0.5);
                        ProcSurfaceObjectList.Display(measureChildPlanePoint, "measure_layer",
                            Color.FromArgb(128, 128, 128, 128), 0.5);
                    }
                    else
                    {
                        // For coinciding origins a second point 0.1 away, across the lower edge
                        // and the offset, is made up so the LinearDim still has two distinct ends.
                        // Only the dimension is drawn here, without extension or construction
                        // lines.
                        var vectorModif = Vector3D.Cross((Vector3D)segObjDown, vectorPerpendicularity);
                        vectorModif.Length = 0.1;
                        measureChildPlaneOrigin = measureParentPlaneOrigin + vectorModif;
                        var planeDraw = new Plane(measureParentPlaneOrigin, measureChildPlaneOrigin, measureParentPlaneOrigin + vectorPerpendicularity);
                        vectorPerpendicularity.Length = 0.0;
                        var centroid = new Point3D(
                            (measureParentPlaneOrigin.X + measureChildPlaneOrigin.X) / 2.0,
                            (measureParentPlaneOrigin.Y + measureChildPlaneOrigin.Y) / 2.0,
                            (measureParentPlaneOrigin.Z + measureChildPlaneOrigin.Z) / 2.0
                        );
                        var measure = new LinearDim(planeDraw, measureParentPlaneOrigin, measureChildPlaneOrigin, centroid + vectorPerpendicularity, 0.0);
                        measure.TextOverride = " ";
                        measure.ArrowheadSize = arrowSize;
                        var otpPos = new OverlayTextPosition()
                        {
                            ForcedValue = "",
                            InsertionPoint = centroid + vectorPerpendicularity,
                            TextType = overlayType
                        };
                        measure.EntityData = otpPos;
                        singleViewportLayout.Entities.Add(measure, "measure_layer", Color.Black);
                    }
                }
                catch { }
            }
            return computedMeasure;
        }

        /// <summary>
        /// Left-click on a main-layer surface selects every line edge of its flange's adapted outer
        /// contour that CheckSelection matches. Each matched edge must be longer than both the
        /// notch depth and the notch width plus the tolerance. Returns 2 when at least one edge was
        /// selected and sets bPulling, -1 when nothing with a parent block is under the cursor, and
        /// 0 otherwise.
        /// </summary>
        public int SelectAll(MouseEventArgs e)
        {
            int returnVal = 0;

            // A new selection clears previous measures and restarts the edge count at zero in
            // multiple-selection mode.
            singleViewportLayout.ResetLayer("measure_layer");

            EdgeSelectionManager.MultipleSelection = true;
            EdgeSelectionManager.NbEdgeSelected = 0;

            _selectedItem = ObjectSelection.GetItemUnderMouseCursor(singleViewportLayout, e.Location, true);

            if (_selectedItem == null || _selectedItem.Parents == null || _selectedItem.Parents.Count == 0)
            {
                return -1;
            }

            // The notch settings are the minimum edge length, so edges too short to take a notch
            // are never offered for pulling.
            double notchDepth = SettingsManager._settings.dNotchDepth;
            double notchWidth = SettingsManager._settings.dNotchWidth;

            devDept.Eyeshot.Entities.Entity entity = _selectedItem.Item as devDept.Eyeshot.Entities.Entity;

            if (entity.LayerName == "main_layer" && e.Button.Equals(System.Windows.Forms.MouseButtons.Left))
            {
                if (entity is devDept.Eyeshot.Entities.Surface surface)
                {
                    var extractedEdges = surface.ExtractEdges();
                    string blockName = _selectedItem.Parents.First().BlockName;

                    int index = ProcSurfaceObjectList.getProcSurfObjIndex(blockName);
                    ProcSurfaceObject procSurfaceObj = ProcSurfaceObjectList.ProcSurfObj[index];

                    // Both planes share the flange's depth direction. They coincide when the
                    // clicked face lies in the plane of the original edge; otherwise the clicked
                    // face is the far side of the thickness.
                    Plane devPlane = new Plane(procSurfaceObj.OrigEdgeP1, procSurfaceObj.DepthDirection);
                    Plane itemPlane = new Plane(extractedEdges[0].StartPoint, procSurfaceObj.DepthDirection);

                    Segment3D section = null;

                    var planeIntersectionType = Plane.Intersection(devPlane, itemPlane, out section);

                    double tolX = UserMode._dTolerance;

                    foreach (CustomEdge edge in procSurfaceObj.ExtContourAdapt.Edges)
                    {
                        if (edge.IEdgeType == (short)CustomEdge.IEdgeTypeEnum.Line)
                        {
                            // On the far side each edge is shifted by DepthDirection and its ends
                            // are swapped.
                            var lineEntity = planeIntersectionType == planeIntersectionType.Coincident
                                ? new devDept.Eyeshot.Entities.Line(edge.P0, edge.P1)
                                : new devDept.Eyeshot.Entities.Line(edge.P1 + procSurfaceObj.DepthDirection, edge.P0 + procSurfaceObj.DepthDirection);

                            if (lineEntity.GetType().Name.Equals("Line") && lineEntity.Length() - tolX > notchDepth && lineEntity.Length() - tolX > notchWidth)
                            {
                                // The loop does not stop at a match. Each matching edge is added,
                                // and the bounds, arrows and edge bounds end up drawn for the last
                                // one added.
                                SelectedEdge selectedEdge = CheckSelection(blockName, surface, new Segment3D(lineEntity.StartPoint, lineEntity.EndPoint));
                                if (selectedEdge != null)
                                {
                                    EdgeSelectionManager.TmpSelectedEdge = selectedEdge;
                                    EdgeSelectionManager.AddSelectedEdge();
                                    var edgeSelect = EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d;
                                    boundsP0 = edgeSelect.P0;
                                    boundsP1 = edgeSelect.P1;
                                    DrawArrows(false, true, -1);
                                    DrawEdgeBounds();
                                    bPulling = true;
                                    returnVal = 2;
                                }
                            }
                        }
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Ends a left-button drag, or places the offset text box after a bound move. textBoxCenter
        /// is written only in the bound-moving case, which returns 2; the other cases return 0.
        /// </summary>
        public int MouseUp(MouseEventArgs e, ref Point2D textBoxCenter)
        {
            int returnVal = 0;

            // Ending the drag leaves multiple selection and resets the magnetic snapping. It also
            // drops the picked item, so the next MouseMove goes back to hover picking.
            if (isDragMouse && e.Button == MouseButtons.Left)
            {
                EdgeSelectionManager.MultipleSelection = false;
                isDragMouse = false;
                _selectedItem = null;

                if (singleViewportLayout.MagneticMode != null)
                {
                    singleViewportLayout.MagneticMode.Reset();
                }

                // With more than two flanges, the next-to-last one's parent block is redrawn when
                // that flange is a folding object.
                if (ProcSurfaceObjectList.ProcSurfObj.Count > 2)
                {
                    var procSurfaceObjSup = ProcSurfaceObjectList.ProcSurfObj[ProcSurfaceObjectList.ProcSurfObj.Count - 2];
                    if (procSurfaceObjSup.FoldingObject)
                    {
                        ProcSurfaceObjectList.AddToDrawingList(procSurfaceObjSup.ParentBlockName);
                        Display.DrawObjects(false);
                    }
                }
            }
            else if (bBoundsMovingM && EdgeSelectionManager.NbEdgeSelected > 0)
            {
                var edgeSelect = EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d;
                var edge = new devDept.Geometry.Segment3D(edgeSelect.P0, edgeSelect.P1);
                // The edge midpoint is projected to screen, and its Y is taken from the viewport
                // height so textBoxCenter is measured from the top.
                Point2D point = singleViewportLayout.WorldToScreen(edge.MidPoint);
                textBoxCenter.X = point.X;
                textBoxCenter.Y = singleViewportLayout.Height - point.Y;
                returnVal = 2;
            }
            else
            {
                _selectedItem = null;
            }

            return returnVal;
        }

        /// <summary>
        /// Dispatches by state in priority order: pulling the selected edge's flange, then moving a
        /// bound, then hover feedback. Returns the handler's result, -1 when the picked arrow-layer
        /// item is not an entity, or 0.
        /// </summary>
        public int MouseMove(MouseEventArgs e)
        {
            int returnVal = 0;

            UserMode.GetGridStep();

            // Pulling needs a selected edge, bPulling from SelectAll, an active drag and a normal
            // at the current arrow direction index. The flange moves only while no arrow index is
            // held in iArrowSelectingK.
            if (EdgeSelectionManager.NbEdgeSelected > 0 && bPulling && isDragMouse && EdgeSelectionManager.GetLastSelectedEdge().normals[EdgeSelectionManager.ArrowDirectionIndex] != null)
            {
                if (isDragMouse && iArrowSelectingK == -1)
                {
                    returnVal = ArrowMoving(e, 0.0d);
                }
            }
            else if (bBoundsMovingM && isDragMouse && _selectedItem != null && boundsStartPoint != null && boundsEndPoint != null && EdgeSelectionManager.NbEdgeSelected > 0)
            {
                // Bound moving also needs the picked item and both bound points set.
                returnVal = BoundsMoving(e.Location, 0.0d);
            }
            else
            {
                // Hover picking only looks at "arrows_layer".
                _selectedItem = ObjectSelection.GetItemUnderMouseCursor(singleViewportLayout, e.Location, "arrows_layer", false);

                if (_selectedItem != null && _selectedItem.Item != null)
                {
                    devDept.Eyeshot.Entities.Entity entity = _selectedItem.Item as devDept.Eyeshot.Entities.Entity;
                    if (entity == null)
                    {
                        return -1;
                    }

                    if (EdgeSelectionManager.NbEdgeSelected > 0)
                    {
                        // The arrow's colour tells which one is hovered: red gives 0, blue 1 and
                        // any other colour -1, and the arrows are redrawn with that one marked.
                        int arrowIndex = entity.Color == Color.Red ? 0 : entity.Color == Color.Blue ? 1 : -1;
                        DrawArrows(false, true, arrowIndex);
                    }
                }
                else if (!singleViewportLayout.ActiveViewport.ToolBar.Contains(e.Location))
                {
                    // Surface highlighting is skipped while the cursor is over the viewport
                    // toolbar.
                    HighlightSelectionFull(e.X, e.Y);
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Draws the measures with the second flag of the two-argument overload set to false.
        /// </summary>
        private void DrawMeasures(double MeasureLength)
        {
            DrawMeasures(MeasureLength, false);
        }
    }
}
