/*
 * Unfolds a chain of sheet-metal surface objects into a flat drawing in an Eyeshot viewport.
 * Initialize walks the input objects in list order, finds each object's parent among those already
 * processed, maps its folded surface into the XY plane with a per-object alignment transformation,
 * and emits its outline, internal contours, fold lines, building lines and VE contact lines.
 * Outline edges are not drawn at once: they are queued in a shared static edge list, which the
 * hole-in-fold handlers may edit, and ComputeViewportIntersections then merges that list into the
 * viewport, retyping or splitting edges that coincide with ones already shown. Per-object state
 * must be set by UpdateFoldedSurfaceAndVertices, UpdateUnfoldedP1P2, UpdateTransformations and
 * UpdateUnfoldedSurface in that order, because each step reads what the one before it stored, and
 * a child reads its parent's results. CheckObjects and GetAnglesAndRadius derive signed fold
 * angles and the part's orientation from the same object list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using devDept.Eyeshot;

using devDept.Eyeshot.Entities;
using RalnefenUnfoldResources;
using UnfoldFileFormat;
using UnfoldSettings;
using devDept.Geometry;
using Curve = devDept.Eyeshot.Entities.Curve;
using Entity = devDept.Eyeshot.Entities.Entity;
using Surface = devDept.Eyeshot.Entities.Surface;
using Transformation = devDept.Geometry.Transformation;

namespace ZenriVo
{
    /// <summary>
    /// Unfold core, class containing unfold object functionality
    /// </summary>
    internal class UnfoldObject
    {
        #region Singleton

        /// <summary>
        /// Backing delegate for the unfoldingComputing event; UpdateMainProgressBar invokes it
        /// directly when it is non-null.
        /// </summary>
        static private UnfoldingComputingEventHandler ch;
        public static event UnfoldingComputingEventHandler unfoldingComputing
        {
            // Lock-free subscribe: the combined delegate is built from a snapshot and published
            // with CompareExchange, and the loop retries if another thread changed the field
            // between the read and the exchange.
            add
            {
                UnfoldingComputingEventHandler ch2;
                UnfoldingComputingEventHandler ch3 = ch;
                do
                {
                    ch2 = ch3;
                    UnfoldingComputingEventHandler ch4 = ch2 + value;
                    ch3 = System.Threading.Interlocked.CompareExchange(ref ch, ch4, ch2);
                } while (ch3 != ch2);
            }
            // Same compare-and-retry loop as add, but it removes the handler from the snapshot
            // before publishing the result.
            remove
            {
                UnfoldingComputingEventHandler ch2;
                UnfoldingComputingEventHandler ch3 = ch;
                do
                {
                    ch2 = ch3;
                    UnfoldingComputingEventHandler ch4 = ch2 - value;
                    ch3 = System.Threading.Interlocked.CompareExchange(ref ch, ch4, ch2);
                } while (ch3 != ch2);
            }
        }

        /// <summary>
        /// Viewport that receives every drawn entity; Initialize and Reset assign it, and all
        /// static drawing helpers write into it.
        /// </summary>
        static private UnfoldViewport _viewport;
        static private System.Drawing.Color color;
        /// <summary>
        /// Number of input objects for the current Initialize run; UpdateUnfoldedP1P2 also uses it
        /// as the bound when it scans unfoldingObjList.
        /// </summary>
        static private int iNbObjects;
        /// <summary>
        /// Count of objects whose unfolding succeeded so far. The parent search in Initialize only
        /// looks at list entries below this count.
        /// </summary>
        static private int iNbObjectsComputed;
        /// <summary>
        /// One UnfoldObject per input object, in input order, so index i here matches index i of
        /// the input list and of ProcSurfaceObjectList.ProcSurfObj.
        /// </summary>
        static private IList<UnfoldObject> unfoldingObjList;

        static internal IList<UnfoldObject> UnfoldingObjList
        {
            get { return unfoldingObjList; }
            set { unfoldingObjList = value; }
        }

        /// <summary>
        /// Fixed tolerance, set to 0.1 by Initialize, used for minimum line lengths and for the
        /// endpoint matching in ComputeEmb.
        /// </summary>
        static private double _dDrawingTolerance;
        /// <summary>
        /// Edges waiting to be merged into the viewport. AddEntitiesToUnfoldViewportSub appends to
        /// it, the hole-in-fold handlers replace items in it, and ComputeViewportIntersections
        /// drains it at the end of Initialize.
        /// </summary>
        private static List<CompositeCurve> _lTemporaryEdges;
        /// <summary>
        /// Running total of holes found inside VE contact areas during one Initialize run; it
        /// drives the warning shown at the end.
        /// </summary>
        private static int _iNbHolesInVeContactArea;
        private static Plane unfoldingPlane;

        /// <summary>
        /// Runs the whole unfold: it resets the shared state, unfolds each object against its
        /// parent, draws its contours and fold lines, merges the queued edges, and reports hole
        /// warnings. It returns -1 when objects is null or an object's original edge is shorter
        /// than the tolerance, and 0 otherwise.
        /// </summary>
        public static int Initialize(UnfoldViewport unfoldingViewport, System.Drawing.Color entityColor, IList<ProcSurfaceObject> objects)
        {
            int i, j;
            int iReturn = 0;
            // The local tolerance from UserMode is used for the degenerate-edge test and for the
            // circle flip below; the static drawing tolerance is a separate fixed value.
            double dDrawingTolerance = UserMode._dTolerance;
            _dDrawingTolerance = 0.1;
            _lTemporaryEdges = new List<CompositeCurve>();
            _iNbHolesInVeContactArea = 0;
            _viewport = unfoldingViewport;
            // The viewport and its layers are reset before the null check, so a null object list
            // still leaves an empty viewport behind.
            _viewport.Reset();
            ViewportManager.InitLayers(unfoldingViewport);

            if (objects == null)
                return -1;

            // iNbObjectsComputed restarts at zero, so parent lookup in this run only sees objects
            // unfolded in this run.
            iNbObjects = objects.Count;
            unfoldingObjList = new List<UnfoldObject>();
            color = System.Drawing.Color.Black;
            iNbObjectsComputed = 0;

            unfoldingPlane = Plane.XY;
            UnfoldingComputingEventArgs args = new UnfoldingComputingEventArgs();
            // In batch mode the progress bar is never touched; otherwise it starts at 0.
            if (!UserMode.BatchModeIsRunning)
            {
                args.iComputing = 0;
                UpdateMainProgressBar(args);
            }
            // Integer percent per successful object; with 3 objects each step adds 33, so the bar
            // peaks at 99 before it is reset to 0 at the end.
            int iProgress = 100 / iNbObjects;


            List<double> lAngles = null;
            // Signed fold angles are only needed when fold lines must show their direction;
            // lAngles stays null otherwise and is only indexed under the same setting.
            if (SettingsManager.NeedOrientedFoldingLine)
            {
                List<double> lRadius;
                List<double> lVe;
                List<bool> bObjectOrientationInfo;
                GetAnglesAndRadius(out lAngles, out lRadius, out lVe, out bObjectOrientationInfo);
            }

            // Starts at -1 so that, after the first folding object is counted, it equals that
            // object's index in lAngles, which holds one entry per folding object.
            int iNbFoldingObjects = -1;
            for (i = 0; i < iNbObjects; i++)
            {
                List<CompositeCurve> lInterHoles = new List<CompositeCurve>();

                if (objects[i].FoldingObject)
                    iNbFoldingObjects++;

                // A zero-length original edge would give a degenerate alignment, so the whole run
                // stops here with -1.
                if (objects[i].OrigEdgeP1.DistanceTo(objects[i].OrigEdgeP2) < dDrawingTolerance)
                    return -1;

                // The second argument true makes the constructor size a folding object's unfolded
                // width with the bend-factor formula instead of the tangent formula.
                unfoldingObjList.Add(new UnfoldObject(objects[i],true));
                UnfoldObject parent = null;
                j = 0;

                // The parent must be one of the first iNbObjectsComputed entries. If no match is
                // found, j ends equal to that count and the object is skipped without drawing,
                // although it stays in the list.
                if (unfoldingObjList[i].GetParentObjectName() != null)
                {
                    for (j = 0; j < iNbObjectsComputed; j++)
                    {
                        if (unfoldingObjList[i].GetParentObjectName().Equals(unfoldingObjList[j].GetObjectName()))
                        {
                            parent = unfoldingObjList[j];
                            break;
                        }
                    }
                    if (j == iNbObjectsComputed )
                        continue;
                }
                double dYScale = 1.0;
                // dYScale stretches a folding object's surface across the bend. For radius 2,
                // factor 0.4 and thickness 1 it gives (2 + 0.4 × 1) / 2 = 1.2. The Max in the
                // divisor keeps a near-zero radius from producing a huge ratio.
                if (unfoldingObjList[i].bFoldingObject && objects[i].ObjectType != Profirst_Unfold_Lib2018.ObjectType.SurfaceFolding)
                {
                    string stemp = objects[i].ParentBlockName;
                    ProcSurfaceObjectList.getProcSurfObjIndex(stemp);

                    if (objects[i].ModifiedRadius > -1)
                    {
                        // A modified radius takes its factor from MathUtils, and a nominal radius
                        // takes it from the material table; the ratio formula is the same in both
                        // branches.
                        double dYFactor = MathUtils.ComputeKFactor(objects[i]);
                        dYScale = (objects[i].Radius + dYFactor * objects[i].SheetThickness) / Math.Max(objects[i].Radius, 10 * CustomLib3D._dTolerance / objects[i].GetCylindricalRadAngle());
                    }
                    else
                    {
                        double dYFactor = MaterialUtilities.ComputeKFactor(objects[i].MaterialType,
                            objects[i].SheetThickness, objects[i].Radius);
                        dYScale = (objects[i].Radius + dYFactor * objects[i].SheetThickness) / Math.Max(objects[i].Radius, 10 * CustomLib3D._dTolerance / objects[i].GetCylindricalRadAngle());
                    }
                }

                // The steps run in a fixed order: folded surface and points, then unfolded points
                // (which read the parent's unfolded points and transform), then the alignment
                // transform. A failure at any step leaves iReturn1 at -1.
                int iReturn1 =
                    unfoldingObjList[i].UpdateFoldedSurfaceAndVertices(objects[i], parent, dYScale);
                if (iReturn1 > -1)
                {
                    // SurfaceFolding objects get no parent here, so their unfolded edge is placed
                    // as a root edge; the second argument marks the VEInteriorFolding case.
                    unfoldingObjList[i]
                        .UpdateUnfoldedP1P2(objects[i].ObjectType == Profirst_Unfold_Lib2018.ObjectType.SurfaceFolding ? null:parent, objects[i].ObjectType == Profirst_Unfold_Lib2018.ObjectType.VEInteriorFolding);
                    iReturn1 = unfoldingObjList[i].UpdateTransformations();
                }

                // On failure, an invisible object that has a parent borrows the parent's
                // transformation and counts as computed, so its children can still be placed; any
                // other failure ends the loop and leaves the rest of the objects unprocessed.
                if (iReturn1 == -1)
                {
                    if (objects[i].IsUnVisible() && parent != null)
                    {
                        UnfoldingObjList[i]._tBaseUF = parent._tBaseUF;
                        iNbObjectsComputed++;
                    }
                    else
                        break;
                }

                // After a failed transformation step no unfolded surface has been created, so this
                // returns -1 and the object draws nothing.
                iReturn1 = unfoldingObjList[i].UpdateUnfoldedSurface();

                if (iReturn1 != -1)
                {
                    devDept.Eyeshot.Entities.Line foldingCenterLine;
                    List<devDept.Eyeshot.Entities.Line> lFoldingVeContactLines;
                    double dCrackOblongWidth;
                    // Only non-folding objects whose parent is a folding object produce lines
                    // here; the out lists come back empty otherwise.
                    unfoldingObjList[i].DisplayFoldingLines(lAngles, iNbFoldingObjects, out lInterHoles, out foldingCenterLine, out lFoldingVeContactLines, out dCrackOblongWidth);

                    // Invisible objects still take part in placement and fold lines, but their
                    // outline and contours are not drawn.
                    if (!objects[i].IsUnVisible()) {
                        AddEntitiesToUnfoldViewport(unfoldingObjList[i]._unfoldedSurf, ViewportManager._sMainLayerName, unfoldingObjList, i);
                        
                        // Contours are marked against the face that was unfolded; a contour
                        // machined from the other face gets the dashed "fSinkingPattern" line
                        // type.
                        bool bUseBottomSurface = !unfoldingObjList[i].bUseTopSurface;
                        foreach (CustomContour contour in objects[i].IntContour) {
                        
                            // Each contour kind clones its curve before transforming it, so the
                            // source object's contour keeps its folded coordinates.
                            if ((contour.ContourType == ContourType.PatternFromTop) ||
                                (contour.ContourType == ContourType.PatternFromBottom)) {
                               CompositeCurve newCC = contour.CompositeCurve.Clone() as CompositeCurve; 
                               newCC.TransformBy(unfoldingObjList[i]._tBaseUF);
                               // bUseSurface is true when the contour's side is opposite to the
                               // unfolded face, for example a FromTop pattern while the bottom
                               // face is used; only a false value switches the line type.
                               bool bUseSurface = (bUseBottomSurface && contour.ContourType == ContourType.PatternFromTop)  || 
                                                 (!bUseBottomSurface && contour.ContourType == ContourType.PatternFromBottom);
                                             
                               newCC.ColorMethod = colorMethodType.byEntity;
                               newCC.Color = UnfoldSettings.LineTypesManager.GetColor(UnfoldSettings.eLineType.Engraving);
                               newCC.LineTypeMethod = colorMethodType.byEntity;
                               if (!bUseSurface) {
                                 newCC.LineTypeName = "fSinkingPattern";
                               }
                               AddEntitiesToUnfoldViewport(newCC, ViewportManager._sMainLayerName, unfoldingObjList, i, false);
                            } else if ((contour.ContourType == ContourType.PinnedBumpPeakFromTop) ||
                                (contour.ContourType == ContourType.PinnedBumpPeakFromBottom)) {
                               // Pinned bump peaks on a folding object are first moved from the
                               // original edge start to the nearer folded edge point, then
                               // stretched by the same dYScale as the surface, so they follow the
                               // bend's scaling.
                               CompositeCurve newCC = contour.CompositeCurve.Clone() as CompositeCurve;
                               if (unfoldingObjList[i].bFoldingObject) {
                                 Vector3D oVector;
                                 if (objects[i].OrigEdgeP1.DistanceTo(unfoldingObjList[i].P1Folded) < objects[i].OrigEdgeP1.DistanceTo(unfoldingObjList[i].P2Folded))
                                   oVector = new Vector3D(objects[i].OrigEdgeP1, unfoldingObjList[i].P1Folded);
                                 else
                                   oVector = new Vector3D(objects[i].OrigEdgeP1, unfoldingObjList[i].P2Folded);
                                 Translation trans = new Translation(oVector);
                                 Segment3D seg = new Segment3D(unfoldingObjList[i].P1Folded, unfoldingObjList[i].P2Folded);
                                 newCC.TransformBy(trans);
                                 // The stretch runs perpendicular to the folded P1–P2 segment,
                                 // which matches the ScaleNonUniform call on the folded surface in
                                 // UpdateFoldedSurfaceAndVertices.
                                 newCC = CustomLib2D.ScaleNonUniform(newCC, seg, dYScale);
                                 newCC.TransformBy(unfoldingObjList[i]._tBaseUF);
                               } else 
                                 newCC.TransformBy(unfoldingObjList[i]._tBaseUF);
                                        
                               bool bUseSurface = bUseBottomSurface && contour.ContourType== ContourType.PinnedBumpPeakFromTop ||  
                                                  !bUseBottomSurface && contour.ContourType== ContourType.PinnedBumpPeakFromBottom;
                                             
                               newCC.ColorMethod = colorMethodType.byEntity;
                               newCC.Color = UnfoldSettings.LineTypesManager.GetColor(UnfoldSettings.eLineType.Transfer);
                               if (!bUseSurface) {
                                 newCC.LineTypeMethod = colorMethodType.byEntity;
                                 newCC.LineTypeName = "fSinkingPattern";
                               }
                               AddEntitiesToUnfoldViewport(newCC, ViewportManager._sMainLayerName, unfoldingObjList, i, false);
                            } else if ((contour.ContourType == ContourType.PatternBorderFromTop) ||
                                (contour.ContourType == ContourType.PatternBorderFromBottom)) {
                               CompositeCurve newCC = contour.CompositeCurve.Clone() as CompositeCurve;
                               newCC.TransformBy(unfoldingObjList[i]._tBaseUF);
                               bool bUseSurface = (bUseBottomSurface && contour.ContourType == ContourType.PatternBorderFromTop)  || 
                                                 (!bUseBottomSurface && contour.ContourType == ContourType.PatternBorderFromBottom);

                               newCC.ColorMethod = colorMethodType.byEntity;
                               newCC.Color = UnfoldSettings.LineTypesManager.GetColor(UnfoldSettings.eLineType.Sink);
                               if (!bUseSurface) {
                                 newCC.LineTypeMethod = colorMethodType.byEntity;
                                 newCC.LineTypeName = "fSinkingPattern";
                               }
                               AddEntitiesToUnfoldViewport(newCC, ViewportManager._sMainLayerName, unfoldingObjList, i, false);
                            } else if ((contour.ContourType == ContourType.PinnedBumpContourFromTop) ||
                                (contour.ContourType == ContourType.PinnedBumpContourFromBottom)) {
                               CompositeCurve newCC = contour.CompositeCurve.Clone() as CompositeCurve;
                               newCC.TransformBy(unfoldingObjList[i]._tBaseUF);
                               bool bUseSurface = bUseBottomSurface && contour.ContourType== ContourType.PinnedBumpContourFromTop ||  
                                                  !bUseBottomSurface && contour.ContourType== ContourType.PinnedBumpContourFromBottom;

                               newCC.ColorMethod = colorMethodType.byEntity;
                               newCC.Color = UnfoldSettings.LineTypesManager.GetColor(UnfoldSettings.eLineType.Pressfit);
                               if (!bUseSurface) {
                                 newCC.LineTypeMethod = colorMethodType.byEntity;
                                 newCC.LineTypeName = "fSinkingPattern";
                               }
                               AddEntitiesToUnfoldViewport(newCC, ViewportManager._sMainLayerName, unfoldingObjList, i, false);
                            } else if ((contour.ContourType == ContourType.HoleContourFromTop) ||
                                (contour.ContourType == ContourType.HoleContourFromBottom)) {
                              // Hole contours are drawn as a three-quarter arc (3π/2 radians) of
                              // the source circle's center and radius; the code reads the first
                              // curve as a Circle.
                              Circle orgCircle = contour.CompositeCurve.CurveList[0] as Circle;
                              Arc newArc = new Arc(orgCircle.Plane, orgCircle.Center, orgCircle.Radius, 3 * Math.PI / 2);
                              CompositeCurve newCC = CustomLib2D.CreateCompositeCurve(newArc);
                            
                              newCC.TransformBy(unfoldingObjList[i]._tBaseUF);
                              bool bUseSurface = (bUseBottomSurface && contour.ContourType == ContourType.HoleContourFromTop)  || 
                                                 (!bUseBottomSurface && contour.ContourType== ContourType.HoleContourFromBottom);

                              newCC.ColorMethod = colorMethodType.byEntity;
                              newCC.Color = UnfoldSettings.LineTypesManager.GetColor(UnfoldSettings.eLineType.Hole);
                              if (!bUseSurface) {
                                 newCC.LineTypeMethod = colorMethodType.byEntity;
                                 newCC.LineTypeName = "fSinkingPattern";
                              }
                              AddEntitiesToUnfoldViewport(newCC, ViewportManager._sMainLayerName, unfoldingObjList, i, false);

                            } else if (contour.ContourType == ContourType.SurfaceContour) {
                               // Surface contours are tagged "stamped" so that
                               // AddEntitiesToUnfoldViewport sends them to ComputeEmb, which turns
                               // matching outline edges into plain lines.
                               CompositeCurve newCC = contour.CompositeCurve.Clone() as CompositeCurve;
                               if (unfoldingObjList[i].bFoldingObject) {
                                 if (!ProcSurfaceObjectList.ProcSurfObj[i].IsInteriorParentOriented()) {
                                   newCC.Translate(-1 * ProcSurfaceObjectList.ProcSurfObj[j].DepthDirection);
                                 }
                               }
                               newCC.TransformBy(unfoldingObjList[i]._tBaseUF);
                               newCC.EntityData = new SurfaceProperties("stamped");
                               AddEntitiesToUnfoldViewport(newCC, ViewportManager._sMainLayerName, unfoldingObjList, i, false);
                            }
                        }
                    }

                    // Holes found in the VE contact area are handled now, before the queued edges
                    // are merged, because the handlers replace those holes' edges inside the
                    // temporary edge list.
                    if (lInterHoles.Count > 0) {
                        UpdateHolesInFold(lInterHoles, foldingCenterLine, lFoldingVeContactLines, dCrackOblongWidth);
                    }
                    // Only objects that produced an unfolded surface are counted, which widens the
                    // range the parent search of later objects can see.
                    iNbObjectsComputed++;

                    if (!UserMode.BatchModeIsRunning)
                    {
                        args.iComputing += iProgress;
                        UpdateMainProgressBar(args);
                    }
                }
            }
            // Merges every queued outline edge into the viewport once all objects are processed,
            // so coincident edges of neighbouring objects can be found against each other.
            ComputeViewportIntersections();

            #region Correcting folding objects normal straight in view port
            // Unless CallerApp equals the string tested here, circles whose normal points along -Z
            // are flipped so every circle in the flat view faces +Z.
            if (UnfoldSettings.ApplicationContext.CallerApp != "PROFIRST")
            {
                for (i = 0; i < _viewport.Entities.Count; i++)
                {
                    if (_viewport.Entities[i].GetType().Name == "CompositeCurve")
                    {
                        CompositeCurve entity = _viewport.Entities[i] as CompositeCurve;
                        if ((entity.CurveList.Count == 1) && (entity.CurveList[0].GetType().Name == "Circle"))
                        {
                            Circle c2 = entity.CurveList[0] as Circle;
                            // Two unit normals count as opposite when the distance between the
                            // circle's axis and -Z is below the tolerance.
                            if (CustomLib3D.DistanceTo(c2.Plane.AxisZ, -1 * Vector3D.AxisZ) < dDrawingTolerance)
                                c2.Plane.Flip();
                        }
                    }
                    else if (_viewport.Entities[i].GetType().Name == "Circle")
                    {
                        Circle c = _viewport.Entities[i] as Circle;
                        if (CustomLib3D.DistanceTo(c.Plane.AxisZ, -1 * Vector3D.AxisZ) < dDrawingTolerance)
                            c.Plane.Flip();
                    }
                }
            }
            #endregion 
            string tempstr;

            #region Logging Holes in VE contact area Warning
            // HoleInFoldProcess values 0 and 1 produce a warning, and any other value produces an
            // info line in batch mode only; in interactive mode the message box also depends on
            // its own setting.
            if (_iNbHolesInVeContactArea > 0)
            {
                if (SettingsManager.UnfoldFileHoleInFoldProcess == 0 || SettingsManager.UnfoldFileHoleInFoldProcess == 1)
                {
                    // The message starts with the hole count, for example "2 " followed by the
                    // localized text.
                    tempstr = _iNbHolesInVeContactArea + " " + (SettingsManager.UnfoldFileHoleInFoldProcess == 0 ? LocalizationResources.WarningHoleInVeContactArea : LocalizationResources.WarningHoleNotCutInVeContactArea);
                    if (UserMode.BatchModeIsRunning)
                    BatchMode.AddCurrentPartWarning(tempstr);
                    else
                    {
                        if (SettingsManager.DisplayWarningMessageHolesInVeContactArea) 
                            MessageBox.Show(tempstr, LocalizationResources.Warning, MessageBoxButtons.OK);
                    }
                }
                else if (UserMode.BatchModeIsRunning)
                {
                    tempstr = _iNbHolesInVeContactArea + " " + LocalizationResources.InfoHoleProcessedInVeContactArea;
                    BatchMode.AddCurrentPartWarning(tempstr);
                }
            }
            #endregion 
            // Batch mode reports the part; interactive mode resets the progress bar to 0.
            if (UserMode.BatchModeIsRunning)
                BatchMode.ReportCurrentPart();
            else
            {
                args.iComputing = 0;
                UpdateMainProgressBar(args);
            }
            return iReturn;
        }

        /// <summary>
        /// Builds the fold center line, the two building lines and the two VE contact lines for a
        /// flat object that follows a fold, collects holes lying in the contact area, and draws the
        /// lines as the settings allow. The out values stay empty or null for folding objects, for
        /// objects without a parent, and when the parent is not a folding object.
        /// </summary>
        private void DisplayFoldingLines(List<double> lAngles, int iNbFoldingObjects, out List<CompositeCurve> lInterHoles,out devDept.Eyeshot.Entities.Line lFoldingCenterLine, out List<devDept.Eyeshot.Entities.Line> lFoldingVeContactLines, out double dCrackOblongWidth)
        {
            lFoldingCenterLine = null;
            dCrackOblongWidth = 0.0;
            
            List<Line> lFoldingBuildingLines = new List<Line>();
            lFoldingVeContactLines = new List<Line>();
            lInterHoles = new List<CompositeCurve>();

            if (bFoldingObject)
                return;
            int iObjectIndexInPSList = ProcSurfaceObjectList.getProcSurfObjIndex(sObjectName);
            // The parent index comes from the input list; it doubles as an index into
            // unfoldingObjList because both lists share order.
            int iParentIndex = ProcSurfaceObjectList.getProcSurfParentIndex(sObjectName);
            if (iParentIndex < 0)
                return;
            UnfoldObject parent = unfoldingObjList[iParentIndex];

            // construction of common data to display
            Point3D pA1 = parent.P1Unfolded.Clone() as Point3D;
            Point3D pA2 = parent.P2Unfolded.Clone() as Point3D;

            Point3D pInt1 = null, pInt2 = null;

            UnfoldObject iNeighborObj = null;
            UnfoldObject iNeighborObj2 = null;
            
            // Only a fold parent has a bend zone to mark, so all geometry below is computed only
            // in that case.
            if (parent.bFoldingObject)
            {
                List<CustomEntity> ce_list;
                ce_list = new List<CustomEntity>();
               
                // The oblong width for crack handling is either the parent's unfolded bend width
                // or half the first object's sheet thickness rounded up; a thickness of 3 gives 2.
                dCrackOblongWidth = SettingsManager.UnfoldFileHoleInFoldCrackSetOblongWidthToUnfoldedLength ?
                    parent._vUnfoldedDirection.Length :
                    Math.Ceiling(UnfoldingObjList[0].dSheetThickness / 2.0);

                // ce_list collects the unfolded surfaces that surround the bend (the fold itself,
                // the fold's parent, and this object or a neighbor) so the lines are clipped to
                // real material.
                ce_list.Add(parent.UnfoldedSurf);
                // looking for parent surface
                int iParentParentIndex =
                    ProcSurfaceObjectList.getProcSurfParentIndex(parent.sObjectName);
                if (iParentParentIndex > -1)
                {
                    iNeighborObj = unfoldingObjList[iParentParentIndex];
                    ce_list.Add(iNeighborObj.UnfoldedSurf);
                }

                // looking for the neighbor of the current object
                if (ProcSurfaceObjectList.ProcSurfObj[iObjectIndexInPSList].IsUnVisible())
                {
                    // For an invisible object, the neighbor is the object found next to its
                    // original edge, if that index is in range; a visible object uses itself.
                    ProcSurfaceObject currentObj = ProcSurfaceObjectList.ProcSurfObj[iObjectIndexInPSList];
                    int iNeighborIndex = ProcSurfaceObjectList.detectNeighboorAt(currentObj,
                        new Segment3D(currentObj.OrigEdgeP1, currentObj.OrigEdgeP2));
                    if (iNeighborIndex > -1 && iNeighborIndex < unfoldingObjList.Count)
                    {
                        iNeighborObj2 = unfoldingObjList[iNeighborIndex];
                        ce_list.Add(iNeighborObj2.UnfoldedSurf);
                    }
                }
                else
                {
                    iNeighborObj2 = this;
                    ce_list.Add(UnfoldedSurf);
                }

                // The center line runs through the middle of the parent's unfolded width, offset
                // half of _vUnfoldedDirection from the parent's unfolded edge.
                pInt1 = pA1 + 0.5 * parent._vUnfoldedDirection;
                pInt2 = pA2 + 0.5 * parent._vUnfoldedDirection;
                // The infinite center line is clipped to the fold's surface; if it does not cross
                // the surface, the unclipped segment is kept.
                lFoldingCenterLine =
                    ComputeIntersection(parent._unfoldedSurf, pInt1, pInt2,false);
                if (lFoldingCenterLine==null)
                  lFoldingCenterLine=new Line(pInt1, pInt2);

                // building line display
                #region Computing extend length
                ProcSurfaceObject obj =
                    ProcSurfaceObjectList.ProcSurfObj[iParentIndex];
                // Half the bend width sets where the building lines sit. With a modified radius it
                // is half the arc length θ(R + k·t); for θ = π/2, R = 2, k = 0.4, t = 1 that gives
                // about 1.88.
                double dDelta = 0.5 * parent._vUnfoldedDirection.Length;
                if (obj != null && obj.ModifiedRadius > -1)
                {
                    double dYFactor = MaterialUtilities.ComputeKFactor(obj.MaterialType, obj.SheetThickness,
                        obj.ModifiedRadius);
                    dDelta = 0.5 * obj.GetCylindricalRadAngle() * (obj.ModifiedRadius + dYFactor * obj.SheetThickness);
                }
                #endregion 
                // ComputeBuildingLines offsets the edge by half the width ± dDelta, so with the
                // default dDelta the two lines fall on the bend's start and end.
                lFoldingBuildingLines = ComputeBuildingLines(pA1, pA2, parent._vUnfoldedDirection, dDelta, ce_list);

                List<VELineSettings> veSettings = SettingsManager.GetVESettings(false,
                    dSheetThickness, true);
                double myVE = 0;
                // The VE width is looked up by inner radius: the first settings row whose radius
                // matches within the tolerance wins, and with no match the width defaults to eight
                // times the thickness (16 for t = 2).
                double myIR = obj.ModifiedRadius > -1 ? obj.ModifiedRadius : obj.Radius;
                foreach (VELineSettings line in veSettings)
                {
                    if (Math.Abs(line._dIR - myIR) < UserMode._dTolerance)
                    {
                        myVE = line._dVE;
                        break;
                    }
                }
                if (myVE == 0)
                    myVE = 8.0 * obj.SheetThickness;
                
                if (myVE > 0)
                {
                    // The contact lines sit half the VE width, rounded up, on each side of the
                    // center; a VE of 16 gives an offset of 8.
                    dDelta = Math.Ceiling(myVE / 2.0);
                    lFoldingVeContactLines = ComputeVeContactLines(pA1, pA2, parent._vUnfoldedDirection, dDelta, ce_list, lFoldingBuildingLines, lFoldingCenterLine);
                }
                // The lines are built by ComputeVeContactLines only when myVE is positive;
                // otherwise the list stays empty and no hole search runs.
                if (lFoldingVeContactLines.Count > 0)
                {
                    lInterHoles =
                        CheckHoles(lFoldingVeContactLines,iNeighborObj,parent,iNeighborObj2);
                    // The holes are added to the static total that Initialize reports after all
                    // objects are done.
                    _iNbHolesInVeContactArea += lInterHoles.Count;
                }
            }
            //Drawing:
            if (SettingsManager.UnfoldFileDrawFoldingLines && lFoldingCenterLine!=null)
            {
                lFoldingCenterLine.ColorMethod = colorMethodType.byEntity;
                lFoldingCenterLine.Color = UnfoldSettings.LineTypesManager.GetColor(eLineType.Fold);
                // A negative signed angle marks a fold in the other direction, which is drawn with
                // the "DASHED2" line type.
                if (SettingsManager.NeedOrientedFoldingLine)
                {
                    if (lAngles[iNbFoldingObjects] < 0)
                    {
                        lFoldingCenterLine.LineTypeMethod = colorMethodType.byEntity;
                        lFoldingCenterLine.LineTypeName = "DASHED2";
                    }
                }
                // bForce makes the add bypass the color tests, and a Line is added directly, so
                // the -1 object index is never read.
                AddEntitiesToUnfoldViewport(lFoldingCenterLine, ViewportManager._sMainLayerName, unfoldingObjList, -1,true);
            }
            if (SettingsManager.UnfoldFileDrawBuildingLines)
            {
                for (int i = 0; i < lFoldingBuildingLines.Count; i++)
                {
                    Entity ent = lFoldingBuildingLines[i];
                    if (ent != null)
                    {
                        // Building lines are retyped as Simple before they are added.
                        CustomLib2D.ChangeLineType(ref ent, UnfoldSettings.eLineType.Simple);
                        AddEntitiesToUnfoldViewport(ent, ViewportManager._sMainLayerName, unfoldingObjList, -1,true);
                    }
                }
            }
            if (SettingsManager.UnfoldFileDrawVeContactLines)
            {
                foreach (var item in lFoldingVeContactLines)
                {
                    if (item != null)
                    {
                        item.ColorMethod = colorMethodType.byEntity;
                        item.Color = UnfoldSettings.LineTypesManager.GetColor(eLineType.Simple);
                        AddEntitiesToUnfoldViewport(item, ViewportManager._sMainLayerName, unfoldingObjList, -1,true);
                    }
                }
            }
        }

        /// <summary>
        /// Computes building lines for a given object
        /// </summary>
        /// <param name="pA">Unfolded P1 of the parent object</param>
        /// <param name="pB">Unfolded P2 of the parent object</param>
        /// <param name="vUnfoldedDirection">Direction of unfolded vector of the current folding object</param>
        /// <param name="delta">extend of the building lines [mm]</param>
        /// <param name="lUnfoldedSurfaces">List of filial unfolded surfaces of parent object</param>
        /// <returns></returns>
        private List<devDept.Eyeshot.Entities.Line> 
            ComputeBuildingLines(Point3D pA, Point3D pB, 
                                 Vector3D vUnfoldedDirection,
                                 double delta, List<CustomEntity> lUnfoldedSurfaces)
        {
            // Returns two lines parallel to the edge pA–pB at distances 0.5·|v| − delta and
            // 0.5·|v| + delta along the unfolded direction, each clipped to the shortest surface
            // crossing longer than the drawing tolerance. An empty surface list gives an empty
            // result.
            Line iline;
            List<Line> lines = new List<Line>();
            if (lUnfoldedSurfaces == null || lUnfoldedSurfaces.Count == 0)
                return lines;

            Vector3D vtemp = vUnfoldedDirection.Clone() as Vector3D;
            // For width 10 and delta 3 the offsets are 2 and 8.
            vtemp.Length = 0.5 * vUnfoldedDirection.Length - delta;
            Point3D pA1 = pA + vtemp;
            Point3D pB1 = pB + vtemp;

            vtemp = vUnfoldedDirection.Clone() as Vector3D;
            vtemp.Length = 0.5 * vUnfoldedDirection.Length + delta;
            Point3D pA2 = pA + vtemp;
            Point3D pB2 = pB + vtemp;

            Line line1 = null;
            Line line2 = null;

            // Each surface may clip the lines; keeping the shortest crossing keeps the line inside
            // the narrowest surface it crosses.
            foreach (CustomEntity surface in lUnfoldedSurfaces)
            {
                iline = ComputeIntersection(surface, pA1, pB1, false);
                if (iline != null)
                    if (iline.Length() > _dDrawingTolerance)
                        if (line1 == null)
                            line1 = iline;
                        else if (line1 != null && iline.Length() < line1.Length())
                            line1 = iline;
                
                iline = ComputeIntersection(surface, pA2, pB2, false);
                if (iline != null)
                    if (iline.Length() > _dDrawingTolerance)
                        if (line2 == null)
                            line2 = iline;
                        else if ((line2 != null) && (iline.Length() < line2.Length()))
                            line2 = iline;
            }

            // When no surface crosses a line, the unclipped offset segment is kept, so the result
            // holds two lines whenever the surface list is non-empty.
            if (line1 == null)
                line1 = new Line(pA1, pB1);
            if (line2 == null)
                line2 = new Line(pA2, pB2);
            lines.Add(line1);
            lines.Add(line2);

            return lines;
        }

        /// <summary>
        /// Compute the lines of VE or IR contact area
        /// </summary>
        /// <param name="pA">Unfolded P1 of the parent object</param>
        /// <param name="pB">Unfolded P2 of the parent object</param>
        /// <param name="vUnfoldedDirection">Direction of unfolded vector of the current folding object</param>
        /// <param name="delta">extend of the building lines [mm]</param>
        /// <param name="lUnfoldedSurfaces">List of filial unfolded surfaces of parent object</param>
        /// <param name="lFoldingBuildingLines">List of the two folding building lines</param>
        /// <param name="lFoldingCenterLine">Line of the center of folding</param>
        /// <returns>Computed lines of VE or IR contact area</returns>
        private List<devDept.Eyeshot.Entities.Line> ComputeVeContactLines(Point3D pA, Point3D pB, Vector3D vUnfoldedDirection, double delta, List<CustomEntity> lUnfoldedSurfaces, List<Line> lFoldingBuildingLines, Line lFoldingCenterLine)
        {
            // Builds the two VE contact lines at the same kind of offsets as the building lines. A
            // line end that lies at the fold border is stretched to the full offset segment end,
            // and other ends are taken from the surface crossing. It returns an empty list unless
            // there are surfaces and exactly two building lines.
            List<Line> lines = new List<Line>();
            if (lUnfoldedSurfaces == null || lUnfoldedSurfaces.Count == 0 || lFoldingBuildingLines.Count != 2)
                return lines;

            double dTolerance = UserMode._dTolerance;

            Point3D ptemp, pp;
            // The center line is oriented so ptemp is its end nearer pA; this gives the "border 1"
            // and "border 2" ends used by the flags below.
            if (lFoldingCenterLine.StartPoint.DistanceTo(pA) < lFoldingCenterLine.StartPoint.DistanceTo(pB))
            {
                ptemp = lFoldingCenterLine.StartPoint;
                pp = lFoldingCenterLine.EndPoint;
            }
            else
            {
                pp = lFoldingCenterLine.StartPoint;
                ptemp = lFoldingCenterLine.EndPoint;
            }
            Segment3D seg3d = new Segment3D(ptemp, pp);

            // Each building line's endpoints are projected onto the center segment. An endpoint
            // within tolerance of border 1 or border 2 means that building line reaches the fold's
            // edge there, and the nearer projected endpoint is tested against the nearer border.
            Point3D ppbis = lFoldingBuildingLines[0].StartPoint.ProjectTo(seg3d);
            Point3D pp2bis = lFoldingBuildingLines[0].EndPoint.ProjectTo(seg3d);
            double d1 = ppbis.DistanceTo(ptemp);
            double d2 = ppbis.DistanceTo(pp);
            bool buildingLine1StartPointIsBorder1, buildingLine1EndPointIsBorder2;
            if (d1 < d2)
            {
                buildingLine1StartPointIsBorder1 = d1 < dTolerance;
                buildingLine1EndPointIsBorder2 = pp2bis.DistanceTo(pp) < dTolerance;
            }
            else
            {
                buildingLine1EndPointIsBorder2 = d2 < dTolerance;
                buildingLine1StartPointIsBorder1 = pp2bis.DistanceTo(ptemp) < dTolerance;
            }

            ppbis = lFoldingBuildingLines[1].StartPoint.ProjectTo(seg3d);
            pp2bis = lFoldingBuildingLines[1].EndPoint.ProjectTo(seg3d);
            d1 = ppbis.DistanceTo(ptemp);
            d2 = ppbis.DistanceTo(pp);
            bool buildingLine2StartPointIsBorder1, buildingLine2EndPointIsBorder2;
            if (d1 < d2)
            {
                buildingLine2StartPointIsBorder1 = d1 < dTolerance;
                buildingLine2EndPointIsBorder2 = pp2bis.DistanceTo(pp) < dTolerance;
            }
            else
            {
                buildingLine2EndPointIsBorder2 = d2 < dTolerance;
                buildingLine2StartPointIsBorder1 = pp2bis.DistanceTo(ptemp) < dTolerance;
            }

            // Offset points are computed the same way as in ComputeBuildingLines, with delta here
            // being half the VE width.
            Vector3D vtemp = vUnfoldedDirection.Clone() as Vector3D;
            vtemp.Length = 0.5 * vUnfoldedDirection.Length - delta;
            Point3D pA1 = pA + vtemp;
            Point3D pB1 = pB + vtemp;

            vtemp = vUnfoldedDirection.Clone() as Vector3D;
            vtemp.Length = 0.5 * vUnfoldedDirection.Length + delta;
            Point3D pA2 = pA + vtemp;
            Point3D pB2 = pB + vtemp;

            Line line1 = null;
            Line line2 = null;
            Line iLine;

            // For each surface crossing, the crossing is reoriented so its start lies near pA1 (or
            // pA2), and each end is replaced by the offset point when the matching building line
            // reached that border. As with building lines, the shortest crossing wins.
            foreach (CustomEntity surface in lUnfoldedSurfaces)
            {
                iLine = ComputeIntersection(surface, pA1, pB1, false);
                if (iLine != null)
                    if (iLine.Length() > _dDrawingTolerance)
                        if (line1 == null)
                        {
                            if (iLine.StartPoint.DistanceTo(pA1) < iLine.StartPoint.DistanceTo(pB1))
                                line1 = new Line(buildingLine1StartPointIsBorder1 ? pA1 : iLine.StartPoint,
                                    buildingLine1EndPointIsBorder2 ? pB1 : iLine.EndPoint);
                            else
                                line1 = new Line(buildingLine1StartPointIsBorder1 ? pA1 : iLine.EndPoint,
                                    buildingLine1EndPointIsBorder2 ? pB1 : iLine.StartPoint);
                        }
                        else if (line1 != null && iLine.Length() < line1.Length())
                        {
                            if (iLine.StartPoint.DistanceTo(pA1) < iLine.StartPoint.DistanceTo(pB1))
                                line1 = new Line(buildingLine1StartPointIsBorder1 ? pA1 : iLine.StartPoint,
                                    buildingLine1EndPointIsBorder2 ? pB1 : iLine.EndPoint);
                            else
                                line1 = new Line(buildingLine1StartPointIsBorder1 ? pA1 : iLine.EndPoint,
                                    buildingLine1EndPointIsBorder2 ? pB1 : iLine.StartPoint);
                        }

                iLine = ComputeIntersection(surface, pA2, pB2, false);
                if (iLine != null)
                    if (iLine.Length() > _dDrawingTolerance)
                        if (line2 == null)
                        {
                            if (iLine.StartPoint.DistanceTo(pA2) < iLine.StartPoint.DistanceTo(pB2))
                                line2 = new Line(buildingLine2StartPointIsBorder1 ? pA2 : iLine.StartPoint,
                                    buildingLine2EndPointIsBorder2 ? pB2 : iLine.EndPoint);
                            else
                                line2 = new Line(buildingLine2StartPointIsBorder1 ? pA2 : iLine.EndPoint,
                                    buildingLine2EndPointIsBorder2 ? pB2 : iLine.StartPoint);
                        }
                        else if (line2 != null && iLine.Length() < line2.Length())
                        {
                            if (iLine.StartPoint.DistanceTo(pA2) < iLine.StartPoint.DistanceTo(pB2))
                                line2 = new Line(buildingLine2StartPointIsBorder1 ? pA2 : iLine.StartPoint,
                                    buildingLine2EndPointIsBorder2 ? pB2 : iLine.EndPoint);
                            else
                                line2 = new Line(buildingLine2StartPointIsBorder1 ? pA2 : iLine.EndPoint,
                                    buildingLine2EndPointIsBorder2 ? pB2 : iLine.StartPoint);
                        }
            }

            // Missing crossings fall back to the full offset segments, so callers get two lines.
            if (line1 == null)
                line1 = new Line(pA1, pB1);
            if (line2 == null)
                line2 = new Line(pA2, pB2);
            lines.Add(line1);
            lines.Add(line2);

            return lines;
        }

        /// <summary>
        /// Check if there are any pierced holes in the ve contact area
        /// </summary>
        /// <param name="lFoldingVeContactLines">List of folding contact ve lines</param>
        /// <param name="parentObject">Parent object of the current folding object</param>
        /// <param name="foldingObject">Current folding object</param>
        /// <param name="extrudedPartObject">Neighbor object of the parent</param>
        /// <returns></returns>
        private List<CompositeCurve> CheckHoles(List<Line> lFoldingVeContactLines, UnfoldObject parentObject, UnfoldObject foldingObject, UnfoldObject extrudedPartObject)
        {
            // Collects the inner loops (holes) of up to three unfolded surfaces that the closed
            // region between the two VE contact lines covers. For radii above ten times the
            // thickness the list stays empty.
            var lMyHoles=new List<CompositeCurve>();

            if ((foldingObject!=null) && (foldingObject.dRadius>10*foldingObject.dSheetThickness))
                return lMyHoles;
            bool bError = false;
            List<ICurve> lIcurves=new List<ICurve>();
            // When both lines point the same way, reversing the second one lets start and end
            // points chain into a loop.
            if (lFoldingVeContactLines.Count == 2)
            {
                var myvect1 = new Vector3D(lFoldingVeContactLines[0].StartPoint,
                    lFoldingVeContactLines[0].EndPoint);
                var myvect2 = new Vector3D(lFoldingVeContactLines[1].StartPoint,
                    lFoldingVeContactLines[1].EndPoint);
                if (CustomLib2D.SameDirection(myvect1, myvect2))
                    lFoldingVeContactLines[1].Reverse();
            }
            // Lines are chained end to start, with connecting segments inserted where gaps exceed
            // the tolerance, and a closing segment added at the end. Lines A→B and D→C give A→B,
            // B→D, D→C, C→A.
            for (int i = 0; i < lFoldingVeContactLines.Count; i++)
            {
                if (i > 0)
                {

                        if (lIcurves[i - 1].EndPoint.DistanceTo(lFoldingVeContactLines[i].StartPoint) >
                            UserMode._dTolerance)
                        {
                            lIcurves.Add(new Line(lIcurves[i - 1].EndPoint,
                                lFoldingVeContactLines[i].StartPoint));
                        }
                }
                lIcurves.Add(lFoldingVeContactLines[i]);
                if (i == lFoldingVeContactLines.Count - 1)
                {
                    if (lIcurves[0].StartPoint.DistanceTo(lFoldingVeContactLines[i].EndPoint) > UserMode._dTolerance)
                    {
                        lIcurves.Add(new Line(lFoldingVeContactLines[i].EndPoint, lIcurves[0].StartPoint));
                    }
                }
            }
            // The closed chain becomes a planar region, and each hole is tested with Covers
            // against that region.
            CompositeCurve ccCurve = CustomLib2D.CreateCompositeCurve(lIcurves);
            PlanarSurface planarentity = CustomLib3D.CreatePlanarSurface(ccCurve);
            CustomEntity entity = new CustomEntity(planarentity, false, false, true, true);

            // Holes of the first object are skipped when the folding object came from a parent
            // hole.
            if (parentObject != null)
            {
                if (!foldingObject.FromParentHole)
                {
                    foreach (CompositeCurve curve in parentObject._unfoldedSurf.IntLCCEdges)
                    {
                        PlanarSurface surface = CustomLib3D.CreatePlanarSurface(curve);
                        CustomEntity myEntity = new CustomEntity(surface, false, false, true, false);

                        if (entity.Covers(myEntity, ref bError, true))
                            lMyHoles.Add(curve);
                    }
                }
            }

            // Holes of the folding object itself are always tested.
            foreach (CompositeCurve curve in foldingObject._unfoldedSurf.IntLCCEdges)
            {
                PlanarSurface surface = CustomLib3D.CreatePlanarSurface(curve);
                CustomEntity myEntity = new CustomEntity(surface, false, false, true, true);

                if (entity.Covers(myEntity, ref bError, true))
                    lMyHoles.Add(curve);
            }

            if (extrudedPartObject != null)
            {
                foreach (CompositeCurve curve in extrudedPartObject._unfoldedSurf.IntLCCEdges)
                {
                    PlanarSurface surface = CustomLib3D.CreatePlanarSurface(curve);
                    CustomEntity myEntity = new CustomEntity(surface, false, false, true, true);

                    if (entity.Covers(myEntity, ref bError, true))
                        lMyHoles.Add(curve);
                }
            }

            return lMyHoles;
        }

        /// <summary>
        /// Empties the queue of pending edges into the viewport, merging each with what is already
        /// there; later edges are compared against edges added earlier in the same loop.
        /// </summary>
        private static void ComputeViewportIntersections()
        {
            if (_lTemporaryEdges != null)
            {
                foreach (CompositeCurve it in _lTemporaryEdges)
                    ComputeIntersectionsAndAddEdge(it,false);

            }
        }

        /// <summary>
        /// Routes an entity to the viewport. Forced entities and entities colored with one of the
        /// six special line types are added at once, with composite curves split into single curves
        /// that inherit color and line type. Surfaces have their loops queued for merging. Curves
        /// tagged with SurfaceProperties go to ComputeEmb. Anything else is dropped.
        /// </summary>
        private static void AddEntitiesToUnfoldViewport(Entity newEntity, string sLayerName, IList<UnfoldObject> lObjects, int iCurrentObject, bool bForce = false)
        {
            double dTol = 10.0 * UserMode._dTolerance;
            bool bChangeLinetoSinkedPattern = true;
            // When CallerApp equals the tested string, curved edges of folding objects keep the
            // plain contour line type.
            if (UnfoldSettings.ApplicationContext.CallerApp == "PROFIRST") {
               bChangeLinetoSinkedPattern = false;
            }


            // Special colors are compared by value, so an entity whose color matches one of these
            // line types is drawn directly, even when bForce is false.
            if (bForce || newEntity.Color == UnfoldSettings.LineTypesManager.GetColor(eLineType.Pressfit) ||
                newEntity.Color == UnfoldSettings.LineTypesManager.GetColor(eLineType.Engraving) ||
                newEntity.Color == UnfoldSettings.LineTypesManager.GetColor(eLineType.Sink) ||
                newEntity.Color == UnfoldSettings.LineTypesManager.GetColor(eLineType.Fold) ||
                newEntity.Color == UnfoldSettings.LineTypesManager.GetColor(eLineType.Transfer) ||
                newEntity.Color == UnfoldSettings.LineTypesManager.GetColor(eLineType.Hole))
            {
                if (newEntity.GetType().Name == "CompositeCurve")
                {
                    CompositeCurve cc = newEntity as CompositeCurve;
                    foreach (ICurve ccurve in cc.CurveList)
                    {
                        Entity ent = (Entity)ccurve;

                        // Each sub-curve is added on its own with the composite curve's color and
                        // line type copied over.
                        ent.ColorMethod = newEntity.ColorMethod;
                        ent.LineTypeMethod = newEntity.LineTypeMethod;
                        ent.Color = newEntity.Color;
                        ent.LineTypeName = newEntity.LineTypeName;
                        _viewport.Entities.Add(ent,sLayerName,newEntity.Color);

                    }

                }

                else
                {
                    _viewport.Entities.Add(newEntity,sLayerName,newEntity.Color);
                    return;
                }
            }
            else if ((newEntity.GetType().Name.Equals("Surface")) || (newEntity.GetType().Name.Equals("PlanarSurface")))
            {
                // Outer and inner loops are queued via AddEntitiesToUnfoldViewportSub; if the
                // outer loop is missing, nothing is queued.
                Surface s = newEntity as Surface;
                CompositeCurve ccOuterCurve;
                List<CompositeCurve> cInnerCurve;
                CustomLib2D.ExtractLoops3D(s, out ccOuterCurve, out cInnerCurve);
                if (ccOuterCurve != null )
                {
                    AddEntitiesToUnfoldViewportSub(ccOuterCurve.CurveList.ToArray(), lObjects, iCurrentObject,
                        bChangeLinetoSinkedPattern, dTol);
                    foreach (CompositeCurve cInnerItem in cInnerCurve)
                    {
                        AddEntitiesToUnfoldViewportSub(cInnerItem.CurveList.ToArray(), lObjects, iCurrentObject,
                            bChangeLinetoSinkedPattern, dTol);
                    }
                }
            } else if (newEntity.EntityData != null)
            {
              // A curve reaches this branch only when its color matched none of the special types,
              // as with the "stamped" surface contours that have no color set.
              if (newEntity.EntityData.GetType().Name == "SurfaceProperties")
              {
                if (newEntity.GetType().Name == "CompositeCurve") {
                  CompositeCurve oCC = newEntity as CompositeCurve;
                  ComputeEmb(oCC);
                }
              }
            }
        }
        
        /// <summary>
        /// Queues the outer and inner loops of a planar CustomEntity for merging; non-planar
        /// entities and entities without outer edges add nothing.
        /// </summary>
        private static void AddEntitiesToUnfoldViewport(CustomEntity newEntity, string sLayerName, IList<UnfoldObject> lObjects, int iCurrentObject)
        {
            double dTol = 10.0 * UserMode._dTolerance;
            bool bChangeLinetoSinkedPattern = true;
            if (UnfoldSettings.ApplicationContext.CallerApp == "PROFIRST") {
               bChangeLinetoSinkedPattern = false;
            }

            if ((newEntity != null) && (newEntity.IsPlanar) && (newEntity.ExtEdges!=null))
            {
                AddEntitiesToUnfoldViewportSub(newEntity.ExtEdges.CurveList.ToArray(), lObjects, iCurrentObject,
                               bChangeLinetoSinkedPattern, dTol);
                foreach (var item in newEntity.IntLCCEdges)
                {
                    AddEntitiesToUnfoldViewportSub(item.CurveList.ToArray(), lObjects, iCurrentObject,
                        bChangeLinetoSinkedPattern, dTol);
                }
            }           
        }

        /// <summary>
        /// Simplifies the edges, then classifies each one for the current object. An edge lying on
        /// the object's unfolded P1–P2 edge, or for a folding object on the opposite edge offset by
        /// the unfolded width, becomes Simple. All others become Contour. Every edge is queued in
        /// _lTemporaryEdges and not added to the viewport.
        /// </summary>
        private static void AddEntitiesToUnfoldViewportSub(ICurve[] newEdges, IList<UnfoldObject> lObjects, int iCurrentObject, bool bChangePattern, double dTolerance)
        {
            ICurve[] newEdgesSimplified = SimplifySegments(newEdges);

            // The object's unfolded P1–P2 edge is the line shared with the parent; an edge whose
            // ends both project onto it within tolerance lies on that line.
            Segment3D segmentprim = new Segment3D(lObjects[iCurrentObject].P1Unfolded, lObjects[iCurrentObject].P2Unfolded);
            foreach (ICurve item in newEdgesSimplified)
            {
                ICurve newEdge = item;
                var p1Newproj = newEdge.StartPoint.ProjectTo(segmentprim);
                var p2newproj = newEdge.EndPoint.ProjectTo(segmentprim);
                bool segmentSame = false;
                // Objects without a parent never mark shared edges, so a root object's outline is
                // all Contour.
                if (lObjects[iCurrentObject].sParentObjectName != null)
                {
                    int iParentidx =
                        UnfoldFileFormat.ProcSurfaceObjectList.getProcSurfObjIndex(lObjects[iCurrentObject].
                            sParentObjectName);

                    bool bIsParentUnVisible = true;
                    // The check runs unless the parent is input object 0, invisible, and no object
                    // from index 2 on names it as parent block; in that case its children's shared
                    // edges stay Contour.
                    if (iParentidx == 0 && UnfoldFileFormat.ProcSurfaceObjectList.ProcSurfObj[iParentidx].IsUnVisible())
                    {
                          bool bHasStampedChildren = false;
                          for (int i = iParentidx + 1; i < UnfoldFileFormat.ProcSurfaceObjectList.ProcSurfObj.Count; i++)
                          {
                            if (i != 1 && (UnfoldFileFormat.ProcSurfaceObjectList.ProcSurfObj[i].ParentBlockName==UnfoldFileFormat.ProcSurfaceObjectList.ProcSurfObj[iParentidx].ObjectName))
                            {
                              bHasStampedChildren = true;
                              break;
                            }
                          }
                          bIsParentUnVisible = bHasStampedChildren;
                    }

                    if (bIsParentUnVisible)
                    {

                      // Besides lying on the shared line, the edge must convert to a straight line
                      // within tolerance, so a curve whose ends touch the line is not counted.
                      if (p1Newproj.DistanceTo(newEdge.StartPoint) < dTolerance &&
                                  p2newproj.DistanceTo(newEdge.EndPoint) < dTolerance)
                        segmentSame = CustomLib2D.ConvertToLine(newEdge, dTolerance) != null;
                      else if (lObjects[iCurrentObject].bFoldingObject)
                      {
                        // For a folding object the far edge of the bend is the near edge moved by
                        // the unfolded width, and it is tested the same way.
                        var vect = lObjects[iCurrentObject]._vUnfoldedDirection.Clone() as Vector3D;
                        var segmenttemp = new Segment3D(lObjects[iCurrentObject].P1Unfolded + vect,
                            lObjects[iCurrentObject].P2Unfolded + vect);
                        p1Newproj = newEdge.StartPoint.ProjectTo(segmenttemp);
                        p2newproj = newEdge.EndPoint.ProjectTo(segmenttemp);
                        if (p1Newproj.DistanceTo(newEdge.StartPoint) < dTolerance &&
                            p2newproj.DistanceTo(newEdge.EndPoint) < dTolerance)
                        {
                          bool bInteriorProcessMade = false;
                          var procObject = UnfoldFileFormat.ProcSurfaceObjectList.ProcSurfObj[iCurrentObject];
                          // For radii above ten times the thickness, the far edge stays Contour if
                          // any child of this object is invisible.
                          if (procObject.Radius > procObject.SheetThickness * 10)
                          {
                            var ListOfChildren = UnfoldFileFormat.ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].GetChildren();
                            foreach (var SonObj in ListOfChildren)
                            {
                              if (SonObj.IsUnVisible())
                                  bInteriorProcessMade = true;
                            }
                          }
                          if (bInteriorProcessMade) {
                            segmentSame = false;
                          }
                          else {
                            segmentSame = CustomLib2D.ConvertToLine(newEdge, dTolerance) != null;
                          }
                        }
                      }
                    }
                }
                // Each edge becomes its own composite curve, so merging later works edge by edge.
                CompositeCurve cc = CustomLib2D.CreateCompositeCurve(newEdge);
                if (segmentSame)
                    CustomLib2D.ChangeLineType(ref cc, UnfoldSettings.eLineType.Simple);
                else
                {
                    // Curved edges of folding objects keep Contour color but use the
                    // "fPatternAdjCorner" line type.
                    if (bChangePattern && lObjects[iCurrentObject].bFoldingObject)
                    {
                        if (item.GetType().Name.Equals("Curve") || item.GetType().Name.Equals("Arc")) 
                        {
                            CustomLib2D.ChangeLineType(ref cc, UnfoldSettings.eLineType.Contour);
                            cc.LineTypeName = "fPatternAdjCorner";
                        }
                        else
                        {
                            CustomLib2D.ChangeLineType(ref cc, UnfoldSettings.eLineType.Contour);
                        }
                    }
                    else
                        CustomLib2D.ChangeLineType(ref cc, UnfoldSettings.eLineType.Contour);
                }

                _lTemporaryEdges.Add(cc);
            }
            
        }

        /// <summary>
        /// Adds one edge to the viewport, merging it with existing straight Simple or Contour
        /// edges. An edge equal to an existing one (either direction, within 10× tolerance) retypes
        /// or removes that one. An edge collinear with an existing one has the shared part retyped
        /// and the leftover parts added again through recursion. An edge matching nothing is added,
        /// with Simple recolored as Contour.
        /// </summary>
        private static void ComputeIntersectionsAndAddEdge(CompositeCurve newEdge, bool bDoNotComputeIntersections)
        {
            if (newEdge == null && newEdge.CurveList != null && newEdge.CurveList.Count() > 0)
                return;

            // The flag tags the edge so later merges skip it, then it is added as is.
            if (bDoNotComputeIntersections) {
               newEdge.EntityData = new SurfaceProperties("bDoNotComputeIntersections");
               _viewport.Entities.Add(newEdge);
               return;
            }

            // Edges tagged earlier, such as holes handled by the hole-in-fold code, are added
            // without matching.
            if (newEdge.EntityData != null)
            {
               if(newEdge.EntityData.GetType().Name == "SurfaceProperties")
               {
                  SurfaceProperties surface = newEdge.EntityData as SurfaceProperties;
                  if (surface._sType == "bDoNotComputeIntersections")
                  {
                     _viewport.Entities.Add(newEdge);
                     return;
                  }
               }
            }

            // The flag becomes true when any curve is not a Line; such edges are added directly,
            // so only all-line edges take part in matching.
            var ContainsOnlyLines = false;
            foreach (ICurve ccurve in newEdge.CurveList)
            {
              if (!ccurve.GetType().Name.Equals("Line"))
              {
                ContainsOnlyLines = true;
              }
            }

            
            if (ContainsOnlyLines)
            {
              _viewport.Entities.Add(newEdge);
              return;
            }

            // dTol (10× tolerance) decides whether endpoints coincide or directions agree; dTol1
            // (1× tolerance) is the minimum length kept for split pieces.
            double dTol = 10.0 * UserMode._dTolerance;
            double dTol1 = UserMode._dTolerance;
            // Matching uses only the edge's start and end points, treating the edge as the
            // straight segment between them.
            Segment3D segment1 = new Segment3D(newEdge.StartPoint, newEdge.EndPoint);
            bool bAlreadyExists = false;
            for (int i = 0; i < _viewport.Entities.Count; i++) {
                Entity e = _viewport.Entities[i];
                // Tagged viewport entities are never matched against.
                if (e.EntityData != null)
                {
                   if(e.EntityData.GetType().Name == "SurfaceProperties")
                   {
                      SurfaceProperties surface = e.EntityData as SurfaceProperties;
                      if (surface._sType == "bDoNotComputeIntersections")
                         continue;
                   }
                }

                if (e.GetType().Name.Equals("CompositeCurve"))
                {
                   System.Drawing.Color myColor = e.Color;
                   // Only edges drawn as Simple or Contour are merge candidates, so fold, hole and
                   // pattern entities are left alone.
                   if (myColor.Equals(UnfoldSettings.LineTypesManager.GetColor(eLineType.Simple)) || 
                     myColor.Equals(UnfoldSettings.LineTypesManager.GetColor(eLineType.Contour)))
                    {
                        CompositeCurve cCurve = e as CompositeCurve;

                        var ContainsOnlyLines2 = false;
                        foreach (ICurve ccurve in cCurve.CurveList)
                        {
                            if (!ccurve.GetType().Name.Equals("Line"))
                            {
                                ContainsOnlyLines2 = true;
                            }
                        }

                        if (!ContainsOnlyLines2)
                        {
                            Segment3D segment2 = new Segment3D(cCurve.StartPoint, cCurve.EndPoint);
                            // Case 1: both endpoints coincide, in the same or reversed order.
                            if ((segment1.P0.DistanceTo(segment2.P0) < dTol && segment1.P1.DistanceTo(segment2.P1) < dTol) ||
                                (segment1.P0.DistanceTo(segment2.P1) < dTol && segment1.P1.DistanceTo(segment2.P0) < dTol) )
                            {
                                // If either edge is Simple, the result is Simple; if both are
                                // Contour, the result is Cutline; otherwise it is Contour.
                                eLineType nameEnt = ((newEdge.Color.Equals(
                                        UnfoldSettings.LineTypesManager.GetColor(eLineType.Simple)) || cCurve.Color.Equals(
                                       UnfoldSettings.LineTypesManager.GetColor(eLineType.Simple))) ?
                                    eLineType.Simple :
                                    ((cCurve.Color.Equals(
                                          UnfoldSettings.LineTypesManager.GetColor(eLineType.Contour)) &&
                                      newEdge.Color.Equals(
                                          UnfoldSettings.LineTypesManager.GetColor(eLineType.Contour)) ?
                                        eLineType.Cutline : eLineType.Contour)));

                                // A Simple result removes the existing edge, and the new edge is
                                // not added either, so shared fold-side edges disappear from the
                                // drawing.
                                if (nameEnt == eLineType.Simple)
                                {
                                    _viewport.Entities.Remove(e);
                                }
                                else
                                {
                                    CompositeCurve cCurve1 = e as CompositeCurve;
                                    CustomLib2D.ChangeLineType(ref cCurve1, nameEnt);
                                }

                                // A matched edge ends the scan and is not added again below.
                                bAlreadyExists = true;
                                break;
                            }

                            // Case 2 : Existing edge not totally close to the new edge.
                            Point3D pS2Projection = segment2.P0.ProjectTo(segment1);
                            // Case 2: the existing edge lies on the new edge's line, tested by
                            // projecting its endpoints onto the new segment.
                            Point3D pE2Projection = segment2.P1.ProjectTo(segment1);

                            if (pS2Projection.DistanceTo(segment2.P0) < dTol &&
                                pE2Projection.DistanceTo(segment2.P1) < dTol)
                            {
                                Vector3D vSeg2 = new Vector3D(segment1.P0, segment1.P1);
                                Vector3D vSeg2b = new Vector3D(segment2.P0, segment2.P1);
                                vSeg2.Normalize();
                                vSeg2b.Normalize();
                                // segProject is the existing edge turned to run the same way as
                                // segment1.
                                Segment3D segProject = (CustomLib3D.DistanceTo(vSeg2, vSeg2b) < dTol) ? segment2 :
                                    new Segment3D(segment2.P1, segment2.P0);

                                Vector3D v = new Vector3D(segment1.P0, segProject.P0);
                                v.Normalize();
                                // If segProject does not start ahead of segment1.P0 along
                                // segment1's direction, both segments are reversed, so segment1.P0
                                // is the end before the other segment starts.
                                if (CustomLib3D.DistanceTo(v, vSeg2) > dTol) {
                                  segment1 =new Segment3D(segment1.P1,segment1.P0);
                                  segProject=new Segment3D(segProject.P1,segProject.P0);
                                  vSeg2.Negate();
                                  v = new Vector3D(segment1.P0, segProject.P0);
                                  v.Normalize();
                                }
                                //from the segment we've computed, it can have covered a part of the newEdge, it should be created
                                Vector3D vP01beginby2end = new Vector3D(segment1.P1, segProject.P0);
                                // The segments overlap when the vector from segment1's end back to
                                // segProject's start is longer than dTol1 and points against
                                // segment1's direction.
                                Vector3D backToSegment1 = vP01beginby2end.Clone() as Vector3D;
                                backToSegment1.Normalize();
                                if (vP01beginby2end.Length > dTol1 && CustomLib3D.DistanceTo(vSeg2, -1 * backToSegment1) < dTol)
                                {
                                    Vector3D vP11beginby2end = new Vector3D(segment1.P1, segProject.P1);
                                    vP11beginby2end.Normalize();
                                    
                                    // These flags choose the common part: segment1 whole,
                                    // segProject whole, or the span from segProject.P0 to
                                    // segment1.P1.
                                    var bP00corresponding =
                                        (CustomLib3D.DistanceTo(v, vP11beginby2end) > dTol) &&
                                        segment1.Length<segProject.Length;
                                    var bP01corresponding =
                                        (CustomLib3D.DistanceTo(v, vP11beginby2end) > dTol) &&
                                        segment1.Length>segProject.Length;
                                    
                                    bAlreadyExists = true;

                                    Line lineCommon = bP00corresponding ? new Line(segment1.P0, segment1.P1) :
                                        (bP01corresponding ? new Line(segProject.P0, segProject.P1) : new Line(segProject.P0, segment1.P1));
                                    if (lineCommon.Length() > dTol1)
                                    {
                                        CompositeCurve newCCurve = CustomLib2D.CreateCompositeCurve(lineCommon);
                                        // As in case 1, a Simple edge on either side removes the
                                        // existing edge; otherwise the common part replaces it at
                                        // index i as Cutline (both Contour) or Contour.
                                        if (cCurve.Color.Equals(
                                                UnfoldSettings.LineTypesManager.GetColor(eLineType.Simple)) ||
                                            newEdge.Color.Equals(
                                                UnfoldSettings.LineTypesManager.GetColor(eLineType.Simple)))
                                        _viewport.Entities.Remove(cCurve);
                                        else
                                        {
                                            CustomLib2D.ChangeLineType(ref newCCurve,
                                                (cCurve.Color.Equals(
                                                        UnfoldSettings.LineTypesManager.GetColor(eLineType.Contour)) &&
                                                    newEdge.Color.Equals(
                                                        UnfoldSettings.LineTypesManager.GetColor(eLineType.Contour)) ?
                                                    eLineType.Cutline : eLineType.Contour));

                                            _viewport.Entities[i] = newCCurve;
                                        }

                                    }


                                    // The piece from segment1.P0 to segProject.P0 lies outside the
                                    // overlap; it is added again recursively with the color and
                                    // line type of the edge it came from.
                                    Line lineP00 = new Line(segment1.P0, segProject.P0);
                                    if (lineP00.Length() > dTol1)
                                    {
                                        CompositeCurve newCCurve = CustomLib2D.CreateCompositeCurve(lineP00);
                                        newCCurve.ColorMethod = colorMethodType.byEntity;
                                        newCCurve.Color = bP00corresponding ? cCurve.Color : newEdge.Color;
                                        newCCurve.LineTypeMethod = colorMethodType.byEntity;
                                        newCCurve.LineTypeName = bP00corresponding ? cCurve.LineTypeName : newEdge.LineTypeName;
                                        ComputeIntersectionsAndAddEdge(newCCurve.Clone() as CompositeCurve, bDoNotComputeIntersections);

                                    }
                                    // The piece between the two far ends is handled the same way;
                                    // pieces shorter than dTol1 are dropped.
                                    Line lineP11 = new Line(segment1.P1, segProject.P1);
                                    if (lineP11.Length() > dTol1)
                                    {
                                        CompositeCurve newCCurve = CustomLib2D.CreateCompositeCurve(lineP11);
                                        newCCurve.ColorMethod = colorMethodType.byEntity;
                                        newCCurve.Color = bP01corresponding ? newEdge.Color : cCurve.Color;
                                        newCCurve.LineTypeMethod = colorMethodType.byEntity;
                                        newCCurve.LineTypeName = bP01corresponding ? newEdge.LineTypeName : cCurve.LineTypeName;
                                        ComputeIntersectionsAndAddEdge(newCCurve.Clone() as CompositeCurve, bDoNotComputeIntersections);
                                    }
                                    // The recursive calls have already added the leftovers, so the
                                    // new edge itself is not added.
                                    return;
                                }

                            }
                        }
                    }
                } 
            } // for loop

            // add the edge if no match was found
            if (!bAlreadyExists)
            {
                // Simple only marks edges for matching; an unmatched Simple edge is drawn as a
                // Contour with its line type cleared.
                if (newEdge.Color.Equals(UnfoldSettings.LineTypesManager.GetColor(eLineType.Simple)))
                {
                    newEdge.Color = UnfoldSettings.LineTypesManager.GetColor(eLineType.Contour);
                    newEdge.LineTypeName = null;
                }

                _viewport.Entities.Add(newEdge);
            }
        }

        /// <summary>
        /// Handles stamped surface contours: every Simple or Contour edge in the viewport whose
        /// start and end lie on the stamped curve within the drawing tolerance becomes Simple. If
        /// no edge matched, the stamped curve itself is added as Simple.
        /// </summary>
        private static void ComputeEmb(CompositeCurve newEdge)
        {
            if (newEdge == null && newEdge.CurveList != null && newEdge.CurveList.Count() > 0)
                return;
            bool bAlreadyExists = false;
            for (int i = 0; i < _viewport.Entities.Count; i++)
            {
                Entity e = _viewport.Entities[i];
                if (e.GetType().Name.Equals("CompositeCurve"))
                {
                    System.Drawing.Color myColor = e.Color;
                    if (myColor.Equals(UnfoldSettings.LineTypesManager.GetColor(eLineType.Simple)) ||
                        myColor.Equals(UnfoldSettings.LineTypesManager.GetColor(eLineType.Contour)))
                    {
                        CompositeCurve cCurve = e as CompositeCurve;
                        Segment3D segment2 = new Segment3D(cCurve.StartPoint, cCurve.EndPoint);
                        double dAdim1 = 0.0, dAdim2 = 0.0;
                        // ClosestPointTo gives the curve parameter nearest each endpoint, and
                        // PointAt turns it back into a point for the distance test.
                        newEdge.ClosestPointTo(segment2.P0, ref dAdim1);
                        newEdge.ClosestPointTo(segment2.P1, ref dAdim2);
                        
                        // Only the endpoints are tested, so an edge whose two ends touch the curve
                        // counts as covered even if its middle leaves it.
                        if  (newEdge.PointAt(dAdim1).DistanceTo(segment2.P0) < _dDrawingTolerance && newEdge.PointAt(dAdim2).DistanceTo(segment2.P1) < _dDrawingTolerance)
                        {
                            CompositeCurve myCurve = e as CompositeCurve;
                            CustomLib2D.ChangeLineType(ref myCurve, eLineType.Simple);
                            bAlreadyExists = true;
                        }
                    }
                }
            } // for loop

            // add the edge if no match was found
            if (!bAlreadyExists)
            {
                // The stamped curve is drawn only when it matched none of the existing edges.
                CustomLib2D.ChangeLineType(ref newEdge, eLineType.Simple);
                _viewport.Entities.Add(newEdge);
            }
        }

        #endregion Singleton
        #region Internal static methods

        /// <summary>
        /// Simplifies the given edges: full circles are split into two arcs and
        /// aligned consecutive lines are merged into a single line
        /// </summary>
        /// <param name="refEdges"></param>
        /// <returns>Array containing the simplified edges</returns>
        private static ICurve[] SimplifySegments(ICurve[] refEdges)
        {
            // Uses the tolerance both to convert curves and to compare points; a null input gives
            // an empty array.
            List<ICurve> lEdges = new List<ICurve>();
            double dTolerance = UserMode._dTolerance;
            if (refEdges != null)
            {
                for (int i = 0; i < refEdges.Count(); i++)
                {
                    List<int> lEdgesIdx = new List<int>();
                    // Each edge is first converted by CustomLib2D.Convert, and the type tests
                    // below look at the converted curve.
                    ICurve icur = CustomLib2D.Convert(refEdges[i], dTolerance);
                    if (icur.GetType().Name.Equals("Arc"))
                    {
                        Arc arc = icur as Arc;
                        // A full circle is split at its start, quarter and half points into two
                        // half arcs, since an arc whose start and end coincide cannot be matched
                        // by its endpoints later.
                        if (Math.Abs(CustomLib2D.AngleInRadians(arc) - 2.0 * Math.PI) < dTolerance)
                        {
                            Arc arc1 = new Arc(arc.StartPoint, 
                                arc.PointAt(arc.Domain.t0 + arc.Domain.Length / 4.0), 
                                arc.PointAt(arc.Domain.Mid), false);
                            lEdges.Add(arc1);
                            Arc arc2 = new Arc(arc.PointAt(arc.Domain.Mid),
                                arc.PointAt(arc.Domain.t1 - arc.Domain.Length / 4.0),
                                arc.StartPoint, false);
                            lEdges.Add(arc2);
                            continue;
                        }
                        
                    }
                    else if (icur.GetType().Name.Equals("Line"))
                    {
                        Segment3D seg = new Segment3D(icur.StartPoint , icur.EndPoint);
                        // A new line is compared with every kept line; a kept line collinear with
                        // it and sharing an endpoint is merged into it, and its index is recorded.
                        for (int icurlEdge = 0; icurlEdge < lEdges.Count; icurlEdge++)
                        {
                            if (lEdges[icurlEdge].GetType().Name.Equals("Line")) {
                               Point3D pProj1 = lEdges[icurlEdge].StartPoint.ProjectTo(seg);
                               Point3D pProj2 = lEdges[icurlEdge].EndPoint.ProjectTo(seg);
                               if (pProj1.DistanceTo(lEdges[icurlEdge].StartPoint) < dTolerance &&
                                   pProj2.DistanceTo(lEdges[icurlEdge].EndPoint) < dTolerance)
                               {
                                   if (icur.StartPoint.DistanceTo(lEdges[icurlEdge].StartPoint) < dTolerance)
                                   {
                                       icur = new Line(lEdges[icurlEdge].EndPoint, icur.EndPoint);
                                       lEdgesIdx.Add(icurlEdge);
                                   }
                                   else if (icur.StartPoint.DistanceTo(lEdges[icurlEdge].EndPoint) < dTolerance)
                                   {
                                       // For example, a kept line (0,0)–(5,0) and a new line
                                       // (5,0)–(10,0) share the point (5,0), giving the merged
                                       // line (0,0)–(10,0).
                                       icur = new Line(lEdges[icurlEdge].StartPoint, icur.EndPoint);
                                       lEdgesIdx.Add(icurlEdge);
                                   }
                                   else if (icur.EndPoint.DistanceTo(lEdges[icurlEdge].StartPoint) < dTolerance)
                                   {
                                       icur = new Line(icur.StartPoint, lEdges[icurlEdge].EndPoint);
                                       lEdgesIdx.Add(icurlEdge);
                                   }
                                   else if (icur.EndPoint.DistanceTo(lEdges[icurlEdge].EndPoint) < dTolerance)
                                   {
                                       icur = new Line(icur.StartPoint, lEdges[icurlEdge].StartPoint);
                                       lEdgesIdx.Add(icurlEdge);
                                   }
                               }
                            }
                        }
                    }
                    // Without a merge the edge is appended; with merges, the first merged slot
                    // takes the combined line and the other recorded slots are removed.
                    if (lEdgesIdx.Count == 0)
                        lEdges.Add(icur);
                    else
                    {
                        for (int j = 0; j < lEdgesIdx.Count; j++)
                        {
                            if (j == 0)
                                lEdges[lEdgesIdx[0]] = icur;
                            else
                                lEdges.RemoveAt(lEdgesIdx[j]);
                        }
                            
                    }
                }
            }
            return lEdges.ToArray();
        }

        /// <summary>
        /// Decides whether the part should be flipped before unfolding, from the sides its
        /// engraving and pattern contours are machined from, or failing that from its bend
        /// directions, and flips input object 0 when needed. It warns when top contours come from
        /// both sides. It returns 0 if there are objects, otherwise -1.
        /// </summary>
        public static int CheckObjects()
        {
            int iReturn = -1;
            if (ProcSurfaceObjectList.ProcSurfObj.Count > 0)
            {
                List<double> lAngles, lRadius, lVe;
                List<bool> bObjectOrientationInfo;
                // Orientation flags come from GetAnglesAndRadius, one per object; the signed
                // angles and radii are used for the fallback decision.
                GetAnglesAndRadius(out lAngles, out lRadius, out lVe, out bObjectOrientationInfo);

                List<int> iBottomIndex = new List<int>();
                List<int> iTopIndex = new List<int>();
                List<int> iBottomIndexProcessed = new List<int>();
                List<int> iTopIndexProcessed = new List<int>();
                for (int a = 0; a < UnfoldFileFormat.ProcSurfaceObjectList.ProcSurfObj.Count; a++)
                {
                    ProcSurfaceObject theProcSurfaceObject = UnfoldFileFormat.ProcSurfaceObjectList.ProcSurfObj[a];
                    foreach (CustomContour item in theProcSurfaceObject.IntContour)
                    {
                        // Plain holes, surface contours and cutouts do not decide the side.
                        if (item.ContourType != ContourType.Hole && 
                            item.ContourType != ContourType.SurfaceContour &&
                            item.ContourType != ContourType.Cutout)
                        {
                            // Pattern borders and pinned bump contours count as top-printed
                            // contours; other kinds go to the bottom lists.
                            bool bToprintedSurfaceSide =
                                item.ContourType == ContourType.PatternBorderFromTop ||
                                item.ContourType == ContourType.PatternBorderFromBottom ||
                                item.ContourType == ContourType.PinnedBumpContourFromTop ||
                                item.ContourType == ContourType.PinnedBumpContourFromBottom;
                            bool bFromTopSide =
                                item.ContourType == ContourType.PatternBorderFromTop ||
                                item.ContourType == ContourType.PatternFromTop ||
                                item.ContourType == ContourType.PinnedBumpPeakFromTop ||
                                item.ContourType == ContourType.HoleContourFromTop ||
                                item.ContourType == ContourType.PinnedBumpContourFromTop;

                            // The test is true exactly when the contour's top/bottom side equals
                            // the object's orientation flag, which places it in the unprocessed
                            // list instead of the processed one.
                            if ((bFromTopSide == bObjectOrientationInfo[a]) ||
                                (!bFromTopSide && !bObjectOrientationInfo[a]))
                            {
                                if (bToprintedSurfaceSide)
                                    iTopIndex.Add(a);
                                else
                                    iBottomIndex.Add(a);
                            }
                            else
                            {
                                if (bToprintedSurfaceSide)
                                    iTopIndexProcessed.Add(a);
                                else
                                    iBottomIndexProcessed.Add(a);
                            }
                        }
                    }
                }

                // engraving on both sides check
                bool makeProcedureUnchanged = false;
                ProcSurfaceObject theObject = UnfoldFileFormat.ProcSurfaceObjectList.ProcSurfObj[0];
                if ((iTopIndex.Count > 0) || (iTopIndexProcessed.Count>0))
                {
                    // Top contours on both sides can't all end up on one face, so the user is
                    // warned.
                    if ((iTopIndex.Count > 0) && (iTopIndexProcessed.Count > 0))
                    {
                        if (UserMode.BatchModeIsRunning)
                          BatchMode.AddCurrentPartWarning(LocalizationResources.EngravingTwoSides);
                        else
                            MessageBox.Show(LocalizationResources.EngravingTwoSides, LocalizationResources.Warning, MessageBoxButtons.OK);
                        
                    }
                    // With top contours, the part is kept unchanged when more of them are on the
                    // processed side.
                    if (iTopIndexProcessed.Count > iTopIndex.Count) {
                      makeProcedureUnchanged = true;
                    }
                }
                else
                {
                    // Without top contours, bottom contours decide when the two counts differ.
                    if (iBottomIndexProcessed.Count!=iBottomIndex.Count)
                    {
                        
                        makeProcedureUnchanged = iBottomIndexProcessed.Count>iBottomIndex.Count;
                    }
                    else if (UserMode.BatchModeIsRunning && (lAngles.Count>0))
                    {
                      // orientation of the part from the cumulated bending lengths
                      double dSumBending = 0.0;
                      // In batch mode with tied counts, the side with the longer accumulated bend
                      // arc wins. A single +90° bend with R = 2, t = 1 gives bending π/2·2 ≈ 3.14
                      // and up π/2·3 ≈ 4.71, so the protective film setting 1 decides.
                      double dSumUp = 0.0;
                      for (int i = 0; i < lAngles.Count; i++)
                      {
                        if (lAngles[i] > 0)
                        {
                          dSumBending = dSumBending + lAngles[i] * Math.PI / 180.0 * lRadius[i];
                          dSumUp = dSumUp +
                                   lAngles[i] * Math.PI / 180.0 * (lRadius[i] + theObject.SheetThickness);
                        }
                        else
                        {
                          // For negative angles the inner and outer radius roles swap, and
                          // subtracting a negative product adds length.
                          dSumUp = dSumUp -
                                   lAngles[i] * Math.PI / 180.0 * lRadius[i];
                          dSumBending = dSumBending -
                                   lAngles[i] * Math.PI / 180.0 * (lRadius[i] + theObject.SheetThickness);
                        
                        }
                      }

                      if (dSumBending < dSumUp + _dDrawingTolerance)
                        makeProcedureUnchanged =
                            SettingsManager.PutProtectiveFilmBatch == 1;
                      else
                        makeProcedureUnchanged =  SettingsManager.PutProtectiveFilmBatch == 0;
                    }
                    else
                    {
                      // count the positive angles
                      int irowpositive = 0;
                      // Interactively, the part stays unchanged when fewer than half the folds are
                      // positive; 1 positive out of 3 gives 1 < 1.5, so unchanged.
                      foreach (double row in lAngles)
                      {
                        var rowT = row;
                        if (rowT>0)
                          irowpositive++;
                      }

                      double iTemp = lAngles.Count / 2.0;
                      makeProcedureUnchanged = irowpositive < iTemp;
                    }
                }

                // In batch mode the film flag is written first, so the flip below happens exactly
                // when the part is kept unchanged.
                if (UserMode.BatchModeIsRunning)
                  theObject.ProtectiveFilm = makeProcedureUnchanged ? 1 : 0;
                // Outside batch mode, a film flag of 1 forces the flip, and -1 leaves the choice
                // to the computed value.
                if ((makeProcedureUnchanged && theObject.ProtectiveFilm == -1) || theObject.ProtectiveFilm == 1)
                  theObject.Flip();

                iReturn =0;

            }
            return iReturn;
        }

        /// <summary>
        /// Clears the object list and sets the viewport; counters, tolerance and the edge queue are
        /// left until the next Initialize.
        /// </summary>
        public static void Reset(UnfoldViewport vSingleViewportLayout)
        {
            if (unfoldingObjList != null)
                unfoldingObjList.Clear();
            _viewport = vSingleViewportLayout;
        }
        #endregion Internal static methods

        /// <summary>
        /// Walks the input objects in order and gives each one an orientation flag; for each
        /// folding object with a parent it also adds a signed angle, its radius and its VE width. A
        /// parent must appear before its child, because the child reads the parent's flag by index.
        /// </summary>
        public static void GetAnglesAndRadius(out List<double> angles, out List<double> radius, out List<double> lVE,
            out List<bool> objectOrientationInfo)
        {
            double dTol = UserMode._dTolerance;
            angles = new List<double>();
            radius = new List<double>();
            lVE = new List<double>();
            objectOrientationInfo = new List<bool>();
            ProcSurfaceObject previous;
            ProcSurfaceObject current;
            Segment3D s1 = null;
            bool bCurrentProcSurObjectIsAligned = true;
            Settings settings = SettingsManager._settings;
            // The VE table is read once for the settings thickness and is used for every folding
            // object.
            List<VELineSettings> veSettings = SettingsManager.GetVESettings(false, settings.Ep, true);

            for (int iObj = 0; iObj < ProcSurfaceObjectList.ProcSurfObj.Count(); iObj++)
            {
                current = ProcSurfaceObjectList.ProcSurfObj[iObj];

                int iParentIndex =
                    ProcSurfaceObjectList.getProcSurfObjIndex(current.ParentBlockName);

                // An object without a parent is the start of a chain and is treated as aligned.
                if (iParentIndex > -1)
                {
                    previous = ProcSurfaceObjectList.ProcSurfObj[iParentIndex];

                    if (current.FoldingObject)
                    {
                        // Both planes share the parent's depth direction as normal, one through
                        // the parent's edge start and one through the object's. Their intersection
                        // type decides whether the fold keeps the parent's orientation or reverses
                        // it.
                        Plane planeCurrentProcSurfaceObject =
                            new Plane(previous.OrigEdgeP1, previous.DepthDirection);
                        Plane planeNeighbourProcSurfaceObject =
                            new Plane(current.OrigEdgeP1, previous.DepthDirection);
                        devDept.Geometry.planeIntersectionType myInterType = MathUtils.Intersection(
                            planeCurrentProcSurfaceObject, planeNeighbourProcSurfaceObject, ref s1);

                        bCurrentProcSurObjectIsAligned = myInterType.Equals(devDept.Geometry.planeIntersectionType.intersecting)
                                                       ? objectOrientationInfo[iParentIndex]
                                                       : !objectOrientationInfo[iParentIndex];

                        // The angle keeps its sign when aligned and is negated otherwise, which
                        // gives the sign read by DisplayFoldingLines and CheckObjects.
                        angles.Add(bCurrentProcSurObjectIsAligned ? current.Angle : -1 * current.Angle);
                        // A modified radius replaces the nominal radius when it is not -1.
                        if (UnfoldFileFormat.ProcSurfaceObjectList.ProcSurfObj[iObj].ModifiedRadius > -1)
                            radius.Add(UnfoldFileFormat.ProcSurfaceObjectList.ProcSurfObj[iObj].ModifiedRadius);
                        else
                            radius.Add(UnfoldFileFormat.ProcSurfaceObjectList.ProcSurfObj[iObj].Radius);

                        // The VE width is 0 when no settings row matches the radius within
                        // tolerance.
                        double dve = 0.0;
                        foreach (VELineSettings line in veSettings)
                        {
                            if (Math.Abs(line._dIR - radius.Last()) < dTol)
                            {
                                dve = line._dVE;
                                break;
                            }
                        }
                        lVE.Add(dve);
                    }
                    else
                    {
                        // A non-folding object inherits its parent's orientation flag.
                        bCurrentProcSurObjectIsAligned = objectOrientationInfo[iParentIndex];
                    }
                }
                else
                    bCurrentProcSurObjectIsAligned = true;

                objectOrientationInfo.Add(bCurrentProcSurObjectIsAligned);


            }
        }

        /// <summary>
        /// Forwards progress to subscribers, only while the unfold tab is visible.
        /// </summary>
        public static void UpdateMainProgressBar(UnfoldingComputingEventArgs args)
        {
            // Raise the event by using the () operator.
            if (ch != null && UserMode.IsUnfoldTabVisible)
                ch(args);
        }
        public static void Dispose()
        {
        }


        #region Private members

        private string sObjectName, sParentObjectName;

        /// <summary>
        /// _foldedSurf is the source surface in model space, and _unfoldedSurf is a copy moved into
        /// the flat layout by _tBaseUF.
        /// </summary>
        CustomEntity _foldedSurf, _unfoldedSurf;
        private bool _bFromParentHole;
        /// <summary>
        /// Folding objects are bends; their unfolded width is held in _vUnfoldedDirection.
        /// </summary>
        private bool bFoldingObject;
        /// <summary>
        /// Edge endpoints on the unfolded face in model space, swapped and offset by the depth
        /// direction when the top face is used.
        /// </summary>
        private Point3D P1Folded;
        private Point3D P2Folded;
        /// <summary>
        /// Edge endpoints in the flat layout; children read them as the base for their own
        /// placement.
        /// </summary>
        public Point3D P1Unfolded;
        public Point3D P2Unfolded;

        /// <summary>
        /// Direction and length of the unfolded bend width; for non-folding objects it is only
        /// transformed into the layout.
        /// </summary>
        Vector3D _vUnfoldedDirection;
        double dSheetThickness, dAngle;
        double dRadius;
        /// <summary>
        /// Maps folded model space onto the flat layout. It starts as identity and is set by
        /// UpdateTransformations or copied from the parent for invisible objects.
        /// </summary>
        private Transformation _tBaseUF;
        /// <summary>
        /// True when the top face is unfolded; children inherit or invert it, and it decides which
        /// of the parent's unfolded points a child attaches to.
        /// </summary>
        private bool bUseTopSurface;

        #endregion Private members

        #region Properties

        public CustomEntity UnfoldedSurf
        {
            get { return _unfoldedSurf; }
            set { _unfoldedSurf = value; }
        }

        public bool BFoldingObject
        {
            get { return bFoldingObject; }
            set { bFoldingObject = value; }
        }

        public bool FromParentHole
        {
            get { return _bFromParentHole; }
            set { _bFromParentHole = value; }
        }

        public Vector3D UnfoldedDirection
        {
            get { return _vUnfoldedDirection; }
            set { _vUnfoldedDirection = value; }
        }

        public double DAngle
        {
            get { return dAngle; }
            set { dAngle = value; }
        }

        public Transformation TBaseUF
        {
            get { return _tBaseUF; }
            set { _tBaseUF = value; }
        }

        public bool UseTopSurface
        {
            get { return bUseTopSurface; }
            set { bUseTopSurface = value; }
        }

        #endregion Properties


        // note : Class Constructor
        public UnfoldObject(UnfoldFileFormat.ProcSurfaceObject obj, bool bApplyKFactor)
        {
            // Copies the object's identity and shape data and sizes the bend width. With the
            // factor applied, the width is θ(R + k·t): for π/2, R = 2, k = 0.4, t = 1 that is
            // about 3.77. Without it, the width is 2R·tan(θ/2): for π/2, R = 2 that is 4.
            sObjectName = obj.ObjectName;
            sParentObjectName = obj.ParentBlockName;
            _foldedSurf = null;
            _unfoldedSurf = null;
            bFoldingObject = obj.FoldingObject;
            _bFromParentHole = obj.FromParentHole;
            // The direction is cloned so the length can be set without touching the source object.
            _vUnfoldedDirection = obj.Direction.Clone() as Vector3D;
            if (bFoldingObject)
            {
                if (bApplyKFactor)
                {
                    double YFactor;
                    // A ModifiedRadius of -1 means none; the table factor then uses the nominal
                    // radius, and otherwise MathUtils computes the factor from the object. The
                    // width still uses the nominal Radius in both cases.
                    if (obj.ModifiedRadius == -1)
                    {
                        YFactor = MaterialUtilities.ComputeKFactor(obj.MaterialType, obj.SheetThickness, obj.Radius);
                    }
                    else
                    {
                        YFactor = MathUtils.ComputeKFactor(obj);
                    }
                    _vUnfoldedDirection.Length = obj.GetCylindricalRadAngle() * (obj.Radius + YFactor * obj.SheetThickness);
                }
                else
                {
                    _vUnfoldedDirection.Length = 2.0*obj.Radius*System.Math.Tan(obj.GetCylindricalRadAngle() / 2.0);

                }
            }
            dSheetThickness = obj.SheetThickness;
            dAngle = obj.Angle;
            dRadius = obj.Radius;
            // The identity transform stays in place until UpdateTransformations or Initialize
            // replaces it.
            _tBaseUF = new Transformation(1.0);

        }

        public string GetObjectName()
        {
            return sObjectName;
        }

        public string GetParentObjectName()
        {
            return sParentObjectName;
        }

        /// <summary>
        /// Computes where this object's edge sits in the flat layout. A root edge stays where it is
        /// if it lies in XY, otherwise it is laid on the X axis from the origin. After a non-fold
        /// parent the edge is mapped by the parent's transform. After a fold the edge is placed
        /// past the fold's unfolded width.
        /// </summary>
        public void UpdateUnfoldedP1P2(UnfoldObject parent, bool bUnvisibleObjectInHoleFold)
        {
            if (parent == null) // no parent: keep the folded coordinates if they lie in the XY plane
            {
                double dTol = UserMode._dTolerance;
                // Projecting onto XY and back shows whether a point has a non-zero Z.
                Point2D p1Projected = Plane.XY.Project(P1Folded);
                Point2D p2Projected = Plane.XY.Project(P2Folded);
                if (Plane.XY.PointAt(p1Projected).DistanceTo(P1Folded) < dTol &&
                    Plane.XY.PointAt(p2Projected).DistanceTo(P2Folded) < dTol)
                {
                    P1Unfolded = P1Folded.Clone() as Point3D;
                    P2Unfolded = P2Folded.Clone() as Point3D;
                    return;
                }
                // A root edge of length 50 outside XY becomes (0,0,0)–(50,0,0).
                double dLength = P1Folded.DistanceTo(P2Folded);
                P1Unfolded = new Point3D();
                Vector3D vAxisX = Vector3D.AxisX;
                vAxisX.Length = dLength;
                P2Unfolded = P1Unfolded + vAxisX;
                return;
            }

            P1Unfolded = P1Folded.Clone() as Point3D;
            P2Unfolded = P2Folded.Clone() as Point3D;

            // The parent is looked up by name in the input list, and later the fold is looked up
            // in unfoldingObjList, which shares that order.
            int iParentIndex = ProcSurfaceObjectList.getProcSurfObjIndex(parent.sObjectName);
            ProcSurfaceObject myParent = UnfoldFileFormat.ProcSurfaceObjectList.ProcSurfObj[iParentIndex];

            if (parent.bFoldingObject)
            {
                int iObjIdx = ProcSurfaceObjectList.getProcSurfObjIndex(sObjectName);
                ProcSurfaceObject myObj = UnfoldFileFormat.ProcSurfaceObjectList.ProcSurfObj[iObjIdx];

                //Cup joint case
                Vector3D vectAjout, vectInitial, vectFinal;
                UnfoldObject foldObj = null;
                ProcSurfaceObject foldingObjectByVertexExtrusion;
                int iFoldIndex;
                // When the parent is a VertexExtrusion (not the first object), the fold to attach
                // to is the parent's own parent; otherwise the parent itself is the fold.
                if (iParentIndex>0 && (myParent.ObjectType== Profirst_Unfold_Lib2018.ObjectType.VertexExtrusion))
                {

                    for (iFoldIndex = 0; iFoldIndex < iNbObjects; iFoldIndex++)
                    {
                        if (unfoldingObjList[iFoldIndex].sObjectName == parent.sParentObjectName)
                        {
                            foldObj = unfoldingObjList[iFoldIndex];
                            break;
                        }
                    }

                    int iFoldObjectIndexByVertexExtrusion =
                        ProcSurfaceObjectList.getProcSurfObjIndex(parent.sParentObjectName);
                    foldingObjectByVertexExtrusion =
                        ProcSurfaceObjectList.ProcSurfObj[iFoldObjectIndexByVertexExtrusion];
                }
                else
                {
                    //if it's not a cup-joint case
                    foldObj = parent;
                    foldingObjectByVertexExtrusion = myParent;
                }

                // For an invisible object inside a hole in the fold, the width is only the arc up
                // to the object. The angle is measured at a point one radius behind the fold edge,
                // between the edge projection of the object's start and the start itself, and the
                // width is that angle times (R + k·t).
                if (bUnvisibleObjectInHoleFold)
                {

                    ProcSurfaceObject realObj = ProcSurfaceObjectList.getProcSurObjByName(sObjectName);
                    var dir = foldingObjectByVertexExtrusion.GetParentOrientedDepthDirection();
                    var dirNeg = -1 * dir;
                    dirNeg.Length = foldingObjectByVertexExtrusion.Radius;
                    Segment3D part = new Segment3D(foldingObjectByVertexExtrusion.OrigEdgeP1,
                        foldingObjectByVertexExtrusion.OrigEdgeP2);
                    var pPrj = realObj.IsInteriorParentOriented() ? realObj.OrigEdgeP1 : realObj.OrigEdgeP1 + realObj.DepthDirection;
                    Point3D pPrimInt = pPrj;
                    var pPrimInt2 = pPrimInt.ProjectTo(part);
                    var vec1 = new Vector3D(pPrimInt2 + dirNeg, pPrimInt2);
                    var vec2 = new Vector3D(pPrimInt2 + dirNeg, pPrimInt);
                    var dAngle = CustomLib3D.AngleBetween(vec1, vec2);
                    vectAjout = foldObj._vUnfoldedDirection.Clone() as Vector3D;

                    double dYFactor;
                    if (foldingObjectByVertexExtrusion.ModifiedRadius == -1)
                    {
                        dYFactor = MaterialUtilities.ComputeKFactor(foldingObjectByVertexExtrusion.MaterialType, foldingObjectByVertexExtrusion.SheetThickness, foldingObjectByVertexExtrusion.Radius);
                    }
                    else
                    {
                        dYFactor = MathUtils.ComputeKFactor(foldingObjectByVertexExtrusion);
                    }
                    vectAjout.Length = dAngle * (foldingObjectByVertexExtrusion.Radius + dYFactor * foldingObjectByVertexExtrusion.SheetThickness);
                    // The object's ends are projected onto the fold's folded edge, and the offsets
                    // from the fold's endpoints carry along its position along the edge.
                    Segment3D mySegment = new Segment3D(foldObj.P1Folded, foldObj.P2Folded);

                    Point3D P1FoldedProj = P1Folded.ProjectTo(mySegment);
                    Point3D P2FoldedProj = P2Folded.ProjectTo(mySegment);
                    vectInitial = new Vector3D(foldObj.P1Folded, P1FoldedProj);
                    vectFinal = new Vector3D(foldObj.P2Folded, P2FoldedProj);

                    UnfoldObject unfoldObjByVertexExtrusion = null;

                    // These offsets are mapped with the transform of the fold's parent; if that
                    // parent isn't in the list, the unfolded points keep their folded copies.
                    foreach (UnfoldObject foldObject in unfoldingObjList)
                    {
                        if (foldObject.sObjectName ==
                            foldObj.sParentObjectName)
                        {
                            unfoldObjByVertexExtrusion = foldObject;
                        }
                    }

                    if (unfoldObjByVertexExtrusion == null)
                    {
                        return;
                    }
                    vectInitial.TransformBy(unfoldObjByVertexExtrusion._tBaseUF);
                    vectFinal.TransformBy(unfoldObjByVertexExtrusion._tBaseUF);
                    
                }
                else
                {

                    // By default the full bend width of the fold is added.
                    vectAjout = foldObj._vUnfoldedDirection.Clone() as Vector3D;
                    Point3D pend1FSurface = null, pend2FSurface = null;
                    if (foldingObjectByVertexExtrusion.FoldingObject)
                    {
                        double dAFangle =
                            CustomLib3D.AngleBetween(foldingObjectByVertexExtrusion.DepthDirection, myObj.DepthDirection);
                        // When this object's depth direction differs from the fold's by more than
                        // 1°, only the remaining angle is unfolded: the width becomes (θ −
                        // difference)(R + k·t).
                        if (dAFangle > Math.PI / 180.0)
                        {
                            ProcSurfaceObject copyMyParent = new ProcSurfaceObject(foldingObjectByVertexExtrusion);
                            double dYFactor;
                            if (copyMyParent.ModifiedRadius == -1)
                            {
                                dYFactor = MaterialUtilities.ComputeKFactor(copyMyParent.MaterialType, copyMyParent.SheetThickness, copyMyParent.Radius);
                            }
                            else
                            {
                                dYFactor = MathUtils.ComputeKFactor(copyMyParent);
                            }

                            var angleTravail = copyMyParent.GetCylindricalRadAngle() - dAFangle;
                            vectAjout.Length = angleTravail * (copyMyParent.Radius + dYFactor * copyMyParent.SheetThickness);
                        }
                    }

                    // The fold's end-surface edge gives the segment the object's ends are
                    // projected onto.
                    if (pend1FSurface == null || pend2FSurface == null)
                    {
                        foldingObjectByVertexExtrusion.getEndSurfaceFoldingBasic(ref pend1FSurface, ref pend2FSurface);
                    }

                    Segment3D mySegment = new Segment3D(pend1FSurface, pend2FSurface);
                    Point3D P1FoldedProj = P1Folded.ProjectTo(mySegment);
                    Point3D P2FoldedProj = P2Folded.ProjectTo(mySegment);

                    vectInitial = new Vector3D(pend1FSurface, P1FoldedProj);
                    vectFinal = new Vector3D(pend2FSurface, P2FoldedProj);
                    
                    // The offsets are moved into the layout with the fold's own transform, so they
                    // line up with the fold's unfolded points.
                    vectInitial.TransformBy(foldObj._tBaseUF);
                    vectFinal.TransformBy(foldObj._tBaseUF);
                }
                // Start point on the fold's far side: the fold's unfolded endpoint (P2 instead of
                // P1 when the fold used its top face), plus the offset along the edge, plus the
                // bend width.
                P1Unfolded = (foldObj.bUseTopSurface ? foldObj.P2Unfolded : foldObj.P1Unfolded) + vectInitial + vectAjout;
                P2Unfolded = (foldObj.bUseTopSurface ? foldObj.P1Unfolded : foldObj.P2Unfolded) + vectFinal + vectAjout;
            }
            else
            { // the parent is not a folding object
                // Without a fold in between, the folded points are carried by the parent's
                // transform unchanged.
                P1Unfolded.TransformBy(parent._tBaseUF);
                P2Unfolded.TransformBy(parent._tBaseUF);
            }
        }

        /// <summary>
        /// Chooses which face of the object to unfold, sets the folded edge points to match, takes
        /// that face's surface with holes, and stretches a folding object's surface by dYScale. It
        /// returns 0 when the surface has outer edges, and -1 otherwise.
        /// </summary>
        public int UpdateFoldedSurfaceAndVertices(UnfoldFileFormat.ProcSurfaceObject obj, UnfoldObject parent,
            double dYScale)
        {
            int iReturn = -1;

            Vector3D v2Test = null;

            #region bInterior : One object or (the parent and this object are the same), model 1 to compute
            bUseTopSurface = false;
            if (parent != null)
            {
                // After a fold, the child keeps the fold's face choice, except for
                // VEInteriorFolding objects.
                if ((parent.bFoldingObject)  && (obj.ObjectType!= Profirst_Unfold_Lib2018.ObjectType.VEInteriorFolding))
                {
                    bUseTopSurface = parent.bUseTopSurface;
                    v2Test = obj.DepthDirection.Clone() as Vector3D;
                }
                else
                {
                    ProcSurfaceObject myParent =
                        UnfoldFileFormat.ProcSurfaceObjectList.getProcSurObjByName(sParentObjectName);
                    // After a flat parent, the face flips when the planes through the parent's
                    // edge start and the object's edge start (both normal to the depth direction)
                    // are not coincident, meaning the object is offset from the parent by the
                    // thickness; otherwise the parent's face is kept.
                    v2Test = obj.FoldingObject ? obj.GetParentOrientedDepthDirection() : obj.DepthDirection.Clone() as Vector3D;

                    Point3D p1 = myParent.OrigEdgeP1.Clone() as Point3D;
                    Plane plane1 = new Plane(p1, v2Test);
                    Plane plane2 = new Plane(obj.OrigEdgeP1, v2Test);
                    Segment3D line = null;
                    var typeIntersection = MathUtils.Intersection(plane1, plane2, ref line);

                    if (!typeIntersection.Equals(devDept.Geometry.planeIntersectionType.coincident))
                    {
                        bUseTopSurface = !parent.bUseTopSurface;
                    }
                    else
                    {
                        bUseTopSurface = parent.bUseTopSurface;
                    }
                }

                // Using the top face swaps the edge ends and moves them by the depth vector, so
                // the edge runs the same way on the other face.
                P1Folded = bUseTopSurface ? obj.OrigEdgeP2 + v2Test : obj.OrigEdgeP1.Clone() as Point3D;
                P2Folded = bUseTopSurface ? obj.OrigEdgeP1 + v2Test : obj.OrigEdgeP2.Clone() as Point3D;
            }
            #endregion bInterior : One folding object and its mother surface to compute
            else
            {
                // A root object uses its original edge ends unchanged.
                P1Folded = obj.OrigEdgeP1.Clone() as Point3D;
                P2Folded = obj.OrigEdgeP2.Clone() as Point3D;
            }

            //set _foldedSurf
            _foldedSurf = obj.GetSurfaceWithHoles2(bUseTopSurface);
            // The surface is taken from the object with the chosen face; a null surface or missing
            // outer edges fails the step.
            if (_foldedSurf != null && _foldedSurf.ExtEdges != null)
            {
                // The stretch is perpendicular to the folded edge and turns the bend's folded
                // surface into its unfolded width.
                if (bFoldingObject == true && dYScale != 1)
                {
                    Segment3D ref3D = new Segment3D(P1Folded, P2Folded);
                    _foldedSurf.ScaleNonUniform(ref3D, dYScale);
                }
                iReturn = 0;
            }
            else
                return -1;
            return iReturn;
        }

        /// <summary>
        /// Builds _tBaseUF, which moves the folded edge onto the unfolded edge and the surface
        /// normal onto +Z, then copies the folded surface into _unfoldedSurf. It returns -1 if the
        /// unfolded points, the surface or its plane are missing, or if the transform has a zero
        /// scale.
        /// </summary>
        public int UpdateTransformations()
        {
            if (P1Unfolded == null || P2Unfolded == null || _foldedSurf == null ||
                _foldedSurf.PlanarPlane == null)
                return -1;
            Vector3D vectzPlaneTopFace = _foldedSurf.PlanarPlane.AxisZ;
            Vector3D vectzPlanebaseView = Vector3D.AxisZ;
            // Three point pairs fix the transform: both edge ends, plus the point one normal above
            // P1, which is sent one unit above P1Unfolded along Z, so the surface lands flat with
            // its normal up.
            _tBaseUF = new Align3D(P2Folded, P2Unfolded, P1Folded, P1Unfolded, P1Folded + vectzPlaneTopFace, P1Unfolded + vectzPlanebaseView);

            // A zero scale factor shows a degenerate alignment, such as a folded edge of zero
            // length.
            if (_tBaseUF.ScaleFactorX == 0 || _tBaseUF.ScaleFactorY == 0 || _tBaseUF.ScaleFactorZ == 0)
                return -1;
            _unfoldedSurf = new CustomEntity(_foldedSurf);
            return 0;
        }
        /// <summary>
        /// Moves the unfolded copy into the layout and updates _vUnfoldedDirection. It must run
        /// after UpdateTransformations, and it returns -1 while no copy exists.
        /// </summary>
        public int UpdateUnfoldedSurface()
        {
            if (_unfoldedSurf == null)
                return -1;

            
            _unfoldedSurf.TransformBy(_tBaseUF);
            // For a bend, the direction is rebuilt perpendicular to the unfolded edge within the
            // flat surface (normal × edge), keeping the width computed in the constructor.
            if ((bFoldingObject)  && (!_vUnfoldedDirection.IsZero))
            {
                Vector3D axisFoldLine = new Vector3D(P2Unfolded,P1Unfolded);
                var previousLength = _vUnfoldedDirection.Length;
                _vUnfoldedDirection = Vector3D.Cross(_unfoldedSurf.PlanarPlane.AxisZ, axisFoldLine);
                _vUnfoldedDirection.Length = previousLength;
            }
            else
                _vUnfoldedDirection.TransformBy(_tBaseUF);

            return 0;
        }

        /// <summary>
        /// Compute the intersection line between the unfolded surface and the line through the two given points
        /// </summary>
        /// <param name="unfoldedSurf"></param>
        /// <param name="pInt1"></param>
        /// <param name="pInt2"></param>
        /// <param name="bUseHole"></param>
        /// <returns></returns>
        private Line ComputeIntersection(CustomEntity unfoldedSurf, Point3D pInt1, Point3D pInt2,bool bUseHole=true)
        {
            // Clips the infinite line through pInt1 and pInt2 to the surface: it takes all
            // crossing points and spans the two extremes. It returns null when an input is null or
            // nothing crosses.
            Line line = null;

            if ((unfoldedSurf != null) && (pInt1 != null) && (pInt2 != null))
            {
                Vector3D myvector = new Vector3D(pInt1, pInt2);
                Point3D middle = new Segment3D(pInt1,pInt2).MidPoint;

                // The line is passed as its midpoint and direction, and bUseHole controls whether
                // holes split the crossings.
                List<Point3D> lpInt = unfoldedSurf.IntersectWith(middle, myvector,bUseHole);
                if ((lpInt != null) && (lpInt.Count()>0))
                {
                    // If no span can be formed from the crossings, the original points are used
                    // for the line.
                    Segment3D seg = CustomLib2D.MaximizeSeg(lpInt);
                    if (seg!=null)
                    {
                        pInt1=seg.P0.Clone() as Point3D;
                        pInt2=seg.P1.Clone() as Point3D;
                    }
                    line= new Line(pInt1, pInt2);
                }
            }
            return line;
        }

        /// <summary>
        /// Applies the HoleInFoldProcess setting to holes found in a VE contact area. 0 does
        /// nothing; 1 and 4 redraw the holes as Simple or Pressfit; 3 shrinks circular holes; 2
        /// adds a crack line or oblong. Each handler swaps the holes' queued edges for tagged
        /// copies, which the later merge adds as they are.
        /// </summary>
        static private void UpdateHolesInFold(List<CompositeCurve> lInterHoles, Line foldingCenterLine, List<Line> lFoldingVeContactLines,double dCrackOblongWidth)
        {
            if ((lInterHoles) == null) return;
            if ((UnfoldSettings.SettingsManager.UnfoldFileHoleInFoldProcess == 0)) return;
          if ((UnfoldSettings.SettingsManager.UnfoldFileHoleInFoldProcess == 4) || (UnfoldSettings.SettingsManager.UnfoldFileHoleInFoldProcess == 1))
          {
            eLineType iTypeToSet;
            bool bFound;
            bool bError = false;
            iTypeToSet = (UnfoldSettings.SettingsManager.UnfoldFileHoleInFoldProcess == 4) ? eLineType.Pressfit : eLineType.Simple;
            List<CompositeCurve> ccl = new List<CompositeCurve>();
            foreach (CompositeCurve cc in lInterHoles)
            {
              bFound = false;
              foreach (var ccurve in cc.CurveList)
              {
                // Each curve of the hole is searched among the queued edges, and the first
                // matching piece is removed, together with its composite curve when that is its
                // only piece.
                foreach (CompositeCurve ccInList in _lTemporaryEdges)
                {
                  ICurve ic = null;
                  foreach (ICurve ic2 in ccInList.CurveList)
                  {
                    if (CustomLib2D.AreSame(ccurve, ic2, ref bError))
                    {
                      ic = ic2;
                      bFound = true;
                      break;
                    }
                    
                  }
                  if (ic != null)
                  {
                    if (ccInList.CurveList.Count()==1)
                      _lTemporaryEdges.Remove(ccInList);
                    else
                      ccInList.CurveList.Remove(ic);
                    
                    // The break ends the enumeration of _lTemporaryEdges right after it is
                    // modified, before the foreach would step again.
                    break;
                  }
                }
              }
              // Only holes that had queued edges are replaced; the copy is tagged so the merge
              // neither matches nor alters it.
              if (bFound)
              {
                var ccToSet = cc.Clone() as CompositeCurve;
                CustomLib2D.ChangeLineType(ref ccToSet, iTypeToSet);
                ccToSet.EntityData = new SurfaceProperties("bDoNotComputeIntersections");
                ccl.Add(ccToSet);
              }
            }
            _lTemporaryEdges.AddRange(ccl);
          }
          else if (UnfoldSettings.SettingsManager.UnfoldFileHoleInFoldProcess == 3)
          {
            // smaller Hole
            UpdateHoleUnFoldProcessSmallerHole(lInterHoles, foldingCenterLine, lFoldingVeContactLines);

          }
          else if (UnfoldSettings.SettingsManager.UnfoldFileHoleInFoldProcess == 2)
          {
            // The crack handler needs the fold center line to project onto.
            if (foldingCenterLine != null)
              UpdateHoleUnFoldProcessCrack(lInterHoles, foldingCenterLine, lFoldingVeContactLines, dCrackOblongWidth);
          }
        }
        /// <summary>
        /// For each queued hole: a circle crossing a VE contact line, with its center on the line
        /// square to the fold, is kept as Engraving, and a smaller concentric Contour circle is
        /// added. Any other hole is redrawn as Simple with the "OneBigOneSmallStipples" line type.
        /// </summary>
        private static void UpdateHoleUnFoldProcessSmallerHole(List<CompositeCurve> lInterHoles, Line foldingCenterLine,List<Line> lFoldingVeContactLines)
        {
          var CCToReturn = new List<CompositeCurve>();
          bool bFound = false, bError = false;
          bool bReplaced;
          Point3D pCenter = null;
          double dRadius = 0.0;
          foreach (CompositeCurve cc in lInterHoles)
          {
            bFound = false;
            bReplaced = false;
            foreach (var ccurve in cc.CurveList)
            {
              foreach (CompositeCurve ccInList in _lTemporaryEdges)
              {
                ICurve ic = null;
                foreach (ICurve ic2 in ccInList.CurveList)
                {
                  if (CustomLib2D.AreSame(ccurve,ic2,ref bError))
                  {
                      ic = ic2;
                      bFound = true;
                      break;
                  }
                }
                if (ic != null)
                {
                  if (ccInList.CurveList.Count() == 1)
                    _lTemporaryEdges.Remove(ccInList);
                  else
                    ccInList.CurveList.Remove(ic);

                  break;
                }
              }
            }
            if (bFound)
            {
              var ccToSet = cc.Clone() as CompositeCurve;
              Segment3D SegPliage = new Segment3D(foldingCenterLine.StartPoint, foldingCenterLine.EndPoint);

              if (CustomLib2D.IsCircle(ccToSet.CurveList,ref pCenter,ref dRadius))
              {
                Point3D pIntVeContact = null;
                Segment3D segIntVeContact=null;
                // Only the first contact line that meets the circle is used.
                foreach (Line line in lFoldingVeContactLines)
                {
                  foreach (ICurve ic in ccToSet.CurveList)
                  {
                    Point3D[] ip = CustomLib2D.Intersection(line, ic, UserMode._dTolerance);
                    if (ip!=null && ip.Count() > 0)
                    {
                      pIntVeContact = ip[0];
                      segIntVeContact=new Segment3D(line.StartPoint,line.EndPoint);
                      break;
                    }
                  }

                  if (pIntVeContact!=null) break;
                }

                if (pIntVeContact!=null)
                {
                  // is center aligned with folding line
                  var vector1=new Vector3D(pCenter,pCenter.ProjectTo(segIntVeContact));
                  // The two vectors from the center, to the contact line and to the fold line,
                  // must match, meaning the center lies on a line square to both.
                  var vector2=new Vector3D(pCenter,pCenter.ProjectTo(SegPliage));

                  if (CustomLib2D.AreSimilar(vector1,vector2))
                  {
                    // The new radius is one unit less than the center's distance to the contact
                    // line. A center 5 from the line with radius 6 gives 4, and the new circle is
                    // added because |6 − 4| ≥ 1.
                    var difference = vector1.Length - 1.0;
                    if (difference > 0.0)
                    {
                      if (Math.Abs(dRadius - difference) >= 1.0 - UserMode._dTolerance)
                      {
                        bReplaced = true;
                        // transforming previous circle shape to the new shape :
                        CustomLib2D.ChangeLineType(ref ccToSet, eLineType.Engraving);
                        ccToSet.EntityData = new SurfaceProperties("bDoNotComputeIntersections");
                        CCToReturn.Add(ccToSet);
                        // add the new smaller circle
                        Circle ct = new Circle(Plane.XY, pCenter, difference);
                        // The smaller circle is built in the XY plane at the original center.
                        var compCurve = CustomLib2D.CreateCompositeCurve(ct);
                        CustomLib2D.ChangeLineType(ref compCurve, eLineType.Contour);
                        compCurve.EntityData = new SurfaceProperties("bDoNotComputeIntersections");

                        CCToReturn.Add(compCurve);
                      }

                    }
                  }
                }
              }

              // Holes that are not replaced still get their tagged copy, so they are not lost when
              // their queued edges were removed.
              if (!bReplaced)
              {
                CustomLib2D.ChangeLineType(ref ccToSet, eLineType.Simple);
                ccToSet.LineTypeName = "OneBigOneSmallStipples";
                ccToSet.EntityData = new SurfaceProperties("bDoNotComputeIntersections");
                CCToReturn.Add(ccToSet);
              }
              
            }
          }
          // The new curves go into the queue so ComputeViewportIntersections adds them with the
          // other edges.
          _lTemporaryEdges.AddRange(CCToReturn);
        }

        /// <summary>
        /// Redraws each queued hole as a tagged Contour and adds a crack across it along the fold
        /// line. The crack is a Cutline when the first object's thickness is at most the setting
        /// maximum, otherwise an oblong of width dCrackOblongWidth.
        /// </summary>
        private static void UpdateHoleUnFoldProcessCrack(List<CompositeCurve> lInterHoles, Line foldingCenterLine, List<Line> lFoldingVeContactLines, double dCrackOblongWidth)
        {
          var CCToReturn = new List<CompositeCurve>();
          bool bFound = false, bError = false;
          Segment3D SegPliage = new Segment3D(foldingCenterLine.StartPoint, foldingCenterLine.EndPoint);
          // The maximum thickness is parsed from the settings string with StringProcess.GetDouble.
          var dMaxSheetThickness = UnfoldSettings.StringProcess.GetDouble(UnfoldSettings.SettingsManager.UnfoldFileHoleInFoldCrackSheetThicknessMax);
          int i = -1;
          Segment3D finalTransformation = null;
          foreach (CompositeCurve cc in lInterHoles)
          {
            i += 1;
            bFound = false;
            foreach (var ccurve in cc.CurveList)
            {
              foreach (CompositeCurve ccInList in _lTemporaryEdges)
              {
                ICurve ic = null;
                foreach (ICurve ic2 in ccInList.CurveList)
                {
                  if (CustomLib2D.AreSame(ccurve, ic2, ref bError))
                  {
                      ic = ic2;
                      bFound = true;
                      break;
                  }
                }
                if (ic != null)
                {
                  if (ccInList.CurveList.Count() == 1)
                    _lTemporaryEdges.Remove(ccInList);
                  else
                    ccInList.CurveList.Remove(ic);
                  break;
                }
              }
            }
            if (bFound)
            {
              var ccToSet = cc.Clone() as CompositeCurve;

              CustomLib2D.ChangeLineType(ref ccToSet, eLineType.Contour);
              ccToSet.EntityData = new SurfaceProperties("bDoNotComputeIntersections");
              CCToReturn.Add(ccToSet);

              List<Point3D> lPForCrack=new List<Point3D>();
              // The crack's span comes from where the contact lines cross the hole, projected onto
              // the fold line; the first contact line giving at least two points is used.
              foreach (Line line in lFoldingVeContactLines)
              {
                lPForCrack.Clear();
                foreach (ICurve ic in ccToSet.CurveList)
                {
                  Point3D[] ip = CustomLib2D.Intersection(line, ic, UserMode._dTolerance);
                  if (ip != null && ip.Count() > 0)
                  {
                    
                    foreach (Point3D p in ip)
                    {
                      lPForCrack.Add(p.ProjectTo(SegPliage));
                    }
                  }
                }
                if (lPForCrack.Count>1)
                  break;
              }
              // Without two crossing points, the hole's regenerated vertices projected onto the
              // fold line give the span.
              if (lPForCrack.Count<2)
              {
                ccToSet.Regen(UserMode._dTolerance);
                lPForCrack.Clear();
                foreach (var point in ccToSet.Vertices)
                {
                  lPForCrack.Add(point.ProjectTo(SegPliage));
                }
              }

              if (lPForCrack.Count > 1)
              {
                // The widest span of the projected points is intersected with the fold segment,
                // and the shared part becomes the crack.
                var seg = CustomLib2D.MaximizeSeg(lPForCrack);
                
                List<Segment3D> lTemp = new List<Segment3D>();
                CustomLib2D.AreColinearAndIntersected(seg, SegPliage, ref finalTransformation, ref lTemp, UserMode._dTolerance);
                if (finalTransformation != null)
                {
                  if (finalTransformation.Length > UserMode._dTolerance)
                  {
                    var dLine = new Line(finalTransformation.P0, finalTransformation.P1);
                    CompositeCurve cc_dline = CustomLib2D.CreateCompositeCurve((dLine));
                    // The crack line is added only if it meets none of the holes in the list.
                    bool bAlreadyExists = false;
                    foreach (var CrackCC in lInterHoles)
                    {
                      if (CustomLib2D.IntersectionCompositeCurveNew(CrackCC, cc_dline, UserMode._dTolerance))
                      {
                        bAlreadyExists = true;
                        break;
                      }
                    }
                    if (!bAlreadyExists)
                    {
                      if (unfoldingObjList[0].dSheetThickness <= dMaxSheetThickness)
                      {
                        CustomLib2D.ChangeLineType(ref cc_dline, eLineType.Cutline);
                        cc_dline.EntityData = new SurfaceProperties("bDoNotComputeIntersections");
                        CCToReturn.Add(cc_dline);
                      }
                      else
                      {
                        // compute an oblong instead of the crack line
                        var ccOblong = CustomLib2D.CreateOblongInt(finalTransformation, dCrackOblongWidth, Vector3D.AxisZ);
                        // The oblong is built around the crack segment with +Z as its normal.
                        CustomLib2D.ChangeLineType(ref ccOblong, eLineType.Contour);
                        ccOblong.EntityData = new SurfaceProperties("bDoNotComputeIntersections");
                        CCToReturn.Add(ccOblong);
                      }
                    }
                  }
                }
              }
            }
          }
          // The redrawn holes and cracks are queued for the final merge.
          _lTemporaryEdges.AddRange(CCToReturn);
        }

    }

}
