/*
 * Converts a TC hash lookup response into a JHashInfoDTO, reading fields only when the fetch
 * returned OK. A TC status other than Success or PartialSucess turns the result into
 * ServiceUnavailable and stops there. A successful answer gives the resource, the reputation
 * classification, severity, confidence and risk, and the findings block with scanner counts, file
 * metadata and signers when the service sent one. Every value is read from the first element of
 * the response array.
 */
using ReputationProvider.Core;
using ReputationProvider.Entities.Core;
using System.Net;
using EPNetUtils.Helper;
using ReputationProvider.Entities.TC;
using ReputationProvider.Entities.TC.Enum;
using EPNetUtils.Common;
using ReputationProvider.Common.Helper;
using EPNetUtils.Helper.Log;
using EPNetUtils.Core;
using EPNetUtils.Common.FlurorLog.Enum;
using EPNetUtils.Common.FlurorLog;
using Newtonsoft.Json.Linq;

namespace ReputationProvider.TC
{
    public class HashInfoParser : IParser
    {
        public JRepObject Parse(JRepObject obj)
        {
            // Built before the status check, so a null or non-OK input still yields a DTO made
            // from it.
            JHashInfoDTO dto = new JHashInfoDTO(obj);

            if (obj != null && obj.StatusCode == HttpStatusCode.OK)
            {
                // On récupère le code de réponse de l'API
                ResponseCodeTC responseCode = ResponseCodeTC.MLEngineError;
                // If the code is missing or unknown, TryParse sets out to default(ResponseCodeTC),
                // not MLEngineError; either way the answer holds no reputation.
                EnumHelper.TryParse<ResponseCodeTC>(obj.SelectToken("response[0].status.code").ToSafeString(), out responseCode);
                // Stored before the check, so callers can see which TC code caused a failure.
                dto.ResponseCode = responseCode;
                if (responseCode != ResponseCodeTC.Success && responseCode != ResponseCodeTC.PartialSucess)
                {
                    // The service failed to generate a reputation, so the answer counts as a failure.
                    dto.StatusCode = HttpStatusCode.ServiceUnavailable;
                    return dto;
                }

                #region Basic information
                dto.Resource = obj.SelectToken("response[0].resource").ToSafeString();
                #endregion

                #region Reputation data
                FileClassification fileClassification = obj.SelectToken("response[0].reputation.classification").ToSafeString().GetEnumFromString<FileClassification>();
                Severity fileSeverity = obj.SelectToken("response[0].reputation.severity").ToSafeString().GetEnumFromString<Severity>();
                Confidence fileConfidence = obj.SelectToken("response[0].reputation.confidence").ToSafeString().GetEnumFromString<Confidence>();
                // Risk is read from response[0].risk, next to the reputation object rather than
                // inside it.
                double fileRisk = obj.SelectToken("response[0].risk").ToSafeDouble();

                
                dto.ReputationData = new JReputationDataDTO(fileClassification, fileSeverity, fileConfidence, fileRisk);
                #endregion

                #region Files Findings
                // Findings are read only when the service sent a non-empty object; otherwise
                // dto.Findings keeps whatever the DTO constructor gave it.
                var findings = obj.SelectToken("response[0].findings");
                if (findings != null && findings.HasValues)
                {
                    dto.Findings = new JFindingsDataDTO();
                    // Paths here are relative to the findings token, so file_type means
                    // response[0].findings.file_type.
                    dto.Findings.FileType = findings.SelectToken("file_type").ToSafeString();
                    dto.Findings.TotalScanners = findings.SelectToken("total").ToSafeInt();
                    dto.Findings.DetectByScanners = findings.SelectToken("positives").ToSafeInt();
                    dto.Findings.OriginalFileName = findings.SelectToken("file_name").ToSafeString();
                    dto.Findings.FileVersion = findings.SelectToken("file_version").ToSafeString();
                    dto.Findings.Company = findings.SelectToken("company").ToSafeString();
                    var signedByFindings = findings.SelectToken("signed_by");
                    // Each child of signed_by becomes one string, so two signers give a two-item
                    // SignedBy list, while an empty array leaves SignedBy unset.
                    if (signedByFindings != null && signedByFindings.HasValues)
                    {
                        var signedByFinding = new System.Collections.Generic.List<string>();
                        foreach (var subDom in signedByFindings.Children())
                        {
                            signedByFinding.Add(subDom.ToSafeString());
                        }
                        dto.Findings.SignedBy = signedByFinding;
                    }
                    dto.Findings.FileSize = findings.SelectToken("file_size").ToSafeLong();
                    dto.Findings.FirstSeen = findings.SelectToken("first_seen").ToSafeString();
                }
                #endregion
            }

            return dto;
        }
    }
}
