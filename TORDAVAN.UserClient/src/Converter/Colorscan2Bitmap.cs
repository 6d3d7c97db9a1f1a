/*
 * Renders a ColorScanData block as a red area under the scan curve on a white, square bitmap and
 * returns it as a BMP blob. The side length follows the number of steps between From and To,
 * clamped to 200..3500 pixels. X is scaled so that the From..To range fills the width, and values
 * are scaled so that MaxValue fills the height. Input that does not unpack, or whose range is less
 * than two steps wide, yields default(BlobData).
 */
using System;

using System.Drawing;

namespace TORDAVAN.UserClient.Converter
{
    using System.Reflection;

    using VELNENEX.Core;
    using static VELNENEX.Core.Types.Blob;

    using log4net;

    using TORDAVAN.UserClient.Data.Blocks;

    public class Colorscan2Bitmap : MimeConverter
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const string _ClassIDString = "afd18022-1052-4a1e-a5e1-ddd98f126782";

        public static readonly ObjectID _ClassID = new ObjectID("afd18022-1052-4a1e-a5e1-ddd98f126782");

        public Colorscan2Bitmap(IComplexProperty parent) : base(parent) { }

        public override BlobData Convert(BlobData src)
        {
            Bitmap bitmap = null;
            ColorScanData cs = BlockData.TryUnpack(src) as ColorScanData;
            if (cs == null)
            {
                return default(BlobData);
            }

            Log.Debug("MimeConverter Colorscan -> Bitmap");
            // Holds one baseline start point, one point per sample, and two closing points on the
            // baseline.
            PointF[] pts = new PointF[cs.Length + 3];

            float stepS = cs.Step;
            float minX = System.Math.Min(cs.From, cs.To);
            float maxX = System.Math.Max(cs.From, cs.To);
            if ((((maxX - minX) / 2.0f) < stepS))
            {
                return default(BlobData);
            }

            // Example: From 380, To 780, Step 5 gives 400 / 5 + 1 = 81, which is raised to 200;
            // Step 0.1 gives 4001, which is cut to 3500.
            int intMaxX = (int)System.Math.Floor((maxX - minX) / stepS + 1);
            if (3500 < intMaxX)
            {
                intMaxX = 3500;
            }
            if (intMaxX < 200)
            {
                intMaxX = 200;
            }

            int intMaxY = intMaxX;
            float factorX = (float)intMaxX / (float)(maxX - minX);
            // Maps cs.MaxValue to the full bitmap height, which equals the width.
            float factorY = (float)intMaxY / (float)(cs.MaxValue);

            //start
            int nextStep = 0;
            // X starts at From, not at minX, and moves toward To, so a scan where From is greater
            // than To is drawn from right to left.
            float startX = cs.From;
            float stepX = (cs.From <= cs.To) ? System.Math.Abs(stepS) : -System.Math.Abs(stepS);
            pts[nextStep].X = (float)((startX - minX) * factorX);
            // Image y grows downward, so MaxValue * factorY is the bottom edge and samples are
            // drawn as MaxValue - value: with MaxValue 100 and a height of 200, a value of 75
            // lands at y 50.
            pts[nextStep].Y = (float)(cs.MaxValue * factorY);
            nextStep++;
            //values
            for (int i = 0; i < cs.Length; i++)
            {
                pts[nextStep].X = (float)((startX - minX) * factorX);
                pts[nextStep].Y = (float)((cs.MaxValue - cs[i]) * factorY);
                nextStep++;
                startX += stepX;
            }
            //now the fag end
            pts[nextStep].X = (float)((startX - minX) * factorX);
            pts[nextStep].Y = (float)(cs.MaxValue * factorY);
            nextStep++;
            pts[nextStep].X = (float)((cs.From - minX) * factorX);
            pts[nextStep].Y = (float)(cs.MaxValue * factorY);
            nextStep++;

            Log.DebugFormat("Colorscan2Bitmap.Convert X={0}<>{1}stepS={2} W={3} H={4}", minX, maxX, stepS, intMaxX, intMaxY);
            bitmap = new Bitmap(intMaxX, intMaxY);

            Pen blackPen = new Pen(Color.Black);
            SolidBrush redBrush = new SolidBrush(Color.Red);
            using(Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.FillPolygon(redBrush, pts);
            }

            BlobData blob = new BlobData("image/bitmap");
            System.IO.MemoryStream streamMem = new System.IO.MemoryStream();
            bitmap.Save(streamMem, System.Drawing.Imaging.ImageFormat.Bmp);
            blob.Data = streamMem.ToArray();
            bitmap.Dispose();
            return blob;
        }
        
    }
}
