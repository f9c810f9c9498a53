/*
 * Collects snap targets from the edges of other process surface objects and draws them as small
 * translucent cubes on a dedicated viewport layer. UpdatePoints rebuilds two paired lists.
 * drawingPoints holds edge endpoints that lie on one of the reference object's two depth planes.
 * planePoints holds each endpoint's counterpart projected onto a line or plane through the given
 * origin, which is where a snapped point lands. The IsInMagneticArea overloads pick the nearest
 * plane point within reach, replace the caller's point with it and redraw with that marker in red,
 * while Reset and Dispose drop the marker layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using devDept.Geometry;
using devDept.Serialization;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using UnfoldFileFormat;
using UnfoldSettings;

namespace ZenriVo
{
    /// <summary>
    /// MagneticMode class
    /// </summary>
    public class MagneticMode
    {
        /// <summary>
        /// Viewport that owns magnetic_layer; its PullMode, TrimMode and EditMode properties decide
        /// which collection rule UpdatePoints applies.
        /// </summary>
        DesignViewport singleViewportLayout;       
        
        /// <summary>
        /// Edge endpoints where markers are drawn; entry i pairs with planePoints[i], and Draw
        /// relies on that pairing when it colours the selected marker.
        /// </summary>
        List<Point3D> drawingPoints;        
        /// <summary>
        /// Snap targets tested by IsInMagneticArea; UpdatePoints adds to it in the same order as
        /// drawingPoints, one entry per accepted endpoint.
        /// </summary>
        List<Point3D> planePoints;

        /// <summary>
        /// MagneticMode ctor
        /// </summary>
        /// <param name="singleViewportLayout"></param>
        public MagneticMode(DesignViewport singleViewportLayout)
        {
            this.singleViewportLayout = singleViewportLayout;

            // Adds the layer only when it is missing; Draw later removes and re-adds it on every
            // redraw.
            if (!singleViewportLayout.Layers.Contains("magnetic_layer"))
            {
                singleViewportLayout.Layers.Add("magnetic_layer");
            }          

            drawingPoints = new List<Point3D>();          
            planePoints = new List<Point3D>();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Same as Reset: removes the marker layer and repaints, leaving both point lists as
            // they are.
            Reset();
        }

        /// <summary>
        /// UpdatePoints
        /// </summary>
        /// <param name="sRefObjectName"></param>
        /// <param name="pOrigin"></param>
        public void UpdatePoints(string sRefObjectName, Point3D pOrigin)
        {
            double tol = UserMode._dTolerance;

            // Cleared before the lookup below, so an unknown object name returns with no markers
            // left to draw.
            drawingPoints = new List<Point3D>();            

            int sObjectIndex = ProcSurfaceObjectList.getProcSurfObjIndex(sRefObjectName);

            if (sObjectIndex < 0)
            {
                return;
            }

            // May be -1 when the parent block is not listed; the pull/trim filter tests
            // sParentBlockObjectIndex > -1 before indexing with it, so in that case no object
            // contributes points.
            int sParentBlockObjectIndex = ProcSurfaceObjectList.getProcSurfObjIndex(ProcSurfaceObjectList.ProcSurfObj[sObjectIndex].ParentBlockName);

            ProcSurfaceObject refObject = ProcSurfaceObjectList.ProcSurfObj[sObjectIndex];

            // Both planes pass through OrigEdgeP1. originalRegPlane has DepthDirection as its
            // normal and originalLongPlane has Direction as its normal.
            Plane originalRegPlane = new Plane(refObject.OrigEdgeP1, refObject.DepthDirection);
            Plane originalLongPlane = new Plane(refObject.OrigEdgeP1, refObject.Direction);

            // The same two planes shifted by the full DepthDirection vector, so the offset equals
            // that vector's length; a depth vector of length 3 puts them 3 units from the
            // originals.
            Plane movingRegPlane = new Plane(refObject.OrigEdgeP1 + refObject.DepthDirection, refObject.DepthDirection);
            Plane movingLongPlane = new Plane(refObject.OrigEdgeP1 + refObject.DepthDirection, refObject.Direction);

            planePoints = new List<Point3D>();            

            // In pull or trim mode, points snap along the reference Direction. In edit mode they
            // snap into a plane through pOrigin. With neither mode active, nothing is collected
            // and nothing is redrawn.
            if (singleViewportLayout.PullMode != null || singleViewportLayout.TrimMode != null)
            {
                // Cloned so that setting Length does not alter refObject.Direction itself.
                Vector3D vExtend = refObject.Direction.Clone() as Vector3D;
                vExtend.Length = 10000;

                // Line through pOrigin along Direction, reaching 10000 each way; accepted
                // endpoints are projected onto it, so their snap targets differ from pOrigin only
                // along that direction.
                Segment3D magnSegNormal = new Segment3D(pOrigin - vExtend, pOrigin + vExtend);               

                foreach (ProcSurfaceObject obj in ProcSurfaceObjectList.ProcSurfObj)
                {
                    // Skips the reference object, its parent block and folding objects; when the
                    // parent block is itself a folding object, the parent's own parent is skipped
                    // too.
                    if (!obj.ObjectName.Equals(sRefObjectName) &&
                       !obj.ObjectName.Equals(ProcSurfaceObjectList.ProcSurfObj[sObjectIndex].ParentBlockName) &&
                       sParentBlockObjectIndex > -1 && !obj.FoldingObject
                       && (!ProcSurfaceObjectList.ProcSurfObj[sParentBlockObjectIndex].FoldingObject 
                       || !obj.ObjectName.Equals(ProcSurfaceObjectList.ProcSurfObj[sParentBlockObjectIndex].ParentBlockName)) )//di no trimmare in contact object)
                    {
                        foreach (CustomEdge edge in obj.ExtContourAdapt.Edges)
                        {
                            // Each endpoint's projection onto originalLongPlane is compared with
                            // the endpoint; both must be more than tol away, so an edge with
                            // either end on that plane is ignored.
                            Point2D projectedPoint1 = originalLongPlane.Project(edge.P0);
                            Point2D projectedPoint2 = originalLongPlane.Project(edge.P1);

                            //if edge is parallel to original surface edge it isn't magnetized
                            if ((originalLongPlane.PointAt(projectedPoint1)).DistanceTo(edge.P0) > tol &&
                                 (originalLongPlane.PointAt(projectedPoint2)).DistanceTo(edge.P1) > tol)
                            {


                                // An endpoint is accepted when its projection onto
                                // originalRegPlane, or the projection of the endpoint shifted by
                                // obj.DepthDirection, lies within tol of the endpoint.
                                Point2D surface1_P0 = originalRegPlane.Project(edge.P0);
                                Point2D surfaceProduced1_P0 = originalRegPlane.Project(edge.P0 + obj.DepthDirection);
                                Point2D surface1_P1 = originalRegPlane.Project(edge.P1);
                                Point2D surfaceProduced1_P1 = originalRegPlane.Project(edge.P1 + obj.DepthDirection);

                                if (originalRegPlane.PointAt(surface1_P0).DistanceTo(edge.P0) < tol ||
                                     originalRegPlane.PointAt(surfaceProduced1_P0).DistanceTo(edge.P0) < tol)
                                {
                                    drawingPoints.Add(edge.P0.Clone() as Point3D);
                                    // Adds the snap target that matches the drawingPoints entry
                                    // just added, keeping the two lists in step.
                                    planePoints.Add(edge.P0.ProjectTo(magnSegNormal));
                                }

                                if (originalRegPlane.PointAt(surface1_P1).DistanceTo(edge.P1) < tol ||
                                     originalRegPlane.PointAt(surfaceProduced1_P1).DistanceTo(edge.P1) < tol)
                                {
                                    drawingPoints.Add(edge.P1.Clone() as Point3D);
                                    planePoints.Add(edge.P1.ProjectTo(magnSegNormal));
                                }

                            }

                            //if edge is parallel to original surface edge it isn't magnetized
                            projectedPoint1 = movingLongPlane.Project(edge.P0);
                            // The same tests repeat against the shifted planes whatever the first
                            // pass found, so an endpoint meeting both can be added twice.
                            projectedPoint2 = movingLongPlane.Project(edge.P1);

                            if ((movingLongPlane.PointAt(projectedPoint1)).DistanceTo(edge.P0) > tol &&
                                 (movingLongPlane.PointAt(projectedPoint2)).DistanceTo(edge.P1) > tol)
                            {
                                Point2D surface2_P0 = movingRegPlane.Project(edge.P0);
                                Point2D surfaceProduced2_P0 = movingRegPlane.Project(edge.P0 + obj.DepthDirection);
                                Point2D surface2_P1 = movingRegPlane.Project(edge.P1);
                                Point2D surfaceProduced2_P1 = movingRegPlane.Project(edge.P1 + obj.DepthDirection);

                                if (movingRegPlane.PointAt(surface2_P0).DistanceTo(edge.P0) < tol ||
                                     movingRegPlane.PointAt(surfaceProduced2_P0).DistanceTo(edge.P0) < tol)
                                {
                                    drawingPoints.Add(edge.P0.Clone() as Point3D);
                                    planePoints.Add(edge.P0.ProjectTo(magnSegNormal));
                                }

                                if (movingRegPlane.PointAt(surface2_P1).DistanceTo(edge.P1) < tol ||
                                     movingRegPlane.PointAt(surfaceProduced2_P1).DistanceTo(edge.P1) < tol)
                                {
                                    drawingPoints.Add(edge.P1.Clone() as Point3D);
                                    planePoints.Add(edge.P1.ProjectTo(magnSegNormal));
                                }

                            }
                        }


                    }
                }               
            }
            else if (singleViewportLayout.EditMode != null && pOrigin != null)
            {
                // Edit mode projects accepted endpoints orthogonally into this plane, which passes
                // through pOrigin with the reference DepthDirection as its normal.
                Plane planeProfile = new Plane(pOrigin, refObject.DepthDirection);

                foreach (ProcSurfaceObject obj in ProcSurfaceObjectList.ProcSurfObj)
                {
                    // Only the reference object is excluded here; parent blocks and folding
                    // objects take part, and there is no parallel-edge test.
                    if (!obj.ObjectName.Equals(sRefObjectName))
                    {
                        foreach (CustomEdge edge in obj.ExtContourAdapt.Edges)
                        {     
                            Point2D surface1_P0 = originalRegPlane.Project(edge.P0);
                            Point2D surfaceProduced1_P0 = originalRegPlane.Project(edge.P0 + obj.DepthDirection);
                            Point2D surface1_P1 = originalRegPlane.Project(edge.P1);
                            Point2D surfaceProduced1_P1 = originalRegPlane.Project(edge.P1 + obj.DepthDirection);

                            if (originalRegPlane.PointAt(surface1_P0).DistanceTo(edge.P0) < tol ||
                                 originalRegPlane.PointAt(surfaceProduced1_P0).DistanceTo(edge.P0) < tol)
                            {
                                drawingPoints.Add(edge.P0.Clone() as Point3D);
                                Point2D projectedPoint = planeProfile.Project(edge.P0);
                                planePoints.Add(planeProfile.PointAt(projectedPoint));
                            }
                            if (originalRegPlane.PointAt(surface1_P1).DistanceTo(edge.P1) < tol ||
                                 originalRegPlane.PointAt(surfaceProduced1_P1).DistanceTo(edge.P1) < tol)
                            {
                                drawingPoints.Add(edge.P1.Clone() as Point3D);
                                Point2D projectedPoint = planeProfile.Project(edge.P1);
                                planePoints.Add(planeProfile.PointAt(projectedPoint));
                            }


                            // Tested against the shifted plane after the original one, so one
                            // endpoint can yield two entries.
                            Point2D surface2_P0 = movingRegPlane.Project(edge.P0);
                            Point2D surfaceProduced2_P0 = movingRegPlane.Project(edge.P0 + obj.DepthDirection);
                            Point2D surface2_P1 = movingRegPlane.Project(edge.P1);
                            Point2D surfaceProduced2_P1 = movingRegPlane.Project(edge.P1 + obj.DepthDirection);

                            if (movingRegPlane.PointAt(surface2_P0).DistanceTo(edge.P0) < tol ||
                                 movingRegPlane.PointAt(surfaceProduced2_P0).DistanceTo(edge.P0) < tol)
                            {
                                drawingPoints.Add(edge.P0);
                                Point2D projectedPoint = planeProfile.Project(edge.P0);
                                planePoints.Add(planeProfile.PointAt(projectedPoint));
                            }
                            if (movingRegPlane.PointAt(surface2_P1).DistanceTo(edge.P1) < tol ||
                                 movingRegPlane.PointAt(surfaceProduced2_P1).DistanceTo(edge.P1) < tol)
                            {
                                drawingPoints.Add(edge.P1);
                                Point2D projectedPoint = planeProfile.Project(edge.P1);
                                planePoints.Add(planeProfile.PointAt(projectedPoint));
                            }

                        }
                    }
                }
            }
            else
            {
                return;
            }

            // Shows every collected point in yellow; no marker is highlighted until
            // IsInMagneticArea finds a match.
            Draw(null);
        }

        /// <summary>
        /// IsInMagneticArea
        /// </summary>
        /// <param name="projected"></param>
        /// <param name="newPlane"></param>
        /// <returns></returns>
        public bool IsInMagneticArea(ref Point3D projected, Plane newPlane)
        {
            // Picks the plane point nearest to newPlane, counting only those closer than one grid
            // step; with gridStep 10 and distances 12, 4 and 7 it picks the point at 4.
            int gridStep = UserMode.GetGridStep();

            // Start value for the running minimum; any point within a grid step below 10000 also
            // beats it.
            double d0 = 10000;
            Point3D plProjected = null;

            foreach (Point3D point in planePoints)
            {
                double distance = newPlane.DistanceTo(point);
                if (distance < gridStep && distance < d0)
                {
                    plProjected = point;
                    d0 = distance;
                }
            }

            if (plProjected != null)
            {
                // The caller's point is replaced by a copy of the target, then the markers are
                // redrawn with the matching one in red.
                projected = plProjected.Clone() as Point3D;
                Draw(projected);
                return true;
            }

            // Nothing within reach: all markers are redrawn in yellow and the caller's point is
            // left unchanged.
            Draw(null);
            return false;
        }
       
        /// <summary>
        /// IsInMagneticArea
        /// </summary>
        /// <param name="projected"></param>
        /// <returns></returns>
        public bool IsInMagneticArea(ref Point3D projected)
        {
            // Unlike the plane overload, this one measures distance from the caller's point
            // itself.
            double toll = UserMode._dTolerance;
            int gridStep = UserMode.GetGridStep();            

            double d0 = 10000;
            Point3D plProjected = null;
            double distance;
            // Same cube size as in Draw, so half of it is a marker's half-width.
            double distanceFromPoint = 5;

            foreach (Point3D point in planePoints)
            {
                distance = point.DistanceTo(projected);
                // Accepts a point within half a cube plus toll, or one whose distance rounds down
                // to zero grid steps. With gridStep 10 and toll 0.01, a distance of 7.8 gives
                // (int)7.8 / 10 * 10 = 0, below 2.51, so it is accepted; 13 gives 10 and is
                // rejected.
                if(distance < distanceFromPoint/2 + toll || (int)distance/gridStep * gridStep < distanceFromPoint/2 + toll)
                {
                    // Among the accepted points, the nearest one wins.
                    if (distance < d0)
                    {
                        plProjected = point;
                        d0 = distance;
                    }
                }
            }           

            if (plProjected != null)
            {
               projected = plProjected.Clone() as Point3D;
                Draw(projected);
                return true;
            }

            Draw(null);
            return false;
        }

        /// <summary>
        /// Creazione e cancellazione dei punti da disegnare
        /// </summary>
        /// <param name="pointPlaneSelected"></param>
        private void Draw(Point3D pointPlaneSelected)
        {
            int gridStep = UserMode.GetGridStep();

            // The layer is removed and added afresh on every call before the new cubes are placed
            // on it.
            if (singleViewportLayout.Layers.Contains("magnetic_layer"))
            {
                singleViewportLayout.Layers.Remove("magnetic_layer");
            }
            singleViewportLayout.Layers.Add("magnetic_layer");

            // Edge length of each marker cube.
            double distanceFromPoint = 5;

            if (pointPlaneSelected != null)
            {
                for (int i = 0; i < drawingPoints.Count(); i++)
                {
                    Mesh box = Mesh.CreateBox(distanceFromPoint, distanceFromPoint, distanceFromPoint);
                    // The translation moves the point (2.5, 2.5, 2.5), half the cube size on each
                    // axis, onto the marker position.
                    box.Translate(new Vector3D(new Point3D(distanceFromPoint / 2, distanceFromPoint / 2, distanceFromPoint / 2), drawingPoints[i]));
                    // Red marks the candidate whose plane point equals the selected one, which
                    // relies on index i matching in both lists. The selected point is a clone, so
                    // the match depends on Point3D.Equals comparing coordinates.
                    if (planePoints[i].Equals(pointPlaneSelected))
                    {
                        ((DesignViewport)UnfoldFileFormat.ProcSurfaceObjectList.SingleViewportLayout).Entities.Add(box, "magnetic_layer", Color.FromArgb(128, 255, 0, 0));
                    }
                    else
                    {
                        ((DesignViewport)UnfoldFileFormat.ProcSurfaceObjectList.SingleViewportLayout).Entities.Add(box, "magnetic_layer", Color.FromArgb(128, 255, 255, 0));
                    }
                }
            }
            else
            {
                // No selection, so every marker is drawn in translucent yellow.
                foreach (Point3D point in drawingPoints)
                {
                    Mesh box = Mesh.CreateBox(distanceFromPoint, distanceFromPoint, distanceFromPoint);
                    box.Translate(new Vector3D(new Point3D(distanceFromPoint / 2, distanceFromPoint / 2, distanceFromPoint / 2), point));
                    ((DesignViewport)UnfoldFileFormat.ProcSurfaceObjectList.SingleViewportLayout).Entities.Add(box, "magnetic_layer", Color.FromArgb(128, 255, 255, 0));
                }
            }
            // Repaints so the rebuilt markers appear.
            singleViewportLayout.Invalidate();
        }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            // Removes only the layer; drawingPoints and planePoints keep their contents for a
            // later Draw or snap test.
            if (singleViewportLayout.Layers.Contains("magnetic_layer"))
            {
                singleViewportLayout.Layers.Remove("magnetic_layer");
            }
            singleViewportLayout.Invalidate();
        }
    }
}
