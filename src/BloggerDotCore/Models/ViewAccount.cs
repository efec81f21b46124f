/*
 * Read model for showing an account: its identity, contact address, role, whether that address is
 * confirmed, and when it was registered.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BloggerDotCore.Models
{
    public class ViewAccount
    {
        [Display(Name = "Id")]
        public string Id { get; set; }
        [Display(Name = "Name")]
        public string Name { get; set; }
        [Display(Name = "UserName")]
        public string UserName { get; set; }
        [Display(Name = "Email")]
        [DataType(DataType.EmailAddress)]
        public string Email { get; set; }
        [Display(Name = "Role")]
        public string Role { get; set; }
        [Display(Name = "EmailConfirmed")]
        public bool EmailConfirmed { get; set; }
        /// <summary>
        /// This is a non-nullable DateTime, so an account built without it shows DateTime.MinValue
        /// rather than an empty value.
        /// </summary>
        [Display(Name = "RegisteredDate")]
        public DateTime RegisteredDate { get; set; }
    }
}
