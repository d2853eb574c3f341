using System;
using System.Security.Cryptography.X509Certificates;
using EPNetUtils.Helper.Log;

namespace EPNetUpdater.Helper
{
    public class CertificateHelper
    {
        private static Type _source = typeof(ProcessHelper);

        /// <summary>
        /// Accepts a file only if its certificate common name equals the expected name and the
        /// built chain has none of the unwanted status flags.
        /// </summary>
        public static bool IsSignedByCP(string path)
        {
            var cert = EPNetUtils.Helper.CertificateHelper.GetCertificate(path);
            if (cert == null)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Failed to get cartificate from {0}", path);
                return false;
            }
            // The common name is matched exactly, case-sensitively.
            if (!string.Equals(cert.GetNameInfo(X509NameType.SimpleName, false), "Contoso Corp.", StringComparison.Ordinal))
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Wrong certificate subject name {0}", cert.SubjectName.Name);
                return false;
            }
            
            var chainStatusFlags = EPNetUtils.Helper.CertificateHelper.BuildChain(cert);
            CallbackLogManager.Instance.DebugFormat(_source, "Certificate attributes after buildChain {0}", chainStatusFlags.Value);

            // Status flags that are not in this set do not fail validation.
            var unwantedCertAttribs =
                  X509ChainStatusFlags.NotTimeValid
                | X509ChainStatusFlags.Revoked
                | X509ChainStatusFlags.NotValidForUsage
                | X509ChainStatusFlags.NotSignatureValid
                | X509ChainStatusFlags.UntrustedRoot
                | X509ChainStatusFlags.PartialChain
                | X509ChainStatusFlags.CtlNotTimeValid
                | X509ChainStatusFlags.CtlNotSignatureValid
                | X509ChainStatusFlags.CtlNotValidForUsage;
            CallbackLogManager.Instance.DebugFormat(_source, "Certificate attributes unwanted {0}", unwantedCertAttribs);

            if (!EPNetUtils.Helper.CertificateHelper.ValidateByCheckingFlags(chainStatusFlags.Value, unwantedCertAttribs))
            {
                return false;
            }
            return true;
        }
    }
}
