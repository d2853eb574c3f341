/*
 * Classification values 0 to 12 for a file; most carry a display string through StringAttribute,
 * and some names share a value.
 */
using EPNetUtils.Attribute;
using System;

namespace ReputationProvider.Entities.TC.Enum
{
    public enum FileClassification
    {
        [StringAttribute("N/A")]
        None = 0,
        [StringAttribute("Unknown")]
        Unknown = 1,
        [StringAttribute("Unclassified")]
        Unclassified = 2,
        [StringAttribute("Adware")]
        Adware = 3,
        [StringAttribute("Riskware")]
        Riskware = 4,
        [StringAttribute("Malware")]
        Malware = 5,
        [StringAttribute("Benign")]
        Benign = 6,
        [StringAttribute("Malicious")]
        Malicious = 7,
        [StringAttribute("Suspicious")]
        Suspicious = 8,
        /// <summary>
        /// Values 9 to 12 carry no StringAttribute, so a lookup of that attribute finds none for
        /// them.
        /// </summary>
        NotTrustedwithout3rduse = 9,
        NotTrustedwith3rduse = 10,
        SuspiciousUnkownMalicioususage = 11,
        TrustedusedongeneralMalicioususage = 12,

        // Names the callers use for the same classification.
        CLEAN = Benign,
        /// <summary>
        /// CLEAN and Trusted both equal Benign (6), so a file set to either holds the same value as
        /// Benign.
        /// </summary>
        Trusted = Benign
    }
}
