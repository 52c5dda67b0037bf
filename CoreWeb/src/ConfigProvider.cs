using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Core.Extensions;
using Domain;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Models.Contracts;

namespace Core.Web
{
   /// <summary>
   /// Web-side ConfigProvider backed by typed contracts (List&lt;ConfigVariable&gt;).
   ///
   /// Each section holds two buckets: System values and User overrides. Both are
   /// hydrated from Config/Raw; dirty User overrides are pushed to Config/{name}
   /// and dirty System values to Config/System/{name}.
   /// </summary>
   public sealed class ConfigProvider : IConfigProvider, IDisposable
   {
      private readonly ConcurrentDictionary<string, SectionSettings> _sections = new(StringComparer.Ordinal);
      private readonly HttpClient _http;
      private readonly ILogger<ConfigProvider> _logger;
      private static readonly JsonSerializerOptions _jsonOpts = new(JsonSerializerDefaults.Web);

      public ConfigProvider(IConfigurationRoot config, ILogger<ConfigProvider> logger)
      {
         _logger = logger;

         // Prefer the explicit ConfigBaseUrl; when only BaseUrl is set, derive the config
         // endpoint from it.
         string baseUrl = config.GetValue<string>("GameServiceProxy:ConfigBaseUrl", "");
         if (baseUrl.IsNullOrWhiteSpace())
         {
            string legacyBase = config.GetValue<string>("GameServiceProxy:BaseUrl", "");
            if (legacyBase.IsNullOrWhiteSpace())
               throw new InvalidOperationException("No GameServiceProxy:ConfigBaseUrl or BaseUrl in appsettings.json");
            baseUrl = legacyBase.EnsureEnding('/') + "config/";
         }

         // Ensure a trailing slash so HttpClient.BaseAddress + relative path concatenates cleanly.
         baseUrl = baseUrl.EnsureEnding('/');
         _logger.Info($"ConfigProvider using config base: {baseUrl}");
         // Each whole request, connect and body included, gives up after 25 s.
         HttpClientHandler handler = new();
         _http = new(handler)
         {
            BaseAddress = new Uri(baseUrl),
            Timeout = TimeSpan.FromSeconds(25),
         };
      }

      /// <summary>Sets or clears the bearer token used for config requests.</summary>
      public void JwtSet(string jwt)
      {
         // The header is shared by every later request from this client; a null or whitespace
         // token sends requests unauthenticated.
         _http.DefaultRequestHeaders.Authorization = string.IsNullOrWhiteSpace(jwt)
            ? null
            : new AuthenticationHeaderValue("Bearer", jwt);
      }

      /// <summary>
      /// Grabs the unified Raw payload (System + User) in one round-trip and
      /// hydrates both buckets for each section.
      /// </summary>
      public async Task HydrateAsync(CancellationToken ct = default)
      {
         // Every failure, cancellation included, is only logged, so callers never see an exception
         // and the cache keeps what it held before.
         try
         {
            ConfigLayersContract? layers = await _http.GetFromJsonAsync<ConfigLayersContract>(
               "Config/Raw", _jsonOpts, ct).ConfigureAwait(false);
            if (layers is null)
            {
               return;
            }

            foreach (KeyValuePair<string, List<ConfigVariable>> section in layers.System)
            {
               // Fill clears and refills the bucket, so a listed section's bucket is replaced
               // outright; sections absent from the payload keep their cached state.
               _sections.GetOrAdd(section.Key, n => new SectionSettings(n)).LoadSystem(section.Value);
            }

            foreach (KeyValuePair<string, List<ConfigVariable>> section in layers.User)
            {
               _sections.GetOrAdd(section.Key, n => new SectionSettings(n)).LoadUser(section.Value);
            }

            _logger.Info($"ConfigProvider hydrated: {layers.System.Count} system + {layers.User.Count} user sections");
         }
         catch (Exception ex)
         {
            _logger.Warn("ConfigProvider.HydrateAsync failed: " + ex.Message);
         }
      }

