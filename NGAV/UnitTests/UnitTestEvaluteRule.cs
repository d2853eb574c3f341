/*
 * Pushes one hand-built process record into the engine's shared records queue and then blocks the
 * test thread for twenty minutes. Whatever happens to the record happens outside the test. Nothing
 * is asserted, so the test passes when the wait ends unless an exception escapes. Four factory
 * methods take the same parameter lists as the COM feed methods and pass them unchanged, in the
 * same order, to the RecordPs, RecordFile, RecordNetwork and RecordReg constructors.
 */
using System;
using Newtonsoft.Json;
using System.IO.Compression;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NGAV.Engine.DataAggregation.Records;
using System.Threading;
using System.Collections.Generic;
using NGAV.Core.DataAggregation.Records;
using NGAV.Core.Signatures;
using NGAV.Engine.DataAggregation.Process;
using NGAV.YARA.YARAparser;
using NGAV.Const;
using NGAV.Engine.DataAggregation.Tree;
using NGAV.Helpers;
using NGAV.Logging;

namespace NGAV.UnitTests
{
    [TestClass]
    public class UnitTestEvaluteRule
    {
        [TestMethod]
        public void EvaluteRuleTest()
        {            

            List<RecordPs> indicators = new List<RecordPs>();
            // The parent named here, pid 100 with creation time 12312440, is never enqueued by
            // this test, so the record reaches the engine with a parent it has not been given. The
            // md5 and signer are empty strings.
            indicators.Add(EfrPsRecord(112, 12312440, 0, @"c:\appdata\svchosts.exe", "delete shadows", "", "", 100, 12312440, 17));  //Proc 112
               
            // The test writes to Core.Engine.Instance.RecordsQueue and never reads anything back
            // from it or from the engine afterwards.
            indicators.ForEach(recPs => Core.Engine.Instance.RecordsQueue.Enqueue(recPs));
            // The twenty minutes is the whole window the engine gets with the record while the
            // test runs. With no assertion, changing this value changes only the run time, not the
            // outcome.
            Thread.Sleep(TimeSpan.FromMinutes(20));
            
        }

        private bool MatchPsIndicator(RecordBase rec , ProcessExecutionTree processInfo)
        {
            return false;
        }

        /// <summary>
        /// Each factory mirrors the parameter list of the matching IFeedProvider method and returns
        /// a new record built from exactly those values.
        /// </summary>
        public RecordPs EfrPsRecord(int pid,
                                long creationTime,
                                long opTime,
                                string path,
                                string args,
                                string md5,
                                string signer,
                                int pPid,
                                long pCreationTime,
                                int operation)
        {
            RecordPs rec = new RecordPs(pid,
                                        creationTime,
                                        opTime,
                                        path,
                                        args,
                                        md5,
                                        signer,
                                        pPid,
                                        pCreationTime,
                                        operation);
            return rec;
        }

        /// <summary>
        /// Pass-through for file records: the pid and creation time name the process, opTime and
        /// opMask describe the operation on path, and newPath goes into the record alongside it.
        /// </summary>
        public RecordFile EfrFileRecord(int pid,
                                           long creationTime,
                                           long opTime,
                                           long opMask,
                                           string path,
                                           string newPath)
        {
            RecordFile rec = new RecordFile(pid,
                                           creationTime,
                                           opTime,
                                           opMask,
                                           path,
                                           newPath);
            return rec;
        }

        /// <summary>
        /// The argument types match the COM feed signature: action is an int, responseStatusCode
        /// and both ports are uint, and the times are long. The values therefore reach
        /// RecordNetwork with no conversion.
        /// </summary>
        public RecordNetwork EfrNetRecord(int pid,
                                              long creationTime,
                                              long opTime,
                                              int action,
                                              string url,
                                              uint responseStatusCode,
                                              string referer,
                                              string srcIP,
                                              uint srcPort,
                                              string destIP,
                                              uint destPort)
        {
            RecordNetwork rec = new RecordNetwork(pid,
                                                  creationTime,
                                                  opTime,
                                                  action,
                                                  url,
                                                  responseStatusCode,
                                                  referer,
                                                  srcIP,
                                                  srcPort,
                                                  destIP,
                                                  destPort);
            return rec;
        }

        /// <summary>
        /// The key, value, oldData and newData strings go to RecordReg in that order. Swapping any
        /// two of them would still compile, so the order has to be kept by hand.
        /// </summary>
        public RecordReg EfrRegRecord(int pid,
                                          long creationTime,
                                          long opTime,
                                          long opMask,
                                          string key,
                                          string value,
                                          string oldData,
                                          string newData)
        {
            RecordReg rec = new RecordReg(pid,
                                          creationTime,
                                          opTime,
                                          opMask,
                                          key,
                                          value,
                                          oldData,
                                          newData);
            return rec;
        }
    }

}
