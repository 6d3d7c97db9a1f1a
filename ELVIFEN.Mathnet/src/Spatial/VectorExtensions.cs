/*
 * Bridges MathNet.Spatial Vector2D and Vector3D with Math.NET Numerics Vector<double> and plain
 * double arrays, and adds lengths, angles, planar rotation and component sums. Angles go in and
 * come out in degrees, converted with 180/π. FromVector reads components through the Numerics
 * GetX, GetY and GetZ extensions, which return 0 for positions the source vector lacks.
 */
using System;
using System.Linq;
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;
using MathNet.Numerics.LinearAlgebra;
using ELVIFEN.Mathnet.Numerics;


namespace ELVIFEN.Mathnet.Spatial
{
    public static class VectorExtensions
    {
        private static Vector3D _nullVector3D;
        public static Vector3D NullVector3D => _nullVector3D;

        /// <summary>
        /// Converts MathDotnetVector3D obcect to Vector<double> object
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static Vector<double> GetVector(this Vector3D vector)
        {
            return new MathNet.Numerics.LinearAlgebra.Double.DenseVector(new double[] { vector.X, vector.Y, vector.Z });
        }

        /// <summary>
        /// Converts Vector to Vector3D object
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static Vector3D FromVector(this Vector<double> vector)
        {
            // A two-element vector [1, 2] becomes (1, 2, 0); elements after the third are dropped.
            return new Vector3D(vector.GetX(), vector.GetY(), vector.GetZ());
        }


        /// <summary>
        /// Gets the 3D angle between two Vector3D elements
        /// </summary>
        /// <param name="vector1"></param>
        /// <param name="vector2"></param>
        /// <returns></returns>
        public static double GetAngleBetweenVectors(Vector3D vector1, Vector3D vector2)
        {

            // The angle is acos of the dot product over the length product; for (1,0,0) and
            // (0,2,0) the dot product is 0, so acos gives π/2 and the result is 90.
            var lengthproduct = (vector1.GetLength() * vector2.GetLength());
            var dotproduct = (vector1.X * vector2.X) + (vector1.Y * vector2.Y) + (vector1.Z * vector2.Z);
            var division = dotproduct / lengthproduct;
            var angle = Math.Acos(division);
            // NaN arises when a vector has zero length (0/0) or rounding pushes the ratio outside
            // [-1, 1]; such cases return 0.
            if (double.IsNaN(angle))
                return 0;
            else
                return (180 / Math.PI) * angle;
        }


        /// <summary>
        /// Gets the direction angle
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static double GetAngle(this Vector2D vector)
        {
            // Atan2 covers all four quadrants, so results run from -180 to 180; (0, 1) gives 90
            // and (-1, 0) gives 180.
            return (180 / Math.PI) * Math.Atan2(vector.Y, vector.X);
        }

        /// <summary>
        /// Gets the length of the vector
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static double GetLength(this Vector2D vector)
        {
            return Math.Sqrt((vector.X * vector.X) + (vector.Y * vector.Y));
        }

        /// <summary>
        /// Gets the length of the vector
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static double GetLength(this Vector3D vector)
        {
            return Math.Sqrt((vector.X * vector.X) + (vector.Y * vector.Y) + (vector.Z * vector.Z));
        }

        public static Vector2D Rotate(this Vector2D point, double angle)
        {
            // Positive angles turn counterclockwise; rotating (1, 0) by 90 yields about (0, 1),
            // with x left as a tiny rounding residue rather than exact zero.
            double convAngle = (Math.PI / 180) * angle;

            double xnew = (point.X * Math.Cos(convAngle)) - (point.Y * Math.Sin(convAngle));
            double ynew = (point.X * Math.Sin(convAngle)) + (point.Y * Math.Cos(convAngle));

            return new MathNet.Spatial.Euclidean.Vector2D(xnew, ynew);
        }

        public static Vector3D From3DDoubleArray(double[] array)
        {
            // Needs at least three elements or indexing throws; later elements are ignored.
            return new Vector3D(array[0], array[1], array[2]);
        }

        public static Vector2D From2DDoubleArray(double[] array)
        {
            return new Vector2D(array[0], array[1]);
        }


        /// <summary>
        /// Plain signed sum, so components can cancel; (1, -1, 0) sums to 0.
        /// </summary>
        public static double Sum(this Vector3D vector)
        {
            return vector.X + vector.Y + vector.Z;
        }

        public static double Sum(this Vector2D vector)
        {
            return vector.X + vector.Y;
        }

        public static Vector2D ComputeRelativeCoordinate(this Vector3D vector)
        {
            // x and y are scaled by x + y + z: (2, 3, 5) gives (0.2, 0.3); a zero sum yields
            // infinities or NaN instead of throwing.
            var norm = Sum(vector);
            var result = new Vector2D(vector.X / norm, vector.Y / norm);
            return result;
        }

        public static Vector2D ComputeRelativeCoordinate(this double[] vector)
        {
            // Sums every array element through LINQ, not only the first three: [1, 1, 2] gives
            // (0.25, 0.25), and an empty array throws when reading vector[0].
            var norm = vector.Sum();
            var result = new Vector2D(vector[0] / norm, vector[1] / norm);
            return result;
        }

        /// <summary>
        /// Converts Vector3D to double[3] array
        /// </summary>
        /// <param name="vector"></param> 
        /// <returns></returns>
        public static double[] ToArray(this Vector3D vector)
        {
            return new double[] { vector.X, vector.Y, vector.Z };
        }

        /// <summary>
        /// Converts Vector2D to double[2] array
        /// </summary>
        /// <param name="vector"></param> 
        /// <returns></returns>
        public static double[] ToArray(this Vector2D vector)
        {
            return new double[] { vector.X, vector.Y };
        }
    }
}
