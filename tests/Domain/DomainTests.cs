/*
 * Exercises the manufacturing, location, serial, stand, settings, authentication and notification
 * modules on the database prepared by Erp.Use. The constructor points every module adapter at the
 * shared factory provider and creates their tables once per process. NewWorkOrder builds or reuses
 * a FARBA item and a ZP work order type, then adds a fresh work order under the shortcut it is
 * given. Each test uses its own shortcuts, lot names, cards and codes, so no test looks up
 * another's rows. The tests check both the returned Result objects and the rows read back after
 * saving.
 */
using System;
using System.Linq;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Tests.Hydra;
using Worm;
using Worm.Authentication;
using Worm.Settings;
using Xunit;
using Location = Lorvirix.Manufacture.Location.Location;
using Stock = Lorvirix.Manufacture.Location.Stock;
using User = Lorvirix.Manufacture.Business.User;
using Employee = Lorvirix.Manufacture.Business.Employee;
using DocumentState = Lorvirix.Manufacture.Business.DocumentState;

namespace Tests.Domain
{
    /// <summary>
    /// The manufacturing domain on the ERP's database (its tables beside the ERP's), with a work
    /// order of the article FARBA: one output line (the product) and one input line (material).
    /// </summary>
    [Collection("Worm")]
    public sealed class DomainTests
    {
        /// <summary>
        /// Static, so only the first test instance in the process creates the tables. xUnit builds
        /// a new instance for every test, and each later instance only reassigns the provider.
        /// </summary>
        private static bool _installed;

        public DomainTests()
        {
            Erp.Use();
            var adapters = new WormModule[] { new ManufactureModule(2014), new LocationModule(), new SerialModule(), new StandModule(), new SettingsModule(), new AuthenticationModule(), new global::Worm.Notification.NotificationModule() }
                .SelectMany(m => m.RegisteredAdapters).ToArray();
            foreach (var adapter in adapters)
            {
                // The provider is assigned before the skip, so it is refreshed on every
                // construction after Erp.Use has run again.
                adapter.Provider = Factory.Provider;
                if (_installed)
                    continue;
                var created = adapter.CreateTable();
                // A failed CreateTable stops the test with the table name and the result text.
                Assert.True(created.Succeed, adapter.TableName + ": " + created);
            }
            _installed = true;
            // user roles cached from another test database are dropped
            DbObject<global::Worm.Authentication.UserRole>.Adapter.OnObjectChanged(global::Worm.OperationType.Modify, 0);
        }

        /// <summary>
        /// Fails the test on an unsuccessful save. It returns the same object, so it can wrap an
        /// initializer or stand on the right of ??.
        /// </summary>
        private static T Saved<T>(T dbObject) where T : DbObject
        {
            var result = dbObject.Save();
            Assert.True(result.Succeed, result.ToString());
            return dbObject;
        }

        /// <summary>
        /// Item FARBA and type ZP are looked up first and saved only when absent, so all tests
        /// share them. Each call adds a new active work order with one line planned at 10 szt, and
        /// a BOM of batch size 1 for that line. The same item fills both BOM lines: output with
        /// quantity 1 and input with quantity 2, both on store MG. The BOM is saved only after both
        /// lines are added.
        /// </summary>
        private static WorkOrder NewWorkOrder(string shortcut, out WorkOrderLine line, out BOMLine input, out BOMLine output)
        {
            var item = DbObject<Item>.Get(i => i.Shortcut == "FARBA") ?? Saved(new Item { Article = Article.Get("FARBA"), Type = ItemType.Manufacture });
            // InputDocumentDef is PZ and OutputDocumentDef is WZ. The first test checks that the
            // product taken from the output line gets the PZ document, and the material issued on
            // the input line gets the WZ one.
            var type = DbObject<WorkOrderType>.Get(t => t.Symbol == "ZP") ?? Saved(new WorkOrderType
            {
                Symbol = "ZP",
                InputDocumentDef = DocumentDef.Get("PZ"),
                OutputDocumentDef = DocumentDef.Get("WZ"),
                OutputDocumentState = DocumentState.Approved
            });
            var workOrder = Saved(new WorkOrder { Shortcut = shortcut, WorkOrderType = type, WorkOrderState = WorkOrderState.Active });
            line = Saved(new WorkOrderLine { WorkOrder = workOrder, Item = item, PlanQty = 10, Um = "szt" });
            var bom = new WorkOrderBOM { Shortcut = shortcut, Item = item, BatchSize = 1, WorkOrderLine = line };
            var store = Store.Get("MG");
            output = bom.AddLine(item, 1, false, true);
            output.Store = store;
            input = bom.AddLine(item, 2, true, false);
            input.Store = store;
            Saved(bom);
            return workOrder;
        }

