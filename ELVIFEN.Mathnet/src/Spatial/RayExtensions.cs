using System;
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;

namespace ELVIFEN.Mathnet.Spatial
{
    public static class RayExtensions
    {
        /// <summary>
        /// Rotates a ray around a vector
        /// </summary>
        /// <param name="ray"></param>
        /// <param name="aboutVector"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Ray3D Rotate(this Ray3D ray, Vector3D aboutVector, Angle angle)
        {
            // Normalizing a zero vector gives no usable axis.
            var unitvector = aboutVector.Normalize();
            return Rotate(ray, unitvector, angle);
        }

        /// <summary>
        /// Rotates a ray around a vector
        /// </summary>
        /// <param name="ray"></param>
        /// <param name="aboutVector"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Ray3D Rotate(this Ray3D ray, UnitVector3D aboutVector, Angle angle)
        {
            // The through point is rotated about the axis through the origin, not about the ray
            // itself.
            var throughPoint = ray.ThroughPoint.Rotate(aboutVector, angle);
            var direction = ray.Direction.Rotate(aboutVector, angle);
            return new Ray3D(throughPoint, direction);
        }
    }
}
