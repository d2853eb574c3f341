using System.Runtime.Serialization;
using EPNetUtils.Helper;
using FR.Entities.Enum;

namespace FR.Entities.DTOs
{
    /// <summary>
    /// Class CertificateDTO.
    /// </summary>
    [DataContract(Name = "Certificate", Namespace = "")]
    public class CertificateDTO 
    {
        /// <summary>
        /// Gets the fields identifier.
        /// </summary>
        /// <value>The fields identifier.</value>
        public int fld_Id  { get; set; }

        /// <summary>
        /// Gets the fields signer.
        /// </summary>
        /// <value>The fields signer.</value>
        [DataMember(Name = "Signer")]
        public string fld_Signer { get; set; }

        /// <summary>
        /// Gets the fields thumbprint.
        /// </summary>
        /// <value>The fields thumbprint.</value>
        [DataMember(Name = "Thumbprint")]
        public string fld_Thumbprint { get; set; }

        /// <summary>
        /// Gets the fields certificate category identifier.
        /// </summary>
        /// <value>The fields certificate category identifier.</value>
        [DataMember(Name = "Category")]
        public CertificateCategory fld_CertificateCategoryId { get; set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateDTO"/> class.
        /// </summary>
        public CertificateDTO()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateDTO"/> class.
        /// </summary>
        /// <param name="fld_Id">The fld_ identifier.</param>
        /// <param name="fld_Signer">The fld_ signer.</param>
        /// <param name="fld_Thumbprint">The fld_ thumbprint.</param>
        /// <param name="fld_CertificateCategoryId">The fld_ certificate category identifier.</param>
        public CertificateDTO(int fld_Id, string fld_Signer, string fld_Thumbprint, CertificateCategory fld_CertificateCategoryId)
        {
            // fld_Id carries no DataMember, so it is never written to or read from the serialized
            // Certificate; after deserialization it stays 0.
            this.fld_Id = fld_Id;
            // Signer, thumbprint and category are stored as given; nothing here checks them for
            // null or empty, or checks the category against the enum's range.
            this.fld_Signer = fld_Signer;
            this.fld_Thumbprint = fld_Thumbprint;
            this.fld_CertificateCategoryId = fld_CertificateCategoryId;
        }
    }
}