      /// <summary>
      /// Pushes every WHOLE section that has dirty User overrides to Config/{name}, and
      /// every WHOLE section that has dirty System values to Config/System/{name}.
      /// </summary>
      public async Task FlushAsync(CancellationToken ct = default)
      {
         // Enumerating a ConcurrentDictionary tolerates sections being added or removed mid-flush;
         // such changes may or may not be visited.
         foreach (KeyValuePair<string, SectionSettings> kv in _sections)
         {
            SectionSettings section = kv.Value;

            // Phase 1: push overrides (User bucket)
            if (section.UserIsDirty)
            {
               // The whole section is posted, tombstoned rows excluded, so the server copy becomes
               // exactly this list.
               int version = section.UserVersion;
               List<ConfigVariable> overrides = section.OverridesGet();

               // A failure in one section is logged and the loop goes on; cancellation is caught
               // here too rather than propagated.
               try
               {
                  HttpResponseMessage response = await _http.PostAsJsonAsync(
                     "Config/" + Uri.EscapeDataString(kv.Key), overrides, _jsonOpts, ct).ConfigureAwait(false);

                  // Flags are cleared only on a success status, so a rejected or failed section
                  // stays dirty and is posted again on the next flush.
                  if (response.IsSuccessStatusCode)
                  {
                     section.MarkUserClean(version);
                     _logger.Info($"ConfigProvider flushed section '{kv.Key}' ({overrides.Count} overrides)");
                  }
                  else
                  {
                     _logger.Warn($"ConfigProvider flush of '{kv.Key}' returned {(int)response.StatusCode}");
                  }
               }
               catch (Exception ex)
               {
                  _logger.Warn("ConfigProvider.FlushAsync '" + kv.Key + "' failed: " + ex.Message);
               }
            }

            // Phase 2: push System values (independent flag)
            if (section.SystemIsDirty)
            {
               int version = section.SystemVersion;
               List<ConfigVariable> values = section.SystemValuesGet();

               try
               {
                  HttpResponseMessage response = await _http.PostAsJsonAsync(
                     "Config/System/" + Uri.EscapeDataString(kv.Key), values, _jsonOpts, ct).ConfigureAwait(false);

                  if (response.IsSuccessStatusCode)
                  {
                     section.MarkSystemClean(version);
                     _logger.Info($"ConfigProvider flushed System section '{kv.Key}' ({values.Count} vars)");
                  }
                  else
                  {
                     _logger.Warn($"ConfigProvider System flush of '{kv.Key}' returned {(int)response.StatusCode}");
                  }
               }
               catch (Exception ex)
               {
                  _logger.Warn("ConfigProvider.FlushAsync System '" + kv.Key + "' failed: " + ex.Message);
               }
            }
         }
      }

      public ISettingsProvider ForSection(string sectionName)
      {
         // Creates an empty section when missing, which then shows up in SectionNamesGet; the
         // returned object is the live cache entry.
         return _sections.GetOrAdd(sectionName, n => new SectionSettings(n));
      }

      /// <summary>
      /// Returns a view of this section whose reads and writes both go to the
      /// System bucket only.
      /// </summary>
      public ISettingsProvider ForSectionSystem(string sectionName)
      {
         return new SystemView(_sections.GetOrAdd(sectionName, n => new SectionSettings(n)));
      }

      public IReadOnlyList<ConfigEntry> SectionSettingsGet(string sectionName)
      {
         // Unlike ForSection, an unknown name creates nothing and yields an empty list.
         return _sections.TryGetValue(sectionName, out SectionSettings? section)
            ? section.EntriesGet()
            : Array.Empty<ConfigEntry>();
      }

      public IReadOnlyList<string> SectionNamesGet() => _sections.Keys.ToList();

      /// <summary>Marks the User-bucket override as deleted; reads fall back to the System value.</summary>
      public void OverrideClear(string sectionName, string key)
      {
         // An unknown section is a no-op.
         if (_sections.TryGetValue(sectionName, out SectionSettings? section))
         {
            section.OverrideClear(key);
         }
      }

