/*
 * Exercises the public site through anonymous browser clients: the home page, post and label
 * pages, search, paging, comments, pages, subscriptions, the mobile JSON routes and file upload.
 * Posts and pages are created directly through IAdmin, and labels and titles carry a Unique()
 * suffix, so each test finds only its own data in the shared app. Form posts take their token from
 * a post page.
 */
using Admin;
using Client;
using System.Net;
using System.Text.Json;
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.BloggerDotCore.Data;

namespace BloggerDotCore.Tests;

[Collection("app")]
public class PublicSiteTests(AppFixture app)
{
    /// <summary>
    /// The post is found again by searching its exact title and taking the first hit, which gives
    /// the label and post id used in links. The title must therefore be unique.
    /// </summary>
    private async Task<Label> NewPost(string title, string label)
    {
        await app.Service<IAdmin>().PublishPost(label, title, "<p>Body <b>" + title + "</b></p>", "author");
        return (await app.Service<IClient>().SearchPost(title)).First();
    }

    /// <summary>
    /// Builds a post's address from its escaped label name, title and id. For example, label "news
    /// ab12" with title "a/b? &amp; c" gives "/news%20ab12/a%2Fb%3F%20%26%20c/" followed by the
    /// post id.
    /// </summary>
    private static string Link(Label label) => "/" + Uri.EscapeDataString(label.Name) + "/" + Uri.EscapeDataString(label.Post.Title) + "/" + label.PostId;

    private static Task<HttpResponseMessage> Post(HttpClient client, Label page, string url, Dictionary<string, string> fields) => AppFixture.PostForm(client, Link(page), url, fields);

    [Fact]
    public async Task HomeListsPublishedPostsByLinkAndThePostShowsItsHtml()
    {
        var id = Unique();
        await app.Service<IAdmin>().SavePost("news" + id, "Draft " + id, "<p>d</p>", "author");
        // The draft and the published post use different labels. The title has a slash, a question
        // mark and an ampersand, to test how links are escaped.
        var post = await NewPost("Spaced a/b? & c " + id, "news " + id);

        var home = await app.Browser().GetStringAsync("/");
        Assert.Contains("href=\"" + Link(post) + "\"", home);
        Assert.DoesNotContain("Draft " + id, home);

        var page = await app.Browser().GetStringAsync(Link(post));
        // The body must appear as raw HTML, with the "&" left unencoded.
        Assert.Contains("<b>Spaced a/b? & c " + id + "</b>", page);
    }

    [Fact]
    public async Task SearchFindsTitlesSiteWideOrInOneLabelAndAnEmptySearchGoesToError()
    {
        var id = Unique();
        var a = await NewPost("Find " + id + " one", "la" + id);
        await NewPost("Find " + id + " two", "lb" + id);
        await app.Service<IAdmin>().SavePost("la" + id, "Find " + id + " draft", "<p>d</p>", "author");
        var client = app.Browser();

        // A post to "/" with Title searches every label. Published posts under both labels must
        // come back, and the draft must not.
        var all = await (await Post(client, a, "/", new() { ["Title"] = id })).Content.ReadAsStringAsync();
        Assert.Contains("Find " + id + " one", all);
        Assert.Contains("Find " + id + " two", all);
        Assert.DoesNotContain(id + " draft", all);

        // Posting to a label's address limits the search to that label.
        var inLabel = await (await Post(client, a, "/label/la" + id, new() { ["Title"] = id })).Content.ReadAsStringAsync();
        Assert.Contains("Find " + id + " one", inLabel);
        Assert.DoesNotContain("Find " + id + " two", inLabel);

        var empty = await Post(client, a, "/", new() { ["Title"] = "" });
        Assert.Equal("/home/error", empty.Headers.Location.ToString());
    }

    [Fact]
    public async Task LabelShowsThirtyPostsAPageWithPageLinks()
    {
        var label = "bulk" + Unique();
        // The titles end in "." so "item 1." does not also match items 10 to 19 or 31.
        for (var i = 1; i <= 31; i++)
        {
            await app.Service<IAdmin>().PublishPost(label, label + " item " + i + ".", "<p>b</p>", "author");
        }
        var client = app.Browser();

        var first = await client.GetStringAsync("/label/" + label);
        // Splitting on "<article>" gives one more piece than there are articles. The first page
        // must hold 30 articles, leaving the first-published post for page 2.
        Assert.Equal(30, first.Split("<article>").Length - 1);
        Assert.Contains("href=\"/" + label + "/page/2\"", first);
        Assert.DoesNotContain("item 1.", first);

        var second = await client.GetStringAsync("/" + label + "/page/2");
        Assert.Equal(1, second.Split("<article>").Length - 1);
        Assert.Contains("item 1.", second);
    }

    [Fact]
    public async Task CommentIsStoredAndShownOnThePostAndOneOnAMissingPostGoesToError()
    {
        var post = await NewPost("Talk " + Unique(), "talk show");
        var client = app.Browser();

        var response = await Post(client, post, "/home/postcomment", new() { ["PostId"] = post.PostId, ["Name"] = "Ann", ["Content"] = "Nice one" });
        // A stored comment redirects back to the post's own link.
        Assert.Equal(Link(post), response.Headers.Location.OriginalString);
        var page = await client.GetStringAsync(response.Headers.Location);
        Assert.Contains("Comments (1)", page);
        Assert.Contains("Nice one", page);

        // An unknown post id redirects to the error page instead of storing the comment.
        var missing = await Post(client, post, "/home/postcomment", new() { ["PostId"] = "missing", ["Name"] = "Ann", ["Content"] = "x" });
        Assert.Equal("/home/error", missing.Headers.Location.ToString());
    }

