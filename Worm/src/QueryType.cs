/*
 * Combinable flags for the statement kinds; Undefined is zero.
 */
using System;

namespace Worm;

[Flags]
public enum QueryType
{
    Undefined = 0,
    Insert = 1,
    Select = 2,
    Update = 4,
    Delete = 8
}
