/*
 * Converts a packed grid BLOB into a bitmap with a Grid2Bitmap taken from a CombinationDatabase
 * repository. It also reads a laser projector configuration from a .cnf file and round-trips it
 * through its BLOB form. The bitmap test decodes the returned bytes with System.Drawing to check
 * the size and grey levels. The projector test works in its own temporary directory, which is
 * removed in finally.
 */
using System;
using System.Drawing;
using System.IO;
using TORDAVAN.UserClient.Converter;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Tests.Combination;
using VELNENEX.Core;
using Xunit;
using static TORDAVAN.General.Result;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// The grid BLOB drawn as a grey-scale bitmap (GDI+ under Xvfb) and the laser
    /// projector configuration blob round trip.
    /// </summary>
    public class ConverterTests : IDisposable
    {
        private readonly CombinationDatabase _db = new CombinationDatabase();
        private IRepository Repository => _db.Repository;

        public void Dispose() => _db.Dispose();

        [Fact]
        public void Grid_blob_becomes_a_grey_bitmap()
        {
            var grid = new GridData(-2, 2, 1, -1, 1, 1, false, 25, ResultUnit.Candela);
            grid[2, 4] = 100;   // top right
            // Only one cell is non-zero, so the grey scale runs from 0 up to that single peak.
            grid.UpdateMinMax();

            var converter = Repository.create<Grid2Bitmap>(Grid2Bitmap._ClassID, false);
            converter.BMPWidth = 40;
            converter.BMPHeight = 20;
            // Pack gives the input BLOB the converter expects, and the converter returns a new
            // BLOB.
            var blob = converter.Convert(grid.Pack());

            Assert.Equal("image/bitmap", blob.MimeType);
            using (var bitmap = new Bitmap(new MemoryStream(blob.Data)))
            {
                Assert.Equal(40, bitmap.Width);
                Assert.Equal(20, bitmap.Height);
                // Bitmap row 0 is the top of the image, so the grid's last row is drawn there.
                Assert.True(bitmap.GetPixel(38, 0).R > 200);     // next to the peak: nearly white
                Assert.Equal(0, bitmap.GetPixel(0, 19).R);       // zero is black
            }
            // A scan BLOB is not a grid, so the converter returns a BLOB whose Data is null
            // instead of throwing.
            Assert.Null(converter.Convert(new ScanData(0, 1, 0, 1, false, 25, ResultUnit.Lux).Pack()).Data);
        }

        [Fact]
        public void Laser_projector_config_is_read_from_cnf_and_survives_the_blob()
        {
            string dir = Path.Combine(Path.GetTempPath(), "lap_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "calib.txt"), "matrix 1 2 3");
                string cnf = Path.Combine(dir, "projector.cnf");
                // CalibrationFilename is relative. FromFile finds it next to the .cnf file and
                // loads its text into CalibrationFilenameContent.
                File.WriteAllText(cnf, "{\"NetworkInterface\":\"eth1\",\"BaudRate\":115200,\"CalibrationFilename\":\"calib.txt\"}");

                LaserProjectorConfig config = LaserProjectorConfig.FromFile(cnf);
                Assert.Equal("eth1", config.NetworkInterface);
                Assert.Equal("matrix 1 2 3", config.CalibrationFilenameContent);

                // The calibration content travels inside the BLOB, so the copy still has it
                // without reading the file.
                LaserProjectorConfig copy = LaserProjectorConfig.FromBlob(config.ToBlob());
                Assert.Equal(115200, copy.BaudRate);
                Assert.Equal("matrix 1 2 3", copy.CalibrationFilenameContent);

                // A file that holds no JSON configuration makes FromFile return null.
                Assert.Null(LaserProjectorConfig.FromFile(Path.Combine(dir, "calib.txt")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
