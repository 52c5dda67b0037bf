/*
 * Persists contract objects as JSON files under a base folder, one file per entity at
 * tenant/first-two-hex-chars-of-id/id.json, plus a login index under tenant/indexes/login.eq whose
 * files map a hashed normalized login to a user id. Writes go to a temp file in the target folder
 * and are then renamed over the target with retries; entity reads retry on sharing violations and
 * unparsable JSON. The user methods combine both stores: registration writes the user file before
 * its index entry, and a rename writes the new index before removing the old one. Register, delete
 * and login change first take an in-process semaphore keyed "register:{tenant}:{normalizedLogin}",
 * so calls on the same login within one process run one at a time.
 */
namespace DbEltavan;

using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Core;
using Models.Contracts;

[System.Diagnostics.DebuggerDisplay("BasePath={BasePath}")]
public sealed class EltavanStore : IEltavanStore {
    /// <summary>
    /// Shared by every read and write here; reads deserialize as ContractBase and then cast to
    /// UserContract or LoginIndexContract, so these options must round-trip the concrete type.
    /// </summary>
    static readonly JsonSerializerOptions JsonOpts = ContractResolver.CreateOptions();

    /// <summary>
    /// Static, so the semaphores are shared by all store instances in the process whatever their
    /// BasePath; they do not coordinate separate processes.
    /// </summary>
    static readonly ConcurrentDictionary<string, SemaphoreSlim> _locks = new();
    /// <summary>
    /// Namespace for the name-based user ids in RegisterOrGetUserAsync; changing it changes every
    /// derived id, so existing users would no longer match the id computed from their login.
    /// </summary>
    static readonly Guid UserNamespace = new("5C1C2D3E-4F50-4152-8394-1F2E3D4C5B6A"); // стабильный пространство имен

    /// <summary>
    /// Compared with IOException.HResult in GetAsync to tell a file locked by another writer apart
    /// from other IO errors.
    /// </summary>
    private const int SharingViolationHResult = unchecked((int)0x80070020);

    public string BasePath {get;init;}

    public string? DefaultTenant {get;set;}

    public EltavanStore(string basePath) {
        BasePath = basePath;
        Directory.CreateDirectory(BasePath);
    }

    public EltavanStore(string basePath, string defaultTenant) : this(basePath) {
        DefaultTenant = defaultTenant;
    }

    // upsert
    public async Task UpsertAsync(ContractBase entity, CancellationToken ct = default) {
        // The entity's own TenantId wins, then DefaultTenant, otherwise it throws; the assignment
        // mutates the entity, so the serialized JSON carries the tenant used for the path.
        entity.TenantId ??= DefaultTenant ?? throw new InvalidOperationException("Entity.TenantId is required (no DefaultTenant configured).");
        var json = JsonSerializer.SerializeToUtf8Bytes(entity, JsonOpts);
        await AtomicWriteAsync(ResolvePath(entity.Id, entity.TenantId), json, ct);
    }

    //---------------------------------------------------------
    public List<Guid> GetAllRecordsIdsFor(string? tenantId = null) {
        // With no argument and no DefaultTenant, SanitizeTenantId throws ArgumentException.
        if (tenantId == null) {tenantId = DefaultTenant;}

        var ids = new List<Guid>();
        var tenantPath = Path.Combine(BasePath, SanitizeTenantId(tenantId!));

        if (Directory.Exists(tenantPath)) {
            var di = new DirectoryInfo(tenantPath);
            // The recursive scan also reaches the indexes folder, but login index files are named
            // "login#<hex>.json" and fail Guid.TryParse, and temp files end in ".tmp", so only
            // entity ids are returned; a missing tenant folder gives an empty list.
            foreach (var fi in di.EnumerateFiles("*.json", SearchOption.AllDirectories)) {
                // имя файла: {guid}.json
                var name = Path.GetFileNameWithoutExtension(fi.Name);
                if (Guid.TryParse(name, out var id)) {ids.Add(id);}
            }
        }
        return ids;
    }

    /// <summary>
    /// Returns null both when the file is missing and when the stored contract is not a T.
    /// </summary>
    public Task<T?> GetAsync<T>(Guid id, string? tenantId = null, CancellationToken ct = default) where T : ContractBase {
        async Task<T?> InternalAsync() {
            var result = await GetAsync(id, tenantId, ct);
            return result as T;
        }
        return InternalAsync();
    }

