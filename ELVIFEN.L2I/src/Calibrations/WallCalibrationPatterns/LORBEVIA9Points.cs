/*
 * Describes a nine-point wall calibration target whose points are placed into a grid of 5 columns
 * by 3 rows. It is filled either from measured tuples of horizontal angle, vertical angle and
 * distance plus a height offset, or from points already given in wall coordinates. Both paths find
 * the bounding trapezoid of the points, let ClassifyPoints assign each point a grid cell, and
 * write PhysicalPoints and PointAngles through out parameters. Distance, PhysicalPoints2D and
 * PhysicalWallRect are derived lazily from PhysicalPoints and cached, while the outer corner
 * points are recomputed on each read. Grid size and tolerances are virtual, so a derived target
 * can change them.
 */
using log4net;
using ELVIFEN.GeneralPhotometry;
using ELVIFEN.Mathnet;
using ELVIFEN.OpenCVSharp;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Newtonsoft.Json;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ELVIFEN.L2I.Calibrations.WallCalibrationPatterns;

namespace ELVIFEN.L2I.Calibrations.WallCalibrationPatterns
{
    public class LORBEVIA9Points : IWallCalibrationTarget
    {
        /// <summary>
        /// The logger is named after the declaring type and records the exceptions swallowed by the
        /// two sorting methods.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public virtual double mintol => 0.5;
        public virtual double maxtol => 1.1;
        public virtual int searchblocksize => 12;
        public virtual int PatternWidth => 5;
        public virtual int PatternHeight => 3;
        public Size PatternSize => new Size(PatternWidth, PatternHeight);
        /// <summary>
        /// Fixed at 9 rather than derived from the 5 × 3 grid of 15 cells.
        /// </summary>
        public virtual int PatternCount => 9;
        public int HCenterIndex => (PatternWidth - 1) / 2;
        public int VCenterIndex => (PatternHeight - 1) / 2;


        private double _distance;
        /// <summary>
        /// 测试点到摄像头的距离, 单位m
        /// </summary>
        public double Distance
        {
            get
            {
                // Computed on first read while no positive value is stored, it averages Z over the
                // cells whose X + Y + Z is non-zero, which drops cells left at (0, 0, 0). For
                // example, filled depths of 9.0, 9.2 and 9.1 give 9.1. If no cell qualifies, the
                // result is 0 / 0, which is NaN; NaN is not <= 0, so it stays cached.
                if (_distance <= 0 && PhysicalPoints != null)
                {
                    List<Point3f> realPoints = PhysicalPoints.Cast<Point3f>().Where(p => (p.X + p.Y + p.Z) != 0).ToList();
                    _distance = realPoints.Select(p => p.Z).Sum() / (double)realPoints.Count;
                }
                return _distance;
            }
            private set
            {
                _distance = value;
            }
        }
        public double TheoHeight
        {
            get
            {
                return _theoHeight;
            }

            set
            {
                _theoHeight = value;
            }
        }
        private double _theoHeight;


        protected Point3f[,] _physicalPoints;

        /// <summary>
        /// 测试点物理坐标，单位为m, 以相机坐标系为基准，向右、向下、深度方向.以相机轴线和targetwall的交点为世界坐标系原点，向右为x正方向， 向下为Y正方向，远离相机方向为Z正方向
        /// </summary>
        [JsonProperty(Order = -2)]
        public Point3f[,] PhysicalPoints
        {
            get
            {
                return _physicalPoints;
            }
            private set
            {
                _physicalPoints = value;
            }
        }
        /// <summary>
        /// 外围角点物理坐标
        /// </summary>
        [JsonIgnore]
        public Point3f[] OuterPhysicalPoints {
            get {
                // Axis-aligned box around all 2D points, any default (0, 0) cells included, with
                // corners ordered max-max, min-max, min-min, max-min, all at depth Distance.
                var minX = (float)PhysicalPoints2D.Cast<Point2f>().Min(p => p.X);
                var maxX = (float)PhysicalPoints2D.Cast<Point2f>().Max(p => p.X);
                var minY = (float)PhysicalPoints2D.Cast<Point2f>().Min(p => p.Y);
                var maxY = (float)PhysicalPoints2D.Cast<Point2f>().Max(p => p.Y);
                return new Point3f[] {
                    new Point3f(maxX,maxY,(float)Distance),
                    new Point3f(minX,maxY,(float)Distance),
                    new Point3f(minX,minY,(float)Distance),
                    new Point3f(maxX,minY,(float)Distance)
                };
            }
        }

