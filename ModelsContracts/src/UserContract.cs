using System;
using System.Text.Json.Serialization;

namespace Models.Contracts 
{
    /// <summary>
    /// Stored type tag is "User".
    /// </summary>
    [Discriminator("User")]
    public sealed class UserContract : ContractBase
    {

        /// <summary>
        /// Only the id is set here; every other field keeps its default.
        /// </summary>
        public UserContract(Guid Id) : base(Id)
        {

        }

        /// <summary>
        /// Kept alongside LoginIndexContract.NormalizedLogin, which uses a different JSON name,
        /// "NormalizedLogin".
        /// </summary>
        [JsonPropertyName("normalizedLogin")]
        public string? NormalizedLogin { get; set; }

        [JsonPropertyName("displayName")]
        public string? DisplayName { get; set; }


        [JsonPropertyName("email")]
        public string? Email { get; set; }

        /// <summary>
        /// The JSON name "password" differs from the property name; stored documents depend on it.
        /// </summary>
        [JsonPropertyName("password")]
        public string? PasswordHashed { get; set; }

        /// <summary>
        /// Marks the user as an administrator with elevated privileges.
        /// </summary>
        [JsonPropertyName("isadmin")]
        public bool IsAdmin { get; init; }

        /// <summary>
        /// Tracks failed login attempts.
        /// </summary>
        [JsonPropertyName("failedLoginCount")]
        public int FailedLoginCount { get; set; }

        /// <summary>
        /// Timestamp of the first failed attempt within the current window.
        /// </summary>
        [JsonPropertyName("failedLoginWindowUtc")]
        public DateTime? FailedLoginWindowUtc { get; set; }

        /// <summary>
        /// Time until which logins are blocked; null means no active block.
        /// </summary>
        [JsonPropertyName("loginBlockedUntilUtc")]
        public DateTime? LoginBlockedUntilUtc { get; set; }

        /// <summary>
        /// Tracks when the last password reset email was sent for throttling.
        /// </summary>
        [JsonPropertyName("passwordResetLastSentUtc")]
        public DateTime? PasswordResetLastSentUtc { get; set; }

        /// <summary>
        /// Stores the pending password during reset flows.
        /// </summary>
        [JsonPropertyName("passwordResetPending")]
        public string? PasswordResetPendingHashed { get; set; }

        /// <summary>
        /// Stores when the pending password reset expires.
        /// </summary>
        [JsonPropertyName("passwordResetPendingExpiresUtc")]
        public DateTime? PasswordResetPendingExpiresUtc { get; set; }

        /// <summary>
        /// Marks the time when the user was soft-deleted.
        /// </summary>
        public DateTime? DeletedUtc { get; init; }

        /// <summary>
        /// Default constructor that delegates to the base type with an empty identifier.
        /// </summary>
        [JsonConstructor]
        public UserContract() : this(Guid.Empty)
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="other"></param>
        public UserContract(UserContract other) : this(other.Id)
        {
            // Basic identity/contact info
            NormalizedLogin = other.NormalizedLogin;
            // The copy constructor lists each field by hand; a new property left out here is lost
            // on copy.
            DisplayName = other.DisplayName;
            Email = other.Email;
            PasswordHashed = other.PasswordHashed;
            // IsAdmin and DeletedUtc are init-only, so they can be set only in a constructor or
            // initializer.
            IsAdmin = other.IsAdmin;
            FailedLoginCount = other.FailedLoginCount;
            FailedLoginWindowUtc = other.FailedLoginWindowUtc;
            LoginBlockedUntilUtc = other.LoginBlockedUntilUtc;
            PasswordResetLastSentUtc = other.PasswordResetLastSentUtc;
            PasswordResetPendingHashed = other.PasswordResetPendingHashed;
            PasswordResetPendingExpiresUtc = other.PasswordResetPendingExpiresUtc;
            DeletedUtc = other.DeletedUtc;
        }

    }
}
