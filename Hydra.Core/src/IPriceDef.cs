/*
 * Stored price definition with a settable name.
 */
using System;
using Worm;

namespace Hydra.Core
{
  public interface IPriceDef : IDbObject, ICloneable, IEquatable<IDbObject>
  {
    string Name { get; set; }
  }
}
