using System.Diagnostics;

namespace Models.DTO
{
    /// <summary>
    /// Request to login
    /// </summary>
    [DebuggerDisplay("UserName = {UserName}")]
    public class LoginRequest
    {
        /// <summary>
        /// The user name to login
        /// </summary>
        public string UserName { get; set; } = "";

        /// <summary>
        /// The password to login
        /// </summary>
        public string Password { get; set; } = "";

        /// <summary>
        /// Should we remember the user or not?
        /// </summary>
        public bool RememberMe { get; set; }
    }
}
