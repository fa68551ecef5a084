/*
 * Stock record for one article in one store, referenced by IDs, with a settable quantity and a
 * read-only available amount.
 */
using System;
using Worm;

namespace Hydra.Core
{
  public interface IStock : IDbObject, ICloneable, IEquatable<IDbObject>
  {
    int ArticleId { get; set; }

    int StoreId { get; set; }

    double Quantity { get; set; }

    double Available { get; }
  }
}
