/*
 * Builds an empty indicator list and a one-entry list holding a rule file path, then ends.
 * ParseFile is not called and nothing is asserted, so the test passes without the file existing.
 */
using NGAV.Logging;
using NGAV.Const;
using NGAV.Core.DataAggregation.Records;
using NGAV.Core.Signatures;
using NGAV.Core.Signatures.ParserUnsharedFormat;
using NGAV.Engine.DataAggregation.Process;
using NGAV.YARA.YARAparser;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json;
using System.Collections.Generic;
using NGAV.Helpers;

namespace NGAV.UnitTests
{
    [TestClass]
    public class UnitTestYaraParser
    {
        [TestMethod]
        public void EvaluteConditionsTast()
        {
           
            var indicators = new List<ParserBaseIndocator>();
            var ruleList = new List<string>();
            ruleList.Add("D:\\Updatability\\complex-rule.yar");
          
        }
       
    }
}
