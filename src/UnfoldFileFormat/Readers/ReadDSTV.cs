using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RalnefenUnfoldResources;

namespace UnfoldFileFormat.Readers
{
    /// <summary>
    /// Reads a DSTV NC file (.nc, .nc1) of a plate. Blocks start with a two-letter code at the start of a line, their
    /// data lines are indented, "**" lines are comments:
    /// ST (header: order, drawing, phase, piece, steel quality, quantity, profile, profile code, length, height,
    /// flange width, flange thickness, web thickness, ...), AK (outer contour), IK (inner contour), BO (holes), EN (end).
    /// A contour line is "face x y radius ..." (x may end with a reference letter): a radius r other than 0 makes the
    /// piece from the previous point to this one an arc of radius |r|, counter-clockwise when r &gt; 0, clockwise when
    /// r &lt; 0. A hole line is "face x y diameter ...". Only the face of the first outer contour (the web "v" of a
    /// plate) is read. The thickness is the web thickness (else the flange thickness); steel quality and quantity
    /// become the material and the quantity.
    /// </summary>
    public class ReadDSTV : ProfileReader
    {
        /// <summary>Reader of the DSTV file sFileName.</summary>
        public ReadDSTV(string sFileName) : base(sFileName)
        {
        }

        /// <summary>Reads the header, the contours and the holes.</summary>
        protected override void Read(List<Entity> lEntities)
        {
            List<KeyValuePair<string, List<string[]>>> blocks = new List<KeyValuePair<string, List<string[]>>>();
            foreach (string sLine in File.ReadAllLines(FileName))
            {
                string sTrim = sLine.Trim();
                if (sTrim.Length == 0 || sTrim.StartsWith("**"))
                {
                    continue;
                }
                if (!char.IsWhiteSpace(sLine[0]) && sTrim.Length >= 2)
                {
                    blocks.Add(new KeyValuePair<string, List<string[]>>(sTrim.Substring(0, 2).ToUpperInvariant(), new List<string[]>()));
                }
                else if (blocks.Count > 0)
                {
                    blocks[blocks.Count - 1].Value.Add(sTrim.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            List<string[]> header = blocks.FirstOrDefault(b => b.Key == "ST").Value ?? new List<string[]>();
            string sFace = blocks.Where(b => b.Key == "AK" && b.Value.Count > 0).Select(b => b.Value[0][0]).FirstOrDefault() ?? "v";
            foreach (KeyValuePair<string, List<string[]>> block in blocks)
            {
                List<string[]> lLines = block.Value.Where(l => l.Length >= 4 && l[0] == sFace).ToList();
                if (block.Key == "AK" || block.Key == "IK")
                {
                    lEntities.AddRange(Contour(lLines));
                }
                else if (block.Key == "BO")
                {
                    lEntities.AddRange(lLines.Select(l => new Circle(Plane.XY, Point(l), Number(l[3]) / 2)));
                }
            }
            double dWeb = header.Count > 12 ? Number(header[12][0]) : 0;
            double dFlange = header.Count > 11 ? Number(header[11][0]) : 0;
            if (dWeb > 0 || dFlange > 0)
            {
                lEntities.Add(Info(lEntities, LocalizationResources.FileInfo_Thickness, (dWeb > 0 ? dWeb : dFlange).ToString(System.Globalization.CultureInfo.InvariantCulture)));
            }
            if (header.Count > 4)
            {
                lEntities.Add(Info(lEntities, LocalizationResources.FileInfo_Material, string.Join(" ", header[4])));
            }
            if (header.Count > 5)
            {
                lEntities.Add(Info(lEntities, LocalizationResources.FileInfo_Quantity, header[5][0]));
            }
        }

        /// <summary>Lines and arcs joining the points of a contour (closed by a line when its last point is not its first).</summary>
        private static List<Entity> Contour(List<string[]> lLines)
        {
            List<Entity> l = new List<Entity>();
            for (int i = 1; i < lLines.Count; i++)
            {
                Point3D p0 = Point(lLines[i - 1]), p1 = Point(lLines[i]);
                double r = Number(lLines[i][3]);
                if (p0.DistanceTo(p1) < 1e-9)
                {
                    continue;
                }
                if (Math.Abs(r) < 1e-9)
                {
                    l.Add(new Line(p0, p1));
                    continue;
                }
                // centre of the arc of radius |r| from p0 to p1 turning the minor way in the given direction
                double dHalf = p0.DistanceTo(p1) / 2;
                double h = Math.Sqrt(Math.Max(0, r * r - dHalf * dHalf));
                Vector3D u = new Vector3D(p0, p1);
                u.Normalize();
                Vector3D left = new Vector3D(-u.Y, u.X, 0);
                Point3D mid = new Point3D((p0.X + p1.X) / 2, (p0.Y + p1.Y) / 2, 0);
                Point3D center = mid + (r > 0 ? h : -h) * left;
                l.Add(ArcFrom(center, p0, p1, r > 0));
            }
            if (lLines.Count > 2 && Point(lLines[0]).DistanceTo(Point(lLines[lLines.Count - 1])) > 1e-9)
            {
                l.Add(new Line(Point(lLines[lLines.Count - 1]), Point(lLines[0])));
            }
            return l;
        }

        /// <summary>Point (x, y) of a contour or hole line; letters after x are reference marks.</summary>
        private static Point3D Point(string[] line)
        {
            return new Point3D(Number(line[1].TrimEnd('u', 'o', 's', 'w', 'U', 'O', 'S', 'W')), Number(line[2]), 0);
        }
    }
}
