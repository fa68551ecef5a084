/*
 * Edit state of an object and the calls that begin and end editing.
 */
namespace Worm;

public interface IEditable
{
    bool IsNew { get; }
    bool IsRemotelyLocked { get; set; }
    bool IsEditing { get; set; }
    bool CanBeginEdit { get; }
    Result BeginEdit();
    Result EndEdit();
}
