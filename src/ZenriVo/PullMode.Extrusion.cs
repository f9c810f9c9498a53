/*
 * Works out where a fold starts, forwards selection and extrusion edits to ProcSurfaceObjectList
 * and the viewport layout, and places the angle and measure text boxes for the edge being pulled.
 * Most methods read the last selected edge from EdgeSelectionManager and the ordered
 * ProcSurfaceObjectList.ProcSurfObj list. Several of them change that edge's segment in place,
 * because nearestEdge3d is used without being cloned. SetExtrusionOffset1 and SetExtrusionOffset2
 * share the bound fields boundsStartPoint, boundsDirectionVector and bP0BoundSelected, and both
 * change the length of boundsDirectionVector. SaveAction records something only while bPulling is
 * set and a mouse or keyboard drag is active.
 */
using System.Collections.Generic;
using System.Linq;
using UnfoldFileFormat;
using UnfoldSettings;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using log4net;

namespace ZenriVo
{
    public partial class PullMode
    {
        /// <summary>
        /// Sets startDisplacement and dFoldingOffset from the last two surface objects. The bend
        /// values (angle, radius, thickness) come from the second-to-last object, and the edge and
        /// direction come from the last one. Any case that does not match leaves both fields as
        /// they were.
        /// </summary>
        public void UpdateFoldingOffset()
        {
            // A fold needs two objects, so with fewer than two there is nothing to measure. An
            // ArrowDirectionIndex of 1 also skips the whole update.
            if (EdgeSelectionManager.ArrowDirectionIndex == 1 || ProcSurfaceObjectList.ProcSurfObj.Count() < 2)
                return;
            int iLastIndex = ProcSurfaceObjectList.ProcSurfObj.Count() - 1;
            // pso0 describes the bend and pso1 is the flange added after it.
            ProcSurfaceObject pso0 = ProcSurfaceObjectList.ProcSurfObj[iLastIndex - 1];
            ProcSurfaceObject pso1 = ProcSurfaceObjectList.ProcSurfObj[iLastIndex];
            // Only dimension mode 1 with an end-face code below 14 is handled. Other settings keep
            // the previous offset.
            if (pso0.Cota_endFace0 == 1 && pso0.Cota_endFace1 < 14)
            {
                Segment3D seg;
                // Code 10 anchors the start at the raw edge midpoint and uses zero offset.
                if (pso0.Cota_endFace1 == 10)//ep mold minus plateau
                {
                    seg = new Segment3D(pso1.OrigEdgeP1, pso1.OrigEdgeP2);
                    this.startDisplacement = seg.MidPoint;
                    dFoldingOffset = 0.0;
                    return;
                }
                // The offset is measured against the last object's direction. lastDist starts as
                // that vector's length, so a code other than 8, 9, 11, 12 or 13 (for example 0 to
                // 7) keeps the full direction length as the offset.
                Vector3D dirVector = -1.0 * pso1.Direction;
                double lastDist = dirVector.Length;
                double dist = 0;
                double angle = pso0.Angle;
                double radius = pso0.Radius;
                double thickness = pso0.SheetThickness;
                Point3D edgeP0 = pso1.OrigEdgeP1.Clone() as Point3D;
                Point3D edgeP1 = pso1.OrigEdgeP2.Clone() as Point3D;
                Segment3D edge = new Segment3D(edgeP0, edgeP1);
                // Both branches of this angle test use the same formulas, so the result is the
                // same whichever side of 90 degrees the angle falls on.
                if (System.Math.Abs(angle) <= 90.0)
                {
                    if (pso0.Cota_endFace1 == 8)
                    {
                        // Only code 8 moves the edge by the last object's DepthDirection before
                        // its midpoint is taken.
                        edge = new Segment3D(edgeP0 + pso1.DepthDirection, edgeP1 + pso1.DepthDirection);
                        // Example: angle 90, radius 2, thickness 1 gives tan(45°) = 1, so lastDist
                        // = 3.
                        dist = System.Math.Abs(System.Math.Tan(angle / 2.0 * System.Math.PI / 180));
                        // A tangent near zero (angle near 0 or 360) would divide by almost
                        // nothing, so the offset is forced to 0 instead.
                        if (System.Math.Abs(dist) > 1e-10) lastDist = (radius + thickness) / dist;  //yangle
                        else lastDist = 0.0;
                    }
                    else if (pso0.Cota_endFace1 == 9) lastDist = radius + thickness;
                    else if (pso0.Cota_endFace1 == 11)
                    {
                        // Example: angle 60 and radius 2 give tan(30°) ≈ 0.577, so lastDist ≈
                        // 3.46. Thickness is not added here.
                        dist = System.Math.Abs(System.Math.Tan(angle / 2.0 * System.Math.PI / 180));
                        if (System.Math.Abs(dist) > 1e-10) lastDist = radius / dist;  //zangle
                        else lastDist = 0.0;
                    }
                    else if (pso0.Cota_endFace1 == 12)
                    {
                        // Example: angle 90, radius 2, thickness 1 gives 3 × cos(45°) ≈ 2.12. Near
                        // 180 degrees the cosine drops to about zero, and the guard sets 0.
                        dist = System.Math.Abs(System.Math.Cos(angle / 2.0 * System.Math.PI / 180));
                        if (System.Math.Abs(dist) > 1e-10) lastDist = (radius + thickness) * dist;  //rcan
                        else lastDist = 0.0;
                    }
                    else if (pso0.Cota_endFace1 == 13)
                    {
                        // Same as code 12 but with the radius alone. For example, angle 90 and
                        // radius 2 give about 1.41.
                        dist = System.Math.Abs(System.Math.Cos(angle / 2.0 * System.Math.PI / 180));
                        if (System.Math.Abs(dist) > 1e-10) lastDist = radius * dist;  //rness
                        else lastDist = 0.0;
                    }
                }
                else
                {
                    if (pso0.Cota_endFace1 == 8)
                    {
                        edge = new Segment3D(edgeP0 + pso1.DepthDirection, edgeP1 + pso1.DepthDirection);
                        dist = System.Math.Abs(System.Math.Tan(angle / 2.0 * System.Math.PI / 180));
                        if (System.Math.Abs(dist) > 1e-10) lastDist = (radius + thickness) / dist;  //yangle
                        else lastDist = 0.0;
                    }
                    else if (pso0.Cota_endFace1 == 9) lastDist = radius + thickness;
                    else if (pso0.Cota_endFace1 == 11)
                    {
                        dist = System.Math.Abs(System.Math.Tan(angle / 2.0 * System.Math.PI / 180));
                        if (System.Math.Abs(dist) > 1e-10) lastDist = radius / dist;  //zangle
                        else lastDist = 0.0;
                    }
                    else if (pso0.Cota_endFace1 == 12)
                    {
                        dist = System.Math.Abs(System.Math.Cos(angle / 2.0 * System.Math.PI / 180));
                        if (System.Math.Abs(dist) > 1e-10) lastDist = (radius + thickness) * dist;  //rcan
                        else lastDist = 0.0;
                    }
                    else if (pso0.Cota_endFace1 == 13)
                    {
                        dist = System.Math.Abs(System.Math.Cos(angle / 2.0 * System.Math.PI / 180));
                        if (System.Math.Abs(dist) > 1e-10) lastDist = radius * dist;  //rness
                        else lastDist = 0.0;
                    }
                }
                // Setting Length scales the reversed direction to the computed offset. The start
                // point is then the edge midpoint (shifted for code 8) moved back by lastDist.
                dirVector.Length = lastDist;
                this.startDisplacement = edge.MidPoint + dirVector;
                this.dFoldingOffset = lastDist;
            }
        }

