using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using ELVIFEN.Camera.Calibration;
using ELVIFEN.L2I.Calibrations;
using ELVIFEN.L2I.Calibrations.WallCalibrationPatterns;
using ELVIFEN.MVVM.Messaging;
using ELVIFEN.Tools.Data;
using OpenCvSharp;
using ELVIFEN.OpenCVSharp;
using GalaSoft.MvvmLight.Messaging;

namespace ELVIFEN.L2I
{
    public static class Ldeg2Lmm
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static bool BuildDebugStrings => Log.Logger.IsEnabledFor(log4net.Core.Level.Debug);

        public static ELVIFEN.L2I.Calibrations.WallGeometryCalibrationResult lastcalibration;

        /// <summary>
        /// Maps one camera pixel into wall-image pixels with the stored image-to-wall homography.
        /// </summary>
        public static Point2f Convert(Point2f sourcepoint, WallGeometryCalibrationResult wallgeometry)
        {
            var h = wallgeometry.ImageToWallHomography;
            return sourcepoint.PerspectiveTransform(h);
        }

        /// <summary>
        /// Warps a whole camera image into wall-image geometry at the stored wall image size.
        /// </summary>
        public static Mat Convert(Mat sourceimage, WallGeometryCalibrationResult wallgeometry)
        {
            var h = wallgeometry.ImageToWallHomography;
            Mat result = sourceimage.PerspectiveTransform(h, wallgeometry.WallImageSize);
            if (L2I.SaveImages)
                result.ToColorByteImage().SaveImage(
                    System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS",
                        "Ldeg2Lmm.Convert.png"));

