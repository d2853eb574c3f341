using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Xml.Serialization;
using BladeNavel;
using CipollaServiceLibrary;
using EPNetDAF;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using WcfSecuredHelper;

namespace Security.Tests
{
    /// <summary>
    /// The hub at the addresses of this assembly's config, opened once for the tests that need it.
    /// </summary>
    static class TestHub
    {
        public static readonly NetTcpBinding Binding = new NetTcpBinding(SecurityMode.None) { SendTimeout = TimeSpan.FromSeconds(5) };
        public static readonly Uri RootAddress = new Uri("net.tcp://127.0.0.1:8096/CipollaRoot");
        static ServiceHost _blades, _roots;

        public static void Start()
        {
            lock (Binding)
            {
                if (_blades != null)
                    return;
                _blades = new ServiceHost(typeof(Cipolla));
                _blades.AddServiceEndpoint(typeof(ICipolla), Binding, "net.tcp://127.0.0.1:8095/Cipolla");
                SecureWcfBehaviourExtension.AddSecureWcfBehaviour(_blades);
                _blades.Open();
                _roots = new ServiceHost(typeof(CipollaRoot));
                _roots.AddServiceEndpoint(typeof(ICipollaRoot), Binding, RootAddress);
                SecureWcfBehaviourExtension.AddSecureWcfBehaviour(_roots);
                _roots.Open();
            }
        }
    }

    [TestClass]
    public class CipollaTests
    {
        class Blade : IBladeNavelCallback
        {
            public readonly BlockingCollection<string> Policies = new BlockingCollection<string>();
            public void SetPolicy(int PolicyID, string policyData, string policyMetaData) { Policies.Add(PolicyID + ":" + policyData); }
            public void OnAskingForInitialStatus() { }
            public void OnCommandReceived(string CommandXML) { }
            public void OnIncidentReported(string IncidentXML) { }
        }

        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
        class Ui : ICipollaRootCallback
        {
            public readonly BlockingCollection<string> Status = new BlockingCollection<string>();
            public void OnStatusReceived(string statusXml) { Status.Add(statusXml); }
        }

        [ClassInitialize]
        public static void StartHub(TestContext context)
        {
            TestHub.Start();
        }

        static ICipollaRoot ConnectUi(Ui ui, bool withToken = true)
        {
            var factory = new DuplexChannelFactory<ICipollaRoot>(new InstanceContext(ui), TestHub.Binding, new EndpointAddress(TestHub.RootAddress));
            var secured = new ChannelFactoryEx<ICipollaRoot>(factory);
            if (withToken)
                secured.AddSecureWcfBehaviour();
            return secured.CreateChannelEx().Channel;
        }

        [TestMethod]
        public void PolicyFromTheUiReachesRegisteredBladesAndLaterOnes()
        {
            var blade = new Blade();
            var navel = new BladeNavel.BladeNavel();
            navel.SetCallback(blade);
            navel.RegisterBlade(10);

            var uiCallback = new Ui();
            var ui = ConnectUi(uiCallback);
            ui.RegisterSBAStub("tray");
            ui.SetPolicy(400, "<policy>common</policy>", "meta");

            string pushed;
            Assert.IsTrue(blade.Policies.TryTake(out pushed, 5000));
            Assert.AreEqual("400:<policy>common</policy>", pushed);

            string data = null, meta = null;
            Assert.AreNotEqual(0, new BladeNavel.BladeNavel().GetPolicy(400, ref data, ref meta));
            Assert.AreEqual("meta", meta);
            Assert.AreEqual(0, navel.GetPolicy(999, ref data, ref meta));
            navel.SendStatus("<Status>ok</Status>");
            string got;
            Assert.IsTrue(uiCallback.Status.TryTake(out got, 5000), "status not received");
            navel.UnregisterBlade();
        }

        [TestMethod]
        public void CallWithoutTheTokenIsRefused()
        {
            // The same hub answers the same call with the token.
            ConnectUi(new Ui()).RegisterSBAStub("tray");
            var ui = ConnectUi(new Ui(), withToken: false);
            try { ui.RegisterSBAStub("intruder"); Assert.Fail("a call without the token was served"); }
            catch (Exception e) when (e is FaultException || e is TimeoutException || e is CommunicationException) { }
        }

        static Type Updater { get { return typeof(SBACipollaSrvHost.SBACipolla).Assembly.GetType("SBACipollaSrvHost.SbaUpdater"); } }

        static string EfrPolicy(string licence)
        {
            var policy = new SBACipollaSrvHost.EFRPolicy { Updatability = new SBACipollaSrvHost.Updatability { Licence = licence, Destination = "2.5" } };
            var text = new System.Text.StringBuilder();
            using (var writer = System.Xml.XmlWriter.Create(text, new System.Xml.XmlWriterSettings { OmitXmlDeclaration = true }))
                new XmlSerializer(typeof(SBACipollaSrvHost.EFRPolicy)).Serialize(writer, policy);
            return text.ToString();
        }