        /// <summary>
        /// Pushes the first selected edge's endpoints and the layout's current extrusion value into
        /// the owning block, then records a move action.
        /// </summary>
        public void AlterSelection()
        {
            // The segment and block name come from the first selected edge, while the normal used
            // below comes from the last selected edge at ArrowDirectionIndex.
            SelectedEdge selEdge = EdgeSelectionManager.GetSelectedEdge(0);
            Segment3D nearestEdge3d = selEdge.nearestEdge3d;
            string sBlockName = selEdge.parentBlockName;
            //Check sélection
            if (sBlockName != null)
            {
                Vector3D selDir = ProcSurfaceObjectList.getProcSurfObjDirection(sBlockName);
                selDir.Length += singleViewportLayout.GetExtrusionValue();
                int iObjectIndex = ProcSurfaceObjectList.getProcSurfObjIndex(sBlockName);
                Vector3D vDir = (EdgeSelectionManager.GetLastSelectedEdge().normals[EdgeSelectionManager.ArrowDirectionIndex].Clone()) as Vector3D;
                //Sel ok
                ProcSurfaceObjectList.AlterObject(sBlockName, nearestEdge3d.P0, nearestEdge3d.P1, singleViewportLayout.GetExtrusionValue(), 0.0, 0, vDir);
                //Save action
                SaveAction(ActionType.EN_MOVE_OBJECT);
            }
            // The view is re-rendered even when the edge has no parent block and nothing was
            // changed.
            singleViewportLayout.RenderView();
        }

