using log4net;
using ELVIFEN.Camera.Calibration;
using ELVIFEN.OpenCVSharp;
using ELVIFEN.Tools.Data;
using Newtonsoft.Json;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ELVIFEN.L2I.Calibrations
{
    /// <summary>
    /// Result of a wall geometry calibration: the target, camera and wall image sizes, homographies
    /// between camera image and wall, and fit errors, stored as JSON.
    /// </summary>
    public class WallGeometryCalibrationResult
    {
        private IWallCalibrationTarget wallCalibrationTarget;
        /// <summary>
        /// Order = -1 writes the target first, and TypeNameHandling.Objects stores its concrete
        /// type so it can be restored through the interface.
        /// </summary>
        [JsonProperty(TypeNameHandling = TypeNameHandling.Objects, Order = -1)]
        public IWallCalibrationTarget WallCalibrationTarget
        {
            get
            {
                return wallCalibrationTarget;
            }
            set
            {
                wallCalibrationTarget = value;
            }
        }
        public double MeanAbsolutePixelDeviation { get => _meanAbsolutePixelDeviation; set => _meanAbsolutePixelDeviation = value; }
        public double MaxAbsolutePixelDeviation { get => _maxAbsolutePixelDeviation; set => _maxAbsolutePixelDeviation = value; }

        public double WallDistance
        {
            get
            {
                if (WallCalibrationTarget != null)
                { return wallCalibrationTarget.Distance; }
                else
                {
                    // Without a target the distance is taken as 1.0.
                    return 1.0;
                }
            }
        }

        public double WallPixelsPerMeter { get => _wallPixelsPerM; set => _wallPixelsPerM = value; }

        public double[,] ImageToWallHomography
        {
            get
            {
                return _imageToWallHomography;
            }

            set
            {
                _imageToWallHomography = value;
            }
        }

        public double[,] WallToImageHomography
        {
            get
            {
                return _wallToImageHomography;
            }

            set
            {
                _wallToImageHomography = value;
            }
        }

        public double[,] Wallpixels2Wallpoints
        {
            get
            {
                return _wallpixels2Wallpoints;
            }

            set
            {
                _wallpixels2Wallpoints = value;
            }
        }

        public double[,] Wallpoints2Wallpixels
        {
            get
            {
                return _wallpoints2Wallpixels;
            }

            set
            {
                _wallpoints2Wallpixels = value;
            }
        }

        [JsonIgnore]
        public List<Point2f> ReferencePoints { get => _referencePoints; set => _referencePoints = value; }
        public Point2f[,] ReferencePointGrid { get => _referencePointgrid; set => _referencePointgrid = value; }
        [JsonProperty(TypeNameHandling = TypeNameHandling.Objects)]
        public IEnumerable<Point2f> SimpleHull { get => _simpleHull; set => _simpleHull = value; }

        public Size CameraImageSize { get => _cameraImageSize; set => _cameraImageSize = value; }
        public Size WallImageSize { get => _wallimagesize; set => _wallimagesize = value; }
        public Rect2f WallGeometry
        {
            get
            {
                // Derived once from WallImageSize and WallPixelsPerMeter and centred on the
                // origin, e.g. 4000 × 3000 px at 1000 px/m gives (-2, -1.5, 4, 3); later changes
                // to either input are not picked up.
                if (_wallgeometry == default)
                {
                    if (WallImageSize != default)
                    {
                        double wallimagewidthinm = WallImageSize.Width / WallPixelsPerMeter;
                        double wallimageheightinm = WallImageSize.Height / WallPixelsPerMeter;
                        _wallgeometry = new Rect2f((float)-(wallimagewidthinm / 2), (float)-(wallimageheightinm / 2), (float)wallimagewidthinm, (float)wallimageheightinm);
                    }
                }
                return _wallgeometry;
            }
            set { _wallgeometry = value; }
        }
        /// <summary>
        /// Clears the cached world-coordinate rectangle so it is rebuilt from the new value.
        /// </summary>
        public Rect2f WallImageGeometry { get => _wallImageGeometry; set { _wallImageGeometry = value; _wallImageGeometryWorldCoords = null; } }
        public Rect2f WallImageGeometryWorldCoords
        {
            get
            {
                if (_wallImageGeometryWorldCoords == null)
                {
                    // Mirrors horizontally: the x range [L, R] becomes [-R, -L], e.g. Left 1 and
                    // width 3 give left -4 and width 3; y stays as is.
                    var left = -WallImageGeometry.Right;
                    var right = -WallImageGeometry.Left;
                    var bottom = WallImageGeometry.Bottom;
                    var top = WallImageGeometry.Top;
                    var width = right - left;
                    var height = bottom - top;
                    _wallImageGeometryWorldCoords = new Rect2f(left, top, width, height);
                }
                return _wallImageGeometryWorldCoords.Value;
            }
        }
        public Point3d[,] PhysicalCorners
        {
            get
            {
                Point3d[,] returnvalue = null;
                try
                {
                    // Gives null, after logging, when the target or corner indices are missing.
                    returnvalue = WallCalibrationTarget.PhysicalPoints.ToPoint3d().ExtractPointsByIndex(CornerIndexPoints);
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message, ex);
                }
                return returnvalue;
            }
        }
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Built once from the target's pattern size and cached; a target set later keeps the old
        /// indices.
        /// </summary>
        public Point[,] CornerIndexPoints
        {
            get
            {
                if (_cornerIndexPoints == null)
                {
                    try
                    {
                        _cornerIndexPoints = new Point[2, 2];
                        _cornerIndexPoints[0, 0] = new Point(0, 0);
                        _cornerIndexPoints[1, 0] = new Point(WallCalibrationTarget.PatternWidth - 1, 0);
                        _cornerIndexPoints[0, 1] = new Point(0, WallCalibrationTarget.PatternHeight - 1);
                        _cornerIndexPoints[1, 1] = new Point(WallCalibrationTarget.PatternWidth - 1, WallCalibrationTarget.PatternHeight - 1);
                    }
                    catch (Exception ex2)
                    {
                        Log.Error(ex2.Message, ex2);
                    }
                }
                return _cornerIndexPoints;
            }
        }
        public Point2d[,] ImageCorners
        {
            get
            {
                // Derived from ReferencePointGrid only when no corners were set and a grid exists;
                // the result is cached.
                if (_imageCorners == null && ReferencePointGrid != null)
                {
                    _imageCorners = ReferencePointGrid.ExtractPointsByIndex(CornerIndexPoints).ToPoint2d();
                }
                return _imageCorners;
            }
            set
            {
                _imageCorners = value;
            }
        }
        public Rect2f CameraImageGeometry
        {
            get
            {
                // A default rectangle counts as unset and falls back to the full camera image; the
                // setter ignores a default value, so it cannot be cleared.
                if (_cameraimagegeometry == default(Rect2f))
                {
                    if (CameraImageSize.Area() > 0)
                    {
                        _cameraimagegeometry = new Rect2f(0, 0, CameraImageSize.Width, CameraImageSize.Height);
                    }
                }
                return _cameraimagegeometry;
            }
            set
            {
                if (value != default(Rect2f))
                {
                    _cameraimagegeometry = value;
                }
            }
        }

        public Tuple<double[], double[]> GetCalibrationPose()
        {
            Tuple<double[], double[]> returnvalue = null;
            try
            {
                var objectpointsl = Mat<Point3f>.FromArray(PhysicalCorners.ToPoint3f().Flatten2D(true));
                Point2f[][] imagepoints = new Point2f[1][];
                if (ImageCorners != null)
                {
                    imagepoints[0] = ImageCorners.ToPoint2f().Flatten2D(true);
                    var imagepointsl = Mat<Point2f>.FromArray(ImageCorners.ToPoint2f().Flatten2D(true));
                    // Initial camera matrix estimated from the four corner correspondences with
                    // aspect ratio 1, sized to WallImageSize.
                    var calmat = Cv2.InitCameraMatrix2D(new List<Mat>() { objectpointsl }, new List<Mat>() { imagepointsl }, WallImageSize, 1).GetRectangularArray(out double[,] calmatrl);
                    double[] rvecsl = new double[8];
                    PointExtensions.FindExtrinsics(PhysicalCorners.ToPoint3f(), ImageCorners.ToPoint2f(), calmatrl, rvecsl, out double[] Rotl, out double[] Transl);
                    // The returned pose is solved from the full grid of points, not just the
                    // corners.
                    PointExtensions.FindExtrinsics(WallCalibrationTarget.PhysicalPoints, ReferencePointGrid, calmatrl, rvecsl, out double[] Rot, out double[] Trans);

                    returnvalue = new Tuple<double[], double[]>(Rot, Trans);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return returnvalue;
        }

        public double[] MaxFitErrors { get => _maxFitErrors; set => _maxFitErrors = value; }

        /// <summary>
        /// Generate 4 physical points corresponding to the 4 image corners in a certain distance (which has to correspond to the wall camera distance for correct calibration),
        /// </summary>
        /// <param name="distance"></param>
        /// <param name="negativedepth"></param>
        /// <returns></returns>
		public Point3f[] GetPhysicalPoints(float distance, bool negativedepth = false)
        {
            Point3f[] wallphysicalpoints = new Point3f[4];
            var d = distance;
            if (negativedepth)
            {
                d = -d;
            }
            wallphysicalpoints[0] = new Point3f(WallGeometry.X, WallGeometry.Y, d);
            wallphysicalpoints[1] = new Point3f(WallGeometry.X + WallGeometry.Width, WallGeometry.Y, d);
            wallphysicalpoints[2] = new Point3f(WallGeometry.X + WallGeometry.Width, WallGeometry.Y + WallGeometry.Height, d);
            wallphysicalpoints[3] = new Point3f(WallGeometry.X, WallGeometry.Y + WallGeometry.Height, d);
            return wallphysicalpoints;
        }

        public string CalibrationImageFilename { get => _calibrationImageFilename; set => _calibrationImageFilename = value; }

        public string GetJsonString()
        {
            string returnvalue = "";
            try
            {
                // A serialisation failure is logged and yields an empty string.
                returnvalue = JsonConvert.SerializeObject(this, Formatting.Indented);
            }
            catch (Exception ex2)
            {
                Log.Error(ex2.Message, ex2);
            }
            return returnvalue;
        }

        public static WallGeometryCalibrationResult FromJsonFile(string filename)
        {
            WallGeometryCalibrationResult calibration = null;
            try
            {
                // A missing file, unreadable JSON or a failed Validation all give null; errors are
                // logged, not thrown.
                if (!File.Exists(filename))
                {
                    calibration = null;
                }
                else
                {
                    using (StreamReader sreader = new StreamReader(filename))
                    {
                        using (JsonTextReader jtREader = new JsonTextReader(sreader))
                        {
                            var jsonserializer = new JsonSerializer();
                            calibration = jsonserializer.Deserialize<WallGeometryCalibrationResult>(jtREader);
                            if (!Validation(calibration))
                            {
                                calibration = null;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception.Message, exception);
            }
            GC.Collect();
            return calibration;
        }

        public static WallGeometryCalibrationResult FromJsonString(string jsonstring)
        {
            WallGeometryCalibrationResult returnres = null;
            try
            {
                GC.AddMemoryPressure(jsonstring.Length * 4);
                returnres = JsonConvert.DeserializeObject<WallGeometryCalibrationResult>(jsonstring);
                if (!Validation(returnres))
                {
                    returnres = null;
                }
                returnres.GetCalibrationPose();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            GC.Collect();
            return returnres;
        }

        /// <summary>
        /// Expects a file name like "[type
        /// ]distance-pointspacing-linespacing-width-height[-hcentre-vcentre]" with ',' or '.' as
        /// decimal mark; e.g. "DOELaserPattern 3-1,5-1,5-9-7" gives distance 3, spacings 1.5, a 9 ×
        /// 7 grid and centres 4 and 3. Without a space the type is ScannedSingleLaser; an unknown
        /// type returns null.
        /// </summary>
        public static IWallCalibrationTarget CalibrationTargetFromFilename(string filename)
        {
            IWallCalibrationTarget returnvalue = null;

            var name = Path.GetFileNameWithoutExtension(filename);
            var type = "ScannedSingleLaser";
            if (name.Contains(" "))
            {
                var firsspace = name.IndexOf(" ");
                type = name.Substring(0, firsspace);
                name = name.Substring(firsspace + 1);
            }
            string[] splitvalues = name.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            double[] intvalues = new double[splitvalues.Length];
            int failures = 0;
            for (int i = 0; i < splitvalues.Length; i++)
            {
                // A part that fails to parse counts as 0.
                if (!double.TryParse(splitvalues[i].Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out intvalues[i]))
                {
                    failures++;
                }
            }
            // Fewer than five values throw IndexOutOfRangeException.
            var isize = (float)intvalues[0];
            var patternwidth = (int)intvalues[3];
            var patternheight = (int)intvalues[4];
            var pspac = (float)intvalues[1];
            var lspac = (float)intvalues[2];
            // The default centre is the middle index by integer division: 9 → 4, 8 → 3.
            var lasercenterw = (patternwidth - 1) / 2;
            var lasercenterh = (patternheight - 1) / 2;
            // A sixth value must come with a seventh, since both centre indices are read.
            if (intvalues.Length > 5)
            {
                lasercenterw = (int)intvalues[5];
                lasercenterh = (int)intvalues[6];
            }
            if (type == "ScannedSingleLaser")
            {
                returnvalue = new WallCalibrationPatterns.ScannedSingleLaser(patternwidth, patternheight, lasercenterw, lasercenterh, pspac, lspac, isize);
            }
            else if (type == "DOELaserPattern")
            {
                // DOELaserPattern takes a single spacing, so the line spacing is not passed.
                returnvalue = new WallCalibrationPatterns.DOELaserPattern(patternwidth, patternheight, lasercenterw, lasercenterh, pspac, isize);
            }

            return returnvalue;
        }

        public static WallGeometryCalibrationResult FromJSONStream(Stream filestream)
        {
            WallGeometryCalibrationResult calibration = null;

            try
            {
                using (StreamReader sreader = new StreamReader(filestream))
                {
                    using (JsonTextReader jtREader = new JsonTextReader(sreader))
                    {
                        var jsonserializer = new JsonSerializer();
                        calibration = jsonserializer.Deserialize<WallGeometryCalibrationResult>(jtREader);
                        if (!Validation(calibration))
                        {
                            calibration = null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception.Message, exception);
            }
            GC.Collect();
            return calibration;
        }

        /// <summary>
        /// Checks only that both image sizes have a positive area; a null calibration is logged and
        /// gives false.
        /// </summary>
        public static bool Validation(WallGeometryCalibrationResult calibration)
        {
            bool returnvalue = false;

            try
            {
                if (calibration.CameraImageSize.Area() > 0 && calibration.WallImageSize.Area() > 0)
                {
                    returnvalue = true;
                }
            }
            catch (Exception ex)
            {
                returnvalue = false;
                Log.Error(ex.Message, ex);
            }
            return returnvalue;
        }

        /// <summary>
        /// Solves the camera pose from the four corners of each ring of the grid and returns the
        /// first ring that succeeded, with rotation in degrees; a null camera calibration, or no
        /// successful ring, ends in InvalidOperationException at First().
        /// </summary>
        public static Tuple<double[], double[]> GetCameraRotTrans(IWallCalibrationTarget calibrationtarget, Point2f[,] detectedcalibrationpoints, CameraCalibrationResult cameracalibration)
        {
            List<double[]> rvecs = new List<double[]>();
            List<double[]> tvecs = new List<double[]>();
            SolvePnPMethod solvepnpflags = SolvePnPMethod.Iterative;
            // Ring 0 is the outer border; e.g. a 9 × 7 grid has min(9, 7) / 2 = 3 rings.
            var ringcount = Math.Min(detectedcalibrationpoints.GetLength(0), detectedcalibrationpoints.GetLength(1)) / 2;
            for (int i = 0; i < ringcount; i++)
            {
                try
                {
                    var wallpoints = ExtractPoints(calibrationtarget.PhysicalPoints, i, calibrationtarget);
                    var imagepoints = ExtractPoints(detectedcalibrationpoints, i, calibrationtarget);

                    var rvec = new double[] { 4, 0, 0 }; // rot x, y,z
                    var tvec = new double[] { 0, 1.5, 1.5 }; // trans x, y, z

                    if (cameracalibration != null)
                    {
                        var cm = (double[,])cameracalibration.CameraMatrix.Clone();
                        var dm = (double[])null;
                        // With useExtrinsicGuess false the starting rvec and tvec are overwritten,
                        // and null distortion treats the image points as undistorted.
                        Cv2.SolvePnP(wallpoints, imagepoints, cm, dm, ref rvec, ref tvec, false, solvepnpflags);
                        var recresdegtmp = rvec.Select(r => r * (180d / Math.PI)).ToArray();
                        rvecs.Add(recresdegtmp);
                        tvecs.Add(tvec);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message, ex);
                }
            }
            var rvecret = rvecs.First();
            var tvecret = tvecs.First();

            var rvecretavg = rvecs.ToArray().ArrayMeanRow();
            var tvecretavg = tvecs.ToArray().ArrayMeanRow();

            var returnvalue = new Tuple<double[], double[]>(rvecret, tvecret);


            double[] rvecretavgsecond = new double[3];
            double[] tvecretavgsecond = new double[3];
            try
            {
                var dm = (double[])null;
                Cv2.SolvePnP(calibrationtarget.PhysicalPoints.Flatten2D(true), detectedcalibrationpoints.Flatten2D(true), cameracalibration.CameraMatrix, dm, ref rvecretavgsecond, ref tvecretavgsecond, false, SolvePnPMethod.UPNP);
                for (int i = 0; i < tvecretavgsecond.Length; i++)
                {
                    rvecretavgsecond[i] *= (180d / Math.PI);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return returnvalue;
        }

        public static WallGeometryCalibrationResult Calibrate(Mat wallcalibrationimage, string wallcalibrationimagefilename, IWallCalibrationTarget calibrationTarget, CameraCalibrationResult cameraCalibration, out Mat wallCalibrationImageUndistorted, double wallpixelspermeter = 1000, double margininm = 1)
        {
            return Ldeg2Lmm.Calibrate(wallcalibrationimage, wallcalibrationimagefilename, calibrationTarget, cameraCalibration, out wallCalibrationImageUndistorted, wallpixelspermeter, margininm);
        }

        /// <summary>
        /// Four points on the ring stepinwards cells in, in the order (s, H-s-1), (W-s-1, H-s-1),
        /// (W-s-1, s), (s, s); e.g. a 9 × 7 grid with s = 1 gives (1,5), (7,5), (7,1), (1,1).
        /// Arrays are indexed [width, height].
        /// </summary>
        public static T[] ExtractPoints<T>(T[,] allpoints, int stepinwards, IWallCalibrationTarget calibrationtarget)
        {
            T[] returnvalue = new T[4];
            var poses = new int[4][]
            {
                new int[2] { stepinwards, calibrationtarget.PatternHeight - stepinwards - 1 },
                new int[2] { calibrationtarget.PatternWidth - stepinwards - 1, calibrationtarget.PatternHeight - stepinwards - 1 },
                new int[2] {calibrationtarget.PatternWidth - stepinwards - 1,stepinwards },
                new int[2] {stepinwards,stepinwards }
            };
            for (int i = 0; i < poses.Length; i++)
            {
                var pose = poses[i];
                returnvalue[i] = allpoints[pose[0], pose[1]];
            }
            return returnvalue;
        }

        /// <summary>
        /// Null input gives null; a failed conversion is logged and gives an empty Mat.
        /// </summary>
        public Mat Convert(Mat cameraimage)
        {
            if (cameraimage == null)
            {
                return null;
            }
            var wallcalibrationimageundistorted = new Mat();
            try
            {
                wallcalibrationimageundistorted = Ldeg2Lmm.Convert(cameraimage, this);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return wallcalibrationimageundistorted;
        }

        public Mat ConvertBack(Mat wallimage)
        {
            Mat returnvalue = new Mat();
            try
            {
                returnvalue = Ldeg2Lmm.ConvertBack(wallimage, this);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return returnvalue;
        }
        public bool Save(string filename)
        {
            bool success = false;
            try
            {
                var jsonstring = GetJsonString();
                // Overwrites any existing file.
                using (StreamWriter sw = new StreamWriter(filename))
                {
                    sw.Write(jsonstring);
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                }
                success = true;
            }
            catch (Exception ex2)
            {
                Log.Error(ex2.Message, ex2);
            }
            return success;
        }

        /// <summary>
        /// The reference point list is never written to JSON.
        /// </summary>
        [JsonIgnore]
        private List<Point2f> _referencePoints;
        private Point2f[,] _referencePointgrid;
        private IEnumerable<Point2f> _simpleHull;
        /// <summary>
        /// 1000 px per metre matches the default of Calibrate.
        /// </summary>
        private double _wallPixelsPerM = 1000;
        private Size _cameraImageSize;
        private Size _wallimagesize;
        private Rect2f _wallgeometry;
        private Rect2f _wallImageGeometry;
        private Rect2f? _wallImageGeometryWorldCoords;
        private Point[,] _cornerIndexPoints;
        private Point2d[,] _imageCorners;
        private Rect2f _cameraimagegeometry;
        private double _meanAbsolutePixelDeviation;
        private double _maxAbsolutePixelDeviation;
        private double[] _maxFitErrors;
        private string _calibrationImageFilename;
        private double[,] _imageToWallHomography;
        private double[,] _wallToImageHomography;
        private double[,] _wallpixels2Wallpoints;
        private double[,] _wallpoints2Wallpixels;
    }
}
