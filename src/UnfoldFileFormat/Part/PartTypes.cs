using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace UnfoldFileFormat
{
    #region Enums

    /// <summary>
    /// Kind of an action recorded in the undo/redo list (Actions). Every kind records a snapshot of the part.
    /// </summary>
    public enum ActionType
    {
        NO_ACTION, ActNew, CreateExtrude, CreateFolding, Edit, Modify, MODIFY, Delete, HIGH_LIGHT_OBJECT,
        ALO_TYPE_GRUGEAGE_V2, AT_ALTER_OBJECT, AT_MULTIPLE_MESH, AT_PULLMODE_END, AddHocle, DIALOG_CANCEL,
        EDIT_BENDING_RADIUS, EN_MOVE_OBJECT, OBJECT_ADDED, SETRADIUS, Split, UNDO, UnFold, btChamfering,
        eComputeTrim, ePlaneTrim
    }

    /// <summary>
    /// Point operation of ProcSurfaceObjectList.AlterObject on the exterior contour.
    /// </summary>
    public enum AlterType
    {
        AddPoint = 10, RemovePoint = 11, ReplacePoint = 12
    }

    /// <summary>
    /// Corner kind of the profil mode corner adjustment.
    /// </summary>
    public enum CornerType
    {
        Standard, ReverseCornerExterior, ReverseCornerInterior
    }

    /// <summary>
    /// Relief radius kind of a notch made by AddNotchAndFold.
    /// </summary>
    public enum radType
    {
        BURNING, NONE
    }

    /// <summary>
    /// Export target of Display.RedrawAllObjects.
    /// </summary>
    public enum EXPORT_TYPE
    {
        NOT_EXPORTING, NONE, STANDARD, PROFIRST, ESHOP, EXPORT_2D, EXPORT_NO, _2D
    }

    /// <summary>
    /// Kinds stored (as int) in ProcSurfaceObject.ObjectType.
    /// </summary>
    public enum ObjectType
    {
        STANDARD = 0, BLOCK = 1, AXIAL = 2
    }

    /// <summary>
    /// Selection kind of the object-selection tab.
    /// </summary>
    public enum SelectionType
    {
        None, Block, Surface
    }

    /// <summary>
    /// Relation between two neighbouring objects (profil mode).
    /// </summary>
    public enum DetectionType
    {
        EXT_OP, OP_EXT, EXT_EXT_AD
    }

    /// <summary>
    /// Where a dimension starts or ends on a fold.
    /// </summary>
    public enum MeasurePoint
    {
        Interieur, MilieuInterieur, Exterieur, MilieuExterieur, Legende, Start, StartCenter, Tangent, End
    }

    /// <summary>
    /// Kind of a dimension.
    /// </summary>
    public enum MeasureType
    {
        MeasureTypeUnknown, Vertical, Horizontal, Angulaire, AngularACota
    }

    #endregion

    #region Constant sets compared with ints

    /// <summary>
    /// How an object was created (ProcSurfaceObject.CreationMode, an int).
    /// </summary>
    public static class jobProcType
    {
        /// <summary>Created in the design tab (create/pull).</summary>
        public const int eDesign = 0;
        /// <summary>Created by the profil mode.</summary>
        public const int eProfil = 1;
        /// <summary>Created by the conversion of an imported 3D part.</summary>
        public const int eImport3D = 2;
    }

    #endregion

    #region Small data classes

    /// <summary>
    /// Neighbour of an object (ProcSurfaceObject.SNeighbourList).
    /// </summary>
    public class NeighboorDetection
    {
        /// <summary>Name of the neighbour object.</summary>
        public string ObjectName { get; set; }

        /// <summary>Relation with the neighbour.</summary>
        public DetectionType DetectionType { get; set; }

        /// <summary>Empty neighbour (XML).</summary>
        public NeighboorDetection()
        {
        }

        /// <summary>Neighbour named sObjectName with relation eType.</summary>
        public NeighboorDetection(string sObjectName, DetectionType eType)
        {
            ObjectName = sObjectName;
            DetectionType = eType;
        }
    }

    /// <summary>
    /// Grip point of the edit mode: a contour vertex of an object.
    /// </summary>
    public class EditablePoint
    {
        /// <summary>The point.</summary>
        public Point3D Point { get; set; }

        /// <summary>Name of the object owning the point (sic).</summary>
        public string ProcSurfaceOjectName { get; set; }

        /// <summary>Index of the vertex in the contour.</summary>
        public int EntityIndex { get; set; }

        /// <summary>Grip point iIndex of object sObjectName.</summary>
        public EditablePoint(string sObjectName, Point3D point, int iIndex)
        {
            ProcSurfaceOjectName = sObjectName;
            Point = point;
            EntityIndex = iIndex;
        }
    }

    /// <summary>
    /// Contour edge of the edit/measure modes.
    /// </summary>
    public class DrawingPoint
    {
        /// <summary>Start of the edge.</summary>
        public Point3D DrawingStartPoint;

        /// <summary>End of the edge.</summary>
        public Point3D DrawingEndPoint;

        /// <summary>Edge from pStart to pEnd.</summary>
        public DrawingPoint(Point3D pStart, Point3D pEnd)
        {
            DrawingStartPoint = pStart;
            DrawingEndPoint = pEnd;
        }
    }

    /// <summary>
    /// One edge picked in the pull mode.
    /// </summary>
    public class SelectedEdge
    {
        /// <summary>The picked edge.</summary>
        public Segment3D nearestEdge3d { get; set; }

        /// <summary>Picked entity (unused here, callers reset it).</summary>
        public object nearestEdge { get; set; }

        /// <summary>Arrow vectors: [0] pull direction, [1] the other one.</summary>
        public Vector3D[] normals { get; set; } = new Vector3D[2];

        /// <summary>Name of the object (block) owning the edge.</summary>
        public string parentBlockName { get; set; }

        /// <summary>Fold angle in degrees.</summary>
        public double _dAngle { get; set; }

        /// <summary>Name of the object created from this edge.</summary>
        public string _ObjectCreatedName { get; set; }

        /// <summary>Depth direction of the picked mesh.</summary>
        public Vector3D mesh_depth_direction { get; set; }
    }

    #endregion

    #region EdgeSelectionManager

    /// <summary>
    /// Edges picked in the pull mode and the arrow chosen for them.
    /// </summary>
    public static class EdgeSelectionManager
    {
        private static readonly List<SelectedEdge> _lEdges = new List<SelectedEdge>();

        /// <summary>Edge being picked (not yet added).</summary>
        public static SelectedEdge TmpSelectedEdge { get; set; }

        /// <summary>Index of the chosen arrow (0 inside, 1 outside).</summary>
        public static int ArrowDirectionIndex { get; set; }

        /// <summary>Index of the edge being processed.</summary>
        public static int CurrentEdgeSelected { get; set; }

        /// <summary>True when several edges may be picked.</summary>
        public static bool MultipleSelection { get; set; }

        /// <summary>Number of picked edges.</summary>
        public static int NbEdgeSelected
        {
            get { return _lEdges.Count; }
            set
            {
                while (_lEdges.Count > value && value >= 0)
                {
                    _lEdges.RemoveAt(_lEdges.Count - 1);
                }
            }
        }

        /// <summary>Adds TmpSelectedEdge to the picked edges (replacing them unless MultipleSelection); returns the number of picked edges, -1 when there is none to add.</summary>
        public static int AddSelectedEdge()
        {
            if (TmpSelectedEdge == null)
            {
                return -1;
            }
            if (!MultipleSelection)
            {
                _lEdges.Clear();
            }
            // the design view draws a sheet's faces with the depth direction as their normal (into the material on its
            // start face): the pull mode takes normals[0] as the picked face's outward normal (the red arrow, the fold's side)
            ProcSurfaceObject obj = ProcSurfaceObjectList.getProcSurObjByName(TmpSelectedEdge.parentBlockName);
            Vector3D[] aNormals = TmpSelectedEdge.normals;
            if (obj != null && aNormals[0] != null && Vector3D.Dot(aNormals[0], TmpSelectedEdge.nearestEdge3d.P0 - obj.OrigEdgeP1 - 0.5 * obj.DepthDirection) < 0)
            {
                aNormals[0] = -1 * aNormals[0];
            }
            // the sheet's side faces are drawn with their outward normal (normals[1], the blue arrow): the pull mode orders the edge's
            // ends by normals[0] x normals[1] and rotates the fold about it, which turns the flange away from the sheet with
            // normals[1] pointing into the sheet (the red arrow then leans as the flange: -normals[1] turned by the angle)
            if (obj != null && aNormals[1] != null)
            {
                aNormals[1] = -1 * aNormals[1];
            }
            if (!_lEdges.Contains(TmpSelectedEdge))
            {
                _lEdges.Add(TmpSelectedEdge);
            }
            TmpSelectedEdge = null;
            CurrentEdgeSelected = _lEdges.Count - 1;
            return _lEdges.Count;
        }

        /// <summary>Picked edge i, or null.</summary>
        public static SelectedEdge GetSelectedEdge(int i)
        {
            return i >= 0 && i < _lEdges.Count ? _lEdges[i] : null;
        }

        /// <summary>Last picked edge, or null.</summary>
        public static SelectedEdge GetLastSelectedEdge()
        {
            return _lEdges.Count > 0 ? _lEdges[_lEdges.Count - 1] : null;
        }

        /// <summary>Edge being processed, or null.</summary>
        public static SelectedEdge GetCurrentSelectedEdge()
        {
            return GetSelectedEdge(CurrentEdgeSelected);
        }

        /// <summary>Makes se the only picked edge.</summary>
        public static void SetOnlyOneSelectedEdge(SelectedEdge se)
        {
            _lEdges.Clear();
            _lEdges.Add(se);
            CurrentEdgeSelected = 0;
        }

        /// <summary>Starts a new selection.</summary>
        public static void Init()
        {
            Reset();
            ArrowDirectionIndex = 0;
        }

        /// <summary>Forgets the picked edges.</summary>
        public static void Reset()
        {
            _lEdges.Clear();
            TmpSelectedEdge = null;
            CurrentEdgeSelected = 0;
        }
    }

    #endregion
}
