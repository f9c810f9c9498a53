using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Reads a Ralnefen ".3d162" model in the background. Nothing in the program shows that format, so it is a plain
    /// text one, a keyword and its values per line ('#' starts a comment, numbers use '.'):
    /// <code>
    /// UNITS Millimeters                    length unit (a linearUnitsType name), Millimeters when missing
    /// PART name                            starts the part block "name"
    /// FACE x1 y1 z1 x2 y2 z2 x3 y3 z3 ...  planar face of the part: its outer polygon (3 points or more)
    /// HOLE x1 y1 z1 ...                    inner polygon of the last face
    /// PLACE name tx ty tz                  places part "name" moved by (tx, ty, tz); a part never placed is placed once at the origin
    /// LANDMARK x y z size                  landmark: three axis lines of the given length from (x, y, z)
    /// </code>
    /// Each part becomes a block holding one Brep of its faces; Blocks[0] is the root block holding the placements,
    /// which are also the Entities.
    /// </summary>
    public class Generative : WorkUnit
    {
        #region Fields

        private readonly string _sFileName;

        #endregion

        #region Constructor

        /// <summary>Reader of the file sFileName.</summary>
        public Generative(string sFileName)
        {
            _sFileName = sFileName;
        }

        #endregion

        #region Properties

        /// <summary>The root block (first) and the part blocks.</summary>
        public BlockKeyedCollection Blocks { get; } = new BlockKeyedCollection();

        /// <summary>The placements of the parts (block references).</summary>
        public List<Entity> Entities { get; } = new List<Entity>();

        /// <summary>The axis lines of the landmarks.</summary>
        public List<Entity> LandMarkEntities { get; } = new List<Entity>();

        /// <summary>Length unit of the file.</summary>
        public linearUnitsType Units { get; private set; } = linearUnitsType.Millimeters;

        #endregion

        #region Methods

        /// <summary>Reads the file.</summary>
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            Dictionary<string, List<Surface>> parts = new Dictionary<string, List<Surface>>();
            List<string> lOrder = new List<string>();
            List<KeyValuePair<string, Vector3D>> lPlaces = new List<KeyValuePair<string, Vector3D>>();
            List<Surface> lFaces = null;
            List<List<ICurve>> lLoops = null;
            Plane plane = null;
            string[] lines = File.ReadAllLines(_sFileName);
            for (int i = 0; i < lines.Length; i++)
            {
                string sLine = lines[i].Split('#')[0].Trim();
                string[] words = sLine.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                UpdateProgress(i, lines.Length, _sFileName, worker);
                switch (words[0].ToUpperInvariant())
                {
                    case "UNITS":
                        Units = (linearUnitsType)Enum.Parse(typeof(linearUnitsType), words[1], true);
                        break;
                    case "PART":
                        if (!parts.TryGetValue(words[1], out lFaces))
                        {
                            lFaces = new List<Surface>();
                            parts[words[1]] = lFaces;
                            lOrder.Add(words[1]);
                        }
                        break;
                    case "FACE":
                        List<Point3D> lOuter = Points(words, 1);
                        plane = PlaneOf(lOuter);
                        lLoops = new List<List<ICurve>> { Polygon(lOuter) };
                        lFaces.Add(new PlanarSurface(plane, lLoops));
                        break;
                    case "HOLE":
                        lLoops.Add(Polygon(Points(words, 1)));
                        lFaces[lFaces.Count - 1] = new PlanarSurface(plane, lLoops);
                        break;
                    case "PLACE":
                        List<Point3D> lMove = Points(words, 2);
                        lPlaces.Add(new KeyValuePair<string, Vector3D>(words[1], new Vector3D(lMove[0].X, lMove[0].Y, lMove[0].Z)));
                        break;
                    case "LANDMARK":
                        Point3D p = Points(words, 1)[0];
                        double dSize = Number(words[4]);
                        LandMarkEntities.Add(new Line(p, p + new Vector3D(dSize, 0, 0)) { Color = System.Drawing.Color.Red, ColorMethod = colorMethodType.byEntity });
                        LandMarkEntities.Add(new Line(p, p + new Vector3D(0, dSize, 0)) { Color = System.Drawing.Color.Green, ColorMethod = colorMethodType.byEntity });
                        LandMarkEntities.Add(new Line(p, p + new Vector3D(0, 0, dSize)) { Color = System.Drawing.Color.Blue, ColorMethod = colorMethodType.byEntity });
                        break;
                    default:
                        throw new InvalidDataException(_sFileName + ", line " + (i + 1) + ": unknown keyword " + words[0]);
                }
            }
            Block root = new Block("RootBlock") { Units = Units };
            Blocks.Add(root);
            foreach (string sName in lOrder)
            {
                Block block = new Block(sName) { Units = Units };
                block.Entities.Add(new Brep(parts[sName]));
                Blocks.Add(block);
                if (!lPlaces.Any(kv => kv.Key == sName))
                {
                    lPlaces.Add(new KeyValuePair<string, Vector3D>(sName, new Vector3D()));
                }
            }
            foreach (KeyValuePair<string, Vector3D> kv in lPlaces)
            {
                BlockReference br = new BlockReference(new Translation(kv.Value), kv.Key);
                Entities.Add(br);
                root.Entities.Add(br);
            }
        }

        private static double Number(string sValue)
        {
            return double.Parse(sValue, CultureInfo.InvariantCulture);
        }

        private static List<Point3D> Points(string[] words, int iFirst)
        {
            List<Point3D> l = new List<Point3D>();
            for (int i = iFirst; i + 2 < words.Length; i += 3)
            {
                l.Add(new Point3D(Number(words[i]), Number(words[i + 1]), Number(words[i + 2])));
            }
            return l;
        }

        private static List<ICurve> Polygon(List<Point3D> lPoints)
        {
            return lPoints.Select((p, i) => (ICurve)new Line(p, lPoints[(i + 1) % lPoints.Count])).ToList();
        }

        /// <summary>Plane of a polygon: origin at its first point, normal by Newell's rule, X along its first edge.</summary>
        private static Plane PlaneOf(List<Point3D> lPoints)
        {
            Vector3D n = new Vector3D();
            for (int i = 0; i < lPoints.Count; i++)
            {
                Point3D a = lPoints[i], b = lPoints[(i + 1) % lPoints.Count];
                n = n + new Vector3D((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
            }
            n.Normalize();
            Vector3D x = new Vector3D(lPoints[0], lPoints[1]);
            x.Normalize();
            return new Plane(lPoints[0], x, Vector3D.Cross(n, x));
        }

        #endregion
    }
}
