/*
 * Drives interactive drawing of an axis-aligned rectangle on the XY work plane and turns it into
 * an extruded surface object. The caller forwards mouse events. The first left click fixes corner
 * 0 at the last snapped mouse position, or InitAtOrigin fixes it at the origin. Each later
 * MouseMove moves the opposite corner 2 and derives corners 1 and 3 by projecting it onto the X
 * and Y lines through corner 0, and the second click hands the quad to FinishObject. SetBoxWidth
 * and SetBoxHeight let typed sizes replace mouse tracking. All methods share the corner arrays,
 * click count and finished flag, and Reset must run before another rectangle can start.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Point2D = devDept.Geometry.Point2D;

namespace ZenriVo
{
    public class CreateMode
    {
        /// <summary>
        /// Viewport used for every screen/plane conversion, layer and entity change; only the
        /// viewport constructor sets it, so the other methods need that constructor.
        /// </summary>
        private DesignViewport singleViewportLayout = null;

        /// <summary>
        /// Screen-space corners matching quad_creation_world by index, each with Z forced to 0
        /// after WorldToScreen.
        /// </summary>
        private Point3D[] quad_creation_screen = null; //4 points
        /// <summary>
        /// World corners: 0 is the first click, 2 is the corner that follows the mouse, 1 lies on
        /// the X line through 0 and 3 on the Y line through 0, so 0-1-2-3 walks the rectangle's
        /// outline.
        /// </summary>
        private Point3D[] quad_creation_world = null; //4 points

        /// <summary>
        /// Grid-snapped position of the latest click; FinishObject overwrites it with end.
        /// </summary>
        private Point3D start = null;
        /// <summary>
        /// Grid-snapped position of the finishing click, set only when the second click arrives
        /// while the mouse is being tracked.
        /// </summary>
        private Point3D end = null;
        private Point3D current = null;      // current mouse coordinate on the work plane

        /// <summary>
        /// 0 before the first corner is fixed and 1 afterwards; the second click finishes the
        /// object without raising it further, which is why FinishObject tests for exactly 1.
        /// </summary>
        private int click_nb;
        /// <summary>
        /// Once true, MouseDown, MouseMove and InitAtOrigin ignore input until Reset clears it.
        /// </summary>
        private bool object_finished = false;

        // Work plane
        private Plane plane;
        /// <summary>
        /// True while mouse moves drive corner 2; typed sizes from SetBoxWidth or SetBoxHeight turn
        /// it off so the mouse does not overwrite them.
        /// </summary>
        private bool bIsMoving = false;

        public CreateMode()
        {

        }
        public CreateMode(DesignViewport singleViewportLayout)
        {
            // The grid step is read from user settings here, so the grid matches the snapping
            // applied to every mouse position below.
            this.singleViewportLayout = singleViewportLayout;

            //Initialize grid step
            singleViewportLayout.ActiveViewport.Grids[0].Step = (System.Double)UnfoldSettings.UserMode.GetGridStep();

            quad_creation_screen = new Point3D[4];
            quad_creation_world = new Point3D[4];

            // Every mouse position is projected onto this XY plane, so all corners have the Z of
            // that plane.
            plane = Plane.XY;

            click_nb = 0;
            object_finished = false;
            bIsMoving = true;
        }

        public bool GetObjectFinished()
        {
            return this.object_finished;
        }
        public void SetObjectFinished(bool value)
        {
            this.object_finished = value;
        }
        public void Dispose()
        {
            ResetLayer("sphere_layer");
        }

        public Point3D[] GetQuadCreationScreen()
        {
            // Array.Clone gives a new array holding the same point objects: callers may replace
            // entries freely, but changing a point's coordinates changes this object's state.
            return this.quad_creation_screen.Clone() as Point3D[];
        }
        public Point3D[] GetQuadCreationWorld()
        {
            return this.quad_creation_world.Clone() as Point3D[];
        }
        public Point3D GetCurrentPoint()
        {
            // Fails if current is still null, so MouseMove or InitAtOrigin must have run first.
            return ((Point2D)this.current).Clone() as Point3D;
        }
        public int GetNbClick()
        {
            return this.click_nb;
        }
        public void SetObjectState(bool state)
        {
            this.object_finished = state;
        }
        public void Reset()
        {
            // Only the sphere layer is rebuilt here; the quad and measure layers are cleared by
            // FinishObject or redrawn by the next move.
            ResetLayer("sphere_layer");

            // New arrays rather than cleared ones, so arrays handed out earlier by the getters are
            // no longer updated; start and current survive the reset.
            quad_creation_screen = new Point3D[4];
            quad_creation_world = new Point3D[4];

            click_nb = 0;
            this.object_finished = false;
            bIsMoving = true;
            singleViewportLayout.Invalidate();
        }
        public void InitAtOrigin()
        {
            if (object_finished == true)
                return;

            // Acts only before the first corner is placed: start is zeroed in place and copied to
            // current, and with no click yet all four corners are set to that one origin point so
            // the next MouseMove can stretch the quad from there.
            if (click_nb < 2)
            {
                {
                    if (start == null)
                        start = new Point3D(0, 0, 0);

                    start.X = 0;
                    start.Y = 0;
                    start.Z = 0;
                    current = ((Point2D)start).Clone() as Point3D;

                    if (click_nb == 0)
                    {
                        quad_creation_world[0] = current;
                        quad_creation_screen[0] = singleViewportLayout.WorldToScreen(current);
                        quad_creation_screen[0].Z = 0;

                        quad_creation_world[2] = current;
                        quad_creation_screen[2] = singleViewportLayout.WorldToScreen(current);
                        quad_creation_screen[2].Z = 0;
                        // Corners 1 and 3 share the point object held by corners 0 and 2;
                        // MouseMove then replaces corner 2 and recomputation replaces 1 and 3 with
                        // new points.
                        quad_creation_world[1] = quad_creation_world[3] = current;

                        // Counts as the first click, so the next left click finishes the
                        // rectangle.
                        click_nb++;
                    }
                }
            }
        }
        /// <summary>
        /// Returns -1 when the object is already finished, 1 when this click completed the
        /// rectangle, and 0 for any other click, including non-left buttons.
        /// </summary>
        public int MouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (object_finished == true)
                    return -1;

                if (click_nb < 2)
                {
                    // start takes the snapped click position, yet the corners below come from
                    // current, the snapped position of the last MouseMove.
                    singleViewportLayout.ScreenToPlane(e.Location, plane, out start);

                    UnfoldFileFormat.CustomLib2D.SnapToGrid(ref this.start);

                    if (click_nb == 0)
                    {
                        quad_creation_world[0] = current;
                        quad_creation_screen[0] = singleViewportLayout.WorldToScreen(current);
                        quad_creation_screen[0].Z = 0;

                        quad_creation_world[2] = current;
                        quad_creation_screen[2] = singleViewportLayout.WorldToScreen(current);
                        quad_creation_screen[2].Z = 0;
                    }
                    else
                    {
                        // When a typed size has stopped tracking, the corners already hold that
                        // size and are kept; otherwise corner 2 jumps to the mouse and corners 1
                        // and 3 are projected again as in ComputeQuadCreationScreen.
                        if (bIsMoving == true)
                        {
                            quad_creation_world[2] = current;
                            quad_creation_screen[2] = singleViewportLayout.WorldToScreen(current);
                            quad_creation_screen[2].Z = 0;

                            var seg1 = new Segment3D(quad_creation_world[0], quad_creation_world[0] + Vector3D.AxisX);
                            quad_creation_world[1] = quad_creation_world[2].ProjectTo(seg1) as Point3D;
                            quad_creation_screen[1] = singleViewportLayout.WorldToScreen(quad_creation_world[1]);
                            quad_creation_screen[1].Z = 0;

                            var seg2 = new Segment3D(quad_creation_world[0], quad_creation_world[0] + Vector3D.AxisY);
                            quad_creation_world[3] = quad_creation_world[2].ProjectTo(seg2) as Point3D;
                            quad_creation_screen[3] = singleViewportLayout.WorldToScreen(quad_creation_world[3]);
                            quad_creation_screen[3].Z = 0;

                            singleViewportLayout.ScreenToPlane(e.Location, plane, out end);
                            UnfoldFileFormat.CustomLib2D.SnapToGrid(ref this.end);
                        }

                        // FinishObject's own result is not checked here; click_nb is still 1 at
                        // this point, so it builds the object.
                        FinishObject();
                        return 1;
                    }
                    click_nb++;
                }
            }
            return 0;
        }
        /// <summary>
        /// Builds the solid only when exactly one click is recorded, returning 1, otherwise -1; the
        /// three preview layers are rebuilt first either way.
        /// </summary>
        public int FinishObject()
        {
            ResetLayer("sphere_layer");
            ResetLayer("measure_layer");
            ResetLayer("quad_layer");

            if (click_nb == 1)
            {
                //Création du Quad et d'une extrusion dans le sens positif de Z

                var ExtrusionVector = ((Vector2D)Vector3D.AxisZ).Clone() as Vector3D;
                // The extrusion always points along +Z, with length Ep from the shared settings.
                ExtrusionVector.Length = UnfoldSettings.SettingsManager._settings.Ep;

                // Check if Quad is oriented correctly for extrusion
                Vector3D VectNextPoint = new Vector3D(quad_creation_world[0], quad_creation_world[1]);
                Vector3D VectLastPoint = new Vector3D(quad_creation_world[1], quad_creation_world[2]);
                Vector3D VectDirExtrusion = ((Vector2D)ExtrusionVector).Clone() as Vector3D;
                VectNextPoint.Normalize();
                VectLastPoint.Normalize();
                VectDirExtrusion.Normalize();
                
                //Evite de récupérer les anciennes données présente dans les listes pour les ajouter à la vue (surtout dans la console WindowConsolTrace).
                UnfoldFileFormat.ProcSurfaceObjectList.CleanDrawingAndRefreshList();

                // The quad is passed with its corners in counter-clockwise order seen from +Z.
                // Example: corner 0 (0,0), corner 2 (10,5) gives corner 1 (10,0); edges (1,0,0)
                // and (0,1,0) cross to +Z, so corners 0,1 and edge 1-2 are used. With corner 2 at
                // (-10,5), corner 1 is (-10,0), the cross is -Z, and the else branch swaps to
                // corner 1, corner 0 and edge 0-3 (0,5,0), which again turns counter-clockwise.
                if (devDept.Geometry.Vector3D.Cross(VectNextPoint, VectLastPoint).Equals(VectDirExtrusion))
                {
                    UnfoldFileFormat.ProcSurfaceObjectList.addProcSurfObj(ref quad_creation_world[0], ref quad_creation_world[1], new Vector3D(quad_creation_world[1], quad_creation_world[2]),
                                                                          ExtrusionVector, singleViewportLayout.GetExtrusionAngle(),
                                                                          1, null, false, -1, true);
                }
                else
                {
                    UnfoldFileFormat.ProcSurfaceObjectList.addProcSurfObj(ref quad_creation_world[1], ref quad_creation_world[0], new Vector3D(quad_creation_world[0], quad_creation_world[3]),
                                                                          ExtrusionVector, singleViewportLayout.GetExtrusionAngle(),
                                                                          1, null, false, -1, true);
                }
                                                       
                // Registers the new block as a creation action in the actions list.
                UnfoldFileFormat.ProcSurfaceObjectList.AddObjectToActionsList(UnfoldFileFormat.ProcSurfaceObjectList.CurrentBlock, UnfoldFileFormat.ActionType.ActNew);
                
                UnfoldFileFormat.ProcSurfaceObjectList.RefreshAndDrawObjects(false);

                // The finishing click becomes the start, the object is locked against further
                // input, and the scene is flagged as changed.
                start = this.end;
                object_finished = true;
                UnfoldFileFormat.ViewportManager.BSceneChanges = true;
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// Returns -1 while finished or while tracking is stopped, 1 when a corner is fixed and the
        /// quad was updated, and 0 before the first click. CurrentPosition, when given, receives
        /// the snapped coordinates in place.
        /// </summary>
        public int MouseMove(MouseEventArgs e, ref Point3D CurrentPosition)
        {
            if (object_finished == true)
                return -1;

            if (bIsMoving == false)
                return -1;

            singleViewportLayout.ScreenToPlane(e.Location, plane, out current);

            UnfoldFileFormat.CustomLib2D.SnapToGrid(ref this.current);

            if (CurrentPosition != null)
            {
                CurrentPosition.X = current.X;
                CurrentPosition.Y = current.Y;
                CurrentPosition.Z = current.Z;
            }

            if (GetNbClick() > 0)
            {
                // The snapped mouse point becomes the opposite corner; corners 1 and 3 and all
                // screen corners are derived from it next.
                quad_creation_world[2] = current;
                ComputeQuadCreationScreen();
                DrawSphere(current);

                if (quad_creation_world[0] != null &&
                    quad_creation_world[1] != null &&
                    quad_creation_world[2] != null &&
                    quad_creation_world[3] != null)
                {
                    // Box width is the length of edge 0-1 along X and box height the length of
                    // edge 0-3 along Y, both in world units.
                    var seg = new Segment3D(quad_creation_world[0], quad_creation_world[1]);
                    var seg2 = new Segment3D(quad_creation_world[0], quad_creation_world[3]);
                    singleViewportLayout.SetBoxWidth(seg.Length);
                    singleViewportLayout.SetBoxHeight(seg2.Length);

                    var pt1 = new Vector3D(quad_creation_screen[0], quad_creation_screen[3]);
                    pt1.Length /= 10.0;
                    pt1.Negate();
                    var pt2 = new Vector3D(quad_creation_screen[0], quad_creation_screen[1]);
                    pt2.Length /= 10.0;
                    pt2.Negate();

                    DrawQuadMeasures();
                }

                return 1;
            }

            if (GetNbClick() == 0)
            {
                DrawSphere(current);
            }
            return 0;
        }

        /// <summary>
        /// Recomputes without the zoom check, so it can be called from the zoom-fit path without
        /// recursing.
        /// </summary>
        public void ComputeQuadCreationScreen()
        {
            ComputeQuadCreationScreen(false);
        }

        /// <summary>
        /// Does nothing until corners 0 and 2 exist. Projecting corner 2 onto the X line through
        /// corner 0 gives corner 1 and onto the Y line gives corner 3; with 0 at (2,3) and 2 at
        /// (7,9), corner 1 is (7,3) and corner 3 is (2,9). The preview quad is then redrawn on its
        /// own layer.
        /// </summary>
        public void ComputeQuadCreationScreen(bool CheckFit)
        {
            if (quad_creation_world[0] != null && quad_creation_world[2] != null)
            {
                quad_creation_screen[0] = singleViewportLayout.WorldToScreen(quad_creation_world[0]);
                quad_creation_screen[0].Z = 0;
                quad_creation_screen[2] = singleViewportLayout.WorldToScreen(quad_creation_world[2]);
                quad_creation_screen[2].Z = 0;

                var seg1 = new Segment3D(quad_creation_world[0], quad_creation_world[0] + Vector3D.AxisX);
                quad_creation_world[1] = quad_creation_world[2].ProjectTo(seg1) as Point3D;
                quad_creation_screen[1] = singleViewportLayout.WorldToScreen(quad_creation_world[1]);
                quad_creation_screen[1].Z = 0;

                var seg2 = new Segment3D(quad_creation_world[0], quad_creation_world[0] + Vector3D.AxisY);
                quad_creation_world[3] = quad_creation_world[2].ProjectTo(seg2) as Point3D;
                quad_creation_screen[3] = singleViewportLayout.WorldToScreen(quad_creation_world[3]);
                quad_creation_screen[3].Z = 0;

                this.ResetLayer("quad_layer");
                var quadoutline = new Quad(((Point2D)this.quad_creation_world[0]).Clone() as Point3D,
                                            ((Point2D)this.quad_creation_world[1]).Clone() as Point3D,
                                            ((Point2D)this.quad_creation_world[2]).Clone() as Point3D,
                                            ((Point2D)this.quad_creation_world[3]).Clone() as Point3D);
                // Alpha 64 makes the preview quad mostly transparent.
                singleViewportLayout.Entities.Add(quadoutline, "quad_layer", System.Drawing.Color.FromArgb(64, System.Drawing.Color.Firebrick));

                if (CheckFit == true)
                {
                    //------- Adding zoom in drawing mode when drawing near the limit of the window -------
                    Point3D[] vMinMax = new Point3D[4];

                    // Bounding box of every entity in the viewport, not only the preview quad;
                    // vMinMax[2] and [3] add the other two corners of that box.
                    DesignViewport.EvaluateBoundingBox(singleViewportLayout.Entities, ref vMinMax[0], ref vMinMax[1]); //Get BBOX 
                    vMinMax[2] = new Point3D(0, 0, 0);
                    vMinMax[2].X = vMinMax[0].X;
                    vMinMax[2].Y = vMinMax[1].Y;

                    vMinMax[3] = new Point3D(0, 0, 0);
                    vMinMax[3].X = vMinMax[1].X;
                    vMinMax[3].Y = vMinMax[0].Y;

                    try
                    {
                        // The screen extents start at (0,0), so the measured span always reaches
                        // back to the screen origin.
                        Point2D yMinPtBBOX = new Point2D();
                        Point2D yMaxPtBBOX = new Point2D();
                        foreach (Point3D aPt in vMinMax)
                        {
                            Point2D aPoint = singleViewportLayout.WorldToScreen(aPt);
                            if (aPoint.X < yMinPtBBOX.X)
                                yMinPtBBOX.X = aPoint.X;
                            if (aPoint.Y < yMinPtBBOX.Y)
                                yMinPtBBOX.Y = aPoint.Y;

                            if (aPoint.X > yMaxPtBBOX.X)
                                yMaxPtBBOX.X = aPoint.X;
                            if (aPoint.Y > yMaxPtBBOX.Y)
                                yMaxPtBBOX.Y = aPoint.Y;
                        }

                        // Zooms to fit when the projected span exceeds the viewport width or
                        // height; spans of 100000 pixels or more are left alone, and any exception
                        // from this check is swallowed.
                        if (singleViewportLayout.Width < Math.Abs(yMinPtBBOX.X - yMaxPtBBOX.X) ||
                            singleViewportLayout.Height < Math.Abs(yMinPtBBOX.Y - yMaxPtBBOX.Y))
                        {
                            if (Math.Abs(yMinPtBBOX.X - yMaxPtBBOX.X) < 100000 &&
                                Math.Abs(yMinPtBBOX.Y - yMaxPtBBOX.Y) < 100000)
                            {
                                singleViewportLayout.ZoomFit();
                                // After ZoomFit the world-to-screen mapping has changed, so the
                                // screen corners and preview are recomputed without another fit
                                // check.
                                ComputeQuadCreationScreen();
                            }
                        }
                    }
                    catch { }
                }

                singleViewportLayout.Invalidate();
            }
        }
        private void DrawQuadMeasures()
        {
            // Uses a copy of the corner array, so the measure code works on a snapshot of the
            // current corners.
            Point3D[] quad_creation_world = GetQuadCreationWorld();

            // remove previous measures
            ResetLayer("measure_layer");

            var pt1 = new Vector3D(quad_creation_world[0], quad_creation_world[3]);
            var pt2 = new Vector3D(quad_creation_world[0], quad_creation_world[1]);
            // Each dimension line is offset 12 world units away from the quad: the width measure
            // along the reverse of edge 0-3, the height measure along the reverse of edge 0-1.
            pt1.Length = 12.0;
            pt1.Negate();
            pt2.Length = 12.0;
            pt2.Negate();

            singleViewportLayout.DrawMeasure(quad_creation_world[0], quad_creation_world[1], pt1, false, OverlayTextType.ttCreationWidth);
            singleViewportLayout.DrawMeasure(quad_creation_world[0], quad_creation_world[3], pt2, false, OverlayTextType.ttCreationHeight);
        }

        public void StopMoving()
        {
            bIsMoving = false;
        }
        /// <summary>
        /// Resumes mouse tracking and redraws the measures and view at once, without waiting for
        /// the next move.
        /// </summary>
        public void StartMoving()
        {
            bIsMoving = true;
            DrawQuadMeasures();
            DrawSphere(current);
        }


        /// <summary>
        /// Keeps the direction of edge 0-1 (or +X when it has no length) and sets its length to
        /// value, then moves corner 2 by the old edge 1-2 so the height is kept. Example: corners
        /// (0,0), (10,0), (10,5) with value 4 become (0,0), (4,0), (4,5).
        /// </summary>
        public void SetBoxWidth(double value)
        {
            bIsMoving = false;

            var vect1 = new Vector3D(quad_creation_world[0], quad_creation_world[1]);
            if (vect1.IsZero)
                vect1 = new Vector3D(1, 0, 0);
            vect1.Length = value;
            var vect2 = new Vector3D(quad_creation_world[1], quad_creation_world[2]);
            quad_creation_world[1] = quad_creation_world[0] + vect1;
            quad_creation_world[2] = quad_creation_world[1] + vect2;

            // Passing true lets the viewport zoom out when the typed size no longer fits; corners
            // 1 and 3 are also derived again from the new corner 2.
            ComputeQuadCreationScreen(true);

            var pt1 = new Vector3D(quad_creation_screen[0], quad_creation_screen[3]);
            pt1.Length /= 10.0;
            pt1.Negate();
            var pt2 = new Vector3D(quad_creation_screen[0], quad_creation_screen[1]);
            pt2.Length /= 10.0;
            pt2.Negate();

            ResetLayer("sphere_layer");

            DrawQuadMeasures();
        }
        /// <summary>
        /// Same as SetBoxWidth for the side: edge 0-1 is kept, and edge 1-2 keeps its direction (or
        /// +Y when it has no length) with its length set to value. Example: corners (0,0), (10,0),
        /// (10,5) with value 8 move corner 2 to (10,8).
        /// </summary>
        public void SetBoxHeight(double value)
        {
            bIsMoving = false;

            var vect1 = new Vector3D(quad_creation_world[0], quad_creation_world[1]);
            var vect2 = new Vector3D(quad_creation_world[1], quad_creation_world[2]);
            if (vect2.IsZero)
                vect2 = new Vector3D(0, 1, 0);
            vect2.Length = value;
            quad_creation_world[1] = quad_creation_world[0] + vect1;
            quad_creation_world[2] = quad_creation_world[1] + vect2;

            ComputeQuadCreationScreen(true);

            var pt1 = new Vector3D(quad_creation_screen[0], quad_creation_screen[3]);
            pt1.Length /= 10.0;
            pt1.Negate();
            var pt2 = new Vector3D(quad_creation_screen[0], quad_creation_screen[1]);
            pt2.Length /= 10.0;
            pt2.Negate();

            ResetLayer("sphere_layer");

            DrawQuadMeasures();
        }

        /// <summary>
        /// The center argument is not used; this only re-renders the viewport.
        /// </summary>
        private void DrawSphere(Point3D center)
        {
            singleViewportLayout.RenderView();
        }

        /// <summary>
        /// Removes the named layer when present and adds it again, returning the index Layers.Add
        /// gives back, so each caller starts from a fresh layer of that name.
        /// </summary>
        private int ResetLayer(String sLayerName)
        {
            if (singleViewportLayout.Layers.Contains(sLayerName))
                singleViewportLayout.Layers.Remove(sLayerName);
            return singleViewportLayout.Layers.Add(sLayerName);
        }
    }
}
