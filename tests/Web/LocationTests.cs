/*
 * Tests for the location, stocktaking and order pages of a terminal app, run against a real
 * database. LocationApp is an xUnit class fixture that is built once for the class. It saves a
 * device config and a device, adds ERP rows in an enova session, sets the document definitions in
 * Settings, saves an order-to-issue relation and two locations, and signs in a user. Every test
 * shares that fixture and database, so each receives its own lot shortcut to keep the quantities
 * it checks apart from other tests. Multi-step pages are driven by posting CurrentStep with the
 * fields gathered so far. Each test checks the page text first and then the stock or documents
 * saved in the database.
 */
using System;
using System.Linq;
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Models;
using Lorvirix.Manufacture.Business;
using Worm;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;
using Xunit;
using Settings = Logistyka.Web.Settings;
using Location = Lorvirix.Manufacture.Location.Location;
using Stock = Lorvirix.Manufacture.Location.Stock;
using HMDocument = Lorvirix.Manufacture.Business.HMDocument;
using Device = Logistyka.Web.Models.Device;
using User = Lorvirix.Manufacture.Business.User;
using Modules = Logistyka.Web.Modules;

namespace Tests.Web
{
    /// <summary>
    /// The started app on the database "web_location" with a terminal of the store MG, a user with
    /// all rights signed in, and locations A1, B1 of that store.
    /// </summary>
    public sealed class LocationApp : IDisposable
    {
        public WebApp App { get; }
        /// <summary>
        /// Locations A1 and B1 of the store MG. Tests place lots on them and read the quantities
        /// back with Qty.
        /// </summary>
        public Location A { get; }
        public Location B { get; }

        public LocationApp()
        {
            // The app is created before the try so the catch can dispose it. If the constructor
            // throws, no fixture instance exists, so Dispose would never be called.
            App = new WebApp("web_location", 5205);
            try
            {
                // AllowedModules is a flag set that combines Location and Document with a bitwise
                // OR.
                var config = new DeviceConfig("T1") { Store = Store.Get("MG"), AllowedModules = Modules.Location | Modules.Document };
                Assert.True(config.Save().Succeed);
                // The config is saved first so that its Id exists before the device refers to it
                // through ConfigId.
                Assert.True(new Device("127.0.0.1") { ConfigId = config.Id }.Save().Succeed);
                // the store of rejected goods (broken parts) and the document definitions of the jobs
                using (var session = EnovaLoader.CreateSession())
                {
                    // The rows added in this transaction persist only after t.Commit() and then
                    // session.Save(), in that order.
                    using (var t = session.Logout(true))
                    {
                        MagazynyModule.GetInstance(session).Magazyny.AddRow(new Magazyn { Symbol = "ODR", Nazwa = "Odrzucone" });
                        HandelModule.GetInstance(session).DefDokHandlowych.AddRow(new DefDokHandlowego { Symbol = "ZO", Nazwa = "Zamówienie odbiorcy", Kategoria = 302 });
                        var towary = TowaryModule.GetInstance(session);
                        // The LAKIER article uses the unit looked up from the ERP's unit table.
                        towary.Towary.AddRow(new Towar { Kod = "LAKIER", Nazwa = "Lakier", Jednostka = towary.Jednostki["szt"], Typ = TypTowaru.Towar });
                        t.Commit();
                    }
                    session.Save();
                }
                // Settings chooses which document definition each operation issues. WZ serves both
                // the minus correction and the issue to an order.
                Settings.MMToOrderDocumentDef = DocumentDef.Get("MM");
                Settings.LocationInPlusDocumentDef = DocumentDef.Get("PZ");
                Settings.LocationInMinusDocumentDef = DocumentDef.Get("WZ");
                Settings.IssueToOrderDocumentDef = DocumentDef.Get("WZ");
                // the relation of an order (ZO) to its issue (WZ), as the ERP's company holds it
                LocationTests.Saved(new ChildRelationDef { RelationDefId = RelationDef.All().Load().First().Id, ParentDefinitionId = DocumentDef.Get("ZO").Id, ChildDefinitionId = DocumentDef.Get("WZ").Id });
                A = LocationTests.Saved(new Location { Shortcut = "A1", Store = Store.Get("MG") });
                B = LocationTests.Saved(new Location { Shortcut = "B1", Store = Store.Get("MG") });
                // Sign-in comes last, so later requests from every test run as this user.
                App.SignIn(App.CreateUser("magazynier"));
            }
            catch
            {
                App.Dispose();
                // The bare throw rethrows the original exception with its stack trace once the app
                // has been disposed.
                throw;
            }
        }

