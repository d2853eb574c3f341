/*
 * Lists where log output can go; Disable is an alias of None, sharing value zero.
 */
using System;

namespace NGAV.Logging
{
    public enum LogDestination
    {
        None = 0,
        LocalFile = 1, 
        Console = 2,
        Disable = None
    };
}
