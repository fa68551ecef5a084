/*
 * A cloneable database object with a Guid, comparable to any IDbObject.
 */
using System;

namespace Worm;

public interface IGuidObject : IDbObject, ICloneable, IEquatable<IDbObject>
{
    Guid Guid { get; }
}