        [TestMethod]
        public void UpdaterRunsOnlyWithALicenceAndRefusesAnUnsignedInstaller()
        {
            var argsFile = Path.Combine(TestEnvironment.Root, "updater-args");
            var script = Path.Combine(TestEnvironment.Root, "updater.sh");
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > " + argsFile + "\n");
            Mono.Unix.Native.Syscall.chmod(script, Mono.Unix.Native.FilePermissions.ACCESSPERMS);
            TestEnvironment.SetSoftwareValue((string)Updater.GetField("ProtectedUpdaterRegKey").GetValue(null), (string)Updater.GetField("ProtectedUpdaterRegValue").GetValue(null), script);

            var updater = (IBladeNavelCallback)Activator.CreateInstance(Updater, true);
            var tick = Updater.GetMethod("OnTimedEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            tick.Invoke(updater, new object[] { null, null });
            Assert.IsFalse(File.Exists(argsFile), "the updater ran without a licence");

            updater.SetPolicy((int)PolicyIDs.ePolicyEfrConfig, EfrPolicy("LIC-123"), "");
            Assert.AreEqual("-k LIC-123 -t -v 2.5", File.ReadAllText(argsFile).Trim());

            var ui = new Ui();
            var root = ConnectUi(ui);
            root.RegisterSBAStub("tray");
            var unsigned = Path.Combine(TestEnvironment.Root, "installer.exe");
            File.WriteAllText(unsigned, "not signed");
            updater.OnCommandReceived("<?xml version=\"1.0\" encoding=\"utf-8\"?><RunInstallerPackageCommand><InstallerPackagePath>" + unsigned + "</InstallerPackagePath></RunInstallerPackageCommand>");
            string status;
            Assert.IsTrue(ui.Status.TryTake(out status, 5000));
            var reply = (InstallerPackageExecutionStatus)new XmlSerializer(typeof(InstallerPackageExecutionStatus)).Deserialize(new StringReader(status));
            Assert.AreEqual((int)SBAMessages.InstallerPackageCommandCodes.eInstallerExcutionFailed, reply.InstallerProcessExitCode);
            Assert.AreEqual(0, reply.InstallerPID);
        }
    
        [TestMethod]
        public void CipollaDafTakesPushedPoliciesAndReportsIncidents()
        {
            DAFWrapper.Instance.Configure(DAFType.StandAeloneSBA);
            var daf = DAFWrapper.Instance.DAFBridge;
            Assert.IsInstanceOfType(daf, typeof(CipollaDAF));
            var policies = new BlockingCollection<PolicyReceivedEventArgs>();
            daf.PolicyReceived += (s, e) => policies.Add(e);
            Assert.IsTrue(daf.InitializeDAF(eBladeType.EFR, new System.Collections.Generic.HashSet<ePAC> { ePAC.eEndpointSecurityServer }));

            var ui = new Ui();
            var root = ConnectUi(ui);
            root.RegisterSBAStub("tray");
            root.SetPolicy(100, "<EFRPolicy/>", "");
            PolicyReceivedEventArgs pushed;
            Assert.IsTrue(policies.TryTake(out pushed, 5000));
            Assert.AreEqual(ePolicyType.ecPolicyReady, pushed.PolicyType);
            Assert.AreEqual("<EFRPolicy/>", pushed.PolicyXml);

            Assert.IsTrue(daf.ReportIncident("1", default(ForensicsincidentType), "/tmp/x", "", "", 0, 1, "<Incident>1</Incident>"));
            string status;
            Assert.IsTrue(ui.Status.TryTake(out status, 5000));
            Assert.AreEqual("<Incident>1</Incident>", status);
            daf.FinalizeDAF();
        }
    
        [TestMethod]
        public void RemediationPolicyStartsFromTheDefaultAndTakesAPushedOne()
        {
            TestEnvironment.SetSoftwareValue(RemediationCommon.Constants.SBAStandaloneRegistryPath, RemediationCommon.Constants.SBAStandaloneRegistryName, RemediationCommon.Constants.SBAStandaloneRegistryValue);
            var provider = RemediationCommon.SettingsPolicyProvider.Instance;
            Assert.AreEqual(0, provider.SettingsPolicies.EFRPolicy.UepmPolicyInfo.policyVersion);
            Assert.AreEqual(16, EPNetUtils.Helper.ByteHelper.GetBytes(provider.SettingsPolicies.Settings.Password).Length);
            StringAssert.EndsWith(RemediationCommon.PathProvider.QuarantineFolder.Replace('\\', '/'), "Remediation/Quarantine");

            var pushed = EPNetUtils.Helper.XMLHelper.XMLDeserializeObject<RemediationCommon.EFRPolicy>(EPNetUtils.Helper.XMLHelper.XMLSerialize(provider.SettingsPolicies.EFRPolicy, true));
            pushed.UepmPolicyInfo.policyVersion = 7;
            var received = new System.Threading.ManualResetEventSlim();
            provider.PolicyReceived += (s, e) => received.Set();

            var root = ConnectUi(new Ui());
            root.RegisterSBAStub("server");
            root.SetPolicy(100, EPNetUtils.Helper.XMLHelper.XMLSerialize(pushed, true), "");
            Assert.IsTrue(received.Wait(10000), "the pushed policy was not loaded");
            Assert.AreEqual(7, provider.SettingsPolicies.EFRPolicy.UepmPolicyInfo.policyVersion);
        }
    }
}
