/*
 * Accepts detections reported by an external backup component and routes them into the execution
 * tree. AddIndicator ignores calls while the engine is stopped and maps the numeric trigger type
 * to an enum. It drops Unknown triggers and hands the record on only when the signatures match it
 * against the lowercased trigger name.
 */
using NGAV.Core.DataAggregation.Records;
using NGAV.Core.Signatures;
using NGAV.Engine.DataAggregation.Tree;
using NGAV.Helpers;
using NGAV.Logging;
using System;

namespace NGAV.Core.ExternalDetection
{
    public class ExtenralDetectionBackup
    {
       private static Type _source = typeof(ExtenralDetectionBackup);
 
        public static void AddIndicator(int pid, long creationTime, long OpTime,int triggerType)
        {
            try
            {
                if (!Engine.Instance.EngineIsStarted)
                    return;
                RecordExternal IndicatorSendFromBackup = new RecordExternal(pid, creationTime, OpTime);
                var triggerCallFromBackup = HelperEnum.FromExternalTriggerToEnum(triggerType);
                Logger.Instance.Log(LogLevel.Info,_source,"Trigger from backup component Pid: {0}, CreationTime: {1}, TriggerType: {2}",pid,creationTime,triggerCallFromBackup.ToString());
                if (triggerCallFromBackup == Const.TriggerFromBackup.Unknown)
                {
                    return;
                }
                // A matched record goes straight to the execution tree on the caller's thread, not
                // through Engine's queues. Any exception is logged and never thrown.
                if (Signatures.Signatures.Instance.MatchExternalInfo(IndicatorSendFromBackup, triggerCallFromBackup.ToString().ToLower()))
                {
                    TreeExecution.Instance.HandleIndicator(IndicatorSendFromBackup);
                }
            }
            catch(Exception ex)
            {
                Logger.Instance.Log(LogLevel.Error, _source, ex.ToString());
            }
        }
    }
}
