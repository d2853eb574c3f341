/*
 * Lets an outside runner call each MSTest test as a plain method that returns a bool instead of
 * throwing. Each method creates a new instance of one test class and calls one of its test
 * methods. A normal return maps to true. Any exception, including a failed Assert, maps to false,
 * and its message is written to the console. The result passes through the shared instance field
 * testSuccess before it is returned. The wrapped tests reset and use engine singletons such as
 * Core.Engine.Instance and Signatures.Instance, so running them one after another affects that
 * shared engine state.
 */
using System;

namespace NGAV.UnitTests
{
    public class IntegrationWithNUnitTests
    {
        static Type _source = typeof(IntegrationWithNUnitTests);
        /// <summary>
        /// Eager static instance, created when the class is first initialized; the implicit public
        /// constructor still allows other instances.
        /// </summary>
        private static readonly IntegrationWithNUnitTests _instance = new IntegrationWithNUnitTests();
        /// <summary>
        /// Holds the last result only; every wrapper method overwrites it in both the try and the
        /// catch branch before returning it.
        /// </summary>
        bool testSuccess;

        public static IntegrationWithNUnitTests Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Blocks for at least ten seconds, because SignaturesParserCheck waits that long for the
        /// engine before asserting four rule matches.
        /// </summary>
        public bool SignaturesRuleTest()
        {
            UnitTestEvaluateSignatures testEvaluateSignatures = new UnitTestEvaluateSignatures();
            try
            {
                testEvaluateSignatures.SignaturesParserCheck();
                testSuccess = true;
            }
            catch (Exception exc)
            {
                testSuccess = false;
                // Only the message is printed, so a failed Assert shows its text without a stack
                // trace.
                Console.WriteLine(exc.Message);
            }


            return testSuccess;
        }

        /// <summary>
        /// Uses a new UnitTestTreeExecution instance, as RemoveOldProcsFromTree does, so no
        /// test-class state carries over between the two calls.
        /// </summary>
        public bool TreeBuildTest()
        {
            UnitTestTreeExecution testTree = new UnitTestTreeExecution();
            try
            {
                testTree.ExecutionTreeBuildTest();
                testSuccess = true;
            }
            catch (Exception exc)
            {
                testSuccess = false;
                Console.WriteLine(exc.Message);
            }


            return testSuccess;
        }

        public bool RemoveOldProcsFromTree()
        {
            UnitTestTreeExecution testTree = new UnitTestTreeExecution();
            try
            {
                testTree.ExecutionTreeRemoveOldProcsTest();
                testSuccess = true;
            }
            catch (Exception exc)
            {
                testSuccess = false;
                Console.WriteLine(exc.Message);
            }


            return testSuccess;
        }

        /// <summary>
        /// Finishes without any wait, because the op mask test only builds records and queries
        /// HelperOpMask, without the engine.
        /// </summary>
        public bool OpMaskTest()
        {
            UnitTestHelperOpMask helperOpMask = new UnitTestHelperOpMask();
            try
            {
                helperOpMask.EvaluateHelperOpMaskFunctionallity();
                testSuccess = true;
            }
            catch (Exception exc)
            {
                testSuccess = false;
                Console.WriteLine(exc.Message);
            }


            return testSuccess;
        }

        /// <summary>
        /// Blocks for about eight seconds, the sum of the sleeps in EvaluateCounterResetByInterval.
        /// </summary>
        public bool IndicatorCountTest()
        {
            UnitTestIndicatorCountByInterval indicatorCount = new UnitTestIndicatorCountByInterval();
            try
            {
                indicatorCount.EvaluateCounterResetByInterval();
                testSuccess = true;
            }
            catch (Exception exc)
            {
                testSuccess = false;
                Console.WriteLine(exc.Message);
            }


            return testSuccess;
        }

        /// <summary>
        /// Loads the engine policy through ApplyPolicy before checking exclusions, so the outcome
        /// depends on the policy configuration present at run time.
        /// </summary>
        public bool PolicyExclutionTest()
        {
            UnitTestPolicyExclution testPolicyExclution = new UnitTestPolicyExclution();
            try
            {
                testPolicyExclution.TestPolicyExclution();
                testSuccess = true;
            }
            catch (Exception exc)
            {
                testSuccess = false;
                Console.WriteLine(exc.Message);
            }


            return testSuccess;
        }

        public bool GenerateJsonAfterMatching() {
            UnitTestGenerateJsonAfterMatching generateJsonTest = new UnitTestGenerateJsonAfterMatching();
            try
            {
                generateJsonTest.ValidateCreationOfMatchingInfoJson();
                testSuccess = true;
            }
            catch (Exception exc)
            {
                testSuccess = false;
                Console.WriteLine(exc.Message);
            }
            return testSuccess;
        }

        public bool UnitTestCamouflageTest()
        {
            UnitTestCamouflageTest camouflageTest = new UnitTestCamouflageTest();
            try
            {
                camouflageTest.CamouflageCheckTest();
                testSuccess = true;
            }
            catch (Exception exc)
            {
                testSuccess = false;
                Console.WriteLine(exc.Message);
            }
            return testSuccess;
        }

        /// <summary>
        /// Blocks for at least seven seconds while the engine processes the queued process records,
        /// then expects exactly one rule match.
        /// </summary>
        public bool CheckHashCopySuspiciousEvent()
        {
            UnitTestHashCopy unitTestHash = new UnitTestHashCopy();
            try
            {
                unitTestHash.CheckHashCopySuspiciousEvent();
                testSuccess = true;
            }
            catch (Exception exc)
            {
                testSuccess = false;
                Console.WriteLine(exc.Message);
            }

            return testSuccess;
        }

    }

}
