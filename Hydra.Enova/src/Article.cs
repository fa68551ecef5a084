using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Hydra.Core;
using Soneta.Business;
using Soneta.Towary;
using Worm;
using Worm.Attachments;

namespace Hydra.Enova;
[DbTable("Towary", Flags = TableFlags.Update | TableFlags.Inserted)]
public sealed class Article : NamedEnovaObject<Article>, IArticle, IAttachable
{
    private CnCode _cnCode;
    private UnitOfMeasure _unitOfMeasure;
    private UnitOfMeasure _alternativeUm;
    private DbSet<Stock> _lots;
    private DbSet<Substitute> _substitutes;
    private IEnumerable<Substitute> _allSubstitutes;
    private DbSet<RecipeLine> _recipeLines;
    private DbSet<ArticleContractorCode> _foreignCodes;
    private DbSet<ArticleUmRate> _umRates;
    public static Store StockStore;
    private Stock _stock;
    private DbSet<ArticleMinMax> _minMaxStocks;
    private DbSet<ArticleSupplier> _suppliers;
    private ArticleSupplier _supplier;
    private DbSet<ArticleContractorPrice> _contractorPrices;
    private ArticleKind _kind;
    private ArticleCatalog _catalog;
    private DbSet<Worm.Attachments.Attachment> _attachments;
    private PriceWorkerFactory _priceWorker;
    private StockWorkerFactory _stockWorker;

    public Article() => Type = ArticleType.Article;

    #region Properties
    /// <summary>
    /// Rodzaj składnika w przypadku Towaru lub rodzaj operacji usługowej w przypadku usługi.
    /// Dla składnika Towar rozróżniamy następujące rodzaje: towar (normalny), komplet (zbiór ww. towarów w określonej ilości) oraz zbiorczy (wybierany spośród klasy towarów o sumie ilości odpowiadającej operacji).
    /// Dla usługi rozróżniamy: do fakturowania (zgonie ze specyfikacją rozliczenia), kaucja, wydana pod depozyt i zwrócona kaucja, opakowanie wydane pod depozyt i zwrócone opakowanie.
    /// </summary>
    [DbField("Typ")]
    public ArticleType Type { get; set; }

    /// <summary>
    /// Symbol kodu EAN (numer kodu kreskowego).
    /// </summary>
    [DbField("EAN")]
    public new string Barcode { get; set; }

    /// <summary>
    /// Umowny symbol (opis) towaru wraz z wersją.
    /// </summary>
    [DbField("NumerKatalogowy")]
    public string CatalogNumber { get; set; }

    /// <summary>
    /// Opisowy tekst uzupełniający.
    /// </summary>
    [DbField("Opis")]
    public string Description { get; set; }

    /// <summary>
    /// Definiuje, czy towar jest zablokowany.
    /// </summary>
    [DbField("Blokada")]
    public bool IsDisabled { get; set; }

    public double MinStockQuantity
    {
        get => (MinMaxStocks.FirstOrDefault(mms => mms.StoreId == Store.MainStore.Id) ?? new ArticleMinMax()).MinStockQuantity;
        // ReSharper disable once ValueParameterNotUsed
        set { }
    }

    public double MaxStockQuantity
    {
        get => (MinMaxStocks.FirstOrDefault(mms => mms.StoreId == Store.MainStore.Id) ?? new ArticleMinMax()).MaxStockQuantity;
        // ReSharper disable once ValueParameterNotUsed
        set { }
    }

    /// <summary>
    /// Jednostka miary towaru
    /// Kontroluje, aby wprowadzane w operacjach ilości towaru były podawane w określonej jednostce.
    /// </summary>
    [DbField("Jednostka")]
    public int UmId { get; set; }

    /// <summary>
    /// Jednostka alternatywna.
    /// </summary>
    [DbField("JednostkaAlternatywna", Flags = FieldFlags.Null)]
    public int? AlternativeUmId { get; set; }

    /// <summary>
    /// Definicja stawki VAT.
    /// </summary>
    [DbField("DefinicjaStawki")]
    public int VatDefId { get; set; }

    /// <summary>
    /// Wartość wagi netto.
    /// </summary>
    [DbField("MasaNettoValue")]
    public double WeightNetValue { get; set; }

    /// <summary>
    /// Wartość wagi brutto.
    /// </summary>
    [DbField("MasaBruttoValue")]
    public double WeightGrossValue { get; set; }

