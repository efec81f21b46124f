/*
 * Tests the admin settings, users and database screens through their SignalR hubs, /settinghub,
 * /accountHub and /database, using admin or user clients. Settings changes are checked in the
 * copy's appsettings.json and in how the site then behaves. Every test that changes a setting
 * restores it in a finally block, because the app and its file are shared with the other test
 * classes.
 */
using System.Net;
using System.Text.Json.Nodes;
using BloggerDotCore.Hubs;
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.BloggerDotCore.Interface;
using Microsoft.AspNetCore.SignalR;

namespace BloggerDotCore.Tests;

[Collection("app")]
public class SettingsUsersTests(AppFixture app)
{
    static readonly Type[] Bool = [typeof(bool)], BoolText = [typeof(bool), typeof(string)];

    // The confirmation mails sent to email, once count of them arrived.
    async Task<int> Mails(string email, int count)
    {
        // Polls the stubs' mail folder up to 50 times, 100 ms apart (about 5 seconds). It counts
        // confirmation mails that contain both the address and "/account/confirm/", and returns
        // the count even if it never reaches the target.
        for (int i = 0; i < 50 && Count() < count; i++) await Task.Delay(100);
        return Count();
        int Count() => app.Mails().Count(m => m.Contains(email) && m.Contains("/account/confirm/"));
    }

    /// <summary>
    /// Reads the copy's appsettings.json again on every call, so each read shows what the hub has
    /// just written.
    /// </summary>
    JsonNode File() => JsonNode.Parse(System.IO.File.ReadAllText(Path.Combine(app.Root, "appsettings.json")));

    [Fact]
    public async Task SettingsScreenShowsTheSettingsAndAFieldSavesThroughItsHub()
    {
        var admin = await app.SignIn("Admin");
        var old = File()["Title"].GetValue<string>();
        Assert.Contains($"value=\"{old}\"", await admin.GetStringAsync("/admin/settings"));
        var hub = await app.Hub(admin, "/settinghub");
        var title = "Blog " + Unique();
        try
        {
            // AddTitle must reply true, write the new title to the file and change the home page's
            // title tag.
            Assert.Equal(true, (await Call(hub, "TitleAdded", Bool, "AddTitle", title))[0]);
            Assert.Equal(title, File()["Title"].GetValue<string>());
            Assert.Contains($"<title>{title}</title>", await app.Browser().GetStringAsync("/"));
        }
        finally { app.SetSetting("Title", old); }
    }

    [Fact]
    public async Task RefusedValuesAreNotStored()
    {
        var hub = await app.Hub(await app.SignIn("Admin"), "/settinghub");
        var max = File()["MaxCount"].ToJsonString();
        // A non-numeric maximum is refused. MaxCount is compared as JSON text, so a change of type
        // would also fail the test.
        Assert.Equal(false, (await Call(hub, "MaxPostAdded", Bool, "AddMaxPost", "ten"))[0]);
        Assert.Equal(max, File()["MaxCount"].ToJsonString());

        // A connection string without MultipleActiveResultSets=true is refused, and so is an empty
        // one, each with its own message. The other file name is never written.
        var refused = await Call(hub, "ConnectionStringAdded", BoolText, "AddConnectionString", "Data Source=other.db");
        Assert.Equal([false, "Connection String must contain MultipleActiveResultSets=true"], refused);
        Assert.Equal([false, "Cannot add empty or null Connection String"], await Call(hub, "ConnectionStringAdded", BoolText, "AddConnectionString", ""));
        Assert.DoesNotContain("other.db", File().ToJsonString());
    }

    [Fact]
    public async Task FreeMailOffWritesTheFixedMailHosts()
    {
        var hub = await app.Hub(await app.SignIn("Admin"), "/settinghub");
        var before = File();
        try
        {
            // The reply carries a Settings object whose SMTP host still equals the one in the file
            // before the change. The file itself then holds fixed SMTP and IMAP hosts, ports and
            // SSL flags, with the free-mail flag off.
            var reply = await Call(hub, "EnabledChange", [typeof(bool), typeof(Settings)], "EnableFreeMail", false);
            Assert.Equal(true, reply[0]);
            Assert.Equal(before["SmtpSetup"]["Host"].GetValue<string>(), ((Settings)reply[1]).SmtpSetup.Host);
            var now = File();
            (string, int, bool) Mail(string key) => (now[key]["Host"].GetValue<string>(), now[key]["Port"].GetValue<int>(), now[key]["IsSSL"].GetValue<bool>());
            Assert.Equal(("smtp.office365.com", 587, true), Mail("SmtpSetup"));
            Assert.Equal(("outlook.office365.com", 143, true), Mail("ImapSetup"));
            Assert.False(now["Enable_Free_Mail_Setup"].GetValue<bool>());
        }
        finally
        {
            // The whole file is written back because several sections changed.
            System.IO.File.WriteAllText(Path.Combine(app.Root, "appsettings.json"), before.ToJsonString());
        }
    }

