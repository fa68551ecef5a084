/*
 * Integration tests that drive the web app's work-order issue screens with gets and posts, then
 * check the pages returned, the saved records and the printer spool files. The whole test class
 * shares one fixture. It starts the app, saves a terminal configuration, package and item
 * features, the article barcode, the three work-order types and the label templates, then signs a
 * user in. Its helpers build orders, receipts, items and packages. Each wizard post repeats the
 * fields of the earlier steps. Because Printed empties the spool, a test calls it once to drop
 * leftover prints before checking its own with Single. FeaturesChanged must run before reading any
 * feature the app has just changed.
 */
using System;
using System.IO;
using System.Linq;
using Hydra.Enova;
using Logistyka.Web.Models;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Features;
using Worm.Ui.Core;
using Xunit;
using Device = Logistyka.Web.Models.Device;
using DocumentState = Lorvirix.Manufacture.Business.DocumentState;

namespace Tests.Web
{
    /// <summary>
    /// The web app with a terminal at 127.0.0.1 (store MG, work-in-progress store PR, label
    /// printer Zebra1), the package features the output screens read, the label templates of the
    /// desktop program (its template tables beside the app's) and the work-order types ZP (product),
    /// ZPN (sub-product) and ZPZ (set) of FARBA.
    /// </summary>
    public sealed class WorkOrderIssueFixture : IDisposable
    {
        /// <summary>
        /// The running web app that every test posts to; Dispose shuts it down.
        /// </summary>
        public WebApp App { get; }
        /// <summary>
        /// The FARBA manufacture item, which NewOrder uses as the default product; it holds 10
        /// pieces per carton and 5 cartons per pallet.
        /// </summary>
        public Item Item { get; }
        /// <summary>
        /// Counter prefixed to order shortcuts so that orders stay unique across tests sharing the
        /// fixture; the first NewOrder("ZP") gets "1/ZP", the next NewOrder("ZPZ") gets "2/ZPZ".
        /// </summary>
        private int _orders;

        /// <summary>
        /// The order of steps matters: the feature definitions are saved before Item's feature
        /// values are set, the template tables are created before Label saves its views, and the
        /// sign-in comes last so later requests run as that user.
        /// </summary>
        public WorkOrderIssueFixture()
        {
            // Port 5203, with an ini text that allows the Issue, SubIssue, SetIssue and Document
            // modules and names MG as the quality-control store.
            App = new WebApp("web_issue", 5203, "[General]\nAllowedModules = Issue;SubIssue;SetIssue;Document\n[Issue]\nQualityControlStore = MG\n");
            // The terminal configuration gives the main store, the work-in-progress store (where
            // input material is issued from and where Receive can put lots) and the printer whose
            // spool folder Printed reads.
            var config = DeviceConfig.Create("Produkcja");
            config.Store = Store.Get("MG");
            config.WipStore = Store.Get("PR");
            config.Printer1 = "Zebra1";
            Saved(config);
            // The device is saved after its configuration, so ConfigId carries the saved
            // configuration's id.
            Saved(new Device("127.0.0.1") { ConfigId = config.Id });

            // Zakonczona marks a closed package lot; IlSztWKar and IlKartNaPal give pieces per
            // carton and cartons per pallet; PrintedLabelQty counts the labels printed for a
            // package.
            Saved(FeatureDef.Create<Package, bool>("Zakonczona"));
            Saved(FeatureDef.Create<Item, int>("IlSztWKar"));
            Saved(FeatureDef.Create<Item, int>("IlKartNaPal"));
            Saved(FeatureDef.Create<Package, int>("PrintedLabelQty"));
            // The item is saved once here so its features exist, then saved again after their
            // values are set.
            Item = Saved(new Item { Article = Article.Get("FARBA"), Type = ItemType.Manufacture });
            // the ERP's feature of articles that exempts loose set elements from the barcode rule; products carry an EAN-13
            Saved(new EnovaFeatureDef { ObjectTypeName = "Towary", Shortcut = "Rodzaj", TypeNumber = FeatureTypeNumber.String });
            // The product article gets a barcode; the saved check fails the fixture at once if the
            // article save does not succeed.
            var farba = Article.Get("FARBA");
            farba.Barcode = "5901234567890";
            Assert.True(farba.Save().Succeed);
            // With 10 pieces per carton and 5 cartons per pallet, a full pallet is 5 x 10 = 50.
            // The scarcest-component test expects this as the proposed quantity.
            Item.Features["IlSztWKar"].Value = 10;
            Item.Features["IlKartNaPal"].Value = 5;
            Saved(Item);
            // All three types take PZ as input document and WZ as output document, and approve the
            // output. Tests expect PZ on registered output and WZ on closed usage.
            foreach (var symbol in new[] { "ZP", "ZPN", "ZPZ" })
                Saved(new WorkOrderType { Symbol = symbol, InputDocumentDef = DocumentDef.Get("PZ"), OutputDocumentDef = DocumentDef.Get("WZ"), OutputDocumentState = DocumentState.Approved });

            // the tables of the desktop program (Worm.Ui.Core): label templates and feature revisions
            foreach (var adapter in new WormModule[] { new TemplateModule(), new global::Worm.Revisions.RevisionModule() }.SelectMany(m => m.RegisteredAdapters))
                adapter.CreateTable();
            // Work-order issues get three templates, packages the GS1 one, and lot groups the set
            // one. The printed text names these reports.
            Label("WorkOrderIssue", "EtykietaMesZestaw", "EtykietaMesNastaw", "EtykietaMesGS1");
            Label("Package", "EtykietaMesGS1");
            Label("LotGroup", "EtykietaMesZestaw");
            // Signs in a newly created user; every later get and post runs under this session.
            App.SignIn(App.CreateUser("magazynier"));
        }

