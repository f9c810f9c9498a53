using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using RalnefenUnfoldResources;
using UnfoldFileFormat;
using UnfoldSettings;
using Xunit;

namespace ZenriVo.Tests
{
    /// <summary>
    /// The jobs of the Design tab run as the main window runs them: its UCFDesign, its wiring and its hole observer,
    /// on the bent part of PartModelTests drawn in the design viewport.
    /// </summary>
    public class DesignJobTests
    {
        private const double T = 2;
        private const double R = 2;

        #region Start, open, import

        /// <summary>J1: an autosave.luf left by the last session is offered when the Design tab is first painted; Yes opens it (drawn, pull mode).</summary>
        [Fact]
        public void AutosaveLeftByTheLastSessionIsOfferedAtStartAndOpenedOnYes()
        {
            new BentPart(T, R);
            // The part is saved as the autosave before the window starts.
            ProcSurfaceObjectList.SerializeToXMLFile(AutoLUFSaveManager.FilePath);
            // false keeps the autosave, so the window offers it.
            using (MainForm form = Window(false))
            {
                form.tabControlMain.SelectedTab = form.tabPageDesign;
                // The question box is a second open form next to the main window.
                WaitFor(() => Application.OpenForms.Count > 1);
                Form box = Application.OpenForms.Cast<Form>().Single(f => f.Controls.OfType<Label>().Any(l => l.Text == LocalizationResources.QuestionAutosave));
                box.Controls.OfType<Button>().Single(b => b.Text == "Yes").PerformClick();

                // Three objects come back: the plate, the fold and the flange.
                Assert.Equal(3, ProcSurfaceObjectList.getNbProcSurfObj());
                Assert.Equal(3, References(form).Count);
                Assert.Equal(ModeType.Pull, UserMode.EDesignMode);
            }
            // The autosave is cleared so the next test's window is not offered it.
            AutoLUFSaveManager.ResetAutoSave();
        }

        /// <summary>J2: a STEP file reopened from the recent list is passed by the main window to the Object Selection tab and imported there.</summary>
        [Fact]
        public void ThreeDFileReopenedFromTheRecentListIsImportedInObjectSelection()
        {
            using (MainForm form = Window())
            {
                PartIn(form);
                string sStep = Path.Combine(Path.GetTempPath(), "DesignReopened.stp");
                form.ucfDesign.Export(sStep, 1);
                WaitFor(() => !Viewport(form).IsBusy);
                RecentFiles.AddToRecentFiles(sStep);
                List<bool> lTabEnable = new List<bool>();
                form.ucfObjectSelection.TabEnable += e => lTabEnable.Add(e.value);
                Type(form, "Recent file", (RecentFiles.SRecentFiles.Count + 1).ToString());

                form.ucfDesign.Open(1, false);

                Assert.Same(form.tabPageObjectSelection, form.tabControlMain.SelectedTab);
                WaitFor(() => lTabEnable.Count > 0);
                devDept.Eyeshot.Model vImport = form.ucfObjectSelection.vObjectSelectionViewport;
                vImport.Entities.UpdateBoundingBox();
                AssertBox(vImport.Entities.BoxMin, vImport.Entities.BoxMax);
                // The registry keeps the folder with a trailing '/', so it is trimmed before the
                // comparison.
                Assert.Equal(Path.GetDirectoryName(sStep), Common.RegistryManager.RegistryMgr.GetParameter("Last3DFilePath", "", false).TrimEnd('/'));
            }
        }

        /// <summary>J2: a .luf named on the command line keeps its name and the tools once the Design tab is painted.</summary>
        [Fact]
        public void LufNamedOnTheCommandLineKeepsItsNameAndToolsOnceTheDesignTabIsPainted()
        {
            new BentPart(T, R);
            string sLuf = Path.Combine(Path.GetTempPath(), "Launched.luf");
            ProcSurfaceObjectList.SerializeToXMLFile(sLuf);
            // Clearing the autosave keeps its offer from coming before the file named on the
            // command line.
            AutoLUFSaveManager.ResetAutoSave();
            using (MainForm form = new MainForm(new[] { sLuf }))
            {
                form.Show();
                Application.DoEvents();
                // Painting the Design tab is what must keep the name and the tools.
                form.tabPageDesign.Refresh();

                Assert.Equal(sLuf, ViewportManager._viewportDesign_FileName.FullFileName);
                Assert.True(Button(form, "Measure").Available);
            }
        }

        /// <summary>J2: a missing .luf, or a file that is not a .luf document, named on the command line leaves the program running with no part.</summary>
        [Theory]
        [InlineData("Missing.luf", null)]
        [InlineData("Damaged.luf", "0\nSECTION\n")]
        public void LufThatCannotBeReadLeavesNoPart(string sName, string sText)
        {
            // The list holds three objects before the window starts, so the 0 below shows that the
            // part is gone.
            new BentPart(T, R);
            string sLuf = Path.Combine(Path.GetTempPath(), sName);
            File.Delete(sLuf);
            if (sText != null)
            {
                File.WriteAllText(sLuf, sText);
            }
            AutoLUFSaveManager.ResetAutoSave();
            using (MainForm form = new MainForm(new[] { sLuf }))
            {
                form.Show();
                Application.DoEvents();

                Assert.Equal(0, ProcSurfaceObjectList.getNbProcSurfObj());
                Assert.Empty(References(form));
            }
        }

        /// <summary>J15: a 2D file is refused at the DEMO level with LicenseInfo0 and the part stays as it was.</summary>
        [Fact]
        public void TwoDFileIsRefusedAtTheUnlicensedLevel()
        {
            using (MainForm form = Window())
            {
                PartIn(form);
                string sDxf = Path.Combine(Path.GetTempPath(), "Plate2D.dxf");
                File.WriteAllText(sDxf, "0\nEOF\n");
                List<string> lsBoxes = AnswerBoxes(DialogResult.OK, () =>
                    Assert.Equal(-1, form.ucfDesign.LauchImportFromFileType(new List<string> { sDxf }, false, false)));

                Assert.Equal(new[] { LocalizationResources.LicenseInfo0 }, lsBoxes);
                Assert.Equal(3, ProcSurfaceObjectList.getNbProcSurfObj());
            }
        }

        /// <summary>J29: Save as on a part from a 3D import is refused at the DEMO level with LicenseInfo0, as Save is (no file dialog).</summary>
        [Fact]
        public void SaveAsOfAThreeDImportIsRefusedAtTheUnlicensedLevel()
        {
            using (MainForm form = Window())
            {
                // The part counts as drawn from a 3D import only while this flag is set.
                UserMode.Import3D_InProgress = true;
                PartIn(form);
                UserMode.Import3D_InProgress = false;
                // Cancel also closes any file dialog. Only the licence box is expected.
                List<string> lsBoxes = AnswerBoxes(DialogResult.Cancel, () => Button(form, "Save as...").PerformClick());

                Assert.Equal(new[] { LocalizationResources.LicenseInfo0 }, lsBoxes);
            }
        }

        #endregion

        #region Modes

        /// <summary>J13: Escape after a width typed in create mode restarts the rectangle from the origin, and the next click closes it.</summary>
        [Fact]
        public void EscapeAfterAWidthTypedRestartsThePlateThatTheNextClickCloses()
        {
            using (MainForm form = Window())
            {
                DesignViewport v = CreateModeIn(form);
                Mouse(v, "MouseMove", ScreenOf(v, new Point3D(60, 40, 0)));
                v.Refresh();
                TextBox width = Box(form, "textBoxCreationWidth");
                width.Focus();
                width.SelectAll();
                Type(width, "120");
                Key(width, Keys.Escape);
                Point p = ScreenOf(v, new Point3D(80, 50, 0));
                Mouse(v, "MouseMove", p);
                // The click at (80, 50) closes a rectangle from the origin, so (80, 50) is one of
                // its corners.
                Mouse(v, "MouseDown", p);

                Assert.Equal(ModeType.Pull, UserMode.EDesignMode);
                Assert.Contains(Corners(ProcSurfaceObjectList.ProcSurfObj.Single().ObjectName), c => c.DistanceTo(new Point3D(80, 50, 0)) < 1e-6);
            }
        }

        /// <summary>
        /// J13: 200 Tab 100 Enter make a 200 x 100 plate typed right after Create (the mouse not moved over the view), after a move
        /// along the X axis (a rubber band 0 high, its height measure not drawn), after a move and Escape or after 80 typed and Escape.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void SizeTypedAfterCreateMakesThePlateOfThatSize(int iBefore)
        {
            using (MainForm form = Window())
            {
                DesignViewport v = CreateModeIn(form);
                if (iBefore == 1 || iBefore == 2)
                {
                    // Case 1 moves along X (y 0), which gives a rubber band of no height. Case 2
                    // moves off the axis.
                    Mouse(v, "MouseMove", ScreenOf(v, new Point3D(60, iBefore == 1 ? 0 : 40, 0)));
                }
                if (iBefore == 3)
                {
                    Type(Focused(form), "80");
                }
                if (iBefore >= 2)
                {
                    Key(Focused(form), Keys.Escape);
                }
                Type(Focused(form), "200");
                Key(Focused(form), Keys.Tab);
                Type(Focused(form), "100");
                Key(Focused(form), Keys.Enter);

                Assert.Equal(ModeType.Pull, UserMode.EDesignMode);
                Assert.Contains(Corners(ProcSurfaceObjectList.ProcSurfObj.Single().ObjectName), c => c.DistanceTo(new Point3D(200, 100, 0)) < 1e-6);
            }
        }

        /// <summary>J16: the width typed in the Profile group of the toolbar becomes the width of the section.</summary>
        [Fact]
        public void WidthTypedInProfileModeIsTheWidthOfTheSection()
        {
            using (MainForm form = Window())
            {
                form.ucfDesign.ResetViewport();
                Button(form, "Profile").PerformClick();
                Assert.True(Button(form, "Exit profile").Available);
                Type(form, "Width", "150");

                // The 150 typed becomes the width of the section.
                Assert.Equal(150, UserMode.ProfilModeSet.Width);
                Assert.Equal(ModeType.Profil, UserMode.EDesignMode);
            }
        }

