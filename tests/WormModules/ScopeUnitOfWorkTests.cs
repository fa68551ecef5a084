/*
 * Checks that a ScopeUnitOfWork over the Doc adapter undoes, on Rollback, the saves and deletes
 * made inside its using block. Changed rows get their old values back, inserted rows disappear and
 * deleted rows return. Work done after the scope is kept.
 */
using Worm;
using Xunit;

namespace Tests.WormModules
{
    [Collection("Worm")]
    public sealed class ScopeUnitOfWorkTests
    {
        [Fact]
        public void RollbackUndoesChangesMadeInScope()
        {
            ModuleDatabase.Create("worm_test_mod_scope", DbObject<Doc>.Adapter);
            var kept = new Doc { Title = "kept", Qty = 1 };
            Assert.True(kept.Save().Succeed);
            var gone = new Doc { Title = "gone", Qty = 2 };
            Assert.True(gone.Save().Succeed);
            var outside = new Doc { Title = "outside", Qty = 3 };
            Assert.True(outside.Save().Succeed);

            int addedId;
            using (var scope = new ScopeUnitOfWork(new TableAdapter[] { DbObject<Doc>.Adapter }))
            {
                kept.Qty = 10;
                Assert.True(kept.Save().Succeed);
                var added = new Doc { Title = "added", Qty = 4 };
                Assert.True(added.Save().Succeed);
                addedId = added.Id;
                Assert.True(gone.Delete().Succeed);
                // Rollback is called inside the block, before the scope is disposed.
                var rolledBack = scope.Rollback();
                Assert.True(rolledBack.Succeed, rolledBack.ToString());
            }
            outside.Qty = 30;
            Assert.True(outside.Save().Succeed);   // after the scope: stays

            Assert.Equal(1, DbObject<Doc>.Get(kept.Id).Qty);
            Assert.Null(DbObject<Doc>.Get(addedId));
            Assert.Equal("gone", DbObject<Doc>.Get(gone.Id).Title);
            Assert.Equal(30, DbObject<Doc>.Get(outside.Id).Qty);
            // Three rows remain: kept, the restored gone, and outside, with the added row rolled
            // back.
            Assert.Equal(3, DbObject<Doc>.All().Count());
        }
    }
}
