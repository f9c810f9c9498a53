using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    /// <summary>
    /// 3D geometry toolbox: distances and angles, plane surfaces from contours, joining and cutting plane faces, faces
    /// joined by an edge, connected faces and the opposite face of a sheet (thickness).
    /// </summary>
    public static partial class CustomLib3D
    {
        #region Basics

        /// <summary>Tolerance of the 3D face comparisons (mm, or length of the difference of unit vectors).</summary>
        public static double _dTolerance
        {
            get { return 0.01; }
        }

        /// <summary>Distance between the tips of two vectors.</summary>
        public static double DistanceTo(Vector3D v1, Vector3D v2)
        {
            return Math.Sqrt((v1.X - v2.X) * (v1.X - v2.X) + (v1.Y - v2.Y) * (v1.Y - v2.Y) + (v1.Z - v2.Z) * (v1.Z - v2.Z));
        }

        /// <summary>Distance between two points.</summary>
        public static double DistanceTo(Point3D p1, Point3D p2)
        {
            return p1.DistanceTo(p2);
        }

        /// <summary>Distance between two screen points (pixels).</summary>
        public static double DistanceTo(System.Drawing.Point p1, System.Drawing.Point p2)
        {
            return Math.Sqrt((double)(p1.X - p2.X) * (p1.X - p2.X) + (double)(p1.Y - p2.Y) * (p1.Y - p2.Y));
        }

        /// <summary>Angle between two vectors in radians, 0 to pi.</summary>
        public static double AngleBetween(Vector3D v1, Vector3D v2)
        {
            double d = v1.Length * v2.Length;
            if (d < 1e-18)
            {
                return 0;
            }
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, Vector3D.Dot(v1, v2) / d)));
        }

        /// <summary>True when both vectors point the same way (angle below the tolerance).</summary>
        public static bool AreSimilar(Vector3D v1, Vector3D v2)
        {
            return v1 != null && v2 != null && !v1.IsZero && !v2.IsZero && AngleBetween(v1, v2) < UserMode._dTolerance;
        }

        /// <summary>True when both vectors are parallel, the same way or opposite.</summary>
        public static bool AreSimilarOrOp(Vector3D v1, Vector3D v2)
        {
            return AreSimilar(v1, v2) || AreSimilar(v1, -1 * v2);
        }

        /// <summary>Copy of a point.</summary>
        public static Point3D Copy(Point3D p)
        {
            return p == null ? null : new Point3D(p.X, p.Y, p.Z);
        }

        /// <summary>Transformation taking the three source points onto the three target points (origin, X, Y).</summary>
        public static Transformation Align3D(Point3D s0, Point3D t0, Point3D s1, Point3D t1, Point3D s2, Point3D t2)
        {
            return new Align3D(s0, t0, s1, t1, s2, t2);
        }

        /// <summary>Plane through points (origin at the first, normal by Newell's method).</summary>
        internal static Plane BestPlane(List<Point3D> lPoints)
        {
            double nx = 0, ny = 0, nz = 0;
            for (int i = 0; i < lPoints.Count; i++)
            {
                Point3D a = lPoints[i], b = lPoints[(i + 1) % lPoints.Count];
                nx += (a.Y - b.Y) * (a.Z + b.Z);
                ny += (a.Z - b.Z) * (a.X + b.X);
                nz += (a.X - b.X) * (a.Y + b.Y);
            }
            Vector3D n = new Vector3D(nx, ny, nz);
            if (n.IsZero)
            {
                n = Vector3D.AxisZ;
            }
            n.Normalize();
            return new Plane(lPoints[0], n);
        }

        #endregion

        #region Plane surfaces

        /// <summary>
        /// Plane surface bounded by a closed curve (a composite curve, a circle...). When a plane is given, the surface lies
        /// on it (the curve is projected on it, e.g. moved to the other face of the sheet) with its normal along the plane's.
        /// </summary>
        public static PlanarSurface CreatePlanarSurface(ICurve curve, Plane plane = null)
        {
            if (curve == null)
            {
                return null;
            }
            List<ICurve> l = curve is CompositeCurve cc ? new List<ICurve>(cc.CurveList) : new List<ICurve> { curve };
            return CreatePlanarSurface(l, plane);
        }

        /// <summary>Plane surface bounded by the chained curves, projected on the plane and with its normal when given.</summary>
        public static PlanarSurface CreatePlanarSurface(List<ICurve> lCurves, Plane plane)
        {
            List<ICurve> l = plane == null ? lCurves : lCurves.Select(c => ProjectOn(c, plane)).ToList();
            CompositeCurve cc = CustomEntity.Chain(l, UserMode._dTolerance).FirstOrDefault();
            if (cc == null)
            {
                return null;
            }
            if (plane != null && CustomEntity.PolygonArea(cc, plane) < 0)
            {
                cc.Reverse();
            }
            return CustomEntity.BuildPlanar(plane, cc, new List<CompositeCurve>()) as PlanarSurface;
        }

        /// <summary>Copy of a line or arc projected on a plane (moved along the normal when parallel to it).</summary>
        private static ICurve ProjectOn(ICurve c, Plane plane)
        {
            Func<Point3D, Point3D> proj = p => plane.PointAt(plane.Project(p));
            Func<Point3D, double> dist = p => Vector3D.Dot(p - plane.Origin, plane.AxisZ);
            Point3D a = c.StartPoint, m = c.PointAt(c.Domain.Mid), b = c.EndPoint;
            double da = dist(a);
            if (Math.Abs(dist(m) - da) < UserMode._dTolerance && Math.Abs(dist(b) - da) < UserMode._dTolerance)
            {
                ICurve copy = ((Entity)c).Clone() as ICurve;
                copy.TransformBy(new Translation(new Vector3D(a, proj(a))));
                return copy;
            }
            return c is Line ? (ICurve)new Line(proj(a), proj(b)) : new Arc(proj(a), proj(m), proj(b), false);
        }

        /// <summary>
        /// One plane face made of coplanar faces that touch along edges: the shared edge pieces cancel, the rest is chained
        /// into the exterior contour (the largest loop) and holes. Null when the list is empty or not planar.
        /// </summary>
        public static CustomEntity Join(List<CustomEntity> lEntities)
        {
            List<CustomEntity> l = lEntities.Where(e => e != null && e.IsPlanar && e.ExtEdges != null).ToList();
            if (l.Count == 0)
            {
                return null;
            }
            double dTol = _dTolerance;
            List<Point3D> lVertices = l.SelectMany(e => e.ExtEdges.CurveList.Select(c => c.StartPoint)).ToList();
            List<ICurve> pieces = new List<ICurve>();
            foreach (CustomEntity e in l)
            {
                foreach (ICurve c in e.ExtEdges.CurveList)
                {
                    pieces.AddRange(SplitAt(c, lVertices, dTol));
                }
            }
            List<ICurve> remaining = new List<ICurve>();
            bool[] removed = new bool[pieces.Count];
            for (int i = 0; i < pieces.Count; i++)
            {
                for (int j = i + 1; j < pieces.Count && !removed[i]; j++)
                {
                    bool bErr = false;
                    if (!removed[j] && CustomLib2D.AreSame(pieces[i], pieces[j], ref bErr))
                    {
                        removed[i] = removed[j] = true;
                    }
                }
                if (!removed[i])
                {
                    remaining.Add(pieces[i]);
                }
            }
            List<CompositeCurve> loops = CustomEntity.Chain(remaining, dTol);
            if (loops.Count == 0)
            {
                return null;
            }
            CompositeCurve ext = loops.OrderByDescending(c => Math.Abs(CustomEntity.PolygonArea(c, l[0].PlanarPlane))).First();
            loops.Remove(ext);
            loops.AddRange(l.SelectMany(e => e.IntLCCEdges).Select(c => c.Clone() as CompositeCurve));
            Plane plane = l[0].PlanarPlane.Clone() as Plane;
            if (CustomEntity.PolygonArea(ext, plane) < 0)
            {
                ext.Reverse();
            }
            Surface s = CustomEntity.BuildPlanar(plane, ext, loops);
            if (s == null)
            {
                return null;
            }
            CustomLib2D.CopyAttributes(l[0].GetSurface(), s);
            return new CustomEntity(s, false, false, true, true);
        }

        /// <summary>A line cut at the given points lying inside it (other curves unchanged).</summary>
        private static List<ICurve> SplitAt(ICurve c, List<Point3D> lPoints, double dTol)
        {
            if (!(c is Line))
            {
                return new List<ICurve> { c };
            }
            Segment3D seg = new Segment3D(c.StartPoint, c.EndPoint);
            List<double> ts = lPoints.Where(p => p.DistanceTo(p.ProjectTo(seg)) < dTol)
                                     .Select(p => seg.Project(p))
                                     .Where(t => t * seg.Length > dTol && (1 - t) * seg.Length > dTol)
                                     .OrderBy(t => t).ToList();
            List<ICurve> res = new List<ICurve>();
            Point3D pPrev = c.StartPoint;
            foreach (double t in ts.Concat(new[] { 1.0 }))
            {
                Point3D p = seg.PointAt(t);
                if (p.DistanceTo(pPrev) > dTol)
                {
                    res.Add(new Line(pPrev, p));
                    pPrev = p;
                }
            }
            return res;
        }

        /// <summary>
        /// Plane face cut along the line p0-p1: keeps the part of the face on the side opposite to <paramref name="vShift"/>
        /// (a flange ending where the new bend starts). Without <paramref name="bSide"/> (the flange past the bend) the part is
        /// turned over, its normal reversed. The notch flag is accepted for the callers; the cut always spans the whole face.
        /// Null when nothing is left.
        /// </summary>
        public static CustomEntity AdaptObject(Point3D p0, Point3D p1, Vector3D vShift, CustomEntity entity, bool bNotch, double dTol, bool bSide)
        {
            if (entity == null || !entity.IsPlanar || vShift == null || vShift.IsZero)
            {
                return null;
            }
            Vector3D n = InPlanePerpendicular(entity.PlanarPlane, p0, p1, vShift);
            CustomEntity res = new CustomEntity(entity);
            res.Trim(new Plane(p0, n), false);
            if (!bSide && res.ExtEdges != null)
            {
                res.InvertNormals();
            }
            return res.ExtEdges == null || res.Area < dTol * dTol ? null : res;
        }

        /// <summary>
        /// Part of a plane face between the line oldP0-oldP1 and the line newP0-newP1 (the unfolded bend between its two
        /// tangent lines). Null when both lines coincide.
        /// </summary>
        public static CustomEntity CutSurface(Point3D oldP0, Point3D newP0, Point3D newP1, Point3D oldP1, CustomEntity entity, bool bAdapt, bool bKeepHoles)
        {
            if (entity == null || !entity.IsPlanar)
            {
                return null;
            }
            Segment3D segOld = new Segment3D(oldP0, oldP1);
            Vector3D v = new Vector3D(newP0.ProjectTo(segOld), newP0);
            if (v.Length < _dTolerance)
            {
                return null;
            }
            Vector3D n = InPlanePerpendicular(entity.PlanarPlane, oldP0, oldP1, v);
            CustomEntity res = new CustomEntity(entity);
            res.Trim(new Plane(oldP0, n), true);
            res.Trim(new Plane(newP0, n), false);
            return res.ExtEdges == null ? null : res;
        }

        /// <summary>Unit vector in the plane, perpendicular to the line p0-p1, on the side of v.</summary>
        private static Vector3D InPlanePerpendicular(Plane plane, Point3D p0, Point3D p1, Vector3D v)
        {
            Vector3D n = Vector3D.Cross(plane.AxisZ, new Vector3D(p0, p1));
            n.Normalize();
            if (Vector3D.Dot(n, v) < 0)
            {
                n.Negate();
            }
            return n;
        }

        #endregion

        #region Connected faces

        /// <summary>
        /// True when two faces share a piece of boundary: <paramref name="lPoints"/> gets the ends of the shared piece and
        /// the two out curves the edges of each face that touch.
        /// </summary>
        public static bool AreJoined(CustomEntity e1, CustomEntity e2, out List<Point3D> lPoints, out ICurve c1, out ICurve c2)
        {
            lPoints = new List<Point3D>();
            c1 = c2 = null;
            if (e1 == null || e2 == null || e1 == e2 || e1.ExtEdges == null || e2.ExtEdges == null)
            {
                return false;
            }
            double dTol = _dTolerance;
            IEnumerable<ICurve> edges1 = e1.ExtEdges.CurveList.Concat(e1.IntLCCEdges.SelectMany(c => c.CurveList));
            IEnumerable<ICurve> edges2 = e2.ExtEdges.CurveList.Concat(e2.IntLCCEdges.SelectMany(c => c.CurveList)).ToList();
            foreach (ICurve a in edges1)
            {
                foreach (ICurve b in edges2)
                {
                    List<Point3D> common = new[] { a.StartPoint, a.EndPoint, a.PointAt(a.Domain.Mid) }.Where(p => IsOn(p, b, dTol))
                        .Concat(new[] { b.StartPoint, b.EndPoint }.Where(p => IsOn(p, a, dTol))).ToList();
                    List<Point3D> distinct = new List<Point3D>();
                    foreach (Point3D p in common.Where(p => !distinct.Any(q => q.DistanceTo(p) < dTol)))
                    {
                        distinct.Add(p);
                    }
                    if (distinct.Count >= 2)
                    {
                        lPoints = distinct;
                        c1 = a;
                        c2 = b;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same test; <paramref name="bReversedNormal"/> tells that the normals of both faces at the joint point opposite
        /// ways and <paramref name="arc"/> is the shared edge when it is an arc.
        /// </summary>
        public static bool AreJoined(CustomEntity e1, CustomEntity e2, out List<Point3D> lPoints, out bool bReversedNormal, out Arc arc)
        {
            bReversedNormal = false;
            arc = null;
            if (!AreJoined(e1, e2, out lPoints, out ICurve c1, out ICurve c2))
            {
                return false;
            }
            arc = (c1 as Arc) ?? (c2 as Arc);
            Vector3D n1 = e1.Normal(lPoints[0]), n2 = e2.Normal(lPoints[0]);
            bReversedNormal = Vector3D.Dot(n1, n2) < 0;
            return true;
        }

        /// <summary>True when p is on the curve within the tolerance.</summary>
        internal static bool IsOn(Point3D p, ICurve c, double dTol)
        {
            if (c is Curve curve)
            {
                double t = 0;
                curve.ClosestPointTo(p, ref t);
                return curve.PointAt(t).DistanceTo(p) < dTol;
            }
            return CustomLib2D.SamplePoints(c, true).Any(q => q.DistanceTo(p) < dTol);
        }

        /// <summary>
        /// Faces reached from face <paramref name="iStart"/> through shared edges where the surface goes on smoothly (same
        /// normal line at the joint), i.e. one side of the sheet: the side faces, square to it, are not crossed, so the
        /// thickness <paramref name="dThickness"/> is not needed by this rule. With <paramref name="bSameNormal"/> the normals
        /// must also point the same way.
        /// </summary>
        public static List<CustomEntity> GetConnectedEntities(int iStart, List<CustomEntity> lEntities, double dThickness, bool bSameNormal = false)
        {
            List<CustomEntity> res = new List<CustomEntity>();
            if (iStart < 0 || iStart >= lEntities.Count)
            {
                return res;
            }
            Queue<CustomEntity> todo = new Queue<CustomEntity>();
            todo.Enqueue(lEntities[iStart]);
            res.Add(lEntities[iStart]);
            while (todo.Count > 0)
            {
                CustomEntity cur = todo.Dequeue();
                foreach (CustomEntity other in lEntities.Where(e => !res.Contains(e)))
                {
                    if (!AreJoined(cur, other, out List<Point3D> lPoints, out ICurve c1, out ICurve c2))
                    {
                        continue;
                    }
                    Point3D p = new Segment3D(lPoints[0], lPoints[lPoints.Count - 1]).MidPoint;
                    Vector3D n1 = cur.Normal(p), n2 = other.Normal(p);
                    double dAngle = AngleBetween(n1, n2);
                    bool bSmooth = dAngle < _dTolerance || (!bSameNormal && Math.PI - dAngle < _dTolerance);
                    if (bSmooth)
                    {
                        res.Add(other);
                        todo.Enqueue(other);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Index of the plane face facing face <paramref name="iFace"/> across the sheet: parallel, at the thickness
        /// distance, normal the other way, overlapping it; -1 when none (faces in <paramref name="lExcepted"/> skipped).
        /// </summary>
        public static int GetOppositeSurface(int iFace, double dThickness, List<CustomEntity> lEntities, List<int> lExcepted)
        {
            CustomEntity face = lEntities[iFace];
            if (!face.IsPlanar)
            {
                return -1;
            }
            double dTol = _dTolerance;
            for (int i = 0; i < lEntities.Count; i++)
            {
                CustomEntity other = lEntities[i];
                if (i == iFace || lExcepted.Contains(i) || !other.IsPlanar || other.ExtEdges == null ||
                    !AreSimilarOrOp(face.PlanarPlane.AxisZ, other.PlanarPlane.AxisZ))
                {
                    continue;
                }
                if (Math.Abs(Math.Abs(face.PlanarPlane.DistanceTo(other.PlanarPlane.Origin)) - dThickness) > dTol)
                {
                    continue;
                }
                // overlap: the middle of one face projects inside the other
                List<Point3D> lPolygon = CustomLib2D.SamplePoints(face.ExtEdges), lOther = CustomLib2D.SamplePoints(other.ExtEdges);
                bool bOverlap = CustomLib2D.IsInside(lPolygon, Centroid(lOther), face.PlanarPlane) ||
                                CustomLib2D.IsInside(lOther, Centroid(lPolygon), other.PlanarPlane);
                if (bOverlap)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>Mean of points.</summary>
        private static Point3D Centroid(List<Point3D> lPoints)
        {
            return new Point3D(lPoints.Average(p => p.X), lPoints.Average(p => p.Y), lPoints.Average(p => p.Z));
        }

        #endregion

        #region 3D conversion

        /// <summary>
        /// Index of the cylinder face facing cylinder face <paramref name="iFace"/> across the sheet: same axis, radius
        /// differing by the thickness, overlapping along the axis; -1 when none. <paramref name="lWarnings"/> gets
        /// FacesNotConverted when none is found, <paramref name="lOtherRadius"/> the coaxial faces at another radius and
        /// <paramref name="lExceptedMatches"/> the faces that would match but are in <paramref name="lExcepted"/>.
        /// </summary>
        public static int GetOppositeCylSurface(int iFace, double dThickness, List<CustomEntity> lEntities, List<int> lExcepted, double dTol,
            out List<WarningInfo> lWarnings, out List<int> lOtherRadius, out List<int> lExceptedMatches)
        {
            lWarnings = new List<WarningInfo>();
            lOtherRadius = new List<int>();
            lExceptedMatches = new List<int>();
            CustomEntity face = lEntities[iFace];
            double dTolerance = Math.Max(dTol, _dTolerance);
            int iFound = -1;
            for (int i = 0; i < lEntities.Count && face.IsCylindrical && face.Axis != null; i++)
            {
                CustomEntity other = lEntities[i];
                if (i == iFace || !other.IsCylindrical || other.Axis == null || !AreSimilarOrOp(face.Axis, other.Axis))
                {
                    continue;
                }
                Segment3D axis = new Segment3D(face.Center, face.Center + face.Axis);
                if (other.Center.DistanceTo(other.Center.ProjectTo(axis)) > dTolerance || !OverlapAlong(face, other, axis))
                {
                    continue;
                }
                if (Math.Abs(Math.Abs(face.Radius - other.Radius) - dThickness) > dTolerance)
                {
                    lOtherRadius.Add(i);
                }
                else if (lExcepted.Contains(i))
                {
                    lExceptedMatches.Add(i);
                }
                else if (iFound < 0)
                {
                    iFound = i;
                }
            }
            if (iFound < 0)
            {
                lWarnings.Add(WarningInfo.FacesNotConverted);
            }
            return iFound;
        }

        /// <summary>True when the two faces' ranges along the axis overlap.</summary>
        private static bool OverlapAlong(CustomEntity a, CustomEntity b, Segment3D axis)
        {
            List<double> ta = CustomLib2D.SamplePoints(a.ExtEdges).Select(p => axis.Project(p)).ToList();
            List<double> tb = CustomLib2D.SamplePoints(b.ExtEdges).Select(p => axis.Project(p)).ToList();
            return Math.Min(ta.Max(), tb.Max()) - Math.Max(ta.Min(), tb.Min()) > _dTolerance / Math.Max(axis.Length, 1e-9);
        }

        /// <summary>
        /// Rounds the sharp joints of a one-side model: every pair of plane faces joined along a straight edge at an angle gets
        /// a cylinder face of radius <paramref name="dRadius"/> tangent to both (on the inner side of the corner, or its
        /// outer side at radius + thickness when <paramref name="bInnerRadius"/> is false), and both faces are cut back to
        /// the tangent lines. A constraint whose _bCreateFold is false keeps its pair sharp. <paramref name="lEntities"/> gets
        /// the cut faces; the result holds them followed by the new cylinders.
        /// </summary>
        public static List<CustomEntity> AddCylindersToIntersections(ref List<CustomEntity> lEntities, double dRadius, double dThickness, bool bInnerRadius, List<ConstraintOneSide> lConstraints)
        {
            List<CustomEntity> lFaces = lEntities.Select(e => new CustomEntity(e)).ToList();
            List<CustomEntity> lCylinders = new List<CustomEntity>();
            double dTol = _dTolerance;
            for (int i = 0; i < lFaces.Count; i++)
            {
                for (int j = i + 1; j < lFaces.Count; j++)
                {
                    ConstraintOneSide c = lConstraints?.FirstOrDefault(k => (k._indexA == i && k._indexB == j) || (k._indexA == j && k._indexB == i));
                    if ((c != null && !c._bCreateFold) || !lFaces[i].IsPlanar || !lFaces[j].IsPlanar ||
                        AreSimilarOrOp(lFaces[i].PlanarPlane.AxisZ, lFaces[j].PlanarPlane.AxisZ) ||
                        !AreJoined(lFaces[i], lFaces[j], out List<Point3D> lPoints, out ICurve e1, out ICurve e2) || !(e1 is Line))
                    {
                        continue;
                    }
                    CustomEntity cyl = RoundJoint(lFaces[i], lFaces[j], new Segment3D(lPoints[0], lPoints[lPoints.Count - 1]),
                        bInnerRadius ? dRadius : dRadius + dThickness, dTol);
                    if (cyl != null)
                    {
                        lCylinders.Add(cyl);
                    }
                }
            }
            lEntities = lFaces;
            return lFaces.Concat(lCylinders).ToList();
        }

        /// <summary>Cuts two plane faces back from their common edge and gives the cylinder face joining them.</summary>
        private static CustomEntity RoundJoint(CustomEntity a, CustomEntity b, Segment3D edge, double dRadius, double dTol)
        {
            Vector3D e = new Vector3D(edge.P0, edge.P1);
            e.Normalize();
            Func<CustomEntity, Vector3D> inward = f =>
            {
                Vector3D d = Vector3D.Cross(f.PlanarPlane.AxisZ, e);
                d.Normalize();
                Point3D pTest = edge.MidPoint + 10 * dTol * d;
                return CustomLib2D.IsInside(CustomLib2D.SamplePoints(f.ExtEdges), pTest, f.PlanarPlane) ? d : -1 * d;
            };
            Vector3D da = inward(a), db = inward(b);
            double dIncluded = AngleBetween(da, db);
            if (dIncluded < dTol || dIncluded > Math.PI - dTol)
            {
                return null;
            }
            double dSetback = dRadius / Math.Tan(dIncluded / 2.0);
            Vector3D bis = da + db;
            bis.Normalize();
            double dCenter = dRadius / Math.Sin(dIncluded / 2.0);
            a.Trim(new Plane(edge.P0 + dSetback * da, da), true);
            b.Trim(new Plane(edge.P0 + dSetback * db, db), true);
            Point3D c0 = edge.P0 + dCenter * bis, c1 = edge.P1 + dCenter * bis;
            Arc arc0 = new Arc(c0, edge.P0 + dSetback * da, edge.P0 + dSetback * db);
            Arc arc1 = new Arc(c1, edge.P1 + dSetback * da, edge.P1 + dSetback * db);
            Surface s = Surface.Ruled(arc0, arc1);
            CustomLib2D.CopyAttributes(a.GetSurface(), s);
            return new CustomEntity(s, false, false, true, false);
        }

        #endregion
    }
}
