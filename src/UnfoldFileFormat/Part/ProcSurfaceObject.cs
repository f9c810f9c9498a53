using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    /// <summary>
    /// One feature of the sheet-metal part: a plate or flange (a planar face spanned by the edge OrigEdgeP1-OrigEdgeP2
    /// and the vector Direction, cut to its exterior contour, with holes) or a fold (FoldingObject: the bend of inner
    /// radius Radius and angle Angle, in degrees, starting on the edge OrigEdgeP1-OrigEdgeP2 of its parent).
    /// The reference face is the one through OrigEdgeP1; the material lies on the DepthDirection side.
    /// </summary>
    public partial class ProcSurfaceObject
    {
        #region Fields

        private CustomContour _extContourAdapt;
        private CustomContour _extContourOrig;

        #endregion

        #region Constructors

        /// <summary>
        /// New object on the edge p1-p2, spanned by vDirection (plate/flange) or bending towards vDirection (fold),
        /// with the thickness direction vDepthDirection, angle dAngle (degrees) and parent sParentName.
        /// </summary>
        public ProcSurfaceObject(Point3D p1, Point3D p2, Vector3D vDirection, Vector3D vDepthDirection, double dAngle, string sParentName)
        {
            OrigEdgeP1 = p1.Clone() as Point3D;
            OrigEdgeP2 = p2.Clone() as Point3D;
            Direction = ((Vector2D)vDirection).Clone() as Vector3D;
            DepthDirection = ((Vector2D)vDepthDirection).Clone() as Vector3D;
            Angle = dAngle;
            ParentBlockName = sParentName;
            Settings settings = SettingsManager._settings;
            SheetThickness = settings.Ep;
            Radius = settings.dInteriorRadius;
            MaterialType = settings.iMaterialType;
            Cota_startFace = settings.iCota_startFace;
            Cota_endFace0 = settings.iCota_endFace0;
            Cota_endFace1 = settings.iCota_endFace1;
            NotchDepth = settings.dNotchDepth;
            NotchWidth = settings.dNotchWidth;
            CreationMode = !UserMode.Import3D_InProgress ? jobProcType.eDesign
                           : UserMode.TrimModeSet.CreationMode > -1 ? UserMode.TrimModeSet.CreationMode : jobProcType.eImport3D;
        }

        /// <summary>
        /// New object; dRadius (inner radius, -1 = from the settings) and bFolding set the fold data.
        /// </summary>
        public ProcSurfaceObject(Point3D p1, Point3D p2, Vector3D vDirection, Vector3D vDepthDirection, double dAngle, string sParentName,
            double dRadius, bool bFolding) : this(p1, p2, vDirection, vDepthDirection, dAngle, sParentName)
        {
            if (dRadius >= 0)
            {
                Radius = dRadius;
            }
            FoldingObject = bFolding;
        }

        /// <summary>
        /// Deep copy of another object.
        /// </summary>
        public ProcSurfaceObject(ProcSurfaceObject other)
        {
            OrigEdgeP1 = Copy(other.OrigEdgeP1);
            OrigEdgeP2 = Copy(other.OrigEdgeP2);
            Direction = Copy(other.Direction);
            DepthDirection = Copy(other.DepthDirection);
            parentEdgeSelectedP1 = Copy(other.parentEdgeSelectedP1);
            parentEdgeSelectedP2 = Copy(other.parentEdgeSelectedP2);
            ObjectName = other.ObjectName;
            ParentBlockName = other.ParentBlockName;
            Angle = other.Angle;
            Radius = other.Radius;
            ModifiedRadius = other.ModifiedRadius;
            SheetThickness = other.SheetThickness;
            FoldingObject = other.FoldingObject;
            ObjectType = other.ObjectType;
            CreationMode = other.CreationMode;
            MaterialType = other.MaterialType;
            ProtectiveFilm = other.ProtectiveFilm;
            Cota_startFace = other.Cota_startFace;
            Cota_endFace0 = other.Cota_endFace0;
            Cota_endFace1 = other.Cota_endFace1;
            Overlap = other.Overlap;
            EnableOverlap = other.EnableOverlap;
            CornerAdjustment = other.CornerAdjustment;
            CornerAdjustmentRadius = other.CornerAdjustmentRadius;
            NotchDepth = other.NotchDepth;
            NotchWidth = other.NotchWidth;
            NotchFoldingType = other.NotchFoldingType;
            FromParentHole = other.FromParentHole;
            Color = other.Color;
            _extContourAdapt = other._extContourAdapt == null ? null : new CustomContour(other._extContourAdapt);
            _extContourOrig = other._extContourOrig == null ? null : new CustomContour(other._extContourOrig);
            IntContour = other.IntContour.Select(c => new CustomContour(c)).ToList();
            SNeighbourList = other.SNeighbourList.Select(n => new NeighboorDetection(n.ObjectName, n.DetectionType)).ToList();
        }

        #endregion

        #region Properties

        /// <summary>Name of the object (also the name of its block in the design viewport).</summary>
        public string ObjectName { get; set; }

        /// <summary>Name of the parent object (null for the first plate).</summary>
        public string ParentBlockName { get; set; }

        /// <summary>First point of the start edge (reference face).</summary>
        public Point3D OrigEdgeP1 { get; set; }

        /// <summary>Second point of the start edge (reference face).</summary>
        public Point3D OrigEdgeP2 { get; set; }

        /// <summary>Plate/flange: the vector spanning the face from the start edge. Fold: the direction after the bend.</summary>
        public Vector3D Direction { get; set; }

        /// <summary>Thickness direction (towards the material); for a fold, the one at its end (GetEndDepthDirection), which its flange takes.</summary>
        public Vector3D DepthDirection { get; set; }

        /// <summary>Edge of the parent picked to create the object (as given to addProcSurfObj; the profil mode sets its own).</summary>
        public Point3D parentEdgeSelectedP1 { get; set; }

        /// <summary>Edge of the parent picked to create the object (as given to addProcSurfObj; the profil mode sets its own).</summary>
        public Point3D parentEdgeSelectedP2 { get; set; }

        /// <summary>Fold angle in degrees.</summary>
        public double Angle { get; set; }

        /// <summary>Inner bend radius.</summary>
        public double Radius { get; set; }

        /// <summary>Radius set by the edit-radius mode, -1 when not modified.</summary>
        public double ModifiedRadius { get; set; } = -1;

        /// <summary>Sheet thickness (from the settings at creation).</summary>
        public double SheetThickness { get; set; }

        /// <summary>True for a fold (bend).</summary>
        public bool FoldingObject { get; set; }

        /// <summary>Kind of object (ObjectType values and others, as int).</summary>
        public int ObjectType { get; set; }

        /// <summary>How the object was created (jobProcType); eImport3D marks a part from a 3D import for the licence check.</summary>
        public int CreationMode { get; internal set; }

        /// <summary>Material type (settings).</summary>
        public int MaterialType { get; set; }

        /// <summary>Protective film side: -1 not set, 0 none, 1 on this face.</summary>
        public int ProtectiveFilm { get; set; } = -1;

        /// <summary>Dimensioning face of the start (settings code).</summary>
        public int Cota_startFace { get; set; }

        /// <summary>Dimensioning face of the end (settings code).</summary>
        public int Cota_endFace0 { get; set; }

        /// <summary>Dimensioning face of the end (settings code).</summary>
        public int Cota_endFace1 { get; set; }

        /// <summary>Overlap of two adapted flanges, percent of the thickness.</summary>
        public double Overlap { get; set; }

        /// <summary>True when Overlap applies.</summary>
        public bool EnableOverlap { get; set; }

        /// <summary>True when the fold corners are adjusted.</summary>
        public bool CornerAdjustment { get; set; }

        /// <summary>Radius of the corner adjustment.</summary>
        public double CornerAdjustmentRadius { get; set; }

        /// <summary>Depth of the notches made at the fold.</summary>
        public double NotchDepth { get; set; }

        /// <summary>Width of the notches made at the fold.</summary>
        public double NotchWidth { get; set; }

        /// <summary>Kind of notch at the fold.</summary>
        public int NotchFoldingType { get; set; }

        /// <summary>True when the object was pulled from a hole of its parent.</summary>
        public bool FromParentHole { get; set; }

        /// <summary>Display colour.</summary>
        public Color Color { get; set; } = Color.LightCyan;

        /// <summary>Neighbours of the object.</summary>
        public List<NeighboorDetection> SNeighbourList { get; set; } = new List<NeighboorDetection>();

        /// <summary>Holes of the face.</summary>
        public List<CustomContour> IntContour { get; set; } = new List<CustomContour>();

        /// <summary>Exterior contour as adapted (corners, notches, trims).</summary>
        public CustomContour ExtContourAdapt
        {
            get
            {
                if (_extContourAdapt == null)
                {
                    CreateContours();
                }
                return _extContourAdapt;
            }
            set { _extContourAdapt = value; }
        }

        /// <summary>Exterior contour before the last notch (SaveExtContourOrig).</summary>
        public CustomContour ExtContourOrig
        {
            get
            {
                if (_extContourOrig == null)
                {
                    CreateContours();
                }
                return _extContourOrig;
            }
            set { _extContourOrig = value; }
        }

        /// <summary>Nearest visible ancestor.</summary>
        public ProcSurfaceObject PreviousVisibleParent
        {
            get
            {
                ProcSurfaceObject parent = GetParent();
                while (parent != null && parent.IsUnVisible())
                {
                    parent = parent.GetParent();
                }
                return parent;
            }
        }

        #endregion

        #region Family

        /// <summary>Parent object, or null.</summary>
        public ProcSurfaceObject GetParent()
        {
            return ParentBlockName == null ? null : ProcSurfaceObjectList.getProcSurObjByName(ParentBlockName);
        }

        /// <summary>Direct children, in list order.</summary>
        public List<ProcSurfaceObject> GetChildren()
        {
            return ProcSurfaceObjectList.ProcSurfObj.Where(o => o.ParentBlockName != null && o.ParentBlockName == ObjectName).ToList();
        }

        /// <summary>True for the tiny connecting objects that are not drawn.</summary>
        public bool IsUnVisible()
        {
            return !FoldingObject && (Direction == null || Direction.Length < UserMode._dTolerance);
        }

        #endregion

        #region Geometry

        /// <summary>Fold angle in radians (0 for plates).</summary>
        public double GetCylindricalRadAngle()
        {
            return FoldingObject ? Math.Abs(Angle) * Math.PI / 180.0 : 0.0;
        }

        /// <summary>
        /// Depth direction of the parent at the start edge (its end depth for a fold parent), oriented from the start
        /// edge into the parent's material: reversed when the edge lies on the parent's other face (own one without parent).
        /// </summary>
        public Vector3D GetParentOrientedDepthDirection()
        {
            ProcSurfaceObject parent = GetParent();
            if (parent == null)
            {
                return Copy(DepthDirection);
            }
            Vector3D v = parent.FoldingObject ? parent.GetEndDepthDirection() : Copy(parent.DepthDirection);
            if (!StartsOnReferenceFace(parent, v))
            {
                v = -1 * v;
            }
            v.Length = SheetThickness;
            return v;
        }

        /// <summary>True when the start edge lies on the reference face of the parent (the face its own start edge, or end edge for a fold, lies on).</summary>
        public bool IsInteriorParentOriented()
        {
            ProcSurfaceObject parent = GetParent();
            return parent == null || StartsOnReferenceFace(parent, parent.FoldingObject ? parent.GetEndDepthDirection() : parent.DepthDirection);
        }

        /// <summary>True when the start edge is nearer the parent's reference face than its other face (vParentDepth: parent depth there).</summary>
        private bool StartsOnReferenceFace(ProcSurfaceObject parent, Vector3D vParentDepth)
        {
            Point3D pRef = parent.OrigEdgeP1;
            if (parent.FoldingObject)
            {
                parent.getEndSurfaceFolding(out pRef, out _);
            }
            return Vector3D.Dot(OrigEdgeP1 - pRef, Unit(vParentDepth)) < 0.5 * parent.SheetThickness;
        }

        /// <summary>Unit tangent at the start of the object (perpendicular to the start edge).</summary>
        public Vector3D StartTangent()
        {
            ProcSurfaceObject parent = GetParent();
            Vector3D t;
            if (!FoldingObject)
            {
                t = Copy(Direction);
            }
            else if (parent == null)
            {
                t = Vector3D.Cross(DepthDirection, OrigEdgeP2 - OrigEdgeP1);
            }
            else if (parent.FoldingObject)
            {
                t = parent.EndTangent();
            }
            else
            {
                t = Vector3D.Cross(OrigEdgeP2 - OrigEdgeP1, parent.DepthDirection);
                Point3D pMid = new Segment3D(OrigEdgeP1, OrigEdgeP2).MidPoint;
                if (Vector3D.Dot(t, pMid - parent.GetCenter()) < 0)
                {
                    t = -1 * t;
                }
            }
            Vector3D e = Unit(OrigEdgeP2 - OrigEdgeP1);
            t = t - Vector3D.Dot(t, e) * e;
            t.Normalize();
            return t;
        }

        /// <summary>Unit tangent at the end of the object.</summary>
        public Vector3D EndTangent()
        {
            if (!FoldingObject)
            {
                return Unit(Direction);
            }
            Vector3D t0 = StartTangent();
            Vector3D n = BendSide();
            double a = GetCylindricalRadAngle();
            return Unit(Math.Cos(a) * t0 + Math.Sin(a) * n);
        }

        /// <summary>Unit vector from the start edge towards the bend axis.</summary>
        public Vector3D BendSide()
        {
            Vector3D t0 = StartTangent();
            Vector3D d = Unit(Direction);
            Vector3D n = d - Vector3D.Dot(d, t0) * t0;
            if (n.Length < 1e-6)
            {
                n = -1 * Unit(DepthDirection);
                n = n - Vector3D.Dot(n, t0) * t0;
            }
            n.Normalize();
            return n;
        }

        /// <summary>
        /// Radius of the bend on the reference face (inner radius, plus the thickness when the material is inside); a modified
        /// radius is for the flat pattern only, the part keeps its shape.
        /// </summary>
        public double ReferenceRadius()
        {
            return Vector3D.Dot(BendSide(), GetParentOrientedDepthDirection()) > 0 ? Radius + SheetThickness : Radius;
        }

        /// <summary>Point p of the start edge carried along the bend by the angle a (radians).</summary>
        internal Point3D BendPoint(Point3D p, double a)
        {
            double r = ReferenceRadius();
            return p + (r * Math.Sin(a)) * StartTangent() + (r * (1 - Math.Cos(a))) * BendSide();
        }

        /// <summary>Depth direction at the end of the object (rotated by the bend for a fold).</summary>
        public Vector3D GetEndDepthDirection()
        {
            if (!FoldingObject)
            {
                return Copy(DepthDirection);
            }
            Vector3D axis = Vector3D.Cross(StartTangent(), BendSide());
            Vector3D v = GetParentOrientedDepthDirection();
            v.TransformBy(new Rotation(GetCylindricalRadAngle(), axis));
            return v;
        }

        /// <summary>End edge of a plate/flange (start edge moved by Direction).</summary>
        public void getEndSurface(out Point3D p1, out Point3D p2)
        {
            p1 = OrigEdgeP1 + Direction;
            p2 = OrigEdgeP2 + Direction;
        }

        /// <summary>End edge of the object on the reference face: after the bend for a fold.</summary>
        public void getEndSurfaceFolding(out Point3D p1, out Point3D p2)
        {
            if (!FoldingObject)
            {
                getEndSurface(out p1, out p2);
                return;
            }
            double a = GetCylindricalRadAngle();
            p1 = BendPoint(OrigEdgeP1, a);
            p2 = BendPoint(OrigEdgeP2, a);
        }

        /// <summary>Same as getEndSurfaceFolding, through refs.</summary>
        public void getEndSurfaceFoldingBasic(ref Point3D p1, ref Point3D p2)
        {
            getEndSurfaceFolding(out p1, out p2);
        }

        /// <summary>Start and end depth directions of a fold (parent side, child side).</summary>
        public void ComputeVectorFromFoldingMeasureType(out Vector3D vStart, out Vector3D vEnd)
        {
            vStart = GetParentOrientedDepthDirection();
            vEnd = GetEndDepthDirection();
        }

        /// <summary>Recomputes Angle from the start and end tangents.</summary>
        public void UpdateAngle()
        {
            if (FoldingObject)
            {
                Angle = Vector3D.AngleBetween(StartTangent(), Unit(Direction)) * 180.0 / Math.PI;
            }
        }

        /// <summary>Turns the object over: the reference face, its contours and holes go to the other side; the film stays on its face (its side flag swaps).</summary>
        public void Flip()
        {
            Vector3D v = Copy(DepthDirection);
            _extContourAdapt = MakeContour(GetExtPoints().Select(q => q + v).Reverse().ToList(), ContourType.SurfaceContour);
            _extContourOrig = MakeContour(ContourPoints(ExtContourOrig).Select(q => q + v).Reverse().ToList(), ContourType.SurfaceContour);
            IntContour = IntContour.Select(c => Transformed(c, new Translation(v))).ToList();
            OrigEdgeP1 = OrigEdgeP1 + v;
            OrigEdgeP2 = OrigEdgeP2 + v;
            DepthDirection = -1 * DepthDirection;
            Point3D p = OrigEdgeP1;
            OrigEdgeP1 = OrigEdgeP2;
            OrigEdgeP2 = p;
            if (ProtectiveFilm > -1)
            {
                ProtectiveFilm = 1 - ProtectiveFilm;
            }
        }

        #endregion

        #region Helpers

        internal static Point3D Copy(Point3D p)
        {
            return p == null ? null : p.Clone() as Point3D;
        }

        internal static Vector3D Copy(Vector3D v)
        {
            return v == null ? null : ((Vector2D)v).Clone() as Vector3D;
        }

        internal static Vector3D Unit(Vector3D v)
        {
            Vector3D u = Copy(v);
            u.Normalize();
            return u;
        }

        #endregion
    }
}
