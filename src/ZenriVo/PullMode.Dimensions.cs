/*
 * Drives a pull extrusion from typed dimensions rather than mouse drag. SetDim0Dim1 takes the
 * index of the surface object being folded, or -1 for the last selected edge, and finds a
 * reference edge segment and a depth direction in ProcSurfaceObjectList. It passes the two
 * end-face measures and the typed values to MathUtils.ComputeXY, then either adds a new mesh or
 * updates the object's angle, direction and family, and redraws the measure overlays. InitDim0Dim1
 * supplies starting values from the segment length, the last object's angle and the sheet
 * thickness, chosen by the end-face codes in SettingsManager._settings.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RalnefenUnfoldResources;
using RalnefenUnfoldResources.ErrorMessages;
using RalnefenUnfoldResources.Helpers;
using log4net;
using Proedisplay;
using ProfirstDataBaseManager;
using System;
using System.Linq;
using System.Windows.Forms;
using UnfoldFileFormat;
using UnfoldSettings;
using Constants = UnfoldSettings.Constants;


namespace ZenriVo
{
    public partial class PullMode
    {
        #region Pull Extrusion by keyboard

        /// <summary>
        /// Returns -1 when the index is below -1, when index 0 has fewer than three surface
        /// objects, or when -1 finds no selected edge. Returns 1 only after the non-init path
        /// updates or adds geometry, and 0 otherwise, including the init path and a null direction
        /// from ComputeXY.
        /// </summary>
        public int SetDim0Dim1(int iCurrentFoldingObject, double dDim0, double dDim1, int iInitMeasures)
        {
            //iInitMeasures = 1 -->Init dim0dim1
            //iInitMeasures = 2 -->NO Zoom
            //iInitMeasures = 0 -->normalmente
            int iResult = 0;
            // Both flags are set before any early return, so they stay set even when the call
            // returns -1.
            isDragKeyboard = true;
            bPulling = true;
            if (iCurrentFoldingObject < -1)
            {
                return -1;
            }

            // Temporary objects are cleared before the reference geometry is read and any new mesh
            // is added.
            EraseTemporaryObjects(true);
            var dSheetThickness = SettingsManager._settings.Ep;

            //Get initial measures end
            MeasureCustom mcA = MeasureChange.GetMeasureCustom(iCurrentFoldingObject, SettingsManager._settings.iCota_endFace1);
            MeasureCustom mcB = MeasureChange.GetMeasureCustom(iCurrentFoldingObject, SettingsManager._settings.iCota_endFace2);



            Segment3D segRef;
            int adjParentIndex;
            Vector3D depthDirection;
            if (iCurrentFoldingObject == 0) //Primo
            {
                // Index 0 reads the entry at index 1, and the call requires more than two entries
                // before doing so.
                if (ProcSurfaceObjectList.ProcSurfObj.Count() > 2)
                {
                    //Get sulla main surf
                    var psoParent = ProcSurfaceObjectList.ProcSurfObj[iCurrentFoldingObject + 1];
                    psoParent.getEndSurfaceFolding(out Point3D p00, out Point3D p01);
                    // The points are passed in reverse order, so the segment runs from p01 to p00.
                    segRef = new Segment3D(p01, p00);

                    depthDirection = -psoParent.DepthDirection; //inverto la main surf
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (iCurrentFoldingObject > 0)
                {
                    var pso = ProcSurfaceObjectList.ProcSurfObj[iCurrentFoldingObject];
                    segRef = new Segment3D(pso.OrigEdgeP1, pso.OrigEdgeP2);
                    adjParentIndex = ProcSurfaceObjectList.getProcSurfObjIndex(pso.ParentBlockName);
                }
                else //iCurrentFoldingObject == -1)
                {
                    // Index -1 takes its reference segment and parent from the last selected edge.
                    UnfoldFileFormat.SelectedEdge edgeSelected = UnfoldFileFormat.EdgeSelectionManager.GetLastSelectedEdge();
                    if (edgeSelected == null)
                    {
                        return -1;
                    }
                    segRef = edgeSelected.nearestEdge3d.Clone() as Segment3D;
                    adjParentIndex = ProcSurfaceObjectList.getProcSurfObjIndex(edgeSelected.parentBlockName);
                }

                var pso1 = ProcSurfaceObjectList.ProcSurfObj[adjParentIndex];
                depthDirection = (pso1.DepthDirection as Vector2D).Clone() as Vector3D;

                // Both planes use depthDirection as their normal, one through the parent's first
                // original edge point and one through the reference segment start. When
                // MathUtils.Intersection reports NoIntersection, depthDirection is negated before
                // the overlays use it.
                Plane planeParent1 = new Plane(pso1.OrigEdgeP1, depthDirection);
                Plane planeParentIntersector = new Plane(segRef.P0, depthDirection);
                Segment3D line3d = null;
                var type = MathUtils.Intersection(planeParent1, planeParentIntersector, ref line3d);
                if (type.Equals(planeIntersectionType.NoIntersection))
                {
                    depthDirection.Negate();
                }
            }

            // On this path the caller's dDim0 and dDim1 are overwritten by InitDim0Dim1's
            // defaults, which are also written to the edit fields.
            if (iInitMeasures == 1)
            {
                InitDim0Dim1(SettingsManager._settings.iCota_endFace1, SettingsManager._settings.iCota_endFace2, dSheetThickness, out dDim0, out dDim1, segRef.Length);
                singleViewportLayout.SetEdit(dDim0, dDim1);
            }

            //Get initial measures debtor
            MeasureCustom mcA_deb = new MeasureCustom(mcA);
            MeasureCustom mcB_deb = new MeasureCustom(mcB);
            //Check if it exists a parallel child -> then use CHILD_orientation

            int firstParallelChild = ProcSurfaceObjectList.GetFirstParallelChild(iCurrentFoldingObject, true);
            if (firstParallelChild > -1 && firstParallelChild + 1 < ProcSurfaceObjectList.ProcSurfObj.Count)
            {
                var mcNew = MeasureChangeList.GetMeasureByExtrudeObjName(ProcSurfaceObjectList.ProcSurfObj[firstParallelChild + 1].ObjectName);
                if (mcNew != null && !mcNew._bInteriorParent)
                {
                    mcA_deb.End = MeasureChange.Invert(mcA_deb.End);
                    mcB_deb.End = MeasureChange.Invert(mcB_deb.End);
                }
            }

            double ec;
            Vector3D dir_new;
            // ec comes back in radians and is converted to degrees below, so ec = π/4 gives 45.
            MathUtils.ComputeXY(iCurrentFoldingObject, mcA, mcB, dDim0, dDim1, dSheetThickness, out ec, out dir_new);

            // With a null direction no geometry or overlay changes; only the zoom below can still
            // run.
            if (dir_new != null) //su oggetto fittizio
            {
                DrawArrows(false, true);
                singleViewportLayout.SetExtrusionAngle(ec * 180 / Math.PI);
                // The extrusion value shown is the length of the computed direction vector.
                singleViewportLayout.ForceExtrusionValue(dir_new.Length);

                if (iInitMeasures == 1)
                {
                    // TemporaryObject is true only while addMultipleMesh runs on the init path.
                    UnfoldSettings.UserMode.TemporaryObject = true;
                    addMultipleMesh(0, false);
                    UnfoldSettings.UserMode.TemporaryObject = false;
                    // After a mesh is added, the index moves to the second-to-last entry: with 5
                    // objects it becomes 3.
                    iCurrentFoldingObject = ProcSurfaceObjectList.ProcSurfObj.Count() - 2;
                }
                else
                {
                    ProcSurfaceObject pso;
                    if (iCurrentFoldingObject > -1)
                    {
                        pso = ProcSurfaceObjectList.ProcSurfObj[iCurrentFoldingObject];
                        pso.Angle = ec * 180 / Math.PI; //ogni size angle ha proprio angolo
                        pso.Direction = dir_new;

                        // A folding object also passes the new direction to the next entry in the
                        // list.
                        if (pso.FoldingObject)
                        {
                            ProcSurfaceObjectList.ProcSurfObj[iCurrentFoldingObject + 1].Direction = (dir_new as Vector2D).Clone() as Vector3D;
                        }

                        // The family update follows the angle and direction changes so related
                        // objects use the new values.
                        ProcSurfaceObjectList.UpdateProcSurfObjAndFamily(iCurrentFoldingObject);
                        Segment3D sg = new Segment3D(pso.OrigEdgeP1, pso.OrigEdgeP2);
                    }
                    else
                    {
                        // Index -1 adds a new mesh instead of updating an existing object.
                        addMultipleMesh(0, false);
                        iCurrentFoldingObject = ProcSurfaceObjectList.ProcSurfObj.Count() - 2;
                    }

                    singleViewportLayout.ResetLayer("measure_layer");
                    // Only this non-init path sets the result to 1.
                    iResult = 1;// Tutto ok procedo a spostare in dwg
                }

                singleViewportLayout.ResetLayer("arrows_layer");
                singleViewportLayout.ResetLayer("bounds_layer");

                // The overlays use the index as possibly moved above and the depth direction as
                // possibly negated; the last argument is true only in DRAW_GEOMETRY mode.
                ComputeAndDrawSpecificMeasureBeta(iCurrentFoldingObject, mcA, depthDirection, OverlayTextType.ttEdit0, UnfoldSettings.UserMode.EDesignMode == UnfoldSettings.ModeType.DRAW_GEOMETRY ? true : false);
                ComputeAndDrawSpecificMeasureBeta(iCurrentFoldingObject, mcB, depthDirection, OverlayTextType.ttEdit1, UnfoldSettings.UserMode.EDesignMode == UnfoldSettings.ModeType.DRAW_GEOMETRY);
            }


            // Zoom is skipped only when iInitMeasures is 2.
            if (iInitMeasures != 2)
            {
                singleViewportLayout.ZoomFit();
            }


            return iResult;
        }

        /// <summary>
        /// Both dimensions start at the segment length, and the pair of end-face codes picks which
        /// one is recomputed from the angle. Combinations that no branch matches return both values
        /// equal to the segment length.
        /// </summary>
        private void InitDim0Dim1(int iCota_endFace1, int iCota_endFace2, double dSheetThickness, out double dDim0, out double dDim1, double dSegLength)
        {
            dDim0 = dSegLength;
            dDim1 = dSegLength;

            double angle;
            if (ProcSurfaceObjectList.ProcSurfObj.Count() > 0)
            {
                // The last object's angle is stored in degrees and converted to radians here; an
                // empty list falls back to 80 degrees.
                angle = ProcSurfaceObjectList.ProcSurfObj.Last().Angle * Math.PI / 180;
            }
            else
            {
                angle = 80 * Math.PI / 180;
            }

            if (iCota_endFace1 < 12)
            {
                if (iCota_endFace2 == 14 || iCota_endFace2 == 15)
                {
                    // For example, a length of 100 at 60 degrees gives dDim1 = 0.5 × 100 = 50.
                    dDim1 = Math.Cos(angle) * dDim0;
                    return;
                }
                if (iCota_endFace2 == 16 || iCota_endFace2 == 17)
                {
                    // A length of 100 at 60 degrees gives dDim1 ≈ 86.6.
                    dDim1 = dDim0 * Math.Sin(angle);
                    return;
                }
                if (iCota_endFace2 > 17)
                {
                    dDim1 = dDim0 + dSheetThickness;
                    return;
                }
            }
            else
            {
                // Codes 12 and 13 always set dDim1: cosine for second codes 14 and 15, sine for
                // any other code.
                if (iCota_endFace1 < 14)
                {
                    if (iCota_endFace2 == 14 || iCota_endFace2 == 15)
                    {
                        dDim1 = Math.Cos(angle) * dDim0;
                        return;
                    }
                    else
                    {
                        dDim1 = dDim0 * Math.Sin(angle);
                        return;
                    }
                }

                if (iCota_endFace1 < 16)
                {
                    if (iCota_endFace2 == 16 || iCota_endFace2 == 17)
                    {
                        // Here dDim0 is derived from dDim1. A length of 100, thickness 2 and 45
                        // degrees give (100 + 2) / 1 = 102. Near 90 degrees the tangent grows very
                        // large, so dDim0 approaches zero.
                        dDim0 = (dDim1 + dSheetThickness) / Math.Tan(angle);
                        return;
                    }
                    if (iCota_endFace2 > 17)
                    {
                        dDim0 = dDim1 / Math.Tan(angle);
                        return;
                    }
                }
            }
        }
        #endregion
    }
}
