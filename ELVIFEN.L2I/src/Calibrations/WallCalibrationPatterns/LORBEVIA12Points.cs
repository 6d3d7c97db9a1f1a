using OpenCvSharp;
using System;
using System.Collections.Generic;

namespace ELVIFEN.L2I.Calibrations.WallCalibrationPatterns
{
    /// <summary>
    /// 12 Points
    /// Stück 3, 5 Linien
    /// 1 obere Reihe mit 5 Punkten (von A31-A35), danach in Z-Form nach links, 2(A24) und 3. Reihe (A25-A21))
    /// </summary>
    public class LORBEVIA12Points : LORBEVIA9Points
    {
        /// <summary>
        /// PatternCount 12 is smaller than the 5 × 3 grid, so not every grid position holds a
        /// point.
        /// </summary>
        public override double mintol => 0.7;

        public override double maxtol => 1.1;

        public override int searchblocksize => 12;
        public override int PatternWidth => 5;

        public override int PatternHeight => 3;

        public override int PatternCount => 12;

        public override WallCalibrationTargetTypes CalibrationTargetType => WallCalibrationTargetTypes.LORBEVIA12Points;
        public LORBEVIA12Points()
        {

        }
        /// <summary>
        /// Keeps the raw angle/angle/distance data and theoretical height before sorting them into
        /// physical points and point angles.
        /// </summary>
        public LORBEVIA12Points(IEnumerable<Tuple<double, double, double>> HangleVangleDistance, double theo_height)
        {
            TheoHeight = theo_height;
            OriginalHVDistanceData = HangleVangleDistance;
            SortAngleAngleDistance(HangleVangleDistance, theo_height, out _physicalPoints, out _pointAngles);
        }

        public LORBEVIA12Points(IEnumerable<Point3f> physicalpoints)
        {
            SortPhysicalPoints(physicalpoints, out _physicalPoints, out _pointAngles);
        }
    }
}
