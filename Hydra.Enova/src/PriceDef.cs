/*
 * Maps price definitions from the DefinicjeCen table and resolves them by name. Name lookup tries
 * the cache first, ignoring case, then falls back to a query. GetOrCreate returns a new definition
 * carrying the name when neither finds one.
 */
using System;
using System.Linq.Expressions;
using Hydra.Core;
using Worm;

namespace Hydra.Enova;

[DbTable("DefinicjeCen", Flags = TableFlags.Inserted | TableFlags.Update)]
public sealed class PriceDef : DbObject<PriceDef>, IPriceDef
{
    /// <summary>
    /// Nazwa ceny.
    /// </summary>
    [DbField("Nazwa")]
    public string Name { get; set; }

    /// <summary>
    /// Priorytet ceny.
    /// </summary>
    [DbField("Priorytet")]
    public int Priority { get; set; }

    /// <summary>
    /// Typ algorytmu ceny.
    /// </summary>
    [DbField("AlgorytmTyp")]
    public TypAlgorytmuCeny AlgoritymType { get; set; }

    /// <summary>
    /// The cached match ignores case, e.g. "detal" finds a cached "Detal", while the fallback query
    /// uses a plain == comparison.
    /// </summary>
    public static PriceDef Get(string name)
        => GetCached(pd => string.Equals(pd.Name, name, StringComparison.InvariantCultureIgnoreCase))
        ?? Get(pd => pd.Name == name);

    public static PriceDef GetOrCreate(string name)
    {
        PriceDef p = Get(name);
        if (p == null)
        {
            // The new definition is only filled with the name and is not saved here.
            p = new PriceDef();
            p.Name = name;
        }
        return p;
    }

    public override string ToString()
    {
        return Name;
    }
}
