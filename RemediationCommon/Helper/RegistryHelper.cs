namespace RemediationCommon.Helper
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Writes the letters of the buttons the Quarantine Management window shows besides its
        /// defaults (D delete, Q quarantine, I import, P permanently delete, R restore): restore
        /// and delete follow the policy's AllowUsersToRestore and AllowUsersToDelete.
        /// </summary>
        public static void UpdateHiddenButtonsUIConfiguration()
        {
            var quarantine = SettingsPolicyProvider.Instance.SettingsPolicies.EFRPolicy.RemediationPolicy.QuarantinePolicy;
            var letters = "DQI" + (quarantine.AllowUsersToDelete ? "P" : "") + (quarantine.AllowUsersToRestore ? "R" : "");
            using (var software = EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86())
                EPNetUtils.Helper.RegistryHelper.SetValueByPath(software, Constants.RemediationInstallDirRegistryPath, Constants.DisplayHiddenButtonsRegistryName, letters);
        }
    }
}
