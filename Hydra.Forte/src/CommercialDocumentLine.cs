/*
 * Base class for a line of a commercial document, holding VAT, currency, a currency price, a
 * currency net amount and a base price. The Price and Net setters both write the single Currency
 * field, so setting one also changes the currency the other reports. The line also derives a
 * discount percentage from the ratio of price to base price.
 */
using Hydra.Core;

using Worm;

namespace Hydra.Forte
{
    public abstract class CommercialDocumentLine<TDoc, TLine> : DocumentLine<TDoc, TLine>
        where TDoc : LinedDocument<TDoc, TLine>, IHmDocument, new()
        where TLine : CommercialDocumentLine<TDoc, TLine>, IDocumentLine, new()
    {
        [DbField("wartVat")] public double VatValue { get; set; }
        [DbField("waluta", 3)] public string Currency { get; set; }
        [DbField("cenaWal")] public double PriceCurrencyValue { get; set; }
        [DbField("walNetto")] public double NetCurrencyValue { get; set; }
        [DbField("cenaBaza")] public double BasePriceValue { get; set; }
        /// <summary>
        /// Example: PriceValue 90 with BasePriceValue 100 gives (0.9 - 1) * 100 = -10, so a
        /// discount shows as a negative number and a markup as a positive one. A base of zero or
        /// less returns 0 and avoids division by zero.
        /// </summary>
        public double DiscountPercent { get { return (BasePriceValue > 0) ? (PriceValue / BasePriceValue - 1) * 100 : 0; } }
        public CurrencyValue Price
        {
            get { return new CurrencyValue(PriceCurrencyValue, Currency); }
            set
            {
                Currency = value.Currency.Name;
                PriceCurrencyValue = (double) value.Value;
            }
        }
        public CurrencyValue Net
        {
            get { return new CurrencyValue(NetCurrencyValue, Currency); }
            set
            {
                Currency = value.Currency.Name;
                NetCurrencyValue = (double) value.Value;
            }
        }
        /// <summary>
        /// VAT has no currency, and the setter keeps only the amount.
        /// </summary>
        public override CurrencyValue Vat
        {
            get { return new CurrencyValue(VatValue); }
            set { VatValue = (double) value.Value; }
        }
        /// <summary>
        /// Gross is NetValue plus VatValue; for example, 50 and 11.5 give 61.5.
        /// </summary>
        public override CurrencyValue Gross { get { return new CurrencyValue(NetValue + VatValue); } }
        public override string ToString()
        {
            // The text reads as article, quantity, "x", then the currency price.
            return string.Format("{0} {1} x {2}", Article, Quantity, Price);
        }
    }
}
