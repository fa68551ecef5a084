/*
 * Drives the warehouse screens for recording work order output, input, closing, returns, MM
 * document confirmation and label printing. Each screen is a pair of MVC actions. The GET shows a
 * step-based model. The POST reads the label of the pressed button, moves the model with MovePrev
 * or MoveNext, and then either redirects or shows the view again with the model's StepError. Many
 * saves run through HmSystemExtensions.InvokeInTransaction, and the Result decides between an
 * error and a redirect, often through RedirectToBack, which prefers a local ReturnUrl. The
 * form-based flows share the Validate helper and the "Register" view.
 */
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Logistyka.Web.Models;
using Logistyka.Web.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Features;
using Worm.Ui.Core;
using Worm.Ui.Core.Reports;
using Logistyka.Web.Models.Synteza;
using MProcess = Lorvirix.Manufacture.Business.Process;
using Schedule = Lorvirix.Manufacture.Business.Schedules.Schedule;
using System.Text.RegularExpressions;

namespace Logistyka.Web.Controllers
{
    [AuthorizeAccess]
    public class WorkOrderIssueController : SessionController
    {
        /// <summary>
        /// Shows the output wizard. A missing "done" feature definition or a missing
        /// quality-control store setting adds an error but does not stop the view from rendering.
        /// When the bound model's WorkOrder reports IsNew, a fresh WorkOrderOutput for documentType
        /// replaces the bound model, and its other bound values are dropped. Otherwise the bound
        /// model is shown again as it is.
        /// </summary>
        public ActionResult Create(WorkOrderOutput model, string documentType)
        {
            if (WorkOrderDataBase.DoneFDef == null)
            {
                AddError("Brak definicji cechy \"Zakonczona\" w obiekcie Paczka");
            }

            if (string.IsNullOrEmpty(Settings.Instance.QualityControlStore))
            {
                AddError("Nie ustawiony magazyn Kontroli jakości (Settings.ini - QualityControlStore)");
            }

            // At step 3 of a sub-product order, a lot number is set before rendering; the Result
            // passed in is not read afterwards.
            if (model.CurrentStep == 3 && model.IsSubProductOrder)
            {
                model.SetLotNumber(new Result());
            }

            return View("Create", model.WorkOrder.IsNew ? new WorkOrderOutput(documentType) : model);
        }

        /// <summary>
        /// Dispatches on the label of the pressed button. ConfirmQuestionStep records which
        /// question the dialog is showing: 1 asks whether to exceed the planned quantity, 2 asks
        /// whether to finish the lot, and 3 is the last warning before finishing. The "Tak" and
        /// "Nie" answers branch on that value. A post without a button behaves like the default
        /// case. Every path that does not redirect ends at the validity check and shows the
        /// "Create" view again.
        /// </summary>
        [HttpPost]
        public ActionResult Create(WorkOrderOutput model, string documentType, string submit)
        {
            // Clearing ModelState makes the view render the model values changed below rather than
            // the posted form values, and it leaves only the errors added in this request.
            ModelState.Clear();
            
            if (submit != null)
            {
                switch (submit)
                {
                    case "Wstecz":
                        model.MovePrev();
                        break;
                    case "Zapisz":
                    case "Zakończ":
                        // The planned-quantity check applies only to ZPZ and ZPN orders.
                        if (model.DocumentType == "ZPZ" || model.DocumentType == "ZPN")
                        {
                            // Example: PlanQty 100, RegisteredQty 80 and IssueQty 25 give 105 >
                            // 100, so question 1 is shown instead of saving. With IssueQty 20 the
                            // sum equals 100 and the save goes ahead.
                            if (model.WorkOrder.WorkOrderLine.PlanQty < model.RegisteredQty + (decimal)model.IssueQty)
                            {
                                model.DialogMsg = "Ilość rozliczana przekracza ilość zaplanowaną w zleceniu. Czy rozliczyć?";
                                model.ConfirmQuestionStep = 1;
                                // Breaking here skips the save; the answer arrives as a later
                                // "Tak" or "Nie" post with ConfirmQuestionStep 1.
                                break;
                            }
                        }

                        // Orders other than ZP are saved at once with their package marked for
                        // closing. A ZP order first asks whether to finish the lot.
                        if (model.DocumentType != "ZP")
                        {
                            var result = SaveModel(model, true);
                            if (result.Succeed)
                            {

                                return RedirectAfterSaveModel(model, result);
                            }
                            ModelState.AddModelError("error", string.Join(" ", result.Errors));
                        }
                        else
                        {
                            // IssueDescription holds the chosen lot shortcuts, joined with ';'
                            // when the model comes from ChooseIssuedPart.
                            model.DialogMsg = "Czy zakończyć partię " + model.IssueDescription + "?";
                            model.ConfirmQuestionStep = 2;
                        }

                        break;
                    case "Tak":
                        // Yes to the over-plan question saves exactly as an in-plan save would,
                        // with the package marked for closing.
                        if (model.ConfirmQuestionStep == 1)
                        {
                            var saveResult = SaveModel(model, true);
                            if (saveResult.Succeed)
                            {
                                return RedirectAfterSaveModel(model, saveResult);
                            }
                            ModelState.AddModelError("error", string.Join(" ", saveResult.Errors));
                            break;
                        }

                        // A failed save in step 1 leaves the switch above, so only steps 2 and 3
                        // or a start confirmation reach here.
                        if (model.ConfirmQuestionStep == 2)
                        {
                            // Yes to finishing the lot saves nothing yet; the second warning (step
                            // 3) must also be confirmed.
                            model.DialogMsg = "UWAGA, po tym kroku nie będzie można nic dorejestrować do tej partii. Czy na pewno? ";
                            model.ConfirmQuestionStep = 3;
                        }
                        else if (model.ConfirmQuestionStep == 3)
                        {
                            // A model already flagged PackageToClose, which ChooseIssuedPart sets
                            // for the "Zakończ" button, calls ClosePackage instead of saving. Its
                            // Result then goes through the same redirect as a save.
                            var result = model.PackageToClose ? model.ClosePackage() : SaveModel(model, true);
                            if (result.Succeed)
                            {
                                return RedirectAfterSaveModel(model, result);
                            }
                            ModelState.AddModelError("error", string.Join(" ", result.Errors));
                        }
                        else
                        {
                            // With no pending question, "Tak" confirms starting the order. The
                            // model advances one step, and SetStarted runs only if that step is
                            // valid.
                            model.MoveNext();
                            if (!model.IsValid)
                            {
                                break;
                            }

                            model.SetStarted();
                        }

                        break;
                    case "Nie":
                        if (model.ConfirmQuestionStep == 1)
                        {
                            // No to the over-plan question returns to step 3 without saving, so
                            // the quantity can be changed.
                            model.CurrentStep = 3;
                        }
                        else if (model.ConfirmQuestionStep == 2 || model.ConfirmQuestionStep == 3)
                        {
                            // When the package is flagged for closing, declining saves nothing and
                            // only shows the view again.
                            if (model.PackageToClose) break ;

                            // Declining to finish a lot still saves the output, but with
                            // PackageToClose false.
                            var saveResult = SaveModel(model, false);
                            if (saveResult.Succeed)
                            {
                                return RedirectAfterSaveModel(model, saveResult);
                            }
                            ModelState.AddModelError("error", string.Join(" ", saveResult.Errors));
                        }
                        else
                        {
                            // No to any other question abandons the entry and restarts the wizard
                            // for the same document type.
                            return RedirectToAction("Create", new
                            {
                                documentType = model.DocumentType
                            });
                        }
                        break;
                    default:
                        // Any other button advances one step. A product order that reaches a valid
                        // step 2 leaves for ChooseIssuedPart to pick its lots, taking the order id
                        // and the quantity with it.
                        model.MoveNext();
                        if (model.IsProductOrder && model.CurrentStep == 2 && model.IsValid)
                        {
                            return RedirectToAction("ChooseIssuedPart", "WorkOrderIssue", new { WorkOrderId = model.WorkOrderId, IssueQty = model.IssueQty });
                        }
                        break;
                }
            }
            else
            {

                // A post without a button name is treated as "next".
                model.MoveNext();
                if (model.IsProductOrder && model.CurrentStep == 2 && model.IsValid)
                {
                    return RedirectToAction("ChooseIssuedPart", "WorkOrderIssue", new { WorkOrderId = model.WorkOrderId, IssueQty = model.IssueQty });
                }
            }

            // Clearing DialogMsg keeps a pending question from being shown next to the step error.
            if (!model.IsValid)
            {
                ModelState.AddModelError("error", model.StepError);
                model.DialogMsg = string.Empty;
            }

            return View("Create", model);
        }

