/*
 * Integration tests that drive the running app through signed-in HTTP clients and a SignalR hub
 * connection, covering theme upload, theme and template editing, role-gated custom pages and
 * footer widgets. Theme files are packed into an in-memory zip and posted with a verification
 * token taken from a fresh admin page. Each test uses a unique name so its files never clash, and
 * views written under Views/Home are deleted in finally blocks. All tests share one app fixture,
 * so a changed setting is put back afterwards.
 */
using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using LordetixTechnologies.BloggerDotCore;

namespace BloggerDotCore.Tests;

[Collection("app")]
public class ThemesWidgetsTests(AppFixture app)
{
    /// <summary>
    /// Views in this folder are served at "/name", which is why tests write a view here and delete
    /// it afterwards.
    /// </summary>
    string HomeView(string name) => Path.Combine(app.Root, "Views", "Home", name + ".cshtml");

    /// <summary>
    /// Returns the raw response body, which tests compare with "success" or with the refusal
    /// message.
    /// </summary>
    static async Task<string> Upload(HttpClient client, string fileName, params (string Name, string Text)[] files)
    {
        var zip = new MemoryStream();
        // leaveOpen is true so the MemoryStream still works after the archive is disposed, and
        // disposing it writes the zip's central directory, so ToArray must come after this block.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            foreach (var (name, text) in files)
                using (var writer = new StreamWriter(archive.CreateEntry(name).Open())) writer.Write(text);
        // The token is read from /admin/addmedia on every call, and the field name must match the
        // one the server checks.
        var form = new MultipartFormDataContent
        {
            { new StringContent(AppFixture.Token(await client.GetStringAsync("/admin/addmedia"))), "__NorridexStreamRequestVerificationToken" },
            { new ByteArrayContent(zip.ToArray()), "File", fileName }
        };
        return await (await client.PostAsync("/admin/addtheme", form)).Content.ReadAsStringAsync();
    }

    // The single argument of the hub's reply.
    static async Task<T> ReplyOf<T>(HubConnection hub, string reply, string method, params object[] args) =>
        (T)(await Call(hub, reply, [typeof(T)], method, args))[0];

    [Fact]
    public async Task UploadedThemeIsListedNewestFirstAppliedAndShown()
    {
        var admin = await app.SignIn("Admin");
        var name = "thm" + Unique();
        try
        {
            Assert.Equal("success", await Upload(admin, name + ".zip", (name + ".cshtml", $"<h1>{name} page</h1>")));
            await using var hub = await app.Hub(admin, "/themeshub");
            // The list is newest first, so the theme just uploaded sits at index 0.
            var themes = await ReplyOf<List<Template>>(hub, "Themes", "GetThemes");
            Assert.Equal(name, themes[0].Name);
            // Applying the theme is expected to put its view under Views/Home, which the finally
            // block deletes.
            Assert.True(await ReplyOf<bool>(hub, "Applied", "Apply", name));
            Assert.Contains($"<h1>{name} page</h1>", await app.Browser().GetStringAsync("/" + name));
        }
        finally { File.Delete(HomeView(name)); }
    }

    [Fact]
    public async Task AddThemeRefusesTheNameAdminAndAnAuthor()
    {
        var admin = await app.SignIn("Admin");
        var refused = "your file extension must be in .zip and the file name must not equal to admin";
        // The name Admin is refused with the message, and no Themes/Admin folder may appear.
        Assert.Equal(refused, await Upload(admin, "Admin.zip", ("Error.cshtml", "x")));
        Assert.False(Directory.Exists(Path.Combine(app.Root, "Themes", "Admin")));

        var name = "thm" + Unique();
        // The Author's reply is not checked, only that no theme folder was made.
        await Upload(await app.SignIn("Author"), name + ".zip", ("Error.cshtml", "x"));
        Assert.False(Directory.Exists(Path.Combine(app.Root, "Themes", name)));
    }

    [Fact]
    public async Task ThemeFileIsShownAndSaved()
    {
        var admin = await app.SignIn("Admin");
        var name = "thm" + Unique();
        await Upload(admin, name + ".zip", ("Error.cshtml", "theme error " + name), ("Index.cshtml", "index"));
        Assert.Contains("theme error " + name, await admin.GetStringAsync("/admin/viewtheme/" + name));
        await using var hub = await app.Hub(admin, "/themeshub");
        // The file is named "index" here and "INDEX" below, though the entry is Index.cshtml, so
        // lookups ignore case.
        Assert.True(await ReplyOf<bool>(hub, "Update", "UpdateTheme", "index", name, "saved " + name));
        Assert.Equal("saved " + name, (await ReplyOf<Template>(hub, "Theme", "GetTheme", name, "INDEX")).Content);
        // Empty content and a missing file are reported, not thrown.
        Assert.False(await ReplyOf<bool>(hub, "Update", "UpdateTheme", "index", name, ""));
        // A refused update leaves the saved content as it was.
        Assert.Equal("saved " + name, (await ReplyOf<Template>(hub, "Theme", "GetTheme", name, "index")).Content);
        // An unknown file name comes back as null.
        Assert.Null(await ReplyOf<Template>(hub, "Theme", "GetTheme", name, "nosuch"));
    }