        /// <summary>J16: a section of two segments clicked in profile mode becomes two straights of the width typed after it (the
        /// mouse's preview segment left out) joined by a fold set back before the corner clicked (the outside dimension), then pull mode; its pattern 1 (drawn again for the
        /// length typed) gives four sides whose faces have plane contours of 4 distinct corners or more, drawn as they are.</summary>
        [Fact]
        public void SectionDrawnInProfileModeIsExtrudedToTheWidthTyped()
        {
            using (MainForm form = Window())
            {
                DesignViewport v = Viewport(form);
                form.ucfDesign.ResetViewport();
                Button(form, "Profile").PerformClick();
                foreach (Point3D p in new[] { new Point3D(0, 0, 0), new Point3D(0, 0, 50), new Point3D(0, 60, 50) })
                {
                    Point pScreen = ScreenOf(v, p);
                    Mouse(v, "MouseMove", pScreen);
                    Mouse(v, "MouseDown", pScreen);
                }
                // The mouse moved after the last click draws the preview segment, which must not
                // be counted in the section.
                Mouse(v, "MouseMove", ScreenOf(v, new Point3D(0, 60, 70)));
                Type(form, "Width", "150");
                // The right click ends the section, and the width is typed just before it.
                Mouse(v, "MouseDown", ScreenOf(v, new Point3D(0, 60, 70)), MouseButtons.Right);
                Type(form, "Pattern", "1");
                Type(form, "Length", "300");
                // Pattern 1 at length 300 gives 12 objects. Pattern 0 below brings back the single
                // section.
                Assert.Equal(12, ProcSurfaceObjectList.ProcSurfObj.Count);
                foreach (ProcSurfaceObject o in ProcSurfaceObjectList.ProcSurfObj.Where(o => !o.FoldingObject))
                {
                    List<Point3D> lCorners = Corners(o.ObjectName);
                    // At least 4 of the corners lie more than 1e-3 from every corner after them.
                    Assert.True(lCorners.Where((p, i) => lCorners.Skip(i + 1).All(q => q.DistanceTo(p) > 1e-3)).Count() >= 4);
                    // Every corner lies in the plane through OrigEdgeP1 normal to DepthDirection.
                    Assert.All(lCorners, p => Assert.Equal(0, Vector3D.Dot(p - o.OrigEdgeP1, o.DepthDirection), 6));
                    Entity face = v.Blocks[o.ObjectName].Entities[0];
                    face.UpdateBoundingBox(null);
                    // The drawn face must span the same X range as its corners.
                    Assert.Equal(lCorners.Max(p => p.X) - lCorners.Min(p => p.X), face.BoxMax.X - face.BoxMin.X, 6);
                }
                Type(form, "Pattern", "0");
                Button(form, "Exit profile").PerformClick();

                List<ProcSurfaceObject> lObjects = ProcSurfaceObjectList.ProcSurfObj;
                List<ProcSurfaceObject> lSegments = lObjects.Where(o => !o.FoldingObject).ToList();
                Assert.Equal(2, lSegments.Count);
                Assert.All(lObjects, o => Assert.Equal(150, o.OrigEdgeP1.DistanceTo(o.OrigEdgeP2), 6));
                ProcSurfaceObject fold = lSegments[1].GetParent();
                Assert.True(fold.FoldingObject);
                // The fold starts at the clicked corner's height less the inner radius and the
                // thickness. With R 2 and T 2 that is z = 50 - 2 - 2 = 46.
                Assert.Contains(new[] { fold.OrigEdgeP1, fold.OrigEdgeP2 }, p => p.DistanceTo(new Point3D(0, 0, 50 - SettingsManager._settings.dInteriorRadius - SettingsManager._settings.Ep)) < 1e-6);
                // The fold's depth direction is the same at its start and its end.
                Assert.Equal(0, fold.DepthDirection.DistanceTo(fold.GetEndDepthDirection()), 6);
                Assert.Equal(ModeType.Pull, UserMode.EDesignMode);
            }
        }

