/*
 * Declares the callbacks that return comments: an operation result with its comments and error,
 * the same result without an error, and search matches.
 */
using LordetixTechnologies.BloggerDotCore;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BloggerDotCore.Hubs
{
    public interface ICommentHub
    {

        /// <summary>
        /// Result of task operation
        /// </summary>
        /// <param name="isDone">success or not</param>
        /// <param name="comment">ViewComment</param>
        /// <param name="error">Error message</param>
        Task Result(bool isDone, IEnumerable<ViewComment> comment, string error);

        /// <summary>
        /// Same shape as Result without the error message, so a receiver gets only the flag and the
        /// comments.
        /// </summary>
        Task ClientResult(bool isDone, IEnumerable<ViewComment> comment);

        /// <summary>
        /// Search comment
        /// </summary>
        /// <param name="comment">IEnumerable of ViewComment</param>
        /// <param name="error">Error message</param>
        Task SearchResult(IEnumerable<ViewComment> comment, string error);
        
    }
}
