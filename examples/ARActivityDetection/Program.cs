// Plays the part of the backup component that feeds the ransomware detections: it creates both
// detection managers, optionally puts decoys into a folder through a policy change, feeds the
// events of a file and prints each detection.
//
//   mono ARActivityDetectionExample.exe <events file> [decoy folder]
//
// Events file: one change a line, "<process id> <seconds since start> <file>"; "MBR" as the file
// is a write to the master boot record; the file may hold * wildcards (the first existing match
// is used, e.g. a decoy); "#" starts a comment.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ARActivityDetection;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Policy;
using BackupAndRestoration.Threading;
using static BackupAndRestoration.Globals.Enumeratios;

namespace ARActivityDetectionExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var realTime = ManageBackupActivities.Instance;
            var silent = ManageBackupSilentActivities.Instance;
            realTime.DetectProcessEvent += Print;
            silent.DetectProcessEvent += Print;

            if (args.Length > 1)
            {
                var detections = ARPolicy.DefaultDetections();
                detections.DummyPotFiles.PolicyExtensionsPerPath.Clear();
                detections.DummyPotFiles.PolicyExtensionsPerPath.Add(Path.GetFullPath(args[1]), new List<Extension> { Extension.docx, Extension.pdf });
                ARPolicy.Instance.SetPolicy(detections, null, true);
                Console.WriteLine("Decoys: " + string.Join(", ", Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(args[1])), "*.*", SearchOption.AllDirectories)
                    .Where(file => file.EndsWith(".docx") || file.EndsWith(".pdf"))));
            }

            var start = DateTime.UtcNow;
            foreach (var line in File.ReadAllLines(args[0]).Select(line => line.Trim()).Where(line => line.Length > 0 && !line.StartsWith("#")))
            {
                var fields = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                var file = Resolve(fields[2]);
                var change = new BackupEntity
                {
                    ProcessID = fields[0],
                    ProcessCreationTimeStamp = 1,
                    ProccessPath = "process-" + fields[0],
                    BackupReason = BackupReason.Modified,
                    BackupFileName = file == "MBR" ? "MBR" : Guid.NewGuid().ToString("N"),
                    OriginalPath = file == "MBR" ? "" : Path.GetDirectoryName(file),
                    OriginalFileName = file == "MBR" ? "MBR" : Path.GetFileName(file),
                    BackupTimeStamp = BackupAndRestoration.Helpers.EpochConverter.ConvertDateTimeToLong(start.AddSeconds(double.Parse(fields[1])))
                };
                realTime.Detection(null, change);
                silent.Detection(null, change);
            }

            SystemState.RaiseStopSystemEvent();
            return 0;
        }

        private static string Resolve(string file)
        {
            if (!file.Contains("*"))
                return file;
            var root = file.Substring(0, file.IndexOf('*'));
            root = root.Substring(0, root.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            var pattern = "^" + System.Text.RegularExpressions.Regex.Escape(file).Replace("\\*", "[^/\\\\]*") + "$";
            return Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                .FirstOrDefault(candidate => System.Text.RegularExpressions.Regex.IsMatch(candidate, pattern)) ?? file;
        }

        private static void Print(object sender, DetectEventArgs detection)
        {
            Console.WriteLine("DETECTED {0} ({1}) process {2}: {3}", detection.TriggerType, detection.DetectionMode, detection.DetectProcessData.ProcessID, detection.DetectionDesc);
        }
    }
}
