/*
 * Base class for the header of a commercial document with lines, adding consignee, VAT, currency
 * and sales-date fields to LinedDocument. Net is carried in the document currency, while VAT and
 * gross are wrapped without a currency. The consignee and its address are looked up lazily by id.
 * Setting either of them stores both the object and its id, so the two stay in step.
 */
using System;

using Hydra.Core;

using Worm;

namespace Hydra.Forte
{
    public abstract class CommercialDocument<TDoc, TLine> : LinedDocument<TDoc, TLine>, ICommercialDocument
        where TDoc : CommercialDocument<TDoc, TLine>, IHmDocument, new()
        where TLine : DocumentLine<TDoc, TLine>, IDocumentLine, new()
    {
        IContractor _consignee;
        IAddress _consigneeAddress;
        [DbField("odid")] public int ConsigneeId { get; set; }
        [DbField("odadid")] public int ConsigneeAddressId { get; set; }
        [DbField("vat")] public double VatValue { get; set; }
        [DbField("waluta")] public string Currency { get; set; }
        [DbField("walNetto")] public double NetCurrencyValue { get; set; }
        [DbField("datasp")] public DateTime SalesDate { get; set; }
        [DbField("plattermin")] public override DateTime Term { get; set; }

        public CurrencyValue Net
        {
            get { return new CurrencyValue(NetCurrencyValue, Currency); }
            set
            {
                Currency = value.Currency.Name;
                // One assignment replaces both the currency name and the net amount.
                NetCurrencyValue = (double) value.Value;
            }
        }
        /// <summary>
        /// Gross adds the base NetValue, not NetCurrencyValue, to VatValue. For example, NetValue
        /// 100 and VatValue 23 give 123.
        /// </summary>
        public CurrencyValue Gross { get { return new CurrencyValue(NetValue + VatValue); } }
        public CurrencyValue Vat { get { return new CurrencyValue(VatValue); } }
        public IContractor Consignee
        {
            get { return _consignee ?? (_consignee = DbObject<Contractor>.GetOrCreate(ConsigneeId)); }
            // The value must be non-null and implement IDbObject, because its Id is read right
            // away to keep ConsigneeId matching the cached object.
            set { _consignee = value; ConsigneeId = ((IDbObject)_consignee).Id; }
        }
        public IAddress ConsigneeAddress
        {
            get { return _consigneeAddress ?? (_consigneeAddress = DbObject<Address>.GetOrCreate(ConsigneeAddressId)); }
            // The value must be non-null and implement IDbObject, because its Id is copied into
            // ConsigneeAddressId.
            set { _consigneeAddress = value; ConsigneeAddressId = ((IDbObject)_consigneeAddress).Id; }
        }
    }
}
