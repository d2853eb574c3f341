/*
 * A singleton that holds suspicious-event settings. Initialized loads the Se configuration, then
 * builds a map from watched process names to the largest edit distance that counts as camouflage.
 * ProcessNameCamouflage compares a name against each entry using the Levenshtein distance from
 * ComputeDistance. CheckHashCopy separately compares a process record with a stored HashCount
 * entry. Until Initialized runs, the map is empty and every camouflage check on a non-null name
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NGAV.Const;
using NGAV.Core.Configuration.Parser;
using NGAV.Core.DataAggregation.Records;
using NGAV.Core.Signatures.Parser;
using NGAV.Helpers;
using NGAV.Logging;
using NGAV.Engine.DataAggregation;
using Se = NGAV.Core.SuspiciousEvent.Parser.Se;
using EPNetUtils.Helper;

namespace NGAV.Core.SuspiciousEvent
{
    public class SuspiciousEvents
    {
        #region Private members

        private static readonly SuspiciousEvents _instance = new SuspiciousEvents();
        private Se _seConfig;
        private static Type _source = typeof(SuspiciousEvents);
        private int _maxThreshold;
        /// <summary>
        /// Maps each name to its threshold. Names are kept as written in the config, and
        /// ComputeDistance compares characters exactly, so matching is case-sensitive.
        /// </summary>
        private Dictionary<string, int> _camouflageDic = new Dictionary<string, int>();
        #endregion

        #region Public Members
        /// <summary>
        /// True only when both images are unsigned and share neither directory nor file name, and
        /// neither path lies in the temp directory.
        /// </summary>
        public bool CheckHashCopy(RecordPs recPs, HashCount hashData)
        {
            // Lowercased temp path; the prefix comparison below ignores case.
            var tempDir = Path.GetTempPath().ToLower();
            // Sharing a directory or a file name, or either path being under temp, rules out a
            // copy. GetDirectoryName returns null for a null path, so two null paths count as the
            // same directory.
            var checkHashCopy =
                    !(Path.GetDirectoryName(hashData.Path) == Path.GetDirectoryName(recPs.Path) ||
                      Path.GetFileName(hashData.Path) == Path.GetFileName(recPs.Path)
                      || (hashData.Path ?? string.Empty).StartsWith(tempDir, StringComparison.OrdinalIgnoreCase)
                      || (recPs.Path ?? string.Empty).StartsWith(tempDir, StringComparison.OrdinalIgnoreCase)) &&
                     recPs.Signer == Constants.ImageNotSigned && hashData.Signer == Constants.ImageNotSigned;
            return checkHashCopy;
        }

        public static SuspiciousEvents Instance { get { return _instance; } }

        private SuspiciousEvents() {
          
        }

        public void Initialized() {
            Deserialize();
            InitCamouflage();
            Logger.Instance.Log(LogLevel.Info, _source, "SuspiciousEvents initialized");
        }

        public void Deserialize() {
            try {
                // Any read or parse failure falls back to a default Se, so the later steps still
                // run.
                _seConfig = XMLHelper.XMLDeserializeObject<Se>(File.ReadAllText(Path.Combine(Constants.CurrenDirectory, Constants.SignaturesSE)));
            }
            catch (Exception ex) {
                _seConfig = new Se();
                Logger.Instance.Log(LogLevel.Error, _source, ex.ToString());
            }
        }

        public Dictionary<string, int> GetDic {
            get { return _camouflageDic; }
        }

        public void InitCamouflage() {
            try {
                // The map is never cleared, so a repeated call adds only new names and keeps the
                // first threshold seen for each name.
                foreach (var process in _seConfig.Camouflage.Process) {
                    if (!_camouflageDic.ContainsKey(process.Name))
                        _camouflageDic.Add(process.Name, Convert.ToInt32(process.LevenshteinDistanceLessThen));
                }
                setMaxThreshold();
            }
            catch (Exception ex) {
                Logger.Instance.Log(LogLevel.Error, _source, ex.ToString());
            }
        }

        /// <summary>
        /// The longest name plus its threshold bounds the length of any match. Example: "notepad"
        /// (7) with threshold 2 gives 9. A 10-character name differs by at least 3 edits, so it
        /// cannot be within 2.
        /// </summary>
        private void setMaxThreshold() {
            int maxLength = 0;

            foreach (var key in _camouflageDic.Keys) {
                var sum = key.Length + _camouflageDic[key];
                if (sum > maxLength)
                    maxLength = sum;
            }
            _maxThreshold = maxLength;
        }

        public bool ProcessNameCamouflage(string record) {
            // Fast rejection using that bound; a null record throws here.
            if (_maxThreshold < record.Length)
                return false;

            foreach (var item in _camouflageDic.Keys) {
                var dist = ComputeDistance(item, record);
                // Distance 0 is the exact name itself, which is not camouflage. Example: "notepad"
                // against "n0tepad" gives 1.
                if (dist != 0 && dist <= _camouflageDic[item])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Standard Levenshtein distance with a cost of 1 for each insertion, deletion or
        /// substitution, using time and memory proportional to n times m.
        /// </summary>
        public int ComputeDistance(string s, string t) {
            if (string.IsNullOrEmpty(s)) {
                if (string.IsNullOrEmpty(t))
                    return 0;
                return t.Length;
            }

            if (string.IsNullOrEmpty(t)) {
                return s.Length;
            }

            var n = s.Length;
            var m = t.Length;
            // d[i, j] holds the distance between the first i characters of s and the first j
            // characters of t.
            var d = new int[n + 1, m + 1];

            // initialize the top and left of the table to 0, 1, 2, ...
            for (var i = 0; i <= n; d[i, 0] = i++) ;
            for (var j = 1; j <= m; d[0, j] = j++) ;

            for (var i = 1; i <= n; i++) {
                for (var j = 1; j <= m; j++) {
                    // min1 deletes from s, min2 inserts into s, and min3 either substitutes or
                    // keeps a matching character.
                    var cost = (t[j - 1] == s[i - 1]) ? 0 : 1;
                    var min1 = d[i - 1, j] + 1;
                    var min2 = d[i, j - 1] + 1;
                    var min3 = d[i - 1, j - 1] + cost;
                    d[i, j] = Math.Min(Math.Min(min1, min2), min3);
                }
            }
            return d[n, m];
        }

        #endregion
    }
}
