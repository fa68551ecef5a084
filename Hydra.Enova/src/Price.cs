/*
 * Maps one row of the enova Ceny table to an article's price under a price definition, with net
 * and gross amounts and their currency symbols. Lookups check the object cache before querying or
 * creating a row, and a contractor-specific lookup falls back to the article's general price. The
 * multiply and divide operators build a new Price that keeps the source Id, article, definition
 * and currencies while scaling both amounts. The result therefore still refers to the same row.
 */
using System;
using System.Linq.Expressions;
using Hydra.Core;
using Worm;

namespace Hydra.Enova;

[DbTable("Ceny", Flags = TableFlags.Inserted | TableFlags.Update)]
public sealed class Price : DbObject<Price>, Hydra.Core.IPrice
{
    private PriceDef _definition;

    /// <summary>
    /// Towar.
    /// </summary>
    [DbField("Towar")]
    public int ArticleId { get; set; }

    /// <summary>
    /// Definicja ceny.
    /// </summary>
    [DbField("Definicja")]
    public int Type { get; set; }

    /// <summary>
    /// Cena netto.
    /// </summary>
    [DbField("NettoValue")]
    public double NetValue { get; set; }

    /// <summary>
    /// Symbol waluty dla ceny netto.
    /// </summary>
    [DbField("NettoSymbol")]
    public string NetCurrency { get; set; }

    /// <summary>
    /// Cena brutto.
    /// </summary>
    [DbField("BruttoValue")]
    public double GrossValue { get; set; }

    /// <summary>
    /// Symbol waluty dla ceny brutto.
    /// </summary>
    [DbField("BruttoSymbol")]
    public string GrossCurrency { get; set; }

    /// <summary>
    /// Returns an empty string when Type resolves to no PriceDef.
    /// </summary>
    public string Name => Definition?.Name ?? "";

    public Price() { }

    /// <summary>
    /// Copies the Id as well, so the new instance represents the same database row with replaced
    /// amounts.
    /// </summary>
    public Price(Price price, double netValue, double grossValue)
    {
        Id = price.Id;
        ArticleId = price.ArticleId;
        Type = price.Type;
        NetValue = netValue;
        NetCurrency = price.NetCurrency;
        GrossValue = grossValue;
        GrossCurrency = price.GrossCurrency;
    }

    public PriceDef Definition
    {
        // The definition is fetched by Type on first read. Setting null resets Type to ZeroId.
        get => _definition ?? (_definition = DbObject<PriceDef>.Get(Type));
        set
        {
            _definition = value;
            Type = _definition?.Id ?? ZeroId;
        }
    }

    public CurrencyValue Net => new((decimal)NetValue, NetCurrency);

    public CurrencyValue Gross => new((decimal)GrossValue, GrossCurrency);

    public static Price Get(Article article, PriceDef priceDef) => Get(article, priceDef.Id);

    /// <summary>
    /// A cached instance matching the article and definition is returned first. Only when there is
    /// none is the row fetched or created.
    /// </summary>
    public static Price Get(Article article, int priceDefId)
        => GetCached(p => p.ArticleId == article.Id && p.Type == priceDefId)
        ?? GetOrCreate(p => p.ArticleId == article.Id && p.Type == priceDefId) as Price;

    public static Price Get(Article article, Contractor contractor, PriceDef priceDef) => Get(article, contractor, priceDef.Id);

    public static Price Get(Article article, Contractor contractor, int priceDefId)
    {
        // A null contractor, or a contractor without its own price for the article, falls back to
        // the article's price for priceDefId.
        return contractor != null ? contractor.GetPrice(article.Id) ?? Get(article, priceDefId) : Get(article, priceDefId);
    }

    /// <summary>
    /// Wylistowuje wszystkie ceny dla towaru.
    /// </summary>
    public static DbSet<Price> Load(Article article)
        => Where(p => p.ArticleId == article.Id).Load();

    /// <summary>
    /// Scales both amounts by rate: net 10 and gross 12.3 with rate 2 give 20 and 24.6. A null
    /// price yields null.
    /// </summary>
    public static Price operator *(Price price, double rate)
    {
        return Multiply(price, rate);
    }

    public static Price operator *(double rate, Price price)
    {
        return Multiply(price, rate);
    }

    /// <summary>
    /// Divides both amounts by rate. With doubles, a zero rate gives infinities rather than an
    /// exception.
    /// </summary>
    public static Price operator /(Price price, double rate)
    {
        return Division(price, rate);
    }

    public static Price operator /(double rate, Price price)
    {
        return Division(price, rate);
    }

    private static Price Multiply(Price price, double rate)
    {
        return price == null ? null : new Price(price, price.NetValue * rate, price.GrossValue * rate);
    }

    private static Price Division(Price price, double rate)
    {
        return price == null ? null : new Price(price, price.NetValue / rate, price.GrossValue / rate);
    }

    public override string ToString()
    {
        // Formats the net amount together with its currency.
        return Net.ToString();
    }
}
