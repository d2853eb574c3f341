/*
 * Tests the process tree held by the TreeExecution singleton, which HandleIndicator grows from
 * RecordPs records and RemoveOldProcs prunes. Each test first calls Clean and sets
 * Signatures.Instance.RuleMatchCount to zero, because both singletons carry state from one test to
 * the next. Expected trees are built by hand under a fake root. MatchTrees then compares them with
 * TreeExecution.Instance.Root in a breadth-first walk. A process is identified by PidCreationTime,
 * which the cap test looks up as the pid and the creation time joined by an underscore.
 */
using NGAV.Const;
using NGAV.Core.DataAggregation.Records;
using NGAV.Core.Signatures;
using NGAV.Engine.DataAggregation.Process;
using NGAV.Engine.DataAggregation.Tree;
using NGAV.Helpers;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace NGAV.UnitTests
{
    [TestClass]
    public class UnitTestTreeExecution
    {
        [TestMethod]
        public void ExecutionTreeBuildTest()
        {
            TreeExecution.Instance.Clean();
            Signatures.Instance.RuleMatchCount = 0;
            // 101 arrives second, after its child 100, and the parents 111 and 112 never arrive as
            // records of their own. Each parent is named by pid and creation time; for example,
            // 103 names parent 102 with time 2, which is 102's own creation time.
            List<RecordPs> injectedRecords = new List<RecordPs>
            {
                EfrPsRecord (100, 1, 0, "", "", "", "", 101, 1, 17), //100 -> 101
                EfrPsRecord (101, 1, 0, "", "", "", "", 112, 7, 17), //101 -> 112
                EfrPsRecord (102, 2, 0, "", "", "", "", 101, 1, 17), //102 -> 101
                EfrPsRecord (103, 2, 0, "", "", "", "", 102, 2, 17), //103 -> 102
                EfrPsRecord (104, 3, 0, "", "", "", "", 107, 3, 17), //104 -> 107
                EfrPsRecord (105, 4, 0, "", "", "", "", 109, 4, 17), //105 -> 109
                EfrPsRecord (106, 2, 0, "", "", "", "", 102, 2, 17), //106 -> 102
                EfrPsRecord (107, 3, 0, "", "", "", "", 108, 4, 17), //107 -> 108
                EfrPsRecord (108, 4, 0, "", "", "", "", 109, 4, 17), //108 -> 109
                EfrPsRecord (109, 4, 0, "", "", "", "", 111, 6, 17), //109 -> 111
                EfrPsRecord (110, 1, 0, "", "", "", "", 101, 1, 17), //110 -> 101
            };

            // Each record goes straight to HandleIndicator in list order, bypassing the engine's
            // records queue.
            injectedRecords.ForEach(element => TreeExecution.Instance.HandleIndicator(element));
            Assert.IsTrue(MatchTrees(GenerateFakeTreeForHandleIndicator(), TreeExecution.Instance.Root));
        }

        [TestMethod]
        public void ExecutionTreeRemoveOldProcsTest()
        {
            TreeExecution.Instance.Clean();
            Signatures.Instance.RuleMatchCount = 0;
            // The same eleven records as the build test, except that 101 now comes last, after all
            // of its children.
            List<RecordPs> injectedRecords = new List<RecordPs>
            {
                EfrPsRecord (100, 1, 0, "", "", "", "", 101, 1, 17), //100 -> 101
                EfrPsRecord (102, 2, 0, "", "", "", "", 101, 1, 17), //102 -> 101
                EfrPsRecord (103, 2, 0, "", "", "", "", 102, 2, 17), //103 -> 102
                EfrPsRecord (104, 3, 0, "", "", "", "", 107, 3, 17), //104 -> 107
                EfrPsRecord (105, 4, 0, "", "", "", "", 109, 4, 17), //105 -> 109
                EfrPsRecord (106, 2, 0, "", "", "", "", 102, 2, 17), //106 -> 102
                EfrPsRecord (107, 3, 0, "", "", "", "", 108, 4, 17), //107 -> 108
                EfrPsRecord (108, 4, 0, "", "", "", "", 109, 4, 17), //108 -> 109
                EfrPsRecord (109, 4, 0, "", "", "", "", 111, 6, 17), //109 -> 111
                EfrPsRecord (110, 1, 0, "", "", "", "", 101, 1, 17), //110 -> 101
                EfrPsRecord (101, 1, 0, "", "", "", "", 112, 7, 17), //101 -> 112
            };

            injectedRecords.ForEach(element => TreeExecution.Instance.HandleIndicator(element));

            // These two records repeat pids 104 and 101 with operation 18 instead of 17, and they
            // are sent 5 seconds apart.
            TreeExecution.Instance.HandleIndicator(EfrPsRecord(104, 3, 0, "", "", "", "", 107, 3, 18));
            Thread.Sleep(TimeSpan.FromSeconds(5));
            TreeExecution.Instance.HandleIndicator(EfrPsRecord(101, 1, 0, "", "", "", "", 112, 7, 18));
            Thread.Sleep(TimeSpan.FromSeconds(4));
            // TotalMinutes turns 5 s into about 0.0833 minutes. At this call about 9 s have passed
            // since the 104 record and about 4 s since the 101 record. At the second call, 5 s
            // later, the gaps are about 14 s and 9 s, so both exceed the 5 s passed in.
            TreeExecution.Instance.RemoveOldProcs(TimeSpan.FromSeconds(5).TotalMinutes);
            Thread.Sleep(TimeSpan.FromSeconds(5));
            TreeExecution.Instance.RemoveOldProcs(TimeSpan.FromSeconds(5).TotalMinutes);
            // The expected tree for this test has one top-level node with two children, and the
            // first of those children has one child of its own.
            Assert.IsTrue(MatchTrees(GenerateFakeTreeForRemoveOldProcs(), TreeExecution.Instance.Root));
        }

        [TestMethod]
        public void TreeCapCountsOnlyTheProcessesInTheTree()
        {
            TreeExecution.Instance.Clean();
            Signatures.Instance.RuleMatchCount = 0;
            // TryFind searches from the root with a predicate on PidCreationTime. Every process
            // sent here has creation time 1, so pid 6000 is looked up as "6000_1".
            Func<int, bool> inTree = pid => { TreeNode<ProcessExecutionTree> node; return TreeExecution.Instance.Root.TryFind(ps => ps.PidCreationTime == pid + "_1", out node); };
            // The parent pid and creation time are both 0, and path, args and signer are empty.
            // Only pid, md5 and operation vary between calls.
            Action<int, string, int> send = (pid, md5, operation) => TreeExecution.Instance.HandleIndicator(EfrPsRecord(pid, 1, 0, "", "", md5, "", 0, 0, operation));

            // Processes that stopped without being seen to start take nothing off the total.
            for (int pid = 1; pid <= 100; pid++)
                send(pid, pid.ToString("x32"), 18);
            // An age of 0 is passed, so the 100 stop-only records have been through one removal
            // pass before the counted starts begin.
            TreeExecution.Instance.RemoveOldProcs(0);
            // Each pid gets its own md5: its value as 32 hex digits, so 1000 gives 29 zeros
            // followed by 3e8. No hash repeats in this loop.
            for (int pid = 1000; pid <= 6001; pid++)
                send(pid, pid.ToString("x32"), 17);
            // Pids 1000 to 6000 are 5001 starts, all expected in the tree. Pid 6001, the 5002nd,
            // is expected to be refused.
            Assert.IsTrue(inTree(6000), "one process beyond the limit is still accepted");
            Assert.IsFalse(inTree(6001));

            // Starts that the full tree refuses do not count for their binary's hash.
            for (int pid = 7000; pid < 7000 + Constants.HashDictionaryCountLimit; pid++)
                send(pid, "copied", 17);
            // The loop above sent exactly Constants.HashDictionaryCountLimit starts sharing the
            // md5 "copied" while the tree was full. The assertion below expects that stopping pid
            // 1000 and pruning with age 0 makes room for pid 8000 with that same md5.
            send(1000, 1000.ToString("x32"), 18);
            TreeExecution.Instance.RemoveOldProcs(0);
            send(8000, "copied", 17);
            Assert.IsTrue(inTree(8000));

            // A cleaned tree, full before, takes new processes again.
            TreeExecution.Instance.Clean();
            // Just before Clean the tree is at its cap again, since 8000 took the freed place. For
            // 8001 to be found, Clean has to reset that count as well as the nodes.
            send(8001, "new", 17);
            Assert.IsTrue(inTree(8001));
        }

        private TreeNode<ProcessExecutionTree> GenerateFakeTreeForHandleIndicator()
        {
            TreeNode<ProcessExecutionTree> fakeTree;

            // The root record has pid -1 and zero times. MatchTrees never compares the two roots'
            // values; it only descends from them.
            ProcessExecutionTree rootTreeProc = new ProcessExecutionTree(new RecordPs(-1, 0, 0, string.Empty, string.Empty, string.Empty, string.Empty, 0, 0, 0));//This is fake root
            fakeTree = new TreeNode<ProcessExecutionTree>(rootTreeProc);

            // Children are addressed by index, in the order AddChild was called under each node.
            // Here Children[0] is the first node added to the root, and Children[0].Children[0] is
            // the first node added under that one.
            fakeTree.AddChild(new ProcessExecutionTree(EfrPsRecord(101, 1, 0, "", "", "", "", 112, 7, 17))); //101 -> 112
            fakeTree.Children[0].AddChild(new ProcessExecutionTree(EfrPsRecord(100, 1, 0, "", "", "", "", 101, 1, 17))); //100 -> 101
            fakeTree.Children[0].AddChild(new ProcessExecutionTree(EfrPsRecord(102, 2, 0, "", "", "", "", 101, 1, 17))); //102 -> 101
            fakeTree.Children[0].AddChild(new ProcessExecutionTree(EfrPsRecord(110, 1, 0, "", "", "", "", 101, 1, 17))); //110 -> 101
            fakeTree.Children[0].Children[1].AddChild(new ProcessExecutionTree(EfrPsRecord(103, 2, 0, "", "", "", "", 102, 2, 17))); //103 -> 102
            fakeTree.Children[0].Children[1].AddChild(new ProcessExecutionTree(EfrPsRecord(106, 2, 0, "", "", "", "", 102, 2, 17))); //106 -> 102
            fakeTree.AddChild(new ProcessExecutionTree(EfrPsRecord(109, 4, 0, "", "", "", "", 111, 6, 17))); //109 -> 111
            fakeTree.Children[0].AddChild(new ProcessExecutionTree(EfrPsRecord(105, 4, 0, "", "", "", "", 109, 4, 17))); //105 -> 109
            fakeTree.Children[0].AddChild(new ProcessExecutionTree(EfrPsRecord(108, 4, 0, "", "", "", "", 109, 4, 17))); //108 -> 109
            fakeTree.Children[0].Children[0].AddChild(new ProcessExecutionTree(EfrPsRecord(107, 3, 0, "", "", "", "", 108, 4, 17))); //107 -> 108
            fakeTree.Children[0].Children[0].Children[0].AddChild(new ProcessExecutionTree(EfrPsRecord(104, 3, 0, "", "", "", "", 107, 3, 17))); //104 -> 107

            return fakeTree;
        }

        private TreeNode<ProcessExecutionTree> GenerateFakeTreeForRemoveOldProcs()
        {
            TreeNode<ProcessExecutionTree> fakeTree;

            ProcessExecutionTree rootTreeProc = new ProcessExecutionTree(new RecordPs(-1, 0, 0, string.Empty, string.Empty, string.Empty, string.Empty, 0, 0, 0));//This is fake root
            fakeTree = new TreeNode<ProcessExecutionTree>(rootTreeProc);

            fakeTree.AddChild(new ProcessExecutionTree(EfrPsRecord(109, 4, 0, "", "", "", "", 111, 6, 17))); //109 -> 111
            fakeTree.Children[0].AddChild(new ProcessExecutionTree(EfrPsRecord(105, 4, 0, "", "", "", "", 109, 4, 17))); //105 -> 109
            fakeTree.Children[0].AddChild(new ProcessExecutionTree(EfrPsRecord(108, 4, 0, "", "", "", "", 109, 4, 17))); //108 -> 109
            fakeTree.Children[0].Children[0].AddChild(new ProcessExecutionTree(EfrPsRecord(107, 3, 0, "", "", "", "", 108, 4, 17))); //107 -> 108

            return fakeTree;
        }

        /// <summary>
        /// Pairs each evaluated node with a fake node and, for every child of the evaluated node,
        /// takes the first fake child not yet used. Values are never compared between the pair. The
        /// match fails only when a fake node runs out of unused children, so extra fake children
        /// are ignored. Pairing follows child order, so the order in which the real tree stores
        /// children decides which fake subtree each real child is checked against.
        /// </summary>
        private bool MatchTrees(TreeNode<ProcessExecutionTree> fakeTreeRoot, TreeNode<ProcessExecutionTree> evaluatedTreeRoot)
        {
            //BFS
            Queue<TreeNode<ProcessExecutionTree>> qFake = new Queue<TreeNode<ProcessExecutionTree>>();
            Queue<TreeNode<ProcessExecutionTree>> qEvaluated = new Queue<TreeNode<ProcessExecutionTree>>();
            qFake.Enqueue(fakeTreeRoot);
            qEvaluated.Enqueue(evaluatedTreeRoot);

            // Both queues are pushed in lockstep, so checking only qEvaluated also keeps qFake
            // from being dequeued while empty.
            while (qEvaluated.Count > 0)
            {
                TreeNode<ProcessExecutionTree> fakeTreeNode = qFake.Dequeue();
                TreeNode<ProcessExecutionTree> evaluatedTreeNode = qEvaluated.Dequeue();

                //We need to match children for given rule node
                HashSet<string> matchedProcsFromTree = new HashSet<string>(); //This is to make sure each proc in tree is consumed only ones
                // The set is rebuilt for each evaluated node, so "used" means used among this one
                // fake node's children. Two fake children with the same PidCreationTime count as
                // one.
                foreach (TreeNode<ProcessExecutionTree> ruleNodeChild in evaluatedTreeNode.Children)
                {
                    TreeNode<ProcessExecutionTree> matchedNode = null;
                    if (!MatchChildren(matchedProcsFromTree, ruleNodeChild, fakeTreeNode, out matchedNode))
                    {
                        return false;
                    }
                    qFake.Enqueue(matchedNode);
                    qEvaluated.Enqueue(ruleNodeChild);
                }
            }
            return true;
        }

        private bool MatchChildren(HashSet<string> matchedProcsFromTree, TreeNode<ProcessExecutionTree> ruleNodeChild, TreeNode<ProcessExecutionTree> treeNode, out TreeNode<ProcessExecutionTree> matchedNode)
        {
            // Returns the first fake child whose PidCreationTime is not yet in the set and records
            // it there. It returns false with a null node when every fake child has been used.
            foreach (var child in treeNode.Children)
            {
                if (!matchedProcsFromTree.Contains(child.Value.PidCreationTime))
                {
                    matchedNode = child;
                    matchedProcsFromTree.Add(child.Value.PidCreationTime);
                    return true;
                }
            }

            matchedNode = null;
            return false;
        }

        public RecordPs EfrPsRecord(int pid,
                                long creationTime,
                                long opTime,
                                string path,
                                string args,
                                string md5,
                                string signer,
                                int pPid,
                                long pCreationTime,
                                int operation)
        {
            RecordPs rec = new RecordPs(pid,
                                        creationTime,
                                        opTime,
                                        path,
                                        args,
                                        md5,
                                        signer,
                                        pPid,
                                        pCreationTime,
                                        operation);
            return rec;
        }
    }
}
