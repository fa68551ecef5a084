/*
 * Maps a cached table of stock periods and exposes the first open period as Current.
 */
using System;
using Worm;

namespace Hydra.Enova
{
  [DbTable("OkresyMag", Flags = TableFlags.Cached)]
  [DbCache(100000, 10)]
  public sealed class StockPeriod : DbObject<StockPeriod>
  {
    private static StockPeriod _current = null;

    #region Properties

    [DbField("Guid")] public Guid Guid { get; set; }
    [DbField("OkresFrom")] public DateTime PeriodFrom { get; set; }
    [DbField("OkresTo")] public DateTime PeriodTo { get; set; }
    [DbField("Zamkniety")] public bool IsClosed { get; set; }

    /// <summary>
    /// The cache is checked before the database. A found period stays in the static field and is
    /// never cleared here, while a null result is not kept, so the lookup runs again.
    /// </summary>
    public static StockPeriod Current =>
      _current ?? (_current = GetCached(p => !p.IsClosed) ?? Get(p => p.IsClosed == false));

    #endregion
  }
}
