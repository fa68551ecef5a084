/*
 * Installs a module that registers one table, starting from a dropped database. It then checks
 * that a mapping with one extra field produces a single upgrade statement that adds the column.
 * Shelf and ShelfV2 map the same table as its old and grown form. The global module list is
 * emptied for the test and restored in finally, so other tests get their modules back even on
 * failure.
 */
using System.Collections.Generic;
using System.Linq;
using Worm;
using Xunit;

namespace Tests.Worm
{
    [DbTable("ModShelf")]
    public sealed class Shelf : DbObject<Shelf>
    {
        [DbField(50, FieldFlags.Required)] public string Name { get; set; }
        [DbField] public int Capacity { get; set; }
    }

    /// <summary>
    /// The same table after its mapping gained a field.
    /// </summary>
    [DbTable("ModShelf")]
    public sealed class ShelfV2 : DbObject<ShelfV2>
    {
        [DbField(50, FieldFlags.Required)] public string Name { get; set; }
        [DbField] public int Capacity { get; set; }
        /// <summary>
        /// The one field Shelf lacks; it is Nullable, so a row saved before the column existed
        /// reads back as null.
        /// </summary>
        [DbField(FieldFlags.Nullable)] public decimal? Weight { get; set; }
    }

    public sealed class ShelfModule : WormModule
    {
        /// <summary>
        /// The adapters whose tables InstallModules creates and AreModulesTablesUpToDate checks.
        /// </summary>
        public override IEnumerable<TableAdapter> RegisteredAdapters => new TableAdapter[] { DbObject<Shelf>.Adapter };
    }

    [Collection("Worm")]
    public sealed class ModuleTests
    {
        [Fact]
        public void InstallModuleThenUpgradeTableOfGrownMapping()
        {
            // Builds its own connection instead of using WormFixture, because the database must
            // not exist before InstallModules runs.
            var provider = new global::Worm.Provider.MySqlProvider("127.0.0.1", "worm_test_module", "worm", "worm");
            Factory.Provider = provider;
            // Dropping first lets the later successful CheckConnection prove that InstallModules
            // created the database.
            provider.DropDatabase();
            Assert.True(provider.CheckConnection().Fail);   // the database is not there yet

            // only this module is installed here; modules registered by other tests come back after
            var others = WormModule.RegisteredModules.ToArray();
            WormModule.RegisteredModules.Clear();
            WormModule.RegisterModule(new ShelfModule());
            try
            {
                InstallAndUpgrade(provider);
            }
            finally
            {
                WormModule.RegisteredModules.Clear();
                WormModule.RegisterModules(others);
            }
        }

        private static void InstallAndUpgrade(global::Worm.Provider.MySqlProvider provider)
        {
            // createDatabase: true creates the missing database before the tables.
            var installed = WormModule.InstallModules(createDatabase: true);
            Assert.True(installed.Succeed, installed.ToString());
            Assert.True(provider.CheckConnection().Succeed);
            Assert.True(DbObject<Shelf>.Adapter.TableExists());
            // Checked against Shelf, the registered mapping, so no upgrade is due yet.
            Assert.True(WormModule.AreModulesTablesUpToDate());
            var shelf = new Shelf { Name = "A1", Capacity = 3 };
            Assert.True(shelf.Save().Succeed);

            var result = new Result();
            // ShelfV2 differs from the table only by Weight, so the batch holds one statement, and
            // nothing runs before ExecuteBatch.
            var batch = DbObject<ShelfV2>.Adapter.TableUpdateBatch(result).ToArray();
            Assert.Single(batch);
            Assert.Contains("ADD", batch[0]);
            Assert.False(DbObject<ShelfV2>.Adapter.FieldExists("Weight"));
            provider.ExecuteBatch(batch, result);
            Assert.True(result.Succeed, result.ToString());
            Assert.True(DbObject<ShelfV2>.Adapter.FieldExists("Weight"));
            // Once the column exists the batch is empty, so a second upgrade has nothing to run.
            Assert.Empty(DbObject<ShelfV2>.Adapter.TableUpdateBatch(new Result()));

            // The row saved through Shelf loads through ShelfV2 with its old values and a null
            // Weight.
            var grown = DbObject<ShelfV2>.Get(shelf.Id);
            Assert.Equal("A1", grown.Name);
            Assert.Null(grown.Weight);
            grown.Weight = 12.5m;
            Assert.True(grown.Save().Succeed);
            Assert.Equal(12.5m, DbObject<ShelfV2>.Get(shelf.Id).Weight);
        }
    }
}
