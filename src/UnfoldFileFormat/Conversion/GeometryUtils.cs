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
    /// The faces of a 3D part and their conversion into the sheet-metal part model. Handles flat plates and parts made of
    /// plane plates joined by cylindrical folds (or by sharp edges, taken as folds of radius 0): the sheet thickness is
    /// the distance of the parallel faces facing each other, the main face (largest such face) gives the base plate with
    /// its contour and holes, then each cylindrical band met on a converted face gives a fold (inner radius, angle) and
    /// the plane face after it a flange. Faces of other shapes are left out (warning FacesNotConverted).
    /// </summary>
    public partial class GeometryUtils
    {
        #region Types

        /// <summary>A converted face: its index, the object made from it, the depth vector of that object, and its side.</summary>
        private class ConvertedFace
        {
            public int Index;
            public string ObjectName;
            public Vector3D Depth;
            public bool IsReference;
        }

        #endregion

        #region Fields

        /// <summary>Faces of the part.</summary>
        public List<CustomEntity> Entities;

        /// <summary>Errors found.</summary>
        public List<ErrorInfo> Errors = new List<ErrorInfo>();

        /// <summary>Warnings found.</summary>
        public List<WarningInfo> Warnings = new List<WarningInfo>();

        /// <summary>Largest gap closed by the repair of the contours.</summary>
        public double _dDefaultWeld;

        /// <summary>Faces used by the last plate or flange made (DetectObject).</summary>
        public List<int> _objectIndexExtrudedPartList;

        /// <summary>Faces used by the last fold made (DetectObject).</summary>
        public List<int> _objectIndexFoldingPartList;

        private readonly double _dTolerance;
        private readonly ProcessType _eProcessType;
        private readonly bool _bEdit;
        private double _dThickness;
        private readonly HashSet<CustomEntity> _used = new HashSet<CustomEntity>();
        private readonly List<ConvertedFace> _lConverted = new List<ConvertedFace>();
        private readonly List<int> _lStamped = new List<int>();
        private readonly List<int> _lMarkings = new List<int>();

        #endregion

        #region Constructors

        /// <summary>Faces to edit in the import tab (repairs and explosions are written back into blocks).</summary>
        public GeometryUtils(List<CustomEntity> lEntities, double dTolerance) : this(lEntities, dTolerance, ProcessType.Convert)
        {
            _bEdit = true;
        }

        /// <summary>Faces processed for eProcessType, with the display tolerance dTolerance.</summary>
        public GeometryUtils(List<CustomEntity> lEntities, double dTolerance, ProcessType eProcessType)
        {
            Entities = lEntities ?? new List<CustomEntity>();
            _dTolerance = dTolerance;
            _eProcessType = eProcessType;
            _dDefaultWeld = dTolerance;
        }

        #endregion

        #region Properties

        /// <summary>Statistics of the part being converted.</summary>
        public PartStatistics CurrentPartStats { get; set; }

        #endregion

        #region Errors

        /// <summary>Adds an error.</summary>
        public void AddError(ErrorInfo eError)
        {
            if (!Errors.Contains(eError))
            {
                Errors.Add(eError);
            }
        }

        /// <summary>Adds a warning.</summary>
        public void AddWarning(WarningInfo eWarning)
        {
            if (!Warnings.Contains(eWarning))
            {
                Warnings.Add(eWarning);
            }
        }

        #endregion

        #region Thickness and main face

        /// <summary>
        /// Sheet thickness: for each plane face, the distance to the nearest parallel face it overlaps; the distance that
        /// covers the largest area wins (distances larger than the smallest side of box are not taken). iPairs counts the
        /// plane faces at that distance from another, iOdd the others; bCylinders tells whether cylinder faces exist.
        /// </summary>
        public void DetectSheetThickness(ref double dThickness, ref int iPairs, ref int iOdd, ref bool bCylinders, CustomBoundingBox box)
        {
            double dTol = CustomLib3D._dTolerance;
            double dMax = double.MaxValue;
            if (box != null)
            {
                dMax = Math.Min(box._pB.X - box._pA.X, Math.Min(box._pB.Y - box._pA.Y, box._pB.Z - box._pA.Z)) + dTol;
            }
            List<int> lPlanes = Enumerable.Range(0, Entities.Count).Where(i => Entities[i].IsPlanar && Entities[i].ExtEdges != null).ToList();
            Dictionary<int, double> nearest = new Dictionary<int, double>();
            foreach (int i in lPlanes)
            {
                double dBest = dMax;
                foreach (int j in lPlanes)
                {
                    double d = ParallelDistance(i, j);
                    if (d > dTol && d < dBest && Overlap(i, j))
                    {
                        dBest = d;
                    }
                }
                if (dBest < dMax)
                {
                    nearest[i] = dBest;
                }
            }
            List<KeyValuePair<double, double>> votes = new List<KeyValuePair<double, double>>();
            foreach (KeyValuePair<int, double> kv in nearest)
            {
                int k = votes.FindIndex(v => Math.Abs(v.Key - kv.Value) < dTol);
                double dArea = Entities[kv.Key].Area;
                if (k < 0)
                {
                    votes.Add(new KeyValuePair<double, double>(kv.Value, dArea));
                }
                else
                {
                    votes[k] = new KeyValuePair<double, double>(votes[k].Key, votes[k].Value + dArea);
                }
            }
            dThickness = votes.Count == 0 ? 0 : votes.OrderByDescending(v => v.Value).First().Key;
            double dFound = dThickness;
            iPairs = nearest.Count(kv => Math.Abs(kv.Value - dFound) < dTol);
            iOdd = lPlanes.Count - iPairs;
            bCylinders = Entities.Any(e => e.IsCylindrical);
            _dThickness = dThickness;
        }

        /// <summary>
        /// Face the conversion starts from: the main face of the statistics when it is still there, else the largest plane
        /// face that has a face at the sheet thickness opposite it; -1 when none (an error is added).
        /// </summary>
        public int GetFirstSurface(PartStatistics stats)
        {
            if (Entities.Count(e => e.IsVisible) == 0)
            {
                AddError(Warnings.Contains(WarningInfo.PartWithoutAnySelectedSurface) ? ErrorInfo.WarningPartWithoutAnySelectedSurface : ErrorInfo.NoSelection);
                return -1;
            }
            if (_dThickness <= 0)
            {
                double d = 0;
                int iPairs = 0, iOdd = 0;
                bool bCyl = false;
                DetectSheetThickness(ref d, ref iPairs, ref iOdd, ref bCyl, null);
            }
            if (_dThickness <= 0)
            {
                AddError(ErrorInfo.SheetThicknessNotFound);
                return -1;
            }
            if (stats != null && stats._iMainBottomSurface >= 0 && stats._iMainBottomSurface < stats.Entities.Count)
            {
                CustomEntity main = stats.Entities[stats._iMainBottomSurface];
                for (int i = 0; i < Entities.Count; i++)
                {
                    bool bError = false;
                    if (Available(i) && Entities[i].IsPlanar && Entities[i].Covers(main, ref bError, true) && Opposite(i) >= 0)
                    {
                        return i;
                    }
                }
            }
            int iBest = -1;
            for (int i = 0; i < Entities.Count; i++)
            {
                if (Available(i) && Entities[i].IsPlanar && (iBest < 0 || Entities[i].Area > Entities[iBest].Area) && Opposite(i) >= 0)
                {
                    iBest = i;
                }
            }
            if (iBest < 0 && _lConverted.Count == 0)
            {
                AddError(ErrorInfo.SheetThicknessNotFound);
            }
            return iBest;
        }

        #endregion

        #region Conversion

        /// <summary>
        /// Converts face iIndex: the base plate for the first face (ci.IsFirst), else the fold reached from a converted face
        /// (ci.ParentIndex) and the flange after it. Returns the name of the last object made, null when the face cannot be
        /// converted (it is then skipped), "" when the conversion must stop (an error is added).
        /// _objectIndexExtrudedPartList / _objectIndexFoldingPartList get the faces used.
        /// </summary>
        public string DetectObject(int iIndex, CustomIntersection ci, bool bLog, PartStatistics stats)
        {
            _objectIndexExtrudedPartList = new List<int>();
            _objectIndexFoldingPartList = new List<int>();
            if (iIndex < 0 || iIndex >= Entities.Count || ci == null)
            {
                return null;
            }
            string sName = (ci.IsFirst || ci.ParentIndex < 0) ? CreateBasePlate(iIndex, stats ?? CurrentPartStats) : CreateFold(ci);
            if (bLog)
            {
                LogCustomManager.WriteLog("DetectObject(" + iIndex + "): " + (sName ?? "skipped"), true);
            }
            return sName;
        }

        /// <summary>
        /// Next face to convert, reached from the converted faces (reference side only, or both sides with bBothSides):
        /// with bWithRadius a cylinder band sharing a straight edge with a converted face, its axis in the face's plane;
        /// else a plane sheet face meeting a converted face on an edge (a fold without radius). ci.EntityIndex stays -1
        /// when none is found.
        /// </summary>
        public void GetNextFoldingObject(ref CustomIntersection ci, bool bWithRadius, bool bBothSides)
        {
            foreach (ConvertedFace f in _lConverted.Where(c => c.IsReference || bBothSides))
            {
                CustomEntity face = Entities[f.Index];
                for (int j = 0; j < Entities.Count; j++)
                {
                    if (!Available(j))
                    {
                        continue;
                    }
                    CustomEntity e = Entities[j];
                    bool bCandidate = bWithRadius
                        ? e.IsCylindrical && e.Axis != null && Math.Abs(Vector3D.Dot(e.Axis, face.PlanarPlane.AxisZ)) < 1e-3
                        : e.IsPlanar && !CustomLib3D.AreSimilarOrOp(e.PlanarPlane.AxisZ, face.PlanarPlane.AxisZ) && Opposite(j) >= 0;
                    if (bCandidate && SharedLine(face, e) != null)
                    {
                        ci = new CustomIntersection(j, f.Index, f.ObjectName, false, !bWithRadius);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Sheet faces (a plane face with a face at the thickness opposite) left unconverted: stamped shapes or shapes the
        /// conversion does not follow; a warning is added when there are some.
        /// </summary>
        public void DetectStampedElements()
        {
            _lStamped.Clear();
            for (int i = 0; i < Entities.Count; i++)
            {
                if (Available(i) && Entities[i].IsPlanar && Opposite(i) >= 0)
                {
                    _lStamped.Add(i);
                }
            }
            if (_lStamped.Count > 0)
            {
                AddWarning(WarningInfo.FacesNotConverted);
                LogCustomManager.WriteLog("DetectStampedElements(): " + _lStamped.Count + " sheet faces not converted", true);
            }
        }

        /// <summary>
        /// Markings: unconverted plane faces parallel to a converted face, less than the thickness away from it and inside
        /// its contour (engraved or embossed marks). They are counted as used.
        /// </summary>
        public void DetectMarking()
        {
            _lMarkings.Clear();
            double dTol = CustomLib3D._dTolerance;
            for (int i = 0; i < Entities.Count; i++)
            {
                if (!Available(i) || !Entities[i].IsPlanar || _lStamped.Contains(i))
                {
                    continue;
                }
                foreach (ConvertedFace f in _lConverted)
                {
                    double d = ParallelDistance(f.Index, i);
                    bool bError = false;
                    if (d >= 0 && d < _dThickness - dTol && Entities[f.Index].Covers(Projected(Entities[i], Entities[f.Index].PlanarPlane), ref bError, true))
                    {
                        _lMarkings.Add(i);
                        _used.Add(Entities[i]);
                        break;
                    }
                }
            }
            if (_lMarkings.Count > 0)
            {
                LogCustomManager.WriteLog("DetectMarking(): " + _lMarkings.Count + " marking faces", true);
            }
        }

        /// <summary>Base plate from plane face i and the face opposite it; it takes the protective film choice of the statistics.</summary>
        private string CreateBasePlate(int i, PartStatistics stats)
        {
            CustomEntity face = Entities[i];
            if (!face.IsPlanar || !Available(i))
            {
                return null;
            }
            if (_dThickness <= 0 && GetFirstSurface(null) < 0)
            {
                return "";
            }
            int o = Opposite(i);
            if (o < 0)
            {
                return null;
            }
            SettingsManager._settings.Ep = _dThickness;
            Vector3D vDepth = DepthTowards(face, Entities[o]);
            List<ICurve> lHoles = face.IntLCCEdges.Select(c => (ICurve)(c.Clone() as CompositeCurve)).ToList();
            string sName = ProcSurfaceObjectList.addProcSurfObj(face.ExtEdges.Clone() as CompositeCurve, lHoles, vDepth);
            if (sName == null)
            {
                AddError(ErrorInfo.ObjectCreationFailed);
                return "";
            }
            ProcSurfaceObject plate = ProcSurfaceObjectList.getProcSurObjByName(sName);
            if (plate != null && stats != null && stats._iProtectiveFilmOnMainBottomSurface > -1)
            {
                // the plate is drawn on the main face: film there is the design's side 0 (the face opposite the depth)
                plate.ProtectiveFilm = stats._iProtectiveFilmOnMainBottomSurface == 1 ? 0 : 1;
            }
            vDepth.Length = _dThickness;
            UsePlate(i, o, sName, vDepth, true);
            return sName;
        }

        /// <summary>Fold reached from a converted face (cylinder band, or sharp edge), then the flange after it.</summary>
        private string CreateFold(CustomIntersection ci)
        {
            ConvertedFace parent = _lConverted.FirstOrDefault(c => c.Index == ci.ParentIndex);
            int iC = ci.EntityIndex;
            if (parent == null || !Available(iC))
            {
                return null;
            }
            CustomEntity p = Entities[parent.Index], c = Entities[iC];
            Line l = SharedLine(p, c);
            if (l == null)
            {
                return null;
            }
            double dT = _dThickness, dTol = CustomLib3D._dTolerance;
            Vector3D vDepthUnit = Unit(parent.Depth);
            Vector3D vMaterial = parent.IsReference ? vDepthUnit : -1 * vDepthUnit;
            Vector3D vToRef = parent.IsReference ? new Vector3D(0, 0, 0) : -1 * parent.Depth;
            Point3D p1 = l.StartPoint + vToRef, p2 = l.EndPoint + vToRef;
            Vector3D vEdge = Unit(new Vector3D(l.StartPoint, l.EndPoint));
            Point3D pMid = new Segment3D(l.StartPoint, l.EndPoint).MidPoint;
            Vector3D t0 = Unit(Vector3D.Cross(vEdge, p.PlanarPlane.AxisZ));
            Point3D pFar = CustomLib2D.SamplePoints(p.ExtEdges).OrderByDescending(q => (new Vector3D(pMid, q) - Vector3D.Dot(new Vector3D(pMid, q), vEdge) * vEdge).Length).First();
            if (Vector3D.Dot(t0, new Vector3D(pFar, pMid)) < 0)
            {
                t0.Negate();
            }
            double dRadius, dAngle;
            Vector3D vAfter;
            List<int> lFoldFaces = new List<int>();
            int iNextSearch;
            if (!ci.WithoutRadius)
            {
                if (!c.IsCylindrical || c.Axis == null || c.Center == null)
                {
                    return null;
                }
                Vector3D vAxis = Unit(c.Axis);
                Vector3D vToAxis = new Vector3D(pMid, c.Center);
                vToAxis = vToAxis - Vector3D.Dot(vToAxis, vAxis) * vAxis;
                bool bOuter = Vector3D.Dot(vToAxis, vMaterial) > 0;
                dRadius = bOuter ? c.Radius - dT : c.Radius;
                if (dRadius < -dTol || vToAxis.Length < dTol)
                {
                    return null;
                }
                dRadius = Math.Max(0, dRadius);
                Vector3D vBend = Unit(vToAxis);
                dAngle = BandAngle(c, l, vToAxis);
                vAfter = Unit(Math.Cos(dAngle) * t0 + Math.Sin(dAngle) * vBend);
                lFoldFaces.Add(iC);
                int iPair = CoaxialPair(iC, dT);
                if (iPair >= 0)
                {
                    lFoldFaces.Add(iPair);
                }
                lFoldFaces.AddRange(SideFaces(lFoldFaces, vAxis, true));
                iNextSearch = -1;
            }
            else
            {
                if (!c.IsPlanar)
                {
                    return null;
                }
                Vector3D vIn = Unit(Vector3D.Cross(vEdge, c.PlanarPlane.AxisZ));
                Point3D pFarC = CustomLib2D.SamplePoints(c.ExtEdges).OrderByDescending(q => Math.Abs(Vector3D.Dot(new Vector3D(pMid, q), vIn))).First();
                if (Vector3D.Dot(vIn, new Vector3D(pMid, pFarC)) < 0)
                {
                    vIn.Negate();
                }
                dRadius = 0;
                dAngle = CustomLib3D.AngleBetween(t0, vIn);
                vAfter = vIn;
                iNextSearch = iC;
                if (Vector3D.Dot(vIn, vMaterial) > 0 && dAngle < Math.PI - 1e-3)
                {
                    // reference face outside the sharp fold: its bend of radius T starts before the edge
                    Vector3D vBack = -dT * Math.Tan(dAngle / 2) * t0;
                    p1 = p1 + vBack;
                    p2 = p2 + vBack;
                }
                if (Vector3D.Dot(vIn, vDepthUnit) > 0 && dAngle < Math.PI - 1e-3)
                {
                    // reference face outside: its contour ends where that bend starts (p1), not at the sharp corner
                    ProcSurfaceObject parentObj = ProcSurfaceObjectList.getProcSurObjByName(parent.ObjectName);
                    double dOver = dT * Math.Tan(dAngle / 2) + dTol;
                    parentObj.SetExtPoints(parentObj.GetExtPoints().Select(q => { double s = Vector3D.Dot(new Vector3D(p1, q), t0); return s > 0 && s < dOver ? q - s * t0 : q; }).ToList());
                    ProcSurfaceObjectList.SaveExtContourOrig(parent.ObjectName);
                    parentObj.UpdateChamferInformations();
                }
            }
            if (dAngle < 1e-3)
            {
                return null;
            }
            if (Vector3D.Dot(vAfter, vDepthUnit) > dTol)
            {
                // turning towards the material, the fold starts from the reference face's other face, the inner face of the bend (as a pull)
                p1 = p1 + parent.Depth;
                p2 = p2 + parent.Depth;
            }
            string sFold = ProcSurfaceObjectList.addProcSurfObj(ref p1, ref p2, vAfter, parent.Depth, dAngle * 180.0 / Math.PI, 0, parent.ObjectName, false, dRadius, true);
            if (sFold == null)
            {
                AddError(ErrorInfo.ObjectCreationFailed);
                return "";
            }
            foreach (int k in lFoldFaces)
            {
                _used.Add(Entities[k]);
            }
            _objectIndexFoldingPartList.AddRange(lFoldFaces);
            int iNext = iNextSearch >= 0 ? iNextSearch : NextFlangeFace(lFoldFaces, parent.Index);
            if (iNext < 0)
            {
                return sFold;
            }
            string sFlange = CreateFlange(sFold, iNext, p1, p2, vAfter);
            return sFlange ?? sFold;
        }

        /// <summary>Flange after fold sFold: plane face iFace (or its opposite) from the fold's end edge p1-p2 along vDir.</summary>
        private string CreateFlange(string sFold, int iFace, Point3D p1, Point3D p2, Vector3D vDir)
        {
            ProcSurfaceObject fold = ProcSurfaceObjectList.getProcSurObjByName(sFold);
            int iOpp = Opposite(iFace);
            if (fold == null || iOpp < 0)
            {
                return null;
            }
            Vector3D vDepth = fold.GetEndDepthDirection();
            vDepth.Length = _dThickness;
            double dFace = Math.Abs(Entities[iFace].PlanarPlane.DistanceTo(p1));
            double dOpp = Math.Abs(Entities[iOpp].PlanarPlane.DistanceTo(p1));
            int iRef = dFace <= dOpp ? iFace : iOpp, iOther = iRef == iFace ? iOpp : iFace;
            CustomEntity refFace = Entities[iRef];
            List<Point3D> lPoints = CustomLib2D.SamplePoints(refFace.ExtEdges);
            double dWidth = lPoints.Max(q => Vector3D.Dot(new Vector3D(p1, q), vDir));
            if (dWidth <= CustomLib3D._dTolerance)
            {
                return null;
            }
            Point3D q1 = p1.Clone() as Point3D, q2 = p2.Clone() as Point3D;
            string sFlange = ProcSurfaceObjectList.addProcSurfObj(ref q1, ref q2, dWidth * vDir, vDepth, 90, 1, sFold, false, -1, true);
            if (sFlange == null)
            {
                AddError(ErrorInfo.ObjectCreationFailed);
                return "";
            }
            ProcSurfaceObject flange = ProcSurfaceObjectList.getProcSurObjByName(sFlange);
            double dEdgeTol = Math.Max(CustomLib3D._dTolerance, 0.05 * _dThickness);
            if (flange != null && Math.Min(dFace, dOpp) < dEdgeTol && OnContour(refFace, p1, dEdgeTol) && OnContour(refFace, p2, dEdgeTol))
            {
                List<Point3D> lContour = ProcSurfaceObjectList.CurvePoints(refFace.ExtEdges);
                flange.ExtContourAdapt = ProcSurfaceObject.MakeContour(lContour, ContourType.SurfaceContour);
                flange.ExtContourOrig = ProcSurfaceObject.MakeContour(lContour, ContourType.SurfaceContour);
                foreach (CompositeCurve hole in refFace.IntLCCEdges)
                {
                    flange.IntContour.Add(ProcSurfaceObject.MakeContour(ProcSurfaceObjectList.CurvePoints(hole), ContourType.Hole));
                }
            }
            UsePlate(iRef, iOther, sFlange, vDepth, true);
            return sFlange;
        }

        #endregion

        #region Face queries

        /// <summary>True when face i is neither used by the conversion nor hidden.</summary>
        private bool Available(int i)
        {
            return i >= 0 && i < Entities.Count && !_used.Contains(Entities[i]) && Entities[i].IsVisible && Entities[i].ExtEdges != null;
        }

        /// <summary>Distance between two parallel plane faces, -1 when not both plane and parallel.</summary>
        private double ParallelDistance(int i, int j)
        {
            CustomEntity a = Entities[i], b = Entities[j];
            if (i == j || !a.IsPlanar || !b.IsPlanar || !CustomLib3D.AreSimilarOrOp(a.PlanarPlane.AxisZ, b.PlanarPlane.AxisZ))
            {
                return -1;
            }
            return Math.Abs(a.PlanarPlane.DistanceTo(b.PlanarPlane.Origin));
        }

        /// <summary>True when the two parallel faces overlap seen along their normal.</summary>
        private bool Overlap(int i, int j)
        {
            CustomEntity a = Entities[i], b = Entities[j];
            List<Point3D> la = CustomLib2D.SamplePoints(a.ExtEdges), lb = CustomLib2D.SamplePoints(b.ExtEdges);
            Point3D ca = Centre(la), cb = Centre(lb);
            return lb.Concat(new[] { cb }).Any(q => CustomLib2D.IsInside(la, q, a.PlanarPlane)) ||
                   la.Concat(new[] { ca }).Any(q => CustomLib2D.IsInside(lb, q, b.PlanarPlane));
        }

        /// <summary>Available plane face facing face i across the sheet, -1 when none.</summary>
        private int Opposite(int i)
        {
            double dTol = CustomLib3D._dTolerance;
            for (int j = 0; j < Entities.Count; j++)
            {
                if (Available(j) && Math.Abs(ParallelDistance(i, j) - _dThickness) < dTol && Overlap(i, j))
                {
                    return j;
                }
            }
            return -1;
        }

        /// <summary>Unit vector from face a to the parallel face b.</summary>
        private static Vector3D DepthTowards(CustomEntity a, CustomEntity b)
        {
            Vector3D n = Unit(a.PlanarPlane.AxisZ);
            return Vector3D.Dot(new Vector3D(a.PlanarPlane.Origin, b.PlanarPlane.Origin), n) < 0 ? -1 * n : n;
        }

        /// <summary>Marks a plate's faces (and its side faces) used and adds them to the converted faces.</summary>
        private void UsePlate(int iRef, int iOther, string sName, Vector3D vDepth, bool bRefIsFirst)
        {
            List<int> l = new List<int> { iRef, iOther };
            l.AddRange(SideFaces(l, Unit(Entities[iRef].PlanarPlane.AxisZ), false));
            foreach (int k in l)
            {
                _used.Add(Entities[k]);
            }
            _objectIndexExtrudedPartList.AddRange(l);
            _lConverted.Add(new ConvertedFace { Index = iRef, ObjectName = sName, Depth = vDepth.Clone() as Vector3D, IsReference = bRefIsFirst });
            _lConverted.Add(new ConvertedFace { Index = iOther, ObjectName = sName, Depth = vDepth.Clone() as Vector3D, IsReference = !bRefIsFirst });
        }

        /// <summary>
        /// Available faces closing the faces l on their sides: plane faces perpendicular to vNormal (plates) or whose normal
        /// is vNormal (folds, bAxial), touching at least two of the faces of l; for plates also the hole walls (cylinders
        /// whose axis is vNormal touching one of them).
        /// </summary>
        private List<int> SideFaces(List<int> l, Vector3D vNormal, bool bAxial)
        {
            List<int> res = new List<int>();
            for (int k = 0; k < Entities.Count; k++)
            {
                if (!Available(k) || l.Contains(k))
                {
                    continue;
                }
                CustomEntity e = Entities[k];
                int iTouching = l.Count(i => CustomLib3D.AreJoined(Entities[i], e, out List<Point3D> lp, out ICurve c1, out ICurve c2));
                bool bPlaneSide = e.IsPlanar && (bAxial ? CustomLib3D.AreSimilarOrOp(e.PlanarPlane.AxisZ, vNormal)
                                                        : Math.Abs(Vector3D.Dot(e.PlanarPlane.AxisZ, vNormal)) < 1e-3);
                bool bHoleWall = !bAxial && e.IsCylindrical && e.Axis != null && CustomLib3D.AreSimilarOrOp(e.Axis, vNormal);
                if ((bPlaneSide && iTouching >= 2) || (bHoleWall && iTouching >= 1))
                {
                    res.Add(k);
                }
            }
            return res;
        }

        /// <summary>Common straight piece of the contours of two faces, or null.</summary>
        private static Line SharedLine(CustomEntity a, CustomEntity b)
        {
            foreach (Line la in a.ExtEdges.CurveList.OfType<Line>())
            {
                foreach (Line lb in b.ExtEdges.CurveList.OfType<Line>())
                {
                    Line l = CommonLine(la, lb, CustomLib3D._dTolerance);
                    if (l != null)
                    {
                        return l;
                    }
                }
            }
            return null;
        }

        /// <summary>Overlap of two collinear lines, or null.</summary>
        internal static Line CommonLine(Line a, Line b, double dTol)
        {
            Vector3D u = new Vector3D(a.StartPoint, a.EndPoint);
            double dLength = u.Length;
            if (dLength < dTol)
            {
                return null;
            }
            u.Normalize();
            Func<Point3D, double> along = q => Vector3D.Dot(new Vector3D(a.StartPoint, q), u);
            Func<Point3D, double> off = q => (new Vector3D(a.StartPoint, q) - along(q) * u).Length;
            if (off(b.StartPoint) > dTol || off(b.EndPoint) > dTol)
            {
                return null;
            }
            double t0 = Math.Max(0, Math.Min(along(b.StartPoint), along(b.EndPoint)));
            double t1 = Math.Min(dLength, Math.Max(along(b.StartPoint), along(b.EndPoint)));
            return t1 - t0 > dTol ? new Line(a.StartPoint + t0 * u, a.StartPoint + t1 * u) : null;
        }

        /// <summary>Angle of a cylinder band: its largest boundary arc, else the angle between its two straight edges seen from the axis.</summary>
        private static double BandAngle(CustomEntity c, Line lStart, Vector3D vToAxis)
        {
            double dArc = c.ExtEdges.CurveList.OfType<Arc>().Select(a => Math.Abs(a.Domain.Length)).DefaultIfEmpty(0).Max();
            if (dArc > 1e-6)
            {
                return dArc;
            }
            Point3D pAxis = new Segment3D(lStart.StartPoint, lStart.EndPoint).MidPoint + vToAxis;
            Vector3D vAxis = Unit(c.Axis);
            Vector3D r0 = -1 * vToAxis;
            double dBest = 0;
            foreach (Line l in c.ExtEdges.CurveList.OfType<Line>())
            {
                Vector3D r = new Vector3D(pAxis, new Segment3D(l.StartPoint, l.EndPoint).MidPoint);
                r = r - Vector3D.Dot(r, vAxis) * vAxis;
                dBest = Math.Max(dBest, CustomLib3D.AngleBetween(r0, r));
            }
            return dBest;
        }

        /// <summary>Available cylinder on the same axis as cylinder i whose radius differs by the thickness, -1 when none.</summary>
        private int CoaxialPair(int i, double dThickness)
        {
            CustomEntity c = Entities[i];
            double dTol = CustomLib3D._dTolerance;
            for (int j = 0; j < Entities.Count; j++)
            {
                CustomEntity e = Entities[j];
                if (j == i || !Available(j) || !e.IsCylindrical || e.Axis == null || e.Center == null || !CustomLib3D.AreSimilarOrOp(e.Axis, c.Axis))
                {
                    continue;
                }
                Vector3D v = new Vector3D(c.Center, e.Center);
                double dOff = (v - Vector3D.Dot(v, Unit(c.Axis)) * Unit(c.Axis)).Length;
                if (dOff < dTol && Math.Abs(Math.Abs(e.Radius - c.Radius) - dThickness) < dTol)
                {
                    return j;
                }
            }
            return -1;
        }

        /// <summary>Available plane sheet face touching one of the fold faces on a straight edge, other than the parent plate's faces.</summary>
        private int NextFlangeFace(List<int> lFoldFaces, int iParent)
        {
            foreach (int f in lFoldFaces.Where(k => Entities[k].IsCylindrical))
            {
                for (int j = 0; j < Entities.Count; j++)
                {
                    if (j != iParent && Available(j) && Entities[j].IsPlanar && SharedLine(Entities[f], Entities[j]) != null && Opposite(j) >= 0)
                    {
                        return j;
                    }
                }
            }
            return -1;
        }

        /// <summary>True when p is on the contour of the face within dTol.</summary>
        private static bool OnContour(CustomEntity e, Point3D p, double dTol)
        {
            return e.ExtEdges.CurveList.OfType<Line>().Any(l =>
            {
                Segment3D s = new Segment3D(l.StartPoint, l.EndPoint);
                return p.DistanceTo(p.ProjectTo(s)) < dTol;
            }) || CustomLib2D.SamplePoints(e.ExtEdges).Any(q => q.DistanceTo(p) < dTol);
        }

        /// <summary>Copy of a plane face moved onto a parallel plane.</summary>
        private static CustomEntity Projected(CustomEntity e, Plane plane)
        {
            CustomEntity c = new CustomEntity(e);
            Vector3D n = Unit(plane.AxisZ);
            double d = Vector3D.Dot(new Vector3D(plane.Origin, e.PlanarPlane.Origin), n);
            c.TransformBy(new Translation(-d * n));
            return c;
        }

        private static Point3D Centre(List<Point3D> l)
        {
            return new Point3D(l.Average(q => q.X), l.Average(q => q.Y), l.Average(q => q.Z));
        }

        private static Vector3D Unit(Vector3D v)
        {
            Vector3D u = new Vector3D(v.X, v.Y, v.Z);
            u.Normalize();
            return u;
        }

        #endregion
    }
}
