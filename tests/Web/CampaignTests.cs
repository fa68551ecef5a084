/*
 * Drives the paint-line screens of the web app end to end through HTTP gets and posts, against one
 * app instance seeded once for the test class. CampaignApp starts the app with the Campaign
 * settings and creates the machine, its locations, the terminal configuration, ERP features,
 * articles and document definitions, print templates and two employees, then signs a painter in.
 * The tests build orders, lots and campaigns through its helpers and check the pages, the stock,
 * the documents and the spooled print output. All tests share one database and the machine's
 * single open campaign, so each one reuses that campaign or opens a new one instead of assuming a
 * clean state. The multi-step forms are driven by posting the step number together with the values
 * that step reads.
 */
using System;
using System.IO;
using System.Linq;
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web;
using Logistyka.Web.Models;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Lorvirix.Manufacture.Location;
using Lorvirix.Priroren;
using Worm;
using Worm.Settings;
using Soneta.Handel;
using Soneta.Towary;
using Worm.Ui.Core;
using Xunit;
using Location = Lorvirix.Manufacture.Location.Location;
using Stock = Lorvirix.Manufacture.Location.Stock;
using Employee = Lorvirix.Manufacture.Business.Employee;
using Settings = Logistyka.Web.Settings;

namespace Tests.Web
{
    /// <summary>
    /// The paint line (Lorvirix.Priroren) in the started web app: a machine of the terminal's
    /// configuration with its location, a work order line planned on it, lots received in the ERP.
    /// </summary>
    public sealed class CampaignApp : IDisposable
    {
        /// <summary>
        /// The running app; every request of the tests goes through it, and it is disposed with the
        /// fixture.
        /// </summary>
        public WebApp App { get; }
        /// <summary>
        /// The line LAK1; campaigns are looked up by this machine.
        /// </summary>
        public Machine Machine { get; private set; }
        /// <summary>
        /// The location bound to the machine, where the sheets loaded on the line are held as
        /// stock.
        /// </summary>
        public Location MachineLocation { get; private set; }
        /// <summary>
        /// The painter who is signed in; he has no right to change a lot's kind.
        /// </summary>
        public Employee Employee { get; private set; }
        /// <summary>
        /// The employee whose Przekwalifikowanie feature is true, read in as the one allowed to
        /// change a lot's kind.
        /// </summary>
        public Employee Master { get; private set; }

