using System.Collections;

namespace Logistyka.Web.ViewModel
{
    /// <summary>
    /// Untyped view of a TypedValueList, so a form can tell and render it without its item type.
    /// </summary>
    public interface ITypedValueList : IList
    {
    }
}
