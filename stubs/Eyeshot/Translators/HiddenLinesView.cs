// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    #region Settings

    /// <summary>
    /// What a hidden-line view projects: a model seen through a viewport's camera, and how it draws the lines.
    /// </summary>
    public partial class HiddenLinesViewSettings
    {
        /// <summary>Projects the model through its active viewport.</summary>
        public HiddenLinesViewSettings(Model model) : this(model.ActiveViewport, model, 0, false, null, null, null, false)
        {
        }

        /// <summary>
        /// Projects the model through the viewport's camera; the pens draw on paper (silhouettes, edges, wires).
        /// The tolerance and the two flags are kept; this stand-in projects the exact wires and does not use them.
        /// </summary>
        public HiddenLinesViewSettings(Viewport viewport, Model model, double tolerance, bool flag1, Pen silhouettesPen, Pen edgesPen, Pen wiresPen, bool flag2)
        {
            Viewport = viewport;
            Model = model;
            Tolerance = tolerance;
            SilhouettesPen = silhouettesPen;
            EdgesPen = edgesPen;
            WiresPen = wiresPen;
        }

        /// <summary>Lines keep the colour of their entity (else black).</summary>
        public bool KeepEntityColor { get; set; }

        /// <summary>Lines keep the line weight of their entity.</summary>
        public bool KeepEntityLineWeight { get; set; }

        /// <summary>Hidden segments are kept: this stand-in removes no hidden lines, so every segment is kept anyway.</summary>
        public bool KeepHiddenSegments { get; set; }

        internal Viewport Viewport { get; }

        internal Model Model { get; }

        internal double Tolerance { get; }

        internal Pen SilhouettesPen { get; }

        internal Pen EdgesPen { get; }

        internal Pen WiresPen { get; }
    }

    #endregion

    #region Views

    /// <summary>
    /// Projects the edges of the model's visible entities (block references expanded) onto the view plane of the
    /// camera, orthographically, as 2D polylines in world units (x to the right, y up). No hidden-line removal.
    /// </summary>
    public abstract partial class HiddenLinesView : WorkUnit
    {
        /// <summary>Creates the view of the settings' model.</summary>
        protected HiddenLinesView(HiddenLinesViewSettings settings)
        {
            Settings = settings;
        }

        internal HiddenLinesViewSettings Settings { get; }

        /// <summary>Projected polylines (z = 0) with the colour and line weight they are drawn with.</summary>
        internal List<ProjectedWire> Wires { get; } = new List<ProjectedWire>();

        /// <summary>Projects the wires.</summary>
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            Wires.Clear();
            Model model = Settings.Model;
            Camera camera = (Settings.Viewport ?? model.ActiveViewport).Camera;
            int i = 0;
            foreach (Entity e in model.Entities)
            {
                UpdateProgress(i++, model.Entities.Count, "Projecting", worker);
                Layer layer = model.Layers[e.LayerName ?? ""];
                if (!e.Visible || (layer != null && !layer.Visible))
                {
                    continue;
                }
                Color color = Color.Black;
                if (Settings.KeepEntityColor)
                {
                    color = e.ColorMethod == colorMethodType.byLayer && layer != null ? layer.Color : e.Color;
                }
                float weight = Settings.KeepEntityLineWeight ? e.LineWeight : 1;
                List<Point3D[]> wires = new List<Point3D[]>();
                e.CollectWires(model.Blocks, null, wires);
                foreach (Point3D[] wire in wires)
                {
                    Point3D[] projected = new Point3D[wire.Length];
                    for (int k = 0; k < wire.Length; k++)
                    {
                        Point3D v = camera.ToView(wire[k]);
                        projected[k] = new Point3D(v.X, v.Y, 0);
                    }
                    Wires.Add(new ProjectedWire(projected, color, weight));
                }
            }
        }

        /// <summary>A projected polyline and how it is drawn.</summary>
        internal sealed class ProjectedWire
        {
            internal ProjectedWire(Point3D[] points, Color color, float weight)
            {
                Points = points;
                Color = color;
                Weight = weight;
            }

            internal Point3D[] Points { get; }

            internal Color Color { get; }

            internal float Weight { get; }
        }
    }

    /// <summary>
    /// Writes the projected view as 2D LINE entities to a DXF file (an ASCII DXF also under a .dwg name).
    /// </summary>
    public partial class HiddenLinesViewOnFileAutodesk : HiddenLinesView
    {
        private readonly string _fileName;
        private readonly WriteAutodesk.versionType _version;

        /// <summary>Creates the view written to fileName in the given version; the flag is kept, this stand-in has no use for it.</summary>
        public HiddenLinesViewOnFileAutodesk(HiddenLinesViewSettings settings, string fileName, WriteAutodesk.versionType version, bool flag)
            : base(settings)
        {
            _fileName = fileName;
            _version = version;
        }

        /// <summary>Projects the wires and writes them.</summary>
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            base.DoWork(worker, doWorkEventArgs);
            List<Entity> lines = new List<Entity>();
            foreach (ProjectedWire wire in Wires)
            {
                for (int k = 1; k < wire.Points.Length; k++)
                {
                    lines.Add(new Line(wire.Points[k - 1], wire.Points[k])
                    {
                        LayerName = "0",
                        Color = wire.Color,
                        ColorMethod = colorMethodType.byEntity
                    });
                }
            }
            LayerKeyedCollection layers = new LayerKeyedCollection();
            layers.Add("0");
            using (StreamWriter writer = new StreamWriter(_fileName, false, new System.Text.UTF8Encoding(false)))
            {
                writer.NewLine = "\r\n";
                new DxfWriter(writer).WriteFile(WriteAutodesk.AcadVersion(_version), Settings.Model.CurrentBlock.Units, layers,
                    new List<KeyValuePair<string, float[]>>(), lines);
            }
        }
    }

    /// <summary>
    /// Draws the projected view on a printed page, scaled to fit <see cref="PrintRect"/> (or the page margins).
    /// </summary>
    public partial class HiddenLinesViewOnPaper : HiddenLinesView
    {
        /// <summary>Creates the view of the settings' model.</summary>
        public HiddenLinesViewOnPaper(HiddenLinesViewSettings settings) : base(settings)
        {
        }

        /// <summary>Where on the page the view is drawn; when empty, the page margins.</summary>
        public RectangleF PrintRect { get; set; }

        /// <summary>Draws the projected lines on the page, centred and scaled to fit, keeping the aspect ratio.</summary>
        public void Print(PrintPageEventArgs e)
        {
            RectangleF rect = PrintRect.Width > 0 && PrintRect.Height > 0 ? PrintRect : (RectangleF)e.MarginBounds;
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (ProjectedWire wire in Wires)
            {
                foreach (Point3D p in wire.Points)
                {
                    minX = Math.Min(minX, p.X);
                    minY = Math.Min(minY, p.Y);
                    maxX = Math.Max(maxX, p.X);
                    maxY = Math.Max(maxY, p.Y);
                }
            }
            if (minX > maxX)
            {
                return;
            }
            double w = Math.Max(maxX - minX, 1e-9), h = Math.Max(maxY - minY, 1e-9);
            double scale = Math.Min(rect.Width / w, rect.Height / h);
            double offX = rect.X + (rect.Width - w * scale) / 2, offY = rect.Y + (rect.Height + h * scale) / 2;
            Pen basePen = Settings.EdgesPen ?? Pens.Black;
            foreach (ProjectedWire wire in Wires)
            {
                PointF[] points = new PointF[wire.Points.Length];
                for (int k = 0; k < points.Length; k++)
                {
                    points[k] = new PointF((float)(offX + (wire.Points[k].X - minX) * scale), (float)(offY - (wire.Points[k].Y - minY) * scale));
                }
                if (points.Length < 2)
                {
                    continue;
                }
                using (Pen pen = (Pen)basePen.Clone())
                {
                    if (Settings.KeepEntityColor)
                    {
                        pen.Color = wire.Color;
                    }
                    if (Settings.KeepEntityLineWeight)
                    {
                        pen.Width = wire.Weight;
                    }
                    e.Graphics.DrawLines(pen, points);
                }
            }
        }
    }

    #endregion
}
