/*
 * Routes mouse input on the design viewport to the active editing-mode object and keeps the
 * floating input text boxes, keyboard focus and status bar in step with the integer codes those
 * objects return. The press, move and release handlers first check the rotate-to-face flag and,
 * for presses and moves, the view cube. They then branch on UserMode.EDesignMode and call the
 * matching mode object held on vDesignViewport. Moves are rate-limited by the swTextBoxRefresh
 * stopwatch, which the press handler also touches. The button methods switch modes: they leave the
 * current mode, create a new mode object, reset iClickNb and, for create and profile exit, write
 * fixed dimensioning settings. The disable methods shown dispose a mode object, set it to null and
 * set the mode to None.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using UnfoldFileFormat;
using UnfoldSettings;

namespace ZenriVo
{
    public partial class UCFDesign : UserControl
    {
        /// <summary>
        /// Handles a press. The press is dropped when it lands inside the view cube. It is also
        /// dropped when it is not an idle left click and the current mode is not one of the eight
        /// listed at the early return. Otherwise iClickNb is counted and the press goes to the
        /// current mode's MouseDown, whose returned code decides which text boxes are hidden, shown
        /// or focused. Only the Trim and MeshMeasure branches set messageName, which is posted to
        /// the status bar at the end.
        /// </summary>
        private void DesignViewport_MouseDown(object sender, MouseEventArgs e)
        {
            string messageName = null;
            // Set on every press, including the ones consumed by the rotate-to-face check just
            // below.
            vDesignViewport.EnableDrawInformation = false;
            // While rotate-to-face is armed, the press only picks the target at e.Location and
            // nothing else runs; the move and release handlers also return at once while this flag
            // is set.
            if (_RotateToFace)
            {
                ExecuteRotateToFace(e.Location);
                return;
            }
            if (e.Button == MouseButtons.Left && vDesignViewport.ActionMode == actionType.None)
            {
                Rectangle viewCubeArea = vDesignViewport.GetViewCubeArea();
                // The bounds test uses strict comparisons, so a point on the cube's border counts
                // as outside. With Left 10 and Width 100, X = 10 or X = 110 goes on as a viewport
                // click, while X from 11 to 109 is swallowed, provided Y is also strictly between
                // Top and Bottom.
                if (e.X > viewCubeArea.Left && e.X < viewCubeArea.Left + viewCubeArea.Width && e.Y < viewCubeArea.Bottom && e.Y > viewCubeArea.Top)
                {
                    return;
                }
            }
            else
            {
                // Reached for right or middle clicks, or for any click while the viewport has an
                // action running. Only the eight modes named here accept such clicks. Pull,
                // Create, HoleFaceSelection, DeleteHole, SmoothCorner and ProtectiveFilm return
                // here, so in those modes only an idle left click reaches their handlers.
                if (UserMode.EDesignMode != ModeType.Profil && UserMode.EDesignMode != ModeType.Edit && UserMode.EDesignMode != ModeType.Hole && UserMode.EDesignMode != ModeType.Chamfer && UserMode.EDesignMode != ModeType.Grugeage && UserMode.EDesignMode != ModeType.Notch && UserMode.EDesignMode != ModeType.Trim && UserMode.EDesignMode != ModeType.MeshMeasure)
                {
                    return;
                }
            }
            // Counts presses that passed the filters above; the mode buttons reset it to zero when
            // a mode starts.
            iClickNb++;
            if (!swTextBoxRefresh.IsRunning)
            {
                swTextBoxRefresh.Stop();
                swTextBoxRefresh.Reset();
            }
            if (UserMode.EDesignMode == ModeType.Pull)
            {
                if (vDesignViewport.PullMode != null)
                {
                    // Pull mode also passes the Ctrl state. Code 1 hides the offset, bound and
                    // angle boxes and flags the scene as changed. Code 2 starts a new pull at a
                    // fixed length and refreshes the angle box. Codes 3 and 5 hide the two edit
                    // boxes, and 5 also flags a scene change. Code 4 changes nothing. Any other
                    // code hides every pull-related box; the order of the case labels has no
                    // effect.
                    switch (vDesignViewport.PullMode.MouseDown(e, bCtrlKey))
                    {
                        case 1:
                            textBoxExtrusionOffset1.Visible = false;
                            textBoxExtrusionOffset2.Visible = false;
                            tbBoundMeasure.Visible = false;
                            textBoxExtrusionAngle.Visible = false;
                            ViewportManager.BSceneChanges = true;
                            break;
                        case 2:
                            vDesignViewport.ForceExtrusionValue(0.1);// a new pick starts its pull at 0.1, as the keys: the last pull's length kept hid the length box of a drag to that length
                            UpdateExtrudeAngle();
                            break;
                        case 3:
                            textBoxEdit0.Visible = false;
                            textBoxEdit1.Visible = false;
                            break;
                        case 5:
                            textBoxEdit0.Visible = false;
                            textBoxEdit1.Visible = false;
                            ViewportManager.BSceneChanges = true;
                            break;
                        default:
                            textBoxExtrusionLevel.Visible = false;
                            textBoxExtrusionAngle.Visible = false;
                            textBoxExtrusionOffset1.Visible = false;
                            textBoxExtrusionOffset2.Visible = false;
                            textBoxEdit0.Visible = false;
                            textBoxEdit1.Visible = false;
                            tbBoundMeasure.Visible = false;
                            break;
                        case 4:
                            break;
                    }
                }
            }
            else if (UserMode.EDesignMode == ModeType.Create)
            {
                if (vDesignViewport.CreateMode != null)
                {
                    // The scene is flagged as changed before the press is handled, whatever code
                    // CreateMode returns.
                    ViewportManager.BSceneChanges = true;
                    switch (vDesignViewport.CreateMode.MouseDown(e))
                    {
                        case 1:
                            // Code 1 ends creation. The mode object is reset and marked finished,
                            // which is the state DisableCreateMode checks before allowing a switch
                            // to Pull. The width and height boxes are hidden before Pull mode is
                            // entered.
                            vDesignViewport.CreateMode.Reset();
                            vDesignViewport.CreateMode.SetObjectFinished(true);
                            textBoxCreationWidth.Visible = false;
                            textBoxCreationHeight.Visible = false;
                            PullModeButton();
                            break;
                        default:
                            // Any other code keeps creation going and puts focus on the width box
                            // with its text selected, so typing replaces the value.
                            textBoxCreationWidth.Focus();
                            textBoxCreationWidth.BringToFront();
                            textBoxCreationWidth.SelectAll();
                            break;
                    }
                }
            }
            else if (UserMode.EDesignMode == ModeType.Profil)
            {
                if (vDesignViewport.ProfilMode != null)
                {
                    ViewportManager.BSceneChanges = true;
                    // Code 1 clears the position and message text in the status bar and switches
                    // the toolbar icons to set 2. Code 2 changes the quick-measure type. For any
                    // other code the UserInfoProfil0 prompt is posted only while the profile's
                    // Step is below 1.
                    int num = vDesignViewport.ProfilMode.MouseDown(e);
                    if (num == 1)
                    {
                        statusBarArgs.position = "";
                        statusBarArgs.MessageName = "";
                        OnStatusBarChange(statusBarArgs);
                        SetToolbarIconsVisibility(2);
                    }
                    else if (num == 2)
                    {
                        ChangeQuickMeasureType();
                    }
                    else if (vDesignViewport.ProfilMode.Step < 1)
                    {
                        statusBarArgs.position = "";
                        statusBarArgs.MessageName = "UserInfoProfil0";
                        OnStatusBarChange(statusBarArgs);
                    }
                }
            }
            else if (UserMode.EDesignMode == ModeType.Edit)
            {
                if (vDesignViewport.EditMode != null)
                {
                    // Both edit boxes are hidden whatever the code. Code 100 posts the
                    // change-reference-point status. Any other code shows the SMFolding message
                    // built from the current settings' Ep and dInteriorRadius. Focus then returns
                    // to textBoxEdit0.
                    int result = vDesignViewport.EditMode.MouseDown(e, bCtrlKey);
                    textBoxEdit0.Visible = false;
                    textBoxEdit1.Visible = false;
                    switch (result)
                    {
                        case 100:
                            UpdateStatusChangeReferencePoint();
                            break;
                        default:
                            {
                                Settings settings = SettingsManager._settings;
                                UpdateStatusBarSettings("SMFolding", settings.Ep, settings.dInteriorRadius);
                                break;
                            }
                    }
                    textBoxEdit0.Focus();
                }
            }
            else if (UserMode.EDesignMode == ModeType.HoleFaceSelection)
            {
                if (vDesignViewport.HoleFaceSelectionMode != null)
                {
                    vDesignViewport.HoleFaceSelectionMode.MouseDown(e, bCtrlKey);
                }
            }
            else if (UserMode.EDesignMode == ModeType.Hole)
            {
                if (vDesignViewport.HoleCreateMode != null)
                {
                    vDesignViewport.HoleCreateMode.MouseDown(e, bCtrlKey);
                    // Only a non-left press moves focus to textBoxEdit0 and selects its text; a
                    // left press is left entirely to HoleCreateMode.
                    if (e.Button != MouseButtons.Left)
                    {
                        textBoxEdit0.Focus();
                        textBoxEdit0.BringToFront();
                        textBoxEdit0.SelectAll();
                    }
                }
            }
            else if (UserMode.EDesignMode == ModeType.DeleteHole)
            {
                if (vDesignViewport.HoleDeleteMode != null)
                {
                    vDesignViewport.HoleDeleteMode.MouseDown(e, bCtrlKey);
                }
            }
            else if (UserMode.EDesignMode == ModeType.SmoothCorner)
            {
                if (vDesignViewport.SmoothCornerMode != null)
                {
                    // The radius box is hidden before the mode object sees the press and the Ctrl
                    // state.
                    textBoxSmoothCornerRadius.Visible = false;
                    vDesignViewport.SmoothCornerMode.MouseDown(e, bCtrlKey);
                }
            }
            else if (UserMode.EDesignMode == ModeType.Chamfer)
            {
                if (vDesignViewport.ChamferMode != null)
                {
                    // Same pattern as the smooth-corner branch: hide this mode's value box, then
                    // pass on the press and the Ctrl state.
                    textBoxChamfer0.Visible = false;
                    vDesignViewport.ChamferMode.MouseDown(e, bCtrlKey);
                }
            }
            else if (UserMode.EDesignMode == ModeType.Grugeage)
            {
                if (vDesignViewport.GrugeageMode != null)
                {
                    textBoxGrugeage0.Visible = false;
                    vDesignViewport.GrugeageMode.MouseDown(e, bCtrlKey);
                }
            }
            else if (UserMode.EDesignMode == ModeType.Notch)
            {
                if (vDesignViewport.NotchMode != null)
                {
                    textBoxNotch0.Visible = false;
                    vDesignViewport.NotchMode.MouseDown(e, bCtrlKey);
                }
            }
            else if (UserMode.EDesignMode == ModeType.Trim)
            {
                if (vDesignViewport.TrimMode != null)
                {
                    // Each Trim code maps to a status message. Code 22 swaps the two edit boxes
                    // for the angle box, which is placed where textBoxEdit0 sits, reset to 0° and
                    // focused with its text selected. Code 23 hides the angle box again and shows
                    // the same UserInfoTrim10 message as any unlisted code.
                    switch (vDesignViewport.TrimMode.MouseDown(e, bCtrlKey))
                    {
                        case 11:
                            messageName = "UserInfoTrim11";
                            break;
                        case 21:
                            messageName = "UserInfoTrim21";
                            break;
                        case 22:
                            textBoxEdit0.Visible = false;
                            textBoxEdit1.Visible = false;
                            textBoxExtrusionAngle.Visible = true;
                            textBoxExtrusionAngle.Location = textBoxEdit0.Location;
                            textBoxExtrusionAngle.Text = "0°";
                            textBoxExtrusionAngle.Focus();
                            textBoxExtrusionAngle.BringToFront();
                            textBoxExtrusionAngle.SelectAll();
                            messageName = "UserInfoTrim22";
                            break;
                        default:
                            messageName = "UserInfoTrim10";
                            break;
                        case 23:
                            textBoxExtrusionAngle.Visible = false;
                            messageName = "UserInfoTrim10";
                            break;
                    }
                }
            }
            else if (UserMode.EDesignMode == ModeType.MeshMeasure)
            {
                // MeshMeasureMode returns the status message name itself; a null return leaves the
                // status bar unchanged.
                messageName = vDesignViewport.MeshMeasureMode.MouseDown(e, bCtrlKey);
            }
            else if (UserMode.EDesignMode == ModeType.ProtectiveFilm)
            {
                // Picks the item under the cursor; when nothing is there, the press does nothing
                // in this mode.
                devDept.Eyeshot.Environment.SelectedItem selectedItem = ObjectSelection.GetItemUnderMouseCursor(vDesignViewport, e.Location, true);
                if (selectedItem != null)
                {
                    vDesignViewport.ProtectiveFilmMode.SelectCurrentSide(selectedItem);
                }
            }
            // Only Trim and MeshMeasure set messageName; every other branch updates the status bar
            // itself or leaves it alone.
            if (messageName != null)
            {
                statusBarArgs.position = "";
                statusBarArgs.MessageName = messageName;
                OnStatusBarChange(statusBarArgs);
            }
        }

        /// <summary>
        /// Prepares the angle input after a new pull pick and always posts UserInfoPullMode0. When
        /// the settings' iCota_endFace0 is 1, it hides the level, offset and bound boxes and asks
        /// PullMode for the angle box's screen position. Otherwise it only hides the two edit
        /// boxes.
        /// </summary>
        private void UpdateExtrudeAngle()
        {
            if (SettingsManager._settings.iCota_endFace0 == 1)
            {
                textBoxExtrusionLevel.Visible = false;
                textBoxExtrusionOffset1.Visible = false;
                textBoxExtrusionOffset2.Visible = false;
                tbBoundMeasure.Visible = false;
                Point3D point3D;
                if (EdgeSelectionManager.MultipleSelection)
                {
                    // With several edges selected, PullMode derives the box position from the box
                    // size alone, without passing an angle.
                    point3D = vDesignViewport.PullMode.GetTextBoxExtrusionAngleCenter(textBoxExtrusionAngle.Size.Width, textBoxExtrusionAngle.Size.Height);
                }
                else
                {
                    // The default is 90°. The last processed surface's angle is used instead only
                    // when profile mode exists, at least one surface exists, that angle is
                    // non-zero, and the selected edge belongs to that surface's block. For
                    // example, a last surface at 45° whose ObjectName equals the edge's
                    // parentBlockName gives 45, while an edge of any earlier surface gives 90.
                    double angle = 90.0;
                    if (vDesignViewport.ProfilMode != null && ProcSurfaceObjectList.ProcSurfObj.Count() > 0 && 0.0 != ProcSurfaceObjectList.ProcSurfObj.Last().Angle && EdgeSelectionManager.GetCurrentSelectedEdge() != null && EdgeSelectionManager.GetCurrentSelectedEdge().parentBlockName == ProcSurfaceObjectList.ProcSurfObj.Last().ObjectName)
                    {
                        angle = ProcSurfaceObjectList.ProcSurfObj.Last().Angle;
                    }
                    point3D = vDesignViewport.PullMode.SetExtrusionAngle(angle, textBoxExtrusionAngle.Size.Width, textBoxExtrusionAngle.Size.Height);
                }
                // The casts truncate the screen coordinates toward zero, so 120.7 becomes 120; the
                // box is positioned here but left hidden.
                textBoxExtrusionAngle.Location = new Point((int)point3D.X, (int)point3D.Y);
                textBoxExtrusionAngle.Visible = false;
            }
            else
            {
                textBoxEdit0.Visible = false;
                textBoxEdit1.Visible = false;
            }
            statusBarArgs.position = "";
            statusBarArgs.MessageName = "UserInfoPullMode0";
            OnStatusBarChange(statusBarArgs);
        }

        /// <summary>
        /// Handles pointer moves only when nothing else owns the mouse: rotate-to-face, a running
        /// viewport action or a pointer over the view cube ends the call early. Surviving moves are
        /// limited to one every 50 ms and then go to the current mode object, whose code drives
        /// which boxes are shown and focused. Pull and Create also compute a world point, and only
        /// then is the status bar event raised at the end.
        /// </summary>
        private void DesignViewport_MouseMove(object sender, MouseEventArgs e)
        {
            Point3D point3D = null;
            if (_RotateToFace)
            {
                return;
            }
            // Any action mode other than the zero value stops here. The press handler, by
            // contrast, still routes non-idle presses for some modes.
            if (vDesignViewport.ActionMode != 0)
            {
                return;
            }
            Rectangle viewCubeArea = vDesignViewport.GetViewCubeArea();
            if (e.X > viewCubeArea.Left && e.X < viewCubeArea.Left + viewCubeArea.Width && e.Y < viewCubeArea.Bottom && e.Y > viewCubeArea.Top)
            {
                return;
            }
            // The first move after the stopwatch is stopped starts it and is handled. Later moves
            // are dropped until 50 ms have passed, after which the stopwatch restarts and that
            // move is handled. For moves at 0, 20, 49 and 55 ms, the moves at 0 and 55 are handled
            // and those at 20 and 49 are dropped.
            if (!swTextBoxRefresh.IsRunning)
            {
                swTextBoxRefresh.Start();
            }
            else
            {
                if (swTextBoxRefresh.ElapsedMilliseconds < 50)
                {
                    return;
                }
                swTextBoxRefresh.Restart();
            }
            if (UserMode.EDesignMode == ModeType.Pull)
            {
                // The world point under the cursor is used only for the status bar refresh at the
                // end.
                point3D = vDesignViewport.ScreenToWorld(e.Location);
                if (vDesignViewport.PullMode != null)
                {
                    // Code 1 shows and focuses the level box, code 2 hides the angle box and
                    // focuses the first offset box, code 6 hides both offset boxes, and other
                    // codes change nothing.
                    switch (vDesignViewport.PullMode.MouseMove(e))
                    {
                        case 1:
                            textBoxExtrusionLevel.Visible = true;
                            textBoxExtrusionLevel.Focus();
                            textBoxExtrusionLevel.SelectAll();
                            break;
                        case 2:
                            textBoxExtrusionAngle.Visible = false;
                            textBoxExtrusionOffset1.Focus();
                            textBoxExtrusionOffset1.SelectAll();
                            break;
                        case 6:
                            textBoxExtrusionOffset1.Visible = false;
                            textBoxExtrusionOffset2.Visible = false;
                            break;
                    }
                }
            }
            else if (UserMode.EDesignMode == ModeType.Create)
            {
                // The cursor is projected onto the XY plane, and CreateMode may adjust that point
                // through the ref parameter.
                vDesignViewport.ScreenToPlane(e.Location, Plane.XY, out point3D);
                if (vDesignViewport.CreateMode != null)
                {
                    // On code 1, the height box keeps focus if it has it and its text is
                    // reselected; otherwise focus moves to the width box unless the width box
                    // already holds it.
                    if (vDesignViewport.CreateMode.MouseMove(e, ref point3D) == 1)
                    {
                        if (textBoxCreationHeight.Focused)
                        {
                            textBoxCreationHeight.SelectAll();
                        }
                        else if (!textBoxCreationWidth.Focused)
                        {
                            textBoxCreationWidth.Focus();
                            textBoxCreationWidth.BringToFront();
                            textBoxCreationWidth.SelectAll();
                        }
                    }
                }
            }
            else if (UserMode.EDesignMode == ModeType.Profil)
            {
                if (vDesignViewport.ProfilMode != null)
                {
                    Point2D ssp = null;
                    // ProfilMode also returns ssp, a screen point used to place the angle box;
                    // when it is null, the box stays where it was.
                    switch (vDesignViewport.ProfilMode.MouseMove(e, out ssp))
                    {
                        case 1:
                            {
                                if (textBoxEdit0.Focused)
                                {
                                    textBoxEdit0.Visible = false;
                                }
                                // An iCota_endFace0 of 1 switches input to the angle box; any
                                // other value shows both edit boxes instead.
                                if (SettingsManager._settings.iCota_endFace0 == 1)
                                {
                                    textBoxExtrusionAngle.Visible = true;
                                    textBoxEdit1.Visible = false;
                                }
                                else
                                {
                                    textBoxExtrusionAngle.Visible = false;
                                    textBoxEdit0.Visible = true;
                                    textBoxEdit1.Visible = true;
                                }
                                if (textBoxExtrusionAngle.Visible && ssp != null)
                                {
                                    // The Y value is flipped against the viewport height: with a
                                    // viewport 600 high, ssp.Y = 100 places the box at Y = 500.
                                    textBoxExtrusionAngle.Location = new Point((int)ssp.X, vDesignViewport.Height - (int)ssp.Y);
                                }
                                // The status text is updated only when the current profile object
                                // is found in the list, that is, when the index is above -1.
                                int procSurfObjIndex = ProcSurfaceObjectList.getProcSurfObjIndex(vDesignViewport.ProfilMode.CurrentObject);
                                if (procSurfObjIndex > -1)
                                {
                                    Settings settings = SettingsManager._settings;
                                    // Four combinations of the three iCota_endFace settings select
                                    // UserInfoProfil12: endFace0 = 1 with endFace1 = 8 or 11, or
                                    // endFace0 = 0 with endFace1/endFace2 equal to 14/19 or 15/18.
                                    // Every other combination uses SMFolding. Both messages report
                                    // the object's sheet thickness, and its radius only when it is
                                    // not first in the list; the first object reports 0.0.
                                    if ((settings.iCota_endFace0 == 1 && settings.iCota_endFace1 == 8) || (settings.iCota_endFace0 == 1 && settings.iCota_endFace1 == 11) || (settings.iCota_endFace0 == 0 && settings.iCota_endFace1 == 14 && settings.iCota_endFace2 == 19) || (settings.iCota_endFace0 == 0 && settings.iCota_endFace1 == 15 && settings.iCota_endFace2 == 18))
                                    {
                                        UpdateStatusBarSettings("UserInfoProfil12", ProcSurfaceObjectList.ProcSurfObj[procSurfObjIndex].SheetThickness, (procSurfObjIndex > 0) ? ProcSurfaceObjectList.ProcSurfObj[procSurfObjIndex].Radius : 0.0);
                                    }
                                    else
                                    {
                                        UpdateStatusBarSettings("SMFolding", ProcSurfaceObjectList.ProcSurfObj[procSurfObjIndex].SheetThickness, (procSurfObjIndex > 0) ? ProcSurfaceObjectList.ProcSurfObj[procSurfObjIndex].Radius : 0.0);
                                    }
                                }
                                break;
                            }
                        // Code 2 hides the angle box and the second edit box; the first edit box
                        // is hidden only if it has focus.
                        case 2:
                            {
                                if (textBoxEdit0.Focused)
                                {
                                    textBoxEdit0.Visible = false;
                                }
                                textBoxExtrusionAngle.Visible = false;
                                textBoxEdit1.Visible = false;
                                break;
                            }
                        // Code 3 shows the angle box alone and places it at ssp the same way as
                        // code 1.
                        case 3:
                            {
                                textBoxExtrusionAngle.Visible = true;
                                textBoxEdit1.Visible = false;
                                if (textBoxExtrusionAngle.Visible && ssp != null)
                                {
                                    textBoxExtrusionAngle.Location = new Point((int)ssp.X, vDesignViewport.Height - (int)ssp.Y);
                                }
                                break;
                            }
                    }
                }
            }
            else if (UserMode.EDesignMode == ModeType.Edit)
            {
                if (vDesignViewport.EditMode != null)
                {
                    // The out flag is discarded; code 1 passes the last touched surface object to
                    // EditRadiusItemChange.
                    switch (vDesignViewport.EditMode.MouseMove(e, out bool _))
                    {
                        case 1:
                            EditRadiusItemChange(vDesignViewport.EditMode.LastProcSurfObj);
                            break;
                    }
                }
            }
            else if (UserMode.EDesignMode == ModeType.HoleFaceSelection)
            {
                if (vDesignViewport.HoleFaceSelectionMode != null)
                {
                    vDesignViewport.HoleFaceSelectionMode.MouseMove(e);
                }
            }
            else if (UserMode.EDesignMode == ModeType.Hole)
            {
                if (vDesignViewport.HoleCreateMode != null)
                {
                    vDesignViewport.HoleCreateMode.MouseMove(e);
                }
            }
            else if (UserMode.EDesignMode == ModeType.DeleteHole)
            {
                if (vDesignViewport.HoleDeleteMode != null)
                {
                    vDesignViewport.HoleDeleteMode.MouseMove(e);
                }
            }
            else if (UserMode.EDesignMode == ModeType.SmoothCorner)
            {
                if (vDesignViewport.SmoothCornerMode != null)
                {
                    // The radius box takes focus on every handled move, and its text is reselected
                    // unless the code is 1. Code 4 reports the parameters as incompatible, code 2
                    // reports nothing, and every other code reports them compatible. The
                    // compatibility event is therefore raised again on each move that does not
                    // return 2.
                    int result = vDesignViewport.SmoothCornerMode.MouseMove(e);
                    textBoxSmoothCornerRadius.Focus();
                    if (result != 1)
                    {
                        textBoxSmoothCornerRadius.SelectAll();
                    }
                    switch (result)
                    {
                        case 2:
                            break;
                        case 4:
                            _compatibilityChangedArgs.bAreParametersCompatible = false;
                            OnParameterCompatibilityChanged(_compatibilityChangedArgs);
                            break;
                        default:
                            _compatibilityChangedArgs.bAreParametersCompatible = true;
                            OnParameterCompatibilityChanged(_compatibilityChangedArgs);
                            break;
                    }
                }
            }
            else if (UserMode.EDesignMode == ModeType.Chamfer)
            {
                if (vDesignViewport.ChamferMode != null)
                {
                    // Same compatibility reporting as for smooth corners, without the focus
                    // handling: 4 is incompatible, 2 is silent and anything else is compatible.
                    switch (vDesignViewport.ChamferMode.MouseMove(e))
                    {
                        case 2:
                            break;
                        case 4:
                            _compatibilityChangedArgs.bAreParametersCompatible = false;
                            OnParameterCompatibilityChanged(_compatibilityChangedArgs);
                            break;
                        default:
                            _compatibilityChangedArgs.bAreParametersCompatible = true;
                            OnParameterCompatibilityChanged(_compatibilityChangedArgs);
                            break;
                    }
                }
            }
            else if (UserMode.EDesignMode == ModeType.Grugeage)
            {
                if (vDesignViewport.GrugeageMode != null)
                {
                    switch (vDesignViewport.GrugeageMode.MouseMove(e))
                    {
                        case 2:
                            break;
                        case 4:
                            _compatibilityChangedArgs.bAreParametersCompatible = false;
                            OnParameterCompatibilityChanged(_compatibilityChangedArgs);
                            break;
                        default:
                            _compatibilityChangedArgs.bAreParametersCompatible = true;
                            OnParameterCompatibilityChanged(_compatibilityChangedArgs);
                            break;
                    }
                }
            }
            else if (UserMode.EDesignMode == ModeType.Notch)
            {
                if (vDesignViewport.NotchMode != null)
                {
                    switch (vDesignViewport.NotchMode.MouseMove(e))
                    {
                        case 2:
                            break;
                        case 4:
                            _compatibilityChangedArgs.bAreParametersCompatible = false;
                            OnParameterCompatibilityChanged(_compatibilityChangedArgs);
                            break;
                        default:
                            _compatibilityChangedArgs.bAreParametersCompatible = true;
                            OnParameterCompatibilityChanged(_compatibilityChangedArgs);
                            break;
                    }
                }
            }
            else if (UserMode.EDesignMode == ModeType.Trim)
            {
                if (vDesignViewport.TrimMode != null)
                {
                    vDesignViewport.TrimMode.MouseMove(e, out bool _);
                }
            }
            else if(UserMode.EDesignMode == ModeType.MeshMeasure)
            {
                vDesignViewport.MeshMeasureMode.MouseMove(e);
            }
            // point3D is set only in the Pull and Create branches, so only those raise the status
            // bar event here, after the point is snapped to the grid.
            if (point3D != null)
            {
                CustomLib2D.SnapToGrid(ref point3D);
                OnStatusBarChange(statusBarArgs);
            }
        }

        /// <summary>
        /// A release matters only in Pull mode. PullMode fills val by reference. On code 2, the
        /// offset and bound boxes are hidden and the angle box is moved to val's truncated
        /// coordinates and focused with its text selected.
        /// </summary>
        private void DesignViewport_MouseUp(object sender, MouseEventArgs e)
        {
            if (_RotateToFace)
            {
                return;
            }
            if (UserMode.EDesignMode == ModeType.Pull && vDesignViewport.PullMode != null)
            {
                Point2D val = new Point2D();
                switch (vDesignViewport.PullMode.MouseUp(e, ref val))
                {
                    case 2:
                        textBoxExtrusionOffset1.Visible = false;
                        textBoxExtrusionOffset2.Visible = false;
                        tbBoundMeasure.Visible = false;
                        textBoxExtrusionAngle.Location = new Point((int)val.X, (int)val.Y);
                        textBoxExtrusionAngle.Focus();
                        textBoxExtrusionAngle.SelectAll();
                        break;
                }
            }
        }

        private void label1_Click(object sender, EventArgs e)
        {
        }

        private void ChangeGridStep(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Starts box creation. It shows the toolbar with icon set 1 and leaves any other mode. A
        /// new CreateMode is made only when the mode is not already Create, but either way it is
        /// placed at the origin and set moving, and the click count is reset. The view is saved,
        /// and the settings are forced to start face 2 and end faces 1/8/-1, applied as defaults
        /// and written out.
        /// </summary>
        public void CreateModeButton()
        {
            SetToolbarVisibility(true);
            SetToolbarIconsVisibility(1);
            DisableCurrentMode(ModeType.Create, false);
            if (UserMode.EDesignMode != ModeType.Create)
            {
                UserMode.EDesignMode = ModeType.Create;
                vDesignViewport.CreateMode = new CreateMode(vDesignViewport);
            }
            iClickNb = 0;
            vDesignViewport.CreateMode.InitAtOrigin();
            vDesignViewport.CreateMode.StartMoving();
            textBoxCreationWidth.Focus();
            textBoxCreationWidth.SelectAll();
            vDesignViewport.SaveView();
            Settings settings = SettingsManager._settings;
            if (settings != null)
            {
                settings.iCota_startFace = 2;
                settings.iCota_endFace0 = 1;
                settings.iCota_endFace1 = 8;
                settings.iCota_endFace2 = -1;
                MaterialUtilities.SetSettings(settings, isDefault: true);
                SettingsManager.WriteSettings(settings);
            }
        }

        /// <summary>
        /// Leaves create mode unless the requested next mode rules it out. None and Create always
        /// proceed. Pull proceeds only once the object is finished or a processed surface already
        /// exists. Every other target returns -1 and leaves create mode untouched. On success, the
        /// click count and mode are reset, the mode object is disposed and cleared, width and
        /// height entry is turned off, and 0 is returned.
        /// </summary>
        private int DisableCreateMode(ModeType exceptMode)
        {
            switch(exceptMode)
            {
                case ModeType.None:
                    break;
                case ModeType.Create:
                    break;
                case ModeType.Pull:
                    if (vDesignViewport.CreateMode.GetObjectFinished() || ProcSurfaceObjectList.ProcSurfObj.Count() > 0)
                        break;
                    return -1;
                default:
                    return -1;
            }
            iClickNb = 0;
            UserMode.EDesignMode = ModeType.None;
            if (vDesignViewport.CreateMode != null)
            {
                vDesignViewport.CreateMode.Dispose();
                vDesignViewport.CreateMode = null;
            }
            AllowSetWidthHeight = false;
            textBoxCreationWidth.Visible = false;
            textBoxCreationHeight.Visible = false;
            return 0;
        }

        /// <summary>
        /// Starts profile drawing. It shows the profile toolbar and the width box set to 100 and
        /// leaves the current mode. A new ProfilMode is made only if profile mode is not already
        /// current; then the click count is reset and the view saved. The angle box is enabled
        /// except at the single and block level types, and the status bar prompts with
        /// UserInfoProfil10.
        /// </summary>
        public void ProfilModeButton()
        {
            SetToolbarVisibility(true);
            SetToolbarIconsVisibility(0);
            SetProfilModeVisibility(true);
            SetObjectWidth("100", true);
            DisableCurrentMode(ModeType.Profil, false);
            if (UserMode.EDesignMode != ModeType.Profil)
            {
                vDesignViewport.ProfilMode = new ProfilMode(vDesignViewport);
                UserMode.EDesignMode = ModeType.Profil;
            }
            iClickNb = 0;
            vDesignViewport.SaveView();
            textBoxExtrusionAngle.Enabled = SettingsManager.LevelType != LType.single && SettingsManager.LevelType != LType.block;
            statusBarArgs.position = "";
            statusBarArgs.MessageName = "UserInfoProfil10";
            OnStatusBarChange(statusBarArgs);
        }

        /// <summary>
        /// Always returns 0 and resets the mode and click count. The text boxes are re-enabled and
        /// hidden, and the extrusion angle is reset to 90 in both the box and the viewport, only
        /// when a ProfilMode existed.
        /// </summary>
        private int DisableProfilMode(ModeType exceptMode)
        {
            iClickNb = 0;
            UserMode.EDesignMode = ModeType.None;
            if (vDesignViewport.ProfilMode != null)
            {
                vDesignViewport.ProfilMode.Dispose();
                vDesignViewport.ProfilMode = null;
                textBoxEdit0.Enabled = true;
                textBoxEdit1.Enabled = true;
                textBoxExtrusionAngle.Enabled = true;
                textBoxEdit0.Visible = false;
                textBoxEdit1.Visible = false;
                textBoxExtrusionAngle.Text = "90";
                vDesignViewport.SetExtrusionAngle(90.0);
                textBoxExtrusionAngle.Visible = false;
                textBoxCreationWidth.Visible = false;
            }
            return 0;
        }

        /// <summary>
        /// Finishes profile drawing. With ProfilBasePattern 1, the profiles go to the 3D import and
        /// nothing else runs. Otherwise the profile is put into edit and Pull mode is entered. The
        /// geometry of every processed surface is then disposed before the list refreshes its
        /// geometry. Finally the grid is hidden, the end-face settings are reset to 1/8/-1 and
        /// written, and the view is zoomed to fit.
        /// </summary>
        public void ExitProfileModeButton()
        {
            if (UserMode.ProfilModeSet.ProfilBasePattern == 1)
            {
                OnImport3DProfiles();
                return;
            }
            if (vDesignViewport.ProfilMode != null)
            {
                vDesignViewport.ProfilMode.StartEditProfile();
            }
            PullModeButton();
            foreach (ProcSurfaceObject item in ProcSurfaceObjectList.ProcSurfObj)
            {
                item.DisposeGeometry();
            }
            ProcSurfaceObjectList.RefreshGeometry();
            SetGridVisibility(false);
            Settings settings = SettingsManager._settings;
            if (settings != null)
            {
                settings.iCota_endFace0 = 1;
                settings.iCota_endFace1 = 8;
                settings.iCota_endFace2 = -1;
                MaterialUtilities.SetSettings(settings, isDefault: true);
                SettingsManager.WriteSettings(settings);
            }
            vDesignViewport.ZoomFit();
        }

        /// <summary>
        /// Toggles hole mode. From face selection or hole creation, it disables that mode, returns
        /// to Pull and reports the Hole button as off. From any other mode, it disables the current
        /// one, creates the face-selection mode if none exists, prompts for a face and reports the
        /// button as on. ButtonChanged always receives the opposite of holeViewVisible.
        /// </summary>
        public void HoleButton(IModeTaskObserver HoleModeObserver)
        {
            bool holeViewVisible;
            if (UserMode.EDesignMode == ModeType.HoleFaceSelection)
            {
                DisableHoleMode();
                PullModeButton();
                holeViewVisible = true;
            }
            else if (UserMode.EDesignMode == ModeType.Hole)
            {
                DisableHoleCreateMode();
                PullModeButton();
                holeViewVisible = true;
            }
            else
            {
                DisableCurrentMode(ModeType.None, false);
                DisableCurrentMode(ModeType.HoleFaceSelection, false);
                if (vDesignViewport.HoleFaceSelectionMode == null)
                {
                    UserMode.EDesignMode = ModeType.HoleFaceSelection;
                    vDesignViewport.HoleFaceSelectionMode = new HoleFaceSelectionMode(vDesignViewport, HoleModeObserver);
                }
                statusBarArgs.position = "";
                statusBarArgs.MessageName = "UserInfoHoleFaceSelection0";
                OnStatusBarChange(statusBarArgs);
                holeViewVisible = false;
            }
            ButtonChanged("Hole", !holeViewVisible);
        }

        public void RotateViewLeft()
        {
            // The axis runs from the camera target to the camera location, so a 90° turn about it
            // rolls the view within the screen; RotateViewRight turns -90° about the same axis.
            Vector3D viewDirection = new Vector3D(vDesignViewport.ActiveViewport.Camera.Target, vDesignViewport.ActiveViewport.Camera.Location);
            viewDirection.Normalize();
            vDesignViewport.RotateCamera(viewDirection, 90.0, false, true);
            vDesignViewport.Refresh();
        }

        public void RotateViewRight()
        {
            Vector3D viewDirection = new Vector3D(vDesignViewport.ActiveViewport.Camera.Target, vDesignViewport.ActiveViewport.Camera.Location);
            viewDirection.Normalize();
            vDesignViewport.RotateCamera(viewDirection, -90.0, false, true);
            vDesignViewport.Refresh();
        }

        /// <summary>
        /// A 180° turn downward here, and to the left in SymViewY, shows the model from the
        /// opposite side.
        /// </summary>
        public void SymViewX()
        {
            vDesignViewport.RotateDown(180.0);
            vDesignViewport.Refresh();
        }

        public void SymViewY()
        {
            vDesignViewport.RotateLeft(180.0);
            vDesignViewport.Refresh();
        }

        /// <summary>
        /// Resets the viewport action and clears the face-selection mode; the mode goes to None
        /// even when no mode object existed. DisableDeleteMode does the same for the hole-delete
        /// mode.
        /// </summary>
        public void DisableHoleMode()
        {
            vDesignViewport.ActionMode = actionType.None;
            if (vDesignViewport.HoleFaceSelectionMode != null)
            {
                vDesignViewport.HoleFaceSelectionMode.Dispose();
                vDesignViewport.HoleFaceSelectionMode = null;
            }
            UserMode.EDesignMode = ModeType.None;
        }

        public void DisableDeleteMode()
        {
            vDesignViewport.ActionMode = actionType.None;
            if (vDesignViewport.HoleDeleteMode != null)
            {
                vDesignViewport.HoleDeleteMode.Dispose();
                vDesignViewport.HoleDeleteMode = null;
            }
            UserMode.EDesignMode = ModeType.None;
        }

        /// <summary>
        /// Moves from face selection to hole placement. If face selection is not current, it
        /// cancels hole creation, returns to Pull and reports the Hole button as off. Otherwise
        /// face selection is dropped, the reference-point status is shown, and a HoleCreateMode is
        /// built from Params and the observer. The two edit boxes are disabled; DisableProfilMode
        /// is one place that enables them again.
        /// </summary>
        public void HoleCreate(object[] Params, IModeTaskObserver HoleModeObserver)
        {
            bool flag = UserMode.EDesignMode != ModeType.HoleFaceSelection;
            if (flag)
            {
                DisableHoleCreateMode();
                PullModeButton();
            }
            else
            {
                DisableHoleMode();
                UpdateStatusChangeReferencePoint();
                UserMode.EDesignMode = ModeType.Hole;
                vDesignViewport.HoleCreateMode = new HoleCreateMode(vDesignViewport, Params, HoleModeObserver);
                textBoxEdit0.Enabled = false;
                textBoxEdit1.Enabled = false;
            }
            ButtonChanged("Hole", !flag);
        }
    }
}
