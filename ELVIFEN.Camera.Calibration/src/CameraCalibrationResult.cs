/*
 * Holds one camera's intrinsic calibration and uses it with OpenCV to undistort images and points,
 * build remap tables, draw test patterns and compute a per-pixel angle-from-axis map. The values
 * live in plain fields: the CameraMatrix and Distortion setters spread an array into those fields,
 * the Distortion getter rebuilds a vector from them, and the two InputArray properties cache
 * conversions for OpenCV calls. A result is made either by the full constructor, which also
 * derives field of view and focal length, or read from JSON by FromJsonFile, FromJSON or
 * FromJSONStream. Each of those readers discards a result that fails Validation.
 */
using Newtonsoft.Json;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using ELVIFEN.OpenCVSharp;
using ELVIFEN.Tools.Data;
using Newtonsoft.Json.Linq;
using OpenCvSharp.Flann;
using log4net;
using Size = OpenCvSharp.Size;
using ELVIFEN.Tools.Math;
using System.Security.Claims;



namespace ELVIFEN.Camera.Calibration
{
    /// <summary>
    /// All coefficients are public and mutable, and the cached InputArrays and angle map are
    /// refreshed only by the setters named below, so callers that edit fields directly must keep
    /// the caches in mind.
    /// </summary>
    public class CameraCalibrationResult
    {
        #region Properties

        #region Calibration Flags

        /// <summary>
        /// The calibration flags are only stored and serialized; no method in this class reads
        /// them.
        /// </summary>
        private bool _fixAspectRatio = false;
        public bool FixAspectRatio { get => _fixAspectRatio; set => _fixAspectRatio = value; }
        
        private bool _fixFocalLength = false;
        public bool FixFocalLength { get => _fixFocalLength; set => _fixFocalLength = value; }
        
        private bool _fixPrincipalPoint = false;
        public bool FixPrincipalPoint { get => _fixPrincipalPoint; set => _fixPrincipalPoint = value; }
        
        private bool _zeroTangentDistortion = false;
        public bool ZeroTangentDistortion { get => _zeroTangentDistortion; set => _zeroTangentDistortion = value; }
        
        private bool _thinPrismDistortion = false;
        public bool ThinPrismDistortion { get => _thinPrismDistortion; set => _thinPrismDistortion = value; }
        
        private bool _rationalModel = false;
        public bool RationalModel { get => _rationalModel; set => _rationalModel = value; }
        
        private bool _scheimpflug = false;
        public bool Scheimpflug { get => _scheimpflug; set => _scheimpflug = value; }

        #endregion
        
        #region Camera Features

        private int _ImageWidth = 0;
        public int ImageWidth { get => _ImageWidth; set => _ImageWidth = value; }

        private int _ImageHeight = 0;
        public int ImageHeight { get => _ImageHeight; set => _ImageHeight = value; }

        /// <summary>
        /// Each get returns a new Size; a set overwrites ImageWidth and ImageHeight, so during JSON
        /// reading whichever of ImageSize or the width and height pair comes last decides the size.
        /// </summary>
        public Size ImageSize { get { return new Size(ImageWidth, ImageHeight); } set { _ImageWidth = value.Width; _ImageHeight = value.Height; } }

        #region Calibration Values
        
        /// <summary>
        /// px and py are changed only through the FocalLengthinmm setter; fx and fy come from
        /// CameraMatrix.
        /// </summary>
        public double px = 0;
        public double py = 0;
        public double fx = 0;
        public double fy = 0;

        /// <summary>
        /// With fx = 1000 and fy = 1000, setting 4 gives px = py = 0.004, and the getter returns
        /// 1000 * 0.004 = 4. The setter divides by fx and fy, so they must already be set; with fx
        /// = 0 the division gives infinity.
        /// </summary>
        public double FocalLengthinmm
        {
            get
            {
                return (fx * px);
            }

            set
            {
                this.px = value / fx;
                this.py = value / fy;
            }
        }