        [Fact]
        public void IssuesAWorkOrderWithItsErpDocumentsAndClosesIt()
        {
            var workOrder = NewWorkOrder("ZP/1", out var line, out var input, out var output);

            // The product is received (PZ) into a new lot, then material of that lot is issued (WZ).
            output.ToIssueQty = 10;
            // Issues the 10 set in ToIssueQty on the output line. On success, the messages must
            // include DocumentNumberMessage followed by the new store document's shortcut.
            var received = WorkOrder.CreateIssue(new[] { output }, false, true);
            Assert.True(received.Succeed, received.ToString());
            var outputIssue = DbObject<WorkOrderIssue>.Get(i => i.BOMLineId == output.Id);
            Assert.NotEqual(DbObject.ZeroId, outputIssue.StoreDocumentId);
            var receipt = outputIssue.HMDocument;
            Assert.Equal("PZ", receipt.Name);
            Assert.Equal(10d, receipt.Lines.Single().Quantity);
            Assert.NotNull(receipt.StoreDocument);
            Assert.Contains(received.Messages, m => m.Text == WorkOrder.DocumentNumberMessage + receipt.StoreDocument.Shortcut);

            // A second, saved output issue of 6 carries the lot name L-ZP1. After it becomes an
            // input document, LotGroup.Get must find that lot for FARBA.
            var lotReceipt = Saved(WorkOrder.CreateIssue(output, 6, 0, null, "L-ZP1"));
            var withLot = HMDocument.CreateIssueInputDocument(new IssueParams(workOrder.WorkOrderType), new[] { lotReceipt }, workOrder, lotReceipt.Store);
            Assert.True(withLot.Succeed, withLot.ToString());
            var lot = LotGroup.Get("L-ZP1", Article.Get("FARBA"));
            Assert.NotNull(lot);
            // An input issue saved with a lot issue of 5 from L-ZP1 puts 5 in the queue for that
            // article, store and lot. The queue drops to 0 once the WZ document below takes the
            // issue.
            var issue = WorkOrder.CreateIssue(input, 4, 1);
            issue.LotIssues.Add(new LotIssue { LotGroup = lot, Quantity = 5 });
            Saved(issue);
            Assert.Equal(5d, WorkOrderIssue.InQueueQty(lot.ArticleId, issue.StoreId, lot));
            // The order cannot be closed while an issue waits for its document.
            Assert.True(DbObject<WorkOrder>.Get(workOrder.Id).CloseWorkOrder().Fail);

            // The WZ document gets one line of 5 with lot L-ZP1, and its store document line is
            // already saved, as IsNew false shows.
            var issued = HMDocument.CreateIssueOutputDocument(new[] { issue }, workOrder, issue.Store);
            Assert.True(issued.Succeed, issued.ToString());
            var document = DbObject<HMDocument>.Get((int)issued.Data);
            Assert.Equal("WZ", document.Name);
            var documentLine = document.Lines.Single();
            Assert.Equal(5d, documentLine.Quantity);
            Assert.Equal("L-ZP1", documentLine.Lots.Single().Lot);
            Assert.False(documentLine.StoreDocumentLine.IsNew);
            Assert.Equal(0d, WorkOrderIssue.InQueueQty(lot.ArticleId, issue.StoreId, lot));

            // Reread from the database. With no issue left waiting, closing now succeeds and the
            // saved state is Closed.
            var order = DbObject<WorkOrder>.Get(workOrder.Id);
            var closed = order.CloseWorkOrder();
            Assert.True(closed.Succeed, closed.ToString());
            Assert.Equal(WorkOrderState.Closed, DbObject<WorkOrder>.Get(workOrder.Id).WorkOrderState);
        }

        [Fact]
        public void IssueDocumentNeedsTheTypesDefinition()
        {
            var workOrder = NewWorkOrder("ZP/2", out var line, out var input, out var output);
            // The type loses its input definition in memory only and is not saved. The document
            // call must fail and leave no document whose Description is ZP/2, the value the test
            // looks documents up by.
            workOrder.WorkOrderType.InputDocumentDef = null;

            var result = HMDocument.CreateIssueInputDocument(new IssueParams(workOrder.WorkOrderType), new[] { WorkOrder.CreateIssue(output, 1, 0) }, workOrder, Store.Get("MG"));

            Assert.True(result.Fail);
            Assert.Empty(DbObject<HMDocument>.All().Load().Where(d => d.Description == "ZP/2"));
        }

