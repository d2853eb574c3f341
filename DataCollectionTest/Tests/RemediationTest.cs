/*
 * Checks that the remediation connector, initialized before each test, returns a quarantine list
 * for a fixed cloud file id. A null list fails the test and an empty list passes; the contents are
 * not checked.
 */
using DataCollection.Connectors;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RemediationServiceContractLib;
using System.Collections.Generic;

namespace DataCollectionTest.Tests
{
    [TestClass]
    public class RemediationTest
    {
        [TestInitialize()]
        public void Init()
        {
            RemediationConnector.Instance.Initialize();
        }

        [TestMethod]
        public void GetQuarantinedFilesTest()
        {
            string cloudInfectedDataFileId = "bc844c6b-9496-40c1-9897-4c0af803ee7f";
            List<Quarantine> result = RemediationConnector.Instance.GetQuarantinedFiles(cloudInfectedDataFileId);

            if (result == null)
            {
                Assert.IsTrue(false);
            }
            Assert.IsTrue(true);
        }


    }
}
