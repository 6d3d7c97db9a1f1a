using ELVIFEN.Camera.Calibration;
using ELVIFEN.L2I.Calibrations;

namespace TORDAVAN.UserClient.GOCL
{
    /// <summary>
    /// Four independently settable calibration results; the screen one is a
    /// WallGeometryCalibrationResult.
    /// </summary>
    public interface IHaveCameraScreenPhotometryHeadlampCalibrations
    {
        CameraCalibrationResult CameraCalibration { get; set; }
        WallGeometryCalibrationResult ScreenCalibration { get; set; }
        PhotometryCalibrationResult PhotometryCalibration { get; set; }
        HeadlampCalibrationResult HeadlampCalibration { get; set; }
    }
}
