/*
 * Builds a bent sheet-metal part through the same static list calls the modelling modes use, then
 * checks its model in three ways: undo and redo of a fold alteration, a round trip through a .luf
 * XML file, and no file being written for a part made during a 3D import at the demo level.
 * BentPart resets the shared static object list on a new viewport, adds a plate, then a fold and a
 * flange pulled from the plate's far edge, and records each step as an action. The tests then read
 * and change that shared state through static calls, so each test starts by building a part or
 * resetting the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldFileFormat;
using UnfoldSettings;
using Xunit;

namespace ZenriVo.Tests
{
    /// <summary>
    /// A part made as the modes make it: a 200 x 100 plate (CreateMode.FinishObject), then a 90° fold on its far edge
    /// with a 50 flange (the intrados branch of PullMode.addMultipleMesh), drawn in a design viewport.
    /// </summary>
    internal sealed class BentPart
    {
        #region Fields

        /// <summary>
        /// The plate spans 0 to PLATE_LENGTH along Y, so the fold edge lies at y = PLATE_LENGTH;
        /// the flange is pulled FLANGE_LENGTH along +Z.
        /// </summary>
        public const double PLATE_LENGTH = 100;
        public const double FLANGE_LENGTH = 50;

        public readonly DesignViewport Viewport;
        /// <summary>
        /// Plate, Fold and Flange hold the names addProcSurfObj returns; objects are looked up by
        /// these names, not kept as references.
        /// </summary>
        public readonly string Plate;
        public readonly string Fold;
        public readonly string Flange;

        #endregion

        #region Constructor

        /// <summary>Plate 200 x 100 with a 90° fold (radius dRadius) and a 50 flange on its edge y = 100, pulled from its bottom edge or its top edge (bTopEdge, as the pull mode does).</summary>
        public BentPart(double dThickness, double dRadius, bool bTopEdge = false)
        {
            // The shared settings are changed in place and never restored here, so code running
            // afterwards sees this thickness and radius.
            SettingsManager._settings.Ep = dThickness;
            SettingsManager._settings.dInteriorRadius = dRadius;
            Viewport = new DesignViewport();
            // The count checks in the tests rely on the list starting empty on this viewport.
            ProcSurfaceObjectList.Reset(Viewport);

            Point3D p0 = new Point3D(0, 0, 0);
            Point3D p1 = new Point3D(200, 0, 0);
            ProcSurfaceObjectList.CleanDrawingAndRefreshList();
            // The edge (0,0,0)-(200,0,0) is swept 100 along Y with its depth +Z by the thickness,
            // and it has no parent.
            Plate = ProcSurfaceObjectList.addProcSurfObj(ref p0, ref p1, new Vector3D(0, PLATE_LENGTH, 0), new Vector3D(0, 0, dThickness), 90, 1, null, false, -1, true);
            // The plate is its own undo step: the second Undo in the first test removes everything
            // after it.
            ProcSurfaceObjectList.AddObjectToActionsList(ProcSurfaceObjectList.CurrentBlock, ActionType.ActNew);
            ProcSurfaceObjectList.RefreshAndDrawObjects(false);

            // With bTopEdge the edge is taken on the plate's upper face z = thickness instead of
            // its lower face z = 0.
            Point3D e0 = new Point3D(0, PLATE_LENGTH, bTopEdge ? dThickness : 0);
            Point3D e1 = new Point3D(200, PLATE_LENGTH, bTopEdge ? dThickness : 0);
            Vector3D vPull = new Vector3D(0, 0, FLANGE_LENGTH);
            ProcSurfaceObjectList.CleanDrawingAndRefreshList();
            // The fold is parented to the plate and gets the bend radius; its depth points -Y by
            // the thickness.
            Fold = ProcSurfaceObjectList.addProcSurfObj(ref e0, ref e1, vPull, new Vector3D(0, -dThickness, 0), 90, 0, Plate, false, dRadius, true);
            // The flange is parented to the fold and takes the fold's depth direction; both are
            // recorded below as a single AT_MULTIPLE_MESH step, so one Undo removes them together.
            Flange = ProcSurfaceObjectList.addProcSurfObj(ref e0, ref e1, vPull, ProcSurfaceObjectList.getProcSurfObjDepthDirection(Fold), 90, 1, Fold, false, -1, true);
            ProcSurfaceObjectList.AddObjectToActionsList(ProcSurfaceObjectList.CurrentBlock, ActionType.AT_MULTIPLE_MESH);
            ProcSurfaceObjectList.RefreshAndDrawObjects(false);
        }

        #endregion

        #region Methods

        public static ProcSurfaceObject Get(string sName)
        {
            return ProcSurfaceObjectList.getProcSurObjByName(sName);
        }

        /// <summary>Both points of the start edge of object sName lie on the line x = any, y = dY, z = dZ.</summary>
        public static void AssertEdgeAt(string sName, double dY, double dZ)
        {
            ProcSurfaceObject obj = Get(sName);
            // Only Y and Z are checked because the edge runs along X; the final 6 is the number of
            // decimal places compared.
            foreach (Point3D p in new[] { obj.OrigEdgeP1, obj.OrigEdgeP2 })
            {
                Assert.Equal(dY, p.Y, 6);
                Assert.Equal(dZ, p.Z, 6);
            }
        }

        /// <summary>
        /// The tests expect one drawn block reference per object: 3 for the whole part, 1 for the
        /// plate alone.
        /// </summary>
        public int DrawnReferences()
        {
            return Viewport.Entities.OfType<BlockReference>().Count();
        }

        #endregion
    }

    public class PartModelTests
    {
        /// <summary>
        /// With T = R = 2 the outer bend radius R + T is 4, so the flange edge of the 90° part is
        /// at y = 104, z = 4.
        /// </summary>
        private const double T = 2;
        private const double R = 2;

        [Fact]
        public void FoldAlteredOnAPlateIsUndoneAndRedoneWithItsFlange()
        {
            BentPart part = new BentPart(T, R);

            // the flange starts where the outer face of the fold (radius R + T) ends
            Assert.Equal(3, ProcSurfaceObjectList.getNbProcSurfObj());
            Assert.True(BentPart.Get(part.Fold).FoldingObject);
            Assert.Equal(part.Plate, BentPart.Get(part.Fold).ParentBlockName);
            Assert.Equal(part.Fold, BentPart.Get(part.Flange).ParentBlockName);
            BentPart.AssertEdgeAt(part.Flange, 100 + R + T, R + T);
            Assert.Equal(3, part.DrawnReferences());

            // an alteration of the fold recorded as its own step: it closes to 45°, the flange follows the end of the bend
            ProcSurfaceObject fold = BentPart.Get(part.Fold);
            // The fold is changed on the object itself, UpdateProcSurfObjAndFamily recomputes it
            // and its descendants so the flange moves, and only then is the change recorded as a
            // separate step; the direction (0,50,50) is the 45° pull.
            fold.Angle = 45;
            fold.Direction = new Vector3D(0, 50, 50);
            ProcSurfaceObjectList.UpdateProcSurfObjAndFamily(ProcSurfaceObjectList.getProcSurfObjIndex(part.Fold));
            ProcSurfaceObjectList.AddObjectToActionsList(part.Fold, ActionType.AT_ALTER_OBJECT);
            ProcSurfaceObjectList.RefreshAndDrawObjects(false);
            // With R + T = 4: dS = 4·sin 45° ≈ 2.828427 and dC = 4·(1 − cos 45°) ≈ 1.171573, so
            // the flange edge lies at y ≈ 102.828427, z ≈ 1.171573.
            double dS = (R + T) * Math.Sin(Math.PI / 4);
            double dC = (R + T) * (1 - Math.Cos(Math.PI / 4));
            BentPart.AssertEdgeAt(part.Flange, 100 + dS, dC);

            // undo as UCFDesign.UndoButton: back to 90°, then back to the plate alone
            Assert.True(Actions.Undo(true) > -1);
            ProcSurfaceObjectList.RefreshGeometry(true);
            Assert.Equal(90, BentPart.Get(part.Fold).Angle);
            BentPart.AssertEdgeAt(part.Flange, 100 + R + T, R + T);
            Assert.True(Actions.Undo(true) > -1);
            ProcSurfaceObjectList.RefreshGeometry(true);
            Assert.Equal(new[] { part.Plate }, ProcSurfaceObjectList.ProcSurfObj.Select(o => o.ObjectName));
            Assert.Equal(1, part.DrawnReferences());

            // redo as UCFDesign.RedoButton: the fold and flange come back, then the 45° alteration; nothing after it
            Assert.True(Actions.Redo() > -1);
            ProcSurfaceObjectList.RefreshGeometry(true);
            Assert.True(Actions.Redo() > -1);
            ProcSurfaceObjectList.RefreshGeometry(true);
            Assert.Equal(45, BentPart.Get(part.Fold).Angle);
            BentPart.AssertEdgeAt(part.Flange, 100 + dS, dC);
            Assert.Equal(3, part.DrawnReferences());
            Assert.Equal(-1, Actions.Redo());
        }

        [Fact]
        public void PartSavedAsLufIsReadBackEqual()
        {
            BentPart part = new BentPart(T, R);
            ProcSurfaceObjectList.AlterObject(part.Plate, new Point3D(0, 0, 0), null, 10, 5, 2, null);
            // One circle of radius 10 at the plate's centre (100,50); the check near the end
            // expects exactly this one inner contour after the read.
            ProcSurfaceObjectList.AddHoles(part.Plate, new List<CompositeCurve> { new CompositeCurve(new Circle(Plane.XY, new Point3D(100, 50, 0), 10)) }, false);
            // The expected values are copies, so they do not depend on the list's own objects,
            // which is reset and refilled below.
            List<ProcSurfaceObject> lSaved = ProcSurfaceObjectList.ProcSurfObj.Select(o => new ProcSurfaceObject(o)).ToList();
            string sFile = Path.Combine(Path.GetTempPath(), "PartSavedAsLufIsReadBackEqual.luf");

            ProcSurfaceObjectList.SerializeToXMLFile(sFile);
            // A fresh viewport and an empty list, so everything compared below comes from the
            // file.
            ProcSurfaceObjectList.Reset(new DesignViewport());
            ProcSurfaceObjectList.DeSerializeFromXMLFile(sFile);
            ProcSurfaceObjectList.RefreshAndDrawObjects(false);

            List<ProcSurfaceObject> lRead = ProcSurfaceObjectList.ProcSurfObj;
            Assert.Equal(lSaved.Select(o => o.ObjectName), lRead.Select(o => o.ObjectName));
            // Objects are paired by index, which holds only because the name sequence has just
            // been shown to match in order.
            for (int i = 0; i < lSaved.Count; i++)
            {
                ProcSurfaceObject a = lSaved[i];
                ProcSurfaceObject b = lRead[i];
                Assert.Equal(a.ParentBlockName, b.ParentBlockName);
                Assert.Equal(a.FoldingObject, b.FoldingObject);
                Assert.Equal(a.Angle, b.Angle);
                Assert.Equal(a.Radius, b.Radius);
                Assert.Equal(a.SheetThickness, b.SheetThickness);
                // Coordinates are rounded to 6 decimals, so tiny floating differences from the XML
                // round trip do not fail the comparison.
                Assert.Equal(Coordinates(a.OrigEdgeP1, a.OrigEdgeP2), Coordinates(b.OrigEdgeP1, b.OrigEdgeP2));
                Assert.Equal(Coordinates(a.Direction, a.DepthDirection), Coordinates(b.Direction, b.DepthDirection));
                Assert.Equal(Coordinates(Vertices(a.ExtContourAdapt)), Coordinates(Vertices(b.ExtContourAdapt)));
                Assert.Equal(a.IntContour.Select(c => Coordinates(Vertices(c))), b.IntContour.Select(c => Coordinates(Vertices(c))));
            }
            Assert.Single(lRead[0].IntContour);
            // Reading the file leaves no step to undo.
            Assert.Equal(-1, Actions.Undo(true));
        }

        [Fact]
        public void PartMadeDuringA3DImportIsNotSavedAtTheUnlicensedLevel()
        {
            ProcSurfaceObjectList.Reset(new DesignViewport());
            string sFile = Path.Combine(Path.GetTempPath(), "PartMadeDuringA3DImportIsNotSaved.luf");
            // The file is deleted first, so a leftover from an earlier run cannot make the final
            // Exists check pass.
            File.Delete(sFile);
            Point3D p0 = new Point3D(0, 0, 0);
            Point3D p1 = new Point3D(50, 0, 0);
            // The import flag is set only around the creation; finally clears it even if the
            // creation throws, so other tests never see it.
            UserMode.Import3D_InProgress = true;
            try
            {
                ProcSurfaceObjectList.addProcSurfObj(ref p0, ref p1, new Vector3D(0, 50, 0), new Vector3D(0, 0, 2), 90, 1, null, false);
            }
            finally
            {
                UserMode.Import3D_InProgress = false;
            }

            // The demo level is asserted first, so a run at another level fails here with a clear
            // cause rather than at the file check.
            Assert.Equal(LType.DEMO, SettingsManager.LevelType);
            Assert.True(ProcSurfaceObjectList.IsInImport3D_DEMO());
            ProcSurfaceObjectList.SerializeToXMLFile(sFile);
            Assert.False(File.Exists(sFile));
        }

        private static List<Point3D> Vertices(CustomContour contour)
        {
            return contour.Edges.SelectMany(e => e.Points).ToList();
        }

        private static IEnumerable<double> Coordinates(params Point3D[] points)
        {
            // The cast is needed: without it the array would bind back to this params overload and
            // recurse endlessly.
            return Coordinates((IEnumerable<Point3D>)points);
        }

        private static IEnumerable<double> Coordinates(params Vector3D[] vectors)
        {
            return Coordinates(vectors.Select(v => new Point3D(v.X, v.Y, v.Z)));
        }

        private static IEnumerable<double> Coordinates(IEnumerable<Point3D> points)
        {
            // Materialised as a List so Assert.Equal compares the rounded values element by
            // element.
            return points.SelectMany(p => new[] { p.X, p.Y, p.Z }).Select(d => Math.Round(d, 6)).ToList();
        }
    }
}