        /// <summary>
        /// Builds one print container named PRINT_ plus the object name, with one report per given
        /// name. Each layout declares a prLabelQty parameter and a label bound to Description for
        /// work-order issues and to Shortcut otherwise. Printed text then shows the lot, or the
        /// package shortcut, and the label count. The container is serialized into a user view of
        /// that name.
        /// </summary>
        private static void Label(string objectName, params string[] reports)
        {
            var container = new UiContainer { ContainerType = UiContainerType.Print, Name = "PRINT_" + objectName, ObjectName = objectName };
            foreach (var report in reports)
                container.Items.Add(new UiDbObjectReport
                {
                    Name = report,
                    LayoutData = "<XtraReportsLayoutSerializer Name=\"" + report + "\"><Parameters><Item1 Name=\"prLabelQty\" /></Parameters><Bands><Item1 ControlType=\"DetailBand\"><Controls>" +
                                 "<Item1 ControlType=\"XRLabel\" Name=\"lLot\"><DataBindings><Item1 PropertyName=\"Text\" DataMember=\"" + (objectName == "WorkOrderIssue" ? "Description" : "Shortcut") + "\" /></DataBindings></Item1>" +
                                 "</Controls></Item1></Bands></XtraReportsLayoutSerializer>"
                });
            // The view is looked up or created by the container name and object name, and its
            // content is replaced by the serialized container.
            var view = UserView.GetOrCreate(viewName: container.Name, objectName: objectName);
            view.Content = TemplateProvider.SerializeContainer(container);
            Saved(view);
        }

        /// <summary>
        /// An active order of the type making the product (FARBA unless given) in MG, with an input
        /// line of 2 per piece in PR when an input item is given.
        /// </summary>
        public WorkOrder NewOrder(string type, decimal planQty, Item input = null, Item product = null)
        {
            // Shortcut is the running number and the type, e.g. the third order of type ZPZ gets
            // "3/ZPZ".
            var shortcut = ++_orders + "/" + type;
            // The type is found by its symbol, so only ZP, ZPN and ZPZ, saved in the constructor,
            // resolve here.
            var workOrder = Saved(new WorkOrder { Shortcut = shortcut, WorkOrderType = DbObject<WorkOrderType>.Get(t => t.Symbol == type), WorkOrderState = WorkOrderState.Active });
            // A single order line in pieces, making the given product or FARBA.
            var line = Saved(new WorkOrderLine { WorkOrder = workOrder, Item = product ?? Item, PlanQty = planQty, Um = "szt" });
            // Batch size 1 makes the BOM quantities per piece: 1 of the product out and, with an
            // input, 2 of the input in.
            var bom = new WorkOrderBOM { Shortcut = shortcut, Item = product ?? Item, BatchSize = 1, WorkOrderLine = line };
            // The first line is the output, placed in MG; the optional second is the line tests
            // pick with Input, taken from PR.
            bom.AddLine(product ?? Item, 1, false, true).Store = Store.Get("MG");
            if (input != null)
                bom.AddLine(input, 2, true, false).Store = Store.Get("PR");
            // The BOM is saved before being linked to the line, and the line is saved again so it
            // refers to the stored BOM.
            Saved(bom);
            line.BOM = bom;
            Saved(line);
            // The order is reloaded so that BomLines and WorkOrderLine are read from the database.
            return DbObject<WorkOrder>.Get(workOrder.Id);
        }

        /// <summary>The output of a set order of the item, received in the lot into the store (an ERP receipt).</summary>
        public WorkOrderIssue Receive(Item item, string lot, decimal quantity, string store = "MG")
        {
            // A set order with no input, so its BOM has exactly the one output line that Single
            // picks.
            var order = NewOrder("ZPZ", quantity, null, item);
            // The issue takes the whole quantity on the output line, under the given lot.
            var issue = WorkOrder.CreateIssue(order.BomLines.Single(), quantity, 0, null, lot);
            // The description equals the lot, so the work-order issue label, bound to Description,
            // prints the lot.
            issue.Description = lot;
            Saved(issue);
            // An input document into the chosen store puts the lot in stock; usage tests pass PR
            // so that closing can draw on it.
            var receipt = HMDocument.CreateIssueInputDocument(new IssueParams(order.WorkOrderType), new[] { issue }, order, Store.Get(store));
            Assert.True(receipt.Succeed, receipt.ToString());
            return issue;
        }

        /// <summary>
        /// Creates an article with the given shortcut as its name, in FARBA's unit, and a
        /// manufacture item for it, for use as an order input.
        /// </summary>
        public Item NewItem(string shortcut)
        {
            var article = new Article { Shortcut = shortcut, Name = shortcut, UmId = Item.Article.UmId };
            var saved = article.Save();
            Assert.True(saved.Succeed, saved.ToString());
            return Saved(new Item { Article = Article.Get(shortcut), Type = ItemType.Manufacture });
        }

        /// <summary>The texts printed on the printer since the last call.</summary>
        public string[] Printed(string printer)
        {
            // Each printer has its own spool folder under the app folder; if the folder is
            // missing, nothing has been printed and an empty array is returned.
            var folder = Path.Combine(App.Folder, "Spool", printer);
            if (!Directory.Exists(folder))
                return new string[0];
            // Files are sorted by name so the texts come back in a stable order.
            var files = Directory.GetFiles(folder).OrderBy(f => f).ToArray();
            var texts = files.Select(File.ReadAllText).ToArray();
            // Deleting the read files makes each call return only the prints made since the
            // previous call.
            foreach (var file in files)
                File.Delete(file);
            return texts;
        }

        /// <summary>
        /// Saves and fails the running test with the save result's text if the save does not
        /// succeed; returns the same object so calls can be chained or nested.
        /// </summary>
        public static T Saved<T>(T dbObject) where T : DbObject
        {
            var result = dbObject.Save();
            Assert.True(result.Succeed, result.ToString());
            return dbObject;
        }

        public void Dispose()
        {
            App.Dispose();
        }
    }

