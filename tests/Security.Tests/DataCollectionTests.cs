using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using DataCollection.ComInterface;
using DataCollection.Engine;
using DataCollection.Helper;
using DataCollection.Settings;
using EPNetUtils.Helper;
using DataCollection.Data;
using CryptoHelper = DataCollection.Helper.CryptoHelper;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Security.Tests
{
    /// <summary>
    /// Drives data collection through its entry class as the native host does, with the policy
    /// files shipped beside the dll (the internal one given this test's key pair) and the upload
    /// stand-in on the port they name. Dumps and reports the CLI tests collect exist before the
    /// start, so that only the on-event test's files raise events.
    /// </summary>
    [TestClass]
    public class DataCollectionTests
    {
        static DataCollectionEntryPoint _entryPoint;
        static UploadServer.Server _server;
        static string _uploads, _dumps, _events, _privateKey, _internalPolicy;

        static string Bin(string name) { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name); }

        [ClassInitialize]
        public static void Init(TestContext context)
        {
            var root = Path.Combine(TestEnvironment.Root, "datacollection");
            Environment.SetEnvironmentVariable("SystemRoot", Path.Combine(root, "Windows"));
            _dumps = Environment.ExpandEnvironmentVariables(@"%SystemRoot%\Temp\Antex\Dumps");
            _events = Environment.ExpandEnvironmentVariables(@"%ProgramData%\WeldeVel\DBStore\Events");
            _uploads = Path.Combine(root, "uploads");
            Directory.CreateDirectory(_dumps);
            foreach (var dump in new[] { "named", "old", "new" })
                File.WriteAllText(Path.Combine(_dumps, dump + ".dmp"), dump + " dump");
            File.SetLastWriteTimeUtc(Path.Combine(_dumps, "old.dmp"), DateTime.UtcNow.AddHours(-1));
            File.SetLastWriteTimeUtc(Path.Combine(_dumps, "named.dmp"), DateTime.UtcNow.AddHours(-1));
            Report("report-1", "WeldeVel SandBlast Agent Threat Emulation");
            Report("report-2", "WeldeVel SandBlast Agent Anti-Bot");

            string publicKey = null;
            CryptoHelper.AsymmetricGenerateKey(ref publicKey, ref _privateKey);
            _internalPolicy = File.ReadAllText(Bin("DCInternalPolicy.xml"));
            File.WriteAllText(Bin("DCInternalPolicy.xml"), _internalPolicy.Replace(XDocument.Parse(_internalPolicy).Root.Elements().Single(e => e.Name.LocalName == "Key").Value, publicKey));
            _server = new UploadServer.Server(_uploads, 8091);
            _server.Start();
            _entryPoint = new DataCollectionEntryPoint();
            _entryPoint.Start();
        }

        [ClassCleanup]
        public static void Cleanup()
        {
            _entryPoint.Stop();
            _server.Dispose();
            File.WriteAllText(Bin("DCInternalPolicy.xml"), _internalPolicy);
        }

        /// <summary>
        /// A report folder: event.db, its overview with the trigger, and a remediation list naming
        /// a malicious and a trusted attack file.
        /// </summary>
        static void Report(string name, string trigger)
        {
            var folder = Path.Combine(_events, name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "event.db"), name + " events");
            File.WriteAllText(Path.Combine(folder, "attack.js"), "malicious script");
            File.WriteAllText(Path.Combine(folder, "..", name + "-tool.exe"), "trusted tool");
            File.WriteAllText(Path.Combine(folder, EFRReport.OverviewFile), "/*\nreport\n*/\n{\n\"trigger\": \"" + trigger + "\"\n}\n/*\n*/\n");
            File.WriteAllText(Path.Combine(folder, EFRReport.RemediationFile), "/*\nreport\n*/\n[\n" +
                "{\"file_path\": \"" + Path.Combine(folder, "attack.js") + "\", \"reputation\": \"Malicious\"},\n" +
                "{\"file_path\": \"" + Path.Combine(_events, name + "-tool.exe") + "\", \"reputation\": \"Trusted\"}\n/*\n\n*/\n");
        }

        /// <summary>
        /// Waits for the next zip uploaded under the path and opens it: the RSA-wrapped key
        /// unlocks CollectedData.zip, whose entries are returned with the request info.
        /// </summary>
        static Dictionary<string, string> NextUpload(string path, HashSet<string> seen, int seconds = 30)
        {
            var folder = Path.Combine(_uploads, path);
            string upload = null;
            for (int i = 0; i < seconds * 10 && upload == null; i++, Thread.Sleep(100))
                upload = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.zip").FirstOrDefault(file => !seen.Contains(file)) : null;
            if (upload == null)
                return null;
            seen.Add(upload);
            Thread.Sleep(200);
            var work = Path.Combine(TestEnvironment.Root, "opened-" + Guid.NewGuid().ToString("N"));
            ZipFile.ExtractToDirectory(upload, work);
            var aesKey = CryptoHelper.AsymmetricDecrypt(_privateKey, Convert.FromBase64String(File.ReadAllText(Path.Combine(work, "Key"))));
            CryptoHelper.SymmetricFileDecrypt(Path.Combine(work, "CollectedData.zip"), Path.Combine(work, "plain.zip"), aesKey);
            var content = new Dictionary<string, string> { { "RequestInfo.xml", File.ReadAllText(Path.Combine(work, "RequestInfo.xml")) } };
            using (var zip = ZipFile.OpenRead(Path.Combine(work, "plain.zip")))
                foreach (var entry in zip.Entries)
                    using (var reader = new StreamReader(entry.Open()))
                        content[entry.FullName.Replace('\\', '/')] = reader.ReadToEnd();
            return content;
        }

        static readonly HashSet<string> Seen = new HashSet<string>();

        [TestMethod]
        public void CliCommandUploadsTheNamedDumpEncryptedWithObfuscatedNames()
        {
            _entryPoint.PushCliCommand("sba:dump:named.dmp");

            var upload = NextUpload("sba", Seen);
            Assert.IsNotNull(upload);
            Assert.AreEqual("named dump", upload["AntexDumpFiles/Dumps/named.dmp"]);
            Assert.IsTrue(upload.ContainsKey("Metadata.xml"));
            var request = XDocument.Parse(upload["RequestInfo.xml"]).Root;
            Assert.AreEqual("SBA", request.Element("DestServers").Element("DestServer").Value);
            Assert.AreEqual(StringHelper.StringToMD5(Environment.MachineName, true), request.Element("MN").Value, "the policy obfuscates the machine name");
        }

        [TestMethod]
        public void CliCommandCollectsAllDumpsOrTheNewest()
        {
            _entryPoint.PushCliCommand("sba:dump:all");
            var all = NextUpload("sba", Seen);
            _entryPoint.PushCliCommand("sba:dump");
            var newest = NextUpload("sba", Seen);

            CollectionAssert.IsSubsetOf(new[] { "AntexDumpFiles/Dumps/named.dmp", "AntexDumpFiles/Dumps/old.dmp", "AntexDumpFiles/Dumps/new.dmp" }, all.Keys.ToArray());
            Assert.AreEqual("new dump", newest["AntexDumpFiles/Dumps/new.dmp"]);
            Assert.IsFalse(newest.ContainsKey("AntexDumpFiles/Dumps/old.dmp"));
        }

        [TestMethod]
        public void ReportIsCollectedWithItsRequestedAttackFilesUnlessItsTriggerIsExcluded()
        {
            var policy = File.ReadAllText(Bin("DCPolicy.xml"));
            const string cliReport = "<ForensicsReport AllReports=\"false\">";
            policy = policy.Insert(policy.IndexOf(cliReport, policy.IndexOf("<Task type=\"Cli\" info=\"EFRreportGeneration\"")) + cliReport.Length, "<ExcludedTriggers><Trigger>AB</Trigger></ExcludedTriggers>");
            _entryPoint.PushPolicy(policy);
            try
            {
                _entryPoint.PushCliCommand("sba:report:report-2");
                _entryPoint.PushCliCommand("sba:report:report-1");
                var upload = NextUpload("sba", Seen);

                Assert.AreEqual("report-1 events", upload["EFRReport/report-1/event.db"]);
                Assert.AreEqual("malicious script", upload["EFRReport/report-1/attack.js"]);
                Assert.IsFalse(upload.Keys.Any(key => key.Contains("tool.exe")), "a trusted file is not asked for");
                Assert.IsNull(NextUpload("sba", Seen, 3), "report-2's trigger is excluded: nothing to upload");
            }
            finally
            {
                _entryPoint.ReloadConfig("DCPolicy.xml");
            }
        }

        [TestMethod]
        public void PushedPolicyReplacesTheOneInForceOnlyWhenItDiffersAndParses()
        {
            var inForce = Policy.Instance.Info;
            _entryPoint.PushPolicy(XMLHelper.XMLSerialize(inForce, false, true));
            Assert.AreSame(inForce, Policy.Instance.Info, "the same policy");
            _entryPoint.PushPolicy("<DcPolicy");
            Assert.AreSame(inForce, Policy.Instance.Info, "a policy that does not parse");

            _entryPoint.PushPolicy(File.ReadAllText(Bin("DCPolicy.xml")).Replace("<MaxZipSize>100<", "<MaxZipSize>50<"));
            Assert.AreEqual(50, Policy.Instance.Info.MaxZipSize);

            _entryPoint.ReloadConfig("DCPolicy.xml");
            Assert.AreEqual(100, Policy.Instance.Info.MaxZipSize, "reloaded from the file");
        }

        [TestMethod]
        public void ReloadedInternalPolicyMovesTheUploads()
        {
            File.WriteAllText(Bin("DCInternalPolicy.xml"), File.ReadAllText(Bin("DCInternalPolicy.xml")).Replace("8091/sba<", "8091/moved<"));
            try
            {
                _entryPoint.ReloadConfig("DCInternalPolicy.xml");
                _entryPoint.PushCliCommand("sba:dump:named.dmp");
                Assert.IsNotNull(NextUpload("moved", Seen));
            }
            finally
            {
                File.WriteAllText(Bin("DCInternalPolicy.xml"), File.ReadAllText(Bin("DCInternalPolicy.xml")).Replace("8091/moved<", "8091/sba<"));
                _entryPoint.ReloadConfig("DCInternalPolicy.xml");
            }
        }

        [TestMethod]
        public void NewDumpIsCollectedUnlessTheStorageIsFull()
        {
            var store = Environment.ExpandEnvironmentVariables(@"%ProgramData%\WeldeVel\Endpoint Security\TPCommon\DataCollection");
            Directory.CreateDirectory(store);
            var leftover = Path.Combine(store, "leftover.zip");
            File.WriteAllBytes(leftover, new byte[2 * 1024 * 1024]);
            _entryPoint.PushPolicy(File.ReadAllText(Bin("DCPolicy.xml")).Replace("<MaxStorageSize>1024<", "<MaxStorageSize>1<"));
            try
            {
                File.WriteAllText(Path.Combine(_dumps, "full.dmp"), "refused dump");
                Thread.Sleep(TimeSpan.FromSeconds(12));
                File.Delete(leftover);
                File.WriteAllText(Path.Combine(_dumps, "room.dmp"), "collected dump");

                var upload = NextUpload("za", Seen);
                Assert.AreEqual("collected dump", upload["AntexDumpFiles/Dumps/room.dmp"]);
                Assert.IsNull(NextUpload("za", Seen, 1), "the dump that came while the storage was full");
            }
            finally
            {
                _entryPoint.ReloadConfig("DCPolicy.xml");
            }
        }
    }
}
