using log4net;
using ELVIFEN.GeneralPhotometry.Spatial;
using ELVIFEN.GeneralPhotometry.Spatial.IO;
using ELVIFEN.GeneralPhotometry.Spatial.IO.Formats;
using ELVIFEN.GeneralPhotometry.Spatial.Metadata;
using ELVIFEN.Tools.Data;
using ELVIFEN.Tools.Math;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using static VELNENEX.Core.Types.Blob;
using System;
using System.IO;
using Tools.General.IO;
using Tools.Lighting.Stitching;

namespace TORDAVAN.UserClient.VirtualGoniometer
{
    /// <summary>
    /// Simulates the behaviour of the camera.<br></br>
    /// Holds an instance of LIDImageFile which can be loaded via its property.
    /// </summary>
    public class TTCameraSimulator : ICameraDevice, IObject
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// TTCameraSim CLSID for gui
        /// </summary>
        public const string _ClassIDString = "e933d252-7f99-4ac3-9421-fe19eee96460";

        /// <summary>
        /// TTCameraSim CLSID for COM surrogate
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public TTCameraSimulator()
        {
            this.Name = "LMK Simulator";
        }

        private double[] _angularSize = new double[] { -10, 10, 0.1, -10, 10, 0.1 };

        public float ModulationFrequency { get; set; }

        public float OffsetCH { get; set; }

        public float MarginLeft { get; set; }
        public float MarginRight { get; set; }
        public float MarginTop { get; set; }
        public float MarginBottom { get; set; }
        public float ScreenDistance { get; set; }
        public float TestDistance { get; set; }
        public float StrayLightFactor { get; set; }

        public float MaskedAreaLeft { get; set; }

        public float MaskedAreaRight { get; set; }
        public ObjectID Class { get; set; }
        public ObjectID Parent { get; set; }
        public ObjectID Group { get; set; }
        public ObjectID ACL { get; set; }
        public string Name { get; set; }

        private LuminanceImage _currentLuminanceImage;
        /// <summary>
        /// The current luminance image with which the virtual goniometer rotates around. As soon as luminanceimagefile is set this parameter is set as well
        /// </summary>
        public LuminanceImage CurrentLuminanceImage
        {
            get { return _currentLuminanceImage; }
            set { _currentLuminanceImage = value; }
        }

        private ILuminanceImageFile _luminanceImageFile;
        /// <summary>
        /// The current luminance image file with which the virtual goniometer rotates around. Changes the CurrentLuminanceImage property accordingly.
        /// </summary>
        public ILuminanceImageFile LIDImageFile
        {
            get { return _luminanceImageFile; }
            set
            {
                _luminanceImageFile = value;
                // Setting null leaves CurrentLuminanceImage and the angular size as they were.
                if (_luminanceImageFile != null)
                {
                    this.CurrentLuminanceImage = _luminanceImageFile.LuminanceImage;
                    // Only PF files update the angular size. Any other file type changes the image
                    // but keeps the previous angular size.
                    if (_luminanceImageFile is PF) AngularSize = AngularSizeFromPF((PF)_luminanceImageFile);
                }
            }
        }

