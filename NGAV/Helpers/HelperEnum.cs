/*
 * Converts raw integer, double and string codes into the program's enums, one method per enum.
 * Integer methods compare the input with each name enum cast to int and return the matching
 * member; the double method does the same with exact equality. String methods lowercase the input
 * before the switch, so only lowercase constant labels can ever match. Every method falls back to
 * an Unknown member except FromEnforcementActionToEnum, which falls back to Ignore.
 */
using NGAV.Const;
using System;
using System.Linq;

namespace NGAV.Helpers
{
    public class HelperEnum
    {
        /// <summary>
        /// Example: an input equal to (int)AntiDebugFunctionTypeName.HideThread returns
        /// AntiDebugFunctionType.HideThread; any integer outside the seven listed codes returns
        /// Unknown.
        /// </summary>
        public static AntiDebugFunctionType FromAntiDebugFunctionTypeToEnum(int type)
        {
            switch (type)
            {
                case (int)AntiDebugFunctionTypeName.QueryDebugPort:
                    return AntiDebugFunctionType.QueryDebugPort;
                case (int)AntiDebugFunctionTypeName.QueryKernelDebug:
                    return AntiDebugFunctionType.QueryKernelDebug;
                case (int)AntiDebugFunctionTypeName.ModifyLdt:
                    return AntiDebugFunctionType.ModifyLdt;
                case (int)AntiDebugFunctionTypeName.HideThread:
                    return AntiDebugFunctionType.HideThread;
                case (int)AntiDebugFunctionTypeName.BlockInput:
                    return AntiDebugFunctionType.BlockInput;
                case (int)AntiDebugFunctionTypeName.SwitchDesktop:
                    return AntiDebugFunctionType.SwitchDesktop;
                case (int)AntiDebugFunctionTypeName.FindWndw:
                    return AntiDebugFunctionType.FindWndw;
                default:
                    return AntiDebugFunctionType.Unknown;
            }
        }
        /// <summary>
        /// Same pattern for HTTP methods: nine listed codes map to their HttpAction members,
        /// anything else to Unknown.
        /// </summary>
        public static HttpAction FromHttpActionToEnum(int type)
        {
            switch (type)
            {
                case (int)HttpActionType.Get:
                    return HttpAction.Get;
                case (int)HttpActionType.Head:
                    return HttpAction.Head;
                case (int)HttpActionType.Post:
                    return HttpAction.Post;
                case (int)HttpActionType.Put:
                    return HttpAction.Put;
                case (int)HttpActionType.Delete:
                    return HttpAction.Delete;
                case (int)HttpActionType.Connect:
                    return HttpAction.Connect;
                case (int)HttpActionType.Options:
                    return HttpAction.Options;
                case (int)HttpActionType.Trace:
                    return HttpAction.Trace;
                case (int)HttpActionType.Intranparent:
                    return HttpAction.Intranparent;
                default:
                    return HttpAction.Unknown;
            }
        }

        /// <summary>
        /// Only the started and stopped codes are recognised; all other integers give
        /// ProcessOp.Unknown.
        /// </summary>
        public static ProcessOp FromProcessOpToEnum(int type)
        {
            switch (type)
            {
                case (int)ProcessOpType.Started:
                    return ProcessOp.Started;
                case (int)ProcessOpType.Stopped:
                    return ProcessOp.Stopped;
                default:
                    return ProcessOp.Unknown;
            }
        }


        /// <summary>
        /// Three trigger codes are recognised; note that TestModeRanking maps to
        /// TriggerFromBackup.Ranking, a member with a different name.
        /// </summary>
        public static TriggerFromBackup FromExternalTriggerToEnum(int type)
        {
            switch (type)
            {
                case (int)Triggers.TestModeRanking:
                    return TriggerFromBackup.Ranking;
                case (int)Triggers.DummyPotFilesModified:
                    return TriggerFromBackup.DummyPotFilesModified;
                case (int)Triggers.MBRDetection:
                    return TriggerFromBackup.MBRDetection;
                default:
                    return TriggerFromBackup.Unknown;
            }

        }

