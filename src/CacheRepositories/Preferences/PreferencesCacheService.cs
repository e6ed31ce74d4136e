/*
 * Provides cache-aside access to branch preferences, following the same flow as the branch profile
 * cache. The cache key joins BRANCHPREFERENCES with the institute and branch ids. On a miss, a
 * request goes to the institute request queue and the reply is cached for an hour. RemoveCache
 * evicts the entry so that the next read fetches it again.
 */
using Cache.Enums;
using Core.CL.Models.InstituteMicroService.Preferences;
using Core.CL.RabbitMq.Queues;
using Core.CL.RabbitMq.RequestsModels;
using MassTransit;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cache.CacheRepositories.Preferences
{
    public class PreferencesCacheService
    {
        private readonly IDistributedCache _cache;
        private readonly IConfiguration _configuration;
        private readonly IBus _bus;

        public PreferencesCacheService(IConfiguration configuration, IDistributedCache cache, IBus bus)
        {
            _cache = cache;
            _configuration = configuration;
            _bus = bus;
        }

        /// <summary>
        /// A missing entry or one with InstituteId 0 triggers a fetch. The fetch never returns
        /// null, so callers always receive an object, though it may be empty.
        /// </summary>
        public async Task<BranchPreferencesRequestResponse> GetBranchPreferences(long instituteId, long branchId)
        {
            var preferences = await GenericCache.Get<BranchPreferencesRequestResponse>(_cache, GetKey(instituteId, branchId));

            // if cache dont exists in  database
            if (preferences?.InstituteId is 0 or null)
            {
                preferences = await GetBranchPreferenceFromDB(instituteId, branchId);
            }

            if (preferences != null)
            {
                return preferences;
            }

            return preferences ?? new BranchPreferencesRequestResponse();
        }

        public async Task<bool> RemoveCache(long instituteId, long branchId)
        {
            try
            {
                return await GenericCache.Remove(_cache, GetKey(instituteId, branchId));

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The request carries instituteId and branchId as an anonymous object, and MassTransit
        /// maps its properties onto the request message type. A null reply is not cached, so the
        /// service is asked again on the next read.
        /// </summary>
        private async Task<BranchPreferencesRequestResponse?> GetBranchPreferenceFromDB(long instituteId, long branchId)
        {
            var client = GenericCache.GetClient<RMQBranchPreferencesRequest>(_configuration, _bus, RabbitMqQueues.RequestResponseQueues.InstituteRequestQueue);                    
            var response = await client.GetResponse<BranchPreferencesRequestResponse>(new { instituteId, branchId });
            var result = response?.Message;

            // update cache
            await GenericCache.SetAsync(_cache, GetKey(instituteId, branchId), result);

            return result ?? new BranchPreferencesRequestResponse();
        }

        /// <summary>
        /// Zero or negative ids give an empty key, and writes and removals under that key are
        /// skipped.
        /// </summary>
        private string GetKey(long instituteId, long branchId)
        {
            return GenericCache.GetKey(CacheKeys.BRANCHPREFERENCES, instituteId, branchId);
        }

    }
}
