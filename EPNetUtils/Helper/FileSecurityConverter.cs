using System;
using System.Security.AccessControl;

namespace EPNetUtils.Helper
{
    /// <summary>
    /// A file's security as SDDL text.
    /// </summary>
    public class FileSecurityInfo
    {
        public string DACL { get; set; }
        public string SACL { get; set; }
        public string Owner { get; set; }
        public bool InheritDACL { get; set; }
        public bool InheritSACL { get; set; }
    }

    public static class FileSecurityConverter
    {
        /// <summary>
        /// The SDDL parts of the security; empty when there is none (as off Windows).
        /// </summary>
        public static FileSecurityInfo ToFileSecurityInfo(FileSecurity security)
        {
            var info = new FileSecurityInfo();
            if (security == null)
                return info;
            info.DACL = security.GetSecurityDescriptorSddlForm(AccessControlSections.Access);
            info.SACL = security.GetSecurityDescriptorSddlForm(AccessControlSections.Audit);
            info.Owner = security.GetSecurityDescriptorSddlForm(AccessControlSections.Owner);
            info.InheritDACL = !security.AreAccessRulesProtected;
            info.InheritSACL = !security.AreAuditRulesProtected;
            return info;
        }

        /// <summary>
        /// Full control for Administrators and SYSTEM, owned by Administrators; null off Windows.
        /// </summary>
        public static FileSecurity MakeAdministratorFileSecurity()
        {
            return MakeFileSecurity("D:P(A;;FA;;;BA)(A;;FA;;;SY)", false, null, true, "O:BA");
        }

        public static FileSecurity MakeFileSecurity(string dacl, bool inheritDacl, string sacl, bool inheritSacl, string owner)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return null;
            var security = new FileSecurity();
            if (!string.IsNullOrEmpty(owner))
                security.SetSecurityDescriptorSddlForm(owner, AccessControlSections.Owner);
            if (!string.IsNullOrEmpty(dacl))
                security.SetSecurityDescriptorSddlForm(dacl, AccessControlSections.Access);
            if (!string.IsNullOrEmpty(sacl))
                security.SetSecurityDescriptorSddlForm(sacl, AccessControlSections.Audit);
            security.SetAccessRuleProtection(!inheritDacl, true);
            security.SetAuditRuleProtection(!inheritSacl, true);
            return security;
        }
    }
}
