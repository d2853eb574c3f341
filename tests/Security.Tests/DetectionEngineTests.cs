using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NGAV.Connectors.ComIntefaces;
using NGAV.Const;
using NGAV.Core.Configuration;
using NGAV.Core.ExternalDetection;
using NGAV.Core.Signatures;
using Newtonsoft.Json.Linq;

namespace Security.Tests
{
    /// <summary>
    /// Hosts the detection engine as the native agent does (EntryPoint with a callback, events
    /// through FeedProvider) on the signature set, policy and camouflage list shipped beside it.
    /// Each test has process ids of its own.
    /// </summary>
    [TestClass]
    public class DetectionEngineTests
    {
        class Callback : IEFRCallback
        {
            public readonly BlockingCollection<string[]> Incidents = new BlockingCollection<string[]>();

            public void TriggerIncident(string pidCreationTime, string mode, string componentType, string path, string incidentId, string protectionName, string description)
            {
                Incidents.Add(new[] { pidCreationTime, mode, componentType, path, incidentId, protectionName });
            }
        }

        static EntryPoint _entryPoint;
        static readonly Callback Incidents = new Callback();
        static readonly FeedProvider Feed = new FeedProvider();
        static string _policy;
        static readonly string Yara = Path.Combine(Constants.CurrenDirectory, Constants.YaraDirecotry);

        [ClassInitialize]
        public static void Init(TestContext context)
        {
            Environment.SetEnvironmentVariable("REMEDIATION_TCP_PORT", TestPorts.Free().ToString());
            _policy = File.ReadAllText(Path.Combine(Constants.CurrenDirectory, Constants.NgavPolicy));
            // A rule of the tests' own beside the shipped one: a word in it holds "and", and a
            // pattern has an upper-case class.
            File.WriteAllText(Path.Combine(Yara, "y_command.yar"), "rule powershell_command\n{\n    condition:\n        process_ps_path(/powershell\\.exe/) and process_ps_args(/-Command \\S+/)\n}\n");
            File.WriteAllText(Path.Combine(Yara, "y_command_info.json"), File.ReadAllText(Path.Combine(Yara, "y_encoded_info.json")).Replace("y_encoded", "y_command").Replace("encoded_powershell", "powershell_command"));
            _entryPoint = new EntryPoint();
            _entryPoint.Init(Incidents);
            _entryPoint.Start();
        }

        [ClassCleanup]
        public static void Cleanup()
        {
            _entryPoint.Stop();
            File.WriteAllText(Path.Combine(Constants.CurrenDirectory, Constants.NgavPolicy), _policy);
            File.Delete(Path.Combine(Yara, "y_command.yar"));
            File.Delete(Path.Combine(Yara, "y_command_info.json"));
        }

        static void Process(int pid, int parent, string path, string args = "")
        {
            Feed.EfrPsRecord(pid, pid, pid, path, args, pid.ToString("x32"), "", parent, parent, 17);
        }

        /// <summary>
        /// The incidents reported for the process within the time, by rule name.
        /// </summary>
        static string[] Reported(int pid, int seconds = 5)
        {
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            return Incidents.Incidents.Where(incident => incident[0] == pid + "_" + pid).Select(incident => incident[5]).ToArray();
        }

        [TestMethod]
        public void ChildShellOfAnOfficeProcessIsReportedToTheHostAndIntoItsIncidentFolder()
        {
            Process(1100, 4, @"C:\Program Files\Office\WINWORD.EXE");
            Process(1101, 1100, @"C:\Windows\System32\cmd.exe", "/c start");

            CollectionAssert.AreEqual(new[] { "office_spawns_shell" }, Reported(1101));
            var incident = Incidents.Incidents.Single(found => found[0] == "1101_1101");
            Assert.AreEqual("prevent", incident[1], "high confidence: the policy quarantines");
            var json = JObject.Parse(File.ReadAllText(Path.Combine(Constants.ForensicsEventDirecotry, incident[4], "json", Constants.SignatureInfojson)));
            Assert.AreEqual("r_office_shell", (string)json["uid"]);
            Assert.IsTrue(json["detectionTree"].Any(line => ((string)line).Contains("winword.exe")), "the tree from the office process down");
            CollectionAssert.AreEqual(new string[0], Reported(1100, 0), "the office process alone matches no rule");
        }

