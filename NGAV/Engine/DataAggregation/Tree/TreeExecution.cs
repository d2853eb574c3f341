/*
 * Keeps a single in-memory tree of running processes, guarded by one lock, and feeds indicator
 * matches on those processes into rule matching. Start records add a node under the node whose
 * PidCreationTime equals the record's parent key, or under Root when the parent is unknown; nodes
 * already under Root that name the new process as parent are moved beneath it. Indicator records
 * for a process not yet in the tree are buffered by process key until its start record arrives.
 * Stop records are only queued, and RemoveOldProcs deletes them once a time-to-live has passed,
 * while caps on total processes, processes per hash and buffered indicators bound memory.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;
using NGAV.Const;
using NGAV.Core.DataAggregation.Records;
using NGAV.Core.Reporting;
using NGAV.Core.SuspiciousEvent;
using NGAV.Helpers;
using NGAV.Engine.DataAggregation.Process;
using NGAV.Engine.DataAggregation.Records;
using NGAV.Logging;
using NGAV.Const;
using NGAV.Tool;
using NGAV.Core.Signatures;
using NGAV.Core.Configuration;


namespace NGAV.Engine.DataAggregation.Tree
{
    public class TreeExecution
    {
        private static Type _source = typeof(TreeExecution);
        /// <summary>
        /// Number of process nodes currently in the tree, raised by each Add and lowered by the
        /// size of each deleted subtree; CheckLimitSize compares it with the tree cap.
        /// </summary>
        private long _totalProcessCount;
        /// <summary>
        /// Total indicator names held in _tempTree across all keys, used to cap the buffer in
        /// Update.
        /// </summary>
        private long _totalTempTreeIndicatorsCount;


        private static readonly TreeExecution _instance = new TreeExecution();
        public static TreeExecution Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Top node built from an empty record with pid -1; processes whose parent is not in the
        /// tree hang directly under it.
        /// </summary>
        public TreeNode<ProcessExecutionTree> Root { get; set; }

        /// <summary>
        /// Indicator names seen for a process key before that process's start record arrived.
        /// </summary>
        private Dictionary<string, List<string>> _tempTree = new Dictionary<string, List<string>>();
        /// <summary>
        /// Per MD5, how many tracked processes share that hash, used for the per-hash cap and the
        /// hash copy check.
        /// </summary>
        private Dictionary<string, HashCount> _hashCount = new Dictionary<string, HashCount>();
        private object _guard = new object();
        /// <summary>
        /// Stop records waiting for their time-to-live to pass before their node is deleted.
        /// </summary>
        public List<RecordPs> _procsToRemove = new List<RecordPs>();

        private TreeExecution()
        {
            ProcessExecutionTree head = new ProcessExecutionTree(new RecordPs(-1, 0, 0, string.Empty, string.Empty, string.Empty, string.Empty, 0, 0, 0));
            Root = new TreeNode<ProcessExecutionTree>(head);
        }

        /// <summary>
        /// Every path runs under _guard, so record handling, removal and cleanup never interleave;
        /// an exception is reported to telemetry with the record's key and does not propagate.
        /// </summary>
        public void HandleIndicator(RecordBase rec)
        {
            try
            {
                lock (_guard)
                {
                    if (rec.RecordType == DataType.Process)
                    {
                        RecordPs recPs = rec as RecordPs;
                        if (recPs.Op == ProcessOp.Started)
                        {
                            // The tree cap runs first, so a process that it rejects is not
                            // counted for its hash.
                            if (!CheckLimitSize(recPs))
                            {
                                return;
                            }
                            if (!CheckLimitSizeForProc(recPs))
                            {
                                return;
                            }
                            Add(recPs);
                        }
                        else if (recPs.Op == ProcessOp.Stopped)
                        {
                            // The node stays in the tree so later indicator records for the
                            // process can still be attached; removal happens in RemoveOldProcs.
                            AddToRemovedProcesses(recPs);
                        }
                    }
                    else
                    {
                        Update(rec);
                    }            
                }
            }
            catch (Exception ex)
            {
                ReporteringTelemetry.ReportException(_source, ex, TelemetryStability.Exception, String.Format("Failed at handle record in execution tree: {0}", rec.PidCreationTime));
            }
        }

        /// <summary>
        /// A handled record whose key is still only in _tempTree just loses its buffered
        /// indicators. One with no node is dropped with a warning. Otherwise its hash count drops
        /// and its node and subtree are deleted.
        /// </summary>
        public void RemoveOldProcs(double timeToLiveInMinutes)
        {
            lock (_guard)
            {
                if (_procsToRemove.Count == 0) return;

                StringBuilder removedList = new StringBuilder();
                List<RecordPs> removedProcs = new List<RecordPs>();

                foreach (RecordPs recPs in _procsToRemove)
                {
                    TreeNode<ProcessExecutionTree> nodeToRemove = null;
                    // Records stopped less than the time-to-live ago stay queued; e.g. with 15
                    // minutes, a record stopped at 10:00 is kept at 10:10 and handled at 10:20.
                    if (DateTime.UtcNow.TimeOfDay - recPs.PStoppedTime < TimeSpan.FromMinutes(timeToLiveInMinutes))
                    {
                        continue;
                    }
                    if (_tempTree.ContainsKey(recPs.PidCreationTime))
                    {
                        RemoveFromTempTree(recPs.PidCreationTime);
                        removedProcs.Add(recPs);
                        continue;
                    }
                    if (!Root.TryFind(nodePs => recPs.PidCreationTime == nodePs.PidCreationTime, out nodeToRemove))
                    {
                        Logger.Instance.Log(LogLevel.Warn, _source, @"Trying to remove a non existing process in the tree. Process: {0}
                            Process is deleted from the procsToRemove list.", recPs.ToString());
                        removedProcs.Add(recPs);
                        continue;
                    }

                    // A count reaching zero removes the entry, so the next process with this hash
                    // re-creates it in CheckLimitSizeForProc.
                    if (_hashCount.ContainsKey(recPs.MD5))
                    {
                        _hashCount[recPs.MD5].Count--;
                        if (_hashCount[recPs.MD5].Count == 0)
                        {
                            _hashCount.Remove(recPs.MD5);
                        }
                    }

                    // The node goes with its subtree, so all of them leave the total.
                    _totalProcessCount -= nodeToRemove.Flatten().Count();
                    removedList.Append(string.Format("{0} to remove, process PidCreationTime: {1} , Path: {2} | ",nodeToRemove.Delete() ? "Succeed" : "Faild",recPs.PidCreationTime, recPs.Path));
                    removedProcs.Add(recPs);
                }

                if (removedProcs.Count == 0) return;
                Logger.Instance.Log(LogLevel.Info, _source, "Removed processes: {0}", removedList.ToString());
                // Records leave _procsToRemove only after the loop, since changing the list during
                // the foreach would throw.
                removedProcs.ForEach(removedProc => _procsToRemove.Remove(removedProc));
                removedProcs.Clear();
            }
        }

        /// <summary>
        /// Resets the tree, queue, buffer, hash counts and counters under the lock; an exception is
        /// logged, and the steps after the failing one are skipped.
        /// </summary>
        public void Clean()
        {
            lock (_guard)
            {
                try
                {
                    Root.Clear();
                    _procsToRemove.Clear();
                    _tempTree.Clear();
                    _hashCount.Clear();
                    _totalProcessCount = 0;
                    _totalTempTreeIndicatorsCount = 0;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log(LogLevel.Error, _source, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Runs only for a hash that is already counted, before its count is raised, and adds the
        /// hash copy indicator to the record when SuspiciousEvents reports one; errors are logged
        /// so they do not block adding the process.
        /// </summary>
        private void CheckHashCopySuspiciousEvent(RecordPs recPs)
        {
            try
            {
                if (!_hashCount.ContainsKey(recPs.MD5))
                {
                    return;
                }
                if (SuspiciousEvents.Instance.CheckHashCopy(recPs, _hashCount[recPs.MD5]))
                {
                    recPs.MatchedIndicators.Add(Constants.HashCopyIndicator);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(LogLevel.Error, _source, ex.ToString());
            }
        }
        
        /// <summary>
        /// Returns false when the process must not be added. Records with Constants.SpecialZeroHash
        /// bypass counting, and a new hash gets a HashCount entry. A known hash is rejected once
        /// its count reaches HashDictionaryCountLimit; otherwise it is checked for hash copies and
        /// its count is raised.
        /// </summary>
        private bool CheckLimitSizeForProc(RecordPs recPs)
        {
            if (recPs.MD5 == Constants.SpecialZeroHash)
            {
                return true;
            }
            if (!_hashCount.ContainsKey(recPs.MD5))
            {
                _hashCount.Add(recPs.MD5, new HashCount(recPs.MD5,recPs.Path,recPs.Signer));
            }
            else
            {
                if (_hashCount[recPs.MD5].Count >= Constants.HashDictionaryCountLimit)
                {
                    Logger.Instance.Log(LogLevel.Warn, _source, "Process: {0} cannot be added to the hash count due to process count limit: {1}", recPs.ToString(), 
                        Constants.HashDictionaryCountLimit);
                    return false;
                }
                CheckHashCopySuspiciousEvent(recPs);
                _hashCount[recPs.MD5].Count++;
            }
            return true;
        }

        /// <summary>
        /// When the tree is over its cap, stop records older than 15 minutes are removed first and
        /// the cap is checked again; the nested RemoveOldProcs call takes _guard again, which a C#
        /// lock allows on the same thread.
        /// </summary>
        private bool CheckLimitSize(RecordPs recPs)
        {
            if (_totalProcessCount > Constants.TreeProcessCountLimit)
            {
                Logger.Instance.Log(LogLevel.Warn, _source, "Process: {0} cannot be added to the tree due to process count limit: {1} Trying to remove old processes",
                    recPs.ToString(), Constants.TreeProcessCountLimit);
                RemoveOldProcs(15);
            }
            if (_totalProcessCount > Constants.TreeProcessCountLimit)
            {
                Logger.Instance.Log(LogLevel.Warn, _source, "Ignoring Process: {0} cannot be added to the tree due to process count limit: {1}",
                    recPs.ToString(), Constants.TreeProcessCountLimit);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Buffered indicators for this process are merged into the record before the node is
        /// placed, so matches that arrived before the start record are evaluated now.
        /// </summary>
        private void Add(RecordPs recPs)
        {
            _totalProcessCount++;
            ProcessExecutionTree proc = new ProcessExecutionTree(recPs);
            List<string> tempProcs = null;
            if (GetFromTempTree(recPs.PidCreationTime, out tempProcs))
            {
                recPs.MatchedIndicators.AddRange(tempProcs);
            }
            TreeNode<ProcessExecutionTree> parentNode;
            TreeNode<ProcessExecutionTree> nodeAdded;
            if (Root.TryFind(nodePs => nodePs.PidCreationTime == proc.PPidCreationTime, out parentNode))
            {
                nodeAdded = parentNode.AddChild(proc);
            }
            else
            {
                nodeAdded = Root.AddChild(proc);
            }
            // Start records can arrive after their children's, which then sit under Root; those
            // children are moved beneath the new node.
            nodeAdded.MoveNodes(GetOrphans(proc));

            // Exclusion is checked before AddNewIndicators, so an excluded process stores no
            // indicators, and rules are matched only when at least one indicator is new.
            if (recPs.MatchedIndicators.Count > 0 
                    && !Policy.Instance.IsExcluded(proc.Path, proc.MD5, proc.Signer)
                    && nodeAdded.Value.AddNewIndicators(recPs.MatchedIndicators))
            {
                Signatures.Instance.MatchRule(nodeAdded, recPs.MatchedIndicators);
            }

            Print();
        }

        private void AddToRemovedProcesses(RecordPs recPs)
        { 
            _procsToRemove.Add(recPs);
        }

        /// <summary>
        /// A process already in the tree gets its new indicators and, unless excluded, rule
        /// matching. Otherwise the indicators are buffered under the record's key, and they are
        /// dropped once the buffer holds more than TempTreeCountLimit names.
        /// </summary>
        private void Update(RecordBase rec)
        {
            TreeNode<ProcessExecutionTree> exisitingNode = null;
            if (Root.TryFind(nodePs => rec.PidCreationTime == nodePs.PidCreationTime, out exisitingNode))
            {
                if (!Policy.Instance.IsExcluded(exisitingNode.Value.Path, exisitingNode.Value.MD5, exisitingNode.Value.Signer) && exisitingNode.Value.AddNewIndicators(rec.MatchedIndicators))
                {
                    Signatures.Instance.MatchRule(exisitingNode, rec.MatchedIndicators);
                }             
            }
            else
            {
                if (_totalTempTreeIndicatorsCount > Constants.TempTreeCountLimit)
                {
                    Logger.Instance.Log(LogLevel.Warn, _source, "Ignoring Process: {0} cannot be added to the tree due to process count limit: {1}",
                        rec.ToString(), Constants.TreeProcessCountLimit);
                    return;
                }
                List<string> tempIndicators;
                if (!_tempTree.TryGetValue(rec.PidCreationTime, out tempIndicators))
                {
                    tempIndicators = new List<string>();
                }
                // Appends to any list already buffered for this key; duplicates are kept here and
                // collapse only when merged into the node's set.
                tempIndicators.AddRange(rec.MatchedIndicators);
                _totalTempTreeIndicatorsCount += rec.MatchedIndicators.Count;
                _tempTree[rec.PidCreationTime] = tempIndicators;
            }           
        }
        
        /// <summary>
        /// Only direct children of Root are examined, since a node with a known parent was already
        /// attached beneath it; a child matches when its parent key equals the new process's own
        /// key.
        /// </summary>
        private List<TreeNode<ProcessExecutionTree>> GetOrphans(ProcessExecutionTree procNode)
        {
            string ppidCreationTime = procNode.PidCreationTime; 
            
            List<TreeNode<ProcessExecutionTree>> orphans = new List<TreeNode<ProcessExecutionTree>>();
            StringBuilder orphansList = new StringBuilder();
            foreach (TreeNode<ProcessExecutionTree> child in Root.Children)
            {
                if (ppidCreationTime == child.Value.PPidCreationTime)
                {
                    orphans.Add(child);
                    orphansList.Append(string.Format("Path: {0}, PidCreationTime: {1} | ",child.Value.Path, child.Value.PidCreationTime));
                }
            }
            return orphans;
        }

        /// <summary>
        /// Returns the buffered list and removes its entry, so buffered indicators are handed over
        /// once.
        /// </summary>
        private bool GetFromTempTree(string pidCreationTime,out List<string> tempProcs)
        {
            if (!_tempTree.TryGetValue(pidCreationTime, out tempProcs))
            {
                return false;
            }
            RemoveFromTempTree(pidCreationTime);
            return true;
        }

        /// <summary>
        /// The key must exist, as the indexer throws otherwise, and both callers check first; the
        /// count is lowered before the entry is removed.
        /// </summary>
        private void RemoveFromTempTree(string pidCreationTime)
        {
            _totalTempTreeIndicatorsCount -= _tempTree[pidCreationTime].Count;
            bool del = _tempTree.Remove(pidCreationTime);
            Logger.Instance.Log(LogLevel.Info, _source, string.Format("{0} to remove, process PidCreationTime: {1}", del ? "Succeed" : "Faild", pidCreationTime));
        }

        /// <summary>
        /// Writes the whole tree to the automation log after each Add.
        /// </summary>
        private void Print()
        {
            AutomationLogs.Instance.WriteToLog(AutomationLogType.TreeExecution,
                    string.Format("{0} {1} {2} {3} {4}",
                        @"<-------------------------- Execution tree begin -------------------------->", 
                            Environment.NewLine, 
                                Root.Print(), 
                                    Environment.NewLine, 
                                        @"<-------------------------- Execution tree end -------------------------->"));
        }
    }
}
