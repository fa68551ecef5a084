/*
 * Reads documents of several kinds with their lines, links and notes from the HM tables, then
 * stock, lots, prices, price lists and balances. Every row goes in through ForteDb, and the ids
 * Insert returns tie lines to headers through super, lines to articles through idtw, and documents
 * to contractors and kinds. The document class used to read an id matters: the same purchase row
 * reads as null through SalesDocument. Stock is computed from lots in HM.DW and their movements in
 * HM.PW for a given date, for all stores or for one.
 */
using System;
using System.Linq;
using Hydra.Core;
using Hydra.Forte;
using Tests.Worm;
using Worm;
using Xunit;

namespace Tests.HydraForte
{
    [Collection("Worm")]
    public sealed class DocumentTests
    {
        [Fact]
        public void ReadsDocumentsOfEachKindWithLines()
        {
            ForteDb.Open();
            int article = ForteDb.Insert("HM.TW", new { typ = 0, kod = "AL-41", nazwa = "Profil 41" });
            int contractor = ForteDb.Insert("SSCommon.StContractors", new { Guid = Guid.NewGuid(), Shortcut = "ODBIORCA", Name = "Odbiorca" });
            // The definition row is matched by the document's typ_dk value.
            ForteDb.Insert("HM.TD", new { kod = "FV", nazwa = "Faktura VAT" });
            // The kind lives in HM.DK, the same table as the documents, told apart by typ 110.
            int kind = ForteDb.Insert("HM.DK", new { typ = 110, kod = "HURT" });
            // Gross is expected as net plus VAT: 200 + 46 = 246.
            int sales = ForteDb.Insert("HM.DK", new { typ = 0, kod = "FV 1/2026", typ_dk = "FV", rodzaj = kind, khid = contractor, netto = 200.0, vat = 46.0, waluta = "PLN", walNetto = 200.0 });
            // The line with lp 2 is inserted first; lines are read in lp order, so quantities come
            // back as 2, then 3.
            ForteDb.Insert("HM.DP", new { subtyp = 0, super = sales, lp = 2, idtw = article, ilosc = 3.0, jm = "mb", cena = 40.0, wartNetto = 120.0, wartVat = 27.6 });
            ForteDb.Insert("HM.DP", new { subtyp = 0, super = sales, lp = 1, idtw = article, ilosc = 2.0, jm = "mb", cena = 40.0, wartNetto = 80.0, wartVat = 18.4 });
            int purchase = ForteDb.Insert("HM.DK", new { typ = 202, kod = "FZ 1/2026" });
            ForteDb.Insert("HM.DP", new { subtyp = 202, super = purchase, lp = 1, idtw = article, ilosc = 10.0 });
            int order = ForteDb.Insert("HM.ZO", new { typ = 1, kod = "ZO 1/2026" });
            ForteDb.Insert("HM.ZP", new { subtyp = 1, super = order, lp = 1, idtw = article, ilosc = 4.0 });
            int ownOrder = ForteDb.Insert("HM.ZO", new { typ = 203, kod = "ZW 1/2026" });
            ForteDb.Insert("HM.ZP", new { subtyp = 203, super = ownOrder, lp = 1, idtw = article, ilosc = 6.0 });
            int store = ForteDb.Insert("HM.MG", new { typ = 201, kod = "WZ 1/2026" });
            ForteDb.Insert("HM.MZ", new { super = store, lp = 1, idtw = article, ilosc = 5.0 });
            // The link row ties the store document (baza1 33) to the order (baza2 45); the note
            // uses the same 33 with super set to the store document's id.
            ForteDb.Insert("HM.ZZ", new { typ = 155, baza1 = 33, id1 = store, baza2 = 45, id2 = order });
            ForteDb.Insert("HM.NT", new { typ = 0, baza = 33, super = store, opis = "Odbiór własny" });

            var invoice = DbObject<SalesDocument>.Get(sales);
            Assert.Equal("FV", invoice.DocumentDef.Shortcut);
            Assert.Equal("HURT", invoice.Kind.Shortcut);
            Assert.Equal("ODBIORCA", invoice.Contractor.Shortcut);
            Assert.Equal(new CurrencyValue(246.0), invoice.Gross);
            Assert.Equal(new[] { 2.0, 3.0 }, invoice.Lines.Select(l => l.Quantity));
            Assert.Equal("AL-41", invoice.Lines[0].Article.Shortcut);
            // Read as SalesDocument, the purchase id gives null; it is read with its line as
            // PurchaseDocument.
            Assert.Null(DbObject<SalesDocument>.Get(purchase));
            Assert.Equal(10.0, DbObject<PurchaseDocument>.Get(purchase).Lines.Single().Quantity);
            Assert.Equal(4.0, DbObject<SalesOrderDocument>.Get(order).Lines.Single().Quantity);
            Assert.Equal(6.0, DbObject<PurchaseOrderDocument>.Get(ownOrder).Lines.Single().Quantity);
            var issue = DbObject<StoreDocument>.Get(store);
            Assert.Equal(5.0, issue.Lines.Single().Quantity);
            // The link resolves to the order, so its shortcut is that of the sales order.
            Assert.Equal("ZO 1/2026", issue.Links.Single().LinkDocument.Shortcut);
            Assert.Equal("Odbiór własny", issue.Note.Text);
        }

