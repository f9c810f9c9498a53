using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace UnfoldFileFormat
{
    #region Contours

    /// <summary>Kinds of contours: face contours, holes, stamped patterns and pinned bumps, and the CAM categories.</summary>
    public enum ContourType
    {
        NONE, UNKNOWN, Single, SurfaceContour, Hole, Cutout,
        HoleContourFromTop, HoleContourFromBottom, PatternFromTop, PatternFromBottom, PatternBorderFromTop, PatternBorderFromBottom,
        PinnedBumpContourFromTop, PinnedBumpContourFromBottom, PinnedBumpPeakFromTop, PinnedBumpPeakFromBottom,
        FLAT, BENDING, EXT_BENDING, REC_BEND_MACH, EXT_REC_BEND_MACH, FIXING_HOLE_MACH, IN_FIXING_HOLE_MACH, ENGRAVING, TAPPING
    }

    /// <summary>Edge of a contour: a straight edge P0-P1 or a polyline through points (a curved corner).</summary>
    public partial class CustomEdge
    {
        /// <summary>Position of an edge in the part (stored in IEdgeType).</summary>
        public enum edgetype
        {
            outside, inside
        }

        /// <summary>Geometric kind of an edge.</summary>
        public enum IEdgeTypeEnum
        {
            Line, Polyline
        }

        /// <summary>Straight edge of the given type (an edgetype value).</summary>
        public CustomEdge(int iType, Point3D p0, Point3D p1)
        {
            IEdgeType = (short)iType;
            Points = new List<Point3D> { p0, p1 };
        }

        /// <summary>Polyline edge through the points; an outside edge when <paramref name="bOutside"/>.</summary>
        public CustomEdge(List<Point3D> lPoints, bool bOutside)
        {
            IEdgeType = (short)(bOutside ? edgetype.outside : edgetype.inside);
            Points = new List<Point3D>(lPoints);
        }

        /// <summary>Edge type (an edgetype value).</summary>
        public short IEdgeType { get; set; }

        /// <summary>Points of the edge, from P0 to P1.</summary>
        public List<Point3D> Points { get; private set; }

        /// <summary>Start point.</summary>
        public Point3D P0
        {
            get { return Points[0]; }
        }

        /// <summary>End point.</summary>
        public Point3D P1
        {
            get { return Points[Points.Count - 1]; }
        }
    }

    /// <summary>A contour: its edges, its curve and its kind.</summary>
    public partial class CustomContour
    {
        private CompositeCurve _curve;

        /// <summary>Copy of a contour.</summary>
        public CustomContour(CustomContour other)
        {
            ContourType = other.ContourType;
            Edges = other.Edges.Select(e => new CustomEdge(e.Points.Select(p => p.Clone() as Point3D).ToList(), true) { IEdgeType = e.IEdgeType }).ToList();
            _curve = other._curve.Clone() as CompositeCurve;
        }

        /// <summary>Contour made of edges, chained in order.</summary>
        public CustomContour(List<CustomEdge> lEdges, ContourType type)
        {
            ContourType = type;
            Edges = lEdges;
            List<ICurve> l = new List<ICurve>();
            foreach (CustomEdge e in lEdges)
            {
                for (int i = 0; i + 1 < e.Points.Count; i++)
                {
                    l.Add(new Line(e.Points[i].Clone() as Point3D, e.Points[i + 1].Clone() as Point3D));
                }
            }
            _curve = new CompositeCurve(l);
        }

        /// <summary>Contour of a curve (circles and arcs kept); its edges are the pieces (curved ones as polylines).</summary>
        public CustomContour(CompositeCurve curve, ContourType type)
        {
            ContourType = type;
            _curve = curve;
            Edges = curve.CurveList.Select(c => c is Line
                ? new CustomEdge((int)CustomEdge.edgetype.outside, c.StartPoint, c.EndPoint)
                : new CustomEdge(CustomLib2D.SamplePoints(c, true), true)).ToList();
        }

        /// <summary>Moves every vertex of the contour found at <paramref name="pOld"/> to <paramref name="pNew"/> (the curve follows).</summary>
        public void Replace(Point3D pOld, Point3D pNew)
        {
            double dTol = UnfoldSettings.UserMode._dTolerance;
            bool bChanged = false;
            foreach (CustomEdge e in Edges)
            {
                for (int i = 0; i < e.Points.Count; i++)
                {
                    if (e.Points[i].DistanceTo(pOld) < dTol)
                    {
                        e.Points[i] = pNew.Clone() as Point3D;
                        bChanged = true;
                    }
                }
            }
            if (bChanged)
            {
                _curve = new CustomContour(Edges, ContourType)._curve;
            }
        }

        /// <summary>Kind of contour.</summary>
        public ContourType ContourType { get; set; }

        /// <summary>Edges of the contour.</summary>
        public List<CustomEdge> Edges { get; private set; }

        /// <summary>Curve of the contour.</summary>
        public CompositeCurve CompositeCurve
        {
            get { return _curve; }
        }
    }

    /// <summary>Hole contours of a face (CustomEntity.IntLCCEdges).</summary>
    public partial class CustomLCCEdge : List<CompositeCurve>
    {
        /// <summary>Empty list.</summary>
        public CustomLCCEdge()
        {
        }

        /// <summary>List of the given contours.</summary>
        public CustomLCCEdge(IEnumerable<CompositeCurve> curves) : base(curves)
        {
        }
    }

    #endregion

    #region Box and colours

    /// <summary>Axis-aligned box of entities: corners, volume, and for display its 12 edges and its size text.</summary>
    public partial class CustomBoundingBox
    {
        /// <summary>Smallest corner.</summary>
        public Point3D _pA;

        /// <summary>Largest corner.</summary>
        public Point3D _pB;

        /// <summary>The 12 edges (when built for display).</summary>
        public List<Segment3D> _lEdges;

        /// <summary>"X x Y x Z unit" (when built for display).</summary>
        public string _sText;

        /// <summary>Box of the entities (only the visible ones when <paramref name="bVisibleOnly"/>); <paramref name="bDisplay"/> builds the edges and the text.</summary>
        public CustomBoundingBox(List<Entity> lEntities, bool bDisplay, linearUnitsType units, bool bVisibleOnly = false)
        {
            List<Point3D> lPoints = new List<Point3D>();
            foreach (Entity e in lEntities.Where(e => e != null && (!bVisibleOnly || e.Visible)))
            {
                if (e is ICurve c)
                {
                    lPoints.AddRange(CustomLib2D.SamplePoints(c, true));
                    continue;
                }
                e.Regen(0.01);
                if (e.BoxMin != null && e.BoxMax != null)
                {
                    lPoints.Add(e.BoxMin);
                    lPoints.Add(e.BoxMax);
                }
            }
            Init(lPoints, bDisplay, units);
        }

        /// <summary>Box of faces (only the visible ones when <paramref name="bVisibleOnly"/>).</summary>
        public CustomBoundingBox(List<CustomEntity> lEntities, bool bDisplay, linearUnitsType units, bool bVisibleOnly)
        {
            List<Point3D> lPoints = new List<Point3D>();
            foreach (CustomEntity e in lEntities.Where(e => e?.ExtEdges != null && (!bVisibleOnly || e.IsVisible)))
            {
                lPoints.AddRange(CustomLib2D.SamplePoints(e.ExtEdges, true));
            }
            Init(lPoints, bDisplay, units);
        }

        /// <summary>Volume of the box.</summary>
        public double Volume()
        {
            return (_pB.X - _pA.X) * (_pB.Y - _pA.Y) * (_pB.Z - _pA.Z);
        }

        private void Init(List<Point3D> lPoints, bool bDisplay, linearUnitsType units)
        {
            if (lPoints.Count == 0)
            {
                lPoints.Add(new Point3D());
            }
            _pA = new Point3D(lPoints.Min(p => p.X), lPoints.Min(p => p.Y), lPoints.Min(p => p.Z));
            _pB = new Point3D(lPoints.Max(p => p.X), lPoints.Max(p => p.Y), lPoints.Max(p => p.Z));
            if (!bDisplay)
            {
                return;
            }
            double[] x = { _pA.X, _pB.X }, y = { _pA.Y, _pB.Y }, z = { _pA.Z, _pB.Z };
            _lEdges = new List<Segment3D>();
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    _lEdges.Add(new Segment3D(new Point3D(x[0], y[i], z[j]), new Point3D(x[1], y[i], z[j])));
                    _lEdges.Add(new Segment3D(new Point3D(x[i], y[0], z[j]), new Point3D(x[i], y[1], z[j])));
                    _lEdges.Add(new Segment3D(new Point3D(x[i], y[j], z[0]), new Point3D(x[i], y[j], z[1])));
                }
            }
            string sUnit = units == linearUnitsType.Millimeters ? "mm" : units == linearUnitsType.Centimeters ? "cm" :
                           units == linearUnitsType.Meters ? "m" : units == linearUnitsType.Inches ? "in" :
                           units == linearUnitsType.Feet ? "ft" : "";
            _sText = string.Format(CultureInfo.InvariantCulture, "{0:0.##} x {1:0.##} x {2:0.##} {3}",
                _pB.X - _pA.X, _pB.Y - _pA.Y, _pB.Z - _pA.Z, sUnit).TrimEnd();
        }
    }

    /// <summary>Gives distinct colours (one per part of the import tree) and holds the protective-film colour.</summary>
    public partial class CustomColor
    {
        /// <summary>Colour showing the faces that get a protective film.</summary>
        public static Color _cProtectiveFilmColor = Color.FromArgb(255, 0, 162, 232);

        private int _iNext;

        /// <summary>Next colour, different from all the ones given before (hues spread by the golden ratio).</summary>
        public Color GetUnsedColor()
        {
            double h = (_iNext * 0.618033988749895) % 1.0;
            double s = 0.65 + 0.3 * ((_iNext / 7) % 2), v = 0.9 - 0.25 * ((_iNext / 14) % 2);
            _iNext++;
            int i = (int)(h * 6);
            double f = h * 6 - i, p = v * (1 - s), q = v * (1 - f * s), t = v * (1 - (1 - f) * s);
            double r, g, b;
            switch (i % 6)
            {
                case 0: r = v; g = t; b = p; break;
                case 1: r = q; g = v; b = p; break;
                case 2: r = p; g = v; b = t; break;
                case 3: r = p; g = q; b = v; break;
                case 4: r = t; g = p; b = v; break;
                default: r = v; g = p; b = q; break;
            }
            return Color.FromArgb(255, (int)(r * 255), (int)(g * 255), (int)(b * 255));
        }
    }

    #endregion
}
