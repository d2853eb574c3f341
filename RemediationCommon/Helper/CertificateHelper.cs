using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace RemediationCommon.Helper
{
    public static class CertificateHelper
    {
        /// <summary>
        /// True when the file (null: this assembly) is signed by the publisher of
        /// Constants.CPsignature with a chain that validates, or where the product's
        /// SkipSignatureCheck value is set.
        /// </summary>
        public static bool IsSignedByCP(string path)
        {
            using (var software = EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86())
            {
                if (EPNetUtils.Helper.RegistryHelper.GetValueByPath(software, Constants.RemediationInstallDirRegistryPath, Constants.SkipSignatureRegistryName) != null)
                    return true;
            }

            var certificate = EPNetUtils.Helper.CertificateHelper.GetCertificate(path ?? Assembly.GetExecutingAssembly().Location);
            if (certificate == null || certificate.GetNameInfo(X509NameType.SimpleName, false) != Constants.CPsignature)
                return false;

            var flags = EPNetUtils.Helper.CertificateHelper.BuildChain(certificate);
            const X509ChainStatusFlags unwanted = X509ChainStatusFlags.NotTimeValid | X509ChainStatusFlags.NotSignatureValid |
                X509ChainStatusFlags.UntrustedRoot | X509ChainStatusFlags.PartialChain | X509ChainStatusFlags.Revoked;
            return flags.HasValue && EPNetUtils.Helper.CertificateHelper.ValidateByCheckingFlags(flags.Value, unwanted);
        }
    }
}
