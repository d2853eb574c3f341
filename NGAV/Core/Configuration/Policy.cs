/*
 * A singleton that holds the active policy. Load deserializes the policy file, then SetPolicy
 * rebuilds the exclusion list, the enforcement map, the excluded rule names, the detection mode
 * and the enforcement type. IsExcluded checks a process against the exclusion entries. Load and
 * IsExcluded share _lock; the other properties are read without it. A load failure is reported to
 * telemetry. If it fails during deserialization, the earlier state stays; a failure later on can
 * leave the rebuild partly done.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using EPNetUtils.Helper;
using NGAV.Core.Configuration.Parser;
using NGAV.Const;
using NGAV.Core.Reporting;
using NGAV.Helpers;
using NGAV.Logging;
using NGAV.Tool;
using System.IO;
using System.Threading;

namespace NGAV.Core.Configuration {
    public class Policy {

        #region Private members
        private static Type _source = typeof(Policy);
        private List<ExclusinProc> _processExclusion;
        private NGAVpolicy _ngavPolicy;
        /// <summary>
        /// Guards _processExclusion and _ngavPolicy between Load and IsExcluded.
        /// </summary>
        private object _lock = new object(); 
        private EnforcementType enforcementType;
        private static readonly Policy _instance = new Policy();
        #endregion
        #region Properties
        public string DetectionMode { get; set; }
        public HashSet<string> ExcludedRules { get; set; }
        public static Policy Instance { get { return _instance; } }
        public Dictionary<DetectionConfidence, EnforcementAction> Enforcements { get; set; }
        #endregion

        private Policy() {
            _processExclusion = new List<ExclusinProc>();
            ExcludedRules = new HashSet<string>();
            Enforcements = new Dictionary<DetectionConfidence, EnforcementAction>();
            enforcementType = EnforcementType.Unknown;
        }

        #region public members
        public void Initialize() {
            Load();
            Logger.Instance.Log(LogLevel.Info, _source, "Policy initialized");
        }

        /// <summary>
        /// Returns true for the first entry whose set criteria all match; an empty criterion acts
        /// as a wildcard. Example: an entry with only MD5 "ab12" matches any path and signer when
        /// md5 is "ab12".
        /// </summary>
        public bool IsExcluded(string path, string md5, string signer) {
            lock (_lock) {
                foreach (var proExc in _processExclusion) {
                    if (proExc.Path != null) {
                        // An entry with a path pattern and empty input ends the whole search with
                        // false, even if a later entry without a path would match.
                        if (string.IsNullOrEmpty(path)) {
                            Logger.Instance.Log(LogLevel.Warn, _source, "Cannot exclude path is empty");
                            return false;
                        }
                        // IsMatch searches anywhere in the string, so a pattern matches any
                        // substring of path unless it is anchored with ^ or $.
                        if (!proExc.Path.IsMatch(path)) continue;
                    }

                    // This is an exact, case-sensitive comparison. Policy values were lowercased
                    // when parsed, so md5 and signer must be lowercase to match.
                    if (!string.IsNullOrEmpty(proExc.MD5) && proExc.MD5 != md5) continue;

                    if (!string.IsNullOrEmpty(proExc.Signer) && proExc.Signer != signer) continue;
                    return true;
                }
            }
            return false;
        }

        public EnforcementType EnforcementType {
            get {
                return enforcementType;
            }
        }


        #endregion


        #region Private members

        //Thread safe
        private void Load() {
            string policyContent = null;
            lock (_lock) {
                try {
                     // A missing or malformed file throws here, and the catch below handles it.
                     _ngavPolicy = XMLHelper.XMLDeserializeObject<NGAVpolicy>(File.ReadAllText(Path.Combine(Constants.CurrenDirectory, Constants.NgavPolicy)));
                    // The re-serialized text is used only for the log and for the failure message.
                    policyContent = XMLHelper.XMLSerialize(_ngavPolicy, true);
                    Logger.Instance.Log(LogLevel.Info, _source, "Policy: {0}", policyContent);
                    SetPolicy();
                }
                catch (Exception ex) {
                    // policyContent is still null if deserialization failed, so the message then
                    // reads "Empty".
                    ReporteringTelemetry.ReportException(_source, ex, TelemetryStability.Exception,
                        string.Format( "Can't load Policy {0}", string.IsNullOrEmpty(policyContent) ?  "Empty" : policyContent));
                }
            }
        }

        /// <summary>
        /// Order matters: SetEnforcementType reads DetectionMode, which is assigned just before it.
        /// </summary>
        private void SetPolicy() {
            SetExclusions();
            SetEnforcement();

            ExcludedRules.Clear();
            // Rule names are lowercased, so lookups in ExcludedRules must lowercase as well.
            // Duplicate names collapse into one set entry.
            _ngavPolicy.RulesExclusions.ForEach(excludedRule => ExcludedRules.Add(excludedRule.ToLower()));
            DetectionMode = _ngavPolicy.DetectionMode;
            SetEnforcementType();

        }

        private void SetEnforcementType() {
            // A null DetectionMode, from a missing element, does not take this branch and goes on
            // to TryParse.
            if (DetectionMode == string.Empty) {
                enforcementType = EnforcementType.Unknown;
                return;
            }
            try {
                // The return value is ignored. A name that fails to parse, or a null one, leaves
                // the enum's default value rather than Unknown. Parsing is case-sensitive.
                Enum.TryParse(DetectionMode, out enforcementType);
            }
            catch (Exception ex) {
                enforcementType = EnforcementType.Unknown;
                var description = string.Format("Failed to parse Detection mode from policy: Exception: {1}",  ex.ToString());
                ReporteringTelemetry.ReportException(_source, ex, TelemetryStability.Exception, description);
                AutomationLogs.Instance.WriteDiff(DiffToolType.Failure, description, ex);
            }

        }

        /// <summary>
        /// The map is cleared and refilled with exactly three keys: High, Medium and Low.
        /// </summary>
        private void SetEnforcement() {
            Enforcements.Clear();

            Enforcements[DetectionConfidence.High] = HelperEnum.FromEnforcementActionToEnum(_ngavPolicy.EnforcementActions.High);
            Enforcements[DetectionConfidence.Medium] = HelperEnum.FromEnforcementActionToEnum(_ngavPolicy.EnforcementActions.Medium);
            Enforcements[DetectionConfidence.Low] = HelperEnum.FromEnforcementActionToEnum(_ngavPolicy.EnforcementActions.Low);
        }

        private void SetExclusions() {
            _processExclusion.Clear();
            foreach (var processExclusion in _ngavPolicy.ProcessExclusions) {
                // Entries with all three fields empty are skipped, because IsExcluded would treat
                // such an entry as matching every process.
                if (!string.IsNullOrEmpty(processExclusion.Path) || !string.IsNullOrEmpty(processExclusion.Md5) ||
                    !string.IsNullOrEmpty(processExclusion.Signer)) {
                    _processExclusion.Add(new ExclusinProc(processExclusion.Path, processExclusion.Md5, processExclusion.Signer));
                    Logger.Instance.Log(LogLevel.Trace, _source, "Adding to exclusions: Path: {0}, MD5: {1}, Signer: {2}", processExclusion.Path, processExclusion.Md5, processExclusion.Signer);
                }
            }
        }

        #endregion

    }

    /// <summary>
    /// The compiled form of one exclusion. Path is a Regex built from the pattern, or null when no
    /// pattern was given, and IsExcluded treats null as match-any.
    /// </summary>
    public class ExclusinProc {
        public Regex Path { get; set; }
        public string MD5 { get; set; }
        public string Signer { get; set; }


        public ExclusinProc(string path, string md5, string signer) {
            if (!string.IsNullOrEmpty(path)) {
                // An invalid pattern throws ArgumentException here. That stops SetExclusions, and
                // the exception ends up in Load's catch.
                Path = new Regex(path);
            }
            MD5 = md5;
            Signer = signer;
        }
    }
}
