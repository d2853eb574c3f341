/*
 * Confidence levels 0 to 3 with display strings; HIGH and MEDIUM equal High and Medium.
 */
using EPNetUtils.Attribute;
using System;

namespace ReputationProvider.Entities.TC.Enum
{
    public enum Confidence
    {
        [StringAttribute("N/A")]
        None = 0,
        [StringAttribute("Low")]
        Low = 1,
        [StringAttribute("Medium")]
        Medium = 2,
        [StringAttribute("High")]
        High = 3,
        HIGH = High,
        MEDIUM = Medium
    }
}
