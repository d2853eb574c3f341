/*
 * Applies the engine policy and checks Policy exclusions by name: "system" with empty second and
 * third arguments is expected to be excluded, and "Check" is not.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NGAV.Core;
using NGAV.Core.Configuration;
using NGAV.Core.DataAggregation;
using NGAV.Core.DataAggregation.Records;
using NGAV.Core.Settings;
using NGAV.Core.Settings.Types;
using NGAV.Engine.DataAggregation.Tree;
using NGAV.Helpers;

namespace NGAV.UnitTests
{
    [TestClass]
    public class UnitTestPolicyExclution
    {
        [TestMethod]
        public void TestPolicyExclution()
        {
            Core.Engine.Instance.ApplyPolicy();

            Assert.IsTrue(Policy.Instance.IsExcluded("system", "", ""));
            Assert.IsFalse(Policy.Instance.IsExcluded("Check", "", ""));
        }
    }
}
