/*
 * Registration input with display name, password, email and admin flag. The copy constructor
 * duplicates all four values from another request.
 */
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace Models.DTO
{
    /// <summary>
    /// The debugger text leaves out Password, so it does not appear in the debugger view.
    /// </summary>
    [DebuggerDisplay("UserRegisterRequest: DisplayName={DisplayName}, Email={Email}, IsAdmin={IsAdmin}")]
    public class UserRegisterRequest
    {
        public string DisplayName { get; set; } = "";
        public string Password { get; set; } = "";
        public string Email { get; set; } = "";

        public UserRegisterRequest( ) {}
        /// <summary>
        /// req must not be null, because its members are read without a check.
        /// </summary>
        public UserRegisterRequest( UserRegisterRequest req)
        {
            this.DisplayName = req.DisplayName;
            this.Password = req.Password;
            this.Email = req.Email;
            this.IsAdmin = req.IsAdmin;
        }

        public bool IsAdmin {get; set;}
    }
}
