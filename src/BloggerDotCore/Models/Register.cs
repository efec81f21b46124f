/*
 * Extends the profile form with sign-in details, a role and a verify flag, and maps any free-text
 * role onto one of three fixed names.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BloggerDotCore.Models
{
    public class Register : ViewProfile
    {
        [Display(Name = "Password")]
        [DataType(DataType.Password)]
        public string Password { get; set; }
        [Display(Name = "UserName")]
        public string UserName { get; set; }
        [Display(Name = "Role")]
        public string Role { get; set; }
        [Display(Name = "Verify")]
        public bool Verify { get; set; }

        /// <summary>
        /// Admin, Author or User; any other value is User.
        /// </summary>
        public static string GetRole(string role)
        {
            // The comparison ignores case and returns the canonical spelling, so "admin" becomes
            // "Admin". Null, empty or unknown text such as "Editor" matches neither name and falls
            // through to "User".
            foreach (var name in new[] { "Admin", "Author" })
            {
                if (name.Equals(role, StringComparison.OrdinalIgnoreCase))
                {
                    return name;
                }
            }
            return "User";
        }
    }
}