    // get
    public async Task<ContractBase?> GetAsync(Guid id, string? tenantId = null, CancellationToken ct = default) {
        tenantId ??= DefaultTenant ?? throw new ArgumentException("tenantId is required", nameof(tenantId));
        var path = ResolvePath(id, tenantId);
        // Delays after failed attempts are 5, 15, 25 … 75 ms, so up to 320 ms pass before the
        // final IOException.
        const int maxAttempts = 8;

        for (var attempt = 0; attempt < maxAttempts; attempt++) {
            ct.ThrowIfCancellationRequested();

            try {
                // Читаем максимально «мягко»:
                // FileShare.Read — чтобы другие читатели были разрешены
                // + Write/Delete тоже разрешаем на чтение (иначе часто ловим Sharing Violation)
                var fs = new FileStream(
                    path,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read | FileShare.Write | FileShare.Delete,
                    bufferSize: 64 * 1024,
                    options: FileOptions.SequentialScan | FileOptions.Asynchronous);

                // The stream is disposed before any retry, so the next attempt opens the file
                // afresh.
                using (fs) {
                    return await JsonSerializer
                        .DeserializeAsync<ContractBase>(fs, JsonOpts, ct)
                        .ConfigureAwait(false);
                }
            }
            catch (FileNotFoundException) {
                // Missing file means "no such record" rather than an error.
                return null;
            }
            catch (DirectoryNotFoundException) {
                return null;
            }
            catch (IOException ex) when (ex.HResult == SharingViolationHResult) {
                // Идёт запись другим процессом/потоком
                // Маленькая задержка + повтор
                await Task.Delay(5 + (attempt * 10), ct).ConfigureAwait(false);
                // The wait grows by 10 ms per attempt to give the writer's rename time to finish.
                continue;
            }
            catch (JsonException) {
                // Файл пойман в момент записи (кусок JSON) или временно невалиден
                await Task.Delay(5 + (attempt * 10), ct).ConfigureAwait(false);
                // Any JSON parse failure is retried the same way; after eight failures the loop
                // ends in the IOException below.
                continue;
            }
        }

        throw new IOException($"Eltavan read failed after retries due to sharing violation: {path}");
    }

    /// <summary>
    /// Returns null when no file exists; a null tenant falls back to DefaultTenant, and if that is
    /// also null SanitizeTenantId throws.
    /// </summary>
    public DateTime? LastWriteUtcFor(Guid id, string? tenantId = null) {
        if (tenantId == null) {tenantId = DefaultTenant!;}
        var path = ResolvePath(id, tenantId!);
        return File.Exists(path) ? File.GetLastWriteTimeUtc(path) : null;
    }

    // delete
    public async Task<bool> DeleteAsync(Guid id, string? tenantId = null, CancellationToken ct = default) {
        if (tenantId == null) {tenantId = DefaultTenant!;}
        // The body does no asynchronous work; existence check and delete run synchronously.
        await Task.CompletedTask;
        var path = ResolvePath(id, tenantId!);
        if (!File.Exists(path)) {return false;}
        File.Delete(path);
        return true;
    }

    //reserved Login
    public static string NormalizeLogin(string login) => login.Trim().ToLowerInvariant();

