/*
 * Holds the values a controller hands to the views of one request, all in a single dictionary
 * keyed by fixed names. Each Add method stores its argument under its own key and each Get method
 * reads that key back and casts it to the type its Add took. Both kinds of call finish before they
 * return and hand back an already completed task. Reading a key that was never written gives the
 * type's default: null for text and collections, 0 for the comment count.
 */
using LordetixTechnologies.BloggerDotCore;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    /// <summary>
    /// What a controller hands to the views of one request. It is registered per request, so
    /// one visitor never sees another's name or token.
    /// </summary>
    public interface IWidgetMemoryCache
    {
        Task AddToken(string token);
        Task AddTitle(string title);
        Task AddKeyword(string keyword);
        Task AddDescription(string description);
        Task AddUserName(string userName);
        Task AddPostData(IEnumerable<Label> postData);
        Task AddPageData(IEnumerable<Page> pageData);
        Task AddPostBody(IEnumerable<Label> postBody);
        Task AddPagination(IEnumerable<int> pagination);
        Task AddLabelName(string labelName);
        Task AddLabel(Label label);
        Task AddPostId(string postId);
        Task AddCommentData(IEnumerable<Comment> commentData);
        Task AddCommentCount(int commentCount);
        Task AddPage(Page page);
        Task AddWidgets(IEnumerable<Widget> widgets);
        Task AddLayout(IDictionary<string, IEnumerable<Widget>> layout);
        Task<string> GetToken();
        Task<string> GetTitle();
        Task<string> GetKeyword();
        Task<string> GetDescription();
        Task<string> GetUserName();
        Task<IEnumerable<Label>> GetPostData();
        Task<IEnumerable<Page>> GetPageData();
        Task<IEnumerable<Label>> GetPostBody();
        Task<IEnumerable<int>> GetPagination();
        Task<string> GetLabelName();
        Task<Label> GetLabel();
        Task<string> GetPostId();
        Task<IEnumerable<Comment>> GetCommentData();
        Task<int> GetCommentCount();
        Task<Page> GetPage();
        Task<IEnumerable<Widget>> GetWidgets();
        Task<IDictionary<string, IEnumerable<Widget>>> GetLayout();
    }

    public class WidgetMemoryCache : IWidgetMemoryCache
    {
        /// <summary>
        /// One map holds every value as object, so an Add and its Get must use the same key string;
        /// a misspelled key in a Get would silently return the default instead of failing.
        /// </summary>
        private readonly Dictionary<string, object> Data = new Dictionary<string, object>();

        /// <summary>
        /// Assigning through the indexer replaces any earlier value under the key, so calling
        /// AddTitle twice leaves only the second title. The lock keeps concurrent writers from
        /// corrupting the dictionary.
        /// </summary>
        private Task Add(string key, object value)
        {
            lock (Data)
            {
                Data[key] = value;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// TryGetValue decides the result: a present key is cast to T, and an absent key gives
        /// default(T). Every key is written only by the one Add whose parameter type matches its
        /// Get, so the cast succeeds for values stored through these methods.
        /// </summary>
        private Task<T> Get<T>(string key)
        {
            lock (Data)
            {
                return Task.FromResult(Data.TryGetValue(key, out var value) ? (T)value : default);
            }
        }

        /// <summary>
        /// Each key string below appears in exactly one Add and one Get; renaming a key means
        /// changing both lines together.
        /// </summary>
        public Task AddToken(string token) => Add("Token", token);
        public Task AddTitle(string title) => Add("Title", title);
        public Task AddKeyword(string keyword) => Add("Keyword", keyword);
        public Task AddDescription(string description) => Add("Description", description);
        public Task AddUserName(string userName) => Add("UserName", userName);
        public Task AddPostData(IEnumerable<Label> postData) => Add("PostData", postData);
        public Task AddPageData(IEnumerable<Page> pageData) => Add("PageData", pageData);
        public Task AddPostBody(IEnumerable<Label> postBody) => Add("PostBody", postBody);
        public Task AddPagination(IEnumerable<int> pagination) => Add("Pagination", pagination);
        public Task AddLabelName(string labelName) => Add("LabelName", labelName);
        public Task AddLabel(Label label) => Add("Label", label);
        public Task AddPostId(string postId) => Add("PostId", postId);
        public Task AddCommentData(IEnumerable<Comment> commentData) => Add("CommentData", commentData);
        /// <summary>
        /// The count is stored boxed and unboxed by Get&lt;int&gt;. An unset count reads as 0,
        /// which looks the same as a real count of zero.
        /// </summary>
        public Task AddCommentCount(int commentCount) => Add("CommentCount", commentCount);
        public Task AddPage(Page page) => Add("Page", page);
        public Task AddWidgets(IEnumerable<Widget> widgets) => Add("Widgets", widgets);
        /// <summary>
        /// The caller's dictionary instance itself is stored, not a copy, so later changes the
        /// caller makes to it are seen by whoever reads the layout.
        /// </summary>
        public Task AddLayout(IDictionary<string, IEnumerable<Widget>> layout) => Add("Layout", layout);
        public Task<string> GetToken() => Get<string>("Token");
        public Task<string> GetTitle() => Get<string>("Title");
        public Task<string> GetKeyword() => Get<string>("Keyword");
        public Task<string> GetDescription() => Get<string>("Description");
        public Task<string> GetUserName() => Get<string>("UserName");
        public Task<IEnumerable<Label>> GetPostData() => Get<IEnumerable<Label>>("PostData");
        public Task<IEnumerable<Page>> GetPageData() => Get<IEnumerable<Page>>("PageData");
        public Task<IEnumerable<Label>> GetPostBody() => Get<IEnumerable<Label>>("PostBody");
        public Task<IEnumerable<int>> GetPagination() => Get<IEnumerable<int>>("Pagination");
        public Task<string> GetLabelName() => Get<string>("LabelName");
        public Task<Label> GetLabel() => Get<Label>("Label");
        public Task<string> GetPostId() => Get<string>("PostId");
        public Task<IEnumerable<Comment>> GetCommentData() => Get<IEnumerable<Comment>>("CommentData");
        public Task<int> GetCommentCount() => Get<int>("CommentCount");
        public Task<Page> GetPage() => Get<Page>("Page");
        public Task<IEnumerable<Widget>> GetWidgets() => Get<IEnumerable<Widget>>("Widgets");
        public Task<IDictionary<string, IEnumerable<Widget>>> GetLayout() => Get<IDictionary<string, IEnumerable<Widget>>>("Layout");
    }
}
