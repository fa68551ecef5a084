/*
 * Treats two stock records as equal when ware, location and quantity all match, regardless of
 * their other fields.
 */
namespace Logistyka.Web.Models.Order
{
    using System.Collections.Generic;
    using Lorvirix.Manufacture.Location;

    public class StockComparer : IEqualityComparer<Stock>
    {
        public bool Equals(Stock x, Stock y)
        {
            return x.Ware == y.Ware && x.LocationId == y.LocationId && x.Quantity == y.Quantity;
        }

        public int GetHashCode(Stock obj)
        {
            return obj.GetHashCode();
        }
    }
}
