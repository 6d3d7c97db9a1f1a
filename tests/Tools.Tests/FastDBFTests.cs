/*
 * The tests check the dBase reader against a file written byte by byte. WriteTable lays out the
 * 32-byte header, one 32-byte descriptor per field, the 0x0D terminator, then records that each
 * start with a deletion flag, then the 0x1A end byte. The first test opens the file and checks
 * header fields, a read by index, sequential reads that pass over the deleted record, and null
 * past the end. The second test expects a file shorter than a header to be rejected. Dispose
 * removes the temporary file after each test.
 */
using System;
using System.IO;
using System.Text;
using Tools.General.FastDBF;
using Xunit;

namespace Tools.Tests
{
    public class FastDBFTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance keeps tests from sharing a file.
        /// </summary>
        private readonly string m_Path = Path.Combine(Path.GetTempPath(), "fastdbf_" + Guid.NewGuid().ToString("N") + ".dbf");

        public void Dispose()
        {
            File.Delete(m_Path);
        }

        // Writes a dBase III table: NAME C(8), VALUE N(6,2), FLAG L(1). The header claims one
        // record more than the file holds, as a file cut short after its last record would.
        private void WriteTable(params (bool deleted, byte[] name, string value, char flag)[] records)
        {
            var fields = new[] { ("NAME", 'C', 8, 0), ("VALUE", 'N', 6, 2), ("FLAG", 'L', 1, 0) };
            // 32 fixed header bytes, 32 per field and one terminator: 32 + 3 * 32 + 1 = 129.
            int headerLength = 32 + 32 * fields.Length + 1;
            // One deletion flag byte plus the field widths: 1 + 8 + 6 + 1 = 16.
            int recordLength = 1 + 8 + 6 + 1;
            using (var w = new BinaryWriter(File.Create(m_Path)))
            {
                w.Write((byte)0x03);
                w.Write(new byte[] { 124, 1, 2 });
                w.Write(records.Length + 1);
                w.Write((ushort)headerLength);
                w.Write((ushort)recordLength);
                // The 20 reserved bytes bring the header to 32 bytes: 1 + 3 + 4 + 2 + 2 + 20.
                w.Write(new byte[20]);
                foreach (var (name, type, length, decimals) in fields)
                {
                    var descriptor = new byte[32];
                    Encoding.ASCII.GetBytes(name).CopyTo(descriptor, 0);
                    // Inside a descriptor the type sits at offset 11, the length at 16 and the
                    // decimal count at 17.
                    descriptor[11] = (byte)type;
                    descriptor[16] = (byte)length;
                    descriptor[17] = (byte)decimals;
                    w.Write(descriptor);
                }
                w.Write((byte)0x0D);
                foreach (var r in records)
                {
                    w.Write((byte)(r.deleted ? '*' : ' '));
                    var name = new byte[8];
                    // Short names are padded with spaces to 8 bytes, which is why the reads return
                    // "LAST    ".
                    for (int i = 0; i < 8; i++) name[i] = i < r.name.Length ? r.name[i] : (byte)' ';
                    w.Write(name);
                    // Numbers are right-aligned in 6 characters, so "1.50" is stored and read back
                    // as "  1.50".
                    w.Write(Encoding.ASCII.GetBytes(r.value.PadLeft(6)));
                    w.Write((byte)r.flag);
                }
                w.Write((byte)0x1A);
            }
        }

        [Fact]
        public void ReadsHeaderAndRecordsSkippingDeletedOnes()
        {
            // 0x9A is 'Ü' in DOS code page 437, the code page of a file without language driver.
            WriteTable(
                (false, new byte[] { (byte)'M', 0x9A, (byte)'L', (byte)'L' }, "1.50", 'T'),
                (true, Encoding.ASCII.GetBytes("GONE"), "2.00", 'F'),
                (false, Encoding.ASCII.GetBytes("LAST"), "-3.25", 'F'));

            var file = new DbfFile();
            file.Open(m_Path, FileMode.Open);
            try
            {
                Assert.Equal(m_Path, file.FileName);
                Assert.Equal(3, file.Header.ColumnCount);
                // 3 is expected although the header's count field holds 4, matching the three
                // records actually present.
                Assert.Equal(3, file.Header.RecordCount);
                Assert.Equal("VALUE", file.Header[1].Name);
                Assert.Equal(DbfColumnType.Number, file.Header[1].ColumnType);

                DbfRecord record = file.Read(0);
                Assert.Equal("MÜLL    ", record[0]);
                Assert.Equal("  1.50", record[1]);
                Assert.Equal("T", record[2]);

                // After record 0 the next read passes over the deleted record and returns "LAST".
                Assert.True(file.ReadNext(record));
                Assert.Equal("LAST    ", record[0]);
                Assert.Equal(" -3.25", record[1]);
                Assert.False(file.ReadNext(record));

                // Index 3 lies past the records present, so Read returns null.
                Assert.Null(file.Read(3));
            }
            finally
            {
                file.Close();
            }
        }

        [Fact]
        public void OpenRejectsAFileWithoutHeader()
        {
            // Three bytes are far short of the 32-byte header.
            File.WriteAllBytes(m_Path, new byte[] { 0x03, 1, 2 });
            var file = new DbfFile();
            Assert.Throws<InvalidDataException>(() => file.Open(m_Path, FileMode.Open));
        }
    }
}
