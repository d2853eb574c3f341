/*
 * Holds one process rule, stored as given: a tree of ProcessRuleTree nodes combined by AND or OR
 * operations, plus the rule's metadata.
 */
using NGAV.Core.Signatures.Parser;
using NGAV.Helpers;

namespace NGAV.Core.DataAggregation.Process
{
    public class ProcessRule
    {

        public TreeNode<ProcessRuleTree> Root { get; set; } //AND \ OR operations to check
        public RuleMetadata Metadata { get; set; }

        public ProcessRule(TreeNode<ProcessRuleTree> root, RuleMetadata metadata)
        {
            Root = root;
            Metadata = metadata;
        }
    }
}
