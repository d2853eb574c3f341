/*
 * Drives the engine end to end with synthetic events and checks how many signature rules fire. It
 * cleans the execution tree, zeroes the signature match counter and starts the engine. It then
 * builds process, file, registry and network records and enqueues them on the engine's record
 * queue. After a fixed wait it compares the match counter with the expected count. Records refer
 * to each other through pid and creation-time pairs, and the Efr helpers only forward their
 * arguments to the record constructors.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NGAV.Core;
using NGAV.Core.DataAggregation;
using NGAV.Core.DataAggregation.Records;
using NGAV.Core.Settings.Types.Specific;
using NGAV.Core.Signatures;
using NGAV.Engine.DataAggregation.Tree;
using System;
using System.Collections.Generic;
using System.Threading;

namespace NGAV.UnitTests
{
    [TestClass]
    public class UnitTestEvaluateSignatures
    {
        static Type _source = typeof(UnitTestEvaluateSignatures);
        /// <summary>
        /// Expected number of rule matches; set at the start of the test and readable afterwards
        /// through the public getter.
        /// </summary>
        public int numberOfCheckedSignatures { get; private set; }

        [TestMethod]
        public void SignaturesParserCheck()
        {
			numberOfCheckedSignatures = 4;
			// The tree is cleaned and the counter zeroed before Start, so matches left over from
			// an earlier test in the same process do not count here.
			TreeExecution.Instance.Clean();
            Signatures.Instance.RuleMatchCount = 0;
            Core.Engine.Instance.Start();

            List<RecordPs> psRecords = new List<RecordPs>();
            List<RecordFile> fileRecords = new List<RecordFile>();
            List<RecordReg> regRecords = new List<RecordReg>();
            List<RecordNetwork> netwokrRecords = new List<RecordNetwork>();
            


            // Process 1 with creation time 1 and no parent; its file record has op mask 2 on an
            // .hta path.
            psRecords.Add(EfrPsRecord(1,
                1, 0, @"", "", "1", "Image not signed", 0, 0, (int)OperationTypes.PsCreate));
            fileRecords.Add(EfrFileRecord(1, 1, 0, 2, @"C:\Windows\System32\mshta.hta", ""));

            // Parent pid 1 and parent creation time 1 point at the record above; the network
            // record for this pid uses action 10 and port 80 on both sides.
            psRecords.Add(EfrPsRecord(2,
                2, 0, @"C:\Windows\System32\mshta.exe", @"C:\Windows\System32\mshta.hta", "2", "Microsoft Corporation", 1, 1, (int)OperationTypes.PsCreate));
            netwokrRecords.Add(EfrNetRecord(2, 2, 0, 10, "api.blockcypher.com", 0, "", "", 80, "", 80));
 
           // Process 11 is named as parent, with creation time 11, by the cmd.exe record and the
           // three reg.exe records that follow.
           psRecords.Add(EfrPsRecord(11,
                11, 0, @"", "", "", "Image not signed", 0, 0, (int)OperationTypes.PsCreate));

            psRecords.Add(EfrPsRecord(22,
                22, 0, @"C:\Windows\System32\cmd.exe", @"", "", "Microsoft Corporation", 11, 11, (int)OperationTypes.PsCreate));
            psRecords.Add(EfrPsRecord(33,
                33, 0, @"C:\Windows\System32\reg.exe", @"", "", "Microsoft Corporation", 11, 11, (int)OperationTypes.PsCreate));
            psRecords.Add(EfrPsRecord(44,
                44, 0, @"C:\Windows\System32\reg.exe", @"", "", "Microsoft Corporation", 11, 11, (int)OperationTypes.PsCreate));
            psRecords.Add(EfrPsRecord(55,
                55, 0, @"C:\Windows\System32\reg.exe", @"", "", "Microsoft Corporation", 11, 11, (int)OperationTypes.PsCreate));


            // Registry record for pid 444 with op mask 0x0400; its process-create record, which
            // follows, names pid 1 as parent.
            regRecords.Add(EfrRegRecord(444, 444, 0, 0x0400, @"software\vb and vba program settings\l!nk\1", @"0", @"", "4cb11e07"));
            psRecords.Add(EfrPsRecord(444,
                444, 0, @"", "", "", "Image not signed", 1, 1, (int)OperationTypes.PsCreate));

            fileRecords.Add(EfrFileRecord(444, 444, 0, 2, @"c:\users\admin\appdata\roaming\com6.{c}\off.c", ""));

             // Process 777 has two file records, each with op time 2 and op mask 2.
             psRecords.Add(EfrPsRecord(777,
                777, 0, @"", "", "", "Image not signed", 0, 0, (int)OperationTypes.PsCreate));
            fileRecords.Add(EfrFileRecord(777, 777, 2, 2, @"c:\users\jdoe\appdata\roaming\us7da-a8ftz-tztrt-rzzta.html", ""));
            fileRecords.Add(EfrFileRecord(777, 777, 2, 2, @"c:\users\jdoe\appdata\roaming\us8da-a8ftz-tztrt-rzztk", ""));

            //Enqueue all events... 
            regRecords.ForEach(recReg => Core.Engine.Instance.RecordsQueue.Enqueue(recReg));
            // The registry records were queued just before this line, so the registry event for
            // 444 enters the queue ahead of every process-create record; network and file records
            // come last.
            psRecords.ForEach(recPs => Core.Engine.Instance.RecordsQueue.Enqueue(recPs));
            netwokrRecords.ForEach(recNet => Core.Engine.Instance.RecordsQueue.Enqueue(recNet));
            fileRecords.ForEach(recFile => Core.Engine.Instance.RecordsQueue.Enqueue(recFile));

            // The engine consumes the queue asynchronously; this fixed ten-second pause is the
            // only synchronization before the counter is read.
            Thread.Sleep(TimeSpan.FromSeconds(10));

            // If processing has not finished within the wait, the counter can be lower than
            // expected and the test fails.
            Assert.AreEqual(numberOfCheckedSignatures, Signatures.Instance.RuleMatchCount);
        }

        //  Efr Record Recorder
        public RecordPs EfrPsRecord(int pid, long creationTime, long opTime, string path, string args, string md5,
                                    string signer, int pPid, long pCreationTime, int operation)
        {
            // Argument order matches the RecordPs constructor exactly; the helper adds no defaults
            // or checks.
            RecordPs recordPs = new RecordPs(pid, creationTime, opTime, path, args, md5, signer, pPid, pCreationTime, operation);
            return recordPs;
        }

        public RecordReg EfrRegRecord(int pid, long creationTime, long opTime, long opMask, string key, string value,
                                      string oldData, string newData)
        {
            RecordReg recordReg = new RecordReg(pid, creationTime, opTime, opMask, key, value, oldData, newData);
            return recordReg;
        }

        public RecordFile EfrFileRecord(int pid, long creationTime, long opTime, long opMask, string path, string newPath)
        {
            RecordFile recordFile = new RecordFile(pid, creationTime, opTime, opMask, path, newPath);
            return recordFile;
        }

        public RecordNetwork EfrNetRecord(int pid, long creationTime, long opTime, int action, string url, uint responseStatusCode, string referer,
                                         string srcIP, uint srcPort, string destIP, uint destPort)
        {
            // Port and status code are uint, so callers pass non-negative literals.
            RecordNetwork recordNetwork = new RecordNetwork(pid, creationTime, opTime, action, url, responseStatusCode, referer, 
                                                            srcIP, srcPort, destIP, destPort);
            return recordNetwork;
        }
    }
}