    /// <summary>
    /// The xUnit collection keeps these tests from running in parallel with other tests in the same
    /// collection, and the class fixture is built once for the whole class.
    /// </summary>
    [Collection("Worm")]
    public sealed class WorkOrderIssueTests : IClassFixture<WorkOrderIssueFixture>
    {
        private readonly WorkOrderIssueFixture _data;
        private readonly WebApp _app;

        public WorkOrderIssueTests(WorkOrderIssueFixture data)
        {
            _data = data;
            _app = data.App;
        }

        /// <summary>
        /// Walks a set order (plan 10) through all five create steps with 12 pieces and 2 labels.
        /// The first save only asks about exceeding the plan; the post with ConfirmQuestionStep 1
        /// and Tak registers the output.
        /// </summary>
        [Fact]
        public void OutputOfASetIsRegisteredOverPlanWithItsDocumentAndLabels()
        {
            var order = _data.NewOrder("ZPZ", 10, _data.Item);
            // The order id goes into every post as WorkOrderId, together with the fields of all
            // earlier steps.
            var id = order.Id.ToString();

            Assert.Contains("Zeskanuj kod zlecenia", _app.Get("WorkOrderIssue/Create?documentType=ZPZ"));
            var lot = _app.Post("WorkOrderIssue/Create", "DocumentType", "ZPZ", "CurrentStep", "1", "WorkOrderId", id, "submit", "Dalej");
            Assert.Contains("Wprowadź nr partii zestawu", lot);
            var qty = _app.Post("WorkOrderIssue/Create", "DocumentType", "ZPZ", "CurrentStep", "2", "WorkOrderId", id, "IssueDescription", "Z-1", "submit", "Dalej");
            Assert.Contains("Podaj ilość", qty);
            // For ZPZ the quantity step leads to a label-count step (step 4) before the summary.
            Assert.Contains("Podaj liczbę etykiet", _app.Post("WorkOrderIssue/Create", "DocumentType", "ZPZ", "CurrentStep", "3", "WorkOrderId", id, "IssueDescription", "Z-1", "IssueQty", "12", "submit", "Dalej"));
            var last = _app.Post("WorkOrderIssue/Create", "DocumentType", "ZPZ", "CurrentStep", "4", "WorkOrderId", id, "IssueDescription", "Z-1", "IssueQty", "12", "LabelQty", "2", "submit", "Dalej");
            Assert.Contains("Zapisz lub cofnij i zmień", last);

            var question = _app.Post("WorkOrderIssue/Create", "DocumentType", "ZPZ", "CurrentStep", "5", "WorkOrderId", id, "IssueDescription", "Z-1", "IssueQty", "12", "LabelQty", "2", "submit", "Zapisz");
            Assert.Contains("Ilość rozliczana przekracza ilość zaplanowaną w zleceniu. Czy rozliczyć?", question);
            // Until the over-plan question is answered, no issue exists for the order.
            Assert.Empty(DbObject<WorkOrderIssue>.Where(i => i.WorkOrderId == order.Id).Load());
            var saved = _app.Post("WorkOrderIssue/Create", "DocumentType", "ZPZ", "CurrentStep", "5", "WorkOrderId", id, "IssueDescription", "Z-1", "IssueQty", "12", "LabelQty", "2", "ConfirmQuestionStep", "1", "submit", "Tak");

            // After saving, the wizard returns to its first screen.
            Assert.Contains("Zeskanuj kod zlecenia", saved);
            var issue = DbObject<WorkOrderIssue>.Where(i => i.WorkOrderId == order.Id).Load().Single();
            Assert.True(issue.Output);
            Assert.Equal(12m, issue.IssueQty);
            Assert.Equal("Z-1", issue.Lot);
            // The output document is the type's input document PZ, and it has an ERP store
            // document.
            Assert.Equal("PZ", issue.HMDocument.Name);
            Assert.NotNull(issue.HMDocument.StoreDocument);
            // Exactly one print job, using the WorkOrderIssue set template with prLabelQty 2 and
            // the lot taken from the issue description.
            var printed = _data.Printed("Zebra1").Single();
            Assert.Contains("Raport: EtykietaMesZestaw", printed);
            Assert.Contains("Parametr prLabelQty = 2", printed);
            Assert.Contains("Z-1", printed);
        }
    
        /// <summary>
        /// ZP order, plan 100, with KARTON as an input at 2 per piece; 40 of FARBA in L-F and 30 of
        /// KARTON in L-K are received into MG, and a package P-1 of 50 holds both lots.
        /// </summary>
        [Fact]
        public void TheScarcestComponentOfTheChosenLotLimitsTheProductQuantity()
        {
            var farba = Article.Get("FARBA");
            var karton = _data.NewItem("KARTON");
            var order = _data.NewOrder("ZP", 100, karton);
            _data.Receive(_data.Item, "L-F", 40);
            _data.Receive(karton, "L-K", 30);
            var package = new Package(PackageType.Box) { Shortcut = "P-1", WorkOrderLine = order.WorkOrderLine, Quantity = 50 };
            package.Items.Add(new PackageItem { Article = farba, LotShortcut = "L-F", Quantity = 40 });
            package.Items.Add(new PackageItem { Article = karton.Article, LotShortcut = "L-K", Quantity = 30 });
            WorkOrderIssueFixture.Saved(package);

            // For a ZP order, step 1 leads to lot choice, listing each package of the order line
            // as a checkbox named after its shortcut.
            var parts = _app.Post("WorkOrderIssue/Create", "DocumentType", "ZP", "CurrentStep", "1", "WorkOrderId", order.Id.ToString(), "submit", "Dalej");
            Assert.Contains("Wybór partii zlecenia " + order.Shortcut, parts);
            Assert.Contains("name=\"Lot[P-1].IsChoosed\"", parts);
            var quantity = _app.Post("WorkOrderIssue/ChooseIssuedPart", "WorkOrderId", order.Id.ToString(), "Lot[P-1].IsChoosed", "true", "submitBtn", "Wybierz");

            // 40 of FARBA (1 a piece) and 30 of KARTON (2 a piece): at most 15; a full pallet (5 x 10) is proposed
            Assert.Contains("Podaj ilość", quantity);
            Assert.Contains("(maks. 15)", quantity);
            // The proposed quantity is a full pallet (50) even though only 15 can be made.
            Assert.Contains("name=\"IssueQty\" type=\"text\" value=\"50\"", quantity);
            // The chosen package's shortcut becomes the issue description that later steps carry.
            Assert.Contains("name=\"IssueDescription\" type=\"hidden\" value=\"P-1\"", quantity);

            // A second package adds 10 more of L-F. FARBA rises to 40 + 10 = 50 pieces, but KARTON
            // still allows 30 / 2 = 15, so the maximum stays 15.
            var second = new Package(PackageType.Box) { Shortcut = "P-1B", WorkOrderLine = order.WorkOrderLine, Quantity = 10 };
            second.Items.Add(new PackageItem { Article = farba, LotShortcut = "L-F", Quantity = 10 });
            WorkOrderIssueFixture.Saved(second);
            var both = _app.Post("WorkOrderIssue/ChooseIssuedPart", "WorkOrderId", order.Id.ToString(),
                "Lot[P-1].IsChoosed", "true", "Lot[P-1B].IsChoosed", "true", "submitBtn", "Wybierz");
            Assert.Contains("(maks. 15)", both);   // the scarcest component over both packages
        }

