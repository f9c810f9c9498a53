/*
 * Computes the extrusion vector for a pulled part in bending work from a measured value, the bend
 * edge, the bend angle and the depth direction. ComputeExtrudePart reads the shared static
 * ProcSurfaceObjectList.ProcSurfObj list, SettingsManager._settings and UserMode. For an existing
 * non-folding object it scales the object's own Direction. Otherwise the measure type picks a
 * MathUtils construction that gives the vector's direction, and its length comes from dValue with
 * trigonometric and sheet-thickness terms. The result is then checked against the object's
 * previous fold vector and corrected by the first child object hung from it.
 */
using Common.Log;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using ZenriVo;
using ProfirstDataBaseManager;
using System;
using System.Linq;
using UnfoldFileFormat;
using UnfoldSettings;

namespace ZenriVo
{
	public partial class PullMode
	{
		/// <summary>
		/// Returns null when dRadAngle is negative, when the MathUtils helper gives no point, when
		/// iMeasureType matches no case, or when the result is shorter than the fold vector checked
		/// below. iCurrentObject -1 means there is no current object, and index 0 is treated as the
		/// root object in the length formulas.
		/// </summary>
		public Vector3D ComputeExtrudePart(int iCurrentObject, int iMeasureType, double dValue, Segment3D sCurrentSeg, double dRadAngle, Vector3D vOrientedDepthDirectionParent)
		{
			Vector3D RetValue = null;           
            Point3D PtOne = null;
            Vector3D PtTwo = null;
            Point3D PtOneSeg, PtTwoSeg;
            PtOneSeg = PtTwoSeg = null;
            // This check runs before any list access, so a negative angle never reaches the list
            // lookups.
            if (dRadAngle < 0.0)
                return null;
			// These seven measure types change how the child corrections are chosen further down.
			bool IsVirola = (iMeasureType == 8) || (iMeasureType == 9) || (iMeasureType == 10) || (iMeasureType == 12) || (iMeasureType == 14) || (iMeasureType == 17) || (iMeasureType == 19);
			Settings mySettings = SettingsManager._settings;
			// Only an index of -1 or more reads the list; -1 falls back to the interior radius in
			// the settings.
			double dRadSurf=iCurrentObject > -1? ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].Radius : mySettings.dInteriorRadius;
			// With an empty list, the thickness falls back to the Ep value in the settings.
			double dSheetThicknessParent = ProcSurfaceObjectList.ProcSurfObj.Count() > 0 ? ProcSurfaceObjectList.ProcSurfObj[0].SheetThickness : mySettings.Ep;
			// Object 0, index -1 and folding objects all go to the measure-type switch instead.
			if(iCurrentObject > 0 && !ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].FoldingObject)
			{
				// Working on a clone means setting Length leaves the stored Direction unchanged.
				RetValue=ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].Direction.Clone() as Vector3D;
				RetValue.Length = dValue;
				int index = iCurrentObject;
                // Only the first child with start face 2 or 4 under a listed measure type is used;
                // the loop breaks even when the inner epure helper returns null.
                foreach (ProcSurfaceObject obj in ProcSurfaceObjectList.ProcSurfObj)
					if (obj.ParentBlockName == ProcSurfaceObjectList.ProcSurfObj[index].ObjectName)
					{
						if (obj.Cota_startFace == 2 && IsVirola || obj.Cota_startFace == 4 && IsVirola)
						{
							Segment3D currentCota = new Segment3D(obj.OrigEdgeP1, obj.OrigEdgeP2);
							// obj.Angle is stored in degrees and is converted to radians for the
							// helper.
							PtOneSeg = MathUtils.ComputeEpureINT(currentCota, obj.Angle * Math.PI / 180.0, obj.Radius, ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].DepthDirection, out PtOne, out PtTwo);
							if (PtOneSeg != null)
							{
								PtTwoSeg = MathUtils.ComputeEpureEXT(currentCota, obj.Angle * Math.PI / 180.0, obj.Radius, ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].DepthDirection, out PtOne, out PtTwo);
								// Projecting the outer point onto the plane through the inner
								// point, with the depth direction as its normal, keeps only their
								// in-plane distance. For example, dValue 100 with a distance of 3
								// gives 103 for face 2 and 97 for face 4.
								Plane myPlane = new Plane(PtOneSeg, ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].DepthDirection);
								Point2D refPoint = myPlane.Project(PtTwoSeg);
								Point3D res2d = myPlane.PointAt(refPoint);
								RetValue.Length = obj.Cota_startFace == 2 ? RetValue.Length + PtOneSeg.DistanceTo(res2d) : RetValue.Length - PtOneSeg.DistanceTo(res2d);
							}
							break;
						}
					}
						
			}
            else
			{
				// Each case builds the direction from the helper's points. A measure type with no
				// case leaves RetValue null.
				switch(iMeasureType)
				{
						
					case 8:
						// For the root the length is |dValue|; for other objects the helper's own
						// span is subtracted, so dValue 50 with a span of 10 gives 40.
						PtOneSeg = MathUtils.ComputeEpureEXT(sCurrentSeg, dRadAngle, dRadSurf, vOrientedDepthDirectionParent, out PtOne, out PtTwo);
						if (PtOneSeg != null)
						{
							RetValue = new Vector3D(PtOneSeg, PtOne);
							RetValue.Length = iCurrentObject == 0 ? Math.Abs(dValue) : Math.Abs(dValue - new Vector3D(PtOneSeg, PtOne).Length);
						}
						break;
					case 9:
						// PtOne and PtTwo are passed by ref here, which is why they are
						// initialised to null above.
						PtOneSeg = MathUtils.ComputeTanEXT(sCurrentSeg, dRadAngle, dRadSurf, vOrientedDepthDirectionParent, ref PtOne, ref PtTwo);
						if (PtOneSeg != null)
						{
							// PtTwo is a vector, so this is the plane through PtOne with PtTwo as
							// its normal; the direction runs from PtOneSeg's projection on it to
							// PtOne.
							Plane myPlane = new Plane(PtOne, PtTwo);
							Point2D refPoint = myPlane.Project(PtOneSeg);
							Point3D res = myPlane.PointAt(refPoint);
							RetValue = new Vector3D(res, PtOne);
							RetValue.Length = iCurrentObject == 0 ? Math.Abs(dValue) : Math.Abs(dValue - new Vector3D(res, PtOne).Length);
						}
							break;
					case 10:
						PtOneSeg = MathUtils.ComputeEpureEXT(sCurrentSeg, dRadAngle, dRadSurf, vOrientedDepthDirectionParent, out PtOne, out PtTwo);
						if (PtOneSeg != null)
						{
							RetValue = new Vector3D(PtOneSeg, PtOne);
							// Unlike the other cases, the length here is |dValue| whether or not
							// the object is the root.
							RetValue.Length = Math.Abs(dValue);
						}
							break;
					case 11:
						PtOneSeg = MathUtils.ComputeEpureINT(sCurrentSeg, dRadAngle, dRadSurf, vOrientedDepthDirectionParent, out PtOne, out PtTwo);
						if (PtOneSeg != null)
						{
							RetValue = new Vector3D(PtOneSeg, PtOne);
							RetValue.Length = iCurrentObject == 0 ? Math.Abs(dValue) : Math.Abs(dValue - new Vector3D(PtOneSeg, PtOne).Length);
						}
							break;
					case 12:
						PtOneSeg = MathUtils.ComputeMilieuEXT(sCurrentSeg, dRadAngle, dRadSurf, vOrientedDepthDirectionParent, ref PtOne, ref PtTwo);
						if (PtOneSeg != null)
						{
							Plane myPlane = new Plane(PtOne, PtTwo);
							Point2D refPoint = myPlane.Project(PtOneSeg);
							Point3D res = myPlane.PointAt(refPoint);
							RetValue = new Vector3D(res, PtOne);
							RetValue.Length = iCurrentObject == 0 ? Math.Abs(dValue) : Math.Abs(dValue - new Vector3D(res, PtOne).Length);
						}
						break;
					case 13:
						PtOneSeg = MathUtils.ComputeMilieuINT(sCurrentSeg, dRadAngle, dRadSurf, vOrientedDepthDirectionParent, ref PtOne, ref PtTwo);
						if (PtOneSeg != null)
						{
							Plane myPlane = new Plane(PtOne, PtTwo);
							Point2D refPoint = myPlane.Project(PtOneSeg);
							Point3D res = myPlane.PointAt(refPoint);
							RetValue = new Vector3D(res, PtOne);
							RetValue.Length = iCurrentObject == 0 ? Math.Abs(dValue) : Math.Abs(dValue - new Vector3D(res, PtOne).Length);
						}
						break;
					case 14:
						PtOneSeg = MathUtils.ComputeEpureEXT(sCurrentSeg, dRadAngle, dRadSurf, vOrientedDepthDirectionParent, out PtOne, out PtTwo);
						if (PtOneSeg != null)
						{
							RetValue = new Vector3D(PtOneSeg, PtOne);
							double dValueSheet = 0.0, dSheetAngle;
							Vector3D VectAxis1, VectAxis2,VectorDD; 
							// Plate rolling: for the root, the angle is taken to whichever GetAxes
							// axis lies nearer. A near-right angle keeps dValue; otherwise dValue
							// is divided by its cosine.
							if (UserMode.EDesignMode == ModeType.plateRolling)
							{
								if (iCurrentObject == 0)
								{
									Vector3D VectorAux = RetValue.Clone() as Vector3D;
									VectorAux.Normalize();
									MathUtils.GetAxes(iCurrentObject, out VectAxis1, out VectAxis2);
									dSheetAngle = CustomLib3D.AngleBetween(VectorAux, (CustomLib3D.DistanceTo(VectorAux,VectAxis1) < CustomLib3D.DistanceTo(VectorAux, VectAxis2) ? VectAxis1 : VectAxis2));
									dValueSheet = Math.Abs(dSheetAngle - Math.PI / 2) < UserMode._dTolerance ? dValue : dValue / Math.Cos(dSheetAngle);
								}
								else
								{
									VectorDD = RetValue.Clone() as Vector3D;
									Vector3D VectorAxisZInv = -1 * Vector3D.AxisZ; // Eje Z invertido
									dSheetAngle = CustomLib3D.AngleBetween(VectorDD, VectorAxisZInv);
									// The angle to -Z is folded into [0, π/2] before dividing by
									// its sine.
									dSheetAngle = dSheetAngle > Math.PI / 2 ? Math.PI - dSheetAngle : dSheetAngle;
									dValueSheet = dValue / Math.Abs(Math.Sin(dSheetAngle));
								}
							}
							else // Trabajo habitual
							{
								// For example, dRadAngle π/3 has a cosine of 0.5, so dValue 10
								// becomes 20.
								if (dRadAngle < Math.PI / 2)
								{
									dValueSheet = dValue / Math.Abs(Math.Cos(dRadAngle));
								}
								else
								{
									dValueSheet = dValue / Math.Abs(Math.Cos(Math.PI - dRadAngle));
								}
							}
							// For a non-root object, RetValue.Length still holds the helper's span
							// at this point, and it is subtracted here.
							RetValue.Length = iCurrentObject == 0 ? Math.Abs(dValueSheet) : Math.Abs(dValueSheet - RetValue.Length);
						}
							break;
					case 15:
						PtOneSeg = MathUtils.ComputeEpureEXT(sCurrentSeg, dRadAngle, dRadSurf, vOrientedDepthDirectionParent, out PtOne, out PtTwo);
						if (PtOneSeg != null)
						{
							RetValue = new Vector3D(PtOneSeg, PtOne);
							double dValueSheet = 0.0, dSheetAngle; 
							Vector3D VectAxis1, VectAxis2,VectorDD;
							if (UserMode.EDesignMode == ModeType.plateRolling) // Se implementa para volcado de griegas sobre plegado a partir de seccion
							{
								if (iCurrentObject == 0) // Antecesor
								{
									Vector3D VectorAux = RetValue.Clone() as Vector3D;
									VectorAux.Normalize();
									MathUtils.GetAxes(iCurrentObject, out VectAxis1, out VectAxis2);
									dSheetAngle = CustomLib3D.AngleBetween(VectorAux, (CustomLib3D.DistanceTo(VectorAux, VectAxis1) < CustomLib3D.DistanceTo(VectorAux, VectAxis2) ? VectAxis1 : VectAxis2));
									// At a near-right angle only Ep is removed; otherwise the
									// thickness offsets are projected through the sine, cosine and
									// tangent of the axis angle.
									dValueSheet = Math.Abs(dSheetAngle - Math.PI / 2) < UserMode._dTolerance ? dValue - mySettings.Ep : (dValue + mySettings.Ep / Math.Sin(dSheetAngle)) / Math.Cos(dSheetAngle) - mySettings.Ep / Math.Tan(dSheetAngle);
								}
								else // No antecesor
								{
									// The parent's Cota_startFace decides which thickness formula
									// applies below.
									int iParentObject = ProcSurfaceObjectList.getProcSurfParentIndex(iCurrentObject);
									VectorDD = RetValue.Clone() as Vector3D;
									VectorDD.Normalize(); // Vector director unitario.
									MathUtils.GetAxes(iCurrentObject, out VectAxis1, out VectAxis2);
									dSheetAngle = CustomLib3D.AngleBetween(VectorDD, CustomLib3D.DistanceTo(VectorDD, VectAxis1) < CustomLib3D.DistanceTo(VectorDD, VectAxis2) ? VectAxis1 : VectAxis2); // Angulo entre direccion de plegado y direccion de eje chapa mas cercano
									dSheetAngle = dSheetAngle > Math.PI / 2 ? Math.PI - dSheetAngle : dSheetAngle; // Si el angulo sobrepasa PI/2 se normaliza a 0,PI/2
									double tolerance = UserMode._dTolerance;
									if (dRadAngle<Math.PI/2) // Si angulo positivo // Tener en cuenta orientacion de plegado.
									{
										// A child on the same start face as its parent uses the
										// complement of the axis angle.
										if (ProcSurfaceObjectList.ProcSurfObj[iParentObject].Cota_startFace == ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].Cota_startFace)
										{
											double dSheetAngleAux = Math.Abs(Math.PI / 2 - dSheetAngle);
											dValueSheet = (dValue + mySettings.Ep / Math.Cos(dSheetAngleAux)) / Math.Sin(dSheetAngleAux) - mySettings.Ep * Math.Tan(dSheetAngleAux);
										}
										else
											dValueSheet = dValue / Math.Sin(dSheetAngle) - mySettings.Ep / Math.Tan(dSheetAngle);
									}
									else // Si angulo negativo
									{
										// A parent at index 0 is always handled as if it were on
										// the same side.
										if (iParentObject == 0 || ProcSurfaceObjectList.ProcSurfObj[iParentObject].Cota_startFace == ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].Cota_startFace) // Mismo lado respecto padre
											dValueSheet = (dValue + mySettings.Ep / Math.Abs(Math.Cos(dSheetAngle))) / Math.Abs(Math.Sin(dSheetAngle)) - mySettings.Ep * Math.Abs(Math.Tan(dSheetAngle));
										else// Distinto lado respecto a chapa proyectado
										{
											// When the direction is nearly along the axis, dValue
											// is used as is. This also keeps the division by a
											// sine near zero from happening.
											if(dSheetAngle<tolerance) // Tangentes
												dValueSheet = dValue;
											else
												dValueSheet = dValue / Math.Abs(Math.Sin(dSheetAngle)) + mySettings.Ep*Math.Abs((Math.Cos(dSheetAngle)/Math.Sin(dSheetAngle)));
										}
									}
								}
							}
							else // Operacion habitual
							{
								if (dRadAngle < Math.PI / 2)
								{
									// For example, dRadAngle π/6 with dValue 10 and thickness 2
									// gives (10 − 2·0.5)/0.866 ≈ 10.39.
									dValueSheet = (dValue - dSheetThicknessParent * Math.Abs(Math.Sin(dRadAngle))) / Math.Abs(Math.Cos(dRadAngle));
								}
								else
								{
									// Obtuse angles are handled through their supplement, so the
									// cosine stays positive.
									double dRadSup = Math.PI - dRadAngle;
									dValueSheet = (dValue + dSheetThicknessParent * Math.Sin(dRadSup)) / Math.Cos(dRadSup);
								}
							}
							RetValue.Length = iCurrentObject == 0 ? Math.Abs(dValueSheet) : Math.Abs(dValueSheet - RetValue.Length);
						}
						break;
					case 16:
						PtOneSeg = MathUtils.ComputeEpureINT(sCurrentSeg, dRadAngle, dRadSurf, vOrientedDepthDirectionParent, out PtOne, out PtTwo);
						if (PtOneSeg != null)
						{
							RetValue = new Vector3D(PtOneSeg, PtOne);
							// At dRadAngle π/2 the sine is 1, so the length equals dValue for the
							// root.
							RetValue.Length = iCurrentObject == 0 ? Math.Abs(dValue/Math.Sin(dRadAngle)) : Math.Abs(dValue/Math.Abs(Math.Sin(dRadAngle)) - RetValue.Length);
						}
							break;
					case 17:
						PtOneSeg = MathUtils.ComputeEpureEXT(sCurrentSeg, dRadAngle, dRadSurf, vOrientedDepthDirectionParent, out PtOne, out PtTwo);
						if (PtOneSeg != null)
						{
							RetValue = new Vector3D(PtOneSeg, PtOne);
							// The parent's thickness is added to dValue before dividing by the
							// sine.
							RetValue.Length = iCurrentObject == 0 ? Math.Abs((dValue+dSheetThicknessParent)/Math.Sin(dRadAngle)) : Math.Abs((dValue+dSheetThicknessParent)/Math.Abs(Math.Sin(dRadAngle)) - RetValue.Length);
						}
						break;
					case 18:
						PtOneSeg = MathUtils.ComputeEpureINT(sCurrentSeg, dRadAngle, dRadSurf, vOrientedDepthDirectionParent, out PtOne, out PtTwo);
						if (PtOneSeg != null)
						{
							RetValue = new Vector3D(PtOneSeg, PtOne);
							// The root uses the Ep value from the settings as an extra tangent
							// term, while non-root objects subtract the parent's thickness.
							RetValue.Length = iCurrentObject == 0 ? (Math.Abs(dValue/Math.Sin(dRadAngle))+Math.Abs(mySettings.Ep/Math.Tan(dRadAngle))) : Math.Abs((dValue -dSheetThicknessParent)/Math.Abs(Math.Sin(dRadAngle)) - RetValue.Length);
						}
						break;
					case 19:
						PtOneSeg=MathUtils.ComputeEpureEXT(sCurrentSeg, dRadAngle, dRadSurf, vOrientedDepthDirectionParent, out PtOne, out PtTwo);
						if (PtOneSeg != null)
						{
							RetValue = new Vector3D(PtOneSeg, PtOne);
							RetValue.Length = iCurrentObject == 0 ? Math.Abs(dValue / Math.Sin(dRadAngle)) : Math.Abs(dValue/Math.Sin(dRadAngle) - RetValue.Length);
						}
						break;
				}
                // The root reads its own entry; every other index, including -1, reads the entry
                // after it.
                int index = iCurrentObject == 0 ? iCurrentObject : iCurrentObject + 1;
                // vecPrev is computed even when RetValue is null. A result shorter than vecPrev is
                // rejected with null.
                ProcSurfaceObjectList.ProcSurfObj[index].ComputeVectorFromFoldingMeasureType(out var vecPrev, out var vecPost);
                if(RetValue!=null && vecPrev.Length>RetValue.Length)
                    return null;
                // CORRECCIÓN DE COTAS TRAS PINZAS
                if (iCurrentObject > -1 && RetValue!=null)
                {
                    // The loop looks for children of the entry at index, and the first child that
                    // qualifies ends it.
                    foreach (ProcSurfaceObject obj in ProcSurfaceObjectList.ProcSurfObj)
                        if (obj.ParentBlockName == ProcSurfaceObjectList.ProcSurfObj[index].ObjectName)
                        {
                            // For these measure types the first child found always ends the loop.
                            // Only types 12, 13, 16 and 18 adjust, and only when both the child
                            // and the current object start on face 2.
                            if (iMeasureType == 11 || iMeasureType == 12 || iMeasureType == 13 || iMeasureType == 15 || iMeasureType == 16 || iMeasureType==18) // Epure interior
                            {
                                if (iMeasureType != 11 && iMeasureType != 15)
                                {
                                    if (obj.Cota_startFace == 2 && obj.Cota_startFace == ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].Cota_startFace)
                                    {
                                        Vector3D VectorDD = -1 * RetValue;
                                        Vector3D VectorAngleFold = obj.Direction.Clone() as Vector3D;
                                        // The fold angle is measured between the reversed result
                                        // and the child's direction, and is then fed to both epure
                                        // helpers.
                                        double dAngleFold = CustomLib3D.AngleBetween(VectorDD, VectorAngleFold);
                                        PtOneSeg = MathUtils.ComputeEpureINT(new Segment3D(obj.OrigEdgeP1, obj.OrigEdgeP2), dAngleFold, obj.Radius, ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].DepthDirection, out PtOne, out PtTwo); // metodo epure interior
                                        Point3D PtOneSegExt = MathUtils.ComputeEpureEXT(new Segment3D(obj.OrigEdgeP1, obj.OrigEdgeP2), dAngleFold, obj.Radius, ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].DepthDirection, out PtOne, out PtTwo); // metodo epure exterior
                                        if (PtOneSeg != null && PtOneSegExt != null)
                                        {
                                            // Epure interior - epure exterior = dValue
                                            Plane myPlane = new Plane(PtOneSegExt, ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].DepthDirection);
                                            Point2D refPoint = myPlane.Project(PtOneSeg);
                                            Point3D res = myPlane.PointAt(refPoint);
                                            // The result grows by the in-plane distance from the
                                            // outer epure point to the inner one.
                                            RetValue.Length = RetValue.Length + PtOneSegExt.DistanceTo(res);
                                        }
                                        break;
                                    }
                                }
                                break;
                            }
                            // Type 14 on the root is excluded from the face-2 correction.
                            if (IsVirola && obj.Cota_startFace == 2 && (iCurrentObject != 0 || iMeasureType != 14) || !IsVirola && obj.Cota_startFace == 2 && obj.Cota_startFace == ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].Cota_startFace)
							{
								// The cross product of the parent edge and the helper direction
								// from the switch gives a vector normal to both, which is scaled
								// to the sheet thickness. Added to the edge midpoint together with
								// RetValue, it gives the raised end point.
								Vector3D VectorParentPoints = Vector3D.Cross(new Vector3D(ProcSurfaceObjectList.ProcSurfObj[index].OrigEdgeP1, ProcSurfaceObjectList.ProcSurfObj[index].OrigEdgeP2), new Vector3D(PtOneSeg, PtOne));
								Point3D ptMd = (new Segment3D(ProcSurfaceObjectList.ProcSurfObj[index].OrigEdgeP1, ProcSurfaceObjectList.ProcSurfObj[index].OrigEdgeP2)).MidPoint;
								VectorParentPoints.Length = ProcSurfaceObjectList.ProcSurfObj[index].SheetThickness;
                                Point3D PtExtrusionUp = ptMd + VectorParentPoints + RetValue;
								Point3D PtOneExt = MathUtils.ComputeEpureEXTFromEpureINT(iCurrentObject, PtExtrusionUp, RetValue);
								if (PtOneExt != null)
								{
									Plane myPlane = new Plane(PtExtrusionUp, VectorParentPoints);
									Point2D refPoint = myPlane.Project(PtOneExt);
									Point3D res = myPlane.PointAt(refPoint);
									// The in-plane distance to the outer epure point is added,
									// which lengthens the vector.
									RetValue.Length += PtExtrusionUp.DistanceTo(res);
								}
								break;
							}
							else if (obj.Cota_startFace == 4)
							{
								Vector3D VectorDD = -1 * RetValue;
								Vector3D VectorAngleFold = obj.Direction.Clone() as Vector3D;
								double dAngleFold = CustomLib3D.AngleBetween(VectorDD, VectorAngleFold);
								PtOneSeg = MathUtils.ComputeEpureINT(new Segment3D(obj.OrigEdgeP1, obj.OrigEdgeP2), dAngleFold, obj.Radius, ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].DepthDirection, out PtOne, out PtTwo); // metodo epure interior
								Point3D PtOneSegExt = MathUtils.ComputeEpureEXT(new Segment3D(obj.OrigEdgeP1, obj.OrigEdgeP2), dAngleFold, obj.Radius, ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].DepthDirection, out PtOne, out PtTwo); // metodo epure exterior
								if (PtOneSegExt != null)
								{
									// Epure interior - epure exterior = dValue
									Plane myPlane = new Plane(PtOneSeg, ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].DepthDirection);
									Point2D refPoint = myPlane.Project(PtOneSegExt);
									Point3D res = myPlane.PointAt(refPoint);
									RetValue.Length -= PtOneSeg.DistanceTo(res);
								}
								break;
							}
						}
				}
				
			}
			// This is null in every rejection case described above.
			return RetValue;
		}
	}
}
