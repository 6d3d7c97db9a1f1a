namespace Tools.Lighting.Quantities
{
    /// <summary>Luminous intensity (cd) by the photometric distance law I = E · d², with d in meters.</summary>
    public static class LuminousIntensity
    {
        /// <summary>Factor from cd to lx at <paramref name="distance"/>: 1 / d².</summary>
        public static double CandelaToLuxFactor(Length distance)
        {
            return 1.0 / (distance.Meters * distance.Meters);
        }

        /// <summary>cd of a source that gives <paramref name="lux"/> at <paramref name="distance"/> meters.</summary>
        public static double FromLux(double lux, double distance)
        {
            return lux * distance * distance;
        }
    }
}
