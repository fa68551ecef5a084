/*
 * Tests a paint-line campaign on a machine against the ERP's database. Each test builds an item, a
 * work order, its line, a machine and a schedule through NewCampaign, then adds lines, fills or
 * scrap to the campaign and reads it back by machine to check what was stored. The constructor
 * switches to the ERP database and gives every adapter of the listed modules the current provider.
 * Tables are created only on the first construction, guarded by a static flag. ReceivedLot puts
 * FARBA stock into a lot through a saved receipt. All tests share one database, so each uses its
 * own shortcuts.
 */
using System;
using System.Linq;
using Hydra.Core;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Lorvirix.Priroren;
using Tests.Hydra;
using Worm;
using Worm.Authentication;
using Worm.Settings;
using Xunit;
using Location = Lorvirix.Manufacture.Location.Location;
using Stock = Lorvirix.Manufacture.Location.Stock;

namespace Tests.Priroren
{
    /// <summary>
    /// The paint line's campaign on the ERP's database beside the manufacturing domain: a
    /// machine, a work order line of FARBA planned on it, and lots of FARBA.
    /// </summary>
    [Collection("Worm")]
    public sealed class PrirorenTests
    {
        /// <summary>
        /// Static, so it outlives the per-test instances that xUnit creates; it is set only after
        /// the loop has created every adapter's table without a failed assertion.
        /// </summary>
        private static bool _installed;

        public PrirorenTests()
        {
            Erp.Use();
            var adapters = new WormModule[] { new ManufactureModule(2014), new Lorvirix.Manufacture.Location.LocationModule(), new SettingsModule(), new AuthenticationModule(), new global::Worm.Notification.NotificationModule(), new PrirorenModule() }
                .SelectMany(m => m.RegisteredAdapters).ToArray();
            foreach (var adapter in adapters)
            {
                // The provider is assigned for every adapter on every construction, before the
                // skip, so adapters follow the Factory.Provider chosen by Erp.Use even when their
                // tables already exist.
                adapter.Provider = Factory.Provider;
                if (_installed)
                    continue;
                var created = adapter.CreateTable();
                Assert.True(created.Succeed, adapter.TableName + ": " + created);
            }
            _installed = true;
        }

        /// <summary>
        /// Fails the test with the save result's text when the save does not succeed, and returns
        /// the same object so creation can be written inline.
        /// </summary>
        private static T Saved<T>(T dbObject) where T : DbObject
        {
            var result = dbObject.Save();
            Assert.True(result.Succeed, result.ToString());
            return dbObject;
        }

        /// <summary>A lot of FARBA received into MG on a PZ, as the ERP makes its lots.</summary>
        private static LotGroup ReceivedLot(string shortcut, double quantity)
        {
            var receipt = new StoreDocument { Date = new DateTime(2026, 12, 1), OperationDate = new DateTime(2026, 12, 1), DocumentDef = DocumentDef.Get("PZ"), Store = Store.Get("MG"), Contractor = Contractor.Get("ACME") };
            // The line's lot is fetched or created by shortcut for FARBA; once the receipt is
            // saved, LotGroup.Get reads it again by the same shortcut and article.
            receipt.Lines.Add(new StoreDocumentLine { Article = Article.Get("FARBA"), Quantity = quantity, Um = "szt", Price = new CurrencyValue(1m), LotGroup = LotGroup.GetOrCreate(shortcut, Article.Get("FARBA")) });
            var saved = receipt.Save();
            Assert.True(saved.Succeed, saved.ToString());
            return LotGroup.Get(shortcut, Article.Get("FARBA"));
        }

        private static PaintCampaign NewCampaign(string shortcut, out Schedule schedule)
        {
            // Reuses an existing FARBA item, because every test calls this helper against the same
            // database.
            var item = DbObject<Item>.Get(i => i.Shortcut == "FARBA") ?? Saved(new Item { Article = Article.Get("FARBA"), Type = ItemType.Manufacture });
            var workOrder = Saved(new WorkOrder { Shortcut = shortcut, WorkOrderState = WorkOrderState.Active });
            var line = Saved(new WorkOrderLine { WorkOrder = workOrder, Item = item, PlanQty = 100, Um = "szt" });
            var machine = Saved(new Machine { Shortcut = shortcut, Name = "Linia lakiernicza" });
            schedule = Saved(new Schedule { WorkOrder = workOrder, WorkOrderLine = line, Machine = machine, PlanQty = 100 });
            // Asked for a freshly saved machine; the test checks that the campaign it returns is
            // already stored and is found again for the same machine.
            return PaintCampaign.GetOrCreate(machine);
        }

