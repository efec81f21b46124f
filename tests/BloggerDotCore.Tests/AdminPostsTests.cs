/*
 * Exercises the admin pages and the SignalR hubs that publish, edit, list and delete posts, pages
 * and comments, then checks the public site. Each hub call names a method and the reply it waits
 * for, and the Type arrays give that reply's shape position by position. Tests share one app, so
 * titles carry Unique() tags and counts are compared as differences from a snapshot rather than as
 * absolute numbers.
 */
using LordetixTechnologies.BloggerDotCore;
using BlogConfiguration = LordetixTechnologies.BloggerDotCore.IConfiguration;

namespace BloggerDotCore.Tests;

[Collection("app")]
public class AdminPostsTests(AppFixture app)
{
    /// <summary>
    /// The two expected (bool, string) replies: a plain success, and the refusal sent for empty
    /// fields or reserved labels.
    /// </summary>
    static readonly object[] Succeeded = { true, "" }, Refused = { false, "please ensure that no field left empty" };
    static readonly Type[] Result = { typeof(bool), typeof(string) };
    /// <summary>
    /// A post list reply: the list, three counts and two strings. PostResult puts a success flag
    /// first, so every index shifts by one and before[1] lines up with after[2].
    /// </summary>
    static readonly Type[] PostList = { typeof(List<ViewPost>), typeof(int), typeof(int), typeof(int), typeof(string), typeof(string) };
    static readonly Type[] PostResult = PostList.Prepend(typeof(bool)).ToArray();
    static readonly Type[] PageList = { typeof(List<ViewPage>), typeof(int), typeof(int), typeof(int), typeof(string) };
    static readonly Type[] PageResult = PageList.Prepend(typeof(bool)).ToArray();
    /// <summary>
    /// A public endpoint that lists published pages, used to check what a visitor can see.
    /// </summary>
    const string PagesApi = "/mobile/getmobile/100/pages";

    /// <summary>
    /// Local date in the yyyy-MM-dd form that the date searches are sent.
    /// </summary>
    static string Today => DateTime.Now.ToString("yyyy-MM-dd");
    static List<ViewPost> PostsOf(object list) => (List<ViewPost>)list;
    object Address => app.Service<BlogConfiguration>()["BlogAddress"];
    Task<string> Site(string path = "/") => app.Browser().GetStringAsync(path);
    static Task<object[]> ResultOf(HubConnection hub, string method, params object[] args) => Call(hub, "Result", Result, method, args);

    /// <summary>
    /// Single fails unless exactly one post matches, so the titles passed in must be unique.
    /// </summary>
    static async Task<ViewPost> Find(HubConnection hub, string title) =>
        Assert.Single(PostsOf((await Call(hub, "Posts", PostList, "GetPostsByTitle", title))[0]));

    [Fact]
    public async Task NewPostPublishesCleanedContentShownOnSite()
    {
        var name = "author" + Unique();
        var client = await app.SignIn("Author", name);
        Assert.Contains("id=\"label\"", await client.GetStringAsync("/admin/newpost"));
        var hub = await app.Hub(client, "/posthub");
        var title = "New " + Unique();
        // The link carries the configured blog address and the content includes a "pbf" block. The
        // stored content below has the address cut back to "/" and the block removed, and the
        // lowercase label is stored as "NEWS".
        Assert.Equal(Succeeded, await ResultOf(hub, "Publish", title, $"<p><a href=\"{Address}media/a.png\">a</a></p><div data-f-id=\"pbf\">Powered</div>", "news"));
        var post = await Find(hub, title);
        Assert.Equal(("NEWS", false, name), (post.Label, post.IsDraft, post.Author));
        Assert.Equal("<p><a href=\"/media/a.png\">a</a></p>", post.Content);
        Assert.Contains(title, await Site());
    }

    [Fact]
    public async Task HubsRefuseEmptyFieldsAndReservedLabels()
    {
        var client = await app.SignIn("Admin");
        var posts = await app.Hub(client, "/posthub");
        var title = "Refused " + Unique();
        // Refused cases: the reserved label "Admin", an empty title, an empty id, and the reserved
        // label "home". The Update methods take the id before the title.
        foreach (var args in new object[][] { new[] { "Publish", title, "x", "Admin" }, new[] { "Save", "", "x", "news" },
            new[] { "UpdatePublish", "", title, "x", "news" }, new[] { "UpdateSave", "id", title, "x", "home" } })
        {
            Assert.Equal(Refused, await ResultOf(posts, (string)args[0], args[1..]));
        }
        Assert.Equal(Refused, await ResultOf(await app.Hub(client, "/pagehub"), "Publish", title, ""));
        // No refused call stored a post.
        Assert.Empty(PostsOf((await Call(posts, "Posts", PostList, "GetPostsByTitle", title))[0]));
    }

