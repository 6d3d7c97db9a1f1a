using System;
using System.Drawing;
using System.IO;
using TORDAVAN.UserClient.Converter;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Tests.Combination;
using VELNENEX.Core;
using Xunit;
using static TORDAVAN.General.Result;
using static VELNENEX.Core.Types.Blob;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// The scan, colour scan, multi-scan and burn-in BLOB converters (GDI+ under Xvfb).
    /// The chart converters (Function1D2Bitmap, FlickerAcceptablity2Bitmap) throw TypeLoadException
    /// under Mono (its DataVisualization lacks CustomLabelsCollection) and are not run.
    /// </summary>
    public class ScanBitmapTests : IDisposable
    {
        private readonly CombinationDatabase _db = new CombinationDatabase();
        private IRepository Repository => _db.Repository;

        public void Dispose() => _db.Dispose();

        private static Bitmap Image(BlobData blob)
        {
            Assert.Equal("image/bitmap", blob.MimeType);
            return new Bitmap(new MemoryStream(blob.Data));
        }

        private static bool IsRed(Color c) => c.R == 255 && c.G == 0 && c.B == 0;
        private static bool IsWhite(Color c) => c.R == 255 && c.G == 255 && c.B == 255;

        [Fact]
        public void Scan_is_filled_red_below_its_curve()
        {
            // 0..10 step 1: 11 samples -> width 11, raised to 200; square; 20 px per degree,
            // 20 px per unit (max 10). Samples 0..5 = 10 (top edge), 6..10 = 5 (y = 100).
            var scan = new ScanData(0, 10, 0, 1, false, 25, ResultUnit.Lux);
            for (int i = 0; i < scan.Length; i++)
                scan[i] = i <= 5 ? 10 : 5;
            scan.UpdateMinMax();

            var converter = Repository.create<Scan2Bitmap>(Scan2Bitmap._ClassID, false);
            using (var bitmap = Image(converter.Convert(scan.Pack())))
            {
                Assert.Equal(200, bitmap.Width);
                Assert.Equal(200, bitmap.Height);
                Assert.True(IsRed(bitmap.GetPixel(50, 50)));
                Assert.True(IsWhite(bitmap.GetPixel(150, 50)));
                Assert.True(IsRed(bitmap.GetPixel(150, 150)));
            }
            Assert.Null(converter.Convert(new GridData(-1, 1, 1, 0, 1, 1, false, 25, ResultUnit.Candela).Pack()).Data);
        }

        [Fact]
        public void Colour_scan_draws_its_main_channel_and_refuses_a_short_range()
        {
            // -5..5 step 1, main channel (Y) rises 0..10: 20 px per degree, 20 px per unit;
            // the sample at x = 2.5 (pixel 150) reaches 7.5, i.e. pixel y = 50.
            var cs = new ColorScanData(-5, 5, 0, 1, false, 25, ResultUnit.Lux);
            for (int i = 0; i < cs.Length; i++)
            {
                cs[0, i] = 100;
                cs[1, i] = i;
                cs[2, i] = 100;
            }
            cs.UpdateMinMax();

            var converter = Repository.create<Colorscan2Bitmap>(Colorscan2Bitmap._ClassID, false);
            using (var bitmap = Image(converter.Convert(cs.Pack())))
            {
                Assert.Equal(200, bitmap.Width);
                Assert.True(IsRed(bitmap.GetPixel(150, 60)));
                Assert.True(IsWhite(bitmap.GetPixel(150, 40)));
                Assert.True(IsWhite(bitmap.GetPixel(30, 100)));   // x = -3.5: about 1.5 -> pixel y 170
                Assert.True(IsRed(bitmap.GetPixel(30, 190)));
            }

            // a range shorter than two steps gives no picture
            var narrow = new ColorScanData(0, 1, 0, 1, false, 25, ResultUnit.Lux);
            narrow[1, 0] = 1;
            narrow[1, 1] = 2;
            Assert.Null(converter.Convert(narrow.Pack()).Data);
        }

        [Fact]
        public void Multi_scan_draws_one_coloured_line_per_scan()
        {
            // H 0..8 step 1, two scans at 22 and 38: margin (22+38)*0.1 = 6 -> 16..44; y grid step 5,
            // height 6 steps = 30 from 15. x grid step 0.5 (8/10 rounded down to 1-2-5), plus one
            // label step on the left: 170 px / 8.5 = 20 px per degree, origin at x = 10 px;
            // 300 px / 30 = 10 px per unit. Scan 0 (red) at 300 - (22-15)*10 = 230, scan 1 (green) at 70.
            var block = new MultiScan(0, 8, 1, 0, 1, 1, 25, ResultUnit.Candela);
            for (int x = 0; x < block.XCount; x++)
            {
                block[0, x] = 22;
                block[1, x] = 38;
            }
            block.UpdateMinMax();

            var converter = Repository.create<MultiScan2Bitmap>(MultiScan2Bitmap._ClassID, false);
            converter.BMPWidth = 170;
            converter.BMPHeight = 300;
            using (var bitmap = Image(converter.Convert(block.Pack())))
            {
                Assert.Equal(170, bitmap.Width);
                Assert.True(IsRed(bitmap.GetPixel(105, 230)));
                Color green = bitmap.GetPixel(105, 70);
                Assert.True(green.R == 0 && green.G == 128 && green.B == 0);
                Color background = bitmap.GetPixel(105, 120);   // between the y grid lines (every 50 px)
                Assert.True(background.R == 0 && background.G == 0 && background.B == 0);
            }
        }

        [Fact]
        public void Burn_in_is_drawn_as_percent_of_its_first_sample()
        {
            // 9 samples, 40 then 37.2 from index 4: 0 % and -7 %. Range -17..10 -> y step 5, 30 units
            // from -20: 10 px per unit on 300 px; x step 0.5 + 0.5 shift: 20 px per sample on 170 px.
            // The -7 % part lies at 300 - (-7+20)*10 = 170, the 0 % part at 100.
            var burnin = new Burnin(0, 8, 0, 1, false, 25, ResultUnit.Candela);
            for (int i = 0; i < burnin.Length; i++)
                burnin[i] = i < 4 ? 40f : 37.2f;
            burnin.SampleIndex = 8;
            burnin.UpdateMinMax();

            var converter = Repository.create<Burnin2Bitmap>(Burnin2Bitmap._ClassID, false);
            converter.BMPWidth = 170;
            converter.BMPHeight = 300;
            using (var bitmap = Image(converter.Convert(burnin.Pack())))
            {
                Assert.True(YellowNear(bitmap, 135, 170));   // between samples 6 and 7
                Assert.True(YellowNear(bitmap, 45, 100));    // between samples 1 and 2
                Assert.False(YellowNear(bitmap, 135, 100));
            }
        }

        private static bool YellowNear(Bitmap bitmap, int x, int y)
        {
            for (int yy = y - 1; yy <= y + 1; yy++)
            {
                Color c = bitmap.GetPixel(x, yy);
                if (c.R > 200 && c.G > 200 && c.B < 60)
                    return true;
            }
            return false;
        }
    }
}