        /// <summary>
        /// Saves the original outer contour of the block that owns the first selected edge. Nothing
        /// is saved when that edge has no parent block name.
        /// </summary>
        public void SaveExtContourSelection()
        {
            string str1 = EdgeSelectionManager.GetSelectedEdge(0).parentBlockName;
            if (str1 != null)
            {
                ProcSurfaceObjectList.SaveExtContourOrig(str1);
            }
            singleViewportLayout.RenderView();
        }

        /// <summary>
        /// Returns true when either segment is null or any endpoint coordinate differs by 1e-6 or
        /// more. P0 is compared only with P0 and P1 with P1, so a segment and its reversed copy
        /// count as different.
        /// </summary>
        private bool Different(Segment2D seg1, Segment2D seg2)
        {
            if (seg1 == null || seg2 == null) return true;
            if (System.Math.Abs(seg1.P0.X - seg2.P0.X) >= 1e-6) return true;
            if (System.Math.Abs(seg1.P0.Y - seg2.P0.Y) >= 1e-6) return true;
            if (System.Math.Abs(seg1.P1.X - seg2.P1.X) >= 1e-6) return true;
            return System.Math.Abs(seg1.P1.Y - seg2.P1.Y) >= 1e-6;
        }

        /// <summary>
        /// Mouse and keyboard drag are exclusive. Setting the keyboard flag always clears the mouse
        /// flag, so passing false leaves neither drag active.
        /// </summary>
        public void SetDragKeyboard(bool value)
        {
            this.isDragMouse = false;
            this.isDragKeyboard = value;
        }

        /// <summary>
        /// Stores the extrusion value in the layout before the selection check, so the value is
        /// kept even when no edge is selected. It then zooms out if needed and redraws the
        /// measures.
        /// </summary>
        public void SetBoxExtrusion(double value)
        {
            singleViewportLayout.SetExtrusionValue(value);
            if (EdgeSelectionManager.NbEdgeSelected < 1) return;
            Segment3D nearestEdge3d = EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d.Clone() as Segment3D;
            Vector3D vDir = (EdgeSelectionManager.GetLastSelectedEdge().normals[EdgeSelectionManager.ArrowDirectionIndex].Clone()) as Vector3D;
            vDir.Length = value;
            #region "zoomFit"
            Point3D pLL = null, pUR = null;
            // Takes the bounding box of every entity in the layout and projects its two corners to
            // screen pixels.
            Environment.EvaluateBoundingBox(singleViewportLayout.Entities, ref pLL, ref pUR);
            try
            {
                Point2D pos1 = singleViewportLayout.WorldToScreen(pLL);
                Point2D pos2 = singleViewportLayout.WorldToScreen(pUR);
                // Zooms to fit only when the projected box is wider or taller than the viewport
                // and both spans stay under 1e5 pixels. Larger spans are left alone rather than
                // fitted.
                if (singleViewportLayout.Width < System.Math.Abs(pos1.X - pos2.X) || singleViewportLayout.Height < System.Math.Abs(pos1.Y - pos2.Y))
                {
                    if (System.Math.Abs(pos1.X - pos2.X) < 1e5 && System.Math.Abs(pos1.Y - pos2.Y) < 1e5)
                    {
                        singleViewportLayout.ZoomFit();
                        singleViewportLayout.Invalidate();
                    }
                }
            }
            catch
            {
            }

            #endregion
            DrawMeasures(value, true);
        }

