/*
 * Combinable flags for whether implicit use covers a symbol, its members, or both.
 */
using System;

namespace Worm.Core;

[Flags]
public enum ImplicitUseTargetFlags
{
    Default = Itself,
    Itself = 1,
    Members = 2,
    WithMembers = Itself | Members
}
