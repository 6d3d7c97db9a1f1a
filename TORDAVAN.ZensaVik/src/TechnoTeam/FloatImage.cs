/*
 * Holds one channel of float pixel values in a flat row-major array sized Lines times Columns from
 * the image info, and turns it into a grey-scale Bitmap. The indexer counts rows from the last
 * stored row. ToBitmap reads through that indexer and then flips rows again when it writes pixels,
 * so the first stored row ends up near the top of the bitmap. Brightness is logarithmic and scaled
 * so that the largest value maps to white.
 */
using System.Drawing;
using System;
using System.Linq;

namespace TORDAVAN.ZensaVik.TechnoTeam
{
    public class FloatImage : Image
    {
        /// <summary>
        /// Row-major pixel values with Columns entries per row; the indexer and ToBitmap expect at
        /// least Lines times Columns entries.
        /// </summary>
        public float[] Data;

        public FloatImage(ImageInfo imageInfo, float[] data) : base(imageInfo)
        {
            Data = data;
        }

        public FloatImage(ImageInfo imageInfo) : base(imageInfo)
        {
            int pixel = imageInfo.Lines * imageInfo.Columns;
            Data = new float[pixel];
        }

        public float this[int column, int row]
        {
            // Rows count from the last stored row: with 500 lines, row 0 reads stored row 499.
            get => Data[(Info.Lines - 1 - row) * Info.Columns + column];
            set => Data[(Info.Lines - 1 - row) * Info.Columns + column] = value;
        }

        public Bitmap ToBitmap(int width, int height)
        {
            double r1 = width / (double)height;
            double r2 = Info.Columns / (double)Info.Lines;
            // Shrinks one side of the requested size to keep the image's aspect ratio: asking for
            // 800x600 from 1000 columns by 500 lines gives 800x400, and fac then becomes 1.25.
            if (r1 > r2)
            {
                width = (int)Math.Floor(height * r2);
            }
            else
            {
                height = (int)Math.Floor(width / r2);
            }
            Bitmap bitmap = new Bitmap(width, height);
            double min = Data.Min();
            double max = Data.Max();
            Console.WriteLine("Min/Max : {0} / {1}", min, max);

            double fac = Math.Min(Info.Columns / (double)width, Info.Lines / (double)height);

            double ma = Math.Log(max);
            // If the maximum is not positive, the bitmap is returned with no pixels set.
            if (max > 0)
            {
                for (int line = 0; line < height; line++)
                {
                    for (int col = 0; col < width; col++)
                    {
                        int sc = (int)Math.Floor(col * fac);
                        int sl = (int)Math.Floor(line * fac);
                        double v = this[sc, sl];
                        if (v >= 0)
                        {
                            v = Math.Log(v);
                            if (v < 0)
                            {
                                v = 0;
                            }
                        }
                        else
                        {
                            v = 0;
                        }
                        // Grey is log(v)/log(max)*256, capped at 255; values at or below 1 give
                        // black. With max 1000, a pixel of about 31.6 gives 128.
                        double r = 0 < v ? Math.Min(255, Math.Floor(v / ma * 256)) : 0;
                        int rr = (int)r;
                        int xx = height - 1 - line;
                        bitmap.SetPixel(col, xx, Color.FromArgb(rr, rr, rr));
                    }
                }
            }

            return bitmap;
        }
    }
}
