using System;
using System.Data.Common;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Reflection;

namespace EPNetUtils.Helper
{
    /// <summary>
    /// Tables of a LINQ to SQL entity type, from its [Table] and [Column] attributes.
    /// </summary>
    public static class SQLDBHelper
    {
        public static bool TableExists<T>(DbConnection connection)
        {
            try
            {
                Execute(connection, "SELECT COUNT(*) FROM [" + TableName<T>() + "] WHERE 1 = 0");
                return true;
            }
            catch (DbException)
            {
                return false;
            }
        }

        public static void CreateTable<T>(DbConnection connection)
        {
            var columns = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => new { Property = p, Column = (ColumnAttribute)System.Attribute.GetCustomAttribute(p, typeof(ColumnAttribute)) })
                .Where(c => c.Column != null)
                .Select(c => new { Name = c.Column.Name ?? c.Property.Name, c.Column.DbType, c.Column.IsPrimaryKey })
                .ToList();
            var sql = "CREATE TABLE [" + TableName<T>() + "] (" +
                string.Join(", ", columns.Select(c => "[" + c.Name + "] " + c.DbType)) +
                (columns.Any(c => c.IsPrimaryKey) ? ", PRIMARY KEY (" + string.Join(", ", columns.Where(c => c.IsPrimaryKey).Select(c => "[" + c.Name + "]")) + ")" : "") + ")";
            Execute(connection, sql);
        }

        private static string TableName<T>()
        {
            var table = (TableAttribute)System.Attribute.GetCustomAttribute(typeof(T), typeof(TableAttribute));
            return table == null || table.Name == null ? typeof(T).Name : table.Name;
        }

        private static void Execute(DbConnection connection, string sql)
        {
            var opened = connection.State != System.Data.ConnectionState.Open;
            if (opened)
                connection.Open();
            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                if (opened)
                    connection.Close();
            }
        }
    }
}
