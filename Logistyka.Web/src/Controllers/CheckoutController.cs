/*
 * Registers a scanned work order at a checkpoint process. The GET action picks the process for the
 * device's default work center, and the POST action validates the scan and saves a routing line.
 * Validation uses each process's OrdinalNo feature: the process numbered one lower must already be
 * registered for the work order, and the same process must not be registered twice. After a
 * successful save, ordinal 1 marks the sales order 'P' and puts the work order in progress. The
 * highest-numbered process creates the issues, closes the work order and marks the order 'M'.
 * Markers go to the order table and through a shared static Sync client, and a cookie counts
 * successful reads.
 */
using ApiSync;
using Hydra.Enova;
using Logistyka.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Features;
using static Worm.Factory;
using Result = Worm.Result;

namespace Logistyka.Web.Controllers
{
    public class CheckoutController : SessionController
    {
        /// <summary>
        /// Puts the first argument as the label and the second in smaller type inside parentheses.
        /// </summary>
        private const string MessageFormat = "{0} <span style=\"font-size:0.7em\">({1})</span> ";

        /// <summary>
        /// Created lazily by the Sync property and shared by every controller instance in the
        /// process.
        /// </summary>
        private static Sync _sync;

        /// <summary>
        /// Returns the stored single-value int definition "OrdinalNo" for Process, creating and
        /// saving it first when it is missing. The lookup runs again on each access.
        /// </summary>
        private static FeatureDef OrderNoFDef
        {
            get
            {
                var fd = FeatureDef.Get(typeof(Process), "OrdinalNo") ??
                         FeatureDef.Create(FeatureDefKind.SingleValue, typeof(Process), typeof(int), "OrdinalNo");
                if (fd.IsNew)
                    fd.Save();

                return fd;
            }
        }

        /// <summary>
        /// Shows the first loaded process whose work center matches the device's default work
        /// center, or null when none matches. manualMode only sets a ViewBag flag for the view.
        /// </summary>
        public ActionResult Index(bool manualMode = false)
        {
            var wcId = DeviceConfig.Current.DefaultWorkCenter.Id;
            var process = DbObject<Process>.All().Load()
                .FirstOrDefault(p => p.WorkCenter.Id == wcId);
            if (manualMode)
            {
                ViewBag.ManualMode = true;
                return View(process);
            }

            return View(process);
        }

