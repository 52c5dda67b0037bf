/*
 * Groups configuration variables by string key into two separate layers, system and user.
 */
using System.Collections.Generic;

namespace Models.Contracts
{
    public sealed class ConfigLayersContract
    {
        public Dictionary<string, List<ConfigVariable>> System { get; set; } = new();
        public Dictionary<string, List<ConfigVariable>> User { get; set; } = new();
    }
}