    [Fact]
    public async Task UpdatePostOpensFilledAndStoresDraftOrPublished()
    {
        var client = await app.SignIn("Author");
        var hub = await app.Hub(client, "/posthub");
        var title = "Edit" + Unique();
        await ResultOf(hub, "Publish", title, "<p>first</p>", "news");
        var id = (await Find(hub, title)).Id;
        var page = await client.GetStringAsync($"/admin/updatepost/{title}/{id}");
        Assert.Contains($"value=\"{title}\"", page);
        Assert.Contains("value=\"NEWS\"", page);

        Assert.Equal(Succeeded, await ResultOf(hub, "UpdateSave", id, title + " v2", "<p>second</p>", "tech"));
        var post = await Find(hub, title + " v2");
        Assert.Equal(("TECH", true, "<p>second</p>"), (post.Label, post.IsDraft, post.Content));
        // A saved draft does not appear on the public site.
        Assert.DoesNotContain(title, await Site());

        await ResultOf(hub, "UpdatePublish", id, title + " v3", "<p>third</p>", "tech");
        Assert.False((await Find(hub, title + " v3")).IsDraft);
        Assert.Contains(title + " v3", await Site());
    }

    [Fact]
    public async Task PostsListCountsAndActionsRedrawIt()
    {
        var client = await app.SignIn("Admin");
        var address = Address;
        try
        {
            Assert.Contains("id=\"posts\"", await client.GetStringAsync("/admin"));
            Assert.Equal("https://localhost/", Address);
        }
        finally
        {
            app.SetSetting("BlogAddress", address);
        }
        Assert.Contains("id=\"posts\"", await client.GetStringAsync("/admin/posts"));
        var hub = await app.Hub(client, "/posthub");
        var tag = Unique();
        foreach (var letter in "AB") await ResultOf(hub, "Publish", letter + tag, "x", "news");
        var ids = PostsOf((await Call(hub, "Posts", PostList, "GetPostsByTitle", tag))[0]).Select(x => x.Id).ToArray();
        var before = await Call(hub, "Posts", PostList, "GetPublishPosts");
        Assert.Equal(2, PostsOf(before[0]).Count(x => x.Title.EndsWith(tag)));

        // The ids array is wrapped in object[] so it travels as one argument instead of being
        // spread into params. Both posts move across, so the first count rises by two and the
        // second falls by two.
        var after = await Call(hub, "PostResult", PostResult, "UnpublishPosts", new object[] { ids });
        Assert.Equal(((int)before[1] + 2, (int)before[2] - 2), ((int)after[2], (int)after[3]));
        Assert.Equal(2, PostsOf(after[1]).Count(x => x.Title.EndsWith(tag) && x.IsDraft));
        Assert.DoesNotContain(tag, await Site());

        after = await Call(hub, "PostResult", PostResult, "ApplyLabels", ids, "tech");
        Assert.Equal(2, PostsOf(after[1]).Count(x => x.Title.EndsWith(tag) && x.Label == "TECH"));
        Assert.Equal(2, PostsOf((await Call(hub, "Posts", PostList, "GetPostsByDate", Today))[0]).Count(x => x.Title.EndsWith(tag)));
        // An empty date yields a null list, not an empty one.
        Assert.Null((await Call(hub, "Posts", PostList, "GetPostsByDate", ""))[0]);

        await Call(hub, "PostResult", PostResult, "Delete", ids[0]);
        after = await Call(hub, "PostResult", PostResult, "DeleteAll", new object[] { ids[1..] });
        // After one Delete and one DeleteAll, the third count is two lower than in the snapshot.
        Assert.Equal((true, (int)before[3] - 2), ((bool)after[0], (int)after[4]));
    }

