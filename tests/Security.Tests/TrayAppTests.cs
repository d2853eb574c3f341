extern alias zenlavo;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CmnTelem;
using License;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using zenlavo::TestingXMLs;
using ZACSCommon;
using zenlavo::ZENLAVO;
using zenlavo::ZENLAVO.SBA;
using zenlavo::ZENLAVO.Test;

namespace Security.Tests
{
    /// <summary>
    /// The tray app's logic that runs without WPF: its libraries, the protocol, the database,
    /// the licence rules, the telemetry sinks, the policies and the agent bridge.
    /// </summary>
    [TestClass]
    public class TrayAppTests
    {
        const string AppKey = @"Software\WeldeVel\Zenlavo";
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        static LicenseServer.Server _licenseServer;

        class Data : ICumulusData
        {
            public double LastSuccessfulCheck { get; set; }
            public int ActivationAttempts { get; set; }
            public double GracePeriodStarted { get; set; }
            public string LicenseEmail { get; set; }
            public CUMULUS_RETURN_CODE LastCheckErrorCode { get; set; }
            public CumulusAPI.UserCredentials CredentialData { get; set; }
            public CumulusAPI.License LicenseData { get; set; }
        }

        class Config : ILicenseConfig
        {
            public int LicenseActivationAttemptsAllowed { get { return 2; } }
            public TimeSpan LicenseActivationCheckInterval { get { return TimeSpan.FromHours(1); } }
            public TimeSpan LicenseActivationGreenGracePeriod { get { return TimeSpan.FromDays(30); } }
            public TimeSpan LicenseActivationGreenGracePeriodFeatureOff { get { return TimeSpan.FromDays(1); } }
            public double LicenseCheckErrInterval_ms { get { return 24 * 3600e3; } }
            public TimeSpan LicenseCheckFailedTimeLimit { get { return TimeSpan.FromDays(5); } }
            public double LicenseCheckInterval_ms { get { return 48 * 3600e3; } }
        }

        class Product : IProductData
        {
            public string BrandID { get { return "ZA"; } }
            public string DeviceGUID { get { return "device-1"; } }
            public bool IsBundle { get { return false; } }
            public bool IsBundleForTelco { get { return false; } }
            public string OTP { get; set; }
        }

        /// <summary>
        /// Lets a test read the registry afresh (the broker keeps its registry store).
        /// </summary>
        class FreshRegistry : ProductData
        {
            public static void Reset() { _Reg = null; }
        }

        [ClassInitialize]
        public static void Init(TestContext context)
        {
            _licenseServer = new LicenseServer.Server(8093);
            _licenseServer.Start();
            SetAppValue("LicenseServer", "http://127.0.0.1:8093");
            SetAppValue("LicenseServerStaging", "http://127.0.0.1:8093");
            var settings = zenlavo::ZENLAVO.Utils.EnvironmentSettings.ZENLAVO;
            settings.Configure();
            // As App sets it up: encrypted with the key of this device and brand.
            var key = (IDatastoreKey)Activator.CreateInstance(typeof(ARAPI_Impl).Assembly.GetType("ZENLAVO.Utils.KeyManager"), "device-1", "ZA");
            DatastoreManager.Instance.Setup(settings.DataDirectory, "zenlavo.db", key);
            Assert.IsTrue(DatastoreManager.Instance.Initialize(new SQLScripts().SortedScripts));
        }

        [ClassCleanup]
        public static void Cleanup()
        {
            _licenseServer.Dispose();
        }

