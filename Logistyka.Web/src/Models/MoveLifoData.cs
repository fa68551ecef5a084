/*
 * Moves lots from a source location to a target in last-in-first-out order over a five-step form:
 * scan source, pick a stock, enter a quantity, scan target, then save. The chosen stock and every
 * stock with a higher Id at the source are moved. The chosen one moves by the entered quantity,
 * the others in full. Valid checks the current step and MoveNext advances only when it succeeds.
 * StockInfo flattens a stock into article, quantity, lot shortcut and Id for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Enova;
using Lorvirix.Manufacture.Location;
using Worm;
using Location = Lorvirix.Manufacture.Location.Location;
using Stock = Lorvirix.Manufacture.Location.Stock;

namespace Logistyka.Web.Models
{
    public sealed class MoveLifoData : LocationData
    {

        public const int SourceStepNo = 1;
        public const int LotsStepNo = 2;
        public const int QtyStepNo = 3;
        public const int TargetStepNo = 4;
        public const int LastStepNo = 5;


        public int StockId { get; set; }
        public int TargetId { get; set; }

        Location _target;
        /// <summary>
        /// An unknown id gives an empty Location, so validation sees IsNew instead of null.
        /// </summary>
        public Location Target => _target ?? (_target = Location.Get(TargetId)) ?? new Location();

        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case SourceStepNo:
                        return "Zeskanuj kod lokalizacji źródłowej";
                    case LotsStepNo:
                        return "Wybierz partię";
                    case QtyStepNo:
                        return "Podaj ilość";
                    case TargetStepNo:
                        return "Zeskanuj kod lokalizacji docelowej";
                    case LastStepNo:
                        return "Zapisz lub cofnij i zmień";
                }
                return base.StepInfo;
            }
        }

        public override string StepError => Valid().ToString();

        LocationInfo _sourceInfo;
        LocationInfo SourceInfo => _sourceInfo ?? (_sourceInfo = new LocationInfo(Source));
        
        public List<StockInfo> Stocks => SourceInfo.Stocks.ToList();

        public List<Stock> StocksToMove {
            get
            {

                // Newest first by Id; the chosen stock and everything before it in this list are
                // taken. For ids 9, 7 and 4 with 7 chosen, the result is [9, 7].
                var stocks = Source.StocksCommand.OrderByDesc(s=>s.Id).Load();
                // Source stocks are reloaded on every read, so the list follows the current state
                // of the source.
                return stocks.Where(s=> stocks.IndexOf(s) <= stocks.IndexOf(Stock.Get(StockId))).ToList();
            }
        }

        public StockInfo CurrentStock => Stocks.FirstOrDefault(s => s.Id == StockId);

        private Result Valid()
        {
            var result = new Result();
            switch (CurrentStep)
            {
                case SourceStepNo:
                    if (Source == null || Source.IsNew)
                        result.AddError("Błędny kod lokzlizacji źródłowej " + ScanedCode);
                    break;
                case QtyStepNo: //Ilość
                    // The last entry is the chosen stock, so the entered quantity is bounded by
                    // what that stock holds.
                    var last = StocksToMove.LastOrDefault();
                    // The upper bound is checked only when the quantity is positive.
                    if (Quantity < double.Epsilon) result.AddError("Ilość musi być większa od 0");
                    if (last != null && result.Succeed && Quantity > last.Quantity)
                        result.AddError("Ilość nie może być większa niż ilość w lokalizacji");
                    break;
                case TargetStepNo: //Docelowa
                    if (Target == null || Target.IsNew)
                        result.AddError("Błędny kod lokzlizacji docelowej " + ScanedCode);

                    break;
                case LastStepNo:
                    break;
            }

            return result;
        }

        public override void MoveNext()
        {
            IsValid = Valid().Succeed;
            // Steps 2 and 5 add no errors in Valid.
            if (CurrentStep != LastStepNo && IsValid)
                CurrentStep++;
        }

        public Result Save()
        {
            var result = new Result();
            var stocksToMove = StocksToMove;
            // Removes from the source newest first. In the [9, 7] example it takes 9 in full and
            // the entered quantity of 7.
            foreach (var stockToMove in stocksToMove)
                result.Append(Location.Move(Source, null, stockToMove.Lot,
                    stockToMove.Id == StockId ? Quantity : stockToMove.Quantity));
            // Adds to the target in reverse: the chosen stock first, the newest last. This keeps
            // the source's stacking order at the target.
            for (var i = stocksToMove.Count - 1; i >= 0; i--)
            {
                var stockToMove = stocksToMove[i];
                var quantity = stockToMove.Id == StockId ? Quantity : stockToMove.Quantity;
                result.Append(Location.Move(null, Target, stockToMove.Lot, quantity));
            }
            return result;
        }
    }

    public class StockInfo
    {
		public Article Article;
		public double Quantity;
		public string LotShortcut;
		public int Id;

		public StockInfo(Stock stock)
		{
			Quantity = stock.Quantity;
			Id = stock.Id;
            var lot = stock.Lot;
            if (lot != null && !lot.IsNew)
            {
                LotShortcut = lot.Shortcut;
                Article = (Article) lot.Article;
            }
            else
            {
                // A stock whose lot is missing or new gets a placeholder shortcut built from its
                // ware and an empty article.
                LotShortcut = $"Partia usunięta:{stock.Ware}";
                Article = new Article();
            }
		}
	}
}