        [TestMethod]
        public void YaraStyleRuleMatchesBothOfItsIndicatorsOnOneProcess()
        {
            Process(1200, 4, @"C:\Windows\System32\WindowsPowerShell\v1.0\powershell.exe", "-File script.ps1");
            Process(1201, 4, @"C:\Windows\System32\WindowsPowerShell\v1.0\powershell.exe", "-enc SQBFAFgA");

            CollectionAssert.AreEqual(new string[0], Reported(1200));
            CollectionAssert.AreEqual(new[] { "encoded_powershell" }, Reported(1201, 0));

            Process(1202, 4, @"C:\Windows\System32\WindowsPowerShell\v1.0\powershell.exe", "-Command Get-Item");
            CollectionAssert.AreEqual(new[] { "powershell_command" }, Reported(1202));
        }

        [TestMethod]
        public void RansomNotesAreReportedOnTheThirdWrite()
        {
            Process(1300, 4, @"C:\Users\me\AppData\Local\Temp\locker.exe");
            Feed.EfrFileRecord(1300, 1300, 1300, 16, @"C:\Users\me\Documents\README_DECRYPT.txt", "");
            Feed.EfrFileRecord(1300, 1300, 1300, 4, @"C:\Users\me\Music\README_DECRYPT.txt", "");
            Feed.EfrFileRecord(1300, 1300, 1300, 16, @"C:\Users\me\Pictures\README_DECRYPT.txt", "");
            CollectionAssert.AreEqual(new string[0], Reported(1300), "two writes; a read does not count");

            Feed.EfrFileRecord(1300, 1300, 1300, 16, @"C:\Users\me\Desktop\README_DECRYPT.html", "");
            CollectionAssert.AreEqual(new[] { "ransom_notes" }, Reported(1300));
        }

        [TestMethod]
        public void ARecordThatFailsDoesNotStopTheRecordsAfterIt()
        {
            var processed = new BlockingCollection<string>();
            var queue = new NGAV.FeedManager.RecordsBlockingQueue<string>(record =>
            {
                if (record == "failing")
                    throw new InvalidOperationException(record);
                processed.Add(record);
            });
            queue.Start();
            queue.Enqueue("failing");
            queue.Enqueue("next");

            string taken;
            Assert.IsTrue(processed.TryTake(out taken, 5000));
            Assert.AreEqual("next", taken);
            queue.Dispose();
        }

        [TestMethod]
        public void BackupComponentTriggerIsMatchedOnItsProcess()
        {
            Process(1400, 4, @"C:\Users\me\AppData\Local\Temp\crypt.exe");
            Thread.Sleep(1000);
            ExtenralDetectionBackup.AddIndicator(1400, 1400, 1400, (int)Triggers.MBRDetection);
            CollectionAssert.AreEqual(new string[0], Reported(1400, 1), "no rule on an MBR write");

            ExtenralDetectionBackup.AddIndicator(1400, 1400, 1400, (int)Triggers.DummyPotFilesModified);
            CollectionAssert.AreEqual(new[] { "backup_ransomware_activity" }, Reported(1400, 1));
        }

        [TestMethod]
        public void ChangedPolicyFileIsAppliedWithItsExclusions()
        {
            var policy = Path.Combine(Constants.CurrenDirectory, Constants.NgavPolicy);
            File.WriteAllText(policy, _policy.Replace("<rulesExclusions />", "<rulesExclusions><rulesExclusion>Shadow_Copy_Deletion</rulesExclusion></rulesExclusions>")
                .Replace("<processExclusion path=\"^system$\" />", "<processExclusion path=\"^system$\" /><processExclusion path=\"\\\\backup\\\\\" />"));
            try
            {
                for (int i = 0; i < 100 && !Policy.Instance.ExcludedRules.Contains("shadow_copy_deletion"); i++)
                    Thread.Sleep(100);
                Process(1500, 4, @"C:\Windows\System32\vssadmin.exe", "delete shadows /all");
                Process(1501, 4, @"C:\Tools\Backup\WINWORD.EXE");
                Process(1502, 1501, @"C:\Windows\System32\cmd.exe");
                Process(1503, 4, @"C:\Windows\System32\WindowsPowerShell\v1.0\powershell.exe", "-enc SQBFAFgA");

                CollectionAssert.AreEqual(new string[0], Reported(1500), "an excluded rule");
                CollectionAssert.AreEqual(new string[0], Reported(1502, 0), "the rule's root process is excluded");
                CollectionAssert.AreEqual(new[] { "encoded_powershell" }, Reported(1503, 0), "other rules still match");
            }
            finally
            {
                // Waits for the reload of the restored file, so that no reload is under way at Stop.
                File.WriteAllText(policy, _policy);
                for (int i = 0; i < 100 && Policy.Instance.ExcludedRules.Contains("shadow_copy_deletion"); i++)
                    Thread.Sleep(100);
                Thread.Sleep(500);
            }
        }
    }
}
