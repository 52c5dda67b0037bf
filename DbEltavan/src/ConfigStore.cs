using Core;
using Models.Contracts;

namespace DbEltavan;

public sealed class ConfigStore
{
	private const string SystemTenantId = ConfigConstants.SystemTenant;

	private readonly IEltavanStore _store;

	public ConfigStore(IEltavanStore store) { _store = store; }

	// --- READS ---

	/// <summary>
	/// Returns the full merged variable list for a given section.
	/// Layer 2 entries win over Layer 1 entries on key collision.
	/// All returned variables have IsOverride set correctly.
	/// </summary>
	public async Task<List<ConfigVariable>> MergedSectionGet(string sectionName, string userTenantId, CancellationToken ct = default)
	{
		// Resolve section ID from the System manifest (Layer 1 canonical key set)
		var systemManifest = await _store.GetAsync<ConfigManifestContract>(ConfigConstants.ManifestRootId, SystemTenantId, ct);

		// Load user manifest once, reuse for both layers
		var userManifest = await _store.GetAsync<ConfigManifestContract>(ConfigConstants.ManifestRootId, userTenantId, ct);

		// Build result dictionary: Layer 1 first, Layer 2 wins on collision
		var merged = new Dictionary<string, ConfigVariable>(StringComparer.Ordinal);

		// Null when the System manifest is missing or has no section by this name; the method then
		// returns only tenant overrides, or an empty list.
		Guid? systemSectionId = systemManifest?.Sections.FirstOrDefault(s => string.Equals(s.Name, sectionName, StringComparison.Ordinal))?.SectionId;

		// Layer 1: System defaults
		if (systemSectionId.HasValue)
		{
			var systemSection = await _store.GetAsync<ConfigSectionContract>(systemSectionId.Value, SystemTenantId, ct);

			if (systemSection != null)
			{
				foreach (var v in systemSection.Data)
				{
					// A new object is built so the stored section's variables are not handed out,
					// and IsOverride is forced to false regardless of what was saved.
					merged[v.Key] = new ConfigVariable { Key = v.Key, Value = v.Value, Description = v.Description, IsOverride = false };
				}
			}
		}

		// Resolve Layer 2 section ID from user manifest by name (may differ if created independently)
		Guid? userSectionId = userManifest?.Sections.FirstOrDefault(s => string.Equals(s.Name, sectionName, StringComparison.Ordinal))?.SectionId;

		// Layer 2: Tenant overrides (wins on collision)
		if (userSectionId.HasValue)
		{
			var userSection = await _store.GetAsync<ConfigSectionContract>(userSectionId.Value, userTenantId, ct);
			if (userSection != null)
			{
				foreach (var v in userSection.Data)
				{
					// Replaces any System entry with the same key, so a tenant value always wins
					// and is flagged IsOverride = true.
					merged[v.Key] = new ConfigVariable { Key = v.Key, Value = v.Value, Description = v.Description, IsOverride = true };
				}
			}
		}

		// Order is the dictionary's enumeration order, not a sorted or stable key order; callers
		// should not rely on it.
		return merged.Values.ToList();
	}

	/// <summary>
	/// Reads only Layer 1; tenant overrides are never consulted. Any missing manifest, section, key
	/// or blank value yields defVal.
	/// </summary>
	public async Task<T> SystemValueGet<T>(string sectionName, string key, T defVal, CancellationToken ct = default)
	{
		// Resolve section ID from System manifest
		var manifest = await _store.GetAsync<ConfigManifestContract>(ConfigConstants.ManifestRootId, SystemTenantId, ct);

		Guid? sectionId = manifest?.Sections.FirstOrDefault(s => string.Equals(s.Name, sectionName, StringComparison.Ordinal))?.SectionId;

		if (!sectionId.HasValue)
			return defVal;

		var section = await _store.GetAsync<ConfigSectionContract>(sectionId.Value, SystemTenantId, ct);

		var valStr = section?.Data.FirstOrDefault(v => string.Equals(v.Key, key, StringComparison.Ordinal))?.Value;

		if (string.IsNullOrWhiteSpace(valStr))
			return defVal;

		// Value is trimmed before conversion, so "  42 " converts like "42".
		return ConvertEx.From(valStr.Trim(), defVal);
	}

	/// <summary>
	/// Returns the raw System and user-tenant sections separately,
	/// without merging.
	/// </summary>
	public async Task<ConfigLayersContract> RawAllGet(string userTenantId, CancellationToken ct = default)
	{
		// The two tenants are loaded one after the other, not in parallel.
		var result = new ConfigLayersContract
		{
			System = await RawTenantSectionsGet(SystemTenantId, ct),
			User = await RawTenantSectionsGet(userTenantId, ct)
		};

		return result;
	}

	private async Task<Dictionary<string, List<ConfigVariable>>> RawTenantSectionsGet(string tenantId, CancellationToken ct)
	{
		var result = new Dictionary<string, List<ConfigVariable>>(StringComparer.Ordinal);
		var manifest = await _store.GetAsync<ConfigManifestContract>(ConfigConstants.ManifestRootId, tenantId, ct);

		if (manifest == null)
			return result;

		foreach (var meta in manifest.Sections)
		{
			// A manifest entry whose section document is missing is skipped, so the result can
			// list fewer sections than the manifest.
			var section = await _store.GetAsync<ConfigSectionContract>(meta.SectionId, tenantId, ct);

			if (section != null)
				result[meta.Name] = section.Data;
		}

		return result;
	}

