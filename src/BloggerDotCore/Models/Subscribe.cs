/*
 * Binds the email a visitor submits to subscribe; it is not Required.
 */
using System.ComponentModel.DataAnnotations;
namespace BloggerDotCore.Models
{
    public class Subscribe
    {
        [Display(Name = "Email")]
        [DataType(DataType.EmailAddress)]
        public string Email { get; set; }
    }
}
