using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Security.Tests
{
    /// <summary>
    /// Runs EPNetUpdater.exe as its Main does, with its own ProgramData and registry, against the
    /// update-server stand-in on the port its .config names.
    /// </summary>
    [TestClass]
    public class UpdaterTests
    {
        string _root, _target;
        UpdateServer.Server _server;

        [TestInitialize]
        public void Init()
        {
            _root = Path.Combine(TestEnvironment.Root, "updater-" + Guid.NewGuid().ToString("N"));
            _target = Path.Combine(_root, "target");
            Directory.CreateDirectory(_target);
            File.WriteAllText(Path.Combine(_target, "app.txt"), "old");
            _server = new UpdateServer.Server(Path.Combine(_root, "server"), 8089);
            _server.Start();
        }

        [TestCleanup]
        public void Cleanup()
        {
            _server.Dispose();
        }

        /// <summary>
        /// Serves UpdateDefinition_&lt;version&gt;.cab for product version r80 with one archive
        /// holding app.txt and extra.txt; the tasks' SrcPath are relative to it.
        /// </summary>
        void Publish(string version, string tasks, string archiveSha1 = null)
        {
            var served = Path.Combine(_root, "server", "SBA", "r80");
            var package = Path.Combine(_root, "package" + version);
            Directory.CreateDirectory(served);
            Directory.CreateDirectory(package);
            File.WriteAllText(Path.Combine(package, "app.txt"), "new " + version);
            File.WriteAllText(Path.Combine(package, "extra.txt"), "added");
            var zip = Path.Combine(served, "content" + version + ".zip");
            ZipFile.CreateFromDirectory(package, zip);
            var definition = Path.Combine(_root, "UpdateDefinition.xml");
            File.WriteAllText(definition, string.Format("<Update Version=\"{0}\"><Archives><Archive Name=\"content\" SHA1=\"{1}\">{2}</Archive></Archives>" +
                "<Registries><RegistryTask TaskAction=\"Add\" Key=\"Test\\Updated\" Value=\"Setting\" Data=\"{0}\" /></Registries></Update>",
                version, archiveSha1 ?? EPNetUtils.Helper.HashHelper.ComputeSHA1(zip), tasks.Replace("TARGET", _target)));
            using (var gcab = Process.Start(new ProcessStartInfo("gcab", string.Format("-c \"{0}\" UpdateDefinition.xml", Path.Combine(served, "UpdateDefinition_" + version + ".cab"))) { WorkingDirectory = _root, UseShellExecute = false }))
                gcab.WaitForExit();
        }

        const string UpdateAndAdd = "<FileTask TaskAction=\"Update\" SrcPath=\"app.txt\" DestPath=\"TARGET/app.txt\" /><FileTask TaskAction=\"Add\" SrcPath=\"extra.txt\" DestPath=\"TARGET/extra.txt\" />";

        int Run(string arguments, out string output)
        {
            var start = new ProcessStartInfo("mono", "EPNetUpdater.exe " + arguments)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["ProgramData"] = Path.Combine(_root, "ProgramData");
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_root, "registry");
            using (var process = Process.Start(start))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        int Run(string arguments)
        {
            string output;
            return Run(arguments, out output);
        }

        /// <summary>
        /// A value the child wrote, read from the Mono registry folder of the key ending in keyPath.
        /// </summary>
        string RegistryValue(string keyPath, string name)
        {
            var suffix = "/" + keyPath.ToLowerInvariant().Replace('\\', '/');
            var values = Directory.GetFiles(Path.Combine(_root, "registry"), "values.xml", SearchOption.AllDirectories)
                .FirstOrDefault(file => Path.GetDirectoryName(file).EndsWith(suffix));
            return values == null ? null : XDocument.Load(values).Root.Elements("value").Where(value => (string)value.Attribute("name") == name).Select(value => value.Value).FirstOrDefault();
        }

        string Target(string name)
        {
            var path = Path.Combine(_target, name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        [TestMethod]
        public void UpdateRunAppliesTheDefinitionAndRecordsIt()
        {
            Publish("1", UpdateAndAdd);

            Assert.AreEqual(0, Run("-k \"CK-1\" -v r80"));

            Assert.AreEqual("new 1", Target("app.txt"));
            Assert.AreEqual("added", Target("extra.txt"));
            Assert.AreEqual("1", RegistryValue(@"Test\Updated", "Setting"));
            Assert.AreEqual("Succeeded", RegistryValue(@"TPCommon\Updater", "Status"));
            Assert.AreEqual("1", RegistryValue(@"TPCommon\Updater", "UpdateVersion"));
            Assert.AreEqual("r80", RegistryValue(@"TPCommon\Updater", "ProductVersion"));
        }

        [TestMethod]
        public void OnlyANewerDefinitionIsApplied()
        {
            Publish("1", UpdateAndAdd);
            Assert.AreEqual(0, Run("-k CK -v r80"));
            File.WriteAllText(Path.Combine(_target, "app.txt"), "changed since");

            Assert.AreEqual(0, Run("-k CK -v r80"));
            Assert.AreEqual("changed since", Target("app.txt"), "the same version is up to date");

            Publish("2", UpdateAndAdd);
            Assert.AreEqual(0, Run("-k CK -v r80"));
            Assert.AreEqual("new 2", Target("app.txt"));
            Assert.AreEqual("2", RegistryValue(@"TPCommon\Updater", "UpdateVersion"));

            Publish("9", UpdateAndAdd);
            Publish("10", UpdateAndAdd);
            Assert.AreEqual(0, Run("-k CK -v r80"));
            Assert.AreEqual("new 10", Target("app.txt"), "10 is newer than 9");
            File.WriteAllText(Path.Combine(_target, "app.txt"), "changed since");
            Assert.AreEqual(0, Run("-k CK -v r80"));
            Assert.AreEqual("changed since", Target("app.txt"), "10 is up to date");
        }

        [TestMethod]
        public void ResetRollsBackEveryUpdate()
        {
            Publish("1", UpdateAndAdd);
            Assert.AreEqual(0, Run("-k CK -v r80"));
            Publish("2", UpdateAndAdd);
            Assert.AreEqual(0, Run("-k CK -v r80"));

            Assert.AreEqual(0, Run("-r"));

            Assert.AreEqual("old", Target("app.txt"));
            Assert.IsNull(Target("extra.txt"));
            Assert.IsNull(RegistryValue(@"Test\Updated", "Setting"));
            Assert.AreEqual("0", RegistryValue(@"TPCommon\Updater", "UpdateVersion"));
        }

        [TestMethod]
        public void WithoutKeyOrWithBadOptionsNothingRunsAndUsageIsShown()
        {
            Publish("1", UpdateAndAdd);
            foreach (var arguments in new[] { "-v r80", "--?", "-x" })
            {
                string output;
                Assert.AreEqual(1, Run(arguments, out output), arguments);
                StringAssert.Contains(output, "Usage:", arguments);
            }
            Assert.AreEqual("old", Target("app.txt"));
            Assert.IsNull(RegistryValue(@"TPCommon\Updater", "Status"));
        }

        [TestMethod]
        public void ArchiveNotMatchingTheServersSha1IsRefused()
        {
            Publish("1", UpdateAndAdd, archiveSha1: new string('0', 40));

            Assert.AreEqual(1, Run("-k CK -v r80"));

            Assert.AreEqual("old", Target("app.txt"));
            Assert.AreEqual("Failed", RegistryValue(@"TPCommon\Updater", "Status"));
            Assert.IsNull(RegistryValue(@"TPCommon\Updater", "UpdateVersion"));
        }

        [TestMethod]
        public void FailingTaskRollsBackTheTasksBeforeIt()
        {
            Publish("1", UpdateAndAdd + "<FileTask TaskAction=\"Add\" SrcPath=\"missing.txt\" DestPath=\"TARGET/missing.txt\" />");

            Assert.AreEqual(1, Run("-k CK -v r80"));

            Assert.AreEqual("old", Target("app.txt"));
            Assert.IsNull(Target("extra.txt"));
            Assert.IsNull(RegistryValue(@"Test\Updated", "Setting"));
            Assert.AreEqual("Failed", RegistryValue(@"TPCommon\Updater", "Status"));
        }
    }
}