        /// <summary>
        /// cx and cy are written by the CameraMatrix setter and by PrincipalPoint, and are what
        /// Validation and the angle map use.
        /// </summary>
        private double _cx = 0;
        public double cx { get => _cx; set => _cx = value; }

        private double _cy = 0;
        public double cy { get => _cy; set => _cy = value; }

        public Point2d PrincipalPoint { get { return new Point2d(this.cx, this.cy); } set {_cx = value.X; _cy = value.Y; } }

        /// <summary>
        /// Coefficients follow OpenCV's distortion order; Distortion maps indices 0 to 13 onto
        /// them.
        /// </summary>
        public double k1 = 0;
        public double k2 = 0;
        public double p1 = 0;
        public double p2 = 0;
        public double k3 = 0;
        public double k4 = 0;
        public double k5 = 0;
        public double k6 = 0;
        public double s1 = 0;
        public double s2 = 0;
        public double s3 = 0;
        public double s4 = 0;
        public double taux = 0;
        public double tauy = 0;
        #endregion

        #region FoV
        /// <summary>
        /// Always reports 0.0 and has no setter.
        /// </summary>
        public double s
        {
            get { return 0.0; }
        }

        // Output field of view in degrees along the horizontal sensor axis.
        public double FoVx = 0;

        // Output field of view in degrees along the vertical sensor axis.
        public double FoVy = 0;

        // Focal length of the lens in mm. If the sensor size is not known, the output is 0
        public double FocalLength = 0;

        // Calculated aspect ratio 
        public double AspectRatio = 0;
        #endregion
        #endregion

        /// <summary>
        /// The setter reads indices [0,0], [1,1], [0,2] and [1,2], so the array needs at least two
        /// rows and three columns.
        /// </summary>
        private double[,] _cameraMatrix = null;
        public double[,] CameraMatrix
        {
            get => this._cameraMatrix;
            set
            {
                this._cameraMatrix = value;
                fx = _cameraMatrix[0, 0];
                fy = _cameraMatrix[1, 1];
                cx = _cameraMatrix[0, 2];
                cy = _cameraMatrix[1, 2];
                // Clearing the cache makes CameraMatrixArray rebuild from the new array on its
                // next read; otherwise OpenCV calls would keep using the previous matrix.
                _cameraMatrixArray = null;
            }
        }
        [JsonIgnore]
        private InputArray _cameraMatrixArray;
        [JsonIgnore]
        public InputArray CameraMatrixArray
        {
            get
            {
                // Built once and reused; it stays as created until the CameraMatrix setter clears
                // it, even if fx or cx are assigned directly.
                if (_cameraMatrixArray == null && this.CameraMatrix != null )
                {
                    _cameraMatrixArray = InputArray.Create(this.CameraMatrix);
                }
                return _cameraMatrixArray;
            }
        }