    [Fact]
    public async Task AllowAnonymousOffSendsSignedOutVisitorsToLogin()
    {
        var hub = await app.Hub(await app.SignIn("Admin"), "/settinghub");
        try
        {
            // With anonymous access off, a signed-out visitor asking for "/" is redirected to the
            // login route. Turning it back on makes "/" answer 200 again.
            Assert.Equal(true, (await Call(hub, "Enabled", Bool, "AllowAnonymous", false))[0]);
            var response = await app.Browser().GetAsync("/");
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.StartsWith("/account/login", response.Headers.Location.AbsolutePath, StringComparison.OrdinalIgnoreCase);

            await Call(hub, "Enabled", Bool, "AllowAnonymous", true);
            Assert.Equal(HttpStatusCode.OK, (await app.Browser().GetAsync("/")).StatusCode);
        }
        finally { app.SetSetting("AllowAnonymous", true); }
    }

    [Fact]
    public async Task AuthorsAreRegisteredListedMailedAndRemoved()
    {
        var hub = await app.Hub(await app.SignIn("Admin"), "/settinghub");
        var name = "writer" + Unique();
        var email = name + "@mail.test";
        // A missing last name is refused with the app's exact message.
        Assert.Equal([false, "please ensure no field  left nulll or empty"], await Call(hub, "Result", BoolText, "Register", email, "Wanda", "", name, "secret1", "Author"));

        Assert.Equal([true, ""], await Call(hub, "Result", BoolText, "Register", email, "Wanda", "Writer", name, "secret1", "Author"));
        // Registering sends one confirmation mail. ResendEmailCode answers an empty string and
        // sends a second one.
        Assert.Equal(1, await Mails(email, 1));
        Assert.Equal("", (await Call(hub, "ResendCode", [typeof(string)], "ResendEmailCode", email, "Wanda", "Writer"))[0]);
        Assert.Equal(2, await Mails(email, 2));

        Type[] list = [typeof(List<UserIdentity>), typeof(string), typeof(int), typeof(bool), typeof(string)];
        var users = (List<UserIdentity>)(await Call(hub, "GetUsers", list, "Get"))[0];
        // The list returned by Get may hold only Admin and Author accounts, and it must include
        // the new author exactly once.
        Assert.All(users, u => Assert.Contains(u.Role, new[] { "Admin", "Author" }));
        var author = Assert.Single(users, u => u.UserName == name);

        Assert.Equal([true, ""], await Call(hub, "Result", BoolText, "Remove", author.Id));
        users = (List<UserIdentity>)(await Call(hub, "GetUsers", list, "Get"))[0];
        Assert.DoesNotContain(users, u => u.UserName == name);
    }

    [Fact]
    public async Task UsersScreenListsSearchesAndRemovesUsers()
    {
        var admin = await app.SignIn("Admin");
        Assert.Contains("/accountHub", await admin.GetStringAsync("/admin/users"));
        var tag = Unique();
        var accounts = app.Service<IAccountService>();
        foreach (var n in new[] { "a", "b", "c" })
        {
            await accounts.Register(n + tag, "First", "Last", "secret1", n + tag + "@mail.test", "User", "127.0.0.1", out var errors, true);
        }
        var hub = await app.Hub(admin, "/accountHub");
        Type[] list = [typeof(List<UserIdentity>), typeof(int), typeof(string)];
        // Other tests also register users, so only the accounts ending in this test's tag are
        // counted.
        Assert.Equal(3, (await Call(hub, "GetUsers", list, "GetUsers"))[0] is List<UserIdentity> all ? all.Count(u => u.UserName.EndsWith(tag)) : 0);
        // Searching "A" plus the tag is expected to find the account registered as "a" plus the
        // tag, and only that one.
        var found = (List<UserIdentity>)(await Call(hub, "GetUsers", list, "SearchUser", "A" + tag))[0];
        var a = Assert.Single(found);
        Assert.Equal("a" + tag, ((UserIdentity)(await Call(hub, "GetUser", [typeof(UserIdentity), typeof(string)], "GetUser", a.Id))[0]).UserName);

        Assert.Equal([true, ""], await Call(hub, "Result", BoolText, "Remove", a.Id));
        // Removing the same id a second time answers "User Not Found!".
        Assert.Equal([false, "User Not Found!"], await Call(hub, "Result", BoolText, "Remove", a.Id));
        var rest = (List<UserIdentity>)(await Call(hub, "GetUsers", list, "SearchUser", tag))[0];
        Assert.Equal([true, ""], await Call(hub, "Result", BoolText, "Removes", rest.Select(u => u.Id).ToList()));
        // After Removes, a search for the tag reports 0 in the reply's second value.
        Assert.Equal(0, (await Call(hub, "GetUsers", list, "SearchUser", tag))[1]);
    }

