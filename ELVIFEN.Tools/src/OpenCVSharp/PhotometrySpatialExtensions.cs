using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ELVIFEN.GeneralPhotometry;
using OpenCvSharp;

namespace ELVIFEN.OpenCVSharp
{
    /// <summary>
    /// Conversions between OpenCV images and the photometric data types (luminance images,
    /// intensity distributions, pixel files).
    /// </summary>
    public static class PhotometrySpatialExtensions
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(PhotometrySpatialExtensions));

        /// <summary>
        /// Channel 0 of a luminance value array as a double image. With xfirst the array is indexed
        /// [x, y, channel] (as LuminanceImage.Values), otherwise [row, column, channel].
        /// </summary>
        public static Mat<double> ToGreyDoubleImage(this double[,,] values, bool xfirst)
        {
            int rows = xfirst ? values.GetLength(1) : values.GetLength(0);
            int cols = xfirst ? values.GetLength(0) : values.GetLength(1);
            var data = new double[rows, cols];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    data[r, c] = xfirst ? values[c, r, 0] : values[r, c, 0];
            return Mat<double>.FromArray(data);
        }

        /// <summary>
        /// An angle image as intensity distribution: column c has the polar angle
        /// anglerect.X + c * anglerect.Width / (columns - 1); rows run top-down like the wall
        /// image, row 0 has the largest azimuth angle anglerect.Y + anglerect.Height and row r
        /// anglerect.Y + (rows - 1 - r) * anglerect.Height / (rows - 1). The rect's values are taken at float
        /// precision (-1.14f is -1.14, not -1.1399999857), so that the angles keep their decimals.
        /// </summary>
        public static IntensityDistribution Mat2Distribution(this Mat image, Rect2f anglerect, ISystemOfPlanes coordinatesystem)
        {
            int rows = image.Rows, cols = image.Cols;
            double x = (double)(decimal)anglerect.X, y = (double)(decimal)anglerect.Y;
            double polarstep = cols > 1 ? (double)(decimal)anglerect.Width / (cols - 1) : 0;
            double azimuthstep = rows > 1 ? (double)(decimal)anglerect.Height / (rows - 1) : 0;
            double[,] values;
            using (var d = new Mat())
            {
                image.ConvertTo(d, MatType.CV_64FC1);
                d.GetRectangularArray(out values);
            }
            // DIntensities: rows are the azimuth angles from the smallest, columns the polar angles
            var intensities = new double[rows, cols];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    intensities[r, c] = values[rows - 1 - r, c];
            return new IntensityDistribution(coordinatesystem,
                new AngleList(y, y + azimuthstep * (rows - 1), rows),
                new AngleList(x, x + polarstep * (cols - 1), cols),
                intensities);
        }

        /// <summary>
        /// Writes the first channel as PF file (see
        /// <see cref="ELVIFEN.GeneralPhotometry.Spatial.IO.Formats.PF.WriteFile"/>); a geometry
        /// gives the world coordinates of the first and last column (Left, Right) and line (Top,
        /// Bottom). Quantity, unit and axis names have no place in the PF header. Returns false
        /// when the file cannot be written.
        /// </summary>
        public static bool SaveAsPF(this Mat image, string path, string quantity = "", string unit = "", string lengthunit = "", string xname = "", string yname = "", Rect2f geometry = default)
        {
            try
            {
                using (var f = new Mat())
                {
                    image.ConvertTo(f, MatType.CV_64FC(image.Channels()));
                    using (var first = image.Channels() > 1 ? f.ExtractChannel(0) : f.Clone())
                    using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        first.GetRectangularArray(out double[,] data);
                        var values = new double[first.Width, first.Height, 1];
                        for (int r = 0; r < first.Height; r++)
                            for (int c = 0; c < first.Width; c++)
                                values[c, r, 0] = data[r, c];
                        var pf = new ELVIFEN.GeneralPhotometry.Spatial.IO.Formats.PF(new ELVIFEN.GeneralPhotometry.Spatial.LuminanceImage { Values = values }, null, false);
                        if (geometry != default(Rect2f))
                            pf.SetCoordinates(geometry.Left, geometry.Right, geometry.Top, geometry.Bottom);
                        return pf.WriteFile(path, stream);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                return false;
            }
        }
    }
}
