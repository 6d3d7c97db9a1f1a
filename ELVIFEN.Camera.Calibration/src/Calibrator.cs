using log4net;
using ELVIFEN.Camera.Calibration.Targets;
using ELVIFEN.OpenCVSharp;
using ELVIFEN.Tools.Data;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ELVIFEN.Camera.Calibration
{
    /// <summary>
    /// A generic camera calibrator object. 
    /// Based on: *Bradski, G. and Kaehler, A. 2008. Learning OpenCV. O’Reilly Media, Sebastopol, CA.
    /// </summary>
    public class Calibrator
    {
        #region private fields

        /// <summary>
        /// Current target
        /// </summary>
        private ICalibrationTarget _target;

        /// <summary>
        /// Rotated version of the target
        /// </summary>
        private ICalibrationTarget _rotatedTarget;

        //Detect

        /// <summary>
        /// A list containig all target
        /// </summary>
        private List<IDetectedTarget> _detectedTargets = new List<IDetectedTarget>();

        //Calibration

        /// <summary>
        /// Wheter the conntroller is calibrated
        /// </summary>
        private bool _isCalibrated;

        /// <summary>
        /// Calibration
        /// </summary>
        private double _maximumPixelError;

        /// <summary>
        /// Calibration
        /// </summary>
        private double _meanPixelError;

        /// <summary>
        /// A backup distanceimage containing the intensity of cameraclibrationerror per pixel
        /// </summary>
        private Mat _distanceimage;

        /// <summary>
        /// Points at which error is calculated in image space
        /// </summary>
        private Point2f[][] _imagePoints;

        /// <summary>
        /// Projected points obtained by using the found camera calibration
        /// </summary>
        private Point2f[][] _projectedPoints;

        /// <summary>
        /// A backup images showing the undistortion grid
        /// </summary>
        private Mat _distortionGridImage;

        /// <summary>
        /// Calibation and Camera Parameters
        /// </summary>
        private double _focalLength = 25;

        /// <summary>
        /// Calibation and Camera Parameters
        /// </summary>
        private double _reprojectionError;
        private double[] _reprojectionErrors;

        /// <summary>
        /// Calibation and Camera Parameters
        /// </summary>
        private CameraCalibrationResult _CameraCalibrationResult;

        /// <summary>
        /// Calibation and Camera Parameters
        /// </summary>
        private double[] _principalPoint;

        /// <summary>
        /// Calibation flags
        /// </summary>
        private bool _fixAspectRatio;

        /// <summary>
        /// Calibation flags
        /// </summary>
        private bool _fixFocalLength;

        /// <summary>
        /// Calibation flags
        /// </summary>
        private bool _fixPrincipalPoint;

        /// <summary>
        /// Calibation flags
        /// </summary>
        private bool _zeroTangentDistortion = true;

        /// <summary>
        /// Calibation flags
        /// </summary>
        private bool _thinPrismDistortion;

        /// <summary>
        /// Calibation flags
        /// </summary>
        private bool _rationalModel;

        /// <summary>
        /// Calibation flags
        /// </summary>
        private bool _scheimpflug;

        private Size _imageSize;

        #endregion private fields

        /// <summary>
        /// Default constructor, sets target to CircleGrid
        /// </summary>
        public Calibrator()
        {
            Target = new CircleGrid(); // default
        }

        public IDetectedTarget LastDetectResult;

        #region public properties

        /// <summary>
        /// Whether the images are saved to disk or not
        /// </summary>
        private static bool SaveImages
        {
            get { return log.Logger.IsEnabledFor(log4net.Core.Level.Debug); }
        }

        private static bool BuildDebugStrings
        {
            get { return log.Logger.IsEnabledFor(log4net.Core.Level.Debug); }
        }

        /// <summary>
        /// Gets or sets the current target
        /// </summary>
        public ICalibrationTarget Target
        {
            get { return _target; }

            set
            {
                _target = value;
            }
        }

        /// <summary>
        /// Gets the current rotated target 
        /// </summary>
        public ICalibrationTarget RotatedTarget
        {
            get
            {
                // Built lazily once and cached, so changing Target afterwards leaves the clone
                // with the old target's pattern; width and height are swapped for portrait views.
                if(_rotatedTarget == null && Target != null)
                {
                    _rotatedTarget = (ICalibrationTarget)Target.Clone();
                    _rotatedTarget.PatternWidth = Target.PatternHeight;
                    _rotatedTarget.PatternHeight = Target.PatternWidth;
                }
                return _rotatedTarget;
            }
        }

        /// <summary>
        /// Gets or sets the list containing all target data
        /// </summary>
        public List<IDetectedTarget> DetectedTargets
        {
            get { return _detectedTargets; }
            set { _detectedTargets = value; }
        }

        /// <summary>
        /// Gets or sets whether the calibration was successful
        /// </summary>
        public bool IsCalibrated
        {
            get { return _isCalibrated; }

            private set
            {
                // The grid image depends on calibration state, so a state change drops the cached
                // copy and DistortionGridImage rebuilds it on next read.
                if (value != _isCalibrated)
                {
                    _isCalibrated = value;
                    _distortionGridImage = null; // reset backup
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum pixel error
        /// </summary>
        public double MaximumPixelError
        {
            get { return _maximumPixelError; }
            set { _maximumPixelError = value; }
        }

        /// <summary>
        /// Gets or sets the mean pixel error
        /// </summary>
        public double MeanPixelError
        {
            get { return _meanPixelError; }
            set { _meanPixelError = value; }
        }

        /// <summary>
        /// Gets or sets the distance image containing the intensity of cameraclibrationerror per pixel
        /// </summary>
        public Mat DistanceImage
        {
            get { return _distanceimage; }
            private set { _distanceimage = value; }
        }

        /// <summary>
        /// Gets or sets the points at which error is calculated in image space
        /// </summary>
        public Point2f[][] ImagePoints
        {
            get { return _imagePoints; }
            set { _imagePoints = value; }
        }

        /// <summary>
        /// Gets or sets the projected points obtained by using the found camera calibration
        /// </summary>
        public Point2f[][] ProjectedPoints
        {
            get { return _projectedPoints; }
            set { _projectedPoints = value; }
        }

        /// <summary>
        /// Gets or sets a grid showing how the points in an image should be transformed to undistort it
        /// </summary>
        public Mat DistortionGridImage
        {
            get
            {
                // Generated only on demand and only while calibrated; otherwise this returns
                // whatever was last stored, possibly null.
                if (_distortionGridImage == null && IsCalibrated)
                {
                    _distortionGridImage = CameraCalibrationResult.GenerateDistortionGridImage(1);
                }
                return _distortionGridImage;
            }
            set
            {
                _distortionGridImage = value;
            }
        }

        /// <summary>
        /// Gets or sets the RMS error
        /// </summary>
        public double ReprojectionError
        {
            get { return _reprojectionError; }
            set { _reprojectionError = value; }
        }

        public double[] ReprojectionErrors
        {
            get
            {
                // The result's array takes priority over anything set directly, so a value
                // assigned here is overwritten on the next read whenever a result exists.
                if (CameraCalibrationResult != null)
                {
                    _reprojectionErrors = CameraCalibrationResult.ReprojectionErrors;
                }
                return _reprojectionErrors;
            }
            set { _reprojectionErrors = value; }
        }

        /// <summary>
        /// Gets or sets the current camera parameters 
        /// </summary>
        public CameraCalibrationResult CameraCalibrationResult
        {
            get { return _CameraCalibrationResult; }
            set
            {
                _CameraCalibrationResult = value;

                // if we set the camera parameters, we're fully calibrated.
                if (_CameraCalibrationResult != null)
                {

                    // init
                    _distortionGridImage = null;
                    // Assigning a result re-solves every detected view's pose against the new
                    // intrinsics; if any view throws, the whole object is marked uncalibrated,
                    // even though earlier views may already hold updated poses.
                    try
                    {
                        // recalculate the transformation of every target
                        for (int i = 0; i < DetectedTargets.Count; i++)
                        {
                            // Exact type comparison, so subclasses of NotDetectedTarget would
                            // still be processed here.
                            if (DetectedTargets[i].GetType() != typeof(NotDetectedTarget))
                            {
                                // set parameters
                                DetectedTargets[i].CameraCalibrationResult = CameraCalibrationResult;

                                // search translation and rotation
                                double[] rotation, translation;
                                PointExtensions.FindExtrinsics(DetectedTargets[i].CalibrationTarget.PhysicalPointsGrid, DetectedTargets[i].PositionsGrid, CameraCalibrationResult.CameraMatrix, CameraCalibrationResult.Distortion,
                                    out translation, out rotation);

                                // update to new rotation
                                DetectedTargets[i].Rotation = rotation;

                                // update to new translation
                                DetectedTargets[i].Translation = translation;
                            }
                        }

                        // Set only after every pose succeeded; the event fires only on this path,
                        // never on failure or when the result is set to null.
                        IsCalibrated = true;

                        // indicate done
                        if (OnNewCalibration != null)
                            OnNewCalibration(this, EventArgs.Empty);
                    }
                    catch(Exception ex)
                    {
                        // A null assignment never reaches this block, so IsCalibrated keeps its
                        // previous value in that case.
                        IsCalibrated = false;
                        log.Error(ex.Message, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the requested principal point (3 elements, x,y,z)
        /// </summary>
        public double[] PrincipalPoint
        {
            get { return _principalPoint; }
            set { _principalPoint = value; }
        }

        /// <summary>
        /// Gets or sets the requested focal length
        /// </summary>
        public double FocalLength
        {
            get { return _focalLength; }
            set { _focalLength = value; }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether the pixels are square or not
        /// </summary>
        public bool FixAspectRatio
        {
            get { return _fixAspectRatio; }
            set { _fixAspectRatio = value; }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether to fix the focal length
        /// </summary>
        public bool FixFocalLength
        {
            get { return _fixFocalLength; }
            set { _fixFocalLength = value; }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether to fix the principalpoint
        /// </summary>
        public bool FixPrincipalPoint
        {
            get { return _fixPrincipalPoint; }
            set { _fixPrincipalPoint = value; }
        }

        /// <summary>
        /// Gets or sets whether zero tangent distortion is allowed during calibration or not
        /// </summary>
        public bool ZeroTangentDistortion
        {
            get { return _zeroTangentDistortion; }
            set { _zeroTangentDistortion = value; }
        }

        /// <summary>
        /// Gets or sets whether thin prism distortion is allowed during calibration or not
        /// </summary>
        public bool ThinPrismDistortion
        {
            get { return _thinPrismDistortion; }
            set { _thinPrismDistortion = value; }
        }

        /// <summary>
        /// Gets or sets whether rational model distortion is allowed during calibration or not
        /// </summary>
        public bool RationalModel
        {
            get { return _rationalModel; }
            set { _rationalModel = value; }
        }

        public bool Scheimpflug
        {
            get { return _scheimpflug; }
            set { _scheimpflug = value; }
        }

        /// <summary>
        /// Gets the combination of flags used
        /// </summary>
        public CalibrationFlags calibtype
        {
            get
            {
                // Builds OpenCV calibration flags from the properties; Scheimpflug adds no flag
                // here even though Calibrate sizes the distortion array for it.
                CalibrationFlags tmp = 0;

                // Fixing the aspect ratio also forces equal focal lengths in x and y.
                if (FixAspectRatio)
                {
                    tmp |= CalibrationFlags.SameFocalLength;
                    tmp |= CalibrationFlags.FixAspectRatio;
                }
                if (FixFocalLength) tmp |= CalibrationFlags.FixFocalLength;
                if (FixPrincipalPoint) tmp |= CalibrationFlags.FixPrincipalPoint;

                // On by default in the field initializer, so tangential terms are held at zero
                // unless explicitly disabled.
                if (ZeroTangentDistortion) tmp |= CalibrationFlags.ZeroTangentDist;

                if (RationalModel) tmp |= CalibrationFlags.RationalModel;
                if (ThinPrismDistortion) tmp |= CalibrationFlags.ThinPrismModel;

                return tmp;
            }
        }

        #endregion public properties

        /// <summary>
        /// Shared by all instances; changing these affects every calibrator in the process.
        /// </summary>
        public static SolvePnPMethod pnpflags = OpenCvSharp.SolvePnPMethod.Iterative;
        public static bool useextrinsicguess = false;

        public Size ImageSize
        {
            get { return _imageSize; }
            private set { _imageSize = value; }
        }


        #region public methods
        /// <summary>
        /// Tries to add a target to the dataset
        /// </summary>
        /// <param name="image">Image containing a target</param>
        /// <param name="name">Name for added target</param>
        /// <returns></returns>
        public bool TryDetect(Mat image, object rawdata, bool addifsuccess = false)
        {
            var success = false;
            // Without a target nothing can be detected; LastDetectResult is left unchanged in this
            // case.
            if (Target == null)
            {
                return false;
            }

            try
            {
                // Uses the fast detector, unlike TryAdd, so results may be less precise; nothing
                // is added unless addifsuccess is true.
                IDetectedTarget result = Target.FastDetectTarget(image);
                if (result != null)
                {
                    result.RawImage = rawdata;
                    success = true;

                    // Attached only when a calibration already exists, so the result can be
                    // undistorted or posed later.
                    if (CameraCalibrationResult != null)
                    {
                        result.CameraCalibrationResult = CameraCalibrationResult;
                    }

                    LastDetectResult = result;

                    //backup target
                    if (addifsuccess)
                    {
                        if (DetectedTargets.Count == 0)
                            ImageSize = image.Size();
                        DetectedTargets.Add(result);
                    }
                }
                else
                {
                    LastDetectResult = null;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and reported as false rather than propagated;
                // LastDetectResult keeps its previous value.
                log.Error(ex.Message, ex);
                success = false;
            }

            return success;
        }

        public bool TryDetect(IDetectedTarget lastDetectedTarget, bool addifsuccess = false)
        {
            // lastDetectedTarget must not be null; its image is detected again from scratch.
            return TryDetect(lastDetectedTarget.Image, lastDetectedTarget.RawImage, addifsuccess);
        }

        /// <summary>
        /// Tries to add a target to the dataset
        /// </summary>
        /// <param name="image">Image containing a target</param>
        /// <param name="name">Name for added target</param>
        /// <returns></returns>
        public bool TryAdd(Mat image, String name = "", object rawimage=null)
        {
            var success = false;
            if (Target == null)
            {
                return false;
            }

            try
            {
                // Full detector, as opposed to FastDetectTarget in TryDetect.
                IDetectedTarget result = Target.DetectTarget(image);
                if (result != null)
                {
                    result.RawImage = rawimage;
                    result.Name = name;
                    success = true;

                    // The image size is taken from the first added image only; later images of a
                    // different size are not checked, yet all views are calibrated with this size.
                    if (DetectedTargets.Count == 0)
                        ImageSize = image.Size();

                    //backup target
                    DetectedTargets.Add(result);

                    //if we already calibrated, the ext parameters should be calculated here.
                    if (IsCalibrated)
                    {
                        // When already calibrated, the new view gets a pose immediately so it can
                        // be used without recalibrating.
                        if (result.CalibrationTarget != null)
                        {
                            try
                            {
                                // set parameters
                                if (CameraCalibrationResult != null && result.CameraCalibrationResult == null)
                                {
                                    result.CameraCalibrationResult = CameraCalibrationResult;
                                }

                                // search extrinsics
                                double[] translation;
                                double[] rotation;
                                // Rotation and translation are stored only when FindExtrinsics
                                // reports success; otherwise the view keeps no pose.
                                if (PointExtensions.FindExtrinsics(result.CalibrationTarget.PhysicalPointsGrid, result.PositionsGrid,
                                    CameraCalibrationResult.CameraMatrix, CameraCalibrationResult.Distortion, out translation, out rotation))
                                {
                                    result.CameraCalibrationResult = CameraCalibrationResult;
                                    result.Rotation = rotation;
                                    result.Translation = translation;
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex.Message, ex);
                            }
                        }
                    }
                }
                else
                {
                    // Unlike a successful add, success here does not update LastDetectResult.
                    LastDetectResult = null;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                success = false;
            }

            return success;
        }


        /// <summary>
        /// Use all successfully detected targets for calibration and then calculate the error in the points
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Calibrate()
        {
            // Completes synchronously; the rest of the method runs on the caller's thread, not on
            // a worker thread.
            await Task.Delay(0);
            IsCalibrated = false;
            bool success = false;

            try
            {
                // Process-wide OpenCV setting; it affects all OpenCV calls, not just this
                // calibration.
                Cv2.SetNumThreads(4);
                IsCalibrated = false;

                // first check if everything is detected
                foreach (var detectedTarget in DetectedTargets)
                {
                    // A single undetected view aborts the whole calibration, so remove such
                    // entries before calling.
                    if (detectedTarget is NotDetectedTarget)
                        return false;
                }

                // calibration parameters
                int calibStepNum = 200;
                double calibStepSize = 0.01;
                // Count-only criteria, so only the 200 iterations apply and the 0.01 epsilon is
                // ignored.
                var cterm = new TermCriteria(CriteriaTypes.Count, calibStepNum, calibStepSize);

                // flatten remaining data
                var physicalpoints = new Point3f[DetectedTargets.Count][];
                var positions = new Point2f[DetectedTargets.Count][];
                var targetplanar = Target;
                for (int i = 0; i < DetectedTargets.Count; i++)
                {
                    // Views whose pattern height differs from the current target (for example
                    // rotated views) are flattened from their own target grid.
                    if (DetectedTargets[i].CalibrationTarget.PatternHeight != targetplanar.PatternHeight)
                    {
                        var physicalpointsgrid = DetectedTargets[i].CalibrationTarget.PhysicalPointsGrid;
                        var positionsgrid = DetectedTargets[i].PositionsGrid;
                        physicalpoints[i] = physicalpointsgrid.Flatten2D<Point3f>(true);
                        positions[i] = positionsgrid.Flatten2D<Point2f>(true);
                    }
                    else
                    {
                        physicalpoints[i] = DetectedTargets[i].CalibrationTarget.PhysicalPointsGrid.Flatten2D<Point3f>(true);
                        positions[i] = DetectedTargets[i].PositionsGrid.Flatten2D<Point2f>(true);
                    }
                }

                //prepare estimate
                var focallength = FocalLength;
                var focal = new double[3, 3];
                focal[0, 0] = focallength;
                focal[1, 1] = focallength;

                // Default principal point is the image centre, e.g. 1280x1024 gives (640, 512);
                // ImageSize comes from the first added view, so it is zero if none was added.
                double cx = (double)ImageSize.Width / 2.0;
                double cy = (double)ImageSize.Height / 2.0;
                // Only the first two elements are read, so the array must hold at least two
                // values.
                if (PrincipalPoint != null)
                {
                    cx = PrincipalPoint[0];
                    cy = PrincipalPoint[1];
                }

                focal[0, 2] = cx;
                focal[1, 2] = cy;
                focal[2, 2] = 1.0;

                //create result
                var distortion = new double[5];
                // Array length follows OpenCV's model sizes: 5 basic, 8 rational, 12 thin prism,
                // 14 tilted; the largest enabled model wins.
                if (RationalModel)
                    distortion = new double[8];
                if (ThinPrismDistortion)
                    distortion = new double[12];
                if (Scheimpflug)
                    distortion = new double[14];

                // Distortion starts from random values in [0,1), so repeated runs can converge
                // differently.
                Random rnd = new Random();
                for (int i = 0; i < distortion.Length; i++)
                    distortion[i] = rnd.NextDouble();

                // actual calibration
                var timer = System.Diagnostics.Stopwatch.StartNew();
                // Returns the overall RMS reprojection error; focal and distortion are refined in
                // place, and one rotation and translation vector comes back per view, in
                // DetectedTargets order.
                ReprojectionError = Cv2.CalibrateCamera(
                    physicalpoints,
                    positions,
                    ImageSize,
                    focal, distortion,
                    out Vec3d[] rotationvector, out Vec3d[] translationvector,
                    calibtype,
                    cterm);
                timer.Stop();

                // Captures the refined matrices and the RMS error; poses are written to the views
                // before they are assigned to this object.
                CameraCalibrationResult result = new CameraCalibrationResult(focal, distortion, ImageSize, FocalLength, ReprojectionError);
                for (int i = 0; i < DetectedTargets.Count; i++)
                {
                    DetectedTargets[i].Rotation = rotationvector[i].ToArray();
                    DetectedTargets[i].Translation = translationvector[i].ToArray();
                    DetectedTargets[i].CameraCalibrationResult = result;
                }

                //lets do some printing
                if (BuildDebugStrings)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Original\t\tUndistorted");
                    sb.AppendLine("X\tY\tX\tY");
                    for (int i = 0; i < DetectedTargets.Count; i++)
                    {
                        Point2f[] undistorteds = DetectedTargets[i].UndistortedPositions;
                        for (int j = 0; j < undistorteds.Length; j++)
                        {
                            sb.AppendLine($"{DetectedTargets[i].Positions[j].X}\t{DetectedTargets[i].Positions[j].Y}\t{undistorteds[j].X}\t{undistorteds[j].Y}");
                        }
                    }
                    sb.ToString();
                }

                //error map
                DistanceImage = CalcReprojectionError(result, DetectedTargets, ref _maximumPixelError, ref _meanPixelError, ref _imagePoints, ref _projectedPoints, out double[] reprojectionserrors);
                if (CalibrationStatics.SaveImages)
                {
                    // The folder name is appended without a separator; saving presumably fails if
                    // that folder does not exist.
                    DistanceImage.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "distanceimage.png"));
                }
                result.ReprojectionErrors = reprojectionserrors;

                //save flags used
                IsCalibrated = true;
                success = true;
                result.FixAspectRatio = FixAspectRatio;
                result.FixFocalLength = FixFocalLength;
                result.FixPrincipalPoint = FixPrincipalPoint;
                result.ZeroTangentDistortion = ZeroTangentDistortion;
                result.ThinPrismDistortion = ThinPrismDistortion;
                result.RationalModel = RationalModel;
                result.Scheimpflug = Scheimpflug;
                CameraCalibrationResult = result;
                
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                success = false;
            }

            return success;
        }
        
        /// <summary>
        /// Creates a undistorted image with the found lens distortion
        /// </summary>
        /// <param name="image">Image to undistort</param>
        /// <returns></returns>
        public Mat Undistort(Mat image)
        {
            // Returns null rather than the input when not calibrated.
            if (IsCalibrated)
                return CameraCalibrationResult.Undistort(image);
            return null;
        }
        #endregion public methods
        /// <summary>
        /// Calculate the error between the reprojected points (cameramatrix and distortion) and the placements in physical space.
        /// </summary>
        /// <param name="cameraparameters">Camera parameters describing lens distortion etc.</param>
        /// <param name="detectedTargets">List containing all targets</param>
        /// <returns>Grey Image describing the error in every position on the sensor in a 0-255 (low-high) scale</returns>
        static private Mat CalcReprojectionError(CameraCalibrationResult cameraparameters,
                                                List<IDetectedTarget> detectedTargets,
                                                ref double maximumpixelerror, ref double meanpixelerror,
                                                ref Point2f[][] imagepoints, ref Point2f[][] projectedpoints,
                                                out double[] reprojectionserrors)
        {
            //initialize and prepare output
            Mat errormap = new Mat(cameraparameters.ImageSize, MatType.CV_64FC1, Scalar.All(0));
            MatIndexer<double> errormapindexer = new Mat<double>(errormap).GetIndexer();

            //prepare data
            Point3f[][] physicalpoints = new Point3f[detectedTargets.Count][];
            Point2f[][] positions = new Point2f[detectedTargets.Count][];
            for (int i = 0; i < detectedTargets.Count; i++)
            {
                physicalpoints[i] = detectedTargets[i].CalibrationTarget.PhysicalPointsGrid.Flatten2D<Point3f>(true);
                positions[i] = detectedTargets[i].PositionsGrid.Flatten2D<Point2f>(true);
            }

            //get the error
            List<double> listofdistances = new List<double>();
            maximumpixelerror = 0;
            meanpixelerror = 0; 
            double sumofdistances = 0;
            int c = 0;
            // Reuses the caller's arrays when the count matches; they are rewritten for every
            // view.
            if (imagepoints == null || imagepoints.Length != detectedTargets.Count)
            {
                imagepoints = new Point2f[detectedTargets.Count][];
            }
            if (projectedpoints == null || projectedpoints.Length != detectedTargets.Count)
            {
                projectedpoints = new Point2f[detectedTargets.Count][];
            }
            for (int i = 0; i < detectedTargets.Count; i++)
            {
                try
                {
                    //calculate error
                    if (projectedpoints[i] == null)
                    {
                        projectedpoints[i] = new Point2f[physicalpoints[i].Length];
                    }

                    // Uses the pose stored on each view; views with a missing pose throw and are
                    // skipped through the catch, contributing nothing to the mean or the map.
                    Cv2.ProjectPoints(physicalpoints[i], detectedTargets[i].Rotation, detectedTargets[i].Translation,
                            cameraparameters.CameraMatrix, cameraparameters.Distortion,
                            out projectedpoints[i], out double[,] calibrationjacobian);


                    // Image points share the flattened detected positions, not a copy.
                    imagepoints[i] = positions[i];

                    c += imagepoints[i].Length;
                    double[] distances = new double[imagepoints[i].Length];
                    for (int j = 0; j < imagepoints[i].Length; j++)
                    {
                        double xdiff = projectedpoints[i][j].X - imagepoints[i][j].X;
                        double ydiff = projectedpoints[i][j].Y - imagepoints[i][j].Y;

                        double d = Math.Sqrt(xdiff*xdiff + ydiff*ydiff);
                        distances[j] = d;

                        // Errors are summed into the truncated pixel, so several points landing on
                        // one pixel accumulate; a point outside the image throws and skips the
                        // rest of that view.
                        int x = (int)imagepoints[i][j].X;
                        int y = (int)imagepoints[i][j].Y;

                        var prev = errormap.Get<double>(y, x);

                        var currdiff = prev +d;
                        errormapindexer[y, x] = currdiff;


                        sumofdistances += d;
                        maximumpixelerror = Math.Max(maximumpixelerror, d);
                    }
                    listofdistances.AddRange(distances);
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message, ex);
                }
            }

            //scale to max=255
            errormap = (Mat)((errormap / maximumpixelerror) * 255);
            
            // Mean over every point processed; if no points were processed this is 0/0, giving
            // NaN.
            meanpixelerror = sumofdistances / c;
            reprojectionserrors = listofdistances.ToArray();
            return errormap;
        }

        /// <summary>
        /// Raised only when a calibration result is assigned and all poses were computed.
        /// </summary>
        public event EventHandler OnNewCalibration;

        static readonly private ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
