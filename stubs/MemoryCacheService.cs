// Stand-in for the maker's GALREVAN.Framework (stubs/): an ICacheService over Microsoft.Extensions.Caching.Memory.
using Microsoft.Extensions.Caching.Memory;

namespace GALREVAN.Framework.Services.Cache
{
    public class MemoryCacheService : ICacheService
    {
        private readonly MemoryCache _memoryCache = new MemoryCache(new MemoryCacheOptions());

        public async Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory)
        {
            return (await _memoryCache.GetOrCreateAsync(key, _ => factory()))!;
        }

        public void Remove(string key)
        {
            if (!key.EndsWith('*'))
            {
                _memoryCache.Remove(key);
                return;
            }

            var prefix = key.TrimEnd('*');
            foreach (var cachedKey in _memoryCache.Keys.OfType<string>().Where(k => k.StartsWith(prefix)).ToList())
            {
                _memoryCache.Remove(cachedKey);
            }
        }
    }
}