        private double[] _distortion;
        /// <summary>
        /// The getter ignores _distortion and rebuilds a fresh array from the fields on every call.
        /// Example: taux = tauy = 0, s1..s4 = 0, k4..k6 = 0 gives length 5; the same with k6 = 0.1
        /// gives length 8.
        /// </summary>
        public double[] Distortion
        {
            get
            {
                // The length is one of the OpenCV distortion vector sizes 5, 8, 12 or 14. A
                // shorter size is chosen only when all higher terms also sum to zero. Terms that
                // cancel, such as k4 = 1 and k5 = -1, count as zero.
                double[] distortionLut = new double[14];

                if (this.taux + this.tauy == 0)
                {
                    distortionLut = new double[12];
                }
                if (distortionLut.Length == 12 && this.s1 + this.s2 + this.s3 + this.s4 == 0)
                {
                    distortionLut = new double[8];
                }
                if (distortionLut.Length == 8 && this.k4 + this.k5 + this.k6 == 0)
                {
                    distortionLut = new double[5];
                }

                // The first five terms are always written, since 5 is the shortest length chosen.
                distortionLut[0] = this.k1;
                distortionLut[1] = this.k2;
                distortionLut[2] = this.p1;
                distortionLut[3] = this.p2;
                distortionLut[4] = this.k3;
                if (distortionLut.Length > 5)
                {
                    distortionLut[5] = this.k4;
                    distortionLut[6] = this.k5;
                    distortionLut[7] = this.k6;
                }

                if (distortionLut.Length > 8)
                {
                    distortionLut[8] = this.s1;
                    distortionLut[9] = this.s2;
                    distortionLut[10] = this.s3;
                    distortionLut[11] = this.s4;
                }
                if (distortionLut.Length > 12)
                {
                    distortionLut[12] = this.taux;
                    distortionLut[13] = this.tauy;
                }

                return distortionLut;
            }
            set
            {
                // The value needs at least four elements. k3 to k6 are reset to zero first, so a
                // shorter vector clears them, while s1..s4, taux and tauy keep their earlier
                // values when the vector does not reach them.
                this._distortion = value;
                this.k1 = this._distortion[0];
                this.k2 = this._distortion[1];
                this.p1 = this._distortion[2];
                this.p2 = this._distortion[3];
                this.k3 = 0;
                this.k4 = 0;
                this.k5 = 0;
                this.k6 = 0;
                if (this._distortion.Length > 4)
                {
                    this.k3 = this._distortion[4];
                }
                if (this._distortion.Length > 5)
                {
                    this.k4 = this._distortion[5];
                    this.k5 = this._distortion[6];
                    this.k6 = this._distortion[7];
                }
                if (this._distortion.Length > 8)
                {
                    this.s1 = this._distortion[8];
                    this.s2 = this._distortion[9];
                    this.s3 = this._distortion[10];
                    this.s4 = this._distortion[11];
                }
                if (this._distortion.Length > 12)
                {
                    this.taux = this._distortion[12];
                    this.tauy = this._distortion[13];
                }

                // Clearing the cache makes DistortionatrixArray pick up the new coefficients on
                // its next read.
                this._distortionMatrixArray = null;
            }
        }
        [JsonIgnore]
        private InputArray _distortionMatrixArray;
        [JsonIgnore]
        public InputArray DistortionatrixArray
        {
            get
            {
                // The Distortion getter always returns a new array, so the cache is filled on the
                // first read and then reused; assigning a coefficient field directly leaves the
                // cached array unchanged.
                if (_distortionMatrixArray == null && this.Distortion != null)
                {
                    _distortionMatrixArray = InputArray.Create(this.Distortion);
                }
                return _distortionMatrixArray;
            }
        }

        /// <summary>
        /// Validation rejects a result whose ReprojectionError is not greater than zero, including
        /// the default 0 when JSON omits it.
        /// </summary>
        private double _reprojectionError = 0;
        public double ReprojectionError { get => _reprojectionError; set => _reprojectionError = value; }

        private double[] _reprojectionErrors = null;
        public double[] ReprojectionErrors { get => _reprojectionErrors; set => _reprojectionErrors = value; }

        #endregion

        #region Methods

        /// <summary>
        /// Draws a red grid on a white image of the calibrated size and marks the principal point
        /// with a lime cross; no distortion is applied.
        /// </summary>
        public Mat GenerateGridImage(int linethickness = 1)
        {
            Mat img = new Mat(this.ImageSize, MatType.CV_8UC3);
            img.SetTo(Scalar.White);
            img = img.DrawGrids(Scalar.Red, linethickness);

            // w is the cross length in pixels: with cx = 640 the horizontal arm runs from x = 615
            // to x = 665.
            float w = 50;
            img.Line(new Point((float)this.cx - (w / 2), (float)this.cy), new Point((float)this.cx + (w / 2), (float)this.cy), Scalar.Lime, linethickness);
            img.Line(new Point((float)this.cx, (float)this.cy - (w / 2)), new Point((float)this.cx, (float)this.cy + (w / 2)), Scalar.Lime, linethickness);

            return img;
        }
        
