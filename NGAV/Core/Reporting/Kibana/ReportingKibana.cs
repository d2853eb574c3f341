/*
 * Saves a detection's details as indented JSON under the incident's forensics folder, then posts a
 * detection telemetry event built from the same data. Both steps share one try block, so if
 * writing the file fails, no telemetry is sent and the error is only logged.
 */
using NGAV.Core.DataAggregation.Process;
using NGAV.Core.Configuration;
using NGAV.Helpers;
using NGAV.Engine.DataAggregation.Process;
using NGAV.Const;
using NGAV.Logging;
using System.IO;
using System.Linq;
using EPNetUtils.Helper;
using Newtonsoft.Json;

namespace NGAV.Core.Reporting.Kibana
{
    public class ReportingKibana
    {
        private static System.Type _source = typeof(ReportingKibana);

        public static void Send(ForensicsEvent forensicsEvent, ProcessRule detectedRule, TreeNode<ProcessExecutionTree> treeRootNode)
        {
            #region generate json and save in forensics folder
            try
            {
                var kibanaJsonBody = new ReportingKinanaJson(detectedRule, treeRootNode, forensicsEvent);
                var directory = Path.Combine(Constants.ForensicsEventDirecotry, forensicsEvent.incidentId, "json");
                Directory.CreateDirectory(directory);
                var jsonSetting = new JsonSerializerSettings() { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii, Formatting = Formatting.Indented };
                File.WriteAllText(
                    Path.Combine(directory, Constants.SignatureInfojson),
                    JsonConvert.SerializeObject(kibanaJsonBody, jsonSetting));
                #endregion

                // Lists are flattened with custom separators: versions [v1, v2] become
                // "v1#Version#, v2", and the tree lines are joined the same way with "#Ps#, ".
                // Severity and confidence are cast to int, which truncates, so 7.9 becomes 7.
                ReporteringTelemetry.PostTelemetry(
                    TelemetryInformation.Detection,
                    kibanaJsonBody.uid,
                    kibanaJsonBody.name,
                    forensicsEvent.EnforcementType.ToString(),
                    kibanaJsonBody.silent.ToString(),
                    string.Join("#Version#, ", kibanaJsonBody.versions.Select(s => s.ToString()).ToArray()),
                    Constants.EngineVersion.ToString(),
                    string.Join("#Ps#, ", kibanaJsonBody.detectionTree),
                    (int)kibanaJsonBody.severity,
                    (int)kibanaJsonBody.confidence);
             }
             catch (System.Exception e)
             {
                Logger.Instance.Log(LogLevel.Error, _source, e.ToString());
             }
        }
    }
}
