namespace ELVIFEN.L2I.Calibrations
{
    /// <summary>
    /// Kinds of wall calibration patterns.
    /// </summary>
    public enum WallCalibrationTargetTypes
    {
        DOELaserPattern,
        LORBEVIA9Points,
        LORBEVIA12Points,
        ScannedSingleLaser,
        EightPointsWithoutCenter
    }
}
