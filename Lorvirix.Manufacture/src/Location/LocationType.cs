/*
 * Kinds of location: store, machine, employee or system, each with a fixed integer value.
 */
namespace Lorvirix.Manufacture.Location
{
    public enum LocationType
    {
        Store = 0,
        Machine = 1,
        Employee = 2,
        System = 3
    }
}
