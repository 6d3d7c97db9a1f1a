/*
 * Finds a chessboard calibration target in camera images with OpenCV and describes the board's
 * corner layout in physical units. The detection methods set Detecting for the length of the
 * search and wrap their results in DetectedCalibrationTarget or NotDetectedTarget objects.
 * GeneratePhysicalPoints and GeneratePhysicalPointsGrid produce matching model points centred on
 * the board, and DrawTarget overlays found corners. Each method reads the shared PatternSize and
 * ElementDistance, so these must be set before detection or point generation.
 */
using log4net;
using Newtonsoft.Json;
using OpenCvSharp;
using System;
using System.Reflection;

namespace ELVIFEN.Camera.Calibration.Targets
{
    public class Chessboard : CalibrationTarget, ICalibrationTarget, ICloneable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Chessboard() { }

        /// <summary>
        /// Defines a chessboard with a given structure. The element distance is usefull for aspect calculations
        /// </summary>
        /// <param name="width">pattern horizontal element count</param>
        /// <param name="height">pattern vertical element count</param>
        /// <param name="elementdistance">distance of single elements [millimeter]</param>
        public Chessboard(int width, int height, float elementdistance)
        {
            // FindChessboardCorners and the point generators both read these counts as corners per
            // row and per column, so both must use the same values.
            PatternSize = new Size(width, height);
            ElementDistance = elementdistance;
        }

        public override CalibrationTargetTypes CalibrationTargetType { get { return CalibrationTargetTypes.Chessboard; } }


        /// <summary>
        /// The origin and three axis end points, each one ElementDistance long. A new array is
        /// built on every read.
        /// </summary>
        public Point3f[] CoordinateSystem => new Point3f[] {
            new Point3f(0, 0, 0),
            new Point3f(ElementDistance, 0, 0),
            new Point3f(0, ElementDistance, 0),
            new Point3f(0,0,ElementDistance)
        };