        public void Dispose()
        {
            App.Dispose();
        }
    }

    [Collection("Worm")]
    public sealed class LocationTests : IClassFixture<LocationApp>
    {
        private readonly WebApp _app;
        private readonly Location _a, _b;
        /// <summary>
        /// Looks up the FARBA article on each access. Tests post its Id as the ArticleId text
        /// field.
        /// </summary>
        private static int Farba => Article.Get("FARBA").Id;

        public LocationTests(LocationApp fixture)
        {
            _app = fixture.App;
            _a = fixture.A;
            _b = fixture.B;
        }

        /// <summary>
        /// Asserts that Save succeeded, using the save result's text as the failure message. It
        /// returns the same object, so it can be used inline as at the Location lines of the
        /// fixture.
        /// </summary>
        internal static T Saved<T>(T dbObject) where T : DbObject
        {
            var result = dbObject.Save();
            Assert.True(result.Succeed, result.ToString());
            return dbObject;
        }

        /// <summary>A receipt (PZ) of FARBA into the store MG in a new lot.</summary>
        private static LotGroup Receive(string lot, double quantity)
        {
            // Saves a one-line PZ into MG, creating the lot if needed. It then returns the lot
            // re-read by shortcut and article.
            var doc = new StoreDocument
            {
                Date = DateTime.Today, OperationDate = DateTime.Today, DocumentDef = DocumentDef.Get("PZ"),
                Store = Store.Get("MG"), Contractor = Contractor.Get("ACME"), Description = "test " + lot
            };
            doc.Lines.Add(new StoreDocumentLine
            {
                Article = Article.Get("FARBA"), Quantity = quantity, Um = "szt", Price = new CurrencyValue(1m),
                LotGroup = LotGroup.GetOrCreate(lot, Article.Get("FARBA"))
            });
            var result = doc.Save();
            Assert.True(result.Succeed, result.ToString());
            return LotGroup.Get(lot, Article.Get("FARBA"));
        }

        /// <summary>A customer order (ZO) of the article from ACME, in the buffer.</summary>
        private static int NewOrder(string article, double quantity)
        {
            var order = new StoreDocument
            {
                Date = DateTime.Today, OperationDate = DateTime.Today, DocumentDef = DocumentDef.Get("ZO"),
                Store = Store.Get("MG"), Contractor = Contractor.Get("ACME"), Description = "zamówienie"
            };
            order.Lines.Add(new StoreDocumentLine { Article = Article.Get(article), Quantity = quantity, Um = "szt", Price = new CurrencyValue(2m) });
            // SaveToBuffer's result carries the new document's id in Data, which is cast to int
            // and used as the order id.
            var saved = order.SaveToBuffer();
            Assert.True(saved.Succeed, saved.ToString());
            return (int)saved.Data;
        }

        private static double Qty(Location location, string lot)
        {
            // Returns 0 when the location holds no stock row for the lot, so an empty location
            // reads as zero instead of failing.
            return Stock.Get(location, LotGroup.Get(lot, Article.Get("FARBA")))?.Quantity ?? 0;
        }

