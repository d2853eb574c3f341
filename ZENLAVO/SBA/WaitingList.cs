/**
  * Class handling mutexing ability to provide exlusion to process queries for specific file
  */


using System;
using System.Collections.Generic;
using System.Threading;
using ZACSCommon;
using System.Windows.Threading;

namespace ZENLAVO.SBA
{
    /// <summary>
    /// Lets a request thread wait for a reply keyed by request ID and message type; the reply XML
    /// is stored until the waiter reads it.
    /// </summary>
    class WaitingList
    {
        // Define Types
        // Waiting Key -
        private class WaitingFor
        {
            public Guid ID { get; set; }
            public ARAPI_Impl.MessageType MT { get; set; }

            public WaitingFor(Guid id, ARAPI_Impl.MessageType mt)
            {
                this.ID = id;
                this.MT = mt;
            }

            #region Overriden Methods
            public override bool Equals(object obj)
            {
                if (obj == null || obj is WaitingFor == false)
                {
                    return false;
                }

                // Two keys match only when both ID and message type match, as the dictionary
                // needs.
                return (((WaitingFor)obj).ID.Equals(ID) && ((WaitingFor)obj).MT == MT) ? (true) : (false);
            }

            public override int GetHashCode()
            {
                return GetHashCodeInternal(ID, MT);
            }
            /// <summary>
            /// Mixes the Guid hash and the message type value so keys that differ in either usually
            /// land in different buckets.
            /// </summary>
            private static int GetHashCodeInternal(Guid id, ARAPI_Impl.MessageType mt)
            {
                int hash1 = id.GetHashCode();
                int hash2 = (int)mt;

                int hash = 0x7E53A269; // base constant

                // algorithm: Jenkins hash
                hash = -1521134295 * hash + hash1;   // -1521134295 is a prime number 
                hash += hash << 10;
                hash ^= hash >> 6;

                hash = -1521134295 * hash + hash2;
                hash += hash << 10;
                hash ^= hash >> 6;
                return hash;
            }
            #endregion
        }
        
        // waiting contents map/value
        private class WaitContents
        {
            public EventWaitHandle ewh { get; set; }
            public string xml { get; set; }
            /// <summary>
            /// Counts Add calls for the same key; the entry is removed only when Remove brings it
            /// to zero.
            /// </summary>
            private int referenceCount { get; set; }

            public WaitContents(EventWaitHandle handle, string xmlstring)
            {
                ewh = handle;
                xml = xmlstring;
                referenceCount = 1;
            }

            public void IncreaseReferenceCount()
            {
                ++referenceCount;
            }
            public void DecreaseReferenceCount()
            {
                --referenceCount;
            }
            public bool Destroyable()
            {
                return (referenceCount == 0);
            }
        }

        // Instance Members
        private Dictionary<WaitingFor, WaitContents> map;
        /// <summary>
        /// One per instance, guarding this instance's map.
        /// </summary>
        private Mutex mut;

        public WaitingList()
        {
            map = new Dictionary<WaitingFor, WaitContents>();
            mut = new Mutex();
        }

        // d'tor

        ~WaitingList()
        {
            // for each pair in map, delete wait handle
            foreach(KeyValuePair<WaitingFor,WaitContents> kvp in map)
            {
                kvp.Value.ewh.Dispose();
            }

            map.Clear();
            mut.Dispose();
        }
        
