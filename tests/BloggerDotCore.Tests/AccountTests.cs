/*
 * Drives the account pages end to end over HTTP against the shared app fixture. It covers
 * registering through the form and the plain-text API, mailed confirmation links, login with
 * return addresses and lockout, new-address checks, password reset, and admin management of
 * profiles. Helper methods create users directly through the account service, post login forms,
 * and pull the newest link out of the captured mails. All tests share one app and one user store,
 * so every user name is made unique with Unique().
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.BloggerDotCore.Interface;

namespace BloggerDotCore.Tests;

[Collection("app")]
public class AccountTests(AppFixture app)
{
    /// <summary>
    /// Resolved from the running app on every access, so it reads the same store the HTTP requests
    /// write to.
    /// </summary>
    private IAccountService Account => app.Service<IAccountService>();

    private async Task<UserIdentity> Register(string userName, string ip = "127.0.0.1", bool confirmed = true, string role = "User")
    {
        await Account.Register(userName, "First", "Last", "secret1", userName.Replace(" ", "") + "@mail.test", role, ip, out var errors, confirmed);
        Assert.Null(errors);
        return await Account.GetUserByName(userName);
    }

    /// <summary>
    /// The optional query is added to both the form page and the post target, so a ReturnUrl
    /// survives the round trip.
    /// </summary>
    private static Task<HttpResponseMessage> Login(HttpClient client, string userName, string password, string query = "") =>
        AppFixture.PostForm(client, "/account/login" + query, "/account/login" + query, new() { ["UserName"] = userName, ["Password"] = password });

    private static Task<string> Text(HttpResponseMessage response) => response.Content.ReadAsStringAsync();

    // the path of the first link in the newest mail that holds the text
    private string MailedLink(string text)
    {
        // Last picks the newest matching mail, so after a resend the new link wins over the old
        // one; it throws when no mail contains the text.
        var mail = app.Mails().Last(m => m.Contains(text));
        return new Uri(Regex.Match(mail, @"href='?(http[^'\s>]+)").Groups[1].Value).PathAndQuery;
    }

    [Fact]
    public async Task RegisterFormRedirectsAndRegisterUserAnswersWithText()
    {
        var client = await app.SignIn("Admin");
        var page = await client.GetStringAsync("/account/register?ReturnUrl=/account/index");
        // The ReturnUrl is asked for as "/account/index" but the form echoes it without its
        // leading slash.
        Assert.Contains("name=\"ReturnUrl\" value=\"account/index\"", page);
        var name = "reg" + Unique();
        // Multipart is used so the three-byte image goes along with the fields; those same bytes
        // are checked on the stored user below.
        var form = new MultipartFormDataContent { { new ByteArrayContent(new byte[] { 1, 2, 3 }), "UserImage", "me.png" } };
        foreach (var (key, value) in new Dictionary<string, string> { ["__NorridexStreamRequestVerificationToken"] = AppFixture.Token(page), ["FirstName"] = "Ann",
            ["LastName"] = "Lee", ["UserName"] = name, ["Email"] = name + "@mail.test", ["Password"] = "secret1", ["Role"] = "Author", ["ReturnUrl"] = "account/index" })
        {
            form.Add(new StringContent(value), key);
        }
        // The posted "account/index" comes back as the redirect "/account/index", with the slash
        // restored.
        Assert.Equal("/account/index", (await client.PostAsync("/account/register", form)).Headers.Location.OriginalString);
        var user = await Account.GetUserByName(name);
        // Registered by an admin, the account is confirmed and takes the posted Author role.
        Assert.True(user.EmailConfirmed);
        Assert.Equal(new byte[] { 1, 2, 3 }, user.UserImage);
        Assert.Equal("Author", user.Role);

        // Loads the register page and posts to registeruser, which answers in plain text instead
        // of redirecting.
        Task<HttpResponseMessage> Api(HttpClient caller, string userName, string password) => AppFixture.PostForm(caller, "/account/register", "/account/registeruser",
            new() { ["UserName"] = userName, ["Password"] = password, ["Email"] = userName + "@mail.test", ["FirstName"] = "A", ["LastName"] = "B" });
        var other = "api" + Unique();
        Assert.Equal("Successfully", await Text(await Api(client, other, "secret1")));
        // A redirect from login means the sign-in succeeded.
        Assert.Equal(HttpStatusCode.Redirect, (await Login(app.Browser(), other, "secret1")).StatusCode);
        // Registering the same name a second time is refused with this exact message.
        Assert.Equal($"Username '{other}' is already taken.", await Text(await Api(client, other, "secret1")));

        // Only an Admin registers without the confirmation mail; a visitor is always sent one.
        var visitor = "api" + Unique();
        Assert.Contains("Confirmation Code has been sent", await Text(await Api(app.Browser(), visitor, "secret1")));
        Assert.False((await Account.GetUserByName(visitor)).EmailConfirmed);

        // A return address that leaves the site is not followed.
        var away = "reg" + Unique();
        var redirected = await AppFixture.PostForm(client, "/account/register", "/account/register",
            new() { ["FirstName"] = "Ann", ["LastName"] = "Lee", ["UserName"] = away, ["Email"] = away + "@mail.test", ["Password"] = "secret1", ["ReturnUrl"] = "/example.org" });
        Assert.Equal("/", redirected.Headers.Location.OriginalString);

        var empty = "reg" + Unique();
        // An empty password is refused with the password-length message, and no account is
        // created.
        var refused = await AppFixture.PostForm(client, "/account/register", "/account/register",
            new() { ["FirstName"] = "Ann", ["LastName"] = "Lee", ["UserName"] = empty, ["Email"] = empty + "@mail.test", ["Password"] = "", ["Role"] = "User" });
        Assert.Contains("Passwords must be at least 6 characters.", await Text(refused));
        Assert.Null(await Account.GetUserByName(empty));
    }

    [Fact]
    public async Task MailedLinkConfirmsTheAddressAndResendMailsANewOne()
    {
        var name = "conf" + Unique();
        // A signed-out caller registers with Verify set, and the reply carries a link to mail the
        // code again.
        var reply = await Text(await AppFixture.PostForm(app.Browser(), "/account/register", "/account/registeruser",
            new() { ["UserName"] = name, ["Password"] = "secret1", ["Email"] = name + "@mail.test", ["FirstName"] = "C", ["LastName"] = "D", ["Verify"] = "true" }));
        Assert.Contains($"href='/account/resendemailcode/{name}@mail.test'", reply);
        // Until the address is confirmed, login answers with a prompt instead of redirecting.
        Assert.Contains("please confirm your email", await Text(await Login(app.Browser(), name, "secret1")));

        var first = MailedLink(name + "@mail.test");
        // Keeps everything up to the last slash and swaps the final token segment for a different
        // one, which must be rejected.
        Assert.Contains("Invalid token.", await app.Browser().GetStringAsync(first[..first.LastIndexOf('/')] + "/QUJD"));
        // The resend mails a new message, so the MailedLink call after it returns the fresh link.
        Assert.Contains("Confirmation Code has been sent", await app.Browser().GetStringAsync($"/account/resendemailcode/{name}@mail.test"));
        var link = MailedLink(name + "@mail.test");
        // The '@' in the address is percent-encoded as %40 in the link path.
        Assert.StartsWith($"/account/confirm/{name}%40mail.test/", link);
        Assert.Contains("your email has been confirmed", await app.Browser().GetStringAsync(link));
        Assert.Equal(HttpStatusCode.Redirect, (await Login(app.Browser(), name, "secret1")).StatusCode);

        // Asking for a resend to an unknown address is answered with a prompt to register.
        Assert.Contains("user not found. please try to register", await app.Browser().GetStringAsync("/account/resendemailcode/nobody@mail.test"));
    }

    [Fact]
    public async Task LoginFollowsReturnUrlAndLogoutSignsOut()
    {
        var name = "log" + Unique();
        await Register(name);
        var client = app.Browser();
        var challenge = await client.GetAsync("/account/index");
        // A signed-out request for a protected page redirects to login with the page encoded as
        // the ReturnUrl.
        Assert.EndsWith("ReturnUrl=%2Faccount%2Findex", challenge.Headers.Location.OriginalString);
        var page = await client.GetStringAsync(challenge.Headers.Location.PathAndQuery);
        Assert.Contains("action=\"/account/login?ReturnUrl=%2Faccount%2Findex\"", page);
        // A fresh browser logs in with an absolute outside address as ReturnUrl and is sent to "/"
        // instead.
        Assert.Equal("/", (await Login(app.Browser(), name, "secret1", "?ReturnUrl=https%3A%2F%2Fexample.org%2F")).Headers.Location.OriginalString);
        // A local ReturnUrl is followed after login.
        Assert.Equal("/account/index", (await Login(client, name, "secret1", "?ReturnUrl=%2Faccount%2Findex")).Headers.Location.OriginalString);
        Assert.Contains($"value=\"{name}@mail.test\"", await client.GetStringAsync("/account/index"));

        // Logout redirects to the login page. The next request to the account page is redirected
        // again, which shows the sign-in cookie is gone.
        Assert.Equal("/account/login", (await client.GetAsync("/account/logout")).Headers.Location.OriginalString);
        Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/account/index")).StatusCode);
    }

    [Fact]
    public async Task EmptyNameIsAskedForAndWrongPasswordIsNotFoundAndTheFifthLocks()
    {
        Assert.Contains("username and password is required", await Text(await Login(app.Browser(), "", "secret1")));
        var name = "lock" + Unique();
        await Register(name);
        // The first four wrong passwords get the same "user not found" answer as an unknown name.
        for (var i = 0; i < 4; i++)
        {
            Assert.Contains("user not found", await Text(await Login(app.Browser(), name, "wrong1")));
        }
        // The fifth wrong try locks the account; after that even the right password is refused
        // with the lock message.
        Assert.Contains("your account has been locked", await Text(await Login(app.Browser(), name, "wrong1")));
        Assert.Contains("your account has been locked", await Text(await Login(app.Browser(), name, "secret1")));
    }

    [Fact]
    public async Task NewAddressIsMailedToTheSiteAndTheLinkStoresIt()
    {
        // The space in the name makes the mailed link carry it escaped: EscapeDataString turns "ip
        // 7" into "ip%207".
        var name = "ip " + Unique();
        await Register(name, "10.0.0.1");
        // The fixture is shared, so the admin may already exist from another test and is created
        // only once.
        if (await Account.GetUserByName("SiteKeeper") == null)
        {
            await Register("SiteKeeper", "10.0.0.2", role: "Admin");
        }
        // The setting is switched on only inside try, and finally switches it off so other tests
        // in the collection log in without the check.
        app.SetSetting("EnableIpVerification", true);
        try
        {
            // A login from an address other than the stored one is answered with this message,
            // spelled exactly as the app sends it, instead of a redirect.
            Assert.Contains("New IpAddress Deteacted!", await Text(await Login(app.Browser(), name, "secret1")));
            var escaped = Uri.EscapeDataString(name);
            // The notice is mailed to the site's own address, not to the user.
            Assert.Contains("To: \"blog@localhost.test\"", app.Mails().Last(m => m.Contains(escaped)));
            var link = MailedLink(escaped);
            Assert.StartsWith($"/account/confirmIpaddress/{escaped}/", link);

            Assert.Contains("Invalid token.", await app.Browser().GetStringAsync(link[..link.LastIndexOf('/')] + "/QUJD"));
            Assert.Contains("Your IpAddress has been validated", await app.Browser().GetStringAsync(link));
            // Following the link stores the address the request came from.
            Assert.Equal("127.0.0.1", (await Account.GetUserByName(name)).IPAddress);
            Assert.Equal(HttpStatusCode.Redirect, (await Login(app.Browser(), name, "secret1")).StatusCode);

            // The admin also logs in from an address other than the one it registered with, yet no
            // mail is sent: the count stays the same.
            var mails = app.Mails().Length;
            Assert.Equal(HttpStatusCode.Redirect, (await Login(app.Browser(), "SiteKeeper", "secret1")).StatusCode);
            Assert.Equal(mails, app.Mails().Length);
        }
        finally
        {
            app.SetSetting("EnableIpVerification", false);
        }
    }

    [Fact]
    public async Task ResetLinkOpensTheFormThatChangesThePassword()
    {
        var user = await Register("pw" + Unique());
        async Task<string> Reset(string email) => await Text(await AppFixture.PostForm(app.Browser(), "/account/resetpassword", "/account/resetpassword", new() { ["Email"] = email }));
        // An unknown address is refused and nothing is mailed.
        Assert.Contains("not found in our system!", await Reset("nobody@mail.test"));
        Assert.Contains("Reset code has been sent", await Reset(user.Email));

        // The reset link is found by its path, which carries the user's Id; the token is its last
        // segment.
        var link = MailedLink("/account/changepassword/" + user.Id);
        var client = app.Browser();
        var form = await client.GetStringAsync(link);
        // The page the link opens pre-fills Id and Token as form values.
        Assert.Contains($"name=\"Id\" value=\"{user.Id}\"", form);
        var token = link.Split('/')[^1];
        Assert.Contains($"name=\"Token\" value=\"{token}\"", form);

        Task<HttpResponseMessage> Change(string tokenValue, string password) => AppFixture.PostForm(client, link, "/account/changepassword",
            new() { ["Id"] = user.Id, ["Token"] = tokenValue, ["NewPassword"] = password });
        // A wrong token is rejected before the password changes.
        Assert.Contains("Invalid token.", await Text(await Change("QUJD", "newpass1")));
        Assert.Contains("your password has been changes successfully", await Text(await Change(token, "newpass1")));
        // The old password is now answered with "user not found", just like a wrong password.
        Assert.Contains("user not found", await Text(await Login(app.Browser(), user.UserName, "secret1")));
        Assert.Equal(HttpStatusCode.Redirect, (await Login(app.Browser(), user.UserName, "newpass1")).StatusCode);
    }

    [Fact]
    public async Task ProfilesAreShownEditedAndManagedByAdmin()
    {
        var target = await Register("prof" + Unique());
        var admin = await app.SignIn("Admin");
        Assert.Contains($"<dd>{target.UserName}</dd>", await admin.GetStringAsync("/account/edit/" + target.Id));
        // An admin edit redirects to "/admin", and the account keeps its Id under the new address.
        var edited = await AppFixture.PostForm(admin, "/account/edit/" + target.Id, "/account/edit", new() { ["Id"] = target.Id, ["Email"] = "new" + target.Email });
        Assert.Equal("/admin", edited.Headers.Location.OriginalString);
        Assert.Equal(target.Id, (await Account.GetUserByEmail("new" + target.Email)).Id);
        var user = await app.SignIn("User");
        // A plain user trying to edit another account is refused, and the address stays unused.
        var refused = await AppFixture.PostForm(user, "/account/index", "/account/edit", new() { ["Id"] = target.Id, ["Email"] = "taken" + target.Email });
        Assert.Contains("account is not found", await Text(refused));
        Assert.Null(await Account.GetUserByEmail("taken" + target.Email));

        // Only the posted fields change: LastName is not sent and keeps its stored value.
        var profile = await AppFixture.PostForm(admin, "/account/index", "/account/editprofile", new() { ["FirstName"] = "Zed", ["PhoneNumber"] = "555", ["ReturnUrl"] = "/account/index" });
        Assert.Equal("/account/index", profile.Headers.Location.OriginalString);
        // The JSON uses camelCase property names.
        var me = JsonDocument.Parse(await admin.GetStringAsync("/account/getuser")).RootElement;
        Assert.Equal("Zed", me.GetProperty("firstName").GetString());
        Assert.Equal("Last", me.GetProperty("lastName").GetString());
        Assert.Equal("555", me.GetProperty("phoneNumber").GetString());

        Assert.Contains($"\"id\":\"{target.Id}\"", await admin.GetStringAsync("/account/getusers"));

        async Task<string> Post(string url, Dictionary<string, string> fields) => await Text(await AppFixture.PostForm(admin, "/account/index", url, fields));
        // updateuser answers plain "success", or "User Not Found!" for an unknown Id.
        Assert.Equal("success", await Post("/account/updateuser", new() { ["Id"] = target.Id, ["LastName"] = "Moved" }));
        Assert.Equal("Moved", (await Account.GetUser(target.Id)).LastName);
        Assert.Equal("User Not Found!", await Post("/account/updateuser", new() { ["Id"] = "none", ["LastName"] = "X" }));

        // A User role is redirected away from the admin endpoints instead of being served.
        Assert.Equal(HttpStatusCode.Redirect, (await user.GetAsync("/account/getusers")).StatusCode);
        Assert.Equal(HttpStatusCode.Redirect, (await AppFixture.PostForm(user, "/account/index", "/account/removeuser", new() { ["Id"] = target.Id })).StatusCode);

        Assert.Equal("success", await Post("/account/removeuser", new() { ["Id"] = target.Id }));
        Assert.Null(await Account.GetUser(target.Id));
        // Removing the same Id a second time reports it as not found.
        Assert.Equal("User Not Found!", await Post("/account/removeuser", new() { ["Id"] = target.Id }));
    }
}
