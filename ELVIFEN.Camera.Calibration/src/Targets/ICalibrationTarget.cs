using OpenCvSharp;
using System;

namespace ELVIFEN.Camera.Calibration.Targets
{
  /// <summary>
  /// calibration target types for camera calibration
  /// </summary>
  public enum CalibrationTargetTypes
  {
    /// <summary>
    /// circle grid target
    /// </summary>
    RegularCircles,
    /// <summary>
    /// chessboard target
    /// </summary>
    Chessboard,
    /// <summary>
    /// LEDDots
    /// </summary>
    LEDDots
  }

  /// <summary>
  /// symmetry of the pattern
  /// </summary>
  public enum Symmetry
  {
    /// <summary>
    /// Symmetric grid of 10 columns and 7 rows is a points grid with spacing (width, height) between columns and rows respectively - distance between points in the same column and row is equal
    /// </summary>
    SymmetricGrid = 1,

    /// <summary>
    /// Asymmetric grid is asymmetric._ Each row contains 4 points with even number of columns having their second point raised by (width/2, height) relatively to their first point. Distance between points in the same column that have odd row number, and distance between points in the same column that have even row number are both equal to (width, 2 * height). Distance between points in the same row is equal to width/2.
    /// </summary>
    AsymmetricGrid = 2
  }

  /// <summary>
  /// interface for cablibration target. Contains information about the target that is used during contructing the target
  /// </summary>
  public interface ICalibrationTarget : ICloneable
  {
    /// <summary>
    /// Calibration target type
    /// </summary>
    CalibrationTargetTypes CalibrationTargetType { get; }
    /// <summary>
    /// is the target tryed to be detected?
    /// </summary>
    bool Detecting { get; }
    /// <summary>
    /// Returns an instance of DetectedTarget (which is defined for each target accordingly). Tries
    /// to find low-quality detection to be as fast as possible.
    /// </summary>
    /// <param name="image">The image.</param>
    IDetectedTarget FastDetectTarget(Mat image);
    /// <summary>
    /// Returns an instance of Target (which is defined for each target accordingly)
    /// </summary>
    /// <param name="image">The image.</param>
    IDetectedTarget DetectTarget(Mat image);

    // position of individual elements in 3d real world space
    /// <summary>
    /// positions of target points in real world coordinates
    /// </summary>
    Point3f[] PhysicalPoints { get; }
    /// <summary>
    /// positions of target points in real world coordinates
    /// </summary>
    Point3f[,] PhysicalPointsGrid { get; }
    /// <summary>
    /// positions of target points in real world coordinates in 2d patternspace without a 3rd dimension
    /// </summary>
    Point2f[] PhysicalPoints2D { get; }

    /// <summary>
    /// Size of the target
    /// </summary>
    Size PatternSize { get; }

    /// <summary>
    /// The width.
    /// </summary>
    int PatternWidth { get; set; }

    /// <summary>
    /// The height.
    /// </summary>
    int PatternHeight { get; set; }

    /// <summary>
    /// Distance between two marks on the target [mm]
    /// </summary>
    float ElementDistance { get; set; }

    // coordinate System of the target
    /// <summary>
    /// The coordinate system.
    /// </summary>
    Point3f[] CoordinateSystem { get; }

    /// <summary>
    /// creates an image of a detectiontarget based on calibration point positions
    /// </summary>
    /// <param name="detectionimage">Image of the target</param>
    /// <param name="detectionpositions">detection positions</param>
    Mat DrawTarget(Mat detectionimage, Point2f[] detectionpositions);

    /// <summary>
    /// Creates and image of the target that can be printed.
    /// </summary>
    /// <param name="pixelwidth">Width of image</param>
    /// <param name="pixelheight">height of image</param>
    Mat GeneratePrintImage(int pixelwidth, int pixelheight);
  }
}
