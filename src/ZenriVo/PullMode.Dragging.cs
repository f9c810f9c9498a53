/*
 * Drives the drag phase of pull mode on a selected edge: it picks an edge under the mouse, grabs
 * either its bounds or its extrusion arrows, moves them by mouse or keyboard in grid steps, and
 * draws the dimension overlays. HighlightSelectionFull finds the nearest straight screen edge with
 * FindClosestEdge and turns it into a SelectedEdge through CheckSelection, which pairs it with an
 * adjacent face of the same block. BoundSelected and ArrowSelected set the shared mode flags
 * (bBoundsMovingM, bPulling, isDragMouse, isDragKeyboard) and the starting points that
 * BoundsMoving and ArrowMoving read on each later move. Both moving methods round distances to
 * UserMode's grid step, write the result to the viewport's extrusion values and redraw through
 * DrawMeasures. The selecting and moving methods return a FunctionViewPointsType code as int, or
 * -1 (0 in ArrowMoving) when nothing was done, or CreateNewObject's result for a red arrow.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using static devDept.Eyeshot.Environment;
using devDept.Geometry;
using System;
using System.Linq;
using UnfoldFileFormat;
using UnfoldSettings;
using System.Windows.Forms;

namespace ZenriVo
{
    public partial class PullMode
    {
        /// <summary>
        /// Redraws the dimension on measure_layer for whichever interaction is active. In the pull
        /// case MeasureLength is the length of the drawn dimension, and callers pass the new
        /// extrusion value. In the bounds case it is the sideways offset of the dimensions, and
        /// callers pass twice the viewport's measure offset.
        /// </summary>
        private void DrawMeasures(double MeasureLength, bool forceDragPullCase = false)
        {
            if (IsDragPulling())
            {
                Segment3D edgeItem = EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d.Clone() as Segment3D;

                singleViewportLayout.ResetLayer("measure_layer");

                // The dimension runs along the normal the active arrow points along. If that
                // normal is missing, the method returns after the layer was already cleared, so no
                // dimension is shown.
                Vector3D depthOffset;
                if (EdgeSelectionManager.GetLastSelectedEdge().normals[EdgeSelectionManager.ArrowDirectionIndex] != null)
                    depthOffset = (EdgeSelectionManager.GetLastSelectedEdge().normals[EdgeSelectionManager.ArrowDirectionIndex]).Clone() as Vector3D;
                else
                    return;

                depthOffset.Length = MeasureLength;

                // The dimension is pushed sideways along the other face's normal. For arrow 0 with
                // a nonzero folding offset, it starts at startDisplacement instead of the edge
                // midpoint.
                Vector3D foldingOffset;
                Point3D startPoint = edgeItem.MidPoint;
                if (EdgeSelectionManager.ArrowDirectionIndex == 0)
                {
                    if (EdgeSelectionManager.GetLastSelectedEdge().normals[1] != null)
                        foldingOffset = (EdgeSelectionManager.GetLastSelectedEdge().normals[1]).Clone() as Vector3D;
                    else
                        return;
                    if (dFoldingOffset != 0.0)
                        startPoint = startDisplacement;
                }
                else
                {
                    if (EdgeSelectionManager.GetLastSelectedEdge().normals[0] != null)
                        foldingOffset = (EdgeSelectionManager.GetLastSelectedEdge().normals[0]).Clone() as Vector3D;
                    else
                        return;
                }
                foldingOffset.Length = 12;//12 mm per valore di default

                // The camera vector points from the eye to the target. When the sideways offset
                // points away from the viewer (positive dot), it is flipped toward the viewer and
                // lengthened by the Ep setting, so 12 becomes 12 + Ep.
                Vector3D cameraDir = new Vector3D(singleViewportLayout.ActiveViewport.Camera.Location, singleViewportLayout.ActiveViewport.Camera.Target);
                double dirDot = Vector3D.Dot(foldingOffset, cameraDir);
                if (dirDot > 0)//fondamentale per evitare problemi di misure aliasate durante zoom-in
                {
                    foldingOffset.Negate();
                    foldingOffset.Length += SettingsManager._settings.Ep;
                }

                singleViewportLayout.DrawMeasure(startPoint, startPoint + depthOffset, foldingOffset, false, OverlayTextType.ttExtrusionLevel);
            }
            else if (IsBoundsMoving())
            {
                // In the bounds case the bound points come from GetBoundsP0/P1, and the dimensions
                // are offset along normals[1] by MeasureLength. If normals[1] is missing, only the
                // layer reset happens.
                Point3D start = GetBoundsP0();
                Point3D end = GetBoundsP1();
                Segment3D edgeItem = EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d.Clone() as Segment3D;

                singleViewportLayout.ResetLayer("measure_layer");

                Vector3D normalDir;
                if (EdgeSelectionManager.GetLastSelectedEdge().normals[1] != null)
                    normalDir = (EdgeSelectionManager.GetLastSelectedEdge().normals[1]).Clone() as Vector3D;
                else
                    return;

                normalDir.Length = MeasureLength;

                // When either bound has moved off its edge end, the gap on the selected side is
                // dimensioned as offset 1. The remaining edge length is dimensioned as offset 2
                // whenever the edge has nonzero length.
                if (start.DistanceTo(edgeItem.P0) > 0 || end.DistanceTo(edgeItem.P1) > 0)
                {
                    if (IsP0BoundSelected())
                        singleViewportLayout.DrawMeasure(start, edgeItem.P0, normalDir, false, OverlayTextType.ttExtrusionOffset1);
                    else
                        singleViewportLayout.DrawMeasure(end, edgeItem.P1, normalDir, false, OverlayTextType.ttExtrusionOffset1);
                }

                if (edgeItem.P0.DistanceTo(edgeItem.P1) > 0)
                    singleViewportLayout.DrawMeasure(edgeItem.P0, edgeItem.P1, normalDir, false, OverlayTextType.ttExtrusionOffset2);
            }
        }

        /// <summary>
        /// Starts a bound drag. currentObject is the picked mesh for a mouse grab, or null for a
        /// keyboard start, where bRedSelected picks the P0 side. It sets boundsStartPoint to the
        /// grabbed bound and boundsEndPoint to the opposite one, plus boundsDirectionVector, which
        /// BoundsMoving later resizes. The mode flags are set before any check, so they stay set
        /// even when -1 is returned.
        /// </summary>
        private int BoundSelected(Mesh currentObject, bool bRedSelected)
        {
            int iReturnType = -1;

            bBoundsMovingM = true;
            isDragKeyboard = true;
            bPulling = false;

            if (EdgeSelectionManager.NbEdgeSelected > 0)
            {
                Segment3D edgeItem = EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d;

                if (currentObject != null)
                {
                    isDragMouse = true;
                    // The grabbed side is the edge end that lies inside the picked mesh, and the
                    // direction runs from that end toward the other. If neither end lies inside,
                    // the three bound fields keep their previous values.
                    if (currentObject.IsPointInside(edgeItem.P0))
                    {
                        boundsDirectionVector = new Vector3D(edgeItem.P0, edgeItem.P1);
                        boundsStartPoint = (boundsP0).Clone() as Point3D;
                        boundsEndPoint = (boundsP1).Clone() as Point3D;
                    }
                    else if (currentObject.IsPointInside(edgeItem.P1))
                    {
                        boundsDirectionVector = new Vector3D(edgeItem.P1, edgeItem.P0);
                        boundsStartPoint = (boundsP1).Clone() as Point3D;
                        boundsEndPoint = (boundsP0).Clone() as Point3D;
                    }

                    if (_selectedItem == null || _selectedItem.Item == null)
                        return -1;

                    Entity selectedItem = _selectedItem.Item as Entity;
                    if (selectedItem == null)
                        return -1;

                    // The bound that BoundsMoving will move is chosen by the colour of the entity
                    // under the cursor: red means P0, any other colour means P1.
                    if (selectedItem.Color == System.Drawing.Color.Red)
                        bP0BoundSelected = true;
                    else
                        bP0BoundSelected = false;
                }
                else
                {
                    isDragMouse = false;
                    double dTol = UserMode._dTolerance;
                    // For the keyboard, the direction runs from the bound to the edge's current
                    // end, so its length is the current offset. When the two coincide within
                    // tolerance, a vector 0.1 long toward the other bound is used, since a zero
                    // vector has no direction. Example: boundsP0 (0,0,0) and edge P0 (20,0,0) give
                    // a vector of length 20.
                    if (bRedSelected)
                    {
                        if (edgeItem.P0.DistanceTo(boundsP0) > dTol)
                            boundsDirectionVector = new Vector3D(boundsP0, edgeItem.P0);
                        else
                        {
                            boundsDirectionVector = new Vector3D(boundsP0, boundsP1);
                            boundsDirectionVector.Length = 0.1;
                        }

                        boundsStartPoint = (boundsP0).Clone() as Point3D;
                        boundsEndPoint = (boundsP1).Clone() as Point3D;
                        bP0BoundSelected = true;
                    }
                    else
                    {
                        if (edgeItem.P1.DistanceTo(boundsP1) > dTol)
                            boundsDirectionVector = new Vector3D(boundsP1, edgeItem.P1);
                        else
                        {
                            boundsDirectionVector = new Vector3D(boundsP1, boundsP0);
                            boundsDirectionVector.Length = 0.1;
                        }
                        boundsStartPoint = (boundsP1).Clone() as Point3D;
                        boundsEndPoint = (boundsP0).Clone() as Point3D;
                        bP0BoundSelected = false;
                    }
                }

                iReturnType = FunctionViewPointsType.pTypeSelected.ToInt();

            }

            return iReturnType;
        }


        /// <summary>
        /// Starts an arrow interaction. A blue arrow (or the keyboard with bRedArrow false) makes
        /// arrow 1 active, saves the outer contour selection, sets the current block and records a
        /// highlight action; that path returns -1. A red arrow hands over to CreateNewObject and
        /// returns its result. With a mouse event, an entity under the cursor is required, and
        /// nothing happens unless normals[0] is set.
        /// </summary>
        private int ArrowSelected(MouseEventArgs e, bool bRedArrow, bool bPreviewMode)
        {
            int iReturnType = -1;

            bPulling = true;
            isDragMouse = true;
            isDragKeyboard = true;
            bBoundsMovingM = false;

            if (e != null)
            {
                if (_selectedItem == null || _selectedItem.Item == null)
                    return -1;

                Entity selectedItem = _selectedItem.Item as Entity;
                if (selectedItem == null)
                    return -1;
                startDisplacement2D = new Point2D(e.X, e.Y);// where the arrow was pressed: in the first step's span the flange goes the mouse's way from it

                if ((EdgeSelectionManager.GetLastSelectedEdge()).normals[0] != null)
                {
                    if (selectedItem.Color == System.Drawing.Color.Blue)
                    {

                        EdgeSelectionManager.ArrowDirectionIndex = 1;

                        SaveExtContourSelection();

                        ProcSurfaceObjectList.CurrentBlock = EdgeSelectionManager.GetLastSelectedEdge().parentBlockName;

                        // With magnetic mode on, startDisplacement, the origin that ArrowMoving
                        // measures from, is set in place to the edge midpoint, and the magnetic
                        // points are recomputed around it. It must already exist, since its
                        // coordinates are assigned one by one. Without magnetic mode it keeps its
                        // earlier value.
                        if (singleViewportLayout.MagneticMode != null)
                        {
                            Segment3D currentSelectedEdge = EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d;

                            startDisplacement.X = (currentSelectedEdge.P0.X + currentSelectedEdge.P1.X) / 2;
                            startDisplacement.Y = (currentSelectedEdge.P0.Y + currentSelectedEdge.P1.Y) / 2;
                            startDisplacement.Z = (currentSelectedEdge.P0.Z + currentSelectedEdge.P1.Z) / 2;
                            startDisplacement2D = new Point2D(e.X, e.Y);

                            singleViewportLayout.MagneticMode.UpdatePoints(EdgeSelectionManager.GetLastSelectedEdge().parentBlockName, startDisplacement);
                        }

                        SaveAction(ActionType.HIGH_LIGHT_OBJECT);
                    }
                    else if (selectedItem.Color == System.Drawing.Color.Red)
                    {
                        iReturnType = CreateNewObject(bPreviewMode);
                    }
                }
            }
            else
            {
                // Without a mouse event the same two branches are chosen by bRedArrow, with no
                // colour check and no normals[0] check.
                if (bRedArrow)
                {
                    iReturnType = CreateNewObject(bPreviewMode);
                }
                else
                {
                    EdgeSelectionManager.ArrowDirectionIndex = 1;

                    SaveExtContourSelection();

                    ProcSurfaceObjectList.CurrentBlock = EdgeSelectionManager.GetLastSelectedEdge().parentBlockName;

                    if (singleViewportLayout.MagneticMode != null)
                    {
                        Segment3D currentSelectedEdge = EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d;

                        startDisplacement.X = (currentSelectedEdge.P0.X + currentSelectedEdge.P1.X) / 2;
                        startDisplacement.Y = (currentSelectedEdge.P0.Y + currentSelectedEdge.P1.Y) / 2;
                        startDisplacement.Z = (currentSelectedEdge.P0.Z + currentSelectedEdge.P1.Z) / 2;

                        singleViewportLayout.MagneticMode.UpdatePoints(EdgeSelectionManager.GetLastSelectedEdge().parentBlockName, startDisplacement);
                    }

                    SaveAction(ActionType.HIGH_LIGHT_OBJECT);
                }
            }

            return iReturnType;
        }
        /// <summary>
        /// Moves the grabbed bound in whole grid steps. isDragMouse decides whether pLocation
        /// (mouse) or deltaKeyboard (key step) is used. dBoundDistStart holds the requested
        /// distance of the bound from boundsStartPoint, and -1 marks a request to ignore.
        /// </summary>
        private int BoundsMoving(System.Drawing.Point pLocation, double deltaKeyboard)
        {
            int iReturnType = -1;

            int iGridStep = UserMode.GetGridStep();
            double dBoundDistStart = 0.0;

            Segment3D currentSelectedEdge = EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d;

            Point3D nearerBoundPoint = null;
            if (isDragMouse)
            {
                // The mouse is projected onto the plane through the bound span and normals[0]. If
                // no point results, the plane through the span and normals[1] is tried.
                Plane plane = new Plane(boundsStartPoint, boundsEndPoint, boundsEndPoint + EdgeSelectionManager.GetLastSelectedEdge().normals[0]);

                double dSnappingDelta = boundsStartPoint.DistanceTo(boundsEndPoint);
                pCurrent = null;
                singleViewportLayout.ScreenToPlane(pLocation, plane, out pCurrent);
                if (pCurrent == null)
                {
                    plane = new Plane(boundsStartPoint, boundsEndPoint, boundsEndPoint + EdgeSelectionManager.GetLastSelectedEdge().normals[1]);

                    singleViewportLayout.ScreenToPlane(pLocation, plane, out pCurrent);
                }

                if (pCurrent != null)
                {

                    // The hit is projected onto the span from boundsStartPoint to boundsEndPoint,
                    // and its distance from the start becomes the request. If it lies farther than
                    // the span's length from either end, it is past an end. Past the start, it
                    // snaps to the start with distance 0. Past the end, it is marked -1 and
                    // ignored.
                    nearerBoundPoint = pCurrent.ProjectTo(new Segment3D(boundsStartPoint, boundsEndPoint));

                    dBoundDistStart = new Vector3D(boundsStartPoint, nearerBoundPoint).Length;

                    if (boundsStartPoint.DistanceTo(nearerBoundPoint) > dSnappingDelta || boundsEndPoint.DistanceTo(nearerBoundPoint) > dSnappingDelta)
                    {
                        if (boundsStartPoint.DistanceTo(nearerBoundPoint) < boundsEndPoint.DistanceTo(nearerBoundPoint))
                        {
                            dBoundDistStart = 0.0;
                            nearerBoundPoint = (boundsStartPoint).Clone() as Point3D;
                        }
                        else
                            dBoundDistStart = -1.0;
                    }
                }
            }
            else if (boundsStartPoint != null)
            {
                // For the keyboard, the new distance is the absolute value of the current offset
                // plus the step; for example, offset 20 with step +5 gives 25. If the bound would
                // land on the opposite edge end within tolerance, the distance becomes the edge
                // length less one grid step.
                double newBoundVectorLength = Math.Abs(boundsDirectionVector.Length + deltaKeyboard);
                Vector3D newBoundDirectionVector = (boundsDirectionVector).Clone() as Vector3D;
                newBoundDirectionVector.Length = newBoundVectorLength;
                double tol = UserMode._dTolerance;
                dBoundDistStart = (boundsStartPoint + newBoundDirectionVector).DistanceTo(bP0BoundSelected ? currentSelectedEdge.P1 : currentSelectedEdge.P0) < tol ?
                    (bP0BoundSelected ? currentSelectedEdge.P0 : currentSelectedEdge.P1).DistanceTo(bP0BoundSelected ? currentSelectedEdge.P1 : currentSelectedEdge.P0) - iGridStep : newBoundVectorLength;
            }
            // The distance is rounded down to whole grid steps: 23.7 with a grid of 5 gives
            // (int)23.7 / 5 = 4, so the offset becomes 20. The shared boundsDirectionVector keeps
            // this length, so the next keyboard step starts from it. The selected edge end is
            // placed at the start plus that vector.
            if (dBoundDistStart >= iGridStep)
            {
                int iMultFactor = ((int)dBoundDistStart / iGridStep);
                boundsDirectionVector.Length = iMultFactor * iGridStep;

                if (bP0BoundSelected)
                    currentSelectedEdge.P0 = boundsStartPoint + boundsDirectionVector;
                else
                    currentSelectedEdge.P1 = boundsStartPoint + boundsDirectionVector;

                // Offset 1 is the bound's distance from its start and offset 2 is the edge length
                // left. After both are set, the arrows, bounds and measures are redrawn.
                singleViewportLayout.SetExtrusionOffset1(boundsDirectionVector.Length);
                singleViewportLayout.SetExtrusionOffset2(currentSelectedEdge.Length);

                DrawArrows(true, false, -1);
                DrawEdgeBounds();
                DrawMeasures(2 * singleViewportLayout.getMeasureOffset());

                iReturnType = FunctionViewPointsType.pTypeBoundMoving.ToInt();
            }
            else if (nearerBoundPoint != null && dBoundDistStart >= 0)
            {
                if (bP0BoundSelected)
                    currentSelectedEdge.P0 = boundsStartPoint;
                else
                    currentSelectedEdge.P1 = boundsStartPoint;

                singleViewportLayout.SetExtrusionOffset2(currentSelectedEdge.Length);

                DrawArrows(true, false, -1);
                DrawEdgeBounds();
                DrawMeasures(2 * singleViewportLayout.getMeasureOffset());

                iReturnType = FunctionViewPointsType.pTypeBoundMoving2D.ToInt();
            }

            return iReturnType;
        }

        /// <summary>
        /// Moves the active arrow, setting the extrusion value from a mouse event, or from the key
        /// step deltaK when e is null. pCurrent is found relative to startDisplacement, and its
        /// part along the edge is removed. What is left becomes a signed distance in grid steps, or
        /// an exact one inside a magnetic area. Returns 0 when nothing was applied.
        /// </summary>
        private int ArrowMoving(MouseEventArgs e, double deltaK)
        {
            int iReturnType = 0;

            double dTol = UserMode._dTolerance;
            int iGridStep = UserMode.GetGridStep();

            if (e != null)
            {
                System.Drawing.Point loc = e.Location;
                Point2D pos2D = new Point2D(loc.X, e.Location.Y);
                // Mouse moves shorter than one grid step, measured in pixels from the last handled
                // position, are dropped before any layer is touched.
                if (prev2DPosition != null && pos2D.DistanceTo(prev2DPosition) < iGridStep)//gestione per grandezza griglia
                    return iReturnType;
                prev2DPosition = new Point2D(e.Location.X, e.Location.Y);
            }

            // Both layers are cleared before the early exits below, so those exits leave arrows
            // and bounds empty until something redraws them.
            singleViewportLayout.ResetLayer("arrows_layer");
            singleViewportLayout.ResetLayer("bounds_layer");

            Vector3D normalDir;
            Plane plane;
            if (e != null)
            {
                _selectedItem = ObjectSelection.GetItemUnderMouseCursor(singleViewportLayout, e.Location, true);

                // For the mouse, the projection plane contains both the active normal and the
                // edge, so its normal is their cross product. That product is zero when the two
                // are parallel, and the move is then dropped.
                normalDir = Vector3D.Cross(EdgeSelectionManager.GetLastSelectedEdge().normals[EdgeSelectionManager.ArrowDirectionIndex], (Vector3D)EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d);
                if (normalDir.IsZero)
                    return iReturnType;

                if (SettingsManager._settings.iCota_endFace1 < 14)
                    UpdateFoldingOffset();

                plane = new Plane(startDisplacement, normalDir);

                singleViewportLayout.ScreenToPlane(e.Location, plane, out pCurrent);
            }
            else// questa si attiva con tastiera
            {
                // Arrow 0 takes the absolute value of the sum. Arrow 1 keeps a sign: a negative
                // sum flips the normal, and an exact 0 is avoided. From 5 with step -5, the value
                // stays 5, the normal flips and 5.1 is forced into the viewport. From -3 with step
                // +3, it becomes 3 along the normal. From 2 with step -5, it becomes 3 along the
                // flipped normal.
                normalDir = (EdgeSelectionManager.GetLastSelectedEdge().normals[EdgeSelectionManager.ArrowDirectionIndex]).Clone() as Vector3D;
                double dValue = singleViewportLayout.GetExtrusionValue();

                if (EdgeSelectionManager.ArrowDirectionIndex == 0)
                    normalDir.Length = Math.Abs(dValue + deltaK);
                else
                {
                    double dNewValue = dValue + deltaK;
                    if (dNewValue == 0.0)
                    {
                        if (dValue > 0.0)
                        {
                            dNewValue = dValue;
                            normalDir.Negate();
                            singleViewportLayout.ForceExtrusionValue(dNewValue + 0.1);
                        }
                        else
                            dNewValue = -1.0 * dValue;
                    }
                    else if (dNewValue < 0.0)
                        normalDir.Negate();
                    normalDir.Length = Math.Abs(dNewValue);
                }


                pCurrent = startDisplacement + normalDir;
            }

            if (pCurrent != null && startDisplacement != null && (EdgeSelectionManager.GetLastSelectedEdge().normals[EdgeSelectionManager.ArrowDirectionIndex]) != null)
            {
                // The other face's normal is required as well, since DrawMeasures draws nothing
                // without it.
                if ((EdgeSelectionManager.GetLastSelectedEdge()).normals[EdgeSelectionManager.ArrowDirectionIndex == 0 ? 1 : 0] != null)
                {
                    // Small 3D moves are skipped only once the point is at least two grid steps
                    // away from the start plane.
                    if (prev3DPosition != null && e != null && pCurrent.DistanceTo(prev3DPosition) < iGridStep && pCurrent.DistanceTo(new Plane(startDisplacement, EdgeSelectionManager.GetLastSelectedEdge().normals[EdgeSelectionManager.ArrowDirectionIndex])) >= 2 * iGridStep)// in the first step's span each move tests the way
                        return iReturnType;

                    // A line through startDisplacement, parallel to the edge and twice its length,
                    // is built. Keeping only the offset from the projection foot drops the
                    // component along the edge, so pCurrent ends up straight out from
                    // startDisplacement.
                    Vector3D segDirection = new Vector3D(EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d.P0, EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d.P1);
                    Segment3D seg = new Segment3D(startDisplacement - segDirection, startDisplacement + segDirection);

                    double alpha = seg.Project(pCurrent);

                    Point3D newPos = seg.PointAt(alpha);

                    Vector3D dir = new Vector3D(newPos, pCurrent);
                    pCurrent = startDisplacement + dir;

                    double newDist = 0.0;
                    bool bMagneticMove = false;
                    if (singleViewportLayout.MagneticMode != null)
                    {
                        // A magnetic area may move pCurrent by ref. In that case it is
                        // re-projected the same way, and its exact distance is used without grid
                        // rounding.
                        bool bIsInMagneticArea = singleViewportLayout.MagneticMode.IsInMagneticArea(ref pCurrent);
                        if (bIsInMagneticArea)
                        {
                            alpha = seg.Project(pCurrent);

                            newPos = seg.PointAt(alpha);

                            dir = new Vector3D(newPos, pCurrent);
                            pCurrent = startDisplacement + dir;

                            newDist = dir.Length;
                            bMagneticMove = true;
                        }
                    }

                    if (!bMagneticMove)
                    {
                        int factor = Math.Max(1, (int)dir.Length / iGridStep); // at least one grid step, as the keys: 0 made a flange of 0 mm
                        if (e != null && factor == 1 && startDisplacement2D != null)// and that step the way the mouse went from the arrow's press: near the start the mouse's side shows no way (pressed at the red arrow's foot it is under the outer sharp, high on the left edge's it is a step above)
                        {
                            singleViewportLayout.ScreenToPlane(new System.Drawing.Point((int)startDisplacement2D.X, (int)startDisplacement2D.Y), new Plane(startDisplacement, normalDir), out Point3D pPressed);
                            dir = (EdgeSelectionManager.GetLastSelectedEdge().normals[EdgeSelectionManager.ArrowDirectionIndex]).Clone() as Vector3D;
                            if (Vector3D.Dot(dir, new Vector3D(pPressed, pCurrent)) < 0.0)
                                dir.Negate();
                        }

                        // Example: a perpendicular move of 23 with a grid of 5 gives factor 4 and
                        // distance 20, while a move of 3 gives factor 1 and distance 5.
                        newDist = factor * iGridStep;
                    }

                    // The value is applied only when its length or its way differs from what the
                    // viewport and the active normal already hold.
                    if (newDist != singleViewportLayout.GetExtrusionValue() || !MathUtils.AreEqual(EdgeSelectionManager.GetLastSelectedEdge().normals[EdgeSelectionManager.ArrowDirectionIndex], dir, true))// a step the other way is the same length
                    {
                        Vector3D cameraDir = (EdgeSelectionManager.GetLastSelectedEdge().normals[EdgeSelectionManager.ArrowDirectionIndex]).Clone() as Vector3D;

                        // For arrow 1, a move against the normal is kept as a negative extrusion
                        // value. For arrow 0, the value stays positive, and a move against the
                        // normal inverts the folding instead, but only when the edge angle lies
                        // strictly between 0 and 180.
                        if (EdgeSelectionManager.ArrowDirectionIndex == 1)//S
                        {
                            if (!MathUtils.AreEqual(cameraDir, dir, true))
                                newDist = -1.0 * newDist;
                        }
                        else//A
                        {
                            double dAngle = EdgeSelectionManager.GetLastSelectedEdge()._dAngle;
                            if (dAngle > 0.0 && dAngle < 180.0 && !MathUtils.AreEqual(cameraDir, dir, true))//inverstion
                                this.InvertFoldingDirection();
                        }

                        singleViewportLayout.SetExtrusionValue(newDist);

                        DrawMeasures(newDist);

                        iReturnType = FunctionViewPointsType.pTypeMoving.ToInt();
                    }

                    // The last point is stored even when nothing was applied, so the small-move
                    // check above always compares with the latest point.
                    prev3DPosition = (pCurrent).Clone() as Point3D;
                }
            }

            return iReturnType;
        }

        /// <summary>
        /// Flips the selected edges, restarts from edge index 0 and rebuilds the meshes for the
        /// active arrow index.
        /// </summary>
        public void InvertFoldingDirection()
        {
            InvertSelectedEdges();
            EdgeSelectionManager.CurrentEdgeSelected = 0;
            addMultipleMesh(EdgeSelectionManager.ArrowDirectionIndex, false);
        }


        /// <summary>
        /// Hover picking: it finds the straight edge of the surface under the mouse that lies
        /// nearest on screen. If that edge borders another face of the same block, it is stored as
        /// EdgeSelectionManager.TmpSelectedEdge. When nothing qualifies, the previous
        /// TmpSelectedEdge is left as it was.
        /// </summary>
        private void HighlightSelectionFull(int mousePosX, int mousePosY)
        {
            System.Drawing.Point loc = new System.Drawing.Point(mousePosX, mousePosY);

            _selectedItem = ObjectSelection.GetItemUnderMouseCursor(singleViewportLayout, loc, false);

            if (_selectedItem != null && _selectedItem.Parents != null && _selectedItem.Parents.Count > 0)
            {
                string sCurrentObjectName = _selectedItem.Parents.First().BlockName;

                if (sCurrentObjectName != null) // solo se ho selezionato un blocco
                {
                    double minDist = Double.MaxValue;
                    Segment2D nearestEdge = new Segment2D();
                    Segment3D nearestEdge3d = new Segment3D();
                    // The mouse y is mirrored against the viewport height so it matches the screen
                    // points that WorldToScreen gives in FindClosestEdge.
                    Point2D mousePos = new Point2D(mousePosX, singleViewportLayout.Height - mousePosY);

                    Surface surf = _selectedItem.Item as Surface;
                    if (surf == null)
                        return;

                    surf.ExtractEdges();

                    // minDist starts at Double.MaxValue, so any edge whose nearest point falls
                    // inside its span can win.
                    if (FindClosestEdge(mousePos, surf, ref minDist, ref nearestEdge, ref nearestEdge3d))
                    {
                        SelectedEdge clickedSelectedProfile = CheckSelection(sCurrentObjectName, surf, nearestEdge3d);

                        if (clickedSelectedProfile != null)
                        {
                            EdgeSelectionManager.TmpSelectedEdge = clickedSelectedProfile;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a clicked surface edge into a SelectedEdge by finding an adjacent face in the same
        /// block. That face's normal must match the cross product of the clicked face's normal and
        /// the reversed edge, and it must have an edge running from P1 to P0. Returns null when the
        /// block is unknown to ProcSurfaceObjectList or to the viewport, or when no such face
        /// exists.
        /// </summary>
        private SelectedEdge CheckSelection(string sCurrentObjectName, Surface surf, Segment3D nearestEdge3d)
        {
            int idx = ProcSurfaceObjectList.getProcSurfObjIndex(sCurrentObjectName);
            if (idx < 0 || !singleViewportLayout.Blocks.Contains(sCurrentObjectName))
                return null;

            double dTol = UserMode._dTolerance;
            // Each face's normal is read at parameter (0,0), and normals are compared with
            // CustomLib3D.DistanceTo against the user tolerance.
            Vector3D testNormalRef = Vector3D.Cross(surf.Normal(0.0, 0.0), new Vector3D(nearestEdge3d.P1, nearestEdge3d.P0));
            testNormalRef.Normalize();

            Vector3D testND = (ProcSurfaceObjectList.ProcSurfObj[idx].DepthDirection).Clone() as Vector3D;
            testND.Normalize();

            foreach (Entity block in singleViewportLayout.Blocks[sCurrentObjectName].Entities)
            {
                if (block == surf)
                    continue;
                Surface s = block as Surface;

                if (s != null && CustomLib3D.DistanceTo(testNormalRef, s.Normal(0.0, 0.0)) < dTol)
                {
                    ICurve[] crvs = s.ExtractEdges();
                    foreach (ICurve crv in crvs)
                    {
                        if (crv.StartPoint.DistanceTo(nearestEdge3d.P1) < dTol &&
                            crv.EndPoint.DistanceTo(nearestEdge3d.P0) < dTol)
                        {

                            SelectedEdge newClickedSelectedProfile = new SelectedEdge();
                            newClickedSelectedProfile.parentBlockName = sCurrentObjectName;
                            newClickedSelectedProfile.mesh_depth_direction = ProcSurfaceObjectList.getProcSurfObjDepthDirection(sCurrentObjectName);
                            newClickedSelectedProfile.nearestEdge = null;
                            newClickedSelectedProfile._dAngle = singleViewportLayout.GetExtrusionAngle();

                            // When the neighbour's normal runs along the depth direction (either
                            // sign), it goes first and the edge keeps its orientation. Otherwise
                            // the clicked face's normal goes first and the edge is reversed.
                            // ArrowDirectionIndex later chooses between these two normals. The
                            // first match ends the search.
                            if (CustomLib3D.DistanceTo(s.Normal(0.0, 0.0), testND) < dTol | CustomLib3D.DistanceTo(s.Normal(0.0, 0.0), -1 * testND) < dTol)
                            {
                                newClickedSelectedProfile.nearestEdge3d = nearestEdge3d;
                                newClickedSelectedProfile.normals = new Vector3D[2] { s.Normal(0.0, 0.0), surf.Normal(0.0, 0.0) };
                            }
                            else
                            {
                                newClickedSelectedProfile.nearestEdge3d = new Segment3D(nearestEdge3d.P1, nearestEdge3d.P0);
                                newClickedSelectedProfile.normals = new Vector3D[2] { surf.Normal(0.0, 0.0), s.Normal(0.0, 0.0) };
                            }

                            singleViewportLayout.Invalidate();

                            return newClickedSelectedProfile;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Looks for the surface edge whose screen projection passes nearest the mouse. Only edges
        /// of type Line, or Curve when IsLine is true, are considered, and only when the foot of
        /// the perpendicular lies within the segment (alpha 0 to 1). minDist is both the bar to
        /// beat and the result, and the outputs are written only when the method returns true.
        /// Example: mouse (50,50) and screen segment (0,40)-(100,40) give alpha 0.5 and distance
        /// 10.
        /// </summary>
        private bool FindClosestEdge(Point2D mousePos, Surface surf, ref double minDist, ref Segment2D nearestEdge, ref Segment3D nearestEdge3d)
        {
            Segment2D tempNearestEdge = null;
            Segment3D tempNearestEdge3d = null;
            bool bestSnap = false;

            double snapTolerance = SettingsManager._settings.Ep;

            if (surf != null)
            {
                ICurve[] edges = surf.ExtractEdges();
                int visIndex = 0;

                foreach (ICurve edge in edges)
                {

                    // The type is checked by runtime type name, so only classes named exactly Line
                    // or Curve pass.
                    if (edge.GetType().Name == "Line" || edge.GetType().Name == "Curve")
                    {
                        if (edge.GetType().Name == "Curve")
                        {
                            Curve c = (edge) as Curve;
                            if (!c.IsLine)
                                continue;
                        }

                        Point3D start3D = edge.StartPoint;
                        Point3D end3D = edge.EndPoint;
                        Point2D start = singleViewportLayout.WorldToScreen(start3D);
                        Point2D end = singleViewportLayout.WorldToScreen(end3D);

                        Segment2D segment = new Segment2D(start, end);
                        double alpha = segment.ClosestPointTo(mousePos);
                        if (alpha >= 0.0 && alpha <= 1.0)
                        {
                            double distLine = Point2D.Distance(mousePos, segment.PointAt(alpha));
                            if (distLine < minDist)
                            {
                                minDist = distLine;
                                tempNearestEdge = segment;
                                tempNearestEdge3d = new Segment3D(start3D, end3D);
                            }
                        }
                    }
                    visIndex++;
                }

                if (tempNearestEdge3d != null && tempNearestEdge != null)
                {
                    nearestEdge = tempNearestEdge;
                    nearestEdge3d = tempNearestEdge3d;
                    bestSnap = true;
                }
            }

            return bestSnap;
        }
    }
}
