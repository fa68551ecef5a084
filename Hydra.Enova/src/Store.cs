/*
 * Maps enova warehouses ("Magazyny") with Shortcut taken from the Symbol column. GetStock sums an
 * article's stock in this store, and MainStore is a static, lazily resolved lookup.
 */
using System;
using Hydra.Core;
using Worm;

namespace Hydra.Enova
{
    /// <summary>
    /// Magazyn
    /// </summary>
    [DbTable("Magazyny", Flags = TableFlags.External | TableFlags.Cache)]
    public sealed class Store : NamedEnovaObject<Store>, IStore
    {
        /// <summary>
        /// Filled on first MainStore access with the store whose shortcut is "F". While the lookup
        /// returns null, later accesses query again.
        /// </summary>
        private static Store _mainStore;

        /// <summary>
        /// Symbol magazynu
        /// </summary>
        [DbField("Symbol")]
        public override string Shortcut { get; set; }

        public IStock GetStock(IArticle article)
        {
            // Throws InvalidCastException if article is not an Article.
            return Stock.GetOrCreate((Article)article, this);
        }

        public override string ToString() => Shortcut;

        /// <summary>
        /// Magazyn główny
        /// </summary>
        public static Store MainStore => _mainStore ?? (_mainStore = Get("F"));
    }
}
