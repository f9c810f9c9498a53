// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// A straight segment; parameter t is the distance from StartPoint.
    /// </summary>
    public partial class Line : Curve
    {
        #region Constructors

        /// <summary>Creates the line from start to end (the points are kept, not copied).</summary>
        public Line(Point3D start, Point3D end)
        {
            _start = start;
            _end = end;
        }

        /// <summary>Copy constructor.</summary>
        public Line(Line another) : base(another)
        {
            _start = (Point3D)another._start.Clone();
            _end = (Point3D)another._end.Clone();
        }

        #endregion

        #region Geometry

        private Point3D _start, _end;

        /// <summary>First point (live).</summary>
        public override Point3D StartPoint
        {
            get { return _start; }
        }

        /// <summary>Last point (live).</summary>
        public override Point3D EndPoint
        {
            get { return _end; }
        }

        /// <summary>[0, Length].</summary>
        public override Interval Domain
        {
            get { return new Interval(0, Length()); }
        }

        /// <summary>Point at distance t from the start.</summary>
        public override Point3D PointAt(double t)
        {
            double l = Length();
            return l == 0 ? (Point3D)StartPoint.Clone() : new Segment3D(StartPoint, EndPoint).PointAt(t / l);
        }

        internal override Vector3D TangentAt(double t)
        {
            Vector3D d = EndPoint - StartPoint;
            d.Normalize();
            return d;
        }

        /// <summary>Distance between the end points.</summary>
        public override double Length()
        {
            return StartPoint.DistanceTo(EndPoint);
        }

        /// <summary>The two live end points.</summary>
        public override Point3D[] Vertices
        {
            get { return new[] { StartPoint, EndPoint }; }
        }

        /// <summary>Swaps the end points.</summary>
        public override void Reverse()
        {
            Point3D s = _start;
            _start = _end;
            _end = s;
        }

        /// <summary>Transforms both end points in place.</summary>
        public override void TransformBy(Transformation t)
        {
            StartPoint.TransformBy(t);
            EndPoint.TransformBy(t);
        }

        /// <summary>The segment's point on the plane (within tol of the ends), if any.</summary>
        public override Point3D[] IntersectWith(Plane p, double tol)
        {
            double d0 = Vector3D.Dot(StartPoint - p.Origin, p.AxisZ);
            double d1 = Vector3D.Dot(EndPoint - p.Origin, p.AxisZ);
            List<Point3D> r = new List<Point3D>();
            if (Math.Abs(d0) <= tol)
            {
                r.Add((Point3D)StartPoint.Clone());
            }
            if (Math.Abs(d1) <= tol)
            {
                AddDistinct(r, (Point3D)EndPoint.Clone(), tol);
            }
            if (r.Count == 0 && d0 * d1 < 0)
            {
                r.Add(new Segment3D(StartPoint, EndPoint).PointAt(d0 / (d0 - d1)));
            }
            return r.ToArray();
        }

        /// <summary>Parameter (distance from start) of the closest point on the segment.</summary>
        public override bool ClosestPointTo(Point3D p, ref double t)
        {
            Segment3D s = new Segment3D(StartPoint, EndPoint);
            t = Math.Max(0, Math.Min(1, s.Project(p))) * Length();
            return true;
        }

        /// <summary>Deep copy of the same runtime type.</summary>
        public override object Clone()
        {
            Line l = (Line)base.Clone();
            l._start = (Point3D)_start.Clone();
            l._end = (Point3D)_end.Clone();
            return l;
        }

        #endregion

        #region Helpers

        internal override Point3D[] Tessellate(double maxAngle)
        {
            return Vertices;
        }

        #endregion
    }
}