        /// <summary>
        /// Calculation of Angularsize from pfFile max and min values and iX iY values
        /// </summary>
        /// <param name="pfFile"></param>
        /// <returns></returns>
        public static double[] AngularSizeFromPF(PF pfFile)
        {
            // All values are rounded to 4 digits, so fractional steps do not leave float noise in
            // the range ends. For example, dX0 -10, dX1 10, iX1 200 and 201 columns give step 0.1
            // and end -10 + 200 * 0.1 = 10.
            int digits = 4;

            double[] angularSize = new double[6];
            //Xmin and Max
            double xmin = pfFile.dX0;
            double xmax = pfFile.dX1;
            // Subtract
            double range = System.Math.Round(xmax - xmin, digits);
            double iX = pfFile.iX1;
            // Calculate stepsize based on range and iX
            var stepsize = System.Math.Round(range / iX, digits);
            // Ymin and Max
            double ymin = pfFile.dY0;
            double ymax = pfFile.dY2;
            // Subtract
            double yrange = System.Math.Round(ymax - ymin, digits);
            double iY = pfFile.iY2;
            // Calculate stepsize based on range and iY
            var ystepsize = System.Math.Round(yrange / iY, digits);
            int colmax = pfFile.Columns - 1;
            int linemax = pfFile.Lines - 1;
            double ranfromx = xmin;
            //Calculate max range
            double ranerx = System.Math.Round(xmin + (double)colmax * stepsize, digits);
            double ranfromy = ymin;
            //Calculate max range
            double ranery = System.Math.Round(ymin + (double)linemax * ystepsize, digits);

            angularSize[0] = ranfromx;
            angularSize[1] = ranerx;
            angularSize[2] = stepsize;
            // A decreasing Y axis gives a negative step. For example, dY0 10, dY2 -10, iY2 200 and
            // 201 lines give step -0.1 and end -10. The bounds are swapped so [3] <= [4], and [5]
            // stores the step as a positive value.
            if (ranfromy > ranery)
            {
                angularSize[3] = ranery;
                angularSize[4] = ranfromy;
            }
            else
            {
                angularSize[3] = ranfromy;
                angularSize[4] = ranery;
            }
            angularSize[5] = System.Math.Abs(ystepsize);

            return angularSize;
        }

        /// <summary>
        /// Get the info from the luminance image
        ///  * Starting Azimuth, End Azimuth, Azimuth Step Size,
        ///     * Starting Polar, End Polar, Polar Step Size</summary>
        public double[] GetAngularSize()
        {
            // Returns the subrange-adjusted values whenever SubRange is set.
            return AngularSize;
        }

        // Check if camera is connected
        public bool CameraConnect()
        {
            // There is no device to open, so the simulator always reports a connection.
            return true;
        }

        // Check is camera is connected (Read only)
        public bool IsConnected
        {
            get { return true; }
        }

        private CaptureInfo _captureInfo;
        /// <summary>
        /// Captureinfo to CaptureInfo of physical camera.
        /// </summary>
        public CaptureInfo CaptureInfo
        {
            get { return _captureInfo; }
            set { _captureInfo = value; }
        }

        /// <summary>
        /// Returns a virtual CameraInfo based on the angular size of the currently loaded lid file
        /// </summary>
        public CameraInfo CameraInfo
        {
            // A new instance is built on each read, so it reflects the SubRange at that moment.
            get { return new CameraInfo(AngularSize); }
        }

        /// <summary>
        /// Om de duur van het opnemen van een image te simuleren gebruik deze. 
        /// </summary>
        private bool _simulateCaptureDuration = false;

        public bool SimulateCaptureDuration
        {
            get { return _simulateCaptureDuration; }
            set { _simulateCaptureDuration = value; }
        }

        /// <summary>
        /// From X and To X and stepsize as a double array
        /// </summary>
        public double[] XRangeFromToStep { get; private set; }

        /// <summary>
        /// From Y and To Y and stepsize as a double array
        /// </summary>
        public double[] YRangeFromToStep { get; private set; }

        /// <summary>
        /// Get and set te angular size array of the fake LID image (formatted [xMin,xMax,xStep,yMin,yMax,yStep])
        /// </summary>
        private double[] AngularSize
        {
            get
            {
                // Without a subrange the stored array itself is returned, not a copy, so a caller
                // that changes it changes this state.
                if (this.SubRange == null) return this._angularSize;

                var angularSize = new double[6];
                try
                {
                    var backupxstartEndStep = this.XRangeFromToStep;
                    var backupystartEndStep = this.YRangeFromToStep;
                    // Replace AngularSize with the new angular size based on the lid image file and subrange selection
                    angularSize[0] = System.Math.Round(backupxstartEndStep[0] + (SubRange[0] * backupxstartEndStep[2]), 6);
                    var xwidth = (SubRange[1] - SubRange[0]);
                    angularSize[1] = System.Math.Round(angularSize[0] + xwidth * backupxstartEndStep[2], 6);
                    // The step sizes come from the stored array, not from the range copies.
                    angularSize[2] = _angularSize[2];
                    angularSize[3] = System.Math.Round(backupystartEndStep[0] + (SubRange[2] * backupystartEndStep[2]), 6);
                    var heighth = (SubRange[3] - SubRange[2]);
                    angularSize[4] = System.Math.Round(angularSize[3] + heighth * backupystartEndStep[2], 6);
                    angularSize[5] = _angularSize[5];
                }
                catch (Exception e)
                {
                    // When the ranges were never set through the setter they are null, and the
                    // array is returned with zeros from the failing index on.
                    Log.Error(e.Message, e);
                }

                return angularSize;
            }

            set
            {
                _angularSize = value;
                // A null value clears the field but leaves the previous X/Y ranges in place.
                if (_angularSize != null)
                {
                    // Only a 6-element array is accepted. Any other length halts an attached
                    // debugger and clears the field. X/YRangeFromToStep then keep their previous
                    // values.
                    if (_angularSize.Length != 6)
                    {
                        System.Diagnostics.Debugger.Break();
                        _angularSize = null;
                        return;
                    }
                    // These copies hold the full-image range. The getter needs them as the base
                    // once SubRange is set.
                    this.XRangeFromToStep = new double[] { _angularSize[0], _angularSize[1], _angularSize[2] };
                    this.YRangeFromToStep = new double[] { _angularSize[3], _angularSize[4], _angularSize[5] };
                }
            }
        }

