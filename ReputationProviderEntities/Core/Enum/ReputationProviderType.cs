/*
 * Flag values naming reputation providers; values combine bitwise, so one field can hold several
 * providers, and JRepObject writes the value by name.
 */
using System;

namespace ReputationProvider.Entities.Core.Enum
{
    [Flags]
    public enum ReputationProviderType
    {
        [Obsolete("Not in use anymore")]
        [System.ComponentModel.Description("Virus total provider - https://www.virustotal.com/")]
        VirusTotal = 0x1,

        [System.ComponentModel.Description("Bit9 provider - https://www.carbonblack.com/")]
        Bit9 = 0x2,

        [System.ComponentModel.Description("Threat Cloud checkpoint provider")]
        TreatCloud = 0x4,

        /// <summary>
        /// All is 0x2 | 0x4 = 0x6, so it leaves out the obsolete 0x1 value.
        /// </summary>
        All = Bit9 | TreatCloud,

        // Names the callers use for the same provider.
        TotalCloud = TreatCloud,
        TC_FileInfo = TreatCloud
    }
}
