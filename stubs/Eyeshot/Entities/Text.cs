// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// A single-line text in a plane: it starts at the insertion point and runs along the plane's X axis, Height tall.
    /// </summary>
    public partial class Text : Entity
    {
        /// <summary>Width of one character relative to the height (used for the text box).</summary>
        internal const double CharWidth = 0.7;

        /// <summary>Camera of the view being painted: the letters read left to right facing it, from either side of the plane.</summary>
        internal static Camera ViewCamera;

        #region Constructors

        /// <summary>Creates the text in the plane's axes at insertionPoint.</summary>
        public Text(Plane plane, Point3D insertionPoint, string textString, double height)
        {
            Plane = new Plane(insertionPoint, plane.AxisX, plane.AxisY);
            TextString = textString;
            Height = height;
        }

        /// <summary>Copy constructor.</summary>
        public Text(Text another) : base(another)
        {
            Plane = (Plane)another.Plane.Clone();
            TextString = another.TextString;
            Height = another.Height;
        }

        #endregion

        #region Properties

        /// <summary>Plane of the text; its origin is the insertion point.</summary>
        public Plane Plane { get; protected set; }

        /// <summary>Insertion point (start of the baseline).</summary>
        public Point3D InsertionPoint
        {
            get { return Plane.Origin; }
        }

        /// <summary>The text.</summary>
        public string TextString { get; set; }

        /// <summary>Character height.</summary>
        public double Height { get; set; }

        #endregion

        #region Geometry

        /// <summary>Moves/rotates/scales the text (height scaled with the plane's X axis).</summary>
        public override void TransformBy(Transformation t)
        {
            Height *= t.ApplyVector(Plane.AxisX).Length;
            Plane.TransformBy(t);
        }

        /// <summary>Deep copy of the same runtime type.</summary>
        public override object Clone()
        {
            Text t = (Text)base.Clone();
            t.Plane = (Plane)Plane.Clone();
            return t;
        }

        /// <summary>The string shown (dimensions compute it).</summary>
        internal virtual string DisplayedText
        {
            get { return TextString ?? ""; }
        }

        /// <summary>Plane whose origin is the start of the baseline of the shown string (dimensions place it themselves).</summary>
        internal virtual Plane TextPlane
        {
            get { return Plane; }
        }

        /// <summary>Width of the shown string.</summary>
        internal double TextWidth
        {
            get { return CharWidth * Height * DisplayedText.Length; }
        }

        /// <summary>The closed box of the text in its plane, counter-clockwise from the start of the baseline.</summary>
        internal Point3D[] TextBox()
        {
            Plane p = TextPlane;
            double w = TextWidth;
            return new[] { p.PointAt(0, 0), p.PointAt(w, 0), p.PointAt(w, Height), p.PointAt(0, Height), p.PointAt(0, 0) };
        }

        /// <summary>The text gives the outlines of its letters (a sans-serif font whose capitals are about Height tall).</summary>
        internal override void CollectWires(BlockKeyedCollection blocks, Transformation transformation, List<Point3D[]> wires)
        {
            if (DisplayedText.Trim().Length == 0)
            {
                return;
            }
            Plane p = TextPlane;
            FontFamily family = FontFamily.GenericSansSerif;
            float fBaseline = 100f * family.GetCellAscent(FontStyle.Regular) / family.GetEmHeight(FontStyle.Regular);
            double dScale = Height / 72;
            Vector3D vX = transformation == null ? p.AxisX : transformation.ApplyVector(p.AxisX);
            Vector3D vY = transformation == null ? p.AxisY : transformation.ApplyVector(p.AxisY);
            bool bFlipX = ViewCamera != null && Vector3D.Dot(vX, ViewCamera.Right) < 0;
            bool bFlipY = ViewCamera != null && bFlipX != Vector3D.Dot(Vector3D.Cross(vX, vY), ViewCamera.Back) < 0;
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddString(DisplayedText, family, (int)FontStyle.Regular, 100f, new PointF(0, 0), StringFormat.GenericTypographic);
                path.Flatten();
                PointF[] aPoints = path.PathPoints;
                byte[] aTypes = path.PathTypes;
                List<Point3D> lLoop = new List<Point3D>();
                for (int i = 0; i < aPoints.Length; i++)
                {
                    double x = aPoints[i].X * dScale, y = (fBaseline - aPoints[i].Y) * dScale;
                    lLoop.Add(p.PointAt(bFlipX ? TextWidth - x : x, bFlipY ? Height - y : y));
                    if (i == aPoints.Length - 1 || (aTypes[i + 1] & 7) == 0)
                    {
                        lLoop.Add(lLoop[0]);
                        wires.Add(TransformWire(lLoop.ToArray(), transformation));
                        lLoop.Clear();
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A block attribute: a named value shown as a text.
    /// </summary>
    public partial class Attribute : Text
    {
        /// <summary>Creates the attribute tag = value at (x, y, z) in the XY plane.</summary>
        public Attribute(double x, double y, double z, string tag, string value, double height)
            : base(Plane.XY, new Point3D(x, y, z), value, height)
        {
            Tag = tag;
        }

        /// <summary>Attribute name.</summary>
        public string Tag { get; set; }

        /// <summary>Attribute value (the text).</summary>
        public string Value
        {
            get { return TextString; }
            set { TextString = value; }
        }
    }
}
