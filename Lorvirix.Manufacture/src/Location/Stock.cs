/*
 * Stan partii w lokalizacji: the quantity of a lot (Ware) kept at a location, optionally for a
 * work order line.
 */
using Hydra.Core;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Lorvirix.Manufacture.Location
{
    [DbTable("Stock")]
    public class Stock : ManufactureObject<Stock>
    {
        private Location _location;
        private LotGroup _lot;
        private WorkOrderLine _workOrderLine;

        /// <summary>
        /// How the lots are issued from the locations, set by the application.
        /// </summary>
        public static StockIssueType IssueMethod { get; set; }

        public Stock()
        {
        }

        public Stock(string ware, Location location, double quantity)
        {
            Ware = ware;
            Location = location;
            Quantity = quantity;
        }

        [DbField(FieldFlags.Indexed)]
        public int LocationId { get; set; }

        /// <summary>
        /// The lot (delivery group) number.
        /// </summary>
        [DbField(50, FieldFlags.Indexed)]
        public string Ware { get; set; }

        [DbField]
        public int ArticleId { get; set; }

        [DbField]
        public double Quantity { get; set; }

        [DbField]
        public int WorkOrderLineId { get; set; }

        /// <summary>
        /// The employee who last put the lot on the location.
        /// </summary>
        [DbField]
        public int EmployeeId { get; set; }

        /// <summary>
        /// Quantity chosen to take from the stock.
        /// </summary>
        public double TakenQty { get; set; }

        /// <summary>
        /// Quantity counted in stocktaking.
        /// </summary>
        public double NewQuantity { get; set; }

        public string Shortcut => Ware;

        public double AvaliableQty => Quantity;

        public bool IsAvaliable => Quantity > 0 && !(Location?.IsDisabled ?? false);

        public Location Location
        {
            get => _location ?? (_location = DbObject<Location>.Get(LocationId));
            set { LocationId = value?.Id ?? ZeroId; _location = value; }
        }

        public LotGroup Lot
        {
            get => _lot ?? (_lot = string.IsNullOrEmpty(Ware) ? null : LotGroup.Get(Ware, ArticleId == ZeroId ? null : DbObject<Article>.Get(ArticleId)));
            set
            {
                _lot = value;
                Ware = value?.Shortcut;
                if (value != null)
                    ArticleId = value.ArticleId;
            }
        }

        public WorkOrderLine WorkOrderLine
        {
            get => _workOrderLine ?? (_workOrderLine = DbObject<WorkOrderLine>.Get(WorkOrderLineId));
            set { WorkOrderLineId = value?.Id ?? ZeroId; _workOrderLine = value; }
        }

        /// <summary>
        /// The stock of the lot at the location; null when the location holds none.
        /// </summary>
        public static Stock Get(Location location, ILot lot)
        {
            if (location == null || lot == null)
                return null;
            var locationId = location.Id;
            var ware = lot.Shortcut;
            var articleId = lot.Article?.Id ?? ZeroId;
            return articleId == ZeroId
                ? DbObject<Stock>.Get(s => s.LocationId == locationId && s.Ware == ware)
                : DbObject<Stock>.Get(s => s.LocationId == locationId && s.Ware == ware && (s.ArticleId == articleId || s.ArticleId == ZeroId));
        }

        public override void Clear()
        {
            base.Clear();
            _location = null;
            _lot = null;
            _workOrderLine = null;
        }
    }
}
