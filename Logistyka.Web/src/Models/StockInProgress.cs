/*
 * Wraps a stock with its lot group, a whole-number quantity, a per-program taken quantity kept in
 * user data, and dimensions read from the lot's input document line. Program must be set before
 * TakenQty is used, because it is part of the storage key.
 */
using System;
using Hydra.Enova;
using Lorvirix.Manufacture.Location;
using Worm;
using Stock = Lorvirix.Manufacture.Location.Stock;

namespace Logistyka.Web.Models
{
    public class StockInProgress : StockDataBase
    {
        public string Program;
        private bool _dimsLoaded;
        private Tuple<double, double> _dims;

        public StockInProgress(Stock stock)
            : base(stock)
        {
            // Convert.ToInt32 rounds to the nearest integer, with halves going to even: 2.5 gives
            // 2, 3.5 gives 4.
            Quantity = Convert.ToInt32(stock.Quantity);
            Lot = LotGroup.Get(stock.Ware);
        }

        public double TakenQty
        {
            // Values are grouped per program and keyed per stock Id; an unset value reads as 0.
            get => UserData.GetValue(ValsazaLaborData.SessionKey + "_" + Program + "_Stock", $"Stock[{Id}].Value", 0.0);
            set => UserData.SetValue(ValsazaLaborData.SessionKey + "_" + Program + "_Stock", $"Stock[{Id}].Value", value);
        }

        public Tuple<double, double> Dims 
        {
            get
            {
                // The flag caches the tuple after the first read, including the fallback value.
                if(_dimsLoaded) return _dims;
                var lotGroup = (LotGroup) Lot;
                if (lotGroup != null)
                {
                    var storeDocLine = lotGroup.InputLinesCommand.Get();
                    // Missing features read as 0; a lot without an input line, or no lot, gives
                    // (1, 1).
                    _dims = storeDocLine == null 
                        ? new Tuple<double, double>(1,1) 
                        : new Tuple<double, double>(
                            (double) (storeDocLine.NativeFeatures["un_HDim"].Value ?? 0.0), 
                            (double) (storeDocLine.NativeFeatures["un_LDim"].Value ?? 0.0));

                }
                else
                    _dims = new Tuple<double, double>(1,1);
                _dimsLoaded = true;
                return _dims;
            }
        }
    }
}
