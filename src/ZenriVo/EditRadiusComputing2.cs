/*
 * Changes the bend radius of folded surfaces as a background job. DoWork parses each requested
 * radius and skips the whole job when no folding object's radius would change by more than 0.005.
 * For each changed fold it gathers the fold's parent, the fold and its first parallel child, and
 * hands them to Process. Process unfolds them into UnfoldObject instances kept in _lUnfoldObj,
 * joins their planar unfolded surfaces, derives the new fold strip from the bend angle and the new
 * radius, and rebuilds the parent, extruded (or neighbour) and fold outlines. UpdateObject maps
 * each rebuilt outline back through a transformation chosen from _parentUF, _foldUF, _extrudedUF
 * or _ngbUF, so it can only run after Process has set them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot.Entities;
using UnfoldFileFormat;
using UnfoldFileProcessing;
using System.ComponentModel;
using System.Globalization;
using RalnefenUnfoldResources;
using UnfoldSettings;

using Line = devDept.Eyeshot.Entities.Line; // resolve conflict between UnfoldFileFormat.Line and devDept.Eyeshot.Entities.Line
using LinearPath = devDept.Eyeshot.Entities.LinearPath; // resolve conflict between UnfoldFileFormat.LinearPath and devDept.Eyeshot.Entities.LinearPath

namespace ZenriVo
{
    /// <summary>
    /// UpdateProgress and Cancelled, used by the progress wrappers below, come from WorkUnit; one
    /// instance handles one list of EditRadius requests.
    /// </summary>
    class EditRadiusComputing2 : WorkUnit
    {
        /// <summary>
        /// _worker and _doWorkEventArgs are only assigned in DoWork, and the UpdateProgressBar
        /// wrappers read them, so the wrappers must not be called before DoWork starts.
        /// </summary>
        BackgroundWorker _worker;     // Parameters
        DoWorkEventArgs _doWorkEventArgs;
        List<EditRadius> _parameters;
        /// <summary>
        /// _iNbEntities is the total number of requested edits and _iComputedEntities the number
        /// reached so far; together they give the progress value.
        /// </summary>
        private int _iNbEntities;
        private int _iComputedEntities;
        private string _sProgressBarMsg;	
	    /// <summary>
	    /// Geometric tolerance copied once from UserMode at construction; used for zero-width fold
	    /// checks, on-plane tests and tangent comparisons.
	    /// </summary>
	    private double _dTolerance;
        /// <summary>
        /// Replaced by each Unfold call with one UnfoldObject per unfolded object, in input order;
        /// Process searches it by object name.
        /// </summary>
        List<UnfoldObject> _lUnfoldObj;
        /// <summary>
        /// These four references are reset and matched by name in Process, then read by
        /// UpdateObject to choose each object's base transformation and to recognise the parent and
        /// the neighbour.
        /// </summary>
        private UnfoldObject _parentUF;
        private UnfoldObject _foldUF;
        private UnfoldObject _extrudedUF;
        private UnfoldObject _ngbUF;

        //---------------------------------------------------------------------
        public EditRadiusComputing2(List<EditRadius> parameters)
        {
            // With a null list every field keeps its default, so DoWork only reports progress as 0
            // of 0 and does nothing else, and _dTolerance stays 0.
            if (parameters != null)
            {
               _parameters = parameters;
                _iNbEntities = parameters.Count();
                _iComputedEntities = 0;
                _sProgressBarMsg = "";
                _dTolerance = UserMode._dTolerance;

                _lUnfoldObj = null; 
                _parentUF = null;
                _foldUF = null;
                _extrudedUF = null;
                _ngbUF = null; 
            }
        }

        //---------------------------------------------------------------------
        protected override void DoWork(System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs doWorkEventArgs)
        {
            #region Perform the computation

            // Stored before the first UpdateProgressBar call, which needs both of them.
            _worker = worker;
            _doWorkEventArgs = doWorkEventArgs;

            _sProgressBarMsg = LocalizationResources.Converting;
            UpdateProgressBar();

            // bProcessForAll is never set to true, so the pre-check always runs and the second
            // loop only processes edits that pass the radius filter.
            bool bProcessForAll = false;

            if (_parameters != null)
            {
                #region Checking if computation is required

                ProcSurfaceObject curSurfaceObject;
                int curSurfaceObjectIndex;
                double dNewRadius;
                // Invariant culture, together with turning commas into dots, makes "2,5" and "2.5"
                // both parse as 2.5; a value that fails to parse leaves dNewRadius at 0, which
                // fails the 0.01 minimum and is ignored.
                NumberStyles nStyle = NumberStyles.AllowDecimalPoint | NumberStyles.Float;
            	IFormatProvider formatProvider = CultureInfo.InvariantCulture;

                if (bProcessForAll == false)	// first we check if this is an opportune opportunity for our computation
                {
                    // First pass stops at the first folding object whose parsed radius is at least
                    // 0.01 and differs from its stored radius by more than 0.005; with a stored
                    // radius of 2.0, a request of 2.004 is ignored and 2.01 starts the work.
                    bool bIsRecomputationRequired = false;
                    foreach (EditRadius cur in _parameters)
                    {
                        // An edit whose name is not found, or that names a non-folding object, is
                        // ignored by both passes.
                        curSurfaceObjectIndex = ProcSurfaceObjectList.getProcSurfObjIndex(cur.SRadiusName);
                        if (curSurfaceObjectIndex > -1)
                        {
                            curSurfaceObject = ProcSurfaceObjectList.ProcSurfObj[curSurfaceObjectIndex];
                            if (curSurfaceObject.FoldingObject)
                            {
	                            // Rewrites the caller's EditRadius value in place, so the
	                            // comma-to-dot change is still there after the job.
	                            cur.SRadiusValue = cur.SRadiusValue.Replace(",", ".");
                                double.TryParse(cur.SRadiusValue, nStyle, formatProvider, out dNewRadius);

                                if (dNewRadius >= 0.01)
                                {
		                            if (Math.Abs(dNewRadius - curSurfaceObject.Radius) > 0.005)
                                    {
                                        bIsRecomputationRequired = true;
                                        break;
                                    }  
                                }  
                            }
                        }
                    }
                    // Returning here also skips the EDIT_BENDING_RADIUS action entry, so a request
                    // that changes nothing is not recorded.
                    if (bIsRecomputationRequired == false) return;
                }
                #endregion

                #region Call Process function
                // Second pass applies the same filter to each edit; an accepted fold is processed
                // with the list ordered parent, fold, parallel child, and Process reads the
                // objects by those positions.
                foreach (EditRadius cur in _parameters)
                {
                    // Test self
                    curSurfaceObjectIndex = ProcSurfaceObjectList.getProcSurfObjIndex(cur.SRadiusName);

                    if (curSurfaceObjectIndex > -1 )
                    {
                        curSurfaceObject = ProcSurfaceObjectList.ProcSurfObj[curSurfaceObjectIndex];
                        if (curSurfaceObject.FoldingObject)
                        {
                            // New Radius value
                            cur.SRadiusValue = cur.SRadiusValue.Replace(",", ".");
                            double.TryParse(cur.SRadiusValue, nStyle, formatProvider, out dNewRadius);

                            if (bProcessForAll || (dNewRadius >= 0.01 && Math.Abs(dNewRadius - curSurfaceObject.Radius) > 0.005))
                            {
                                // Folding object identified
                                List<ProcSurfaceObject> lObjects = new List<ProcSurfaceObject>();

                                // A missing parent or missing parallel child leaves fewer than
                                // three objects; Process then returns -1 and the loop stops at
                                // this edit.
                                int iParentIdx = ProcSurfaceObjectList.getProcSurfObjIndex(curSurfaceObject.ParentBlockName);
                                if (iParentIdx > -1)
                                {
                                    lObjects.Add(ProcSurfaceObjectList.ProcSurfObj[iParentIdx]);
                                }

                                lObjects.Add(curSurfaceObject);

                                int iExtrudedIdx = ProcSurfaceObjectList.GetFirstParallelChild(curSurfaceObjectIndex, false);
                                if (iExtrudedIdx > -1)
                                {
                                    ProcSurfaceObject extruded = ProcSurfaceObjectList.ProcSurfObj[iExtrudedIdx];
                                    lObjects.Add(extruded);
                                }

                                // A negative result stops all remaining edits, while edits already
                                // applied stay applied; the failing entry is not counted in the
                                // progress value.
                                if (Process(lObjects, dNewRadius) < 0)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // Counts every edit reached, including ones filtered out, so the progress
                    // reaches the total whenever no Process call fails.
                    this._iComputedEntities++;
                    
                    // Report progress
                    UpdateProgressBar();
                }
                #endregion

                // Records one EDIT_BENDING_RADIUS action against the last object of the global
                // list, once per job rather than once per edit, and also after a failed Process.
                ProcSurfaceObjectList.AddObjectToActionsList(ProcSurfaceObjectList.ProcSurfObj.Last(), ActionType.EDIT_BENDING_RADIUS);
            }
            #endregion
        }

        //---------------------------------------------------------------------
        int Process(List<ProcSurfaceObject> lObjects, double dNewRadius)
        {
            // Reads lObjects by position as parent, fold and extruded object; returns 0 on success
            // and -1 as soon as a geometric step yields nothing, leaving any object already
            // updated in its new state.
            if (lObjects.Count < 3)
            {
                return -1;
            }

            ProcSurfaceObject parentObj = lObjects[0];
            ProcSurfaceObject foldingObj = lObjects[1];
            ProcSurfaceObject extrudedObj = lObjects[2];
            ProcSurfaceObject ngbObj = null;

            int iRes = -1;
            
            // A hidden extruded object is paired with the neighbour found along its original edge;
            // in that case Unfold receives the whole global object list instead of lObjects.
            if (extrudedObj.IsUnVisible())
            {
                int ngbIdx = ProcSurfaceObjectList.detectNeighboorAt(extrudedObj, new Segment3D(extrudedObj.OrigEdgeP1, extrudedObj.OrigEdgeP2));
                if (ngbIdx > -1)
                {
                    ngbObj = ProcSurfaceObjectList.ProcSurfObj[ngbIdx];
                    lObjects.Add(ngbObj);
                    iRes = Unfold(ProcSurfaceObjectList.ProcSurfObj);
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                iRes = Unfold(lObjects);
            }

            #region Pickup UF objects
            CustomEntity parentUFSurf = null;
	        CustomEntity foldUFSurf = null;
            CustomEntity extrudedUFSurf = null;
            CustomEntity ngbUFSurf = null;
            // Clearing the references first stops objects matched for an earlier edit from being
            // reused when a name is not found this time.
            this._parentUF = null;
            this._foldUF = null;
            this._extrudedUF = null;
            this._ngbUF = null;

            foreach (UnfoldObject curUF in _lUnfoldObj)
            {
                // Only UnfoldObjects with a planar unfolded surface can be matched; all others are
                // skipped.
                if (curUF.UnfoldedSurf == null)
                {
                    continue;
                }

                CustomEntity planarSurf = null;
                if (curUF.UnfoldedSurf.IsPlanar == true)
                {
                    planarSurf = curUF.UnfoldedSurf;
                }
                if (planarSurf == null)
                {
                    continue;
                }

                // Matching is by object name, and the first matching branch wins, in the order
                // parent, fold, extruded, neighbour.
                if (curUF.GetObjectName() == parentObj.ObjectName)
                {
                    parentUFSurf = planarSurf;
                    this._parentUF = curUF;
                }
                else if (curUF.GetObjectName() == foldingObj.ObjectName)
                {
                    foldUFSurf = planarSurf;
                    this._foldUF = curUF;
                }
                else if (curUF.GetObjectName() == extrudedObj.ObjectName)
                {
                    extrudedUFSurf = planarSurf;
                    this._extrudedUF = curUF;
                }
                else if (ngbObj != null && curUF.GetObjectName() == ngbObj.ObjectName)
                {
                    ngbUFSurf = planarSurf;
                    this._ngbUF = curUF;
                }
            }

            // _extrudedUF is set together with extrudedUFSurf, so both are non-null past this
            // check; the neighbour is not required here.
            if (parentUFSurf == null || foldUFSurf == null || this._extrudedUF == null)
            {
                return -1;
            }
            #endregion

            #region Extend main surfaces
            // Joins the flat pieces into one planar surface across the bend: neighbour, fold and
            // parent when a neighbour exists; otherwise parent, fold and extruded, or only parent
            // and extruded when the fold's Direction length is below tolerance, meaning the fold
            // has no flat width.
            CustomEntity mainSurf = null;
            if (ngbUFSurf != null)
            {
                mainSurf = CustomLib3D.Join(new List<CustomEntity>() { ngbUFSurf, foldUFSurf, parentUFSurf });
            }
            else if (extrudedUFSurf != null)
            {
                if (foldingObj.Direction.Length < _dTolerance)
                {
                    mainSurf = CustomLib3D.Join(new List<CustomEntity>() { parentUFSurf, extrudedUFSurf });
                }
                else
                {
                    mainSurf = CustomLib3D.Join(new List<CustomEntity>() { parentUFSurf, foldUFSurf, extrudedUFSurf });
                }
            }
            else
            {
                return -1;
            }

            if (mainSurf == null)
            {
                return -1;
            }
            #endregion

            #region Edition
            Plane mainPlane = mainSurf.PlanarPlane;

            // dirOrig_3dWorld, r1 and vYH are clones of the extruded object's unfolded direction;
            // r1 is given the new tangent length Rnew·tan(k/2) and vYH the old one Rold·tan(k/2).
            Vector3D dirOrig_3dWorld = ((Vector2D)this._extrudedUF.UnfoldedDirection).Clone() as Vector3D;
            double k1Angle = foldingObj.GetCylindricalRadAngle();
            Vector3D r1 = ((Vector2D)dirOrig_3dWorld).Clone() as Vector3D;
            // For a 90° bend (k = π/2, tan(π/4) = 1) changed from radius 2 to radius 5, vYH gets
            // length 2 and r1 gets length 5.
            r1.Length = dNewRadius * Math.Tan(k1Angle / 2.0);

            Vector3D vYH = ((Vector2D)r1).Clone() as Vector3D;
            vYH.Length = foldingObj.Radius * Math.Tan(k1Angle / 2);

            // Shifting the fold's unfolded P1/P2 segment by the old tangent length, half of the
            // 2R·tan(k/2) flat width that Unfold gives a fold, yields the reference segment that
            // the new strip is centred on.
            Segment3D segMidOldFold = new Segment3D(_foldUF.P1Unfolded + vYH, _foldUF.P2Unfolded + vYH);
            // k2 reduces to k / (2·tan(k/2)), the reciprocal of Unfold's RScale, so the radius
            // cancels out; for k = π/2 it is π/4 ≈ 0.785, which turns a strip of width 2R back
            // into the arc length kR.
            double k2 = (k1Angle * dNewRadius) / (2.0 * dNewRadius * Math.Tan(k1Angle / 2));

            #region Detect Notches
            bool bNotch0, bNotch1;
            // DetectNotches returns the -r1 side segment first and the +r1 side segment second,
            // each at the new tangent length from the reference; any other count means the strip
            // edges could not be found and the edit stops.
            List<Segment3D> lIntersectionsFold = DetectNotches(mainSurf, foldUFSurf, segMidOldFold, vYH, r1, out bNotch0, out bNotch1);

            if (lIntersectionsFold.Count != 2)
            {
                return -1;
            }

            // The first pair bounds the new strip on the side the parent is adapted to, and the
            // second pair on the side the extruded or neighbour outline is adapted to.
            Point3D oldPFold0 = lIntersectionsFold[0].P0;
            Point3D oldPFold1 = lIntersectionsFold[0].P1;
            Point3D newPFold0 = lIntersectionsFold[1].P0;
            Point3D newPFold1 = lIntersectionsFold[1].P1;

            Segment3D segNew = new Segment3D(newPFold0, newPFold1);
            MathUtils.MaximizeSeg(segNew, new List<Point3D>() { newPFold0, newPFold1, oldPFold0.ProjectTo(segNew), oldPFold1.ProjectTo(segNew) });

            oldPFold0.DistanceTo(newPFold0);
            #endregion

	        #region Parent update
            // The parent's reference outline is the parent alone for a zero-width fold, and
            // otherwise the parent joined with the old fold strip.
            CustomEntity refParentCrv;
            if (foldingObj.Direction.Length < _dTolerance)
            {
                refParentCrv = new CustomEntity(parentUFSurf);
            }
            else
            {
                refParentCrv = CustomLib3D.Join(new List<CustomEntity>() { parentUFSurf, foldUFSurf });
            }

            if (refParentCrv == null)
            {
                return -1;
            }

            // The notch flag passed to AdaptObject is true when DetectNotches found a notch on
            // either side of the strip.
            CustomEntity newParentUF = CustomLib3D.AdaptObject(oldPFold0, oldPFold1, r1, refParentCrv, (bNotch0) || (bNotch1), _dTolerance, true);

            if (newParentUF == null)
            {
                return -1;
            }

            // UpdateObject returns 0 on success, and that 0 is what Process finally returns when
            // every later step also succeeds.
            iRes = UpdateObject(parentObj, this._parentUF, newParentUF, oldPFold0, oldPFold1, -1);

            if (iRes < 0)
            {
                return iRes;
            }
            #endregion
            
            #region Extruded update
            CustomEntity newExtrudedUF = null;
	        CustomEntity refExtrudedCrv;
	        // For a hidden extruded object the new outline comes from the fold joined with the
	        // neighbour, and that same adapted surface is applied first to the neighbour and then
	        // to the extruded object.
	        if (extrudedObj.IsUnVisible())
            {
                refExtrudedCrv = CustomLib3D.Join(new List<CustomEntity>() { foldUFSurf, ngbUFSurf });

                if (refExtrudedCrv == null)
                {
                    return -1;
                }

                newExtrudedUF = CustomLib3D.AdaptObject(newPFold0, newPFold1, -1.0 * r1, refExtrudedCrv, (bNotch0) || (bNotch1), _dTolerance, false);

                if (newExtrudedUF == null)
                {
                    return -1;
                }

                if (UpdateObject(ngbObj, this._ngbUF, newExtrudedUF, newPFold0, newPFold1, -1) < 0)
                {
                    return -1;
                }
                if (UpdateObject(extrudedObj, this._extrudedUF, newExtrudedUF, newPFold0, newPFold1, -1) < 0)
                {
                    return -1;
                }
            }
            else
            {
                // Same zero-width rule as for the parent: without fold width the extruded surface
                // alone is the reference.
                if (foldingObj.Direction.Length < _dTolerance)
                {
                    refExtrudedCrv = new CustomEntity(extrudedUFSurf);
                }
                else
                {
                    refExtrudedCrv = CustomLib3D.Join(new List<CustomEntity>() { foldUFSurf, extrudedUFSurf });
                }

                if (refExtrudedCrv == null)
                {
                    return -1;
                }

                newExtrudedUF = CustomLib3D.AdaptObject(newPFold0, newPFold1, -1.0 * r1, refExtrudedCrv, (bNotch0) || (bNotch1), _dTolerance, false);

                // A missing result, or one without exterior edges, ends the edit with -1 after the
                // parent has already been updated.
                if (newExtrudedUF == null || newExtrudedUF.ExtEdges == null)
                {
                    newExtrudedUF = CustomLib3D.AdaptObject(newPFold0, newPFold1, -1.0 * r1, refExtrudedCrv, (bNotch0) || (bNotch1), _dTolerance, true);
                    return -1;
                }

                if (UpdateObject(extrudedObj, this._extrudedUF, newExtrudedUF, newPFold0, newPFold1, -1) < 0)
                {
                    return -1;
                }
            }
            #endregion

            // Folding update
            foldingObj.Radius = dNewRadius;
            // The fold's radius is stored before its UpdateObject call, and its Direction length
            // becomes the new arc length k·Rnew, e.g. π/2 · 5 ≈ 7.854 in the 90° example.
            foldingObj.Direction.Length = k1Angle * dNewRadius;

            #region Create new folding surface
            // The new flat fold strip is cut out of the joined main surface as the quadrilateral
            // oldPFold0, newPFold0, newPFold1, oldPFold1, between the two segments from
            // DetectNotches.
            bool performAdaptation = false;

            CustomEntity newFoldUF = CustomLib3D.CutSurface(oldPFold0, newPFold0, newPFold1, oldPFold1, mainSurf, performAdaptation, true);

            if (newFoldUF == null)
            {
                return -1;
            }

            // k2 is passed so that UpdateObject can rescale the strip about its edge back to arc
            // length.
            if (UpdateObject(foldingObj, this._foldUF, newFoldUF, oldPFold0, oldPFold1, k2) < 0)
            {
                return -1;
            }
            #endregion
            #endregion

            return iRes;            
        }

        //---------------------------------------------------------------------
        private List<Segment3D> DetectNotches(CustomEntity mainSurf, CustomEntity foldSurf, Segment3D segEpureINT, Vector3D vYOld, Vector3D vYNew, out bool bNotch0, out bool bNotch1)
        {
            // plane0 and plane1 lie at the old tangent distance on either side of the reference
            // segment, with normals facing each other; an empty list is returned when foldSurf is
            // null.
            bNotch0 = false;
            bNotch1 = false;
            List<Segment3D> result = new List<Segment3D>();
            if (foldSurf != null)
            {
                
                Plane plane0 = new Plane(segEpureINT.P0 - vYOld, vYOld);
                
                Plane plane1 = new Plane(segEpureINT.P0 + vYOld, -1.0 * vYOld);

                CompositeCurve extBoundary = foldSurf.ExtEdges;
                CustomLCCEdge foldSurfIntBoundary = foldSurf.IntLCCEdges;

                Curve crvPlane0 = null;
                Curve crvPlane1 = null;

                if (extBoundary != null)
                {
                    List<ICurve> lEdges0 = new List<ICurve>();
                    List<ICurve> lEdges1 = new List<ICurve>();

                    // A single pass over the exterior boundary builds one chain of edges per
                    // plane: it starts at the first edge that begins on that plane and leaves it,
                    // takes every following edge, and is closed when an edge ends on the opposite
                    // plane.
                    foreach (ICurve cur in extBoundary.CurveList)
                    {
                        #region Plane0 boundary
                        if (crvPlane0 == null)
                        {
                            Point2D new_p0, new_p1;
                            if (lEdges0.Count == 0)
                            {
                                new_p0 = plane0.Project(cur.StartPoint);
                                new_p1 = plane0.Project(cur.EndPoint);
                                // An edge only starts a chain when its start point is within
                                // tolerance of the plane and its end point is farther than
                                // tolerance, so an edge lying in the plane does not start one.
                                if (plane0.PointAt(new_p0).DistanceTo(cur.StartPoint) < _dTolerance && plane0.PointAt(new_p1).DistanceTo(cur.EndPoint) > _dTolerance)
                                {
                                    lEdges0.Add(cur);
                                }
                            }
                            else
                            {
                                lEdges0.Add(cur);
                            }

                            new_p1 = plane1.Project(cur.EndPoint);
                            // Closing is checked for the starting edge too, so a single edge
                            // running straight from plane0 to plane1 already forms crvPlane0.
                            if (plane1.PointAt(new_p1).DistanceTo(cur.EndPoint) < _dTolerance && lEdges0.Count > 0)
                            {
                                // Add extension of brothr surface plane0
                                crvPlane0 = CustomLib2D.CreateCompositeCurve(lEdges0).GetNurbsForm();
                            }
                        }
                        #endregion

                        #region Plane1 boundary
                        if (crvPlane1 == null)
                        {
                            Point2D new_p0, new_p1;
                            if (lEdges1.Count == 0)
                            {
                                new_p0 = plane1.Project(cur.StartPoint);
                                new_p1 = plane1.Project(cur.EndPoint);
                                if (plane1.PointAt(new_p0).DistanceTo(cur.StartPoint) < _dTolerance && plane1.PointAt(new_p1).DistanceTo(cur.EndPoint) > _dTolerance)
                                {
                                    lEdges1.Add(cur);
                                }
                            }
                            else
                            {
                                lEdges1.Add(cur);
                            }

                            new_p1 = plane0.Project(cur.EndPoint);
                            if (plane0.PointAt(new_p1).DistanceTo(cur.EndPoint) < _dTolerance && lEdges1.Count > 0)
                            {
                                // Add extension of first surface plane1
                                crvPlane1 = CustomLib2D.CreateCompositeCurve(lEdges1).GetNurbsForm();
                            }
                        }
                        #endregion
                    }
                }


                // Unit vector across the strip, used to test whether a chain starts and ends at
                // right angles to the two planes.
                Vector3D dirN_old = ((Vector2D)vYOld).Clone() as Vector3D;

                dirN_old.Normalize();

                #region Process crvPlane0
                // Both end tangents must match dirN_old or its negation within tolerance under
                // CustomLib3D.DistanceTo; a chain that never reached the opposite plane stays null
                // and sets no flag.
                if (crvPlane0 != null)			// Test if second surface has an extended plane0
                {
                    Vector3D crvPlane0StartTangent = ((Vector2D)crvPlane0.StartTangent).Clone() as Vector3D;
                    Vector3D crvPlane0EndTangent = ((Vector2D)crvPlane0.EndTangent).Clone() as Vector3D;

                    if (CustomLib3D.DistanceTo(crvPlane0StartTangent, dirN_old) < _dTolerance || CustomLib3D.DistanceTo(crvPlane0StartTangent, -1.0 * dirN_old) < _dTolerance)
                    {
                        if (CustomLib3D.DistanceTo(crvPlane0EndTangent, dirN_old) < _dTolerance || CustomLib3D.DistanceTo(crvPlane0EndTangent, -1.0 * dirN_old) < _dTolerance)
                        {
                            // In this case, crvPlane0 is a real extended plane surface of the first surface.
                            bNotch0 = true;
                        }
                    }
                }
                #endregion

                #region Process crvPlane1
                if (crvPlane1 != null)			// Test if first surface has an extended plane1
                {
                    Vector3D crvPlane1StartTangent = ((Vector2D)crvPlane1.StartTangent).Clone() as Vector3D;
                    Vector3D crvPlane1EndTangent = ((Vector2D)crvPlane1.EndTangent).Clone() as Vector3D;

                    if (CustomLib3D.DistanceTo(crvPlane1StartTangent, dirN_old) < _dTolerance || CustomLib3D.DistanceTo(crvPlane1StartTangent, -1.0 * dirN_old) < _dTolerance)
                    {
                        if (CustomLib3D.DistanceTo(crvPlane1EndTangent, dirN_old) < _dTolerance || CustomLib3D.DistanceTo(crvPlane1EndTangent, -1.0 * dirN_old) < _dTolerance)
                        {
                            // In this case, crvPlane1 is an extended plane1 surface of the current surface.
                            bNotch1 = true;
                        }
                    }
                }
                #endregion

                // When both sides have notches no intersection is computed; the strip edges are
                // the reference segment shifted by -vYNew and +vYNew, keeping its full length.
                if (bNotch0 && bNotch1 == true)
                {
                    // As vYNew originates from a cylindrical surface, we use two segment3d definitions instead of one to allow changing of radius between the two tangent points.
                    Segment3D newEpureINT0 = new Segment3D(segEpureINT.P0 - vYNew, segEpureINT.P1 - vYNew);
                    Segment3D newEpureINT1 = new Segment3D(segEpureINT.P0 + vYNew, segEpureINT.P1 + vYNew);
                    
                    result.Add(newEpureINT0);
                    result.Add(newEpureINT1);
                    return result;
                }

                // Otherwise each strip edge is the main surface intersected along the reference
                // segment's direction through the shifted start point; if either intersection is
                // null the returned list stays empty.
                Vector3D intVector = new Vector3D(segEpureINT.P0, segEpureINT.P1);
                Segment3D newEpureINT0a = mainSurf.IntersectWith(intVector, segEpureINT.P0 - vYNew);
                Segment3D newEpureINT1a = mainSurf.IntersectWith(intVector, segEpureINT.P0 + vYNew);

                #region Create result object
                if ((newEpureINT0a != null) && (newEpureINT1a != null))
                {
                    // Each result is kept if its P0 is nearer the shifted P0 of the reference
                    // segment, and rebuilt reversed otherwise, so both returned segments start at
                    // the same end of the strip.
                    double tolDistance = newEpureINT0a.P0.DistanceTo(segEpureINT.P0 - vYNew);
			        double tolDistance2 = newEpureINT0a.P0.DistanceTo(segEpureINT.P1 - vYNew);
			        if (tolDistance < tolDistance2)
                    {
                        result.Add(newEpureINT0a);
                    }
                    else
                    {
                        result.Add(new Segment3D(newEpureINT0a.P1, newEpureINT0a.P0));
                    }

			        tolDistance = newEpureINT1a.P0.DistanceTo(segEpureINT.P0 + vYNew);
			        tolDistance2 = newEpureINT1a.P0.DistanceTo(segEpureINT.P1 + vYNew);
			        if (tolDistance < tolDistance2)
                    {
                        result.Add(newEpureINT1a);
                    }
                    else
                    {
                        result.Add(new Segment3D(newEpureINT1a.P1, newEpureINT1a.P0));
                    }
                }
                #endregion
            }

            return result;
        }

        //---------------------------------------------------------------------
        private List<Segment3D> ComputeIntersections(PlanarSurface mainSurf, Segment3D segMidFold, Vector3D vYOld, Vector3D vYNew)
        {
            // Builds the strip edges from the exterior boundary of a planar surface; it returns up
            // to two segments, one per side, and falls back to the reference segment shifted both
            // ways when none is found.
            List<Segment3D> lIntersections = new List<Segment3D>();

            if (mainSurf != null)
            {
                Plane plane0 = new Plane(segMidFold.P0 - vYOld, vYOld);
                Plane plane1 = new Plane(segMidFold.P0 + vYOld, -1.0 * vYOld);

                CompositeCurve extBoundary;
                List<CompositeCurve> lIntCrvs;
                
                // Only the exterior boundary is used; the interior curves returned with it are
                // ignored.
                CustomEntity.DispatchInteriorExteriorEdges(mainSurf, out extBoundary, out lIntCrvs, 0);

                if (extBoundary != null)
                {
                    Curve extBoundaryNurb = extBoundary.GetNurbsForm();

                    Plane plane0Plus = new Plane(segMidFold.P0 - vYNew, vYNew);
                    Plane plane1Plus = new Plane(segMidFold.P0 + vYNew, -1.0 * vYNew);

                    // Intersections with the planes at the new tangent distance; a side needs at
                    // least two hits to yield a segment.
                    Point3D[] pPlane0 = extBoundaryNurb.IntersectWith(plane0Plus, _dTolerance);
                    Point3D[] pPlane1 = extBoundaryNurb.IntersectWith(plane1Plus, _dTolerance);

                    if (pPlane0 != null && pPlane0.Count() > 1)
                    {
                        Point3D ptInExt = null;
                        Point3D ptInSeg = null;
                        double minDisExt = 1000000.0;
                        double minDisSeg = 1000000.0;

                        // The hit whose projection onto the reference segment is nearest its P0
                        // becomes the segment start, and the hit nearest P1 becomes its end; with
                        // the 1000000 start values, a hit whose projection lies farther than that
                        // from both ends is never chosen.
                        foreach (Point3D curPt in pPlane0)
                        {
                            double distExt = segMidFold.P0.DistanceTo(curPt.ProjectTo(segMidFold));
                            if (distExt < minDisExt)
                            {
                                ptInExt = curPt;
                                minDisExt = distExt;
                            }

                            double distSeg = segMidFold.P1.DistanceTo(curPt.ProjectTo(segMidFold));
                            if (distSeg < minDisSeg)
                            {
                                ptInSeg = curPt;
                                minDisSeg = distSeg;
                            }
                        }

                        if (ptInExt != (Point3D)null && ptInSeg != (Point3D)null)
                        {
                            lIntersections.Add(new Segment3D(ptInExt, ptInSeg));
                        }
                    }

                    // Same selection for the +vYNew side.
                    if (pPlane1 != null && pPlane1.Count() > 1)
                    {
                        Point3D ptInExt = null;
                        Point3D ptInSeg = null;
                        double minDisExt = 1000000.0;
                        double minDisSeg = 1000000.0;

                        foreach (Point3D curPt in pPlane1)
                        {
                            double dist = segMidFold.P0.DistanceTo(curPt.ProjectTo(segMidFold));
                            if (dist < minDisExt)
                            {
                                ptInExt = curPt;
                                minDisExt = dist;
                            }

                            dist = segMidFold.P1.DistanceTo(curPt.ProjectTo(segMidFold));
                            if (dist < minDisSeg)
                            {
                                ptInSeg = curPt;
                                minDisSeg = dist;
                            }
                        }

                        if (ptInExt != (Point3D)null && ptInSeg != (Point3D)null)
                        {
                            lIntersections.Add(new Segment3D(ptInExt, ptInSeg));
                        }
                    }
                }
            }
            // Create segment if nothing has been found
            if (lIntersections.Count == 0)
            {
                // The fallback always yields both sides, but if only one side had enough hits a
                // single segment is returned.
                lIntersections.Add(new Segment3D(segMidFold.P0 - vYNew, segMidFold.P1 - vYNew));
                lIntersections.Add(new Segment3D(segMidFold.P0 + vYNew, segMidFold.P1 + vYNew));
            }

            return lIntersections;
        }

        //---------------------------------------------------------------------
        private int UpdateObject(ProcSurfaceObject obj, UnfoldObject ufObj, CustomEntity refSurf, Point3D p0Orig, Point3D p1Orig, double dYScale2)
        {
            // Maps an adapted flat outline into obj's frame: it picks a transformation, rewrites
            // obj's original edge points, then transforms the outline and rebuilds contours;
            // returns 0 on success and -1 when refSurf or its exterior edges are missing or no
            // transformation applies.
            int iRes = -1;

            if (refSurf != null && refSurf.ExtEdges != null)
            {
                // Works on a new CustomEntity built from refSurf; the hidden-extruded path passes
                // the same refSurf for both the neighbour and the extruded object.
                CustomEntity newUFSurf = new CustomEntity(refSurf);

                Transformation T = null;

                // The parent is recognised by name and takes the inverse of its own TBaseUF; its
                // edge points are not rewritten.
                if (obj.ObjectName == this._parentUF.GetObjectName())
                {
                    T = this._parentUF.TBaseUF.Clone() as Transformation;
                    T.Invert();
                }
		        else
		        {
                    ProcSurfaceObject parentObj = obj.GetParent();
                 
                    // For other objects T starts as a clone of a base transformation: the parent's
                    // for the fold, the neighbour's when ufObj is the same reference as _ngbUF,
                    // and the extruded object's otherwise.
                    if (obj.FoldingObject == true)			// current adapted object is folding surface
                    {
				        T = this._parentUF.TBaseUF.Clone() as Transformation;
                    }
                    else
                    {
				        if (ufObj == _ngbUF) 			    // current adapted object is a neighboor surface
                           T = this._ngbUF.TBaseUF.Clone() as Transformation;	
					    else                    			// current adapted object is an extruded surface
                           T = this._extrudedUF.TBaseUF.Clone() as Transformation;
                    }

                    Point3D p0Transformed = p0Orig.Clone() as Point3D;
                    Point3D p1Transformed = p1Orig.Clone() as Point3D;

                    // Invert changes T itself, so the edge points, and in the neighbour and
                    // bottom-surface extruded cases the later TransformBy too, use the inverse.
                    T.Invert();
                    p0Transformed.TransformBy(T);
                    p1Transformed.TransformBy(T);

                    if (obj.FoldingObject == true)			// current adapted object is folding surface
                    {
                        Vector3D vdN;
                        Point3D ptRef0, ptRef1;
                        Vector3D v01;

                        // With the top surface in use, the transformed points are swapped and
                        // moved back by the parent's oriented depth direction, the normal is
                        // negated and the contour reversed; otherwise the points keep their order
                        // and the normal is used as it is.
                        if (ufObj.UseTopSurface == true)		// current parent UF surface is at the top
                        {
                            Vector3D dirN = newUFSurf.Normal(0, 0);
                            vdN = -1.0 * dirN;

                            Vector3D orientedDepthDir = obj.GetParentOrientedDepthDirection();
                            obj.OrigEdgeP1 = p1Transformed - orientedDepthDir;
                            obj.OrigEdgeP2 = p0Transformed - orientedDepthDir;

                            ptRef1 = p1Orig.Clone() as Point3D;
                            ptRef0 = p0Orig.Clone() as Point3D;

                            v01 = -1 * obj.DepthDirection;

                            newUFSurf.ReverseContour();
                        }
                        else
                        {
                            obj.OrigEdgeP1 = p0Transformed;
                            obj.OrigEdgeP2 = p1Transformed;

                            Vector3D dirN = newUFSurf.Normal(0, 0);
                            vdN = 1.0 * dirN;

                            ptRef1 = p0Orig.Clone() as Point3D;
                            ptRef0 = p1Orig.Clone() as Point3D;

                            v01 = -1 * obj.DepthDirection;
                        }


                        // The alignment is built from three point pairs: the two unfolded edge
                        // ends against OrigEdgeP2 and OrigEdgeP1, and a point off the surface
                        // along vdN against a point one unit along -DepthDirection from
                        // OrigEdgeP1.
                        Point3D ptRef2 = ptRef1 + vdN;
				        v01.Normalize();
				        Point3D ptRef3 = obj.OrigEdgeP1 + v01;

				        T =  new Align3D(ptRef0, obj.OrigEdgeP2, ptRef1, obj.OrigEdgeP1, ptRef2, ptRef3);
                    }
                    else
                    {
                        // A neighbour keeps its OrigEdge points and the inverted base
                        // transformation; an extruded object on the top surface gets an Align3D
                        // built like the fold's, using its own depth direction.
                        if (ufObj != _ngbUF)					// current adapted object is not a neighboor
                        {
                            if (ufObj.UseTopSurface == true)		// current parent UF surface is at the top
                            {
                                Vector3D v01 = obj.DepthDirection;
                                obj.OrigEdgeP1 = p1Transformed - v01;
                                obj.OrigEdgeP2 = p0Transformed - v01;

                                Vector3D dirN = newUFSurf.Normal(0, 0);
                                Vector3D vdN = -1.0 * dirN;

                                Point3D ptRef1 = p1Orig.Clone() as Point3D;
                                Point3D ptRef0 = p0Orig.Clone() as Point3D;

                                Vector3D vndN = -1.0 * obj.DepthDirection;

                                Point3D ptRef2 = ptRef1 + vdN;
                                vndN.Normalize();
                                Point3D ptRef3 = obj.OrigEdgeP1 + vndN;

                                T = new Align3D(ptRef0, obj.OrigEdgeP2, ptRef1, obj.OrigEdgeP1, ptRef2, ptRef3);

                                newUFSurf.ReverseContour();
                            }
                            else
                            {
                                // Bottom-surface extruded objects take the transformed points in
                                // order and keep the inverted base transformation.
                                obj.OrigEdgeP1 = p0Transformed;
                                obj.OrigEdgeP2 = p1Transformed;
                            }
                        }
                    }
                }

                if (T == null)
                {
                    return iRes;
                }

                // Hidden objects only get CreateContours; the transformed outline is not applied
                // to them.
                if (obj.IsUnVisible())
                {
                    obj.CreateContours();
                }
                else
                {
                    newUFSurf.TransformBy(T);

                    // NB : This transformation has to be performed after the transformation T. 
                    // In all other case, we may face a loss of volume on solid generation due to vertices switching across the edges.
                    if (obj.FoldingObject == true)			// current adapted object is folding surface
                    {
                        double k1Angle = obj.GetCylindricalRadAngle();

                        // The fold strip is scaled non-uniformly relative to its edge segment by
                        // dYScale2 (k2 from Process), turning the 2R·tan(k/2) flat width into the
                        // arc length kR.
                        Segment3D foldAxis = new Segment3D(obj.OrigEdgeP1, obj.OrigEdgeP2);
                        newUFSurf.ScaleNonUniform(foldAxis, dYScale2);
                    }

                    if (newUFSurf == null || newUFSurf.ExtEdges == null)
                    {
                        return iRes;
                    }

                    #region Process 2D contours
                    // Contours are rebuilt from the transformed outline with an extrusion
                    // direction of tolerance length along DepthDirection; GetContoursExtrudedPart
                    // also returns updated edge points through tmpOrig and tmpDest.
                    GeometryUtils gu = new GeometryUtils(new List<CustomEntity>() { newUFSurf }, _dTolerance, ProcessType.ADAPTATION);
                    
                    Vector3D extDir = obj.DepthDirection.Clone() as Vector3D;
                    extDir.Length = this._dTolerance;

                    Point3D tmpOrig = obj.OrigEdgeP1;
                    Point3D tmpDest = obj.OrigEdgeP2;

                    CustomContour extCntExtrudedAdapt = null;
                    List<CustomContour> lIntCntExtrudedAdapt = null;
                    gu.GetContoursExtrudedPart(gu.Entities[0], gu.Entities[0], extDir, ref tmpOrig, ref tmpDest, null, ref extCntExtrudedAdapt, ref lIntCntExtrudedAdapt, true);
                    obj.ExtContourOrig = extCntExtrudedAdapt;
                    // ExtContourAdapt gets its own CustomContour built from the same exterior
                    // contour that ExtContourOrig holds.
                    obj.ExtContourAdapt = new CustomContour(extCntExtrudedAdapt);
                    obj.OrigEdgeP1 = tmpOrig;
                    obj.OrigEdgeP2 = tmpDest;

                    // Process holes
                    foreach (CustomContour curCnt in obj.IntContour)
                    {
                        // Existing interior contours with a ContourType other than NONE are
                        // appended to the newly computed holes; those of type NONE are dropped in
                        // favour of the recomputed list.
                        if (curCnt.ContourType != ContourType.NONE)
                        {
                            lIntCntExtrudedAdapt.Add(curCnt);                                    
                        }
                    }
                    obj.IntContour = lIntCntExtrudedAdapt;

                    #endregion
                }                 

                // Chamfer information is updated for hidden and visible objects alike, just before
                // success is reported.
                obj.UpdateChamferInformations();

                iRes = 0;
            }

            return iRes;
        }

        //---------------------------------------------------------------------
        private int Unfold(IList<ProcSurfaceObject> objects)
        {
            // Replaces _lUnfoldObj and adds one UnfoldObject per input object in input order;
            // returns 0, or -1 at the first object whose transformations or unfolded surface fail,
            // leaving _lUnfoldObj partly filled.
            int i;
            int iRes = 0;

            if (objects == null)
            {
                return -1;
            }

            _lUnfoldObj = new List<UnfoldObject>();

            // lv_iTableCount equals the number of objects already processed, so a parent is only
            // found when it comes earlier in the list; DoWork and Process put the parent first.
            int lv_iTableCount = 0;

            for (i = 0; i < objects.Count; i++)
            {
                _lUnfoldObj.Add(new UnfoldObject(objects[i], false));

                UnfoldObject parentUF = null;
                int j;

                if (_lUnfoldObj[i].GetParentObjectName() != null)
                {
                    j = 0;
                    while (j < lv_iTableCount)
                    {
                        if (_lUnfoldObj[i].GetParentObjectName().Equals(_lUnfoldObj[j].GetObjectName()))
                        {
                            parentUF = _lUnfoldObj[j];
                            break;
                        }
                        j++;
                    }
                }

                // RScale maps a fold's arc length k·R to the flat width 2R·tan(k/2); for R = 2 and
                // k = π/2 it is 4 / 3.1416 ≈ 1.273, and it stays 1 for non-folding objects.
                double RScale = 1.0;
                if (_lUnfoldObj[i].BFoldingObject == true)
                {
                    string parentName = objects[i].ParentBlockName;
                    double kRadAngle = objects[i].GetCylindricalRadAngle();
                    RScale = ((2.0 * objects[i].Radius * Math.Tan(kRadAngle / 2)) / (kRadAngle * objects[i].Radius));
                }

                _lUnfoldObj[i].UpdateFoldedSurfaceAndVertices(objects[i], parentUF, RScale);
                // Blocks get no parent for their unfolded P1/P2, and the second argument is true
                // only for AXIAL objects.
                _lUnfoldObj[i].UpdateUnfoldedP1P2(((objects[i].ObjectType == (int)ObjectType.BLOCK) ? null : parentUF), (objects[i].ObjectType == (int)ObjectType.AXIAL));

                j = _lUnfoldObj[i].UpdateTransformations();
                if (j == -1)
                {
                    // A hidden object with a parent takes the parent's TBaseUF when its own
                    // transformations cannot be computed; any other object aborts the unfold.
                    if (objects[i].IsUnVisible() && (parentUF != null))
                    {
                        _lUnfoldObj[i].TBaseUF = parentUF.TBaseUF;
                    }
                    else
                    {
                        return -1;
                    }
                }

                j = _lUnfoldObj[i].UpdateUnfoldedSurface();
                if (j == -1)
                {
                    return -1;
                }

                lv_iTableCount++;
            }

            return iRes;
        }
        #region UpdateProgressBar
        /// <summary>
        /// Wrapper to the BackGroundWorker
        /// </summary>
        private void UpdateProgressBar()
        {
            // Reports _iComputedEntities out of _iNbEntities with the current message and then
            // checks for cancellation.
            UpdateProgress(_iComputedEntities, _iNbEntities, _sProgressBarMsg, _worker, false);

            // Cancel if user requested to
            Cancelled(_worker, _doWorkEventArgs);
        }

        /// <summary>
        /// Same as the wrapper above, but with an explicit value and maximum instead of the edit
        /// counters.
        /// </summary>
        private void UpdateProgressBar(int iValue, int iMax)
        {
            UpdateProgress(iValue, iMax, _sProgressBarMsg, _worker, false);

            // Cancel if user requested to
            Cancelled(_worker, _doWorkEventArgs);
        }
        #endregion

        #region WorkCompleted
        /// <summary>
        /// This function is run in the main thread and can be called after DoWork has ended.  Do not lengthy calculations in 
        /// this function.
        /// </summary>
        /// <param name="viewportLayout">The view</param>
        protected override void WorkCompleted(devDept.Eyeshot.Environment viewportLayout)     // Don't forget to restore the actual view
        {
            // In batch mode nothing is redrawn; otherwise the viewport is reset, all objects are
            // redrawn, and curved entities are regenerated with 0.01 and an angle of 30° given in
            // radians (π/6 ≈ 0.5236).
            if (!UserMode.BatchModeIsRunning)
            {
                ((DesignViewport)ProcSurfaceObjectList.SingleViewportLayout).Reset(false);
                Display.RedrawAllObjects(EXPORT_TYPE.EXPORT_NO, false);

                ((DesignViewport)ProcSurfaceObjectList.SingleViewportLayout).Entities.RegenAllCurved(0.01, 30.0 * (Math.PI/180));
            }
        }
        #endregion
    }
}
