using System.Collections.Generic;
using FR.Entities.Core;
using FR.Entities.DTOs;
using EPNetUtils.Helper;
using ReputationProvider.Entities.TC.Enum;
using System.Runtime.Serialization;

namespace FR.Entities.DTOs
{
    /// <summary>
    /// Class FileReputationInfoDTO.
    /// Implements the <see cref="FR.Entities.Core.FileReputationInfoDTOBase" />
    /// </summary>
    /// <seealso cref="FR.Entities.Core.FileReputationInfoDTOBase" />
    [DataContract(Name = "FileReputationInfo", Namespace = "")]
    public class FileReputationInfoDTO : FileReputationInfoDTOBase
    {

        /// <summary>
        /// -1 marks a score that was never supplied. It is a valid int and is serialized as -1, so
        /// readers must treat negative values as "not set".
        /// </summary>
        private int _Threat = -1;
        private int _Trust = -1;
        /// <summary>
        /// Risk uses the same -1 sentinel as Threat and Trust, here as a double.
        /// </summary>
        private double _Risk = -1;
        /// <summary>
        /// Initializes a new instance of the <see cref="FileReputationInfoDTO"/> class.
        /// </summary>
        public FileReputationInfoDTO()
        {
            // SignedBy is never null after construction or deserialization; it starts as an empty
            // list.
            Initialize();
        }


        /// <summary>
        /// Gets or sets the MD5.
        /// </summary>
        /// <value>The MD5.</value>
        [DataMember(Order = 2)]
        public string Md5 { get; set; }
        /// <summary>
        /// Gets or sets the sha1.
        /// </summary>
        /// <value>The sha1.</value>
        [DataMember(Order = 3)]
        public string Sha1 { get; set; }
        /// <summary>
        /// Gets or sets the sha256.
        /// </summary>
        /// <value>The sha256.</value>
        [DataMember(Order = 4)]
        public string Sha256 { get; set; }
        /// <summary>
        /// Gets or sets the name of the original file.
        /// </summary>
        /// <value>The name of the original file.</value>
        [DataMember(Order = 5)]
        public string OriginalFileName { get; set; }
        /// <summary>
        /// Gets or sets the size of the file.
        /// </summary>
        /// <value>The size of the file.</value>
        [DataMember(Order = 6)]
        public long FileSize { get; set; }
        /// <summary>
        /// Gets or sets the file version.
        /// </summary>
        /// <value>The file version.</value>
        [DataMember(Order = 7)]
        public string FileVersion { get; set; }
        /// <summary>
        /// Gets or sets the name of the company.
        /// </summary>
        /// <value>The name of the company.</value>
        [DataMember(Order = 8)]
        public string CompanyName { get; set; }
        /// <summary>
        /// Gets or sets the signed by.
        /// </summary>
        /// <value>The signed by.</value>
        [DataMember(Order = 9)]
        public SignerCollection SignedBy { get; set; }
        /// <summary>
        /// Gets or sets the type of the file.
        /// </summary>
        /// <value>The type of the file.</value>
        [DataMember(Order = 10)]
        public string FileType { get; set; }
        /// <summary>
        /// Gets or sets the type of the file extension.
        /// </summary>
        /// <value>The type of the file extension.</value>
        [DataMember(Order = 11)]
        public string FileTypeExtension { get; set; }
        /// <summary>
        /// Gets or sets the TRID.
        /// </summary>
        /// <value>The TRID.</value>
        [DataMember(Order = 12)]
        public string Trid { get; set; }
        /// <summary>
        /// Gets or sets the magic.
        /// </summary>
        /// <value>The magic.</value>
        [DataMember(Order = 13)]
        public string Magic { get; set; }
        /// <summary>
        /// Gets or sets the type of the MIME.
        /// </summary>
        /// <value>The type of the MIME.</value>
        [DataMember(Order = 14)]
        public string MIMEType { get; set; }
        /// <summary>
        /// Gets or sets the risk level of the file (possible malice in the file).
        /// </summary>
        /// <value>The risk level.</value>
        [DataMember(Order = 15)]
        public int Threat
        {
            get
            {
                return _Threat;
            }
            set
            {
                _Threat = value;
            }
        }
        /// <summary>
        /// Gets or sets the product trust; corresponds to the likelihood that the file is safe.
        /// </summary>
        /// <value>The product trust.</value>
        [DataMember(Order = 16)]
        public int Trust
        {
            get
            {
                return _Trust;
            }
            set
            {
                _Trust = value;
            }
        }
        /// <summary>
        /// Gets or sets the total scanners.
        /// </summary>
        /// <value>The total scanners.</value>
        [DataMember(Order = 17)]
        public int TotalScanners { get; set; }
        /// <summary>
        /// Gets or sets the number of detecting scanners.
        /// </summary>
        /// <value>The number of detecting scanners.</value>
        [DataMember(Order = 18)]
        public int DetectByScanners { get; set; }
        /// <summary>
        /// Gets or sets the is white.
        /// </summary>
        /// <value>The is white.</value>
        [DataMember(Order = 19)]
        public bool IsWhite { get; set; }
        /// <summary>
        /// Gets or sets the classification.
        /// </summary>
        /// <value>The classification.</value>
        [DataMember(Order = 20)]
        public FileClassification Classification { get; set; }
        /// <summary>
        /// Gets or sets the severity.
        /// </summary>
        /// <value>The severity.</value>
        [DataMember(Order = 21)]
        public Severity Severity { get; set; }
        /// <summary>
        /// Gets or sets the confidence.
        /// </summary>
        /// <value>The confidence.</value>

