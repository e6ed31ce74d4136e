/*
 * Builds the fixture shared by the cache tests. xUnit constructs one BackEnd for the collection
 * and awaits InitializeAsync, which starts the in-memory bus, before any test runs. It stops the
 * bus after the last test. The bus and the stub's dictionaries are shared by every test, so each
 * test that seeds the stub uses its own ids. NewCache gives each caller a separate empty cache.
 */
using Cache.CacheRepositories;
using InstituteService.Stub;
using MassTransit;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Cache.Tests
{
    /// <summary>
    /// What a back-end service hands the library: its configuration, a distributed cache, and a
    /// started in-memory bus on which the institute service's stand-in answers.
    /// </summary>
    public class BackEnd : IAsyncLifetime
    {
        public InstituteServiceStub Service { get; } = new();

        public IConfiguration Configuration { get; } = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["RabbitMq:ServerFullPath"] = "loopback://localhost" })
            .Build();

        public IBusControl Bus { get; }

        public BackEnd()
        {
            Bus = MassTransit.Bus.Factory.CreateUsingInMemory(configurator => Service.ConfigureEndpoints(configurator));
        }

        public Task InitializeAsync() => Bus.StartAsync();

        public Task DisposeAsync() => Bus.StopAsync();

        public IDistributedCache NewCache() => new MemoryDistributedCache(Options.Create(new MemoryDistributedCacheOptions()));

        public CacheUnit NewUnit(IDistributedCache? cache = null) => new(Configuration, cache ?? NewCache(), Bus);
    }

    /// <summary>
    /// Test classes marked with this collection name share one BackEnd. xUnit runs a collection's
    /// tests one at a time, so no two tests touch the stub's dictionaries at once.
    /// </summary>
    [CollectionDefinition(nameof(BackEnd))]
    public class BackEndCollection : ICollectionFixture<BackEnd>
    {
    }
}
