/*
 * Tests CacheUnit and GenericCache against the shared bus and the institute service stub. Each
 * test takes a fresh cache and seeds the stub under ids that no other test in this class uses. It
 * then checks what the caches return and write: a read-through to the service on a miss, a cached
 * entry winning until it is removed, the key format, and how empty or non-positive input is
 * handled.
 */
using Cache.CacheRepositories;
using Cache.Enums;
using Core.CL.Models.IdentityMicroService.Identity;
using Core.CL.Models.InstituteMicroService.Institute;
using Core.CL.Models.InstituteMicroService.Preferences;
using Core.CL.RabbitMq.Queues;
using Core.CL.RabbitMq.RequestsModels;
using Microsoft.Extensions.Caching.Distributed;

namespace Cache.Tests
{
    [Collection(nameof(BackEnd))]
    public class CacheUnitTests
    {
        private readonly BackEnd _backEnd;

        public CacheUnitTests(BackEnd backEnd)
        {
            _backEnd = backEnd;
        }

        /// <summary>
        /// Sets every detail part (one bank entry, plus non-null SMS and report settings), so a
        /// test can tell whether a read kept or blanked them.
        /// </summary>
        private static InstituteProfileBase Profile(long instituteId) =>
            new() { InstituteId = instituteId, BankDetails = new() { new() }, SmsConfiguration = new(), ReportConfiguration = new() };

        [Fact]
        public async Task CacheUnitWritesEachCacheIntoTheCallersCache()
        {
            var cache = _backEnd.NewCache();
            ICacheUnit unit = new CacheUnit(_backEnd.Configuration, cache, _backEnd.Bus);
            // The preferences cache is filled by a read that misses and asks the service, so the
            // stub must hold an answer for (1, 1).
            _backEnd.Service.Preferences[(1, 1)] = new() { InstituteId = 1 };

            await unit.InstituteProfile.SetCache(1, 1, Profile(1));
            await unit.PreferencesCache.GetBranchPreferences(1, 1);
            await unit.StudentCache.SetCache(new() { new() { StudentBasicId = 1 } }, 1, 1);
            await unit.RightsCache.SetCache(new() { new() }, "user-1");

            // Keys join the cache name and the two ids with hyphens, while rights are stored under
            // the user id alone. Finding all four keys in the caller's cache shows that the unit
            // writes there.
            foreach (var key in new[] { "INSTITUTEPROFILES-1-1", "BRANCHPREFERENCES-1-1", "STUDENTLIST-1-1", "user-1" })
            {
                Assert.NotNull(await cache.GetStringAsync(key));
            }
        }

        [Fact]
        public async Task BranchProfileIsReadThroughAndBlankedUnlessDetailIsAsked()
        {
            var unit = _backEnd.NewUnit();
            _backEnd.Service.Profiles[(2, 1)] = Profile(2);

            // The miss fetches the profile from the service and caches it. Read without
            // includeDetail, the returned profile keeps its id but comes back with BankDetails
            // emptied.
            var first = await unit.InstituteProfile.GetBranchProfile(2, 1);
            Assert.Equal(2, first.InstituteId);
            Assert.Empty(first.BankDetails!);

            // The service no longer holds it: the cached entry answers, details and all.
            _backEnd.Service.Profiles.Remove((2, 1));
            var cached = await unit.InstituteProfile.GetBranchProfile(2, 1, includeDetail: true);
            Assert.Equal(2, cached.InstituteId);
            // The single bank entry shows that the earlier blanking touched only the returned
            // object, not what was cached.
            Assert.Single(cached.BankDetails!);
            Assert.NotNull(cached.SmsConfiguration);
            Assert.NotNull(cached.ReportConfiguration);
        }

        [Fact]
        public async Task BranchProfileSetIsServedUntilRemoved()
        {
            var unit = _backEnd.NewUnit();
            _backEnd.Service.Profiles[(3, 1)] = Profile(3);

            // The service holds id 3, but the cache is set to a profile with id 30. A read
            // returning 30 shows that the cached entry wins over the service.
            await unit.InstituteProfile.SetCache(3, 1, Profile(30));
            Assert.Equal(30, (await unit.InstituteProfile.GetBranchProfile(3, 1)).InstituteId);

            await unit.InstituteProfile.RemoveCache(3, 1);
            // With the entry removed, the read misses again and fetches id 3 from the service.
            Assert.Equal(3, (await unit.InstituteProfile.GetBranchProfile(3, 1)).InstituteId);
        }

