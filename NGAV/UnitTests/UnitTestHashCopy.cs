/*
 * Feeds the engine seven process-create records and expects a single signature match. All but one
 * use pid 2, the argument "HashCopy" and parent 5, and they vary the image path and signer. The
 * paths include user folders, System32, the temp path and the drive root. The test uses the same
 * reset, start, enqueue and fixed-wait sequence as the signatures test.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NGAV.Core;
using NGAV.Core.DataAggregation;
using NGAV.Core.Settings.Types.Specific;
using NGAV.Core.Signatures;
using NGAV.Core.DataAggregation.Records;
using NGAV.Engine.DataAggregation.Tree;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System;

namespace NGAV.UnitTests
{
    [TestClass]
    public class UnitTestHashCopy
    {
        // Will Copy on C:\Windows\System32 to C:\Users or will Copy to C:\ is suspecious. 
        [TestMethod]
        public void CheckHashCopySuspiciousEvent()
        {
            // Reset before Start so that earlier tests' tree entries and matches do not add to the
            // single match expected below.
            TreeExecution.Instance.Clean();
            Signatures.Instance.RuleMatchCount = 0;
            Core.Engine.Instance.Start();

            // Pid 2 repeats with creation times 1 to 6, so each record forms its own pid and
            // creation-time pair; all six name parent pid 5 with creation time 5, and no record
            // for that parent is queued here.
            List<RecordPs> psRecords = new List<RecordPs>{                
                EfrPsRecord(1, 1, 0,        @"C:\Users\hash.exe", @"", "1",
                    @"Image not signed", 0, 0, (int)OperationTypes.PsCreate),
                EfrPsRecord(2, 1, 0,        @"C:\Users\admin\hashaa.exe", "HashCopy", "1",
                    @"", 5, 5, (int)OperationTypes.PsCreate),
                EfrPsRecord(2, 2, 0,        @"C:\Windows\System32", "HashCopy", "1",
                    @"Microsoft Corporation", 5, 5, (int)OperationTypes.PsCreate),
                EfrPsRecord(2, 3, 0,        @"C:\Windows\System32", "HashCopy", "5",
                    @"", 5, 5, (int)OperationTypes.PsCreate),
                EfrPsRecord(2, 4, 0,        System.IO.Path.GetTempPath(), "HashCopy", "1",
                    @"", 5, 5, (int)OperationTypes.PsCreate),
                EfrPsRecord(2, 5, 0,        @"C:\Users\hashaa.exe", "HashCopy", "1",
                    @"", 5, 5, (int)OperationTypes.PsCreate),
                EfrPsRecord(2, 6, 0,        @"C:\hash.exe", "HashCopy", "1",
                    @"", 5, 5, (int)OperationTypes.PsCreate)
            };


            // Enqueue all events... 
            psRecords.ForEach(recPs => Core.Engine.Instance.RecordsQueue.Enqueue(recPs));
            // Seven-second fixed wait for the engine thread before reading the counter.
            Thread.Sleep(TimeSpan.FromSeconds(7));

            // Exactly one of the seven records is expected to match a rule.
            Assert.AreEqual(1, Signatures.Instance.RuleMatchCount);
        }

        //  Efr Record Recorder
        public RecordPs EfrPsRecord(int pid, long creationTime, long opTime, string path, string args, string md5,
                                string signer, int pPid, long pCreationTime, int operation)
        {
            // Plain pass-through to the RecordPs constructor.
            RecordPs recordPs = new RecordPs(pid, creationTime, opTime, path, args, md5, signer, pPid, pCreationTime, operation);
            return recordPs;
        }
    }
}
