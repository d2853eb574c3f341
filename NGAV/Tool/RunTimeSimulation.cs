/*
 * Declares an MSTest class whose single test method has an empty body, so the test passes as soon
 * as it runs.
 */
using NGAV.Logging;
using NGAV.Const;
using NGAV.Core.DataAggregation.Records;
using NGAV.Core.Signatures;
using NGAV.Core.Signatures.ParserUnsharedFormat;
using NGAV.Engine.DataAggregation.Process;
using NGAV.Engine.DataAggregation.Records;
using NGAV.Engine.DataAggregation.Tree;
using NGAV.Helpers;
using NGAV.YARA.YARAparser;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json;
using System.IO.Compression;

namespace NGAV.Tool
{
    [TestClass]
    public class RunTimeSimulation
    {
        /// <summary>
        /// With no statements and no assertions, MSTest reports this test as passed.
        /// </summary>
        [TestMethod]
        public void Run()
        {
        }

    }
}
