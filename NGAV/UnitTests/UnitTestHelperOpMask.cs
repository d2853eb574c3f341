/*
 * Checks, without starting the engine, how numeric op masks on records appear as strings and how
 * HelperOpMask compares and validates them. The asserts expect file mask 256 to read "rename", and
 * both file mask 512 and registry mask 1 to read "delete".
 */
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NGAV.Core;
using NGAV.Core.Settings.Types.Specific;
using NGAV.Core.DataAggregation.Records;
using NGAV.Helpers;

namespace NGAV.UnitTests
{
    [TestClass]
    public class UnitTestHelperOpMask
    {
        [TestMethod]
        public void EvaluateHelperOpMaskFunctionallity()
        {
            List<RecordFile> recordsFiles = new List<RecordFile>();
            List<RecordReg> recordsReg = new List<RecordReg>();

            // Both records carry mask 256 but different paths, so IsMatched is given two equal
            // mask strings.
            recordsFiles.Add(EfrFileRecord(100, 12312440, 1505814259, 256, @"c:\startup\myDoc.doc", @"c:\startup\myDoc.doc.encrypted1"));
            recordsFiles.Add(EfrFileRecord(100, 12312440, 1505814259, 256, @"c:\startup\myDoc.docx", @"c:\startup\myDoc.docx.encrypted1"));
            recordsFiles.Add(EfrFileRecord(100, 12312440, 1505814259, 512, @"c:\startup\myDoc.mp3", ""));
            
            // Registry mask 1 is expected to read "delete"; mask 0 in the next record is expected
            // to fail IsValidRegOpMask.
            recordsReg.Add(EfrRegRecord(100, 12312440, 1505814259, 1, @"123", @"4", @"52", ""));
            recordsReg.Add(EfrRegRecord(100, 12312440, 1505814259, 0, @"123", @"4", @"52", ""));

            // Compares the OpMask strings of the two records, not the records themselves.
            Assert.IsTrue(HelperOpMask.IsMatched(recordsFiles[0].OpMask, recordsFiles[1].OpMask));
            Assert.AreEqual("rename", recordsFiles[0].OpMask);
            Assert.AreEqual("delete", recordsFiles[2].OpMask);
            Assert.AreEqual("delete", recordsReg[0].OpMask);
            Assert.IsFalse(HelperOpMask.IsValidRegOpMask(recordsReg[1].OpMask));

            // Mask 256 on a file record is expected to be a valid file op mask.
            Assert.IsTrue(HelperOpMask.IsValidFileOpMask(recordsFiles[0].OpMask));

        }

        //  Efr Record Recorder
        public RecordFile EfrFileRecord(int pid, long creationTime, long opTime, long opMask, string path, string newPath)
        {
            RecordFile recordFile = new RecordFile(pid, creationTime, opTime, opMask, path, newPath);
            return recordFile;
        }

        public RecordReg EfrRegRecord(int pid, long creationTime, long opTime, long opMask, string key, string value,
                              string oldData, string newData)
        {
            RecordReg recordReg = new RecordReg(pid, creationTime, opTime, opMask, key, value, oldData, newData);
            return recordReg;
        }
    }
}
