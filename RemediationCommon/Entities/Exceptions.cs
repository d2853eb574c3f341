using System;

namespace RemediationCommon.Entities
{
    /// <summary>
    /// The file could not be changed now; the change waits for a reboot.
    /// </summary>
    public class RebootRequiredException : Exception
    {
        public RebootRequiredException(string message) : base(message) { }
    }

    public class ProcessNotFoundException : Exception
    {
        public ProcessNotFoundException(string message) : base(message) { }
    }

    /// <summary>
    /// The process is excluded by policy (or trusted), so it is not terminated.
    /// </summary>
    public class FalsePositiveTerminationException : Exception
    {
        public FalsePositiveTerminationException(string message) : base(message) { }
    }

    /// <summary>
    /// The file is excluded by policy (or trusted), so it is not deleted or quarantined.
    /// </summary>
    public class FalsePositiveDeletionException : Exception
    {
        public FalsePositiveDeletionException(string message) : base(message) { }
    }

    public class PartialFailureException : Exception
    {
        public PartialFailureException(string message) : base(message) { }
    }

    /// <summary>
    /// The service is shutting down; the request is left to resume at the next start.
    /// </summary>
    public class ServiceShutdownException : Exception
    {
        public ServiceShutdownException() : base("The service is shutting down") { }
    }
}
