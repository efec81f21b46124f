/*
 * Serves the signed-in back office of a blog. Each GET action writes a page title, and for form
 * pages a fresh antiforgery request token, into the shared widget memory cache that the views
 * read. It then renders a view, sometimes with a model fetched through IAdmin. POST actions take
 * theme archives, media files and a favicon, pass the streams to IAdmin or write them to disk, and
 * report the outcome as a string, bool or FileModel instead of letting exceptions escape. Each
 * time the controller is built, the constructor seeds the same cache with the configured keywords
 * and description.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Admin;
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.Extension;
using BloggerDotCore.Models;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;

namespace BloggerDotCore.Controllers
{
    /// <summary>
    /// Any signed-in Admin or Author may reach these actions. Where an action adds its own
    /// Authorize(Roles = "Admin"), both attributes must pass, so an Author alone is refused there.
    /// </summary>
    [Authorize(Roles = "Admin,Author")]
    public class AdminController : Controller
    {
        IHostEnvironment HostEnvironment;
        IConfiguration Configuration;
        /// <summary>
        /// The views read the titles, request tokens, widgets and layout that the actions write
        /// into this cache, so each write has to happen before View() is returned.
        /// </summary>
        HtmlTagHelper.IWidgetMemoryCache WidgetMemoryCache;
        IAdmin Admin;
        IAntiforgery Antiforgery;
        string SiteUrl
        {
            get
            {
                return this.Request.Scheme + "://" + this.Request.Host.ToUriComponent() + "/";
            }
        }
        /// <summary>
        /// A constructor cannot await, so the two cache writes block with Wait(). Keywords and
        /// description are therefore in the cache before any action on this controller runs.
        /// </summary>
        public AdminController(IConfiguration configuration, IAdmin adminTask,
            IHostEnvironment hostEnvironment, HtmlTagHelper.IWidgetMemoryCache widgetMemoryCache,
            Microsoft.AspNetCore.Antiforgery.IAntiforgery antiforgery)
        {
            Configuration = configuration;
            Admin = adminTask;
            HostEnvironment = hostEnvironment;
            WidgetMemoryCache = widgetMemoryCache;
            Antiforgery = antiforgery;
            WidgetMemoryCache.AddKeyword(Configuration["Keywords"].ToString()).Wait();
            WidgetMemoryCache.AddDescription(Configuration["Description"].ToString()).Wait();
            
        }
        /// <summary>
        /// GetAndStoreTokens creates the token pair and sets the cookie half on the response. The
        /// request half is put in the cache so the rendered page can send it back with its form or
        /// script posts. Call it in any action whose page later posts back, before the view is
        /// returned.
        /// </summary>
        void AddForgery()
        {
            var tokens = Antiforgery.GetAndStoreTokens(this.HttpContext);
  
            var requestToken = tokens.RequestToken;
            WidgetMemoryCache.AddToken(requestToken).Wait();
        }
        [Route("/admin")]
        public async Task<IActionResult> Index()
        {
            AddForgery();
            // Stores the current site root under BlogAddress each time the dashboard opens, so it
            // follows the host the admin actually used.
            await Configuration.Add("BlogAddress", SiteUrl);
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + "- Admin");
            // The dashboard reuses the Posts view rather than having a view of its own.
            return View("Posts");
        }
        [Route("/admin/newpost", Name = "newpost")]
        public async Task<IActionResult> NewPost()
        {

            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - New Post");
            AddForgery();
            return View();
        }
        [Route("/admin/updatepost/{title}/{id}")]
        public async Task<IActionResult> UpdatePost(string title, string Id)
        {
            // The route token {id} binds to the parameter Id because model binding matches names
            // case-insensitively.
            var post = await Admin?.GetPost(Id);
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Update Post");
            AddForgery();
            return View(post);
        }
        [Route("/admin/newpage", Name = "newpage")]
        public async Task<IActionResult> NewPage()
        {
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - New Page");
            AddForgery();
            return View();
        }
        [Route("/admin/updatepage/{title}/{id}")]
        public async Task<IActionResult> UpdatePage(string title, string id)
        {
            var page = await Admin?.GetPage(id);
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Update Page");
            AddForgery();
            return View(page);
        }
        [Route("/admin/posts")]
        public async Task<IActionResult> Posts()
        {
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Posts");
            return View();
        }
        [Route("/admin/pages")]
        public async Task<IActionResult> Pages()
        {
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Pages");
            return View();
        }
        [Route("/admin/messages")]
        public async Task<IActionResult> Messages()
        {
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Messages");
            return View();
        }
        [Route("/admin/readmail/{mailType}/{index}")]
        public async Task<IActionResult> ReadMail(string mailType, int index)
        {
            // mailType is turned into a mail status for the lookup, where index picks the message
            // within that status. The raw string is also put in ViewData so the view knows which
            // list the message came from.
            var mail = await Admin?.GetMessage(EmailService.GetMailStatus(mailType), index);
            ViewData["type"] = mailType;
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Read Message");
            return View(mail);
        }
        [Route("/admin/newmail")]
        public async Task<IActionResult> NewMail()
        {
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - New Message");
            AddForgery();
            return View();
        }
        [Authorize(Roles = "Admin")]
        [Route("/admin/themes", Name = "themes")]
        public async Task<IActionResult> Themes()
        {
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Themes");
            return View();
        }
        [Authorize(Roles = "Admin")]
        [Route("/admin/newtheme", Name = "newtheme")]
        public async Task<IActionResult> NewTheme()
        {
            AddForgery();
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - New Theme");
            return View();
        }
        [HttpPost]
        [Authorize(Roles = "Admin")]
        [Route("/admin/addtheme", Name = "addtheme")]
        public async Task<string> AddTheme([Bind("File")] UploadFile uploadFile)
        {
            string message = "";
            try
            {

                if (uploadFile != null)
                {
                    var file = uploadFile.File;

                    if (file!=null)
                    {
                        // file.Length is a long, so this rejects anything over int.MaxValue bytes
                        // before the stream is handed on.
                        if (file.Length <= int.MaxValue)
                        {
                            string extension = Path.GetExtension(file.FileName);
                            string name = Path.GetFileNameWithoutExtension(file.FileName);

                            // The extension test is case-sensitive and the name test is not.
                            // "dark.zip" is accepted, "dark.ZIP" is rejected for its extension,
                            // and "Admin.zip" is rejected for its name.
                            if (extension == ".zip" && !name.Equals("admin", StringComparison.OrdinalIgnoreCase))
                            {
                                using (var fileStream = file.OpenReadStream())
                                {                                 
                                    var fileName = file.FileName;
                                    // The stream is disposed when the using block ends, so
                                    // AddTemplate has to finish reading it before its task
                                    // completes.
                                    await Admin.AddTemplate(fileStream, fileName);                                    
                                    message = "success";
                                }
                            }
                            else
                            {
                                message = "your file extension must be in .zip and the file name must not equal to admin";
                            }
                        }
                        else
                        {
                            message = "file is to big, the maximum file to upload is 15GB";
                        }
                    }
                    else
                    {
                        message = "no file seleted";
                    }

                }
                else
                {
                    message = "no file seleted";
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;

            }
            return message;

        }
        [Route("/admin/applytheme")]
        [Authorize(Roles = "Admin")]
        public async Task<IActionResult> ApplyTheme()
        {
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Apply Theme");
            return View();
        }
        [Route("/admin/template")]
        [Authorize(Roles = "Admin")]
        public async Task<IActionResult> Template()
        {
            var template = await Admin.GetTemplate("error");
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Template");
            AddForgery();
            return View(template);
        }
        [Route("/admin/viewtheme/{name}")]
        [Authorize(Roles = "Admin")]
        public async Task<IActionResult> ViewTheme(string Name)
        {
            var template = await Admin.GetTheme(Name, "error");
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - View Theme");

            return View(template);
        }
        [Route("/admin/widgets/{position}")]
        [Authorize(Roles = "Admin")]
        public async Task<IActionResult> Widgets(string position)
        {
            // Every widget is loaded into the cache for the view. The position string itself
            // becomes the view's model, through the View(viewName, model) overload.
            IEnumerable<Widget> model = await Admin.GetWidget();

            await WidgetMemoryCache.AddWidgets(model);
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Widgets");
            return View("Widgets", position);
        }
        [Authorize(Roles = "Admin")]
        [Route("/admin/removewidget/{tagName}/{widgetIndex}")]
        public async Task<IActionResult> RemoveWidget(string TagName, int widgetIndex)
        {

            // Success and failure both redirect to the layout page, so a failed removal is not
            // reported to the caller.
            try
            {
                await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Remove Widget");
                await Admin.RemoveWidget(TagName, widgetIndex);


            }
            catch
            {
                return Redirect("/admin/layout");

            }
            return Redirect("/admin/layout");
        }
        [Authorize(Roles = "Admin")]
        [Route("/admin/addwidget/{position}/{tagname}/{widgetname}")]
        public async Task<IActionResult> AddWidget(string position, string tagname, string widgetname)
        {
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Add Widget");
            // Unlike RemoveWidget, nothing here catches exceptions, so a failure in AddWidget
            // surfaces as an error response instead of the redirect.
            await Admin.AddWidget(position, tagname, widgetname);
            return Redirect("/admin/layout");
        }
        [Authorize(Roles = "Admin")]
        [Route("/admin/layout")]
        public async Task<IActionResult> Layout()
        {
            // The layout is put in the cache rather than passed as a model, because the view reads
            // it from there.
            var layout = await Admin.GetLayout();
            await WidgetMemoryCache.AddLayout(layout);
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Layout");
            return View();
        }
       
        [Route("/admin/upload")]
        [HttpPost]
       
        public async Task<FileModel> Upload([Bind("File")] UploadFile uploadFile)
        {
            var newFile = new FileModel();

            try
            {

                if (uploadFile != null)
                {
                    var file = uploadFile.File;

                    if (file.Length > 0)
                    {
                        string extension = Path.GetExtension(file.FileName);
                        // Only the dot is removed: "photo.jpg" gives Extension "jpg" and FileName
                        // "photo".
                        newFile.Extension = extension.Replace(".", "");

                        string name = Path.GetFileNameWithoutExtension(file.FileName);
                        newFile.FileName = name;

                        using (var fileStream = file.OpenReadStream())
                        {


                            // A name containing "blob" in any case, anywhere in it, takes the
                            // random-name branch. So "myblob.jpg" is renamed just as a bare "blob"
                            // would be.
                            if (!file.FileName.Contains("blob", StringComparison.OrdinalIgnoreCase))
                            {

                                // The name that comes back is appended after SiteUrl's trailing
                                // slash to form the public path, and the file type is worked out
                                // from that full URL.
                                var fileName = await Admin.AddMediaFileName(fileStream, file.FileName, file.Length, null);

                                newFile.FilePath = SiteUrl + fileName;
                                newFile.Type = FileModel.FileType(SiteUrl + fileName);
                            }
                            else
                            {

                                // The extension comes from the content type. "image/png" gives
                                // "png". A content type with no slash throws here, which the catch
                                // turns into a null result.
                                string ext = file.ContentType.Split('/')[1];
                                newFile.Extension = ext;
                                // GetRandomFileName already returns a name with a dot in it, so
                                // the result has two dots, such as "abcd1234.xyz.png".
                                string randomName = Path.GetRandomFileName() + "." + ext;
                                var fileName = await Admin.AddMediaFileName(fileStream, randomName, file.Length, null);

                                newFile.FilePath = SiteUrl + fileName;
                                newFile.Type = FileModel.FileType(SiteUrl + fileName);
                            }
                        }
                    }
                }
            }
            catch
            {
                newFile = null;

            }
            return newFile;
        }
        [Route("/admin/remove")]
        [HttpPost]
        public async Task<bool> Remove([Bind("FileName")] UploadFile uploadFile)
        {
            bool isDone = true;
            try
            {
                if (!string.IsNullOrEmpty(uploadFile.FileName))
                {
                    await Admin.DeleteMedia(uploadFile.FileName);

                }
            }
            catch
            {
                isDone = false;
            }

            return isDone;
        }
        [Route("/admin/uploadfavicon")]
        [HttpPost]
        [IgnoreAntiforgeryToken]
        public Task<bool> UploadFavicon([Bind("File")] UploadFile uploadFile)
        {
            bool isDone = false;
            try
            {
                var file = uploadFile.File;
                if (file != null)
                {
                    // The name is fixed, so each upload replaces the one favicon file under
                    // wwwroot/ in the content root.
                    string fileName = "DS__favicon.png";
                    string path = Path.Combine(HostEnvironment.ContentRootPath, "wwwroot", fileName);

                    using (var fileStream = file.OpenReadStream())
                    {
                        using (var stream = new MemoryStream())
                        {
                            // The upload is fully buffered in memory before the file is opened.
                            // File.Create truncates any existing favicon before the bytes are
                            // written.
                            fileStream.CopyTo(stream);

                            using (FileStream fs = System.IO.File.Create(path))
                            {
                                fs.Write(stream.ToArray());
                                isDone = true;
                            }
                        }
                    }
                }
            }
            catch
            {
                isDone = false;
            }



            return Task.FromResult(isDone);
        }

        [Route("/admin/settings")]
        [Authorize(Roles = "Admin")]
        public async Task<IActionResult> Settings()
        {
            AddForgery();
            // The settings object from configuration is passed straight through as the view model.
            var settings = Configuration.Settings;
            
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Settings");
            return View(settings);
        }

        [Route("/admin/comments")]
        public async Task<IActionResult> Comments()
        {
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Comments");
            return View();
        }
        [Route("/admin/media")]
        public async Task<IActionResult> Media()
        {

            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Media");
            return View();
        }
        [Route("/admin/addmedia", Name = "addmedia")]
        public async Task<IActionResult> AddMedia()
        {

            AddForgery();
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Add Media");
            return View();
        }
        [HttpPost]
        [Route("/admin/addmedia", Name = "addmedia")]
        public async Task<string> AddMedia(AddMedia addMedia)
        {

            // Sets the page title even though this POST returns plain text and renders no view.
            await WidgetMemoryCache.AddTitle(Configuration["Title"].ToString() + " - Add Media");
            string message = "";

            try
            {
                if (addMedia != null)
                {
                    // If Files is null, Count() throws and the caught exception's message is
                    // returned instead of "no file seleted".
                    if (addMedia.Files.Count() > 0)
                    {
                        foreach (var file in addMedia.Files)
                        {
                            string fileName = file.FileName;
                            using Stream stream = file.OpenReadStream();
                            // Metadata is attached only when album, artist and release date are
                            // all present. The same FileMeta values, including the poster, are
                            // applied to every file in the batch.
                            if (!string.IsNullOrEmpty(addMedia.Album) &&
                                !string.IsNullOrEmpty(addMedia.Artist)
                                && !string.IsNullOrEmpty(addMedia.ReleasedDate))
                            {

                                FileMeta fileMeta = new FileMeta();
                                fileMeta.Album = addMedia.Album;
                                fileMeta.Artist = addMedia.Artist;
                                // DateTime.Parse uses the server's current culture and throws
                                // FormatException on text it cannot read. The catch below returns
                                // that message, after any earlier files in the loop have already
                                // been stored.
                                fileMeta.ReleaseDate = DateTime.Parse(addMedia.ReleasedDate);
                                fileMeta.FileType = FileModel.FileType(fileName);

                                // The poster is optional and is taken only when its own file name
                                // classifies as "Image". It is stored as a base64 string instead
                                // of a separate file.
                                if (addMedia.File != null && FileModel.FileType(addMedia.File.FileName) == "Image")
                                {
                                    using Stream poster = addMedia.File.OpenReadStream();
                                    fileMeta.Poster = ImageExtension.ConvertToImageBase64(ImageExtension.GetByteImage(poster));

                                }

                                await Admin.AddMedia(stream, fileName, file.Length, fileMeta);
                            }
                            else
                            {

                                await Admin.AddMedia(stream, fileName, file.Length, null);
                            }
                        }
                        // Reached only after every file is stored. An exception partway through
                        // skips this line and leaves earlier files in place.
                        message = "success";
                    }
                    else
                    {
                        message = "no file seleted";
                    }

                }
                else
                {
                    message = "no file seleted";
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;

            }
            return message;

        }
        /// <summary>
        /// Unlike the other pages, this action sets no title in the cache and issues no antiforgery
        /// token.
        /// </summary>
        public Task<IActionResult> Users()
        {
            return Task.FromResult<IActionResult>(View());
        }


    }
}