    /// <summary>
    /// Symbol jednostki dla wagi netto.
    /// </summary>
    [DbField("MasaNettoSymbol")]
    public string WeightNetSymbol { get; set; }

    /// <summary>
    /// Symbol jednostki dla wagi brutto.
    /// </summary>
    [DbField("MasaBruttoSymbol")]
    public string WeightGrossSymbol { get; set; }

    /// <summary>
    /// Czy opakowanie.
    /// </summary>
    [DbField("Opakowanie")]
    public bool IsPackage { get; set; }

    /// <summary>
    /// Symbol polskiej klasyfikacji wyrobów i usług.
    /// </summary>
    [DbField("SWW")]
    public string PKWiU { get; set; }

    /// <summary>
    /// Identyfikator kodu CN (kod taryfy celnej towaru).
    /// </summary>
    [DbField("CN")]
    public int CnId { get; set; }

    /// <summary>
    /// Precyzja wyświetlania wartości ceny.
    /// Liczba miejsc po przecinku, które będą widoczne podczas wyświetlania ceny w dowolnej operacji (tak samo będzie zachowywać się wartość łączna = cena razy ilość).
    /// </summary>
    [DbField("Precyzja")]
    public int PricePrecission { get; set; }

    /// <summary>
    /// Opcja dotycząca sposobu wybierania (fifo lub lifo) określonych partii towaru na rozchód.
    /// Oddzielnie określana dla RW i WMA.
    /// Dla RW jest to opcja poziomu składnika, która może przyjąć określone wartości w zależności od pozycji Reguła rozchodu w konfiguracji programu:
    /// FIFO - gdy pozycja ta dla RW ma wartość FIFO,
    /// LIFO - gdy ww. pozycja ma wartość LIFO,
    /// NIE - gdy ww. pozycja ma wartość Bez znaczenia.
    /// </summary>
    [DbField("WyborPartiiOpcjeOpcje")]
    public LotChoose LotChoose { get; set; }

    public short Marker { get; private set; }
    #endregion

    #region Navigation
    /// <summary>
    /// Kod CN (kod taryfy celnej towaru).
    /// </summary>
    public CnCode CnCode => _cnCode ?? (_cnCode = DbObject<CnCode>.Get(CnId));

    /// <summary>
    /// Jednostka miary.
    /// </summary>
    public UnitOfMeasure UnitOfMeasure
    {
        get => _unitOfMeasure ?? (_unitOfMeasure = DbObject<UnitOfMeasure>.GetOrCreate(UmId));
        set => _unitOfMeasure = value;
    }

    /// <summary>
    /// Jednostka alternatywna.
    /// </summary>
    public UnitOfMeasure AlternativeUm => _alternativeUm ?? (_alternativeUm = DbObject<UnitOfMeasure>.Get(AlternativeUmId));

    public string Um
    {
        get => UnitOfMeasure.Shortcut;
        set { }
    }

    public DbSet<Price> Prices => Price.Load(this);

    public IEnumerable<ILot> Lots => _lots ?? (_lots = Stock.Load(this, (Store)null));

    /// <summary>
    /// Definicja stawki VAT.
    /// </summary>
    public IVatDef VatDef
    {
        get => _vatDef ?? (_vatDef = DbObject<VatDef>.GetOrCreate(VatDefId));
        set { }
    }
    private VatDef _vatDef;

    public DbSet<Substitute> Substitutes => _substitutes ?? (_substitutes = Substitute.Load(this));

    public IEnumerable<Substitute> AllSubstitutes => _allSubstitutes ?? (_allSubstitutes = Substitute.LoadAll(this));

    /// <summary>
    /// Elementy systemu kompletacji towarów. Wybrane towary i ich ilość w danym komplecie.
    /// </summary>
    public DbSet<RecipeLine> RecipeLines => _recipeLines ?? (_recipeLines = RecipeLine.Load(this));

    /// <summary>
    /// Kody zewnętrzne na towarze.
    /// </summary>
    public DbSet<ArticleContractorCode> ForeignCodes => _foreignCodes ?? (_foreignCodes = ArticleContractorCode.Load(this));

    public DbSet<ArticleUmRate> UmRates => _umRates ?? (_umRates = UmRatesCommand.Load());

