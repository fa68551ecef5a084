/*
 * Date filter choices: Current, YearBefore or All.
 */
namespace Logistyka.Web
{
    public enum DateFilterType
    {
        Current,
        YearBefore,
        All
    }
}
