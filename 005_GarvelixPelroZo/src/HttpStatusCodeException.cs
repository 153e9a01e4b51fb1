using System;
using System.Net;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Thrown when the server answers a query with a status code other than success.
    /// </summary>
    internal class HttpStatusCodeException : Exception
    {
        public HttpStatusCodeException(HttpStatusCode statusCode, string reasonPhrase)
            : base("The server answered " + (int)statusCode + " (" + reasonPhrase + ").")
        {
            this.StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }
}
