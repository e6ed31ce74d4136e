/*
 * Static helpers that the cache repositories share. They store values as JSON strings in the
 * distributed cache, read them back, remove them and build institute/branch keys. They also create
 * MassTransit request clients that repositories use to ask other services for data the cache
 * lacks. Every write gives an entry one-hour absolute and sliding expiry.
 */
using Core.CL.Helper;

using Core.CL.RabbitMq.Queues;
using MassTransit;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cache.CacheRepositories
{
    public static class GenericCache
    {
        /// <summary>
        /// The address is the configured RabbitMQ server path followed by the queue enum's name.
        /// Each request waits at most 60 seconds for a reply.
        /// </summary>
        public static IRequestClient<T> GetClient<T>(IConfiguration configuration, IBus bus, RabbitMqQueues.RequestResponseQueues responseQueue)
            where T : class
        {
            var queueConnections = EnvironmentHelper.GetRabbitConnection(configuration);
            RequestTimeout timeout = TimeSpan.FromSeconds(60);
            var address = new Uri($"{queueConnections.ServerFullPath}/{responseQueue}");
            return bus.CreateRequestClient<T>(address, timeout);
        }

        /// <summary>
        /// Both an absent key and a stored JSON null come back as an empty list, so callers of this
        /// method never receive null.
        /// </summary>
        public static async Task<List<T>> GetMany<T>(IDistributedCache cache, string key)
        {
            var cachedJson = await cache.GetStringAsync(key);
            if (cachedJson != null)
            {
                return JsonConvert.DeserializeObject<List<T>>(cachedJson) ?? new List<T>();
            }
            return new List<T>();
        }

        /// <summary>
        /// Returns default, which is null for reference types, when the key is absent or holds JSON
        /// null.
        /// </summary>
        public static async Task<T?> Get<T>(IDistributedCache cache, string key)
        {
            var cachedJson = await cache.GetStringAsync(key);
            if (cachedJson != null)
            {
                return JsonConvert.DeserializeObject<T>(cachedJson) ?? default;
            }
            return default;
        }

        public static async Task<bool> SetMany<T>(IDistributedCache cache, string key, List<T> value)
        {
            if (!string.IsNullOrEmpty(key))
            {
                // Both limits are one hour from the write, so the sliding window can never end
                // earlier than the absolute one. An entry therefore lives one hour from when it
                // was written, however often it is read.
                var ops = new DistributedCacheEntryOptions
                    {
                        AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(1),
                        SlidingExpiration = TimeSpan.FromHours(1)
                    };

                await cache.SetStringAsync(key, JsonConvert.SerializeObject(value), ops);
            }
            // Returns true even when the key is empty and nothing was written.
            return true;
        }

        public static async Task SetAsync<T>(IDistributedCache cache, string key, T value)
        {
            // Empty keys and null values are skipped without error. As a result, a null reply from
            // a service is never cached.
            if (!string.IsNullOrEmpty(key) && value != null)
                {
                var ops = new DistributedCacheEntryOptions
                    {
                        AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(1),
                        SlidingExpiration = TimeSpan.FromHours(1)
                    };

                await cache.SetStringAsync(key, JsonConvert.SerializeObject(value), ops);
            }
        }

        public static async Task<bool> Remove(IDistributedCache cache, string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                await cache.RemoveAsync(key);
            }
            // Returns true whether or not a removal was attempted.
            return true;
        }
        /// <summary>
        /// Example: INSTITUTEPROFILES with institute 5 and branch 2 gives "INSTITUTEPROFILES-5-2",
        /// with the enum written by its name. If either id is zero or negative, the empty key is
        /// returned, and SetMany, SetAsync and Remove then do nothing.
        /// </summary>
        public static string GetKey(Enums.CacheKeys key, long instituteId, long branchId)
        {
            if (instituteId > 0 && branchId > 0)
            {
                return $"{key}-{instituteId}-{branchId}";
            }
            return string.Empty;
        }
    }
}
