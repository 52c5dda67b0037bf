using System;
using System.Text.Json.Serialization;

namespace Models.Contracts
{

    /// <summary>
    /// .NET String.GetHashCode() ist nicht stabil und darf 
    /// nicht als Cache-Key oder DB-Key verwendet werden.
    /// </summary>
    [Discriminator("LoginIndex")]
    public sealed class LoginIndexContract : ContractBase
    {

        public LoginIndexContract()
        {
            NormalizedLogin = string.Empty;
        }



        public LoginIndexContract(Guid id) : base(id)
        {
            NormalizedLogin = string.Empty;
        }

        public LoginIndexContract(Guid id, string normalizedLogin)
        : base(id)
        {
            // A null login is stored as an empty string so the property is never null.
            NormalizedLogin = normalizedLogin ?? string.Empty;
        }

        /// <summary>
        /// Id of the user this login entry points to.
        /// </summary>
        [JsonPropertyName("userId")]
        public Guid UserId { get; init; }

        /// <summary>
        /// In worten: NormalizedLogin
        /// </summary>
        [JsonPropertyName("NormalizedLogin")]
        public string NormalizedLogin { get; init; }
    }
}