        [Fact]
        public void CampaignRunsItsLinesInOrder()
        {
            var campaign = NewCampaign("PR/1", out var schedule);
            Assert.False(campaign.IsNew);
            Assert.Equal(campaign.Id, PaintCampaign.GetOrCreate(schedule.Machine).Id);

            // Two runs of the same schedule, planned at 100 and then 50, which are stored with
            // ordinal numbers 1 and 2.
            Assert.True(campaign.AddLine(schedule, true, 100).Succeed);
            Assert.True(campaign.AddLine(schedule, true, 50).Succeed);
            var first = campaign.Lines.First();
            Assert.Equal(schedule.WorkOrderLineId, first.WorkOrderLineId);
            first.OkQty = 70;
            Saved(first);
            // The test later finds the first line done with a ScrapQty of 3, the first argument
            // here.
            campaign.ChangeIsDone(first.Id, 3, 2);

            var stored = PaintCampaign.Get(schedule.Machine);
            Assert.Equal(new[] { 1, 2 }, stored.Lines.Select(l => l.OrdinalNo));
            Assert.True(stored.Lines.First().IsDone);
            Assert.Equal(3, stored.Lines.First().ScrapQty);
            var second = stored.CurrentLine;
            Assert.Equal(2, second.OrdinalNo);
            // the internal run counts the good sheets of the first run: 50 - 70 stays at 0
            Assert.Equal(0, second.ToDoQty);
            // The expected queue is the first line's 70 good sheets plus the 50 planned on the
            // second line, 120 in all.
            Assert.Equal(70 + 50, PaintLine.GetQueueQty(schedule.WorkOrderLine));

            // After the removal only ordinal 1 is left on the stored campaign.
            Assert.True(stored.RemoveLine(second.Id).Succeed);
            Assert.Equal(new[] { 1 }, PaintCampaign.Get(schedule.Machine).Lines.Select(l => l.OrdinalNo));
        }

        [Fact]
        public void FillsCountTowardsTheCurrentIssue()
        {
            var campaign = NewCampaign("PR/2", out var schedule);
            var lot = ReceivedLot("L-PR2", 20);

            // Two fills from a lot of 20, both in issue 1. The first fill's stored TotalQty of
            // 13.5 is the sum of 10, 2, 1 and 0.5, while the not-issued quantity of 14 counts only
            // the first arguments, 10 + 4.
            Assert.True(campaign.AddFill(lot, 10, 2, 1, 0.5).Succeed);
            Assert.True(campaign.AddFill(lot, 4, 1, 0, 0).Succeed);
            Assert.Equal(1, campaign.CurrentIssueNo);
            Assert.Equal(14d, PaintFill.GetNotIssuedQty(lot));

            // Marking the first fill issued moves the campaign to issue 2 and leaves only the fill
            // of 4 not issued.
            campaign.Fills.First().SetIssued(campaign.CurrentIssueNo);

            var stored = PaintCampaign.Get(schedule.Machine);
            // Sorted before the comparison, since the order of the stored fills is not part of the
            // check.
            Assert.Equal(new[] { 1, 2 }, stored.Fills.Select(f => f.OrdinalNo).OrderBy(n => n));
            Assert.Equal(13.5d, stored.Fills.Single(f => f.OrdinalNo == 1).TotalQty);
            Assert.Equal(lot.Id, stored.Fills.First().PaintLot.Id);
            Assert.Equal(2, stored.CurrentIssueNo);
            Assert.Equal(4d, PaintFill.GetNotIssuedQty(lot));
            Assert.Single(stored.NotIssuedFills);
        }

        [Fact]
        public void ScrapTakesSheetsFromTheLocation()
        {
            var campaign = NewCampaign("PR/3", out var schedule);
            var lot = ReceivedLot("L-PR3", 10);
            var rack = Saved(new Location { Shortcut = "PR3-R", Store = Store.Get("MG") });
            Saved(new Location { Shortcut = "PR3-ODPAD", Store = Store.Get("MG") });
            // Moving from no location puts the whole 10 of the lot on the rack.
            Assert.True(Location.Move(null, rack, lot, 10).Succeed);
            Assert.True(campaign.AddLine(schedule, true, 20).Succeed);
            var line = campaign.Lines.Single();

            // A loading scrap with no paint line is refused.
            Assert.True(campaign.AddScrap(lot, PaintScrapType.Loading, 3, null, Stock.Get(rack, lot)).Fail);
            var loading = campaign.AddScrap(lot, PaintScrapType.Loading, 3, line, Stock.Get(rack, lot));
            Assert.True(loading.Succeed, loading.ToString());
            // The rack's stock drops from 10 by the loading scrap of 3, leaving 7.
            Assert.Equal(7d, Stock.Get(rack, lot).Quantity);

            // ScrapLocation is static: with no location set, usable scrap fails, and with
            // PR3-ODPAD set, 2 sheets move from the rack (7 to 5) onto that location.
            PaintScrap.ScrapLocation = null;
            Assert.True(campaign.AddScrap(lot, PaintScrapType.Enova, 1, line, Stock.Get(rack, lot)).Fail);
            PaintScrap.ScrapLocation = "PR3-ODPAD";
            var usable = campaign.AddScrap(lot, PaintScrapType.Enova, 2, line, Stock.Get(rack, lot));
            Assert.True(usable.Succeed, usable.ToString());
            Assert.Equal(5d, Stock.Get(rack, lot).Quantity);
            Assert.Equal(2d, Stock.Get(Location.Get("PR3-ODPAD"), lot).Quantity);

            var stored = DbObject<PaintLine>.Get(line.Id);
            // Only the successful loading scrap of 3 counts on the line.
            Assert.Equal(3, stored.LoadScrapQty);
            // the refused usable scrap of 1 is still recorded
            Assert.Equal(3, stored.UsableScrapQty);
            // Three scraps of the campaign are still waiting to be issued.
            Assert.Equal(3, PaintCampaign.Get(schedule.Machine).NotIssuedScraps.Count);
        }
    }
}
