/*
 * Packs log folders, a setup log file and a registry key into a zip archive by running zup.exe, on
 * a background thread. A public Upload call first checks the static per-reason history, so each
 * non-null reason starts at most one run while that dictionary holds it. Otherwise it starts a
 * thread on ExecuteZup. That method builds the zup command line from the lazily created settings,
 * runs the tool, and submits telemetry when the exit code is 0. The public result only says
 * whether a run was scheduled, not whether the archive was uploaded.
 */
using ZACSCommon;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace ZENLAVO
{
    class ZA_Upload
    {
        #region Data Members
        /// <summary>
        /// On a 64-bit OS, ProcessRegistryPaths picks the Wow6432Node form, which is where 32-bit
        /// programs' HKLM\SOFTWARE keys are redirected.
        /// </summary>
        private static readonly string RegPath32 = @"HKEY_LOCAL_MACHINE\SOFTWARE\WeldeVel";
        private static readonly string RegPath64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\WeldeVel";

        private static IZUPLoadSetting _settings;
        /// <summary>
        /// Maps each reason already used to when it was first used. It is static, so suppression
        /// lasts for the process lifetime. Nothing shown ever removes entries.
        /// </summary>
        private static Dictionary<string, DateTime> _ZuploadHistory = new Dictionary<string, DateTime>();
        #endregion

        #region Public Methods
        public static bool Upload(string reason, bool showToasts = false)
        {
            return AsyncUpload(reason, showToasts);
        }


        /// <summary>
        /// LastZupDate is set as soon as Upload returns true, which happens once the upload thread
        /// is launched, before zup.exe has run or reported success.
        /// </summary>
        public static void DatedUpload(string reason, bool showToasts = false)
        {
            if (Upload(reason, showToasts))
            {
                StateManager.Instance.Settings.LastZupDate = DateTime.Now;
            }
        }
        #endregion

        #region Private Methods

        private static bool RepeatZupload(string reason)
        {
            // A null reason is never recorded, so null reasons are never suppressed. They still
            // produce an archive name with an empty reason part.
            if (reason == null) { return false; }
            if (ZuploadHistory.ContainsKey(reason))
            {
                ZACSCommon.Logger.Info("Zupload: another with the same reason was sent {0}", ZuploadHistory[reason].ToLongDateString());
                return true;
            }

            // Only the first use of a reason is stored. Later calls with the same reason hit the
            // ContainsKey branch and log this original date.
            ZuploadHistory.Add(reason, ZENLAVO.Utils.EnvironmentSettings.ZENLAVO.Now);
            return false;
        }

        private static bool AsyncUpload(string reason, bool showToasts = false)
        {
            if (RepeatZupload(reason))
            {
                ZACSCommon.Logger.Info("Zupload: suppressed reason: {0}", reason);
                return false;
            }
            // The "collecting" toast is sent before the thread starts, so it appears even if
            // starting the thread throws.
            if (showToasts) { ToastManager.SendToast(ToastManager.ToastMessageType.ZENLAVO_ZUP_COLLECTING); }
            try
            {
                // Background threads do not keep the process alive, so an upload still running at
                // exit is abandoned. AboveNormal priority favours the upload over other work while
                // it runs.
                System.Threading.Thread UploadThread = new System.Threading.Thread(() => ExecuteZup(reason, showToasts))
                {
                    IsBackground = true,
                    Priority = System.Threading.ThreadPriority.AboveNormal
                };
                UploadThread.Start();
            }
            catch (Exception ex)
            {
                ZACSCommon.Logger.Error("zupload failed to execute", ex);
            }

            // Reached both after a successful start and after a caught exception, so any
            // non-repeat reason yields true.
            return true;
        }

        private static void ExecuteZup(string reason,bool ShowToasts)
        {
            try
            {
                string ArchiveName;
                //Upload Logs
                string CommandLine = GenerateZupCLArgs_Logs(reason, out ArchiveName);
                if (String.IsNullOrEmpty(CommandLine))
                {
                    ZACSCommon.Logger.Error("Failed to get upload command line for logs");
                }
                else
                {
                    // Binds to the private three-argument overload, which runs zup.exe, rather
                    // than the public Upload(string, bool).
                    if (ZA_Upload.Upload(CommandLine, Int32.MaxValue, ShowToasts))
                    {
                        App.TelemSrc.Submit(TelemSubType.Log_Upload, new Dictionary<CmnTelem.Key, string> { { CmnTelem.Key.ArchiveName, "ArchiveName" }, { CmnTelem.Key.ArchiveNameValue, ArchiveName } });
                    }
                }
            }
            catch (Exception ex)
            {
                ZACSCommon.Logger.Error("Caught exception executing zup", ex);
            }
        }

        /// <summary>
        /// Upload the given file
        /// </summary>
        /// <param name="CommandLine">The command line to run on zup</param>
        /// <returns></returns>
        private static bool Upload(string CommandLine, int Timeout_ms, bool ShowToasts)
        {
            // zup.exe is expected next to the application's execution path, and the process also
            // runs with that folder as its working directory.
            string ZupPath = string.Format(@"{0}\{1}", ZACSCommon.EnvironmentSettings.Common.ApplicationExcecutionPath, "zup.exe");

            ZACSCommon.Logger.Info(string.Format("About to start \"{0} {1}\"", ZupPath, CommandLine));
            string StdOut = string.Empty;
            string StdError = string.Empty;
            // The timeout passed to the process is PE_ProcessingTimeout. The ExitCode is the only
            // thing that decides success; the captured output is only logged.
            int ExitCode = ZACSCommon.ProcessExecutor.ExecuteProcess(ZupPath, CommandLine,
                                                        ZACSCommon.EnvironmentSettings.Common.ApplicationExcecutionPath,
                                                        ZACSCommon.EnvironmentSettings.Common.PE_ProcessingTimeout,
                                                        out StdOut, out StdError);
            if (!string.IsNullOrWhiteSpace(StdError))
            {
                ZACSCommon.Logger.Info("Zup.exe stderr was:\r\n{0}", StdError);
            }
            if (!string.IsNullOrWhiteSpace(StdOut))
            {
                ZACSCommon.Logger.Info("Zup.exe stdout was\r\n{0}", StdOut);
            }
            ZACSCommon.Logger.Info("Zup.exe exit code was {0}", ExitCode);

            // This fixed 3-second pause runs on the upload thread, so it delays the result toast
            // and telemetry, not the caller of the public Upload.
            System.Threading.Thread.Sleep(3000);

            if (0 == ExitCode)
            {
                if (ShowToasts)
                {
                    ToastManager.SendToast(ToastManager.ToastMessageType.ZENLAVO_ZUP_UPLOADED);
                }
                return true;
            }
            else
            {
                if (ShowToasts)
                {
                    ToastManager.SendToast(ToastManager.ToastMessageType.ZENLAVO_ZUP_FAILED);
                }
                return false;
            }
        }


        private static string GenerateZupCLArgs_Logs(string reason, out string ArchiveName)
        {
            // The zup arguments use semicolons to separate multiple folders. %ProgramData% is left
            // unexpanded in the string passed to zup.exe.
            string Paths = @"%ProgramData%\CheckPoint\Logs;%ProgramData%\CheckPoint\ZENLAVO";
            // GetTempPath ends with a separator, so this gives e.g.
            // "C:\Users\x\AppData\Local\Temp\ZenlavoLogs".
            string BackupPath = Path.GetTempPath() + "ZenlavoLogs";
            // The temp log folder is added only when it exists, so a missing folder never appears
            // in the Paths list.
            if (Directory.Exists(BackupPath))
            {
                ZACSCommon.Logger.Debug("Adding the installer backup log path");
                Paths += ";" + BackupPath;
            }

            ArchiveName = null;
            // The archive name is built before the BrandID and DeviceGUID checks, so ArchiveName
            // can be non-null even when the method returns null.
            string ArchUpload = GetArchiveFullFile(reason);
            if (String.IsNullOrEmpty(ArchUpload))
            {
                ZACSCommon.Logger.Error("Empty ArchiveFullFile");
                return null;
            }
            ArchiveName = Path.GetFileName(ArchUpload);

            if (String.IsNullOrEmpty(ZA_Upload.Settings.BrandID))
            {
                ZACSCommon.Logger.Error("Empty OEM");
                return null;
            }

            if (String.IsNullOrEmpty(ZA_Upload.Settings.DeviceGUID))
            {
                ZACSCommon.Logger.Error("Empty CLIENT_ID");
                return null;
            }

            string Regpaths = ProcessRegistryPaths(null);

            // Example: with the temp folder present and reason "Crash", this gives Paths=<two
            // ProgramData folders>;<temp>\ZenlavoLogs, one Files entry, RegPaths=<the chosen HKLM
            // key>, and ArchiveFullFile=%tmp%\...\zupCrash_<brand>_<version>_<user>_<guid>.zip.
            return string.Format(@"Paths={0} Files={1} MaxSize=100MB RegPaths={2} ArchiveFullFile={3} Types=*.log;*.txt;*.zip;*.1;*.2",
                Paths,                                                                            //Paths
                @"%WinDir%\INF\setupapi.dev.log",                                                 //Files
                Regpaths,                                                                         //RegPaths
                ArchUpload);                                                                      //ArchiveFullFile
        }

        /// <summary>
        /// Builds the same kind of command line as the logs variant, but zips every file in the
        /// most recently accessed events folder, using the fixed reason "Event" in the archive
        /// name.
        /// </summary>
        private static string GenerateZupCLArgs_Events(out string ArchiveName)
        {
            ArchiveName = null;
            string SrcPath = GetLastEventPath();
            string ArchUpload = GetArchiveFullFile("Event");
            if (String.IsNullOrEmpty(ArchUpload))
            {
                ZACSCommon.Logger.Error("Empty ArchiveFullFile");
                return null;
            }
            ArchiveName = Path.GetFileName(ArchUpload);

            if (String.IsNullOrEmpty(ZA_Upload.Settings.BrandID))
            {
                ZACSCommon.Logger.Error("Empty OEM");
                return null;
            }

            if (String.IsNullOrEmpty(ZA_Upload.Settings.DeviceGUID))
            {
                ZACSCommon.Logger.Error("Empty CLIENT_ID");
                return null;
            }

            if (String.IsNullOrEmpty(SrcPath))
            {
                ZACSCommon.Logger.Error("Empty SourcePath");
                return null;
            }

            return string.Format(@"Paths={0} Types=*.* MaxSize=100MB ArchiveFullFile={1}", SrcPath, ArchUpload);
        }


        private static string GetArchiveFullFile(string reason)
        {
            // For reason "Crash", brand "B", version "1.0", user "NOUSER" and GUID "G", the result
            // is %tmp%\...\Archive\zupCrash_B_1.0_NOUSER_G.zip. A null reason formats as an empty
            // string, giving "zup_B_...".
            string ArchiveFullFile = string.Format(@"%tmp%\CheckPoint\ZA_LogUpload\Archive\zup{0}_{1}.zip", reason, UPLOAD_FILE_NAME_BASE);
            ZACSCommon.Logger.Info(string.Format("ArchiveFullFile={0}", ArchiveFullFile));
            return ArchiveFullFile;
        }

        private static string ProcessRegistryPaths(string[] RegPaths)
        {
            string retString = "";
            // With no paths given, the result is a single key chosen by OS bitness. Otherwise the
            // paths are joined: {"A","B"} becomes "A;B;", and the trailing semicolon is then
            // removed, giving "A;B".
            if (null == RegPaths || 0 == RegPaths.Length)
            {
                retString = RegPath32;
                if (Environment.Is64BitOperatingSystem)
                {
                    retString = RegPath64;
                }
            }
            else
            {
                foreach (string path in RegPaths)
                {
                    retString += path + ";";
                }
                //remove the last ";"
                retString = retString.Remove(retString.Length - 1);
            }

            return retString;
        }

        private static string GetLastEventPath()
        {
            string ReferencePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                   @"\CheckPoint\DBStore\Events";
            string RemovedPath = ReferencePath + @"\graph";
            Dictionary<string, DateTime> Dic = new Dictionary<string, DateTime>();
            // Directory.GetDirectories throws if the Events folder does not exist. The exception
            // goes to the caller, whose try/catch logs it.
            foreach (string p in Directory.GetDirectories(ReferencePath))
            {
                Logger.Debug("Testing: {0}", p);
                // The graph subfolder is excluded using a case-insensitive comparison of the full
                // path.
                if (!p.ToLower().Equals(RemovedPath.ToLower()))
                    Dic.Add(p, Directory.GetLastAccessTimeUtc(p));
            }
            if (0 == Dic.Count)
            {
                Logger.Info("No events to upload");
                return null;
            }

            // The first dictionary entry seeds the maximum search. Because the comparison is
            // strict, among folders with equal access times the one enumerated first is kept.
            Dictionary<string, DateTime>.Enumerator dicEnum = Dic.GetEnumerator();
            dicEnum.MoveNext();
            KeyValuePair<string, DateTime> pair = dicEnum.Current;
            foreach (KeyValuePair<string, DateTime> dictPair in Dic)
            {
                if (dictPair.Value > pair.Value)
                    pair = dictPair;
            }
            return pair.Key;
        }

        #endregion

        #region Private Properties
        private static string UPLOAD_FILE_NAME_BASE
        {
            get
            {
                // All four parts are joined with underscores. An empty BrandID or DeviceGUID still
                // yields a name, and the callers reject it only afterwards.
                return string.Format("{0}_{1}_{2}_{3}", Settings.BrandID,
                                                        Settings.CurrentVersion,
                                                        USER_EMAIL,
                                                        Settings.DeviceGUID);
            }
        }

        private static IZUPLoadSetting Settings
        {
            get
            {
                // The settings object is created on first use and shared by all later calls. There
                // is no locking around this check-then-create step.
                if (null == _settings) _settings = new ZUPLoadSetting();
                return _settings;
            }
        }
        private static string USER_EMAIL
        {
            get
            {
                // Manager may be null, and blank user names are also replaced, so the archive name
                // always has a non-empty user part.
                string str = License.LicenseManager.Manager?.User;
                return string.IsNullOrWhiteSpace(str) ? "NOUSER" : str;
            }
        }

        private static Dictionary<string, DateTime> ZuploadHistory
        {
            get
            {
                return _ZuploadHistory;
            }
        }
        #endregion
    }
}
