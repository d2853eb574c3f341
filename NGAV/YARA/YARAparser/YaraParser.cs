/*
 * Turns one YARA-style rule file into a Rule and a list of indicators. ParseFile reads the file,
 * flattens tabs and line breaks to spaces, and uses Constants.RegexRule to take out the rule name
 * and the condition. The condition is split on " and " and " or " into tokens. Each token is
 * classified by HelperYara, and its cleaned text inside the condition is replaced by a fresh GUID.
 * A typed indicator is then built under that GUID, so the finished rule condition refers to
 * indicators by GUID. Malformed input stops the parse with an exception, mostly FormatException.
 */
using NGAV.Core.Signatures.ParserUnsharedFormat;
using NGAV.Const;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NGAV.Logging;
using NGAV.Helper;

namespace NGAV.YARA.YARAparser
{
    class YaraParser
    {
        static Type _source = typeof(YaraParser);

        /// <summary>
        /// SetOperatorCount runs first because it may cut a trailing "&gt; N" off the token. Both
        /// ExtractSignature and the path-or-args lookup then work on the shortened token. A data
        /// type other than Args or Path, including Unknown, throws.
        /// </summary>
        private static ParserBaseIndocator PsIndicator(string indicatorToken, string indicatorID)
        {
            var indicator = new PsIndicator();
            SetOperatorCount(indicator.psIndicatorInfo, ref indicatorToken);
            var signature = ExtractSignature(indicatorToken);
            PsDataType dt = HelperYara.PsDataTypeFromStrToEnum(indicatorToken);

            switch (dt)
            {
                case PsDataType.Args:
                    indicator.psIndicatorInfo.psIndicatorArgs.patterns.Add(signature);
                    break;
                case PsDataType.Path:
                    indicator.psIndicatorInfo.psIndicatorPath.patterns.Add(signature);
                    break;
                default:
                    throw new FormatException(string.Format("Cannot find yara ps DataType: {0} for Indicator: {1}", dt.ToString(), indicatorToken));
            }

            // The name is the GUID chosen in IndicatorFactory, and the uid prefixes it, so a GUID
            // g gives uid "UID_g". The other three factories do the same.
            indicator.name = indicatorID;
            indicator.uid = string.Format("UID_{0}", indicatorID);

            return indicator;
        }

        private static ParserBaseIndocator NetIndicator(string indicatorToken, string indicatorID)
        {
            var indicator = new NetIndicator();
            SetOperatorCount(indicator.netIndicatorInfo, ref indicatorToken);
            var signature = ExtractSignature(indicatorToken);

            // A network signature is added whole as a URL pattern, with no further splitting.
            indicator.netIndicatorInfo.netIndicatorHTTP.netIndicatorHTTPUrl.patterns.Add(signature);

            indicator.name = indicatorID;
            indicator.uid = string.Format("UID_{0}", indicatorID);

            return indicator;
        }

        private static ParserBaseIndocator FileIndicator(string indicatorToken, string indicatorID)
        {
            var indicator = new FileIndicator();
            SetOperatorCount(indicator.fileIndicatorInfo, ref indicatorToken);
            var signature = ExtractSignature(indicatorToken);
            // The signature must split into exactly two comma-separated parts: the name pattern
            // and the op mask, each trimmed. "a, b" gives "a" and "b". A comma inside the pattern
            // makes three parts and throws.
            var split = signature.Split(',');
            if (split.Count() != 2)
            {
                throw new FormatException(string.Format("File yara Indicator: {0}, not have 2 parameters", indicatorToken));
            }

            indicator.fileIndicatorInfo.fileIndicatorName.patterns.Add(split[0].Trim());
            indicator.fileIndicatorInfo.fileIndicatorOpMask = split[1].Trim();

            indicator.name = indicatorID;
            indicator.uid = string.Format("UID_{0}", indicatorID);

            return indicator;
        }

