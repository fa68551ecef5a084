using Tests.Worm;
using Worm;
using Xunit;

namespace Tests.WormModules
{
    internal static class ModuleDatabase
    {
        /// <summary>
        /// A fresh database made the provider of the given adapters (an adapter keeps the provider
        /// it was made with), with their tables.
        /// </summary>
        public static void Create(string database, params TableAdapter[] adapters)
        {
            var provider = WormFixture.CreateDatabase(database);
            foreach (var adapter in adapters)
            {
                adapter.Provider = provider;
                var created = adapter.CreateTable();
                Assert.True(created.Succeed, adapter.TableName + ": " + created);
            }
        }
    }
}
