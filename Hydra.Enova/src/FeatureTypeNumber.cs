/*
 * Lists the value kinds an enova feature definition can hold. Each member has an explicit number
 * matching FeatureDefs.TypeNumber, so members must keep their numbers.
 */
namespace Hydra.Enova
{
    /// <summary>
    /// Typ wartości cechy enovy (FeatureDefs.TypeNumber).
    /// </summary>
    public enum FeatureTypeNumber
    {
        Int = 0,
        Bool = 1,
        String = 2,
        Decimal = 3,
        Double = 4,
        Date = 5,
        Time = 6,
        FromTo = 7,
        Fraction = 8,
        Currency = 9,
        Percent = 10,
        DoubleCy = 11,
        YearMonth = 12,
        Reference = 13,
        Array = 14,
        Tree = 15,
        ArrayOfTrees = 16,
        TimeSec = 17,
        Amount = 18
    }
}
