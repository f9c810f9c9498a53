using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using UnfoldFileFormat;
using UnfoldSettings;
using Xunit;

namespace ZenriVo.Tests
{
    /// <summary>
    /// The jobs of the Object Selection tab (J4 to J12), run through the main window's UCFObjectSelection as the
    /// toolbar runs them, on the L bracket of ConversionTests written to a 3D file.
    /// </summary>
    public class ObjectSelectionJobTests
    {
        #region J4 import

        /// <summary>
        /// J4: a 3D file imported into the Object Selection tab (each format through its own reader) shows its part block,
        /// detected (a sheet 2 thick from the faces of STEP and IGES; a mesh or wires give no faces to measure), enables
        /// the other tabs and leaves the viewport picking parts.
        /// </summary>
        [Theory]
        [InlineData(".stp", 2)]
        [InlineData(".igs", 2)]
        [InlineData(".stl", 0)]
        [InlineData(".dwg", 0)]
        public void FileImportedShowsItsDetectedPartAndEnablesTheTabs(string sExtension, double dThickness)
        {
            using (MainForm form = Open())
            {
                List<bool> lTabEnable = new List<bool>();
                List<string> lStatus = new List<string>();
                // Handlers are attached before the import, so events raised while it runs are
                // recorded.
                form.ucfObjectSelection.TabEnable += e => lTabEnable.Add(e.value);
                form.ucfObjectSelection.statusBar += e => lStatus.Add(e.MessageName);
                Import(form, Bracket(sExtension));

                Model vp = form.ucfObjectSelection.vObjectSelectionViewport;
                // Exactly one TabEnable event, and it enables.
                Assert.Equal(new[] { true }, lTabEnable);
                Assert.Equal("UserInfoObjectSelection0", lStatus.Last());
                Assert.Equal(actionType.SelectVisibleByPickDynamic, vp.ActionMode);
                BlockReference br = Assert.Single(vp.Entities.OfType<BlockReference>());
                // _PartDetection is static, shared by everything in the process. Import waits for
                // it to be set.
                PartDetectionTreeItem part = Assert.Single(ObjectSelection._PartDetection._lPartDetectionRoot);
                Assert.Equal(br.BlockName, part.PartName);
                // The thickness is 0 for the mesh and the wires, which have no faces to measure.
                Assert.Equal(dThickness, part.Thickness, 6);
            }
        }

        /// <summary>
        /// J4: a file inserted into the scene (Insert, which imports without clearing) is added beside the parts there,
        /// its block renamed when the name is taken, and both parts are detected.
        /// </summary>
        [Fact]
        public void FileInsertedIsAddedBesideThePartsWithItsBlockRenamed()
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                string sFile = Bracket(".stp");
                Import(form, sFile);
                // The same file a second time, with false. The scene is not cleared, so the name
                // Bracket is taken and the new block becomes Bracket#1.
                os.Import3DFile(sFile, false);
                // The insert runs in the background like the import, so it is waited for again.
                Pump(() => ObjectSelection._PartDetection != null && !os.vObjectSelectionViewport.IsBusy);