        /// <summary>J16, J18: a section drawn in profile mode leaves the mode on Exit profile: its fold split in the Edit group then is saved split.</summary>
        [Fact]
        public void SectionSplitAfterExitProfileIsSavedSplit()
        {
            using (MainForm form = Window())
            {
                SectionIn(form, new Point3D(0, 0, 0), new Point3D(0, 0, 50), new Point3D(0, 60, 50));
                form.ucfDesign.EditModeButton();
                // Index 0 is the only fold in the list.
                form.tabPageDesign.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripComboBox>().Single(c => c.ToolTipText == "Fold").SelectedIndex = 0;
                // Split into parts of radius 1, 3 parts in all.
                Type(form, "Split (radius;parts)", "1;3");
                WaitFor(() => !Viewport(form).IsBusy);
                int iObjects = ProcSurfaceObjectList.getNbProcSurfObj();
                string sLuf = Path.Combine(Path.GetTempPath(), "ProfileSplit.luf");
                // SaveFile is private. Calling it by reflection saves to sLuf with no file dialog.
                typeof(UCFDesign).GetMethod("SaveFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form.ucfDesign, new object[] { sLuf });
                ProcSurfaceObjectList.DeSerializeFromXMLFile(sLuf);

                // The section is 2 straights and 1 fold, which is 3 objects. The split makes 4
                // folds with 3 straights between them, 7 in all, in place of the fold: 2 + 7 = 9.
                Assert.Equal(9, iObjects);
                Assert.Equal(iObjects, ProcSurfaceObjectList.getNbProcSurfObj());
            }
        }

        /// <summary>
        /// J16: a Z section drawn in profile mode (right, up or down, right) is folded one way then the other in its folding file
        /// (.pli) at the angles typed, as the same Z pulled; once ended (right click) each segment hovered shows its length as drawn from click to click
        /// (the outside dimension, as a pulled length) and 90°, whichever way its folds turn; 45° typed on the segment iAngle changes
        /// the fold before it alone (the first segment's: the fold after it), then 70 typed on the first or the last segment makes
        /// it 70 with the others kept (the flat 10 longer), each segment drawn up to its fold.
        /// </summary>
        [Theory]
        [InlineData(50, "-90", "45", 0, 2)]
        [InlineData(-50, "90", "-45", 2, 2)]
        [InlineData(50, "-45", "90", 0, 0)]
        [InlineData(-50, "45", "-90", 2, 1)]
        public void ZSectionDrawnInProfileModeIsFoldedBothWays(double dRise, string sFirst, string sSecond, int iTyped, int iAngle)
        {
            using (MainForm form = Window())
            {
                SectionEndedIn(form, new Point3D(0, 0, 0), new Point3D(0, 60, 0), new Point3D(0, 60, dRise), new Point3D(0, 120, dRise));
                // The lengths 60, 50 and 60 are those clicked: 0→60 along Y, then the rise of 50,
                // then 60→120.
                Assert.Equal(new[] { "60.00 90°", "50.00 90°", "60.00 90°" }, Hovered(form));
                TextBox angle = Box(form, "textBoxExtrusionAngle");
                Hovered(form, iAngle);
                angle.SelectAll();
                Type(angle, "45");
                Key(angle, Keys.Enter);
                TextBox box0 = Box(form, "textBoxEdit0");
                double dFlat = FlatLength();
                Hovered(form, iTyped);
                box0.SelectAll();
                Type(box0, "70");
                Key(box0, Keys.Enter);
                Hovered(form, 1);
                // The segment typed as 70 was 60, so the flat grows by 10.
                Assert.Equal(dFlat + 10, FlatLength(), 6);
                string[] asAngles = iAngle < 2 ? new[] { "45°", "45°", "90°" } : new[] { "90°", "90°", "45°" };
                Assert.Equal(new[] { iTyped == 0 ? "70.00" : "60.00", "50.00", iTyped == 2 ? "70.00" : "60.00" }.Zip(asAngles, (s, a) => s + " " + a), Hovered(form));
                Assert.All(ProcSurfaceObjectList.ProcSurfObj.Where(o => o.FoldingObject), f => Assert.InRange(Corners(f.ParentBlockName).Min(p => p.DistanceTo(f.OrigEdgeP1)), 0, T + 1e-6)); // each segment drawn up to its fold
                Button(form, "Exit profile").PerformClick();
                string sPli = Path.Combine(Path.GetTempPath(), "ProfileZ.pli");
                form.ucfUnfold.CreateFoldingFile(sPli);

                // The first word of each .pli line is a fold's signed angle. Its sign flips with
                // the way the Z rises, and the 45 sits at the fold that was changed.
                Assert.Equal(new[] { sFirst, sSecond }, File.ReadAllLines(sPli).Select(s => s.Split(' ')[0]));
            }
        }

        /// <summary>J19: the flange picked in delete mode is removed from the part and the view; status and Delete button follow.</summary>
        [Fact]
        public void ObjectPickedInDeleteModeIsDeletedWithItsChildren()
        {
            using (MainForm form = Window())
            {
                BentPart part = PartIn(form);
                List<string> lStatus = Status(form);
                DesignViewport v = Viewport(form);
                form.ucfDesign.DeleteModeButton();
                // This point lies on the flange, which stands at y = 100 + R + T.
                Point p = ScreenOf(v, new Point3D(100, 100 + R + T, 30));
                Mouse(v, "MouseMove", p);
                Mouse(v, "MouseDown", p);

                // The plate and the fold stay, and the flange is gone from the list.
                Assert.Equal(new[] { part.Plate, part.Fold }, ProcSurfaceObjectList.ProcSurfObj.Select(o => o.ObjectName));
                Assert.Equal(new[] { part.Plate, part.Fold }, References(form).Select(r => r.BlockName).OrderBy(s => s));
                Assert.Equal("UserInfoDeleteMode0", lStatus.Last());
                Assert.True(Button(form, "Delete").Checked);
            }
        }

        /// <summary>J19, J28: with a drag toggle of the view's toolbar down, a left drag on the flange in delete mode moves the view and deletes nothing.</summary>
        [Theory]
        [InlineData("RotateToolBarButton")]
        [InlineData("PanToolBarButton")]
        [InlineData("ZoomToolBarButton")]
        public void DragWithAViewToggleDownInDeleteModeDeletesNothing(string sToggle)
        {
            using (MainForm form = Window())
            {
                BentPart part = PartIn(form);
                DesignViewport v = Viewport(form);
                form.ucfDesign.DeleteModeButton();
                devDept.Eyeshot.ToolBarButton toggle = v.ActiveViewport.ToolBar.Buttons.Single(b => b.GetType().Name == sToggle);
                // Press is not public. Called by reflection, it puts the toggle down as a click on
                // the view's toolbar would.
                typeof(devDept.Eyeshot.ToolBarButton).GetMethod("Press", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(toggle, new object[] { v });
                Point p = ScreenOf(v, new Point3D(100, 100 + R + T, 30));
                // This is the corner's screen position before the drag. If it moves by more than a
                // pixel, the view was dragged.
                Point3D pCorner = v.WorldToScreen(new Point3D(200, 0, 0));
                Mouse(v, "MouseMove", p);
                Mouse(v, "MouseDown", p);
                Mouse(v, "MouseMove", p + new Size(40, 20));
                Mouse(v, "MouseUp", p + new Size(40, 20));

                Assert.True(pCorner.DistanceTo(v.WorldToScreen(new Point3D(200, 0, 0))) > 1);
                Assert.Equal(new[] { part.Plate, part.Fold, part.Flange }, ProcSurfaceObjectList.ProcSurfObj.Select(o => o.ObjectName));
            }
        }

        /// <summary>J17: a corner of the plate dragged in edit mode (magnet off) lands on the grid point under the mouse.</summary>
        [Fact]
        public void CornerOfThePlateMovedInEditModeChangesItsContour()
        {
            using (MainForm form = Window())
            {
                form.tabControlMain.SelectedTab = form.tabPageDesign;
                BentPart part = PartIn(form);
                DesignViewport v = Viewport(form);
                form.ucfDesign.EditModeButton();
                // Geometry editing is on, so corners can be picked.
                form.ucfDesign.EditGeometry(true);
                // With the magnet off, the drag lands on grid points only.
                form.ucfDesign.MagneticModeChecked(false);
                Point pPlate = ScreenOf(v, new Point3D(30, 30, 0));
                Mouse(v, "MouseMove", pPlate);
                Mouse(v, "MouseDown", pPlate);
                Point pCorner = ScreenOf(v, new Point3D(0, 0, 0));
                Mouse(v, "MouseMove", pCorner);
                Mouse(v, "MouseDown", pCorner);
                Point pTarget = ScreenOf(v, new Point3D(-21, -32, 0));
                Mouse(v, "MouseMove", pTarget);
                Mouse(v, "MouseDown", pTarget);

                // The mouse left at (-21, -32) puts the corner on the grid point (-20, -30).
                Assert.Contains(Corners(part.Plate), p => p.DistanceTo(new Point3D(-20, -30, 0)) < 1e-6);
                Assert.DoesNotContain(Corners(part.Plate), p => p.DistanceTo(new Point3D(0, 0, 0)) < 1e-6);

                // the other corner placed by the values typed in its boxes (10 across, 20 along from its reference corner)
                Mouse(v, "MouseMove", ScreenOf(v, new Point3D(200, 0, 0)));
                Mouse(v, "MouseDown", ScreenOf(v, new Point3D(200, 0, 0)));
                Mouse(v, "MouseMove", ScreenOf(v, new Point3D(185, 12, 0)));
                TextBox box0 = Box(form, "textBoxEdit0");
                WaitFor(() => box0.Visible && Box(form, "textBoxEdit1").Visible);
                box0.Focus();
                box0.SelectAll();
                Type(box0, "10");
                Key(box0, Keys.Tab);
                Type(Focused(form), "20");
                Key(Focused(form), Keys.Enter);
                // The corner is placed from (200, 0): 10 across gives x = 200 - 10 = 190, and 20
                // along gives y = 0 + 20 = 20.
                Assert.Contains(Corners(part.Plate), p => p.DistanceTo(new Point3D(190, 20, 0)) < 1e-6);

                // Insert, typed in the box shown for the edge hovered (the plate clicked nearer its other corners), adds a point on that edge
                form.ucfDesign.EditModeButton(true);
                Button(form, "Edit geometry").PerformClick();
                int iPoints = Corners(part.Plate).Count;
                Mouse(v, "MouseMove", ScreenOf(v, new Point3D(150, 80, 0)));
                Mouse(v, "MouseDown", ScreenOf(v, new Point3D(150, 80, 0)));
                Mouse(v, "MouseMove", ScreenOf(v, new Point3D(100, 99, 0)));
                WaitFor(() => box0.Visible);
                Key(Focused(form), Keys.Insert);
                // The new point splits one edge into two. It is the end of one edge and the start
                // of the next, so the flattened list grows by 2.
                Assert.Equal(iPoints + 2, Corners(part.Plate).Count);
                Assert.Contains(Corners(part.Plate), p => p.DistanceTo(new Point3D(100, 100, 0)) < 1e-6);

                // Delete with no point selected (the Insert leaves none) keeps the part; the new point clicked is selected as a corner is, and Delete removes it
                Key(Focused(form), Keys.Delete);
                Assert.Equal(iPoints + 2, Corners(part.Plate).Count);
                Mouse(v, "MouseMove", ScreenOf(v, new Point3D(100, 100, 0)));
                Mouse(v, "MouseDown", ScreenOf(v, new Point3D(100, 100, 0)));
                Key(Focused(form), Keys.Delete);
                // Deleting the point joins the two edges again, which gives back the count from
                // before the Insert.
                Assert.Equal(iPoints, Corners(part.Plate).Count);

                // after the Insert (no value typed), a corner clicked still follows the mouse
                Mouse(v, "MouseMove", ScreenOf(v, new Point3D(-20, -30, 0)));
                Mouse(v, "MouseDown", ScreenOf(v, new Point3D(-20, -30, 0)));
                Mouse(v, "MouseMove", ScreenOf(v, new Point3D(-9.5, -19.5, 0)));
                Mouse(v, "MouseDown", ScreenOf(v, new Point3D(-9.5, -19.5, 0)));
                // The mouse left at (-9.5, -19.5) puts the corner on the grid point (-10, -20).
                Assert.Contains(Corners(part.Plate), p => p.DistanceTo(new Point3D(-10, -20, 0)) < 1e-6);

                // the save ends the mode (pull mode again): its geometry check is cleared with it
                typeof(UCFDesign).GetMethod("SaveFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form.ucfDesign, new object[] { Path.Combine(Path.GetTempPath(), "EditSaved.luf") });
                Assert.Equal(ModeType.Pull, UserMode.EDesignMode);
                Assert.False(Button(form, "Edit geometry").Checked);
            }
        }

        /// <summary>J18: the edit mode opened on a 12 thick part, whose 50 flange is shorter than the minimal flange of that thickness, warns of its fold.</summary>
        [Fact]
        public void FoldNextToAFlangeShorterThanTheMinimalFlangeIsWarnedOfInEditMode()
        {
            try
            {
                using (MainForm form = Window())
                {
                    BentPart part = PartIn(form, 12);
                    List<string> lsBoxes = AnswerBoxes(DialogResult.OK, () => form.ucfDesign.EditModeButton());

                    Assert.Equal(new[] { LocalizationResources.WarningBordMini + " " + part.Fold }, lsBoxes);
                }
            }
            finally
            {
                // A bent part of thickness T is built again before the settings are written, so
                // the 12 thick part does not stay in the settings.
                new BentPart(T, R);
                SettingsManager.WriteSettings(SettingsManager._settings, true);
            }
        }

        /// <summary>
        /// J18: with the default options, the radius edited in the fold list the host receives (EditRadiusComputing1) is kept on the fold for its flat pattern
        /// (the part keeps its shape) and shown next time; the flat is the straights plus the bend of radius 6 on its neutral fibre, K = (0.65 + 0.5 log10 3) / 2.
        /// </summary>
        [Fact]
        public void RadiusOfAFoldEditedFromItsListIsKeptForTheFlatPattern()
        {
            InRadiusEditVariant(new SettingsOptions().UseSuggestedRadius, (form, part) =>
            {
                RadiusEditedInTheList(form, "6");

                Assert.Equal(6, BentPart.Get(part.Fold).ModifiedRadius);
                BentPart.Get(part.Fold).getEndSurfaceFolding(out Point3D pEnd, out _);
                Assert.Equal(BentPart.PLATE_LENGTH + R + T, pEnd.Y, 6); // the part keeps its shape: the bend still ends at the flange
                // Here r / t = 6 / 2 = 3, so K ≈ 0.444 and the bend is π/2 (6 + 0.889) ≈ 10.82.
                // The flat is then about 160.82, because the straights keep their 150.
                Assert.Equal(150 + Math.PI / 2 * (6 + (0.65 + 0.5 * Math.Log10(3)) / 2 * T), FlatLength(), 3);
                List<EditRadius> lShown = null;
                form.ucfDesign.EditRadiusChanged += e => lShown = e._value;
                form.ucfDesign.EditModeButton(true);
                Assert.Equal("6.00", lShown.Single().SRadiusValue);
            });
        }

        /// <summary>
        /// J18: the radius edited in the fold list the host receives (EditRadiusComputing2) reshapes the bend, larger then smaller,
        /// after an unfold (which describes the plate from its other face); the outer size stays, so the flat is the straights
        /// shortened or lengthened by the radius change plus the bend on its neutral fibre (K by DIN 6935, r / t = 3 then 0.5).
        /// </summary>
        [Fact]
        public void RadiusOfAFoldEditedFromItsListReshapesTheBend()
        {
            InRadiusEditVariant(2, (form, part) =>
            {
                List<EditRadius> lFolds = null;
                form.ucfDesign.EditRadiusChanged += e => lFolds = e._value;
                form.ucfDesign.EditModeButton();
                EditRadius item = Assert.Single(lFolds);
                Assert.Equal(part.Fold, item.SRadiusName);
                Assert.Equal("2.00", item.SRadiusValue);
                FlatLength();

                item.SRadiusValue = "6";
                form.ucfDesign.ComputeEditRadiusButton(lFolds);
                WaitFor(() => !Viewport(form).IsBusy);

                // the plate ends where the fold starts
                ProcSurfaceObject fold = BentPart.Get(part.Fold);
                Assert.Equal(fold.OrigEdgeP1.Y, Corners(part.Plate).Max(p => p.Y), 6);
                AssertBentToRadius6(part);

                item.SRadiusValue = "1";
                form.ucfDesign.ComputeEditRadiusButton(lFolds);
                WaitFor(() => !Viewport(form).IsBusy);
                // The flange now starts 1 + T past the fold's start and 1 + T above the plate.
                BentPart.AssertEdgeAt(part.Flange, fold.OrigEdgeP1.Y + 1 + T, 1 + T);
                // Taking R from 2 to 1 lengthens each straight by 1. K = (0.65 + 0.5 log10 0.5) /
                // 2 ≈ 0.250, so the bend is π/2 (1 + 0.5) ≈ 2.36, and the flat is about 154.36.
                Assert.Equal(101 + 51 + Math.PI / 2 * (1 + (0.65 + 0.5 * Math.Log10(0.5)) / 2 * T), FlatLength(), 3);
            });
        }

        /// <summary>J18, J20: a hole of the plate is kept once, as its circle, by the radius edited in the fold list (EditRadiusComputing2).</summary>
        [Fact]
        public void HoleOfThePlateIsKeptOnceByARadiusEdit()
        {
            InRadiusEditVariant(2, (form, part) =>
            {
                ProcSurfaceObjectList.AddHoles(part.Plate, new List<CompositeCurve> { new CompositeCurve(new Circle(Plane.XY, new Point3D(50, 50, 0), 5)) }, false);
                RadiusEditedInTheList(form, "6");

                Assert.IsType<Circle>(Assert.Single(BentPart.Get(part.Plate).IntContour).CompositeCurve.CurveList.Single());
            });
        }

        /// <summary>
        /// J18: the split typed in the Edit group (radius 1; 3 parts) turns the fold (90°, R 2) pulled from the plate's top edge (its inner face) or its
        /// bottom edge (its outer face) into folds of radius 1 along its arc, 15 + 30 + 30 + 15°, with 3 straights between them; the flat stays the fold's
        /// (straights plus folds on their neutral fibre, K = (0.65 + 0.5 log10 0.5) / 2 for R 1): 150 + pi/2 (2 + 0.325 T), and the flange follows the last fold.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FoldSplitInTheEditGroupKeepsItsAngleAndItsFlat(bool bTopEdge)
        {
            using (MainForm form = Window())
            {
                // T and bTopEdge select whether the fold is pulled from the plate's top edge or
                // its bottom edge.
                BentPart part = PartIn(form, T, bTopEdge);
                form.ucfDesign.EditModeButton();
                form.tabPageDesign.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripComboBox>().Single(c => c.ToolTipText == "Fold").SelectedItem = part.Fold;
                Type(form, "Split (radius;parts)", "1;3");
                WaitFor(() => !Viewport(form).IsBusy);

                List<ProcSurfaceObject> lFolds = ProcSurfaceObjectList.ProcSurfObj.Where(o => o.FoldingObject).ToList();
                // The four angles add up to the fold's 90°. They are rounded to 9 digits so that
                // the sum of the arc's parts compares exactly.
                Assert.Equal(new[] { 15.0, 30, 30, 15 }, lFolds.Select(o => Math.Round(o.Angle, 9)));
                lFolds.Last().getEndSurfaceFolding(out Point3D pEnd, out _);
                string sFlange = ProcSurfaceObjectList.ProcSurfObj.Last().ObjectName; // renamed by the split
                BentPart.AssertEdgeAt(sFlange, pEnd.Y, pEnd.Z);
                // 0.325 T is 0.65 with T 2, so the flat is 150 + π/2 · 2.65 ≈ 154.16.
                Assert.Equal(150 + Math.PI / 2 * (2 + 0.325 * T), FlatLength(), 3);
            }
        }

        /// <summary>J20: the face picked (the top face, seen from above) is sent to the main window (IModeTaskObserver), which starts the hole creation; a circle with one linear copy along the edge is cut where clicked, in the plate's face.</summary>
        [Fact]
        public void HolesPlacedOnTheFacePickedThroughTheHostAreCutInThePlate()
        {
            using (MainForm form = Window())
            {
                BentPart part = PartIn(form);
                DesignViewport v = Viewport(form);
                UCFDesign d = form.ucfDesign;
                d.HoleButton(form);
                Point pFace = ScreenOf(v, new Point3D(50, 50, 0));
                Mouse(v, "MouseMove", pFace);
                Mouse(v, "MouseDown", pFace);
                Assert.Equal(ModeType.Hole, UserMode.EDesignMode);

                d.SetHoleParameter(HoleParameterType.HoleShapeType, HoleShapeType.Circle);
                d.SetHoleParameter(HoleParameterType.ShapeDiameter, 20.0);
                d.SetHoleParameter(HoleParameterType.HoleCopyType, HoleCopyType.Linear);
                d.SetHoleParameter(HoleParameterType.Copies, 2);
                d.SetHoleParameter(HoleParameterType.CopyDirection, 0.0);
                d.SetHoleParameter(HoleParameterType.CopyDistanceX, 30.0);
                Point pHole = ScreenOf(v, new Point3D(101, 52, 0));
                Mouse(v, "MouseMove", pHole);
                Mouse(v, "MouseDown", pHole);

                List<Point3D> lCentres = BentPart.Get(part.Plate).IntContour.Select(c => Centre(c.Edges.SelectMany(e => e.Points).ToList())).ToList();
                Assert.Equal(2, lCentres.Count);
                Assert.Equal(0, lCentres[0].DistanceTo(new Point3D(100, 50, 0)), 6);
                // Two copies of the 20 circle lie along X (direction 0), 30 apart. The click at
                // (101, 52) places them at (100, 50) and (130, 50).
                Assert.Equal(0, lCentres[1].DistanceTo(new Point3D(130, 50, 0)), 6);
            }
        }

        /// <summary>J20: a round hole typed with its diameter only in the host's hole value field is previewed and cut where clicked; so is the
        /// next one, of that diameter, in the hole mode started again after a Save as; each lies flat in the face picked.</summary>
        [Fact]
        public void HoleTypedWithItsDiameterOnlyIsCutAndSoIsTheNextAfterASaveAs()
        {
            using (MainForm form = Window())
            {
                BentPart part = PartIn(form);
                DesignViewport v = Viewport(form);
                foreach (double dX in new[] { 100.0, 40 })
                {
                    string sLuf = Path.Combine(Path.GetTempPath(), "DesignHoles" + dX + ".luf");
                    File.Delete(sLuf);
                    form.ucfDesign.HoleButton(form);
                    Mouse(v, "MouseMove", ScreenOf(v, new Point3D(50, 50, 0)));
                    Mouse(v, "MouseDown", ScreenOf(v, new Point3D(50, 50, 0)));
                    if (dX == 100)
                    {
                        // The diameter is typed only for the first hole. The second one, after the
                        // Save as, must reuse it.
                        Type(form, "Hole value (name=value)", "ShapeDiameter=20");
                    }
                    Mouse(v, "MouseMove", ScreenOf(v, new Point3D(dX + 1, 52, 0)));
                    Assert.Contains(v.Entities, e => e.LayerName == "hole_preview_layer");
                    Mouse(v, "MouseDown", ScreenOf(v, new Point3D(dX + 1, 52, 0)));
                    SaveAs(sLuf, () => Button(form, "Save as...").PerformClick());
                    Assert.True(File.Exists(sLuf));
                }

                List<List<Point3D>> lHoles = BentPart.Get(part.Plate).IntContour.Select(c => c.Edges.SelectMany(e => e.Points).ToList()).ToList();
                Func<IEnumerable<double>> holesX = () => BentPart.Get(part.Plate).IntContour.Select(c => Math.Round(Centre(c.Edges.SelectMany(e => e.Points).ToList()).X, 6));
                Assert.Equal(new[] { 100.0, 40 }, holesX());
                Assert.All(lHoles, l => Assert.Equal(20, l.Max(p => p.X) - l.Min(p => p.X), 6));
                // A hole lying in the plate's face spans no height.
                Assert.All(lHoles, l => Assert.Equal(0, l.Max(p => p.Z) - l.Min(p => p.Z), 6));

                // Undo takes the second hole off, then the first; Redo puts the first back (before, a step with no hole stood between them)
                form.ucfDesign.UndoButton();
                Assert.Equal(new[] { 100.0 }, holesX());
                form.ucfDesign.UndoButton();
                Assert.Empty(holesX());
                form.ucfDesign.RedoButton();
                Assert.Equal(new[] { 100.0 }, holesX());
            }
        }

        /// <summary>J21, J22, J23: the corner clicked in the smooth corner, chamfer and grugeage modes is cut with the values reset by ResetUserSettings.</summary>
        [Theory]
        [InlineData("Smooth corner", new double[] { 4, 0, 0, 4 })]
        [InlineData("Chamfer", new double[] { 10, 0, 0, 10 })]
        [InlineData("Grugeage", new double[] { 10, 0, 10, 10, 0, 10 })]
        public void CornerOfThePlateClickedInACornerModeIsCut(string sButton, double[] adNewPoints)
        {
            using (MainForm form = Window())
            {
                BentPart part = PartIn(form);
                DesignViewport v = Viewport(form);
                // The reset gives the values the inline data expect: a radius of 4, a chamfer of
                // 10 and a grugeage of 10 by 10.
                form.ucfDesign.ResetUserSettings();
                Button(form, sButton).PerformClick();
                // A click at (3, 2) picks the plate's corner at the origin.
                Point pCorner = ScreenOf(v, new Point3D(3, 2, 0));
                Mouse(v, "MouseMove", pCorner);
                Mouse(v, "MouseDown", pCorner);

                List<Point3D> lCorners = Corners(part.Plate);
                Assert.DoesNotContain(lCorners, p => p.DistanceTo(Point3D.Origin) < 1e-6);
                for (int i = 0; i < adNewPoints.Length; i += 2)
                {
                    Point3D pNew = new Point3D(adNewPoints[i], adNewPoints[i + 1], 0);
                    Assert.Contains(lCorners, p => p.DistanceTo(pNew) < 1e-6);
                }
                Assert.True(Button(form, sButton).Checked);
            }
        }

        /// <summary>J23: a grugeage longer than the edges of the corner under the mouse is shown as impossible there in the status bar; Reset values clears it.</summary>
        [Fact]
        public void GrugeageLongerThanTheEdgesOfTheCornerIsShownAsImpossible()
        {
            using (MainForm form = Window())
            {
                PartIn(form);
                DesignViewport v = Viewport(form);
                Type(form, "Grid step", "1000");
                // 500 is longer than either edge at the origin corner.
                Common.RegistryManager.RegistryMgr.SaveParameter("GrugeageDim0", "500", false);
                Button(form, "Grugeage").PerformClick();
                Mouse(v, "MouseMove", ScreenOf(v, new Point3D(3, 2, 0)));

                Assert.Equal(LocalizationResources.GetString("ParametersNotCompatible"), form.toolStripStatusLabelPosition.Text);
                Button(form, "Reset values").PerformClick();
                Assert.Equal("", form.toolStripStatusLabelPosition.Text);
                // The reset keeps the 500 out of later tests.
                form.ucfDesign.ResetUserSettings();
            }
        }

        /// <summary>J23: a grugeage as long as the edge of the corner clicked takes the whole edge: its far end goes with it, no spike of no width is left.</summary>
        [Fact]
        public void GrugeageOverAWholeEdgeLeavesNoSpike()
        {
            using (MainForm form = Window())
            {
                BentPart part = PartIn(form);
                DesignViewport v = Viewport(form);
                // 200 is the whole edge along X, and 30 is the depth.
                Common.RegistryManager.RegistryMgr.SaveParameter("GrugeageDim0", "200", false);
                Common.RegistryManager.RegistryMgr.SaveParameter("GrugeageDim1", "30", false);
                Button(form, "Grugeage").PerformClick();
                Point pCorner = ScreenOf(v, new Point3D(3, 2, 0));
                Mouse(v, "MouseMove", pCorner);
                Mouse(v, "MouseDown", pCorner);
                form.ucfDesign.ResetUserSettings();

                List<Point3D> lCorners = Corners(part.Plate);
                Assert.Contains(lCorners, p => p.DistanceTo(new Point3D(200, 30, 0)) < 1e-6);
                // No corner is left below y 30, so the far end went with the cut.
                Assert.DoesNotContain(lCorners, p => p.Y < 30 - 1e-6);
            }
        }

        /// <summary>J21, J22: a value too large for the corner clicked is cut down to its edge, shown in its box, and the cut (and the chamfer's preview line) start at the corner.</summary>
        [Theory]
        [InlineData("Smooth corner", "textBoxSmoothCornerRadius", null, 100)]
        [InlineData("Chamfer", "textBoxChamfer1", "chamfer_layer", 150)]
        public void ValueTooLargeForTheCornerIsCutDownToItsEdge(string sButton, string sBox, string sPreview, double dCut)
        {
            using (MainForm form = Window())
            {
                BentPart part = PartIn(form);
                DesignViewport v = Viewport(form);
                Button(form, sButton).PerformClick();
                // Only the mode of the case's button exists, hence the null checks. 150 is longer
                // than the corner's edge along Y, which is 100.
                v.SmoothCornerMode?.SetSmoothCornerRadius(150);
                v.ChamferMode?.SetChamfer0(150);
                v.ChamferMode?.SetChamfer1(150);
                Point pCorner = ScreenOf(v, new Point3D(3, 2, 0));
                Mouse(v, "MouseMove", pCorner);
                List<Point3D> lPreview = v.Entities.Where(e => e.LayerName == sPreview).OfType<ICurve>().SelectMany(c => new[] { c.StartPoint, c.EndPoint }).ToList();
                Mouse(v, "MouseDown", pCorner);

                // The box shows the value cut down to 100, as the last word of its text.
                Assert.Equal("100.00", typeof(UCFDesign).GetField(sBox, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form.ucfDesign).ToString().Split(' ').Last());
                // The chamfer keeps 150 on the 200 edge along X and is cut to 100 on the edge
                // along Y.
                Assert.True(sPreview == null || new[] { new Point3D(dCut, 0, 0), new Point3D(0, 100, 0) }.All(q => lPreview.Any(p => p.DistanceTo(q) < 1e-6)));
                Assert.Contains(Corners(part.Plate), p => p.DistanceTo(new Point3D(dCut, 0, 0)) < 1e-6);
                Assert.DoesNotContain(Corners(part.Plate), p => p.DistanceTo(Point3D.Origin) < 1e-6);
            }
        }

        /// <summary>J22: chamfer sizes that fit the corner's edges only the other way round are swapped, not cut down to the whole edges.</summary>
        [Fact]
        public void ChamferThatFitsTheCornerTheOtherWayRoundIsSwapped()
        {
            using (MainForm form = Window())
            {
                BentPart part = PartIn(form);
                DesignViewport v = Viewport(form);
                Button(form, "Chamfer").PerformClick();
                // 150 does not fit on the edge along Y but fits on the edge along X, so the sizes
                // are swapped there.
                v.ChamferMode.SetChamfer0(50);
                v.ChamferMode.SetChamfer1(150);
                Point pCorner = ScreenOf(v, new Point3D(3, 2, 0));
                Mouse(v, "MouseMove", pCorner);
                Mouse(v, "MouseDown", pCorner);

                List<Point3D> lCorners = Corners(part.Plate);
                Assert.Contains(lCorners, p => p.DistanceTo(new Point3D(150, 0, 0)) < 1e-6);
                Assert.Contains(lCorners, p => p.DistanceTo(new Point3D(0, 50, 0)) < 1e-6);
            }
        }

        /// <summary>J24: a notch of the values typed is cut in the edge near the corner clicked.</summary>
        [Fact]
        public void NotchIsCutInTheEdgeNearTheCornerClicked()
        {
            using (MainForm form = Window())
            {
                BentPart part = PartIn(form);
                DesignViewport v = Viewport(form);
                form.ucfDesign.NotchModeButton();
                // Width 40, depth 5, offset 10: the notch runs from x 10 to 50 and goes 5 deep.
                v.NotchMode.SetNotchWidth(40);
                v.NotchMode.SetNotchDepth(5);
                v.NotchMode.SetNotchOffset(10);
                Point pEdge = ScreenOf(v, new Point3D(10, 1, 0));
                Mouse(v, "MouseMove", pEdge);
                Mouse(v, "MouseDown", pEdge);

                List<Point3D> lCorners = Corners(part.Plate);
                foreach (Point3D pNew in new[] { new Point3D(10, 0, 0), new Point3D(10, 5, 0), new Point3D(50, 5, 0), new Point3D(50, 0, 0) })
                {
                    Assert.Contains(lCorners, p => p.DistanceTo(pNew) < 1e-6);
                }
                Assert.True(Button(form, "Notch").Checked);
            }
        }

        /// <summary>J24: a notch near a corner of a pulled flange is cut into the flange, not out of it below its start.</summary>
        [Fact]
        public void NotchOnAPulledFlangeIsCutIntoIt()
        {
            using (MainForm form = Window())
            {
                BentPart part = PartIn(form, T, true);
                DesignViewport v = Viewport(form);
                List<Point3D> lBefore = Corners(part.Flange);
                double dStart = lBefore.Min(p => p.Z);
                form.ucfDesign.NotchModeButton();
                v.NotchMode.SetNotchWidth(40);
                v.NotchMode.SetNotchDepth(5);
                v.NotchMode.SetNotchOffset(10);
                // The click is 1 above the flange's start, on its edge.
                Point pEdge = ScreenOf(v, new Point3D(10, lBefore[0].Y, dStart + 1));
                Mouse(v, "MouseMove", pEdge);
                Mouse(v, "MouseDown", pEdge);

                List<Point3D> lCorners = Corners(part.Flange);
                Assert.True(lCorners.Count > lBefore.Count);
                Assert.Contains(lCorners, p => p.DistanceTo(new Point3D(50, lBefore[0].Y, dStart + 5)) < 1e-6);
                // No corner lies below the flange's start, so nothing was cut out of it.
                Assert.All(lCorners, p => Assert.True(p.Z > dStart - 1e-6));
            }
        }

        /// <summary>J25: the part trimmed by a plane placed across the plate is converted again on one side of the plane, with its thickness; J26: Undo gives the part back.</summary>
        [Fact]
        public void PartTrimmedByAPlaneAcrossThePlateKeepsOneSide()
        {
            using (MainForm form = Window())
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext()); // the conversion ends on the window's thread, as in the program
                BentPart part = PartIn(form);
                DesignViewport v = Viewport(form);
                form.ucfDesign.TrimModeButton();
                Point pPlate = ScreenOf(v, new Point3D(100, 50, 0));
                Mouse(v, "MouseMove", pPlate);
                Mouse(v, "MouseDown", pPlate);
                Point pCut = ScreenOf(v, new Point3D(100, 31, 0));
                Mouse(v, "MouseMove", pCut);
                Mouse(v, "MouseDown", pCut);
                // The cut point is pressed twice at the same place.
                Mouse(v, "MouseDown", pCut);
                WaitFor(() => !v.IsBusy);

                // the trimmed faces, written to STEP and read back, are converted again into the part, still one designed here
                Assert.NotEmpty(ProcSurfaceObjectList.ProcSurfObj);
                // Only the side of the plane below y 31 is kept.
                Assert.All(ProcSurfaceObjectList.ProcSurfObj, o => Assert.True(Corners(o.ObjectName).Max(p => p.Y) < 32));
                Assert.All(ProcSurfaceObjectList.ProcSurfObj, o => Assert.Equal(T, o.SheetThickness, 6));
                Assert.All(ProcSurfaceObjectList.ProcSurfObj, o => Assert.Equal(jobProcType.eDesign, o.CreationMode));
                Assert.True(Button(form, "Trim by plane").Checked && Button(form, "Trim scene").Checked);

                // Undo gives back the part before the trim, Redo the trimmed one (before, the view's reset had restarted the history)
                form.ucfDesign.UndoButton();
                Assert.Equal(3, ProcSurfaceObjectList.ProcSurfObj.Count);
                Assert.Equal(BentPart.PLATE_LENGTH, Corners(part.Plate).Max(p => p.Y), 6);
                form.ucfDesign.RedoButton();
                Assert.All(ProcSurfaceObjectList.ProcSurfObj, o => Assert.True(Corners(o.ObjectName).Max(p => p.Y) < 32));
            }
        }

        /// <summary>J25: a plate trimmed against the far face of a plate across it (Trim by plane unchecked) is cut at that face, a thickness beyond the other's start.</summary>
        [Fact]
        public void PlateTrimmedAgainstTheFarFaceOfAnotherIsCutThere()
        {
            using (MainForm form = Window())
            {
                string sPlate = PartIn(form).Plate;
                DesignViewport v = Viewport(form);
                Point3D b0 = new Point3D(100, 0, -50), b1 = new Point3D(100, 100, -50);
                // This adds a plate across the first at x = 100, 100 high in Z, with thickness T
                // along +X. Its far face is then at x = 100 + T.
                ProcSurfaceObjectList.addProcSurfObj(ref b0, ref b1, new Vector3D(0, 0, 100), new Vector3D(T, 0, 0), 90, 1, null, false, -1, true);
                ProcSurfaceObjectList.RefreshGeometry(true);
                v.SetView(devDept.Eyeshot.viewType.Right); // the far face (x = 100 + T) is the one seen
                v.ZoomFit();
                form.ucfDesign.TrimModeButton();
                Button(form, "Trim by plane").PerformClick();
                foreach (Point3D p in new[] { new Point3D(150, 30, T), new Point3D(100 + T, 30, 30) })
                {
                    Mouse(v, "MouseMove", ScreenOf(v, p));
                    Mouse(v, "MouseDown", ScreenOf(v, p));
                }

                Assert.Equal(100 + T, Corners(sPlate).Max(p => p.X), 6);
                // Trim by plane is checked again so later tests find the mode as they expect it.
                TrimMode.SetTrimMode(true);
            }
        }

        #endregion

        #region Settings and view

        /// <summary>J27: a settings preset loaded on a folded part is refused its thickness (message) but gives its radius (status SMFolding, SettingsModified).</summary>
        [Fact]
        public void PresetLoadedOnAFoldedPartKeepsItsThicknessAndTakesItsRadius()
        {
            Settings before = SettingsManager._settings.Clone();
            // Preset slot 7 is the one SettingsButton(7) loads.
            string sPreset = Path.Combine(SettingsManager.GetPathUser(), "Settings7.xml");
            try
            {
                using (MainForm form = Window())
                {
                    PartIn(form);
                    Settings preset = SettingsManager._settings.Clone();
                    preset.Ep = 3;
                    preset.dInteriorRadius = 5;
                    Common.OpenSaveFile.SerializerXML.SerializeToXMLFile(new SettingsFile { Settings = preset }, "UnfoldSettings", sPreset);
                    List<StatusBarEventArgs> lStatus = new List<StatusBarEventArgs>();
                    form.ucfDesign.statusBar += e => lStatus.Add(new StatusBarEventArgs { MessageName = e.MessageName, Parameters = e.Parameters });
                    int iModified = 0;
                    form.ucfDesign.SettingsModified += () => iModified++;

                    List<string> lsBoxes = AnswerBoxes(DialogResult.OK, () => form.ucfDesign.SettingsButton(7));

                    Assert.Equal(new[] { LocalizationResources.QuestionSheetThickness }, lsBoxes);
                    Assert.Equal("SMFolding", lStatus.Last().MessageName);
                    // The thickness is kept at 2, and the preset's radius of 5 is taken.
                    Assert.Equal(new object[] { "2.0", "5.0" }, lStatus.Last().Parameters);
                    Assert.Equal(T, SettingsManager._settings.Ep);
                    Assert.Equal(5, SettingsManager._settings.dInteriorRadius);
                    Assert.Equal(1, iModified);
                }
            }
            finally
            {
                File.Delete(sPreset);
                // The settings from before the test are written back even if an assert failed.
                SettingsManager.WriteSettings(before);
            }
        }

        /// <summary>J27: a preset of another radius on a folded part reshapes the fold as the radius edit does (EditRadiusComputing2): flange and flat of R 6.</summary>
        [Fact]
        public void PresetOfAnotherRadiusReshapesTheFoldAsARadiusEdit()
        {
            Settings before = SettingsManager._settings.Clone();
            string sPreset = Path.Combine(SettingsManager.GetPathUser(), "Settings7.xml");
            try
            {
                InRadiusEditVariant(2, (form, part) =>
                {
                    Settings preset = SettingsManager._settings.Clone();
                    preset.dInteriorRadius = 6;
                    Common.OpenSaveFile.SerializerXML.SerializeToXMLFile(new SettingsFile { Settings = preset }, "UnfoldSettings", sPreset);
                    form.ucfDesign.SettingsButton(7);
                    WaitFor(() => !Viewport(form).IsBusy);
                    AssertBentToRadius6(part);
                });
            }
            finally
            {
                File.Delete(sPreset);
                SettingsManager.WriteSettings(before);
            }
        }

        /// <summary>J27: a preset taken on an empty design stays the current settings when a dimension type is then picked.</summary>
        [Fact]
        public void PresetTakenOnAnEmptyDesignStaysThroughTheNextAction()
        {
            Settings before = SettingsManager._settings.Clone();
            string sPreset = Path.Combine(SettingsManager.GetPathUser(), "Settings7.xml");
            try
            {
                using (MainForm form = Window())
                {
                    form.ucfDesign.ResetViewport();
                    Settings preset = before.Clone();
                    preset.Ep = 1.5;
                    preset.dInteriorRadius = 1;
                    Common.OpenSaveFile.SerializerXML.SerializeToXMLFile(new SettingsFile { Settings = preset }, "UnfoldSettings", sPreset);
                    form.ucfDesign.SettingsButton(7);
                    form.ucfDesign.SetCotation(QuickMeasureType.QMTAngleInt);

                    Assert.Equal(1.5, SettingsManager._settings.Ep);
                    Assert.Equal(1, SettingsManager._settings.dInteriorRadius);
                }
            }
            finally
            {
                File.Delete(sPreset);
                SettingsManager.WriteSettings(before);
            }
        }

        /// <summary>J28: Rotate left turns the view a quarter about its axis; Display mode cycles three modes and the next start keeps the last one.</summary>
        [Fact]
        public void ViewTurnsAQuarterAboutItsAxisAndDisplayModesCycleAndAreKept()
        {
            using (MainForm form = Window())
            {
                PartIn(form);
                DesignViewport v = Viewport(form);
                Point3D pCorner = new Point3D(200, 0, 0);
                Point3D pTarget = v.ActiveViewport.Camera.Target;
                Vector3D vBefore = v.WorldToScreen(pCorner) - v.WorldToScreen(pTarget);
                Button(form, "Rotate left").PerformClick();
                Vector3D vAfter = v.WorldToScreen(pCorner) - v.WorldToScreen(pTarget);
                double dBefore = Math.Sqrt(vBefore.X * vBefore.X + vBefore.Y * vBefore.Y);
                double dAfter = Math.Sqrt(vAfter.X * vAfter.X + vAfter.Y * vAfter.Y);
                // A cosine of 0 between the corner's screen vectors before and after means a
                // quarter turn.
                Assert.Equal(0, (vBefore.X * vAfter.X + vBefore.Y * vAfter.Y) / (dBefore * dAfter), 6);
                // The same length on screen means the turn moved nothing else.
                Assert.Equal(dBefore, dAfter, 3);

                List<devDept.Eyeshot.displayType> lModes = new List<devDept.Eyeshot.displayType>();
                for (int i = 0; i < 3; i++)
                {
                    Button(form, "Display mode").PerformClick();
                    lModes.Add(v.ActiveViewport.DisplayMode);
                }
                Assert.Equal(3, lModes.Distinct().Count());
                // The fourth press leaves the mode that the next window must start with.
                Button(form, "Display mode").PerformClick();
                using (MainForm next = Window())
                {
                    Assert.Equal(v.ActiveViewport.DisplayMode, Viewport(next).ActiveViewport.DisplayMode);
                }
            }
        }

        #endregion

        #region Export

        /// <summary>J30: Print runs the hidden-line work unit and shows the preview; the page it prints holds the view and the title.</summary>
        [Fact]
        public void PrintedPageShowsTheViewUnderItsTitle()
        {
            using (MainForm form = Window())
            {
                PartIn(form);
                List<string> lsBoxes = AnswerBoxes(DialogResult.Cancel, () =>
                {
                    Button(form, "Print").PerformClick();
                    WaitFor(() => !Viewport(form).IsBusy);
                });
                Assert.Equal(new[] { nameof(PrintPreviewDialog) }, lsBoxes);

                // the page the print preview asks for: the view's picture in its frame, the title under it
                using (Bitmap page = new Bitmap(850, 1100))
                {
                    using (Graphics g = Graphics.FromImage(page))
                    {
                        g.Clear(Color.White);
                        g.TranslateTransform(50, 50);
                        PrintLayout.printDocument1_PrintPage(null, new System.Drawing.Printing.PrintPageEventArgs(g, new Rectangle(50, 50, 750, 1000), new Rectangle(0, 0, 850, 1100), null));
                    }
                    // A pixel darker than 0.3 counts as ink. x 60..789 lies inside the frame, y
                    // 100..949 is the view and 1010..1089 is the title.
                    Func<int, int, bool> fInk = (y0, y1) => Enumerable.Range(60, 730).Any(x => Enumerable.Range(y0, y1 - y0).Any(y => page.GetPixel(x, y).GetBrightness() < 0.3));
                    Assert.True(fInk(100, 950));
                    Assert.True(fInk(1010, 1090));
                }
            }
        }

        /// <summary>J29: the part exported by Export... as .igs, .stp and .stl (the dialog's first type left as it is) is read back with its size.</summary>
        [Theory]
        [InlineData(".igs")]
        [InlineData(".stp")]
        [InlineData(".stl")]
        public void PartIsExportedAs3DAndReadBack(string sExtension)
        {
            using (MainForm form = Window())
            {
                PartIn(form);
                string sFile = Path.Combine(Path.GetTempPath(), "DesignExport" + sExtension);
                File.Delete(sFile);

                SaveAs(sFile, () => Button(form, "Export...").PerformClick());
                WaitFor(() => !Viewport(form).IsBusy);

                // The reader matches the extension. ReadFileAsync is the shared base, so one
                // AddToScene serves all three.
                ReadFileAsync reader = sExtension == ".igs" ? new ReadIGES(sFile, false) : sExtension == ".stp" ? (ReadFileAsync)new ReadSTEP(sFile) : new ReadSTL(sFile);
                reader.DoWork();
                devDept.Eyeshot.Model model = new devDept.Eyeshot.Model();
                reader.AddToScene(model);
                model.Entities.UpdateBoundingBox();
                AssertBox(model.Entities.BoxMin, model.Entities.BoxMax);
            }
        }

        /// <summary>J29: the bend of the fold pulled from either edge, exported by Export... as .stl, faces out of the sheet: away from its axis on the outer face (R + T), towards it on the inner one (R); the fold is closed at its ends, and so is a 45° one's tilted flange, and the plate at its hole, which no facet covers.</summary>
        [Theory]
        [InlineData(false, 90)]
        [InlineData(true, 90)]
        [InlineData(false, 45)]
        public void FacetsOfTheBendExportedAsStlFaceOutOfTheSheet(bool bTopEdge, double dAngle)
        {
            using (MainForm form = Window())
            {
                BentPart part = PartIn(form, T, bTopEdge);
                ProcSurfaceObject fold = BentPart.Get(part.Fold);
                ProcSurfaceObjectList.AddHoles(part.Plate, new List<CompositeCurve> { new CompositeCurve(new Circle(Plane.XY, new Point3D(50, 50, 0), 5)) }, false);
                if (dAngle != 90)
                {
                    // closed to 45° as in PartModelTests: the tilted flange's faces lost a triangle or had slivers (corners 1e-15 apart)
                    fold.Angle = dAngle;
                    fold.Direction = new Vector3D(0, 50, 50);
                    ProcSurfaceObjectList.UpdateProcSurfObjAndFamily(ProcSurfaceObjectList.getProcSurfObjIndex(fold.ObjectName));
                    ProcSurfaceObjectList.RefreshAndDrawObjects(false);
                }
                string sFile = Path.Combine(Path.GetTempPath(), "DesignNormals.stl");
                File.Delete(sFile);
                SaveAs(sFile, () => Button(form, "Export...").PerformClick());
                WaitFor(() => !Viewport(form).IsBusy);

                // In the ASCII STL, a "facet normal nx ny nz" line drops two words and a "vertex x
                // y z" line drops one. Each facet then gives four rows: its normal followed by its
                // three vertices. The loop below steps by 4 on that layout.
                List<double[]> lValues = File.ReadAllLines(sFile).Where(s => s.Contains("normal") || s.Contains("vertex"))
                    .Select(s => s.Trim().Split(' ').Skip(s.Contains("normal") ? 2 : 1).Select(double.Parse).ToArray()).ToList();
                int iBend = 0;
                List<string> lEdges = new List<string>();
                for (int i = 0; i < lValues.Count; i += 4)
                {
                    // Each coordinate is rounded to 4 decimals and then has 0.0 added, which turns
                    // -0 into +0. A vertex shared by two facets therefore gives the same text in
                    // both, even when one of them was written as -0.0000.
                    string[] sVertices = lValues.Skip(i + 1).Take(3).Select(v => string.Join(" ", v.Select(x => Math.Round(x, 4) + 0.0))).ToArray();
                    // Each edge is keyed by its two vertex texts in ordinal order. Two facets that
                    // walk a shared edge in opposite directions then give the same key, and the
                    // closure check below counts that key twice.
                    lEdges.AddRange(Enumerable.Range(0, 3).Select(k => string.Join("|", new[] { sVertices[k], sVertices[(k + 1) % 3] }.OrderBy(s => s, StringComparer.Ordinal))));
                    // no facet of the plate's faces covers the hole's centre (they covered the hole)
                    double[] dSides = Enumerable.Range(1, 3).Select(k => (lValues[i + k % 3 + 1][0] - lValues[i + k][0]) * (50 - lValues[i + k][1]) - (lValues[i + k % 3 + 1][1] - lValues[i + k][1]) * (50 - lValues[i + k][0])).ToArray();
                    // Only facets whose normal has |z| > 0.5 are checked, which means the plate's
                    // flat faces. A wall facet seen edge-on could give signs that agree without
                    // covering the hole.
                    Assert.False(Math.Abs(lValues[i][2]) > 0.5 && (dSides.All(d => d > 0) || dSides.All(d => d < 0)));
                    // the centre of the facet, from the bend axis (along X, R + T above the plate's end); the fold's end faces face out of its ends
                    double dY = (lValues[i + 1][1] + lValues[i + 2][1] + lValues[i + 3][1]) / 3 - BentPart.PLATE_LENGTH;
                    double dZ = (lValues[i + 1][2] + lValues[i + 2][2] + lValues[i + 3][2]) / 3 - (R + T);
                    // The part is 200 wide from x 0, so x = 100 is its middle. A facet beyond the
                    // plate's end and below the bend axis whose normal has an X part is an end
                    // face of the fold. Its normal must point to the side of x = 100 where it
                    // lies.
                    if (dY > 1e-6 && dZ < -1e-6 && Math.Abs(lValues[i][0]) > 1e-6)
                    {
                        Assert.Equal(Math.Sign(lValues[i + 1][0] - 100), Math.Sign(lValues[i][0]));
                    }
                    else if (dY > 1e-6 && dZ < -1e-6)
                    {
                        iBend++;
                        // (dY, dZ) points from the bend axis to the facet's centre. The mid fibre
                        // lies at R + T / 2, so with R 2 and T 2 at 3. On the outer face (distance
                        // 4) the product is positive only if the normal points away from the axis.
                        // On the inner face (distance 2) it is positive only if the normal points
                        // towards it.
                        Assert.True((lValues[i][1] * dY + lValues[i][2] * dZ) * (Math.Sqrt(dY * dY + dZ * dZ) - R - T / 2) > 0);
                    }
                }
                Assert.True(iBend > 0);
                // closed: no edge of a facet is the edge of that facet alone (the fold's ends and the hole's wall were open)
                Assert.All(lEdges.GroupBy(s => s), g => Assert.NotEqual(1, g.Count()));
            }
        }

        /// <summary>J29 then J4/J5: the part exported as STEP is imported as one part of its thickness and converted back to its plate, fold (radius, angle) and flange.</summary>
        [Fact]
        public void PartExportedAsStepIsConvertedBackToItsFold()
        {
            using (MainForm form = Window())
            {
                PartIn(form);
                string sFile = Path.Combine(Path.GetTempPath(), "DesignRoundTrip.stp");
                form.ucfDesign.Export(sFile, 1);
                WaitFor(() => !Viewport(form).IsBusy);
                // This is cleared so that the wait sees the detection of this import, not one left
                // from before.
                ObjectSelection._PartDetection = null;
                form.ucfObjectSelection.Import3DFile(sFile, true);
                WaitFor(() => ObjectSelection._PartDetection != null && !form.ucfObjectSelection.vObjectSelectionViewport.IsBusy);

                Assert.Equal(T, Assert.Single(ObjectSelection._PartDetection._lPartDetectionRoot).Thickness, 6);
                form.ucfObjectSelection.ConvertButton();
                WaitFor(() => ProcSurfaceObjectList.getNbProcSurfObj() == 3 && !Viewport(form).IsBusy);
                ProcSurfaceObject fold = Assert.Single(ProcSurfaceObjectList.ProcSurfObj, o => o.FoldingObject);
                Assert.Equal(R, fold.Radius, 6);
                Assert.Equal(90, fold.Angle, 6);
                Assert.All(ProcSurfaceObjectList.ProcSurfObj, o => Assert.Equal(T, o.SheetThickness, 6));
                CustomBoundingBox box = ProcSurfaceObjectList.ComputeMainBoundingBox();
                AssertBox(box._pA, box._pB);
            }
        }

        #endregion

        #region Helpers

        /// <summary>The main window, shown, with no autosave to offer.</summary>
        private static MainForm Window(bool bNoAutosave = true)
        {
            if (bNoAutosave)
            {
                AutoLUFSaveManager.ResetAutoSave();
            }
            // The scene is marked unchanged before the window is built.
            ViewportManager.BSceneChanges = false;
            MainForm form = new MainForm(new string[0]);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>The bent part (thickness dThickness, fold pulled from the top edge: bTopEdge) drawn in the design viewport of the window, in pull mode.</summary>
        private static BentPart PartIn(MainForm form, double dThickness = T, bool bTopEdge = false)
        {
            // Building the bent part fills ProcSurfaceObjectList with its three objects: the
            // plate, the fold and the flange.
            BentPart part = new BentPart(dThickness, R, bTopEdge);
            // The list draws into the viewport it is given, so it is pointed at this window's
            // viewport before the refresh.
            ProcSurfaceObjectList.SingleViewportLayout = Viewport(form);
            ProcSurfaceObjectList.RefreshGeometry(true);
            form.ucfDesign.PullModeButton();
            form.ucfDesign.ZoomFit();
            // The part just drawn is marked as no change to the scene.
            ViewportManager.BSceneChanges = false;
            return part;
        }

        /// <summary>Runs test on the bent part in a window, with the radius edit of option UseSuggestedRadius iVariant (2: EditRadiusComputing2 rebuilds the part).</summary>
        private static void InRadiusEditVariant(int iVariant, Action<MainForm, BentPart> test)
        {
            int iBefore = SettingsManager._options.UseSuggestedRadius;
            // The option is restored in finally, so a failing assert does not change the variant
            // used by later tests.
            SettingsManager._options.UseSuggestedRadius = iVariant;
            try
            {
                using (MainForm form = Window())
                {
                    test(form, PartIn(form));
                }
            }
            finally
            {
                SettingsManager._options.UseSuggestedRadius = iBefore;
            }
        }

        /// <summary>The only fold's radius set to sRadius in the fold list the Edit mode gives the host, and computed.</summary>
        private static void RadiusEditedInTheList(MainForm form, string sRadius)
        {
            List<EditRadius> lFolds = null;
            // The handler is attached before EditModeButton, because entering the mode is what
            // raises the list.
            form.ucfDesign.EditRadiusChanged += e => lFolds = e._value;
            form.ucfDesign.EditModeButton();
            lFolds.Single().SRadiusValue = sRadius;
            form.ucfDesign.ComputeEditRadiusButton(lFolds);
            WaitFor(() => !Viewport(form).IsBusy);
        }

        /// <summary>The bent part rebuilt with R 6: the flange starts R + T further and R + T higher (90°), the flat is the straights shortened by 4 plus the bend on its neutral fibre (r / t = 3).</summary>
        private static void AssertBentToRadius6(BentPart part)
        {
            ProcSurfaceObject fold = BentPart.Get(part.Fold);
            Assert.Equal(6, fold.Radius);
            BentPart.AssertEdgeAt(part.Flange, fold.OrigEdgeP1.Y + 6 + T, 6 + T);
            // Taking R from 2 to 6 shortens the straights by 4, to 96 + 46. K = (0.65 + 0.5 log10
            // 3) / 2 ≈ 0.444, so the bend is π/2 (6 + 0.889) ≈ 10.82, and the flat is about
            // 152.82.
            Assert.Equal(96 + 46 + Math.PI / 2 * (6 + (0.65 + 0.5 * Math.Log10(3)) / 2 * T), FlatLength(), 3);
        }

        /// <summary>The Design tab shown, New then Create pressed: the view in create mode.</summary>
        private static DesignViewport CreateModeIn(MainForm form)
        {
            form.Activate();
            form.tabControlMain.SelectedTab = form.tabPageDesign;
            Application.DoEvents();
            Button(form, "New").PerformClick();
            Button(form, "Create").PerformClick();
            Application.DoEvents();
            return Viewport(form);
        }

        /// <summary>The section through aPoints clicked in profile mode, its width (150) typed before the right click that ends it, then Exit profile.</summary>
        private static void SectionIn(MainForm form, params Point3D[] aPoints)
        {
            SectionEndedIn(form, aPoints);
            Button(form, "Exit profile").PerformClick();
        }

        /// <summary>The section through aPoints clicked in profile mode, its width (150) typed before the right click that ends it.</summary>
        private static void SectionEndedIn(MainForm form, params Point3D[] aPoints)
        {
            DesignViewport v = Viewport(form);
            form.ucfDesign.ResetViewport();
            Button(form, "Profile").PerformClick();
            foreach (Point3D p in aPoints)
            {
                Mouse(v, "MouseMove", ScreenOf(v, p));
                Mouse(v, "MouseDown", ScreenOf(v, p));
            }
            Type(form, "Width", "150");
            Mouse(v, "MouseDown", ScreenOf(v, aPoints.Last()), MouseButtons.Right);
        }

        /// <summary>The length and angle boxes shown with the mouse on the middle of each segment of the ended section in turn (iOnly: that one alone).</summary>
        private static List<string> Hovered(MainForm form, int iOnly = -1)
        {
            DesignViewport v = Viewport(form);
            List<string> lShown = new List<string>();
            // ToList comes before the indexed Where, so iOnly counts among the straights alone,
            // with the folds left out.
            foreach (ProcSurfaceObject o in ProcSurfaceObjectList.ProcSurfObj.Where(o => !o.FoldingObject).ToList().Where((o, i) => iOnly < 0 || i == iOnly))
            {
                // The mouse goes to the average of the segment's corners, which lies on its
                // middle.
                Mouse(v, "MouseMove", ScreenOf(v, Centre(Corners(o.ObjectName))));
                lShown.Add(Box(form, "textBoxEdit0").Text + " " + Box(form, "textBoxExtrusionAngle").Text);
            }
            return lShown;
        }

        /// <summary>Length across the fold lines of the flat pattern of the part, unfolded as UCFUnfold does.</summary>
        private static double FlatLength()
        {
            UnfoldViewport viewport = new UnfoldViewport();
            // 0 is the value UnFolding returns when it succeeds. Any other value fails the test
            // here, before a box is measured.
            Assert.Equal(0, UCFUnfold.UnFolding(viewport));
            viewport.Entities.UpdateBoundingBox();
            // The flat's extent along Y is taken as the length across the fold lines.
            return viewport.Entities.BoxMax.Y - viewport.Entities.BoxMin.Y;
        }

        private static List<string> Status(MainForm form)
        {
            List<string> lStatus = new List<string>();
            form.ucfDesign.statusBar += e => lStatus.Add(e.MessageName);
            return lStatus;
        }

        private static ToolStripButton Button(MainForm form, string sText)
        {
            // The Design tab holds a single ToolStrip, and each button text used by the tests must
            // be unique on it.
            return form.tabPageDesign.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripButton>().Single(b => b.Text == sText);
        }

        private static List<Point3D> Corners(string sName)
        {
            // Edge points are flattened, so a corner appears once for each edge that holds it.
            // Counts taken from this list move by 2 when a point splits an edge.
            return BentPart.Get(sName).ExtContourAdapt.Edges.SelectMany(e => e.Points).ToList();
        }

        private static Point3D Centre(List<Point3D> lPoints)
        {
            return new Point3D(lPoints.Average(p => p.X), lPoints.Average(p => p.Y), lPoints.Average(p => p.Z));
        }

        private static DesignViewport Viewport(MainForm form)
        {
            // The viewport is a private field reached by reflection. Renaming vDesignViewport
            // breaks every test here.
            return (DesignViewport)typeof(UCFDesign).GetField("vDesignViewport", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form.ucfDesign);
        }

        private static List<BlockReference> References(MainForm form)
        {
            return Viewport(form).Entities.OfType<BlockReference>().ToList();
        }

        /// <summary>The part's box: 200 wide, from the plate at z 0 to the flange top at z = R + T + 50.</summary>
        private static void AssertBox(Point3D pMin, Point3D pMax)
        {
            // The box is 200 wide, from the plate at z 0 to the flange top at R + T +
            // FLANGE_LENGTH.
            Assert.Equal(200, pMax.X - pMin.X, 3);
            Assert.Equal(0, pMin.Z, 3);
            Assert.Equal(R + T + BentPart.FLANGE_LENGTH, pMax.Z, 3);
        }

        /// <summary>Runs aAction, answering every modal box it shows with eAnswer; returns their texts (the type of a box that is not a message box).</summary>
        private static List<string> AnswerBoxes(DialogResult eAnswer, Action aAction)
        {
            List<string> lsTexts = new List<string>();
            // This is the Windows Forms Timer, whose ticks run on the window's thread. They keep
            // firing while aAction sits in a modal box's message loop, which is how the box gets
            // answered and aAction returns.
            using (Timer timer = new Timer { Interval = 20 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        // A box with a private msgbox_text field gives that text. Any other modal
                        // form gives its type name, as PrintPreviewDialog does in the print test.
                        FieldInfo field = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        lsTexts.Add(field?.GetValue(box) as string ?? box.GetType().Name);
                        // Setting DialogResult on a modal form closes it. Every modal form open at
                        // the tick is answered, so nested boxes are each answered on a later tick.
                        box.DialogResult = eAnswer;
                    }
                };
                timer.Start();
                aAction();
            }
            return lsTexts;
        }

        /// <summary>Runs aAction, typing sFile as the name in the file dialog it opens (its type left as it is) and pressing Save.</summary>
        private static void SaveAs(string sFile, Action aAction)
        {
            using (Timer timer = new Timer { Interval = 20 })
            {
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                    if (dialog != null)
                    {
                        // The timer is stopped first, so the dialog is filled and Save is pressed
                        // only once.
                        timer.Stop();
                        // The name goes into the focused ComboBox. The type list is left as it is,
                        // so the type written comes from the dialog's first type and the extension
                        // in sFile.
                        dialog.Controls.OfType<ComboBox>().Single(c => c.Focused).Text = sFile;
                        dialog.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();
                    }
                };
                timer.Start();
                aAction();
            }
        }

