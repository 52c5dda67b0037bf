/*
 * Lists config section metadata in one stored document; both constructors give it the shared
 * manifest root id, and the second also sets the tenant.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Models.Contracts;

[Discriminator("ConfigManifest")]
public sealed class ConfigManifestContract : ContractBase
{
    [JsonPropertyName("sections")]
    public List<ConfigSectionMeta> Sections { get; set; } = new();

    public ConfigManifestContract()
    {
        Id = ConfigConstants.ManifestRootId;
    }

    public ConfigManifestContract(string tenantId)
        : base(ConfigConstants.ManifestRootId)
    {
        TenantId = tenantId;
    }
}
