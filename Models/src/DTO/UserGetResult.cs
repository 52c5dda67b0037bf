/*
 * User data returned to callers. From copies the id, display name, admin flag and login from a
 * UserContract and leaves out its password hash. The parameterless constructor serves
 * System.Text.Json deserialization.
 */
using Models.Contracts;
using System;
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace Models.DTO
{
    [DebuggerDisplay("UserGetResult: Id={Id}, DisplayName={DisplayName}, Email={Email}, IsAdmin={IsAdmin}")]
    public class UserGetResult
    {
        public Guid Id { get; set; }
        public string DisplayName { get; set; } = "";
        public string Email { get; set; } = "";
        public bool IsAdmin { get; set; }

        [JsonConstructor]
        public UserGetResult() { }
        /// <summary>
        /// Email is filled from NormalizedLogin, so callers receive the normalized login value.
        /// </summary>
        public static UserGetResult From(UserContract contract)
        {
            return new UserGetResult
            {
                Id = contract.Id,
                DisplayName = contract.DisplayName,
                Email = contract.NormalizedLogin,
                IsAdmin = contract.IsAdmin
            };
        }
    }
}