    [Fact]
    public async Task PagesPublishUpdateListAndRemove()
    {
        var client = await app.SignIn("Author");
        Assert.Contains("id=\"content\"", await client.GetStringAsync("/admin/newpage"));
        Assert.Contains("id=\"pages\"", await client.GetStringAsync("/admin/pages"));
        var hub = await app.Hub(client, "/pagehub");
        var tag = Unique();
        // The "pbf" span is stripped, leaving "<p>p</p>" as the checked content.
        Assert.Equal(Succeeded, await ResultOf(hub, "Publish", "P " + tag, "<p>p</p><span data-f-id=\"pbf\">x</span>"));
        await ResultOf(hub, "Save", "Q " + tag, "<p>q</p>");
        var list = await Call(hub, "Pages", PageList, "GetPagesByName", tag);
        // Sorting by title puts "P" before "Q", so index 0 is the published page and index 1 the
        // draft.
        var pages = ((List<ViewPage>)list[0]).OrderBy(x => x.Title).ToList();
        Assert.Equal(("<p>p</p>", false, true), (pages[0].Content, pages[0].IsDraft, pages[1].IsDraft));
        Assert.Contains("P " + tag, await Site(PagesApi));
        Assert.Contains($"value=\"Q {tag}\"", await client.GetStringAsync($"/admin/updatepage/Q/{pages[1].Id}"));

        await ResultOf(hub, "UpdatePublish", pages[1].Id, "Q2 " + tag, "<p>q2</p>");
        Assert.Contains("Q2 " + tag, await Site(PagesApi));
        var ids = new object[] { pages.Select(x => x.Id).ToArray() };
        var after = await Call(hub, "PageResult", PageResult, "UnpublishPages", ids);
        // When the list was taken, P was published and Q was a draft. Q was published afterwards,
        // so unpublishing both leaves the first count one above the snapshot.
        Assert.Equal((int)list[1] + 1, (int)after[2]);
        Assert.DoesNotContain(tag, await Site(PagesApi));
        after = await Call(hub, "PageResult", PageResult, "DeleteAll", ids);
        // Deleting both pages leaves the third count two below the snapshot.
        Assert.Equal((true, (int)list[3] - 2), ((bool)after[0], (int)after[4]));
    }

    [Fact]
    public async Task CommentsAddListAndDelete()
    {
        var client = await app.SignIn("Admin");
        Assert.Contains("id=\"comments\"", await client.GetStringAsync("/admin/comments"));
        var posts = await app.Hub(client, "/posthub");
        var title = "Commented " + Unique();
        await ResultOf(posts, "Publish", title, "<p>c</p>", "news");
        var postId = (await Find(posts, title)).Id;
        var hub = await app.Hub(client, "/commenthub");

        // AddComment replies with a success flag and the refreshed comment list, which carries the
        // post's title.
        var added = await Call(hub, "ClientResult", new[] { typeof(bool), typeof(List<ViewComment>) }, "AddComment", postId, "Reader", "Nice");
        Assert.True((bool)added[0]);
        var comment = Assert.Single((List<ViewComment>)added[1], x => x.PostId == postId);
        Assert.Equal(title, comment.PostTitle);
        var today = await Call(hub, "SearchResult", new[] { typeof(List<ViewComment>), typeof(string) }, "SearchByDate", Today);
        Assert.Contains((List<ViewComment>)today[0], x => x.Id == comment.Id);

        // DeleteAll takes matching arrays of post ids and comment ids.
        var deleted = await Call(hub, "Result", new[] { typeof(bool), typeof(List<ViewComment>), typeof(string) }, "DeleteAll", new[] { postId }, new[] { comment.Id });
        Assert.True((bool)deleted[0]);
        Assert.DoesNotContain((List<ViewComment>)deleted[1], x => x.Id == comment.Id);
    }

    [Fact]
    public async Task SignedOutAndUsersAreSentToLoginAndKeptOffHubs()
    {
        var user = await app.SignIn("User");
        // Both a signed-out browser and a User role are redirected to login and cannot open a hub.
        // Any exception counts as a refusal, since its type is not checked.
        foreach (var client in new[] { app.Browser(), user })
        {
            var response = await client.GetAsync("/admin/posts");
            Assert.Equal(302, (int)response.StatusCode);
            Assert.Contains("/account/login", response.Headers.Location.ToString(), StringComparison.OrdinalIgnoreCase);
            await Assert.ThrowsAnyAsync<Exception>(() => app.Hub(client, "/posthub"));
        }
    }
}
