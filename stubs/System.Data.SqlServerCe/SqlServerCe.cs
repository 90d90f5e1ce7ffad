// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe), which no registry serves and whose
// engine runs only on Windows. It offers just the members FenreBex calls and hands the work to SQLite
// through Mono.Data.Sqlite; SQLite's errors come back as SqlCeException.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public enum ResultSetOptions
    {
        Scrollable
    }

    public class SqlCeException : Exception
    {
        public SqlCeException(string sMessage, Exception inner) : base(sMessage, inner)
        {
            SqliteException sqlErr = inner as SqliteException;
            HResult = (sqlErr != null) ? (int)sqlErr.ErrorCode : -1;
        }
    }

    public class SqlCeEngine
    {
        string sFile;

        public SqlCeEngine(string sConnectionString)
        {
            sFile = SqlCeConnection.DataSource(sConnectionString);
        }

        public void CreateDatabase()
        {
            if (File.Exists(sFile))
                throw new SqlCeException("The database file already exists: " + sFile, null);
            try
            {
                SqliteConnection.CreateFile(sFile);
            }
            catch (Exception ex)
            {
                throw new SqlCeException(ex.Message, ex);
            }
        }
    }

    public class SqlCeConnection
    {
        SqliteConnection sqlConn;

        public SqlCeConnection(string sConnectionString)
        {
            sqlConn = new SqliteConnection("Data Source=" + DataSource(sConnectionString) + ";Version=3;FailIfMissing=True");
        }

        // "Data Source = <file>" -> <file>
        internal static string DataSource(string sConnectionString)
        {
            return sConnectionString.Substring(sConnectionString.IndexOf('=') + 1).Trim();
        }

        public void Open()
        {
            try
            {
                sqlConn.Open();
            }
            catch (SqliteException ex)
            {
                throw new SqlCeException(ex.Message, ex);
            }
        }

        public void Close()
        {
            sqlConn.Close();
        }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(sqlConn.CreateCommand());
        }
    }

    public class SqlCeCommand : IDisposable
    {
        // T-SQL's convert(nvarchar, X, 120) is 'yyyy-mm-dd hh:mi:ss' text
        static readonly Regex rxConvert120 = new Regex(@"convert\s*\(\s*nvarchar\s*,\s*(.+?)\s*,\s*120\s*\)", RegexOptions.IgnoreCase);
        SqliteCommand sqlCmd;

        internal SqlCeCommand(SqliteCommand cmd)
        {
            sqlCmd = cmd;
        }

        public string CommandText
        {
            get { return sqlCmd.CommandText; }
            // Unlike SQL Server Compact, which runs the text as given, this setter rewrites
            // convert(nvarchar, X, 120) into strftime('%Y-%m-%d %H:%M:%S', X), and the getter
            // returns the rewritten text.
            set { sqlCmd.CommandText = rxConvert120.Replace(value, "strftime('%Y-%m-%d %H:%M:%S', $1)"); }
        }

        public SqlCeDataReader ExecuteReader()
        {
            try
            {
                return new SqlCeDataReader(sqlCmd.ExecuteReader());
            }
            catch (SqliteException ex)
            {
                throw new SqlCeException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The options argument is ignored and a forward-only reader is returned. Real SQL Server
        /// Compact instead returns a scrollable SqlCeResultSet.
        /// </summary>
        public SqlCeDataReader ExecuteResultSet(ResultSetOptions options)
        {
            return ExecuteReader();
        }

        public int ExecuteNonQuery()
        {
            try
            {
                return sqlCmd.ExecuteNonQuery();
            }
            catch (SqliteException ex)
            {
                throw new SqlCeException(ex.Message, ex);
            }
        }

        public void Dispose()
        {
            sqlCmd.Dispose();
        }
    }

    public class SqlCeDataReader : IDisposable
    {
        SqliteDataReader sqlRead;

        internal SqlCeDataReader(SqliteDataReader reader)
        {
            sqlRead = reader;
        }

        public bool HasRows
        {
            get { return sqlRead.HasRows; }
        }

        public object this[string sColumn]
        {
            get { return sqlRead[sColumn]; }
        }

        public bool Read()
        {
            return sqlRead.Read();
        }

        public void Close()
        {
            sqlRead.Close();
        }

        public void Dispose()
        {
            sqlRead.Dispose();
        }
    }
}
