/*
 * Two labor record kinds: TimeSheet 0 and Labor 1.
 */
namespace Logistyka.Web.Models
{
    public enum LaborType
    {
        TimeSheet,
        Labor
    }
}
