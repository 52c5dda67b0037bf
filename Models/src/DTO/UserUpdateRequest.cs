/*
 * User edit payload with id, display name, password, email and admin flag. It is built by copying
 * another request or by From with a UserContract, and the empty constructor serves JSON
 * deserialization.
 */
using Models.Contracts;
using System;
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace Models.DTO
{
    [DebuggerDisplay("UserUpdateRequest: Id={Id},  Email={Email}, DisplayName={DisplayName},  IsAdmin={IsAdmin}")]
    public class UserUpdateRequest
    {
        public Guid Id { get; set; }
        public string DisplayName { get; set; } = "";
        public string Password { get; set; } = "";
        public string Email { get; set; } = "";
        public bool IsAdmin {get; set;}

        [JsonConstructor]
        public UserUpdateRequest() { }
        /// <summary>
        /// Copies all five properties; req must not be null.
        /// </summary>
        public UserUpdateRequest( UserUpdateRequest req)
        {
            this.Id = req.Id;
            this.DisplayName = req.DisplayName;
            this.Password = req.Password;
            this.Email = req.Email;
            this.IsAdmin = req.IsAdmin;
        }
        /// <summary>
        /// Password is set from the contract's hashed password and Email from NormalizedLogin, so a
        /// request built here carries the stored hash rather than a plain password.
        /// </summary>
        public static UserUpdateRequest From(UserContract contract)
        {
            return new UserUpdateRequest
            {
                Id = contract.Id,
                DisplayName = contract.DisplayName,
                Password = contract.PasswordHashed,
                Email = contract.NormalizedLogin,
                IsAdmin = contract.IsAdmin
            };
        }
    }
}
