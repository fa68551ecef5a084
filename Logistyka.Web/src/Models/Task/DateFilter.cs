/*
 * Task date filters with explicit values from None 0 to Overdue 3.
 */
namespace Logistyka.Web.Models.Task
{
    public enum DateFilter
    {
        None = 0,
        All = 1,
        Today = 2,
        Overdue = 3
    }
}
