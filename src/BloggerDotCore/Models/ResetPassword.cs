/*
 * Carries the single address a password reset asks for; model validation fails when it is left
 * empty.
 */
using System.ComponentModel.DataAnnotations;

namespace BloggerDotCore.Models
{
    public class ResetPassword
    {
        [Display(Name = "Email")]
        [DataType(DataType.EmailAddress)]
        [Required]
        public string Email { get; set; }
    }
}
