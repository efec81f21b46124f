/*
 * Serves the public blog pages, several anonymous form and JSON endpoints, and media upload and
 * removal. Every page action first calls LoadData, which caches published posts and pages and
 * issues a fresh antiforgery request token. It then writes the page's own data and site metadata
 * from configuration into the shared widget cache and renders a view with no model. Any exception
 * in a page action becomes a redirect to /home/error. The /mobile routes return client data as
 * JSON with no error handling, and upload and removal pass the work to the admin service.
 */
using Client;
using LordetixTechnologies.BloggerDotCore;
using HtmlTagHelper;
using System.IO;
using System.Collections.Generic;
using System.Net.Mail;
using System.Threading.Tasks;
using BloggerDotCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using System.Web;
using System.Linq;
using System.Text.Json;
using LordetixTechnologies.Extension;
using Admin;
using LordetixTechnologies.BloggerDotCore.Service;

namespace BloggerDotCore.Controllers
{
    [Authorize(Policy = "HomePolicy")]
    [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
    public class HomeController : Controller
    {
        /// <summary>
        /// Source of the "Keywords", "Title" and "Description" strings. A missing key yields null,
        /// so the ToString call throws and the action falls into its catch.
        /// </summary>
        private IConfiguration Configuration;
        private IClient Client;
        /// <summary>
        /// Shared store that every action fills before rendering: post and page data, the request
        /// token, pagination, post body and page metadata.
        /// </summary>
        private IWidgetMemoryCache WidgetMemoryCache;
        private Microsoft.AspNetCore.Antiforgery.IAntiforgery Antiforgery;
        private IAdmin Admin;

        private string SiteUrl
        {
            get
            {
                return Request.Scheme + "://" + Request.Host.ToUriComponent() + "/";
            }
        }
        /// <summary>
        /// Dependencies are stored as given, with no null checks.
        /// </summary>
        public HomeController(IConfiguration configuration, IClient client, IWidgetMemoryCache widgetMemoryCache, Microsoft.AspNetCore.Antiforgery.IAntiforgery antiforgery, IAdmin admin)
        {
            Configuration = configuration;
            Client = client;
            WidgetMemoryCache = widgetMemoryCache;

            Antiforgery = antiforgery;
            Admin = admin;
        }

        /// <summary>
        /// GetAndStoreTokens creates the token pair and puts the cookie token on the response, so
        /// this has to run before the response starts. Callers do that by invoking it before they
        /// return a view, a redirect or a string. Only the request token goes into the cache, and
        /// Wait blocks until the cache has stored it.
        /// </summary>
        private void AddForgery()
        {
            var ForgeryTokenSet = Antiforgery.GetAndStoreTokens(HttpContext);
            var requestToken = ForgeryTokenSet.RequestToken;
            WidgetMemoryCache.AddToken(requestToken).Wait();
        }

        /// <summary>
        /// Common first step of every page action: 150 is passed for both published posts and
        /// published pages. Post data is cached before page data, and the token refresh comes last.
        /// </summary>
        private async Task LoadData()
        {
            var PostData = await Client?.GetPublishPosts(150);
            var PageData = await Client?.GetPublishPages(150);
            await WidgetMemoryCache.AddPostData(PostData);
            await WidgetMemoryCache.AddPageData(PageData);
            AddForgery();

        }

        [Route("/")]
        public async Task<IActionResult> Index()
        {
            try
            {
                await LoadData();

                await WidgetMemoryCache.AddKeyword(Configuration["Keywords"].ToString());
                await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString());
                await WidgetMemoryCache.AddDescription(Configuration["Description"].ToString());
                await WidgetMemoryCache.AddUserName(User?.Identity.Name);

                // Reads back the post list that LoadData has just cached, so the home page body is
                // exactly those published posts.
                var postBody = WidgetMemoryCache.GetPostData().Result;

                await WidgetMemoryCache.AddPostBody(postBody);

                return View();
            }
            catch
            {
                return Redirect("/home/error");
            }
        }

        /// <summary>
        /// Search from the home page. Only Title is bound. Results are rendered with the Category
        /// view, so they share the label listing layout.
        /// </summary>
        [HttpPost]
        [Route("/")]
        public async Task<IActionResult> Index([Bind("Title")] Search search)
        {
            try
            {
                await LoadData();

                // GetPageNumber covers every non-draft item, and only its first 15 entries are
                // kept for the pager.
                var _PageNumber = await Client?.GetPageNumber(30, x => x.Post.IsDraft == false);
                var Pagination = _PageNumber.Take(15);

                var _postBody = await Client?.SearchPost(search.Title);

                // Search results are capped at 30, the same figure passed to GetPageNumber.
                var postBody = _postBody.Take(30);

                await WidgetMemoryCache.AddPagination(Pagination);
                await WidgetMemoryCache.AddPostBody(postBody);

                await WidgetMemoryCache.AddKeyword(Configuration["Keywords"].ToString());
                await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString());
                await WidgetMemoryCache.AddDescription(Configuration["Description"].ToString());
                await WidgetMemoryCache.AddUserName(User?.Identity.Name);

                return View("Category");
            }
            catch
            {
                return Redirect("/home/error");
            }
        }

