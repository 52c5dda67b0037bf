using System.Text.Json.Serialization;

namespace Domain;

/// <summary>
/// These are the standard fields and attributes that all graphObjects have.
/// DateLastWrite is there so that updating records can be validated.
/// Type is there so we can parse a streaming JSON file or multiple returned records (not implemented)
/// and tell what class of object to parse it back into.  
/// 
/// The DateCreated is useful because CosmosDb only records the date the record was last modified, 
/// so the DateLastWrite property is there to allow the validation that the record it's updating is current
/// </summary>
public interface IIdentifiable : ITypeIdable {
    /// <summary>
    /// When the graphobject was last updated, used to prevent update on a stale record
    /// and ignored on a "Fetch" or "Create" operation
    /// </summary>
    DateTime DateLastWrite { get; }
    // Note on nullability:  DateLastWrite may be set to DateTime.MinValue by the record provider
    // when it does a "Fetch" operation to avoid it getting out of sync with the "_ts" field
    // of the record in CosmosDb

    [JsonPropertyName("_etag")]
    public string ETag { get; }

    /// <summary>
    /// Together with _etag, this maps the database system fields onto the interface so records keep
    /// them through a round trip.
    /// </summary>
    [JsonPropertyName("_self")]
    public string Self { get; }

    /// <summary>
    /// This is used to store the date the record was created
    /// because unlike _ts, this value does not change when the record is updated or "replaced" using
    /// the CosmosDb API
    /// </summary>
    DateTime DateCreated { get; }

    /// <summary>
    /// The date part of the Cosmos document's LogicalPartitionKey.  This is the same value
    /// stored in the PartitionKey field in the document so that a query can simultaneously
    /// specify the physical and logical partition to increase cost efficiency.
    /// </summary>
    public long PartitionKey { get; }

}
