namespace Models.Contracts;

/// <summary>
/// One key/value row of a config section, as stored and as sent to the client.
/// </summary>
public sealed class ConfigVariable
{
    public string Key { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public string? Description { get; set; }
    public bool IsOverride { get; set; }
    public bool IsDirty { get; set; }
    public bool IsDeleted { get; set; }
}