        [Fact]
        public void PutsMovesAndMovesLifoALot()
        {
            // The trace runs as follows. Receive 10 and put 6 on A1, giving A1=6. Move 4 to B1,
            // giving A1=2 and B1=4. Move 3 back from B1 by LIFO, giving A1=5 and B1=1.
            Receive("L-ADD", 10);
            Assert.Contains("Zeskanuj kod partii", _app.Get("Location/Add") + _app.Get("Location/Move"));
            Assert.Contains("Zeskanuj kod lokalizacji źródłowej", _app.Get("Location/MoveLifo"));
            var page = _app.Post("Location/Add", "CurrentStep", "1", "LotShortcut", "L-ADD", "submit", "Dalej");
            Assert.Contains("Podaj ilość", page);
            // The quantity field is prefilled with 10, the lot's whole received quantity, because
            // none of it is placed yet.
            Assert.Contains("value=\"10\"", page);
            page = _app.Post("Location/Add", "CurrentStep", "3", "LotShortcut", "L-ADD", "ArticleId", Farba.ToString(), "Quantity", "6", "submit", "Dalej");
            Assert.Contains("Zeskanuj kod lokalizacji docelowej", page);
            // In the Add flow the scanned location is posted as SourceId, and the page shows it as
            // the target.
            page = _app.Post("Location/Add", "CurrentStep", "4", "LotShortcut", "L-ADD", "ArticleId", Farba.ToString(), "Quantity", "6", "SourceId", _a.Id.ToString(), "submit", "Dalej");
            Assert.Contains("Lokalizacja docelowa: A1", page);
            // Zapisz saves the placement and redirects back to a fresh Location/Add.
            _app.Post("Location/Add", "CurrentStep", "5", "LotShortcut", "L-ADD", "ArticleId", Farba.ToString(), "Quantity", "6", "SourceId", _a.Id.ToString(), "submit", "Zapisz");
            Assert.EndsWith("/Location/Add", _app.LastUri.AbsolutePath);
            Assert.Equal(6, Qty(_a, "L-ADD"));

            page = _app.Post("Location/Move", "CurrentStep", "3", "LotShortcut", "L-ADD", "ArticleId", Farba.ToString(), "SourceId", _a.Id.ToString(), "submit", "Dalej");
            // The quantity is prefilled with the 6 that A1 holds of the lot.
            Assert.Contains("value=\"6\"", page);
            page = _app.Post("Location/Move", "CurrentStep", "5", "LotShortcut", "L-ADD", "ArticleId", Farba.ToString(), "SourceId", _a.Id.ToString(), "Quantity", "4", "TargetId", _b.Id.ToString(), "submit", "Dalej");
            Assert.Contains("Lokalizacja docelowa: B1", page);
            _app.Post("Location/Move", "CurrentStep", "6", "LotShortcut", "L-ADD", "ArticleId", Farba.ToString(), "SourceId", _a.Id.ToString(), "Quantity", "4", "TargetId", _b.Id.ToString(), "submit", "Zapisz");
            Assert.Equal(2, Qty(_a, "L-ADD"));
            Assert.Equal(4, Qty(_b, "L-ADD"));

            // LIFO from B1: the lot chosen from the list, three of its four go back to A1
            page = _app.Post("Location/MoveLifo", "CurrentStep", "1", "SourceId", _b.Id.ToString(), "submit", "Dalej");
            Assert.Contains("Wybierz partię", page);
            // The stock row of the lot on B1 is what ChooseLot receives as stockId, standing in
            // for a pick from the list.
            var stockId = Stock.Get(_b, LotGroup.Get("L-ADD", Article.Get("FARBA"))).Id;
            page = _app.Get($"Location/ChooseLot?currentStep=2&sourceId={_b.Id}&stockId={stockId}");
            Assert.Contains("Podaj ilość", page);
            _app.Post("Location/MoveLifo", "CurrentStep", "3", "SourceId", _b.Id.ToString(), "StockId", stockId.ToString(), "Quantity", "3", "submit", "Dalej");
            _app.Post("Location/MoveLifo", "CurrentStep", "4", "SourceId", _b.Id.ToString(), "StockId", stockId.ToString(), "Quantity", "3", "TargetId", _a.Id.ToString(), "submit", "Dalej");
            page = _app.Post("Location/MoveLifo", "CurrentStep", "5", "SourceId", _b.Id.ToString(), "StockId", stockId.ToString(), "Quantity", "3", "TargetId", _a.Id.ToString(), "submit", "Zapisz");
            // The page is passed as the assertion message, so a failed redirect shows what was
            // rendered instead.
            Assert.True(_app.LastUri.AbsolutePath.EndsWith("/Location/MoveLifo"), page);
            Assert.Equal(5, Qty(_a, "L-ADD"));
            Assert.Equal(1, Qty(_b, "L-ADD"));
        }

