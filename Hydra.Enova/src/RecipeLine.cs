using Hydra.Core;
using Worm;

namespace Hydra.Enova;
[DbTable("ElemKompletow", Flags = TableFlags.Inserted | TableFlags.Update)]
public sealed class RecipeLine : DbObject<RecipeLine>
{
    private Article _article;
    private Store _store;

    /// <summary>
    /// Identyfikator towaru (komplet) do którego należy składnik.
    /// </summary>
    [DbField("Komplet")]
    public int ParentArticleId { get; set; }

    /// <summary>
    /// Identyfikator towaru (komponent kompletu).
    /// </summary>
    [DbField("Towar")]
    public int ArticleId { get; set; }

    /// <summary>
    /// Wymagana ilość składnika w skompletowanym wyrobie (dotyczy kompletów).
    /// </summary>
    [DbField("IloscValue")]
    public double Quantity { get; set; }

    /// <summary>
    /// Składnik jednostki dla ilości wymaganej w kompletowaniu wyrobu.
    /// </summary>
    [DbField("IloscSymbol")]
    public string Um { get; set; }

    /// <summary>
    /// Typ elementu kompletu, podstawowy towar lub zbiór.
    /// </summary>
    [DbField("Typ")]
    public RecipeLineType Type { get; set; }

    /// <summary>
    /// Identyfikator magazynu.
    /// </summary>
    [DbField("Magazyn")]
    public int? StoreId { get; set; }

    public static DbSet<RecipeLine> Load(Article parent) => Where(rl => rl.ParentArticleId == parent.Id).Load();
    public Article Article => _article ?? (_article = DbObject<Article>.Get(ArticleId));
    public Store Store => _store ?? (_store = DbObject<Store>.Get(StoreId));
    public override string ToString() => $"{Article.Shortcut} {Quantity.ToString()} {Um}";
}
