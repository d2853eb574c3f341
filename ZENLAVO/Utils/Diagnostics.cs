/*
 * Gathers support diagnostics in two independent static calls. One runs wevtutil twice to export
 * events from a single provider into text files in the logs directory. The other checks a fixed
 * list of Windows services and processes, returning one status string per telemetry key and
 * raising an out flag when any item is not healthy. Every step catches and logs its own failures.
 */
using CmnTelem;
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using ZACSCommon;
using System.Diagnostics;

namespace ZENLAVO.Utils
{
	class Diagnostics
	{
		/// <summary>
		/// Service names are opened with ServiceController; a name that cannot be queried is caught
		/// and reported as "Down".
		/// </summary>
		private static List<string> ServicesOfInterest = new List<string>{
			"cposfw", "cpepmon", "epregflt", "cpbak"};

		/// <summary>
		/// Process names have no extension, as Process.GetProcessesByName expects.
		/// </summary>
		private static List<string> PEsOfInterest = new List<string>{"EFRService", "RemediationService", "SBACipollaSrvHost", "ZENLAVOUpdateService"};


		public static void DumpEventManagerLogs()
		{
			try
			{
				Logger.Info("Trying to dump wevutil app logs");
                string outputAppWevt = string.Empty;
                string errorAppWevt = string.Empty;
                // Only standard output is written to the file, so an empty query result produces
                // an empty log file.
                ZACSCommon.ProcessExecutor.ExecuteProcess(@"wevtutil", GenerateWevtutilCmd_App(), ZACSCommon.EnvironmentSettings.Common.ApplicationExcecutionPath, ZACSCommon.EnvironmentSettings.Common.PE_ProcessingTimeout, out outputAppWevt, out errorAppWevt);
                DumpStringToFile(GetWevtutilFilePath_App(), outputAppWevt);

				Logger.Info("Trying to dump wevutil sys logs");
                string outputSysWevt = string.Empty;
                string errorSysWevt = string.Empty;
                // The System log query runs only after the Application dump returns; an exception
                // in the first step skips this one.
                ZACSCommon.ProcessExecutor.ExecuteProcess(@"wevtutil", GenerateWevtutilCmd_Sys(), ZACSCommon.EnvironmentSettings.Common.ApplicationExcecutionPath, ZACSCommon.EnvironmentSettings.Common.PE_ProcessingTimeout, out outputSysWevt, out errorSysWevt);
                DumpStringToFile(GetWevtutilFilePath_Sys(), outputSysWevt);
			}
			catch (Exception ex)
			{
				Logger.Error("[DumpEventManagerLogs] Error trying to dump event logs: {0}", ex.Message);
			}
		}


        // note: we're calling this in the worker thread since it's a potentially long call & would slow down the UI
        // cisco janky xml schema requires loose coupling here, so we had to use these string literals since we couldn't override ToString()
		public static Dictionary<Key, string> GetSBAStatuses(out bool shouldZup)
		{
			// shouldZup starts false and is set true by any stopped, missing or failing item.
			shouldZup = false;
			Dictionary<Key, string> retVal = new Dictionary<Key,string>();

            // Each service adds one entry: "Up" only when Running, otherwise "Down" (stopped,
            // paused, pending or not queryable).
            foreach (var svcName in ServicesOfInterest)
            {
                try
                {
                    var sc = new System.ServiceProcess.ServiceController(svcName);
					if (sc.Status == ServiceControllerStatus.Running)
					{
						retVal.Add(CmnTelem.Utils.ParseKeyName(svcName), "Up");

					}
					else
					{
						shouldZup = true;
						retVal.Add(CmnTelem.Utils.ParseKeyName(svcName), "Down");
					}
                }
                catch (Exception e)
                {
					shouldZup = true;
                    Logger.ErrorOnce(string.Format("[GetSBAStatuses] Caught exception in services: {0}", svcName), e);
                    retVal.Add(CmnTelem.Utils.ParseKeyName(svcName), "Down");
                }
            }
			//PEsOfInterest
			foreach (var proName in PEsOfInterest)
			{
				try
				{
					// Only the first matching process and its first thread are examined; no
					// running instance counts as "Down".
					Process[] theproc = Process.GetProcessesByName(proName);
					if (theproc.Length == 0)
					{
						shouldZup = true;
						retVal.Add(CmnTelem.Utils.ParseKeyName(proName), "Down");
						continue;
					}

					var thread = theproc[0].Threads[0];
					// A waiting first thread gives e.g. "Wait: UserRequest" without raising
					// shouldZup; any other thread state reports "Up".
					if (thread.ThreadState == ThreadState.Wait)
					{
						retVal.Add(CmnTelem.Utils.ParseKeyName(proName), "Wait: " + thread.WaitReason.ToString());
					}
					else
					{
						retVal.Add(CmnTelem.Utils.ParseKeyName(proName), "Up");
					}

				}
				catch (Exception ex)
				{
					shouldZup = true;
					Logger.ErrorOnce(string.Format("[GetSBAStatuses] Caught exception in process: {0}", proName), ex);
					// The exception text goes into the value, as "Error: " followed by the
					// message.
					retVal.Add(CmnTelem.Utils.ParseKeyName(proName), "Error: " + ex.Message.ToString());
				}
			}
			return retVal;
		}

		private static string GenerateWevtutilCmd_App()
		{
			// Queries every event from provider CpSbaCipolla as text, newest first (/rd:True).
			return @"qe Application /q:""*[System[Provider[@Name='CpSbaCipolla']]]"" /f:text /rd:True";
		}

		private static string GenerateWevtutilCmd_Sys()
		{
			return @"qe System /q:""*[System[Provider[@Name='CpSbaCipolla']]]"" /f:text /rd:True";
		}

		private static string GetWevtutilFilePath_App()
		{
			// Fixed file names in the logs directory, so each dump replaces the previous one.
			return string.Format(@"{0}\{1}", ZENLAVO.Utils.EnvironmentSettings.ZENLAVO.LogsDirectory, "CbSbaCipolla_App.log");
		}

		private static string GetWevtutilFilePath_Sys()
		{
			return string.Format(@"{0}\{1}", ZENLAVO.Utils.EnvironmentSettings.ZENLAVO.LogsDirectory, "CbSbaCipolla_Sys.log");
		}		

		private static void DumpStringToFile(string filePath, string content)
		{
			try {
				// WriteAllText replaces any existing file; failures are logged and not thrown.
				System.IO.File.WriteAllText(filePath, content);
			} catch (Exception ex) {
				Logger.Error("[DumpStringToFile] Unable to dump wevtutil information: {0}", ex.Message);
			}
		}

	}
}
