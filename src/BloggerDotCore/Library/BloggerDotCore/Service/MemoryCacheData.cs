/*
 * Puts the injected IMemoryCache behind the async cache contract; every call runs synchronously
 * and returns a finished task.
 */
using LordetixTechnologies.BloggerDotCore.Interface;
using Microsoft.Extensions.Caching.Memory;
using System.Threading.Tasks;

namespace LordetixTechnologies.BloggerDotCore.Service
{
    /// <summary>
    /// Entries of the shared IMemoryCache, each of size 1 (Startup sets a SizeLimit).
    /// </summary>
    public class MemoryCacheData : IMemoryCacheData
    {
        private readonly IMemoryCache MemoryCache;

        public MemoryCacheData(IMemoryCache memoryCache)
        {
            MemoryCache = memoryCache;
        }

        public Task<T> Get<T>(string key)
        {
            // A missing key, or a stored value that is not of type T, gives default(T), such as
            // null for a class.
            return Task.FromResult(MemoryCache.TryGetValue(key, out T value) ? value : default);
        }

        public Task Add<T>(string key, T value)
        {
            // A cache with a SizeLimit rejects entries that have no size, so each entry counts as
            // 1; adding an existing key replaces its value.
            MemoryCache.Set(key, value, new MemoryCacheEntryOptions { Size = 1 });
            return Task.CompletedTask;
        }

        public Task Remove(string key)
        {
            MemoryCache.Remove(key);
            return Task.CompletedTask;
        }
    }
}
