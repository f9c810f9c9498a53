using System;
using System.Linq;
using System.Windows.Forms;
using Common;
using devDept.Eyeshot.Entities;
using UnfoldFileFormat;
using devDept.Geometry;
using UnfoldSettings;
using Color = System.Drawing.Color;

namespace ZenriVo
{
	/// <summary>
	/// Managing smooth corner mode
	/// </summary>
	public class SmoothCornerMode
	{
		/// <summary>
		/// Reference to main viewport of the application
		/// </summary>
		private DesignViewport singleViewportLayout;

		/// <summary>
		///Current location of 3D point of P when the mouse is moving
		/// </summary>
		private Point3D pCurrent;

		/// <summary>
		///ID of current ProcSurface that should be modified
		/// </summary>
		private string sCurrentObjectName;

		/// <summary>
		/// Indicates that the user is writing the smoothcorner radius value
		/// </summary>
		private bool _IsKeyboardWriting;

		public event SmoothcornerParametersResetHandler ParametersReset;

		/// <summary>
		/// Call this method when radius brackets, etc. has been changed 
		/// </summary>
		/// <param name="args"></param>
		public void OnParametersReset(SmoothCornerResetEventArgs args)
		{
			if (ParametersReset != null)
			{
				ParametersReset(args);
			}
		}

		/// <summary>
		///curve radius of the 1st flange having been processed
		/// </summary>
		private double dCurveRadius = 4;

		/// <summary>
		///3D position corresponding to the _LastLocation variable
		/// </summary>
		private Point3D _3DLocation;

		/// <summary>
		/// Last mouse location. This is used when a left click is done
		/// </summary>
		private System.Drawing.Point _LastLocation = new System.Drawing.Point() { X = int.MaxValue, Y = int.MaxValue };

		/// <summary>
		/// Id of the ProcSurface object hovered by the mouse before pressing the left click
		/// </summary>
		private string _LastProcSurfObj = "";

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="singleViewportLayout"></param>
		public SmoothCornerMode(DesignViewport singleViewportLayout)
		{
			this.singleViewportLayout = singleViewportLayout;
			// If parsing fails the out value is 0, which the check below turns into 4.
			// AllowDecimalPoint alone rejects signs and surrounding spaces, so "-3" or " 4" also
			// fall back to 4.
			double.TryParse(RegistryManager.RegistryMgr.GetParameter("FilletRadius", "4", false), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out dCurveRadius);
			// Stored radii of 0.1 or less are replaced by the default, as are unparsable ones.
			if (dCurveRadius <= 0.1)
			{
				dCurveRadius = 4;
			}
			singleViewportLayout.SetSmoothCornerRadius(dCurveRadius);
			if (!singleViewportLayout.Layers.Contains("smoothcorner_layer"))
			{
				singleViewportLayout.Layers.Add("smoothcorner_layer");
			}
			_IsKeyboardWriting = false;
		}

		/// <summary>
		/// Removes the layers used by this mode
		/// </summary>
		public void Dispose()
		{
			singleViewportLayout.ResetLayer("measure_layer");
			if (singleViewportLayout.Layers.Contains("smoothcorner_layer"))
			{
				singleViewportLayout.Layers.Remove("smoothcorner_layer");
			}
		}

