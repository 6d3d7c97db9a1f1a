using System;
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;
using MathNet.Numerics.LinearAlgebra;
using ELVIFEN.Mathnet.Numerics;


namespace ELVIFEN.Mathnet.Spatial
{
    public static class PointExtensions
    {
        /// <summary>
        /// Gets the direction angle
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static double GetAngle(this Point2D vector)
        {
            // Result is in degrees within -180 to 180; (0,1) gives 90.
            return (180 / Math.PI) * Math.Atan2(vector.Y, vector.X);
        }

        /// <summary>
        /// Gets the lenght of the vector
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static double GetLength(this Point2D vector)
        {
            return Math.Sqrt((vector.X * vector.X) + (vector.Y * vector.Y));
        }

        /// <summary>
        /// Gets the lenght of the vector
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static double GetLength(this Point3D vector)
        {
            return Math.Sqrt((vector.X * vector.X) + (vector.Y * vector.Y) + (vector.Z * vector.Z));
        }

        /// <summary>
        /// Rotates counter-clockwise about the origin by an angle given in degrees.
        /// </summary>
        public static Point2D Rotate(this Point2D point, double angle)
        {
            // Converts degrees to radians for Math.Sin and Math.Cos; 90 gives about 1.5708.
            double convAngle = (Math.PI/180) * angle;

            // Both coordinates are computed from the original point before the new one is built.
            double xnew = (point.X * Math.Cos(convAngle)) - (point.Y * Math.Sin(convAngle));
            double ynew = (point.X * Math.Sin(convAngle)) + (point.Y * Math.Cos(convAngle));

            return new Point2D(xnew, ynew);
        }
    }
}
