/*
 * Time precision with Polish display names: Minute 0 or Second 1.
 */
using System.ComponentModel.DataAnnotations;

namespace Logistyka.Web
{
    public enum TimePrecision
    {
        [Display(Name = "Minuty")] Minute,

        [Display(Name = "Sekundy")] Second
    }
}
