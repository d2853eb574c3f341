using System;
using System.Diagnostics;
using System.Linq;

namespace EPNetUtils.Helper
{
    public static class EnvironmentHelper
    {
        /// <summary>
        /// The 32-bit Program Files folder.
        /// </summary>
        public static string ProgramFiles_x86
        {
            get
            {
                var x86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                return string.IsNullOrEmpty(x86) ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) : x86;
            }
        }

        /// <summary>
        /// The Windows domain of the machine (the user domain name), empty when there is none.
        /// </summary>
        public static string GetDomainName()
        {
            return Environment.UserDomainName ?? string.Empty;
        }

        /// <summary>
        /// The user of the interactive session (the owner of explorer.exe on Windows); empty when
        /// nobody is logged on.
        /// </summary>
        public static string GetLogonUserName()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return Environment.UserName;
            try
            {
                using (var searcher = new System.Management.ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem"))
                {
                    var user = searcher.Get().Cast<System.Management.ManagementObject>().Select(o => o["UserName"] as string).FirstOrDefault();
                    return user == null ? string.Empty : user.Split('\\').Last();
                }
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
