/*
 * Rejestracja zlecenia: a quantity of a BOM line's item issued to (input) or received from
 * (output) a work order, with the lots it took and the store document that books it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Enova;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// One registration row: Input or Output marks the direction, the navigation properties each
    /// load from their id field and are cached until Clear, and its lot issues are saved after it
    /// and deleted with it.
    /// </summary>
    [DbTable("WorkOrderIssue")]
    public class WorkOrderIssue : ManufactureObject<WorkOrderIssue>
    {
        private WorkOrder _workOrder;
        private WorkOrderLine _workOrderLine;
        private Item _item;
        private BOMLine _bomLine;
        private Store _store;
        private WorkOrderLabor _workOrderLabor;
        private EmployeeLabor _employeLabor;
        private HMDocument _hmDocument;
        private DbSet<LotIssue> _lotIssues;
        private Dictionary<string, object> _nativeFeatures;

        [DbField(FieldFlags.Indexed)]
        public int WorkOrderId { get; set; }

        [DbField]
        public int WorkOrderLineId { get; set; }

        [DbField("BomLineId")]
        public int BOMLineId { get; set; }

        [DbField]
        public int ItemId { get; set; }

        [DbField("StoreID")]
        public int StoreId { get; set; }

        /// <summary>
        /// Id of the HMDocument that booked the issue in the store; zero while it waits.
        /// </summary>
        [DbField]
        public int StoreDocumentId { get; set; }

        [DbField]
        public int WorkOrderLaborId { get; set; }

        [DbField]
        public int EmployeeLaborId { get; set; }

        /// <summary>
        /// Input and Output are separate flags, and nothing here keeps them from both being set or
        /// both cleared.
        /// </summary>
        [DbField]
        public bool Input { get; set; }

        [DbField]
        public bool Output { get; set; }

        [DbField]
        public DateTime IssueDate { get; set; }

        [DbField(18, 4)]
        public decimal IssueQty { get; set; }

        [DbField(18, 4)]
        public decimal ScrapQty { get; set; }

        [DbField(18, 4)]
        public decimal Cost { get; set; }

        [DbField(20)]
        public string Um { get; set; }

        [DbField(50)]
        public string Lot { get; set; }

        [DbField(255)]
        public string Description { get; set; }

        public WorkOrder WorkOrder
        {
            // Same lazy pattern as the other references: read by the id once, then cached; the
            // setter writes the id and the cache together, null giving ZeroId.
            get => _workOrder ?? (_workOrder = DbObject<WorkOrder>.Get(WorkOrderId));
            set { WorkOrderId = value?.Id ?? ZeroId; _workOrder = value; }
        }

        public WorkOrderLine WorkOrderLine
        {
            get => _workOrderLine ?? (_workOrderLine = DbObject<WorkOrderLine>.Get(WorkOrderLineId));
            set { WorkOrderLineId = value?.Id ?? ZeroId; _workOrderLine = value; }
        }

        /// <summary>
        /// Has no setter and is cached, so after BOMLineId changes, Clear must be called or the old
        /// line stays.
        /// </summary>
        public BOMLine BOMLine => _bomLine ?? (_bomLine = DbObject<BOMLine>.Get(BOMLineId));

        public Item Item
        {
            get => _item ?? (_item = DbObject<Item>.Get(ItemId));
            set { ItemId = value?.Id ?? ZeroId; _item = value; }
        }

        public Store Store
        {
            get => _store ?? (_store = DbObject<Store>.Get(StoreId));
            set { StoreId = value?.Id ?? ZeroId; _store = value; }
        }

        public WorkOrderLabor WorkOrderLabor
        {
            get => _workOrderLabor ?? (_workOrderLabor = DbObject<WorkOrderLabor>.Get(WorkOrderLaborId));
            set { WorkOrderLaborId = value?.Id ?? ZeroId; _workOrderLabor = value; }
        }

        public EmployeeLabor EmployeLabor
        {
            get => _employeLabor ?? (_employeLabor = DbObject<EmployeeLabor>.Get(EmployeeLaborId));
            set { EmployeeLaborId = value?.Id ?? ZeroId; _employeLabor = value; }
        }

        public HMDocument HMDocument
        {
            // The store document is found through StoreDocumentId, which stays zero while the
            // issue waits for booking.
            get => _hmDocument ?? (_hmDocument = DbObject<HMDocument>.Get(StoreDocumentId));
            set { StoreDocumentId = value?.Id ?? ZeroId; _hmDocument = value; }
        }

        /// <summary>
        /// The lots taken by the issue; saved with it.
        /// </summary>
        public DbSet<LotIssue> LotIssues
        {
            // A new issue gets an empty set, so lots can be added before it has an Id; OnAfterSave
            // then stamps them with the Id. The setter replaces the set that OnAfterSave saves.
            get => _lotIssues ?? (_lotIssues = IsNew ? new DbSet<LotIssue>() : DbObject<LotIssue>.Where(l => l.WorkOrderIssueId == Id).Load());
            set => _lotIssues = value;
        }

        /// <summary>
        /// The first lot of the set, or null when the issue took none.
        /// </summary>
        public LotIssue LotIssue => LotIssues.FirstOrDefault();

        /// <summary>
        /// ERP features that the store document lines of the issue get (name, value).
        /// </summary>
        public Dictionary<string, object> NativeFeatures => _nativeFeatures ?? (_nativeFeatures = new Dictionary<string, object>());

        /// <summary>
        /// The lines of the issue's document that book it.
        /// </summary>
        public IEnumerable<HmDocumentLine> StoreDocumentLines => HMDocument == null
            ? Enumerable.Empty<HmDocumentLine>()
            : HMDocument.Lines.Where(l => l.WorkOrderIssueId == Id);

        /// <summary>
        /// Quantity of the article in the lot taken by issues of the store that wait for their
        /// store document.
        /// </summary>
        public static double InQueueQty(int articleId, int storeId, LotGroup lot)
        {
            // Walks article to its items, items to issues of the store with no store document, and
            // issues to their lot issues, summing the lot quantities. Example: waiting lot issues
            // of 2.5 and 1.5 in lot A and 3 in lot B give 4.0 for lot A and 7.0 for a null lot.
            var itemIds = DbObject<Item>.Where(i => i.ArticleId == articleId).Load().Select(i => i.Id).ToArray();
            // Without any item of the article there can be no issue, so the issue query is skipped
            // and 0 is returned.
            if (!itemIds.Any())
                return 0d;
            var issueIds = DbObject<WorkOrderIssue>.Where(i => i.StoreDocumentId == ZeroId && i.StoreId == storeId)
                .WhereIn(i => i.ItemId, itemIds).Load().Select(i => i.Id).ToArray();
            if (!issueIds.Any())
                return 0d;
            // A null lot, or a lot with no shortcut, leaves shortcut null, and then lots of every
            // shortcut are counted.
            var shortcut = lot?.Shortcut;
            return (double)DbObject<LotIssue>.WhereIn(l => l.WorkOrderIssueId, issueIds).Load()
                .Where(l => shortcut == null || l.LotGroupShortcut == shortcut)
                .Sum(l => l.Quantity);
        }

        /// <summary>
        /// NativeFeatures is not reset here and keeps its entries across Clear.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _workOrder = null;
            _workOrderLine = null;
            _item = null;
            _bomLine = null;
            _store = null;
            _workOrderLabor = null;
            _employeLabor = null;
            _hmDocument = null;
            _lotIssues = null;
        }

        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            // Errors are collected without returning, so every missing field is reported in one
            // pass.
            if (WorkOrderId == ZeroId)
                result.AddError(nameof(WorkOrderId), "Rejestracja musi mieć zlecenie.");
            if (ItemId == ZeroId)
                result.AddError(nameof(ItemId), "Rejestracja musi mieć składnik.");
            // A missing issue date is filled with the database time before saving.
            if (IssueDate == default(DateTime))
                IssueDate = Factory.DbNow;
        }

        protected override void OnAfterSave(Result result)
        {
            base.OnAfterSave(result);
            // A null set means the lots were never read or assigned, so there is nothing to save
            // and they are not loaded just to be saved.
            if (_lotIssues == null)
                return;
            foreach (var lotIssue in _lotIssues)
            {
                // The Id of a new issue is known only after its own save, which is why the lots
                // are stamped here and not before.
                lotIssue.WorkOrderIssueId = Id;
                // A lot with no store or item of its own takes the issue's.
                if (lotIssue.StoreId == ZeroId)
                    lotIssue.StoreId = StoreId;
                if (lotIssue.ItemId == ZeroId)
                    lotIssue.ItemId = ItemId;
                // Each lot's result is appended and the loop goes on, so one failing lot does not
                // stop the others from being saved.
                result.Append(lotIssue.Save());
            }
        }

        protected override void OnBeforeDelete(Result result)
        {
            base.OnBeforeDelete(result);
            // An issue already booked on a store document cannot be deleted.
            if (StoreDocumentId != ZeroId)
                result.AddError("Nie można usunąć rejestracji, która ma dokument magazynowy.");
        }

        protected override void OnAfterDelete(Result result)
        {
            base.OnAfterDelete(result);
            // The lot issues are loaded again from the database by Id, not taken from the cached
            // set, and deleted after the issue.
            result.Append(DbObject<LotIssue>.Where(l => l.WorkOrderIssueId == Id).Load().Delete());
        }
    }
}
