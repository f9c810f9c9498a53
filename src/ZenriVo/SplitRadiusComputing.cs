using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

using UnfoldSettings;

using UnfoldFileFormat;

using RalnefenUnfoldResources;

namespace ZenriVo
{
    /// <summary>
    /// Splits a fold into sub-parts of a new radius, each a folded piece followed by a straight. It
    /// rebuilds the object list with the later objects renamed and shifted.
    /// </summary>
    public class SplitRadiusComputing : WorkUnit
    {
        private BackgroundWorker _worker;
        private DoWorkEventArgs _doWorkEventArgs;
        private string _sProgressBarMsg;

        //parent entities
        private String _sSelectedFoldName = "";
        private double _dNewRadius = 0;
        //fold starting on its outer face (its parent's material on its bend side): the split is made on that face, its radii a thickness larger
        private bool _bOuterFace = false;
        private double _dNewFaceRadius = 0;
        //the straights share the fold's flat length less the sub-folds' (the split keeps the flat of the fold); what they add moves the rest of the part
        private double _dStraightLength = 0;
        /// <summary>
        /// The sum of what the straights added; it places later straights and moves the part beyond
        /// the fold.
        /// </summary>
        private Vector3D _vShift = new Vector3D(0, 0, 0);
        private int  _iNbSubParts = 0;
        private UCFObjectSelection _ucos;
        private double _dTolerance;
        //parent object on which to do the split screnario;
        private ProcSurfaceObject _refObj = null;
        //save objects to export in case of a non positive detection;

        private List<ProcSurfaceObject> _lBackupObjects = null;
        private Segment3D _segAxis;
        //the vector from starting edge to end edge of the reference face
        private Vector3D _vP1P2;
        private Surface _refUnfoldedSurf;
        private double _dTeta;
        private Rotation _refRotation;

        /// <summary>
        /// The theoretical start edge of the previous step, advanced by _refRotation on each
        /// straight.
        /// </summary>
        private Point3D _pPrevFoldTheoStartP1 = null;
        private Point3D _pPrevFoldTheoStartP2 = null;

        //test section
        private double _dEstimatedUnfoldLength = 0;

        public SplitRadiusComputing(String sSelectedFoldName, double dNewRadius, int iNbParts, UCFObjectSelection ucos)
        {
            // The tolerance is read once, at construction.
            _dTolerance = UserMode._dTolerance;
            _sProgressBarMsg = "";

            _sSelectedFoldName = sSelectedFoldName;
            _dNewRadius = dNewRadius;
            _iNbSubParts = iNbParts;
            _ucos = ucos;
        }

        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            UpdateProgressBar(0);

            _worker = worker;
            _doWorkEventArgs = doWorkEventArgs;
            _sProgressBarMsg = LocalizationResources.Converting;

