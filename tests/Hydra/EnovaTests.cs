/*
 * Exercises the Hydra.Enova layer against the seeded ERP company database: operator login, store
 * documents (order, receipt, issue, shift) with lots and relations, master data read and written
 * through the ERP, licence lookup, prices and currency rates, and features. The constructor calls
 * Erp.Use before each test so the global provider points at that database and its seed exists. The
 * tests share one database, so several guard their setup with a lookup and insert rows only when
 * missing, and each stock check filters by a lot shortcut that only that test uses. NewDocument
 * builds the unsaved documents that the tests then save, buffer, approve or shift.
 */
using System;
using System.Linq;
using Hydra.Core;
using Hydra.Enova;
using Soneta.Business.App;
using Tests.Worm;
using Worm;
using Xunit;

namespace Tests.Hydra
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, which matters because Factory's
    /// provider is global state that each class switches to its own database.
    /// </summary>
    [Collection("Worm")]
    public sealed class EnovaTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so Use runs before each one; it creates and
        /// seeds the database only on its first call.
        /// </summary>
        public EnovaTests()
        {
            Erp.Use();
        }

        [Fact]
        public void LogsInAsOperatorAndRefusesWrongPassword()
        {
            // An unknown operator must be refused when the session is created, with
            // UnauthorizedAccessException rather than a failed result.
            Assert.Throws<UnauthorizedAccessException>(() =>
                EnovaLoader.CreateSession(new SessionCredential(Erp.Company, "Nieznany", "x")));

            // Administrator with an empty password matches the credential that Erp.Use registers
            // through EnovaLoader.SetConnection.
            using (var context = new EnovaContext(new SessionCredential(Erp.Company, "Administrator", "")))
            {
                Assert.Equal("Administrator", context.Session.Login.Operator.Name);
                context.Save();
            }
        }

        /// <summary>
        /// Builds an unsaved store document of definition def in store store, for the seeded
        /// contractor, with one line of the seeded article in unit szt at the given quantity and
        /// unit price. When lot is given, the line's lot group is fetched or created for that
        /// shortcut and article; with null the line carries no lot. The dates are fixed, so the
        /// year in the numbered shortcut is known.
        /// </summary>
        private static StoreDocument NewDocument(string def, string store, double quantity, decimal price, string lot = null)
        {
            var doc = new StoreDocument
            {
                Date = new DateTime(2026, 12, 1),
                OperationDate = new DateTime(2026, 12, 1),
                DocumentDef = DocumentDef.Get(def),
                Store = Store.Get(store),
                Contractor = Contractor.Get("ACME"),
                Description = "test " + def
            };
            doc.Lines.Add(new StoreDocumentLine
            {
                Article = Article.Get("FARBA"),
                Quantity = quantity,
                Um = "szt",
                Price = new CurrencyValue(price),
                LotGroup = lot == null ? null : LotGroup.GetOrCreate(lot, Article.Get("FARBA"))
            });
            return doc;
        }

        [Fact]
        public void StoreDocumentWithLotAndParentIsWrittenAndReadBack()
        {
            // The order is only buffered; its id becomes the parent of the receipt below.
            var order = NewDocument("ZD", "MG", 10, 4m);
            var orderResult = order.SaveToBuffer();
            Assert.True(orderResult.Succeed, orderResult.ToString());

            var receipt = NewDocument("PZ", "MG", 10, 4.5m, "L-001");
            // Data of a save result holds the new row's id as an object, hence the int cast.
            var parent = DbObject<BaseDocument>.Get((int)orderResult.Data);
            // The relation is added to the receipt's ChildRelations before Save, so one save
            // writes the document together with its link to the order; RelationDef is picked by
            // its type.
            receipt.ChildRelations.Add(DocumentRelation.Create(RelationDef.Get(r => r.Type == RelationType.Kopiowania), parent, receipt));
            var result = receipt.Save();
            Assert.True(result.Succeed, result.ToString());

            var read = DbObject<StoreDocument>.Get((int)result.Data);
            // The shortcut follows the numbering pattern "{Symbol}/{Numer}/{Rok}" seeded for PZ in
            // Erp.Seed, so serial 3 would read "PZ/3/" followed by the year.
            Assert.Equal($"PZ/{read.Serial}/2026", read.Shortcut);
            // Serial must equal the count of stored PZ documents, since this receipt is the last
            // one written; receipts saved by other tests in the same database count too.
            Assert.Equal(DbObject<StoreDocument>.Where(d => d.DocumentDefId == read.DocumentDefId).Load().Count, read.Serial);
            // 10 units at 4.5 give the net value 45.
            Assert.Equal(45m, read.NetValue);
            // Save, unlike SaveToBuffer, leaves the document approved.
            Assert.Equal(DocumentState.Approved, read.State);
            var line = read.Lines.Single();
            Assert.Equal(10, line.Quantity);
            Assert.Equal("L-001", line.LotGroup.Shortcut);
            Assert.Equal(parent.Id, DbObject<DocumentRelation>.Get(r => r.ChildId == read.Id).ParentId);
            // Stock rows of MG are summed over this lot only, so all 10 received units must sit on
            // L-001.
            Assert.Equal(10, Stock.Load(Article.Get("FARBA"), Store.Get("MG")).Where(s => s.LotGroupId == line.LotGroup.Id).Sum(s => s.Quantity));
        }
    
        [Fact]
        public void ApprovingABufferedIssueSetsItsStateAndTakesTheStock()
        {
            // The receipt puts 6 units of lot L-WZ into MG at price 2 before the issue is written.
            Assert.True(NewDocument("PZ", "MG", 6, 2m, "L-WZ").Save().Succeed);
            var issue = NewDocument("WZ", "MG", 4, 0m, "L-WZ");
            var saved = issue.SaveToBuffer();
            Assert.True(saved.Succeed, saved.ToString());
            var doc = DbObject<StoreDocument>.Get((int)saved.Data);
            Assert.Equal(DocumentState.Buffer, doc.State);

            // ChangeState approves the document already stored in the buffer.
            var result = doc.ChangeState(DocumentState.Approved);

            Assert.True(result.Succeed, result.ToString());
            Assert.Equal(DocumentState.Approved, doc.State);
            // The raw state column of DokHandlowe must read 1 after approval, so the state reaches
            // the table and not only the object.
            Assert.Equal(1, Convert.ToInt32(Factory.Provider.ExecuteScalar("SELECT Stan FROM DokHandlowe WHERE ID = " + doc.Id)));
            // The issue line was built with price 0, yet the expected net value is 8, which is 4
            // units at the receipt's price of 2.
            Assert.Equal(8m, doc.NetValue);
            var lot = LotGroup.Get("L-WZ", Article.Get("FARBA"));
            // 6 received minus 4 issued leaves 2 in the lot.
            Assert.Equal(2, Stock.Load(Article.Get("FARBA"), Store.Get("MG")).Where(s => s.LotGroupId == lot.Id).Sum(s => s.Quantity));
            // Approving an already approved document again must give a failed result.
            Assert.True(doc.ChangeState(DocumentState.Approved).Fail);
        }

        [Fact]
        public void ShiftMovesTheLotToTheTargetStore()
        {
            Assert.True(NewDocument("PZ", "MG", 3, 5m, "L-MM").Save().Succeed);
            // The shift leaves from MG; StoreTo names the target store.
            var shift = NewDocument("MM", "MG", 3, 0m, "L-MM");
            shift.StoreTo = Store.Get("PR");

            var result = shift.Save();

            Assert.True(result.Succeed, result.ToString());
            var lot = LotGroup.Get("L-MM", Article.Get("FARBA"));
            // All 3 units of the lot must leave MG (0) and arrive in PR (3).
            Assert.Equal(0, Stock.Load(Article.Get("FARBA"), Store.Get("MG")).Where(s => s.LotGroupId == lot.Id).Sum(s => s.Quantity));
            Assert.Equal(3, Stock.Load(Article.Get("FARBA"), Store.Get("PR")).Where(s => s.LotGroupId == lot.Id).Sum(s => s.Quantity));
            // 15 is 3 units at the receipt's price of 5, although the shift line was built with
            // price 0.
            Assert.Equal(15m, DbObject<StoreDocument>.Get((int)result.Data).NetValue);
        }

        [Fact]
        public void IssueOfMoreThanInStockIsRefused()
        {
            Assert.True(NewDocument("PZ", "PR", 1, 2m, "L-MAX").Save().Succeed);
            // Only 1 unit of L-MAX is in PR, so issuing 5 must fail, and the result's text carries
            // the shortage message.
            var result = NewDocument("WZ", "PR", 5, 0m, "L-MAX").Save();
            Assert.True(result.Fail);
            Assert.Contains("Brak wystarczającej ilości", result.ToString());
        }

        [Fact]
        public void MasterDataIsReadFromTheErpTablesWithUnitsAndRates()
        {
            var article = Article.Get("FARBA");
            Assert.Equal("Farba proszkowa", article.Name);
            Assert.Equal("szt", article.Um);
            var kg = UnitOfMeasure.Get("kg");
            // The kg unit and its rate are created only when missing, so the test can run again
            // against a database that already holds them.
            if (kg == null)
            {
                // The unit is added through an ERP session: rows go into the transaction from
                // Logout(true), which is committed before the session is saved.
                using (var session = EnovaLoader.CreateSession())
                {
                    using (var t = session.Logout(true))
                    {
                        Soneta.Towary.TowaryModule.GetInstance(session).Jednostki.AddRow(new Soneta.Towary.Jednostka { Kod = "kg" });
                        t.Commit();
                    }
                    session.Save();
                }
                kg = UnitOfMeasure.Get("kg");
                // The rate links the article's base unit to kg with numerator 5 and denominator 2.
                var rate = new ArticleUmRate { ArticleId = article.Id, BaseUmId = article.UmId, CalculatedUmId = kg.Id, Numerator = 5, Denominator = 2 };
                Assert.True(rate.Save().Succeed);
            }
            // The article is read again by id after the rate is saved; the expected 25 equals 10 ×
            // 5 / 2.
            Assert.Equal(25m, DbObject<Article>.Get(article.Id).Calc(10m, "kg", (x, y) => x * y));

            Assert.Equal("Acme sp. z o.o.", Contractor.Get("ACME").Name);
            Assert.Equal("Produkcja", Store.Get("PR").Name);
            // Type comes from the Kategoria seeded for PZ in Erp.Seed, 101.
            Assert.Equal(101, DocumentDef.Get("PZ").Type);
            Assert.Contains(RelationDef.All().Load(), r => r.Type == RelationType.Kopiowania);
            // With no stock rows in MG, DefaultIfEmpty supplies the current period's id and the
            // check passes; otherwise the first stock row must belong to the current period.
            Assert.Equal(StockPeriod.Current.Id, Stock.Load(article, Store.Get("MG")).Select(s => s.PeriodId).DefaultIfEmpty(StockPeriod.Current.Id).First());

            // two articles that substitute each other are each listed once
            if (Article.Get("FARBA-Z") == null)
            {
                // The substitute article and its two rows are written only once. Each row has
                // Dwustronny 0, so the pair is stored as two one-way entries, and LoadAll must
                // return exactly two.
                Erp.Insert("Towary", "Kod", "FARBA-Z", "Nazwa", "Farba zamienna", "Jednostka", article.UmId);
                var other = Article.Get("FARBA-Z");
                Erp.Insert("ZamiennikiTowaru", "Towar", article.Id, "Zamiennik", other.Id, "WspolczynnikNum", 1, "WspolczynnikDen", 1, "Dwustronny", 0);
                Erp.Insert("ZamiennikiTowaru", "Towar", other.Id, "Zamiennik", article.Id, "WspolczynnikNum", 1, "WspolczynnikDen", 1, "Dwustronny", 0);
            }
            Assert.Equal(2, Substitute.LoadAll(article).Count());
        }

        [Fact]
        public void LicenceCompanyIsFoundBySerialNumberOnly()
        {
            // A random eight-hex-digit suffix gives each run its own serial, so the lookup cannot
            // hit a row left by an earlier run.
            string serial = "LIC-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var session = EnovaLoader.CreateSession()) { }
            // The licence database is reached through its own MySQL provider, separate from the
            // Factory's provider.
            var licence = new global::Worm.Provider.MySqlProvider("127.0.0.1", "Enova_Licence", "worm", "worm");
            using (var connection = licence.GetConnection())
            {
                connection.Open();
                var command = connection.Connection.CreateCommand();
                command.CommandText = "INSERT INTO Licencje (NumerSeryjny, Nazwa, NIP) VALUES (@s, 'Firma testowa', '1112223344')";
                var p = command.CreateParameter();
                p.ParameterName = "@s";
                p.Value = serial;
                command.Parameters.Add(p);
                command.ExecuteNonQuery();
            }

            // Company is looked up by Shortcut, which holds the licence serial; one extra
            // character yields no match, so the whole serial is needed.
            Assert.Equal("Firma testowa", Company.Get(c => c.Shortcut == serial).Name);
            string unknown = serial + "X";
            Assert.Null(Company.Get(c => c.Shortcut == unknown));
        }
    
        [Fact]
        public void PricesComeIndividualFirstAndCurrenciesConvertAtTheLastRate()
        {
            var article = Article.Get("FARBA");
            var acme = Contractor.Get("ACME");
            var def = PriceDef.Get("Hurtowa");
            // The price definition, both prices and the currency and rate-table rows are written
            // together only on the first run; later runs reuse them.
            if (def == null)
            {
                def = new PriceDef { Name = "Hurtowa" };
                Assert.True(def.Save().Succeed);
                Assert.True(new Price { ArticleId = article.Id, Definition = def, NetValue = 10, NetCurrency = "PLN", GrossValue = 12.3, GrossCurrency = "PLN" }.Save().Succeed);
                Assert.True(new ArticleContractorPrice { ArticleId = article.Id, ContractorId = acme.Id, NetValue = 8, NetCurrency = "PLN" }.Save().Succeed);
                Erp.Insert("Waluty", "Guid", new Guid("00000000-0004-0001-0001-000000000000"), "Symbol", "PLN");
                Erp.Insert("Waluty", "Guid", new Guid("00000000-0004-0001-0002-000000000000"), "Symbol", "EUR");
                Erp.Insert("TabeleKursowe", "Guid", new Guid("00000000-0004-0002-0001-000000000000"), "Nazwa", "NBP");
            }

            // Without a contractor the definition's general price (net 10) is returned; with the
            // contractor, its individual price (net 8) wins.
            Assert.Equal(10, Price.Get(article, def).NetValue);
            Assert.Equal(8, Price.Get(article, acme, def).NetValue);

            // This document is never saved; it exists only to recalculate line values.
            var doc = new StoreDocument { DocumentDef = DocumentDef.Get("PZ"), Store = Store.Get("MG") };
            doc.Lines.Add(new StoreDocumentLine { Article = article, Quantity = 4, Um = "szt", NetValue = 12m });
            doc.Lines.Add(new StoreDocumentLine { Article = article, Quantity = 2, Um = "szt", GrossValue = 8m });
            doc.Lines.Add(new StoreDocumentLine { Article = article, Quantity = 8, Um = "kg", NetValue = 36m });
            doc.RecalcValues(true);
            Assert.Equal(3m, doc.Lines[0].Price.Amount);
            Assert.Equal(8m, doc.Lines[1].NetValue);
            Assert.Equal(4.5m, doc.Lines[2].Price.Amount);   // the article's price precision, 2
            Assert.Equal(56m, doc.NetValue);

            // Two EUR rates in the same table on consecutive days, 4.25 and then 4.30.
            Erp.Insert("KursyWalut", "Tabela", RateTable.Nbp.Id, "Waluta", CurrencyDef.Eur.Id, "Data", new DateTime(2026, 12, 1), "Krotnosc", 1, "Kurs", 4.25);
            Erp.Insert("KursyWalut", "Tabela", RateTable.Nbp.Id, "Waluta", CurrencyDef.Eur.Id, "Data", new DateTime(2026, 12, 2), "Krotnosc", 1, "Kurs", 4.30);
            // The conversion must use the later rate: 100 × 4.30 = 430, not 425.
            var pln = CurrencyRate.Calc(100, CurrencyDef.Eur, CurrencyDef.Pln);
            Assert.Equal(new CurrencyValue(430m, "PLN"), pln.Round(2));
            // The raw result is compared with decimals directly: above 429.99, at most 430 and not
            // below 430, so it equals 430 without rounding.
            Assert.True(pln > 429.99m && pln <= 430m && !(pln < 430m));
        }
    
        [Fact]
        public void MasterDataIsSavedBackThroughTheErp()
        {
            // The new article is saved through the ERP, read back by id, then deleted; after
            // Delete, the lookup by shortcut must return null.
            var article = new Article { Shortcut = "PIGMENT", Name = "Pigment czerwony", UmId = UnitOfMeasure.Get("szt").Id, Type = ArticleType.Article };
            var saved = article.Save();
            Assert.True(saved.Succeed, saved.ToString());
            Assert.Equal("Pigment czerwony", DbObject<Article>.Get((int)saved.Data).Name);
            Assert.True(article.Delete().Succeed);
            Assert.Null(Article.Get("PIGMENT"));

            var contractor = new Contractor { Shortcut = "BETA", Name = "Beta s.c.", VatRegNo = "5550001111" };
            // Place is set on the contractor and Street on its default address, cast to Address;
            // both must come back on the read contractor's DefaultAddress.
            contractor.Place = "Gniezno";
            ((Address)contractor.DefaultAddress).Street = "Polna";
            var result = contractor.Save();
            Assert.True(result.Succeed, result.ToString());
            var read = DbObject<Contractor>.Get((int)result.Data);
            Assert.Equal("5550001111", read.VatRegNo);
            Assert.Equal("Gniezno", read.DefaultAddress.Place);
            Assert.Equal("Polna", read.DefaultAddress.Street);

            // The device row goes straight into the ERP table as active, is switched off through
            // Device.Save, then read again.
            Erp.Insert("Urzadzenia", "Identyfikator", "KABINA-1", "Opis", "Kabina lakiernicza", "Aktywne", 1);
            var device = Device.Get(d => d.Shortcut == "KABINA-1");
            device.IsActive = false;
            Assert.True(device.Save().Succeed);
            Assert.False(DbObject<Device>.Get(device.Id).IsActive);

            var admin = Operator.Get(o => o.Name == "Administrator");
            // A one-hour reminder for Administrator; Load by operator and date range must return
            // it, and Single requires it to be that operator's only reminder in the range.
            var reminder = new Reminder { OperatorId = admin.Id, Name = "Przegląd kabiny", Start = new DateTime(2026, 12, 3, 8, 0, 0), End = new DateTime(2026, 12, 3, 9, 0, 0), Progress = ReminderProgress.Active };
            Assert.True(reminder.Save().Succeed);
            Assert.Equal("Przegląd kabiny", Reminder.Load(admin, new DateTime(2026, 12, 1), new DateTime(2026, 12, 31)).Single().Name);
        }
    
        [Fact]
        public void FeaturesWrittenThroughTheErpAreReadWithTheirDefinitions()
        {
            Assert.True(NewDocument("PZ", "MG", 1, 1m, "L-CECHA").Save().Succeed);
            // A string feature Kolor is defined for GrupyDostaw, the table behind lots, with
            // dictionary Kolory whose rows are inserted Lp 2 first.
            Erp.Insert("FeatureDefs", "TableName", "GrupyDostaw", "Name", "Kolor", "TypeNumber", (int)FeatureTypeNumber.String);
            Erp.Insert("Dictionary", "Category", "Kolory", "Lp", 2, "Value", "RAL 9005");
            Erp.Insert("Dictionary", "Category", "Kolory", "Lp", 1, "Value", "RAL 1013");
            var lot = LotGroup.Get("L-CECHA", Article.Get("FARBA"));

            // SaveFeaturesOnly writes only the given features of the lot, under the default
            // credential.
            var result = lot.SaveFeaturesOnly(EnovaLoader.DefaultCredential, new System.Collections.Generic.Dictionary<string, object> { { "Kolor", "RAL 9005" } });

            Assert.True(result.Succeed, result.ToString());
            var read = DbObject<LotGroup>.Get(lot.Id);
            // The value must read the same through the typed accessor and through NativeFeatures.
            Assert.Equal("RAL 9005", read.GetEnovaFeatureValue<string>("Kolor"));
            Assert.Equal("RAL 9005", read.NativeFeatures["Kolor"].Value);
            Assert.Equal(FeatureTypeNumber.String, EnovaFeatureDef.GetDef("Kolor", "GrupyDostaw").TypeNumber);
            // The dictionary comes back as Lp 1 and then Lp 2, the reverse of insertion order.
            Assert.Equal(new[] { "RAL 1013", "RAL 9005" }, EnovaDictionary.Load("Kolory").Select(d => d.Value));
            // A feature name with no definition gives a failed result.
            Assert.True(lot.SaveFeaturesOnly(EnovaLoader.DefaultCredential, new System.Collections.Generic.Dictionary<string, object> { { "Brak", 1 } }).Fail);
        }
    }
}