	/// <summary>
	/// Returns all sections for a user merged (Layer 1 + Layer 2).
	/// </summary>
	public async Task<Dictionary<string, List<ConfigVariable>>> AllMergedSectionsGet(string userTenantId, CancellationToken ct = default)
	{
		// Collect section names from both layers
		var systemManifest = await _store.GetAsync<ConfigManifestContract>(ConfigConstants.ManifestRootId, SystemTenantId, ct);

		var userManifest   = await _store.GetAsync<ConfigManifestContract>(ConfigConstants.ManifestRootId, userTenantId, ct);

		var sectionNames = new HashSet<string>(StringComparer.Ordinal);

		if (systemManifest != null) foreach (var s in systemManifest.Sections)
			sectionNames.Add(s.Name);

		if (userManifest != null)
			foreach (var s in userManifest.Sections) sectionNames.Add(s.Name);

		var result = new Dictionary<string, List<ConfigVariable>>(StringComparer.Ordinal);

		// Each name reloads both manifests inside MergedSectionGet, so N sections cost about 2N
		// manifest reads plus the section reads.
		foreach (var sectionName in sectionNames)
		{
			result[sectionName] = await MergedSectionGet(sectionName, userTenantId, ct);
		}

		return result;
	}

	// --- WRITES ---

	/// <summary>
	/// Upserts a full variable list for a given section in a tenant's manifest.
	/// Layer 2 rule: pass only the variables the tenant wants to override.
	/// IsOverride is NOT trusted from the caller — set explicitly by this method.
	/// An empty list removes the section.
	/// </summary>
	public Task UserSectionUpsert(string userTenantId, string sectionName, List<ConfigVariable> variables, CancellationToken ct = default)
	{
		return SectionUpsert(userTenantId, sectionName, variables, isOverrideLayer: true, ct);
	}

	/// <summary>
	/// Upserts a full variable list for a given section in the System manifest (Layer 1).
	/// </summary>
	public Task SystemSectionUpsert(string sectionName, List<ConfigVariable> variables, CancellationToken ct = default)
	{
		return SectionUpsert(SystemTenantId, sectionName, variables, isOverrideLayer: false, ct);
	}

	/// <summary>
	/// Removes a section entirely from a tenant's manifest.
	/// To reset a Layer 2 variable to System defaults: call UserSectionUpsert with a payload
	/// that omits the key.
	/// </summary>
	public async Task<bool> SectionDelete(string tenantId, string sectionName, CancellationToken ct = default)
	{
		var manifest = await _store.GetAsync<ConfigManifestContract>(ConfigConstants.ManifestRootId, tenantId, ct);

		if (manifest == null)
			return false;

		var meta = manifest.Sections.FirstOrDefault(s => string.Equals(s.Name, sectionName, StringComparison.Ordinal));

		if (meta == null)
			return false;

		// The section document is deleted before the manifest is rewritten; if the manifest upsert
		// fails, the manifest still points at a deleted section, which the read paths skip as
		// missing.
		await _store.DeleteAsync(meta.SectionId, tenantId, ct);
		manifest.Sections.Remove(meta);
		await _store.UpsertAsync(manifest, ct);

		return true;
	}

	// --- PRIVATE HELPERS ---

	private async Task SectionUpsert(string tenantId, string sectionName, List<ConfigVariable> variables, bool isOverrideLayer, CancellationToken ct)
	{
		// An empty list means "remove the section", which lets UserSectionUpsert clear all
		// overrides and fall back to System defaults.
		if (variables.Count == 0)
		{
			await SectionDelete(tenantId, sectionName, ct);
			return;
		}

		var manifest = await _store.GetAsync<ConfigManifestContract>(ConfigConstants.ManifestRootId, tenantId, ct);

		// A brand new manifest must be written even if no section is added to it, so created seeds
		// manifestChanged.
		bool created = manifest == null;
		manifest ??= new ConfigManifestContract(tenantId);

		// Always keep TenantId in sync (guards against manifest copied cross-tenant)
		manifest.TenantId = tenantId;

		var meta = manifest.Sections.FirstOrDefault(s => string.Equals(s.Name, sectionName, StringComparison.Ordinal));

		bool manifestChanged = created;

		if (meta == null)
		{
			// The new section gets a fresh random id; readers find it only through the manifest
			// name, so System and tenant ids for the same name differ.
			meta = new ConfigSectionMeta { Name = sectionName, SectionId = Guid.NewGuid() };
			manifest.Sections.Add(meta);
			manifestChanged = true;
		}

		// Stamp IsOverride on every variable according to caller's layer intent
		var stampedVars = variables.Select(v => new ConfigVariable
		{
			Key = v.Key,
			Value = v.Value,
			Description = v.Description,
			IsOverride = isOverrideLayer
		}).ToList();

		var section = new ConfigSectionContract(meta.SectionId, tenantId)
		{
			Section = sectionName,
			Data = stampedVars
		};

		// Section is written before the manifest, so a failure between the two leaves an
		// unreferenced section rather than a manifest entry pointing at nothing.
		await _store.UpsertAsync(section, ct);

		// An existing section only rewrites its own document; the manifest is saved only when it
		// was created or gained an entry.
		if (manifestChanged)
			await _store.UpsertAsync(manifest, ct);
	}
}
