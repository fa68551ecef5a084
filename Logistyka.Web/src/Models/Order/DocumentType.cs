/*
 * Order document kinds with explicit values from Issue 0 to Wdp 4.
 */
namespace Logistyka.Web.Models.Order
{
    public enum DocumentType
    {
        Issue = 0,
        Reservation = 1,
        Purchase = 2,
        MmPwt = 3,
        Wdp = 4
    }
}
