/*
 * Converts configuration and protocol strings into the program's enums, and one external
 * classification enum into the internal reputation scale. Every string converter lowercases its
 * input first, so matching ignores case. An unrecognised value falls back to a None or Unkwon
 * member instead of throwing, while a null string throws NullReferenceException at ToLower. The
 * content-type converter goes the other way, from enum to MIME string.
 */
using DataCollection.Const;
using ReputationProvider.Entities.TC.Enum;

namespace DataCollection.Helper
{
    public class EnumsHelper
    {
        /// <summary>
        /// Recognises the two event names used by the tasks. Any other name gives Unkwon, which
        /// both task classes handle by logging and returning.
        /// </summary>
        public static EventType FromStringToEventTypeEnum(string eventType)
        {
            switch (eventType.ToLower())
            {
                // The case labels are lowercase because the switch compares the lowercased input.
                case "efrreportgeneration":
                    {
                        return EventType.EFRreportGeneration;
                    }
                case "antexdumpgeneration":
                    {
                        return EventType.AntexDumpGeneration;
                    }               
                default:
                    {
                        return EventType.Unkwon;
                    }
            }
        }

        /// <summary>
        /// Matches whole policy file names including the .xml extension, so "DCPolicy.xml" gives
        /// Policy but "DCPolicy" gives None.
        /// </summary>
        public static ConfigType FromStringToConfigTypeEnum(string configType)
        {
            switch (configType.ToLower())
            {
                case "dcpolicy.xml":
                    {
                        return ConfigType.Policy;
                    }
                case "dcinternalpolicy.xml":
                    {
                        return ConfigType.InternalPolicy;
                    }
                default:
                    {
                        return ConfigType.None;
                    }
            }
        }

        /// <summary>
        /// Covers six reputation names, so "Malicious" or "MALICIOUS" gives Malicious. The
        /// comparison is exact after lowercasing, so surrounding spaces or a misspelling give None.
        /// </summary>
        public static Reputation FromStringToReputationEnum(string reputationType)
        {
            switch (reputationType.ToLower())
            {
                case "malicious":
                    {
                        return Reputation.Malicious;
                    }
                case "suspicious":
                    {
                        return Reputation.Suspicious;
                    }
                case "trusted":
                    {
                        return Reputation.Trusted;
                    }
                case "unknown":
                    {
                        return Reputation.Unknown;
                    }
                case "unavailable":
                    {
                        return Reputation.Unavailable;
                    }
                case "uncalculated":
                    {
                        return Reputation.Uncalculated;
                    }
                default:
                    {
                        return Reputation.None;
                    }
            }
        }

        /// <summary>
        /// Folds the external classification into fewer levels. Both not-trusted variants become
        /// Unknown, and the two malicious-usage variants become Suspicious. Any member not listed
        /// here becomes None, which is also what an unknown reputation string gives above.
        /// </summary>
        public static Reputation FromReputationServiceEnumToReputationEnum(FileClassification rsEnum)
        {
            switch (rsEnum)
            {
                case FileClassification.Malicious:
                    {
                        return Reputation.Malicious;
                    }
                case FileClassification.Trusted:
                    {
                        return Reputation.Trusted;
                    }
                case FileClassification.NotTrustedwithout3rduse:
                case FileClassification.NotTrustedwith3rduse:
                    {
                        return Reputation.Unknown;
                    }
                case FileClassification.SuspiciousUnkownMalicioususage:
                case FileClassification.TrustedusedongeneralMalicioususage:
                    {
                        return Reputation.Suspicious;
                    }
                default:
                    {
                        return Reputation.None;
                    }
            }
        }

        /// <summary>
        /// Expects the full product display name of the detecting component, compared as one whole
        /// lowercase string. Any other wording, including abbreviations or extra spaces, gives
        /// None.
        /// </summary>
        public static TriggerType FromStringToTriggerTypeEnum(string triggerTypeType)
        {
            switch (triggerTypeType.ToLower())
            {
                case "weldevel sandblast agent anti-bot":
                    {
                        return TriggerType.AB;
                    }
                case "weldevel endpoint anti-malware":
                    {
                        return TriggerType.AM;
                    }
                case "weldevel endpoint url filtering":
                    {
                        return TriggerType.URLF;
                    }
                case "weldevel gateway anti-malware":
                    {
                        return TriggerType.GWAM;
                    }
                case "weldevel gateway anti-bot":
                    {
                        return TriggerType.GWAB;
                    }
                case "weldevel gateway threat emulation":
                    {
                        return TriggerType.GWTE;
                    }
                case "weldevel gateway url filtering":
                    {
                        return TriggerType.GWURLF;
                    }
                case "weldevel gateway data loss prevention":
                    {
                        return TriggerType.GWDLP;
                    }
                case "weldevel push operation":
                    {
                        return TriggerType.PushOperation;
                    }
                case "weldevel forensics api":
                    {
                        return TriggerType.ForensicsApi;
                    }
                case "weldevel sandblast agent threat emulation":
                    {
                        return TriggerType.TE;
                    }
                case "weldevel sandblast agent anti-exploit":
                    {
                        return TriggerType.ANTEX;
                    }
                case "weldevel sandblast anti-ransomware":
                    {
                        return TriggerType.AR;
                    }
                default:
                    {
                        return TriggerType.None;
                    }
            }
        }

        /// <summary>
        /// Returns the standard MIME type for a content-type member. An unlisted member gives null,
        /// so the result must be checked before it is used as a header value.
        /// </summary>
        public static string FromContentTypeEnumToStr(CONTENT_TYPE c)
        {

            switch (c)
            {
                case CONTENT_TYPE.eCT_BINARY:
                    return "application/octet-stream";
                case CONTENT_TYPE.eCT_JSON:
                    return "application/json";
                case CONTENT_TYPE.eCT_WINDOWS_ICON:
                    return "image/vnd.microsoft.icon";
                case CONTENT_TYPE.eCT_WWW_FORM:
                    return "application/x-www-form-urlencoded";
                case CONTENT_TYPE.eCT_XML:
                    return "application/xml";
                default:
                    return null;
            }

        }

        /// <summary>
        /// Accepts only the two destination names in any case, so "SBA", "sba" and "Sba" all give
        /// SBA. Everything else gives None.
        /// </summary>
        public static DestServer FromStringToDestServerTypeEnum(string destServerType)
        {
            switch (destServerType.ToLower())
            {
                case "sba":
                    {
                        return DestServer.SBA;
                    }
                case "za":
                    {
                        return DestServer.ZA;
                    }
                default:
                    {
                        return DestServer.None;
                    }
            }
        }

        /// <summary>
        /// Recognises "scheduled" and "onevent" only. Any other value gives None.
        /// </summary>
        public static TaskType FromStringToTaskTypeEnum(string taskType)
        {
            switch (taskType.ToLower())
            {
                case "scheduled":
                    {
                        return TaskType.Scheduled;
                    }
                case "onevent":
                    {
                        return TaskType.OnEvent;
                    }
                default:
                    {
                        return TaskType.None;
                    }
            }
        }
    }
}