        // Add 
        // @Description  - Add's a new event to the waitng list
        // @Arguments    - id of the process, mt type of string, out param for event
        // @RETURN       - True if new item was added or already existed
        //               - False for message types that are not waited on
        public bool Add(Guid id, ARAPI_Impl.MessageType mt, out EventWaitHandle ewh)
        {
            // Status messages are not waited on, so no handle is made and the caller gets null.
            if (mt == ARAPI_Impl.MessageType.IncidentStatus || mt == ARAPI_Impl.MessageType.FileRestorationStatus)
            {
                ewh = null;
                return false;
            }

            WaitingFor wf = new WaitingFor(id, mt);
            // Manual reset keeps the event signalled, so every thread sharing the key is released,
            // even ones that start waiting late.
            EventWaitHandle newEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
            WaitContents newWC = new WaitContents(newEvent, "");
            bool ret = true;
            mut.WaitOne();

            try
            {
                // A duplicate key throws; the existing entry is then shared and its count raised
                // instead.
                map.Add(wf, newWC);
                ewh = newEvent;
            }
            catch(ArgumentException)
            {
                Logger.Debug("Add: Key already exists. ID: {0}. MT: {1}.", id, mt);
                newEvent.Dispose();

                // Need to update referccount...
                WaitContents exitingWC;
                ret = map.TryGetValue(wf, out exitingWC);
                exitingWC.IncreaseReferenceCount();

                ewh = exitingWC.ewh;
            }

            mut.ReleaseMutex();
            return ret;
        }

        // Remove
        // @Description - Remove the event from the list. 
        //                Also erases event from memory if no longer used
        // @Arguments   - id and type to determine if event in list
        // @Returns     -  True - if it exists, false otherwise
        public bool Remove(Guid id, ARAPI_Impl.MessageType mt)
        {
            WaitingFor wf = new WaitingFor(id, mt); // interface requires ID & mt

            WaitContents value;
            // The lookup is done while holding the mutex.
            mut.WaitOne();
            if (map.TryGetValue(wf, out value) == false)
            {
                mut.ReleaseMutex();
                Logger.Info("[WaitingList][Remove] Failed to find key. ID: {0}. MT: {1}", id, mt);
                return false;
            }

            value.DecreaseReferenceCount();
            
            // destoyable?
            if (value.Destroyable() == false)
            {
                // not yet
                mut.ReleaseMutex();
                return true;
            }
            
            // Yes, destroyable
            value.ewh.Dispose();

            bool ret;
            ret = map.Remove(wf);
            mut.ReleaseMutex();
            return ret;
        }

        // GetXML
        // @Description  - get the string value in the waiting list for the given ID and MT
        // @Arguments    -  id and mt
        // @Returns      -  the XML, or emptystring if not found (ID and MT not found)
        public string GetXML(Guid id, ARAPI_Impl.MessageType mt)
        {
            var item = GetContents(id, mt);
            if (item == null)
            {
                // An empty string also means not found, and it matches a fresh entry with no reply
                // yet.
                return string.Empty;
            }
            else
            {
                return item.xml;
            }
        }

        // SetXML
        // @Description -  Sets the XML result to the waiting XML map
        // @Arguments   - id, mt for the key, and xml to be set
        // @Returns     - True if successfully set, or false otherwise
        public bool SetXML(Guid id, ARAPI_Impl.MessageType mt, string xmlIn)
        {
            var item = GetContents(id, mt);
            if (item == null)
            {
                return false;
            }

            mut.WaitOne();
            item.xml = xmlIn;
            mut.ReleaseMutex();
            return true;
        }

        // SignalEvent
        // @Description  - Signal the event to release the waiting thread
        // @Arguments    -  id, mt of the event, to release the waitng thread
        // @Returns      - true if success, and false if not
        public bool SignalEvent(Guid id, ARAPI_Impl.MessageType mt)
        {
            var item = GetContents(id, mt);
            if (item == null)
            {
                return false; // not in the list
            }

            try
            {
                // Setting a disposed handle throws ObjectDisposedException, reported as false.
                item.ewh.Set();
            }
            catch (System.ObjectDisposedException e)
            {
                Logger.WarningOnce("SignalEvent Failed because {0}, returning false", e.Message);
                return false;
            }
            return true;
        }

        private WaitContents GetContents(Guid id, ARAPI_Impl.MessageType mt)
        {
            WaitingFor wf = new WaitingFor(id, mt); // interface requires ID & mt

            WaitContents value;
            mut.WaitOne();
            bool found = map.TryGetValue(wf, out value);
            mut.ReleaseMutex();
            if (found == false)
            {
                return null;
            }
            return value;
        }



    }
}
