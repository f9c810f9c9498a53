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
using RalnefenUnfoldResources;
using UnfoldFileFormat;
using UnfoldSettings;
using Xunit;
using ApplicationContext = UnfoldSettings.ApplicationContext;

namespace ZenriVo.Tests
{
    /// <summary>
    /// The jobs of the Unfold tab and of the automation (J31 to J38), run through the main window as the program joins them.
    /// </summary>
    public class UnfoldJobTests
    {
        /// <summary>
        /// Thickness and interior radius of the BentPart that OpenBentPart saves; the settings and
        /// .pli checks compare against these.
        /// </summary>
        private const double T = 2;
        private const double R = 2;

        #region J31 Unfold and export the flat pattern

        /// <summary>
        /// A bent part opened in the Design tab and unfolded with the Unfold tab's button: the flat pattern is written
        /// beside the part as &lt;name&gt;.dxf (read back: flat at z = 0, the fold line on its layer, 200 wide) with its
        /// &lt;name&gt;.pli (one line for the 90° fold of radius R, signed by its side, no standard die bending that radius)
        /// and shown in the tab; UnfoldProcess and UnfoldEnd (naming the DXF) are raised.
        /// </summary>
        [Fact]
        public void OpenedPartIsUnfoldedToItsDxfAndPli()
        {
            using (MainForm form = ShowMainForm())
            {
                string sLuf = OpenBentPart(form);
                string sDxf = Path.ChangeExtension(sLuf, ".dxf");
                // The handlers are attached before Unfold, and the asserts follow it with no wait,
                // so both events must be raised before Unfold returns.
                string sEnd = null;
                bool bProcessed = false;
                form.ucfUnfold.UnfoldEnd += e => sEnd = e.FilePath;
                form.ucfUnfold.UnfoldProcess += e => bProcessed = e.value;
                form.tabControlMain.SelectedTab = form.tabPageUnfold;

                form.ucfUnfold.Unfold();

                Assert.Equal(sDxf, sEnd);
                Assert.True(bProcessed);
                string sFold = Assert.Single(File.ReadAllLines(Path.ChangeExtension(sLuf, ".pli")));
                // With R = 2 this reads "90 <radius label>2 <Ve label>xx"; "xx" is expected where
                // no standard die bends radius R.
                Assert.Equal("90 " + LocalizationResources.UnFoldingInfoRadius + R + " " + LocalizationResources.UnFoldingInfoVe + "xx", sFold);
                List<Entity> lFlat = ReadDxf(sDxf);
                Assert.Contains(lFlat, e => e.LayerName == "Fold");
                // Width is the largest x minus the smallest x over all curve ends, compared to 3
                // decimal places.
                Assert.Equal(200, Width(lFlat), 3);
                // Exact equality: every curve end must lie on z = 0 itself, with no tolerance.
                Assert.All(lFlat.OfType<ICurve>(), c => Assert.True(c.StartPoint.Z == 0 && c.EndPoint.Z == 0));
                // The tab must show exactly as many entities as the DXF holds.
                Assert.Equal(lFlat.Count, Field<UnfoldViewport>(form.ucfUnfold, "vUnfoldViewport").Entities.Count);
                form.Close();
            }
        }

        /// <summary>
        /// A cut plate whose reference face is on the side its fold bends to is turned over by the first Unfold only
        /// (its fold then "90"): the cut is kept and the next Unfold writes the same flat pattern.
        /// </summary>
        [Fact]
        public void PlateTurnedOverByTheUnfoldKeepsItsCutAndStaysTurned()
        {
            using (MainForm form = ShowMainForm())
            {
                string sDxf = Path.ChangeExtension(OpenBentPart(form), ".dxf");
                ProcSurfaceObject plate = ProcSurfaceObjectList.ProcSurfObj[0];
                // The contour point at the origin is moved to (10, 0, 0); this is the cut that
                // must survive both unfolds.
                plate.ExtContourAdapt.Replace(new devDept.Geometry.Point3D(0, 0, 0), new devDept.Geometry.Point3D(10, 0, 0));
                plate.Flip();
                List<string> lFlats = new List<string>();
                // Two passes: the first Unfold turns the plate over and the second must not turn
                // it back, so both .pli start with "90 " and the DXF texts match.
                for (int i = 0; i < 2; i++)
                {
                    form.ucfUnfold.Unfold();
                    Assert.StartsWith("90 ", File.ReadAllText(Path.ChangeExtension(sDxf, ".pli")));
                    lFlats.Add(File.ReadAllText(sDxf));
                }

                Assert.Equal(lFlats[0], lFlats[1]);
                // The cut point must still be in the contour, within 1e-6.
                Assert.Contains(plate.ExtContourAdapt.Edges.SelectMany(e => e.Points), p => p.DistanceTo(new devDept.Geometry.Point3D(10, 0, 0)) < 1e-6);
                form.Close();
            }
        }

