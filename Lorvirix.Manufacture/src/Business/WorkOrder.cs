/*
 * Zlecenie produkcyjne: its lines (products), their BOM lines and routing, the issues registered
 * against it, its type (documents and stores) and state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Enova;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("WorkOrder")]
    public class WorkOrder : ManufactureObject<WorkOrder>
    {
        public const string DocumentNumberMessage = "Wystawiono dokument o numerze ";

        private WorkOrderType _workOrderType;
        private WorkOrderCustomState _workOrderCustomState;
        private SalesOrder _salesOrderDocument;
        private DbSet<WorkOrderLine> _lines;
        private DbSet<BOMLine> _bomLines;
        private DbSet<RoutingLine> _routingLines;
        private DbSet<WorkOrderIssue> _issues;

        [DbField(50, FieldFlags.Indexed)]
        public string Shortcut { get; set; }

        [DbField]
        public WorkOrderState WorkOrderState { get; set; }

        [DbField]
        public WorkOrderForm WorkOrderForm { get; set; }

        [DbField]
        public int WorkOrderTypeId { get; set; }

        [DbField(FieldFlags.Nullable)]
        public int? WorkOrderCustomStateId { get; set; }

        [DbField]
        public int SalesOrderDocumentId { get; set; }

        [DbField]
        public DateTime RequiredDate { get; set; }

        [DbField(FieldFlags.Nullable)]
        public DateTime? CreatedDate { get; set; }

        public WorkOrderType WorkOrderType
        {
            get => _workOrderType ?? (_workOrderType = DbObject<WorkOrderType>.Get(WorkOrderTypeId));
            set { WorkOrderTypeId = value?.Id ?? ZeroId; _workOrderType = value; }
        }

        public WorkOrderCustomState WorkOrderCustomState
        {
            get => _workOrderCustomState ?? (_workOrderCustomState = DbObject<WorkOrderCustomState>.Get(WorkOrderCustomStateId));
            set
            {
                WorkOrderCustomStateId = value?.Id;
                _workOrderCustomState = value;
                if (value != null)
                    WorkOrderState = value.WorkOrderState;
            }
        }

        /// <summary>
        /// The sales order the work order was made for; a new (empty) one when there is none.
        /// </summary>
        public SalesOrder SalesOrderDocument
        {
            get => _salesOrderDocument ?? (_salesOrderDocument = DbObject<SalesOrder>.GetOrCreate(SalesOrderDocumentId));
            set { SalesOrderDocumentId = value?.Id ?? ZeroId; _salesOrderDocument = value; }
        }

        public DbSet<WorkOrderLine> Lines => _lines ?? (_lines = DbObject<WorkOrderLine>.Where(l => l.WorkOrderId == Id).OrderBy(l => l.Id).Load());

        /// <summary>
        /// The first line of the order: the product that the single-product orders make.
        /// </summary>
        public WorkOrderLine WorkOrderLine => Lines.FirstOrDefault();

        public DbSet<BOMLine> BomLines => _bomLines ?? (_bomLines = DbObject<BOMLine>.Where(l => l.WorkOrderId == Id).OrderBy(l => l.Id).Load());

        public DbSet<RoutingLine> RoutingLines => _routingLines ?? (_routingLines = DbObject<RoutingLine>.Where(l => l.WorkOrderId == Id).OrderBy(l => l.LineNr).Load());

        public DbSet<WorkOrderIssue> Issues => _issues ?? (_issues = DbObject<WorkOrderIssue>.Where(i => i.WorkOrderId == Id).OrderBy(i => i.Id).Load());

        public override void Clear()
        {
            base.Clear();
            _workOrderType = null;
            _workOrderCustomState = null;
            _salesOrderDocument = null;
            _lines = null;
            _bomLines = null;
            _routingLines = null;
            _issues = null;
        }

        public Result QuickSave() => Save();

        public override string ToString()
        {
            return Shortcut;
        }

        #region Issues

        /// <summary>
        /// Builds an issue of the BOM line for its work order (not saved): the good and scrap
        /// quantity, the item, unit (unless given) and store of the line and the lot given; labor
        /// ties it to the registered work.
        /// </summary>
        public static WorkOrderIssue CreateIssue(BOMLine bomLine, decimal issueQty, decimal scrapQty, WorkOrderLabor labor = null, string lotShortcut = null, string um = null)
        {
            if (bomLine == null)
                throw new ArgumentNullException(nameof(bomLine));
            var issue = new WorkOrderIssue
            {
                WorkOrderId = bomLine.WorkOrderId,
                WorkOrderLineId = bomLine.WorkOrderLineId,
                BOMLineId = bomLine.Id,
                ItemId = bomLine.ItemId,
                Input = bomLine.Input,
                Output = bomLine.Output,
                Um = um ?? bomLine.Um ?? bomLine.Item?.Um,
                StoreId = bomLine.StoreId,
                IssueQty = issueQty,
                ScrapQty = scrapQty,
                IssueDate = Factory.DbNow,
                Lot = lotShortcut
            };
            if (labor != null)
            {
                issue.WorkOrderLaborId = labor.Id;
                issue.WorkOrderLabor = labor;
            }
            return issue;
        }

        /// <summary>
        /// Saves one issue per line with the quantities to issue (ToIssueQty, ToIssueScrapQty)
        /// and makes their store documents per work order and store: the issue of materials
        /// (input lines) when input, the receipt of products (output lines) when output.
        /// </summary>
        public static Result CreateIssue(IEnumerable<BOMLine> lines, bool input, bool output)
        {
            var result = new Result();
            var issues = new List<WorkOrderIssue>();
            foreach (var line in lines.Where(l => (input && l.Input) || (output && l.Output)))
            {
                if (line.ToIssueQty == 0 && line.ToIssueScrapQty == 0)
                    continue;
                var issue = CreateIssue(line, line.ToIssueQty, line.ToIssueScrapQty);
                result.Append(issue.Save());
                if (result.Fail)
                    return result;
                issues.Add(issue);
            }
            if (!issues.Any())
                return result.AddWarning("Brak ilości do rozchodu ani przychodu.");

            foreach (var byOrder in issues.GroupBy(i => i.WorkOrderId))
            {
                var workOrder = DbObject<WorkOrder>.Get(byOrder.Key);
                foreach (var byStore in byOrder.GroupBy(i => i.StoreId))
                {
                    var store = DbObject<Store>.Get(byStore.Key);
                    var inputIssues = byStore.Where(i => i.Input).ToArray();
                    var outputIssues = byStore.Where(i => i.Output).ToArray();
                    if (inputIssues.Any())
                        result.Append(AddDocumentInfo(HMDocument.CreateIssueOutputDocument(inputIssues, workOrder, store)));
                    if (outputIssues.Any())
                        result.Append(AddDocumentInfo(HMDocument.CreateIssueInputDocument(new IssueParams(workOrder.WorkOrderType), outputIssues, workOrder, store)));
                }
            }
            return result;
        }

        private static Result AddDocumentInfo(Result documentResult)
        {
            if (documentResult.Succeed && documentResult.Data is int id)
            {
                var document = DbObject<HMDocument>.Get(id);
                var number = document?.StoreDocument?.Shortcut ?? document?.Name;
                documentResult.AddInfo(DocumentNumberMessage + number);
            }
            return documentResult;
        }

        /// <summary>
        /// Closes the order once its issues have their documents: refused while an issue waits
        /// for its store document or the order is locked elsewhere.
        /// </summary>
        public Result CloseWorkOrder()
        {
            var result = new Result();
            if (IsNew)
                return result.AddError("Zlecenie nie zostało zapisane.");
            if (WorkOrderState == WorkOrderState.Closed)
                return result.AddWarning($"Zlecenie {Shortcut} jest już zamknięte.");
            if (IsRemotelyLocked)
                return result.AddError($"Zlecenie {Shortcut}: {LockInfo}.");
            var pending = Issues.Where(i => i.StoreDocumentId == ZeroId && (i.IssueQty != 0 || i.ScrapQty != 0)).ToArray();
            if (pending.Any())
                return result.AddError($"Zlecenie {Shortcut} ma {pending.Length} rejestracji bez dokumentu magazynowego.");
            WorkOrderState = WorkOrderState.Closed;
            result.Append(Save());
            return result;
        }

        #endregion
    }
}
