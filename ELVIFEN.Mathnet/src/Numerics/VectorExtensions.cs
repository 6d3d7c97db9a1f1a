using System;
using MathNet.Numerics.LinearAlgebra;
using ELVIFEN.Mathnet.Numerics;
using ELVIFEN.Tools.Math.Geometry;

namespace ELVIFEN.Mathnet.Numerics
{
    /// <summary>
    /// A Vector Extensions class
    /// There are already the extensions VectorExtensions.Get..();
    /// You should use them instead of the non-extended methods.
    /// </summary>
    public static class VectorExtensions
    {
        /// <summary>
        /// Returns the cross-product of two vector
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static Vector<double> CrossProduct(Vector<double> a, Vector<double> b)
        {
            // outerproduct is computed but not used in the result.
            var outerproduct = Vector<double>.OuterProduct(a, b);
            // Only the first three components are read, so both vectors need at least three
            // elements.
            var x = (a[1] * b[2]) - (a[2] * b[1]);
            var y = (a[2] * b[0]) - (a[0] * b[2]);
            var z = (a[0] * b[1]) - (a[1] * b[0]);
            return new MathNet.Numerics.LinearAlgebra.Double.DenseVector(new double[] { x, y, z });
        }

        /// <summary>
        /// Returns the dot-product of two vectors
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static double DotProduct(Vector<double> a, Vector<double> b)
        {
            // Only the first three components count.
            return (a[0] * b[0]) + (a[1] * b[1]) + (a[2] * b[2]);
        }

        /// <summary>
        /// Returns the angle between two vectors in Radians
        /// </summary>
        /// <param name="vector1"></param>
        /// <param name="vector2"></param>
        /// <returns></returns>
        public static double IntersectionAngleRad(Vector<double> vector1, Vector<double> vector2)
        {
            var dotp = vector1.DotProduct(vector2);
            var divider = vector1.L2Norm() * vector2.L2Norm();
            // Returns 0 when either vector has zero length, which would otherwise give NaN.
            if (divider == 0)
                return 0;
            // A rounding error can push the quotient slightly past 1 or -1, and then Acos returns
            // NaN.
            return Math.Acos(dotp / divider);
        }

        public static double IntersectionAngleDeg(Vector<double> vector1, Vector<double> vector2)
        {
            return (180 / Math.PI) * IntersectionAngleRad(vector1, vector2);
        }

        /// <summary>
        /// Gets the x from a vector
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static double GetX(this Vector<double> vector)
        {
            // Missing components read as 0, so a 2D vector acts as if it had z = 0.
            if (vector.Count > 0)
                return vector[0];
            return 0;
        }

        /// <summary>
        /// Gets the y from a vector
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static double GetY(this Vector<double> vector)
        {
            if (vector.Count > 1)
                return vector[1];
            return 0;
        }

        /// <summary>
        /// Gets the z from a vector
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static double GetZ(this Vector<double> vector)
        {
            if (vector.Count > 2)
                return vector[2];
            return 0;
        }

        /// <summary>
        /// Gets the vector as a double array containing the x,y,z values in the corresponding order
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static double[] GetArray(this Vector<double> vector)
        {
            // Copies every element, however many the vector holds.
            var result = new double[vector.Count];
            for (var i = 0; i < vector.Count; i++)
                result[i] = vector[i];
            return result;
        }

        /// <summary>
        /// Gets a vector from x and y and z
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public static Vector<double> FromXYZ(double x, double y, double z)
        {
            return new MathNet.Numerics.LinearAlgebra.Double.DenseVector(new double[] { x, y, z });
        }

        /// <summary>
        /// Calculates the angle between two vectors in degrees
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>

        public static double AngleTo(Vector<double> a, Vector<double> b)
        {
            // There is no zero length guard here, so a zero vector yields NaN.
            var x = Math.Acos(DotProduct(a, b) / (a.L2Norm() * b.L2Norm()));
            return Trigonometry.Degree(x);
        }

