/*
 * Runs SELECT queries against a database opened through an OLE DB wrapper and exposes the current
 * row's fields by column name as typed values. The constructor opens the database and caches its
 * table names. Select executes a query, records column names and mapped type codes, and moves to
 * the first row; NextRecord then advances the same reader. The Get* methods turn a missing column,
 * an unparsable value or an exception into a default and log the failure. Close closes the
 * connection.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Globalization;
using System.Reflection;
using Tools.General;

namespace VELNENEX.Core
{
    public class ImportMDBContext
    {
        static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        GenericOLEDBClass m_dbAccess;
        OleDbDataReader m_Reader;
        /// <summary>
        /// Table names are read once, right after opening, and are not refreshed afterwards.
        /// </summary>
        string[] m_tables;
        List<string> m_Columns;
        /// <summary>
        /// Type codes run parallel to m_Columns and are filled from m_TypeDict by Select; a type
        /// name that is not in the dictionary is stored as TypeCode.Empty.
        /// </summary>
        List<TypeCode> m_ColumnTypes;

        // translate string type name to TypeCode
        static Dictionary<string, TypeCode> m_TypeDict = null;

        // if needed use different culture due to imported data format
        static NumberFormatInfo nfi_us;
        static NumberFormatInfo nfi_de;

        // privates
        bool m_recordOK;
        IRepository m_Repository;


        // public access member
        public OleDbDataReader Reader { get { return m_Reader; } }

        public string[] Tables { get { return m_tables; } }

        public List<string> Columns { get { return m_Columns; } }

        public bool RecordOK { get { return m_recordOK; } }

        public IRepository Repository => m_Repository;

        /// <summary>
        /// Provider, user, password and mode are fixed, so only the database name varies between
        /// instances.
        /// </summary>
        public ImportMDBContext(IRepository repository, string databaseName)
        {
            m_Repository = repository;

            m_Columns = new List<string>();
            m_ColumnTypes = new List<TypeCode>();

            var provider = "Microsoft.Jet.OLEDB.4.0"; 
            var UserName = "Admin";
            var Password = "";
            var mode = "Read";

            m_dbAccess = new GenericOLEDBClass();
            m_dbAccess.Open(provider, UserName, Password, databaseName, mode);
            m_tables = m_dbAccess.Tables();

            InitImport();
        }

        /// <summary>
        /// Static setup shared by all instances of this class and run only by the first one. It
        /// mirrors the setup in ImportDBFContext but keeps separate fields.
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


        /// <summary>
        /// Returns true only when the query runs and yields at least one row; the reader then sits
        /// on that row. If the connection is not open or ExecuteCommand fails, it returns false and
        /// leaves the columns and the previous reader as they were. A null reader after a
        /// successful execute throws instead.
        /// </summary>
        public bool Select(string selectcommand)
        {
            m_recordOK = false;

            if (m_dbAccess.IsOpen)
            {
                m_dbAccess.SelectCommand = selectcommand;

                if (m_dbAccess.ExecuteCommand())
                {
                    // open reader
                    m_Reader = m_dbAccess.GetReader;

                    if (null != m_Reader)
                    {
                        // the column names 
                        m_Columns.Clear();
                        m_ColumnTypes.Clear();
                        for (int i = 0; i < m_Reader.FieldCount; i++)
                        {
                            m_Columns.Add(m_Reader.GetName(i));
                            var typename = m_Reader.GetDataTypeName(i);
                            // A column with an unmapped type is still added, with Empty, so list
                            // positions stay equal to reader ordinals.
                            if (!m_TypeDict.TryGetValue(typename, out TypeCode type))
                            {
                                Log.Error("Unknown DB datatype: " + typename);
                                type = TypeCode.Empty;
                            }
                            m_ColumnTypes.Add(type);
                        }
                        m_recordOK = m_Reader.Read();
                    }
                    else
                    {
                        throw new Exception($"ERROR : Read == null : {selectcommand}");
                    }
                }
            }

            return m_recordOK;
        }

        /// <summary>
        /// Uses the reader ordinal directly, with no column lookup or catch.
        /// </summary>
        public string GetValue(int index)
        {
            return m_Reader.GetValue(index).ToString();
        }

        /// <summary>
        /// IndexOf uses ordinal string equality, so the match is case-sensitive.
        /// </summary>
        public bool HasColumn(string column)
        {
            int index = m_Columns.IndexOf(column);

            return index >= 0;
        }

        public string GetString(string column)
        {
            string val = "";
            try
            {
                int index = m_Columns.IndexOf(column);
                if (0 <= index)
                    val = m_Reader.GetValue(index).ToString();
            }
            catch (Exception e)
            {
                Log.Error($"GetString({column}) failed", e);
            }

            return val;
        }

        /// <summary>
        /// Uses the same first-and-last-character rule as ImportDBFContext.GetBoolean, applied to
        /// the value's string form.
        /// </summary>
        public bool GetBoolean(string column)
        {
            bool val = false;
            try
            {
                int index = m_Columns.IndexOf(column);
                if (0 <= index)
                {
                    string tval = m_Reader.GetValue(index).ToString().ToUpper();

                    if (tval != null && 0 < tval.Length)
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
                Log.Error($"GetBoolean({column}) failed", e);
            }

            return val;
        }

        /// <summary>
        /// Defaults to DateTime.MinValue here, where the DBF version uses the current time.
        /// </summary>
        public DateTime GetDateTime(string column)
        {
            DateTime val = DateTime.MinValue;
            try
            {
                int index = m_Columns.IndexOf(column);
                if (0 <= index)
                {
                    if (!DateTime.TryParse(m_Reader.GetValue(index).ToString(), out val))
                        val = DateTime.MinValue;
                }
            }
            catch (Exception e)
            {
                Log.Error($"GetDateTime({column}) failed", e);
            }

            return val;
        }

        /// <summary>
        /// Missing column gives TimeSpan.MinValue; an unparsable value gives zero seconds.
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
                    if (!long.TryParse(m_Reader.GetValue(index).ToString(), out tval))
                        tval = 0L;

                    val = TimeSpan.FromSeconds(tval);
                }
            }
            catch (Exception e)
            {
                Log.Error($"GetTimeSpan({column}) failed", e);
            }

            return val;
        }

        public int GetInt(string column)
        {
            int val = 0;
            try
            {
                int index = m_Columns.IndexOf(column);
                if (0 <= index)
                {
                    if (!int.TryParse(m_Reader.GetValue(index).ToString(), out val))
                        val = 0;
                }
            }
            catch (Exception e)
            {
                Log.Error($"GetInt({column}) failed", e);
            }

            return val;
        }

        /// <summary>
        /// Parses with the current culture rather than nfi_us, so whether "2.5" reads as 2.5
        /// depends on the machine's decimal separator.
        /// </summary>
        public float GetFloat(string column)
        {
            float val = 0f;
            try
            {
                int index = m_Columns.IndexOf(column);
                if (0 <= index)
                {
                    if (!float.TryParse(m_Reader.GetValue(index).ToString(), out val))
                        val = 0f;
                }
            }
            catch (Exception e)
            {
                Log.Error($"GetFloat({column}) failed", e);
            }

            return val;
        }

        /// <summary>
        /// Requires a prior Select that produced a reader, since m_Reader is null until then.
        /// Returns false after the last row.
        /// </summary>
        public bool NextRecord()
        {
            m_recordOK = m_Reader.Read();

            return m_recordOK;
        }


        public void Close()
        {
            m_dbAccess.Close();

            m_recordOK = false;
        }


        /// <summary>
        /// Prints from the current row onward, based on the state Select or NextRecord left in
        /// m_recordOK. It reads the reader to its end and leaves RecordOK false.
        /// </summary>
        public void Dump()
        {
            int count = m_Reader.FieldCount;

            var sb = new System.Text.StringBuilder();
            System.Console.WriteLine(">>>>>>");
            while (m_recordOK)
            {
                for (int i = 0; i < count; i++)
                {
                    sb.Length = 0;
                    sb.Append(m_Columns[i]);
                    sb.Append("[");
                    sb.Append(m_Reader.GetDataTypeName(i));
                    sb.Append("] =");
                    sb.Append(m_Reader.GetValue(i).ToString());
                    System.Console.WriteLine("{0}", sb.ToString());
                }
                m_recordOK = m_Reader.Read();
            }
            System.Console.WriteLine("<<<<<<");
        }
    }
}
