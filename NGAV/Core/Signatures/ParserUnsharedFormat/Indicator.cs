/*
 * Models a network indicator from a signature: NetIndicatorInfo holds five pattern attributes
 * (HTTP action, URL and referer, port and IP), and NetIndicator wraps it with DataType.Network.
 * CreatePattern compiles each attribute's pattern strings into regexes, as one alternation or one
 * regex per pattern depending on Count.unique. IsValid then checks the compiled result, so
 * CreatePattern must run before IsValid or every attribute looks empty. NetIndicators is the list
 * container for parsed network indicators.
 */
using NGAV.Const;
using NGAV.Core.Exceptions;
using NGAV.Helpers;
using NGAV.Logging;
using System;
using System.Collections.Generic;
using NGAV.Core.DataAggregation.Enrichment;

namespace NGAV.Core.Signatures.ParserUnsharedFormat
{
    // Attribute class: Indicator for Network HTTP<operation>
    public class NetIndicatorHTTPAction : ParserBaseIndicatorAttribue
    {}

    // Attribute class: Indicator for Network HTTP<URL>
    public class NetIndicatorHTTPUrl : ParserBaseIndicatorAttribue
    {}

    // Attribute class: Indicator for Network HTTP<Referer>
    public class NetIndicatorHTTPReferer : ParserBaseIndicatorAttribue
    {}
    

    // Attribute class: Indicator for Network Port(s)
    public class NetIndicatorPort : ParserBaseIndicatorAttribue
    {}

    public class NetIndicatorIp: ParserBaseIndicatorAttribue
    {}

    public class NetIndicatorHTTP
    {
        public NetIndicatorHTTPAction netIndicatorHTTPAction { get; set; }
        public NetIndicatorHTTPUrl netIndicatorHTTPUrl { get; set; }
        public NetIndicatorHTTPReferer netIndicatorHTTPReferer { get; set; }
        public NetIndicatorHTTP()
        {
            netIndicatorHTTPAction = new NetIndicatorHTTPAction();
            netIndicatorHTTPUrl = new NetIndicatorHTTPUrl();
            netIndicatorHTTPReferer = new NetIndicatorHTTPReferer();
        }
    }

    // Indicator info class
    public class NetIndicatorInfo: ParserBaseIndicatorInfo
    {
        public NetIndicatorHTTP netIndicatorHTTP { get; set; }
        public NetIndicatorPort netIndicatorPort { get; set; }
        public NetIndicatorIp netIndicatorIp { get; set; }

        public NetIndicatorInfo()
        {
            // Every attribute is created empty, so CreatePattern and IsValid never meet a null
            // attribute.
            netIndicatorHTTP = new NetIndicatorHTTP();
            netIndicatorPort = new NetIndicatorPort();
            netIndicatorIp = new NetIndicatorIp();
        }

        /// <summary>
        /// Each attribute clears its pattern strings after compiling, so a second call adds no new
        /// regexes.
        /// </summary>
        public override void CreatePattern()
        {
            // Create regex pattern
            netIndicatorHTTP.netIndicatorHTTPAction.CreateRegexPattern(Count.unique);
            netIndicatorHTTP.netIndicatorHTTPReferer.CreateRegexPattern(Count.unique);
            netIndicatorHTTP.netIndicatorHTTPUrl.CreateRegexPattern(Count.unique);
            netIndicatorPort.CreateRegexPattern(Count.unique);
            netIndicatorIp.CreateRegexPattern(Count.unique);
        }

        /// <summary>
        /// Signals failure by throwing; returning normally means the indicator passed.
        /// </summary>
        public override void IsValid()
        {
            // Counts how many of the five attributes compiled at least one regex.
            int counter = 0;
            if (netIndicatorHTTP.netIndicatorHTTPAction.RegexPattens.Count != 0)
            {
                counter++;
            }
            if(netIndicatorHTTP.netIndicatorHTTPReferer.RegexPattens.Count != 0)
            {
                counter++;
            }
            if(netIndicatorHTTP.netIndicatorHTTPUrl.RegexPattens.Count != 0)
            {
                counter++;
            }
            if(netIndicatorPort.RegexPattens.Count != 0)
            {
                counter++;
            }
            if(netIndicatorIp.RegexPattens.Count !=0)
            {
                counter++;
            }
            if(counter == 0)
            {
                throw new IndicatorNotValidException("All_Patterns_Are_Empty");
            }

            // With unique set, only one attribute may carry patterns; for example, URL and port
            // patterns together give a counter of 2 and throw.
            if(Count.unique && counter !=1)
            {
                throw new IndicatorNotValidException("Unique_Attribute_Not_Allowed_In_Multiply_Patterns_Types");
            }
        }

        /// <summary>
        /// Before CreatePattern runs, each attribute prints its patterns as empty, since only
        /// compiled regexes are shown.
        /// </summary>
        public override string ToString()
        {
            return String.Format(@"
                HTTPAction: {0}
                HTTPReferer: {1}
                HTTPUrl: {2}
                Port: {3}
                IP: {4}", netIndicatorHTTP.netIndicatorHTTPAction.ToString(),
                          netIndicatorHTTP.netIndicatorHTTPReferer.ToString(), 
                          netIndicatorHTTP.netIndicatorHTTPUrl.ToString(), 
                          netIndicatorPort.ToString(),
                          netIndicatorIp.ToString());
        }
    }

    // Indicator . Indicator.Info .<Network>
    public class NetIndicator : ParserBaseIndocator
    {
        public NetIndicatorInfo netIndicatorInfo { get; set; }
        public NetIndicator()
        {
            netIndicatorInfo = new NetIndicatorInfo();
            // Records the data kind on the base ParserBaseIndocator so code holding the base type
            // can tell which kind it has.
            IndicatorType = DataType.Network;
        }
    }

    public class NetIndicators
    {
        public List<NetIndicator> netIndicators { get; set; }

        public NetIndicators()
        {
            netIndicators = new List<NetIndicator>();
        }
    }
}
