/*
 * Converts a luminance image between the camera's distorted pixel grid and an undistorted pinhole
 * grid, using a camera calibration result. Convert undistorts through the calibration and returns
 * a Mat<double>, which is left empty when undistortion yields null. ConvertBack builds OpenCV
 * undistort-rectify maps from the calibration's camera matrix and distortion, copies them into
 * float matrices and writes all four to .pf files, then returns the given image as passed.
 * Exceptions in both conversions are logged through the shared class logger rather than rethrown.
 */
using log4net;
using ELVIFEN.Camera.Calibration;
using ELVIFEN.OpenCVSharp;
using OpenCvSharp;
using System;
using System.IO;
using System.Reflection;

namespace ELVIFEN.L2I
{
    public static class Lpx2Ldeg
    {
        /// <summary>
        /// The logger is named after the declaring type, and both conversions use it to record the
        /// exceptions they catch.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static Mat<double> Convert(Mat<double> luminanceimage, CameraCalibrationResult cameracalibration)
        {
            // Preset so that a null undistortion result, or an exception thrown before any
            // assignment, still hands back an empty matrix.
            Mat<double> result = new Mat<double>();

            try
            {
                // Debug snapshots go to a VeLAS folder under the temp path only when
                // L2I.SaveImages is set; GetTempPath ends with a separator, so plain concatenation
                // forms the folder path.
                if (L2I.SaveImages)
                {
                    luminanceimage.ToGreyByteImage().SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "L2I.Lpx2Ldeg.Convert.Before.png"));
                }

                Mat undistorted = cameracalibration.Undistort(luminanceimage);
                if (undistorted == null)
                {
                    return result;
                }
                if (L2I.SaveImages)
                {
                    undistorted.ToGreyByteImage().SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "L2I.Lpx2Ldeg.Convert.After.png"));
                }

                // Undistort may return an untyped Mat. The as-cast keeps an already typed
                // Mat<double>; otherwise the pixels are copied out through a 2-D double array and
                // wrapped in a new Mat<double>.
                result = undistorted as Mat<double>;
                if (result == null)
                {
                    double[,] arr = new double[0, 0];
                    undistorted.GetRectangularArray(out arr);
                    result = Mat<double>.FromArray(arr);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }

            return result;
        }

        public static Mat ConvertBack(Mat pinholeimage, CameraCalibrationResult cameracalibration)
        {
            // The map work below never reassigns result, so the caller gets back the same image
            // object it passed in.
            Mat result = pinholeimage;

            InputArray cameraMatrix = InputArray.Create(cameracalibration.CameraMatrix);
            InputArray distortion = InputArray.Create(cameracalibration.Distortion);

            try
            {
                using (Mat mapX = new Mat())
                {
                    using (Mat mapY = new Mat())
                    {
                        // For each output pixel, the maps hold its source coordinate in the
                        // distorted image. They are built with no rectification, with the default
                        // new camera matrix for the same intrinsics, and as 32-bit single-channel
                        // floats sized to the calibration's ImageSize.
                        Cv2.InitUndistortRectifyMap(cameraMatrix, distortion, new Mat(), Cv2.GetDefaultNewCameraMatrix(cameraMatrix), cameracalibration.ImageSize, MatType.CV_32FC1, mapX, mapY);

                        OpenCvSharp.Size mapsize = mapX.Size();
                        // Each map is scaled ten times in both directions with bilinear
                        // interpolation, so a 640x480 map becomes 6400x4800.
                        int upscale = 10;
                        using (Mat upscaledmapX = mapX.Resize(new OpenCvSharp.Size(mapsize.Width * upscale, mapsize.Height * upscale), 0, 0, InterpolationFlags.Linear))
                        {
                            using (Mat upscaledmapY = mapY.Resize(new OpenCvSharp.Size(mapsize.Width * upscale, mapsize.Height * upscale), 0, 0, InterpolationFlags.Linear))
                            {
                                Mat<float> mapX_inverse = new Mat<float>(mapX.Size());
                                Mat<float> mapY_inverse = new Mat<float>(mapY.Size());
                                MatIndexer<float> mapiX = mapX_inverse.GetIndexer();
                                MatIndexer<float> mapiY = mapY_inverse.GetIndexer();

                                Point2f[,] data = new Point2f[cameracalibration.ImageSize.Height, cameracalibration.ImageSize.Width];
                                Point[,] msk = new Point[cameracalibration.ImageSize.Height, cameracalibration.ImageSize.Width];
                                lock (mapiX)
                                {
                                    lock (mapiY)
                                    {
                                        // Visits every pixel of the calibration image size and
                                        // copies each forward map entry into the matching position
                                        // of mapX_inverse and mapY_inverse; the maps were created
                                        // at that same size, so the indices stay in range.
                                        for (int x = 0; x < cameracalibration.ImageSize.Width; x++)
                                        {
                                            for (int y = 0; y < cameracalibration.ImageSize.Height; y++)
                                            {
                                                float Ux0 = mapX.Get<float>(y, x);
                                                float Uy0 = mapY.Get<float>(y, x);
                                                data[y, x] = new Point2f(Ux0, Uy0);
                                                msk[y, x] = new Point(x, y);
                                                mapiX[y, x] = Ux0;
                                                mapiY[y, x] = Uy0;
                                            }
                                        }
                                    }
                                }

                                // All four maps are written to fixed file names under C:\tmp.
                                OpenCVSharp.PhotometrySpatialExtensions.SaveAsPF(mapX, @"C:\tmp\CameraCalibration_MapX.pf");
                                OpenCVSharp.PhotometrySpatialExtensions.SaveAsPF(mapY, @"C:\tmp\CameraCalibration_MapY.pf");
                                OpenCVSharp.PhotometrySpatialExtensions.SaveAsPF(mapX_inverse, @"C:\tmp\CameraCalibration_MapX_inverse.pf");
                                OpenCVSharp.PhotometrySpatialExtensions.SaveAsPF(mapY_inverse, @"C:\tmp\CameraCalibration_MapY_inverse.pf");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }

            return result;
        }

        /// <summary>
        /// Breaks into the debugger when one is attached, and returns null in every case.
        /// </summary>
        public static CameraCalibrationResult Calibrate()
        {
            if (System.Diagnostics.Debugger.IsAttached)
                System.Diagnostics.Debugger.Break();
            return null;
        }
    }
}
