using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ARActivityDetection;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Entities.Rank;
using BackupAndRestoration.Helpers;
using BackupAndRestoration.Policy;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using static BackupAndRestoration.Globals.Enumeratios;

namespace Security.Tests
{
    /// <summary>
    /// Feeds file changes to the detection managers as the backup component does; each test's
    /// processes have ids of their own, since the managers remember what they reported.
    /// </summary>
    [TestClass]
    public class ActivityDetectionTests
    {
        readonly List<DetectEventArgs> _detections = new List<DetectEventArgs>();
        static readonly DateTime Start = DateTime.UtcNow;

        void Collect(object sender, DetectEventArgs detection) { _detections.Add(detection); }

        [TestInitialize]
        public void Init()
        {
            ManageBackupActivities.Instance.DetectProcessEvent += Collect;
            ManageBackupSilentActivities.Instance.DetectProcessEvent += Collect;
        }

        [TestCleanup]
        public void Cleanup()
        {
            ManageBackupActivities.Instance.DetectProcessEvent -= Collect;
            ManageBackupSilentActivities.Instance.DetectProcessEvent -= Collect;
            ARPolicy.Instance.SetPolicy(ARPolicy.DefaultDetections(), ARPolicy.DefaultSilentDetections(), true);
        }

        static void Feed(string process, string file, double seconds = 0, long created = 1)
        {
            var change = new BackupEntity
            {
                ProcessID = process,
                ProcessCreationTimeStamp = created,
                ProccessPath = process + ".exe",
                BackupFileName = file == "MBR" ? "MBR" : Guid.NewGuid().ToString("N"),
                OriginalPath = file == "MBR" ? "" : Path.GetDirectoryName(file),
                OriginalFileName = Path.GetFileName(file),
                BackupTimeStamp = EpochConverter.ConvertDateTimeToLong(Start.AddSeconds(seconds))
            };
            ManageBackupActivities.Instance.Detection(null, change);
            ManageBackupSilentActivities.Instance.Detection(null, change);
        }

        static void FeedMany(string process, int count, Func<int, string> file, Func<int, double> seconds = null, long created = 1)
        {
            for (int i = 0; i < count; i++)
                Feed(process, file(i), seconds == null ? 0 : seconds(i), created);
        }

        string[] Reported(string process)
        {
            return _detections.Where(detection => detection.DetectProcessData.ProcessID == process).Select(detection => detection.TriggerType.ToString()).ToArray();
        }

        bool Reported(string process, TriggerType trigger)
        {
            return _detections.Any(detection => detection.DetectProcessData.ProcessID == process && detection.TriggerType == trigger);
        }

