/*
 * Carries out the admin area's work on posts, pages, comments, messages, media files, themes and
 * widgets, mostly through the shared Database context. Posts, pages and comments follow one shape:
 * thin public methods pass a filter to a private loader. The loader pulls the whole table into
 * memory, applies the filter there, sorts newest first and projects to a view model. Bulk deletes,
 * unpublishes and label changes save first and then return the full refreshed list. Media lives as
 * files under wwwroot/media with optional sidecar meta files, and theme calls go straight to the
 * template service. The widget layout is cached in memory and dropped whenever a widget is added
 * or removed.
 */
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.BloggerDotCore.Data;
using LordetixTechnologies.BloggerDotCore.Interface;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Admin
{
    public class AdminTask : IAdmin
    {
        /// <summary>
        /// The positions of the site layout that widgets are placed in.
        /// </summary>
        public static readonly string[] Positions = { "Header", "Sidebar", "Footer" };
        /// <summary>
        /// Memory-cache key under which GetLayout stores the layout; AddWidget and RemoveWidget
        /// remove it so the next read rebuilds it.
        /// </summary>
        private const string LayoutKey = "Layout";
        /// <summary>
        /// Suffix of the sidecar file holding a media file's serialized FileMeta; Files hides names
        /// ending with it, and DeleteMedia removes it with its file.
        /// </summary>
        private const string MetaExtension = ".meta.json";
        private readonly Database Database;
        private readonly IConfiguration Configuration;
        private readonly ITemplateService TemplateService;
        private readonly IMemoryCacheData MemoryCacheData;
        /// <summary>
        /// Absolute media folder, fixed at construction; every media method resolves file names
        /// against it.
        /// </summary>
        private readonly string MediaPath;

        public AdminTask(Database database, IConfiguration configuration, ITemplateService templateService, IMemoryCacheData memoryCacheData, IHostEnvironment hostEnvironment)
        {
            Database = database;
            Configuration = configuration;
            TemplateService = templateService;
            MemoryCacheData = memoryCacheData;
            MediaPath = Path.Combine(hostEnvironment.ContentRootPath, "wwwroot", "media");
        }

        #region posts
        public Task PublishPost(string label, string title, string content, string author) => AddPost(label, title, content, author, false);

        public Task SavePost(string label, string title, string content, string author) => AddPost(label, title, content, author, true);

        /// <summary>
        /// The post is stored only through its Label: adding the label with the new Post attached
        /// lets one save insert both rows. This matters because Posts reads posts through Labels,
        /// so a post without a label row would never be listed.
        /// </summary>
        private async Task AddPost(string label, string title, string content, string author, bool isDraft)
        {
            var post = new Post { Title = title, Content = content, Author = author, IsDraft = isDraft };
            Database.Labels.Add(new Label { Name = label, Post = post });
            await Database.SaveChangesAsync();
        }

        public async Task UpdatePost(string id, string label, string title, string content, string author, bool isDraft)
        {
            // FirstAsync throws when no label links to the id; the post is loaded with the label
            // so both rows change in one save.
            var item = await Database.Labels.Include(x => x.Post).FirstAsync(x => x.PostId == id);
            item.Name = label;
            item.Post.Title = title;
            item.Post.Content = content;
            item.Post.Author = author;
            item.Post.IsDraft = isDraft;
            await Database.SaveChangesAsync();
        }

        /// <summary>
        /// The filter is a Func and runs after ToListAsync, so any .NET call works in it, but every
        /// call reads the whole label and post tables. Posts are found through their label rows, so
        /// a post with no label is never returned.
        /// </summary>
        private async Task<IEnumerable<ViewPost>> Posts(Func<Label, bool> predicate)
        {
            var labels = await Database.Labels.Include(x => x.Post).ToListAsync();
            // ToList materialises the projection, so callers get a fixed list rather than a query
            // that would run again on each enumeration.
            return labels.Where(predicate).OrderByDescending(x => x.Post.DateTime).Select(x => new ViewPost
            {
                Id = x.PostId,
                Title = x.Post.Title,
                Content = x.Post.Content,
                Author = x.Post.Author,
                Label = x.Name,
                IsDraft = x.Post.IsDraft,
                DateTime = x.Post.DateTime
            }).ToList();
        }

        public Task<IEnumerable<ViewPost>> GetPublishPost() => Posts(x => !x.Post.IsDraft);

        public Task<IEnumerable<ViewPost>> GetUnPublishPost() => Posts(x => x.Post.IsDraft);

        public Task<IEnumerable<ViewPost>> GetAllPost() => Posts(x => true);

        /// <summary>
        /// DateTime.Parse runs once per label and throws FormatException for text it cannot read;
        /// only the calendar day is compared, so any time on the parsed day matches.
        /// </summary>
        public Task<IEnumerable<ViewPost>> GetPostByDate(string date) => Posts(x => x.Post.DateTime.Date == DateTime.Parse(date).Date);

        public Task<IEnumerable<ViewPost>> GetPostByName(string title) => Posts(x => x.Post.Title.Contains(title, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// First throws InvalidOperationException when no post has this id.
        /// </summary>
        public async Task<ViewPost> GetPost(string id) => (await Posts(x => x.PostId == id)).First();

        public Task<IEnumerable<ViewPost>> DeletePost(string id) => DeletePost(new[] { id });

        public async Task<IEnumerable<ViewPost>> DeletePost(IEnumerable<string> ids)
        {
            // Removing a post also removes its label and comments through the cascade
            // relationships set in Database.OnModelCreating; ids that match nothing are ignored.
            Database.Posts.RemoveRange(Database.Posts.Where(x => ids.Contains(x.Id)));
            await Database.SaveChangesAsync();
            return await GetAllPost();
        }

        public Task<IEnumerable<ViewPost>> UnPublishPost(string id) => UnPublishPost(new[] { id });

        public async Task<IEnumerable<ViewPost>> UnPublishPost(IEnumerable<string> ids)
        {
            // ForEachAsync loads the matching posts as tracked entities and sets IsDraft, and the
            // following save writes the change; posts already in draft are unaffected.
            await Database.Posts.Where(x => ids.Contains(x.Id)).ForEachAsync(x => x.IsDraft = true);
            await Database.SaveChangesAsync();
            return await GetAllPost();
        }

        public Task<IEnumerable<ViewPost>> ApplyLabel(string id, string label) => ApplyLabel(new[] { id }, label);

        public async Task<IEnumerable<ViewPost>> ApplyLabel(IEnumerable<string> ids, string label)
        {
            // Changes the Name of every label row linked to a listed post rather than adding a new
            // label row.
            await Database.Labels.Where(x => ids.Contains(x.PostId)).ForEachAsync(x => x.Name = label);
            await Database.SaveChangesAsync();
            return await GetAllPost();
        }

        /// <summary>
        /// Each read runs a synchronous count query on the Posts table itself, so a post without a
        /// label row is counted here although the lists skip it.
        /// </summary>
        public int TotalPost => Database.Posts.Count();
        public int TotalPublishPost => Database.Posts.Count(x => !x.IsDraft);
        public int TotalPostDraft => Database.Posts.Count(x => x.IsDraft);
        #endregion

        #region pages
        public Task PublishPage(string title, string content) => AddPage(title, content, false);

        public Task SavePage(string title, string content) => AddPage(title, content, true);

        /// <summary>
        /// Pages stand alone with no label, so they are added directly.
        /// </summary>
        private async Task AddPage(string title, string content, bool isDraft)
        {
            Database.Pages.Add(new Page { Title = title, Content = content, IsDraft = isDraft });
            await Database.SaveChangesAsync();
        }

        public async Task UpdatePage(string id, string title, string content, bool isDraft)
        {
            // FirstAsync throws when no page has this id.
            var page = await Database.Pages.FirstAsync(x => x.Id == id);
            page.Title = title;
            page.Content = content;
            page.IsDraft = isDraft;
            await Database.SaveChangesAsync();
        }

        /// <summary>
        /// Same pattern as Posts: the whole Pages table is loaded, filtered in memory, and sorted
        /// newest first.
        /// </summary>
        private async Task<IEnumerable<ViewPage>> Pages(Func<Page, bool> predicate)
        {
            var pages = await Database.Pages.ToListAsync();
            return pages.Where(predicate).OrderByDescending(x => x.DateTime).Select(x => new ViewPage
            {
                Id = x.Id,
                Title = x.Title,
                Content = x.Content,
                IsDraft = x.IsDraft,
                DateTime = x.DateTime
            }).ToList();
        }

        public Task<IEnumerable<ViewPage>> GetPublishPage() => Pages(x => !x.IsDraft);

        public Task<IEnumerable<ViewPage>> GetUnPublishPage() => Pages(x => x.IsDraft);

        public Task<IEnumerable<ViewPage>> GetAllPage() => Pages(x => true);

        public Task<IEnumerable<ViewPage>> GetPageByName(string title) => Pages(x => x.Title.Contains(title, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// First throws InvalidOperationException when no page has this id.
        /// </summary>
        public async Task<ViewPage> GetPage(string id) => (await Pages(x => x.Id == id)).First();

        public Task<IEnumerable<ViewPage>> DeletePage(string id) => DeletePage(new[] { id });

        public async Task<IEnumerable<ViewPage>> DeletePage(IEnumerable<string> ids)
        {
            Database.Pages.RemoveRange(Database.Pages.Where(x => ids.Contains(x.Id)));
            await Database.SaveChangesAsync();
            return await GetAllPage();
        }

        public Task<IEnumerable<ViewPage>> UnPublishPage(string id) => UnPublishPage(new[] { id });

        public async Task<IEnumerable<ViewPage>> UnPublishPage(IEnumerable<string> ids)
        {
            // Matching pages are loaded tracked and set to draft; ids that match nothing are
            // ignored.
            await Database.Pages.Where(x => ids.Contains(x.Id)).ForEachAsync(x => x.IsDraft = true);
            await Database.SaveChangesAsync();
            return await GetAllPage();
        }

        /// <summary>
        /// Counted by a synchronous query each time the property is read.
        /// </summary>
        public int TotalPage => Database.Pages.Count();
        public int TotalPublishPage => Database.Pages.Count(x => !x.IsDraft);
        public int TotalPageDraft => Database.Pages.Count(x => x.IsDraft);
        #endregion

        #region comments
        /// <summary>
        /// Returns every comment afterwards, not just the comments on this post.
        /// </summary>
        public async Task<IEnumerable<ViewComment>> AddComment(string postId, string name, string message)
        {
            Database.Comments.Add(new Comment { PostId = postId, Name = name, Message = message });
            await Database.SaveChangesAsync();
            return await GetComments();
        }

        /// <summary>
        /// Loads all comments and a map from every post id to its title, so each comment gets its
        /// post title without a join. GetValueOrDefault gives a null PostTitle when the post id is
        /// not in the map.
        /// </summary>
        private async Task<IEnumerable<ViewComment>> Comments(Func<Comment, bool> predicate)
        {
            var comments = await Database.Comments.ToListAsync();
            var titles = await Database.Posts.ToDictionaryAsync(x => x.Id, x => x.Title);
            return comments.Where(predicate).OrderByDescending(x => x.DateTime).Select(x => new ViewComment
            {
                Id = x.Id,
                PostId = x.PostId,
                PostTitle = titles.GetValueOrDefault(x.PostId),
                Name = x.Name,
                Message = x.Message,
                DateTime = x.DateTime
            }).ToList();
        }

        public Task<IEnumerable<ViewComment>> GetComments() => Comments(x => true);

        /// <summary>
        /// The date is parsed once per comment and matched by calendar day; unreadable text throws
        /// FormatException.
        /// </summary>
        public Task<IEnumerable<ViewComment>> GetCommentByDate(string date) => Comments(x => x.DateTime.Date == DateTime.Parse(date).Date);

        public async Task<IEnumerable<ViewComment>> DeleteComment(IEnumerable<string> postIds, IEnumerable<string> commentIds)
        {
            // A comment goes only when its id is in commentIds and its post id is in postIds,
            // matched as sets, not pairwise. With commentIds {c1, c2} and postIds {p1, p2}, c1 is
            // removed whether it belongs to p1 or to p2.
            Database.Comments.RemoveRange(Database.Comments.Where(x => commentIds.Contains(x.Id) && postIds.Contains(x.PostId)));
            await Database.SaveChangesAsync();
            return await GetComments();
        }
        #endregion

        #region messages
        public async Task SaveMessage(string to, string subject, string body)
        {
            // A draft is stored with the configured SMTP user name as sender and is not mailed.
            Database.Messages.Add(new Message { From = Configuration.Settings.SmtpSetup.UserName, To = to, Subject = subject, Body = body, MailStatus = MailStatus.Draft });
            await Database.SaveChangesAsync();
        }

        /// <summary>
        /// Mails the message to its address, and to every subscriber when asked, then keeps it as
        /// sent.
        /// </summary>
        public async Task SendMessage(string to, string subject, string body, bool subscribersEnable)
        {
            var emailService = new EmailService(Configuration);
            // The given address always comes first; subscriber emails are appended only when
            // subscribersEnable is set.
            var addresses = new List<string> { to };
            if (subscribersEnable)
            {
                addresses.AddRange(await Database.Subscribers.Select(x => x.Email).ToListAsync());
            }
            // Distinct compares strings exactly, so addresses that differ only in letter case each
            // get a mail.
            foreach (var address in addresses.Distinct())
            {
                // Mails go one at a time. If one send throws, the loop stops, later addresses get
                // nothing, and no Sent record is stored.
                await emailService.SendAsync(new Email { To = address, ToName = address, Subject = subject, Body = body, IsBodyHtml = true });
            }
            // Only the main address is recorded, even when subscribers were mailed too.
            Database.Messages.Add(new Message { From = Configuration.Settings.SmtpSetup.UserName, To = to, Subject = subject, Body = body, MailStatus = MailStatus.Sent });
            await Database.SaveChangesAsync();
        }

        private async Task<IEnumerable<ViewMessage>> Messages(MailStatus mailStatus, Func<Message, bool> predicate)
        {
            // The status filter runs in the database; the predicate then runs in memory on that
            // subset.
            var messages = await Database.Messages.Where(x => x.MailStatus == mailStatus).ToListAsync();
            return messages.Where(predicate).OrderByDescending(x => x.DateTime).Select(x => new ViewMessage
            {
                Id = x.Id,
                From = x.From,
                To = x.To,
                Subject = x.Subject,
                Body = x.Body,
                MailStatus = x.MailStatus.ToString(),
                DateTime = x.DateTime
            }).ToList();
        }

        /// <summary>
        /// GetMailStatus parses the name ignoring case and throws for a name that is not a
        /// MailStatus.
        /// </summary>
        public Task<IEnumerable<ViewMessage>> GetMessageByMailType(string mailType) => Messages(EmailService.GetMailStatus(mailType), x => true);

        public Task<IEnumerable<ViewMessage>> SearchMessageByDate(string date, string mailType) => Messages(EmailService.GetMailStatus(mailType), x => x.DateTime.Date == DateTime.Parse(date).Date);

        /// <summary>
        /// index counts into the newest-first list of that status, so 0 is the latest message;
        /// ElementAt throws ArgumentOutOfRangeException past the end.
        /// </summary>
        public async Task<ViewMessage> GetMessage(MailStatus mailStatus, int index) => (await Messages(mailStatus, x => true)).ElementAt(index);
        #endregion

        #region media
        /// <summary>
        /// Stores the file under wwwroot/media, with its meta beside it, and returns its
        /// site-relative path.
        /// </summary>
        public async Task<string> AddMediaFileName(Stream stream, string fileName, long length, FileMeta fileMeta)
        {
            // Creates the folder when missing and does nothing when it already exists.
            Directory.CreateDirectory(MediaPath);
            // Only the last segment of the given name is kept, so an upload named "a/b/photo.png"
            // is saved as photo.png.
            var name = Path.GetFileName(fileName);
            // File.Create overwrites an existing file with the same name.
            using (var file = File.Create(Path.Combine(MediaPath, name)))
            {
                await stream.CopyToAsync(file);
            }
            if (fileMeta != null)
            {
                await File.WriteAllTextAsync(Path.Combine(MediaPath, name + MetaExtension), JsonSerializer.Serialize(fileMeta));
            }
            // Returned path is relative to wwwroot, for example media/photo.png.
            return "media/" + name;
        }

        /// <summary>
        /// Same storing as AddMediaFileName with the returned path dropped.
        /// </summary>
        public Task AddMedia(Stream stream, string fileName, long length, FileMeta fileMeta) => AddMediaFileName(stream, fileName, length, fileMeta);

        private IEnumerable<FileModel> Files()
        {
            Directory.CreateDirectory(MediaPath);
            // The query is lazy and reads the folder each time it is enumerated; the callers'
            // ToList reads it once.
            return new DirectoryInfo(MediaPath).GetFiles().Where(x => !x.Name.EndsWith(MetaExtension)).OrderByDescending(x => x.LastWriteTime)
                .Select(x => new FileModel { Extension = x.Extension.TrimStart('.'), FileName = x.Name, FilePath = "media/" + x.Name, Type = FileModel.FileType(x.Name) });
        }

        public Task<IEnumerable<FileModel>> GetFileByCategory(string category)
        {
            return Task.FromResult<IEnumerable<FileModel>>(Files().Where(x => x.Type.Equals(category, StringComparison.OrdinalIgnoreCase)).ToList());
        }

        public Task<IEnumerable<FileModel>> GetFileByName(string name, string category)
        {
            // A null or empty category matches every type; both the name and the category match
            // ignore case.
            return Task.FromResult<IEnumerable<FileModel>>(Files().Where(x => x.FileName.Contains(name, StringComparison.OrdinalIgnoreCase)
                && (string.IsNullOrEmpty(category) || x.Type.Equals(category, StringComparison.OrdinalIgnoreCase))).ToList());
        }

        /// <summary>
        /// Deletes a file given by its address, its site-relative path or its name.
        /// </summary>
        public Task DeleteMedia(string url)
        {
            // Path.GetFileName keeps only the text after the last slash, so a full address ending
            // in /media/a%20b.png, media/a%20b.png, and "a b.png" all resolve to "a b.png".
            // UnescapeDataString turns %20 back into a space.
            var path = Path.Combine(MediaPath, Uri.UnescapeDataString(Path.GetFileName(url)));
            if (!File.Exists(path))
            {
                // The exception carries the url as given, not the resolved path.
                throw new FileNotFoundException("file not found", url);
            }
            File.Delete(path);
            // File.Delete does nothing when the file does not exist, so files without meta are
            // handled the same way.
            File.Delete(path + MetaExtension);
            return Task.CompletedTask;
        }

        public async Task DeleteMedia(IEnumerable<string> urls)
        {
            // Deletes in order and stops at the first missing file; files deleted before it stay
            // deleted.
            foreach (var url in urls)
            {
                await DeleteMedia(url);
            }
        }
        #endregion

        #region themes
        /// <summary>
        /// Theme and template calls pass straight through to the template service.
        /// </summary>
        public Task AddTemplate(Stream zipStream, string name) => TemplateService.AddTemplate(zipStream, name);

        public Task<IEnumerable<Template>> GetThemes() => TemplateService.GetThemes();

        public Task<Template> GetTheme(string themeName, string fileName) => TemplateService.GetTheme(themeName, fileName);

        public Task UpdateTheme(string fileName, string themeName, string content) => TemplateService.UpdateTheme(fileName, themeName, content);

        public Task ApplyTemplate(string themeName) => TemplateService.ApplyTemplate(themeName);

        public Task<Template> GetTemplate(string fileName) => TemplateService.GetTemplate(fileName);

        public Task UpdateTemplate(string fileName, string content) => TemplateService.UpdateTemplate(fileName, content);
        #endregion

        #region widgets
        /// <summary>
        /// The widgets the site can render; each TagName names a view in Views/Shared/Widgets.
        /// </summary>
        public Task<IEnumerable<Widget>> GetWidget()
        {
            return Task.FromResult<IEnumerable<Widget>>(new List<Widget>
            {
                new Widget { TagName = "search", Name = "Search" },
                new Widget { TagName = "labels", Name = "Labels" },
                new Widget { TagName = "pages", Name = "Pages" },
                new Widget { TagName = "recentposts", Name = "Recent Posts" },
                new Widget { TagName = "subscribe", Name = "Subscribe" },
                new Widget { TagName = "contactus", Name = "Contact Us" }
            });
        }

        /// <summary>
        /// Each position with its placed widgets in the order they were placed; kept in the
        /// memory cache until a widget is added or removed.
        /// </summary>
        public async Task<IDictionary<string, IEnumerable<Widget>>> GetLayout()
        {
            // A cached layout is returned as is; null means it was never built or was removed by a
            // widget change.
            var layout = await MemoryCacheData.Get<IDictionary<string, IEnumerable<Widget>>>(LayoutKey);
            if (layout == null)
            {
                var widgets = await Database.Widgets.ToListAsync();
                // Every name in Positions gets an entry, empty when nothing is placed there, and
                // rows stored under any other position are left out. Only TagName and Name are
                // copied, in placement order by DateTime.
                layout = Positions.ToDictionary(x => x, x => (IEnumerable<Widget>)widgets.Where(w => w.Position == x).OrderBy(w => w.DateTime)
                    .Select(w => new Widget { TagName = w.TagName, Name = w.Name }).ToList());
                await MemoryCacheData.Add(LayoutKey, layout);
            }
            return layout;
        }

        public async Task AddWidget(string position, string tagName, string widgetName)
        {
            // The position is stored as given; dropping the cache after the save makes the next
            // GetLayout rebuild from the table.
            Database.Widgets.Add(new PlacedWidget { Position = position, TagName = tagName, Name = widgetName });
            await Database.SaveChangesAsync();
            await MemoryCacheData.Remove(LayoutKey);
        }

        public async Task RemoveWidget(string position, int index)
        {
            var widgets = await Database.Widgets.Where(x => x.Position == position).ToListAsync();
            // index uses the same DateTime order GetLayout shows, so 0 removes the first widget of
            // that position; ElementAt throws ArgumentOutOfRangeException past the end.
            Database.Widgets.Remove(widgets.OrderBy(x => x.DateTime).ElementAt(index));
            await Database.SaveChangesAsync();
            await MemoryCacheData.Remove(LayoutKey);
        }
        #endregion
    }
}
