/*
 * Builds the rule and indicator tables held by the Signatures singleton from signature files on
 * disk. Compile first extracts the signatures archive if needed, then loads tree-matching rules
 * from JSON and YARA rules through YaraParser. It then maps each indicator token to the rules that
 * use it, and only after that generates indicators, dropping every rule tied to an indicator that
 * fails. Per-file failures are reported and skipped, and Compile throws only if the rule or
 * indicator table ends up empty. All shared state lives in Signatures.Instance, so the call order
 * inside Compile matters.
 */
using System;
using System.IO;
using System.Collections.Generic;
using NGAV.Const;
using NGAV.Logging;
using NGAV.Helpers;
using NGAV.Core.DataAggregation.Indicators;
using NGAV.Core.Exceptions;
using NGAV.Core.DataAggregation.Process;
using NGAV.Core.Signatures.Parser;
using NGAV.Core.Signatures.ParserUnsharedFormat;
using NGAV.Core.Reporting;
using EPNetUtils.Helper;
using System.Linq;
using NGAV.Tool;
using NGAV.YARA.YARAparser;
using NGAV.YARA.Reader;

namespace NGAV.Core.Signatures.ParserUnsharedFormat
{
    public class ParserManager
    {
        /// <summary>
        /// Shared instance returned by Instance; the constructor is public, so other instances each
        /// get their own _started flag.
        /// </summary>
        private static readonly ParserManager _instance = new ParserManager();
        /// <summary>
        /// Passed as the source type to every logger and telemetry call in this class.
        /// </summary>
        private static Type _source = typeof(ParserManager);
        private bool _started = false;

        #region Instance
        public static ParserManager Instance
        {
            get { return _instance; }
        }

        public ParserManager() { }
        #endregion

        /// <summary>
        /// Runs the whole load once per instance, and the steps depend on each other:
        /// GenrateIndicators rejects any indicator name that IndicatorToRuleRelation has not
        /// mapped, so rules must be loaded and related before any indicator is built.
        /// </summary>
        public void Compile()
        {
            if (_started)
            {
                return;
            }

            // Set before any work, so a later call returns at once even if this run throws part
            // way.
            _started = true;

            LoadSignaturesFromZip();

            //first try to parse sentree rules
            SentreeRules();

            //second parse yara rules and create indicators and rules
            List<ParserBaseIndocator> allYaraIndicators = new List<ParserBaseIndocator>();
            // The YARA indicators are only collected here and are built after the relation step,
            // the same as the tree-matching indicators.
            YaraRules(ref allYaraIndicators);
            //create relation between indicator and rule
            IndicatorToRuleRelation();

            //third step create sentree indicators
            SentreeIndicators();
            //fourth step create yara indicators
            YaraIndicators(allYaraIndicators);

            // Trace-level dump of every rule that survived indicator validation.
            PrintRules();

            // Checked after invalid indicators have pruned their rules, so a run where every rule
            // lost an indicator also ends here.
            if (Signatures.Instance.Rules.Count == 0)
            {
                throw new InvalidDataException("Rule_Count_Zero");
            }

            if (Signatures.Instance.Indicators.Count == 0)
            {
                throw new InvalidDataException("Indicators_Count_Zero");
            }
        }

        /// <summary>
        /// Extraction is skipped only when both tree-matching folders exist and each holds at least
        /// one metadata file; otherwise the whole archive is extracted into the current directory.
        /// Any failure is logged and swallowed, so later steps just find missing folders and
        /// Compile ends in the zero-count exception.
        /// </summary>
        private void LoadSignaturesFromZip()
        {
            string indicatorDir = Path.Combine(Constants.CurrenDirectory, Constants.TreeMatchingIndicatorsDirecotry);
            string ruleDir = Path.Combine(Constants.CurrenDirectory, Constants.TreeMatchingRuleDirecotry);

            try
            {
                if (Directory.Exists(indicatorDir) && Directory.Exists(ruleDir)
                    && Directory.GetFiles(indicatorDir, Constants.MetadataPattren).Length > 0
                    && Directory.GetFiles(ruleDir, Constants.MetadataPattren).Length > 0)
                {
                    //signature files already extracted so return
                    return;
                }
                ZipHelper.ExtractArchive(Constants.SignaturesZipDirectory, Constants.CurrenDirectory);
                Logger.Instance.Log(LogLevel.Info, _source, "Succeed to extract signatures zip file: {0}", Constants.SignaturesZipDirectory);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("Failed to extract signatures zip file: {0} Exception: {1}", Constants.SignaturesZipDirectory, ex.ToString());
                ReporteringTelemetry.ReportException(_source, ex, TelemetryStability.Exception, errorMessage);
                AutomationLogs.Instance.WriteDiff(DiffToolType.Failure, errorMessage, ex);
                Logger.Instance.Log(LogLevel.Info, _source, errorMessage);
            }
        }

