/*
 * Combinable per-table option flags, each its own bit from 0x1 to 0x4000000, with several aliases
 * and one combination.
 */
using System;

namespace Worm;

[Flags]
public enum TableFlags
{
    None = 0,
    /// <summary>
    /// Normal and None are both zero, so Enum.HasFlag(Normal) is true for any value.
    /// </summary>
    Normal = None,
    ReadOnly = 0x1,
    SaveUnchanged = 0x2,
    CustomSelectQuery = 0x4,
    Preload = 0x8,
    Cached = 0x10,
    /// <summary>
    /// Caching and Cache are names for Cached's bit 0x10.
    /// </summary>
    Caching = Cached,
    Cache = Cached,
    CacheAll = 0x20,
    CachedSearch = 0x40,
    UseAutomaticCache = 0x80,
    TempStorageFake = 0x100,
    LocalStorage = 0x200,
    IncludeDepending = 0x400,
    Versioning = 0x800,
    NoDefaultSchema = 0x1000,
    SysInternal = 0x2000,
    AllowKey = 0x4000,
    Inserted = 0x8000,
    Update = 0x10000,
    External = 0x20000,
    HasSQLId = 0x40000,
    VirtualFolders = 0x80000,
    Split = 0x100000,
    ImmutableEnumData = 0x200000,
    Archive = 0x400000,
    Memo = 0x800000,
    DisableSecurity = 0x1000000,
    SingleRecord = 0x2000000,
    EncryptedFields = 0x4000000,
    /// <summary>
    /// Foreign is 0x1001: ReadOnly plus NoDefaultSchema.
    /// </summary>
    Foreign = ReadOnly | NoDefaultSchema
}
