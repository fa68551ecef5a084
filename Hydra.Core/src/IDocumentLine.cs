/*
 * One line of a document, holding an article, quantity and unit, with read-only cleared and
 * remaining quantities. Among its money values, Net and Vat can be set, while Price and Gross can
 * only be read.
 */
using System;
using Worm;

namespace Hydra.Core
{
  public interface IDocumentLine : IDbObject, ICloneable, IEquatable<IDbObject>
  {
    IDocument Document { get; }

    int OrdinalNo { get; set; }

    IArticle Article { get; set; }

    double Quantity { get; set; }

    double ClearedQuantity { get; }

    double RemainingQuantity { get; }

    string Um { get; set; }

    CurrencyValue Price { get; }

    CurrencyValue Net { get; set; }

    CurrencyValue Vat { get; set; }

    CurrencyValue Gross { get; }

    string Description { get; set; }

    DateTime Date { get; set; }
  }
}
