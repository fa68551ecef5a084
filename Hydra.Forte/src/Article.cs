/*
 * Maps article rows of the goods table to objects and exposes related data such as kind, catalog,
 * recipes, suppliers, lots, VAT definition, features and foreign codes. Most of these are loaded
 * on first access and held in a private field for the life of the instance. Prices and stocks are
 * not cached: every call goes to Price or Stock again. The native feature set is built over the
 * StElement that matches the article's shortcut under the article element kind. The overloads that
 * take interface types cast them to the concrete Contractor and Store classes.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using Hydra.Core;

using Worm;
using Worm.Features;

namespace Hydra.Forte
{
    /// <summary>
    /// The table filter restricts this class to rows with typ=0.
    /// </summary>
    [DbTable("HM.TW", "typ=0", TableFlags.IncludeDepending)]
    public sealed class Article : CategorizedObject<Article>, IArticle, INativeFeatures
    {
        ArticleKind _kind;
        ArticleCatalog _catalog;
        DbSet<Recipe> _recipes;
        DbSet<Contractor> _suppliers;
        DbSet<Lot> _lots;
        VatDef _vatDef;
        ForteFeatureSet _nativeFeatures;
        StElement _element;
        DbSet<ArticleContractorCode> _foreignCodes;
        ArticleContractorCode _foreignCodeWorker;
        [DbField("kodpaskowy")] public string Barcode { get; set; }
        [DbField("jm", 8)] public string Um { get; set; }
        [DbField("jmuzup", 8)] public string ComplementaryUm { get; set; }
        [DbField("przeluz")] public double ComplementaryUmRate { get; set; }
        [DbField("jmdod1", 8)] public string Aux1Um { get; set; }
        [DbField("przeljmdod1")] public double Aux1UmRate { get; set; }
        [DbField("jmdod2", 8)] public string Aux2Um { get; set; }
        [DbField("przeljmdod2")] public double Aux2UmRate { get; set; }
        [DbField("przelkg")] public double WeightRate { get; set; }
        [DbField("stanmin")] public double MinStockQuantity { get; set; }
        [DbField("stanmax")] public double MaxStockQuantity { get; set; }
        [DbField("aktywny")] public bool IsActive { get; set; }
        [DbField("vatsp", FieldFlags.Nullable)] public int? VatDefId { get; set; }
        [DbField("idlongname", FieldFlags.Nullable)] public int? LongNameId { get; set; }
        [DbField("sww")] public string Pkwiu { get; set; }
        [DbField] public DateTime CreatedDate { get; set; }
        [DbField("subtyp")] public ArticleType Type { get; set; }
        public ArticleKind Kind { get { return _kind ?? (_kind = ArticleKind.GetOrCreate(KindId)); } }
        /// <summary>
        /// A long name record, when LongNameId is set, takes precedence over the base name. It is
        /// fetched again on every read, because it is not cached.
        /// </summary>
        public override string Name { get { return LongNameId.HasValue ? ArticleLongName.GetName(LongNameId.Value) : base.Name; } }
        public ArticleCatalog Catalog { get { return _catalog ?? (_catalog = ArticleCatalog.GetOrCreate(CatalogId)); } }
        public IEnumerable<Recipe> Recipes { get { return _recipes ?? (_recipes = Recipe.Load(this)); } }
        public IEnumerable<Contractor> Suppliers { get { return _suppliers ?? (_suppliers = ArticleSupplier.LoadSuppliers(this)); } }
        /// <summary>
        /// Lots are filtered by this article's Id and loaded once, so lots added later are not seen
        /// through this instance.
        /// </summary>
        public IEnumerable<ILot> Lots { get { return _lots ?? (_lots = Lot.Where(lot => lot.ArticleId == Id).Load()); } }

        public IVatDef VatDef
        {
            get { return _vatDef ?? (_vatDef = DbObject<VatDef>.GetOrCreate(VatDefId)); }
            set { }
        }
        /// <summary>
        /// Unlike the other relations, prices are queried again on every read.
        /// </summary>
        public IEnumerable<IPrice> Prices { get { return Price.Load(this); } }
        /// <summary>
        /// When no matching element exists, the set is built over a new, empty StElement, so this
        /// property does not return null.
        /// </summary>
        public IFeatureSet NativeFeatures { get { return _nativeFeatures ?? (_nativeFeatures = new ForteFeatureSet(Element ?? new StElement(), Adapter.ObjectType)); } }
        public StElement Element
        {
            get
            {
                if (_element == null)
                {
                    // The kind id is copied into a local, so the query expression captures a plain
                    // integer.
                    int articleElementKindId = StElementKind.ArticleElementKind.Id;
                    // The element is matched by shortcut and article element kind. If none is
                    // found, _element stays null and the query is repeated on the next access.
                    _element = StElement.Get(el => el.Shortcut == Shortcut && el.ElementKindId == articleElementKindId);
                }
                return _element;
            }
        }
        public DbSet<ArticleContractorCode> ForeignCodes { get { return _foreignCodes ?? (_foreignCodes = ArticleContractorCode.Load(this)); } }
        /// <summary>
        /// One worker instance is created per article and reused.
        /// </summary>
        public ArticleContractorCode ForeignCodeWorker { get { return _foreignCodeWorker ?? (_foreignCodeWorker = new ArticleContractorCode(this)); } }
        /// <summary>
        /// Features are keyed by the article's Id.
        /// </summary>
        public int FeatureIdentifier { get { return Id; } }
        /// <summary>
        /// The enum is converted to its integer value and follows the same path as GetPrice(int).
        /// </summary>
        public IPrice GetPrice(PriceType priceType)
        {
            return Price.Get(this, (int)priceType);
        }

        public Price GetPrice(Contractor contractor, PriceType priceType)
        {
            return Price.Get(this, contractor, (int)priceType);
        }
        public IEnumerable<IPrice> GetPrices()
        {
            return Prices;
        }

        public IEnumerable<ILot> GetLots()
        {
            return Lots;
        }

        public IPrice GetPrice(int priceType)
        {
            return Price.Get(this, priceType);
        }

        public IPrice GetPrice(IContractor contractor, int priceType)
        {
            // The explicit cast throws InvalidCastException when the contractor is not a
            // Contractor.
            return Price.Get(this, (Contractor)contractor, priceType);
        }

        public IStock GetStock()
        {
            return Stock.GetOrCreate(this);
        }

        public IStock GetStock(IStore store)
        {
            return Stock.GetOrCreate(this, store);
        }

        public IStock GetStock(IEnumerable<IStore> stores)
        {
            return Stock.GetOrCreate(this, stores);
        }

        public IStock GetStock(DateTime date)
        {
            return Stock.GetOrCreate(this, date);
        }

        public IStock GetStock(IStore store, DateTime date)
        {
            // The explicit cast throws InvalidCastException when the store is not a Store.
            return Stock.GetOrCreate(this, (Store)store, date);
        }
    }
}
