/*
 * Base classes for stock view models. StockDataBase copies the ware, id, location and material
 * from a Stock record and reads its lot lazily. StockData adds a material rate pair and an area.
 * It also has a helper that finds the machine location of the current device configuration's
 * default machine.
 */
using Hydra.Core;
using Hydra.Enova;
using System;
using Logistyka.Web.Extensions;
using Lorvirix.Priroren;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Location = Lorvirix.Manufacture.Location.Location;
using Stock = Lorvirix.Manufacture.Location.Stock;

namespace Logistyka.Web.Models
{
    public abstract class StockDataBase
    {
        #region Member methods

        ILot _lot;

        public Stock Stock { get; protected internal set; }

        /// <summary>
        /// When stock is null, only Stock is set and the other properties keep their defaults.
        /// </summary>
        protected StockDataBase(Stock stock)
        {
            Stock = stock;
            if (stock == null)
            {
                return;
            }

            Ware = stock.Ware;
            Id = stock.Id;
            Location = stock.Location;
            Material = stock.GetMaterial();
        }

        protected StockDataBase() { }

        #endregion


        #region  Properies

        public Int32 Id { get; set; }
        public Article Material { get; set; }

        public Location Location { get; set; }

        public String Ware { get; set; }

        public Int32 Quantity { get; set; }

        /// <summary>
        /// Read from Stock on first access unless a value was assigned first; the assigned value
        /// then wins.
        /// </summary>
        public ILot Lot
        {
            get => _lot ?? (_lot = Stock.Lot);
            set => _lot = value;
        }

        #endregion

    }

    public abstract class StockData : StockDataBase
    {
        #region Constructor & members

        protected StockData(Stock stock) : base(stock)
        {
            MaterialRate = stock.GetMaterialRate();
        }

        public StockData() { }

        /// <summary>
        /// Matches the location whose type is Machine and whose EntityId equals the default
        /// machine's id.
        /// </summary>
        protected internal static Location GetMachineLocation()
        {
            var machine = DeviceConfig.Current.DefaultMachine;
            return Location.Get(l => l.Type == LocationType.Machine && l.EntityId == machine.Id);
        }


        #endregion


        #region  Properies

        public (Int32, Int32) MaterialRate { get; set; }

        public virtual Decimal Area { get; set; }

        #endregion

    }
}
