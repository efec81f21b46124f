/*
 * Binds the login form's two fields; the password is marked to render as a masked input.
 */
using System.ComponentModel.DataAnnotations;

namespace BloggerDotCore.Models
{
    public class Login
    {
        [Display(Name = "UserName")]
        public string UserName { get; set; }
        [Display(Name = "Password")]
        [DataType(DataType.Password)]
        public string Password { get; set; }
    }
}
