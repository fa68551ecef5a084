/*
 * Drives a four-step scanning wizard that records sheets taken for a cutting program: scan a
 * location, pick or scan a lot, enter the sheet count, then confirm. Each request rebuilds the
 * object, and the resolved stock id is stored in a cookie so the next step finds the same stock.
 * Valid checks the current step, and MoveNext(bool) and MovePrev skip the lot step for locations
 * that are not lot-based. Save moves the stock to the default machine's location, records
 * ValsazaUsedStockData entries for the program, and on success activates its created work orders.
 */
using Hydra.Enova;
using Logistyka.Web.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Location = Lorvirix.Manufacture.Location.Location;
using Stock = Lorvirix.Manufacture.Location.Stock;
using Employee = Lorvirix.Manufacture.Business.Employee;

namespace Logistyka.Web.Models
{
    public class UsedStockData : StepData
    {
        public const int LocationStepNo = 1;
        public const int LotStepNo = 2;
        public const int SheetQtyStepNo = 3;
        public const int LastStepNo = 4;

        private readonly string _programShortcut;
        private readonly string _scanedCode;
        private readonly int? _locationId;
        private readonly int? _sheetQty;
        private readonly int _stockId;
        private readonly int? _employeeId;

        /// <summary>
        /// Set by ValidStock when a material mismatch needs a master's scan to be confirmed.
        /// </summary>
        public bool ScanEmployee;

        public UsedStockData(string program)
        {
            _programShortcut = program;
        }

        /// <summary>
        /// A scanned employee reuses the stock id from the cookie, and leaves 0 when no stock is
        /// found. Otherwise, at the location and lot steps, a lot location picks the stock whose
        /// Ware equals the scanned code, and any other location picks its first available stock. A
        /// new Stock's Id is used when neither is found, and later steps read the cookie. The
        /// chosen id is always written back to the cookie.
        /// </summary>
        public UsedStockData(int currentStep, string program, string scanedCode, int? locationId, int? sheetQty = null, int? employeeId = null) : base(currentStep)
        {
            _programShortcut = program;
            _scanedCode = scanedCode;
            _sheetQty = sheetQty;
            _employeeId = employeeId;
            _locationId = locationId;

            if (!Employee.IsNew)
            {
                var stock = Stock.Get(CookieHelper.GetValue<int>(ValsazaLaborData.CookiePrefix + ".StockId"));
                if (stock != null)
                {
                    _stockId = stock.Id;
                }
            }
            else
            {
                _stockId = (currentStep == LotStepNo || currentStep == LocationStepNo) 
                    ? (Location.StockType == StockIssueType.Lot 
                    ? Location.StocksCommand.Load().FirstOrDefault(s => s.Ware == scanedCode)?.Id 
                    : Location.StocksCommand.Load().FirstOrDefault(s => s.IsAvaliable)?.Id)?? new Stock().Id 
                    : CookieHelper.GetValue<int>(ValsazaLaborData.CookiePrefix + ".StockId");
            }

            _stock = null;
            _sheetQty = sheetQty;
            CookieHelper.SetValue(CookiePrefix + ".StockId", _stockId);

        }

        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case LocationStepNo:
                        return "Zeskanuj kod lokalizacji";
                    case LotStepNo:
                        return "Zeskanuj kod partii lub wybierz z listy";
                    case SheetQtyStepNo:
                        return "Wprowadź ilość pobranych tafli";
                    case LastStepNo:
                        return "Zatwierdź";

