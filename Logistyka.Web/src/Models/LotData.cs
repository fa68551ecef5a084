/*
 * Finds a lot group by its cleaned shortcut and gives access to its article, its stocks and the
 * distinct articles of every lot group sharing that shortcut, plus the prompt for the next scan.
 * Article and Articles are cached after first use.
 */
using System.Collections.Generic;
using System.Linq;
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Location;
using Worm;
using Stock = Lorvirix.Manufacture.Location.Stock;

namespace Logistyka.Web.Models
{
    public class LotData
    {
        public string LotShortcut { get; set; }
        public int ArticleId { get; set; }


        Article _article;
        protected LotGroup _lot;

        public string CleanLotShortcut => LotShortcut.CleanLot();

        /// <summary>
        /// A missing article yields an empty new Article rather than null, so later IsNew checks
        /// have an object.
        /// </summary>
        public Article Article => _article ?? (_article = Article.Get(ArticleId)) ?? new Article();

        /// <summary>
        /// Unlike the other properties this is re-evaluated on every read. The article filter is
        /// passed only when an existing article is set.
        /// </summary>
        public virtual LotGroup Lot => _lot = LotExtensions.GetOrCreate(CleanLotShortcut, articleId: Article.IsNew ? (int?) null : Article.Id);

        List<IArticle> _articles;

        /// <summary>
        /// Wszystkie artykuły występującę w kontekście danej partii 
        /// </summary>
        public List<IArticle> Articles
        {
            get
            {
                var cleanLot = CleanLotShortcut;
                // Distinct collapses an article that appears in several lot groups with the same
                // shortcut.
                return _articles ?? (_articles = LotGroup.Where(l => l.Shortcut == cleanLot).Load().Select(l => l.Article).Distinct().ToList());
            }
        }

        public IEnumerable<Stock> Stocks => Lot.GetStocks(true);

        /// <summary>
        /// The scan prompt shows when the lot is not found or an article is already set; only an
        /// existing lot without a chosen article asks for a product.
        /// </summary>
        public string Info => Lot.IsNew || !Article.IsNew ? "Zeskanuj kod partii" : "Wybierz produkt";
    }
}
