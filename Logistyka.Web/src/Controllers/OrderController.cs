/*
 * Drives scanner work on an order: a customer order (issue, reservation, own purchase) or a
 * work-order purchase (MmPwt), turned into a warehouse document. The Scan* GET actions set the
 * static Models.Order.DocumentData.Mode, and every later action and helper branches on that value:
 * GetDocument, GetOrderLine, Details and CreateDocument all choose types by it. Scan validates the
 * order and redirects to Details with clear=true, which wipes the line cookies. ChooseParties then
 * walks a line through lot, location and quantity steps and writes the result to cookies. A POST
 * to Details with "Potwierdź" runs CreateDocument and RemovePartiesFromLocations together through
 * InvokeInTransaction.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Hydra.Core;
using Hydra.Enova;
using Worm;
using Worm.Ui.Core;
using Logistyka.Web.Extensions;
using Worm.Authentication;
using Logistyka.Web.Models;
using Logistyka.Web.Models.Order;
using LorvirixUser = Lorvirix.Manufacture.Business.User;
using LorvirixHMDocument = Lorvirix.Manufacture.Business.HMDocument;
using LorvirixHMDocumentLot = Lorvirix.Manufacture.Business.HMDocumentLot;
using LorvirixHMDocumentKind = Lorvirix.Manufacture.Business.HMDocumentKind;
using LorvirixHmDocumentLine = Lorvirix.Manufacture.Business.HmDocumentLine;
using LorvirixDocumentState = Lorvirix.Manufacture.Business.DocumentState;
using WorkOrderPurchase = Lorvirix.Manufacture.Business.WorkOrderPurchase;
using WorkOrder = Lorvirix.Manufacture.Business.WorkOrder;
using WorkOrderType = Lorvirix.Manufacture.Business.WorkOrderType;
using WorkOrderForm = Lorvirix.Manufacture.Business.WorkOrderForm;
using PurchaseState = Lorvirix.Manufacture.Business.PurchaseState;
using MasterPurchase = Lorvirix.Manufacture.Business.MasterPurchase;
using Link = Lorvirix.Manufacture.Business.Link;
using BusinessObject = Lorvirix.Manufacture.Business.BusinessObject;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using Lorvirix.Manufacture.Location;
using Settings = Logistyka.Web.Settings;
using System.Transactions;
using IsolationLevel = System.Transactions.IsolationLevel;
using Location = Lorvirix.Manufacture.Location.Location;
using DocumentType = Logistyka.Web.Models.Order.DocumentType;

namespace Logistyka.Web.Controllers
{
    [AuthorizeAccess()]
    public class OrderController: SessionController
    {
        /// <summary>
        /// Skanowanie zamówienia klienta jako wydania na zamówienie klienta
        /// </summary>
        public ActionResult ScanIssue()
        {
            // Mode must be set before GetDocument, because GetDocument picks WorkOrderPurchase or
            // SalesOrderDocument from it.
            Models.Order.DocumentData.Mode = DocumentType.Issue;
            return View(GetDocument());
        }

        /// <summary>
        /// Skanowanie zamówienia klienta jako rezerwacji na zamówienie klienta
        /// </summary>
        public ActionResult ScanReservation()
        {
            Models.Order.DocumentData.Mode = DocumentType.Reservation;
            return View(GetDocument());
        }

        /// <summary>
        /// Skanowanie zamówienia klienta jako przyjęcia na zamówienie własne 
        /// </summary>
        public ActionResult ScanOwn()
        {
            Models.Order.DocumentData.Mode = DocumentType.Purchase;
            return View(GetDocument());
        }

        /// <summary>
        /// Skanowanie zlecenia jako przyjęcia PWT w ramach pracy na MM
        /// </summary>
        public ActionResult ScanMmPwt()
        {
            Models.Order.DocumentData.Mode = DocumentType.MmPwt;
            return View(GetDocument());
        }


        /// <summary>
        /// Skanowanie zamówienia.
        /// </summary>
        /// <param name="orderId">Identyfikator zamówienia.</param>
        [HttpPost]
        public ActionResult Scan(int? orderId)
        {
            // GetOrCreate is used, so a missing id gives a document with IsNew set, which is
            // treated as "not found" below.
            var document = GetDocument(orderId);
            if (!document.IsNew)
            {
                // An own order's contractor shortcut must be the configured prefix followed by a
                // store code; GetStore returns null when it is not.
                if (Models.Order.DocumentData.Mode == DocumentType.Purchase && GetStore(document.Contractor) == null)
                {
                    ModelState.AddModelError("error",
                        $"Kod kontrahenta na zamówieniu własnym powinien zaczynać się od {Settings.Instance.MmToOrderContractorPrefix} a natępnie powinien występować kod magazynu");
                }
                else
                {
                    if (Models.Order.DocumentData.Mode == DocumentType.MmPwt)
                    {
                        // If any line already reports a packed quantity, the user is asked whether
                        // to continue instead of being sent straight to Details.
                        var data = new WorkOrderPurchaseData(document);
                        if (data.Lines.Any(ln => ln.PackedQty > 0))
                            return View("ContinueQuestion", document);
                    }
                    else
                    {
                        var data = new OrderDocumentData((ILinedDocument)document);
                        if (data.Lines.Any(ln => ln.PackedQty > 0))
                            return View("ContinueQuestion", document);
                    }
                    // clear=true makes Details delete the line cookies before showing the order.
                    return RedirectToAction("Details", "Order", new {orderId = orderId, clear = true});
                }
            }
            else
            {
                ModelState.AddModelError("error",
                            $"Zamówienie o Id='{orderId}' nie istnieje");
            }
            // On error the scan view for the current mode is shown again with an empty document;
            // the default branch covers Issue and any other mode such as Wdp.
            switch (Models.Order.DocumentData.Mode)
            {
                case DocumentType.Reservation:
                    return View("ScanReservation", GetDocument());
                case DocumentType.Purchase:
                    return View("ScanOwn", GetDocument());
                case DocumentType.MmPwt:
                    return View("ScanMmPwt", GetDocument());
                default:
                    return View("ScanIssue", GetDocument());
            }
        }


        /// <summary>
        /// Szczegóły zamówienia. Pozycje zamówienia do przyjęcia.
        /// </summary>
        /// <param name="orderId">Identyfikator zamówienia</param>
        /// /// <param name="clear">Jeśli true to czyści sesję ustawionych pozycji</param>
        public ActionResult Details(int orderId, bool clear = false)
        {
            // After clearing, the action redirects to itself without the flag, so a reload does
            // not wipe the cookies again.
            if (clear)
            {
                ClearCookies();
                return RedirectToAction("Details", "Order", new { orderId });
            }

            var document = GetDocument(orderId);
            DocumentData docData;
            // MmPwt reads lines from a work-order purchase; every other mode casts the sales order
            // to ILinedDocument.
            if (Models.Order.DocumentData.Mode == DocumentType.MmPwt)
            {
                docData = new WorkOrderPurchaseData(document);
            }
            else
            {
                docData = new OrderDocumentData((ILinedDocument)document);
            }
            return View(docData);
        }

        /// <summary>
        /// Szczegóły zamówienia. Pozycje zamówienia do przyjęcia.
        /// </summary>
        /// <param name="orderId">Identyfikator zamówienia</param>
        /// <param name="submit">Nazwa wywoływanego przycisku</param>
        [HttpPost]
        public ActionResult Details(int orderId, string submit)
        {
            DocumentData docData;
            var result = new Result();
            var iDocument = GetDocument(orderId);
            if(Models.Order.DocumentData.Mode == DocumentType.MmPwt)
            {
                docData = new WorkOrderPurchaseData(iDocument);
            }
            else
            {
                docData = new OrderDocumentData((ILinedDocument)iDocument);
            }
            if (result.Fail)
            {
                ModelState.AddModelError("error", result.ToString());
                return View(docData);
            }

            // Only an existing document with the button text "Potwierdź" (culture-sensitive
            // compare) creates anything; any other button just redisplays the lines.
            if (!iDocument.IsNew && String.Equals(submit, "Potwierdź", StringComparison.CurrentCulture))
            {
                // Lots are taken off locations only after the document saved successfully, and
                // both steps are handed to InvokeInTransaction as one delegate.
                Func<Result> createLinkedDocument = () =>
                {
                    Result r = CreateDocument(docData);
                    if (r.Succeed)
                    {
                        r.Append(RemovePartiesFromLocations(docData.Lines));
                    }
                    return r;
                };

                result.Append(createLinkedDocument.InvokeInTransaction(true));
                if (result.Succeed)
                {
                    // On success the line cookies for this mode are removed and the user goes to
                    // Home; on failure the errors are shown with the same lines.
                    ClearCookies();
                    return RedirectToAction("Index", "Home");
                }
                ModelState.AddModelError("error", result.ToString());
            }
            return View(docData);
        }

        private Result RemovePartiesFromLocations(IEnumerable<DocumentLineData> lines)
        {
            var result = new Result();
            // Only parties with a positive taken quantity are moved, and only from a real,
            // non-system location (LocationId not 0). For example, a party that took 3 from
            // location A gives one Move of 3 from A to no location.
            var parties = lines.SelectMany(ln => ln.Parties.Where(pr => pr.TakenQty > 0 && pr.Stock.LocationId != 0 && !pr.Stock.Location.IsSystem)).ToArray();
            foreach (PartData data in parties)
            {
                // Each Move result is appended and the loop keeps going after a failure, so every
                // error is reported together.
                result.Append(Location.Move(data.Stock.Location, null, data.Stock.Lot, data.TakenQty, null));
            }
            return result;
        }

        /// <summary>
        /// Wybór partii z lokacji oraz wpisanie ilości pobieranej.
        /// </summary>
        /// <param name="lineId">Identyfikator wiersza zamówienia.</param>
        public ActionResult ChooseParties(int lineId)
        {
            // The GET starts the line at step 1.
            return View(GetOrderLine(lineId));
        }

        /// <summary>
        /// Wybór partii z lokacji oraz wpisanie ilości pobieranej.
        /// </summary>
        /// <param name="lineId">Identyfikator wiersza zamówienia.</param>
        /// <param name="lotShortcut">Oznaczenie kodu kreskowego partii.</param>
        /// <param name="takenQty">Ilość pobrana</param>
        /// <param name="locationId">Identyfikator lokacji magazynowej.</param>
        /// <param name="currentStep">Aktualny krok na którym użytkownik pracuje.</param>
        /// <param name="submit">Nazwa wywoływanego przycisku akcji</param>
        [HttpPost]
        public ActionResult ChooseParties(int lineId, string lotShortcut,
            double? takenQty, int? locationId, int currentStep, string submit)
        {
            // The line is rebuilt at the step the form posted. The submitted lot, location and
            // quantity are set on it, and MoveNext validates them and advances the step.
            var line = GetOrderLine(lineId, currentStep);
            // The lot is found or created by its barcode shortcut for this line's article.
            line.CurrentLot = LotExtensions.GetOrCreate(lotShortcut, null, line.Article.Id);
            line.CurrentLocation = Location.GetOrCreate(locationId);
            line.CurrentQty = takenQty;
            line.MoveNext();
            if (!line.IsValid)
            {
                ModelState.AddModelError("error", line.StepError);
            }
            else if (line.CurrentStep == 4)
            {
                // At step 4 the taken quantity and whether it is positive are stored under the
                // line's cookie key. For example, 2.5 is stored as "2.5" and "True"; a null
                // quantity gives an empty string and "False".
                CookieHelper.SetValue(line.CookieKey + "TakenQty", takenQty.ToString());
                CookieHelper.SetValue(line.CookieKey + "IsOk", (takenQty > 0).ToString());
                return RedirectToAction("ChoosePartiesView", new { lineId = line.Id });
            }

            return View("ChooseParties", line);
        }

        /// <summary>
        /// Przejście dalej wyboru kolejnej partii zamówienia
        /// lub do widoku wyboru partii
        /// </summary>
        /// <param name="lineId">Id pozycji zamówienia</param>
        public ActionResult ChoosePartiesView(int lineId)
        {
            var line = GetOrderLine(lineId);
            // A line whose quantity left to pack is within double.Epsilon of zero is done, so the
            // user returns to the order; otherwise the user picks another lot.
            return Math.Abs(line.ToPackQty) <= double.Epsilon 
                ? RedirectToAction("Details", new { orderId = line.DocumentId }) 
                : RedirectToAction("ChooseParties", new { lineId });
        }

        private Result CreateDocument(DocumentData documentData)
        {
            var result = new Result();
            // At least one line must have a packed quantity, or nothing is saved.
            if (documentData.Lines.FirstOrDefault(ln => ln.PackedQty > 0) == null)
            {
                result.AddError("Żadna pozycja nie została wybrana.");
                return result;
            }

            // The warehouse document is always issued from the store configured for the current
            // device.
            var store = DeviceConfig.Current.Store;
            var storeId = store.Id;
            var documentDefShortcut = "";
            var desc = "";
            var contractorId = 0;
            SalesOrderDocument orderDoc = null;
            // The first switch takes description and contractor from the source document. MmPwt
            // uses only the purchase shortcut. Wdp keeps the defaults. Every other mode reads a
            // SalesOrderDocument and uses its consignee.
            switch (Models.Order.DocumentData.Mode)
            {
                case DocumentType.MmPwt:
                    desc = documentData.Document.Shortcut;
                    break;
                case DocumentType.Wdp:
                    break;
                default:
                    orderDoc = (SalesOrderDocument) documentData.Document;
                    desc = orderDoc.Shortcut;
                    contractorId = orderDoc.Consignee.Id;
                    break;
            }
            // The second switch picks the document definition. In Purchase mode the contractor
            // becomes the store found from the order contractor's shortcut. Wdp matches no case,
            // so its shortcut stays empty.
            switch (Models.Order.DocumentData.Mode)
            {
                case DocumentType.Reservation:
                    documentDefShortcut = Settings.RezToOrderDocumentDef.Shortcut;
                    break;
                case DocumentType.Purchase:
                    documentDefShortcut = Settings.MMToOrderDocumentDef.Shortcut;
                    contractorId = GetStore(orderDoc.Contractor).Id;
                    break;
                case DocumentType.MmPwt:
                    documentDefShortcut = Settings.MMToOrderDocumentDef.Shortcut;
                    break;
                case DocumentType.Issue:
                    documentDefShortcut = Settings.IssueToOrderDocumentDef.Shortcut;
                    LorvirixUser user = User.BusUser();
                    // The description starts with the user's initials. For example, the name "ab
                    // cd" becomes "AB CD", giving "AC", followed by the order description and the
                    // order shortcut.
                    desc = new string(
                               (string.IsNullOrEmpty(user.Name) ? user.LoginName : user.Name).ToUpper().Split(' ')
                               .Select(s => s[0]).ToArray()) + " " + orderDoc.Description + " " +
                           orderDoc.Shortcut;
                    break;
            }

            // Only Reservation mode produces a Reservation document; every other mode, MmPwt
            // included, produces an Issue.
            var def = new LorvirixHMDocument
            {
                ContractorId = contractorId,
                Date = Factory.DbNow,
                DocumentKind = Models.Order.DocumentData.Mode == DocumentType.Reservation
                    ? LorvirixHMDocumentKind.Reservation
                    : LorvirixHMDocumentKind.Issue,
                Name = documentDefShortcut,
                Description = desc,
                StoreId = storeId
            };
            // Only lines with a packed quantity become document lines.
            def.Lines.AddRange(CreateLines(documentData.Lines.Where(sdl => sdl.PackedQty > 0)));
            result.Append(def.Save());
            // If the HM document cannot be saved, no links or store document are created.
            if (result.Fail)
                return result;
            // Each new line's ForeignId is the source MasterPurchase id (set in CreateLine), which
            // is linked to the line. The master is then reloaded and closed once none of its
            // purchases has anything left to issue.
            if (Models.Order.DocumentData.Mode == DocumentType.MmPwt)
            {
                var master = (WorkOrderPurchase) documentData.Document;
                // The work order of the master's first line supplies the type and form used below.
                WorkOrder workOrder = master.Lines.FirstOrDefault().WorkOrder;
                WorkOrderType wot = workOrder.WorkOrderType;
                foreach (var hdl in def.Lines)
                {
                    Link.CreateLink(BusinessObject.MasterPurchase, BusinessObject.HmDocumentLine, hdl.ForeignId, hdl.Id, null, null);
                    hdl.Save();
                }
                master.Reload(true);
                if (master.Purchases.All(p => Math.Abs(p.ToIssueQty) < Double.Epsilon))
                {
                    master.PurchaseState = PurchaseState.Closed;
                    master.Save();
                }

                // Form All gives Reserve for work order type "ZPZ" and Own for other types; any
                // other form gives Current. The contractor is then switched to the type's output
                // store and the document is saved again.
                def.SetConfirm(Confirm.ToConfrim,
                    workOrder.WorkOrderForm == WorkOrderForm.All
                        ? (workOrder.WorkOrderType.Symbol == "ZPZ" ? ConfirmDocType.Reserve : ConfirmDocType.Own)
                        : ConfirmDocType.Current);
                def.ContractorId = wot.OutputStoreId;
                def.Save();
            }
            if (def.ForeignId != DbObject.ZeroId)
                return result; // dokument był już przekazany do enovy
            // The store document is built from the saved HM document. Reservation and Purchase
            // also set the target store from ContractorId.
            var doc = LorvirixHMDocument.CreateStoreDocument(def);
            switch (Models.Order.DocumentData.Mode)
            {
                case DocumentType.Reservation:
                case DocumentType.Purchase:
                    doc.StoreTo = Store.Get(def.ContractorId);
                    break;
            }

            var documentDef = doc.DocumentDef;
            // For a sales order, a child relation between the new document's definition and the
            // order's definition must exist in Enova. If it does not, the method returns with an
            // error before the store document is saved.
            if (orderDoc != null)
            {
                var rDef = ChildRelationDef.GetRelation(documentDef.Id, orderDoc.DocumentDefId);
                if (rDef == null)
                    result.AddError("Brak zdefiniowanej relacji dokumnetów " + orderDoc.DocumentDef.Shortcut + "-" +
                                    documentDef.Shortcut + " w Enova");
                if (result.Fail)
                    return result;
                var relation = DocumentRelation.Create(rDef, orderDoc, doc);
                doc.ChildRelations.Add(relation);
            }
            // MmPwt documents are saved as Accomplish; all others are left in Buffor.
            result.Append(LorvirixHMDocument.SaveStoreDocument(def, doc,
                Models.Order.DocumentData.Mode == DocumentType.MmPwt ? LorvirixDocumentState.Accomplish : LorvirixDocumentState.Buffor));
            return result;
        }

        private static IStore GetStore(IContractor contractor)
        {
            // The pattern must match the whole shortcut: the prefix, then word characters captured
            // as "store". For example, prefix P with shortcut "PMAG1" gives store code MAG1, which
            // is looked up by name.
            Regex regex = new Regex("^" + Settings.Instance.MmToOrderContractorPrefix + @"(?<store>\w+)$");
            Match match = regex.Match(contractor.Shortcut);
            if (!match.Success)
                return null;
            return NamedEnovaObject<Store>.Get(match.Groups["store"].Value);
        }

        private IEnumerable<LorvirixHmDocumentLine> CreateLines(
            IEnumerable<DocumentLineData> linesData)
        {
            // The Select is lazy; it runs when AddRange enumerates it in CreateDocument.
            return linesData.Select(CreateLine);
        }

        private LorvirixHmDocumentLine CreateLine(DocumentLineData lineData)
        {
            // ForeignId keeps the source line's id on the new line, which the MmPwt branch uses to
            // link the two.
            var article = (Article) lineData.Article;
            var relation = new LorvirixHmDocumentLine
            {
                Shortcut = article.Shortcut,
                Article = article,
                Description = article.Name,
                Quantity = lineData.PackedQty,
                Um = article.Um,
                ForeignId = lineData.Id
            };
            relation.Lots.AddRange(CreateLots(lineData));
            return relation;
        }

        private static IEnumerable<LorvirixHMDocumentLot> CreateLots(DocumentLineData lineData)
        {
            // Parties with a positive taken quantity are grouped by lot shortcut and summed. For
            // example, two parties of one lot taking 2 and 3 give one lot of 5. The lot's Shortcut
            // holds the article shortcut, and Lot holds the lot shortcut.
            return lineData.Parties.Where(pr => pr.TakenQty > 0)
                .GroupBy(pr => pr.Lot.Shortcut)
                .Select(partData => new LorvirixHMDocumentLot
                {
                    State = ObjectState.New,
                    Shortcut = lineData.Article.Shortcut,
                    Quantity = partData.Sum(p => p.TakenQty),
                    Lot = partData.Key
                });
        }

        /// <summary>
        /// Czyści cookie
        /// </summary>
        private static void ClearCookies()
        {
            // The name combines "OrderLine" with the current mode's name, for example
            // OrderLineIssue.
            CookieHelper.DeleteCookies("OrderLine" + Models.Order.DocumentData.Mode);
        }

        /// <summary>
        /// Wybór określonej partii wybranej pozycji zamówienia.
        /// </summary>
        /// <param name="lineId">Identyfikator wiersza zamówienia.</param>
        /// <param name="lotShortcut">Oznaczenie kodu kreskowego partii.</param>
        /// <param name="locationId">Identyfikator lokacji magazynowej.</param>
        public ActionResult ChoosePart(int lineId, string lotShortcut, int locationId)
        {
            // Picking a lot from a list reuses the POST handler at step 2 with no quantity, so the
            // lot and location are set and MoveNext moves on to the quantity.
            return ChooseParties(lineId, lotShortcut, null, locationId, 2, null);
        }

        /// <summary>
        /// Pobiera odpowiednie dane z pozycji dokumentu
        /// </summary>
        private static DocumentLineData GetOrderLine(int lineId, int currentStep = 1)
        {
            // In MmPwt mode the line id refers to a MasterPurchase; otherwise it refers to a sales
            // order line.
            if (Models.Order.DocumentData.Mode == DocumentType.MmPwt)
                return new PurchaseLineData(MasterPurchase.Get(lineId), currentStep);
            
            return new OrderLineData(SalesOrderDocumentLine.Get(lineId), currentStep);
        }

        /// <summary>
        /// Wywołuje metodę GetOrCreate dla odpowiedniego typu dokumentu względem tego, czy ten zostal wgrany.
        /// </summary>
        private static IDocument GetDocument(int? docId = null)
        {
            // With no id, GetOrCreate gives the empty document that the scan views are rendered
            // with.
            if (Models.Order.DocumentData.Mode == DocumentType.MmPwt)
                return WorkOrderPurchase.GetOrCreate(docId);

            return SalesOrderDocument.GetOrCreate(docId);
        }
    }
}
