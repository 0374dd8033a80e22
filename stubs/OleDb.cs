// Stand-in for System.Data.OleDb and the Access engine (Microsoft.ACE.OLEDB.12.0), which are Windows-only
// (under Mono, OleDb is not implemented). Only the members the program calls; the database named by
// "Data Source" is a SQLite file, reached through Mono.Data.Sqlite. Like OleDb, parameters bind by position.
// These types take precedence over System.Data's (warning CS0436).
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public class OleDbConnection
    {
        public string ConnectionString;
        internal SqliteConnection Sqlite;

        public void Open()
        {
            Common.DbConnectionStringBuilder builder = new Common.DbConnectionStringBuilder { ConnectionString = ConnectionString };
            Sqlite = new SqliteConnection("Data Source=" + builder["Data Source"] + ";FailIfMissing=True");
            Sqlite.Open();
        }

        public void Close()
        {
            if (Sqlite != null)
            {
                Sqlite.Close();
            }
        }

        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction { Sqlite = Sqlite.BeginTransaction() };
        }

        /// <summary>
        /// Tables: columns TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, TABLE_TYPE, one row a user table
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            DataTable table = new DataTable();
            foreach (string column in new string[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE" })
            {
                table.Columns.Add(column);
            }
            SqliteCommand cmd = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' ORDER BY name", Sqlite);
            SqliteDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                table.Rows.Add(null, null, reader.GetString(0), "TABLE");
            }
            reader.Close();
            return table;
        }
    }

    public class OleDbTransaction
    {
        internal SqliteTransaction Sqlite;

        public void Commit()
        {
            Sqlite.Commit();
        }

        public void Rollback()
        {
            Sqlite.Rollback();
        }
    }

    public class OleDbParameterCollection
    {
        internal List<object> Values = new List<object>();

        public void AddWithValue(string name, object value)
        {
            Values.Add(value);
        }

        public void Clear()
        {
            Values.Clear();
        }
    }

    public class OleDbCommand
    {
        public OleDbConnection Connection;
        public string CommandText;
        /// <summary>
        /// CommandType and CommandTimeout are stored but never read here, unlike the real command,
        /// which applies both.
        /// </summary>
        public CommandType CommandType;
        public int CommandTimeout;
        public OleDbTransaction Transaction;
        public OleDbParameterCollection Parameters = new OleDbParameterCollection();

        public OleDbCommand()
        {
        }

        public OleDbCommand(string text, OleDbConnection connection)
        {
            CommandText = text;
            Connection = connection;
        }

        private SqliteCommand ToSqlite()
        {
            SqliteCommand cmd = new SqliteCommand(CommandText, Connection.Sqlite);
            if (Transaction != null)
            {
                cmd.Transaction = Transaction.Sqlite;
            }
            foreach (object value in Parameters.Values)
            {
                cmd.Parameters.Add(new SqliteParameter { Value = value });
            }
            return cmd;
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader { Sqlite = ToSqlite().ExecuteReader() };
        }

        public int ExecuteNonQuery()
        {
            return ToSqlite().ExecuteNonQuery();
        }
    }

    public class OleDbDataReader
    {
        internal SqliteDataReader Sqlite;

        public int FieldCount
        {
            get { return Sqlite.FieldCount; }
        }

        public string GetName(int i)
        {
            return Sqlite.GetName(i);
        }

        public void Close()
        {
            Sqlite.Close();
        }
    }
}
