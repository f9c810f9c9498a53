using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    /// <summary>
    /// 2D/planar curve toolbox: composite curves, line types of the unfold output, intersections, oblongs, sub-curves,
    /// snap to grid.
    /// </summary>
    public static partial class CustomLib2D
    {
        #region Composite curves

        /// <summary>Composite curve made of the given pieces, in order.</summary>
        public static CompositeCurve CreateCompositeCurve(List<ICurve> lCurves)
        {
            // The list is copied, so later changes to the caller's list leave the curve as it is;
            // the pieces themselves are the same objects.
            return new CompositeCurve(new List<ICurve>(lCurves));
        }

        /// <summary>Composite curve of one piece (a copy of a composite curve's pieces when given one).</summary>
        public static CompositeCurve CreateCompositeCurve(ICurve curve)
        {
            if (curve is CompositeCurve cc)
            {
                // Only the piece list is new; the pieces are shared with cc, so moving a piece of
                // one curve moves it in the other too.
                return new CompositeCurve(new List<ICurve>(cc.CurveList));
            }
            return new CompositeCurve(new List<ICurve> { curve });
        }

        /// <summary>Composite curve of one line.</summary>
        public static CompositeCurve CreateCompositeCurve(Line line)
        {
            // The cast selects the ICurve overload; without it the call would pick this Line
            // overload again and recurse without end.
            return CreateCompositeCurve((ICurve)line);
        }

        /// <summary>Closed polygon through the points.</summary>
        public static CompositeCurve CreateCompositeCurve(List<Point3D> lPoints)
        {
            List<ICurve> l = new List<ICurve>();
            // The index wraps, so the last point joins the first and the polygon closes without a
            // repeated start point.
            for (int i = 0; i < lPoints.Count; i++)
            {
                Point3D a = lPoints[i], b = lPoints[(i + 1) % lPoints.Count];
                // Points closer than the tolerance give no line, so a start point repeated at the
                // end adds nothing. An empty or one-point list gives a curve with no pieces.
                if (a.DistanceTo(b) > UserMode._dTolerance)
                {
                    l.Add(new Line(a, b));
                }
            }
            return new CompositeCurve(l);
        }

        /// <summary>Sets the colour and line type of the unfold-output line category on a curve.</summary>
        public static void ChangeLineType(ref CompositeCurve cc, eLineType type)
        {
            // A ref argument must be a variable of type Entity, hence the local. The same object
            // is changed, so cc gets the new colour.
            Entity e = cc;
            ChangeLineType(ref e, type);
        }

        /// <summary>Sets the colour and line type of the unfold-output line category on an entity.</summary>
        public static void ChangeLineType(ref Entity ent, eLineType type)
        {
            if (ent == null)
            {
                return;
            }
            ent.Color = LineTypesManager.GetColor(type);
            ent.ColorMethod = colorMethodType.byEntity;
            // The type name is used as line type only when a pattern of that name exists; every
            // other type is drawn "Continuous".
            bool bPattern = LineTypesManager._lPatterns.Any(p => p.PatternName == type.ToString());
            ent.LineTypeName = bPattern ? type.ToString() : "Continuous";
            ent.LineTypeMethod = colorMethodType.byEntity;
        }

        /// <summary>Part of a composite curve from <paramref name="pStart"/> to <paramref name="pEnd"/> (points on the curve).</summary>
        public static ICurve SubCurve(CompositeCurve cc, Point3D pStart, Point3D pEnd)
        {
            if (cc == null || pStart == null || pEnd == null)
            {
                return null;
            }
            // The loop below reads these parameters as if the pieces' domains were laid end to end
            // from 0, piece k starting at the sum of the earlier lengths.
            double t0 = 0, t1 = 0;
            cc.ClosestPointTo(pStart, ref t0);
            cc.ClosestPointTo(pEnd, ref t1);
            // The order of the two points does not matter; the result always runs in the curve's
            // own direction.
            if (t1 < t0)
            {
                double t = t0;
                t0 = t1;
                t1 = t;
            }
            List<ICurve> l = new List<ICurve>();
            double tStart = 0;
            foreach (ICurve c in cc.CurveList)
            {
                double len = c.Domain.Length, tEnd = tStart + len;
                double a = Math.Max(t0, tStart), b = Math.Min(t1, tEnd);
                // Example: pieces of lengths 1 and 2, t0 = 0.5, t1 = 2: the first piece gives
                // local 0.5 to 1, the second local 0 to 1 (both offset by their own domain start).
                if (b - a > 1e-9)
                {
                    ICurve piece = TrimPiece(c, c.Domain.t0 + (a - tStart), c.Domain.t0 + (b - tStart));
                    if (piece != null)
                    {
                        l.Add(piece);
                    }
                }
                tStart = tEnd;
            }
            // Null when both points fall on the same spot or every trimmed piece was too short.
            return l.Count == 0 ? null : new CompositeCurve(l);
        }

        /// <summary>Piece of a curve between two of its parameters (line or three-point arc).</summary>
        internal static ICurve TrimPiece(ICurve c, double a, double b)
        {
            Point3D p0 = c.PointAt(a), p1 = c.PointAt(b);
            // A piece shorter than the tolerance is dropped, so no zero-length line or degenerate
            // arc is made.
            if (p0.DistanceTo(p1) < UserMode._dTolerance)
            {
                return null;
            }
            if (c is Arc)
            {
                // Rebuilt through start, middle parameter and end, so the new arc bulges on the
                // same side as the old one.
                return new Arc(p0, c.PointAt((a + b) / 2.0), p1, false);
            }
            return new Line(p0, p1);
        }

        /// <summary>
        /// Stretches the curve across the line of <paramref name="seg"/>: the distance of every point to that line is
        /// multiplied by <paramref name="dFactor"/> (arcs go through their stretched start, middle and end).
        /// </summary>
        public static CompositeCurve ScaleNonUniform(CompositeCurve cc, Segment3D seg, double dFactor)
        {
            Func<Point3D, Point3D> scale = p =>
            {
                Point3D q = p.ProjectTo(seg);
                // Example: dFactor 2 puts a point 3 from the line at 6 from it, on the same side;
                // points on the line stay put.
                return q + dFactor * new Vector3D(q, p);
            };
            List<ICurve> l = new List<ICurve>();
            foreach (ICurve c in cc.CurveList)
            {
                Point3D a = scale(c.StartPoint), b = scale(c.EndPoint);
                if (c is Arc)
                {
                    // A stretched arc is no longer circular; it becomes the circle arc through the
                    // three stretched points, exact only at those points.
                    l.Add(new Arc(a, scale(c.PointAt(c.Domain.Mid)), b, false));
                }
                else
                {
                    l.Add(new Line(a, b));
                }
            }
            CompositeCurve res = new CompositeCurve(l);
            CopyAttributes(cc, res);
            return res;
        }

        /// <summary>Copies the display attributes of an entity.</summary>
        internal static void CopyAttributes(Entity from, Entity to)
        {
            to.Color = from.Color;
            to.ColorMethod = from.ColorMethod;
            to.LayerName = from.LayerName;
            to.LineTypeName = from.LineTypeName;
            to.LineTypeMethod = from.LineTypeMethod;
            // EntityData is assigned, so both entities refer to the same data object.
            to.EntityData = from.EntityData;
        }

        /// <summary>
        /// Oblong (slot) of width <paramref name="dWidth"/> lying inside the segment: two sides parallel to it and two
        /// half circles whose ends touch the segment's ends, in the plane of normal <paramref name="vNormal"/>.
        /// </summary>
        public static CompositeCurve CreateOblongInt(Segment3D seg, double dWidth, Vector3D vNormal)
        {
            // Example: segment length 10, width 4: r = 2, dHalf = 3, arc centres 3 either side of
            // the middle, caps reaching the ends at 5.
            double r = dWidth / 2.0;
            Vector3D u = new Vector3D(seg.P0, seg.P1);
            u.Normalize();
            // w runs across the slot in the plane; a normal parallel to the segment leaves w with
            // no length.
            Vector3D w = Vector3D.Cross(vNormal, u);
            w.Normalize();
            // When the width is at least the segment length, dHalf is 0: both caps share the
            // middle as centre and form a circle of diameter dWidth, wider than the segment.
            double dHalf = Math.Max(seg.Length / 2.0 - r, 0);
            Point3D m = seg.MidPoint;
            Point3D c0 = m - dHalf * u, c1 = m + dHalf * u;
            List<ICurve> l = new List<ICurve>();
            // The straight sides are left out at dHalf 0 so no zero-length lines are added.
            if (dHalf > 0)
            {
                l.Add(new Line(c0 - r * w, c1 - r * w));
            }
            // Each cap runs from one side through its tip to the other, so the loop goes side,
            // cap, side, cap without a jump.
            l.Add(new Arc(c1 - r * w, c1 + r * u, c1 + r * w, false));
            if (dHalf > 0)
            {
                l.Add(new Line(c1 + r * w, c0 + r * w));
            }
            l.Add(new Arc(c0 + r * w, c0 - r * u, c0 - r * w, false));
            return new CompositeCurve(l);
        }

        /// <summary>Outer loop and holes of a surface's trim edges.</summary>
        public static void ExtractLoops3D(Surface surface, out CompositeCurve ccOuter, out List<CompositeCurve> lInner)
        {
            CustomEntity.DispatchInteriorExteriorEdges(surface, out ccOuter, out lInner);
        }

        #endregion

        #region Curve tests and conversions

        /// <summary>Points along a curve (ends of lines, 10° steps on arcs).</summary>
        internal static List<Point3D> SamplePoints(ICurve c, bool bWithEnd)
        {
            List<Point3D> l = new List<Point3D>();
            if (c is CompositeCurve cc)
            {
                foreach (ICurve p in cc.CurveList)
                {
                    l.AddRange(SamplePoints(p, false));
                }
            }
            else
            {
                // One step per 10° (π/18) of parameter, at least 2; a 90° arc gives 9 steps. The
                // piece's end is left out so a composite does not repeat its shared points.
                int n = c is Line ? 1 : Math.Max(2, (int)Math.Ceiling(Math.Abs(c.Domain.Length) / (Math.PI / 18)));
                for (int i = 0; i < n; i++)
                {
                    l.Add(c.PointAt(c.Domain.t0 + c.Domain.Length * i / n));
                }
            }
            if (bWithEnd)
            {
                // For a composite only the last piece's end is added; on a closed curve it repeats
                // the first point.
                l.Add(c.EndPoint);
            }
            return l;
        }

        /// <summary>Polygon of a closed curve (no repeated end point).</summary>
        internal static List<Point3D> SamplePoints(CompositeCurve cc)
        {
            return SamplePoints(cc, false);
        }

        /// <summary>True when p is inside the polygon, both projected in the plane.</summary>
        internal static bool IsInside(List<Point3D> lPolygon, Point3D p, Plane plane)
        {
            Point2D q = plane.Project(p);
            bool bIn = false;
            for (int i = 0, j = lPolygon.Count - 1; i < lPolygon.Count; j = i++)
            {
                Point2D a = plane.Project(lPolygon[i]), b = plane.Project(lPolygon[j]);
                // Even-odd rule on a ray towards +X. The first test keeps only edges spanning q's
                // Y, so b.Y - a.Y is never 0 in the division. Points on an edge may go either way.
                if ((a.Y > q.Y) != (b.Y > q.Y) && q.X < (b.X - a.X) * (q.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    bIn = !bIn;
                }
            }
            return bIn;
        }

        /// <summary>True when both curves join the same end points (either way) and share their middle point.</summary>
        public static bool AreSame(ICurve c1, ICurve c2, ref bool bError)
        {
            if (c1 == null || c2 == null)
            {
                bError = true;
                return false;
            }
            double dTol = UserMode._dTolerance;
            // Ends may match in either order, so a reversed copy counts as the same curve.
            bool bSameEnds = (c1.StartPoint.DistanceTo(c2.StartPoint) < dTol && c1.EndPoint.DistanceTo(c2.EndPoint) < dTol) ||
                             (c1.StartPoint.DistanceTo(c2.EndPoint) < dTol && c1.EndPoint.DistanceTo(c2.StartPoint) < dTol);
            // The middle point tells apart a line and an arc, or two arcs bulging differently,
            // between the same ends.
            return bSameEnds && c1.PointAt(c1.Domain.Mid).DistanceTo(c2.PointAt(c2.Domain.Mid)) < dTol;
        }

        /// <summary>The curve as a Line when it is straight within the tolerance, else null.</summary>
        public static Line ConvertToLine(ICurve c, double dTol)
        {
            // A curve whose ends are within the tolerance, closed ones included, is never taken as
            // a line.
            if (c == null || c.StartPoint.DistanceTo(c.EndPoint) < dTol)
            {
                return null;
            }
            if (c is Line line)
            {
                return line;
            }
            Segment3D seg = new Segment3D(c.StartPoint, c.EndPoint);
            // Every sample must lie within dTol of the chord.
            foreach (Point3D p in SamplePoints(c, false))
            {
                if (p.DistanceTo(p.ProjectTo(seg)) > dTol)
                {
                    return null;
                }
            }
            return new Line(c.StartPoint, c.EndPoint);
        }

        /// <summary>The curve as an Arc through its start, middle and end when all its points are on that circle, else null.</summary>
        public static Arc ConvertToArc(Curve c, double dTol)
        {
            if (c == null)
            {
                return null;
            }
            if (c is Arc a)
            {
                return a;
            }
            Point3D p0 = c.StartPoint, pm = c.PointAt(c.Domain.Mid), p1 = c.EndPoint;
            // The cross product's length is twice the triangle's area; below dTol² the three
            // points count as aligned and no arc is made.
            if (Vector3D.Cross(new Vector3D(p0, pm), new Vector3D(p0, p1)).Length < dTol * dTol)
            {
                return null;
            }
            Arc arc = new Arc(p0, pm, p1, false);
            // The end point is sampled too, so the whole curve is checked against the circle.
            foreach (Point3D p in SamplePoints(c, true))
            {
                if (Math.Abs(p.DistanceTo(arc.Center) - arc.Radius) > dTol)
                {
                    return null;
                }
            }
            return arc;
        }

        /// <summary>The curve as a Line or an Arc when it is one within the tolerance, else unchanged.</summary>
        public static ICurve Convert(ICurve c, double dTol)
        {
            if (c is Line || c is Arc)
            {
                return c;
            }
            Line l = ConvertToLine(c, dTol);
            if (l != null)
            {
                return l;
            }
            // A line is tried before an arc; only Curve instances can become arcs, other kinds
            // come back unchanged.
            return (c is Curve curve ? ConvertToArc(curve, dTol) : null) ?? c;
        }

        /// <summary>Swept angle of an arc in radians.</summary>
        public static double AngleInRadians(Arc arc)
        {
            // The arc's parameter span is its sweep in radians; the sign is dropped.
            return Math.Abs(arc.Domain.Length);
        }

        /// <summary>Swept angle of an arc in degrees.</summary>
        public static double AngleInDegrees(Arc arc)
        {
            return AngleInRadians(arc) * 180.0 / Math.PI;
        }

        /// <summary>True when the pieces are arcs of one circle that close a full turn; gives its centre and radius.</summary>
        public static bool IsCircle(IList<ICurve> lCurves, ref Point3D pCenter, ref double dRadius)
        {
            double dTol = UserMode._dTolerance;
            if (lCurves == null || lCurves.Count == 0 || lCurves.Any(c => !(c is Arc)))
            {
                return false;
            }
            Arc first = (Arc)lCurves[0];
            double dAngle = 0;
            foreach (Arc a in lCurves.Cast<Arc>())
            {
                if (a.Center.DistanceTo(first.Center) > dTol || Math.Abs(a.Radius - first.Radius) > dTol)
                {
                    return false;
                }
                dAngle += AngleInRadians(a);
            }
            // The tolerance serves here as an angle. Only the total counts: two 180° arcs of one
            // circle pass wherever they lie.
            if (Math.Abs(dAngle - 2 * Math.PI) > dTol)
            {
                return false;
            }
            // A clone, so the caller's point is not the arc's own centre object.
            pCenter = first.Center.Clone() as Point3D;
            dRadius = first.Radius;
            return true;
        }

        /// <summary>True when both vectors point the same way (angle below the tolerance).</summary>
        public static bool AreSimilar(Vector3D v1, Vector3D v2)
        {
            return CustomLib3D.AreSimilar(v1, v2);
        }

        /// <summary>True when both vectors point the same way (angle below the tolerance).</summary>
        public static bool SameDirection(Vector3D v1, Vector3D v2)
        {
            return CustomLib3D.AreSimilar(v1, v2);
        }

        /// <summary>Segment between the two points farthest apart (all assumed on one line).</summary>
        public static Segment3D MaximizeSeg(List<Point3D> lPoints)
        {
            if (lPoints == null || lPoints.Count < 2)
            {
                return null;
            }
            Point3D a = lPoints[0], b = lPoints[1];
            // Starting at -1 makes the first pair win even when all points coincide. Every pair is
            // compared, n² / 2 distances.
            double dMax = -1;
            for (int i = 0; i < lPoints.Count; i++)
            {
                for (int j = i + 1; j < lPoints.Count; j++)
                {
                    double d = lPoints[i].DistanceTo(lPoints[j]);
                    if (d > dMax)
                    {
                        dMax = d;
                        a = lPoints[i];
                        b = lPoints[j];
                    }
                }
            }
            // Clones, so the segment does not share points with the list.
            return new Segment3D(a.Clone() as Point3D, b.Clone() as Point3D);
        }

        /// <summary>
        /// When both segments are on one line, <paramref name="common"/> is their overlap (null when none) and
        /// <paramref name="lRest"/> gets the parts of s1 outside s2; else common is null.
        /// </summary>
        public static void AreColinearAndIntersected(Segment3D s1, Segment3D s2, ref Segment3D common, ref List<Segment3D> lRest, double dTol)
        {
            common = null;
            // Both ends of s1 must be within dTol of their projections on s2, else the segments
            // are not colinear and nothing is added.
            if (s1.P0.DistanceTo(s1.P0.ProjectTo(s2)) > dTol || s1.P1.DistanceTo(s1.P1.ProjectTo(s2)) > dTol)
            {
                return;
            }
            // Parameters along s2 (0 at P0, 1 at P1). Example: s2 from x 0 to 10, s1 from -2 to 4:
            // lo = -0.2, hi = 0.4, common 0 to 4, rest -2 to 0.
            double a = s2.Project(s1.P0), b = s2.Project(s1.P1);
            double lo = Math.Min(a, b), hi = Math.Max(a, b);
            double c0 = Math.Max(lo, 0), c1 = Math.Min(hi, 1);
            if ((c1 - c0) * s2.Length > dTol)
            {
                common = new Segment3D(s2.PointAt(c0), s2.PointAt(c1));
            }
            // The part of s1 before s2's start; lRest must not be null and is appended to, never
            // cleared.
            if ((0 - lo) * s2.Length > dTol)
            {
                lRest.Add(new Segment3D(s2.PointAt(lo), s2.PointAt(Math.Min(0, hi))));
            }
            if ((hi - 1) * s2.Length > dTol)
            {
                lRest.Add(new Segment3D(s2.PointAt(Math.Max(1, lo)), s2.PointAt(hi)));
            }
        }

        #endregion

        #region Intersections

        /// <summary>Crossing points of a line segment and a curve (within the tolerance).</summary>
        public static Point3D[] Intersection(Line line, ICurve curve, double dTol)
        {
            Segment3D s = new Segment3D(line.StartPoint, line.EndPoint);
            List<Point3D> res = new List<Point3D>();
            List<Point3D> pts = SamplePoints(curve, true);
            if (curve is Arc arc)
            {
                // exact: line ∩ circle, kept when on the arc
                Point3D q = arc.Center.ProjectTo(s);
                double d = q.DistanceTo(arc.Center);
                if (d <= arc.Radius + dTol)
                {
                    Vector3D v = new Vector3D(s.P0, s.P1);
                    // The Max with 0 admits near tangents (d up to r + dTol); both points are then
                    // q, kept once.
                    v.Length = Math.Sqrt(Math.Max(arc.Radius * arc.Radius - d * d, 0));
                    foreach (Point3D p in new[] { q + v, q - v })
                    {
                        double t = s.Project(p);
                        double tc = 0;
                        // Kept when within dTol of the segment (scaled to parameter units), on the
                        // arc itself and not only on its circle, and not already found.
                        if (t > -dTol / s.Length && t < 1 + dTol / s.Length && arc.ClosestPointTo(p, ref tc) &&
                            arc.PointAt(tc).DistanceTo(p) < dTol && !res.Any(r => r.DistanceTo(p) < dTol))
                        {
                            res.Add(p);
                        }
                    }
                }
                return res.ToArray();
            }
            // Other curves are tested through their sample chords, so points on curved pieces lie
            // on the chords.
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                Point3D p = SegmentIntersection(s, new Segment3D(pts[i], pts[i + 1]), dTol);
                if (p != null && !res.Any(r => r.DistanceTo(p) < dTol))
                {
                    res.Add(p);
                }
            }
            return res.ToArray();
        }

        /// <summary>Crossing point of two line segments (within the tolerance), or null.</summary>
        internal static Point3D SegmentIntersection(Segment3D a, Segment3D b, double dTol)
        {
            // s along a and r along b are the closest points of the two lines; den = |u|²|v|² -
            // (u·v)² is 0 for parallel lines.
            Vector3D u = new Vector3D(a.P0, a.P1), v = new Vector3D(b.P0, b.P1), w = new Vector3D(b.P0, a.P0);
            double uu = Vector3D.Dot(u, u), uv = Vector3D.Dot(u, v), vv = Vector3D.Dot(v, v), uw = Vector3D.Dot(u, w), vw = Vector3D.Dot(v, w);
            double den = uu * vv - uv * uv;
            // A segment of near zero length gives no point.
            if (uu < 1e-18 || vv < 1e-18)
            {
                return null;
            }
            // A relative test, so parallelism does not depend on the segments' size. Parallel
            // segments meet only where an end lies on the other; an overlap gives the first such
            // end.
            if (Math.Abs(den) < 1e-12 * uu * vv)
            {
                // parallel: touching ends count
                foreach (Point3D p in new[] { b.P0, b.P1 })
                {
                    double t = a.Project(p);
                    if (t >= 0 && t <= 1 && p.DistanceTo(a.PointAt(t)) < dTol)
                    {
                        return p;
                    }
                }
                foreach (Point3D p in new[] { a.P0, a.P1 })
                {
                    double t = b.Project(p);
                    if (t >= 0 && t <= 1 && p.DistanceTo(b.PointAt(t)) < dTol)
                    {
                        return p;
                    }
                }
                return null;
            }
            double s = (uv * vw - vv * uw) / den, r = (uu * vw - uv * uw) / den;
            // dTol in parameter units of each segment: length 100 and dTol 0.01 give 1e-4, so ends
            // just past the segment still count.
            double ea = dTol / Math.Sqrt(uu), eb = dTol / Math.Sqrt(vv);
            if (s < -ea || s > 1 + ea || r < -eb || r > 1 + eb)
            {
                return null;
            }
            Point3D pa = a.PointAt(s), pb = b.PointAt(r);
            // Lines that pass each other in 3D give a point only when their closest points are
            // within dTol.
            return pa.DistanceTo(pb) < dTol ? pa : null;
        }

        /// <summary>True when two composite curves cross or touch.</summary>
        public static bool IntersectionCompositeCurveNew(CompositeCurve cc1, CompositeCurve cc2, double dTol)
        {
            // Both curves are replaced by their sample polylines; every chord pair is tested, and
            // touching counts.
            List<Point3D> a = SamplePoints(cc1, true), b = SamplePoints(cc2, true);
            for (int i = 0; i + 1 < a.Count; i++)
            {
                for (int j = 0; j + 1 < b.Count; j++)
                {
                    if (SegmentIntersection(new Segment3D(a[i], a[i + 1]), new Segment3D(b[j], b[j + 1]), dTol) != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region Grid

        /// <summary>Rounds X and Y of the point to the grid step of the user settings.</summary>
        public static void SnapToGrid(ref Point3D p)
        {
            // A step of 0 or less turns snapping off. Only X and Y change; Z keeps its value.
            double dStep = UserMode.GetGridStep();
            if (p == null || dStep <= 0)
            {
                return;
            }
            // Example: step 5, X 12.6 gives 15. Math.Round rounds halves to even, so 12.5 (2.5
            // steps) gives 10.
            p.X = Math.Round(p.X / dStep) * dStep;
            p.Y = Math.Round(p.Y / dStep) * dStep;
        }

        #endregion
    }
}
