using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace UnfoldFileFormat.Readers
{
    /// <summary>
    /// Base of the 2D profile readers run in the background: the contour comes out as lines, arcs and circles in the
    /// XY plane on layer "0", and the part information of the file (thickness, material, quantity) as "key:value"
    /// texts, the keys being the LocalizationResources.FileInfo_* texts that UCFDesign.GetInfos reads.
    /// </summary>
    public abstract class ProfileReader : WorkUnit
    {
        #region Constructor

        /// <summary>Reader of the file sFileName.</summary>
        protected ProfileReader(string sFileName)
        {
            FileName = sFileName;
        }

        #endregion

        #region Properties

        /// <summary>The file read.</summary>
        public string FileName { get; }

        /// <summary>The curves and texts read (null before the work has run).</summary>
        public Entity[] Entities { get; private set; }

        /// <summary>The layers of the entities.</summary>
        public LayerKeyedCollection Layers { get; } = new LayerKeyedCollection();

        #endregion

        #region Methods

        /// <summary>Reads the file.</summary>
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            List<Entity> lEntities = new List<Entity>();
            Read(lEntities);
            Layers.Add(ViewportManager._sMainLayerName);
            Entities = lEntities.ToArray();
        }

        /// <summary>Adds the curves and texts of the file to lEntities.</summary>
        protected abstract void Read(List<Entity> lEntities);

        /// <summary>The text "sKey:sValue" (one per information, placed one under the other).</summary>
        protected static Text Info(List<Entity> lEntities, string sKey, string sValue)
        {
            return new Text(Plane.XY, new Point3D(0, -5.0 * lEntities.Count, 0), sKey + ":" + sValue, 2.5);
        }

        /// <summary>Arc about center from start to end, turning counter-clockwise (seen from +Z) or clockwise.</summary>
        protected static Arc ArcFrom(Point3D center, Point3D start, Point3D end, bool bCounterClockwise)
        {
            double a0 = Math.Atan2(start.Y - center.Y, start.X - center.X);
            double a1 = Math.Atan2(end.Y - center.Y, end.X - center.X);
            double dSweep = bCounterClockwise ? a1 - a0 : a0 - a1;
            while (dSweep <= 1e-12)
            {
                dSweep += 2 * Math.PI;
            }
            double dMid = a0 + (bCounterClockwise ? dSweep : -dSweep) / 2;
            double r = center.DistanceTo(start);
            Point3D mid = new Point3D(center.X + r * Math.Cos(dMid), center.Y + r * Math.Sin(dMid), 0);
            return new Arc(start, mid, end, false);
        }

        /// <summary>Number written with a '.' (a ',' is taken as '.').</summary>
        protected static double Number(string sValue)
        {
            return double.Parse(sValue.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
