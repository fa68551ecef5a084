using System;

namespace Worm;

/// <summary>
/// Raised by a TableAdapter after an object was inserted, updated or deleted, here (local) or on
/// another workstation (remote). A remote change carries only the id; its object is loaded on the
/// first read of DbObject and is null when the row no longer exists.
/// </summary>
public sealed class ObjectChangedEventArgs : EventArgs
{
    private readonly TableAdapter _adapter;
    private DbObject _dbObject;
    private bool _loaded;

    public ObjectChangedEventArgs(OperationType operation, DbObject dbObject)
    {
        Operation = operation;
        _dbObject = dbObject;
        _loaded = true;
        DbObjectId = dbObject?.Id ?? DbObject.ZeroId;
    }

    internal ObjectChangedEventArgs(OperationType operation, int id, TableAdapter adapter, Guid? workstationId)
    {
        Operation = operation;
        DbObjectId = id;
        _adapter = adapter;
        WorkstationId = workstationId;
        IsRemote = true;
    }

    public OperationType Operation { get; }

    public int DbObjectId { get; }

    public bool IsRemote { get; }

    public Guid? WorkstationId { get; }

    public DbObject DbObject
    {
        get
        {
            if (!_loaded)
            {
                _loaded = true;
                if ((Operation & OperationType.Delete) == 0 && DbObjectId != DbObject.ZeroId)
                {
                    var obj = DbObject.GetOrCreate(_adapter.ObjectType, DbObjectId);
                    _dbObject = obj.IsNew ? null : obj;
                }
            }
            return _dbObject;
        }
    }
}
