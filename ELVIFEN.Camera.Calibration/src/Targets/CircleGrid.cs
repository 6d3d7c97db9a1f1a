/*
 * Models a circle-grid calibration target. It computes the ideal physical circle positions
 * centered on the origin, finds the grid in camera images with OpenCV's FindCirclesGrid, draws
 * detected points, renders a printable pattern and clones itself. DetectTarget tries the
 * configured pattern size and then its transpose. On success it sorts the found centers into a
 * column/row grid, using a homography from a padded grid outline to the unit square. Pattern size
 * and element distance come from the base class. Exceptions in detection, drawing and printing are
 * logged and not rethrown, so both detect methods return null when one is thrown before a result
 * is set.
 */
using Newtonsoft.Json;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ELVIFEN.OpenCVSharp;
using ELVIFEN.Camera;
using ELVIFEN.Tools.Math;
using ELVIFEN.Tools.Linq;


namespace ELVIFEN.Camera.Calibration.Targets
{
    /// <summary>
    /// With opt-in serialization only members marked with JsonProperty are written, and none of the
    /// members declared here carry that attribute.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CircleGrid : CalibrationTarget, ICalibrationTarget, ICloneable
    {
        /// <summary>
        /// Logger named after the declaring type; SaveImages reads its debug level.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so the count is shared by all instances; DetectTarget adds one on every call,
        /// whether it succeeds or fails.
        /// </summary>
        private static int detectcount = 1;

        private Symmetry _symmetry = Symmetry.SymmetricGrid;
        /// <summary>
        /// Circle radius as a fraction of the printed cell width: 0.25 gives circles whose diameter
        /// is half a cell.
        /// </summary>
        private double radiustodistanceration = 0.25;
        /// <summary>
        /// True when debug logging is enabled for this class's logger.
        /// </summary>
        private static bool SaveImages { get { return Log.Logger.IsEnabledFor(log4net.Core.Level.Debug); } }


        public CircleGrid()
        {
        }

        /// <summary>
        /// Runs the empty constructor first, then replaces the default symmetric grid setting.
        /// </summary>
        public CircleGrid(Symmetry symmetry) : this()
        {
            this.Symmetry = symmetry;
        }


        /// <summary>
        /// Grid symmetry
        /// </summary>
        public Symmetry Symmetry { get => _symmetry; set => _symmetry = value; }


        /// <summary>
        /// Type of the calibration target
        /// </summary>
        public override CalibrationTargetTypes CalibrationTargetType
        {
            get
            {
                // The same type is reported for symmetric and asymmetric grids.
                return CalibrationTargetTypes.RegularCircles;
            }
        }


        /// <summary>
        /// Coordinate system
        /// </summary>
        public Point3f[] CoordinateSystem
        {
            get
            {
                // The origin and the tips of the X, Y and Z axes, each one ElementDistance away
                // from the origin.
                return new Point3f[] {
                    new Point3f (0,0,0),
                    new Point3f (ElementDistance,0,0),
                    new Point3f (0,ElementDistance,0),
                    new Point3f (0,0,ElementDistance)
                 };
            }
        }


        /// <summary>
        /// Generates the physical positions of the grid points, centered on the grid
        /// </summary>
        /// <returns>Physical points in row order</returns>
        public override Point3f[] GeneratePhysicalPoints()
        {
            // With withnegative false, every point is shifted by the grid center, so the grid is
            // centered on the origin rather than starting at it.
            var withnegative = false;
            var result = new Point3f[PatternSize.Width * PatternSize.Height];
            // Half the grid span in cells: a width of 7 gives 3, so x runs from -3 to +3 element
            // distances; a width of 4 gives 1.5, so x runs from -1.5 to +1.5.
            var sx = (PatternSize.Width - 1) / 2f;
            var sy = (PatternSize.Height - 1) / 2f;
            var center = new Point3f(ElementDistance * sx, ElementDistance * sy, 0);
            for (int x = 0; x < PatternSize.Width; x++)
            {
                for (int y = 0; y < PatternSize.Height; y++)
                {
                    // Row-major index: for width 4 the point at column 1, row 2 lands at 2*4+1 =
                    // 9, so the array lists the points row by row.
                    var id = y * PatternSize.Width + x;
                    result[id] = (new Point3f(ElementDistance * x, ElementDistance * y, 0));
                    if (!withnegative)
                        result[id] -= center;
                }
            }

            return result;
        }


        /// <summary>
        /// Generates the physical positions of the grid points, centered on the grid
        /// </summary>
        /// <returns>Physical points indexed by column and row</returns>
        public override Point3f[,] GeneratePhysicalPointsGrid()
        {
            var withnegative = false;
            // Same coordinates as GeneratePhysicalPoints, but indexed as [column, row] instead of
            // by a flat row-major index.
            var result = new Point3f[PatternSize.Width, PatternSize.Height];
            var sx = (PatternSize.Width - 1) / 2f;
            var sy = (PatternSize.Height - 1) / 2f;
            var center = new Point3f(ElementDistance * sx, ElementDistance * sy, 0);
            for (int x = 0; x < PatternSize.Width; x++)
            {
                for (int y = 0; y < PatternSize.Height; y++)
                {
                    result[x, y] = (new Point3f(ElementDistance * x, ElementDistance * y, 0));
                    if (!withnegative)
                        result[x, y] -= center;
                }
            }

            return result;
        }


        /// <summary>
        /// Detection of the calibration target
        /// </summary>
        /// <param name="image">Camera-image</param>
        /// <returns>Detection result</returns>
        public IDetectedTarget DetectTarget(Mat image)
        {
            IDetectedTarget result = null;
            try
            {
                Point2f[] featurepoints2f = null;
                bool found = false;

                // This grey byte copy is used only for locating the grid and is disposed when the
                // block ends.
                using (var greybyteimage = image.ToGreyByteImage(1, 40))//settings are optimized for the zeiss lense
                {
                    // Debug images go to a folder under the temp path and are written only when
                    // CalibrationStatics.SaveImages is set.
                    if (CalibrationStatics.SaveImages)
                        greybyteimage.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "DetectTarget.firstdetectimage.png"));
                    // Histogram equalization stretches the contrast before the blob-based circle
                    // search.
                    var img = greybyteimage.EqualizeHist();
                    {
                        if (CalibrationStatics.SaveImages)
                            img.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "DetectTarget.equalized.png"));

                        OpenCvSharp.Size PtrnSizeI = this.PatternSize;
                        // Set only when the transposed size succeeds; it later decides whether the
                        // bounding corners are reordered.
                        var switchedwidthandheight = false; //if the width and heiht are switched

                        // Any other Symmetry value leaves found false, which ends in a
                        // NotDetectedTarget.
                        if (this.Symmetry == Symmetry.SymmetricGrid)
                            found = Cv2.FindCirclesGrid(img, PtrnSizeI, out featurepoints2f, FindCirclesGridFlags.SymmetricGrid);
                        else if (this.Symmetry == Symmetry.AsymmetricGrid)
                            found = Cv2.FindCirclesGrid(img, PtrnSizeI, out featurepoints2f, FindCirclesGridFlags.AsymmetricGrid);


                        if (!found)
                        {
                            // Second attempt with width and height swapped, for example 4x11
                            // becomes 11x4, for images where the grid rows run along the other
                            // image axis.
                            PtrnSizeI = new OpenCvSharp.Size()
                            {
                                Width = this.PatternSize.Height,
                                Height = this.PatternSize.Width
                            };


                            if (this.Symmetry == Symmetry.SymmetricGrid)
                                found = Cv2.FindCirclesGrid(img, PtrnSizeI, out featurepoints2f, FindCirclesGridFlags.SymmetricGrid);
                            else if (this.Symmetry == Symmetry.AsymmetricGrid)
                                found = Cv2.FindCirclesGrid(img, PtrnSizeI, out featurepoints2f, FindCirclesGridFlags.AsymmetricGrid);

                            if (found)
                            {
                                switchedwidthandheight = true;
                            }
                        }



                        if (found)
                        {
                            // A preliminary result from the raw, unsorted points. It is replaced
                            // below once classification finishes, but it is what gets returned if
                            // a later step throws.
                            result = new DetectedCalibrationTarget(image, this, featurepoints2f);



                            using (var byteimage = image.ToGreyByteImage(1.0 / 3.0, 0))//settings are optimized for the zeiss lense
                            {
                                if (CalibrationStatics.SaveImages)
                                    byteimage.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "Optimize.1.greybyteimage.png"));


                                var maskcolor = Scalar.White;
                                var maskfactor = .6f;


                                // Four corners of a trapezoid enclosing the detected centers,
                                // limited to the image size.
                                var points = featurepoints2f.GetBoundingTrapezoid(image.Size());

                                // After a transposed match the corner list can start at a
                                // different corner. If the first corner's X is below 90% of the
                                // second's (for example 100 against 500, a ratio of 0.2), the list
                                // is rotated so the last corner comes first.
                                if (switchedwidthandheight)
                                {
                                    //sorting for switched width height bug
                                    if (points[0].X / points[1].X < 0.9)
                                    {
                                        points = new Point2f[] { points[3], points[0], points[1], points[2] };
                                    }
                                }

                                // Maps the four corners onto the corners of the unit square.
                                var hom = points.ToPoint2d().ComputeHomography(PointExtensions.ZeroToOneRectanglePoint2d);

                                // The unit square grown by maskfactor/PatternWidth sideways and
                                // maskfactor/PatternHeight vertically, mapped back into image
                                // coordinates. With width 4 and factor 0.6 that is 0.15 beyond
                                // each side, which keeps the outer circles inside the outline.
                                var maskedout = new Point2f[] {
                                new Point2f(0 - (float)(maskfactor / PatternWidth), 0 - (float)(maskfactor / PatternHeight)),
                                new Point2f(1 + (float)(maskfactor / PatternWidth), 0 - (float)(maskfactor / PatternHeight)),
                                new Point2f(1 + (float)(maskfactor / PatternWidth), 1 + (float)(maskfactor / PatternHeight)),
                                new Point2f(0 - (float)(maskfactor / PatternWidth), 1 + (float)(maskfactor / PatternHeight))
                            }.PerspectiveTransform(hom.Inverse());

                                var bounding = points.GetBoundingRect();

                                // Mean spacing between neighbouring centers inside the bounding
                                // rectangle of the corners.
                                var cellwidht = bounding.Width / (PatternWidth - 1);
                                var cellheight = bounding.Height / (PatternHeight - 1);


                                points.Inflate(maskfactor * Math.Max(cellwidht, cellheight) / 2.0f);
                                points.Inflate(maskfactor * cellwidht, maskfactor * cellheight);

                                // Homography from the padded outline to the unit square; the
                                // classification below uses this one, not hom.
                                var homogenus = maskedout.ToPoint2d().ComputeHomography(PointExtensions.ZeroToOneRectanglePoint2d);



                                Point2f[,] classified;
                                // The masked image, filled with white outside the padded outline,
                                // is built and disposed here and only saved as a debug image.
                                using (var masked = image.MaskOut(maskedout, maskcolor))
                                    if (CalibrationStatics.SaveImages)
                                        masked.ToGreyByteImage(1d / 3d, 0).SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "DetectTarget.maskedimage.png"));

                                // Sorts the found centers into a PatternSize grid by their
                                // position after the padded-outline homography.
                                classified = featurepoints2f.ClassifyPointsWithoutNull(homogenus, PatternSize);

                                result = new DetectedCalibrationTarget(image, this, classified, classified);
                            }

                        }
                        else
                        {
                            // No match in either orientation: the result still carries the image
                            // so callers can tell it was processed.
                            result = new NotDetectedTarget(image);
                        }
                    }
                }


            }
            catch (Exception e)
            {
                // Logged only; result keeps whatever was assigned before the exception, or null.
                Log.Error(e.Message, e);
            }
            detectcount++;
            return result;
        }








        /// <summary>
        /// Returns, in ascending order, the indices of values strictly below min or strictly above
        /// max; values equal to a bound are kept.
        /// </summary>
        private List<int> FindOutliers(List<float> list, float min, float max)
        {
            List<int> outlierIndices = new List<int>();
            for (int i = 0; i < list.Count; i++)
            {
                float current = list[i];
                if (current < min)
                    outlierIndices.Add(i);
                if (current > max)
                    outlierIndices.Add(i);
            }
            return outlierIndices;
        }

        /// <summary>
        /// function that calculates the quartiles and sum them up to outliers
        /// https://analyticsindiamag.com/a-complete-guide-on-how-to-deal-with-outliers/
        /// </summary>
        /// <param name="valuelist">Values to check</param>
        /// <returns>Indices of the outliers</returns>
        private List<int> FindOutliers(List<float> valuelist)
        {
            List<int> outliers = new List<int>();

            float[] quartiles = valuelist.Quartiles();
            var IQR = quartiles[2] - quartiles[0];
            // Bounds lie 1.5 interquartile ranges either side of quartiles[1]: for quartiles 2, 4
            // and 6 the range is 4 and the bounds are -2 and 10.
            var specialbounds = new float[] { quartiles[1] - 1.5f * IQR, quartiles[1] + 1.5f * IQR };
            foreach (var item in valuelist)
            {
                if (item < specialbounds[0])
                {
                    // IndexOf returns the position of the first element equal to the item.
                    outliers.Add((valuelist.IndexOf(item)));
                }
                else if (item > specialbounds[1])
                {
                    outliers.Add((valuelist.IndexOf(item)));

                }
            }


            return outliers;
        }

        /// <summary>
        /// Faster detection of the calibration target using openCV method default. Maybe lower quality
        /// </summary>
        /// <param name="image">Camera-image</param>
        /// <returns>Detection result</returns>
        public IDetectedTarget FastDetectTarget(Mat image)
        {
            IDetectedTarget result = null;
            try
            {
                Point2f[] featurepoints2f = null;
                bool found = false;


                // Runs directly on the input image, with no grey conversion, equalization,
                // transposed retry or grid sorting, so the points keep OpenCV's order.
                if (this.Symmetry == Symmetry.SymmetricGrid)
                    found = Cv2.FindCirclesGrid(image, PatternSize, out featurepoints2f, FindCirclesGridFlags.SymmetricGrid);
                else if (this.Symmetry == Symmetry.AsymmetricGrid)
                    found = Cv2.FindCirclesGrid(image, PatternSize, out featurepoints2f, FindCirclesGridFlags.AsymmetricGrid);

                if (found)
                {
                    result = new DetectedCalibrationTarget(image, this, featurepoints2f);

                }
                else
                {
                    result = new NotDetectedTarget(image);
                }


            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }
            return result;
        }




        /// <summary>
        /// Creates an image with the calibration target drawn onto the argumental image
        /// </summary>
        /// <param name="detectionimage">Camera-image</param>
        /// <param name="detectionpositions">Detected positions</param>
        /// <returns>Modified camera image</returns>
        public Mat DrawTarget(Mat detectionimage, Point2f[] detectionpositions)
        {
            // Drawing happens on a clone, so the caller's image is left unchanged. If the
            // positions are null, the error is logged and the unmarked clone is returned.
            Mat result = detectionimage.Clone();
            try
            {



                for (var i = 0; i < detectionpositions.Length; i++)
                {
                    // Each point gets a lime cross of size 10 with a line thickness of 1.
                    result.DrawCross(detectionpositions[i], 10, Scalar.Lime, 1);
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }
            return result;
        }




        /// <summary>
        /// Generates a printable image of the circle grid
        /// </summary>
        /// <param name="pixelwidth">Image width in pixels</param>
        /// <param name="pixelheight">Image height in pixels</param>
        public Mat GeneratePrintImage(int pixelwidth, int pixelheight)
        {
            // A single-channel 8-bit image; Mat takes rows (height) first.
            Mat result = new Mat(pixelheight, pixelwidth, MatType.CV_8UC1);
            try
            {
                result.SetTo(Scalar.White);
                // The integer division happens before the cast: 1000 pixels over 7 columns gives
                // 142-pixel cells, so the leftover pixels stay white along the right and bottom
                // edges.
                var patternelementsize = new Size2f((float)(pixelwidth / PatternSize.Width), (float)(pixelheight / PatternSize.Height));
                // With 142-pixel cells the radius is 35.5 pixels; it follows the cell width only,
                // even when cells are not square.
                var radius = (float)(this.radiustodistanceration) * patternelementsize.Width;

                for (int rowdex = 0; rowdex < PatternSize.Height; rowdex++)
                {
                    bool oddrow = false;
                    if (rowdex % 2 != 0 && this.Symmetry == Symmetry.AsymmetricGrid)
                        oddrow = true;

                    // Every row holds PatternSize.Width circles. For an asymmetric grid the odd
                    // rows are shifted by half a cell, which staggers them.
                    var oddmaxwidth = PatternSize.Width;


                    for (int coldex = 0; coldex < oddmaxwidth; coldex++)
                    {
                        Point2f centerrof = new Point2f();

                        // Odd rows of an asymmetric grid move right by half a cell. With 142-pixel
                        // cells the first circle sits at x=142 instead of x=71, which staggers the
                        // rows.
                        if (oddrow)
                            centerrof = new Point2f(patternelementsize.Width * (coldex + 1), patternelementsize.Height * (rowdex + 0.5f));
                        else
                            centerrof = new Point2f(patternelementsize.Width * (coldex + 0.5f), patternelementsize.Height * (rowdex + 0.5f));

                        // A thickness of -1 draws filled circles.
                        result.DrawCircle(centerrof, radius, Scalar.Black, -1);
                    }


                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }
            return result;
        }



        /// <summary>
        /// Clone method of the class object
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The copy carries Symmetry, both pattern dimensions and ElementDistance;
            // radiustodistanceration starts at its default in the new instance.
            return (new CircleGrid(this.Symmetry)
            {
                PatternHeight = this.PatternHeight,
                PatternWidth = this.PatternWidth,
                ElementDistance = this.ElementDistance
            });
        }
    }
}
