using System;

namespace ELVIFEN.GeneralPhotometry.Raytracing
{
    /// <summary>
    /// A flat rectangular face (a wall) given by three corners; u runs from the top left to the
    /// top right corner, v from the top left to the bottom left corner.
    /// </summary>
    public class Surface
    {
        public Surface(Point topleft, Point topright, Point bottomleft)
        {
            TopLeftPoint = topleft;
            U = new Vector(topleft, topright);
            V = new Vector(topleft, bottomleft);
        }

        public Point TopLeftPoint { get; }

        private Vector U { get; }
        private Vector V { get; }

        /// <summary>
        /// Unit normal (u x v).
        /// </summary>
        public Vector Normal
        {
            get
            {
                var n = Vector.Cross(U, V);
                return n * (1.0 / n.Length);
            }
        }

        public Vector TopLeft() => (Vector)TopLeftPoint;
        public Vector TopRight() => (Vector)TopLeftPoint + U;
        public Vector BottomLeft() => (Vector)TopLeftPoint + V;
        public Vector BottomRight() => (Vector)TopLeftPoint + U + V;

        /// <summary>
        /// Position on the face: with relative, x and y are fractions of the edges; otherwise
        /// metres along them.
        /// </summary>
        public Vector GetVector(double x, double y, bool relative = true)
        {
            double fu = relative ? x : x / U.Length;
            double fv = relative ? y : y / V.Length;
            return (Vector)TopLeftPoint + U * fu + V * fv;
        }

        /// <summary>
        /// Relative (u, v) of a point in the plane of the face.
        /// </summary>
        public double[] GetUVfromPointInFace(Point point)
        {
            var d = new Vector(TopLeftPoint, point);
            return new[] { Vector.Dot(d, U) / U.LengthSquared, Vector.Dot(d, V) / V.LengthSquared };
        }

        /// <summary>
        /// Edge lengths [width, height] in metres.
        /// </summary>
        public double[] TryGetWidthLength()
        {
            return new[] { U.Length, V.Length };
        }
    }
}
