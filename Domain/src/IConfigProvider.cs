/*
 * Hands out per-section settings providers, lists sections and their entries, and clears one key's
 * override.
 */
namespace Domain;

public interface IConfigProvider
{
    ISettingsProvider ForSection(string sectionName);
    ISettingsProvider ForSectionSystem(string sectionName);
    IReadOnlyList<ConfigEntry> SectionSettingsGet(string sectionName);
    IReadOnlyList<string> SectionNamesGet();
    void OverrideClear(string sectionName, string key);
}
