/*
 * Exposes a feature definition's shortcut and its settable value type.
 */
using System;

namespace Worm.Features
{
    public interface IFeatureDef : IDbObject
    {
        string Shortcut { get; }
        Type ValueType { get; set; }
    }
}
