/*
 * Marks one stock line as chosen by zeroing every stock's taken quantity and setting the current
 * line's to 1, and State caches "cleared" once the quantity is non-negative.
 */
using System.Linq;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;

namespace Logistyka.Web.Models
{
    public class BomLineChooseLot : BomLineIssue 
    {
        public void SetChoosed()
        {
            Stocks.ForEach(s => s.TakenQty = 0);
            CurrentLine.TakenQty = 1;
        }

        public override string State
        {
            get
            {
                if (_state != null)
                    return _state;

                if (!Stocks.Any())
                    return "empty";

                // A negative TakenQty leaves State null, and "empty" is never cached.
                if (TakenQty >= 0)
                    _state = "cleared";

                return _state;
            }
        }
    }
}
