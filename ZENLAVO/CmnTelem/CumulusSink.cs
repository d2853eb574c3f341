/*
 * Turns one submission's parameter dictionary into a single-event message, rewrites its sent time
 * as whole Unix seconds, posts it through the active license manager and reports the upload result
 * to any confirmation subscribers.
 */
using System;
using System.Collections.Generic;

namespace CmnTelem
{
    public class CumulusSink<TSubType> : ITelemetrySink<TSubType>
    {


        private SinkGatePolicy m_Gate;

        public event TelemetryConfirmationHandler<TSubType> TelemetryConfirmationHandlerEvent;

        /// <summary>
        /// SubmitParams must hold a MessageSentTime that Convert.ToDateTime can parse, or Submit
        /// throws before anything is sent; the caller's dictionary is changed in place.
        /// </summary>
        public void Submit(TSubType SubType, Dictionary<Key, string> SubmitParams)
        {
            License.CumulusAPI.EventMessage telemetryEvent = new License.CumulusAPI.EventMessage();

            //Gather common data
            System.DateTime dtSent = Convert.ToDateTime(SubmitParams[Key.MessageSentTime]);
            // The cast below drops fractional seconds, so one day and 0.9 seconds past the epoch
            // is sent as 86400.
            double sentSecs = dtSent.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            long sentTime = (long)sentSecs;

            telemetryEvent.msgSentTime = sentTime.ToString();
            SubmitParams.Remove(Key.MessageSentTime);
            SubmitParams.Add(Key.MessageSentTime, telemetryEvent.msgSentTime);

            telemetryEvent.eventList = new List<Dictionary<CmnTelem.Key, string>>();
            telemetryEvent.eventList.Add(SubmitParams);
            bool telemetryResult = UploadToCumulus(telemetryEvent);

            if (this.TelemetryConfirmationHandlerEvent != null)
            {
                TelemetrySinkConfirmationArgs<TSubType> eventArgs = new TelemetrySinkConfirmationArgs<TSubType>(SubType, telemetryResult);
                TelemetryConfirmationHandlerEvent(this, eventArgs);
            }

        }

        public void Refresh() { }

        public SinkGatePolicy Gate
        {
            get { return m_Gate; }
            set { m_Gate = value; }
        }

        /// <summary>
        /// The cast throws InvalidCastException unless the active manager is a
        /// CumulusLicenseManager.
        /// </summary>
        private static bool UploadToCumulus(License.CumulusAPI.EventMessage eventMessage)
        {
            return ((License.CumulusLicenseManager)License.LicenseManager.Manager).PostClientEvent(eventMessage);
        }

    }
}
