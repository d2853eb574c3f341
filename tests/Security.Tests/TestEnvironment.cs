using System;
using System.IO;
using Microsoft.Win32;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Security.Tests
{
    [TestClass]
    public class TestEnvironment
    {
        public static string Root;

        /// <summary>
        /// Gives the run its own ProgramData and (under Mono) registry folder unless the caller set them.
        /// </summary>
        [AssemblyInitialize]
        public static void Init(TestContext context)
        {
            Root = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ProgramData")) || Path.DirectorySeparatorChar == '/')
                Environment.SetEnvironmentVariable("ProgramData", Path.Combine(Root, "ProgramData"));
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")))
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            // This test machine runs unsigned builds: the product's own SkipSignatureCheck value.
            SetSoftwareValue(RemediationCommon.Constants.RemediationInstallDirRegistryPath, RemediationCommon.Constants.SkipSignatureRegistryName, "1");
            // Telemetry goes to this machine only: a closed port until a test starts the collector.
            SetSoftwareValue(@"WeldeVelRW\Endpoint Security\Telemetry", "URL", "http://127.0.0.1:" + TestPorts.Free() + "/");
        }

        /// <summary>
        /// The telemetry thread is a foreground thread: the process ends only once it is disposed.
        /// </summary>
        [AssemblyCleanup]
        public static void Cleanup()
        {
            Telemetry.EPTelemetry.Instance.Dispose();
        }

        public static void SetSoftwareValue(string keyPath, string name, object value)
        {
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(@"SOFTWARE\" + keyPath))
                key.SetValue(name, value);
        }
    }
}