        /// <summary>
        /// Stores the closing choice on the model before model.Save runs inside
        /// InvokeInTransaction. NotifyChanged is called only after a successful save.
        /// RedirectAfterSaveModel casts the returned Data to WorkOrderIssue when labels are to be
        /// printed.
        /// </summary>
        private Result SaveModel(WorkOrderOutput model, bool closePackage)
        {
            model.PackageToClose = closePackage;
            var result = HmSystemExtensions.InvokeInTransaction(model.Save);
            if (result.Succeed)
            {
                model.NotifyChanged();
            }

            return result;

        }

        /// <summary>
        /// With no labels to print (LabelQty zero or less), the user goes back to ReturnUrl or to a
        /// fresh Create for the same document type. Otherwise PrintLabel prints labels for the
        /// saved issue and receives the return URL so that it can go there afterwards.
        /// </summary>
        private ActionResult RedirectAfterSaveModel(WorkOrderOutput model, Result result)
        {
            if (model.LabelQty <= 0)
            {
                return RedirectToBack(model, RedirectToAction("Create", new
                {
                    documentType = model.DocumentType
                }));
            }

            return RedirectToAction("PrintLabel", "WorkOrderIssue", new
            {
                workOrderIssueId = ((WorkOrderIssue)result.Data).Id,
                labelQty = model.LabelQty,
                documentType = model.DocumentType,
                returnUrl = model.ReturnUrl
            });
        }

        private ActionResult RedirectToBack(WorkOrderDataBase model, ActionResult standardAction)
        {
            return string.IsNullOrEmpty(model.ReturnUrl) || !Url.IsLocalUrl(model.ReturnUrl) ? standardAction : Redirect(model.ReturnUrl);
        }

        /// <summary>
        /// Prints labelQty copies of the issue's label on Printer1, choosing the report from the
        /// order type symbol. On failure the reprint list is shown with the error. On success, with
        /// reprint false, the user goes to returnUrl or a new Create; with reprint true, the
        /// grouped reprint list is shown with the info message.
        /// </summary>
        public ActionResult PrintLabel(int? workOrderIssueId, int? labelQty, string documentType,
                                        bool reprint = false, int perPage = 20, string returnUrl = null)
        {
            var issue = DbObject.Get<WorkOrderIssue>(workOrderIssueId);
            var reportName = string.Empty;
            // ZPZ and ZPN have their own reports; every other symbol, ZP included, uses the GS1
            // report.
            switch (issue.WorkOrder.WorkOrderType.Symbol)
            {
                case "ZPZ":
                    reportName = "EtykietaMesZestaw";
                    break;
                case "ZPN":
                    reportName = "EtykietaMesNastaw";
                    break;
                default:
                    reportName = "EtykietaMesGS1";
                    break;
            }
            // labelQty travels as the "prLabelQty" report parameter. A null labelQty turns into an
            // empty string there, because Nullable.ToString returns "" without a value.
            var result = ReportHelper.QuickPrint(issue, reportName, DeviceConfig.Current.Printer1, new[] { new[] { "prLabelQty", labelQty.ToString() } });
            if (result.Fail)
            {
                ModelState.AddModelError("error", result.ToString());
                // This path lists issues through GetIssues directly, so perPage limits the raw
                // query and no grouping is applied.
                return View("ReprintLabel", GetIssues(documentType, perPage).Load());
            }

            ModelState.Clear();
            ViewBag.Info = string.Format("Wydrukowano {0} etykiety dla ZP:{1} PR:{2} NR:{3}", labelQty, issue.WorkOrder.Shortcut,
                issue.Item.Shortcut, issue.Description);
            if (!reprint)
            {
                // The redirect to Create keeps perPage in the query string along with the document
                // type.
                return string.IsNullOrEmpty(returnUrl) || !Url.IsLocalUrl(returnUrl) ?
                                (ActionResult)RedirectToAction("Create", "WorkOrderIssue",
                                new { documentType = documentType, perPage = perPage }) :
                                Redirect(returnUrl);
            }
            return View("ReprintLabel", GetWorkOrderIssues(documentType, perPage));
        }

        /// <summary>
        /// Shows recent output issues for reprinting, one per group, at most perPage of them.
        /// </summary>
        public ActionResult ReprintLabel(string documentType, int perPage = 20)
        {
            return View(GetWorkOrderIssues(documentType, perPage));
        }

        public ActionResult ReprintPackageLabel(int perPage = 20)
        {
            return View(LoadPrintedPackages(perPage));
        }

