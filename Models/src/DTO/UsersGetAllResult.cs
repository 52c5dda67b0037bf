/*
 * Response wrapper holding a list of users, which starts empty.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Models.DTO
{
    [DebuggerDisplay("UsersGetAllResult: Users.Count={Users.Count}")]
    public class UsersGetAllResult
    {
        public List<UserGetResult> Users { get; set; } = new List<UserGetResult>();
        public UsersGetAllResult() { }

        /// <summary>
        /// With no arguments the list stays empty; otherwise each given user is appended in order.
        /// </summary>
        public UsersGetAllResult(params UserGetResult[] users) { 
            this.Users.AddRange(users);
        }
    }
}
