using OpenCvSharp;
using System.Linq;

namespace ELVIFEN.Camera.Calibration.Targets
{
  /// <summary>
  /// interface of a detected target. defines basic members for a detected target, which the calibration returns upon a target detection trial.
  /// </summary>
  public interface IDetectedTarget
  {
    /// <summary>
    /// Name of the target
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Was the target detected?
    /// </summary>
    bool Detected { get; }

    /// <summary>
    /// Image of the detected target
    /// </summary>
    Mat Image { get; set; }

    /// <summary>
    /// The calibration target used for detection
    /// </summary>
    ICalibrationTarget CalibrationTarget { get; }

    /// <summary>
    /// Detected target points in the 2d image
    /// </summary>
    Point2f[] Positions { get; }
    /// <summary>
    /// Detected target points in the 2d image
    /// </summary>
    Point2f[,] PositionsGrid { get; }

    /// <summary>
    /// Undistorted detected targe points in the 2d image
    /// </summary>
    Point2f[] UndistortedPositions { get; }
    /// <summary>
    /// Undistorted detected targe points in the 2d image
    /// </summary>
    Point2f[,] UndistortedPositionsGrid { get; }

    /// <summary>
    /// methods for showing the detected point in the target image
    /// </summary>
    /// <returns></returns>
    Mat GetTargetImage();

    /// <summary>
    /// Creates an undistorted image based on the <see cref="Image"/> and the calibration data from <see cref="CameraCalibrationResult"/>.
    /// </summary>
    /// <returns>
    /// The undistorted image.
    /// </returns>
    Mat GetUndistortedImage();

    /// <summary>
    /// Creates an undistorted raw image based on the <see cref="Image"/> and the calibration data from <see cref="CameraCalibrationResult"/>.
    /// </summary>
    /// <returns>
    /// The undistorted image.
    /// </returns>
    Mat GetUndistortedRawImage();

    /// <summary>
    /// Translation of the target in 3D based on the translation vectors calculated in cv2.solvePNP
    /// </summary>
    double[] Translation { get; set; }

    /// <summary>
    /// Rotation of the target in 3D based on the rotation vectors calculated in cv2.solvePNP
    /// </summary>
    double[] Rotation { get; set; }

    /// <summary>
    /// Rotation of the target in 3D in degrees
    /// </summary>
    double[] RotationAngles { get; }

    /// <summary>
    /// Used to show how the positions are distorted and undistorted
    /// </summary>
    CameraCalibrationResult CameraCalibrationResult { get; set; }

    /// <summary>
    /// Raw image of the detected target
    /// </summary>
    object RawImage { get; set; }
  }
}
