using System;
using System.Collections.Concurrent;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Tasks;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Telemetry;
using Telemetry.Core;
using Telemetry.Core.Tasks;
using TelemetryCollector;

namespace Security.Tests
{
    enum TestTelemetryType { Event = 23990 }

    [TestClass]
    public class TelemetryTests
    {
        static readonly object Serial = new object();

        static Collector StartCollector(int port, BlockingCollection<XElement> received)
        {
            var collector = new Collector(port, Path.Combine(TestEnvironment.Root, "collector"));
            collector.Received += received.Add;
            collector.Start();
            return collector;
        }

        /// <summary>
        /// The first send attempt with the wanted result (events other parts queued may go first).
        /// </summary>
        static TelemetryResult PostAndWait(Action post, TelemetryResult wanted)
        {
            var results = new BlockingCollection<TelemetryResult>();
            EventHandler<EPTelemetry.RequestSentEventArgs> handler = (s, e) => results.Add(e.Result);
            EPTelemetry.Instance.RequestSent += handler;
            try
            {
                post();
                TelemetryResult result;
                do Assert.IsTrue(results.TryTake(out result, 30000), "no send attempt with " + wanted);
                while (result != wanted);
                return result;
            }
            finally
            {
                EPTelemetry.Instance.RequestSent -= handler;
            }
        }

        static long StoredCount()
        {
            return System.Threading.Tasks.Task.Run(() => CountStored()).Result;
        }

        static long CountStored()
        {
            var persistent = typeof(EPTelemetry).GetField("_telemetryTask", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(EPTelemetry.Instance);
            var db = persistent.GetType().GetField("_db", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(persistent);
            var folder = (string)db.GetType().GetField("_directory", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(db);
            var file = Path.Combine(Environment.ExpandEnvironmentVariables(folder), Process.GetCurrentProcess().ProcessName + ".sdf");
            using (var connection = new SqlCeConnection("Data Source = " + file))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = "SELECT COUNT(*) FROM [OfflineTelemetry]";
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        [TestMethod]
        public void SentEventArrivesWithTheFieldsTheCodeSet()
        {
            lock (Serial)
            {
                var port = TestPorts.Free();
                TestEnvironment.SetSoftwareValue(@"WeldeVelRW\Endpoint Security\Telemetry", "URL", "http://127.0.0.1:" + port + "/");
                var received = new BlockingCollection<XElement>();
                using (StartCollector(port, received))
                {
                    PostAndWait(() => EPTelemetry.Instance.PostTelemetry(TestTelemetryType.Event, metaData1: "meta", strField6: "six", intField2: 7), TelemetryResult.Success);

                    XElement request;
                    do Assert.IsTrue(received.TryTake(out request, 5000));
                    while ((string)request.Element("meta_data1") != "meta");
                    Assert.AreEqual("23990", (string)request.Element("type"));
                    Assert.AreEqual("meta", (string)request.Element("meta_data1"));
                    Assert.AreEqual("six", (string)request.Element("str_field6"));
                    Assert.AreEqual("7", (string)request.Element("int_field2"));
                    Assert.AreEqual("2.0", (string)request.Element("protocol_version"));
                    var organization = (string)request.Element("organizational_identifier") ?? "";
                    var client = (string)request.Element("unique_client");
                    Assert.AreEqual(CryptoHelper.CalculateHMACMD5("<HMAC_KEY>", organization + "_" + client), (string)request.Element("hmac"));
                    Assert.AreEqual(StringHelper.StringToMD5(Environment.MachineName), (string)request.Element("str_field2"));
                    Assert.IsTrue(Math.Abs(DateTime.UtcNow.ToUnixTime() - (long)request.Element("int_field1")) < 120);
                }
            }
        }

        [TestMethod]
        public void EventSentWhileCollectorIsDownIsStoredThenDeliveredByTheRetryTask()
        {
            lock (Serial)
            {
                var port = TestPorts.Free();
                TestEnvironment.SetSoftwareValue(@"WeldeVelRW\Endpoint Security\Telemetry", "URL", "http://127.0.0.1:" + port + "/");
                var before = StoredCount();

                PostAndWait(() => EPTelemetry.Instance.PostTelemetry(TestTelemetryType.Event, strField7: "offline"), TelemetryResult.NetIoFailure);
                Assert.IsTrue(StoredCount() > before);

                var received = new BlockingCollection<XElement>();
                using (StartCollector(port, received))
                {
                    var persistent = typeof(EPTelemetry).GetField("_telemetryTask", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(EPTelemetry.Instance);
                    var task = (ScheduledTask)persistent.GetType().GetField("_task", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(persistent);
                    // The scheduler runs the task on a pool thread.
                    System.Threading.Tasks.Task.Run(() => task.Run(task.state)).Wait();

                    XElement request;
                    do Assert.IsTrue(received.TryTake(out request, 5000));
                    while ((string)request.Element("str_field7") != "offline");
                    Assert.AreEqual(0, StoredCount());
                }
            }
        }
    
        [TestMethod]
        public void PeriodicTaskSendsOnEachPeriodUntilRemoved()
        {
            lock (Serial)
            {
                var port = TestPorts.Free();
                TestEnvironment.SetSoftwareValue(@"WeldeVelRW\Endpoint Security\Telemetry", "URL", "http://127.0.0.1:" + port + "/");
                var received = new BlockingCollection<XElement>();
                using (StartCollector(port, received))
                {
                    var task = new PeriodicTelemetryTask("test ping", TestTelemetryType.Event, TimeSpan.FromMilliseconds(300),
                        new TelemetryData(TestTelemetryType.Event) { strField8 = "periodic" });
                    Scheduler.instance.ScheduleTask(task);
                    XElement request;
                    Assert.IsTrue(received.TryTake(out request, 5000));
                    Assert.IsTrue(received.TryTake(out request, 5000));
                    Assert.AreEqual("periodic", (string)request.Element("str_field8"));

                    Scheduler.instance.RemoveTask(task, false);
                    System.Threading.Thread.Sleep(700);
                    while (received.TryTake(out request)) { }
                    System.Threading.Thread.Sleep(1000);
                    Assert.AreEqual(0, received.Count);
                }
            }
        }
    }
}
