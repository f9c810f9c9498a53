/*
 * Runs an interactive chamfer tool in a 3D design viewport: while the mouse moves it finds the
 * nearest open corner on a block's planar face and previews the chamfer with lines and two
 * measurements. A left click (Process) commits the previewed corner and sizes to the surface
 * object list and saves the sizes to the registry. A right click swaps the two sizes, and typed
 * values come in through SetChamfer0 and SetChamfer1. Each of these re-runs MouseMove with a null
 * argument, which reuses the last hovered object and point. ParametersReset tells listeners
 * whenever the code changes the sizes itself.
 */
using Common.RegistryManager;
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using devDept.Eyeshot; using devDept.Eyeshot.Entities; using devDept.Geometry;
using UnfoldFileFormat;
using UnfoldSettings;
namespace ZenriVo 
{
	public class ChamferMode
	{
		private DesignViewport singleViewportLayout;
		private double dChamfer0 = 0.0;
		private double dChamfer1 = 0.0;
		private Segment3D edge0 = null;
		private Segment3D edge1 = null;
		private Point3D pCorner = null;
		private string _sCurrentObjectName = null;
		private bool _IsKeyboardWriting = false;
		public event ChamferParametersResetHandler ParametersReset;
		public void OnParametersReset(ChamferParametersResetEventArgs args)
		{
			if ((ParametersReset != null))
			{
				ParametersReset(args);
			}
		}
		
		
		
		
		public ChamferMode(DesignViewport singleViewportLayout)
		{
			this.singleViewportLayout = singleViewportLayout;
			// If a registry value does not parse, TryParse sets the output to 0, so the check
			// below replaces it with 10.
			dChamfer0 = UserMode.GetGridStep();
			dChamfer1 = dChamfer0;
			Double.TryParse(RegistryMgr.GetParameter("ChamferDim0", "10", false), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dChamfer0);
			Double.TryParse(RegistryMgr.GetParameter("ChamferDim1", "10", false), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dChamfer1);
			// Sizes of 0.1 or less fall back to 10, so the first preview never shows a near-zero
			// chamfer.
			if (dChamfer0 <= 0.1)
			{
				dChamfer0 = 10.0;
			}
			if (dChamfer1 <= 0.1)
			{
				dChamfer1 = 10.0;
			}
			singleViewportLayout.SetChamfer(dChamfer0, dChamfer1);
			if (!singleViewportLayout.Layers.Contains("chamfer_layer"))
			{
				singleViewportLayout.Layers.Add("chamfer_layer");
			}
			_IsKeyboardWriting = false;
			pCorner = null;
			edge0 = null;
			edge1 = null;
		}
		
		public void Dispose()
		{
			singleViewportLayout.ResetLayer("measure_layer");
			if (singleViewportLayout.Layers.Contains("chamfer_layer"))
			{
				singleViewportLayout.Layers.Remove("chamfer_layer");
			}
		}

		public int Process()
		{
			int nRetVal = 0;
			// pCorner is set only by a successful MouseMove preview, so clicking before one exists
			// commits nothing.
			if ((pCorner != null) && (dChamfer0 >= 0.0) && (dChamfer1 >= 0.0))
			{

				ProcSurfaceObjectList.AlterObject(_sCurrentObjectName, pCorner, null, dChamfer0, dChamfer1,2, null);
				ProcSurfaceObjectList.AddObjectToActionsList(_sCurrentObjectName, ActionType.btChamfering);

				RegistryMgr.SaveParameter("ChamferDim0", String.Format(CultureInfo.InvariantCulture, "{0:0.00}", dChamfer0), false);
				RegistryMgr.SaveParameter("ChamferDim1", String.Format(CultureInfo.InvariantCulture, "{0:0.00}", dChamfer1), false);
				// Clearing the corner and edges means a second click does nothing until the mouse
				// hovers a corner again.
				pCorner = null;
				edge0 = null;
				edge1 = null;
				_sCurrentObjectName = null;
			}

			_IsKeyboardWriting = false;
			return nRetVal;
		}
		
		public void Reset()
		{
			// Removes the preview layers; the Invalidate call after it makes the viewport redraw
			// without them.
			Dispose();
			singleViewportLayout.Invalidate();
		}
		
