/*
 * Gathers the cache repositories behind one object. Each property builds a new repository on every
 * access, handing it the shared distributed cache and, for repositories that can fetch from
 * another service on a miss, the configuration and message bus.
 */
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using MassTransit;



namespace Cache.CacheRepositories
{
    public class CacheUnit : ICacheUnit
    {
        private readonly IDistributedCache _cache;
        private readonly IConfiguration _configuration;
        private readonly IBus _bus;
        public CacheUnit(IConfiguration configuration, IDistributedCache cache, IBus bus)
        {
            _cache = cache;
            _configuration = configuration;
            _bus = bus;
        }

        /// <summary>
        /// The instances hold no data of their own, because every cached value lives in the shared
        /// distributed cache.
        /// </summary>
        public Institutes.BranchProfileCache InstituteProfile => new(_configuration, _cache, _bus);
        public Preferences.PreferencesCacheService PreferencesCache => new(_configuration, _cache, _bus);
        public Institutes.StudentCache StudentCache => new(_cache);
        public Institutes.IdentityCache RightsCache => new(_cache);
    }
}
