namespace ELVIFEN.GeneralPhotometry.Raytracing
{
    /// <summary>
    /// A 3D position in metres.
    /// </summary>
    public class Point
    {
        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }
}
