using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    #region .luf document

    /// <summary>
    /// The .luf design file: an XML document (XmlSerializer) holding the objects of the part in list order.
    /// </summary>
    [XmlRoot("LufDocument")]
    public class LufDocument
    {
        /// <summary>Format version.</summary>
        [XmlAttribute]
        public int Version = 1;

        /// <summary>Object being edited when saved.</summary>
        public string CurrentBlock;

        /// <summary>The objects, parents first.</summary>
        public List<LufObject> Objects = new List<LufObject>();
    }

    /// <summary>One object of a .luf file (see ProcSurfaceObject for the meaning of the fields).</summary>
    public class LufObject
    {
        /// <summary>Name.</summary>
        [XmlAttribute] public string Name;
        /// <summary>Parent name.</summary>
        [XmlAttribute] public string Parent;
        /// <summary>True for a fold.</summary>
        [XmlAttribute] public bool Folding;
        /// <summary>Fold angle (degrees).</summary>
        [XmlAttribute] public double Angle;
        /// <summary>Inner radius.</summary>
        [XmlAttribute] public double Radius;
        /// <summary>Modified radius (-1: none).</summary>
        [XmlAttribute] public double ModifiedRadius = -1;
        /// <summary>Sheet thickness.</summary>
        [XmlAttribute] public double Thickness;
        /// <summary>ObjectType.</summary>
        [XmlAttribute] public int ObjectType;
        /// <summary>CreationMode (jobProcType).</summary>
        [XmlAttribute] public int CreationMode;
        /// <summary>Material type.</summary>
        [XmlAttribute] public int MaterialType;
        /// <summary>Protective film.</summary>
        [XmlAttribute] public int ProtectiveFilm = -1;
        /// <summary>Dimensioning codes: start, end0, end1.</summary>
        [XmlAttribute] public int CotaStart, CotaEnd0, CotaEnd1;
        /// <summary>Overlap, corner and notch data.</summary>
        [XmlAttribute] public double Overlap, CornerRadius, NotchDepth, NotchWidth;
        /// <summary>Overlap and corner flags.</summary>
        [XmlAttribute] public bool EnableOverlap, CornerAdjustment, FromParentHole;
        /// <summary>Notch kind.</summary>
        [XmlAttribute] public int NotchFoldingType;
        /// <summary>Colour (ARGB).</summary>
        [XmlAttribute] public int Color;
        /// <summary>Start edge.</summary>
        public LufPoint P1, P2;
        /// <summary>Direction and depth direction.</summary>
        public LufPoint Direction, DepthDirection;
        /// <summary>Picked parent edge (profil mode).</summary>
        public LufPoint ParentEdgeP1, ParentEdgeP2;
        /// <summary>Adapted and original exterior contours.</summary>
        public LufContour ExtContour, ExtContourOrig;
        /// <summary>Holes.</summary>
        public List<LufContour> Holes = new List<LufContour>();
        /// <summary>Neighbours.</summary>
        public List<NeighboorDetection> Neighbours = new List<NeighboorDetection>();
    }

    /// <summary>A point or vector of a .luf file.</summary>
    public class LufPoint
    {
        /// <summary>Coordinates.</summary>
        [XmlAttribute] public double X, Y, Z;
    }

    /// <summary>A closed contour of a .luf file.</summary>
    public class LufContour
    {
        /// <summary>Kind of contour.</summary>
        [XmlAttribute] public ContourType Type;
        /// <summary>Vertices (for a circle: its centre).</summary>
        public List<LufPoint> Points = new List<LufPoint>();
        /// <summary>Radius of a circular contour (0 for a polygon).</summary>
        [XmlAttribute] public double Radius;
        /// <summary>Normal of a circular contour.</summary>
        public LufPoint Normal;
    }

    #endregion

    public static partial class ProcSurfaceObjectList
    {
        #region .luf

        /// <summary>Writes the part to the .luf (XML) file sFileName. Refused for an unlicensed 3D import (IsInImport3D_DEMO).</summary>
        public static void SerializeToXMLFile(string sFileName)
        {
            SerializeToXMLFile(sFileName, null);
        }

        /// <summary>Writes the part; with the profil mode's original objects, those are written (marked as profil objects) instead.</summary>
        public static void SerializeToXMLFile(string sFileName, List<ProcSurfaceObject> lProfilOrigObj)
        {
            if (IsInImport3D_DEMO())
            {
                return;
            }
            bool bProfil = lProfilOrigObj != null && lProfilOrigObj.Count > 0;
            LufDocument doc = new LufDocument { CurrentBlock = CurrentBlock };
            foreach (ProcSurfaceObject obj in bProfil ? lProfilOrigObj : _lProcSurfObj)
            {
                LufObject lo = ToLuf(obj);
                if (bProfil && lo.CreationMode == jobProcType.eDesign)
                {
                    lo.CreationMode = jobProcType.eProfil;
                }
                doc.Objects.Add(lo);
            }
            using (StreamWriter writer = new StreamWriter(sFileName))
            {
                new XmlSerializer(typeof(LufDocument)).Serialize(writer, doc);
            }
        }

        /// <summary>
        /// Reads the part from the .luf (XML) file sFileName and draws it; the undo list restarts from it. The thickness
        /// and radius of its last object become the current settings, written to the settings file (UCFDesign.UpdateSettings
        /// reads them back from it). A missing file or one that is not a .luf document leaves the part empty.
        /// </summary>
        public static void DeSerializeFromXMLFile(string sFileName)
        {
            LufDocument doc = null;
            if (File.Exists(sFileName))
            {
                using (StreamReader reader = new StreamReader(sFileName))
                {
                    try
                    {
                        doc = (LufDocument)new XmlSerializer(typeof(LufDocument)).Deserialize(reader);
                    }
                    catch (InvalidOperationException) // the serializer's error: not a .luf document
                    {
                    }
                }
            }
            doc = doc ?? new LufDocument { CurrentBlock = CurrentBlock };
            foreach (ProcSurfaceObject obj in _lProcSurfObj)
            {
                EraseObject(obj.ObjectName);
            }
            _lProcSurfObj.Clear();
            _dEndFrames.Clear();
            CleanDrawingAndRefreshList();
            _lProcSurfObj.AddRange(doc.Objects.Select(FromLuf));
            CurrentBlock = doc.CurrentBlock;
            foreach (ProcSurfaceObject obj in _lProcSurfObj)
            {
                AddToRefreshList(obj.ObjectName);
                AddToDrawingList(obj.ObjectName);
            }
            RefreshAndDrawObjects(false);
            Actions.Init();
            if (_lProcSurfObj.Count > 0)
            {
                Settings settings = SettingsManager._settings.Clone();
                settings.Ep = _lProcSurfObj.Last().SheetThickness;
                settings.dInteriorRadius = _lProcSurfObj.Last().Radius;
                SettingsManager.WriteSettings(settings, true);
            }
        }

        private static LufObject ToLuf(ProcSurfaceObject o)
        {
            return new LufObject
            {
                Name = o.ObjectName, Parent = o.ParentBlockName, Folding = o.FoldingObject, Angle = o.Angle, Radius = o.Radius,
                ModifiedRadius = o.ModifiedRadius, Thickness = o.SheetThickness, ObjectType = o.ObjectType, CreationMode = o.CreationMode,
                MaterialType = o.MaterialType, ProtectiveFilm = o.ProtectiveFilm, CotaStart = o.Cota_startFace, CotaEnd0 = o.Cota_endFace0,
                CotaEnd1 = o.Cota_endFace1, Overlap = o.Overlap, CornerRadius = o.CornerAdjustmentRadius, NotchDepth = o.NotchDepth,
                NotchWidth = o.NotchWidth, EnableOverlap = o.EnableOverlap, CornerAdjustment = o.CornerAdjustment, FromParentHole = o.FromParentHole,
                NotchFoldingType = o.NotchFoldingType, Color = o.Color.ToArgb(),
                P1 = ToLuf(o.OrigEdgeP1), P2 = ToLuf(o.OrigEdgeP2), Direction = ToLuf(o.Direction), DepthDirection = ToLuf(o.DepthDirection),
                ParentEdgeP1 = ToLuf(o.parentEdgeSelectedP1), ParentEdgeP2 = ToLuf(o.parentEdgeSelectedP2),
                ExtContour = ToLuf(o.ExtContourAdapt), ExtContourOrig = ToLuf(o.ExtContourOrig),
                Holes = o.IntContour.Select(ToLuf).ToList(), Neighbours = o.SNeighbourList.ToList()
            };
        }

        private static ProcSurfaceObject FromLuf(LufObject lo)
        {
            ProcSurfaceObject o = new ProcSurfaceObject(ToPoint(lo.P1), ToPoint(lo.P2), ToVector(lo.Direction), ToVector(lo.DepthDirection), lo.Angle,
                lo.Parent, lo.Radius, lo.Folding)
            {
                ObjectName = lo.Name, ModifiedRadius = lo.ModifiedRadius, SheetThickness = lo.Thickness, ObjectType = lo.ObjectType,
                CreationMode = lo.CreationMode, MaterialType = lo.MaterialType, ProtectiveFilm = lo.ProtectiveFilm, Cota_startFace = lo.CotaStart,
                Cota_endFace0 = lo.CotaEnd0, Cota_endFace1 = lo.CotaEnd1, Overlap = lo.Overlap, CornerAdjustmentRadius = lo.CornerRadius,
                NotchDepth = lo.NotchDepth, NotchWidth = lo.NotchWidth, EnableOverlap = lo.EnableOverlap, CornerAdjustment = lo.CornerAdjustment,
                FromParentHole = lo.FromParentHole, NotchFoldingType = lo.NotchFoldingType,
                Color = lo.Color == Color.LightCyan.ToArgb() ? Color.LightCyan : Color.FromArgb(lo.Color),
                parentEdgeSelectedP1 = lo.ParentEdgeP1 == null ? null : ToPoint(lo.ParentEdgeP1),
                parentEdgeSelectedP2 = lo.ParentEdgeP2 == null ? null : ToPoint(lo.ParentEdgeP2),
                IntContour = lo.Holes.Select(FromLuf).ToList(), SNeighbourList = lo.Neighbours.ToList()
            };
            o.CreateContours();
            if (lo.ExtContour != null && lo.ExtContour.Points.Count > 2)
            {
                o.ExtContourAdapt = FromLuf(lo.ExtContour);
            }
            if (lo.ExtContourOrig != null && lo.ExtContourOrig.Points.Count > 2)
            {
                o.ExtContourOrig = FromLuf(lo.ExtContourOrig);
            }
            return o;
        }

        private static LufPoint ToLuf(Point2D p)
        {
            if (p == null)
            {
                return null;
            }
            return new LufPoint { X = p.X, Y = p.Y, Z = p is Point3D p3 ? p3.Z : (p is Vector3D v3 ? v3.Z : 0.0) };
        }

        private static LufContour ToLuf(CustomContour c)
        {
            if (c.CompositeCurve?.CurveList.Count == 1 && c.CompositeCurve.CurveList[0] is Circle circle)
            {
                return new LufContour { Type = c.ContourType, Points = { ToLuf(circle.Center) }, Radius = circle.Radius, Normal = ToLuf(circle.Plane.AxisZ) };
            }
            return new LufContour { Type = c.ContourType, Points = ProcSurfaceObject.ContourPoints(c).Select(p => ToLuf(p)).ToList() };
        }

        private static CustomContour FromLuf(LufContour c)
        {
            if (c.Radius > 0)
            {
                Point3D pCenter = ToPoint(c.Points.FirstOrDefault());
                return new CustomContour(new CompositeCurve(new Circle(new Plane(pCenter, ToVector(c.Normal)), pCenter, c.Radius)), c.Type);
            }
            return ProcSurfaceObject.MakeContour(c.Points.Select(ToPoint).ToList(), c.Type);
        }

        private static Point3D ToPoint(LufPoint p)
        {
            return p == null ? new Point3D() : new Point3D(p.X, p.Y, p.Z);
        }

        private static Vector3D ToVector(LufPoint p)
        {
            return p == null ? new Vector3D(0, 0, 0) : new Vector3D(p.X, p.Y, p.Z);
        }

        #endregion

        #region 2D files

        /// <summary>Reads the DXF/DWG file sFileName and returns its largest closed loop (outer) and the other loops (inner).</summary>
        public static void LoadDXF(string sFileName, Vector3D vNormal, out ICurve outer, out List<ICurve> inner, bool bHoleShape)
        {
            outer = null;
            inner = new List<ICurve>();
            if (!File.Exists(sFileName))
            {
                return;
            }
            ReadAutodesk reader = new ReadAutodesk(sFileName);
            reader.DoWork();
            Load2DFile(null, reader.Entities.ToArray(), vNormal, out outer, out inner, bHoleShape);
        }

        /// <summary>
        /// Chains the curves of the entities into closed loops; the loop with the largest box is the outer contour,
        /// the others are holes. bHoleShape: the loops are a hole shape (same processing).
        /// </summary>
        public static void Load2DFile(LayerKeyedCollection layers, Entity[] entities, Vector3D vNormal, out ICurve outer, out List<ICurve> inner, bool bHoleShape)
        {
            outer = null;
            inner = new List<ICurve>();
            double dTol = Math.Max(UserMode._dTolerance, 1e-6);
            List<ICurve> lFree = new List<ICurve>();
            foreach (Entity entity in entities ?? new Entity[0])
            {
                if (entity is CompositeCurve cc)
                {
                    lFree.AddRange(cc.CurveList.Select(c => (ICurve)((Entity)c).Clone()));
                }
                else if (entity is ICurve)
                {
                    lFree.Add((ICurve)entity.Clone());
                }
            }
            List<CompositeCurve> lLoops = new List<CompositeCurve>();
            while (lFree.Count > 0)
            {
                List<ICurve> lLoop = new List<ICurve> { lFree[0] };
                lFree.RemoveAt(0);
                bool bFound = true;
                while (bFound && lLoop[0].StartPoint.DistanceTo(lLoop[lLoop.Count - 1].EndPoint) > dTol)
                {
                    Point3D pEnd = lLoop[lLoop.Count - 1].EndPoint;
                    ICurve next = lFree.FirstOrDefault(c => c.StartPoint.DistanceTo(pEnd) < dTol || c.EndPoint.DistanceTo(pEnd) < dTol);
                    bFound = next != null;
                    if (bFound)
                    {
                        lFree.Remove(next);
                        if (next.StartPoint.DistanceTo(pEnd) >= dTol && next is Curve curve)
                        {
                            curve.Reverse();
                        }
                        lLoop.Add(next);
                    }
                }
                if (bFound)
                {
                    lLoops.Add(new CompositeCurve(lLoop));
                }
            }
            if (lLoops.Count == 0)
            {
                return;
            }
            CompositeCurve biggest = lLoops.OrderByDescending(LoopSize).First();
            outer = biggest;
            inner = lLoops.Where(l => l != biggest).Cast<ICurve>().ToList();
        }

        private static double LoopSize(CompositeCurve loop)
        {
            List<Point3D> lPoints = CurvePoints(loop);
            return lPoints.Count == 0 ? 0 : new Point3D(lPoints.Min(p => p.X), lPoints.Min(p => p.Y), lPoints.Min(p => p.Z))
                .DistanceTo(new Point3D(lPoints.Max(p => p.X), lPoints.Max(p => p.Y), lPoints.Max(p => p.Z)));
        }

        #endregion
    }
}
