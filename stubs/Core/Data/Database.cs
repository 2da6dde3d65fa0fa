// Working replacement of the platform framework (stubs/, see README): the SQLite database of a site.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace Welririx.Core.Data
{
    public enum OrderByDirection
    {
        Asc = 0,
        Desc = 1,
        Ascending = Asc,
        Descending = Desc
    }

    /// <summary>
    /// One SQLite file. Values always travel as parameters: <c>@p0</c>, <c>@p1</c>, ... in the order given.
    /// </summary>
    public class Database
    {
        public Database(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        /// <summary>Opens the database at <paramref name="path"/>, creating it from the schema and seed scripts when the file is missing.</summary>
        public static Database OpenOrCreate(string path, string schemaFile, string seedFile)
        {
            Database db = new Database(path);
            if (!File.Exists(path))
            {
                string temp = path + ".new";
                if (File.Exists(temp)) File.Delete(temp);
                Database fresh = new Database(temp);
                fresh.ExecuteScript(File.ReadAllText(schemaFile));
                fresh.ExecuteScript(File.ReadAllText(seedFile));
                File.Move(temp, path);
            }
            return db;
        }

        public SqliteConnection Connect()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + Path + ";Version=3;");
            connection.Open();
            using (SqliteCommand pragma = new SqliteCommand("PRAGMA foreign_keys = ON; PRAGMA busy_timeout = 5000;", connection))
            {
                pragma.ExecuteNonQuery();
            }
            return connection;
        }

        public void ExecuteScript(string sql)
        {
            using (SqliteConnection connection = Connect())
            using (SqliteTransaction transaction = connection.BeginTransaction())
            using (SqliteCommand command = new SqliteCommand(sql, connection, transaction))
            {
                command.ExecuteNonQuery();
                transaction.Commit();
            }
        }

        SqliteCommand Command(SqliteConnection connection, string sql, IList<object> values)
        {
            SqliteCommand command = new SqliteCommand(sql, connection);
            for (int i = 0; values != null && i < values.Count; i++)
            {
                command.Parameters.AddWithValue("@p" + i, ToDbValue(values[i]));
            }
            return command;
        }

        /// <summary>Turns a .NET value into what is stored: enums as numbers, dates as ISO text (the null date as NULL), null as NULL.</summary>
        public static object ToDbValue(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is Enum) return Convert.ToInt64(value);
            if (value is DateTime) return (DateTime)value == DateTime.MinValue ? (object)DBNull.Value : ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            if (value is bool) return (bool)value ? 1L : 0L;
            if (value is decimal) return (double)(decimal)value;
            return value;
        }

        public DataTable Query(string sql, params object[] values)
        {
            using (SqliteConnection connection = Connect())
            using (SqliteCommand command = Command(connection, sql, values))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                DataTable table = new DataTable();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    while (table.Columns.Contains(name)) name += "_";
                    table.Columns.Add(name, typeof(object));
                }
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    table.Rows.Add(row);
                }
                return table;
            }
        }

        public int Execute(string sql, params object[] values)
        {
            using (SqliteConnection connection = Connect())
            using (SqliteCommand command = Command(connection, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>Runs an INSERT and gives the new row's key.</summary>
        public long Insert(string sql, params object[] values)
        {
            using (SqliteConnection connection = Connect())
            using (SqliteCommand command = Command(connection, sql, values))
            {
                command.ExecuteNonQuery();
                using (SqliteCommand last = new SqliteCommand("SELECT last_insert_rowid()", connection))
                {
                    return Convert.ToInt64(last.ExecuteScalar());
                }
            }
        }

        public object Scalar(string sql, params object[] values)
        {
            using (SqliteConnection connection = Connect())
            using (SqliteCommand command = Command(connection, sql, values))
            {
                object value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }
    }
}
