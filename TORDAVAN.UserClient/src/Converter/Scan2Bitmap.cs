/*
 * Draws a one-dimensional scan as a filled red area chart on a white square bitmap and returns it
 * as a BMP blob. Convert unpacks the blob, sizes the bitmap from the sample count, maps each
 * sample to pixel coordinates, closes the outline along the bottom edge and fills it. Input that
 * does not unpack to ScanData gives the default result.
 */
namespace TORDAVAN.UserClient.Converter
{
    using log4net;
    using TORDAVAN.UserClient.Data.Blocks;
    using VELNENEX.Core;
    using static VELNENEX.Core.Types.Blob;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// <see cref="ScanData"/> to Bitmap
    /// </summary>
    public class Scan2Bitmap : MimeConverter
    {
        public Scan2Bitmap(IComplexProperty parent)
            : base(parent)
        {
        }

        public override void _Initialize()
        {
            base._Initialize();
        }

        public override BlobData Convert(BlobData src)
        {
            Bitmap image = null;
            var block = BlockData.TryUnpack(src) as ScanData;
            if (block != null)
            {
                Log.Debug("MimeConverter Scan -> Bitmap");

                // Holds one baseline point before the samples and two after them, so the outline
                // closes along the bottom edge.
                var step = new PointF[3 + block.Length];
                var x = block.From;
                var d = block.Step;
                var xmin = System.Math.Min(block.From, block.To);
                var xmax = System.Math.Max(block.From, block.To);
                // Gives one pixel column per sample, clamped to 200..3500. Example: From 0, To 100
                // and Step 0.5 give 201, while Step 1 gives 101, which is raised to 200.
                var W = (int) System.Math.Floor((xmax - xmin) / d + 1);
                if (W > 3500) W = 3500;
                if (W < 200) W = 200;

                // The bitmap is square, and ky scales MaxValue to the full height.
                var H = W;
                var kx = W / (xmax - xmin);
                var ky = H / block.MaxValue;

                var n = 0;

                step[n].X = (x - xmin) * kx;
                // MaxValue times ky equals H, which is the bottom edge of the bitmap.
                step[n].Y = (float) (block.MaxValue * ky);
                n++;

                for (int i = 0; i < block.Length; i++)
                {
                    step[n].X = (x - xmin) * kx;
                    // Subtracting from MaxValue flips the axis, so larger samples sit nearer the
                    // top.
                    step[n].Y = (block.MaxValue - block[i]) * ky;
                    n++;
                    x += d;
                }

                step[n].X = (x - xmin) * kx;
                step[n].Y = (float) (block.MaxValue * ky);
                n++;
                // Returns to the starting x on the baseline, which closes the polygon.
                step[n].X = (block.From - xmin) * kx;
                step[n].Y = (float) (block.MaxValue * ky);
                n++;

                Log.DebugFormat("Scan2Bitmap.Convert X={0}<>{1}stepS={2} W={3} H={4}", xmin, xmax, d, W, H);

                image = new Bitmap(W, H);

                var blackpen = new Pen(Color.Black);
                var brush = new SolidBrush(Color.Red);
                using (var g = Graphics.FromImage(image))
                {
                    g.Clear(Color.White);
                    g.FillPolygon(brush, step);
                }

                if (image != null)
                {
                    var b = new BlobData("image/bitmap");

                    MemoryStream fs = new MemoryStream();
                    image.Save(fs, ImageFormat.Bmp);
                    image.Dispose();

                    b.Data = fs.ToArray();

                    return b;
                }
            }

            return default(BlobData);
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly ObjectID _ClassID = new ObjectID("48f63311-444f-4dbe-8e45-1b024ced996e");
    }
}
