/*
 * Confirmation states with explicit values, from ToConfrim 0 to FinalyReject 4.
 */
namespace Logistyka.Web.Models
{
    public enum Confirm
    {
        ToConfrim = 0,
        Approved = 1,
        Removed = 2,
        Reject = 3,
        FinalyReject = 4
    }
}
