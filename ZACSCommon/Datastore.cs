using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ZACSCommon
{
    /// <summary>
    /// Typed settings kept as rows (settingName, settingValue) of a table of the application's
    /// database (DatastoreManager). A subclass that caches keeps the values read until
    /// ResetCache.
    /// </summary>
    public abstract class Datastore
    {
        public static readonly DateTime? NullDate = null;
        public static readonly int? NullInt = null;

        private readonly ConcurrentDictionary<string, string> _cache = new ConcurrentDictionary<string, string>();
        protected readonly string Table;

        protected Datastore(string table)
        {
            Table = table;
        }

        protected string Get(string table, string key, string defaultValue = null) { return ValueText.Read(Read(table, key), defaultValue); }
        protected bool? Get(string table, string key, bool defaultValue) { return Get(table, key, (bool?)defaultValue); }
        protected int? Get(string table, string key, int defaultValue) { return Get(table, key, (int?)defaultValue); }
        protected double? Get(string table, string key, double defaultValue) { return Get(table, key, (double?)defaultValue); }
        protected T? Get<T>(string table, string key, T? defaultValue) where T : struct { return ValueText.Read(Read(table, key), defaultValue); }
        /// <summary>
        /// Enums, versions and other classes (as JSON).
        /// </summary>
        protected T Get<T>(string table, string key, T defaultValue) { return ValueText.Read(Read(table, key), defaultValue); }

        /// <summary>
        /// A null value removes the row.
        /// </summary>
        protected void Set<T>(string table, string key, T value)
        {
            var text = ValueText.ToText(value);
            using (var connection = DatastoreManager.Instance.Open())
            {
                if (text == null)
                    DatastoreManager.Execute(connection, "DELETE FROM " + table + " WHERE settingName = @name", null, new SQLiteParameter("name", key));
                else
                    DatastoreManager.Execute(connection, "INSERT OR REPLACE INTO " + table + " (settingName, settingValue) VALUES (@name, @value)", null,
                        new SQLiteParameter("name", key), new SQLiteParameter("value", text));
            }
            _cache[table + "\n" + key] = text;
        }

        /// <summary>
        /// Runs a statement with its parameters; the number of rows changed.
        /// </summary>
        protected int UpdateCustom(string sql, SQLiteParameter[] parameters)
        {
            using (var connection = DatastoreManager.Instance.Open())
                return DatastoreManager.Execute(connection, sql, null, parameters);
        }

        /// <summary>
        /// Runs a query; the converter reads the rows.
        /// </summary>
        protected List<T> GetSelection<T>(string sql, Func<SQLiteDataReader, List<T>> convert)
        {
            using (var connection = DatastoreManager.Instance.Open())
            using (var cmd = new SQLiteCommand(sql, connection))
                return convert(cmd.ExecuteReader());
        }

        private string Read(string table, string key)
        {
            string text;
            if (DoesCache() && _cache.TryGetValue(table + "\n" + key, out text))
                return text;
            using (var connection = DatastoreManager.Instance.Open())
            using (var cmd = new SQLiteCommand("SELECT settingValue FROM " + table + " WHERE settingName = @name", connection))
            {
                cmd.Parameters.AddWithValue("name", key);
                var value = cmd.ExecuteScalar();
                text = value == null || value is DBNull ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (DoesCache())
                _cache[table + "\n" + key] = text;
            return text;
        }

        protected virtual void ResetCache(object sender, EventArgs e)
        {
            _cache.Clear();
        }

        protected virtual bool DoesCache()
        {
            return true;
        }
    }
}