		public void ResetParameters()
		{
			// Each setter also sets the keyboard flag and redraws the preview, and the event then
			// sends both new sizes to listeners.
			SetChamfer0(Convert.ToDouble(UserMode.GetGridStep()));
			SetChamfer1(Convert.ToDouble(UserMode.GetGridStep()));
			ChamferParametersResetEventArgs args = new ChamferParametersResetEventArgs();
			args.NewChamfer0 = dChamfer0;
			args.NewChamfer1 = dChamfer1;
			OnParametersReset(args);
		}


		public int MouseDown(MouseEventArgs e, bool bMultipleSelection)
		{
			int nRetVal = 0;
			if (e.Button == MouseButtons.Left)
			{
				Process();
			}
			else if (e.Button == MouseButtons.Right)
			{
				// A right click swaps the two sizes, for example 10 and 4 become 4 and 10, then
				// repeats the last preview with the swapped values.
				double dNewValue0 = dChamfer1;
				double dNewValue1 = dChamfer0;

				dChamfer0 = dNewValue0;
				dChamfer1 = dNewValue1;

				singleViewportLayout.SetChamfer(dChamfer0, dChamfer1);
				MouseMove(null);
			}
			return nRetVal;
		}
		

		/// <summary>
		/// These fields keep the last hovered block and point, so MouseMove(null) can rebuild the
		/// preview after a size change without a new mouse event.
		/// </summary>
		private Point _LastLocation = new Point(int.MaxValue, int.MaxValue);
		private string _LastProcSurfObj = ""; 
		private Point3D _3DLocation = null;
		public int MouseMove(MouseEventArgs e)
		{
			int nRetVal = 0;
			Point location = new Point(0, 0);
			string sObjNameUnderMouse = "";
			Surface scSurface = null;

			// Reports that typed input is in progress, but a later branch can still overwrite this
			// return code.
			if (_IsKeyboardWriting)
			{
				nRetVal = (int)ActionResultDescription.ardUserCattingInput;
			}
			// A null argument skips the toolbar hit test and uses the cached location instead.
			if ((e == null) || (!singleViewportLayout.ActiveViewport.ToolBar.Contains(e.Location)))
			{
				if (e != null)
				{
					location = e.Location;
					devDept.Eyeshot.Environment.SelectedItem SelectedItem = ObjectSelection.GetItemUnderMouseCursor(singleViewportLayout, location, true);
					if ((SelectedItem != null) && (SelectedItem.Item != null) && (SelectedItem.Parents != null) && (SelectedItem.Parents.Count > 0))
					{
						sObjNameUnderMouse = SelectedItem.Parents.First().BlockName;
						if (!String.IsNullOrEmpty(sObjNameUnderMouse))
						{
							_LastProcSurfObj = sObjNameUnderMouse;
							_LastLocation = location;
							Point3D pWorld = (Point3D)singleViewportLayout.ScreenToWorld(location);
							if (pWorld != null)
							{
								_3DLocation = pWorld.Clone() as Point3D;
							}
						}
					}
				}
				else if ((_LastLocation.X != int.MaxValue) && (_LastLocation.Y != int.MaxValue))
				{
					location = _LastLocation;
					sObjNameUnderMouse = _LastProcSurfObj;
				}
				else
				{
					// Nothing has been hovered yet, so there is nothing to preview.
					return 0;
				}

				//chamfer only when mouse on border
				if (!String.IsNullOrEmpty(sObjNameUnderMouse) && (_3DLocation != null))
				{
					ProcSurfaceObject ProcSurObjUnderMouse = ProcSurfaceObjectList.getProcSurObjByName(sObjNameUnderMouse);
					if ((ProcSurObjUnderMouse != null) && (!ProcSurObjUnderMouse.FoldingObject) && singleViewportLayout.Blocks.Contains(sObjNameUnderMouse))
					{
						Double dTol = UserMode._dTolerance;
						//Two planes according to the direction of depth
						Plane aPlane = new Plane(ProcSurObjUnderMouse.OrigEdgeP1, -1 * ProcSurObjUnderMouse.DepthDirection);
						// The two planes are the object's two faces along its depth, one through
						// OrigEdgeP1 and one shifted by the depth vector, with normals pointing
						// away from each other.
						Plane aOppositePlane = new Plane(ProcSurObjUnderMouse.OrigEdgeP1 + ProcSurObjUnderMouse.DepthDirection, ProcSurObjUnderMouse.DepthDirection);
						Point2D pMousePlaneCoord = aPlane.Project(_3DLocation);
						Point2D pOppositeMousePlaneCoord = aOppositePlane.Project(_3DLocation);
						//Use aPlane when the mouse position is closer to it than to the opposite plane
						Boolean bUsePlane1 = aPlane.PointAt(pMousePlaneCoord).DistanceTo(_3DLocation) < aOppositePlane.PointAt(pOppositeMousePlaneCoord).DistanceTo(_3DLocation);
						Vector3D vZ = ProcSurObjUnderMouse.DepthDirection.Clone() as Vector3D;
						vZ.Normalize();
						foreach (Entity entity in singleViewportLayout.Blocks[sObjNameUnderMouse].Entities)
						{
							if (entity.GetType().Name == "PlanarSurface")
							{
								PlanarSurface ps = (PlanarSurface)entity;
								// Selects the block's planar face whose normal matches the nearer
								// plane's outward direction within tolerance.
								if ((bUsePlane1 && (CustomLib3D.DistanceTo(ps.Plane.AxisZ, -1 * vZ) < dTol)) || ((!bUsePlane1 && (CustomLib3D.DistanceTo(ps.Plane.AxisZ, vZ) < dTol))))
								{
									scSurface = ps;
									break;
								}
							}
						}

						if (scSurface != null)
						{
							Point3D pUnderMouse = ProcSurfaceObjectList.FindClosestCorner(_3DLocation, scSurface, sObjNameUnderMouse);
							if (pUnderMouse != null)
							{
								bool bIsOpenCorner = false;
								// Tries FindEdges with the flag false first and again with true
								// only if no open corner was found.
								bIsOpenCorner = ProcSurObjUnderMouse.FindEdges(pUnderMouse, ref edge0, ref edge1, false);
								if (!bIsOpenCorner)
								{
									bIsOpenCorner = ProcSurObjUnderMouse.FindEdges(pUnderMouse, ref edge0, ref edge1, true);
								}
								if (bIsOpenCorner)
								{
									Plane ssPlane = null;
									if (scSurface.IsPlanar(UserMode._dTolerance, ref ssPlane))
									{
										Vector3D v0;
										Vector3D v1;
										try
										{
											// Projects both edges onto the face's plane so they
											// lie in it; this replaces the edge0 and edge1 fields
											// with the projected segments.
											Point3D PP0 = ssPlane.PointAt(ssPlane.Project(edge0.P0)); Point3D PP1 = ssPlane.PointAt(ssPlane.Project(edge0.P1));
											edge0 = new Segment3D(PP0,PP1);
											v0 = new Vector3D(edge0.P0, edge0.P1);
											PP0 = ssPlane.PointAt(ssPlane.Project(edge1.P0)); PP1 = ssPlane.PointAt(ssPlane.Project(edge1.P1));
											edge1 = new Segment3D(PP0, PP1);
											v1 = new Vector3D(edge1.P1, edge1.P0);							
										}
										catch
										{
											// If the projection throws, the unprojected edges are
											// used instead.
											v0 = new Vector3D(edge0.P0, edge0.P1);
											v1 = new Vector3D(edge1.P1, edge1.P0);
										}

										// Runs only when a size exceeds its edge. Example: sizes
										// 10 and 4 with edge lengths 6 and 20 both fit after a
										// swap, so they become 4 and 10. With sizes 10 and 10 and
										// edges 6 and 20, the first size is cut to 6.
										if ((v0.Length < dChamfer0) || (v1.Length < dChamfer1))
										{
											if ((v0.Length < dChamfer1) || (v1.Length < dChamfer0))//For open edges
											{
												if (v0.Length < dChamfer0)
												{
													dChamfer0 = v0.Length;
												}
												if (v1.Length < dChamfer1)
												{
													dChamfer1 = v1.Length;
												}
												if ((v0.Length < dChamfer0) || (v1.Length < dChamfer1))
												{
													return (int)ActionResultDescription.ardVectorsLengthBiggerThanEdgesLength;
												}
											}
											else if ((v0.Length >= dChamfer1) && (v1.Length >= dChamfer0))
											{
												//swap dChamfer0 dChamfer1
												double dTmp = dChamfer0;
												dChamfer0 = dChamfer1;
												dChamfer1 = dTmp;
											}
											else
											{
												dChamfer0 = v0.Length;
												dChamfer1 = v1.Length;
											}
											// Sizes changed here are not typed by the user, so
											// listeners are told the new values.
											ChamferParametersResetEventArgs args = new ChamferParametersResetEventArgs();
											args.NewChamfer0 = dChamfer0;
											args.NewChamfer1 = dChamfer1;
											OnParametersReset(args);
										}

										_sCurrentObjectName = sObjNameUnderMouse;
										pCorner = pUnderMouse;
										// Moves p0 to dChamfer0 short of edge0.P1 along edge0. For
										// example, an edge 6 long with size 4 puts p0 2 from
										// edge0.P0.
										v0.Length -= dChamfer0;
										Point3D p0 = edge0.P0 + v0;

										// v1 points from edge1.P1 toward edge1.P0, so p1 lies
										// dChamfer1 from edge1.P1 along that edge.
										v1.Length = dChamfer1;
										Point3D p1 = edge1.P1 + v1;

										DrawChamferLines(p0, p1);
										DrawMeasure(pUnderMouse, p0, p1, scSurface.Normal(0, 0));
										
										singleViewportLayout.Invalidate();
									}
								}
								else
								{
									nRetVal = (int)ActionResultDescription.ardNonOpenCorner;
								}
							}
						}
					}
				}
			}
			else
			{
				nRetVal = (int)ActionResultDescription.ardMouseOverToolbar;
			}
			return nRetVal;
		}