        private static ParserBaseIndocator RegistryIndicator(string indicatorToken, string indicatorID)
        {
            var indicator = new RegIndicator();
            SetOperatorCount(indicator.regIndicatorInfo, ref indicatorToken);
            var signature = ExtractSignature(indicatorToken);
            // The same two-part rule applies to registry signatures, with the key pattern first
            // and the op mask second.
            var split = signature.Split(',');
            if (split.Count() != 2)
            {
                throw new FormatException(string.Format("Regex yara Indicator: {0}, not have 2 parameters", indicatorToken));
            }

            indicator.regIndicatorInfo.regIndicatorKey.patterns.Add(split[0].Trim());
            indicator.regIndicatorInfo.regIndicatorOpMask = split[1].Trim();

            indicator.name = indicatorID;
            indicator.uid = string.Format("UID_{0}", indicatorID);

            return indicator;
        }

        private static string ExtractSignature(string indicatorToken)
        {
            // Group 1 of Constants.ExtractSignature is the signature. A token that does not match
            // throws instead of returning an empty signature.
            Match match = Constants.ExtractSignature.Match(indicatorToken);
            if (!match.Success)
            {
                throw new FormatException(string.Format("Cannot extract yara Indicator info: {0} for Regex: {1}",
                    indicatorToken, Constants.ExtractSignature));
            }

            return match.Groups[1].Value;
        }

        private static void SetOperatorCount(ParserBaseIndicatorInfo indicatorInfo, ref string indicatorToken)
        {
            // The greedy first group takes everything up to the last ">" that is followed by
            // digits. "x > 3" leaves token "x " with its trailing space and sets the count to 3,
            // and "a>1 b>2" leaves "a>1 b" with count 2. Anything after the digits is dropped.
            Match match = Regex.Match(indicatorToken, "^(.+)>[ ]*([0-9]+).*");
            if (!match.Success)
            {
                // With no "> N" the token and the count are left as they were.
                return;
            }

            indicatorToken = match.Groups[1].Value;
            // int.Parse throws OverflowException if the digits exceed int.MaxValue.
            indicatorInfo.Count.number = int.Parse(match.Groups[2].Value);
        }

        private static Rule CreateRule(string ruleName, string condition)
        {
            // The nested "process = { ... }" sets members on the existing process object rather
            // than creating one, so Rule must already hold a non-null process or a
            // NullReferenceException follows.
            return new Rule
            {
                uid = ruleName,

                process =
                {
                    condition = condition,

                    UID = Constants.YaraShared + ruleName,
                    ComponentType = ComponentType.Yara,
                }
            };
        }

        public static void ParseFile(string path, out Rule rule, out List<ParserBaseIndocator> indicators) 
        {
            var content = File.ReadAllText(path);
            // Each tab, LF and CR becomes one space, so a CRLF line end becomes two spaces.
            var singleLine = Regex.Replace(content, "\\t|\\n|\\r", " ");
            var match = Constants.RegexRule.Match(singleLine);
            if (!match.Success)
            {
                throw new FormatException(string.Format("Faild to replace new lines for yara file: {0}, with Regex: {1}",
                    path, Constants.RegexRule));
            }

            // The rule name is lowercased. The condition keeps its case, since its signatures are
            // regular expressions; the prefixes searched for later are lowercase, as written.
            var ruleName = match.Groups[1].Value.ToLower();
            var condition = match.Groups[2].Value;
            Logger.Instance.Log(LogLevel.Info, _source, "Starting parse yara File: {0}, RuleName: {1}, Condition: {2}", path, ruleName, condition);

            // Both results go back to the caller through the out parameters.
            indicators= CreateIndicators(ref condition);
            rule = CreateRule(ruleName, condition);

            if (indicators == null)
            {
                throw new FormatException("After_Finish_Parse_Yara_File_Indicators_List_Is_Null");
            }

            if (rule == null)
            {
                throw new FormatException("After_Finish_Parse_Yara_File_Rules_List_Is_Null");
            }

            // A condition that yields no tokens, such as an empty one, ends here, because
            // RemoveEmptyEntries leaves an empty token list.
            if (indicators.Count == 0)
            {
                throw new FormatException("After_Finish_Parse_Yara_File_Indicators_List_Count_Is_Zero");
            }
        }

