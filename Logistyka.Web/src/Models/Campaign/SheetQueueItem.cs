/*
 * Holder pairing a product category and quantity with a lot group, all set through the
 * constructor.
 */
using Hydra.Enova;

namespace Logistyka.Web.Models.Campaign
{
    public class SheetQueueItem
    {
        public ProductCategory Category;
        public int Qty;
        public LotGroup Lot;

        public SheetQueueItem(ProductCategory category, int qty, LotGroup lot)
        {
            Category = category;
            Qty = qty;
            Lot = lot;
        }
    }
}
