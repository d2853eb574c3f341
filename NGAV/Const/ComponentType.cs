using System;
using System.ComponentModel;

namespace NGAV.Const
{
    /// <summary>
    /// Enum for Trigger/Component type
    /// </summary>
    public enum ComponentType
    {
        /// <summary>
        /// Unknown type
        /// </summary>
        [Description(@"Unkown")]
        Unknown = 0,
        /// <summary>
        /// Yara detection
        /// </summary>
        [Description(@"TriggerType::Yara")]
        Yara,
        /// <summary>
        /// SenTree detection
        /// </summary>
        [Description(@"TriggerType::SenTree")]
        SenTree
    }
}
