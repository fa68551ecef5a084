/*
 * A lot is a stock record carrying its shortcut, date, supplier, article and store.
 */
using System;
using Worm;

namespace Hydra.Core
{
  public interface ILot : IStock
  {
    string Shortcut { get; }

    DateTime Date { get; }

    IContractor Supplier { get; }

    IArticle Article { get; }

    IStore Store { get; }
  }
}
