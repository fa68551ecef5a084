/*
 * Combinable operation flags, with aliases and unions of them.
 */
using System;

namespace Worm;

[Flags]
public enum OperationType
{
    None = 0,
    Load = 1,
    Insert = 2,
    Update = 4,
    Delete = 8,
    Lock = 16,
    Unlock = 32,

    Added = Insert,
    Deleted = Delete,

    Save = Insert | Update,
    Modify = Save | Delete,
    LockUnlock = Lock | Unlock,
    /// <summary>
    /// All is 62 (14|16|32), so it covers every flag except Load.
    /// </summary>
    All = Modify | LockUnlock
}