		/// <summary>
		/// Process current ProcSurface by creating a smooth curve with current x and y bracket length
		/// </summary>
		/// <returns></returns>
		public int Process()
		{
			int ret = 0;
            if (pCurrent != null)
            {
                if (ProcSurfaceObjectList.AlterObject(sCurrentObjectName, pCurrent, null, dCurveRadius, 0, 1, null) == 0)
                {
                    ProcSurfaceObjectList.AddObjectToActionsList(sCurrentObjectName, ActionType.AT_ALTER_OBJECT);
                    // Saved only when AlterObject returned 0. It is written with two decimals in
                    // the invariant culture so that the constructor's parse can read it back, e.g.
                    // 3.456 is stored as "3.46".
                    RegistryManager.RegistryMgr.SaveParameter("FilletRadius", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", dCurveRadius), false);
                }
                // Cleared so that a second click commits nothing until a hover finds a new corner.
                pCurrent = null;
                sCurrentObjectName = null;
            }
			_IsKeyboardWriting = false;
			return ret;
		}

		/// <summary>
		/// Reset all datas
		/// </summary>
		public void Reset()
		{
			// Dispose removes the smoothcorner layer. MouseMove adds it again before drawing a
			// preview.
			Dispose();
			singleViewportLayout.Invalidate();
		}

		/// <summary>
		/// Reset Parameters
		/// </summary>
		public void ResetParameters()
		{
			dCurveRadius = 5;

			
			SmoothCornerResetEventArgs e = new SmoothCornerResetEventArgs();
			e.NewRadius = dCurveRadius;

			// Listeners receive the new radius through ParametersReset.
			OnParametersReset(e);
		}

		/// <summary>
		/// Management of mouse down event
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		public int MouseDown(MouseEventArgs e, bool bMultipleSelection)
		{
			int ret = 0;

			if (e.Button == MouseButtons.Left)
			{
				// Only the left button commits the previewed corner.
				Process();
			}
			return ret;
		}

		/// <summary>
		/// Management of mouse move event
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		public int MouseMove(MouseEventArgs e)
		{
			int ret = 0;
			System.Drawing.Point ptLocation = new System.Drawing.Point() { X = 0, Y = 0 };
			string sProcSurface = "";
			devDept.Eyeshot.Entities.Surface surfaceToOffsetEntry = null;
            bool bCornerBendManagementType = false;

			// A later NODATA or EXIT result overrides this flag.
			if (_IsKeyboardWriting)
			{
				ret = (int)ReturnFlag.NEED_MORE_DATA;
			}

			// A null e is a replay from SetSmoothCornerRadius that uses the last hovered point.
			// Over the toolbar neither branch runs, so sProcSurface stays empty and the result is
			// NODATA.
			if (e == null || !singleViewportLayout.ActiveViewport.ToolBar.Contains(e.Location))
			{
				if (e != null)
				{
					ptLocation = e.Location;
					devDept.Eyeshot.Environment.SelectedItem item = ObjectSelection.GetItemUnderMouseCursor(singleViewportLayout, ptLocation, true);
					if (item != null && item.Item != null && item.Parents != null && item.Parents.Count > 0)
					{
						sProcSurface = item.Parents.First().BlockName;
						if (!string.IsNullOrEmpty(sProcSurface))
						{
							_LastProcSurfObj = sProcSurface;
							_LastLocation = ptLocation;
							Point3D p = singleViewportLayout.ScreenToWorld(ptLocation);
							// If ScreenToWorld gives null, _3DLocation keeps the previous point.
							if (p != null)
							{ 
								_3DLocation = p.Clone() as Point3D;
							}
						}
					}
				}
				else
				{
					// int.MaxValue in both coordinates means that no surface has been hovered yet.
					if (_LastLocation.X != int.MaxValue && _LastLocation.Y != int.MaxValue)
					{
						ptLocation = _LastLocation;
						sProcSurface = _LastProcSurfObj;
					}
					else
					{
						// There is no mouse left click position, do nothing
						return 0;
					}
				}
			}

			if (!string.IsNullOrEmpty(sProcSurface) && _3DLocation != null)
			{
				//  ProcSurface overf which the mouse is currently over
				ProcSurfaceObject ps = ProcSurfaceObjectList.getProcSurObjByName(sProcSurface);
				if (ps != null)
				{		
					if (!ps.FoldingObject)
					{ 
						if (singleViewportLayout.Blocks.Contains(sProcSurface))
						{
							double dTolerance = UserMode._dTolerance;
							// These planes lie at the two depth faces of the ProcSurface, with
							// outward normals. bPrevPlane is true when the mouse point is nearer
							// the OrigEdgeP1 face. Project followed by PointAt gives the foot of
							// the perpendicular, so each distance is the distance to that plane.
							Plane pOriginPrevPlane = new Plane(ps.OrigEdgeP1, -1d * ps.DepthDirection);
                            Plane pOriginNextPlane = new Plane(ps.OrigEdgeP1 + ps.DepthDirection, ps.DepthDirection);
                            Point2D ptPrevProject = pOriginPrevPlane.Project(_3DLocation);
                            Point2D ptNextProject = pOriginNextPlane.Project(_3DLocation);
                            bool bPrevPlane = pOriginPrevPlane.PointAt(ptPrevProject).DistanceTo(_3DLocation) < pOriginNextPlane.PointAt(ptNextProject).DistanceTo(_3DLocation);
                            Vector3D depthDirection = ps.DepthDirection.Clone() as Vector3D;
                            depthDirection.Normalize();
                            // Get the plane the mouse is located
                            foreach (var item in singleViewportLayout.Blocks[sProcSurface].Entities)
							{
								// The type name must match exactly, so subclasses of PlanarSurface
								// are skipped. The first surface whose normal matches that face's
								// outward normal within tolerance is taken. If none matches, null
								// is passed on.
								if (item.GetType().Name == "PlanarSurface")
								{
									PlanarSurface ps1 = item as PlanarSurface;
                                    // check if the entity is on the plane the mouse is located
                                    if ((bPrevPlane && CustomLib3D.DistanceTo(ps1.Plane.AxisZ, -1*depthDirection) < dTolerance )||
                                         (!bPrevPlane && CustomLib3D.DistanceTo(ps1.Plane.AxisZ, depthDirection) < dTolerance)) 
                                    {
										surfaceToOffsetEntry = ps1;
										break;
									}
								}
							}
						
							
							Point3D location = ProcSurfaceObjectList.FindClosestCorner(_3DLocation, surfaceToOffsetEntry, sProcSurface);                           
							
							//  Location has been found
							if (location != null)
							{
								Point3D centerPoint = ProcSurfaceObjectList.GetCornerCurve(sProcSurface, location, dCurveRadius, ref bCornerBendManagementType);
								if (centerPoint == null)
								{
									double dRadius = 0;
									// location has not been found, try to edit smoothcorner radius
									centerPoint = ProcSurfaceObjectList.GetCornerCurveAndAdaptRadius(sProcSurface, location, dCurveRadius, ref bCornerBendManagementType, ref dRadius);
                                    if (!bCornerBendManagementType && centerPoint != null)
                                    {
										dCurveRadius = dRadius;

										// Update the value of the radius in inspection mode
										SmoothCornerResetEventArgs e1 = new SmoothCornerResetEventArgs();
										e1.NewRadius = dCurveRadius;
										OnParametersReset(e1);
									}
								}
								if (centerPoint != null)
								{
									pCurrent = location;
									sCurrentObjectName = sProcSurface;
									// Recreate the smoothcorner layer
									if (singleViewportLayout.Layers.Contains("smoothcorner_layer"))
									{
										singleViewportLayout.Layers.Remove("smoothcorner_layer");
									}
									singleViewportLayout.Layers.Add("smoothcorner_layer");

                                    // Get the depth direction of the selected procsurface                                    
                                    Vector3D vDepth = ProcSurfaceObjectList.getProcSurfObjDepthDirection(sCurrentObjectName);
                                    // A zero radius can be reached through SetSmoothCornerRadius,
                                    // and it yields no preview.
                                    if(vDepth != null && dCurveRadius > 0)
                                    {
										// Create the 2 planar surfaces
										Circle cLine = new Circle(new Plane(centerPoint, vDepth), centerPoint, dCurveRadius);
										NoZFightPlanarSurface planarSurface1 = new NoZFightPlanarSurface(CustomLib3D.CreatePlanarSurface(cLine, new Plane(centerPoint, vDepth)));
										// This disc is offset by the unnormalised depth vector, so
										// the two discs lie on both faces of the ProcSurface.
										NoZFightPlanarSurface planarSurface2 = new NoZFightPlanarSurface(CustomLib3D.CreatePlanarSurface(cLine, new Plane(centerPoint + vDepth, vDepth)));

										// Add the planar surfaces
										Color cColor = Color.FromArgb(128, 0, 255, 0);
										planarSurface1.Selectable = false;
										planarSurface2.Selectable = false;
										singleViewportLayout.Entities.Add(planarSurface1, "smoothcorner_layer", cColor);
										singleViewportLayout.Entities.Add(planarSurface2, "smoothcorner_layer", cColor);
										DrawMesure(cLine, vDepth);
										singleViewportLayout.Invalidate();
                                    }
                                    else
                                    {
										ret = (int)ReturnFlag.NODATA;
                                    }
								}
								else
								{
									ret = (int)ReturnFlag.NODATA;
								}
							}
							else
							{
								ret = (int)ReturnFlag.NODATA;
							}
						}
					}					
				}
			}
			else
			{
				ret = (int)ReturnFlag.NODATA;
			}

			if (bCornerBendManagementType)
			{
				singleViewportLayout.ResetLayer("smoothcorner_layer");
				singleViewportLayout.ResetLayer("measure_layer");
				ret = (int)ReturnFlag.EXIT;
			}

			return ret;
		}

		/// <summary>
		/// Draw radius information
		/// </summary>
		/// <param name="circle"></param>
		private void DrawMesure(devDept.Eyeshot.Entities.Circle circle, Vector3D vNormal)
		{
			// The layer is reset before the new dimension is added.
			singleViewportLayout.ResetLayer("measure_layer");
			Circle newCircle = circle.Clone() as Circle;
			{
				// The circle is moved by the same depth vector so that the dimension sits on the
				// second disc.
				newCircle.Translate(vNormal);
				// For a domain of 0 to 2π this is π/4, a point 45° round the circle.
				Point3D midPoint = newCircle.PointAt((circle.Domain.t0 + circle.Domain.t1) / 8);
                Vector3D depthDirection = new Vector3D(newCircle.Center, midPoint);
                // The text goes at least 30 units beyond the rim. With radius 4 it sits 34 from
                // the centre; with radius 50 it sits 100 from the centre.
                if (depthDirection.Length < 30)
                {
                    depthDirection.Length = 30;
                }
                Point3D textPosition = midPoint + depthDirection;
                NoZFightRadialDim radialDimension = new NoZFightRadialDim(new RadialDim(newCircle, textPosition, 10));
				// The dimension's own text is blanked. EntityData tags it as ttSmoothCornerRadius
				// at the same text position.
				radialDimension.TextOverride = " ";
                radialDimension.TextPrefix = "";
                radialDimension.ArrowheadSize = singleViewportLayout.MeasureArrowHeadSize;
			
				OverlayTextPosition ent = new OverlayTextPosition() { TextType = OverlayTextType.ttSmoothCornerRadius, InsertionPoint = textPosition, ForcedValue = "" };

				radialDimension.EntityData = ent;

				singleViewportLayout.Entities.Add(radialDimension, "measure_layer", Color.Black);
			}
		}

		public int SetSmoothCornerRadius(double value)
		{
			_IsKeyboardWriting = true;
			// Negative values are ignored, but the keyboard flag is still set and stays set until
			// Process. The replay redraws the last hovered corner with the new radius.
			if (value >= 0)
			{
				dCurveRadius = value;
				MouseMove(null);
			}
			return 0;
		}
	}
}
