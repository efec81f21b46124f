/*
 * Drives the admin's mail and media features through the shared app, using the HTTP routes and the
 * /messagehub and /mediahub SignalR hubs. Each test makes its names unique with a GUID, then
 * checks the outcome in the hub replies, in the mails the stubs received and in the files under
 * the copy's wwwroot/media.
 */
using System.Net;
using System.Net.Http.Json;
using LordetixTechnologies.BloggerDotCore;

namespace BloggerDotCore.Tests;

[Collection("app")]
public class MessagesMediaTests(AppFixture app)
{
    static readonly Type[] BoolText = [typeof(bool), typeof(string)], MessageList = [typeof(List<ViewMessage>), typeof(string)];

    // The hub's reply as (bool, text).
    static async Task<(bool, string)> Answer(HubConnection hub, string reply, string method, params object[] args)
    {
        var answer = await Call(hub, reply, BoolText, method, args);
        return ((bool)answer[0], (string)answer[1]);
    }

    /// <summary>
    /// Message-list replies arrive as (list, text) and file-list replies as (list, text, text).
    /// Only the list is kept.
    /// </summary>
    static async Task<List<ViewMessage>> Messages(HubConnection hub, string method, params object[] args) =>
        (List<ViewMessage>)(await Call(hub, "Messages", MessageList, method, args))[0];

    static async Task<List<FileModel>> Files(HubConnection hub, string method, params object[] args) =>
        (List<FileModel>)(await Call(hub, "Files", [typeof(List<FileModel>), typeof(string), typeof(string)], method, args))[0];

    /// <summary>
    /// Takes its token from /admin/addmedia. A name containing a dot becomes a file part whose
    /// bytes are the UTF-8 of that name; any other name becomes a text field. For example,
    /// ("Files", "x.mp3") uploads a file x.mp3 containing the text "x.mp3", while ("ReleasedDate",
    /// "2024-05-01") has no dot and is sent as the field ReleasedDate=2024-05-01.
    /// </summary>
    async Task<HttpResponseMessage> PostFiles(HttpClient client, string url, params (string Field, string Name)[] files)
    {
        var page = await client.GetStringAsync("/admin/addmedia");
        var form = new MultipartFormDataContent { { new StringContent(AppFixture.Token(page)), "__NorridexStreamRequestVerificationToken" } };
        foreach (var (field, name) in files)
        {
            if (name.Contains('.')) form.Add(new ByteArrayContent(Bytes(name)), field, name);
            else form.Add(new StringContent(name), field);
        }
        return await client.PostAsync(url, form);
    }

    static byte[] Bytes(string name) => System.Text.Encoding.UTF8.GetBytes(name);

    static async Task<string> Text(Task<HttpResponseMessage> response) => await (await response).Content.ReadAsStringAsync();

    string MediaFile(string name) => Path.Combine(app.Root, "wwwroot", "media", name);

    [Fact]
    public async Task ContactUsMessageIsListedInInboxAndReadAtItsIndex()
    {
        var subject = "Hello " + Guid.NewGuid();
        // An anonymous client takes its token from the login page. The test expects the plain
        // reply "success".
        Assert.Equal("success", await Text(AppFixture.PostForm(app.Browser(), "/account/login", "/home/contactus",
            new() { ["Email"] = "visitor@mail.test", ["Subject"] = subject, ["Message"] = "<b>hi</b>" })));

        var admin = await app.SignIn("Admin");
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/admin/messages")).StatusCode);
        await using var hub = await app.Hub(admin, "/messagehub");
        var inbox = await Messages(hub, "SearchByLabel", "Inbox");
        // The mail is opened by its position in the Inbox list the hub returned, so the markup in
        // its body must come back HTML-encoded.
        var page = await admin.GetStringAsync("/admin/readmail/Inbox/" + inbox.FindIndex(x => x.Subject == subject));

        Assert.Contains(subject, page);
        Assert.Contains("&lt;b&gt;hi&lt;/b&gt;", page);
    }

    [Fact]
    public async Task SentMailReachesAddressAndSubscribersAndIsKeptAsSent()
    {
        var subscriber = Guid.NewGuid().ToString("N") + "@mail.test";
        await AppFixture.PostForm(app.Browser(), "/account/login", "/home/subscribe", new() { ["Email"] = subscriber });
        var subject = "News " + Guid.NewGuid();
        var admin = await app.SignIn("Admin");
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/admin/newmail")).StatusCode);
        await using var hub = await app.Hub(admin, "/messagehub");

        // Send is passed a true last argument, and the test then expects the same subject both at
        // the given address and at the subscriber added above.
        var (done, error) = await Answer(hub, "Result", "Send", "friend@mail.test", subject, "<p>news body</p>", true);

        Assert.True(done, error);
        var mails = app.Mails().Where(x => x.Contains(subject)).ToList();
        Assert.Contains(mails, x => x.Contains("To: \"friend@mail.test\""));
        Assert.Contains(mails, x => x.Contains(subscriber));
        var sent = await Messages(hub, "SearchByLabel", "Sent");
        Assert.Contains("<p>news body</p>", await admin.GetStringAsync("/admin/readmail/Sent/" + sent.FindIndex(x => x.Subject == subject)));
    }

