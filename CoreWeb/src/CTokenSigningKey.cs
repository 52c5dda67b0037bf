using Microsoft.Extensions.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace Core.Web;

/// <summary>
/// Process-wide JWT signing material. The secret must contain at least 32 bytes
/// of non-whitespace text; a separate refresh-token key is derived from it.
/// </summary>
public sealed class CTokenSigningKey
{
   /// <summary>Configuration key that holds the signing secret.</summary>
   public const string ConfigurationKey = "Authentication:JwtSigningKey";
   /// <summary>Placeholder value that is never accepted as a signing secret.</summary>
   public const string LegacyDefault = "REPLACE_WITH_JWT_SIGNING_KEY_OF_32_OR_MORE_BYTES";
   public const string RefreshAuthenticationScheme = "RefreshBearer";
   /// <summary>
   /// Changing this string changes RefreshSecret and so every refresh-token key derived from it.
   /// </summary>
   private const string RefreshKeyPurpose = "HandAndFoot.RefreshToken.v1";

   public CTokenSigningKey(string secret)
   {
      Secret = secret ?? string.Empty;
      // Length is counted in UTF-8 bytes, not characters: 11 three-byte characters give 33 bytes
      // and pass. Only an all-whitespace secret is rejected for whitespace.
      if (string.IsNullOrWhiteSpace(Secret) || Encoding.UTF8.GetByteCount(Secret) < 32)
      {
         throw new InvalidOperationException($"{ConfigurationKey} must contain at least 32 bytes of non-whitespace text.");
      }
      if (string.Equals(Secret, LegacyDefault, StringComparison.Ordinal))
      {
         throw new InvalidOperationException($"{ConfigurationKey} must be set to a secret other than the placeholder value.");
      }
      using HMACSHA256 hmac = new(Encoding.UTF8.GetBytes(Secret));
      // Deriving a separate key prevents an access-token validator from accepting any
      // refresh-token payload signed by the same source string.
      RefreshSecret = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(RefreshKeyPurpose)));
   }

   public string Secret { get; }
   public string RefreshSecret { get; }

   public static CTokenSigningKey ConfigurationRead(IConfiguration configuration)
   {
      ArgumentNullException.ThrowIfNull(configuration);
      // A missing key reads as null, becomes empty, and throws in the constructor.
      return new(configuration[ConfigurationKey]);
   }
}
