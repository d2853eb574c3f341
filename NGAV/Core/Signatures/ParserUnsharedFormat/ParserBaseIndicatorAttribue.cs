using NGAV.Const;
using NGAV.Core.Exceptions;
using NGAV.Helpers;
using NGAV.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NGAV.Core.DataAggregation.Enrichment;

namespace NGAV.Core.Signatures.ParserUnsharedFormat
{
    /// <summary>
    /// One indicator attribute: raw patterns are loaded, expanded and then compiled into
    /// RegexPattens, after which the raw list is emptied.
    /// </summary>
    public class ParserBaseIndicatorAttribue
    {
        private static Type _source = typeof(ParserBaseIndicatorAttribue);
        // All regex patterns for attribute <pattern>
        private List<string> _patterns { get; set; }

        // Operator Type for attribute <OperatorType> 
        private string _operatorType { get; set; }

        public List<Regex> RegexPattens { get; set; }

        public List<string> patterns { get { return _patterns; } set { _patterns = value; } }

        public string operatorType { get { return _operatorType; } set { _operatorType = value.ToLower(); } }
        public string ToLower { get; set; }

        public ParserBaseIndicatorAttribue()
        {
            RegexPattens = new List<Regex>();
            patterns = new List<string>();
            // The property setter lowercases this value, and the backing field is set again below.
            operatorType = Const.Constants.OperatorEqual;
            ToLower = string.Empty;
            _patterns = new List<string>();
            _operatorType = Const.Constants.OperatorEqual;
        }

        public void CreateRegexPattern(bool isUnique)
        {
            try
            {
                // No patterns leaves RegexPattens empty, which the owning info's IsValid counts as
                // an absent attribute.
                if (_patterns.Count == 0)
                {
                    return;
                }

                // Throws IndicatorNotValidException on the first bad pattern; the finally still
                // clears the raw list.
                ValidateRegexs();
                // Check if to do to lower
                RegexOptions options = RegexOptions.Compiled;
                if (this.ToLower.ToLower() != "false")
                {
                    // Match case-insensitively so escapes and classes in the pattern keep their meaning
                    options |= RegexOptions.IgnoreCase;
                }

                // Check if pattern need to be unique alone or multy one with |(or)
                if (isUnique)
                {
                    // Unique mode keeps one regex per pattern so hits can be told apart; otherwise
                    // all patterns become one alternation.
                    _patterns.ForEach(pattern => RegexPattens.Add(new Regex(pattern, options)));
                }
                else
                {
                    string unitePatternStr = string.Join("|", _patterns);
                    // Joining a single string returns it unchanged, so this is just the
                    // alternation built above.
                    RegexPattens.Add(new Regex(string.Join("|", unitePatternStr), options));
                }
            }
            finally
            {
                // Cleared on every path, so a second call compiles nothing new and leaves earlier
                // regexes in place.
                _patterns.Clear();
            }
        }

        /// <summary>
        /// Method will check if the patters are standard .Net pattern, if one is not it will
        /// throw not valid exception
        /// </summary>
        public void ValidateRegexs()
        {
            List<string> validRegexs = new List<string>();
            bool hasError = false;
            foreach (var pattern in _patterns)
            {
                try
                {
                    new Regex(pattern);
                    validRegexs.Add(pattern);
                }
                catch (Exception)
                {
                    Logger.Instance.Log(LogLevel.Error, _source, @"Regex: {0} Not valid", pattern);
                    hasError = true;
                }
                finally
                {
                    // Runs after each pattern, so validation stops at the first invalid one.
                    if (hasError)
                    {
                        throw new IndicatorNotValidException("RegexNotValid");
                    }
                }
            }
        }

        // Method will going over all expression if has '%' will check if it is environment variable and replace
        // it with the right value. Example in the signature we have %windir% will replace it and keep going more in case of more
        // %.
        // This method will happen only once - when constructing the indicators
        public void CheckForEnvVars()
        {
            // Declared outside the pattern loop and reset for each pattern, so an unmatched '%'
            // does not carry its position into the next pattern.
            int firstPosition = -1;
            for (int j = 0; j < _patterns.Count; j++)
            {
                if (_patterns[j].Contains("%"))
                {
                    firstPosition = -1;
                    string temp_str = _patterns[j];
                    // going over all regex
                    for (int k = 0; k < temp_str.Length; k++)
                    {
                        // if char '%' look for the end sign
                        if (temp_str[k] == '%')
                        {
                            // if this is the first one, remember its position
                            if (firstPosition == -1)
                            {
                                firstPosition = k;
                            }
                            else
                            {
                                // if this is the second one found
                                string env_str = temp_str.Substring(firstPosition, k - firstPosition + 1);
                                // The expanded path is escaped so it stays literal
                                // inside a regex; an unknown variable is left as written.
                                string new_str = Regex.Escape(Environment.ExpandEnvironmentVariables(env_str));
                                // Replaces every occurrence of the same %name% in the string, not
                                // just this one.
                                temp_str = temp_str.Replace(env_str, new_str);
                                // Moves past the inserted text so the expansion is not scanned for
                                // '%'.
                                k = firstPosition + new_str.Length - 1;
                                // reset the first position to go over another string if exist
                                firstPosition = -1;
                            }
                        }
                    }
                    // set the new string
                    _patterns[j] = temp_str;
                }
            }
        }