        /// <summary>
        /// Validates a scan of workOrderId at processId and registers it. Errors go to ModelState
        /// and ViewBag.Error; on success the GET view is rendered with a message.
        /// </summary>
        [HttpPost]
        public ActionResult Index(int processId, int? workOrderId)
        {
            // Clears binding state so that ModelState.IsValid below reflects only errors added by
            // AddError.
            ModelState.Clear();
            var process = DbObject<Process>.Get(processId);
            // The returned work order may be new and unsaved; that case is reported below through
            // IsNew.
            var wo = DbObject<WorkOrder>.GetOrCreate(workOrderId);
            var salesOrder = wo.SalesOrderDocument;
            if (OrderNoFDef == null)
            {
                AddError("Brak utworzonej definicji cechy Procesu technologicznego - OrdinalNo");
            }
            else
            {
                // A process without an OrdinalNo value counts as 0, so both the previous-process
                // check and the first-process marker are skipped.
                var currentNo = Convert.ToInt32(process.Features["OrdinalNo"].Value ?? 0);
                // With read-order checking on, process N requires a routing line for process N-1.
                // For example, at N=3 the work order must already have a line for the process with
                // OrdinalNo 2.
                if (Settings.Instance.CheckReadOrder && currentNo > 1)
                {
                    var prevProcess = DbObject<Process>.All().Load()
                        .FirstOrDefault(pr => Convert.ToInt32(pr.Features["OrdinalNo"].Value ?? 0) == currentNo - 1);
                    if (prevProcess == null)
                    {
                        AddError($"Brak procesu o numerze {currentNo - 1}");
                    }
                    else if (wo.RoutingLines.All(r => r.ProcessId != prevProcess.Id))
                    {
                        AddError($"{salesOrder.Shortcut} <span style=\"font-size:0.7em\">({wo.Shortcut})</span> " +
                                 $" brak rejestracji poprzedniego procesu - {prevProcess}");
                    }
                }

                if (wo.IsNew)
                    AddError("Zły kod: WO" + workOrderId);

                // A work order can be registered only once per process.
                if (wo.RoutingLines.Any(r => r.ProcessId == process.Id))
                    AddError($"{salesOrder.Shortcut} <span style=\"font-size:0.7em\">({wo.Shortcut})</span> " +
                             $" było rejestrowane");

                // Any AddError call above makes the state invalid, so nothing is saved.
                if (ModelState.IsValid)
                {
                    // The new line takes its BOM, line id and planned quantity from
                    // wo.WorkOrderLine.
                    var line = new RoutingLine { Process = process, WorkOrderBOM = wo.WorkOrderLine.BOM };
                    line.WorkOrderLineId = wo.WorkOrderLine.Id;
                    line.Quantity = wo.WorkOrderLine.PlanQty;
                    var result = line.Save();
                    if (result.Succeed)
                    {
                        // The first process in the sequence starts the order: it sets marker 'P'
                        // on the sales order and state InProgress on the work order.
                        if (currentNo == 1)
                        {
                            SetOrderMarker(wo, 'P');
                            wo.WorkOrderState = WorkOrderState.InProgress;
                            wo.Save();
                        }

                        // At the last process, issues are created and the work order is closed;
                        // marker 'M' is set only if all of that succeeded.
                        if (IsLast(process))
                        {
                            result.Append(CreateIssues(wo));
                            if (result.Succeed) SetOrderMarker(wo, 'M');
                        }

                        if (result.Succeed)
                        {
                            ViewBag.Message =
                                $"{salesOrder.Shortcut} <span style=\"font-size:0.7em\">({wo.Shortcut})</span> zarejestrowano";

                            // ReadsNo counts successful registrations in a cookie; ClearCounter
                            // resets it to 0.
                            var readsNo = CookieHelper.GetValue<int?>("ReadsNo") ?? 0;
                            CookieHelper.SetValue("ReadsNo", readsNo + 1);

                            // Renders the GET view directly rather than redirecting, so
                            // ViewBag.Message set above reaches the view.
                            return Index(false);
                        }
                    }

                    // Reached when the save or the issue creation failed; the combined result text
                    // becomes the error.
                    AddError(result.ToString());
                }
            }

            return View(process);
        }

        /// <summary>
        /// Acts only when the work order has a saved sales order. It writes the character's byte
        /// code to the Znacznik column ('P' becomes 80, 'M' becomes 77). It then sends the marker's
        /// title, or an empty string when none is found, to the Sync service keyed by the order's
        /// Guid.
        /// </summary>
        private void SetOrderMarker(WorkOrder workOrder, char mark)
        {
            var salesOrder = workOrder.SalesOrderDocument;
            if (salesOrder != null && !salesOrder.IsNew)
            {
                var markByte = (byte)mark;
                Provider.ExecuteNonQuery($"UPDATE HM.ZO SET Znacznik={markByte} WHERE ZO.Id={salesOrder.Id}");
                var title = GetMarkerTitle(markByte) ?? string.Empty;
                Sync.UpdateOrderProperty(null, GetGuid(salesOrder).ToString(), $@"Features|Marker={title}");
            }
        }

        /// <summary>
        /// Returns the Title of the element of kind 38 whose Shortcut equals the marker code.
        /// Returns null when no row comes back or the value is not a string.
        /// </summary>
        private static string GetMarkerTitle(int marker)
        {
            var t = Provider.ExecuteScalar(
                "SELECT Title FROM [SSCommon].[STElements] WHERE ElementKindId = 38 AND Shortcut =" + marker);
            return t as string;
        }

