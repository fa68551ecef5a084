/*
 * Operacja marszruty: a process of a work order line's routing, in the order of LineNr, with the
 * BOM lines it uses or gives (Children) and its sub-operations (RoutingChildren).
 */
using System.Linq;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// Operations are stored in the BomItem table.
    /// </summary>
    [DbTable("BomItem")]
    public class RoutingLine : ManufactureObject<RoutingLine>
    {
        private Process _process;
        private WorkCenter _workCenter;
        private WorkOrder _workOrder;
        private WorkOrderLine _workOrderLine;
        private WorkOrderBOM _workOrderBom;
        private DbSet<BOMLine> _children;
        private DbSet<RoutingLine> _routingChildren;
        private DbSet<WorkOrderLabor> _labors;

        /// <summary>
        /// Kept in the ShortName column; the Process setter overwrites it.
        /// </summary>
        [DbField("ShortName", 50)]
        public string Shortcut { get; set; }

        [DbField(255)]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so a null stands for no work order line; OnBeforeSave treats null like zero.
        /// </summary>
        [DbField(FieldFlags.Indexed | FieldFlags.Nullable)]
        public int? WorkOrderLineId { get; set; }

        [DbField]
        public int WorkOrderId { get; set; }

        [DbField("WorkOrderBomId")]
        public int WorkOrderBOMId { get; set; }

        /// <summary>
        /// Zero for a top-level operation; sub-operations hold their parent's id, and Package picks
        /// a root operation by ParentId zero.
        /// </summary>
        [DbField]
        public int ParentId { get; set; }

        [DbField]
        public int ProcessId { get; set; }

        [DbField]
        public int WorkCenterId { get; set; }

        /// <summary>
        /// Order within the work order line; OnBeforeSave numbers a new line left at zero.
        /// </summary>
        [DbField]
        public int LineNr { get; set; }

        [DbField(18, 4)]
        public decimal Quantity { get; set; }

        [DbField(20)]
        public string Um { get; set; }

        /// <summary>
        /// Setting the process takes its shortcut, name and work center.
        /// </summary>
        public Process Process
        {
            get => _process ?? (_process = DbObject<Process>.Get(ProcessId));
            set
            {
                ProcessId = value?.Id ?? ZeroId;
                _process = value;
                // A null process clears only ProcessId, and the shortcut, name and work center
                // stay as they were.
                if (value == null)
                    return;
                Shortcut = value.Shortcut;
                Name = value.Name;
                // An explicit work center set earlier wins over the process default.
                if (WorkCenterId == ZeroId)
                    WorkCenterId = value.WorkCenterId;
            }
        }

        public WorkCenter WorkCenter
        {
            get => _workCenter ?? (_workCenter = DbObject<WorkCenter>.Get(WorkCenterId));
            set { WorkCenterId = value?.Id ?? ZeroId; _workCenter = value; }
        }

        public WorkOrder WorkOrder
        {
            get => _workOrder ?? (_workOrder = DbObject<WorkOrder>.Get(WorkOrderId));
            set { WorkOrderId = value?.Id ?? ZeroId; _workOrder = value; }
        }

        public WorkOrderLine WorkOrderLine
        {
            get => _workOrderLine ?? (_workOrderLine = DbObject<WorkOrderLine>.Get(WorkOrderLineId));
            set
            {
                // The column is nullable, so a null line stores null rather than zero, while
                // WorkOrderId falls back to zero.
                WorkOrderLineId = value?.Id;
                WorkOrderId = value?.WorkOrderId ?? ZeroId;
                _workOrderLine = value;
            }
        }

        /// <summary>
        /// Setting the BOM puts the line into the BOM's work order line.
        /// </summary>
        public WorkOrderBOM WorkOrderBOM
        {
            get => _workOrderBom ?? (_workOrderBom = DbObject<WorkOrderBOM>.Get(WorkOrderBOMId));
            set
            {
                WorkOrderBOMId = value?.Id ?? ZeroId;
                _workOrderBom = value;
                // Clearing the BOM keeps the current line and work order; a non-null BOM
                // overwrites both.
                if (value == null)
                    return;
                WorkOrderLineId = value.WorkOrderLineId;
                WorkOrderId = value.WorkOrderId;
            }
        }

        public WorkOrderBOM BaseBom => WorkOrderBOM;

        /// <summary>
        /// The BOM lines that the operation uses (Input) or gives (Output).
        /// </summary>
        public DbSet<BOMLine> Children => _children ?? (_children = IsNew ? new DbSet<BOMLine>() : DbObject<BOMLine>.Where(l => l.RoutingLineId == Id).OrderBy(l => l.LineNr).Load());

        /// <summary>
        /// Sub-operations in LineNr order; a package's Parent lists through this the operations
        /// done on the package.
        /// </summary>
        public DbSet<RoutingLine> RoutingChildren => _routingChildren ?? (_routingChildren = IsNew ? new DbSet<RoutingLine>() : DbObject<RoutingLine>.Where(l => l.ParentId == Id).OrderBy(l => l.LineNr).Load());

        public DbSet<WorkOrderLabor> Labors => _labors ?? (_labors = IsNew ? new DbSet<WorkOrderLabor>() : DbObject<WorkOrderLabor>.Where(l => l.RoutingLineId == Id).Load());

        /// <summary>
        /// A fresh empty set when there is no process, so callers never get null.
        /// </summary>
        public DbSet<Norm> Norms => Process?.Norms ?? new DbSet<Norm>();

        /// <summary>
        /// True for the last operation of the work order line's routing.
        /// </summary>
        public bool IsLast
        {
            get
            {
                // Values are copied to locals so the query captures them, not the object.
                var lineId = WorkOrderLineId;
                var parentId = ParentId;
                var lineNr = LineNr;
                // Looks only at siblings under the same parent and line, so among siblings
                // numbered 1, 2 and 3 only 3 is last; a sub-operation is judged within its parent.
                return !DbObject<RoutingLine>.Where(l => l.WorkOrderLineId == lineId && l.ParentId == parentId && l.LineNr > lineNr).Any();
            }
        }

        public override void Clear()
        {
            base.Clear();
            _process = null;
            _workCenter = null;
            _workOrder = null;
            _workOrderLine = null;
            _workOrderBom = null;
            _children = null;
            _routingChildren = null;
            _labors = null;
        }

        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            // Only a new line with LineNr zero and a work order line gets a number; any nonzero
            // LineNr set beforehand is kept.
            if (IsNew && LineNr == 0 && WorkOrderLineId.GetValueOrDefault() != ZeroId)
            {
                var lineId = WorkOrderLineId;
                var lines = DbObject<RoutingLine>.Where(l => l.WorkOrderLineId == lineId).Load();
                // Numbers across all operations of the line, whatever their parent: existing
                // numbers 1, 2 and 5 give 6, and no lines give 1.
                LineNr = lines.Any() ? lines.Max(l => l.LineNr) + 1 : 1;
            }
        }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
