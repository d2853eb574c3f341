using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using EPNetUtils.Attribute;

namespace FR.Entities.Enum
{
    /// <summary>
    /// A set of flags that define the state of the certificate processed when iterating over the certificate chain (using the API)
    /// </summary>
    [System.Flags]
    public enum CertificateProcessFlags
    {
        //
        // Summary:
        //     Enumerated value indicating the certificate file exists.
        [Description("file not found")]
        [StringAttribute("FileNotFound")]
        FileNotFound = 1,
        //
        // Summary:
        //     Enumerated value indicating no certitifcate found.
        [Description("did not find any certificate")]
        [StringAttribute("NotSigned")]
        NotSigned = 2,
        //
        // Summary:
        //     Enumerated value indicating that the certificate is compliant with the certificate's
        //     policies.
        [Description("the certificate is compliant with the certificate policies")]
        [StringAttribute("Verified")]
        Verified = 4,
        /// <summary>
        /// Trusted (8) is separate from the check made by CertificateResultDTO.IsTrusted, which
        /// does not test this bit.
        /// </summary>
        [Description("the certificate is trusted according to Weldevel")]
        [StringAttribute("Trusted")]
        Trusted = 8,
        [Description("the certificate is expired")]
        [StringAttribute("Expired")]
        Expired = 16,
        [Description("the certificate is revoked")]
        [StringAttribute("Revoked")]
        Revoked = 32,
        /// <summary>
        /// NotFound and Found are separate bits, so both can be set at once; IsTrusted looks only
        /// at the Found bits.
        /// </summary>
        [Description("the subject name was not found in the certificate local DB")]
        [StringAttribute("SubjectNameNotFoundLocalDB")]
        SubjectNameNotFoundLocalDB = 64,
        [Description("the certificate subject name has been found in the certificate local DB")]
        [StringAttribute("SubjectNameFoundLocalDB")]
        SubjectNameFoundLocalDB = 128,
        /// <summary>
        /// Each value is a distinct power of two, so any set of flags combines by OR. A new flag
        /// must use the next free bit, 512.
        /// </summary>
        [Description("the thumbprint (sha1) has been found in the certificate local DB")]
        [StringAttribute("ThumbprintFoundLocalDB")]
        ThumbprintFoundLocalDB = 256,

        // Names the callers use for the same flags.
        FileNotFoundOnDisk = FileNotFound,
        ChainVerifiedByCertificate = Verified,
        FileNotCertified = NotSigned,
        IsCertificateTrusted = Trusted,
        CertificateNamesDoNotMatch = SubjectNameNotFoundLocalDB,
        CertificateExistInDBVerifiedByThumbprint = ThumbprintFoundLocalDB,
        CertificateExistInDBVerifiedByName = SubjectNameFoundLocalDB,
    }
}
