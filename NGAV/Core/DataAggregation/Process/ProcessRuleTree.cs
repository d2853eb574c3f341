/*
 * Evaluates a rule condition against the set of indicator IDs that matched for a process. SetRule
 * lowercases the condition and records each space-separated word other than the operator and
 * bracket constants as a token set to false. EvaluteIndicators flips tokens found in the matched
 * set to true, and CheckCondition swaps each token for True or False before handing the text to
 * DataTable.Compute. Token states persist until SetIdicatorsTokensToDefault resets them, so a
 * reset belongs between independent evaluations.
 */
using NGAV.Const;
using NGAV.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace NGAV.Core.DataAggregation.Process
{
    public class ProcessRuleTree
    {
        private static Type _source = typeof(ProcessRuleTree);

        // Key = token
        // Bool = true : Token is found in indicators evalutions
        //        false: Token is not found in indicators evalutions
        private Dictionary<string, bool> _indicatorsTokens { get; set; }
        /// <summary>
        /// Used only as an expression evaluator through Compute; it holds no rows or columns.
        /// </summary>
        private DataTable _dt { get; set; }

        // Token to check condition
        public ProcessTypes Type { get; set; }

        // Condition to use in order to remediate\action if ProcessStatus matches
        public string Condition { get; set; }
        public ComponentType ComponentType { get; set; }

        public ProcessRuleTree()
        {
            Type = ProcessTypes.Unknown;
            ComponentType = ComponentType.Unknown;
            Condition = string.Empty;
            _indicatorsTokens= new Dictionary<string, bool>();
            _dt = new DataTable();
        }

        #region Public Private members
        public void SetRule(string condition)
        {
            // Lowercasing here makes every token key lowercase, and the dictionary compares keys
            // case-sensitively, so indicator IDs match only when they are lowercase too.
            Condition = condition.ToLower();
            SetTokens();
        }

        public bool IsIndicatorExist(string IndicatorID)
        {
            return _indicatorsTokens.ContainsKey(IndicatorID);
        }

        public bool EvaluteIndicators(HashSet<string> matchedIndicators)
        {
            // An empty match set returns false at once; the condition is not computed and token
            // states are left as they were.
            if (matchedIndicators.Count == 0)
            {
                Logger.Instance.Log(LogLevel.Info, _source, @"              Indicators list to evluate is empty");
                return false;
            }
            Logger.Instance.Log(LogLevel.Info, _source, @"              Indicators to Evluate: {0}", string.Join(",", matchedIndicators));
            foreach (var indicator in matchedIndicators)
            {
                // IDs that are not tokens of this rule are ignored, and a match only ever sets a
                // token to true, never back to false.
                if (IsIndicatorExist(indicator))
                {
                    _indicatorsTokens[indicator] = true;
                }
            }

            return CheckCondition();
        }

        public List<string> GetIndicatorsTokens()
        {
            return _indicatorsTokens.Keys.ToList();
        }

        public List<string> GetMatchedIdicatorsTokens()
        {
            var tokensRes = new List<string>();
            foreach(var keyVal in _indicatorsTokens)
            {
                if (keyVal.Value == true)
                {
                    tokensRes.Add(keyVal.Key);
                }
            }
            return tokensRes;
        }

        public void SetIdicatorsTokensToDefault()
        {
            // Rebuilds the dictionary with the same keys and every value false, so the token set
            // itself is unchanged.
            _indicatorsTokens = _indicatorsTokens.ToDictionary(indicatorToken => indicatorToken.Key, tokenRes => false);
        }

        public override string ToString()
        {
            return string.Format(@"Condition: {0}, Tokens: {1}, ComponentType: {2}", Condition, string.Join(" , ", GetIndicatorsTokens().ToArray()), ComponentType.ToString());
        }

        #endregion  

        #region Private members

        /// <summary>
        /// Example: for a condition with tokens i1 and i2 joined by operators, after only i1
        /// matched, those parts become True and False around the unchanged operators, and that
        /// joined string is what Compute evaluates.
        /// </summary>
        private bool CheckCondition()
        {
            string[] parts = Condition.Split(' ');
            for (int i = 0; i < parts.Length; i++)
            {
                // Each space-separated part that is a whole token is replaced by True or False.
                bool tokenValue;
                // bool.ToString yields True or False, which Compute reads as boolean literals.
                if (_indicatorsTokens.TryGetValue(parts[i].Trim(), out tokenValue))
                {
                    parts[i] = tokenValue.ToString();
                }
            }
            string conditionStr = string.Join(" ", parts);
            Logger.Instance.Log(LogLevel.Info, _source, @"           Evalute Condition: {0} vs original Condition: {1}", conditionStr, Condition);
            // The cast assumes the expression yields a bool; Compute throws on a malformed
            // expression, and the exception reaches the caller of EvaluteIndicators.
            return (bool)_dt.Compute(conditionStr, string.Empty);
        }


        private void SetTokens()
        {
            string[] Arr = Condition.Split(' ');
            foreach (var token in Arr)
            {
                // Parts equal to an operator or bracket constant, or empty because of consecutive
                // spaces, are skipped; everything else becomes a token.
                if (token != NGAV.Const.Constants.OperatorAnd
                   && token != NGAV.Const.Constants.OperatorOr
                   && token != NGAV.Const.Constants.OperatorRightBracket
                   && token != NGAV.Const.Constants.OperatorLeftBracket
                   && token != string.Empty
                   && token != " ")
                {
                    // A repeated token collapses to one key, so every occurrence of the same
                    // indicator in a condition shares one state.
                    _indicatorsTokens[token.Trim()] = false;
                }
            }
        }
        #endregion                 
    }
}