    [Fact]
    public async Task PublishedPageOpensAndADraftPageDoesNot()
    {
        var id = Unique();
        var admin = app.Service<IAdmin>();
        await admin.PublishPage("About " + id, "<h2>Hi " + id + "</h2>");
        await admin.SavePage("Hidden " + id, "<p>h</p>");
        var published = (await admin.GetPageByName("About " + id)).First();
        var draft = (await admin.GetPageByName("Hidden " + id)).First();

        var page = await app.Browser().GetStringAsync("/page/" + Uri.EscapeDataString(published.Title) + "/" + published.Id);
        Assert.Contains("<h2>Hi " + id + "</h2>", page);

        // A draft page redirects to the error page even when its id is correct.
        var hidden = await app.Browser().GetAsync("/page/Hidden/" + draft.Id);
        Assert.Equal("/home/error", hidden.Headers.Location.ToString());
    }

    [Fact]
    public async Task SubscribeKeepsAMailAddressOnceAndRefusesOtherText()
    {
        var id = Unique();
        var post = await NewPost("Subscribe " + id, "subscribe");
        var client = app.Browser();
        async Task<string> Subscribe(string email) => await (await Post(client, post, "/home/subscribe", new() { ["Email"] = email })).Content.ReadAsStringAsync();

        var email = id + "@mail.test";
        Assert.Equal("success", await Subscribe(email));
        // Subscribing the same address twice answers "success" both times, but only one row is
        // stored.
        Assert.Equal("success", await Subscribe(email));
        Assert.Equal(1, app.Service<Database>().Subscribers.Count(x => x.Email == email));

        // Text that is not a mail address is refused, and no other row containing the id is
        // stored.
        Assert.Equal("failed. please retry", await Subscribe("not-an-email " + id));
        Assert.Equal(0, app.Service<Database>().Subscribers.Count(x => x.Email.Contains(id) && x.Email != email));
    }

    [Fact]
    public async Task MobileRoutesAnswerJson()
    {
        var id = Unique();
        var post = await NewPost("Mobile " + id, "mobile");
        var client = app.Browser();

        Assert.StartsWith("[", await client.GetStringAsync("/mobile/getmobile/5/pages"));
        var found = await Post(client, post, "/mobile/getmobile/5/searchpost", new() { ["Title"] = id });
        // The search route answers a JSON array whose first entry has the post's postId.
        Assert.Equal(post.PostId, JsonDocument.Parse(await found.Content.ReadAsStringAsync()).RootElement[0].GetProperty("postId").GetString());

        var posted = await Post(client, post, "/mobile/postcomment", new() { ["PostId"] = post.PostId, ["Name"] = "Mo", ["Content"] = "From phone" });
        Assert.Equal("true", await posted.Content.ReadAsStringAsync());
        Assert.Contains("From phone", await client.GetStringAsync("/mobile/getmobile/" + post.PostId + "/comments"));
    }

    [Fact]
    public async Task PrivacyAndErrorOpen()
    {
        Assert.Contains("<h1>Privacy</h1>", await app.Browser().GetStringAsync("/home/privacy"));
        Assert.Contains("Error", await app.Browser().GetStringAsync("/home/error"));
    }

    [Fact]
    public async Task UploadStoresFilesWithAlbumMetaAndRemoveDeletesOne()
    {
        var post = await NewPost("Media " + Unique(), "media");
        var client = app.Browser();
        var token = AppFixture.Token(await client.GetStringAsync(Link(post)));
        var name = "song" + Unique() + ".mp3";
        var media = Path.Combine(app.Root, "wwwroot", "media");

        var form = new MultipartFormDataContent
        {
            { new StringContent(token), "__NorridexStreamRequestVerificationToken" },
            { new ByteArrayContent(new byte[] { 1, 2, 3 }), "Files", name },
            { new StringContent("Album1"), "Album" },
            { new StringContent("Artist1"), "Artist" },
            { new StringContent("2024-01-02"), "ReleasedDate" },
            { new ByteArrayContent(new byte[] { 9, 8, 7 }), "File", "cover.png" }
        };
        // An anonymous client can upload. The mp3 and a .meta.json holding the album and a Poster
        // value are stored in wwwroot/media.
        Assert.Equal("success", await (await client.PostAsync("/home/uploadfile", form)).Content.ReadAsStringAsync());
        Assert.True(File.Exists(Path.Combine(media, name)));
        Assert.Contains("Album1", File.ReadAllText(Path.Combine(media, name + ".meta.json")));
        Assert.Contains("\"Poster\":\"CQgH\"", File.ReadAllText(Path.Combine(media, name + ".meta.json")));

        var none = new MultipartFormDataContent { { new StringContent(token), "__NorridexStreamRequestVerificationToken" } };
        Assert.Equal("no file seleted", await (await client.PostAsync("/home/uploadfile", none)).Content.ReadAsStringAsync());

        // The file name is given with its "/media/" prefix. Removing it deletes the stored file.
        var removed = await Post(client, post, "/home/removefile", new() { ["FileName"] = "/media/" + name });
        Assert.Equal("success", await removed.Content.ReadAsStringAsync());
        Assert.False(File.Exists(Path.Combine(media, name)));
    }
}
