/*
 * An element with a read-only flag that can be read and set.
 */
namespace Logistyka.Web.ViewModel
{
    public interface IElement
    {
        bool IsReadOnly { get; set; }
    }
}