        [Fact]
        public void RegistersABrokenPartWithItsDocument()
        {
            Receive("L-BRK", 5);
            Assert.Contains("Zeskanuj kod partii", _app.Get("Location/BrokenPart"));
            // A null source moves the lot from the unplaced store stock onto A1. The SYSTEM row in
            // ShowsLocationInfo confirms this reading.
            Assert.True(Location.Move(null, _a, LotGroup.Get("L-BRK", Article.Get("FARBA")), 5).Succeed);
            var page = _app.Post("Location/BrokenPart", "CurrentStep", "3", "LotShortcut", "L-BRK", "ArticleId", Farba.ToString(), "SourceId", _a.Id.ToString(), "submit", "Dalej");
            Assert.Contains("Podaj ilość uszkodzonych", page);
            // A negative quantity is refused at the quantity step.
            Assert.Contains("Ilość musi być większa od 0", _app.Post("Location/BrokenPart", "CurrentStep", "4", "LotShortcut", "L-BRK",
                "ArticleId", Farba.ToString(), "SourceId", _a.Id.ToString(), "Quantity", "-2", "submit", "Dalej"));
            page = _app.Post("Location/BrokenPart", "CurrentStep", "5", "LotShortcut", "L-BRK", "ArticleId", Farba.ToString(), "SourceId", _a.Id.ToString(), "Quantity", "2", "submit", "Zapisz");

            // After saving a broken part the app returns to the menu page, not to the BrokenPart
            // form.
            Assert.True(page.Contains("<h2>Menu</h2>"), page);
            // 5 placed on A1 minus 2 broken leaves 3.
            Assert.Equal(3, Qty(_a, "L-BRK"));
            var doc = DbObject<HMDocument>.Where(d => d.Description == "uszkodzone").Load().Single();
            Assert.Equal(2, doc.Lines.Single().Quantity);
            // A non-zero ForeignId shows that the local document was also written to the ERP.
            Assert.NotEqual(DbObject.ZeroId, doc.ForeignId);
        }

        [Fact]
        public void ShowsLocationInfo()
        {
            Receive("L-INF", 7);
            Receive("L-IN2", 5);
            Assert.True(Location.Move(null, _b, LotGroup.Get("L-INF", Article.Get("FARBA")), 3).Succeed);
            Assert.True(Location.Move(null, _a, LotGroup.Get("L-IN2", Article.Get("FARBA")), 5).Succeed);

            Assert.Contains("Zeskanuj kod lokalizacji", _app.Get("Location/Info"));
            Assert.Contains("Zeskanuj kod partii", _app.Get("Location/PartInfo"));
            // The location id is posted both as the chosen location and as the scanned code.
            var info = _app.Post("Location/Info", "locationId", _b.Id.ToString(), "scanedCode", _b.Id.ToString());

            Assert.Contains("Lokalizacja B1", info);
            Assert.Contains("<td>L-INF</td><td>FARBA Farba proszkowa</td><td>3</td>", info);

            // part info: the quantity per location and the rest of the store not placed on any
            info = _app.Post("Location/PartInfo", "LotShortcut", "L-INF", "submit", "Dalej");
            Assert.Contains("Partia L-INF: FARBA", info);
            // The SYSTEM row is the unplaced rest of the lot: 7 received minus 3 on B1 gives 4.
            Assert.Contains("<tr><td>SYSTEM</td><td>4</td></tr>", info);
            Assert.Contains("<tr><td>B1</td><td>3</td></tr>", info);
            info = _app.Post("Location/PartInfo", "LotShortcut", "L-IN2", "submit", "Dalej");
            Assert.Contains("<tr><td>A1</td><td>5</td></tr>", info);
            // L-IN2 is fully placed, with all 5 on A1, so no SYSTEM row is shown.
            Assert.DoesNotContain("SYSTEM", info);
        }

