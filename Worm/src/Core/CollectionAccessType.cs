/*
 * Combinable flags for collection access; UpdatedContent also sets ModifyExistingContent's bit.
 */
using System;

namespace Worm.Core;

[Flags]
public enum CollectionAccessType
{
    None = 0x0,
    Read = 0x1,
    ModifyExistingContent = 0x2,
    UpdatedContent = 0x4 | ModifyExistingContent
}
