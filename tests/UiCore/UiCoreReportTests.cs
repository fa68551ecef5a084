/*
 * Tests a stored report DataSet on MariaDB. Its query holds FILTER(Quantity, @Ilosc), which
 * becomes the condition of the matching UiFilter, or is dropped when that filter is disabled.
 * Values given for a report name are kept under that name and restored by GetDataSets, while
 * SaveFilters and RemoveFilters store and delete them for one user id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tests.Worm;
using Worm;
using Worm.Ui.Core;
using Worm.Ui.Core.Reports;
using Xunit;
using DataSet = Worm.Ui.Core.Reports.DataSet;

namespace Tests.UiCore
{
    [Collection("Worm")]
    public sealed class UiCoreReportTests
    {
        [Fact]
        public void DataSetReadsWithFilterParametersAndRemembersThem()
        {
            WormFixture.CreateDatabase("worm_test_uicore_datasets");
            // Creates the report module's tables and UiLot, which the query reads.
            foreach (var adapter in new ReportDataModule(Enumerable.Empty<Type>()).RegisteredAdapters.Concat(new TableAdapter[] {DbObject<Lot>.Adapter}))
                Assert.True(adapter.CreateTable().Succeed, adapter.TableName);
            foreach (var (shortcut, quantity) in new[] {("R-1", 5m), ("R-2", 15m), ("R-3", 25m)})
                Assert.True(new Lot {Shortcut = shortcut, Quantity = quantity, Produced = DateTime.Today}.Save().Succeed);

            var dataSet = new DataSet {Name = "Partie", Query = "SELECT Shortcut, Quantity FROM UiLot WHERE FILTER(Quantity, @Ilosc) ORDER BY Shortcut"};
            // The filter Ilosc, shown as Ilość, starts at GreaterThan(10), so quantities 5, 15 and
            // 25 give R-2 and R-3.
            dataSet.SetFilters(new List<UiFilter> {new UiFilter("Ilosc", "Ilość", "GreaterThan(10)", "System.Decimal", true)});
            var saved = dataSet.Save();
            Assert.True(saved.Succeed, saved.ToString());

            // Reads the set, asserts the read succeeded and returns only the Shortcut column.
            string[] Read(DataSet ds)
            {
                var result = new Result();
                var table = ds.GetTable(result);
                Assert.True(result.Succeed, result.ToString());
                return table.Rows.Cast<DataRow>().Select(r => (string) r["Shortcut"]).ToArray();
            }

            Assert.Equal(new[] {"R-2", "R-3"}, Read(DataSet.Get("Partie")));

            // a value given for the report is stored and restored for the next run
            dataSet.SetDataSetParameters(new Dictionary<string, string> {{"Ilość", "20{20}&&&True"}}, "Stany");
            // The value is keyed by the display name Ilość; it raises the bound to 20, leaving
            // only R-3 at 25, and its trailing True keeps the filter on.
            Assert.Equal(new[] {"R-3"}, Read(dataSet));
            var report = new UiPrintReport {DataSetsNames = {"Partie"}};
            var restored = DataSet.GetDataSets(report, "Stany").Single();
            Assert.Equal("GreaterThan(20)", restored.ReportFilters.Single().Expression);
            Assert.Equal(new[] {"R-3"}, Read(restored));
            // Another report name, Inny, has nothing stored and gets the filter's own
            // GreaterThan(10).
            Assert.Equal("GreaterThan(10)", DataSet.GetDataSets(report, "Inny").Single().ReportFilters.Single().Expression);

            // a disabled filter drops its condition
            dataSet.SetDataSetParameters(new Dictionary<string, string> {{"Ilość", "20{20}&&&False"}}, "Stany");
            Assert.Equal(new[] {"R-1", "R-2", "R-3"}, Read(dataSet));

            // remembered per user
            dataSet.SaveFilters("Stany", SaveParamMode.OnChanged, 7);
            // Saving under user 7 leaves a parameter row for that user and report.
            Assert.True(DbObject<DataSetParameter>.Where(p => p.UserId == 7 && p.Report == "Stany").Any());
            dataSet.RemoveFilters("Stany", 7);
            // Removing for user 7 deletes every row of that user.
            Assert.False(DbObject<DataSetParameter>.Where(p => p.UserId == 7).Any());
        }
    }
}
