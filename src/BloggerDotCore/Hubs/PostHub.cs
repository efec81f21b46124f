/*
 * Handles post-management calls from admin clients. Each hub method passes its arguments to the
 * injected IAdmin service and answers only the calling connection through one of three IPostHub
 * callbacks. Publish, Save, UpdatePublish and UpdateSave share one pipeline: reject empty fields
 * and reserved labels, strip marked elements from the submitted HTML, make links to the configured
 * blog address root-relative, then store the post under the upper-cased label and the current
 * user's name. The listing, delete, unpublish and label methods reply with the affected posts, the
 * draft, published and total counts read from Admin after the call, and the blog address.
 */
using Admin;
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BloggerDotCore.Hubs
{
    /// <summary>
    /// The policy applies to every method of the hub, so a connection that fails it can invoke none
    /// of them.
    /// </summary>
    [Authorize(Policy = "AdminPolicy")]
    public class PostHub : Hub<IPostHub>
    {
        /// <summary>
        /// Supplies the post operations and also the TotalPostDraft, TotalPublishPost and TotalPost
        /// values that every listing and bulk-change reply reads after its call.
        /// </summary>
        private readonly IAdmin Admin;
        private IConfiguration Configuration;
        /// <summary>
        /// Read from the BlogAddress configuration key on each access, so a changed value takes
        /// effect on the next call. It is used both to rewrite links in stored HTML and as the
        /// address sent back with post lists.
        /// </summary>
        private string Url => Configuration["BlogAddress"].ToString();
        public PostHub(IAdmin adminTask, IConfiguration configuration)
        {
            Admin = adminTask;
            Configuration = configuration;
        }


        /// <summary>
        /// Validates, cleans and publishes a new post, then reports through Result(isSaved, error).
        /// isSaved starts true and is cleared only by a rejected field or a thrown exception.
        /// </summary>
        public async Task Publish(string Title, string Content, string Label)
        {
            bool isSaved = true;
            string error = string.Empty;
            // The labels admin and home are refused in any letter case and get the same message as
            // an empty field. A Title made only of spaces passes, because IsNullOrEmpty does not
            // look at whitespace.
            if (string.IsNullOrEmpty(Title) || string.IsNullOrEmpty(Content) || string.IsNullOrEmpty(Label) || Label.Equals("admin", System.StringComparison.OrdinalIgnoreCase) || Label.Equals("home", System.StringComparison.OrdinalIgnoreCase))
            {
                isSaved = false;
                error = "please ensure that no field left empty";
            }
            else
            {
                try
                {
                    // Parses the submitted HTML and removes every element whose data-f-id
                    // attribute equals pbf before anything is stored.
                    var htmlDocument = HtmlDocument.CreateFromHtmlContent(Content, false);
                    htmlDocument.RemoveByAttribute("data-f-id", "pbf");
                    var htmlString = htmlDocument.HtmlString;
                    // Links to this blog become root-relative. With BlogAddress B ending in a
                    // slash, href="Bpost/7" becomes href="/post/7". Only occurrences that directly
                    // follow a double quote change, so single-quoted or unquoted attributes keep
                    // the full address.
                    if (htmlString.Contains("\"" + this.Url))
                    {
                        htmlString = htmlString.Replace("\"" + this.Url, "\"/");

                    }
                    // The label is stored upper-cased, so news becomes NEWS. The author is the
                    // authenticated user name taken from the hub connection.
                    await Admin.PublishPost(Label.ToUpper(), Title, htmlString, Context.User.Identity.Name);
                }
                catch (System.Exception ex)
                {
                    // Unlike Save and the two update methods, Publish sends the exception's own
                    // message back to the caller rather than a fixed text.
                    isSaved = false;
                    error = ex.Message;
                }

            }
            await Clients.Caller.Result(isSaved, error);
        }

        /// <summary>
        /// Uses the same validation, HTML cleaning and link rewriting as Publish but stores through
        /// SavePost. Any failure there is reported with a fixed connection message instead of the
        /// exception text.
        /// </summary>
        public async Task Save(string Title, string Content, string Label)
        {
            bool isSaved = true;
            string error = string.Empty;
            if (string.IsNullOrEmpty(Title) || string.IsNullOrEmpty(Content) || string.IsNullOrEmpty(Label) || Label.Equals("admin", System.StringComparison.OrdinalIgnoreCase) || Label.Equals("home", System.StringComparison.OrdinalIgnoreCase))
            {
                isSaved = false;
                error = "please ensure that no field left empty";
            }
            else
            {
                try
                {
                    var htmlDocument = HtmlDocument.CreateFromHtmlContent(Content, false);
                    htmlDocument.RemoveByAttribute("data-f-id", "pbf");
                    var htmlString = htmlDocument.HtmlString;
                    if (htmlString.Contains("\"" + this.Url))
                    {
                        htmlString = htmlString.Replace("\"" + this.Url, "\"/");

                    }
                    await Admin.SavePost(Label.ToUpper(), Title, htmlString, Context.User.Identity.Name);
                }
                catch 
                {
                    isSaved = false;
                    error = "connection failed. please check the connection";
                }

            }
            await Clients.Caller.Result(isSaved, error);
        }

        /// <summary>
        /// Edits the post identified by Postid, which must also be non-empty. The final UpdatePost
        /// argument is false here and true in UpdateSave, which is the only difference between the
        /// two methods.
        /// </summary>
        public async Task UpdatePublish(string Postid, string Title, string Content, string Label)
        {
            bool isSaved = true;
            string error = string.Empty;
            if (string.IsNullOrEmpty(Postid) || string.IsNullOrEmpty(Title) || string.IsNullOrEmpty(Content) || string.IsNullOrEmpty(Label) || Label.Equals("admin", System.StringComparison.OrdinalIgnoreCase) || Label.Equals("home", System.StringComparison.OrdinalIgnoreCase))
            {
                isSaved = false;
                error = "please ensure that no field left empty";
            }
            else
            {
                try
                {
                    var htmlDocument = HtmlDocument.CreateFromHtmlContent(Content, false);
                    htmlDocument.RemoveByAttribute("data-f-id", "pbf");
                    var htmlString = htmlDocument.HtmlString;
                    if (htmlString.Contains("\"" + this.Url))
                    {
                        htmlString = htmlString.Replace("\"" + this.Url, "\"/");

                    }
                    // Label, title, cleaned HTML and user name are passed exactly as Publish
                    // passes them, with Postid first to select the existing post.
                    await Admin.UpdatePost(Postid, Label.ToUpper(), Title, htmlString, Context.User.Identity.Name, false);
                }
                catch
                {
                    isSaved = false;
                    error = "connection failed. please check the connection";
                }
              
            }
            await Clients.Caller.Result(isSaved, error);
        }
        /// <summary>
        /// Mirror of UpdatePublish that passes true as the last UpdatePost argument. Its validation
        /// and error reporting are the same.
        /// </summary>
        public async Task UpdateSave(string Postid, string Title, string Content, string Label)
        {
            bool isSaved = true;
            string error = string.Empty;
            if (string.IsNullOrEmpty(Postid) || string.IsNullOrEmpty(Title) || string.IsNullOrEmpty(Content) || string.IsNullOrEmpty(Label) || Label.Equals("admin", System.StringComparison.OrdinalIgnoreCase) || Label.Equals("home", System.StringComparison.OrdinalIgnoreCase))
            {
                isSaved = false;
                error = "please ensure that no field left empty";
            }
            else
            {
                try
                {
                    var htmlDocument = HtmlDocument.CreateFromHtmlContent(Content, false);
                    htmlDocument.RemoveByAttribute("data-f-id", "pbf");
                    var htmlString = htmlDocument.HtmlString;
                    if (htmlString.Contains("\"" + this.Url))
                    {
                        htmlString = htmlString.Replace("\"" + this.Url, "\"/");

                    }
                    await Admin.UpdatePost(Postid, Label.ToUpper(), Title, htmlString, Context.User.Identity.Name, true);
                }
                catch 
                {
                    isSaved = false;
                    error = "connection failed. please check the connection";
                }
              
            }
            await Clients.Caller.Result(isSaved, error);
        }

        /// <summary>
        /// Sends the published posts through Posts together with the three counts and the blog
        /// address. On any failure the list sent is null and the error text is set, while the
        /// counts are still read from Admin.
        /// </summary>
        public async Task GetPublishPosts()
        {
            // The empty list is the value only until the fetch completes; the catch replaces it
            // with null, so callers see null rather than an empty list on failure.
            IEnumerable<ViewPost> posts = new List<ViewPost>();
            string error = string.Empty;
            try
            {
                posts = await Admin.GetPublishPost();
               
            }
            catch
            {

                error = "connection failed. please connect to internet";
                posts = null;
            }
            // The counts are read after the fetch has finished, so they reflect Admin's state
            // following that call.
            await Clients.Caller.Posts(posts,Admin.TotalPostDraft,Admin.TotalPublishPost,Admin.TotalPost,Url,error);
        }

        /// <summary>
        /// Same reply shape as GetPublishPosts, filled from GetUnPublishPost.
        /// </summary>
        public async Task GetDraftPosts()
        {
            IEnumerable<ViewPost> posts = new List<ViewPost>();
            string error = string.Empty;
            try
            {
                posts = await Admin.GetUnPublishPost();

            }
            catch
            {
                error = "connection failed. please connect to internet";
                posts = null;
            }
            await Clients.Caller.Posts(posts,Admin.TotalPostDraft,Admin.TotalPublishPost,Admin.TotalPost,Url,error);
        }

        /// <summary>
        /// Same reply shape as GetPublishPosts, filled from GetAllPost.
        /// </summary>
        public async Task GetAllPosts()
        {
            IEnumerable<ViewPost> posts = new List<ViewPost>();
            string error = string.Empty;
            try
            {
                posts = await Admin.GetAllPost();

            }
            catch 
            {
                error = "connection failed. please connect to internet";
                posts = null;
            }
            await Clients.Caller.Posts(posts,Admin.TotalPostDraft,Admin.TotalPublishPost,Admin.TotalPost,Url,error);
        }

        /// <summary>
        /// Date is handed to GetPostByDate as given; this method does no parsing or checking of its
        /// own.
        /// </summary>
        public async Task GetPostsByDate(string Date)
        {
            IEnumerable<ViewPost> posts = new List<ViewPost>();
            string error = string.Empty;
            try
            {
                posts = await Admin.GetPostByDate(Date);

            }
            catch
            {

                error = "connection failed. please connect to internet";
                posts = null;
            }
            await Clients.Caller.Posts(posts, Admin.TotalPostDraft,Admin.TotalPublishPost,Admin.TotalPost,Url,error);
        }

        /// <summary>
        /// Searches through GetPostByName with the given Title and replies in the same shape as the
        /// other listing methods.
        /// </summary>
        public async Task GetPostsByTitle(string Title)
        {
            IEnumerable<ViewPost> posts = new List<ViewPost>();
            string error = string.Empty;
            try
            {
                posts = await Admin.GetPostByName(Title);

            }
            catch 
            {

                error = "connection failed. please connect to internet";
                posts = null;
            }
            await Clients.Caller.Posts(posts,Admin.TotalPostDraft,Admin.TotalPublishPost,Admin.TotalPost,Url,error);
        }

        /// <summary>
        /// Deletes the given ids and replies through PostResult with the posts that DeletePost
        /// returns. On failure the reply carries an empty list rather than null, unlike the listing
        /// methods.
        /// </summary>
        public async Task DeleteAll(IEnumerable<string> PostIds)
        {
            IEnumerable<ViewPost> viewPosts = new List<ViewPost>();
            bool isSuccess = false;
            string error = string.Empty;
            try
            {
                viewPosts = await Admin.DeletePost(PostIds);
                isSuccess = true;
            }
            catch 
            {
                isSuccess = false;
                error = "connection field, check the  connection";
            }
            await Clients.Caller.PostResult(isSuccess, viewPosts,Admin.TotalPostDraft,Admin.TotalPublishPost,Admin.TotalPost,Url,error);
        }

        /// <summary>
        /// Single-id form of DeleteAll, using the DeletePost overload that takes one string. Its
        /// reply and failure handling are identical.
        /// </summary>
        public async Task Delete(string PostId)
        {
            IEnumerable<ViewPost> viewPosts = new List<ViewPost>();
            bool isSuccess = false;
            string error = string.Empty;
            try
            {
                viewPosts = await Admin.DeletePost(PostId);
                isSuccess = true;
            }
            catch
            {
                isSuccess = false;
                error = "connection field, check the  connection";
            }
            await Clients.Caller.PostResult(isSuccess, viewPosts,Admin.TotalPostDraft,Admin.TotalPublishPost,Admin.TotalPost,Url,error);
        }
        /// <summary>
        /// Unpublishes several posts, replying through PostResult in the same way as DeleteAll.
        /// </summary>
        public async Task UnpublishPosts(IEnumerable<string>PostIds)
        {
            IEnumerable<ViewPost> viewPosts = new List<ViewPost>();
            bool isSuccess = false;
            string error = string.Empty;
            try
            {
                viewPosts = await Admin.UnPublishPost(PostIds);
                isSuccess = true;
            }
            catch
            {
                isSuccess = false;
                error = "connection field, check the  connection";
            }
            await Clients.Caller.PostResult(isSuccess, viewPosts,Admin.TotalPostDraft,Admin.TotalPublishPost,Admin.TotalPost,Url,error);
        }
        /// <summary>
        /// Single-id form of UnpublishPosts.
        /// </summary>
        public async Task UnpublishPost(string  PostId)
        {
            IEnumerable<ViewPost> viewPosts = new List<ViewPost>();
            bool isSuccess = false;
            string error = string.Empty;
            try
            {
                viewPosts = await Admin.UnPublishPost(PostId);
                isSuccess = true;
            }
            catch
            {
                isSuccess = false;
                error = "connection field, check the  connection";
            }
            await Clients.Caller.PostResult(isSuccess, viewPosts,Admin.TotalPostDraft,Admin.TotalPublishPost,Admin.TotalPost,Url,error);
        }

        /// <summary>
        /// Applies one label, upper-cased, to several posts. A null LabelName makes ToUpper throw
        /// inside the try, so the caller sees a failed operation rather than an unhandled error.
        /// </summary>
        public async Task ApplyLabels(IEnumerable<string> PostId, string LabelName)
        {
            IEnumerable<ViewPost> viewPosts = new List<ViewPost>();
            bool isSuccess = false;
            string error = string.Empty;
            try
            {
                viewPosts = await Admin.ApplyLabel(PostId, LabelName.ToUpper());
                isSuccess = true;
            }
            catch
            {
                isSuccess = false;
                error = "connection field, check the  connection";
            }
            await Clients.Caller.PostResult(isSuccess, viewPosts, Admin.TotalPostDraft, Admin.TotalPublishPost, Admin.TotalPost, Url, error);
        }
        /// <summary>
        /// Single-post form of ApplyLabels, with the same upper-casing and failure reply.
        /// </summary>
        public async Task ApplyLabel(string PostId, string LabelName)
        {
            IEnumerable<ViewPost> viewPosts = new List<ViewPost>();
            bool isSuccess = false;
            string error = string.Empty;
            try
            {
                viewPosts = await Admin.ApplyLabel(PostId, LabelName.ToUpper());
                isSuccess = true;
            }
            catch
            {
                isSuccess = false;
                error = "connection field, check the  connection";
            }
            await Clients.Caller.PostResult(isSuccess, viewPosts, Admin.TotalPostDraft, Admin.TotalPublishPost, Admin.TotalPost, Url, error);
        }
    }
}