        [JsonIgnore]
        private Point2f[,] _physicalPoints2D;
        [JsonIgnore]
        public Point2f[,] PhysicalPoints2D
        {
            get
            {
                // Stays null until PhysicalPoints is set; once built, this copy is not rebuilt.
                if (_physicalPoints2D == null && PhysicalPoints != null)
                {
                    _physicalPoints2D = new Point2f[PatternWidth, PatternHeight];
                    for (var h = 0; h < PatternWidth; h++)
                    {
                        for (var v = 0; v < PatternHeight; v++)
                        {
                            _physicalPoints2D[h, v] = new Point2f(PhysicalPoints[h, v].X, PhysicalPoints[h, v].Y);
                        }
                    }
                }
                return _physicalPoints2D;
            }
        }

        [JsonIgnore]
        public Point2f[] OuterPhysicalPoints2D
        {
            get
            {
                // The same box and corner order as OuterPhysicalPoints, without the depth.
                var minX = (float)PhysicalPoints2D.Cast<Point2f>().Min(p => p.X);
                var maxX = (float)PhysicalPoints2D.Cast<Point2f>().Max(p => p.X);
                var minY = (float)PhysicalPoints2D.Cast<Point2f>().Min(p => p.Y);
                var maxY = (float)PhysicalPoints2D.Cast<Point2f>().Max(p => p.Y);
                return new Point2f[] {
                    new Point2f(maxX,maxY),
                    new Point2f(minX,maxY),
                    new Point2f(minX,minY),
                    new Point2f(maxX,minY)
                };
            }
        }
        private Rect2f _physicalWallRect;
        /// <summary>
        /// 与测试点2D 物理坐标相对应的2D外矩框，单位m
        /// </summary>
        public Rect2f PhysicalWallRect
        {
            get
            {
                // An all-zero Rect2f marks the value as not computed, so a box of zero size is
                // recomputed on every read. Corner 2 holds (minX, minY) and corner 0 holds (maxX,
                // maxY), so X in [-1.2, 1.2] and Y in [-0.5, 0.5] give a rect at (-1.2, -0.5) of
                // size 2.4 × 1.0.
                if (_physicalWallRect == default(Rect2f))
                {
                    var minX = OuterPhysicalPoints[2].X;
                    var minY = OuterPhysicalPoints[2].Y;
                    var w = (float)Math.Abs(OuterPhysicalPoints[0].X - OuterPhysicalPoints[2].X);
                    var h = (float)Math.Abs(OuterPhysicalPoints[0].Y - OuterPhysicalPoints[2].Y);
                    _physicalWallRect = new Rect2f(minX, minY, w, h);
                }
                return _physicalWallRect;
            }
            private set
            {
                _physicalWallRect = value;
            }
        }
      

        protected Point2f[,] _pointAngles;

        /// <summary>
        /// 测试点角度坐标，像素坐标系
        /// </summary>
        public Point2f[,] PointAngles
        {
            get
            {
                return _pointAngles;
            }
            private set
            {
                _pointAngles = value;
            }
        }
        public virtual WallCalibrationTargetTypes CalibrationTargetType
        {
            get
            {
                return WallCalibrationTargetTypes.LORBEVIA9Points;
            }
        }

        /// <summary>
        /// Keeps the input tuples exactly as passed to the constructor, nulls included.
        /// </summary>
        private IEnumerable<Tuple<double, double, double>> _originalHVDistanceData;
        public IEnumerable<Tuple<double, double, double>> OriginalHVDistanceData { get => _originalHVDistanceData; set => _originalHVDistanceData = value; }

        public LORBEVIA9Points()
        {
        }

        public LORBEVIA9Points(IEnumerable<Tuple<double, double, double>> HangleVangleDistance, double theo_height)
        {
            // TheoHeight is stored before sorting, but the sort takes the height as an argument;
            // Distance is not set here and is averaged later from the sorted points.
            TheoHeight = theo_height;
            OriginalHVDistanceData = HangleVangleDistance;
            SortAngleAngleDistance(HangleVangleDistance, theo_height, out _physicalPoints, out _pointAngles);
        }

