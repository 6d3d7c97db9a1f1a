/*
 * Converts a per-pixel luminance image into an illuminance image by dividing it by a per-pixel
 * luminance coefficient q, and converts back by multiplying by q. Calibrate derives q from a
 * paired luminance and illuminance image, and Convert or ConvertBack then apply it. If no
 * coefficient is given, q defaults to 1/π everywhere, so E = π·L. Every method catches exceptions,
 * logs them and returns its pre-allocated image instead of throwing. When L2I.SaveImages is set,
 * Convert writes each intermediate image as a PNG to a VeLAS folder under the temp path.
 */
using System;
using OpenCvSharp;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using ELVIFEN.OpenCVSharp;

namespace ELVIFEN.L2I
{
    /// <summary>
    /// Luminance on a plane (for example a wall) [cd/m²] to illuminance [lx]
    /// </summary>
    public static class Lmm2Emm
    {
        static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Takes q from the calibration result and passes no angle or distance maps.
        /// </summary>
        public static Mat Convert(Mat luminanceimage, Calibrations.PhotometryCalibrationResult photometriccalibration)
        {
            return Convert(luminanceimage, (Mat)photometriccalibration.LuminanceCoefficient, null, null);
        }

        public static Mat Convert(Mat luminanceimage, Mat luminancecoefficient, Mat wallAngleMap = null, Mat wallDistanceMap = null)
        {
            // Pixels whose coefficient is at or below this fraction of the mean coefficient are
            // zeroed in the result.
            double threashold = 0.5;
            Mat ret = new Mat(luminanceimage.Size(), MatType.CV_64FC1, Scalar.Black);
            try
            {
                if (L2I.SaveImages)
                {
                    var im = luminanceimage.ToGreyByteImage(1.0/3.0);
                    im.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "Lmm2Emm.luminanceimage.png"));

                }
                // With q = 1/π, a luminance of 100 cd/m² becomes about 314 lx.
                if (luminancecoefficient == null) luminancecoefficient = new Mat(luminanceimage.Size(), MatType.CV_64FC1, new Scalar(1.0 / Math.PI));
                // ConvertTo writes into the caller's Mat, so a passed coefficient of another type
                // is left as CV_64FC1 afterwards; the clone is needed because source and
                // destination would otherwise be the same Mat.
                if (luminancecoefficient.Type() != MatType.CV_64FC1)
                {
                    using (Mat a = luminancecoefficient.Clone())
                    {
                        a.ConvertTo(luminancecoefficient, MatType.CV_64FC1);
                    }
                }
                if (L2I.SaveImages)
                {
                    var im = luminancecoefficient.ToGreyByteImage(1.0 / 3.0);
                    im.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "Lmm2Emm.luminancecoefficient.png"));
                }
                using (Mat maskin = luminancecoefficient.Clone())
                {
                    // The mean is taken over every pixel of the first channel, including pixels
                    // where the coefficient is zero.
                    var mean = maskin.Mean().Val0;
                    // Binary threshold gives 1 above the cutoff and 0 elsewhere: with mean 0.3 the
                    // cutoff is 0.15, so q = 0.1 yields 0 and q = 0.2 yields 1.
                    using (Mat mask = maskin.Threshold(mean * threashold, 1, ThresholdTypes.Binary))
                    {
                        if (L2I.SaveImages)
                        {
                            var im = mask.ToGreyByteImage(1.0 / 3.0);
                            im.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "Lmm2Emm.mask.png"));
                        }
                        using (Mat maskedcoefficient = maskin.Threshold(mean, 0, ThresholdTypes.Tozero))
                        {
                            if (L2I.SaveImages)
                            {
                                var im = maskedcoefficient.ToGreyByteImage(1.0 / 3.0);
                                im.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "Lmm2Emm.luminancecoefficient_masked.png"));
                            }

                            using (Mat q_inv = 1.0 / luminancecoefficient)
                            {
                                if (L2I.SaveImages)
                                {
                                    var im = q_inv.ToGreyByteImage(1.0 / 3.0);
                                    im.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "Lmm2Emm.q_inv.png"));
                                }

                                // Element-wise: E = L·(1/q)·mask, for example L = 50 and q = 0.2
                                // give 250 lx. The luminance image must match the coefficient's
                                // size and CV_64FC1 type, or the exception is logged and the black
                                // image is returned.
                                ret = luminanceimage.Mul(q_inv, 1).Mul(mask, 1);
                                if (L2I.SaveImages)
                                {
                                    var im = ret.ToGreyByteImage(1.0 / 3.0);
                                    im.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "Lmm2Emm.result.png"));
                                }



                            }
                        }
                    }



                }

            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }

            return ret;
        }


        /// <summary>
        /// Computes q = L/E per pixel, so L = 50 and E = 200 give 0.25, and Convert then maps 50
        /// back to 200.
        /// </summary>
        public static Mat Calibrate(Mat luminanceimage, Mat illuminanceimage)
        {
            if (Debugger.IsAttached) Debugger.Break();
            // Returned uninitialised if the division throws, for example on mismatched sizes or
            // types.
            Mat ret = new Mat(luminanceimage.Size(), MatType.CV_64FC1);
            try
            {
                if (Debugger.IsAttached) Debugger.Break();
                ret = luminanceimage / illuminanceimage;
                if (Debugger.IsAttached) Debugger.Break();


            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }

            return ret;

        }
        /// <summary>
        /// Applies no mask, so pixels that Convert zeroed stay zero here.
        /// </summary>
        public static Mat ConvertBack(Mat wallilluminanceimage, Mat luminancecoefficient)
        {
            Mat ret = new Mat(wallilluminanceimage.Size(), wallilluminanceimage.Type(), Scalar.Black);
            try
            {
                // The default coefficient takes the input's type, because Multiply needs both
                // operands to match in size and type.
                if (luminancecoefficient == null) luminancecoefficient = new Mat(wallilluminanceimage.Size(), wallilluminanceimage.Type(), new Scalar(1.0 / Math.PI));

                Mat lz = new Mat(wallilluminanceimage.Size(), wallilluminanceimage.Type(), Scalar.Black);
                Cv2.Multiply(wallilluminanceimage, luminancecoefficient, lz);
                // The result is L = E·q, the inverse of Convert, which computes E = L/q.
                ret = lz;


            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }

            return ret;


        }



    }
}
