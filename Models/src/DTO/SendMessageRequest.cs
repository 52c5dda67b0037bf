using System.Diagnostics;

namespace Models.DTO;

/// <summary>
/// Represents a request to send a message
/// </summary>
[DebuggerDisplay("SendMessageRequest: Message={Message}")]
public class SendMessageRequest
{
    /// <summary>
    /// Gets or sets the message that is sent
    /// </summary>
    /// <value>The default value is an empty string</value>
    public string Message { get; set; } = "";
}
