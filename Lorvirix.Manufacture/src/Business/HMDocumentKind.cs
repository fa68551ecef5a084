/*
 * Kinds of a manufacturing store document, numbered 0 to 8, with Reservation set apart at 101.
 */
namespace Lorvirix.Manufacture.Business
{
    public enum HMDocumentKind
    {
        Temporary = 0,
        Input = 1,
        Output = 2,
        Issue = 3,
        OU_RW = 4,
        OutOfOrderIssue = 5,
        InternalKind = 6,
        Warehouse = 7,
        IncomeWz = 8,
        Reservation = 101
    }
}
