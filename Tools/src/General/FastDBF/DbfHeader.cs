using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Tools.General.FastDBF
{
    /// <summary>
    /// The header of a dBase III/IV (also Clipper, FoxPro) table: record count, sizes, text
    /// encoding and the field descriptors.
    /// </summary>
    public class DbfHeader
    {
        private readonly List<DbfColumn> m_Columns = new List<DbfColumn>();

        public int ColumnCount => m_Columns.Count;

        public DbfColumn this[int index] => m_Columns[index];

        public int RecordCount { get; private set; }

        /// <summary>Bytes of one record, the deletion flag included.</summary>
        internal int RecordLength { get; private set; }

        /// <summary>Bytes before the first record.</summary>
        internal int HeaderLength { get; private set; }

        internal Encoding Encoding { get; private set; }

        /// <summary>
        /// Reads the header from the start of stream.
        /// </summary>
        internal static DbfHeader Read(Stream stream)
        {
            var header = new DbfHeader();
            var reader = new BinaryReader(stream);
            stream.Seek(0, SeekOrigin.Begin);
            var fixedPart = reader.ReadBytes(32);
            if (fixedPart.Length < 32)
                throw new InvalidDataException("The file is too short for a dBase header.");
            uint recordCount = BitConverter.ToUInt32(fixedPart, 4);
            header.HeaderLength = BitConverter.ToUInt16(fixedPart, 8);
            header.RecordLength = BitConverter.ToUInt16(fixedPart, 10);
            header.Encoding = EncodingOf(fixedPart[29]);
            if (header.HeaderLength < 33 || header.RecordLength < 1)
                throw new InvalidDataException("The file has no valid dBase header.");

            int offset = 1;
            while (stream.Position + 32 <= header.HeaderLength)
            {
                var descriptor = reader.ReadBytes(32);
                if (descriptor.Length == 0 || descriptor[0] == 0x0D)
                    break;
                if (descriptor.Length < 32)
                    throw new InvalidDataException("Truncated dBase field descriptor.");
                int nameLength = Array.IndexOf(descriptor, (byte)0, 0, 11);
                if (nameLength < 0) nameLength = 11;
                string name = Encoding.ASCII.GetString(descriptor, 0, nameLength).Trim();
                int length = descriptor[16];
                if ((char)descriptor[11] == 'C')
                {
                    // Clipper and FoxPro keep character fields longer than 255 in both bytes.
                    length = descriptor[16] | (descriptor[17] << 8);
                }
                header.m_Columns.Add(new DbfColumn(name, (DbfColumnType)descriptor[11], offset, length));
                offset += length;
            }

            // trust the file length over a stale record count
            long available = (stream.Length - header.HeaderLength) / header.RecordLength;
            header.RecordCount = (int)System.Math.Max(0, System.Math.Min(recordCount, available));
            return header;
        }

        /// <summary>
        /// The code page named by the language driver byte; DOS code page 437 when none is named.
        /// </summary>
        private static Encoding EncodingOf(byte languageDriver)
        {
            int codePage;
            switch (languageDriver)
            {
                case 0x02: codePage = 850; break;
                case 0x03: case 0x57: case 0x58: case 0x59: codePage = 1252; break;
                case 0x64: codePage = 852; break;
                case 0x65: codePage = 866; break;
                case 0xC8: codePage = 1250; break;
                case 0xC9: codePage = 1251; break;
                default: codePage = 437; break;
            }
            try
            {
                return Encoding.GetEncoding(codePage);
            }
            catch (Exception)
            {
                return Encoding.GetEncoding(28591); // Latin-1 keeps every byte
            }
        }
    }
}
