/*
 * Returns the type-specific info object held by a parsed indicator, chosen by its IndicatorType.
 */
using System;
using NGAV.Const;
using NGAV.Core;
using NGAV.Core.Signatures.ParserUnsharedFormat;
using NGAV.Core.Parser;

namespace NGAV.Helpers
{
    public class HelperIndicator
    {
        /// <summary>
        /// IndicatorType must match the concrete class. On a mismatch the as cast yields null, and
        /// reading the info field then throws NullReferenceException. Unknown, and any type not
        /// listed, raises a FormatException that names the indicator.
        /// </summary>
        public static ParserBaseIndicatorInfo FactoryIndicatorInfo(ParserBaseIndocator baseIndocator)
        {
           switch (baseIndocator.IndicatorType)
            {
                case DataType.File:
                    FileIndicator fileIndicator = baseIndocator as FileIndicator;
                    return fileIndicator.fileIndicatorInfo;
                case DataType.Network:
                    NetIndicator netIndicator = baseIndocator as NetIndicator;
                    return netIndicator.netIndicatorInfo;
                case DataType.Process:
                    PsIndicator psIndicator = baseIndocator as PsIndicator;
                    return psIndicator.psIndicatorInfo;
                case DataType.Registry:
                    RegIndicator regIndicator = baseIndocator as RegIndicator;
                    return regIndicator.regIndicatorInfo;
                case DataType.External:
                    ExternalIndicator externalIndicator = baseIndocator as ExternalIndicator;
                    return externalIndicator.externalIndicatorInfo;
                default:
                    throw new FormatException(string.Format("Failed to find indicator type for indicator Name: {0}",
                        baseIndocator.name));
            }
        }
    }
}
