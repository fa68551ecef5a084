/*
 * Combines the created and modified stamps into one interface for objects.
 */
namespace Worm;

public interface ICreatedModified : ICreated, IModified
{
}
