/*
 * Wraps a location and lists its stocks as StockInfo, ordered by stock Id according to the
 * location's issue type.
 */
using System.Collections.Generic;
using System.Linq;
using Lorvirix.Manufacture.Location;

namespace Logistyka.Web.Models
{
    public class LocationInfo
    {
        public Location Location;

        public LocationInfo(Location location)
        {
            Location = location;
        }

        public LocationInfo()
        {
            Location = new Location();
        }

        public IEnumerable<StockInfo> Stocks
        {
            get
            {
                // Stocks are reloaded on every read; Lifo puts the highest Id first, Fifo the
                // lowest Id first, and any other type keeps the load order.
                List<Stock> stocks = Location.StocksCommand.Load().ToList();
                switch (Location.StockType)
                {
                    case StockIssueType.Lifo:
                        stocks = stocks.OrderByDescending(ls => ls.Id).ToList();
                        break;
                    case StockIssueType.Fifo:
                        stocks = stocks.OrderBy(ls => ls.Id).ToList();
                        break;
                }

                return stocks.Select(st => new StockInfo(st));
            }
        }
    }
}