        [Fact]
        public void OutputAndPackageLabelsAreReprinted()
        {
            // The output of a set order of 5 in lot Z-R. A package P-R of that line has already
            // had 4 labels printed, which makes it a reprint candidate.
            var issue = _data.Receive(_data.Item, "Z-R", 5);
            var package = new Package(PackageType.Box) { Shortcut = "P-R", WorkOrderLine = issue.WorkOrderLine, Quantity = 4 };
            WorkOrderIssueFixture.Saved(package);
            package.Features["PrintedLabelQty"].Value = 4;
            Assert.True(package.Features.Save().Succeed);
            // Drops earlier spool output so that the Single checks below see only this test's
            // prints.
            _data.Printed("Zebra1");

            Assert.Contains("Z-R", _app.Get("WorkOrderIssue/ReprintLabel?documentType=ZPZ"));
            // Reprinting 3 labels of the issue; the message names the order shortcut, the product
            // and the lot.
            var reprinted = _app.Get("WorkOrderIssue/PrintLabel?workOrderIssueId=" + issue.Id + "&labelQty=3&documentType=ZPZ&reprint=true");
            Assert.Contains("Wydrukowano 3 etykiety dla ZP:" + issue.WorkOrder.Shortcut + " PR:FARBA NR:Z-R", reprinted);
            Assert.Contains("Raport: EtykietaMesZestaw", _data.Printed("Zebra1").Single());

            Assert.Contains("P-R", _app.Get("WorkOrderIssue/ReprintPackageLabel"));
            // The package label uses the GS1 template and prints the package shortcut; a request
            // without a package id is refused with a message.
            var packageLabel = _app.Get("WorkOrderIssue/PrintPackageLabel?packageId=" + package.Id + "&labelQty=2");
            Assert.Contains("Wydrukowano 2 etykiety dla ZP:" + issue.WorkOrder.Shortcut + " PR:FARBA NR:P-R", packageLabel);
            var printed = _data.Printed("Zebra1").Single();
            Assert.Contains("Raport: EtykietaMesGS1", printed);
            Assert.Contains("P-R", printed);
            Assert.Contains("Nie wybrano partii.", _app.Get("WorkOrderIssue/PrintPackageLabel?labelQty=1"));
        }
    
        /// <summary>Material of the order's input line issued from PR in the lot, waiting for its document.</summary>
        private WorkOrderIssue Used(WorkOrder order, string lot, decimal quantity)
        {
            var input = order.BomLines.Single(l => l.Input);
            var issue = WorkOrder.CreateIssue(input, quantity, 0, null, lot);
            issue.LotIssues.Add(new LotIssue { LotGroup = LotGroup.Get(lot, input.Item.Article), Quantity = quantity });
            return WorkOrderIssueFixture.Saved(issue);
        }

        /// <summary>The app changed features: the test process's cache of them is dropped.</summary>
        private static void FeaturesChanged()
        {
            // Reports a modify change to the feature adapter so that later reads in this process
            // load the values the app wrote.
            DbObject<Feature>.Adapter.OnObjectChanged(OperationType.Modify, 0);
        }

        /// <summary>
        /// Step 1 lists the lines to be closed and offers Zapisz; step 2 confirms with Potwierdź.
        /// The page from step 2 is returned so callers can check a success or refusal message.
        /// </summary>
        private string Close(WorkOrder order, string documentType)
        {
            var lines = _app.Post("WorkOrderIssue/Close", "documentType", documentType, "CurrentStep", "1", "WorkOrderId", order.Id.ToString(), "submit", "Dalej");
            Assert.Contains("Zapisz", lines);
            return _app.Post("WorkOrderIssue/Close", "documentType", documentType, "CurrentStep", "2", "WorkOrderId", order.Id.ToString(), "submit", "Potwierdź");
        }

