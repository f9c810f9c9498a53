/*
 * Holds one Eyeshot surface picked by the user and lets the user step through its four corners.
 * The constructor tints the surface, collects its control points and calls OrderList to arrange
 * them in boundary order. NextControlPoint and PrevControlPoint move a cyclic index over that
 * order, GetCurrentCorner returns the selected corner with its two neighbours, and DisplayCorner
 * draws a small triangle marker at that corner in a viewport. Every corner operation assumes
 * exactly four ordered vertices; with any other count the index stays -1 and these methods do
 * nothing.
 */
using System.Collections.Generic;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using UnfoldFileFormat;

namespace ZenriVo
{
    public class SelectedSurface
    {
        #region fields

        private Surface _selectedSurface;

        private List<Point3D> _lControlVertices;
        /// <summary>
        /// Index into _lControlVertices (0 to 3), or -1 when no ordered vertices exist.
        /// </summary>
        private int _iSelectedControlVertex;

        #endregion fields

        /// <summary>
        /// When OrderList runs here, _iSelectedControlVertex still holds the default 0, so control
        /// point 0 is the reference corner for ordering.
        /// </summary>
        public SelectedSurface(Surface surface, bool bCounterClockWise)
        {
            _lControlVertices = new List<Point3D>();

            if (surface != null)
            {
                _selectedSurface = surface;
                // Alpha 128 draws the selected surface half transparent.
                _selectedSurface.Color = System.Drawing.Color.FromArgb(128, 224, 255, 255);

                // Control points may not exist yet; regenerating with 0.1 produces them, and the
                // check below runs again.
                if (_selectedSurface.ControlPoints == null)
                {
                    _selectedSurface.Regen(0.1);
                }

                if (_selectedSurface.ControlPoints != null)
                {
                    List<Point3D> l4Corners = new List<Point3D>();

                    // Every element of the control point grid is flattened to a 3D point, dropping
                    // the W weight. OrderList only accepts exactly four points.
                    foreach (Point4D p4 in _selectedSurface.ControlPoints)
                    {
                        l4Corners.Add(new Point3D(p4.X, p4.Y, p4.Z));
                    }

                    _lControlVertices = OrderList(l4Corners, bCounterClockWise);
                }
            }
            else
            {
                _selectedSurface = null;
            }

            // Selection starts at the first ordered vertex when ordering succeeded.
            _iSelectedControlVertex = (_lControlVertices.Count > 0) ? 0 : -1;
        }

        public Surface GetSelectedSurface()
        {
            return _selectedSurface;
        }

        /// <summary>
        /// Draws a triangle whose two legs run 50 units from the selected corner toward each
        /// neighbour, with the third edge closing it.
        /// </summary>
        public void DisplayCorner(Model viewport, string sLayerName, bool bClearLayer)
        {
            if (_iSelectedControlVertex > -1)
            {
                Point3D pPrev, pCenter, pNext;
                GetCurrentCorner(out pPrev, out pCenter, out pNext);

                if (pPrev != null && pNext != null)
                {
                    Vector3D vPrev = new Vector3D(pCenter, pPrev);
                    vPrev.Length = 50.0;

                    Vector3D vNext = new Vector3D(pCenter, pNext);
                    vNext.Length = 50.0;

                    Line l1 = new Line(pCenter + vPrev, pCenter);
                    Line l2 = new Line(pCenter, pCenter + vNext);
                    Line l3 = new Line(pCenter + vNext, pCenter + vPrev);

                    Region region = new Region(new List<ICurve>() { l1, l2, l3 });

                    Surface surface = region.ConvertToSurface();

                    // Emptying the layer first removes any earlier marker, so only the current
                    // corner is shown.
                    if(bClearLayer)
                    {
                        viewport.Layers.Empty(sLayerName);
                    }

                    // The wrapper gets the viewport through vp before it is added. The viewport is
                    // then invalidated so the marker is redrawn.
                    ZoomInvariantSurface zoomInvariantSurface = new ZoomInvariantSurface(surface);
                    zoomInvariantSurface.vp = viewport;
                    viewport.Entities.Add(zoomInvariantSurface, sLayerName, System.Drawing.Color.GreenYellow);

                    viewport.Invalidate();
                }
            }
        }

        /// <summary>
        /// All three outputs are null when nothing is selected. The wrap at 0 and 3 relies on
        /// exactly four vertices.
        /// </summary>
        public void GetCurrentCorner(out Point3D pPrev, out Point3D pCenter, out Point3D pNext)
        {
            pPrev = null;
            pCenter = null;
            pNext = null;

            if (_iSelectedControlVertex > -1)
            {
                pPrev = _lControlVertices[_iSelectedControlVertex > 0 ? _iSelectedControlVertex - 1 : 3];
                pCenter = _lControlVertices[_iSelectedControlVertex];
                pNext = _lControlVertices[_iSelectedControlVertex == 3 ? 0 : _iSelectedControlVertex + 1];
            }
        }

