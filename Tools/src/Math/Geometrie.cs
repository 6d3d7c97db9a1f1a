namespace Tools.Math
{
    /// <summary>Plane geometry helpers.</summary>
    public static class Geometrie
    {
        /// <summary>
        /// Turns the vector (<paramref name="x"/>, <paramref name="y"/>) by
        /// <paramref name="angleDegree"/> degrees about the origin, counter-clockwise, or clockwise
        /// if <paramref name="clockwise"/> is set; e.g. (1, 0) by 90° gives (0, 1).
        /// </summary>
        public static void TurnVector(double x, double y, double angleDegree, out double turnedX, out double turnedY, bool clockwise)
        {
            double angle = angleDegree * System.Math.PI / 180.0;
            if (clockwise)
                angle = -angle;
            double cos = System.Math.Cos(angle);
            double sin = System.Math.Sin(angle);
            turnedX = x * cos - y * sin;
            turnedY = x * sin + y * cos;
        }
    }
}
