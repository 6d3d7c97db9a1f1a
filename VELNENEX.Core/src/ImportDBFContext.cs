/*
 * Reads records from one or more DBF files opened together and exposes the current record's fields
 * as typed values, looked up by column name. The constructor opens every file in the given order.
 * ResetFile, NextFile or the FileNr setter then selects a file and loads its first record, its
 * column names and a program name taken from its last column. NextRecord walks the rest of that
 * file only. The Get* methods turn a missing column, an unparsable value or an exception into a
 * fixed default instead of throwing, and Close closes every file.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Tools.General;
using Tools.General.FastDBF;

namespace VELNENEX.Core
{
    public class ImportDBFContext
    {
        List<DbfFile> m_DBFiles;
        /// <summary>
        /// The file being read. After the constructor it is the last file opened, until NextFile
        /// selects another.
        /// </summary>
        DbfFile m_DBFile;
        /// <summary>
        /// The current record; NextRecord reads into this same object rather than replacing it.
        /// </summary>
        DbfRecord m_Record;
        /// <summary>
        /// Column names of the current file in header order, so an IndexOf result is also the
        /// record index. The list stays empty until the first successful NextFile.
        /// </summary>
        List<string> m_Columns;
        List<TypeCode> m_ColumnTypes;

        // translate string type name to TypeCode
        static Dictionary<string, TypeCode> m_TypeDict;

        // if needed use different culture due to imported data format
        static NumberFormatInfo nfi_us;
        static NumberFormatInfo nfi_de;

        // privates
        int m_FileNr;
        /// <summary>
        /// True while Record holds a row that was just read; NextFile and NextRecord set it, and
        /// Close clears it.
        /// </summary>
        bool m_recordOK;


        // public access member
        public List<DbfFile> DBFiles { get { return m_DBFiles; } }

        public DbfRecord Record { get { return m_Record; } }

        public List<string> Columns { get { return m_Columns; } }

        /// <summary>
        /// The setter clamps the value into 0..Count-1, steps back one and calls NextFile, which
        /// steps forward again and loads that file. With 3 files, setting 7 clamps to 2, drops to
        /// 1, and NextFile loads index 2.
        /// </summary>
        public int FileNr
        {
            get { return m_FileNr; }
            set
            {
                // the value can be change, since we read/execute the NextFile() the m_FileNr is incremented
                if (value < 0)
                    m_FileNr = 0;
                else if (value < m_DBFiles.Count)
                    m_FileNr = value;
                else
                    m_FileNr = m_DBFiles.Count - 1;

                m_FileNr--;
                NextFile();
            }
        }

        public bool RecordOK { get { return m_recordOK; } }

        // "PRG"
        string m_ProgramName;
        public string ProgramName { get { return m_ProgramName; } }

        /// <summary>
        /// Reports "&lt;unknown&gt;" only while no file has been assigned, which happens only when
        /// no database name was given.
        /// </summary>
        public string FileName => m_DBFile != null ? m_DBFile.FileName : "<unknown>";

        IRepository m_Repository;
        public IRepository Repository => m_Repository;


        /// <summary>
        /// m_FileNr starts at 0, so call ResetFile before reading. A bare NextFile would start at
        /// the second file, and until a file is loaded Columns is empty and every Get* returns its
        /// default.
        /// </summary>
        public ImportDBFContext(IRepository repository, string[] databaseNames)
        {
            m_Repository = repository;

            m_Columns = new List<string>();
            m_ColumnTypes = new List<TypeCode>();

            m_DBFiles = new List<DbfFile>();

            foreach (var databaseName in databaseNames)
            {
                m_DBFile = new DbfFile();
                m_DBFile.Open(databaseName, FileMode.Open);
                m_DBFiles.Add(m_DBFile);
                m_Record = new DbfRecord(m_DBFile.Header);
            }

            InitImport();
        }

        /// <summary>
        /// The dictionary and both number formats are static and filled only by the first instance.
        /// Both formats copy the installed UI culture's number format and differ only in their
        /// decimal separator.
        /// </summary>
        void InitImport()
        {
            // once: initialize static variables
            if (m_TypeDict == null)
            {
                m_TypeDict = new Dictionary<string, TypeCode>();

                m_TypeDict.Add("DBTYPE_I4", TypeCode.Int32);
                m_TypeDict.Add("DBTYPE_I2", TypeCode.Int16);
                m_TypeDict.Add("DBTYPE_R4", TypeCode.Single);
                m_TypeDict.Add("DBTYPE_BOOL", TypeCode.Boolean);
                m_TypeDict.Add("DBTYPE_DATE", TypeCode.DateTime);
                m_TypeDict.Add("DBTYPE_WLONGVARCHAR", TypeCode.String);
                m_TypeDict.Add("DBTYPE_WVARCHAR", TypeCode.String);

                var ci = System.Globalization.CultureInfo.InstalledUICulture;
                nfi_de = (NumberFormatInfo)ci.NumberFormat.Clone();
                nfi_de.NumberDecimalSeparator = ",";
                nfi_us = (NumberFormatInfo)ci.NumberFormat.Clone();
                nfi_us.NumberDecimalSeparator = ".";
            }
        }


        public string GetValue(int index)
        {
            return m_Record[index];
        }

        /// <summary>
        /// Returns the marker text "? index ?" for a column not in Columns. Errors in these getters
        /// go to the console, not to a logger.
        /// </summary>
        public string GetString(string column)
        {
            string val = "? index ?";
            try
            {
                int index = m_Columns.IndexOf(column);
                if (0 <= index)
                    val = m_Record[index];
            }
            catch (Exception e)
            {
                Console.WriteLine("ImportLimes.GetString({0}) Error : {1}", column, e.Message);
            }

            return val;
        }

        /// <summary>
        /// Only the first and last characters are checked after upper-casing: "true" gives true,
        /// "F" gives false, "01" gives true and "Y" gives false. A missing column gives false.
        /// </summary>
        public bool GetBoolean(string column)
        {
            bool val = false;
            try
            {
                int index = m_Columns.IndexOf(column);
                if (0 <= index)
                {
                    string tval = m_Record[index].ToUpper();

                    if (null != tval && 0 < tval.Length)
                    {
                        if (tval[0] == 'T')
                            val = true;
                        else if (tval[0] == 'F')
                            val = false;
                        else if (tval[tval.Length - 1] == '1')
                            val = true;
                    }
                    else
                        val = false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ImportLimes.GetBoolean({0}) Error : {1}", column, e.Message);
            }

            return val;
        }

        /// <summary>
        /// Falls back to the current time when the column is missing or the text does not parse
        /// under the current culture.
        /// </summary>
        public DateTime GetDateTime(string column)
        {
            DateTime val = DateTime.Now;
            try
            {
                int index = m_Columns.IndexOf(column);
                if (0 <= index)
                {
                    if (!DateTime.TryParse(m_Record[index], out val))
                        val = DateTime.Now;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ImportLimes.GetDateTime({0}) Error : {1}", column, e.Message);
            }

            return val;
        }

        /// <summary>
        /// A missing column yields TimeSpan.MinValue, but a present non-integer value yields zero
        /// seconds. For example, "90" becomes 1 minute 30 seconds.
        /// </summary>
        public TimeSpan GetTimeSpan(string column)
        {
            TimeSpan val = TimeSpan.MinValue;
            try
            {
                // timespan are counted in secs
                int index = m_Columns.IndexOf(column);
                if (0 <= index)
                {
                    long tval;
                    if (!long.TryParse(m_Record[index], out tval))
                        tval = 0L;

                    val = TimeSpan.FromSeconds(tval);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ImportLimes.GetTimeSpan({0}) Error : {1}", column, e.Message);
            }

            return val;
        }

        /// <summary>
        /// A missing column or a value that is not a whole number gives 0.
        /// </summary>
        public int GetInt(string column)
        {
            int val = 0;
            try
            {
                int index = m_Columns.IndexOf(column);
                if (0 <= index)
                {
                    if (!int.TryParse(m_Record[index], out val))
                        val = 0;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ImportLimes.GetInt({0}) Error : {1}", column, e.Message);
            }

            return val;
        }

        /// <summary>
        /// Parses with nfi_us and NumberStyles.Float, so "2.5" is 2.5 on any machine culture. "2,5"
        /// fails, because Float allows no group separators, and gives 0.
        /// </summary>
        public float GetFloat(string column)
        {
            float val = 0f;
            try
            {
                int index = m_Columns.IndexOf(column);
                if (0 <= index)
                {
                    if (!float.TryParse(m_Record[index], NumberStyles.Float, nfi_us, out val))
                        val = 0f;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ImportLimes.GetFloat({0}) Error : {1}", column, e.Message);
            }

            return val;
        }


        /// <summary>
        /// Setting the index to -1 makes NextFile's increment land on the first file. Returns false
        /// when there are no files or the first file has no record 0.
        /// </summary>
        public bool ResetFile()
        {
            m_FileNr = -1;
            return NextFile();
        }

        /// <summary>
        /// Past the last file it returns false and leaves the previous file, record and columns in
        /// place, though ProgramName is already reset to "&lt;empty&gt;". On success, Columns is
        /// rebuilt from the new file's header.
        /// </summary>
        public bool NextFile()
        {
            bool OK = false;

            m_ProgramName = "<empty>";

            // check all files
            m_FileNr++;
            if (m_FileNr < m_DBFiles.Count)
            {
                m_DBFile = m_DBFiles[m_FileNr];
                m_Record = m_DBFile.Read(0);     // first record

                if (null != m_Record)
                {
                    m_recordOK = true;

                    // last non-empty column seem to be PRG !
                    m_ProgramName = Util.ReduceSpaces(m_Record[m_DBFile.Header.ColumnCount - 1].Trim());

                    // and the column names
                    m_Columns.Clear();
                    for (int c = 0; c < m_DBFile.Header.ColumnCount; c++)
                    {
                        DbfColumn column = m_DBFile.Header[c];
                        m_Columns.Add(column.Name);
                    }

                    OK = true;
                }
            }

            return OK;
        }


        /// <summary>
        /// Reads into the same record object, so values taken earlier through Record change with
        /// it. Returns false at the end of the current file and does not move on to the next file.
        /// </summary>
        public bool NextRecord()
        {
            m_recordOK = m_DBFile.ReadNext(m_Record);
            if (null == m_Record)
                m_recordOK = false;

            return m_recordOK;
        }


        public void Close()
        {
            foreach (var dbFile in m_DBFiles)
                dbFile.Close();

            m_recordOK = false;
        }


        /// <summary>
        /// Calls NextRecord before printing anything, so output starts at the record after the
        /// current one. Dump leaves the file at its end with RecordOK false.
        /// </summary>
        public void Dump()
        {
            int count = m_DBFile.Header.ColumnCount;
            int i;
            var sb = new System.Text.StringBuilder();

            Console.WriteLine(">>>>>>");
            m_recordOK = NextRecord();
            while (m_recordOK)
            {
                for (i = 0; i < count; i++)
                {
                    sb.Length = 0;
                    sb.Append(m_Columns[i]);
                    sb.Append("[");
                    sb.Append(m_DBFile.Header[i].ColumnType);
                    sb.Append("] =");
                    sb.Append(m_Record[i]);
                    Console.WriteLine("{0}", sb.ToString());
                }
                m_recordOK = NextRecord();
            }
            Console.WriteLine("<<<<<<");
        }
    }
}
