using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RalnefenUnfoldResources
{
    /// <summary>
    /// Toolbar images of the design view, drawn in code (24 x 24 pixels, transparent background).
    /// </summary>
    public static class ApplicationResources
    {
        #region Properties

        /// <summary>Arrow pointing left: previous view.</summary>
        public static Bitmap PreviousViewButtonImage => Draw(g => g.FillPolygon(Brushes.DimGray, new[] { new Point(4, 12), new Point(14, 4), new Point(14, 20) }));

        /// <summary>Arrow pointing right: next view.</summary>
        public static Bitmap NextViewButtonImage => Draw(g => g.FillPolygon(Brushes.DimGray, new[] { new Point(20, 12), new Point(10, 4), new Point(10, 20) }));

        /// <summary>A face seen square-on with its normal: align the view to a face.</summary>
        public static Bitmap AlignToFaceButtonImage => Draw(g =>
        {
            g.FillRectangle(Brushes.LightSteelBlue, 4, 6, 14, 14);
            g.DrawRectangle(Pens.DimGray, 4, 6, 14, 14);
            g.DrawLine(new Pen(Color.Red, 2), 11, 13, 20, 4);
        });

        /// <summary>A half-shaded box: display mode.</summary>
        public static Bitmap displaymode => Draw(g =>
        {
            Point[] aTop = { new Point(4, 8), new Point(12, 4), new Point(20, 8), new Point(12, 12) };
            g.FillPolygon(Brushes.LightGray, aTop);
            g.FillPolygon(Brushes.SteelBlue, new[] { new Point(12, 12), new Point(20, 8), new Point(20, 17), new Point(12, 21) });
            g.DrawPolygon(Pens.DimGray, new[] { new Point(4, 8), new Point(12, 4), new Point(20, 8), new Point(20, 17), new Point(12, 21), new Point(4, 17) });
            g.DrawLine(Pens.DimGray, 12, 12, 12, 21);
            g.DrawLine(Pens.DimGray, 4, 8, 12, 12);
            g.DrawLine(Pens.DimGray, 20, 8, 12, 12);
        });

        #endregion

        #region Methods

        private static Bitmap Draw(Action<Graphics> paint)
        {
            Bitmap bitmap = new Bitmap(24, 24);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(Color.Transparent);
                paint(g);
            }
            return bitmap;
        }

        #endregion
    }
}
