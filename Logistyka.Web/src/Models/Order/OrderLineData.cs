/*
 * Adapts an order's document line to the packing flow of DocumentLineData. It forwards identity
 * and article data to the line and adds a step-3 quantity check before each advance.
 */
namespace Logistyka.Web.Models.Order
{
    using Hydra.Core;
    using Logistyka.Web.Extensions;

    public class OrderLineData : DocumentLineData
    {
        public readonly ILinedDocument Order;
        public readonly IDocumentLine OrderLine;

        public OrderLineData(IDocumentLine orderLine) : base(1)
        {
            this.OrderLine = orderLine;
            // Throws InvalidCastException if the line's document is not an ILinedDocument.
            this.Order = (ILinedDocument)orderLine.Document;
        }

        public OrderLineData(IDocumentLine orderLine, int currentStep) : this(orderLine)
        {
            this.CurrentStep = currentStep;
        }

        public override int Id => this.OrderLine.Id;

        public override string Description => this.OrderLine.Description;

        public override IArticle Article => this.OrderLine.Article;

        public override string Um => this.OrderLine.Um;

        public override int OrdinalNo => this.OrderLine.OrdinalNo;

        public override int DocumentId => this.OrderLine.Document.Id;

        public override string DocumentShortcut => this.OrderLine.Document.Shortcut;

        /// <summary>
        /// The extension's result is cast to int, dropping any fraction, before the packed quantity
        /// is subtracted: 7.6 to pack with 2 packed gives 5.
        /// </summary>
        public override double ToPackQty => (int) this.OrderLine.GetToPackQty() - this.PackedQty;

        public override void MoveNext()
        {
            if (this.CurrentStep == 3)
            {
                // At step 3 the entered quantity must be non-negative, within the chosen stock's
                // quantity, and within the full GetToPackQty, which is not reduced by PackedQty.
                this.IsValid = this.CurrentQty >= 0.0 && this.CurrentQty <= this.CurrentPart.Stock.Quantity &&
                               this.CurrentQty <= this.GetToPackQty();
            }

            base.MoveNext();
        }

        public override double GetToPackQty() => this.OrderLine.GetToPackQty();
    }
}
