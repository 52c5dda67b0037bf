/*
 * Declares one generic method that returns a value of the requested type.
 */
namespace Core;

public interface IFactory
{
    T Resolve<T>();
}
