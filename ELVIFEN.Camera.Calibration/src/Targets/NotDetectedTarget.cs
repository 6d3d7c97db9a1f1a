using OpenCvSharp;
using log4net;
using ELVIFEN.OpenCVSharp;
using System;

namespace ELVIFEN.Camera.Calibration.Targets
{
  /// <summary>
  /// class to show that no target is detected
  /// </summary>
  public class NotDetectedTarget : IDetectedTarget
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="NotDetectedTarget"/> class.
    /// </summary>
    /// <param name="image">The image.</param>
    public NotDetectedTarget(Mat image) { this.Image = image; }

    /// <summary>
    /// Initializes a new instance of the <see cref="NotDetectedTarget"/> class.
    /// </summary>
    /// <param name="image">The image.</param>
    /// <param name="detectedpoints">The detectedpoints.</param>
    public NotDetectedTarget(Mat image, Point2f[] detectedpoints)
      : this(image)
    {
      // Partial points are kept only for display and ToString; Positions stays unset, so consumers
      // of the interface still see no positions.
      this._detectedPoints = detectedpoints;
    }

    private string _name;

    private Point2f[] _detectedPoints;

    private CameraCalibrationResult _CameraCalibrationResult;

    private object _rawImage;

    #region Implementation of IDetectedTarget

    /// <summary>
    /// Name of the target
    /// </summary>
    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    /// <summary>
    /// Was the target detected?
    /// </summary>
    public bool Detected { get { return false; } }

    /// <summary>
    /// Image of the detected target
    /// </summary>
    public Mat Image { get; set; }

    /// <summary>
    /// The calibration target used for detection
    /// </summary>
    public ICalibrationTarget CalibrationTarget { get { return null; } }

    /// <summary>
    /// methods for showing the detected point in the target image
    /// </summary>
    /// <returns></returns>
    public Mat GetTargetImage()
    {
      // create a copy 
      Mat target = Image.Clone();

      // draw the points
      float radius = 5;

      // Points are optional here: the single-argument constructor leaves them null, and then the
      // clone is returned undrawn.
      if (DetectedPoints != null)
        for (int i = 0; i < DetectedPoints.Length; i++)
        {
          target.DrawCross(DetectedPoints[i], radius, Scalar.Red, 1);
          // The cross and circle share the radius of 5 pixels; the circle center is rounded to
          // integer pixels by ToPoint, while the cross keeps the float position.
          target.Circle(DetectedPoints[i].ToPoint(), (int)radius, Scalar.Red, 1, LineTypes.Link8, 0);
        }

      // return the copy
      return target;
    }

    /// <summary>
    /// Detected target points
    /// </summary>
    public Point2f[] Positions
    {
      get;
      set;
    }
    /// <summary>
    /// Detected target points
    /// </summary>
    public Point2f[,] PositionsGrid
    {
      get;
      set;
    }
    /// <summary>
    /// undistorted detected targe points
    /// </summary>
    public Point2f[] UndistortedPositions
    {
      get;
      set;
    }

    /// <summary>
    /// undistorted detected targe points
    /// </summary>
    public Point2f[,] UndistortedPositionsGrid
    {
      get;
      set;
    }

    /// <summary>
    /// Rotation of the target in 3D based on the rotation vectors calculated in cv2.solvePNP
    /// </summary>
    public double[] Rotation
    {
      get;
      set;
    }

    /// <summary>
    /// Rotation of the target in 3D in degrees
    /// </summary>
    public double[] RotationAngles
    {
      get
      {
        if (Rotation != null)
        {
          // Converts each component from radians to degrees, e.g. 1.5708 rad * 180 / pi gives
          // about 90 degrees. A fresh array is built on every read, so writing into it does not
          // change Rotation.
          return new double[] { Rotation[0] * 180.0 / Math.PI, Rotation[1] * 180.0 / Math.PI, Rotation[2] * 180.0 / Math.PI };
        }
        else
        {
          return null;
        }
      }
    }

    /// <summary>
    /// Translation of the target in 3D based on the translation vectors calculated in cv2.solvePNP
    /// </summary>
    public double[] Translation
    {
      get;
      set;
    }

    public Point2f[] DetectedPoints
    {
      get { return _detectedPoints; }
      set { _detectedPoints = value; }
    }

    public CameraCalibrationResult CameraCalibrationResult
    {
      get { return _CameraCalibrationResult; }
      set { _CameraCalibrationResult = value; }
    }

    public object RawImage
    {
      get { return _rawImage; }
      set { _rawImage = value; }
    }

    public Mat GetUndistortedImage()
    {
      // Without a calibration result there is nothing to undistort with, so callers get null
      // rather than an exception.
      if (this.CameraCalibrationResult == null) { return null; }
      return this.CameraCalibrationResult.Undistort(Image);
    }
    public Mat GetUndistortedRawImage()
    {
      if (this.CameraCalibrationResult == null) { return null; }
      // Undistorts Image, the same as GetUndistortedImage; RawImage is not used here, so both
      // methods give equal results for the same calibration.
      return this.CameraCalibrationResult.Undistort(Image);
    }
    #endregion

    public override string ToString()
    {
      string str = "No target detected";
      // Reports partial finds, e.g. "No target detected: 12 points found", which helps to tell a
      // poor image from an empty one.
      if (DetectedPoints != null) str = str + ": " + DetectedPoints.Length.ToString() + " points found";
      return str;
    }
  }
}
