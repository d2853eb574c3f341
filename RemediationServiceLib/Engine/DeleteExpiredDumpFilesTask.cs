/*
 * Deletes .dmp files in the configured data directory once the timestamp in their path is older
 * than the configured dump cycle in days; Engine schedules it every 15 days.
 */
using EPNetUtils.Helper;
using System;
using EPNetUtils.Helper.Log;
using EPNetUtils.Helper.Tasks;
using System.IO;
using System.Text.RegularExpressions;
using RemediationCommon.Misc;
using RemediationCommon;
using RemediationCommon.Entities;
using System.Globalization;

namespace RemediationServiceLib.Engine
{
	public class DeleteExpiredDumpFilesTask : ScheduledTask
	{
		private Type _source = typeof(DeleteExpiredDumpFilesTask);

		public override void Run(object state)
		{
			Loghelper.Instance.Debug(_source, "DeleteDumpFilesTask is running...");
			// The stamp is read back below as dd-MM-yyyy-HH-mm-ss-fff. Only the top folder is
			// searched, and a path without a stamp gives an empty match that ParseExact rejects
			// with a FormatException, ending this run.
			const string patternForDateMatching = "\\d{2}-\\d{2}-\\d{4}-\\d{2}-\\d{2}-\\d{2}-\\d{3}";
			Regex rgx = new Regex(patternForDateMatching);
			var dumpFilesPath = Directory.GetFiles(SettingsPolicyProvider.Instance.SettingsPolicies.Settings.DataDirectory, "*.dmp", SearchOption.TopDirectoryOnly);
			foreach (var filePath in dumpFilesPath)
			{
				var currentFileName = rgx.Match(filePath).ToString();
				var currentFileCreationDate = DateTime.ParseExact(currentFileName, "dd-MM-yyyy-HH-mm-ss-fff", CultureInfo.InvariantCulture);
				// The comparison is strict: with DumpCycleTime 30, a file 30.5 days old is deleted
				// and one exactly 30 days old is kept.
				if ((DateTime.UtcNow - currentFileCreationDate).TotalDays > SettingsPolicyProvider.Instance.SettingsPolicies.Settings.DumpCycleTime)
				{
					File.Delete(filePath);
				}
			}
		}
	}
}
