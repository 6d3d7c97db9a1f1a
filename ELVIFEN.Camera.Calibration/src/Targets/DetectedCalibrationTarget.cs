using System;
using System.Linq;
using ELVIFEN.OpenCVSharp;
using ELVIFEN.Tools.Data;
using OpenCvSharp;

namespace ELVIFEN.Camera.Calibration.Targets
{
    public class DetectedCalibrationTarget : IDetectedTarget
    {
        private Mat _image;
        private ICalibrationTarget _calibrationTarget;
        private string _name;
        private Point2f[,] _positionsGrid;
        private DateTime _timestamp;
        private double[] _rotation;
        private double[] _translation;

        /// <summary>
        /// return true always
        /// </summary>
        public bool Detected => true;
        /// <summary>
        /// Get or sets the image
        /// </summary>
        public Mat Image
        {
            get => _image;
            set => _image = value;
        }
        /// <summary>
        /// Gets ot sets the target type object (circle grid or chessboard)
        /// </summary>
        public ICalibrationTarget CalibrationTarget
        {
            get => _calibrationTarget;
            set => _calibrationTarget = value;
        }
        /// <summary>
        /// Get or sets the name of the target
        /// </summary>
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public override string ToString()
        {
            if (!String.IsNullOrEmpty(Name)) return Name;
            return TimeStamp.ToString("HH:mm:ss.fff");
        }

        #region images

        /// <summary>
        /// Gets the calibration target image with markup (positions etc.)
        /// </summary>
        /// <returns>Target image</returns>
        public Mat GetTargetImage()
        {
            // Detected is always true, so the final return of the plain Image is never reached.
            if (Detected)
            {
                Mat image=null;
                if (Image.Type() == MatType.CV_8UC1)
                {
                    image = Image.GreyByteToColorByteImage();
                }
                else if (Image.Type() == MatType.CV_8UC3)
                {
                    // The source Mat itself is drawn on, so the markup also ends up in Image.
                    image = Image;
                }
                else if (Image.Type() == MatType.CV_64FC1)
                {
                    // Same conversion arguments as in GetUndistortedImage, so both views of a
                    // double image are scaled alike.
                    image = Image.ToColorByteImage(1.0 / 3.0, true);
                }
               
                // Only the CV_8UC1, CV_8UC3 and CV_64FC1 types are converted above; for any other
                // type image stays null when handed to DrawTarget.
                image = CalibrationTarget.DrawTarget(image, Positions);
                    if (OptimizedPositions != null)
                    {
                        var length = 10.0;
                        // Indexes Positions with the same index, so OptimizedPositions must not be
                        // longer than Positions.
                        for (int pos = 0; pos < OptimizedPositions.Length; pos++)
                        {
                            image.DrawCircle(OptimizedPositions[pos],5.0f,Scalar.Red);
                        // The offset from the detected to the optimized point is scaled by length
                        // so sub-pixel shifts show up: a 0.3 px shift in X draws a 3 px yellow
                        // line.
                        var direction = new Vec2f((float)(length * (OptimizedPositions[pos].X - Positions[pos].X)), (float)(length * (OptimizedPositions[pos].Y - Positions[pos].Y)));
                        image.DrawLine(Positions[pos],Positions[pos]+(Point2f)direction,Scalar.Yellow);
                        }
                    }
                                   
                return image;
            }

            return Image;
        }

        /// <summary>
        /// Gets the undisorted image if Camera Calibration has been performed
        /// </summary>
        /// <returns>Undistorted argb image of the original image</returns>
        public Mat GetUndistortedImage()
        {
            Mat und = null;

            // Without a calibration result the method returns null rather than the original image.
            if (CameraCalibrationResult != null)
            {
               // This Mat is replaced by the result of Undistort below; it only holds the value
               // until then.
               und=new Mat(Image.Size(),MatType.CV_8UC3);
                Mat img = null;
                
                if (Image.Type() == MatType.CV_8UC1)
                {
                    // The grey bytes are decoded with ImreadModes.Color so Undistort works on a
                    // three-channel image like the other branches.
                    img = Mat.FromImageData(Image.ToBytes(),ImreadModes.Color);
                }
                else if (Image.Type() == MatType.CV_8UC3)
                {
                    img = Image;
                }
                else if (Image.Type() == MatType.CV_64FC1)
                {
                    img = ImageExtensions.ToColorByteImage(Image,1.0d/3.0d,true);
                }

                und = img.Undistort(CameraCalibrationResult.CameraMatrix, CameraCalibrationResult.Distortion);
            }

            return und;
        }

        /// <summary>
        /// Undistorts the original image with the Camera Calibration result into an image
        /// of the same type as the original image
        /// </summary>
        /// <returns>undistorted image</returns>
        public Mat GetUndistortedRawImage()
        {
            Mat und = null;

            if (CameraCalibrationResult != null)
            {
                // Keeps the Mat type of Image, unlike GetUndistortedImage, which converts to a
                // colour byte image.
                und = Image.Undistort(CameraCalibrationResult.CameraMatrix, CameraCalibrationResult.Distortion);
            }

            return und;
        }
        /// <summary>
        /// The original image including the chessboard pattern with the detected positions overlayed
        /// </summary>
        public Mat ChessboardImage
        {
            get
            {
                Mat image = null;
                if (CalibrationTarget == null)
                {
                    image = Image;
                }
                else
                {
                    // DrawTarget gets Image itself, so the overlay can be drawn into the stored
                    // image.
                    image = CalibrationTarget.DrawTarget(Image, Positions);
                }
                return image;
            }
        }
        #endregion

