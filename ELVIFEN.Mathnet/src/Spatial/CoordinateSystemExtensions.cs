using System.Linq;
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;
using MathNet.Numerics.LinearAlgebra;
using ELVIFEN.Mathnet.Numerics;


namespace ELVIFEN.Mathnet.Spatial
{
    public static class CoordinateSystemExtensions
    {
        /// <summary>
        /// Returned by ZeroPoint, so every caller sees the same origin value.
        /// </summary>
        static Point3D _zeropoint = new Point3D(0, 0, 0);
        /// <summary>
        /// Gets a zero point
        /// </summary>
        public static Point3D ZeroPoint => _zeropoint;

        /// <summary>
        /// Transforms a vector to the coordinate system
        /// </summary>
        /// <param name="cs"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Vector3D TransformToCoordSys(this CoordinateSystem cs, Vector3D source)
        {
            // The vector is passed through as a point and the transformed origin is subtracted, so only
            // the coordinate system's rotation is applied.
            return cs.TransformToCoordSys(new Point3D(source.X, source.Y, source.Z)) - cs.TransformToCoordSys(ZeroPoint);
        }

        /// <summary>
        /// Transforms a vector from the coordinate system
        /// </summary>
        /// <param name="cs"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Vector3D TransformFromCoordSys(this CoordinateSystem cs, Vector3D source)
        {
            // As in TransformToCoordSys, the vector is handled as a point and the transformed origin is
            // subtracted, so the translation is excluded.
            return cs.TransformFromCoordSys(new Point3D(source.X, source.Y, source.Z)) - cs.TransformFromCoordSys(ZeroPoint);
        }
    }
}
