/*
 * Binds the title text typed into a search form; it is optional.
 */
using System.ComponentModel.DataAnnotations;

namespace BloggerDotCore.Models
{
    public class Search
    {
        [Display(Name = "Title")]
        public string Title { get; set; }
    }
}
