/*
 * Reads and writes a password-protected SQLite database in the common application-data folder. It
 * holds key/value settings with typed wrappers, policy templates, false-positive and
 * backup-extension lists, and a record of applied SQL scripts. Every method that opens a
 * connection first takes a static mutex, opens a fresh connection, and releases the mutex in
 * finally. Errors are logged and swallowed, so callers see null, false or a default. They are also
 * sent as telemetry for staging clients. The two lists are loaded once and then served from static
 * caches.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using ZENLAVO.SBA;

namespace ZENLAVO.Utils
{
    class SQLiteWrapper
    {
        /// <summary>
        /// Unnamed, so it serialises database access only among threads of this process. A mutex
        /// must be released by the thread that acquired it, which each finally block does.
        /// </summary>
        static readonly Mutex m_Mutex = new Mutex();

        static readonly string dbLoc = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\WeldeVel\\ZENLAVO\\Data\\zenlavo.db";
        /// <summary>
        /// A copy of the database taken before RunScript executes a script, so that a failed script
        /// can be rolled back.
        /// </summary>
        static readonly string dbLocBak = dbLoc + ".bak";
        /// <summary>
        /// Caches filled on the first successful load. Null means the list has not been loaded yet
        /// or the last load failed.
        /// </summary>
        static List<BackupExtension> BackupExtensions = null;
        static List<FalsePositiveExe> FalsePositiveList = null;

        public static string GetPolicyTemplate(string policyName)
        {
            string policyValue = null;

            try
            {
                m_Mutex.WaitOne();

                var queryString = "SELECT policy from policies where policyType = @PolicyName";
                // The password comes from KeyManager on each call; the file cannot be opened
                // without it once CreateDB has set it.
                var connStr = String.Format("Data Source={0};Version=3;Password={1};", dbLoc, KeyManager.GetAppPw());

                using (var conn = new SQLiteConnection(connStr))
                {
                    conn.Open();

                    using (var cmd = new SQLiteCommand(queryString, conn))
                    {
                        cmd.Parameters.AddWithValue("PolicyName", policyName);
                        // ExecuteScalar returns the first column of the first row. If several rows
                        // share the policy type, only one is used.
                        object result = cmd.ExecuteScalar();
                        if (result != null)
                        {
                            policyValue = (string)result;
                        }
                        else
                        {
                            Logger.Error("SQLCommand returned null: {0}", queryString);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Caught exception trying to get main policy", e);
                SubmitSQLTelException("GetPolicyTemplate", e);
            }
            finally
            {
                m_Mutex.ReleaseMutex();
            }

            return policyValue;
        }

        /// <summary>
        /// Only a stored "false" or a missing value gives false; any other text, including "False"
        /// or "0", counts as true.
        /// </summary>
        public static bool GetBoolean(string settingName)
        {
            string value = GetSetting(settingName);

            if (value == null || value.Equals("false"))
                return false;

            return true;
        }

        public static void SetBoolean(string settingName, bool value)
        {
            SetSetting(settingName, (value ? "true" : "false"));
        }

        /// <summary>
        /// A missing or non-numeric value gives returnDefault. For example, "12a" fails TryParse
        /// and returns 0 by default.
        /// </summary>
        public static int GetInteger(string settingName, int returnDefault = 0)
        {
            int value;
            if (Int32.TryParse(GetSetting(settingName), out value))
            {
                return value;
            }

            return returnDefault;
        }

        public static void SetInteger(string settingName, int value)
        {
            SetSetting(settingName, value.ToString());
        }

        /// <summary>
        /// Parses with the current culture, the same culture SetDateTime formats with. A missing or
        /// unparsable value gives DateTime.MinValue.
        /// </summary>
        public static DateTime GetDateTime(string settingName)
        {
            string value = GetSetting(settingName);

            try
            {
                DateTime dt;
                if (DateTime.TryParse(value, out dt))
                {
                    return dt;
                }
            }
            catch (Exception e)
            {
                Logger.Error("GetDateTime had an error: ", e);
            }
            return DateTime.MinValue;
        }

        public static void SetDateTime(string settingName, DateTime value)
        {
            SetSetting(settingName, value.ToString());
        }

        public static string GetSetting(string settingName)
        {
            // Stays null both when the setting is absent and when the query fails.
            string returnValue = null;
            try
            {
                m_Mutex.WaitOne();

                var queryString = "SELECT settingValue from settings where settingName = @SettingName";
                var connStr = String.Format("Data Source={0};Version=3;Password={1};", dbLoc, KeyManager.GetAppPw());

                using (var conn = new SQLiteConnection(connStr))
                {
                    conn.Open();

                    using (var cmd = new SQLiteCommand(queryString, conn))
                    {
                        cmd.Parameters.AddWithValue("SettingName", settingName);
                        object value = cmd.ExecuteScalar();
                        if (value != null)
                        {
                            returnValue =  (string) value;
                        }
                        else
                        {
                            Logger.Info( "GetSetting returned null for : {0}" , settingName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(String.Format("Caught exception trying to get setting: {0}", settingName), e);
                SubmitSQLTelException("GetSetting " + settingName, e);
            }
            finally
            {
                m_Mutex.ReleaseMutex();
            }
            return returnValue;
        }

        public static bool SetSetting(string settingName, string settingValue)
        {
            bool rc = false;
            try
            {
                m_Mutex.WaitOne();

                // INSERT OR REPLACE overwrites an existing row only when settingName is covered by
                // a uniqueness constraint on the table.
                var queryString = "INSERT OR REPLACE INTO settings (settingName, settingValue) values (@SettingName , @SettingValue);";

                var connStr = String.Format("Data Source={0};Version=3;Password={1};", dbLoc, KeyManager.GetAppPw());

                using (var conn = new SQLiteConnection(connStr))
                {
                    conn.Open();

                    using (var cmd = new SQLiteCommand(queryString, conn))
                    {
                        cmd.Parameters.AddWithValue("SettingName", settingName);
                        cmd.Parameters.AddWithValue("SettingValue", settingValue);
                        int rows = cmd.ExecuteNonQuery();
                        if (rows > 0)
                        {
                            Logger.Info("Updated {0} rows. SettingName: {1}. SettingValue: {2}", rows, settingName, settingValue);
                            rc = true;
                        }
                        else
                        {
                            Logger.Error("Failed to update setting: {0}", settingName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(String.Format("Exception caught trying to set setting: {0}. Value: {1}", settingName, settingValue), e);
                SubmitSQLTelException("SetSetting " + settingName, e);
            }
            finally
            {
                m_Mutex.ReleaseMutex();
            }
            return rc;
        }

        public static bool RecordFalsePositive(FalsePositiveExe fp)
        {
            bool rc = false;
            try
            {
                m_Mutex.WaitOne();

                var queryString = "INSERT OR REPLACE INTO falsePositives (hash, fileName, signer) values (@Hash , @FileName , @Signer );";

                var connStr = String.Format("Data Source={0};Version=3;Password={1};", dbLoc, KeyManager.GetAppPw());

                using (var conn = new SQLiteConnection(connStr))
                {
                    conn.Open();

                    using (var cmd = new SQLiteCommand(queryString, conn))
                    {
                        cmd.Parameters.AddWithValue("Hash", fp.Hash);
                        cmd.Parameters.AddWithValue("FileName", fp.Name);
                        cmd.Parameters.AddWithValue("Signer", fp.Signer);
                        int rows = cmd.ExecuteNonQuery();
                        if (rows > 0)
                        {
                            Logger.Info("Updated {0} row. Hash: {1}", rows, fp.Hash);
                            rc = true;
                        }
                        else
                        {
                            Logger.Error("Failed to add md5: {0}", fp.Hash);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to record false positive", e);
                rc = false;
                SubmitSQLTelException("RecordFalsePositive", e);
            }
            finally
            {
                // The cache is updated only after a successful write and only if it is already
                // loaded. If it is not loaded, the next GetFalsePositiveList reads the new row
                // from the table.
                if (rc && FalsePositiveList != null)
                {
                    FalsePositiveList.Add(fp);
                }
                m_Mutex.ReleaseMutex();
            }
            return rc;
        }

        public static List<FalsePositiveExe> GetFalsePositiveList()
        {
            // Returns the cached list itself, so all callers share one instance, and a change made
            // by one is seen by the rest.
            if (FalsePositiveList != null)
            {
                return FalsePositiveList;
            }

            try
            {
                m_Mutex.WaitOne();

                string queryString = "SELECT hash, fileName, signer from falsePositives";
                var connStr = String.Format("Data Source={0};Version=3;Password={1};", dbLoc, KeyManager.GetAppPw());
                using (var conn = new SQLiteConnection(connStr))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(queryString, conn))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            // Rows are collected in a local list that is assigned only after all
                            // rows are read, so a failure partway never leaves a half-filled
                            // cache.
                            var loadedList = new List<FalsePositiveExe>();
                            while (reader.Read())
                            {
                                FalsePositiveExe fp = new FalsePositiveExe();
                                // A NULL column comes back as DBNull and makes the cast throw. The
                                // catch then leaves the cache null.
                                fp.Hash = (string) reader["hash"];
                                fp.Name = (string) reader["fileName"];
                                fp.Signer = (string) reader["signer"];

                                loadedList.Add(fp);
                            }
                            FalsePositiveList = loadedList;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to get false positive list", e);
                FalsePositiveList = null;
                SubmitSQLTelException("GetFalsePositive", e);
            }
            finally
            {
                m_Mutex.ReleaseMutex();
            }
            return FalsePositiveList;
        }

        public static List<BackupExtension> GetExtensionList()
        {
            if (BackupExtensions != null)
            {
                return BackupExtensions;
            }

            try
            {
                m_Mutex.WaitOne();

                string queryString = "SELECT extension, maxSize, ignoreApps from backupextensions";
                var connStr = String.Format("Data Source={0};Version=3;Password={1};", dbLoc, KeyManager.GetAppPw());
                using (var conn = new SQLiteConnection(connStr))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(queryString, conn))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            // Filled the same way as the false-positive list; maxSize is read as
                            // text, not as a number.
                            var loadedList = new List<BackupExtension>();
                            while (reader.Read())
                            {
                                BackupExtension ext = new BackupExtension();
                                ext.Extension = (string)reader["extension"];
                                ext.MaxSize = (string)reader["maxSize"];
                                ext.IgnoreApps = (string)reader["ignoreApps"];

                                loadedList.Add(ext);
                            }
                            BackupExtensions = loadedList;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to get extension list", e);
                BackupExtensions = null;
                SubmitSQLTelException("GetExtensionList", e);
            }
            finally
            {
                m_Mutex.ReleaseMutex();
            }
            return BackupExtensions;
        }

        public static bool RunScript(string path)
        {
            bool rc = false;

            try
            {
                m_Mutex.WaitOne();

                // File.Delete does not throw for a missing file. Clearing a stale backup lets
                // File.Copy, which refuses to overwrite, succeed.
                File.Delete(dbLocBak);
                File.Copy(dbLoc, dbLocBak);

                string connString = string.Format("Data Source={0};Version=3;Password={1};", dbLoc, KeyManager.GetAppPw());
                // The whole file is run as one command text; System.Data.SQLite executes each
                // statement in it in turn.
                string statements = File.ReadAllText(path);

                using (SQLiteConnection sqlite_conn = new SQLiteConnection(connString))
                {
                    sqlite_conn.Open();

                    using (SQLiteCommand cmd = new SQLiteCommand(statements, sqlite_conn))
                    {
                        cmd.ExecuteNonQuery(); 
                    }

                    using (SQLiteCommand cmd2 = new SQLiteCommand("INSERT INTO scripts (script) values ( @ScriptName )", sqlite_conn))
                    {
                        // Stores the lower-cased file name without its extension. For example,
                        // "scripts\Update_01.sql" is recorded as "update_01", the form
                        // GetScriptsExecuted returns.
                        string scriptName = Path.GetFileNameWithoutExtension(path).ToLower();
                        cmd2.Parameters.AddWithValue("ScriptName", scriptName);
                        cmd2.ExecuteNonQuery();
                        Logger.Info("Successfully ran: {0}", scriptName);
                    }
                }
                // The backup is removed only after both the script and its record succeeded.
                File.Delete(dbLocBak);
                rc = true;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("[RunScript] Failed to run script: {0}", path), e);
                SubmitSQLTelException("RunScript " + path, e);

                try
                {
                    // Rollback replaces the database with the copy taken before the script ran. A
                    // failure here is logged, and false is still returned.
                    File.Delete(dbLoc);
                    File.Copy(dbLocBak, dbLoc);
                }
                catch (Exception e2)
                {
                    Logger.Error("[RunScript] Failed to restore backup", e2);
                }
            }
            finally
            {
                m_Mutex.ReleaseMutex();
            }
            return rc;
        }

        public static bool CreateDB()
        {
            bool rc = false;
            try
            {
                m_Mutex.WaitOne();
                // No password at first, because the file is new and empty. ChangePassword then
                // sets the application password that every later connection string supplies.
                string connString = string.Format("Data Source={0};Version=3;", dbLoc);
                SQLiteConnection.CreateFile(dbLoc);
                using (SQLiteConnection sqlite_conn = new SQLiteConnection(connString))
                {
                    sqlite_conn.Open();
                    sqlite_conn.ChangePassword(KeyManager.GetAppPw());
                    Logger.Info("Successfully changed DB pw");
                }
                rc = true;
            }
            catch (Exception e)
            {
                Logger.Error("Failed to create db", e);
                SubmitSQLTelException("CreateDB", e);
            }
            finally
            {
                m_Mutex.ReleaseMutex();
            }
            return rc;
        }

        /// <summary>
        /// Does not take the mutex. File.Delete succeeds without error when the file is already
        /// gone.
        /// </summary>
        public static bool DeleteDB()
        {
            try
            {
                File.Delete(dbLoc);
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Failed to delete db", e);
            }
            return false;
        }

        public static bool DoesDBExist()
        {
            return File.Exists(dbLoc);
        }

        public static List<string> GetScriptsExecuted()
        {
            // Stays null if the query fails, so callers can tell a failure apart from an empty
            // table.
            List<string> returnList = null;
            try
            {
                m_Mutex.WaitOne();

                string queryString = "SELECT script from scripts";
                var connStr = String.Format("Data Source={0};Version=3;Password={1};", dbLoc, KeyManager.GetAppPw());
                using (var conn = new SQLiteConnection(connStr))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(queryString, conn))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            returnList = new List<string>();
                            while (reader.Read())
                            {
                                string script = (string)reader["script"];
                                returnList.Add(script);
                            }
                            
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Info("Failed to get scripts executed");
                SubmitSQLTelException("GetScriptsExecuted", e);

            }
            finally
            {
                m_Mutex.ReleaseMutex();
            }

            return returnList;
        }

        private static void SubmitSQLTelException(string MethodName, Exception e)
        {
            // Telemetry is sent only for staging clients; other clients rely on the log alone.
            if (CumulusAPI.IsStagingClient())
            {
                var tags = new Dictionary<string, string>();
                tags.Add("Reason", MethodName);
                try
                {
                    // Remove CRLF and trailing whitespace to save room
                    tags.Add("Description", e.Message?.Replace("\r\n", "").TrimEnd());
                }
                catch (Exception r)
                {
                    Logger.Error("SubmitSQLTelException could not replace crlf.", r);
                    // Falls back to the unmodified message if the cleanup throws.
                    tags.Add("Description", e.Message);
                }

                // Sends the calling method's name as the reason and the trimmed message as the
                // text of a DB_Error event.
                App.TelemSrc.Submit(TelemSubType.DB_Error, new Dictionary<CmnTelem.Key, string> { { CmnTelem.Key.Reason, tags["Reason"] }, { CmnTelem.Key.Message, tags["Description"] } });
            }
        }

    }
}