    [Fact]
    public async Task SaveKeepsADraftFoundByItsDateAndAnEmptyFieldKeepsNothing()
    {
        var admin = await app.SignIn("Admin");
        await using var hub = await app.Hub(admin, "/messagehub");
        var subject = "Draft " + Guid.NewGuid();
        // Save answers with true and an empty text.
        Assert.Equal((true, ""), await Answer(hub, "Result", "Save", "later@mail.test", subject, "<p>d</p>"));

        // Both searches use the same draft label. One searches by today's date and the other by a
        // date long past, so the new draft must appear in the first result only.
        var today = await Messages(hub, "SearchByDate", DateTime.Now.ToString("yyyy-MM-dd"), "Draft");
        var old = await Messages(hub, "SearchByDate", "2001-01-01", "Draft");
        Assert.Contains(today, x => x.Subject == subject && x.To == "later@mail.test");
        Assert.DoesNotContain(old, x => x.Subject == subject);

        var empty = "Empty " + Guid.NewGuid();
        // An empty body on Send and an empty address on Save get the same refusal. Nothing is then
        // found among the drafts or in the stubs' mails.
        var refused = (false, "please ensure that no field left empty");
        Assert.Equal(refused, await Answer(hub, "Result", "Send", "friend@mail.test", empty, "", true));
        Assert.Equal(refused, await Answer(hub, "Result", "Save", "", empty, "<p>d</p>"));
        var drafts = await Messages(hub, "SearchByLabel", "Draft");
        Assert.DoesNotContain(drafts, x => x.Subject == empty);
        Assert.DoesNotContain(app.Mails(), x => x.Contains(empty));
    }

    [Fact]
    public async Task AddedMediaIsListedByCategoryAndNameThenDeleted()
    {
        var id = Guid.NewGuid().ToString("N");
        var admin = await app.SignIn("Admin");
        // Two files, three text fields and one poster file all go to a single /admin/addmedia
        // post.
        Assert.Equal("success", await Text(PostFiles(admin, "/admin/addmedia", ("Files", id + ".mp3"), ("Files", id + ".pdf"),
            ("Album", "Album"), ("Artist", "Artist"), ("ReleasedDate", "2024-05-01"), ("File", id + "-poster.png"))));
        // The album fields are kept in a .meta.json file beside the audio file.
        Assert.Contains("\"Album\":\"Album\"", File.ReadAllText(MediaFile(id + ".mp3.meta.json")));

        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/admin/media")).StatusCode);
        await using var hub = await app.Hub(admin, "/mediahub");
        Assert.Contains(await Files(hub, "GetFileByCategory", "Audio"), x => x.FilePath == "media/" + id + ".mp3");
        var named = await Files(hub, "GetFileByName", id, "");
        // The name search matches both uploads, as an Audio entry and a Document entry, and
        // nothing else.
        Assert.Equal(new[] { "Audio", "Document" }, named.Select(x => x.Type).Order());

        // DeleteFiles takes the paths from the listing and must remove both files and the audio
        // file's metadata.
        Assert.Equal((true, ""), await Answer(hub, "Delete", "DeleteFiles", named.Select(x => x.FilePath).ToList()));
        Assert.False(File.Exists(MediaFile(id + ".mp3")) || File.Exists(MediaFile(id + ".pdf")) || File.Exists(MediaFile(id + ".mp3.meta.json")));
    }

    [Fact]
    public async Task UploadedFileIsServedAtItsAddressAndRemovedByName()
    {
        var name = Guid.NewGuid().ToString("N") + ".png";
        var admin = await app.SignIn("Admin");
        // /admin/upload answers with the stored file as a FileModel. Its FilePath is then fetched
        // and must return the uploaded bytes.
        var file = await (await PostFiles(admin, "/admin/upload", ("File", name))).Content.ReadFromJsonAsync<FileModel>();
        Assert.Equal(("png", "Image"), (file.Extension, file.Type));
        Assert.Equal(Bytes(name), await admin.GetByteArrayAsync(file.FilePath));

        var remove = () => Text(AppFixture.PostForm(admin, "/admin/addmedia", "/admin/remove", new() { ["FileName"] = name }));
        // The first remove answers "true" and the file then returns 404. A second remove of the
        // same name answers "false".
        Assert.Equal("true", await remove());
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync(file.FilePath)).StatusCode);
        Assert.Equal("false", await remove());
    }

    [Fact]
    public async Task FaviconIsStoredAsTheSiteIcon()
    {
        var admin = await app.SignIn("Admin");
        Assert.Equal("true", await Text(PostFiles(admin, "/admin/uploadfavicon", ("File", "icon.png"))));
        // The uploaded favicon must be served back unchanged at /DS__favicon.png.
        Assert.Equal(Bytes("icon.png"), await admin.GetByteArrayAsync("/DS__favicon.png"));
    }

    [Fact]
    public async Task MistakesAreAnsweredAndKeepNothing()
    {
        var id = Guid.NewGuid().ToString("N");
        var admin = await app.SignIn("Admin");
        // A post with no file gets the reply text exactly as the app sends it. A release date that
        // cannot be read gets an answer quoting "someday", and the audio file is not kept.
        Assert.Equal("no file seleted", await Text(PostFiles(admin, "/admin/addmedia", ("Album", "Album"))));
        Assert.Contains("someday", await Text(PostFiles(admin, "/admin/addmedia", ("Files", id + ".mp3"), ("Album", "A"), ("Artist", "B"), ("ReleasedDate", "someday"))));
        Assert.False(File.Exists(MediaFile(id + ".mp3")));

        await using var hub = await app.Hub(admin, "/mediahub");
        // Deleting a file that was never stored answers false with a non-empty error.
        var (deleted, error) = await Answer(hub, "Delete", "DeleteFile", "media/" + id + ".png");
        Assert.False(deleted);
        Assert.NotEmpty(error);
    }
}