        /// <summary>
        /// Gets a vector from an array containing x,y and z (for 2D use a 3 dimensional array with only non zeroes in the first two columns)
        /// </summary>
        /// <param name="xyz"></param>
        /// <returns></returns>
        public static Vector<double> FromXYZ(double[] xyz)
        {
            // The vector takes the array's length, so a two element array gives a 2D vector.
            return new MathNet.Numerics.LinearAlgebra.Double.DenseVector(xyz);
        }

        public static Vector<double> RotateX(this Vector<double> vector, double angle)
        {
            return Rotate(vector, Axis.X, angle);
        }

        public static Vector<double> RotateY(this Vector<double> vector, double angle)
        {
            return Rotate(vector, Axis.Y, angle);
        }

        public static Vector<double> RotateZ(this Vector<double> vector, double angle)
        {
            return Rotate(vector, Axis.Z, angle);
        }

        /// <summary>
        /// Rotates a vector around an axis (x,y,z) assuming that the vector belongs to the cartesian coordinate system
        /// </summary>
        /// <param name="vector"></param>
        /// <param name="axis"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Vector<double> Rotate(this Vector<double> vector, Axis axis, double angle)
        {
            // Angle is in degrees; only the Build methods take radians.
            double rad = (Math.PI / 180) * angle;
            // The identity matrix is kept when the axis value is outside X, Y and Z.
            var Rmatrix = new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            switch (axis)
            {
                case Axis.X:
                    Rmatrix = BuildRxRad(rad);
                    break;
                case Axis.Y:
                    Rmatrix = BuildRyRad(rad);
                    break;
                case Axis.Z:
                    Rmatrix = BuildRzRad(rad);
                    break;
            }
            return Rotate(vector, Rmatrix);
        }

        /// <summary>
        /// Rotates a vector around an axis assuming that the vector belongs to the cartesian coordinate system
        /// </summary>
        /// <param name="vector"></param>
        /// <param name="axis"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Vector<double> Rotate(this Vector<double> vector, Vector<double> axis, double angle)
        {
            // The identity matrix is overwritten straight away by BuildFreeRad.
            double rad = (Math.PI / 180) * angle;
            var Rmatrix = new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            Rmatrix = VectorExtensions.BuildFreeRad(axis, rad);
            return Rotate(vector, Rmatrix);
        }


        /// <summary>
        /// rotates a Vector around an Axis given the corresponding rotation amtrix (3x3)
        /// </summary>
        /// <param name="vector"></param>
        /// <param name="rotationmatrix"></param>
        /// <returns></returns>
        public static Vector<double> Rotate(this Vector<double> vector, double[,] rotationmatrix)
        {
            // The matrix multiplies a column vector; a missing z reads as 0, and the result always
            // has three components.
            var x = (vector.GetX() * rotationmatrix[0, 0]) + (vector.GetY() * rotationmatrix[0, 1]) + (vector.GetZ() * rotationmatrix[0, 2]);
            var y = (vector.GetX() * rotationmatrix[1, 0]) + (vector.GetY() * rotationmatrix[1, 1]) + (vector.GetZ() * rotationmatrix[1, 2]);
            var z = (vector.GetX() * rotationmatrix[2, 0]) + (vector.GetY() * rotationmatrix[2, 1]) + (vector.GetZ() * rotationmatrix[2, 2]);
            return new MathNet.Numerics.LinearAlgebra.Double.DenseVector(new double[] { x, y, z });
        }