        /// <summary>
        /// Draws a red grid and circles, warps them through Undistort, then draws the same pattern
        /// in blue on top, so the red lines show how undistortion moves a straight pattern relative
        /// to the blue one.
        /// </summary>
        public Mat GenerateDistortionGridImage(int linethickness = 1)
        {
            Mat img = new Mat(this.ImageSize, MatType.CV_8UC3);
            img.SetTo(Scalar.White);
            img = img.DrawGrids(Scalar.Red, linethickness);
            img = img.DrawCircles(Scalar.Red, linethickness);
            // The image is created with ImageSize, so the size checks in Undistort pass and it
            // does not return null here.
            img = this.Undistort(img);

            img = img.DrawGrids(Scalar.Blue, linethickness);
            img = img.DrawCircles(Scalar.Blue, linethickness);

            float w = 50;
            img.Line(new Point((float)this.cx - (w / 2), (float)this.cy), new Point((float)this.cx + (w / 2), (float)this.cy), Scalar.Lime, linethickness);
            img.Line(new Point((float)this.cx, (float)this.cy - (w / 2)), new Point((float)this.cx, (float)this.cy + (w / 2)), Scalar.Lime, linethickness);

            return img;
        }

        /// <summary>
        /// Returns null and logs when the image size differs from the calibrated size in either
        /// dimension; otherwise passes CameraMatrix and the rebuilt Distortion vector to the Mat
        /// extension.
        /// </summary>
        public Mat Undistort(Mat image)
        {
            if (this.ImageSize.Width != image.Width)
            {
                Log.Error($"Undistort: width {this.ImageSize.Width} is not the calibrated width {image.Width}");
                return null;
            }
            if (this.ImageSize.Height != image.Height)
            {
                Log.Error($"Undistort: height {this.ImageSize.Height} is not the calibrated height {image.Height}");
                return null;
            }

            return image.Undistort(this.CameraMatrix, this.Distortion);
        }

        /// <summary>
        /// Returns the two single-channel float maps from InitUndistortRectifyMap, for use with a
        /// remap call that produces an image of newimagesize.
        /// </summary>
        public Mat[] GetUndistortMap(OpenCvSharp.Size newimagesize)
        {
            Mat map1 = new Mat(this.ImageSize, MatType.CV_32FC1);
            Mat map2 = new Mat(this.ImageSize, MatType.CV_32FC1);
            try
            {
                OpenCvSharp.Rect r;
                // An alpha of 1.0 asks OpenCV for a new camera matrix that keeps every source
                // pixel in the output, at the cost of black borders.
                OpenCvSharp.Mat cameraMatrix = OpenCvSharp.Cv2.GetOptimalNewCameraMatrix(this.CameraMatrixArray, this.DistortionatrixArray, this.ImageSize, 1.0, newimagesize, out r);
                OpenCvSharp.Cv2.InitUndistortRectifyMap(this.CameraMatrixArray, this.DistortionatrixArray, new Mat(), cameraMatrix, newimagesize, MatType.CV_32FC1, map1, map2);
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the maps are returned as allocated, with the
                // image size but without filled contents.
                Log.Error(ex.Message, ex);
            }

            return new Mat[] { map1, map2 };
        }

        /// <summary>
        /// Same maps as GetUndistortMap, computed as 32-bit floats and then converted to 64-bit
        /// doubles.
        /// </summary>
        public Mat<double>[] GetUndistortMapDouble(OpenCvSharp.Size newimagesize)
        {
            Mat<double> map1 = new Mat<double>(this.ImageSize);
            Mat<double> map2 = new Mat<double>(this.ImageSize);
            try
            {
                OpenCvSharp.Rect r;
                OpenCvSharp.Mat cameraMatrix = OpenCvSharp.Cv2.GetOptimalNewCameraMatrix(this.CameraMatrixArray, this.DistortionatrixArray, this.ImageSize, 1.0, newimagesize, out r);
                Mat floatMap1 = new Mat();
                Mat floatMap2 = new Mat();
                OpenCvSharp.Cv2.InitUndistortRectifyMap(this.CameraMatrixArray, this.DistortionatrixArray, new Mat(), cameraMatrix, newimagesize, MatType.CV_32FC1, floatMap1, floatMap2);
                floatMap1.ConvertTo(map1, MatType.CV_64FC1);
                floatMap2.ConvertTo(map2, MatType.CV_64FC1);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }

            return new Mat<double>[] { map1, map2 };
        }

