using System.Drawing;

namespace Tools.General.Geometry
{
    /// <summary>
    /// Either a line segment from <see cref="P1"/> to <see cref="P2"/>, or a linear limit on the
    /// chromaticity plane (x, y, z = 1 − x − y) that keeps one side of a straight line:
    /// coordX: x ≤/≥ A·y + B; coordY: y ≤/≥ A·x + B; coordZ: z ≤/≥ A·x + B.
    /// </summary>
    public class StraightLineF
    {
        public enum xyzcoordtype
        {
            coordX,
            coordY,
            coordZ
        }

        public enum relationaltype
        {
            atMostEqual,
            atLeastEqual
        }

        public StraightLineF(PointF p1, PointF p2)
        {
            P1 = p1;
            P2 = p2;
            IsLimit = false;
        }

        public StraightLineF(xyzcoordtype coordinate, relationaltype relation, float a, float b)
        {
            Coordinate = coordinate;
            Relation = relation;
            A = a;
            B = b;
            IsLimit = true;
        }

        public PointF P1 { get; private set; }
        public PointF P2 { get; private set; }

        /// <summary>True for a linear limit, false for a segment.</summary>
        public bool IsLimit { get; private set; }
        public xyzcoordtype Coordinate { get; private set; }
        public relationaltype Relation { get; private set; }
        public float A { get; private set; }
        public float B { get; private set; }

        /// <summary>
        /// Signed distance-like value of a point from the limit line, positive on the side that the
        /// limit keeps and zero on the line.
        /// </summary>
        public double Keep(double x, double y)
        {
            double left, right;
            switch (Coordinate)
            {
                case xyzcoordtype.coordX:
                    left = x;
                    right = A * y + B;
                    break;
                case xyzcoordtype.coordY:
                    left = y;
                    right = A * x + B;
                    break;
                default:
                    left = 1 - x - y;
                    right = A * x + B;
                    break;
            }
            return Relation == relationaltype.atMostEqual ? right - left : left - right;
        }
    }
}
