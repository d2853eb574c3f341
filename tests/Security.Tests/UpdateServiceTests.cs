using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Xml.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelemetryCollector;

namespace Security.Tests
{
    [TestClass]
    public class UpdateServiceTests
    {
        class Service : ZENLAVOUpdateService.ZENLAVOUpdateService
        {
            public void Start() { OnStart(null); }
            public new void Stop() { OnStop(); }
        }

        static readonly string Installer = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Weldevel\\Zenlavo\\Data\\upgrade\\UpgradeZenlavo.exe";

        static void RequestUpdate()
        {
            using (var pipe = new NamedPipeClientStream(".", "ZENLAVOUpdateServicePipe", PipeDirection.InOut))
            {
                pipe.Connect(10000);
                var request = Encoding.UTF8.GetBytes("UPDATE");
                pipe.Write(request, 0, request.Length);
                pipe.Flush();
                pipe.ReadByte();
            }
        }

        static string NextAction(BlockingCollection<XElement> received, params string[] wanted)
        {
            XElement e;
            do Assert.IsTrue(received.TryTake(out e, 20000), "no telemetry for " + string.Join("/", wanted));
            while (Array.IndexOf(wanted, (string)e.Element("Action")) < 0);
            return (string)e.Element("Action") + " " + (string)e.Element("Reason");
        }

        [TestMethod]
        public void UpdateIsRefusedWithoutInstallerOrSignatureAndTheRequestThreadGoesOn()
        {
            var port = TestPorts.Free();
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\WeldeVel\Zenlavo", "ET1", "127.0.0.1:" + port + "/V1");
            var received = new BlockingCollection<XElement>();
            using (var collector = new Collector(port, Path.Combine(TestEnvironment.Root, "et1")))
            {
                collector.Received += received.Add;
                collector.Start();
                var service = new Service();
                service.Start();
                try
                {
                    if (File.Exists(Installer))
                        File.Delete(Installer);
                    RequestUpdate();
                    Assert.AreEqual("ZAUS_UpdateFileMissing FileNotFound", NextAction(received, "ZAUS_UpdateFileMissing", "ZAUS_InstallerExecuted"));

                    Directory.CreateDirectory(Path.GetDirectoryName(Installer));
                    File.WriteAllText(Installer, "not a signed installer");
                    RequestUpdate();
                    Assert.AreEqual("ZAUS_CertificateIsInvalid CertErr", NextAction(received, "ZAUS_CertificateIsInvalid", "ZAUS_InstallerExecuted"));
                }
                finally
                {
                    File.Delete(Installer);
                    service.Stop();
                }
            }
        }
    }
}
