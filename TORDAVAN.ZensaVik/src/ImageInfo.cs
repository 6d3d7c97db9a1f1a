using System.Globalization;

namespace TORDAVAN.ZensaVik
{
    /// <summary>
    /// Size and angular extent of a camera image (LID or luminance): the pixel type, lines and
    /// columns, and the degrees of the left/right and top/bottom edges.
    /// </summary>
    public class ImageInfo
    {
        public string Type { get; set; }
        public int Lines { get; set; }
        public int Columns { get; set; }
        public float Left { get; set; }
        public float Right { get; set; }
        public float Top { get; set; }
        public float Bottom { get; set; }

        /// <summary>
        /// Degrees from one column to the next (left to right).
        /// </summary>
        public float ColumnResolution { get { return Columns > 1 ? (Right - Left) / (Columns - 1) : 0; } }

        /// <summary>
        /// Degrees from one line to the next (bottom to top).
        /// </summary>
        public float LineResolution { get { return Lines > 1 ? (Top - Bottom) / (Lines - 1) : 0; } }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}: {1} lines x {2} columns, H {3} .. {4}, V {5} .. {6}",
                Type, Lines, Columns, Left, Right, Bottom, Top);
        }
    }
}
