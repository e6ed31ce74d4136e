// A back-end service's part: it builds a RabbitMQ bus, on which the institute service's stand-in
// answers, and a Redis cache, hands both with its configuration to CacheUnit, and uses each cache once.
using Cache.CacheRepositories;
using Core.CL.Models.InstituteMicroService.Institute;
using Core.CL.Models.StudentMicroService.Student;
using InstituteService.Stub;
using MassTransit;
using Microsoft.Extensions.Caching.StackExchangeRedis;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

// Expects appsettings.json in the output directory with RabbitMq:ServerFullPath and
// Redis:Configuration. Without the first key, new Uri receives null and throws.
var configuration = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();

var service = new InstituteServiceStub();
// Institute 5, branch 12 gets a profile with every detail part set, so the detailed reads below
// have bank details to show.
service.Profiles[(5, 12)] = new InstituteProfileBase { InstituteId = 5, BankDetails = new() { new() }, SmsConfiguration = new(), ReportConfiguration = new() };
service.Preferences[(5, 12)] = new() { InstituteId = 5 };

var bus = Bus.Factory.CreateUsingRabbitMq(configurator =>
{
    configurator.Host(new Uri(configuration["RabbitMq:ServerFullPath"]!), host => { });
    // Receive endpoints must be added inside this callback, before the bus is built and started.
    service.ConfigureEndpoints(configurator);
});
using var cache = new RedisCache(Options.Create(new RedisCacheOptions { Configuration = configuration["Redis:Configuration"] }));
// The bus is started before any cache call, because cache misses send their requests over it to
// the service's endpoints.
await bus.StartAsync();
try
{
    ICacheUnit unit = new CacheUnit(configuration, cache, bus);
    // Redis keeps entries between runs, so both entries are dropped first. This makes the first
    // reads go to the service.
    await unit.InstituteProfile.RemoveCache(5, 12);
    await unit.PreferencesCache.RemoveCache(5, 12);

    Console.WriteLine($"Branch profile from the institute service: {JsonConvert.SerializeObject(await unit.InstituteProfile.GetBranchProfile(5, 12, includeDetail: true))}");
    service.Profiles.Clear();
    // The service's profiles are cleared, so any result here comes from the Redis entry that the
    // first read wrote.
    Console.WriteLine($"Same read from Redis, the service holding none: {JsonConvert.SerializeObject(await unit.InstituteProfile.GetBranchProfile(5, 12, includeDetail: true))}");
    // Without includeDetail the bank details come back empty, as the tests expect, even though the
    // cached entry keeps them.
    Console.WriteLine($"Same read without detail: {JsonConvert.SerializeObject(await unit.InstituteProfile.GetBranchProfile(5, 12))}");
    Console.WriteLine($"Branch preferences: {JsonConvert.SerializeObject(await unit.PreferencesCache.GetBranchPreferences(5, 12))}");

    // Replaces the cached student list for institute 5, branch 12. The "ali" search below then
    // pages over this list.
    await unit.StudentCache.SetCache(new() { new() { StudentBasicId = 1, FirstName = "Ali", Status = "Active" }, new() { StudentBasicId = 2, FirstName = "Sara", Status = "Active" } }, 5, 12);
    var page = await unit.StudentCache.GetStudentList(new StudentPaginationRequest { InstituteId = 5, BranchId = 12, SearchQuery = "ali", PageNumber = 1, RecordsPerPage = 10 });
    Console.WriteLine($"Students found for \"ali\": {JsonConvert.SerializeObject(page)}");

    await unit.RightsCache.SetCache(new() { new(), new() }, "user-1");
    Console.WriteLine($"Rights cached for user-1: {(await unit.RightsCache.GetRightsList("user-1"))?.Count}");
}
finally
{
    // Runs even if a call above throws, so the bus is always stopped.
    await bus.StopAsync();
}
