/*
 * Drives an interactive tool for drawing and editing a folded profile in an Eyeshot viewport. In
 * step 0, grid-snapped points on the YZ plane become a chain of straight ProcSurfaceObjects
 * appended to ProcSurfaceObjectList. In step 1, hovering highlights an object and hands it to
 * PullMode for editing. MouseMove and MouseDown both go through FinishObject, the first to build a
 * temporary preview and the second to commit, so they share pCurrentStart, pCurrentEnd and
 * click_nb. _lOrigObj keeps copies of the section, which SetWidth and DrawProfilPattern rebuild
 * the scene from; with base pattern 1 the section is repeated on four sides of a rectangle and the
 * sides are adapted at the corners. The constructor swaps the viewport grid, and Dispose resets
 * the state and puts the saved grid back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using uc = UnfoldFileFormat;
using UnfoldFileFormat;
using UnfoldSettings;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace ZenriVo
{
    /// <summary>
    /// Holds one profile session. Every method reads or writes the static ProcSurfaceObjectList,
    /// UserMode and SettingsManager state as well as its own fields, so the step order matters:
    /// drawing in Step 0, then StartEditProfile, then editing in Step 1.
    /// </summary>
    public class ProfilMode
    {
        /// <summary>
        /// Viewport the mode draws in. Its grid 0 is replaced in the constructor and restored in
        /// Dispose.
        /// </summary>
        private readonly DesignViewport singleViewportLayout;
        /// <summary>
        /// Editor that EditObject and EraseTemporaryObjects calls are delegated to; the PullMode
        /// property can replace it.
        /// </summary>
        private PullMode pullMode;
        /// <summary>
        /// MouseDown projects and snaps the clicked point into start and end, but FinishObject
        /// builds segments from pCurrentStart and pCurrentEnd, not from these.
        /// </summary>
        private Point3D start;
        private Point3D end;
        /// <summary>
        /// Last hovered point on the drawing plane, snapped to the grid in step 0. MouseDown copies
        /// it into pCurrentStart or pCurrentEnd, so a click uses the position of the last mouse
        /// move rather than the click location.
        /// </summary>
        private Point3D current;
        /// <summary>
        /// Drawing plane, set to YZ to match the grid plane whose normal is the X axis.
        /// </summary>
        private Plane plane;
        /// <summary>
        /// 0 until the first left click in step 0, then 1. MouseDown never raises it past 1, and
        /// FinishObject acts only while it is 1.
        /// </summary>
        private int click_nb;
        /// <summary>
        /// 0 while the profile is being drawn, 1 after StartEditProfile while objects are edited.
        /// </summary>
        private int iStep;
        /// <summary>
        /// MouseMove returns -1 at once when this is false; the constructor and Reset set it to
        /// true.
        /// </summary>
        private bool bIsMoving;
        /// <summary>
        /// Committed segments in click order, used by Undo; iSegCreationIndex is the index of the
        /// last one, or -1 when there are none.
        /// </summary>
        private List<Segment3D> segCreation;
        private int iSegCreationIndex;
        /// <summary>
        /// Ends of the segment being drawn. pCurrentEnd is passed by ref to GetClosestDirection, so
        /// FinishObject may move it onto an axis.
        /// </summary>
        private Point3D pCurrentStart;
        private Point3D pCurrentEnd;
        /// <summary>
        /// Name of the highlighted object in step 1, or null when nothing is selected.
        /// </summary>
        private string sCurrentObject;
        private Grid prevGrid;
        /// <summary>
        /// Screen position of the previous MouseMove event, used to skip events that did not move.
        /// </summary>
        private System.Drawing.Point previousPoint;
        /// <summary>
        /// Copies of the section objects taken by SetOrigObj or StartEditProfile. SetWidth and
        /// DrawProfilPattern rebuild ProcSurfaceObjectList from them.
        /// </summary>
        private List<ProcSurfaceObject> _lOrigObj;

        /// <summary>
        /// Switches the viewport to shaded display and right view. It installs a grid from -100000
        /// to 100000 on the plane through the origin with normal X, spaced at the UserMode grid
        /// step, in grey with alpha 0x7f. Width starts at 100 and the dimension start face comes
        /// from the settings.
        /// </summary>
        public ProfilMode(DesignViewport singleViewportLayout)
        {
            this.singleViewportLayout = singleViewportLayout;

            this.singleViewportLayout.ActiveViewport.DisplayMode = displayType.Shaded;

            pullMode = new PullMode(singleViewportLayout);

            this.singleViewportLayout.SetView(viewType.Right);

            // Saved so that Dispose can put the viewport's own grid back.
            this.prevGrid = this.singleViewportLayout.ActiveViewport.Grids[0];
            Color c = Color.FromArgb(0x7f, 128, 128, 128);
            Point2D p1 = new Point2D(-(100000), -(100000));
            Point2D p2 = new Point2D(100000, 100000);
            Grid g = new Grid(p1, p2, (double)UserMode.GetGridStep(), new Plane(new Point3D(0, 0, 0), Vector3D.AxisX), c, Color.Black, Color.Black, false, true, true, false, 10, 100, 0, c);
            this.singleViewportLayout.ActiveViewport.Grids[0] = g;
            this.segCreation = new List<Segment3D>();
            this.iSegCreationIndex = -1;
            this._lOrigObj = new List<ProcSurfaceObject>();

            this.plane = Plane.YZ;
            this.click_nb = 0;
            this.bIsMoving = true;
            this.iStep = 0;
            this.sCurrentObject = null;
            UserMode.ProfilModeSet.Width = 100;
            UserMode.ProfilModeSet.CurrentCotaStartFace = SettingsManager._settings.iCota_startFace;
            this.previousPoint = new System.Drawing.Point();
        }

        public PullMode PullMode
        {
            get => pullMode;
            set => pullMode = value;
        }

        public string CurrentObject
        {
            get => sCurrentObject;
            set => sCurrentObject = value;
        }

        /// <summary>
        /// Setting Step directly skips the snapshot and layer work that StartEditProfile does when
        /// it moves from 0 to 1.
        /// </summary>
        public int Step { get => iStep; set => iStep = value; }
        public List<ProcSurfaceObject> OrigObj => this._lOrigObj;

        /// <summary>
        /// Replaces the snapshot with new ProcSurfaceObject instances built from each given object.
        /// A null list leaves the snapshot as it is, while an empty list clears it.
        /// </summary>
        public void SetOrigObj(List<ProcSurfaceObject> lObjects)
        {
            if (lObjects != null)
            {
                this._lOrigObj.Clear();
                foreach (var obj in lObjects)
                {
                    this._lOrigObj.Add(new ProcSurfaceObject(obj));
                }
            }
        }

        /// <summary>
        /// Calls Reset, which restores colours, counters and settings, and then puts the grid saved
        /// in the constructor back in place of the profile grid.
        /// </summary>
        public void Dispose()
        {
            Reset();
            this.singleViewportLayout.ActiveViewport.Grids[0] = prevGrid;
        }

        /// <summary>
        /// Returns a clone of current, so the caller can change it without moving current. current
        /// is null until a MouseMove has projected a point, and Clone on null throws.
        /// </summary>
        public Point3D GetCurrentPoint()
        {
            return (current as Point2D).Clone() as Point3D;
        }

        public int GetNbClick()
        {
            return this.click_nb;
        }

        /// <summary>
        /// Puts the mode back to step 0 with no clicks, segments, snapshot or selection. The
        /// preview layer is recreated, Width returns to 100, the base pattern returns to 0 and the
        /// measure list is reset. Entries already in ProcSurfaceObjectList are not removed here.
        /// </summary>
        public void Reset()
        {
            // Must run before sCurrentObject is set to null, otherwise the highlighted blocks
            // would keep their green colour.
            ChangeColorObjectAndFoldingChild(this.sCurrentObject, Color.LightCyan);
            ResetLayer("profil_layer");
            segCreation.Clear();
            this.iSegCreationIndex = -1;
            this._lOrigObj.Clear();
            click_nb = 0;
            bIsMoving = true;
            this.iStep = 0;
            UserMode.TemporaryObject = false;
            this.sCurrentObject = null;
            singleViewportLayout.Invalidate();

            UserMode.ProfilModeSet.Width = 100;
            UserMode.ProfilModeSet.ProfilBasePattern = 0;
            this.previousPoint = new System.Drawing.Point();
            // previousPoint is reset to (0,0), so the first MouseMove afterwards is processed
            // unless it happens at the screen origin.
            MeasureChangeList.Reset();
        }

        /// <summary>
        /// In step 0, Esc ends drawing the same way Enter does, by moving to step 1. In step 1 it
        /// removes the highlight and clears the measure and preview layers without leaving the
        /// step, and with base pattern 0 it snapshots the section first. Returns the step after
        /// handling.
        /// </summary>
        public int OnESCKey()
        {
            if (iStep == 0)
            {
                StartEditProfile();
            }
            else if (iStep == 1)
            {
                if (UserMode.ProfilModeSet.ProfilBasePattern == 0)
                {
                    SetOrigObj(ProcSurfaceObjectList.ProcSurfObj.ToList()); // the section as edited (a .luf saved in the mode writes it)
                }
                ChangeColorObjectAndFoldingChild(this.sCurrentObject, Color.LightCyan);
                this.singleViewportLayout.ResetLayer("measure_layer");
                ResetLayer("profil_layer");
                singleViewportLayout.Invalidate();
            }

            return iStep;
        }

        /// <summary>
        /// Enter acts only in step 0, where StartEditProfile moves to step 1. The return value is
        /// the step afterwards.
        /// </summary>
        public int OnENTERKey()
        {
            if (iStep == 0)
            {
                StartEditProfile();
            }

            return iStep;
        }

        /// <summary>
        /// Return codes: 0 when a segment was committed or nothing happened, -1 when FinishObject
        /// refused the segment, 1 when a right click in step 0 started editing, 2 for a right click
        /// in step 1. Left clicks in step 1 fall through and return 0.
        /// </summary>
        public int MouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && iStep == 0) // Launch the creation of object
            {
                // click_nb goes from 0 to 1 on the first click. Later clicks return before
                // reaching the increment, so every click from the second one on commits one more
                // segment starting at the previous end.
                if (click_nb < 2)
                {
                    singleViewportLayout.ScreenToPlane(e.Location, plane, out start);
                    if (start != null)
                    {
                        uc.CustomLib2D.SnapToGrid(ref start);

                        // The first click fixes the start at the hovered point. The end equals the
                        // start until MouseMove moves it at least one grid step away.
                        if (click_nb == 0)
                        {
                            pCurrentStart = current;
                            pCurrentEnd = current;
                        }
                        else
                        {
                            if (bIsMoving)
                            {
                                pCurrentEnd = current;
                            }

                            singleViewportLayout.ScreenToPlane(e.Location, plane, out end);
                            uc.CustomLib2D.SnapToGrid(ref end);
                            // The preview built by MouseMove is erased and TemporaryObject is
                            // cleared before FinishObject runs. This makes the call commit the
                            // object and shorten the previous straight by the fold set-back.
                            pullMode.EraseTemporaryObjects(true);
                            UserMode.TemporaryObject = false;
                            ResetLayer("profil_layer");

                            // The returned point becomes the next start, so segments chain end to
                            // end. A null result keeps click_nb and the segment list unchanged and
                            // returns -1.
                            pCurrentEnd = FinishObject();
                            if (pCurrentEnd != null)
                            {
                                segCreation.Add(new Segment3D(pCurrentStart, pCurrentEnd));
                                iSegCreationIndex++;
                                pCurrentStart = pCurrentEnd;
                                return 0;
                            }
                            else
                            {
                                return -1;
                            }
                        }

                        click_nb++;
                    }
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // Right click in step 0 ends drawing and enters editing; in step 1 it only reports
                // 2 to the caller.
                if (iStep == 0)
                {
                    StartEditProfile();
                    return 1;
                }
                else if (iStep == 1)
                {
                    return 2;
                }
            }

            return 0;
        }

        /// <summary>
        /// Acts only in step 0: it removes the preview objects, snapshots ProcSurfaceObjectList
        /// into _lOrigObj, moves to step 1, recreates the preview layer and zooms to fit.
        /// MeasureChangeList.Init runs on every call, also when the mode is already in step 1.
        /// </summary>
        public void StartEditProfile()
        {
            if (iStep == 0)
            {
                pullMode.EraseTemporaryObjects(true);
                this._lOrigObj.Clear();
                foreach (var obj in ProcSurfaceObjectList.ProcSurfObj)
                {
                    this._lOrigObj.Add(new ProcSurfaceObject(obj));
                }

                this.iStep++;
                ResetLayer("profil_layer");
                singleViewportLayout.ZoomFit();
                singleViewportLayout.Invalidate();
            }

            MeasureChangeList.Init();
        }

        /// <summary>
        /// Returns -1 when movement is disabled. Otherwise it returns 0, or, in step 1 when the
        /// hovered object changes, the code from PullMode.EditObject (1 when the object could not
        /// be coloured). textBoxAnglePos stays null unless EditObject returns something other than
        /// 2.
        /// </summary>
        public int MouseMove(MouseEventArgs e, out Point2D textBoxAnglePos)
        {
            textBoxAnglePos = null;
            if (!bIsMoving)
            {
                return -1;
            }

            System.Drawing.Point pt = e.Location;
            // Distance in screen pixels from the previous event. Point coordinates are integers,
            // so any move of one pixel or more passes the 0.1 test and only a repeat at the same
            // pixel is skipped.
            var dx_mm = (pt.X - previousPoint.X);
            var dy_mm = (e.Location.Y - previousPoint.Y);
            var dxy = System.Math.Sqrt(dx_mm * dx_mm + dy_mm * dy_mm);
            this.previousPoint = e.Location;
            if (dxy > 0.1)
            {
                singleViewportLayout.ScreenToPlane(e.Location, plane, out current);
                if (current != null)
                {
                    if (iStep == 0)
                    {
                        // After SnapToGrid, each coordinate is rounded again to the nearer
                        // multiple of the grid step. d is the multiple toward zero (truncation,
                        // then integer division) and e1 the next multiple away from zero. With
                        // step 10 and X = 23.7, d = 20 and e1 = 30; since 3.7 < 6.3, X becomes 20.
                        // With X = -27, d = -20 and e1 = -30; since 7 > 3, X becomes -30.
                        int iGridStep = UserMode.GetGridStep();
                        uc.CustomLib2D.SnapToGrid(ref current);
                        var d = (int)((Point2D)current).X / iGridStep * iGridStep;
                        var e1 = d > 0 ? d + iGridStep : d - iGridStep;
                        ((Point2D)current).X = System.Math.Abs(System.Math.Abs(((Point2D)current).X) - System.Math.Abs(d)) < System.Math.Abs(System.Math.Abs(((Point2D)current).X) - System.Math.Abs(e1)) ? d : e1;
                        d = (int)((Point2D)current).Y / iGridStep * iGridStep;
                        e1 = d > 0 ? d + iGridStep : d - iGridStep;
                        ((Point2D)current).Y = System.Math.Abs(System.Math.Abs(((Point2D)current).Y) - System.Math.Abs(d)) < System.Math.Abs(System.Math.Abs(((Point2D)current).Y) - System.Math.Abs(e1)) ? d : e1;
                        d = (int)current.Z / iGridStep * iGridStep;
                        e1 = d > 0 ? d + iGridStep : d - iGridStep;
                        current.Z = System.Math.Abs(System.Math.Abs(current.Z) - System.Math.Abs(d)) < System.Math.Abs(System.Math.Abs(current.Z) - System.Math.Abs(e1)) ? d : e1;

                        // Once a click has set an end, the preview is rebuilt only when the
                        // hovered point is at least one grid step from the previous end. This
                        // keeps FinishObject calls to whole grid moves.
                        if (GetNbClick() > 0 && this.pCurrentEnd != null)
                        {
                            if (pCurrentEnd.DistanceTo(current) >= iGridStep)
                            {
                                ResetLayer("profil_layer");
                                // pCurrentEnd is assigned the same point object as current, so
                                // forcing its X to the start's X also changes current. This keeps
                                // the end in the start's YZ plane.
                                this.pCurrentEnd = current;
                                ((Point2D)pCurrentEnd).X = ((Point2D)pCurrentStart).X;
                                pullMode.EraseTemporaryObjects(false);
                                // TemporaryObject = true makes FinishObject build a preview object
                                // without shortening the previous straight.
                                UserMode.TemporaryObject = true;
                                if (FinishObject() != null)
                                {
                                    // The markers are drawn only when FinishObject produced a
                                    // preview: light cyan at the start, firebrick at the end.
                                    ProcSurfaceObjectList.Display(pCurrentStart, "profil_layer", Color.LightCyan, 1);
                                    ProcSurfaceObjectList.Display(pCurrentEnd, "profil_layer", Color.Firebrick, 1);
                                }

                                var t = pCurrentStart.DistanceTo(pCurrentEnd);
                                Console.WriteLine("Dist: " + t);
                            }
                        }
                        else
                        {
                            // Before the first click, the start follows the cursor. The start
                            // marker is drawn only while no segment has been committed.
                            this.pCurrentStart = current;
                            if (iSegCreationIndex == -1)
                            {
                                ResetLayer("profil_layer");
                                ProcSurfaceObjectList.Display(pCurrentStart, "profil_layer", Color.LightCyan);
                            }
                        }

                        ((DesignViewport)ProcSurfaceObjectList.SingleViewportLayout).Invalidate();

                        return 0;
                    }
                    else if (iStep == 1)
                    {
                        // Hover selection applies only with base pattern 0, the single section.
                        if (UserMode.ProfilModeSet.ProfilBasePattern == 0)
                        {
                            devDept.Eyeshot.Environment.SelectedItem selectedItem = ObjectSelection.GetItemUnderMouseCursor(this.singleViewportLayout, e.Location, true);
                            if (selectedItem != null && selectedItem.Item != null && selectedItem.Parents != null && selectedItem.Parents.Count > 0)
                            {
                                // The object name is the block name of the first parent block
                                // reference of the picked entity.
                                string strObjName = selectedItem.Parents.First<BlockReference>().BlockName;
                                if (!string.IsNullOrEmpty(strObjName))
                                {
                                    int iRet = 1;
                                    // A straight object (not a folding object) at an index above 0
                                    // is replaced by the entry before it, so hovering a straight
                                    // selects the preceding entry. Index 0 and the not-found index
                                    // -1 keep the picked name.
                                    int iPosition = ProcSurfaceObjectList.getProcSurfObjIndex(strObjName);
                                    if (iPosition > 0)
                                    {
                                        if (!ProcSurfaceObjectList.ProcSurfObj[iPosition].FoldingObject)
                                        {
                                            strObjName = ProcSurfaceObjectList.ProcSurfObj[iPosition - 1].ObjectName;
                                        }
                                    }

                                    // Nothing happens while the cursor stays on the selected
                                    // object, so EditObject runs once per change of object.
                                    if (strObjName != null && strObjName != this.sCurrentObject)
                                    {
                                        ChangeColorObjectAndFoldingChild(this.sCurrentObject, Color.LightCyan);
                                        this.sCurrentObject = strObjName;

                                        // Green with alpha 128. EditObject runs only when the name
                                        // was found both in the list and among the viewport
                                        // blocks.
                                        if (ChangeColorObjectAndFoldingChild(sCurrentObject, Color.FromArgb(128, 0x00, 0xff, 0x00))) // Green
                                        {
                                            Point3D textboxPos = null;
                                            iRet = pullMode.EditObject(this.sCurrentObject, out textboxPos);
                                            if (iRet != 2)
                                            {
                                                textBoxAnglePos = ProcSurfaceObjectList.SingleViewportLayout.WorldToScreen(textboxPos);
                                            }
                                        }

                                        singleViewportLayout.Invalidate();

                                        return iRet;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Restores light cyan on the selection but leaves CurrentObject set.
        /// </summary>
        public void UnSelectCurrentObject()
        {
            ChangeColorObjectAndFoldingChild(CurrentObject, Color.LightCyan);
        }

        /// <summary>
        /// Colours the named object's block. When it is a folding object, it also colours the next
        /// entry's block. It then colours one more entry if that entry's ParentBlockName equals the
        /// name of the entry just before it. Example: a folding object at 3 colours 3, 4, and 5 if
        /// entry 5's parent is entry 4; a straight at 3 colours 3, and 4 if entry 4's parent is
        /// entry 3. Returns false for null or an unknown name, true otherwise.
        /// </summary>
        public bool ChangeColorObjectAndFoldingChild(string sCurrentObject, Color color)
        {
            if (sCurrentObject != null)
            {
                int iPosition = ProcSurfaceObjectList.getProcSurfObjIndex(sCurrentObject);
                if (iPosition > -1 && singleViewportLayout.Blocks.Contains(sCurrentObject))
                {
                    for (int i = 0; i < singleViewportLayout.Blocks[sCurrentObject].Entities.Count(); i++)
                    {
                        singleViewportLayout.Blocks[sCurrentObject].Entities[i].Color = color;
                    }

                    if (iPosition + 1 < ProcSurfaceObjectList.ProcSurfObj.Count()
                        && ProcSurfaceObjectList.ProcSurfObj[iPosition].FoldingObject)
                    {
                        // Reassigns the parameter, which hides the field of the same name; the
                        // field sCurrentObject is not changed.
                        sCurrentObject = ProcSurfaceObjectList.ProcSurfObj[iPosition + 1].ObjectName;
                        if (singleViewportLayout.Blocks.Contains(sCurrentObject))
                        {
                            for (int i = 0; i < singleViewportLayout.Blocks[sCurrentObject].Entities.Count(); i++)
                            {
                                singleViewportLayout.Blocks[sCurrentObject].Entities[i].Color = color;
                            }
                        }
                    }

                    // The child follows the folding object's companion entry, or follows the
                    // object directly when it is a straight.
                    int iChild = ProcSurfaceObjectList.ProcSurfObj[iPosition].FoldingObject ? iPosition + 2 : iPosition + 1;
                    if (iChild < ProcSurfaceObjectList.ProcSurfObj.Count() && ProcSurfaceObjectList.ProcSurfObj[iChild].ParentBlockName == ProcSurfaceObjectList.ProcSurfObj[iChild - 1].ObjectName)
                    {
                        string strChildName = ProcSurfaceObjectList.ProcSurfObj[iChild].ObjectName;
                        if (singleViewportLayout.Blocks.Contains(strChildName))
                        {
                            for (int i = 0; i < singleViewportLayout.Blocks[strChildName].Entities.Count(); i++)
                            {
                                singleViewportLayout.Blocks[strChildName].Entities[i].Color = color;
                            }
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Snaps a segment onto an axis. If the unit direction from start to end is within π/16
        /// (11.25°) of +Y, -Y, +Z or -Z, the end is projected onto the unit segment from the start
        /// along that axis. A drag from (0,0,0) to (0,100,10) is about 5.7° off +Y and is snapped.
        /// The axes are at least 90° apart, so at most one can match. The return is the vector from
        /// the start to the possibly moved end; a null start or end gives a zero vector and sets
        /// the end to null.
        /// </summary>
        private Vector3D GetClosestDirection(Point3D pCurrentStart, ref Point3D pCurrentEnd)
        {
            Vector3D direction;
            if (pCurrentStart != null && pCurrentEnd != null)
            {
                Vector3D vCurrent = new Vector3D(pCurrentStart, pCurrentEnd);
                vCurrent.Normalize();
                Segment3D segAlign = null;
                List<Vector3D> liAlignDir = new List<Vector3D>() { Vector3D.AxisY, (-1) * Vector3D.AxisY, Vector3D.AxisZ, (-1) * Vector3D.AxisZ };
                double dAlignmentAdjustment = Math.PI / 16;
                double dAngle;
                foreach (var dir in liAlignDir)
                {
                    dAngle = Vector3D.AngleBetween(vCurrent, dir);
                    if (dAngle < dAlignmentAdjustment)
                    {
                        segAlign = new Segment3D(pCurrentStart, pCurrentStart + dir);
                        break;
                    }
                }

                if (segAlign != null)
                {
                    pCurrentEnd = pCurrentEnd.ProjectTo(segAlign);
                }

                direction = new Vector3D(pCurrentStart, pCurrentEnd);
            }
            else
            {
                direction = new Vector3D();
                pCurrentEnd = null;
            }

            return direction;
        }

        /// <summary>
        /// Turns the pending click pair into a ProcSurfaceObject appended to ProcSurfaceObjectList.
        /// It returns the point the next segment starts from, or null when click_nb is not 1 or the
        /// direction is refused. MouseMove calls it with TemporaryObject true for a preview and
        /// MouseDown with false to commit. The first segment is built from pCurrentStart with its
        /// width along +X; later segments start at the previous object's far edge and carry a fold
        /// angle.
        /// </summary>
        public Point3D FinishObject()
        {
            if (click_nb == 1)
            {
                // Chained case: needs a committed segment and a non-empty list, and always builds
                // on the list's last object.
                if (iSegCreationIndex > -1 && ProcSurfaceObjectList.ProcSurfObj.Count() > 0)
                {
                    var prevDirection = ProcSurfaceObjectList.ProcSurfObj.Last().DepthDirection;

                    Vector3D direction = GetClosestDirection(pCurrentStart, ref pCurrentEnd);

                    // Reverse of the last object's direction: from its far end (OrigEdgeP1 +
                    // Direction) back to OrigEdgeP1.
                    var prevCurrentDirectionSeg = new Vector3D(ProcSurfaceObjectList.ProcSurfObj.Last().OrigEdgeP1 + ProcSurfaceObjectList.ProcSurfObj.Last().Direction, ProcSurfaceObjectList.ProcSurfObj.Last().OrigEdgeP1);



                    var prevCurrentDirection = direction.Clone() as Vector3D;
                    double angle;
                    // Outside multi-level mode every fold is taken as π/2. In that mode, the angle
                    // is measured between the reversed previous direction and the new direction.
                    if (UserMode.IsMultiLevelModeActive())
                    {
                        angle = CustomLib3D.AngleBetween(prevCurrentDirectionSeg, prevCurrentDirection);
                    }
                    else
                    {
                        angle = Math.PI / 2;
                    }

                    // An angle of exactly π means the new direction matches the previous object's
                    // direction, a straight continuation with no fold, and it is refused. Angles
                    // below π/16 count as 0.
                    if (angle == Math.PI)
                    {
                        return null;
                    }

                    if (angle < Math.PI / 16)
                    {
                        angle = 0;
                    }

                    // a length clicked is the outside dimension (as a length pulled): each straight stops the fold's set-back before the click
                    double dSetBack = (SettingsManager._settings.dInteriorRadius + SettingsManager._settings.Ep) * Math.Tan(angle / 2);
                    // With interior radius 2, Ep 1.5 and a π/2 fold, the set-back is 3.5·tan(π/4)
                    // = 3.5, while an angle of 0 gives none. Only a committing call shortens the
                    // previous straight and rebuilds its contours. A preview leaves the previous
                    // straight whole but still shortens the new one.
                    if (!UserMode.TemporaryObject)
                    {
                        ProcSurfaceObject last = ProcSurfaceObjectList.ProcSurfObj.Last();
                        Vector3D vLast = last.Direction.Clone() as Vector3D;
                        vLast.Length -= dSetBack;
                        last.Direction = vLast;
                        last.CreateContours();
                        ProcSurfaceObjectList.AddToRefreshList(last.ObjectName);
                        ProcSurfaceObjectList.AddToDrawingList(last.ObjectName);
                    }
                    prevCurrentDirection.Length -= dSetBack;

                    Point3D prevJunction = null;
                    Vector3D prevCurrentDepthDirection = prevDirection;

                    // The junction is the previous object's far end, after its shortening when
                    // committing. The new edge runs from it along the previous edge direction, set
                    // to Width long, and the depth direction is taken from the previous object.
                    prevJunction = ProcSurfaceObjectList.ProcSurfObj.Last().OrigEdgeP1 + ProcSurfaceObjectList.ProcSurfObj.Last().Direction;
                    var dir = new Vector3D(ProcSurfaceObjectList.ProcSurfObj.Last().OrigEdgeP1, ProcSurfaceObjectList.ProcSurfObj.Last().OrigEdgeP2);
                    dir.Length = UserMode.ProfilModeSet.Width;
                    var dirNew = prevJunction + dir;
                    var prevCurrentStartSeg = new Segment3D(prevJunction, dirNew);
                    var sp = prevCurrentStartSeg.P0;
                    var ep = prevCurrentStartSeg.P1;

                    // The fold angle is passed in degrees, so π/2 becomes 90.
                    uc.ProcSurfaceObjectList.addProcSurfObj(ref sp, ref ep,
                       prevCurrentDirection, prevCurrentDepthDirection, angle * 180 / Math.PI, 1, null, false);

                    ProcSurfaceObjectList.AddObjectToActionsList(ProcSurfaceObjectList.CurrentBlock, ActionType.CreateExtrude);
                    ProcSurfaceObjectList.RefreshAndDrawObjects(false);
                    ViewportManager.BSceneChanges = true;

                    // the next segment is measured from this click, as this one from the last click (its folds move its end off the click)
                    return pCurrentEnd;
                }
                else
                {
                    // First segment: EP1 is a copy of the start and EP2 lies Width further along
                    // +X, so the section width runs across the YZ drawing plane. The depth
                    // direction is VD × direction, scaled to Ep.
                    Point3D EP1 = (pCurrentStart as Point2D).Clone() as Point3D;
                    Vector3D VD = (Vector3D.AxisX as Vector2D).Clone() as Vector3D;
                    VD.Length = UserMode.ProfilModeSet.Width;
                    Point3D EP2 = EP1 + VD;
                    Vector3D vCurrentDirection = new Vector3D(pCurrentStart, pCurrentEnd);
                    Vector3D vCurrentDepthDirection = Vector3D.Cross(VD, vCurrentDirection);
                    vCurrentDepthDirection.Length = SettingsManager._settings.Ep;

                    var prevCurrentDirection = (vCurrentDirection as Vector2D).Clone() as Vector3D;
                    // An angle within UserMode._dTolerance of π from +Y is set to 0, so a first
                    // segment drawn along -Y counts as unrotated.
                    var angle = uc.CustomLib3D.AngleBetween(Vector3D.AxisY, prevCurrentDirection);
                    double dTolerance = UserMode._dTolerance;
                    angle = (angle < Math.PI + dTolerance && angle > Math.PI - dTolerance) ? 0 : angle;
                    // For a direction (0, dy, dz) in the drawing plane, AxisY × direction = (dz,
                    // 0, 0). Start face 0 is chosen when the segment rises in Z, and 4 otherwise,
                    // including a level segment where dz is 0.
                    var cross = Vector3D.Cross(Vector3D.AxisY, vCurrentDirection);

                    if (((Vector2D)cross).X > 0)
                    {
                        UserMode.ProfilModeSet.CurrentCotaStartFace = 0;
                    }
                    else
                    {
                        UserMode.ProfilModeSet.CurrentCotaStartFace = 4;
                    }


                    uc.ProcSurfaceObjectList.addProcSurfObj(ref EP1, ref EP2,
                        vCurrentDirection, vCurrentDepthDirection, angle * 180 / Math.PI, 1, null, false);
                }

                ProcSurfaceObjectList.AddObjectToActionsList(ProcSurfaceObjectList.CurrentBlock, ActionType.CreateExtrude);

                ProcSurfaceObjectList.RefreshAndDrawObjects(false);
                ViewportManager.BSceneChanges = true;

                // Returns the far end (edge point + Direction) of whichever edge point of the new
                // object has the smaller X.
                ProcSurfaceObject obj = ProcSurfaceObjectList.ProcSurfObj.Last();
                Point3D pRetValue = ((Point2D)obj.OrigEdgeP1).X < ((Point2D)obj.OrigEdgeP2).X ? obj.OrigEdgeP1 + obj.Direction : obj.OrigEdgeP2 + obj.Direction;
                return pRetValue;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Acts only in step 0. It first moves pCurrentStart to the last object's far end; when a
        /// recorded segment exists, it restores start and end from that segment and drops it from
        /// the list. No entry of ProcSurfaceObjectList is changed here.
        /// </summary>
        public void Undo()
        {
            if (iStep == 0)
            {
                pCurrentStart = ProcSurfaceObjectList.ProcSurfObj.Last().OrigEdgeP1 + ProcSurfaceObjectList.ProcSurfObj.Last().Direction;

                if (iSegCreationIndex > -1)
                {
                    pCurrentStart = segCreation.ElementAt(iSegCreationIndex).P0;
                    pCurrentEnd = segCreation.ElementAt(iSegCreationIndex).P1;
                    segCreation.RemoveAt(iSegCreationIndex);
                    iSegCreationIndex--;
                }
            }
        }

        private void DrawSphere(Point3D center)
        {
            singleViewportLayout.RenderView();
        }

        /// <summary>
        /// Removes any layer of that name and adds it again in black, returning its new index.
        /// Callers use it before drawing markers or measures into the layer.
        /// </summary>
        private int ResetLayer(string sLayerName)
        {
            if (singleViewportLayout.Layers.Contains(sLayerName))
            {
                singleViewportLayout.Layers.Remove(sLayerName);
            }

            int layerIndex = singleViewportLayout.Layers.Add(sLayerName);
            singleViewportLayout.Layers[layerIndex].Color = Color.Black;
            return layerIndex;
        }


        /// <summary>
        /// Rescales a direction so its tip reaches the plane through pCurrentEnd that is
        /// perpendicular to the direction. A null or zero direction gives a zero vector. Example:
        /// from (0,0,0) with direction (0,0,40) and pCurrentEnd at (0,5,30), the plane is z = 30,
        /// so the result is (0,0,30). When IntersectWith reports no intersection, the direction is
        /// returned unchanged.
        /// </summary>
        public Vector3D UpdateDirectionVector(Point3D parentEndP1, Vector3D vCurrentDirection, Vector3D vDepthDirection)
        {
            if (vCurrentDirection == null || vCurrentDirection.IsZero)
            {
                return new Vector3D();
            }

            Vector3D vRetVal = vCurrentDirection;

            Plane pCurrent = new Plane(pCurrentEnd, vCurrentDirection);
            Segment3D segCurrentDirectionLine = new Segment3D(parentEndP1, parentEndP1 + vCurrentDirection);
            Point3D intersect;
            if (segCurrentDirectionLine.IntersectWith(pCurrent, out intersect))
            {
                vRetVal = new Vector3D(parentEndP1, intersect);
            }

            return vRetVal;
        }

        /// <summary>
        /// Applies the same plane rescaling from the segment's P0, then checks it against a
        /// direction built from the parent's fold epure, and uses the latter when they differ.
        /// </summary>
        public Vector3D UpdateDirectionVector(Segment3D segParentEndP1, Vector3D vCurrentDirection, string ParentBlockName)
        {
            Vector3D vRetVal = vCurrentDirection;

            Plane pCurrent = new Plane(pCurrentEnd, vCurrentDirection);
            Segment3D segCurrentDirectionLine = new Segment3D(segParentEndP1.P0, segParentEndP1.P0 + vCurrentDirection);
            Point3D intersect;
            if (segCurrentDirectionLine.IntersectWith(pCurrent, out intersect))
            {
                vRetVal = new Vector3D(segParentEndP1.P0, intersect);
            }

            // ParentBlockName must name an existing object, because the returned index is used to
            // read the list directly.
            var iParentPos = ProcSurfaceObjectList.getProcSurfObjIndex(ParentBlockName);
            var parentSO = ProcSurfaceObjectList.ProcSurfObj[iParentPos];

            var parentPlane = new Plane(segParentEndP1.P0, parentSO.DepthDirection);
            var childPlane = new Plane(parentSO.OrigEdgeP1, parentSO.DepthDirection);
            Segment3D segChildJunction = new Segment3D(segParentEndP1.P0, segParentEndP1.P1);
            // Intersection, called on the list's last object, can rewrite segChildJunction through
            // ref, which is why the segment is rebuilt from segParentEndP1 below. An Undefined
            // result flips the reference direction to the negated parent depth.
            var planeIType = ProcSurfaceObjectList.ProcSurfObj[ProcSurfaceObjectList.ProcSurfObj.Count() - 1].Intersection(parentPlane, childPlane, ref segChildJunction);
            var eRefDirection = planeIType.Equals(planeIntersectionType.Undefined) ? -1 * parentSO.DepthDirection : (Vector3D)((Vector2D)parentSO.DepthDirection).Clone();

            segChildJunction = new Segment3D(segParentEndP1.P0, segParentEndP1.P1);
            // The fold angle is converted from degrees to radians. dummy1, the first extra out
            // value, sets how much dirTemp is shortened when it is used.
            var pSegChildJunctionStart = MathUtils.ComputeEpureINT(segChildJunction, (parentSO.Angle * Math.PI) / 180, parentSO.Radius, eRefDirection, out var dummy1, out var dummy2);
            var dirTemp = new Vector3D(pSegChildJunctionStart, segParentEndP1.MidPoint + eRefDirection);
            // dirTemp runs from the epure start to the junction midpoint offset by eRefDirection.
            // It replaces the plane-based result only when the two vectors differ by more than
            // 0.001.
            if (CustomLib3D.DistanceTo(vRetVal, dirTemp) > 0.001)
            {
                dirTemp.Length -= pSegChildJunctionStart.DistanceTo(dummy1);
                vRetVal = dirTemp;
            }

            return vRetVal;
        }

        /// <summary>
        /// Defaults to 100 with an empty list; otherwise returns the length of the first object's
        /// selected parent edge.
        /// </summary>
        public double GetWidthFromScene()
        {
            double dWidth = 100;
            if (ProcSurfaceObjectList.ProcSurfObj.Count() > 0)
            {
                dWidth = ProcSurfaceObjectList.ProcSurfObj[0].parentEdgeSelectedP1.DistanceTo(ProcSurfaceObjectList.ProcSurfObj[0].parentEdgeSelectedP2);
            }

            return dWidth;
        }

        /// <summary>
        /// Rebuilds the section at a new width. With base pattern 0 it first snapshots the live
        /// list. It then re-adds each snapshot object in order, re-anchors folding objects on their
        /// parent's far edge, resizes every edge to Width, shifts the matching measures and
        /// refreshes. With base pattern 1 it redraws the four-sided pattern. Always returns 0.
        /// </summary>
        public int SetWidth(double value)
        {
            // Values below 1 keep the current width, but the section is still rebuilt.
            if (value >= 1)
            {
                UserMode.ProfilModeSet.Width = value;
            }
            pullMode.EraseTemporaryObjects(true);
            UserMode.TemporaryObject = false;
            if (UserMode.ProfilModeSet.ProfilBasePattern == 0)
            {
                SetOrigObj(ProcSurfaceObjectList.ProcSurfObj.ToList<ProcSurfaceObject>());
            }

            if (_lOrigObj.Count() > 0)
            {
                ProcSurfaceObjectList.ProcSurfObj.Clear();

                ProcSurfaceObjectList.CleanDrawingAndRefreshList();
                var _dTolerance = UserMode._dTolerance;

                Vector3D refVecP0P1 = new Vector3D(_lOrigObj[0].OrigEdgeP1, _lOrigObj[0].OrigEdgeP2);
                refVecP0P1.Normalize();

                for (int i = 0; i < _lOrigObj.Count; i++)
                {
                    var obj = _lOrigObj[i];
                    // The snapshot object itself goes back into the live list and is changed in
                    // place; its snapshot slot is replaced at the end of the pass by a new object
                    // built from it.
                    ProcSurfaceObjectList.ProcSurfObj.Add(obj);

                    // A folding object with a parent is placed on the parent's far edge. When
                    // interior-parent-oriented, this is the parent's edge moved by Direction;
                    // otherwise it is the parent's edge on the depth face, with P1 and P2 swapped.
                    // The parent must already be in the rebuilt list, which holds when parents
                    // come before children.
                    if (obj.FoldingObject && obj.ParentBlockName != null)
                    {
                        var iPosParent = ProcSurfaceObjectList.getProcSurfObjIndex(obj.ParentBlockName);
                        if (obj.IsInteriorParentOriented())
                        {
                            obj.parentEdgeSelectedP1 = ProcSurfaceObjectList.ProcSurfObj[iPosParent].OrigEdgeP1 + ProcSurfaceObjectList.ProcSurfObj[iPosParent].Direction;
                            obj.parentEdgeSelectedP2 = ProcSurfaceObjectList.ProcSurfObj[iPosParent].OrigEdgeP2 + ProcSurfaceObjectList.ProcSurfObj[iPosParent].Direction;
                        }
                        else
                        {
                            obj.parentEdgeSelectedP2 = ProcSurfaceObjectList.ProcSurfObj[iPosParent].OrigEdgeP1 + ProcSurfaceObjectList.ProcSurfObj[iPosParent].DepthDirection + ProcSurfaceObjectList.ProcSurfObj[iPosParent].Direction;
                            obj.parentEdgeSelectedP1 = ProcSurfaceObjectList.ProcSurfObj[iPosParent].OrigEdgeP2 + ProcSurfaceObjectList.ProcSurfObj[iPosParent].DepthDirection + ProcSurfaceObjectList.ProcSurfObj[iPosParent].Direction;
                        }

                        obj.OrigEdgeP1 = (obj.parentEdgeSelectedP1 as Point2D).Clone() as Point3D;
                        obj.OrigEdgeP2 = (obj.parentEdgeSelectedP2 as Point2D).Clone() as Point3D;
                    }

                    Vector3D vec = new Vector3D(obj.OrigEdgeP1, obj.OrigEdgeP2);
                    vec.Normalize();

                    // Midpoint before resizing; its shift after resizing moves the object's
                    // measure points.
                    var pMid = new Segment3D(obj.OrigEdgeP1, obj.OrigEdgeP2).MidPoint;
                    // Edges parallel to the first object's edge keep P1 and move P2; opposite
                    // edges keep P2 and move P1. With the reference along +X and Width going from
                    // 100 to 150, (0)-(100) becomes (0)-(150), and (100)-(0) becomes (150)-(0), so
                    // both stay anchored at X = 0.
                    if (CustomLib3D.DistanceTo(refVecP0P1, vec) < _dTolerance)
                    {
                        vec.Length = UserMode.ProfilModeSet.Width;
                        obj.parentEdgeSelectedP2 = obj.parentEdgeSelectedP1 + vec;
                        obj.OrigEdgeP2 = obj.OrigEdgeP1 + vec;
                    }
                    else
                    {
                        vec.Length = UserMode.ProfilModeSet.Width;
                        obj.parentEdgeSelectedP1 = obj.parentEdgeSelectedP2 - vec;
                        obj.OrigEdgeP1 = obj.OrigEdgeP2 - vec;
                    }

                    obj.AdaptParentObject(false, false, false);
                    obj.CreateContours();

                    // In that example the midpoint moves from 50 to 75, so the three measure
                    // points shift 25 along X.
                    MeasureChange m = MeasureChangeList.GetMeasureByExtrudeObjName(obj.ObjectName);
                    if (m != null)
                    {
                        Point3D mid2 = new Segment3D(obj.OrigEdgeP1, obj.OrigEdgeP2).MidPoint;
                        m._pFoldingStartEpure += new Vector3D(pMid, mid2);
                        m._pFoldingStartP2 += new Vector3D(pMid, mid2);
                        m._pExtrudedEndEpure += new Vector3D(pMid, mid2);
                        MeasureChangeList.SetMeasureChanges(m);
                    }

                    _lOrigObj[i] = new ProcSurfaceObject(obj);
                    ProcSurfaceObjectList.AddToDrawingList(obj.ObjectName);
                    ProcSurfaceObjectList.AddToRefreshList(obj.ObjectName);
                }

                ProcSurfaceObjectList.RefreshAndDrawObjects(false);
                // One CreateFolding action is recorded under the first object's name for the whole
                // rebuild.
                ProcSurfaceObjectList.AddObjectToActionsList(ProcSurfaceObjectList.ProcSurfObj.First().ObjectName, ActionType.CreateFolding);
            }

            if (UserMode.ProfilModeSet.ProfilBasePattern == 1)
            {
                this.DrawProfilPattern();
            }

            return 0;
        }

        /// <summary>
        /// Draws a black dimension from pStart to pEnd on measure_layer, placed on the plane
        /// through pEditStart with normal vEditNormal.
        /// </summary>
        public void DisplayMeasure(Point3D pStart, Point3D pEnd, Point3D pEditStart, Vector3D vEditNormal)
        {
            Plane editPlane = new Plane(pEditStart, vEditNormal);
            MeshMeasureMode.DrawStandardCotation(pStart, pEnd, pEditStart, editPlane, "measure_layer", Color.Black, singleViewportLayout, 10);
        }

        /// <summary>
        /// Groups scene blocks into four parts of n = _lOrigObj.Count blocks by the "object" +
        /// index naming: part i takes object(i·n) to object(i·n + n - 1). With n = 3, part 1 gets
        /// clones of the entities in object3, object4 and object5. Missing blocks are skipped.
        /// Every part block is added to the returned collection, and a light cyan reference to it
        /// is added to rootBlock.
        /// </summary>
        public BlockKeyedCollection ExportPartsToOS()
        {
            BlockKeyedCollection newOS = new BlockKeyedCollection();
            Block rootBlock = new Block("RootBlock");
            for (int i = 0; i < 4; i++)
            {
                Block temp = new Block("Profile_part" + i);
                temp.Units = ViewportManager.Units;
                for (int o = 0; o < _lOrigObj.Count; o++)
                {
                    var iBlockIdx = i * _lOrigObj.Count + o;
                    var sBlockName = "object" + iBlockIdx;
                    if (ProcSurfaceObjectList.SingleViewportLayout.Blocks.Contains(sBlockName))
                    {
                        Block block = ProcSurfaceObjectList.SingleViewportLayout.Blocks[sBlockName];

                        if (block.Entities != null)
                        {
                            foreach (Entity entity in block.Entities)
                            {
                                temp.Entities.Add(entity.Clone() as Entity);
                            }
                        }
                    }
                }

                {
                    BlockReference blockReference = new BlockReference(temp.Name);
                    blockReference.ColorMethod = colorMethodType.byLayer;
                    blockReference.Color = Color.LightCyan;
                    rootBlock.Entities.Add(blockReference);
                    newOS.Add(temp);
                }
            }

            return newOS;
        }

        /// <summary>
        /// Resets ProcSurfaceObjectList to the single snapshot section and redraws it. With base
        /// pattern 1 it also builds the rectangle, copies the section onto three more sides, adapts
        /// neighbouring sides and optionally fits the fold corners. Always returns 0.
        /// </summary>
        public int DrawProfilPattern()
        {
            // With no snapshot yet, the current list becomes the base section.
            if (_lOrigObj.Count == 0)
            {
                SetOrigObj(ProcSurfaceObjectList.ProcSurfObj.ToList<ProcSurfaceObject>());
            }

            if (ProcSurfaceObjectList.ProcSurfObj.Count() > 0)
            {
                ViewportManager.ClearBlocks(ProcSurfaceObjectList.SingleViewportLayout);
                pullMode.EraseTemporaryObjects(true);
                UserMode.TemporaryObject = false;
                ProcSurfaceObjectList.CleanDrawingAndRefreshList();

                // The live list is refilled with copies of the snapshot, so repeated calls start
                // from the same single section.
                ProcSurfaceObjectList.ProcSurfObj.Clear();

                foreach (var prodObj in _lOrigObj)
                {
                    ProcSurfaceObjectList.ProcSurfObj.Add(new ProcSurfaceObject(prodObj));
                    ProcSurfaceObjectList.AddToDrawingList(prodObj.ObjectName);
                }

                PlanarSurface rectangularShape = null;
                Rotation mainRot0 = null;
                Rotation mainRot1 = null;
                Rotation mainRot2 = null;

                if (UserMode.ProfilModeSet.ProfilBasePattern == 1)
                {
                    // The section is drawn first because ComputeMaintransformation reads the
                    // bounding box of the viewport entities.
                    Display.DrawObjects(false);
                    ComputeMaintransformation(out rectangularShape, out mainRot0, out mainRot1, out mainRot2);
                }

                if (UserMode.ProfilModeSet.ProfilBasePattern == 1)
                {
                    singleViewportLayout.Entities.Add(rectangularShape, "main_layer", Color.Red);

                    // Corner fitting follows the CornerAdjustment flag of the second object of the
                    // section.
                    var bComputeCornerAdjust = ProcSurfaceObjectList.ProcSurfObj.Count > 1 && ProcSurfaceObjectList.ProcSurfObj[1].CornerAdjustment;
                    int count = 3;
                    // Each call appends n objects, so after the loop the list holds four sides of
                    // n objects: side 0 is the section, and sides 1, 2 and 3 come from the 90°,
                    // 180° and -90° rotations.
                    for (int i = 0; i < count; i++)
                    {
                        CreatePart(i, (i == 0 ? mainRot0 : (i == 1) ? mainRot1 : mainRot2));
                    }

                    // Adaptation runs only after all four sides exist, because AdaptPart pairs
                    // each side with the next and side 2 also closes the loop to side 0.
                    for (int i = 0; i < count; i++)
                    {
                        AdaptPart(i, bComputeCornerAdjust);
                    }


                    if (bComputeCornerAdjust)
                    {
                        // Each straight object is fitted against its parent folding object.
                        foreach (var proObj in ProcSurfaceObjectList.ProcSurfObj)
                        {
                            if (!proObj.FoldingObject)
                            {
                                var foldingObject = proObj.GetParent();
                                ComputeCornerAdjustment(foldingObject, proObj);
                            }
                        }
                    }
                }

                Display.DrawObjects(false);
                if (ProcSurfaceObjectList.ProcSurfObj.Count > 0)
                {
                    ProcSurfaceObjectList.AddObjectToActionsList(ProcSurfaceObjectList.ProcSurfObj.First().ObjectName, ActionType.CreateFolding);
                }
            }

            return 0;
        }

        /// <summary>
        /// Builds the rectangle the pattern wraps around and the three rotations that place the
        /// copied sides. The width direction points toward Y = 0: when the bounding box's Y centre
        /// is above 0, it is -Y, otherwise +Y, and its length is RectangleLength. The depth axis is
        /// X × width direction, which gives -Z or +Z. It also draws two dimensions of the rectangle
        /// and zooms to fit.
        /// </summary>
        private void ComputeMaintransformation(out PlanarSurface rectangularShape, out Rotation mainRot0, out Rotation mainRot1, out Rotation mainRot2)
        {
            bool flag;
            var bIsSetUp = ((Point2D)singleViewportLayout.Entities.BoxMin).Y + ((Point2D)singleViewportLayout.Entities.BoxMax).Y > 0;
            var tWidthDir = bIsSetUp ? (-1 * Vector3D.AxisY) : (1 * Vector3D.AxisY);
            tWidthDir.Length = UserMode.ProfilModeSet.RectangleLength;
            var tDepthDir = Vector3D.Cross(Vector3D.AxisX, tWidthDir);

            // dMhr is whichever of the box's Y limits lies closer to Y = 0.
            var dMhr = Math.Abs(((Point2D)singleViewportLayout.Entities.BoxMin).Y) < Math.Abs(((Point2D)singleViewportLayout.Entities.BoxMax).Y) ? ((Point2D)singleViewportLayout.Entities.BoxMin).Y : ((Point2D)singleViewportLayout.Entities.BoxMax).Y;
            Vector3D v1 = new Vector3D(0, dMhr - ((Point2D)ProcSurfaceObjectList.ProcSurfObj[0].OrigEdgeP1).Y);
            Vector3D v2 = new Vector3D(0, dMhr - ((Point2D)ProcSurfaceObjectList.ProcSurfObj[0].OrigEdgeP1).Y - ((Vector2D)ProcSurfaceObjectList.ProcSurfObj[0].DepthDirection).Y);
            // Picks the face of the first object nearer to dMhr. With dMhr = 0, OrigEdgeP1.Y = 5
            // and depth Y = -5, v1 is 5 long and v2 is 0 long, so s is the depth-face edge moved
            // by v2 onto Y = 0.
            flag = v1.Length > v2.Length;
            Vector3D v = flag ? v2 : v1;
            Segment3D s = flag ? new Segment3D(ProcSurfaceObjectList.ProcSurfObj[0].OrigEdgeP1 + ProcSurfaceObjectList.ProcSurfObj[0].DepthDirection + v, ProcSurfaceObjectList.ProcSurfObj[0].OrigEdgeP2 + ProcSurfaceObjectList.ProcSurfObj[0].DepthDirection + v) : new Segment3D(ProcSurfaceObjectList.ProcSurfObj[0].OrigEdgeP1 + v, ProcSurfaceObjectList.ProcSurfObj[0].OrigEdgeP2 + v);

            // mainRot1 turns 180° about the rectangle's centre, half of RectangleLength from s.
            // mainRot0 and mainRot2 turn +90° and -90° about a point Width/2 from s, because
            // tWidthDir scaled by Width/RectangleLength is Width long.
            var angleRot = Math.PI / 2;
            var segRot1 = s.MidPoint + (tWidthDir * 0.5);
            mainRot1 = new Rotation(2 * angleRot, tDepthDir, segRot1);

            var segRot0 = s.MidPoint + (tWidthDir * 0.5 * UserMode.ProfilModeSet.Width / UserMode.ProfilModeSet.RectangleLength);
            mainRot0 = new Rotation(1 * angleRot, tDepthDir, segRot0);
            mainRot2 = new Rotation(-1 * angleRot, tDepthDir, segRot0);

            // Rectangle outline: s, then s moved by the full width direction, closed back to s.P0.
            List<ICurve> liPolyLine = new List<ICurve>();
            var ep2End = (s.P1 + tWidthDir);
            var ep4End = (s.P0 + tWidthDir);
            liPolyLine.Add(new Line(s.P0, s.P1));
            liPolyLine.Add(new Line(s.P1, ep2End));
            liPolyLine.Add(new Line(ep2End, ep4End));
            liPolyLine.Add(new Line(ep4End, s.P0));
            rectangularShape = uc.CustomLib3D.CreatePlanarSurface(liPolyLine, new Plane(ep2End, tDepthDir));

            ResetLayer("measure_layer");

            // The dimensions are placed 20 units below the lowest Z of the scene; the vector keeps
            // the box's Z extent direction and only its length is set.
            var dZmax = new Vector3D(0, 0, this.singleViewportLayout.Entities.BoxMax.Z - this.singleViewportLayout.Entities.BoxMin.Z);
            dZmax.Length = 20;

            Point3D rectangleedge0 = ((Point2D)s.P0).Clone() as Point3D;
            Point3D rectangleedge1 = ((Point2D)ep4End).Clone() as Point3D;
            Point3D linestart = ((Point2D)rectangleedge0).Clone() as Point3D;
            linestart.Z = singleViewportLayout.Entities.BoxMin.Z - dZmax.Z;

            bool bLenghtIsY;
            // The rectangle's long side is dimensioned with the larger-Y point first, and
            // bLenghtIsY records which order was used.
            if (((Point2D)rectangleedge0).Y > ((Point2D)rectangleedge1).Y)
            {

                DisplayMeasure(rectangleedge0, rectangleedge1, linestart, -1 * Vector3D.AxisX);
                bLenghtIsY = false;
            }
            else
            {
                DisplayMeasure(rectangleedge1, rectangleedge0, linestart, -1 * Vector3D.AxisX);
                bLenghtIsY = true;
            }

            Point3D rectangleedge3 = ((Point2D)s.P0).Clone() as Point3D;
            Point3D rectangleedge2 = ((Point2D)s.P1).Clone() as Point3D;
            Point3D linestart2 = ((Point2D)rectangleedge3).Clone() as Point3D;
            linestart2.Z = singleViewportLayout.Entities.BoxMin.Z - dZmax.Z;
            // The order of the edge dimension depends on the X order of its ends, flipped by the
            // first dimension's choice.
            bool b1 = ((Point2D)rectangleedge3).X > ((Point2D)rectangleedge2).X ? !bLenghtIsY : bLenghtIsY;
            if (b1)
            {
                DisplayMeasure(rectangleedge3, rectangleedge2, linestart2, bLenghtIsY ? -1 * Vector3D.AxisY : Vector3D.AxisY);
            }
            else
            {
                DisplayMeasure(rectangleedge2, rectangleedge3, linestart2, bLenghtIsY ? -1 * Vector3D.AxisY : Vector3D.AxisY);
            }

            this.singleViewportLayout.Invalidate();
            this.singleViewportLayout.ZoomFitMode = zoomFitType.Standard;
            this.singleViewportLayout.ZoomFit();
        }

        /// <summary>
        /// Appends side iSide + 1 by rotating copies of the n objects of side 0. The first copy is
        /// anchored at a rotated edge point, and each later copy is placed on the end surface of
        /// the copy appended just before it. On even sides the first edge is scaled to
        /// RectangleLength: with Width 100 and RectangleLength 250, factor = 2.5, so sides 1 and 3
        /// get 250-long edges while side 2 keeps 100.
        /// </summary>
        private void CreatePart(int iSide, Rotation mainTrans)
        {
            // root is the first object of side iSide; its edge length is the denominator of
            // factor.
            ProcSurfaceObject root = ProcSurfaceObjectList.ProcSurfObj[iSide * _lOrigObj.Count];
            var tWidthLength = iSide % 2 == 1 ? UserMode.ProfilModeSet.Width : UserMode.ProfilModeSet.RectangleLength;
            var factor = tWidthLength / root.OrigEdgeP1.DistanceTo(root.OrigEdgeP2);

            for (int i = 0; i < _lOrigObj.Count; i++)
            {
                // Index of the object appended last, which is the parent of this copy when i > 0.
                var iCurrent = ProcSurfaceObjectList.ProcSurfObj.Count - 1;

                ProcSurfaceObject proToCopy = ProcSurfaceObjectList.ProcSurfObj[i];
                ProcSurfaceObject pSr_copy = new ProcSurfaceObject(proToCopy);
                pSr_copy.ObjectName = ProcSurfaceObjectList.GetUnusedName();
                ((Vector2D)pSr_copy.Direction).TransformBy(mainTrans);
                ((Vector2D)pSr_copy.DepthDirection).TransformBy(mainTrans);

                var LengthVector = new Vector3D(proToCopy.OrigEdgeP1, proToCopy.OrigEdgeP2);
                var lengthDir = ((Vector2D)LengthVector).Clone() as Vector3D;
                ((Vector2D)lengthDir).TransformBy(mainTrans);

                // On side 2 the first copy is anchored at its rotated P2 and extends backward; on
                // the other sides it is anchored at its rotated P1.
                if (i == 0)
                {
                    if (iSide % 2 == 0)
                    {
                        lengthDir.Length *= factor;
                    }

                    if (iSide == 2)
                    {
                        pSr_copy.OrigEdgeP2 = (proToCopy.OrigEdgeP2 as Point2D).Clone() as Point3D;
                        ((Point2D)pSr_copy.OrigEdgeP2).TransformBy(mainTrans);
                        pSr_copy.OrigEdgeP1 = pSr_copy.OrigEdgeP2 - lengthDir;
                    }
                    else
                    {
                        pSr_copy.OrigEdgeP1 = (proToCopy.OrigEdgeP1 as Point2D).Clone() as Point3D;
                        ((Point2D)pSr_copy.OrigEdgeP1).TransformBy(mainTrans);
                        pSr_copy.OrigEdgeP2 = pSr_copy.OrigEdgeP1 + lengthDir;
                    }
                }
                else
                {
                    ProcSurfaceObject parentObject = ProcSurfaceObjectList.ProcSurfObj[iCurrent];

                    Point3D parentEndPoint;
                    Point3D parentStartPoint;

                    // The parent's end surface is read differently for folding and straight
                    // objects.
                    if (parentObject.FoldingObject)
                    {
                        parentObject.getEndSurfaceFolding(out parentEndPoint, out parentStartPoint);
                    }
                    else
                    {
                        parentObject.getEndSurface(out parentEndPoint, out parentStartPoint);
                    }

                    // An interior-parent-oriented copy starts on the parent's end points with P1
                    // and P2 swapped; otherwise it starts on the parent's start and end points
                    // moved by the parent's depth direction.
                    if (proToCopy.IsInteriorParentOriented())
                    {
                        pSr_copy.OrigEdgeP1 = (parentEndPoint as Point2D).Clone() as Point3D;
                        pSr_copy.OrigEdgeP2 = (parentStartPoint as Point2D).Clone() as Point3D;
                    }
                    else
                    {
                        pSr_copy.OrigEdgeP1 = parentStartPoint + parentObject.DepthDirection;
                        pSr_copy.OrigEdgeP2 = parentEndPoint + parentObject.DepthDirection;
                    }
                }

                // The parent name is built from the list index, so it matches only when block
                // names follow "object" plus position.
                if (i > 0)
                {
                    pSr_copy.ParentBlockName = "object" + iCurrent.ToString();
                }

                pSr_copy.CreateContours();
                ProcSurfaceObjectList.ProcSurfObj.Add(pSr_copy);

                ProcSurfaceObjectList.AddToDrawingList(pSr_copy.ObjectName);
            }
        }

        /// <summary>
        /// When adaptation mode is on, fits object i of side iSide to object i of side iSide + 1.
        /// For side 2 it also fits object i of side 0 to side 3, closing the loop around the four
        /// corners.
        /// </summary>
        private void AdaptPart(int iSide, bool bComputeCornerAdjust)
        {
            for (int i = 0; i < _lOrigObj.Count; i++)
            {
                if (UserMode.AdaptationModeEnable)
                {
                    ProcSurfaceObject obj1 = ProcSurfaceObjectList.ProcSurfObj[iSide * _lOrigObj.Count + i];
                    ProcSurfaceObject obj2 = ProcSurfaceObjectList.ProcSurfObj[(iSide + 1) * _lOrigObj.Count + i];

                    ComputeAdaptation(obj2, obj1, bComputeCornerAdjust);

                    if (iSide == 2)
                    {
                        ComputeAdaptation(ProcSurfaceObjectList.ProcSurfObj[i], obj2, bComputeCornerAdjust);
                    }
                }
            }
        }

        /// <summary>
        /// With base pattern 1, passes each object of sides 0 and 1 to AreSimilar together with the
        /// matching object of the opposite side, 2 or 3. Always returns 0.
        /// </summary>
        public int CheckProfilPattern()
        {
            if (UserMode.ProfilModeSet.ProfilBasePattern == 1)
            {
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < _lOrigObj.Count(); j++)
                    {
                        var pro1 = ProcSurfaceObjectList.ProcSurfObj[i * _lOrigObj.Count() + j];
                        var pro2 = ProcSurfaceObjectList.ProcSurfObj[(i + 2) * _lOrigObj.Count() + j];

                        ProcSurfaceObjectList.AreSimilar(pro1, pro2);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Joins two straight objects at a corner. The bottom junction is obj1's start projected
        /// onto obj2's edge, taken on the bottom or the top face, whichever is nearer. The top
        /// junction is found the same way at the far ends. Both objects get their origin and end
        /// points moved there, an optional overlap is added to obj1, the joint type is classified,
        /// and each object and its parent records the other as its only neighbour.
        /// </summary>
        private void AdaptExtrudedParts(ProcSurfaceObject obj1, ProcSurfaceObject obj2, out Point3D pBottomInter, out Point3D pTopInter, out DetectionType adaptationType)
        {
            pBottomInter = null;
            pTopInter = null;

            Segment3D obj2Segment = new Segment3D(obj2.OrigEdgeP1, obj2.OrigEdgeP2);
            Segment3D obj2UpperSegment = new Segment3D(obj2.OrigEdgeP1 + obj2.DepthDirection, obj2.OrigEdgeP2 + obj2.DepthDirection);
            Point3D postoProject = obj1.OrigEdgeP1.ProjectTo(obj2Segment);
            Point3D postoProjectDepth = (obj1.OrigEdgeP1 + obj1.DepthDirection).ProjectTo(obj2UpperSegment);

            // bFirst is true when the bottom faces meet at least as closely as the top faces; the
            // top junction below uses the same face.
            bool bFirst = obj1.OrigEdgeP1.DistanceTo(postoProject) <= (obj1.OrigEdgeP1 + obj1.DepthDirection).DistanceTo(postoProjectDepth);
            pBottomInter = bFirst ? postoProject : postoProjectDepth;

            Segment3D obj1Segment = new Segment3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2);
            Point3D projection = pBottomInter.ProjectTo(obj1Segment);
            var distanceFromStart = projection.DistanceTo(obj1.OrigEdgeP1);
            var distanceFromEnd = projection.DistanceTo(obj1.OrigEdgeP2);
            // p1 tells which end of obj1 the junction is nearer, and sets the direction of the
            // overlap and the joint type.
            bool p1 = distanceFromStart < distanceFromEnd;

            var vectorAdjustmentObj1 = new Vector3D();
            // Overlap applies only when the two depth directions are neither equal nor opposite.
            // It extends obj1 past the junction by thickness · Overlap / 100, so a thickness of 2
            // with Overlap 50 gives 1.
            if (obj1.EnableOverlap && obj1.Overlap > 0)
            {
                var depthDirection1 = (obj1.DepthDirection as Vector2D).Clone() as Vector3D;
                var depthDirection2 = (obj2.DepthDirection as Vector2D).Clone() as Vector3D;

                depthDirection1.Normalize();
                depthDirection2.Normalize();

                if (!CustomLib3D.AreSimilarOrOp(depthDirection1, depthDirection2))
                {
                    if (p1)
                    {
                        vectorAdjustmentObj1 = new Vector3D(obj1.OrigEdgeP2, obj1.OrigEdgeP1);
                        vectorAdjustmentObj1.Length = obj1.SheetThickness * obj1.Overlap / 100;
                    }
                    else
                    {
                        vectorAdjustmentObj1 = new Vector3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2);
                        vectorAdjustmentObj1.Length = obj1.SheetThickness * obj1.Overlap / 100;
                    }
                }
            }

            obj1.AddOrigPoint(pBottomInter + vectorAdjustmentObj1);
            obj2.AddOrigPoint(pBottomInter);

            Segment3D obj1Segment2 = new Segment3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2);
            Segment3D obj1UpperSegment = new Segment3D(obj1.OrigEdgeP1 + obj1.DepthDirection, obj1.OrigEdgeP2 + obj1.DepthDirection);
            postoProject = obj2.OrigEdgeP1.ProjectTo(obj1Segment2);
            postoProjectDepth = (obj2.OrigEdgeP1 + obj2.DepthDirection).ProjectTo(obj1UpperSegment);

            Segment3D obj2Segment2 = new Segment3D(obj2.OrigEdgeP1 + obj2.Direction, obj2.OrigEdgeP2 + obj2.Direction);
            Segment3D obj2UpperSegment2 = new Segment3D(obj2Segment2.P0 + obj2.DepthDirection, obj2Segment2.P1 + obj2.DepthDirection);

            // Far-end projections: obj1's far ends (origin plus Direction) onto obj2's far edge,
            // on the face chosen by bFirst.
            Point3D postoProject2 = ((obj1.OrigEdgeP1 + obj1.Direction).ProjectTo(obj2Segment2));
            Point3D postoProjectDepth2 = ((obj1.OrigEdgeP1 + obj1.DepthDirection + obj1.Direction).ProjectTo(obj2UpperSegment2));
            pTopInter = bFirst ? postoProject2 : postoProjectDepth2;

            // With overlap, obj1's end is moved to the top junction and an extra end vertex is
            // added past it by the same overlap vector.
            if (vectorAdjustmentObj1.Length > 0)
            {
                obj1.ReplaceEndVertex(pTopInter);
                obj1.AddEndVertex(pTopInter + vectorAdjustmentObj1);
            }
            else
            {
                obj1.ReplaceEndVertex(pTopInter);
            }

            obj2.ReplaceEndVertex(pTopInter);

            obj1.CheckContours();

            // The gap between the bottom junction and the top junction projected back onto obj1
            // decides the joint. Within tolerance it is EXT_EXT_AD. Otherwise it is OP_EXT or
            // EXT_OP, depending on whether the gap runs along obj1's edge direction and on which
            // end the junction is near.
            Segment3D obj1SegmentFinal = bFirst ? new Segment3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2) : new Segment3D(obj1.OrigEdgeP1 + obj1.DepthDirection, obj1.OrigEdgeP2 + obj1.DepthDirection);
            Point3D projectionTotal = pTopInter.ProjectTo(obj1SegmentFinal);

            Vector3D vGapDirection = new Vector3D(pBottomInter, projectionTotal);
            if (vGapDirection.Length < UserMode._dTolerance)
            {
                adaptationType = DetectionType.EXT_EXT_AD;
            }
            else
            {
                vGapDirection.Normalize();
                Vector3D vObj1Direction = new Vector3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2);
                vObj1Direction.Normalize();
                adaptationType = p1 ?
                    CustomLib3D.DistanceTo(vObj1Direction, vGapDirection) < UserMode._dTolerance ? DetectionType.OP_EXT : DetectionType.EXT_OP
                    : (CustomLib3D.DistanceTo(vObj1Direction, vGapDirection) > UserMode._dTolerance) ? DetectionType.OP_EXT : DetectionType.EXT_OP;
            }

            // Neighbour lists are replaced, not appended, so each object keeps only the latest
            // corner.
            obj1.SNeighbourList = new List<NeighboorDetection> { new NeighboorDetection(obj2.ObjectName, adaptationType) };
            obj2.SNeighbourList = new List<NeighboorDetection> { new NeighboorDetection(obj1.ObjectName, adaptationType) };

            var els1 = obj1.GetParent();
            if (els1 != null)
            {
                els1.SNeighbourList = new List<NeighboorDetection> { new NeighboorDetection(obj2.ObjectName, adaptationType) };
            }

            var els2 = obj2.GetParent();
            if (els2 != null)
            {
                els2.SNeighbourList = new List<NeighboorDetection> { new NeighboorDetection(obj1.ObjectName, adaptationType) };
            }
        }

        /// <summary>
        /// Runs AdaptExtrudedParts for a pair that is not folding objects, then moves the single
        /// children and the folding parents of both objects to match the joint type.
        /// </summary>
        private void ComputeAdaptation(ProcSurfaceObject extrudedObject1, ProcSurfaceObject extrudedObject2, bool bComputeCornerAdjust)
        {
            if (extrudedObject1 != null && extrudedObject1 != null && !extrudedObject1.FoldingObject && !extrudedObject1.FoldingObject)
            {
                // The bottom junction from AdaptExtrudedParts arrives in pExtTopIntersection and
                // the top junction in epBottomIntersection.
                this.AdaptExtrudedParts(extrudedObject1, extrudedObject2, out var pExtTopIntersection, out var epBottomIntersection, out var adaptationType);

                if (epBottomIntersection != null)
                {
                    var listChildren1 = extrudedObject1.GetChildren();
                    var listChildren2 = extrudedObject2.GetChildren();
                    // Children are moved only when each object has exactly one child. Root objects
                    // move the child origin to the junction minus the child's direction; otherwise
                    // only an EXT_OP joint moves the child, directly onto the junction.
                    if (listChildren1.Count == 1 && listChildren2.Count == 1)
                    {
                        var c1 = listChildren1[0];
                        var c2 = listChildren2[0];

                        if (extrudedObject1.ParentBlockName == null && extrudedObject2.ParentBlockName == null)
                        {
                            c1.ReplaceOrig(epBottomIntersection - (c1.Direction), false);
                            c1.CreateContours();
                            c2.ReplaceOrig(epBottomIntersection - (c2.Direction), false);
                            c2.CreateContours();
                        }
                        else if (adaptationType == DetectionType.EXT_OP)
                        {
                            c1.ReplaceOrig(epBottomIntersection, false);
                            c1.CreateContours();
                            c2.ReplaceOrig(epBottomIntersection, false);
                            c2.CreateContours();
                        }
                    }
                }

                if (pExtTopIntersection != null)
                {
                    var foldingParent1 = extrudedObject1.GetParent();
                    var foldingParent2 = extrudedObject2.GetParent();

                    if (foldingParent1 != null && foldingParent2 != null)
                    {
                        // For OP_EXT, both folding parents are moved back from the junction by
                        // their own direction.
                        if (adaptationType == DetectionType.OP_EXT)
                        {
                            foldingParent1.ReplaceOrig(pExtTopIntersection - (foldingParent1.Direction), false);
                            foldingParent1.CreateContours();
                            foldingParent2.ReplaceOrig(pExtTopIntersection - (foldingParent2.Direction), false);
                            foldingParent2.CreateContours();
                        }
                        else if (adaptationType == DetectionType.EXT_OP || adaptationType == DetectionType.EXT_EXT_AD)
                        {
                            ProcSurfaceObject gParent1 = foldingParent1.GetParent();
                            ProcSurfaceObject gParent2 = foldingParent2.GetParent();

                            // For EXT_OP or EXT_EXT_AD, the fold origins move to the grandparent
                            // end point nearer the junction, moved back by the grandparent depth
                            // when the fold is not interior-parent-oriented.
                            if (gParent1 != null && gParent2 != null)
                            {
                                // No correction is needed if overlap on the other side
                                if (gParent1.SNeighbourList.Count == 1 && gParent1.SNeighbourList[0].DetectionType == DetectionType.OP_EXT)
                                {
                                    foldingParent1.ReplaceOrig(pExtTopIntersection - (foldingParent1.Direction), false);
                                    foldingParent1.CreateContours();
                                    foldingParent2.ReplaceOrig(pExtTopIntersection - (foldingParent2.Direction), false);
                                    foldingParent2.CreateContours();
                                    return;
                                }

                                Point3D endPoint;
                                Point3D startPoint;
                                gParent1.getEndSurface(out endPoint, out startPoint);

                                // Picks whichever end of the grandparent's end surface lies closer
                                // to the junction.
                                Point3D pProposition = (endPoint.DistanceTo(pExtTopIntersection) < startPoint.DistanceTo(pExtTopIntersection)) ? endPoint : startPoint;
                                if (!foldingParent1.IsInteriorParentOriented())
                                {
                                    pProposition -= gParent1.DepthDirection;
                                }

                                foldingParent1.ReplaceOrig(pProposition, false);
                                foldingParent1.CreateContours();
                                gParent2.getEndSurface(out endPoint, out startPoint);

                                pProposition = (endPoint.DistanceTo(pExtTopIntersection) < startPoint.DistanceTo(pExtTopIntersection)) ? endPoint : startPoint;
                                if (!foldingParent2.IsInteriorParentOriented())
                                {
                                    pProposition -= gParent2.DepthDirection;
                                }

                                foldingParent2.ReplaceOrig(pProposition, false);
                                foldingParent2.CreateContours();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces a folding object's adapted outer contour with a closed outline of two generated
        /// sine-shaped corner edges joined by straight edges. It needs CornerAdjustment set, an
        /// existing contour, and contour edges that start at OrigEdgeP1 and end at OrigEdgeP2.
        /// Without a parent, the corner type stays Standard and the edge points come straight from
        /// the contour.
        /// </summary>
        private void ComputeCornerAdjustment(ProcSurfaceObject foldingObject, ProcSurfaceObject extrudeObject)
        {
            if (foldingObject != null && foldingObject.ExtContourAdapt.Edges != null && foldingObject.CornerAdjustment)
            {
                double dTolerance = UserMode._dTolerance;
                Point3D edgeStartExt = null;
                Point3D edgeEndExt = null;
                Point3D edgeOppStartExt = null;
                Point3D edgeOppEndExt = null;
                int extEdgeIndex = -1;
                int extEdgeOppIndex = -1;
                // Finds the contour edge starting at OrigEdgeP1 and the one ending at OrigEdgeP2,
                // within tolerance; a later match overwrites an earlier one.
                foreach (var edge in foldingObject.ExtContourAdapt.Edges)
                {
                    if (edge.P0.DistanceTo(foldingObject.OrigEdgeP1) < dTolerance)
                    {
                        edgeStartExt = (edge.P0 as Point2D).Clone() as Point3D;
                        edgeEndExt = (edge.P1 as Point2D).Clone() as Point3D;
                        extEdgeIndex = foldingObject.ExtContourAdapt.Edges.IndexOf(edge);
                    }
                    else if (edge.P1.DistanceTo(foldingObject.OrigEdgeP2) < dTolerance)
                    {
                        edgeOppEndExt = (edge.P1 as Point2D).Clone() as Point3D;
                        edgeOppStartExt = (edge.P0 as Point2D).Clone() as Point3D;
                        extEdgeOppIndex = foldingObject.ExtContourAdapt.Edges.IndexOf(edge);
                    }
                }

                if (extEdgeIndex > -1 && extEdgeOppIndex > -1)
                {
                    Point3D startCP1 = null;
                    Point3D startCP2 = null;
                    Point3D endCP1 = null;
                    Point3D endCP2 = null;
                    CornerType eCornerType = CornerType.Standard;
                    var parentObject = foldingObject.GetParent();

                    if (parentObject != null)
                    {
                        bool bIntInt = foldingObject.IsInteriorParentOriented();
                        Point3D pProjected;

                        // Interior parent oriented (interior parent –> external folding): verify whether the parent goes under or not.
                        Segment3D edgeLine = new Segment3D(foldingObject.OrigEdgeP1, foldingObject.OrigEdgeP2);
                        // Collects the contour start points lying on the fold's edge line;
                        // MaximizeSeg turns them into segCornerExtrudingObject.
                        List<Point3D> points = new List<Point3D>();
                        foreach (var edge in foldingObject.ExtContourAdapt.Edges)
                        {
                            pProjected = edge.P0.ProjectTo(edgeLine);
                            if (pProjected.DistanceTo(edge.P0) < dTolerance)
                            {
                                points.Add(edge.P0);
                            }
                        }

                        Segment3D segCornerExtrudingObject = MathUtils.MaximizeSeg(edgeLine, points);

                        // Without interior orientation, the parent's edge is searched one parent
                        // depth back, and the segment found is moved forward again so both
                        // segments lie on the same line.
                        Segment3D parentEdgeLine = bIntInt ? new Segment3D(foldingObject.OrigEdgeP1, foldingObject.OrigEdgeP2) : new Segment3D(foldingObject.OrigEdgeP1 - parentObject.DepthDirection, foldingObject.OrigEdgeP2 - parentObject.DepthDirection);
                        points.Clear();
                        foreach (var edge in parentObject.ExtContourAdapt.Edges)
                        {
                            pProjected = edge.P0.ProjectTo(parentEdgeLine);
                            if (pProjected.DistanceTo(edge.P0) < dTolerance)
                            {
                                points.Add(edge.P0);
                            }
                        }

                        Segment3D segCornerParentObject = MathUtils.MaximizeSeg(parentEdgeLine, points);

                        if (!bIntInt)
                        {
                            segCornerParentObject = new Segment3D(segCornerParentObject.P0 + parentObject.DepthDirection, segCornerParentObject.P1 + parentObject.DepthDirection);
                        }

                        // An EXT_OP neighbour makes the corner ReverseCornerExterior. A fold edge
                        // start away from both ends of the parent segment makes it
                        // ReverseCornerInterior. Otherwise it stays Standard.
                        if (foldingObject.SNeighbourList.Count == 1 && foldingObject.SNeighbourList[0].DetectionType == DetectionType.EXT_OP)
                        {
                            eCornerType = CornerType.ReverseCornerExterior;
                        }
                        else if (edgeLine.P0.DistanceTo(segCornerParentObject.P0) > dTolerance && edgeLine.P0.DistanceTo(segCornerParentObject.P1) > dTolerance)
                        {
                            eCornerType = CornerType.ReverseCornerInterior;
                        }

                        var children = foldingObject.GetChildren();

                        // The first child's edge segment sets the horizontal offset: the vector
                        // from its start to the nearer end of the fold's end surface.
                        if (children.Count > 0)
                        {
                            ProcSurfaceObject child = children[0];
                            foldingObject.getEndSurfaceFolding(out var FoldingEndExt, out var FoldingStartExt);

                            Segment3D childEdgeLine = new Segment3D(child.OrigEdgeP1, child.OrigEdgeP2);
                            points = new List<Point3D>();
                            foreach (var edge in child.ExtContourAdapt.Edges)
                            {
                                pProjected = edge.P0.ProjectTo(childEdgeLine);
                                if (pProjected.DistanceTo(edge.P0) < dTolerance)
                                {
                                    points.Add(edge.P0);
                                }
                            }

                            Segment3D segCornerChildObject = MathUtils.MaximizeSeg(childEdgeLine, points);

                            var dist1 = segCornerChildObject.P0.DistanceTo(FoldingEndExt);
                            var dist2 = segCornerChildObject.P0.DistanceTo(FoldingStartExt);
                            // Reversed corners subtract the offset at the P0 side and add it at
                            // the P1 side; Standard corners do the opposite.
                            if (eCornerType != CornerType.Standard)
                            {
                                if (dist1 < dist2)
                                {
                                    var vHorDirModified = new Vector3D(segCornerChildObject.P0, FoldingEndExt);
                                    edgeEndExt = segCornerExtrudingObject.P0 + (foldingObject.Direction) - vHorDirModified;
                                    edgeOppStartExt = segCornerExtrudingObject.P1 + (foldingObject.Direction) + vHorDirModified;
                                }
                                else
                                {
                                    var vHorDirModified = new Vector3D(segCornerChildObject.P0, FoldingStartExt);
                                    edgeEndExt = segCornerExtrudingObject.P0 + (foldingObject.Direction) - vHorDirModified;
                                    edgeOppStartExt = segCornerExtrudingObject.P1 + (foldingObject.Direction) + vHorDirModified;
                                }
                            }
                            else
                            {
                                if (dist1 < dist2)
                                {
                                    var vHorDirModified = new Vector3D(segCornerChildObject.P0, FoldingEndExt);
                                    edgeEndExt = segCornerExtrudingObject.P0 + (foldingObject.Direction) + vHorDirModified;
                                    edgeOppStartExt = segCornerExtrudingObject.P1 + (foldingObject.Direction) - vHorDirModified;
                                }
                                else
                                {
                                    var vHorDirModified = new Vector3D(segCornerChildObject.P0, FoldingStartExt);
                                    edgeEndExt = segCornerExtrudingObject.P0 + (foldingObject.Direction) + vHorDirModified;
                                    edgeOppStartExt = segCornerExtrudingObject.P1 + (foldingObject.Direction) - vHorDirModified;
                                }
                            }
                        }
                    }

                    List<CustomEdge> listArcCustom1 = null;
                    List<CustomEdge> listArcCustom2 = null;

                    // Reversed corners generate from the moved points toward the contour points;
                    // Standard corners go the other way, with the OrigEdgeP1 flag swapped between
                    // the two sides.
                    if (eCornerType != CornerType.Standard)
                    {
                        startCP1 = edgeEndExt;
                        endCP1 = edgeStartExt;
                        startCP2 = edgeOppStartExt;
                        endCP2 = edgeOppEndExt;
                        listArcCustom1 = ComputeCornerAdjustmentSub(startCP1, endCP1, foldingObject, eCornerType, true);
                        listArcCustom2 = ComputeCornerAdjustmentSub(startCP2, endCP2, foldingObject, eCornerType, false);
                    }
                    else
                    {
                        startCP1 = edgeStartExt;
                        endCP1 = edgeEndExt;
                        startCP2 = edgeOppEndExt;
                        endCP2 = edgeOppStartExt;
                        listArcCustom1 = ComputeCornerAdjustmentSub(startCP1, endCP1, foldingObject, eCornerType, false);
                        listArcCustom2 = ComputeCornerAdjustmentSub(startCP2, endCP2, foldingObject, eCornerType, true);
                    }

                    // The new contour is set only when both sides produced edges; the order is
                    // side 1, a connector, side 2, and a closing connector.
                    if (listArcCustom1 != null && listArcCustom1 != null && listArcCustom1.Count > 0 && listArcCustom2.Count > 0)
                    {
                        var edgesFinal = new List<uc.CustomEdge>();
                        edgesFinal.AddRange(listArcCustom1);
                        edgesFinal.Add(new CustomEdge(0, listArcCustom1.Last().P1, listArcCustom2.First().P0));
                        edgesFinal.AddRange(listArcCustom2);
                        edgesFinal.Add(new CustomEdge(0, listArcCustom2.Last().P1, listArcCustom1.First().P0));
                        foldingObject.ExtContourAdapt = new CustomContour(edgesFinal, ContourType.Single);
                    }
                }
            }
        }

        /// <summary>
        /// Generates the sine-shaped points of one corner edge from pStart with
        /// ProcSurfaceObjectList.GenerateSinForm. It returns an empty list when the fold is null,
        /// when pStart equals pEnd, or when no points are generated. Points are reversed when the
        /// side starts from OrigEdgeP1, so the two sides join in outline order.
        /// </summary>
        private List<CustomEdge> ComputeCornerAdjustmentSub(Point3D pStart, Point3D pEnd, ProcSurfaceObject foldingObject, CornerType eCornerType, bool bFromOrigEdgeP1)
        {
            List<CustomEdge> customEdge = new List<CustomEdge>();
            var vectorAdjustmentCustom = new Vector3D(pStart, pEnd);

            if (foldingObject != null && !vectorAdjustmentCustom.IsZero)
            {
                // CornerAdjustmentRadius, or 0.01 when it is not positive, capped at 0.375 ×
                // Radius; a radius of 4 caps it at 1.5.
                var adjustmentLength = foldingObject.CornerAdjustmentRadius > 0 ? foldingObject.CornerAdjustmentRadius : 0.01;
                adjustmentLength = adjustmentLength > 0.375 * foldingObject.Radius ? 0.375 * foldingObject.Radius : adjustmentLength;

                var angleStart = foldingObject.Angle * Math.PI / 180;
                var dir = (foldingObject.DepthDirection as Vector2D).Clone() as Vector3D;
                Vector3D edgeSegLine = eCornerType == CornerType.Standard ? new Vector3D(foldingObject.OrigEdgeP2, foldingObject.OrigEdgeP1) : new Vector3D(foldingObject.OrigEdgeP1, foldingObject.OrigEdgeP2);

                // Reversed corners generate along the negated fold direction and along the edge
                // from P1 to P2, Standard corners along the direction and from P2 to P1.
                vectorAdjustmentCustom.Length = foldingObject.Direction.Length;
                var mainDirection = eCornerType != CornerType.Standard ? -1 * foldingObject.Direction : (foldingObject.Direction as Vector2D).Clone() as Vector3D;
                var v = Vector3D.Cross(vectorAdjustmentCustom, dir);
                v.Length = adjustmentLength;
                Segment3D pa = new Segment3D(foldingObject.OrigEdgeP2, foldingObject.OrigEdgeP1);
                var pStartProjected = pStart.ProjectTo(pa);
                var pEndProjected = pEnd.ProjectTo(pa);
                var vDistance = new Vector3D(pStartProjected, pEndProjected);
                // An EXT_OP first neighbour flips the side direction through eSign.
                var eSign = foldingObject.SNeighbourList.Count > 0 && foldingObject.SNeighbourList[0].DetectionType == DetectionType.EXT_OP ? -1 : 1;
                // Span between the two points projected on the fold edge; when it is below
                // tolerance, Radius · sin(angle) is used instead, which is 4 for radius 4 and a
                // 90° fold.
                var distanceStartEnd = vDistance.Length > UserMode._dTolerance ? vDistance.Length : foldingObject.Radius * Math.Sin(angleStart);

                // The OrigEdgeP1 side uses the negated edge direction, so the two sides grow
                // toward each other.
                List<Point3D> sinGen = bFromOrigEdgeP1 ? ProcSurfaceObjectList.GenerateSinForm(pStart, -1 * eSign * edgeSegLine, mainDirection, angleStart, foldingObject.Radius, distanceStartEnd) : ProcSurfaceObjectList.GenerateSinForm(pStart, eSign * edgeSegLine, mainDirection, angleStart, foldingObject.Radius, distanceStartEnd);
                vectorAdjustmentCustom.Length = adjustmentLength;
                if (sinGen.Count() > 0)
                {
                    if (bFromOrigEdgeP1)
                    {
                        List<Point3D> sinGenAlter = MathUtils.InverseOrder(sinGen);
                        customEdge.Add(new CustomEdge(sinGenAlter, true));
                    }
                    else
                    {
                        customEdge.Add(new CustomEdge(sinGen, true));
                    }
                }
            }

            return customEdge;
        }
    }
}
