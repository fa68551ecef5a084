/*
 * Works out where a lot's stock sits and how much is free, converts quantities between units,
 * normalises scanned lot codes, and checks that documents and work-order issues don't take more of
 * a lot than a store holds. Several methods read quantities in
 * Settings.Instance.LocationOperationUm and fall back to the article's own Um when that setting is
 * empty and an article is known. GetStocks combines GetOrCreate, GetNotIssuedQty and GetExcessLoc
 * into one list of stock rows. Both ValidateLots overloads total quantities per lot and pass each
 * total to ValidateQty, which adds errors to one shared Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Models;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Stock = Lorvirix.Manufacture.Location.Stock;
using Location = Lorvirix.Manufacture.Location.Location;

namespace Logistyka.Web.Extensions
{
    public static class LotExtensions
    {
        public static IEnumerable<Stock> GetStocks(this ILot lot, bool allStores = true)
        {
            return GetStocks(lot.Shortcut, allStores, lot.ArticleId);
        }

        /// <summary>
        /// Runs lazily as an iterator, so no query runs until the result is enumerated, and a null
        /// or empty shortcut yields nothing. Rows come in this order: one synthetic excess row,
        /// then the stored rows with positive quantity, then, with allStores, one row per other
        /// store.
        /// </summary>
        public static IEnumerable<Stock> GetStocks(this string lotShortcut, bool allStores = true, int? articleId = null)
        {
            if (string.IsNullOrEmpty(lotShortcut))
            {
                yield break;
            }

            var query = DbObject<Stock>.Where(st => st.Ware == lotShortcut && st.Quantity > 0);

            if (articleId.HasValue)
            {
                query = query.Where(st => st.ArticleId == articleId);
            }

            IEnumerable<Stock> locStocks = query.Load();
            var lot = GetOrCreate(lotShortcut, null, articleId);
            var toIssue = lot.GetNotIssuedQty();

            // When the setting is empty and no article id is given, the empty setting itself is
            // used as the unit.
            var locationOperationUm = string.IsNullOrEmpty(Settings.Instance.LocationOperationUm) && articleId != null ? DbObject<Article>.GetOrCreate(articleId).Um : Settings.Instance.LocationOperationUm;

            // The excess is what the lot has available in its store but not placed in any
            // location, corrected by the not-issued balance. For example, 100 available, 60
            // located and -5 not issued gives 35.
            var avai = lot.GetAvailable(locationOperationUm, lot.Store?.Id) -
                       locStocks.Sum(ls => ls.Quantity) + toIssue;
            var excess = new Stock(lot.Shortcut, GetExcessLoc((Store)lot.Store), avai);

            if (excess.Quantity > 0)
            {
                if (articleId != null)
                {
                    excess.ArticleId = articleId.Value;
                }

                yield return excess;
            }

            if (allStores)
            {
                // Each other store gets a row at a new Location named "Magazyn" that carries that
                // store's id and the lot's available quantity there.
                var storeLotStocks = lot.Stocks.Where(s => s.Store.Id != lot.Store.Id).GroupBy(st => st.Store).Select(l =>
                    new Stock(lot.Shortcut, new Location() { Shortcut = "Magazyn", StoreId = l.Key.Id },
                        lot.GetAvailable(locationOperationUm, l.Key.Id)));

                locStocks = locStocks.Concat(storeLotStocks);
            }

            foreach (var stock in locStocks)
            {
                yield return stock;
            }
        }

        /// <summary>
        /// Returned quantity on document lines whose ForeignId is 0, minus the quantity taken
        /// through lot rows on such lines. For example, 30 taken and 10 returned gives -20. The
        /// provider's null function turns an empty SUM into 0.
        /// </summary>
        public static double GetNotIssuedQty(this ILot lot)
        {
            var provider = Worm.Factory.Provider;
            var takenFromStorage = DbObject<HMDocumentLot>.Where(ll =>
                ll.DocumentLine.ForeignId == 0 && ll.Lot == lot.Shortcut &&
                ll.DocumentLine.ArticleId == lot.ArticleId).GetScalar<double>(provider.IsNullFunction + "(SUM(HMDocumentLot.Quantity),0)");
            var returnedToStorage = DbObject<HmDocumentLine>.Where(hl =>
                hl.ForeignId == 0 && hl.Lot == lot.Shortcut &&
                hl.ArticleId == lot.ArticleId).GetScalar<double>(provider.IsNullFunction + "(SUM(Quantity),0)");

            return -takenFromStorage + returnedToStorage;
        }

        /// <summary>
        /// This is not an extension method, so lot.GetNotIssuedQty() resolves to the ILot overload.
        /// It sums lot rows whose Lot text equals an input line id, keeping only rows whose
        /// document line has ForeignId 0. It runs one scalar query per loaded row, and its result
        /// has the opposite sign to the other overload.
        /// </summary>
        public static double GetNotIssuedQty(LotGroup currentLot)
        {
            var lineIds = currentLot.InputLinesCommand.Load().Select(s => s.Id.ToString());
            return
                DbObject<HMDocumentLot>.WhereIn(ll => ll.Lot, lineIds).Load()
                    .Where(ll =>
                        DbObject<HmDocumentLine>.Where(dl => dl.Id == ll.DocumentLineId)
                            .GetScalar<int>("ForeignId") == 0).Sum(ll => ll.Quantity);
        }

        /// <summary>
        /// Builds a fresh LotGroup from the found lot's id, date and article, with quantity and
        /// available amounts computed for the given store, which defaults to the device's
        /// configured store. When no lot matches, it returns an empty LotGroup with no id, store or
        /// shortcut.
        /// </summary>
        public static LotGroup GetOrCreate(this string shortcut, Store store = null, int? articleId = null)
        {
            store = store ?? DeviceConfig.Current.Store;
            var storeId = store.Id;

            var query = DbObject<LotGroup>.Where(lt => lt.Shortcut == shortcut);

            if (articleId != null)
            {
                query.Where(l => l.ArticleId == articleId);
            }
            var lot = query.Load().FirstOrDefault();

            var locationOperationUm = string.IsNullOrEmpty(Settings.Instance.LocationOperationUm) && articleId != null ? DbObject<Article>.GetOrCreate(articleId).Um : Settings.Instance.LocationOperationUm;

            if (lot == null)
            {
                return new LotGroup();
            }

            return new LotGroup
            {
                Id = lot.Id,
                Store = store,
                StoreId = storeId,
                Date = lot.Date,
                Quantity = lot.GetQuantity(locationOperationUm, storeId),
                Available = lot.GetAvailable(locationOperationUm, storeId),
                ArticleId = lot.ArticleId,
                Shortcut = shortcut
            };
        }

        /// <summary>
        /// Returns the system location, re-pointed at the store's id when a store is given. With a
        /// null store the location keeps its own StoreId.
        /// </summary>
        public static Location GetExcessLoc(Store store)
        {
            var excess = Location.GetOrCreateSystem();

            if (store != null)
            {
                excess.StoreId = store.Id;
            }

            return excess;
        }

        /// <summary>
        /// Returns the article of the lot behind the location's first IsAvaliable stock. A missing
        /// lot group or article yields a blank Article, so null comes back only when there is no
        /// available stock.
        /// </summary>
        public static Article GetMaterial(this Location location)
        {
            var stock = location.StocksCommand.Load().FirstOrDefault(s => s.IsAvaliable);
            return (Article)(stock != null ? (LotGroup.Get(stock.Ware) ?? new LotGroup()).Article ?? new Article() : null);
        }

        public static Article GetMaterial(this Stock stock)
        {
            return (Article)(stock != null ? (LotGroup.Get(stock.Ware) ?? new LotGroup()).Article ?? new Article() : null);
        }

        /// <summary>
        /// A stock whose Ware has no LotGroup still gets (1, 1), because the LotGroup overload is
        /// an extension and handles a null receiver.
        /// </summary>
        public static (int numerator, int denominator) GetMaterialRate(this Stock stock)
        {
            if (stock == null)
            {
                return (1, 1);
            }
            
            return LotGroup.Get(stock.Ware).GetMaterialRate();
        }

        public static (int numerator, int denominator) GetMaterialRate(this LotGroup lotGroup)
        {
            if (lotGroup == null)
            {
                return (1, 1);
            }
            
            var locationOperationUm = Settings.Instance.LocationOperationUm;
            var line = lotGroup.InputLinesCommand.Get();

            if (line != null)
            {
                var rate = LotGroup.GetRate(line, locationOperationUm);
                // The rate is flipped when the input line is already in the operation unit, so (1,
                // 1000) from GetRate becomes (1000, 1).
                return line.Um == locationOperationUm ? (rate.Item2, rate.Item1) : rate;
            }

            return (1, 1);
        }

        public static double GetMaterialQty(this Stock stock)
        {
            var article = (LotGroup.Get(stock.Ware) ?? new LotGroup()).Article;

            if (article == null)
            {
                return 0;
            }

            if (stock.Location.StockType == StockIssueType.BeforeProcess)
                return stock.Quantity;

            double qty = 0;

            // Walks the location's stocks newest id first, not starting from this stock, and stops
            // at the first unknown or different article. For example, ids 9 (A, 5), 8 (A, 3) and 7
            // (B, 4) give 8 for article A, while a newer row of B gives 0.
            foreach (var ls in stock.Location.StocksCommand.Load().OrderByDescending(ls => ls.Id))
            {
                var stockArticle = (LotGroup.Get(ls.Ware) ?? new LotGroup()).Article;

                if (stockArticle == null)
                {
                    break;
                }

                if (stockArticle.Id != article.Id)
                {
                    break;
                }

                qty += ls.Quantity;
            }

            return qty;
        }

        /// <summary>
        /// Returns the lot's quantity still waiting for a location: the amount available in its
        /// store minus every stock row for this lot and article. For example, 50 available and 30
        /// located leaves 20. Unlike GetStocks, rows of any quantity count here.
        /// </summary>
        public static double GetToPlaceQty(this LotGroup lot)
        {
            var articleId = lot.ArticleId;

            var query = DbObject<Stock>
                .Where(st => st.Ware == lot.Shortcut && st.ArticleId == articleId);

            var locationOperationUm = string.IsNullOrEmpty(Settings.Instance.LocationOperationUm) ? DbObject<Article>.GetOrCreate(articleId).Um : Settings.Instance.LocationOperationUm;

            var sum = query.Load().Sum(st => st.Quantity);

            return lot.GetAvailable(locationOperationUm, lot.Store?.Id) - sum;
        }

        public static decimal GetPlanQty(this WorkOrderLine wol, string um = null)
        {
            if (wol.IsNew)
            {
                return 0.0m;
            }

            // When um is null, this matches only a line whose Um is also null, and other lines are
            // converted to the operation unit.
            if (wol.Um == um)
            {
                return wol.PlanQty;
            }

            var rate = LotGroup.GetArticleUmRate(wol.Item.Article, um ?? Settings.Instance.LocationOperationUm);

            // A zero or negative denominator returns 0 instead of dividing. Otherwise, for
            // example, 10 planned at a 1000/1 rate gives 10000, multiplying before dividing.
            if (rate.Denominator <= 0)
            {
                return 0.0m;
            }

            return wol.PlanQty * rate.Numerator / rate.Denominator;
        }

        public static List<IArticle> LoadArticles(string lotShortcut)
        {
            return DbObject<LotGroup>
                .Where(l => l.Shortcut == lotShortcut).Load()
                .Select(l => l.Article).Distinct().ToList();
        }

        /// <summary>
        /// A leading "DE" is cut off. When GS1 codes are enabled, the text is then parsed into
        /// Application Identifiers, where AI 10 is a batch or lot number and AI 15 a best-before
        /// date.
        /// </summary>
        public static string CleanLot(this string lotShortcut)
        {
            if (lotShortcut == null)
            {
                return null;
            }

            var cleanLot = lotShortcut.StartsWith("DE")
                ? lotShortcut.Remove(0, 2)
                : lotShortcut;

            if (!Settings.Instance.UseGs1Codes)
            {
                return cleanLot;
            }

            var parsed = AiCode.Parse(cleanLot).ToArray();

            // Exactly a 15 followed by a 10, such as 15=X and 10=Y, returns "X Y". Any other parse
            // containing a 10 returns its first 10 value, and a parse with no 10 returns the
            // cleaned text.
            if (parsed.Length == 2 && parsed[0].Ai == "15" && parsed[1].Ai == "10")
            {
                return parsed[0].Value + " " + parsed[1].Value;
            }

            if (parsed.Length != 0)
            {
                if (parsed.Any(ai => ai.Ai == "10"))
                {
                    return parsed.First(ai => ai.Ai == "10").Value;
                }
            }

            return cleanLot;
        }

        public static ILot GetLot(WorkOrderIssue issue)
        {
            return issue.LotIssue.LotGroup;
        }

        public static Worm.Result ValidateLots(this HMDocument hmDoc)
        {
            var res = new Worm.Result();

            // Lot rows from all lines are grouped by LotGroup, so a lot split across several lines
            // is checked once against its summed quantity.
            foreach (var g in hmDoc.Lines.SelectMany(l => l.Lots).GroupBy(l => l.LotGroup))
            {
                ValidateQty(hmDoc.Store, g.Key, g.Sum(l => l.Quantity), res);
            }

            return res;
        }

        public static Worm.Result ValidateLots(this IEnumerable<WorkOrderIssue> issues)
        {
            var res = new Worm.Result();

            foreach (var ss in issues.GroupBy(iss => iss.Store))
            {
                foreach (var lg in ss.SelectMany(l => l.LotIssues).GroupBy(l => l.LotGroup))
                {
                    // Availability is checked per store, and the decimal sum is cast to double for
                    // ValidateQty.
                    ValidateQty(ss.Key, lg.Key, (double)lg.Sum(l=>l.Quantity), res);
                }
            }

            return res;
        }

        /// <summary>
        /// Counts only stock dated at or before the database's current time, and an equal amount
        /// passes. On a shortfall it adds one error showing qty - required, which is negative: for
        /// example, 10 held and 12 required shows -2. The error also lists later-dated stock rows
        /// joined with HTML &lt;br/&gt; breaks.
        /// </summary>
        private static void ValidateQty(Store store, LotGroup lotGroup, double required, Worm.Result result)
        {
            var stocks = lotGroup.StocksCommand.Where(s => s.StoreId == store.Id).Load();

            var qty = stocks.Where(s => s.Date <= Worm.Factory.DbNow).Sum(s => s.Quantity);

            if (required > qty)
            {
                var additional = string.Join("<br/>",
                    stocks.Where(s => s.Date > Worm.Factory.DbNow)
                        .Select(s => $"Dokument przyjęcia:'{s.Document.Shortcut}' data dostępności:'{s.Date:d}' ilość:'{s.Quantity}{s.Um}'"));

                var msg = $"Brak partii:'{lotGroup.Shortcut}' towaru:'{lotGroup.Article.Shortcut}' na magazynie:'{store.Name}' w ilości:'{qty - required}{lotGroup.Article.Um}'. ";

                if (!string.IsNullOrEmpty(additional))
                {
                    msg += "Zasoby, które będą dostępne:<br/>" + additional;
                }

                result.AddError(msg);
            }
        }
    }
}
