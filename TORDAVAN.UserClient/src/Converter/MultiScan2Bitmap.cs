/*
 * Draws a MultiScan block as a line chart and returns it as a BMP-encoded blob. The chart has a
 * black background, a dotted green grid, orange axis labels and one coloured polyline per scan.
 * Convert first picks which axis serves as the abscissa, then pads and rounds the value range and
 * uses GetStepSize to choose round grid spacings. A single matrix, rebuilt on each call, then maps
 * chart coordinates to pixels for the grid path, the label anchors and the data points. The layout
 * fields are overwritten on every call.
 */
namespace TORDAVAN.UserClient.Converter
{
    using TORDAVAN.UserClient.Data.Blocks;
    using VELNENEX.Core;
    using static VELNENEX.Core.Types.Blob;
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;

    public class MultiScan2Bitmap : MimeConverter
    {
        /// <summary>
        /// Grid lines, built in chart coordinates and transformed in place to pixels.
        /// </summary>
        private GraphicsPath m_backGround;
        private Matrix m_map;
        /// <summary>
        /// Label anchors for abscissa and ordinate; each array runs parallel to the matching label
        /// strings below.
        /// </summary>
        private PointF[] m_xsteps;
        private PointF[] m_ysteps;
        private string[] m_xstrgs;
        private string[] m_ystrgs;

        public const string _ClassIDString = "65df85d5-06e1-4076-9584-9d11095d05b4";

        public MultiScan2Bitmap(IComplexProperty parent) : base(parent)
        {
            m_map = new Matrix();
        }

        public override void _Initialize()
        {
            base._Initialize();
        }

