/*
 * Adds a typed Set that returns the provider, so calls can chain.
 */
namespace Domain;

public interface ISettingsProvider : ISettingsProviderReadOnly
{
    ISettingsProvider Set<T>(string key, T val);
}
