/*
 * Severity levels from None (0) to Critical (4), each with a display string, so numeric order
 * matches rising severity.
 */
using EPNetUtils.Attribute;
using System;

namespace ReputationProvider.Entities.TC.Enum
{
    public enum Severity
    {
        [StringAttribute("N/A")]
        None = 0,
        [StringAttribute("Low")]
        Low = 1,
        [StringAttribute("Medium")]
        Medium = 2,
        [StringAttribute("High")]
        High = 3,
        [StringAttribute("Critical")]
        Critical = 4

    }
}
