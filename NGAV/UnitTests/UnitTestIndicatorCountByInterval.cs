/*
 * Checks that Count tracks hits per process key and starts again once its interval has passed.
 * SetInfo adds a hit for a record, and GetCount reads the current hits by PidCreationTime. The
 * sleeps place hits at about 0, 2, 4 and 8 seconds, and the asserts expect a key's count to fall
 * back to 1 once three seconds have passed since its first counted hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NGAV.Core.DataAggregation.Records;
using NGAV.Core.Signatures;
using NGAV.Core.Signatures.ParserUnsharedFormat;
using System.Threading;
using NGAV.Core.Settings.Types.Specific;


namespace NGAV.UnitTests
{
    [TestClass]
    public class UnitTestIndicatorCountByInterval
    {
        [TestMethod]
        public void EvaluateCounterResetByInterval()
        {
            List<RecordPs> psRecords = new List<RecordPs>();

            NGAV.Core.Signatures.ParserUnsharedFormat.Count count = new NGAV.Core.Signatures.ParserUnsharedFormat.Count();
            // With the sleeps below, the asserts treat this interval as three seconds.
            count.interval = 3;

            // Pids 100 and 112 give two separate counter keys; the second record names the first
            // as parent.
            psRecords.Add(EfrPsRecord(100, 12312440, 0, @"c:\appdata\winword.exe", @"", "dssadasdasdas", "", 101, 0, (int)OperationTypes.PsCreate));
            psRecords.Add(EfrPsRecord(112, 12312440, 0, @"c:\appdata\vssadmin.exe", "deleteshadows", "", "", 100, 12312440, (int)OperationTypes.PsCreate));

            count.SetInfo(psRecords[0], "info");
            count.SetInfo(psRecords[0], "info");
            // Two hits at about t=0 for pid 100.
            Assert.AreEqual(2, count.GetCount(psRecords[0].PidCreationTime));

            Thread.Sleep(TimeSpan.FromSeconds(2));
            count.SetInfo(psRecords[1], "info");
            count.SetInfo(psRecords[1], "info");

            Thread.Sleep(TimeSpan.FromSeconds(2));
            count.SetInfo(psRecords[1], "info");

            // Pid 112 was hit twice at about t=2 and once at about t=4, within three seconds of
            // its first hit, giving 3.
            Assert.AreEqual(3, count.GetCount(psRecords[1].PidCreationTime));
            
            count.SetInfo(psRecords[0], "info");
            // At about t=4, four seconds have passed since pid 100 started counting, so this hit
            // starts a new count of 1.
            Assert.AreEqual(1, count.GetCount(psRecords[0].PidCreationTime));
            count.SetInfo(psRecords[0], "info");

            count.SetInfo(psRecords[0], "info");
            
            // Two more hits right away bring pid 100 to 3.
            Assert.AreEqual(3, count.GetCount(psRecords[0].PidCreationTime));

            Thread.Sleep(TimeSpan.FromSeconds(4));
            count.SetInfo(psRecords[0], "info");
            count.SetInfo(psRecords[1], "info");

            // After the four-second sleep, at about t=8, both keys are past their window, so each
            // new hit restarts its count at 1.
            Assert.AreEqual(1, count.GetCount(psRecords[0].PidCreationTime));
            Assert.AreEqual(1, count.GetCount(psRecords[1].PidCreationTime));

        }

        //  Efr Record Recorder
        public RecordPs EfrPsRecord(int pid, long creationTime, long opTime, string path, string args, string md5,
                                    string signer, int pPid, long pCreationTime, int operation)
        {
            RecordPs recordPs = new RecordPs(pid, creationTime, opTime, path, args, md5, signer, pPid, pCreationTime, operation);
            return recordPs;
        }
    }
}
