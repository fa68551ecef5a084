using System;
using System.Linq;
using Tests.Worm;
using Worm;
using Xunit;

namespace Tests.WormSupport
{
    [DbTable("Visit")]
    public sealed class Visit : DbObject<Visit>
    {
        [DbField] public DateTime When { get; set; }
        [DbField] public decimal Amount { get; set; }
        [DbField(40)] public string Note { get; set; }
    }

    /// <summary>
    /// Version 1 of a table whose date column is still nullable.
    /// </summary>
    [DbTable("Appointment")]
    public sealed class AppointmentV1 : DbObject<AppointmentV1>
    {
        [DbField(FieldFlags.Nullable)] public DateTime? When { get; set; }
    }

    /// <summary>
    /// Version 2 of the same table: the date column becomes NOT NULL.
    /// </summary>
    [DbTable("Appointment")]
    public sealed class AppointmentV2 : DbObject<AppointmentV2>
    {
        [DbField] public DateTime When { get; set; }
    }

    [Collection("Worm")]
    public sealed class MariaDbTests
    {
        [Fact]
        public void DatesInWhereAndInMemoryMatch()
        {
            WormFixture.CreateDatabase("worm_test_support");
            Assert.True(DbObject<Visit>.Adapter.CreateTable().Succeed);
            var days = new[] { new DateTime(2026, 3, 1, 8, 15, 0), new DateTime(2026, 3, 2), new DateTime(2026, 3, 3, 23, 59, 59) };
            foreach (var day in days)
                Assert.True(new Visit { When = day, Amount = day.Day - 2, Note = "O'Neil " + day.Day }.Save().Succeed);

            // date literals in the SQL text (IN list), then a second clause with a negative number
            var selector = DbObject<Visit>.WhereIn(v => v.When, new[] { days[0], days[2] }).Where(v => v.Amount > -5m);
            Assert.Equal(new[] { 1, 3 }, selector.Load().Select(v => v.When.Day).OrderBy(d => d));

            // the cache matches objects by the predicate parsed back from that text
            Assert.True(selector.IsMatch(new Visit { When = days[0], Amount = 0 }));
            Assert.False(selector.IsMatch(new Visit { When = days[1], Amount = 0 }));
            Assert.False(selector.IsMatch(new Visit { When = days[2], Amount = -6 }));
        }

        [Fact]
        public void NullableDateColumnBecomesNotNull()
        {
            var provider = WormFixture.CreateDatabase("worm_test_support_alter");
            Assert.True(DbObject<AppointmentV1>.Adapter.CreateTable().Succeed);
            Assert.True(new AppointmentV1().Save().Succeed);

            // the upgrade fills the NULL dates with a date literal before the MODIFY
            var altered = provider.AlterTable(DbObject<AppointmentV2>.Adapter);
            Assert.True(altered.Succeed, altered.ToString());
            Assert.Equal(new DateTime(1900, 1, 1), DbObject<AppointmentV2>.All().Load().Single().When);
        }
    }
}
