using System;

namespace ELVIFEN.GeneralPhotometry.Raytracing
{
    /// <summary>
    /// A half line from an origin in a direction.
    /// </summary>
    public class Ray
    {
        public Ray(Point origin, Vector direction)
        {
            Origin = origin;
            Direction = direction;
        }

        public Point Origin { get; }
        public Vector Direction { get; }

        /// <summary>
        /// Intersection with the plane of the surface; t is the ray parameter (in direction
        /// lengths). With onlyforward a hit behind the origin gives null, as does a parallel ray.
        /// </summary>
        public Point IntersectWith(Surface surface, out double t, bool onlyforward)
        {
            t = double.NaN;
            var n = surface.Normal;
            double denom = Vector.Dot(n, Direction);
            if (Math.Abs(denom) < 1e-15)
                return null;
            t = Vector.Dot(n, (Vector)surface.TopLeftPoint - (Vector)Origin) / denom;
            if (onlyforward && t < 0)
                return null;
            return (Point)((Vector)Origin + Direction * t);
        }
    }
}
