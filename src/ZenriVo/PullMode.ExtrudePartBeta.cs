/*
 * Computes the new extrusion vector for one sheet-metal piece in the shared ProcSurfaceObjectList
 * after a measure value or fold angle changes. Along the way it repositions neighbouring pieces in
 * that list. When the piece has a parent, the parent's fold is re-anchored from GetChildEpure
 * reference points taken before and after the angle is applied, and the parent's measure change is
 * refreshed. Without a parent, the piece's first parallel child is revolved about an axis offset
 * by that child's radius. The piece then takes the rotated orientation. The returned length is the
 * derived measure minus the offsets that the fold geometry already covers.
 */
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using System;
using System.Linq;
using System.Windows.Forms;

using UnfoldFileFormat;
using log4net;
using UnfoldSettings;

using UnfoldFileProcessing;
using Log = Common.Logger;

namespace ZenriVo
{   
    public partial class PullMode
    {        
        // 2.1.0.5.1 Desplazamiento 
        public Vector3D ComputeExtrudePartBeta(
            int iCurrentObject, MeasureCustom mcMeasure, double dValue, Segment3D sCurrentSeg, double dNewDegreeAngle, 
            Vector3D vOrientedDepthDirectionParent)
        {
            Vector3D vExtrude = null;
            double dSheetThickness;
            Settings settings = SettingsManager._settings;
            double dInteriorRadius;
            double dRadAngle;    

            // Degrees become radians here because the angular checks and the cosine correction
            // below work in radians.
            dRadAngle = dNewDegreeAngle * Math.PI / 180;

            double dToler = UserMode._dTolerance;

            // This end-face type is reused later as the measure type for GetChildEpure queries on
            // the current piece and the next piece.
            int iTypeCurrentObject = MeasureChange.GetCotaEndFace(mcMeasure);

            if (iCurrentObject > -1)
                dInteriorRadius = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].Radius;
            else
                dInteriorRadius = settings.dInteriorRadius;

            if (ProcSurfaceObjectList.ProcSurfObj.Count() > 0)
                dSheetThickness = ProcSurfaceObjectList.ProcSurfObj[0].SheetThickness;
            else
                dSheetThickness = settings.Ep;

            // Every null return in this method happens before any list entry is modified, so a
            // caller that gets null can assume the model is untouched.
            if (iCurrentObject < 0) return null;

            // The parent index is -1 for a root piece, and that value selects the rotation branch
            // below instead of the parent branch.
            ProcSurfaceObject procsobjCurrExtr = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject];
            int iParent = ProcSurfaceObjectList.getProcSurfParentIndex(iCurrentObject);

            int iChildParent;
            int iChildExtrude;
            double dTanDesplZ = 0;
            int iNextObjectIdx;

            Point3D nOrigEdgeP1, nOrigEdgeP2;
            double dParentCotaFrom3DBending;

            // Calcular factor de nuevo largo de pieza
            if (mcMeasure.Measure == MeasureType.AngularACota)
            {
                // At a right angle the cosine is near zero, so the value is used as is rather than
                // being divided by almost nothing.
                if (Math.Abs(dRadAngle - Math.PI * 0.5) < dToler)
                {
                    dParentCotaFrom3DBending = dValue;
                }
                else
                {
                    if (mcMeasure.End == MeasurePoint.Start)
                    {
                        if (dRadAngle < Math.PI * 0.5)
                        {
                            // For a Start or End end point, the value is treated as the projection
                            // of the slanted length. For example, 10 at 60 degrees gives 10 / 0.5
                            // = 20. The two branches give the same result because |cos(pi - a)|
                            // equals |cos a|.
                            dParentCotaFrom3DBending = dValue / Math.Abs(Math.Cos(dRadAngle));
                        }
                        else
                        {
                            dParentCotaFrom3DBending = dValue / Math.Abs(Math.Cos(Math.PI - dRadAngle));
                        }
                    }
                    else if (mcMeasure.End == MeasurePoint.End)
                    {
                        if (dRadAngle < Math.PI * 0.5)
                        {
                            dParentCotaFrom3DBending = dValue / Math.Abs(Math.Cos(dRadAngle));
                        }
                        else
                        {
                            dParentCotaFrom3DBending = dValue / Math.Abs(Math.Cos(Math.PI - dRadAngle));
                        }
                    }
                    else
                    {
                        // Other end points keep the measured value without any angle correction.
                        dParentCotaFrom3DBending = dValue;
                    }
                }
            }
            else
            {
                dParentCotaFrom3DBending = dValue;
            }

