/*
 * Sets up a web app, a child scale process and database records once per test class, then drives
 * the Package and Checkout pages through GET and POST requests and checks both the page text and
 * the saved records. The fixture holds the shared records: a work center, its device config, two
 * processes ordered by an OrdinalNo feature, a work order line and a parent routing line with one
 * child. Every test shares that fixture, so each one creates its own package or work order under a
 * distinct shortcut. The scale process is fed weights on its standard input. After each write the
 * fixture reads one output line, so the weight is in place before the next request reads it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Hydra.Enova;
using Logistyka.Web.Models;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Features;
using Xunit;
using Employee = Lorvirix.Manufacture.Business.Employee;
using Process = Lorvirix.Manufacture.Business.Process;
using Device = Logistyka.Web.Models.Device;
using DocumentState = Lorvirix.Manufacture.Business.DocumentState;

namespace Tests.Web
{
    /// <summary>
    /// The web app with a terminal at 127.0.0.1 whose work center "PAK" packs and weighs packages
    /// (the scale stand-in stubs/Scale on the device's port 1001) and is the checkpoint of the
    /// first process (KP1, the last is KP2); a work order of FARBA (10 pcs) with a package routing:
    /// the parent operation PAK and its child OP1.
    /// </summary>
    public sealed class PackageFixture : IDisposable
    {
        /// <summary>
        /// The scale child process, with standard input and output redirected, kept for the
        /// fixture's whole lifetime and ended in Dispose.
        /// </summary>
        private readonly System.Diagnostics.Process _scale;

        public WebApp App { get; }
        public WorkCenter WorkCenter { get; }
        public WorkOrderLine Line { get; }
        public RoutingLine Parent { get; }
        public Employee Employee { get; }
        public Process First { get; }
        public Process Last { get; }

        public PackageFixture()
        {
            // MaxPackageWeight 50 is the limit the refusal test exceeds with 51, and
            // RegWeightProcFeature names the boolean feature set on the packing process further
            // down.
            App = new WebApp("web_package", 5206, "[General]\nAllowedModules = Labor;Package;Checkout\n[Package]\nMaxPackageWeight = 50\nRegWeightProcFeature = Waga\n");
            // The path is resolved from the test output directory, so it depends on the stub being
            // built in Debug for net48 beside the tests.
            var scale = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/Scale/bin/Debug/net48/Scale.exe"));
            // The stub is started through mono with an initial weight of 12.5, which the read test
            // expects as "waga: 12.5", and with the port 1001.
            _scale = System.Diagnostics.Process.Start(new ProcessStartInfo("mono", "\"" + scale + "\" 12.5 1001") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            // Blocks until the stub prints its first line, so no request reaches it before it has
            // started.
            _scale.StandardOutput.ReadLine();

            WorkCenter = Saved(new WorkCenter { Shortcut = "PAK", Name = "Pakowanie" });
            // The config names the default work center and the scale's address, and the Device
            // record saved below ties the terminal to this config through ConfigId.
            var config = DeviceConfig.Create("Pakowanie");
            config.DefaultWorkCenter = WorkCenter;
            config.LibraAddress = "127.0.0.1";
            Saved(config);
            Saved(new Device("127.0.0.1") { ConfigId = config.Id });

            // the checkpoint: its first process at this station, the last one further on
            var ordinal = FeatureDef.Create(FeatureDefKind.SingleValue, typeof(Process), typeof(int), "OrdinalNo").Save();
            // The save result's text is the failure message, so a failed feature definition shows
            // why.
            Assert.True(ordinal.Succeed, ordinal.ToString());
            First = Saved(new Process { Shortcut = "KP1", Name = "Kontrola", WorkCenter = WorkCenter });
            // OrdinalNo 1 marks the process the checkpoint station offers first; the one with 2 is
            // the process that closes the work order in the checkpoint test.
            First.Features["OrdinalNo"].Value = 1;
            Assert.True(First.Features.Save().Succeed);
            Last = Saved(new Process { Shortcut = "KP2", Name = "Wysyłka", WorkCenter = Saved(new WorkCenter { Shortcut = "WYS", Name = "Wysyłka" }) });
            Last.Features["OrdinalNo"].Value = 2;
            Assert.True(Last.Features.Save().Succeed);

            // Every package made by NewPackage hangs off this line.
            Line = NewWorkOrder("ZP/1");
            var bom = Line.BOM;

            // weighing is registered on the packing process (its feature Waga)
            Assert.True(FeatureDef.Create<Process, bool>("Waga").Save().Succeed);
            var packing = Saved(new Process { Shortcut = "PAK", Name = "Pakowanie", WorkCenter = WorkCenter, QuanityMethod = QuanityMethodType.ByQty });
            packing.Features["Waga"].Value = true;
            Assert.True(packing.Features.Save().Succeed);
            // Parent must be saved before its child, whose ParentId needs Parent.Id; OperationId
            // later finds that child through Parent.RoutingChildren.
            Parent = Saved(new RoutingLine { Process = packing, WorkOrderBOM = bom, Quantity = 1, Um = "szt" });
            Saved(new RoutingLine { Process = packing, Shortcut = "OP1", ParentId = Parent.Id, WorkOrderBOM = bom, Quantity = 1, Um = "szt" });

            // The labor test looks for this employee's full name on the chosen-employee page.
            Employee = Saved(new Employee { Shortcut = "E1", FirstName = "Ewa", LastName = "Lis", Keycard1 = "K-1" });
            // Signs in a freshly created user so that later requests run authenticated.
            App.SignIn(App.CreateUser("pakowacz"));
        }

        /// <summary>A work order of 10 pcs of FARBA: its product and the material it takes (2 per piece).</summary>
        public WorkOrderLine NewWorkOrder(string shortcut)
        {
            // Reuses the item and the work order type if an earlier call created them, so the
            // ZP/1, ZP/2 and ZP/0 orders share both.
            var item = DbObject<Item>.Get(i => i.Shortcut == "FARBA") ?? Saved(new Item { Article = Article.Get("FARBA"), Type = ItemType.Manufacture });
            var type = DbObject<WorkOrderType>.Get(t => t.Symbol == "ZP") ?? Saved(new WorkOrderType { Symbol = "ZP", InputDocumentDef = DocumentDef.Get("PZ"), OutputDocumentDef = DocumentDef.Get("WZ"), OutputDocumentState = DocumentState.Approved });
            var workOrder = Saved(new WorkOrder { Shortcut = shortcut, WorkOrderType = type, WorkOrderState = WorkOrderState.Active });
            var line = Saved(new WorkOrderLine { WorkOrder = workOrder, Item = item, PlanQty = 10, Um = "szt" });
            var bom = new WorkOrderBOM { Shortcut = shortcut, Item = item, BatchSize = 1, WorkOrderLine = line };
            // Two lines of the same item from store MG; the checkpoint test picks the one whose
            // Output flag is set.
            bom.AddLine(item, 1, false, true).Store = Store.Get("MG");
            bom.AddLine(item, 2, true, false).Store = Store.Get("MG");
            Saved(bom);
            // The BOM is saved first, then assigned, and the line is saved again so that it keeps
            // its reference to the BOM.
            line.BOM = bom;
            return Saved(line);
        }

        public Package NewPackage(string shortcut, decimal quantity)
        {
            // The quantity is what the over-plan check measures against: a package of 4 allows at
            // most 6.
            return Saved(new Package(PackageType.Box) { Shortcut = shortcut, WorkOrderLine = Line, Parent = Parent, Quantity = quantity });
        }

        /// <summary>Puts another weight on the scale.</summary>
        public void Weigh(string kg)
        {
            // The weight is written as text with a decimal comma, and the pages show it with a
            // dot.
            _scale.StandardInput.WriteLine(kg);
            // Reading the stub's answer line waits until the new weight is set, so the next
            // ReadWeight request sees it.
            _scale.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Returns the same object so that saves can be chained inside initializers, and fails the
        /// test with the result text if the save does not succeed.
        /// </summary>
        public static T Saved<T>(T dbObject) where T : DbObject
        {
            var result = dbObject.Save();
            Assert.True(result.Succeed, result.ToString());
            return dbObject;
        }

        public void Dispose()
        {
            // The app is disposed first, and the stub is killed only if still running. WaitForExit
            // makes sure it is gone before another fixture starts one on the same port.
            App.Dispose();
            if (!_scale.HasExited)
                _scale.Kill();
            _scale.WaitForExit();
        }
    }

    /// <summary>
    /// Sharing the "Worm" collection with StartTests keeps xUnit from running these tests in
    /// parallel with it.
    /// </summary>
    [Collection("Worm")]
    public sealed class PackageTests : IClassFixture<PackageFixture>
    {
        /// <summary>
        /// Sent as a form field; the labor test loads issues for this day and checks that the
        /// following day shows none.
        /// </summary>
        private const string Date = "2026-12-18 10:00:00";
        private readonly PackageFixture _data;
        private readonly WebApp _app;

        public PackageTests(PackageFixture data)
        {
            _data = data;
            _app = data.App;
        }

        [Fact]
        public void LaborIsRegisteredPerPackageByTheChosenEmployee()
        {
            var package = _data.NewPackage("P-1", 6);
            var employeeId = _data.Employee.Id.ToString();

            Assert.Contains("Odczytaj kod pracownika lub wybierz z listy", _app.Get("Package/Labor"));
            Assert.Contains("Odczytaj kod pracownika lub wybierz z listy", _app.Get("Package/ChooseEmployee?employeeId=0&manual=true&date=" + Date));
            Assert.Contains("Ewa Lis", _app.Get("Package/ChooseEmployee?employeeId=0&date=" + Date));
            var chosen = _app.Get("Package/ChooseEmployee?employeeId=" + employeeId + "&date=" + Date);
            Assert.Contains("Odczytaj kod czynności/numer paczki", chosen);
            Assert.Contains("Pracownik: Ewa Lis", chosen);
            Assert.Contains("Wprowadź datę", _app.Get("Package/SetDate?packageId=0&view=Labor"));
            // Step 14 with "Ustaw" sets a different date, which the page then echoes.
            Assert.Contains("Data: 2026-12-17", _app.Post("Package/Labor", "currentStep", "14", "routingLineId", "0", "date", "2026-12-17 08:00:00", "submit", "Ustaw"));

            // The scanned code is the operation shortcut, '#', then the package shortcut; step 2
            // answers with the quantity prompt.
            var quantity = _app.Post("Package/Labor", "currentStep", "2", "routingLineId", "0", "employeeId", employeeId, "date", Date, "scanedCode", "OP1#P-1", "submit", "Dalej");
            Assert.Contains("Wprowadź ilość", quantity);
            // Step 3 posts the package id and the child routing line id and registers 5 against a
            // package of 6.
            var saved = _app.Post("Package/Labor", "currentStep", "3", "packageId", package.Id.ToString(), "routingLineId", OperationId(), "employeeId", employeeId, "date", Date, "quantity", "5", "submit", "Dalej");

            Assert.Contains("<td>P-1</td><td>OP1</td><td>5", saved);
            // Single holds because the other tests register no labor for this employee.
            var issue = PackageIssue.Load(_data.Employee, new DateTime(2026, 12, 18)).Single();
            Assert.Equal(5m, issue.EmployeLabor.Quantity);
            Assert.Equal(_data.WorkCenter.Id, issue.WorkCenterId);
            Assert.Contains("P-1", _app.Get("Package/LastLabors"));
            Assert.Contains("P-1", _app.Get("Package/LastEmployeeLabors?employeeId=" + employeeId + "&issueDate=2026-12-18"));
            // The next day's list leaves out the registration.
            Assert.DoesNotContain("P-1", _app.Get("Package/LastEmployeeLabors?employeeId=" + employeeId + "&issueDate=2026-12-19"));
        }

        [Fact]
        public void APackageIsWeighedOnTheScaleAndRead()
        {
            var package = _data.NewPackage("P-2", 4);
            var id = package.Id.ToString();

            // Step 1 with a package shortcut answers with the weight prompt and the scale's
            // current reading.
            var weighed = _app.Post("Package/Read", "currentStep", "1", "date", Date, "scanedCode", "P-2", "submit", "Dalej");
            Assert.Contains("Wprowadź wagę", weighed);
            Assert.Contains("waga: 12.5", weighed);
            // After the stub is given a new weight, ReadWeight reads the scale again.
            _data.Weigh("7,25");
            Assert.Contains("waga: 7.25", _app.Get("Package/ReadWeight?packageId=" + id + "&date=" + Date));
            Assert.Contains("Wprowadź datę", _app.Get("Package/SetDate?packageId=" + id + "&view=Read"));
            Assert.Contains("Data: 2026-12-17", _app.Post("Package/Read", "currentStep", "14", "packageId", id, "date", "2026-12-17 08:00:00", "submit", "Ustaw"));
            Assert.Contains("Wprowadź ilość", _app.Get("Package/SetQty?packageId=" + id + "&weight=7.25&date=" + Date));
            // Step 15 stores the quantity on the package at once, before any read is saved, as the
            // next assertion checks.
            Assert.Contains("Wprowadź wagę", _app.Post("Package/Read", "currentStep", "15", "packageId", id, "weight", "7.25", "date", Date, "quantity", "5", "submit", "Ustaw"));
            Assert.Equal(5m, DbObject<Package>.Get(package.Id).Quantity);
            // Step 2 asks for confirmation, and step 3 with "Zapisz" saves the read; its weight
            // then appears on both the read and the package.
            Assert.Contains("Zatwierdź zapis", _app.Post("Package/Read", "currentStep", "2", "packageId", id, "weight", "7.25", "date", Date, "submit", "Dalej"));
            var saved = _app.Post("Package/Read", "currentStep", "3", "packageId", id, "weight", "7.25", "date", Date, "submit", "Zapisz");

            Assert.Contains("KOD PACZKI", saved);
            var read = DbObject<PackageRead>.Get(r => r.PackageId == package.Id);
            Assert.Equal(_data.WorkCenter.Id, read.WorkCenterId);
            Assert.Equal(7.25m, read.Weight);
            Assert.Equal(7.25m, DbObject<Package>.Get(package.Id).Weight);
            Assert.Contains("<td>P-2</td>", _app.Get("Package/LastReads"));
            // A second read of the same package at the same station is refused.
            Assert.Contains("Paczka P-2 została już odczytana na stanowisku Pakowanie",
                _app.Post("Package/Read", "currentStep", "1", "date", Date, "scanedCode", "P-2", "submit", "Dalej"));
        }

        [Fact]
        public void WrongCodesAndQuantitiesOverThePlanAreRefused()
        {
            var package = _data.NewPackage("P-3", 4);
            var employeeId = _data.Employee.Id.ToString();

            // An unknown package, an unknown operation and an empty code each get their own
            // message.
            Assert.Contains("Błędny numer paczki OP1#P-9", _app.Post("Package/Labor", "currentStep", "2", "routingLineId", "0", "employeeId", employeeId, "date", Date, "scanedCode", "OP1#P-9", "submit", "Dalej"));
            Assert.Contains("Błędny kod czynności OP9#P-3", _app.Post("Package/Labor", "currentStep", "2", "routingLineId", "0", "employeeId", employeeId, "date", Date, "scanedCode", "OP9#P-3", "submit", "Dalej"));
            Assert.Contains("Błędny numer paczki", _app.Post("Package/Labor", "currentStep", "2", "routingLineId", "0", "employeeId", employeeId, "date", Date, "scanedCode", "", "submit", "Dalej"));
            // 4 pieces with 50 % overproduction allowed: at most 6
            Assert.Contains("Podana ilość przekracza maksymalną ilość możliwą do rejestracji 6",
                _app.Post("Package/Labor", "currentStep", "3", "packageId", package.Id.ToString(), "routingLineId", OperationId(), "employeeId", employeeId, "date", Date, "quantity", "7", "submit", "Dalej"));
            // None of the refused posts leaves an issue on the package.
            Assert.Empty(package.Issues);

            Assert.Contains("Błędny numer paczki P-9", _app.Post("Package/Read", "currentStep", "1", "date", Date, "scanedCode", "P-9", "submit", "Dalej"));
            Assert.Contains("Błędny numer paczki", _app.Post("Package/Read", "currentStep", "1", "date", Date, "scanedCode", "", "submit", "Dalej"));
            // 51 is over the MaxPackageWeight of 50 from the fixture's settings.
            Assert.Contains("przekaracza maksymalną wartość 50kg", _app.Post("Package/Read", "currentStep", "2", "packageId", package.Id.ToString(), "weight", "51", "date", Date, "submit", "Dalej"));
            Assert.Empty(package.Readings);
        }

        [Fact]
        public void TheCheckpointStartsTheWorkOrderAtTheFirstProcessAndClosesItAtTheLast()
        {
            // A new work order is used so that its state starts at Active regardless of the
            // others.
            var workOrder = _data.NewWorkOrder("ZP/2").WorkOrder;
            var id = workOrder.Id.ToString();
            // Resets the read counter so that the later "Liczba odczytów: 2" counts only this
            // test's two registrations.
            _app.Get("Checkout/ClearCounter?manualmode=false");

            var station = _app.Get("Checkout/Index");
            Assert.Contains("Punkt kontrolny Kontrola", station);
            Assert.Contains("name=\"processId\" value=\"" + _data.First.Id + "\"", station);
            // The first registration moves the order to InProgress, and repeating it is refused
            // with "było rejestrowane".
            Assert.Contains("(ZP/2)</span> zarejestrowano", _app.Post("Checkout/Index", "processId", _data.First.Id.ToString(), "workOrderId", id, "submit", "Zapisz"));
            Assert.Equal(WorkOrderState.InProgress, DbObject<WorkOrder>.Get(workOrder.Id).WorkOrderState);
            Assert.Contains("było rejestrowane", _app.Post("Checkout/Index", "processId", _data.First.Id.ToString(), "workOrderId", id, "submit", "Zapisz"));

            // the material that the last process issues (2 pcs) is first received into the store
            var stock = _data.NewWorkOrder("ZP/0").BOM.Lines.Single(l => l.Output);
            // Issued from a separate order ZP/0, so that ZP/2's own BOM lines stay untouched.
            stock.ToIssueQty = 5;
            Assert.True(WorkOrder.CreateIssue(new[] { stock }, false, true).Succeed);
            Assert.Contains("(ZP/2)</span> zarejestrowano", _app.Post("Checkout/Index", "processId", _data.Last.Id.ToString(), "workOrderId", id, "submit", "Zapisz"));
            var closed = DbObject<WorkOrder>.Get(workOrder.Id);
            Assert.Equal(WorkOrderState.Closed, closed.WorkOrderState);
            // One routing line per registered process, sorted by id for the comparison.
            Assert.Equal(new[] { _data.First.Id, _data.Last.Id }, closed.RoutingLines.Select(r => r.ProcessId).OrderBy(p => p));
            var issues = closed.Issues.ToArray();
            Assert.Equal(2, issues.Length);
            // Each issue must be linked to a store document, which means its id is not ZeroId.
            Assert.All(issues, i => Assert.NotEqual(DbObject.ZeroId, i.StoreDocumentId));

            Assert.Contains("Liczba odczytów: 2", _app.Get("Checkout/Index"));
            Assert.Contains("Liczba odczytów: 0", _app.Get("Checkout/ClearCounter?manualmode=false"));
            // An unknown id is echoed after the "WO" prefix; an empty one shows the prefix alone.
            Assert.Contains("Zły kod: WO999999", _app.Post("Checkout/Index", "processId", _data.First.Id.ToString(), "workOrderId", "999999", "submit", "Zapisz"));
            Assert.Contains("Zły kod: WO", _app.Post("Checkout/Index", "processId", _data.First.Id.ToString(), "workOrderId", "", "submit", "Zapisz"));
        }

        private string OperationId()
        {
            // The parent has exactly one child, OP1, and Single fails if that ever changes.
            return _data.Parent.RoutingChildren.Single().Id.ToString();
        }
    }
}
