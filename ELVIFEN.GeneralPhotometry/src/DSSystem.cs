namespace ELVIFEN.GeneralPhotometry
{
    /// <summary>
    /// Turntable (Drehscheibe) system of the screen photometry: a vehicle stands on a turntable
    /// in front of a wall (screen) that is perpendicular to the turntable's zero direction. A
    /// headlamp position is given relative to the turntable centre: a along the zero direction
    /// (towards the wall), b to the side, c in height.
    /// </summary>
    public static class DSSystem
    {
        /// <summary>
        /// Turns the headlamp position (a, b) about the turntable centre by the turntable angle
        /// <paramref name="D"/> plus the vehicle's angular offset <paramref name="carOffsetD"/>
        /// (degrees, counter-clockwise seen from above) and gives the headlamp's distance to the
        /// wall, which stands <paramref name="screendistanceToOrigin"/> from the centre, and its
        /// offsets on the wall from the point straight ahead of the centre: offsetx sideways
        /// (turned b), offsety in height (c). E.g. D = 0, a = 2, b = 0.5, c = 0.7 and a wall at 25
        /// give 23, 0.5 and 0.7.
        /// </summary>
        public static void ComputeWallOffsetDistance(double D, double carOffsetD, double a, double b, double c, double screendistanceToOrigin,
            out double screendistanceToHeadlamp, out double offsetx, out double offsety)
        {
            global::Tools.Math.Geometrie.TurnVector(a, b, D + carOffsetD, out double turnedA, out double turnedB, false);
            screendistanceToHeadlamp = screendistanceToOrigin - turnedA;
            offsetx = turnedB;
            offsety = c;
        }
    }
}
