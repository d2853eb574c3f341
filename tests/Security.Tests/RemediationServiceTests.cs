using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using EPNetUtils.Helper;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RemediationServiceContractLib;

namespace Security.Tests
{
    [TestClass]
    public class RemediationServiceTests
    {
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        class Client : IRemediationClientCallback
        {
            public readonly BlockingCollection<RequestInfo> Results = new BlockingCollection<RequestInfo>();
            public void Notify(RequestInfo requestInfo) { if (requestInfo.Status != RequestStatus.InProgress) Results.Add(requestInfo); }
        }

        static Client _client;
        static IRemediationService _service;
        static DuplexChannelFactory<IRemediationService> _factory;
        static int _next;

        [ClassInitialize]
        public static void Start(TestContext context)
        {
            Environment.SetEnvironmentVariable("REMEDIATION_TCP_PORT", TestPorts.Free().ToString());
            // As the service's OnStart does, on a task of its own.
            System.Threading.Tasks.Task.Run(() => RemediationServiceLib.Engine.Engine.Instance.Start()).Wait();
            _client = new Client();
            _factory = new DuplexChannelFactory<IRemediationService>(new InstanceContext(_client), new NetTcpBinding(SecurityMode.None), RemediationServiceContrac.RemediationTcpUri);
            _service = _factory.CreateChannel();
            _service.Subscribe();
        }

        [ClassCleanup]
        public static void Stop()
        {
            _factory.Abort();
            RemediationServiceLib.Engine.Engine.Instance.Shutdown();
        }

        static long NewRequestId() { return ((long)ClientIdentifier.UI << 32) | (uint)System.Threading.Interlocked.Increment(ref _next); }

        static RequestInfo Result(long requestId)
        {
            RequestInfo info;
            do Assert.IsTrue(_client.Results.TryTake(out info, 30000), "no result for request " + requestId);
            while (info.RequestId != requestId);
            return info;
        }

