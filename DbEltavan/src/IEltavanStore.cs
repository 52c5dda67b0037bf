/*
 * Declares the store contract for ContractBase records, which are kept by Guid id under an
 * optional tenant. It also declares an index from a login to a user id, and user operations built
 * on that index. Callers persist with UpsertAsync, read back with GetAsync, remove with
 * DeleteAsync, and list a tenant's ids with GetAllRecordsIdsFor.
 */
using Models.Contracts;


namespace DbEltavan;

public interface IEltavanStore
{
    string BasePath { get; }
    string DefaultTenant { get; }

    // Persistência e consultas de uso cotidiano
    Task UpsertAsync(ContractBase entity, CancellationToken ct = default);
    /// <summary>
    /// The generic overload narrows the result to T, which is constrained to ContractBase; the
    /// non-generic one below returns the base type.
    /// </summary>
    Task<T?> GetAsync<T>(Guid id, string? tenantId = null, CancellationToken ct = default) where T : ContractBase;
    Task<ContractBase?> GetAsync(Guid id, string? tenantId = null, CancellationToken ct = default);
    Task<bool> DeleteAsync(Guid id, string? tenantId = null, CancellationToken ct = default);
    List<Guid> GetAllRecordsIdsFor(string? tenantId = null);

    // índice (login -> userId)
    Task SetUserLoginAsync(string tenantId, string login, Guid userId);

    /// <summary>
    /// These overloads differ only in whether they take a cancellation token and a funcWhenDone
    /// callback; the one that takes a token makes the callback optional.
    /// </summary>
    Task SetUserLoginAsync(string tenantId, string login, Guid userId, Func<Task> funcWhenDone);

    Task SetUserLoginAsync(string tenantId, string login, Guid userId, CancellationToken ct, Func<Task>? funcWhenDone = null);

    Task<Guid?> ResolveUserIdByLoginAsync(
        string login,
        string? tenantId = null,
        CancellationToken ct = default);

    Task RemoveUserLoginAsync(string login,
        string tenantId,
        CancellationToken ct);

    Task RemoveUserLoginAsync(string login,
        string tenantId,
        Func<Task> funcWhenDone);

    Task RemoveUserLoginAsync(string login, string? tenantId = null, Func<Task>? funcWhenDone = null, CancellationToken ct = default);
    /// <summary>
    /// Unlike SetUserLoginAsync, this returns a bool, so the caller learns whether the login entry
    /// was created.
    /// </summary>
    Task<bool> TryCreateLoginAsync(string tenantId, string login, Guid userId, CancellationToken ct = default);
    Task<UserContract> RegisterOrGetUserAsync(string tenantId, string login, string displayName, CancellationToken ct = default);
    Task DeleteUserAsync(string tenantId, Guid userId, CancellationToken ct = default);
    /// <summary>
    /// Users can be deleted within a tenant either by their id or by their login.
    /// </summary>
    Task DeleteUserAsync(string tenantId, string login, CancellationToken ct = default);
    Task<UserContract?> GetUserForLoginAsync(string tenantId, string login, CancellationToken ct = default);
    Task ChangeUserLoginAsync(string oldLogin, string newLogin, string? tenantId = null, CancellationToken ct = default);

    string ResolveExplicitPath(string? explicitId, string? tenantId);

    /// <summary>
    /// Null when the store does not track the record's write time.
    /// </summary>
    DateTime? LastWriteUtcFor(Guid id, string? tenantId = null);
}
