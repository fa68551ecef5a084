/*
 * Pozycja zamówienia sprzedaży in the ERP, with the production item of its article and the work
 * order line made for it.
 */
using Hydra.Enova;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("PozycjeDokHan", TableFlags.NoDefaultSchema)]
    public class SalesOrderLine : DocumentLine<SalesOrder, SalesOrderLine>
    {
        private Item _item;
        private WorkOrderLine _workOrderLine;

        /// <summary>
        /// The order that holds the line.
        /// </summary>
        public SalesOrder MainDocument => Document;

        public Contractor Contractor => Document?.Contractor as Contractor;

        /// <summary>
        /// The production item of the line's article; null when there is none.
        /// </summary>
        public Item Item => _item ?? (_item = DbObject<Item>.Get(i => i.ArticleId == ArticleId));

        /// <summary>
        /// The work order line made for the order line; null when none is.
        /// </summary>
        public WorkOrderLine WorkOrderLine
        {
            get
            {
                if (_workOrderLine == null && !IsNew)
                {
                    var id = Id;
                    _workOrderLine = DbObject<WorkOrderLine>.Get(l => l.SalesOrderLineId == id);
                }
                return _workOrderLine;
            }
        }

        public override void Clear()
        {
            base.Clear();
            _item = null;
            _workOrderLine = null;
        }

        public override string ToString()
        {
            return $"{OrdinalNo}. {Article?.Shortcut}";
        }
    }
}