        static void SetAppValue(string name, object value)
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(AppKey))
                key.SetValue(name, value);
        }

        static double SecondsAgo(TimeSpan span) { return (DateTime.UtcNow - span).Subtract(Epoch).TotalSeconds; }

        static CumulusLicenseManager Trial(Data data = null)
        {
            var manager = new CumulusLicenseManager(new FeatureList(), data ?? new Data { GracePeriodStarted = SecondsAgo(TimeSpan.Zero) }, new Config());
            LicenseManager.Initialize(manager, new Product());
            return manager;
        }

        static void WaitFor(Func<bool> done, string what)
        {
            for (int i = 0; i < 300 && !done(); i++)
                Thread.Sleep(100);
            Assert.IsTrue(done(), what);
        }

        [TestMethod]
        public void ProtocolMessagesParseAndSerializeBack()
        {
            zenlavo::IncidentStatus incident;
            Assert.IsTrue(MelreZo.ParseIncidentStatus(Dummy.incidentAnalyzingXml, out incident));
            Assert.AreEqual(zenlavo::IncidentStateEnum.Analyzing, incident.IncidentState);
            zenlavo::IncidentStatus again;
            Assert.IsTrue(MelreZo.ParseIncidentStatus(incident.Serialize(), out again));
            Assert.AreEqual(incident.IncidentID, again.IncidentID);

            zenlavo::IncidentTableStatus table;
            Assert.IsTrue(MelreZo.ParseIncidentTableStatus(Dummy.incidentTableStatusXml, out table));
            Assert.AreEqual(1, table.IncidentsList.Count(i => i.TriggeredBy == zenlavo::TriggeredByEnum.AntiRansomware));
            zenlavo::FileRestorationStatus restoration;
            Assert.IsTrue(MelreZo.ParseFileRestorationStatus(Dummy.followUpRestorationXmlFinal, out restoration));
            Assert.IsTrue(restoration.IsLastMessage);
            zenlavo::RollbackWrongReportedIncidentStatus rollback;
            Assert.IsTrue(MelreZo.ParseRollbackWrongReportedIncidentStatus(Dummy.RollbackStatusSecond, out rollback));
            zenlavo::InstallerPackageExecutionStatus installer;
            Assert.IsTrue(MelreZo.ParseInstallerPackageExecutionStatus(Dummy.InstallerPackageExecutionStatus, out installer));
            Assert.AreEqual(1514, installer.InstallerPID);

            Assert.IsFalse(MelreZo.ParseIncidentStatus("<zenlavo::IncidentStatus><IncidentState>Nonsense</IncidentState></zenlavo::IncidentStatus>", out incident));
            Assert.IsNull(incident);
        }

        [TestMethod]
        public void DatabaseIsBuiltFromTheScriptsAndKeptOnTheNextStart()
        {
            var user = new UserData();
            Assert.AreEqual("enabled", user.AntiRansomState);
            Assert.IsFalse(user.MonitorMode);
            Assert.IsTrue(user.GetExtensionList().Any(e => e.Extension == "docx"));
            Assert.IsTrue(user.RecordFalsePositive(new FalsePositiveExe { Hash = "abc", Name = "tool.exe", Signer = "Someone" }));
            user.TEState = "disabled";

            // The next start runs no script again and keeps what was written.
            Assert.IsTrue(DatastoreManager.Instance.Initialize(new SQLScripts().SortedScripts));
            Assert.AreEqual("disabled", new UserData().TEState);
            Assert.IsTrue(new UserData().GetFalsePositiveList().Any(f => f.Hash == "abc"));
            user.TEState = "enabled";

            // A database from a build this one does not know is refused (the app then starts anew).
            var scripts = new SQLScripts().SortedScripts;
            scripts.Remove(scripts.Keys.Last());
            Assert.IsFalse(DatastoreManager.Instance.Initialize(scripts));

            // Without the key the file is unreadable.
            var file = Path.Combine(zenlavo::ZENLAVO.Utils.EnvironmentSettings.ZENLAVO.DataDirectory, "zenlavo.db");
            using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + file + ";Enlist=False"))
            {
                connection.Open();
                using (var command = new System.Data.SQLite.SQLiteCommand("SELECT COUNT(*) FROM schema_version", connection))
                    Assert.ThrowsException<System.Data.SQLite.SQLiteException>(() => command.ExecuteScalar());
            }
        }

        [TestMethod]
        public void LicenceManagerIsChosenByBrand()
        {
            try
            {
                SetAppValue("partnerId", "ZAMM");
                FreshRegistry.Reset();
                zenlavo::ZENLAVO.Utils.EnvironmentSettings.ZENLAVO.SetLicenseManager();
                Assert.IsInstanceOfType(LicenseManager.Manager, typeof(StaticLicenseManager));

                SetAppValue("partnerId", "NU");
                FreshRegistry.Reset();
                zenlavo::ZENLAVO.Utils.EnvironmentSettings.ZENLAVO.SetLicenseManager();
                Assert.IsInstanceOfType(LicenseManager.Manager, typeof(TesterLicenseManager));

                SetAppValue("partnerId", "ZA");
                SetAppValue("IsBundle", 1);
                FreshRegistry.Reset();
                zenlavo::ZENLAVO.Utils.EnvironmentSettings.ZENLAVO.SetLicenseManager();
                Assert.IsInstanceOfType(LicenseManager.Manager, typeof(BundleLicenseManager));
                // Without a licence server nothing of the licence is on.
                Assert.AreNotEqual(LicenseStates.Valid, LicenseManager.Manager.LicenseState);
                Assert.IsFalse(LicenseManager.Manager.IsFeatureEnabled(FeatureIdentifiers.FID_AntiRansomware));
            }
            finally
            {
                SetAppValue("IsBundle", 0);
                FreshRegistry.Reset();
            }
        }

        [TestMethod]
        public void RefusedAutomaticActivationsCountUpToTheCapAndAManualKeyIsNeverCounted()
        {
            var data = new Data();
            var manager = new CumulusLicenseManager(new FeatureList(), data, new Config());
            LicenseManager.Initialize(manager, new Product { OTP = "123456" });
            WaitFor(() => data.ActivationAttempts == 1, "the first automatic activation was not counted");
            Assert.AreNotEqual(0, data.GracePeriodStarted, "the first start starts the grace period");
            Assert.AreEqual(LicenseStates.eLS_TrialValid, manager.LicenseState);

            Assert.AreEqual(CUMULUS_RETURN_CODE.ERROR_NOT_AUTHORIZED, manager.Activate("123456", false));
            Assert.AreEqual(2, data.ActivationAttempts);
            int sent = _licenseServer.Requests.Values.Sum();
            Assert.AreEqual(CUMULUS_RETURN_CODE.ERROR_INTERNAL, manager.Activate("123456", false));
            Assert.AreEqual(2, data.ActivationAttempts);
            Assert.AreEqual(sent, _licenseServer.Requests.Values.Sum(), "an attempt past the cap reached the server");

            Assert.AreEqual(CUMULUS_RETURN_CODE.ERROR_NOT_AUTHORIZED, manager.Activate("654321"));
            Assert.AreEqual(2, data.ActivationAttempts);
            Assert.AreEqual(CUMULUS_RETURN_CODE.ERROR_INVALID_OTP, manager.Activate(""));
            Assert.IsNull(data.CredentialData);
            Assert.AreNotEqual(LicenseStates.Valid, manager.LicenseState);
            manager.Stop();
        }

        [TestMethod]
        public void TrialLastsTheGracePeriodOnceAutomaticActivationIsUsedUp()
        {
            var data = new Data { ActivationAttempts = 2, GracePeriodStarted = SecondsAgo(TimeSpan.FromDays(10.5)) };
            var manager = Trial(data);
            Assert.AreEqual(20, manager.DaysLeftInGracePeriod());
            Assert.AreEqual(LicenseStates.eLS_TrialValid, manager.LicenseState);
            Assert.IsTrue(manager.IsFeatureEnabled(FeatureIdentifiers.FID_AntiRansomware));
            Assert.IsTrue(manager.IsFeatureEnabled(FeatureIdentifiers.TRIAL_NAG));

            data.GracePeriodStarted = SecondsAgo(TimeSpan.FromDays(31));
            Assert.AreEqual(0, manager.DaysLeftInGracePeriod());
            Assert.AreEqual(LicenseStates.eLS_TrialExpired, manager.LicenseState);
            Assert.IsFalse(manager.IsFeatureEnabled(FeatureIdentifiers.FID_AntiRansomware));
            Assert.IsFalse(manager.IsFeatureEnabled(FeatureIdentifiers.AutomaticResponse));
            Assert.IsTrue(manager.IsFeatureEnabled(FeatureIdentifiers.TrialToast), "the expired toast is shown");

            // A start in the future (the clock was put back) starts the period again from now.
            data.GracePeriodStarted = SecondsAgo(TimeSpan.FromDays(-2.5));
            Assert.AreEqual(32, manager.DaysLeftInGracePeriod());
            Assert.IsTrue(Math.Abs(SecondsAgo(TimeSpan.Zero) - data.GracePeriodStarted) < 60);
            manager.Stop();
        }

        [TestMethod]
        public void FailedLicenceChecksInvalidateTheLicenceOnlyAfterTheTimeLimit()
        {
            var data = new Data
            {
                CredentialData = new CumulusAPI.UserCredentials { userName = "user", password = "pw", deviceID = "device-1", host = "http://127.0.0.1:8093" },
                LicenseData = new CumulusAPI.License { licenseState = "VALID", licenseKey = "KEY-1", sku = "AR-1Y", featureId = new[] { "UiSilent" } },
                LastSuccessfulCheck = SecondsAgo(TimeSpan.FromDays(2)),
            };
            var manager = Trial(data);
            var states = new BlockingCollection<LicenseStates>();
            manager.OnLicenseCheck += (s, e) => states.Add(e.CurrentEventState);
            Assert.AreEqual(LicenseStates.Valid, manager.LicenseState);
            Assert.AreEqual("KEY-1", manager.Key);
            Assert.IsTrue(manager.IsFeatureEnabled(FeatureIdentifiers.UiSilent), "a feature the licence lists");
            Assert.IsFalse(manager.IsFeatureEnabled(FeatureIdentifiers.DebugMode));

            manager.CheckLicense();
            Assert.AreEqual(CUMULUS_RETURN_CODE.ERROR_NOT_AUTHORIZED, data.LastCheckErrorCode);
            Assert.AreEqual(LicenseStates.Valid, manager.LicenseState, "still within the failed-check limit");

            data.LastSuccessfulCheck = SecondsAgo(TimeSpan.FromDays(6));
            manager.CheckLicense();
            Assert.AreEqual(LicenseStates.eLS_Expired, manager.LicenseState);
            Assert.IsFalse(manager.IsFeatureEnabled(FeatureIdentifiers.FID_AntiRansomware));
            LicenseStates last = LicenseStates.eLS_Unknown;
            while (states.TryTake(out var state, 1000))
                last = state;
            Assert.AreEqual(LicenseStates.eLS_Expired, last);
            Assert.IsFalse(manager.PostClientEvent(new CumulusAPI.EventMessage()), "the server refuses client events");
            manager.Stop();
        }

        static IList<string> SinkNames(zenlavo::ZENLAVO.CTelemetry telemetry)
        {
            var sinks = (ITelemetrySink<TelemSubType>[])typeof(CmnTelem.CTelemetry<TelemSubType>).GetField("m_Sinks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(telemetry);
            return sinks.Select(s => s.GetType().Name.Split('`')[0]).ToList();
        }

        [TestMethod]
        public void TelemetrySinksFollowTheLicence()
        {
            Trial().Stop();
            CollectionAssert.AreEqual(new[] { "ZAEventTrackerSink", "CumulusSink", "DatalakeSink" }, SinkNames(new zenlavo::ZENLAVO.CTelemetry()).ToArray());
            LicenseManager.Initialize(new StaticLicenseManager(), new Product());
            CollectionAssert.AreEqual(new[] { "ZAEventTrackerSink" }, SinkNames(new zenlavo::ZENLAVO.CTelemetry()).ToArray());
        }

        [TestMethod]
        public void HourlyAgentTelemetryTimerRunsOnItsPeriod()
        {
            // PeriodicSandblastTelemetry.Start relies on its task running once created.
            int runs = 0;
            using (new PeriodicTask("SandblastTelemetry", () => Interlocked.Increment(ref runs), 100))
                WaitFor(() => runs >= 2, "the task ran on each period");
        }

        [TestMethod]
        public void AgentGetsThePoliciesOfTheSettingsOnlyWhenTheLicenceAllows()
        {
            Trial().Stop();
            var agent = new MockSBA();
            var api = new ARAPI_Impl(agent);
            Assert.IsTrue(agent.DidRegister());
            Assert.IsTrue(agent.DidSetCallback());
            Assert.IsTrue(agent.DidSetEnabledARPolicy());
            Assert.IsTrue(api.AreBladesEnabled());
            Assert.IsTrue(api.DisableBlades());
            Assert.IsTrue(agent.DidSetDisabledARPolicy());
            Assert.IsFalse(api.AreBladesEnabled());
            Assert.IsTrue(api.EnableBlades());
            Assert.IsTrue(agent.DidSetEnabledARPolicy());

            LicenseManager.Initialize(new BundleLicenseManager(), new Product());
            var unlicensed = new MockSBA();
            new ARAPI_Impl(unlicensed);
            Assert.IsTrue(unlicensed.DidRegister());
            Assert.IsFalse(unlicensed.DidSetPolicy(), "a policy went to the agent without automatic response");
        }

        class Blade : BladeNavel.IBladeNavelCallback
        {
            public BladeNavel.BladeNavel Navel;
            public readonly BlockingCollection<string> Commands = new BlockingCollection<string>();
            public readonly ConcurrentDictionary<int, string> Policies = new ConcurrentDictionary<int, string>();
            public void SetPolicy(int PolicyID, string policyData, string policyMetaData) { Policies[PolicyID] = policyData; }
            public void OnAskingForInitialStatus() { ThreadPool.QueueUserWorkItem(_ => Navel.SendStatus(Dummy.incidentTableStatusXml)); }
            public void OnIncidentReported(string IncidentXML) { }
            public void OnCommandReceived(string CommandXML)
            {
                Commands.Add(CommandXML);
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    if (CommandXML.Contains("AskAffectedDataFilesCommand"))
                    {
                        Navel.SendStatus(Dummy.AffectedDataFileStatus1);
                        Navel.SendStatus(Dummy.AffectedDataFileStatus2);
                    }
                    else if (CommandXML.Contains("RunInstallerPackageCommand"))
                        Navel.SendStatus(Dummy.InstallerPackageExecutionStatus);
                });
            }
        }

        [TestMethod]
        public void ControllerDrivesTheAgentThroughTheHub()
        {
            TestHub.Start();
            Trial().Stop();
            var blade = new Blade { Navel = new BladeNavel.BladeNavel() };
            blade.Navel.SetCallback(blade);
            blade.Navel.RegisterBlade(10);
            try
            {
                var controller = new ARController();
                Assert.IsTrue(controller.StartAR());
                WaitFor(() => blade.Policies.ContainsKey(100) && blade.Policies.ContainsKey(400), "the policies did not reach the blade");
                StringAssert.Contains(blade.Policies[100], "<enable_efr>true</enable_efr>");

                Assert.AreEqual(1, controller.GetNumberOfIncidents());
                var incident = controller.GetLatestIncident();
                Assert.AreEqual(new Guid("C0867EBC-7E65-4B1C-919C-8CC955EC5CAD"), incident.IncidentID);
                Assert.AreEqual(4, controller.GetIncidentSummary(incident.IncidentID).NumberOfAffectedFiles);
                var affected = controller.GetAffectedFiles(incident.IncidentID);
                int framed = 0;
                foreach (var frame in new[] { Dummy.AffectedDataFileStatus1, Dummy.AffectedDataFileStatus2 })
                {
                    zenlavo::AffectedDataFilesStatus status;
                    MelreZo.ParseAffectedDataFileStatus(frame, out status);
                    framed += status.AffectedFiles.Length;
                }
                Assert.AreEqual(framed, affected.Length, "both frames of the reply");

                var begun = new ManualResetEventSlim();
                controller.RepairBeginEvent += (s, e) => begun.Set();
                controller.RepairEncryptedFiles(incident.IncidentID);
                Assert.IsTrue(begun.IsSet);
                string command;
                while (blade.Commands.TryTake(out command, 5000) && !command.Contains("RestoreAffectedFilesCommand")) { }
                StringAssert.Contains(command, incident.IncidentID.ToString(), "repair request");
                // The incident as the agent reported it (with its trigger) is the one rolled back.
                zenlavo::IncidentStatus reported;
                MelreZo.ParseIncidentStatus(Dummy.incidentReportReadyXml, out reported);
                controller.RollbackIncident(reported);
                while (blade.Commands.TryTake(out command, 5000) && !command.Contains("RollbackWrongReportedIncidentCommand")) { }
                StringAssert.Contains(command ?? "", "RollbackWrongReportedIncidentCommand");

                // The installer's status comes back from whichever blade runs installers.
                Assert.IsNotNull(controller.BeginUpdate("/tmp/setup.exe"));
            }
            finally
            {
                blade.Navel.UnregisterBlade();
            }
        }
    }
}
