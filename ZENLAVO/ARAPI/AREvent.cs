/*
 * Data holders: an event type with an untyped payload, and connection success plus incident-table
 * status.
 */
using System;

namespace ARAPI
{
    public class AREvent
    {
        public AREventType EventType { get; set; }
        public object EventInfo { get; set; }
    }

    public class ARAPIConnectionEventArgs : EventArgs
    {
        public bool success { get; set; }
        public IncidentTableStatus IncidentTable { get; set; }
    }
}
