namespace Domain;

/// <summary>
/// One key/value row of a settings section, as shown on an editing page.
/// </summary>
public sealed class ConfigEntry {
    public string Key { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    /// <summary>
    /// True when the value is a per-user override rather than the stored section value.
    /// </summary>
    public bool IsOverride { get; set; }
    public string? Description { get; set; }

    /// <summary>
    /// Flag for unsaved UI edits.
    /// </summary>
    public bool IsDirty { get; set; }
}
