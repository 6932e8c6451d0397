using System.Net;

namespace Allabex.Services.Common.Exceptions;

/// <summary>
/// A request that the service answered with an error status.
/// </summary>
public class RequestException : Exception
{
    /// <summary>
    /// Exception.Message carries the error text passed in as message.
    /// </summary>
    public RequestException(string requestUri, HttpStatusCode statusCode, string reasonPhrase, string message)
        : base(message)
    {
    }
}
