using System;
using System.Collections.Generic;
using System.Linq;
using NGAV.Const;
using NGAV.Core.Configuration;
using NGAV.Core.DataAggregation.Indicators;
using NGAV.Core.DataAggregation.Process;
using NGAV.Core.DataAggregation.Records;
using NGAV.Core.Parser;
using NGAV.Core.Reporting;
using NGAV.Core.Signatures.ParserUnsharedFormat;
using NGAV.Core.SuspiciousEvent;
using NGAV.Engine.DataAggregation.Process;
using NGAV.Engine.DataAggregation.Records;
using NGAV.Helpers;
using NGAV.Logging;

namespace NGAV.Core.Signatures
{
    /// <summary>
    /// The compiled signatures: rules by name, indicators by record type, and the rules that use
    /// each indicator. Records get the indicators they match; a process node whose indicators
    /// grow is matched against the rules that use them.
    /// </summary>
    public class Signatures
    {
        private static readonly Type _source = typeof(Signatures);
        private static readonly Signatures _instance = new Signatures();

        private Signatures()
        {
            Rules = new Dictionary<string, ProcessRule>();
            IndicatorKeyRuleValue = new Dictionary<string, HashSet<string>>();
            Indicators = new Dictionary<DataType, List<Indicator>>();
        }

        public static Signatures Instance
        {
            get { return _instance; }
        }

        public Dictionary<string, ProcessRule> Rules { get; set; }
        public Dictionary<string, HashSet<string>> IndicatorKeyRuleValue { get; set; }
        public Dictionary<DataType, List<Indicator>> Indicators { get; set; }
        public int RuleMatchCount { get; set; }

        /// <summary>
        /// Adds to the record the (lower-case) ids of the indicators of its type that it matches
        /// as often as their count asks, and "camouflage" for a process named like a protected
        /// one. True when it matched any, and for every process record, so that the tree has each
        /// process's parent.
        /// </summary>
        public bool MatchIndicators(RecordBase rec)
        {
            List<Indicator> indicators;
            if (Indicators.TryGetValue(rec.RecordType, out indicators))
            {
                foreach (var indicator in indicators)
                {
                    var hits = Hits(indicator.Info, rec);
                    if (hits == null)
                        continue;
                    foreach (var hit in indicator.Info.Count.unique ? hits : new List<string> { string.Empty })
                        indicator.Info.Count.SetInfo(rec, hit);
                    var id = indicator.ID.ToLower();
                    if (indicator.Info.Count.ReachToLimit(rec.PidCreationTime) && !rec.MatchedIndicators.Contains(id))
                        rec.MatchedIndicators.Add(id);
                }
            }
            var ps = rec as RecordPs;
            if (ps == null)
                return rec.MatchedIndicators.Count > 0;
            if (SuspiciousEvents.Instance.ProcessNameCamouflage(FileName(ps.Path)))
                rec.MatchedIndicators.Add(Constants.CamouflageIndicator);
            return true;
        }

        /// <summary>
        /// Gives the record the external indicators of the backup component's trigger.
        /// </summary>
        public bool MatchExternalInfo(RecordExternal rec, string trigger)
        {
            List<Indicator> indicators;
            if (Indicators.TryGetValue(DataType.External, out indicators))
            {
                foreach (var indicator in indicators.Where(indicator => ((ExternalIndicatorInfo)indicator.Info).trigger == trigger))
                    rec.MatchedIndicators.Add(indicator.ID.ToLower());
            }
            return rec.MatchedIndicators.Count > 0;
        }

        /// <summary>
        /// Matches the rules that use the node's new indicators and are neither excluded by policy
        /// nor matched on the node before. A rule's root may stand for the node or one of its
        /// ancestors, each rule child for a child process; a match uses up the indicators it
        /// took and is reported.
        /// </summary>
        public void MatchRule(TreeNode<ProcessExecutionTree> node, List<string> newIndicators)
        {
            var candidates = new HashSet<string>();
            foreach (var indicator in newIndicators)
            {
                HashSet<string> rules;
                if (IndicatorKeyRuleValue.TryGetValue(indicator, out rules))
                    candidates.UnionWith(rules);
            }
            foreach (var ruleName in candidates)
            {
                ProcessRule rule;
                if (!Rules.TryGetValue(ruleName, out rule) || Policy.Instance.ExcludedRules.Contains(ruleName.ToLower()) || node.Value.MatchedRules.Contains(ruleName))
                    continue;
                for (int level = 0; level < Depth(rule.Root); level++)
                {
                    TreeNode<ProcessExecutionTree> root = null;
                    var used = new List<KeyValuePair<List<string>, ProcessExecutionTree>>();
                    if (!node.GetAncestor(level, ref root, process => process.Pid == -1) || !Match(rule.Root, root, used))
                        continue;
                    node.Value.MatchedRules.Add(ruleName);
                    RuleMatchCount++;
                    Logger.Instance.Log(LogLevel.Info, _source, "Rule {0} matched, process: {1}", ruleName, node.Value.ToString());
                    used.ForEach(pair => pair.Value.RemoveMatchedIndicators(pair.Key));
                    ReportingDetection.Send(rule, root, node);
                    break;
                }
            }
        }

