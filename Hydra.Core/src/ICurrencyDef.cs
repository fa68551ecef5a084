/*
 * Stored currency definition identified by a shortcut, separate from the Currency value type.
 */
using System;
using Worm;

namespace Hydra.Core
{
  public interface ICurrencyDef : IDbObject, ICloneable, IEquatable<IDbObject>
  {
    string Shortcut { get; set; }
  }
}
