using System.Text.Json.Serialization;

namespace Domain;

/// <summary>
/// Supplies the class name that is used to tell apart records of different classes sharing one
/// collection.
/// </summary>
public interface ITypeable
{
    /// <summary>
    /// When serializing a POCO for Cosmosdb collections,  providing a non-primitive 
    /// e.g. string field that is NOT named "Type" or "type" are really two different things
    /// for us and CosmosDb.   If you provide a string field called "Type" or "type"
    /// it has to be a string and in that event, CosmosDb will WRITE a type field for you
    /// with the POCO classname in it.  
    /// 
    /// This is used in Cosmosdb to enrich the records near the bottom of the 
    /// record under the "system" group where you see the "_ts", "_etag" data fields.
    /// Querying for records that have a "Type" field with particular values can
    /// limit the data being returned to specific classes if multiple classes are
    /// inhabiting the same Collection because it's querying for documents.
    ///
    /// this merely returns the GetType().Name which is typically the name of
    /// the class that implements this interface
    /// </summary>
    /// <value>the classname of the object - uppercased if property name is Type</value>
    [JsonIgnore]
    string Type { get; }
    
}