        /// <summary>
        /// Prints labelQty GS1 labels for one package and shows the package reprint list again. A
        /// missing packageId becomes an error and nothing is printed. Both the missing id and a
        /// print failure are gathered in one Result, so they reach AddError the same way. The list
        /// is reloaded with 20 packages.
        /// </summary>
        public ActionResult PrintPackageLabel(int? packageId, int labelQty)
        {
            var result = new Result();

            if (!packageId.HasValue)
            {
                result.AddError("Nie wybrano partii.");
            }
            else
            {
                var package = DbObject.Get<Package>(packageId);
                result.Append(ReportHelper.QuickPrint(package, "EtykietaMesGS1", DeviceConfig.Current.Printer1,
                    null, labelQty));
                if (result.Succeed)
                {
                    // The info line takes the order and item shortcuts from the package's work
                    // order line.
                    var wo = package.WorkOrderLine;
                    ViewBag.Info = string.Format("Wydrukowano {0} etykiety dla ZP:{1} PR:{2} NR:{3}", labelQty, wo.WorkOrderShortcut,
                        wo.Item.Shortcut, package.Shortcut);
                }
            }

            if (result.Fail)
            {
                AddError(result.ToString());
            }

            return View("ReprintPackageLabel", LoadPrintedPackages(20));
        }

        /// <summary>
        /// Returns packages whose printed-label count has reached their quantity, newest first, at
        /// most perPage. Example: perPage 20 loads the 200 newest candidates. If only 15 of them
        /// are fully printed, 15 are returned, even when older fully printed packages exist beyond
        /// those 200.
        /// </summary>
        private static List<Package> LoadPrintedPackages(int perPage)
        {
            var printedFDef = WorkOrderSubLabel.PrintedLabelQtyFDef;
            // The ObjectId column of the feature rows with this definition gives the ids of the
            // objects that carry it.
            var packageIds = DbObject.Where<Feature>(f => f.DefinitionId == printedFDef.Id)
                .GetVector<int>("ObjectId");

            // Only the Top and OrderByDesc part runs in the database. The printed-quantity filter
            // and Take run in memory after Load.
            return DbObject.WhereIn<Package>(p => p.Id, packageIds)
                .Top(perPage * 10)
                .OrderByDesc(p => p.Id)
                .Load()
                .Where(p => p.Features[printedFDef].GetValue<int>() >= p.Quantity)
                .Take(perPage)
                .ToList();
        }

        /// <summary>
        /// Loads up to perPage*10 recent output issues, keeps one per group as
        /// WorkOrderIssueGroupComparer defines it, and takes perPage. Example: perPage 20 reads at
        /// most 200 issues; if they form 12 groups, 12 are returned.
        /// </summary>
        private static List<WorkOrderIssue> GetWorkOrderIssues(string documentType, int perPage)
        {
            return
                GetIssues(documentType, perPage * 10)
                    .Load()
                    .Distinct(new WorkOrderIssueGroupComparer())
                    .Take(perPage)
                    .ToList();
        }

        /// <summary>
        /// Builds a query, not yet loaded, of output issues whose work order shortcut ends with
        /// documentType, newest IssueDate first, limited to perPage rows. Callers pass the row
        /// limit and call Load themselves.
        /// </summary>
        private static IDbObjectCommand<WorkOrderIssue> GetIssues(string documentType, int perPage)
        {
            return DbObject.Where<WorkOrderIssue>(woi => woi.WorkOrder.Shortcut.EndsWith(documentType))
                .Where(wi => wi.Output)
                .OrderByDesc(wi => wi.IssueDate)
                .Top(perPage);
        }

        public ActionResult Issue(WorkOrderInput model)
        {
            return View(model);
        }

        /// <summary>
        /// Handles the input wizard. "Zapisz" first advances, so the last step is validated before
        /// the save, and it saves only when that step is valid. "Powrót" and "Nie" leave without
        /// saving, "Home" goes to the start page, and "Tak" marks the order as started. The save
        /// passes false as the second InvokeInTransaction argument.
        /// </summary>
        [HttpPost]
        public ActionResult Issue(WorkOrderInput model, string submit)
        {
            ModelState.Clear();
            if (submit != null)
            {
                switch (submit)
                {
                    case "Wstecz":
                        model.MovePrev();
                        break;
                    case "Zapisz":
                        model.MoveNext();
                        if (!model.IsValid)
                        {
                            break;
                        }

                        var result = HmSystemExtensions.InvokeInTransaction(model.Save, false);
                        if (result.Succeed)
                        {
                            return RedirectToBack(model, RedirectToAction("Issue", new
                            {
                                documentType = model.DocumentType,
                                type = model.Type
                            }));
                        }

                        ModelState.AddModelError("error", result.ToString());
                        break;
                    case "Powrót":
                        return RedirectToBack(model, RedirectToAction("Issue", new
                        {
                            documentType = model.DocumentType,
                            type = model.Type
                        }));
                    case "Home":
                        return RedirectToAction("Index", "Home");
                    case "Tak":
                        model.SetStarted();
                        break;
                    case "Nie":
                        return RedirectToBack(model, RedirectToAction("Issue", new
                        {
                            documentType = model.DocumentType,
                            type = model.Type
                        }));
                    default:
                        model.MoveNext();
                        break;
                }
            }
            else
            {
                model.MoveNext();
            }

            if (!model.IsValid)
            {
                ModelState.AddModelError("error", model.StepError);
            }

            return View(model);
        }

        #region klasyczne

        /// <summary>
        /// All three close models are bound from the same request; documentType picks the one to
        /// show. ZP selects the product model, ZPN the sub-product model, and any other value the
        /// set model.
        /// </summary>
        public ActionResult Close(WorkOrderProductClose productModel,
                                WorkOrderSubProductClose subProductModel,
                                WorkOrderSetClose setModel, string documentType)
        {
            return View(documentType == "ZP" ? (WorkOrderClose)productModel :
                        (documentType == "ZPN" ? (WorkOrderClose)subProductModel :
                        (WorkOrderClose)setModel));
        }

