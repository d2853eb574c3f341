using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using ZACSCommon;

namespace CmnTelem
{
    public class TelemetrySinkConfirmationArgs<TSubType> : EventArgs
    {
        public readonly TSubType action;
        public readonly bool success;

        public TelemetrySinkConfirmationArgs(TSubType action, bool success)
        {
            this.action = action;
            this.success = success;
        }
    }

    public delegate void TelemetryConfirmationHandler<TSubType>(object sender, TelemetrySinkConfirmationArgs<TSubType> args);

    /// <summary>
    /// Where events go: a log, a server. A sink that reports back raises the confirmation.
    /// </summary>
    public interface ITelemetrySink<TSubType>
    {
        void Submit(TSubType SubType, Dictionary<Key, string> SubmitParams);
        void Refresh();
        event TelemetryConfirmationHandler<TSubType> TelemetryConfirmationHandlerEvent;
    }

    /// <summary>
    /// Whether an event passes, decided when it is submitted.
    /// </summary>
    public class GatePolicy
    {
        private readonly Func<bool> _isOpen;

        public GatePolicy(Func<bool> isOpen) { _isOpen = isOpen; }

        public bool IsOpen { get { return _isOpen(); } }

        public static readonly GatePolicy Open = new GatePolicy(() => true);
    }

    public class SinkGatePolicy : GatePolicy
    {
        public SinkGatePolicy(Func<bool> isOpen) : base(isOpen) { }
    }

    /// <summary>
    /// An application's telemetry: an event passes its submit gate, gets the values every event
    /// carries, and goes to each sink whose gate lets it through. Sending runs on a thread of its
    /// own, so the caller never waits on a server.
    /// </summary>
    public abstract class CTelemetry<TSubType>
    {
        protected ITelemetrySink<TSubType>[] m_Sinks = new ITelemetrySink<TSubType>[0];
        protected string m_DeviceId, m_SKU, m_OS, m_Architecture, m_OEM, m_VersionStr;

        protected CTelemetry() { }

        public void Submit(TSubType SubType)
        {
            Submit(SubType, new Dictionary<Key, string>());
        }

        public void Submit(TSubType SubType, Dictionary<Key, string> SubmitParams)
        {
            var values = new Dictionary<Key, string>(SubmitParams ?? new Dictionary<Key, string>());
            var thread = new Thread(() => Send(SubType, values)) { IsBackground = true, Name = "Telemetry " + SubType };
            thread.Start();
        }

        /// <summary>
        /// Sends the event now, on the caller's thread.
        /// </summary>
        protected internal void Send(TSubType SubType, Dictionary<Key, string> values)
        {
            try
            {
                if (!GetSubmitGate(SubType).IsOpen)
                    return;
                values[Key.EventType] = SubType.ToString();
                values[Key.MessageSentTime] = (EnvironmentSettings.Common?.UtcNow ?? DateTime.UtcNow).ToString("o", CultureInfo.InvariantCulture);
                values[Key.UserName] = UserName;
                values[Key.DeviceId] = DeviceId;
                values[Key.SKU] = SKU;
                values[Key.OS] = OS;
                values[Key.Architecture] = Architecture;
                values[Key.OEM] = OEM;
                values[Key.Version] = VersionStr;
            }
            catch (Exception e)
            {
                Logger.Error("Telemetry " + SubType + " not sent", e);
                return;
            }
            foreach (var sink in m_Sinks)
            {
                try
                {
                    if (GetSinkGate(sink, SubType).IsOpen)
                        sink.Submit(SubType, new Dictionary<Key, string>(values));
                }
                catch (Exception e)
                {
                    Logger.Error("Telemetry sink " + sink.GetType().Name + " failed", e);
                }
            }
        }

        public void Refresh()
        {
            foreach (var sink in m_Sinks)
                sink.Refresh();
        }

        protected virtual GatePolicy GetSubmitGate(TSubType SubType) { return GatePolicy.Open; }
        protected virtual GatePolicy GetSinkGate(ITelemetrySink<TSubType> Sink, TSubType SubType) { return GatePolicy.Open; }

        protected virtual string UserName { get { return null; } }
        protected virtual string DeviceId { get { return m_DeviceId; } }
        protected virtual string SKU { get { return m_SKU; } }
        protected virtual string OS { get { return m_OS; } }
        protected virtual string Architecture { get { return m_Architecture; } }
        protected virtual string OEM { get { return m_OEM; } }
        protected virtual string VersionStr { get { return m_VersionStr; } }
    }
}
