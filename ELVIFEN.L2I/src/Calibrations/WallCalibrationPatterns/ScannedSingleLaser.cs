/*
 * Computes where a single laser, stepped over a rectangular grid of directions, hits the wall, and
 * the beam angle of each grid position. The first read of PhysicalPoints fills both the 3D and 2D
 * caches together. PhysicalPoints2D and the corner and rectangle properties read through those
 * caches. All inputs are get-only, so the cached points match them for the object's lifetime,
 * while PointAngles builds a new array on each read.
 */
using System;
using OpenCvSharp;

namespace ELVIFEN.L2I.Calibrations.WallCalibrationPatterns
{
    /// <summary>
    /// A single laser beam scanned over a grid of directions: PatternWidth x PatternHeight
    /// positions, pointspacing degrees apart horizontally and linespacing degrees apart
    /// vertically, around the centre indices, hitting a wall at Distance (m). Geometry as
    /// <see cref="DOELaserPattern"/> with separate steps.
    /// </summary>
    public class ScannedSingleLaser : IWallCalibrationTarget
    {
        public ScannedSingleLaser(int patternwidth, int patternheight, int hcenterindex, int vcenterindex, float pointspacing, float linespacing, float distance)
        {
            PatternWidth = patternwidth;
            PatternHeight = patternheight;
            HCenterIndex = hcenterindex;
            VCenterIndex = vcenterindex;
            PointSpacing = pointspacing;
            LineSpacing = linespacing;
            Distance = distance;
        }

        public WallCalibrationTargetTypes CalibrationTargetType => WallCalibrationTargetTypes.ScannedSingleLaser;
        public double Distance { get; }
        public int PatternWidth { get; }
        public int PatternHeight { get; }
        public Size PatternSize => new Size(PatternWidth, PatternHeight);
        public int PatternCount => PatternWidth * PatternHeight;
        public int HCenterIndex { get; }
        public int VCenterIndex { get; }
        public float PointSpacing { get; }
        public float LineSpacing { get; }

        private Point3f[,] _physicalPoints;
        private Point2f[,] _physicalPoints2D;

        public Point3f[,] PhysicalPoints
        {
            get
            {
                // The 2D cache is filled only here, alongside the 3D one, which is why
                // PhysicalPoints2D calls this getter instead of computing anything itself.
                if (_physicalPoints == null)
                {
                    _physicalPoints = new Point3f[PatternWidth, PatternHeight];
                    _physicalPoints2D = new Point2f[PatternWidth, PatternHeight];
                    for (var h = 0; h < PatternWidth; h++)
                    {
                        for (var v = 0; v < PatternHeight; v++)
                        {
                            // Offsets from the centre indices become angles in radians; positions
                            // left or above the centre give negative angles.
                            var ha = (h - HCenterIndex) * PointSpacing * (Math.PI / 180);
                            var va = (v - VCenterIndex) * LineSpacing * (Math.PI / 180);
                            // The direction (sin ha, sin va, cos va·cos ha) is scaled so its z
                            // equals Distance. Example: PointSpacing 2, h − HCenterIndex = 3, v at
                            // centre gives ha = 6°, z ≈ 0.9945, X ≈ 0.1051 m at 1 m.
                            var z = Math.Cos(va) * Math.Cos(ha);
                            _physicalPoints2D[h, v] = new Point2f((float)(Math.Sin(ha) * Distance / z), (float)(Math.Sin(va) * Distance / z));
                            _physicalPoints[h, v] = new Point3f(_physicalPoints2D[h, v].X, _physicalPoints2D[h, v].Y, (float)Distance);
                        }
                    }
                }
                return _physicalPoints;
            }
        }

        public Point2f[,] PhysicalPoints2D
        {
            get
            {
                if (_physicalPoints2D == null)
                {
                    // Reading PhysicalPoints fills both caches; the value itself is discarded.
                    _ = PhysicalPoints;
                }
                return _physicalPoints2D;
            }
        }

        /// <summary>
        /// Corners go [0,0], [W−1,0], [W−1,H−1], [0,H−1] around the grid; PhysicalWallRect takes
        /// entries 0 and 2 as opposite corners.
        /// </summary>
        public Point3f[] OuterPhysicalPoints => new Point3f[] { PhysicalPoints[0, 0], PhysicalPoints[PatternWidth - 1, 0], PhysicalPoints[PatternWidth - 1, PatternHeight - 1], PhysicalPoints[0, PatternHeight - 1] };

        public Point2f[] OuterPhysicalPoints2D => new Point2f[] { PhysicalPoints2D[0, 0], PhysicalPoints2D[PatternWidth - 1, 0], PhysicalPoints2D[PatternWidth - 1, PatternHeight - 1], PhysicalPoints2D[0, PatternHeight - 1] };

        /// <summary>
        /// Origin is corner [0,0]; width and height are absolute differences to the opposite
        /// corner.
        /// </summary>
        public Rect2f PhysicalWallRect => new Rect2f(OuterPhysicalPoints[0].X, OuterPhysicalPoints[0].Y, Math.Abs(OuterPhysicalPoints[2].X - OuterPhysicalPoints[0].X), Math.Abs(OuterPhysicalPoints[2].Y - OuterPhysicalPoints[0].Y));

        public Point2f[,] PointAngles
        {
            get
            {
                var angles = new Point2f[PatternWidth, PatternHeight];
                for (var h = 0; h < PatternWidth; h++)
                    for (var v = 0; v < PatternHeight; v++)
                        angles[h, v] = new Point2f(PointSpacing * (h - HCenterIndex), -LineSpacing * (v - VCenterIndex));
                return angles;
            }
        }

        /// <summary>
        /// For a 5 x 5 grid the search accepts 23.75 to 27.5 points.
        /// </summary>
        public double mintol => 0.95;
        public double maxtol => 1.1;
        public int searchblocksize => -1;
    }
}
