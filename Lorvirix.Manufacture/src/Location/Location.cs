/*
 * Lokalizacja in a store (a place, a machine, the system location of stock taken out of places)
 * and the lots kept there, with the moves of lots between locations.
 */
using System;
using System.Linq;
using System.Transactions;
using Hydra.Core;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Worm;
using Employee = Lorvirix.Manufacture.Business.Employee;

namespace Lorvirix.Manufacture.Location
{
    [DbTable("Location")]
    public class Location : ManufactureObject<Location>
    {
        public const string SystemShortcut = "SYSTEM";

        private Store _store;

        [DbField(50, FieldFlags.Indexed)]
        public string Shortcut { get; set; }

        [DbField]
        public int StoreId { get; set; }

        [DbField]
        public LocationType Type { get; set; }

        /// <summary>
        /// The object the location stands for (the machine of a machine location).
        /// </summary>
        [DbField(FieldFlags.Nullable)]
        public int? EntityId { get; set; }

        /// <summary>
        /// How the lots of the location are issued.
        /// </summary>
        [DbField]
        public StockIssueType StockType { get; set; }

        [DbField]
        public bool IsDisabled { get; set; }

        [DbField]
        public bool IsSystem { get; set; }

        public Store Store
        {
            get => _store ?? (_store = DbObject<Store>.Get(StoreId));
            set { StoreId = value?.Id ?? ZeroId; _store = value; }
        }

        public DbObjectSelector<Stock> StocksCommand
        {
            get
            {
                var id = Id;
                return DbObject<Stock>.Where(s => s.LocationId == id && s.Quantity > 0);
            }
        }

        /// <summary>
        /// The system location, which holds the lots taken out of the other locations; made on
        /// first use.
        /// </summary>
        public static Location GetOrCreateSystem()
        {
            var location = DbObject<Location>.Get(l => l.IsSystem);
            if (location != null)
                return location;
            location = new Location { Shortcut = SystemShortcut, IsSystem = true, Type = LocationType.System };
            var result = location.Save();
            if (result.Fail)
                throw new WormException(result.ToString());
            return location;
        }

        /// <summary>
        /// Moves a quantity of the lot from one location to another. Without a source the lot
        /// comes from outside the locations (the store), without a target it leaves them. The
        /// source must hold the quantity; a disabled location takes nothing. The stock on the
        /// target records the employee who moved it and is kept for the work order
        /// line when one is given; targetStock is the stock row of the target to add to.
        /// </summary>
        public static Result Move(Location from, Location to, ILot lot, double quantity,
            Employee employee = null, WorkOrderLine workOrderLine = null, Stock targetStock = null)
        {
            var result = new Result();
            if (lot == null || string.IsNullOrEmpty(lot.Shortcut))
                return result.AddError("Nie wskazano partii do przesunięcia.");
            if (quantity <= 0)
                return result.AddError($"Ilość partii {lot.Shortcut} do przesunięcia musi być większa od zera.");
            if (from != null && to != null && from.Id == to.Id)
                return result.AddError($"Lokalizacja źródłowa i docelowa {from.Shortcut} są takie same.");
            if (to != null && to.IsDisabled)
                return result.AddError($"Lokalizacja {to.Shortcut} jest zablokowana.");

            using (var scope = BeginTransaction())
            {
                if (from != null)
                {
                    var source = Stock.Get(from, lot);
                    if (source == null || source.Quantity < quantity - Epsilon)
                        return result.AddError($"Brak wystarczającej ilości partii {lot.Shortcut} w lokalizacji {from.Shortcut}: jest {source?.Quantity ?? 0}, potrzeba {quantity}.");
                    source.Quantity = Math.Abs(source.Quantity - quantity) < Epsilon ? 0 : source.Quantity - quantity;
                    result.Append(source.Quantity == 0 ? source.Delete() : source.Save());
                }
                if (to != null && result.Succeed)
                {
                    var target = targetStock != null && targetStock.LocationId == to.Id && targetStock.Ware == lot.Shortcut
                        ? targetStock
                        : Stock.Get(to, lot) ?? new Stock(lot.Shortcut, to, 0) { ArticleId = lot.Article?.Id ?? ZeroId };
                    target.Quantity += quantity;
                    if (employee != null)
                        target.EmployeeId = employee.Id;
                    if (workOrderLine != null)
                        target.WorkOrderLine = workOrderLine;
                    result.Append(target.Save());
                }
                if (result.Succeed)
                    scope?.Complete();
            }
            return result;
        }

        private const double Epsilon = 1e-9;

        private static TransactionScope BeginTransaction()
        {
            var provider = Factory.Provider;
            if (provider == null || !provider.UseTransactions || Transaction.Current != null)
                return null;
            return provider.CreateTransactionScope(TransactionScopeOption.Required);
        }

        public static Location Get(string shortcut)
        {
            return DbObject<Location>.Get(l => l.Shortcut == shortcut);
        }

        public override void Clear()
        {
            base.Clear();
            _store = null;
        }

        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            if (string.IsNullOrWhiteSpace(Shortcut))
                result.AddError(nameof(Shortcut), "Lokalizacja musi mieć symbol.");
        }

        protected override void OnBeforeDelete(Result result)
        {
            base.OnBeforeDelete(result);
            if (IsSystem)
                result.AddError("Nie można usunąć lokalizacji systemowej.");
            else if (StocksCommand.Any())
                result.AddError($"Lokalizacja {Shortcut} zawiera partie.");
        }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
