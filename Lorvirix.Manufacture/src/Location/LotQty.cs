using Hydra.Core;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Lorvirix.Manufacture.Location
{
    /// <summary>
    /// A quantity of a lot.
    /// </summary>
    public class LotQty
    {
        private Item _item;

        public LotQty(ILot lot, decimal quantity)
        {
            Lot = lot;
            Quantity = quantity;
        }

        public ILot Lot { get; }

        public decimal Quantity { get; set; }

        public Item Item
        {
            get
            {
                // Worm's where-translator reads member chains of two levels only, so the article id
                // goes in as a value.
                var articleId = Lot.Article.Id;
                return _item ?? (_item = DbObject<Item>.Get(i => i.ArticleId == articleId));
            }
        }
    }
}