        /// <summary>
        /// Called by PROFIRST at the demo level the unfold is made and handed over but nothing is left: no flat
        /// pattern beside the part, no .pli, the temporary file deleted; UnfoldEnd still gives PROFIRST the short name.
        /// </summary>
        [Fact]
        public void ProfirstCallerAtTheDemoLevelGetsTheEndButNoFiles()
        {
            using (MainForm form = ShowMainForm())
            {
                string sLuf = OpenBentPart(form);
                string sEnd = null;
                form.ucfUnfold.UnfoldEnd += e => sEnd = e.FilePath;
                // CallerApp is static, so it is reset in finally; otherwise a failing Unfold would
                // leave every later test running as PROFIRST.
                ApplicationContext.CallerApp = "PROFIRST";
                try
                {
                    form.ucfUnfold.Unfold();
                }
                finally
                {
                    ApplicationContext.CallerApp = null;
                }

                // UnfoldEnd gives only the file name here, not the full path as in the
                // non-PROFIRST run.
                Assert.Equal(Path.GetFileNameWithoutExtension(sLuf) + ".dxf", sEnd);
                // TempFile gives each part its own folder, so the .luf must be the only file left:
                // no .dxf and no .pli.
                Assert.Equal(new[] { sLuf }, Directory.GetFiles(Path.GetDirectoryName(sLuf)));
                Assert.False(File.Exists(Path.Combine(SettingsManager.GetPathUser(), "unfold_temp.dxf")));
                form.Close();
            }
        }

        /// <summary>
        /// A part opened while the settings file holds another thickness and radius gives them its own: they become the
        /// current settings and those of the settings file (the unfold's die lookup and DXF thickness read them).
        /// </summary>
        [Fact]
        public void PartOpenedGivesItsThicknessAndRadiusToTheSettings()
        {
            // Thickness 3 and radius 5 differ from T and R, so the asserts can only pass if
            // opening the part overwrote them.
            Settings before = SettingsManager.ReadSettings(true);
            Settings other = before.Clone();
            other.Ep = 3;
            other.dInteriorRadius = 5;
            SettingsManager.WriteSettings(other, true);
            try
            {
                using (MainForm form = ShowMainForm())
                {
                    OpenBentPart(form);

                    // Checks both the stored settings read back and the in-memory _settings.
                    Assert.Equal(T, SettingsManager.ReadSettings(false).Ep);
                    Assert.Equal(R, SettingsManager._settings.dInteriorRadius);
                    form.Close();
                }
            }
            finally
            {
                // Restores the stored settings even when an assert fails.
                SettingsManager.WriteSettings(before, true);
            }
        }

        #endregion

        #region J32 Four-views export