        [Fact]
        public void MovesALotBetweenLocations()
        {
            // Trace: 5 enter A from nowhere, and 3 move to B, leaving A with 2. A move of 2.5 out
            // of A's 2 fails and changes nothing. Moving the last 2 out to null leaves no stock
            // row at all, so Stock.Get returns null.
            var lot = LotGroup.GetOrCreate("L-MOVE", Article.Get("FARBA"));
            var a = Saved(new Location { Shortcut = "A1", Store = Store.Get("MG") });
            var b = Saved(new Location { Shortcut = "B1", Store = Store.Get("MG") });

            Assert.True(Location.Move(null, a, lot, 5).Succeed);
            var moved = Location.Move(a, b, lot, 3);

            Assert.True(moved.Succeed, moved.ToString());
            Assert.Equal(2d, Stock.Get(a, lot).Quantity);
            Assert.Equal(3d, Stock.Get(b, lot).Quantity);
            var tooMuch = Location.Move(a, b, lot, 2.5);
            Assert.True(tooMuch.Fail);
            Assert.Equal(2d, Stock.Get(a, lot).Quantity);
            Assert.True(Location.Move(a, null, lot, 2).Succeed);
            Assert.Null(Stock.Get(a, lot));
            // The system location is created on the first call, and the same one comes back on
            // later calls, as the equal ids show.
            Assert.True(Location.GetOrCreateSystem().IsSystem);
            Assert.Equal(Location.GetOrCreateSystem().Id, Location.GetOrCreateSystem().Id);
        }

        [Fact]
        public void UserChecksPasswordPinAccessAndConnectsAsOperator()
        {
            // A static switch, so it stays on for tests that run after this one.
            UserBase<User>.UseSimpleHashing = true;
            var user = new User { LoginName = "jan", Name = "Jan Kowalski", Password = "Haslo-2026!x", Pin = "4321", Operator = DbObject<Operator>.Get(o => o.Name == "Administrator") };
            Saved(user);

            var stored = User.Get("jan");
            // The password check is case-sensitive: only the exact text matches.
            Assert.True(stored.IsPasswordMatch("Haslo-2026!x"));
            Assert.False(stored.IsPasswordMatch("haslo-2026!x"));
            Assert.True(stored.IsPinMatch("4321"));
            Assert.False(stored.IsPinMatch("1234"));
            Assert.False(stored.HasAccess(Permission.ManufacturerService, AccessRights.Read));
            // The user starts without ManufacturerService read. After the grant, the permission
            // cache is cleared before HasAccess is asked again, and the grant covers only that
            // permission.
            Assert.True(stored.Rights.Set(Permission.ManufacturerService, AccessRights.Read).Succeed);
            stored.ClearPermissionsCache();
            Assert.True(stored.HasAccess(Permission.ManufacturerService, AccessRights.Read));
            Assert.False(stored.HasAccess(Permission.LogisticSettings, AccessRights.Read));

            // The stored user, linked to the Administrator operator, connects. An unsaved user
            // with only a login name fails.
            var connected = stored.SetConnection(false, true);
            Assert.True(connected.Succeed, connected.ToString());
            Assert.True(new User { LoginName = "bez" }.SetConnection(false, true).Fail);
        }

        [Fact]
        public void FindsTheActiveEmployeeByCard()
        {
            Saved(new Employee { FirstName = "Anna", LastName = "Nowak", Keycard1 = "K-100", State = EmployeeState.Active, Supervisor = true });
            Saved(new Employee { FirstName = "Piotr", LastName = "Stary", Keycard2 = "K-200", State = EmployeeState.Inactive });

            var result = new Result();
            // GetEmployee reports through the Result passed in. Card K-100 gives the active
            // supervisor with success, K-200 of the inactive employee gives null with a failed
            // result, and an empty card gives null.
            var employee = "K-100".GetEmployee(result);
            Assert.True(result.Succeed, result.ToString());
            Assert.Equal("Anna Nowak", employee.EmployeeName);
            Assert.True(employee.IsSupervisor());
            Assert.False(employee.IsTech());

            var inactive = new Result();
            Assert.Null(EmployeeUserExtension.GetEmployee("K-200", inactive));
            Assert.True(inactive.Fail);
            Assert.True(EmployeeUserExtension.GetEmployee("", new Result()) == null);
        }

