/*
 * Exposes a WorkOrderPurchase document to the packing views, turning each of its purchases into a
 * PurchaseLineData.
 */
namespace Logistyka.Web.Models.Order
{
    using Hydra.Core;
    using System.Collections.Generic;
    using System.Linq;
    using Lorvirix.Manufacture.Business;

    public class WorkOrderPurchaseData : DocumentData
    {
        private readonly WorkOrderPurchase _workOrderPurchase;

        public WorkOrderPurchaseData(IDocument workOrderPurchase)
        {
            // Throws InvalidCastException for any other document type.
            this._workOrderPurchase = (WorkOrderPurchase) workOrderPurchase;
        }

        public override IDocument Document => this._workOrderPurchase;

        public override int DocumentId => this._workOrderPurchase.Id;

        /// <summary>
        /// Rebuilt on every access. OrderBy on the bool puts uncleared purchases first and keeps
        /// their original order within each group.
        /// </summary>
        public override List<DocumentLineData> Lines => this._workOrderPurchase.Purchases
            .Select(p => new PurchaseLineData(p)).OrderBy(pl => pl.IsCleared).Cast<DocumentLineData>().ToList();

        public override string Title => $"MM Pwt <span class=\"subcolor\">{this._workOrderPurchase.Shortcut}</span>";

        public override bool HideOrdinalNo => true;
    }
}
