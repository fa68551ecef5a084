/*
 * Kinds of business object, each with a fixed number from None (zero) to StoreDocumentLine
 * (eight).
 */
namespace Lorvirix.Manufacture.Business
{
    public enum BusinessObject
    {
        None = 0,
        SalesOrderLine = 1,
        HmDocumentLine = 2,
        MasterPurchase = 3,
        BOMLine = 4,
        HMDocumentLot = 5,
        WorkOrderLine = 6,
        Stand = 7,
        StoreDocumentLine = 8
    }
}
