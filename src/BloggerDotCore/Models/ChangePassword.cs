/*
 * Carries a new password together with an Id and a Token; all three are Required, so model
 * validation rejects a post that lacks any of them.
 */
using System.ComponentModel.DataAnnotations;

namespace BloggerDotCore.Models
{
    public class ChangePassword
    {
        [Display(Name = "NewPassword")]
        [Required]
        public string NewPassword { get; set; }

        [Display(Name = "Id")]
        [Required]
        public string Id { get; set; }

        [Display(Name = "Token")]
        [Required]
        public string Token { get; set; }
    }
}
