using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using devDept.Geometry;
using UnfoldFileFormat;
using UnfoldSettings;
using Xunit;

namespace ZenriVo.Tests
{
    /// <summary>
    /// The new user's flow through the controls as the main window joins them: a 200 x 100 plate created in
    /// the Design tab, one 200 edge pulled into a 90 degree fold of 50, saved as .luf, opened again, and unfolded by
    /// the Unfold tab into the .dxf and .pli next to it.
    /// </summary>
    public class DesignFlowTests
    {
        [Fact]
        public void PlateWithOneFoldIsSavedOpenedAndUnfoldedNextToItsFile()
        {
            // The settings and the lists read below live in statics shared by the tests. Each test
            // sets them up again in the same order, as PlateWithItsFarEdgePicked does too.
            Program.ReadSettings();
            AutoLUFSaveManager.ResetAutoSave();
            ViewportManager.BSceneChanges = false;
            string sDir = Path.Combine(Path.GetTempPath(), "DesignFlow");
            Directory.CreateDirectory(sDir);
            string sLuf = Path.Combine(sDir, "Plate.luf");
            // Any earlier outputs are removed, so the File.Exists asserts at the end show this run
            // wrote them. File.Delete does not throw when the file is absent.
            foreach (string sFile in new[] { sLuf, Path.ChangeExtension(sLuf, ".dxf"), Path.ChangeExtension(sLuf, ".pli") })
            {
                File.Delete(sFile);
            }
            using (MainForm form = new MainForm(new string[0]))
            {
                form.Show();
                form.Activate();
                form.tabControlMain.SelectedTab = form.tabPageDesign;
                Application.DoEvents();
                UCFDesign d = form.ucfDesign;
                DesignViewport vp = Field<DesignViewport>(d, "vDesignViewport");

                // Create: the rectangle opens from the origin under the mouse; 200, Tab, 100, Enter
                Click(form.tabPageDesign, "New");
                Click(form.tabPageDesign, "Create");
                Mouse(vp, "MouseMove", Screen(vp, 60, 60, 0), MouseButtons.None);
                // that one move has given the width box the focus: what is typed next goes to it
                TextBox width = Field<TextBox>(d, "textBoxCreationWidth");
                Assert.True(width.Focused);
                width.Text = "200";
                d.TabPressed(true);
                // the width box moves off the cursor, which enters the view again: the height box keeps the keys typed
                typeof(Control).GetMethod("OnMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vp, new object[] { EventArgs.Empty });
                Assert.True(Field<TextBox>(d, "textBoxCreationHeight").Focused);
                Type(Field<TextBox>(d, "textBoxCreationHeight"), "100");
                Assert.Equal(ModeType.Pull, UserMode.EDesignMode);
                // The one object is the plate.
                Assert.Equal(1, ProcSurfaceObjectList.getNbProcSurfObj());

                // Pull: hover the edge y = 100 and click it; angle 90 in its box; the new flange follows the mouse; length 50 in its box
                Mouse(vp, "MouseMove", Screen(vp, 100, 99.5, 0), MouseButtons.None);
                Mouse(vp, "MouseDown", Screen(vp, 100, 99.5, 0), MouseButtons.Left);
                Mouse(vp, "MouseUp", Screen(vp, 100, 99.5, 0), MouseButtons.Left);
                Assert.Equal(1, EdgeSelectionManager.NbEdgeSelected);
                // the fold made by the angle typed goes the way of the red arrow (drawn along the picked edge's normals[0])
                Vector3D vRedArrow = (Vector3D)EdgeSelectionManager.GetLastSelectedEdge().normals[0].Clone();
                Type(Field<TextBox>(d, "textBoxExtrusionAngle"), "90");
                // A positive dot product means the fold lies on the red arrow's side.
                Assert.True(Vector3D.Dot(ProcSurfaceObjectList.ProcSurfObj[1].Direction, vRedArrow) > 0);
                // the fold follows the mouse below the plate and back: each turn makes the pull again, none is left behind
                Mouse(vp, "MouseMove", Screen(vp, 100, 100, -30), MouseButtons.None);
                Mouse(vp, "MouseMove", Screen(vp, 100, 100, 30), MouseButtons.None);
                // The plate, the fold and the flange make three objects. The two drags rebuilt the
                // same pull instead of adding objects.
                Assert.Equal(3, ProcSurfaceObjectList.getNbProcSurfObj());
                Assert.Equal(2, ProcSurfaceObjectList.ProcSurfObj[1].OrigEdgeP1.Z, 6);
                // an angle typed again after the drag makes the pulled fold again (no fold added on the flange's start)
                Type(Field<TextBox>(d, "textBoxExtrusionAngle"), "90");
                Assert.Equal(3, ProcSurfaceObjectList.getNbProcSurfObj());
                Type(Field<TextBox>(d, "textBoxExtrusionLevel"), "50");
                Assert.Equal(3, ProcSurfaceObjectList.getNbProcSurfObj());

                // Save (what the Save as dialog's OK runs) and open again
                Assert.Equal(0, typeof(UCFDesign).GetMethod("SaveFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(d, new object[] { sLuf }));
                // the save records no step: Undo takes back the pull with the length typed
                Func<string> fFlange = () => string.Join(";", ProcSurfaceObjectList.ProcSurfObj.Last().ExtContourAdapt.Edges.SelectMany(e => e.Points));
                string sFlange = fFlange();
                d.UndoButton();
                Assert.NotEqual(sFlange, fFlange());
                // Opening the saved file gives back the three objects, although the undo changed
                // the flange in memory.
                Assert.Equal(0, d.LauchImportFromFileType(new List<string> { sLuf }, false, false));
                Assert.Equal(3, ProcSurfaceObjectList.getNbProcSurfObj());

                form.tabControlMain.SelectedTab = form.tabPageUnfold;
                Click(form.tabPageUnfold, "Unfold");
                form.Close();
            }

            Assert.True(File.Exists(Path.ChangeExtension(sLuf, ".dxf")));
            Assert.True(File.Exists(Path.ChangeExtension(sLuf, ".pli")));
            Settings settings = SettingsManager._settings;
            double T = settings.Ep, R = settings.dInteriorRadius;
            double K = MaterialUtilities.ComputeKFactor(settings.iMaterialType, T, R);
            // the 50 typed is the outside dimension of the flange (cotation 1/8 set by the create mode): its flat part is 50 - (R + T)
            Assert.Equal(100 + Math.PI / 2 * (R + K * T) + 50 - (R + T), FlatLength(Path.ChangeExtension(sLuf, ".dxf")), 2);
        }

        /// <summary>
        /// J14: on a 120 x 80 plate the red arrow pressed on the edge y = 80 makes a flange at once (not one of 0 mm) that
        /// follows the mouse dragged up; 60 typed in the angle box and 30 in the length box then give a flange that leans out of the plate
        /// at 60° and unfolds to 80 + pi/3 (R + K T) + 30 - (R + T) / tan 30° (the length is the outside dimension, 1/8).
        /// </summary>
        [Fact]
        public void RedArrowDraggedAndSixtyDegreesTypedGiveAFlangeLeaningOutOfThePlate()
        {
            using (MainForm form = PlateWithItsFarEdgePicked(120, 80, out DesignViewport vp))
            {
                UCFDesign d = form.ucfDesign;

                // the red arrow stands on the edge's middle, above the plate
                Point pArrow = RedArrowFoot(vp, Screen(vp, 60, 80, 2));
                Mouse(vp, "MouseDown", pArrow, MouseButtons.Left);
                // Pressing the arrow alone already gives the flange a nonzero direction.
                Assert.True(ProcSurfaceObjectList.ProcSurfObj.Last().Direction.Length > 0);
                Mouse(vp, "MouseMove", Screen(vp, 60, 82, 40), MouseButtons.Left);
                Mouse(vp, "MouseUp", Screen(vp, 60, 82, 40), MouseButtons.Left);
                Assert.True(ProcSurfaceObjectList.ProcSurfObj.Last().Direction.Z > 20);

                Type(Field<TextBox>(d, "textBoxExtrusionAngle"), "60");
                Type(Field<TextBox>(d, "textBoxExtrusionLevel"), "30");
                Vector3D vFlange = ProcSurfaceObjectList.ProcSurfObj.Last().Direction;
                // The direction has cos 60° = 0.5 along +y, beyond the edge y = 80, and sin 60° ≈
                // 0.866 up z.
                Assert.Equal(Math.Cos(Math.PI / 3), vFlange.Y / vFlange.Length, 6);
                Assert.Equal(Math.Sin(Math.PI / 3), vFlange.Z / vFlange.Length, 6);

                UnfoldViewport flat = new UnfoldViewport();
                Assert.Equal(0, UCFUnfold.UnFolding(flat));
                flat.Entities.UpdateBoundingBox();
                Settings settings = SettingsManager._settings;
                double T = settings.Ep, R = settings.dInteriorRadius;
                double K = MaterialUtilities.ComputeKFactor(settings.iMaterialType, T, R);
                // Example with T = 1, R = 1 and K = 0.5: 80 + π/3 × 1.5 + 30 − 2 / tan 30° ≈ 80 +
                // 1.57 + 30 − 3.46 = 108.11.
                Assert.Equal(80 + Math.PI / 3 * (R + K * T) + 30 - (R + T) / Math.Tan(Math.PI / 6), flat.Entities.BoxMax.Y - flat.Entities.BoxMin.Y, 2);
                form.Close();
            }
        }

        /// <summary>
        /// J14: the red arrow pressed at its foot and dragged up by less than a grid step (the mouse less than one from the edge)
        /// makes a flange of the grid step with its length box at its measure (not one of 0 mm and a "0.0mm" box in the view's corner),
        /// going up the arrow's way (before, the mouse under the outer sharp turned it down); the same drag on the next edge picked, nothing
        /// typed on the first, shows the length box again (before, the value kept from the first hid it) and 30 typed gives that flange its length;
        /// dragged 20 pixels down from its foot, that flange goes down (before, a drag of less than two grid steps went the arrow's way);
        /// so does the left edge's, pressed at its tip (before, pressed more than a step above the edge, it kept the arrow's way).
        /// </summary>
        [Fact]
        public void RedArrowDraggedLessThanAGridStepFromTheEdgeGivesAFlangeOfTheGridStep()
        {
            using (MainForm form = PlateWithItsFarEdgePicked(80, 40, out DesignViewport vp))
            {
                UCFDesign d = form.ucfDesign;

                DragRedArrowFromItsFoot(vp, Screen(vp, 40, 40, 2), -5);
                // the length is the outside dimension (1/8): the flange's straight part is it less R + T
                double dOutside = SettingsManager._settings.Ep + SettingsManager._settings.dInteriorRadius;
                TextBox length = Field<TextBox>(d, "textBoxExtrusionLevel");
                // Example: a grid step of 10 with R + T = 2 gives a straight part of 8.
                Assert.Equal(UserMode.GetGridStep() - dOutside, ProcSurfaceObjectList.ProcSurfObj.Last().Direction.Length, 6);
                Assert.True(ProcSurfaceObjectList.ProcSurfObj.Last().Direction.Z > 0);
                // A box still at Point.Empty would sit at the view's corner.
                Assert.NotEqual(Point.Empty, length.Location);

                // The point x = 79.5 is half a unit inside the right edge x = 80.
                Pick(vp, Screen(vp, 79.5, 20, 2));
                DragRedArrowFromItsFoot(vp, Screen(vp, 80, 20, 2), 20);
                Type(length, "30");
                Assert.Equal(30 - dOutside, ProcSurfaceObjectList.ProcSurfObj.Last().Direction.Length, 6);
                Assert.True(ProcSurfaceObjectList.ProcSurfObj.Last().Direction.Z < 0);

                Pick(vp, Screen(vp, 0.5, 20, 2));
                DragRedArrowFromItsFoot(vp, Screen(vp, 0, 20, 2), 20, true);
                Assert.True(ProcSurfaceObjectList.ProcSurfObj.Last().Direction.Z < 0);
                form.Close();
            }
        }

        /// <summary>
        /// J14: after a -60° (or -90°) pull of the edge y = 70, Escape, the edge y = 0 picked and 45 and 40 typed give a flange leaning out
        /// of the plate at 45° with its thickness across it (it went over the plate, its thickness along it: a flange with no thickness).
        /// </summary>
        [Theory]
        [InlineData("-60")]
        [InlineData("-90")]
        public void FortyFiveDegreesPulledAfterANegativePullGiveAFlangeLeaningOutOfThePlate(string sFirstAngle)
        {
            using (MainForm form = PlateWithItsFarEdgePicked(120, 70, out DesignViewport vp))
            {
                UCFDesign d = form.ucfDesign;
                Type(Field<TextBox>(d, "textBoxExtrusionAngle"), sFirstAngle);
                Type(Field<TextBox>(d, "textBoxExtrusionLevel"), "40");
                d.EscapePressed();
                foreach (string sEvent in new[] { "MouseMove", "MouseDown", "MouseUp" })
                {
                    Mouse(vp, sEvent, Screen(vp, 60, 0.5, 2), sEvent == "MouseMove" ? MouseButtons.None : MouseButtons.Left);
                }
                Type(Field<TextBox>(d, "textBoxExtrusionAngle"), "45");
                Type(Field<TextBox>(d, "textBoxExtrusionLevel"), "40");

                ProcSurfaceObject flange = ProcSurfaceObjectList.ProcSurfObj.Last();
                // The value −√0.5 along y leans the flange out past y = 0 at 45°. The zero dot
                // product below keeps the thickness across the flange.
                Assert.Equal(-Math.Sqrt(0.5), flange.Direction.Y / flange.Direction.Length, 6);
                Assert.Equal(Math.Sqrt(0.5), flange.Direction.Z / flange.Direction.Length, 6);
                Assert.Equal(0, Vector3D.Dot(flange.Direction, flange.DepthDirection), 6);
                form.Close();
            }
        }

        #region Helpers

        /// <summary>A new main window, Design tab, New, Create: a plate of w x h typed, the view fitted, and its edge y = h clicked by the middle in the pull mode.</summary>
        private static MainForm PlateWithItsFarEdgePicked(int w, int h, out DesignViewport vp)
        {
            Program.ReadSettings();
            AutoLUFSaveManager.ResetAutoSave();
            ViewportManager.BSceneChanges = false;
            MainForm form = new MainForm(new string[0]);
            form.Show();
            form.tabControlMain.SelectedTab = form.tabPageDesign;
            Application.DoEvents();
            UCFDesign d = form.ucfDesign;
            vp = Field<DesignViewport>(d, "vDesignViewport");
            Click(form.tabPageDesign, "New");
            Click(form.tabPageDesign, "Create");
            Mouse(vp, "MouseMove", Screen(vp, 60, 60, 0), MouseButtons.None);
            Field<TextBox>(d, "textBoxCreationWidth").Text = w.ToString(CultureInfo.InvariantCulture);
            d.TabPressed(true);
            Type(Field<TextBox>(d, "textBoxCreationHeight"), h.ToString(CultureInfo.InvariantCulture));
            d.ZoomFit();
            // The pick is half a unit inside the edge y = h, at the middle of its length.
            Pick(vp, Screen(vp, w / 2, h - 0.5, 2));
            return form;
        }

        /// <summary>An edge hovered and clicked at p in the pull mode.</summary>
        private static void Pick(DesignViewport vp, Point p)
        {
            foreach (string sEvent in new[] { "MouseMove", "MouseDown", "MouseUp" })
            {
                Mouse(vp, sEvent, p, sEvent == "MouseMove" ? MouseButtons.None : MouseButtons.Left);
            }
        }

        /// <summary>The red arrow pressed at its foot above pEdge (or at its tip) and dragged by iDown pixels down the screen, 5 pixels a move.</summary>
        private static void DragRedArrowFromItsFoot(DesignViewport vp, Point pEdge, int iDown, bool bFromItsTip = false)
        {
            Point pPress = RedArrowFoot(vp, pEdge);
            // The press point climbs while the pixel above still belongs to the arrow, which ends
            // at its tip.
            while (bFromItsTip && IsRedArrow(vp, new Point(pPress.X, pPress.Y - 1)))
            {
                pPress.Y--;
            }
            Mouse(vp, "MouseDown", pPress, MouseButtons.Left);
            // Each move is 5 pixels, and the count uses integer division: −5 gives one move up, 20
            // gives four down. The MouseUp lands at exactly iDown even when it is not a multiple
            // of 5.
            for (int i = 1; i <= Math.Abs(iDown) / 5; i++)
            {
                Mouse(vp, "MouseMove", new Point(pPress.X, pPress.Y + Math.Sign(iDown) * 5 * i), MouseButtons.Left);
            }
            Mouse(vp, "MouseUp", new Point(pPress.X, pPress.Y + iDown), MouseButtons.Left);
        }

        /// <summary>The nearest point above pEdge on the screen where the red arrow is under the cursor (its foot).</summary>
        private static Point RedArrowFoot(DesignViewport vp, Point pEdge)
        {
            // Only pixels 2 to 101 above pEdge are searched. First throws when none of them is on
            // the arrow, which fails the test.
            return Enumerable.Range(2, 100).Select(i => new Point(pEdge.X, pEdge.Y - i)).First(p => IsRedArrow(vp, p));
        }

        private static bool IsRedArrow(DesignViewport vp, Point p)
        {
            // Only the red entity of the arrows layer counts as the red arrow.
            return (ObjectSelection.GetItemUnderMouseCursor(vp, p, "arrows_layer", false)?.Item as devDept.Eyeshot.Entities.Entity)?.Color == Color.Red;
        }

        private static T Field<T>(object o, string sName)
        {
            // GetField gives null for a name that does not exist, so renaming one of these private
            // fields makes the test fail with a NullReferenceException.
            return (T)o.GetType().GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        private static void Click(TabPage page, string sText)
        {
            // Single throws unless exactly one item on the page's tool strips has that text.
            page.Controls.OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Text == sText).PerformClick();
            Application.DoEvents();
        }

        /// <summary>Types sText in a box of the viewport once it shows (the viewport's paint places it) and presses Enter (its KeyUp handler takes the value).</summary>
        private static void Type(TextBox box, string sText)
        {
            // Waits at most 100 × 20 ms = 2 s for the viewport to show the box. The assert then
            // fails the test if it never does.
            for (int i = 0; i < 100 && !box.Visible; i++)
            {
                Thread.Sleep(20);
                Application.DoEvents();
            }
            Assert.True(box.Visible);
            box.Text = sText;
            // The Enter is raised as a KeyUp through reflection. No real keystroke is sent.
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
            Application.DoEvents();
        }

        /// <summary>Raises a mouse event of the viewport (the design control reads moves at most every 50 ms).</summary>
        private static void Mouse(Control control, string sEvent, Point p, MouseButtons eButton)
        {
            // The 60 ms is longer than the 50 ms between moves the design control reads, so no
            // event is dropped.
            Thread.Sleep(60);
            typeof(Control).GetMethod("On" + sEvent, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new MouseEventArgs(eButton, 1, p.X, p.Y, 0) });
            Application.DoEvents();
        }

        /// <summary>Length of the flat pattern across its fold line: the extent of the Contour lines perpendicular to the Fold line.</summary>
        private static double FlatLength(string sDxf)
        {
            string[] asLines = File.ReadAllLines(sDxf).Select(s => s.Trim()).ToArray();
            Dictionary<string, List<double[]>> dLines = new Dictionary<string, List<double[]>>();
            // DXF lines come in pairs of group code and value. Code 0 starts an entity, 8 is the
            // layer, and 10, 20 and 11, 21 are the start and end x, y.
            for (int i = 0; i + 1 < asLines.Length; i += 2)
            {
                if (asLines[i] == "0" && asLines[i + 1] == "LINE")
                {
                    Dictionary<string, string> dCodes = new Dictionary<string, string>();
                    for (i += 2; i + 1 < asLines.Length && asLines[i] != "0"; i += 2)
                    {
                        dCodes[asLines[i]] = asLines[i + 1];
                    }
                    // Undoes the outer step, so that the "0" ending this LINE is read as the start
                    // of the next entity.
                    i -= 2;
                    double[] adLine = new[] { "10", "20", "11", "21" }.Select(c => double.Parse(dCodes[c], CultureInfo.InvariantCulture)).ToArray();
                    if (!dLines.ContainsKey(dCodes["8"]))
                    {
                        dLines[dCodes["8"]] = new List<double[]>();
                    }
                    dLines[dCodes["8"]].Add(adLine);
                }
            }
            double[] f = dLines["Fold"].Single();
            double dLength = Math.Sqrt((f[2] - f[0]) * (f[2] - f[0]) + (f[3] - f[1]) * (f[3] - f[1]));
            // (nx, ny) is the fold line's unit normal. For example, a fold from (0, 0) to (200, 0)
            // gives (0, 1), so the extent is measured along y.
            double nx = -(f[3] - f[1]) / dLength, ny = (f[2] - f[0]) / dLength;
            List<double> ld = dLines["Contour"].SelectMany(l => new[] { l[0] * nx + l[1] * ny, l[2] * nx + l[3] * ny }).ToList();
            return ld.Max() - ld.Min();
        }

        /// <summary>Client point of the viewport where the world point (x, y, z) is drawn.</summary>
        private static Point Screen(DesignViewport vp, double x, double y, double z)
        {
            Point3D p = vp.WorldToScreen(new Point3D(x, y, z));
            // WorldToScreen counts y up from the bottom of the view, while client points count it
            // down from the top.
            return new Point((int)Math.Round(p.X), (int)Math.Round(vp.Height - p.Y));
        }

        #endregion
    }
}