        [Fact]
        public void UsageOfASubProductAndOfASetIsClosedWithItsErpDocument()
        {
            // 10 of BARWNIK in lot L-B are received into PR; a ZPN order of 5 uses 6 of it.
            var barwnik = _data.NewItem("BARWNIK");
            _data.Receive(barwnik, "L-B", 10, "PR");
            var order = _data.NewOrder("ZPN", 5, barwnik);
            var used = Used(order, "L-B", 6);

            Assert.Contains("Zeskanuj kod zlecenia", _app.Get("WorkOrderIssue/Close?documentType=ZPN"));
            // Closing writes a WZ document for the 6 used and marks the order IsClosed; a second
            // attempt on the closed order is refused with a message.
            var closed = Close(order, "ZPN");

            Assert.Contains("Zeskanuj kod zlecenia", closed);
            var issue = DbObject<WorkOrderIssue>.Get(used.Id);
            Assert.Equal("WZ", issue.HMDocument.Name);
            Assert.Equal(6d, issue.HMDocument.Lines.Single().Quantity);
            Assert.NotNull(issue.HMDocument.StoreDocument);
            FeaturesChanged();
            Assert.True(DbObject<WorkOrder>.Get(order.Id).Features["IsClosed"].GetValue<bool>());
            Assert.Contains("Zlecenie zostało zamknięte", _app.Post("WorkOrderIssue/Close", "documentType", "ZPN", "CurrentStep", "1", "WorkOrderId", order.Id.ToString(), "submit", "Dalej"));

            // more of the lot than PR holds is refused
            var short_ = _data.NewOrder("ZPN", 5, barwnik);
            Used(short_, "L-B", 7);
            Assert.Contains("Brak partii:'L-B' towaru:'BARWNIK'", Close(short_, "ZPN"));
            Assert.False(DbObject<WorkOrder>.Get(short_.Id).Features["IsClosed"].GetValue<bool>());

            // A set order using 1 of the same lot closes. A new set order with nothing registered
            // gets a message that no issues exist.
            var set = _data.NewOrder("ZPZ", 5, barwnik);
            Used(set, "L-B", 1);
            Assert.Contains("Zeskanuj kod zlecenia", Close(set, "ZPZ"));
            FeaturesChanged();
            Assert.True(DbObject<WorkOrder>.Get(set.Id).Features["IsClosed"].GetValue<bool>());
            Assert.Contains("Brak zarejestrowanych rozliczeń.", Close(_data.NewOrder("ZPZ", 5, barwnik), "ZPZ"));
        }

        [Fact]
        public void UsageOfAProductIsClosedOnceTheRealUseCoversTheBom()
        {
            // 20 of FOLIA in lot L-FO go into PR. A ZP order of 10, at 2 FOLIA a piece, registers
            // 5 pieces of output and 8 used, and the 8 are issued on a document from PR.
            var folia = _data.NewItem("FOLIA");
            _data.Receive(folia, "L-FO", 20, "PR");
            var order = _data.NewOrder("ZP", 10, folia);
            WorkOrderIssueFixture.Saved(WorkOrder.CreateIssue(order.BomLines.Single(l => l.Output), 5, 0));
            var used = Used(order, "L-FO", 8);
            var issued = HMDocument.CreateIssueOutputDocument(new[] { used }, order, Store.Get("PR"));
            Assert.True(issued.Succeed, issued.ToString());
            var id = order.Id.ToString();
            var line = order.BomLines.Single(l => l.Input).Id.ToString();

            // 5 made of 2 a piece: 10 used by the BOM, 8 issued
            Assert.Contains("Wprowadzona ilość zużyta składnika FOLIA jest mniejsza, niż ilość rozliczona na podstawie struktury.", Close(order, "ZP"));
            // Step 3 for the input line shows the real-use editor for that component.
            Assert.Contains("Zużycie rzeczywiste", _app.Get("WorkOrderIssue/Close?documentType=ZP&workOrderId=" + id + "&currentStep=3&currentLineId=" + line));
            // Entering a real use of 10 and no scrap matches the BOM. The row shows the BOM's 10,
            // the 8 issued, the scrap, then the entered 10 and 0, and step 2 can then confirm the
            // closing.
            var edited = _app.Post("WorkOrderIssue/Close", "documentType", "ZP", "CurrentStep", "3", "WorkOrderId", id, "CurrentLineId", line, "RealIssueQty", "10", "RealScrapIssueQty", "0", "submit", "Dalej");
            Assert.Contains("<td>10</td><td>8.0000</td><td>0.0000</td><td>10</td><td>0</td>", edited);
            var closed = _app.Post("WorkOrderIssue/Close", "documentType", "ZP", "CurrentStep", "2", "WorkOrderId", id, "submit", "Potwierdź");

            Assert.Contains("Zeskanuj kod zlecenia", closed);
            FeaturesChanged();
            Assert.True(DbObject<WorkOrder>.Get(order.Id).Features["IsClosed"].GetValue<bool>());
        }

