// Stand-in for the public IP address service and the mail (SMTP) server used by BloggerDotCore,
// for local runs and tests. It is NOT the real services: the HTTP endpoint echoes the caller's
// address as plain text, and every mail received is written as a raw .eml file into a folder.
// Settings (argument, else default):
//   --http-url  http://127.0.0.1:5081
//   --smtp-port 2525 (on 127.0.0.1, no TLS, no AUTH)
//   --mail-dir  ./mails
using System.Buffers;
using System.Net;
using SmtpServer;
using SmtpServer.Protocol;
using SmtpServer.Storage;

string Setting(string name, string fallback)
{
    int i = Array.IndexOf(args, name);
    if (i >= 0 && i + 1 < args.Length)
    {
        return args[i + 1];
    }
    return fallback;
}

string httpUrl = Setting("--http-url", "http://127.0.0.1:5081");
int smtpPort = int.Parse(Setting("--smtp-port", "2525"));
string mailDir = Path.GetFullPath(Setting("--mail-dir", "mails"));
Directory.CreateDirectory(mailDir);

var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
app.Urls.Add(httpUrl);
app.MapGet("/{**path}", (HttpContext context) =>
{
    IPAddress? address = context.Connection.RemoteIpAddress;
    if (address != null && address.IsIPv4MappedToIPv6)
    {
        address = address.MapToIPv4();
    }
    return Results.Text(address?.ToString() ?? string.Empty, "text/plain");
});

var options = new SmtpServerOptionsBuilder()
    .ServerName("localhost")
    .Endpoint(endpoint => endpoint.Endpoint(new IPEndPoint(IPAddress.Loopback, smtpPort)))
    .Build();
var services = new SmtpServer.ComponentModel.ServiceProvider();
services.Add(new FileMessageStore(mailDir));
var smtp = new SmtpServer.SmtpServer(options, services);

Console.WriteLine($"Stub services: public IP on {httpUrl}, SMTP on 127.0.0.1:{smtpPort}, mails saved to {mailDir}");
Task smtpTask = smtp.StartAsync(app.Lifetime.ApplicationStopping);
await app.RunAsync();
await smtpTask;

/// <summary>
/// Writes each received message, exactly as received, to its own .eml file.
/// </summary>
class FileMessageStore : MessageStore
{
    private readonly string Folder;

    public FileMessageStore(string folder)
    {
        Folder = folder;
    }

    public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
    {
        string name = $"{DateTime.UtcNow:yyyyMMdd'T'HHmmssfff'Z'}-{Guid.NewGuid()}.eml";
        await using var file = File.Create(Path.Combine(Folder, name));
        foreach (ReadOnlyMemory<byte> segment in buffer)
        {
            await file.WriteAsync(segment, cancellationToken);
        }
        return SmtpResponse.Ok;
    }
}
