using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    /// <summary>
    /// The sheet-metal part: the ordered list of its objects (plates, flanges, folds) and every operation on it.
    /// Each object is drawn in the design viewport as a block named after the object, referenced once in its entities.
    /// </summary>
    public static partial class ProcSurfaceObjectList
    {
        #region Fields

        private static readonly List<ProcSurfaceObject> _lProcSurfObj = new List<ProcSurfaceObject>();
        private static readonly List<string> _lDrawingList = new List<string>();
        private static readonly List<string> _lRefreshList = new List<string>();

        #endregion

        #region Constructor

        static ProcSurfaceObjectList()
        {
            Actions.Init();
        }

        #endregion

        #region Properties

        /// <summary>Objects of the part, parents before children.</summary>
        public static List<ProcSurfaceObject> ProcSurfObj
        {
            get { return _lProcSurfObj; }
        }

        /// <summary>The design viewport the part is drawn in (a DesignViewport).</summary>
        public static Model SingleViewportLayout { get; set; }

        /// <summary>Name of the object being created or edited.</summary>
        public static string CurrentBlock { get; set; }

        #endregion

        #region Licence

        /// <summary>
        /// Licence check: true when the licence level is an unlicensed one (DEMO, EVAL, READER, VIEWER) and the part
        /// comes from a 3D import (an object created by the 3D conversion, also after saving and reopening).
        /// Saving, exporting and writing unfold output are refused then.
        /// </summary>
        public static bool IsInImport3D_DEMO()
        {
            LType level = SettingsManager.LevelType;
            bool bUnlicensed = level == LType.DEMO || level == LType.EVAL || level == LType.READER || level == LType.VIEWER;
            return bUnlicensed && _lProcSurfObj.Any(o => o.CreationMode == jobProcType.eImport3D);
        }

        #endregion

        #region Queries

        /// <summary>Number of objects.</summary>
        public static int getNbProcSurfObj()
        {
            return _lProcSurfObj.Count;
        }

        /// <summary>Index of the object named sName, -1 when none.</summary>
        public static int getProcSurfObjIndex(string sName)
        {
            return sName == null ? -1 : _lProcSurfObj.FindIndex(o => o.ObjectName == sName);
        }

        /// <summary>Object named sName, or null.</summary>
        public static ProcSurfaceObject getProcSurObjByName(string sName)
        {
            int i = getProcSurfObjIndex(sName);
            return i < 0 ? null : _lProcSurfObj[i];
        }

        /// <summary>First point of the start edge of object sName.</summary>
        public static Point3D getProcSurfObjP1(string sName)
        {
            return ProcSurfaceObject.Copy(getProcSurObjByName(sName)?.OrigEdgeP1);
        }

        /// <summary>Second point of the start edge of object sName.</summary>
        public static Point3D getProcSurfObjP2(string sName)
        {
            return ProcSurfaceObject.Copy(getProcSurObjByName(sName)?.OrigEdgeP2);
        }

        /// <summary>Direction of object sName.</summary>
        public static Vector3D getProcSurfObjDirection(string sName)
        {
            return ProcSurfaceObject.Copy(getProcSurObjByName(sName)?.Direction);
        }

        /// <summary>Depth (thickness) direction of object sName.</summary>
        public static Vector3D getProcSurfObjDepthDirection(string sName)
        {
            return ProcSurfaceObject.Copy(getProcSurObjByName(sName)?.DepthDirection);
        }

        /// <summary>Index of the parent of object iIndex, -1 when none.</summary>
        public static int getProcSurfParentIndex(int iIndex)
        {
            return iIndex < 0 || iIndex >= _lProcSurfObj.Count ? -1 : getProcSurfObjIndex(_lProcSurfObj[iIndex].ParentBlockName);
        }

        /// <summary>Index of the parent of object sName, -1 when none.</summary>
        public static int getProcSurfParentIndex(string sName)
        {
            return getProcSurfParentIndex(getProcSurfObjIndex(sName));
        }

        /// <summary>Name of the parent of object sName.</summary>
        public static string getParentObjectName(string sName)
        {
            return getProcSurObjByName(sName)?.ParentBlockName;
        }

        /// <summary>Index in the viewport blocks of the block of object iIndex, -1 when not drawn.</summary>
        public static int getProcSurfObjectByEntity(int iIndex)
        {
            if (SingleViewportLayout == null || iIndex < 0 || iIndex >= _lProcSurfObj.Count)
            {
                return -1;
            }
            string sName = _lProcSurfObj[iIndex].ObjectName;
            return SingleViewportLayout.Blocks.FindIndex(b => b.Name == sName);
        }

        /// <summary>
        /// Index of the first child of object iIndex (the fold after a flange, the flange after a fold); -1 when none.
        /// bThroughUnvisible: look through unvisible connecting children.
        /// </summary>
        public static int GetFirstParallelChild(int iIndex, bool bThroughUnvisible = false)
        {
            if (iIndex < 0 || iIndex >= _lProcSurfObj.Count)
            {
                return -1;
            }
            foreach (ProcSurfaceObject child in _lProcSurfObj[iIndex].GetChildren())
            {
                int iChild = getProcSurfObjIndex(child.ObjectName);
                if (bThroughUnvisible && child.IsUnVisible())
                {
                    int iNext = GetFirstParallelChild(iChild, true);
                    if (iNext > -1)
                    {
                        return iNext;
                    }
                }
                return iChild;
            }
            return -1;
        }

        /// <summary>Names of object sName and of all its descendants.</summary>
        public static List<string> GetFamily(string sName)
        {
            List<string> lNames = new List<string>();
            if (getProcSurObjByName(sName) == null)
            {
                return lNames;
            }
            lNames.Add(sName);
            for (int i = 0; i < lNames.Count; i++)
            {
                lNames.AddRange(_lProcSurfObj.Where(o => o.ParentBlockName == lNames[i]).Select(o => o.ObjectName));
            }
            return lNames;
        }

        /// <summary>Smallest free name "objectN" (a block of the viewport not drawn for an object keeps its name).</summary>
        public static string GetUnusedName()
        {
            int i = 0;
            while (getProcSurfObjIndex("object" + i) > -1 ||
                   (SingleViewportLayout != null && SingleViewportLayout.Blocks.Contains("object" + i) && !_lDrawnBlocks.Contains("object" + i)))
            {
                i++;
            }
            return "object" + i;
        }

        /// <summary>Index of the object (other than obj and its parent) whose start or end edge lies on seg; -1 when none.</summary>
        public static int detectNeighboorAt(ProcSurfaceObject obj, Segment3D seg)
        {
            double dTol = UserMode._dTolerance;
            for (int i = 0; i < _lProcSurfObj.Count; i++)
            {
                ProcSurfaceObject o = _lProcSurfObj[i];
                if (o == obj || o.ObjectName == obj.ParentBlockName || o.IsUnVisible())
                {
                    continue;
                }
                o.getEndSurfaceFolding(out Point3D e1, out Point3D e2);
                if (SameSegment(seg, o.OrigEdgeP1, o.OrigEdgeP2, dTol) || SameSegment(seg, e1, e2, dTol))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>True when both objects have the same kind, angle, radius, lengths and thickness.</summary>
        public static bool AreSimilar(ProcSurfaceObject obj1, ProcSurfaceObject obj2)
        {
            double dTol = UserMode._dTolerance;
            return obj1 != null && obj2 != null && obj1.FoldingObject == obj2.FoldingObject &&
                   Math.Abs(obj1.Angle - obj2.Angle) < dTol && Math.Abs(obj1.Radius - obj2.Radius) < dTol &&
                   Math.Abs(obj1.SheetThickness - obj2.SheetThickness) < dTol &&
                   Math.Abs(obj1.Direction.Length - obj2.Direction.Length) < dTol &&
                   Math.Abs(obj1.OrigEdgeP1.DistanceTo(obj1.OrigEdgeP2) - obj2.OrigEdgeP1.DistanceTo(obj2.OrigEdgeP2)) < dTol;
        }

        private static bool SameSegment(Segment3D seg, Point3D p1, Point3D p2, double dTol)
        {
            return (seg.P0.DistanceTo(p1) < dTol && seg.P1.DistanceTo(p2) < dTol) || (seg.P0.DistanceTo(p2) < dTol && seg.P1.DistanceTo(p1) < dTol);
        }

        #endregion

        #region Creation

        /// <summary>
        /// Adds an object on the edge p1-p2 and returns its name. iType 0: a fold bending towards vDirection by dAngle degrees
        /// (its edge is ordered like its parent's, and p1, p2 are then moved to the end edge of the fold, where the next
        /// flange starts); other values: a plate or flange
        /// spanned by vDirection. vDepthDirection: thickness direction. bProfil: created by the profil mode.
        /// </summary>
        public static string addProcSurfObj(ref Point3D p1, ref Point3D p2, Vector3D vDirection, Vector3D vDepthDirection, double dAngle,
            int iType, string sParentName, bool bProfil)
        {
            return addProcSurfObj(ref p1, ref p2, vDirection, vDepthDirection, dAngle, iType, sParentName, bProfil, -1, true);
        }

        /// <summary>
        /// Same as above; dRadius is the inner radius of a fold (-1: from the settings), bDraw adds the object to the
        /// drawing and refresh lists (drawn by the next RefreshAndDrawObjects).
        /// </summary>
        public static string addProcSurfObj(ref Point3D p1, ref Point3D p2, Vector3D vDirection, Vector3D vDepthDirection, double dAngle,
            int iType, string sParentName, bool bProfil, double dRadius, bool bDraw)
        {
            if (p1 == null || p2 == null || vDirection == null || vDepthDirection == null || p1.DistanceTo(p2) < UserMode._dTolerance)
            {
                return null;
            }
            ProcSurfaceObject last = _lProcSurfObj.LastOrDefault();
            if (UserMode.EDesignMode == ModeType.Profil && iType == 1 && sParentName == null && last != null)
            {
                // a section segment after the first: a fold from the end edge of the last one, the segment from the fold's end edge;
                // turning towards the last one's material, the fold starts from its other face, the inner face of the bend (as a pull)
                if (Vector3D.Dot(vDirection, last.DepthDirection) > UserMode._dTolerance)
                {
                    p1 = p1 + last.DepthDirection;
                    p2 = p2 + last.DepthDirection;
                }
                sParentName = addProcSurfObj(ref p1, ref p2, vDirection, last.DepthDirection, dAngle, 0, last.ObjectName, bProfil, dRadius, bDraw);
                vDepthDirection = getProcSurObjByName(sParentName).GetEndDepthDirection();
            }
            // the pull mode leaves its edge where the fold it made from the parent ends (its flange's start): a fold
            // asked there (a new angle typed) is that fold made again from its own edge, with its flange
            foreach (ProcSurfaceObject made in _lProcSurfObj.Where(o => iType == 0 && o.FoldingObject && o.ParentBlockName == sParentName).ToList())
            {
                made.getEndSurfaceFolding(out Point3D e1, out Point3D e2);
                if (SameSegment(new Segment3D(p1, p2), e1, e2, UserMode._dTolerance))
                {
                    bool bSameOrder = p1.DistanceTo(e1) < p1.DistanceTo(e2);
                    p1 = ProcSurfaceObject.Copy(bSameOrder ? made.OrigEdgeP1 : made.OrigEdgeP2);
                    p2 = ProcSurfaceObject.Copy(bSameOrder ? made.OrigEdgeP2 : made.OrigEdgeP1);
                    deleteTree(made.ObjectName);
                }
            }
            ProcSurfaceObject obj = new ProcSurfaceObject(p1, p2, vDirection, vDepthDirection, dAngle, sParentName, dRadius, iType == 0);
            obj.ObjectName = GetUnusedName();
            obj.parentEdgeSelectedP1 = ProcSurfaceObject.Copy(p1);
            obj.parentEdgeSelectedP2 = ProcSurfaceObject.Copy(p2);
            if (bProfil)
            {
                obj.CreationMode = Math.Max(obj.CreationMode, jobProcType.eProfil);
            }
            if (obj.DepthDirection.Length > 1e-9)
            {
                obj.DepthDirection.Length = obj.SheetThickness;
            }
            _lProcSurfObj.Add(obj);
            ProcSurfaceObject parent = obj.GetParent();
            if (parent != null)
            {
                obj.OrientFold();
            }
            obj.CreateContours();
            if (obj.FoldingObject)
            {
                obj.getEndSurfaceFolding(out p1, out p2);
            }
            CurrentBlock = obj.ObjectName;
            if (bDraw)
            {
                AddToRefreshList(obj.ObjectName);
                AddToDrawingList(obj.ObjectName);
            }
            return obj.ObjectName;
        }

        /// <summary>
        /// Adds a plate from a closed 2D contour (outer) with its holes (inner); vNormal gives the thickness side.
        /// </summary>
        public static string addProcSurfObj(ICurve outer, List<ICurve> inner, Vector3D vNormal)
        {
            List<Point3D> lPoints = CurvePoints(outer);
            if (lPoints.Count < 3)
            {
                return null;
            }
            Point3D p1 = lPoints[0];
            Point3D p2 = lPoints[1];
            Vector3D vDepth = ProcSurfaceObject.Unit(vNormal);
            Vector3D vIn = Vector3D.Cross(vDepth, p2 - p1);
            vIn.Normalize();
            double dMax = lPoints.Max(p => Vector3D.Dot(p - p1, vIn));
            double dMin = lPoints.Min(p => Vector3D.Dot(p - p1, vIn));
            if (Math.Abs(dMin) > Math.Abs(dMax))
            {
                vIn = -1 * vIn;
                dMax = -dMin;
            }
            vIn.Length = Math.Max(dMax, UserMode._dTolerance);
            string sName = addProcSurfObj(ref p1, ref p2, vIn, vDepth, 90, 1, null, false, -1, true);
            ProcSurfaceObject obj = getProcSurObjByName(sName);
            if (obj != null)
            {
                obj.ExtContourAdapt = ProcSurfaceObject.MakeContour(lPoints, ContourType.SurfaceContour);
                obj.ExtContourOrig = ProcSurfaceObject.MakeContour(lPoints, ContourType.SurfaceContour);
                foreach (ICurve hole in inner ?? new List<ICurve>())
                {
                    List<Point3D> lHole = CurvePoints(hole);
                    if (lHole.Count > 2)
                    {
                        obj.IntContour.Add(ProcSurfaceObject.MakeContour(lHole, ContourType.Hole));
                    }
                }
            }
            return sName;
        }

        /// <summary>Vertices of a closed curve (arcs sampled), without the closing point.</summary>
        internal static List<Point3D> CurvePoints(ICurve curve)
        {
            List<Point3D> lPoints = new List<Point3D>();
            List<ICurve> lCurves = curve is CompositeCurve cc ? cc.CurveList : new List<ICurve> { curve };
            foreach (ICurve c in lCurves.Where(c => c != null))
            {
                if (c is Line || !(c is Curve))
                {
                    lPoints.Add(ProcSurfaceObject.Copy(c.StartPoint));
                    continue;
                }
                Curve cv = (Curve)c;
                int iSteps = ProcSurfaceObject.BEND_STEPS * (c is Circle ? 4 : 1);
                for (int i = 0; i < iSteps; i++)
                {
                    lPoints.Add(cv.PointAt(cv.Domain.t0 + cv.Domain.Length * i / iSteps));
                }
            }
            if (lPoints.Count > 1 && lPoints[0].DistanceTo(lPoints[lPoints.Count - 1]) < UserMode._dTolerance)
            {
                lPoints.RemoveAt(lPoints.Count - 1);
            }
            return lPoints;
        }

        /// <summary>Sets the Direction of object iIndex to vNewDirection (iType 1) or the fold angle towards it (iType 0); the children follow.</summary>
        public static void updateProcSurfObj(int iIndex, Vector3D vNewDirection, int iType)
        {
            if (iIndex < 0 || iIndex >= _lProcSurfObj.Count || vNewDirection == null)
            {
                return;
            }
            ProcSurfaceObject obj = _lProcSurfObj[iIndex];
            obj.Direction = ProcSurfaceObject.Copy(vNewDirection);
            if (iType == 0 && obj.FoldingObject)
            {
                obj.UpdateAngle();
            }
            if (obj.FoldingObject)
            {
                obj.CreateContours(); // a straight's outline is made by UpdateFamily
            }
            UpdateProcSurfObjAndFamily(iIndex);
        }

        #endregion
    }
}
