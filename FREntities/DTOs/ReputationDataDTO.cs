using System.Runtime.Serialization;
using ReputationProvider.Entities.TC.Enum;

namespace FR.Entities.DTOs
{
    /// <summary>
    /// Carries the classification, severity, confidence and risk values as a unit; the four members
    /// match those of the same name on FileReputationInfoDTO.
    /// </summary>
    [DataContract(Name = "ReputationData", Namespace = "")]
    public class ReputationDataDTO
    {
        /// <summary>
        /// Values are stored as given, with no range check on risk.
        /// </summary>
        public ReputationDataDTO(FileClassification classification,Severity severity,Confidence confidence, double risk)
        {
            Classification = classification;
            Severity = severity;
            Confidence = confidence;
            Risk = risk;
        }

        /// <summary>
        /// Gets or sets the product classification; Indicates whether the file is known to be associated with any types of threats.
        /// </summary>
        /// <value>The classification.</value>
        [DataMember]
        public FileClassification Classification { get; set; }
        /// <summary>
        /// Gets or sets the severity of the threat.
        /// The severity score is a normalized score from 0 to 100 when the threat involves one. 
        /// </summary>
        /// <value>The severity.</value>
        [DataMember]
        public Severity Severity { get; set; }
        /// <summary>
        /// Gets or sets the confidence of the identified risk.
        /// </summary>
        /// <value>The confidence.</value>
        [DataMember]
        public Confidence Confidence { get; set; }
        /// <summary>
        /// Gets or sets the risk set.
        /// </summary>
        /// <value>The risk.</value>
        [DataMember]
        public double Risk { get; set; }
    }
}
