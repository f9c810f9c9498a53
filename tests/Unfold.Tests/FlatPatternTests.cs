using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldFileFormat;
using Xunit;

namespace ZenriVo.Tests
{
    /// <summary>
    /// Flat-pattern tests run UCFUnfold on a part built in code, with no window, and check the
    /// result against figures worked out by hand.
    /// </summary>
    public class FlatPatternTests
    {
        /// <summary>
        /// Plate 100, 90° fold, flange 50 unfolded as UCFUnfold does: the flat length is the two straights plus the
        /// developed length of the bend on its neutral fibre, (π/2)(R + K T), K by DIN 6935 worked out by hand:
        /// R = T gives K = (0.65 + 0.5 log10 1) / 2 = 0.325; R / T = 6 (above 5) gives K = 0.5.
        /// </summary>
        [Theory]
        [InlineData(2.0, 2.0, 0.325)]
        [InlineData(1.0, 6.0, 0.5)]
        public void FlatLengthIsTheStraightsPlusTheBendOnItsNeutralFibre(double dThickness, double dRadius, double dKFactor)
        {
            // The part is not kept. The test relies on the construction alone leaving the plate,
            // fold and flange that UnFolding reads.
            new BentPart(dThickness, dRadius);
            // With T = 2, R = 2, K = 0.325: 100 + 1.5708 x (2 + 0.65) + 50 = 154.163. With T = 1,
            // R = 6, K = 0.5: 100 + 1.5708 x 6.5 + 50 = 160.210.
            double dFlatLength = BentPart.PLATE_LENGTH + Math.PI / 2 * (dRadius + dKFactor * dThickness) + BentPart.FLANGE_LENGTH;

            UnfoldViewport viewport = new UnfoldViewport();
            // 0 is the success code, and the viewport has to hold the flat pattern before its box
            // is read.
            Assert.Equal(0, UCFUnfold.UnFolding(viewport));

            // The box is refreshed first, so BoxMin and BoxMax describe the entities UnFolding
            // just added.
            viewport.Entities.UpdateBoundingBox();
            // The flat length lies along Y. Three decimals absorb the rounding of the drawn
            // geometry.
            Assert.Equal(dFlatLength, viewport.Entities.BoxMax.Y - viewport.Entities.BoxMin.Y, 3);
            // The width along X must stay 200 whatever the thickness and radius, since only the
            // length develops.
            Assert.Equal(200, viewport.Entities.BoxMax.X - viewport.Entities.BoxMin.X, 3);
        }

        /// <summary>
        /// A round hole added to the plate (as the hole mode adds it) is cut in the flat pattern, at its place.
        /// </summary>
        [Fact]
        public void HoleOfThePlateIsCutInTheFlatPattern()
        {
            BentPart part = new BentPart(2, 2);
            ProcSurfaceObjectList.AddHoles(part.Plate, new List<CompositeCurve> { new CompositeCurve(new Circle(Plane.XY, new Point3D(100, 50, 0), 10)) }, false);

            UnfoldViewport viewport = new UnfoldViewport();
            Assert.Equal(0, UCFUnfold.UnFolding(viewport));

            viewport.Entities.UpdateBoundingBox();
            Point3D pMin = viewport.Entities.BoxMin;
            // A hole can come as a loose Arc or as arcs inside a CompositeCurve, so both are
            // flattened into one list before the search.
            List<Arc> lArcs = viewport.Entities.SelectMany(e => e is CompositeCurve cc ? cc.CurveList.Cast<object>() : new object[] { e }).OfType<Arc>().ToList();
            // Centre measured from the box minimum, so the check does not depend on where the flat
            // pattern is placed.
            Assert.Contains(lArcs, a => Math.Abs(a.Radius - 10) < 1e-6 && Math.Abs(a.Center.X - pMin.X - 100) < 1e-6 && Math.Abs(a.Center.Y - pMin.Y - 50) < 1e-6);
        }

        /// <summary>
        /// A 90° fold of inner radius R = 2 on a sheet T = 2 whose edge runs along X from (10,0,0) to (0,0,0), the
        /// outer face at z = T, bending down around the centre (5, 0, -R). By hand: the outer virtual sharp is at
        /// R + T from the edge on the outer face, the inner one at R on the inner face, the middles of the arcs at 45°.
        /// </summary>
        [Fact]
        public void DimensionPointsOfA90DegreeFoldLieWhereTheHandRulePutsThem()
        {
            const double R = 2;
            const double T = 2;
            // The edge runs from x = 10 to x = 0, so its middle, x = 5, is the x of every expected
            // point.
            Segment3D seg = new Segment3D(new Point3D(10, 0, 0), new Point3D(0, 0, 0));
            Vector3D vDepth = new Vector3D(0, 0, T);
            double dA = Math.PI / 2;
            // sin 45° = cos 45° ≈ 0.7071, used for the middles of the arcs.
            double dS = Math.Sqrt(0.5);

            Point3D pExt = MathUtils.ComputeEpureEXT(seg, dA, R, vDepth, out Point3D pExtTangent, out Vector3D vFlange);
            AssertNear(new Point3D(5, R + T, T), pExt);
            AssertNear(new Point3D(5, R + T, -R), pExtTangent);
            // The flange leaves the fold straight down, as the bend turns 90° below the sheet.
            AssertNear(new Point3D(0, 0, -1), new Point3D(vFlange.X, vFlange.Y, vFlange.Z));

            Point3D pInt = MathUtils.ComputeEpureINT(seg, dA, R, vDepth, out Point3D pIntTangent, out _);
            AssertNear(new Point3D(5, R, 0), pInt);
            AssertNear(new Point3D(5, R, -R), pIntTangent);

            // Both are passed by ref, start null and are reused by the two middle-point calls.
            Point3D pTangent = null;
            Vector3D vNormal = null;
            // (R + T) x 0.7071 = 2.828, so the outer middle is (5, 2.828, 0.828).
            AssertNear(new Point3D(5, (R + T) * dS, -R + (R + T) * dS), MathUtils.ComputeMilieuEXT(seg, dA, R, vDepth, ref pTangent, ref vNormal));
            // R x 0.7071 = 1.414, so the inner middle is (5, 1.414, -0.586).
            AssertNear(new Point3D(5, R * dS, -R + R * dS), MathUtils.ComputeMilieuINT(seg, dA, R, vDepth, ref pTangent, ref vNormal));
        }

        private static void AssertNear(Point3D expected, Point3D actual)
        {
            Assert.NotNull(actual);
            // The message prints both points, so a failure shows which coordinate moved.
            Assert.True(expected.DistanceTo(actual) < 1e-9, "expected " + expected + ", got " + actual);
        }
    }
}
