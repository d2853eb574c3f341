/*
 * Derives the data, quarantine and working folder paths from the current settings policy. The
 * policy is read again on every property access and not cached here, so paths follow any change in
 * the settings.
 */
using System.IO;
using System.Xml.Serialization;

namespace RemediationCommon
{
    public static class PathProvider
    {
        public static string DataFolder
        {
            get
            {
                return SettingsPolicyProvider.Instance.SettingsPolicies.Settings.DataDirectory;
            }
        }

        public static string QuarantineFolder
        {
            get
            {
                return SettingsPolicyProvider.Instance.SettingsPolicies.EFRPolicy.RemediationPolicy.QuarantinePolicy.QuarantineFolder;
            }
        }

        public static string QuarantineFullPath(string fileName)
        {
            // Relative names resolve under the quarantine folder, so a.bin becomes
            // <QuarantineFolder>\a.bin, while a rooted path such as C:\x\a.bin is returned
            // unchanged.
            if (!Path.IsPathRooted(fileName))
            {
                return Path.Combine(QuarantineFolder, fileName);
            }
            return fileName;
        }

        public static string WorkingFolder
        {
            get
            {
                return Path.Combine(DataFolder, Constants.WorkingFolder);
            }
        }
    }
}
