using System;

namespace NGAV.Const
{
    /// <summary>
    /// Enum for Enforchment action
    /// </summary>
    public enum EnforcementAction
    {
        /// <summary>
        /// Ignore is 0, so the default is to take no action.
        /// </summary>
        Ignore = 0,
        Delete,
        Quarantine,
    }
}