        /// <summary>
        /// Selected subrange of the image in pixels (formatted [xStart,xEnd,yStart,yEnd])
        /// </summary>
        public int[] SubRange { get; set; }

        public int PixelCountX
        {
            get
            {
                // Counts come from the loaded file, not from CurrentLuminanceImage. They are 0
                // when only CurrentLuminanceImage was set directly, and these counts feed
                // FlipSubRange.
                if (LIDImageFile == null) return 0;
                return LIDImageFile.LuminanceImage.Width;
            }
        }

        public int PixelCountY
        {
            get
            {
                if (LIDImageFile == null) return 0;
                return LIDImageFile.LuminanceImage.Height;
            }
        }


        /// <summary>
        /// No actual capture, currentluminance image returned in array format
        /// </summary>
        /// <param name="maxintegrationtime"></param>
        /// <param name="timeRatio"></param>
        /// <param name="averagecount"></param>
        /// <param name="smearimagecount"></param>
        /// <param name="modulationfrequency"></param>
        /// <returns></returns>
        public LuminanceImage CaptureHDRLuminanceImage(float maxintegrationtime = 5, float timeRatio = 3, int averagecount = 1, int smearimagecount = 0, float modulationfrequency = 0)
        {
            if (CurrentLuminanceImage == null)
            {
                Log.Warn("No luminance image set in Property \"CurrentLuminanceImage\"");
                return null;
            }
            if (this.SimulateCaptureDuration)
            {
                // GEEN ECHTE TIJD NEEMP
            }
            return CurrentLuminanceImage;
        }

        /// <summary>
        /// No actual capture, currentluminance image returned in array format
        /// </summary>
        /// <param name="integrationtime"></param>
        /// <param name="averagecount"></param>
        /// <param name="smearimagecount"></param>
        /// <param name="modulationfrequency"></param>
        /// <returns></returns>
        public LuminanceImage CaptureLuminanceImage(float integrationtime = 0.1f, int averagecount = 1, int smearimagecount = 0, float modulationfrequency = 0)
        {
            if (CurrentLuminanceImage == null)
            {
                Log.Warn("No luminance image set in Property \"CurrentLuminanceImage\"");
                return null;
            }

            return CurrentLuminanceImage;
        }

        /// <summary>
        /// Get the gridvalues of the image and for mirror.
        /// </summary>
        /// <param name="maxintegrationtime"></param>
        /// <param name="timeRatio"></param>
        /// <param name="averages"></param>
        /// <returns>returns a griddata object.</returns>
        public GridData _GetGrid(float maxintegrationtime, float timeRatio, int averages)
        {
            if (CurrentLuminanceImage == null)
            {
                Log.Warn("No luminance image set in Property \"CurrentLuminanceImage\"");
                return null;
            }

            // The image (bottom line first, as _GetLIDCameraImage gives it) on the angles of
            // AngularSize: H from [0] in steps of [2], V from [3] in steps of [5].
            float[,] image = _GetLIDCameraImage(maxintegrationtime, timeRatio, averages);
            double[] size = AngularSize;
            int columns = image.GetLength(0), lines = image.GetLength(1);
            var xPositions = new float[columns];
            var yPositions = new float[lines];
            for (int c = 0; c < columns; c++)
                xPositions[c] = (float)System.Math.Round(size[0] + c * size[2], 6);
            for (int l = 0; l < lines; l++)
                yPositions[l] = (float)System.Math.Round(size[3] + l * size[5], 6);
            var grid = new GridData(xPositions, yPositions, ScreenDistance, TORDAVAN.General.Result.ResultUnit.CdProQm);
            for (int l = 0; l < lines; l++)
                for (int c = 0; c < columns; c++)
                    grid[l, c] = image[c, l];
            grid.UpdateMinMax();
            return grid;
        }

