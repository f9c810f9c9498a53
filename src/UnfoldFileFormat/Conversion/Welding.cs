using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    #region Welding

    /// <summary>A face picked for welding: face _iFace of a solid placed by a block reference.</summary>
    public class WeldingfaceSelection
    {
        /// <summary>The solid.</summary>
        public Brep _solid;

        /// <summary>The block reference placing the solid.</summary>
        public BlockReference _parent;

        /// <summary>Face iFace of solid placed by parent.</summary>
        public WeldingfaceSelection(Brep solid, BlockReference parent, int iFace)
        {
            _solid = solid;
            _parent = parent;
            _iFace = iFace;
        }

        /// <summary>Index of the face in the solid.</summary>
        public int _iFace { get; set; }
    }

    /// <summary>
    /// Weld between two faces of two parts: where the faces share an edge, or where one lies on the other (the outline
    /// of the smaller one). Each weld line gets a triangular bead (WeldingParts) on the welding layer.
    /// </summary>
    public class WeldingObjectsPair
    {
        private const double BEAD_SIZE = 3.0;
        private static int _iPairs;
        /// <summary>
        /// Each pair gets its own number, even across threads, so two pairs of the same parts get
        /// different block names.
        /// </summary>
        private readonly int _iPair = System.Threading.Interlocked.Increment(ref _iPairs);
        private readonly string _sBlockA;
        private readonly string _sBlockB;
        /// <summary>
        /// Bead legs are keyed by the line object. The pieces Uncovered cuts copy their line's
        /// entry.
        /// </summary>
        private readonly Dictionary<ICurve, Tuple<Vector3D, Vector3D>> _dLegs = new Dictionary<ICurve, Tuple<Vector3D, Vector3D>>();

        /// <summary>Weld lines and beads between face a and face b of the viewport's model.</summary>
        public WeldingObjectsPair(WeldingfaceSelection a, WeldingfaceSelection b, Model viewport, WeldingCreationType eType)
        {
            CreationType = eType;
            WeldingParts = new List<Brep>();
            WeldingCurves = new List<ICurve>();
            _sBlockA = a?._parent?.BlockName;
            _sBlockB = b?._parent?.BlockName;
            CustomEntity fa = GetFace(a, viewport), fb = GetFace(b, viewport);
            // Without both faces the pair has no weld lines and no beads.
            if (fa == null || fb == null)
            {
                return;
            }
            double dTol = CustomLib3D._dTolerance;
            List<Tuple<Line, Vector3D, Vector3D>> welds = new List<Tuple<Line, Vector3D, Vector3D>>();
            if (fa.IsPlanar && fb.IsPlanar && CustomLib3D.AreSimilarOrOp(fa.PlanarPlane.AxisZ, fb.PlanarPlane.AxisZ) &&
                Math.Abs(fa.PlanarPlane.DistanceTo(fb.PlanarPlane.Origin)) < dTol)
            {
                // one face on the other: the outline of the smaller one inside the larger one
                CustomEntity small = fa.Area <= fb.Area ? fa : fb, large = small == fa ? fb : fa;
                List<Point3D> lPolygon = CustomLib2D.SamplePoints(large.ExtEdges);
                foreach (Line l in small.ExtEdges.CurveList.OfType<Line>())
                {
                    Point3D pMid = new Segment3D(l.StartPoint, l.EndPoint).MidPoint;
                    // Only the edges of the smaller face whose midpoint lies inside the larger
                    // outline are welded.
                    if (CustomLib2D.IsInside(lPolygon, pMid, large.PlanarPlane))
                    {
                        Vector3D vOut = Vector3D.Cross(new Vector3D(l.StartPoint, l.EndPoint), small.PlanarPlane.AxisZ);
                        vOut.Normalize();
                        Point3D pIn = CentreOf(small);
                        // vOut is turned away from the smaller face's centre (the average of its
                        // sampled points), so the bead leg lies on the larger face.
                        if (Vector3D.Dot(vOut, new Vector3D(pIn, pMid)) < 0)
                        {
                            vOut.Negate();
                        }
                        welds.Add(Tuple.Create(new Line(l.StartPoint, l.EndPoint), vOut, large.PlanarPlane.AxisZ.Clone() as Vector3D));
                    }
                }
            }
            else
            {
                // shared edges
                foreach (Line la in fa.ExtEdges.CurveList.OfType<Line>())
                {
                    foreach (Line lb in fb.ExtEdges.CurveList.OfType<Line>())
                    {
                        Line common = GeometryUtils.CommonLine(la, lb, dTol);
                        if (common != null)
                        {
                            Point3D p = new Segment3D(common.StartPoint, common.EndPoint).MidPoint;
                            welds.Add(Tuple.Create(common, fa.Normal(p), fb.Normal(p)));
                        }
                    }
                }
                // else an edge of one face lying on the other face (T or L joint)
                if (welds.Count == 0 && fa.IsPlanar && fb.IsPlanar)
                {
                    foreach (CustomEntity f in new[] { fa, fb })
                    {
                        CustomEntity g = f == fa ? fb : fa;
                        List<Point3D> lPolygon = CustomLib2D.SamplePoints(g.ExtEdges);
                        foreach (Line l in f.ExtEdges.CurveList.OfType<Line>())
                        {
                            Point3D pMid = new Segment3D(l.StartPoint, l.EndPoint).MidPoint;
                            if (Math.Abs(g.PlanarPlane.DistanceTo(l.StartPoint)) < dTol && Math.Abs(g.PlanarPlane.DistanceTo(l.EndPoint)) < dTol &&
                                CustomLib2D.IsInside(lPolygon, pMid, g.PlanarPlane))
                            {
                                // The legs are always fa's normal, then fb's, whichever face holds
                                // the edge.
                                welds.Add(Tuple.Create(new Line(l.StartPoint, l.EndPoint), fa.Normal(pMid), fb.Normal(pMid)));
                            }
                        }
                    }
                }
            }
            foreach (Tuple<Line, Vector3D, Vector3D> w in welds)
            {
                _dLegs[w.Item1] = Tuple.Create(w.Item2, w.Item3);
            }
            // Every line passed to SetLines needs an entry in _dLegs.
            SetLines(welds.Select(w => w.Item1).ToList());
        }

        /// <summary>How the pair was made.</summary>
        public WeldingCreationType CreationType { get; }

        /// <summary>Beads of the weld lines (same order as WeldingCurves).</summary>
        public List<Brep> WeldingParts { get; }

        /// <summary>Weld lines, placed in the scene.</summary>
        public List<ICurve> WeldingCurves { get; }

        /// <summary>Name of the block holding the beads (a block of its own for each pair).</summary>
        public string GetWeldingBlockName()
        {
            // A null block name adds nothing to the concatenation.
            return "Welding_" + _sBlockA + "_" + _sBlockB + "_" + _iPair;
        }

        /// <summary>
        /// Drops from the weld lines what the pairs of lwop welding the same two parts already weld, and what a line
        /// before it in this pair welds: a line covered is dropped with its bead, a line partly covered is cut to the rest
        /// (each piece with its bead), so that each contact line between two parts is welded once.
        /// </summary>
        public void RemoveWelded(IEnumerable<WeldingObjectsPair> lwop)
        {
            // Only pairs welding the same two blocks count. With a null block name, Involves is
            // false, so nothing is removed.
            List<Line> lWelded = lwop.Where(w => w != this && w.Involves(_sBlockA) && w.Involves(_sBlockB)).SelectMany(w => w.WeldingCurves.OfType<Line>()).ToList();
            List<Line> lLines = new List<Line>();
            foreach (Line l in WeldingCurves.OfType<Line>())
            {
                List<Line> lRest = Uncovered(l, lWelded);
                lLines.AddRange(lRest);
                // The pieces kept are added to the welded lines, so later lines of this pair do
                // not weld them again.
                lWelded.AddRange(lRest);
            }
            // The beads are rebuilt only when a line was dropped or cut.
            if (lLines.Count != WeldingCurves.Count || lLines.Where((l, i) => l != WeldingCurves[i]).Any())
            {
                SetLines(lLines);
            }
        }

        /// <summary>True when part block sBlockName is one of the welded parts.</summary>
        public bool Involves(string sBlockName)
        {
            return sBlockName != null && (sBlockName == _sBlockA || sBlockName == _sBlockB);
        }

        /// <summary>The lines welded, each with its bead.</summary>
        private void SetLines(List<Line> lLines)
        {
            WeldingCurves.Clear();
            WeldingParts.Clear();
            foreach (Line l in lLines)
            {
                WeldingCurves.Add(l);
                Brep bead = Bead(l, _dLegs[l].Item1, _dLegs[l].Item2);
                if (bead != null)
                {
                    WeldingParts.Add(bead);
                }
            }
        }

        /// <summary>The pieces of line l that no line of lWelded lying on it covers (l itself when none does), each with the bead legs of l.</summary>
        private List<Line> Uncovered(Line l, List<Line> lWelded)
        {
            double dTol = CustomLib3D._dTolerance;
            Vector3D vDir = l.EndPoint - l.StartPoint;
            double dLength = vDir.Length;
            vDir.Normalize();
            // Lines collinear with l give intervals along l, measured from its start and sorted by
            // that start.
            List<double[]> lCovered = lWelded.Where(o => Vector3D.Cross(vDir, o.StartPoint - l.StartPoint).Length < dTol && Vector3D.Cross(vDir, o.EndPoint - l.StartPoint).Length < dTol)
                .Select(o => new[] { Vector3D.Dot(vDir, o.StartPoint - l.StartPoint), Vector3D.Dot(vDir, o.EndPoint - l.StartPoint) })
                .Select(a => new[] { Math.Min(a[0], a[1]), Math.Max(a[0], a[1]) }).OrderBy(a => a[0]).ToList();
            if (lCovered.Count == 0)
            {
                return new List<Line> { l };
            }
            List<Line> lRest = new List<Line>();
            double dDone = 0;
            // The [length, length] interval emits the part after the last covered interval. For
            // example, a line of 10 covered on [2,5] and [4,7] leaves 0–2 and 7–10.
            foreach (double[] a in lCovered.Concat(new[] { new[] { dLength, dLength } }))
            {
                // Uncovered gaps no longer than the tolerance make no piece.
                if (Math.Min(a[0], dLength) - dDone > dTol)
                {
                    Line piece = new Line(l.StartPoint + vDir * dDone, l.StartPoint + vDir * Math.Min(a[0], dLength));
                    _dLegs[piece] = _dLegs[l];
                    lRest.Add(piece);
                }
                // Max keeps overlapping intervals from moving the covered end backwards.
                dDone = Math.Max(dDone, a[1]);
            }
            return lRest;
        }

        private static CustomEntity GetFace(WeldingfaceSelection s, Model viewport)
        {
            // a bead (welding layer) is no part's face
            if (s?._solid?.Faces == null || s._solid.LayerName == ViewportManager._sWeldingLayerName || s._iFace < 0 || s._iFace >= s._solid.Faces.Length)
            {
                return null;
            }
            Surface[] surfaces = s._solid.Faces[s._iFace].ConvertToSurface(s._solid);
            if (surfaces == null || surfaces.Length == 0)
            {
                return null;
            }
            Surface surface = surfaces[0].Clone() as Surface;
            if (s._parent != null && viewport != null)
            {
                // The face is moved to where its block reference places it in the model.
                surface.TransformBy(MathUtils.GetFullTransformation(s._parent, viewport.Entities.ToArray(), viewport.Blocks, true));
            }
            // When Promote gives null, the plain surface is used.
            CustomEntity ce = new CustomEntity(surface.Promote() ?? surface, false, false, true, true);
            return ce.ExtEdges == null ? null : ce;
        }

        private static Point3D CentreOf(CustomEntity e)
        {
            List<Point3D> l = CustomLib2D.SamplePoints(e.ExtEdges);
            return new Point3D(l.Average(p => p.X), l.Average(p => p.Y), l.Average(p => p.Z));
        }

        /// <summary>Triangular bead along a line, legs along u and w.</summary>
        private static Brep Bead(Line line, Vector3D u, Vector3D w)
        {
            if (u == null || w == null)
            {
                return null;
            }
            // The legs are cloned because setting Length would change the vectors shared in
            // _dLegs.
            Vector3D vu = u.Clone() as Vector3D, vw = w.Clone() as Vector3D;
            vu.Length = BEAD_SIZE;
            vw.Length = BEAD_SIZE;
            Point3D a0 = line.StartPoint, a1 = a0 + vu, a2 = a0 + vw;
            Point3D b0 = line.EndPoint, b1 = b0 + vu, b2 = b0 + vw;
            // Two triangular ends, with opposite winding, and three sides.
            List<List<Point3D>> faces = new List<List<Point3D>>
            {
                new List<Point3D> { a0, a1, a2 }, new List<Point3D> { b0, b2, b1 },
                new List<Point3D> { a0, b0, b1, a1 }, new List<Point3D> { a0, a2, b2, b0 }, new List<Point3D> { a1, b1, b2, a2 }
            };
            List<Surface> lSurfaces = new List<Surface>();
            foreach (List<Point3D> f in faces)
            {
                PlanarSurface s = CustomLib3D.CreatePlanarSurface(CustomLib2D.CreateCompositeCurve(f));
                if (s != null)
                {
                    lSurfaces.Add(s);
                }
            }
            if (lSurfaces.Count == 0)
            {
                return null;
            }
            // The welding layer marks beads, which GetFace and SetBlockColorization skip.
            return new Brep(lSurfaces) { LayerName = ViewportManager._sWeldingLayerName, Color = Color.OrangeRed, ColorMethod = colorMethodType.byEntity };
        }
    }

    #endregion
}
