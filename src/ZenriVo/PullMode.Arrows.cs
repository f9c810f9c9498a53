/*
 * Draws the pull handles on the last selected sheet edge and turns the user's pick into surface
 * objects. DrawArrows places two zoom-invariant direction arrows and, if asked, a translucent
 * angle sector at the edge midpoint. addMultipleMesh recomputes each selected edge's two direction
 * vectors from its parent object's depth direction and the extrusion angle. It then calls
 * InitAdaptation to notch parents whose edges have different angles, and creates one object
 * (extrados) or two chained objects (intrados) per edge. extrudeMultipleSelection later resizes
 * the objects that addMultipleMesh recorded on each edge. The chosen arrow is shared through
 * EdgeSelectionManager.ArrowDirectionIndex, which is set from the picked arrow's color, so red
 * must stay index 0 and blue index 1.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Graphics;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using UnfoldFileFormat;
using UnfoldSettings;


namespace ZenriVo
{
  public partial class PullMode
  {
    /*
     * Draw the 2 arrows used to handle the direction
     * bDrawAngleSurf : Indicate if we want to draw a surface representing the the angle beetween the 2 arrows
     * iArrowIndexUnderCursor : Indicate which arrow ( Red or blue must be highlighted
     */
    private devDept.Geometry.Point3D DrawArrows(bool bEdgeBounds, bool bDrawAngleSurf, int iArrowIndexUnderCursor = -1)
    {
      // Nothing is drawn and null is returned when no edge is selected or pull mode is inactive; a
      // null result also means no angle sector was drawn.
      if (EdgeSelectionManager.NbEdgeSelected < 1 || (singleViewportLayout.PullMode == null))         
      {
        return null;
      }

      // Check if all normals are defined before going further
      SelectedEdge seTemp = EdgeSelectionManager.GetLastSelectedEdge();
      // segBound is the last selected edge; every arrow and the sector are anchored at its
      // midpoint.
      Segment3D segBound = null;
      if ( seTemp != null )
        segBound = seTemp.nearestEdge3d;
      // This is the edge's own normals array, not a copy, so replacing element 0 below also
      // changes the stored direction on the selected edge.
      Vector3D[] vecNormalsToCheck = seTemp.normals;
      // TOLPLIMIT scales the arrows: with the factors below the four size arguments become 2.88,
      // 36, 5.76 and 17.28, and 1.4 times that for the hovered arrow (for example 50.4 instead of
      // 36).
      double TOLPLIMIT = 72;
      double Tolerance = UserMode._dTolerance;
      if ((vecNormalsToCheck[0] != null) && (vecNormalsToCheck[1] != null))
      {
        // For any angle other than 90, the first direction is rebuilt as the second normal
        // reversed and rotated by the extrusion angle about the axis perpendicular to both
        // normals.
        if (singleViewportLayout.GetExtrusionAngle() != 90)  // Use an alternative vector
        {
          // Degrees to radians, e.g. 45 becomes about 0.785.
          double dExtrusionAngle = (singleViewportLayout.GetExtrusionAngle() * Math.PI / 180);
          // Cloned before Negate so the stored second normal keeps its direction.
          Vector3D vecTempNormal = vecNormalsToCheck[1].Clone() as Vector3D;
          vecTempNormal.Negate();
          Vector3D vecMidNormal = Vector3D.Cross(vecNormalsToCheck[0], vecNormalsToCheck[1]);
          Rotation rotateTemp = new Rotation(dExtrusionAngle, vecMidNormal);
          vecTempNormal.TransformBy(rotateTemp);
          vecNormalsToCheck[0] = vecTempNormal;
        }
        // Clearing the layer first leaves only the entities added by this call, since every call
        // adds new arrow meshes.
        singleViewportLayout.ResetLayer("arrows_layer");

        // Draw the 2 arrows
        double Coefficient;

        // the arrows are drawn at the middle between 2 bounds
        if(SettingsManager._settings.iCota_endFace0 == 1)
        {
          // The red arrow (direction index 0) is drawn only when the end face setting
          // iCota_endFace0 is 1, and grows by 1.4 when iArrowIndexUnderCursor is 0.
          Coefficient  = ( iArrowIndexUnderCursor == 0 ? TOLPLIMIT * 1.4 : TOLPLIMIT );
          Mesh mArrowA = Mesh.CreateArrow(segBound.MidPoint, vecNormalsToCheck[0],
            0.04 * Coefficient, 0.5 * Coefficient, 0.08 * Coefficient, 0.24 * Coefficient, 16, Mesh.natureType.RichSmooth, Mesh.edgeStyleType.None);

          ZoomInvariantMesh zoomMeshA = new ZoomInvariantMesh(mArrowA);
          zoomMeshA.vp = singleViewportLayout;
          zoomMeshA.SetObjectReference(segBound.MidPoint);
          // The color is what addMultipleMesh reads back to decide which arrow was picked: red
          // maps to index 0.
          singleViewportLayout.Entities.Add(zoomMeshA, "arrows_layer", System.Drawing.Color.Red);
        }

        // The blue arrow along the second normal is drawn whatever the setting, enlarged when
        // index 1 is under the cursor.
        Coefficient = (iArrowIndexUnderCursor == 1 ? TOLPLIMIT * 1.4: TOLPLIMIT);
        Mesh mArrowB = Mesh.CreateArrow(segBound.MidPoint, vecNormalsToCheck[1],
          0.04 * Coefficient, 0.5 * Coefficient, 0.08 * Coefficient, 0.24 * Coefficient, 16, Mesh.natureType.RichSmooth, Mesh.edgeStyleType.None);

        // draw the second Arrow
        ZoomInvariantMesh zoomMeshB = new ZoomInvariantMesh(mArrowB);
        zoomMeshB.vp = singleViewportLayout;
        zoomMeshB.SetObjectReference(segBound.MidPoint);
        // Blue maps to direction index 1 in addMultipleMesh.
        singleViewportLayout.Entities.Add(zoomMeshB, "arrows_layer", System.Drawing.Color.Blue);

        // Draw the surface representing the angle beetween the 2 arrows
        if (bDrawAngleSurf && SettingsManager._settings.iCota_endFace0 == 1 &&
          CustomLib3D.DistanceTo(vecNormalsToCheck[0], -1.0 * vecNormalsToCheck[1]) > Tolerance &&
          CustomLib3D.DistanceTo(vecNormalsToCheck[0], vecNormalsToCheck[1]) > Tolerance)
        {
          // The sector is built only when the two normals are neither equal nor opposite within
          // tolerance; otherwise the midpoint and both end points would lie on one line and define
          // no plane.
          Vector3D vectorA = vecNormalsToCheck[0].Clone() as Vector3D;
          // Both sector radii are half of TOLPLIMIT, 36 units.
          vectorA.Length = 0.5 * TOLPLIMIT;
          Point3D p1 = segBound.MidPoint + vectorA;

          Vector3D vectorB = vecNormalsToCheck[1].Clone() as Vector3D;
          // The second normal is reversed, so p2 lies opposite the blue arrow's tip.
          vectorB.Negate();
          vectorB.Length = 0.5 * TOLPLIMIT;
          Point3D p2 = segBound.MidPoint + vectorB;

          // The plane through the midpoint and both end points holds the sector.
          Plane planeAngle = new Plane(segBound.MidPoint, p1, p2);

          Line lineA = new Line(p1, segBound.MidPoint);
          Line lineB = new Line(segBound.MidPoint, p2);
          Arc arcTemp = new Arc(segBound.MidPoint, p2, p1);

          // The two radii and the arc are joined into one curve that bounds the planar sector.
          CompositeCurve ccAngle = CustomLib2D.CreateCompositeCurve(new List<ICurve> { lineA, lineB, arcTemp });
          PlanarSurface psAngle = CustomLib3D.CreatePlanarSurface(ccAngle, planeAngle);
          // Alpha 128 makes the green sector half transparent.
          System.Drawing.Color colorbkup = System.Drawing.Color.FromArgb(128, 0, 255, 0);
          psAngle.Selectable = false;

          // The overlay record puts the extrusion angle label at the arc's midpoint.
          OverlayTextPosition overlayTextPos = new OverlayTextPosition
          {
            TextType = OverlayTextType.ttExtrusionAngle,
            InsertionPoint = arcTemp.MidPoint.Clone() as Point3D,
            ForcedValue = ""
          };

          // The sector is tessellated with the user tolerance so it can be added to the viewport
          // as a mesh, like the arrows.
          ZoomInvariantMesh meshAngle = new ZoomInvariantMesh(psAngle.ConvertToMesh(UserMode._dTolerance, 0.0, Mesh.natureType.RichSmooth, false));
          meshAngle.vp = singleViewportLayout;
          meshAngle.SetObjectReference(segBound.MidPoint);
          // Attaching the overlay record through EntityData links the label position to this mesh.
          meshAngle.EntityData = SettingsManager._settings.iCota_endFace0 == 0 ? null : overlayTextPos;
          meshAngle.Selectable = false;
          singleViewportLayout.Entities.Add(meshAngle, "arrows_layer", colorbkup);
          singleViewportLayout.RenderView();
          
          // Only this path returns a point: the arc midpoint where the angle label sits.
          return arcTemp.MidPoint;
        }
        // Without a sector the view is still refreshed, and null is returned.
        singleViewportLayout.RenderView();
      }
      return null;
    }

    /*
     * Test function for drawing around each bound 
     */
    private void DrawEdgeBounds()
    {
      // Marks both ends of the last selected edge with a sphere of radius 9, red at P0 and blue at
      // P1, on a layer of its own.
      Segment3D segBounds = EdgeSelectionManager.GetLastSelectedEdge().nearestEdge3d;
      if (segBounds == null)
        return;

      singleViewportLayout.ResetLayer("bounds_layer");
      // Spheres are created at the origin, so translating by the origin-to-endpoint vector centres
      // each one on its endpoint.
      Mesh boundA = Mesh.CreateSphere(9, 16, 16, Mesh.natureType.RichSmooth);
      Mesh boundB = Mesh.CreateSphere(9, 16, 16, Mesh.natureType.RichSmooth);
      boundA.Translate(new Vector3D(new Point3D(0.0, 0.0, 0.0), segBounds.P0));
      boundB.Translate(new Vector3D(new Point3D(0.0, 0.0, 0.0), segBounds.P1));

      ZoomInvariantMesh zMeshA = new ZoomInvariantMesh(boundA);
      ZoomInvariantMesh zMeshB = new ZoomInvariantMesh(boundB);
      zMeshA.vp = singleViewportLayout;
      zMeshB.vp = singleViewportLayout;
      singleViewportLayout.Entities.Add(zMeshA, "bounds_layer", System.Drawing.Color.Red);
      singleViewportLayout.Entities.Add(zMeshB, "bounds_layer", System.Drawing.Color.Blue);
      singleViewportLayout.RenderView();
    }

    /*
     * The Extrude function for surfaces with the new folding mode
     */
    public Segment3D addMultipleMesh(int arrowEntityIndex, bool bPreviewMode, double dRadius = -1)
    {
      // bIntrados records which arrow was picked for the current edge: true for index 0 (red),
      // false for index 1 (blue).
      bool bIntrados = false;
      // Result: the segment from P1 to P2 of the last object created, or null when nothing was
      // made.
      Segment3D segRetRectangle = null;
      // Computing state is switched on here and switched off on both exit paths, including the
      // early return.
      UserMode.OnComputingChanges(true);
      SelectedEdge se = EdgeSelectionManager.GetLastSelectedEdge();
      if (arrowEntityIndex > -1 && se != null && 
        se.normals != null && se.normals[0] != null && se.normals[1] != null)
      {

        // The picked entity's color selects the direction; an index out of range or any other
        // color leaves ArrowDirectionIndex unchanged.
        if (singleViewportLayout.Entities.Count > arrowEntityIndex)
        {
          if (singleViewportLayout.Entities[arrowEntityIndex].Color == System.Drawing.Color.Blue)
          {
            EdgeSelectionManager.ArrowDirectionIndex = 1;
          }
          else if (singleViewportLayout.Entities[arrowEntityIndex].Color == System.Drawing.Color.Red)
          {
            EdgeSelectionManager.ArrowDirectionIndex = 0;
          }
        }

        // Clean Non Selected List Objects 
        ProcSurfaceObjectList.CleanDrawingAndRefreshList();


        double Tolerance = UserMode._dTolerance;
        double extrusionAngle = 0;
        if (EdgeSelectionManager.NbEdgeSelected > 0)
        {

          // Follow this designing process :
          // - Gather and check all variables
          // - Update angles and depth 

          dRadius = (dRadius == -1 ? SettingsManager._settings.dInteriorRadius : dRadius);
          // - Update angles and depth 
          for (int i = 0; i < EdgeSelectionManager.NbEdgeSelected; i++)
          {
            // update the angle value
            if (singleViewportLayout.ProfilMode != null)
            {
              // In profile mode the current extrusion angle is written into every selected edge;
              // otherwise each edge keeps its own stored angle.
              extrusionAngle = singleViewportLayout.GetExtrusionAngle();
              EdgeSelectionManager.GetSelectedEdge(i)._dAngle = extrusionAngle;
            }
            else
            {
              extrusionAngle = EdgeSelectionManager.GetSelectedEdge(i)._dAngle;
            }
           
            // Must update the depth if necessary
            int iproSurfIndex = ProcSurfaceObjectList.getProcSurfObjIndex(EdgeSelectionManager.GetSelectedEdge(i).parentBlockName);
            if ( iproSurfIndex < 0)
            {
              UserMode.OnComputingChanges(false);
              return null;
            }

            // The parent's depth direction is cloned so the flip and rotation below do not alter
            // the parent object.
            Vector3D vecDepthRef = ProcSurfaceObjectList.ProcSurfObj[iproSurfIndex].DepthDirection.Clone() as Vector3D;

            // Both planes use the depth direction as normal: one passes through the parent's
            // original edge point, the other through this edge's start.
            Plane planeOrigEdgeP1 = new Plane(ProcSurfaceObjectList.ProcSurfObj[iproSurfIndex].OrigEdgeP1,vecDepthRef);
            Plane planeSelectedEdge = new Plane(EdgeSelectionManager.GetSelectedEdge(i).nearestEdge3d.P0, vecDepthRef);
            Segment3D segintersection = null;

            planeIntersectionType interType = MathUtils.Intersection(planeOrigEdgeP1, planeSelectedEdge, ref segintersection);

            // When the intersection routine reports them as parallel, the depth reference is
            // reversed before use.
            if (interType.Equals(planeIntersectionType.Parallel))
            {
              vecDepthRef.Negate();
            }
            if (singleViewportLayout.ProfilMode == null) // in this mode we keep the vector position
            {
              if (EdgeSelectionManager.GetSelectedEdge(i).normals[0] != null && EdgeSelectionManager.GetSelectedEdge(i).normals[1] != null)
              {
                // The edge is oriented to run along the cross product of its two normals; if the
                // normalised directions differ by more than tolerance, P0 and P1 are swapped in
                // the stored edge.
                Vector3D vecDirSegment = new Vector3D(EdgeSelectionManager.GetSelectedEdge(i).nearestEdge3d.P0,
                  EdgeSelectionManager.GetSelectedEdge(i).nearestEdge3d.P1);
                vecDirSegment.Normalize();
                Vector3D vecDirNormales = Vector3D.Cross(EdgeSelectionManager.GetSelectedEdge(i).normals[0], EdgeSelectionManager.GetSelectedEdge(i).normals[1]);
                vecDirNormales.Normalize();

                if (CustomLib3D.DistanceTo(vecDirSegment, vecDirNormales) > Tolerance)
                {
                  // echanger les segments
                  Point3D temp = EdgeSelectionManager.GetSelectedEdge(i).nearestEdge3d.P0.Clone() as Point3D;
                  EdgeSelectionManager.GetSelectedEdge(i).nearestEdge3d.P0 = EdgeSelectionManager.GetSelectedEdge(i).nearestEdge3d.P1.Clone() as Point3D;
                  EdgeSelectionManager.GetSelectedEdge(i).nearestEdge3d.P1 = temp;
                }
              }
              

              // The first direction is perpendicular to both the edge and the depth reference;
              // unlike the profile branch, its length is not reset.
              EdgeSelectionManager.GetSelectedEdge(i).normals[0] = Vector3D.Cross(
                new Vector3D(EdgeSelectionManager.GetSelectedEdge(i).nearestEdge3d.P0,
                EdgeSelectionManager.GetSelectedEdge(i).nearestEdge3d.P1), vecDepthRef);
            }
            else   // we will use the folding offset
            {
              EdgeSelectionManager.GetSelectedEdge(i).normals[0] = Vector3D.Cross(
                new Vector3D(EdgeSelectionManager.GetSelectedEdge(i).nearestEdge3d.P0,
                EdgeSelectionManager.GetSelectedEdge(i).nearestEdge3d.P1), vecDepthRef);
              // In profile mode the first direction takes the extrusion value as its length.
              EdgeSelectionManager.GetSelectedEdge(i).normals[0].Length = singleViewportLayout.GetExtrusionValue();

            }

            // The second direction always points against the depth reference.
            EdgeSelectionManager.GetSelectedEdge(i).normals[1] = -1.0 * vecDepthRef;

            // The rotation axis is the edge moved dRadius units against the depth reference; both
            // directions turn by the extrusion angle about it, e.g. PI/2 for 90.
            Vector3D vecShifter = -1.0 * vecDepthRef;

            vecShifter.Length = dRadius;
            Segment3D segOffSetted = 
              new Segment3D(EdgeSelectionManager.GetSelectedEdge(i).nearestEdge3d.P0 + vecShifter,
                EdgeSelectionManager.GetSelectedEdge(i).nearestEdge3d.P1 + vecShifter);
            Rotation rotate = 
              new Rotation((extrusionAngle * Math.PI / 180), segOffSetted.P0, segOffSetted.P1);
            EdgeSelectionManager.GetSelectedEdge(i).normals[0].TransformBy(rotate);
            EdgeSelectionManager.GetSelectedEdge(i).normals[1].TransformBy(rotate);

          }
        }
        // InitAdaptation runs only after every edge has its final angle and directions, because it
        // reads both.
        InitAdaptation(dRadius, Tolerance);
        double sheetThickness = SettingsManager._settings.Ep;
        // Second pass: objects are created for each edge from the directions just computed.
        for (int i = 0; i < EdgeSelectionManager.NbEdgeSelected; i++)
        {
          EdgeSelectionManager.CurrentEdgeSelected = i;
          // When an object exists, the first object's sheet thickness replaces the settings value.
          if(ProcSurfaceObjectList.ProcSurfObj.Count() > 0 && ProcSurfaceObjectList.ProcSurfObj[0] != null)
          {
            sheetThickness = ProcSurfaceObjectList.ProcSurfObj[0].SheetThickness;
          }

          

          SelectedEdge se2 = EdgeSelectionManager.GetSelectedEdge(i);

          Segment3D segEdge = se2.nearestEdge3d;
          Vector3D[] vecArrows = se2.normals;
          string parentBlockName = se2.parentBlockName;
          Vector3D vecDepth;
          Vector3D vecDir;

          // case of intrados pull / extrados pull
          if (EdgeSelectionManager.ArrowDirectionIndex == 0)
          {
            // With index 0 the first direction is the pull depth and the second the side direction
            // (intrados); index 1 swaps them (extrados).
            vecDepth = vecArrows[0].Clone() as Vector3D;
            vecDir = vecArrows[1].Clone() as Vector3D;
            bIntrados = true;
          }
          else
          {
            vecDepth = vecArrows[1].Clone() as Vector3D;
            vecDir = vecArrows[0].Clone() as Vector3D;
            bIntrados = false;
          }

          // For an extrados pull on an edge with a parent, the side direction becomes the parent's
          // depth direction scaled to the sheet thickness.
          if (( parentBlockName != null ) && !bIntrados)
          {
            // check and fit the sheet thickness

            Vector3D vecParentBlock = ProcSurfaceObjectList.getProcSurfObjDepthDirection(parentBlockName).Clone() as Vector3D;
            Point3D vecParentBlockNULl = ProcSurfaceObjectList.getProcSurfObjP1(parentBlockName);
            Plane planeParentBlock = new Plane(vecParentBlockNULl, vecParentBlock);
            Plane planeTemp = new Plane(segEdge.P0, vecParentBlock);
            Segment3D intersectionPlaneTemp = null;
            planeIntersectionType typeIntersection = MathUtils.Intersection(planeParentBlock, planeTemp, ref intersectionPlaneTemp);
            vecDir = vecParentBlock.Clone() as Vector3D;
            vecDir.Length = sheetThickness; 
            if (typeIntersection.Equals(planeIntersectionType.Parallel))
            {
              // a lieu lorsque la pull est faite en répétant le processus i.e sur une arcte de la pull e vecdepth
              Point3D temp = segEdge.P0.Clone() as Point3D;
              // The stored edge is reversed and moved back one sheet thickness: new P0 = old P1 −
              // vecDir, new P1 = old P0 − vecDir.
              segEdge.P0 = segEdge.P1 - vecDir;
              segEdge.P1 = temp - vecDir;
            }

          }

          // Depth is never shorter than one grid step; e.g. grid step 5 and depth 2 give 5.
          if (vecDepth.Length < UserMode.GetGridStep())
          {
            vecDepth.Length = UserMode.GetGridStep();
          }

          string name;

          if (bIntrados)   // Intrados (inside of the extruded Mesh)
          {
            Segment3D segOrigTemp = null;
            // For a temporary object, a copy of the edge is kept so the edge can be restored after
            // both objects are added.
            if (UserMode.TemporaryObject)
            {
              segOrigTemp = segEdge.Clone() as Segment3D;
            }

            // Intrados, first of two chained objects: it is created under the edge's parent with
            // dRadius. P0 and P1 are passed by reference, so the call may move the edge points
            // that the second object uses.
            name = ProcSurfaceObjectList.addProcSurfObj(ref segEdge.P0,
                                                      ref segEdge.P1,
                                                      vecDepth,     
                                                      vecDir,
                                                      se2._dAngle, 0, parentBlockName, false, dRadius, true);

            segRetRectangle = new Segment3D(ProcSurfaceObjectList.getProcSurfObjP1(name), ProcSurfaceObjectList.getProcSurfObjP2(name));
            if (name != null)
            {
              if (UserMode.EDesignMode == ModeType.MODE_DESIGN_ACCORD)
              {
                // In accordion design mode the profile mode recomputes the depth vector instead.
                vecDepth = singleViewportLayout.ProfilMode.UpdateDirectionVector(segEdge.P0, vecDepth, vecDir);

              }
              else
              {
                
                // For end face types below 14 the folding offset is refreshed before it is
                // subtracted.
                if(ProcSurfaceObjectList.ProcSurfObj.Last().Cota_endFace1 < 14) // TYPE_END_BISSECT
                {
                  UpdateFoldingOffset();
                }

                // The depth is the extrusion value less the folding offset; e.g. 50 with offset 8
                // gives 42, while 6 with offset 8 falls back to one grid step.
                vecDepth.Length = singleViewportLayout.GetExtrusionValue();
                // adjust the folding offset
                if (vecDepth.Length <= FoldingOffset)
                {
                  vecDepth.Length = UserMode.GetGridStep();
                }
                else
                {
                  vecDepth.Length = vecDepth.Length - FoldingOffset;
                }
              }




              // The second object extends the first: its side direction is the first object's
              // depth direction, and the first object is its parent.
              vecDir = ProcSurfaceObjectList.getProcSurfObjDepthDirection(name).Clone() as Vector3D;
              string name2 = ProcSurfaceObjectList.addProcSurfObj(ref segEdge.P0,
                                                                  ref segEdge.P1,
                                                                  vecDepth,
                                                                  vecDir,
                                                                  se2._dAngle, 1, name, false, -1, true);              

              // For a permanent pull the selected edge moves to the second object's P1–P2; a
              // temporary one gets its original edge back.
              if (!UserMode.TemporaryObject)
              {
                segEdge.P0 = ProcSurfaceObjectList.getProcSurfObjP1(name2);  // dont like this
                segEdge.P1 = ProcSurfaceObjectList.getProcSurfObjP2(name2);
              }
              else
              {
                se2.nearestEdge3d = segOrigTemp;
              }

              // extrudeMultipleSelection later looks up this name to resize the object; for
              // intrados it is the second object.
              se2._ObjectCreatedName = name2;
            }

          }
          else      // Extrados (outside of the extruded Mesh)
          {
            // Extrados: a single object under the original parent, with no radius passed.
            name = ProcSurfaceObjectList.addProcSurfObj(ref segEdge.P0,
                                                      ref segEdge.P1,
                                                      vecDepth,
                                                      vecDir,
                                                      se2._dAngle, 1, parentBlockName, false, -1, true);              
            se2._ObjectCreatedName = name;
            segRetRectangle = new Segment3D(ProcSurfaceObjectList.getProcSurfObjP1(name), ProcSurfaceObjectList.getProcSurfObjP2(name));
          }
          // One undo step is saved for the whole selection, after its last edge.
          if(i == EdgeSelectionManager.NbEdgeSelected - 1 )
          {
            SaveAction(ActionType.AT_MULTIPLE_MESH);
          }
        }             
        // Drawing happens once after all edges, in preview form when bPreviewMode is set; the last
        // edge is left current.
        ProcSurfaceObjectList.RefreshAndDrawObjects(bPreviewMode);
        EdgeSelectionManager.CurrentEdgeSelected = EdgeSelectionManager.NbEdgeSelected - 1;
      }    
      UserMode.OnComputingChanges(false);

      return segRetRectangle;
    }


    /*
     * Initialize the angular adaptation by checking if both variables differs
     * and then apply it by update the direction vectors of the SelectedEdge List
     */
    public void InitAdaptation(double dRadius, double dTolerance)
    {
      // Initialize the angular adaptation
      if (EdgeSelectionManager.NbEdgeSelected < 2 || singleViewportLayout.ProfilMode != null)
      {
        // There is nothing to adapt with fewer than two edges or in profile mode.
        return;
      }
      // prevAngle takes the first edge's angle, and the scan stops at the first edge whose angle
      // differs from it by more than the tolerance.
      double prevAngle = -1.0;
      bool bFoundDiff = false;
            
      // tester qu'il y a des angles différents
      for (int i = 0; i < EdgeSelectionManager.NbEdgeSelected; i++)
      {
        SelectedEdge se = EdgeSelectionManager.GetSelectedEdge(i);
        if (prevAngle == -1.0)
        {
          prevAngle = se._dAngle;
        }
        else
        {
          if (Math.Abs(prevAngle - se._dAngle) > dTolerance)
          {
            bFoundDiff = true;
            break;
          }
        }
      }

      // All angles are equal within tolerance, so no edge needs adapting.
      if (!bFoundDiff)
        return;

      // localiser deux angles différents   
      Plane parentPlane = null;
      double sheetThickness = SettingsManager._settings.Ep; 
      List<Vector3D> vecLength = new List<Vector3D>();
      double maxvecLength = 0;
      for (int i = 0; i < EdgeSelectionManager.NbEdgeSelected; i++)
      {
        SelectedEdge se = EdgeSelectionManager.GetSelectedEdge(i);
        if (parentPlane == null)
        {
          // The reference plane passes through the first edge's start and has that edge's second
          // direction as normal; every edge is measured against it.
          parentPlane = new Plane(se.nearestEdge3d.P0, se.normals[1]);
        }
        // Setback of each edge: (radius + thickness) / |tan(angle/2)|; e.g. 90°, radius 2 and
        // thickness 1 give 3 / tan 45° = 3.
        double dTanValue = Math.Abs(Math.Tan((se._dAngle / 2.0) * Math.PI / 180.0));
        double length;
        // A near-zero tangent (angle 0) would divide by zero, so the setback becomes 0.
        if (Math.Abs(dTanValue) > 1E-10)
        {
          length = (dRadius + sheetThickness) / dTanValue;
        }
        else
        {
          length = 0.0;
        }

        // find the associated parent
        ProcSurfaceObject pSurfObj = ProcSurfaceObjectList.getProcSurObjByName(se.parentBlockName);
        // The code steps back from the edge start by the setback against the parent's Direction,
        // then takes the vector from there to its projection on the reference plane.
        Vector3D Vector = (-1.0) * pSurfObj.Direction;
        Vector.Length = length;

        // find the intersection
        Point3D ptStart = se.nearestEdge3d.P0 + Vector;
        Point3D interPoint = parentPlane.PointAt(parentPlane.Project(ptStart));

        Vector3D vecLenthTmp = new Vector3D(ptStart, interPoint);
        vecLength.Add(vecLenthTmp);
        // The largest such distance is the target that all edges are compared with.
        if (vecLenthTmp.Length > maxvecLength)
        {
          maxvecLength = vecLenthTmp.Length;
        }
      }


      for(int i = 0;i< EdgeSelectionManager.NbEdgeSelected;i++)
      {
        // An edge short of the maximum by more than tolerance gets AddNotchAndFold on its parent,
        // with a vector of that difference against the parent's Direction; e.g. distances 3 and 5
        // give a length of 2 for the first edge.
        double difference = Math.Abs(vecLength[i].Length - maxvecLength);
        if (difference > dTolerance)
        {
          SelectedEdge se = EdgeSelectionManager.GetSelectedEdge(i);
          ProcSurfaceObject pSurfObj = ProcSurfaceObjectList.getProcSurObjByName(se.parentBlockName);
          Vector3D Vector = (-1.0) * pSurfObj.Direction;
          Vector.Length = difference;
          // apply the modification
          parentPlane = new Plane(se.nearestEdge3d.P0, pSurfObj.DepthDirection);
          vecLength[i].Length = difference;

          // Copies of the endpoints are passed by reference, so anything the call writes back
          // changes the copies and not the edge.
          Point3D ptP0 = se.nearestEdge3d.P0.Clone() as Point3D;
          Point3D ptP1 = se.nearestEdge3d.P1.Clone() as Point3D;
          ProcSurfaceObjectList.AddNotchAndFold(se.parentBlockName, ref ptP0, ref ptP1, Vector, new Vector3D(), 0.0, 0.0, radType.BURNING, 
            false, false);  
        }
      }
    }
    /*
     * extrude a surface/Mesh by the extrusionValue computed 
     */
    public void extrudeMultipleSelection()
    {
      // Resizes the objects that addMultipleMesh recorded on each edge instead of creating new
      // ones.
      ProcSurfaceObjectList.CleanDrawingAndRefreshList();
      for (int i = 0; i < EdgeSelectionManager.NbEdgeSelected; i++)
      {
        EdgeSelectionManager.CurrentEdgeSelected = i;
        // Each edge is made current, in index order, before it is read.
        SelectedEdge se = EdgeSelectionManager.GetCurrentSelectedEdge();
        Segment3D segEdge = se.nearestEdge3d;
        Vector3D[] vecArrows = se.normals;
        Vector3D vecDepth = se.mesh_depth_direction;
        string parentBlockName = se.parentBlockName;
        Entity selectedEntityRef = singleViewportLayout.Entities.Where(x => x.Selected).FirstOrDefault();
        Vector3D vecDepthTmp;
        Vector3D vecDir;
        if (EdgeSelectionManager.ArrowDirectionIndex == 0)
        {
          // case of intrados pull / extrados pull
          vecDepthTmp = vecArrows[0].Clone() as Vector3D;
          vecDir = vecArrows[1].Clone() as Vector3D;
        }
        else
        {
          vecDepthTmp = vecArrows[1].Clone() as Vector3D;
          vecDir = vecArrows[0].Clone() as Vector3D;
        }
        
        // Edges whose created object is not found are skipped.
        int iproSurfIndex = ProcSurfaceObjectList.getProcSurfObjIndex(se._ObjectCreatedName);
        if (iproSurfIndex > -1)
        {
          if (EdgeSelectionManager.ArrowDirectionIndex == 0)
          {
            // For intrados, the created object's parent is added to the list of objects whose
            // parent must be updated; the Contains check keeps the list free of duplicates.
            string parentName = ProcSurfaceObjectList.ProcSurfObj[iproSurfIndex].ParentBlockName;
            if (parentName != null)
            {
              int iParent = ProcSurfaceObjectList.getProcSurfObjIndex(parentName);
              ProcSurfaceObject operatPSurObj = ProcSurfaceObjectList.ProcSurfObj[iParent];
              if (!_lProcSurfaceObjetsWithParentToUpdate.Contains(operatPSurObj))
              {
                _lProcSurfaceObjetsWithParentToUpdate.Add(operatPSurObj);
              }
              // The end face type is read from the parent here, while addMultipleMesh reads it
              // from the last object.
              if (operatPSurObj.Cota_endFace1 < 14) // !TYPE_END_BISSECT
              {
                UpdateFoldingOffset();
              }
              
            }
            // This follows the same depth rule as addMultipleMesh: the extrusion value less the
            // folding offset, or one grid step when the offset reaches it.
            vecDepthTmp.Length = singleViewportLayout.GetExtrusionValue();
            // adjust the folding offset
            if (vecDepthTmp.Length <= FoldingOffset)
            {
              vecDepthTmp.Length = UserMode.GetGridStep(); 
            }
            else
            {
              vecDepthTmp.Length = vecDepthTmp.Length - FoldingOffset;
            }
          }
          else
          {
            // Extrados objects take the full extrusion value.
            vecDepthTmp.Length = singleViewportLayout.GetExtrusionValue();
          }
          // A missing mesh depth direction ends the whole method at once, so neither the final
          // redraw nor the reset of the current edge runs.
          if (vecDepth == null)
          {
            return;
          }

          vecDir.Length = SettingsManager._settings.Ep;

          
          // Only the new depth is passed to the object here.
          ProcSurfaceObjectList.updateProcSurfObj(iproSurfIndex, vecDepthTmp, 1);
          // One undo step is saved, and only when the last edge's object is found.
          if (i == EdgeSelectionManager.NbEdgeSelected - 1)
          {
            SaveAction(ActionType.AT_PULLMODE_END);
          }
        }
        
      }
    
      // The objects are redrawn in final, non-preview form, and the first edge becomes current
      // again.
      ProcSurfaceObjectList.RefreshAndDrawObjects(false);
      EdgeSelectionManager.CurrentEdgeSelected = 0;
    }
  }
}
