// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// A dimension: lines and arrows in its plane plus the measured value as a text.
    /// </summary>
    public abstract partial class Dimension : Text
    {
        #region Constructors

        /// <summary>Creates a dimension in the plane's axes.</summary>
        protected Dimension(Plane plane, double height) : base(plane, plane.Origin, "", height)
        {
            ArrowheadSize = height;
        }

        /// <summary>Copy constructor.</summary>
        protected Dimension(Dimension another) : base(another)
        {
            ArrowheadSize = another.ArrowheadSize;
            TextOverride = another.TextOverride;
            TextPrefix = another.TextPrefix;
            Precision = another.Precision;
        }

        #endregion

        #region Properties

        /// <summary>Length of the arrowheads.</summary>
        public double ArrowheadSize { get; set; }

        /// <summary>Text shown instead of the value when not null or empty.</summary>
        public string TextOverride { get; set; }

        /// <summary>Text put before the value.</summary>
        public string TextPrefix { get; set; } = "";

        /// <summary>Number of decimals of the value.</summary>
        public int Precision { get; set; } = 2;

        /// <summary>The measured value.</summary>
        internal abstract double Value { get; }

        /// <summary>Override, or prefix + value with Precision decimals.</summary>
        internal override string DisplayedText
        {
            get
            {
                if (!string.IsNullOrEmpty(TextOverride))
                {
                    return TextOverride;
                }
                return (TextPrefix ?? "") + Value.ToString("F" + Math.Max(0, Precision), CultureInfo.InvariantCulture);
            }
        }

        #endregion

        #region Geometry

        /// <summary>Appends the dimension lines and arrowheads (world coordinates, untransformed).</summary>
        internal abstract void AddLines(List<Point3D[]> lines);

        /// <summary>
        /// The dimension as plain entities with its attributes: each line and arrowhead as a CompositeCurve, then the
        /// shown string as a Text (empty strings give none).
        /// </summary>
        public Entity[] ConvertToCurves(Environment model)
        {
            List<Point3D[]> lines = new List<Point3D[]>();
            AddLines(lines);
            List<Entity> r = new List<Entity>();
            foreach (Point3D[] l in lines)
            {
                List<ICurve> segments = new List<ICurve>();
                for (int i = 0; i + 1 < l.Length; i++)
                {
                    segments.Add(new Line(l[i], l[i + 1]));
                }
                r.Add(new CompositeCurve(segments));
            }
            if (DisplayedText.Trim().Length > 0)
            {
                r.Add(new Text(TextPlane, TextPlane.Origin, DisplayedText, Height));
            }
            foreach (Entity e in r)
            {
                e.LayerName = LayerName;
                e.Color = Color;
                e.ColorMethod = ColorMethod;
            }
            return r.ToArray();
        }

        /// <summary>Lines, arrowheads and the text box.</summary>
        internal override void CollectWires(BlockKeyedCollection blocks, Transformation transformation, List<Point3D[]> wires)
        {
            List<Point3D[]> lines = new List<Point3D[]>();
            AddLines(lines);
            foreach (Point3D[] l in lines)
            {
                wires.Add(TransformWire(l, transformation));
            }
            base.CollectWires(blocks, transformation, wires);
        }

        /// <summary>The two strokes of an arrowhead with its tip at plane point (u, v) pointing along (du, dv) (unit).</summary>
        internal void AddArrow(List<Point3D[]> lines, double u, double v, double du, double dv)
        {
            double a = ArrowheadSize, w = ArrowheadSize / 3;
            Point3D tip = Plane.PointAt(u, v);
            lines.Add(new[] { Plane.PointAt(u - a * du - w * dv, v - a * dv + w * du), tip, Plane.PointAt(u - a * du + w * dv, v - a * dv - w * du) });
        }

        #endregion
    }

    /// <summary>
    /// A linear dimension: the distance between two points along the X axis of its plane, drawn at a dimension line point.
    /// </summary>
    public partial class LinearDim : Dimension
    {
        private Point3D _p1, _p2, _dimLinePoint;

        /// <summary>Creates the dimension of p1-p2 along plane.AxisX, its line passing by dimLinePoint.</summary>
        public LinearDim(Plane plane, Point3D p1, Point3D p2, Point3D dimLinePoint, double height) : base(plane, height)
        {
            _p1 = (Point3D)p1.Clone();
            _p2 = (Point3D)p2.Clone();
            _dimLinePoint = (Point3D)dimLinePoint.Clone();
        }

        /// <summary>Copy constructor.</summary>
        public LinearDim(LinearDim another) : base(another)
        {
            _p1 = (Point3D)another._p1.Clone();
            _p2 = (Point3D)another._p2.Clone();
            _dimLinePoint = (Point3D)another._dimLinePoint.Clone();
        }

        internal override double Value
        {
            get { return Math.Abs(Plane.Project(_p2).X - Plane.Project(_p1).X); }
        }

        /// <summary>Text centred above the middle of the dimension line.</summary>
        internal override Plane TextPlane
        {
            get
            {
                Point2D a = Plane.Project(_p1), b = Plane.Project(_p2);
                double v = Plane.Project(_dimLinePoint).Y;
                return new Plane(Plane.PointAt((a.X + b.X - TextWidth) / 2, v + 0.3 * Height), Plane.AxisX, Plane.AxisY);
            }
        }

        internal override void AddLines(List<Point3D[]> lines)
        {
            Point2D a = Plane.Project(_p1), b = Plane.Project(_p2);
            double v = Plane.Project(_dimLinePoint).Y;
            double ext = ArrowheadSize / 2;
            lines.Add(new[] { Plane.PointAt(a), Plane.PointAt(a.X, v + (v >= a.Y ? ext : -ext)) });
            lines.Add(new[] { Plane.PointAt(b), Plane.PointAt(b.X, v + (v >= b.Y ? ext : -ext)) });
            lines.Add(new[] { Plane.PointAt(a.X, v), Plane.PointAt(b.X, v) });
            double dir = b.X >= a.X ? 1 : -1;
            AddArrow(lines, a.X, v, -dir, 0);
            AddArrow(lines, b.X, v, dir, 0);
        }

        /// <summary>Transforms the plane and the points.</summary>
        public override void TransformBy(Transformation t)
        {
            base.TransformBy(t);
            _p1 = t.Apply(_p1);
            _p2 = t.Apply(_p2);
            _dimLinePoint = t.Apply(_dimLinePoint);
        }

        /// <summary>Deep copy of the same runtime type.</summary>
        public override object Clone()
        {
            LinearDim d = (LinearDim)base.Clone();
            d._p1 = (Point3D)_p1.Clone();
            d._p2 = (Point3D)_p2.Clone();
            d._dimLinePoint = (Point3D)_dimLinePoint.Clone();
            return d;
        }
    }

    /// <summary>
    /// A radial dimension: the radius of a circle, with a leader from the circle towards the text position.
    /// </summary>
    public partial class RadialDim : Dimension
    {
        private double _radius;
        private Point3D _textPosition;

        /// <summary>Creates the dimension of the circle's radius with its text at textPosition.</summary>
        public RadialDim(Circle circle, Point3D textPosition, double height) : base(circle.Plane, height)
        {
            _radius = circle.Radius;
            _textPosition = (Point3D)textPosition.Clone();
            TextPrefix = "R";
        }

        /// <summary>Copy constructor.</summary>
        public RadialDim(RadialDim another) : base(another)
        {
            _radius = another._radius;
            _textPosition = (Point3D)another._textPosition.Clone();
        }

        internal override double Value
        {
            get { return _radius; }
        }

        /// <summary>Text starting at the text position.</summary>
        internal override Plane TextPlane
        {
            get { return new Plane(Plane.PointAt(Plane.Project(_textPosition)), Plane.AxisX, Plane.AxisY); }
        }

        internal override void AddLines(List<Point3D[]> lines)
        {
            Point2D t = Plane.Project(_textPosition);
            double len = Math.Sqrt(t.X * t.X + t.Y * t.Y);
            double du = len > 0 ? t.X / len : 1, dv = len > 0 ? t.Y / len : 0;
            lines.Add(new[] { Plane.PointAt(0, 0), Plane.PointAt(t) });
            AddArrow(lines, _radius * du, _radius * dv, du, dv);
        }

        /// <summary>Transforms the plane (centre), radius and text position.</summary>
        public override void TransformBy(Transformation t)
        {
            _radius *= t.ApplyVector(Plane.AxisX).Length;
            base.TransformBy(t);
            _textPosition = t.Apply(_textPosition);
        }

        /// <summary>Deep copy of the same runtime type.</summary>
        public override object Clone()
        {
            RadialDim d = (RadialDim)base.Clone();
            d._textPosition = (Point3D)_textPosition.Clone();
            return d;
        }
    }
}