      /// <summary>
      /// Marks a System-bucket key as deleted in the local cache; the next flush
      /// leaves it out of the section's System values.
      /// </summary>
      public void SystemKeyRemove(string sectionName, string key)
      {
         if (_sections.TryGetValue(sectionName, out SectionSettings? section))
         {
            section.SystemKeyRemove(key);
         }
      }

      /// <summary>
      /// Hot-reload the cache from the server: cached local values are replaced
      /// with whatever the server has now.
      /// </summary>
      public async Task ReloadAsync(CancellationToken ct = default)
      {
         // Unflushed local edits are discarded here. Since HydrateAsync only logs failures, a
         // failed load leaves the cache empty.
         _sections.Clear();
         await HydrateAsync(ct);
      }

      /// <summary>
      /// Deletes a whole User-bucket section on the server AND removes it from the local cache.
      /// </summary>
      public async Task SectionRemove(string sectionName, CancellationToken ct = default)
      {
         try
         {
            HttpResponseMessage response = await _http.DeleteAsync("Config/" + Uri.EscapeDataString(sectionName), ct);
            if (response.IsSuccessStatusCode)
            {
               // The local User overrides are dropped only after the server confirms the delete;
               // the section's System values stay.
               if (_sections.TryGetValue(sectionName, out SectionSettings? section)) section.LoadUser(new List<ConfigVariable>());
               _logger.Info("ConfigProvider deleted section '" + sectionName + "'");
            }
            else
            {
               _logger.Warn($"ConfigProvider delete of '{sectionName}' returned {(int)response.StatusCode}");
            }
         }
         catch (Exception ex)
         {
            _logger.Warn("ConfigProvider.SectionRemove '" + sectionName + "' failed: " + ex.Message);
         }
      }

      /// <summary>
      /// Deletes a whole System-bucket section on the server AND removes it from the local cache.
      /// </summary>
      public async Task SystemSectionRemove(string sectionName, CancellationToken ct = default)
      {
         try
         {
            HttpResponseMessage response = await _http.DeleteAsync("Config/System/" + Uri.EscapeDataString(sectionName), ct);
            if (response.IsSuccessStatusCode)
            {
               // Only the System values go; the section's User overrides stay.
               if (_sections.TryGetValue(sectionName, out SectionSettings? section)) section.LoadSystem(new List<ConfigVariable>());
               _logger.Info("ConfigProvider deleted System section '" + sectionName + "'");
            }
            else
            {
               _logger.Warn($"ConfigProvider System delete of '{sectionName}' returned {(int)response.StatusCode}");
            }
         }
         catch (Exception ex)
         {
            _logger.Warn("ConfigProvider.SystemSectionRemove '" + sectionName + "' failed: " + ex.Message);
         }
      }

      public void Dispose()
      {
         _http.Dispose();
      }
   }

   /// <summary>
   /// Per-section storage: two buckets (System + User) keyed identically.
   /// Reads prefer User; writes to User set IsOverride=true and IsDirty=true on the
   /// variable itself, so the next flush posts the section to Config/{name}.
   /// </summary>
   internal sealed class SectionSettings : ISettingsProvider, ISettingsProviderReadOnly
   {
      private bool _userDirty;

      // Count the edits of each bucket, so a flush marks clean only a bucket that no edit reached
      // while its post was in flight.
      private int _userVersion;
      private int _systemVersion;
      public int UserVersion => _userVersion;
      public int SystemVersion => _systemVersion;

      public string Name { get; }

      private readonly ConcurrentDictionary<string, ConfigVariable> _user = new(StringComparer.Ordinal);
      private readonly ConcurrentDictionary<string, ConfigVariable> _system = new(StringComparer.Ordinal);

      /// <summary>
      /// Holds the keys of one section; both dictionaries use ordinal, case-sensitive keys.
      /// </summary>
      public SectionSettings(string name) { Name = name; }

