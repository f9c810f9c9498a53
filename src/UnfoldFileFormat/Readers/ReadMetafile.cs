/*
 * Turns the line records of an EMF or WMF metafile into Eyeshot lines sized to the metafile's
 * physical bounds. Read takes the header bounds in millimetres and has Enumerate collect polylines
 * in logical units. Enumerate walks the records on a throwaway 1×1 bitmap and decodes coordinates
 * with Points. Read then rescales all polylines together into one box, flips Y, and emits one Line
 * per non-degenerate segment. If enumeration is unsupported or finds nothing, a unit square is
 * used instead, which becomes the bounds rectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace UnfoldFileFormat.Readers
{
    /// <summary>
    /// Reads the lines of an EMF or WMF metafile by enumerating its records (System.Drawing Graphics.EnumerateMetafile):
    /// move-to/line-to and the polyline/polygon records (EMF 16 and 32-bit, WMF) become lines, scaled so that the
    /// drawing fills the metafile's bounds in millimetres, Y upwards. Where the records cannot be enumerated (Mono's
    /// System.Drawing does not implement it) or hold no line, the contour is the rectangle of the metafile's bounds.
    /// </summary>
    public class ReadMetafile : ProfileReader
    {
        /// <summary>Reader of the metafile sFileName.</summary>
        public ReadMetafile(string sFileName) : base(sFileName)
        {
        }

        /// <summary>Reads the lines of the records, or the bounds.</summary>
        protected override void Read(List<Entity> lEntities)
        {
            using (Metafile metafile = new Metafile(FileName))
            {
                MetafileHeader header = metafile.GetMetafileHeader();
                // Bounds are in device pixels, so pixels × 25.4 / dpi gives millimetres; e.g. 600
                // px at 96 dpi is 158.75 mm.
                double dWidth = header.Bounds.Width * 25.4 / header.DpiX;
                double dHeight = header.Bounds.Height * 25.4 / header.DpiY;
                List<PointF[]> lPolylines = new List<PointF[]>();
                // Only NotImplementedException is caught; any other failure while enumerating
                // propagates to the caller.
                try
                {
                    lPolylines = Enumerate(metafile);
                }
                catch (NotImplementedException)
                {
                }
                if (lPolylines.Count == 0)
                {
                    // The unit square is stretched by the scaling below to dWidth × dHeight,
                    // giving the bounds rectangle.
                    lPolylines.Add(new[] { new PointF(0, 0), new PointF(1, 0), new PointF(1, 1), new PointF(0, 1), new PointF(0, 0) });
                }
                // The extents are taken over all polylines together, so every record keeps its
                // position relative to the others.
                float xMin = lPolylines.SelectMany(p => p).Min(p => p.X), xMax = lPolylines.SelectMany(p => p).Max(p => p.X);
                float yMin = lPolylines.SelectMany(p => p).Min(p => p.Y), yMax = lPolylines.SelectMany(p => p).Max(p => p.Y);
                // Falls back to scale 1 when all X (or all Y) values are equal, which avoids
                // dividing by zero; e.g. X from 0 to 1000 with dWidth 50 gives sx 0.05.
                double sx = xMax > xMin ? dWidth / (xMax - xMin) : 1, sy = yMax > yMin ? dHeight / (yMax - yMin) : 1;
                foreach (PointF[] polyline in lPolylines)
                {
                    for (int i = 1; i < polyline.Length; i++)
                    {
                        // yMax − Y flips the axis so that Y points upwards, with the lowest point
                        // at 0.
                        Point3D p0 = new Point3D((polyline[i - 1].X - xMin) * sx, (yMax - polyline[i - 1].Y) * sy, 0);
                        Point3D p1 = new Point3D((polyline[i].X - xMin) * sx, (yMax - polyline[i].Y) * sy, 0);
                        // Drops zero-length segments, such as those from repeated consecutive
                        // points.
                        if (p0.DistanceTo(p1) > 1e-9)
                        {
                            lEntities.Add(new Line(p0, p1));
                        }
                    }
                }
            }
        }

        /// <summary>The polylines of the line records, in logical units (polygons closed).</summary>
        private static List<PointF[]> Enumerate(Metafile metafile)
        {
            List<PointF[]> lPolylines = new List<PointF[]>();
            // Captured by the callback, so each LineTo starts from the point of the previous
            // MoveTo or LineTo in record order.
            PointF current = PointF.Empty;
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // The callback runs once per record, in file order.
                g.EnumerateMetafile(metafile, new Point(0, 0), (type, flags, size, data, callback) =>
                {
                    byte[] b = new byte[size];
                    if (size > 0 && data != IntPtr.Zero)
                    {
                        Marshal.Copy(data, b, 0, size);
                    }
                    switch (type)
                    {
                        case EmfPlusRecordType.EmfMoveToEx:
                            // Only MoveTo/LineTo build segments; any other record leaves current
                            // unchanged.
                            current = new PointF(BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4));
                            break;
                        case EmfPlusRecordType.EmfLineTo:
                            PointF to = new PointF(BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4));
                            lPolylines.Add(new[] { current, to });
                            current = to;
                            break;
                        case EmfPlusRecordType.WmfMoveTo:
                            // The WMF record is read with Y in its first two bytes and X in the
                            // next two.
                            current = new PointF(BitConverter.ToInt16(b, 2), BitConverter.ToInt16(b, 0));
                            break;
                        case EmfPlusRecordType.WmfLineTo:
                            PointF wto = new PointF(BitConverter.ToInt16(b, 2), BitConverter.ToInt16(b, 0));
                            lPolylines.Add(new[] { current, wto });
                            current = wto;
                            break;
                        case EmfPlusRecordType.EmfPolyline16:
                        case EmfPlusRecordType.EmfPolygon16:
                            // The point count is read at byte 16 and the points from byte 20, each
                            // coordinate a 16-bit integer here and a 32-bit one below.
                            lPolylines.Add(Points(b, 20, BitConverter.ToInt32(b, 16), 2, type == EmfPlusRecordType.EmfPolygon16));
                            break;
                        case EmfPlusRecordType.EmfPolyline:
                        case EmfPlusRecordType.EmfPolygon:
                            lPolylines.Add(Points(b, 20, BitConverter.ToInt32(b, 16), 4, type == EmfPlusRecordType.EmfPolygon));
                            break;
                        case EmfPlusRecordType.WmfPolyline:
                        case EmfPlusRecordType.WmfPolygon:
                            lPolylines.Add(Points(b, 2, BitConverter.ToInt16(b, 0), 2, type == EmfPlusRecordType.WmfPolygon));
                            break;
                    }
                    // Returning true keeps the enumeration going through every record.
                    return true;
                });
            }
            // Polylines with fewer than two points are removed, because they yield no segment.
            return lPolylines.Where(p => p.Length > 1).ToList();
        }

        /// <summary>iCount points (x, y) of iSize-byte integers from iOffset; a polygon gets its first point again at the end.</summary>
        private static PointF[] Points(byte[] b, int iOffset, int iCount, int iSize, bool bClose)
        {
            List<PointF> l = new List<PointF>();
            // Stops early when the buffer runs out; e.g. a 10-byte buffer from offset 2 with
            // 2-byte values holds only 2 points, whatever iCount says.
            for (int i = 0; i < iCount && iOffset + (i + 1) * 2 * iSize <= b.Length; i++)
            {
                int o = iOffset + i * 2 * iSize;
                l.Add(iSize == 2 ? new PointF(BitConverter.ToInt16(b, o), BitConverter.ToInt16(b, o + 2))
                                 : new PointF(BitConverter.ToInt32(b, o), BitConverter.ToInt32(b, o + 4)));
            }
            // A polygon is closed only when it has at least three points.
            if (bClose && l.Count > 2)
            {
                l.Add(l[0]);
            }
            return l.ToArray();
        }
    }
}