            int iObjectFoldIndex = ProcSurfaceObjectList.getProcSurfObjIndex(_sSelectedFoldName);
            if (iObjectFoldIndex > -1 && _iNbSubParts > 0) 
            {
                //debug
                _dEstimatedUnfoldLength = ProcSurfaceObjectList.GetUnFoldedLengthTheo(_sSelectedFoldName, _dNewRadius, _iNbSubParts);
                // The flat length lost to the new radius, shared out as one straight per sub-part.
                // For example, theoretical lengths of 100 at the old radius and 80 at the new one
                // over 4 parts give 5 per straight. A larger new radius makes it negative.
                _dStraightLength = (ProcSurfaceObjectList.GetUnFoldedLengthTheo(_sSelectedFoldName, ProcSurfaceObjectList.ProcSurfObj[iObjectFoldIndex].Radius, _iNbSubParts) - _dEstimatedUnfoldLength) / _iNbSubParts;

                _refObj = new ProcSurfaceObject(ProcSurfaceObjectList.ProcSurfObj[iObjectFoldIndex]);
                double dFaceRadius = _refObj.ReferenceRadius();
                _bOuterFace = dFaceRadius > _refObj.Radius;
                // Keeps the face's offset from the fold radius. For example, radius 2, face radius
                // 3 and new radius 5 give a new face radius of 6.
                _dNewFaceRadius = _dNewRadius + dFaceRadius - _refObj.Radius;
                //the start edge turned so that the split turns as the fold bends
                bool bTurnEdge = Vector3D.Dot(Vector3D.Cross(_refObj.OrigEdgeP2 - _refObj.OrigEdgeP1, _refObj.StartTangent()), _refObj.BendSide()) > 0;
                Point3D pEdgeEnd = bTurnEdge ? _refObj.OrigEdgeP1 : _refObj.OrigEdgeP2;
                _refObj.OrigEdgeP1 = bTurnEdge ? _refObj.OrigEdgeP2 : _refObj.OrigEdgeP1;
                _refObj.OrigEdgeP2 = pEdgeEnd;
                int iParentBlockIndex = ProcSurfaceObjectList.getProcSurfObjIndex(_refObj.ParentBlockName);
                // Returns before the backup and the clear, so the list is left as it was and no
                // Split action is recorded.
                if (iParentBlockIndex < 0) { return; }
                ProcSurfaceObject refParentBloc = ProcSurfaceObjectList.ProcSurfObj[iParentBlockIndex];
                //detect if first child is unfolded or folded to add or not an adaption before folding in caseas of non symmetrical holes
                int iFirstParallelChildIndex = ProcSurfaceObjectList.GetFirstParallelChild(iObjectFoldIndex, false);
                if (iFirstParallelChildIndex < 0) { return; }


                bool bAddUnFoldedAdaptation = false;
                //only mandatory in case of bend before fold region
                bool bFoldedChild = false;
                // A non-folding first child gets an extra ending part, unless it is invisible and
                // also the last object.
                if (!ProcSurfaceObjectList.ProcSurfObj[iFirstParallelChildIndex].FoldingObject) 
                {
                    //detect if it is a folded part without leaef clearance to create
                    if (ProcSurfaceObjectList.ProcSurfObj[iFirstParallelChildIndex].IsUnVisible() && iFirstParallelChildIndex == ProcSurfaceObjectList.ProcSurfObj.Count - 1)
                    {
                        bAddUnFoldedAdaptation = false;
                    }
                    else
                    {
                        bAddUnFoldedAdaptation = true;
                    }
                }
                else 
                {
                    //bend before folding region
                    bFoldedChild = true;
                }

                //case of empty part; we do not create the first folded unfolded empty part
                bool bDiscardIfEmptyPartWithNoCountourPart = refParentBloc.IsUnVisible() && refParentBloc.GetChildren().Count == 1;
                double dRadAngle = GetRadAngle(_refObj);
                //object radAngle
                double dObjectRadAngle = _refObj.GetCylindricalRadAngle();
                //basic unfolded angle to apply to each unfolded part;
                _dTeta = dObjectRadAngle / _iNbSubParts ;
                if (bAddUnFoldedAdaptation)
                {
                    _iNbSubParts = _iNbSubParts + 1;
                }
                // dObjectRadAngle / _dTeta is the requested part count, so this is the face arc
                // plus every straight. For example, face radius 6, angle π/2, 4 parts and straight
                // 5 give 9.42 + 20 = 29.42.
                double dChordLength = _dNewFaceRadius * dObjectRadAngle + _dStraightLength * dObjectRadAngle / _dTeta;
                //so base scaling for the unfolded surface detection
                double dBaseScaling = (dChordLength) / (_refObj.Direction.Length);

                //adapt the depth direction accorded the inclination generated in profile edge definition 
                CustomEntity entSurfDesc = _refObj.GetSurfaceWithHoles(true);
                Plane refSkeletonPlane = (entSurfDesc.PlanarPlane.Clone() as Plane);
                // Depth is one sheet thickness long, opposite the skeleton plane's normal.
                _refObj.DepthDirection = (-_refObj.SheetThickness)*refSkeletonPlane.AxisZ;

                Vector3D vEdgeAxis = Vector3D.Cross(_refObj.DepthDirection, new Vector3D(_refObj.OrigEdgeP1, _refObj.OrigEdgeP2));
                vEdgeAxis.Length = (_refObj.Direction.Length);
                // Direction is made perpendicular to the depth and the start edge, keeping its
                // length.
                _refObj.Direction = vEdgeAxis;

                Point3D pEdgeOrigP1 = (_refObj.OrigEdgeP1.Clone() as Point3D);
                Point3D pEdgeOrigP2 = (_refObj.OrigEdgeP2.Clone() as Point3D);
                //detect the unfolded surface corresponding ot the median axis
                _refUnfoldedSurf = GetScaledSurface(entSurfDesc.GetSurface() as PlanarSurface, dBaseScaling, pEdgeOrigP1, _refObj.Direction, _refObj.DepthDirection);
                _pPrevFoldTheoStartP1 = pEdgeOrigP1.Clone() as Point3D;
                _pPrevFoldTheoStartP2 = pEdgeOrigP2.Clone() as Point3D;
                //axis
                Plane planeBase = new Plane(pEdgeOrigP1, refParentBloc.DepthDirection);
                Plane planeTarget = new Plane(refParentBloc.OrigEdgeP1, refParentBloc.DepthDirection);
                Segment3D segIntersection = null;
                planeIntersectionType pIntersectionType = MathUtils.Intersection(planeBase, planeTarget, ref segIntersection);
                // For an outer-face fold the parent's depth is reversed when the two planes
                // coincide, and for an inner-face fold when they are parallel. The bend axis is
                // then set one face radius from the start edge, opposite vAxisDepthD.
                Vector3D vAxisDepthD = (pIntersectionType.Equals(_bOuterFace ? planeIntersectionType.Coincident : planeIntersectionType.Parallel)) ? 
                                                                                                        (-1)*refParentBloc.DepthDirection as Vector3D 
                                                                                                        : (refParentBloc.DepthDirection.Clone() as Vector3D);
                //detect axis of rotation
                Vector3D vTempHDirection = -1 * vAxisDepthD;
                vTempHDirection.Length = dFaceRadius;
                _segAxis = new Segment3D(pEdgeOrigP1 + vTempHDirection, pEdgeOrigP2 + vTempHDirection);
                //detect the backup of elements before the split for restoration if necessary
                _lBackupObjects = new List<ProcSurfaceObject>();
                _lBackupObjects.AddRange(ProcSurfaceObjectList.ProcSurfObj);
                // From here the list is rebuilt. Objects before the fold, or before the parent
                // block when that block is dropped, are put back first, and the loop stops at the
                // first match.
                ProcSurfaceObjectList.ProcSurfObj.Clear();
                for (int i = 0; i < _lBackupObjects.Count; i++) 
                {
                    if (_lBackupObjects[i].ObjectName == _refObj.ObjectName 
                        ||( _lBackupObjects[i].ObjectName == _refObj.ParentBlockName && bDiscardIfEmptyPartWithNoCountourPart != false ) ) 
                    {
                        // no more add previous doccument -> check the parent block name to add or not the first part without contour
                        break;
                    }
                    else
                    {
                        ProcSurfaceObjectList.ProcSurfObj.Add(_lBackupObjects[i]);
                    }
                }

                //detect the rotation landmark
                _refRotation = new Rotation(-_dTeta, _segAxis.P0, _segAxis.P1);
                _vP1P2 = new Vector3D(pEdgeOrigP1, pEdgeOrigP2);
                //debug traveling start and end points and segment between surfaces
                Point3D pStarUnfoldedEdgeP1 = pEdgeOrigP1.Clone() as Point3D;
                Point3D pStarUnfoldedEdgeP2 = pEdgeOrigP2.Clone() as Point3D;
                Segment3D segStartUnfolded = new Segment3D(pEdgeOrigP1, pEdgeOrigP2);
                UpdateProgressBar(1);
                ProcSurfaceObject lastCreated = refParentBloc;
                for (int i = 0; i < _iNbSubParts; i++)
                {
                    bool bLastItem = i == _iNbSubParts - 1;
                    // When the empty parent block is dropped, the first sub-part is only a
                    // straight with no parent block, and it takes the parent's place.
                    if (i == 0 && bDiscardIfEmptyPartWithNoCountourPart != false)
                    {
                        Point3D pEndExtrudedPartP1;
                        Point3D pEndExtrudedPartP2;
                        Segment3D sEndUnfoldedSeg;
                        lastCreated = CreateExtrudedPart(pEdgeOrigP1.Clone() as Point3D, pEdgeOrigP2.Clone() as Point3D, null, out pEndExtrudedPartP1, out pEndExtrudedPartP2, segStartUnfolded, out sEndUnfoldedSeg, bLastItem);
                        if (lastCreated != null)
                        {
                            ProcSurfaceObjectList.ProcSurfObj.Add(lastCreated);
                            pStarUnfoldedEdgeP1 = (pEndExtrudedPartP1.Clone() as Point3D);
                            pStarUnfoldedEdgeP2 = (pEndExtrudedPartP2.Clone() as Point3D);
                            segStartUnfolded = sEndUnfoldedSeg;
                        }
                    }
                    else
                    {
                        // The clones and segStartUnfolded are read before the call. The call
                        // resets its outs to null at its start and then sets them to the next
                        // start edge.
                        lastCreated = CreateFoldedAndExtrudedParts(pStarUnfoldedEdgeP1.Clone() as Point3D, pStarUnfoldedEdgeP2.Clone() as Point3D, lastCreated, out pStarUnfoldedEdgeP1, out pStarUnfoldedEdgeP2, segStartUnfolded, out segStartUnfolded, i == 0, bLastItem, !(bLastItem && bAddUnFoldedAdaptation));
                    }

                    UpdateProgressBar(i + 2);
                    // Checked after the progress update so the bar still moves. A null part also
                    // ends the chain, since the next call would get no parent.
                    if (lastCreated == null) 
                        break;  // break here for updating the progress bar
                }

                List<String> lOldName = new List<string>();
                List<String> lNewName = new List<string>();

                //when creating objects and inserting them into procSurfaceObject we need to copy intermediate non surface objects, even non folded objects
                if (lastCreated != null)
                {
                    // Children of the old fold are reattached to the last created part.
                    lOldName.Add(_refObj.ObjectName);
                    lNewName.Add(lastCreated.ObjectName);
                }

                // Objects after the fold are put back in their old order, each under a fresh name.
                // A parent is remapped only if its old name is the fold's or was recorded earlier
                // in this loop, so parents are expected before their children.
                for (int p = iObjectFoldIndex + 1; p < _lBackupObjects.Count; p++)
                {
                    // A folding first child is left out of the rebuilt list.
                    if (p == iFirstParallelChildIndex && bFoldedChild == true)
                    {
                        //handle particular case of bend before fold pass
                        continue;
                    } else {
                        for (int j = 0; j < lOldName.Count; j++)
                        {
                            // Only the first matching old name is applied.
                            if ((_lBackupObjects[p]).ParentBlockName == lOldName[j])
                            {
                                (_lBackupObjects[p]).ParentBlockName = lNewName[j];
                                break;
                            }
                            else if(_lBackupObjects[p].PreviousVisibleParent != null 
                                        && (_lBackupObjects[p]).ObjectType == CONSTANTS_FILE_PROCESSING.UCF_HOLE_TYPE 
                                        && _lBackupObjects[p].PreviousVisibleParent.ObjectName == lOldName[j])
                            {
                                //take into account the fixing hole prsent into modified backup files
                                _lBackupObjects[p].PreviousVisibleParent.ObjectName = lNewName[j];
                                break;
                            }

                        }

                        //use a new unused name to avoid duplicate names to appear into block hierarchy
                        String sTempName = ProcSurfaceObjectList.GetUnusedName();

                        lOldName.Add(_lBackupObjects[p].ObjectName);
                        lNewName.Add(sTempName);
                        _lBackupObjects[p].ObjectName = sTempName;


                        ProcSurfaceObjectList.ProcSurfObj.Add(_lBackupObjects[p]);
                    }
                }
                //what the straights added moves the part beyond the fold
                foreach (String sName in ProcSurfaceObjectList.GetFamily(lastCreated?.ObjectName).Skip(1))
                {
                    ProcSurfaceObjectList.getProcSurObjByName(sName).TransformBy(new Translation(_vShift));
                }

            }

