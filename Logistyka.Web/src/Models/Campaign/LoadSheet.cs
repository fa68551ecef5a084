/*
 * Drives a stepwise sheet-loading wizard for the campaign machine's location: scan a lot, enter a
 * quantity, then confirm the load or record scrap. Constructors rebuild state from posted values,
 * taking the lot from an existing stock's ware, or for a new stock from the scanned code or lot
 * shortcut. MoveNext validates the current step and advances only from the lot step; a valid
 * quantity jumps to LastStep or the confirm step. Save moves the quantity into the location or
 * books scrap on the first open internal campaign line. Scrap totals are computed once per
 * instance and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Hydra.Enova;
using Lorvirix.Priroren;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Lorvirix.Manufacture.Location;
using Worm;
using Logistyka.Web.Extensions;
using Location = Lorvirix.Manufacture.Location.Location;
using Stock = Lorvirix.Manufacture.Location.Stock;
using Employee = Lorvirix.Manufacture.Business.Employee;

namespace Logistyka.Web.Models.Campaign
{
    public sealed class LoadSheet: CampaignStepBase
    {
        /// <summary>
        /// Starts with an empty lot group and a new, unsaved stock.
        /// </summary>
        public LoadSheet() {
            Lot = new LotGroup();
            Stock = new Stock();
        }

        public LoadSheet(int stockId) {
			Stock = DbObject<Stock>.GetOrCreate(stockId);
			Lot = LotExtensions.GetOrCreate(Stock.Ware);
		}

		public LoadSheet(int currentStep, string lotShortcut, int? stockId, string scanedCode, int quantity, int? lastStep) : base(currentStep)
		{
			_scanedCode = scanedCode;
			Quantity = quantity;
			LastStep = lastStep;
			Stock = DbObject<Stock>.GetOrCreate(stockId);
			// For a new stock the scanned code wins over lotShortcut; for an existing stock its
			// Ware decides the lot.
			Lot = LotExtensions.GetOrCreate(Stock.IsNew
				? (!string.IsNullOrEmpty(scanedCode) ? scanedCode : lotShortcut)
				: Stock.Ware);
		}

		public static Location Location
        {
            get { return StockData.GetMachineLocation(); }
        }

	    public string Um {
		    get { return Settings.Instance.LocationOperationUm; }
	    }

		public LotGroup Lot { get; set; }
        public Stock Stock { get; set; }
        public int Quantity { get; set; }
        public int? LastStep { get; set; }
        /// <summary>
        /// Each scrap sum is cached after its first read, so later changes in the same instance are
        /// not seen.
        /// </summary>
        private int? _usableScrapQty;
        public int UsableScrapQty
        {
            get
            {
                if (!_usableScrapQty.HasValue)
                {
                    // Enova-type scraps among the campaign's not-issued scraps.
                    _usableScrapQty = Campaign.NotIssuedScraps
                        .Where(sc => sc.Type == PaintScrapType.Enova)
                        .Sum(sc => sc.Quantity);
                }
                return _usableScrapQty.Value;
            }
        }
        private int? _loadScrapQty;
        public int LoadScrapQty
        {
            get
            {
                if (!_loadScrapQty.HasValue)
                {
                    _loadScrapQty = Campaign.NotIssuedScraps
                        .Where(sc => sc.Type == PaintScrapType.Loading)
                        .Sum(sc => sc.Quantity);
                }
                return _loadScrapQty.Value;
            }
        }
        private int? _usableTotalScrapQty;
        public int UsableTotalScrapQty
        {
            get
            {
                if (!_usableTotalScrapQty.HasValue)
                {
                    // Unlike UsableScrapQty, this filters all campaign scraps to those whose line
                    // exists and has no Issue value.
                    _usableTotalScrapQty = Campaign.Scraps
                        .Where(sc => sc.Line != null && !sc.Line.Issue.HasValue && sc.Type == PaintScrapType.Enova)
                        .Sum(sc => sc.Quantity);
                }
                return _usableTotalScrapQty.Value;
            }
        }
        private int? _scrapTotalQty;
        public int ScrapTotalQty
        {
            get
            {
                if (!_scrapTotalQty.HasValue)
                {
                    _scrapTotalQty = Campaign.Scraps
                        .Where(sc => sc.Line != null && !sc.Line.Issue.HasValue && sc.Type == PaintScrapType.Loading)
                        .Sum(sc => sc.Quantity);
                }
                return _scrapTotalQty.Value;
            }
        }
        /// <summary>
        /// Steps 3 to 5 are alternative end steps chosen after the quantity step, not reached by
        /// incrementing.
        /// </summary>
        public const int LotStepNo = 1;
        public const int QtyStepNo = 2;
        public const int ScrapStepNo = 3;
        public const int UsableScrapStepNo = 4;
        public const int LastStepNo = 5;
        public static IEnumerable<StockInProgress> Sheets => StockInProgress.Load();

        public override string StepInfo {
            get {
                switch (CurrentStep) {
                    case LotStepNo:
                        return "Zeskanuj kod partii";
                    case QtyStepNo:
                        return "Wprowadź ilość tafli";
                    case LastStepNo:
                        return "Zatwierdź zgodne";
                    case ScrapStepNo:
                        return "Zatwierdź złom";
                    case UsableScrapStepNo:
                        return "Zatwierdź uszczerbione";
                    default:
                        return base.StepInfo;
                }
            }
        }
        /// <summary>
        /// Valid can change CurrentStep when the quantity is valid, so the step is saved and
        /// restored to keep this read free of side effects.
        /// </summary>
        public string StepError
        {
            get
            {
                var step = CurrentStep;
                var text = Valid().ToString();
                CurrentStep = step;
                return text;
            }
        }

        /// <summary>
        /// An existing stock caps the quantity at its own amount; a new one at what the lot still
        /// has to place.
        /// </summary>
        public double AvalQty {
            get {
                if (!Stock.IsNew) {
                    return Stock.Quantity;
                }
                return Lot.GetToPlaceQty();
            }
        }
        public int StockId { get; set; }

        public void MoveNext()
        {
            IsValid = Valid().Succeed;
            // From the quantity step Valid has already set an end step, so the increment only
            // happens from the lot step.
            if (!(new[] { LastStepNo, ScrapStepNo, UsableScrapStepNo }.Contains(CurrentStep)) && IsValid)
            {
                CurrentStep++;
            }
        }

        private Result Valid()
        {
            var result = new Result();
            switch (CurrentStep)
            {
                case LotStepNo:
                    // A bad lot skips the checks below through Succeed; the material lookup still
                    // runs.
                    if (Lot == null || Lot.IsNew)
                    {
                        result.AddError("Błędny kod parii " + _scanedCode);
                    }
                    var workOrderMaterial = Campaign.Material;
                    if (result.Succeed)
                    {
                        // For an internal current line the lot's article must match the campaign
                        // material's article.
                        if (Campaign.CurrentLine.IsInternal && workOrderMaterial != null)
                        {
                            if (workOrderMaterial.Item.ArticleId != Lot.ArticleId)
                            {
                                result.AddError("Partia " + Lot.Shortcut + " zawiera " + (Lot.Article).Shortcut + " w strukturze wczytanej pozycji występuje " +
                                                workOrderMaterial.Item.Article.Shortcut + "  ");
                            }
                        }
                        // A location already holding stock must hold the lot's material.
                        var stock = Location.StocksCommand.Get();
                        if (stock != null && stock.GetMaterial().Id != Lot.Article.Id)
                        {
                            result.AddError(
                                $"Lokalizacja {Location.Shortcut} zawiera {stock.GetMaterial()} w partii {Lot.Article}  ");
                        }
                    }

                    break;
                case QtyStepNo:
                    if (Quantity <= 0)
                    {
                        result.AddError("Ilość musi być większa od 0");
                    }
                    // Both checks run: 12 against 10 available fails here, while 0 fails only the
                    // check above.
                    if (Quantity > AvalQty)
                    {
                        result.AddError("Wprowadzona ilość przekracza ilość dostępną");
                    }
                    if (result.Succeed)
                    {
                        // Jumps straight to the requested end step, defaulting to the confirm
                        // step.
                        CurrentStep = LastStep ?? LastStepNo;
                    }
                    break;
            }
            return result;
        }

		public override void MovePrev()
		{
            // Any end step goes back to the quantity step rather than the numerically previous
            // one.
            if(new[] { LastStepNo, UsableScrapStepNo, ScrapStepNo }.Contains(CurrentStep))
            {
                CurrentStep = QtyStepNo;
                return;
            }
            base.MovePrev();
		}

        public Result Save(Employee employee)
        {
            var result = new Result();
            switch (CurrentStep)
            {
                case ScrapStepNo:
                case UsableScrapStepNo:
	                var campaign = Campaign;
                    // Step 4 records Enova-type scrap and step 3 loading scrap.
                    var scrapType = CurrentStep == UsableScrapStepNo ? PaintScrapType.Enova : PaintScrapType.Loading;
					// Scrap is booked against the first not-done internal line among those not
					// issued; with none an error is returned.
					var line = campaign.NotIssuedLines.FirstOrDefault(l => !l.IsDone && l.IsInternal);
                    if (line != null)
                    {
                        result.Append(campaign.AddScrap(Lot, scrapType, Quantity, line, Stock));

                        if (scrapType == PaintScrapType.Enova)
                        {
							// A label is printed only when the device has Printer1 set.
							if (!string.IsNullOrWhiteSpace(DeviceConfig.Current.Printer1)) {
	                            var labelData = new LotLabelData(Lot, Quantity);
	                            result.Append(labelData.PrintLabel());
							}
                        }
                        else
                        {
                            // Loading scrap is booked as labor on the line instead of printing a
                            // label.
                            CreateLabor(employee, line, 0, Quantity, result, "PRIROREN - ODPAD ZAŁADUNEK");
                        }
                    }
                    else
                    {
                        result.AddError("Brak wczytanej pozycji zlecenia wewnętrznego");
                    }
                    break;
                case LastStepNo:
                    // The move's Result replaces the empty one; other steps return an empty
                    // Result.
                    result = Lorvirix.Manufacture.Location.Location.Move(null, Location, (Hydra.Core.ILot)Lot, Quantity, null);
                    break;
            }
            return result;
        }

        /// <summary>
        /// A missing stock is not an error: a new empty Result is returned.
        /// </summary>
        public Result RemoveStock(int stockId)
        {
            var stock = DbObject<Stock>.Get(stockId);
            if (stock != null)
            {
                return stock.Delete();
            }

            return new Result();
        }
    }
}
