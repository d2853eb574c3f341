using System;
using System.Threading;
using ZACSCommon;

namespace ZENLAVO.SBA
{
    /// <summary>
    /// Holds the latest policy XML behind a mutex so readers and writers on different threads see a
    /// whole value.
    /// </summary>
    class PolicyGuard
    {
        private string CurrentPolicyXML;
        /// <summary>
        /// One mutex per instance, guarding that instance's policy value.
        /// </summary>
        private Mutex mut;

        // c_tor--
        public PolicyGuard()
        {
            // create the mutex
            mut = new Mutex();
        }// --

        // destroctor --
        ~PolicyGuard()
        {
            // release the mutex
            mut.Dispose();
        }

        // GetCurrentPolicy --
        // @Description  - GetCurrent Policy in thread safe way
        // @Arguments    - 
        // @Returns      - Policy or NULL
        public string GetCurrentPolicy()
        {
            try
            {
                mut.WaitOne();
                // The finally block releases the mutex after the return value is taken.
                return CurrentPolicyXML;
            }
            catch(Exception e)
            {
                Logger.Error("[PolicyGuard][GetCurrentPolicy] {0}", e.Message);
                // If WaitOne throws, finally still calls ReleaseMutex on a mutex this thread may
                // not own.
                return String.Empty;
            }
            finally
            {
                mut.ReleaseMutex();
            }
        } // --

        // SetCurrentPolicy --
        // @Description  - set the Current Policy in a Thread Safe Way
        // @Arguments    - New Policy
        // @Returns      - Void
        public void SetCurrentPolicy(string NewPolicy)
        {
            // Null or empty input is refused, so a stored policy is never replaced by nothing.
            if (string.IsNullOrEmpty(NewPolicy) == true)
            {
                Logger.Fatal("[PolicyGuard][SetCurrentPolicy] Empty policy!!!");
                return;
            }

            try
            {
                mut.WaitOne();
                CurrentPolicyXML = NewPolicy;
            }
            catch(Exception e)
            {
                Logger.Fatal("[PolicyGuard][SetCurrentPolicy] {0}", e.Message);
            }
            finally
            {
                mut.ReleaseMutex();
            }
        } // --


        public bool PolicyExists()
        {
            // Reads without the mutex.
            return (!string.IsNullOrEmpty(CurrentPolicyXML));
        }
    }
}
