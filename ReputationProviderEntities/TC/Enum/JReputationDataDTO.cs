/*
 * A reputation verdict built on JRepObject, made of classification, severity, confidence and a
 * numeric risk, with equality over those four fields.
 */
using ReputationProvider.Entities.Core;
using System;
using Newtonsoft.Json.Linq;

namespace ReputationProvider.Entities.TC.Enum
{    
    public class JReputationDataDTO : JRepObject, IEquatable<JReputationDataDTO>
    {
        public FileClassification Classification { get; set; }

        public Severity Severity { get; set; }

        public Confidence Confidence { get; set; }

        public double Risk { get; set; }

        /// <summary>
        /// Uses the parameterless base constructor, so ProviderName keeps its default 0 and the
        /// payload starts empty.
        /// </summary>
        public JReputationDataDTO(FileClassification classification, Severity severity, Confidence confidence, double risk)
        {
            this.Classification = classification;
            this.Severity = severity;
            this.Confidence = confidence;
            this.Risk = risk;
        }

        public bool Equals(JReputationDataDTO other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // Risk.Equals treats two NaN values as equal, unlike ==, so two NaN risks still match.
            return Classification == other.Classification
                && Severity == other.Severity
                && Confidence == other.Confidence
                && Risk.Equals(other.Risk);
        }
    }
}
