/*
 * Kinds of input issue, each with a Polish description. Input is an alias carrying the same value
 * as Usage (0).
 */
using System.ComponentModel;

namespace Logistyka.Web.Controllers
{
    public enum InputIssueType
    {
        [Description("Zużycie")] Usage = 0,

        [Description("Strata")] Waste = 1,

        [Description("Wybór partii")] LotOnly = 2,

        [Description("Zużycie zamknięcie")] Close = 3,

        [Description("Zużycie/strata")] UsageAndWate = 4,

        [Description("Składniki")] Info = 5,

        Input = Usage
    }
}