        [HttpPost]
        public ActionResult Close(WorkOrderProductClose productModel,
                                        WorkOrderSubProductClose subProductModel,
                                        WorkOrderSetClose setModel, string documentType, string submit)
        {
            ModelState.Clear();
            // The same selection as the GET, so the model that is validated and saved matches the
            // one that was shown.
            WorkOrderClose model = documentType == "ZP" ? productModel :
                documentType == "ZPN" ? (WorkOrderClose)subProductModel :
                (WorkOrderClose)setModel;
            if (submit != null)
            {
                switch (submit)
                {
                    case "Wstecz":
                        model.MovePrev();
                        break;
                    // "Potwierdź" advances first and saves in a transaction only when the reached
                    // step is valid.
                    case "Potwierdź":
                        model.MoveNext();

                        if (!model.IsValid)
                        {
                            break;
                        }

                        var result = HmSystemExtensions.InvokeInTransaction(model.Save);
                        if (result.Succeed)
                        {
                            // After a successful close, the user goes to ReturnUrl or to a fresh
                            // Close for the same document type.
                            return RedirectToBack(model, RedirectToAction("Close", new { documentType = model.DocumentType }));
                        }

                        ModelState.AddModelError("error", result.ToString());
                        break;
                    default:
                        model.MoveNext();
                        break;
                }
            }
            else
            {
                model.MoveNext();
            }

            if (!model.IsValid)
            {
                ModelState.AddModelError("error", model.StepError);
            }

            return View(model);
        }
        #endregion

        public ActionResult Return(string documentType)
        {
            return View(new WorkOrderReturn(documentType));
        }

        /// <summary>
        /// Buttons are handled only when no code was scanned. A post carrying ScanedCode skips the
        /// switch and reaches only the validity check. A null submitBtn without a scan falls into
        /// the default case and advances.
        /// </summary>
        [HttpPost]
        public ActionResult Return(WorkOrderReturn model, string submitBtn)
        {
            ModelState.Clear();

            if (string.IsNullOrEmpty(model.ScanedCode))
            {
                switch (submitBtn)
                {
                    case "Wstecz":
                        model.MovePrev();
                        break;
                    case "Potwierdź":
                        model.MoveNext();
                        if (!model.IsValid)
                        {
                            break;
                        }
                        var result = HmSystemExtensions.InvokeInTransaction(model.Save);
                        if (result.Succeed)
                        {
                            // After a successful return, Return restarts for the document type;
                            // ReturnUrl is not read here.
                            return RedirectToAction("Return", new { documentType = model.DocumentType });
                        }
                        ModelState.AddModelError("error", result.ToString());
                        break;
                    default:
                        model.MoveNext();
                        break;
                }

            }

            if (!model.IsValid)
            {
                ModelState.AddModelError("error", model.StepError);
            }

            return View(model);
        }

        /// <summary>
        /// Opens the lot choice for one BOM line at step 2. issueType records which screen "Powrót"
        /// should rebuild.
        /// </summary>
        public ActionResult ChooseLine(int bomLineId, int workOrderId, InputIssueType issueType, string returnUrl)
        {
            return View(new BomLineIssue
            {
                BomLineId = bomLineId, WorkOrderId = workOrderId,
                Type = issueType, CurrentStep = 2,
                ReturnUrl = returnUrl
            });
        }

        /// <summary>
        /// Opens article stock at step 2. mode decides whether "Powrót" goes to Return or to
        /// OutOfOrderIssue.
        /// </summary>
        public ActionResult ChooseArticle(int articleId, int workOrderId, ReturnMode mode, string documentType)
        {
            return View(new ArticleStock { ArticleId = articleId, WorkOrderId = workOrderId, CurrentStep = 2,
                Mode = mode, DocumentType = documentType
            });
        }

        /// <summary>
        /// "Powrót" rebuilds the calling screen at step 2 from model.Type. Close shows a set close,
        /// UsageAndWate shows SetIssue, and any other type shows Issue with the order's type
        /// symbol. These calls render views directly rather than redirecting, so the browser stays
        /// on the ChooseLine URL.
        /// </summary>
        [HttpPost]
        public ActionResult ChooseLine(BomLineIssue model, string submitBtn)
        {
            ModelState.Clear();

            switch (submitBtn)
            {
                case "Wstecz":
                    model.MovePrev();
                    break;
                case "Powrót":
                    switch (model.Type)
                    {
                        case InputIssueType.Close:
                            return View("Close", new WorkOrderSetClose
                            {
                                WorkOrderId = model.WorkOrderId,
                                CurrentStep = 2,
                                ReturnUrl = model.ReturnUrl
                            });
                        case InputIssueType.UsageAndWate:
                            return View("SetIssue", new WorkOrderSetInput()
                            {
                                WorkOrderId = model.WorkOrderId,
                                CurrentStep = 2,
                                ReturnUrl = model.ReturnUrl
                            });
                        default:
                            // model.WorkOrder supplies the type symbol, so the WorkOrderId must
                            // resolve to a work order.
                            return View("Issue", new WorkOrderInput(model.WorkOrder.WorkOrderType.Symbol, model.Type) { WorkOrderId = model.WorkOrderId,
                                                                                                                        CurrentStep = 2,
                                                                                                                        ReturnUrl = model.ReturnUrl });
                    }
                default:
                    model.MoveNext();
                    break;
            }

            if (!model.IsValid)
            {
                ModelState.AddModelError("error", model.StepError);
            }

            return View(model);
        }

        /// <summary>
        /// Reopens ChooseLine at step 3 with the lot from lotshortcut already picked. Clearing
        /// ModelState keeps the query values from overriding the new model in the view.
        /// </summary>
        public ActionResult ChooseLineLot(int bomLineId, int workOrderId, InputIssueType issueType, string lotshortcut, string returnUrl)
        {
            ModelState.Clear();
            return View("ChooseLine", new BomLineIssue { BomLineId = bomLineId, WorkOrderId = workOrderId,
                Type = issueType, CurrentStep = 3, CurrentLotShortcut = lotshortcut, ReturnUrl = returnUrl
            });
        }

        /// <summary>
        /// "Powrót" in Return mode shows Return for the same order. Other modes show a new
        /// OutOfOrderIssue that keeps only the document type.
        /// </summary>
        [HttpPost]
        public ActionResult ChooseArticle(ArticleStock model, string submitBtn)
        {
            ModelState.Clear();

            switch (submitBtn)
            {
                case "Wstecz":
                    model.MovePrev();
                    break;
                case "Powrót":
                    if (model.Mode == ReturnMode.Return)
                    {
                        return View("Return", new WorkOrderReturn(model.DocumentType) {WorkOrderId = model.WorkOrderId});
                    }
                    return View("OutOfOrderIssue", new OutOfOrderIssue() {DocumentType = model.DocumentType});
                default:
                    model.MoveNext();
                    break;
            }

            if (!model.IsValid)
            {
                ModelState.AddModelError("error", model.StepError);
            }

            return View(model);
        }

