/*
 * Request body for a password change, holding the current and the new password. The empty
 * constructor serves JSON deserialization.
 */
using System.Text.Json.Serialization;

namespace Models.DTO
{   
    public class UserPasswordUpdateRequest
    {
        public string CurrentPassword { get; set; } = "";
        public string Password { get; set; } = "";

        [JsonConstructor]
        public UserPasswordUpdateRequest() {}

        public UserPasswordUpdateRequest(
            string currentPassword,
            string password)
        {
            // Null arguments become empty strings, so neither property starts out null.
            this.CurrentPassword = currentPassword ?? "";
            this.Password = password ?? "";
        }
    }
}
