/*
 * Składnik: a production item as the material of a BOM line, with the quantity ordered for the
 * work and the store it is taken from.
 */
using System.Linq;
using Hydra.Enova;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("Item", TableFlags.ReadOnly)]
    public class Component : ManufactureObject<Component>
    {
        [DbField("HMItemId")]
        public int ArticleId { get; set; }

        [DbField(50)]
        public string Shortcut { get; set; }

        [DbField(255)]
        public string Name { get; set; }

        [DbField(20)]
        public string Um { get; set; }

        public decimal OrderQty { get; set; }

        public Store Store { get; set; }

        /// <summary>
        /// Quantity of the component's article in the ERP stock of the store.
        /// </summary>
        public decimal GetStock(Store store)
        {
            if (store == null)
                return 0m;
            var articleId = ArticleId;
            var storeId = store.Id;
            return (decimal)DbObject<Hydra.Enova.Stock>.Where(s => s.ArticleId == articleId && s.StoreId == storeId).Load().Sum(s => s.Quantity);
        }
    }
}
