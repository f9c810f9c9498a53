using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public partial class GeometryUtils
    {
        #region Fields

        /// <summary>Contours whose gaps were closed by the repair.</summary>
        public int _iContourCorrected;

        /// <summary>Cone faces joined (the faces read are planes and cylinders only, so none).</summary>
        public int _iJoinConicalSurf;

        /// <summary>Cylinder faces joined.</summary>
        public int _iJoinCylindricalSurf;

        /// <summary>Plane faces joined.</summary>
        public int _iJoinPlanarSurf;

        /// <summary>Missing sheet faces rebuilt by offsetting the face opposite.</summary>
        public int _iReplacedSurfByOffset;

        private List<Block> _lNewBlocks;

        #endregion

        #region Properties

        /// <summary>Blocks made by the last edit (explosion or repair).</summary>
        public IEnumerable<Block> _lBlocks
        {
            get { return _lNewBlocks; }
        }

        /// <summary>Block replacing the selected block after an edit: it places the blocks made.</summary>
        public Block _mainBlock { get; private set; }

        /// <summary>The selected block the edit replaces.</summary>
        public string _sSelectedBlockName { get; private set; }

        #endregion

        #region Repair

        /// <summary>
        /// Repairs the faces: contours with gaps up to dWeld are chained again, faces without contour dropped, then the
        /// touching faces of one surface are joined (JoinSurfaces).
        /// </summary>
        public void AdvancedAutoRepair(double dWeld)
        {
            // Faces with no exterior contour, or neither plane nor cylinder, are dropped before
            // the gap test reads ExtEdges; each one dropped counts as a corrected contour.
            int iBefore = Entities.Count;
            Entities.RemoveAll(e => e.ExtEdges == null || (!e.IsPlanar && !e.IsCylindrical));
            _iContourCorrected += iBefore - Entities.Count;
            foreach (CustomEntity e in Entities)
            {
                // A face is repaired once, and counted once, however many of its contours have
                // gaps.
                if (HasGap(e.ExtEdges, dWeld) || e.IntLCCEdges.Any(c => HasGap(c, dWeld)))
                {
                    e.CheckAndRepairContours(false);
                    _iContourCorrected++;
                }
            }
            // Joining runs after the repair so that it compares the chained contours.
            JoinSurfaces();
        }

        /// <summary>
        /// Joins the faces of one surface split in pieces: coplanar plane faces sharing an edge, and cylinder faces of one
        /// axis and radius sharing a straight edge. With the edit constructor the result replaces the selected block.
        /// </summary>
        public void JoinSurfaces()
        {
            // After each join the scan restarts from the first pair, because Entities changed; the
            // loop ends after a full pass with no join.
            bool bJoined = true;
            while (bJoined)
            {
                bJoined = false;
                for (int i = 0; i < Entities.Count && !bJoined; i++)
                {
                    for (int j = i + 1; j < Entities.Count && !bJoined; j++)
                    {
                        CustomEntity joined = TryJoin(Entities[i], Entities[j]);
                        if (joined != null)
                        {
                            // TryJoin only joins a plane with a plane or a cylinder with a
                            // cylinder, so the kind of face i gives the kind of the join.
                            if (Entities[i].IsPlanar)
                            {
                                _iJoinPlanarSurf++;
                            }
                            else
                            {
                                _iJoinCylindricalSurf++;
                            }
                            // j is always above i, so removing j leaves index i on the joined
                            // face.
                            Entities[i] = joined;
                            Entities.RemoveAt(j);
                            bJoined = true;
                        }
                    }
                }
            }
            // Only the edit mode replaces the selected block.
            if (_bEdit)
            {
                StoreInOneBlock();
            }
        }

        /// <summary>
        /// Sheet faces missing on one side (a wide plane face with no face at the thickness opposite) are rebuilt by
        /// offsetting the face into the material.
        /// </summary>
        public void Repair3DModellingWithoutFoldAndChamfer()
        {
            if (_dThickness <= 0)
            {
                double d = 0;
                int iPairs = 0, iOdd = 0;
                bool bCyl = false;
                // The counts it fills are not used here; only _dThickness is read again below.
                DetectSheetThickness(ref d, ref iPairs, ref iOdd, ref bCyl, null);
            }
            if (_dThickness <= 0)
            {
                return;
            }
            // The count is taken first, so the copies added in the loop are not tested themselves.
            int iCount = Entities.Count;
            for (int i = 0; i < iCount; i++)
            {
                CustomEntity e = Entities[i];
                if (!e.IsPlanar || Opposite(i) >= 0)
                {
                    continue;
                }
                double dPerimeter = e.ExtEdges.CurveList.Sum(c => c.Length());
                // 2·Area/perimeter is about the width of a long face: a 100 × 2 face gives 400/204
                // ≈ 1.96 and is skipped for a thickness of 3 (a sheet edge); 100 × 50 gives
                // 10000/300 ≈ 33 and is copied. The zero test keeps the division defined.
                if (dPerimeter <= 0 || 2 * e.Area / dPerimeter < _dThickness)
                {
                    continue;
                }
                CustomEntity copy = new CustomEntity(e);
                copy.Offset(-_dThickness);
                // The copy lies on the other side of the material, so its normals are turned the
                // other way.
                copy.InvertNormals();
                Entities.Add(copy);
                _iReplacedSurfByOffset++;
            }
            if (_bEdit && _iReplacedSurfByOffset > 0)
            {
                StoreInOneBlock();
            }
        }

        /// <summary>Hides the walls of the holes of the plane faces (cylinders on the face's normal touching it): the holes come from the face contours.</summary>
        public void DisableHoleSurfacesFromMainSurfaces(PartStatistics stats)
        {
            foreach (CustomEntity plane in Entities.Where(e => e.IsPlanar && e.IntLCCEdges.Count > 0).ToList())
            {
                foreach (CustomEntity c in Entities.Where(e => e.IsCylindrical && e.IsVisible && e.Axis != null))
                {
                    // A cylinder on the plane's normal that meets the plane along a curved edge is
                    // a hole wall; one meeting it along a straight line is left visible.
                    if (CustomLib3D.AreSimilarOrOp(c.Axis, plane.PlanarPlane.AxisZ) &&
                        CustomLib3D.AreJoined(plane, c, out List<Point3D> lPoints, out ICurve c1, out ICurve c2) && !(c1 is Line))
                    {
                        // Hidden rather than removed, so the indexes into Entities stay valid.
                        c.IsVisible = false;
                    }
                }
            }
        }

        #endregion

        #region Explosion into blocks

        /// <summary>Takes the selected block as the block the edit replaces (_sSelectedBlockName, an empty _mainBlock).</summary>
        public void UpdateMainBlock()
        {
            devDept.Eyeshot.Environment.SelectedItem si = ObjectSelection.GetLastSelectedItems().FirstOrDefault();
            // A selected block reference gives its own block; a selected item inside a reference
            // gives its first parent's block; with nothing selected the name is null.
            _sSelectedBlockName = si?.Item is BlockReference br ? br.BlockName : (si != null && si.Parents.Count > 0 ? si.Parents.First().BlockName : null);
            // With no selection the block only gets a default name; _sSelectedBlockName stays
            // null, which StoreInOneBlock tests.
            _mainBlock = new Block(_sSelectedBlockName ?? "Solid#1");
            _lNewBlocks = new List<Block>();
        }

        /// <summary>
        /// Puts the next body of the faces (faces connected by their edges; one face with eTriangles) in a block of its own,
        /// placed by _mainBlock; lIndexes gets the faces done. Returns the number of faces put; bCancel is set when none is left.
        /// </summary>
        public int ExplodeSelectionInObjects(EntityLevelType eLevel, ref bool bCancel, ref List<int> lIndexes)
        {
            // Only the first call creates the main block, so the following calls add their blocks
            // to the same one.
            if (_mainBlock == null)
            {
                UpdateMainBlock();
            }
            // A ref parameter cannot be used inside a lambda, so the list is read through a local.
            List<int> done = lIndexes;
            // The first face not yet placed, or -1 once every face is done.
            int iStart = Enumerable.Range(0, Entities.Count).Where(i => !done.Contains(i)).DefaultIfEmpty(-1).First();
            if (iStart < 0)
            {
                bCancel = true;
                return 0;
            }
            List<int> lBody = new List<int> { iStart };
            // lBody grows while it is walked, so this adds every face reachable through shared
            // edges. At any level other than Block the body is the start face alone.
            for (int k = 0; k < lBody.Count && eLevel == EntityLevelType.Block; k++)
            {
                for (int j = 0; j < Entities.Count; j++)
                {
                    if (!lBody.Contains(j) && !done.Contains(j) &&
                        CustomLib3D.AreJoined(Entities[lBody[k]], Entities[j], out List<Point3D> lPoints, out ICurve c1, out ICurve c2))
                    {
                        lBody.Add(j);
                    }
                }
            }
            AddBlock(lBody);
            lIndexes.AddRange(lBody);
            return lBody.Count;
        }

        /// <summary>Puts each face in a block of its own, placed by _mainBlock.</summary>
        public void ExplodeSelectionInSurfaces()
        {
            UpdateMainBlock();
            for (int i = 0; i < Entities.Count; i++)
            {
                // With a single face the list covers all of Entities, so AddBlock puts that face
                // into _mainBlock itself.
                AddBlock(new List<int> { i });
            }
        }

        #endregion

        #region Blocks (static)

        /// <summary>Colours each part block (a block holding geometry) with its own colour, or all light cyan; welding layer left as is.</summary>
        public static void SetBlockColorization(Model viewport, bool bColorization)
        {
            if (viewport == null)
            {
                return;
            }
            CustomColor colors = new CustomColor();
            foreach (Block b in viewport.Blocks.Where(b => b != viewport.RootBlock))
            {
                // Blocks holding only references, or only welding beads, are skipped; beads keep
                // their own colour.
                List<Entity> lGeometry = b.Entities.Where(e => !(e is BlockReference) && e.LayerName != ViewportManager._sWeldingLayerName).ToList();
                if (lGeometry.Count == 0)
                {
                    continue;
                }
                Color color = bColorization ? colors.GetUnsedColor() : Color.LightCyan;
                foreach (Entity e in lGeometry)
                {
                    e.Color = color;
                    e.ColorMethod = colorMethodType.byEntity;
                }
            }
            viewport.Invalidate();
        }

        /// <summary>Renames block sOld to sNew and its references in all blocks.</summary>
        public static void ChangeBlockName(string sOld, string sNew, ref BlockKeyedCollection blocks)
        {
            Rename(sOld, sNew, blocks);
        }

        /// <summary>Renames block sOld to sNew and its references in all blocks.</summary>
        public static void ChangeBlockName(string sOld, string sNew, ref List<Block> blocks)
        {
            Rename(sOld, sNew, blocks);
        }

        /// <summary>
        /// First index from iBase giving a name not in blocks: (sPrefix + sName) for 0, (sPrefix + sName + sSeparator + index)
        /// otherwise.
        /// </summary>
        public static void GetUnusedBlockName(string sPrefix, string sName, ref int iBase, BlockKeyedCollection blocks, string sSeparator)
        {
            string sBase = (sPrefix ?? "") + sName;
            // Index 0 is the bare name. For example, with "Part", "_", iBase 1, and Part_1 and
            // Part_2 taken, iBase ends at 3. iBase is both the start and the result.
            while (blocks.Contains(iBase == 0 ? sBase : sBase + sSeparator + iBase))
            {
                iBase++;
            }
        }

        #endregion

        #region Contours

        /// <summary>
        /// Contours of a face for the part model: the exterior contour starting on its edge nearest pStart-pEnd (both moved
        /// onto that edge's vertices), and the holes.
        /// </summary>
        public static void CreateCustomContours(ref Point3D pStart, ref Point3D pEnd, CustomICurve outEdge, List<CustomICurve> lIntEdges,
            ref CustomContour extContour, ref List<CustomContour> lIntContours)
        {
            lIntContours = new List<CustomContour>();
            foreach (CustomICurve c in lIntEdges ?? new List<CustomICurve>())
            {
                List<Point3D> lHole = ProcSurfaceObjectList.CurvePoints(c.Curve);
                // Holes with fewer than 3 points make no contour.
                if (lHole.Count > 2)
                {
                    lIntContours.Add(ProcSurfaceObject.MakeContour(lHole, ContourType.Hole));
                }
            }
            List<Point3D> lPoints = outEdge?.Curve == null ? new List<Point3D>() : ProcSurfaceObjectList.CurvePoints(outEdge.Curve);
            // Without a usable exterior, pStart and pEnd are left unchanged.
            if (lPoints.Count < 3)
            {
                extContour = null;
                return;
            }
            Point3D ps = pStart, pe = pEnd;
            int n = lPoints.Count;
            int iBest = 0;
            double dBest = double.MaxValue;
            for (int i = 0; i < n; i++)
            {
                // Each edge i→i+1 is scored in both directions by the distances to pStart and
                // pEnd.
                double d = lPoints[i].DistanceTo(ps) + lPoints[(i + 1) % n].DistanceTo(pe);
                double dRev = lPoints[(i + 1) % n].DistanceTo(ps) + lPoints[i].DistanceTo(pe);
                // The strict comparison keeps the first edge on a tie.
                if (Math.Min(d, dRev) < dBest)
                {
                    dBest = Math.Min(d, dRev);
                    // The edge index is stored plus one and signed by direction, so that edge 0
                    // reversed (-1) differs from edge 0 forward (1).
                    iBest = dRev < d ? -(i + 1) : i + 1;
                }
            }
            int iFirst = Math.Abs(iBest) - 1;
            // The list is rotated so that the chosen edge starts at index 0; its orientation is
            // kept.
            List<Point3D> lRotated = Enumerable.Range(0, n).Select(k => lPoints[(iFirst + k) % n]).ToList();
            // For a reversed edge the start is the edge's second point. The clones keep the
            // callers' points apart from the contour's.
            pStart = lRotated[iBest > 0 ? 0 : 1].Clone() as Point3D;
            pEnd = lRotated[iBest > 0 ? 1 : 0].Clone() as Point3D;
            extContour = ProcSurfaceObject.MakeContour(lRotated, ContourType.SurfaceContour);
        }

        /// <summary>
        /// Exterior contour of a plate from its face (the other face when the first has no contour), turned clockwise
        /// around vExtrusion when bOrient (as the create mode makes a plate: the notch mode cuts along edge x depth), starting
        /// on the edge pOrig-pDest. The face's holes are the plate's own typed contours (ProcSurfaceObject.GetSurfaceWithHoles2),
        /// which the radius edit adds back itself: lIntContours is empty.
        /// </summary>
        public void GetContoursExtrudedPart(CustomEntity bottom, CustomEntity top, Vector3D vExtrusion, ref Point3D pOrig, ref Point3D pDest,
            CustomIntersection ci, ref CustomContour extContour, ref List<CustomContour> lIntContours, bool bOrient)
        {
            CustomEntity face = bottom?.ExtEdges != null ? bottom : top;
            if (face?.ExtEdges == null)
            {
                extContour = null;
                lIntContours = new List<CustomContour>();
                return;
            }
            // The face's contour is cloned so that Reverse leaves the face unchanged.
            CompositeCurve ext = face.ExtEdges.Clone() as CompositeCurve;
            // A zero or null extrusion vector skips the orientation.
            if (bOrient && vExtrusion != null && !vExtrusion.IsZero && MathUtils.IsOrientedCounterClockWise(ext, new Plane(ext.StartPoint, vExtrusion)))
            {
                ext.Reverse();
            }
            // With null holes, lIntContours comes back empty.
            CreateCustomContours(ref pOrig, ref pDest, new CustomICurve(ext), null, ref extContour, ref lIntContours);
        }

        #endregion

        #region Private

        private static bool HasGap(CompositeCurve cc, double dWeld)
        {
            if (cc == null || cc.CurveList.Count == 0)
            {
                return false;
            }
            List<ICurve> l = cc.CurveList;
            for (int i = 0; i < l.Count; i++)
            {
                // The last curve is tested against the first as well, so a gap that keeps the loop
                // from closing counts.
                double d = l[i].EndPoint.DistanceTo(l[(i + 1) % l.Count].StartPoint);
                // Ends within 1e-9 count as joined. Gaps wider than the larger of dWeld and the
                // tolerance are not treated as gaps: with dWeld 0.05 and tolerance 0.01, a gap of
                // 0.03 counts and one of 0.2 does not.
                if (d > 1e-9 && d <= Math.Max(dWeld, CustomLib3D._dTolerance))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>One face made of two pieces of one surface sharing an edge, or null.</summary>
        private static CustomEntity TryJoin(CustomEntity a, CustomEntity b)
        {
            double dTol = CustomLib3D._dTolerance;
            if (a.IsPlanar && b.IsPlanar)
            {
                // The normals must point the same way, and b's origin must lie on a's plane.
                if (!CustomLib3D.AreSimilar(a.PlanarPlane.AxisZ, b.PlanarPlane.AxisZ) || a.PlanarPlane.DistanceTo(b.PlanarPlane.Origin) > dTol ||
                    SharedLine(a, b) == null)
                {
                    return null;
                }
                return CustomLib3D.Join(new List<CustomEntity> { a, b });
            }
            if (!a.IsCylindrical || !b.IsCylindrical || a.Axis == null || b.Axis == null || a.Center == null || b.Center == null ||
                !CustomLib3D.AreSimilarOrOp(a.Axis, b.Axis) || Math.Abs(a.Radius - b.Radius) > dTol)
            {
                return null;
            }
            Vector3D vAxis = Unit(a.Axis);
            Vector3D v = new Vector3D(a.Center, b.Center);
            Line shared = SharedLine(a, b);
            // The centres must lie on one axis line: the part of their offset across the axis has
            // to be within tolerance.
            if ((v - Vector3D.Dot(v, vAxis) * vAxis).Length > dTol || shared == null)
            {
                return null;
            }
            // angles around the axis, measured from the shared edge
            Vector3D x = new Vector3D(a.Center, shared.StartPoint);
            x = Unit(x - Vector3D.Dot(x, vAxis) * vAxis);
            Vector3D y = Vector3D.Cross(vAxis, x);
            List<Point3D> lPointsA = CustomLib2D.SamplePoints(a.ExtEdges), lPointsB = CustomLib2D.SamplePoints(b.ExtEdges);
            List<Point3D> lPoints = lPointsA.Concat(lPointsB).ToList();
            // Both pieces are measured in a's frame, so their angles and heights share one origin.
            List<double> lAngles = UnwrappedAngles(lPointsA, a.Center, x, y).Concat(UnwrappedAngles(lPointsB, a.Center, x, y)).ToList();
            List<double> lHeights = lPoints.Select(p => Vector3D.Dot(new Vector3D(a.Center, p), vAxis)).ToList();
            Plane frame = new Plane(a.Center, x, y);
            // The joined surface spans the extreme angles and heights of both pieces' sampled
            // contours.
            Surface s = new CylindricalSurface(frame, a.Radius, lAngles.Min(), lAngles.Max(), lHeights.Min(), lHeights.Max(), null);
            s.Color = a.Color;
            s.ColorMethod = colorMethodType.byEntity;
            CustomEntity joined = new CustomEntity(s, false, false, true, true);
            return joined.ExtEdges == null ? null : joined;
        }

        /// <summary>Angles of a piece's points around the axis, continuous along its contour, with the shared edge at 0.</summary>
        private static List<double> UnwrappedAngles(IEnumerable<Point3D> lPts, Point3D center, Vector3D x, Vector3D y)
        {
            double dTurn = 2 * Math.PI;
            List<double> l = new List<double>();
            foreach (Point3D p in lPts)
            {
                Vector3D r = new Vector3D(center, p);
                double d = Math.Atan2(Vector3D.Dot(r, y), Vector3D.Dot(r, x));
                if (l.Count > 0)
                {
                    // Each angle is moved by whole turns to within half a turn of the previous
                    // one. For example, after 3.1, an atan2 of -3.1 becomes -3.1 + 2π ≈ 3.18.
                    d += dTurn * Math.Round((l[l.Count - 1] - d) / dTurn);
                }
                l.Add(d);
            }
            if (l.Count == 0)
            {
                return l;
            }
            double dMin = l.Min(), dMax = l.Max();
            double kMin = Math.Round(dMin / dTurn), kMax = Math.Round(dMax / dTurn);
            // The whole list is shifted by the turns that bring its nearer end close to 0, where
            // the shared edge lies. For example, 6.2…7.5 becomes -0.08…1.22.
            double k = Math.Abs(dMin - kMin * dTurn) <= Math.Abs(dMax - kMax * dTurn) ? kMin : kMax;
            return l.Select(d => d - k * dTurn).ToList();
        }

        private static void Rename(string sOld, string sNew, List<Block> blocks)
        {
            foreach (Block b in blocks)
            {
                if (b.Name == sOld)
                {
                    b.Name = sNew;
                }
                foreach (BlockReference br in b.Entities.OfType<BlockReference>().Where(r => r.BlockName == sOld))
                {
                    br.BlockName = sNew;
                }
            }
        }

        /// <summary>
        /// Block of the faces l (clones of their surfaces), named after the selected block, placed by _mainBlock. Faces
        /// making the whole selection (a repair, a join, a part of one body) go in _mainBlock itself: the part's block keeps
        /// its geometry, as the export of a selected part (ObjectSelectionViewport.GetSelection) expects of a part.
        /// </summary>
        private void AddBlock(List<int> l)
        {
            Block b = _mainBlock;
            // Faces making the whole of Entities go into _mainBlock itself.
            if (l.Count != Entities.Count)
            {
                int iBase = 1;
                BlockKeyedCollection existing = new BlockKeyedCollection();
                existing.AddRange(_lNewBlocks);
                // New names are checked against both the blocks made in this edit and the
                // viewport's blocks. Starting at 1 means a suffix is always added.
                if (ObjectSelection.Viewport != null)
                {
                    existing.AddRange(ObjectSelection.Viewport.Blocks);
                }
                GetUnusedBlockName(null, _mainBlock.Name, ref iBase, existing, "_");
                b = new Block(_mainBlock.Name + "_" + iBase);
                _lNewBlocks.Add(b);
                // Identity placement: the cloned surfaces keep their own coordinates.
                _mainBlock.Entities.Add(new BlockReference(new Transformation(1.0), b.Name));
            }
            foreach (int i in l)
            {
                // Faces without a surface are skipped.
                Surface s = Entities[i].GetSurface()?.Clone() as Surface;
                if (s != null)
                {
                    // Set visible whatever the face's own state.
                    s.Visible = true;
                    b.Entities.Add(s);
                }
            }
        }

        /// <summary>All faces in one block replacing the selected block (edits that repair or join).</summary>
        private void StoreInOneBlock()
        {
            UpdateMainBlock();
            // With nothing selected, _mainBlock stays empty.
            if (_sSelectedBlockName != null && Entities.Count > 0)
            {
                AddBlock(Enumerable.Range(0, Entities.Count).ToList());
            }
        }

        #endregion
    }
}
