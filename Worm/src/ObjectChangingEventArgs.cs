using System;

namespace Worm;

/// <summary>
/// Raised by a TableAdapter just before an object is inserted, updated or deleted; DbObject still
/// holds its state from before the operation (IsNew for an insert).
/// </summary>
public sealed class ObjectChangingEventArgs : EventArgs
{
    public ObjectChangingEventArgs(OperationType operation, DbObject dbObject)
    {
        Operation = operation;
        DbObject = dbObject;
    }

    public OperationType Operation { get; }

    public DbObject DbObject { get; }

    /// <summary>
    /// Changes are announced before they happen only on the workstation that makes them.
    /// </summary>
    public bool IsRemote => false;
}