        private static List<ParserBaseIndocator> CreateIndicators(ref string condition)
        {
            var indicatorsTokens = GetIndicatorsTokens(condition);
            var indicators = new List<ParserBaseIndocator>();

            foreach (var indicatorToken in indicatorsTokens)
            {
                // Tokens are handled in condition order, and each call may further change
                // condition, which the next call then sees.
                indicators.Add(IndicatorFactory(indicatorToken, ref condition));
            }

            return indicators;
        }

        private static ParserBaseIndocator IndicatorFactory(string indicatorToken, ref string condition)
        {
            var IndicatorType = HelperYara.GetIndicatorType(indicatorToken);
            // CleanIndicator searches a prefix only for Network, File, Registry and Process, and
            // throws for any other type.
            var cleanIndicator = CleanIndicator(indicatorToken, IndicatorType);
            var newUID = Guid.NewGuid().ToString();
            // String.Replace swaps every occurrence. If two tokens clean to the same text, the
            // first token's GUID replaces both, and the second token's GUID is left out of the
            // condition. A count such as "> 2" lies after the cleaned text, so it stays in the
            // condition next to the GUID.
            condition = condition.Replace(cleanIndicator, newUID);

            switch (IndicatorType)
            {
                case DataType.Registry:
                    return RegistryIndicator(indicatorToken, newUID);
                case DataType.File:
                    return FileIndicator(indicatorToken, newUID);
                case DataType.Network:
                    return NetIndicator(indicatorToken, newUID);
                case DataType.Process:
                    return PsIndicator(indicatorToken, newUID);
                default:
                    throw new FormatException(string.Format("Cannot find indicator type for yara Indicator: {0}", cleanIndicator));
            }
        }

        private static List<string> GetIndicatorsTokens(string condition)
        {
            // This pattern matches "or" or "and" as a word between spaces, so words such as
            // "command" or "order" stay whole.
            var conditionSpread = Regex.Replace(condition, "[ ]+(or|and)[ ]+", Environment.NewLine);
            // The split is on Environment.NewLine, which the flattened text no longer contains
            // from the file itself. The earlier match is case-sensitive, so "AND" or "OR" do not
            // split the condition.
            var splitedCondition = conditionSpread.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            return splitedCondition.ToList();
        }


        /// <summary>
        /// Cuts from the first type prefix to the end of the last "/)". In "x process_path(/a/) y"
        /// the prefix is at 2 and "/)" at 17, so the substring starting at 2 with length 17 is
        /// "process_path(/a/)". Text before the prefix, such as an opening bracket, stays out of
        /// the result.
        /// </summary>
        private static string CleanIndicator(string indicator ,DataType dt)
        {
            var prefixPos = -1;
            if (dt == DataType.Network)
            {
                prefixPos = indicator.IndexOf("network.http_");
            }
            else if (dt == DataType.File)
            {
                prefixPos = indicator.IndexOf("filesystem.file_access");
            }
            else if (dt == DataType.Registry)
            {
                prefixPos = indicator.IndexOf("registry.key_access");
            }
            else if (dt == DataType.Process)
            {
                prefixPos = indicator.IndexOf("process_");
            }
            var suffixPos = indicator.LastIndexOf("/)");

            if(prefixPos ==-1 || suffixPos == -1)
            {
                throw new FormatException(string.Format("Cannot clean yara Indicator: {0}, PrefixPos: {1}, SuffixPos: {2}", indicator, prefixPos, suffixPos));
            }

            // If the last "/)" comes before the prefix, the length is negative and Substring
            // throws ArgumentOutOfRangeException, not FormatException.
            var cleanIndicator = indicator.Substring(prefixPos, suffixPos - prefixPos + "/)".Length);
            Logger.Instance.Log(LogLevel.Info, _source, "Clean Indicator: {0}", cleanIndicator);
            return cleanIndicator;
        }
    }
}