        /// <summary>
        /// No actual capture from the camera.
        /// </summary>
        /// <returns>Returns an empty Blob</returns>
        public BlobData _GetImage()
        {
            return BlobData.Empty;
        }

        /// <summary>
        /// Some old functionality to extract image data
        /// </summary>
        /// <param name="maxintegrationtime"></param>
        /// <param name="timeRatio"></param>
        /// <param name="averages"></param>
        /// <param name="flipx"></param>
        /// <param name="flipy"></param>
        /// <param name="transpose"></param>
        /// <returns></returns>
        public float[,] _GetLIDCameraImage(float maxintegrationtime, float timeRatio, int averages, bool flipx = false, bool flipy = false, bool transpose = false)
        {
            if (CurrentLuminanceImage == null)
            {
                Log.Warn("No luminance image set in Property \"CurrentLuminanceImage\"");
                return null;
            }
            double[,,] values = CurrentLuminanceImage.Values;
            // float method, need to reversed since lidfile object and camera object have som differences ?? Not sure yet
            double[,] valuesd = Arrays.GetDimensionZ(values, 0);
            // check for current subrange settings
            float[,] returnValues = null;
            if (this.SubRange != null)
            {
                // SubRange is given in the flipped-Y orientation. It is mirrored into the stored
                // orientation before cutting, so the cut happens on the unflipped data.
                var subRangeFlipped = FlipSubRange(this.SubRange, false, true, this.PixelCountX, this.PixelCountY);
                var valuedSub = Arrays.GetSubArray(valuesd, subRangeFlipped[0], subRangeFlipped[1], subRangeFlipped[2], subRangeFlipped[3]);
                returnValues = Arrays.ToFloatDouble2D(valuedSub);
            }
            else
            {

                returnValues = Arrays.ToFloatDouble2D(valuesd);
            }
            // Flipping comes before transposing, so flipx and flipy act on the axes as they are
            // before the transpose.
            if (flipx || flipy)
            {
                returnValues = ELVIFEN.Tools.Data.Arrays.Flip(returnValues, flipx, flipy);
            }
            if (transpose)
            {
                returnValues = ELVIFEN.Tools.Data.Arrays.Transpose(returnValues);
            }
            return returnValues;
        }

        /// <summary>
        /// Retrieve the current image data. The flip variable needs to be true to flip the Image properly.
        /// If no LidImageFile is loaded or if the LidImageFile is empty it returns null.
        /// </summary>
        /// <param name="maxintegrationtime"></param>
        /// <param name="timeRatio"></param>
        /// <param name="averages"></param>
        /// <returns></returns>
        public float[,] _GetLIDCameraImage(float maxintegrationtime, float timeRatio, int averages)
        {
            if (CurrentLuminanceImage == null)
            {
                Log.Warn("No luminance image set in Property \"CurrentLuminanceImage\"");
                return null;
            }
            double[,,] values = CurrentLuminanceImage.Values;
            // float method, need to reversed since lidfile object and camera object have som differences ?? Not sure yet
            double[,] valuesd = Arrays.GetDimensionZ(values, 0);
            // check for current subrange settings
            float[,] returnValues = null;
            if (this.SubRange != null)
            {
                // The subrange is mirrored in Y to match the stored data. The whole result is then
                // flipped in Y below, so the output is back in the orientation SubRange is given
                // in.
                var subRangeFlipped = FlipSubRange(this.SubRange, false, true, this.PixelCountX, this.PixelCountY);
                var valuedSub = Arrays.GetRange(valuesd, subRangeFlipped[0], subRangeFlipped[1], subRangeFlipped[2], subRangeFlipped[3]);
                returnValues = Arrays.ToFloatDouble2D(valuedSub);
            }
            else
            {

                returnValues = Arrays.ToFloatDouble2D(valuesd);
            }
            //Always need to flip y for lmk viewer
            returnValues = ELVIFEN.Tools.Data.Arrays.Flip(returnValues, false, true);
            return returnValues;

        }

