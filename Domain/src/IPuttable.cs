namespace Domain;

/// <summary>
/// A record that can write itself back to the store, either under its own id or under a given one.
/// </summary>
public interface IPuttable : ITypeIdable {
    /// <summary>
    /// This is here for the controller to be able to call methods
    /// on the typed data provider - which is Provider&lt;T&gt; where T is
    /// some display class
    /// </summary>
    Type HostedType { get;}
    
    Task Put();
    /// <summary>
    /// Writes the record under the supplied id instead of the one it holds.
    /// </summary>
    Task Put(Guid id);
}