        [Fact]
        public void CountsALotAcrossLocationsInCookies()
        {
            Receive("L-STK", 10);
            Assert.True(Location.Move(null, _a, LotGroup.Get("L-STK", Article.Get("FARBA")), 6).Succeed);

            Assert.Contains("Zeskanuj kod partii", _app.Get("Stocktaking/Scan"));
            var page = _app.Post("Stocktaking/Scan", "LotShortcut", "L-STK", "submit", "Potwierdź");
            Assert.Contains("Wybierz produkt i przejdź dalej", page);
            page = _app.Post("Stocktaking/Scan", "LotShortcut", "L-STK", "ArticleId", Farba.ToString(), "submit", "Dalej");
            Assert.Contains("Inwentaryzacja partii L-STK", page);
            Assert.Contains("Zeskanuj kod lokalizacji", page);
            // This local function builds the name/value pairs for one stocktaking reading at a
            // given step.
            string[] Reading(string step, string location, string quantity) => new[]
                { "lotShortcut", "L-STK", "articleId", Farba.ToString(), "currentStep", step, "locationId", location, "quantity", quantity, "submit", "Dalej" };
            // Step 1 with a location asks for its quantity; step 2 records the count.
            Assert.Contains("Podaj ilość", _app.Post("Stocktaking/Details", Reading("1", _a.Id.ToString(), "0")));
            page = _app.Post("Stocktaking/Details", Reading("2", _a.Id.ToString(), "5"));
            Assert.Contains("Zeskanuj kod lokalizacji", page);

            // the reading is kept in a cookie: the list shows it, and the location is not read twice
            page = _app.Get($"Stocktaking/Details?lotShortcut=L-STK&articleId={Farba}");
            Assert.Contains("<td>A1</td><td>5</td>", page);
            // Scanning A1 a second time is refused because a reading for it already exists.
            Assert.Contains("Lokalizacja już odczytana", _app.Post("Stocktaking/Details", Reading("1", _a.Id.ToString(), "0")));
            Assert.Contains("Błędny kod lokalizacji", _app.Post("Stocktaking/Details", Reading("1", "", "")));
            Assert.Contains("Brak dostawy / nie wystawiony dokument PW", _app.Post("Stocktaking/Scan", "LotShortcut", "NIEMA", "submit", "Potwierdź"));

            // 5 on A1 and 3 on B1 of the 10 in the store: "Zapisz" issues the 2 missing and places the lot as read
            _app.Post("Stocktaking/Details", Reading("2", _b.Id.ToString(), "3"));
            // The store holds 10 and the readings total 5+3=8, so Zapisz issues the 2 missing on a
            // WZ line of the lot. It then places 5 on A1 and 3 on B1.
            _app.Post("Stocktaking/Details", "lotShortcut", "L-STK", "articleId", Farba.ToString(), "currentStep", "1", "submit", "Zapisz");
            Assert.EndsWith("/Stocktaking/Scan", _app.LastUri.AbsolutePath);
            var lot = DbObject<HMDocumentLot>.Where(l => l.Lot == "L-STK").Load().Single();
            Assert.Equal(2, lot.Quantity);
            Assert.Equal("WZ", lot.DocumentLine.Document.Name);
            // The ERP document is reached through the ForeignId of the local document that holds
            // the lot line.
            var erpLine = DbObject<StoreDocument>.Get(lot.DocumentLine.Document.ForeignId).Lines.Single();
            Assert.Equal("L-STK", erpLine.LotGroup.Shortcut);
            Assert.Equal(2, erpLine.Quantity);
            Assert.Equal(5, Qty(_a, "L-STK"));
            Assert.Equal(3, Qty(_b, "L-STK"));
        }