        /// <summary>
        /// Gets the rotation matrix around an arbitrary axis for an angle (in Radians)
        /// </summary>
        /// <param name="axis">The vector identifying the rotation axis</param>
        /// <param name="radangle">the rotation angle in radians</param>
        /// <returns></returns>
        public static double[,] BuildFreeRad(Vector<double> axis, double radangle)
        {
            var mat = axis;
            // An exact comparison, so a nearly unit axis is normalized again with no harm.
            if (axis.L2Norm() != 1)
            {
                // A zero length axis makes this division produce NaN entries.
                mat = axis.Normalize(2);
            }
            double c = Math.Cos(radangle);
            double s = Math.Sin(radangle);

            var rotMatrix = new double[3, 3];

            // Rodrigues' rotation matrix for a unit axis; the positive angle turns
            // counter-clockwise looking down the axis.
            rotMatrix[0, 0] = (mat[0] * mat[0] * (1 - c)) + c;
            rotMatrix[0, 1] = (mat[0] * (mat[1]) * (1 - c)) - ((mat[2]) * s);
            rotMatrix[0, 2] = (mat[0] * (mat[2]) * (1 - c)) + ((mat[1]) * s);

            rotMatrix[1, 0] = ((mat[1]) * (mat[0]) * (1 - c)) + (mat[2] * s);
            rotMatrix[1, 1] = ((mat[1]) * (mat[1]) * (1 - c)) + c;
            rotMatrix[1, 2] = ((mat[1]) * (mat[2]) * (1 - c)) - (mat[0] * s);

            rotMatrix[2, 0] = ((mat[2]) * (mat[0]) * (1 - c)) - ((mat[1]) * s);
            rotMatrix[2, 1] = ((mat[2]) * (mat[1]) * (1 - c)) + ((mat[0]) * s);
            rotMatrix[2, 2] = ((mat[2]) * (mat[2]) * (1 - c)) + c;

            return rotMatrix;
        }

        /// <summary>
        /// Gets the rotation matrix around the X axis for an angle in Radians
        /// </summary>
        /// <param name="rad">the rotation angle in radians</param>
        /// <returns></returns>
        public static double[,] BuildRxRad(double rad)
        {
            var rotMatrix = new double[3, 3];
            rotMatrix[0, 0] = 1;
            rotMatrix[0, 1] = 0;
            rotMatrix[0, 2] = 0;
            rotMatrix[1, 0] = 0;
            rotMatrix[1, 1] = Math.Cos(rad);
            // Rotation by 90 degrees takes the y axis to the z axis.
            rotMatrix[1, 2] = -Math.Sin(rad);
            rotMatrix[2, 0] = 0;
            rotMatrix[2, 1] = Math.Sin(rad);
            rotMatrix[2, 2] = Math.Cos(rad);
            return rotMatrix;
        }

        /// <summary>
        /// Gets the rotation matrix around Y axis for an angle in Radians
        /// </summary>
        /// <param name="rad">the rotation angle in radians</param>
        /// <returns></returns>
        public static double[,] BuildRyRad(double rad)
        {
            var rotMatrix = new double[3, 3];
            rotMatrix[0, 0] = Math.Cos(rad);
            rotMatrix[0, 1] = 0;
            // The sine signs are mirrored compared with X and Z, so 90 degrees takes z to x.
            rotMatrix[0, 2] = Math.Sin(rad);
            rotMatrix[1, 0] = 0;
            rotMatrix[1, 1] = 1;
            rotMatrix[1, 2] = 0;
            rotMatrix[2, 0] = -Math.Sin(rad);
            rotMatrix[2, 1] = 0;
            rotMatrix[2, 2] = Math.Cos(rad);
            return rotMatrix;
        }

        /// <summary>
        /// Gets the rotation matrix around Z axis for an angle in Radians
        /// </summary>
        /// <param name="rad">the rotation angle in radians</param>
        /// <returns></returns>
        public static double[,] BuildRzRad(double rad)
        {
            var rotMatrix = new double[3, 3];
            rotMatrix[0, 0] = Math.Cos(rad);
            // Rotation by 90 degrees takes the x axis to the y axis.
            rotMatrix[0, 1] = -Math.Sin(rad);
            rotMatrix[0, 2] = 0;
            rotMatrix[1, 0] = Math.Sin(rad);
            rotMatrix[1, 1] = Math.Cos(rad);
            rotMatrix[1, 2] = 0;
            rotMatrix[2, 0] = 0;
            rotMatrix[2, 1] = 0;
            rotMatrix[2, 2] = 1;
            return rotMatrix;
        }
    }
}
