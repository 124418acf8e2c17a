// Part of the ZeroconfService stand-in (see README): thrown when a search cannot be started.
using System;

namespace ZeroconfService
{
    public class DNSServiceException : Exception
    {
        public DNSServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