        [Fact]
        public void AnInterStoreDocumentIsConfirmedOnceEachLineAgrees()
        {
            // 8 of FARBA in lot L-MM are received into MG, then moved by an MM document from MG
            // with PR's store id as contractor, one line and one lot of 8.
            _data.Receive(_data.Item, "L-MM", 8);
            var document = new HMDocument { Name = "MM", Date = Factory.DbNow, DocumentKind = HMDocumentKind.Warehouse, Description = "MM do WIP", StoreId = Store.Get("MG").Id, ContractorId = Store.Get("PR").Id };
            var line = new HmDocumentLine { Shortcut = "FARBA", Article = Article.Get("FARBA"), Description = "Farba", Quantity = 8, Um = "szt" };
            line.Lots.Add(new HMDocumentLot { Shortcut = "FARBA", Lot = "L-MM", Quantity = 8 });
            document.Lines.Add(line);
            WorkOrderIssueFixture.Saved(document);
            // Marked for confirmation of the WorkOrderMmPwt kind and sent to the ERP as a new
            // document; this puts it on the ZP confirm list but not on the ZPN list or the return
            // list.
            document.SetConfirm(Confirm.ToConfrim, ConfirmDocType.WorkOrderMmPwt);
            var sent = HMDocument.SaveStoreDocument(document, null, DocumentState.New);
            Assert.True(sent.Succeed, sent.ToString());
            var details = "WorkOrderIssue/MmDocDetails?DocId=" + document.Id + "&DocType=WorkOrderMmPwt&DocumentType=ZP";

            Assert.Contains("MM " + document.Id, _app.Get("WorkOrderIssue/ConfirmMmToPwt?documentType=ZP"));
            Assert.DoesNotContain("MM " + document.Id, _app.Get("WorkOrderIssue/ConfirmMmToPwt?documentType=ZPN"));
            Assert.DoesNotContain("MM " + document.Id, _app.Get("WorkOrderIssue/ConfirmMmReturn"));
            // An unknown store code in submit is refused with a message naming it.
            Assert.Contains("Nie znaleziono magazynu XX", _app.Get("WorkOrderIssue/ConfirmMm?documentType=ZP&submit=XX"));
            Assert.Contains("L-MM", _app.Get(details));
            // The first Potwierdź only asks whether to approve; Tak or TakRed posts decide.
            Assert.Contains("Czy na pewno chcesz zatwierdzić dokument?", _app.Post(details, "submit", "Potwierdź"));
            var lot = DbObject<HMDocumentLot>.Get(l => l.DocumentId == document.Id);
            // Each ChangeState get flips the lot line's mismatch mark. After one call, approving
            // is refused because a line disagrees; after the second, rejecting is refused because
            // none is marked.
            var changed = "WorkOrderIssue/ChangeState?docType=WorkOrderMmPwt&documentType=ZP&id=" + lot.Id;
            _app.Get(changed);
            Assert.Contains("Nie można zatwierdzić MM, istnieją pozycje z niezgodną ilością.", _app.Post(details, "submit", "Tak"));
            _app.Get(changed);
            Assert.Contains("Nie można odrzucić MM, nie zaznaczono pozycji z niezgodną ilością.", _app.Post(details, "submit", "TakRed"));

            // With no line marked, Tak approves. The app redirects to the ZP confirm list, which
            // no longer shows the document, and the ERP document becomes approved.
            var confirmed = _app.Post(details, "submit", "Tak");
            Assert.DoesNotContain("MM " + document.Id, confirmed);
            Assert.EndsWith("/WorkOrderIssue/ConfirmMmToPwt", _app.LastUri.AbsolutePath);
            FeaturesChanged();
            document = DbObject<HMDocument>.Get(document.Id);
            Assert.True(document.IsApproved());
            Assert.Equal(global::Hydra.Enova.DocumentState.Approved, document.StoreDocument.State);
        }

        [Fact]
        public void WorkOrdersOfTheDayAreListedAndOneOpensWithItsActions()
        {
            // A set order of 7 with a required date; the day list shows it only for that date, not
            // for the next day.
            var order = _data.NewOrder("ZPZ", 7);
            order.RequiredDate = new DateTime(2026, 12, 21);
            WorkOrderIssueFixture.Saved(order);

            var list = _app.Get("WorkOrderIssue/Orders?documentType=ZPZ&requiredDate=2026-12-21");
            Assert.Contains(order.Shortcut, list);
            Assert.DoesNotContain(order.Shortcut, _app.Get("WorkOrderIssue/Orders?documentType=ZPZ&requiredDate=2026-12-22"));
            // Opening the order shows its details, the component check and the execution action;
            // id 0 is refused as a wrong order.
            var details = _app.Post("WorkOrderIssue/Orders?documentType=ZPZ&requiredDate=2026-12-21", "DocumentType", "ZPZ", "WorkOrderId", order.Id.ToString(), "submitBtn", "Dalej");

            Assert.Contains("Zlecenie " + order.Shortcut, details);
            Assert.Contains("Wystarczająca ilość składników do realizacji zlecenia", details);
            Assert.Contains("Wykonanie", details);
            Assert.Contains("Błędne zlecenie", _app.Post("WorkOrderIssue/Orders?documentType=ZPZ", "DocumentType", "ZPZ", "WorkOrderId", "0", "submitBtn", "Dalej"));
        }

        [Fact]
        public void StepsCheckTheScannedOrder()
        {
            // Each check is hit on its own step: unknown order id, an order of another type, an
            // empty lot, a zero quantity, and an empty id on the usage screen. A ZP order is
            // refused by the set screen, and the sub-product screen refuses it because it has no
            // sub-products.
            var set = _data.NewOrder("ZPZ", 3);
            Assert.Contains("Błędne zlecenie", _app.Post("WorkOrderIssue/Create", "DocumentType", "ZPZ", "CurrentStep", "1", "WorkOrderId", "999999", "submit", "Dalej"));
            Assert.Contains("Niepoprawna definicja zlecenia " + set.Shortcut, _app.Post("WorkOrderIssue/Create", "DocumentType", "ZPN", "CurrentStep", "1", "WorkOrderId", set.Id.ToString(), "submit", "Dalej"));
            Assert.Contains("Nie wprowadzono partii", _app.Post("WorkOrderIssue/Create", "DocumentType", "ZPZ", "CurrentStep", "2", "WorkOrderId", set.Id.ToString(), "IssueDescription", "", "submit", "Dalej"));
            Assert.Contains("Ilość musi być większa od 0", _app.Post("WorkOrderIssue/Create", "DocumentType", "ZPZ", "CurrentStep", "3", "WorkOrderId", set.Id.ToString(), "IssueDescription", "Z-9", "IssueQty", "0", "submit", "Dalej"));
            Assert.Contains("Błędne zlecenie", _app.Post("WorkOrderIssue/Issue", "DocumentType", "ZPZ", "Type", "Usage", "CurrentStep", "1", "WorkOrderId", "", "submit", "Dalej"));
            var product = _data.NewOrder("ZP", 3);
            Assert.Contains("Niepoprawna definicja zlecenia " + product.Shortcut, _app.Post("WorkOrderIssue/SetIssue", "CurrentStep", "1", "WorkOrderId", product.Id.ToString(), "submit", "Dalej"));
            Assert.Contains("W zleceniu nie występują półwyroby", _app.Post("WorkOrderIssue/SubProduct", "CurrentStep", "1", "WorkOrderId", product.Id.ToString(), "submitBtn", "Dalej"));
        }
    
