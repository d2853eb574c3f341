using System;
using System.ComponentModel;

namespace NGAV.Const
{
    /// <summary>
    /// Enum for enforcement type
    /// </summary>
    public enum EnforcementType
    {
        /// <summary>
        /// Unknown type
        /// </summary>
        [Description(@"Unkown")]
        Unknown = 0,
        /// <summary>
        /// Silent mode
        /// </summary>
        [Description(@"Silent")]
        Silent = 1,
        /// <summary>
        /// Detect mode
        /// </summary>
        [Description(@"Detected")]
        Detect = 2,
        /// <summary>
        /// Prevent mode
        /// </summary>
        [Description(@"Prevented")]
        Prevent = 3,
    }

}
