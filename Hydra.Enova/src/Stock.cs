/*
 * Maps enova stock rows ("Zasoby"). Each row keeps a raw quantity, a reserved amount and a
 * direction multiplier, and the public Quantity and Available apply that multiplier. Select builds
 * a query filtered by period (the current one by default), stores, article and type flags, and
 * Load runs it. GetOrCreate adds up the matching rows into a new unsaved Stock through SumStocks,
 * which counts everything that is not warehouse type as reserved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Hydra.Core;
using Worm;

namespace Hydra.Enova
{
    [DbTable("Zasoby", Flags = TableFlags.External | TableFlags.Cache)]
    [DbCache(100000, 10)]
    public sealed class Stock : EnovaObject<Stock>, ILot
    {
        [DbField("IloscValue")]
        private double _quantity;

        [DbField("IloscRezerwowanaValue")]
        private double _reserved;

        /// <summary>
        /// Multiplier applied to the raw quantities by Quantity, Available and SumStocks.
        /// </summary>
        [DbField("Kierunek")]
        private int _kierunek;

        private StoreDocument _document;
        private LotGroup _lotGroup;
        private StoreDocumentLine _line;
        private Store _store;
        private Contractor _supplier;
        private Article _article;
        private StockPeriod _period;

        public Stock()
        {
            
        }

        public Stock(Article article): this()
        {
            ArticleId = article.Id;
        }

        public Stock(Article article, Store store): this(article)
        {
            StoreId = store.Id;
        }

        [DbField("PartiaDokument")]
        public int StoreDocumentId { get; set; }

        [DbField("PartiaData")]
        private DateTime _date { get; set; }

        [DbField("PartiaCzas")]
        private int _time { get; set; }

        /// <summary>
        /// The stored time is added as minutes to the date: a _time of 90 gives 01:30 on _date.
        /// </summary>
        public DateTime Date => _date.AddMinutes(_time);

        [DbField("PartiaPozycjaIdent")]
        public int StoreDocumentLineNr { get; set; }

        [DbField("Magazyn")]
        public int StoreId { get; set; }

        [DbField("PartiaKontrahentPartii")]
        public int SupplierId { get; set; }

        [DbField("Towar")]
        public int ArticleId { get; set; }

        [DbField("PartiaWartosc")]
        public decimal Value { get; set; }

        [DbField("IloscSymbol", 10)]
        public string Um { get; set; }

        [DbField("PartiaTyp")]
        public StockType Type { get; set; }

        [DbField("Okres")]
        public int PeriodId { get; set; }

        [DbField("PartiaPartiaTowaru", FieldFlags.Nullable)]
        public int? LotGroupId { get; set; }

        public string Shortcut => Document.Shortcut;

        public StoreDocument Document => _document ?? (_document = StoreDocument.GetOrCreate(StoreDocumentId));

        [DbForeignKey("PartiaPartiaTowaru")]
        public LotGroup LotGroup => _lotGroup ?? (_lotGroup = LotGroup.Get(LotGroupId));

        /// <summary>
        /// The line is found by document id and line number on first access, then cached.
        /// </summary>
        public StoreDocumentLine Line => _line ?? (_line = StoreDocumentLine
                                             .Where(l => l.DocumentId == StoreDocumentId && l.LineNr == StoreDocumentLineNr)
                                             .Get());

        /// <summary>
        /// Unit price is Value divided by the signed Quantity, and default when Quantity is zero
        /// within Double.Epsilon. For example, Value 100 with _quantity 4 and _kierunek -1 gives
        /// Quantity -4 and a price of -25.
        /// </summary>
        public CurrencyValue Price => Math.Abs(Quantity) >= Double.Epsilon ? (CurrencyValue)(Value / (decimal)Quantity) : default;

        public double Quantity
        {
            // The setter stores the raw value but the getter applies the direction, so setting 5
            // when _kierunek is -1 reads back as -5.
            get { return _kierunek * _quantity; }
            set { _quantity = value; }
        }

        public double Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        public double Available
        {
            get { return _kierunek * (_quantity - _reserved); }
            // The setter ignores the direction. With _quantity 10, setting Available to 7 stores a
            // _reserved of 3.
            set { _reserved = _quantity - value; }
        }

        public IStore Store => _store ?? (_store = DbObject<Store>.GetOrCreate(StoreId));

        public IContractor Supplier => _supplier ?? (_supplier = Contractor.GetOrCreate(SupplierId));

        public IArticle Article => _article ?? (_article = DbObject<Article>.GetOrCreate(ArticleId));

        public StockPeriod Period => _period ?? (_period = StockPeriod.Get(PeriodId));



        public static DbSet<Stock> Load(Article article = null, Store store = null, StockPeriod period = null, StockType type = StockType.None) => Load(article, store == null ? null : new[] { store }, period, type);

        public static DbSet<Stock> Load(Article article = null, IEnumerable<Store> stores = null, StockPeriod period = null, StockType type = StockType.None)
        {
            return Select(article, stores, period, type).Load();
        }

        public static IDbObjectCommand<Stock> Select(Article article = null, Store store = null, StockPeriod period = null, StockType type = StockType.None) => Select(article, store == null ? null : new[] { store }, period, type);

        public static IDbObjectCommand<Stock> Select(Article article = null, IEnumerable<Store> stores = null, StockPeriod period = null, StockType type = StockType.None)
        {
            // A null period falls back to StockPeriod.Current, so results are always limited to
            // one period.
            if (period == null)
                period = StockPeriod.Current;


            var query = Stock.Where(stock => stock.PeriodId == period.Id);

            if (stores != null)
                query.And().WhereIn<int>(stock => stock.StoreId, stores.Select(s => s.Id));

            if (article != null)
                query.Where(stock => stock.ArticleId == article.Id);

            // The type filter matches rows that have every flag in type set; None applies no type
            // filter.
            if (type != StockType.None)
                query.Where(stock => (stock.Type & type) == type);

            return query;
        }

        public static Stock GetOrCreate(Article article, Store store)
        {
            // With a null store, no query runs and an empty Stock holding only the article is
            // returned.
            return store != null ? SumStocks(new Stock(article, store), Load(article, store)) : new Stock(article);
        }

        public static Stock GetOrCreate(Article article)
        {
            return SumStocks(new Stock(article), Load(article, (IEnumerable<Store>)null));
        }

        /// <summary>
        /// An instance method, but it uses no instance state and sums over the given stores.
        /// </summary>
        public IStock GetOrCreate(Article article, IEnumerable<Store> stores)
        {
            return SumStocks(new Stock(article), Load(article, stores));
        }

        /// <summary>
        /// total's direction is forced to 1, and each row's signed quantity and Value are added to
        /// whatever total already holds. For example, a warehouse row of 10 plus a row of another
        /// type with 3 gives Quantity 13, Reserved 3 and Available 10.
        /// </summary>
        public static Stock SumStocks(Stock total, IEnumerable<Stock> stocks)
        {
            total._kierunek = 1;

            foreach (var stock in stocks)
            {
                var quantity = stock._kierunek * stock._quantity;

                total._quantity += quantity;

                total.Value += stock.Value;

                if (stock.Type != StockType.Warehouse)
                    total._reserved += quantity;
            }

            return total;
        }

        public override string ToString() => $"{Article} {Quantity}({Available})";
    }
}
