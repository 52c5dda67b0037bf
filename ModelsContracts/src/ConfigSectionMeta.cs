namespace Models.Contracts;

/// <summary>
/// A manifest entry: the name of a config section and the id of its document.
/// </summary>
public sealed class ConfigSectionMeta
{
    public string Name { get; set; } = string.Empty;
    public Guid SectionId { get; set; }
}