        static string Folder(string name)
        {
            var folder = Path.Combine(TestEnvironment.Root, "activity", name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        [TestMethod]
        public void ModifyingADecoyIsDetectedAndStopRemovesTheDecoys()
        {
            var documents = Folder("Documents");
            var policy = ARPolicy.DefaultDetections();
            policy.DummyPotFiles.PolicyExtensionsPerPath.Clear();
            policy.DummyPotFiles.PolicyExtensionsPerPath.Add(documents, new List<Extension> { Extension.docx, Extension.pdf });
            ARPolicy.Instance.SetPolicy(policy, null, true);
            var decoys = Directory.GetFiles(Path.GetDirectoryName(documents), "*.*", SearchOption.AllDirectories).Where(file => file.EndsWith(".docx") || file.EndsWith(".pdf")).ToList();
            Assert.AreEqual(2, decoys.Count, "one decoy a type, in a sibling of the folder");

            Feed("pot-1", Path.Combine(documents, "real.docx"));
            Assert.IsFalse(Reported("pot-1", TriggerType.DummyPotFilesModified));
            Feed("pot-1", decoys[0]);
            Assert.IsTrue(Reported("pot-1", TriggerType.DummyPotFilesModified));

            ManageBackupActivities.Instance.Stop();
            Assert.IsFalse(decoys.Any(File.Exists));
        }

        [TestMethod]
        public void AWriteToTheMasterBootRecordIsDetected()
        {
            Feed("mbr-1", Path.Combine(Folder("x"), "MBR.txt"));
            Feed("mbr-2", "MBR");

            CollectionAssert.AreEqual(new string[0], Reported("mbr-1"));
            Assert.IsTrue(Reported("mbr-2", TriggerType.MBR_Modified));
            Assert.IsFalse(Reported("mbr-2", TriggerType.BackupActivitiesDetection));

            var policy = ARPolicy.DefaultDetections();
            policy.MBR.RangeRanks.Add(new RangRank<int>(1, null, 10));
            ARPolicy.Instance.SetPolicy(policy, null, true);
            Feed("mbr-3", "MBR");
            Assert.IsTrue(Reported("mbr-3", TriggerType.BackupActivitiesDetection), "the rank its policy gives reaches the total");
        }

        [TestMethod]
        public void ManyDifferentFileTypesAreDetectedAtThePolicyMaximum()
        {
            var folder = Folder("types");
            FeedMany("types-1", 19, i => Path.Combine(folder, "f.t" + i));
            Assert.IsFalse(Reported("types-1", TriggerType.ModifiedDifferentFileTypes));

            Feed("types-1", Path.Combine(folder, "f.t19"));
            Assert.IsTrue(Reported("types-1", TriggerType.ModifiedDifferentFileTypes));
            Assert.IsTrue(Reported("types-1", TriggerType.BackupActivitiesDetection), "its rank 10 reaches the total");
        }

        [TestMethod]
        public void FilesPerMinuteCountInAWindowThatRestartsAfterAMinute()
        {
            var folder = Folder("minute");
            FeedMany("minute-1", 60, i => Path.Combine(folder, i + ".dat"), i => i);
            FeedMany("minute-1", 60, i => Path.Combine(folder, i + ".dat"), i => 61 + i * 0.5);
            Assert.IsFalse(Reported("minute-1", TriggerType.RapidModifiedFiles), "60 and 60 in two windows");

            FeedMany("minute-2", 100, i => Path.Combine(folder, i + ".dat"), i => i * 0.5);
            Assert.IsTrue(Reported("minute-2", TriggerType.RapidModifiedFiles));
        }

        [TestMethod]
        public void OnlyTheListedFileTypesCountAsSpecificTypes()
        {
            var folder = Folder("specific");
            FeedMany("specific-1", 10, i => Path.Combine(folder, "f.u" + i));
            foreach (var extension in new[] { "doc", "docx", "xls", "xlsx", "pdf" })
                Feed("specific-1", Path.Combine(folder, "f." + extension));
            Assert.IsFalse(Reported("specific-1", TriggerType.ModifiedSpecificFileType));

            Feed("specific-1", Path.Combine(folder, "f.jpg"));
            Assert.IsTrue(Reported("specific-1", TriggerType.ModifiedSpecificFileType));
        }

        [TestMethod]
        public void TotalModifiedFilesAreDetectedAtThePolicyMaximum()
        {
            var folder = Folder("total");
            FeedMany("total-1", 499, i => Path.Combine(folder, "same.dat"), i => i * 2);
            Assert.IsFalse(Reported("total-1", TriggerType.TotalModifiedFiles));

            Feed("total-1", Path.Combine(folder, "same.dat"), 1000);
            Assert.IsTrue(Reported("total-1", TriggerType.TotalModifiedFiles));
        }

        [TestMethod]
        public void ManyTrackedProcessesForgetTheOldestFirst()
        {
            var folder = Folder("many");
            FeedMany("recent", 499, i => Path.Combine(folder, "same.dat"), i => i * 2, created: 2);
            for (int i = 0; i < ManageBackupActivities.MaxProcessesStartClear; i++)
                Feed("earlier-" + i, Path.Combine(folder, "other.dat"), created: 0);

            Feed("recent", Path.Combine(folder, "same.dat"), 1000, created: 2);
            Assert.IsTrue(Reported("recent", TriggerType.TotalModifiedFiles));
        }

        [TestMethod]
        public void SilentDetectionScoresChangesBySpecificFolder()
        {
            var pictures = ShellFolders.Instance.GetAllPaths(ShellFoldersGroup.Pictures).Single();
            var silent = ARPolicy.DefaultSilentDetections();
            silent.ModifiedSpecificFolders.RangeRanks = new List<SpecificFolderRank>
            {
                new SpecificFolderRank { Group = ShellFoldersGroup.Pictures, Points = 10 },
                new SpecificFolderRank { Group = ShellFoldersGroup.Others, Points = 0 }
            };
            ARPolicy.Instance.SetPolicy(null, silent, true);

            Feed("folders-1", Path.Combine(Folder("elsewhere"), "a.dat"));
            Feed("folders-2", Path.Combine(pictures, "a.dat"));

            CollectionAssert.AreEqual(new string[0], Reported("folders-1"));
            var detection = _detections.Single(found => found.DetectProcessData.ProcessID == "folders-2" && found.TriggerType == TriggerType.BackupActivitiesDetection);
            StringAssert.StartsWith(detection.DetectionDesc, "(Silent detection) ");
            Assert.IsTrue(Reported("folders-2", TriggerType.ModifiedSpecificFolders));
        }

        [TestMethod]
        public void APolicyChangeReachesEachDetection()
        {
            var policy = ARPolicy.DefaultDetections();
            policy.ModifiedDifferentFileTypes.MaxValueFromPolicy = 2;
            policy.ModifiedFilesPerMinute.MaxValueFromPolicy = 2;
            policy.ModifiedSpecificFileType.MaxValueFromPolicy = 2;
            policy.TotalModifiedFiles.MaxValueFromPolicy = 2;
            policy.MBR.Mode = DetectionMode.SkipDetect;
            ARPolicy.Instance.SetPolicy(policy, null, true);

            var folder = Folder("changed");
            Feed("policy-1", Path.Combine(folder, "a.docx"));
            Feed("policy-1", Path.Combine(folder, "a.pdf"));
            Feed("policy-1", "MBR");

            CollectionAssert.AreEquivalent(
                new[] { TriggerType.ModifiedDifferentFileTypes, TriggerType.RapidModifiedFiles, TriggerType.ModifiedSpecificFileType, TriggerType.TotalModifiedFiles }.Select(trigger => trigger.ToString()).ToArray(),
                Reported("policy-1").Where(trigger => trigger != TriggerType.BackupActivitiesDetection.ToString()).Distinct().ToArray());
        }
    }
}