        static string NewFile(string name, string content)
        {
            var folder = Path.Combine(TestEnvironment.Root, "files");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        static long Quarantine(string path, RemediationType type)
        {
            var request = NewRequestId();
            _service.RemediateFile(request, path, type, "incident-1");
            var result = Result(request);
            Assert.AreEqual(RequestStatus.Success, result.Status, result.ErrorMessage);
            return result.QuarantineId;
        }

        [TestMethod]
        public void QuarantineListThenRestoreToAnotherPath()
        {
            var path = NewFile("suspect.txt", "suspect content");
            var written = new DateTime(2020, 5, 4, 3, 2, 1);
            File.SetLastWriteTime(path, written);
            var quarantineId = Quarantine(path, RemediationType.Quarantine);
            Assert.IsTrue(File.Exists(path), "plain quarantine keeps the original");

            Quarantine quarantine;
            _service.GetQuarantineById(quarantineId, out quarantine);
            Assert.AreEqual(path, quarantine.OriginalPath);
            Assert.AreEqual("incident-1", quarantine.IncidentId);
            Assert.AreEqual(StringHelper.StringToMD5("suspect content"), StringHelper.ByteArrayToHexString(quarantine.MD5));
            long[] ids;
            _service.GetQuarantineListByIncidentId("incident-1", out ids);
            CollectionAssert.Contains(ids, quarantineId);
            _service.GetQuarantineListByPath(path, out ids);
            CollectionAssert.Contains(ids, quarantineId);

            var target = Path.Combine(TestEnvironment.Root, "restored.txt");
            var request = NewRequestId();
            _service.RestoreFileFromQuarantine(quarantineId, request, target, FileRestoreFlags.None);
            Assert.AreEqual(RequestStatus.Success, Result(request).Status);
            Assert.AreEqual("suspect content", File.ReadAllText(target));
            Assert.AreEqual(written, File.GetLastWriteTime(target), "the restored file keeps its time");

            request = NewRequestId();
            _service.RestoreFileFromQuarantine(quarantineId, request, target, FileRestoreFlags.None);
            Assert.AreNotEqual(RequestStatus.Success, Result(request).Status, "an existing file is kept without OverwriteIfExists");
        }

        static DuplexChannelFactory<IRemediationService> Connect(Client client)
        {
            var factory = new DuplexChannelFactory<IRemediationService>(new InstanceContext(client), new NetTcpBinding(SecurityMode.None), RemediationServiceContrac.RemediationTcpUri);
            factory.CreateChannel().Subscribe();
            return factory;
        }

        /// <summary>
        /// Mono's WCF leaves an ambient transaction on a thread that makes a channel; the channels
        /// of these tests are made on a thread of their own, not on the one the other tests use.
        /// </summary>
        static void OnAThreadOfItsOwn(Action test)
        {
            Exception error = null;
            var thread = new System.Threading.Thread(() => { try { test(); } catch (Exception e) { error = e; } });
            thread.Start();
            thread.Join();
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        [TestMethod]
        public void ClientThatConnectsAfterOneHasLeftGetsItsCallback()
        {
            OnAThreadOfItsOwn(() =>
            {
                Connect(new Client()).Abort();
                var later = new Client();
                var factory = Connect(later);
                var request = NewRequestId();
                factory.CreateChannel().RemediateFile(request, NewFile("later.txt", "later"), RemediationType.Quarantine, "incident-5");
                RequestInfo info;
                do Assert.IsTrue(later.Results.TryTake(out info, 30000), "the later client got no callback");
                while (info.RequestId != request);
                factory.Abort();
            });
        }

        [TestMethod]
        public void QuarantineAndDeleteThenDeleteAllReportsAPartialFailureForAnArchiveItCannotDelete()
        {
            var first = Quarantine(NewFile("one.txt", "one"), RemediationType.QuarantineAndDelete);
            Assert.IsFalse(File.Exists(Path.Combine(TestEnvironment.Root, "files", "one.txt")));
            Quarantine(NewFile("two.txt", "two"), RemediationType.QuarantineAndDelete);

            Quarantine quarantine;
            _service.GetQuarantineById(first, out quarantine);
            // An archive that can't be deleted: a folder holding a file now stands in its place.
            var archive = RemediationCommon.PathProvider.QuarantineFullPath(quarantine.ArchivePath);
            File.Delete(archive);
            Directory.CreateDirectory(archive);
            File.WriteAllText(Path.Combine(archive, "locked"), "");

            var request = NewRequestId();
            _service.DeleteAllQuarantinedFiles(request);
            Assert.AreEqual(RequestStatus.PartialFailure, Result(request).Status);
        }

        [TestMethod]
        public void DeleteFileAndTerminateProcess()
        {
            var path = NewFile("delete-me.txt", "x");
            var request = NewRequestId();
            _service.RemediateFile(request, path, RemediationType.Delete, "incident-2");
            Assert.AreEqual(RequestStatus.Success, Result(request).Status);
            Assert.IsFalse(File.Exists(path));

            var process = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });
            request = NewRequestId();
            _service.TerminateProcess(process.Id, process.StartTime.ToUnixTimeUTC(), request, "incident-2");
            Assert.AreEqual(RequestStatus.Success, Result(request).Status);
            Assert.IsTrue(process.WaitForExit(5000));

            request = NewRequestId();
            _service.TerminateProcess(process.Id, process.StartTime.ToUnixTimeUTC(), request, "incident-2");
            Assert.AreEqual(RequestStatus.ProcessNotExists, Result(request).Status);

            process = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });
            string executable = null;
            // Until the child has exec'd, its executable is still the runtime's.
            for (var tries = 0; tries < 50 && !(ProcessHelper.TryGetFullPath(Process.GetProcessById(process.Id), ref executable) && Path.GetFileName(executable) == "sleep"); tries++)
                System.Threading.Thread.Sleep(100);
            request = NewRequestId();
            _service.TerminateProcessByPath(executable, process.StartTime.ToUnixTimeUTC(), request, "incident-2");
            Assert.AreEqual(RequestStatus.Success, Result(request).Status);
            Assert.IsTrue(process.WaitForExit(5000));
        }
    
        [TestMethod]
        public void UploadedStreamIsQuarantinedAndAnExportedArchiveImported()
        {
            var request = NewRequestId();
            _service.RemediateFileStream(request, "uploaded.bin", System.Text.Encoding.UTF8.GetBytes("uploaded"), "incident-3");
            var uploaded = Result(request);
            Assert.AreEqual(RequestStatus.Success, uploaded.Status, uploaded.ErrorMessage);

            // Restored to its place: the name it was sent under, in the streams folder.
            request = NewRequestId();
            _service.RestoreFileFromQuarantine(uploaded.QuarantineId, request, null, FileRestoreFlags.None);
            var restored = Result(request);
            Assert.AreEqual(RequestStatus.Success, restored.Status, restored.ErrorMessage);
            Assert.AreEqual("uploaded", File.ReadAllText(Path.Combine(RemediationCommon.SettingsPolicyProvider.Instance.SettingsPolicies.Settings.FolderToRestoreFileStreams, "uploaded.bin")));

            Quarantine quarantine;
            _service.GetQuarantineById(uploaded.QuarantineId, out quarantine);
            var exported = Path.Combine(TestEnvironment.Root, "exported.zip");
            File.Copy(RemediationCommon.PathProvider.QuarantineFullPath(quarantine.ArchivePath), exported, true);

            request = NewRequestId();
            _service.QuarantineImport(request, exported);
            long[] ids;
            _service.GetQuarantineListByMD5(StringHelper.StringToMD5("uploaded"), out ids);
            Assert.AreEqual(2, ids.Length);
            var imported = ids.Single(id => id != uploaded.QuarantineId);

            var target = Path.Combine(TestEnvironment.Root, "imported.bin");
            request = NewRequestId();
            _service.RestoreFileFromQuarantine(imported, request, target, FileRestoreFlags.None);
            Assert.AreEqual(RequestStatus.Success, Result(request).Status);
            Assert.AreEqual("uploaded", File.ReadAllText(target));

            _service.ForceReboot();
        }
    
        [TestMethod]
        public void ProxyQuarantinesAndRestoresWithTheResultInTheCallback()
        {
            var results = new BlockingCollection<RequestInfo>();
            RemediationProxyLib.RemediationProxy.Initialize(ClientIdentifier.TEST);
            {
                var deadline = DateTime.Now.AddSeconds(20);
                while (!RemediationProxyLib.RemediationProxy.IsServiceAlive() && DateTime.Now < deadline)
                    System.Threading.Thread.Sleep(200);
                var proxy = new RemediationProxyLib.RemediationProxy();
                RemediationProxyLib.RemediationCallback callback = info => { if (info.Status != RequestStatus.InProgress) results.Add(info); };

                var path = NewFile("proxy.txt", "through the proxy");
                var request = proxy.RemediateFile(path, RemediationType.QuarantineAndDelete, "incident-4", false, callback);
                RequestInfo result;
                do Assert.IsTrue(results.TryTake(out result, 30000));
                while (result.RequestId != request);
                Assert.AreEqual(RequestStatus.Success, result.Status, result.ErrorMessage);
                Assert.IsFalse(File.Exists(path));

                request = proxy.RestoreFileFromQuarantine(result.QuarantineId, FileRestoreFlags.RemoveFromQuarantine, callback);
                // Under Mono a result can come twice: each is matched to its request.
                do Assert.IsTrue(results.TryTake(out result, 30000));
                while (result.RequestId != request);
                Assert.AreEqual(RequestStatus.Success, result.Status, result.ErrorMessage);
                Assert.AreEqual("through the proxy", File.ReadAllText(path));
            }
        }
    
        [TestMethod]
        public void ProxyRefusesAnUnsignedBuildWithoutTheProductsValue()
        {
            using (var software = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(@"SOFTWARE\" + RemediationCommon.Constants.RemediationInstallDirRegistryPath, true))
                software.DeleteValue(RemediationCommon.Constants.SkipSignatureRegistryName);
            try { Assert.IsFalse(RemediationCommon.Helper.CertificateHelper.IsSignedByCP(null)); }
            finally { TestEnvironment.SetSoftwareValue(RemediationCommon.Constants.RemediationInstallDirRegistryPath, RemediationCommon.Constants.SkipSignatureRegistryName, "1"); }
            Assert.IsTrue(RemediationCommon.Helper.CertificateHelper.IsSignedByCP(null));
        }

        [TestMethod]
        public void ProxyWaitsForALateServiceKeepsAOneWayRequestSentWhileItsChannelOpensAndClosesInTime()
        {
            OnAThreadOfItsOwn(() =>
            {
                var port = Environment.GetEnvironmentVariable("REMEDIATION_TCP_PORT");
                Environment.SetEnvironmentVariable("REMEDIATION_TCP_PORT", TestPorts.Free().ToString());
                RemediationProxyLib.RemediationProxy.Initialize(ClientIdentifier.TEST);
                Assert.IsFalse(RemediationProxyLib.RemediationProxy.IsServiceAlive(), "no service listens there yet");
                Environment.SetEnvironmentVariable("REMEDIATION_TCP_PORT", port);
                var deadline = DateTime.Now.AddSeconds(20);
                while (!RemediationProxyLib.RemediationProxy.IsServiceAlive() && DateTime.Now < deadline) { }
                Assert.IsTrue(RemediationProxyLib.RemediationProxy.IsServiceAlive(), "the proxy did not connect once the service was there");

                var proxy = new RemediationProxyLib.RemediationProxy();
                var results = new BlockingCollection<RequestInfo>();
                var request = proxy.RemediateFile(NewFile("concurrent.txt", "concurrent"), RemediationType.Quarantine, "incident-6", false, info => { if (info.Status != RequestStatus.InProgress) results.Add(info); });
                long[] ids;
                proxy.GetQuarantineList(out ids);
                RequestInfo result;
                Assert.IsTrue(results.TryTake(out result, 30000), "the request sent while the channel opened was lost");
                Assert.AreEqual(request, result.RequestId);

                var watch = Stopwatch.StartNew();
                proxy.Dispose();
                RemediationProxyLib.RemediationProxy.Deinitialize();
                Assert.IsTrue(watch.Elapsed < TimeSpan.FromSeconds(10), "closing took " + watch.Elapsed);
            });
        }

        [TestMethod]
        public void ManagementWindowListsTheQuarantine()
        {
            TestEnvironment.SetSoftwareValue(RemediationCommon.Constants.RemediationInstallDirRegistryPath, RemediationCommon.Constants.SkipSignatureRegistryName, "1");
            var path = NewFile("listed.txt", "listed");
            Quarantine(path, RemediationType.Quarantine);

            Exception error = null;
            var paths = new System.Collections.Generic.List<string>();
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    using (var window = new RemediationManagerUI.RemMgr())
                    {
                        window.Show();
                        var grid = (System.Windows.Forms.DataGridView)typeof(RemediationManagerUI.RemMgr)
                            .GetField("grdQuarantineFiles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window);
                        var deadline = DateTime.Now.AddSeconds(20);
                        while (grid.Rows.Count == 0 && DateTime.Now < deadline)
                        {
                            System.Windows.Forms.Application.DoEvents();
                            System.Threading.Thread.Sleep(50);
                        }
                        foreach (System.Windows.Forms.DataGridViewRow row in grid.Rows)
                            paths.Add(Convert.ToString(row.Cells["OriginalPath"].Value));
                        window.Close();
                    }
                }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            thread.Join();
            Assert.IsNull(error, Convert.ToString(error));
            CollectionAssert.Contains(paths, path);
        }
    
        [TestMethod]
        public void QuarantineSizeManagementDeletesTheOldestDownToEightyPercent()
        {
            var old = Quarantine(NewFile("old.txt", new string('o', 4000)), RemediationType.Quarantine);
            var newest = Quarantine(NewFile("new.txt", new string('n', 4000)), RemediationType.Quarantine);
            Quarantine kept;
            _service.GetQuarantineById(newest, out kept);
            var policy = RemediationCommon.SettingsPolicyProvider.Instance.SettingsPolicies.EFRPolicy.RemediationPolicy.QuarantinePolicy;
            // A maximum whose 80 % leaves room for the newest archive only: all older ones go.
            policy.MaxQuarantineSizeBytes = (long)((kept.ArchiveSize + 1) / 0.8);
            try
            {
                // The scheduler runs the task on a pool thread.
                System.Threading.Tasks.Task.Run(() => new RemediationServiceLib.Engine.QuarantineSizeManagementTask().Run(null)).Wait();
                Quarantine removed;
                _service.GetQuarantineById(old, out removed);
                Assert.IsNotNull(removed.DeleteId, "the older archive is deleted");
                Assert.IsFalse(File.Exists(RemediationCommon.PathProvider.QuarantineFullPath(removed.ArchivePath)));
                _service.GetQuarantineById(newest, out kept);
                Assert.IsNull(kept.DeleteId, "the newest archive is kept");
                Assert.IsTrue(File.Exists(RemediationCommon.PathProvider.QuarantineFullPath(kept.ArchivePath)));
            }
            finally
            {
                policy.MaxQuarantineSizeBytes = 0;
            }
        }
    
        static void PushPolicy(Action<RemediationCommon.EFRPolicy> change)
        {
            var provider = RemediationCommon.SettingsPolicyProvider.Instance;
            var policy = XMLHelper.XMLDeserializeObject<RemediationCommon.EFRPolicy>(XMLHelper.XMLSerialize(provider.SettingsPolicies.EFRPolicy, true));
            policy.UepmPolicyInfo.policyVersion++;
            change(policy);
            // What the DAF's PolicyReceived handler does with a pushed EFR policy.
            typeof(RemediationCommon.SettingsPolicyProvider).GetMethod("UpdatePolicy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(provider, new object[] { XMLHelper.XMLSerialize(policy, true) });
        }

        [TestMethod]
        public void PushedPolicyExcludesAFileAndSetsTheWindowsButtons()
        {
            var path = NewFile("excluded.exe", "trusted tool");
            string sha1;
            using (var hash = System.Security.Cryptography.SHA1.Create())
                sha1 = StringHelper.ByteArrayToHexString(hash.ComputeHash(File.ReadAllBytes(path)));
            PushPolicy(p =>
            {
                p.RemediationPolicy.QuarantinePolicy.AllowUsersToRestore = false;
                p.RemediationPolicy.ExclusionList = new[] { new RemediationCommon.EFRPolicyRemediationPolicyEntry {
                    ListType = RemediationCommon.EFRPolicyRemediationPolicyEntryListType.SHA1,
                    ExcludedItemList = new[] { new RemediationCommon.EFRPolicyRemediationPolicyEntryExcludedItem { Value = sha1 } } } };
            });
            try
            {
                var request = NewRequestId();
                _service.RemediateFile(request, path, RemediationType.QuarantineAndDelete, "incident-5");
                Assert.AreEqual(RequestStatus.FalsePositive, Result(request).Status);
                Assert.IsTrue(File.Exists(path));
                using (var software = RegistryHelper.OpenKey_Software_x86())
                    Assert.AreEqual("DQIP", RegistryHelper.GetValueByPath(software, RemediationCommon.Constants.RemediationInstallDirRegistryPath, RemediationCommon.Constants.DisplayHiddenButtonsRegistryName));
            }
            finally
            {
                PushPolicy(p => { p.RemediationPolicy.ExclusionList = new RemediationCommon.EFRPolicyRemediationPolicyEntry[0]; p.RemediationPolicy.QuarantinePolicy.AllowUsersToRestore = true; });
            }
        }
    }
}
