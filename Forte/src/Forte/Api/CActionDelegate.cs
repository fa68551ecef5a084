/*
 * Declares the signature for an action that takes a CFactory and returns a Result.
 */
using Worm;

namespace Forte.Api
{
    public delegate Result ActionDelegate(CFactory xFactory);
}
