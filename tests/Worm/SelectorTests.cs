/*
 * Exercises query selectors on five fixed sales orders. It covers conditions, ordering, limits,
 * counts, sums, Any, IN lists, Get and GetOrCreate, and a type whose table condition filters every
 * query. It also parses text conditions both into SQL and into an in-memory predicate, and runs a
 * bulk delete. Each expected number can be traced from the amounts and the loop that creates the
 * orders.
 */
using System.Collections.Generic;
using System.Linq;
using Worm;
using Xunit;

namespace Tests.Worm
{
    public enum OrderStatus { Open, Closed }

    [DbTable("SalesOrder")]
    public sealed class SalesOrder : DbObject<SalesOrder>
    {
        [DbField(20, FieldFlags.Indexed)] public string Number { get; set; }
        [DbField] public decimal Amount { get; set; }
        [DbField] public int Qty { get; set; }
        [DbField] public OrderStatus Status { get; set; }
    }

    /// <summary>
    /// The closed orders only, by the table's condition.
    /// </summary>
    [DbTable("SalesOrder", "Status = 1")]
    public sealed class ClosedOrder : DbObject<ClosedOrder>
    {
        [DbField(20)] public string Number { get; set; }
        [DbField] public int Qty { get; set; }
    }

    [Collection("Worm")]
    public sealed class SelectorTests
    {
        [Fact]
        public void QueryThroughSelectors()
        {
            WormFixture.CreateDatabase("worm_test_query");
            Assert.True(DbObject<SalesOrder>.Adapter.CreateTable().Succeed);
            var amounts = new[] { 5m, 12.5m, 20m, 7.25m, 30m };
            for (int i = 0; i < amounts.Length; i++)
            {
                // Order i+1 gets amounts[i] and Qty i+1; even indexes are Open, so orders 1, 3 and
                // 5 are Open and 2 and 4 are Closed.
                var order = new SalesOrder { Number = "ZO/" + (i + 1), Amount = amounts[i], Qty = i + 1, Status = i % 2 == 0 ? OrderStatus.Open : OrderStatus.Closed };
                Assert.True(order.Save().Succeed);
            }

            Assert.Equal(5, DbObject<SalesOrder>.All().Count());
            // Amounts above 10 are 12.5, 20 and 30 (orders 2, 3, 5); descending with Top(2) keeps
            // 30 and 20, which are orders 5 and 3.
            var top = DbObject<SalesOrder>.Where(o => o.Amount > 10m).OrderByDesc(o => o.Amount).Top(2).Load();
            Assert.Equal(new[] { "ZO/5", "ZO/3" }, top.Select(o => o.Number));
            Assert.Equal(3, DbObject<SalesOrder>.Where(o => o.Status == OrderStatus.Open).Count());
            // A negation inside the lambda is translated as well, giving the two Closed orders.
            Assert.Equal(2, DbObject<SalesOrder>.Where(o => !(o.Status == OrderStatus.Open)).Count());
            // 5 + 12.5 + 20 + 7.25 + 30 = 74.75.
            Assert.Equal(74.75m, DbObject<SalesOrder>.All().Sum(o => o.Amount));
            // Closed orders 2 and 4 have Qty 2 + 4 = 6.
            Assert.Equal(6, DbObject<SalesOrder>.Where(o => o.Status == OrderStatus.Closed).Sum(o => o.Qty));
            Assert.True(DbObject<SalesOrder>.Where(o => o.Number == "ZO/4").Any());
            Assert.False(DbObject<SalesOrder>.Where(o => o.Number == "ZO/9").Any());
            var open = DbObject<SalesOrder>.Where(o => o.Status == OrderStatus.Open);
            Assert.True(open.Any() && open.Any(o => o.Qty == 1));
            Assert.Equal(3, open.Load().Count);   // Any leaves the selector's condition and limit as they were

            // Of 1, 3 and 8, only Qty 1 and 3 exist; ordering by Qty fixes the result order.
            var inQty = DbObject<SalesOrder>.WhereIn(o => o.Qty, new[] { 1, 3, 8 }).OrderBy(o => o.Qty).Load();
            Assert.Equal(new[] { "ZO/1", "ZO/3" }, inQty.Select(o => o.Number));
            // An empty list matches no rows and gives an empty load instead of failing.
            Assert.Empty(DbObject<SalesOrder>.WhereIn(o => o.Qty, new int[0]).Load());
            var listed = new List<int> { 2, 4 };
            // Contains on a captured list uses the list's contents when the query runs, so
            // clearing it makes the next count 0.
            Assert.Equal(2, DbObject<SalesOrder>.Where(o => listed.Contains(o.Qty)).Count());
            listed.Clear();
            Assert.Equal(0, DbObject<SalesOrder>.Where(o => listed.Contains(o.Qty)).Count());

            var second = DbObject<SalesOrder>.Get(o => o.Number == "ZO/2");
            Assert.Equal(12.5m, second.Amount);
            Assert.Equal(second.Number, DbObject<SalesOrder>.Get(second.Id).Number);
            Assert.Null(DbObject<SalesOrder>.Get(o => o.Number == "none"));
            // When nothing matches, GetOrCreate returns a new unsaved object; otherwise it returns
            // the existing row.
            Assert.True(DbObject<SalesOrder>.GetOrCreate(o => o.Number == "none").IsNew);
            Assert.Equal(second.Id, DbObject<SalesOrder>.GetOrCreate(o => o.Number == "ZO/2").Id);

            // the table condition holds for every query of the type
            Assert.Equal(2, DbObject<ClosedOrder>.All().Count());
            // Status = 1 is Closed, the second enum member, so the table condition keeps only
            // orders 2 and 4 on top of any Where.
            Assert.Equal(new[] { 2, 4 }, DbObject<ClosedOrder>.Where(o => o.Qty > 0).OrderBy(o => o.Qty).Load().Select(o => o.Qty));
            Assert.NotNull(DbObject<ClosedOrder>.Get(second.Id));
            // Order 1 is Open, so the table condition hides it even when it is asked for by Id.
            Assert.Null(DbObject<ClosedOrder>.Get(DbObject<SalesOrder>.Get(o => o.Number == "ZO/1").Id));

            // A raw text condition, used for the database count and also parsed into
            // CompiledPredicate for in-memory filtering.
            var byText = DbObject<SalesOrder>.Adapter.CreateSelector().Where("Qty >= 4 AND Number LIKE 'ZO/%'");
            Assert.Equal(2, byText.Count());
            var parsed = ((DbObjectSelector<SalesOrder>)byText).CompiledPredicate;   // as SQL binds: AND after the comparisons, minus to the left
            // Qty >= 4 keeps orders 4 and 5, and both numbers match ZO/%.
            Assert.Equal(new[] { 4, 5 }, DbObject<SalesOrder>.All().Load().Where(parsed).Select(o => o.Qty).OrderBy(q => q));
            // Read left to right, (Qty - 2) - 1 = 2 gives Qty 5; grouped to the right, Qty - (2 -
            // 1) = 2 would give 3, so a lone 5 shows left binding.
            var minus = ((DbObjectSelector<SalesOrder>)DbObject<SalesOrder>.Adapter.CreateSelector().Where("Qty - 2 - 1 = 2")).CompiledPredicate;
            Assert.Equal(new[] { 5 }, DbObject<SalesOrder>.All().Load().Where(minus).Select(o => o.Qty));
            // The same selector loaded through the command interface runs the text condition in
            // the database.
            Assert.Equal(new[] { 4, 5 }, ((IDbObjectCommand<SalesOrder>)byText).Load().Select(o => o.Qty).OrderBy(q => q));

            // Delete returns the number of rows removed: amounts 5 and 7.25 are orders 1 and 4,
            // leaving three.
            Assert.Equal(2, DbObject<SalesOrder>.Where(o => o.Amount < 10m).Delete());
            Assert.Equal(3, DbObject<SalesOrder>.All().Count());
            Assert.Null(DbObject<SalesOrder>.Get(o => o.Number == "ZO/1"));
        }
    }
}