        public override BlobData Convert(BlobData src)
        {
            BlobData b;
            Bitmap image = null;
            var block = BlockData.TryUnpack(src) as MultiScan;

            if (block != null)
            {
                m_backGround = new GraphicsPath(FillMode.Alternate);
                m_map.Reset();
                image = new Bitmap(this.BMPWidth, this.BMPHeight);
                var brush = new SolidBrush(Color.Red);

                // A flat block, where MinValue is not below MaxValue, skips all drawing, so the
                // new, blank bitmap is encoded as is.
                if (block.MinValue < block.MaxValue)
                {
                    Graphics g = Graphics.FromImage(image);
                    try
                    {
                        var xStepPrinted = 1f;
                        m_xmin = block.XMin;
                        m_xmax = block.XMax;
                        m_xstep = block.XStep;
                        m_xcount = block.XCount;
                        m_ycount = block.YCount;
                        m_vertical = false;

                        /* Find better orientation */
                        if (Math.Abs(m_xmax - m_xmin) < .1 && .1 < Math.Abs(block.YMax - block.YMin))
                        {
                            m_xmin = block.YMin;
                            m_xmax = block.YMax;
                            m_xstep = block.YStep;
                            m_xcount = block.YCount;
                            m_ycount = block.XCount;
                            m_vertical = true;
                        }

                        m_ymin = block.MinValue;
                        m_ymax = block.MaxValue;

                        // The padding is 10% of the sum of minimum and maximum, and at least 1,
                        // the value xStepPrinted holds here; values from 20 to 40 get a gap of 6,
                        // giving a range of 14 to 46.
                        m_ygap = (m_ymin + m_ymax) * .1f;

                        if (m_ygap < xStepPrinted) m_ygap = xStepPrinted;

                        m_ymax += m_ygap;
                        m_ymin -= m_ygap;

                        m_worldWidth = m_xmax - m_xmin;
                        m_worldHeight = m_ymax - m_ymin;

                        // A chart spanning 1 or less in either direction is left undrawn.
                        if (1 < m_worldWidth && 1 < m_worldHeight)
                        {
                            // Spacing is chosen so more than 10 vertical and more than 5
                            // horizontal lines fit; the x spacing doubles as the left margin that
                            // holds the ordinate labels.
                            var xStepSizeSecond = this.GetStepSize(0.01f, m_worldWidth, 10);

                            xStepPrinted = xStepSizeSecond;

                            var ystep = this.GetStepSize(0.01f, m_worldHeight, 5);

                            var xstepcount = (int)Math.Floor(m_worldWidth / xStepSizeSecond);
                            var ystepcount = (int)Math.Floor(m_worldHeight / ystep);

                            // Height is rounded up to whole y steps and the minimum snapped down
                            // to a step multiple: continuing 14 to 46, height 32 gives a step of
                            // about 5 and 6 steps, so height becomes 35, ymin 10 and ymax 45.
                            m_worldHeight = ystep * (ystepcount + 1);

                            m_ymin = (float)(Math.Floor(m_ymin / ystep) * ystep);
                            m_ymax = m_ymin + m_worldHeight;

                            m_backGround = new GraphicsPath(FillMode.Alternate);

                            m_xsteps = new PointF[xstepcount];
                            m_xstrgs = new string[xstepcount];
                            var xstep = m_xmin;
                            // Each vertical line overshoots the chart by 10 units at both ends;
                            // its label anchor sits at chart Y 0, which the matrix maps to the
                            // bottom edge.
                            for (int ix = 0; ix < xstepcount; ix++)
                            {
                                m_xsteps[ix].Y = 0;
                                m_xstrgs[ix] = xstep.ToString("0.0");
                                m_backGround.StartFigure();
                                m_backGround.AddLine(xstep, -10, xstep, m_worldHeight + 10);
                                m_xsteps[ix].X = xstep;

                                xstep += xStepSizeSecond;
                            }

                            m_ysteps = new PointF[ystepcount];
                            m_ystrgs = new string[ystepcount];
                            float _ystepData_Y;

                            // Ordinate labels start one step above m_ymin, and their Y is stored
                            // relative to m_ymin because the matrix maps 0 to the bottom of the
                            // bitmap.
                            _ystepData_Y = m_ymin + ystep;
                            for (int iy = 0; iy < ystepcount; iy++)
                            {
                                /* Marking of Ordinate. */
                                m_ysteps[iy].X = m_xmin - xStepPrinted;

                                m_ysteps[iy].Y = _ystepData_Y - m_ymin;
                                m_ystrgs[iy] = _ystepData_Y.ToString("0.0");

                                /* Background, for Ordinate.  */
                                m_backGround.StartFigure();
                                m_backGround.AddLine(
                                    m_xmin - 10 - xStepPrinted,
                                    m_ysteps[iy].Y,
                                    m_xmax + xStepPrinted + 10,
                                    m_ysteps[iy].Y);

                                _ystepData_Y += ystep;
                            }

                            // The horizontal scale covers the data width plus the label margin.
                            // With Translate then Scale in the default prepend order, a point maps
                            // to (x * m_fx + transX, BMPHeight - y * m_fy). Since transX equals
                            // m_fx * (xStepPrinted - m_xmin), m_xmin - xStepPrinted lands at pixel
                            // 0 and m_xmax at BMPWidth.
                            m_fx = BMPWidth / (m_worldWidth + xStepPrinted);
                            m_fy = BMPHeight / m_worldHeight;

                            var transX = BMPWidth * ((-m_xmin + xStepPrinted) / (m_worldWidth + xStepPrinted));

                            m_map.Reset();
                            m_map.Translate(transX, BMPHeight);
                            m_map.Scale(m_fx, -m_fy);

                            // From here on the grid and both anchor arrays hold pixel coordinates.
                            m_backGround.Transform(m_map);

                            m_map.TransformPoints(m_xsteps);

                            m_map.TransformPoints(m_ysteps);

                            g.Clear(Color.Black);

                            var p = new Pen(Color.Green, 2);
                            var font = new Font("Microsoft sans serif", 10, FontStyle.Bold, GraphicsUnit.Point);

                            var strgsfm = new StringFormat(StringFormatFlags.FitBlackBox | StringFormatFlags.NoClip);

                            p.DashStyle = DashStyle.Dot;
                            g.DrawPath(p, m_backGround);

                            p.Color = Color.Orange;
                            p.DashStyle = DashStyle.Solid;

                            var rect = new RectangleF();
                            rect.Height = font.Height;
                            rect.Width = 50;

                            /* PERFORM DRAWING */
                            for (int ax = 0; ax < m_ysteps.Length; ax++)
                            {
                                rect.X = m_ysteps[ax].X;
                                rect.Y = m_ysteps[ax].Y - font.Height;
                                g.DrawString(m_ystrgs[ax], font, p.Brush, rect, strgsfm);
                            }

                            strgsfm.LineAlignment = StringAlignment.Center;

                            for (int ax = 0; ax < m_xsteps.Length; ax++)
                            {
                                rect.X = m_xsteps[ax].X;
                                rect.Y = m_xsteps[ax].Y - font.Height;

                                g.DrawString(m_xstrgs[ax], font, p.Brush, rect, strgsfm);
                            }

                            // Each scan yields m_xcount points, with x starting at m_xmin and
                            // advancing by the block's step; values are shifted by m_ymin to match
                            // the matrix.
                            var ptarr = new PointF[m_xcount];
                            if (ptarr.Length > 0)
                            {
                                for (int cy = 0; cy < m_ycount; cy++)
                                {
                                    p = new Pen(Color.Green, 2);
                                    p.Width = 3;
                                    p.DashStyle = DashStyle.Solid;

                                    xstep = m_xmin;
                                    // In the vertical orientation the block is read as [point,
                                    // scan], otherwise as [scan, point].
                                    if (m_vertical == true)
                                    {
                                        for (int cx = 0; cx < ptarr.Length; cx++)
                                        {
                                            ptarr[cx].X = xstep;
                                            ptarr[cx].Y = block[cx, cy] - m_ymin;
                                            xstep += m_xstep;
                                        }
                                    }
                                    else
                                    {
                                        for (int cx = 0; cx < ptarr.Length; cx++)
                                        {
                                            ptarr[cx].X = xstep;
                                            ptarr[cx].Y = block[cy, cx] - m_ymin;
                                            xstep += m_xstep;
                                        }
                                    }

                                    m_map.TransformPoints(ptarr);

                                    // The first scan is drawn red, the second green and every
                                    // later one blue.
                                    switch (cy)
                                    {
                                        case 0:
                                            p.Color = Color.Red;
                                            break;
                                        case 1:
                                            p.Color = Color.Green;
                                            break;
                                        default:
                                            p.Color = Color.Blue;
                                            break;
                                    }
                                    g.DrawLines(p, ptarr);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Releases the Graphics object even when drawing throws.
                        g?.Dispose();
                    }
                }

                if (image != null)
                {
                    b = new BlobData("image/bitmap");

                    MemoryStream fs = new MemoryStream();
                    image.Save(fs, ImageFormat.Bmp);
                    image.Dispose();

                    b.Data = fs.ToArray();

                    return b;
                }
            }

            // Reached only when the source does not unpack to a MultiScan.
            return default(BlobData);
        }

        /// <summary>
        /// Returns the largest value in the series 1, 2, 5, 10, 20, 50 ... times a power of ten
        /// that fits more than stepcount times into |width|, with the sign of width. The series
        /// starts at 10^(floor(log10(minval)) - 3), which is 0.00001 for minval 0.01, and cycles
        /// its factors 2, 2.5, 2. For width 37 and stepcount 10, 2 passes (20 &lt; 37) and 5 fails
        /// (50), so 2 is returned; if even the start fails, the start itself is returned.
        /// </summary>
        private float GetStepSize(float minval, float width, float stepcount)
        {
            float aval = (float)Math.Abs(width);
            var p = ((int)Math.Floor(Math.Log10(minval))) - 3;
            var fr = (float)Math.Pow(10, p);
            var result = fr;

            var n = 1;
            while (fr * stepcount < aval)
            {
                result = fr;
                if (n == 2)
                    fr *= 2.5f;
                else
                    fr *= 2;
                n++;
                if (3 < n)
                    n = 1;
            }

            fr = result;
            if (width < 0)
                fr = -fr;
            return fr;
        }

        /// <summary>
        /// Layout of the chart being drawn: abscissa range, step and point count, scan count,
        /// padded value range, chart size and pixel scale, all set by Convert.
        /// </summary>
        private bool m_vertical;
        private float m_ygap;
        private float m_fx;
        private float m_fy;
        private float m_worldWidth;
        private float m_worldHeight;
        private float m_xmax;
        private float m_xmin;
        private float m_xstep;
        private int m_xcount;
        private float m_ymax;
        private float m_ymin;
        private int m_ycount;

        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
    }
}
