/*
 * Selectable list entry; the generic version hides the untyped Value with a typed one.
 */
namespace Logistyka.Web.ViewModel
{
    public interface ISelectListItem
    {
        bool Selected { get; set; }
        object Value { get; set; }
    }

    public interface ISelectListItem<T> : ISelectListItem
    {
        new T Value { get; set; }
    }
}
