// Stand-in for SQL Server Compact's SqlCeConnection, which can't be had here: a connection to an
// SQLite file (Mono.Data.Sqlite) under the type name LINQ to SQL treats as SQL CE.
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private string _connectionString;
        internal SqliteConnection Inner;

        public SqlCeConnection() : this(string.Empty) { }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                _connectionString = value ?? string.Empty;
                Inner = new SqliteConnection("Data Source=" + FilePath(_connectionString) + ";Enlist=False");
            }
        }

        /// <summary>
        /// The file named by "Data Source", with Windows separators turned into '/'; a Password is
        /// ignored.
        /// </summary>
        internal static string FilePath(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object source;
            if (!builder.TryGetValue("Data Source", out source))
                builder.TryGetValue("DataSource", out source);
            return Convert.ToString(source).Trim().Trim('\'', '"').Replace('\\', '/');
        }

        public override string Database { get { return string.Empty; } }
        public override string DataSource { get { return FilePath(_connectionString); } }
        public override string ServerVersion { get { return "3.5"; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
        /// <summary>
        /// Like SQL CE, opening a file that does not exist fails.
        /// </summary>
        public override void Open()
        {
            if (!IO.File.Exists(DataSource))
                throw new InvalidOperationException("The database file cannot be found: " + DataSource);
            // Mono.Data.Sqlite reads the ambient transaction on open; SQLite takes no part in it.
            using (new Transactions.TransactionScope(Transactions.TransactionScopeOption.Suppress))
                Inner.Open();
        }
        public override void Close() { Inner.Close(); }

        /// <summary>
        /// SQLite takes no part in an ambient transaction; work runs in its own local ones.
        /// </summary>
        public override void EnlistTransaction(Transactions.Transaction transaction) { }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlCeTransaction(this, Inner.BeginTransaction());
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCeCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;
        internal readonly SqliteTransaction Inner;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection { get { return _connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }
    }

    /// <summary>
    /// Creates the database file, as SQL CE's engine does for LINQ to SQL's CreateDatabase.
    /// </summary>
    public sealed class SqlCeEngine : IDisposable
    {
        private readonly string _connectionString;

        public SqlCeEngine(string connectionString)
        {
            _connectionString = connectionString;
        }

        public void CreateDatabase()
        {
            var path = SqlCeConnection.FilePath(_connectionString);
            if (IO.File.Exists(path))
                throw new InvalidOperationException("The database file already exists: " + path);
            SqliteConnection.CreateFile(path);
        }

        public void Dispose() { }
    }

    public sealed class SqlCeCommand : DbCommand
    {
        private readonly SqliteCommand _inner = new SqliteCommand();
        private SqlCeConnection _connection;
        private SqlCeTransaction _transaction;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return _inner.CommandTimeout; } set { _inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return _inner.CommandType; } set { _inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return _inner.UpdatedRowSource; } set { _inner.UpdatedRowSource = value; } }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { _connection = (SqlCeConnection)value; _inner.Connection = _connection == null ? null : _connection.Inner; }
        }

        protected override DbParameterCollection DbParameterCollection { get { return _inner.Parameters; } }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set { _transaction = (SqlCeTransaction)value; _inner.Transaction = _transaction == null ? null : _transaction.Inner; }
        }

        public override void Cancel() { _inner.Cancel(); }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return _inner.CreateParameter(); }

        public override int ExecuteNonQuery()
        {
            var sql = Translate(CommandText);
            if (sql == null)
                return 0;
            _inner.CommandText = sql;
            return _inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            _inner.CommandText = Translate(CommandText);
            return _inner.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            _inner.CommandText = Translate(CommandText);
            return new SqlCeDataReader(_inner.ExecuteReader(behavior));
        }

        /// <summary>
        /// Turns the SQL CE dialect LINQ to SQL writes into SQLite's; null for a statement SQLite
        /// has no use for (adding a foreign key to an existing table).
        /// </summary>
        internal static string Translate(string sql)
        {
            if (Regex.IsMatch(sql, @"^\s*ALTER\s+TABLE\b[\s\S]*\bFOREIGN\s+KEY\b", RegexOptions.IgnoreCase))
                return null;
            sql = Regex.Replace(sql, @"\bCONVERT\s*\(\s*\w+\s*,\s*([^()]*)\)", "($1)", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"@@IDENTITY", "last_insert_rowid()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\b\w+(\s+NOT\s+NULL)?\s+IDENTITY(\s*\(\s*\d+\s*,\s*\d+\s*\))?", "INTEGER$1", RegexOptions.IgnoreCase);
            var top = Regex.Match(sql, @"^(\s*SELECT\s+)TOP\s*\(?\s*(\d+)\s*\)?\s*", RegexOptions.IgnoreCase);
            if (top.Success)
                sql = top.Groups[1].Value + sql.Substring(top.Length) + " LIMIT " + top.Groups[2].Value;
            return sql;
        }
    }

    /// <summary>
    /// The reader type LINQ to SQL compiles its materializers against in SQL CE mode.
    /// </summary>
    public sealed class SqlCeDataReader : DbDataReader
    {
        private readonly SqliteDataReader _inner;

        internal SqlCeDataReader(SqliteDataReader inner) { _inner = inner; }

        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override int Depth { get { return _inner.Depth; } }
        public override int FieldCount { get { return _inner.FieldCount; } }
        public override bool HasRows { get { return _inner.HasRows; } }
        public override bool IsClosed { get { return _inner.IsClosed; } }
        public override int RecordsAffected { get { return _inner.RecordsAffected; } }

        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(_inner.GetValue(ordinal)); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(_inner.GetValue(ordinal)); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return Convert.ToChar(_inner.GetValue(ordinal)); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return _inner.GetDataTypeName(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return _inner.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(_inner.GetValue(ordinal)); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(_inner.GetValue(ordinal)); }
        public override Type GetFieldType(int ordinal) { return _inner.GetFieldType(ordinal); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(_inner.GetValue(ordinal)); }
        public override Guid GetGuid(int ordinal) { return _inner.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(_inner.GetValue(ordinal)); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(_inner.GetValue(ordinal)); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(_inner.GetValue(ordinal)); }
        public override string GetName(int ordinal) { return _inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return _inner.GetOrdinal(name); }
        public override string GetString(int ordinal) { return Convert.ToString(_inner.GetValue(ordinal)); }
        public override object GetValue(int ordinal) { return _inner.GetValue(ordinal); }
        public override int GetValues(object[] values) { return _inner.GetValues(values); }
        public override bool IsDBNull(int ordinal) { return _inner.IsDBNull(ordinal); }
        public override bool NextResult() { return _inner.NextResult(); }
        public override bool Read() { return _inner.Read(); }
        public override Collections.IEnumerator GetEnumerator() { return ((Collections.IEnumerable)_inner).GetEnumerator(); }
        public override void Close() { _inner.Close(); }
        public override DataTable GetSchemaTable() { return _inner.GetSchemaTable(); }
    }
}
