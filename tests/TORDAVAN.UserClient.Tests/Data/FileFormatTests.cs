/*
 * Exercises file formats without a database. A 3 x 2 grid is written as binary KRS and as CSV, an
 * SFN text scan is read back, the angle-sensor lookup CSV is checked for its direction, and the
 * UnitType to ResultUnit mapping is tested both ways. Each instance works in its own temp
 * directory, which the constructor creates and Dispose deletes; Write puts a given text there and
 * returns its path.
 */
using System;
using System.Globalization;
using System.IO;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Datatypes;
using Xunit;
using static TORDAVAN.General.Result;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// Grid CSV/KRS export, SFN scan import, the angle-sensor lookup CSV and
    /// the unit type mapping.
    /// </summary>
    public class FileFormatTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "files_" + Guid.NewGuid().ToString("N"));

        public FileFormatTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Grid_is_exported_as_KRS_and_CSV()
        {
            // This gives 3 columns (H -1..1) and 2 rows (V 0..1) holding 10 * y + x, so 12 is the
            // largest cell.
            var grid = new GridData(-1, 1, 1, 0, 1, 1, false, 25, ResultUnit.Candela);
            for (int y = 0; y < grid.YCount; y++)
                for (int x = 0; x < grid.XCount; x++)
                    grid[y, x] = 10 * y + x;
            // The extremes are recomputed from the directly written cells before either export
            // runs.
            grid.UpdateMinMax();

            string krs = Path.Combine(_dir, "grid.krs");
            Assert.True(grid.WriteToKRSfile(krs));
            using (var reader = new BinaryReader(File.OpenRead(krs)))
            {
                // The header starts with four UInt16 values, and the last two of them are the
                // column count 3 and the row count 2.
                Assert.Equal(1, reader.ReadUInt16());
                Assert.Equal(0, reader.ReadUInt16());
                Assert.Equal(3, reader.ReadUInt16());
                Assert.Equal(2, reader.ReadUInt16());
                // Seven singles follow: H from and to, V from and to, the two steps, and the
                // distance 25.
                Assert.Equal(new[] { -1f, 1f, 0f, 1f, 1f, 1f, 25f }, new[] { reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle() });
                // The next three singles are skipped unchecked, and the single after them is
                // expected to be 10, the value of grid[1, 0].
                reader.ReadSingle(); reader.ReadSingle(); reader.ReadSingle();
                Assert.Equal(10f, reader.ReadSingle());
            }

            string csv = Path.Combine(_dir, "grid.csv");
            // This uses German culture with ';' as field separator, and the check only looks for
            // the "X min" label and the cell value 12.
            Assert.True(grid.WriteToCSVfile(csv, ';', CultureInfo.GetCultureInfo("de-DE")));
            string text = File.ReadAllText(csv);
            Assert.Contains("X min", text);
            Assert.Contains("12", text);
        }

        [Fact]
        public void Scan_is_read_from_an_SFN_file()
        {
            // Header lines with comma decimals describe a scan from -1 to 1 in steps of 0.5 at V 2
            // and 25 m. The five data rows hold 1.5, 2.5, 4, 2.5 and 1.5.
            string sfn = Write("scan.sfn", ",;\r\nTYPE;SCAN\r\nUNIT;CD\r\nHOR START;-1,0\r\nHOR STOP;1,0\r\nHOR STEP;0,5\r\nVER POS;2,0\r\nDIST;25\r\nH;V;RESULT\r\n-1,0;2,0;1,5\r\n-0,5;2,0;2,5\r\n0,0;2,0;4,0\r\n0,5;2,0;2,5\r\n1,0;2,0;1,5\r\n");
            ScanData scan = ScanData.ReadFromFile(sfn);
            Assert.NotNull(scan);
            Assert.Equal(5, scan.Length);
            // Index 2 is the sample at H 0, the peak of the file, and it also becomes MaxValue.
            Assert.Equal(4f, scan[2]);
            Assert.Equal(4f, scan.MaxValue);
            Assert.Equal(ResultUnit.Candela, scan.Unit);
            Assert.Equal(25f, scan.Distance);
            // An empty file yields null rather than an empty scan.
            Assert.Null(ScanData.ReadFromFile(Write("scan.txt", "")));
        }

        [Fact]
        public void Angle_sensor_table_is_read_and_its_direction_checked()
        {
            // Values come from the v1 column, and the ascending indices 0, 1, 2 give direction 1.
            Assert.True(AngleSensorType.ReadCSVvalues(Write("asa.csv", "idx;v1;v2\r\n0;0,0;0,1\r\n1;1,5;1,6\r\n2;3,0;3,1\r\n"), out double[] values, out int direction));
            Assert.Equal(new[] { 0.0, 1.5, 3.0 }, values);
            Assert.Equal(1, direction);

            // The negative indices -0 and -1 give direction -1, and the v1 entry 2000 is expected
            // back as 200.
            Assert.True(AngleSensorType.ReadCSVvalues(Write("big.csv", "idx;v1;v2\r\n-0;0;1\r\n-1;2000;2001\r\n"), out values, out direction));
            Assert.Equal(new[] { 0.0, 200.0 }, values);
            Assert.Equal(-1, direction);

            // Three files are rejected: one mixes index signs, one jumps from index 0 to 2, and
            // one has a single row whose v1 of 5 lies above its v2 of 1.
            Assert.False(AngleSensorType.ReadCSVvalues(Write("mixed.csv", "idx;v1;v2\r\n0;0;1\r\n-1;2;3\r\n"), out _, out _));
            Assert.False(AngleSensorType.ReadCSVvalues(Write("gap.csv", "idx;v1;v2\r\n0;0;1\r\n2;2;3\r\n"), out _, out _));
            Assert.False(AngleSensorType.ReadCSVvalues(Write("order.csv", "idx;v1;v2\r\n0;5;1\r\n"), out _, out _));
        }

        [Fact]
        public void Unit_types_map_to_result_units_and_back()
        {
            // Each of the seven UnitType ids must survive the round trip to a ResultUnit and back
            // through the two getUnit overloads.
            foreach (var id in new[] { UnitType.Lx, UnitType.Cd, UnitType.mCd, UnitType.mW, UnitType.McdProLx, UnitType.CdProQm, UnitType.Lm })
                Assert.Equal(id, UnitType.getUnit(UnitType.getUnit(id)));
            Assert.Equal(ResultUnit.Lux, UnitType.getUnit(UnitType.Lx));
            Assert.Equal(ResultUnit.Millicandela, UnitType.getUnit(UnitType.mCd));
            Assert.Equal(UnitType.Lx, UnitType.getUnit(ResultUnit.lx));
            // The string overload maps the name "candela" to Cd, and the next line maps an empty
            // string to Cd too.
            Assert.Equal(UnitType.Cd, UnitType.getUnit("candela"));
            Assert.Equal(UnitType.Cd, UnitType.getUnit(""));
            Assert.Equal("cd/m²", UnitType.getUnitString(UnitType.CdProQm));
        }
    }
}
