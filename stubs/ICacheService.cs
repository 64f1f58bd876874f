// Stand-in for the maker's GALREVAN.Framework (stubs/): only the members this library calls.
namespace GALREVAN.Framework.Services.Cache
{
    public interface ICacheService
    {
        /// <summary>
        /// Returns the value cached under key, else the factory's value, which is cached.
        /// </summary>
        Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory);

        /// <summary>
        /// Removes key; a key ending in '*' removes every key with that prefix.
        /// </summary>
        void Remove(string key);
    }
}
