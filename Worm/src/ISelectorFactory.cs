/*
 * Contract for an object that creates a new query command on request.
 */
namespace Worm;

public interface ISelectorFactory
{
    IDbObjectCommand CreateSelector();
}
