/*
 * Ways a process counts its quantity; Process.QuanityMethod holds one, and DontCount is zero, the
 * default.
 */
namespace Lorvirix.Manufacture.Business
{
    public enum QuanityMethodType
    {
        DontCount = 0,
        ByQty = 1,
        ByScrapQty = 2,
        DirectRegistration = 3,
        GoodScrap = 4,
        OrderedTaken = 5,
        ScrapReason = 6
    }
}
