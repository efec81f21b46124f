/*
 * Binds the email, subject and message of a contact form; no field is Required, and only Email
 * carries a data type hint.
 */
using System.ComponentModel.DataAnnotations;
namespace BloggerDotCore.Models
{
    public class ContactUs
    {
        [Display(Name = "Email")]
        [DataType(DataType.EmailAddress)]
        public string Email { get; set; }
        [Display(Name = "Subject")]
        public string Subject { get; set; }
        [Display(Name = "Message")]
        public string Message { get; set; }

    }
}
