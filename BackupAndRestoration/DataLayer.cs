using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Mono.Data.Sqlite;

namespace BackupAndRestoration.DataLayer.Constants
{
    public static class SQLCommands
    {
        public const string CreateInternalUsedDirectories = "CREATE TABLE IF NOT EXISTS InternalUsedDirectories (Path TEXT NOT NULL)";
        public const string InsertInternalUsedDirectory = "INSERT INTO InternalUsedDirectories (Path) VALUES (@p0)";
        public const string GetInternalUsedDirectories = "SELECT Path FROM InternalUsedDirectories";
        public const string DeleteInternalUsedDirectories = "DELETE FROM InternalUsedDirectories";
    }
}

namespace BackupAndRestoration.DataLayer
{
    using BackupAndRestoration.DataLayer.Constants;

    /// <summary>
    /// The component's SQLite database, %ProgramData%\BackupAndRestoration\BackupAndRestoration.db.
    /// </summary>
    public class SQLiteAccess : IDisposable
    {
        public static readonly string DatabasePath = Environment.ExpandEnvironmentVariables(Path.Combine("%ProgramData%", "BackupAndRestoration", "BackupAndRestoration.db"));

        private readonly SqliteConnection _connection;
        private SqliteTransaction _transaction;

        public SQLiteAccess()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
            _connection = new SqliteConnection("Data Source=" + DatabasePath);
            _connection.Open();
            ExecuteNonQuery(SQLCommands.CreateInternalUsedDirectories);
        }

        public void BeginTransaction()
        {
            _transaction = _connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            if (_transaction == null)
                return;
            _transaction.Commit();
            _transaction = null;
        }

        public void RollbackTransaction()
        {
            if (_transaction == null)
                return;
            _transaction.Rollback();
            _transaction = null;
        }

        /// <summary>
        /// Runs the statement with its values bound to @p0, @p1, ….
        /// </summary>
        public int ExecuteNonQuery(string sql, params object[] values)
        {
            using (var command = CreateCommand(sql, values))
                return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Each row as column name → text.
        /// </summary>
        public IEnumerable<NameValueCollection> ExecuteReader(string sql, params object[] values)
        {
            var rows = new List<NameValueCollection>();
            using (var command = CreateCommand(sql, values))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new NameValueCollection();
                    for (int i = 0; i < reader.FieldCount; i++)
                        row.Add(reader.GetName(i), reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i)));
                    rows.Add(row);
                }
            }
            return rows;
        }

        private SqliteCommand CreateCommand(string sql, object[] values)
        {
            var command = new SqliteCommand(sql, _connection, _transaction);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);
            return command;
        }

        public void Dispose()
        {
            RollbackTransaction();
            _connection.Dispose();
        }
    }
}
