namespace Domain;

/// <summary>
/// Provides the session user's identity.
/// </summary>
public interface IDemiGod
{
    /// <summary>
    /// Display name for the user.
    /// </summary>
    /// <value>The display name.</value>
    string DisplayName { get; set; }

    /// <summary>
    /// Gets or sets the e mail.
    /// </summary>
    /// <value>The e mail.</value>
    string EMail { get; set; }

    /// <summary>
    /// Gets and sets the UserId.
    /// </summary>
    Guid UserId { get; set; }

    /// <summary>
    /// A per-user switch stored with the identity; its meaning is set by the code that reads it.
    /// </summary>
    bool UseV2 { get; set; }

    /// <summary>
    /// Whether diagnostic/debug output is active.
    /// </summary>
    bool DiagnosticMode { get; set; }
}
