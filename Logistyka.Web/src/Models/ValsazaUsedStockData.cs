/*
 * Keeps, per program, a set of used stocks as user data records. Each record is a serialized
 * SourceStockQuantity (stock id, location id, quantity), stored under an owner key built from the
 * session key and program shortcut, with a key made of a fixed prefix plus the stock id. Load
 * rebuilds the list from those records, and Get picks one by stock id. Clear deletes all of a
 * program's records, while Remove deletes one and moves that stock's current quantity out of its
 * location. Area derives a surface from the quantity using the stock's material rate.
 */
using Logistyka.Web.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Worm.Ui.Core;

namespace Logistyka.Web.Models
{
    public class ValsazaUsedStockData : StockData
    {
        public ValsazaUsedStockData()
        {
        }

        public ValsazaUsedStockData(SourceStockQuantity sourceStock) :
            base(sourceStock.Stock)
        {
            Quantity = sourceStock.Quantity;
            SourceLocation = sourceStock.Location;
        }

        public Location SourceLocation { get; set; }

        private decimal? _area;
        public override decimal Area
        {
            get
            {
                if (!_area.HasValue)
                {
                    int powierzchniaTwin, twin;
                    (powierzchniaTwin, twin) = Stock.GetMaterialRate();
                    // Computed once and cached as Quantity * twin / powierzchniaTwin in decimal,
                    // or zero when powierzchniaTwin is zero; e.g. quantity 10 with
                    // powierzchniaTwin 4 and twin 2 gives 5.
                    _area = powierzchniaTwin == 0 ? decimal.Zero : ((decimal)Quantity * twin / powierzchniaTwin);
                }
                return _area.Value;
            }
        }

        private static string KeyPrefix
        {
            get { return "ValsazaLabor.UsedStock."; }
        }

        public static IEnumerable<ValsazaUsedStockData> Load(string programShortcut)
        {
            string ownerKey = $"{ValsazaLaborData.SessionKey}_{programShortcut}";

            // Records are matched by owner and key prefix, and their text is turned back into
            // UTF-8 bytes before deserializing, mirroring how Save stores it.
            return UserData.Where(ud => ud.Owner == ownerKey && ud.Key.StartsWith(KeyPrefix))
                .Load()
                .Select(ud => UiHelper.Deserialize<SourceStockQuantity>(Encoding.UTF8.GetBytes(ud.ValueText)))
                .Select(ssq => new ValsazaUsedStockData(ssq));
        }

        /// <summary>
        /// Unlike the static members, this takes a ready owner key, so callers must pass
        /// SessionKey_programShortcut for Load, Get, Clear and Remove to find the record.
        /// </summary>
        public void Save(string ownerKey)
        {
            string key = KeyPrefix + Stock.Id;
            string valueText = Encoding.UTF8.GetString(UiHelper.Serialize(new SourceStockQuantity(Stock, Location, Quantity)));
            UserData.SetValue<string>(ownerKey, key, valueText);
        }

        public static ValsazaUsedStockData Get(string programShortcut, Stock stock)
        {
            // Loads and deserializes all of the program's records to find one, and returns null
            // when none has the stock's Id.
            return Load(programShortcut).FirstOrDefault(usd => usd.Id == stock.Id);
        }

        public static Result Clear(string programShortcut)
        {
            string ownerKey = $"{ValsazaLaborData.SessionKey}_{programShortcut}";

            return UserData.Where(ud => ud.Owner == ownerKey && ud.Key.StartsWith(KeyPrefix)).Load().Delete();
        }

        public static void Remove(string programShortcut, int stockId)
        {
            string key = KeyPrefix + stockId;
            string ownerKey = $"{ValsazaLaborData.SessionKey}_{programShortcut}";
            // After the record is deleted, the stock, if it still exists, has its whole quantity
            // passed to Location.Move with no target location.
            UserData.Where(ud => ud.Owner == ownerKey && ud.Key == key).Delete();
            var stock = Stock.Get(stockId);
            if (stock != null)
            {
                Location.Move(stock.Location, null, stock.Lot, stock.Quantity);
            }
        }

        [Serializable()]
        public class SourceStockQuantity
        {
            private Stock _stock = null;
            private Location _location = null;

            public SourceStockQuantity()
            {
            }

            /// <summary>
            /// Setting Stock and Location also sets the id properties, which are what gets
            /// serialized; the objects themselves are XmlIgnore and are reloaded lazily from the
            /// ids after deserializing.
            /// </summary>
            public SourceStockQuantity(Stock stock, Location location, int quantity)
            {
                Stock = stock;
                Location = location;
                Quantity = quantity;
            }

            public int StockId { get; set; }
            public int Quantity { get; set; }
            public int LocationId { get; set; }

            [XmlIgnore]
            public Stock Stock
            {
                get
                {
                    if (_stock == null)
                    {
                        _stock = Stock.Get(StockId);
                    }
                    return _stock;
                }
                set
                {
                    _stock = value;
                    // A null stock stores DbObject.ZeroId as its id.
                    StockId = _stock?.Id ?? DbObject.ZeroId;
                }
            }

            [XmlIgnore]
            public Location Location
            {
                get
                {
                    if (_location == null)
                    {
                        _location = Location.Get(LocationId);
                    }
                    return _location;
                }
                set
                {
                    _location = value;
                    LocationId = _location?.Id ?? DbObject.ZeroId;
                }
            }
        }
    }
}
