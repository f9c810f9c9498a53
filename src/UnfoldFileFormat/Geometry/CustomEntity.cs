using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    /// <summary>
    /// A face of the part: an Eyeshot surface (planar or cylindrical) with its exterior contour and its holes, its plane
    /// (planar) or radius, axis and generatrix (cylindrical), and the edits the modes make on it (offset, trim, scale,
    /// extend, orientation).
    /// </summary>
    public partial class CustomEntity
    {
        #region Fields

        private Surface _surface;
        private CompositeCurve _extEdges;
        private CustomLCCEdge _intEdges = new CustomLCCEdge();
        private Plane _plane;
        private bool _bInwardNormal;

        #endregion

        #region Constructors

        /// <summary>Copy of another face.</summary>
        public CustomEntity(CustomEntity other)
        {
            _surface = other._surface?.Clone() as Surface;
            _extEdges = other._extEdges?.Clone() as CompositeCurve;
            _intEdges = new CustomLCCEdge(other._intEdges.Select(c => c.Clone() as CompositeCurve));
            _plane = other._plane?.Clone() as Plane;
            _bInwardNormal = other._bInwardNormal;
            IsPlanar = other.IsPlanar;
            IsCylindrical = other.IsCylindrical;
            IsConical = other.IsConical;
            Radius = other.Radius;
            Center = other.Center?.Clone() as Point3D;
            Axis = other.Axis?.Clone() as Vector3D;
            Generatrix = other.Generatrix?.Clone() as Line;
        }

        /// <summary>
        /// Face of a surface entity. <paramref name="bExtractContours"/> reads the exterior contour and the holes from the
        /// trim edges (chained end to start, gaps up to the tolerance closed), <paramref name="bSimplify"/> merges aligned
        /// lines of the contours, <paramref name="bRepair"/> or <paramref name="bOrient"/> turn the exterior contour
        /// counter-clockwise around the normal of a plane face and the holes the other way.
        /// </summary>
        public CustomEntity(Entity entity, bool bRepair = false, bool bSimplify = false, bool bExtractContours = true, bool bOrient = true)
        {
            _surface = entity as Surface;
            if (_surface == null)
            {
                return;
            }
            Classify();
            if (bExtractContours)
            {
                DispatchInteriorExteriorEdges(_surface, out _extEdges, out List<CompositeCurve> lInt);
                _intEdges = new CustomLCCEdge(lInt);
            }
            if (_extEdges == null)
            {
                return;
            }
            if (bSimplify)
            {
                _extEdges = MergeAlignedLines(_extEdges);
                _intEdges = new CustomLCCEdge(_intEdges.Select(MergeAlignedLines));
            }
            if (bRepair || bOrient)
            {
                OrientContours();
            }
            ReadCylinderGeometry();
        }

        #endregion

        #region Properties

        /// <summary>True for a plane face.</summary>
        public bool IsPlanar { get; private set; }

        /// <summary>True for a cylinder face.</summary>
        public bool IsCylindrical { get; private set; }

        /// <summary>True for a cone face (never built by the stand-in's readers, kept for the callers' tests).</summary>
        public bool IsConical { get; private set; }

        /// <summary>Radius of a cylinder face.</summary>
        public double Radius { get; private set; }

        /// <summary>A point of the cylinder axis (centre of a boundary arc); the plane origin for a plane face.</summary>
        public Point3D Center { get; private set; }

        /// <summary>Unit direction of the cylinder axis; the plane normal for a plane face.</summary>
        public Vector3D Axis { get; private set; }

        /// <summary>A straight boundary edge of a cylinder face, parallel to its axis.</summary>
        public Line Generatrix { get; private set; }

        /// <summary>Plane of a plane face, normal along the face's outside (a live object: Flip() turns the face).</summary>
        public Plane PlanarPlane
        {
            get { return _plane; }
        }

        /// <summary>Exterior contour.</summary>
        public CompositeCurve ExtEdges
        {
            get { return _extEdges; }
        }

        /// <summary>Contours of the holes.</summary>
        public CustomLCCEdge IntLCCEdges
        {
            get { return _intEdges; }
        }

        /// <summary>Colour of the surface.</summary>
        public Color Color
        {
            get { return _surface != null ? _surface.Color : Color.Empty; }
            set
            {
                if (_surface != null)
                {
                    _surface.Color = value;
                    _surface.ColorMethod = colorMethodType.byEntity;
                }
            }
        }

        /// <summary>Visibility of the surface.</summary>
        public bool IsVisible
        {
            get { return _surface != null && _surface.Visible; }
            set
            {
                if (_surface != null)
                {
                    _surface.Visible = value;
                }
            }
        }

        /// <summary>Area: exterior minus holes for a plane face, radius x angle x length for a cylinder face.</summary>
        public double Area
        {
            get
            {
                if (_extEdges == null)
                {
                    return 0;
                }
                if (IsPlanar)
                {
                    return Math.Abs(PolygonArea(_extEdges, _plane)) - _intEdges.Sum(c => Math.Abs(PolygonArea(c, _plane)));
                }
                if (IsCylindrical && Generatrix != null)
                {
                    double dAngle = _extEdges.CurveList.OfType<Arc>().Select(a => Math.Abs(a.Domain.Length)).DefaultIfEmpty(0).Max();
                    return Radius * dAngle * Generatrix.Length();
                }
                return 0;
            }
        }

        #endregion

        #region Queries

        /// <summary>The Eyeshot surface of the face.</summary>
        public Surface GetSurface()
        {
            return _surface;
        }

        /// <summary>Outward normal at a point of the face.</summary>
        public Vector3D Normal(Point3D p)
        {
            if (IsPlanar && _plane != null)
            {
                return _plane.AxisZ.Clone() as Vector3D;
            }
            if (IsCylindrical && Axis != null && p != null)
            {
                Point3D q = p.ProjectTo(new Segment3D(Center, Center + Axis));
                Vector3D n = new Vector3D(q, p);
                n.Normalize();
                if (_bInwardNormal)
                {
                    n.Negate();
                }
                return n;
            }
            return Normal(0, 0);
        }

        /// <summary>Normal of the surface at (u, v).</summary>
        public Vector3D Normal(int u, int v)
        {
            Vector3D n = _surface.Normal(u, v);
            if (IsPlanar && _plane != null)
            {
                n = _plane.AxisZ.Clone() as Vector3D;
            }
            return n;
        }

        /// <summary>
        /// True when the exterior contour of <paramref name="other"/> lies on this plane face inside or on its exterior contour
        /// (all its points when <paramref name="bAllPoints"/>, else one). <paramref name="bError"/> is set when a face is
        /// not planar.
        /// </summary>
        public bool Covers(CustomEntity other, ref bool bError, bool bAllPoints)
        {
            if (!IsPlanar || other?._extEdges == null || _extEdges == null)
            {
                bError = true;
                return false;
            }
            double dTol = CustomLib3D._dTolerance;
            List<Point3D> lPolygon = CustomLib2D.SamplePoints(_extEdges);
            List<Point3D> lPoints = CustomLib2D.SamplePoints(other._extEdges);
            Func<Point3D, bool> inside = p => Math.Abs(_plane.DistanceTo(p)) < dTol &&
                (CustomLib2D.IsInside(lPolygon, p, _plane) || _extEdges.CurveList.Any(c => CustomLib3D.IsOn(p, c, dTol)));
            return bAllPoints ? lPoints.All(inside) : lPoints.Any(inside);
        }

        /// <summary>Crossing points of the line through <paramref name="p"/> along <paramref name="v"/> with the exterior contour (and the holes).</summary>
        public List<Point3D> IntersectWith(Point3D p, Vector3D v, bool bUseHoles)
        {
            List<Point3D> res = new List<Point3D>();
            if (_extEdges == null || v == null || v.IsZero)
            {
                return res;
            }
            double dTol = UserMode._dTolerance;
            double dLength = LoopSize(_extEdges) + p.DistanceTo(_extEdges.StartPoint);
            Vector3D w = v.Clone() as Vector3D;
            w.Length = 2 * dLength + 1;
            Line line = new Line(p - w, p + w);
            List<CompositeCurve> loops = new List<CompositeCurve> { _extEdges };
            if (bUseHoles)
            {
                loops.AddRange(_intEdges);
            }
            foreach (ICurve c in loops.SelectMany(l => l.CurveList))
            {
                foreach (Point3D q in CustomLib2D.Intersection(line, c, dTol))
                {
                    if (!res.Any(r => r.DistanceTo(q) < dTol))
                    {
                        res.Add(q);
                    }
                }
            }
            return res;
        }

        /// <summary>Part of the line through <paramref name="p"/> along <paramref name="v"/> between its extreme crossings with the exterior contour; null when it misses.</summary>
        public Segment3D IntersectWith(Vector3D v, Point3D p)
        {
            List<Point3D> l = IntersectWith(p, v, false);
            if (l.Count < 2)
            {
                return null;
            }
            Segment3D axis = new Segment3D(p, p + v);
            List<Point3D> sorted = l.OrderBy(q => axis.Project(q)).ToList();
            return new Segment3D(sorted.First(), sorted.Last());
        }

        #endregion

        #region Edits

        /// <summary>Applies a transformation to the surface and its contours.</summary>
        public void TransformBy(Transformation t)
        {
            _surface?.TransformBy(t);
            _extEdges?.TransformBy(t);
            foreach (CompositeCurve c in _intEdges)
            {
                c.TransformBy(t);
            }
            _plane?.TransformBy(t);
            Center?.TransformBy(t);
            if (Axis != null)
            {
                Axis.TransformBy(t);
                Axis.Normalize();
            }
            Generatrix?.TransformBy(t);
        }

        /// <summary>Moves the face by <paramref name="d"/> along its normal (a cylinder gets radius + d).</summary>
        public void Offset(double d)
        {
            if (IsPlanar && _plane != null)
            {
                Vector3D v = _plane.AxisZ.Clone() as Vector3D;
                v.Length = Math.Abs(d);
                if (d < 0)
                {
                    v.Negate();
                }
                TransformBy(new Translation(v));
                return;
            }
            if (_surface == null)
            {
                return;
            }
            _surface.Offset(d, CustomLib3D._dTolerance, out Surface s);
            if (s != null)
            {
                bool bInward = _bInwardNormal;
                CopyFrom(new CustomEntity(s, false, false, true, false));
                _bInwardNormal = bInward;
            }
        }

        /// <summary>Rebuilds the surface from the contours (plane face) and its display data.</summary>
        public void Regen()
        {
            if (IsPlanar && _extEdges != null)
            {
                Surface s = BuildPlanar(_plane, _extEdges, _intEdges);
                if (s != null)
                {
                    if (_surface != null)
                    {
                        CustomLib2D.CopyAttributes(_surface, s);
                        s.Visible = _surface.Visible;
                    }
                    _surface = s;
                }
            }
            _surface?.Regen(UserMode._dTolerance);
        }

        /// <summary>Turns the normals of the face over (plane flipped, cylinder normal towards the axis).</summary>
        public void InvertNormals()
        {
            _surface?.ReverseU();
            if (IsPlanar && _plane != null)
            {
                _plane.Flip();
                ReverseContour();
            }
            else
            {
                _bInwardNormal = !_bInwardNormal;
            }
        }

        /// <summary>Turns the face over: normals and contour direction.</summary>
        public void InvertOrientation()
        {
            InvertNormals();
            if (!IsPlanar)
            {
                ReverseContour();
            }
        }

        /// <summary>Reverses the direction of the exterior contour and of the holes.</summary>
        public void ReverseContour()
        {
            _extEdges?.Reverse();
            foreach (CompositeCurve c in _intEdges)
            {
                c.Reverse();
            }
        }

        /// <summary>
        /// Chains the contour pieces again (gaps closed, null pieces removed), turns the exterior contour counter-clockwise
        /// around the current normal and the holes the other way, and rebuilds the surface. For a cylinder,
        /// <paramref name="bInwardNormal"/> makes the normal point to the axis.
        /// </summary>
        public void CheckAndRepairContours(bool bInwardNormal)
        {
            if (_extEdges == null)
            {
                return;
            }
            if (IsCylindrical && _bInwardNormal != bInwardNormal)
            {
                _surface?.ReverseU();
                _bInwardNormal = bInwardNormal;
            }
            _extEdges = Chain(_extEdges.CurveList, CustomLib3D._dTolerance).FirstOrDefault() ?? _extEdges;
            _intEdges = new CustomLCCEdge(_intEdges.Select(c => Chain(c.CurveList, CustomLib3D._dTolerance).FirstOrDefault() ?? c));
            OrientContours();
            Regen();
        }

        /// <summary>
        /// Cuts a plane face by a plane: keeps the side the plane's normal points to when <paramref name="bKeepNormalSide"/>,
        /// else the other side. Holes wholly on the removed side go.
        /// </summary>
        public void Trim(Plane plane, bool bKeepNormalSide)
        {
            if (!IsPlanar || _extEdges == null)
            {
                return;
            }
            double s = bKeepNormalSide ? 1 : -1;
            Func<Point3D, double> side = p => s * Vector3D.Dot(new Vector3D(plane.Origin, p), plane.AxisZ);
            List<ICurve> kept = new List<ICurve>();
            foreach (ICurve c in _extEdges.CurveList)
            {
                int n = c is Line ? 1 : Math.Max(2, (int)Math.Ceiling(Math.Abs(c.Domain.Length) / (Math.PI / 36)));
                double t0 = c.Domain.t0, dt = c.Domain.Length / n;
                double? tStart = side(c.PointAt(t0)) >= 0 ? t0 : (double?)null;
                for (int k = 0; k < n; k++)
                {
                    double ta = t0 + k * dt, tb = ta + dt;
                    double da = side(c.PointAt(ta)), db = side(c.PointAt(tb));
                    if ((da >= 0) == (db >= 0))
                    {
                        continue;
                    }
                    double tc = ta + dt * da / (da - db);
                    if (da >= 0)
                    {
                        AddPiece(kept, c, tStart.Value, tc);
                        tStart = null;
                    }
                    else
                    {
                        tStart = tc;
                    }
                }
                if (tStart.HasValue)
                {
                    AddPiece(kept, c, tStart.Value, t0 + c.Domain.Length);
                }
            }
            if (kept.Count == 0)
            {
                return;
            }
            List<ICurve> closed = new List<ICurve>();
            for (int i = 0; i < kept.Count; i++)
            {
                closed.Add(kept[i]);
                Point3D pEnd = kept[i].EndPoint, pNext = kept[(i + 1) % kept.Count].StartPoint;
                if (pEnd.DistanceTo(pNext) > UserMode._dTolerance)
                {
                    closed.Add(new Line(pEnd, pNext));
                }
            }
            _extEdges = new CompositeCurve(closed);
            _intEdges = new CustomLCCEdge(_intEdges.Where(c => CustomLib2D.SamplePoints(c).Any(p => side(p) > 0)));
            Regen();
        }

        /// <summary>Stretches the face across the line of <paramref name="seg"/> by <paramref name="dFactor"/>.</summary>
        public void ScaleNonUniform(Segment3D seg, double dFactor)
        {
            if (_extEdges == null)
            {
                return;
            }
            _extEdges = CustomLib2D.ScaleNonUniform(_extEdges, seg, dFactor);
            _intEdges = new CustomLCCEdge(_intEdges.Select(c => CustomLib2D.ScaleNonUniform(c, seg, dFactor)));
            Regen();
        }

        /// <summary>
        /// Copy of this plane face whose contour is pushed, on the side facing each plane, up to the line where its plane
        /// meets that plane (the corner of two plates whose fold was removed).
        /// </summary>
        public CustomEntity ExtendPlanar(List<Plane> lPlanes)
        {
            CustomEntity res = new CustomEntity(this);
            if (!IsPlanar || _extEdges == null)
            {
                return res;
            }
            double dTol = CustomLib3D._dTolerance;
            List<Point3D> lPoints = CustomLib2D.SamplePoints(_extEdges).Select(p => p.Clone() as Point3D).ToList();
            foreach (Plane other in lPlanes)
            {
                Vector3D w = other.AxisZ - Vector3D.Dot(other.AxisZ, _plane.AxisZ) * _plane.AxisZ;
                if (w.Length < dTol)
                {
                    continue;
                }
                w.Normalize();
                List<double> d = lPoints.Select(p => Vector3D.Dot(new Vector3D(other.Origin, p), other.AxisZ)).ToList();
                double dNear = d.OrderBy(Math.Abs).First();
                for (int i = 0; i < lPoints.Count; i++)
                {
                    if (Math.Abs(d[i] - dNear) < dTol)
                    {
                        lPoints[i] = lPoints[i] + (-d[i] / Vector3D.Dot(w, other.AxisZ)) * w;
                    }
                }
            }
            res._extEdges = CustomLib2D.CreateCompositeCurve(lPoints);
            res.Regen();
            return res;
        }

        #endregion

        #region Static helpers

        /// <summary>
        /// Chains the trim edges of a surface into closed loops: the one spanning the largest box is the exterior contour,
        /// the others are the holes.
        /// </summary>
        public static void DispatchInteriorExteriorEdges(Surface surface, out CompositeCurve ccExt, out List<CompositeCurve> lInt)
        {
            DispatchInteriorExteriorEdges(surface, out ccExt, out lInt, CustomLib3D._dTolerance);
        }

        /// <summary>Same, with the tolerance that joins the edge ends (0 takes the default).</summary>
        public static void DispatchInteriorExteriorEdges(Surface surface, out CompositeCurve ccExt, out List<CompositeCurve> lInt, double dTol)
        {
            ccExt = null;
            lInt = new List<CompositeCurve>();
            ICurve[] edges = surface?.ExtractEdges();
            if (edges == null || edges.Length == 0)
            {
                return;
            }
            List<CompositeCurve> loops = Chain(edges, dTol > 0 ? dTol : CustomLib3D._dTolerance);
            ccExt = loops.OrderByDescending(LoopSize).First();
            loops.Remove(ccExt);
            lInt = loops;
        }

        /// <summary>Analytic pieces of a surface: its promoted (plane/cylinder) form, else the surface itself.</summary>
        public static List<Surface> Simplify(Surface surface, double dTol)
        {
            Surface s = surface.Promote() ?? surface;
            return new List<Surface> { s };
        }

        /// <summary>Chains curves end to start into loops (pieces reversed where needed, null pieces dropped).</summary>
        internal static List<CompositeCurve> Chain(IEnumerable<ICurve> curves, double dTol)
        {
            List<ICurve> todo = curves.Where(c => c != null && (c.Length() > dTol || c.StartPoint.DistanceTo(c.EndPoint) > dTol)).ToList();
            List<CompositeCurve> loops = new List<CompositeCurve>();
            while (todo.Count > 0)
            {
                List<ICurve> loop = new List<ICurve> { todo[0] };
                todo.RemoveAt(0);
                bool bFound = true;
                while (bFound && loop.Last().EndPoint.DistanceTo(loop[0].StartPoint) > dTol)
                {
                    bFound = false;
                    Point3D pEnd = loop.Last().EndPoint;
                    for (int i = 0; i < todo.Count; i++)
                    {
                        ICurve c = todo[i];
                        if (c.EndPoint.DistanceTo(pEnd) < dTol && c.StartPoint.DistanceTo(pEnd) >= dTol)
                        {
                            c = ((Entity)c).Clone() as ICurve;
                            c.Reverse();
                        }
                        if (c.StartPoint.DistanceTo(pEnd) < dTol)
                        {
                            loop.Add(c);
                            todo.RemoveAt(i);
                            bFound = true;
                            break;
                        }
                    }
                }
                loops.Add(new CompositeCurve(loop));
            }
            return loops;
        }

        /// <summary>Diagonal of the box of a loop.</summary>
        private static double LoopSize(CompositeCurve cc)
        {
            List<Point3D> l = CustomLib2D.SamplePoints(cc);
            return new Vector3D(new Point3D(l.Min(p => p.X), l.Min(p => p.Y), l.Min(p => p.Z)),
                                new Point3D(l.Max(p => p.X), l.Max(p => p.Y), l.Max(p => p.Z))).Length;
        }

        /// <summary>Signed area of a closed curve projected in a plane (counter-clockwise &gt; 0).</summary>
        internal static double PolygonArea(CompositeCurve cc, Plane plane)
        {
            List<Point3D> l = CustomLib2D.SamplePoints(cc);
            double a = 0;
            for (int i = 0; i < l.Count; i++)
            {
                Point2D p = plane.Project(l[i]), q = plane.Project(l[(i + 1) % l.Count]);
                a += p.X * q.Y - q.X * p.Y;
            }
            return a / 2.0;
        }

        /// <summary>Plane surface bounded by an exterior contour, with holes (plane of the contour when none is given).</summary>
        internal static Surface BuildPlanar(Plane plane, CompositeCurve ccExt, List<CompositeCurve> lInt)
        {
            if (plane == null)
            {
                plane = CustomLib3D.BestPlane(CustomLib2D.SamplePoints(ccExt));
            }
            List<List<ICurve>> loops = new List<List<ICurve>> { CloneCurves(ccExt) };
            loops.AddRange(lInt.Select(CloneCurves));
            return new PlanarSurface(plane.Clone() as Plane, loops);
        }

        private static List<ICurve> CloneCurves(CompositeCurve cc)
        {
            return cc.CurveList.Select(c => ((Entity)c).Clone() as ICurve).ToList();
        }

        #endregion

        #region Private

        /// <summary>Sets the face kind and the plane from the surface.</summary>
        private void Classify()
        {
            PlanarSurface ps = _surface as PlanarSurface;
            Plane pl = ps?.Plane;
            if (pl == null)
            {
                Plane p = null;
                if (_surface.IsPlanar(CustomLib3D._dTolerance, ref p))
                {
                    pl = p;
                }
            }
            if (pl != null)
            {
                IsPlanar = true;
                _plane = pl.Clone() as Plane;
                Center = _plane.Origin.Clone() as Point3D;
                Axis = _plane.AxisZ.Clone() as Vector3D;
                return;
            }
            if (_surface.Promote() is CylindricalSurface cs)
            {
                IsCylindrical = true;
                Radius = cs.Radius;
            }
        }

        /// <summary>Axis point, axis direction and generatrix of a cylinder face from its boundary arcs and lines.</summary>
        private void ReadCylinderGeometry()
        {
            if (!IsCylindrical || _extEdges == null)
            {
                return;
            }
            Arc arc = _extEdges.CurveList.OfType<Arc>().FirstOrDefault();
            if (arc != null)
            {
                Center = arc.Center.Clone() as Point3D;
                Axis = arc.Plane.AxisZ.Clone() as Vector3D;
                Axis.Normalize();
                Radius = arc.Radius;
            }
            Line line = _extEdges.CurveList.OfType<Line>().OrderByDescending(l => l.Length()).FirstOrDefault();
            Generatrix = line == null ? null : new Line(line.StartPoint, line.EndPoint);
            if (Center != null && Axis != null)
            {
                Point3D p = _extEdges.StartPoint;
                _surface.Project(p, out Point2D uv);
                Vector3D vRadial = new Vector3D(p.ProjectTo(new Segment3D(Center, Center + Axis)), p);
                _bInwardNormal = Vector3D.Dot(_surface.Normal(uv.X, uv.Y), vRadial) < 0;
            }
        }

        /// <summary>Exterior contour counter-clockwise around the plane normal, holes clockwise.</summary>
        private void OrientContours()
        {
            if (!IsPlanar || _plane == null || _extEdges == null)
            {
                return;
            }
            if (PolygonArea(_extEdges, _plane) < 0)
            {
                _extEdges.Reverse();
            }
            foreach (CompositeCurve c in _intEdges)
            {
                if (PolygonArea(c, _plane) > 0)
                {
                    c.Reverse();
                }
            }
        }

        /// <summary>Takes over the content of another face.</summary>
        private void CopyFrom(CustomEntity other)
        {
            _surface = other._surface;
            _extEdges = other._extEdges;
            _intEdges = other._intEdges;
            _plane = other._plane;
            IsPlanar = other.IsPlanar;
            IsCylindrical = other.IsCylindrical;
            Radius = other.Radius;
            Center = other.Center;
            Axis = other.Axis;
            Generatrix = other.Generatrix;
        }

        /// <summary>Merges consecutive lines of a contour that are on one line.</summary>
        private static CompositeCurve MergeAlignedLines(CompositeCurve cc)
        {
            List<ICurve> res = new List<ICurve>();
            foreach (ICurve c in cc.CurveList)
            {
                if (c is Line && res.LastOrDefault() is Line last &&
                    CustomLib3D.AreSimilar(new Vector3D(last.StartPoint, last.EndPoint), new Vector3D(c.StartPoint, c.EndPoint)))
                {
                    res[res.Count - 1] = new Line(last.StartPoint, c.EndPoint);
                }
                else
                {
                    res.Add(c);
                }
            }
            return new CompositeCurve(res);
        }

        /// <summary>Adds the piece of c between two of its parameters (c itself when whole).</summary>
        private static void AddPiece(List<ICurve> l, ICurve c, double ta, double tb)
        {
            if (Math.Abs(ta - c.Domain.t0) < 1e-12 && Math.Abs(tb - c.Domain.t1) < 1e-12)
            {
                l.Add(c);
                return;
            }
            ICurve piece = CustomLib2D.TrimPiece(c, ta, tb);
            if (piece != null)
            {
                l.Add(piece);
            }
        }

        #endregion
    }
}
