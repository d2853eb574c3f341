using System;

namespace EPNetUpdater.Exceptions
{
    public class StartServiceException : Exception
    {
        public StartServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class StopServiceException : Exception
    {
        public StopServiceException(string message) : base(message)
        {
        }
    }
}