        /// <summary>A package of the order's product made from a sub-product lot (as SubProduct makes them).</summary>
        private Package NewPackage(WorkOrder order, string shortcut, decimal quantity, string subLot)
        {
            // One item of the FARBA article from the sub-product lot, with a quantity equal to the
            // package's, cast to double for the item.
            var package = new Package(PackageType.Box) { Shortcut = shortcut, WorkOrderLine = order.WorkOrderLine, Quantity = quantity };
            package.Items.Add(new PackageItem { Article = _data.Item.Article, LotShortcut = subLot, Quantity = (double)quantity });
            return WorkOrderIssueFixture.Saved(package);
        }

        [Fact]
        public void PalletLabelsOfAPackageArePrintedUnderItsNewShortcut()
        {
            // ZP order of 50 with package P-9 of 20 made from lot N-9; an order without packages
            // is told to generate lots before printing labels.
            var order = _data.NewOrder("ZP", 50);
            var package = NewPackage(order, "P-9", 20, "N-9");
            var id = order.Id.ToString();
            _data.Printed("Zebra1");

            Assert.Contains("Aby wydrukować etykiety wygeneruj wcześniej partie", _app.Post("WorkOrderIssue/SelectWorkOrder", "WorkOrderId", _data.NewOrder("ZP", 5).Id.ToString(), "CurrentStep", "1", "submitBtn", "Dalej"));
            var packages = _app.Post("WorkOrderIssue/SelectWorkOrder", "WorkOrderId", id, "CurrentStep", "1", "submitBtn", "Dalej");
            Assert.Contains("P-9", packages);
            // Choosing the package redirects to SubLotQuantity; the pallet button with a new
            // shortcut goes on to PrintSubLot.
            _app.Post("WorkOrderIssue/ChoosePackage?workOrderId=" + id, "WorkOrderId", id, "CurrentStep", "2", "CurrentPackageId", package.Id.ToString(), "submitBtn", "Dalej");
            Assert.EndsWith("/WorkOrderIssue/SubLotQuantity", _app.LastUri.AbsolutePath);
            // a pallet is 5 boxes
            var last = _app.Post(_app.LastUri.PathAndQuery, "WorkOrderId", id, "CurrentStep", "3", "CurrentPackageId", package.Id.ToString(), "NewShortcut", "P-9A", "submitBtn", "Paleta");
            Assert.EndsWith("/WorkOrderIssue/PrintSubLot", _app.LastUri.AbsolutePath);
            Assert.Contains("P-9A", last);
            // Printing 5 labels returns to the order selection, renames the package to P-9A,
            // records 5 printed labels and prints one GS1 job with the new shortcut.
            _app.Post(_app.LastUri.PathAndQuery, "WorkOrderId", id, "CurrentStep", "4", "CurrentPackageId", package.Id.ToString(), "NewShortcut", "P-9A", "LabelQty", "5", "submitBtn", "Drukuj");

            Assert.EndsWith("/WorkOrderIssue/SelectWorkOrder", _app.LastUri.AbsolutePath);
            FeaturesChanged();
            package = DbObject<Package>.Get(package.Id);
            Assert.Equal("P-9A", package.Shortcut);
            Assert.Equal(5, package.Features["PrintedLabelQty"].GetValue<int>());
            var printed = _data.Printed("Zebra1").Single();
            Assert.Contains("Raport: EtykietaMesGS1", printed);
            Assert.Contains("P-9A", printed);
        }

        [Fact]
        public void SetLabelsArePrintedForALotOfTheProductionStore()
        {
            // Set order of 5, and lot S-1 of 3 pieces received into PR.
            var order = _data.NewOrder("ZPZ", 5);
            _data.Receive(_data.Item, "S-1", 3, "PR");
            var id = order.Id.ToString();
            _data.Printed("Zebra1");

            // Step 1 redirects to lot input; an empty lot is refused, and S-1 with 2 labels goes
            // on to PrintLotLabel.
            _app.Post("WorkOrderIssue/PrintSetLabel?documentType=ZPZ", "WorkOrderId", id, "DocumentType", "ZPZ", "CurrentStep", "1", "submitBtn", "Dalej");
            Assert.EndsWith("/WorkOrderIssue/InputLot", _app.LastUri.AbsolutePath);
            var input = _app.LastUri.PathAndQuery;
            Assert.Contains("Nie podano partii", _app.Post(input, "WorkOrderId", id, "DocumentType", "ZPZ", "CurrentStep", "2", "Lot", "", "LabelQty", "2", "submitBtn", "Dalej"));
            var print = _app.Post(input, "WorkOrderId", id, "DocumentType", "ZPZ", "CurrentStep", "2", "Lot", "S-1", "LabelQty", "2", "submitBtn", "Dalej");
            Assert.EndsWith("/WorkOrderIssue/PrintLotLabel", _app.LastUri.AbsolutePath);
            Assert.Contains("S-1", print);
            // Printing returns to the set-label start and produces one job from the lot-group set
            // template with prLabelQty 2; the unknown lot BRAK is refused with a message.
            _app.Post(_app.LastUri.PathAndQuery, "WorkOrderId", id, "DocumentType", "ZPZ", "CurrentStep", "4", "Lot", "S-1", "LabelQty", "2", "submitBtn", "Drukuj");

            Assert.EndsWith("/WorkOrderIssue/PrintSetLabel", _app.LastUri.AbsolutePath);
            var printed = _data.Printed("Zebra1").Single();
            Assert.Contains("Raport: EtykietaMesZestaw", printed);
            Assert.Contains("Parametr prLabelQty = 2", printed);
            Assert.Contains("S-1", printed);
            Assert.Contains("Nie znaleziono partii BRAK", _app.Post("WorkOrderIssue/PrintLotLabel", "WorkOrderId", id, "DocumentType", "ZPZ", "CurrentStep", "4", "Lot", "BRAK", "LabelQty", "2", "submitBtn", "Drukuj"));
        }