        /// <summary>
        /// Same as GetUndistortMap, but the map type comes from map1, which the typed
        /// Mat&lt;float&gt; fixes as a float matrix.
        /// </summary>
        public Mat<float>[] GetUndistortMapFloat(OpenCvSharp.Size newimagesize)
        {
            Mat<float> map1 = new Mat<float>(this.ImageSize);
            Mat<float> map2 = new Mat<float>(this.ImageSize);
            try
            {
                OpenCvSharp.Rect r;
                OpenCvSharp.Mat cameraMatrix = OpenCvSharp.Cv2.GetOptimalNewCameraMatrix(this.CameraMatrixArray, this.DistortionatrixArray, this.ImageSize, 1.0, newimagesize, out r);
                OpenCvSharp.Cv2.InitUndistortRectifyMap(this.CameraMatrixArray, this.DistortionatrixArray, new Mat(), cameraMatrix, newimagesize, map1.Type(), map1, map2);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }

            return new Mat<float>[] { map1, map2 };
        }
        
        /// <summary>
        /// Undistorts a single pixel coordinate through the Point2f extension with this camera
        /// matrix and distortion vector.
        /// </summary>
        public Point2f Undistort(Point2f distorted)
        {
            return distorted.Undistort(this.CameraMatrix, this.Distortion);
        }

        /// <summary>
        /// Keeps the input order and count; Count() and ElementAt on a List use its indexer, so
        /// each step costs constant time.
        /// </summary>
        public List<Point2f> Undistort(List<Point2f> distorted)
        {
            List<Point2f> undistorteds = new List<Point2f>();
            for (int i = 0; i < distorted.Count(); i++)
            {
                Point2f undistorted = distorted.ElementAt(i).Undistort(this.CameraMatrix, this.Distortion);
                undistorteds.Add(undistorted);
            }

            return undistorteds;
        }

        /// <summary>
        /// The output has the same dimensions; a null cell stays null at the same index, and only
        /// cells with a value are undistorted.
        /// </summary>
        public Point2f?[,] Undistort(Point2f?[,] distorted)
        {
            Point2f?[,] undistortedpoints = new Point2f?[distorted.GetLength(0), distorted.GetLength(1)];


            for (int i = 0; i < distorted.GetLength(0); i++)
            {
                for (int j = 0; j < distorted.GetLength(1); j++)
                {
                    if (distorted[i, j].HasValue)
                    {
                        undistortedpoints[i, j] = distorted[i, j].Value.Undistort(this.CameraMatrix, this.Distortion);
                    }
                    else
                    {
                        undistortedpoints[i, j] = null;
                    }
                }
            }

            return undistortedpoints;
        }

        /// <summary>
        /// Builds two tab-separated rows, a header and the values, for 12 columns; s1..s4, taux and
        /// tauy are left out, and no line break follows the value row.
        /// </summary>
        public string ToExcel()
        {
            string value = "";

            try
            {
                value += "cx\t";
                value += "cy\t";
                value += "fx\t";
                value += "fy\t";
                value += "p1\t";
                value += "p2\t";
                value += "k1\t";
                value += "k2\t";
                value += "k3\t";
                value += "k4\t";
                value += "k5\t";
                value += "k6\t";
                value += "\r\n";
                // string.Format uses the current culture, so the decimal separator can be a comma
                // on some systems.
                value += string.Format("{0}\t", this.cx);
                value += string.Format("{0}\t", this.cy);
                value += string.Format("{0}\t", this.fx);
                value += string.Format("{0}\t", this.fy);
                value += string.Format("{0}\t", this.p1);
                value += string.Format("{0}\t", this.p2);
                value += string.Format("{0}\t", this.k1);
                value += string.Format("{0}\t", this.k2);
                value += string.Format("{0}\t", this.k3);
                value += string.Format("{0}\t", this.k4);
                value += string.Format("{0}\t", this.k5);
                value += string.Format("{0}\t", this.k6);

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                value = "";
            }

            return value;
        }

