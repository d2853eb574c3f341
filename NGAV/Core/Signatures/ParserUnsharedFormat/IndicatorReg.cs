/*
 * Models a registry indicator: RegIndicatorInfo holds four pattern attributes (key, value, new
 * data and old data) plus an operation mask, and RegIndicator wraps it with DataType.Registry.
 * CreatePattern compiles each attribute's pattern strings into regexes. IsValid then checks the
 * mask with HelperOpMask and requires at least one compiled attribute, or exactly one when
 * Count.unique is set. RegIndicators is the list container for parsed registry indicators.
 */
using NGAV.Const;
using NGAV.Core.Exceptions;
using NGAV.Helpers;
using NGAV.Logging;
using System;
using System.Collections.Generic;
using NGAV.Core.DataAggregation.Enrichment;

namespace NGAV.Core.Signatures.ParserUnsharedFormat
{
    // Attribute class: Indicator for Reg Key
    public class RegIndicatorKey : ParserBaseIndicatorAttribue
    {}

    // Attribute class: Indicator for Reg Value
    public class RegIndicatorValue : ParserBaseIndicatorAttribue
    {}

    // Attribute class: Indicator for New Reg Data
    public class RegIndicatorNewData : ParserBaseIndicatorAttribue
    {}

    // Attribute class: Indicator for Old Reg Data
    public class RegIndicatorOldData : ParserBaseIndicatorAttribue
    {}

    // Indicator info class
    public class RegIndicatorInfo : ParserBaseIndicatorInfo
    {
        private string _regIndicatorOpMask { get; set; }
        /// <summary>
        /// The setter lowercases the mask, so it is always stored lowercase, and assigning null
        /// throws a NullReferenceException.
        /// </summary>
        public string regIndicatorOpMask { get { return _regIndicatorOpMask; } set { _regIndicatorOpMask = value.ToLower(); } }
        public RegIndicatorKey regIndicatorKey { get; set; }
        public RegIndicatorValue regIndicatorValue { get; set; }
        public RegIndicatorNewData regIndicatorNewData { get; set; }
        public RegIndicatorOldData regIndicatorOldData { get; set; }

        public RegIndicatorInfo()
        {
            regIndicatorKey = new RegIndicatorKey();
            regIndicatorValue = new RegIndicatorValue();
            regIndicatorNewData = new RegIndicatorNewData();
            regIndicatorOldData = new RegIndicatorOldData();
            regIndicatorOpMask = string.Empty;
            _regIndicatorOpMask = string.Empty;
        }
        /// <summary>
        /// Unlike the file indicator, no environment-variable expansion runs before compiling, so
        /// text between percent signs in registry patterns stays as written in the regex.
        /// </summary>
        public override void CreatePattern()
        {
            // Create regex pattern
            regIndicatorKey.CreateRegexPattern(Count.unique);
            regIndicatorValue.CreateRegexPattern(Count.unique);
            regIndicatorOldData.CreateRegexPattern(Count.unique);
            regIndicatorNewData.CreateRegexPattern(Count.unique);
        }

        public override void IsValid()
        {
            // The mask is checked before the patterns, so an invalid mask is reported even when
            // every pattern is empty as well.
            if (!HelperOpMask.IsValidRegOpMask(regIndicatorOpMask))
            {
                throw new IndicatorNotValidException("Reg_OpMask_Not_Valid");
            }
            // Counts how many of the four attributes compiled at least one regex, which depends on
            // CreatePattern having run first.
            int counter = 0;
            if (regIndicatorKey.RegexPattens.Count != 0)
            {
                counter++;
            }
            if (regIndicatorValue.RegexPattens.Count != 0)
            {
                counter++;
            }
            if (regIndicatorOldData.RegexPattens.Count != 0)
            {
                counter++;
            }
            if(regIndicatorNewData.RegexPattens.Count != 0)
            {
                counter++;
            }
            if(counter == 0)
            {
                throw new IndicatorNotValidException("All_Patterns_Are_Empty");
            }
            // Example: unique with key and new-data patterns gives a counter of 2 and throws,
            // while a single attribute with several patterns is allowed.
            if (Count.unique && counter != 1)
            {
                throw new IndicatorNotValidException("Unique_Attribute_Not_Allowed_In_Multiply_Patterns_Types");
            }
        }

        /// <summary>
        /// Attributes print in key, value, old data, new data order, the same order CreatePattern
        /// uses rather than the property declaration order.
        /// </summary>
        public override string ToString()
        {
            return String.Format(@"
                RegIndicatorKey: {0}
                RegIndicatorValue: {1}
                regIndicatorOldData: {2}
                regIndicatorNewData: {3}", regIndicatorKey.ToString(),
                regIndicatorValue.ToString(), 
                regIndicatorOldData.ToString(), 
                regIndicatorNewData.ToString());
        }
    }

    // Indicator . Indicator.Info .<Registry>
    public class RegIndicator : ParserBaseIndocator
    {
        public RegIndicatorInfo regIndicatorInfo { get; set; }
        public RegIndicator()
        {
            regIndicatorInfo = new RegIndicatorInfo();
            // Records the data kind on the base ParserBaseIndocator so code holding the base type
            // can tell which kind it has.
            IndicatorType = DataType.Registry;
        }
    }

    public class RegIndicators
    {
        public List<RegIndicator> regIndicators { get; set; }

        public RegIndicators()
        {
            regIndicators = new List<RegIndicator>();
        }
    }
}
