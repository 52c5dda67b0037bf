/*
 * Holds one named configuration section with its variable list and optional description, stored
 * under the "ConfigSection" type tag.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Models.Contracts
{
    [Discriminator("ConfigSection")]
    public sealed class ConfigSectionContract : ContractBase
    {
        // Wichtig: Exakt so, wie im JSON! (camelCase)
        [JsonPropertyName("section")]
        public string Section { get; set; } = "";

        [JsonPropertyName("data")]
        public List<ConfigVariable> Data { get; set; } = new();

        public ConfigSectionContract() { }

        /// <summary>
        /// Uses the caller's section id rather than the fresh Guid the parameterless constructor
        /// gets.
        /// </summary>
        public ConfigSectionContract(Guid sectionId, string tenantId)
            : base(sectionId)
        {
            TenantId = tenantId;
        }
        [JsonPropertyName("description")]
        public string? Description { get; set; }
    }
}
