/*
 * Base contract for stored objects that carry a shortcut and a name.
 */
using System;
using Worm;

namespace Hydra.Core
{
  public interface INamedObject : IDbObject, ICloneable, IEquatable<IDbObject>
  {
    string Shortcut { get; set; }

    string Name { get; set; }
  }
}
