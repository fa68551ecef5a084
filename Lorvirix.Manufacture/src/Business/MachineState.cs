/*
 * Machine states; Active is an alias sharing Enabled's value 0.
 */
namespace Lorvirix.Manufacture.Business
{
    public enum MachineState
    {
        Enabled = 0,
        Active = Enabled,
        Disabled = 1
    }
}