        #region JSON
        #region ToJSON

        /// <summary>
        /// Newtonsoft.Json writes every public field and property without JsonIgnore, so
        /// coefficients appear both as fields and inside CameraMatrix and Distortion. Returns an
        /// empty string and logs when serialization throws.
        /// </summary>
        public string ToJSON()
        {
            string jsonResult = "";
            try
            {
                jsonResult = JsonConvert.SerializeObject(this, Formatting.Indented);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                jsonResult = "";
            }

            return jsonResult;
        }
        #endregion

        #region FromJSON
        [JsonIgnore]
        private OpenCvSharp.Mat _undistortedAngleMap;
        /// <summary>
        /// Built on first read from ImageSize, cx, cy and FocalLength and then reused; later
        /// changes to those values do not rebuild it unless the setter assigns a new map or null.
        /// </summary>
        [JsonIgnore]
        public OpenCvSharp.Mat UndistortedAngleMap
        {
            get 
            {
                if(this._undistortedAngleMap == null)
                {
                    this._undistortedAngleMap = this.BuildAngleMap(this.ImageSize, this.cx, this.cy, this.FoVx, this.FoVy, this.FocalLength, true);   
                }
               
                return this._undistortedAngleMap;
            }
            set => this._undistortedAngleMap = value;
        }
        
        /// <summary>
        /// For each pixel it stores the angle in degrees between the ray through that pixel and the
        /// optical axis. fovX, fovY and undistorted do not enter the computation.
        /// </summary>
        private Mat BuildAngleMap(OpenCvSharp.Size imagesize, double cx, double cy, double fovX, double fovY, double focallength, bool undistorted = true)
        {
            Mat angleMap = new Mat(imagesize, MatType.CV_64FC1, Scalar.Black);

            // The array is indexed [column, row], the reverse of the Mat's row-major layout, and
            // is passed through Transpose before the Mat is built.
            double[,] anglearray = new double[imagesize.Width, imagesize.Height];

            try
            {
                

                for (int u = 0; u < imagesize.Width; u++)
                {
                    for (int v = 0; v < imagesize.Height; v++)
                    {
                        double teta_x = u - cx;
                        double teta_y = v - cy;

                        double teta = System.Math.Sqrt(teta_x * teta_x + teta_y * teta_y);

                        // Example: with cx = 640, cy = 480 and focal length 1000, pixel (1640,
                        // 480) has radius 1000 and atan2(1000, 1000) gives 45 degrees; the center
                        // pixel gives 0. With focal length 0 every pixel but the center reads 90
                        // degrees.
                        double alpha = System.Math.Atan2(teta, focallength);

                        double angle_deg = alpha * (180.0 / System.Math.PI);

                        anglearray[u, v] = angle_deg;

                    }
                }

                angleMap = Mat.FromArray(anglearray.Transpose());

               
                GC.Collect();
            }
            catch (Exception ex)
            {
                // On failure the black map allocated at the start is returned.
                Log.Error(ex.Message, ex);
            }

            return angleMap;
        }