        [DataMember(Order = 22)]
        public Confidence Confidence { get; set; }
        /// <summary>
        /// Gets or sets the risk.
        /// </summary>
        /// <value>The risk.</value>
        [DataMember(Order = 23)]
        public double Risk
        {
            get
            {
                return _Risk;
            }
            set
            {
                _Risk = value;
            }
        }

        /// <summary>
        /// Gets or sets the first seen.
        /// </summary>
        /// <value>The first seen.</value>
        [DataMember(Order = 24)]
        public string FirstSeen { get; set; }
     

        /// <summary>
        /// Handles the <see cref="E:Deserializing" /> event.
        /// </summary>
        /// <param name="context">The context.</param>
        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
            // DataContractSerializer skips constructors, so SignedBy is created here. The
            // serializer then replaces it with the payload's list if one is present.
            Initialize();
        }
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // Replaces any existing SignedBy list; it is called only from the constructors and
            // before deserialization, so no signer data is lost.
            SignedBy = new SignerCollection();
        }
        /// <summary>
        /// Convert the DTO to a string
        /// </summary>
        /// <param name="Indent">Should we beautify the string?</param>
        /// <returns>The converted string</returns>
        public string ToString(bool Indent)
        {
            // Output element order follows the DataMember Order values. Resource comes first from
            // the base class, then Md5 through FirstSeen.
            return XMLHelper.DataContractSerialize<FileReputationInfoDTO>(this, Indent);
        }
        /// <summary>
        /// Convert the DTO to a string
        /// </summary>
        /// <returns>The converted string</returns>
        public override string ToString()
        {
            return ToString(false);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="FileReputationInfoDTO"/> class.
        /// </summary>
        /// <param name="resource">The resource.</param>
        public FileReputationInfoDTO(string resource)
			: base(resource)
        {
            // The base constructor sets Resource first; Initialize then adds the empty signer
            // list.
            Initialize();
        }

        #region Sub Collection

        /// <summary>
        /// Class SignerCollection.
        /// Implements the <see cref="System.Collections.Generic.List{System.String}" />
        /// </summary>
        /// <seealso cref="System.Collections.Generic.List{System.String}" />
        [CollectionDataContract(Namespace = "")]
        public class SignerCollection : List<string>
        {
        }
        #endregion
    }
}
