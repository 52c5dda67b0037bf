/*
 * Recovers the status code and failure kind of an HttpRequestException as extension properties.
 * StatusCode parses the three digits after "success: " in the message. HttpRequestError walks the
 * inner-exception chain and maps the first recognised WebException status or socket error to a
 * kind. Both read only the exception and keep no state.
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Core.Policy;

/// <summary>
/// Why a request failed before an HTTP response arrived (HttpRequestException.HttpRequestError on
/// .NET 8, which this target lacks).
/// </summary>
public enum HttpRequestError
{
    Unknown,
    NameResolutionError,
    ConnectionError,
    SecureConnectionError
}

/// <summary>
/// HttpRequestException.StatusCode and HttpRequestError for targets whose exception carries
/// neither: the status is read from EnsureSuccessStatusCode's message, the error from the
/// WebException or SocketException inside.
/// </summary>
public static class HttpRequestExceptionStatus
{
    /// <summary>
    /// Matches the wording of EnsureSuccessStatusCode: for "...does not indicate success: 404 (Not
    /// Found)." the group is "404", which gives HttpStatusCode.NotFound.
    /// </summary>
    private static readonly Regex StatusInMessage = new Regex(@"success: (\d{3})");

    extension(HttpRequestException ex)
    {
        public HttpStatusCode? StatusCode
        {
            get
            {
                var match = StatusInMessage.Match(ex.Message ?? string.Empty);
                // Null when the message has no such text. The three captured digits always parse
                // as an int.
                return match.Success ? (HttpStatusCode)int.Parse(match.Groups[1].Value) : null;
            }
        }

        public HttpRequestError HttpRequestError
        {
            get
            {
                // Deeper exceptions are checked in turn. A WebException or SocketException whose
                // status is not listed falls through to the next inner one. Unknown comes back
                // when the chain ends without a match or has no inner exception at all.
                for (Exception cur = ex.InnerException; cur != null; cur = cur.InnerException)
                {
                    if (cur is WebException we)
                    {
                        switch (we.Status)
                        {
                            case WebExceptionStatus.NameResolutionFailure: return HttpRequestError.NameResolutionError;
                            case WebExceptionStatus.ConnectFailure: return HttpRequestError.ConnectionError;
                            case WebExceptionStatus.SecureChannelFailure:
                            case WebExceptionStatus.TrustFailure: return HttpRequestError.SecureConnectionError;
                        }
                    }
                    if (cur is SocketException se)
                    {
                        switch (se.SocketErrorCode)
                        {
                            case SocketError.HostNotFound:
                            case SocketError.NoData: return HttpRequestError.NameResolutionError;
                            case SocketError.ConnectionRefused:
                            case SocketError.HostUnreachable:
                            case SocketError.NetworkUnreachable: return HttpRequestError.ConnectionError;
                        }
                    }
                }
                return HttpRequestError.Unknown;
            }
        }
    }
}
