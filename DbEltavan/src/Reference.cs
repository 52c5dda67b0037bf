/*
 * A serializable pointer to a stored T by id and tenant. It loads the record through
 * IEltavanStore, using either a store passed in or one resolved from Factory.
 */
using Core;
using Models.Contracts;

namespace DbEltavan;

[System.Diagnostics.DebuggerDisplay("Reference to {typeof(T).Name} Id={Id} TenantId={TenantId}")]
public class Reference<T> where T : ContractBase
{
    [System.Text.Json.Serialization.JsonPropertyName("id")]
    public Guid Id { get; init; }

    /// <summary>
    /// A parameterless instance has Guid.Empty as its id even though TenantId defaults to
    /// "default", so HasValue is false; a null or empty tenant also makes it false.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool HasValue => Id != Guid.Empty && !string.IsNullOrEmpty(TenantId);

    [System.Text.Json.Serialization.JsonPropertyName("tenantId")]
    public string? TenantId { get; init; } = "default";

    [System.Text.Json.Serialization.JsonConstructor]
    public Reference() { }

    public Reference(Guid id, string tenantId)
    {
        Id = id;
        TenantId = tenantId;
    }

    public Reference(ContractBase contract)
    {
        this.Id = contract.Id;
        this.TenantId = contract.TenantId;
    }

    public async Task<T?> GetValue()
        => await Factory.Resolve<IEltavanStore>().GetAsync<T>(Id, TenantId);

    public async Task<T?> GetValue(IEltavanStore store)
        => await store.GetAsync<T>(Id, TenantId);
}
