// Stand-in for the maker's shared framework (GALREVAN.Framework.Cache): the cache service, kept in
// memory. Like a distributed cache, it keeps values serialized and hands out copies.
using System.Text.Json;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.Framework.Cache
{
    public interface ICacheService
    {
        Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory);
        void Remove(string key);
    }

    public class MemoryCacheService : ICacheService
    {
        private readonly MemoryCache _cache = new(new MemoryCacheOptions());

        /// <summary>
        /// Returns a copy of the kept value, or runs the factory and keeps its result unless it is
        /// null.
        /// </summary>
        public async Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory)
        {
            if (_cache.TryGetValue(key, out string? json))
            {
                return JsonSerializer.Deserialize<T>(json!)!;
            }
            var value = await factory();
            if (value != null)
            {
                _cache.Set(key, JsonSerializer.Serialize(value));
            }
            return value;
        }

        public void Remove(string key)
        {
            _cache.Remove(key);
        }
    }
}

namespace GALREVAN.Framework.Cache.Integrations
{
    public static class CacheServiceCollectionExtensions
    {
        public static IServiceCollection RegisterCacheComponents(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddSingleton<ICacheService, MemoryCacheService>();
            return services;
        }
    }
}
