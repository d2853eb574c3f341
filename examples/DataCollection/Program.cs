// Plays the part of the native host of data collection: it creates the entry class, starts it
// (policy files beside DataCollection.dll), pushes a policy file if one is given and a CLI
// command, stays started until its input ends (Enter), so the on-event tasks collect what is
// written meanwhile, stops (which waits for the collection), and prints what the upload server got.
//
//   mono DataCollectionExample.exe <upload folder> <cli command> [policy file]
//
// The CLI command is "dest:kind:file": dest za or sba, kind dump or report, file a dump's name,
// a report's folder name, "all", or nothing for the newest.
using System;
using System.IO;
using System.IO.Compression;
using DataCollection.ComInterface;
using DataCollection.Engine;

namespace DataCollectionExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            IDataCollectionEntryPoint entryPoint = new DataCollectionEntryPoint();
            entryPoint.Start();
            if (args.Length > 2)
                entryPoint.PushPolicy(File.ReadAllText(args[2]));
            entryPoint.PushCliCommand(args[1]);
            Console.ReadLine();
            entryPoint.Stop();

            foreach (var upload in Directory.Exists(args[0]) ? Directory.GetFiles(args[0], "*.zip", SearchOption.AllDirectories) : new string[0])
            {
                Console.WriteLine("Uploaded {0}:", upload);
                using (var zip = ZipFile.OpenRead(upload))
                    foreach (var entry in zip.Entries)
                        Console.WriteLine("  {0} ({1} bytes)", entry.FullName, entry.Length);
            }
            return 0;
        }
    }
}