    public IDbObjectCommand<ArticleUmRate> UmRatesCommand
    {
        get
        {
            var paramA = Expression.Parameter(typeof(ArticleUmRate));
            var expAUr = Expression.Lambda<Func<ArticleUmRate, bool>>(
                Expression.Equal(
                    Expression.Property(paramA, nameof(ArticleUmRate.ArticleId)),
                    Expression.Property(
                        Expression.Constant(this),
                        nameof(Id))),
                paramA);
            return DbObject<ArticleUmRate>.Where(expAUr);
        }
    }

    /// <summary>
    /// Domyślna ilość w magazynie.
    /// </summary>
    public Stock Stock => _stock ?? LoadStock(StockStore);

    /// <summary>
    /// Domyślna ilość w magazynie.
    /// </summary>
    public Stock LoadStock(Store stockStore) => _stock = (Stock)GetStock(stockStore);

    /// <summary>
    /// Zapasy minimalne magazynowe na towarze.
    /// </summary>
    public DbSet<ArticleMinMax> MinMaxStocks
    {
        get
        {
            var paramA = Expression.Parameter(typeof(ArticleMinMax));
            var expAUr = Expression.Lambda<Func<ArticleMinMax, bool>>(
                Expression.Equal(
                    Expression.Property(paramA, nameof(ArticleMinMax.ArticleId)),
                    Expression.Property(
                        Expression.Constant(this),
                        nameof(Id))),
                paramA);
            return _minMaxStocks ??= DbObject<ArticleMinMax>.Where(expAUr).Load();
        }
    }

    /// <summary>
    /// Dostawcy towaru.
    /// </summary>
    public IEnumerable<ArticleSupplier> Suppliers => _suppliers ?? (_suppliers = ArticleSupplier.Load(this));

    public ArticleSupplier Supplier => _supplier ??= ArticleSupplier.Get(this) ?? Suppliers.FirstOrDefault();

    public DbSet<ArticleContractorPrice> ContractorPrices => _contractorPrices ?? (_contractorPrices = ArticleContractorPrice.Load(this));

    [DbField("", "", "0")]
    public int KindId { get; set; }

    [DbField("", "", "0")]
    public int CatalogId { get; set; }

    public ArticleKind Kind => _kind ?? (_kind = DbObject<ArticleKind>.GetOrCreate(KindId));

    public ArticleCatalog Catalog => _catalog ?? (_catalog = DbObject<ArticleCatalog>.GetOrCreate(CatalogId));

    DbSet<Worm.Attachments.Attachment> IAttachable.Attachments => _attachments ?? (_attachments = Worm.Attachments.Attachment.Load(this));

    public PriceWorkerFactory PriceWorker => _priceWorker ?? (_priceWorker = new PriceWorkerFactory(this));

    public StockWorkerFactory StockWorker => _stockWorker ?? (_stockWorker = new StockWorkerFactory(this));
    #endregion

    #region IArticle implementation
    public Price GetPrice(PriceDef priceDef) => (Price)GetPrice(priceDef.Id);

    public Price GetPrice(Contractor contractor, PriceDef priceDef) => (Price)GetPrice((Hydra.Core.IContractor)contractor, priceDef.Id);

    public IEnumerable<Hydra.Core.IPrice> GetPrices() => Prices;

    public IEnumerable<ILot> GetLots() => Lots;

    public Hydra.Core.IPrice GetPrice(int priceDefId) => Price.Get(this, priceDefId);

    public Hydra.Core.IPrice GetPrice(Hydra.Core.IContractor contractor, int priceDefId) => Price.Get(this, (Contractor)contractor, priceDefId);

    public IStock GetStock() => Stock.GetOrCreate(this);

    public IStock GetStock(IStore store) => Stock.GetOrCreate(this, (Store)store);

    public IStock GetStock(IEnumerable<IStore> stores) => Stock.GetOrCreate(this, stores.Cast<Store>());

    public IStock GetStock(DateTime date) => GetStock(null, date);