        private static void WaitFor(Func<bool> fDone)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // The wait gives up after 20 s. The message loop is pumped between checks, so work
            // that ends on the window's thread can finish.
            while (!fDone() && sw.ElapsedMilliseconds < 20000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            // One more pump lets messages posted as the condition turned true run before the
            // caller's asserts. The final Assert fails the test on a time-out.
            Application.DoEvents();
            Assert.True(fDone());
        }

        private static void Mouse(Control control, string sEvent, Point p, MouseButtons eButton = MouseButtons.Left)
        {
            if (sEvent == "MouseMove")
            {
                // The 60 ms wait covers the 50 ms throttle, so no move is dropped. Tests full of
                // moves are slow because of it.
                System.Threading.Thread.Sleep(60); // UCFDesign handles one move each 50 ms
            }
            // The protected On<Event> methods are called directly. The real cursor never moves,
            // and the click count is 1 with a wheel delta of 0.
            MethodInfo method = typeof(Control).GetMethod("On" + sEvent, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(MouseEventArgs) }, null);
            method.Invoke(control, new object[] { new MouseEventArgs(eButton, 1, p.X, p.Y, 0) });
        }

        /// <summary>Types sText in the toolbar field sField of the Design tab and presses Enter.</summary>
        private static void Type(MainForm form, string sField, string sText)
        {
            ToolStripTextBox field = form.tabPageDesign.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripTextBox>().Single(t => t.ToolTipText == sField);
            field.Text = sText;
            // Enter is raised through ToolStripControlHost.OnKeyDown, so the field's KeyDown
            // handlers take the value as if Enter had been pressed in it.
            typeof(ToolStripControlHost).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(field, new object[] { new KeyEventArgs(Keys.Enter) });
        }

