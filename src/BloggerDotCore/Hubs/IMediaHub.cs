/*
 * Declares the media library callbacks. One delivers the file list together with the site URL and
 * an error message. The other reports whether a delete succeeded, with its error.
 */
using LordetixTechnologies.BloggerDotCore;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BloggerDotCore.Hubs
{
    public interface IMediaHub
    {
        /// <summary>
        /// Get all files in admin library
        /// </summary>
        /// <param name="fileModels">IEnumerable of FileModel</param>
        /// <param name="Url">your site url</param>
        /// <param name="error">Error message</param>
        Task Files(IEnumerable<FileModel> fileModels, string Url, string error);

        /// <summary>
        /// Delete medi file
        /// </summary>
        /// <param name="isDeleted">Success of operation</param>
        /// <param name="error">Error message</param>
        Task Delete(bool isDeleted, string error);
    }
}
