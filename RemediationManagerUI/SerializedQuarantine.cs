/*
 * Wraps a Quarantine record as read-only display values: its delete and restore ids become one
 * status, its time is shown as local time, and its MD5 bytes become a hex string. GetPropArray
 * returns these values in a fixed order.
 */
using RemediationServiceContractLib;
using System;

namespace RemediationManagerUI
{
	public class SerializedQuarantine
	{
        public SerializedQuarantine(Quarantine q)
        {
            Q = q;
        }

        public enum SerializedQuarantineStatus
        {
            Quarantined,
            Deleted,
            Restored
        }

        public Int64 Id
        {
            get { return Q.Id; }
        }

        public ClientIdentifier ClientId
        {
            get { return Q.ClientId; }
        }

        public String OriginalPath
        {
            get { return Q.OriginalPath; }
        }

        public SerializedQuarantineStatus Status
        {
            get {
                // Without a DeleteId the entry counts as quarantined even if a RestoreId is set;
                // with both it counts as restored.
                if (!Q.DeleteId.HasValue)
                    return SerializedQuarantineStatus.Quarantined;
                if (Q.RestoreId.HasValue)
                    return SerializedQuarantineStatus.Restored;
                else
                    return SerializedQuarantineStatus.Deleted;
            }
        }

        public DateTime DateTime
        {
            get { return Q.DateTime.ToLocalTime(); }
        }

        public String MD5
        {
            // BitConverter yields uppercase pairs such as "0A-FF"; removing the dashes gives
            // "0AFF".
            get { return BitConverter.ToString(Q.MD5).Replace("-", String.Empty);  }
        }

        public UInt64 Size
        {
            get { return Q.Size; }
        }

        public String IncidentId
        {
            get { return Q.IncidentId; }
        }

        public Object[] GetPropArray()
        {
            // Each index holds one property in this order, so reordering the array changes what
            // each position means.
            return new Object[] { Id, ClientId, OriginalPath, Status, DateTime, MD5, Size, IncidentId };
        }

        private Quarantine Q;
	}
}
