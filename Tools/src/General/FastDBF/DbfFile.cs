using System;
using System.IO;

namespace Tools.General.FastDBF
{
    /// <summary>
    /// Reads the records of a dBase table file (.dbf) one at a time.
    /// </summary>
    public class DbfFile
    {
        private FileStream m_Stream;
        private int m_NextIndex;

        public DbfHeader Header { get; private set; }

        public string FileName { get; private set; }

        /// <summary>
        /// Opens the table for reading and reads its header.
        /// </summary>
        public void Open(string path, FileMode mode)
        {
            FileName = path;
            m_Stream = new FileStream(path, mode, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                Header = DbfHeader.Read(m_Stream);
            }
            catch
            {
                m_Stream.Close();
                m_Stream = null;
                throw;
            }
            m_NextIndex = 0;
        }

        /// <summary>
        /// Reads record index (0-based) into a new record, or returns null if there is no such
        /// record. ReadNext goes on after it.
        /// </summary>
        public DbfRecord Read(int index)
        {
            var record = new DbfRecord(Header);
            return ReadAt(index, record) ? record : null;
        }

        /// <summary>
        /// Reads the next record that is not marked deleted into record; false at the end of the
        /// table.
        /// </summary>
        public bool ReadNext(DbfRecord record)
        {
            while (ReadAt(m_NextIndex, record))
            {
                if (!record.IsDeleted)
                    return true;
            }
            return false;
        }

        private bool ReadAt(int index, DbfRecord record)
        {
            if (m_Stream == null)
                throw new InvalidOperationException("The dBase file is not open.");
            if (index < 0 || index >= Header.RecordCount)
                return false;
            m_Stream.Seek(Header.HeaderLength + (long)index * Header.RecordLength, SeekOrigin.Begin);
            int read = 0;
            while (read < record.Data.Length)
            {
                int n = m_Stream.Read(record.Data, read, record.Data.Length - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            m_NextIndex = index + 1;
            return true;
        }

        public void Close()
        {
            m_Stream?.Close();
            m_Stream = null;
        }
    }
}
