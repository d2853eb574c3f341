/*
 * Checks two reputation lookups for cmd.exe: that its certificate is trusted, and that a lookup by
 * a fixed MD5 hash returns the uncalculated class.
 */
using DataCollection.Connectors;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ReputationProvider.Entities.TC.Enum;

namespace DataCollectionTest.Tests
{
    [TestClass]
    public class ReputationTestcs
    {
        string cmdPath = @"C:\Windows\System32\cmd.exe";
        string cmdMD5 = "5746BD7E255DD6A8AFA06F7C42C1BA41";
        [TestMethod]
        public void HasTrustedCertificateTest()
        {
            if (!ReputationConnector.Instance.Fr.HasTrustedCertificate(cmdPath))
            {
                Assert.IsTrue(false);
            }


            var rep = ReputationConnector.Instance.Fr.GetFileReputation(cmdMD5);

            // Casts the local Reputation.Uncalculated (6) to FileClassification, so the test holds
            // only while both enums give that class the same number.
            if (rep.Classification != (FileClassification)DataCollection.Const.Reputation.Uncalculated)
            {
                Assert.IsTrue(false);
            }
            Assert.IsTrue(true);
        }
    }
}
