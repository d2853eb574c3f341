/*
 * Exception without a message or inner exception, which RemediationProxy throws when a request to
 * the service gets EndpointNotFoundException.
 */
using System;

namespace RemediationProxyLib
{
    public class ServiceDownException : Exception
    {
        public ServiceDownException()
        {}
    }
}
