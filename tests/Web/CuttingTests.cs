/*
 * Drives the cutting-shop screens of the web app (stand loading and issue, lot labels, cutting,
 * digital print, scraps and offcuts) and checks the ERP documents, stocks, spooled reports and
 * printed PDF labels they leave. CuttingApp starts the app once per test class and seeds ERP
 * definitions through an ERP session and Worm objects. Its helpers let each test make its own
 * order, receipt or stand under a fresh number. Printed reads report output from the app's Spool
 * folder, while Labels finds new PDFs by comparing against a list taken earlier and waits for the
 * CUPS queue. Each wizard is posted step by step with CurrentStep and the fields of the earlier
 * steps, as its form would send them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Models;
using Lorvirix.Manufacture.Business;
using Soneta.Handel;
using Soneta.Magazyny;
using Worm;
using Worm.Ui.Core;
using Xunit;
using Employee = Lorvirix.Manufacture.Business.Employee;
using HMDocument = Lorvirix.Manufacture.Business.HMDocument;
using DocumentState = Lorvirix.Manufacture.Business.DocumentState;

namespace Tests.Web
{
    /// <summary>
    /// The started app on "web_cutting": a terminal with the label printer "Etykiety" (a CUPS queue)
    /// and the report printer "Raporty", an employee signed in, sales orders ZO with their work
    /// orders, external stands.
    /// </summary>
    public sealed class CuttingApp : IDisposable
    {
        /// <summary>
        /// The running app, signed in at the end of Seed as the user rozkroj.
        /// </summary>
        public WebApp App { get; }
        /// <summary>
        /// The signed-in employee R1. Tests post its Id as EmployeeId and expect its name on the
        /// crew pages; Seed sets it.
        /// </summary>
        public Employee Employee { get; private set; }

        public CuttingApp()
        {
            // Stand is the only allowed module. The Campaign keys name MG and ZO, and
            // DigitalPrintProcess names DRUK, the process that Seed creates and that the digital
            // print test expects on the routing line.
            App = new WebApp("web_cutting", 5208, "[General]\nAllowedModules = Stand\n[Campaign]\nOrderCreatorStores = MG\nExternalOrderDefs = ZO\n"
                                                  + "[DigitalPrint]\nDigitalPrintProcess = DRUK\n");
            try
            {
                // Seed runs inside the try so that a failed seed stops the app before the
                // exception leaves the constructor, after which no Dispose would follow.
                Seed();
            }
            catch
            {
                App.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The order of steps matters. The terminal config comes first; then the ERP definitions,
        /// the store Pwt and the article ODPAD are added in one ERP transaction and saved before
        /// any Worm row that points at DocumentDef.Get("ZO") or others. The template tables are
        /// created before Template saves into them, and signing in comes last.
        /// </summary>
        private void Seed()
        {
            var machine = Saved(new Machine { Shortcut = "STOL1", Name = "Stół rozkroju" });
            // Etykiety and Raporty are the printer names the tests later look up in Spool and in
            // the CUPS queue; STOL1 becomes the terminal's default machine.
            var config = new DeviceConfig("Rozkrój") { DefaultMachine = machine, Store = Store.Get("MG"), Printer1 = "Etykiety", Printer2 = "Raporty" };
            // Binds the address that the test requests come from to this config, so the pages use
            // its machine, store and printers.
            config.AddDevice("127.0.0.1");
            using (var session = EnovaLoader.CreateSession())
            {
                // Logout(true) opens an editable transaction. Its rows are committed and the
                // session saved before Worm reads the definitions back below.
                using (var t = session.Logout(true))
                {
                    var handel = HandelModule.GetInstance(session);
                    handel.DefDokHandlowych.AddRow(new DefDokHandlowego { Symbol = "ZO", Nazwa = "Zamówienie odbiorcy", Kategoria = 302, NumeracjaWzor = "{Symbol}/{Numer}/{Rok}" });
                    handel.DefDokHandlowych.AddRow(new DefDokHandlowego { Symbol = "PW", Nazwa = "Przyjęcie wewnętrzne", Kategoria = 101, KierunekMagazynu = KierunekMagazynu.Przychodowy, NumeracjaWzor = "{Symbol}/{Numer}/{Rok}" });
                    MagazynyModule.GetInstance(session).Magazyny.AddRow(new Magazyn { Symbol = "Pwt", Nazwa = "Magazyn rozkroju" });
                    handel.DefDokHandlowych.AddRow(new DefDokHandlowego { Symbol = "RW", Nazwa = "Rozchód wewnętrzny", Kategoria = 102, KierunekMagazynu = KierunekMagazynu.Rozchodowy, NumeracjaWzor = "{Symbol}/{Numer}/{Rok}" });
                    var towary = Soneta.Towary.TowaryModule.GetInstance(session);
                    var m2 = new Soneta.Towary.Jednostka { Kod = "m2" };
                    towary.Jednostki.AddRow(m2);
                    // ODPAD, with unit m2, is the offcut article.
                    // RegistersAUsableOffcutOfAnOrderLine later gives it m2 as its alternative
                    // unit and points FARBA at it.
                    towary.Towary.AddRow(new Soneta.Towary.Towar { Kod = "ODPAD", Nazwa = "Odpad szkła", Jednostka = m2, Typ = Soneta.Towary.TypTowaru.Towar });
                    t.Commit();
                }
                session.Save();
            }
            // Uses the first relation definition to make ZO the parent definition of PW and WZ.
            var relation = RelationDef.All().Load().First();
            foreach (var child in new[] { "PW", "WZ" })
                Saved(new ChildRelationDef { RelationDefId = relation.Id, ParentDefinitionId = DocumentDef.Get("ZO").Id, ChildDefinitionId = DocumentDef.Get(child).Id });
            // Feature definitions: Asortyment (text) and Wskaźnik (decimal) on articles, then
            // un_LDim and un_HDim as doubles and Ilość SZT and Pozycja as ints on document lines.
            // The offcut test sets Pozycja on its RW line.
            Saved(new EnovaFeatureDef { ObjectTypeName = "Towary", Shortcut = "Asortyment", TypeNumber = FeatureTypeNumber.String });
            Saved(new EnovaFeatureDef { ObjectTypeName = "Towary", Shortcut = "Wskaźnik", TypeNumber = FeatureTypeNumber.Decimal });
            Saved(new Process { Shortcut = "DRUK", Name = "Druk cyfrowy" });
            foreach (var feature in new[] { "un_LDim", "un_HDim" })
                Saved(new EnovaFeatureDef { ObjectTypeName = "PozycjeDokHan", Shortcut = feature, TypeNumber = FeatureTypeNumber.Double });
            foreach (var feature in new[] { "Ilość SZT", "Pozycja" })
                Saved(new EnovaFeatureDef { ObjectTypeName = "PozycjeDokHan", Shortcut = feature, TypeNumber = FeatureTypeNumber.Int });
            // Creates the table of every registered template adapter so that Template can save its
            // views.
            foreach (var adapter in new TemplateModule().RegisteredAdapters)
                adapter.CreateTable();
            // WykazStojakowy prints a stand's Shortcut and PwRozkrój a cutting issue's Lot; the
            // tests look for those values in the spool files.
            Template("Stand", "WykazStojakowy", "Shortcut");
            Template("WorkOrderIssue", "PwRozkrój", "Lot");
            Employee = Saved(new Employee { Shortcut = "R1", FirstName = "Jan", LastName = "Rozkrój", State = EmployeeState.Active });
            // The employee is passed to SignIn as well as to the user it is linked to.
            App.SignIn(App.CreateUser("rozkroj", Employee), Employee);
        }

        /// <summary>
        /// Saves and asserts success, like ConfigApp.Saved, but the constraint is the non-generic
        /// DbObject. It returns the same object.
        /// </summary>
        public static T Saved<T>(T dbObject) where T : DbObject
        {
            var result = dbObject.Save();
            Assert.True(result.Succeed, result.ToString());
            return dbObject;
        }

        /// <summary>A print template of the objects of a type, as the desktop program stores it.</summary>
        public void Template(string objectName, string reportName, string member)
        {
            // One detail band with a single label whose Text is bound to member. For stand S1 with
            // member Shortcut, the spool file holds "Shortcut = S1", which
            // LoadsAStandAndPrintsItsList checks.
            var layout = "<XtraReportsLayoutSerializer Name=\"" + reportName + "\"><Bands><Item1 ControlType=\"DetailBand\"><Controls>" +
                         "<Item1 ControlType=\"XRLabel\" Name=\"l1\"><DataBindings><Item1 PropertyName=\"Text\" DataMember=\"" + member + "\" /></DataBindings></Item1>" +
                         "</Controls></Item1></Bands></XtraReportsLayoutSerializer>";
            // The name PRINT_ plus the report name is also the name of the user view that stores
            // the container for the given object type.
            var container = new UiContainer { ContainerType = UiContainerType.Print, Name = "PRINT_" + reportName, ObjectName = objectName };
            container.Items.Add(new UiDbObjectReport { Name = reportName, LayoutData = layout });
            var view = UserView.GetOrCreate(viewName: container.Name, objectName: objectName);
            view.Content = TemplateProvider.SerializeContainer(container);
            Saved(view);
        }

        /// <summary>What the app printed through a report on the printer, all copies together.</summary>
        public string Printed(string printer, string report)
        {
            // Each printer has its own folder under Spool, and the files whose names start with
            // the report name are joined with newlines. A printer with no folder yet gives the
            // empty string.
            var folder = Path.Combine(App.Folder, "Spool", printer);
            return Directory.Exists(folder) ? string.Join("\n", Directory.GetFiles(folder, report + "*").Select(File.ReadAllText)) : "";
        }

        /// <summary>
        /// The labels that the label printer made since those given: the PDFs that its CUPS-PDF
        /// queue writes into the checkout's App_Data/Print (scripts/printer.sh), named after their
        /// jobs. CUPS prints asynchronously: it waits up to a minute for the queue to finish the
        /// count of labels.
        /// </summary>
        public static string[] Labels(string[] before, int count = 0)
        {
            var folder = Path.Combine(WebApp.Root, "Logistyka.Web", "App_Data", "Print");
            // Only PDFs missing from before count. Callers take before from an earlier call, first
            // passing an empty array.
            Func<string[]> labels = () => Directory.Exists(folder) ? Directory.GetFiles(folder, "*.pdf").Except(before).ToArray() : new string[0];
            // Polls at most 120 times, 500 ms apart, while fewer than count new PDFs exist or
            // lpstat still lists jobs for Etykiety; with count 0 it only waits for the queue to
            // empty. When the limit runs out, it returns whatever is there, and the caller's count
            // assertion decides.
            for (var i = 0; i < 120 && (labels().Length < count || Run("lpstat", "-o Etykiety") != ""); i++)
                System.Threading.Thread.Sleep(500);
            return labels();
        }

        /// <summary>What a program of this machine writes to its output.</summary>
        public static string Run(string program, string arguments)
        {
            // UseShellExecute must be false for output to be redirected. The output is read to the
            // end before WaitForExit so that a full pipe cannot block the child; standard error is
            // not captured.
            using (var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// A sales order ZO of FARBA, its work order and line with a structure: the product as the
        /// output and FARBA as the input (per piece), both in the store MG.
        /// </summary>
        public WorkOrderLine Order(string number, int quantity)
        {
            // The order is saved first. saved.Data holds its new document Id, which finds its
            // sales order line and, cast to int, the SalesOrder that the work order refers to.
            var order = new SalesOrderDocument { Date = DateTime.Today, DocumentDef = DocumentDef.Get("ZO"), Store = Store.Get("MG"), Contractor = Contractor.Get("ACME") };
            order.Lines.Add(new SalesOrderDocumentLine { Article = Article.Get("FARBA"), Quantity = quantity, Um = "szt", Price = new CurrencyValue(10m) });
            var saved = order.Save();
            Assert.True(saved.Succeed, saved.ToString());
            var salesLine = DbObject<SalesOrderLine>.Get(l => l.DocumentId == (int)saved.Data);
            // The Item for FARBA and the work order type ZP are looked up first and created only
            // if missing, so later calls of Order reuse them.
            var item = DbObject<Item>.Get(i => i.ArticleId == salesLine.ArticleId) ?? Saved(new Item { Article = Article.Get("FARBA"), Type = ItemType.Manufacture });
            var type = DbObject<WorkOrderType>.Get(t => t.Symbol == "ZP") ?? Saved(new WorkOrderType
            {
                Symbol = "ZP", InputDocumentDef = DocumentDef.Get("PZ"), OutputDocumentDef = DocumentDef.Get("WZ"),
                OutputDocumentState = DocumentState.Approved, InputStore = Store.Get("MG")
            });
            var workOrder = Saved(new WorkOrder { Shortcut = number, WorkOrderType = type, WorkOrderState = WorkOrderState.Active, SalesOrderDocument = SalesOrder.Get((int)saved.Data) });
            var line = Saved(new WorkOrderLine { WorkOrder = workOrder, Item = item, PlanQty = quantity, Um = "szt", SalesOrderLine = salesLine });
            // The BOM is saved before line.BOM is set and the line saved again, so the line points
            // at a stored BOM. The line is then reloaded by Id, which gives callers its
            // WorkOrderId and SalesOrderLine as stored.
            var bom = new WorkOrderBOM { Shortcut = number, Item = item, BatchSize = 1, WorkOrderLine = line };
            bom.AddLine(item, quantity, false, true).Store = Store.Get("MG");
            bom.AddLine(item, quantity, true, false).Store = Store.Get("MG");
            Saved(bom);
            line.BOM = bom;
            Saved(line);
            return DbObject<WorkOrderLine>.Get(line.Id);
        }

        /// <summary>A receipt (PZ) of FARBA into the store MG in a new lot.</summary>
        public LotGroup Receive(string lot, double quantity, string store = "MG")
        {
            // store lets the cutting test receive into Pwt instead of MG. The lot is made with
            // GetOrCreate and read back after the save by name and article.
            var receipt = new StoreDocument { Date = DateTime.Today, OperationDate = DateTime.Today, DocumentDef = DocumentDef.Get("PZ"), Store = Store.Get(store), Contractor = Contractor.Get("ACME") };
            receipt.Lines.Add(new StoreDocumentLine { Article = Article.Get("FARBA"), Quantity = quantity, Um = "szt", Price = new CurrencyValue(1m), LotGroup = LotGroup.GetOrCreate(lot, Article.Get("FARBA")) });
            var saved = receipt.Save();
            Assert.True(saved.Succeed, saved.ToString());
            return LotGroup.Get(lot, Article.Get("FARBA"));
        }

        /// <summary>An external stand (rack) of the kind that leaves with the goods.</summary>
        public Stand Stand(string shortcut, string ean)
        {
            // Every stand shares the one ZEW definition, which is created on first use; ean is the
            // code the stand screens scan.
            var definition = DbObject<StandDefinition>.Get(d => d.Shortcut == "ZEW") ?? Saved(new StandDefinition { Shortcut = "ZEW", Ai = StandAi.External, IsExternal = true });
            return Saved(new Stand { Shortcut = shortcut, Ean = ean, Definition = definition });
        }

        public void Dispose()
        {
            App.Dispose();
        }
    }

    [Collection("Worm")]
    public sealed class CuttingTests : IClassFixture<CuttingApp>
    {
        private readonly CuttingApp _cut;
        /// <summary>
        /// Short alias for the fixture's app.
        /// </summary>
        private WebApp App => _cut.App;

        public CuttingTests(CuttingApp fixture)
        {
            _cut = fixture;
        }

        /// <summary>The quantities on the lines of the ERP documents of the definition.</summary>
        private static double[] Quantities(string definition)
        {
            var definitionId = DocumentDef.Get(definition).Id;
            return DbObject<StoreDocument>.Where(d => d.DocumentDefId == definitionId).Load().SelectMany(d => d.Lines).Select(l => l.Quantity).ToArray();
        }

        /// <summary>
        /// Fails with the whole page in the message, so the wizard step actually reached can be
        /// read from the failure.
        /// </summary>
        private static void Has(string page, string text)
        {
            Assert.True(page.Contains(text), text + " not in:\n" + page);
        }

        [Fact]
        public void LoadsAStandAndPrintsItsList()
        {
            var line = _cut.Order("ZP/S1", 10);
            var stand = _cut.Stand("S1", "5900000000011");
            var wol = line.Id.ToString();

            // Step 1 takes the line's Id both as WolId and as the scanned code.
            var page = App.Post("Stand/Load", "CurrentStep", "1", "WolId", wol, "ScanedCode", wol, "submit", "Dalej");
            Has(page, "Odczytaj identyfikator stojaka");
            page = App.Post("Stand/Load", "CurrentStep", "2", "WolId", wol, "StandEan", stand.Ean, "submit", "Dalej");
            Has(page, "Wprowadź ilość");
            page = App.Post("Stand/Load", "CurrentStep", "3", "WolId", wol, "StandEan", stand.Ean, "Quantity", "4", "submit", "Dalej");
            Has(page, "Stojak: S1");
            page = App.Post("Stand/Load", "CurrentStep", "4", "WolId", wol, "StandEan", stand.Ean, "Quantity", "4", "EmployeeId", _cut.Employee.Id.ToString(), "submit", "Zapisz");
            Has(page, "<td>S1</td><td>ZP/S1</td>");
            // Zakończ at step 1 ends the loading and asks about the stand label; Tak then prints
            // and redirects to the submenu.
            page = App.Post("Stand/Load", "CurrentStep", "1", "EmployeeId", _cut.Employee.Id.ToString(), "submit", "Zakończ");
            Has(page, "Czy wydrukować etykietę stojaka?");
            page = App.Post("Stand/Load", "CurrentStep", "1", "EmployeeId", _cut.Employee.Id.ToString(), "submit", "Tak");

            Assert.True(App.LastUri.AbsolutePath.EndsWith("/Home/Submenu"), page);
            // The stand holds a single stock entry of 4, and Stand.Load(line) lists the stands
            // loaded for the line.
            Assert.Equal(4d, stand.Stocks.Single().Quantity);
            Assert.Contains(stand.Id, Stand.Load(line).Select(s => s.Id));
            Assert.Contains(4d, Quantities("PW"));
            Assert.Contains("Shortcut = S1", _cut.Printed("Raporty", "WykazStojakowy"));
        }

        [Fact]
        public void IssuesFromAStandOnAnErpDocument()
        {
            var line = _cut.Order("ZP/S2", 10);
            var stand = _cut.Stand("S2", "5900000000022");
            Assert.True(Stand.Move(null, stand, line, 6).Succeed);
            _cut.Receive("L-S2", 6);

            var page = App.Post("Stand/Issue", "CurrentStep", "1", "CurrentStandEan", stand.Ean, "submit", "Dalej");
            Has(page, "Stojak: S2");
            page = App.Post("Stand/Issue", "CurrentStep", "2", "CurrentStandEan", stand.Ean, "EmployeeId", _cut.Employee.Id.ToString(), "submit", "Zapisz");
            Has(page, "<td>S2</td>");
            // After Zakończ the stand is no longer in the page's list.
            page = App.Post("Stand/Issue", "CurrentStep", "1", "EmployeeId", _cut.Employee.Id.ToString(), "submit", "Zakończ");

            Assert.False(page.Contains("<td>S2</td>"), page);
            Assert.Empty(DbObject<Stand>.Get(stand.Id).Stocks);
            Assert.Contains(6d, Quantities("WZ"));
        }

        [Fact]
        public void PrintsLotLabels()
        {
            var lots = new[] { "L-ET1", "L-ET2" };
            // With an empty list and count 0, this waits for the queue to empty and lists the PDFs
            // already there, so labels from earlier tests are excluded below.
            var before = CuttingApp.Labels(new string[0]);

            foreach (var lot in lots)
            {
                _cut.Receive(lot, 5);
                var page = App.Post("ValsazaLabor/PrintLotLabel", "currentStep", "1", "scanedCode", lot, "submit", "Dalej");
                Has(page, "Wprowadź ilość etykiet");
                page = App.Post("ValsazaLabor/PrintLotLabel", "currentStep", "2", "lotShortcut", lot, "qty", "2", "submit", "Dalej");
                Has(page, "Zatwierdź, aby wydrukować");
                page = App.Post("ValsazaLabor/PrintLotLabel", "currentStep", "3", "lotShortcut", lot, "qty", "2", "submit", "Potwierdź");
                Has(page, "Zeskanuj nr partii");
            }

            var labels = CuttingApp.Labels(before, 4);
            Assert.Equal(4, labels.Length);
            // pdftotext with - as its output writes the text to standard output, which Run
            // returns.
            var texts = labels.Select(label => CuttingApp.Run("pdftotext", "\"" + label + "\" -")).ToArray();
            Assert.All(lots, lot => Assert.Equal(2, texts.Count(text => text.Contains(lot))));
            Assert.All(texts, text => Assert.Contains("FARBA", text));
            foreach (var label in labels)
            {
                // at both ends of the page's long side a whole barcode: a line across it crosses
                // many bars, the page's edge none
                var image = Path.GetTempFileName();
                // -singlefile writes one grey PGM named after the temp file plus .pgm at 72 dpi.
                // The empty temp file that GetTempFileName made is deleted as well.
                CuttingApp.Run("pdftoppm", "-gray -r 72 -singlefile \"" + label + "\" \"" + image + "\"");
                var pgm = File.ReadAllBytes(image + ".pgm");
                File.Delete(image);
                File.Delete(image + ".pgm");
                // Treats the first three header lines as the magic number, "width height" and the
                // maximum grey value; offset adds their three newlines to reach the pixels. For
                // example, P5, 595 842 and 255 give 2 + 7 + 3 + 3 = 15.
                var header = System.Text.Encoding.ASCII.GetString(pgm, 0, 20).Split('\n');
                var size = header[1].Split(' ').Select(int.Parse).ToArray();
                var offset = header[0].Length + header[1].Length + header[2].Length + 3;
                // length is the long side and across the short side. dark reads the pixel at
                // position l along the long side and a across it, as a*width + l for a landscape
                // image or l*width + a for a portrait one, and counts any value under 128 as dark.
                int width = size[0], length = Math.Max(size[0], size[1]), across = Math.Min(size[0], size[1]);
                Func<int, int, bool> dark = (l, a) => pgm[offset + (size[0] >= size[1] ? a * width + l : l * width + a)] < 128;
                // For each position l in [from, to), counts the light-to-dark changes across the
                // short side and takes the highest. With length 842, the start span is 0 to 167
                // and the end span 674 to 841; each needs 20 or more changes, and the outermost
                // line none.
                Func<int, int, int> bars = (from, to) => Enumerable.Range(from, to - from).Max(l => Enumerable.Range(1, across - 1).Count(a => dark(l, a) && !dark(l, a - 1)));
                Assert.True(bars(0, length / 5) >= 20 && bars(0, 1) == 0, "no whole barcode at the start of " + label);
                Assert.True(bars(length - length / 5, length) >= 20 && bars(length - 1, length) == 0, "no whole barcode at the end of " + label);
            }
        }

        [Fact]
        public void CutsIntoOutputWithLabels()
        {
            var line = _cut.Order("ZP/R1", 10);
            // Receives 20 of FARBA into Pwt so that L-PWT is offered as a lot at step 2.
            _cut.Receive("L-PWT", 20, "Pwt");
            var wo = line.WorkOrderId.ToString();

            var page = App.Post("Cutting/Index", "CurrentStep", "1", "WorkOrderId", wo, "submit", "Dalej");
            Has(page, "Podaj ilość wykonaną");
            page = App.Post("Cutting/Index", "CurrentStep", "2", "WorkOrderId", wo, "Quantity", "5", "submit", "Dalej");
            Has(page, "L-PWT");
            // The lot is chosen by a GET to Lots with choosed=true that carries the step 3 fields
            // in its query.
            page = App.Get($"Cutting/Lots?choosed=true&CurrentStep=3&WorkOrderId={wo}&Quantity=5&LotShortcut=L-PWT");
            Has(page, "Wprowadź ilość etykiet");
            page = App.Post("Cutting/Index", "CurrentStep", "4", "WorkOrderId", wo, "Quantity", "5", "LotShortcut", "L-PWT", "LabelQty", "2", "submit", "Dalej");
            Has(page, "Zapisz lub cofnij i zmień");
            page = App.Post("Cutting/Index", "CurrentStep", "5", "WorkOrderId", wo, "Quantity", "5", "LotShortcut", "L-PWT", "LabelQty", "2", "submit", "Zapisz");

            Has(page, "Zeskanuj kod zlecenia");
            var issues = DbObject<WorkOrderIssue>.Where(i => i.WorkOrderId == line.WorkOrderId).Load();
            // IssueQty is a decimal, so it is compared with 5m.
            Assert.Equal(5m, issues.Single(i => i.Output).IssueQty);
            var used = issues.Single(i => i.Input);
            Assert.Equal(5m, used.IssueQty);
            Assert.Equal("L-PWT", used.LotIssues.Single().LotGroup.Shortcut);
            Assert.Contains(issues.Single(i => i.Output).Lot, _cut.Printed("Etykiety", "PwRozkrój"));
        }

        [Fact]
        public void RegistersDigitalPrintOfAnOrderLine()
        {
            var line = _cut.Order("ZP/D1", 10);
            var order = line.SalesOrderLine.MainDocument;
            var store = Store.Get("MG").Id.ToString();

            var page = App.Post("DigitalPrint/SelectSerial", "Serial", order.Serial.ToString());
            Has(page, "Magazyn główny");
            page = App.Post("DigitalPrint/SelectStore", "Serial", order.Serial.ToString(), "StoreId", store);
            Has(page, order.Shortcut);
            page = App.Post("DigitalPrint/SelectOrder", "Serial", order.Serial.ToString(), "StoreId", store, "SalesOrderId", order.Id.ToString());
            Has(page, "FARBA");
            page = App.Post("DigitalPrint/SelectOrderLine", "Serial", order.Serial.ToString(), "StoreId", store, "SalesOrderId", order.Id.ToString(), "SalesOrderLineId", line.SalesOrderLineId.ToString());
            Has(page, "Ilość farby na szt (g)");
            Has(page, "1. FARBA");
            // Holds the chosen line, order and store with PaintPerPcs and Quantity 12; the two
            // posts below differ only in submitBtn.
            var fields = new[] { "SalesOrderLineId", line.SalesOrderLineId.ToString(), "SalesOrderId", order.Id.ToString(), "StoreId", store, "PaintPerPcs", "12", "Quantity", "12" };
            page = App.Post("DigitalPrint/InputQty", fields.Concat(new[] { "submitBtn", "Dalej" }).ToArray());
            Has(page, "Wprowadzona ilość:12 większa niż na pozycji zamówienia 10.");
            page = App.Post("DigitalPrint/InputQty", fields.Concat(new[] { "submitBtn", "Zapisz" }).ToArray());

            Assert.True(App.LastUri.AbsolutePath.EndsWith("/DigitalPrint/SelectSerial"), page);
            var lineId = line.Id;
            // Single also asserts exactly one labor row, and the next line exactly one routing
            // line, for the work order line.
            var labor = DbObject<WorkOrderLabor>.Where(l => l.WorkOrderLineId == lineId).Load().Single();
            Assert.Equal(12m, labor.LaborQty);
            Assert.Equal("DRUK", DbObject<RoutingLine>.Where(r => r.WorkOrderLineId == lineId).Load().Single().Process.Shortcut);
        }

        [Fact]
        public void CuttingTableTakesUsableScraps()
        {
            var employee = _cut.Employee.Id.ToString();
            // the settlement starts with the signed-in employee; its programs are read by T-SQL (README)
            var page = App.Get("ValsazaLabor/CuttingValsaza");
            Has(page, "Wybierz/zeskanuj optymalizację");
            Has(page, "Pracownicy: Jan Rozkrój");
            // the page posts its crew back: MVC binds both employees, then its validation of the
            // model reads the program lines by T-SQL (README)
            var second = CuttingApp.Saved(new Employee { Shortcut = "R2", FirstName = "Anna", LastName = "Tafla", State = EmployeeState.Active });
            // id carries the employee Ids separated by a comma, and the page lists both names in
            // that order.
            page = App.Get($"ValsazaLabor/CuttingValsaza?id={employee},{second.Id}");
            Has(page, "Pracownicy: Jan Rozkrój, Anna Tafla");
            // Gathers the name and value of every hidden or text input on the page and posts them
            // back with Dalej, as a browser would submit the form. The InvalidOperationException
            // is expected out of App.Post, and its message must name the member.
            var inputs = Regex.Matches(page, "<input type=\"(?:hidden|text)\" name=\"([^\"]+)\" value=\"([^\"]*)\"").Cast<Match>();
            var post = Assert.Throws<InvalidOperationException>(() => App.Post("ValsazaLabor/CuttingValsaza", inputs.SelectMany(m => new[] { m.Groups[1].Value, m.Groups[2].Value }).Concat(new[] { "submit", "Dalej" }).ToArray()));
            Assert.Contains("ValsazaLaborData.get_PieceArea", post.Message);

            // A 1200 × 500 scrap of 2 pieces is stored as one UserData row owned by STOL1, the
            // terminal's default machine.
            page = App.Post("ValsazaLabor/UsableScraps", "dim1", "1200", "dim2", "500", "qty", "2", "employeeIds", employee);
            Has(page, "1200 x 500");
            Has(page, "1: 2szt (1");
            Assert.Single(UserData.Where(d => d.Owner == "STOL1").Load());
            // Takes the Id from the page's remove link; the pattern also accepts a negative Id.
            var id = System.Text.RegularExpressions.Regex.Match(page, "RemoveUsableScrap/(-?[0-9]+)").Groups[1].Value;
            page = App.Get($"ValsazaLabor/RemoveUsableScrap?id={id}&employeeIds={employee}");
            // Once the only scrap is removed, the total reads Brak and no row remains for STOL1.
            Has(page, "Razem: Brak");
            Assert.Empty(UserData.Where(d => d.Owner == "STOL1").Load());

            // Without dim1 the scrap is refused.
            page = App.Post("ValsazaLabor/UsableScraps", "dim2", "500", "qty", "2", "employeeIds", employee);
            Has(page, "Nie wypełnony wymiar 1");
        }

        [Fact]
        public void RegistersAUsableOffcutOfAnOrderLine()
        {
            // the offcut article that FARBA names (with its alternative unit and scrap price), and
            // the RW document that issued FARBA for the first line of the order
            var odpad = Article.Get("ODPAD");
            // Gives ODPAD the alternative unit m2 through SQL and a Cena Odpadowa price of 20,
            // then points FARBA at ODPAD through a KartotekaOdpad feature row. Assert.Equal(1, …)
            // checks that exactly one row changed, so a missing article fails at this point.
            var m2 = DbObject<UnitOfMeasure>.Get(u => u.Shortcut == "m2").Id;
            Assert.Equal(1, Factory.Provider.ExecuteNonQuery("UPDATE Towary SET JednostkaAlternatywna = " + m2 + " WHERE ID = " + odpad.Id));
            var scrapPrice = CuttingApp.Saved(new PriceDef { Name = "Cena Odpadowa" });
            CuttingApp.Saved(new Price { ArticleId = odpad.Id, Type = scrapPrice.Id, NetValue = 20 });
            CuttingApp.Saved(new EnovaFeatureDef { ObjectTypeName = "Towary", Shortcut = "KartotekaOdpad", TypeNumber = FeatureTypeNumber.Reference, ReferenceTypeName = "Towary" });
            Assert.Equal(1, Factory.Provider.ExecuteNonQuery("INSERT INTO Features (Parent, ParentType, Name, Data) VALUES (" + Article.Get("FARBA").Id + ", 'Towary', 'KartotekaOdpad', '" + odpad.Id + "')"));
            // The order gets an RW of 1 FARBA, tied to the order as its child relation and to the
            // order line by Pozycja; the scrap pages look for such an RW.
            var line = _cut.Order("ZP/O1", 5);
            var order = line.SalesOrderLine.MainDocument;
            _cut.Receive("L-RW", 5);
            var rw = new StoreDocument { Date = DateTime.Today, OperationDate = DateTime.Today, DocumentDef = DocumentDef.Get("RW"), Store = Store.Get("MG"), Contractor = Contractor.Get("ACME") };
            var rwLine = new StoreDocumentLine { Article = Article.Get("FARBA"), Quantity = 1, Um = "szt", Price = new CurrencyValue(1m) };
            // Pozycja takes the order line's ordinal number, which ties this RW line to the sales
            // order line.
            rwLine.NativeFeatures["Pozycja"].Value = line.SalesOrderLine.OrdinalNo;
            rw.Lines.Add(rwLine);
            var relation = RelationDef.All().Load().First();
            rw.ChildRelations.Add(DocumentRelation.Create(relation, order, rw));
            var savedRw = rw.Save();
            Assert.True(savedRw.Succeed, savedRw.ToString());
            // Writes the offcut settings through Worm's settings directly: MG as the store, PW as
            // the receipt definition and the same relation definition as the RW.
            global::Worm.Settings.Setting.SetValue("Logistic.Document.ValsazaLabor.ValsazaUsableStore", Store.Get("MG"));
            global::Worm.Settings.Setting.SetValue("Logistic.Document.ValsazaLabor.ValsazaUsableIssueDocumentDef", DocumentDef.Get("PW"));
            global::Worm.Settings.Setting.SetValue("Logistic.Document.ValsazaLabor.ValsazaUsableIssueRelationDocumentDef", relation);
            // Taken before the posts, so that only the offcut's label counts afterwards.
            var labels = CuttingApp.Labels(new string[0]);
            var store = Store.Get("MG").Id.ToString();

            var page = App.Post("Scrap/SelectOrderLine", "Serial", order.Serial.ToString(), "StoreId", store, "SalesOrderId", order.Id.ToString(), "SalesOrderLineId", line.SalesOrderLineId.ToString());
            Has(page, "Wysokość (mm)");
            // ODPAD with height 600 and width 400; Dalej shows the save step, and Zapisz redirects
            // to SelectSerial.
            var fields = new[] { "SalesOrderLineId", line.SalesOrderLineId.ToString(), "SalesOrderId", order.Id.ToString(), "StoreId", store, "CurrentArticleId", odpad.Id.ToString(), "Height", "600", "Width", "400" };
            page = App.Post("Scrap/InputSize", fields.Concat(new[] { "submitBtn", "Dalej" }).ToArray());
            Has(page, "Zapisz");
            page = App.Post("Scrap/InputSize", fields.Concat(new[] { "submitBtn", "Zapisz" }).ToArray());

            Assert.True(App.LastUri.AbsolutePath.EndsWith("/Scrap/SelectSerial"), page);
            // The receipt is found by its description Zwrot z RW and must have one line of 1, plus
            // exactly one new label.
            var receipt = DbObject<HMDocument>.Where(d => d.Description == "Zwrot z RW").Load().Single();
            Assert.Equal(1d, receipt.Lines.Single().Quantity);
            Assert.Single(CuttingApp.Labels(labels, 1));
        }

        [Fact]
        public void JobsRefuseUnknownCodesAndEmptyQuantities()
        {
            var page = App.Post("Stand/Load", "CurrentStep", "1", "WolId", "999999", "ScanedCode", "999999", "submit", "Dalej");
            Has(page, "Nie znaleziono zlecenia o Id=999999");
            page = App.Post("Stand/Issue", "CurrentStep", "1", "CurrentStandEan", "000", "ScanedCode", "000", "submit", "Dalej");
            Has(page, "Nie znaleziono stojaka o EAN=000");
            page = App.Post("ValsazaLabor/PrintLotLabel", "currentStep", "1", "scanedCode", "BRAK", "submit", "Dalej");
            Has(page, "Błędna partia: BRAK");
            page = App.Post("Cutting/Index", "CurrentStep", "1", "WorkOrderId", "0", "ScanedCode", "X1", "submit", "Dalej");
            Has(page, "Błędne zlecenie X1");
            // Quantity 0 for a real work order, made here, is refused at step 2.
            page = App.Post("Cutting/Index", "CurrentStep", "2", "WorkOrderId", _cut.Order("ZP/E1", 5).WorkOrderId.ToString(), "Quantity", "0", "submit", "Dalej");
            Has(page, "Ilość musi być większa od 0");

            // an offcut is registered only against a line that an RW document of the order issued
            var line = _cut.Order("ZP/E2", 5);
            var order = line.SalesOrderLine.MainDocument;
            page = App.Post("Scrap/SelectOrderLine", "Serial", order.Serial.ToString(), "StoreId", Store.Get("MG").Id.ToString(), "SalesOrderId", order.Id.ToString(), "SalesOrderLineId", line.SalesOrderLineId.ToString());
            Has(page, "Brak dokumentu RW");
            // Zero paint and zero pieces are both reported on the same page.
            page = App.Post("DigitalPrint/InputQty", "SalesOrderLineId", line.SalesOrderLineId.ToString(), "SalesOrderId", order.Id.ToString(), "StoreId", Store.Get("MG").Id.ToString(), "PaintPerPcs", "0", "Quantity", "0", "submitBtn", "Dalej");
            Has(page, "Ilość farby musi być większa od 0");
            Has(page, "Ilość sztuk musi być większa od 0");
        }
    }
}