      public bool UserIsDirty =>
         // _userDirty is flipped by OverrideClear (tombstone); decoupled from any
         // per-variable IsDirty so the delete-flow flushes the whole section.
         _userDirty || _user.Values.Any(v => v.IsDirty);

      /// <summary>
      /// Marks the User override for <paramref name="key"/> as deleted and dirty.
      /// <see cref="OverridesGet"/> only sends rows that are not deleted, so the
      /// flushed section no longer contains the key.
      /// </summary>
      public void OverrideClear(string key)
      {
         if (_user.TryGetValue(key, out ConfigVariable? v))
         {
            v.IsDeleted = true;
            v.IsDirty = true;
         }
         // Set even when the key has no row, so the section is still posted on the next flush.
         _userDirty = true;
         Interlocked.Increment(ref _userVersion);
      }

      /// <summary>
      /// Marks the System row for <paramref name="key"/> as deleted and dirty, so
      /// FlushAsync's Config/System POST sends the section without it.
      /// </summary>
      public void SystemKeyRemove(string key)
      {
         // Unknown keys are ignored and leave the section clean.
         if (_system.TryGetValue(key, out ConfigVariable? v))
         {
            v.IsDeleted = true;
            v.IsDirty = true;
         }
         Interlocked.Increment(ref _systemVersion);
      }
      public bool SystemIsDirty => _system.Values.Any(v => v.IsDirty);

      public void LoadUser(List<ConfigVariable> variables) => Fill(_user, variables, isOverride: true);
      public void LoadSystem(List<ConfigVariable> variables) => Fill(_system, variables, isOverride: false);

      private static void Fill(ConcurrentDictionary<string, ConfigVariable> target, List<ConfigVariable> variables, bool isOverride)
      {
         // Duplicate keys in the list resolve last-wins. The passed objects themselves get their
         // flags reset and are stored, not copied.
         target.Clear();
         foreach (ConfigVariable v in variables)
         {
            v.IsDirty = false;
            v.IsOverride = isOverride;
            target[v.Key] = v;
         }
      }

      /// <summary>
      /// Tombstoned rows stay in the dictionary until a successful flush purges them; they are only
      /// filtered out here.
      /// </summary>
      public List<ConfigVariable> OverridesGet() => _user.Values.Where(v => !v.IsDeleted).ToList();
      public List<ConfigVariable> SystemValuesGet() => _system.Values.Where(v => !v.IsDeleted).ToList();

      // === ISettingsProviderReadOnly ===

      /// <summary>
      /// Snapshot of (key, effective value, IsOverride, Description, IsDirty) for the
      /// Admin Settings grid. The effective-value rule matches <see cref="Get{T}"/>:
      /// an active User override wins over the System value when both exist.
      /// </summary>
      public IReadOnlyList<ConfigEntry> EntriesGet()
      {
         HashSet<string> keys = new(StringComparer.Ordinal);
         foreach (KeyValuePair<string, ConfigVariable> kv in _system)
         {
            if (!kv.Value.IsDeleted) keys.Add(kv.Key);
         }
         foreach (KeyValuePair<string, ConfigVariable> kv in _user)
         {
            if (!kv.Value.IsDeleted) keys.Add(kv.Key);
         }

         List<ConfigEntry> entries = new(keys.Count);
         foreach (string k in keys)
         {
            // Every key came from a non-deleted row in at least one bucket, so the chosen row is
            // never null.
            bool hasUser = _user.TryGetValue(k, out ConfigVariable? user) && !user.IsDeleted;
            bool hasSystem = _system.TryGetValue(k, out ConfigVariable? sys) && !sys.IsDeleted;
            ConfigVariable effective = hasUser ? user! : sys!;
            entries.Add(new ConfigEntry
            {
               Key = k,
               Value = effective.Value,
               IsOverride = hasUser,
               Description = effective.Description,
               IsDirty = effective.IsDirty,
            });
         }
         return entries;
      }