        /// <summary>
        /// convert the detection confidence from RuleMetadata.Json to enum
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static DetectionConfidence FromDetectionConfidenceMetadataToEnum(double type)
        {
            // Exact double equality: a value such as 2.0 matches only if it equals the cast enum
            // value exactly, and any fractional or out-of-range confidence becomes Unknown.
            if (type == (double)DetectionConfidenceType.Low)
            {
                return DetectionConfidence.Low;
            }
            else if (type == (double)DetectionConfidenceType.Medium)
            {
                return DetectionConfidence.Medium;
            }
            else if (type == (double)DetectionConfidenceType.High)
            {
                return DetectionConfidence.High;
            }
            else
            {
                return DetectionConfidence.Unknown;
            }
        }

        /// <summary>
        /// ToLower is culture-sensitive and throws NullReferenceException on a null input; inputs
        /// "Detect" and "detect" both reach the same case.
        /// </summary>
        public static EnforcementType FromEnforcementActionPolicyToEnum(string type)
        {
            switch (type.ToLower())
            {
                case EnforcementTypeName.detect:
                    return EnforcementType.Detect;
                case EnforcementTypeName.prevent:
                    return EnforcementType.Prevent;
                case EnforcementTypeName.silent:
                    return EnforcementType.Silent;
                default:
                    return EnforcementType.Unknown;
            }
        }

        /// <summary>
        /// An unrecognised action yields Ignore, the same result as an explicit ignore, so callers
        /// cannot tell the two apart.
        /// </summary>
        public static EnforcementAction FromEnforcementActionToEnum(string type)
        {
            switch (type.ToLower())
            {
                case EnforcementActionName.Ignore:
                    return EnforcementAction.Ignore;
                case EnforcementActionName.Delete:
                    return EnforcementAction.Delete;
                case EnforcementActionName.Quarantine:
                    return EnforcementAction.Quarantine;
                default:
                    return EnforcementAction.Ignore;
            }
        }

        /// <summary>
        /// String counterpart of FromDetectionConfidenceMetadataToEnum, matched case-insensitively
        /// through ToLower.
        /// </summary>
        public static DetectionConfidence FromDetectionConfidenceToEnum(string type)
        {
            switch (type.ToLower())
            {
                case DetectionConfidenceName.Low:
                    return DetectionConfidence.Low;
                case DetectionConfidenceName.Medium:
                    return DetectionConfidence.Medium;
                case DetectionConfidenceName.High:
                    return DetectionConfidence.High;
                default:
                    return DetectionConfidence.Unknown;
            }
        }

        /// <summary>
        /// Only root and child names are recognised; anything else gives ProcessTypes.Unknown.
        /// </summary>
        public static ProcessTypes FromProcessTypesToEnum(string type)
        {
            switch (type.ToLower())
            {
                case ProcessTypesName.Root:
                    return ProcessTypes.Root;
                case ProcessTypesName.Child:
                    return ProcessTypes.Child;
                default:
                    return ProcessTypes.Unknown;
            }
        }

        /// <summary>
        /// Two component names are recognised, after lowercasing; other text gives
        /// ComponentType.Unknown.
        /// </summary>
        public static ComponentType FromComponentTypeToEnum(string type)
        {
            switch (type.ToLower())
            {
                case ComponentTypeName.SenTree:
                    return ComponentType.SenTree;
                case ComponentTypeName.Yara:
                    return ComponentType.Yara;
                default:
                    return ComponentType.Unknown;
            }
        }

        /// <summary>
        /// Used by HelperJson.DeserializeIndicator to pick the concrete indicator class from the
        /// info file's type text.
        /// </summary>
        public static DataType FromDataTypeToEnum(string type)
        {
            switch (type.ToLower())
            {
                case DataTypeName.File:
                    return DataType.File;
                case DataTypeName.Network:
                    return DataType.Network;
                case DataTypeName.Process:
                    return DataType.Process;
                case DataTypeName.Registry:
                    return DataType.Registry;
                case DataTypeName.External:
                    return DataType.External;
                default:
                    return DataType.Unknown;
            }
        }


    }
}
