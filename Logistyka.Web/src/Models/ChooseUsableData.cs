/*
 * Drives a three-step form for picking a stock batch at a location for a program and entering the
 * quantity taken from it. Stocks at the location are loaded once, kept only if their material
 * thickness equals the program's, and sorted. MoveNext runs Valid for the current step and
 * advances only on success. Step 1 checks the chosen stock's material and conversion rate, and
 * step 2 checks the entered quantity against the stock. Save then records that quantity on the
 * chosen stock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Worm.Ui.Core.Reports;
using Location = Lorvirix.Manufacture.Location.Location;
using Employee = Lorvirix.Manufacture.Business.Employee;
using Stock = Lorvirix.Manufacture.Location.Stock;

namespace Logistyka.Web.Models
{
    public class ChooseUsableData: StepData
    {
        private readonly int _locationId;
        private readonly string _programShortcut;
        private readonly double? _takenQty;
        private readonly int? _employeeId;
        public const int ChooseStepNo = 1;
        public const int EditStepNo = 2;
        public const int LastStepNo = 3;
     

        private Location _location;
        private ProgramData _program;
        private IEnumerable<StockInProgress> _stocks;
        private double? _programThickness;

        public ChooseUsableData(int currentStep, int locationId, string programShortcut, int? stockId = null, double? takenQty = null, int? employeeId = null) : base(currentStep)
        {
            _locationId = locationId;
            _programShortcut = programShortcut;
            _takenQty = takenQty;
            _employeeId = employeeId;
            CurrentStockId = stockId;
        }

        public ChooseUsableData(int locationId, string programShortcut)
        {
            _locationId = locationId;
            _programShortcut = programShortcut;
        }

        /// <summary>
        /// Location, Program, Stocks and ProgramThickness are each loaded on first access and then
        /// cached for the object's lifetime.
        /// </summary>
        public Location Location => _location ?? (_location = Location.Get(_locationId));

        public ProgramData Program => _program ?? (_program = ProgramData.Get(_programShortcut));

        private StockInProgress CurrentStock => Stocks.FirstOrDefault(s => s.Id == CurrentStockId);

        /// <summary>
        /// Each stock is tagged with the program shortcut so its TakenQty uses that program's
        /// stored values. Stocks without material, with a new material or with another thickness
        /// are dropped, and the rest are sorted by material shortcut, then by the first dimension.
        /// </summary>
        public IEnumerable<StockInProgress> Stocks => _stocks ?? (_stocks =
                                                         Location.StocksCommand.Load()
                                                             .Select(st => new StockInProgress(st) {Program = Program.Shortcut})
                                                             .Where(st => st.Material != null && !st.Material.IsNew && HasProgramThickness(st))
                                                       .OrderBy(s => s.Material.Shortcut)
                                                             .ThenBy(s=>s.Dims.Item1));

        /// <summary>
        /// With double.Epsilon as the tolerance this is in effect an exact match of the two
        /// computed thicknesses.
        /// </summary>
        private bool HasProgramThickness(StockInProgress stock) => Math.Abs(ProgramThickness - GetThickness(stock.Material)) < double.Epsilon;

        private double ProgramThickness => _programThickness ?? (double)(_programThickness = GetThickness(Program.CurrentMaterial));

        private double GetThickness(Article currentMaterial)
        {
            // Thickness is net weight divided by 2.5. For example 7.88 / 2.5 gives 3.152, which
            // the next line changes to 3.15.
            var thickness = currentMaterial.WeightNetValue / 2.5;
            if (Math.Round(thickness, 3) == 3.152) thickness = 3.15;
            return thickness;
        }

        public int? CurrentStockId { get; set; }

        public override string StepError => Valid().ToString();
        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case ChooseStepNo:
                        return "Wybierz partię";
                    case EditStepNo:
                        return "Wprowadź ilość pobieraną";
                    default:
                        return base.StepInfo;
                }
            }
        }

        public Employee Employee => DbObject<Employee>.GetOrCreate(_employeeId);

        public override void MoveNext()
        {
            IsValid = Valid().Succeed;
            // The last step is a ceiling; a valid MoveNext there leaves the step unchanged.
            if (IsValid && CurrentStep != LastStepNo) CurrentStep++;
        }

        internal Result Valid()
        {
            var result = new Result();
            switch (CurrentStep)
            {
                case ChooseStepNo:
                    ValidStock(result);
                    break;
                case EditStepNo:
                    // If no stock is selected or no quantity was entered, the lifted comparison is
                    // false and no error is added.
                    if (CurrentStock?.Quantity < _takenQty) //Ilość wprowadzona na liście
                        result.AddError("Wprowadzona ilość przekracza ilość dostępną");
                    break;
            }
            return result;
        }

		/// <summary>
		/// CurrentStock must be found, otherwise an error is reported and nothing else is checked.
		/// </summary>
		internal void ValidStock(Result result)
		{
			// Computed before the checks because any quantity already taken in this program,
			// whether on the program's used stocks or on the location's stocks, rules out
			// approving a different material below.
			var hasTakenQty = Program.UsedStocks.Any() || Stocks.Any(s => s.TakenQty > 0);
			var currentStock = CurrentStock;
			if (currentStock == null)
			{
				result.AddError("Nie wybrano partii");
				return;
			}
			var stockRateRes = Stock.Get(currentStock.Id).GetMaterialRate();
			var rate = stockRateRes.Item1;
			// Both parts of the rate tuple must be positive for the rate to count.
			var isRatePositive = stockRateRes.Item2 > 0 && rate > 0;

			// Once some stock has a taken quantity, its material becomes the reference instead of
			// the program's current material.
			var programMaterial = Stocks.FirstOrDefault(s => s.TakenQty > 0)?.Material ?? Program.CurrentMaterial;
			if (!isRatePositive) result.AddError($"Brak przelicznika szt na m2 dla materiału ' {programMaterial}'");
			if (currentStock.Material != programMaterial)
			{
				var employee = Employee;
				// A material mismatch fails outright when no employee was read or something was
				// already taken. The hint to scan a master's code is added only when nothing was
				// taken. Otherwise the read employee must pass the master check.
				if (employee.IsNew || hasTakenQty)
                    result.AddError($"Wskazana lokalizacja zawiera '{currentStock.Material}', w programie '{programMaterial}'. {(hasTakenQty? "" : " Zeskanuj kod mistrza aby zatwierdzić.")}");
				else if(!UsedStockData.IsMasterEmployee(employee))
					result.AddError("Odczytany pracownik nie jest mistrzem");
			}
		}

		public void Save()
        {
            var stock = Stocks.FirstOrDefault(s => s.Id == CurrentStockId);
            // Nothing is written when no stock is selected or no quantity was entered. The value
            // goes into the stock's TakenQty, which stores it in user data rather than in this
            // object.
            if (stock != null && _takenQty.HasValue) stock.TakenQty = _takenQty.Value;
        }
    }
}
