/*
 * Keeps results in one in-memory LazyCache CachingService per instance, so player lookups repeated
 * within 15 seconds reuse the stored result instead of calling App.Api again.
 */
using LazyCache;
using Sidelines.ViewModels;
using System;
using System.Threading.Tasks;

namespace Sidelines.App.Service
{
    public class LocalCache : ServiceBase
    {
        private readonly CachingService _cache;
        public LocalCache()
        {
            _cache = new CachingService();
        }

        /// <summary>
        /// getFunc runs only when cacheKey has no live entry, and the entry is kept for
        /// cacheTimeSeconds.
        /// </summary>
        public Task<T> GetOrAddAsync<T>(string cacheKey, Func<Task<T>> getFunc, int cacheTimeSeconds) where T : class
        {
            return _cache.GetOrAddAsync(cacheKey, getFunc, TimeSpan.FromSeconds(cacheTimeSeconds)); ;
        }

        public Task<PlayerLookupVm> GetOrLoadPlayerVmAsync(Guid playerGuid)
        {
            return GetOrAddAsync(BuildCacheKey(playerGuid), () =>
            {
                return App.Api.LookupPlayer(playerGuid);
            },
            15);
        }

        /// <summary>
        /// The prefix keeps player entries apart from other keys in the same cache.
        /// </summary>
        private string BuildCacheKey(Guid playerGuid)
        {
            return $"LocalPlayerCache_{playerGuid}";
        }
    }
}