            // This also runs when the fold is not found or no sub-part is asked for. Last() throws
            // on an empty list.
            ProcSurfaceObjectList.AddObjectToActionsList(ProcSurfaceObjectList.ProcSurfObj.Last(), ActionType.Split);
        }

        /// <summary>
        /// Converts Angle from degrees to radians and checks it against arc length / radius. When
        /// the two differ by more than π/8 (22.5°), the supplement is returned; for example, 120°
        /// gives π - 2.094 = 1.047.
        /// </summary>
        private double GetRadAngle(ProcSurfaceObject obj) 
        {
            double dTheoRad = obj.Direction.Length / obj.Radius;
            double dSubRad = (obj.Angle * Math.PI) / 180.0;

            if (Math.Abs(dTheoRad - dSubRad) > Math.PI / 8.0)
            {
                return Math.PI - dSubRad;
            }
            return dSubRad;
        }

        private ProcSurfaceObject CreateFoldedAndExtrudedParts(Point3D pStartFoldedPartP1, Point3D pStartFoldedPartP2, ProcSurfaceObject parent, out Point3D pEndExtrudedPartP1, out Point3D pEndExtrudedPartP2, Segment3D sUnfoldedStartSeg, out Segment3D sExtrudedUnfoldedEndSeg, bool bFirstObject, bool bLastObject, bool bCreateExtrudedObject)
        {
            pEndExtrudedPartP1 = null;
            pEndExtrudedPartP2 = null;
            
            sExtrudedUnfoldedEndSeg = null;
            if (parent == null) { return null; }
            Vector3D vAxisHDirection;
            
            //computing h axis direction from the heritage
            Plane planeBase = new Plane(pStartFoldedPartP1, parent.DepthDirection);
            Plane planeTarget = new Plane(parent.OrigEdgeP1, parent.DepthDirection);
            Segment3D segIntersection = null;
            planeIntersectionType pIntersectionType = MathUtils.Intersection(planeBase, planeTarget, ref segIntersection);
            Vector3D vGDP = (pIntersectionType.Equals(_bOuterFace ? planeIntersectionType.Coincident : planeIntersectionType.Parallel)) ? -1*parent.DepthDirection as Vector3D : parent.DepthDirection.Clone() as Vector3D;
            Rotation refRotationAxisX;
            Vector3D vHDirection = -1 * vGDP;
            // The hinge axis sits one new radius from the start edge, opposite the flipped depth.
            vHDirection.Length = _dNewRadius;
            Segment3D airedAxis = new Segment3D(pStartFoldedPartP1 + vHDirection, pStartFoldedPartP2 + vHDirection);
            
            // The first fold takes half a step, and so does a last fold that gets no straight
            // after it. With the adaptation part, 4 parts over 90° give 11.25 + 3 × 22.5 + 11.25 =
            // 90°.
            double dUnfoldAngle = (bFirstObject || (bLastObject && !bCreateExtrudedObject)) ? _dTeta / 2 : _dTeta;
            // The depth vector turned by the step angle gives the depth at the end of this folded
            // piece.
            refRotationAxisX = new Rotation(-1 * dUnfoldAngle , airedAxis.P0, airedAxis.P1);
            Vector3D vTestGDP = (vGDP.Clone() as Vector3D);
            vTestGDP.TransformBy(refRotationAxisX);
            vAxisHDirection = Vector3D.Cross(vTestGDP, _vP1P2);
            double dNewAngle = dUnfoldAngle;

            // The arc length of this piece on the face. Face radius 6 and a 22.5° step (0.3927
            // rad) give 2.36, and half a step gives 1.18.
            vAxisHDirection.Length = _dNewFaceRadius * Math.Abs(dUnfoldAngle);
            //detect inclination of surfaces too : prolonge dUnfoldLength
            double dUnfoldLength = _dNewFaceRadius * Math.Abs(dUnfoldAngle);
            double dScaling = vAxisHDirection.Length / dUnfoldLength;
            Vector3D vRef = (_refObj.Direction.Clone() as Vector3D);
            vRef.Length = dUnfoldLength;
            Vector3D vTarget = (_refObj.Direction.Clone() as Vector3D);
            vTarget.Length = vAxisHDirection.Length;
            //generate the comparison segments : to detect the unfolded surfaces equivalent to the rotated folded surface
            Segment3D segHpRef = new Segment3D(sUnfoldedStartSeg.P0 + vRef, sUnfoldedStartSeg.P1 + vRef);

            //split existing non deformatble surface into equivalent surfaces located between end surface and start surface of the unfolded sub-part
            List<PlanarSurface> lSplittedSurfaces = SplitSurface(sUnfoldedStartSeg.P0, segHpRef.P0);

            //illustrate the tested unfolded position of current rotated start part after three swirling transformations

            Segment3D segHpTarget = new Segment3D(sUnfoldedStartSeg.P0 + vTarget, sUnfoldedStartSeg.P1 + vTarget);

            //apply estimated scaling
            Align3D trH = new Align3D(sUnfoldedStartSeg.P0 + _refObj.DepthDirection, pStartFoldedPartP1 + vTestGDP, sUnfoldedStartSeg.P0, pStartFoldedPartP1, sUnfoldedStartSeg.P0 + vTarget, pStartFoldedPartP1 + vAxisHDirection);

            //prepare new object to return
            ProcSurfaceObject nPartCreated = null;
            ProcSurfaceObject newFoldedPart = null;
            int iPart = -1;
            //create axonometric surface
            Point3D pStart;
            Point3D pEnd;
            PlanarSurface pCurScaled;
            foreach (PlanarSurface ps in lSplittedSurfaces)
            {
                iPart++;
                //align surf on tested unfolded one
                (ps as Entity).TransformBy(trH);
                //Create current splitted surf scaled into the final expected dimensions
                pCurScaled = GetScaledSurface(ps, dScaling, pStartFoldedPartP1, vAxisHDirection, vTestGDP);
                CustomEntity cAdaptSurface = new CustomEntity(pCurScaled);
                //create current folded part and eventually unfolded part after folded part
                nPartCreated = CreateObject(cAdaptSurface, new Segment3D(pStartFoldedPartP1, pStartFoldedPartP2), vAxisHDirection.Clone() as Vector3D, vTestGDP.Clone() as Vector3D, dNewAngle * 180 / Math.PI, parent.ObjectName, _dNewRadius, true);
                    
                if (nPartCreated != null) 
                {
                    ProcSurfaceObjectList.ProcSurfObj.Add(nPartCreated);
                    if (bCreateExtrudedObject) 
                    {
                        //compute a straight part with a geometry equivalent to the folded region parent and folded on the opposite direction to the folded one
                        nPartCreated.getEndSurfaceFolding(out pStart, out pEnd);
                        if (!(pStart == null) && !(pEnd == null))
                        {
                            if (iPart > 0)
                            {
                                Vector3D vTempDirection = (vAxisHDirection.Clone() as Vector3D);
                                vTempDirection.Length = (_dTolerance/10.0);
                                ProcSurfaceObject newIntPart = new ProcSurfaceObject(pStart, pEnd, vTempDirection.Clone() as Vector3D, vRef.Clone() as Vector3D, 0, nPartCreated.ObjectName, -1, false);
                                newIntPart.FoldingObject = false;
                                newIntPart.ObjectName = ProcSurfaceObjectList.GetUnusedName();
                                newIntPart.CreateContours();
                                newIntPart.SNeighbourList = new List<NeighboorDetection>();
                                newIntPart.ObjectType = 4;
                                ProcSurfaceObjectList.CurrentBlock = newIntPart.ObjectName;
                                ProcSurfaceObjectList.ProcSurfObj.Add(newIntPart);
                            } else {
                                // The straight starts at the end edge of the folded piece, and its
                                // unfolded reference is moved along by the arc.
                                newFoldedPart = CreateExtrudedPart(pStart.Clone() as Point3D, pEnd.Clone() as Point3D, nPartCreated, out pEndExtrudedPartP1, out pEndExtrudedPartP2, segHpTarget, out sExtrudedUnfoldedEndSeg, bLastObject);
                                if (newFoldedPart != null) 
                                {
                                    ProcSurfaceObjectList.ProcSurfObj.Add(newFoldedPart);
                                }
                            }
                        }
                    }
                }
            }
            //return the sorted (and splitted ) folded surface ==> otherwise the adaptation surface;
            if (newFoldedPart != null) 
            {
                return newFoldedPart;
            } 
            else 
            {
                return nPartCreated;
            }
        }

