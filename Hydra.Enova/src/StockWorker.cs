/*
 * Computes stock figures for one article, optionally limited to a comma-separated list of store
 * shortcuts. Stores resolves the shortcuts once. Quantity sums available stock over those stores,
 * or takes the article's overall stock when the list is empty or matches no store.
 * WithoutBufferOut and WithBufferIn add to Quantity the quantities of buffered store document
 * lines in the matching direction. Those lines come from GetBufferLinesCommand, which applies the
 * same store and article filters. Each figure is computed on first read and cached.
 */
namespace Hydra.Enova
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.Linq;

    using Worm;

    #endregion

    public class StockWorker : IWorker<Article>
    {
        #region Fields

        private readonly Article _article;

        private readonly string _storesShortcut;

        private double? _quantity;

        private Store _store;
        
        private DbSet<Store> _stores;

        private double? _withoutBufferOut;

        private double? _withBufferIn;

        #endregion

        #region Constructors and Destructors

        public StockWorker(Article article)
        {
            this._article = article;
        }

        public StockWorker(Article article, string storeShortcut)
            : this(article)
        {
            this._storesShortcut = storeShortcut;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// E.g. shortcuts "A,B" with 5 available in A and 3 in B give 8.
        /// </summary>
        [Description("Stan")]
        public double Quantity => this._quantity
               ?? (this._quantity = this.Stores.Any()
                        ? this.Stores.Sum(s => this._article.GetStock(s).Available)
                        : this._article.GetStock().Available).GetValueOrDefault();

        /// <summary>
        /// Null when no store was resolved.
        /// </summary>
        [Description("Magazyn")]
        public Store Store => this._store ?? (this._store = this.Stores.FirstOrDefault());

        /// <summary>
        /// Split on commas with no trimming, so "A, B" looks up " B"; a null or empty shortcut
        /// gives an empty set.
        /// </summary>
        [Description("Magazyny")]
        public DbSet<Store> Stores =>
        this._stores
        ?? (this._stores = string.IsNullOrEmpty(this._storesShortcut)
                    ? new DbSet<Store>()
                    : DbObject<Store>.WhereIn<string>(s => s.Shortcut, this._storesShortcut.Split(',')).Load());

        [Description("Bez rozchodów w buforze")]
        public double WithoutBufferOut =>
        this._withoutBufferOut
        ?? (this._withoutBufferOut =
                this.Quantity + this.GetBufferLinesCommand(LotDirection.Rozchód).Load().Sum(bdl => bdl.Quantity))
        .GetValueOrDefault();

        [Description("Z przychodami w buforze")]
        public double WithBufferIn =>
        this._withBufferIn
        ?? (this._withBufferIn =
                this.Quantity + this.GetBufferLinesCommand(LotDirection.Przychód).Load().Sum(bdl => bdl.Quantity))
        .GetValueOrDefault();

        #endregion

        #region Methods

        private IDbObjectCommand<BufferStoreDocLine> GetBufferLinesCommand(LotDirection direction)
        {
            // Starts from DbObject.None(), which is left as is for any direction other than the
            // two handled below.
            var cmd = DbObject<BufferStoreDocLine>.None();

            switch(direction)
            {
            case LotDirection.Rozchód:
                cmd = DbObject<BufferStoreDocLine>.Where(
                    sd =>
                    sd.Direction == LotDirection.Rozchód
                    && (sd.DocumentType == DocumentType.StoreOutcome || sd.DocumentType == DocumentType.StoreInternal));
                break;

            case LotDirection.Przychód:
                cmd = DbObject<BufferStoreDocLine>.Where(
                    sd =>
                    sd.Direction == LotDirection.Przychód
                    && (sd.DocumentType == DocumentType.StoreIncome || sd.DocumentType == DocumentType.StoreInternal));
                break;
            }

            // The store filter is added only when stores were resolved; otherwise lines from all
            // stores count, as Quantity then uses overall stock.
            if (this.Stores.Any())
            {
                cmd = cmd.And().WhereIn<int>(sd => sd.StoreId, this.Stores.Select(s => s.Id));
            }

            // Copied to a local so the expression captures the id value.
            var articleId = this._article.Id;
            return cmd.Where(sdl => sdl.ArticleId == articleId);
        }

        /// <summary>
        /// Reading all three figures here triggers any loads not yet done.
        /// </summary>
        public override string ToString() =>
        $"S:{Quantity} BRB:{WithoutBufferOut} ZPB:{WithBufferIn}";

        #endregion
    }
}