        /// <summary>
        /// The ChooseArticle counterpart of ChooseLineLot: step 3 with the lot already picked.
        /// </summary>
        public ActionResult ChooseArticleLot(int articleId, string lotshortcut, int workOrderId, ReturnMode mode, string documentType)
        {
            ModelState.Clear();
            return View("ChooseArticle", new ArticleStock { ArticleId = articleId, WorkOrderId = workOrderId, CurrentStep = 3,
                CurrentLotShortcut = lotshortcut, Mode = mode, DocumentType = documentType
            });
        }
        
        /// <summary>
        /// Collects the lots chosen for a product order's output and passes them to the output
        /// wizard. It is reached by the redirect from Create and by this screen's own buttons. It
        /// builds a WorkOrderOutput at step 2 and calls the POST Create directly. That call returns
        /// the "Create" view by name, so the result renders correctly from this action.
        /// </summary>
        public ActionResult ChooseIssuedPart(LotNumberData model, string submitBtn, FormCollection formData)
        {
            if (submitBtn == "Wybierz")
            {
                // The named group takes the text between "Lot[" and "].IsChoosed"; for example,
                // the key "Lot[P123].IsChoosed" yields "P123".
                var regex = new Regex("Lot\\[(?<shortcut>.*)\\].IsChoosed", RegexOptions.Singleline);
                // Contains also accepts a combined value such as "true,false", which the MVC check
                // box helper posts for a ticked box.
                model.LotShortcut = string.Join(";", formData.AllKeys
                    .Where(k => k.StartsWith("Lot[") && formData[k].Contains("true"))
                    .Select(dv => regex.Match(dv).Groups["shortcut"].Value));
            }

            // The flow continues when the user presses "Powrót" or at least one lot is known;
            // otherwise the selection view is shown again.
            if (submitBtn == "Powrót" || !string.IsNullOrEmpty(model.LotShortcut))
            {
                // maxQty stays 0 when no lots are chosen.
                int maxQty = 0;
                var qty = model.Quantity;
                var documentType = model.WorkOrder.WorkOrderType.Symbol;
                if (!string.IsNullOrEmpty(model.LotShortcut))
                {
                    // The smallest coverage across all items in the chosen lots becomes MaxQty, so
                    // the scarcest component limits the output.
                    maxQty = model.LotShortcut.Split(';')
                        .SelectMany(shortcut => DbObject.Get<Package>(p => p.Shortcut == shortcut).Items)
                        .Select(pi =>
                        {
                            // A package item whose article has no BOM line on the order yields 0,
                            // which then becomes the minimum.
                            var bomLine = model.WorkOrder.BomLines.FirstOrDefault(bl => bl.Item.ArticleId == pi.ArticleId);
                            if (bomLine == null)
                            {
                                return 0;
                            }
                            // Available stock divided by the BOM quantity per batch unit. Example:
                            // quantity 10 with batch size 5 gives 2 per unit, and 9 available
                            // gives 4.5, which Math.Round rounds to 4, the even neighbour.
                            return (int)Math.Round(pi.Lot.Available / (double)(bomLine.Quantity / bomLine.BaseBom.BatchSize));
                        })
                        .Min();
                }
                var model2 = new WorkOrderOutput(documentType)
                {
                    WorkOrderId = model.WorkOrderId, 
                    IssueQty = qty, 
                    CurrentStep = 2, 
                    IssueDescription = model.LotShortcut, 
                    MaxQty = maxQty, 
                    ReturnUrl = model.ReturnUrl
                };
                // For a ZP order with no quantity given, IssueQty defaults to what remains of a
                // full pallet.
                if (documentType == "ZP" && Math.Abs(qty) < double.Epsilon)
                {
                    // Example: 4 boxes of 50 pieces make 200; with 120 already issued to the
                    // chosen package, IssueQty becomes 80. When no package's shortcut equals
                    // LotShortcut, as when several lots are joined by ';', the subtraction yields
                    // null and GetValueOrDefault gives 0.
                    model2.IssueQty = (model2.BoxPerPallet * model2.PcsPerBox
                                      - model.Packages.FirstOrDefault(p => p.Shortcut == model.LotShortcut)?.Features[WorkOrderDataBase.IssueQtyFDef].GetValue<int>()).GetValueOrDefault();
                }

                // "Zakończ" flags the package for closing and reaches Create as "Zakończ", which
                // for a ZP model opens the finish question. The POST Create reads
                // model2.DocumentType, not its documentType argument.
                if (submitBtn == "Zakończ")
                {
                    model2.PackageToClose = true;
                    return Create(model2, "ZP", submitBtn);
                }
                return Create(model2, "ZP", "Dalej");
            }
            return View(model);
        }

        public ActionResult ConfirmMmToPwt(string documentType)
        {
            var model = new ConfirmMmToPwtData(documentType);
            model.ClearDocs();
            return View(model);
        }

        /// <summary>
        /// Here submit carries a store shortcut rather than a button name. When a shortcut is
        /// given, the store is looked up and the model moves past the store choice. An unknown
        /// shortcut returns the model as first built, without calling ClearDocs.
        /// </summary>
        public ActionResult ConfirmMm(string documentType, string submit)
        {
            var model = new ConfirmMmZwData(documentType);
            if (!string.IsNullOrEmpty(submit))
            {
                var store = DbObject.Get<Store>(s => s.Shortcut == submit);
                if (store == null)
                {
                    AddError("Nie znaleziono magazynu " + submit);
                    return View(model);
                }
                model.Store = store;
                model.MoveNext();
            }
            model.ClearDocs();

            return View(model);
        }

        public ActionResult MmDocDetails(MmDoc model)
        {
            return View(model);
        }

        /// <summary>
        /// Confirmation takes two posts. "Potwierdź" and "Odrzuć" only set a question, DialogMsg
        /// for approval or DialogMsgRed for rejection. The answers "Tak" and "TakRed" then call
        /// Save or Reject. A failure shows the document again with the error. A success goes to the
        /// list that matches DocType.
        /// </summary>
        [HttpPost]
        public ActionResult MmDocDetails(MmDoc model, string submit)
        {
            if (submit != null)
            {
                Result result;
                switch (submit)
                {
                    case "Potwierdź":
                        model.DialogMsg = "Czy na pewno chcesz zatwierdzić dokument?";
                        return View(model);
                    case "Odrzuć":
                        model.DialogMsgRed = "Czy na pewno chcesz odrzucić dokument?";
                        return View(model);
                    case "Tak":
                        result = model.Save();
                        if (result.Fail)
                        {
                            AddError(result.ToString());
                            return View(model);
                        }

                        break;
                    case "TakRed":
                        result = model.Reject();
                        if (result.Fail)
                        {
                            AddError(result.ToString());
                            return View(model);
                        }

                        break;
                    default:
                        return View(model);
                }
                switch (model.DocType)
                {
                    case ConfirmDocType.Return:
                        // RedirectToAction turns the public properties of the passed object into
                        // route values for the list action.
                        return RedirectToAction("ConfirmMmReturn", "WorkOrderIssue", new ConfirmMmReturn());
                    case ConfirmDocType.WorkOrderMm:
                        return RedirectToAction("ConfirmMm", new ConfirmMmToPwtData(model.DocumentType));
                    default:
                        return RedirectToAction("ConfirmMmToPwt", new ConfirmMmToPwtData(model.DocumentType));
                }
            }
            return View(model);
        }

