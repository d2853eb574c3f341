/*
 * Checks SuspiciousEvents.ProcessNameCamouflage against the names in its own dictionary after
 * Initialized fills it. Each dictionary name and the same name preceded by more 'x' characters
 * than its stored number must not be flagged. The name followed by one 'x', and the name with its
 * first two characters swapped, must be flagged.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NGAV.Core.SuspiciousEvent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NGAV.UnitTests
{
    [TestClass]
    public class UnitTestCamouflageTest
    {
        [TestMethod]
        public void CamouflageCheckTest()
        {
            /*This test vlaidating camouflage names detection algorithem */
            SuspiciousEvents.Instance.Initialized();
            SuspiciousEvents suspiciousEvents;
            suspiciousEvents = SuspiciousEvents.Instance;
            Dictionary<string, int> dic = suspiciousEvents.GetDic;
            /* check name with alphabetics colisions */
            var builder = new StringBuilder();
            foreach (string name in dic.Keys)
            {
                int len = dic[name];
                // Runs len + 1 times; for a stored value of 3 the input becomes "xxxx" followed by
                // the name.
                for (int i = 0; i <= len; i++)
                {
                    builder.Append("x");
                }
                builder.Append(name);
                Assert.IsFalse(suspiciousEvents.ProcessNameCamouflage(builder.ToString()));
                Assert.IsFalse(suspiciousEvents.ProcessNameCamouflage(name));
                // Cleared after each name so the next input starts empty.
                builder.Clear();
            }
            /* check name without clolisoins */
            foreach (string name in dic.Keys)
            {
                var len = dic[name];
                builder.Append(name);
                // Example: a name "abc" becomes "abcx", which the method must flag.
                builder.Append("x");
                Assert.IsTrue(suspiciousEvents.ProcessNameCamouflage(builder.ToString()));
                builder.Clear();
            }

            /* check swap alphabetics*/
            foreach (string name in dic.Keys)
            {
                var len = dic[name];
                // The condition is on the stored dictionary value, not on the name's length; only
                // names passing it get the swap case.
                if (len >= 2)
                {
                    builder.Append(name);
                    char charTemp = builder[0];
                    builder[0] = builder[1];
                    builder[1] = charTemp;
                    Assert.IsTrue(suspiciousEvents.ProcessNameCamouflage(builder.ToString()));
                    builder.Clear();
                }
            }
        }
    }
}
