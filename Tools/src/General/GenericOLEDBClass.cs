using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using log4net;

namespace Tools.General
{
    /// <summary>
    /// Read access to a database through an OLE DB provider (for example an Access file through
    /// Microsoft.Jet.OLEDB.4.0): open a connection, list its tables, run a SELECT and read the
    /// rows with the data reader. A failed open or command is logged, not thrown.
    /// </summary>
    public class GenericOLEDBClass
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GenericOLEDBClass));

        private OleDbConnection m_Connection;
        private OleDbDataReader m_Reader;

        public bool IsOpen => m_Connection != null && m_Connection.State == ConnectionState.Open;

        /// <summary>The SQL statement ExecuteCommand runs.</summary>
        public string SelectCommand { get; set; }

        /// <summary>The reader of the last successful ExecuteCommand, or null.</summary>
        public OleDbDataReader GetReader => m_Reader;

        /// <summary>
        /// Opens dataSource with provider, user and password; mode is the OLE DB access mode
        /// ("Read", "ReadWrite", "Share Deny None" ...). Returns false if it could not be opened.
        /// </summary>
        public bool Open(string provider, string userName, string password, string dataSource, string mode)
        {
            Close();
            var builder = new OleDbConnectionStringBuilder { Provider = provider, DataSource = dataSource };
            builder["User ID"] = userName;
            builder["Password"] = password;
            if (!string.IsNullOrEmpty(mode))
                builder["Mode"] = mode;
            try
            {
                m_Connection = new OleDbConnection(builder.ConnectionString);
                m_Connection.Open();
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"Cannot open OLE DB source '{dataSource}' with provider {provider}: {e.Message}");
                m_Connection?.Dispose();
                m_Connection = null;
                return false;
            }
        }

        /// <summary>
        /// Names of the user tables of the open database; empty when not open.
        /// </summary>
        public string[] Tables()
        {
            var result = new List<string>();
            if (!IsOpen)
                return result.ToArray();
            DataTable schema = m_Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
            if (schema != null)
            {
                foreach (DataRow row in schema.Rows)
                    result.Add(row["TABLE_NAME"].ToString());
            }
            return result.ToArray();
        }

        /// <summary>
        /// Runs SelectCommand and keeps its reader in GetReader (the previous reader is closed).
        /// Returns false if there is no open connection or the command fails.
        /// </summary>
        public bool ExecuteCommand()
        {
            if (!IsOpen || string.IsNullOrEmpty(SelectCommand))
                return false;
            m_Reader?.Close();
            m_Reader = null;
            try
            {
                using (var command = new OleDbCommand(SelectCommand, m_Connection))
                    m_Reader = command.ExecuteReader();
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"OLE DB command failed: {SelectCommand}: {e.Message}");
                return false;
            }
        }

        public void Close()
        {
            m_Reader?.Close();
            m_Reader = null;
            m_Connection?.Close();
            m_Connection = null;
        }
    }
}
