/*
 * Runs the blog app in memory on a throwaway copy of its project folder, next to a separately
 * started stubs program that answers the IP lookup and acts as an SMTP server writing each mail to
 * a folder. The constructor copies the folder, starts the stubs on two free loopback ports and
 * writes those ports into the copy's appsettings.json, all before the host is built. The helpers
 * give tests signed-in HTTP clients, SignalR connections that carry those clients' cookies, hub
 * calls that wait for a named reply, and the mails received so far.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using LordetixTechnologies.BloggerDotCore.Interface;

namespace BloggerDotCore.Tests;

/// <summary>
/// Every test class marked [Collection("app")] shares this one fixture, so the app, the stubs and
/// the temp folder are created once, and xUnit runs those classes one after another rather than in
/// parallel.
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture> { }

/// <summary>
/// The program on a copy of its content root, with the stubs program (IP service and mail) on
/// free loopback ports. Tests never touch tracked files.
/// </summary>
public class AppFixture : WebApplicationFactory<Startup>
{
    public string Root { get; }
    public string MailDir { get; }
    private readonly Process Stubs;

    public AppFixture()
    {
        // The repository root is two folders above this source file, whose path CallerFilePath
        // fills in at compile time. Root is a new folder under the temp directory, named by a
        // fresh GUID.
        var repo = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(SourceFile()), "..", ".."));
        Root = Path.Combine(Path.GetTempPath(), "blog-tests-" + Guid.NewGuid().ToString("N"));
        Copy(Path.Combine(repo, "src", "BloggerDotCore"), Root);
        MailDir = Path.Combine(Root, "mails");
        int http = FreePort(), smtp = FreePort();
        // Takes the first Services.dll found anywhere under the stubs bin folder, so the stubs
        // must already be built. First throws if there is none.
        var services = Directory.GetFiles(Path.Combine(repo, "stubs", "Services", "bin"), "Services.dll", SearchOption.AllDirectories).First();
        Stubs = Process.Start(new ProcessStartInfo("dotnet", $"\"{services}\" --http-url http://127.0.0.1:{http} --smtp-port {smtp} --mail-dir \"{MailDir}\"") { RedirectStandardOutput = true });
        // Blocks until the stubs print their first line, so the ports are listening before any
        // test uses them.
        Stubs.StandardOutput.ReadLine();
        // These values go into the copy before the host is built, so the app reads them when it
        // starts.
        SetSetting("PublicIPAddressService", $"http://127.0.0.1:{http}/");
        SetSetting("SmtpSetup:Port", smtp);
        // Relative paths and WebApplicationFactory's content-root lookup both resolve to the copy
        // instead of the source tree.
        Environment.CurrentDirectory = Root;
        Environment.SetEnvironmentVariable("ASPNETCORE_TEST_CONTENTROOT_BLOGGERDOTCORE", Root);
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseContentRoot(Root).UseEnvironment("Production");
    }

    protected override void Dispose(bool disposing)
    {
        // The host is stopped first, then the stubs are killed together with their whole process
        // tree. If a locked file stops the folder from being deleted, that IOException is ignored.
        base.Dispose(disposing);
        Stubs.Kill(true);
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }

    /// <summary>
    /// A colon-separated key walks nested objects. For example, "SmtpSetup:Port" with 2525 sets
    /// root["SmtpSetup"]["Port"] to 2525. Every section before the last part must already exist.
    /// </summary>
    public void SetSetting(string key, object value)
    {
        var path = Path.Combine(Root, "appsettings.json");
        var root = JsonNode.Parse(File.ReadAllText(path));
        var parts = key.Split(':');
        var parent = parts.SkipLast(1).Aggregate(root, (node, part) => node[part]);
        parent[parts[^1]] = JsonValue.Create(value);
        File.WriteAllText(path, root.ToJsonString());
    }

    /// <summary>
    /// Eight hex digits no other call returns: keeps each test's names apart.
    /// </summary>
    public static string Unique() => Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Each call opens a new scope, so scoped services are not shared between two calls.
    /// </summary>
    public T Service<T>() => Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// A browser-like client: https, cookies kept, redirects not followed.
    /// </summary>
    public HttpClient Browser() => CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri("https://localhost"), AllowAutoRedirect = false });

    /// <summary>
    /// The antiforgery token of a page's form.
    /// </summary>
    public static string Token(string html) => Regex.Match(html, "name=\"__NorridexStreamRequestVerificationToken\"[^>]*value=\"([^\"]+)\"").Groups[1].Value;

    public static async Task<HttpResponseMessage> PostForm(HttpClient client, string formPage, string url, Dictionary<string, string> fields)
    {
        var page = await client.GetStringAsync(formPage);
        // The form page is fetched first so its token, and any cookie that page sets, go with the
        // post. The caller's dictionary is changed in place.
        fields["__NorridexStreamRequestVerificationToken"] = Token(page);
        return await client.PostAsync(url, new FormUrlEncodedContent(fields));
    }

    /// <summary>
    /// A confirmed account of that role, signed in on a new client.
    /// </summary>
    public async Task<HttpClient> SignIn(string role, string userName = null)
    {
        userName ??= role.ToLower() + Unique();
        await Service<IAccountService>().Register(userName, "First", "Last", "secret1", userName + "@mail.test", role, "127.0.0.1", out var errors, true);
        Assert.Null(errors);
        var client = Browser();
        var response = await PostForm(client, "/account/login", "/account/login", new() { ["UserName"] = userName, ["Password"] = "secret1" });
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return client;
    }

    public async Task<HubConnection> Hub(HttpClient signedIn, string path)
    {
        // The hub connection does not share the HttpClient's cookie store, so the cookies are
        // copied into a Cookie header. Requests go to the in-memory test server over long polling.
        var cookies = string.Join("; ", Cookies(signedIn));
        var connection = new HubConnectionBuilder().WithUrl(new Uri(new Uri("https://localhost"), path), o =>
        {
            o.HttpMessageHandlerFactory = _ => Server.CreateHandler();
            o.Transports = HttpTransportType.LongPolling;
            o.Headers["Cookie"] = cookies;
        }).Build();
        await connection.StartAsync();
        return connection;
    }

    /// <summary>
    /// Calls a hub method; returns the arguments of the reply the hub sends back.
    /// </summary>
    public static async Task<object[]> Call(HubConnection hub, string reply, Type[] types, string method, params object[] args)
    {
        var answer = new TaskCompletionSource<object[]>();
        // The reply handler is registered before the invocation, so a reply sent during the call
        // is not missed. TrySetResult keeps only the first reply. Disposing the subscription
        // removes the handler. If no reply arrives within 20 seconds, a TimeoutException is
        // thrown.
        using (hub.On(reply, types, a => { answer.TrySetResult(a); return Task.CompletedTask; }))
        {
            await hub.InvokeCoreAsync(method, args);
            return await answer.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }
    }

    /// <summary>
    /// The cookies a client holds for the site.
    /// </summary>
    private static IEnumerable<string> Cookies(HttpClient client)
    {
        // Reads HttpMessageInvoker's private _handler field and follows InnerHandler until it
        // reaches a type named CookieContainerHandler. That handler's Container property holds the
        // cookies, so the chain must contain it.
        var field = typeof(HttpMessageInvoker).GetField("_handler", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var handler = (DelegatingHandler)field.GetValue(client);
        while (handler is not null && handler.GetType().Name != "CookieContainerHandler")
        {
            handler = handler.InnerHandler as DelegatingHandler;
        }
        var container = (CookieContainer)handler.GetType().GetProperty("Container").GetValue(handler);
        return container.GetCookies(new Uri("https://localhost")).Select(c => c.Name + "=" + c.Value);
    }

    /// <summary>
    /// The text of every mail the stubs program got, newest last; quoted-printable undone.
    /// </summary>
    public string[] Mails() => Directory.Exists(MailDir)
        ? Directory.GetFiles(MailDir).Order().Select(f => File.ReadAllText(f).Replace("=\r\n", "").Replace("=3D", "=")).ToArray()
        : Array.Empty<string>();

    private static string SourceFile([System.Runtime.CompilerServices.CallerFilePath] string path = "") => path;

    private static int FreePort()
    {
        // Port 0 lets the OS choose a free loopback port. The port is read back and released so
        // the stubs can take it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static void Copy(string from, string to)
    {
        foreach (var dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
        {
            Directory.CreateDirectory(dir.Replace(from, to));
        }
        Directory.CreateDirectory(to);
        // Directories are created first so every file has its target folder. Files under bin, obj
        // or node_modules, and any path containing ".db", are not copied.
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories).Where(f => !Regex.IsMatch(f, @"[/\\](bin|obj|node_modules)[/\\]|\.db")))
        {
            File.Copy(file, file.Replace(from, to));
        }
    }
}