        /// <summary>
        /// Label listing. The page count predicate matches labelName with OrdinalIgnoreCase, so
        /// "CSharp" and "csharp" count the same items. GetPostByLabel receives labelName unchanged.
        /// </summary>
        [Route("/label/{labelName}")]
        public async Task<IActionResult> Category(string labelName)
        {
            try
            {
                await LoadData();

                var pageNumber = await Client?.GetPageNumber(30, x => x.Post.IsDraft == false && x.Name.Equals(labelName, System.StringComparison.OrdinalIgnoreCase));
                var Pagination = pageNumber.Take(15);

                var postBody = await Client?.GetPostByLabel(labelName, 30);
                await WidgetMemoryCache.AddPagination(Pagination);
                await WidgetMemoryCache.AddPostBody(postBody);
                await WidgetMemoryCache.AddLabelName(labelName);

                await WidgetMemoryCache.AddKeyword(Configuration["Keywords"].ToString());
                await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString());
                await WidgetMemoryCache.AddDescription(Configuration["Description"].ToString());
                await WidgetMemoryCache.AddUserName(User?.Identity.Name);

                return View();

            }
            catch
            {
                return Redirect("/home/error");
            }

        }

        /// <summary>
        /// Single post view. The route values labelName, postTitle and postId bind to the
        /// differently cased parameters because route binding ignores case. A literal segment
        /// outranks a parameter, so a URL whose middle segment is "page" goes to Pagination instead
        /// of here.
        /// </summary>
        [Route("/{labelName}/{postTitle}/{postId}")]
        public async Task<IActionResult> Label(string LabelName, string PostTitle, string postId)
        {
            try
            {
                await LoadData();

                var label = await Client.GetPost(LabelName, postId);

                // Comments are fetched twice: once here only to count them, and again below for
                // the data that is cached.
                var commentCount = (await Client.GetComments(postId)).Count();
                var commentData = await Client.GetComments(postId);

                await WidgetMemoryCache.AddLabelName(LabelName);
                await WidgetMemoryCache.AddLabel(label);
                await WidgetMemoryCache.AddPostId(postId);
                await WidgetMemoryCache.AddCommentData(commentData);

                // For a post, the post title becomes both the keyword and the description in place
                // of the configured site values.
                await WidgetMemoryCache.AddKeyword(PostTitle);
                await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString());
                await WidgetMemoryCache.AddDescription(PostTitle);
                await WidgetMemoryCache.AddUserName(User?.Identity.Name);
                await WidgetMemoryCache.AddCommentCount(commentCount);

                return View();
            }
            catch
            {
                return Redirect("/home/error");
            }
        }

        /// <summary>
        /// Paged label listing. If index is not an integer, binding leaves it at 0.
        /// </summary>
        [Route("/{labelName}/page/{index}")]
        public async Task<IActionResult> Pagination(string labelName, int index)
        {
            try
            {
                await LoadData();

                var _Pagination = await Client?.GetPageNumber(30, x => x.Post.IsDraft == false && x.Name.Equals(labelName, System.StringComparison.OrdinalIgnoreCase));
                // Asks for the batch of 30 non-draft posts at position index, using the same
                // case-insensitive label filter as the page count.
                var postBody = await Client?.NextPost(index, 30, x => x.Post.IsDraft == false && x.Name.Equals(labelName, System.StringComparison.OrdinalIgnoreCase));
                // Other actions keep the first 15 page numbers; this one hands 15, the current
                // index and the full page list to Models.Pagination.Range to choose which numbers
                // to show.
                IEnumerable<int> Pagination = Models.Pagination.Range(15, index, _Pagination);

                await WidgetMemoryCache.AddPagination(Pagination);
                await WidgetMemoryCache.AddPostBody(postBody);
                await WidgetMemoryCache.AddLabelName(labelName);

                await WidgetMemoryCache.AddKeyword(Configuration["Keywords"].ToString());
                await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString());
                await WidgetMemoryCache.AddDescription(Configuration["Description"].ToString());
                await WidgetMemoryCache.AddUserName(User?.Identity.Name);
                return View("Category");
            }
            catch (System.Exception)
            {
                return Redirect("/home/error");
            }

        }

        /// <summary>
        /// Static page view. Only PageId is used for the lookup, while PageName becomes the keyword
        /// and the description.
        /// </summary>
        [Route("/page/{pageName}/{pageId}")]
        public async Task<IActionResult> Page(string PageName, string PageId)
        {
            try
            {
                await LoadData();

                var page = await Client?.GetPage(PageId);
                await WidgetMemoryCache.AddPage(page);

                await WidgetMemoryCache.AddKeyword(PageName);
                await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString());
                await WidgetMemoryCache.AddDescription(PageName);
                await WidgetMemoryCache.AddUserName(User?.Identity.Name);

                return View();
            }
            catch
            {
                return Redirect("/home/error");
            }
        }

        /// <summary>
        /// Search within one label. SearchPost receives the label as a second argument, results are
        /// capped at 30 and the Category view is rendered.
        /// </summary>
        [HttpPost]
        [Route("/label/{labelName}")]
        public async Task<IActionResult> Category(string labelName, [Bind("Title")] Search search)
        {
            try
            {
                await LoadData();

                var pageNumber = await Client?.GetPageNumber(30, x => x.Post.IsDraft == false && x.Name.Equals(labelName, System.StringComparison.OrdinalIgnoreCase));
                var Pagination = pageNumber.Take(15);

                var _postBody = await Client?.SearchPost(search.Title, labelName);
                var postBody = _postBody.Take(30);
                await WidgetMemoryCache.AddPostBody(postBody);
                await WidgetMemoryCache.AddLabelName(labelName);

                await WidgetMemoryCache.AddPagination(Pagination);

                await WidgetMemoryCache.AddKeyword(Configuration["Keywords"].ToString());
                await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString());
                await WidgetMemoryCache.AddDescription(Configuration["Description"].ToString());
                await WidgetMemoryCache.AddUserName(User?.Identity.Name);
                return View();
            }
            catch
            {
                return Redirect("/home/error");
            }
        }

        /// <summary>
        /// AllowAnonymous overrides the class-level HomePolicy. The caller gets the plain text
        /// "success" or "failed. please retry", and any exception from the client is turned into
        /// the failure text.
        /// </summary>
        [HttpPost]
        [Route("/home/contactus")]
        [AllowAnonymous]
        public async Task<string> ContactUs([Bind("Email", "Subject", "Message")] ContactUs contactUs)
        {
            string Result = string.Empty;
            try
            {
                await Client.ContactUs(contactUs.Email, contactUs.Subject, contactUs.Message);
                // The token is refreshed only after the message call succeeds, because an
                // exception skips this line.
                AddForgery();
                Result = "success";
            }
            catch
            {
                Result = "failed. please retry";
            }
            return Result;
        }

        /// <summary>
        /// Follows the same pattern as ContactUs: a plain text result, and a token refresh only on
        /// success.
        /// </summary>
        [HttpPost]
        [Route("/home/subscribe")]
        [AllowAnonymous]
        public async Task<string> Subscribe([Bind("Email")] Subscribe subscribe)
        {
            string Result = string.Empty;
            try
            {
                await Client.Subscribe(subscribe.Email);
                AddForgery();
                Result = "success";
            }
            catch
            {
                Result = "failed. please retry";
            }
            return Result;
        }

        /// <summary>
        /// Saves the comment and then redirects back to the post's page. It uses the route shape
        /// label/title/id that Label expects.
        /// </summary>
        [HttpPost]
        [Route("/home/postcomment")]
        [AllowAnonymous]
        public async Task<IActionResult> PostComment([Bind("PostId", "Name", "Content")] PostComment postComment)
        {
            try
            {
                await Client?.PostComment(postComment.Name, postComment.Content, postComment.PostId);

                // The post is looked up by id alone to get the label name and title needed for the
                // redirect.
                var label = await Client.GetPost(postComment.PostId);
                AddForgery();

                // Each segment is escaped separately, so a "/" or "#" inside a label name or title
                // cannot create extra path segments. For example, "C# Tips" becomes "C%23%20Tips".
                // The title first passes through StringLength(50).
                return Redirect(HttpUtility.UrlPathEncode("/" + System.Uri.EscapeDataString(label.Name) + "/" + System.Uri.EscapeDataString(label.Post.Title.StringLength(50)) + "/" + postComment.PostId));
            }
            catch
            {
                return Redirect("/home/error");
            }
        }

        /// <summary>
        /// count is optional in the route. When it is omitted it binds to 0, and GetPublishPosts
        /// receives 0.
        /// </summary>
        [AllowAnonymous]
        [Route("/mobile/getmobile/{count?}/posts")]
        public async Task<IActionResult> GetMobilePosts(int count)
        {
            var postData = await Client.GetPublishPosts(count);
            return Json(postData);
        }

        [AllowAnonymous]
        [Route("/mobile/getmobile/{count?}/pages")]
        public async Task<IActionResult> GetMobilePages(int count)
        {
            var postData = await Client.GetPublishPages(count);
            return Json(postData);
        }

        /// <summary>
        /// Take(count) gives an empty array when count is 0 (including when it is omitted) or
        /// negative.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("/mobile/getmobile/{count?}/searchpost")]
        public async Task<IActionResult> GetMobilePostSearch([Bind( "Title")] Search search, int count)
        {
            var postData = await Client?.SearchPost(search.Title);
            return Json(postData.Take(count));
        }

        /// <summary>
        /// Unlike PostComment, this does no post lookup and no token refresh. It answers JSON true
        /// once the client call returns.
        /// </summary>
        [HttpPost]
        [Route("/mobile/postcomment")]
        [AllowAnonymous]
        public async Task<IActionResult> PostMobileComment([Bind("PostId", "Name", "Content")] PostComment postComment)
        {
            await Client?.PostComment(postComment.Name, postComment.Content, postComment.PostId);

            return Json(true);
        }

        /// <summary>
        /// When postId is omitted from the route, GetComments receives null.
        /// </summary>
        [AllowAnonymous]
        [Route("/mobile/getmobile/{postId?}/comments")]
        public async Task<IActionResult> GetMobileComments(string postId)
        {
            var comments = await Client.GetComments(postId);
            return Json(comments);
        }



        /// <summary>
        /// Has no AllowAnonymous, so the class-level HomePolicy applies.
        /// </summary>
        public IActionResult Privacy()
        {
            return View();
        }

        /// <summary>
        /// Target of every catch redirect in the page actions. It repeats the class's no-store
        /// cache settings.
        /// </summary>
        [Route("/home/error")]
        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            return View();
        }

        /// <summary>
        /// Must satisfy CustomPagePolicy as well as the class-level HomePolicy. The literal routes
        /// "/" and "/home/error" outrank this single-segment pattern.
        /// </summary>
        [Authorize(Policy = "CustomPagePolicy")]
        [Route("/{fileName}")]
        public async Task<IActionResult> CustomView(string fileName)
        {
            try
            {
                // The custom view is applied, with a blocking wait, before any data is loaded.
                Client.ApplyCustomView(fileName).Wait();

                await LoadData();

                var _PageNumber = await Client?.GetPageNumber(30, x => x.Post.IsDraft == false);
                // The pager here keeps 20 page numbers, not 15.
                var Pagination = _PageNumber.Take(20);

                // Fetches a fresh set of 150 published posts instead of reading back the set that
                // LoadData cached.
                var postBody = await Client?.GetPublishPosts(150);

                await WidgetMemoryCache.AddPagination(Pagination);
                await WidgetMemoryCache.AddPostBody(postBody);

                await WidgetMemoryCache.AddKeyword(Configuration["Keywords"].ToString());
                await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString());
                await WidgetMemoryCache.AddDescription(Configuration["Description"].ToString());
                await WidgetMemoryCache.AddUserName(User?.Identity.Name);

                return View("CustomView");

            }
            catch
            {
                return Redirect("/home/error");
            }
        }

        /// <summary>
        /// Same flow as CustomView, with DordPagePolicy, ApplyDordView, the DordView view and a
        /// 15-entry pager.
        /// </summary>
        [Authorize(Policy = "DordPagePolicy")]
        [Route("/dord/{fileName}")]
        public async Task<IActionResult> DordView(string fileName)
        {
            try
            {
                Client.ApplyDordView(fileName).Wait();

                await LoadData();

                var _PageNumber = await Client?.GetPageNumber(30, x => x.Post.IsDraft == false);
                var Pagination = _PageNumber.Take(15);

                var postBody = await Client?.GetPublishPosts(150);

                await WidgetMemoryCache.AddPagination(Pagination);
                await WidgetMemoryCache.AddPostBody(postBody);

                await WidgetMemoryCache.AddKeyword(Configuration["Keywords"].ToString());
                await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString());
                await WidgetMemoryCache.AddDescription(Configuration["Description"].ToString());
                await WidgetMemoryCache.AddUserName(User?.Identity.Name);

                return View("DordView");

            }
            catch
            {
                return Redirect("/home/error");
            }
        }

        [HttpPost]
        [Route("/home/uploadfile")]
        public async Task<string> Upload(AddMedia addMedia)
        {
            // The title is set before the try, so it is cached even when the upload fails.
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Add Media");
            string Result = "";
            try
            {
                if (addMedia != null)
                {
                    if (addMedia.Files.Count() > 0)
                    {
                        foreach (var file in addMedia.Files)
                        {
                            // Backslashes become slashes so GetFileName strips Windows-style
                            // folders on any OS. For example, "C:\music\song.mp3" becomes
                            // "song.mp3". Names that end up empty are skipped.
                            var filename = Path.GetFileName(file.FileName.Replace('\\', '/'));
                            if (string.IsNullOrEmpty(filename))
                            {
                                continue;
                            }
                            using Stream stream = file.OpenReadStream();

                            // Metadata is built only when Album, Artist and ReleasedDate are all
                            // non-empty. DateTime.Parse uses the current culture and throws on
                            // text it cannot read, and the exception message then becomes the
                            // result.
                            if (!string.IsNullOrEmpty(addMedia.Album) && !string.IsNullOrEmpty(addMedia.Artist) && !string.IsNullOrEmpty(addMedia.ReleasedDate))
                            {
                                FileMeta fileMeta = new FileMeta()
                                {
                                    Album = addMedia.Album,
                                    Artist = addMedia.Artist,
                                    ReleaseDate = System.DateTime.Parse(addMedia.ReleasedDate),
                                    FileType = FileModel.FileType(filename),
                                };

                                // The poster comes from the single addMedia.File, so every
                                // uploaded file in the batch gets the same poster. It is reopened
                                // for each file.
                                if (addMedia.File != null && FileModel.FileType(addMedia.File.FileName) == "Image")
                                {
                                    using Stream poster = addMedia.File.OpenReadStream();
                                    fileMeta.Poster = ImageExtension.ConvertToImageBase64(poster.GetByteImage());
                                }

                                await Admin.AddMedia(stream, filename, file.Length, fileMeta);
                            }
                            else
                            {
                                await Admin.AddMedia(stream, filename, file.Length, null);
                            }


                        }
                        // Reported even when every file was skipped for an empty name. If a later
                        // file throws, files already added stay added.
                        Result = "success";
                    }
                    else
                    {
                        // This message text is returned to the caller exactly as written.
                        Result = "no file seleted";
                    }



                }
                else
                {
                    Result = "no file seleted";
                }

            }
            catch (System.Exception e)
            {

                Result = e.Message;
            }
            return Result;
        }

        [HttpPost]
        [Route("/home/removefile")]
        public async Task<string> Remove([Bind("FileName")] UploadFile uploadFile)
        {
            string Result = string.Empty;
            try
            {
                // An empty FileName returns an empty string, not a message.
                if (!string.IsNullOrEmpty(uploadFile.FileName))
                {
                    await Admin.DeleteMedia(uploadFile.FileName);
                    Result = "success";
                }
            }
            catch (System.Exception e)
            {
                Result = e.Message;
            }

            return Result;
        }
    }
}
