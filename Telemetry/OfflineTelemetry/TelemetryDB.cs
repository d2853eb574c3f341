/*
 * Stores unsent telemetry messages in a SQL Server Compact file through LINQ to SQL. TelemetryDB
 * opens a new TelemetryDBContext for each operation on a file named after the name passed in. A
 * lock on each instance keeps its add, read and delete calls from overlapping. An entity read in
 * one context is reattached to another for deletion, which works because rows are matched by their
 * generated Id alone.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlServerCe;

using System.IO;
using System.Linq;
using Microsoft.Win32;
using EPNetUtils.Core;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;

namespace Telemetry.OfflineTelemetry
{
    #region OfflineTelemetry mapping
    [Table(Name = "OfflineTelemetry")]
    class OfflineTelemetry
    {
        /// <summary>
        /// The identity key is filled in by the database. AutoSync on insert copies the generated
        /// value back into Id after SubmitChanges, so a stored entry can later be deleted by its
        /// Id.
        /// </summary>
        [Column(AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        /// <summary>
        /// UpdateCheck.Never leaves this large text column out of concurrency checks, so the delete
        /// issued for a reattached entry matches on Id only.
        /// </summary>
        [Column(DbType = "NText NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public string TelemetryEntry { get; set; }

    }
    #endregion OfflineTelemetry mapping

    [Database]
    internal class TelemetryDBContext : DataContext
    {
        /// <summary>
        /// LINQ to SQL fills this public field with the table when the context is constructed.
        /// </summary>
        public Table<OfflineTelemetry> OfflineTelemetry;
        public TelemetryDBContext(string connection) : base(new SqlCeConnection(connection)) { }
    }
    internal class TelemetryDB
    {
        #region init
        internal static readonly ILog logger = CallbackLogManager.Instance;
        internal static readonly Type source = typeof(TelemetryDB);

        /// <summary>
        /// Serializes all database work of this instance. Each method also creates and disposes its
        /// own context inside the lock.
        /// </summary>
        private readonly object _lock = new object();
        private readonly string _dbName;
        private readonly string _directory = @"%ProgramData%\CheckPoint\TPCommon";

        /// <summary>
        /// Runs once before the first use of TelemetryDB and registers the SQL Server Compact
        /// assembly folder with AssemblyResolverHelper. The install folder comes from the registry
        /// value and falls back to the calling assembly's folder in two cases: when the value is
        /// missing, and when the key is absent, where Registry.GetValue returns null.
        /// </summary>
        static TelemetryDB()
        {
            string installDir = (string)Registry.GetValue(EPTelemetry.InstallDirRegistryPath, EPTelemetry.InstallDirRegistryName,
                                              AssemblyHelper.GetCallingAssemblyDirectoryPath())
                                ?? AssemblyHelper.GetCallingAssemblyDirectoryPath();
            var sqlCECpuDir = Path.Combine(installDir, @"sqlCe\sqlCE40");

            AssemblyResolverHelper.AddDirectory(sqlCECpuDir);
        }

        /// <summary>
        /// Creates the folder and the database file right away, so a failure surfaces in the
        /// constructor rather than on first use.
        /// </summary>
        public TelemetryDB(string dbName)
        {
            _dbName = dbName;
            CreateDbIfNotExist();
        }
        #endregion init


        public void AddTelemetryEntry(string telemetryEntry)
        {
            int currentSize = 0;

            lock (_lock)
            {
                using (var db = GetDBContext())
                {
                    var entry = new OfflineTelemetry(){TelemetryEntry = telemetryEntry};
                    db.OfflineTelemetry.InsertOnSubmit(entry);

                    db.SubmitChanges();

                    // Count is a separate query run after the insert, and it is used only for the
                    // debug log.
                    currentSize = db.OfflineTelemetry.Count();
                }
            }
            logger.DebugFormat(source, "AddTelemetryEntry. current size: {0}", currentSize);
        }

        /// <summary>
        /// Returns a row from the table, or null when the table is empty. No order is requested, so
        /// which row comes back is not defined. The returned entity is detached once the context is
        /// disposed.
        /// </summary>
        public OfflineTelemetry GetTelemetryEntry()
        {
            lock (_lock)
            {
                using (var db = GetDBContext())
                {
                    var entries = db.OfflineTelemetry;

                    // Any and First are two separate queries, both run inside the lock.
                    return entries.Any() ? entries.First() : null;
                }
            }
        }

        public void DeleteTelemetryEntry(OfflineTelemetry entry)
        {
            int currentSize = 0;

            lock (_lock)
            {
                using (var db = GetDBContext())
                {
                    {
                        // Attach links the detached entity to this new context so that
                        // DeleteOnSubmit can track it. The actual delete is issued by
                        // SubmitChanges.
                        db.OfflineTelemetry.Attach(entry);

                        db.OfflineTelemetry.DeleteOnSubmit(entry);

                        db.SubmitChanges();

                        currentSize = db.OfflineTelemetry.Count();
                    }
                }
            }
            logger.DebugFormat(source, "DeleteTelemetryEntry. current size: {0}", currentSize);
        }

        private TelemetryDBContext GetDBContext()
        {
            var dirPath = Environment.ExpandEnvironmentVariables(_directory);
            // For example, for a process named agent the file is agent.sdf inside the expanded
            // _directory.
            string dbFullPath = Path.Combine(dirPath, _dbName + ".sdf");

            return new TelemetryDBContext(String.Format("Data Source = {0}", dbFullPath));
        }

        private void CreateDbIfNotExist()
        {
            var dirPath = Environment.ExpandEnvironmentVariables(_directory);
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            using (var db = GetDBContext())
            {
                if (!db.DatabaseExists())
                {
                    db.CreateDatabase();
                }
            }
        }
    }
}
