/*
 * Binds a comment posted against a post: the post id, the commenter's name and the content, none
 * of which is Required.
 */
using System.ComponentModel.DataAnnotations;

namespace BloggerDotCore.Models
{
    public class PostComment
    {
        [Display(Name = "PostId")]
        public string PostId { get; set; }
        [Display(Name = "Name")]
        public string Name { get; set; }
        [Display(Name = "Content")]
        public string Content { get; set; }
    }
}