        /// <summary>
        /// 目标点为墙上的点
        /// </summary>
        /// <param name="physicalpoints"></param>
        public LORBEVIA9Points(IEnumerable<Point3f> physicalpoints)
        {
            // On this path TheoHeight stays 0 and OriginalHVDistanceData stays null.
            SortPhysicalPoints(physicalpoints, out _physicalPoints, out _pointAngles);
        }
        /// <summary>
        /// 目标点为墙上的点
        /// </summary>
        /// <param name="physicalstartpoints"></param>
        /// <param name="physicalpoints"></param>
        /// <param name="pointangles"></param>
        protected void SortPhysicalPoints(IEnumerable<Point3f> physicalstartpoints, out Point3f[,] physicalpoints,  out Point2f[,] pointangles)
        {
            // The arrays are allocated before the try so that the out parameters are assigned even
            // when an exception is logged and swallowed; in that case they keep whatever cells
            // were filled before the failure.
            physicalpoints = new Point3f[PatternWidth, PatternHeight];
          
            pointangles = new Point2f[PatternWidth, PatternHeight];
            ISystemOfPlanes coordinateSys = new BBetaSystem();
            try
            {
                // Only X and Y take part in classification, and Z is recovered by looking the
                // original point up by its index.
                var physicalPoints2D = physicalstartpoints.Select(p => new Point2f(p.X, p.Y)).ToList();
                var outerPoints = physicalPoints2D.GetBoundingTrapezoid();
                var outSorted = physicalPoints2D.ClassifyPoints(outerPoints, PatternSize, 1);
                // physicalpoints is reallocated to the shape that ClassifyPoints returns, while
                // pointangles keeps its PatternWidth × PatternHeight shape.
                physicalpoints = new Point3f[outSorted.GetLength(0), outSorted.GetLength(1)];
                var anglesTuples = new Tuple<double, double>[outSorted.GetLength(0), outSorted.GetLength(1)];
                for (var i = 0; i < outSorted.GetLength(0); i++)
                {
                    for (var j = 0; j < outSorted.GetLength(1); j++)
                    {
                        if (outSorted[i, j] != null && outSorted[i, j].HasValue)
                        {
                            // IndexOf returns the first equal 2D point, so two inputs with the
                            // same X and Y both resolve to the first one.
                            var idx = physicalPoints2D.IndexOf(outSorted[i, j].Value);
                            // Both indices are mirrored: in a 5 × 3 result, classified cell (0, 0)
                            // is stored at (4, 2) and cell (4, 2) at (0, 0).
                            var x = outSorted.GetLength(0) - 1 - i;
                            var y = outSorted.GetLength(1) - 1 - j;
                            if (idx >= 0)
                            {
                                var point = physicalstartpoints.ElementAt(idx);
                                physicalpoints[x, y] = point;
                                // The angles come from a BBetaSystem applied to the full 3D point.
                                anglesTuples[x, y] = coordinateSys.GetAngles(ELVIFEN.Mathnet.Numerics.VectorExtensions.FromXYZ(point.X, point.Y, point.Z));
                                pointangles[x, y] = new Point2f((float)anglesTuples[x, y].Item1, (float)anglesTuples[x, y].Item2);
                            }
                        }
                    }

                }                
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        protected void SortAngleAngleDistance(IEnumerable<Tuple<double, double, double>> HangleVangleDistance, double teo_height, out Point3f[,] physicalpoints, out Point2f[,] pointangles)
        {
            physicalpoints = new Point3f[PatternWidth, PatternHeight];
            pointangles = new Point2f[PatternWidth, PatternHeight];
            // The measurements are read in the VHSystem, and origion adds teo_height to the Y
            // component of every reconstructed vector.
            ISystemOfPlanes coordinateSys = new VHSystem();
            var origion = new DenseVector(new[] { 0.0, teo_height, 0.0 });
            try
            {
                // Null tuples become (0, 0) placeholders so list positions still match the input
                // for IndexOf and ElementAt; the null check below skips them.
                var angle_angle = HangleVangleDistance.Select(p => p != null ? new Point2f((float)p.Item1, (float)p.Item2) : default(Point2f)).ToList();
                var outerPoints = angle_angle.GetBoundingTrapezoid();
                var outSorted = angle_angle.ClassifyPoints(outerPoints, PatternSize, 1);
                physicalpoints = new Point3f[outSorted.GetLength(0), outSorted.GetLength(1)];
                for (var i = 0; i < outSorted.GetLength(0); i++)
                {
                    for (var j = 0; j < outSorted.GetLength(1); j++)
                    {
                        if (outSorted[i, j] != null && outSorted[i, j].HasValue)
                        {
                            var idx = angle_angle.IndexOf(outSorted[i, j].Value);
                            // Only the row index is mirrored here: in a 3-row result, classified
                            // cell (1, 0) is stored at (1, 2).
                            var x = i;
                            var y = outSorted.GetLength(1) - 1 - j;
                            if (idx >= 0)
                            {
                                var data = HangleVangleDistance.ElementAt(idx);
                                if (data == null)
                                    continue;
                                // GetVector turns angle, angle and distance into a vector, the
                                // height offset is added, and the angles are then computed again
                                // from the shifted vector, so PointAngles need not equal the input
                                // angles. For example, teo_height 1.5 moves (x, y, z) to (x, y +
                                // 1.5, z).
                                var physical_vector = coordinateSys.GetVector(data.Item1, data.Item2, data.Item3, 1) + origion;
                                var ang1 = coordinateSys.GetAngles(physical_vector);
                                physicalpoints[x, y] = new Point3f((float)physical_vector[0], (float)physical_vector[1], (float)physical_vector[2]);
                                pointangles[x, y] = new Point2f((float)ang1.Item1, (float)ang1.Item2);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, and the caller receives the arrays as far as
                // they were filled.
                Log.Error(ex.Message, ex);
            }
        }
    }

}
