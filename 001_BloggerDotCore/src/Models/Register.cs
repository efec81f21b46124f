using Microsoft.AspNetCore.Http;
using System;
using System.ComponentModel.DataAnnotations;

namespace BloggerDotCore.Models
{
    public class Register
    {
        [Display(Name = "Email")]
        [DataType(DataType.EmailAddress)]
        public string Email { get; set; }
        [Display(Name = "FirstName")]
        public string FirstName { get; set; }
        [Display(Name = "LastName")]
        public string LastName { get; set; }
        [Display(Name = "Password")]
        [DataType(DataType.Password)]
        public string Password { get; set; }
        [Display(Name = "PhoneNumber")]
        public string PhoneNumber { get; set; }
        [Display(Name = "UserName")]
        public string UserName { get; set; }
        [Display(Name = "UserImage")]
        public IFormFile UserImage { get; set; }
        [Display(Name = "Role")]
        public string Role { get; set; }
        [Display(Name = "Verify")]
        public bool Verify { get; set; }
        [Display(Name = "ReturnUrl")]
        public string ReturnUrl { get; set; }

        /// <summary>
        /// Admin, Author or User; any other value is User.
        /// </summary>
        public static string GetRole(string role)
        {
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
