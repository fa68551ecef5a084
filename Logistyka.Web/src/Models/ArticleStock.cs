using System.Collections.Generic;
using System.Linq;
using Hydra.Enova;
using Worm;

namespace Logistyka.Web.Models
{
    /// <summary>
    /// Return of one article: step 2 lists its lots in the production store, step 3 takes the
    /// quantity of the chosen lot (CurrentLotShortcut).
    /// </summary>
    public class ArticleStock : WorkOrderDataBase
    {
        public const int LotStepNo = 2;
        public const int QtyStepNo = 3;

        private List<ArticleLotData> _stocks;
        private Store _pwtStore;

        public int ArticleId { get; set; }

        public Article Article => DbObject<Article>.Get(ArticleId);

        public ReturnMode Mode { get; set; }

        public string CurrentLotShortcut { get; set; }

        /// <summary>
        /// The store the lots are read from; the terminal's production store unless set.
        /// </summary>
        public new Store PwtStore
        {
            get { return _pwtStore ?? WorkOrderDataBase.PwtStore; }
            set { _pwtStore = value; }
        }

        public List<ArticleLotData> Stocks
        {
            get { return _stocks ?? (_stocks = LoadStocks(PwtStore, Article, Mode).ToList()); }
            set { _stocks = value; }
        }

        public ArticleLotData CurrentLine => Stocks.FirstOrDefault(s => s.Shortcut == CurrentLotShortcut);

        public double TakenQty => Stocks.Sum(s => s.TakenQty);

        /// <summary>
        /// Lots of the article with stock in the store, oldest shortcut first.
        /// </summary>
        public static IEnumerable<ArticleLotData> LoadStocks(Store store, Article article, ReturnMode mode)
        {
            var storeId = store.Id;
            var articleId = article.Id;
            return DbObject<StockLot>.Where(sl => sl.StoreId == storeId && sl.ArticleId == articleId)
                .Load()
                .Where(sl => sl.AvalQty > 0)
                .OrderBy(sl => sl.LotShortcut)
                .Select(sl => new ArticleLotData(sl, mode));
        }

        protected internal override Result Valid()
        {
            var result = new Result();
            if (CurrentStep == QtyStepNo)
            {
                var line = CurrentLine;
                if (line == null)
                    result.AddError("Nie znaleziono partii " + CurrentLotShortcut);
                else if (line.TakenQty < 0 || line.TakenQty > line.AvaliableQty)
                    result.AddError($"Ilość partii {line.Shortcut} musi być z zakresu 0 - {line.AvaliableQty}");
            }
            return result;
        }

        /// <summary>
        /// From the lot list a lot goes to its quantity; a valid quantity goes back to the list.
        /// </summary>
        public override void MoveNext()
        {
            IsValid = Valid().Succeed;
            if (!IsValid)
                return;
            CurrentStep = CurrentStep == QtyStepNo ? LotStepNo : CurrentStep + 1;
        }
    }
}