        [Fact]
        public void OutputIsRegisteredOnTheChosenTemplateLot()
        {
            // ZPN order of 10 with package N-1 of 10 made from lot B-1.
            var order = _data.NewOrder("ZPN", 10);
            var package = NewPackage(order, "N-1", 10, "B-1");
            var id = order.Id.ToString();

            // Step 1 redirects to template lot choice, then to SaveTemplateLot; a quantity of 0 is
            // refused there.
            _app.Post("WorkOrderIssue/TemplateIssue?documentType=ZPN", "WorkOrderId", id, "DocumentType", "ZPN", "CurrentStep", "1", "submitBtn", "Dalej");
            Assert.EndsWith("/WorkOrderIssue/ChooseTemplateLot", _app.LastUri.AbsolutePath);
            _app.Post(_app.LastUri.PathAndQuery, "WorkOrderId", id, "DocumentType", "ZPN", "CurrentStep", "1", "CurrentPackageId", package.Id.ToString(), "submitBtn", "Dalej");
            Assert.EndsWith("/WorkOrderIssue/SaveTemplateLot", _app.LastUri.AbsolutePath);
            var save = _app.LastUri.PathAndQuery;
            Assert.Contains("Ilość musi być większa od 0", _app.Post(save, "WorkOrderId", id, "DocumentType", "ZPN", "CurrentStep", "2", "CurrentPackageId", package.Id.ToString(), "IssueQty", "0", "submitBtn", "Zapisz"));
            _app.Post(save, "WorkOrderId", id, "DocumentType", "ZPN", "CurrentStep", "2", "CurrentPackageId", package.Id.ToString(), "IssueQty", "4", "submitBtn", "Zapisz");

            // Saving 4 returns to the submenu and registers output under the package shortcut N-1
            // (not the sub-lot B-1), into MG, with a PZ document.
            Assert.EndsWith("/Home/Submenu", _app.LastUri.AbsolutePath);
            var issue = DbObject<WorkOrderIssue>.Where(i => i.WorkOrderId == order.Id).Load().Single();
            Assert.Equal(4m, issue.IssueQty);
            Assert.Equal("N-1", issue.Lot);
            Assert.Equal("MG", issue.Store.Shortcut);
            Assert.Equal("PZ", issue.HMDocument.Name);
        }
    
        [Fact]
        public void OutputOfAProductClosesItsLotAfterTwoQuestions()
        {
            // ZP order of 100; lot L-P of 60 received into MG; package P-2 of 50 made from it.
            var order = _data.NewOrder("ZP", 100);
            _data.Receive(_data.Item, "L-P", 60);
            var package = NewPackage(order, "P-2", 50, "L-P");
            var id = order.Id.ToString();

            Assert.Contains("Podaj ilość", _app.Post("WorkOrderIssue/ChooseIssuedPart", "WorkOrderId", id, "Lot[P-2].IsChoosed", "true", "submitBtn", "Wybierz"));
            // For ZP the quantity step goes straight to the summary, with no label-count step as
            // in ZPZ.
            Assert.Contains("Zapisz lub cofnij i zmień", _app.Post("WorkOrderIssue/Create", "DocumentType", "ZP", "CurrentStep", "3", "WorkOrderId", id, "IssueDescription", "P-2", "IssueQty", "30", "submit", "Dalej"));
            // Saving asks whether to close lot P-2; Tak with ConfirmQuestionStep 2 shows a final
            // warning, and Tak with step 3 saves.
            Assert.Contains("Czy zakończyć partię P-2?", _app.Post("WorkOrderIssue/Create", "DocumentType", "ZP", "CurrentStep", "5", "WorkOrderId", id, "IssueDescription", "P-2", "IssueQty", "30", "submit", "Zapisz"));
            Assert.Contains("UWAGA, po tym kroku nie będzie można nic dorejestrować do tej partii. Czy na pewno?", _app.Post("WorkOrderIssue/Create", "DocumentType", "ZP", "CurrentStep", "5", "WorkOrderId", id, "IssueDescription", "P-2", "IssueQty", "30", "ConfirmQuestionStep", "2", "submit", "Tak"));
            var saved = _app.Post("WorkOrderIssue/Create", "DocumentType", "ZP", "CurrentStep", "5", "WorkOrderId", id, "IssueDescription", "P-2", "IssueQty", "30", "ConfirmQuestionStep", "3", "submit", "Tak");

            Assert.Contains("Zeskanuj kod zlecenia", saved);
            // The output of 30 is registered under lot P-2, into MG, with a PZ document.
            var issue = DbObject<WorkOrderIssue>.Where(i => i.WorkOrderId == order.Id).Load().Single();
            Assert.Equal(30m, issue.IssueQty);
            Assert.Equal("P-2", issue.Lot);
            Assert.Equal("MG", issue.Store.Shortcut);
            Assert.Equal("PZ", issue.HMDocument.Name);
            FeaturesChanged();
            package = DbObject<Package>.Get(package.Id);
            // The package is marked closed with its issued quantity of 30, and the order's custom
            // state becomes the one named "W kontroli".
            Assert.True(package.Features["Zakonczona"].GetValue<bool>());
            Assert.Equal(30, package.Features["IssueQty"].GetValue<int>());
            Assert.Equal("W kontroli", DbObject<WorkOrder>.Get(order.Id).WorkOrderCustomState.Name);
            // a closed lot is not offered again
            Assert.DoesNotContain("Lot[P-2]", _app.Get("WorkOrderIssue/ChooseIssuedPart?WorkOrderId=" + id));
        }
    }
}