        /// <summary>
        /// The sub-label flow runs over SelectWorkOrder, ChoosePackage, SubLotQuantity and
        /// PrintSubLot. Each renders the shared "Register" view with a WorkOrderSubLabelForm at its
        /// stage. Each POST validates that stage and redirects to the next one, carrying the ids
        /// gathered so far in the query string.
        /// </summary>
        public ActionResult SelectWorkOrder(WorkOrderSubLabel model)
        {
            return View("Register", new WorkOrderSubLabelForm(this).WorkOrder(model));
        }

        [HttpPost]
        public ActionResult SelectWorkOrder(WorkOrderSubLabel model, string submitBtn)
        {
            // Validate returns null for a valid form, so the ?? falls through to the redirect.
            var action = Validate(new WorkOrderSubLabelForm(this).WorkOrder(model));
            return action ?? RedirectToAction("ChoosePackage", new { workOrderId = model.WorkOrderId, returnUrl = model.ReturnUrl });
        }

        public ActionResult ChoosePackage(WorkOrderSubLabel model)
        {
            return View("Register", new WorkOrderSubLabelForm(this).Package(model));
        }

        [HttpPost]
        public ActionResult ChoosePackage(WorkOrderSubLabel model, string submitBtn)
        {
            var action = Validate(new WorkOrderSubLabelForm(this).Package(model));
            return action ?? RedirectToAction("SubLotQuantity", new { workOrderId = model.WorkOrderId, currentPackageId = model.CurrentPackageId, returnUrl = model.ReturnUrl });
        }

        public ActionResult SubLotQuantity(WorkOrderSubLabel model)
        {
            return View("Register", new WorkOrderSubLabelForm(this).Quantity(model));
        }

        /// <summary>
        /// The "Paleta" button first sets the label quantity on the model. A failure there shows
        /// the form again without running the form's own validation. Other buttons go straight to
        /// validation.
        /// </summary>
        [HttpPost]
        public ActionResult SubLotQuantity(WorkOrderSubLabel model, string submitBtn)
        {
            var result = new Result();
            var form = new WorkOrderSubLabelForm(this).Quantity(model);
            switch (submitBtn)
            {
                case "Paleta":
                    result.Append(model.SetLabelQty());
                    break;
            }

            if (result.Fail)
            {
                ModelState.AddModelError("error", result.ToString());
                return View("Register", form);
            }
            var action = Validate(form);
            // NewShortcut and LabelQty travel in the query string because the next request binds
            // the model from it.
            return action ?? RedirectToAction("PrintSubLot", new
                {
                    workOrderId = model.WorkOrderId,
                    currentPackageId = model.CurrentPackageId,
                    newShortcut = model.NewShortcut,
                    labelQty = model.LabelQty,
                    returnUrl = model.ReturnUrl
                });
        }

        public ActionResult PrintSubLot(WorkOrderSubLabel model)
        {
            return View("Register", new WorkOrderSubLabelForm(this).Last(model));
        }

        /// <summary>
        /// "Drukuj" changes the package shortcut and prints, and both calls run whatever the first
        /// returns. Success goes to ReturnUrl or back to SelectWorkOrder. Otherwise the quantity
        /// stage is shown again, with any errors.
        /// </summary>
        [HttpPost]
        public ActionResult PrintSubLot(WorkOrderSubLabel model, string submitBtn)
        {
            var result = new Result();
            if (submitBtn == "Drukuj")
            {
                result.Append(model.EditPackageShortcut());
                result.Append(model.Print());
                if (result.Succeed)
                {
                    return RedirectToBack(model, RedirectToAction("SelectWorkOrder"));
                }
            }
            if (result.Fail)
            {
                ModelState.AddModelError("error", result.ToString());
            }
            return View("Register", new WorkOrderSubLabelForm(this).Quantity(model));
        }

        public ActionResult ConfirmMmReturn()
        {
            var model = new ConfirmMmReturn();
            model.ClearDocs();
            return View(model);
        }

        /// <summary>
        /// Checks that the feature definitions the sub-product flow reads exist, then shows the
        /// given model or a new one. The view is rendered even when some are missing, with
        /// ViewBag.HasError set.
        /// </summary>
        public ActionResult SubProduct(WorkorderSubProduct model = null)
        {
            ValidateFeatExist(WorkOrderDataBase.IsAlternativeFDef, "struktury 'StrukturaAlternatywna'");
            ValidateFeatExist(WorkOrderDataBase.PcsPerBoxFDef, "indeksu produkcyjnego 'IlSztWKar'");
            ValidateFeatExist(WorkOrderDataBase.BoxPerPalletFDef, "indeksu produkcyjnego 'IlKartNaPal'");
            ValidateFeatExist(WorkOrderDataBase.PcsPerBoxFDef, "indeksu produkcyjnego 'IlSzNaWarZes'");
            ValidateFeatExist(WorkOrderDataBase.LayerPerPalletFDef, "indeksu produkcyjnego 'IlWarZes'");

            return View(model ?? new WorkorderSubProduct());
        }

        /// <summary>
        /// Does nothing when the definition exists; otherwise it adds the error and sets
        /// ViewBag.HasError.
        /// </summary>
        private void ValidateFeatExist(FeatureDef fdef, string descritpion)
        {
            if (fdef == null)
            {
                AddError("Nie znaleziono cechy " + descritpion);
                ViewBag.HasError = true;
            }
        }

