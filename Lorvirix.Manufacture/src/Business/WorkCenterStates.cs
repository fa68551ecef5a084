/*
 * The state of a work center; Active is zero, the default for an unset field.
 */
namespace Lorvirix.Manufacture.Business
{
    public enum WorkCenterStates
    {
        Active = 0,
        Inactive = 1
    }
}
