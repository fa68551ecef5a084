/*
 * Two forms of a work order, All and Partial, with fixed numeric values 0 and 1.
 */
namespace Lorvirix.Manufacture.Business
{
    public enum WorkOrderForm
    {
        All = 0,
        Partial = 1
    }
}
