/*
 * Integration tests for the collectors. Each one builds filter objects, creates a folder under
 * c:\test named by a new GUID, runs Collect into it, deletes the folder and asserts the returned
 * flag. They rely on machine state: a logs directory under ProgramData, event.db files at fixed
 * GUID paths, and for the CLI test a running engine kept alive for an hour.
 */
using DataCollection.Connectors;
using DataCollection.Const;
using DataCollection.Data;
using DataCollection.Engine;
using DataCollection.Entities.DataCollectionTypes;
using DataCollection.Helper;
using DataCollection.Parsers;
using DataCollection.Settings;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace DataCollectionTest.Tests
{
    [TestClass]
    public class DataTypesTest
    {

        [TestMethod]
        public void DataTypeLogTest()
        {
            GenericFile gv = new GenericFile();
            gv.Path = @"C:\programData\WeldeVel\Logs";
            gv.ExcludedFile = new List<string>();
            gv.ExcludedFile.Add(@"efrsal.+");
            gv.IsDirectory = true;

            string baseDir = @"c:\test";
            // A new GUID per run keeps repeated or parallel runs out of each other's folders; the
            // delete just before creating it clears anything left over.
            string testDir = Path.Combine(baseDir, Guid.NewGuid().ToString());
            IOHelper.DeleteFolder(testDir);
            Directory.CreateDirectory(testDir);

            GenericInfo dtLogTestInfo = new GenericInfo(gv);
            var result = dtLogTestInfo.Collect(testDir);

            // Cleanup runs before the assert, so the folder is removed even when Collect returns
            // false, though not when it throws.
            IOHelper.DeleteFolder(testDir);

            Assert.IsTrue(result);
        }

        [TestMethod]
        public void DataTypeEfrReportTest()
        {

            // Every filter list stays empty, so nothing is filtered by extension, trigger,
            // reputation or name, in contrast to the next test.
            ForensicsReport report = new ForensicsReport();
            report.IncludedFilesByExtentions = new List<string>();
            report.ExcludedTriggers = new List<TriggerType>();
            report.IncludedFilesByReputation = new List<Reputation>() ;
            report.ExcludedFile = new List<String>();

            // Replaces Info on the shared singleton, so this policy remains in effect for any
            // later test in the same process.
            Policy.Instance.Info = new ParserDcPolicy();
            Policy.Instance.Info.ObfuscationTypes = new List<ObfuscationTypes>();
            Policy.Instance.Info.ObfuscationTypes.Add(ObfuscationTypes.UN);
            Policy.Instance.Info.ObfuscationTypes.Add(ObfuscationTypes.MN);
            Policy.Instance.Info.ObfuscationTypes.Add(ObfuscationTypes.DN);

            string baseDir = @"c:\test";
            string eventFilePath = @"c:\test\0F9BD956-1263-43E2-B811-5111F30DAE5E\event.db";
            string testDir = Path.Combine(baseDir, Guid.NewGuid().ToString());
            IOHelper.DeleteFolder(testDir);
            Directory.CreateDirectory(testDir);

            DataTypeBase dtTestInfo = new EFRReport(eventFilePath,report);
            var result = dtTestInfo.Collect(testDir);

            IOHelper.DeleteFolder(testDir);

            Assert.IsTrue(result);
        }

        [TestMethod]
        public void DataTypeEfrReporWithtAttackFilesTest()
        {

            // This test does not set Policy.Instance.Info, so it runs with whatever policy an
            // earlier test or load left in the singleton.
            ForensicsReport report = new ForensicsReport();
            report.IncludedFilesByExtentions = new List<string>();
            report.ExcludedTriggers = new List<TriggerType>();
            report.IncludedFilesByReputation = new List<Reputation>();
            report.ExcludedFile = new List<String>();

            report.IncludedFilesByExtentions.Add(".js");
            report.ExcludedTriggers.Add(TriggerType.AB);
            report.IncludedFilesByReputation.Add(Reputation.Malicious);
            report.IncludedFilesByReputation.Add(Reputation.Suspicious);

            string baseDir = @"c:\test";
            string eventFilePath = @"c:\test\484bb817-742e-42a0-96d1-f5e6a6203896\event.db";
            string testDir = Path.Combine(baseDir, Guid.NewGuid().ToString());
            IOHelper.DeleteFolder(testDir);
            Directory.CreateDirectory(testDir);

            DataTypeBase dtTestInfo = new EFRReport(eventFilePath, report);
            var result = dtTestInfo.Collect(testDir);

            IOHelper.DeleteFolder(testDir);

            Assert.IsTrue(result);
        }

        [TestMethod]
        public void CliCollectTest()
        {
            DataCollection.Engine.Engine.Instance.Start();
            DataCollection.Engine.Engine.Instance.CliCommand("za:dump:dadadasdasda.dmp");
            // Keeps the process alive for an hour so the engine can act on the command; nothing is
            // asserted and the engine is not stopped.
            Thread.Sleep(TimeSpan.FromHours(1));
        }
    }
}
