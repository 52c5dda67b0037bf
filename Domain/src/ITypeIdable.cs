namespace Domain;

/// <summary>
/// A record that carries both its id and its type tag.
/// </summary>
public interface ITypeIdable : IIDable, ITypeable
{
}
