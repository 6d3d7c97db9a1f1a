using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;

namespace ELVIFEN.OpenCVSharp
{
    /// <summary>
    /// Conversions of measurement images (any depth, mostly double luminance) to 8-bit display
    /// images.
    /// </summary>
    public static class ImageExtensions
    {
        /// <summary>
        /// Single-channel 8-bit image: the values are normalised to [0, 1] by the finite minimum and
        /// maximum of the image, raised to <paramref name="gamma"/> (1/3 roughly follows perceived
        /// lightness of a luminance image), mapped to [0, 255] and shifted by <paramref name="offset"/>
        /// (saturated). NaN and infinite pixels become 0.
        /// </summary>
        public static Mat ToGreyByteImage(this Mat image, double gamma = 1, double offset = 0)
        {
            using (var grey = ToSingleChannelDouble(image))
            {
                grey.MinMaxIdx(out double min, out double max);
                var result = new Mat();
                double range = max - min;
                using (var normalized = new Mat())
                {
                    if (range > 0)
                        grey.ConvertTo(normalized, MatType.CV_64FC1, 1.0 / range, -min / range);
                    else
                        grey.ConvertTo(normalized, MatType.CV_64FC1, 0, max > 0 ? 1 : 0);
                    if (gamma != 1)
                        Cv2.Pow(normalized, gamma, normalized);
                    normalized.ConvertTo(result, MatType.CV_8UC1, 255, offset);
                }
                return result;
            }
        }

        /// <summary>
        /// Three-channel 8-bit (BGR) image. With <paramref name="normalize"/> the values are
        /// stretched like <see cref="ToGreyByteImage"/>; without, values are taken as 0..255 and only
        /// the gamma is applied. Colour input keeps its colours.
        /// </summary>
        public static Mat ToColorByteImage(this Mat image, double gamma = 1, bool normalize = true)
        {
            var result = new Mat();
            if (image.Channels() == 3 && image.Depth() == MatType.CV_8U)
            {
                image.CopyTo(result);
                return result;
            }
            if (normalize)
            {
                using (var grey = image.ToGreyByteImage(gamma, 0))
                    Cv2.CvtColor(grey, result, ColorConversionCodes.GRAY2BGR);
                return result;
            }
            using (var grey = ToSingleChannelDouble(image))
            using (var scaled = new Mat())
            using (var bytes = new Mat())
            {
                Cv2.Min(grey, 255.0, grey);
                Cv2.Max(grey, 0.0, grey);
                grey.ConvertTo(scaled, MatType.CV_64FC1, 1.0 / 255.0);
                if (gamma != 1)
                    Cv2.Pow(scaled, gamma, scaled);
                scaled.ConvertTo(bytes, MatType.CV_8UC1, 255);
                Cv2.CvtColor(bytes, result, ColorConversionCodes.GRAY2BGR);
            }
            return result;
        }

        /// <summary>
        /// Grey 8-bit image to a BGR image of the same content.
        /// </summary>
        public static Mat GreyByteToColorByteImage(this Mat image)
        {
            var result = new Mat();
            Cv2.CvtColor(image, result, ColorConversionCodes.GRAY2BGR);
            return result;
        }

        /// <summary>
        /// Single channel double copy, NaN/Inf set to 0; colour images are converted to grey.
        /// </summary>
        internal static Mat ToSingleChannelDouble(Mat image)
        {
            var result = new Mat();
            if (image.Channels() == 3)
            {
                using (var bytes = new Mat())
                {
                    if (image.Depth() != MatType.CV_8U)
                        image.ConvertTo(bytes, MatType.CV_8UC3);
                    else
                        image.CopyTo(bytes);
                    using (var grey = new Mat())
                    {
                        Cv2.CvtColor(bytes, grey, ColorConversionCodes.BGR2GRAY);
                        grey.ConvertTo(result, MatType.CV_64FC1);
                    }
                }
            }
            else if (image.Channels() == 4)
            {
                using (var grey = new Mat())
                {
                    Cv2.CvtColor(image, grey, ColorConversionCodes.BGRA2GRAY);
                    grey.ConvertTo(result, MatType.CV_64FC1);
                }
            }
            else
            {
                image.ConvertTo(result, MatType.CV_64FC1);
            }
            MatExtensions.FilterNaNInf(ref result);
            return result;
        }
    }
}