        [Fact]
        public void ReadsStockPricesPriceListsAndSaldo()
        {
            ForteDb.Open();
            int articleId = ForteDb.Insert("HM.TW", new { typ = 0, kod = "AL-42", nazwa = "Profil 42" });
            // Stores are HM.KH rows with typ 105.
            int store1 = ForteDb.Insert("HM.KH", new { typ = 105, kod = "MG1", nazwa = "Magazyn główny" });
            int store2 = ForteDb.Insert("HM.KH", new { typ = 105, kod = "MG2", nazwa = "Magazyn zewnętrzny" });
            int receipt = ForteDb.Insert("HM.MG", new { typ = 201, kod = "PZ 1/2026" });
            int issue = ForteDb.Insert("HM.MG", new { typ = 201, kod = "WZ 2/2026" });
            // Lot D/1 received 100 into MG1 with 70 left; its movements are the receipt of 100
            // and, a few days later, an issue of 30.
            int lot = ForteDb.Insert("HM.DW", new { kod = "D/1", idtw = articleId, magazyn = store1, iddkmg = receipt, ilosc = 100.0, stan = 70.0, data = new DateTime(2026, 1, 5) });
            ForteDb.Insert("HM.PW", new { iddw = lot, iddkmg = receipt, idtw = articleId, ilosc = 100.0, data = new DateTime(2026, 1, 5) });
            ForteDb.Insert("HM.PW", new { iddw = lot, iddkmg = issue, idtw = articleId, ilosc = 30.0, data = new DateTime(2026, 1, 10) });
            // Lot D/2 received 50 into MG2, dated between D/1's receipt and its issue.
            ForteDb.Insert("HM.DW", new { kod = "D/2", idtw = articleId, magazyn = store2, iddkmg = receipt, ilosc = 50.0, stan = 50.0, data = new DateTime(2026, 1, 8) });

            var article = Article.Get("AL-42");
            // Before both lots, stock is 0; after D/1 but before D/2 and the issue it is 100; at
            // month end 100 − 30 + 50 = 120; limited to MG1 it is 70.
            Assert.Equal(0.0, article.GetStock(new DateTime(2026, 1, 4)).Quantity);
            Assert.Equal(100.0, article.GetStock(new DateTime(2026, 1, 7)).Quantity);
            Assert.Equal(120.0, article.GetStock(new DateTime(2026, 1, 31)).Quantity);
            Assert.Equal(70.0, article.GetStock(Store.Get("MG1"), new DateTime(2026, 1, 31)).Quantity);
            Assert.Equal(new[] { "D/1", "D/2" }, article.GetLots().Select(l => l.Shortcut).OrderBy(s => s));

            int client = ForteDb.Insert("SSCommon.StContractors", new { Guid = Guid.NewGuid(), Shortcut = "STALY", Name = "Stały klient" });
            ForteDb.Insert("SSCommon.StContractors", new { Guid = Guid.NewGuid(), Shortcut = "NOWY", Name = "Nowy klient" });
            // Price type A is named Detaliczna; the article's base price in it is net 40, gross
            // 49.2.
            ForteDb.Insert("HM.TC", new { Id = (int)PriceType.A, kod = "Detaliczna", aktywny = 1 });
            ForteDb.Insert("HM.CN", new { idtw = articleId, typ = (int)PriceType.A, netto = 40.0, brutto = 49.2 });
            int promo = ForteDb.Insert("HM.CK", new { kod = "PROMO", opis = "Promocja styczniowa" });
            // The promo price of 36 belongs to price list PROMO through idck, and HM.KP assigns
            // that list only to the regular client.
            ForteDb.Insert("HM.CN", new { idtw = articleId, typ = (int)PriceType.A, idck = promo, netto = 36.0, brutto = 44.28 });
            ForteDb.Insert("HM.KP", new { idpd = client, idck = promo });
            // A contractor-level discount of 5 for the regular client, with no article.
            ForteDb.Insert("HM.CN", new { typ = (int)PriceType.ContractorDiscount, khid = client, netto = 5.0 });
            // Balance rows: PLN 246 and −100, EUR 50, and a buffered PLN 999 with bufor 1.
            ForteDb.Insert("HM.PN", new { typ = 0, khid = client, kwota = 246.0, waluta = "PLN", aktywny = 1 });
            ForteDb.Insert("HM.PN", new { typ = 2, khid = client, kwota = -100.0, waluta = "PLN", aktywny = 1 });
            ForteDb.Insert("HM.PN", new { typ = 0, khid = client, kwota = 50.0, waluta = "EUR", aktywny = 1 });
            ForteDb.Insert("HM.PN", new { typ = 0, khid = client, kwota = 999.0, waluta = "PLN", aktywny = 1, bufor = 1 });

            var regular = Contractor.Get("STALY");
            var newcomer = Contractor.Get("NOWY");
            var price = article.GetPrice(PriceType.A);
            Assert.Equal("Detaliczna", price.Name);
            Assert.Equal(new CurrencyValue(49.2), price.Gross);
            // The regular client gets the promo price of 36, the newcomer the base price of 40.
            Assert.Equal(new CurrencyValue(36.0), article.GetPrice(regular, PriceType.A).Net);
            Assert.Equal(new CurrencyValue(40.0), article.GetPrice(newcomer, PriceType.A).Net);
            Assert.Equal(36.0, PriceList.Get("PROMO", regular).Prices.Single().NetValue);
            // PROMO is not assigned to the newcomer, so the lookup gives null.
            Assert.Null(PriceList.Get("PROMO", newcomer));
            Assert.Equal(5m, regular.DiscountPercent);
            // Saldo sums per currency: PLN 246 − 100 = 146 and EUR 50, with the buffered 999 left
            // out; descending currency name puts PLN first.
            Assert.Equal(new[] { new CurrencyValue(146m, "PLN"), new CurrencyValue(50m, "EUR") }, regular.Saldo.OrderByDescending(s => s.Currency.Name));
        }
    }
}