        private ProcSurfaceObject CreateExtrudedPart(Point3D pStartExtrudedPartP1, Point3D pStartExtrudedPartP2, ProcSurfaceObject parent, out Point3D pEndExtrudedPartP1, out Point3D pEndExtrudedPartP2, Segment3D sUnfoldedStartSegTheo, out Segment3D sUnfoldedEndSeg, bool bLastObject)
        {
            // Starts from the theoretical start edge of the previous step, not from the given
            // start points.
            Point3D pCurrentP1 = _pPrevFoldTheoStartP1.Clone() as Point3D;
            Point3D pCurrentP2 = _pPrevFoldTheoStartP2.Clone() as Point3D;
            // use the _refRotation because it is base on valid angle not _dTeta/2
            pCurrentP1.TransformBy(_refRotation);
            pCurrentP2.TransformBy(_refRotation);
            pEndExtrudedPartP1 = null;
            pEndExtrudedPartP2 = null;

            sUnfoldedEndSeg = null;
            //detect the direction of progression of the extruded part
            Vector3D vNewDir = new Vector3D(pCurrentP1, _segAxis.P0);
            vNewDir.Length = _dNewFaceRadius;
            Segment3D segAxisTest = new Segment3D(pCurrentP1 + vNewDir, pCurrentP2 + vNewDir);
            // Turning half a step back about an axis one face radius from the turned edge gives
            // this straight's end edge, before the earlier straights' shift is added.
            Rotation updatedHalfRotAxis = new Rotation(_dTeta / 2, segAxisTest.P0, segAxisTest.P1);
            //detect the rotated CurrentH
            pEndExtrudedPartP1 = pCurrentP1.Clone() as Point3D; 
            pEndExtrudedPartP1.TransformBy(updatedHalfRotAxis);
            pEndExtrudedPartP1 = pEndExtrudedPartP1 + _vShift;
            //detect the point2
            pEndExtrudedPartP2 = pEndExtrudedPartP1 + _vP1P2;
            
            //project the start of extruded part to the axis defining the max extrusion depth of the part carrying the surface to fold
            Point3D pStartExtrudedPointP1PJ = pStartExtrudedPartP1.ProjectTo(new Segment3D(pEndExtrudedPartP1 - _vP1P2, pEndExtrudedPartP1 + _vP1P2));
            Vector3D vHExtrudedPartP = new Vector3D(pStartExtrudedPartP1, pStartExtrudedPointP1PJ);
            // Stretches the straight to exactly _dStraightLength, since v + v*(L/|v| - 1) =
            // v*L/|v|. For example, |v| = 3 and L = 5 give an extra of 2 along v. A start that
            // already lies on the end line makes |v| zero and the factor infinite.
            Vector3D vExtra = vHExtrudedPartP * (_dStraightLength / vHExtrudedPartP.Length - 1);
            vHExtrudedPartP = vHExtrudedPartP + vExtra;
            // The shift grows by each straight's extra. The end point above used only the earlier
            // straights' shift, so this straight's own extra is added to its ends below.
            _vShift = _vShift + vExtra;
            pEndExtrudedPartP1 = pEndExtrudedPartP1 + vExtra;
            pEndExtrudedPartP2 = pEndExtrudedPartP2 + vExtra;
            Vector3D vHExtrudedPartVP2 = Vector3D.Cross(_vP1P2, vHExtrudedPartP);
            vHExtrudedPartVP2.Length = _refObj.SheetThickness;
            Segment3D sToFold = new Segment3D(pStartExtrudedPartP1, pStartExtrudedPartP2);
            Vector3D vUnFDir = _refObj.Direction.Clone() as Vector3D ;
            vUnFDir.Length = vHExtrudedPartP.Length;
            //adapt on projection of the starting edge on the unfolded segment to handle bias of the skeleton;
            Point3D pPJOnUnfSeg = pStartExtrudedPartP1.ProjectTo(sUnfoldedStartSegTheo);
            Point3D pPJOnUnfEE = pPJOnUnfSeg + vUnFDir;
            //Trim surface for keeping the part in its maximum possible extrusion depth
            List<PlanarSurface> lTrimmedSurface = SplitSurface(pPJOnUnfSeg, pPJOnUnfEE);

            ProcSurfaceObject newExtrPart = null;
            if (lTrimmedSurface.Count > 0)
            {
                Align3D trH = new Align3D(pPJOnUnfSeg + _refObj.DepthDirection, pStartExtrudedPartP1 + vHExtrudedPartVP2, pPJOnUnfSeg, pStartExtrudedPartP1, pPJOnUnfSeg + vUnFDir, pStartExtrudedPartP1 + vHExtrudedPartP);
                (lTrimmedSurface[0] as Entity).TransformBy(trH);
                CustomEntity cSurface = new CustomEntity(lTrimmedSurface[0]);
                // Straights have zero angle and zero radius. The depth is reversed for an
                // outer-face fold, and the parent is null for a leading straight.
                newExtrPart = CreateObject(cSurface, sToFold, vHExtrudedPartP.Clone() as Vector3D, (_bOuterFace ? -1 : 1) * vHExtrudedPartVP2, 0, parent == null ? null : parent.ObjectName, 0, false);

            }

            // The unfolded segment advances by the straight length even when no part is made.
            sUnfoldedEndSeg = new Segment3D(sUnfoldedStartSegTheo.P0 + vUnFDir, sUnfoldedStartSegTheo.P1 + vUnFDir);


            // Stores the turned edge, so the next call turns it one step further.
            _pPrevFoldTheoStartP1 = pCurrentP1.Clone() as Point3D;
            _pPrevFoldTheoStartP2 = pCurrentP2.Clone() as Point3D;

            return newExtrPart;
        }