        public Mat DrawTarget(Mat detectionimage, Point2f[] detectionpositions)
        {
            // Drawing goes onto a clone, so the caller's image stays unchanged.
            Mat ret = detectionimage.Clone();
            Cv2.DrawChessboardCorners(ret, PatternSize, detectionpositions, true);
            return ret;
        }
        /// <summary>
        /// Try to quickly detect the calibration target in the passed in image and return the position and orientation
        /// </summary>
        public IDetectedTarget FastDetectTarget(Mat image)
        {
            // Detecting is cleared in the finally block, so it is reset even when OpenCV throws.
            Detecting = true;
            IDetectedTarget ret = null;
            try
            {
                // FastCheck rejects images without a board early. When no board is found, ret
                // stays null, and only an exception produces a NotDetectedTarget.
                if (Cv2.FindChessboardCorners(image, PatternSize, out Point2f[] cornerpositions, ChessboardFlags.NormalizeImage | ChessboardFlags.AdaptiveThresh | ChessboardFlags.FastCheck))
                {
                    ret = new DetectedCalibrationTarget(image, this, cornerpositions);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                ret = new NotDetectedTarget(image);
            }
            finally
            {
                Detecting = false;
            }
            return ret;
        }

        /// <summary>
        /// Detect the calibration target in the passed in image and return the position and orientation
        /// </summary>
        public IDetectedTarget DetectTarget(Mat image)
        {
            Detecting = true;
            IDetectedTarget ret = null;
            try
            {
                // Without FastCheck and with FilterQuads, this search is slower but more thorough
                // than FastDetectTarget.
                ChessboardFlags flags = ChessboardFlags.AdaptiveThresh | ChessboardFlags.NormalizeImage | ChessboardFlags.FilterQuads;
                Point2f[] corners = new Point2f[PatternSize.Width * PatternSize.Height];
                if (Cv2.FindChessboardCorners(image, PatternSize, out corners, flags))
                {
                    // The raw corners are cloned because Find4QuadCornerSubpix refines the array
                    // in place.
                    Point2f[] refinedcorners = (Point2f[])corners.Clone();
                    // The image is encoded to bytes and decoded again as grayscale because the
                    // sub-pixel search needs a single-channel image. The 5×5 window limits how far
                    // each corner may move.
                    Cv2.Find4QuadCornerSubpix(Mat.FromImageData(image.ToBytes(), ImreadModes.Grayscale), refinedcorners, new Size(5, 5));
                    Point2f[] difference = new Point2f[corners.Length];
                    for (int i = 0; i < corners.Length; i++)
                    {
                        difference[i] = new Point2f(refinedcorners[i].X - corners[i].X, refinedcorners[i].Y - corners[i].Y);
                    }

                    // A successful detection carries the refined corners, not the raw ones.
                    ret = new DetectedCalibrationTarget(image, this, refinedcorners);
                }
                else
                {
                    // This result keeps whatever partial corners OpenCV returned and is replaced
                    // only if refinement below succeeds.
                    ret = new NotDetectedTarget(image, corners);

                    try
                    {
                        if (corners.Length > 0)
                        {
                            Point2f[] refinedcorners = (Point2f[])corners.Clone();

                            Mat cloneimage = new Mat(image.Rows, image.Cols, MatType.CV_8UC1);
                            // The conversion uses scale 1 and offset 0, so pixel values are kept
                            // and only the element depth becomes 8-bit.
                            image.ConvertTo(cloneimage, MatType.CV_8UC1, 1, 0);

                            Cv2.Find4QuadCornerSubpix(cloneimage, refinedcorners, new Size(5, 5));

                            Point2f[] difference = new Point2f[corners.Length];
                            for (int i = 0; i < corners.Length; i++)
                            {
                                difference[i] = new Point2f(refinedcorners[i].X - corners[i].X, refinedcorners[i].Y - corners[i].Y);
                            }
                            ret = new NotDetectedTarget(image, refinedcorners);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed refinement is only logged, and the raw-corner NotDetectedTarget
                        // from above is returned.
                        Log.Error(ex.Message, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                // Any other failure gives a NotDetectedTarget with no corners.
                ret = new NotDetectedTarget(image);
            }
            finally
            {
                Detecting = false;
            }
            return ret;
        }

        /// <summary>
        /// Builds planar (Z = 0) model points in row-major order, index n = e·Width + i, shifted so
        /// the board centre is the origin. For example, with Width 9, Height 6 and ElementDistance
        /// 25, the centre is (100, 62.5, 0). Corner i=0, e=0 becomes (-100, -62.5, 0) and corner
        /// i=8, e=5 becomes (100, 62.5, 0).
        /// </summary>
        public override OpenCvSharp.Point3f[] GeneratePhysicalPoints()
        {
            bool to_save = false;

            Point3f[] ret = new Point3f[PatternSize.Width * PatternSize.Height];
            float dx = ((float)PatternSize.Width - 1f) / 2f;
            float dy = ((float)PatternSize.Height - 1f) / 2f;

            Point3f center = new Point3f(ElementDistance * dx, ElementDistance * dy, 0);

            for (int i = 0; i < PatternSize.Width; i++)
            {
                for (int e = 0; e < PatternSize.Height; e++)
                {
                    // The row-major index places each point at the array position its corner has
                    // in the row-by-row corner list.
                    int n = e * PatternSize.Width + i;
                    ret[n] = new Point3f(ElementDistance * i, ElementDistance * e, 0);

                    if (!to_save)
                    {
                        ret[n] = ret[n] - center;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Holds the same centred values as GeneratePhysicalPoints, indexed [column, row] instead
        /// of flattened. Point [i, e] equals element e·Width + i of the flat array.
        /// </summary>
        public override Point3f[,] GeneratePhysicalPointsGrid()
        {
            bool to_save = false;

            Point3f[,] ret = new Point3f[PatternSize.Width, PatternSize.Height];
            float dx = ((float)PatternSize.Width - 1f) / 2f;
            float dy = ((float)PatternSize.Height - 1f) / 2f;

            Point3f center = new Point3f(ElementDistance * dx, ElementDistance * dy, 0);

            for (int i = 0; i < PatternSize.Width; i++)
            {
                for (int e = 0; e < PatternSize.Height; e++)
                {
                    int n = e * PatternSize.Width + i;
                    ret[i, e] = new Point3f(ElementDistance * i, ElementDistance * e, 0);

                    if (!to_save)
                    {
                        ret[i, e] = ret[i, e] - center;
                    }
                }
            }
            return ret;
        }


        public Mat GeneratePrintImage(int pixelwidth, int pixelheight)
        {
            Mat ret = new Mat(pixelwidth, pixelheight, MatType.CV_8UC1);

            int num = 0;

            try
            {
                // The divisor is count + 1 because a board with N inner corners per side has N + 1
                // squares. For example, 1000 pixels with Width 9 gives 100-pixel blocks.
                Size blocksize = new Size(pixelwidth / (PatternSize.Width + 1), pixelheight / (PatternSize.Height + 1));
                for (int w = 0; w <= PatternSize.Width; w++)
                {
                    for (int h = 0; h <= PatternSize.Height; h++)
                    {
                        Point start = new Point(blocksize.Width * w, blocksize.Height * h);

                        if (System.Diagnostics.Debugger.IsAttached && num == 0)
                            System.Diagnostics.Debugger.Break();

                        num++;


                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return ret;
        }

        public object Clone()
        {
            // The new instance copies PatternHeight, PatternWidth and ElementDistance from this
            // one.
            return new Chessboard()
            {
                PatternHeight = this.PatternHeight,
                PatternWidth = PatternWidth,
                ElementDistance = ElementDistance,

            };
        }
    }
}
