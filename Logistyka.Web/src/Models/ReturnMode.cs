/*
 * Three return modes, Mm, Rw and Return, numbered 0 to 2.
 */
namespace Logistyka.Web.Models
{
    public enum ReturnMode
    {
        Mm,
        Rw,
        Return
    }
}
