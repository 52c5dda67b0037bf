namespace Models.Contracts
{
    /// <summary>
    /// Common static constant values for config module
    /// </summary>
    public static class ConfigConstants
    {
        /// <summary>
        ///  Tenant for system default configs
        /// </summary>
        public const string SystemTenant = "System";

        /// <summary>
        /// Fixed id shared by every manifest, so each tenant has at most one manifest document
        /// under this id.
        /// </summary>
        public static readonly System.Guid ManifestRootId = System.Guid.Parse("d54f7a1f-3b8e-4a1f-9b0e-8a2f7c9d1e5b");
    }
}
