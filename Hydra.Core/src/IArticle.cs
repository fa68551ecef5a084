/*
 * Contract for a stocked article with barcode, unit, stock limits and VAT definition. It also
 * offers lookups for prices by price type (optionally per contractor), for its lots, and for stock
 * overall, per store, at a date, or both.
 */
using System;
using System.Collections.Generic;
using Worm;

namespace Hydra.Core
{
  public interface IArticle : INamedObject, ICloneable, IEquatable<IDbObject>
  {
    string Barcode { get; set; }

    string Um { get; set; }

    double MinStockQuantity { get; set; }

    double MaxStockQuantity { get; set; }

    IVatDef VatDef { get; set; }

    IEnumerable<IPrice> GetPrices();

    IEnumerable<ILot> GetLots();

    IPrice GetPrice(int priceType);

    IPrice GetPrice(IContractor contractor, int priceType);

    IStock GetStock();

    IStock GetStock(IStore store);

    IStock GetStock(DateTime date);

    IStock GetStock(IStore store, DateTime date);
  }
}
