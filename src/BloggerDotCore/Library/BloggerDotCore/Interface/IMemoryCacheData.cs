/*
 * Asynchronous get, add and remove of values cached under string keys.
 */
using System.Threading.Tasks;

namespace LordetixTechnologies.BloggerDotCore.Interface
{
    public interface IMemoryCacheData
    {
        Task<T> Get<T>(string key);
        Task Add<T>(string key, T value);
        Task Remove(string key);
    }
}
