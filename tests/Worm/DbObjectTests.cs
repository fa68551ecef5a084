/*
 * Maps a Customer with hooks that count or veto saves and deletes, plus a read-only view of the
 * same table. One test walks a customer through insert, load, failed saves, reload, an unchanged
 * save, a refused read-only save and delete. The ObjectChanging and ObjectChanged handlers record
 * each operation as text, so the test can assert which events fire and in what order. All steps
 * share one table and one customer, so later assertions depend on earlier saves having succeeded.
 */
using System;
using System.Collections.Generic;
using Worm;
using Xunit;

namespace Tests.Worm
{
    public enum CustomerKind { Retail, Wholesale }

    [DbTable("Customer")]
    public sealed class Customer : DbObject<Customer>
    {
        /// <summary>
        /// Required rejects a name of only whitespace, as the save with " " shows.
        /// </summary>
        [DbField(60, FieldFlags.Required)] public string Name { get; set; }
        [DbField] public decimal Balance { get; set; }
        /// <summary>
        /// Nullable lets Born be stored as null. The NOT NULL columns get their default instead, so
        /// an unset Note becomes an empty string.
        /// </summary>
        [DbField(FieldFlags.Nullable)] public DateTime? Born { get; set; }
        [DbField] public bool Active { get; set; }
        [DbField] public CustomerKind Kind { get; set; }
        [DbField] public Guid Code { get; set; }
        [DbField] public bool Locked { get; set; }
        /// <summary>
        /// Text longer than 10 characters is cut on save rather than refused.
        /// </summary>
        [DbField(10)] public string Note { get; set; }

        /// <summary>
        /// Public counters the test reads to see how often each after-hook ran.
        /// </summary>
        public int AfterSaveCount;
        public int AfterDeleteCount;

        /// <summary>
        /// An error added here stops the save before anything is written; the name passed becomes
        /// the PropertyName of the error.
        /// </summary>
        protected override void OnBeforeSave(Result result)
        {
            if (Balance < 0)
                result.AddError(nameof(Balance), "Saldo nie może być ujemne");
        }

        /// <summary>
        /// Runs once per successful save, so one insert leaves a count of 1.
        /// </summary>
        protected override void OnAfterSave(Result result)
        {
            AfterSaveCount++;
        }

        /// <summary>
        /// A Locked customer makes Delete fail with this error, and the row stays.
        /// </summary>
        protected override void OnBeforeDelete(Result result)
        {
            if (Locked)
                result.AddError("Klient jest zablokowany");
        }

        protected override void OnAfterDelete(Result result)
        {
            AfterDeleteCount++;
        }
    }

    /// <summary>
    /// The same table seen read-only.
    /// </summary>
    [DbTable("Customer", TableFlags.ReadOnly)]
    public sealed class CustomerView : DbObject<CustomerView>
    {
        /// <summary>
        /// Only Name is mapped, so this view reads a single column of the Customer rows.
        /// </summary>
        [DbField(60)] public string Name { get; set; }
    }

    [Collection("Worm")]
    public sealed class DbObjectTests
    {
        /// <summary>
        /// Turns an operation into the word recorded in events; any other value gives "?".
        /// </summary>
        private static string Name(OperationType operation)
        {
            return operation == OperationType.Insert ? "Insert" : operation == OperationType.Update ? "Update" : operation == OperationType.Delete ? "Delete" : "?";
        }