        /// <summary>
        /// Reads the sales order's Guid from HM.ZO and returns Guid.Empty when the query yields no
        /// Guid.
        /// </summary>
        public Guid GetGuid(SalesOrder salesOrder)
        {
            var guidObj = Provider.ExecuteScalar("SELECT Guid FROM HM.ZO WHERE Id=" + salesOrder.Id);

            return guidObj is Guid guid ? guid : default;
        }

        /// <summary>
        /// Builds the client once from the configured service URL and token and reuses it
        /// afterwards. Settings changed later are not applied to the existing client.
        /// </summary>
        private static Sync Sync
        {
            get
            {
                if (_sync != null) return _sync;

                _sync = new Sync
                {
                    ServiceUrl = Settings.Instance.AelloServiveUrl,
                    Token = Settings.Instance.AelloToken
                };

                return _sync;
            }
        }

        /// <summary>
        /// Issues the input lines first, then the output lines, into one shared Result. The work
        /// order is reloaded and closed only if both steps succeeded.
        /// </summary>
        private Result CreateIssues(WorkOrder workOrder)
        {
            var result = new Result();
            CreateIssue(workOrder, true, result);
            CreateIssue(workOrder, false, result);
            if (result.Succeed)
            {
                workOrder.Reload(true);
                workOrder.CloseWorkOrder();
            }

            return result;
        }

        /// <summary>
        /// Saves one WorkOrderIssue for each BOM line whose Input flag equals isInput, copying
        /// item, quantity, unit and store and dating it with DbNow. Nothing more happens if the
        /// result has failed or no line matched. Otherwise one document is created for the
        /// collected issues, using the first issue's store.
        /// </summary>
        private void CreateIssue(WorkOrder workOrder, bool isInput, Result result)
        {
            var issues = new List<WorkOrderIssue>();

            foreach (var bl in workOrder.BomLines.Where(bl => bl.Input == isInput))
            {
                var issue = new WorkOrderIssue
                {
                    BOMLineId = bl.Id,
                    Item = bl.Item,
                    IssueQty = bl.Quantity,
                    IssueDate = DbNow,
                    Output = bl.Output,
                    Input = bl.Input,
                    Um = bl.Um,
                    WorkOrder = bl.WorkOrder,
                    WorkOrderLine = bl.WorkOrderLine,
                    StoreId = bl.StoreId
                };

                // An issue joins the list only while the accumulated result still succeeds.
                result.Append(issue.Save());
                if (result.Succeed)
                    issues.Add(issue);
            }

            if (result.Fail || !issues.Any()) return;
            var store = issues.FirstOrDefault().Store;
            result.Append(isInput
                ? HMDocument.CreateIssueOutputDocument(issues, workOrder, store)
                : HMDocument.CreateIssueInputDocument(
                    new IssueParams(workOrder.WorkOrderType), issues, workOrder, store));
        }

        /// <summary>
        /// Compares the process's OrdinalNo with the largest value stored for that feature
        /// definition across all processes, so the highest-numbered process counts as last.
        /// </summary>
        private static bool IsLast(Process process)
        {
            var fId = OrderNoFDef.Id;
            var maxOrdinalNo = DbObject<Feature>.Where(f => f.DefinitionId == fId).Load()
                .Select(f => Convert.ToInt32(f.Value)).Max();

            return (int)(process.Features["OrdinalNo"].Value ?? 0) == maxOrdinalNo;
        }

        /// <summary>
        /// Overwrites ViewBag.Error, so the view shows the latest message, and also records the
        /// message through the base controller.
        /// </summary>
        private void AddError(string message)
        {
            ViewBag.Error = message;
            base.AddError(message);
        }

        /// <summary>
        /// Resets the ReadsNo cookie to 0 and redirects to Index, keeping the manual-mode flag.
        /// </summary>
        public ActionResult ClearCounter(bool manualmode)
        {
            CookieHelper.SetValue("ReadsNo", 0);
            return RedirectToAction("Index", new { manualMode = manualmode });
        }
    }
}
