/*
 * Checks that running the signature parser test creates exactly one new signature info JSON file
 * for each checked signature in Constants.ForensicsEventDirecotry. It counts matching files
 * recursively before and after SignaturesParserCheck, asserts the difference, then deletes the
 * folders of the newest files.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NGAV.Const;
using System;
using System.IO;
using System.Linq;

namespace NGAV.UnitTests
{
    [TestClass]
    public class UnitTestGenerateJsonAfterMatching
    {
        [TestMethod]
        public void ValidateCreationOfMatchingInfoJson()
        {
            int originalSignatureInfoFilesCount = 0;
            int SignatureInfoFilesCountAfterCreation = 0;
            DirectoryInfo directory = new DirectoryInfo(Constants.ForensicsEventDirecotry);
            UnitTestEvaluateSignatures UnitTestEvaluateSignatures = new UnitTestEvaluateSignatures();
            // Sorted by creation time so the newest files sit at the end of the array, which the
            // cleanup loop relies on.
            FileInfo[] signatruesInfoFiles = directory.GetFiles(Constants.SignatureInfojson, SearchOption.AllDirectories).OrderBy(time => time.CreationTime).ToArray();
            if (signatruesInfoFiles != null)
                originalSignatureInfoFilesCount = signatruesInfoFiles.Length;
            /*Validate almost for one signature in directory that json creation is working in case of match occuring*/
            try
            {
                // Parser failures are printed and swallowed, so the test then fails only through
                // the count assertion.
                UnitTestEvaluateSignatures.SignaturesParserCheck();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            signatruesInfoFiles = directory.GetFiles(Constants.SignatureInfojson, SearchOption.AllDirectories).OrderBy(time => time.CreationTime).ToArray();
            if (signatruesInfoFiles != null)
                SignatureInfoFilesCountAfterCreation = signatruesInfoFiles.Length;
            // Example: 5 files before and 3 checked signatures require 8 afterwards; the cleanup
            // below runs only if this passes.
            Assert.AreEqual(originalSignatureInfoFilesCount, SignatureInfoFilesCountAfterCreation - UnitTestEvaluateSignatures.numberOfCheckedSignatures);

            //clear all created json files in directory 
            for (int i = 1; i <= UnitTestEvaluateSignatures.numberOfCheckedSignatures; i++)
            {
                try
                {

                    // Removes the parent of each new file's folder with everything in it; for 8
                    // files and 3 signatures that is indexes 7, 6 and 5, and errors are ignored.
                    Directory.Delete(signatruesInfoFiles[signatruesInfoFiles.Length - i].Directory.Parent.FullName, true);
                }
                catch (Exception) { }
            }
        }
    }
}