    [Fact]
    public async Task TemplateFileIsSavedAndThePublicSiteShowsIt()
    {
        var admin = await app.SignIn("Admin");
        var name = "thm" + Unique();
        // The view exists before the hub reads it, so GetTemplate has content to return.
        File.WriteAllText(HomeView(name), "<h1>before</h1>");
        try
        {
            Assert.Contains("Error.cshtml", await admin.GetStringAsync("/admin/template"));
            await using var hub = await app.Hub(admin, "/themeshub");
            Assert.Equal("<h1>before</h1>", (await ReplyOf<Template>(hub, "Theme", "GetTemplate", name)).Content);
            Assert.True(await ReplyOf<bool>(hub, "Update", "UpdateTemplate", name, $"<h1>after {name}</h1>"));
            Assert.Contains($"<h1>after {name}</h1>", await app.Browser().GetStringAsync("/" + name));
            // Empty content is refused, and the next line checks the file on disk kept the earlier
            // text.
            Assert.False(await ReplyOf<bool>(hub, "Update", "UpdateTemplate", name, ""));
            Assert.Equal($"<h1>after {name}</h1>", File.ReadAllText(HomeView(name)));
            // Updating a template with no file behind it returns false.
            Assert.False(await ReplyOf<bool>(hub, "Update", "UpdateTemplate", "nosuch" + name, "x"));
        }
        finally { File.Delete(HomeView(name)); }
    }

    [Fact]
    public async Task CustomAndDordPagesFollowTheirRoleSettings()
    {
        var name = "thm" + Unique();
        File.WriteAllText(HomeView(name), $"<h1>{name}</h1>");
        var (admin, author, user) = (await app.SignIn("Admin"), await app.SignIn("Author"), await app.SignIn("User"));
        // The fixture is shared, so this setting is put back to "All" in the finally block.
        app.SetSetting("CustomPageRole", "Admin");
        try
        {
            // Refused: anonymous is challenged, a signed-in user forbidden; both land on the login page.
            foreach (var client in new[] { app.Browser(), user })
            {
                var refused = await client.GetAsync("/" + name);
                Assert.Equal(HttpStatusCode.Redirect, refused.StatusCode);
                // Both an anonymous visitor and a plain user are sent to the login page.
                Assert.Contains("/account/login", refused.Headers.Location.ToString(), StringComparison.OrdinalIgnoreCase);
            }
            Assert.Contains($"<h1>{name}</h1>", await admin.GetStringAsync("/" + name));
            // DordPageRole AdminAuthor (the shipped setting).
            Assert.Contains($"<h1>{name}</h1>", await author.GetStringAsync("/dord/" + name));
            // A User is refused the dord page under the AdminAuthor role.
            Assert.Equal(HttpStatusCode.Redirect, (await user.GetAsync("/dord/" + name)).StatusCode);
            // An unknown page redirects to the error page.
            Assert.EndsWith("/home/error", (await admin.GetAsync("/nosuch" + name)).Headers.Location.ToString());
        }
        finally
        {
            app.SetSetting("CustomPageRole", "All");
            File.Delete(HomeView(name));
        }
    }

    [Fact]
    public async Task WidgetIsPlacedShownAndRemoved()
    {
        var admin = await app.SignIn("Admin");
        static int Count(string html, string what) => Regex.Matches(html, what).Count;
        // Singleline lets the dot cross newlines, and the greedy match runs to the last closing
        // footer tag.
        static string Footer(string html) => Regex.Match(html, "<footer>.*</footer>", RegexOptions.Singleline).Value;
        // Baseline counts, since widgets may already be placed, and the new widget's zero-based
        // index equals the count placed before it.
        var placed = Count(await admin.GetStringAsync("/admin/layout"), "/admin/removewidget/Footer/");
        var shown = Count(Footer(await app.Browser().GetStringAsync("/")), "/home/subscribe");
        Assert.Contains("/admin/addwidget/Footer/subscribe/Subscribe", await admin.GetStringAsync("/admin/widgets/Footer"));

        Assert.EndsWith("/admin/layout", (await admin.GetAsync("/admin/addwidget/Footer/subscribe/Subscribe")).Headers.Location.ToString());
        var layout = await admin.GetStringAsync("/admin/layout");
        // For example, with two widgets already placed, the new one's remove link ends in /2.
        Assert.Contains($"Subscribe <a href=\"/admin/removewidget/Footer/{placed}\">", layout);
        Assert.Equal(shown + 1, Count(Footer(await app.Browser().GetStringAsync("/")), "/home/subscribe"));

        // An index past the end changes nothing; the placed one is removed.
        await admin.GetAsync($"/admin/removewidget/Footer/{placed + 5}");
        // The page is unchanged, so an index past the end is ignored.
        Assert.Equal(layout, await admin.GetStringAsync("/admin/layout"));
        await admin.GetAsync($"/admin/removewidget/Footer/{placed}");
        // Both counts are back to their baselines once the widget is removed.
        Assert.Equal(placed, Count(await admin.GetStringAsync("/admin/layout"), "/admin/removewidget/Footer/"));
        Assert.Equal(shown, Count(Footer(await app.Browser().GetStringAsync("/")), "/home/subscribe"));
    }
}
