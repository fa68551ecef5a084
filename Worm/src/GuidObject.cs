using System;

namespace Worm;

/// <summary>
/// A DbObject that also carries a globally unique key, given when the object is created and kept
/// in the unique "Guid" column.
/// </summary>
public abstract class GuidObject<T> : DbObject<T>, IGuidObject where T : GuidObject<T>, new()
{
    protected GuidObject()
    {
        Guid = Guid.NewGuid();
    }

    [DbField("Guid", FieldFlags.Unique)]
    public Guid Guid { get; set; }

    /// <summary>
    /// The copy gets a key of its own.
    /// </summary>
    public override object CloneAsNew(bool withInit)
    {
        var clone = (T)base.CloneAsNew(withInit);
        clone.Guid = Guid.NewGuid();
        return clone;
    }
}