        [Fact]
        public async Task PreferencesAreReadThroughUntilRemoved()
        {
            var unit = _backEnd.NewUnit();
            _backEnd.Service.Preferences[(4, 1)] = new() { InstituteId = 4 };
            Assert.Equal(4, (await unit.PreferencesCache.GetBranchPreferences(4, 1)).InstituteId);

            // The service's new answer of 40 is not seen while the first read's entry stays
            // cached.
            _backEnd.Service.Preferences[(4, 1)] = new() { InstituteId = 40 };
            Assert.Equal(4, (await unit.PreferencesCache.GetBranchPreferences(4, 1)).InstituteId);

            await unit.PreferencesCache.RemoveCache(4, 1);
            // Removal forces a fresh request to the service, which now returns 40.
            Assert.Equal(40, (await unit.PreferencesCache.GetBranchPreferences(4, 1)).InstituteId);
        }

        [Fact]
        public async Task RightsAreStoredReadAndRemoved()
        {
            var rights = _backEnd.NewUnit().RightsCache;

            // SetCache returns true after storing a non-empty list.
            Assert.True(await rights.SetCache(new List<UserRightsResponseParentList> { new(), new() }, "user-2"));
            Assert.Equal(2, (await rights.GetRightsList("user-2"))!.Count);
            await rights.RemoveFromCache("user-2");
            // After removal the read gives an empty list, not null.
            Assert.Empty((await rights.GetRightsList("user-2"))!);

            // An empty user id reads as null. An empty list is not stored, and SetCache returns
            // false for it.
            Assert.Null(await rights.GetRightsList(""));
            Assert.False(await rights.SetCache(new List<UserRightsResponseParentList>(), "user-3"));
        }

        [Fact]
        public async Task GenericCacheStoresReadsRemovesAndRequests()
        {
            var cache = _backEnd.NewCache();
            var key = GenericCache.GetKey(CacheKeys.USERRIGHTS, 5, 12);
            // The key format is the cache name, the institute id and the branch id, joined by
            // hyphens.
            Assert.Equal("USERRIGHTS-5-12", key);

            await GenericCache.SetMany(cache, key, new List<long> { 1, 2 });
            Assert.Equal(new List<long> { 1, 2 }, await GenericCache.GetMany<long>(cache, key));

            // SetAsync stores a single object under the same key, replacing the list.
            await GenericCache.SetAsync(cache, key, new BranchPreferencesRequestResponse { InstituteId = 5 });
            Assert.Equal(5, (await GenericCache.Get<BranchPreferencesRequestResponse>(cache, key))!.InstituteId);

            await GenericCache.Remove(cache, key);
            // After Remove, Get gives null while GetMany gives an empty list.
            Assert.Null(await GenericCache.Get<BranchPreferencesRequestResponse>(cache, key));
            Assert.Empty(await GenericCache.GetMany<long>(cache, key));

            _backEnd.Service.Preferences[(5, 12)] = new() { InstituteId = 5 };
            // The client sends to the queue named InstituteRequestQueue, where the stub answers
            // preference requests. The anonymous object's InstituteId and BranchId fill an
            // RMQBranchPreferencesRequest by matching property names.
            var client = GenericCache.GetClient<RMQBranchPreferencesRequest>(_backEnd.Configuration, _backEnd.Bus, RabbitMqQueues.RequestResponseQueues.InstituteRequestQueue);
            var response = await client.GetResponse<BranchPreferencesRequestResponse>(new { InstituteId = 5, BranchId = 12 });
            Assert.Equal(5, response.Message.InstituteId);
        }

        [Fact]
        public async Task NonPositiveIdsGiveAnEmptyKeyThatNothingIsWrittenUnder()
        {
            // An institute id of 0 or a branch id of -1 gives an empty key.
            Assert.Equal("", GenericCache.GetKey(CacheKeys.STUDENTLIST, 0, 12));
            Assert.Equal("", GenericCache.GetKey(CacheKeys.STUDENTLIST, 5, -1));

            var cache = _backEnd.NewCache();
            // Setting a profile for institute 0 completes without throwing.
            await _backEnd.NewUnit(cache).InstituteProfile.SetCache(0, 12, Profile(1));
            // SetMany still returns true for the empty key, yet nothing is found under it
            // afterwards.
            Assert.True(await GenericCache.SetMany(cache, "", new List<long> { 1 }));
            Assert.Null(await cache.GetStringAsync(""));
        }
    }
}