        public override string ToString()
        {
            return string.Format(@"
                    OperatorType: {0}
                    ToLower: {1}
                    Pattern: {2}",
                    _operatorType,
                    (ToLower == string.Empty) ? "true" : ToLower,
                    RegexPattens.Count == 0 ? "empty" : string.Join<Regex>(Environment.NewLine + @"                             ", RegexPattens));
        }
    }

    // Attribute class: Indicator for file FileName
    public class FileIndicatorNameWithoutExtention : ParserBaseIndicatorAttribue
    {}

    // Attribute class: Indicator for file Extention
    public class FileIndicatorExtention : ParserBaseIndicatorAttribue
    {}

    // Attribute class: Indicator for file FileName
    public class FileIndicatorName : ParserBaseIndicatorAttribue
    {}

    // Attribute class: Indicator for file FullPath
    public class FileIndicatorFullPath : ParserBaseIndicatorAttribue
    {}

    // Indicator info class
    public class FileIndicatorInfo : ParserBaseIndicatorInfo
    {
        private string _fileIndicatorOpMask { get; set; }
        public string fileIndicatorOpMask { get { return _fileIndicatorOpMask; } set { _fileIndicatorOpMask = value.ToLower(); } }
        public FileIndicatorFullPath fileIndicatorFullPath { get; set; }
        public FileIndicatorName fileIndicatorName { get; set; }

        public FileIndicatorInfo()
        {
            fileIndicatorName = new FileIndicatorName();
            fileIndicatorFullPath = new FileIndicatorFullPath();
            fileIndicatorOpMask = string.Empty;
            _fileIndicatorOpMask = string.Empty;
        }

        /// <summary>
        /// Environment expansion applies only to full-path patterns and must run before
        /// compilation, which empties the raw list.
        /// </summary>
        public override void CreatePattern()
        {
            // Check if there Env vars which need replaced in string inorder to convert them into regex pattern
            fileIndicatorFullPath.CheckForEnvVars();
            // Create regex pattern
            fileIndicatorName.CreateRegexPattern(Count.unique);
            fileIndicatorFullPath.CreateRegexPattern(Count.unique);
        }

        public override void IsValid()
        {
            if (!HelperOpMask.IsValidFileOpMask(fileIndicatorOpMask))
            {
                throw new IndicatorNotValidException("File_OpMask_Not_Valid");
            }
            // Counts attributes that produced at least one compiled regex; meaningful only after
            // CreatePattern.
            int counter = 0;
            if (fileIndicatorName.RegexPattens.Count != 0)
            {
                counter++;
            }
            if (fileIndicatorFullPath.RegexPattens.Count != 0)
            {
                counter++;
            }

            if (counter == 0)
            {
                throw new IndicatorNotValidException("All_Patterns_Are_Empty");
            }

            // Unique counting is allowed only when exactly one attribute has patterns.
            if (Count.unique && counter != 1)
            {
                throw new IndicatorNotValidException("Unique_Attribute_Not_Allowed_In_Multiply_Patterns_Types");
            }
        }

        public override string ToString()
        {
            return String.Format(@"
                FileName: {0}
                FileFullPath: {1}", fileIndicatorName.ToString(), fileIndicatorFullPath.ToString());
        }
    }
    // Indicator . Indicator.Info .<File> <FullPathPatterns/>
    public class FileIndicator : ParserBaseIndocator
    {
        public FileIndicatorInfo fileIndicatorInfo { get; set; }
        public FileIndicator()
        {
            fileIndicatorInfo = new FileIndicatorInfo();
            IndicatorType = DataType.File;
        }
    }

    public class FileIndicators
    {
        public List<FileIndicator> fileIndicators { get; set; }

        public FileIndicators()
        {
            fileIndicators = new List<FileIndicator>();
        }
    }
}
