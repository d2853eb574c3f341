/*
 * Turns the provider responses for one resource into a single reputation DTO. The response code is
 * derived from every response's status code. Then either each response is recorded as a diagnostic
 * entry, or only successful TotalCloud responses fill the risk and file metadata fields.
 */
using FR.Entities.Core;
using FR.Entities.DTOs;
using FR.Entities.Enum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReputationProvider.Entities.Core;
using ReputationProvider.Entities.Core.Enum;
using ReputationProvider.Entities.TC;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace FR.WAL
{
    public class Calculator
    {
        /// <summary>
        /// When several objects qualify, scalar fields keep the last object's values while SignedBy
        /// accumulates entries from all of them.
        /// </summary>
        public static FileReputationInfoDTO CalculateReputation(string resource, IEnumerable<JRepObject> objs, bool isDiagnostics)
        {
            var result = new FileReputationInfoDTO(resource);
            result.ResponseCode = result.GetResponseCode(objs.Select(i => i.StatusCode));
            result.IsDiagnostics = isDiagnostics;

            foreach (var file in objs)
            {
                // In diagnostics mode every response becomes a diagnostic entry and no reputation
                // field is set, whatever the provider or status.
                if (result.IsDiagnostics)
                {
                    result.Diagnostics.Add(new FileReputationDiagnosticDTO(file.ProviderName, file.StatusText, file.StatusCode));
                }
                else if (file.ProviderName == ReputationProviderType.TotalCloud && file.StatusCode == HttpStatusCode.OK)
                {
                    // The cast throws InvalidCastException if the object's runtime type is not
                    // JHashInfoDTO.
                    var tcInfo = (JHashInfoDTO)file;
                    result.Risk = tcInfo.ReputationData.Risk;
                    result.Severity = tcInfo.ReputationData.Severity;
                    result.Confidence = tcInfo.ReputationData.Confidence;
                    result.Classification = tcInfo.ReputationData.Classification;

                    // Without Findings the metadata fields keep the values the DTO constructor
                    // gave them.
                    if (tcInfo.Findings != null)
                    {
                        result.OriginalFileName = tcInfo.Findings.OriginalFileName;
                        result.FileSize = tcInfo.Findings.FileSize;
                        result.FileVersion = tcInfo.Findings.FileVersion;
                        result.CompanyName = tcInfo.Findings.Company;
                        if (tcInfo.Findings.SignedBy != null)
                            result.SignedBy.AddRange(tcInfo.Findings.SignedBy.ToList());
                        result.FileType = tcInfo.Findings.FileType;
                        result.TotalScanners = tcInfo.Findings.TotalScanners;
                        result.DetectByScanners = tcInfo.Findings.DetectByScanners;
                        result.FirstSeen = tcInfo.Findings.FirstSeen;
                    }
                }
            }

            return result;
        }
    }
}
