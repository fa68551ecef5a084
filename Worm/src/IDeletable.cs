/*
 * Marks an object as deletable and lets validation be suppressed.
 */
namespace Worm;

public interface IDeletable
{
    bool IsDeletable { get; }
    void SetDeletable();
    void SuppressValidation();
}