        /// <summary>
        /// The rule node's condition holds for the process, and each of its children for one of
        /// the process's children; the indicators each took go into used.
        /// </summary>
        private static bool Match(TreeNode<ProcessRuleTree> ruleNode, TreeNode<ProcessExecutionTree> process, List<KeyValuePair<List<string>, ProcessExecutionTree>> used)
        {
            ruleNode.Value.SetIdicatorsTokensToDefault();
            if (!ruleNode.Value.EvaluteIndicators(process.Value.MatchedIndicators))
                return false;
            var start = used.Count;
            used.Add(new KeyValuePair<List<string>, ProcessExecutionTree>(ruleNode.Value.GetMatchedIdicatorsTokens(), process.Value));
            foreach (var ruleChild in ruleNode.Children)
            {
                if (!process.Children.Any(child => Match(ruleChild, child, used)))
                {
                    used.RemoveRange(start, used.Count - start);
                    return false;
                }
            }
            return true;
        }

        private static int Depth(TreeNode<ProcessRuleTree> ruleNode)
        {
            return 1 + (ruleNode.Children.Count == 0 ? 0 : ruleNode.Children.Max(child => Depth(child)));
        }

        /// <summary>
        /// The hits (matching patterns) when every attribute with patterns matches the record's
        /// field (an attribute with the "!=" operator: when none of its patterns does); else null.
        /// </summary>
        private static List<string> Hits(ParserBaseIndicatorInfo info, RecordBase rec)
        {
            var hits = new List<string>();
            bool matched;
            if (info is PsIndicatorInfo && rec is RecordPs)
            {
                var ps = (PsIndicatorInfo)info;
                var record = (RecordPs)rec;
                matched = Match(hits, ps.psIndicatorPath, record.Path) && Match(hits, ps.psIndicatorArgs, record.Args)
                    && Match(hits, ps.psIndicatorMd5, record.MD5) && Match(hits, ps.psIndicatorSigner, record.Signer);
            }
            else if (info is FileIndicatorInfo && rec is RecordFile)
            {
                var file = (FileIndicatorInfo)info;
                var record = (RecordFile)rec;
                matched = HelperOpMask.IsMatched(file.fileIndicatorOpMask, record.OpMask)
                    && new[] { record.Path_, record.NewPath }.Where(path => !string.IsNullOrEmpty(path))
                        .Any(path => Match(hits, file.fileIndicatorName, FileName(path)) && Match(hits, file.fileIndicatorFullPath, path));
            }
            else if (info is RegIndicatorInfo && rec is RecordReg)
            {
                var reg = (RegIndicatorInfo)info;
                var record = (RecordReg)rec;
                matched = HelperOpMask.IsMatched(reg.regIndicatorOpMask, record.OpMask) && Match(hits, reg.regIndicatorKey, record.Key)
                    && Match(hits, reg.regIndicatorValue, record.Value) && Match(hits, reg.regIndicatorOldData, record.OldData)
                    && Match(hits, reg.regIndicatorNewData, record.NewData);
            }
            else if (info is NetIndicatorInfo && rec is RecordNetwork)
            {
                var net = (NetIndicatorInfo)info;
                var record = (RecordNetwork)rec;
                matched = Match(hits, net.netIndicatorHTTP.netIndicatorHTTPAction, record.Action.ToString().ToLower())
                    && Match(hits, net.netIndicatorHTTP.netIndicatorHTTPUrl, record.Url) && Match(hits, net.netIndicatorHTTP.netIndicatorHTTPReferer, record.Referer)
                    && Match(hits, net.netIndicatorPort, record.DestPort) && Match(hits, net.netIndicatorIp, record.DestIP);
            }
            else
            {
                matched = false;
            }
            return matched ? hits : null;
        }

        private static bool Match(List<string> hits, ParserBaseIndicatorAttribue attribute, string value)
        {
            if (attribute.RegexPattens.Count == 0)
                return true;
            var matching = attribute.RegexPattens.Where(regex => regex.IsMatch(value ?? string.Empty)).Select(regex => regex.ToString()).ToList();
            if (attribute.operatorType == Constants.OperatorNotEqual)
                return matching.Count == 0;
            hits.AddRange(matching);
            return matching.Count > 0;
        }

        /// <summary>
        /// The name after the last separator, '\' or '/'.
        /// </summary>
        private static string FileName(string path)
        {
            return path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }
    }
}