        [Fact]
        public void SaveLoadReloadDeleteWithHooks()
        {
            WormFixture.CreateDatabase("worm_test_core");
            Assert.True(DbObject<Customer>.Adapter.CreateTable().Succeed);
            var events = new List<string>();
            // Changing fires before the write and Changed after it with the object's Id, so an
            // insert records exactly two entries in that order.
            DbObject<Customer>.Adapter.ObjectChanging += (s, e) => events.Add("ing " + Name(e.Operation));
            DbObject<Customer>.Adapter.ObjectChanged += (s, e) => events.Add("ed " + Name(e.Operation) + " " + e.DbObject.Id);

            // Milliseconds are set so the round trip of Born checks that fractional seconds
            // survive storage.
            var born = new DateTime(1990, 5, 17, 8, 30, 15, 250);
            var customer = new Customer { Name = "Łukasz Żółć", Balance = 10.25m, Born = born, Active = true, Kind = CustomerKind.Wholesale, Code = Guid.NewGuid() };
            Assert.True(customer.IsNew);
            var saved = customer.Save();
            Assert.True(saved.Succeed, saved.ToString());
            Assert.False(customer.IsNew);
            Assert.False(customer.IsChanged);
            Assert.Equal(1, customer.AfterSaveCount);
            Assert.Equal(new[] { "ing Insert", "ed Insert " + customer.Id }, events);

            // a null in a NOT NULL column is saved as its default, a too long text is cut
            Assert.Equal("", customer.Note);
            Assert.Equal("", DbObject<Customer>.Get(customer.Id).Note);
            var noted = new Customer { Name = "N", Note = "0123456789ABC" };
            Assert.True(noted.Save().Succeed);
            // "0123456789ABC" has 13 characters; the length of 10 keeps "0123456789".
            Assert.Equal("0123456789", DbObject<Customer>.Get(noted.Id).Note);

            var loaded = DbObject<Customer>.Get(customer.Id);
            Assert.Equal(customer.Name, loaded.Name);
            Assert.Equal(10.25m, loaded.Balance);
            Assert.Equal(born, loaded.Born);
            Assert.True(loaded.Active);
            Assert.Equal(CustomerKind.Wholesale, loaded.Kind);
            Assert.Equal(customer.Code, loaded.Code);
            // A freshly loaded object starts unchanged; setting Balance then turns IsChanged on.
            Assert.False(loaded.IsChanged);

            // an error of OnBeforeSave stops the save; a missing required field too
            loaded.Balance = -1;
            Assert.True(loaded.IsChanged);
            var refused = loaded.Save();
            Assert.True(refused.Fail);
            // The error comes from OnBeforeSave, which named the Balance property.
            Assert.Equal("Balance", refused.Errors[0].PropertyName);
            loaded.Balance = 5;
            loaded.Name = " ";
            // Balance is valid now, but Name is a single space, which Required refuses.
            Assert.True(loaded.Save().Fail);
            // Reload discards both unsaved edits, restoring 10.25 and the original name.
            Assert.True(loaded.Reload().Succeed);
            Assert.Equal(10.25m, loaded.Balance);
            Assert.Equal(customer.Name, loaded.Name);

            loaded.Balance = 7;
            Assert.True(loaded.Save().Succeed);
            // customer is another object for the same row; reading past the cache brings in the 7
            // saved through loaded.
            Assert.True(customer.Reload(bypassCache: true).Succeed);
            Assert.Equal(7m, customer.Balance);

            // an unchanged object is not written again
            events.Clear();
            // customer is unchanged after its reload, so Save succeeds without raising either
            // event.
            Assert.True(customer.Save().Succeed);
            Assert.Empty(events);

            // save refused for a read-only table, which still loads
            var view = DbObject<CustomerView>.Get(customer.Id);
            Assert.Equal(customer.Name, view.Name);
            view.Name = "X";
            // The save through the read-only type fails and its text carries the refusal; the row
            // keeps its name, and inserting a new view object fails too.
            var readOnly = view.Save();
            Assert.True(readOnly.Fail);
            Assert.Contains("tylko do odczytu", readOnly.ToString());
            Assert.Equal(customer.Name, DbObject<Customer>.Get(customer.Id).Name);
            Assert.True(new CustomerView { Name = "Y" }.Save().Fail);

            // an error of OnBeforeDelete stops the delete
            customer.Locked = true;
            // Locked is a mapped field, so it is saved before the delete hook checks it.
            Assert.True(customer.Save().Succeed);
            Assert.True(customer.Delete().Fail);
            Assert.NotNull(DbObject<Customer>.Get(customer.Id));

            customer.Locked = false;
            Assert.True(customer.Save().Succeed);
            events.Clear();
            Assert.True(customer.Delete().Succeed);
            // A successful delete sets IsDeleted, runs OnAfterDelete once and reports the old Id
            // in both events.
            Assert.True(customer.IsDeleted);
            Assert.Equal(1, customer.AfterDeleteCount);
            Assert.Equal(new[] { "ing Delete", "ed Delete " + customer.Id }, events);
            Assert.Null(DbObject<Customer>.Get(customer.Id));
            // Load on a missing Id reports failure through its result, where Get returns null.
            var missing = new Customer().Load(customer.Id);
            Assert.True(missing.Fail);
        }
    }
}
