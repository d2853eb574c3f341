/*
 * Hands a detected incident to the forensics component. It logs the event fields, then calls the
 * static EFRCallback with the process key, the lowercased enforcement type, the component's
 * description, the path, the incident id and the matched rule's name and description. Any
 * exception, including one from an unset callback or missing rule metadata, is logged and not
 * rethrown.
 */
using NGAV.Connectors.ComIntefaces;
using NGAV.Logging;
using System;
using EPNetUtils;
using EPNetUtils.Helper;
using static NGAV.Core.Reporting.ForensicsEvent;
using NGAV.Core.DataAggregation.Process;

namespace NGAV.Core.Reporting
{
    public class ReporteringForensics
    {
        /// <summary>
        /// Must be assigned before TriggerForensicsAnalysis is called; while it is null the call
        /// throws inside the try and only an error is logged.
        /// </summary>
        public static IEFRCallback EFRCallback { get; set; }
        private static Type _source = typeof(ReporteringForensics);

        public static void TriggerForensicsAnalysis(ForensicsEvent forensicsEvent,ProcessRule detectedRule)
        {
            try
            {
                Logger.Instance.Log(LogLevel.Info, _source, @"  NGAV Triggering EFR: 
                    ProcessID: {0}
                    processCreationTime: {1}
                    Path: {2}
                    EnforcementType: {3}
                    EnforcementAction: {4}
                    ComponentType: {5}
                    IncidentId: {6}",
                forensicsEvent.ProcessID,
                forensicsEvent.processCreationTime,
                forensicsEvent.Path,
                forensicsEvent.EnforcementType.ToString(),
                forensicsEvent.EnforcementAction.ToString(),
                EnumHelper.GetEnumDescription(forensicsEvent.ComponentType),
                forensicsEvent.incidentId);
                EFRCallback.TriggerIncident(forensicsEvent.PidCreationTime, forensicsEvent.EnforcementType.ToString().ToLower(), 
                                            EnumHelper.GetEnumDescription(forensicsEvent.ComponentType), forensicsEvent.Path,
                                            forensicsEvent.incidentId,detectedRule.Metadata.name,detectedRule.Metadata.description);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(LogLevel.Error, _source, ex.ToString());
            }
        }
    }
}