        /// <summary>
        /// The four views are made only for a part from a 3D file, and not at the demo level: a converted bracket
        /// unfolded with the Four views then the Unfold button leaves no four-views drawing (nor its temporary file),
        /// and its flat pattern is not kept either.
        /// </summary>
        [Fact]
        public void FourViewsOfAConvertedPartAreNotMadeAtTheDemoLevel()
        {
            using (MainForm form = ShowMainForm())
            {
                string sStep = Import(form, "Bracket.stp");
                form.ucfObjectSelection.ConvertButton();
                // Conversion runs in the background; the test waits for the three objects and for
                // the layout to go idle.
                WaitUntil(() => ProcSurfaceObjectList.getNbProcSurfObj() == 3 && !ProcSurfaceObjectList.SingleViewportLayout.IsBusy);
                // The part must qualify for the four views; otherwise the missing files below
                // would prove nothing about the demo level.
                Assert.True(ViewportManager.Process4viewsModeOnCurrentPart());

                form.tabControlMain.SelectedTab = form.tabPageUnfold;
                Click(form.tabPageUnfold, "Four views");
                Click(form.tabPageUnfold, "Unfold");

                // No .dxf at all beside the STEP file, neither the four-views drawing nor the flat
                // pattern.
                Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(sStep), "*.dxf"));
                Assert.False(File.Exists(Path.Combine(SettingsManager.GetPathUser(), "_4v_unfold_temp.dxf")));
                form.Close();
            }
        }

        #endregion

        #region J33 Export the unfold as DWG

        /// <summary>
        /// The unfolded part exported as DWG from the Unfold tab (what the dialog's OK calls): the file read back holds
        /// the 2D projection of every edge of the flat pattern shown.
        /// </summary>
        [Fact]
        public void UnfoldExportedAsDwgIsReadBack()
        {
            using (MainForm form = ShowMainForm())
            {
                string sLuf = OpenBentPart(form);
                form.tabControlMain.SelectedTab = form.tabPageUnfold;
                form.ucfUnfold.Unfold();
                UnfoldViewport vUnfold = Field<UnfoldViewport>(form.ucfUnfold, "vUnfoldViewport");
                string sDwg = Path.ChangeExtension(sLuf, ".dwg");
                bool bDone = false;
                // Export does not finish the file before returning, so the handler is attached
                // first and the file is read only after WorkCompleted.
                vUnfold.WorkCompleted += (s, e) => bDone = true;

                Assert.Equal(0, vUnfold.Export(sDwg, 2));

                WaitUntil(() => bDone);
                // ReadAutodesk reads DWG as well as DXF.
                List<Entity> lDwg = ReadDxf(sDwg);
                // One curve in the file for each curve shown, all projected onto z = 0.
                Assert.Equal(vUnfold.Entities.OfType<ICurve>().Count(), lDwg.OfType<ICurve>().Count());
                Assert.All(lDwg.OfType<ICurve>(), c => Assert.True(c.StartPoint.Z == 0 && c.EndPoint.Z == 0));
                form.Close();
            }
        }

        #endregion

        #region J34 Batch mode

        /// <summary>
        /// The Batch button on an imported bracket converts and unfolds its part and ends by writing the report log.txt
        /// in the XD folder beside the file: no error, no warning, the part under "Success:". At the demo level the flat
        /// pattern of a part from a 3D file is not kept.
        /// </summary>
        [Fact]
        public void BatchOverTheImportedFileConvertsItsPartAndWritesTheLog()
        {
            using (MainForm form = ShowMainForm())
            {
                string sStep = Import(form, "Bracket.stp");
                string sLog = Path.Combine(Path.GetDirectoryName(sStep), "XD", "log.txt");
                try
                {
                    Click(form.tabPageObjectSelection, "Batch");
                    // The log alone is not enough: the batch must also have stopped running before
                    // the log is read.
                    WaitUntil(() => File.Exists(sLog) && !UserMode.BatchModeIsRunning);
                }
                finally
                {
                    // FullCycle is static; it is cleared even when the wait times out, so later
                    // tests do not start in a full cycle.
                    UCFObjectSelection.FullCycle = false;
                }

                Assert.Equal(3, ProcSurfaceObjectList.getNbProcSurfObj());
                string[] asLog = File.ReadAllLines(sLog);
                Assert.Equal("***** Batch result - Found 0 error(s) 0 warnings(s) *****", asLog[0]);
                // If "Success:" is missing, IndexOf gives -1 and index 0, the header, is checked,
                // which fails StartsWith.
                Assert.StartsWith("Success - Bracket ", asLog[Array.IndexOf(asLog, "Success:") + 1]);
                Assert.False(File.Exists(Path.ChangeExtension(sStep, ".dxf")));
                form.Close();
            }
        }

        /// <summary>
        /// Two 3D files opened together and processed from the first: its part is converted, but at the demo level the
        /// batch refuses to go on once the design holds a part from a 3D file (LicenseInfo0 on the second file), so the
        /// second part is not converted and no log is written.
        /// </summary>
        [Fact]
        public void BatchOverTwoFilesStopsAtTheSecondAtTheDemoLevel()
        {
            using (MainForm form = ShowMainForm())
            {
                string sFirst = WriteBracket("First.stp");
                string sSecond = Path.Combine(Path.GetDirectoryName(sFirst), "Second.stp");
                File.Copy(sFirst, sSecond);
                // Cleared so that the wait below sees this import's detection and not one left by
                // an earlier test.
                ObjectSelection._PartDetection = null;
                form.ucfDesign.LauchImportFromFileType(new List<string> { sFirst, sSecond }, false, false);
                WaitUntil(() => ObjectSelection._PartDetection != null && !form.ucfObjectSelection.vObjectSelectionViewport.IsBusy);
                string sShown = null;
                try
                {
                    // The click and the wait are both inside the using, so the timer keeps
                    // answering the box until its text is caught.
                    using (AnswerMessageBox(DialogResult.OK, s => sShown = s))
                    {
                        Click(form.tabPageObjectSelection, "Process from here");
                        WaitUntil(() => sShown != null);
                    }
                }
                finally
                {
                    // All three statics the batch may leave set are put back, whatever the
                    // outcome.
                    UCFObjectSelection.FullCycle = false;
                    UserMode.BatchModeIsRunning = false;
                    SettingsManager._eLufMode = LufMode.Normal;
                }

                Assert.Equal(LocalizationResources.LicenseInfo0, sShown);
                // The import did move on to the second file before the batch refused.
                Assert.Equal(sSecond, ViewportManager._viewportImport3D_FileName.FullFileName);
                Assert.Equal(3, ProcSurfaceObjectList.getNbProcSurfObj());
                // Single also fails if more than one node is titled "Bracket".
                Assert.Equal(0, ObjectSelection.Root.All().Single(t => t.Title == "Bracket").ProcessState);
                Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(sFirst), "XD", "log.txt")));
                form.Close();
            }
        }

        /// <summary>
        /// Launched in LUF_RELIEF_RECTANGLE with the suggested radii (either way of applying them), the Batch button on a
        /// file of two parts gives each its suggested radius and unfolds it (its .pli), and the log lists both.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void BatchInTheSuggestedRadiusModeUnfoldsBothPartsOfTheFile(int iUseSuggestedRadius)
        {
            // The mode is static; it is set before the window is created and reset in finally.
            SettingsManager._eLufMode = LufMode.LUF_RELIEF_RECTANGLE;
            using (MainForm form = ShowMainForm())
            {
                string sStep = TempFile("Two.stp");
                // TwoBrackets is private to ObjectSelectionJobTests and is called by reflection;
                // the path it returns is copied to this test's own folder.
                File.Copy((string)typeof(ObjectSelectionJobTests).GetMethod("TwoBrackets", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { false }), sStep);
                string sLog = Path.Combine(Path.GetDirectoryName(sStep), "XD", "log.txt");
                // Set after ShowMainForm, because ShowMainForm puts UseSuggestedRadius back to its
                // default.
                SettingsManager._options.UseSuggestedRadius = iUseSuggestedRadius;
                try
                {
                    ObjectSelection._PartDetection = null;
                    form.ucfObjectSelection.Import3DFile(sStep, true);
                    WaitUntil(() => ObjectSelection._PartDetection != null && !form.ucfObjectSelection.vObjectSelectionViewport.IsBusy);
                    Click(form.tabPageObjectSelection, "Batch");
                    WaitUntil(() => File.Exists(sLog) && !UserMode.BatchModeIsRunning);
                }
                finally
                {
                    UCFObjectSelection.FullCycle = false;
                    SettingsManager._eLufMode = LufMode.Normal;
                }

                string[] asLog = File.ReadAllLines(sLog);
                // Each line is cut at its first '['; a line without one makes Substring(0, -1)
                // throw. Exactly these two lines must follow "Success:".
                Assert.Equal(new[] { "Success - Bracket ", "Success - Bracket2 " }, asLog.Skip(Array.IndexOf(asLog, "Success:") + 1).Select(s => s.Substring(0, s.IndexOf('['))));
                // Both parts get radius 3.2, not R = 2, in either way of applying the suggested
                // radii.
                Assert.All(new[] { "Bracket.pli", "Bracket2.pli" }, s => Assert.StartsWith("90 R=3.2 ", File.ReadAllText(Path.Combine(Path.GetDirectoryName(sStep), s))));
                form.Close();
            }
        }

        #endregion

        #region J35 Quotation

        /// <summary>
        /// Launched in the QLU generation mode with a .qlf naming a bracket file, the program imports that file and detects
        /// its part; processed from there with the part's unfold unticked, the batch log is written and the quotation
        /// written on exit (WriteQLU) is the .qlu beside the .qlf (whatever the case of its extension): the
        /// file, then the part's line with its thickness and quantity.
        /// </summary>
        [Fact]
        public void QuotationListIsImportedProcessedAndWrittenAsQlu()
        {
            string sStep = WriteBracket("Bracket.stp");
            string sDirectory = Path.GetDirectoryName(sStep);
            // The extension is written ".Qlf" so that the check on "List.qlu" shows the case of
            // the extension does not matter.
            string sQlf = Path.Combine(sDirectory, "List.Qlf");
            // A comment line, the file to import, then its material line.
            File.WriteAllLines(sQlf, new[] { "# parts", sStep, "@mat;1;S235;0;0" });
            SettingsManager._eLufMode = LufMode.QLU_Generation_unfold_log_file;
            ObjectSelection._PartDetection = null;
            try
            {
                using (MainForm form = ShowMainForm(sQlf))
                {
                    Model vImport = form.ucfObjectSelection.vObjectSelectionViewport;
                    WaitUntil(() => ObjectSelection._PartDetection != null && !vImport.IsBusy);
                    Assert.Equal(sStep, ViewportManager._viewportImport3D_FileName.FullFileName);

                    // Unticking the unfold leaves the log and the quotation as the only outputs of
                    // the processing.
                    ObjectSelection._PartDetection._lPartDetectionRoot.Single().ComputeUnfold = false;
                    try
                    {
                        QuotationMode.ProcessCurrentAndNextFile();
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        // the finished log is opened with the shell, which the test session has not
                    }
                    WaitUntil(() => File.Exists(Path.Combine(sDirectory, "XD", "log.txt")));
                    QuotationMode.WriteQLU();

                    // Skip(1) passes over the first line; the next three must be the file, the
                    // part and its thickness 2.
                    string[] asQlu = File.ReadAllLines(Path.Combine(sDirectory, "List.qlu"));
                    Assert.Equal(new[] { sStep, "Bracket", LocalizationResources.FileInfo_Thickness + ":2" }, asQlu.Skip(1).Take(3));
                    Assert.Contains(LocalizationResources.FileInfo_Quantity + ":1", asQlu);
                    form.Close();
                }
            }
            finally
            {
                SettingsManager._eLufMode = LufMode.Normal;
                SettingsManager.OSDisplayMode = ObjectSelectionDisplayMode.Standard;
                UserMode.BatchModeIsRunning = false;
                UCFObjectSelection.FullCycle = false;
            }
        }

        /// <summary>
        /// Launched by PROFIRST in the STARTED_FROM_QLU mode with a .qlf of two files, the first file is imported, Next
        /// file imports the second, and the quotation ExitButton writes in that mode is the .qlu beside the .qlf.
        /// </summary>
        [Fact]
        public void QuotationStartedFromQluLoadsFileAfterFileAndWritesItsQlu()
        {
            string sFirst = WriteBracket("First.stp");
            string sSecond = Path.Combine(Path.GetDirectoryName(sFirst), "Second.stp");
            File.Copy(sFirst, sSecond);
            string sQlf = Path.ChangeExtension(sFirst, ".qlf");
            // Each file is followed by its own material line.
            File.WriteAllLines(sQlf, new[] { sFirst, "@mat;1;S235;0;0", sSecond, "@mat;1;S235;0;0" });
            SettingsManager._eLufMode = LufMode.STARTED_FROM_QLU;
            ApplicationContext.CallerApp = "PROFIRST";
            try
            {
                using (MainForm form = ShowMainForm(sQlf))
                {
                    Model vImport = form.ucfObjectSelection.vObjectSelectionViewport;
                    // Import is asynchronous, so the wait keys on the loaded file name as well as
                    // the viewport going idle.
                    WaitUntil(() => ViewportManager._viewportImport3D_FileName.FullFileName == sFirst && !vImport.IsBusy);
                    Click(form.tabPageObjectSelection, "Next file");
                    WaitUntil(() => ViewportManager._viewportImport3D_FileName.FullFileName == sSecond && !vImport.IsBusy);

                    QuotationMode.WriteQLU();
                    Assert.True(File.Exists(Path.ChangeExtension(sQlf, ".qlu")));
                    form.Close();
                }
            }
            finally
            {
                SettingsManager._eLufMode = LufMode.Normal;
                SettingsManager.OSDisplayMode = ObjectSelectionDisplayMode.Standard;
                ApplicationContext.CallerApp = null;
            }
        }

        #endregion

        #region J36 Part icon generation

        /// <summary>
        /// Launched in the quotation-list mode with a .qlf, the imported file's part icons are rendered into the
        /// destination folder: &lt;file&gt;_640x640.bmp and its tenth &lt;file&gt;_64x64.bmp, both showing the part; then the
        /// part is converted.
        /// </summary>
        [Fact]
        public void QuotationListImportRendersThePartIcons()
        {
            string sStep = WriteBracket("Bracket.stp");
            string sDirectory = Path.GetDirectoryName(sStep);
            string sQlf = Path.Combine(sDirectory, "List.qlf");
            File.WriteAllLines(sQlf, new[] { sStep, "@mat;1;S235;0;0" });
            // The icons go to this folder through UnfoldDestFolder, not beside the STEP file.
            string sDest = Directory.CreateDirectory(Path.Combine(sDirectory, "dest")).FullName;
            SettingsManager._eLufMode = LufMode.LTRQuotationList;
            ApplicationContext.UnfoldDestFolder = sDest;
            try
            {
                using (MainForm form = ShowMainForm(sQlf))
                {
                    string sLarge = Path.Combine(sDest, "Bracket_640x640.bmp");
                    string sSmall = Path.Combine(sDest, "Bracket_64x64.bmp");
                    // The 64x64 icon and the three converted objects are both awaited before any
                    // file is opened.
                    WaitUntil(() => File.Exists(sSmall) && ProcSurfaceObjectList.getNbProcSurfObj() == 3);

                    foreach (var (sFile, iSize) in new[] { (sLarge, 640), (sSmall, 64) })
                    {
                        using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(sFile))
                        {
                            Assert.Equal(new System.Drawing.Size(iSize, iSize), bitmap.Size);
                            // the background is a vertical gradient: the part is what breaks a row's colour
                            Assert.Contains(Enumerable.Range(0, iSize), y => Enumerable.Range(0, iSize).Any(x => bitmap.GetPixel(x, y) != bitmap.GetPixel(0, y)));
                        }
                    }
                    form.Close();
                }
            }
            finally
            {
                SettingsManager._eLufMode = LufMode.Normal;
                SettingsManager.OSDisplayMode = ObjectSelectionDisplayMode.Standard;
                ApplicationContext.UnfoldDestFolder = "";
                UserMode.BatchModeIsRunning = false;
                UCFObjectSelection.FullCycle = false;
            }
        }

        #endregion

        #region J37 Test helpers

        /// <summary>
        /// The design folding file written for a part is matched by the same part (CheckGeometry true) and no longer
        /// once its fold is closed to 45°.
        /// </summary>
        [Fact]
        public void DesignFoldingFileMatchesItsPartOnly()
        {
            using (MainForm form = ShowMainForm())
            {
                string sLuf = OpenBentPart(form);
                string sTest = Path.ChangeExtension(sLuf, ".xml");
                // Written from the part as it stands, so CheckGeometry must match at once.
                form.ucfDesign.CreateTestDesignFoldingFile(sTest);
                Assert.True(form.ucfDesign.CheckGeometry(sTest));

                ProcSurfaceObject fold = ProcSurfaceObjectList.ProcSurfObj.Single(o => o.FoldingObject);
                fold.Angle = 45;
                // The closed fold is pushed to its family and redrawn before the second check
                // reads the geometry.
                ProcSurfaceObjectList.UpdateProcSurfObjAndFamily(ProcSurfaceObjectList.getProcSurfObjIndex(fold.ObjectName));
                ProcSurfaceObjectList.RefreshAndDrawObjects(false);
                Assert.False(form.ucfDesign.CheckGeometry(sTest));
                form.Close();
            }
        }

        /// <summary>
        /// The unfold check of a part matches the test file listing an edge of its flat pattern (the plate's edge
        /// y = 0, 200 long) and fails on an edge it lacks.
        /// </summary>
        [Fact]
        public void UnfoldCheckFindsTheEdgesOfTheFlatPattern()
        {
            using (MainForm form = ShowMainForm())
            {
                string sLuf = OpenBentPart(form);
                string sTest = Path.ChangeExtension(sLuf, ".tst");
                foreach (var (dLength, bFound) in new[] { (200.0, true), (201.0, false) })
                {
                    // Only PEndX is set; the other members keep their defaults. 200 matches the
                    // plate's edge and 201 must not.
                    IList<testUnfoldItem> lExpected = new List<testUnfoldItem> { new testUnfoldItem { PEndX = dLength } };
                    Common.OpenSaveFile.SerializerXML.SerializeToXMLFile(lExpected, "RALNEFEN_TEST_UNFOLD", sTest);
                    Assert.Equal(bFound, form.ucfUnfold.CheckUnfold(sTest));
                }
                form.Close();
            }
        }

        /// <summary>
        /// CheckMeasure, called with a part open, builds its test plate and returns the angle of the fold its two measures give: a flange of 100
        /// rising 50 (vertical measure) is at 30°, one reaching 50 along the plate (horizontal measure) at 60°.
        /// </summary>
        [Fact]
        public void CheckMeasureGivesTheAngleOfItsTwoMeasures()
        {
            // CheckMeasure builds a test plate, so the settings are cloned and written back
            // afterwards.
            Settings before = SettingsManager._settings.Clone();
            try
            {
                using (MainForm form = ShowMainForm())
                {
                    OpenBentPart(form);
                    // 50 rising on a flange of 100: asin(50 / 100) = 30°. 50 along the plate:
                    // acos(50 / 100) = 60°. Both compared to 6 places.
                    Assert.Equal(30, form.ucfDesign.CheckMeasure(1, 100, 1, 50), 6);
                    Assert.Equal(60, form.ucfDesign.CheckMeasure(1, 100, 14, 50), 6);
                    form.Close();
                }
            }
            finally
            {
                SettingsManager.WriteSettings(before);
            }
        }

        #endregion

        #region J38 Exit and About

        /// <summary>About shows the program's version in a message box.</summary>
        [Fact]
        public void AboutShowsTheVersion()
        {
            using (MainForm form = ShowMainForm())
            {
                string sShown = null;
                using (AnswerMessageBox(DialogResult.OK, s => sShown = s))
                {
                    form.ucfDesign.AboutButton();
                }
                // The expected version is that of the assembly holding UCFDesign.
                Assert.StartsWith("Version: " + typeof(UCFDesign).Assembly.GetName().Version, sShown);
                form.Close();
            }
        }

        /// <summary>
        /// Exit with unsaved changes (options 1-3) asks whether to quit; Cancel keeps the program (ExitButton returns 1
        /// before it reaches the exit).
        /// </summary>
        [Fact]
        public void ExitWithChangesAsksAndCancelKeepsTheProgram()
        {
            using (MainForm form = ShowMainForm())
            {
                OpenBentPart(form);
                // Unsaved changes together with option "1" are what make ExitButton ask before
                // quitting.
                ViewportManager.BSceneChanges = true;
                ApplicationContext.Options = "1";
                string sShown = null;
                try
                {
                    using (AnswerMessageBox(DialogResult.Cancel, s => sShown = s))
                    {
                        // Cancel has to give 1 here, before the program reaches its exit.
                        Assert.Equal(1, form.ucfDesign.ExitButton(form.ucfObjectSelection, form.ucfDesign, form.ucfUnfold));
                    }
                }
                finally
                {
                    // Both statics are reset even when the assert fails, so no later Exit sees
                    // unsaved changes.
                    ApplicationContext.Options = null;
                    ViewportManager.BSceneChanges = false;
                }
                Assert.Equal(LocalizationResources.QuestionExit, sShown);
                Assert.Contains("Yes: save and quit, No: quit without saving, Cancel: stay", sShown);
                form.Close();
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Shows the main window on an empty design, no batch running and the suggested radii used (the defaults),
        /// opening the files given.
        /// </summary>
        private static MainForm ShowMainForm(params string[] asFiles)
        {
            // Statics an earlier test may have left set are reset before the window is built.
            UserMode.BatchModeIsRunning = false;
            SettingsManager._options.UseSuggestedRadius = new SettingsOptions().UseSuggestedRadius;
            MainForm form = new MainForm(asFiles);
            // Clears any design left in the shared lists by an earlier test.
            form.ucfDesign.ResetViewport();
            form.Show();
            // Lets the window finish showing before the test drives it.
            Application.DoEvents();
            return form;
        }

        /// <summary>Saves a BentPart to a new folder and opens it in the Design tab as the Open dialog's OK does.</summary>
        private static string OpenBentPart(MainForm form)
        {
            string sLuf = TempFile("Bent.luf");
            // No reference is kept; what gets saved is the content of ProcSurfaceObjectList.
            new BentPart(T, R);
            ProcSurfaceObjectList.SerializeToXMLFile(sLuf);
            // Cleared again so that the three objects counted below come from the opened file
            // only.
            form.ucfDesign.ResetViewport();
            Assert.Equal(0, form.ucfDesign.LauchImportFromFileType(new List<string> { sLuf }, false, false, false, false));
            Assert.Equal(3, ProcSurfaceObjectList.getNbProcSurfObj());
            return sLuf;
        }

        /// <summary>
        /// Writes the L bracket as sName and imports it into the Object Selection tab as the Import dialog's OK does,
        /// waiting for its part detection.
        /// </summary>
        private static string Import(MainForm form, string sName)
        {
            string sStep = WriteBracket(sName);
            ObjectSelection._PartDetection = null;
            form.ucfObjectSelection.Import3DFile(sStep, true);
            WaitUntil(() => ObjectSelection._PartDetection != null && !form.ucfObjectSelection.vObjectSelectionViewport.IsBusy);
            return sStep;
        }

        /// <summary>Writes the L bracket of ConversionTests to STEP as sName in a new folder.</summary>
        private static string WriteBracket(string sName)
        {
            string sStep = TempFile(sName);
            typeof(ConversionTests).GetMethod("WriteBracket", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { sStep });
            return sStep;
        }

        /// <summary>Clicks the toolbar button sText of the tab.</summary>
        private static void Click(TabPage page, string sText)
        {
            page.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripButton>().Single(b => b.Text == sText).PerformClick();
        }

        /// <summary>Pumps the window messages until bCondition holds (at most 30 s).</summary>
        private static void WaitUntil(Func<bool> bCondition)
        {
            // 600 passes of 50 ms give the 30 s limit.
            for (int i = 0; i < 600 && !bCondition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            // Checked once more so that a timeout fails the test instead of passing silently.
            Assert.True(bCondition());
        }

        private static TValue Field<TValue>(object owner, string sName)
        {
            // The field is found by name through reflection; if it is renamed, GetField gives null
            // and the call throws NullReferenceException.
            return (TValue)owner.GetType().GetField(sName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>
        /// While the result is not disposed, answers every message box shown with eAnswer, passing its text to aShown.
        /// </summary>
        private static IDisposable AnswerMessageBox(DialogResult eAnswer, Action<string> aShown)
        {
            // A Windows Forms timer ticks on the UI thread, so it also runs while a modal message
            // box is pumping messages.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Boxes are matched by type name. The ToList copy is taken before DialogResult is
                // set, because setting it closes the box and changes OpenForms.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    aShown(Field<string>(box, "msgbox_text"));
                    box.DialogResult = eAnswer;
                }
            };
            timer.Start();
            // The caller's Dispose stops the timer, so boxes shown after the using block are left
            // alone.
            return timer;
        }

        private static string TempFile(string sName)
        {
            // A new GUID folder for every file, so no two tests share a folder; the file listing
            // in the PROFIRST test relies on this.
            string sDirectory = Path.Combine(Path.GetTempPath(), "UnfoldJobTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDirectory);
            return Path.Combine(sDirectory, sName);
        }

        private static List<Entity> ReadDxf(string sFile)
        {
            // Also used for DWG files.
            ReadAutodesk reader = new ReadAutodesk(sFile);
            reader.DoWork();
            return reader.Entities.ToList();
        }

        private static double Width(List<Entity> lEntities)
        {
            // With no curves the list is empty and Max throws InvalidOperationException.
            List<double> lX = lEntities.OfType<ICurve>().SelectMany(c => new[] { c.StartPoint.X, c.EndPoint.X }).ToList();
            return lX.Max() - lX.Min();
        }

        #endregion
    }
}
