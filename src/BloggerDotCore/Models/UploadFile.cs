/*
 * Form models for uploads: one file with a chosen name, and a batch of media files with album
 * details and a poster image.
 */
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BloggerDotCore.Models
{
    public class UploadFile
    {
        [Display(Name = "File")]
        public IFormFile File { get; set; }
        [Display(Name = "FileName")]
        public string FileName { get; set; }
    }

    public class AddMedia
    {
        /// <summary>
        /// The list starts out empty, so a fresh instance never holds null here and code can loop
        /// over it without a check.
        /// </summary>
        [Display(Name = "Files")]
        public List<IFormFile> Files { get; set; } = new List<IFormFile>();
        /// <summary>
        /// The poster image of an album.
        /// </summary>
        [Display(Name = "File")]
        public IFormFile File { get; set; }
        [Display(Name = "Album")]
        public string Album { get; set; }
        [Display(Name = "Artist")]
        public string Artist { get; set; }
        /// <summary>
        /// The release date is kept as plain text; nothing in this class parses or validates it.
        /// </summary>
        [Display(Name = "ReleasedDate")]
        public string ReleasedDate { get; set; }
    }
}
