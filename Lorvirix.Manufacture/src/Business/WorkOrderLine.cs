/*
 * Pozycja zlecenia: one product of a work order with its planned quantity, its BOM (copied from
 * the source BOM of the item), routing, issues, packages and serial numbers.
 */
using System;
using System.Linq;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// One product line of a work order, stored in the WorkOrderItem table. Each child collection
    /// is loaded by this line's Id on first read and cached until Clear; unlike WorkOrderBOM, none
    /// checks IsNew, so a new line queries with its unsaved Id.
    /// </summary>
    [DbTable("WorkOrderItem")]
    public class WorkOrderLine : ManufactureObject<WorkOrderLine>
    {
        private WorkOrder _workOrder;
        private Item _item;
        private WorkOrderBOM _bom;
        private BOM _sourceBom;
        private SalesOrderLine _salesOrderLine;
        private DbSet<BOMLine> _bomLines;
        private DbSet<RoutingLine> _routingLines;
        private DbSet<WorkOrderIssue> _issues;
        private DbSet<Package> _packages;
        private DbSet<Serial> _serials;

        [DbField(FieldFlags.Indexed)]
        public int WorkOrderId { get; set; }

        [DbField]
        public int ItemId { get; set; }

        [DbField("BomId")]
        public int BOMId { get; set; }

        [DbField("SourceBomId")]
        public int SourceBOMId { get; set; }

        [DbField]
        public int SalesOrderLineId { get; set; }

        [DbField(18, 4)]
        public decimal PlanQty { get; set; }

        [DbField(20)]
        public string Um { get; set; }

        [DbField(FieldFlags.Nullable)]
        public DateTime? CreatedDate { get; set; }

        public WorkOrder WorkOrder
        {
            get => _workOrder ?? (_workOrder = DbObject<WorkOrder>.Get(WorkOrderId));
            set { WorkOrderId = value?.Id ?? ZeroId; _workOrder = value; }
        }

        /// <summary>
        /// Null when the line has no work order.
        /// </summary>
        public string WorkOrderShortcut => WorkOrder?.Shortcut;

        public Item Item
        {
            get => _item ?? (_item = DbObject<Item>.Get(ItemId));
            set { ItemId = value?.Id ?? ZeroId; _item = value; }
        }

        /// <summary>
        /// The product made by the line.
        /// </summary>
        public Item Product => Item;

        /// <summary>
        /// The manufactured item, which a workstation locks while it registers output.
        /// </summary>
        public Item Manufacture => Item;

        public WorkOrderBOM BOM
        {
            get => _bom ?? (_bom = DbObject<WorkOrderBOM>.Get(BOMId));
            set { BOMId = value?.Id ?? ZeroId; _bom = value; }
        }

        public BOM SourceBOM
        {
            // SourceBOM and SalesOrderLine use GetOrCreate where the other references use Get.
            get => _sourceBom ?? (_sourceBom = DbObject<BOM>.GetOrCreate(SourceBOMId));
            set { SourceBOMId = value?.Id ?? ZeroId; _sourceBom = value; }
        }

        public SalesOrderLine SalesOrderLine
        {
            get => _salesOrderLine ?? (_salesOrderLine = DbObject<SalesOrderLine>.GetOrCreate(SalesOrderLineId));
            set { SalesOrderLineId = value?.Id ?? ZeroId; _salesOrderLine = value; }
        }

        /// <summary>
        /// The lines of the sales order that the line was made for.
        /// </summary>
        public DbSet<SalesOrderLine> SalesOrderLines => SalesOrderLineId == ZeroId
            ? new DbSet<SalesOrderLine>()
            : DbObject<SalesOrderLine>.Where(l => l.DocumentId == SalesOrderLine.DocumentId).Load();

        /// <summary>
        /// BOM lines are matched by WorkOrderLineId, not by BOMId, and ordered by Id, while
        /// WorkOrderBOM orders its lines by LineNr.
        /// </summary>
        public DbSet<BOMLine> BomLines => _bomLines ?? (_bomLines = DbObject<BOMLine>.Where(l => l.WorkOrderLineId == Id).OrderBy(l => l.Id).Load());

        public DbSet<RoutingLine> RoutingLines => _routingLines ?? (_routingLines = DbObject<RoutingLine>.Where(l => l.WorkOrderLineId == Id).OrderBy(l => l.LineNr).Load());

        /// <summary>
        /// Holds both input and output issues of the line, ordered by Id.
        /// </summary>
        public DbSet<WorkOrderIssue> Issues => _issues ?? (_issues = DbObject<WorkOrderIssue>.Where(i => i.WorkOrderLineId == Id).OrderBy(i => i.Id).Load());

        public DbSet<Package> Packages => _packages ?? (_packages = DbObject<Package>.Where(p => p.WorkOrderLineId == Id).OrderBy(p => p.Id).Load());

        /// <summary>
        /// Only top-level serials (ParentId zero) whose DocumentLineId equals this line's Id,
        /// ordered by DocumentLineNr.
        /// </summary>
        public DbSet<Serial> Serials => _serials ?? (_serials = DbObject<Serial>.Where(s => s.DocumentLineId == Id && s.ParentId == ZeroId).OrderBy(s => s.DocumentLineNr).Load());

        public override void Clear()
        {
            // Dropping every cache makes each reference and collection reload on its next read.
            base.Clear();
            _workOrder = null;
            _item = null;
            _bom = null;
            _sourceBom = null;
            _salesOrderLine = null;
            _bomLines = null;
            _routingLines = null;
            _issues = null;
            _packages = null;
            _serials = null;
        }

        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            // CreatedDate is set once, on the first save, and only when no date was given.
            if (IsNew && CreatedDate == null)
                CreatedDate = Factory.DbNow;
        }

        public override string ToString()
        {
            // Example: work order "ZP/1" and item "A1" give "ZP/1 A1"; a missing work order or
            // item leaves that part blank.
            return $"{WorkOrderShortcut} {Item?.Shortcut}";
        }
    }
}