    /// <summary>
    /// Stan na koniec dnia: bieżące zasoby bez dostaw późniejszych, plus wydania po tej dacie z dostaw wcześniejszych.
    /// </summary>
    public IStock GetStock(IStore store, DateTime date)
    {
        var stock = Stock.GetOrCreate(this, (Store)store);
        var day = date.Date.AddDays(1);
        foreach (var lot in Stock.Load(this, (Store)store).Where(s => s.Date >= day))
            stock.Quantity -= lot.Quantity;
        var issues = Turnover.Where(t => t.ArticleId == Id).Load().Where(t => store == null || t.StoreId == store.Id);
        foreach (var t in issues)
        {
            var outDoc = DbObject<StoreDocument>.Get(t.OutDocumentId);
            var inDoc = DbObject<StoreDocument>.Get(t.InDocumentId);
            if (outDoc != null && outDoc.Date >= day && (inDoc == null || inDoc.Date < day))
                stock.Quantity += t.Quantity;
        }
        return stock;
    }

    /// <summary>
    /// Przelicza ilość wyrażoną w jednostkach podstawowych na inną jednostkę miary.
    /// </summary>
    public decimal CalcQuantity(decimal quantity, string outputUm) =>
        Calc(quantity, outputUm, (x, y) => y == decimal.Zero ? decimal.Zero : x * (decimal.One / y));

    /// <summary>
    /// Przelicza cenę wyrażoną w jednostkach podstawowych na inną jednostkę miary.
    /// </summary>
    public CurrencyValue CalcPrice(CurrencyValue price, string outputUm) =>
        Calc(price, outputUm, (x, y) => x * y);

    public T Calc<T>(T value, string outputUm, Func<T, decimal, T> multiplyFunc)
    {
        if (Um == outputUm) return value;
        var umr = UmRates.Get(umr => umr.BaseUm.Shortcut == outputUm);
        if (umr != null) return multiplyFunc(value, umr.RateInverse);
        umr = UmRates.Get(umr => umr.CalculatedUm.Shortcut == outputUm);
        if (umr != null) return multiplyFunc(value, umr.Rate);
        var ur = UmRate.Get(outputUm, Um);
        if (ur != null) return multiplyFunc(value, ur.RateInverse);
        ur = UmRate.Get(Um, outputUm);
        if (ur != null) return multiplyFunc(value, ur.Rate);
        return default;
    }
    #endregion

    public override Worm.Result Save() => Save(EnovaLoader.DefaultCredential);

    public override Worm.Result Delete() => Delete(EnovaLoader.DefaultCredential);

    protected override Worm.Result Action(SessionCredential credential, OperationType action)
    {
        Worm.Result result = new();

        try
        {
            EnovaLoader.Load();

            result.Data = 0;
            Towar towar = null;

            using (Session session = EnovaLoader.CreateSession(credential))
            {
                var towary = TowaryModule.GetInstance(session);
                using (var t = session.Logout(true))
                {
                    switch (action)
                    {
                        case OperationType.Insert:
                            towar = new Towar();
                            towary.Towary.AddRow(towar);
                            CopyProperties(this, towar);
                            break;
                        case OperationType.Update:
                            towar = towary.Towary[Id];
                            CopyProperties(this, towar);
                            break;
                        case OperationType.Delete:
                            towar = towary.Towary[Id];
                            towar.Delete();
                            break;
                        default:
                            break;
                    }
                    session.Events.Invoke();
                    t.Commit();
                }
                session.Save();
            }

            if (towar != null)
            {
                result.Data = towar.ID;
                Id = towar.ID;
            }
            Reload(true);
        }
        catch (Exception ex)
        {
            result.AddError(ex);
        }

        return result;
    }

    private static void CopyProperties(Article source, Towar target)
    {
        if (target.Kod != source.Shortcut)
            target.Kod = source.Shortcut ?? "";
        //--- Name 
        if (target.Nazwa != source.Name)
            target.Nazwa = source.Name ?? "";
        //--- Description
        if (target.Opis != source.Description)
            target.Opis = source.Description ?? "";
        //--- Barcode 
        if (target.EAN != source.Barcode)
            target.EAN = source.Barcode ?? "";
        //--- PKWiU
        if (target.PKWiU != source.PKWiU)
            target.PKWiU = source.PKWiU ?? "";
        //--- KodCn 
        if (target.KodCN != source.CnCode?.Shortcut)
            target.KodCN = source.CnCode?.Shortcut ?? "";
        //--- Type
        if ((int)target.Typ != (int)source.Type)
            target.Typ = (TypTowaru)source.Type;
        //--- UnitOfMeasure
        if (target.Jednostka.ID != source.UmId)
            target.Jednostka = target.Module.Jednostki[source.Um];
    }

    public override void Clear()
    {
        base.Clear();
        _stockWorker = null;
        _priceWorker = null;
    }
}
