/*
 * Pairs one stock record with the line being packed, and reads the operator's choices for it from
 * cookies keyed by mode, line id, ware and stock id.
 */
namespace Logistyka.Web.Models.Order
{
    using Hydra.Core;
    using Logistyka.Web.Extensions;
    using Lorvirix.Manufacture.Location;

    public class PartData
    {
        protected DocumentLineData LineData;
        public Stock Stock;

        public PartData(Stock stock, DocumentLineData lineData)
        {
            this.LineData = lineData;
            this.Stock = stock;
        }

        public ILot Lot => this.Stock.Ware.GetOrCreate();

        public virtual double TakenQty =>
            CookieHelper.GetValue<double>(
                $"OrderLine{DocumentData.Mode}[{this.LineData.Id}].Lot[{this.Stock.Ware}].Stock[{this.Stock.Id}].TakenQty");

        public virtual bool IsOk =>
            CookieHelper.GetValue<bool>(
                $"OrderLine{DocumentData.Mode}[{this.LineData.Id}].Lot[{this.Stock.Ware}].Stock[{this.Stock.Id}].IsOk");

        public double AvalToPackQty
        {
            get
            {
                var toPackQty = this.LineData.ToPackQty;
                var takenQty = this.TakenQty;
                var avalQty = this.Stock.Quantity;
                // A positive taken quantity from the cookie wins. Otherwise the result is the
                // smaller of what the line still needs and what the stock holds, e.g. 10 needed
                // with 6 in stock gives 6.
                return takenQty > 0
                    ? takenQty
                    : (toPackQty > avalQty ? avalQty : toPackQty);
            }
        }
    }
}
