/*
 * Caches each user's rights list in the distributed cache, using the raw user id string as the key
 * with no prefix. A read returns an empty list when nothing is cached and null when the user id is
 * empty. Writes use GenericCache's one-hour expiry.
 */
using Core.CL.Models.IdentityMicroService.Identity;
using MassTransit;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cache.CacheRepositories.Institutes
{
    public class IdentityCache
    {
        private readonly IDistributedCache _cache;
        public IdentityCache(IDistributedCache cache)
        {
            _cache = cache;
        }

        public async Task<List<UserRightsResponseParentList>?> GetRightsList(string userId)
        {
            try
            {
                if (!string.IsNullOrEmpty(userId))
                {
                    return await GenericCache.GetMany<UserRightsResponseParentList>(_cache, userId);
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A null or empty list, or an empty user id, is not written and returns false. This lets
        /// callers tell a skipped write from a stored one.
        /// </summary>
        public async Task<bool> SetCache(List<UserRightsResponseParentList> request, string userId)
        {
            try
            {
                if (request?.Count > 0 && !string.IsNullOrEmpty(userId))
                {
                    await GenericCache.SetAsync(_cache, userId, request);
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// An empty user id makes this a no-op that still returns true.
        /// </summary>
        public async Task<bool> RemoveFromCache(string userId)
        {
            try
            {
                return await GenericCache.Remove(_cache, userId);

            }
            catch (Exception)
            {
                throw;
            }
        }

    }
}
