namespace Tools.Lighting.Quantities
{
    /// <summary>
    /// Illuminance (lx) of a point source by the photometric distance law E = I / d², with the
    /// distance d in meters.
    /// </summary>
    public static class Illuminance
    {
        /// <summary>Factor from lx at <paramref name="distance"/> to cd: d².</summary>
        public static double LuxToCandelaFactor(Length distance)
        {
            return distance.Meters * distance.Meters;
        }

        /// <summary>
        /// Factor that turns lx measured at <paramref name="sourceDistance"/> into lx at
        /// <paramref name="targetDistance"/>: (source / target)², e.g. 10 m to 25 m gives 0.16.
        /// </summary>
        public static double DistanceConversionFactor(Length sourceDistance, Length targetDistance)
        {
            double ratio = sourceDistance.Meters / targetDistance.Meters;
            return ratio * ratio;
        }

        /// <summary>lx at <paramref name="distance"/> meters of a source of the given cd.</summary>
        public static double FromCandela(double candela, double distance)
        {
            return candela / (distance * distance);
        }

        /// <summary>lx measured at <paramref name="sourceDistance"/> converted to <paramref name="targetDistance"/> (meters).</summary>
        public static double ChangeDistance(double lux, double sourceDistance, double targetDistance)
        {
            return lux * DistanceConversionFactor(Length.FromMeters(sourceDistance), Length.FromMeters(targetDistance));
        }
    }
}
