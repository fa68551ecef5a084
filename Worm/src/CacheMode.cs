namespace Worm;

/// <summary>
/// How a DbCacheAttribute keeps a type's objects; DbCacheAttribute without a mode means
/// WriteThrough.
/// </summary>
public enum CacheMode
{
    None = 0,
    WriteThrough = 1,
    Default = WriteThrough,
    Total = 2,
    UntilModified = 3,
    Remote = 4,
    AdapterAssemblyCacheScheme = 5,
    ByCount = 6,
    Runtime = 7
}
