/*
 * Snapshot of a detection shaped for JSON serialization. It holds the rule's metadata, the
 * enforcement type as text, and both the matched process tree and the rule tree as arrays of
 * printed lines. The lowercase property names become the JSON keys as written.
 */
using NGAV.Core.DataAggregation.Process;
using NGAV.Core.Signatures.Parser;
using NGAV.Engine.DataAggregation.Process;
using NGAV.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NGAV.Core.Reporting.Kibana
{
    public class ReportingKinanaJson
    {
        public ReportingKinanaJson(ProcessRule detectedRule, TreeNode<ProcessExecutionTree> processExecutionTree, ForensicsEvent forensicsEvent)
        {

            this.uid = detectedRule.Metadata.uid;
            this.protectionTypes = detectedRule.Metadata.protectionTypes;
            this.severity = detectedRule.Metadata.severity;
            this.confidence = detectedRule.Metadata.confidence;
            this.name = detectedRule.Metadata.name;
            this.categories = detectedRule.Metadata.categories;
            this.malwareFamilies = detectedRule.Metadata.malwareFamilies;
            this.silent = detectedRule.Metadata.silent;
            this.versions = detectedRule.Metadata.versions;
            this.enforcementType = forensicsEvent.EnforcementType.ToString();

            // Example: a Print result of "a\r\nb\r\n" becomes "a\r\nb" after TrimEnd, then "a\nb"
            // once carriage returns are removed, then ["a", "b"] after the split. An empty result
            // yields one empty string.
            var sb = new StringBuilder();
            sb.Append(processExecutionTree.Print());
            // Drops the line break left by Print before splitting into lines.
            this.detectionTree = sb.ToString().TrimEnd('\r', '\n').Replace("\r", string.Empty).Split('\n');

            // The builder is cleared before reuse, so the rule tree's text does not carry the
            // process tree's lines.
            sb.Clear();
            sb.Append(detectedRule.Root.Print());
            // Same line splitting as for detectionTree.
            this.ruleTree = sb.ToString().TrimEnd('\r', '\n').Replace("\r", string.Empty).Split('\n');
        }

        public string uid { get; set; }
        public List<string> protectionTypes { get; set; }
        public double severity { get; set; }
        public double confidence { get; set; }
        public string name { get; set; }
        public List<string> categories { get; set; }
        public List<string> malwareFamilies { get; set; }
        public bool silent { get; set; }
        public string enforcementType { get; set; }
        public List<Signatures.Parser.Version> versions { get; set; }
        public string[] ruleTree { get; set; }
        public string[] detectionTree { get; set; }
    }
}