        /// <summary>
        /// Generates each YARA indicator in list order, with the same relation check and pruning as
        /// the tree-matching ones.
        /// </summary>
        private void YaraIndicators(List<ParserBaseIndocator> yaraIndicators)
        {
            yaraIndicators.ForEach(yaraIndicatpr => GenrateIndicators(yaraIndicatpr));
        }

        /// <summary>
        /// Each metadata file in the indicator folder is read as one indicator. A file that fails
        /// to deserialize is reported and skipped, and the rest are still processed.
        /// </summary>
        private void SentreeIndicators()
        {
            string indicatorDir = Path.Combine(Constants.CurrenDirectory, Constants.TreeMatchingIndicatorsDirecotry);
            if (!Directory.Exists(indicatorDir))
            {
                return;
            }

            var indicatorFiles = Directory.GetFiles(indicatorDir, Constants.MetadataPattren);
            foreach (string indicatoreFile in indicatorFiles)
            {
                try
                {
                    GenrateIndicators(HelperJson.DeserializeIndicator(indicatoreFile));
                }
                catch (Exception ex)
                {
                    string errorMessage = string.Format("Failed deserialize indicator for File: {0}", indicatoreFile);
                    ReporteringTelemetry.ReportException(_source, ex, TelemetryStability.Exception, errorMessage);
                    AutomationLogs.Instance.WriteDiff(DiffToolType.Failure, errorMessage, ex);
                    Logger.Instance.Log(LogLevel.Info, _source, errorMessage);
                }
            }
        }

        /// <summary>
        /// For each metadata file, its uid plus the YARA extension names the rule file in the same
        /// folder. Parsing yields one rule and its indicators. YARA rules skip CheckVersion. The
        /// indicators are appended before GenerateRule runs, so they stay in the list even when
        /// registering the rule then throws, for example on a duplicate name.
        /// </summary>
        private void YaraRules(ref List<ParserBaseIndocator> allYaraIndicators)
        {
            string yaraDir = Path.Combine(Constants.CurrenDirectory, Constants.YaraDirecotry);
            if (!Directory.Exists(yaraDir))
            {
                return;
            }

            string[] metadataFiles = Directory.GetFiles(yaraDir, Constants.MetadataPattren, SearchOption.TopDirectoryOnly);
            List<ParserBaseIndocator> fileYaraIndicators;
            Rule yaraRule;
            foreach (string metadataFile in metadataFiles)
            {
                try
                {
                    // Reset on each pass so a failed parse cannot leave the previous file's rule
                    // or indicators in these variables.
                    fileYaraIndicators = null;
                    yaraRule = null;
                    YaraParser.ParseFile(Path.Combine(yaraDir, HelperJson.DeserializeRuleMetadata(metadataFile).uid + Constants.YaraExtention), out yaraRule, out fileYaraIndicators);
                    allYaraIndicators.AddRange(fileYaraIndicators);
                    RuleMetadata jsonMetadata = HelperJson.DeserializeRuleMetadata(metadataFile);
                    GenerateRule(jsonMetadata, yaraRule);
                }
                catch (Exception ex)
                {
                    string errorMessage = string.Format("Failed create yara rule for File: {0} Exception: {1}", metadataFile, ex.ToString());
                    ReporteringTelemetry.ReportException(_source, ex, TelemetryStability.Exception, errorMessage);
                    AutomationLogs.Instance.WriteDiff(DiffToolType.Failure, errorMessage, ex);
                    Logger.Instance.Log(LogLevel.Info, _source, errorMessage);
                }
            }
        }

        private void SentreeRules()
        {
            string sentreeDir = Path.Combine(Constants.CurrenDirectory, Constants.TreeMatchingRuleDirecotry);
            if (!Directory.Exists(sentreeDir))
            {
                return;
            }
            // Only the top folder is searched. Each metadata file names, by uid, a JSON rule file
            // in the same folder.
            string[] metadataFiles = Directory.GetFiles(sentreeDir, Constants.MetadataPattren, SearchOption.TopDirectoryOnly);
            string file = string.Empty;
            foreach (string metadataFile in metadataFiles)
            {
                try
                {
                    // Tracks which path the error message names: the metadata file until the
                    // version check passes, then the JSON rule file.
                    file = metadataFile;
                    RuleMetadata jsonMetadata = HelperJson.DeserializeRuleMetadata(file);
                    // A rule whose metadata has no entry for this engine, or whose version range
                    // excludes it, is skipped silently apart from the log line.
                    if (!CheckVersion(jsonMetadata))
                    {
                        continue;
                    }
                    file = Path.Combine(Constants.CurrenDirectory, Constants.TreeMatchingRuleDirecotry, jsonMetadata.uid + Constants.JsonExtention);
                    GenerateRule(jsonMetadata, HelperJson.DeserializeRule(file));
                }
                catch (Exception ex)
                {
                    string errorMessage = string.Format("Failed to create sentree rule for File: {0}", file);
                    ReporteringTelemetry.ReportException(_source, ex, TelemetryStability.Exception, errorMessage);
                    AutomationLogs.Instance.WriteDiff(DiffToolType.Failure, errorMessage, ex);
                    Logger.Instance.Log(LogLevel.Info, _source, errorMessage);
                }
            }
        }

