/*
 * Składnik struktury: an item that a batch of the BOM takes (input) or gives (output), with its
 * quantity per batch, scrap percentage and store.
 */
using System.Linq;
using Hydra.Enova;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("BomLine")]
    public class BOMLine : ManufactureObject<BOMLine>
    {
        private WorkOrderBOM _baseBom;
        private Item _item;
        private Store _store;
        private WorkOrder _workOrder;
        private WorkOrderLine _workOrderLine;
        private RoutingLine _routingLine;

        /// <summary>
        /// The work order line's BOM that holds the line; zero on the lines of a source BOM.
        /// </summary>
        [DbField(FieldFlags.Indexed)]
        public int BomId { get; set; }

        [DbField]
        public int SourceBomId { get; set; }

        [DbField(FieldFlags.Indexed)]
        public int WorkOrderId { get; set; }

        [DbField]
        public int WorkOrderLineId { get; set; }

        /// <summary>
        /// The routing line (process) that uses or gives the item; zero when none.
        /// </summary>
        [DbField]
        public int RoutingLineId { get; set; }

        [DbField]
        public int ItemId { get; set; }

        [DbField]
        public int StoreId { get; set; }

        [DbField]
        public int LineNr { get; set; }

        [DbField]
        public bool Input { get; set; }

        [DbField]
        public bool Output { get; set; }

        [DbField(18, 4)]
        public decimal Quantity { get; set; }

        /// <summary>
        /// Scrap in per cent of the quantity.
        /// </summary>
        [DbField(18, 4)]
        public decimal Scrap { get; set; }

        [DbField(20)]
        public string Um { get; set; }

        /// <summary>
        /// Good quantity that the next issue of the line registers.
        /// </summary>
        public decimal ToIssueQty { get; set; }

        /// <summary>
        /// Scrap quantity that the next issue of the line registers.
        /// </summary>
        public decimal ToIssueScrapQty { get; set; }

        public WorkOrderBOM BaseBom
        {
            get => _baseBom ?? (_baseBom = DbObject<WorkOrderBOM>.Get(BomId));
            set { BomId = value?.Id ?? ZeroId; _baseBom = value; }
        }

        public Item Item
        {
            get => _item ?? (_item = DbObject<Item>.Get(ItemId));
            set { ItemId = value?.Id ?? ZeroId; _item = value; }
        }

        public string Shortcut => Item?.Shortcut;

        public Store Store
        {
            get => _store ?? (_store = DbObject<Store>.Get(StoreId));
            set { StoreId = value?.Id ?? ZeroId; _store = value; }
        }

        public WorkOrder WorkOrder
        {
            get => _workOrder ?? (_workOrder = DbObject<WorkOrder>.Get(WorkOrderId));
            set { WorkOrderId = value?.Id ?? ZeroId; _workOrder = value; }
        }

        public WorkOrderLine WorkOrderLine
        {
            get => _workOrderLine ?? (_workOrderLine = DbObject<WorkOrderLine>.Get(WorkOrderLineId));
            set { WorkOrderLineId = value?.Id ?? ZeroId; _workOrderLine = value; }
        }

        public RoutingLine RoutingLine
        {
            get => _routingLine ?? (_routingLine = DbObject<RoutingLine>.Get(RoutingLineId));
            set { RoutingLineId = value?.Id ?? ZeroId; _routingLine = value; }
        }

        /// <summary>
        /// Quantity that the work order line's plan needs: the quantity per batch times the
        /// planned quantity over the batch size.
        /// </summary>
        public decimal Qty
        {
            get
            {
                var batchSize = BaseBom?.BatchSize ?? 0;
                var planQty = WorkOrderLine?.PlanQty ?? 0;
                return batchSize == 0 ? Quantity : Quantity * planQty / batchSize;
            }
        }

        /// <summary>
        /// Good quantity registered on the line so far.
        /// </summary>
        public decimal IssueQty => IsNew ? 0 : DbObject<WorkOrderIssue>.Where(i => i.BOMLineId == Id).Load().Sum(i => i.IssueQty);

        public override void Clear()
        {
            base.Clear();
            _baseBom = null;
            _item = null;
            _store = null;
            _workOrder = null;
            _workOrderLine = null;
            _routingLine = null;
        }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
