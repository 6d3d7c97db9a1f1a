using OpenCvSharp;

namespace ELVIFEN.L2I.Calibrations
{
    /// <summary>
    /// A pattern of laser points projected onto the measurement wall, used to calibrate the wall
    /// geometry. Grids are indexed [column, row].
    /// </summary>
    public interface IWallCalibrationTarget
    {
        WallCalibrationTargetTypes CalibrationTargetType { get; }

        /// <summary>
        /// Distance from the projector to the wall in m.
        /// </summary>
        double Distance { get; }

        int PatternWidth { get; }
        int PatternHeight { get; }
        Size PatternSize { get; }
        int PatternCount { get; }
        int HCenterIndex { get; }
        int VCenterIndex { get; }

        /// <summary>
        /// Wall positions of the points in m.
        /// </summary>
        Point3f[,] PhysicalPoints { get; }
        Point2f[,] PhysicalPoints2D { get; }
        Point3f[] OuterPhysicalPoints { get; }
        Point2f[] OuterPhysicalPoints2D { get; }
        Rect2f PhysicalWallRect { get; }

        /// <summary>
        /// Angles of the points (horizontal, vertical) in degrees.
        /// </summary>
        Point2f[,] PointAngles { get; }

        /// <summary>
        /// Search tolerances of the point count (fractions of PatternCount) and block size for the
        /// laser point search (-1: automatic).
        /// </summary>
        double mintol { get; }
        double maxtol { get; }
        int searchblocksize { get; }
    }
}