        /// <summary>
        /// The first entry whose engine, lower-cased, equals Constants.EngineName decides the
        /// result, and later entries are ignored. A max of 0 means no upper bound. Example: min 2,
        /// max 0 with engine version 3 gives true, while min 2, max 2 gives false. If no entry
        /// matches the engine, the result is false.
        /// </summary>
        private bool CheckVersion(RuleMetadata ruleMetadata)
        {
            foreach (var version in ruleMetadata.versions)
            {
                if (version.engine.ToLower() != Constants.EngineName)
                {
                    Logger.Instance.Log(LogLevel.Info, _source, "Rule Name: {0} Engine: {1} is not related to {2} engine", ruleMetadata.name, version.engine, Constants.EngineName);
                    continue;
                }
                else
                {
                    if (version.min > Constants.EngineVersion)
                    {
                        Logger.Instance.Log(LogLevel.Info, _source, "Rule Name: {0} Version min: {1} is bigger then engine Version: {2}", ruleMetadata.name, version.min, Constants.EngineVersion);
                        return false;
                    }
                    if ((version.max != 0) && (version.max < Constants.EngineVersion))
                    {
                        Logger.Instance.Log(LogLevel.Info, _source, "Rule Name: {0} Version max: {1} is smaller then engine Version: {2}", ruleMetadata.name, version.max, Constants.EngineVersion);
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A name already present throws FormatException. The callers catch it, so the first rule
        /// loaded under a name is kept and later ones are reported as failures.
        /// </summary>
        private void GenerateRule(RuleMetadata ruleMetadata, Rule jsonRule)
        {
            if (Signatures.Instance.Rules.ContainsKey(ruleMetadata.name))
            {
                throw new FormatException("Rule_Already_Exist_In_Signature_Container");
            }
            TreeNode<ProcessRuleTree> procRuleTree = GenerateTree(jsonRule);
            Signatures.Instance.Rules[ruleMetadata.name] = new ProcessRule(procRuleTree, ruleMetadata);
        }

        /// <summary>
        /// An indicator is accepted only if some rule references its name and it passes Validate.
        /// It is then appended to the list stored under its IndicatorType. Any failure along the
        /// way removes the indicator's mapping and every rule that uses it.
        /// </summary>
        private void GenrateIndicators(ParserBaseIndocator baseIndocator)
        {
            try
            {
                if (!Signatures.Instance.IndicatorKeyRuleValue.ContainsKey(baseIndocator.name))
                {
                    throw new IndicatorNotValidException("Not_Have_Related_Rule");
                }
                Indicator indicator = new Indicator(baseIndocator.name, HelperIndicator.FactoryIndicatorInfo(baseIndocator));
                indicator.Validate();
                List<Indicator> genericIndicators;
                if (!Signatures.Instance.Indicators.TryGetValue(baseIndocator.IndicatorType, out genericIndicators))
                {
                    genericIndicators = new List<Indicator>();
                }
                genericIndicators.Add(indicator);
                // Needed for a newly created list. For an existing list it stores the same object
                // back.
                Signatures.Instance.Indicators[baseIndocator.IndicatorType] = genericIndicators;
                Logger.Instance.Log(LogLevel.Info, _source, indicator.ToString());
            }
            catch (Exception ex)
            {
                // When the failure is the missing relation, no rule references the name, so the
                // scan removes nothing.
                RemoveRelatedRule(baseIndocator.name);
                string errorMessage = string.Format("Failed generate Indicator : {0}", baseIndocator.name);
                ReporteringTelemetry.ReportException(_source, ex, TelemetryStability.Exception, errorMessage);
                AutomationLogs.Instance.WriteDiff(DiffToolType.Failure, errorMessage, null);
            }
        }

        /// <summary>
        /// Removes the indicator's mapping, then removes every rule whose flattened tree has a node
        /// referencing the ID. Mappings of other indicators still list the removed rule names.
        /// Errors are only logged, so a failure here can leave some rules in place.
        /// </summary>
        private void RemoveRelatedRule(string indicatorID)
        {
            try
            {
                if (Signatures.Instance.IndicatorKeyRuleValue.ContainsKey(indicatorID))
                {
                    Signatures.Instance.IndicatorKeyRuleValue.Remove(indicatorID);
                }

                // Names are collected first because removing entries from the dictionary while
                // enumerating it would throw InvalidOperationException.
                List<string> rulesToRemove = new List<string>();
                foreach (var keyValueRule in Signatures.Instance.Rules)
                {
                    var ruleList = keyValueRule.Value.Root.Flatten().ToList();
                    var ruleName = keyValueRule.Key;
                    if (ruleList.Any(rule => rule.IsIndicatorExist(indicatorID)))
                    {
                        rulesToRemove.Add(ruleName);
                    }
                }

                foreach (string nodeToRemove in rulesToRemove)
                {
                    var res = Signatures.Instance.Rules.Remove(nodeToRemove);
                    Logger.Instance.Log(LogLevel.Info, _source, "{0} to delete rule Name: {1} from rules list due to invalid indicator",
                        (res ? "Succeed " : "Failed"), nodeToRemove);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(LogLevel.Error, _source, ex.ToString());
            }
        }

        /// <summary>
        /// Builds IndicatorKeyRuleValue by visiting every node of every rule tree and mapping each
        /// indicator token in it to the rule name. A token used by several nodes or rules collects
        /// each rule name once, through the HashSet.
        /// </summary>
        private void IndicatorToRuleRelation()
        {
            foreach (KeyValuePair<string, ProcessRule> keyValueRule in Signatures.Instance.Rules)
            {
                var ruleList = keyValueRule.Value.Root.Flatten().ToList();
                string ruleName = keyValueRule.Key;
                ruleList.ForEach(rule => rule.GetIndicatorsTokens().ForEach(indicator => AddRuleID(indicator, ruleName)));
            }
        }

        /// <summary>
        /// Adds to an existing set in place, or creates a set holding just this rule name.
        /// </summary>
        private void AddRuleID(string indicatorID, string ruleName)
        {
            HashSet<string> rulesList;
            if (Signatures.Instance.IndicatorKeyRuleValue.TryGetValue(indicatorID, out rulesList))
            {
                rulesList.Add(ruleName);
                return;
            }
            rulesList = new HashSet<string>();
            rulesList.Add(ruleName);
            Signatures.Instance.IndicatorKeyRuleValue[indicatorID] = rulesList;
        }

        /// <summary>
        /// The root comes from jsonRule.process, and its nested processes become children
        /// recursively, depth first, in their listed order.
        /// </summary>
        private TreeNode<ProcessRuleTree> GenerateTree(Rule jsonRule)
        {
            TreeNode<ProcessRuleTree> root = new TreeNode<ProcessRuleTree>(SetRuleInfo(jsonRule.process));
            GenerateTreeRec(jsonRule.process, root);
            return root;
        }

        private void GenerateTreeRec(Process jsonProc, TreeNode<ProcessRuleTree> node)
        {
            foreach (Process subJsonProc in jsonProc.process)
            {
                var subNode = node.AddChild(SetRuleInfo(subJsonProc));
                GenerateTreeRec(subJsonProc, subNode);
            }
        }

        /// <summary>
        /// Copies one JSON process node into a tree node: its condition through SetRule, its type
        /// string mapped to the enum, and its component type.
        /// </summary>
        private ProcessRuleTree SetRuleInfo(Process jsonProc)
        {
            ProcessRuleTree nodeRuleInfo = new ProcessRuleTree();
            nodeRuleInfo.SetRule(jsonProc.condition);
            nodeRuleInfo.Type = HelperEnum.FromProcessTypesToEnum(jsonProc.type);
            nodeRuleInfo.ComponentType = jsonProc.ComponentType;
            return nodeRuleInfo;
        }

        private void PrintRules()
        {
            foreach (KeyValuePair<string, ProcessRule> keyValueRule in Signatures.Instance.Rules)
            {
                PrintRulesSubTrees(keyValueRule.Value);
            }
        }

        /// <summary>
        /// Logged at Trace level as the rule metadata followed by the printed tree between begin
        /// and end markers.
        /// </summary>
        private void PrintRulesSubTrees(ProcessRule processRule)
        {
            Logger.Instance.Log(LogLevel.Trace, _source,
                                "\n" +
                                "                        RuleTree Metadata: {0}\n" +
                                "                        RuleTree begin \n" +
                                "                            {1}                             \n" +
                                "                        RuleTree end", processRule.Metadata.ToString(), processRule.Root.Print());
        }
    }
}
