using System.Net.NetworkInformation;

namespace EPNetUtils.Helper
{
    public static class DomainHelper
    {
        /// <summary>
        /// The DNS domain the machine belongs to, empty when none.
        /// </summary>
        public static string GetOrganizationDomain()
        {
            try { return IPGlobalProperties.GetIPGlobalProperties().DomainName ?? string.Empty; }
            catch { return string.Empty; }
        }
    }
}