            return result;
        }

        /// <summary>
        /// Warps with a raw 3x3 homography; the Mat built from the array is disposed after the
        /// warp.
        /// </summary>
        public static Mat Convert(Mat sourceimage, double[,] homography, Size targetsize)
        {
            Mat undistortedimage = new Mat();
            using (Mat map = Mat<double>.FromArray(homography))
                undistortedimage = sourceimage.WarpPerspective(map, targetsize);
            return undistortedimage;
        }

        [Obsolete("Old version for scanned laser")]
        public static Mat Convert(Mat sourceimage, Point2f[] wallpixels, Point2f[] wallpoints_in_mm)
        {
            return Convert(sourceimage, wallpixels, wallpoints_in_mm, new Size());

        }

        [Obsolete("Old version for scanned laser")]
        public static Mat Convert(Mat sourceimage, Point2f[] wallpixels, Point2f[] wallpoints_in_mm, Size targetresolution)
        {
            return null;
        }

        [Obsolete("Old version for scanned laser")]
        public static Mat Convert(Mat sourceimage, Point2f[] wallpixels, Point2f[] wallpoints_in_deg, double[] lasertranslation, double[] laserrotation, Size targetresolution)
        {
            Mat dest = null;
            try
            {
                Point2f[] pointsmm = null;
                dest = Convert(sourceimage, wallpixels, pointsmm, targetresolution);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return dest;
        }

        /// <summary>
        /// Inverse of Convert: maps a wall image back to camera geometry at the camera image size.
        /// </summary>
        public static Mat ConvertBack(Mat wallimage, WallGeometryCalibrationResult wallgeometry)
        {
            var h = wallgeometry.WallToImageHomography;
            Mat result = wallimage.PerspectiveTransform(h, wallgeometry.CameraImageSize);
            if (L2I.SaveImages)
                result.ToColorByteImage().SaveImage(
                    System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS",
                        "Ldeg2Lmm.ConvertBack.png"));

            return result;
        }

        /// <summary>
        /// Same calibration without returning the annotated wall image; the result is stored in
        /// lastcalibration.
        /// </summary>
        public static WallGeometryCalibrationResult Calibrate(Mat calibrationimage, string wallcalibrationimagefilename, IWallCalibrationTarget calibrationtarget, CameraCalibrationResult cameracalibration, double wallpixelspermeter, double marginm)
        {
            Mat wallresultimage = null;
            return (lastcalibration = Calibrate(calibrationimage, wallcalibrationimagefilename, calibrationtarget, cameracalibration, out wallresultimage, wallpixelspermeter, marginm));
        }

        /// <summary>
        /// Finds the laser grid in the camera image, fits the camera-to-wall homography, checks it
        /// against the physical target, draws a metre grid on the wall image and returns the
        /// complete wall geometry, which is also kept in lastcalibration.
        /// </summary>
        public static WallGeometryCalibrationResult Calibrate(Mat calibrationimage, string wallcalibrationimagefilename, IWallCalibrationTarget calibrationtarget, CameraCalibrationResult cameracalibration, out Mat wallresultimage, double wallpixelspermeter, double marginm)
        {
            // Margin in wall pixels, truncated to an integer; for example 0.25 m at 200 px/m gives
            // 50.
            var outlinemargin = (int)(wallpixelspermeter * marginm);
            string debugText="";
            var cp = calibrationimage.ToGreyByteImage();
            if (L2I.SaveImages)
                cp.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "Ldeg2Lmm.Calibrate.1.calibrationimage.png"));

            Messenger.Default.Send(new TemporalMessage("Find ReferencePoints"));
            var calibrationpointsn = calibrationimage.FindLaserCentroidGrid(calibrationtarget.PatternWidth, calibrationtarget.PatternHeight, calibrationtarget.mintol, calibrationtarget.maxtol, calibrationtarget.searchblocksize, false);
            // calibrationpointsn keeps nullable entries for undetected points; calibrationpoints
            // turns them into default points for the homography and deviation steps.
            var calibrationpoints = calibrationpointsn.GetNotNullable();

            double[,] cHomography = new double[3, 3];
            double[,] redistortionHomography = new double[3, 3];
            wallresultimage = new Mat(calibrationimage.Size(), MatType.CV_8UC3);

            Messenger.Default.Send(new TemporalMessage("Compute WallImage"));

            var physicalpoints = calibrationtarget.PhysicalPoints2D;
            // Height is taken from the X difference of outer corners 0 and 1 and width from the Y
            // difference of corners 0 and 3, so the outer points are expected in that fixed order.
            var wallimageheight = (float)((calibrationtarget.OuterPhysicalPoints2D[0].X - calibrationtarget.OuterPhysicalPoints2D[1].X) * wallpixelspermeter);
            var wallimagewidth = (float)((calibrationtarget.OuterPhysicalPoints2D[0].Y - calibrationtarget.OuterPhysicalPoints2D[3].Y) * wallpixelspermeter);
            // Smallest index distance from the centre point to any edge of the pattern.
            var centerdistance = Math.Min(Math.Abs(calibrationtarget.HCenterIndex), Math.Min(Math.Abs(calibrationtarget.VCenterIndex), Math.Min(Math.Abs(calibrationtarget.PatternWidth - calibrationtarget.HCenterIndex), Math.Abs(calibrationtarget.PatternHeight - calibrationtarget.VCenterIndex))));
            // The target rectangle in wall pixels is offset by the margin on both axes, so
            // physical points map inside the margined image.
            var marginedwallrect = PointExtensions.GenerateScaledZeroToOneRectangle2f(wallimageheight, wallimagewidth, outlinemargin, outlinemargin);
            var wallpixelsfittedomography2marginedpixels = PointExtensions.ComputeHomography(calibrationtarget.OuterPhysicalPoints2D, marginedwallrect);
            var wallpixelsfittedomography2marginedpixelsinv = PointExtensions.InvertHomography(wallpixelsfittedomography2marginedpixels);
            // The physical grid is mapped through the outer-corner homography to be checked
            // against ComputeWallPixels below.
            var calibrationpoints2 = calibrationtarget.PhysicalPoints2D.PerspectiveTransform(wallpixelsfittedomography2marginedpixels);
            var wallimagecentroids = ComputeWallPixels(calibrationtarget, false, wallpixelspermeter, marginm);

            var wallpixeldistances = new double[wallimagecentroids.GetLength(0), wallimagecentroids.GetLength(1)];
            for (int ix = 0; ix < wallimagecentroids.GetLength(0); ix++)
            {
                for (int iy = 0; iy < wallimagecentroids.GetLength(1); iy++)
                {
                    // A centroid at (0,0) marks a grid slot with no physical point; its distance
                    // stays 0 so it cannot raise the maximum below.
                    if (wallimagecentroids[ix, iy].X + wallimagecentroids[ix, iy].Y != 0)
                        wallpixeldistances[ix, iy] = PointExtensions.Distance(wallimagecentroids[ix, iy], calibrationpoints2[ix, iy]);
                }
            }
            var maxwallpixeldistance = Arrays.Max2D(wallpixeldistances);
            // Both grids come from the same physical points through two routes (direct scaling in
            // ComputeWallPixels and the outer-corner homography), so they must agree to a tenth of
            // a wall pixel. A larger gap means the target's corner points and point grid disagree,
            // and calibration stops here.
            if (maxwallpixeldistance > 0.1)
                throw new ArgumentOutOfRangeException("something is wrong with the wall distance");

            // Grid slots that are zero in either array are dropped in pairs, so calibrationpointsu and
            // wallimagecentroidsu stay index-aligned for the residual loop below.
            PointExtensions.ExtractAllButZero(calibrationpoints, wallimagecentroids, out var calibrationpointsu, out var wallimagecentroidsu);
            // The camera-to-wall homography is fitted from the detected points; fittedpoints holds the
            // points the fit actually used, which may be fewer than the pairs offered.
            redistortionHomography = PointExtensions.ComputeHomography(calibrationpointsu, wallimagecentroidsu, out var fittedpoints);
            // The wall-to-camera mapping is the matrix inverse, so the two stored homographies
            // always undo each other.
            cHomography = redistortionHomography.Inverse();
            Log.Info($"Image to wall homography computed using {fittedpoints.Count()} of {wallimagecentroidsu.Count()} points");

            var residuals = new List<double>();
            var dx1 = new List<double>();
            var dy1 = new List<double>();
            // Residuals are signed per axis (target minus transformed) so that min, max and mean
            // of dx1 and dy1 can feed the fit statistics below.
            for (int i = 0; i < calibrationpointsu.Count(); i++)
            {
                var transformed = calibrationpointsu.ElementAt(i).PerspectiveTransform(redistortionHomography);
                var target = wallimagecentroidsu.ElementAt(i);
                residuals.Add(PointExtensions.Distance(target, transformed));
                dx1.Add(target.X - transformed.X);
                dy1.Add(target.Y - transformed.Y);
            }

            Size wallimagesize = new Size((int)Math.Round((Math.Abs(calibrationtarget.PhysicalWallRect.Width) * wallpixelspermeter), 0), (int)Math.Round((Math.Abs(calibrationtarget.PhysicalWallRect.Height) * wallpixelspermeter), 0));
            // The margin is added once on each side, so each dimension grows by 2 * marginm *
            // wallpixelspermeter; for example 0.5 m at 100 px/m adds 100 px.
            wallimagesize = wallimagesize.Inflate((int)(marginm * 2 * wallpixelspermeter), (int)(marginm * 2 * wallpixelspermeter));

            Mat undistortedimage = Convert(calibrationimage, redistortionHomography, wallimagesize);
            if (L2I.SaveImages)
            {
                Messenger.Default.Send(new TemporalMessage("saving undistorted.png"));
                undistortedimage.ToGreyByteImage().SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "Ldeg2Lmm.Calibrate.4.calibrationimage.homography.undistorted.png"));
            }

            if (L2I.SaveImages)
            {
                Messenger.Default.Send(new TemporalMessage("saving wallimage.undistorted.pf"));
                undistortedimage.SaveAsPF(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "wallimage.undistorted.pf"));
            }
            // The one-third factor is passed to the byte conversion before the grid is drawn over
            // the image.
            wallresultimage = undistortedimage.ToColorByteImage(1.0 / 3.0);

            var imagecentroidspoints = calibrationpointsn.PerspectiveTransform(redistortionHomography);

            double[] stats = null;
            // Only these three target kinds fill stats; any other target leaves it null and the
            // indexing below throws.
            if (calibrationtarget is ScannedSingleLaser)
            {
                stats = imagecentroidspoints.CalcFitError(99999, 8);
            }
            else if (calibrationtarget is EightPointsWithoutCenter)
            {
                stats = new double[] { dx1.Min(), dx1.Max(), Arrays.Mean(dx1), dy1.Min(), dy1.Max(), Arrays.Mean(dy1) };
            }
            else if (calibrationtarget is LORBEVIA9Points || calibrationtarget is DOELaserPattern)
            {
                stats = new double[] { dx1.Min(), dx1.Max(), Arrays.Mean(dx1), dy1.Min(), dy1.Max(), Arrays.Mean(dy1) };
            }
            // For the point-pattern targets, stats is {dxMin, dxMax, dxMean, dyMin, dyMax,
            // dyMean}, so index 4 is the largest y residual and index 5 the mean y residual.
            var maxfiterror = stats[4];
            var meanfiterror = stats[5];

            if (BuildDebugStrings)
            {
                debugText = PointExtensions.ToExcelString(imagecentroidspoints, "\r\n", "\t");
                var flatpoints = Arrays.Flatten2D(imagecentroidspoints, true);
                debugText += "\r\n";
                debugText += "\r\n";
                debugText += "\r\n";
                for (int ib = 0; ib < flatpoints.Length; ib++)
                {
                    if (flatpoints[ib].HasValue)
                        debugText += string.Format("{0}\t{1}\r\n", flatpoints[ib].Value.X, flatpoints[ib].Value.Y);
                    else
                        debugText += "\r\n";
                }
            }
            if (L2I.SaveImages)
            {
                Log.Info("saving wallimage.undistorted.pf");
                Messenger.Default.Send(new TemporalMessage("saving wallimage.undistorted.pf"));
                undistortedimage.SaveAsPF(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "wallimage.undistorted.pf"));
                Log.Info("wallimage.undistorted.pf saved");
            }

            // The undistorted image is not needed after this; later drawing uses wallresultimage
            // only.
            undistortedimage.Release();

            var lastcolumnpoint = physicalpoints[calibrationtarget.PatternWidth - 1, calibrationtarget.VCenterIndex];
            var firstcolumnpoint = physicalpoints[0, calibrationtarget.VCenterIndex];
            // The row endpoints use the column mirrored from HCenterIndex, PatternWidth - 1 -
            // HCenterIndex.
            var firstrowpoint = physicalpoints[calibrationtarget.PatternWidth - 1 - calibrationtarget.HCenterIndex, 0];
            var lastrowpoint = physicalpoints[calibrationtarget.PatternWidth - 1 - calibrationtarget.HCenterIndex, calibrationtarget.PatternHeight - 1];
            if (calibrationtarget.CalibrationTargetType == WallCalibrationTargetTypes.LORBEVIA9Points)
            {
                // A point at (0,0) means that grid slot holds no physical point; for this target
                // the first column is used instead to bound the vertical lines.
                if (firstrowpoint.X + firstrowpoint.Y == 0)
                {
                    firstrowpoint = physicalpoints[0, 0];
                    lastrowpoint = physicalpoints[0, calibrationtarget.PatternHeight - 1];
                }
            }

            // Line thickness scales with the wall image: one pixel per 600 pixels of height, never
            // below 1.
            int linesize = Math.Max(1, (int)(wallimageheight / 600f));
            double gridx = 0;
            // Physical coordinates are in metres with the origin at the wall centre, so this steps
            // one metre at a time from 0 toward the negative extreme, drawing a line at each whole
            // metre.
            while (gridx > lastcolumnpoint.X)
            {
                gridx--;
                // The 1 m extension past the outer rows makes the grid lines overrun the pattern
                // on both ends.
                var top = new Point2f((float)gridx, firstrowpoint.Y + 1f);
                var bottom = new Point2f((float)gridx, lastrowpoint.Y - 1f);
                wallresultimage.DrawLine(top.PerspectiveTransform(wallpixelsfittedomography2marginedpixels), bottom.PerspectiveTransform(wallpixelsfittedomography2marginedpixels), new Scalar(0, 0, 255), linesize, MatExtensions.LineStyles.Solid);
            }
            gridx = 0;
            // Same metre stepping on the positive X side; the last line may fall just past
            // firstcolumnpoint.X because the step happens before drawing.
            while (gridx < firstcolumnpoint.X)
            {
                gridx++;
                var top = new Point2f((float)gridx, firstrowpoint.Y + 1f);
                var bottom = new Point2f((float)gridx, lastrowpoint.Y - 1f);
                wallresultimage.DrawLine(top.PerspectiveTransform(wallpixelsfittedomography2marginedpixels), bottom.PerspectiveTransform(wallpixelsfittedomography2marginedpixels), new Scalar(0, 0, 255), linesize, MatExtensions.LineStyles.Solid);
            }
            double gridy = 0;
            // Horizontal lines use the same metre stepping along Y, drawn in green.
            while (gridy > lastrowpoint.Y)
            {
                gridy--;
                var left = new Point2f(lastcolumnpoint.X - 1f, (float)gridy);
                var right = new Point2f(firstcolumnpoint.X + 1f, (float)gridy);
                wallresultimage.DrawLine(left.PerspectiveTransform(wallpixelsfittedomography2marginedpixels), right.PerspectiveTransform(wallpixelsfittedomography2marginedpixels), new Scalar(0, 255, 0), linesize, MatExtensions.LineStyles.Solid);
            }
            gridy = 0;
            while (gridy < firstrowpoint.Y)
            {
                gridy++;
                var left = new Point2f(lastcolumnpoint.X - 1f, (float)gridy);
                var right = new Point2f(firstcolumnpoint.X + 1f, (float)gridy);
                wallresultimage.DrawLine(left.PerspectiveTransform(wallpixelsfittedomography2marginedpixels), right.PerspectiveTransform(wallpixelsfittedomography2marginedpixels), new Scalar(0, 255, 0), linesize, MatExtensions.LineStyles.Solid);
            }
            // The axes through the origin are drawn in white on top of the metre grid.
            var verticalaxisbottom = new Point2f(0, lastrowpoint.Y - 1f).PerspectiveTransform(wallpixelsfittedomography2marginedpixels);
            var verticalaxistop = new Point2f(0, firstrowpoint.Y + 1f).PerspectiveTransform(wallpixelsfittedomography2marginedpixels);
            wallresultimage.DrawLine(verticalaxisbottom, verticalaxistop, new Scalar(255, 255, 255), linesize, MatExtensions.LineStyles.Solid);
            var horizontalaxisleft = new Point2f(lastcolumnpoint.X - 1f, 0).PerspectiveTransform(wallpixelsfittedomography2marginedpixels);
            var horizontalaxisright = new Point2f(firstcolumnpoint.X + 1f, 0).PerspectiveTransform(wallpixelsfittedomography2marginedpixels);
            wallresultimage.DrawLine(horizontalaxisleft, horizontalaxisright, new Scalar(255, 255, 255), linesize, MatExtensions.LineStyles.Solid);

            // Every grid slot is transformed, including empty ones at (0,0); the transformed
            // origin is removed so an empty slot does not draw a cross.
            var transformedpoints = calibrationpoints.Cast<Point2f>().PerspectiveTransform(redistortionHomography).ToList();
            var origin = new Point2f(0, 0).PerspectiveTransform(redistortionHomography);
            // List.Remove drops only the first match, so several empty slots still leave crosses
            // at the transformed origin.
            if (transformedpoints.Contains(origin))
                transformedpoints.Remove(origin);
            for (int i = 0; i < transformedpoints.Count; i++)
            {
                wallresultimage.DrawCross(transformedpoints[i], (float)(10 * linesize), Scalar.Blue, linesize);
            }
            if (L2I.SaveImages)
            {
                Messenger.Default.Send(new TemporalMessage("saving wallresultimage.png"));
                wallresultimage.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "Ldeg2Lmm.Calibrate.5.wallimage.png"));
            }
            // The annotated wall image is mapped back to camera geometry only to save it for
            // inspection, then released.
            var redistortedback = wallresultimage.PerspectiveTransform(cHomography, calibrationimage.Size());
            if (L2I.SaveImages)
            {
                Messenger.Default.Send(new TemporalMessage("saving redistorted.png"));
                redistortedback.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "Ldeg2Lmm.Calibrate.5.calibrationimage.homography.redistorted.png"));
            }
            redistortedback.Release();

            // The outline of the detected grid is reduced to a simpler polygon and stored as the
            // hull of the result.
            var outline = PointExtensions.SimplifyPolygon(calibrationpointsn.GetOutline(), 4, 50);
            var wallimagegeometry = calibrationtarget.PhysicalWallRect;
            // The wall geometry in metres grows by the margin on each side, matching the margined
            // wall image size.
            wallimagegeometry.Inflate((float)marginm, (float)marginm);

            var deviations = new double[calibrationtarget.PhysicalPoints2D.GetLength(0), calibrationtarget.PhysicalPoints2D.GetLength(1)];
            int usedpoints = 0;
            int missingpoints = 0;
            for (int ix = 0; ix < calibrationtarget.PhysicalPoints2D.GetLength(0); ix++)
            {
                for (int iy = 0; iy < calibrationtarget.PhysicalPoints2D.GetLength(1); iy++)
                {
                    try
                    {
                        var physicalpoint = calibrationtarget.PhysicalPoints2D[ix, iy];
                        var imagepoint = calibrationpoints[ix, iy];
                        // Undetected points are default (0,0) and are counted as missing; their
                        // deviation stays 0.
                        if (imagepoint != default(Point2f))
                        {
                            // Camera point to wall pixels, then back to physical coordinates, so
                            // the deviation is measured in the physical units of PhysicalPoints2D.
                            var backprojected = imagepoint.PerspectiveTransform(redistortionHomography).PerspectiveTransform(wallpixelsfittedomography2marginedpixelsinv);
                            deviations[ix, iy] = PointExtensions.Distance(physicalpoint, backprojected);
                            usedpoints++;
                        }
                        else
                        {
                            missingpoints++;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e.Message, e);
                    }
                }
            }
            var maxdeviation = Arrays.Max2D(deviations);
            // The mean divides by used points only; with no point detected usedpoints is 0 and the
            // division gives NaN.
            var meandeviation = Arrays.Sum(deviations) / usedpoints;

            Messenger.Default.Send(new TemporalMessage("Build WallGeometryCalibrationResult"));
            WallGeometryCalibrationResult ret = new WallGeometryCalibrationResult()
            {
                ImageToWallHomography = redistortionHomography,
                WallToImageHomography = cHomography,
                Wallpixels2Wallpoints = wallpixelsfittedomography2marginedpixelsinv,
                Wallpoints2Wallpixels = wallpixelsfittedomography2marginedpixels,
                ReferencePoints = calibrationpoints.Cast<Point2f>().ToList(),
                ReferencePointGrid = calibrationpoints,
                WallImageSize = wallimagesize,
                WallGeometry = calibrationtarget.PhysicalWallRect,
                SimpleHull = outline,
                WallCalibrationTarget = calibrationtarget,
                WallImageGeometry = wallimagegeometry,
                CameraImageSize = calibrationimage.Size(),
                MaxFitErrors = stats,
                MaxAbsolutePixelDeviation = maxdeviation,
                MeanAbsolutePixelDeviation = meandeviation,
                WallPixelsPerMeter = wallpixelspermeter,
                CalibrationImageFilename = wallcalibrationimagefilename
            };
            // Pose and camera rotation/translation are computed after the result is built because
            // they read its reference point grid.
            ret.GetCalibrationPose();
            WallGeometryCalibrationResult.GetCameraRotTrans(calibrationtarget, ret.ReferencePointGrid, cameracalibration);
            lastcalibration = ret;
            cp.Release();
            // A forced collection after the large intermediate images have been released.
            GC.Collect();
            return ret;
        }

        /// <summary>
        /// Earlier variant that detects points by edge finding and a trapezoid warp instead of the
        /// laser grid search.
        /// </summary>
        public static WallGeometryCalibrationResult CalibrateBackup(Mat calibrationimage, IWallCalibrationTarget calibrationtarget, CameraCalibrationResult cameracalibration, out Mat wallresultimage, double wallpixelspermeter, double marginm)
        {
            var outlinemargin = (int)(wallpixelspermeter * marginm);
            var cp = calibrationimage.ToGreyByteImage();
            if (L2I.SaveImages)
                cp.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "Ldeg2Lmm.Calibrate.1.calibrationimage.png"));

            double[,] redistortionHomography = new double[3, 3];
            double[,] cHomography = new double[3, 3];
            wallresultimage = new Mat(calibrationimage.Size(), MatType.CV_8UC3);

            var max = calibrationimage.Max();
            int numberofincidences = calibrationtarget.PatternCount;
            int cannythreshold = 80;
            Mat cannyimage = null;
            IEnumerable<Point2f> uniquepoints = null;
            int warpedwidth = 0;
            int warpedheight = 0;
            IEnumerable<Point2f> simplehull = null;
            IEnumerable<Point2f> outerquad = null;
            IEnumerable<Point2f> warpedquad = null;
            double mintolerance = 0.95;
            double maxtolerance = 1.1;
            var triedthresholds = new HashSet<int>();
            // The Canny threshold moves by 10 until the unique point count lies within 95% to 110%
            // of PatternCount, the threshold drops below 20 or a threshold would be tried again.
            do
            {
                if (uniquepoints != null)
                {
                    if (uniquepoints.Count() < numberofincidences * mintolerance)
                        cannythreshold -= 10;
                    else if (uniquepoints.Count() > numberofincidences * maxtolerance)
                        cannythreshold += 10;
                }
                if (!triedthresholds.Add(cannythreshold))
                    break;
                cannyimage?.Release();
                cannyimage = cp.Canny(cannythreshold, 0, 3, false);
                if (L2I.SaveImages)
                    cannyimage.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "Ldeg2Lmm.Calibrate.1.Canny.PointDetection.Subcanny.png"));
                Mat hullimage = Mat.FromImageData(cannyimage.ToBytes(".png"), ImreadModes.Color);
                Point[][] contours = cannyimage.FindContoursAsArray(RetrievalModes.List, ContourApproximationModes.ApproxNone);
                IEnumerable<Point2f> contourpoints = PointExtensions.ToPoint2f((IEnumerable<Point>)Arrays.Flatten2Djagged(contours, true));
                Point2f[] hull = Cv2.ConvexHull(contourpoints, false);
                hullimage.DrawContours(new Point[][] { PointExtensions.ToPoint((IEnumerable<Point2f>)hull).ToArray() }, 0, Scalar.Red, 2);
                // A coarse epsilon of a tenth of the hull perimeter is meant to reduce the hull to
                // its four corners.
                double epsilon = 0.1 * Cv2.ArcLength(hull, true);
                Point2f[] approximation = Cv2.ApproxPolyDP(hull, epsilon, true);
                simplehull = PointExtensions.EnsureTopLeftClockwiseOrder((IEnumerable<Point2f>)approximation);
                hullimage.DrawContours(PointExtensions.ToMultiContour(simplehull), 0, Scalar.Green, 2);
                int increase = 20;
                // With four corners the quad is grown 20 px outward per corner; otherwise the
                // bounding box of all contours, grown the same way, is used.
                if (simplehull.Count() == 4)
                {
                    Point2f[] ordered = PointExtensions.EnsureTopLeftClockwiseOrder(simplehull);
                    outerquad = new Point2f[] { new Point2f(ordered[0].X - increase, ordered[0].Y - increase),
                                                new Point2f(ordered[1].X + increase, ordered[1].Y - increase),
                                                new Point2f(ordered[2].X + increase, ordered[2].Y + increase),
                                                new Point2f(ordered[3].X - increase, ordered[3].Y + increase) };
                    outerquad = PointExtensions.EnsureRange(outerquad, cannyimage.Size().Width, cannyimage.Size().Height);
                    hullimage.DrawContours(PointExtensions.ToMultiContour(outerquad), 0, Scalar.Blue, 2);
                }
                else
                {
                    int left = 0;
                    int right = 0;
                    int top = 0;
                    int bottom = 0;
                    PointExtensions.GetOutmost(contours, out left, out right, out top, out bottom);
                    var topleft = new Point2f(left - increase, top - increase);
                    var topright = new Point2f(right + increase, top - increase);
                    var bottomleft = new Point2f(left - increase, bottom + increase);
                    var bottomright = new Point2f(right + increase, bottom + increase);
                    outerquad = new Point2f[] { topleft, topright, bottomright, bottomleft };
                }
                // Width and height of the warp target are the sum of both opposite edge lengths,
                // so the warped image is about twice the size of the quad.
                warpedwidth = (int)(Math.Abs(outerquad.ElementAt(1).X - outerquad.ElementAt(0).X) + Math.Abs(outerquad.ElementAt(2).X - outerquad.ElementAt(3).X));
                warpedheight = (int)(Math.Abs(outerquad.ElementAt(0).Y - outerquad.ElementAt(3).Y) + Math.Abs(outerquad.ElementAt(1).Y - outerquad.ElementAt(2).Y));
                warpedquad = new Point2f[] { new Point2f(0, 0), new Point2f(warpedwidth, 0), new Point2f(warpedwidth, warpedheight), new Point2f(0, warpedheight) };
                if (L2I.SaveImages)
                    hullimage.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", string.Format("Ldeg2Lmm.Calibrate.1.Canny.hull.simplehull.increasedhull{0}px.png", increase)));
                hullimage.Release();
                uniquepoints = PointExtensions.GetUniquePoints(contourpoints, 12);
            }
            while (cannythreshold >= 20 && (uniquepoints.Count() < numberofincidences * mintolerance || uniquepoints.Count() > numberofincidences * maxtolerance));
            cannyimage.Release();

            var trapezoidHomography = PointExtensions.ComputeHomography(outerquad, warpedquad);
            var warpedimage = calibrationimage.PerspectiveTransform(trapezoidHomography, new Size(warpedwidth, warpedheight));
            if (L2I.SaveImages)
                warpedimage.ToGreyByteImage().SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "Ldeg2Lmm.Calibrate.2.Trapezoid.warped.calibrationimage.png"));
            var trapezoidHomographyinv = trapezoidHomography.Inverse();
            var rewarpedimage = warpedimage.PerspectiveTransform(trapezoidHomographyinv, calibrationimage.Size());
            if (L2I.SaveImages)
                rewarpedimage.ToGreyByteImage().SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "Ldeg2Lmm.Calibrate.2.Trapezoid.rewarped.calibrationimage.png"));
            rewarpedimage.Release();

            var warpedpoints = uniquepoints.PerspectiveTransform(trapezoidHomography);
            var rewarpedpoints = warpedpoints.PerspectiveTransform(trapezoidHomographyinv);
            // A 21 px centroid window, so a radius of 10.
            int centroidradius = (21 - 1) / 2;
            var warpedcentroids = new List<Point2f>();
            var imagecentroids = new List<Point2f>();
            Mat centroidimage = Mat.FromImageData(warpedimage.ToColorByteImage().ToBytes(".png"), ImreadModes.Color);
            for (int i = 0; i < warpedpoints.Count(); i++)
            {
                warpedcentroids.Add(warpedimage.Centroid(warpedpoints.ElementAt(i), centroidradius, 0.01));
                imagecentroids.Add(calibrationimage.Centroid(rewarpedpoints.ElementAt(i), centroidradius, 0.01));
                centroidimage.DrawCircle(warpedcentroids[i], 10f, Scalar.Red, 2);
            }
            if (L2I.SaveImages)
                centroidimage.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "Ldeg2Lmm.Calibrate.3.Centroids.warped.png"));
            var rewarpedcentroidimage = centroidimage.PerspectiveTransform(trapezoidHomographyinv, calibrationimage.Size());
            centroidimage.Release();
            var rewarpedcentroids = warpedcentroids.ToArray().PerspectiveTransform(trapezoidHomographyinv);
            for (int i = 0; i < rewarpedcentroids.Count(); i++)
            {
                rewarpedcentroidimage.DrawCircle(rewarpedcentroids.ElementAt(i), 10f, Scalar.YellowGreen, 2);
            }
            for (int i = 0; i < imagecentroids.Count; i++)
            {
                rewarpedcentroidimage.DrawCircle(imagecentroids[i], 15f, Scalar.LightBlue, 2);
            }
            if (L2I.SaveImages)
                rewarpedcentroidimage.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "Ldeg2Lmm.Calibrate.3.Centroids.rewarped.png"));

            var rewarpedcentroidgrid = PointExtensions.ClassifyPointsWithoutNull(rewarpedcentroids, trapezoidHomography, calibrationtarget.PatternSize, Math.Min(calibrationtarget.PatternWidth, calibrationtarget.PatternHeight) / 5);
            var kmeas_x = Kmeans.KMeansClustered(warpedcentroids.Select(p => p.X).ToArray(), calibrationtarget.PatternWidth);
            var kmeas_y = Kmeans.KMeansClustered(warpedcentroids.Select(p => p.Y).ToArray(), calibrationtarget.PatternHeight);

            Point2f[,] centershomographyPoints = rewarpedcentroidgrid.PerspectiveTransform(trapezoidHomography, true);
            var referencepoints = centershomographyPoints.Cast<Point2f>().Where(p => p.X + p.Y != 0).ToList();
            var referencepointgrid = centershomographyPoints.PerspectiveTransform(trapezoidHomographyinv, true);

            var wallwidthpixels = (float)((calibrationtarget.OuterPhysicalPoints2D[1].X - calibrationtarget.OuterPhysicalPoints2D[0].X) * wallpixelspermeter);
            var wallheightpixels = (float)((calibrationtarget.OuterPhysicalPoints2D[0].Y - calibrationtarget.OuterPhysicalPoints2D[3].Y) * wallpixelspermeter);
            float offsetx = outlinemargin;
            float offsety = outlinemargin;
            wallwidthpixels += 2f * outlinemargin;
            wallheightpixels += 2f * outlinemargin;
            var wallhomography = PointExtensions.ComputeHomography(calibrationtarget.OuterPhysicalPoints2D, PointExtensions.GenerateScaledZeroToOneRectangle2f(wallwidthpixels, wallheightpixels, offsetx, offsety));
            var wallimagecentroids = ComputeWallPixels(calibrationtarget, false, wallpixelspermeter, marginm);

            PointExtensions.ExtractAllButZero(referencepointgrid, wallimagecentroids, out var referencepointsu, out var wallimagecentroidsu);
            redistortionHomography = PointExtensions.ComputeHomography(referencepointsu, wallimagecentroidsu, out var fittedpoints);
            cHomography = redistortionHomography.Inverse();
            foreach (var usedpoint in fittedpoints)
            {
                Point pv = (Point)usedpoint;
                if (pv.X + pv.Y > 0)
                    rewarpedcentroidimage.DrawCircle(new Point2f(pv.X, pv.Y), 14f, Scalar.Blue, 2);
            }
            if (L2I.SaveImages)
                rewarpedcentroidimage.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "Ldeg2Lmm.Calibrate.3.Centroids.rewarped.points_transformed_back.usedpoints.png"));
            rewarpedcentroidimage.Release();

            Size wallimagesize = new Size((int)Math.Round((Math.Abs(calibrationtarget.PhysicalWallRect.Width) * wallpixelspermeter), 0), (int)Math.Round((Math.Abs(calibrationtarget.PhysicalWallRect.Height) * wallpixelspermeter), 0));
            wallimagesize = wallimagesize.Inflate(outlinemargin * 2, outlinemargin * 2);
            Mat undistortedimage = Convert(calibrationimage, redistortionHomography, wallimagesize);
            if (L2I.SaveImages)
                undistortedimage.ToGreyByteImage().SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "Ldeg2Lmm.Calibrate.4.calibrationimage.homography.undistorted.png"));
            wallresultimage = undistortedimage.ToColorByteImage();

            var laserpoints = undistortedimage.FindLaserCentroids(calibrationtarget.PatternCount, 0.95, 1.1, -1, false).Select(c => new Point2f((float)c.Item1, (float)c.Item2)).ToList();
            var borders = PointExtensions.GetBoundingTrapezoid(laserpoints, new Size());
            var walli = PointExtensions.ClassifyPoints(laserpoints, borders, new Size(calibrationtarget.PatternWidth, calibrationtarget.PatternHeight), 1);
            var debugtext = PointExtensions.ToExcelString(walli, "\r\n", "\t");
            var flatpoints = Arrays.Flatten2D(walli, true);
            debugtext += "\r\n";
            debugtext += "\r\n";
            debugtext += "\r\n";
            for (int ib = 0; ib < flatpoints.Length; ib++)
            {
                if (flatpoints[ib].HasValue)
                    debugtext += string.Format("{0}\t{1}\r\n", flatpoints[ib].Value.X, flatpoints[ib].Value.Y);
                else
                    debugtext += "\r\n";
            }
            undistortedimage.SaveAsPF(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "wallimage.undistorted.pf"));

            Log.Info("Computing Fit performance on wall");
            walli.CalcFitError(7, 7);

            undistortedimage.Release();
            int linesize = 5;
            for (int ix = 0; ix < calibrationtarget.PatternWidth; ix++)
            {
                var fx = (double)ix / (calibrationtarget.PatternWidth - 1);
                var px = calibrationtarget.PhysicalWallRect.Width * fx * wallpixelspermeter;
                px = px + outlinemargin;
                wallresultimage.DrawLine(new Point2f((float)px, 0), new Point2f((float)px, wallresultimage.Height), new Scalar(0, 0, 255), linesize, MatExtensions.LineStyles.Solid);
            }
            for (int iy = 0; iy < calibrationtarget.PatternHeight; iy++)
            {
                var fy = (double)iy / (calibrationtarget.PatternHeight - 1);
                wallresultimage.Line(0, (int)Math.Round(calibrationtarget.PhysicalWallRect.Height * fy * wallpixelspermeter, 0) + outlinemargin, wallresultimage.Width, (int)Math.Round(calibrationtarget.PhysicalWallRect.Height * fy * wallpixelspermeter, 0) + outlinemargin, new Scalar(0, 255, 0), linesize, LineTypes.Link8);
            }
            var transformedcentroids = imagecentroids.PerspectiveTransform(redistortionHomography);
            for (int i = 0; i < transformedcentroids.Count(); i++)
            {
                wallresultimage.DrawCross(transformedcentroids.ElementAt(i), 30, Scalar.Blue, 2);
            }
            if (L2I.SaveImages)
                wallresultimage.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "Ldeg2Lmm.Calibrate.5.wallimage.png"));
            var redistortedback = wallresultimage.PerspectiveTransform(cHomography, calibrationimage.Size());
            if (L2I.SaveImages)
                redistortedback.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "Ldeg2Lmm.Calibrate.5.calibrationimage.homography.redistorted.png"));
            redistortedback.Release();

            var referencepointsimage = referencepoints.PerspectiveTransform(trapezoidHomographyinv);
            var wallimagegeometry = calibrationtarget.PhysicalWallRect;
            wallimagegeometry.Inflate((float)marginm, (float)marginm);

            WallGeometryCalibrationResult ret = new WallGeometryCalibrationResult()
            {
                ImageToWallHomography = redistortionHomography,
                WallToImageHomography = cHomography,
                ReferencePoints = referencepointsimage.ToList(),
                ReferencePointGrid = referencepointgrid,
                WallImageSize = wallimagesize,
                WallGeometry = calibrationtarget.PhysicalWallRect,
                SimpleHull = simplehull,
                WallCalibrationTarget = calibrationtarget,
                WallImageGeometry = wallimagegeometry,
                CameraImageSize = calibrationimage.Size(),
                MaxFitErrors = null,
                MaxAbsolutePixelDeviation = 0,
                MeanAbsolutePixelDeviation = 0
            };
            lastcalibration = ret;
            cp.Release();
            GC.Collect();
            return ret;
        }

        /// <summary>
        /// Places every physical target point in wall-image pixels: offset from the first outer
        /// corner (or from the centre point if putzeroincenter), negated on both axes, scaled to
        /// pixels and shifted by the margin.
        /// </summary>
        public static Point2f[,] ComputeWallPixels(IWallCalibrationTarget calibrationtarget, bool putzeroincenter, double wallpixelspermeter, double marginm)
        {
            var outlinemargin = (int)(wallpixelspermeter * marginm);
            Point2f[,] dst = new Point2f[calibrationtarget.PatternWidth, calibrationtarget.PatternHeight];
            var center = calibrationtarget.PhysicalPoints2D[calibrationtarget.HCenterIndex, calibrationtarget.VCenterIndex];
            var posmin = calibrationtarget.PhysicalPoints2D[0, 0];
            posmin = calibrationtarget.OuterPhysicalPoints2D[0];
            for (int ix = 0; ix < dst.GetLength(0); ix++)
            {
                for (int iy = 0; iy < dst.GetLength(1); iy++)
                {
                    // Points at (0,0) are empty slots and stay default in the result, which the
                    // callers treat as missing.
                    if (calibrationtarget.PhysicalPoints2D[ix, iy].X + calibrationtarget.PhysicalPoints2D[ix, iy].Y != 0)
                    {
                        var pos = calibrationtarget.PhysicalPoints2D[ix, iy];
                        var offset = pos - posmin;
                        if (putzeroincenter)
                            offset = pos - center;
                        // Both axes are negated, so a physical coordinate below the first outer
                        // corner lands at a positive pixel; for example 1.5 m below at 100 px/m
                        // gives pixel 150 before the margin.
                        var pixel = new Point2f(-offset.X, -offset.Y) * wallpixelspermeter;
                        dst[ix, iy] = pixel;
                        // A zero margin adds nothing, so the check only skips the addition.
                        if (marginm > 0)
                            dst[ix, iy] += new Point2f(outlinemargin, outlinemargin);
                    }
                }
            }
            return dst;
        }

        /// <summary>
        /// Oldest variant: threshold, skeletonize, then pick the k-means cluster count where
        /// compactness changes most.
        /// </summary>
        public static WallGeometryCalibrationResult CalibrateOld(Mat calibrationimage, IWallCalibrationTarget calibrationtarget, out Mat undistortedimage, double wallpixelspermeter, double marginm)
        {
            var outlinemargin = (int)(wallpixelspermeter * marginm);
            double[,] cHomography = new double[3, 3];
            List<Point2f> physicalpoints = new List<Point2f>();

            undistortedimage = new Mat(calibrationimage.Size(), MatType.CV_8UC3);

            var max = calibrationimage.Max();
            int numberofincidences = calibrationtarget.PatternCount;
            double f = 1.0;
            Point[] LaserPixels = null;
            Mat t = null;
            int w = 0;
            // The threshold is halved each pass until the skeleton keeps at least half as many
            // pixels as PatternCount.
            while (w < numberofincidences / 2)
            {
                f = f / 2;
                t = calibrationimage.Threshold(max * f, 255.0, ThresholdTypes.Binary);
                t.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "threshmat.png"));
                var skel = t.Skeletonize(MorphShapes.Rect);
                skel.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "skel.png"));
                Mat skel2 = new Mat(calibrationimage.Size(), MatType.CV_8UC1);
                skel.ConvertTo(skel2, MatType.CV_8UC1, 1, 0);
                var res2 = skel2.FindNonZero();
                LaserPixels = new Point[res2.Height];
                res2.GetArray(out LaserPixels);
                w = LaserPixels.Length;
            }
            int numberOfClusters = numberofincidences;
            int maxiterations = 50;
            double epsilon = 0.01;
            TermCriteria criteria = new TermCriteria(CriteriaTypes.Count, maxiterations, epsilon);
            List<Point2f> result = null;
            var compactnesses = new List<double>();
            var compactnessjumps = new List<double>();
            var maxjump = 0.0;
            int maxnumberofclusters = 0;
            int mindex = numberofincidences / 2;
            double compactnessbase = 0;
            for (int i = mindex; i < numberofincidences + 1; i++)
            {
                Log.Info(string.Format("KMeans {0} of {1}", i, numberofincidences + 1));
                compactnessbase = Kmeans.KMeans(t, LaserPixels, i, criteria, out result, false);

                compactnesses.Add(compactnessbase);
                if (compactnesses.Count > 1)
                {
                    var len = compactnesses.Count;
                    try
                    {
                        // The chosen count is the one with the largest jump in log10 compactness
                        // between neighbouring counts; a non-positive compactness makes the
                        // logarithm undefined and is only logged.
                        var delta = Math.Abs(Math.Log10(compactnesses[len - 1]) - Math.Log10(compactnesses[len - 2]));
                        if (delta > maxjump)
                        {
                            maxjump = delta;
                            maxnumberofclusters = i;
                        }
                        compactnessjumps.Add(delta);
                    }
                    catch (Exception e1)
                    {
                        Log.Error(e1.Message, e1);
                    }
                }
                else
                {
                    compactnessjumps.Add(0);
                }
            }
            numberOfClusters = maxnumberofclusters;
            compactnessbase = Kmeans.KMeans(t, LaserPixels, numberOfClusters, criteria, out result, BuildDebugStrings);
            StringBuilder sb = new StringBuilder();
            if (BuildDebugStrings)
            {
                for (int i = 0; i < mindex; i++)
                {
                    sb.AppendLine(i.ToString() + "\t0");
                }
                for (int i = 0; i < compactnesses.Count; i++)
                {
                    sb.AppendLine((i + mindex).ToString() + "\t" + compactnesses[i] + "\t" + compactnessjumps[i]);
                }
                sb.ToString();
            }
            var clustercentres = new List<Point2f>();
            for (int i = 0; i < result.Count; i++)
            {
                clustercentres.Add(calibrationimage.Centroid(result[i], 10, 0.01));
            }

            if (BuildDebugStrings)
            {
                StringBuilder sb2 = new StringBuilder();
                sb2.AppendLine("kmeans_x\tkmeans_y\tcentroid_x\tcentroid_y\tdistance");
                for (int i = 0; i < result.Count; i++)
                {
                    var a = PointExtensions.Distance(result[i], clustercentres[i]);
                    sb2.AppendLine(result[i].X + "\t" + result[i].Y + "\t" + clustercentres[i].X + "\t" + clustercentres[i].Y + "\t" + a);
                }
                System.Windows.Clipboard.SetText(sb2.ToString());
            }

            Size2f outersize = new Size2f(Math.Abs(calibrationtarget.OuterPhysicalPoints[2].X - calibrationtarget.OuterPhysicalPoints[1].X), Math.Abs(calibrationtarget.OuterPhysicalPoints[1].Y - calibrationtarget.OuterPhysicalPoints[0].Y));
            var wallimagegeometry = calibrationtarget.PhysicalWallRect;
            Point2d[] dst = new Point2d[4];
            if (outlinemargin > 0)
            {
                dst = new Point2d[] { new Point2d(marginm * wallpixelspermeter, marginm * wallpixelspermeter + outersize.Height * wallpixelspermeter),
                                      new Point2d(marginm * wallpixelspermeter, marginm * wallpixelspermeter),
                                      new Point2d(marginm * wallpixelspermeter + outersize.Width * wallpixelspermeter, marginm * wallpixelspermeter),
                                      new Point2d(marginm * wallpixelspermeter + outersize.Width * wallpixelspermeter, marginm * wallpixelspermeter + outersize.Height * wallpixelspermeter) };
            }
            else
            {
                dst = new Point2d[] { new Point2d(0, outersize.Height * wallpixelspermeter),
                                      new Point2d(0, 0),
                                      new Point2d(outersize.Width * wallpixelspermeter, 0),
                                      new Point2d(outersize.Width * wallpixelspermeter, outersize.Height * wallpixelspermeter) };
            }

            var kmeas_x = Kmeans.KMeansClustered(clustercentres.Select(p => p.X).ToArray(), calibrationtarget.PatternWidth);
            var kmeas_y = Kmeans.KMeansClustered(clustercentres.Select(p => p.Y).ToArray(), calibrationtarget.PatternHeight);

            Point2f[,] pointarray = new Point2f[calibrationtarget.PatternWidth, calibrationtarget.PatternHeight];
            for (int i = 0; i < calibrationtarget.PatternWidth; i++)
            {

                for (int j = 0; j < calibrationtarget.PatternHeight; j++)
                {
                    try
                    {
                        // A grid slot takes the first centre whose X is in column cluster i and Y
                        // in row cluster j; with none it stays (0,0).
                        var best = clustercentres.Cast<Point2f>().Where(p => kmeas_x[i].Contains(p.X) && kmeas_y[j].Contains(p.Y)).FirstOrDefault();
                        pointarray[i, j] = new Point2f(best.X, best.Y);
                        physicalpoints.Add(best);

                    }
                    catch (Exception e) { Log.Error(e.Message, e); }
                }
            }

            var pointleftbottom = pointarray[0, calibrationtarget.PatternHeight - 1];
            var pointlefttop = pointarray[0, 0];
            var pointrightbottom = pointarray[calibrationtarget.PatternWidth - 1, calibrationtarget.PatternHeight - 1];
            var pointrightop = pointarray[calibrationtarget.PatternWidth - 1, 0];

            var minAreaRect = Cv2.MinAreaRect(InputArray.Create(clustercentres));
            var srcAreaPoints = minAreaRect.Points().ToPoint2d();
            var src = new Point2d[]
            {
                pointleftbottom.ToPoint2d(),
                pointlefttop.ToPoint2d(),
                pointrightop.ToPoint2d(),
                pointrightbottom.ToPoint2d()
            };

            // The homography is fitted from only the four corner centres, mapping them onto the
            // wall rectangle with its margin.
            cHomography = Cv2.FindHomography(src, dst, HomographyMethods.Ransac).To2dDoubleArray();

            Size wallimagesize = new Size((int)Math.Round((outersize.Width * wallpixelspermeter), 0), (int)Math.Round((outersize.Height * wallpixelspermeter), 0));
            if (outlinemargin > 0)
            {
                wallimagesize = new Size((int)Math.Round((outersize.Width * wallpixelspermeter + 2 * (marginm * wallpixelspermeter)), 0), (int)Math.Round(outersize.Height * wallpixelspermeter + 2 * (marginm * wallpixelspermeter), 0));
            }

            var warpedimage = Convert(calibrationimage, cHomography, wallimagesize);
            undistortedimage = warpedimage.ToColorByteImage(0.2, true);

            if (L2I.SaveImages)
                undistortedimage.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "converted.png"));
            var warpedimage2 = calibrationimage.WarpPerspective(Mat<double>.FromArray(cHomography), wallimagesize);
            undistortedimage = warpedimage2.ToColorByteImage(0.2, true);
            if (L2I.SaveImages)
                undistortedimage.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "undistorted.png"));
            int linesize = 5;
            for (int ix = 0; ix < calibrationtarget.PatternWidth; ix++)
            {
                var fx = (double)ix / (calibrationtarget.PatternWidth - 1);
                if (outlinemargin > 0)
                {
                    undistortedimage.Line((int)Math.Round(outersize.Width * fx * wallpixelspermeter + marginm * wallpixelspermeter, 0), 0, (int)Math.Round(outersize.Width * fx * wallpixelspermeter + marginm * wallpixelspermeter, 0), warpedimage2.Height, new Scalar(0, 0, 255), linesize, LineTypes.Link8);
                }
                else
                {
                    undistortedimage.Line((int)Math.Round(outersize.Width * fx * wallpixelspermeter, 0), 0, (int)Math.Round(outersize.Width * fx * wallpixelspermeter, 0), warpedimage2.Height, new Scalar(0, 0, 255), linesize, LineTypes.Link8);

                }

            }

            for (int iy = 0; iy < calibrationtarget.PatternHeight; iy++)
            {
                var fy = (double)iy / (calibrationtarget.PatternHeight - 1);
                if (outlinemargin > 0)
                {
                    undistortedimage.Line(0, (int)Math.Round(outersize.Height * fy * wallpixelspermeter + marginm * wallpixelspermeter, 0), warpedimage2.Width, (int)Math.Round(outersize.Height * fy * wallpixelspermeter + marginm * wallpixelspermeter, 0), new Scalar(0, 255, 0), linesize, LineTypes.Link8);
                }
                else
                {
                    undistortedimage.Line(0, (int)Math.Round(outersize.Height * fy * wallpixelspermeter, 0), warpedimage2.Width, (int)Math.Round(outersize.Height * fy * wallpixelspermeter, 0), new Scalar(0, 255, 0), linesize, LineTypes.Link8);
                }
            }
            var pointsfeed2 = clustercentres.ToArray().ToPoint2d();

            List<Point2d> pti2 = Cv2.PerspectiveTransform(pointsfeed2.ToArray(), Mat<double>.FromArray(cHomography)).ToList();

            for (int i = 0; i < pti2.Count; i++)
            {
                undistortedimage.DrawCross(pti2[i].ToPoint2f(), 20, new Scalar(255, 0, 0), 1);
            }

            if (L2I.SaveImages)
                undistortedimage.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "undistorted.png"));

            WallGeometryCalibrationResult ret = new WallGeometryCalibrationResult()
            {
                ImageToWallHomography = cHomography,
                WallToImageHomography = cHomography.Inverse(),
                ReferencePoints = physicalpoints,
                WallImageSize = wallimagesize,
                WallGeometry = wallimagegeometry
            };

            return ret;
        }

        public static Mat GetMap(WallGeometryCalibrationResult wallgeometrycalibration)
        {
            return null;
        }

    }
}
