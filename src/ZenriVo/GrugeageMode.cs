/*
 * Runs an interactive mode that previews and applies a grugeage at a corner of a processed-surface
 * object. A grugeage is defined by two distances, dGrugeage0 and dGrugeage1, measured along the
 * two edges that meet at the corner. MouseMove finds the hovered object and picks its top or
 * bottom planar face, whichever is nearer the cursor. It then finds the closest corner and its two
 * edges, fits the distances to the edge lengths, draws a preview, and stores the pending corner. A
 * left click calls Process, which commits the pending corner to ProcSurfaceObjectList and saves
 * the distances to the registry; a right click swaps the two distances. Keyboard setters and
 * ResetParameters call MouseMove(null), which replays the last hover so the preview follows the
 * new values.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RalnefenUnfoldResources;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using UnfoldFileFormat;
using UnfoldSettings;
using System.Globalization;
using Common;

namespace ZenriVo
{
    /// <summary>
    /// Carries the two distances after they are reset or adjusted to fit the edges.
    /// </summary>
    public class GrugeageParametersResetEventArgs : EventArgs
    {
        public double NewGrugeage0 { get; set; }
        public double NewGrugeage1 { get; set; }
    }

    public class GrugeageMode
    {
        /// <summary>
        /// Raised by ResetParameters, and by MouseMove when it swaps or shrinks the distances to
        /// fit the edges.
        /// </summary>
        public event GrugeageParametersResetHandler ParametersReset;

        public void OnParametersReset(GrugeageParametersResetEventArgs args)
        {
            // With no subscriber, raising the event does nothing.
            if (ParametersReset != null)
            {
                ParametersReset(args);
            }
        }

        private DesignViewport singleViewportLayout;
        /// <summary>
        /// The two grugeage distances. Process commits only when both are non-negative, and the
        /// setters ignore negative values.
        /// </summary>
        private double dGrugeage0, dGrugeage1;
        /// <summary>
        /// The two edges meeting at the pending corner. FindEdges fills them by ref, and they are
        /// then projected onto the face plane.
        /// </summary>
        private Segment3D edge0, edge1;

        /// <summary>
        /// The pending corner set by MouseMove. Null means Process has nothing to commit.
        /// </summary>
        Point3D pCorner;

        string sCurrentObjectName;

        /// <summary>
        /// Set by the setters, which makes MouseMove start with return code 1. Process clears it.
        /// </summary>
        bool _IsKeyboardWriting;

        /// <summary>
        /// World point of the last valid hover. A MouseMove(null) replay reuses it.
        /// </summary>
        Point3D _3DLocation;

        //declare the variables
        Point _LastLocation = new Point { X = Int32.MaxValue, Y = Int32.MaxValue };
        /// <summary>
        /// Last hovered block name. Together with _LastLocation, whose Int32.MaxValue sentinel
        /// means nothing has been hovered yet, it lets MouseMove(null) replay the previous hover.
        /// </summary>
        string _LastProcSurfObj = "";

        public GrugeageMode(DesignViewport singleViewportLayout)
        {
            this.singleViewportLayout = singleViewportLayout;

            dGrugeage0 = UserMode.GetGridStep();
            dGrugeage1 = dGrugeage0;

            // Values are parsed with the invariant culture and the style AllowDecimalPoint only,
            // so a sign is rejected. When parsing fails, TryParse sets the out value to 0, which
            // overwrites the grid-step value assigned above.
            double.TryParse(RegistryManager.RegistryMgr.GetParameter("GrugeageDim0", "10"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dGrugeage0);
            double.TryParse(RegistryManager.RegistryMgr.GetParameter("GrugeageDim1", "10"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dGrugeage1);
            singleViewportLayout.SetGrugeage(dGrugeage0, dGrugeage1);

            if (!singleViewportLayout.Layers.Contains("Grugeage_layer")) singleViewportLayout.Layers.Add("Grugeage_layer");

            _IsKeyboardWriting = false;

            pCorner = null;
            edge0 = null;
            edge1 = null;
        }

        /// <summary>
        /// Clears the measurement layer and removes the preview layer. Reset calls this and then
        /// redraws.
        /// </summary>
        public void Dispose()
        {
            singleViewportLayout.ResetLayer("measure_layer");
            if (singleViewportLayout.Layers.Contains("Grugeage_layer")) singleViewportLayout.Layers.Remove("Grugeage_layer");
        }

        public int Process()
        {
            int iRes = 0;

            // Commits only when MouseMove has stored a corner and both distances are non-negative.
            // The distances are saved with two decimals, so 2.5 becomes "2.50".
            if (pCorner != null && dGrugeage0 >= 0 && dGrugeage1 >= 0)
            {
                ProcSurfaceObjectList.AlterObject(sCurrentObjectName, pCorner, null, dGrugeage0, dGrugeage1, 6);
                ProcSurfaceObjectList.AddObjectToActionsList(sCurrentObjectName, ActionType.ALO_TYPE_GRUGEAGE_V2);
                RegistryManager.RegistryMgr.SaveParameter("GrugeageDim0", string.Format(CultureInfo.InvariantCulture, "{0:0.00}", dGrugeage0));
                RegistryManager.RegistryMgr.SaveParameter("GrugeageDim1", string.Format(CultureInfo.InvariantCulture, "{0:0.00}", dGrugeage1));

                // Pending state is cleared, so a second click without a new hover commits nothing.
                pCorner = null;
                edge0 = null;
                edge1 = null;
                sCurrentObjectName = null;
            }

            _IsKeyboardWriting = false;

            return iRes;
        }

        public void Reset()
        {
            Dispose();
            singleViewportLayout.Invalidate();
        }

        public void ResetParameters()
        {
            // Each setter replays MouseMove(null) with the grid step, and the resulting values are
            // then sent to listeners.
            SetGrugeage0(Convert.ToDouble(UserMode.GetGridStep()));
            SetGrugeage1(Convert.ToDouble(UserMode.GetGridStep()));

            GrugeageParametersResetEventArgs eve = new GrugeageParametersResetEventArgs { NewGrugeage0 = dGrugeage0, NewGrugeage1 = dGrugeage1 };

            OnParametersReset(eve);
        }

        public int MouseDown(System.Windows.Forms.MouseEventArgs e, bool bMultipleSelection)
        {
            int iRes = 0;

            // A left click commits the pending grugeage. A right click swaps the two distances and
            // pushes them to the viewport display.
            if (e.Button == MouseButtons.Left) Process();
            else if (e.Button == MouseButtons.Right)
            {
                double dTemp = dGrugeage0;
                dGrugeage0 = dGrugeage1;
                dGrugeage1 = dTemp;
                singleViewportLayout.SetGrugeage(dGrugeage0, dGrugeage1);
            }

            return iRes;
        }

        /// <summary>
        /// Return codes: 0 for a null replay when nothing has been hovered yet; 2 when there is no
        /// object name or 3D location, which includes events over the toolbar; 4 when no edges are
        /// found or they stay too short. Otherwise the code stays 0, or 1 while keyboard entry is
        /// active.
        /// </summary>
        public int MouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            int iRes = 0;
            Point p = new Point() { X = 0, Y = 0 };
            string sProcSurfObjName = "";
            devDept.Eyeshot.Entities.Surface selectedSurf = null;

            if (_IsKeyboardWriting) iRes = 1;

            // Check the mouse move
            if (e == null || !singleViewportLayout.ActiveViewport.ToolBar.Contains(e.Location))
            {
                // Get information  
                if (e != null)
                {
                    p = e.Location;
                    devDept.Eyeshot.Environment.SelectedItem obj = ObjectSelection.GetItemUnderMouseCursor(singleViewportLayout, p);

                    // Only items with a parent block are considered. The first parent's block name
                    // is the processed-surface object name.
                    if (obj != null && obj.Item != null && obj.Parents != null && obj.Parents.Count > 0)
                    {
                        sProcSurfObjName = obj.Parents.First().BlockName;
                        if (!string.IsNullOrEmpty(sProcSurfObjName))
                        {
                            _LastProcSurfObj = sProcSurfObjName;
                            _LastLocation = p;
                            Point3D pPoint = singleViewportLayout.ScreenToWorld(p);
                            if (pPoint != null)
                                _3DLocation = pPoint.Clone() as Point3D;
                            Surface selectedEnt = obj.Item as Surface;
                            if (selectedEnt != null)
                                selectedSurf = selectedEnt.Clone() as Surface;
                        }
                    }
                }
                else
                {
                    // A null event replays the last hover, provided the object is still in
                    // ProcSurfaceObjectList and among the viewport blocks. The surface is taken as
                    // the block's first entity, and any exception leaves it null.
                    if (_LastLocation.X != Int32.MaxValue && _LastLocation.Y != Int32.MaxValue)
                    {
                        p = _LastLocation;
                        if (!string.IsNullOrEmpty(_LastProcSurfObj))
                        {
                            if (ProcSurfaceObjectList.getProcSurfObjIndex(_LastProcSurfObj) > -1)
                            {
                                if (singleViewportLayout.Blocks.Contains(_LastProcSurfObj))
                                {
                                    sProcSurfObjName = _LastProcSurfObj;

                                    try
                                    {
                                        selectedSurf = singleViewportLayout.Blocks[sProcSurfObjName].Entities[0].Clone() as devDept.Eyeshot.Entities.Surface;
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                        }
                    }
                    else return 0;
                }
            }

            if (!string.IsNullOrEmpty(sProcSurfObjName) && _3DLocation != null)
            {
                ProcSurfaceObject p0 = ProcSurfaceObjectList.getProcSurObjByName(sProcSurfObjName);

                // Folding objects are skipped.
                if (p0 != null && !p0.FoldingObject && singleViewportLayout.Blocks.Contains(sProcSurfObjName))
                {
                    double dTolerance = UserMode._dTolerance;

                    // The top plane passes through OrigEdgeP1 facing against DepthDirection. The
                    // bottom plane is offset by DepthDirection and faces along it. Comparing the
                    // cursor point's distance to each plane decides which side is nearer.
                    Plane topPlane = new Plane(p0.OrigEdgeP1, -1 * p0.DepthDirection);
                    Plane botPlane = new Plane(p0.OrigEdgeP1 + p0.DepthDirection, p0.DepthDirection);
                    Point2D topPoint = topPlane.Project(_3DLocation);
                    Point2D botPoint = botPlane.Project(_3DLocation);
                    bool topNearest = (topPlane.PointAt(topPoint).DistanceTo(_3DLocation) < botPlane.PointAt(botPoint).DistanceTo(_3DLocation));
                    Vector3D vDepthDir = p0.DepthDirection.Clone() as Vector3D;
                    vDepthDir.Normalize();

                    // Search for selected surface if we didn't access with mouse move
                    foreach (Entity temp in singleViewportLayout.Blocks[sProcSurfObjName].Entities)
                    {
                        if (temp.GetType().Name == "PlanarSurface")
                        {
                            PlanarSurface actualEnt = (temp as PlanarSurface);
                            if (topNearest && CustomLib3D.DistanceTo(actualEnt.Plane.AxisZ, -1 * vDepthDir) < dTolerance || !topNearest && CustomLib3D.DistanceTo(actualEnt.Plane.AxisZ, vDepthDir) < dTolerance)
                            {
                                selectedSurf = actualEnt;
                                break;
                            }
                        }
                    }

                    Point3D pCompCorner = ProcSurfaceObjectList.FindClosestCorner(_3DLocation, selectedSurf, sProcSurfObjName);

                    if (pCompCorner != null)
                    {
                        bool bRes = false;
                        bRes = p0.FindEdges(pCompCorner, ref edge0, ref edge1, false);
                        // If FindEdges finds no edges with false, it is tried again with true.
                        if (!bRes) bRes = p0.FindEdges(pCompCorner, ref edge0, ref edge1, true);

                        if (bRes)
                        {
                            Plane pl = null;
                            if (selectedSurf.IsPlanar(dTolerance, ref pl))
                            {
                                Vector3D v0, v1;
                                // Both edges are projected into the face plane. If that throws,
                                // the unprojected edges are used. v0 runs from edge0.P0 to P1, and
                                // v1 runs from edge1.P1 back toward P0.
                                try
                                {
                                    Point3D pt0 = pl.PointAt(pl.Project(edge0.P0));
                                    Point3D pt1 = pl.PointAt(pl.Project(edge0.P1));
                                    edge0 = new Segment3D(pt0, pt1);
                                    v0 = new Vector3D(edge0.P0, edge0.P1);

                                    Point3D pt2 = pl.PointAt(pl.Project(edge1.P0));
                                    Point3D pt3 = pl.PointAt(pl.Project(edge1.P1));
                                    edge1 = new Segment3D(pt2, pt3);
                                    v1 = new Vector3D(edge1.P1, edge1.P0);
                                }
                                catch
                                {
                                    v0 = new Vector3D(edge0.P0, edge0.P1);
                                    v1 = new Vector3D(edge1.P1, edge1.P0);
                                }

                                // If an edge is shorter than its distance, swapping is tried
                                // first. For edges 8 and 20 with distances 10 and 5, 8<10 fails,
                                // but the swapped test (8<5 or 20<10) fits, so the distances
                                // become 5 and 10. If swapping does not fit, each too-long
                                // distance shrinks to its edge length when half that length
                                // exceeds the grid step. For edges 8 and 6 with distances 10 and
                                // 10 and a grid step of 1, the distances become 8 and 6. If they
                                // still do not fit, the method returns 4.
                                if (v0.Length < dGrugeage0 || v1.Length < dGrugeage1)
                                {
                                    if (v0.Length < dGrugeage1 || v1.Length < dGrugeage0)
                                    {
                                        if (v0.Length < dGrugeage0 && v0.Length / 2 > UserMode.GetGridStep()) dGrugeage0 = v0.Length;
                                        if (v1.Length < dGrugeage1 && v1.Length / 2 > UserMode.GetGridStep()) dGrugeage1 = v1.Length;
                                        if (v0.Length < dGrugeage0 || v1.Length < dGrugeage1) return 4;
                                    }
                                    else
                                    {
                                        double dTemp = dGrugeage0;
                                        dGrugeage0 = dGrugeage1;
                                        dGrugeage1 = dTemp;
                                    }

                                    GrugeageParametersResetEventArgs eve = new GrugeageParametersResetEventArgs { NewGrugeage0 = dGrugeage0, NewGrugeage1 = dGrugeage1 };
                                    OnParametersReset(eve);
                                }

                                sCurrentObjectName = sProcSurfObjName;
                                pCorner = pCompCorner;

                                // v0 shrinks to the edge length minus dGrugeage0, so ptCorner lies
                                // dGrugeage0 before edge0.P1. For example, an edge of 30 with a
                                // distance of 10 puts it 20 from P0. The offset along v1, of
                                // length dGrugeage1, gives the notch corner and the end point on
                                // edge1.
                                v0.Length = v0.Length - dGrugeage0;
                                v1.Length = dGrugeage1;

                                Point3D ptCorner = edge0.P0 + v0;
                                Point3D ptGrugCorner = ptCorner + v1;
                                Point3D ptLast = edge1.P1 + v1;

                                if (singleViewportLayout.Layers.Contains("Grugeage_layer")) singleViewportLayout.Layers.Remove("Grugeage_layer");
                                singleViewportLayout.Layers.Add("Grugeage_layer");

                                // The preview is two semi-transparent green lines of weight 3 on
                                // the grugeage layer: ptCorner to the notch corner, then the notch
                                // corner to ptLast.
                                Line gLine = new Line(ptCorner, ptGrugCorner);
                                gLine.ColorMethod = colorMethodType.byLayer;
                                gLine.Color = Color.FromArgb(128, 0, 255, 0);
                                gLine.LineWeightMethod = colorMethodType.byLayer;
                                gLine.LineWeight = 3;
                                singleViewportLayout.Entities.Add(gLine, "Grugeage_layer");
                                gLine = new Line(ptGrugCorner, ptLast);
                                gLine.ColorMethod = colorMethodType.byLayer;
                                gLine.Color = Color.FromArgb(128, 0, 255, 0);
                                gLine.LineWeightMethod = colorMethodType.byLayer;
                                gLine.LineWeight = 3;
                                singleViewportLayout.Entities.Add(gLine, "Grugeage_layer");

                                DrawMeasure(pCompCorner, ptCorner, ptLast, selectedSurf.Normal(0, 0));

                                singleViewportLayout.Invalidate();

                            }
                        }
                        else iRes = 4;
                    }
                }
            }
            else iRes = 2;

            return iRes;
        }

        // Dessin de la mesure de 2 segments
        private void DrawMeasure(Point3D vertex, Point3D P0, Point3D P1, Vector3D vNormal)
        {
            // The old measurement is cleared first. Each dimension is measured from the vertex to
            // one point and offset 12 units along the direction from the other point toward the
            // vertex.
            singleViewportLayout.ResetLayer("measure_layer");

            Vector3D v0 = new Vector3D(P1, vertex);
            v0.Length = 12;
            singleViewportLayout.DrawMeasure(vertex, P0, v0, false, OverlayTextType.ttGrugeage0);

            Vector3D v1 = new Vector3D(P0, vertex);
            v1.Length = 12;
            singleViewportLayout.DrawMeasure(vertex, P1, v1, false, OverlayTextType.ttGrugeage1);
        }

        /// <summary>
        /// Marks keyboard entry, ignores negative values, and replays the last hover so the preview
        /// is redrawn. Both setters always return 0.
        /// </summary>
        public int SetGrugeage0(double value)
        {
            _IsKeyboardWriting = true;

            if (value >= 0)
            {
                dGrugeage0 = value;
                MouseMove(null);
            }

            return 0;
        }

        public int SetGrugeage1(double value)
        {
            _IsKeyboardWriting = true;

            if (value >= 0)
            {
                dGrugeage1 = value;
                MouseMove(null);
            }

            return 0;
        }
    }
}
