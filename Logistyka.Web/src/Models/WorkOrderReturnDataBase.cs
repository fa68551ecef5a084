/*
 * Serves as the base for document models that return stock from the PWT store. `Lines` is built
 * once: it loads the store's stock lots and keeps either raw-material articles or non-raw-material
 * articles, depending on the document type. When the order already exists, it further narrows the
 * lots to articles on the work order's BOM. `CreateLines` and `CreateLine` turn the selected
 * quantities on those lines into document lines with one lot entry per lot shortcut. The wizard
 * starts and stays at its only step, `LastStepNo`.
 */
using System.Collections.Generic;
using System.Linq;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Ui.Core;

namespace Logistyka.Web.Models
{
    public abstract class WorkOrderReturnDataBase : WorkOrderDataBase
    {
        private List<ArticleStock> _lines;
        public const int LastStepNo = 2;

        public WorkOrderReturnDataBase()
        {
            // The return view is a single-step form, so it starts on the final step. The empty
            // `MoveNext` keeps it there.
            CurrentStep = LastStepNo;
        }

        public List<ArticleStock> Lines
        {
            get
            {
                if (_lines != null)
                {
                    return _lines;
                }

                var pwtStore = PwtStore;
                // Collects the IDs of articles whose kind feature marks them as raw materials.
                var articlesIds = Worm.DbObject<EnovaFeature>
                    .Where(f => f.ParentType == "Towary" && f.Name == KindFeatName && f.DataKey == "Surowce")
                    .Load()
                    .Select(f => f.ParentId);

                // Product PWT and set documents keep lots of non-raw-material articles; all other
                // document types keep only raw-material lots.
                var stocks = Worm.DbObject<StockLot>.Where(sl => sl.StoreId == pwtStore.Id)
                    .Load()
                    .Where(sl => new[] { ProductDocumnetTypePwt, SetDocumnetType }.Contains(DocumentType) ? !articlesIds.Contains(sl.ArticleId) : articlesIds.Contains(sl.ArticleId))
                    .GroupBy(sl => sl.ArticleId);

                int[] bomLineArticleIds = null;
                // A new or absent order applies no BOM filter, so every matching article in the
                // store is listed.
                if (WorkOrder != null && !WorkOrder.IsNew)
                {
                    bomLineArticleIds = WorkOrder.BomLines
                        .Where(bl => bl.Item.ArticleId != null)
                        .Select(bl => bl.Item.ArticleId.Value)
                        .ToArray();
                }

                // Produces one entry per article, ordered by article shortcut. `Mode` is copied in
                // here, so a later change of `Mode` does not affect cached lines.
                _lines = (bomLineArticleIds != null ?
                    stocks.Where(g => bomLineArticleIds.Contains(g.Key)) :
                    stocks)
                    .Select(lotGroup => new ArticleStock
                    {
                        ArticleId = lotGroup.Key,
                        PwtStore = pwtStore,
                        Stocks = lotGroup.Select(sl => new ArticleLotData(sl, Mode)).ToList(),
                        Mode = Mode
                    })
                   .OrderBy(stock => stock.Article.Shortcut).ToList();

                return _lines;
            }
        }

        public ReturnMode Mode { get; set; }

        protected IEnumerable<HmDocumentLine> CreateLines(IEnumerable<ArticleStock> linesData)
        {
            // The projection is lazy, so each document line is created only when the result is
            // enumerated.
            return linesData.Select(l => CreateLine(l));
        }

        protected HmDocumentLine CreateLine(ArticleStock line, IGrouping<string, ArticleLotData> stock = null)
        {
            var art = line.Article;

            var docLine = new HmDocumentLine
            {
                Shortcut = art.Shortcut,
                Article = art,
                Description = art.Name,
                Quantity = line.TakenQty,
                Um = art.Um,
            };

            // With a given lot group the line gets just that single lot; otherwise it gets one lot
            // per shortcut with a selected quantity.
            if (stock != null)
            {
                docLine.Lots.Add(CreateHmDocumentLot(line, stock));
            }
            else
            {
                docLine.Lots.AddRange(CreateLots(line));
            }

            return docLine;
        }

        private IEnumerable<HMDocumentLot> CreateLots(ArticleStock line)
        {
            // Drops lots with no taken quantity and merges lots sharing a shortcut. For example,
            // A:2, A:3 and B:0 give a single lot A with quantity 5.
            return line.Stocks.Where(pr => pr.TakenQty > 0)
                .GroupBy(pr => pr.Shortcut)
                .Select(partData => CreateHmDocumentLot(line, partData));
        }

        protected static HMDocumentLot CreateHmDocumentLot(ArticleStock line, IGrouping<string, ArticleLotData> partData)
        {
            // The lot's `Shortcut` is the article shortcut, while `Lot` holds the lot key of the
            // group.
            return new HMDocumentLot
            {
                State = ObjectState.Saved,
                Shortcut = line.Article.Shortcut,
                Quantity = partData.Sum(p => p.TakenQty),
                Lot = partData.Key
            };
        }

        public override void MoveNext()
        {
        }
    }
}