    [Fact]
    public async Task DatabaseHubRunsStatementsWithTheirValuesAsParameters()
    {
        var hub = await app.Hub(await app.SignIn("Admin"), "/database");
        var table = "T" + Unique();
        // The stored text contains quotes, a "{0}" and a DROP TABLE statement. It comes back
        // unchanged only if values are passed as parameters and not pasted into the SQL.
        var text = "it's {0}'; DROP TABLE " + table + ";--";
        Assert.True((await hub.InvokeAsync<Result>("ExecuteQuery", $"CREATE TABLE {table} (Text TEXT, Stars INTEGER)", Array.Empty<object>())).Done);
        try
        {
            // "{{0}}" in an interpolated string yields a literal "{0}" placeholder. A successful
            // statement reports the word "Successfully" in Error.
            Assert.Equal("Successfully", (await hub.InvokeAsync<Result>("ExecuteQuery", $"INSERT INTO {table} VALUES ({{0}}, {{1}})", new object[] { text, 5 })).Error);
            var added = (Result)(await Call(hub, "Result", [typeof(Result)], "ExecuteMultipleQuery", $"INSERT INTO {table} VALUES ({{0}}, {{1}})", new object[] { "two", 2 }, table))[0];
            Assert.Equal((true, table), (added.Done, added.TableName));

            var rows = (await hub.InvokeAsync<Reader>("ExecuteQueryReader", $"SELECT Text FROM {table} WHERE Stars > {{0}}", new object[] { 4 })).Result;
            // Rows come back as JSON elements, so each column is read with GetProperty.
            Assert.Equal(text, ((System.Text.Json.JsonElement)Assert.Single(rows)).GetProperty("Text").GetString());
            var reader = (Reader)(await Call(hub, "Reader", [typeof(Reader)], "ExecuteMultipleQueryReader", $"SELECT COUNT(*) AS N FROM {table}", Array.Empty<object>(), table))[0];
            // The count is 2 because the text row and the "two" row were both inserted. The
            // Multiple call echoes the table name it was given.
            Assert.Equal((2, table), (((System.Text.Json.JsonElement)reader.Result.Single()).GetProperty("N").GetInt32(), reader.TableName));

            var bad = await hub.InvokeAsync<Result>("ExecuteQuery", "INSERT INTO NoSuchTable VALUES ({0})", new object[] { 1 });
            // A failing statement answers Done false with SQLite's own message instead of
            // throwing.
            Assert.Equal((false, "SQLite Error 1: 'no such table: NoSuchTable'."), (bad.Done, bad.Error));
            Assert.Contains("syntax error", (await hub.InvokeAsync<Reader>("ExecuteQueryReader", "SELEC 1", Array.Empty<object>())).Error);
        }
        finally { await hub.InvokeAsync<Result>("ExecuteQuery", $"DROP TABLE {table}", Array.Empty<object>()); }
    }

    [Fact]
    public async Task DatabaseHubFollowsTheTableRoles()
    {
        var user = await app.Hub(await app.SignIn("User"), "/database");
        // A plain user is refused by both hub methods with a HubException.
        await Assert.ThrowsAsync<HubException>(() => user.InvokeAsync<Reader>("ExecuteQueryReader", "SELECT 1", Array.Empty<object>()));
        await Assert.ThrowsAsync<HubException>(() => user.InvokeAsync<Result>("ExecuteQuery", "SELECT 1", Array.Empty<object>()));

        var settings = await app.Hub(await app.SignIn("Admin"), "/settinghub");
        try
        {
            // Granting the view role to User allows ExecuteQueryReader, which then answers with a
            // null error, while ExecuteQuery stays refused.
            Assert.Equal(true, (await Call(settings, "TableRoleChange", Bool, "ViewTableRole", "User"))[0]);
            Assert.Null((await user.InvokeAsync<Reader>("ExecuteQueryReader", "SELECT 1", Array.Empty<object>())).Error);
            await Assert.ThrowsAsync<HubException>(() => user.InvokeAsync<Result>("ExecuteQuery", "SELECT 1", Array.Empty<object>()));
        }
        finally { app.SetSetting("ViewTableRole", "Admin"); }
    }
}
