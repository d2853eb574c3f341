/*
 * Node value for one process in the execution tree: it copies the identifying fields from a
 * started process record and keeps the sets of indicator and rule names matched for that process.
 * AddNewIndicators merges incoming matches and reports whether anything new arrived, which the
 * tree uses to decide whether to run rule matching again. RemoveMatchedIndicators drops names
 * again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NGAV.Logging;
using NGAV.Core.DataAggregation.Records;
using NGAV.Core.SuspiciousEvent;
using NGAV.Const;

namespace NGAV.Engine.DataAggregation.Process
{
    public class ProcessExecutionTree
    {
        private static Type _source = typeof(ProcessExecutionTree);
        /// <summary>
        /// A set, so an indicator name is stored once however often it is matched.
        /// </summary>
        public HashSet<string> MatchedIndicators { get; set; }
        public HashSet<string> MatchedRules { get; set; }
        public int Pid { get; set; }
        public long CreationTime { get; set; }
        public int PPid { get; set; }
        public long PCreationTime { get; set; }
        public string PidCreationTime { get; set; }
        public string PPidCreationTime { get; set; }
        public string Path { get; set; }
        public string Args { get; set; }
        public string MD5 { get; set; }
        public string Signer { get; set; }

        public ProcessExecutionTree(RecordPs psRec)
        {
            Pid = psRec.Pid;
            CreationTime = psRec.CreationTime;
            PPid = psRec.PPid;
            PCreationTime = psRec.PCreationTime;
            PidCreationTime = psRec.PidCreationTime;
            PPidCreationTime = psRec.PPidCreationTime;
            Path = psRec.Path;
            Args = psRec.Args;
            MD5 = psRec.MD5;
            Signer = psRec.Signer;
            MatchedIndicators = new HashSet<string>();
            MatchedRules = new HashSet<string>();
        }

        /// <summary>
        /// Adds only names not yet present and returns true if at least one was new; e.g. with {a}
        /// stored and input [a, b, b], b is added once and true is returned. The log entry listing
        /// the new and all indicators is written only when something was added.
        /// </summary>
        public bool AddNewIndicators(List<string> matchedIndicators)
        {
            bool added = false;
            StringBuilder indicatorsToAdd = new StringBuilder();
            indicatorsToAdd.Append(string.Format(@"
                Adding new indicators to tree, PidCreationTime: {0} Path: {1}
                NewIndicators: ", PidCreationTime, Path));
            foreach (string item in matchedIndicators)
            {
                if (!this.MatchedIndicators.Contains(item))
                {
                    indicatorsToAdd.Append(string.Format("{0}, ", item));
                    this.MatchedIndicators.Add(item);
                    added = true;
                }
            }
            if (added)
            {
                indicatorsToAdd.Append(string.Format(@"
                IndicatorsFullList: "));
                foreach (string iMatch in this.MatchedIndicators)
                {
                    indicatorsToAdd.Append(string.Format("{0}, ", iMatch));
                }
                Logger.Instance.Log(LogLevel.Info, _source, indicatorsToAdd.ToString());
            }
            return added;
        }

        public void RemoveMatchedIndicators(List<string> idicatorsTokens)
        {
            List<string> indicatorsToRemove = new List<string>();
            // Matches are gathered first and removed after the loops, because removing from the
            // set while enumerating it would throw; tokens not present are ignored.
            foreach (string token in idicatorsTokens)
            {
                foreach (string indicator in MatchedIndicators)
                {
                    if (indicator == token)
                    {
                        indicatorsToRemove.Add(indicator);
                    }
                }
            }
            indicatorsToRemove.ForEach(indicatorToRemove => MatchedIndicators.Remove(indicatorToRemove));
        }

        public override string ToString()
        {
            return string.Format("Path: {0}, PidCreationTime: {1}, PPidCreationTime: {2}, Args: {3}, MD5:{4}, Signer: {5}, MatchedIndicators: {6}",
                                    Path, PidCreationTime, PPidCreationTime, Args, MD5, Signer, string.Join(",", MatchedIndicators));
        }

    }
}
