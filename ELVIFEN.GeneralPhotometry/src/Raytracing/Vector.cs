using System;

namespace ELVIFEN.GeneralPhotometry.Raytracing
{
    /// <summary>
    /// A 3D direction or displacement in metres.
    /// </summary>
    public class Vector
    {
        public Vector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector(double[] xyz) : this(xyz[0], xyz[1], xyz[2])
        {
        }

        /// <summary>
        /// The vector from one point to another.
        /// </summary>
        public Vector(Point from, Point to) : this(to.X - from.X, to.Y - from.Y, to.Z - from.Z)
        {
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double LengthSquared => X * X + Y * Y + Z * Z;

        public double Length => Math.Sqrt(LengthSquared);

        public double[] ToArray()
        {
            return new[] { X, Y, Z };
        }

        /// <summary>
        /// Each access builds a new DenseVector from a fresh array, so changes to it never reach
        /// this Vector.
        /// </summary>
        public MathNet.Numerics.LinearAlgebra.Double.DenseVector DenseVector => new MathNet.Numerics.LinearAlgebra.Double.DenseVector(ToArray());

        public static double Dot(Vector a, Vector b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        public static Vector Cross(Vector a, Vector b)
        {
            // Right-handed cross product, e.g. (1,0,0) × (0,1,0) = (0,0,1).
            return new Vector(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>
        /// Angle between two vectors in degrees.
        /// </summary>
        public static double AngleTo(Vector a, Vector b)
        {
            // Rounding can push the cosine slightly past ±1, where Acos returns NaN, so it is
            // clamped; a zero-length vector still gives NaN.
            double c = Dot(a, b) / (a.Length * b.Length);
            return Math.Acos(Math.Max(-1, Math.Min(1, c))) * 180.0 / Math.PI;
        }

        public static Vector operator -(Vector a, Vector b) => new Vector(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Vector operator +(Vector a, Vector b) => new Vector(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector operator *(Vector a, double f) => new Vector(a.X * f, a.Y * f, a.Z * f);

        public static explicit operator Point(Vector v) => new Point(v.X, v.Y, v.Z);

        public static explicit operator Vector(Point p) => new Vector(p.X, p.Y, p.Z);
    }
}
