/*
 * Constants whose names start with Section name config sections; the rest are key names looked up
 * inside a section through the settings providers.
 */
namespace Domain;

/// <summary>
/// Reusable settings key constants shared between the database-backed config
/// provider and components that read preferences (Options page, MainGame, etc.).
/// </summary>
public static class SettingsKeys
{
    /// <summary>
    /// Being const, these strings are copied into each calling assembly at compile time, so
    /// changing a value needs those assemblies rebuilt.
    /// </summary>
    public const string SectionUserSettings = "HandAndFootUserSettings";
    public const string SectionBotGrok = "BotGrok";
    public const string CardBackStyleIndex = "CardBackStyleIndex";
    public const string CardStyleIndex = "CardStyleIndex";
    public const string Pecking1 = "Pecking1";
    public const string Pecking2 = "Pecking2";
    public const string SoundEnabled = "SoundEnabled";
    public const string SoundVolume = "SoundVolume";
    public const string FPSVisible = "FPSVisible";
    public const string CardAnimationsEnabled = "CardAnimationsEnabled";
    public const string MathHelper = "MathHelper";
    public const string CursorSize = "CursorSize";
    public const string BackgroundStyle = "BackgroundStyle";
    public const string DiagnosticMode = "DiagnosticMode";
    public const string DebugWindowVisible = "DebugWindowVisible";
    public const string LogShippingEnabled = "LogShippingEnabled";
    /// <summary>
    /// IsEnabled has no section-specific prefix, so its meaning comes from whichever section the
    /// caller reads it under.
    /// </summary>
    public const string IsEnabled = "IsEnabled";
    /// <summary>
    /// Section name for the email keys; the later From, ReplyTo and password-reset constants are
    /// key names, not sections.
    /// </summary>
    public const string SectionEmail = "Email";
    public const string From = "From";
    public const string ReplyTo = "ReplyTo";
    public const string SiteUrl = "SiteUrl";
    public const string PasswordResetSubject = "PasswordResetSubject";
    public const string PasswordResetBodyHtml = "PasswordResetBodyHtml";
}
