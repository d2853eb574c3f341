/*
 * Numeric result codes 2001 to 2004, each paired with a string name through StringAttribute; only
 * the first three also carry a Description.
 */
using EPNetUtils.Attribute;
using System;
using System.ComponentModel;

namespace ReputationProvider.Entities.TC.Enum
{
    public enum ResponseCodeTC
    {
        [StringAttribute("SUCCESS"),Description("Succeeded to generate reputation")]
        Success = 2001,

        [StringAttribute("PARTIAL_SUCCESS"),Description("Some vendors are unavailable")]
        PartialSucess = 2002,

        [StringAttribute("FAILED"),Description("No available vendors")]
        Failed = 2003,

        [StringAttribute("ML_ENGINE_ERROR")]
        MLEngineError = 2004

    }
}
