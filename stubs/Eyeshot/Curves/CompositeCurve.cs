// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// A chain of curves. Its domain is the pieces' domains laid end to end, starting at 0.
    /// </summary>
    public partial class CompositeCurve : Curve
    {
        #region Constructors

        /// <summary>Creates the chain of the given curves (kept, not copied).</summary>
        public CompositeCurve(List<ICurve> curveList)
        {
            CurveList = curveList;
        }

        /// <summary>Creates the chain of the given curves (kept, not copied).</summary>
        public CompositeCurve(params ICurve[] curves) : this(new List<ICurve>(curves))
        {
        }

        #endregion

        #region Geometry

        /// <summary>The pieces, in order.</summary>
        public List<ICurve> CurveList { get; set; }

        /// <summary>[0, sum of the pieces' domain lengths].</summary>
        public override Interval Domain
        {
            get
            {
                double l = 0;
                foreach (ICurve c in CurveList)
                {
                    l += c.Domain.Length;
                }
                return new Interval(0, l);
            }
        }

        /// <summary>Start of the first piece.</summary>
        public override Point3D StartPoint
        {
            get { return CurveList[0].StartPoint; }
        }

        /// <summary>End of the last piece.</summary>
        public override Point3D EndPoint
        {
            get { return CurveList[CurveList.Count - 1].EndPoint; }
        }

        /// <summary>Point at t.</summary>
        public override Point3D PointAt(double t)
        {
            ICurve c = Locate(ref t);
            return c.PointAt(t);
        }

        internal override Vector3D TangentAt(double t)
        {
            ICurve c = Locate(ref t);
            return ((Curve)c).TangentAt(t);
        }

        /// <summary>Sum of the pieces' lengths.</summary>
        public override double Length()
        {
            double l = 0;
            foreach (ICurve c in CurveList)
            {
                l += c.Length();
            }
            return l;
        }

        /// <summary>Polyline points of the whole chain (arcs in 10 degree steps).</summary>
        public override Point3D[] Vertices
        {
            get { return Tessellate(WireStep); }
        }

        /// <summary>Reverses the order and each piece.</summary>
        public override void Reverse()
        {
            CurveList.Reverse();
            foreach (ICurve c in CurveList)
            {
                c.Reverse();
            }
        }

        /// <summary>Transforms every piece.</summary>
        public override void TransformBy(Transformation t)
        {
            foreach (ICurve c in CurveList)
            {
                c.TransformBy(t);
            }
        }

        /// <summary>Points of the pieces on the plane (within tol).</summary>
        public override Point3D[] IntersectWith(Plane p, double tol)
        {
            List<Point3D> r = new List<Point3D>();
            foreach (ICurve c in CurveList)
            {
                foreach (Point3D q in ((Curve)c).IntersectWith(p, tol))
                {
                    AddDistinct(r, q, tol);
                }
            }
            return r.ToArray();
        }

        /// <summary>Parameter of the closest point over all pieces.</summary>
        public override bool ClosestPointTo(Point3D p, ref double t)
        {
            double best = double.MaxValue, offset = 0;
            foreach (ICurve c in CurveList)
            {
                double u = 0;
                if (((Curve)c).ClosestPointTo(p, ref u))
                {
                    double d = c.PointAt(u).DistanceTo(p);
                    if (d < best)
                    {
                        best = d;
                        t = offset + u - c.Domain.t0;
                    }
                }
                offset += c.Domain.Length;
            }
            return best < double.MaxValue;
        }

        /// <summary>Copies of the pieces carrying the chain's attributes (the flag is not used).</summary>
        public Entity[] Explode(bool flag)
        {
            Entity[] r = new Entity[CurveList.Count];
            for (int i = 0; i < r.Length; i++)
            {
                Entity e = (Entity)((Entity)CurveList[i]).Clone();
                e.Color = Color;
                e.ColorMethod = ColorMethod;
                e.LayerName = LayerName;
                e.LineWeight = LineWeight;
                e.LineWeightMethod = LineWeightMethod;
                e.LineTypeName = LineTypeName;
                e.LineTypeMethod = LineTypeMethod;
                r[i] = e;
            }
            return r;
        }

        /// <summary>A polyline curve following the chain closely (arcs in 0.05 degree steps).</summary>
        public Curve GetNurbsForm()
        {
            Curve c = new Curve(Tessellate(WireStep / 200));
            c.Color = Color;
            c.ColorMethod = ColorMethod;
            c.LayerName = LayerName;
            return c;
        }

        /// <summary>Deep copy of the same runtime type.</summary>
        public override object Clone()
        {
            CompositeCurve cc = (CompositeCurve)base.Clone();
            cc.CurveList = new List<ICurve>();
            foreach (ICurve c in CurveList)
            {
                cc.CurveList.Add((ICurve)((Entity)c).Clone());
            }
            return cc;
        }

        #endregion

        #region Helpers

        internal override Point3D[] Tessellate(double maxAngle)
        {
            List<Point3D> r = new List<Point3D>();
            foreach (ICurve c in CurveList)
            {
                Point3D[] v = ((Curve)c).Tessellate(maxAngle);
                for (int i = 0; i < v.Length; i++)
                {
                    if (i > 0 || r.Count == 0 || r[r.Count - 1].DistanceTo(v[0]) > 1e-12)
                    {
                        r.Add(v[i]);
                    }
                }
            }
            return r.ToArray();
        }

        /// <summary>The piece holding t; t becomes the piece's own parameter.</summary>
        private ICurve Locate(ref double t)
        {
            foreach (ICurve c in CurveList)
            {
                Interval d = c.Domain;
                if (t <= d.Length || c == CurveList[CurveList.Count - 1])
                {
                    t = d.t0 + t;
                    return c;
                }
                t -= d.Length;
            }
            throw new InvalidOperationException("Empty composite curve.");
        }

        #endregion
    }
}
