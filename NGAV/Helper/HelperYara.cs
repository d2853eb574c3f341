/*
 * Maps indicator and process-field names to enum values by substring search. Patterns are tested
 * in a fixed order, and the first match wins; if none match, the result is Unknown.
 */
using NGAV.Const;
namespace NGAV.Helper
{
    public class HelperYara
    {
        /// <summary>
        /// Test order decides overlaps: a name containing both "network.http_" and "process_" is
        /// classified as Network. A null indicator throws.
        /// </summary>
        public static DataType GetIndicatorType(string indicator)
        {

            if (indicator.Contains("network.http_"))
            {
                return DataType.Network;
            }
            if (indicator.Contains("registry.key_access"))
            {
                return DataType.Registry;
            }
            if (indicator.Contains("filesystem.file_access"))
            {
                return DataType.File;
            }
            if (indicator.Contains("process_"))
            {
                return DataType.Process;
            }

            return DataType.Unknown;
        }
        /// <summary>
        /// "ps_args" is tested before "ps_path", so a string containing both yields Args.
        /// </summary>
        public static PsDataType PsDataTypeFromStrToEnum(string str)
        {
            if (str.Contains("ps_args"))
            {
                return PsDataType.Args;
            }
            if (str.Contains("ps_path"))
            {
                return PsDataType.Path;
            }

            return PsDataType.Unknown;
        }
    }
}
