using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ARAPI;
using License;

namespace ZENLAVO.SBA
{
    /// <summary>
    /// The bridge between the AR controller and the agent (through an SBA stub): registers the
    /// UI, pushes the policies the licence allows, turns the agent's status messages into AR
    /// events, and asks the agent for incidents, files and installer runs, waiting for the reply.
    /// </summary>
    public class ARAPI_Impl : ARAPI_Intf, SBAStub.ISBAStubCallback
    {
        public enum MessageType
        {
            Unknown,
            IncidentStatus,
            FileRestorationStatus,
            IncidentTableStatus,
            AffectedDataFilesStatus,
            IncidentQuarantinedFilesStatus,
            RollbackWrongReportedIncidentStatus,
            InstallerPackageExecutionStatus,
        }

        private const string STUB_NAME = "ZENLAVO";
        private const int POLICY_MAIN = 100, POLICY_TE = 200, POLICY_AB = 300, POLICY_COMMON = 400;
        private static readonly TimeSpan ReplyTimeout = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(30);

        private readonly SBAStub.ISBAStub _stub;
        // One of each per process: both guard their state with a mutex shared by all instances.
        private static readonly WaitingList _waiting = new WaitingList();
        private static readonly PolicyGuard _policy = new PolicyGuard();
        private readonly List<AREventListener> _listeners = new List<AREventListener>();
        private readonly Dictionary<Tuple<Guid, MessageType>, object> _frames = new Dictionary<Tuple<Guid, MessageType>, object>();
        private volatile bool _connected;
        private Timer _reconnect;

        public event ARAPIConnectionEventHandler ARAPIConnectionCompleteEvent;

        public ARAPI_Impl(SBAStub.ISBAStub stub)
        {
            _stub = stub;
            Connect();
        }

        /// <summary>
        /// Registers, pushes the policies and asks for the status; the incident table that
        /// answers completes the connection. A failure is reported as an unsuccessful connection.
        /// </summary>
        private void Connect()
        {
            try
            {
                _connected = false;
                _stub.SetCallback(this);
                _stub.RegisterSBAStub(STUB_NAME);
                SendPolicies();
                _stub.AskForInitialStatus();
            }
            catch (Exception e)
            {
                Logger.Error("Unable to connect to the agent", e);
                ThreadPool.QueueUserWorkItem(_ => ARAPIConnectionCompleteEvent?.Invoke(this, new ARAPIConnectionEventArgs { success = false }));
            }
        }

        /// <summary>
        /// Connects again after a pause, so a missing agent is not asked in a tight loop.
        /// </summary>
        public void ReloadConnection()
        {
            _reconnect = new Timer(_ => Connect(), null, ReconnectDelay, Timeout.InfiniteTimeSpan);
        }

        public bool RegisterEventListener(AREventListener eventListener)
        {
            if (eventListener == null)
                return false;
            lock (_listeners)
                _listeners.Add(eventListener);
            return true;
        }

        #region Agent messages
        public void OnStatusReceived(string statusXml)
        {
            MessageType type;
            if (!Enum.TryParse(_stub.GetMessageType(statusXml), out type))
            {
                Logger.Info("Unknown message from the agent: {0}", statusXml);
                return;
            }
            switch (type)
            {
                case MessageType.IncidentStatus:
                    {
                        IncidentStatus incident;
                        if (MelreZo.ParseIncidentStatus(statusXml, out incident))
                            Raise(incident.IncidentState == IncidentStateEnum.ReportReady ? AREventType.QuarantineComplete : AREventType.ARDetection, incident);
                    }
                    break;
                case MessageType.FileRestorationStatus:
                    {
                        FileRestorationStatus status;
                        if (MelreZo.ParseFileRestorationStatus(statusXml, out status))
                            Raise(status.IsLastMessage ? AREventType.FileRestorationComplete : AREventType.FileRestorationStatus, status);
                    }
                    break;
                case MessageType.RollbackWrongReportedIncidentStatus:
                    {
                        RollbackWrongReportedIncidentStatus status;
                        if (MelreZo.ParseRollbackWrongReportedIncidentStatus(statusXml, out status))
                            Raise(status.IsLastMessage ? AREventType.RollbackComplete : AREventType.RollbackStatus, status);
                    }
                    break;
                case MessageType.IncidentTableStatus:
                    {
                        IncidentTableStatus table;
                        if (!MelreZo.ParseIncidentTableStatus(statusXml, out table))
                            break;
                        Reply(Guid.Empty, type, statusXml);
                        if (!_connected)
                        {
                            _connected = true;
                            ARAPIConnectionCompleteEvent?.Invoke(this, new ARAPIConnectionEventArgs { success = true, IncidentTable = table });
                        }
                    }
                    break;
                case MessageType.AffectedDataFilesStatus:
                    {
                        AffectedDataFilesStatus status;
                        if (MelreZo.ParseAffectedDataFileStatus(statusXml, out status))
                            ReplyFrame(status.IncidentID, type, status.MessageInfo, status, (all, next) => all.AffectedFiles = (all.AffectedFiles ?? new AffectedFile[0]).Concat(next.AffectedFiles ?? new AffectedFile[0]).ToArray());
                    }
                    break;
                case MessageType.IncidentQuarantinedFilesStatus:
                    {
                        IncidentQuarantinedFilesStatus status;
                        if (MelreZo.ParseIncidentQuarantinedFilesStatus(statusXml, out status))
                            ReplyFrame(status.IncidentID, type, status.MessageInfo, status, (all, next) => all.QuarantinedFiles = (all.QuarantinedFiles ?? new QuarantinedFile[0]).Concat(next.QuarantinedFiles ?? new QuarantinedFile[0]).ToArray());
                    }
                    break;
                case MessageType.InstallerPackageExecutionStatus:
                    Reply(Guid.Empty, type, statusXml);
                    break;
            }
        }

