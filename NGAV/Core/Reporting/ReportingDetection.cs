/*
 * Handles one rule match end to end. It picks the enforcement action for the rule's confidence
 * from policy, settles the enforcement type, and records the event for Kibana and forensics. It
 * then enforces the action unless the type is Silent. Any failure is reported to telemetry with
 * the rule name and not rethrown.
 */
using EPNetUtils.Helper;
using NGAV.Const;
using NGAV.Core.Configuration;
using NGAV.Core.Connectors.DiagToolKit;
using NGAV.Core.DataAggregation.Process;
using NGAV.Core.Enforcement;
using NGAV.Core.Reporting.Kibana;
using NGAV.Core.Signatures.Parser;
using NGAV.Engine.DataAggregation.Process;
using NGAV.Helpers;
using NGAV.Logging;
using Telemetry;
using System;
using System.Timers;

namespace NGAV.Core.Reporting
{
    public class ReportingDetection
    {
        private static Type _source = typeof(ReportingDetection);

        public static void Send(ProcessRule detectedRule, TreeNode<ProcessExecutionTree> matcheExTreeRoot, TreeNode<ProcessExecutionTree> treeNode)
        {
            try
            {
                ComponentType component = HelperEnum.FromComponentTypeToEnum("sentree");
                DetectionConfidence detectionConfidence = HelperEnum.FromDetectionConfidenceMetadataToEnum(detectedRule.Metadata.confidence);
                EnforcementAction enforcementAction;
                // A confidence level with no policy entry falls back to Ignore with a warning,
                // rather than failing the report.
                if (!Policy.Instance.Enforcements.TryGetValue(detectionConfidence, out enforcementAction))
                {
                    Logger.Instance.Log(LogLevel.Warn, _source, "Cannot find enforcement action for detection Confidence: {0} setting default to Ignore", detectionConfidence.ToString());
                    enforcementAction = EnforcementAction.Ignore;
                }
                #region Setting EnforcementType
                var enforcementType = EnforcementType.Unknown;
                // The type is derived from the rule and the action only when the policy's
                // detection mode is empty or its type is Unknown; otherwise the policy's type is
                // used. When derived, a silent rule gives Silent, Ignore gives Detect, Delete or
                // Quarantine gives Prevent, and any other action leaves Unknown. Example: a
                // non-silent rule with Quarantine yields Prevent.
                if(Policy.Instance.DetectionMode == string.Empty || Policy.Instance.EnforcementType == EnforcementType.Unknown)
                {
                    if(detectedRule.Metadata.silent)
                    {
                        enforcementType = EnforcementType.Silent;
                    }
                    else if(enforcementAction == EnforcementAction.Ignore) 
                    {
                        enforcementType = EnforcementType.Detect;
                    }
                    else if(enforcementAction == EnforcementAction.Delete || enforcementAction == EnforcementAction.Quarantine)
                    {
                        enforcementType = EnforcementType.Prevent;
                    }
                }
                else
                {
                    enforcementType = Policy.Instance.EnforcementType;
                }
                #endregion

                // The event is built from the matched node, while the Kibana report receives the
                // whole tree passed in as matcheExTreeRoot.
                var forensicsEvent = new ForensicsEvent(treeNode.Value, enforcementType, enforcementAction, component);
                ReportingKibana.Send(forensicsEvent, detectedRule, matcheExTreeRoot);
                ReporteringForensics.TriggerForensicsAnalysis(forensicsEvent, detectedRule);

                // Silent can come from the rule or from policy. Either way the event has already
                // been reported and analysed; only remediation is skipped.
                if(enforcementType == EnforcementType.Silent)
                {
                    Logger.Instance.Log(LogLevel.Warn, _source, "Skipping remediation for rule Name: {0}, due to silent mode", detectedRule.Metadata.name);
                    return;
                }

                Remediation.Instance.EnforceAction(forensicsEvent);
            }
            catch(Exception e)
            {
                ReporteringTelemetry.ReportException(_source, e, TelemetryStability.Exception, string.Format("Failed Reporting a Detection for rule : {0}", detectedRule.Metadata.name));
            }
        }
    }
}
