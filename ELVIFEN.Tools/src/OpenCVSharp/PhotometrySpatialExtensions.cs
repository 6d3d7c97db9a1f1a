using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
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
        /// Writes the first channel as pixel file: an ASCII header of "key=value" lines (format,
        /// size, quantity, unit, length unit, axis names, geometry x;y;width;height) ended by an
        /// empty line, then width * height little-endian float32 values row by row. Returns false
        /// when the file cannot be written.
        /// </summary>
        public static bool SaveAsPF(this Mat image, string path, string quantity = "", string unit = "", string lengthunit = "", string xname = "", string yname = "", Rect2f geometry = default)
        {
            try
            {
                using (var f = new Mat())
                {
                    image.ConvertTo(f, MatType.CV_32FC(image.Channels()));
                    using (var first = image.Channels() > 1 ? f.ExtractChannel(0) : f.Clone())
                    using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    using (var writer = new BinaryWriter(stream))
                    {
                        var header = new StringBuilder();
                        header.Append("PF\n");
                        header.Append(string.Format(CultureInfo.InvariantCulture, "Width={0}\nHeight={1}\n", first.Width, first.Height));
                        header.Append("Quantity=" + quantity + "\nUnit=" + unit + "\nLengthUnit=" + lengthunit + "\nXName=" + xname + "\nYName=" + yname + "\n");
                        header.Append(string.Format(CultureInfo.InvariantCulture, "Geometry={0};{1};{2};{3}\n", geometry.X, geometry.Y, geometry.Width, geometry.Height));
                        header.Append("Format=float32\n\n");
                        writer.Write(Encoding.ASCII.GetBytes(header.ToString()));
                        first.GetRectangularArray(out float[,] data);
                        foreach (var v in data)
                            writer.Write(v);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                return false;
            }
        }
    }
}