		/// <summary>
		/// ציור 
		/// </summary>
		private void DrawChamferLines(Point3D P0, Point3D P1)
		{
			// Removing and re-adding the layer drops the previous preview lines, so only one
			// chamfer preview is shown at a time.
			if (singleViewportLayout.Layers.Contains("chamfer_layer"))
			{
				singleViewportLayout.Layers.Remove("chamfer_layer");
			}
			singleViewportLayout.Layers.Add("chamfer_layer");
			Line lLine = new Line(P0, P1);
			lLine.ColorMethod = colorMethodType.byEntity;
			lLine.Color = Color.FromArgb(128, 0, 255, 0);
			lLine.LineWeightMethod = colorMethodType.byEntity;
			lLine.LineWeight = 3;
			singleViewportLayout.Entities.Add(lLine, "chamfer_layer");

			//in case the planes of the edges lines are not attached, show the line also that fit the plane.
			Vector3D vDepthDirection = ProcSurfaceObjectList.getProcSurfObjDepthDirection(_sCurrentObjectName);
			// The second line is offset by the depth vector. The vector is negated when P1 is not
			// on the plane through the object's P1, so the offset line lands on the object's other
			// face.
			if (vDepthDirection != null)
			{
				Plane pln = new Plane(ProcSurfaceObjectList.getProcSurfObjP1(_sCurrentObjectName), vDepthDirection);
				Point2D p2 = pln.Project(P1);
				if (pln.PointAt(p2).DistanceTo(P1) > UserMode._dTolerance)
				{
					vDepthDirection.Negate();
				}
				lLine = new Line(P0 + (vDepthDirection), P1 + (vDepthDirection));
				lLine.ColorMethod = colorMethodType.byEntity;
				lLine.Color = Color.FromArgb(128, 0, 255, 0);
				lLine.LineWeightMethod = colorMethodType.byEntity;
				lLine.LineWeight = 3;
				singleViewportLayout.Entities.Add(lLine, "chamfer_layer");
			}
		}
		
