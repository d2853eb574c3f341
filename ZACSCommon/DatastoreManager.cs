using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace ZACSCommon
{
    /// <summary>
    /// The password of an encrypted database.
    /// </summary>
    public interface IDatastoreKey
    {
        string Password { get; }
    }

    public class UnrecoverableException : Exception
    {
        public UnrecoverableException(string message, Exception inner) : base(message, inner) { }
    }

    public class ScriptFailedException : Exception
    {
        public ScriptFailedException(string message, Exception inner) : base(message, inner) { }
    }

    public class DBCreationFailedException : Exception
    {
        public DBCreationFailedException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The one SQLite database of the application: where it lives, and its creation and migration
    /// by numbered scripts. The table "schema_version" keeps the key of the last script run, so a
    /// newer build runs only the scripts added since.
    /// </summary>
    public class DatastoreManager
    {
        private const string VERSION_TABLE = "schema_version";

        public static DatastoreManager Instance { get; } = new DatastoreManager();

        private string _file;
        private IDatastoreKey _key;

        public void Setup(string directory, string fileName, IDatastoreKey key)
        {
            Directory.CreateDirectory(directory);
            _file = Path.Combine(directory, fileName);
            _key = key;
        }

        public SQLiteConnection Open()
        {
            // Each read or write stands alone: no part in an ambient transaction of the caller.
            var builder = new SQLiteConnectionStringBuilder { DataSource = _file, Enlist = false };
            if (_key != null)
                builder.Password = _key.Password;
            var connection = new SQLiteConnection(builder.ToString());
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Creates the database or brings it up to the last script. False when the database holds
        /// a script key that this build does not know (it comes from another build) or a script
        /// fails on an existing database; the caller then starts from a new file.
        /// </summary>
        public bool Initialize(Dictionary<string, string> sortedScripts)
        {
            bool existed = File.Exists(_file);
            SQLiteConnection connection;
            try
            {
                connection = Open();
            }
            catch (Exception e)
            {
                if (existed)
                    throw new UnrecoverableException("Unable to open " + _file, e);
                throw new DBCreationFailedException("Unable to create " + _file, e);
            }

            using (connection)
            {
                string applied;
                try
                {
                    Execute(connection, "CREATE TABLE IF NOT EXISTS " + VERSION_TABLE + " (script TEXT NOT NULL)", null);
                    using (var cmd = new SQLiteCommand("SELECT MAX(script) FROM " + VERSION_TABLE, connection))
                        applied = cmd.ExecuteScalar() as string;
                }
                catch (SQLiteException e)
                {
                    throw new UnrecoverableException("Unable to read " + _file, e);
                }

                if (applied != null && !sortedScripts.ContainsKey(applied))
                {
                    Logger.Error("Database is at script {0}, unknown to this version", applied);
                    return false;
                }

                foreach (var script in sortedScripts.OrderBy(s => s.Key, StringComparer.Ordinal))
                {
                    if (applied != null && string.CompareOrdinal(script.Key, applied) <= 0)
                        continue;
                    try
                    {
                        using (var transaction = connection.BeginTransaction())
                        {
                            if (script.Value.Length > 0)
                                Execute(connection, script.Value, transaction);
                            Execute(connection, "INSERT INTO " + VERSION_TABLE + " (script) VALUES (@script)", transaction, new SQLiteParameter("script", script.Key));
                            transaction.Commit();
                        }
                        Logger.Info("Applied database script {0}", script.Key);
                    }
                    catch (Exception e)
                    {
                        if (existed)
                        {
                            Logger.Error("Script " + script.Key + " failed", e);
                            return false;
                        }
                        throw new ScriptFailedException("Script " + script.Key + " failed", e);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// False when the file is read-only or locked by another writer.
        /// </summary>
        public bool IsWritable
        {
            get
            {
                try
                {
                    if (new FileInfo(_file).IsReadOnly)
                        return false;
                    using (var connection = Open())
                    using (var transaction = connection.BeginTransaction())
                    {
                        Execute(connection, "CREATE TABLE IF NOT EXISTS " + VERSION_TABLE + " (script TEXT NOT NULL)", transaction);
                        transaction.Rollback();
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Error("Database is not writable", e);
                    return false;
                }
            }
        }

        public void DeleteDB()
        {
            if (_file == null)
                return;
            SQLiteConnection.ClearAllPools();
            try
            {
                if (File.Exists(_file))
                    File.Delete(_file);
            }
            catch (Exception e)
            {
                Logger.Error("Unable to delete " + _file, e);
            }
        }

        internal static int Execute(SQLiteConnection connection, string sql, SQLiteTransaction transaction, params SQLiteParameter[] parameters)
        {
            using (var cmd = new SQLiteCommand(sql, connection, transaction))
            {
                if (parameters != null)
                    cmd.Parameters.AddRange(parameters);
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
