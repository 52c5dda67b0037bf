/*
 * Request body naming a message, a target group and the arguments to send to clients.
 */
using System.Diagnostics;


namespace Models.DTO;

using System.Text.Json.Serialization;

[DebuggerDisplay("NotifyClientsRequest: Message={Message}, Group={Group}, args.Length={args.Length}")]
public class NotifyClientsRequest
{
    public string Message { get; set; } = string.Empty;
    public string Group { get; set; } = string.Empty;
    /// <summary>
    /// If JSON omits this property, it stays an empty array rather than null.
    /// </summary>
    public object[] args { get; set; } = Array.Empty<object>();

    [JsonConstructor]
    public NotifyClientsRequest()
    {
    }
}
