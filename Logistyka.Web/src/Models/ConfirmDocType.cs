/*
 * Document kinds for confirmation, numbered implicitly from 0 in declared order.
 */
namespace Logistyka.Web.Models
{
    public enum ConfirmDocType
    {
        WorkOrderMmPwt,
        SubWorkOrderMmPwt,
        SetWorkOrderMmPwt,
        Return,
        WorkOrderMm,
        Current,
        Own,
        Reserve
    }
}
