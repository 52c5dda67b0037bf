/*
 * Request body pairing a group name with an id, where both are empty strings unless supplied.
 */
using System.Text.Json.Serialization;

namespace Models.DTO;

using System.Diagnostics;


[DebuggerDisplay("NotifyGroupRequest: Group={Group}, Id={Id}")]
public class NotifyGroupRequest
{
    public string Group { get; set; } = string.Empty;
    public string Id { get; set; } = string.Empty;

    [JsonConstructor]
    public NotifyGroupRequest()
    {
    }
}