        /// <summary>
        /// Returns null when the file is missing, when reading or parsing throws, or when the
        /// result fails Validation; the angle map is left to be built on first use.
        /// </summary>
        public static CameraCalibrationResult FromJsonFile(string filename)
        {
            CameraCalibrationResult result = null;
            try
            {
                // A missing file returns null without writing to the log.
                if (File.Exists(filename) == false)
                {
                    result = null;
                }
                else
                {
                    using (StreamReader sr = new StreamReader(filename))
                    {
                        using (JsonReader reader = new JsonTextReader(sr))
                        {
                            JsonSerializer serializer = new JsonSerializer();
                            result = serializer.Deserialize<CameraCalibrationResult>(reader);

                            if (Validation(result) == false)
                            {
                                result = null;
                            }
                        }

                    }


                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            GC.Collect();
            return result;
        }
        /// <summary>
        /// Unlike the file and stream readers, this one builds UndistortedAngleMap right away and
        /// logs how long that took. It returns null on any exception or failed validation.
        /// </summary>
        public static CameraCalibrationResult FromJSON(string jsonstring)
        {
            CameraCalibrationResult result = null;
            try
            {
                result = JsonConvert.DeserializeObject<CameraCalibrationResult>(jsonstring);
                if (Validation(result) == false)
                {
                    return null;
                }
                else
                {
                    // compute undistorted angle map
                    Stopwatch st = Stopwatch.StartNew();
                    Mat map = result.UndistortedAngleMap;
                    st.Stop();

                    Log.Info("Anglemap computed in " + st.ElapsedMilliseconds.ToString("f1") + "ms");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                result = null;
            }
            GC.Collect();

            return result;
        }

        /// <summary>
        /// StreamReader disposes the stream it wraps, so the caller's stream is closed when this
        /// method returns.
        /// </summary>
        public static CameraCalibrationResult FromJSONStream(Stream filestream)
        {
            CameraCalibrationResult result = null;
            try
            {
                using (StreamReader sr = new StreamReader(filestream))
                {
                    using (JsonReader reader = new JsonTextReader(sr))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        result = serializer.Deserialize<CameraCalibrationResult>(reader);

                        if (Validation(result) == false)
                        {
                            result = null;
                        }
                    }
                }


            }

            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            GC.Collect();

            return result;
        }

        /// <summary>
        /// A result is accepted only when the image area and ReprojectionError are greater than
        /// zero and cx and cy are both positive. A null calibration throws inside the try and is
        /// reported as invalid.
        /// </summary>
        public static bool Validation(CameraCalibrationResult calibration)
        {
            bool isvalid = false;
            try
            {
                if (
                    calibration.ImageSize.Area() > 0
                    && calibration.cx > 0
                    && calibration.cy > 0
                    && calibration.ReprojectionError > 0)
                {
                    isvalid = true;
                }
            }
            catch (Exception ex)
            {
                isvalid = false;
                Log.Error(ex.Message, ex);
            }
            return isvalid;
        }
        #endregion
        #endregion

        #endregion

        /// <summary>
        /// Newtonsoft.Json uses this parameterless constructor, then fills fields and properties
        /// through their setters.
        /// </summary>
        public CameraCalibrationResult() { }

        /// <summary>
        /// The order matters: ImageSize and CameraMatrix must be set before
        /// GetCalibrationMatrixValues reads them.
        /// </summary>
        public CameraCalibrationResult(double[,] cameramatrix, double[] distortion, Size imagesize, double focallengthinmm, double reprojectionerror)
        {
            this.ImageSize = imagesize;
            this.CameraMatrix = cameramatrix;
            this.Distortion = distortion;
            this.ReprojectionError = reprojectionerror;

            GetCalibrationMatrixValues();

            // Set last because the FocalLengthinmm setter divides by fx and fy, which CameraMatrix
            // has just filled.
            this.FocalLengthinmm = focallengthinmm;

        }

        /// <summary>
        /// Passes an aperture of 0 by 0, so OpenCV has no physical sensor size to work with; the
        /// outputs fill FoVx, FoVy, FocalLength and AspectRatio.
        /// </summary>
        private void GetCalibrationMatrixValues()
        {
            double fovx = 0.0;
            double fovy = 0.0;
            double focallength = 0.0;
            OpenCvSharp.Point2d principalPoint;
            double aspectratio = 1.0;

            Cv2.CalibrationMatrixValues(this.CameraMatrix, this.ImageSize, 0, 0, out fovx, out fovy, out focallength, out principalPoint, out aspectratio);

            this.FoVx = fovx;
            this.FoVy = fovy;
            this.FocalLength = focallength;
            this.AspectRatio = aspectratio;
            // Sets cx and cy from the camera matrix, because the principal point returned by
            // OpenCV is scaled by the aspect ratio when no aperture size is given.
            this.PrincipalPoint = new Point2d(this.CameraMatrix[0, 2], this.CameraMatrix[1, 2]);
        }

        /// <summary>
        /// One logger is shared by all instances and static readers, named after this class through
        /// reflection.
        /// </summary>
        private static readonly ILog Log =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
