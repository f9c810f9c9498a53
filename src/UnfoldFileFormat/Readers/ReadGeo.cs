using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace UnfoldFileFormat.Readers
{
    /// <summary>
    /// Reads the contour of a TRUMPF GEO file. Sections start with "#~name" and end with "##~~"; items of a section
    /// start with a keyword line and end with "|~". The points are the "P" items of section "#~31" (index, then
    /// "x y z"); the elements are the items of the sections "#~33..." (outer contour and holes):
    /// LIN (attribute line, then "start end" point indices), ARC (attribute line, "centre start end" indices, radius,
    /// then the direction 1 counter-clockwise / -1 clockwise) and CIR (attribute line, centre index, radius).
    /// </summary>
    public class ReadGeo : ProfileReader
    {
        /// <summary>Reader of the GEO file sFileName.</summary>
        public ReadGeo(string sFileName) : base(sFileName)
        {
        }

        /// <summary>Reads the points, then the lines, arcs and circles of the contour sections.</summary>
        protected override void Read(List<Entity> lEntities)
        {
            Dictionary<int, Point3D> points = new Dictionary<int, Point3D>();
            List<KeyValuePair<string, List<string[]>>> elements = new List<KeyValuePair<string, List<string[]>>>();
            string sSection = "";
            string sItem = null;
            List<string[]> lItemLines = null;
            foreach (string sRaw in File.ReadAllLines(FileName))
            {
                string sLine = sRaw.Trim();
                if (sLine.StartsWith("#~") && !sLine.StartsWith("##"))
                {
                    sSection = sLine.Substring(2);
                    sItem = null;
                }
                else if (sLine == "|~" && sItem != null)
                {
                    if (sSection == "31" && sItem == "P" && lItemLines.Count >= 2)
                    {
                        string[] xyz = lItemLines[1];
                        points[int.Parse(lItemLines[0][0])] = new Point3D(Number(xyz[0]), Number(xyz[1]), 0);
                    }
                    else if (sSection.StartsWith("33"))
                    {
                        elements.Add(new KeyValuePair<string, List<string[]>>(sItem, lItemLines));
                    }
                    sItem = null;
                }
                else if (sItem != null)
                {
                    lItemLines.Add(sLine.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
                }
                else if (sLine.Length > 0 && char.IsLetter(sLine[0]))
                {
                    sItem = sLine.ToUpperInvariant();
                    lItemLines = new List<string[]>();
                }
            }
            foreach (KeyValuePair<string, List<string[]>> element in elements)
            {
                List<string[]> l = element.Value.Skip(1).ToList();
                if (element.Key == "LIN" && l.Count >= 1)
                {
                    lEntities.Add(new Line(points[int.Parse(l[0][0])], points[int.Parse(l[0][1])]));
                }
                else if (element.Key == "ARC" && l.Count >= 1)
                {
                    bool bClockwise = l.Skip(1).Any(s => s.Length == 1 && s[0] == "-1");
                    Point3D center = points[int.Parse(l[0][0])];
                    lEntities.Add(ArcFrom(center, points[int.Parse(l[0][1])], points[int.Parse(l[0][2])], !bClockwise));
                }
                else if (element.Key == "CIR" && l.Count >= 2)
                {
                    lEntities.Add(new Circle(Plane.XY, points[int.Parse(l[0][0])], Number(l[1][0])));
                }
            }
        }
    }
}