        [Fact]
        public void PicksAnOrderFromTheLotsOnLocations()
        {
            Receive("L-ORD", 6);
            Receive("L-OR2", 3);
            Assert.True(Location.Move(null, _a, LotGroup.Get("L-ORD", Article.Get("FARBA")), 4).Succeed);
            Assert.True(Location.Move(null, _b, LotGroup.Get("L-OR2", Article.Get("FARBA")), 3).Succeed);
            // The order is for 4 FARBA. L-ORD has 4 on A1 and 2 unplaced; L-OR2 has all 3 on B1.
            var id = NewOrder("FARBA", 4);
            var orderId = id.ToString();

            Assert.Contains("Zeskanuj kod zamówienia klienta", _app.Get("Order/ScanIssue"));
            Assert.Contains("Zamówienie o Id='999' nie istnieje", _app.Post("Order/Scan", "orderId", "999"));
            var page = _app.Post("Order/Scan", "orderId", orderId);
            Assert.Contains("Wydanie zamówienia", page);
            Assert.Contains("FARBA", page);
            // This is the id of the order's only line, used by every pick below.
            var lineId = DbObject<SalesOrderDocumentLine>.Get(l => l.DocumentId == id).Id.ToString();
            Assert.Contains("<td>A1</td><td>L-ORD</td><td>4</td>", _app.Get("Order/ChooseParties?lineId=" + lineId));
            // Confirming the issue before any lot is picked is refused.
            Assert.Contains("Żadna pozycja nie została wybrana.", _app.Post("Order/Details", "orderId", orderId, "submit", "Potwierdź"));
            string[] Pick(string step, string lot, string location, string quantity) => new[]
                { "lineId", lineId, "currentStep", step, "lotShortcut", lot, "locationId", location, "takenQty", quantity };
            Assert.Contains("Błędny nr partii", _app.Post("Order/ChooseParties", Pick("1", "NIEMA", "", "")));

            // L-ORD lies on A1 and unplaced in the store: its location is scanned, and no more than A1 holds is taken
            Assert.Contains("Zeskanuj kod lokalizacji", _app.Post("Order/ChooseParties", Pick("1", "L-ORD", "", "")));
            Assert.Contains("Podaj ilość do spakowania", _app.Post("Order/ChooseParties", Pick("2", "L-ORD", _a.Id.ToString(), "")));
            // Asking for 5 is refused because A1 holds only 4 of L-ORD.
            Assert.Contains("Ilość większa niż ilość w lokalizacji", _app.Post("Order/ChooseParties", Pick("3", "L-ORD", _a.Id.ToString(), "5")));
            // Taking 3 of the 4 ordered leaves 1 to pack.
            Assert.Contains("Do spakowania: 1", _app.Post("Order/ChooseParties", Pick("3", "L-ORD", _a.Id.ToString(), "3")));
            // L-OR2 lies on B1 alone, which is taken without a scan
            Assert.Contains("Lokalizacja: B1", _app.Post("Order/ChooseParties", Pick("1", "L-OR2", "", "")));
            // Taking the last 1 completes the line, and the app redirects back to the order's
            // details.
            page = _app.Post("Order/ChooseParties", Pick("3", "L-OR2", _b.Id.ToString(), "1"));
            Assert.EndsWith("/Order/Details", _app.LastUri.AbsolutePath);
            Assert.Contains("Wydanie zamówienia", page);

            page = _app.Post("Order/Details", "orderId", orderId, "submit", "Potwierdź");
            // Confirming redirects to the root page, and the WZ is saved.
            Assert.True(_app.LastUri.AbsolutePath == "/", page);
            var wz = DbObject<StoreDocument>.Get(DbObject<HMDocumentLot>.Where(l => l.Lot == "L-OR2").Load().Single().DocumentLine.Document.ForeignId);
            // The WZ lines follow the order of the picks: 3 from L-ORD, then 1 from L-OR2.
            Assert.Equal(new[] { "L-ORD 3", "L-OR2 1" }, wz.Lines.Select(l => l.LotGroup.Shortcut + " " + l.Quantity));
            // The issue is linked to the order as its parent through the ZO-to-WZ relation saved
            // in the fixture.
            Assert.Contains(DocumentRelation.GetParentRelations(wz), r => r.ParentId == id);
            // A1 keeps 4-3=1 of L-ORD and B1 keeps 3-1=2 of L-OR2.
            Assert.Equal(1, Qty(_a, "L-ORD"));
            Assert.Equal(2, Qty(_b, "L-OR2"));
            Assert.Contains("Rezerwacja zamówienia", _app.Get("Order/ScanReservation") + _app.Get("Order/Details?orderId=" + orderId));
            // The GET of Order/ScanOwn comes first because the same Order/Scan post then answers
            // with the own-order check instead of the issue page. The scan mode is therefore
            // carried between requests.
            _app.Get("Order/ScanOwn");
            Assert.Contains("Kod kontrahenta na zamówieniu własnym powinien zaczynać się od", _app.Post("Order/Scan", "orderId", orderId));
            Assert.Contains("Zeskanuj kod zlecenia", _app.Get("Order/ScanMmPwt"));
        }

        [Fact]
        public void ChecksCodesAndQuantities()
        {
            Receive("L-ERR", 4);
            // Error messages repeat the rejected code, so the scan can be checked on the terminal.
            Assert.Contains("Błędny nr partii 'NIEMA'", _app.Post("Location/Add", "CurrentStep", "1", "LotShortcut", "NIEMA", "submit", "Dalej"));
            // 5 is more than the 4 received in L-ERR, none of which is placed yet.
            Assert.Contains("Ilość musi być większa od 0 i niewiększa niż pozostała ilość w partii",
                _app.Post("Location/Add", "CurrentStep", "3", "LotShortcut", "L-ERR", "ArticleId", Farba.ToString(), "Quantity", "5", "submit", "Dalej"));
            Assert.Contains("Błędny kod lokalizacji '999'",
                _app.Post("Location/Add", "CurrentStep", "4", "LotShortcut", "L-ERR", "ArticleId", Farba.ToString(), "Quantity", "4", "SourceId", "999", "ScanedCode", "999", "submit", "Dalej"));
            // A1 holds none of L-ERR, so the Move cannot start from it.
            Assert.Contains("Lokalizacja nie zawiera partii",
                _app.Post("Location/Move", "CurrentStep", "3", "LotShortcut", "L-ERR", "ArticleId", Farba.ToString(), "SourceId", _a.Id.ToString(), "submit", "Dalej"));
            Assert.Contains("Błędny kod lokalizacji: 999", _app.Post("Location/Info", "locationId", "999", "scanedCode", "999"));
            Assert.Contains("Błędny kod partii: NIEMA", _app.Post("Location/PartInfo", "LotShortcut", "NIEMA", "submit", "Dalej"));
        }
    }
}
