/*
 * Declares a child lookup over a Guid-keyed dictionary of IPuttable values.
 */
namespace Domain;

public interface IChildable
{
    void ChildrenFind(IDictionary<Guid, IPuttable> parentsRefIds);
}
