/*
 * Each point gets w = 1, is multiplied by the matrix and divided by the resulting w; the
 * Raytracing.Vector overload takes the same path through its DenseVector.
 */
using MathNet.Numerics.LinearAlgebra;

namespace ELVIFEN.GeneralPhotometry
{
    /// <summary>
    /// Applies homogeneous 4x4 transforms to 3D vectors.
    /// </summary>
    public static class CoordinateTransformation
    {
        public static Raytracing.Vector Transform(Vector<double> vector, Matrix<double> transform)
        {
            // w = 1 lets the matrix's translation column move the vector, so it acts as a point.
            var h = Vector<double>.Build.DenseOfArray(new[] { vector[0], vector[1], vector[2], 1.0 });
            var r = transform * h;
            // With a last matrix row of (0, 0, 0, 1), r[3] is 1 and this division changes nothing.
            return new Raytracing.Vector(r[0] / r[3], r[1] / r[3], r[2] / r[3]);
        }

        public static Raytracing.Vector Transform(Raytracing.Vector vector, Matrix<double> transform)
        {
            return Transform(vector.DenseVector, transform);
        }
    }
}
