using System;

namespace Worm;

/// <summary>
/// Flags of a mapped column. FieldDef reads Identity, Unique, Indexed, Nullable, DontClean and
/// Required; the other names mark a column for its callers. Key-like names (PrimaryKey, KeyField
/// ...) are lookup keys, several per table, so they index the column; Identity is the auto id.
/// </summary>
[Flags]
public enum FieldFlags
{
    None = 0,
    Identity = 0x1,
    Unique = 0x2,
    Indexed = 0x4,
    Index = Indexed,
    PrimaryKey = Indexed,
    PK = Indexed,
    Primary = Indexed,
    PrimaryIndex = Indexed,
    KeyField = Indexed,
    Nullable = 0x8,
    AllowNull = Nullable,
    CanBeNull = Nullable,
    Null = Nullable,
    NullValue = Nullable,
    NullValueCanBeOnDatabaseOnly = Nullable,
    DontClean = 0x10,
    Required = 0x20,
    Mandatory = Required,
    NotNull = Required,
    CreateOnly = 0x40,
    OptionalUpdate = 0x80,
    ReadOnly = 0x100,
    Readonly = ReadOnly,
    CannotInsert = 0x200,
    CannotUpdate = 0x400,
    ExcludeInsertUpdate = CannotInsert | CannotUpdate,
    Protected = 0x800,
    Putable = 0x1000,
    Part = 0x2000,
    Code = 0x4000,
    LongText = 0x8000,
    Secondary = 0x10000,
    ForeignKey = 0x20000,
    FK = ForeignKey,
    Reference = 0x40000,
    Relation = Reference,
    Empty = 0x80000,
    Modify = 0x100000,
    NRU = 0x200000,
    Cardinal = 0x400000,
    StringEncryption = 0x800000,
    System = 0x1000000
}
