/*
 * Builds the argument strings for a log-collection tool. One variant packs log folders, a setup
 * log and a registry path; the other packs the most recently accessed event folder. Both build the
 * zip name from the partner id, version, user email and client id. That name is returned through
 * an out parameter, and the argument string is null when a required piece is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZENLAVO.Utils
{
	public class ZupCL
	{
		private static readonly string RegPath32 = "HKEY_LOCAL_MACHINE\\SOFTWARE\\ExampleVendor";
		private static readonly string RegPath64 = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\ExampleVendor";

		public static string GenerateZupCLArgs_Logs(string reason, out string ArchiveName)
		{
			string path = "%ProgramData%\\ExampleVendor\\Logs;%ProgramData%\\ExampleVendor\\ZENLAVO";
			// GetTempPath ends with a separator, so plain concatenation gives e.g.
			// "C:\Temp\ZenlavoLogs".
			string path2 = Path.GetTempPath() + "ZenlavoLogs";
			if (Directory.Exists(path2))
			{
				Logger.Debug("Adding the installer backup log path");
				path = path + ";%tmp%\\ZenlavoLogs";
			}
			ArchiveName = null;
			string archiveFullFile = GetArchiveFullFile(reason);
			if (string.IsNullOrEmpty(archiveFullFile))
			{
				Logger.Error("Empty ArchiveFullFile");
				return null;
			}
			// ArchiveName is set before the OEM and CLIENT_ID checks, so if either check fails the
			// caller gets a null argument string but a non-null ArchiveName.
			ArchiveName = Path.GetFileName(archiveFullFile);
			if (string.IsNullOrEmpty(OEM))
			{
				Logger.Error("Empty OEM");
				return null;
			}
			if (string.IsNullOrEmpty(CLIENT_ID))
			{
				Logger.Error("Empty CLIENT_ID");
				return null;
			}
			// Passing null selects the single default vendor key, using the Wow6432Node path on a
			// 64-bit OS.
			string text = ProcessRegistryPaths(null);
			return $"Paths={path} Files=%WinDir%\\INF\\setupapi.dev.log MaxSize=100MB RegPaths={text} ArchiveFullFile={archiveFullFile} Types=*.log;*.txt;*.zip;*.1;*.2";
		}

		public static string GenerateZupCLArgs_Events(out string ArchiveName)
		{
			ArchiveName = null;
			// The folder scan runs before any check, so it happens even when a later check fails;
			// null here means no event folder qualified.
			string lastEventPath = GetLastEventPath();
			string archiveFullFile = GetArchiveFullFile("Event");
			if (string.IsNullOrEmpty(archiveFullFile))
			{
				Logger.Error("Empty ArchiveFullFile");
				return null;
			}
			ArchiveName = Path.GetFileName(archiveFullFile);
			if (string.IsNullOrEmpty(OEM))
			{
				Logger.Error("Empty OEM");
				return null;
			}
			if (string.IsNullOrEmpty(CLIENT_ID))
			{
				Logger.Error("Empty CLIENT_ID");
				return null;
			}
			if (string.IsNullOrEmpty(lastEventPath))
			{
				Logger.Error("Empty SourcePath");
				return null;
			}
			return string.Format("Paths={0} Types=*.* MaxSize=100MB ArchiveFullFile={1}", lastEventPath, archiveFullFile);
		}

		private static string GetArchiveFullFile(string reason)
		{
			// For reason "Event" this yields zupEvent_<OEM>_<version>_<email>_<client>.zip under
			// the temp upload folder; the name base is rebuilt on each call, which also queries
			// the user email again.
			string text = $"%tmp%\\ExampleVendor\\ZA_LogUpload\\Archive\\zup{reason}_{UPLOAD_FILE_NAME_BASE}.zip";
			Logger.Info($"ArchiveFullFile={text}");
			return text;
		}

		private static string ProcessRegistryPaths(string[] RegPaths)
		{
			string text = "";
			if (RegPaths == null || RegPaths.Length == 0)
			{
				text = RegPath32;
				if (Environment.Is64BitOperatingSystem)
				{
					text = RegPath64;
				}
			}
			else
			{
				foreach (string text2 in RegPaths)
				{
					text = text + text2 + ";";
				}
				// Drops the trailing separator: ["A","B"] becomes "A;B;" and then "A;B".
				text = text.Remove(text.Length - 1);
			}
			return text;
		}

		private static string GetLastEventPath()
		{
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			string text = folderPath + "\\ExampleVendor\\DBStore\\Events";
			string text2 = text + "\\graph";
			Dictionary<string, DateTime> dictionary = new Dictionary<string, DateTime>();
			string[] directories = Directory.GetDirectories(text);
			foreach (string text3 in directories)
			{
				Logger.Debug("Testing: {0}", text3);
				// The graph subfolder is excluded by a case-insensitive full-path match.
				if (!text3.ToLower().Equals(text2.ToLower()))
				{
					dictionary.Add(text3, Directory.GetLastAccessTimeUtc(text3));
				}
			}
			if (dictionary.Count == 0)
			{
				Logger.Info("No events to upload");
				return null;
			}
			Dictionary<string, DateTime>.Enumerator enumerator = dictionary.GetEnumerator();
			enumerator.MoveNext();
			KeyValuePair<string, DateTime> keyValuePair = enumerator.Current;
			// Picks the folder with the latest last-access time; the strict comparison keeps the
			// earlier-enumerated folder on ties.
			foreach (KeyValuePair<string, DateTime> item in dictionary)
			{
				if (item.Value > keyValuePair.Value)
				{
					keyValuePair = item;
				}
			}
			return keyValuePair.Key;
		}

		private static string UPLOAD_FILE_NAME_BASE => $"{OEM}_{VERSION}_{USER_EMAIL}_{CLIENT_ID}";

		private static string OEM => App.PartnerId.ToUpper();

		private static string CLIENT_ID => App.SI;

		private static string VERSION => App.VersionStr;

		private static string USER_EMAIL
		{
			get
			{
				CumulusAPI.GetUserInformation(out string strEmail);
				// A missing or blank email is replaced with NOUSER, so the file name keeps all
				// four segments.
				if (string.IsNullOrWhiteSpace(strEmail))
				{
					return "NOUSER";
				}
				return strEmail;
			}
		}
	}
}
