/*
 * Feeds synthetic images of each target type through detection: chessboard, symmetric and
 * asymmetric circle grids, and the LED dot board. The checks confirm that found points land on the
 * drawn positions and that PositionsGrid is indexed [column, row]. Images without a pattern must
 * yield NotDetectedTarget. Print images produced by GeneratePrintImage are fed back into
 * DetectTarget, so generation and detection are checked against each other.
 */
using System;
using System.Linq;
using ELVIFEN.Camera.Calibration.Targets;
using OpenCvSharp;
using Xunit;

namespace ELVIFEN.Camera.Calibration.Tests
{
    public class TargetDetectionTests
    {
        [Fact]
        public void ChessboardCornersAreFoundInRowOrder()
        {
            // Chessboard(9, 6, 25) and Drawing.Chessboard(9, 6, ...) both count inner corners, so
            // 9 x 6 = 54 positions are expected.
            var board = new Chessboard(9, 6, 25);
            using (var img = Drawing.Chessboard(9, 6, 30, 40, new Size(400, 320)))
            {
                var detected = board.DetectTarget(img);
                Assert.IsType<DetectedCalibrationTarget>(detected);
                Assert.Equal(54, detected.Positions.Length);
                // first inner corner at 40 + 30 = 70, corner [8, 5] at 70 + 8 * 30 = 310 / 70 + 5 * 30 = 220
                Assert.InRange(detected.PositionsGrid[0, 0].X, 69, 71);
                Assert.InRange(detected.PositionsGrid[0, 0].Y, 69, 71);
                Assert.InRange(detected.PositionsGrid[8, 5].X, 309, 311);
                Assert.InRange(detected.PositionsGrid[8, 5].Y, 219, 221);
                // FastDetectTarget must also succeed on the same clean image.
                Assert.IsType<DetectedCalibrationTarget>(board.FastDetectTarget(img));
                // DrawTarget is given a BGR copy of the grey image and must return an image of the
                // same size.
                using (var drawn = board.DrawTarget(img.CvtColor(ColorConversionCodes.GRAY2BGR), detected.Positions))
                    Assert.Equal(img.Size(), drawn.Size());
                // physical points are centred: corner (0, 0) at (-4 * 25, -2.5 * 25)
                Assert.Equal(new Point3f(-100f, -62.5f, 0), board.PhysicalPointsGrid[0, 0]);
            }
        }

        [Fact]
        public void ImageWithoutTargetGivesNotDetectedTarget()
        {
            using (var img = new Mat(240, 320, MatType.CV_8UC1, Scalar.All(128)))
            {
                // A uniform mid-grey image has no corners or blobs, so each of the three target
                // types must report NotDetectedTarget. A NotDetectedTarget built directly from the
                // image reports Detected as false.
                Assert.IsType<NotDetectedTarget>(new Chessboard(9, 6, 25).DetectTarget(img));
                Assert.IsType<NotDetectedTarget>(new CircleGrid(Symmetry.SymmetricGrid) { PatternWidth = 7, PatternHeight = 5 }.DetectTarget(img));
                Assert.IsType<NotDetectedTarget>(new LEDDotBoard { PatternWidth = 5, PatternHeight = 4 }.DetectTarget(img));
                Assert.False(new NotDetectedTarget(img).Detected);
            }
        }

        [Fact]
        public void SymmetricCircleGridIsDetectedAndSortedIntoTheGrid()
        {
            // Circles of radius 12 are drawn black and antialiased, 45 px apart, starting at (60,
            // 60). Each grid[x, y] must lie within 1 px of its drawn centre, which pins down both
            // the ordering and the precision.
            var target = new CircleGrid(Symmetry.SymmetricGrid) { PatternWidth = 7, PatternHeight = 5, ElementDistance = 10 };
            using (var img = new Mat(300, 400, MatType.CV_8UC1, Scalar.All(255)))
            {
                for (int y = 0; y < 5; y++)
                    for (int x = 0; x < 7; x++)
                        img.Circle(new Point(60 + 45 * x, 60 + 45 * y), 12, Scalar.All(0), -1, LineTypes.AntiAlias);
                var detected = target.DetectTarget(img);
                Assert.IsType<DetectedCalibrationTarget>(detected);
                var grid = detected.PositionsGrid;
                for (int y = 0; y < 5; y++)
                    for (int x = 0; x < 7; x++)
                    {
                        Assert.InRange(grid[x, y].X, 60 + 45 * x - 1, 60 + 45 * x + 1);
                        Assert.InRange(grid[x, y].Y, 60 + 45 * y - 1, 60 + 45 * y + 1);
                    }
                Assert.IsType<DetectedCalibrationTarget>(target.FastDetectTarget(img));
                // DrawTarget is called on the single-channel image and must return an image with
                // some non-zero pixels.
                using (var drawn = target.DrawTarget(img, detected.Positions))
                    Assert.True(Cv2.CountNonZero(drawn) > 0);
            }
        }

