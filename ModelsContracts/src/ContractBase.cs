using Domain;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Text.Json.Serialization;


namespace Models.Contracts
{
    /// <summary>
    /// Base class for contracts.
    /// </summary>
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "type")]     // speichere im JSON als Property „type“
    [JsonDerivedType(typeof(UserContract), typeDiscriminator: "UserContract")] // registriere deine Derived-Typen
    [DebuggerDisplay("Id={Id}")] // Anzeige im Debugger
    public abstract class ContractBase : IIdentifiable, ITypeIdable, IIDable, ITypeable
    {

        /// <summary>
        /// One type tag per runtime type, shared by the constructors, RegisterTypeForDatabase and
        /// TypeGuard so they all produce the same tag.
        /// </summary>
        internal static readonly ConcurrentDictionary<Type, string> _cache = new ConcurrentDictionary<Type, string>();

        /// <summary>
        /// Returns the tag stored for T: the Discriminator value if present, else the class name.
        /// </summary>
        public static string RegisterTypeForDatabase<T>()
        {
            return _cache.GetOrAdd(typeof(T), t =>
                t.GetCustomAttribute<DiscriminatorAttribute>()?.Value
                ?? t.Name);
        }

        public Guid Id { get; set; }


        /// <summary>
        /// Defaults to "default" when neither the caller nor the stored JSON sets a tenant.
        /// </summary>
        [JsonPropertyName("tenantId")] // requiered for sorting
        public string TenantId { get; set; } = "default";

        [JsonPropertyName("schemaVer")] // requiered for sorting
        public int SchemaVer { get; init; } = 1;

        /// <summary> created timestamp in iso format e.g. 2025-08-26T12:00:00Z MAY be used to sort lists of newest b converting it to unix time </summary>
        [JsonPropertyName("dateCreated")]
        public DateTime DateCreated { get; init; } = DateTime.UtcNow;

        /// <summary>
        /// -1 means no partition key was assigned.
        /// </summary>
        [JsonPropertyName("partitionKey")]
        public long PartitionKey { get; init; } = -1;


        /// <summary>
        /// Deserialization runs this first, so a new random id and computed tag stand until JSON
        /// values overwrite them.
        /// </summary>
        [JsonConstructor]
        public ContractBase()
        {
            Id = Guid.NewGuid();
            // GetType gives the derived runtime type, so the derived class's Discriminator
            // attribute decides the tag.
            Type = _cache.GetOrAdd(this.GetType(), t =>
                t.GetCustomAttribute<DiscriminatorAttribute>()?.Value
                ?? t.Name);
        }


        /// <summary>
        /// Constructor with id parameter
        /// </summary>
        /// <param name="Id"></param>
        public ContractBase(System.Guid Id)
        {
            this.Id = Id;
            // Same tag rule as the parameterless constructor, but the id is caller-supplied.
            Type = _cache.GetOrAdd(this.GetType(), t =>
                t.GetCustomAttribute<DiscriminatorAttribute>()?.Value
                ?? t.Name);
        }

        /// <summary>
        /// Copies every base field, including server metadata, so a copy keeps the same id, tag and
        /// etag.
        /// </summary>
        public ContractBase(ContractBase other)
        {
            Id = other.Id;
            Type = other.Type;
            TenantId = other.TenantId;
            SchemaVer = other.SchemaVer;
            ETag = other.ETag;
            Self = other.Self;
            LastWriteUnixSeconds = other.LastWriteUnixSeconds;
            DateCreated = other.DateCreated;
            PartitionKey = other.PartitionKey;
        }

        /// <summary>
        /// internal use only e.g. filtering
        /// </summary>
        [JsonPropertyName("typeEx")] // requiered for sorting
        public virtual string Type { get; init; }

        /// <summary>
        /// Nur read-only Metainfo fürs UI (wird vom Server beim GET gefüllt)
        /// _etag	Der Entity-Tag für die Revisionskontrolle.
        /// _rid	Der eindeutige Bezeichner der Ressource.
        /// _self	Der adressierbarer Link der Ressource.
        /// _ts	Die zuletzt geänderte Zeit der Ressource.
        /// 
        /// https://learn.microsoft.com/en-us/rest/api/cosmos-db/documents
        /// </summary>
        [JsonPropertyName("_etag")]
        public string? ETag { get; init; }

        /// <summary>
        /// all _self link
        /// a=Attachments
        /// d=Databases
        /// docs=Documents
        /// attachments=Attachment
        /// media=Media
        /// pk=ParitionKeys
        /// /=Root
        /// sprocs=StoreProcedures
        /// users=Users
        /// udfs=UserDefinedFunctions
        /// </summary>
        [JsonPropertyName("_self")]
        public string? Self { get; init; }

        /// <summary>   
        /// Nur read-only Metainfo fürs UI (wird vom Server beim GET gefüllt)
        /// not sortable on cosmosdb
        /// -> its epoch time! so 
        /// DateTimeOffset.FromUnixTimeSeconds(LastWriteUnixSeconds)  ... or use DateLastWrite below
        /// </summary>
        [JsonPropertyName("_ts")]
        public long? LastWriteUnixSeconds { get; init; }

        /// <summary>
        /// Not stored; derived from _ts, e.g. 1756209600 gives 2025-08-26 12:00:00 UTC. Without _ts
        /// it returns DateTime.MinValue.
        /// </summary>
        [JsonIgnore]
        public DateTime DateLastWrite =>
            LastWriteUnixSeconds is long secs
            ? DateTimeOffset.FromUnixTimeSeconds(secs).UtcDateTime
            : default;
    }
}