    /// <summary>
    /// SHA-256 of the UTF-8 login gives 32 bytes, i.e. 64 lowercase hex chars, so every id is 70
    /// chars long and always starts with "lo", which is the shard folder ResolveExplicitPath picks
    /// for all login entries.
    /// </summary>
    public static string LoginDocIdCreate(string normalizedLogin) {
        using var sha256 = SHA256.Create();
        var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(normalizedLogin));
        return "login#" + System.Convert.ToHexString(bytes).ToLowerInvariant();
    }

    //SET
    public Task SetUserLoginAsync(string tenantId, string login, Guid userId) => SetUserLoginAsync(tenantId, login, userId, default, null);
    public Task SetUserLoginAsync(string tenantId, string login, Guid userId, Func<Task>? funcWhenDone) => SetUserLoginAsync(tenantId, login, userId, default, funcWhenDone);
    /// <summary>
    /// Overwrites the index entry unconditionally and without the per-login semaphore, unlike
    /// TryCreateLoginAsync, so it can repoint an existing login to another user; the callback runs
    /// only after the write succeeded.
    /// </summary>
    public async Task SetUserLoginAsync(string tenantId, string login, Guid userId, CancellationToken ct, Func<Task>? funcWhenDone = null) {
        var normalized = NormalizeLogin(login);
        var loginDocId = LoginDocIdCreate(normalized);
        // The document's random Id is not used for its location; the file name comes from the
        // login hash.
        var doc = new LoginIndexContract(Guid.NewGuid(), normalized) {
            TenantId = tenantId,
            SchemaVer = 1,
            DateCreated = DateTime.UtcNow,
            UserId = userId
        };

        await UpsertAsyncByExplicitPath(loginDocId, tenantId, doc, ct);
        if (funcWhenDone != null) {await Task.Run(funcWhenDone, ct);}
    }

    // resolve
    public async Task<Guid?> ResolveUserIdByLoginAsync(string login, string? tenantId = null, CancellationToken ct = default) {
        tenantId ??= DefaultTenant;
        var loginDocId = LoginDocIdCreate(NormalizeLogin(login));
        // Null when there is no index file or when the file holds some other contract type.
        if (await GetByExplicitPathAsync(loginDocId, tenantId, ct) is LoginIndexContract doc) {return doc.UserId;}
        return null;
    }

    // remove
    public Task RemoveUserLoginAsync(string login, string tenantId, CancellationToken ct) => RemoveUserLoginAsync(login, tenantId, null, ct);
    public Task RemoveUserLoginAsync(string login, string tenantId, Func<Task>? funcWhenDone) => RemoveUserLoginAsync(login, tenantId, funcWhenDone, default);

    public async Task RemoveUserLoginAsync(string login, string? tenantId = null, Func<Task>? funcWhenDone = null, CancellationToken ct = default) {
        // Deletes the index entry whatever user it points to; the callback is awaited directly
        // rather than through Task.Run as in SetUserLoginAsync.
        tenantId ??= DefaultTenant ?? throw new ArgumentException("tenantId is required", nameof(tenantId));

        var normalized = NormalizeLogin(login);
        var loginDocId = LoginDocIdCreate(normalized);
        var path = ResolveExplicitPath(loginDocId, tenantId);

        if (File.Exists(path)) {File.Delete(path);}
        if (funcWhenDone != null) {await funcWhenDone().ConfigureAwait(false);}
    }

    /// <summary>
    /// Example: id 3f2a…(32 hex chars in "N" format) in tenant "acme" maps to
    /// BasePath/acme/3f/3f2a….json.
    /// </summary>
    string ResolvePath(Guid id, string tenantId) {
        var safeTenant = SanitizeTenantId(tenantId);
        var n = id.ToString("N");
        var ab = n[..2];
        var dir = Path.Combine(BasePath, safeTenant, ab);
        // Runs on reads and deletes too, so looking up an unknown id still creates its shard
        // folder.
        Directory.CreateDirectory(dir);
        return Path.Combine(dir, $"{n}.json");
    }

    public string ResolveExplicitPath(string explicitId, string tenantId) {
        var safeTenant = SanitizeTenantId(tenantId);
        // Ids shorter than two chars go to the "00" folder.
        var ab = explicitId.Length >= 2 ? explicitId[..2] : "00";

        Span<string> parts = [BasePath, safeTenant, "indexes", "login.eq", ab];
        var dir = Path.Combine(parts);
        Directory.CreateDirectory(dir);

        return Path.Combine(dir, $"{explicitId}.json");
    }

    async Task UpsertAsyncByExplicitPath<T>(string explicitId, string tenantId, T payload, CancellationToken ct = default) where T : ContractBase {
        // Lets a null tenant fall back to DefaultTenant despite the non-nullable parameter type.
        tenantId ??= DefaultTenant;
        var json = JsonSerializer.SerializeToUtf8Bytes<ContractBase>(payload, JsonOpts);
        await AtomicWriteAsync(ResolveExplicitPath(explicitId, tenantId!), json, ct);
    }

    /// <summary>
    /// Unlike GetAsync there is no retry loop; IO and JSON errors propagate to the caller.
    /// </summary>
    async Task<ContractBase?> GetByExplicitPathAsync(string explicitId, string tenantId = null!, CancellationToken ct = default) {
        tenantId ??= DefaultTenant;
        var path = ResolveExplicitPath(explicitId, tenantId!);
        if (!File.Exists(path)) {return null;}
        var bytes = await File.ReadAllBytesAsync(path, ct);
        return JsonSerializer.Deserialize<ContractBase>(bytes, JsonOpts);
    }

    // ===== Atomic write =====
    static async Task AtomicWriteAsync(string finalPath, ReadOnlyMemory<byte> bytes, CancellationToken ct) {
        var dir = Path.GetDirectoryName(finalPath)!;
        Directory.CreateDirectory(dir);
        var baseName = Path.GetFileNameWithoutExtension(finalPath);
        // The temp file sits in the same folder as the target so the rename stays on one volume,
        // and the random suffix keeps concurrent writers of the same target from colliding, as
        // CreateNew fails on an existing name.
        var tmpPath = Path.Combine(dir, $"{baseName}.{Guid.NewGuid():N}.tmp");

        try {
            // WriteThrough plus Flush(flushToDisk: true) push the bytes to storage before the
            // rename makes them visible under the final name.
            using (var fs = new FileStream(tmpPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, 128 * 1024, FileOptions.WriteThrough | FileOptions.Asynchronous)) {
                await fs.WriteAsync(bytes, ct).ConfigureAwait(false);
                await fs.FlushAsync(ct).ConfigureAwait(false);
                fs.Flush(flushToDisk: true);
            }

            // overwrite target with retry (Windows-friendly)
            const int maxMoveAttempts = 12;
            // Holds the last failure; cleared on success so the check after the loop only throws
            // when every attempt failed.
            Exception? moveEx = null;

            // Twelve attempts waiting 10, 35, 60 … 285 ms after each failure, up to 1770 ms in
            // total.
            for (var i = 0; i < maxMoveAttempts; i++) {
                ct.ThrowIfCancellationRequested();
                try {
                    File.Move(tmpPath, finalPath, overwrite: true);
                    moveEx = null;
                    break;
                }
                catch (IOException ex) {
                    moveEx = ex;
                    await Task.Delay(checked(10 + (i * 25)), ct).ConfigureAwait(false);
                }
                catch (UnauthorizedAccessException ex) {
                    moveEx = ex;
                    await Task.Delay(checked(10 + (i * 25)), ct).ConfigureAwait(false);
                }
            }

            // The last move exception is kept as InnerException.
            if (moveEx != null) {throw new IOException($"AtomicWriteAsync failed after retries: {finalPath}", moveEx);}
        }
        finally {
            // если File.Move не удалось — подчистим tmp (на разумной попытке)
            try {if (File.Exists(tmpPath)) {File.Delete(tmpPath);}}
            catch { /* ignore */ }
        }
    }

    //--------------------------------------------
    static async Task<IDisposable> AcquireAsync(string key, CancellationToken ct) {
        // One semaphore of count 1 per key; WaitAsync throws on cancellation before acquiring, so
        // nothing needs releasing in that case.
        var sem = _locks.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
        await sem.WaitAsync(ct).ConfigureAwait(false);
        // The caller must dispose the result exactly once; a second Dispose would release again
        // and exceed the semaphore's maximum of 1.
        return new Releaser(key, sem);
    }

    sealed class Releaser : IDisposable {
        readonly string _key;
        readonly SemaphoreSlim _sem;
        public Releaser(string key, SemaphoreSlim sem) {
            _key = key;
            _sem = sem;
        }
        public void Dispose() => _sem.Release(); // SemaphoreSlim.Release — синхронный
    }

    /// <summary>
    /// Example: " Acme Corp/EU " becomes "acme_corp_eu"; because characters are replaced and the
    /// result is cut to 64 chars, distinct tenant ids such as "a b" and "a/b" share one folder.
    /// </summary>
    static string SanitizeTenantId(string tenantId) {
        if (string.IsNullOrWhiteSpace(tenantId)) {throw new ArgumentException("tenantId is required", nameof(tenantId));}
        var t = tenantId.Trim().ToLowerInvariant();
        var safe = Regex.Replace(t, @"[^a-z0-9_\-\.]", "_");
        // A name made only of dots ("." or "..") would name the base folder or its parent.
        if (safe.Trim('.').Length == 0) {safe = safe.Replace('.', '_');}
        // Truncation applies after replacement, so the limit counts sanitized characters.
        return safe.Length <= 64 ? safe : safe[..64];
    }

    //look
    public async Task<bool> TryCreateLoginAsync(string tenantId, string login, Guid userId, CancellationToken ct = default) {
        // Every path here returns true or throws; false is never returned, and the callers ignore
        // the result.
        var normalized = NormalizeLogin(login);
        var loginDocId = LoginDocIdCreate(normalized);
        var path = ResolveExplicitPath(loginDocId, tenantId);

        // если файл уже есть — проверяем, не наш ли это документ
        if (File.Exists(path)) {
            var existing = await GetByExplicitPathAsync(loginDocId, tenantId, ct);
            // Re-registering the same login for the same user is a no-op success.
            if (existing is LoginIndexContract doc && doc.UserId == userId) {return true;} // идемпотентность
            // Any other readable document, including a non-login contract, counts as taken.
            if (existing != null) {throw new InvalidOperationException("Login already in use.");}
        }

        var loginDoc = new LoginIndexContract(Guid.NewGuid(), normalized) {
            TenantId = tenantId,
            UserId = userId
        };

        var bytes = JsonSerializer.SerializeToUtf8Bytes<ContractBase>(loginDoc, JsonOpts);

        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var tmp = Path.Combine(Path.GetDirectoryName(path)!, $"{loginDocId}.{Guid.NewGuid():N}.tmp");

        await File.WriteAllBytesAsync(tmp, bytes, ct);

        // Create-if-not-exists через атомарное перемещение:
        // если кто-то успел создать файл между File.Exists и Move — Move обычно завершится ошибкой (на Windows/Linux различается),
        // поэтому страхуемся чтением.
        try {
            // Without overwrite, Move throws IOException if the target already exists, which turns
            // the earlier Exists check into a create-only guard against a concurrent creator.
            File.Move(tmp, path);
            return true;
        }
        catch (IOException) {
            // возможный гонка/уже существует
            // проверим идемпотентность
            var existing = await GetByExplicitPathAsync(loginDocId, tenantId, ct);
            // The race is lost only if the winner points to a different user.
            if (existing is LoginIndexContract doc && doc.UserId == userId) {return true;}
            throw new InvalidOperationException("Login already in use.");
        }
        finally {
            // After a successful move the temp file is gone, so this only cleans up after a
            // failure; cleanup errors are swallowed so the original outcome stands.
            try {if (File.Exists(tmp)) {File.Delete(tmp);}}
            catch { /**/ }
        }
    }

    public async Task<UserContract> RegisterOrGetUserAsync(string tenantId, string login, string displayName, CancellationToken ct = default) {
        var norm = NormalizeLogin(login);
        // The user id is derived from tenant and normalized login, so the same login maps to the
        // same id and a repeat registration finds the existing user.
        var userId = CryptoHash.GuidV5(UserNamespace, tenantId + "|" + norm);
        using var _ = await AcquireAsync("register:" + tenantId + ":" + norm, ct);
        var resolved = await ResolveUserIdByLoginAsync(login, tenantId, ct);
        if (resolved.HasValue) {
            // The login exists but points at a different id, e.g. a user renamed onto it by
            // ChangeUserLoginAsync.
            if (resolved.Value != userId) {throw new InvalidOperationException("Login already in use.");}
            var existing = await GetAsync<UserContract>(userId, tenantId, ct);
            // An index entry whose user file is missing falls through, and the user is recreated
            // under the same id.
            if (existing != null) {return existing;}
        }

        // A user who registered this login and then renamed it keeps the derived id, so a new
        // registration of the freed login gets an id of its own instead of overwriting that user.
        if (await GetAsync<UserContract>(userId, tenantId, ct) is { } taken && taken.NormalizedLogin != norm) {userId = Guid.NewGuid();}
        // The user file is written before the index entry, so whoever resolves the login finds a
        // user file behind it.
        var user = new UserContract(userId) { TenantId = tenantId, NormalizedLogin = norm, DisplayName = displayName };
        await UpsertAsync(user, ct);
        await TryCreateLoginAsync(tenantId, login, userId, ct);
        return user;
    }

    public async Task DeleteUserAsync(string tenantId, Guid userId, CancellationToken ct = default) {
        // каноническая нормализация
        var user = await GetAsync<UserContract>(userId, tenantId, ct);
        if (user == null) {return;}

        var norm = NormalizeLogin(user.NormalizedLogin ?? string.Empty);
        // The lock key is rebuilt from the stored login; normalizing an already normalized login
        // yields the same string, so this matches the key used at registration.
        using var _ = await AcquireAsync("register:" + tenantId + ":" + norm, ct);

        // перечитать после входа в критическую секцию
        user = await GetAsync<UserContract>(userId, tenantId, ct);
        // The first read was taken outside the lock only to learn the key; the user may have been
        // deleted meanwhile.
        if (user == null) {return;}

        // removeLogin если знаем реальный логин
        if (!string.IsNullOrWhiteSpace(user.NormalizedLogin)) {
            await RemoveUserLoginAsync(user.NormalizedLogin, tenantId, ct);
        }

        // Index is removed before the user file, so the login stops resolving before its user
        // disappears.
        await DeleteAsync(userId, tenantId, ct);
    }

    public async Task DeleteUserAsync(string tenantId, string login, CancellationToken ct = default) {
        // нормализация на уровне login индекса
        var norm = NormalizeLogin(login);
        using var _ = await AcquireAsync("register:" + tenantId + ":" + norm, ct);

        var userId = await ResolveUserIdByLoginAsync(login, tenantId, ct);
        // Nothing to do when the login is not indexed; a user file without an index entry is left
        // untouched.
        if (userId == null) {return;}

        await RemoveUserLoginAsync(login, tenantId, ct);
        await DeleteAsync(userId.Value, tenantId, ct);
    }

    public async Task<UserContract?> GetUserForLoginAsync(string tenantId, string login, CancellationToken ct = default) {
        var userId = await ResolveUserIdByLoginAsync(login, tenantId, ct);
        if (userId == null) {return null;}

        // Мягкий ретрай, если кто-то читает сразу после AtomicWrite (FileNotFound/пусто)
        for (var i = 0; i < 3; i++) {
            var user = await GetAsync<UserContract>(userId.Value, tenantId, ct);
            if (user != null) {return user;}
            await Task.Delay(25, ct);
        }

        return null;
    }

    public async Task ChangeUserLoginAsync(string oldLogin, string newLogin, string? tenantId = null,
        CancellationToken ct = default) {
        tenantId ??= DefaultTenant ?? throw new ArgumentException("tenantId is required", nameof(tenantId));

        var oldNorm = NormalizeLogin(oldLogin);
        var newNorm = NormalizeLogin(newLogin);
        if (oldNorm == newNorm) {return;}

        // Lock both login keys in deterministic order
        var kOld = $"register:{tenantId}:{oldNorm}";
        var kNew = $"register:{tenantId}:{newNorm}";

        var first = kOld;
        var second = kNew;
        // Both keys are taken in ordinal order, so concurrent renames a→b and b→a lock the same
        // key first and cannot wait on each other forever; e.g. "register:t:alice" is taken before
        // "register:t:bob".
        if (string.CompareOrdinal(first, second) > 0) {(first, second) = (second, first);}

        using var _1 = await AcquireAsync(first, ct);
        using var _2 = await AcquireAsync(second, ct);

        var userId = await ResolveUserIdByLoginAsync(oldLogin, tenantId, ct);
        if (userId == null) {throw new InvalidOperationException($"No user found for login '{oldLogin}' in tenant '{tenantId}'.");}

        // must be free (or already ours)
        var existing = await ResolveUserIdByLoginAsync(newLogin, tenantId, ct);
        // An entry already pointing at this user is accepted, and TryCreateLoginAsync then returns
        // true without rewriting it.
        if (existing != null && existing.Value != userId.Value) {throw new InvalidOperationException($"Login '{newLogin}' is already in use by another user.");}

        var user = await GetAsync<UserContract>(userId.Value, tenantId, ct);
        if (user == null)
            throw new InvalidOperationException($"User '{userId}' not found for tenant '{tenantId}'.");

        // 1) create NEW index first (so the user is always reachable)
        await TryCreateLoginAsync(tenantId, newLogin, userId.Value, ct);

        // 2) update user profile
        user.NormalizedLogin = newNorm;
        user.Email = newNorm; // если email — тоже логин в твоей логике

        // The user keeps its id, which was derived from the old login; RegisterOrGetUserAsync
        // detects this through the NormalizedLogin mismatch.
        await UpsertAsync(user, ct);

        // 3) delete OLD index
        await RemoveUserLoginAsync(oldLogin, tenantId, ct);
    }
}