        //returns the coord of the textBox2D 
        public Point3D SetExtrusionAngle(double value, int iControlWidth, int iControlHeight)
        {
            // Returns a zero point when no edge is selected or DrawArrows gives no anchor.
            // Otherwise returns a screen position for the angle text box in X and Y.
            Point3D textBoxAnglePos3D = new Point3D();
            singleViewportLayout.SetExtrusionAngle(value);
            if (EdgeSelectionManager.NbEdgeSelected < 1) return textBoxAnglePos3D;
            Segment3D nearestEdge3d = (EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d.Clone()) as Segment3D;
            // The angle is stored on the last selected edge so GetTextBoxExtrusionAngleCenter can
            // apply it again later.
            EdgeSelectionManager.GetLastSelectedEdge()._dAngle = value;
            Point3D textBoxAngleCenter = DrawArrows(false, true, -1);
            if (textBoxAngleCenter != null)
            {
                Point2D arrowPointScreen = singleViewportLayout.WorldToScreen(textBoxAngleCenter);
                // The camera position is projected onto the edge line. If it lands within a tenth
                // of the edge length from the midpoint, the box moves left by twice the control
                // width instead of half of it.
                Point3D p = singleViewportLayout.ActiveViewport.Camera.Location.ProjectTo(nearestEdge3d);
                if (p.DistanceTo(nearestEdge3d.MidPoint) < nearestEdge3d.Length / 10.0)
                {
                    textBoxAnglePos3D.X = arrowPointScreen.X - (iControlWidth * 2);
                    // Y is subtracted from the viewport height and shifted by half the control
                    // height using integer division. Example: height 600, arrow Y 200, control
                    // height 21 gives 600 - (200 + 10) = 390.
                    textBoxAnglePos3D.Y = singleViewportLayout.Height - (arrowPointScreen.Y + (iControlHeight / 2));
                }
                else
                {
                    textBoxAnglePos3D.X = arrowPointScreen.X - (iControlWidth / 2);
                    textBoxAnglePos3D.Y = singleViewportLayout.Height - (arrowPointScreen.Y + (iControlHeight / 2));
                }
            }
            return textBoxAnglePos3D;
        }

        //returns the coord of the textBox2D 
        public Point3D GetTextBoxExtrusionAngleCenter(int iControlWidth, int iControlHeight)
        {
            // Does the same placement as SetExtrusionAngle, but uses the angle already stored on
            // the last selected edge instead of setting a new one.
            Point3D textBoxAnglePos3D = new Point3D();
            if (EdgeSelectionManager.NbEdgeSelected < 1)
                return textBoxAnglePos3D;
            SelectedEdge selEdge = EdgeSelectionManager.GetLastSelectedEdge();
            singleViewportLayout.SetExtrusionAngle(selEdge._dAngle);
            Segment3D nearestEdge3d = (selEdge.nearestEdge3d.Clone()) as Segment3D;
            Point3D textBoxAngleCenter = DrawArrows(false, true, -1);
            if (textBoxAngleCenter != null)
            {
                Point2D arrowPointScreen = singleViewportLayout.WorldToScreen(textBoxAngleCenter);
                Point3D p = singleViewportLayout.ActiveViewport.Camera.Location.ProjectTo(nearestEdge3d);
                if (p.DistanceTo(nearestEdge3d.MidPoint) < nearestEdge3d.Length / 10.0)
                {
                    textBoxAnglePos3D.X = arrowPointScreen.X - (iControlWidth * 2);
                    textBoxAnglePos3D.Y = singleViewportLayout.Height - (arrowPointScreen.Y + (iControlHeight / 2));
                }
                else
                {
                    textBoxAnglePos3D.X = arrowPointScreen.X - (iControlWidth / 2);
                    textBoxAnglePos3D.Y = singleViewportLayout.Height - (arrowPointScreen.Y + (iControlHeight / 2));
                }
            }
            return textBoxAnglePos3D;
        }