        private ProcSurfaceObject CreateObject(CustomEntity surfCandidate, Segment3D foldedStartSeg, Vector3D vDirection, Vector3D vDepthDirection, double dDegreeAngle, String sParentBlockName, double dRadius, bool bFoldingObject)
        {
            ProcSurfaceObject nPart = null;
            // Returns null unless the candidate is planar, has outer edges and a start segment is
            // given.
            if (surfCandidate != null && surfCandidate.ExtEdges != null && surfCandidate.IsPlanar && foldedStartSeg != null)
            {
                Plane cTempSkPlane = surfCandidate.PlanarPlane;
                devDept.Eyeshot.Entities.CompositeCurve edgeContour = surfCandidate.ExtEdges;
                List<devDept.Eyeshot.Entities.CompositeCurve> edgeContouri = surfCandidate.IntLCCEdges;
                Segment3D cExtSeg = DetectSeg(foldedStartSeg, edgeContour);

                // Falls back to the folded start segment when no contour segment matches.
                cExtSeg = cExtSeg == null ? foldedStartSeg.Clone() as Segment3D : cExtSeg;
                
                if (cExtSeg != null)
                {
                    //instanciate start point on segment definiyng input profiles with the points on the detected segment
                    Point3D startPoint = CustomLib3D.Copy(cExtSeg.P0);  
                    //instanciate end point on segment definiyng input profiles with the points on the detected segment
                    Point3D endPoint = CustomLib3D.Copy(cExtSeg.P1);    
                    // Start and end are projected onto the fold's start line.
                    Point3D startPointT = startPoint.ProjectTo(foldedStartSeg);
                    Point3D endPointT = endPoint.ProjectTo(foldedStartSeg);
                    // Contours are reversed in place so they run counter-clockwise in the
                    // surface's plane.
                    if (!MathUtils.IsOrientedCounterClockWise(edgeContour, cTempSkPlane)) { edgeContour.Reverse(); }
                    
                    CustomICurve newOutEdge = new CustomICurve(edgeContour);
                    if (newOutEdge != null)
                    { 
                        List<CustomICurve> edgesInt = new List<CustomICurve>();
                        for (int j = 0; j < edgeContouri.Count(); j++)
                        {
                            if (!MathUtils.IsOrientedCounterClockWise(edgeContouri[j], cTempSkPlane)) { edgeContouri[j].Reverse(); }
                            edgesInt.Add(new CustomICurve(edgeContouri[j]));
                        }
                        CustomContour customExtContour = null;
                        List<CustomContour> customIntContour = null;
                        GeometryUtils.CreateCustomContours(ref startPointT, ref endPointT, newOutEdge, edgesInt, ref customExtContour, ref customIntContour);
                        nPart = new ProcSurfaceObject(startPointT, endPointT, vDirection, vDepthDirection, dDegreeAngle, sParentBlockName, dRadius, false);
                        
                        nPart.FoldingObject = bFoldingObject;
                        nPart.ObjectName = ProcSurfaceObjectList.GetUnusedName();
                        nPart.SNeighbourList = new List<NeighboorDetection>();
                        nPart.ExtContourAdapt = customExtContour;
                        nPart.IntContour = customIntContour;
                        nPart.OrientFold();
                        

                    }
                }
            }
            return nPart;
        }

