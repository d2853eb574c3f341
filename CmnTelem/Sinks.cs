using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Telemetry.Core;

namespace CmnTelem
{
    /// <summary>
    /// The application's own record of its events: one log line each.
    /// </summary>
    public class ZAEventTrackerSink<TSubType> : ITelemetrySink<TSubType>
    {
        public event TelemetryConfirmationHandler<TSubType> TelemetryConfirmationHandlerEvent;

        public void Submit(TSubType SubType, Dictionary<Key, string> SubmitParams)
        {
            ZACSCommon.Logger.Info("EVENT {0}", string.Join("\t", SubmitParams.Where(p => p.Key != Key.Payload).Select(p => p.Key + "=" + p.Value)));
            TelemetryConfirmationHandlerEvent?.Invoke(this, new TelemetrySinkConfirmationArgs<TSubType>(SubType, true));
        }

        public void Refresh() { }
    }

    /// <summary>
    /// Events that carry a data-lake request (Key.Payload, JSON) go to the telemetry service of
    /// the suite (006), which posts it; the confirmation tells whether the server took it.
    /// </summary>
    public class DatalakeSink<TSubType> : ITelemetrySink<TSubType>
    {
        public event TelemetryConfirmationHandler<TSubType> TelemetryConfirmationHandlerEvent;

        public void Submit(TSubType SubType, Dictionary<Key, string> SubmitParams)
        {
            string payload;
            bool success = false;
            if (SubmitParams.TryGetValue(Key.Payload, out payload))
            {
                var request = JsonConvert.DeserializeObject<TelemetryRequest>(payload);
                success = EPTelemetryAPI.PostTelemetry(request) == TelemetryResult.Success;
            }
            else
                ZACSCommon.Logger.Warning("Data lake event {0} has no payload", SubType);
            TelemetryConfirmationHandlerEvent?.Invoke(this, new TelemetrySinkConfirmationArgs<TSubType>(SubType, success));
        }

        public void Refresh() { }
    }
}
