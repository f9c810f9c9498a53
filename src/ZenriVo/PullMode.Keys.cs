/*
 * Turns arrow, Space and M key presses into calls to BoundSelected, BoundsMoving, ArrowSelected
 * and ArrowMoving, and computes the possibly signed length of a fold dimension. PullModeByKeys
 * dispatches on the viewport's PullModeByKeysType, and M flips that type between 1 and 2. Both key
 * handlers share iArrowSelectingK (-1 at rest, then 0, 1 or 2), bBoundsMovingK and
 * bP0BoundSelected, and all moves use UserMode.GetGridStep(). ResetPullModeByKeys puts
 * iArrowSelectingK back to -1. UpdateParents works through a pending list of child surface
 * objects, adapts each parent's hole to the fold, then redraws once and empties the list.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Resources;
using Microsoft.Win32;
using log4net;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldFileFormat;
using UnfoldSettings;
using Polyline = devDept.Eyeshot.Entities.Polyline;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using ModeType = UnfoldSettings.ModeType;

namespace ZenriVo
{
    public partial class PullMode
    {
        /// <summary>
        /// Returns the length of dimension code iCota_endFace for the surface object at
        /// iCurrentObject, as the distance between two points p1 and p2 that each code builds from
        /// the object's edge, fold angle, radius and depth direction. For codes above 13 the result
        /// can come out negative, decided by angle tests near the end; if no branch sets both
        /// points the result is 0. Past the single-object case the list must hold an entry at
        /// iCurrentObject + 1.
        /// </summary>
        private double GetDimValue(int iCurrentObject, int iCota_endFace, Vector3D vParentDepthDirection)
        {
            Point3D p = null;
            Vector3D vParentDirection = null;
            double v = 0;
            ProcSurfaceObject pCurrentObject;

            pCurrentObject = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject];

            // Code 10 returns here for every index, as the distance between the two points
            // GetRadiusStartEndPoint yields when passed false.
            if (iCota_endFace == 10)
            {
                MathUtils.GetRadiusStartEndPoint(iCurrentObject, false, out Point3D p0, out Point3D p1);
                return p0.DistanceTo(p1);
            }

            // With a single object there is no neighbour to measure against: the result is the
            // distance from the GetExtPoint point to the projection of the edge midpoint onto the
            // plane through that point with normal DepthDirection. bExtrados here covers codes 11,
            // 13, 16 and 18, and GetExtPoint is asked for the opposite side.
            if (iCurrentObject == 0 && ProcSurfaceObjectList.ProcSurfObj.Count() == 1)
            {
                Segment3D s1 = new Segment3D(pCurrentObject.OrigEdgeP1, pCurrentObject.OrigEdgeP2);
                bool bExtrados = iCota_endFace == 11 || iCota_endFace == 13 || iCota_endFace == 16 || iCota_endFace == 18;
                Point3D pExt = MathUtils.GetExtPoint(iCurrentObject, !bExtrados);
                Plane pl = new Plane(pExt, pCurrentObject.DepthDirection);
                Point2D pt = pl.Project(s1.MidPoint);
                Point3D p3d = pl.PointAt(pt);
                v = p3d.DistanceTo(pExt);
                return v;
            }

            // On this path bExtrados covers codes 11, 12, 13, 15, 16 and 18. It selects the side
            // GetExtPoint returns for p2, and for the first object with codes above 13 it selects
            // which point near the edge p2 becomes.
            if (iCurrentObject > -1)
            {
                Point3D p1 = null, p2 = null;
                bool bExtrados = iCota_endFace == 11 || iCota_endFace == 12 || iCota_endFace == 13 || iCota_endFace == 15 || iCota_endFace == 16 || iCota_endFace == 18;

                Segment3D s1;
                double a1;
                if (iCurrentObject == 0)
                {
                    // For the first object with codes 14 to 19, the fold geometry comes from the
                    // entry at index 1: its end-surface segment reversed, its angle and its depth
                    // direction. That depth direction replaces the vParentDepthDirection argument
                    // for the rest of the method.
                    if (iCota_endFace > 13)
                    {
                        ProcSurfaceObject pPrevObject = ProcSurfaceObjectList.ProcSurfObj[1];
                        pPrevObject.getEndSurfaceFolding(out Point3D p3, out Point3D p4);

                        s1 = new Segment3D(p4, p3);
                        // Angle is stored in degrees and the helpers take radians, so 90 becomes
                        // about 1.5708.
                        a1 = pPrevObject.Angle * Math.PI / 180;
                        vParentDepthDirection = pPrevObject.DepthDirection;

                        Point3D p4n = MathUtils.ComputeEpureEXT(s1, a1, pCurrentObject.Radius, vParentDepthDirection, out p1, out Vector3D p1Ext);

                        Plane pl1 = new Plane(p4n, pCurrentObject.DepthDirection);
                        Plane pl = new Plane(pCurrentObject.OrigEdgeP1, pCurrentObject.DepthDirection);
                        Segment3D s3;
                        // The two planes are parallel only when both depth directions are
                        // parallel. When Intersection reports Parallel, p2 is the edge midpoint
                        // for extrados codes and the midpoint shifted by DepthDirection for the
                        // others; the choice swaps when an intersection exists.
                        bool intersectionFound = Plane.Intersection(pl1, pl, out s3) != planeIntersectionType.Parallel;
                        if (!intersectionFound)
                        {
                            p2 = bExtrados ? new Segment3D(pCurrentObject.OrigEdgeP1, pCurrentObject.OrigEdgeP2).MidPoint : new Segment3D(pCurrentObject.OrigEdgeP1, pCurrentObject.OrigEdgeP2).MidPoint + pCurrentObject.DepthDirection;
                        }
                        else
                        {
                            p2 = bExtrados ? new Segment3D(pCurrentObject.OrigEdgeP1, pCurrentObject.OrigEdgeP2).MidPoint + pCurrentObject.DepthDirection : new Segment3D(pCurrentObject.OrigEdgeP1, pCurrentObject.OrigEdgeP2).MidPoint;
                        }
                    }
                    else
                    {
                        s1 = new Segment3D(pCurrentObject.OrigEdgeP1, pCurrentObject.OrigEdgeP2);
                        a1 = pCurrentObject.Angle * Math.PI / 180;
                        p2 = MathUtils.GetExtPoint(iCurrentObject, !bExtrados);
                    }

                }
                else
                {
                    // For later objects p2 comes from the next object (index + 1), while s1 and a1
                    // stay with the current object.
                    s1 = new Segment3D(pCurrentObject.OrigEdgeP1, pCurrentObject.OrigEdgeP2);
                    a1 = pCurrentObject.Angle * Math.PI / 180;
                    p2 = MathUtils.GetExtPoint(iCurrentObject + 1, !bExtrados);
                }

                 // Read for every code; codes 12 and 13 use its depth direction. This needs an
                 // entry after iCurrentObject.
                 ProcSurfaceObject pNextObject = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject + 1];

                // For the first object p1 is the edge midpoint moved one DepthDirection along;
                // otherwise it is the point ComputeEpureEXT returns for the current fold.
                if (iCota_endFace == 8)
                {
                    p1 = iCurrentObject == 0 ? s1.MidPoint + pCurrentObject.DepthDirection : MathUtils.ComputeEpureEXT(s1, a1, pCurrentObject.Radius, vParentDepthDirection, out Point3D p0Ext, out Vector3D p1Ext);
                }
                else if (iCota_endFace == 9)
                {
                    if (iCurrentObject == 0)
                    {
                        p1 = s1.MidPoint + pCurrentObject.DepthDirection;
                    }
                    else
                    {
                        // p1 starts at the edge midpoint moved Radius against the parent depth
                        // direction, then steps back along the p3-to-p0Ext vector scaled to Radius
                        // + SheetThickness. For example, Radius 2 and thickness 1 give a back step
                        // of length 3.
                        Point3D p3 = MathUtils.ComputeEpureEXT(s1, a1, pCurrentObject.Radius, vParentDepthDirection, out Point3D p0Ext, out Vector3D p1Ext);
                        Vector3D v3 = -1 * vParentDepthDirection;
                        v3.Length = pCurrentObject.Radius;
                        Point3D pmidEp = s1.MidPoint + v3;
                        Vector3D v2 = new Vector3D(p3, p0Ext);// origin at starting epure EXT center (p3)
                        v2.Length = pCurrentObject.Radius+pCurrentObject.SheetThickness;
                        p1 = pmidEp - v2;
                    }
                }
                else if (iCota_endFace == 10)
                {
                    Segment3D s3 = new Segment3D(pNextObject.OrigEdgeP1, pNextObject.OrigEdgeP2);
                    p1 = iCurrentObject == 0 ? s1.MidPoint + pCurrentObject.DepthDirection : s3.MidPoint + pCurrentObject.DepthDirection;
                }
                else if (iCota_endFace == 11)
                {
                    p1 = iCurrentObject == 0 ? s1.MidPoint : MathUtils.ComputeEpureINT(s1, a1, pCurrentObject.Radius, vParentDepthDirection, out Point3D p0Int, out Vector3D p1Int);
                }
                else if (iCota_endFace == 12)
                {
                    if (iCurrentObject == 0)
                    {
                        p1 = s1.MidPoint;
                    }
                    else
                    {
                        // p4 from ComputeMilieuEXT is projected onto the plane through p2 with the
                        // next object's depth direction. p1 and p2 then lie in that plane, so the
                        // distance is measured within it.
                        Point3D p4 = MathUtils.ComputeMilieuEXT(s1, a1, pCurrentObject.Radius, vParentDepthDirection, ref p, ref vParentDirection);
                        Plane pl = new Plane(p2, pNextObject.DepthDirection);
                        Point2D pt = pl.Project(p4);
                        p1 = pl.PointAt(pt);
                    }
                }
                else if (iCota_endFace == 13)
                {
                    if (iCurrentObject == 0)
                    {
                        p1 = s1.MidPoint;
                    }
                    else
                    {
                        // Same projection as code 12, but starting from the point ComputeMilieuINT
                        // returns.
                        Point3D p4 = MathUtils.ComputeMilieuINT(s1, a1, pCurrentObject.Radius, vParentDepthDirection, ref p, ref vParentDirection);
                        Plane pl = new Plane(p2, pNextObject.DepthDirection);
                        Point2D pt = pl.Project(p4);
                        p1 = pl.PointAt(pt);
                    }
                }
                else if (iCota_endFace == 14) // ext
                {
                    // The out argument and the assignment both target p1. The assignment runs
                    // after the call, so p1 ends up as the returned point. p2 is then dropped onto
                    // the plane through p1, whose normal is the Z axis in pulling mode and the
                    // parent depth direction otherwise.
                    p1 = MathUtils.ComputeEpureEXT(s1, a1, pCurrentObject.Radius, vParentDepthDirection, out p1, out Vector3D p2Dummy);

                   Plane pl = UnfoldSettings.UserMode.EDesignMode==ModeType.ePulling ? new Plane(p1, Vector3D.AxisZ) : new Plane(p1, vParentDepthDirection);

                    Point2D pt = pl.Project(p2);
                    p2 = pl.PointAt(pt);
                }
                else if (iCota_endFace == 15) // ext
                {
                    // Same computation as code 14.
                    p1 = MathUtils.ComputeEpureEXT(s1, a1, pCurrentObject.Radius, vParentDepthDirection, out p1, out Vector3D p2Dummy);

                     Plane pl = UnfoldSettings.UserMode.EDesignMode == ModeType.ePulling ? new Plane(p1, Vector3D.AxisZ) : new Plane(p1, vParentDepthDirection);
                
                    Point2D pt = pl.Project(p2);
                    p2 = pl.PointAt(pt);
                }
                else if (iCota_endFace == 16) // int
                {
                     Plane pl;
                    // In pulling mode p2 is projected onto a plane through the INT epure point
                    // with normal Y, so only the in-plane offset counts. Otherwise p1 becomes p2's
                    // projection onto the plane through the edge start with the parent depth
                    // normal, so the result is p2's perpendicular distance to that plane.
                    if (UnfoldSettings.UserMode.EDesignMode == ModeType.ePulling)
                    {
                        p1 = MathUtils.ComputeEpureINT(s1, a1, pCurrentObject.Radius, vParentDepthDirection, out Point3D p0Int, out Vector3D p1Int);
                         pl = new Plane(p1, Vector3D.AxisY);
                        Point2D pt = pl.Project(p2);
                        p2 = pl.PointAt(pt);
                    }
                    else
                    {
                        pl = new Plane(pCurrentObject.OrigEdgeP1, vParentDepthDirection);
                        Point2D pt = pl.Project(p2);
                        p1 = pl.PointAt(pt);
                    }
                }
                else if (iCota_endFace == 17) // int
                {
                    Plane pl;
                    // Identical to code 16.
                    if (UnfoldSettings.UserMode.EDesignMode == ModeType.ePulling)
                    {
                        p1 = MathUtils.ComputeEpureINT(s1, a1, pCurrentObject.Radius, vParentDepthDirection, out Point3D p0Int, out Vector3D p1Int);
                        pl = new Plane(p1, Vector3D.AxisY);
                        Point2D pt = pl.Project(p2);
                        p2 = pl.PointAt(pt);
                    }
                    else
                    {
                        pl = new Plane(pCurrentObject.OrigEdgeP1, vParentDepthDirection);
                        Point2D pt = pl.Project(p2);
                        p1 = pl.PointAt(pt);
                    }
                }
                else if (iCota_endFace == 18) // ext
                {
                    Plane pl;
                    // Like code 16, but pulling mode uses the EXT epure point. Outside pulling
                    // mode the plane is shifted one vParentDepthDirection from the edge start, so
                    // the perpendicular distance is taken from that offset plane.
                    if (UnfoldSettings.UserMode.EDesignMode == ModeType.ePulling)
                    {
                        p1 = MathUtils.ComputeEpureEXT(s1, a1, pCurrentObject.Radius, vParentDepthDirection, out Point3D p0Ext, out Vector3D p1Ext);
                        pl = new Plane(p1, Vector3D.AxisY);
                        Point2D pt = pl.Project(p2);
                        p2 = pl.PointAt(pt);
                    }
                    else
                    {
                        pl = new Plane(pCurrentObject.OrigEdgeP1+vParentDepthDirection, vParentDepthDirection);

                        Point2D pt = pl.Project(p2);
                        p1 = pl.PointAt(pt);
                    }
                }
                else if (iCota_endFace == 19) // ext
                {
                    Plane pl;
                    // Identical to code 18.
                    if (UnfoldSettings.UserMode.EDesignMode == ModeType.ePulling)
                    {
                        p1 = MathUtils.ComputeEpureEXT(s1, a1, pCurrentObject.Radius, vParentDepthDirection, out Point3D p0Ext, out Vector3D p1Ext);
                        pl = new Plane(p1, Vector3D.AxisY);
                        Point2D pt = pl.Project(p2);
                        p2 = pl.PointAt(pt);
                    }
                    else
                    {
                        pl = new Plane(pCurrentObject.OrigEdgeP1+vParentDepthDirection, vParentDepthDirection);

                        Point2D pt = pl.Project(p2);
                        p1 = pl.PointAt(pt);
                    }
                }

                // Both points must be set; otherwise v keeps its initial 0.
                if (p1 != null && p2 != null)
                {
                    bool negativeValue = false;
                    double tolerance = UserMode._dTolerance;

                    // Only codes 14 to 19 can turn negative. vParent is the reversed direction of
                    // the previous object, or of object 0 itself at index 0. It is compared with
                    // the object's axes from GetAxes and with the object's own direction v1.
                    if (iCota_endFace > 13)
                    {
                        Vector3D vParent = iCurrentObject == 0 ? -1 * ProcSurfaceObjectList.ProcSurfObj[0].Direction : -1 * ProcSurfaceObjectList.ProcSurfObj[iCurrentObject - 1].Direction;
                        vParent.Normalize();
                        // Cloned before Normalize so the object's stored Direction is not
                        // rescaled.
                        Vector3D v1 = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].Direction.Clone() as Vector3D;
                        v1.Normalize();
                        MathUtils.GetAxes(iCurrentObject, out Vector3D Ax0, out Vector3D Ay);

                        double angle1 = CustomLib3D.AngleBetween(vParent, Ay);
                        double angle2 = CustomLib3D.AngleBetween(vParent, Ax0);
                        // Codes 16 to 19 turn negative when vParent is closer to Ay than to Ax0
                        // and angle3 plus tolerance is still below angle2. Codes 14 and 15 turn
                        // negative when vParent is closer to Ax0 and angle3 is below angle1.
                        // Example for code 16: angle1 0.2, angle2 1.4, angle3 1.0 and tolerance
                        // 0.01 give 1.01 < 1.4, so a distance of 5 is returned as -5.
                        if (iCota_endFace > 15)
                        {
                            if (angle1 < angle2)
                            {
                                double angle3 = CustomLib3D.AngleBetween(vParent, v1);
                                if (angle3 + tolerance < angle2)
                                    negativeValue = true;
                            }
                        }
                        else
                        {
                            if (angle2 < angle1)
                            {
                                double angle3 = CustomLib3D.AngleBetween(vParent, v1);
                                if (angle3 < angle1)
                                    negativeValue = true;
                            }
                        }
                    }

                    v = negativeValue ? -p1.DistanceTo(p2) : p1.DistanceTo(p2);
                }

            }
            return v;
        }
        /// <summary>
        /// Returns keyboard arrow handling to its starting state. A bounds move started by keys is
        /// carried over to bBoundsMovingM rather than dropped.
        /// </summary>
        public void ResetPullModeByKeys()
        {
            iArrowSelectingK = -1;

            if (bBoundsMovingK)
            {
                bBoundsMovingM = true;
                bBoundsMovingK = false;
            }
        }
        /// <summary>
        /// Both handlers return 0 when a key causes nothing; other values (4, 5, 7 or whatever
        /// BoundsMoving and ArrowMoving return) go to the caller unchanged. Any type other than 1
        /// uses the second scheme.
        /// </summary>
        public int PullModeByKeys(int iKey, bool bForceReverseEdges)
        {

            if (singleViewportLayout.PullModeByKeysType == 1)
                return PullModeByKeysType1(iKey, bForceReverseEdges);
            else
                return PullModeByKeysType2(iKey, bForceReverseEdges);
        }
        /// <summary>
        /// In this scheme Left/Right start a bounds move only from the resting state. Up/Down walk
        /// iArrowSelectingK from -1 to 0 or 1, then from 0 to 2. In states 1 and 2 Up/Down return
        /// 0.
        /// </summary>
        private int PullModeByKeysType1(int iKey, bool bForceReverseEdges)
        {
            int iReturn = 0;

            // M switches to the other scheme and returns 7 without touching selection state.
            if (iKey == 77) // custom M key
            {
                singleViewportLayout.PullModeByKeysType = 2;
                iReturn = 7;
            }
            else if (iKey == 37 || iKey == 39)//Events.Key.Left/Right
            {
                if (iArrowSelectingK == -1)
                {
                    // Left selects with true and Right with false. The direction vector is set to
                    // length 0.1 before the first BoundsMoving by one grid step, and only the
                    // BoundsMoving result is returned.
                    double step = UserMode.GetGridStep();
                    bBoundsMovingK = true;
                    iReturn = BoundSelected(null, iKey == 37);
                    boundsDirectionVector.Length = 0.1;
                    iReturn = BoundsMoving(new System.Drawing.Point(0, 0), step);
                    return iReturn;
                }
            }
            else if (iKey == 38 || iKey == 40) //Events.Key.Up/Down
            {
                SelectedEdge lastSelectedEdge = EdgeSelectionManager.GetLastSelectedEdge();

                // Without a selected edge Up/Down returns 0.
                if (lastSelectedEdge == null)
                    return iReturn;

                Segment3D s = lastSelectedEdge.nearestEdge3d;
                isDragMouse = false;
                singleViewportLayout.WorldToScreen(s.P0);
                singleViewportLayout.WorldToScreen(s.P1);
                double tolerance = UserMode._dTolerance;

                // An edge whose _ObjectCreatedName is set skips arrow display and goes straight to
                // state 2. In this scheme no branch below then runs, so the call returns 0.
                if (iArrowSelectingK == -1 && lastSelectedEdge._ObjectCreatedName != null && lastSelectedEdge._ObjectCreatedName != "") //the object has parent
                {
                    iArrowSelectingK = 2; // change surface directly
                }

                if (iArrowSelectingK == -1)
                {
                    bBoundsMovingK = false;
                    // Up only shows the arrows (state 0, result 4). Down selects with false and
                    // moves one grid step negative at once, forcing the extrusion to -0.1 first
                    // and clearing the bounds layer afterwards (state 1, result 5).
                    if (iKey == 38)
                    {
                        if (bForceReverseEdges)
                            InvertSelectedEdges();

                        iArrowSelectingK = 0;
                        DrawArrows(false, true, iArrowSelectingK);
                        singleViewportLayout.ResetLayer("measure_layer");
                        iReturn = 4;
                    }
                    else if (iKey == 40)
                    {
                        double step = UserMode.GetGridStep();
                        iArrowSelectingK = 1;
                        ArrowSelected(null, false, false);

                        singleViewportLayout.ResetLayer("measure_layer");

                        singleViewportLayout.ForceExtrusionValue(-0.1);
                        ArrowMoving(null, -step);
                        singleViewportLayout.ResetLayer("bounds_layer");

                        iReturn = 5;
                    }
                }
                else if (iArrowSelectingK == 0)
                {

                    // A second Up/Down after the arrows are shown moves to state 2 and pushes one
                    // grid step positive, forcing the extrusion to 0.1 first.
                    if (bForceReverseEdges)
                        InvertSelectedEdges();

                    singleViewportLayout.ResetLayer("bounds_layer");
                    singleViewportLayout.ResetLayer("measure_layer");

                    double step = UserMode.GetGridStep();

                    iArrowSelectingK = 2;
                    ArrowSelected(null, true, false);

                    singleViewportLayout.ForceExtrusionValue(0.1);
                    ArrowMoving(null, step);

                    iReturn = 5;
                }
            }

            return iReturn;
        }

        /// <summary>
        /// In this scheme Space toggles between the two bounds or the two arrow directions, and
        /// Left/Right keep stepping the selected bound. Up/Down step the extrusion with a sign
        /// chosen from the edge normals.
        /// </summary>
        private int PullModeByKeysType2(int iKey, bool bForceReverseEdges)
        {
            int iReturn = 0;

            if (iKey == 77) // custom M key
            {
                singleViewportLayout.PullModeByKeysType = 1;
                iReturn = 7;
            }
            else if (iKey == 32)//Events.Key.Space
            {
                // While a bounds move is running, Space swaps to the other bound and moves it one
                // grid step. With arrows shown it swaps ArrowDirectionIndex between 0 and 1: state
                // 0 goes to 1 with result 5, and any other state goes back to 0 with result 4.
                if (bBoundsMovingK)
                {
                    double step = UserMode.GetGridStep();
                    iReturn = BoundSelected(null, !bP0BoundSelected);
                    iReturn = BoundsMoving(new System.Drawing.Point(0, 0), step);
                }
                else if (iArrowSelectingK > -1)
                {
                    if (iArrowSelectingK == 0)
                    {
                        EdgeSelectionManager.ArrowDirectionIndex = 1;
                        iArrowSelectingK = 1;
                        DrawArrows(false, false, iArrowSelectingK);
                        iReturn = 5;
                    }
                    else
                    {
                        EdgeSelectionManager.ArrowDirectionIndex = 0;
                        iArrowSelectingK = 0;
                        DrawArrows(false, true, iArrowSelectingK);
                        iReturn = 4;
                    }
                }
            }
            else if (iKey == 37 || iKey == 39)//Events.Key.Left/Right
            {
                if (iArrowSelectingK == -1)
                {
                    double step = UserMode.GetGridStep();
                    // The screen X of the edge ends decides which bound a key means, so Left and
                    // Right follow the on-screen layout whatever the edge's 3D direction.
                    Segment3D s = EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d;
                    Point3D pl = singleViewportLayout.WorldToScreen(s.P0);
                    Point3D pr = singleViewportLayout.WorldToScreen(s.P1);

                    // The first press starts a bounds move: Right selects with pl.X < pr.X and
                    // Left with the reverse. It then sets the direction length to 0.1 and moves
                    // one step.
                    if (!bBoundsMovingK)
                    {
                        bBoundsMovingK = true;
                        if (iKey == 39)
                        {
                            iReturn = BoundSelected(null, pl.X < pr.X);
                            boundsDirectionVector.Length = 0.1;//set the dir vector here
                            iReturn = BoundsMoving(new System.Drawing.Point(0, 0), step);
                        }
                        else if (iKey == 37)
                        {
                            iReturn = BoundSelected(null, pr.X < pl.X);
                            boundsDirectionVector.Length = 0.1;//set the dir vector here
                            iReturn = BoundsMoving(new System.Drawing.Point(0, 0), step);
                        }
                    }
                    else
                    {
                        // Later presses step the held bound by one grid step, with a sign from the
                        // screen order and which bound is held. Example: with P0 at x 100, P1 at x
                        // 300 and the P0 bound held, Left gives -step and Right gives +step; with
                        // the other bound held the signs swap.
                        double nextStepLength=0;
                        if (bP0BoundSelected)
                        {
                            if (iKey == 37)
                            {
                                nextStepLength = pl.X < pr.X ? -1 * step : step;
                            }
                            else if (iKey == 39)
                            {
                                nextStepLength = pl.X < pr.X ? step : -1 * step;
                            }
                        }
                        else 
                        {
                            if (iKey == 39)
                            {
                                nextStepLength = pl.X < pr.X ? -1 * step : step;
                            }
                            else if (iKey == 37)
                            {
                                nextStepLength = pl.X < pr.X ? step : -1 * step;
                            }
                        }
                        iReturn = BoundsMoving(new System.Drawing.Point(0, 0), nextStepLength);
                    }
                    return iReturn;
                }
            }
            else if (iKey == 38 || iKey == 40) //Events.Key.Up/Down
            {
               
                SelectedEdge lastSelectedEdge = EdgeSelectionManager.GetLastSelectedEdge();

                if (lastSelectedEdge == null)
                    return iReturn;

                Segment3D s = lastSelectedEdge.nearestEdge3d;
                isDragMouse = false;
                singleViewportLayout.WorldToScreen(s.P0);
                singleViewportLayout.WorldToScreen(s.P1);
                double tolerance = UserMode._dTolerance;

                if (iArrowSelectingK == -1 && lastSelectedEdge._ObjectCreatedName != null && lastSelectedEdge._ObjectCreatedName != "") //the object has parent
                {
                    iArrowSelectingK = 2; // change surface directly
                }

                // Before the arrows are shown, the edges are inverted so the arrow follows the
                // key. If the first normal matches the surface depth within tolerance (the
                // distance between unit vectors is near 0), Down inverts; if it does not match, Up
                // inverts. Afterwards the state is 0 and the result 4.
                if (iArrowSelectingK == -1)
                {
                    string pSurfaceName = lastSelectedEdge.parentBlockName;
                    int pSurfaceId = ProcSurfaceObjectList.getProcSurfObjIndex(pSurfaceName);
                    if (pSurfaceId > -1)
                    { 
                        // Cloned before Normalize so the surface's stored DepthDirection keeps its
                        // length; vNormal is the edge's own vector and is normalized in place.
                        Vector3D vBaseDepth = ProcSurfaceObjectList.ProcSurfObj[pSurfaceId].DepthDirection.Clone() as Vector3D;
                        vBaseDepth.Normalize();
                        Vector3D vNormal = lastSelectedEdge.normals[0]; 
                        if (vNormal != null)
                        {
                            vNormal.Normalize();
                            if ((CustomLib3D.DistanceTo(vBaseDepth, vNormal) < tolerance && iKey == 40) || (CustomLib3D.DistanceTo(vBaseDepth, vNormal) > tolerance && iKey == 38))
                                InvertSelectedEdges();
                        }
                    }

                    bBoundsMovingK = false;
                    iArrowSelectingK = 0;
                    DrawArrows(false, true, iArrowSelectingK);
                    singleViewportLayout.ResetLayer("measure_layer");
                    iReturn = 4;
                }
                else if (iArrowSelectingK == 0)
                {

                    // From state 0, Up/Down selects with true, jumps to state 2 and moves one
                    // positive grid step after forcing the extrusion to 0.1. The result is 4
                    // whatever ArrowMoving returned.
                    if (bForceReverseEdges)
                        InvertSelectedEdges();
                    singleViewportLayout.ResetLayer("bounds_layer");
                    singleViewportLayout.ForceExtrusionValue(0.1);
                    ArrowSelected(null, iArrowSelectingK == 0, false);
                    iArrowSelectingK = 2;
                    iReturn = ArrowMoving(null, UserMode.GetGridStep());
                    iReturn = 4;
                }
                else if (iArrowSelectingK > 0)
                {
                    // Each press moves one grid step, negated when the key points against a
                    // reference. For arrow index 0 the surface depth is compared with the first
                    // normal; for index 1 the cross product of the first normal and the edge
                    // direction is compared with the second normal. Example: a normal equal to the
                    // reference gives distances 0 and 2, so Down gives -step and Up gives +step.
                    double moveDirection = UserMode.GetGridStep();
                    if (EdgeSelectionManager.ArrowDirectionIndex == 0)
                    {
                        string pSurfaceName = lastSelectedEdge.parentBlockName;
                        int pSurfaceId = ProcSurfaceObjectList.getProcSurfObjIndex(pSurfaceName);
                        if (pSurfaceId > -1)
                        {
                            Vector3D vBaseDepth = ProcSurfaceObjectList.ProcSurfObj[pSurfaceId].DepthDirection.Clone() as Vector3D;
                            vBaseDepth.Normalize();
                            Vector3D vNormal = lastSelectedEdge.normals[0]; 
                            if (vNormal != null)
                            {
                                vNormal.Normalize();
                                if ((CustomLib3D.DistanceTo(vBaseDepth, vNormal) < CustomLib3D.DistanceTo(vBaseDepth, -1 * vNormal) && iKey == 40) || (CustomLib3D.DistanceTo(vBaseDepth, vNormal) > CustomLib3D.DistanceTo(vBaseDepth, -1 * vNormal) && iKey == 38))
                                    moveDirection *= -1;
                            }
                        }
                    }
                    else // EdgeSelectionManager.ArrowDirectionIndex==1
                    {
                        string pSurfaceName = lastSelectedEdge.parentBlockName;
                        int pSurfaceId = ProcSurfaceObjectList.getProcSurfObjIndex(pSurfaceName);
                        if (pSurfaceId > -1)
                        {
                            Vector3D vBaseDepth = ProcSurfaceObjectList.ProcSurfObj[pSurfaceId].DepthDirection.Clone() as Vector3D;
                            vBaseDepth.Normalize();
                            Vector3D vNormal = lastSelectedEdge.normals[1]; 
                            if (vNormal != null && lastSelectedEdge.normals[0] != null)
                            {
                                Vector3D vctB = Vector3D.Cross(lastSelectedEdge.normals[0], new Vector3D(lastSelectedEdge.nearestEdge3d.P0, lastSelectedEdge.nearestEdge3d.P1));
                                vctB.Normalize(); vNormal.Normalize();
                                if ((CustomLib3D.DistanceTo(vctB, vNormal) < CustomLib3D.DistanceTo(vctB, -1 * vNormal) && iKey == 40) || (CustomLib3D.DistanceTo(vctB, vNormal) > CustomLib3D.DistanceTo(vctB, -1 * vNormal) && iKey == 38))
                                    moveDirection *= -1;
                            }
                        }
                    }

                    // Coming from state 1, the arrow is selected first, with the extrusion forced
                    // to ±0.1 to match the step sign. The state then becomes 2, so later presses
                    // only move.
                    if (iArrowSelectingK == 1)
                    {
                        singleViewportLayout.ResetLayer("bounds_layer");
                        singleViewportLayout.ForceExtrusionValue(moveDirection < 0 ? -0.1 : 0.1);
                        ArrowSelected(null, iArrowSelectingK == 0, false);
                        iArrowSelectingK = 2;
                    }
                    iReturn = ArrowMoving(null, moveDirection);
                }
            }

            return iReturn;
        }
        /// <summary>
        /// For every pending entry that has a parent, this looks for the parent's segments near the
        /// child's edge. When they are found, it adapts the parent's hole to the fold at extrusion
        /// value plus NotchDepth and queues the parent block for drawing. Entries without a parent
        /// are skipped. One redraw follows, and clearing the list stops the next call from
        /// processing the same entries again.
        /// </summary>
        private void UpdateParents()
        {
            if (_lProcSurfaceObjetsWithParentToUpdate != null && _lProcSurfaceObjetsWithParentToUpdate.Count > 0)
            {
                double tolerance = UserMode._dTolerance;

                foreach (ProcSurfaceObject pso in _lProcSurfaceObjetsWithParentToUpdate)
                {
                    ProcSurfaceObject pParentObject = pso.GetParent();
                    if (pParentObject != null)
                    {
                        // Working copies of the child's edge ends; the shift below and the ref
                        // calls act on these copies.
                        Point3D pObjFrom = pso.OrigEdgeP1.Clone() as Point3D;
                        Point3D pObjTo = pso.OrigEdgeP2.Clone() as Point3D;
                        Segment3D from = null, to = null;
                        Segment3D segmEpure = null;
                        int Intersection = 0;
                        Plane plParentObjextrados = new Plane(pParentObject.OrigEdgeP1, pParentObject.DepthDirection);
                        Plane plObjextrados = new Plane(pObjFrom, pParentObject.DepthDirection);
                        var eReturn = MathUtils.Intersection(plParentObjextrados, plObjextrados, ref segmEpure);
                        if (eReturn.Equals(planeIntersectionType.Parallel))//On an unfolded circle, the extrados and the intrados will be Parallel even if they don't intersect. To fix this, start the test on the intrados :
                        {
                            pObjFrom -= pParentObject.DepthDirection;
                            pObjTo -= pParentObject.DepthDirection;
                        }
                        pParentObject.DetectNgbSegments(pObjFrom, pObjTo, ref from, ref to, tolerance, ref Intersection);

                        // A negative Intersection from DetectNgbSegments skips this child.
                        if (Intersection > -1)
                        {
                            pso.ComputeVectorFromFoldingMeasureType(out Vector3D v1, out Vector3D v2);

                            pParentObject.AdaptHoleWithFold(ref pObjFrom, ref pObjTo, v1, v2, (UnfoldFileFormat.ProcSurfaceObjectList.SingleViewportLayout as DesignViewport).GetExtrusionValue() + pso.NotchDepth);//Test execution, we want the notch to 'float'
                            UnfoldFileFormat.ProcSurfaceObjectList.AddToDrawingList(pso.ParentBlockName);
                        }
                    }
                }

                // Drawn once after the loop rather than once per child.
                Display.DrawObjects(false);
                _lProcSurfaceObjetsWithParentToUpdate.Clear();
            }
        }

    }
}
