/*
 * Holds the process-wide automation logging switches and writes diff, record and execution-tree
 * text logs. Init must run first: it resets the flags, turns automation on only when the
 * Automation registry value reads "1", and prepares the three log files in a fixed folder under
 * ProgramData. WriteDiff needs only automation, while WriteToLog also needs IsResearch. Each write
 * opens, appends and closes its file, and all failures are logged to Logger instead of thrown.
 */
using NGAV.Const;
using System;
using System.IO;

namespace NGAV.Tool
{
    /// <summary>
    /// class responsible in reading writing logs in automation
    /// </summary>
    public class AutomationLogs
    {
        static Type _source = typeof(AutomationLogs);
        /// <summary>
        /// singelton
        /// </summary>
        private static readonly AutomationLogs _instance = new AutomationLogs();
        /// <summary>
        /// Single shared instance, created once in a static initializer.
        /// </summary>
        public static AutomationLogs Instance
        {
            get { return _instance; }
        }
        /// <summary>
        ///  true if automation is on false otherwise
        /// </summary>
        public bool IsAutomation { get; set; }
        /// <summary>
        /// true if to rewrite new logs
        /// </summary>
        public bool IsRewrite { get; set; }
        /// <summary>
        /// true to accumulate logs- else new logs only
        /// </summary>
        public bool IsResearch { get; set; }

        /// <summary>
        /// check if automation logs in enabled and init logs files
        /// </summary>
        public void Init()
        {
            try
            {
                // Defaults applied on every Init, so repeated calls do not keep earlier registry
                // results.
                IsAutomation = false;
                IsRewrite = true;
                IsResearch = false;
                object value = EPNetUtils.Helper.RegistryHelper.GetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), "ExampleVendor\\Endpoint Security\\ATP", "Automation");
                if (value != null && value.ToString() == "1")
                {
                    IsAutomation = true;
                    object rewriteValue = EPNetUtils.Helper.RegistryHelper.GetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), "ExampleVendor\\Endpoint Security\\ATP", "Rewrite");
                    // A Rewrite value of "1" keeps existing log files instead of emptying them.
                    if (rewriteValue != null && rewriteValue.ToString() == "1")
                        IsRewrite = false;
                    rewriteValue = EPNetUtils.Helper.RegistryHelper.GetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), "ExampleVendor\\Endpoint Security\\ATP", "Rewrite");
                    if (rewriteValue != null && rewriteValue.ToString() == "1")
                        IsResearch = true;
                    Directory.CreateDirectory(Path.GetDirectoryName("C:\\ProgramData\\ExampleVendor\\Endpoint Security\\ATP\\DiffTool.txt"));
                    // File.Create empties an existing file; Close releases the handle so later
                    // AppendText calls can open it.
                    if (!File.Exists("C:\\ProgramData\\ExampleVendor\\Endpoint Security\\ATP\\DiffTool.txt") || IsRewrite)
                    {
                        File.Create("C:\\ProgramData\\ExampleVendor\\Endpoint Security\\ATP\\DiffTool.txt").Close();
                    }
                    if (!File.Exists("C:\\ProgramData\\ExampleVendor\\Endpoint Security\\ATP\\Records.txt") || IsRewrite)
                    {
                        File.Create("C:\\ProgramData\\ExampleVendor\\Endpoint Security\\ATP\\Records.txt").Close();
                    }
                    if (!File.Exists("C:\\ProgramData\\ExampleVendor\\Endpoint Security\\ATP\\ExecutionTree.txt") || IsRewrite)
                    {
                        File.Create("C:\\ProgramData\\ExampleVendor\\Endpoint Security\\ATP\\ExecutionTree.txt").Close();
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the registry or preparing files turns all automation
                // logging off.
                IsAutomation = false;
                NGAV.Logging.Logger.Instance.Log(NGAV.Logging.LogLevel.Error, _source, ex.ToString(), new object[0]);
            }
        }

        /// <summary>
        /// write diff tools logs 
        /// </summary>
        /// <param name="type"></param>
        /// <param name="msg"></param>
        /// <param name="ex"></param>
        public void WriteDiff(DiffToolType type, string msg, Exception ex = null)
        {
            try
            {
                // Without a successful Init, IsAutomation stays false and every call returns here.
                if (!IsAutomation)
                    return;
                string time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                string logMsg = null;
                if (type == DiffToolType.Info)
                {
                    logMsg = String.Format("Time:{0} Type:{1} Msg:{2}", time, type.ToString(), msg);
                }
                else
                {
                    // Every type other than Info includes the exception text, or "Empty" when none
                    // was passed.
                    logMsg = String.Format("Time:{0} Type:{1} Msg:{2} Exception: {3}", time, type.ToString(), msg, ex == null ? "Empty" : ex.ToString());
                }
                using (StreamWriter sw = File.AppendText("C:\\ProgramData\\ExampleVendor\\Endpoint Security\\ATP\\DiffTool.txt"))
                {
                    sw.WriteLine(logMsg);
                    sw.Flush();
                }
            }
            catch (Exception ex1)
            {
                NGAV.Logging.Logger.Instance.Log(NGAV.Logging.LogLevel.Error, _source, ex1.ToString(), new object[0]);
            }
        }
        /// <summary>
        /// write the mock records json and politople logs to files
        /// </summary>
        /// <param name="type"></param>
        /// <param name="msg"></param>
        public void WriteToLog(AutomationLogType type, string msg)
        {
            try
            {
                // Both flags are required, so record and tree logs are written only in research
                // mode.
                if (!IsAutomation || !IsResearch)
                    return;
                string time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                string filePath;
                // Records goes to the records file; every other type goes to the execution-tree
                // file.
                if (type == AutomationLogType.Records)
                {
                    filePath = "C:\\ProgramData\\ExampleVendor\\Endpoint Security\\ATP\\Records.txt";
                }
                else
                {
                    filePath = "C:\\ProgramData\\ExampleVendor\\Endpoint Security\\ATP\\ExecutionTree.txt";
                }
                using (StreamWriter sw = File.AppendText(filePath))
                {
                    sw.WriteLine(String.Format("Time:{0} Msg:{1}", time, msg));
                    sw.Flush();
                }
            }
            catch (Exception ex)
            {
                NGAV.Logging.Logger.Instance.Log(NGAV.Logging.LogLevel.Error, _source, ex.ToString(), new object[0]);
            }
        }
    }
}
