/*
 * Sends enforcement decisions for a ForensicsEvent to the remediation service through one shared
 * proxy. Initialize must run first: it registers the client with RemediationProxy and creates the
 * proxy, and if that throws, the failure goes to telemetry and the automation logs and the proxy
 * stays null, after which EnforceAction only logs. Quarantine and Delete become RemediateFile
 * requests whose completion RemediationCallbackWrapper only logs; Ignore and any other action are
 * marked successful at once.
 */
using NGAV.Core.Reporting;
using NGAV.Logging;
using RemediationProxyLib;
using RemediationServiceContractLib;
using System;
using NGAV.Const;
using NGAV.Core.Notification;
using NGAV.Tool;

namespace NGAV.Core.Enforcement
{
    public class Remediation
    {
        private static Type _source = typeof(Remediation);
        /// <summary>
        /// Null until Initialize succeeds; its presence is the only signal the other methods use to
        /// tell whether remediation is available.
        /// </summary>
        private RemediationProxy _proxy;


        /// <summary>
        /// Private constructor; the single instance is reached through Instance.
        /// </summary>
        private Remediation()
        {
        }

        private static readonly Remediation _instance = new Remediation();
        public static Remediation Instance { get { return _instance; } }

        public void Initialize()
        {
            try
            {
                RemediationProxy.Initialize(ClientIdentifier.NGAV);
                _proxy = new RemediationProxy();
                Logger.Instance.Log(LogLevel.Info, _source, "Remediation initialized");
            }
            catch (Exception ex)
            {
                var msg =  string.Format(@"Failed to initialize remidiation: Exception: {0}", ex.ToString());
                NGAV.Core.Reporting.ReporteringTelemetry.ReportException(_source, ex, TelemetryStability.Exception, msg);
                // The exception is swallowed here, so a caller cannot tell from Initialize itself
                // whether it succeeded.
                AutomationLogs.Instance.WriteDiff(DiffToolType.Failure, msg, ex);
            }
        }

        public void Deinitialize()
        {
            // Static deinitialization runs only when a proxy was created; _proxy is not cleared
            // afterwards.
            if (_proxy != null)
            {
                RemediationProxy.Deinitialize();
            }
            Logger.Instance.Log(LogLevel.Info, _source, "Remediation deinitialized");
        }

        public void EnforceAction(ForensicsEvent fileForensics)
        {
            Logger.Instance.Log(LogLevel.Info, _source, @"  Enforcing action for: 
                    PidCreationTime: {0}
                    Path: {1}
                    EnforcementType: {2}
                    EnforcementAction: {3}
                    IncidentId: {4}",
                            fileForensics.PidCreationTime,
                            fileForensics.Path,
                            fileForensics.EnforcementType.ToString(),
                            fileForensics.EnforcementAction.ToString(),
                            fileForensics.incidentId);

            if (_proxy != null)
            {
                RemediationCallbackWrapper callbackWrapper = new RemediationCallbackWrapper();
                switch (fileForensics.EnforcementAction)
                {
                    case EnforcementAction.Quarantine:
                        // IsEnforcementSuccessful is not set on this path and keeps its prior
                        // value.
                        _proxy.RemediateFile(fileForensics.Path, RemediationType.Quarantine, fileForensics.incidentId,true, callbackWrapper.GetRemediationCallback());
                        break;
                    case EnforcementAction.Delete:
                        _proxy.RemediateFile(fileForensics.Path, RemediationType.Delete, fileForensics.incidentId, true, callbackWrapper.GetRemediationCallback());
                        break;
                    case EnforcementAction.Ignore:
                        // Ignore and unlisted actions need no service call and count as successful
                        // right away.
                        fileForensics.IsEnforcementSuccessful = true;
                        break;
                    default:
                        fileForensics.IsEnforcementSuccessful = true;
                        break;
                }
            }
        }
    }

    #region helper classes

    public class RemediationCallbackWrapper
    {
        private static Type _source = typeof(RemediationCallbackWrapper);
        /// <summary>
        /// Only logs the request's result fields; it does not update the ForensicsEvent that caused
        /// the request.
        /// </summary>
        public void Notify(RequestInfo requestInfo)
        {
            Logger.Instance.Log(LogLevel.Info, _source, @"
                QuarantineId: {0}
                RequestId ID: {1}
                Status: {2}
                IncidentId: {3}
                Value: {4}",
                requestInfo.QuarantineId,
                requestInfo.RequestId,
                requestInfo.Status,
                requestInfo.IncidentId,
                requestInfo.Value);
        }

        public RemediationCallback GetRemediationCallback()
        {
            var callback = new RemediationCallback(Notify);
            return callback;

        }
    }
    #endregion
}
