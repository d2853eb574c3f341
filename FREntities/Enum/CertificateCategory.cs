using System.ComponentModel;
using EPNetUtils.Attribute;

namespace FR.Entities.Enum
{
    /// <summary>
    /// Certificate categories
    /// </summary>
    public enum CertificateCategory
    {
        /// <summary>
        /// Category: Unknown
        /// </summary>
        /// <value>0</value>
        [StringAttribute("Unknown")]
        Unknown = 0,
        /// <summary>
        /// Category: Bad
        /// </summary>
        /// <value>1</value>
        [StringAttribute("Bad")]
        Bad = 1,
        /// <summary>
        /// Category: Bad Root
        /// </summary>
        /// <value>2</value>
        [StringAttribute("Bad root")]
        BadRoot = 2,
        /// <summary>
        /// Category: Good
        /// </summary>
        /// <value>3</value>
        [StringAttribute("Good")]
        Good = 3,
        /// <summary>
        /// Category: Good Root
        /// </summary>
        /// <value>4</value>
        [StringAttribute("Good root")]
        GoodRoot = 4,
        [StringAttribute("Self signed")]
        SelfSigned = 5,
        NONE = Unknown
    }
}
