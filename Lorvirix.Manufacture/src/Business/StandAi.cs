/*
 * Kinds of stand use, stored as StandDefinition.Ai; the values are not consecutive.
 */
namespace Lorvirix.Manufacture.Business
{
    public enum StandAi
    {
        Storage = 0,
        Storage3 = 3,
        External = 10,
        ExternalReturn = 11
    }
}
