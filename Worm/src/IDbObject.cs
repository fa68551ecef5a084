namespace Worm;

/// <summary>
/// An object stored in a table row: its identity, state and persistence.
/// </summary>
public interface IDbObject
{
    int Id { get; }
    bool IsNew { get; }
    TableAdapter GetAdapter();
    Result Save();
    Result Load(int id);
    Result Load(int id, bool bypassCache);
    Result Reload(bool bypassCache = false);
    Result Validate();
}