            // In this branch, the reference point is sampled before and after the face and angle
            // fields are set, and the gap between the two samples drives the repositioning.
            if (iParent > -1)
            {
                ProcSurfaceObject procsobjParent = ProcSurfaceObjectList.ProcSurfObj[iParent];
                Plane planeZ = new Plane(procsobjParent.OrigEdgeP1, procsobjParent.DepthDirection);

                // De momento la contribucion de iParent la cortamos aqui
                // El nuevo sobrante se vuelca a la primera Pieza de iCurrentObject
                MeasureChange mc = MeasureChangeList.GetMeasureByExtrudeObjName(procsobjParent.ObjectName);
                if (mc == null) return null;
                // The next piece is used only when it directly follows the current piece in the
                // list and names the current piece as its parent block. Otherwise the value is -1,
                // and the surplus step further down is skipped.
                iNextObjectIdx = iCurrentObject + 1 >= ProcSurfaceObjectList.ProcSurfObj.Count ? -1 :
                    ProcSurfaceObjectList.ProcSurfObj[iCurrentObject + 1].ParentBlockName == procsobjCurrExtr.ObjectName ? iCurrentObject + 1 : -1;
                // punto desde el que medimos la longitud 
                Point3D epure = MathUtils.GetChildEpure(iParent, mc._iMeasureType, out nOrigEdgeP1, out nOrigEdgeP2, out iChildParent);

                // Setting these fields before the second GetChildEpure call lets that call reflect
                // the new face and angle, while the first call still reflects the old state.
                procsobjParent.Cota_startFace = 5;
                procsobjCurrExtr.Cota_startFace = 5;
                procsobjCurrExtr.Angle = dNewDegreeAngle;

                Point3D nTrasEpure, nTrasOrig, nTrasEpure2;

                Point3D nNewEpure = MathUtils.GetChildEpure(iParent, mc._iMeasureType, out nTrasEpure, out nTrasOrig, out iChildParent);

                // Obtener el vector de diferencia
                Vector3D vDelta = new Vector3D(nNewEpure, epure);

                // trasladamos al punto inicial de iCurrentObject que sigue siendo el mismo
                // y le aplicamos dicha extrusión

                // ya no me vale el desplazamiento porque se hace con el parallel child con el rotate y esto es con las rectas

                Point3D nNewEpure2 = MathUtils.GetChildEpure(iParent,
                    mcMeasure.Start == MeasurePoint.Start || mcMeasure.Start == MeasurePoint.Exterieur ? 8 : 11, out nTrasEpure, out nTrasEpure2, out iChildParent);
                // Shifting all three points by the same delta moves the end-face query back into
                // the frame of the original reference point.
                nNewEpure2 += vDelta;
                nTrasEpure += vDelta;
                nTrasEpure2 += vDelta;

                Vector3D vLocalBuffer = new Vector3D(
                    ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].OrigEdgeP1, ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].OrigEdgeP2);
                // Halving the edge vector lets the edge be rebuilt around a new centre without
                // changing its length.
                vLocalBuffer.Length /= 2;
                Plane planeZParent = new Plane(procsobjCurrExtr.OrigEdgeP1, procsobjParent.DepthDirection);
                // The fix point is the shifted reference point projected onto a plane through the
                // current edge whose normal is the parent's depth direction. This keeps the edge
                // at its depth along that axis.
                Point3D localFixPoint = planeZParent.PointAt(planeZParent.Project(nTrasEpure));
                procsobjCurrExtr.OrigEdgeP1 = localFixPoint - vLocalBuffer;
                procsobjCurrExtr.OrigEdgeP2 = localFixPoint + vLocalBuffer;

                // The extrusion runs between the two shifted end-face points, and a copy of it
                // becomes the piece's stored Direction.
                vExtrude = new Vector3D(nNewEpure2, nTrasEpure2);
                ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].Direction = vExtrude.Clone() as Vector3D;

                procsobjParent.UpdateAngle();
                Point3D ptmidpoint = new Segment3D(procsobjParent.OrigEdgeP1, procsobjParent.OrigEdgeP2).MidPoint;
                // planeZ was built from the parent's edge and depth direction before anything
                // changed. The parent's new Direction points from its edge midpoint toward the
                // projected reference point.
                procsobjParent.Direction = new Vector3D(ptmidpoint, planeZ.PointAt(planeZ.Project(nTrasEpure)));
                MeasureChangeList.UpdateMeasureChange(procsobjParent, true, iTypeCurrentObject);

                Segment3D seg1 = new Segment3D(nTrasEpure2, nTrasEpure2 + vExtrude);
                Point3D ptprojt1 = nNewEpure2.ProjectTo(seg1);

                // dTanDesplZ is the offset measured along the new extrusion line, and it is
                // subtracted from the final length unless both end points are StartCenter.
                dTanDesplZ = nTrasEpure2.DistanceTo(ptprojt1); //Longitud X deseplazada por z
            }
            else
            {
                // In the root case, the neighbour to reorient is the first parallel child, and the
                // piece after it must be that child's direct descendant.
                iChildExtrude = ProcSurfaceObjectList.GetFirstParallelChild(iCurrentObject, false);

                if (iChildExtrude > -1 && iChildExtrude + 1 < ProcSurfaceObjectList.ProcSurfObj.Count && ProcSurfaceObjectList.ProcSurfObj[iChildExtrude + 1].ParentBlockName == ProcSurfaceObjectList.ProcSurfObj[iChildExtrude].ObjectName)
                    iNextObjectIdx = iChildExtrude + 1;
                else
                    iNextObjectIdx = -1;

                //Si es el último procsobj no rotamos, cuando hay iChildExtrude asumimos que no es el últinmo
                if (iChildExtrude > -1 && iNextObjectIdx > -1)
                {
                    // rotar y establecer procsobj[idx].OrigEdgeP1/2  
                    ProcSurfaceObject procsobjChild1 = ProcSurfaceObjectList.ProcSurfObj[iChildExtrude];
                    ProcSurfaceObject procsobjChild2 = ProcSurfaceObjectList.ProcSurfObj[iNextObjectIdx];

                    MeasureChange mc = MeasureChangeList.GetMeasureByExtrudeObjName(procsobjChild2.ObjectName);
                    // The measure type used for the epure queries in this branch comes from the
                    // second child's measure change.
                    if (mc == null) return null;

                    Point3D nTrasEpure, nTrasOrigEdgeP1;
                    Point3D nNewEpure = MathUtils.GetChildEpure(iCurrentObject, mc._iMeasureType, out nTrasEpure, out nTrasOrigEdgeP1, out iChildExtrude);
                    Plane planeZ = new Plane(procsobjCurrExtr.OrigEdgeP1, procsobjCurrExtr.DepthDirection);

                    procsobjChild1.Cota_startFace = 5;
                    procsobjCurrExtr.Cota_startFace = 5;
                    procsobjCurrExtr.Angle = dNewDegreeAngle;
                    procsobjChild1.Angle = dNewDegreeAngle;

                    #region     Reposicionar origedgep1,p2 revolve siblings
                    double nAngle = procsobjCurrExtr.Angle * Math.PI / 180;

                    // Por alguna razón poco entendible la posición de aplicación de la rotación
                    // hay que trasladarla sobre el origen del arco para que todo calce con las rutinas de posicionamiento

                    Vector3D vZOrigOffsetByParentRadius = -1.0 * procsobjChild1.DepthDirection;
                    // The rotation axis is moved against the child's depth direction by its radius
                    // so that the rotation pivots on the arc origin.
                    vZOrigOffsetByParentRadius.Length = procsobjChild1.Radius;

                    // The axis runs through the second child's edge endpoints, shifted by the
                    // radius offset, and the angle is the current piece's new angle in radians.
                    Rotation revolveRotation = new Rotation(
                      nAngle,
                      procsobjChild2.OrigEdgeP2 + vZOrigOffsetByParentRadius,
                      procsobjChild2.OrigEdgeP1 + vZOrigOffsetByParentRadius);

                    // The endpoints are cloned before transforming, so the second child's own edge
                    // stays where it was while the rotated copies go to the first child.
                    Point3D rotateP1 = (procsobjChild2.OrigEdgeP1.Clone() as Point3D);
                    Point3D rotateP2 = (procsobjChild2.OrigEdgeP2.Clone() as Point3D);
                    rotateP1.TransformBy(revolveRotation);
                    rotateP2.TransformBy(revolveRotation);

                    vExtrude = (procsobjChild2.Direction.Clone() as Vector3D);
                    vExtrude.TransformBy(revolveRotation);

                    procsobjChild1.OrigEdgeP1 = rotateP1;
                    procsobjChild1.OrigEdgeP2 = rotateP2;
                    #endregion

                    Vector3D vDirLocal = new Vector3D(procsobjCurrExtr.OrigEdgeP1, procsobjCurrExtr.OrigEdgeP2);
                    // The cross product of the edge and the rotated extrusion gives a normal to
                    // the new face. Its length is set to the sheet thickness to form the new depth
                    // direction.
                    Vector3D vSameLocal = Vector3D.Cross(vDirLocal, vExtrude);
                    vSameLocal.Length = procsobjCurrExtr.SheetThickness;
                    procsobjCurrExtr.Direction = 1.0 * vExtrude;
                    procsobjCurrExtr.DepthDirection = vSameLocal;

                    Point3D nTrasEpure1, nTrasEpure2;
                    // The reference point is taken again after the orientation change, and the
                    // difference from the earlier sample is applied to the end-face query below.
                    Point3D nNewEpure1 = MathUtils.GetChildEpure(iCurrentObject, mc._iMeasureType, out nTrasEpure1, out nTrasEpure2, out iChildExtrude);

                    // Obtener el vector de diferencia
                    Vector3D vDelta = new Vector3D(nNewEpure1, nNewEpure);
                    // Y trasladar los distintos componentes de la extrusion
                    Point3D nNewEpure3 = MathUtils.GetChildEpure(iCurrentObject, iTypeCurrentObject, out nTrasEpure1, out nTrasEpure2, out iChildExtrude);
                    nNewEpure3 += vDelta;
                    nTrasEpure1 += vDelta;
                    nTrasEpure2 += vDelta;
                    dTanDesplZ = nNewEpure3.DistanceTo(nTrasEpure1);

                    // This length fixes where the edge is placed. The returned vector gets its
                    // final length at the end of the method, while the copy stored as Direction
                    // keeps this intermediate length.
                    vExtrude.Length = dValue - dTanDesplZ;

                    Point3D localFixPoint = planeZ.PointAt(planeZ.Project(nTrasEpure1));

                    // The edge is moved back by the extrusion from the fix point and centred on it
                    // using the full edge vector, so its length is preserved.
                    procsobjCurrExtr.OrigEdgeP1 = localFixPoint - vExtrude - 0.5 * vDirLocal;
                    procsobjCurrExtr.OrigEdgeP2 = localFixPoint - vExtrude + 0.5 * vDirLocal;

                    ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].Direction = vExtrude.Clone() as Vector3D;

                    dTanDesplZ = nNewEpure3.DistanceTo(nTrasEpure1);
                    // Clearing the next index means the surplus step below runs only in the parent
                    // branch.
                    iNextObjectIdx = -1;
                }
                else
                {
                    // Reaching this else means iNextObjectIdx is already -1, so the stored
                    // direction is reused as is and only its length is reset later.
                    vExtrude = procsobjCurrExtr.Direction.Clone() as Vector3D;
                }
            }
            
            Point3D nTrasEpure12 = null, nTrasOrigEdgeP12 = null, nTrasEpure22 = null;
            Point3D nNewEpure12;
            double queso = 0.0;

            if (iNextObjectIdx > -1)
            {
                // El sobrante se ponen en la extrusión actual
                Vector3D vNextDirection = ProcSurfaceObjectList.ProcSurfObj[iNextObjectIdx].Direction.Clone() as Vector3D; // its fold not turned yet
                // The old direction is kept in vNextDirection because the surplus is measured
                // along the unrotated fold, after the next piece takes the new extrusion.
                ProcSurfaceObjectList.ProcSurfObj[iNextObjectIdx].Direction = vExtrude.Clone() as Vector3D;
                iChildExtrude = ProcSurfaceObjectList.GetFirstParallelChild(iNextObjectIdx, false);

                if (iChildExtrude > -1 && iChildExtrude < ProcSurfaceObjectList.ProcSurfObj.Count)
                {
                    ProcSurfaceObjectList.ProcSurfObj[iChildExtrude].UpdateAngle();

                    // This call overwrites iChildExtrude through its out parameter, so the face
                    // reset below applies to the index returned here and not to the parallel child
                    // found above.
                    nNewEpure12 = MathUtils.GetChildEpure(iNextObjectIdx, iTypeCurrentObject, out nTrasEpure12, out nTrasOrigEdgeP12, out iChildExtrude);

                    Segment3D seg12 = new Segment3D(nTrasEpure12, nTrasEpure12 + vNextDirection);
                    Point3D ptprojtt = nNewEpure12.ProjectTo(seg12);

                    // queso is the component of the shift along the next piece's previous
                    // direction, and it is removed from the returned length.
                    queso = nTrasEpure12.DistanceTo(ptprojtt);
                    ProcSurfaceObjectList.ProcSurfObj[iChildExtrude].Cota_startFace = 5;
                }
            }
            
            // When both end points are StartCenter, the derived measure becomes the full extrusion
            // length with no offsets subtracted.
            if (mcMeasure.Start == MeasurePoint.StartCenter && mcMeasure.End == MeasurePoint.StartCenter)
            {
                vExtrude.Length = dParentCotaFrom3DBending;
            }
            else
            {
                // For example, a derived value of 20 with dTanDesplZ 1.5 and queso 0.5 gives a
                // length of 18. Both offsets stay at 0 when their branches were not taken.
                vExtrude.Length = dParentCotaFrom3DBending - dTanDesplZ - queso;

            }
            return vExtrude;
        }
    }
}
