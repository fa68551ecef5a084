using System;

namespace Worm;

/// <summary>
/// Identifies a stored object by its type and id; two keys are equal when both match.
/// </summary>
public readonly struct ItemKey : IEquatable<ItemKey>
{
    public readonly Type Type;
    public readonly int Id;

    public ItemKey(IDbObject dbObject)
    {
        Type = dbObject.GetType();
        Id = dbObject.Id;
    }

    public bool Equals(ItemKey other) => Type == other.Type && Id == other.Id;

    public override bool Equals(object obj) => obj is ItemKey other && Equals(other);

    public override int GetHashCode() => ((Type?.GetHashCode() ?? 0) * 397) ^ Id;

    public override string ToString() => Type?.Name + "#" + Id;
}
