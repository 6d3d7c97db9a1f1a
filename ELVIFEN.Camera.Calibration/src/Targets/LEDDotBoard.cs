/*
 * Finds a grid of bright LED dots in a camera image and turns them into ordered calibration
 * points. It also supplies the matching physical board coordinates, a coloured drawing of
 * detections and a printable dot pattern. DetectTarget searches for a binary threshold at which
 * the number of distinct bright spots equals PatternWidth × PatternHeight, then refines each spot
 * to a centroid. It fits a homography from the simplified convex hull of those centroids to the
 * unit square and classifies the centroids into grid slots. GeneratePhysicalPointsGrid gives the
 * board coordinates centred on the middle of the pattern, with z = 0. DetectTarget, DrawTarget and
 * GeneratePhysicalPointsGrid log caught exceptions and return null or a partial result instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ELVIFEN.Camera.Calibration.Targets;
using ELVIFEN.OpenCVSharp;
using ELVIFEN.Tools.Data;
using log4net;
using OpenCvSharp;

namespace ELVIFEN.Camera.Calibration.Targets
{
    public class LEDDotBoard : CalibrationTarget, ICalibrationTarget, ICloneable
    {
        /// <summary>
        /// Logger named after this class; its level also decides SaveImages below.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override CalibrationTargetTypes CalibrationTargetType => CalibrationTargetTypes.LEDDots;

        /// <summary>
        /// Row colours for DrawTarget, indexed by row number; there are six entries, so a seventh
        /// row makes the lookup there throw, and that exception is caught and logged.
        /// </summary>
        private readonly Scalar[] colors = new[] { Scalar.Red, Scalar.Orange, Scalar.Yellow, Scalar.LimeGreen, Scalar.Cyan, Scalar.Blue };

        /// <summary>
        /// True when debug logging is enabled for this class's logger.
        /// </summary>
        static bool SaveImages => Log.Logger.IsEnabledFor(log4net.Core.Level.Debug);

        /// <summary>
        /// Origin plus one point along each of X, Y and Z, each one ElementDistance away; a new
        /// array is built on every read.
        /// </summary>
        public Point3f[] CoordinateSystem =>
            new[] {
                new Point3f(0, 0, 0), new Point3f(ElementDistance, 0, 0), new Point3f(0, ElementDistance, 0), new Point3f(0, 0, ElementDistance)
            };

        /// <summary>
        /// Returns a DetectedCalibrationTarget when exactly the expected number of spots is found,
        /// a NotDetectedTarget when the threshold search fails, and null when an exception is
        /// caught or no spot list was kept.
        /// </summary>
        public IDetectedTarget DetectTarget(Mat image)
        {
            IDetectedTarget toret = null;
            try
            {
                var maxcount = 1500; //If we find more than this number, the threshold is too low.
                var expectedcount = PatternWidth * PatternHeight; //We expect to find this number if we adjust the threshold right
                double minv;
                double maxv;

                image.MinMaxIdx(out minv, out maxv);
                var meanvalue = image.Mean();


                // The start threshold lies 90% of the way from ten times the channel-0 mean toward
                // half the maximum, with the lower bound clamped to the upper. For example, maxv =
                // 200 and mean = 5 give upper 100, lower 50 and threshold (450 + 100) / 10 = 55.
                var upperthreshold = maxv / 2;
                var lowerthreshold = 10 * meanvalue.Val0;
                if (lowerthreshold > upperthreshold)
                {
                    lowerthreshold = upperthreshold;
                }
                var threshold = (lowerthreshold * 9 + upperthreshold) / 10;

                // Step factor: the threshold is divided or multiplied by (1 + multiplier), so the
                // search starts by halving or doubling and narrows each time it oscillates.
                var thresholdmultiplier = 1d;
                // Iteration count at the last multiplier reduction; the two-back oscillation check
                // waits until four more iterations have passed.
                var adjustthresholddirection = 0;
                // Size of the last threshold change, seeded at half the start threshold so the
                // loop can begin; the loop stops once a step falls below 0.001.
                var thresholdmiltplierthresholdedcount = threshold / 2;
                var detectedcount = 0;

                // Set to null after an iteration that exceeds the pixel cap, which later skips
                // building the target.
                IEnumerable<Point> uniquepoints = new List<Point>();

                List<int> detectedcountslist = new List<int>();
                List<Tuple<double[], double>> detectedthresholds = new List<Tuple<double[], double>>();
                // Threshold and count difference per iteration; its length is the iteration
                // counter and feeds the oscillation check.
                List<Tuple<double, double>> thresholds = new List<Tuple<double, double>>();
                List<Tuple<double, int>> thresholdsmatchinglist = new List<Tuple<double, int>>();
                // Every threshold evaluated below the pixel cap, used to spot a threshold being
                // revisited.
                List<double> thresholdsmatchingmultiplier = new List<double>();
                // The grey copy is only written as a debug image; thresholding below works on the
                // original image.
                using (var greyimage = image.ToGreyByteImage(0.3333333333333333))
                {
                    if (CalibrationStatics.SaveImages)
                    {
                        var path = System.IO.Path.GetTempPath() + "VeLAS";
                        var savefilename = System.IO.Path.Combine(path, "shortimage.png");
                        greyimage.SaveImage(savefilename);
                    }


                    // Exits on an exact count, a threshold outside (0, maxv), more than 500
                    // recorded iterations, or a step smaller than 0.001.
                    while (detectedcount != expectedcount && threshold > 0 && threshold < maxv && thresholds.Count <= 500 && thresholdmiltplierthresholdedcount >= 0.001)
                    {


                        // Pixels above the threshold become 1 and the rest 0, so FindNonZero lists
                        // every lit pixel.
                        using (var thresholedimage = image.Threshold(threshold, 1, ThresholdTypes.Binary))
                        {
                            if (CalibrationStatics.SaveImages)
                            {
                                var path = System.IO.Path.GetTempPath() + "VeLAS";
                                var savefilename = System.IO.Path.Combine(path, "threshimage.png");
                                thresholedimage.SaveImage(savefilename);
                            }


                            using (var nonzeroarray = new Mat())
                            {
                                Cv2.FindNonZero(thresholedimage, nonzeroarray);
                                var nonzeropoints = new Point[nonzeroarray.Height];
                                try
                                {
                                    // If reading fails, the error is logged and the preallocated
                                    // array of default points is used.
                                    nonzeroarray.GetArray(out nonzeropoints);
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex.Message, ex);
                                }
                                // Over the cap, the raw lit-pixel count becomes detectedcount
                                // without clustering, which pushes the threshold upward when the
                                // pattern has fewer spots than that.
                                if (nonzeropoints.Length > maxcount)
                                {
                                    uniquepoints = null;
                                    detectedcount = nonzeropoints.Length;
                                }
                                else
                                {

                                    // Lit pixels are grouped into spots by GetUniquePoints with
                                    // argument 10, and the spot count is compared with
                                    // expectedcount.
                                    uniquepoints = nonzeropoints.GetUniquePoints(10);

                                    detectedcount = uniquepoints.Count();

                                    detectedcountslist.Add(detectedcount);

                                    thresholdsmatchinglist.Add(new Tuple<double, int>(threshold, detectedcount));
                                    // A revisited threshold means the search is bouncing, so the
                                    // multiplier is halved. Example: 55 with too few spots halves
                                    // to 27.5; too many doubles back to 55, which is found here,
                                    // so the factor becomes 1.5.
                                    if (thresholdsmatchingmultiplier.Contains(threshold))
                                    {

                                        thresholdmultiplier = thresholdmultiplier / 2;
                                        // Marks where the last reduction happened so the check
                                        // below cannot halve again within the next four
                                        // iterations.
                                        adjustthresholddirection = detectedthresholds.Count;
                                    }
                                    thresholdsmatchingmultiplier.Add(threshold);
                                }


                                double countdiff = Math.Abs(expectedcount - detectedcount);
                                detectedthresholds.Add(new Tuple<double[], double>(new[] { threshold }, countdiff));
                                thresholds.Add(new Tuple<double, double>(threshold, countdiff));

                                Log.Debug(string.Format("iteration No {0}. countdiff={1}. threshold={2}, multiplier={3}", thresholds.Count.ToString("000"), countdiff, threshold, thresholdmultiplier));

                                // if we found the expected point count, get completely out
                                if (detectedcount == expectedcount)
                                {
                                    break;
                                }                                // if we found something wrong, try to flip direction:
                                else
                                {
                                    // Second guard: if threshold and count difference equal those
                                    // from two iterations earlier, the search alternates between
                                    // two values and the multiplier is halved.
                                    if (thresholds.Count > 3 && thresholds.Count > (adjustthresholddirection + 4))
                                    {
                                        var lastindex = thresholds.Count - 1;
                                        if (thresholds[lastindex].Item2 == thresholds[lastindex - 2].Item2 && thresholds[lastindex].Item1 == thresholds[lastindex - 2].Item1)
                                        {
                                            thresholdmultiplier = thresholdmultiplier / 2;
                                            adjustthresholddirection = detectedthresholds.Count;
                                        }
                                    }
                                }
                                var oldthreshold = threshold;
                                // Too few spots means the threshold is too high, so it is lowered;
                                // too many raises it. Equality never reaches here because of the
                                // break above.
                                if (detectedcount < expectedcount)
                                {
                                    threshold = threshold / (1 + thresholdmultiplier);
                                }
                                else if (detectedcount > expectedcount)
                                {
                                    threshold = threshold * (1 + thresholdmultiplier);
                                }
                                // When this change drops below 0.001 the loop ends even without a
                                // match.
                                thresholdmiltplierthresholdedcount = Math.Abs(threshold - oldthreshold);
                            }
                        }
                    }

                    if (detectedcount != expectedcount)
                    {
                        Log.Info("Found no threshold to match expected count");
                        // This early return skips the Release and forced collection below, though
                        // the using block still disposes the grey image.
                        return new NotDetectedTarget(image);
                    }
                    else
                    {
                        Log.Info(string.Format("Found perfect threshold after {0} iterations", detectedthresholds.Count));
                    }
                    // This thresholded image is recomputed only to save a debug copy.
                    using (var thresholdedimage = image.Threshold(threshold, 1, ThresholdTypes.Binary))
                    {


                        if (CalibrationStatics.SaveImages)
                        {
                            using (var shortimage = thresholdedimage.ToGreyByteImage(0.3333333333333333))
                            {
                                var path = System.IO.Path.GetTempPath() + "VeLAS";
                                var savefilename = System.IO.Path.Combine(path, "LEDDotBoard.FastDetectTarget.png");
                                shortimage.SaveImage(savefilename);
                            }
                        }
                    }
                    // Null only when the final iteration hit the pixel cap; then no target is
                    // built and null is returned.
                    if (uniquepoints != null)
                    {
                        // use empiric knowledge about point spread and density to find the minimum distance of two points in image:
                        var minpxdist = (int)uniquepoints.ComputeMinimumDistance() / 2; //half the distance to avoid catching points in two processes
                        // do a step by step refinement of each point
                        List<Point2f> zeroto1detectedpoints = new List<Point2f>();
                        // Each spot is replaced by the intensity centroid found within minpxdist
                        // of it on the original image.
                        for (int i = 0; i < uniquepoints.Count(); i++)
                        {
                            Point2f point = new Point2f(uniquepoints.ElementAt(i).X, uniquepoints.ElementAt(i).Y);
                            zeroto1detectedpoints.Add(image.Centroid(point, minpxdist));
                        }

                        if (CalibrationStatics.SaveImages)
                        {
                            using (Mat centroids = image.ToColorByteImage(0.3333333333333333, true))
                            {
                                for (int i = 0; i < zeroto1detectedpoints.Count; i++)
                                {
                                    centroids.DrawCircle(zeroto1detectedpoints[i], 10, Scalar.LimeGreen, 2);
                                    centroids.DrawCircle(zeroto1detectedpoints[i], 1, Scalar.Red, 1);
                                }
                                if (CalibrationStatics.SaveImages)
                                {
                                    var path = System.IO.Path.GetTempPath() + "VeLAS";
                                    var savefilename = System.IO.Path.Combine(path, "LEDDotBoard.Centroids.png");
                                    centroids.SaveImage(savefilename);
                                }
                            }
                        }
                        // we want the sub pixel detection to make the convex hull and the position of LEDS more accurate. For 
                        // homography those are however allways 2d points, thus the points are not distorted.
                        // we want to find the convex hull of the LEDs for perspective correction and image sizing, thus
                        // the outermost rows and columns of LEDs:

                        IEnumerable<Point2f> convexhull = zeroto1detectedpoints.GetConvexHullOpenCV();

                        if (CalibrationStatics.SaveImages)
                        {
                            using (Mat convhullimage = image.ToColorByteImage(0.3333333333333333, true))
                            {
                                convhullimage.DrawPolygon(convexhull, Scalar.Red, 2);
                                if (CalibrationStatics.SaveImages)
                                {
                                    var path = System.IO.Path.GetTempPath() + "VeLAS";
                                    var savefilename = System.IO.Path.Combine(path, "LEDDotBoard.Hull.png");
                                    convhullimage.SaveImage(savefilename);
                                }
                            }
                        }

                        // The hull is reduced with SimplifyPolygon(4, 50), and the reduced
                        // polygon's corners feed the homography below.
                        var reducedhull = convexhull.SimplifyPolygon(4, 50);

                        var f = reducedhull.Count();
                        if (CalibrationStatics.SaveImages)
                        {
                            using (Mat convhullimage = image.ToColorByteImage(0.3333333333333333, true))
                            {
                                convhullimage.DrawPolygon(reducedhull, Scalar.Blue, 2);
                                if (CalibrationStatics.SaveImages)
                                {
                                    var path = System.IO.Path.GetTempPath() + "VeLAS";
                                    var savefilename = System.IO.Path.Combine(path, "LEDDotBoard.SimpleHull.png");
                                    convhullimage.SaveImage(savefilename);
                                }
                            }
                        }

                        // Corners are put in top-left clockwise order so they pair with the
                        // unit-square corners; the homography maps image positions into a 0..1
                        // board frame.
                        var homography = reducedhull.EnsureTopLeftClockwiseOrder().ComputeHomography(PointExtensions.ZeroToOneRectanglePoint2f);

                        // ClassifyPointsWithoutNull assigns centroids to PatternSize grid slots
                        // through that mapping; the same grid is passed for both point arguments
                        // of the result.
                        var gridpoint = zeroto1detectedpoints.ClassifyPointsWithoutNull(homography, PatternSize);

                        toret = new DetectedCalibrationTarget(image, this, gridpoint, gridpoint);
                    }

                    // Releases the grey buffer, then forces a full garbage collection and waits
                    // for it; this runs only when the threshold search succeeded.
                    greyimage.Release();
                    GC.Collect();
                    GC.WaitForFullGCComplete();
                }
            }
            catch (Exception ex)
            {
                // Any exception during detection is logged and null is returned.
                Log.Error(ex.Message, ex);
            }

            return toret;
        }

        /// <summary>
        /// Draws on a clone, so the input image is unchanged: a circle at each position and a line
        /// joining consecutive positions.
        /// </summary>
        public Mat DrawTarget(Mat detectionimage, Point2f[] detectionpositions)
        {
            Mat toret = detectionimage.Clone();

            try
            {
                var color = Scalar.Red;
                // An empty position array throws here; the exception is caught and the unmarked
                // clone is returned.
                toret.DrawCircle(detectionpositions[0], 10, color, 1);
                for (int i = 1; i < detectionpositions.Length; i++)
                {
                    // The colour changes every PatternHeight points. With PatternHeight 5, points
                    // 0–4 are red and 5–9 orange, and the line into a point takes that point's
                    // colour.
                    var row = (int)Math.Floor((double)i / PatternHeight);
                    color = colors[row];
                    toret.DrawLine(detectionpositions[i - 1], detectionpositions[i], color);
                    toret.DrawCircle(detectionpositions[i], 10, color, 1);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }

            return toret;
        }        
        
        /// <summary>
        /// Runs the same full threshold search as DetectTarget; there is no separate faster path.
        /// </summary>
        public IDetectedTarget FastDetectTarget(Mat image)
        {
            var toret = DetectTarget(image);
            return toret;
        }

        public override Point3f[] GeneratePhysicalPoints()
        {
            // Flattens the [column, row] grid below into a single array through Arrays.Flatten2D.
            var toret = Arrays.Flatten2D(GeneratePhysicalPointsGrid(), true);
            return toret;
        }

        /// <summary>
        /// Fills an array sized [PatternWidth, PatternHeight] while looping over PatternSize, with
        /// each point spaced ElementDistance apart and shifted so the pattern centre is the origin.
        /// </summary>
        public override Point3f[,] GeneratePhysicalPointsGrid()
        {
            Point3f[,] toret = new Point3f[PatternWidth, PatternHeight];
            try
            {
                Boolean zerooropposite = false;
                Point3f center = new Point3f();
                // Example: width 4, height 3, ElementDistance 10 gives centre (15, 10, 0), so slot
                // [0,0] becomes (-15, -10, 0) and slot [3,2] becomes (15, 10, 0).
                float cx = (PatternSize.Width - 1) / 2f;
                float cy = (PatternSize.Height - 1) / 2f;
                center = new Point3f(ElementDistance * cx, ElementDistance * cy, 0);
                for (int i = 0; i < PatternSize.Width; i++)
                {
                    for (int j = 0; j < PatternSize.Height; j++)
                    {
                        toret[i, j] = new Point3f(ElementDistance * i, ElementDistance * j, 0);
                        // zerooropposite is never set true, so the centring always applies.
                        if (!zerooropposite)
                        {
                            toret[i, j] -= center;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the grid is returned with any unfilled slots left as default
                // points.
                Log.Error(ex.Message, ex);
            }

            return toret;
        }

        /// <summary>
        /// Builds a single-channel black image with one white dot at the centre of each grid cell;
        /// exceptions are not caught here.
        /// </summary>
        public Mat GeneratePrintImage(int pixelwidth, int pixelheight)
        {
            var toret = new Mat(new Size(pixelwidth, pixelheight), MatType.CV_8UC1, Scalar.Black);

            float circlesize = 5;
            Point2f[,] positions = new Point2f[PatternWidth, PatternHeight];
            {
                for (int j = 0; j < PatternWidth; j++)
                {
                    for (int i = 0; i < PatternHeight; i++)
                    {
                        // Cell centres: with pixelwidth 800 and PatternWidth 8, x runs 50, 150, …,
                        // 750.
                        positions[j, i] = new Point2f((j + 0.5f) * pixelwidth / PatternWidth, (i + 0.5f) * pixelheight / PatternHeight);
                        // Fixed radius 5 regardless of image size; thickness -1 is OpenCV's value
                        // for a filled circle.
                        toret.DrawCircle(positions[j, i], circlesize, Scalar.White, -1);
                    }
                }

            }
            return toret;
        }

        /// <summary>
        /// Builds a new board carrying over only PatternHeight, PatternWidth and ElementDistance.
        /// </summary>
        public object Clone()
        {
            return new LEDDotBoard()
            {
                PatternHeight = this.PatternHeight,
                PatternWidth = this.PatternWidth,
                ElementDistance = this.ElementDistance
            };
        }
    }
}
