/*
 * Declares the admin contract that AdminTask carries out for the admin area, in groups for posts,
 * pages, comments, messages, media, themes and widgets. The delete, unpublish and label calls each
 * come as a single-id and a many-id pair, and return the refreshed full list so a caller can
 * redraw without another read. Methods that take a date read it as text and match by calendar day.
 * Methods that take an index count into the same ordered list the matching getter returns.
 */
using LordetixTechnologies.BloggerDotCore;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Admin
{
    /// <summary>
    /// The admin area's work. Lists come back newest first; the totals are counted when read.
    /// </summary>
    public interface IAdmin
    {
        /// <summary>
        /// Publish stores a live post and Save stores a draft; both also create the post's label.
        /// </summary>
        Task PublishPost(string label, string title, string content, string author);
        Task SavePost(string label, string title, string content, string author);
        Task UpdatePost(string id, string label, string title, string content, string author, bool isDraft);
        Task<IEnumerable<ViewPost>> GetPublishPost();
        Task<IEnumerable<ViewPost>> GetUnPublishPost();
        Task<IEnumerable<ViewPost>> GetAllPost();
        Task<IEnumerable<ViewPost>> GetPostByDate(string date);
        Task<IEnumerable<ViewPost>> GetPostByName(string title);
        /// <summary>
        /// Throws when no post has the id.
        /// </summary>
        Task<ViewPost> GetPost(string id);
        Task<IEnumerable<ViewPost>> DeletePost(string id);
        Task<IEnumerable<ViewPost>> DeletePost(IEnumerable<string> ids);
        Task<IEnumerable<ViewPost>> UnPublishPost(string id);
        Task<IEnumerable<ViewPost>> UnPublishPost(IEnumerable<string> ids);
        Task<IEnumerable<ViewPost>> ApplyLabel(string id, string label);
        Task<IEnumerable<ViewPost>> ApplyLabel(IEnumerable<string> ids, string label);
        /// <summary>
        /// Counted from the database on each read.
        /// </summary>
        int TotalPost { get; }
        int TotalPublishPost { get; }
        int TotalPostDraft { get; }

        Task PublishPage(string title, string content);
        Task SavePage(string title, string content);
        Task UpdatePage(string id, string title, string content, bool isDraft);
        Task<IEnumerable<ViewPage>> GetPublishPage();
        Task<IEnumerable<ViewPage>> GetUnPublishPage();
        Task<IEnumerable<ViewPage>> GetAllPage();
        Task<IEnumerable<ViewPage>> GetPageByName(string title);
        /// <summary>
        /// Throws when no page has the id.
        /// </summary>
        Task<ViewPage> GetPage(string id);
        Task<IEnumerable<ViewPage>> DeletePage(string id);
        Task<IEnumerable<ViewPage>> DeletePage(IEnumerable<string> ids);
        Task<IEnumerable<ViewPage>> UnPublishPage(string id);
        Task<IEnumerable<ViewPage>> UnPublishPage(IEnumerable<string> ids);
        int TotalPage { get; }
        int TotalPublishPage { get; }
        int TotalPageDraft { get; }

        Task<IEnumerable<ViewComment>> AddComment(string postId, string name, string message);
        Task<IEnumerable<ViewComment>> GetComments();
        Task<IEnumerable<ViewComment>> GetCommentByDate(string date);
        /// <summary>
        /// A comment is removed only when both its id and its post id are in the lists.
        /// </summary>
        Task<IEnumerable<ViewComment>> DeleteComment(IEnumerable<string> postIds, IEnumerable<string> commentIds);

        Task SaveMessage(string to, string subject, string body);
        Task SendMessage(string to, string subject, string body, bool subscribersEnable);
        Task<IEnumerable<ViewMessage>> GetMessageByMailType(string mailType);
        Task<IEnumerable<ViewMessage>> SearchMessageByDate(string date, string mailType);
        /// <summary>
        /// index 0 is the newest message of that status.
        /// </summary>
        Task<ViewMessage> GetMessage(MailStatus mailStatus, int index);

        /// <summary>
        /// Returns the stored path relative to wwwroot; AddMedia stores the same way but returns
        /// nothing.
        /// </summary>
        Task<string> AddMediaFileName(Stream stream, string fileName, long length, FileMeta fileMeta);
        Task AddMedia(Stream stream, string fileName, long length, FileMeta fileMeta);
        Task<IEnumerable<FileModel>> GetFileByCategory(string category);
        Task<IEnumerable<FileModel>> GetFileByName(string name, string category);
        /// <summary>
        /// Accepts a full address, a media/ path or a bare file name.
        /// </summary>
        Task DeleteMedia(string url);
        Task DeleteMedia(IEnumerable<string> urls);

        Task AddTemplate(Stream zipStream, string name);
        Task<IEnumerable<Template>> GetThemes();
        Task<Template> GetTheme(string themeName, string fileName);
        Task UpdateTheme(string fileName, string themeName, string content);
        Task ApplyTemplate(string themeName);
        Task<Template> GetTemplate(string fileName);
        Task UpdateTemplate(string fileName, string content);

        Task<IEnumerable<Widget>> GetWidget();
        /// <summary>
        /// Maps each layout position to its placed widgets, possibly empty.
        /// </summary>
        Task<IDictionary<string, IEnumerable<Widget>>> GetLayout();
        Task AddWidget(string position, string tagName, string widgetName);
        /// <summary>
        /// index counts the position's widgets in placement order, as GetLayout lists them.
        /// </summary>
        Task RemoveWidget(string position, int index);
    }
}