        [Fact]
        public void AsymmetricCircleGridIsDetected()
        {
            // OpenCV layout: row i, column j at ((2j + i % 2) * s, i * s)
            var target = new CircleGrid(Symmetry.AsymmetricGrid) { PatternWidth = 4, PatternHeight = 7, ElementDistance = 10 };
            using (var img = new Mat(360, 360, MatType.CV_8UC1, Scalar.All(255)))
            {
                // With a spacing of 30 px, odd rows start 30 px further right than even rows,
                // which matches the layout in the comment above.
                for (int i = 0; i < 7; i++)
                    for (int j = 0; j < 4; j++)
                        img.Circle(new Point(60 + (2 * j + i % 2) * 30, 60 + i * 30), 9, Scalar.All(0), -1, LineTypes.AntiAlias);
                var detected = target.DetectTarget(img);
                Assert.IsType<DetectedCalibrationTarget>(detected);
                var all = detected.Positions;
                Assert.Equal(28, all.Length);
                // every drawn centre is reported once
                for (int i = 0; i < 7; i++)
                    for (int j = 0; j < 4; j++)
                    {
                        var c = new Point2f(60 + (2 * j + i % 2) * 30, 60 + i * 30);
                        // Assert.Single with a predicate fails both when a centre is missing and
                        // when two reported points lie within 1.5 px of it. Only presence is
                        // checked here, not the order.
                        Assert.Single(all, p => p.DistanceTo(c) < 1.5);
                    }
            }
        }

        [Fact]
        public void PrintedLedBoardIsDetectedAgain()
        {
            // the detection counts at most 1500 lit pixels, so 12 dots of radius 5
            var board = new LEDDotBoard { PatternWidth = 4, PatternHeight = 3, ElementDistance = 20 };
            // The print is split into 4 x 3 cells of 100 x 100 px. The dots are lit, 255, as the
            // pixel checks show.
            using (var print = board.GeneratePrintImage(400, 300))
            {
                // dots at the cell centres: (50 + 100 x, 50 + 100 y)
                Assert.Equal(255, print.At<byte>(50, 50));
                // At takes the row first, so (250, 350) is x = 350, y = 250, the centre of column
                // 3, row 2.
                Assert.Equal(255, print.At<byte>(250, 350));
                var detected = board.DetectTarget(print);
                Assert.IsType<DetectedCalibrationTarget>(detected);
                var grid = detected.PositionsGrid;
                for (int y = 0; y < 3; y++)
                    for (int x = 0; x < 4; x++)
                    {
                        // Detected dot centres must lie within 0.5 px of the cell centres, a
                        // tighter bound than for the drawn circle grids.
                        Assert.InRange(grid[x, y].X, 50 + 100 * x - 0.5, 50 + 100 * x + 0.5);
                        Assert.InRange(grid[x, y].Y, 50 + 100 * y - 0.5, 50 + 100 * y + 0.5);
                    }
                using (var drawn = board.DrawTarget(print.CvtColor(ColorConversionCodes.GRAY2BGR), detected.Positions))
                    Assert.Equal(print.Size(), drawn.Size());
            }
        }

        [Fact]
        public void CircleGridPrintImageMatchesThePattern()
        {
            var target = new CircleGrid { PatternWidth = 7, PatternHeight = 5 };
            using (var print = target.GeneratePrintImage(400, 300))
            using (var inverted = new Mat())
            using (var labels = new Mat())
            {
                // The circles are printed black on white, so inverting makes them foreground for
                // ConnectedComponents. The returned count includes label 0 for the background.
                Cv2.BitwiseNot(print, inverted);
                // a symmetric grid prints 7 circles in every row; plus the background label
                Assert.Equal(7 * 5 + 1, Cv2.ConnectedComponents(inverted, labels));
                // cells are 57 x 60, circles of radius 14.25 at (28.5, 30), in row 1 at (28.5, 90)
                Assert.Equal(0, print.At<byte>(30, 28));
                Assert.Equal(0, print.At<byte>(90, 28));
                // Detection is checked on a copy framed by 50 px of white on every side, not on
                // the bare print.
                using (var framed = print.CopyMakeBorder(50, 50, 50, 50, BorderTypes.Constant, Scalar.All(255)))
                    Assert.IsType<DetectedCalibrationTarget>(target.DetectTarget(framed));
            }
            // For 4 x 7 on a 400 x 300 print, the cells are 400 / 4 = 100 px wide; row 1 then has
            // its centre at y = 63.
            target = new CircleGrid(Symmetry.AsymmetricGrid) { PatternWidth = 4, PatternHeight = 7 };
            using (var print = target.GeneratePrintImage(400, 300))
            using (var inverted = new Mat())
            using (var labels = new Mat())
            {
                Cv2.BitwiseNot(print, inverted);
                Assert.Equal(4 * 7 + 1, Cv2.ConnectedComponents(inverted, labels));
                // cells are 100 x 42; row 1 is shifted by half a cell to (100, 63)
                Assert.Equal(0, print.At<byte>(63, 100));
                // In row 1 the unshifted position x = 50 is white, which confirms the half-cell
                // shift rather than an extra circle.
                Assert.Equal(255, print.At<byte>(63, 50));
                using (var framed = print.CopyMakeBorder(50, 50, 50, 50, BorderTypes.Constant, Scalar.All(255)))
                    Assert.IsType<DetectedCalibrationTarget>(target.DetectTarget(framed));
            }
        }
    }
}
