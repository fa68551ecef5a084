/*
 * Builds an element from a name and its available values, with an optional selector name.
 */
using System.Collections;

namespace Logistyka.Web.ViewModel
{
    public interface IHtmlElementBuilder
    {
        IElement Build(string name, IEnumerable availValues, string selectorName = null);
    }
}
