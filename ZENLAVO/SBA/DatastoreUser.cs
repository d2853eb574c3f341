/*
 * Typed access to the user SQLite database through the inherited Datastore helpers. Each state
 * property reads or writes one key in SETTINGS_TABLE on every access. The false-positive and
 * backup-extension lists are loaded on first request and then served from memory, and
 * RecordFalsePositive writes a row and appends it to the loaded list. SQL failures are logged and
 * reported through SubmitSQLTelException instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ZACSCommon;

namespace ZENLAVO.SBA
{
    /// <summary>
    /// One backupextensions row; all three columns are kept as the strings read from the table.
    /// </summary>
    public class BackupExtension
    {
        public string Extension { get; set; }
        public string MaxSize { get; set; }
        public string IgnoreApps { get; set; }
    }

    /// <summary>
    /// Whitelisted exes that SBA flags as dangerous
    /// </summary>
    public class FalsePositiveExe
    {
        public string Hash { get; set; }
        public string Name { get; set; }
        public string Signer { get; set; }
    }

    /// <summary>
    /// Contains functions for writing to the AR user database.
    /// </summary>
    public class UserData : Datastore
    {
        #region datastore settings

        /// <summary>
        /// Instance cache for GetExtensionList; null means not loaded yet or the last load failed.
        /// </summary>
        private List<BackupExtension> BackupExtensions;
        /// <summary>
        /// Static, so every UserData instance shares one false-positive cache; null means not
        /// loaded yet or the last load failed.
        /// </summary>
        static private List<FalsePositiveExe> FalsePositiveList;

        #endregion

        #region Public Access

        public UserData()
        {
        }
        //----------------------------------------------------------------------------
        #region public properties
        private const string ANTI_BOT_STATE_DB_SETTING = "AntiBotState";

        /// <summary>
        /// Like the other string settings below, reads and writes go straight to SETTINGS_TABLE on
        /// each access, with null passed as the default.
        /// </summary>
        public string AntiBotState
        {
            get
            {
                return Get(SETTINGS_TABLE, ANTI_BOT_STATE_DB_SETTING, null);
            }

            set
            {
                Set(SETTINGS_TABLE, ANTI_BOT_STATE_DB_SETTING, value);
            }

        }

        private const string FORENSICS_STATE_DB_SETTING = "ForensicsState";

        public string ForensicsState
        {
            get
            {
                return Get(SETTINGS_TABLE, FORENSICS_STATE_DB_SETTING, null);
            }

            set
            {
                Set(SETTINGS_TABLE, FORENSICS_STATE_DB_SETTING, value);
            }

        }

        private const string ANTI_RANSOM_STATE_DB_SETTING = "AntiRansomState";

        public string AntiRansomState
        {
            get
            {
                return Get(SETTINGS_TABLE, ANTI_RANSOM_STATE_DB_SETTING, null);
            }

            set
            {
                Set(SETTINGS_TABLE, ANTI_RANSOM_STATE_DB_SETTING, value);
            }

        }

        private const string SBA_TELEMETRY_DB_SETTING = "SBATelemetry";

        public string SBATelemetry
        {
            get
            {
                return Get(SETTINGS_TABLE, SBA_TELEMETRY_DB_SETTING, null);
            }

            set
            {
                Set(SETTINGS_TABLE, SBA_TELEMETRY_DB_SETTING, value);
            }
        }
        
        private const string TE_STATE_DB_SETTING = "TEState";

        public string TEState
        {
            get
            {
                return Get(SETTINGS_TABLE, TE_STATE_DB_SETTING, null);
            }

            set
            {
                Set(SETTINGS_TABLE, TE_STATE_DB_SETTING, value);
            }
        }

        private const string MONITOR_MODE_DB_SETTING = "MonitorMode";

        public bool MonitorMode
        {
            get
            {
                // false is passed as the default, and the Value of the result is returned as the
                // setting.
                return Get(SETTINGS_TABLE, MONITOR_MODE_DB_SETTING, false).Value;
            }

            set
            {
                Set(SETTINGS_TABLE, MONITOR_MODE_DB_SETTING, value);
            }
        }

        #endregion

        #region public methods


        /// <summary>
        /// Writes or replaces the false-positive row for fp and returns true only when at least one
        /// row was affected and no exception was thrown.
        /// </summary>
        public bool RecordFalsePositive(FalsePositiveExe fp)
        {
            var success = false;
            try
            {
                // Named parameters keep hash, file name and signer out of the SQL text; INSERT OR
                // REPLACE turns a conflicting insert into a replacement instead of an error.
                var sql = "INSERT OR REPLACE INTO falsePositives (hash, fileName, signer) values (@Hash , @FileName , @Signer );";

                SQLiteParameter[] param =
                {
                    new SQLiteParameter("Hash", fp.Hash),
                    new SQLiteParameter("FileName", fp.Name),
                    new SQLiteParameter("Signer", fp.Signer)
                };
                //Updating AR Settings Database
                var rows = UpdateCustom(sql, param);

                // A row count of zero is logged and treated as failure even though no exception
                // occurred.
                if (rows > 0)
                {
                    Logger.Info("Updated {0} row. Hash: {1}", rows, fp.Hash);
                    success = true;
                }
                else
                {
                    Logger.Error("Failed to add md5: {0}", fp.Hash);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to record false positive", ex);
                success = false;
                SubmitSQLTelException("RecordFalsePositive", ex);
            }
            finally
            {
                // Runs in finally so the cache grows only after a successful write; if the list
                // was never loaded it stays null, and the next GetFalsePositiveList reads the new
                // row from the table.
                if (success && FalsePositiveList != null)
                {
                    FalsePositiveList.Add(fp);
                }
            }
            return success;
        }

        /// <summary>
        /// Returns the cached list when present; otherwise selects every row and caches the result
        /// in the static field. On failure it returns null, and because the field stays null the
        /// next call queries again.
        /// </summary>
        public List<FalsePositiveExe> GetFalsePositiveList()
        {
            if (FalsePositiveList != null)
                return FalsePositiveList;

            try
            {
                var sql = "SELECT hash, fileName, signer from falsePositives";

                FalsePositiveList = GetSelection(sql, ConvertFPToList);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to get false positive list", ex);
                FalsePositiveList = null;
                SubmitSQLTelException("GetFalsePositive",ex);
            }
            return FalsePositiveList;
        }

        /// <summary>
        /// Same lazy pattern as the false-positive list but cached per instance: a failure returns
        /// null and the next call retries.
        /// </summary>
        public List<BackupExtension> GetExtensionList()
        {
            if (BackupExtensions != null)
                return BackupExtensions;

            try
            {
                var sql = "SELECT extension, maxSize, ignoreApps from backupextensions";

                BackupExtensions = GetSelection(sql, ConvertBackupExtentionToList);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to get extension list", ex);
                BackupExtensions = null;
                SubmitSQLTelException("GetExtensionList", ex);
            }
            return BackupExtensions;
        }

        #endregion

        #endregion

        #region private methods


        /// <summary>
        /// Maps each backupextensions row to a BackupExtension; the using block disposes the reader
        /// once the rows are consumed. A NULL column reads as DBNull, so its string cast throws.
        /// </summary>
        List<BackupExtension> ConvertBackupExtentionToList(SQLiteDataReader reader)
        {
            using (reader)
            {
                var list = new List<BackupExtension>();
                while (reader.Read())
                {
                    var maxExt = new BackupExtension();
                    maxExt.Extension = (string)reader["extension"];
                    maxExt.MaxSize = (string)reader["maxSize"];
                    maxExt.IgnoreApps = (string)reader["ignoreApps"];
                    list.Add(maxExt);
                }
                return list;
            }
        }

        /// <summary>
        /// Maps falsePositives rows, reading hash, fileName and signer into Hash, Name and Signer;
        /// an empty result gives an empty list, not null.
        /// </summary>
        List<FalsePositiveExe> ConvertFPToList(SQLiteDataReader reader)
        {
            using (reader)
            {
                var list = new List<FalsePositiveExe>();
                while (reader.Read())
                {
                    var fp = new FalsePositiveExe();
                    fp.Hash = (string)reader["hash"];
                    fp.Name = (string)reader["fileName"];
                    fp.Signer = (string)reader["signer"];
                    list.Add(fp);
                }
                return list;
            }
        }
        #endregion
    }
}
