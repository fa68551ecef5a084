/*
 * Read-only description of a form button: visibility, value, content, URL and placement.
 */
namespace Logistyka.Web.ViewModel
{
    public interface IFormButton
    {
        bool IsVisible { get; }
        string Value { get; }
        string Content { get; }
        string Url { get; }
        ButtonPlace Place { get; }
    }
}