        #region positions

        /// <summary>
        /// The detected positions
        /// </summary>
        public Point2f[] Positions { get; set; }

        public Point2f[] OptimizedPositions { get; set; }

        /// <summary>
        /// Returns the udistorted postions of the target
        /// </summary>
        public Point2f[] UndistortedPositions
        {
            get
            {
                // Without a calibration result an array of default (0, 0) points of the same
                // length is returned, not the detected positions.
                Point2f[] und= new Point2f[Positions.Length];

                if (CameraCalibrationResult != null)
                {
                    und = CameraCalibrationResult.Undistort(Positions.ToList()).ToArray();
                    
                }

                return und;

            }
        }

        /// <summary>
        /// The detected positions organized in a grid (width x height)
        /// </summary>
        public Point2f[,] PositionsGrid
        {
            get
            {
                // The grid is built once from Positions and cached; later changes to Positions do
                // not rebuild it unless PositionsGrid is set to null.
                if (_positionsGrid == null && Positions != null)
                {
                    _positionsGrid=new Point2f[CalibrationTarget.PatternWidth,CalibrationTarget.PatternHeight];
                    int counter = 0;
                    // Row-major fill: x varies fastest, so Positions[counter] maps to grid
                    // [counter % PatternWidth, counter / PatternWidth]. For a 9 x 6 pattern, index
                    // 10 lands at [1, 1]. Positions needs at least PatternWidth * PatternHeight
                    // entries.
                    for (int y = 0; y < _positionsGrid.GetLength(1); y++)
                    {
                        for (int x = 0; x < _positionsGrid.GetLength(0); x++)
                        {
                            _positionsGrid[x, y] = Positions[counter];
                            counter++;
                        }
                    }
                }

                return _positionsGrid;
            }
            set => _positionsGrid = value;
        }

        public Point2f[,] OptimizedGridPositions { get; set; }

        public Point2f[,] UndistortedPositionsGrid { get; set; }

        #endregion

        #region data
       

        /// <summary>
        /// Gets or sets the timestamp of when the target was aquired
        /// </summary>
        public DateTime TimeStamp
        {
            get => _timestamp;
            set => _timestamp = value;
        }

        /// <summary>
        /// The rotation vlaues of the target (x, y, z) in radians (they need to be transformed to degrees for intuitive interpretation)
        /// </summary>
        public double[] Rotation
        {
            get => _rotation;
            set => _rotation = value;

        }

        /// <summary>
        /// Converts each radian component to degrees, e.g. Math.PI / 2 becomes 90. Rotation needs
        /// at least three entries.
        /// </summary>
        public double[] RotationAngles => Rotation != null
            ? new[]
            {
                Rotation[0] * 180.0 / Math.PI,
                Rotation[1] * 180.0 / Math.PI,
                Rotation[2] * 180.0 / Math.PI
            }
            : null;


        /// <summary>
        /// The translation values of the target (x, y, z) in arbitrary units
        /// </summary>
        public double[] Translation
        {
            get => _translation;
            set => _translation = value;
        }

        private CameraCalibrationResult _CameraCalibrationResult;

        /// <summary>
        /// Gets or sets the camera calibration result
        /// </summary>
        public CameraCalibrationResult CameraCalibrationResult
        {
            get => _CameraCalibrationResult;
            set => _CameraCalibrationResult = value;
        }

        #endregion

        private object _rawImage;

        /// <summary>
        /// Gets or sets the raw image before calibration
        /// </summary>
        public object RawImage
        {
            get => _rawImage;
            set => _rawImage = value;
        }
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="image">Image</param>
        /// <param name="target">calibration target paramter</param>
        /// <param name="positions">target positions</param>
        public DetectedCalibrationTarget(Mat image, ICalibrationTarget target, Point2f[] positions)
        {
            Image = image;
            CalibrationTarget = target;
            Positions = positions;
            // Capture time is the local time of construction, which ToString shows when Name is
            // empty.
            TimeStamp = DateTime.Now;

        }

        public DetectedCalibrationTarget(Mat image, ICalibrationTarget target, Point2f[] positions, Point2f[] optimizedpositions) : this(image, target, positions)
        {
           OptimizedPositions = optimizedpositions; 
        }

        /// <summary>
        /// This constructor does not set TimeStamp, so it stays at DateTime.MinValue and ToString
        /// shows 00:00:00.000 when Name is empty.
        /// </summary>
        public DetectedCalibrationTarget(Mat image, ICalibrationTarget target, Point2f[,] positionsgrid, Point2f[,] optimizedpositionsgrid)
        {
            Image = image;
            CalibrationTarget = target;
           
            // Grid and flat lists are filled from the same source here, so the lazy rebuild in
            // PositionsGrid is not used.
            Positions = positionsgrid.Flatten2D(true);
            OptimizedPositions = optimizedpositionsgrid.Flatten2D(true);
            PositionsGrid = positionsgrid;
            OptimizedGridPositions = optimizedpositionsgrid;
            
        }

    }
}
