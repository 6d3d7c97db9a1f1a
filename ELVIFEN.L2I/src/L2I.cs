/*
 * Turns a camera luminance image into a headlamp luminous intensity image through five calibrated
 * stages: undistortion, wall luminance, wall illuminance, wall luminous intensity and the angular
 * intensity image. ProcessImage keeps every stage's Mat in an array, while ProcessImageUsing
 * disposes each intermediate and keeps only the last. The LuminanceImage wrappers convert the
 * input to a grey double image, run one of these pipelines and then call Mat2Distribution. All
 * four calibrations must be non-null, and the headlamp calibration is calibrated on demand before
 * any stage runs. The static SaveImages and KeepBytes switches are process-wide and are copied
 * into the calibration result classes, and failures are logged rather than thrown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using OpenCvSharp;
using ELVIFEN.OpenCVSharp;

namespace ELVIFEN.L2I
{
    public static class L2I
    {

        /// <summary>
        /// Shared interpolation setting; being a const, its value is compiled into any code that
        /// reads it.
        /// </summary>
        public const OpenCvSharp.InterpolationFlags interpolation = InterpolationFlags.Linear;

        /// <summary>
        /// Defaults to six. The field is public, so code can write it directly without going
        /// through Cores, and only the getter turns a stored zero into a processor count.
        /// </summary>
        public static int _cores = 6;

        public static int Cores
        {
            get
            {
                // A value of 0 means "use all logical processors". It is resolved once, on the
                // first read.
                if (_cores == 0) _cores = Environment.ProcessorCount;
                return _cores;
            }

            set { _cores = value; }
        }

        /// <summary>
        /// One logger for the whole static class, named after L2I through reflection on the current
        /// method.
        /// </summary>
        static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        static bool _saveImages = true;
        /// <summary>
        /// Setting this changes the value both here and in PhotometryCalibrationResult. Writing
        /// only the calibration's field would leave the two out of step.
        /// </summary>
        public static bool SaveImages
        {
            get { return _saveImages; }
            set
            {
                _saveImages = value;
                // This flag is forwarded to the photometry calibration so that its own debug
                // images follow the same switch.
                Calibrations.PhotometryCalibrationResult.SaveImages = value;
            }
        }



        static bool _multithreading = true;
        public static bool Multithreading
        {
            get { return _multithreading; }
            set { _multithreading = value; }
        }

        static bool _keepbytes = false;
        /// <summary>
        /// The setter copies the value into both PhotometryCalibrationResult and
        /// HeadlampCalibrationResult, so all three stay equal as long as the value is set only
        /// through this property.
        /// </summary>
        public static bool KeepBytes
        {
            get { return _keepbytes; }
            set
            {
                _keepbytes = value;
                Calibrations.PhotometryCalibrationResult.keepbytes = value;
                Calibrations.HeadlampCalibrationResult.keepbytes = value;
            }
        }

        /// <summary>
        /// Runs the array pipeline and returns its last slot, which is the angular intensity image
        /// only when stepcount is 5. For example, with stepcount 3, slots 4 and 5 stay null, so
        /// Last() yields null, Mat2Distribution returns null at once, and the caller also gets
        /// null.
        /// </summary>
        public static Mat ProcessLuminanceImage(GeneralPhotometry.Spatial.LuminanceImage luminanceimage,
Camera.Calibration.CameraCalibrationResult cameraCalibration,
Calibrations.WallGeometryCalibrationResult wallGeometryCalibration,
Calibrations.HeadlampCalibrationResult headlampCalibration,
Calibrations.PhotometryCalibrationResult photometrycalibration,
GeneralPhotometry.ISystemOfPlanes coordinatesystem,
bool saveimages = false,
int stepcount = 5)
        {
            Mat[] images = null;
            try
            {
                // The temporary file name is built by plain string concatenation onto the temp
                // path, so the folder name is joined without a separator.
                string tempfile = System.IO.Path.Combine(System.IO.Path.GetTempPath()+"VeLAS", "oactest.pf");
                // The temp file name is passed as the base name for the stage files, so with
                // SaveImages on, every intermediate image is written next to it under the VeLAS
                // temp folder.
                images = ProcessImage(luminanceimage.Values.ToGreyDoubleImage(true),
                                          cameraCalibration, wallGeometryCalibration, headlampCalibration, photometrycalibration, saveimages,
                                          tempfile, stepcount);

                Log.Debug("Starting Mat2Distribution");
                // The distribution computed here is only a side effect (it logs its angles). The
                // caller receives the final intensity image, not the distribution.
                var ret = Mat2Distribution(images.Last(), headlampCalibration, coordinatesystem);
                Log.Debug("Mat2Distribution finished");
            }
            catch (Exception e)
            {
                // Exceptions from conversion, processing or distribution are swallowed here. If
                // ProcessImage had already returned an array, the caller still receives its last
                // slot.
                Log.Error(e.Message, e);
            }
            // The method returns null when the processing threw before any array existed. It also
            // returns null when the required calibrations are missing.
            if (images == null) return null;
            return images.Last();
        }
        /// <summary>
        /// Same flow as ProcessLuminanceImage, but uses the disposing pipeline. Its single result
        /// is wrapped in a one-element array so the same null check and Last() return apply.
        /// </summary>
        public static Mat ProcessLuminanceImageUsing(GeneralPhotometry.Spatial.LuminanceImage luminanceimage,
Camera.Calibration.CameraCalibrationResult cameraCalibration,
 Calibrations.WallGeometryCalibrationResult wallGeometryCalibration,
 Calibrations.HeadlampCalibrationResult headlampCalibration,
 Calibrations.PhotometryCalibrationResult photometrycalibration,
GeneralPhotometry.ISystemOfPlanes coordinatesystem,
bool saveimages = false,
int stepcount = 5)
        {
            Mat[] images = null;
            try
            {
                string tempfile = System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "oactest.pf");
                Mat im = luminanceimage.Values.ToGreyDoubleImage(true);

                // If ProcessImageUsing returns null because a calibration is missing, images[0] is
                // null, Mat2Distribution returns null, and Last() gives null. An early stepcount
                // exit instead yields the empty Mat.
                images = new Mat[1];

                images[0] = ProcessImageUsing(im,
                                              cameraCalibration, wallGeometryCalibration, headlampCalibration, photometrycalibration, saveimages,
                                              tempfile, stepcount);

                var ret = Mat2Distribution(images.Last(), headlampCalibration, coordinatesystem);
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }
            if (images == null) return null;
            return images.Last();
        }
        /// <summary>
        /// Builds an intensity distribution from the angular image, using the headlamp
        /// calibration's angle rectangle as the axes. A null image gives null. A null
        /// headlampCalibration throws inside the try, so the error is logged and null is returned.
        /// </summary>
        public static GeneralPhotometry.IntensityDistribution Mat2Distribution(Mat luminousintensity, Calibrations.HeadlampCalibrationResult headlampCalibration, GeneralPhotometry.ISystemOfPlanes coordinatesystem)
        {
            GeneralPhotometry.IntensityDistribution ret = null;
            if (luminousintensity == null) return ret;
            try
            {
                // The angle rectangle has to be the same one used when the image was saved in
                // ProcessImage, or the angles will be misassigned.
                if (headlampCalibration.Crop)
                {
                    // The crop flag is read at this point, so it has to be the same as when the
                    // image was produced for the angle grid to match the image size.
                    ret = luminousintensity.Mat2Distribution(headlampCalibration.CropAngleRect, coordinatesystem);
                }
                else
                {
                    ret = luminousintensity.Mat2Distribution(headlampCalibration.AnglesRect, coordinatesystem);
                }
                var angles = ret.PolarAngles;
                var azimuth = ret.AzimuthAngles;

                Log.Debug("Mat2Distribution: PolarAngles=" + angles.ToString());
                Log.Debug("Mat2Distribution: AzimuthAngles=" + azimuth.ToString());
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }
            return ret;
        }


        /// <summary>
        /// Convenience overload that converts the LuminanceImage's values with
        /// ToGreyDoubleImage(true) and then forwards every argument unchanged.
        /// </summary>
        public static Mat[] ProcessImage(GeneralPhotometry.Spatial.LuminanceImage luminanceimage,
           Camera.Calibration.CameraCalibrationResult cameraCalibration,
           Calibrations.WallGeometryCalibrationResult wallGeometryCalibration,
           Calibrations.HeadlampCalibrationResult headlampCalibration,
           Calibrations.PhotometryCalibrationResult photometrycalibration,
           bool saveimages = false, string filename = "",
int stepcount = 5)
        {
            return ProcessImage(luminanceimage.Values.ToGreyDoubleImage(true), 
                cameraCalibration,
            wallGeometryCalibration, 
            headlampCalibration, 
            photometrycalibration,
            saveimages, 
            filename,stepcount);
        }
        /// <summary>
        /// Optionally saves the current steps and performs all steps from luminance (luminanceimage) to luminous intensity (luminousintensity) 
        /// </summary>
        public static Mat[] ProcessImage(Mat luminanceimage,
            Camera.Calibration.CameraCalibrationResult cameraCalibration,
            Calibrations.WallGeometryCalibrationResult wallGeometryCalibration,
            Calibrations.HeadlampCalibrationResult headlampCalibration,
            Calibrations.PhotometryCalibrationResult photometrycalibration,
            bool saveimages = false, string filename = "",
            int stepcount = 5)
        {
            // Slot i holds the output of stage i, and slot 0 holds the input. Stages that were not
            // reached, or that threw, leave their slot null.
            Mat[] images = new Mat[6];
            // Each missing calibration is logged on its own line, so one call reports all gaps.
            // The method then returns null instead of an array, which callers must tell apart from
            // an array with null slots.
            if (cameraCalibration == null || wallGeometryCalibration == null || headlampCalibration == null ||
                photometrycalibration == null)
            {
                if (cameraCalibration == null) Log.Info(@"No camera calibration");
                if (wallGeometryCalibration == null) Log.Info(@"No wall calibration");
                if (headlampCalibration == null) Log.Info(@"No headlamp calibration");
                if (photometrycalibration == null) Log.Info(@"No photometric calibration");
                return null;
            }
            // The headlamp calibration is built lazily here, before any stage runs, because stage
            // 5 and the distribution cropping read its angle rectangles.
            if (!headlampCalibration.ValidCalibration && headlampCalibration.CanCalibrate)
            {
                headlampCalibration.Calibrate();
            }
            // Timing starts after the calibration checks and the on-demand headlamp calibration,
            // so the logged time covers the stages only.
            var sw = Stopwatch.StartNew();
            try
            {

                // The input is stored as given and is not copied, so slot 0 is the caller's own
                // Mat.
                images[0] = luminanceimage;
                // stepcount sets how many of the five stages run. For example, stepcount 2 returns
                // only input, undistorted and wall luminance, and slots 3 to 5 stay null.
                if (stepcount < 1) return images;
                // The progress message carries the zero-based stage index, 0 to 4, together with
                // the total 5, and it is sent before each stage starts.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage(@"Undistorting camera image", 0, 5));
                Log.Info(@"1/5 Undistorting camera image");

                // The as cast yields null rather than throwing when the input is a plain Mat and
                // not a Mat<double>.
                images[1] = Lpx2Ldeg.Convert(luminanceimage as Mat<double>, cameraCalibration);
                // A null stage result is only logged. Processing goes on, and any exception it
                // causes later lands in the catch below.
                if (images[1] == null) Log.Warn(@"Undistorted camera image is null");
                // NaN and Inf values are filtered after every stage so they do not spread into the
                // next division or remapping.
                OpenCVSharp.MatExtensions.FilterNaNInf(ref images[1]);

                // Saving follows the static SaveImages flag, not the saveimages parameter. An
                // empty filename turns saving off regardless.
                if (SaveImages && !String.IsNullOrEmpty(filename))
                {
                    Log.Info("Saving undistorted image");
                    // Stage 1 is still in camera pixels, so it is saved with the camera image
                    // geometry and px axes. The later wall stages use mm and the wall rectangles.
                    images[1].SaveAsPF(Tools.IO.PathHelper.AppendToFilenameBeforeExtension(filename, ".undistorted"), @"L", @"cd/m²", @"px", @"x", @"y", wallGeometryCalibration.CameraImageGeometry);

                }
                // Each stage allocates a full-size double image, so memory is collected between
                // stages to limit peak use.
                GC.Collect();
                if (stepcount < 2) return images;
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage(@"Computing wall luminance image", 1, 5));
                Log.Info(@"2/5 Computing wall luminance image");

                // The wall geometry calibration maps the undistorted camera image onto the wall
                // plane. Its output is the input for both photometric stages that follow.
                images[2] = Ldeg2Lmm.Convert(images[1], wallGeometryCalibration);
                if (images[2] == null) Log.Warn(@"wall luminance image is null");
                OpenCVSharp.MatExtensions.FilterNaNInf(ref images[2]);

                if (SaveImages && !String.IsNullOrEmpty(filename))
                {
                    Log.Info(@"Saving wall image");
                    var rect = wallGeometryCalibration.WallImageGeometryWorldCoords;
                    images[2].SaveAsPF(Tools.IO.PathHelper.AppendToFilenameBeforeExtension(filename, ".wallimage"),@"L", @"cd/m²", @"mm", @"x", @"y"
                        , rect);

                }
                GC.Collect();
                if (stepcount < 3) return images;
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage(@"Computing wall illuminance image", 2, 5));
                Log.Info(@"3/5 Computing wall illuminance image");
                // Stages 3 and 4 both use the photometry calibration. The first turns wall
                // luminance (cd/m²) into illuminance (lx), and the second turns illuminance into
                // luminous intensity (cd), matching the unit labels used when saving.
                images[3] = Lmm2Emm.Convert(images[2], photometrycalibration);
                if (images[3] == null) Log.Warn(@"wall illuminance image is null");
                OpenCVSharp.MatExtensions.FilterNaNInf(ref images[3]);

                if (SaveImages && !String.IsNullOrEmpty(filename))
                {
                    Log.Info(@"Saving wall illuminance");
                    images[3].SaveAsPF(Tools.IO.PathHelper.AppendToFilenameBeforeExtension(filename, ".wallilluminanceimage")
                        , @"E", @"lx", @"mm", @"x", @"y", wallGeometryCalibration.WallImageGeometry);

                }
                GC.Collect();
                if (stepcount < 4) return images;


                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage(@"Computing wall luminous intensity image", 3, 5));
                Log.Info(@"4/5 Computing wall luminous intensity image");
                images[4] = Emm2Imm.Convert(images[3], photometrycalibration);
                if (images[4] == null) Log.Warn(@"wall luminous intensity image is null");
                OpenCVSharp.MatExtensions.FilterNaNInf(ref images[4]);
                if (SaveImages && !String.IsNullOrEmpty(filename))
                {
                    Log.Info(@"Saving wall luminous intensity");
                    images[4].SaveAsPF(Tools.IO.PathHelper.AppendToFilenameBeforeExtension(filename, ".wallluminousintensity"),
                        @"I", @"cd", @"mm", @"x", @"y", wallGeometryCalibration.WallImageGeometry);

                }
                GC.Collect();
                // With stepcount 4 the method returns here, so slot 5 stays null and the wrapper
                // methods that read Last() receive null.
                if (stepcount < 5) return images;


                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage(@"Computing luminous intensity distribution", 4, 5));
                Log.Info(@"5/5 Computing luminous intensity distribution");
                // The final stage maps wall positions to angles using the headlamp calibration
                // calibrated at the start of this method.
                images[5] = Imm2Ideg.Convert(images[4], headlampCalibration, true);
                if (images[5] == null) Log.Warn(@"luminous intensity distribution is null");
                OpenCVSharp.MatExtensions.FilterNaNInf(ref images[5]);

                if (SaveImages && !String.IsNullOrEmpty(filename))
                {
                    Log.Info(@"Saving distribution");
                    if (headlampCalibration.Crop)
                    {
                        // The saved distribution's axes have to match the rectangle that Imm2Ideg
                        // produced. The cropped rectangle is used when Crop is set, and the
                        // rounded full rectangle otherwise.
                        if (!images[5].SaveAsPF(Tools.IO.PathHelper.AppendToFilenameBeforeExtension(filename, ".luminaireimage")
                        , @"I", @"cd", @"°", @"H", @"V", headlampCalibration.CropAngleRect))
                        {
                            Log.Error(@"Saving distribution failed");
                        }
                    }
                    else
                    {
                        if (!images[5].SaveAsPF(Tools.IO.PathHelper.AppendToFilenameBeforeExtension(filename, ".luminaireimage")
, @"I", @"cd", @"°", @"H", @"V", headlampCalibration.AnglesRectRounded))
                        {
                            Log.Error(@"Saving distribution failed");
                        }
                    }
                }
                GC.Collect();
            }
            catch (Exception e)
            {
                // An exception in any stage is logged rather than thrown. The caller gets the
                // partially filled array and has to check the later slots for null.
                Log.Error(e.Message, e);
            }
            // This runs after both success and failure, so memory from a stage that threw is also
            // collected before returning.
            GC.Collect();
            sw.Stop();
            // ElapsedMilliseconds is a whole number, so the f1 format always prints one zero
            // decimal.
            Log.Info(@"Image processing finished in " + sw.ElapsedMilliseconds.ToString(@"f1") + @"ms");
            return images;
        }

        /// <summary>
        /// Differs from ProcessImage in three ways: no progress messages are sent, NaN and Inf
        /// filtering happens only on the final image, and a missing calibration gives null while an
        /// early stepcount exit gives an empty Mat. Callers can tell these two cases apart.
        /// </summary>
        public static Mat ProcessImageUsing(Mat luminanceimage,
            Camera.Calibration.CameraCalibrationResult cameraCalibration,
            Calibrations.WallGeometryCalibrationResult wallGeometryCalibration,
            Calibrations.HeadlampCalibrationResult headlampCalibration,
            Calibrations.PhotometryCalibrationResult photometrycalibration,
            bool saveimages = false, string filename = "",
            int stepcount = 5)
        {
            // Each intermediate Mat is disposed on leaving its using block, so only the final
            // result survives. An early stepcount exit returns the empty Mat, not any intermediate
            // stage.
            Mat ret = new Mat();
            if (cameraCalibration == null || wallGeometryCalibration == null || headlampCalibration == null ||
                photometrycalibration == null)
            {
                if (cameraCalibration == null) Log.Info(@"No camera calibration");
                if (wallGeometryCalibration == null) Log.Info(@"No wall calibration");
                if (headlampCalibration == null) Log.Info(@"No headlamp calibration");
                if (photometrycalibration == null) Log.Info(@"No photometric calibration");
                return null;
            }
            if (!headlampCalibration.ValidCalibration && headlampCalibration.CanCalibrate)
            {
                headlampCalibration.Calibrate();
            }
            // As in ProcessImage, the clock starts after the calibration checks and the on-demand
            // headlamp calibration.
            var sw = Stopwatch.StartNew();
            try
            {




                if (stepcount < 1) return ret;
                Log.Info(@"Undistorting image");

                // The nesting keeps each stage alive while the next one reads it, and disposes
                // them innermost first once the final result has been copied out.
                using (Mat undistorted = Lpx2Ldeg.Convert(luminanceimage as Mat<double>, cameraCalibration))
                {
                    if (SaveImages && !String.IsNullOrEmpty(filename))
                    {
                        Log.Info("Saving undistorted image");
                        undistorted.SaveAsPF(Tools.IO.PathHelper.AppendToFilenameBeforeExtension(filename, ".undistorted"), @"L", @"cd/m²", @"px", @"x", @"y", wallGeometryCalibration.CameraImageGeometry);

                    }
                    if (stepcount < 2) return ret;
                    Log.Info("Computing wall image");

                    using (Mat wallimage = Ldeg2Lmm.Convert(undistorted, wallGeometryCalibration))
                    {
                        if (SaveImages && !String.IsNullOrEmpty(filename))
                        {
                            Log.Info(@"Saving wall image");
                            wallimage.SaveAsPF(Tools.IO.PathHelper.AppendToFilenameBeforeExtension(filename, ".wallimage"), @"L", @"cd/m²", @"mm", @"x", @"y", wallGeometryCalibration.WallImageGeometry);

                        }
                        if (stepcount < 3) return ret;
                        // There is no log line before the illuminance and intensity stages in this
                        // variant. Only a save, if one happens, is logged for them.
                        using (Mat wallilluminance = Lmm2Emm.Convert(wallimage, photometrycalibration))
                        {
                            if (SaveImages && !String.IsNullOrEmpty(filename))
                            {
                                Log.Info(@"Saving wall illuminance");
                                wallilluminance.SaveAsPF(Tools.IO.PathHelper.AppendToFilenameBeforeExtension(filename, ".wallilluminanceimage")
                                    , @"E", @"lx", @"mm", @"x", @"y", wallGeometryCalibration.WallImageGeometry);

                            }
                            if (stepcount < 4) return ret;
                            using (Mat wallintensity = Emm2Imm.Convert(wallilluminance, photometrycalibration))
                            {
                                if (SaveImages && !String.IsNullOrEmpty(filename))
                                {
                                    Log.Info(@"Saving wall luminous intensity");
                                    wallintensity.SaveAsPF(Tools.IO.PathHelper.AppendToFilenameBeforeExtension(filename, ".wallluminousintensity"),
                                        @"I", @"cd", @"mm", @"x", @"y", wallGeometryCalibration.WallImageGeometry);

                                }
                                if (stepcount < 5) return ret;

                                Log.Info("Computing headlamp image");
                                // The final stage is called with the same headlamp calibration and
                                // flag as in ProcessImage, so both pipelines give the same angular
                                // image for the same input.
                                using (Mat headlampimage = Imm2Ideg.Convert(wallintensity, headlampCalibration, true))
                                {
                                    if (SaveImages && !String.IsNullOrEmpty(filename))
                                    {
                                        Log.Info(@"Saving headlamp image");
                                        if (headlampCalibration.Crop)
                                        {
                                            if (!headlampimage.SaveAsPF(Tools.IO.PathHelper.AppendToFilenameBeforeExtension(filename, ".luminaireimage")
                                            , @"I", @"cd", @"°", @"H", @"V", headlampCalibration.CropAngleRect))
                                            {
                                            }
                                        }
                                        else
                                        {
                                            headlampimage.SaveAsPF(Tools.IO.PathHelper.AppendToFilenameBeforeExtension(filename, ".luminaireimage")
   , @"I", @"cd", @"°", @"H", @"V", headlampCalibration.AnglesRectRounded);
                                        }
                                    }

                                    // A filtered copy is kept because headlampimage is disposed
                                    // when the using block ends.
                                    ret = headlampimage.FilterNaNInf();


                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // When a stage throws, ret keeps the empty Mat it was given at the start, because
                // ret is only reassigned after the last stage succeeds.
                Log.Error(e.Message, e);
            }
            GC.Collect();
            sw.Stop();
            Log.Info(@"ProcessImage finished in " + sw.ElapsedMilliseconds.ToString(@"f1") + @"ms");

            return ret;
        }
        /// <summary>
        /// Maps from undistorted image to original image using matrices of the size of the undistorted image
        /// </summary>
        /// <param name="imagesize"></param>
        /// <returns></returns>
        public static Mat[] GetMaps(Size imagesize)
        {
            Mat map1 = new Mat(imagesize, MatType.CV_32FC1, Scalar.Black);
            for (int x = 0; x < imagesize.Width; x++)
            {
                for (int y = 0; y < imagesize.Height; y++)
                {
                    // Mat.Set takes the row first, so the cell at (y, x) gets the column value x.
                    map1.Set(y, x, (float)x);
                }
            }
            Mat map2 = new Mat(imagesize, MatType.CV_32FC1, Scalar.Black);
            // The second map is filled row by row, which differs from the column order used for
            // map1. Both produce the same contents.
            for (int y = 0; y < imagesize.Height; y++)
            {
                for (int x = 0; x < imagesize.Width; x++)
                {
                    map2.Set(y, x, (float)y);
                }
            }
            GC.KeepAlive(map1);
            GC.KeepAlive(map2);
            return new Mat[] { map1, map2 };
        }

    }
}