        /// <summary>
        /// Both "Tak" and "Nie" create the packages in a transaction. After success, "Tak"
        /// continues to the sub-label ChoosePackage for the same work order, while "Nie" returns to
        /// ReturnUrl or the issue submenu. A failed creation stays on the current step and shows
        /// the error.
        /// </summary>
        [HttpPost]
        public ActionResult SubProduct(WorkorderSubProduct model, string submitBtn)
        {
            // A local function, so every exit uses the same fallback to the issue submenu.
            ActionResult Back() => RedirectToBack(model, RedirectToAction("Submenu", "Home",
                            new { category = Modules.Issue }));

            ModelState.Clear();
            switch (submitBtn)
            {
                case "Powrót":
                    return Back();
                case "Wstecz":
                    model.MovePrev();
                    break;
                case "Nie" :
                    var res = HmSystemExtensions.InvokeInTransaction(model.CreatePackages, false);
                    if (!res.Succeed)
                    {
                        AddError(res.ToString());
                    }
                    else
                    {
                        return Back();
                    }

                    break;
                case "Tak" :
                    var result = HmSystemExtensions.InvokeInTransaction(model.CreatePackages, false);
                    if (result.Succeed)
                    {
                        return RedirectToAction("ChoosePackage", new
                        {
                            workOrderId = model.WorkOrderId
                        });
                    }

                    AddError(result.ToString());
                    break;
                default:
                    model.MoveNext();
                    break;
            }

            if (!model.IsValid)
            {
                AddError(model.StepError);
            }

            return View(model);
        }

        /// <summary>
        /// Picks a lot for one BOM line of the sub-product flow. When both a lot shortcut and a
        /// current line are bound, SetChoosed records the choice and the user goes back to
        /// SubProduct at step 2. Otherwise the lot list is shown at step 2.
        /// </summary>
        public ActionResult ChooseLot(BomLineChooseLot model, string submitBtn)
        {
            Func<ActionResult> Back = () => RedirectToAction("SubProduct", new
            {
                WorkOrderId = model.WorkOrderId,
                CurrentStep = 2,
                returnUrl = model.ReturnUrl
            });
            if (submitBtn == "Powrót")
            {
                return Back();
            }
            if (!string.IsNullOrEmpty(model.CurrentLotShortcut) && model.CurrentLine != null)
            {
                model.SetChoosed();
                return Back();
            }

            model.CurrentStep = 2;
            return View(model);
        }

        public ActionResult OutOfOrderIssue(string documentType)
        {
            return View(new OutOfOrderIssue { DocumentType = documentType });
        }

        /// <summary>
        /// "Potwierdź" requires an issue purpose and then saves without advancing a step. Success
        /// and "Powrót" both go to the submenu of model.Module; ReturnUrl is not used.
        /// </summary>
        [HttpPost]
        public ActionResult OutOfOrderIssue(OutOfOrderIssue model, string submitBtn)
        {
            ModelState.Clear();
            var returnAction = RedirectToAction("Submenu", "Home", new { category = model.Module });
            if (submitBtn != null)
            {
                switch (submitBtn)
                {
                    case "Powrót":
                        return returnAction;
                    case "Wstecz":
                        model.MovePrev();
                        break;
                    case "Potwierdź":
                        if (string.IsNullOrEmpty(model.IssuePurpose))
                        {
                            AddError("Nie został wybrany cel wydania.");
                            break;
                        }
                        var result = HmSystemExtensions.InvokeInTransaction(model.Save);
                        if (result.Succeed)
                        {
                            return returnAction;
                        }
                        AddError(result.ToString());
                        break;
                    default:
                        model.MoveNext();
                        break;
                }
            }
            else
            {
                model.MoveNext();
            }

            if (!model.IsValid)
            {
                AddError(model.StepError);
            }

            return View(model);
        }

        /// <summary>
        /// Changes the state of one document lot line and reopens its document details. The
        /// redirect rebuilds MmDoc from query values, so DocId, DocType, DocumentType and Store are
        /// all passed along. The id must name an existing HMDocumentLot.
        /// </summary>
        public ActionResult ChangeState(ConfirmDocType docType, string documentType, int id, string store)
        {
            var docLine = DbObject.Get<HMDocumentLot>(id);
            docLine.ChangeLineState();
            return RedirectToAction("MmDocDetails", new MmDoc { DocId = docLine.DocumentId, DocType = docType, DocumentType = documentType, Store = store });
        }

        /// <summary>
        /// The set label flow: PrintSetLabel picks the work order, InputLot at step 2 takes the lot
        /// and label quantity, and PrintLotLabel at step 4 prints. Each stage renders "Register"
        /// with a WorkOrderSetLabelForm.
        /// </summary>
        public ActionResult PrintSetLabel(string documentType)
        {
            return View("Register", new WorkOrderSetLabelForm(this).WorkOrder(
                new WorkOrderSetLabel { DocumentType = documentType }));
        }

        [HttpPost]
        public ActionResult PrintSetLabel(WorkOrderSetLabel model)
        {
            var form = new WorkOrderSetLabelForm(this).WorkOrder(model);
            var result = form.Validate();
            if (result.Fail)
            {
                AddErrors(result);
                return View("Register", form);
            }

            // The order id and document type go in the query string because InputLot binds its
            // model from it.
            return RedirectToAction("InputLot", new { workOrderId = model.WorkOrderId, documentType = model.DocumentType});
        }

        public ActionResult InputLot(WorkOrderSetLabel model)
        {
            model.CurrentStep = 2;
            return View("Register", new WorkOrderSetLabelForm(this).InputLot(model));
        }

        /// <summary>
        /// Advances the model. If the model or ModelState is invalid, the lot input is shown again;
        /// otherwise the user is redirected to PrintLotLabel with the lot and label quantity in the
        /// query.
        /// </summary>
        [HttpPost]
        public ActionResult InputLot(WorkOrderSetLabel model, string submitBtn)
        {
            ModelState.Clear();
            var result = new Result();
            model.MoveNext();
            if (result.Fail)
            {
                ModelState.AddModelError("error", result.ToString());
            }

            if (!model.IsValid)
            {
                ModelState.AddModelError("error", model.StepError);
            }

            if (!ModelState.IsValid)
            {
                return View("Register", new WorkOrderSetLabelForm(this).InputLot(model));
            }

            return RedirectToAction("PrintLotLabel", new { workOrderId = model.WorkOrderId,
                                                            documentType = model.DocumentType, labelQty = model.LabelQty,
                                                            lot = model.Lot });
        }

        public ActionResult PrintLotLabel(WorkOrderSetLabel model)
        {
            model.CurrentStep = 4;
            return View("Register", new WorkOrderSetLabelForm(this).PrintLot(model));
        }