        private void Raise(AREventType type, object info)
        {
            List<AREventListener> listeners;
            lock (_listeners)
                listeners = _listeners.ToList();
            foreach (var listener in listeners)
            {
                try { listener(new AREvent { EventType = type, EventInfo = info }); }
                catch (Exception e) { Logger.Error("AR event listener failed", e); }
            }
        }

        private void Reply(Guid id, MessageType type, string xml)
        {
            if (_waiting.SetXML(id, type, xml))
                _waiting.SignalEvent(id, type);
        }

        /// <summary>
        /// A reply in frames: kept until its last frame, then handed over as one message.
        /// </summary>
        private void ReplyFrame<T>(Guid id, MessageType type, SBAMessageInfo info, T frame, Action<T, T> merge)
        {
            var key = Tuple.Create(id, type);
            T all;
            lock (_frames)
            {
                object kept;
                if (info != null && info.FrameIndex > 1 && _frames.TryGetValue(key, out kept))
                {
                    all = (T)kept;
                    merge(all, frame);
                }
                else
                    all = frame;
                if (info != null && info.FrameIndex < info.TotalNumOfFrames)
                {
                    _frames[key] = all;
                    return;
                }
                _frames.Remove(key);
            }
            Reply(id, type, all.Serialize());
        }
        #endregion

        #region Requests
        /// <summary>
        /// Sends the request and waits for its reply; null when none came in time.
        /// </summary>
        private string Ask(Guid id, MessageType type, Action send)
        {
            EventWaitHandle reply;
            _waiting.Add(id, type, out reply);
            try
            {
                send();
                if (!reply.WaitOne(ReplyTimeout))
                {
                    Logger.Error("No {0} from the agent", type);
                    return null;
                }
                return _waiting.GetXML(id, type);
            }
            catch (Exception e)
            {
                Logger.Error("Request for " + type + " failed", e);
                return null;
            }
            finally
            {
                _waiting.Remove(id, type);
            }
        }

        private static SBAMessageInfo NewMessageInfo()
        {
            return new SBAMessageInfo { MessageID = Guid.NewGuid().ToString(), FrameIndex = 1, TotalNumOfFrames = 1, Time = DateTime.UtcNow };
        }

        private bool Send(string commandXml)
        {
            try
            {
                _stub.SendCommand(commandXml);
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Unable to send a command to the agent", e);
                return false;
            }
        }

        public IncidentStatus[] GetIncidents()
        {
            var xml = Ask(Guid.Empty, MessageType.IncidentTableStatus, () => _stub.AskForInitialStatus());
            IncidentTableStatus table;
            return xml != null && MelreZo.ParseIncidentTableStatus(xml, out table) ? table.IncidentsList : null;
        }

        public AffectedDataFilesStatus GetAffectedFiles(Guid incidentID)
        {
            var xml = Ask(incidentID, MessageType.AffectedDataFilesStatus,
                () => _stub.SendCommand(new AskAffectedDataFilesCommand { MessageInfo = NewMessageInfo(), IncidentID = incidentID }.Serialize()));
            AffectedDataFilesStatus status;
            return xml != null && MelreZo.ParseAffectedDataFileStatus(xml, out status) ? status : null;
        }