        [Fact]
        public void ReadsAPackageOnceAndIssuesWorkOnIt()
        {
            NewWorkOrder("ZP/3", out var line, out var input, out var output);
            var workCenter = Saved(new WorkCenter { Shortcut = "WC1", Name = "Lakiernia" });
            var process = Saved(new Process { Shortcut = "LAK", Name = "Lakierowanie", WorkCenter = workCenter, QuanityMethod = QuanityMethodType.ByQty });
            var routing = Saved(new RoutingLine { Process = process, WorkOrderBOM = DbObject<WorkOrderBOM>.Get(b => b.WorkOrderLineId == line.Id), Quantity = 1, Um = "szt" });
            var employee = Saved(new Employee { FirstName = "Ewa", LastName = "Lis", Keycard1 = "K-300" });
            // Package P-1 of 6 belongs to the new work order line. The routing line ties process
            // LAK at work center WC1 to that line's BOM.
            var package = Saved(new Package(PackageType.Box) { Shortcut = "P-1", WorkOrderLine = line, Quantity = 6 });
            var date = new DateTime(2026, 12, 18, 10, 0, 0);

            Assert.True(package.Read(workCenter, date).Succeed);
            // A package can be read at a work center only once. Reading it again, even through a
            // fresh GetOrCreate, fails.
            Assert.True(Package.GetOrCreate("P-1").Read(workCenter, date).Fail);
            // Issuing with 5 and 1 records employee labor of 5 with scrap 1, while the work order
            // labor counts only the 5. Load finds this labor on that date and nothing on the next
            // day.
            var issued = package.Issue(employee, routing, date, 5, 1);

            Assert.True(issued.Succeed, issued.ToString());
            var work = PackageIssue.Load(employee, date).Single();
            Assert.Equal(5m, work.EmployeLabor.Quantity);
            Assert.Equal(1m, work.EmployeLabor.ScrapQty);
            Assert.Equal(5m, work.EmployeLabor.WorkOrderLabor.LaborQty);
            Assert.Empty(PackageIssue.Load(employee, date.AddDays(1)));
            // An unsaved package with no work order line fails to issue, here with a null last
            // argument.
            Assert.True(new Package { Shortcut = "P-0" }.Issue(employee, routing, date, 1, null).Fail);
        }

        [Fact]
        public void LoadsAStandAndMovesItsLoad()
        {
            NewWorkOrder("ZP/4", out var line, out var input, out var output);
            var definition = Saved(new StandDefinition { Shortcut = "EXT", Ai = StandAi.External, IsExternal = true });
            var first = Saved(new Stand { Shortcut = "S1", Ean = "5900000000011", Definition = definition });
            var second = Saved(new Stand { Shortcut = "S2", Ean = "5900000000028", Definition = definition });

            Assert.Equal(first.Id, Stand.GetByEan("5900000000011").Id);
            // Trace: 4 of the line go onto S1 from nowhere, and 3 move to S2, leaving 1. A further
            // move of 2 from S1 fails. Stand.Load returns both stands that hold the line.
            Assert.True(Stand.Move(null, first, line, 4).Succeed);
            var moved = Stand.Move(first, second, line, 3);

            Assert.True(moved.Succeed, moved.ToString());
            Assert.Equal(1d, first.Stocks.Sum(s => s.Quantity));
            Assert.Equal(3d, second.Stocks.Sum(s => s.Quantity));
            Assert.Equal(new[] { first.Id, second.Id }, Stand.Load(line).Select(s => s.Id).OrderBy(id => id));
            Assert.True(Stand.Move(first, second, line, 2).Fail);
            // Dump empties S2 and removes its parent links.
            Assert.True(StandOperation.Dump(second).Succeed);
            Assert.Empty(second.Stocks);
            Assert.False(second.ParentLinks.Any());
        }

        [Fact]
        public void RefusesEveryLicenceKey()
        {
            // Both a non-empty key and an empty key fail, and the single error names the product
            // passed in.
            var withKey = ManufactureModule.CheckLicence("Lorvirix MES", false, () => "ABCD-1234-EFGH");
            var empty = ManufactureModule.CheckLicence("Lorvirix MES", false, () => "");

            Assert.True(withKey.Fail);
            Assert.True(empty.Fail);
            Assert.Contains("Lorvirix MES", withKey.Errors.Single().Text);
        }
    }
}
