/*
 * The BOM of one work order line, with the routing that makes its product.
 */
using System.Linq;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// A BOM kept for one work order line. Its lines and routing lines are found by this BOM's Id,
    /// and SetOwner stamps each added line with the BOM, work order line and work order ids.
    /// </summary>
    [DbTable("WorkOrderBom")]
    public class WorkOrderBOM : BomBase<WorkOrderBOM>
    {
        private WorkOrderLine _workOrderLine;
        private DbSet<RoutingLine> _routingLines;

        [DbField(FieldFlags.Indexed)]
        public int WorkOrderLineId { get; set; }

        [DbField]
        public int WorkOrderId { get; set; }

        public WorkOrderLine WorkOrderLine
        {
            // Loaded by WorkOrderLineId on first read and cached until Clear.
            get => _workOrderLine ?? (_workOrderLine = DbObject<WorkOrderLine>.Get(WorkOrderLineId));
            set
            {
                // Both ids follow the assigned line so the BOM and its lines stay tied to the same
                // work order; null sets both to ZeroId.
                WorkOrderLineId = value?.Id ?? ZeroId;
                WorkOrderId = value?.WorkOrderId ?? ZeroId;
                _workOrderLine = value;
            }
        }

        /// <summary>
        /// A new BOM has no Id yet, so it gets an empty set instead of a query; otherwise routing
        /// lines are matched by WorkOrderBOMId and ordered by LineNr.
        /// </summary>
        public DbSet<RoutingLine> RoutingLines => _routingLines ?? (_routingLines = IsNew
            ? new DbSet<RoutingLine>()
            : DbObject<RoutingLine>.Where(l => l.WorkOrderBOMId == Id).OrderBy(l => l.LineNr).Load());

        protected override DbSet<BOMLine> LoadLines()
        {
            return IsNew ? new DbSet<BOMLine>() : DbObject<BOMLine>.Where(l => l.BomId == Id).OrderBy(l => l.LineNr).Load();
        }

        protected override void SetOwner(BOMLine line)
        {
            // The line takes the owner's ids as they are now, so a line set before the BOM is
            // saved gets this BOM's unsaved Id.
            line.BomId = Id;
            line.WorkOrderLineId = WorkOrderLineId;
            line.WorkOrderId = WorkOrderId;
        }

        public override void Clear()
        {
            base.Clear();
            // Dropping the cached line and routing set makes the next read load them again.
            _workOrderLine = null;
            _routingLines = null;
        }
    }
}
