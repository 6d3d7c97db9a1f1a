namespace ELVIFEN.GeneralPhotometry
{
    /// <summary>
    /// Angle list of the azimuth (plane) axis of a system of planes, whose angles go round the
    /// circle.
    /// </summary>
    public class CircularAngleList : AngleList
    {
        /// <summary>
        /// count angles evenly from start to stop, both included.
        /// </summary>
        public CircularAngleList(double start, double stop, int count)
            : base(start, stop, count)
        {
        }

        /// <summary>
        /// The given angles, normalised to one turn: to (-180, 180] with signedAngles, else to
        /// [0, 360).
        /// </summary>
        public CircularAngleList(System.Collections.Generic.IEnumerable<double> angles, bool signedAngles)
            : base(System.Linq.Enumerable.Select(angles, a => Normalise(a, signedAngles)))
        {
        }

        private static double Normalise(double angle, bool signedAngles)
        {
            double a = angle % 360.0;
            if (a < 0) a += 360.0;
            if (signedAngles && a > 180.0) a -= 360.0;
            return a;
        }
    }
}
