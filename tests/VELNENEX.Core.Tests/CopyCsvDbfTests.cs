/*
 * Covers three ways data leaves or enters the repository. Copy duplicates a folder with new IDs,
 * CSV export writes one row per object in the given folders, and DBF import walks the records of
 * several dBase files one file at a time. WriteDbf builds the dBase files that the import test
 * reads.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using VELNENEX.Core;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class CopyCsvDbfTests
    {
        [Fact]
        public void Copy_of_a_folder_gets_new_ids_and_copies_its_group_members()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                Dictionary folder = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Original");
                folder.Group = folder.ObjectID;
                Dictionary child = folder._Create<Dictionary>(Standard.DictionaryClassID, "Child");
                // The child joins the folder's group instead of forming its own, so the copy of
                // the folder takes it along.
                child.Group = folder.ObjectID;

                ObjectID copyID = repository.Copy(folder.ObjectID);
                Dictionary copy = repository.tryGet<Dictionary>(copyID);
                Assert.NotNull(copy);
                Assert.NotEqual(folder.ObjectID, copyID);
                Object childCopy = copy._Search("Child", false);
                Assert.NotNull(childCopy);
                Assert.NotEqual(child.ObjectID, childCopy.ObjectID);
                // The copied child is a new object whose Parent is the copy, not the original
                // folder.
                Assert.Equal(copyID, childCopy.Parent);
            }
        }

        [Fact]
        public void Csv_export_writes_the_class_and_one_row_per_object()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                // folders are not rows themselves; the objects in them are
                Dictionary folder = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Rows");
                TextObject a = folder._Create<TextObject>(TextObject._ClassID, "RowA");
                a.MultilineText = "first";
                TextObject b = folder._Create<TextObject>(TextObject._ClassID, "RowB");
                string file = Path.Combine(db.Directory, "out.csv");

                new ExportCSVContext(repository, file).Export(new List<ObjectID> { folder.ObjectID });
                string[] lines = File.ReadAllLines(file);
                Assert.Contains(lines, l => l.Contains("RowA") && l.Contains("first"));
                Assert.Contains(lines, l => l.Contains("RowB"));
                // No line has the folder's name followed by a semicolon, so the folder itself
                // produced no row.
                Assert.DoesNotContain(lines, l => l.Contains("Rows;"));

                // An empty ID list writes no file at all.
                new ExportCSVContext(repository, Path.Combine(db.Directory, "empty.csv")).Export(new List<ObjectID>());
                Assert.False(File.Exists(Path.Combine(db.Directory, "empty.csv")));
            }
        }

        // dBase III table NAME C(10), COUNT N(5,0), PRG C(8); the last column holds the program name
        static void WriteDbf(string path, params (string name, int count, string prg)[] rows)
        {
            // Each column is given as name, dBase type letter and width: C for text, N for a
            // number.
            var fields = new[] { ("NAME", 'C', 10), ("COUNT", 'N', 5), ("PRG", 'C', 8) };
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // 0x03 marks a dBase III file, and the next three bytes fill the last-update
                // field.
                w.Write((byte)0x03);
                w.Write(new byte[] { 124, 1, 2 });
                // The record count is written as a four-byte little-endian integer, which is how
                // BinaryWriter writes an int.
                w.Write(rows.Length);
                // Header length is the 32-byte file header plus one 32-byte descriptor per field
                // plus the 0x0D terminator: 32 + 96 + 1 = 129.
                w.Write((ushort)(32 + 32 * fields.Length + 1));
                // Record length is one deletion-flag byte plus the field widths: 1 + 10 + 5 + 8 =
                // 24.
                w.Write((ushort)(1 + 10 + 5 + 8));
                // Reserved bytes that complete the 32-byte file header.
                w.Write(new byte[20]);
                foreach (var (name, type, length) in fields)
                {
                    var descriptor = new byte[32];
                    Encoding.ASCII.GetBytes(name).CopyTo(descriptor, 0);
                    // Within a descriptor the name is zero-padded from offset 0, the type letter
                    // sits at offset 11 and the width at offset 16.
                    descriptor[11] = (byte)type;
                    descriptor[16] = (byte)length;
                    w.Write(descriptor);
                }
                w.Write((byte)0x0D);
                foreach (var r in rows)
                {
                    // Each record starts with a space, the flag for a record that is not deleted.
                    // Text is padded on the right and numbers are right-aligned, so 12 becomes
                    // three spaces followed by 12.
                    w.Write((byte)' ');
                    w.Write(Encoding.ASCII.GetBytes(r.name.PadRight(10)));
                    w.Write(Encoding.ASCII.GetBytes(r.count.ToString().PadLeft(5)));
                    w.Write(Encoding.ASCII.GetBytes(r.prg.PadRight(8)));
                }
                // 0x1A ends the file.
                w.Write((byte)0x1A);
            }
        }

        [Fact]
        public void Dbf_import_reads_the_records_of_each_file()
        {
            using (var db = new TestDatabase())
            {
                string file1 = Path.Combine(db.Directory, "one.dbf");
                string file2 = Path.Combine(db.Directory, "two.dbf");
                WriteDbf(file1, ("Lamp", 3, "PRG1"), ("Sensor", 12, "PRG1"));
                WriteDbf(file2, ("Mirror", 7, "PRG2"));

                // ResetFile opens the first file at its first record. ProgramName is taken from
                // the PRG column, which gives PRG1 here.
                var context = new ImportDBFContext(null, new[] { file1, file2 });
                Assert.True(context.ResetFile());
                Assert.Equal("PRG1", context.ProgramName);
                // Text values keep their padding to the column width, hence the Trim.
                Assert.Equal("Lamp", context.GetString("NAME").Trim());
                Assert.True(context.NextRecord());
                Assert.Equal(12, context.GetInt("COUNT"));
                // one.dbf has two records, so a second NextRecord returns false. NextFile then
                // moves to two.dbf at its first record.
                Assert.False(context.NextRecord());
                Assert.True(context.NextFile());
                Assert.Equal("Mirror", context.GetString("NAME").Trim());
                // An unknown column name gives this marker string rather than throwing.
                Assert.Equal("? index ?", context.GetString("NOSUCH"));
                // There is no third file, so NextFile returns false.
                Assert.False(context.NextFile());
                context.Close();
            }
        }
    }
}
