/*
 * Form models for a user's profile. APIProfile adds the Id of the account being changed, and
 * RemoveUser carries only that Id. ViewProfile's fields are inherited, so a new field here also
 * shows up in the register and API forms.
 */
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;

namespace BloggerDotCore.Models
{
    public class ViewProfile
    {
        [Display(Name = "Email")]
        [DataType(DataType.EmailAddress)]
        public string Email { get; set; }
        [Display(Name = "FirstName")]
        public string FirstName { get; set; }
        [Display(Name = "LastName")]
        public string LastName { get; set; }
        [Display(Name = "PhoneNumber")]
        public string PhoneNumber { get; set; }
        /// <summary>
        /// An uploaded picture. The register test reads its bytes back unchanged from the stored
        /// user's UserImage.
        /// </summary>
        [Display(Name = "UserImage")]
        public IFormFile UserImage { get; set; }
        /// <summary>
        /// Where to go after the form is posted. The tests show a local path being followed, while
        /// an address that leaves the site sends the browser to "/".
        /// </summary>
        [Display(Name = "ReturnUrl")]
        public string ReturnUrl { get; set; }
    }

    public class APIProfile : ViewProfile
    {
        [Display(Name = "Id")]
        public string Id { get; set; }
    }

    public class RemoveUser
    {
        [Display(Name = "Id")]
        public string Id { get; set; }
    }
}