        /// <summary>
        /// Moves the selected bound end of the last selected edge to value along
        /// boundsDirectionVector from boundsStartPoint. Returns 0 when the move is applied and -1
        /// when there is no selection or the point is rejected.
        /// </summary>
        public int SetExtrusionOffset1(double value, ref Point3D textBoxExtrusionOffsetCenter)
        {
            if (EdgeSelectionManager.NbEdgeSelected < 1) return -1;
            SelectedEdge selEdge = EdgeSelectionManager.GetLastSelectedEdge();
            Segment3D nearestEdge3d = selEdge.nearestEdge3d;
            double tol = UserMode._dTolerance;
            // This changes the shared direction vector's length even when the move is rejected
            // below.
            boundsDirectionVector.Length = value;
            Segment3D seg;
            // seg runs from the start point to the end that is not being dragged: P1 when the P0
            // bound is selected, otherwise P0.
            if (bP0BoundSelected) seg = new Segment3D(boundsStartPoint, nearestEdge3d.P1);
            else seg = new Segment3D(boundsStartPoint, nearestEdge3d.P0);
            Segment3D segCopy = (seg.Clone()) as Segment3D;
            segCopy.ExtendTo(boundsStartPoint + boundsDirectionVector);
            // The move is accepted only if extending a copy of that span to the candidate point
            // leaves both ends within UserMode._dTolerance of where they were.
            if (segCopy.P0.DistanceTo(seg.P0) < tol && segCopy.P1.DistanceTo(seg.P1) < tol)
            {
                // nearestEdge3d belongs to the selected edge itself, so this changes the selection
                // directly.
                if (bP0BoundSelected) nearestEdge3d.P0 = boundsStartPoint + boundsDirectionVector;
                else nearestEdge3d.P1 = boundsStartPoint + boundsDirectionVector;
                singleViewportLayout.SetExtrusionOffset1(value);
                // The second offset shows the edge's new total length after the move.
                singleViewportLayout.SetExtrusionOffset2(nearestEdge3d.Length);
                DrawArrows(true, false, -1);
                DrawEdgeBounds();
                DrawMeasures(2 * singleViewportLayout.getMeasureOffset());
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Treats value as the edge length to keep. The dragged end is placed value back from the
        /// fixed end along boundsDirectionVector, and the first offset is then worked out again
        /// from that result.
        /// </summary>
        public int SetExtrusionOffset2(double value, ref Point3D textBoxExtrusionOffsetCenter)
        {
            int iIndex = EdgeSelectionManager.NbEdgeSelected - 1;
            if (iIndex > -1)
            {
                Segment3D nearestEdge3d = EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d;
                double tol = UserMode._dTolerance;
                boundsDirectionVector.Length = value;
                Segment3D seg;
                if (bP0BoundSelected) seg = new Segment3D(boundsStartPoint, nearestEdge3d.P1);
                else seg = new Segment3D(boundsStartPoint, nearestEdge3d.P0);
                Segment3D segCopy = seg.Clone() as Segment3D;
                segCopy.ExtendTo(boundsStartPoint + boundsDirectionVector);
                // The acceptance test checks boundsStartPoint plus the vector, not the point that
                // is assigned below.
                if (segCopy.P0.DistanceTo(seg.P0) < tol && segCopy.P1.DistanceTo(seg.P1) < tol)
                {
                    if (bP0BoundSelected)
                    {
                        // Example: P1 at (10,0,0) with a direction (1,0,0) scaled to 4 puts P0 at
                        // (6,0,0). Offset1 becomes its distance to boundsP0.
                        nearestEdge3d.P0 = nearestEdge3d.P1 - boundsDirectionVector;
                        singleViewportLayout.SetExtrusionOffset1(nearestEdge3d.P0.DistanceTo(boundsP0));
                    }
                    else
                    {
                        nearestEdge3d.P1 = nearestEdge3d.P0 - boundsDirectionVector;
                        singleViewportLayout.SetExtrusionOffset1(nearestEdge3d.P1.DistanceTo(boundsP1));
                    }
                    singleViewportLayout.SetExtrusionOffset2(value);
                    DrawArrows(true, false, -1);
                    DrawEdgeBounds();
                    DrawMeasures(2 * singleViewportLayout.getMeasureOffset());
                    return 0;
                }
            }
            return -1;
        }

        /// <summary>
        /// Only forwards the radius to the layout. The selection and geometry are not touched.
        /// </summary>
        public void SetExtrusionRadius(double value)
        {
            singleViewportLayout.SetExtrusionRadius(value);
        }

        /// <summary>
        /// Adds the current block to the action list only while pulling with a mouse or keyboard
        /// drag. Calls made at any other time are dropped.
        /// </summary>
        public void SaveAction(ActionType type)
        {
            if (bPulling)
            {
                if (isDragMouse == true || isDragKeyboard == true)
                {
                    ProcSurfaceObjectList.AddObjectToActionsList(ProcSurfaceObjectList.CurrentBlock, type);
                }
            }
        }

        /// <summary>
        /// Flips each selected edge that has a created-object name and then undoes the last action.
        /// Edges without that name are skipped.
        /// </summary>
        public void InvertSelectedEdges()
        {
            for (int i = 0; i < EdgeSelectionManager.NbEdgeSelected; i++)
            {
                SelectedEdge selEdge = EdgeSelectionManager.GetSelectedEdge(i);
                if (selEdge._ObjectCreatedName != null)
                {
                    int index = ProcSurfaceObjectList.getProcSurfParentIndex(selEdge._ObjectCreatedName);
                    if (index > -1)
                    {
                        ProcSurfaceObject pso = ProcSurfaceObjectList.ProcSurfObj[index];
                        // For a folding object, the first normal is reversed and the edge ends are
                        // swapped using the parent's stored endpoints, with P2 becoming P0.
                        if (pso.FoldingObject)
                        {
                            selEdge.normals[0].Negate();
                            selEdge.nearestEdge3d.P0 = pso.parentEdgeSelectedP2.Clone() as Point3D;
                            selEdge.nearestEdge3d.P1 = pso.parentEdgeSelectedP1.Clone() as Point3D;
                            //Comparer la position des profils/profiles
                            int iIndex0 = ProcSurfaceObjectList.getProcSurfObjIndex(selEdge.parentBlockName);
                            if (iIndex0 > -1)
                            {
                                ProcSurfaceObject pso0 = ProcSurfaceObjectList.ProcSurfObj[iIndex0];
                                // Both planes use pso0's DepthDirection as their normal. When
                                // MathUtils.Intersection reports NoIntersection, the edge start is
                                // not on pso0's plane, and the depth shift is reversed.
                                Plane pl0 = new Plane(pso0.OrigEdgeP1, pso0.DepthDirection);
                                Plane pl1 = new Plane(selEdge.nearestEdge3d.P0, pso0.DepthDirection);
                                Segment3D segInt = null;
                                planeIntersectionType pit = MathUtils.Intersection(pl0, pl1, ref segInt);
                                Vector3D vTranslate = (pso0.DepthDirection.Clone()) as Vector3D;
                                if (pit.Equals(planeIntersectionType.NoIntersection))
                                {
                                    vTranslate.Negate();
                                }
                                selEdge.nearestEdge3d.P0 += vTranslate;
                                selEdge.nearestEdge3d.P1 += vTranslate;
                            }
                            // The angle becomes its supplement. For example, 30 becomes 150.
                            selEdge._dAngle = 180.0 - selEdge._dAngle;
                        }
                    }
                    else
                    {
                        // When no parent object is found, the edge is flipped here instead. If its
                        // plane is separate from pso0's plane, its ends are swapped and moved back
                        // by one DepthDirection.
                        selEdge.normals[0].Negate();
                        //Comparer la position des profils/profiles
                        int iIndex0 = ProcSurfaceObjectList.getProcSurfObjIndex(selEdge.parentBlockName);
                        if (iIndex0 > -1)
                        {
                            ProcSurfaceObject pso0 = ProcSurfaceObjectList.ProcSurfObj[iIndex0];
                            Plane pl0 = new Plane(pso0.OrigEdgeP1, pso0.DepthDirection);
                            Plane pl1 = new Plane(selEdge.nearestEdge3d.P0, pso0.DepthDirection);
                            Segment3D segInt = null;
                            planeIntersectionType pit = MathUtils.Intersection(pl0, pl1, ref segInt);
                            Vector3D vTranslate = (pso0.DepthDirection.Clone()) as Vector3D;
                            if (pit.Equals(planeIntersectionType.NoIntersection))
                            {
                                Point3D endPointTemp = selEdge.nearestEdge3d.P0.Clone() as Point3D;
                                selEdge.nearestEdge3d.P0 = selEdge.nearestEdge3d.P1 - vTranslate;
                                selEdge.nearestEdge3d.P1 = endPointTemp - vTranslate;
                            }
                        }
                        selEdge._dAngle = 180.0 - selEdge._dAngle;
                        // This return skips the remaining edges and the undo below.
                        return;
                    }
                }
            }
            //Undo
            if (Actions.Undo(true) > -1)
            {
                ProcSurfaceObjectList.RefreshGeometry(true);
            }
        }
        /*                      End of Actions                     */

        /*                     Getters                          */
        public bool IsDragPulling()
        {
            // Uses the same condition that SaveAction uses to decide whether an action is
            // recorded.
            return (bPulling && (isDragMouse || isDragKeyboard));
        }

        public bool IsDragMouse()
        {
            return isDragMouse;
        }

        public bool IsBoundsMoving()
        {
            return bBoundsMovingM;
        }

        public bool IsP0BoundSelected()
        {
            return bP0BoundSelected;
        }

        public Point3D GetBoundsP0()
        {
            return this.boundsP0;
        }

        public Point3D GetBoundsP1()
        {
            return this.boundsP1;
        }

        #region note
        /// <summary>
        /// Manages Z displacment : useful to ensure any change goes to the right place.
        /// Please note that pCurrent should be read only.
        /// </summary>
        /// <returns>A clone of the current point</returns>
        #endregion
        public Point3D GetCurrentPoint()
        {
            // Returns a copy so callers cannot move pCurrent through the result. Returns null when
            // no current point is set.
            if (this.pCurrent != null)
                return this.pCurrent.Clone() as Point3D;
            else
                return null;
        }
        /*                      End of Getters                       */

        public int EditObject(string sObjectToEdit, out Point3D textBoxAnglePos3D)
        {
            // enableAngle is always true in this method, so every path shown leaves the result at
            // 1.
            int iResult = 1; //All 2 dims and angle
            // The out point stays null when the object name is not found.
            textBoxAnglePos3D = null;
            int iIndex = ProcSurfaceObjectList.getProcSurfObjIndex(sObjectToEdit);
            if (iIndex > -1)
            {
                ProcSurfaceObject pso = ProcSurfaceObjectList.ProcSurfObj[iIndex];
                Vector3D dir;
                // The first object measures along its own DepthDirection. Later objects use the
                // previous object's DepthDirection, reversed when their edge start lies off the
                // previous object's plane.
                if (iIndex == 0)
                {
                    dir = (pso.DepthDirection.Clone()) as Vector3D;
                }
                else
                {
                    ProcSurfaceObject prevPso = ProcSurfaceObjectList.ProcSurfObj[iIndex - 1];
                    Plane pl1 = new Plane(pso.OrigEdgeP1, prevPso.DepthDirection);
                    Plane pl2 = new Plane(prevPso.OrigEdgeP1, prevPso.DepthDirection);
                    Segment3D segInt = null;
                    planeIntersectionType pit = MathUtils.Intersection(pl1, pl2, ref segInt);
                    dir = pit.Equals(planeIntersectionType.NoIntersection) ? -1.0 * prevPso.DepthDirection : (prevPso.DepthDirection.Clone()) as Vector3D;
                }
                Settings set = SettingsManager._settings;
                Segment3D segEdgeSel = new Segment3D(pso.OrigEdgeP1, pso.OrigEdgeP2);
                double dAngle = pso.Angle * System.Math.PI / 180.0;
                #region "Radius tester + edit angle"
                // The measure layer is cleared first so only the dimensions drawn below stay
                // visible.
                singleViewportLayout.ResetLayer("measure_layer");
                Vector3D yAxis = 1.0 * Vector3D.AxisY;
                Vector3D objLibDir = (UnfoldFileFormat.ProcSurfaceObjectList.ProcSurfObj[iIndex].Direction.Clone()) as Vector3D;
                yAxis.Normalize();
                objLibDir.Normalize();
                bool enableAngle = true;
                // With enableAngle true, this branch is taken only for dimension mode 1, end-face
                // code 9 and an angle of at least 90 degrees.
                if ((Vector3D.AreParallel(yAxis, objLibDir, UnfoldSettings.UserMode._dTolerance) && !enableAngle) || (set.iCota_endFace0 == 1 && set.iCota_endFace1 == 9 && pso.Angle >= 90.0))
                {
                    int imeasureType = enableAngle ? set.iCota_endFace1 : 8;
                    double dMeasureValue = GetDimValue(iIndex, imeasureType, dir);
                    // The signed value goes to the edit box, and the measure is drawn into
                    // ttEdit0.
                    singleViewportLayout.SetEdit(dMeasureValue, 0);
                    singleViewportLayout.SetExtrusionAngle(pso.Angle);
                    dMeasureValue = System.Math.Abs(dMeasureValue);
                    DrawSpecificMeasure(iIndex, imeasureType, dir, OverlayTextType.ttEdit0, false); 
                    iResult = enableAngle ? 1 : 3;
                }
                else if (set.iCota_endFace0 == 0)
                {
                    // Mode 0 edits two custom measures, taken from end-face codes 1 and 2. They
                    // are drawn into ttEdit0 and ttEdit1 and passed to SetEdit with their signs
                    // kept.
                    MeasureCustom mbt = MeasureChange.GetMeasureCustom(iIndex, set.iCota_endFace1);
                    MeasureCustom mt = MeasureChange.GetMeasureCustom(iIndex, set.iCota_endFace2);
                    double dMeasureValue0 = ComputeAndDrawSpecificMeasureBeta(iIndex, mbt, dir, OverlayTextType.ttEdit0, false);
                    double dMeasureValue1 = ComputeAndDrawSpecificMeasureBeta(iIndex, mt, dir, OverlayTextType.ttEdit1, false);
                    singleViewportLayout.SetEdit(dMeasureValue0, dMeasureValue1);
                    dMeasureValue0 = System.Math.Abs(dMeasureValue0);
                    dMeasureValue1 = System.Math.Abs(dMeasureValue1);
                }
                else
                {
                    double dMeasureValue0;
                    // Codes 8 and 11 use the custom-measure routine. All other codes use
                    // GetDimValue and DrawSpecificMeasure.
                    if (set.iCota_endFace1 == 8 || set.iCota_endFace1 == 11)
                    {
                        MeasureCustom mt = MeasureChange.GetMeasureCustom(iIndex, set.iCota_endFace1);
                        dMeasureValue0 = ComputeAndDrawSpecificMeasureBeta(iIndex, mt, dir, OverlayTextType.ttEdit0, false);
                    }
                    else
                    {
                        dMeasureValue0 = GetDimValue(iIndex, set.iCota_endFace1, dir);
                        DrawSpecificMeasure(iIndex, set.iCota_endFace1, dir, OverlayTextType.ttEdit0, false);
                    }
                    singleViewportLayout.SetEdit(dMeasureValue0, 0);
                    // When the first object is being edited and others follow it, the angle shown
                    // is taken from the second object.
                    singleViewportLayout.SetExtrusionAngle(iIndex == 0 && UnfoldFileFormat.ProcSurfaceObjectList.ProcSurfObj.Count > 1 ? UnfoldFileFormat.ProcSurfaceObjectList.ProcSurfObj[1].Angle : pso.Angle);
                    dMeasureValue0 = System.Math.Abs(dMeasureValue0);
                }
                // The angle text box sits at the edge midpoint, moved by the object's radius
                // opposite to dir.
                Vector3D vDir = -1.0 * dir;
                vDir.Length = pso.Radius;
                textBoxAnglePos3D = segEdgeSel.MidPoint + vDir;
                #endregion
            }
            return iResult;
        }
    }
}
