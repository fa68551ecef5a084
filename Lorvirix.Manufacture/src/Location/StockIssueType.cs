/*
 * Ways lots can be issued from locations; Stock.IssueMethod holds the one the application chooses.
 */
namespace Lorvirix.Manufacture.Location
{
    public enum StockIssueType
    {
        Bom = 0,
        Lot = 1,
        Fifo = 2,
        Lifo = 3,
        BeforeProcess = 4
    }
}
