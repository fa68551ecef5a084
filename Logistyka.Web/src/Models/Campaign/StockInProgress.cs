/*
 * Wraps each stock held at the machine location with a whole-number quantity and an area derived
 * from the material's sheet-to-metre rate. Load returns null when no machine location is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvirix.Manufacture.Location;
using Worm;
using Logistyka.Web.Extensions;
using Lorvirix.Priroren;
using Lorvirix.Manufacture.Business;
using Hydra.Core;
using Hydra.Enova;
using Worm.Ui.Core;
using Worm.Ui.Core.Reports;
using Stock = Lorvirix.Manufacture.Location.Stock;

namespace Logistyka.Web.Models.Campaign
{
    public class StockInProgress : StockData
    {
        public StockInProgress(Stock stock):base(stock)
        {
            Quantity = Convert.ToInt32(stock.Quantity);
            Rate = stock.GetMaterialRate();
            // Area is Quantity × Metr / Arkusze; for example, 30 × 5 / 10 = 15. An Arkusze of zero
            // gives 0.
            Area = Rate.Arkusze != 0 ? (decimal) Quantity * Rate.Metr / Rate.Arkusze : 0;
        }

        public (int Arkusze, int Metr) Rate { get; set; }

        public static IEnumerable<StockInProgress> Load()
        {
            return GetMachineLocation()?.StocksCommand.Load().Select(st => new StockInProgress(st));
        }
    }
}
