/*
 * Declares the post management callbacks. They report a bare outcome, or the post list with draft,
 * published and total counts, the site URL and an error message.
 */
using LordetixTechnologies.BloggerDotCore;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BloggerDotCore.Hubs
{
    /// <summary>
    /// PostResult takes the same counts, URL and error as Posts, with isDone placed first, so one
    /// call reports an outcome along with the full listing.
    /// </summary>
    public interface IPostHub
    {
        /// <summary>
        /// Result of task operation
        /// </summary>
        /// <param name="isDone">success or not</param>
        /// <param name="error">Error message</param>
        Task Result(bool isDone, string error);
        
        /// <summary>
        /// All post and its information
        /// </summary>
        /// <param name="post">IEnumerable of ViewPost</param>
        /// <param name="totalDraft">total post saved as draft</param>
        /// <param name="totalPublish">total post published</param>
        /// <param name="totalPost">total post posted</param>
        /// <param name="Url">your site url</param>
        /// <param name="error">Error message</param>
        Task Posts(IEnumerable<ViewPost> post, int totalDraft, int totalPublish, int totalPost, string Url, string error);

        /// <summary>
        /// Return post result
        /// </summary>
        /// <param name="isDone">success or not</param>
        /// <param name="post">IEnumerable of Viewpost</param>
        Task PostResult(bool isDone, IEnumerable<ViewPost> post, int totalDraft, int totalPublish, int totalPost, string Url, string error);


    }
}