        /// <summary>
        /// Cuts from the scaled unfolded surface the band between planes through pStart and pEnd,
        /// across the unfold direction. The list always holds one entry, which is null if the
        /// result is not planar.
        /// </summary>
        private List<PlanarSurface> SplitSurface(Point3D pStart, Point3D pEnd)
        {
            List<PlanarSurface> lSplitedSurfaces = new List<PlanarSurface>();
            CustomEntity se = new CustomEntity(_refUnfoldedSurf);
            Point3D pMinOri = pStart.Clone() as Point3D;
            Point3D pMaxOri = pEnd.Clone() as Point3D;
            Vector3D unfolddirection = ((Vector2D)_refObj.Direction).Clone() as Vector3D;
            Plane pMin = new Plane(pMinOri, -1*unfolddirection);
            se.Trim(pMin, false);
            Plane pMax = new Plane(pMaxOri, 1 * unfolddirection);
            se.Trim(pMax, false);
            lSplitedSurfaces.Add(se.GetSurface() as PlanarSurface);

            return lSplitedSurfaces;
        }

        /// <summary>
        /// Picks a contour line or curve whose two ends both lie within 0.1 of the reference line,
        /// taking the one nearest by midpoint; returns null if there is none. Type names are
        /// matched exactly, so derived curve types are skipped.
        /// </summary>
        private Segment3D DetectSeg( Segment3D refSeg, CompositeCurve ccOutContour)
        {
            Segment3D retVal = null;
            //must subdivide the body into parts;
            double extTopDist = 0.1;
            
            if (ccOutContour != null)
            {
                if (ccOutContour.CurveList != null)
                {
                    List<Segment3D> lSeg = new List<Segment3D>();
                    Point3D ps0;
                    Point3D ps1;
                    foreach (ICurve curve in ccOutContour.CurveList)
                    {
                        if (curve.GetType().Name == "Line" || curve.GetType().Name == "Curve")
                        {
                            ps0 = curve.StartPoint.ProjectTo(refSeg);
                            ps1 = curve.EndPoint.ProjectTo(refSeg);
                            if (ps0.DistanceTo(curve.StartPoint) < extTopDist && ps1.DistanceTo(curve.EndPoint) < extTopDist)
                            {
                                lSeg.Add(new Segment3D(curve.StartPoint, curve.EndPoint));
                            }

                        }
                    }
                    //detect which segment is the closest of the reference
                    int iDetectSeg = -1;
                    double dBestDist = 100000;
                    double dTempDist;
                    int iTempI = 0;
                    foreach (Segment3D tSeg in lSeg)
                    {
                        dTempDist = tSeg.MidPoint.DistanceTo(refSeg.MidPoint);
                        if (dTempDist < dBestDist)
                        {
                            dBestDist = dTempDist;
                            iDetectSeg = iTempI;
                        }
                        iTempI++;
                    }
                    if (iDetectSeg > -1)
                    {
                        retVal = lSeg[iDetectSeg];
                    }

                }
            }

            return retVal;
        }

