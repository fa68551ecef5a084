/*
 * Pozycja zapotrzebowania (work order purchase line): an item's quantity that a work order needs
 * moved to production; the document lines that moved it are linked to it.
 */
using System.Linq;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("MasterPurchase")]
    public class MasterPurchase : ManufactureObject<MasterPurchase>
    {
        private Item _item;
        private WorkOrder _workOrder;
        private WorkOrderPurchase _workOrderPurchase;

        [DbField(FieldFlags.Indexed)]
        public int WorkOrderPurchaseId { get; set; }

        [DbField]
        public int WorkOrderId { get; set; }

        [DbField]
        public int ItemId { get; set; }

        [DbField]
        public double Quantity { get; set; }

        public Item Item
        {
            get => _item ?? (_item = DbObject<Item>.Get(ItemId));
            set { ItemId = value?.Id ?? ZeroId; _item = value; }
        }

        public WorkOrder WorkOrder
        {
            get => _workOrder ?? (_workOrder = DbObject<WorkOrder>.Get(WorkOrderId));
            set { WorkOrderId = value?.Id ?? ZeroId; _workOrder = value; }
        }

        public WorkOrderPurchase WorkOrderPurchase
        {
            get => _workOrderPurchase ?? (_workOrderPurchase = DbObject<WorkOrderPurchase>.Get(WorkOrderPurchaseId));
            set { WorkOrderPurchaseId = value?.Id ?? ZeroId; _workOrderPurchase = value; }
        }

        /// <summary>
        /// Quantity still to move: the quantity less the document lines linked to the purchase.
        /// </summary>
        public double ToIssueQty
        {
            get
            {
                if (IsNew)
                    return Quantity;
                var id = Id;
                var lineIds = DbObject<Link>.Where(l => l.BusinessObjectParent == BusinessObject.MasterPurchase && l.BusinessObjectChild == BusinessObject.HmDocumentLine && l.ParentId == id)
                    .Load().Select(l => l.ChildId).ToArray();
                var issued = lineIds.Any() ? DbObject<HmDocumentLine>.WhereIn(l => l.Id, lineIds).Load().Sum(l => l.Quantity) : 0d;
                return Quantity - issued;
            }
        }

        public override void Clear()
        {
            base.Clear();
            _item = null;
            _workOrder = null;
            _workOrderPurchase = null;
        }
    }
}
