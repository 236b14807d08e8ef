using System;
using System.Net;

namespace Qualefen.SoftwareLicensing.Configuration.Services
{
    /// <summary>
    /// Exception thrown when an API call fails.
    /// </summary>
    public class ApiException : Exception
    {
        /// <summary>
        /// Gets the HTTP status code returned by the API.
        /// </summary>
        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// Gets a value indicating whether this error is likely transient and worth retrying.
        /// </summary>
        public bool IsTransient =>
            StatusCode == HttpStatusCode.RequestTimeout ||
            StatusCode == (HttpStatusCode)429 || // TooManyRequests
            StatusCode == HttpStatusCode.InternalServerError ||
            StatusCode == HttpStatusCode.BadGateway ||
            StatusCode == HttpStatusCode.ServiceUnavailable ||
            StatusCode == HttpStatusCode.GatewayTimeout;

        /// <summary>
        /// Gets a value indicating whether this is an authentication error.
        /// </summary>
        public bool IsAuthenticationError =>
            StatusCode == HttpStatusCode.Unauthorized ||
            StatusCode == HttpStatusCode.Forbidden;

        /// <summary>
        /// Gets a user-friendly error message for display in the UI.
        /// </summary>
        public string UserFriendlyMessage
        {
            get
            {
                switch (StatusCode)
                {
                    case HttpStatusCode.RequestTimeout:
                        return ConfigurationResources.ApiError_RequestTimeout;
                    case HttpStatusCode.Unauthorized:
                        return ConfigurationResources.ApiError_Unauthorized;
                    case HttpStatusCode.Forbidden:
                        return ConfigurationResources.ApiError_Forbidden;
                    case HttpStatusCode.NotFound:
                        return ConfigurationResources.ApiError_NotFound;
                    case (HttpStatusCode)429: // TooManyRequests
                        return ConfigurationResources.ApiError_TooManyRequests;
                    case HttpStatusCode.InternalServerError:
                        return ConfigurationResources.ApiError_InternalServerError;
                    case HttpStatusCode.BadGateway:
                        return ConfigurationResources.ApiError_BadGateway;
                    case HttpStatusCode.ServiceUnavailable:
                        return ConfigurationResources.ApiError_ServiceUnavailable;
                    case HttpStatusCode.GatewayTimeout:
                        return ConfigurationResources.ApiError_GatewayTimeout;
                    default:
                        // For any other status both the numeric code and the exception message are
                        // shown, for example 409 with the text the service sent.
                        return string.Format(ConfigurationResources.ApiError_Default, (int)StatusCode, Message);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="statusCode">The HTTP status code.</param>
        public ApiException(string message, HttpStatusCode statusCode)
            : base(message)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="statusCode">The HTTP status code.</param>
        /// <param name="innerException">The inner exception.</param>
        public ApiException(string message, HttpStatusCode statusCode, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
        }
    }
}
