// Plays the part of the native agent that hosts the detection engine: it creates EntryPoint,
// passes a callback that prints each incident, starts the engine, feeds the events of a file
// through FeedProvider (and the backup component's triggers), waits for them to be handled and
// stops.
//
//   mono NGAVExample.exe <events file>
//
// Events file, one record a line, tab-separated ("#" starts a comment):
//   ps        pid  creationTime  parentPid  parentCreationTime  operation(17 started, 18 stopped)  path  args  md5  signer
//   file      pid  creationTime  opMask(2 create, 16 write, 256 rename, 512 delete)  path  newPath
//   reg       pid  creationTime  opMask(2 set value, 1024 create key)  key  value  oldData  newData
//   net       pid  creationTime  action(7 GET, 9 POST)  url  destIP  destPort
//   external  pid  creationTime  trigger(1 ranking, 2 decoy files modified, 3 MBR)
using System;
using System.IO;
using System.Linq;
using System.Threading;
using NGAV.Connectors.ComIntefaces;
using NGAV.Core.ExternalDetection;

namespace NGAVExample
{
    public class Program
    {
        private class PrintingCallback : IEFRCallback
        {
            public void TriggerIncident(string pidCreationTime, string mode, string componentType, string path, string incidentId, string protectionName, string description)
            {
                Console.WriteLine("INCIDENT {0} ({1}, {2}) process {3} {4}: {5} [{6}]", protectionName, mode, componentType, pidCreationTime, path, description, incidentId);
            }
        }

        public static int Main(string[] args)
        {
            var entryPoint = new EntryPoint();
            entryPoint.Init(new PrintingCallback());
            entryPoint.Start();
            var feed = new FeedProvider();
            foreach (var line in File.ReadAllLines(args[0]).Where(line => line.Trim().Length > 0 && !line.StartsWith("#")))
            {
                var f = line.Split('\t').Concat(Enumerable.Repeat(string.Empty, 10)).ToArray();
                int pid = int.Parse(f[1]);
                long creationTime = long.Parse(f[2]);
                long now = DateTime.UtcNow.ToFileTimeUtc();
                switch (f[0])
                {
                    case "ps":
                        feed.EfrPsRecord(pid, creationTime, now, f[6], f[7], f[8], f[9], int.Parse(f[3]), long.Parse(f[4]), int.Parse(f[5]));
                        break;
                    case "file":
                        feed.EfrFileRecord(pid, creationTime, now, long.Parse(f[3]), f[4], f[5]);
                        break;
                    case "reg":
                        feed.EfrRegRecord(pid, creationTime, now, long.Parse(f[3]), f[4], f[5], f[6], f[7]);
                        break;
                    case "net":
                        feed.EfrNetRecord(pid, creationTime, now, int.Parse(f[3]), f[4], 200, string.Empty, "127.0.0.1", 50000, f[5], uint.Parse(f[6]));
                        break;
                    case "external":
                        ExtenralDetectionBackup.AddIndicator(pid, creationTime, now, int.Parse(f[3]));
                        break;
                }
                // The feed is asynchronous: the records go through two queues before the tree.
                Thread.Sleep(50);
            }
            Thread.Sleep(1000);
            entryPoint.Stop();
            // The host ends here; the telemetry thread does not end by itself.
            Environment.Exit(0);
            return 0;
        }
    }
}
