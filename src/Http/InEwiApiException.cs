using System;
using System.Net;
using Lorvomex.PL.InEwi.Client.Models.Response;

namespace Lorvomex.PL.InEwi.Client.Http
{
    /// <summary>
    /// Exception thrown when an InEwi API call fails.
    /// Contains status code and optional ProblemDetails/ValidationProblemDetails.
    /// </summary>
    public class InEwiApiException : Exception
    {
        /// <summary>
        /// HTTP status code of the failed response.
        /// </summary>
        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// Optional structured error details from the API response body.
        /// </summary>
        public ProblemDetails ProblemDetails { get; }

        /// <summary>
        /// Leaves ProblemDetails null; only the three-argument overload with details sets it.
        /// </summary>
        public InEwiApiException(HttpStatusCode statusCode, string message)
            : base(message)
        {
            StatusCode = statusCode;
        }

        public InEwiApiException(HttpStatusCode statusCode, string message, ProblemDetails problemDetails)
            : base(message)
        {
            StatusCode = statusCode;
            ProblemDetails = problemDetails;
        }

        /// <summary>
        /// Wraps a lower-level failure; ProblemDetails stays null here.
        /// </summary>
        public InEwiApiException(HttpStatusCode statusCode, string message, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// True when the error indicates a problem with API key or permissions.
        /// </summary>
        public bool IsAuthenticationError =>
            StatusCode == HttpStatusCode.Unauthorized
            || StatusCode == HttpStatusCode.Forbidden;
    }
}
