/*
 * Renders a single-scan GridData block as a grayscale bitmap and returns it as a BMP-encoded blob.
 * Convert first fits the World rectangle to the grid and to the bitmap's aspect ratio. It then
 * samples the grid by interpolation at one point per pixel, filling rows in parallel, and scales
 * each value against the grid maximum into a gray level. Input that is not a grid, a multi-scan
 * grid, or a bitmap size of 1 or less in either direction yields the default blob.
 */
namespace TORDAVAN.UserClient.Converter
{
    using log4net;
    using TORDAVAN.UserClient.Data.Blocks;
    using VELNENEX.Core;
    using static VELNENEX.Core.Types.Blob;
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;

    /// <summary>
    /// <see cref="GridData"/> to Bitmap
    /// </summary>
    public class Grid2Bitmap : MimeConverter
    {
        /// <summary>
        /// When set, both the sample values and the maximum are passed through the natural
        /// logarithm before scaling.
        /// </summary>
        private bool m_UseLogarithm;
        public Grid2Bitmap(IComplexProperty parent)
            : base(parent)
        {
            this.m_UseLogarithm = false;
        }

        public override void _Initialize()
        {
            base._Initialize();
        }

        public override BlobData Convert(BlobData src)
        {
            var block = BlockData.TryUnpack(src) as GridData;
            // Both sizes must exceed 1 because the pixel spacing below divides by BMPWidth - 1 and
            // BMPHeight - 1.
            if (block != null && 1 < this.BMPWidth && 1 < this.BMPHeight)
            {
                var stepSize = (float) Math.Abs(block.XStep);
                if (block.YStep < block.XStep)
                    stepSize = (float) Math.Abs(block.YStep);

                Bitmap image = null;
                if (!block.IsMultiScan)
                {
                    Stopwatch w = new Stopwatch();
                    w.Start();

                    // World is copied and given a positive height; its Y is the top edge, since
                    // rows are sampled downward from it.
                    var world = this.World;
                    if (this.World.Height < 0)
                        world.Height = -this.World.Height;

                    // An empty World falls back to the whole grid, anchored at XMin and YMax;
                    // otherwise it is clamped so it starts no further left or higher than the grid
                    // and is no larger than it.
                    if (world.IsEmpty)
                    {
                        world.X = block.XMin;
                        world.Width = block.Width;
                        world.Y = block.YMax;
                        world.Height = block.Height;
                    }
                    else
                    {
                        if (world.X < block.XMin)
                            world.X = block.XMin;
                        if (block.Width < world.Width)
                            world.Width = block.Width;
                        if (block.YMax < world.Y)
                            world.Y = block.YMax;
                        if (block.Height < world.Height)
                            world.Height = block.Height;
                    }

                    float fx = BMPWidth;
                    float fy = BMPHeight;

                    float fBMP;
                    if (0 < fy)
                        fBMP = fx / fy;
                    else
                        fBMP = float.MaxValue;

                    float fWorld;
                    if (0 < world.Height)
                        fWorld = world.Width / world.Height;
                    else
                        fWorld = float.MaxValue;

                    // The area is padded, never cropped, to the bitmap's ratio and stays centred:
                    // for a 200x100 bitmap (ratio 2) and a 10x10 world, h is 20, d is 10, X moves
                    // left by 5 and Width becomes 20.
                    if (fWorld < fBMP)
                    {
                        var h = world.Height * fBMP;
                        var d = h - world.Width;
                        world.X -= d / 2;
                        world.Width += d;
                    }
                    else
                    {
                        // A 40x10 world with ratio 2 gives w2 = 20 and d = 10, so the top Y rises
                        // by 5 and Height becomes 20.
                        var w2 = world.Width / fBMP;
                        var d = w2 - world.Height;
                        world.Y += d / 2;
                        world.Height += d;
                    }

                    // Dividing by the pixel count minus one puts the first sample on one edge of
                    // the world and the last on the opposite edge.
                    var xStep = world.Width / (BMPWidth - 1);
                    var yStep = world.Height / (BMPHeight - 1);

                    image = new Bitmap(BMPWidth, BMPHeight);

                    double max = block.MaxValue;
                    if (this.m_UseLogarithm)
                        max = Math.Log(max);

                    // The 1% headroom keeps a value equal to the maximum below 256 after scaling:
                    // floor(256 / 1.01) is 253, so the byte cast does not wrap.
                    max *= 1.01;

                    var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, image.PixelFormat);
                    int bytesPerPixel = System.Drawing.Image.GetPixelFormatSize(image.PixelFormat) / 8;
                    int bitmapStride = data.Stride;
                    int length = bitmapStride * image.Height;

                    byte[] pixels = new byte[length];

                    // Each row writes only its own stride-sized slice of the shared buffer, so the
                    // parallel rows don't overlap; x restarts at world.X for every row.
                    Parallel.For(0, BMPHeight, (iy) =>
                    {
                        float y = world.Y - iy * yStep;

                        int offset = 0;
                        var index = iy * bitmapStride;
                        var x = world.X;
                        for (int ix = 0; ix < BMPWidth; ix++)
                        {
                            double yPred = block.InterpolatedValueAt(x, y);
                            // Zero and negative values, including negative logarithms, become
                            // black.
                            if (0 < yPred)
                            {
                                if (this.m_UseLogarithm)
                                    yPred = Math.Log(yPred);

                                if (yPred < 0)
                                    yPred = 0;
                            }
                            else
                            {
                                yPred = 0;
                            }

                            int col = 0;

                            if (0 < yPred && 0 < max)
                            {
                                col = (int) Math.Floor((yPred / max) * 256);
                            }

                            //Blue 
                            pixels[index + offset + 0] = (byte) col;

                            //Green
                            pixels[index + offset + 1] = (byte) col;

                            //Red
                            pixels[index + offset + 2] = (byte) col;

                            // Stepping by the full pixel size skips any bytes past blue, green and
                            // red, which keep the buffer's zero value.
                            offset += bytesPerPixel;

                            x += xStep;
                        }
                    }
                    );

                    // Copy the RGB values into the bitmap
                    Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
                    // The stride-padded buffer is copied in one block, and unlocking commits it to
                    // the bitmap before encoding.
                    image.UnlockBits(data);

                    w.Stop();
                }
                if (image != null)
                {
                    // The bitmap is disposed once encoded; only the BMP bytes leave this method.
                    var b = new BlobData("image/bitmap");

                    var fs = new MemoryStream();
                    image.Save(fs, ImageFormat.Bmp);
                    image.Dispose();

                    b.Data = fs.ToArray();

                    return b;
                }
            }

            return default(BlobData);
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly ObjectID _ClassID = new ObjectID("C8227495-FBA4-43BC-9657-C1896030D31F");
    }
}
