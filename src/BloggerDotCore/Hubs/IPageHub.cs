/*
 * Declares the page management callbacks. They report a bare outcome, or the page list with draft,
 * published and total counts plus an error message.
 */
using LordetixTechnologies.BloggerDotCore;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BloggerDotCore.Hubs
{
    /// <summary>
    /// Pages and PageResult carry the same list and counts. PageResult puts an isDone flag in
    /// front, so a single call carries both an outcome and the listing.
    /// </summary>
    public interface IPageHub
    {
        /// <summary>
        /// Result of task operation
        /// </summary>
        /// <param name="isDone">success or not</param>
        /// <param name="error">Error message</param>
        Task Result(bool isDone, string error);

        /// <summary>
        /// Page result
        /// </summary>
        /// <param name="page">IEnumerable of ViewPage</param>
        /// <param name="totalDraft">total page saved as draft</param>
        /// <param name="totalPublish">total page published</param>
        /// <param name="totalPage">total page</param>
        /// <param name="error">Error message</param>
        Task Pages(IEnumerable<ViewPage> page, int totalDraft, int totalPublish, int totalPage, string error);

        /// <summary>
        /// Page result
        /// </summary>
        /// <param name="isDone">success or not</param>
        /// <param name="page">IEnumerable of ViewPage</param>
        /// <param name="totalDraft">total page saved as draft</param>
        /// <param name="totalPublish">total page published</param>
        /// <param name="totalPage">total page</param>
        /// <param name="error">Error message</param>
        Task PageResult(bool isDone, IEnumerable<ViewPage> page, int totalDraft, int totalPublish, int totalPage, string error);
    }
}
