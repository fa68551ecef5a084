using System;

namespace Worm;

[Flags]
public enum TableFlags
{
    None = 0,
    ReadOnly = 0x1,
    SaveUnchanged = 0x2,
    NoDefaultSchema = 0x1000,
    SysInternal = 0x2000,
    Foreign = ReadOnly | NoDefaultSchema
}
