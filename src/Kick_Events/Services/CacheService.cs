/*
 * Stores values in browser local storage, each wrapped with an absolute expiry time and kept under
 * a lower-cased key. A timer started in the constructor runs ClearExpiredCacheItemsAsync at once
 * and then every five minutes, removing entries whose expiry has passed. Reads also remove an
 * expired entry when they meet one. Other methods remove one key, every key with a given prefix,
 * or all keys.
 */
using Blazored.LocalStorage;
using Microsoft.Extensions.Logging;

namespace Kick_Events.Services
{
    public class CacheService
    {
        private readonly ILocalStorageService localStorage;
        private readonly ILogger logger;
        /// <summary>
        /// Holds the sweep timer; the field keeps it referenced for as long as the service lives.
        /// </summary>
        private Timer timer;

        public CacheService(ILocalStorageService localStorage, ILogger<CacheService> logger)
        {
            this.localStorage = localStorage;
            this.logger = logger;
            // Due time zero runs the first sweep immediately, then once every five minutes.
            timer = new Timer(async _ =>
            {
                await ClearExpiredCacheItemsAsync();
            }, null, TimeSpan.Zero, TimeSpan.FromMinutes(5));
        }
        public async Task SetCacheItemAsync<T>(string key, T data, TimeSpan duration)
        {
            // Expiry is stored as a point in time: a 10 minute duration set at 12:00 UTC makes the
            // entry stale after 12:10.
            var cacheEntry = new CacheEntry<T>
            {
                Data = data,
                Expiration = DateTimeOffset.UtcNow.Add(duration)
            };
            Console.WriteLine("Setting cache item for key: " + key);
            // Lower-casing the key lets later reads and removals use any casing of the same key.
            await localStorage.SetItemAsync(key.ToLower(), cacheEntry);
        }

        public async Task<T> GetCacheItemAsync<T>(string key)
        {
            var cacheEntry = await localStorage.GetItemAsync<CacheEntry<T>>(key.ToLower());
            // Both an absent entry and one past its expiry return default for T, which is null for
            // reference types and 0 for int.
            if (cacheEntry == null || cacheEntry.Expiration < DateTimeOffset.UtcNow)
            {
                if (cacheEntry != null && cacheEntry.Expiration < DateTimeOffset.UtcNow)
                {
                    // Removes the stale entry so it is not read again.
                    await localStorage.RemoveItemAsync(key.ToLower());
                }
                return default;
            }
            Console.WriteLine("Cache hit for key: " + key);
            return cacheEntry.Data;
        }
        public async Task RemoveCacheItemAsync(string key)
        {
            Console.WriteLine("Removing cache item for key: " + key);
            await localStorage.RemoveItemAsync(key.ToLower());
        }

        public async Task RemoveCacheItemByPathAsync(string path)
        {
            // remove all keys that start with the path - getting all possible versions of keys from local storage
            var keys = await localStorage.KeysAsync();
            foreach (var key in keys)
            {
                // Case-insensitive prefix match, so the path "events/" removes both "events/1" and
                // "Events/2".
                if (key.ToLower().StartsWith(path.ToLower()))
                {
                    Console.WriteLine("Removing cache item for key: " + key);
                    await localStorage.RemoveItemAsync(key);
                }
            }
        }

        public async Task ClearExpiredCacheItemsAsync()
        {
            Console.WriteLine("Clearing expired cache items");
            var keys = await localStorage.KeysAsync();
            Console.WriteLine("Found " + keys.Count().ToString() + " storage keys");
            foreach (var key in keys)
            {
                // The two auth keys are skipped, so the sweep never removes them.
                if(key.ToLower() == "authtokenexpiry" || key.ToLower() == "authtoken")
                {
                    continue;
                }
                try
                {

                    // Each key is read as CacheEntry<object> only to check its expiry; a value
                    // that cannot be read this way goes to the catch, and the loop moves on to the
                    // next key.
                    var cacheEntry = await localStorage.GetItemAsync<CacheEntry<object>>(key);
                    if(cacheEntry == null)
                    {
                        Console.WriteLine("Unable to get key " + key);
                    }
                        if (cacheEntry != null && cacheEntry.Expiration < DateTimeOffset.UtcNow)
                    {
                        await localStorage.RemoveItemAsync(key);
                        Console.WriteLine("Removed expired cache item for key: " + key);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Can't remove cache item " + key + ", reason: " + ex.Message);

                }

            }
        }

        public async Task ClearAllAsync()
        {
            var keys = await localStorage.KeysAsync();
            foreach (var key in keys)
            {
                // Removes every key, including the auth keys that the expiry sweep skips.
                await localStorage.RemoveItemAsync(key);
            }
            Console.WriteLine("Cleared all cache items");
        }
    }
}
