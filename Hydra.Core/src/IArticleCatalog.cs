/*
 * Contract for a node in a tree of article catalogs, exposing its path, direct children and
 * flattened chain of parents.
 */
using System;
using System.Collections.Generic;
using Worm;

namespace Hydra.Core
{
  public interface IArticleCatalog : IDbObject, ICloneable, IEquatable<IDbObject>
  {
    string Shortcut { get; }

    string Path { get; }

    IEnumerable<IArticleCatalog> Children { get; }

    IEnumerable<IArticleCatalog> FlattenedParents { get; }
  }
}
