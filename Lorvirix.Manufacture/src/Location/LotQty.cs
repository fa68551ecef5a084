using Hydra.Core;

namespace Lorvirix.Manufacture.Location
{
    /// <summary>
    /// A quantity of a lot.
    /// </summary>
    public class LotQty
    {
        public LotQty(ILot lot, decimal quantity)
        {
            Lot = lot;
            Quantity = quantity;
        }

        public ILot Lot { get; }

        public decimal Quantity { get; set; }
    }
}
