namespace ELVIFEN.L2I.Calibrations.WallCalibrationPatterns
{
    /// <summary>
    /// A 3 x 3 point pattern whose centre point is missing (8 points), handled like the LORBEVIA
    /// patterns.
    /// </summary>
    public class EightPointsWithoutCenter : LORBEVIA9Points
    {
        public override int PatternWidth => 3;

        public override int PatternHeight => 3;

        public override int PatternCount => 8;

        public override WallCalibrationTargetTypes CalibrationTargetType => WallCalibrationTargetTypes.EightPointsWithoutCenter;
    }
}
