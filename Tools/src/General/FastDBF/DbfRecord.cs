using System;
using System.Globalization;

namespace Tools.General.FastDBF
{
    /// <summary>
    /// One record of a dBase table. The indexer gives the text of a field as stored (character
    /// fields padded with spaces, numbers right-aligned); binary integer fields as decimal text.
    /// </summary>
    public class DbfRecord
    {
        private readonly DbfHeader m_Header;

        public DbfRecord(DbfHeader header)
        {
            m_Header = header;
            Data = new byte[header.RecordLength];
        }

        /// <summary>The raw bytes of the record, the deletion flag first.</summary>
        internal byte[] Data { get; }

        /// <summary>True if the record is marked as deleted.</summary>
        public bool IsDeleted => Data[0] == (byte)'*';

        public string this[int index]
        {
            get
            {
                DbfColumn column = m_Header[index];
                if (column.ColumnType == DbfColumnType.Integer && column.Length == 4)
                    return BitConverter.ToInt32(Data, column.Offset).ToString(CultureInfo.InvariantCulture);
                return m_Header.Encoding.GetString(Data, column.Offset, column.Length);
            }
        }
    }
}
