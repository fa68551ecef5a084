/*
 * Combinable flags for kinds of implicit use.
 */
using System;

namespace Worm.Core;

[Flags]
public enum ImplicitUseKindFlags
{
    /// <summary>
    /// Default is 7 (1|2|4) and leaves out InstantiatedNoFixedConstructorSignature (8).
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    Access = 1,
    Assign = 2,
    InstantiatedWithFixedConstructorSignature = 4,
    InstantiatedNoFixedConstructorSignature = 8
}
