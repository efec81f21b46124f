/*
 * Gives the site its settings from appsettings.json in the content root, both as raw values by
 * colon-separated key and as the typed Settings object. Reads go through Read, which either parses
 * the file each time or, with caching on, keeps one parsed JsonObject per file path in a static
 * dictionary shared by all instances. Add rewrites the whole file and drops the cached copy so the
 * next read sees the change. All file and cache access is serialised on one static lock.
 */
using LordetixTechnologies.BloggerDotCore.Data;
using LordetixTechnologies.Extension;
using Microsoft.Extensions.Hosting;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace LordetixTechnologies.BloggerDotCore
{
    public interface IConfiguration
    {
        object this[string key] { get; }
        Task Add(string key, object value);
        Settings Settings { get; }
    }

    /// <summary>
    /// Reads and writes the settings in appsettings.json of the content root. A key such as
    /// "SmtpSetup:Port" names a value inside a nested object.
    /// </summary>
    public class Configuration : IConfiguration
    {
        /// <summary>
        /// One lock for every instance, guarding both the shared cache and the file reads and
        /// writes.
        /// </summary>
        private static readonly object FileLock = new object();
        /// <summary>
        /// Keyed by full file path; entries last for the process and are shared by every instance
        /// that has caching on.
        /// </summary>
        private static readonly Dictionary<string, JsonObject> Cache = new Dictionary<string, JsonObject>();
        /// <summary>
        /// Case-insensitive names let camelCase JSON fill the PascalCase Settings, and numbers
        /// written as strings still read into int fields such as Port.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString
        };
        private readonly string JsonFilePath;
        private readonly bool EnableCache;

        public Configuration(Database database, IHostEnvironment hostEnvironment, bool enableCache)
        {
            JsonFilePath = Path.Combine(hostEnvironment.ContentRootPath, "appsettings.json");
            EnableCache = enableCache;
        }

        public object this[string key]
        {
            get
            {
                JsonNode node = Read();
                // Walks one level per colon part, so "SmtpSetup:Port" reads
                // root["SmtpSetup"]["Port"]. A missing level makes node null and keeps it null, so
                // the indexer returns null rather than throwing.
                foreach (var part in key.Split(':'))
                {
                    node = node?[part];
                }
                return ToValue(node);
            }
        }

        /// <summary>
        /// Deserializes the whole root on every access, giving a new Settings object each time;
        /// with caching off this also re-reads the file.
        /// </summary>
        public Settings Settings => Read().Deserialize<Settings>(JsonOptions);

        public Task Add(string key, object value)
        {
            lock (FileLock)
            {
                // Parses the file fresh, bypassing the cache, so the write starts from what is on
                // disk.
                var root = Parse(JsonFilePath);
                var parts = key.Split(':');
                var parent = root;
                // Walks or creates each intermediate object, and a part holding a non-object value
                // is replaced by an empty object. For "SmtpSetup:Port" only SmtpSetup is walked,
                // and Port is then set on it.
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    if (parent[parts[i]] is not JsonObject child)
                    {
                        child = new JsonObject();
                        parent[parts[i]] = child;
                    }
                    parent = child;
                }
                parent[parts[^1]] = JsonSerializer.SerializeToNode(value);
                File.WriteAllText(JsonFilePath, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                // Dropping the cached copy makes the next Read parse the rewritten file.
                Cache.Remove(JsonFilePath);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The value of one key of the file, read as T.
        /// </summary>
        public static Task<object> Get<T>(string key, string jsonFilePath)
        {
            // Parses the given file without the cache, binds it to T, then reads the property
            // named key by reflection; an unknown key gives null. Get<Settings>("Title", path)
            // yields the Title string as an object.
            T data;
            lock (FileLock)
            {
                data = Parse(jsonFilePath).Deserialize<T>(JsonOptions);
            }
            return Task.FromResult(typeof(T).GetProperty(key)?.GetValue(data));
        }

        private JsonObject Read()
        {
            lock (FileLock)
            {
                // With caching on, the returned object is the cached instance itself, so all
                // readers share it.
                if (!EnableCache)
                {
                    return Parse(JsonFilePath);
                }
                if (!Cache.TryGetValue(JsonFilePath, out var root))
                {
                    root = Parse(JsonFilePath);
                    Cache[JsonFilePath] = root;
                }
                return root;
            }
        }

        private static JsonObject Parse(string jsonFilePath)
        {
            // Throws when the file is missing, unreadable JSON, or its root is not an object.
            return JsonNode.Parse(File.ReadAllText(jsonFilePath)).AsObject();
        }

        private static object ToValue(JsonNode node)
        {
            // Objects and arrays come back as JsonNode; only plain values are converted through
            // the JsonElement ToValue extension.
            if (node is not JsonValue value)
            {
                return node;
            }
            return value.GetValue<JsonElement>().ToValue();
        }
    }

    /// <summary>
    /// The typed form of appsettings.json.
    /// </summary>
    public class Settings
    {
        public string Title { get; set; }
        public string Keywords { get; set; }
        public string Description { get; set; }
        public int MaxCount { get; set; }
        public bool EnableCache { get; set; }
        public bool AllowAnonymous { get; set; }
        public bool EnableIpVerification { get; set; }
        public string ModifyTableRole { get; set; }
        public string ViewTableRole { get; set; }
        public string CustomPageRole { get; set; }
        public string DordPageRole { get; set; }
        public bool WaterMarkEnable { get; set; }
        public bool Enable_Facebook_Page { get; set; }
        public bool Enable_Free_Mail_Setup { get; set; }
        public string FacebookPageId { get; set; }
        public string FacebookUserAccessToken { get; set; }
        public string BlogAddress { get; set; }
        public string PublicIPAddressService { get; set; }
        /// <summary>
        /// Its UserName is also the sender address for every mail EmailService sends.
        /// </summary>
        public MailSetup SmtpSetup { get; set; }
        public MailSetup ImapSetup { get; set; }
        public ConnectionStrings ConnectionStrings { get; set; }
    }

    public class MailSetup
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public bool IsSSL { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class ConnectionStrings
    {
        public string ConnectionString { get; set; }
    }
}