        /// <summary>
        /// Flipping the subrange values (front-end -> backend)
        /// </summary>
        /// <param name="subRange"></param>
        /// <param name="flipX"></param>
        /// <param name="flipY"></param>
        /// <param name="originalwidth"></param>
        /// <param name="originalheight"></param>
        /// <returns></returns>
        public static int[] FlipSubRange(int[] subRange, bool flipX, bool flipY, int originalwidth, int originalheight)
        {
            // At least 4 elements are required. Any entries past index 3 are left at zero in the
            // result.
            var newSubRange = new int[subRange.Length];
            var prevsub1 = subRange[0];
            var prevsub2 = subRange[1];
            var prevsub3 = subRange[2];
            var prevsub4 = subRange[3];
            if (flipX == false)
            {
                newSubRange[0] = subRange[0];
                newSubRange[1] = subRange[1];
            }
            else
            {
                // Mirrors an inclusive index pair within 0..size-1. For example, a height of 201
                // and yStart 20, yEnd 60 give 200 - 60 = 140 and 200 - 20 = 180. Start and end
                // trade places so start stays <= end.
                var xstart = subRange[0];
                var width = originalwidth - 1;
                var selectedwidth = subRange[1];
                var xend = width - selectedwidth;
                newSubRange[0] = xend;
                newSubRange[1] = (width - xstart);
            }
            if (flipY == false)
            {
                newSubRange[2] = subRange[2];
                newSubRange[3] = subRange[3];
            }
            else
            {
                var ystart = subRange[2];
                var height = originalheight - 1;
                var selectedheight = subRange[3];
                var yend = height - selectedheight;
                newSubRange[2] = yend;
                newSubRange[3] = (height - ystart);
            }
            return newSubRange;
        }

        /// <summary>
        /// Saves the current loaded image to a given file path. Only PF files are supported.
        /// If there is no image loaded or the file extension is not supported, it returns false.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public bool _SaveImage(string filename)
        {
            if (CurrentLuminanceImage == null)
            {
                Log.Warn("No luminance image set in Property \"CurrentLuminanceImage\"");
                return false;
            }
            // The comparison ignores case, so ".PF" is accepted. A name without an extension gives
            // an empty extension and is rejected.
            string extension = Path.GetExtension(filename).ToLower();

            ILuminanceImageFile luminanceImageFile;

            if (extension == ".pf")
            {
                luminanceImageFile = new PF(CurrentLuminanceImage, CaptureInfo, false);
            }
            else
            {
                Log.Warn($"File extension {extension} is not supported");
                return false;
            }
            // Runs only after the extension check, so rejected names never touch the file system.
            // A missing directory throws instead of returning false.
            Tools.General.IO.PathHelper.CheckDirectoryExists(filename, throwException: true);
            bool writeresult = false;
            // The file is created or overwritten before WriteFile runs. Disposing the writer
            // closes the stream that WriteFile received.
            using (StreamWriter sw = new StreamWriter(filename))
            {
                writeresult = luminanceImageFile.WriteFile(filename, sw.BaseStream);
            }
            return writeresult;
        }

        /// <summary>
        /// Li in kd/m2
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="maxintegrationtime"></param>
        /// <param name="timeRatio"></param>
        /// <returns></returns>
        public bool _SaveLuminance(string filename, float maxintegrationtime = 4, float timeRatio = 3)
        {
            return false;
        }

        /// <summary>
        /// Save the image obtained by the last Capture functions to file. This can be either a color or a grayscale image, 
        /// depending on which capture function was called.
        /// </summary>
        /// <param name="filename">The full filepath and name to save to</param>
        /// <returns></returns>
        public bool SaveCapturedLuminanceOrColorImage(string filename)
        {
            bool success = false;
            try
            {
                success = true;
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }
            return success;
        }

    }
}
