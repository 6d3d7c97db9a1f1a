using System;
using System.IO;
using System.Linq;
using System.Text;
using TORDAVAN.UserClient.ImportPrograms;
using VELNENEX.Core;
using Xunit;
using Cmd = TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.Tests.Combination
{
    /// <summary>
    /// The database and the temporary directory are created per test and released in Dispose, with
    /// the database disposed first.
    /// </summary>
    public class ProgramImportTests : IDisposable
    {
        private readonly CombinationDatabase _db = new CombinationDatabase();
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "import_" + Guid.NewGuid().ToString("N"));

        public ProgramImportTests() => Directory.CreateDirectory(_dir);

        public void Dispose()
        {
            _db.Dispose();
            Directory.Delete(_dir, true);
        }

        /// <summary> writes a dBase III table with character columns of width 12 </summary>
        private string WriteDbf(string name, string[] columns, params string[][] records)
        {
            const int width = 12;
            string path = Path.Combine(_dir, name);
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // 32-byte file header, plus one 32-byte descriptor per column, plus the 0x0D
                // terminator. For 10 columns that is 353.
                short headerLength = (short)(32 + 32 * columns.Length + 1);
                // One deletion-flag byte plus 12 bytes per column. For 10 columns that is 121.
                short recordLength = (short)(1 + width * columns.Length);
                // Version byte 0x03: dBase III without a memo file.
                writer.Write((byte)0x03);
                // The last-update date bytes.
                writer.Write(new byte[] { 124, 1, 1 });
                // The record count as a 32-bit little-endian integer, followed by the two 16-bit
                // lengths.
                writer.Write(records.Length);
                writer.Write(headerLength);
                writer.Write(recordLength);
                // Reserved bytes that fill the file header up to 32 bytes.
                writer.Write(new byte[20]);
                foreach (string column in columns)
                {
                    var descriptor = new byte[32];
                    // The field name takes bytes 0 to 10, so a column name must stay within 10
                    // ASCII characters to keep a terminating zero.
                    Encoding.ASCII.GetBytes(column).CopyTo(descriptor, 0);
                    descriptor[11] = (byte)'C';
                    descriptor[16] = width;
                    writer.Write(descriptor);
                }
                writer.Write((byte)0x0D);
                foreach (string[] record in records)
                {
                    // A space flag marks the record as not deleted.
                    writer.Write((byte)' ');
                    foreach (string value in record)
                        writer.Write(Encoding.ASCII.GetBytes(value.PadRight(width)));
                }
                // The dBase end-of-file marker.
                writer.Write((byte)0x1A);
            }
            return path;
        }

        [Fact]
        public void Clipper_program_records_become_points_scans_and_areas()
        {
            // Step columns are in hundredths: X_STEP 50 becomes a step of 0.5, and 100 and 25
            // become 1 and 0.25.
            var columns = new[] { "X_0", "X1_0", "Y_0", "Y1_0", "X_STEP", "Y_STEP", "SOLLMIN", "SOLLMAX", "MIN_MAX", "PRG" };
            // Start equal to end in both axes gives a point, equal Y only gives a horizontal scan,
            // and distinct ranges give an area.
            string file = WriteDbf("HL.DBF", columns,
                new[] { "2.5", "2.5", "-1", "-1", "0", "0", "10", "", "1", "HEADLAMP 1" },
                new[] { "-20", "20", "0", "0", "50", "0", "", "", "0", "HEADLAMP 1" },
                new[] { "-10", "10", "-5", "5", "100", "25", "", "30", "2", "HEADLAMP 1" });
            IRepository repository = _db.Repository;

            var context = new ImportClipperContext(repository, ObjectID.Null, new[] { file });
            // Character fields are space-padded to 12, so the listed name is trimmed before
            // comparing.
            Assert.Equal("HEADLAMP 1", context.getNames().Single().Trim());
            // Called between listing the names and importing; the test requires it to report true.
            Assert.True(context.ResetFile());
            var program = repository.create<Cmd.Program>(Cmd.Program._ClassID, false);
            program._ImportClipper(context);
            // Closing releases the table file before Dispose deletes the directory.
            context.Close();

            Assert.Equal("HEADLAMP 1", program.Name);
            var commands = program.AllCommands().ToList();
            Assert.Equal(3, commands.Count);
            var point = Assert.IsType<Cmd.Point>(commands[0]);
            Assert.Equal(2.5f, point.H);
            Assert.Equal(-1f, point.V);
            Assert.False(point.miniTest);
            var scan = Assert.IsType<Cmd.Scan>(commands[1]);
            Assert.Equal(Datatypes.Direction.Horizontal, scan.Direction);
            Assert.Equal(-20f, scan.From);
            Assert.Equal(20f, scan.To);
            Assert.Equal(0.5f, scan.Step);
            var area = Assert.IsType<Cmd.Area>(commands[2]);
            Assert.Equal(-10f, area.FromH);
            Assert.Equal(5f, area.ToV);
            Assert.Equal(1f, area.StepH);
            Assert.Equal(0.25f, area.StepV);
            Assert.True(area.maxiTest);
            Assert.False(area.miniTest);
            Assert.Equal(Datatypes.UnitType.Lx, area.ResultUnit);
        }

        [Fact]
        public void Atf_file_is_not_imported_because_its_layout_is_unknown()
        {
            string file = Path.Combine(_dir, "TEST.ATF");
            // A file that holds only a [SAMPLE] section; the test expects the same empty result as
            // for a missing file.
            File.WriteAllText(file, "[SAMPLE]\r\n");

            var missing = new ImportATFContext(Path.Combine(_dir, "missing.ATF"), null);
            Assert.Equal(ObjectID.Null, missing.ImportATF(_db.Repository, ObjectID.Null));
            var context = new ImportATFContext(file, null);
            Assert.Equal(ObjectID.Null, context.ImportATF(_db.Repository, ObjectID.Null));
            Assert.Null(context.LimesATF.Sample);
        }
    
        [Fact]
        public void Krs_and_sfn_files_named_in_an_oa_file_are_loaded_as_grid_and_scan_blobs()
        {
            IRepository repository = _db.Repository;
            // The translation dictionary named "OA" maps each exported object type to a class, and
            // its DATA field to a field of that class, through one ini text per type.
            var translations = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "OA");
            var ini = translations._Create<TextFile>(TextFile._ClassID, "area.ini");
            string text = "[COMPLEX]\r\nAREA=" + Cmd.Area._ClassID + "\r\n[FIELDS]\r\nDATA=" + Cmd.Area._fieldID_Data + "\r\n";
            ini.Data = new VELNENEX.Core.Types.Blob.BlobData("text/plain", Encoding.ASCII.GetBytes(text));
            text = "[COMPLEX]\r\nSCAN=" + Cmd.Scan._ClassID + "\r\n[FIELDS]\r\nDATA=" + Cmd.Scan._fieldID_Data + "\r\n";
            translations._Create<TextFile>(TextFile._ClassID, "scan.ini").Data = new VELNENEX.Core.Types.Blob.BlobData("text/plain", Encoding.ASCII.GetBytes(text));
            string sfn = Path.Combine(_dir, "line.sfn");
            // Values are written with decimal commas. The scan must read 1,5 and 20,5 as 1.5 and
            // 20.5, and UNIT cd must set the unit.
            File.WriteAllText(sfn, ",;\r\nVER.START;-2\r\nVER.STOP;2\r\nVER.STEP;2\r\nHOR.POS;1,5\r\nDIST;25\r\nUNIT;cd\r\nH;V;RESULT\r\n1,5;-2;10\r\n1,5;0;20,5\r\n1,5;2;30\r\n");

            string krs = Path.Combine(_dir, "lamp.krs");
            using (var writer = new BinaryWriter(File.Create(krs)))
            {
                writer.Write((ushort)1); writer.Write((ushort)0); writer.Write((ushort)2); writer.Write((ushort)2);
                // Steps 5 and 1, offsets 0 and 0, distance 25, then the calibration and version
                // floats, then four values. X positions are 0 and 5.
                foreach (float f in new[] { 5f, 1f, 0f, 0f, 25f, 1f, 1f, 7f, 8f, 9f, 10f })
                    writer.Write(f);
            }
            string file = Path.Combine(_dir, "program.oa");
            // Area 2 names a file that does not exist. Its data must stay empty while Area 1 and
            // Scan 1 still load.
            File.WriteAllText(file,
                "EXPORTED OBJECT A1 ('AREA') {\r\n  OBJECT_NAME : 'Area 1'\r\n  DATA : '" + krs + "'\r\n}\r\n" +
                "EXPORTED OBJECT A2 ('AREA') {\r\n  OBJECT_NAME : 'Area 2'\r\n  DATA : '" + Path.Combine(_dir, "none.krs") + "'\r\n}\r\n" +
                "EXPORTED OBJECT S1 ('SCAN') {\r\n  OBJECT_NAME : 'Scan 1'\r\n  DATA : '" + sfn + "'\r\n}\r\n");
            var target = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Imported");

            // "OA" is the name of the translation dictionary created above.
            var context = new TORDAVAN.UserClient.ImportPrograms.ImportOAContext(repository, "OA", file);
            context.ImportOA(file, target, ObjectID.Null);

            var area = target._Locate("Area 1") as Cmd.Area;
            Assert.NotNull(area);
            var grid = (Data.Blocks.GridData)Data.Blocks.BlockData.Unpack(area.Data);
            Assert.Equal(new[] { 7f, 8f, 9f, 10f }, grid.GetAllValues().ToArray());
            Assert.Equal(new[] { 0f, 5f }, grid.XPositions.ToArray());
            Assert.True(((Cmd.Area)target._Locate("Area 2")).Data.IsEmpty);
            var scan = (Data.Blocks.ScanData)Data.Blocks.BlockData.Unpack(((Cmd.Scan)target._Locate("Scan 1")).Data);
            Assert.Equal(new[] { 10f, 20.5f, 30f }, Enumerable.Range(0, 3).Select(i => scan[i]).ToArray());
            Assert.Equal(TORDAVAN.General.Result.ResultUnit.cd, scan.Unit);
        }
    }
}