        public CampaignApp()
        {
            // The Campaign section must agree with what Seed creates: the scrap location ODPAD,
            // the temporary issue location LAK1-TMP, the internal order definition ZW, the
            // employee feature Przekwalifikowanie and the output and input definitions WZ and PZ.
            // The process MAL must agree with the routing line that Order builds.
            App = new WebApp("web_paint", 5207, "[General]\nAllowedModules = Priroren\n[Campaign]\nPaintProcess = MAL\nInternalOrderDefs = ZW\n"
                                                + "ArticleGroupFeature = Grupa\nPrirorenScrapLocation = ODPAD\nPrirorenTempIssueLocation = LAK1-TMP\nAllowChangeKindFDef = Przekwalifikowanie\n"
                                                + "PrirorenChangeKindOutputDocDef = WZ\nPrirorenChangeKindInputDocDef = PZ\n");
            // If seeding throws, the constructor never finishes, so no Dispose call will come; the
            // started app is disposed here before the exception is rethrown.
            try
            {
                Seed();
            }
            catch
            {
                App.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The order matters: objects are saved before anything that points to their Id, and the
        /// feature definition is saved before a feature value is set on the master.
        /// </summary>
        private void Seed()
        {
            Machine = Saved(new Machine { Shortcut = "LAK1", Name = "Linia lakiernicza" });
            // The location is tied to the machine through EntityId, so the machine has to be saved
            // first to have an Id.
            MachineLocation = Saved(new Location { Shortcut = "LAK1-L", Store = Store.Get("PR"), Type = LocationType.Machine, EntityId = Machine.Id });
            // Its shortcut matches PrirorenTempIssueLocation; sheets registered on unloading are
            // moved here.
            Saved(new Location { Shortcut = "LAK1-TMP", Store = Store.Get("PR") });
            // Its shortcut matches PrirorenScrapLocation, and it lies in the MG store.
            Saved(new Location { Shortcut = "ODPAD", Store = Store.Get("MG") });
            // The names of the two printers are the spool folders that Printed reads: labels go to
            // Etykiety and reports to Raporty.
            var config = new DeviceConfig("Lakiernia") { DefaultMachine = Machine, Store = Store.Get("MG"), AllowedModules = Modules.Priroren, Printer1 = "Etykiety", Printer2 = "Raporty" };
            // Registers the local address as a device of this configuration.
            config.AddDevice("127.0.0.1");
            Setting.SetValue("Logistic.Document.Priroren.InputStoreFDef", "Magazyn Priroren");
            // the ERP's configuration of article features (no job writes it)
            foreach (var feature in new[] { "Towary|Grupa|2", "Towary|RodzajSzkła|2", "Towary|Asortyment|2", "PozycjeDokHan|Ilość SZT|0", "PozycjeDokHan|Pozycja|0", "PozycjeDokHan|un_PaintLineId|0" }.Select(f => f.Split('|')))
                Assert.Equal(1, Factory.Provider.ExecuteNonQuery("INSERT INTO FeatureDefs (TableName, Name, TypeNumber) VALUES ('" + feature[0] + "', '" + feature[1] + "', " + feature[2] + ")"));
            // The Priroren issue and input documents use the WZ and PZ definitions that the
            // settings also name for the change of kind.
            Settings.PrirorenIssueDocumentDef = DocumentDef.Get("WZ");
            Settings.PrirorenInputDocumentDef = DocumentDef.Get("PZ");
            // ERP changes are made inside a transaction opened by Logout(true), committed, and
            // then the session is saved.
            using (var session = EnovaLoader.CreateSession())
            {
                using (var t = session.Logout(true))
                {
                    var handel = HandelModule.GetInstance(session);
                    var towary = TowaryModule.GetInstance(session);
                    // Puts FARBA in the paint group, under the feature that ArticleGroupFeature
                    // names.
                    towary.Towary.First(t => t.Kod == "FARBA").Features["Grupa"] = "Lakiery\\Farba";
                    towary.Jednostki.AddRow(new Jednostka { Kod = "m2" });
                    // The EAN of PK is what its labels print as the lot: the change-of-kind test
                    // counts "Lot = " followed by this EAN.
                    var pk = new Towar { Kod = "PK", Nazwa = "Płyta lakierowana", EAN = "5900000000042", Typ = TypTowaru.Towar };
                    towary.Towary.AddRow(pk);
                    // The PRIROREN assortment marks PK lots as lots of the line; a FARBA lot,
                    // which lacks it, is refused on the change of kind.
                    pk.Features["Asortyment"] = "PRIROREN";
                    handel.DefDokHandlowych.AddRow(new DefDokHandlowego { Symbol = "ZO", Nazwa = "Zamówienie odbiorcy", Kategoria = 302, NumeracjaWzor = "{Symbol}/{Numer}/{Rok}" });
                    // ZW is the internal order definition that InternalOrderDefs names in the
                    // settings.
                    handel.DefDokHandlowych.AddRow(new DefDokHandlowego { Symbol = "ZW", Nazwa = "Zamówienie wewnętrzne", Kategoria = 302, NumeracjaWzor = "{Symbol}/{Numer}/{Rok}" });
                    t.Commit();
                }
                session.Save();
            }
            // The template tables must exist before Template stores the views in them.
            foreach (var adapter in new TemplateModule().RegisteredAdapters)
                adapter.CreateTable();
            // The tests look for the bound member and the parameters by name in the printed text,
            // for example "prAggr = True" from the Wykonanie report.
            Template("PaintLine", "Wykonanie", "SalesOrderShortcut", "prAggr");
            Template("PaintCampaign", "RaportKampania", "Id");
            Template("WorkOrderIssue", "EtykietaPriroren", "IssueQty");
            Template("PaintCampaign", "RaportZmiana", "Id", "prShift");
            // 2 pieces of PK make 1 m2
            Assert.Equal(1, Factory.Provider.ExecuteNonQuery("INSERT INTO PrzelTow (Towar, Bazowa, Wyliczana, WspolczynnikNum, WspolczynnikDen) VALUES ("
                + Article.Get("PK").Id + ", " + UnitOfMeasure.Get(u => u.Shortcut == "m2").Id + ", " + UnitOfMeasure.Get(u => u.Shortcut == "szt").Id + ", 1, 2)"));
            // The feature definition is saved before the master's feature value is set.
            Saved(global::Worm.Features.FeatureDef.Create<Employee, bool>("Przekwalifikowanie"));
            Master = Saved(new Employee { Shortcut = "M1", FirstName = "Anna", LastName = "Mistrz", State = EmployeeState.Active });
            // The feature value is set only after the first save, so the master is saved again to
            // store it.
            Master.Features["Przekwalifikowanie"].Value = true;
            Saved(Master);
            Template("HmDocumentLine", "EtykietaPkPriroren", "Lot");
            Template("HmDocumentLine", "EtykietaZlewka", "Quantity");
            Employee = Saved(new Employee { Shortcut = "P1", FirstName = "Jan", LastName = "Malarz", State = EmployeeState.Active });
            // Tests that end the shift are signed out; they sign in again with this user and
            // Employee.
            User = App.CreateUser("malarz", Employee);
            App.SignIn(User, Employee);
        }

        public Lorvirix.Manufacture.Business.User User { get; private set; }

        /// <summary>
        /// Asserts that the save succeeded, with the result's text as the failure message, and
        /// returns the same object so that creating and saving can be done inline.
        /// </summary>
        public static T Saved<T>(T dbObject) where T : DbObject
        {
            var result = dbObject.Save();
            Assert.True(result.Succeed, result.ToString());
            return dbObject;
        }

        /// <summary>A lot of the article received into MG on a PZ, as the ERP makes its lots.</summary>
        public static LotGroup ReceivedLot(string shortcut, double quantity, string article = "FARBA")
        {
            // The receipt is dated today into MG, the store that the line's configuration uses.
            var receipt = new StoreDocument { Date = DateTime.Today, OperationDate = DateTime.Today, DocumentDef = DocumentDef.Get("PZ"), Store = Store.Get("MG"), Contractor = Contractor.Get("ACME") };
            // LotGroup.GetOrCreate ties the receipt line to a lot with this shortcut, so a
            // repeated shortcut adds to the same lot.
            receipt.Lines.Add(new StoreDocumentLine { Article = Article.Get(article), Quantity = quantity, Um = "szt", Price = new CurrencyValue(1m), LotGroup = LotGroup.GetOrCreate(shortcut, Article.Get(article)) });
            var saved = receipt.Save();
            Assert.True(saved.Succeed, saved.ToString());
            // The lot is read back after the save rather than taken from the line.
            return LotGroup.Get(shortcut, Article.Get(article));
        }

        /// <summary>
        /// A sales order (ZO, or the internal ZW) of FARBA, its work order line and the schedule of
        /// its painting (process MAL) on the line's machine.
        /// </summary>
        public Schedule Order(string number, bool isInternal, int quantity)
        {
            // The ZW or ZO definition is picked by isInternal; OpenCampaign asks for ZW.
            var order = new SalesOrderDocument { Date = DateTime.Today, DocumentDef = DocumentDef.Get(isInternal ? "ZW" : "ZO"), Store = Store.Get("MG"), Contractor = Contractor.Get("ACME") };
            order.Lines.Add(new SalesOrderDocumentLine { Article = Article.Get("FARBA"), Quantity = quantity, Um = "szt", Price = new CurrencyValue(10m) });
            var saved = order.Save();
            Assert.True(saved.Succeed, saved.ToString());
            // The sales line is found through the document Id that the save returns in its Data.
            var salesLine = DbObject<SalesOrderLine>.Get(l => l.DocumentId == (int)saved.Data);
            // the pieces of the line, as the sales department keeps them (the line's quantity is in m2)
            using (var session = EnovaLoader.CreateSession())
            {
                using (var t = session.Logout(true))
                {
                    // The piece count feature is set in the ERP to the same number as the order's
                    // quantity.
                    HandelModule.GetInstance(session).PozycjeDokHan[salesLine.Id].Features["Ilość SZT"] = quantity;
                    t.Commit();
                }
                session.Save();
            }
            // The item and the work order type are reused when they already exist, so repeated
            // calls within one database do not create duplicates.
            var item = DbObject<Item>.Get(i => i.ArticleId == salesLine.ArticleId) ?? Saved(new Item { Article = Article.Get("FARBA"), Type = ItemType.Manufacture });
            var type = DbObject<WorkOrderType>.Get(t => t.Symbol == "ZP") ?? Saved(new WorkOrderType { Symbol = "ZP", InputDocumentDef = DocumentDef.Get("PZ"), OutputDocumentDef = DocumentDef.Get("WZ") });
            // The work order's shortcut is the given number; the ERP issue documents of the shift
            // carry it as their description, for example "ZP/S".
            var workOrder = Saved(new WorkOrder { Shortcut = number, WorkOrderType = type, WorkOrderState = WorkOrderState.Active });
            var line = Saved(new WorkOrderLine { WorkOrder = workOrder, Item = item, PlanQty = quantity, Um = "szt", SalesOrderLine = salesLine });
            // The BOM has batch size 1 and two lines of the same item in MG; it is saved before
            // the work order line is saved again to point to it.
            var bom = new WorkOrderBOM { Shortcut = number, Item = item, BatchSize = 1, WorkOrderLine = line };
            bom.AddLine(item, 1, false, true).Store = Store.Get("MG");
            bom.AddLine(item, 1, true, false).Store = Store.Get("MG");
            line.BOM = Saved(bom);
            Saved(line);
            // The routing line's shortcut MAL matches the paint process in the settings.
            var routing = Saved(new RoutingLine { Shortcut = "MAL", Name = "Malowanie", WorkOrder = workOrder, WorkOrderLine = line, LineNr = 1, Quantity = quantity, Um = "szt" });
            // An active schedule on the fixture's machine, planned for the ordered quantity; this
            // is what AddLine takes.
            return Saved(new Schedule { WorkOrder = workOrder, WorkOrderLine = line, RoutingLine = routing, Machine = Machine, PlanQty = quantity, IsActive = true });
        }

        /// <summary>A print template of the objects of a type, as the desktop program stores it.</summary>
        public void Template(string objectName, string reportName, string member, params string[] parameters)
        {
            // A minimal report layout: numbered parameter items, then one detail band holding a
            // label bound to the member. For example, Template("PaintCampaign", "RaportZmiana",
            // "Id", "prShift") gives one parameter Item1 named prShift and a label bound to Id.
            var layout = "<XtraReportsLayoutSerializer Name=\"" + reportName + "\"><Parameters>" +
                         string.Concat(parameters.Select((p, i) => "<Item" + (i + 1) + " Name=\"" + p + "\" />")) + "</Parameters><Bands><Item1 ControlType=\"DetailBand\"><Controls>" +
                         "<Item1 ControlType=\"XRLabel\" Name=\"l1\"><DataBindings><Item1 PropertyName=\"Text\" DataMember=\"" + member + "\" /></DataBindings></Item1>" +
                         "</Controls></Item1></Bands></XtraReportsLayoutSerializer>";
            // The print container is named "PRINT_" plus the report name and belongs to the object
            // type.
            var container = new UiContainer { ContainerType = UiContainerType.Print, Name = "PRINT_" + reportName, ObjectName = objectName };
            container.Items.Add(new UiDbObjectReport { Name = reportName, LayoutData = layout });
            // GetOrCreate keeps one view per container name and object type, so storing the same
            // template again overwrites its content.
            var view = UserView.GetOrCreate(viewName: container.Name, objectName: objectName);
            view.Content = TemplateProvider.SerializeContainer(container);
            Saved(view);
        }

        /// <summary>What the app printed on the printer with the report, all copies together.</summary>
        public string Printed(string printer, string report)
        {
            // Each printer has a spool folder under the app folder, and each print is a file whose
            // name starts with the report name. Files stay there across tests, so the text keeps
            // growing and tests check it with Contains; before anything is printed the folder is
            // absent and the result is "".
            var folder = Path.Combine(App.Folder, "Spool", printer);
            return Directory.Exists(folder) ? string.Join("\n", Directory.GetFiles(folder, report + "*").Select(File.ReadAllText)) : "";
        }

        public void Dispose()
        {
            App.Dispose();
        }
    }

    /// <summary>
    /// The Worm collection keeps these tests from running at the same time as the other database
    /// tests, and IClassFixture gives the whole class one seeded app.
    /// </summary>
    [Collection("Worm")]
    public sealed class CampaignTests : IClassFixture<CampaignApp>
    {
        private readonly CampaignApp _paint;
        private WebApp App => _paint.App;

        public CampaignTests(CampaignApp paint)
        {
            _paint = paint;
        }

        /// <summary>The page holds the text; else the failure shows the page's body.</summary>
        private static string Has(string page, string text)
        {
            // When "<body>" is missing, IndexOf gives -1 and Math.Max turns it into 0, so the
            // whole page is shown.
            if (!page.Contains(text))
                throw new Xunit.Sdk.XunitException("'" + text + "' not in:\n" + page.Substring(Math.Max(0, page.IndexOf("<body>"))));
            return page;
        }

        /// <summary>The campaign of the line with an open line of an internal order.</summary>
        private PaintCampaign OpenCampaign()
        {
            // A line of an internal order of 20 is added only when every line of the campaign is
            // done. Its number follows the count of lines: with two lines the order is "ZP/3". The
            // campaign is then read again so that the new line appears among its lines.
            var campaign = PaintCampaign.GetOrCreate(_paint.Machine);
            if (!campaign.Lines.Any(l => !l.IsDone))
                Assert.True(campaign.AddLine(_paint.Order("ZP/" + (campaign.Lines.Count() + 1), true, 20), true, 20).Succeed);
            return PaintCampaign.Get(_paint.Machine);
        }

        [Fact]
        public void LoadPutsSheetsOnTheLineAndRemovesThem()
        {
            // 40 pieces of TAF-1 are received, and 30 of them are loaded.
            var lot = CampaignApp.ReceivedLot("TAF-1", 40);
            Has(App.Get("Campaign/Load"), "Zeskanuj kod partii");
            // Step 1 reads the scanned code; the later steps post the lot itself together with
            // lastStep 5, and step 5 with "Zapisz" saves and returns to the scanning screen.
            Has(App.Post("Campaign/Load", "currentStep", "1", "quantity", "0", "scanedCode", "TAF-1", "submit", "Dalej"), "Wprowadź ilość tafli");
            Has(App.Post("Campaign/Load", "currentStep", "2", "quantity", "30", "lotShortcut", "TAF-1", "lastStep", "5", "submit", "Dalej"), "Zatwierdź zgodne");
            var saved = Has(App.Post("Campaign/Load", "currentStep", "5", "quantity", "30", "lotShortcut", "TAF-1", "lastStep", "5", "submit", "Zapisz"), "Zeskanuj kod partii");
            var stock = Stock.Get(_paint.MachineLocation, lot);
            Assert.Equal(30d, stock.Quantity);
            Has(saved, "TAF-1");

            // scrap found on loading leaves the line's location and is booked on the open internal line
            var line = OpenCampaign().CurrentLine;
            // Scrap uses the same Load action, starting from the stock's Id, with lastStep 3;
            // saving on step 3 takes 4 off the 30, leaving 26.
            Has(App.Get($"Campaign/LoadScrap?lot=TAF-1&qty=0&usable=false&stockId={stock.Id}"), "Wprowadź ilość tafli");
            Has(App.Post("Campaign/Load", "currentStep", "2", "quantity", "4", "lotShortcut", "TAF-1", "stockId", stock.Id.ToString(), "lastStep", "3", "submit", "Dalej"), "Zatwierdź złom");
            Has(App.Post("Campaign/Load", "currentStep", "3", "quantity", "4", "lotShortcut", "TAF-1", "stockId", stock.Id.ToString(), "lastStep", "3", "submit", "Zapisz"), "Zeskanuj kod partii");
            Assert.Equal(26d, Stock.Get(_paint.MachineLocation, lot).Quantity);
            Assert.Equal(4, DbObject<PaintLine>.Get(line.Id).LoadScrapQty);
            Assert.NotNull(DbObject<Schedule>.Get(sc => sc.Description == "PRIROREN - ODPAD ZAŁADUNEK" && sc.PlanQty == 4));

            // The confirmation shows the remaining 26 pieces; posting "Tak" with the stock's Id
            // removes all of them from the line.
            Has(App.Get("Campaign/RemoveSheet?stockId=" + stock.Id), "Czy na pewno chcesz usunąć partię TAF-1 26szt?");
            App.Post("Campaign/Load", "currentStep", "1", "quantity", "0", "stockId", stock.Id.ToString(), "submit", "Tak");
            Assert.Null(Stock.Get(_paint.MachineLocation, lot));
        }

        [Fact]
        public void UnloadRegistersSheetsOfTheOpenLineAndAsksToCloseIt()
        {
            var line = OpenCampaign().CurrentLine;
            // 10 pieces of a fresh lot are moved onto the line from no location.
            Assert.True(Location.Move(null, _paint.MachineLocation, CampaignApp.ReceivedLot("TAF-U", 10), 10).Succeed);
            // the target quantity as SetToPaint keeps it (its form binding is stopped on MariaDB by the given SQL of GetOrdinalNo)
            UserData.SetValue(_paint.Machine.Shortcut, "Priroren.Qty[ToPaint].Value", 20);
            Has(App.Get("Campaign/Unload"), line.SalesOrderShortcut);
            // Registering one first-grade piece moves one piece to LAK1-TMP.
            Has(App.Get("Campaign/Register?category=God&qty=1"), "Gat I: 1,");
            Assert.Equal(1d, Stock.Get(Location.Get("LAK1-TMP"), LotGroup.Get("TAF-U", Article.Get("FARBA"))).Quantity);
            // second grade is booked on an issue of the order's product at once, with its label
            Has(App.Get("Campaign/Register?category=Second&qty=1"), "Gat II: 1,");
            Assert.Contains("IssueQty = 1", _paint.Printed("Etykiety", "EtykietaPriroren"));
            // a minus starts a swap to another category
            Has(App.Get("Campaign/Register?category=God&qty=-1"), "value=\"Second\"");
            // Only 2 of the 20 pieces are registered, so closing the line asks for confirmation
            // first.
            Has(App.Get("Campaign/ChangeIsDone?lineId=" + line.Id), "Nie wykonałeś całej pozycji zlecenia czy chcesz mimo to zamknąć i rozliczyć pozycję?");
            // The target quantity is cleared so that later tests on the same machine do not see
            // it.
            UserData.ClearData("Priroren.", _paint.Machine.Shortcut);
        }

        [Fact]
        public void FillsAreAddedListedAndRemoved()
        {
            OpenCampaign();
            CampaignApp.ReceivedLot("FARBA-1", 20);
            Has(App.Get("Campaign/Fill"), "Zeskanuj nr partii farby");
            // Posts 5 of paint and 1 of water, with no activator and no thinner; the extra pairs
            // are added to the form fields.
            string[] Step(int step, string submit, params string[] more) => new[] { "currentStep", step.ToString(), "lotShortcut", "FARBA-1", "paintQty", "5",
                "activQty", "0", "thinnerQty", "0", "waterQty", "1", "submit", submit }.Concat(more).ToArray();
            // The steps that are posted go 1, 2, 3, 5 and 7, and 8 saves; each one answers with
            // the prompt of the next screen.
            Has(App.Post("Campaign/Fill", Step(1, "Dalej", "scanedCode", "FARBA-1")), "Wprowadź ilość farby");
            Has(App.Post("Campaign/Fill", Step(2, "Dalej")), "Wprowadź ilość aktywatora");
            Has(App.Post("Campaign/Fill", Step(3, "Dalej")), "Wprowadź ilość rozcieńczalnika");
            Has(App.Post("Campaign/Fill", Step(5, "Dalej")), "Wprowadź ilość wody");
            Has(App.Post("Campaign/Fill", Step(7, "Dalej")), "Zatwierdź");
            var list = Has(App.Post("Campaign/Fill", Step(8, "Zapisz")), "Zeskanuj nr partii farby");
            var campaign = PaintCampaign.Get(_paint.Machine);
            var fill = campaign.NotIssuedFills.Single(f => f.PaintLot.Shortcut == "FARBA-1");
            // The fill's total is its parts added up: 5 paint + 0 activator + 0 thinner + 1 water
            // = 6.
            Assert.Equal(6d, fill.TotalQty);
            Assert.Equal(Article.Get("FARBA").Id, campaign.PaintItem.ArticleId);
            Has(list, "RemoveFill?fillId=" + fill.Id);
            Has(App.Get("Campaign/Fills?qty=0&end=false"), "FARBA-1");

            Has(App.Get("Campaign/RemoveFill?fillId=" + fill.Id), "Czy na pewno chcesz usunąć dolewkę Nr " + fill.OrdinalNo + " [FARBA-1] 6?");
            // Removal is confirmed by posting "Tak" with the fill's Id.
            App.Post("Campaign/Fill", Step(1, "Tak", "fillId", fill.Id.ToString()));
            Assert.Null(DbObject<PaintFill>.Get(fill.Id));
        }

        [Fact]
        public void ShiftIsSettledUnderTheLockAndThePaintUsedIsIssued()
        {
            var campaign = OpenCampaign();
            // 4 of paint and 1 of water from a lot of 10.
            Assert.True(campaign.AddFill(CampaignApp.ReceivedLot("FARBA-2", 10), 4, 0, 0, 1).Succeed);
            Assert.True(campaign.AddLine(_paint.Order("ZP/S", false, 12), false, 12).Succeed);
            var done = PaintCampaign.Get(_paint.Machine).Lines.Last();
            // Marking the line done with all 12 pieces good is what lets the shift be settled.
            done.OkQty = 12;
            done.IsDone = true;
            CampaignApp.Saved(done);
            Has(App.Get("Campaign/PaintIssue"), "Wprowadź ilość pozostałej farby");
            Has(App.Post("Campaign/PaintIssue", "currentStep", "1", "paintScrapQty", "2", "submit", "Dalej"), "Zatwierdź");
            Has(App.Post("Campaign/PaintIssue", "currentStep", "2", "paintScrapQty", "2", "submit", "Zapisz"), "Czy na pewno zamknąć zmianę?");
            // Confirming the end of the shift signs the user out and shows the login page, so the
            // painter is signed in again even if the check fails.
            try
            {
                Has(App.Post("Campaign/PaintIssue", "currentStep", "2", "paintScrapQty", "2", "submit", "Tak"), "Logowanie");
            }
            finally
            {
                App.SignIn(_paint.User, _paint.Employee);
            }
            var settled = PaintCampaign.Get(_paint.Machine);
            // After settling, every fill that is not yet issued carries a shift scrap.
            Assert.Empty(settled.NotIssuedFills.Where(f => f.ShiftScrap == null));
            Assert.Contains(settled.ShiftEmployee, se => se.Employee == _paint.Employee.EmployeeName);
            Assert.Contains("prShift = ", _paint.Printed("Raporty", "RaportZmiana"));
            // the paint left in the line is filled in again for the next shift
            Assert.Contains(settled.NotIssuedFills, f => f.ShiftScrap != null && f.PaintLot.Shortcut == "FARBA-2" && f.PaintQty == 2);
            // the paint used (4 filled, 2 left) is issued in the ERP to the orders of the done lines
            var issued = DbObject<HMDocument>.All().Load().Where(d => d.Description != null && d.Description.StartsWith("ZP/")).ToArray();
            Assert.Contains(issued, d => d.Description == "ZP/S");
            // The paint used, 4 filled less 2 left = 2, is issued in the ERP; quantities are
            // compared to 3 decimal places, and at the receipt price of 1 the net value is 2.
            Assert.Equal(2d, issued.Sum(d => d.Lines.Sum(l => l.Quantity)), 3);
            Assert.Equal(2m, issued.Sum(d => d.StoreDocument.NetValue));
            Assert.NotNull(DbObject<PaintLine>.Get(done.Id).Issue);
        }

        [Fact]
        public void CampaignEndBooksThePaintLeftAsScrapAndClosesTheCampaign()
        {
            var campaign = OpenCampaign();
            // the lines were settled on the shifts before
            foreach (var line in campaign.NotIssuedLines)
                line.SetIssued(campaign.CurrentIssueNo);
            Assert.True(campaign.AddFill(CampaignApp.ReceivedLot("FARBA-4", 10), 5, 0, 0, 0).Succeed);
            Has(App.Get("Campaign/PaintIssueEnd"), "Wprowadź ilość zlanej farby");
            Has(App.Post("Campaign/PaintIssue", "currentStep", "1", "paintScrapQty", "3", "submit", "Dalej"), "Zatwierdź");
            Has(App.Post("Campaign/PaintIssue", "currentStep", "2", "paintScrapQty", "3", "submit", "Zapisz"), "Czy na pewno zamknąć kampanię?");
            // Confirming the end returns to the loading menu.
            Has(App.Post("Campaign/PaintIssue", "currentStep", "2", "paintScrapQty", "3", "submit", "Tak"), "Załadunek");
            var closed = DbObject<PaintCampaign>.Get(campaign.Id);
            Assert.NotNull(closed.FinishDate);
            Assert.Equal(3d, closed.PaintUsableScrapQty);
            Assert.StartsWith("ZLMO", closed.PaintUsableScrapShortcut);
            Assert.Contains("Quantity = 3", _paint.Printed("Etykiety", "EtykietaZlewka"));
            // Once the campaign is closed, Get finds no campaign for the machine, so later calls
            // to OpenCampaign start a new one.
            Assert.Null(PaintCampaign.Get(_paint.Machine));
        }

        [Fact]
        public void LinesAreListedAndTheDoneOnesPrinted()
        {
            var campaign = PaintCampaign.GetOrCreate(_paint.Machine);
            Assert.True(campaign.AddLine(_paint.Order("ZP/5", false, 12), false, 12).Succeed);
            var line = campaign.Lines.Last();
            // Only done lines are offered for the aggregated print.
            line.IsDone = true;
            line.OkQty = 12;
            CampaignApp.Saved(line);
            Has(App.Get("Campaign/Lines"), line.SalesOrderShortcut);

            Has(App.Get("Campaign/Lines?onlyDone=true&isUnload=false"), "Drukuj zbiorczo");
            Has(App.Get("Campaign/PrintDoneLines?aggregated=true&isUnload=false"), "Linia Priroren");
            Assert.Contains("prAggr = True", _paint.Printed("Raporty", "Wykonanie"));
            Assert.Contains(line.SalesOrderShortcut, _paint.Printed("Raporty", "Wykonanie"));
        }

        [Fact]
        public void ReportsOfAClosedCampaignAndItsShiftsArePrinted()
        {
            // A second machine is used so that closing this campaign leaves the LAK1 campaign that
            // the other tests use untouched.
            var machine = CampaignApp.Saved(new Machine { Shortcut = "LAK2", Name = "Linia druga" });
            var closed = PaintCampaign.GetOrCreate(machine);
            Assert.True(closed.AddLine(_paint.Order("ZP/R", false, 5), false, 5).Succeed);
            var line = closed.Lines.Single();
            // The line is settled on shift 1, so the closed campaign has a report for that shift.
            line.SetIssued(1);
            closed.FinishDate = DateTime.Now;
            CampaignApp.Saved(closed);

            Has(App.Get("Campaign/PrintReport"), "Wprowadź nr kampanii");
            Has(App.Post("Campaign/PrintReport", "CurrentStep", "1", "CampaignNo", closed.Id.ToString(), "submit", "Dalej"), "Raport zmiany 1");
            // With campNo the campaign report is printed; adding shift=1 prints the report of that
            // shift.
            Has(App.Get($"Campaign/PrintReport?CurrentStep=2&CampaignNo={closed.Id}&campNo={closed.Id}"), "Raport zmiany 1");
            Assert.Contains("Id = " + closed.Id, _paint.Printed("Raporty", "RaportKampania"));
            App.Get($"Campaign/PrintReport?CurrentStep=2&CampaignNo={closed.Id}&campNo={closed.Id}&shift=1");
            Assert.Contains("prShift = 1", _paint.Printed("Raporty", "RaportZmiana"));
        }

        [Fact]
        public void LotKindIsChangedByAnAllowedEmployee()
        {
            CampaignApp.ReceivedLot("PK-1", 10, "PK");
            // The signed-in painter lacks the feature, so the screen refuses at once; posting the
            // master's Id lets the steps go on.
            Has(App.Get("Campaign/ChangeKind"), "Zalogowany użytkownik nie ma prawa do przekwalfikowania.");
            string[] Step(int step, string submit, params string[] more) => new[] { "CurrentStep", step.ToString(), "MasterEmployeeId", _paint.Master.Id.ToString(), "submit", submit }.Concat(more).ToArray();
            Has(App.Post("Campaign/ChangeKind", Step(1, "Dalej")), "Odczytaj numer partii");
            Has(App.Post("Campaign/ChangeKind", Step(2, "Dalej", "LotShortcut", "PK-1")), "Wprowadź ilość etykiet");
            var store = Store.Get("MG").Id.ToString();
            Has(App.Post("Campaign/ChangeKind", Step(4, "Dalej", "LotShortcut", "PK-1", "StoreId", store, "Quantity", "4")), "Zapisz");
            Has(App.Post("Campaign/ChangeKind", Step(5, "Zapisz", "LotShortcut", "PK-1", "StoreId", store, "Quantity", "4")), "Odczytaj numer partii");
            // Splitting on the label text and counting the pieces less one gives how many labels
            // were printed: one for each of the 4 pieces.
            Assert.Equal(4, _paint.Printed("Etykiety", "EtykietaPkPriroren").Split(new[] { "Lot = 5900000000042" }, StringSplitOptions.None).Length - 1);
            var documents = DbObject<HMDocument>.Where(d => d.Description == "Przekwalifikowanie Priroren").Load();
            // The change of kind leaves two documents with this description, and each of them has
            // a saved store document.
            Assert.Equal(2, documents.Count());
            Assert.All(documents, d => Assert.False(d.StoreDocument == null || d.StoreDocument.IsNew));
        }

        [Fact]
        public void WrongCodesAndQuantitiesOverTheStockAreRefused()
        {
            // The open campaign's Id is used below to ask for the report of a campaign that is not
            // closed.
            var open = OpenCampaign();
            CampaignApp.ReceivedLot("TAF-E", 10);
            CampaignApp.ReceivedLot("PK-E", 10, "PK");
            Has(App.Post("Campaign/Load", "currentStep", "1", "quantity", "0", "scanedCode", "TAF-0", "submit", "Dalej"), "Błędny kod parii TAF-0");
            // 11 is over the 10 pieces that were received.
            Has(App.Post("Campaign/Load", "currentStep", "2", "quantity", "11", "lotShortcut", "TAF-E", "lastStep", "5", "submit", "Dalej"), "Wprowadzona ilość przekracza ilość dostępną");
            Has(App.Post("Campaign/Fill", "currentStep", "1", "scanedCode", "", "lotShortcut", "", "paintQty", "0", "activQty", "0", "thinnerQty", "0", "waterQty", "0", "submit", "Dalej"), "Błędny nr partii");
            // 25 of paint is over the 10 in the lot.
            Has(App.Post("Campaign/Fill", "currentStep", "2", "lotShortcut", "TAF-E", "paintQty", "25", "activQty", "0", "thinnerQty", "0", "waterQty", "0", "submit", "Dalej"),
                "Podana ilość 25 przekracza ilość dostępna w partii TAF-E");
            // Zero, a negative amount and an amount over the fills are each refused on the first
            // step.
            Has(App.Post("Campaign/PaintIssue", "currentStep", "1", "paintScrapQty", "0", "submit", "Dalej"), "Ilość musi być większa od 0");
            Has(App.Post("Campaign/PaintIssue", "currentStep", "1", "paintScrapQty", "-1", "submit", "Dalej"), "Ilość musi być większa od 0");
            Has(App.Post("Campaign/PaintIssue", "currentStep", "1", "paintScrapQty", "999", "submit", "Dalej"), "Ilość przekracza ilość dolewek");
            // The open line of OpenCampaign is not settled, so the end of the campaign is refused.
            Has(App.Get("Campaign/PaintIssueEnd"), "Nierozliczona pozycja zamówienia. Zatwierdź wykonanie z menu 'Rozładunek'.");
            Has(App.Post("Campaign/PrintReport", "CurrentStep", "1", "CampaignNo", "999", "submit", "Dalej"), "Nie znaleziono kampanii o numerze 999");
            Has(App.Get($"Campaign/PrintReport?campNo={open.Id}"), $"Kampania {open.Id} nie została zamknięta, nie można wydrukować raportu");
            // Builds a change-of-kind post with a quantity of "0" and the MG store unless other
            // values are given; a store of 0 means no store was chosen.
            string[] Kind(int step, string employee, string lot, string quantity = "0", int? store = null) => new[] { "CurrentStep", step.ToString(), "MasterEmployeeId", employee,
                "LotShortcut", lot, "StoreId", (store ?? Store.Get("MG").Id).ToString(), "Quantity", quantity, "submit", "Dalej" };
            Has(App.Post("Campaign/ChangeKind", Kind(1, _paint.Employee.Id.ToString(), "")), "Odczytany użytkownik nie ma prawa do przekwalfikowania.");
            Has(App.Post("Campaign/ChangeKind", Kind(2, _paint.Master.Id.ToString(), "PK-0")), "Błędny numer partii");
            Has(App.Post("Campaign/ChangeKind", Kind(2, _paint.Master.Id.ToString(), "TAF-E")), "Nie odczytano partii PRIROREN (cecha Asortyment != PRIROREN)");
            Has(App.Post("Campaign/ChangeKind", Kind(4, _paint.Master.Id.ToString(), "PK-E", "11")), "Ilość przekracza ilość w partii");
            Has(App.Post("Campaign/ChangeKind", Kind(4, _paint.Master.Id.ToString(), "PK-E")), "Ilość musi być większa od zera");
            Has(App.Post("Campaign/ChangeKind", Kind(3, _paint.Master.Id.ToString(), "PK-E", store: 0)), "Nie wybrano magazynu");
        }

        [Fact]
        public void ThePaintLineIsOffWithoutItsLicensedModule()
        {
            var ini = Path.Combine(App.Folder, "App_Data/Settings.ini");
            // Rewrites the AllowedModules line of the app's settings file and restarts the app so
            // that it reads the file again.
            void Restart(string modules)
            {
                File.WriteAllText(ini, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(ini), "AllowedModules = .*", "AllowedModules = " + modules));
                App.Restart();
            }
            Has(App.Get("Home/Index"), "Linia Priroren");
            // The module is put back even if the check fails, so the later tests of the class
            // still reach the paint line.
            try
            {
                Restart("Location");
                Assert.DoesNotContain("Linia Priroren", App.Get("Home/Index"));
            }
            finally
            {
                Restart("Priroren");
            }
            Has(App.Get("Home/Index"), "Linia Priroren");
        }
    }
}
