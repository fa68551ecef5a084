/*
 * Tests parts of Worm.Ui.Core that run without a window. These are the expression evaluator on a
 * Lot, filter expressions turned into LINQ predicates, SQL fragments and database selections, the
 * date keyword parser, and quick printing of a stored label report to a spool folder and to PDF.
 * Lot maps UiLot and is also used by other test classes in this namespace. FilterLot has its own
 * table, so the filter test reads only its own rows.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.XtraPrinting;
using Tests.Worm;
using Worm;
using Worm.Ui.Core;
using Worm.Ui.Core.Reports;
using Xunit;

namespace Tests.UiCore
{
    public enum LotState { Inactive, Active, New }

    [DbTable("UiLot")]
    public sealed class Lot : DbObject<Lot>
    {
        [DbField(40)] public string Shortcut { get; set; }
        [DbField] public decimal Quantity { get; set; }
        [DbField] public DateTime Produced { get; set; }
        /// <summary>
        /// Stored as a field; the evaluator compares it with names such as 'Active'.
        /// </summary>
        [DbField] public LotState State { get; set; }

        /// <summary>
        /// Has no DbField, so it is not stored; only the evaluator test sets it.
        /// </summary>
        public Lot Parent { get; set; }
    }

    /// <summary>
    /// Lots of the filter test only (the object cache of a type outlives a test's database).
    /// </summary>
    [DbTable("UiFilterLot")]
    public sealed class FilterLot : DbObject<FilterLot>
    {
        [DbField(40)] public string Shortcut { get; set; }
        [DbField] public decimal Quantity { get; set; }
        [DbField] public DateTime Produced { get; set; }
    }

    [Collection("Worm")]
    public sealed class UiCoreTests
    {
        /// <summary>
        /// A list container bound to T, which filters need as their Container.
        /// </summary>
        private static UiContainer ListOf<T>()
        {
            return new UiContainer {ContainerType = UiContainerType.List, ObjectType = typeof(T)};
        }

        [Fact]
        public void ExpressionEvaluatorEvaluatesCriteriaOnObject()
        {
            var lot = new Lot {Shortcut = "AL-7", Quantity = 12.5m, State = LotState.Active, Produced = new DateTime(2026, 3, 4),
                Parent = new Lot {Shortcut = "MASTER"}};
            var properties = TypeDescriptor.GetProperties(typeof(Lot));

            // Each part holds for the lot: 12.5 > 10, AL-7 is like AL%, and the state is Active,
            // not Inactive.
            Assert.True(new UiExpressionEvaluator(properties, "[Quantity] > 10 And [Shortcut] Like 'AL%' And Not [State] = 'Inactive'").Fit(lot));
            // The In part matches Active, so the Or is true although Parent is set.
            Assert.True(new UiExpressionEvaluator(properties, "[State] In ('New', 'Active') Or [Parent] Is Null").Fit(lot));
            // The parent has no Parent of its own, so the test expects false and no error.
            Assert.False(new UiExpressionEvaluator(properties, "[Parent.Parent] Is Not Null").Fit(lot));
            Assert.Equal("MASTER", new UiExpressionEvaluator(properties, "GetMemberValue([Parent], 'Shortcut')").Evaluate(lot));
            Assert.Equal("2026-03", new UiExpressionEvaluator(properties, "Format([Produced], 'yyyy-MM')").Evaluate(lot));
            // 12.5 >= 12.5, so the result is 12.5 * 2 = 25.
            Assert.Equal(25m, new UiExpressionEvaluator(properties, "Iif([Quantity] >= 12.5, [Quantity] * 2, 0)").Evaluate(lot));
            // An expression cut short after its operator throws when it is evaluated.
            Assert.ThrowsAny<Exception>(() => new UiExpressionEvaluator(properties, "[Quantity] >").Evaluate(lot));
        }

        [Fact]
        public void FiltersGivePredicateSqlAndSelection()
        {
            var provider = WormFixture.CreateDatabase("worm_test_uicore_filters");
            Assert.True(DbObject<FilterLot>.Adapter.CreateTable().Succeed);
            foreach (var (shortcut, quantity) in new[] {("AL-1", 5m), ("AL-2", 15m), ("ST-1", 25m)})
                Assert.True(new FilterLot {Shortcut = shortcut, Quantity = quantity, Produced = DateTime.Today}.Save().Succeed);
            var container = ListOf<FilterLot>();

            // Each filter made here is first added to the container, so the container's Filters
            // grow with every call until they are cleared below.
            FilterBase Create(string binding, string expression)
            {
                var uiFilter = new UiFilter {Binding = binding, Text = binding, Expression = expression, Type = UiFilterType.Field, Container = container};
                container.Filters.Add(uiFilter);
                return PreFilterParser.CreateFilter(uiFilter);
            }

            // Compiles the filter's expression over PreFilterParser.Parameter into a predicate for
            // the loaded lots.
            Func<FilterLot, bool> Predicate(FilterBase filter) =>
                Expression.Lambda<Func<FilterLot, bool>>(filter.FilterExpression, PreFilterParser.Parameter).Compile();

            var lots = DbObject<FilterLot>.All().AsEnumerable().ToArray();
            // Quantities 5, 15 and 25: GreaterOrEqual(15) keeps 15 and 25, LessThan(15) keeps 5,
            // and NotEquals(15) keeps 5 and 25.
            Assert.Equal(new[] {"AL-2", "ST-1"}, lots.Where(Predicate(Create("Quantity", "GreaterOrEqual(15)"))).Select(l => l.Shortcut));
            Assert.Equal(new[] {"AL-1"}, lots.Where(Predicate(Create("Quantity", "LessThan(15)"))).Select(l => l.Shortcut));
            Assert.Equal(new[] {"AL-1", "ST-1"}, lots.Where(Predicate(Create("Quantity", "NotEquals(15)"))).Select(l => l.Shortcut));
            Assert.Equal(new[] {"AL-1", "AL-2"}, lots.Where(Predicate(Create("Shortcut", "Like(AL%)"))).Select(l => l.Shortcut));
            Assert.Equal(new[] {"ST-1"}, lots.Where(Predicate(Create("Shortcut", "NotLike(AL%)"))).Select(l => l.Shortcut));
            // All three lots were produced today, which lies inside the week up to today.
            Assert.Equal(3, lots.Count(Predicate(Create("Produced", "Period(Week,Today)"))));
            // Between(5,15) keeps both ends, so 5 and 15 pass and 25 does not.
            Assert.Equal(2, lots.Count(Predicate(Create("Quantity", "Between(5,15)"))));

            // Only the operator and value come back, with no column name.
            Assert.Equal("<= 15", Create("Quantity", "LessOrEqual(15)").GetSqlExpression(provider).Trim());
            // In('5','25') becomes an IN list; the Replace drops a ".0" that decimal values may
            // carry.
            Assert.Equal("IN (5,25)", Create("Quantity", "In('5','25')").GetSqlExpression(provider).Replace(".0", "").Trim());
            // The filter keeps its expression text as written.
            Assert.Equal("NotLike(ST%)", Create("Shortcut", "NotLike(ST%)").Expression);
            // Joining and parsing again returns the same values, an apostrophe and a comma
            // included.
            Assert.Equal(new[] {"O'Brien", "a,b"}, FilterBase.ParseArguments(FilterBase.Join("O'Brien", "a,b")));   // the stored form of the arguments

            // the enabled database filters select through the provider
            container.Filters.Clear();
            // Both filters are enabled, and only AL-2 passes both (15 > 10 and like AL%).
            Create("Quantity", "GreaterThan(10)");
            Create("Shortcut", "Like(AL%)");
            var selected = UiHelper.SelectDbObjects(nameof(FilterLot), container.Filters, typeof(FilterLot).Namespace);
            Assert.Equal(new[] {"AL-2"}, selected.AsEnumerable().Cast<FilterLot>().Select(l => l.Shortcut));
            // An unknown function name throws Exception itself, as Assert.Throws needs the exact
            // type.
            Assert.Throws<Exception>(() => Create("Quantity", "Unknown(1)"));
        }

        [Fact]
        public void DateParserTurnsKeywordsIntoPeriods()
        {
            var today = DateTime.Today;
            // a period keyword and a point keyword: the month up to the end of today
            var lastMonth = DateParser.GetDatePeriod(new[] {"Month", "Today"});
            // Month with Today starts on the same day one month back and ends at the last
            // millisecond of today.
            Assert.Equal(today.AddMonths(-1), lastMonth.DateFrom);
            Assert.Equal(today.AddDays(1).AddMilliseconds(-1), lastMonth.DateTo);
            // ThisMonth runs from the first of this month to the last millisecond before the first
            // of next month.
            var thisMonth = DateParser.GetDatePeriod(DateQuant.ThisMonth);
            Assert.Equal(new DateTime(today.Year, today.Month, 1), thisMonth.DateFrom);
            Assert.Equal(new DateTime(today.Year, today.Month, 1).AddMonths(1).AddMilliseconds(-1), thisMonth.DateTo);
            // Yesterday starts at the previous midnight.
            var yesterday = DateParser.GetDatePeriod(DateQuant.Yestarday);
            Assert.Equal(today.AddDays(-1), yesterday.DateFrom);
            // Keys and the Polish display names convert both ways.
            Assert.Equal("Miesiąc", DateParser.DateQuantKeyToDisplay("Month"));
            Assert.Equal("Month", DateParser.DateQuantDisplayToKey("Miesiąc"));
            // Two period keywords and no point give no period.
            Assert.Null(DateParser.GetDatePeriod(new[] {"Month", "Week"}));
            // explicit dates: from the first day's start to the last day's end
            var range = DateParser.GetDatePeriod(new[] {"2026-01-05", "2026-01-20"});
            Assert.Equal(new DateTime(2026, 1, 5), range.DateFrom);
            Assert.Equal(new DateTime(2026, 1, 21).AddMilliseconds(-1), range.DateTo);
            // A week ending on 2026-01-20 starts six days earlier, on 2026-01-14.
            Assert.Equal(new DateTime(2026, 1, 14), DateParser.GetDatePeriod(new[] {"Week", "2026-01-20"}).DateFrom);
        }

        [Fact]
        public void QuickPrintSpoolsStoredLabelAndPdf()
        {
            WormFixture.CreateDatabase("worm_test_uicore_print");
            foreach (var adapter in new TemplateModule().RegisteredAdapters.Concat(new TableAdapter[] {DbObject<Lot>.Adapter}))
                Assert.True(adapter.CreateTable().Succeed, adapter.TableName);
            // A report named Etykieta with a parameter Operator, a label bound to Shortcut and a
            // label with the expression [Quantity] * 2.
            var layout = "<XtraReportsLayoutSerializer Name=\"Etykieta\"><Parameters><Item1 Name=\"Operator\" /></Parameters>" +
                         "<Bands><Item1 ControlType=\"DetailBand\"><Controls>" +
                         "<Item1 ControlType=\"XRLabel\" Name=\"lShortcut\"><DataBindings><Item1 PropertyName=\"Text\" DataMember=\"Shortcut\" /></DataBindings></Item1>" +
                         "<Item2 ControlType=\"XRLabel\" Name=\"lQty\"><ExpressionBindings><Item1 PropertyName=\"Text\" Expression=\"[Quantity] * 2\" /></ExpressionBindings></Item2>" +
                         "</Controls></Item1></Bands></XtraReportsLayoutSerializer>";
            var container = new UiContainer {ContainerType = UiContainerType.Print, Name = "PRINT_LOT", ObjectName = nameof(Lot)};
            container.Items.Add(new UiDbObjectReport {Name = "Etykieta", LayoutData = layout});
            // The print view is stored as PRINT_LOT for Lot; QuickPrint then finds the report by
            // its name, and the name Brak, which has no report, fails further down.
            var view = UserView.GetOrCreate(viewName: container.Name, objectName: container.ObjectName);
            view.Content = TemplateProvider.SerializeContainer(container);
            Assert.True(view.Save().Succeed);

            // A fresh temp folder each run; the output lands in a subfolder named after the
            // printer, Zebra1.
            PrintingSystem.SpoolFolder = Path.Combine(Path.GetTempPath(), "uicore_spool_" + Guid.NewGuid().ToString("N"));
            var lot = new Lot {Shortcut = "AL-9", Quantity = 3m};
            var printed = ReportHelper.QuickPrint(lot, "Etykieta", "Zebra1", new[] {new[] {"Operator", "Jan"}});
            Assert.True(printed.Succeed, printed.ToString());
            var spooled = File.ReadAllText(Directory.GetFiles(Path.Combine(PrintingSystem.SpoolFolder, "Zebra1")).Single());
            Assert.Contains("Raport: Etykieta", spooled);
            Assert.Contains("Parametr Operator = Jan", spooled);
            // The label's expression gives 3 * 2 = 6 for this lot.
            Assert.Contains("Shortcut = AL-9; [Quantity] * 2 = 6", spooled);

            using (var pdf = new MemoryStream())
            {
                Assert.True(ReportHelper.GetPdf(lot, "Etykieta", pdf).Succeed);
                // The first eight bytes of the stream hold the PDF header.
                Assert.StartsWith("%PDF-1.4", System.Text.Encoding.ASCII.GetString(pdf.ToArray(), 0, 8));
            }
            Assert.True(ReportHelper.QuickPrint(lot, "Brak", "Zebra1").Fail);

            // The table takes its name from the second argument.
            var table = ReportHelper.GetDataTable("SELECT Shortcut FROM UiLot", "Lots", new Result());
            Assert.Equal("Lots", table.TableName);
        }
    }
}