        /// <summary>
        /// Stretches surf by dScale only along vDirection, keeping pRef fixed. The frame is turned
        /// so vDirection is Y, scaled, turned back, then moved so pRef's image returns to pRef.
        /// Returns null when surf or pRef is null or the result is not planar.
        /// </summary>
        private PlanarSurface GetScaledSurface(PlanarSurface surf, double dScale, Point3D pRef, Vector3D vDirection, Vector3D vDepthDirection)
        {
            Surface tESurfSc = null;
            //scalling information
            if (surf != null && pRef != null)
            {
                //detect the scaled bounding box ie detect the scaling factor
                Scaling scaledFactor = new Scaling(1.0, dScale, 1.0);
                //detect the center of the scalling operation
                Point3D ptOrigin = pRef.Clone() as Point3D;
                //detect the vector to move the tested the result of the scaled transformations on the starting
                Vector3D vAlign = (vDirection.Clone() as Vector3D);
                vAlign.Normalize();
                Vector3D vAlignCrossProduct = Vector3D.Cross(vDirection, vDepthDirection);
                vAlignCrossProduct.Normalize();
                Align3D trH = new Align3D(ptOrigin - vAlignCrossProduct, ptOrigin - (1.0 * Vector3D.AxisX), ptOrigin,
                                ptOrigin, ptOrigin + vAlign, ptOrigin + Vector3D.AxisY);
                //test the surface scaling to adapt size to folden ones
                tESurfSc = (surf as Surface).GetGeneric();

                // A failing scale is swallowed; the surface then gets only the back-transform and
                // the translation.
                try
                {
                    (tESurfSc as Entity).TransformBy(scaledFactor * trH);
                }
                catch (System.ArgumentException)
                {
                }
                catch (EyeshotException)
                {
                }
                Translation endTrUnfoldped;
                // replace the surface on origin after scaling
                
                Transformation antiTrH = trH.Clone() as Transformation;
                antiTrH.Invert();

                Point3D ptGenMidpoint = ptOrigin.Clone() as Point3D;
                ptGenMidpoint.TransformBy(antiTrH * scaledFactor * trH);

                endTrUnfoldped = new Translation(new Vector3D(ptGenMidpoint, ptOrigin));
                (tESurfSc as Entity).TransformBy(endTrUnfoldped * antiTrH);
            }

            PlanarSurface pRet = null;
            if (tESurfSc != null)
            {
                tESurfSc.TryGetPlanar(out pRet);
            }
            return pRet;
        }

        private void UpdateProgressBar(int iNbFoldComputed)
        {
            // There are _iNbSubParts + 2 steps in total: 0 at start, 1 after setup, and i + 2 per
            // part. By then _iNbSubParts already includes any adaptation part.
            UpdateProgress(iNbFoldComputed, _iNbSubParts + 2, _sProgressBarMsg, _worker, false);
            Cancelled(_worker, _doWorkEventArgs);
            
        }

        protected override void WorkCompleted(devDept.Eyeshot.Environment viewportLayout)
        {
            (ProcSurfaceObjectList.SingleViewportLayout as DesignViewport).Reset(false);
            Display.RedrawAllObjects(UnfoldFileFormat.EXPORT_TYPE.ESHOP, false);
            ProcSurfaceObjectList.SingleViewportLayout.Entities.RegenAllCurved();
        }
    }
}