                Model vp = os.vObjectSelectionViewport;
                // Sorted so the check does not depend on the order the blocks were added.
                Assert.Equal(new[] { "Bracket", "Bracket#1" }, vp.Entities.OfType<BlockReference>().Select(b => b.BlockName).OrderBy(n => n));
                Assert.Equal(new[] { "Bracket", "Bracket#1" }, ObjectSelection._PartDetection._lPartDetectionRoot.Select(p => p.PartName).OrderBy(n => n));
                Assert.All(ObjectSelection._PartDetection._lPartDetectionRoot, p => Assert.Equal(2, p.Thickness, 6));
            }
        }

        #endregion

        #region J5 select, filter, delete

        /// <summary>
        /// J5: of two parts, the one clicked in the viewport is reported selected; showing the selected part only hides the
        /// other; deleting it removes its block and its detected part and asks the host for the next item.
        /// </summary>
        [Fact]
        public void PartClickedIsShownAloneThenDeleted()
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, TwoBrackets());
                List<List<string>> lSelections = new List<List<string>>();
                int iNextAfterDelete = 0;
                // Subscribed after the import, so only the click and the delete are recorded.
                os.ViewportSelectionChanged += e => lSelections.Add(e._sValue);
                os.PartDetectionNextItemAfterDeleteChanged += (s, e) => iNextAfterDelete++;

                // On the top face of Bracket2's plate: its y of 0..60, moved by 100, gives
                // 100..160, and z = 2 is the plate's top.
                Click(os, new devDept.Geometry.Point3D(50, 130, 2), MouseButtons.Left);
                // A single selection event, naming only the part clicked.
                Assert.Equal(new[] { "Bracket2" }, Assert.Single(lSelections));

                // Shows the selected part only. Bracket must be hidden and Bracket2 kept visible.
                os.SetDisplaySelectedEntityOnly(true);
                Model vp = os.vObjectSelectionViewport;
                Assert.Equal(new[] { "Bracket2" }, vp.Entities.OfType<BlockReference>().Where(b => b.Visible).Select(b => b.BlockName));

                os.DeleteSelectedBlocks();
                // The filter is switched off after the delete, so the remaining part is visible
                // again for the check below.
                os.SetDisplaySelectedEntityOnly(false);
                // The host is asked once for the next item.
                Assert.Equal(1, iNextAfterDelete);
                // The block definition is removed, not only its reference.
                Assert.False(vp.Blocks.Contains("Bracket2"));
                Assert.Equal(new[] { "Bracket" }, vp.Entities.OfType<BlockReference>().Where(b => b.Visible).Select(b => b.BlockName));
                Assert.Equal("Bracket", Assert.Single(ObjectSelection._PartDetection._lPartDetectionRoot).PartName);
            }
        }

        /// <summary>
        /// J5: in the tree view (part detection switched off) the part clicked and deleted leaves the scene and the tree,
        /// and the next part is selected.
        /// </summary>
        [Fact]
        public void PartDeletedInTheTreeViewLeavesTheTreeAndTheNextIsSelected()
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, TwoBrackets());
                List<string> lButtons = new List<string>();
                os._ButtonChanged += (sName, b) => lButtons.Add(sName + "=" + b);
                // Switches to the tree view. The button event reports it as PartDetection=False.
                os.OSDisplayModeButton();
                Click(os, new devDept.Geometry.Point3D(50, 130, 2), MouseButtons.Left);
                // The click in the viewport selects the matching item in the tree.
                Assert.True(ObjectSelection.Root.All().Single(t => t.Title == "Bracket2").IsSelected);

                os.DeleteSelectedBlocks();

                Model vp = os.vObjectSelectionViewport;
                Assert.Equal(new[] { "PartDetection=False" }, lButtons);
                Assert.Equal(new[] { "Bracket" }, vp.Entities.OfType<BlockReference>().Select(b => b.BlockName));
                Assert.Equal(new[] { "Bracket" }, ObjectSelection.Root.Items.Select(t => t.Title));
                // Once Bracket2 is gone, the remaining part is selected.
                Assert.True(ObjectSelection.Root.Items[0].IsSelected);
            }
        }

        /// <summary>
        /// J5: the tree of the window shows the two parts; the part clicked in the viewport is selected in it, the item
        /// picked in it selects its part, and once that part is deleted the next item is picked.
        /// </summary>
        [Fact]
        public void PartTreeFollowsTheViewportAndSelectsThePartPicked()
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, TwoBrackets());
                TreeView tree = form.treeViewObjects;
                Assert.True(tree.Visible);
                // Nodes[0] is the root, and its children are the parts in the order of the file.
                Assert.Equal(new[] { "Bracket", "Bracket2" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));

                Click(os, new devDept.Geometry.Point3D(50, 130, 2), MouseButtons.Left);
                Assert.Equal("Bracket2", tree.SelectedNode.Text);

                // Setting SelectedNode from code goes through the same selection handling as a
                // pick by the user.
                tree.SelectedNode = tree.Nodes[0].Nodes[0];
                Assert.Equal("Bracket", ObjectSelection.CurrentBlockName);
                // The one item left selected is the part picked in the tree.
                Assert.True(Assert.Single(ObjectSelection.GetLastSelectedItems()).Item.Selected);

                os.DeleteSelectedBlocks();
                // Only Bracket2 is left under the root, and it becomes current.
                Assert.Equal("Bracket2", Assert.Single(tree.Nodes[0].Nodes.Cast<TreeNode>()).Text);
                Assert.Equal("Bracket2", ObjectSelection.CurrentBlockName);
            }
        }

        /// <summary>
        /// J5: the selection box of a part whose block holds faces (repaired) or bodies (exploded into objects), picked again,
        /// is the box of the whole part, the bracket's 105 x 60 x 45 (with the tab before it, 125 x 60 x 45), not of one face or body.
        /// </summary>
        [Theory]
        [InlineData(EditingType.eFix, false)]
        [InlineData(EditingType.eSurfaces, true)]
        public void SelectionBoxOfARestructuredPartIsThePartsBox(EditingType eEditing, bool bTwoBodies)
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, TwoBrackets(bTwoBodies));
                Model vp = os.vObjectSelectionViewport;
                // Bracket is picked in the tree first, so EditSelectedObjects restructures
                // Bracket, not Bracket2.
                form.treeViewObjects.SelectedNode = form.treeViewObjects.Nodes[0].Nodes[0];
                List<TreeItem> lTrees = new List<TreeItem>();
                os.ObjectSelectionTreeChanged += t => lTrees.Add(t);
                Assert.Equal(0, os.EditSelectedObjects(eEditing, EntityLevelType.Block));
                // ObjectSelectionTreeChanged marks the end of the restructuring. The viewport must
                // also be idle before the picks.
                Pump(() => lTrees.Count > 0 && !vp.IsBusy);
                // Picking Bracket2 and then Bracket again forces the selection box to be rebuilt
                // from Bracket's restructured block.
                form.treeViewObjects.SelectedNode = form.treeViewObjects.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Bracket2");
                form.treeViewObjects.SelectedNode = form.treeViewObjects.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Bracket");

                // Without the tab, the bracket's box is 105 x 60 x 45. The tab at x = -20 extends
                // X to 105 + 20 = 125.
                Assert.Equal(bTwoBodies ? "125 x 60 x 45 mm" : "105 x 60 x 45 mm", ViewportManager._BoundingBox._sText);
            }
        }

        #endregion

        #region J6 edit geometry, move parts

        /// <summary>
        /// J6: the selected part exploded into surfaces (the EditObjects work unit) becomes a block placing one block a face,
        /// each face where it was, and the tree is rebuilt on it.
        /// </summary>
        [Fact]
        public void SelectedPartExplodedIntoSurfacesPlacesOneBlockAFace()
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, Bracket(".stp"));
                Model vp = os.vObjectSelectionViewport;
                // The middle of the plate's top face, x 50, y 30, z 2, picks the bracket.
                Click(os, new devDept.Geometry.Point3D(50, 30, 2), MouseButtons.Left);
                List<TreeItem> lTrees = new List<TreeItem>();
                os.ObjectSelectionTreeChanged += t => lTrees.Add(t);

                // Exploded at triangle level. 0 is success, and the work ends asynchronously.
                Assert.Equal(0, os.EditSelectedObjects(EditingType.eSurfaces, EntityLevelType.eTriangles));
                Pump(() => lTrees.Count > 0 && !vp.IsBusy);

                List<string> lFaces = vp.Blocks["Bracket"].Entities.OfType<BlockReference>().Select(b => b.BlockName).ToList();
                // The bracket has 12 faces, so the block must place 12 face blocks.
                Assert.Equal(12, lFaces.Count);
                // Each face block holds exactly one Surface, not a Brep or several faces.
                Assert.All(lFaces, sName => Assert.IsAssignableFrom<Surface>(Assert.Single(vp.Blocks[sName].Entities)));
                // The overall box is unchanged, so every face stayed where it was.
                Assert.Equal(new[] { 105.0, 60, 45 }, Coordinates(vp.Entities.BoxSize));
                // The rebuilt tree lists every face block by name.
                Assert.Equal(12, lTrees.Last().All().Count(t => lFaces.Contains(t.Title)));
            }
        }

        /// <summary>
        /// J6: the selected part whose plate top is modelled as two faces, its surfaces joined (Join surfaces), keeps its
        /// block, now holding its faces with the top face whole.
        /// </summary>
        [Fact]
        public void FacesOfOnePlaneJoinedMakeOneFace()
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, BracketWithSplitTop());
                Model vp = os.vObjectSelectionViewport;
                // x = 20 lies on the first half of the split top, x 0..50.
                Click(os, new devDept.Geometry.Point3D(20, 30, 2), MouseButtons.Left);
                List<TreeItem> lTrees = new List<TreeItem>();
                os.ObjectSelectionTreeChanged += t => lTrees.Add(t);

                // Explode at block level is the Join surfaces job.
                Assert.Equal(0, os.EditSelectedObjects(EditingType.Explode, EntityLevelType.Block));
                Pump(() => lTrees.Count > 0 && !vp.IsBusy);

                List<Surface> lSurfaces = vp.Blocks["Bracket"].Entities.OfType<Surface>().ToList();
                // The split top made 13 faces. Joined, they are back to 12.
                Assert.Equal(12, lSurfaces.Count);
                // The only face lying flat at z = 2, compared exactly as the builder wrote it.
                Surface top = Assert.Single(lSurfaces, f => f.BoxMin.Z == 2 && f.BoxMax.Z == 2);
                // The joined top spans the whole plate, 100 x 60, with no height.
                Assert.Equal(new[] { 100.0, 60, 0 }, Coordinates(top.BoxMax - top.BoxMin));
            }
        }

        /// <summary>
        /// J6: with Move parts on, a right click on nothing leaves the parts shown and pickable; the part clicked then
        /// right-clicked (taken by the manipulator) shows in the toolbar's
        /// move field the translation its X arrow is dragged by, takes the translation typed there and keeps it on the
        /// double-click; the other part, held with a move typed, is let go unmoved when this one is picked in the tree.
        /// </summary>
        [Fact]
        public void PartMovedByTheManipulatorKeepsItsTranslation()
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, TwoBrackets());
                Model vp = os.vObjectSelectionViewport;
                // Turns Move parts on. The status line confirms the mode.
                os.EditGeometryMode = true;
                Assert.StartsWith("Move parts", form.toolStripStatusLabelMessage.Text);
                // (300, 300) lies outside both parts (x up to 105, y up to 160). A right click
                // there must not hide or lock anything.
                Click(os, new devDept.Geometry.Point3D(300, 300, 0), MouseButtons.Right);
                Assert.All(vp.Entities, e => Assert.True(e.Visible && e.Selectable));
                // Found by its tooltip, as the toolbar holds several text fields.
                ToolStripTextBox field = form.tabPageObjectSelection.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripTextBox>().Single(t => t.ToolTipText == "Move x;y;z");
                // Left click picks Bracket2, then the right click hands it to the manipulator.
                Click(os, new devDept.Geometry.Point3D(50, 130, 2), MouseButtons.Left);
                Click(os, new devDept.Geometry.Point3D(50, 130, 2), MouseButtons.Right);
                field.Text = "0;0;30";
                // OnKeyDown is protected and is called by reflection to press Enter, which applies
                // the typed translation.
                typeof(ToolStripControlHost).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(field, new object[] { new KeyEventArgs(Keys.Enter) });
                // Picking Bracket in the tree lets Bracket2 go. The typed 0;0;30 must not be
                // applied, which the final box checks.
                form.treeViewObjects.SelectedNode = form.treeViewObjects.Nodes[0].Nodes[0];
                Assert.StartsWith("Part selected", form.toolStripStatusLabelMessage.Text);
                // Bracket is now given to the manipulator, and the field starts again at 0;0;0.
                Click(os, new devDept.Geometry.Point3D(50, 30, 2), MouseButtons.Right);
                Assert.Equal("0;0;0", field.Text);

                // Two world points 1 mm apart along X at the bracket's box centre (105/2, 60/2,
                // 45/2). Their screen distance gives pixels per mm.
                devDept.Geometry.Point3D s0 = vp.WorldToScreen(new devDept.Geometry.Point3D(52.5, 30, 22.5)), s1 = vp.WorldToScreen(new devDept.Geometry.Point3D(53.5, 30, 22.5));
                // The grab point is 40 pixels along +X from the centre, where the X arrow is
                // taken.
                devDept.Geometry.Point3D pGrab = new devDept.Geometry.Point3D(52.5 + 40 / Math.Sqrt(Math.Pow(s1.X - s0.X, 2) + Math.Pow(s1.Y - s0.Y, 2)), 30, 22.5);
                // A move without a button comes first, as a real pointer reaches the arrow before
                // pressing.
                Mouse(vp, "OnMouseMove", At(vp, pGrab, MouseButtons.None));
                Mouse(vp, "OnMouseDown", At(vp, pGrab, MouseButtons.Left));
                // Dragged to 30 mm past the centre along X.
                Mouse(vp, "OnMouseMove", At(vp, new devDept.Geometry.Point3D(52.5 + 30, 30, 22.5), MouseButtons.Left));
                Mouse(vp, "OnMouseUp", At(vp, new devDept.Geometry.Point3D(52.5 + 30, 30, 22.5), MouseButtons.Left));
                // About 30. The range absorbs the rounding of the mouse positions to whole pixels.
                // Invariant culture because the field writes a dot.
                Assert.InRange(double.Parse(field.Text.Split(';')[0], System.Globalization.CultureInfo.InvariantCulture), 29, 31);
                // Dragging the X arrow leaves Y and Z at 0.
                Assert.EndsWith(";0;0", field.Text);

                // A typed value replaces the dragged one, and the double-click keeps it.
                field.Text = "10;20;0";
                typeof(ToolStripControlHost).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(field, new object[] { new KeyEventArgs(Keys.Enter) });
                Mouse(vp, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
                // Leaving the mode before the box check.
                os.EditGeometryMode = false;

                // Regenerated so the box includes the moved reference.
                vp.Entities.Regen();
                // Bracket moved by (10, 20) spans x 10..115, y 20..80. Bracket2, unmoved, spans x
                // 0..105, y 100..160. Together they give a minimum of (0, 20, 0) and a size of 115
                // x 140 x 45. A Bracket2 raised by 30 would make the height 75.
                Assert.Equal(new[] { 0.0, 20, 0 }, Coordinates(vp.Entities.BoxMin));
                Assert.Equal(new[] { 115.0, 140, 45 }, Coordinates(vp.Entities.BoxSize));
            }
        }

        #endregion

        #region J7 one side

        /// <summary>
        /// J7: an L modelled as two single surfaces, taken whole in one-side mode (validated twice), given a thickness of 2
        /// and converted, becomes in the design a plate, a 90° fold and a flange, all 2 thick.
        /// </summary>
        [Fact]
        public void SingleSurfacesGivenAThicknessAreConvertedToAFoldedPart()
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, OneSidedL());
                Model vp = os.vObjectSelectionViewport;
                // Nothing selected, so the one-side mode takes the whole part.
                ObjectSelection.SetLastSelectedItems(null);
                os.OneSideModeButton();
                // The mode is ready once its faces appear on oneside_layer.
                Pump(() => !vp.IsBusy && vp.Entities.Any(e => e.LayerName == "oneside_layer"));

                // Both validations must succeed. The first stays on the selection and the second
                // validates it.
                Assert.Equal(0, os.OneSideModeValidateSelection(out double dThickness));
                Assert.Equal(0, os.OneSideModeValidateSelection(out dThickness));
                // The thickness is set before the conversion, which gives it to every object.
                os.SetSheetThickness(2);
                os.OneSideModeConvert();
                DesignViewport vDesign = (DesignViewport)ProcSurfaceObjectList.SingleViewportLayout;
                // A ProcessState other than 0 marks the part as converted.
                Pump(() => !vDesign.IsBusy && ObjectSelection.Root.All().Any(t => t.ProcessState != 0));

                List<ProcSurfaceObject> lObjects = ProcSurfaceObjectList.ProcSurfObj;
                // Plate, fold and flange.
                Assert.Equal(3, lObjects.Count);
                Assert.Equal(90, Assert.Single(lObjects, o => o.FoldingObject).Angle, 6);
                Assert.All(lObjects, o => Assert.Equal(2, o.SheetThickness, 6));
            }
        }

        #endregion

        #region J8 convert

        /// <summary>
        /// J8: Convert with nothing selected takes the single part, converts it in the design viewport into the plate, the
        /// fold and the flange, names the design after the part, marks the part converted and opens the edit mode. The
        /// part's thickness becomes the current thickness.
        /// </summary>
        [Fact]
        public void SinglePartConvertedBecomesTheDesignInEditMode()
        {
            using (MainForm form = Open())
            {
                // The settings are cloned before being changed. Ep is set to 3 so that its change
                // to the part's 2 can be seen.
                Settings before = SettingsManager._settings.Clone(), other = before.Clone();
                other.Ep = 3;
                SettingsManager.WriteSettings(other, true);
                Import(form, Bracket(".stp"));
                ObjectSelection.SetLastSelectedItems(null);
                List<string> lButtons = new List<string>();
                form.ucfDesign._ButtonChanged += (sName, b) => lButtons.Add(sName + "=" + b);
                DesignViewport vDesign = (DesignViewport)ProcSurfaceObjectList.SingleViewportLayout;
                // Starting on Object Selection, so the switch to Design is the conversion's doing.
                form.tabControlMain.SelectedTab = form.tabPageObjectSelection;

                form.ucfObjectSelection.ConvertButton();
                Pump(() => !vDesign.IsBusy && ObjectSelection.Root.All().Any(t => t.ProcessState != 0));
                Assert.Same(form.tabPageDesign, form.tabControlMain.SelectedTab);
                Assert.True(form.tabPageDesign.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == "Measure").Available);

                List<ProcSurfaceObject> lObjects = ProcSurfaceObjectList.ProcSurfObj;
                Assert.Equal(3, lObjects.Count);
                ProcSurfaceObject fold = Assert.Single(lObjects, o => o.FoldingObject);
                // The radius is read from the part (3), not taken from the settings.
                Assert.Equal(3, fold.Radius, 6);
                Assert.Equal(90, fold.Angle, 6);
                // The design file is named after the part's block.
                Assert.Equal("Bracket", ViewportManager._viewportDesign_FileName.GetFilenameWithoutDirectoryAndExtension());
                Assert.Equal(1, ObjectSelection.Root.All().Single(t => t.Title == "Bracket").ProcessState);
                Assert.Contains("Edit=True", lButtons);
                // The current thickness follows the converted part, 2, not the 3 set above.
                Assert.Equal(2, SettingsManager._settings.Ep);
                // The settings from before the test are put back.
                SettingsManager.WriteSettings(before, true);
            }
        }

        /// <summary>
        /// J8, J31: an L and a Z of sharp folds (plates meeting at a corner, no bend cylinder) converted and unfolded: the
        /// .pli gives their folds of radius 0 and the Unfold tab shows their flat, no NaN, one outline (its contour lines add
        /// up to its perimeter) as long as the inner legs (40 and 30; 40, 28 and 38) and 0.236 a fold give.
        /// </summary>
        [Theory]
        [InlineData(false, "90 R=0", 70.2356)]
        [InlineData(true, "-90 R=0, 90 R=0", 106.4712)]
        public void SharpFoldedPartConvertedUnfoldsToItsFlat(bool bZ, string sFolds, double dLength)
        {
            using (MainForm form = Open())
            {
                Import(form, SharpFolds(bZ));
                ObjectSelection.SetLastSelectedItems(null);
                DesignViewport vDesign = (DesignViewport)ProcSurfaceObjectList.SingleViewportLayout;
                form.ucfObjectSelection.ConvertButton();
                Pump(() => !vDesign.IsBusy && ObjectSelection.Root.All().Any(t => t.ProcessState != 0));
                form.ucfUnfold.Unfold();

                string sPli = ViewportManager._viewportDesign_FileName.GetFullFilenameWithoutExtension() + ".pli";
                // Each .pli line starts with the angle and R=. The first two fields are kept. For
                // the Z, the first fold turns the other way, giving -90.
                Assert.Equal(sFolds, string.Join(", ", File.ReadAllLines(sPli).Select(l => string.Join(" ", l.Split(' ').Take(2)))));
                // vUnfoldViewport is private and is read by reflection.
                Model vUnfold = (Model)typeof(UCFUnfold).GetField("vUnfoldViewport", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form.ucfUnfold);
                List<double> lX = vUnfold.Entities.OfType<ICurve>().SelectMany(c => new[] { c.StartPoint.X, c.EndPoint.X }).ToList();
                // Checked before the extent, so a NaN is reported as such.
                Assert.DoesNotContain(lX, double.IsNaN);
                // For the L, 40 + 30 + 0.236 = 70.236. For the Z, 40 + 28 + 38 + 2 x 0.236 =
                // 106.471.
                Assert.Equal(dLength, lX.Max() - lX.Min(), 3);
                // One closed outline 30 wide: 2 x length + 2 x 30.
                Assert.Equal(2 * dLength + 60, vUnfold.Entities.Where(e => e.LayerName == "Contour").Sum(e => ((ICurve)e).Length()), 3);
            }
        }

        #endregion

        #region J9 protective film

        /// <summary>
        /// J9: the protective film mode on the selected part shows its faces with the film on the side of the smallest
        /// fold radius (the inside, where the plate's top face is); the bottom face clicked puts the film on the other
        /// side, which the part then reports as turned over.
        /// </summary>
        [Fact]
        public void FilmSideClickedMovesTheFilmToTheOtherSideOfThePart()
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, Bracket(".stp"));
                Model vp = os.vObjectSelectionViewport;
                // The top face picks the bracket before the film mode starts on it.
                Click(os, new devDept.Geometry.Point3D(50, 30, 2), MouseButtons.Left);
                os.ProtectiveFilmButton();
                Pump(() => !vp.IsBusy && vp.Entities.Any(e => e.LayerName == "oneside_layer"));
                List<Surface> lFaces = vp.Entities.OfType<Surface>().Where(f => f.LayerName == "oneside_layer").ToList();
                // Top and bottom are told apart by their exact z, as written.
                Surface top = lFaces.Single(f => f.BoxMin.Z == 2 && f.BoxMax.Z == 2);
                Surface bottom = lFaces.Single(f => f.BoxMax.Z == 0);
                // GetPartInformations reads the current block, so it is pointed at Bracket.
                ObjectSelection.CurrentBlockName = "Bracket";
                ObjectSelection.GetPartInformations(out int iQuantity, out bool bTopFilm);
                // The film starts on the top face, the inside of the fold.
                Assert.Equal(new[] { true, false }, new[] { IsFilm(top), IsFilm(bottom) });

                // From below, the click at z = 0 hits the bottom face.
                vp.SetView(viewType.Bottom);
                vp.ZoomFit();
                Click(os, new devDept.Geometry.Point3D(50, 30, 0), MouseButtons.Left);
                ObjectSelection.GetPartInformations(out iQuantity, out bool bBottomFilm);
                Assert.Equal(new[] { false, true }, new[] { IsFilm(top), IsFilm(bottom) });
                // The turned-over flag changes with the film side.
                Assert.NotEqual(bTopFilm, bBottomFilm);

                // Back on top, a click on the top face, then the mode is left before converting.
                vp.SetView(viewType.Top);
                vp.ZoomFit();
                Click(os, new devDept.Geometry.Point3D(50, 30, 2), MouseButtons.Left);
                os.ProtectiveFilmButton();
                DesignViewport vDesign = (DesignViewport)ProcSurfaceObjectList.SingleViewportLayout;
                os.ConvertButton();
                Pump(() => !vDesign.IsBusy && ObjectSelection.Root.All().Any(t => t.ProcessState != 0));
                ProcSurfaceObject plate = ProcSurfaceObjectList.ProcSurfObj[0];
                // The plate's contour lies on the top face, z = 2.
                Assert.Equal(2, plate.ExtContourOrig.Edges[0].P0.Z, 6);
                // With the film on side 0, the depth runs down from z = 2 to 0. On side 1 it runs
                // up.
                Assert.Equal(plate.ProtectiveFilm == 0 ? -1 : 1, Math.Sign(plate.DepthDirection.Z));
            }
        }

        /// <summary>
        /// J9: the film side clicked in the Design tab is the one the part carries, as in Object Selection: the bracket converted
        /// with the film on its top face (side 0) keeps it when that face is clicked in the Design tab; its bottom face turns it over.
        /// </summary>
        [Fact]
        public void FilmSideClickedInTheDesignTabIsTheSideTheConvertedPartCarries()
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, Bracket(".stp"));
                devDept.Geometry.Point3D pTop = new devDept.Geometry.Point3D(50, 30, 2);
                Click(os, pTop, MouseButtons.Left);
                os.ProtectiveFilmButton();
                Pump(() => !os.vObjectSelectionViewport.IsBusy && os.vObjectSelectionViewport.Entities.Any(e => e.LayerName == "oneside_layer"));
                // A second click on the same top face, then the mode is left. The film stays on
                // side 0.
                Click(os, pTop, MouseButtons.Left);
                os.ProtectiveFilmButton();
                DesignViewport vDesign = (DesignViewport)ProcSurfaceObjectList.SingleViewportLayout;
                os.ConvertButton();
                Pump(() => !vDesign.IsBusy && ObjectSelection.Root.All().Any(t => t.ProcessState != 0));
                ProcSurfaceObject plate = ProcSurfaceObjectList.ProcSurfObj[0];
                Assert.Equal(0, plate.ProtectiveFilm);

                // The Design tab's own film mode, clicked on the same faces.
                form.ucfDesign.ProtectiveFilmButton();
                Click(vDesign, pTop, MouseButtons.Left);
                Assert.Equal(0, plate.ProtectiveFilm);
                // Seen from below, the bottom face is hit, and it turns the film over.
                vDesign.SetView(viewType.Bottom);
                vDesign.ZoomFit();
                Click(vDesign, new devDept.Geometry.Point3D(50, 30, 0), MouseButtons.Left);
                Assert.Equal(1, plate.ProtectiveFilm);
            }
        }

        /// <summary>
        /// J9, J31: a bent part opened in the Design tab, the film clicked on the top face of its plate (inside its fold), is
        /// unfolded four times: each gives the fold 90 in its .pli and leaves the film on that face, where the .luf names it.
        /// </summary>
        [Fact]
        public void FilmClickedInTheDesignTabStaysOnItsFaceThroughRepeatedUnfolds()
        {
            using (MainForm form = Open())
            {
                string sLuf = Path.Combine(Path.GetTempPath(), "OSFilmBent.luf");
                new BentPart(2, 2, true);
                // The part is written to a .luf and opened back through the Design tab's import.
                ProcSurfaceObjectList.SerializeToXMLFile(sLuf);
                form.ucfDesign.ResetViewport();
                form.ucfDesign.LauchImportFromFileType(new List<string> { sLuf }, false, false, false, false);
                form.ucfDesign.ProtectiveFilmButton();
                Click((DesignViewport)ProcSurfaceObjectList.SingleViewportLayout, new devDept.Geometry.Point3D(100, 50, 2), MouseButtons.Left);
                List<string> lUnfolds = new List<string>();
                for (int i = 0; i < 4; i++)
                {
                    form.ucfUnfold.Unfold();
                    ProcSurfaceObject plate = ProcSurfaceObjectList.ProcSurfObj[0];
                    // The film's z is the plate edge's z, plus the depth when the film is on side
                    // 1. It must stay 2 at each pass.
                    double dFilmZ = plate.OrigEdgeP1.Z + (plate.ProtectiveFilm == 1 ? plate.DepthDirection.Z : 0);
                    // The .pli is written beside the .luf. Its first field is the fold angle.
                    lUnfolds.Add(File.ReadAllLines(Path.ChangeExtension(sLuf, ".pli"))[0].Split(' ')[0] + " film z=" + dFilmZ);
                }

                // Four equal lines: repeated unfolds neither flip the fold nor move the film.
                Assert.Equal(Enumerable.Repeat("90 film z=2", 4), lUnfolds);
            }
        }

        /// <summary>
        /// J9, J31: the film clicked on a face, the part converted and unfolded: its .pli gives a fold 90 with the film inside
        /// the bend, -90 outside, whether the bracket is built on its plate (top or bottom face clicked) or on its flange
        /// (face x = 103 or 105); a Z, its second fold turning the other way, gets one fold of each sign.
        /// </summary>
        [Theory]
        [InlineData(false, viewType.Top, 50, 2, "90")]
        [InlineData(false, viewType.Bottom, 50, 0, "-90")]
        [InlineData(false, viewType.Left, 103, 25, "90")]
        [InlineData(false, viewType.Right, 105, 25, "-90")]
        [InlineData(true, viewType.Top, 50, 2, "90 -90")]
        public void FilmInsideTheBendGivesAPositiveFoldWhicheverFaceThePartIsBuiltOn(bool bZ, viewType eView, double dX, double dZ, string sSigns)
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, bZ ? ZBracket() : Bracket(".stp"));
                Model vp = os.vObjectSelectionViewport;
                // The top face picks the part before the film mode.
                Click(os, new devDept.Geometry.Point3D(50, 30, 2), MouseButtons.Left);
                os.ProtectiveFilmButton();
                Pump(() => !vp.IsBusy && vp.Entities.Any(e => e.LayerName == "oneside_layer"));
                // The view is chosen so the click below hits the face of the case, its x and z
                // given by the data.
                vp.SetView(eView);
                vp.ZoomFit();
                Click(os, new devDept.Geometry.Point3D(dX, 30, dZ), MouseButtons.Left);
                // The mode is left before converting, so the film is on the face clicked.
                os.ProtectiveFilmButton();
                DesignViewport vDesign = (DesignViewport)ProcSurfaceObjectList.SingleViewportLayout;
                os.ConvertButton();
                Pump(() => !vDesign.IsBusy && ObjectSelection.Root.All().Any(t => t.ProcessState != 0));
                form.ucfUnfold.Unfold();

                string sPli = ViewportManager._viewportDesign_FileName.GetFullFilenameWithoutExtension() + ".pli";
                // The first field of each line is the fold angle. Several folds are joined by a
                // space.
                Assert.Equal(sSigns, string.Join(" ", File.ReadAllLines(sPli).Select(l => l.Split(' ')[0])));
            }
        }

        private static bool IsFilm(Entity face)
        {
            // The ARGB values are compared, as Color equality also compares how the colour was
            // named.
            return face.Color.ToArgb() == CustomColor._cProtectiveFilmColor.ToArgb();
        }

        #endregion

        #region J10 welding

        /// <summary>
        /// J10: in welding mode a face of a tab standing on the bracket's end (an edge they share) or inside its plate (a
        /// T joint), then the bracket's top face, clicked with the mouse, are welded along their common line: the pair is
        /// kept, counted on both parts and its bead drawn on the welding layer; the bead clicked and deleted takes the weld
        /// away.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(40)]
        public void TwoFacesClickedAreWeldedAlongTheirCommonEdge(double dTabX)
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                // With x = 0 the tab stands on the bracket's end, sharing its edge. With x = 40 it
                // stands inside the plate.
                Import(form, BracketAndTab(dTabX));
                Model vp = os.vObjectSelectionViewport;
                List<string> lStatus = new List<string>();
                // Subscribed before the mode is entered, so its first message is also recorded.
                os.statusBar += e => lStatus.Add(e.MessageName);
                os.WeldingModeButton();

                vp.SetView(viewType.Left);
                vp.ZoomFit();
                // From the left, (x, 30, 15) is on the tab's face, the tab rising from z = 2 to
                // 30.
                Click(os, new devDept.Geometry.Point3D(dTabX, 30, 15), MouseButtons.Left);
                vp.SetView(viewType.Top);
                vp.ZoomFit();
                // The plate's top face, the second face of the pair.
                Click(os, new devDept.Geometry.Point3D(50, 30, 2), MouseButtons.Left);
                os.WeldingModeButton();

                Assert.Equal(new[] { "", "UserInfoWelding1", "UserInfoWelding2", "UserInfoObjectSelection0" }, lStatus);
                UnfoldFileFormat.WeldingObjectsPair weld = Assert.Single(UnfoldFileFormat.AI.AIManager.Welding);
                Assert.True(weld.Involves("Bracket") && weld.Involves("Tab"));
                // The bead is drawn in a block placed on the welding layer.
                BlockReference br = Assert.Single(vp.Entities.OfType<BlockReference>(), b => b.LayerName == ViewportManager._sWeldingLayerName);
                Brep bead = Assert.Single(vp.Blocks[br.BlockName].Entities.OfType<Brep>());
                // Regenerated so the box is valid.
                bead.Regen(0.01);
                // The bead runs the whole width, y 0..60.
                Assert.Equal(new[] { 0.0, 60 }, new[] { Math.Round(bead.BoxMin.Y, 3), Math.Round(bead.BoxMax.Y, 3) });
                // The weld is counted once on each of the two parts.
                Assert.All(ObjectSelection._PartDetection._lPartDetectionRoot, p => Assert.Equal(1, p.WeldingCount));

                // The middle of the bead on top, clicked out of the mode, selects it.
                Click(os, new devDept.Geometry.Point3D((bead.BoxMin.X + bead.BoxMax.X) / 2, 30, bead.BoxMax.Z), MouseButtons.Left);
                os.DeleteSelectedBlocks();
                Assert.Empty(UnfoldFileFormat.AI.AIManager.Welding);
                // The bead block is emptied, not removed.
                Assert.Empty(vp.Blocks[br.BlockName].Entities);
                Assert.All(ObjectSelection._PartDetection._lPartDetectionRoot, p => Assert.Equal(0, p.WeldingCount));
            }
        }

        /// <summary>
        /// J10: each contact line between two parts is welded once. The tab's face and the bracket's top face clicked twice
        /// give one weld; a Shift+click on the tab then adds only the rest of the tab's outline on the plate: the weld lines
        /// together are as long as that outline, 2 x (60 + 2), each with one bead drawn.
        /// </summary>
        [Fact]
        public void EachContactLineIsWeldedOnce()
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, BracketAndTab(40));
                Model vp = os.vObjectSelectionViewport;
                os.WeldingModeButton();
                // The same pair twice. The second must add nothing.
                for (int i = 0; i < 2; i++)
                {
                    vp.SetView(viewType.Left);
                    vp.ZoomFit();
                    Click(os, new devDept.Geometry.Point3D(40, 30, 15), MouseButtons.Left);
                    vp.SetView(viewType.Top);
                    vp.ZoomFit();
                    Click(os, new devDept.Geometry.Point3D(50, 30, 2), MouseButtons.Left);
                }
                Assert.Single(UnfoldFileFormat.AI.AIManager.Welding);
                vp.SetView(viewType.Left);
                vp.ZoomFit();
                // Shift is held only for this click, so later clicks are plain.
                Shift(true);
                Click(os, new devDept.Geometry.Point3D(40, 30, 15), MouseButtons.Left);
                Shift(false);
                Pump(() => !vp.IsBusy);
                os.WeldingModeButton();

                List<ICurve> lLines = UnfoldFileFormat.AI.AIManager.Welding.SelectMany(w => w.WeldingCurves).ToList();
                // The tab's foot is a 2 x 60 outline: 2 x (60 + 2) = 124, with no line counted
                // twice.
                Assert.Equal(124, lLines.Sum(c => c.Length()), 6);
                // One bead for each weld line.
                Assert.Equal(lLines.Count, vp.Entities.OfType<BlockReference>().Where(b => b.LayerName == ViewportManager._sWeldingLayerName).Sum(b => vp.Blocks[b.BlockName].Entities.Count));
            }
        }

        /// <summary>
        /// J10: the same two faces clicked again add no weld, and the status then asks for a first face again instead of
        /// saying a welding was added.
        /// </summary>
        [Fact]
        public void SameFacesClickedAgainSayNoWeldingAdded()
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, BracketAndTab(40));
                Model vp = os.vObjectSelectionViewport;
                List<string> lStatus = new List<string>();
                os.WeldingModeButton();
                // Subscribed after entering the mode, so only the clicks' messages are recorded.
                os.statusBar += e => lStatus.Add(e.MessageName);
                for (int i = 0; i < 2; i++)
                {
                    vp.SetView(viewType.Left);
                    vp.ZoomFit();
                    Click(os, new devDept.Geometry.Point3D(40, 30, 15), MouseButtons.Left);
                    vp.SetView(viewType.Top);
                    vp.ZoomFit();
                    Click(os, new devDept.Geometry.Point3D(50, 30, 2), MouseButtons.Left);
                }

                // The third click asks for a second face again, and the fourth shows the no-weld
                // message.
                Assert.Equal(new[] { "UserInfoWelding1", "UserInfoWelding2", "UserInfoWelding1", "UserInfoWelding0" }, lStatus);
            }
        }

        /// <summary>
        /// J10: a Shift+click on the tab welds each side of its foot apart (60, 60, 2, 2 mm); out of the welding mode
        /// the bead of the side x = 42 clicked and deleted takes that weld away alone, drawn and kept.
        /// </summary>
        [Fact]
        public void BeadClickedAmongOthersIsDeletedAlone()
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, BracketAndTab(40));
                Model vp = os.vObjectSelectionViewport;
                os.WeldingModeButton();
                vp.SetView(viewType.Left);
                vp.ZoomFit();
                Shift(true);
                Click(os, new devDept.Geometry.Point3D(40, 30, 15), MouseButtons.Left);
                Shift(false);
                Pump(() => !vp.IsBusy);
                os.WeldingModeButton();
                // One weld for each side of the foot: 60, 60, 2, 2.
                Assert.Equal(4, UnfoldFileFormat.AI.AIManager.Welding.Count());

                vp.SetView(viewType.Top);
                vp.ZoomFit();
                // 1.5 out from the tab's side x = 42 and 1.5 above the top z = 2, on that side's
                // bead.
                Click(os, new devDept.Geometry.Point3D(43.5, 30, 3.5), MouseButtons.Left);
                os.DeleteSelectedBlocks();

                List<ICurve> lLines = UnfoldFileFormat.AI.AIManager.Welding.SelectMany(w => w.WeldingCurves).ToList();
                // 124 - 60 = 64: only the x = 42 side is gone.
                Assert.Equal(64, lLines.Sum(c => c.Length()), 6);
                Assert.DoesNotContain(lLines, c => Math.Round(c.StartPoint.X, 3) == 42 && Math.Round(c.EndPoint.X, 3) == 42);
                List<Entity> lBeads = vp.Entities.OfType<BlockReference>().Where(b => b.LayerName == ViewportManager._sWeldingLayerName).SelectMany(b => vp.Blocks[b.BlockName].Entities).ToList();
                // Four beads less the one deleted.
                Assert.Equal(3, lBeads.Count);
                // Each bead is regenerated before its box is read.
                Assert.DoesNotContain(lBeads, e => { e.Regen(0.01); return Math.Round(e.BoxMin.X, 3) == 42; });
            }
        }

        #endregion

        #region J11 measure

        /// <summary>
        /// J11: in measure mode, in the view the import leaves, two corners of the plate picked with the mouse, then the
        /// place of the dimension, leave on the measure layer a dimension of their distance, 100.
        /// </summary>
        [Fact]
        public void TwoCornersPickedInMeasureModeAreDimensioned()
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, Bracket(".stp"));
                Model vp = os.vObjectSelectionViewport;
                List<string> lStatus = new List<string>();
                os.statusBar += e => lStatus.Add(e.MessageName);
                os.MeasureModeButton();
                // Measure mode sets the viewport up asynchronously.
                Pump(() => !vp.IsBusy);

                // Two top corners 100 apart along the plate's edge, then the place of the
                // dimension, 20 out.
                Click(os, new devDept.Geometry.Point3D(0, 0, 2), MouseButtons.Left);
                Click(os, new devDept.Geometry.Point3D(100, 0, 2), MouseButtons.Left);
                Click(os, new devDept.Geometry.Point3D(50, -20, 2), MouseButtons.Left);

                Assert.Equal(new[] { "UserInfoObjectSelectionMeasure1", "UserInfoObjectSelectionMeasure1", "UserInfoObjectSelectionMeasure2", "UserInfoObjectSelectionMeasure1" }, lStatus);
                Dimension dim = Assert.Single(vp.Entities.OfType<Dimension>(), d => d.LayerName == "meshmeasure_layer");
                // The value is the last text of the dimension's curves, with two decimals.
                Assert.Equal("100.00", dim.ConvertToCurves(vp).OfType<Text>().Last().TextString);
            }
        }

        /// <summary>
        /// J11: after the view is turned with the middle button, the plate's 100 edge still measures 100 (no projection on the
        /// screen plane).
        /// </summary>
        [Fact]
        public void EdgeMeasuredAfterTheViewIsTurnedKeepsItsLength()
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, Bracket(".stp"));
                Model vp = os.vObjectSelectionViewport;
                os.MeasureModeButton();
                Pump(() => !vp.IsBusy);
                // A middle-button drag of (40, 30) pixels turns the view. The coordinates are
                // client pixels.
                Mouse(vp, "OnMouseDown", new MouseEventArgs(MouseButtons.Middle, 1, 300, 200, 0));
                Mouse(vp, "OnMouseMove", new MouseEventArgs(MouseButtons.Middle, 0, 340, 230, 0));
                Mouse(vp, "OnMouseUp", new MouseEventArgs(MouseButtons.Middle, 1, 340, 230, 0));

                // Click projects through the turned view, so the picks still hit the same corners.
                Click(os, new devDept.Geometry.Point3D(0, 0, 2), MouseButtons.Left);
                Click(os, new devDept.Geometry.Point3D(100, 0, 2), MouseButtons.Left);
                Click(os, new devDept.Geometry.Point3D(50, -20, 2), MouseButtons.Left);

                Dimension dim = Assert.Single(vp.Entities.OfType<Dimension>(), d => d.LayerName == "meshmeasure_layer");
                Assert.Equal("100.00", dim.ConvertToCurves(vp).OfType<Text>().Last().TextString);
            }
        }

        #endregion

        #region J12 export

        /// <summary>
        /// J12: of two parts, the selected one exported as STEP, IGES or STL (each through its writer) is read back with its
        /// size; the DWG export is the 2D projection of the whole view (here the top view of both parts).
        /// </summary>
        [Theory]
        [InlineData(".stp", 1, 105, 60, 45)]
        [InlineData(".igs", 0, 105, 60, 45)]
        [InlineData(".stl", 3, 105, 60, 45)]
        [InlineData(".dwg", 2, 105, 160, 0)]
        public void SelectedPartExportedIsReadBackWithItsSize(string sExtension, int iFileType, double dX, double dY, double dZ)
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, TwoBrackets());
                Model vp = os.vObjectSelectionViewport;
                // From the top. The DWG export projects this view, so it reads 105 x 160 (y
                // 0..160) with no height.
                vp.SetView(viewType.Top);
                vp.ZoomFit();
                // Picks Bracket2, the selected part exported.
                Click(os, new devDept.Geometry.Point3D(50, 130, 2), MouseButtons.Left);
                string sFile = Path.Combine(Path.GetTempPath(), "OSExported" + sExtension);
                // The old file is deleted, so the wait on File.Exists sees the new one.
                File.Delete(sFile);

                // The file type codes as the data pairs them: .igs 0, .stp 1, .dwg 2, .stl 3.
                Assert.Equal(0, os.Export(sFile, iFileType));
                Pump(() => !vp.IsBusy && File.Exists(sFile));

                ReadFileAsync reader = sExtension == ".stp" ? new ReadSTEP(sFile) : sExtension == ".igs" ? new ReadIGES(sFile, false)
                    : sExtension == ".stl" ? new ReadSTL(sFile) : (ReadFileAsync)new ReadAutodesk(sFile);
                reader.DoWork();
                Model model = new Model();
                reader.AddToScene(model);
                model.Entities.Regen();
                // One part, 105 x 60 x 45, except the DWG, which holds both parts flat.
                Assert.Equal(new[] { dX, dY, dZ }, Coordinates(model.Entities.BoxSize));
            }
        }

        /// <summary>
        /// J6, J12: the part scaled by 2 in the toolbar's Scale field (Enter, then a double-click) is exported at twice its size,
        /// 210 x 120 x 90, picked in the tree (Export...) and by Export parts to STEP; so is the bracket's body of a part of two
        /// bodies exploded into objects, the body picked alone in the tree.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PartScaledByTheScaleFieldIsExportedAtItsScaledSize(bool bBody)
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, bBody ? TwoBrackets(true) : Bracket(".stp"));
                Model vp = os.vObjectSelectionViewport;
                if (bBody)
                {
                    // Bracket is picked and exploded into objects, so its two bodies get nodes of
                    // their own.
                    form.treeViewObjects.SelectedNode = form.treeViewObjects.Nodes[0].Nodes[0];
                    Assert.Equal(0, os.EditSelectedObjects(EditingType.eSurfaces, EntityLevelType.Block));
                    // Done once a part node has children.
                    Pump(() => form.treeViewObjects.Nodes[0].Nodes.Cast<TreeNode>().Any(n => n.Nodes.Count > 0) && !vp.IsBusy);
                }
                os.EditGeometryMode = true;
                Click(os, new devDept.Geometry.Point3D(50, 30, 2), MouseButtons.Left);
                // Left click picks the part, and the right click gives it to the manipulator.
                Click(os, new devDept.Geometry.Point3D(50, 30, 2), MouseButtons.Right);
                ToolStripTextBox field = form.tabPageObjectSelection.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripTextBox>().Single(t => t.ToolTipText == "Scale x;y;z");
                // Doubles each axis: 105 x 60 x 45 becomes 210 x 120 x 90.
                field.Text = "2;2;2";
                typeof(ToolStripControlHost).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(field, new object[] { new KeyEventArgs(Keys.Enter) });
                // The double-click keeps the scale.
                Mouse(vp, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
                os.EditGeometryMode = false;
                // With two bodies, the bracket's body node under Bracket is picked, not the whole
                // part.
                form.treeViewObjects.SelectedNode = bBody ? form.treeViewObjects.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Bracket").Nodes[0] : form.treeViewObjects.Nodes[0].Nodes[0];
                // The file the per-part export is expected to write for the pick.
                string sFile = Path.Combine(Path.GetTempPath(), "OSScaled.stp"), sPart = Path.Combine(Path.GetTempPath(), bBody ? "Bracket_1.stp" : "Bracket.stp");
                // Both are deleted, so each wait sees a fresh file.
                File.Delete(sFile);
                File.Delete(sPart);

                Assert.Equal(0, os.Export(sFile, 1));
                Pump(() => !vp.IsBusy && File.Exists(sFile));
                os.ExportPartsToStepFiles();
                Pump(() => !vp.IsBusy && File.Exists(sPart));

                foreach (string s in new[] { sFile, sPart })
                {
                    ReadSTEP reader = new ReadSTEP(s);
                    reader.DoWork();
                    Model model = new Model();
                    reader.AddToScene(model);
                    model.Entities.Regen();
                    // Both files carry the scale.
                    Assert.Equal(new[] { 210.0, 120, 90 }, Coordinates(model.Entities.BoxSize));
                }
            }
        }

        /// <summary>
        /// J6, J12: of two parts, the one picked in the tree, exploded into objects or surfaces or repaired, picked again and
        /// exported as STEP or IGES is read back as the part it is: its faces and its size (with a second body, a tab 20 before
        /// the bracket, 18 faces, 125 long).
        /// </summary>
        [Theory]
        [InlineData(EditingType.eSurfaces, EntityLevelType.Block, false, ".stp")]
        [InlineData(EditingType.eFix, EntityLevelType.Block, false, ".stp")]
        [InlineData(EditingType.eSurfaces, EntityLevelType.Block, true, ".stp")]
        [InlineData(EditingType.eSurfaces, EntityLevelType.Block, true, ".igs")]
        [InlineData(EditingType.eSurfaces, EntityLevelType.eTriangles, false, ".stp")]
        [InlineData(EditingType.eSurfaces, EntityLevelType.eTriangles, false, ".igs")]
        public void PartRestructuredThenExportedIsReadBackWhole(EditingType eEditing, EntityLevelType eLevel, bool bTwoBodies, string sExtension)
        {
            using (MainForm form = Open())
            {
                UCFObjectSelection os = form.ucfObjectSelection;
                Import(form, TwoBrackets(bTwoBodies));
                Model vp = os.vObjectSelectionViewport;
                // Bracket is picked so the edit acts on it and not on Bracket2.
                form.treeViewObjects.SelectedNode = form.treeViewObjects.Nodes[0].Nodes[0];
                List<TreeItem> lTrees = new List<TreeItem>();
                os.ObjectSelectionTreeChanged += t => lTrees.Add(t);
                Assert.Equal(0, os.EditSelectedObjects(eEditing, eLevel));
                Pump(() => lTrees.Count > 0 && !vp.IsBusy);
                form.treeViewObjects.SelectedNode = form.treeViewObjects.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Bracket");
                string sFile = Path.Combine(Path.GetTempPath(), "OSRestructured" + sExtension);
                File.Delete(sFile);

                // 1 for STEP and 0 for IGES, as in the export test.
                Assert.Equal(0, os.Export(sFile, sExtension == ".stp" ? 1 : 0));
                Pump(() => !vp.IsBusy && File.Exists(sFile));

                ReadFileAsync reader = sExtension == ".stp" ? new ReadSTEP(sFile) : (ReadFileAsync)new ReadIGES(sFile, false);
                reader.DoWork();
                Model model = new Model();
                reader.AddToScene(model);
                model.Entities.Regen();
                // Faces counted over blocks and top-level entities, each Brep split into its
                // surfaces. The tab adds 6 to the bracket's 12, making 18.
                Assert.Equal(bTwoBodies ? 18 : 12, model.Blocks.SelectMany(b => b.Entities).Concat(model.Entities).Sum(e => e is Brep b ? b.ConvertToSurfaces().Length : e is Surface ? 1 : 0));
                // The tab at x = -20 lengthens X from 105 to 125.
                Assert.Equal(new[] { bTwoBodies ? 125.0 : 105, 60, 45 }, Coordinates(model.Entities.BoxSize));
            }
        }

        /// <summary>J25, J26: the part converted from a file, with an earlier design left in trim mode, starts the history (Undo keeps it); trimmed by a
        /// plane across it, it is given back by Undo and trimmed again by Redo.</summary>
        [Fact]
        public void ConvertedPartTrimmedByAPlaneIsGivenBackByUndo()
        {
            using (MainForm form = Open())
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext()); // the conversions end on the window's thread, as in the program
                DesignViewport v = (DesignViewport)ProcSurfaceObjectList.SingleViewportLayout;
                // An earlier design is put in the window's design viewport and left in trim mode.
                new BentPart(2, 2);
                ProcSurfaceObjectList.SingleViewportLayout = v;
                ProcSurfaceObjectList.RefreshGeometry(true);
                form.ucfDesign.TrimModeButton();
                Import(form, Bracket(".stp"));
                form.ucfObjectSelection.ConvertButton();
                Pump(() => !v.IsBusy && ObjectSelection.Root.All().Any(t => t.ProcessState != 0));
                // Undo must stop at the converted part, whose Y reaches 60.
                form.ucfDesign.UndoButton();
                Assert.Equal(60, ProcSurfaceObjectList.ComputeMainBoundingBox()._pB.Y, 6);
                ProcSurfaceObject plate = ProcSurfaceObjectList.ProcSurfObj[0];
                // Half a unit along the plate from the middle of its edge, on the plate.
                Point3D pPlate = new Segment3D(plate.OrigEdgeP1, plate.OrigEdgeP2).MidPoint + plate.Direction * 0.5;
                form.ucfDesign.TrimModeButton();
                // The second point is clicked twice, after the first.
                foreach (Point3D p in new[] { pPlate, pPlate + plate.Direction * 0.2, pPlate + plate.Direction * 0.2 })
                {
                    Thread.Sleep(60); // the design tab handles one move each 50 ms
                    Click(v, p, MouseButtons.Left);
                }
                Pump(() => !v.IsBusy);
                // Trimmed, the part no longer reaches 59.
                Assert.True(ProcSurfaceObjectList.ComputeMainBoundingBox()._pB.Y < 59);

                form.ucfDesign.UndoButton();
                Assert.Equal(60, ProcSurfaceObjectList.ComputeMainBoundingBox()._pB.Y, 6);
                form.ucfDesign.RedoButton();
                Assert.True(ProcSurfaceObjectList.ComputeMainBoundingBox()._pB.Y < 59);
            }
        }

        #endregion

        #region Helpers

        /// <summary>The main window shown; a message box it opens is closed at once (a failing job then fails its test instead of waiting).</summary>
        private static MainForm Open()
        {
            Program.ReadSettings();
            MainForm form = new MainForm(new string[0]);
            // Every 50 ms any modal dialog is closed with OK.
            System.Windows.Forms.Timer guard = new System.Windows.Forms.Timer { Interval = 50 };
            guard.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.DialogResult = DialogResult.OK);
            guard.Start();
            // The timer goes with the form.
            form.Disposed += (s, e) => guard.Dispose();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>Imports a file as the toolbar's Import button does (the dialog's OK) and waits for the part detection.</summary>
        private static void Import(MainForm form, string sFile)
        {
            form.ucfDesign.LauchImportFromFileType(new List<string> { sFile }, false, false, true, false);
            // The import ends asynchronously, once the part detection is set and the viewport
            // idle.
            Pump(() => ObjectSelection._PartDetection != null && !form.ucfObjectSelection.vObjectSelectionViewport.IsBusy);
        }

        private static void Pump(Func<bool> done)
        {
            // 600 rounds of 20 ms give about 12 s before the assert fails.
            for (int i = 0; i < 600 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
            // One more pump runs what the finished work queued.
            Application.DoEvents();
        }

        /// <summary>Clicks (down and up) at the screen point of a world point through the viewport's own mouse handling.</summary>
        private static void Click(UCFObjectSelection os, devDept.Geometry.Point3D p, MouseButtons eButton)
        {
            Click(os.vObjectSelectionViewport, p, eButton);
        }

        private static void Click(Model vp, devDept.Geometry.Point3D p, MouseButtons eButton)
        {
            MouseEventArgs e = At(vp, p, eButton);
            // A move before the press, as with a real pointer, so hover-driven state is set.
            Mouse(vp, "OnMouseMove", e);
            Mouse(vp, "OnMouseDown", e);
            Mouse(vp, "OnMouseUp", e);
            Application.DoEvents();
        }

        /// <summary>Holds (or releases) the Shift key as Control.ModifierKeys reads it (the keyboard state of Mono's X11 driver).</summary>
        private static void Shift(bool bDown)
        {
            // The X11 driver's keyboard object is private and is reached by reflection.
            object keyboard = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            byte[] abState = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(keyboard);
            // Cleared to 0 on release.
            abState[(int)Keys.ShiftKey] = (byte)(bDown ? 0x80 : 0);
        }

        /// <summary>Mouse event at the screen point of a world point.</summary>
        private static MouseEventArgs At(Model vp, devDept.Geometry.Point3D p, MouseButtons eButton)
        {
            devDept.Geometry.Point3D s = vp.WorldToScreen(p);
            // WorldToScreen counts Y from the bottom, mouse events from the top. Rounded to whole
            // pixels.
            return new MouseEventArgs(eButton, 1, (int)Math.Round(s.X), vp.ClientSize.Height - (int)Math.Round(s.Y), 0);
        }

        private static void Mouse(Control control, string sMethod, MouseEventArgs e)
        {
            typeof(Control).GetMethod(sMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        private static double[] Coordinates(devDept.Geometry.Vector3D v)
        {
            // Three decimals, so exact array equality tolerates floating noise.
            return new[] { Math.Round(v.X, 3), Math.Round(v.Y, 3), Math.Round(v.Z, 3) };
        }

        private static double[] Coordinates(devDept.Geometry.Point3D p)
        {
            return new[] { Math.Round(p.X, 3), Math.Round(p.Y, 3), Math.Round(p.Z, 3) };
        }

        /// <summary>An L of two single faces (no thickness): a plate 100 x 60 at z = 0 and a flange 40 high at x = 100, normals outwards.</summary>
        private static string OneSidedL()
        {
            // The order of the vertices sets which side a face faces.
            List<Entity> entities = new List<Entity>
            {
                Quad(0, 0, 0, 0, 60, 0, 100, 60, 0, 100, 0, 0),
                Quad(100, 0, 0, 100, 60, 0, 100, 60, 40, 100, 0, 40)
            };
            string sFile = Path.Combine(Path.GetTempPath(), "OSOneSidedL.stp");
            new WriteSTEP(new WriteParamsWithUnits(entities, new LayerKeyedCollection(), new BlockKeyedCollection(), linearUnitsType.Millimeters, false), sFile).DoWork();
            return sFile;
        }

        /// <summary>The bracket, and a tab 2 thick and 28 high (block Tab, faces facing out) standing on its plate from x = dX.</summary>
        private static string BracketAndTab(double dX)
        {
            ReadSTEP reader = new ReadSTEP(Bracket(".stp"));
            reader.DoWork();
            Block tab = new Block("Tab");
            tab.Entities.Add(TabBody());
            reader.Blocks.Add(tab);
            // The tab is placed by a translation of dX along X.
            List<Entity> entities = new List<Entity> { new BlockReference("Bracket"), new BlockReference(new devDept.Geometry.Translation(dX, 0, 0), "Tab") };
            string sFile = Path.Combine(Path.GetTempPath(), "OSBracketAndTab.stp");
            new WriteSTEP(new WriteParamsWithUnits(entities, new LayerKeyedCollection(), reader.Blocks, linearUnitsType.Millimeters, false), sFile).DoWork();
            return sFile;
        }

        /// <summary>The tab's body: 2 thick, 60 wide, from z = 2 to 30 (faces facing out).</summary>
        private static Brep TabBody()
        {
            return new Brep(new List<Surface>
            {
                Quad(0, 0, 2, 0, 0, 30, 0, 60, 30, 0, 60, 2),
                Quad(2, 0, 2, 2, 60, 2, 2, 60, 30, 2, 0, 30),
                Quad(0, 0, 2, 0, 60, 2, 2, 60, 2, 2, 0, 2),
                Quad(0, 0, 30, 2, 0, 30, 2, 60, 30, 0, 60, 30),
                Quad(0, 0, 2, 2, 0, 2, 2, 0, 30, 0, 0, 30),
                Quad(0, 60, 2, 0, 60, 30, 2, 60, 30, 2, 60, 2)
            });
        }

        /// <summary>The bracket with the top face of its plate made of two faces, x = 0..50 and x = 50..100.</summary>
        private static string BracketWithSplitTop()
        {
            ReadSTEP reader = new ReadSTEP(Bracket(".stp"));
            reader.DoWork();
            List<Surface> lFaces = reader.Blocks["Bracket"].Entities.OfType<Brep>().Single().ConvertToSurfaces().ToList();
            // Regenerated before its box is read. Only the whole top face at z = 2 is removed.
            lFaces.RemoveAll(f => { f.Regen(0.01); return f.BoxMin.Z == 2 && f.BoxMax.Z == 2; });
            lFaces.Add(Quad(0, 0, 2, 50, 0, 2, 50, 60, 2, 0, 60, 2));
            lFaces.Add(Quad(50, 0, 2, 100, 0, 2, 100, 60, 2, 50, 60, 2));
            Block block = new Block("Bracket");
            block.Entities.Add(new Brep(lFaces));
            BlockKeyedCollection blocks = new BlockKeyedCollection { block };
            string sFile = Path.Combine(Path.GetTempPath(), "OSBracketSplitTop.stp");
            new WriteSTEP(new WriteParamsWithUnits(new List<Entity> { new BlockReference("Bracket") }, new LayerKeyedCollection(), blocks, linearUnitsType.Millimeters, false), sFile).DoWork();
            return sFile;
        }

        /// <summary>A Z 2 thick: the bracket's plate and fold, a web 30 high at x = 103..105, a fold of radius 3 turning the other way, a flange 40 long at z = 38..40.</summary>
        private static string ZBracket()
        {
            devDept.Geometry.Plane bend1 = new devDept.Geometry.Plane(new devDept.Geometry.Point3D(100, 0, 5), new devDept.Geometry.Vector3D(1, 0, 0), new devDept.Geometry.Vector3D(0, 0, -1));
            devDept.Geometry.Plane bend2 = new devDept.Geometry.Plane(new devDept.Geometry.Point3D(108, 0, 35), new devDept.Geometry.Vector3D(-1, 0, 0), new devDept.Geometry.Vector3D(0, 0, 1));
            Block block = new Block("Z");
            block.Entities.Add(new Brep(new List<Surface>
            {
                Quad(0, 0, 0, 100, 0, 0, 100, 60, 0, 0, 60, 0),
                Quad(0, 0, 2, 100, 0, 2, 100, 60, 2, 0, 60, 2),
                Quad(0, 0, 0, 0, 60, 0, 0, 60, 2, 0, 0, 2),
                Quad(0, 0, 0, 100, 0, 0, 100, 0, 2, 0, 0, 2),
                Quad(0, 60, 0, 100, 60, 0, 100, 60, 2, 0, 60, 2),
                new CylindricalSurface(bend1, 3, 0, Math.PI / 2, 0, 60, null),
                new CylindricalSurface(bend1, 5, 0, Math.PI / 2, 0, 60, null),
                Quad(103, 0, 5, 103, 60, 5, 103, 60, 35, 103, 0, 35),
                Quad(105, 0, 5, 105, 60, 5, 105, 60, 35, 105, 0, 35),
                Quad(103, 0, 5, 105, 0, 5, 105, 0, 35, 103, 0, 35),
                Quad(103, 60, 5, 105, 60, 5, 105, 60, 35, 103, 60, 35),
                new CylindricalSurface(bend2, 3, 0, Math.PI / 2, 0, 60, null),
                new CylindricalSurface(bend2, 5, 0, Math.PI / 2, 0, 60, null),
                Quad(108, 0, 38, 148, 0, 38, 148, 60, 38, 108, 60, 38),
                Quad(108, 0, 40, 148, 0, 40, 148, 60, 40, 108, 60, 40),
                Quad(148, 0, 38, 148, 60, 38, 148, 60, 40, 148, 0, 40),
                Quad(108, 0, 38, 148, 0, 38, 148, 0, 40, 108, 0, 40),
                Quad(108, 60, 38, 148, 60, 38, 148, 60, 40, 108, 60, 40)
            }));
            string sFile = Path.Combine(Path.GetTempPath(), "OSZ.stp");
            new WriteSTEP(new WriteParamsWithUnits(new List<Entity> { new BlockReference("Z") }, new LayerKeyedCollection(), new BlockKeyedCollection { block }, linearUnitsType.Millimeters, false), sFile).DoWork();
            return sFile;
        }

        /// <summary>An L (or a Z) 2 thick, 30 wide, of sharp folds: a plate x = 0..42, z = 0..2, a web x = 40..42 up to z = 32 (for the Z a flange z = 30..32 on to x = 80).</summary>
        private static string SharpFolds(bool bZ)
        {
            // The profile in XZ, walked round the outline as x, z pairs.
            double[] xz = bZ ? new double[] { 0, 0, 42, 0, 42, 30, 80, 30, 80, 32, 40, 32, 40, 2, 0, 2 } : new double[] { 0, 0, 42, 0, 42, 32, 40, 32, 40, 2, 0, 2 };
            List<Surface> faces = new List<Surface>();
            List<double> front = new List<double>(), back = new List<double>();
            for (int i = 0; i < xz.Length; i += 2)
            {
                // j wraps to 0 for the closing edge.
                int j = (i + 2) % xz.Length;
                // Each profile edge swept from y = 0 to 30.
                faces.Add(Quad(xz[i], 0, xz[i + 1], xz[j], 0, xz[j + 1], xz[j], 30, xz[j + 1], xz[i], 30, xz[i + 1]));
                front.AddRange(new[] { xz[i], 0, xz[i + 1] });
                // The back face is built in reverse order, so it faces away from the front one.
                back.InsertRange(0, new[] { xz[i], 30, xz[i + 1] });
            }
            faces.Add(Quad(front.ToArray()));
            faces.Add(Quad(back.ToArray()));
            Block block = new Block("Sharp");
            block.Entities.Add(new Brep(faces));
            string sFile = Path.Combine(Path.GetTempPath(), bZ ? "SharpZ.stp" : "SharpL.stp");
            new WriteSTEP(new WriteParamsWithUnits(new List<Entity> { new BlockReference("Sharp") }, new LayerKeyedCollection(), new BlockKeyedCollection { block }, linearUnitsType.Millimeters, false), sFile).DoWork();
            return sFile;
        }

        /// <summary>
        /// Two parts in one STEP file: the bracket, and a copy of it named Bracket2 placed 100 further along y; with bTwoBodies
        /// the part Bracket holds a second body, the tab of BracketAndTab standing 20 before the bracket (x = -20).
        /// </summary>
        private static string TwoBrackets(bool bTwoBodies = false)
        {
            ReadSTEP reader = new ReadSTEP(Bracket(".stp"));
            reader.DoWork();
            if (bTwoBodies)
            {
                Brep body = (Brep)TabBody().Clone(); // the copy's edges share no points, each is moved once
                body.TransformBy(new devDept.Geometry.Translation(-20, 0, 0));
                reader.Blocks["Bracket"].Entities.Add(body);
            }
            Block copy = new Block("Bracket2");
            // Clones, so Bracket2's block shares no entity with Bracket.
            copy.Entities.AddRange(reader.Blocks["Bracket"].Entities.Select(e => (Entity)e.Clone()));
            reader.Blocks.Add(copy);
            List<Entity> entities = new List<Entity> { new BlockReference("Bracket"), new BlockReference(new devDept.Geometry.Translation(0, 100, 0), "Bracket2") };
            string sFile = Path.Combine(Path.GetTempPath(), "OSBrackets.stp");
            new WriteSTEP(new WriteParamsWithUnits(entities, new LayerKeyedCollection(), reader.Blocks, linearUnitsType.Millimeters, false), sFile).DoWork();
            return sFile;
        }

        /// <summary>Planar face bounded by the polygon of the given x, y, z triples (the builder of ConversionTests).</summary>
        private static Surface Quad(params double[] c)
        {
            // Quad is private to ConversionTests and is reached by reflection.
            return (Surface)typeof(ConversionTests).GetMethod("Quad", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { c });
        }

        /// <summary>The L bracket of ConversionTests written to STEP, read back and written again in the format of sExtension.</summary>
        private static string Bracket(string sExtension)
        {
            string sStep = Path.Combine(Path.GetTempPath(), "OSBracket.stp");
            // The STEP file is rewritten at each call.
            typeof(ConversionTests).GetMethod("WriteBracket", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { sStep });
            if (sExtension == ".stp")
            {
                return sStep;
            }
            ReadSTEP reader = new ReadSTEP(sStep);
            reader.DoWork();
            string sFile = Path.ChangeExtension(sStep, sExtension);
            WriteParamsWithUnits p = new WriteParamsWithUnits(reader.Entities, new LayerKeyedCollection(), reader.Blocks, linearUnitsType.Millimeters, false);
            if (sExtension == ".igs")
            {
                new WriteIGES(p, sFile).DoWork();
            }
            else if (sExtension == ".stl")
            {
                new WriteSTL(p, sFile, false).DoWork();
            }
            else
            {
                // The DWG writer takes a model, so the blocks and entities are put in one.
                Model model = new Model { Blocks = reader.Blocks };
                model.Entities.AddRange(reader.Entities);
                new WriteAutodesk(new WriteAutodeskParams(model), sFile).DoWork();
            }
            return sFile;
        }

        #endregion
    }
}
