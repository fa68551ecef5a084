/*
 * Open or closed state of a purchase; Open is zero, the default.
 */
namespace Lorvirix.Manufacture.Business
{
    public enum PurchaseState
    {
        Open = 0,
        Closed = 1
    }
}
