using System.Collections.Generic;
using System.Linq;
using EPNetUtils.Helper;

namespace RemediationCommon.Helper
{
    /// <summary>
    /// The exclusion list in force: the default policy's entries, and the server policy's, which
    /// replace the defaults when the policy says OverridePredefineExclusionList.
    /// </summary>
    public sealed class ExclusionListHelper
    {
        public static readonly ExclusionListHelper Instance = new ExclusionListHelper();

        private readonly object _lock = new object();
        private EFRPolicyRemediationPolicyEntry[] _default = new EFRPolicyRemediationPolicyEntry[0];
        private EFRPolicyRemediationPolicyEntry[] _policy = new EFRPolicyRemediationPolicyEntry[0];
        private bool _override;

        private ExclusionListHelper() { }

        /// <summary>
        /// Takes the exclusions of a serialized RemediationPolicy, as the default one or as the
        /// server's.
        /// </summary>
        public void UpdateExclusionList(string remediationPolicyXml, bool isDefault)
        {
            var policy = XMLHelper.XMLDeserializeObject<EFRPolicyRemediationPolicy>(remediationPolicyXml);
            var entries = policy.ExclusionList ?? new EFRPolicyRemediationPolicyEntry[0];
            lock (_lock)
            {
                if (isDefault)
                {
                    _default = entries;
                }
                else
                {
                    _policy = entries;
                    _override = policy.ExclusionPolicy != null && policy.ExclusionPolicy.OverridePredefineExclusionList;
                }
            }
        }

        /// <summary>
        /// The entries in force.
        /// </summary>
        public List<EFRPolicyRemediationPolicyEntry> Entries
        {
            get
            {
                lock (_lock)
                    return (_override ? _policy : _default.Concat(_policy)).ToList();
            }
        }
    }
}
