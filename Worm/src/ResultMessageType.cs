/*
 * Combinable severity flags for result messages: info, warning and error.
 */
using System;

namespace Worm;


[Flags]
public enum ResultMessageType
{
    None = 0,
    Info = 1,
    Warning = 2,
    Error = 4,
}
