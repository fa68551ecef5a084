/*
 * Holds a dynamic instance that subclasses and same-assembly code can reach.
 */
namespace Forte.Api;

public class CObject
{
    protected internal dynamic _instance;

    protected CObject()
    {
    }

    public CObject(dynamic instance)
    {
        _instance = instance;
    }
}
