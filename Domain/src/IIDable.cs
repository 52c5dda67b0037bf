using System.Text.Json.Serialization;

namespace Domain;

/// <summary>
/// Common interface for classes that get read from and persisted to CosmosDb
/// </summary>
public interface IIDable {
    /// <summary>
    /// The identifier of the record, serialized as "id".
    /// </summary>
    [JsonPropertyName("id")]
    Guid Id { get; }
}
