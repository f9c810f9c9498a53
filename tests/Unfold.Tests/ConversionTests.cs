/*
 * Builds an L-shaped sheet-metal bracket as a Brep in a block, writes it to STEP, and drives it
 * through the import path: ReadSTEP, the AIWorkUnit conversion, part detection and selection, the
 * Import3DFile work unit on a design viewport, then the CSV parts list. Each step uses state left
 * by the one before it. For example, vImport.Blocks is replaced by ai.NewBlocks before detection,
 * and the static ObjectSelection._PartDetection is read by both the selection and the export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using UnfoldFileFormat;
using UnfoldFileFormat.AI;
using UnfoldSettings;
using Xunit;

namespace ZenriVo.Tests
{
    public class ConversionTests
    {
        /// <summary>
        /// The flange faces at x = 103 and x = 105 lie R and R + T from the bend axis at x = 100,
        /// so these three constants must change together with the face list.
        /// </summary>
        private const double T = 2;
        private const double R = 3;
        private const double W = 60;

        /// <summary>
        /// An L bracket written as STEP (a 100 x 60 plate, a 90° fold of inner radius 3 about the line x = 100, z = 5,
        /// a flange of 40 up at x = 103..105; sheet 2 thick, both sides and the edge faces) is read, its parts detected,
        /// converted by the Import3DFile work unit run as UCFObjectSelection.ProcessImport3D runs it, and its parts list
        /// exported to CSV.
        /// </summary>
        [Fact]
        public void StepBracketBecomesOneFoldOfItsRadiusAndThicknessAndIsListed()
        {
            string sStep = Path.Combine(Path.GetTempPath(), "Bracket.stp");
            WriteBracket(sStep);

            // the loading of UCFObjectSelection: ReadSTEP, then the AIWorkUnit on its entities, then the part detection
            ReadSTEP reader = new ReadSTEP(sStep);
            reader.DoWork();
            Model vImport = new Model();
            AIWorkUnit ai = new AIWorkUnit(vImport, reader.Units, reader.Entities, reader.Blocks, true);
            ai.DoWork();
            // Part detection below is built from vImport.Blocks, so it has to see the blocks the
            // AIWorkUnit produced, not the ones read from the file.
            vImport.Blocks = ai.NewBlocks;
            AIManager.CheckOutputFileNames();
            ObjectSelection.Init(vImport);
            ObjectSelection._PartDetection = new PartDetection(vImport.Blocks, true);
            // Single throws unless detection finds exactly one root part; that part is then
            // selected by its parent and name.
            PartDetectionTreeItem item = ObjectSelection._PartDetection._lPartDetectionRoot.Single();
            ObjectSelection.SelectItems(item.ParentItem, item.PartName);

            // the conversion: ProcessImport3D starts Import3DFile in the design viewport
            List<CustomEntity> lFaces = null;
            bool bAllTransparent = false;
            CustomBoundingBox box = null;
            // lFaces starts out null and is handed to Import3DFile right after this call.
            ObjectSelection.GetAllEntities(null, UserMode._dTolerance, ref lFaces, ref bAllTransparent, ref box, false);
            DesignViewport vDesign = new DesignViewport();
            vDesign.Reset(true);
            Exception failure = null;
            ManualResetEventSlim finished = new ManualResetEventSlim();
            // The work runs asynchronously. Both events set the flag, and WorkFailed also stores
            // the error so the assertion below can require it to be null.
            vDesign.WorkCompleted += (s, e) => finished.Set();
            vDesign.WorkFailed += (s, e) =>
            {
                failure = e.Error;
                finished.Set();
            };
            ViewportManager.StartWork(vDesign, new Import3DFile(vImport, null, lFaces, true));
            // This waits at most 600 × 50 ms = 30 s, calling Application.DoEvents each round; if
            // the work is still unfinished, the first assertion fails.
            for (int i = 0; i < 600 && !finished.IsSet; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(finished.IsSet);
            Assert.Null(failure);

            List<ProcSurfaceObject> lObjects = ProcSurfaceObjectList.ProcSurfObj;
            Assert.Equal(3, lObjects.Count);
            // Exactly one of the three objects is a fold, with inner radius R = 3 and a 90° angle;
            // every object must carry thickness T = 2, compared to 6 decimal places.
            ProcSurfaceObject fold = Assert.Single(lObjects, o => o.FoldingObject);
            Assert.Equal(R, fold.Radius, 6);
            Assert.Equal(90, fold.Angle, 6);
            Assert.All(lObjects, o => Assert.Equal(T, o.SheetThickness, 6));

            // the parts list (UCFObjectSelection.ExportListOfParts with the detected parts) read back as text
            string sCsv = Path.Combine(Path.GetTempPath(), "Bracket.csv");
            ExportManager.ExportToCSV(sCsv, new List<List<PartDetectionTreeItem>> { ObjectSelection._PartDetection._lPartDetectionRoot });
            string[] lines = File.ReadAllLines(sCsv);
            // The file holds one header line plus one row for the single part; field 0 is skipped
            // and fields 1 to 4 are compared.
            Assert.Equal(2, lines.Length);
            string[] fields = lines[1].Split(';');
            Assert.Equal(new[] { "Bracket", "Bracket", "1", "2" }, fields.Skip(1).Take(4));
        }

        private static void WriteBracket(string sFileName)
        {
            // The bend axis runs along y through x = 100, z = 5, taking angle 0 along +x and π/2
            // along −z. For radius 3 that gives (103, 0, 5) to (100, 0, 2), which is the plate
            // top; for radius 5 it gives (105, 0, 5) to (100, 0, 0), which is the plate bottom.
            Plane bendFrame = new Plane(new Point3D(100, 0, 5), new Vector3D(1, 0, 0), new Vector3D(0, 0, -1));
            // The plate has no face at x = 100 and the flange none at z = 5, because the two
            // cylinders join them there; the flange rises 40 from z = 5 to z = 45.
            List<Surface> faces = new List<Surface>
            {
                Quad(0, 0, 0, 100, 0, 0, 100, W, 0, 0, W, 0),
                Quad(0, 0, T, 100, 0, T, 100, W, T, 0, W, T),
                Quad(0, 0, 0, 0, W, 0, 0, W, T, 0, 0, T),
                Quad(0, 0, 0, 100, 0, 0, 100, 0, T, 0, 0, T),
                Quad(0, W, 0, 100, W, 0, 100, W, T, 0, W, T),
                new CylindricalSurface(bendFrame, R, 0, Math.PI / 2, 0, W, null),
                new CylindricalSurface(bendFrame, R + T, 0, Math.PI / 2, 0, W, null),
                Quad(103, 0, 5, 103, W, 5, 103, W, 45, 103, 0, 45),
                Quad(105, 0, 5, 105, W, 5, 105, W, 45, 105, 0, 45),
                Quad(103, 0, 45, 105, 0, 45, 105, W, 45, 103, W, 45),
                Quad(103, 0, 5, 105, 0, 5, 105, 0, 45, 103, 0, 45),
                Quad(103, W, 5, 105, W, 5, 105, W, 45, 103, W, 45)
            };
            Block block = new Block("Bracket");
            block.Entities.Add(new Brep(faces));
            BlockKeyedCollection blocks = new BlockKeyedCollection();
            blocks.Add(block);
            // The part is written through a reference to block "Bracket", which is the name the
            // CSV row is expected to show.
            List<Entity> entities = new List<Entity> { new BlockReference("Bracket") };
            new WriteSTEP(new WriteParamsWithUnits(entities, new LayerKeyedCollection(), blocks, linearUnitsType.Millimeters, false), sFileName).DoWork();
        }

        /// <summary>Planar face bounded by the polygon of the given x, y, z triples.</summary>
        private static PlanarSurface Quad(params double[] c)
        {
            List<Point3D> points = new List<Point3D>();
            // The coordinates come as x, y, z triples; the modulo closes the loop from the last
            // point back to the first.
            for (int i = 0; i < c.Length; i += 3)
            {
                points.Add(new Point3D(c[i], c[i + 1], c[i + 2]));
            }
            List<ICurve> loop = new List<ICurve>();
            for (int i = 0; i < points.Count; i++)
            {
                loop.Add(new Line(points[i], points[(i + 1) % points.Count]));
            }
            // The x axis follows the first edge and the normal is the cross product of the first
            // two edges, so point order sets the facing side. For the first quad, (100, 0, 0) ×
            // (0, 60, 0) gives +z, and y = z × x gives +y.
            Vector3D vX = points[1] - points[0];
            vX.Normalize();
            Vector3D vNormal = Vector3D.Cross(points[1] - points[0], points[2] - points[1]);
            vNormal.Normalize();
            return new PlanarSurface(new Plane(points[0], vX, Vector3D.Cross(vNormal, vX)), new List<List<ICurve>> { loop });
        }
    }
}
