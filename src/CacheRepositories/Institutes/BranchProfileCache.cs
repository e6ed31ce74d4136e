/*
 * Provides cache-aside access to a branch's institute profile. A read first checks the distributed
 * cache. On a miss it asks another service over a RabbitMQ request/response queue and caches the
 * reply. SetCache replaces the entry and RemoveCache evicts it, both using the same key built from
 * the institute and branch ids. Unless the caller asks for detail, bank details, SMS configuration
 * and report configuration are blanked on the returned copy.
 */
using Cache.Enums;
using Core.CL.Models.InstituteMicroService.Branch;
using Core.CL.Models.InstituteMicroService.Institute;
using Core.CL.RabbitMq.Queues;
using Core.CL.RabbitMq.RequestsModels;
using MassTransit;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;

namespace Cache.CacheRepositories.Institutes
{
    public class BranchProfileCache
    {
        private readonly IDistributedCache _cache;
        private readonly IConfiguration _configuration;
        private readonly IBus _bus;
        public BranchProfileCache(IConfiguration configuration, IDistributedCache cache, IBus bus)
        {
            _cache = cache;
            _configuration = configuration;
            _bus = bus;
        }

        /// <summary>
        /// A missing entry and a cached profile with InstituteId 0 both count as a miss. The detail
        /// fields are blanked only on the deserialized object returned here. The cache keeps the
        /// full profile, because a fetched profile is serialized into the cache before this
        /// blanking happens.
        /// </summary>
        public async Task<InstituteProfileBase> GetBranchProfile(long instituteId, long branchId, bool includeDetail = false)
        {
            // get data from cache
            var profile = await GenericCache.Get<InstituteProfileBase>(_cache, GetKey(instituteId, branchId));

            // if cache dont exists in  database
            if (profile?.InstituteId is 0 or null)
            {
                profile = await GetBranchProfileFromDB(instituteId, branchId);
            }

            if (profile != null)
            {
                if (!includeDetail)
                {
                    profile.BankDetails = new List<BranchBankListResponse>();
                    profile.SmsConfiguration = new Core.CL.Models.Commons.Sms.SmsConfigurationRequest();
                    profile.ReportConfiguration = new Core.CL.Models.Commons.RDLCReports.RDLC.ReportConfigRequest();
                }

                return profile;
            }
            return profile ?? new InstituteProfileBase();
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
        /// Sends an anonymous object carrying instituteId and branchId to the BranchTransfer queue.
        /// A timeout or fault comes back as an exception from GetResponse. The reply is cached
        /// before it is returned. A null reply yields an empty profile, which is not cached, so the
        /// next read asks the service again.
        /// </summary>
        private async Task<InstituteProfileBase?> GetBranchProfileFromDB(long instituteId, long branchId)
        {

            var client = GenericCache.GetClient<RMQBranchProfileRequest>(_configuration, _bus, RabbitMqQueues.RequestResponseQueues.BranchTransfer);                    
            var response = await client.GetResponse<InstituteProfileBase>(new { instituteId, branchId });
            var result = response?.Message;
            await GenericCache.SetAsync(_cache, GetKey(instituteId, branchId), result);

            return result ?? new InstituteProfileBase();
        }

        private string GetKey(long instituteId, long branchId)
        {
            return GenericCache.GetKey(Enums.CacheKeys.INSTITUTEPROFILES, instituteId, branchId);
        }

        /// <summary>
        /// The entry is evicted before the write. Passing a null profile therefore clears the entry
        /// instead of leaving the old one in place.
        /// </summary>
        public async Task<bool> SetCache(long instituteId, long branchId, InstituteProfileBase instituteProfileBase)
        {
            try
            {
                await RemoveCache(instituteId, branchId);
                await GenericCache.SetAsync(_cache, GetKey(instituteId, branchId), instituteProfileBase);
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

    }

}
