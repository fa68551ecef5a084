/*
 * Named store that can return the stock record for a given article.
 */
using System;
using Worm;

namespace Hydra.Core
{
  public interface IStore : INamedObject, ICloneable, IEquatable<IDbObject>
  {
    IStock GetStock(IArticle article);
  }
}
