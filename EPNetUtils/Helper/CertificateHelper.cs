using System;
using System.Security.Cryptography.X509Certificates;

namespace EPNetUtils.Helper
{
    public static class CertificateHelper
    {
        /// <summary>
        /// The certificate a signed file carries; null when it has none.
        /// </summary>
        public static X509Certificate2 GetCertificate(string file)
        {
            try
            {
                return new X509Certificate2(X509Certificate.CreateFromSignedFile(file));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The OR of the chain's status flags; null when the chain can't be built.
        /// </summary>
        public static X509ChainStatusFlags? BuildChain(X509Certificate2 certificate)
        {
            try
            {
                using (var chain = new X509Chain())
                {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    chain.Build(certificate);
                    var flags = X509ChainStatusFlags.NoError;
                    foreach (var status in chain.ChainStatus)
                        flags |= status.Status;
                    return flags;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// True when none of the unwanted flags is set.
        /// </summary>
        public static bool ValidateByCheckingFlags(X509ChainStatusFlags actual, X509ChainStatusFlags unwanted)
        {
            return (actual & unwanted) == X509ChainStatusFlags.NoError;
        }

        /// <summary>
        /// True when no flag is set besides the ignored ones.
        /// </summary>
        public static bool ValidateByIgnoringFlags(X509ChainStatusFlags actual, X509ChainStatusFlags ignored)
        {
            return (actual & ~ignored) == X509ChainStatusFlags.NoError;
        }

        /// <summary>
        /// The signer's common name of a file signed directly; null otherwise.
        /// </summary>
        public static string GetFileSigner(string file)
        {
            var certificate = GetCertificate(file);
            return certificate == null ? null : certificate.GetNameInfo(X509NameType.SimpleName, false);
        }
    }
}
