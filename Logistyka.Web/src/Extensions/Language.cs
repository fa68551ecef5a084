/*
 * Language choices PL, EN and RU, numbered 0 to 2.
 */
namespace Logistyka.Web.Extensions
{
    public enum Language
    {
        PL,
        EN,
        RU
    }
}
