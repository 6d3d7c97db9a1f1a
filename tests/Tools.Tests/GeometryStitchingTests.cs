/*
 * The tests cover polygon containment, offsetting and clipping, a triangular polyline cut down by
 * half-planes in x, y and z = 1 - x - y, camera-image stitching, and IES save and load. The
 * stitching test fills every camera image from Dut, a linear function of the viewing angles, so
 * each stitched or resampled value can be checked against the formula at a known angle. The IES
 * test round-trips a document through a memory stream, then expects a validation error on save and
 * a parse error on a truncated text.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Tools.General.Geometry;
using Tools.Lighting.Coordinates;
using Tools.Lighting.IES;
using Tools.Lighting.Stitching;
using Xunit;

namespace Tools.Tests
{
    // Geometry of 011's zones, ICAO regions and chromaticity regions; camera stitching of
    // CameraGrid/ScreenGrid; IES grid export/import.
    public class GeometryStitchingTests
    {
        [Fact]
        public void Polygon_InsideOffsetAndClip()
        {
            var square = new Polygon("square", new List<PointF> { new PointF(0, 0), new PointF(0, 10), new PointF(10, 10), new PointF(10, 0) });
            square.CloseContour(1e10f);
            Assert.True(square.Closed);
            Assert.True(square.Inside(5, 5));
            Assert.False(square.Inside(11, 5));

            // Clockwise ring: a positive distance moves the edges inwards, a negative one outwards.
            Assert.False(square.AequiDist(1).Inside(square));
            // An offset of -1 grows the square to -1..11, so 10.5 lies inside and 11.5 outside.
            Polygon outer = square.AequiDist(-1);
            Assert.True(outer.Inside(square));
            Assert.True(outer.Inside(10.5f, 5));
            Assert.False(outer.Inside(11.5f, 5));

            var clip = new Polygon("clip");
            clip.Add(5, -5);
            clip.Add(15, -5);
            clip.Add(15, 15);
            clip.Add(5, 15);
            clip.UpdateBounds();
            // The square 0..10 meets the clip strip x 5..15, y -5..15 in the rectangle x 5..10, y
            // 0..10: four corners, with (7, 5) inside and (3, 5) outside.
            Polygon both = square.Clip(clip);
            Assert.True(both.Inside(7, 5));
            Assert.False(both.Inside(3, 5));
            Assert.Equal(4, both.Count);
        }

        [Fact]
        public void Polyline_CutByLimits_LikeEquationRegion()
        {
            var region = new Polyline();
            var corners = new[] { new PointF(0, 0), new PointF(1, 0), new PointF(0, 1) };
            // The modulo closes the triangle by joining the last corner back to the first.
            for (int i = 0; i < corners.Length; i++)
                region.Add(new StraightLineF(corners[i], corners[(i + 1) % corners.Length]));
            region.UpdateBounds();
            // y <= 0.5 and x >= 0.1
            region.Cut(new StraightLineF(StraightLineF.xyzcoordtype.coordY, StraightLineF.relationaltype.atMostEqual, 0, 0.5f));
            region.Cut(new StraightLineF(StraightLineF.xyzcoordtype.coordX, StraightLineF.relationaltype.atLeastEqual, 0, 0.1f));
            Assert.True(region._Inside(0.2f, 0.2f));
            Assert.False(region._Inside(0.2f, 0.6f));
            Assert.False(region._Inside(0.05f, 0.2f));
            // z = 1 - x - y >= 0.5 keeps the corner at the origin only.
            region.Cut(new StraightLineF(StraightLineF.xyzcoordtype.coordZ, StraightLineF.relationaltype.atLeastEqual, 0, 0.5f));
            Assert.True(region._Inside(0.2f, 0.2f));
            Assert.False(region._Inside(0.3f, 0.3f));
        }

        /// <summary>
        /// Weighting V by 10 and H by 1 makes any swap or offset of the axes show up in the values;
        /// the maximum is at the top right corner and the minimum at the bottom left.
        /// </summary>
        private static float Dut(double hDegree, double vDegree)
        {
            return (float)(hDegree + 10 * vDegree);
        }

        [Fact]
        public void Stitcher_MergesImagesIntoTheDutFunction()
        {
            // Camera field -5..5° x -2..2° at 0.05° per pixel; area -12..12° x -3..3°.
            var start = CameraCoordinate.FromHVDegree(-5, -2);
            var stop = CameraCoordinate.FromHVDegree(5, 2);
            // 10° at 0.05° per pixel gives 201 columns and 4° gives 81 rows, both ends included.
            var full = new CameraInfo(start, stop, 201, 81);
            var area = new DUTRange(DUTCoordinate.FromHVDegree(-12, -3), DUTCoordinate.FromHVDegree(12, 3));
            var gonio = new GoniometerInfo(-1, 1, -1, 1);
            var stitcher = new Stitcher(area, full, gonio);
            Assert.True(stitcher.ScanAreaOK);
            // The picture count must equal the total over the jagged rows of measurements.
            Assert.Equal(stitcher.NoOfPictures, stitcher.CameraMeasurements.Sum(row => row.Length));
            // A 24° by 6° area seen through a 10° by 4° field needs at least 3 by 2 = 6 images.
            Assert.True(stitcher.NoOfPictures >= 6);
            // No image has data yet, so stitching is not ready.
            Assert.False(stitcher.IsReadyForStitching());

            foreach (CameraMeasurement m in stitcher.CameraMeasurements.SelectMany(row => row))
            {
                // Each pixel sees the DUT direction goniometer position + camera direction.
                var image = new float[201, 81];
                for (int i = 0; i < 201; i++)
                    for (int j = 0; j < 81; j++)
                        image[i, j] = Dut(m.GoniometerPosition.HDegree + start.HDegree + i * 0.05, m.GoniometerPosition.VDegree + start.VDegree + j * 0.05);
                m.SetData(image, full, GridResolution.grid1);
            }

            DUTScanData result = stitcher.Stitch(GridResolution.grid1);
            Assert.Equal(-12, result.ScanArea.Start.HDegree, 6);
            Assert.Equal(3, result.ScanArea.Stop.VDegree, 6);
            // 2401 and 601 points over 24° and 6° mean a 0.01° spacing: 24 / 0.01 + 1 and 6 / 0.01
            // + 1.
            Assert.Equal(2401, result.Data.GetLength(0));
            Assert.Equal(601, result.Data.GetLength(1));
            Assert.Equal(Dut(-12, -3), result.Data[0, 0], 2);
            // Index 1250 is -12 + 12.5 = 0.5° and index 425 is -3 + 4.25 = 1.25°.
            Assert.Equal(Dut(0.5, 1.25), result.Data[1250, 425], 2);

            // 25 and 7 points over 24° and 6° give a 1° step.
            DUTScanData coarse = result.Resample(25, 7);
            float h = 0, v = 0;
            // The maximum value is returned and its location is written through the ref arguments:
            // Dut(12, 3) = 42 at H 12, V 3.
            Assert.Equal(Dut(12, 3), coarse.FindMaximum(ref h, ref v), 2);
            Assert.Equal(12f, h, 3);
            Assert.Equal(3f, v, 3);
            Assert.Equal(Dut(-12, -3), coarse.FindMinimum(ref h, ref v), 2);
        }

        [Fact]
        public void IesDocument_RoundTrip()
        {
            var document = new IesDocument
            {
                PhotometricType = IesPhotometricType.TypeA,
                KeywordMap = { TestDateAsDateTime = new System.DateTime(2024, 5, 17) },
                CompatibilitySettings = IesCompatibilitySettings.StrictLm63,
                HorizontalAngles = new[] { -10f, 0f, 10f },
                VerticalAngles = new[] { -5f, 5f },
                CandelaValues = new float[,] { { 1, 2 }, { 3, 4.5f }, { 5, 6 } }
            };
            document.KeywordMap.AddCustomKeyword("ORIGIN", "test");
            var stream = new MemoryStream();
            document.Save(stream);
            stream.Position = 0;
            IesDocument loaded = IesDocument.Load(stream);
            Assert.Equal(IesPhotometricType.TypeA, loaded.PhotometricType);
            Assert.Equal(document.HorizontalAngles, loaded.HorizontalAngles);
            Assert.Equal(document.VerticalAngles, loaded.VerticalAngles);
            Assert.Equal(4.5f, loaded.CandelaValues[1, 1]);
            Assert.Equal(new System.DateTime(2024, 5, 17), loaded.KeywordMap.TestDateAsDateTime);
            // The custom keyword is read back under its name with a leading underscore.
            Assert.Equal("test", loaded.KeywordMap["_ORIGIN"]);

            // Descending vertical angles make Save fail validation.
            document.VerticalAngles = new[] { 5f, -5f };
            Assert.Throws<IesValidationException>(() => document.Save(new MemoryStream()));
            // The text ends after a short numeric line, so Load throws a parse exception.
            Assert.Throws<IesParseException>(() => IesDocument.Load(new MemoryStream(System.Text.Encoding.ASCII.GetBytes("IESNA:LM-63-2002\nTILT=NONE\n1 -1 1 2"))));
        }
    }
}
