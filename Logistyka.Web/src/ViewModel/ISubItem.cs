/*
 * Item extended with a shortcut, an optional decimal quantity and a unit.
 */
namespace Logistyka.Web.ViewModel
{
    public interface ISubItem : IItem
    {
        string Shortcut { get; set; }
        decimal? Quantity { get; set; }
        string Um { get; set; }
    }
}