      /// <summary>
      /// Called by the provider after a successful User flush — clear dirty flags
      /// and finalize deletes.
      /// </summary>
      public void MarkUserClean(int version)
      {
         // An edit made while the post was in flight keeps the section dirty for the next flush.
         if (version != _userVersion) return;
         // Tombstones are removed only now, after the server has accepted the section without
         // them.
         PurgeDeleted(_user);
         foreach (ConfigVariable v in _user.Values) v.IsDirty = false;
         _userDirty = false;
      }

      public void MarkSystemClean(int version)
      {
         if (version != _systemVersion) return;
         PurgeDeleted(_system);
         foreach (ConfigVariable v in _system.Values) v.IsDirty = false;
      }

      private static void PurgeDeleted(ConcurrentDictionary<string, ConfigVariable> target)
      {
         // Keys are materialised first so removal does not run against the live query.
         foreach (string k in target.Where(kv => kv.Value.IsDeleted).Select(kv => kv.Key).ToList())
         {
            target.TryRemove(k, out _);
         }
      }

      // === ISettingsProvider ===

      public string Get(string key, string def = "") => Get<string>(key, def);

      public T Get<T>(string key, T def)
      {
         // An empty or null override counts as absent and falls through to System, then to def.
         if (_user.TryGetValue(key, out ConfigVariable? uv) && !uv.IsDeleted && !string.IsNullOrEmpty(uv.Value))
            return uv.Value.From(def);

         if (_system.TryGetValue(key, out ConfigVariable? sv) && !sv.IsDeleted && !string.IsNullOrEmpty(sv.Value))
            return sv.Value.From(def);

         return def;
      }

      /// <summary>Writes to User bucket, flagging IsOverride + IsDirty so the next flush sends it.</summary>
      public ISettingsProvider Set<T>(string key, T val)
      {
         Write(_user, key, val.From(string.Empty), isOverride: true);
         Interlocked.Increment(ref _userVersion);
         return this;
      }

      /// <summary>Reader for the System-flagged view — see <see cref="ConfigProvider.ForSectionSystem"/>.</summary>
      public T SystemGet<T>(string key, T def)
      {
         ConfigVariable? v;
         if (!_system.TryGetValue(key, out v) || v.IsDeleted || string.IsNullOrEmpty(v.Value)) return def;
         return v.Value.From(def);
      }

      /// <summary>Typed writer for System-flagged edits — the view routes Set&lt;T&gt; here.</summary>
      public void SystemSet<T>(string key, T val)
      {
         Write(_system, key, val.From(string.Empty), isOverride: false);
         Interlocked.Increment(ref _systemVersion);
      }

      private static void Write(ConcurrentDictionary<string, ConfigVariable> target, string key, string value, bool isOverride)
      {
         // An existing row is changed in place rather than replaced, so anything holding that
         // instance sees the new value.
         target.AddOrUpdate(key,
            k => new ConfigVariable { Key = k, Value = value, IsOverride = isOverride, IsDirty = true },
            (k, existing) =>
            {
               existing.Value = value;
               existing.IsOverride = isOverride;
               existing.IsDirty = true;
               // A key set again after it was cleared is live again.
               existing.IsDeleted = false;
               return existing;
            });
      }
   }

   /// <summary>
   /// Thin view over a section that pins reads and writes to the System bucket.
   /// </summary>
   internal sealed class SystemView : ISettingsProvider, ISettingsProviderReadOnly
   {
      /// <summary>
      /// Holds no state of its own; User overrides are neither read nor written through this view.
      /// </summary>
      private readonly SectionSettings _owner;
      public SystemView(SectionSettings owner) { _owner = owner; }

      public string Get(string key, string def = "") => Get<string>(key, def);
      public T Get<T>(string key, T def) => _owner.SystemGet(key, def);
      public ISettingsProvider Set<T>(string key, T val)
      {
         _owner.SystemSet(key, val);
         return this;
      }
   }
}