		private void DrawMeasure(Point3D vertex, Point3D P0, Point3D P1, Vector3D vNormal)
		{
			// Clears earlier measurements before drawing the two new ones.
			singleViewportLayout.ResetLayer("measure_layer");
			Vector3D scOffset = new Vector3D();
			scOffset = new Vector3D(P1, vertex);
			// Each dimension is pushed 12 units out, in the direction from the other chamfer point
			// toward the vertex, so the two labels stay apart.
			scOffset.Length = 12;
			singleViewportLayout.DrawMeasure(vertex, P0, scOffset, false, OverlayTextType.ttChamfer0);
			scOffset = new Vector3D(P0, vertex);
			scOffset.Length = 12;
			singleViewportLayout.DrawMeasure(vertex, P1, scOffset, false, OverlayTextType.ttChamfer1);
		}
		public int SetChamfer0(double value)
		{
			// The flag stays set until Process runs, and MouseMove reports typed input while it is
			// set.
			_IsKeyboardWriting = true;
			// Negative values are ignored, but the flag is still set.
			if (value >= 0.0)
			{
				dChamfer0 = value;
				MouseMove(null);
			}
			return 0;
		}

		
		public int SetChamfer1(double value)
		{
			// Same as SetChamfer0 but for the second size: negative values are ignored, and a
			// valid one redraws the preview.
			_IsKeyboardWriting = true;
			if (value >= 0.0)
			{
				dChamfer1 = value;
				MouseMove(null);
			}
			return 0;
		}
	}
}
