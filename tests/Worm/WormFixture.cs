using System;
using Worm;
using Worm.Provider;
using Xunit;

namespace Tests.Worm
{
    /// <summary>
    /// Shared by all Worm tests (run one after another, as Factory.Provider is process-wide); at
    /// the end it stops Factory's tick thread.
    /// </summary>
    public sealed class WormFixture : IDisposable
    {
        public void Dispose()
        {
            Factory.Terminate();
        }

        /// <summary>
        /// A MySQL provider on a fresh database of the given name, made the default provider (for
        /// the adapters made from now on: an adapter keeps the provider it was made with).
        /// </summary>
        public static MySqlProvider CreateDatabase(string database)
        {
            var provider = new MySqlProvider("127.0.0.1", database, "worm", "worm");
            Factory.Provider = provider;
            provider.DropDatabase();
            var created = provider.CreateDatabase();
            Assert.True(created.Succeed, created.ToString());
            return provider;
        }
    }

    [CollectionDefinition("Worm")]
    public sealed class WormCollection : ICollectionFixture<WormFixture>
    {
    }
}