        [HttpPost]
        public ActionResult PrintLotLabel(WorkOrderSetLabel model, string submitBtn)
        {
            ModelState.Clear();
            var result = new Result();
            if (submitBtn == "Drukuj")
            {
                result.Append(model.Print());
                if (result.Succeed)
                {
                    // After a successful print, the fallback restarts the set label flow with
                    // document type ZPZ, whatever the model's DocumentType is.
                    return RedirectToBack(model, RedirectToAction("PrintSetLabel",
                                                        new { documentType = "ZPZ" }));
                }
            }
            
            if (result.Fail)
            {
                ModelState.AddModelError("error", result.ToString());
            }

            if (!model.IsValid)
            {
                ModelState.AddModelError("error", model.StepError);
            }

            return View("Register", new WorkOrderSetLabelForm(this).PrintLot(model));
        }

        public ActionResult SetIssue(WorkOrderSetInput model)
        {
            return View(model);
        }

        /// <summary>
        /// Follows the Issue pattern: "Zapisz" advances and saves only when the reached step is
        /// valid. On success the fallback reopens SetIssue with type UsageAndWate.
        /// </summary>
        [HttpPost]
        public ActionResult SetIssue(WorkOrderSetInput model, string submit)
        {
            ModelState.Clear();
            if (submit != null)
            {
                switch (submit)
                {
                    case "Wstecz":
                        model.MovePrev();
                        break;
                    case "Zapisz":
                        model.MoveNext();
                        if (!model.IsValid)
                        {
                            break;
                        }

                        var result = HmSystemExtensions.InvokeInTransaction(model.Save);
                        if (result.Succeed)
                        {
                            return RedirectToBack(model, RedirectToAction("SetIssue", new
                            {
                                documentType = model.DocumentType,
                                type = InputIssueType.UsageAndWate
                            }));
                        }

                        ModelState.AddModelError("error", result.ToString());
                        break;
                    default:
                        model.MoveNext();
                        break;
                }
            }
            else
            {
                model.MoveNext();
            }

            if (!model.IsValid)
            {
                ModelState.AddModelError("error", model.StepError);
            }

            return View(model);
        }

        /// <summary>
        /// The template flow picks the work order, then a package in ChooseTemplateLot, then
        /// SaveTemplateLot saves in a transaction. After the save it returns to ReturnUrl or the
        /// module submenu.
        /// </summary>
        public ActionResult TemplateIssue(WorkOrderTemplate model)
        {
            return View("Register", new WorkOrderTemplateForm(this).WorkOrder(model));
        }

        [HttpPost]
        public ActionResult TemplateIssue(WorkOrderTemplate model, string submitBtn)
        {
            var action = Validate(new WorkOrderTemplateForm(this).WorkOrder(model));
            return action ?? RedirectToAction("ChooseTemplateLot", new { workOrderId = model.WorkOrderId, documentType = model.DocumentType });
        }

        public ActionResult ChooseTemplateLot(WorkOrderTemplate model)
        {
            return View("Register", new WorkOrderTemplateForm(this).ChooseLot(model));
        }

        [HttpPost]
        public ActionResult ChooseTemplateLot(WorkOrderTemplate model, string submitBtn)
        {
            var action = Validate(new WorkOrderTemplateForm(this).ChooseLot(model));
            return action ?? RedirectToAction("SaveTemplateLot", new { workOrderId = model.WorkOrderId, documentType = model.DocumentType,
                                                                        currentPackageId = model.CurrentPackageId, returnUrl = model.ReturnUrl});
        }

        public ActionResult SaveTemplateLot(WorkOrderTemplate model)
        {
            return View("Register", new WorkOrderTemplateForm(this).Last(model));
        }

        [HttpPost]
        public ActionResult SaveTemplateLot(WorkOrderTemplate model, string submitBtn)
        {
            var result = new Result();
            ModelState.Clear();
            if (submitBtn == "Zapisz")
            {
                // Only "Zapisz" saves; any other button shows the last stage again.
                result.Append(HmSystemExtensions.InvokeInTransaction(model.Save));
                if (result.Succeed)
                {
                    return RedirectToBack(model, RedirectToAction("Submenu", "Home", new { category = model.Module }));
                }
                AddErrors(result);
            }

            return View("Register", new WorkOrderTemplateForm(this).Last(model));
        }

        /// <summary>
        /// Returns null when the form validates, so callers can write action ?? redirect. On
        /// failure it adds the errors and returns the "Register" view of the same form.
        /// </summary>
        private ActionResult Validate(Form form)
        {
            var result = form.Validate();
            if (result.Succeed) return null;
            AddErrors(result);
            return View("Register", form);
        }

        public ActionResult Orders(WorkOrderListModel model)
        {
            return View("Register", new WorkOrderListForm(this).List(model));
        }

        /// <summary>
        /// Only "Dalej" validates and opens the details of the chosen order; any other button shows
        /// the list again.
        /// </summary>
        [HttpPost]
        public ActionResult Orders(WorkOrderListModel model, string submitBtn)
        {
            var form = new WorkOrderListForm(this).List(model);
            if (submitBtn == "Dalej")
            {
                var action = Validate(form);
                return action ?? RedirectToAction("OrderDetails", new { workOrderId = model.WorkOrderId, documentType = model.DocumentType });
            }
            return View("Register", form);
        }

        /// <summary>
        /// "Lista" opens the screen that matches the order kind, at step 2 for the chosen order,
        /// with a return URL taken from the form. Product orders open Issue as ZP with type Info,
        /// set orders open SetIssue, and all other orders open Issue as ZPN with type Usage. Any
        /// other button shows the details stage.
        /// </summary>
        public ActionResult OrderDetails(WorkOrderListModel model, string submitBtn)
        {
            var form = new WorkOrderListForm(this);
            if (submitBtn == "Lista")
            {
                if (!model.IsProductOrder)
                {
                    if (!model.IsSetOrder)
                    {
                        return RedirectToAction("Issue", "WorkOrderIssue", new
                        {
                            documentType = "ZPN",
                            type = InputIssueType.Usage,
                            returnUrl = form.ActionReturnUrl(model),
                            currentStep = 2,
                            workOrderId = model.WorkOrderId
                        });
                    }

                    return RedirectToAction("SetIssue", "WorkOrderIssue", new
                    {
                        returnUrl = form.ActionReturnUrl(model),
                        workOrderId = model.WorkOrderId, 
                        currentStep = 2
                    });
                }
                return RedirectToAction("Issue", "WorkOrderIssue", new
                {
                    documentType = "ZP",
                    type = InputIssueType.Info,
                    returnUrl = form.ActionReturnUrl(model),
                    workOrderId = model.WorkOrderId,
                    currentStep = 2
                });

            }

            var form2 = form.Details(model);
            return View("Register", form2);
        }
    }
}