        private static TextBox Box(MainForm form, string sName)
        {
            return (TextBox)typeof(UCFDesign).GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form.ucfDesign);
        }

        private static Control Focused(MainForm form)
        {
            // This walks down nested ContainerControls to the innermost active control: the box
            // that a real keystroke would reach.
            Control control = form.ActiveControl;
            while (control is ContainerControl container && container.ActiveControl != null)
            {
                control = container.ActiveControl;
            }
            return control;
        }

        /// <summary>Presses and releases eKey in control as the message loop passes it: the window's command keys first.</summary>
        private static void Key(Control control, Keys eKey)
        {
            // 0x100 and 0x101 are the Win32 WM_KEYDOWN and WM_KEYUP messages. The key-down first
            // goes through PreProcessControlMessage, where the form's command keys (ProcessCmdKey)
            // can take it. It reaches the control's WndProc only if nothing there processed it, as
            // the message loop does.
            Message down = Message.Create(control.Handle, 0x100, (IntPtr)eKey, IntPtr.Zero);
            if (control.PreProcessControlMessage(ref down) != PreProcessControlState.MessageProcessed)
            {
                WndProc(control, down);
            }
            // The key-up is always sent, so KeyUp handlers run whichever way the key-down went.
            WndProc(control, Message.Create(control.Handle, 0x101, (IntPtr)eKey, IntPtr.Zero));
            Application.DoEvents();
        }

        /// <summary>Types the digits of sText in the text box control, each replacing the selection and released.</summary>
        private static void Type(Control control, string sText)
        {
            foreach (char c in sText)
            {
                ((TextBox)control).SelectedText = c.ToString();
                // Only a key-up is sent. Keys.D0 + (c - '0') maps '0'..'9' to Keys.D0..Keys.D9, so
                // sText must hold digits only: any other character gives an unrelated key code.
                WndProc(control, Message.Create(control.Handle, 0x101, (IntPtr)(Keys.D0 + (c - '0')), IntPtr.Zero));
            }
            Application.DoEvents();
        }

        private static void WndProc(Control control, Message m)
        {
            typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { m });
        }

        private static Point ScreenOf(DesignViewport viewport, Point3D p)
        {
            Point3D s = viewport.WorldToScreen(p);
            // WorldToScreen counts Y up from the bottom of the view, while mouse events count from
            // the top, so Y is flipped against Height. Rounding to a whole pixel makes a click
            // land within half a pixel of p. Tests therefore expect the snapped point, not p
            // itself.
            return new Point((int)Math.Round(s.X), (int)Math.Round(viewport.Height - s.Y));
        }

        #endregion
    }
}
