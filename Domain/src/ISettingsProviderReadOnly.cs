/*
 * Reads settings by key, as a string or typed, with a fallback default.
 */
namespace Domain;

public interface ISettingsProviderReadOnly
{
    string Get(string key, string def = "");
    T? Get<T>(string key, T def);
}
