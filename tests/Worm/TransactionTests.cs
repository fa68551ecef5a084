/*
 * Checks two things with transactions on. An error from OnAfterSave undoes the write it follows. A
 * UnitOfWork writes saves at once but holds deletes until Commit, and Rollback undoes both.
 * UseTransactions is set on the shared provider and reset in finally, so other tests run without
 * it.
 */
using Worm;
using Xunit;

namespace Tests.Worm
{
    [DbTable("TxAccount")]
    public sealed class Account : DbObject<Account>
    {
        [DbField(30)] public string Name { get; set; }
        [DbField] public decimal Balance { get; set; }

        /// <summary>
        /// When true, OnAfterSave adds an error after the row is written, which forces the
        /// rollback.
        /// </summary>
        public bool FailAfterSave;

        protected override void OnAfterSave(Result result)
        {
            if (FailAfterSave)
                result.AddError("Księgowanie odrzucone");
        }
    }

    [Collection("Worm")]
    public sealed class TransactionTests
    {
        [Fact]
        public void TransactionsAndUnitOfWorkCommitRollback()
        {
            var provider = WormFixture.CreateDatabase("worm_test_tx");
            Assert.True(DbObject<Account>.Adapter.CreateTable().Succeed);
            provider.UseTransactions = true;
            try
            {
                // an error after the write rolls the write back
                var a = new Account { Name = "a", FailAfterSave = true };
                // The insert is rolled back, so a stays new and the table stays empty.
                Assert.True(a.Save().Fail);
                Assert.True(a.IsNew);
                Assert.Equal(0, DbObject<Account>.All().Count());
                a.FailAfterSave = false;
                Assert.True(a.Save().Succeed);
                a.Balance = 100;
                a.FailAfterSave = true;
                // The update to 100 is undone and the table keeps Balance 0.
                Assert.True(a.Save().Fail);
                Assert.Equal(0m, DbObject<Account>.Get(a.Id).Balance);
                a.FailAfterSave = false;
                var c = new Account { Name = "c" };
                Assert.True(c.Save().Succeed);

                var unit = new UnitOfWork();
                var b = new Account { Name = "b" };
                // Saves in the unit are written at once, as the read of Balance 50 below shows
                // before any Commit.
                Assert.True(unit.Save(b).Succeed);
                a.Balance = 50;
                Assert.True(unit.Save(a).Succeed);
                Assert.True(unit.Delete(c).Succeed);
                Assert.NotNull(DbObject<Account>.Get(c.Id));   // deletes wait for Commit
                Assert.Equal(50m, DbObject<Account>.Get(a.Id).Balance);
                // Rollback removes b, restores a to 0, keeps c and empties Items.
                Assert.True(unit.Rollback().Succeed);
                Assert.Null(DbObject<Account>.Get(b.Id));
                Assert.Equal(0m, DbObject<Account>.Get(a.Id).Balance);
                Assert.NotNull(DbObject<Account>.Get(c.Id));
                Assert.Empty(unit.Items);

                // a is fetched again so the object matches the table after the rollback.
                a = DbObject<Account>.Get(a.Id);
                a.Balance = 60;
                Assert.True(unit.Save(a).Succeed);
                Assert.True(unit.Delete(c).Succeed);
                // Commit runs the held delete, keeps the save and empties Items, so the same unit
                // is used again below.
                Assert.True(unit.Commit().Succeed);
                Assert.Null(DbObject<Account>.Get(c.Id));
                Assert.Equal(60m, DbObject<Account>.Get(a.Id).Balance);
                Assert.Empty(unit.Items);

                a.Balance = 70;
                Assert.True(unit.Save(a).Succeed);
                Assert.True(unit.Delete(a).Succeed);   // saved, then deleted in the same unit
                Assert.True(unit.Rollback().Succeed);
                // Rolling back both steps leaves the committed 60.
                Assert.Equal(60m, DbObject<Account>.Get(a.Id).Balance);
            }
            finally
            {
                provider.UseTransactions = false;
            }
        }
    }
}
