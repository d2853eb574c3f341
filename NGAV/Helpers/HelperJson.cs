/*
 * Loads rule, rule metadata and indicator objects from JSON files with Newtonsoft.Json. Indicator
 * loading takes two reads: the info file at the given path supplies only a type and a uid, and the
 * indicator itself is read from a file named after the uid in a fixed indicators directory under
 * Constants.CurrenDirectory. File and parse exceptions are not caught here and reach the caller.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using NGAV.Core.Parser;
using NGAV.Core.Signatures.Parser;
using NGAV.Core.Signatures.ParserUnsharedFormat;
using NGAV.Logging;
using NGAV.Const;

namespace NGAV.Helpers
{
    public class HelperJson
    {
        static Type _source = typeof(HelperJson);
        /// <summary>
        /// deserialize indicator json file
        /// </summary>
        /// <param name="infoPath"></param>
        /// <returns></returns>
        public static ParserBaseIndocator DeserializeIndicator(string infoPath)
        {
            // A null deserialisation result or a null type field makes the following calls throw
            // NullReferenceException.
            ParserIndicatorInfo finfo = JsonConvert.DeserializeObject<ParserIndicatorInfo>(File.ReadAllText(infoPath));
            DataType type = HelperEnum.FromDataTypeToEnum(finfo.type);
            switch (type)
            {
                case DataType.Registry:
                    // The indicator path ignores infoPath's folder: it is always CurrenDirectory,
                    // then TreeMatchingIndicatorsDirecotry, then uid plus JsonExtention.
                    return JsonConvert.DeserializeObject<RegIndicator>(File.ReadAllText(Path.Combine(Constants.CurrenDirectory, Constants.TreeMatchingIndicatorsDirecotry, (finfo.uid + Constants.JsonExtention))));
                case DataType.Process:
                    return JsonConvert.DeserializeObject<PsIndicator>(File.ReadAllText(Path.Combine(Constants.CurrenDirectory, Constants.TreeMatchingIndicatorsDirecotry, (finfo.uid + Constants.JsonExtention))));
                case DataType.File:
                    return JsonConvert.DeserializeObject<FileIndicator>(File.ReadAllText(Path.Combine(Constants.CurrenDirectory, Constants.TreeMatchingIndicatorsDirecotry, (finfo.uid + Constants.JsonExtention))));
                case DataType.Network:
                    return JsonConvert.DeserializeObject<NetIndicator>(File.ReadAllText(Path.Combine(Constants.CurrenDirectory, Constants.TreeMatchingIndicatorsDirecotry, (finfo.uid + Constants.JsonExtention))));
                case DataType.External:
                    return JsonConvert.DeserializeObject<ExternalIndicator>(File.ReadAllText(Path.Combine(Constants.CurrenDirectory, Constants.TreeMatchingIndicatorsDirecotry, (finfo.uid + Constants.JsonExtention))));
                // Unknown or unmapped types throw InvalidDataException naming the uid, instead of
                // returning null.
                default:
                    {
                        throw new InvalidDataException("Invalid indicator type found in info file: " + finfo.uid);
                    }
            }
        }

        /// <summary>
        /// deserialize metadata json file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static RuleMetadata DeserializeRuleMetadata(string path)
        {
            return JsonConvert.DeserializeObject<RuleMetadata>(File.ReadAllText(path));
        }

        /// <summary>
        /// deserialize rule json file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Rule DeserializeRule(string path)
        {
            return JsonConvert.DeserializeObject<Rule>(File.ReadAllText(path));
        }
    }
}
