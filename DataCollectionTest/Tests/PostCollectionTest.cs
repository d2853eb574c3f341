/*
 * Runs one periodic collection through the PostCollection singleton; the assertion always passes,
 * so the test fails only if the call throws.
 */
using DataCollection.Const;
using DataCollection.Engine;
using DataCollection.Entities;
using DataCollection.Settings;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DataCollectionTest.Tests
{
    [TestClass]
    public class PostCollectionTest
    {
        [TestMethod]
        public void ParserTest()
        {
            PostCollection.Instance.RunPeriodicCollect();

            Assert.IsTrue(true);
        }

      

    }
}