        public IncidentQuarantinedFilesStatus GetQuarantinedFiles(Guid incidentID)
        {
            var xml = Ask(incidentID, MessageType.IncidentQuarantinedFilesStatus,
                () => _stub.SendCommand(new AskIncidentQuarantinedFilesCommand { MessageInfo = NewMessageInfo(), IncidentID = incidentID }.Serialize()));
            IncidentQuarantinedFilesStatus status;
            return xml != null && MelreZo.ParseIncidentQuarantinedFilesStatus(xml, out status) ? status : null;
        }

        public InstallerPackageExecutionStatus RunInstaller(string installerPath, string args = "/S")
        {
            var xml = Ask(Guid.Empty, MessageType.InstallerPackageExecutionStatus,
                () => _stub.SendCommand(new RunInstallerPackageCommand { MessageInfo = NewMessageInfo(), InstallerPackagePath = installerPath, InstallerPackageArguments = args }.Serialize()));
            InstallerPackageExecutionStatus status;
            return xml != null && MelreZo.ParseInstallerPackageExecutionStatus(xml, out status) ? status : null;
        }

        public bool RepairEncryptedFiles(Guid IncidentId)
        {
            return Send(new RestoreAffectedFilesCommand { MessageInfo = NewMessageInfo(), IncidentID = IncidentId }.Serialize());
        }

        public bool RollbackIncident(IncidentStatus Incident)
        {
            return Send(new RollbackWrongReportedIncidentCommand { MessageInfo = NewMessageInfo(), IncidentID = Incident.IncidentID }.Serialize());
        }

        /// <summary>
        /// Alive while the agent takes a request.
        /// </summary>
        public bool HeartBeat()
        {
            try
            {
                _stub.AskForInitialStatus();
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Agent heartbeat failed", e);
                return false;
            }
        }
        #endregion

        #region Policies
        public bool AreBladesEnabled()
        {
            return PolicyGenerator.IsAntiRansomEnabled();
        }

        public bool EnableBlades()
        {
            PolicyGenerator.SerializeAntiRansomState(true);
            PolicyGenerator.SerializeForensicsState(true);
            return SendPolicies();
        }

        public bool DisableBlades()
        {
            PolicyGenerator.SerializeAntiRansomState(false);
            PolicyGenerator.SerializeForensicsState(false);
            return SendPolicies();
        }

        public bool EnableMonitoringMode()
        {
            PolicyGenerator.SerializeMonitoringState(true);
            return SendPolicies();
        }

        public bool DisableMonitoringMode()
        {
            PolicyGenerator.SerializeMonitoringState(false);
            return SendPolicies();
        }

        /// <summary>
        /// Pushes the four policies, as the settings and the licence make them now, the main one
        /// last; nothing goes to the agent unless the licence allows automatic response.
        /// </summary>
        private bool SendPolicies()
        {
            if (!LicenseManager.Manager.IsFeatureEnabled(FeatureIdentifiers.AutomaticResponse))
            {
                Logger.Info("GATED: policies not sent to the agent");
                return false;
            }
            var main = PolicyGenerator.GenerateMainPolicy();
            if (main == null)
                return false;
            _policy.SetCurrentPolicy(main);
            try
            {
                var others = new[]
                {
                    Tuple.Create(POLICY_TE, PolicyGenerator.GenerateThreatEmulationPolicy()),
                    Tuple.Create(POLICY_AB, PolicyGenerator.GenerateAntiBotPolicy()),
                    Tuple.Create(POLICY_COMMON, PolicyGenerator.GenerateCommonClientPolicy()),
                };
                foreach (var policy in others.Where(p => p.Item2 != null))
                    _stub.SetPolicy(policy.Item1, policy.Item2, "");
                _stub.SetPolicy(POLICY_MAIN, main, "");
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Unable to send the policies to the agent", e);
                return false;
            }
        }

        /// <summary>
        /// The agent asks for a policy: the main one as last sent, the others made now.
        /// </summary>
        public void GetPolicy(int PolicyID, ref string policy, ref string template)
        {
            switch (PolicyID)
            {
                case POLICY_MAIN: policy = _policy.PolicyExists() ? _policy.GetCurrentPolicy() : PolicyGenerator.GenerateMainPolicy(); break;
                case POLICY_TE: policy = PolicyGenerator.GenerateThreatEmulationPolicy(); break;
                case POLICY_AB: policy = PolicyGenerator.GenerateAntiBotPolicy(); break;
                case POLICY_COMMON: policy = PolicyGenerator.GenerateCommonClientPolicy(); break;
            }
            template = "";
        }
        #endregion
    }
}
