/*
 * Presents one MasterPurchase as a packing line, where the amount to pack is the purchase's
 * remaining ToIssueQty less what has already been packed.
 */
namespace Logistyka.Web.Models.Order
{
    using System;
    using Hydra.Core;
    using Lorvirix.Manufacture.Business;

    public class PurchaseLineData : DocumentLineData
    {
        private readonly MasterPurchase _purchase;

        public PurchaseLineData(MasterPurchase purchase) : base(1)
        {
            this._purchase = purchase;
        }

        public PurchaseLineData(MasterPurchase purchase, int currentStep) : this(purchase)
        {
            this.CurrentStep = currentStep;
        }

        public override int Id => this._purchase.Id;

        public override IArticle Article => this._purchase.Item.Article;

        public override string Description => this.Article.Name;

        public override string Um => this.Article.Um;

        public override double ToPackQty => this._purchase.ToIssueQty - this.PackedQty;

        public override int DocumentId => this._purchase.WorkOrderPurchase.Id;

        public override string DocumentShortcut => this._purchase.WorkOrderPurchase.Shortcut;

        /// <summary>
        /// Because the comparison is against double.Epsilon, only a ToIssueQty of zero counts as
        /// cleared.
        /// </summary>
        public bool IsCleared => Math.Abs(this._purchase.ToIssueQty) < double.Epsilon;

        public override void MoveNext()
        {
            // At step 3 the entered quantity must be non-negative and must not exceed the chosen
            // stock; unlike OrderLineData, it is not capped by the quantity to issue.
            if (this.CurrentStep == 3)
                this.IsValid = this.CurrentQty >= 0.0 && this.CurrentPart.Stock.Quantity >= this.CurrentQty;

            base.MoveNext();
        }

        public override double GetToPackQty() => this._purchase.ToIssueQty;
    }
}
