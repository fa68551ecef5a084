using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Enova;
using Logistyka.Web.Controllers;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Features;

namespace Logistyka.Web.Models
{
    /// <summary>
    /// Issue of one BOM line: step 2 lists the component's lots in the production store, step 3
    /// takes the quantity of the chosen lot (CurrentLotShortcut).
    /// </summary>
    public class BomLineIssue : WorkOrderDataBase
    {
        public const int LotStepNo = 2;
        public const int QtyStepNo = 3;
        private const string ItemToleranceFeatName = "Tolerancja";

        private static FeatureDef _itemToleranceFDef;
        protected string _state;
        private List<BomLineLot> _stocks;

        public int BomLineId { get; set; }

        public int Id => BomLineId;

        public BOMLine BomLine => BOMLine.Get(BomLineId);

        public InputIssueType Type { get; set; }

        public string CurrentLotShortcut { get; set; }

        public string Shortcut => BomLine.Shortcut;

        /// <summary>
        /// Tolerance in percent of an item's planned use; created on first use when missing.
        /// </summary>
        public static FeatureDef ItemToleranceFDef
        {
            get
            {
                if (_itemToleranceFDef != null)
                {
                    return _itemToleranceFDef;
                }
                _itemToleranceFDef = FeatureDef.Get(typeof(Item), ItemToleranceFeatName);
                if (_itemToleranceFDef != null)
                {
                    return _itemToleranceFDef;
                }
                _itemToleranceFDef = FeatureDef.Create(FeatureDefKind.Local, typeof(Item), typeof(decimal),
                    ItemToleranceFeatName);
                _itemToleranceFDef.Save();
                return _itemToleranceFDef;
            }
        }

        public List<BomLineLot> Stocks => _stocks ?? (_stocks = LoadStocks(BomLine, PwtStore));

        public BomLineLot CurrentLine => Stocks.FirstOrDefault(s => s.Shortcut == CurrentLotShortcut);

        /// <summary>
        /// The lot with a taken quantity; a new one when none is taken.
        /// </summary>
        public BomLineLot ChoosedStock => Stocks.FirstOrDefault(s => s.TakenQty > 0) ?? new BomLineLot();

        public double TakenQty => Stocks.Sum(s => s.TakenQty);

        /// <summary>
        /// Planned use for the work order line's plan, less what was already issued on this BOM
        /// line; e.g. 2 per batch of 10 with plan 50 and 4 issued gives 6.
        /// </summary>
        public decimal ToIssueQty
        {
            get
            {
                var bomLine = BomLine;
                var planned = bomLine.Quantity / bomLine.BaseBom.BatchSize * WorkOrderLine.PlanQty;
                var issued = WorkOrder.Issues.Where(iss => iss.BOMLineId == BomLineId).Sum(iss => iss.IssueQty + iss.ScrapQty);
                return planned - issued;
            }
        }

        /// <summary>
        /// Products the taken lots can cover: taken quantity over the use per product, e.g. 5
        /// taken with 1 per batch of 10 gives 50.
        /// </summary>
        public int MaxProductQty
        {
            get
            {
                var bomLine = BomLine;
                var perProduct = bomLine.Quantity / bomLine.BaseBom.BatchSize;
                var qty = Stocks.Where(s => s.TakenQty > 0).Sum(s => s.AvaliableQty);
                return perProduct <= 0 ? 0 : (int)Math.Floor(qty / (double)perProduct);
            }
        }

        public virtual string State
        {
            get
            {
                if (_state != null)
                    return _state;
                if (!Stocks.Any())
                    return _state = "empty";
                if (TakenQty <= 0)
                    return _state = "";
                return _state = (decimal)TakenQty >= ToIssueQty ? "cleared" : "partCleared";
            }
        }

        /// <summary>
        /// Lots of the BOM line's component with stock in the store, oldest shortcut first.
        /// </summary>
        public static List<BomLineLot> LoadStocks(BOMLine bomLine, Store store)
        {
            var articleId = bomLine.Item.ArticleId.GetValueOrDefault();
            var storeId = store.Id;
            return DbObject<StockLot>.Where(sl => sl.StoreId == storeId && sl.ArticleId == articleId)
                .Load()
                .Where(sl => sl.AvalQty > 0)
                .OrderBy(sl => sl.LotShortcut)
                .Select(sl => new BomLineLot(sl, bomLine.Id))
                .ToList();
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
