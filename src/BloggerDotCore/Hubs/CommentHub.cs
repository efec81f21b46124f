/*
 * Exposes comment moderation to the admin client. Each method asks IAdmin to delete, list, filter
 * by date or add comments, and sends the resulting ViewComment list only to the caller. Failures
 * are caught and reported in the reply rather than thrown, and an empty error means success.
 */
using Admin;
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace BloggerDotCore.Hubs
{
    [Authorize(Policy = "AdminPolicy")]
    public class CommentHub : Hub<ICommentHub>
    {
        private readonly IAdmin Admin;
        public CommentHub(IAdmin adminTask)
        {
            Admin = adminTask;
        }

        [HubMethodName("DeleteAll")]
        public async Task DeleteAll(IEnumerable<string> PostIds, IEnumerable<string> CommentIds)
        {
            bool isDeleted = false;
            string error = string.Empty;
            IEnumerable<ViewComment> viewComments = new List<ViewComment>();
            try
            {
                // IAdmin returns the comment list after the deletion, and that list is sent back.
                // On failure the list stays the empty one created above, and the real exception
                // message is passed on instead of the fixed text used elsewhere.
                viewComments = await Admin.DeleteComment(PostIds, CommentIds);
                isDeleted = true;
            }
            catch (Exception ex)
            {
                isDeleted = false;
                error = ex.Message;
            }

            await Clients.Caller.Result(isDeleted, viewComments, error);
        }

        [HubMethodName("SearchByDate")]
        public async Task SearchByDate(string Date)
        {
            IEnumerable<ViewComment> viewComments = new List<ViewComment>();
            string error = string.Empty;
            try
            {
                viewComments = await Admin.GetCommentByDate(Date);
            }
            catch
            {
                error = "connection failed. please connect to internet";
                // Both query methods reply through SearchResult, and on failure they send a null
                // list rather than an empty one.
                viewComments = null;
            }
            await Clients.Caller.SearchResult(viewComments, error);
        }


        [HubMethodName("GetComments")]
        public async Task GetComments()
        {
            IEnumerable<ViewComment> viewComments = new List<ViewComment>();
            string error = string.Empty;
            try
            {
                viewComments = await Admin.GetComments();
            }
            catch
            {
                error = "connection failed. please connect to internet";
                viewComments = null;
            }
            await Clients.Caller.SearchResult(viewComments, error);
        }


        [HubMethodName("AddComment")]
        public async Task AddComment(string PostId, string Name, string Message)
        {
            bool done = false;
            IEnumerable<ViewComment> viewComments = new List<ViewComment>();
            try
            {
                viewComments = await Admin.AddComment(PostId, Name, Message);
                done = true;
            }
            catch
            {
                // No error text is sent from this method. A false flag with the empty default list
                // is the only sign that adding failed.
                done = false;
            }
            await Clients.Caller.ClientResult(done, viewComments);
        }

    }
}
