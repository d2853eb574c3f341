/*
 * Keeps a SQLite database in step with versioned .sql scripts in a shared data folder, where each
 * script file is either plain or encrypted. Initialize runs, in version order, every plain script
 * that the database has not recorded as executed. It then encrypts every plain script with the
 * current app password into a name_en.sql file and deletes the plain copy. ChangeOEM and
 * RecreateDB delete the database, decrypt the _en files back to plain .sql and call Initialize to
 * rebuild it. ChangeOEM decrypts with the old OEM's key and refreshes the password before
 * rebuilding.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using ZENLAVO.Utils;

namespace ZENLAVO
{
    class DBManager
    {
        /// <summary>
        /// Machine-wide folder holding both the plain and the _en scripts; each method lists all of
        /// its files and then filters by name.
        /// </summary>
        private static readonly string SCRIPT_FOLDER = String.Concat(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "\\WeldeVel\\ZENLAVO\\Data\\sql");
        /// <summary>
        /// An unnamed Mutex, so it only serializes callers within this process; only ChangeOEM
        /// takes it.
        /// </summary>
        private static readonly Mutex dbmgrMutex = new Mutex();

        /// <summary>
        /// Determines whether a database currently exists. If not it
        /// will create a new database and run the required scripts
        /// </summary>
        /// <returns>true on success, false on failure </returns>
        public static bool Initialize()
        {
            try
            {
                // Check if DB needs to be created, create it
                // if we need to
                var doesDbExist = SQLiteWrapper.DoesDBExist();
                // CreateDB is tried only when the DB was absent. doesDbExist keeps the answer from
                // before creation, which decides below whether the executed-script history is
                // read.
                if (!doesDbExist && !SQLiteWrapper.CreateDB())
                {
                    Logger.Error("[DBManager][Initialize] Failed to create DB");
                    return false;
                }

                // -------------- Load scripts here --------------
                string[] scriptPaths = Directory.GetFiles(SCRIPT_FOLDER);

                // Stays null for a newly created DB, which the loop treats as no script having run
                // yet.
                List<string> oldScripts = null;

                // Get a list of scripts that were 
                // previously executed
                if (doesDbExist)
                {
                    oldScripts = SQLiteWrapper.GetScriptsExecuted();
                    if (oldScripts == null)
                    {
                        Logger.Fatal("[DBManager][Initialize] Db exists but unable to retrieve scripts");
                        return false;
                    }
                }

                // Only plain (non _en) files are returned, so scripts encrypted by an earlier run
                // are ignored here.
                List<Tuple<string, string, uint>> scriptList = ProcessScriptList(scriptPaths);
                // An existing DB may have only _en files left from an earlier Initialize, but a
                // new DB with no plain scripts cannot be built.
                if (!doesDbExist && scriptList.Count == 0)
                {
                    Logger.Fatal("[DBManager][Initialize] Db did not exist and no scripts to run");
                    return false;
                }

                // The list is sorted by version, so later scripts run after earlier ones. The
                // first failing script aborts the loop, leaving the remaining scripts unrun and
                // still plain.
                foreach (var scriptPair in scriptList)
                {
                    // Check if script has been executed
                    if (oldScripts == null ||
                        !oldScripts.Contains(scriptPair.Item1))
                    {
                        // Run the script
                        if (!SQLiteWrapper.RunScript(scriptPair.Item2))
                        {
                            Logger.Fatal(
                                "[DBManager][Initialize] Unable to run script: {0}", scriptPair.Item2);
                            return false;
                        }
                    }

                    // Take script, encrypt it and change name
                    string encrypted = AES.Encrypt(File.ReadAllText(scriptPair.Item2), KeyManager.GetAppPw());
                    // Every plain script is encrypted, including those skipped because they had
                    // already run. The new file uses the lowercased name plus _en, e.g. Init-2.sql
                    // becomes init-2_en.sql in the same folder.
                    File.WriteAllText(String.Format("{0}\\{1}_en.sql", Path.GetDirectoryName(scriptPair.Item2), scriptPair.Item1), encrypted);
                    File.Delete(scriptPair.Item2);
                }
                return true;
            }
            catch (Exception e)
            {
                // Version parse errors from ProcessScriptList, file errors and crypto errors all
                // end here as a false result.
                Logger.Error("[DBManager][Initialize] Failed to initialize DBManager", e);
                return false;
            }
        }

        /// <summary>
        /// Runs under dbmgrMutex, and the finally releases it on every return path, including the
        /// early false returns.
        /// </summary>
        public static bool ChangeOEM(string oldOEM)
        {   /// Basically just deletes the database, decrypts scripts with the old key
            /// re-encrypts them using the new key
            try
            {
                dbmgrMutex.WaitOne();

                // Close and delete current Db
                SQLiteWrapper.DeleteDB();

                // Decrypt Scripts
                if (!DecryptAndRenameScripts((KeyManager.GetAppPw(oldOEM))))
                {
                    Logger.Fatal("[ChangeOEM] Could not decrypt scripts");
                    return false;
                }

                // Refresh current password to new OEM
                KeyManager.RefreshPw();

                // Re-make Db
                if (!Initialize())
                {
                    Logger.Fatal("[ChangeOEM] Could not remake db using new oem");
                    return false;
                }
            }
            catch(Exception e)
            {
                Logger.Fatal("[ChangeOEM] Unable to switch oems in db", e);
                return false;
            }
            finally
            {
                dbmgrMutex.ReleaseMutex();
            }

            return true;
        }

        /// <summary>
        /// Performs the same rebuild as ChangeOEM, but with the current password and without taking
        /// dbmgrMutex.
        /// </summary>
        public static bool RecreateDB()
        {
            try
            {
                // Delete Db if exist
                SQLiteWrapper.DeleteDB();

                // Decrypt Scripts
                if (!DecryptAndRenameScripts(KeyManager.GetAppPw()))
                {
                    Logger.Fatal("[DBManager][RecreateDB] Unable to decrypt scripts");
                    return false;
                }

                // Re-make Db
                if (!Initialize())
                {
                    Logger.Fatal("[DBManager][RecreateDB] Unable to re-initialize");
                    return false;
                }
            }
            catch(Exception e)
            {
                Logger.Error("[RecreateDB] Failed to recreate DB", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes both plain and encrypted scripts. The warning is logged after the catch, so it
        /// is written even when a delete failed.
        /// </summary>
        public static void WipeScripts()
        {
            try
            {
                string[] scriptFiles = Directory.GetFiles(SCRIPT_FOLDER);
                foreach (var file in scriptFiles)
                { File.Delete(Path.GetFullPath(file)); }
            }
            catch (Exception e)
            {
                Logger.Fatal("[DBManager][WipeScripts] Unable to delete script", e);
            }

            Logger.Warning("[DBManager][WipeScripts] Wiped scripts");
        }

        /// <summary>
        /// Returns false on the first error, possibly after some files have already been turned
        /// back to plain.
        /// </summary>
        private static bool DecryptAndRenameScripts(string key)
        {
            try
            {
                string[] scriptPaths = Directory.GetFiles(SCRIPT_FOLDER);

                var scripts = ProcessEncryptedScriptList(scriptPaths);
                foreach (var script in scripts)
                {
                    // Take script and decrypt
                    string decrypted = AES.Decrypt(File.ReadAllText(script.Item2), key);
                    // Cuts at the last _en in the lowercased name, e.g. init-2_en becomes init-2,
                    // so the restored file name is lowercase.
                    var filename = script.Item1.Remove(script.Item1.ToLower().LastIndexOf("_en"));

                    File.WriteAllText(String.Format("{0}\\{1}.sql", Path.GetDirectoryName(script.Item2), filename), decrypted);
                    File.Delete(script.Item2);
                }
            }
            catch(Exception e)
            {
                Logger.Error("[DecryptAndRenameScripts] Failed to decrypt and rename sql scripts", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns (lowercased name, full path, version) tuples for plain scripts only.
        /// </summary>
        private static List<Tuple<string, string, uint>> ProcessScriptList(string[] scriptPaths)
        {
            var scripts = new List<Tuple<string, string, uint>>();
            foreach (string filePath in scriptPaths)
            {
                // Remove path and removes any extensions
                string fileName = Path.GetFileNameWithoutExtension(filePath);
                if(!fileName.ToLower().EndsWith("_en"))
                {
                    // The version is the text after the last hyphen, e.g. schema-12 gives 12. With
                    // no hyphen, LastIndexOf returns -1 and the whole name is parsed, and a
                    // non-numeric part makes uint.Parse throw.
                    string versionStr = fileName.Substring(fileName.LastIndexOf("-") + 1);
                    uint version = uint.Parse(versionStr);
                    scripts.Add(new Tuple<string, string, uint>(fileName.ToLower(), filePath, version));
                }
            }

            // Sort by version to store according to execution order
            if (scripts.Count > 1)
            {
                // Compares numerically, so version 3 sorts before 12 even though "12" comes before
                // "3" as strings. List.Sort is unstable, so scripts with equal versions have no
                // fixed order.
                scripts.Sort(delegate (Tuple<string, string, uint> x, Tuple<string, string, uint> y)
                {
                    return x.Item3.CompareTo(y.Item3);
                });
            }

            return scripts;
        }

        /// <summary>
        /// Counterpart of ProcessScriptList for _en files; no version is parsed and the list is
        /// left unsorted.
        /// </summary>
        private static List<Tuple<string, string>> ProcessEncryptedScriptList(string[] scriptPaths)
        {
            var scripts = new List<Tuple<string, string>>();
            foreach (string filePath in scriptPaths)
            {
                // Remove path and removes any extensions
                string fileName = Path.GetFileNameWithoutExtension(filePath);

                if(fileName.ToLower().EndsWith("_en"))
                {
                    scripts.Add(new Tuple<string, string>(fileName.ToLower(), filePath));
                }
            }
            return scripts;
        }
    }
}