        /// <summary>
        /// Returns the four points as previous neighbour, reference corner, next neighbour and
        /// opposite corner, or an empty list unless exactly four points are given.
        /// </summary>
        private List<Point3D> OrderList(List<Point3D> pList, bool bCounterClockWise)
        {
            List<Point3D> lOrdered = new List<Point3D>();

            if (pList != null && pList.Count == 4)
            {
                Point3D pPrev = null;
                Point3D pNext = null;

                // Get the adiacents

                int idPrev = -1;
                int idNext = -1;

                // The first two non-reference points start as candidates. Each later point
                // replaces whichever candidate is farther, if the new point is closer than it.
                double dPrev = 1E6;
                double dNext = 1E6;

                for (int i = 0; i < pList.Count; ++i)
                {
                    if (i != _iSelectedControlVertex)
                    {
                        Point3D pCurr = pList[i];

                        double dCurr = pCurr.DistanceTo(pList[_iSelectedControlVertex]);

                        if (idPrev == -1)
                        {
                            idPrev = i;
                            dPrev = dCurr;
                        }
                        else if (idNext == -1)
                        {
                            idNext = i;
                            dNext = dCurr;
                        }
                        else
                        {
                            // For a unit square with reference (0,0): point 1 at distance 1 and
                            // point 2 at distance √2 are the first candidates. Point 3 at distance
                            // 1 then replaces point 2, so the neighbours are 1 and 3 and the
                            // opposite corner is 2.
                            if (dCurr < dPrev && dNext < dPrev)
                            {
                                idPrev = i;
                                dPrev = dCurr;
                            }
                            else if (dCurr < dNext && dPrev < dNext)
                            {
                                idNext = i;
                                dNext = dCurr;
                            }
                        }
                    }
                }

                if (idPrev > -1 && idNext > -1)
                {
                    double dTol = UnfoldSettings.UserMode._dTolerance;

                    Vector3D vPrev = new Vector3D(pList[_iSelectedControlVertex], pList[idPrev]);

                    Vector3D vNext = new Vector3D(pList[_iSelectedControlVertex], pList[idNext]);
                    Vector3D surfNormal = _selectedSurface.Normal(0.0, 0.0);

                    // Swapping the cross product operands sets the winding the caller asked for.
                    Vector3D vRotationAxis = bCounterClockWise ? Vector3D.Cross(vNext, vPrev) : Vector3D.Cross(vPrev, vNext);

                    // If the edge cross product is within tolerance of the surface normal at
                    // parameter (0,0), the neighbours keep their roles; otherwise they are
                    // swapped.
                    if (UnfoldFileFormat.CustomLib3D.DistanceTo(surfNormal, vRotationAxis) < dTol)
                    {
                        pPrev = pList[idPrev];
                        pNext = pList[idNext];
                    }
                    else
                    {
                        pPrev = pList[idNext];
                        pNext = pList[idPrev];
                    }

                    Point3D pOpposite = null;

                    // The opposite corner is the one index that is neither the reference nor a
                    // neighbour.
                    for (int i = 0; i < 4; ++i)
                    {
                        if (i != _iSelectedControlVertex && i != idPrev && i != idNext)
                        {
                            pOpposite = pList[i];
                            break;
                        }
                    }

                    // This order makes consecutive entries adjacent corners, so index steps of ±1,
                    // wrapping modulo 4, walk the boundary.
                    lOrdered.Add(pPrev);
                    lOrdered.Add(pList[_iSelectedControlVertex]);
                    lOrdered.Add(pNext);
                    lOrdered.Add(pOpposite);
                }
            }

            return lOrdered;
        }

        /// <summary>
        /// Moves the selection cyclically 0→1→2→3→0, and does nothing when there is no selection.
        /// </summary>
        public void NextControlPoint()
        {
            if (_iSelectedControlVertex > -1)
            {
                _iSelectedControlVertex = (_iSelectedControlVertex == 3) ? 0 : _iSelectedControlVertex + 1;
            }
        }

        /// <summary>
        /// Moves the selection the other way, 0→3→2→1→0.
        /// </summary>
        public void PrevControlPoint()
        {
            if (_iSelectedControlVertex > -1)
            {
                _iSelectedControlVertex = (_iSelectedControlVertex == 0) ? 3 : _iSelectedControlVertex - 1;
            }
        }
    }
}
