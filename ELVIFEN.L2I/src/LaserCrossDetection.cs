/*
 * Finds the centre of a laser cross in a luminance image by blurring, keeping pixels above 10 % of
 * the peak, skeletonizing, and detecting long straight segments with a probabilistic Hough
 * transform. Segment angles are split into two clusters, one per laser line, and every
 * cross-cluster pair is intersected with GetIntersection; the mean of those intersections is the
 * result. Intermediate images are written to a temp folder for inspection, and errors are logged
 * and rethrown.
 */
using ELVIFEN.OpenCVSharp;
using ELVIFEN.Tools;
using log4net;
using MathNet.Numerics.LinearAlgebra.Complex;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ELVIFEN.L2I
{
    public class LaserCrossDetection
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static Point2f DetectLaserCross(OpenCvSharp.Mat luminanceimage)
        {
            Point2f result = new Point2f();
            try
            {
                luminanceimage.ToColorByteImage().SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "laserdetection_01_original.png"));

                // A zero kernel size lets OpenCV derive the kernel from sigma 6, smoothing noise
                // before the peak is taken.
                luminanceimage = luminanceimage.GaussianBlur(new OpenCvSharp.Size(), 6, 0, BorderTypes.Reflect101);
                luminanceimage.ToColorByteImage().SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "laserdetection_02_blurred.png"));

                // Pixels below 10 % of the blurred peak are zeroed; with a peak of 5000, values
                // under 500 become 0.
                var laserbrightness = luminanceimage.Max();
                var thresholdratio = 0.1;

                var test = luminanceimage.ToColorByteImage();
                test.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "laserdetection_03_eightbit_raw.png"));


                var thres0 = luminanceimage.Threshold(laserbrightness * thresholdratio, 1, ThresholdTypes.Tozero);

                thres0.ConvertScaleAbs(255 / laserbrightness, 0).SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "laserdetection_04_ThresToZero.png"));

                Mat eightbit = new Mat(thres0.Size(), MatType.CV_8UC1);

                // Scaling by 255/peak maps survivors to at least about 25, so the binary threshold
                // of 5 keeps every non-zeroed pixel.
                thres0.ConvertTo(eightbit, MatType.CV_8UC1, 255 / laserbrightness, 0);

                eightbit = eightbit.Threshold(5, 255, ThresholdTypes.Binary);

                eightbit.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "laserdetection_05_binarized.png"));

                //create a skeleton representation of the thresholded image.

                Mat skeleton = eightbit.Skeletonize(MorphShapes.Cross);
                skeleton.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "laserdetection_06_skel.png"));

                var threshold = 200;
                var minlinelength = 300;
                var maxlinegap = 100;
                var steplengthinpixels = 1d;
                var steplengthindegrees = 0.01d;
                // 1 px and 0.01° resolution, 200 votes, segments of at least 300 px with gaps up
                // to 100 px, so only long lines survive.
                var linesegments = skeleton.HoughLinesP(steplengthinpixels, steplengthindegrees * Math.PI / 180, threshold, minlinelength, maxlinegap);

                // K-means on the polar angles splits segments into two groups, expected to be the
                // two arms of the cross.
                int[] labels = linesegments.Select(l => l.ToLineSegmentPolar().Theta).ToArray().KMeansIndizes(2);

                List<LineSegmentPoint>[] linesClustered = new List<LineSegmentPoint>[2];
                for (int i = 0; i < 2; i++)
                {
                    linesClustered[i] = new List<LineSegmentPoint>();
                    for (int j = 0; j < labels.Length; j++)
                    {
                        if (labels[j] == i)
                            linesClustered[i].Add(linesegments[j]);

                    }
                }

                var list1 = linesClustered[0];
                var list2 = linesClustered[1];


                float sumprecision = 0;
                float sumrecall = 0;
                float nonullcounter = 0;
                foreach (var line1 in list1)
                {
                    foreach (var line2 in list2)
                    {
                        // Every pair across the clusters contributes; parallel pairs return null,
                        // are skipped, and halt an attached debugger.
                        var result_intersect = GetIntersection(line1, line2);
                        if (result_intersect != null)
                        {
                            sumprecision += ((Point2f)result_intersect).X;
                            sumrecall += ((Point2f)result_intersect).Y;
                            nonullcounter += 1;
                        }
                        else System.Diagnostics.Debugger.Break();
                    }

                }
                // Empty clusters or only parallel pairs leave the counter at zero; throwing here
                // avoids dividing by zero.
                if (nonullcounter == 0)
                    throw new InvalidOperationException("No intersection of laser lines found.");
                result = new Point2f(sumprecision / nonullcounter, sumrecall / nonullcounter);

                int lineThickness = 3; // Stärke der Linien

                for (int i = 0; i < linesegments.Length; i++)
                {
                    // Scalar order is blue, green, red, so detected segments are drawn in red.
                    Scalar color = new Scalar(0, 0, 255);
                    // Zeichnen der Linien auf das Bild
                    test.Line(linesegments[i].P1, linesegments[i].P2, color, lineThickness);
                }

                test.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "laserdetection_09_eightbit.png"));

            }
            catch (Exception e)
            {
                // Unlike Emm2Imm, failures are rethrown after logging.
                Log.Error(e.Message, e);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Solves the two infinite lines in the form a·x + b·y = c by Cramer's rule, ignoring
        /// segment ends; (0,0)-(10,0) and (5,-5)-(5,5) give det 100 and intersection (5, 0). With
        /// integer endpoints det is integral, so the epsilon test fires only for exactly parallel
        /// lines.
        /// </summary>
        private static Point2f? GetIntersection(LineSegmentPoint line1, LineSegmentPoint line2)
        {


            // Calculate the coefficients of the lines in the form a*x + b*y = c
            double a1 = line1.P2.Y - line1.P1.Y;
            double a2 = line2.P2.Y - line2.P1.Y;
            double b1 = line1.P1.X - line1.P2.X;
            double b2 = line2.P1.X - line2.P2.X;
            double c1 = a1 * line1.P1.X + b1 * line1.P1.Y;
            double c2 = a2 * line2.P1.X + b2 * line2.P1.Y;
            double det = a1 * b2 - a2 * b1;

            // Check if lines are parallel
            if (Math.Abs(det) < double.Epsilon)
            {
                return null;
            }

            // Calculate intersection point
            double x = (b2 * c1 - b1 * c2) / det;
            double y = (a1 * c2 - a2 * c1) / det;

            return new Point2f((float)x, (float)y);
        }
    }
}
