/*
 * Typed Get with no explicit default, passing default(T) and suppressing null warnings.
 */
namespace Domain;

public static class SettingsProviderExtensions
{
    public static T Get<T>(this ISettingsProviderReadOnly settings, string key) =>
        settings.Get<T>(key, default(T))!;
}
