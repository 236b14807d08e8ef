using System;
using System.Net;

namespace Qualefen.Live.Sdk
{
    /// <summary>
    /// A call to the service failed.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The service could not be reached at all.
    /// </summary>
    public class ServiceUnreachableException : ServiceException
    {
        public ServiceUnreachableException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The service answered with an error status; Details holds the body it sent.
    /// </summary>
    public class ServiceResponseException : ServiceException
    {
        public ServiceResponseException(HttpStatusCode statusCode, string reasonPhrase, string details)
            : base(string.Format("{0} {1}: {2}", (int)statusCode, reasonPhrase, details), null)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
            Details = details;
        }

        public HttpStatusCode StatusCode { get; private set; }

        public string ReasonPhrase { get; private set; }

        public string Details { get; private set; }
    }
}
