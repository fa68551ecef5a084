/*
 * Runs a stocktaking flow: the user scans a lot, then scans locations one at a time with a counted
 * quantity, and finally saves the count. Scan resolves the lot and article, deletes the cookies
 * left by earlier counts, and redirects to Details. Each posted Details step rebuilds its model
 * from the request. Confirmed quantities persist only in cookies keyed by lot and location, which
 * StocktakingLocationData.CookieStocks reads back. Saving runs CorrectStockQuantity in a
 * transaction, which books a document for the total difference and moves stock per location to
 * match the counts.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Logistyka.Web.Models;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Worm.Ui.Core;
using Location = Lorvirix.Manufacture.Location.Location;

namespace Logistyka.Web.Controllers
{
    [AuthorizeAccess]
    public class StocktakingController : SessionController
    {
        public ActionResult Scan(LotData model)
        {
            return View(model);
        }

        [HttpPost]
        public ActionResult Scan(LotData model, string submit)
        {
            // An existing lot with exactly one article gets that article picked automatically;
            // with zero or several articles, ArticleId keeps its posted value.
            if (!model.Lot.IsNew)
            {
                var articles = model.Articles;
                if (articles.Count == 1)
                    model.ArticleId = articles.FirstOrDefault().Id;
            }

            // The "Potwierdź" value only redisplays the form, or reports a missing lot; any other
            // submit value starts a new count.
            if (submit == "Potwierdź")
            {
                if(!model.Lot.IsNew)
                    return View(model);

                ModelState.AddModelError("error", "Brak dostawy / nie wystawiony dokument PW");
                return View(model);
            }

            // Deleting every cookie whose name starts with "Lot[" drops counts from an earlier
            // session, so they are not summed into this one.
            ClearCookies();
            return RedirectToAction("Details", "Stocktaking",
                new {lotShortcut = model.LotShortcut, articleId = model.ArticleId});
        }

        public ActionResult Details(string lotShortcut, int articleId)
        {
            var model = new StocktakingLocationData(LotExtensions.GetOrCreate(lotShortcut, null, articleId), 1);
            return View(model);
        }

        [HttpPost]
        public ActionResult Details(string lotShortcut, int? locationId, int articleId, int? quantity, int currentStep,
            string submit)
        {
            // Clearing ModelState makes the view render the rebuilt model instead of the posted
            // field values.
            ModelState.Clear();

            // An empty scan or quantity reaches the step checks as an unknown location or zero.
            var lot = LotExtensions.GetOrCreate(lotShortcut, null, articleId);
            var location = Location.GetOrCreate(locationId);
            var model = new StocktakingLocationData(lot, location, quantity ?? 0, currentStep);

            if (submit != null)
            {
                switch (submit)
                {
                    case "Zapisz":
                        // The correction runs inside the transaction, so the document save and all
                        // moves succeed or fail together; on success the user goes back to
                        // scanning the next lot.
                        var result = HmSystemExtensions.InvokeInTransaction(() => CorrectStockQuantity(lot), true);
                        if (result.Succeed)
                            return RedirectToAction("Scan");

                        ModelState.AddModelError("error", result.ToString());
                        return View(model);
                    case "Anuluj":
                        // "Anuluj" discards the current location and quantity and restarts at step
                        // 1, while counts already stored in cookies remain.
                        model = new StocktakingLocationData(lot, new Location(), 0, 1);
                        if (!model.IsValid)
                            ModelState.AddModelError("error", model.StepError);
                        return View(model);
                }
            }

            model.MoveNext();
            switch (model.CurrentStep)
            {
                case 2:
                    // A location already present in the cookie counts is rejected and the step is
                    // reset to 1, so one location cannot be counted twice.
                    if (StocktakingLocationData.CookieStocks.Any(st => st.LocationId == locationId))
                    {
                        ModelState.AddModelError("error", "Lokalizacja już odczytana");
                        model.CurrentStep = 1;
                        return View(model);
                    }

                    break;
                case 3:
                    // The count is stored under a key built from the lot shortcut and location id,
                    // and CookieStocks reads it from there later; the view then restarts at step 1
                    // for the next location.
                    CookieHelper.SetValue($"Lot[{lot.Shortcut}].Location[{locationId}].NewQuantity", quantity.ToString());
                    return View(new StocktakingLocationData(lot, 1));
            }

            if (!model.IsValid)
                ModelState.AddModelError("error", model.StepError);

            return View(model);
        }

        private Result CorrectStockQuantity(ILot lot)
        {
            // Each cookie count is matched to system stocks by location and ware, and entries at
            // the system location are never moved.
            var readedStocks = StocktakingLocationData.CookieStocks.ToArray();
            readedStocks.ForEach(s => s.ArticleId = lot.ArticleId);
            var loctionStocks = lot.GetStocks(false).ToArray();
            var sysLocId = Location.GetOrCreateSystem().Id;
            var result = new Result();
            var qty = readedStocks.Sum(s => s.Quantity);
            // For example, counts of 5 and 3 against 10 available give a difference of 2, so a
            // document is created for 2 units; equal totals create no document.
            var dif = lot.Available - qty;

            if (Math.Abs(dif) > Double.Epsilon)
                CreateDocument(lot, dif, result);

            // forMove holds counts at locations that have no system stock, forIn holds system
            // stock that has no count, and changed holds counts that have a matching system stock.
            var forMove = readedStocks.Where(rs => !loctionStocks.Any(ls => ls.LocationId == rs.LocationId && rs.Ware == ls.Ware)).Where(ls => ls.ArticleId == lot.ArticleId);
            var forIn = loctionStocks.Where(ls => !readedStocks.Any(rs => rs.LocationId == ls.LocationId && rs.Ware == ls.Ware)).Where(ls => ls.ArticleId == lot.ArticleId);
            var changed = readedStocks.Where(rs => loctionStocks.Any(ls => ls.LocationId == rs.LocationId && rs.Ware == ls.Ware)).Where(ls => ls.ArticleId == lot.ArticleId);

            foreach (var s in forMove.Where(s => s.LocationId != sysLocId))
                Location.Move(null, s.Location, s.Lot, s.Quantity);

            foreach (var s in forIn.Where(s => s.LocationId != sysLocId))
                Location.Move(s.Location, null, s.Lot, s.Quantity);

            foreach (var sameStock in changed.Where(s => s.LocationId != sysLocId))
            {
                var compareStock = loctionStocks.FirstOrDefault(ls => ls.LocationId == sameStock.LocationId && ls.Ware == sameStock.Ware);
                // For example, system stock 4 and a count of 6 moves 2 units with a null source,
                // and a count of 3 moves 1 unit with a null target; equal quantities move nothing.
                if (compareStock != null && sameStock.Quantity > compareStock.Quantity)
                    Location.Move(null, sameStock.Location, sameStock.Lot, sameStock.Quantity - compareStock.Quantity);

                if (compareStock != null && sameStock.Quantity < compareStock.Quantity)
                    Location.Move(sameStock.Location, null, sameStock.Lot, compareStock.Quantity - sameStock.Quantity);
            }
            return result;

        }

        private void CreateDocument(ILot lot, double diffQty, Result result)
        {
            // A positive difference, meaning fewer units counted than available, picks
            // LocationInMinusDocumentDef; a negative difference picks LocationInPlusDocumentDef.
            var def = diffQty > 0 ? Settings.LocationInMinusDocumentDef : Settings.LocationInPlusDocumentDef;

            var doc = GetOrCreateHmDocument(lot.StoreId, def);
            doc.Lines.Add(CreateHmDocumentLine(lot, diffQty));

            // SaveStoreDocument runs only when the first save left the result successful, and both
            // outcomes are appended to the result that CorrectStockQuantity returns.
            result.Append(doc.Save());
            if (result.Succeed)
            {
                var saveResult = HMDocument.SaveStoreDocument(doc);
                result.Append(saveResult);
            }
        }

        private static HMDocument GetOrCreateHmDocument(int? storeId, DocumentDef documentDef, string documentSeriesDefShortcut = null)
        {
            // A document already held by StocktakingLocationData.CurrentDocument is reused, so the
            // new line joins it. Otherwise a warehouse document is built for the lot's store, or
            // for the default location store when the store id is null.
            var doc = StocktakingLocationData.CurrentDocument;
            if (doc == null)
            {
                doc = new HMDocument
                {
                    Name = documentDef.Shortcut,
                    Series = documentSeriesDefShortcut,
                    StoreId = storeId ?? Settings.DefaultLocationStore.Id,
                    DocumentKind = HMDocumentKind.Warehouse,
                    Date = Worm.Factory.DbNow
                };
            }

            return doc;
        }

        private static HmDocumentLine CreateHmDocumentLine(ILot lot, double quantity)
        {
            var article = lot.Article;
            var line = new HmDocumentLine
            {
                Shortcut = article.Shortcut,
                Article = article as Article,
                Quantity = Math.Abs(quantity),
                Description = article.Name,
                Um = article.Um
            };
            
            // The line quantity is always stored as positive. The sign only decides how the lot is
            // attached: a positive quantity adds a new lot entry, and zero or negative sets the
            // lot on the line directly.
            if (quantity > 0)
                line.Lots.Add(
                    new HMDocumentLot {State = ObjectState.New, Shortcut = article.Shortcut, Lot = lot.Shortcut, Quantity = Math.Abs(quantity)});
            else
                line.Lot = lot.Shortcut;

            return line;
        }

        private void ClearCookies()
        {
            CookieHelper.DeleteCookies("Lot[");
        }
    }
}
