/*
 * Named document definition with a numeric type, a description and an active flag.
 */
using System;
using Worm;

namespace Hydra.Core
{
  public interface IDocumentDef : INamedObject, ICloneable, IEquatable<IDbObject>
  {
    int Type { get; set; }

    string Description { get; set; }

    bool IsActive { get; set; }
  }
}
