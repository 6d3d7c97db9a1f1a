using System;
using System.IO;
using System.Linq;
using System.Text;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.GridDataExport;
using TORDAVAN.UserClient.GridDataImport;
using Tools.LucidInterop.LID;
using Xunit;
using static TORDAVAN.General.Result;
using ExportFormats = TORDAVAN.UserClient.GridDataExport.Formats;
using ImportFormats = TORDAVAN.UserClient.GridDataImport.Formats;

namespace TORDAVAN.UserClient.Tests.Combination
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own temporary directory,
    /// and Dispose removes it with everything written into it.
    /// </summary>
    public class GridDataImportExportTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "griddata_" + Guid.NewGuid().ToString("N"));

        public GridDataImportExportTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Three H positions and four V positions, with value = 100 * row + column + 0.5. The
        /// minimum is grid[0, 0] = 0.5 at (-10, -5), and the maximum is grid[3, 2] = 302.5 at (10,
        /// 10).
        /// </summary>
        private static GridData CandelaGrid()
        {
            var grid = new GridData(new[] { -10f, 0f, 10f }, new[] { -5f, 0f, 5f, 10f }, 25, ResultUnit.Candela);
            for (int y = 0; y < grid.YCount; y++)
                for (int x = 0; x < grid.XCount; x++)
                    grid[y, x] = 100 * y + x + 0.5f;
            return grid;
        }

        [Fact]
        public void Krs_file_is_imported_by_its_extension()
        {
            // The upper-case extension checks that the importer picks the KRS format without
            // regard to case.
            string file = Path.Combine(_dir, "lamp.KRS");
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                writer.Write((ushort)1); writer.Write((ushort)0);
                writer.Write((ushort)3); writer.Write((ushort)2);          // x count, y count
                // Positions are offset + i * step. X is -2.5 + i * 2.5, giving -2.5, 0, 2.5. Y is
                // -1 + i * 1, giving -1, 0.
                foreach (float f in new[] { 2.5f, 1f, -2.5f, -1f, 25f, 1f, 3f }) // steps, offsets, distance, calib, version
                    writer.Write(f);
                // Values come row by row. The negative -3 and the NaN must both come back as 0.
                foreach (float v in new[] { 1f, 2f, -3f, 4f, float.NaN, 6f })
                    writer.Write(v);
            }

            GridData grid = new GridDataImporter().ImportGridData(file);

            Assert.Equal(new[] { -2.5f, 0f, 2.5f }, grid.XPositions.ToArray());
            Assert.Equal(new[] { -1f, 0f }, grid.YPositions.ToArray());
            Assert.Equal(new[] { 1f, 2f, 0f, 4f, 0f, 6f }, grid.GetAllValues().ToArray());
            Assert.Equal(25f, grid.Distance);
            Assert.Equal(ResultUnit.McdProLx, grid.Unit);
            // The grid name is the file name without its extension.
            Assert.Equal("lamp", grid.Name);
        }

        [Fact]
        public void Lvk_text_is_imported_and_uneven_steps_are_rejected()
        {
            // The layout is X count 2, Y count 3, the X positions, the Y positions, then six
            // values row by row. The entry with the truncated exponent "0.000000E+" must read as
            // 0.
            string text = "2\n3\n-5\n5\n0\n1\n2\n1.5\n2.5\n3.5\n4.5\n0.000000E+\n6.5\n";
            GridData grid = new GridDataImporter(ImportFormats.LVK).ImportGridData(new MemoryStream(Encoding.ASCII.GetBytes(text)));

            Assert.Equal(new[] { -5f, 5f }, grid.XPositions.ToArray());
            Assert.Equal(new[] { 0f, 1f, 2f }, grid.YPositions.ToArray());
            Assert.Equal(new[] { 1.5f, 2.5f, 3.5f, 4.5f, 0f, 6.5f }, grid.GetAllValues().ToArray());
            Assert.Equal(ResultUnit.Candela, grid.Unit);
            // The minimum of 0 comes from the truncated entry, not from any written value.
            Assert.Equal((6.5f, 0f), (grid.MaxValue, grid.MinValue));

            // A single X position and Y positions 0, 1, 3. The steps 1 and 2 differ, so the import
            // must throw.
            string uneven = "1\n3\n0\n0\n1\n3\n1\n1\n1\n";
            Assert.Throws<GridDataImportFormatException>(() =>
                new GridDataImporter(ImportFormats.LVK).ImportGridData(new MemoryStream(Encoding.ASCII.GetBytes(uneven))));
        }

        [Fact]
        public void Ies_export_and_import_give_back_the_grid()
        {
            string file = Path.Combine(_dir, "lamp.ies");
            GridData original = CandelaGrid();
            // The timestamp is set so the test can check that it survives the IES round trip.
            original.DateTime = new DateTime(2024, 5, 17);

            new GridDataExporter(ExportFormats.IES).Export(original, null, file);
            // The exported text must carry the exporter's identifying string.
            Assert.Contains("ELVIFEN SoLiT", File.ReadAllText(file));
            GridData imported = new GridDataImporter().ImportGridData(file);

            Assert.Equal(original.XPositions.ToArray(), imported.XPositions.ToArray());
            Assert.Equal(original.YPositions.ToArray(), imported.YPositions.ToArray());
            // Values are compared for exact float equality, so the IES text must keep every digit
            // of e.g. 302.5.
            Assert.Equal(original.GetAllValues().ToArray(), imported.GetAllValues().ToArray());
            Assert.Equal(ResultUnit.Candela, imported.Unit);
            Assert.Equal(new DateTime(2024, 5, 17), imported.DateTime);
        }

        [Fact]
        public void Imported_measurement_holds_the_grid_as_its_area_program()
        {
            string file = Path.Combine(_dir, "lamp.ies");
            new GridDataExporter(ExportFormats.IES).Export(CandelaGrid(), null, file);

            using (var db = new CombinationDatabase())
            {
                var measurement = new GridDataImporter().ImportMeasurement(file, db.Repository);

                var area = db.Repository.TryGet<Commands.Area>(measurement.Program);
                Assert.Equal(measurement.ObjectID, area.Parent);
                // The area bounds and steps come from the grid positions: H from -10 to 10 in
                // steps of 10, V from -5 to 10 in steps of 5.
                Assert.Equal((-10f, 10f, 10f, -5f, 10f, 5f), (area.FromH, area.ToH, area.StepH, area.FromV, area.ToV, area.StepV));
                // The maximum of 302.5 sits at the last column and last row, so at H 10 and V 10.
                Assert.Equal((302.5f, 10f, 10f), (area.maxValue, area.maxHPosition, area.maxVPosition));
                Assert.Equal(CandelaGrid().GetAllValues().ToArray(), ((GridData)BlockData.Unpack(area.Data)).GetAllValues().ToArray());
            }
        }

        [Fact]
        public void Csv_export_writes_rows_from_top_to_bottom()
        {
            var stream = new MemoryStream();
            new GridDataExporter(ExportFormats.CSV).Export(CandelaGrid(), null, stream);
            // Rows are separated by CRLF. Empty entries are dropped so that a trailing line break
            // adds no element.
            string[] lines = Encoding.UTF8.GetString(stream.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal("sep=;", lines[0]);
            // The header row holds the H positions. The first data row is the highest V (10), so
            // the bottom row V -5 is lines[5].
            Assert.Equal("V/H;-10;0;10", lines[1]);
            Assert.Equal("10;300.5;301.5;302.5", lines[2]);
            Assert.Equal("-5;0.5;1.5;2.5", lines[5]);
        }

        [Fact]
        public void Lid_document_holds_the_grid_by_column_and_row_and_its_file_is_refused()
        {
            GridData grid = CandelaGrid();
            // Row 1 (V 0), column 2 (H 10) is set to NaN to check how the LID matrix stores a
            // missing value.
            grid[1, 2] = float.NaN;

            LidDocument document = LidExportFormat.ToLidDocument(grid);

            // U runs over the columns (H, 3) and V over the rows (4), so the matrix is indexed
            // [column, row, 0].
            Assert.Equal((3, 4), (document.Sizes.USize, document.Sizes.VSize));
            Assert.Equal((-10f, 10f, -5f, 10f), (document.ParameterRange.UMin, document.ParameterRange.UMax, document.ParameterRange.VMin, document.ParameterRange.VMax));
            // [1, 3, 0] is column 1, row 3: 100 * 3 + 1 + 0.5 = 301.5.
            Assert.Equal(301.5f, document.IntensityMatrix[1, 3, 0]);
            // [2, 1, 0] is the NaN cell, stored as 0.
            Assert.Equal(0f, document.IntensityMatrix[2, 1, 0]);
            // the LID file layout is not in the code: the writer refuses with an I/O error
            Assert.Throws<GridDataExportIoException>(() => new GridDataExporter(ExportFormats.LID).Export(CandelaGrid(), null, new MemoryStream()));
        }

        [Fact]
        public void Eulumdat_is_not_supported()
        {
            // The LDT extension is recognised but refused when importing.
            Assert.Throws<GridDataImportFormatException>(() =>
                new GridDataImporter().ImportGridData(new MemoryStream(new byte[10]), "lamp.ldt"));

            var stream = new MemoryStream();
            new GridDataExporter(ExportFormats.Eulumdat).Export(CandelaGrid(), null, stream);
            // The Eulumdat export throws nothing and leaves the stream empty.
            Assert.Equal(0, stream.Length);

            // A null grid is refused as a format error, not as an argument error.
            Assert.Throws<GridDataExportFormatException>(() => new GridDataExporter(ExportFormats.CSV).Export(null, null, stream));
            Assert.Throws<GridDataImportFormatException>(() => new GridDataImporter().ImportGridData(new MemoryStream(), "lamp.xyz"));
        }
    }
}