                    default:
                        return base.StepInfo;
                }
            }
        }

        /// <summary>
        /// Runs the full validation on every read.
        /// </summary>
        public override string StepError => Valid().ToString();

        public (int, int) SheetUmRate => Stock.GetMaterialRate();

        private Stock _stock;
        public Stock Stock => _stock ?? (_stock = Stock.GetOrCreate(_stockId));

        public Location Location => Location.GetOrCreate(_locationId);

        public Employee Employee => Employee.GetOrCreate(_employeeId);

        /// <summary>
        /// Without a program shortcut the scanned code is treated as the program, and an empty
        /// ProgramData replaces a missing one.
        /// </summary>
        public ProgramData Program => ProgramData.Get(string.IsNullOrEmpty(_programShortcut) ? _scanedCode : _programShortcut) ?? new ProgramData();

        public LotGroup LotGroup => LotGroup.GetOrCreate(Stock.Ware, null);

        public double SheetQty => _sheetQty ?? 0;

        public string Um
        {
            get
            {
                var configUm = Settings.Instance.LocationOperationUm;
                // A configured unit of measure overrides the material's own unit.
                return !string.IsNullOrEmpty(configUm) ? configUm : Program.CurrentMaterial.Um;
            }
        }

        /// <summary>
        /// Both parts of the rate must be positive for a conversion to exist.
        /// </summary>
        private bool HasSheetUmRate => SheetUmRate.Item2 > 0 && SheetUmRate.Item1 > 0;

        private bool IsLotLocation => Location.StockType == StockIssueType.Lot;

        /// <summary>
        /// Lot locations skip stock checks at the location step because the lot is chosen next. At
        /// the lot step, stocks are only validated when none has been chosen yet. At the quantity
        /// step both errors can be added together.
        /// </summary>
        private Result Valid()
        {
            var result = new Result();

            switch (CurrentStep)
            {
                case LocationStepNo:
                    if (Location.IsNew)
                        return result.AddError("Błędny kod lokalizacji " + _scanedCode);
                    if (IsLotLocation) return result;
                    ValidStock(result);
                    break;
                case LotStepNo:
                    if (!UsableStocks.Any())
                    {
                        if (Stock.IsNew)
                            return result.AddError($"Wskazana lokalizacja zawiera nie zawiera partii {_scanedCode}");

                        ValidStock(result);
                    }
                    break;
                case SheetQtyStepNo:
                    if (SheetQty > Stock.GetMaterialQty()) result.AddError("Wybrana ilość większa niż dostępna");
                    if (SheetQty <= 0) result.AddError("Ilość musi być większa od 0");
                    break;
            }


            return result;
        }

        /// <summary>
        /// A material that differs from the program's is blocked outright once stocks are recorded.
        /// Before that, it asks for a master's scan, and a scanned employee must have the IsMaster
        /// feature. Lot acceptance is checked only when no error has been added so far.
        /// </summary>
        internal void ValidStock(Result result)
        {
            var anyUsed = Program.UsedStocks.Any();

            if (!HasSheetUmRate)
                result.AddError("Brak przelicznika szt na m2 dla materiału ' " + Program.CurrentMaterial + "'");

            var material = IsLotLocation ? Stock.GetMaterial() : Location.GetMaterial();

            if (material != Program.CurrentMaterial)
            {
                if (Employee.IsNew || anyUsed)
                {
                    result.AddError($"Wskazana lokalizacja zawiera '{material}', w programie '{Program.CurrentMaterial}'. {(anyUsed ? "" : " Zeskanuj kod mistrza aby zatwierdzić.")}");
                    ScanEmployee = true;
                }
                else if (!IsMasterEmployee(Employee))
                    result.AddError("Odczytany pracownik nie jest mistrzem");
            }

            if (result.Succeed && !LotGroup.IsAccepted)
                result.AddError("Partia " + LotGroup.Shortcut + " zawiera niezatwierdzone dostawy");
        }

        /// <summary>
        /// Each case can add an extra increment on top of the one at the end. A valid non-lot
        /// location goes from 1 to 3, and already chosen usable stocks go from 2 to 4. If the
        /// program expects 5 sheets and 4 are entered, the warning keeps the step until the call is
        /// repeated with skipWarning.
        /// </summary>
        public void MoveNext(bool skipWarning)
        {
            WarningMsg = null;
            IsValid = Valid().Succeed;

            switch (CurrentStep)
            {
                case LocationStepNo:
                    if(IsValid && !IsLotLocation)
                        CurrentStep++;
                    break;
                case LotStepNo:
                    if(UsableStocks.Any())
                        CurrentStep++;
                    break;
                case SheetQtyStepNo:
                    if(IsValid && !skipWarning && Math.Abs(SheetQty - Program.SheetQty) > double.Epsilon) 
                    {
                        WarningMsg = "Ilość pobrana różna od przewidywanej ilości tafli.";
                        return;
                    }
                    break;
            }

            if(CurrentStep != LastStepNo && IsValid)
                CurrentStep++;
        }

        /// <summary>
        /// The feature value is cast to bool?, so a null value reads as not a master.
        /// </summary>
        public static bool IsMasterEmployee(Employee employee) => !employee.IsNew && (bool?)employee.Features["IsMaster"].Value == true;

        /// <summary>
        /// The extra decrements mirror the skips in MoveNext(bool), so going back from 3 at a
        /// non-lot location also passes over the lot step.
        /// </summary>
        public override void MovePrev()
        {
            if (CurrentStep == SheetQtyStepNo && Location.StockType != StockIssueType.Lot)
                CurrentStep--;

            if (CurrentStep == LastStepNo && UsableStocks.Any())
                CurrentStep--;

            base.MovePrev();
        }

        /// <summary>
        /// Left empty, and the wizard advances through MoveNext(bool) instead.
        /// </summary>
        public override void MoveNext()
        {
        }

        public static IEnumerable<ValsazaUsedStockData> Load(string shortcut) => ValsazaUsedStockData.Load(shortcut);

        /// <summary>
        /// Fails early when the default machine has no machine location. Chosen lot stocks are
        /// moved with their own TakenQty, after which the program's recorded entries are cleared.
        /// Otherwise the stocks are drawn in order until SheetQty is used up, with non-lot
        /// locations taking their stocks newest first. Work orders are activated only when every
        /// step succeeded.
        /// </summary>
        public Result Save()
        {
            var result = new Result();

            var defMachine = DeviceConfig.Current.DefaultMachine;
            var machineLoc = Location.Get(l => l.Type == LocationType.Machine && l.EntityId == defMachine.Id);

            if (machineLoc == null)
                return result.AddError("Brak utworzonej lokalizacji maszyny " + defMachine.Shortcut);

            var sheetQty = SheetQty;
            var stocks = Enumerable.Empty<Stock>();
            if (Location.StockType == StockIssueType.Lot)
            {
                var usableStocks = UsableStocks.ToArray();

                if (usableStocks.Any())
                {
                    foreach (var stock in usableStocks)
                    {
                        SaveUsedStock(new Stock(stock.Ware, stock.Location, stock.Quantity) { ArticleId = stock.Material.Id }, machineLoc, stock.TakenQty, result);
                    }
                    result.Append(ValsazaUsedStockData.Clear(Program.Shortcut));
                }
                else
                {
                    stocks = new[] { Stock };
                }
            }
            else
            {
                stocks = Location.StocksCommand.Load().OrderByDescending(s => s.Id).ToList();
            }

            foreach (var stock in stocks)
            {
                // A missing article id is taken from the lot group of the stock's ware, or stays
                // 0.
                if (stock.ArticleId == 0)
                {
                    stock.ArticleId = LotGroup.Get(stock.Ware)?.ArticleId ?? 0;
                }

                if (Math.Abs(sheetQty) < double.Epsilon) break;

                double sheetTakenQty;
                // Takes greedily, so a need of 7 from stocks of 5 and 4 takes 5 and then 2.
                if (sheetQty <= stock.Quantity)
                {
                    sheetTakenQty = sheetQty;
                    sheetQty = 0;
                }
                else
                {
                    sheetTakenQty = stock.Quantity;
                    sheetQty -= sheetTakenQty;
                }

                SaveUsedStock(stock, machineLoc, sheetTakenQty, result);
            }

            if (result.Succeed)
            {
                ChangeWorkOrdersState(result);
            }

            return result;
        }


        /// <summary>
        /// Switches each Created work order of the program's open lines to Active and accumulates
        /// the save results.
        /// </summary>
        private void ChangeWorkOrdersState(Result result)
        {
            foreach (var workOrder in Program.Lines.Select(pl => pl.WorkOrderLine.WorkOrder).Where(workOrder => workOrder.WorkOrderState == WorkOrderState.Created))
            {
                workOrder.WorkOrderState = WorkOrderState.Active;
                result += workOrder.QuickSave();
            }
        }

        /// <summary>
        /// After a successful move, the stock with the same ware at the machine location is found.
        /// Its quantity is added to the program's existing entry or stored in a new one.
        /// Convert.ToInt32 rounds to the nearest even integer, so 2.5 becomes 2.
        /// </summary>
        private void SaveUsedStock(Stock stock, Location machineLoc, double takenQty, Result result)
        {
            var ware = stock.Ware;
            var moveResult = Location.Move(stock.Location, machineLoc, stock.Lot, takenQty);
            result.Append(moveResult);

            if (!moveResult.Succeed) return;

            var machStock = Stock.Get(st => st.Ware == ware && st.LocationId == machineLoc.Id);

            if (machStock != null)
            {
                var sesKey = ValsazaLaborData.SessionKey + "_" + Program.Shortcut;
                var usedStock = ValsazaUsedStockData.Get(Program.Shortcut, machStock);

                if (usedStock != null)
                {
                    usedStock.Quantity += Convert.ToInt32(takenQty);
                    usedStock.Save(sesKey);
                }
                else
                {
                    var valsazaStock = new ValsazaUsedStockData
                    {
                        Stock = machStock,
                        Location = stock.Location,
                        Quantity = Convert.ToInt32(takenQty)
                    };
                    valsazaStock.Save(sesKey);
                }
            }
        }

        public string CookiePrefix => ValsazaLaborData.CookiePrefix;

        public IEnumerable<StockInProgress> _usableStocks;

        /// <summary>
        /// Cached, and holds only the stocks chosen for this location and program with a positive
        /// taken quantity.
        /// </summary>
        public IEnumerable<StockInProgress> UsableStocks => _usableStocks ?? (_usableStocks = new ChooseUsableData(Location.Id, Program.Shortcut).Stocks.Where(s => s.TakenQty > 0));
    }
}
