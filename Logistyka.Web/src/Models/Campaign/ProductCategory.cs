/*
 * Product grades with Polish descriptions; First is an alias equal to God (0), and None is 3.
 */
using System.ComponentModel;

namespace Logistyka.Web.Models.Campaign
{
    public enum ProductCategory
    {
        [Description("Gatunek I")] God = 0,

        [Description("Gatunek II")] Second = 1,

        [Description("Złom")] Scrap = 2,

        None = 3,

        First = God
    }
}
