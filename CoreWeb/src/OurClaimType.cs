/*
 * Holds shared identifiers. OurClaimTypes gives fixed claim-type strings for user facts such as
 * email, session, admin flag and password stamp, and ShipStatus lists result states from Sent
 * through Unavailable.
 */
using Models;

namespace Core.Web;

/// <summary>
/// Changing one of these strings means claims written under the old value are no longer found by
/// lookups that use the new one.
/// </summary>
public static class OurClaimTypes
{
    public const string Email = "http://schemas.claims.example/ws/2021/11/identity/claims/Email";
    public const string SessionId = "http://schemas.claims.example/ws/2021/11/identity/claims/SessionId";
    public const string UserId = "http://schemas.claims.example/ws/2021/11/identity/claims/UserId";
    public const string Culture = "http://schemas.claims.example/ws/2021/11/identity/claims/Culture";
    public const string IsAdmin = "http://schemas.claims.example/ws/2021/11/identity/claims/IsAdmin";
    public const string DisplayName = "http://schemas.claims.example/ws/2021/11/identity/claims/DisplayName";
    public const string Remembered = "http://schemas.claims.example/ws/2021/11/identity/claims/Remembered";
    public const string PasswordStamp = "http://schemas.claims.example/ws/2021/11/identity/claims/PasswordStamp";
}

/// <summary>
/// The members have no explicit values, so they number from 0 in declaration order, and reordering
/// them changes any stored numeric value.
/// </summary>
public enum ShipStatus
{
    Sent,
    NothingToSend,
    NotSignedIn,
    Unreachable,
    Refused,
    Disabled,
    Busy,
    Unavailable
}
